// cMeasurementAPI's jobs (issue 5), each through the real cMeasurementAPI, cCOMPort with the WMI stand-in, Mono's
// SerialPort and the bench's instruments, all plugged in once (discovery probes every port, about 0.6 s each).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GalvoDex;
using GalvoDex.Communication;
using MeasurementAPI;
using MeasurementAPI.BGLIB;
using MeasurementAPI.Extech;
using MeasurementAPI.Fluke;
using MeasurementAPI.Global.Defines;
using MeasurementAPI.Korad;
using MeasurementAPI.RS232;
using MeasurementAPI.TMCL;
using MeasurementAPI.Tektronix;
using ProbitBench;
using ProbitConstants.Probit.Defines;
using Xunit;
using ProbitDefines = GalvoDex.Global.Defines;

namespace ProbitCalibrator.Tests.MeasurementAPITests
{
    /// <summary>The instruments and a Probit device (wired to the RS232 adapter) plugged in in a temporary directory,
    /// and one cMeasurementAPI that has listed them.</summary>
    public class cInstrumentBench : IDisposable
    {
        /// <summary>
        /// KINDS order matters: the test that checks discovery pairs KINDS[i] with its expected
        /// type by index and connects only to the first five, which are found by probing; the last
        /// three are listed as UNKNOWN and are connected with an explicit type.
        /// </summary>
        public static readonly string[] KINDS = { "Fluke8808A", "Fluke45", "ExtechSDL400", "TektronixTDS2014", "KoradKA3005P", "RS232", "BGLIB", "TMCL" };
        /// <summary>
        /// Kept so that Dispose can leave the temporary directory before deleting it.
        /// </summary>
        private readonly string m_old_directory = Directory.GetCurrentDirectory();
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Filled in the constructor, one device per kind name; tests read a device's m_port_name
        /// here to pick its entry out of m_list.
        /// </summary>
        public readonly Dictionary<string, aSerialDevice> m_devices = new Dictionary<string, aSerialDevice>();
        /// <summary>
        /// The Probit device is not in m_devices, but it is plugged in, wired to the RS232 adapter
        /// and unplugged together with them.
        /// </summary>
        public readonly cProbitDevice m_dut = new cProbitDevice(ProbitDefines.eHardwareDeviceType.PROBIT_LAB2);
        public readonly cMeasurementAPI m_api = new cMeasurementAPI();
        public readonly List<cMeasurementConnectionInfo> m_list = new List<cMeasurementConnectionInfo>();
        /// <summary>
        /// Every answer event of m_api is queued here as (result, parameters); Connect empties it
        /// so that a test reads only the answers to its own commands.
        /// </summary>
        public readonly BlockingCollection<Tuple<eMeasurementAnswerResult, List<object>>> m_events = new BlockingCollection<Tuple<eMeasurementAnswerResult, List<object>>>();

        public cInstrumentBench()
        {
            Directory.CreateDirectory(m_directory);
            // The current directory is switched before any device is plugged in, so the bench is
            // set up in the temporary directory that Dispose deletes.
            Directory.SetCurrentDirectory(m_directory);
            foreach (string kind in KINDS)
                (m_devices[kind] = Program.s_kinds[kind]()).PlugIn();
            m_dut.PlugIn();
            ((cRS232AdapterDevice)m_devices["RS232"]).Wire(m_dut);
            // Init must succeed before the answer handler is added and the connection list is
            // read.
            Assert.True(m_api.Init());
            m_api.AddAnswerReceiveEvent((result, parameters) => m_events.Add(Tuple.Create(result, parameters)));
            // Discovery probes every port here, once for the whole fixture, and every test class
            // instance shares the resulting m_list.
            Assert.True(m_api.GetConnectionList(m_list));
        }

        public void Dispose()
        {
            // The API is uninitialised before the devices it may still hold open are unplugged.
            m_api.Uninit();
            foreach (aSerialDevice device in m_devices.Values.Concat(new[] { m_dut }))
                device.Unplug();
            // The previous directory is restored first, so the process is not inside the directory
            // being deleted.
            Directory.SetCurrentDirectory(m_old_directory);
            Directory.Delete(m_directory, true);
        }
    }

    /// <summary>
    /// Sharing the "Bench" collection with cProbitAPITests keeps xUnit from running the two classes
    /// in parallel, since both change the process's current directory; the class fixture gives one
    /// bench to all facts, so each fact sets the cBench values it relies on.
    /// </summary>
    [Collection("Bench")]
    public class cMeasurementAPITests : IClassFixture<cInstrumentBench>
    {
        private readonly cInstrumentBench m_bench;
        private readonly cMeasurementAPI m_api;

        public cMeasurementAPITests(cInstrumentBench bench)
        {
            m_bench = bench;
            m_api = bench.m_api;
        }

        /// <summary>
        /// Single fails the test if no list entry, or more than one, is on the device's port; type
        /// is passed through unchanged, null for the kinds that discovery recognises.
        /// </summary>
        private void Connect(string kind, eHardwareDeviceType? type = null, dMeasurementDirectReceive direct_receive = null)
        {
            cMeasurementConnectionInfo info = m_bench.m_list.Single(entry => entry.m_device_comport_name == m_bench.m_devices[kind].m_port_name);
            // With no direct receiver the ordinary connection is made; otherwise direct mode
            // routes each received byte to direct_receive.
            Assert.True(direct_receive == null ? m_api.ConnectToMeasurement(info, type, "") : m_api.ConnectToMeasurementDirectMode(info, type, "", null, null, null, direct_receive));
            Tuple<eMeasurementAnswerResult, List<object>> stale;
            // Any answers produced while connecting are discarded so that they are not taken for
            // answers to later commands.
            while (m_bench.m_events.TryTake(out stale)) { }
        }

        // The frame of the next answer, which must have the expected result.
        private object Received(eMeasurementAnswerResult expected = eMeasurementAnswerResult.OK)
        {
            Tuple<eMeasurementAnswerResult, List<object>> answer;
            // Waits up to 5 s for the next queued answer; the answer's result must match, and the
            // frame is the third parameter of the event.
            Assert.True(m_bench.m_events.TryTake(out answer, 5000), "no answer");
            Assert.Equal(expected, answer.Item1);
            return answer.Item2[2];
        }

        /// <summary>
        /// The command must be accepted with OK, and only then is its answer read, so a refused
        /// send fails at once instead of timing out.
        /// </summary>
        private object Answer(Func<eMeasurementResult> command, eMeasurementAnswerResult expected = eMeasurementAnswerResult.OK)
        {
            Assert.Equal(eMeasurementResult.OK, command());
            return Received(expected);
        }

        /// <summary>
        /// GetValue fills the unit by reference; returning value and unit as a pair lets one
        /// Assert.Equal check both, including the null/null pair of an overload.
        /// </summary>
        private static Tuple<double?, string> Reading(object fluke_frame)
        {
            int? channel = null;
            string unit = null;
            double? value = ((cFlukeFrame)fluke_frame).GetValue(ref channel, ref unit);
            return Tuple.Create(value, unit);
        }

        // What a parser makes of an instrument's dot decimal on a PC whose culture writes a decimal comma.
        private static T UnderCommaCulture<T>(Func<T> parse)
        {
            // The thread's culture is saved, set to de-DE for the parse, and restored in finally
            // even if the parse throws, so later code on the thread keeps its culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { return parse(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ListsEachDiscoverableTypeOnItsPortAndConnectsToIt()
        {
            // Index by index with KINDS: the Fluke45 device is expected to be listed as
            // FLUKE_8846A, and the RS232, BGLIB and TMCL devices as UNKNOWN.
            eHardwareDeviceType[] types = { eHardwareDeviceType.FLUKE_8808A, eHardwareDeviceType.FLUKE_8846A, eHardwareDeviceType.EXTECH_SDL400,
                eHardwareDeviceType.TEKTRONIX_TDS2014, eHardwareDeviceType.KORAD_KA3005P, eHardwareDeviceType.UNKNOWN, eHardwareDeviceType.UNKNOWN, eHardwareDeviceType.UNKNOWN };
            // Both sides are ordered by port name, so the order in which discovery lists the ports
            // does not matter.
            Assert.Equal(cInstrumentBench.KINDS.Select((kind, i) => Tuple.Create(m_bench.m_devices[kind].m_port_name, types[i])).OrderBy(entry => entry.Item1),
                m_bench.m_list.Select(entry => Tuple.Create(entry.m_device_comport_name, entry.m_device_type)).OrderBy(entry => entry.Item1));
            for (int i = 0; i < 5; i++)
            {
                Connect(cInstrumentBench.KINDS[i]);
                Assert.Equal(types[i], m_api.IsConnectedWith());
            }
        }

        [Fact]
        public void MultimeterMeasuresTheBusInItsConfiguredMode()
        {
            // The bus values are set before connecting; the multimeter reads 12.5 in VDC mode and
            // 0.25 in ADC mode.
            cBench.s_bus_voltage = 12.5;
            cBench.s_bus_current = 0.25;
            Connect("Fluke8808A");
            foreach (Tuple<eMultimeterMode, double, string> mode in new[] { Tuple.Create(eMultimeterMode.VDC, 12.5, "VDC"), Tuple.Create(eMultimeterMode.ADC, 0.25, "ADC") })
            {
                // Mode, auto range and slow rate must each be answered OK before the measurement,
                // which must return the mode's value with a unit named like the mode.
                Answer(() => m_api.ConfigureMeasureMode(mode.Item1, 1));
                Answer(() => m_api.ConfigureRange(eMultimeterRange.AUTO, 1, null));
                Answer(() => m_api.ConfigureRate(eMultimeterRate.SLOW, 1));
                Assert.Equal(Tuple.Create((double?)mode.Item2, mode.Item3), Reading(Answer(() => m_api.MeasureValue(1))));
            }
        }

        // A refused command (NACK), a reading that is no number (overload), then flush and reset (back to VDC, auto range).
        [Fact]
        public void MultimeterRefusesABadRangeGivesNoValueOnOverloadAndResets()
        {
            cBench.s_bus_voltage = 12.5;
            cBench.s_bus_current = 0.25;
            Connect("Fluke45");
            // A fixed range of 9 is refused with EXECUTION_ERROR in the answer, although the send
            // itself returns OK.
            Answer(() => m_api.ConfigureRange(eMultimeterRange.FIXED, 1, 9), eMeasurementAnswerResult.EXECUTION_ERROR);
            Answer(() => m_api.ConfigureMeasureMode(eMultimeterMode.ADC, 1));
            Answer(() => m_api.ConfigureRange(eMultimeterRange.FIXED, 1, 1));
            // 0.25 A measured on fixed range 1 is not a number, so GetValue gives neither a value
            // nor a unit.
            Assert.Equal(Tuple.Create((double?)null, (string)null), Reading(Answer(() => m_api.MeasureValue(1))));
            Answer(m_api.FlushCommunicationPipe);
            Answer(m_api.ResetDevice);
            // After the reset the same bus reads 12.5 VDC again, without the mode or range being
            // configured.
            Assert.Equal(Tuple.Create((double?)12.5, "VDC"), Reading(Answer(() => m_api.MeasureValue(1))));
        }

        [Fact]
        public void LightMeterReadsTheLightOnTheBench()
        {
            cBench.s_light = 123.4;
            Connect("ExtechSDL400");
            Thread.Sleep(cExtechDevice.PERIOD_MS); // frames sent before the connection are passed over
            int? channel = null;
            string unit = null;
            // The meter reports 123.4 with the unit "lx", the value set in cBench.s_light.
            Assert.Equal(123.4, ((cExtechFrame)Answer(() => m_api.MeasureValue(1))).GetValue(ref channel, ref unit));
            Assert.Equal("lx", unit);
        }

        [Fact]
        public void ScopeIsConfiguredMeasuresTheSignalGetsItsDataAndPrints()
        {
            // A 0 to 5 V signal at 1 kHz with a 0.25 duty is high for 0.25 ms of each 1 ms period,
            // so its positive width is 2.5e-4 s and its mean is 5 × 0.25 = 1.25 V, the values
            // expected below.
            cBench.s_signal_low = 0;
            cBench.s_signal_high = 5;
            cBench.s_signal_frequency = 1000;
            cBench.s_signal_duty = 0.25;
            Connect("TektronixTDS2014");
            Answer(() => m_api.ConfigureScopeHorizontal(1e-3, 0));
            Answer(() => m_api.ConfigureScopeVertical(1, 0, eScopeVerticalCoupling.DC, null, 2));
            Answer(() => m_api.ShowScopeVertical(true, 2));
            // Everything is set on channel 2; the trigger at 2.5 V sits halfway between the
            // signal's low and high levels.
            Answer(() => m_api.ConfigureScopeTrigger(eScopeTriggerMode.NORMAL, eScopeTriggerType.RISING_EDGE, eScopeTriggerCoupling.DC, 2.5, 2));
            Answer(() => m_api.SetAcquisitionMode(eAcquisitionMode.SINGLE_SEQUENCE));
            foreach (Tuple<eScopeMeasureType, double, string, string> measure in new[] {
                Tuple.Create(eScopeMeasureType.POS_WIDTH, 2.5e-4, "\"s\"", "PWIDTH"), Tuple.Create(eScopeMeasureType.MEAN, 1.25, "\"V\"", "MEAN") })
            {
                int? channel = null;
                string unit = null, type = null;
                // GetValue fills channel, unit and measurement type by reference; the unit keeps
                // the quotes it is sent with.
                double? value = ((cTektronixFrame)Answer(() => m_api.MeasureValue(measure.Item1, 2))).GetValue(ref channel, ref unit, ref type);
                Assert.Equal(Tuple.Create((int?)2, (double?)measure.Item2, measure.Item3, measure.Item4), Tuple.Create(channel, value, unit, type));
            }
            // A raw answer line with a dot decimal must still parse as 2.5E-4 under a
            // decimal-comma culture.
            Assert.Equal(2.5e-4, UnderCommaCulture(() =>
            {
                bool enough_data = false, checksum_error = false;
                int? channel = null;
                string unit = null, type = null;
                return cTektronixFrame.FromBytes(new List<byte>(Encoding.ASCII.GetBytes(":MEASUREMENT:IMMED:TYPE PWIDTH;UNITS \"s\";SOURCE CH2;VALUE 2.5E-4\n")),
                    true, ref enough_data, ref checksum_error).GetValue(ref channel, ref unit, ref type);
            }));

            int? source = null, start = null, stop = null, width = null;
            // The data answer reports source 2, samples 1 to 2500 at width 1, and carries 2500
            // samples.
            List<int> samples = ((cTektronixFrame)Answer(() => m_api.GetData(2, 1))).GetValue(ref source, ref start, ref stop, ref width);
            Assert.Equal(Tuple.Create((int?)2, (int?)1, (int?)2500, (int?)1, 2500), Tuple.Create(source, start, stop, width, samples.Count));
            Assert.Equal(new[] { 0, 125 }, samples.Distinct().OrderBy(sample => sample)); // 0 V and 5 V at 1 V/div, 25 levels per div
            // 2500 samples × 0.25 duty = 625 high samples; the range allows for a few samples at
            // the edges.
            Assert.InRange(samples.Count(sample => sample == 125), 600, 650); // a quarter of 10 periods

            // Print produces no answer that is waited for here; the scope's hardcopy count is
            // polled for up to 100 × 20 ms = 2 s and must then be exactly one.
            Assert.Equal(eMeasurementResult.OK, m_api.Print());
            for (int wait = 0; wait < 100 && ((cTektronixDevice)m_bench.m_devices["TektronixTDS2014"]).m_hardcopies == 0; wait++)
                Thread.Sleep(20);
            Assert.Equal(1, ((cTektronixDevice)m_bench.m_devices["TektronixTDS2014"]).m_hardcopies);
        }

        [Fact]
        public void PowerSupplyReadsBackWhatItWasSetAndWhatItsOutputGives()
        {
            // The supply drives a 10 Ω load, which the comment on the read-backs uses.
            cBench.s_supply_load = 10;
            Connect("KoradKA3005P");
            // set commands are not answered: the answers that follow are those of the read-backs, in order
            Assert.Equal(eMeasurementResult.OK, m_api.ConfigureVoltage(12.5, 1));
            Assert.Equal(eMeasurementResult.OK, m_api.ConfigureCurrent(0.5, 1));
            Assert.Equal(eMeasurementResult.OK, m_api.SetOutput(true, 1));
            int? channel = null;
            // Each read-back sends its command, takes its answer and reads the value; channel is
            // shared across the calls.
            Func<Func<eMeasurementResult>, double?> read = command => ((cKoradFrame)Answer(command)).GetValue(ref channel);
            // 12.5 V into 10 Ω would draw 1.25 A: the supply limits the current to 0.5 A, at 5 V
            Assert.Equal(new double?[] { 12.5, 0.5, 5, 0.5 }, new Func<eMeasurementResult>[] { () => m_api.ReadConfiguredVoltage(1),
                () => m_api.ReadConfiguredCurrent(1), () => m_api.ReadActualVoltage(1), () => m_api.ReadActualCurrent(1) }.Select(read));
            Assert.Equal(eMeasurementResult.OK, m_api.SetOutput(false, 1));
            // With the output off, the actual voltage reads 0.
            Assert.Equal(0, read(() => m_api.ReadActualVoltage(1)));
            // The supply's plain "12.50" must still parse as 12.5 under a decimal-comma culture.
            Assert.Equal(12.5, UnderCommaCulture(() =>
            {
                bool enough_data, checksum_error;
                return cKoradFrame.FromBytes(new List<byte>(Encoding.ASCII.GetBytes("12.50")), true, out enough_data, out checksum_error).GetValue(ref channel);
            }));
        }

        // The calibrator's IO-extension check: the Probit sends bytes out of its IO-extension port, they arrive one
        // event each; the adapter's bytes come back in the Probit's IO-extension answer.
        [Fact]
        public void RS232AdapterCarriesBytesBothWaysToTheProbitIOExtension()
        {
            // RS232 is not recognised by discovery, so its type is given explicitly.
            Connect("RS232", eHardwareDeviceType.RS232);
            // A separate Probit API drives the device wired to the adapter; it is uninitialised in
            // finally so that a failed assert does not leave its port open.
            cProbitAPI probit_api = new cProbitAPI();
            BlockingCollection<List<object>> updates = new BlockingCollection<List<object>>();
            try
            {
                Assert.True(probit_api.Init());
                probit_api.AddUpdateReceiveEvent((result, parameters) => updates.Add(parameters));
                List<cProbitConnectionInfo> probits = new List<cProbitConnectionInfo>();
                Assert.True(probit_api.GetProbitList(probits));
                Assert.True(probit_api.ConnectToProbit(probits.Single(entry => entry.m_device_comport_name == m_bench.m_dut.m_port_name), ""));
                Assert.Equal(ProbitDefines.eProbitResult.OK, probit_api.TransmitIOExtensionData(3, 3000, 1, 2, 3));
                // The three events are read in order, and their data concatenate to the bytes
                // sent.
                Assert.Equal(new byte[] { 1, 2, 3 }, Enumerable.Range(0, 3).SelectMany(i => ((cRS232Frame)Received()).GetData()));
                // Bytes sent through the adapter arrive at the Probit and come back as an update
                // whose frame data are cUChar values.
                Assert.Equal(eMeasurementResult.OK, m_api.SendRS232Data(4, 5, 6));
                List<object> update;
                Assert.True(updates.TryTake(out update, 5000));
                Assert.Equal(new byte[] { 4, 5, 6 }, ((cProbitFrame)update[2]).m_frame_data.Select(value => ((cUChar)value).m_value));
            }
            finally
            {
                probit_api.Uninit();
            }
        }

        [Fact]
        public void BLEScanReportsTheDevicesOfTheBench()
        {
            Connect("BGLIB", eHardwareDeviceType.BGLIB);
            // The scan timings are set and the scan is started, each answered OK.
            Answer(() => m_api.SetScanTimings(1, 100, 50));
            Answer(() => m_api.StartScan(1));
            // Every plugged-in device except the BLE adapter itself, including the Probit, is
            // expected by its address, which is derived from its port name and formatted with
            // BitConverter.ToString so that it can be compared as a string.
            HashSet<string> expected = new HashSet<string>(m_bench.m_devices.Values.Concat(new[] { m_bench.m_dut }).Where(device => !(device is cBGLIBDevice))
                .Select(device => BitConverter.ToString(cBGLIBDevice.GetAddress(device.m_port_name))));
            Dictionary<string, string> seen = new Dictionary<string, string>();
            // Reading continues until every expected address has been seen; other addresses are
            // allowed, repeated reports overwrite the name, and a device that never shows fails in
            // Received after 5 s.
            while (!expected.IsSubsetOf(seen.Keys))
            {
                byte[] address = null;
                string name = null;
                Assert.NotNull(((cBGLIBFrame)Received()).GetRSSI(ref address, ref name));
                seen[BitConverter.ToString(address)] = name;
            }
            Assert.Equal("QuavaRia2", seen[BitConverter.ToString(cBGLIBDevice.GetAddress(m_bench.m_dut.m_port_name))]); // its advertised complete local name
            Assert.Equal(eMeasurementResult.OK, m_api.StopScan());
            // Scan reports still queued after the stop are read past until the acknowledge
            // arrives, so none are left for later tests.
            while (((cBGLIBFrame)Received()).m_command != cBGLIBFrame.eBGLIBCommand.ACKNOWLEDGE) { }
        }

        [Fact]
        public void MotorMovesRotatesStopsAndKeepsItsLimits()
        {
            Connect("TMCL", eHardwareDeviceType.TMCL);
            // The position is the fifth parameter of a TMCL answer frame.
            Func<object, int> position = frame => (int)((cTMCLFrame)frame).m_parameters[4];
            Answer(() => m_api.ConfigureMaxPositioningSpeed(1500));
            Answer(() => m_api.ConfigureMaxAcceleration(5000), eMeasurementAnswerResult.EXECUTION_ERROR); // above 2047
            // The absolute move to 1000 and the relative move of −250 report 1000 and then 1000 −
            // 250 = 750.
            Assert.Equal(1000, position(Answer(() => m_api.MoveToPositionAbsolute(1000))));
            Assert.Equal(750, position(Answer(() => m_api.MoveToPositionRelative(-250))));
            Answer(() => m_api.Rotate(true, 2000));
            // The motor rotates for 100 ms before it is stopped, long enough for its position to
            // move away from 750.
            Thread.Sleep(100);
            Assert.True(position(Answer(m_api.StopMovement)) < 750); // it turned left
        }

        [Fact]
        public void DirectModeCarriesRawBytesBothWays()
        {
            cBench.s_bus_voltage = 12.5;
            BlockingCollection<byte> received = new BlockingCollection<byte>();
            // No device type is given; every raw byte the multimeter sends is collected in order
            // by the direct receiver.
            Connect("Fluke8808A", null, (new_byte, frame_data) => received.Add(new_byte));
            Assert.True(m_api.SendDataDirectMode(Encoding.ASCII.GetBytes("VDC\r\nMEAS1?\r\n")));
            // The expected reply is a prompt after each of the two command lines, with the reading
            // in exponent form between them.
            string expected = "=>\r\n+1.2500E+1 VDC\r\n=>\r\n", text = "";
            byte next;
            // Bytes are collected until the text is as long as expected or no byte arrives within
            // 3 s; the comparison then shows any difference.
            while (text.Length < expected.Length && received.TryTake(out next, 3000))
                text += (char)next;
            Assert.Equal(expected, text);
            Assert.False(new cMeasurementAPI().SendDataDirectMode(new byte[] { 1 })); // not initialized: nothing is sent
        }
    }
}
