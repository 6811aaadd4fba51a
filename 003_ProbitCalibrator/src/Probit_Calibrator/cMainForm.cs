/*
 * A Windows Forms window that runs calibration jobs on a connected device, using six measurement
 * instruments, and updates the device's firmware. The constructor creates the device API and six
 * instrument APIs. It pairs each instrument API by index with its combo box and its list, connect
 * and disconnect buttons. It hands all of them, and the GuiUpdate callback, to a calibration
 * object. Jobs run on background threads and report through Output, which prepends to a shared
 * text under a lock and queues a refresh onto the UI thread. A timer polls RefreshState. A
 * firmware update picks one of two boot loaders by device type and runs its main thread in the
 * background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GalvoDex;
using MeasurementAPI;
using MeasurementAPI.Global.Defines;
using Bootloader;

namespace Probit_Calibrator
{
    public partial class cMainForm : Form
    {
        /// <summary>
        /// Page sizes, page counts and the download level are only passed to the boot loader
        /// constructors in UpdateStartBtn_Click.
        /// </summary>
        private const int STM_PAGE_SIZE = 256;
        private const int STM_MAX_NUM_PAGES = 4096;
        private const int AT91_PAGE_SIZE = 256;
        private const int AT91_MAX_NUM_PAGES = 1024;
        private const int AT91_DOWNLOAD_LEVEL = 0;

        private cProbitAPI m_probit_api = new cProbitAPI();
        /// <summary>
        /// Index order is ammeter, voltmeter, light meter, scope, power supply, RS232 adapter. It
        /// matches the control arrays built in the constructor and the argument order of
        /// m_calibration.Init.
        /// </summary>
        private cMeasurementAPI[] m_measurement_apis = new cMeasurementAPI[6];
        private cCalibration m_calibration = new cCalibration();

        private List<cProbitConnectionInfo> m_probit_list = new List<cProbitConnectionInfo>();
        /// <summary>
        /// Each list holds the last scan of one instrument API. Box items are added in list order,
        /// so a box's SelectedIndex indexes the list of the same index.
        /// </summary>
        private List<cMeasurementConnectionInfo>[] m_measurement_lists = new List<cMeasurementConnectionInfo>[6];
        private ComboBox[] m_measurement_boxes;
        private Button[] m_measurement_list_buttons;
        private Button[] m_measurement_connect_buttons;
        private Button[] m_measurement_disconnect_buttons;

        /// <summary>
        /// Both loaders stay null until the first update. Each update start sets the other one to
        /// null, so at most one is non-null.
        /// </summary>
        private Bootloader.CalviLor.cBootloaderSTM m_bootloader_stm;
        private Bootloader.QuavaRia.cBootloaderAT91 m_bootloader_at91;

        /// <summary>
        /// Newest text comes first. It is written under m_output_lock because Output is called from
        /// the UI thread and from job threads.
        /// </summary>
        private string m_output = "";
        private readonly object m_output_lock = new object();
        /// <summary>
        /// Set by the abort button and read by the update thread only to word its final message.
        /// </summary>
        private bool m_update_aborted;

        public cMainForm()
        {
            InitializeComponent();

            // The four arrays must keep the same order, because the shared click handlers find the
            // instrument index from the sender's position with Array.IndexOf.
            m_measurement_boxes = new ComboBox[] { m_ammeter_box, m_voltmeter_box, m_light_meter_box, m_scope_box, m_power_supply_box, m_rs232_adapter_box };
            m_measurement_list_buttons = new Button[] { m_ammeter_list_button, m_voltmeter_list_button, m_light_meter_list_button, m_scope_list_button, m_power_supply_list_button, m_rs232_adapter_list_button };
            m_measurement_connect_buttons = new Button[] { m_ammeter_connect_button, m_voltmeter_connect_button, m_light_meter_connect_button, m_scope_connect_button, m_power_supply_connect_button, m_rs232_adapter_connect_button };
            m_measurement_disconnect_buttons = new Button[] { m_ammeter_disconnect_button, m_voltmeter_disconnect_button, m_light_meter_disconnect_button, m_scope_disconnect_button, m_power_supply_disconnect_button, m_rs232_adapter_disconnect_button };
            for (int i = 0; i < m_measurement_apis.Length; i++)
            {
                m_measurement_apis[i] = new cMeasurementAPI();
                // Each API is initialised here and uninitialised in cMainForm_FormClosed.
                m_measurement_apis[i].Init();
                m_measurement_lists[i] = new List<cMeasurementConnectionInfo>();
                m_measurement_list_buttons[i].Click += MeasurementListBtn_Click;
                m_measurement_connect_buttons[i].Click += MeasurementConnectBtn_Click;
                m_measurement_disconnect_buttons[i].Click += MeasurementDisconnectBtn_Click;
            }
            m_probit_api.Init();
            // The calibration object receives GuiUpdate so that it can ask for a refresh. The six
            // instrument APIs follow in the array's index order.
            m_calibration.Init(m_probit_api, GuiUpdate, m_measurement_apis[0], m_measurement_apis[1], m_measurement_apis[2], m_measurement_apis[3], m_measurement_apis[4], m_measurement_apis[5]);

            // The boxes start from the calibration object's own values. ApplySettings copies them
            // back before every job.
            m_pre_adjustment_loops_box.Value = m_calibration.PreAdjustmentLoops;
            m_long_relaxation_voltage_box.Value = m_calibration.MeasurementLongRelaxationTimeVoltage;
            m_relaxation_voltage_box.Value = m_calibration.MeasurementRelaxationTimeVoltage;
            m_long_relaxation_current_box.Value = m_calibration.MeasurementLongRelaxationTimeCurrent;
            m_relaxation_current_box.Value = m_calibration.MeasurementRelaxationTimeCurrent;
            // The storing path starts as the process's current working directory.
            m_storing_path_box.Text = Environment.CurrentDirectory;
        }

        private void GuiUpdate()
        {
            // BeginInvoke throws when the window has no handle, so a refresh requested before the
            // handle exists is dropped.
            if (IsHandleCreated)
            {
                // BeginInvoke queues the refresh on the UI thread and returns at once, so a job
                // thread never waits for the window.
                BeginInvoke((MethodInvoker)RefreshControls);
            }
        }

        private void RefreshControls()
        {
            RefreshState();
            string device_data = "";
            // The checks run in order, so if more than one flag were true, the last one would win.
            // When none of them holds, as for a PBL device, the device data stays empty.
            if (m_calibration.CurrentConnectedIsPBL2) device_data = m_calibration.m_probit_device_data_pbl2.ToString();
            if (m_calibration.CurrentConnectedIsPBD) device_data = m_calibration.m_probit_device_data_pbd.ToString();
            if (m_calibration.CurrentConnectedIsPBS) device_data = m_calibration.m_probit_device_data_pbs.ToString();
            SetText(m_information_box, m_calibration.m_probit_information_data.ToString() + "\r\n" + device_data);
            SetText(m_output_box, m_output);
        }

        // What changes without a GUI-update callback: the running job, the connection and the firmware update.
        // While a calibration thread runs, the job buttons are disabled.
        private void RefreshState()
        {
            bool running = m_calibration.IsThreadRunning;
            // Only Buttons that are direct children of the two panels are switched. Other controls
            // keep their state.
            foreach (Control button in m_jobs_panel.Controls.OfType<Button>().Concat(m_live_panel.Controls.OfType<Button>()))
            {
                button.Enabled = !running;
            }

            string device_type = "not connected";
            // The labels are checked in order, so a later true flag overrides an earlier one, with
            // PBS taking precedence over PBD, PBL2 and PBL.
            if (m_calibration.CurrentConnectedIsPBL) device_type = "PBL";
            if (m_calibration.CurrentConnectedIsPBL2) device_type = "PBL2";
            if (m_calibration.CurrentConnectedIsPBD) device_type = "PBD";
            if (m_calibration.CurrentConnectedIsPBS) device_type = "PBS";
            m_device_type_label.Text = device_type;

            int step = 0, max_step = 0, cycle = 0, cycles = 0;
            // IsActive fills step and max_step through ref. The STM loader also fills cycle and
            // cycles, which are not used here. Because of ||, the AT91 check runs only when the
            // STM loader is null or not active.
            bool update_active = (m_bootloader_stm != null && m_bootloader_stm.IsActive(ref step, ref max_step, ref cycle, ref cycles)) ||
                                 (m_bootloader_at91 != null && m_bootloader_at91.IsActive(ref step, ref max_step));
            m_update_start_button.Enabled = !update_active;
            // Keeps the range at least 1. When no update has run, max_step stays 0 and the bar
            // gets Maximum 1 and Value 0.
            m_update_progress_bar.Maximum = Math.Max(1, max_step);
            // ProgressBar throws if Value exceeds Maximum, so step is clamped. For example, step
            // 130 with max_step 120 gives Value 120, and an inactive update gives 0.
            m_update_progress_bar.Value = update_active ? Math.Min(step, m_update_progress_bar.Maximum) : 0;
        }

        private static void SetText(TextBox box, string text)
        {
            // Leaves the box untouched when the text has not changed, so a refresh that changes
            // nothing does not reset the box.
            if (box.Text != text) box.Text = text;
        }

        private void Output(string text)
        {
            lock (m_output_lock)
            {
                // Prepending puts the newest message on top. Output "A" and then "B" gives
                // "B\r\nA\r\n".
                m_output = text + "\r\n" + m_output;
            }
            GuiUpdate();
        }

        // Runs a job that waits for the device on a thread of its own, so that the window stays responsive.
        private void RunJob(string name, Func<object> job)
        {
            // Settings are copied from the controls on the UI thread before the thread starts. The
            // job then uses the values shown at click time and never reads controls itself.
            ApplySettings();
            // The job's result is turned into text by string concatenation, and Output then queues
            // a refresh from the job thread.
            Thread thread = new Thread(() => Output(name + ": " + job()));
            // A background thread does not keep the process alive after the window closes.
            thread.IsBackground = true;
            thread.Start();
        }

        private void ApplySettings()
        {
            m_calibration.AutomatedCurrentMeasure = m_automated_current_box.Checked;
            m_calibration.AutomatedVoltageMeasure = m_automated_voltage_box.Checked;
            m_calibration.AutomatedLightMeasure = m_automated_light_box.Checked;
            m_calibration.AutomatedScopeMeasure = m_automated_scope_box.Checked;
            m_calibration.AutomatedPowerSupplySetup = m_automated_power_supply_box.Checked;
            // The NumericUpDown values are decimals, and the int casts drop any fractional part.
            m_calibration.PreAdjustmentLoops = (int)m_pre_adjustment_loops_box.Value;
            m_calibration.MeasurementLongRelaxationTimeVoltage = (int)m_long_relaxation_voltage_box.Value;
            m_calibration.MeasurementRelaxationTimeVoltage = (int)m_relaxation_voltage_box.Value;
            m_calibration.MeasurementLongRelaxationTimeCurrent = (int)m_long_relaxation_current_box.Value;
            m_calibration.MeasurementRelaxationTimeCurrent = (int)m_relaxation_current_box.Value;
        }

        /// <summary>
        /// Maps a three-state check box to a nullable choice: indeterminate gives null, checked
        /// gives true and unchecked gives false.
        /// </summary>
        private static bool? GetChoice(CheckBox box)
        {
            if (box.CheckState == CheckState.Indeterminate) return null;
            return box.Checked;
        }

        private void ProbitListBtn_Click(object sender, EventArgs e)
        {
            // The list is cleared and scanned again. The box is then filled in the same order, so
            // SelectedIndex indexes m_probit_list.
            m_probit_list.Clear();
            m_probit_api.GetProbitList(m_probit_list);
            m_probit_box.Items.Clear();
            foreach (cProbitConnectionInfo info in m_probit_list)
            {
                m_probit_box.Items.Add(info.m_device_comport_name + " " + cProbitConnectionInfo.GetHardwareName(info.m_device_type));
            }
            // The first device is preselected, unlike the instrument boxes, which wait for the
            // user to choose.
            if (m_probit_box.Items.Count > 0) m_probit_box.SelectedIndex = 0;
        }

        // Each instrument API connects from the list that it has scanned itself.
        private void MeasurementListBtn_Click(object sender, EventArgs e)
        {
            // The clicked list button's position gives the instrument index, for example 3 for the
            // scope.
            int i = Array.IndexOf(m_measurement_list_buttons, sender);
            m_measurement_lists[i].Clear();
            m_measurement_apis[i].GetConnectionList(m_measurement_lists[i]);
            m_measurement_boxes[i].Items.Clear();
            foreach (cMeasurementConnectionInfo info in m_measurement_lists[i])
            {
                m_measurement_boxes[i].Items.Add(info.m_device_comport_name + " " + cMeasurementConnectionInfo.GetHardwareName(info.m_device_type));
            }
        }

        private void ProbitConnectBtn_Click(object sender, EventArgs e)
        {
            // With nothing selected, the click does nothing.
            if (m_probit_box.SelectedIndex >= 0)
            {
                // The connection runs on the UI thread, and its result is written to the output
                // text.
                Output("Connect " + m_probit_box.Text + ": " + m_probit_api.ConnectToProbit(m_probit_list[m_probit_box.SelectedIndex], ""));
            }
        }

        private void ProbitDisconnectBtn_Click(object sender, EventArgs e)
        {
            Output("Disconnect: " + m_probit_api.DisconnectFromProbit());
        }

        private void MeasurementConnectBtn_Click(object sender, EventArgs e)
        {
            int i = Array.IndexOf(m_measurement_connect_buttons, sender);
            if (m_measurement_boxes[i].SelectedIndex >= 0)
            {
                // The RS232 adapter cannot be told from other serial ports, so its type is given.
                eHardwareDeviceType? device_type = null;
                // The box is compared by reference. For every other instrument the type stays
                // null.
                if (m_measurement_boxes[i] == m_rs232_adapter_box) device_type = eHardwareDeviceType.RS232;
                Output("Connect " + m_measurement_boxes[i].Text + ": " + m_measurement_apis[i].ConnectToMeasurement(m_measurement_lists[i][m_measurement_boxes[i].SelectedIndex], device_type, ""));
            }
        }

        private void MeasurementDisconnectBtn_Click(object sender, EventArgs e)
        {
            // The clicked disconnect button's position selects which instrument API disconnects.
            Output("Disconnect: " + m_measurement_apis[Array.IndexOf(m_measurement_disconnect_buttons, sender)].Disconnect());
        }

        private void StoringPathBtn_Click(object sender, EventArgs e)
        {
            // The dialog is disposed after use. Cancelling keeps the previous path.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = m_storing_path_box.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK) m_storing_path_box.Text = dialog.SelectedPath;
            }
        }

        private void RequestInformationBtn_Click(object sender, EventArgs e)
        {
            RunJob("Request information", () => m_calibration.RequestInformation(true));
        }

        private void ReadCalibrationSetBtn_Click(object sender, EventArgs e)
        {
            RunJob("Read calibration set", () => m_calibration.ReadCalibrationSet(true));
        }

        private void ResetBtn_Click(object sender, EventArgs e)
        {
            RunJob("Reset", () => m_calibration.Reset());
        }

        private void RebootBtn_Click(object sender, EventArgs e)
        {
            RunJob("Reboot", () => m_calibration.Reboot());
        }

        private void CalibrationModeOnBtn_Click(object sender, EventArgs e)
        {
            RunJob("Calibration mode on", () => m_calibration.EnableCalibrationMode(true));
        }

        private void CalibrationModeOffBtn_Click(object sender, EventArgs e)
        {
            RunJob("Calibration mode off", () => m_calibration.EnableCalibrationMode(false));
        }

        private void CalibrationPBL1Btn_Click(object sender, EventArgs e)
        {
            ApplySettings();
            // The start methods are called directly rather than through RunJob. RefreshControls
            // follows at once so that the job buttons reflect IsThreadRunning without waiting for
            // the timer.
            m_calibration.StartCalibrationPBL1(m_storing_path_box.Text);
            RefreshControls();
        }

        private void CalibrationPBL2Btn_Click(object sender, EventArgs e)
        {
            ApplySettings();
            m_calibration.StartCalibrationPBL2(m_storing_path_box.Text, GetChoice(m_do_calibration_box), GetChoice(m_do_calibration_bps_box),
                GetChoice(m_do_calibration_fet_box), GetChoice(m_do_calibration_opa_box), GetChoice(m_do_calibration_receiver_box),
                GetChoice(m_do_calibration_analog_box), GetChoice(m_do_calibration_scope_box), GetChoice(m_do_testing_box), m_transmitter_testing_only_box.Checked);
            RefreshControls();
        }

        private void UserCalibrationPBL2Btn_Click(object sender, EventArgs e)
        {
            ApplySettings();
            m_calibration.StartUserCalibrationPBL2(m_storing_path_box.Text, m_user_receiver_box.Checked, m_user_scope_box.Checked);
            RefreshControls();
        }

        private void MeasureFieldBtn_Click(object sender, EventArgs e)
        {
            ApplySettings();
            m_calibration.StartMeasureField(m_quick_measure_box.Checked, m_storing_path_box.Text);
            RefreshControls();
        }

        private void FieldReportBtn_Click(object sender, EventArgs e)
        {
            string voltage_map = "", current_map = "", temperature_map = "", voltage_calibration_data = "", current_calibration_data = "";
            // The five texts are filled through ref. A false result means no field measurement is
            // available, and nothing else is shown.
            if (m_calibration.GetMeasureFieldReport(ref voltage_map, ref current_map, ref temperature_map, ref voltage_calibration_data, ref current_calibration_data))
            {
                Output("Voltage:\r\n" + voltage_map + "Current:\r\n" + current_map + "Temperature:\r\n" + temperature_map +
                       "Voltage calibration:\r\n" + voltage_calibration_data + "Current calibration:\r\n" + current_calibration_data);
            }
            else
            {
                Output("Field report: no measurement");
            }
        }

        private void IOExtensionBtn_Click(object sender, EventArgs e)
        {
            // The text is encoded on the UI thread before the job starts. ASCII encoding replaces
            // characters outside ASCII with '?'.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(m_io_extension_data_box.Text);
            RunJob("IO extension loopback", () =>
            {
                List<byte> answer = new List<byte>();
                // Because of &&, data is sent only if the port setup succeeded. The port is then
                // set back with false, whatever the outcome.
                bool ok = m_calibration.SetupIOExtensionPort(true) && m_calibration.TransmitIOExtensionData(data, (byte)data.Length, data, ref answer);
                m_calibration.SetupIOExtensionPort(false);
                // The result reads as the success flag followed by the answer decoded as ASCII,
                // for example "True abc".
                return ok + " " + System.Text.Encoding.ASCII.GetString(answer.ToArray());
            });
        }

        private void LiveReadBtn_Click(object sender, EventArgs e)
        {
            // The index, choice and label are read on the UI thread, because the job thread must
            // not touch controls.
            int index = (int)m_live_read_index_box.Value;
            int choice = m_live_read_box.SelectedIndex;
            string read = m_live_read_box.Text;
            RunJob(read + " " + index, () =>
            {
                bool is_new = false;
                switch (choice)
                {
                    case 0: return m_calibration.GetDigitalIn(index, ref is_new, true);
                    case 1: return m_calibration.GetAnalogIn(index, ref is_new, true);
                    case 2: return m_calibration.GetScopeData(index, true);
                    case 3: return m_calibration.GetCurrentReceiverLevel(true);
                    case 4: return m_calibration.GetCurrentMeasurePortUsed(true);
                    case 5:
                        bool mains_power_monitor = false;
                        // GetCurrentDUTPowerMonitor fills the mains flag through ref, and the flag
                        // is appended to the result.
                        return m_calibration.GetCurrentDUTPowerMonitor(ref mains_power_monitor, true) + " mains " + mains_power_monitor;
                    // Any other choice falls through to the temperature read. This includes -1
                    // when nothing is selected, and indexes above 5.
                    default: return m_calibration.GetCurrentTemperature(true);
                }
            });
        }

        // The NVM boxes hold the values of each write, separated by commas, in the order of the method's parameters.
        // They are parsed here: an entry that does not parse is reported, and nothing is written.
        private void NVMSystemBtn_Click(object sender, EventArgs e)
        {
            string[] v = m_nvm_system_box.Text.Split(',');
            try
            {
                // Entry order is year, month, day, id. Parse accepts surrounding spaces. A missing
                // entry throws IndexOutOfRangeException, and a value too large for its type throws
                // OverflowException; both are reported by the catch.
                ushort year = ushort.Parse(v[0]), id = ushort.Parse(v[3]);
                byte month = byte.Parse(v[1]), day = byte.Parse(v[2]);
                // Parsing finishes before RunJob, so a job starts only with values that parsed.
                // Exceptions thrown later inside the job are not caught here.
                RunJob("NVM system information", () =>
                {
                    m_calibration.m_probit_information_data.WriteNVMSystemInfo(year, month, day, id);
                    return "written";
                });
            }
            catch (Exception exception)
            {
                Output("NVM system information: not written, " + exception.Message);
            }
        }

        private void NVMDongleBtn_Click(object sender, EventArgs e)
        {
            string[] v = m_nvm_dongle_box.Text.Split(',');
            try
            {
                // Entries 0, 1, 5 and 6 are bytes, for example hardware type, ballast count, app
                // controller count and input device count. Entries 2, 3, 4 and 7 are ulong masks.
                // A byte entry of 256 or more throws OverflowException.
                byte hardware_device_type = byte.Parse(v[0]), number_of_ballasts = byte.Parse(v[1]), number_of_app_controllers = byte.Parse(v[5]), number_of_input_devices = byte.Parse(v[6]);
                ulong supported_device_types = ulong.Parse(v[2]), supported_function_blocks = ulong.Parse(v[3]), supported_gear_features = ulong.Parse(v[4]), supported_instance_types = ulong.Parse(v[7]);
                RunJob("NVM dongle information", () =>
                {
                    m_calibration.m_probit_information_data.WriteNVMDongleInfo(hardware_device_type, number_of_ballasts, supported_device_types, supported_function_blocks, supported_gear_features, number_of_app_controllers, number_of_input_devices, supported_instance_types);
                    return "written";
                });
            }
            catch (Exception exception)
            {
                Output("NVM dongle information: not written, " + exception.Message);
            }
        }

        private void NVMEvaluationBtn_Click(object sender, EventArgs e)
        {
            string[] v = m_nvm_evaluation_box.Text.Split(',');
            try
            {
                // Entry 0 is the evaluation time and entry 1 the duration, both parsed as uint, so
                // a negative value throws.
                uint eval_time = uint.Parse(v[0]), eval_duration = uint.Parse(v[1]);
                RunJob("NVM evaluation information", () =>
                {
                    m_calibration.m_probit_information_data.WriteNVMEvaluationInfo(eval_time, eval_duration);
                    return "written";
                });
            }
            catch (Exception exception)
            {
                Output("NVM evaluation information: not written, " + exception.Message);
            }
        }

        private void FirmwareFileBtn_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // Cancelling keeps the previous file name.
                if (dialog.ShowDialog(this) == DialogResult.OK) m_firmware_file_box.Text = dialog.FileName;
            }
        }

        // The boot loader connects by itself, so the device is disconnected from the calibrator first.
        private void UpdateStartBtn_Click(object sender, EventArgs e)
        {
            // The update needs a device chosen from the last scan of the device list.
            if (m_probit_box.SelectedIndex < 0) return;
            cProbitConnectionInfo selected = m_probit_list[m_probit_box.SelectedIndex];
            m_probit_api.DisconnectFromProbit();
            // The log and the abort flag are reset, so a new update does not show the previous
            // one's state.
            m_update_log_box.Text = "";
            m_update_aborted = false;

            List<cProbitConnectionInfo> list = new List<cProbitConnectionInfo>();
            ThreadStart main_thread;
            // The QUAVARIA type selects the AT91 loader. Every other type selects the STM loader.
            if (selected.m_device_type == GalvoDex.Global.Defines.eHardwareDeviceType.QUAVARIA)
            {
                m_bootloader_stm = null;
                // The firmware file and the download level are each passed as a single-entry list.
                m_bootloader_at91 = new Bootloader.QuavaRia.cBootloaderAT91(new List<string> { m_firmware_file_box.Text }, null, new List<int> { AT91_DOWNLOAD_LEVEL }, AT91_PAGE_SIZE, AT91_MAX_NUM_PAGES, null);
                m_bootloader_at91.m_update = UpdateLog;
                // The loader scans its own list, and the entry is matched to the selected device
                // by COM port name.
                m_bootloader_at91.GetProbitList(list);
                m_bootloader_at91.SetConnectionParameters(list.Find(c => c.m_device_comport_name == selected.m_device_comport_name), "");
                // Only the delegate is kept here. It runs on the background thread below.
                main_thread = m_bootloader_at91.MainThread;
            }
            else
            {
                m_bootloader_at91 = null;
                m_bootloader_stm = new Bootloader.CalviLor.cBootloaderSTM(m_firmware_file_box.Text, null, STM_PAGE_SIZE, STM_MAX_NUM_PAGES, null);
                m_bootloader_stm.m_update = UpdateLog;
                m_bootloader_stm.GetProbitList(list);
                m_bootloader_stm.SetConnectionParameters(list.Find(c => c.m_device_comport_name == selected.m_device_comport_name), "");
                main_thread = m_bootloader_stm.MainThread;
            }
            // when the boot loader's thread ends, its result is shown: 1 done, 0 not done (aborted, or the firmware data did not open)
            Thread thread = new Thread(() =>
            {
                main_thread();
                // The loader that is not null tells which one ran.
                int download_result = m_bootloader_stm != null ? m_bootloader_stm.m_download_result : m_bootloader_at91.m_download_result;
                // Any result other than 1 is reported as aborted if the abort button set the flag,
                // and as failed otherwise.
                Output("Firmware update: " + (download_result == 1 ? "done" : m_update_aborted ? "aborted" : "failed"));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void UpdateLog(string log)
        {
            // Each call replaces the whole log box text with the latest string from the loader,
            // set on the UI thread.
            BeginInvoke((MethodInvoker)delegate { m_update_log_box.Text = log; });
        }

        private void UpdateAbortBtn_Click(object sender, EventArgs e)
        {
            // The flag is set before the abort request, so the update thread's final message can
            // read it as aborted.
            m_update_aborted = true;
            if (m_bootloader_stm != null) m_bootloader_stm.TryAbortDownload();
            if (m_bootloader_at91 != null) m_bootloader_at91.TryAbortDownload();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // The timer only updates buttons, the device label and progress. Information and
            // output text change through GuiUpdate.
            RefreshState();
        }

        private void cMainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The device is disconnected before Uninit, and then each of the six instrument APIs
            // in the same order.
            m_probit_api.DisconnectFromProbit();
            m_probit_api.Uninit();
            foreach (cMeasurementAPI api in m_measurement_apis)
            {
                api.Disconnect();
                api.Uninit();
            }
        }
    }
}
