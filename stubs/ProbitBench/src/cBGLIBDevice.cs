// Stand-in for a Silicon Labs BLE dongle running the BGAPI (v2) network co-processor firmware. It answers the GAP
// commands set_discovery_timing (0x16), discover (0x02) and end_procedure (0x03) with their result and, while
// discovering, reports every scan interval one advertisement per device plugged in on the bench (the other COMn.pnp
// in its directory): the address is derived from the device's port, the advertised name is its caption.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace ProbitBench
{
    public class cBGLIBDevice : aSerialDevice
    {
        public const int IDLE_MS = 50;
        private const byte GAP = 0x03, SET_DISCOVERY_TIMING = 0x16, DISCOVER = 0x02, END_PROCEDURE = 0x03;
        private const ushort INVALID_PARAMETER = 0x0180, WRONG_STATE = 0x0181;

        /// <summary>Scan interval and window, in units of 0.625 ms.</summary>
        public int m_interval = 0x4B, m_window = 0x32;
        public bool m_scanning;
        private readonly List<byte> m_received = new List<byte>();
        private DateTime m_last_received;
        private string m_directory;
        private readonly Timer m_scan;

        public cBGLIBDevice()
        {
            m_scan = new Timer(state => Report());
        }

        protected override string[] GetPnpLines()
        {
            m_directory = Directory.GetCurrentDirectory();
            return new[] { "USB Serial Port", "USB\\VID_2458&PID_0001\\BLED112" };
        }

        /// <summary>The Bluetooth address (least significant byte first) of the bench device on port COMn.</summary>
        public static byte[] GetAddress(string port_name)
        {
            int number = int.Parse(port_name.Substring(3));
            return new byte[] { (byte)number, (byte)(number >> 8), 0x00, 0xB7, 0x0B, 0x00 };
        }

        protected override void Receive(byte[] data)
        {
            lock (m_received)
            {
                // a command's bytes follow each other closely: after a pause, what is left is noise
                if ((DateTime.Now - m_last_received).TotalMilliseconds > IDLE_MS) m_received.Clear();
                m_last_received = DateTime.Now;
                m_received.AddRange(data);
                while (m_received.Count >= 4)
                {
                    if (m_received[0] != 0x20) { m_received.RemoveAt(0); continue; }
                    int length = 4 + m_received[1];
                    if (m_received.Count < length) return;
                    byte message_class = m_received[2], message_id = m_received[3];
                    List<byte> payload = m_received.GetRange(4, length - 4);
                    m_received.RemoveRange(0, length);
                    if (message_class == GAP)
                        Execute(message_id, payload);
                }
            }
        }

        private void Execute(byte message_id, List<byte> payload)
        {
            ushort result = 0;
            if (message_id == SET_DISCOVERY_TIMING && payload.Count >= 5)
            {
                int interval = payload[1] | payload[2] << 8, window = payload[3] | payload[4] << 8;
                if (interval < 16 || interval > 16384 || window < 16 || window > interval) result = INVALID_PARAMETER;
                else { m_interval = interval; m_window = window; }
            }
            else if (message_id == DISCOVER || message_id == END_PROCEDURE)
            {
                if (m_scanning == (message_id == DISCOVER)) result = WRONG_STATE;
                else m_scanning = message_id == DISCOVER;
                int period = Math.Max(50, m_interval * 5 / 8);
                m_scan.Change(m_scanning ? period : Timeout.Infinite, m_scanning ? period : Timeout.Infinite);
            }
            else
                return;
            Send(new byte[] { 0x20, 0x02, GAP, message_id, (byte)result, (byte)(result >> 8) });
        }

        /// <summary>One scan response per bench device: rssi, packet type, address, address type, bonding, advertising data
        /// (flags and the complete local name).</summary>
        private void Report()
        {
            string[] pnp_files;
            try { pnp_files = Directory.GetFiles(m_directory, "COM*.pnp"); } catch (IOException) { return; }
            foreach (string pnp_file in pnp_files)
            {
                string port_name = Path.GetFileNameWithoutExtension(pnp_file);
                string[] lines;
                try { lines = File.ReadAllLines(pnp_file); } catch (IOException) { continue; }
                if (port_name == m_port_name || lines.Length < 1 || !m_scanning || m_port_name == null) continue;
                string name = lines[0].Replace(" (" + port_name + ")", "");
                byte[] name_bytes = Encoding.ASCII.GetBytes(name.Length > 26 ? name.Substring(0, 26) : name);
                List<byte> advertisement = new List<byte> { 0x02, 0x01, 0x06, (byte)(name_bytes.Length + 1), 0x09 };
                advertisement.AddRange(name_bytes);
                List<byte> frame = new List<byte> { 0xA0, (byte)(11 + advertisement.Count), GAP, 0x00, (byte)(sbyte)(-40 - GetAddress(port_name)[0] % 50), 0x00 };
                frame.AddRange(GetAddress(port_name));
                frame.AddRange(new byte[] { 0x00, 0xFF, (byte)advertisement.Count });
                frame.AddRange(advertisement);
                Send(frame);
            }
        }
    }
}
