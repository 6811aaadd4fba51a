// Stand-in for a device on a serial port: a Linux pseudo-terminal whose slave side the program opens
// as COMn. Plugging in leaves, in the current directory, a symlink COMn to the slave and a file
// COMn.pnp with the caption and the device id that Windows would show (read by the WMI stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ProbitBench
{
    public abstract class aSerialDevice : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
        private const ulong FIONREAD = 0x541B;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int poll(short[] fds, uint count, int timeout_ms);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern int ioctl(int fd, ulong request, out int value);

        /// <summary>The port name the device is plugged in as (COMn), null while unplugged.</summary>
        public string m_port_name;
        private string m_directory;
        private int m_master = -1, m_slave = -1;
        private volatile bool m_running;
        private Thread m_reader;
        private readonly object m_send_lock = new object();

        /// <summary>The caption (without the port) and the device id that Windows would show.</summary>
        protected abstract string[] GetPnpLines();

        /// <summary>Called on the device's reader thread with the bytes the program sent.</summary>
        protected abstract void Receive(byte[] data);

        /// <summary>Called on the reader thread about every 100 ms.</summary>
        protected virtual void Idle()
        {
        }

        /// <summary>The number of bytes sent that the program has not read yet.</summary>
        protected int GetPendingBytes()
        {
            int count;
            return ioctl(m_slave, FIONREAD, out count) == 0 ? count : 0;
        }

        /// <summary>Plugs the device in in the current directory on the first free COMn; returns COMn.</summary>
        public string PlugIn()
        {
            m_directory = Directory.GetCurrentDirectory();
            m_master = posix_openpt(O_RDWR | O_NOCTTY);
            if (m_master < 0 || grantpt(m_master) != 0 || unlockpt(m_master) != 0)
                throw new IOException("no pseudo-terminal");
            string slave_path = Marshal.PtrToStringAnsi(ptsname(m_master));
            // the device keeps the slave open itself, so the program may open and close it at will
            m_slave = open(slave_path, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(m_slave, termios);
            cfmakeraw(termios);
            tcsetattr(m_slave, 0, termios);

            for (int n = 1; ; n++)
            {
                string port_name = "COM" + n;
                try
                {
                    using (FileStream pnp = new FileStream(Path.Combine(m_directory, port_name + ".pnp"), FileMode.CreateNew))
                    {
                        m_port_name = port_name;
                        string[] lines = GetPnpLines();
                        byte[] text = System.Text.Encoding.UTF8.GetBytes(lines[0] + " (" + port_name + ")\n" + lines[1] + "\n");
                        pnp.Write(text, 0, text.Length);
                    }
                }
                catch (IOException)
                {
                    continue;
                }
                File.Delete(Path.Combine(m_directory, port_name));
                symlink(slave_path, Path.Combine(m_directory, port_name));
                break;
            }

            m_running = true;
            m_reader = new Thread(ReadLoop);
            m_reader.IsBackground = true;
            m_reader.Name = m_port_name;
            m_reader.Start();
            return m_port_name;
        }

        /// <summary>Unplugs the device: removes COMn and COMn.pnp and closes the pseudo-terminal.</summary>
        public void Unplug()
        {
            if (m_port_name == null) return;
            m_running = false;
            m_reader.Join();
            File.Delete(Path.Combine(m_directory, m_port_name));
            File.Delete(Path.Combine(m_directory, m_port_name + ".pnp"));
            close(m_slave);
            close(m_master);
            m_port_name = null;
        }

        public void Dispose()
        {
            Unplug();
        }

        /// <summary>Sends bytes to the program (thread-safe).</summary>
        protected void Send(IEnumerable<byte> data)
        {
            byte[] bytes = new List<byte>(data).ToArray();
            lock (m_send_lock)
            {
                for (int sent = 0; sent < bytes.Length && m_running; )
                {
                    byte[] rest = new byte[bytes.Length - sent];
                    Array.Copy(bytes, sent, rest, 0, rest.Length);
                    int count = (int)write(m_master, rest, (IntPtr)rest.Length);
                    if (count > 0) sent += count; else Thread.Sleep(1);
                }
            }
        }

        private void ReadLoop()
        {
            short[] poll_fd = { (short)m_master, (short)(m_master >> 16), POLLIN, 0 };
            byte[] buffer = new byte[4096];
            while (m_running)
            {
                poll_fd[3] = 0;
                int count = poll(poll_fd, 1, 100) > 0 && (poll_fd[3] & POLLIN) != 0 ? (int)read(m_master, buffer, (IntPtr)buffer.Length) : 0;
                byte[] data = new byte[Math.Max(count, 0)];
                Array.Copy(buffer, data, data.Length);
                try
                {
                    if (data.Length > 0) Receive(data); else Idle();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(m_port_name + ": " + e);
                }
            }
        }
    }
}
