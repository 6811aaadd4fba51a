// Stand-in for the Korad KA3005P power supply on its USB serial port. Commands have no terminators: they are told
// apart by their prefix, a number ends at the next command or when the line goes idle. Only queries are answered,
// with exactly 5 characters. The output feeds the DUT (cBench.s_supply_load): constant voltage, or constant current
// once the load would draw more than the current limit. The DUT's lamp lights with the power delivered (cBench.s_light).
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ProbitBench
{
    public class cKoradDevice : aSerialDevice
    {
        public const int IDLE_MS = 20;
        private static readonly Regex COMMAND = new Regex(@"^(\*IDN\?|OUT[01]|[VI](SET|OUT)1\?|[VI]SET1:[0-9.]*)");

        public double m_voltage, m_current;
        public bool m_output;
        private readonly StringBuilder m_received = new StringBuilder();
        private readonly Timer m_idle;

        public cKoradDevice()
        {
            m_idle = new Timer(state => Execute(true));
        }

        protected override string[] GetPnpLines()
        {
            return new[] { "USB Serial Port", "USB\\VID_0416&PID_5011\\KA3005P" };
        }

        protected override void Receive(byte[] data)
        {
            lock (m_received)
                m_received.Append(Encoding.ASCII.GetString(data));
            Execute(false);
            m_idle.Change(IDLE_MS, Timeout.Infinite);
        }

        /// <summary>Carries out the complete commands received; once idle, a trailing number is complete too and what is not a command is dropped.</summary>
        private void Execute(bool idle)
        {
            lock (m_received)
            {
                while (m_received.Length > 0)
                {
                    string text = m_received.ToString();
                    Match match = COMMAND.Match(text);
                    if (!match.Success || (match.Length == text.Length && match.Value.Contains(":")))
                    {
                        if (!idle) return;
                        if (!match.Success) { m_received.Remove(0, 1); continue; }
                    }
                    m_received.Remove(0, match.Length);
                    string command = match.Value;
                    double value;
                    if (command == "*IDN?") Send(Encoding.ASCII.GetBytes("KORADKA3005PV2.0"));
                    else if (command.StartsWith("OUT")) m_output = command == "OUT1";
                    else if (command.EndsWith("?")) Send(Encoding.ASCII.GetBytes(Read(command)));
                    else if (double.TryParse(command.Substring(6), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        if (command[0] == 'V') m_voltage = Math.Min(30, value); else m_current = Math.Min(5, value);
                    }
                    if (!command.EndsWith("?"))
                    {
                        double[] output = Output();
                        cBench.s_light = cBench.LUX_PER_WATT * output[0] * output[1];
                    }
                }
            }
        }

        /// <summary>The voltage and the current on the output.</summary>
        private double[] Output()
        {
            // at the set voltage the load draws V/R; above the current limit the supply holds the current instead
            double load_current = m_output ? m_voltage / cBench.s_supply_load : 0;
            double current = Math.Min(load_current, m_current);
            return new[] { current < load_current ? current * cBench.s_supply_load : (m_output ? m_voltage : 0), current };
        }

        /// <summary>The 5-character answer to a query.</summary>
        private string Read(string query)
        {
            switch (query)
            {
                case "VSET1?": return m_voltage.ToString("00.00", CultureInfo.InvariantCulture);
                case "ISET1?": return m_current.ToString("0.000", CultureInfo.InvariantCulture);
                case "VOUT1?": return Output()[0].ToString("00.00", CultureInfo.InvariantCulture);
            }
            return Output()[1].ToString("0.000", CultureInfo.InvariantCulture);
        }
    }
}
