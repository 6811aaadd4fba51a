// Stand-in for a Fluke bench multimeter on its RS-232 port: the 8808A, or the 8846A in Fluke 45 emulation.
// It takes one command line at a time (CR LF) and answers with the prompt "=>" (done) or "?>" (refused);
// a reading measures the simulated bench (cBench) in the configured mode and range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ProbitBench
{
    public class cFlukeDevice : aSerialDevice
    {
        /// <summary>Per mode: the full scale of range 1 (of range n it is ×10^(n-1)) and the number of ranges.
        /// The current ranges are 40 mA, 400 mA and 4 A: RANGE 2 is the 400 mA range that the calibrator asks for.</summary>
        private static readonly Dictionary<string, double[]> MODES = new Dictionary<string, double[]> {
            { "VDC", new[] { 0.2, 5 } }, { "VAC", new[] { 0.2, 5 } }, { "ADC", new[] { 0.04, 3 } },
            { "AAC", new[] { 0.04, 3 } }, { "OHMS", new[] { 200.0, 7 } }, { "FREQ", new[] { 1e3, 5 } } };

        private readonly string m_model;
        private readonly StringBuilder m_line = new StringBuilder();
        public string m_mode = "VDC", m_rate = "S";
        /// <summary>The fixed range, 0 while auto-ranging.</summary>
        public int m_range;

        /// <summary>model: "8808A", or "45" for the 8846A in Fluke 45 emulation.</summary>
        public cFlukeDevice(string model)
        {
            m_model = model;
        }

        protected override string[] GetPnpLines()
        {
            return new[] { "USB Serial Port", "FTDIBUS\\VID_0403+PID_6001+FL" + m_model + "\\0000" };
        }

        protected override void Receive(byte[] data)
        {
            foreach (char c in Encoding.ASCII.GetString(data))
            {
                if (c != '\n') { if (c != '\r') m_line.Append(c); continue; }
                string line = m_line.ToString().Trim().ToUpperInvariant();
                m_line.Length = 0;
                if (line.Length > 0)
                    Send(Encoding.ASCII.GetBytes(Execute(line) ? "=>\r\n" : "?>\r\n"));
            }
        }

        private bool Execute(string line)
        {
            string[] words = line.Split(' ');
            int range;
            if (MODES.ContainsKey(line)) { m_mode = line; m_range = 0; }
            else if (line == "*IDN?") Send(Encoding.ASCII.GetBytes("FLUKE, " + m_model + ", 8123456, 1.0 D1.0\r\n"));
            else if (line == "MEAS1?" || line == "MEAS?") Send(Encoding.ASCII.GetBytes(Reading() + "\r\n"));
            else if (words.Length == 2 && words[0] == "RATE" && "SMF".Contains(words[1]) && words[1].Length == 1) m_rate = words[1];
            else if (line == "AUTO") m_range = 0;
            else if (line == "FIXED") m_range = m_range > 0 ? m_range : AutoRange();
            else if (words.Length == 2 && words[0] == "RANGE" && int.TryParse(words[1], out range) && range >= 1 && range <= MODES[m_mode][1]) m_range = range;
            else if (line == "*RST") { m_mode = "VDC"; m_rate = "S"; m_range = 0; }
            else if (line != "*CLS") return false;
            return true;
        }

        /// <summary>What the meter sees on its leads in the present mode.</summary>
        private double Measure()
        {
            switch (m_mode)
            {
                case "VDC": return cBench.s_bus_voltage;
                case "VAC": return cBench.s_bus_ac_voltage;
                case "ADC": return cBench.s_bus_current;
                case "AAC": return cBench.s_bus_ac_current;
                case "OHMS": return cBench.s_resistance;
            }
            return cBench.s_signal_frequency;
        }

        /// <summary>The smallest range that holds the present value.</summary>
        private int AutoRange()
        {
            int range = 1;
            while (range < MODES[m_mode][1] && Math.Abs(Measure()) > FullScale(range)) range++;
            return range;
        }

        private double FullScale(int range)
        {
            return MODES[m_mode][0] * Math.Pow(10, range - 1);
        }

        /// <summary>The reading with its unit; "OL" (overload) when the value exceeds the fixed range.</summary>
        private string Reading()
        {
            double value = Measure();
            if (Math.Abs(value) > FullScale(m_range > 0 ? m_range : AutoRange()))
                return "OL " + m_mode;
            return value.ToString("+0.0000E+0;-0.0000E+0", CultureInfo.InvariantCulture) + " " + m_mode;
        }
    }
}
