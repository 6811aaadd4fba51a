// Stand-in for the Tektronix TDS2014 oscilloscope on its RS-232 port. It takes lines of ';'-separated commands
// and queries (CR LF), keeps the settings it is sent, and answers the queries of a line in one line (LF), with
// headers while HEADER is ON. Measurements and waveform data come from the simulated bench's signal (cBench).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ProbitBench
{
    public class cTektronixDevice : aSerialDevice
    {
        public const int RECORD_LENGTH = 2500;
        public const double NO_MEASUREMENT = 9.9E37;
        private static readonly Dictionary<string, string> UNITS = new Dictionary<string, string> {
            { "PWIDTH", "\"s\"" }, { "NWIDTH", "\"s\"" }, { "RISE", "\"s\"" }, { "FALL", "\"s\"" }, { "PERIOD", "\"s\"" },
            { "FREQUENCY", "\"Hz\"" }, { "MEAN", "\"V\"" } };

        /// <summary>The settings by header path, in the order the scope reports them.</summary>
        public readonly Dictionary<string, string> m_settings = new Dictionary<string, string>();
        public bool m_header = true;
        public int m_hardcopies;
        private readonly StringBuilder m_line = new StringBuilder();

        public cTektronixDevice()
        {
            foreach (string setting in new[] { "HORIZONTAL:MAIN:SECDIV 5.0E-4", "HORIZONTAL:MAIN:POSITION 0.0E0",
                "SELECT:CH1 1", "SELECT:CH2 0", "SELECT:CH3 0", "SELECT:CH4 0",
                "TRIGGER:MAIN:MODE AUTO", "TRIGGER:MAIN:TYPE EDGE", "TRIGGER:MAIN:EDGE:SLOPE RISE", "TRIGGER:MAIN:EDGE:COUPLING DC",
                "TRIGGER:MAIN:EDGE:SOURCE CH1", "TRIGGER:MAIN:LEVEL 0.0E0", "ACQUIRE:STOPAFTER RUNSTOP", "ACQUIRE:STATE 1",
                "MEASUREMENT:IMMED:TYPE PERIOD", "MEASUREMENT:IMMED:UNITS \"s\"", "MEASUREMENT:IMMED:SOURCE CH1",
                "DATA:ENCDG RIBINARY", "DATA:DESTINATION REFA", "DATA:SOURCE CH1", "DATA:START 1", "DATA:STOP 2500", "DATA:WIDTH 1" })
                m_settings[setting.Split(' ')[0]] = setting.Split(' ')[1];
            for (int channel = 1; channel <= 4; channel++)
                foreach (string setting in new[] { "SCALE 1.0E0", "POSITION 0.0E0", "COUPLING DC", "INVERT OFF" })
                    m_settings["CH" + channel + ":" + setting.Split(' ')[0]] = setting.Split(' ')[1];
        }

        protected override string[] GetPnpLines()
        {
            return new[] { "USB Serial Port", "FTDIBUS\\VID_0403+PID_6001+TDS2014\\0000" };
        }

        protected override void Receive(byte[] data)
        {
            foreach (char c in Encoding.ASCII.GetString(data))
            {
                if (c != '\n') { if (c != '\r') m_line.Append(c); continue; }
                List<string> answers = new List<string>();
                foreach (string part in m_line.ToString().Split(';'))
                    Execute(part.Trim().TrimStart(':').ToUpperInvariant(), answers);
                m_line.Length = 0;
                if (answers.Count > 0)
                    Send(Encoding.ASCII.GetBytes(string.Join(";", answers) + "\n"));
            }
        }

        /// <summary>
        /// Only full, unabbreviated headers are matched here, and a command or query it does not
        /// know is dropped with no answer. The real oscilloscope also takes the short forms of
        /// headers (such as HOR:MAI:SECD) and reports an unknown header as a command error.
        /// </summary>
        private void Execute(string part, List<string> answers)
        {
            int space = part.IndexOf(' ');
            string path = space < 0 ? part : part.Substring(0, space), value = space < 0 ? "" : part.Substring(space + 1).Trim();
            if (path == "*IDN?")
                answers.Add("TEKTRONIX,TDS 2014,C010203,CF:91.1CT FV:v22.11");
            else if (path == "HEADER")
                m_header = value == "ON" || value == "1";
            else if (path == "HARDCOPY" && value == "START")
                m_hardcopies++;
            else if (path == "MEASUREMENT:IMMED:VALUE?")
                answers.Add(Answer("MEASUREMENT:IMMED:VALUE", Measure().ToString("0.0000E+0", CultureInfo.InvariantCulture)));
            else if (path == "CURVE?")
                answers.Add(Answer("CURVE", Curve()));
            else if (path.EndsWith("?"))
            {
                // a query of a setting or of a group of them: the first with its full header, the rest relative to the group
                string key = path.TrimEnd('?');
                List<string> leaves = new List<string>();
                foreach (KeyValuePair<string, string> setting in m_settings)
                    if (setting.Key == key || setting.Key.StartsWith(key + ":"))
                        leaves.Add(leaves.Count == 0 ? Answer(setting.Key, setting.Value) : (m_header ? setting.Key.Substring(key.Length + 1) + " " : "") + setting.Value);
                if (leaves.Count > 0)
                    answers.Add(string.Join(";", leaves));
            }
            else if (m_settings.ContainsKey(path) && value.Length > 0)
            {
                if (path.StartsWith("SELECT:"))
                    value = value == "ON" || value == "1" ? "1" : "0";
                else if (path == "DATA:START" || path == "DATA:STOP")
                    value = Math.Max(1, Math.Min(RECORD_LENGTH, int.Parse(value))).ToString();
                else if (path == "MEASUREMENT:IMMED:TYPE")
                    m_settings["MEASUREMENT:IMMED:UNITS"] = UNITS.ContainsKey(value) ? UNITS[value] : "\"\"";
                m_settings[path] = value;
            }
        }

        private string Answer(string path, string value)
        {
            return (m_header ? ":" + path + " " : "") + value;
        }

        private double Number(string path)
        {
            return double.Parse(m_settings[path], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>The immediate measurement of the signal on its source channel; 9.9E37 when there is none.</summary>
        private double Measure()
        {
            string source = m_settings["MEASUREMENT:IMMED:SOURCE"];
            if (!m_settings.ContainsKey("SELECT:" + source) || m_settings["SELECT:" + source] != "1")
                return NO_MEASUREMENT;
            double frequency = cBench.s_signal_frequency, duty = cBench.s_signal_duty;
            switch (m_settings["MEASUREMENT:IMMED:TYPE"])
            {
                case "PWIDTH": return duty / frequency;
                case "NWIDTH": return (1 - duty) / frequency;
                case "RISE": case "FALL": return cBench.s_signal_edge;
                case "PERIOD": return 1 / frequency;
                case "FREQUENCY": return frequency;
                case "MEAN": return cBench.s_signal_low + (cBench.s_signal_high - cBench.s_signal_low) * duty;
            }
            return NO_MEASUREMENT;
        }

        /// <summary>The samples START..STOP of the data source's record (10 divisions around the horizontal position),
        /// 25 digitizing levels per vertical division, times 256 at width 2.</summary>
        private string Curve()
        {
            // The samples are sent as comma-separated decimal numbers whatever DATA:ENCDG holds.
            // With RIBINARY, the real scope sends them as a binary block that starts with '#'.
            string channel = m_settings["DATA:SOURCE"];
            double seconds_per_sample = Number("HORIZONTAL:MAIN:SECDIV") * 10 / RECORD_LENGTH;
            int width = (int)Number("DATA:WIDTH") == 2 ? 256 : 1;
            List<string> samples = new List<string>();
            for (int i = (int)Number("DATA:START"); i <= (int)Number("DATA:STOP"); i++)
            {
                double volts = cBench.Signal((i - 1 - RECORD_LENGTH / 2) * seconds_per_sample + Number("HORIZONTAL:MAIN:POSITION"));
                double level = (volts / Number(channel + ":SCALE") + Number(channel + ":POSITION")) * 25 * width;
                samples.Add(((int)Math.Max(-128 * width, Math.Min(128 * width - 1, Math.Round(level)))).ToString());
            }
            return string.Join(",", samples);
        }
    }
}
