// Stand-in for a Trinamic stepper motor module (TMCL, module address 1, motor 0) on its serial port. It takes 9-byte
// commands (address, command, type, motor, value big-endian, checksum) and replies to each with 9 bytes (reply address,
// module address, status, command, value, checksum). The motor's position follows what it is told: MVP moves it
// (absolute or relative) and replies with the position reached, ROR/ROL turn it at a velocity (steps/s), MST stops it
// and replies with where it stopped, SAP sets the maximum positioning speed (4) and acceleration (5).
using System;
using System.Collections.Generic;

namespace ProbitBench
{
    public class cTMCLDevice : aSerialDevice
    {
        public const int IDLE_MS = 50, MAX_VALUE = 2047;
        private const byte MODULE_ADDRESS = 1, REPLY_ADDRESS = 2, ROR = 1, ROL = 2, MST = 3, MVP = 4, SAP = 5;
        private const byte OK = 100, INVALID_COMMAND = 2, WRONG_TYPE = 3, INVALID_VALUE = 4;

        public int m_max_speed = 1000, m_max_acceleration = 1000;
        /// <summary>The position (steps) at m_since, and the velocity (steps/s, negative when turning left) since then.</summary>
        private double m_position;
        private int m_velocity;
        private DateTime m_since = DateTime.Now, m_last_received;
        private readonly List<byte> m_received = new List<byte>();

        protected override string[] GetPnpLines()
        {
            return new[] { "USB Serial Port", "FTDIBUS\\VID_0403+PID_6001+TMCM1110\\0000" };
        }

        public int GetPosition()
        {
            return (int)Math.Round(m_position + m_velocity * (DateTime.Now - m_since).TotalSeconds);
        }

        protected override void Receive(byte[] data)
        {
            // a command's bytes follow each other closely: after a pause, what is left is noise
            if ((DateTime.Now - m_last_received).TotalMilliseconds > IDLE_MS) m_received.Clear();
            m_last_received = DateTime.Now;
            m_received.AddRange(data);
            while (m_received.Count >= 9)
            {
                byte checksum = 0;
                for (int i = 0; i < 8; i++) checksum += m_received[i];
                if (checksum != m_received[8]) { m_received.RemoveAt(0); continue; }
                byte[] command = m_received.GetRange(0, 9).ToArray();
                m_received.RemoveRange(0, 9);
                if (command[0] == MODULE_ADDRESS)
                    Execute(command[1], command[2], command[3], command[4] << 24 | command[5] << 16 | command[6] << 8 | command[7]);
            }
        }

        private void Execute(byte command, byte type, byte motor, int value)
        {
            byte status = OK;
            if (motor != 0) status = INVALID_VALUE;
            else if (command == ROR || command == ROL || command == MST)
            {
                if (value < 0 || value > MAX_VALUE) status = INVALID_VALUE;
                else Turn(command == MST ? 0 : command == ROR ? value : -value);
                if (command == MST) value = GetPosition();
            }
            else if (command == MVP)
            {
                if (type > 1) status = WRONG_TYPE;
                else { value += type == 1 ? GetPosition() : 0; m_position = value; m_velocity = 0; m_since = DateTime.Now; }
            }
            else if (command == SAP)
            {
                if (type != 4 && type != 5) status = WRONG_TYPE;
                else if (value < 0 || value > MAX_VALUE) status = INVALID_VALUE;
                else if (type == 4) m_max_speed = value; else m_max_acceleration = value;
            }
            else status = INVALID_COMMAND;
            List<byte> reply = new List<byte> { REPLY_ADDRESS, MODULE_ADDRESS, status, command, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            byte checksum = 0;
            reply.ForEach(b => checksum += b);
            reply.Add(checksum);
            Send(reply);
        }

        /// <summary>Turns at velocity from where the motor is now.</summary>
        private void Turn(int velocity)
        {
            m_position = GetPosition();
            m_since = DateTime.Now;
            m_velocity = velocity;
        }
    }
}
