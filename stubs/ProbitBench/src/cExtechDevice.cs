// Stand-in for the Extech SDL400 light meter on its USB serial port. It takes no commands: it streams a reading of the
// simulated bench's light (cBench.s_light) every PERIOD_MS as a 16-byte frame
// STX '4' '1' '15' <polarity '0'> <decimal point '1'> <8 digits> CR (value = digits / 10^decimal point, in lx).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ProbitBench
{
    public class cExtechDevice : aSerialDevice
    {
        public const int PERIOD_MS = 200, MAX_UNREAD = 64;
        private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, FIONREAD = 0x541B, TCIFLUSH = 0;

        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int ioctl(int fd, ulong request, ref int count);
        [DllImport("libc")] private static extern int tcflush(int fd, int queue);

        private readonly Timer m_timer;
        private string m_directory;
        /// <summary>The program's end of the port, to see what it has left unread.</summary>
        private int m_port = -1;

        public cExtechDevice()
        {
            m_timer = new Timer(Stream, null, PERIOD_MS, PERIOD_MS);
        }

        protected override string[] GetPnpLines()
        {
            m_directory = Directory.GetCurrentDirectory();
            return new[] { "USB Serial Port", "FTDIBUS\\VID_0403+PID_6001+EXSDL400\\0000" };
        }

        protected override void Receive(byte[] data)
        {
            // the meter takes no commands
        }

        private void Stream(object state)
        {
            lock (m_timer)
            {
                string port_name = m_port_name;
                if (port_name == null)
                {
                    if (m_port >= 0) close(m_port);
                    m_port = -1;
                    return;
                }
                if (m_port < 0)
                    m_port = open(Path.Combine(m_directory, port_name), O_RDWR | O_NOCTTY | O_NONBLOCK);
                // frames sent while nobody listens are lost; a pseudo-terminal would keep them and block once full
                int unread = 0;
                if (m_port >= 0 && ioctl(m_port, FIONREAD, ref unread) == 0 && unread > MAX_UNREAD)
                    tcflush(m_port, TCIFLUSH);
                long digits = Math.Min(99999999L, (long)Math.Round(Math.Max(0, cBench.s_light) * 10));
                Send(Encoding.ASCII.GetBytes("\x02" + "4115" + "0" + "1" + digits.ToString("D8") + "\r"));
            }
        }
    }
}
