// cCalibration's jobs (issue 7) through the real cProbitAPI and cMeasurementAPI on the bench: the instruments are plugged
// in and connected once, each test plugs in a fresh Probit device. Dialogs are answered the way a user would: a watcher
// finds the open message box, input box or manual adjustment dialog and presses its button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GalvoDex;
using MeasurementAPI;
using Probit_Calibrator;
using Probit_Calibrator.Dialogs;
using ProbitBench;
using ProbitConstants.Probit.Defines;
using Xunit;
using Defines = GalvoDex.Global.Defines;
using Measure = MeasurementAPI.Global.Defines.eHardwareDeviceType;

namespace ProbitCalibrator.Tests.Calibrator
{
    /// <summary>Ammeter, voltmeter, light meter, scope, power supply and RS232 adapter, each connected with its own cMeasurementAPI.</summary>
    public class cCalibrationBench : IDisposable
    {
        /// <summary>
        /// The order matters: index i of m_devices and m_apis follows this array, Init receives
        /// apis[0..5] in this order, and Start casts m_devices[5] to the RS232 adapter.
        /// </summary>
        public static readonly string[] KINDS = { "Fluke8808A", "Fluke8808A", "ExtechSDL400", "TektronixTDS2014", "KoradKA3005P", "RS232" };
        public readonly string m_old_directory = Directory.GetCurrentDirectory();
        public readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The bench's instruments; a Probit device is not among them but plugged in by each test.
        /// </summary>
        public readonly List<aSerialDevice> m_devices = new List<aSerialDevice>();
        public readonly List<cMeasurementAPI> m_apis = new List<cMeasurementAPI>();

        public cCalibrationBench()
        {
            Directory.CreateDirectory(m_directory);
            Directory.SetCurrentDirectory(m_directory);
            // This one list is reused for every instrument; Single below picks the entry on the
            // port of the device just plugged in.
            List<cMeasurementConnectionInfo> list = new List<cMeasurementConnectionInfo>();
            for (int i = 0; i < KINDS.Length; i++)
            {
                // plugged in one by one: the discovery probes fewer ports
                m_devices.Add(ProbitBench.Program.s_kinds[KINDS[i]]());
                m_devices[i].PlugIn();
                cMeasurementAPI api = new cMeasurementAPI();
                Assert.True(api.Init());
                Assert.True(api.GetConnectionList(list));
                cMeasurementConnectionInfo info = list.Single(entry => entry.m_device_comport_name == m_devices[i].m_port_name);
                // Only the RS232 adapter gets an explicit device type; the others pass null.
                Assert.True(api.ConnectToMeasurement(info, KINDS[i] == "RS232" ? Measure.RS232 : (Measure?)null, ""));
                m_apis.Add(api);
            }
        }

        public void Dispose()
        {
            // The APIs are uninitialized before the devices they talk to are unplugged.
            m_apis.ForEach(api => api.Uninit());
            m_devices.ForEach(device => device.Unplug());
            Directory.SetCurrentDirectory(m_old_directory);
            Directory.Delete(m_directory, true);
        }
    }

    /// <summary>
    /// IClassFixture creates one cCalibrationBench for the whole class, so the instruments stay
    /// connected across tests. The "Bench" collection keeps other bench classes from running
    /// alongside and moving the current directory.
    /// </summary>
    [Collection("Bench")]
    public class cCalibrationTests : IClassFixture<cCalibrationBench>, IDisposable
    {
        /// <summary>
        /// Besides CALIBRATION, these numbers are the ids packed into the device data keys by
        /// Value.
        /// </summary>
        private const int CALIBRATION = (int)cDeviceDataEnums.eDeviceDataCategory.CALIBRATION, BPS_VOLTAGE = 0, BPS_CURRENT = 1, THRESHOLD = 2, ANALOG = 3, SCOPE = 4, TRANSMITTER = 5;
        private readonly cCalibrationBench m_bench;
        private readonly cProbitAPI m_probit_api = new cProbitAPI();
        private readonly cCalibration m_calibration = new cCalibration();
        private readonly string m_log_directory;
        private cProbitDevice m_probit;
        private readonly List<string> m_prompts = new List<string>();
        /// <summary>
        /// Forms already pressed, so each dialog is answered once even if it stays open for a few
        /// more ticks. Only the watcher thread touches this set.
        /// </summary>
        private readonly HashSet<Form> m_answered = new HashSet<Form>();
        /// <summary>
        /// volatile so the watcher sees Dispose clearing the flag.
        /// </summary>
        private volatile bool m_watching = true;
        private readonly Thread m_watcher;

        public cCalibrationTests(cCalibrationBench bench)
        {
            m_bench = bench;
            // Each test gets its own log directory inside the bench's temporary directory; Log
            // reads 1.txt from it.
            m_log_directory = Path.Combine(bench.m_directory, Path.GetRandomFileName());
            Directory.CreateDirectory(m_log_directory);
            // As a background thread the watcher cannot keep the test process alive if Join were
            // never reached.
            m_watcher = new Thread(Watch) { IsBackground = true };
            m_watcher.Start();
        }

        public void Dispose()
        {
            // The watcher is stopped and joined before the API and the device go away, so it
            // cannot press a dialog of a torn-down test.
            m_watching = false;
            m_watcher.Join();
            m_probit_api.Uninit();
            if (m_probit != null) m_probit.Unplug();
        }

        private void Start(Defines.eHardwareDeviceType type)
        {
            m_probit = new cProbitDevice(type);
            m_probit.PlugIn();
            ((cRS232AdapterDevice)m_bench.m_devices[5]).Wire(m_probit);
            Assert.True(m_probit_api.Init());
            List<cProbitConnectionInfo> list = new List<cProbitConnectionInfo>();
            Assert.True(m_probit_api.GetProbitList(list));
            // The Probit is picked by its own port among the listed devices.
            Assert.True(m_probit_api.ConnectToProbit(list.Single(info => info.m_device_comport_name == m_probit.m_port_name), ""));
            List<cMeasurementAPI> apis = m_bench.m_apis;
            m_calibration.Init(m_probit_api, null, apis[0], apis[1], apis[2], apis[3], apis[4], apis[5]);
            // Automated measurement means the job reads the instruments instead of asking the
            // user. One pre-adjustment loop and relaxation times of 5 keep the runs short.
            m_calibration.AutomatedCurrentMeasure = m_calibration.AutomatedVoltageMeasure = m_calibration.AutomatedScopeMeasure = true;
            m_calibration.PreAdjustmentLoops = 1;
            m_calibration.MeasurementLongRelaxationTimeVoltage = m_calibration.MeasurementRelaxationTimeVoltage = 5;
            m_calibration.MeasurementLongRelaxationTimeCurrent = m_calibration.MeasurementRelaxationTimeCurrent = 5;
        }

        // Every 50 ms: answers the message boxes (Yes to questions, OK otherwise),
        // types 1 into input boxes and on a manual adjustment dialog presses +1, then OK.
        private void Watch()
        {
            while (m_watching)
            {
                Thread.Sleep(50);
                Form[] forms;
                // Application.OpenForms can change while another thread opens or closes a form,
                // which makes the enumeration throw; the watcher skips that tick and retries.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                foreach (Form form in forms)
                {
                    // Forms without a handle or not yet shown cannot take Invoke or a click yet.
                    if (!form.IsHandleCreated || !form.Visible || m_answered.Contains(form)) continue;
                    // A private field msgbox_text marks the form as a message box; its private
                    // buttons array holds the buttons to choose from.
                    FieldInfo text_field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text_field != null)
                    {
                        string text = (string)text_field.GetValue(form);
                        Button[] buttons = (Button[])form.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                        // Questions starting with "Do you want" get Yes; every other message box
                        // gets OK.
                        string answer = text.StartsWith("Do you want") ? "Yes" : "OK";
                        Press(form, text, buttons.First(button => button != null && button.Text == answer));
                    }
                    else if (form is cAdjustmentDialog && form.Controls.Find("OKBtn", true)[0].Visible)
                        Press(form, form.Controls.Find("InstructionLbl", true)[0].Text, form.Controls.Find("IncrementSmallBtn", true)[0], form.Controls.Find("OKBtn", true)[0]);
                    else if (form.Text == "User input")
                    {
                        // Invoke runs the text change on the form's own UI thread and waits, so
                        // the text is set before the accept button is pressed.
                        form.Invoke((MethodInvoker)(() => form.Controls.OfType<TextBox>().Single().Text = "1"));
                        Press(form, form.Controls.OfType<Label>().Single().Text, form.AcceptButton as Button);
                    }
                }
            }
        }

        private void Press(Form form, string prompt, params Control[] buttons)
        {
            // The form is marked answered before the click runs. Otherwise the next tick could
            // press it again while the BeginInvoke is still queued.
            m_answered.Add(form);
            // Locked because the watcher adds prompts while the test thread may be reading the
            // list.
            lock (m_prompts) m_prompts.Add(prompt);
            // BeginInvoke keeps the watcher from blocking on the form's thread. The buttons are
            // clicked in the given order, so +1 comes before OK.
            form.BeginInvoke((MethodInvoker)(() => Array.ForEach(buttons, button => ((Button)button).PerformClick())));
        }

        private void WaitForThread(int seconds)
        {
            // Polls every 100 ms, up to seconds × 10 times.
            for (int i = 0; i < seconds * 10 && m_calibration.IsThreadRunning; i++) Thread.Sleep(100);
            // The prompts answered so far show in the failure message where the job got stuck.
            Assert.False(m_calibration.IsThreadRunning, "the job did not end after: " + string.Join(" | ", m_prompts));
        }

        private uint Value(int id, int parameter)
        {
            // The key packs the category above bit 32, the id in bits 16 to 31 and the parameter
            // in the low 16 bits. For example BPS_VOLTAGE with parameter 0x105 gives (CALIBRATION
            // << 32) | 0x105.
            cDeviceData data = m_probit.m_device_data[((long)CALIBRATION << 32) | ((long)id << 16) | (ushort)parameter];
            aProbitDataType value = data.m_values[0];
            // Only the first value counts, whichever of the three unsigned types it was stored as.
            return value is cULong ? ((cULong)value).m_value : value is cUShort ? ((cUShort)value).m_value : ((cUChar)value).m_value;
        }

        // The bench's output (V) at the DAC count, and whether it lies in the window the automatic adjustment aims at.
        private double Volts(uint count)
        {
            // The output is linear in the count, plus the device's own voltage error.
            return cProbitDevice.DAC_ZERO + cProbitDevice.DAC_VOLTS * count + m_probit.m_voltage_error;
        }

        private static void InWindow(double target, double window, double measured)
        {
            // The window lies on the far side of the target, away from zero. For target -6.5 and
            // window 0.05, a measured value passes when it is in (-6.55, -6.5]; for 22 it must be
            // in [22, 22.05).
            Assert.True(target >= 0 ? measured >= target && measured < target + window : measured <= target && measured > target - window, target + " <> " + measured);
        }

        private string Log()
        {
            return File.ReadAllText(m_log_directory + @"\1.txt");
        }

        [Fact]
        public void InformationResetRebootCalibrationSetLiveReadsAndNvmWrites()
        {
            Start(Defines.eHardwareDeviceType.PROBIT_LAB2);
            Assert.True(m_calibration.CurrentConnectedIsPBL2);
            // The NVM info is written first so that RequestInformation has known values to read
            // back into the lines checked below.
            m_calibration.m_probit_information_data.WriteNVMSystemInfo(2026, 12, 10, 4711);
            m_calibration.m_probit_information_data.WriteNVMDongleInfo(5, 64, 7, 8, 9, 2, 3, 10);
            m_calibration.m_probit_information_data.WriteNVMEvaluationInfo(100, 200);
            Assert.True(m_calibration.RequestInformation(true));
            string information = m_calibration.m_probit_information_data.ToString();
            foreach (string line in new[] { "Initialization date = 2026-12-10", "ID = 4711", "HW type = QuavaRia2", "FW = 4.10", "Supported device types = 7",
                "Supported gear features = 9", "Number of application controllers = 2", "Number of inputs = 3", "Supported instance types = 10", "Evaluation time = 100", "Evaluation duration = 200" })
                Assert.Contains(line, information);

            Assert.True(m_calibration.ReadCalibrationSet(true));
            // Cell [9,6] is expected to hold the DAC count nearest to 16 V; the next two
            // assertions check 0.1 A and an 8 V threshold the same way.
            Assert.Equal(Math.Round((16 - cProbitDevice.DAC_ZERO) / cProbitDevice.DAC_VOLTS), m_calibration.m_probit_device_data_pbl2.bps_voltage[9, 6]);
            Assert.Equal(Math.Round(0.1 / cProbitDevice.DAC_AMPERES), m_calibration.m_probit_device_data_pbl2.bps_current[4, 3]);
            Assert.Equal(Math.Round(8 / cProbitDevice.THRESHOLD_VOLTS), m_calibration.m_probit_device_data_pbl2.receiver_threshold_voltage[4]);

            Assert.True(m_calibration.Reset());
            // After Reset the information read so far is cleared, shown by the firmware version
            // dropping to 0.
            Assert.Equal(0, m_calibration.m_probit_information_data.m_fw_version);
            Assert.True(m_calibration.EnableCalibrationMode(true));
            Assert.True(m_probit.m_calibration_output_mode);
            Assert.True(m_calibration.Reboot());
            Assert.False(m_probit.m_calibration_output_mode);
            Thread.Sleep(3 * cProbitDevice.REBOOT_DURATION_MS); // its BOOT_COMPLETE clears the data read so far

            // the live inputs: the digital outputs are looped back, the bus is the transmitter's 16 V
            m_probit.m_analog_in[1] = 2.5;
            // With digital out 1 on, the loopback makes input 1 read true and new, while input 0
            // stays false.
            m_calibration.m_probit_device_data_pbl2.DigitalOut1 = true;
            bool is_new = false, mains = false;
            Assert.False(m_calibration.GetDigitalIn(0, ref is_new, true));
            Assert.True(m_calibration.GetDigitalIn(1, ref is_new, true) && is_new);
            // The 2.5 V set on analog input 1 reads as 250, and the bus through input 255 reads
            // 1620.
            Assert.Equal(250, m_calibration.GetAnalogIn(1, ref is_new, true));
            Assert.Equal(1620, m_calibration.GetAnalogIn(255, ref is_new, true));
            Assert.Equal(162, m_calibration.GetScopeData(65535, true));
            Assert.True(m_calibration.GetCurrentReceiverLevel(true));
            Assert.False(m_calibration.GetCurrentMeasurePortUsed(true));
            Assert.False(m_calibration.GetCurrentDUTPowerMonitor(ref mains, true));
            Assert.True(mains);
            // The temperature only has to lie within a range, not match exactly.
            Assert.InRange(m_calibration.GetCurrentTemperature(true), 25.5, 25.8);
        }

        [Fact]
        public void Pbl1Calibration_AdjustsBothVoltageCurves_Pbl2CalibrationOnPbl1IsRefused()
        {
            // QUAVARIA is taken as a PBL1 device. Both PBL2 jobs must be refused with the same
            // prompt, which Distinct collapses to one entry, and neither may start a thread.
            Start(Defines.eHardwareDeviceType.QUAVARIA);
            m_calibration.StartCalibrationPBL2(m_log_directory, true, true, true, true, true, true, true, true, false);
            m_calibration.StartUserCalibrationPBL2(m_log_directory, true, true);
            Assert.Equal(new[] { "Selected calibration cannot be run (incompatible device or not connected)." }, m_prompts.Distinct());
            Assert.False(m_calibration.IsThreadRunning);

            m_calibration.StartCalibrationPBL1(m_log_directory);
            WaitForThread(120);
            // half 0 and 0x100 put the curve in the parameter's high byte, so both voltage curves
            // are checked.
            for (int half = 0; half < 0x200; half += 0x100)
            {
                // Cell i targets i / 2 − 6.5 V: cell 0 is −6.5 V and cell 57 is 22 V.
                for (int i = 0; i < 58; i++)
                    InWindow(i / 2.0 - 6.5, 0.05, Volts(Value(BPS_VOLTAGE, half | i)));
                // the manual adjustments: the user pressed +1 and OK
                Assert.Equal(Math.Round(30.0 / cProbitDevice.DAC_VOLTS) + 1, Value(BPS_VOLTAGE, half | 58));
                Assert.Equal(Math.Round(0.25 / cProbitDevice.DAC_AMPERES) + 1, Value(BPS_CURRENT, half | 1));
            }
            // With PreAdjustmentLoops at 1, the first loop is already the last one, so this prompt
            // is expected.
            Assert.Contains("Connect 1 Ohm short-ciruit module to DALI bus and set current limit to 100mA. Press OK if ready.\r\n\r\nAttention: This is the last iteration loop.", m_prompts);
            Assert.False(m_probit.m_calibration_output_mode);
        }
        [Fact]
        public void Pbl2FactoryCalibration_EveryStepThenTheTests_WritesTheCalibrationSetAndTheLog()
        {
            Start(Defines.eHardwareDeviceType.PROBIT_LAB2);
            // These inputs should come back as the analog references 250 and 750 checked below.
            m_probit.m_analog_in[0] = 2.5;
            m_probit.m_analog_in[1] = 7.5;
            cBench.s_supply_load = 100; // the supply's 24 V light the DUT's lamp with 5.76 W
            // The 100 Ω here is expected back in the log as "Resistance = 100Ohm".
            cBench.s_resistance = 100;
            m_calibration.AutomatedPowerSupplySetup = true;
            m_calibration.StartCalibrationPBL2(m_log_directory, true, true, true, true, true, true, true, true, false);
            WaitForThread(400);
            string log = Log();
            // 14 voltages by 8 currents. Voltage cells key as v | c << 8 and current cells the
            // other way round, as c | v << 8. Currents are checked only from voltage index 2
            // upward.
            for (int v = 0; v < 14; v++)
                for (int c = 0; c < 8; c++)
                {
                    InWindow(cProbitDeviceDataPBL2.GetVoltageFromIndex(v), 0.05, Volts(Value(BPS_VOLTAGE, v | (c << 8))));
                    if (v >= 2)
                        InWindow(cProbitDeviceDataPBL2.GetCurrentFromIndex(c), 1, 1000 * (cProbitDevice.DAC_AMPERES * Value(BPS_CURRENT, c | (v << 8)) + m_probit.m_current_error));
                }
            // The transmitter's first curve has 59 cells from −6.5 V. The second is checked only
            // from cell 13, where i / 2 − 6.5 reaches 0 V.
            for (int i = 0; i < 59; i++)
            {
                InWindow(i / 2.0 - 6.5, 0.05, Volts(Value(TRANSMITTER, i)));
                if (i >= 13) InWindow(i / 2.0 - 6.5, 0.05, Volts(Value(TRANSMITTER, 0x100 | i)));
            }
            // the receiver sees the transmitted 16 V / 0 V frame symmetric at 8 V: 319 counts with its 0.025 V error
            for (int i = 0; i < 5; i++)
                Assert.Equal(319u, Value(THRESHOLD, i));
            // the references are read with the bus at the 23 V of the last BPS cell
            double bus = Volts(Value(BPS_VOLTAGE, 13 | (7 << 8)));
            for (int select = 0; select < 2; select++)
            {
                // The analog references are 250 and 750 for both selects, from the 2.5 V and 7.5 V
                // set above.
                Assert.Equal(new uint[] { 250, 750 }, new[] { Value(ANALOG, select), Value(ANALOG, 0x100 | select) });
                Assert.Equal(Math.Round(bus / cProbitDevice.SCOPE_VOLTS), Value(SCOPE, select));
            }
            // Selects 0 to 6 under 0xFF00 read the bus through the ADC.
            for (int select = 0; select < 7; select++)
                Assert.Equal(Math.Round(bus / cProbitDevice.ADC_VOLTS), Value(ANALOG, 0xFF00 | select));
            foreach (string line in new[] { "Factory calibration", "HW type = QuavaRia2", "Calibration set before:", "\r\n[12,3] 22.5V = " + Value(BPS_VOLTAGE, 12 | (3 << 8)) + ", 100mA = " + Value(BPS_CURRENT, 3 | (12 << 8)),
                "Calibration set after:\r\nBPS current:\r\n[2,0] = " + Value(BPS_CURRENT, 2 << 8), "Receiver threshold:\r\n[0] = 319", "Scope RISE_TIME = 3E-05", "Scope MEAN = ",
                "Digital out 0 on: digital in 0 = True, digital in 1 = False", "DUT power connected: mains power = True, DUT power = True",
                "DUT power disconnected: mains power = True, DUT power = False", "Measure port used (bridge forced) = True", "Light = 576lx", "Resistance = 100Ohm" })
                Assert.True(log.Contains(line), line + " not in " + log);
            // The job must leave calibration output mode once it ends.
            Assert.False(m_probit.m_calibration_output_mode);
        }

        // A threshold above the transmitted 16 V sees no timing record: that select's adjustment ends on its measure errors.
        [Fact]
        public void Pbl2FactoryCalibration_ReceiverThatSeesNoRecords_EndsThatSelectAndCalibratesTheOthers()
        {
            Start(Defines.eHardwareDeviceType.PROBIT_LAB2);
            // Only threshold select 0 is preset to 1000 counts, above what the bus reaches. The
            // following run is expected to calibrate selects 1 to 4 to 319.
            m_probit.m_device_data[((long)CALIBRATION << 32) | ((long)THRESHOLD << 16)] = new cDeviceData(
                new cDeviceDataType(cDeviceDataEnums.eDeviceDataCategory.CALIBRATION, THRESHOLD, 0), new List<aProbitDataType> { new cUShort(1000) });
            m_calibration.StartCalibrationPBL2(m_log_directory, true, false, false, false, true, false, false, false, false);
            WaitForThread(400);
            for (int i = 1; i < 5; i++)
                Assert.Equal(319u, Value(THRESHOLD, i));
        }

        [Fact]
        public void Pbl2UserCalibration_RunsOnlyTheStaticReceiverThresholdsAndTheScope()
        {
            Start(Defines.eHardwareDeviceType.PROBIT_LAB2);
            m_calibration.StartUserCalibrationPBL2(m_log_directory, true, true);
            WaitForThread(120);
            // the receiver level flips where the threshold meets the bus (the BPS at its 16 V default)
            double bus = Volts((uint)Math.Round((16 - cProbitDevice.DAC_ZERO) / cProbitDevice.DAC_VOLTS));
            for (int i = 0; i < 5; i++)
                Assert.InRange(cProbitDevice.THRESHOLD_VOLTS * Value(THRESHOLD, i) + m_probit.m_threshold_error - bus, -0.05, 0.05);
            Assert.Equal(new[] { Math.Round(bus / cProbitDevice.SCOPE_VOLTS), Math.Round(bus / cProbitDevice.SCOPE_VOLTS) }, new double[] { Value(SCOPE, 0), Value(SCOPE, 1) });
            // The user calibration may only have stored threshold and scope entries in the
            // device's calibration data.
            Assert.DoesNotContain(m_probit.m_device_data.Keys, key => (key >> 32) == CALIBRATION && ((key >> 16) & 0xFFFF) != THRESHOLD && ((key >> 16) & 0xFFFF) != SCOPE);
            // Exactly these two prompts, in this order, and no others.
            Assert.Equal(new[] { "Apply reference 0 to the scope input. Press OK if ready.", "Apply reference 1 to the scope input. Press OK if ready." }, m_prompts);
            string log = Log();
            Assert.StartsWith("User calibration", log);
            Assert.Contains("Receiver threshold calibration (static):\r\n[0] = " + Value(THRESHOLD, 0), log);
            Assert.DoesNotContain("BPS calibration", log);
            Assert.DoesNotContain("Test results", log);
        }

        [Fact]
        public void FieldMeasurement_MeasuresTheGridAndWritesTheReport()
        {
            Start(Defines.eHardwareDeviceType.PROBIT_LAB2);
            // the job sleeps each of these plus 1000 ms; 50 ms before it reads the bus voltage, so that the bench follows it under load
            m_calibration.MeasurementRelaxationTimeVoltage = -990;
            m_calibration.MeasurementLongRelaxationTimeVoltage = -950;
            m_calibration.MeasurementLongRelaxationTimeCurrent = m_calibration.MeasurementRelaxationTimeCurrent = -990;
            m_calibration.StartMeasureField(false, m_log_directory);
            WaitForThread(300);
            string field = m_log_directory + @"\Messungen\A\field";
            // Waits up to 5 s for field5.txt, the last of the five report files.
            for (int i = 0; i < 50 && !File.Exists(field + "5.txt"); i++) Thread.Sleep(100);
            string voltages = "", currents = "", temperatures = "", voltage_calibration = "", current_calibration = "";
            Assert.True(m_calibration.GetMeasureFieldReport(ref voltages, ref currents, ref temperatures, ref voltage_calibration, ref current_calibration));
            // The report strings must equal field1.txt to field5.txt, in that order.
            Assert.Equal(new[] { voltages, currents, temperatures, voltage_calibration, current_calibration }, Enumerable.Range(1, 5).Select(n => File.ReadAllText(field + n + ".txt")));
            // Rows are split on CRLF, the trailing ';' is dropped and decimal commas become points
            // before parsing.
            double[][] v = voltages.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(row => row.TrimEnd(';').Split(';').Select(cell => double.Parse(cell.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
            // Twelve rows. Cell l of each row is expected at l / 2 V plus the voltage error, so
            // cell 45 is 22.5 V.
            Assert.Equal(12, v.Length);
            for (int c = 0; c < 12; c++)
                for (int l = 0; l < 46; l++)
                    Assert.InRange(v[c][l] - l / 2.0 - m_probit.m_voltage_error, -0.05, 0.05);
            // 22.5 V, 100 mA limit: the limit plus the device's 2 mA error
            string cell_100ma = currents.Split(new[] { "\r\n" }, StringSplitOptions.None)[3].Split(';')[45];
            // A 100 mA limit plus the device's 2 mA error gives the 101.5 to 102.5 range.
            Assert.InRange(double.Parse(cell_100ma.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture), 101.5, 102.5);
            // The voltage calibration report starts with the count for 0 V.
            Assert.StartsWith(Math.Round(-cProbitDevice.DAC_ZERO / cProbitDevice.DAC_VOLTS) + ";", voltage_calibration);
        }

        [Fact]
        public void IOExtensionLoopback_ThroughTheRS232Adapter()
        {
            Start(Defines.eHardwareDeviceType.PROBIT_LAB2);
            // Setting up the port has to leave the device's IO-extension mode ACTIVE.
            Assert.True(m_calibration.SetupIOExtensionPort(true));
            Assert.Equal((byte)cIOExtensionDataEnums.eMode.ACTIVE, m_probit.m_io_extension_mode);
            List<byte> answer = new List<byte>();
            // The exchange goes through the Probit's IO-extension port and the wired RS232
            // adapter; the answer has to be 4, 5, 6.
            Assert.True(m_calibration.TransmitIOExtensionData(new byte[] { 1, 2, 3 }, 3, new byte[] { 4, 5, 6 }, ref answer));
            Assert.Equal(new byte[] { 4, 5, 6 }, answer);
        }
    }
}
