// Stand-in for the STM32 system-memory boot loader (ST AN3155) of an STM32F4-based Probit device
// (product id 0x413, 1 MB flash at 0x08000000), already in boot mode. It is plugged in as one
// channel of a two-channel QuavaRia2, so that the multichannel download runs. It answers sync (0x7F),
// GET, GET VERSION, GET ID, READ MEMORY, GO, WRITE MEMORY, EXTENDED ERASE (mass erase) and
// WRITE UNPROTECT; GO and WRITE UNPROTECT reset it, after which it waits for sync again.
// Writing programs flash the way the chip does (bits can only be cleared; erase sets them).
using System.Collections.Generic;

namespace ProbitBench
{
    public class cSTM32BootloaderDevice : aSerialDevice
    {
        private const byte ACK = 0x79, NACK = 0x1F, VERSION = 0x31;
        private const int FLASH_BASE = 0x08000000;
        private static readonly byte[] s_commands = { 0x00, 0x01, 0x02, 0x11, 0x21, 0x31, 0x44, 0x73 };

        /// <summary>The flash; it holds an old image (zeros) until erased.</summary>
        public readonly byte[] m_flash = new byte[1024 * 1024];
        private readonly string m_serial;
        private readonly List<byte> m_rx = new List<byte>();
        private bool m_synced;
        private int m_stage; // 0 command, 1 address, 2 length (+ data), 3 erase
        private byte m_command;
        private int m_address;

        /// <param name="serial">8 serial characters plus the channel letter (A, B), e.g. "STM32BL0A"</param>
        public cSTM32BootloaderDevice(string serial)
        {
            m_serial = serial;
        }

        protected override string[] GetPnpLines()
        {
            return new string[] { "QuavaRia2", "FTDIBUS\\VID_0403+PID_D047+" + m_serial + "\\0000" };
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
                if (m_rx.Count == 1 && m_rx[0] == 0x7F)
                {
                    m_synced = true;
                    Reply(ACK);
                }
                else if (!m_synced)
                    m_rx.Clear();
                else if (m_rx.Count == 2)
                    Command(m_rx[0], m_rx[1] == (byte)~m_rx[0]);
            }
            else if (m_stage == 1 && m_rx.Count == 5)
            {
                m_address = (m_rx[0] << 24) | (m_rx[1] << 16) | (m_rx[2] << 8) | m_rx[3];
                bool ok = Xor(0, 4) == m_rx[4] && InFlash(m_address, 1);
                m_stage = ok && m_command != 0x21 ? 2 : 0;
                m_synced = !(ok && m_command == 0x21);
                Reply(ok ? ACK : NACK);
            }
            else if (m_stage == 2 && m_command == 0x11 && m_rx.Count == 2)
            {
                int count = m_rx[0] + 1;
                bool ok = m_rx[1] == (byte)~m_rx[0] && InFlash(m_address, count);
                List<byte> answer = new List<byte> { ok ? ACK : NACK };
                for (int i = 0; ok && i < count; i++)
                    answer.Add(m_flash[m_address - FLASH_BASE + i]);
                m_stage = 0;
                Reply(answer.ToArray());
            }
            else if (m_stage == 2 && m_command == 0x31 && m_rx.Count == m_rx[0] + 3)
            {
                int count = m_rx[0] + 1;
                bool ok = Xor(0, count + 1) == m_rx[count + 1] && InFlash(m_address, count);
                for (int i = 0; ok && i < count; i++)
                    m_flash[m_address - FLASH_BASE + i] &= m_rx[1 + i];
                m_stage = 0;
                Reply(ok ? ACK : NACK);
            }
            else if (m_stage == 3 && m_rx.Count == 3)
            {
                // only the mass erase (0xFFFF) and the bank erases (0xFFFE, 0xFFFD) of the whole flash
                bool ok = m_rx[0] == 0xFF && m_rx[1] >= 0xFD && m_rx[2] == Xor(0, 2);
                for (int i = 0; ok && i < m_flash.Length; i++)
                    m_flash[i] = 0xFF;
                m_stage = 0;
                Reply(ok ? ACK : NACK);
            }
        }

        private void Command(byte command, bool complement_ok)
        {
            m_command = command;
            if (!complement_ok || System.Array.IndexOf(s_commands, command) < 0)
            {
                Reply(NACK);
                return;
            }
            switch (command)
            {
                case 0x00:
                    List<byte> answer = new List<byte> { ACK, (byte)s_commands.Length, VERSION };
                    answer.AddRange(s_commands);
                    answer.Add(ACK);
                    Reply(answer.ToArray());
                    break;
                case 0x01:
                    Reply(ACK, VERSION, 0x00, 0x00, ACK);
                    break;
                case 0x02:
                    Reply(ACK, 0x01, 0x04, 0x13, ACK);
                    break;
                case 0x44:
                    m_stage = 3;
                    Reply(ACK);
                    break;
                case 0x73:
                    m_synced = false; // the chip resets after write unprotect
                    Reply(ACK, ACK);
                    break;
                default:
                    m_stage = 1;
                    Reply(ACK);
                    break;
            }
        }

        private void Reply(params byte[] answer)
        {
            m_rx.Clear();
            Send(answer);
        }

        private byte Xor(int from, int count)
        {
            byte x = 0;
            for (int i = from; i < from + count; i++)
                x ^= m_rx[i];
            return x;
        }

        private bool InFlash(int address, int count)
        {
            return address >= FLASH_BASE && address - FLASH_BASE + count <= m_flash.Length;
        }
    }
}
