// Stand-in for the resident boot loader of a QuavaRia (AT91SAM7, 256 KB flash, pages 0-63 hold the
// boot loader itself), already in boot mode. Its own protocol: it announces "Bootloader is waiting"
// until it gets the download level (0xAA + level), tells its controller information, takes the page
// count (CA EF frame), then requests the pages from the last to the first (DF BE frames, pages 64...)
// and writes each page frame (EC FA) it gets into the flash image of that level. It ends with
// "Download successful" or "Download failed", starts the application and is back in boot mode.
using System.Collections.Generic;
using System.Text;

namespace ProbitBench
{
    public class cAT91BootloaderDevice : aSerialDevice
    {
        private const int FLASH_SIZE = 256 * 1024, FIRST_PAGE = 64;

        /// <summary>The flash image of each download level.</summary>
        public readonly Dictionary<int, byte[]> m_flash = new Dictionary<int, byte[]>();
        private readonly List<byte> m_rx = new List<byte>();
        private int m_stage; // 0 waiting, 1 page count, 2 pages
        private int m_level, m_num_pages, m_page;
        private bool m_failed;

        protected override string[] GetPnpLines()
        {
            return new string[] { "QuavaRia", "FTDIBUS\\VID_0403+PID_D043+QRBL0001\\0000" };
        }

        // While waiting it announces itself about every 100 ms, once the program has read the last announcement.
        protected override void Idle()
        {
            if (m_stage == 0 && GetPendingBytes() == 0)
                Text("Bootloader is waiting\r\n");
        }

        protected override void Receive(byte[] data)
        {
            foreach (byte b in data)
            {
                m_rx.Add(b);
                Step();
            }
        }

        private void Step()
        {
            if (m_stage == 0)
            {
                if (m_rx[0] >= 0xAA)
                {
                    m_level = m_rx[0] - 0xAA;
                    m_stage = 1;
                    Text("AT91SAM7S256, flash " + FLASH_SIZE + " bytes, download level " + m_level + "\r\nController information end\r\n");
                }
                m_rx.Clear();
            }
            else if (m_stage == 1 && m_rx.Count == 14)
            {
                m_num_pages = (int)Number(6);
                m_failed = !Valid(0xCA, 0xEF, 14) || Number(6) != Number(10) || m_num_pages <= 0;
                m_page = FIRST_PAGE + m_num_pages - 1;
                m_rx.Clear();
                if (m_failed)
                    Finish();
                else
                {
                    Text("Download confirmed\r\n");
                    m_stage = 2;
                    Request();
                }
            }
            else if (m_stage == 2 && m_rx.Count >= 6 && m_rx.Count == 6 + m_rx[4] + (m_rx[5] << 8))
            {
                int page_size = m_rx.Count - 14;
                int end = m_rx.Count - 4;
                m_failed = !Valid(0xEC, 0xFA, m_rx.Count) || page_size <= 0 || Number(6) != m_page || Number(end) != m_page
                           || (m_page + 1) * page_size > FLASH_SIZE;
                if (!m_failed)
                {
                    if (!m_flash.ContainsKey(m_level))
                        m_flash[m_level] = new byte[FLASH_SIZE];
                    m_rx.CopyTo(10, m_flash[m_level], m_page * page_size, page_size);
                }
                m_rx.Clear();
                m_page--;
                if (m_failed || m_page < FIRST_PAGE)
                    Finish();
                else
                    Request();
            }
        }

        private void Request()
        {
            byte[] request = { 0xDF, 0xBE, 0, 0, 8, 0, (byte)m_page, (byte)(m_page >> 8), 0, 0, (byte)m_page, (byte)(m_page >> 8), 0, 0 };
            int sum = Sum(request, request.Length);
            request[2] = (byte)sum;
            request[3] = (byte)(sum >> 8);
            Send(request);
        }

        private void Finish()
        {
            m_stage = 0;
            Text((m_failed ? "Download failed" : "Download successful") + "\r\nStarting application\r\n");
        }

        private void Text(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }

        private uint Number(int index)
        {
            return (uint)(m_rx[index] | (m_rx[index + 1] << 8) | (m_rx[index + 2] << 16) | (m_rx[index + 3] << 24));
        }

        // a frame starts with its two marker bytes and a 16-bit sum of the markers and of the bytes from 4 on
        private bool Valid(byte first, byte second, int length)
        {
            return m_rx[0] == first && m_rx[1] == second && Sum(m_rx.ToArray(), length) == (m_rx[2] | (m_rx[3] << 8));
        }

        private static int Sum(byte[] frame, int length)
        {
            int sum = frame[0] + frame[1];
            for (int i = 4; i < length; i++)
                sum += frame[i];
            return sum & 0xFFFF;
        }
    }
}
