/*
 * Runs two operator-guided hardware procedures on the connected device and keeps the state they
 * share. Calibrate_VoltageAndCurrent_PBL_Thread walks the operator through adjustment dialogs for
 * the DS and AS stages, and each dialog reports back through AdjustmentCallback with an
 * eAdjustingMode and a table index. StartMeasureField starts
 * MeasureVoltageCurrentField_PBL2_Thread on a background thread, which fills m_measured_field_pbl2
 * with a 46 by 12 grid of voltage, current and temperature readings. After each pass it reads that
 * grid back through GetMeasureFieldReport and writes it into a lettered folder. The ThreadRunning
 * flag stops a second run from starting while one is active.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GalvoDex;
using ProbitConstants.Probit.Defines;
using SupportLibrary.Numbers;
using MeasurementAPI;
using cDeviceData = ProbitConstants.Probit.Defines.cDeviceData;
using cDeviceDataEnums = ProbitConstants.Probit.Defines.cDeviceDataEnums;
using Probit_Calibrator.Dialogs;


namespace Probit_Calibrator
{
    partial class cCalibration
    {
        private int[] COMPATIBLE_FIRMWARE_VERSIONS = new int[] { 58 };
        /// <summary>
        /// Static, so every cCalibration instance shares this one frame id; it starts at
        /// DEFAULT_PROBIT_ANSWER_ID.
        /// </summary>
        public static ushort CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
        /// <summary>
        /// Created signaled (true), so the first WaitOne on it returns at once instead of blocking.
        /// </summary>
        private System.Threading.AutoResetEvent m_wait_for_probit_answer = new System.Threading.AutoResetEvent(true);
        private ushort m_wait_for_timing_data_id = 1;
        private List<cTimingData> m_wait_for_timing_data_list = new List<cTimingData>();
        internal cProbitInformationData m_probit_information_data = new cProbitInformationData();
        internal cProbitDeviceDataPBL m_probit_device_data = new cProbitDeviceDataPBL();
        internal cProbitDeviceDataPBL2 m_probit_device_data_pbl2 = new cProbitDeviceDataPBL2();
        internal cProbitDeviceDataPBD m_probit_device_data_pbd = new cProbitDeviceDataPBD();
        internal cProbitDeviceDataPBD m_probit_device_data_pbs = new cProbitDeviceDataPBD();
        private List<byte> last_received_rs232_data = new List<byte>();
        private List<byte> last_received_io_extension_data = new List<byte>();

        /// <summary>
        /// Each measurement kind has an event and a nullable answer; the events start signaled and
        /// the answers start null, which means no reading has been taken yet.
        /// </summary>
        private System.Threading.AutoResetEvent m_wait_for_current_measure_answer = new System.Threading.AutoResetEvent(true);
        private double? m_current_measure_answer = null;
        private System.Threading.AutoResetEvent m_wait_for_voltage_measure_answer = new System.Threading.AutoResetEvent(true);
        private double? m_voltage_measure_answer = null;
        private System.Threading.AutoResetEvent m_wait_for_light_measure_answer = new System.Threading.AutoResetEvent(true);
        private double? m_light_measure_answer = null;
        private System.Threading.AutoResetEvent m_wait_for_scope_measure_answer = new System.Threading.AutoResetEvent(true);
        private double? m_scope_measure_answer = null;

        /// <summary>
        /// Number of coarse adjustment passes before each full curve; with 3, the dialogs show "3
        /// iteration loops left", then "2 iteration loops left", then the last-loop warning.
        /// </summary>
        private int m_pre_adjustment_loops = 3;

        /// <summary>
        /// Relaxation times handed to ShowAutoAdjustment as its long and normal waits; the voltage
        /// pair is 4000 and 3000 and the current pair is 10000 and 4000.
        /// </summary>
        private int m_measurement_long_relaxation_time_voltage = 4000;
        private int m_measurement_relaxation_time_voltage = 3000;
        private int m_measurement_long_relaxation_time_current = 10000;
        private int m_measurement_relaxation_time_current = 4000;
        private bool m_automated_light_measure = true;
        /// <summary>
        /// While this is empty or names a folder that doesn't exist, StoreCalibrationLog writes
        /// nothing.
        /// </summary>
        private string calibration_storing_path = "";

        /// <summary>
        /// Passed as the first element of the AdjustmentCallback argument array, so the callback
        /// knows which table or setting the adjusted value belongs to; the _DS and _AS members
        /// match the two BPS stages used in the PBL calibration.
        /// </summary>
        public enum eAdjustingMode {
            ADJ_NONE,
            VOLTAGE_ADJ_DS,
            CURRENT_ADJ_DS,
            VOLTAGE_ADJ_AS,
            CURRENT_ADJ_AS,
            TRANSMITTER_ADJ_FET,
            TRANSMITTER_ADJ_OPA,
            VOLTAGE_ADJ,
            CURRENT_ADJ,
            RECEIVER_THRESHOLD_STATIC,
            RECEIVER_THRESHOLD_DYNAMIC,
        }

        /// <summary>
        /// One cell of the measured field: the measured bus voltage, the measured current after it
        /// is multiplied by 1000, and the temperature read at the same moment.
        /// </summary>
        private class cVoltageCurrentPair {
            public double m_voltage;
            public double m_current;
            public double m_temperature;
            public cVoltageCurrentPair(double voltage, double current, double temperature) {
                this.m_voltage = voltage;
                this.m_current = current;
                this.m_temperature = temperature;
            }
        }

        /// <summary>
        /// Tri-state flags; null means the choice has not been made yet.
        /// </summary>
        private bool? do_calibration = null;
        private bool? do_calibration_bps = null;
        private bool? do_calibration_fet = null;
        private bool? do_calibration_opa = null;
        private bool? do_calibration_receiver = null;
        private bool? do_calibration_analog = null;
        private bool? do_calibration_scope = null;
        private bool? do_testing = null;

        /// <summary>
        /// Order matters here: the measurement setup and the device reset come first, then the
        /// stored calibration set is read so every dialog starts from the current table value, and
        /// calibration mode is switched on before any adjustment and off again at the end.
        /// </summary>
        private void Calibrate_VoltageAndCurrent_PBL_Thread()
        {
            this.SetupCurrentMeasure("Please connect current measurement probes to the DALI bus.", null);
            this.SetupVoltageMeasureDC("Please connect voltage measurement probes to the DALI bus.\r\nPlease connect a reference load of 8kOhm to the DALI bus.\r\n", null);

            // Reset, read the calibration set, then enter calibration mode with the DS stage and
            // the normal snubber; the first half of the procedure writes only the _ds tables.
            this.Reset();
            this.ReadCalibrationSet(true);
            this.EnableCalibrationMode(true);
            this.SetBPSStage(cDeviceDataEnums.eBPSStageSelect.DS);
            this.SetSnubber(cDeviceDataEnums.eSnubberSelect.NORMAL);

            // The two end points (index 58 is +22.5V and index 0 is -6.5V) and both current limits
            // are adjusted several times in turn, because changing one setting can move the
            // others.
            for (int i = this.m_pre_adjustment_loops; i > 0; i--)
            {
                string appendix = "\r\n\r\n" + i + " iteration loops left.";
                // On the final pass the countdown text is replaced by a warning, so with 3 loops
                // the appendix reads 3, then 2, then the last-loop notice.
                if (i == 1)
                {
                    appendix = "\r\n\r\nAttention: This is the last iteration loop.";
                }
                // Each dialog offers the range 0 to 1023 and starts from the stored table entry;
                // the mode and index in the object array tell AdjustmentCallback which entry to
                // update.
                this.ShowAdjustment("Remove 1 Ohm short-ciruit module from DALI bus and adjust voltage to +22.5V. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_voltage_ds[58], AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_DS, 58 });
                this.ShowAdjustment("Remove 1 Ohm short-ciruit module from DALI bus and adjust voltage to -6.5V. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_voltage_ds[0], AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_DS, 0 });
                // The current table has two entries here: index 1 is adjusted for the 250mA limit
                // and index 0 for the 100mA limit.
                this.ShowAdjustment("Connect 1 Ohm short-ciruit module to DALI bus and set current limit to 250mA. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_current_ds[1], AdjustmentCallback, new object[] { eAdjustingMode.CURRENT_ADJ_DS, 1 });
                this.ShowAdjustment("Connect 1 Ohm short-ciruit module to DALI bus and set current limit to 100mA. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_current_ds[0], AdjustmentCallback, new object[] { eAdjustingMode.CURRENT_ADJ_DS, 0 });
            }
            
            this.ShowInstruction("Remove 1 Ohm short-ciruit module from DALI bus. Next steps adjusts the full voltage curve from +22.5V to -6.5V in steps of 0.5V. Press OK if ready.");
            // Starts at 57 because index 58 (+22.5V) was already set during the pre-adjustment,
            // and goes down to index 0.
            for (int i = (58 - 1); i >= 0; i--)
            {
                // Index to target voltage in 0.5V steps from -6.5V: i = 57 gives 57/2 - 6.5 =
                // 22.0V, and i = 0 gives -6.5V.
                double voltage = (double)i / 2.0 - 6.5;
                // In automatic mode the adjustment is driven by GetMeasurementCallback readings
                // with a tolerance of 0.05 and an argument of 30; otherwise the operator turns the
                // value by hand until the meter shows the target.
                if (this.AutomatedVoltageMeasure) {
                    this.ShowAutoAdjustment(voltage, 0.05, 0, 1023, (int)this.m_probit_device_data.bps_voltage_ds[i], this.GetMeasurementCallback, this.m_measurement_long_relaxation_time_voltage, this.m_measurement_relaxation_time_voltage, 30, AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_DS, i });
                } else {
                    this.ShowAdjustment("Adjust voltage to " + voltage + "V. Press OK if ready.", 0, 1023, (int)this.m_probit_device_data.bps_voltage_ds[i], AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_DS, i });
                }
            }

            // The same procedure is repeated with the reduced snubber, and this time it writes the
            // _as tables and uses the _AS modes.
            this.SetSnubber(cDeviceDataEnums.eSnubberSelect.REDUCED);
            for (int i = this.m_pre_adjustment_loops; i > 0; i--)
            {
                string appendix = "\r\n\r\n" + i + " iteration loops left.";
                if (i == 1) {
                    appendix = "\r\n\r\nAttention: This is the last iteration loop.";
                }
                this.ShowAdjustment("Remove 1 Ohm short-ciruit module from DALI bus and adjust voltage to +22.5V. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_voltage_as[58], AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_AS, 58 });
                this.ShowAdjustment("Remove 1 Ohm short-ciruit module from DALI bus and adjust voltage to -6.5V. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_voltage_as[0], AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_AS, 0 });
                this.ShowAdjustment("Connect 1 Ohm short-ciruit module to DALI bus and set current limit to 250mA. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_current_as[1], AdjustmentCallback, new object[] { eAdjustingMode.CURRENT_ADJ_AS, 1 });
                this.ShowAdjustment("Connect 1 Ohm short-ciruit module to DALI bus and set current limit to 100mA. Press OK if ready." + appendix, 0, 1023, (int)this.m_probit_device_data.bps_current_as[0], AdjustmentCallback, new object[] { eAdjustingMode.CURRENT_ADJ_AS, 0 });
            }

            this.ShowInstruction("Remove 1 Ohm short-ciruit module from DALI bus. Next steps adjusts the full voltage curve from +22.5V to -6.5V in steps of 0.5V. Press OK if ready.");
            // Same curve walk as the DS pass, index 57 down to 0, now targeting bps_voltage_as.
            for (int i = (58 - 1); i >= 0; i--)
            {
                double voltage = (double)i / 2.0 - 6.5;
                if (this.AutomatedVoltageMeasure) {
                    this.ShowAutoAdjustment(voltage, 0.05, 0, 1023, (int)this.m_probit_device_data.bps_voltage_as[i], this.GetMeasurementCallback, this.m_measurement_long_relaxation_time_voltage, this.m_measurement_relaxation_time_voltage, 30, AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_AS, i });
                } else {
                    this.ShowAdjustment("Adjust voltage to " + voltage + "V. Press OK if ready.", 0, 1023, (int)this.m_probit_device_data.bps_voltage_as[i], AdjustmentCallback, new object[] { eAdjustingMode.VOLTAGE_ADJ_AS, i });
                }
            }

            // Calibration mode is left before the thread flag is cleared, so the device is back in
            // normal mode when a new run is allowed to start.
            this.EnableCalibrationMode(false);
            this.ThreadRunning = false;
        }

        /// <summary>
        /// Writes calibration_log to the first numbered file name, 1.txt, 2.txt and so on, that
        /// does not yet exist in calibration_storing_path; it writes at most one file, and if every
        /// name up to 65534.txt is taken it writes nothing.
        /// </summary>
        private void StoreCalibrationLog()
        {
            if ((this.calibration_storing_path != "") && (System.IO.Directory.Exists(this.calibration_storing_path)))
            {
                for (int i = 1; i < 65535; i++)
                {
                    string filename = i.ToString() + ".txt";
                    if (!System.IO.File.Exists(this.calibration_storing_path + @"\" + filename))
                    {
                        // The folder and file name are joined with a backslash, so a storing path
                        // that ends in a backslash yields a double separator.
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(this.calibration_storing_path + @"\" + filename);
                        if (sw == null) break;
                        try
                        {
                            sw.Write(this.calibration_log);
                            sw.Flush();
                            sw.Close();
                        }
                        catch { sw.Close(); }
                        sw = null;
                        break;
                    }
                }
            }
        }

        private string measure_storing_path = "";

        /// <summary>
        /// Appends to the five ref strings instead of replacing them, so callers pass empty strings
        /// to get a clean report. Returns false and leaves the strings unchanged while
        /// IsThreadRunning is set or before any field has been measured.
        /// </summary>
        public bool GetMeasureFieldReport(ref string voltage_map, ref string current_map, ref string temperature_map, ref string voltage_calibration_data, ref string current_calibration_data)
        {
            if (this.IsThreadRunning) return false;
            if(this.m_measured_field_pbl2 == null)return false;
            
            // The outer loop runs over the second index (the 12 current configurations) and the
            // inner loop over the first (the 46 voltage steps), so each text line is one current
            // configuration with 46 semicolon-terminated values, and there are 12 lines in all.
            for(int j = 0; j < this.m_measured_field_pbl2.GetLength(1); j++)
            {
                for(int i = 0; i < this.m_measured_field_pbl2.GetLength(0); i++)
                {
                    voltage_map += this.m_measured_field_pbl2[i, j].m_voltage.ToString() + ";";
                    current_map += this.m_measured_field_pbl2[i, j].m_current.ToString() + ";";
                    temperature_map += this.m_measured_field_pbl2[i, j].m_temperature.ToString() + ";";
                }
                voltage_map += "\r\n";
                current_map += "\r\n";
                temperature_map += "\r\n";
            }
            // Dots are turned into commas after the text is built, so decimals come out with a
            // comma separator; this also touches any text the caller passed in.
            voltage_map = voltage_map.Replace(".", ",");
            current_map = current_map.Replace(".", ",");
            temperature_map = temperature_map.Replace(".", ",");

            // The stored calibration tables are written in the same layout, one line per current
            // index with BPS_VOLTAGE values each, giving BPS_CURRENT lines.
            for(int j = 0; j < cProbitDeviceDataPBL2.BPS_CURRENT; j++)
            {
                for(int i = 0; i < cProbitDeviceDataPBL2.BPS_VOLTAGE; i++)
                {
                    voltage_calibration_data += this.m_probit_device_data_pbl2.bps_voltage[i, j].ToString() + ";";
                    current_calibration_data += this.m_probit_device_data_pbl2.bps_current[i, j].ToString() + ";";
                }
                voltage_calibration_data += "\r\n";
                current_calibration_data += "\r\n";
            }
            voltage_calibration_data = voltage_calibration_data.Replace(".", ",");
            current_calibration_data = current_calibration_data.Replace(".", ",");
            return true;
        }


        /// <summary>
        /// Returns without doing anything when no API object is present, when a run is already
        /// active, or when a PBL is connected. The storing path is saved before the device check,
        /// so it changes even when nothing starts.
        /// </summary>
        public void StartMeasureField(bool quick, string storing_path)
        {
            if (this.m_probit_api == null) {
                return;
            }
            if(this.ThreadRunning) {
                return;
            }

            this.measure_storing_path = storing_path;

            if (this.CurrentConnectedIsPBL)
            {
                return;
            }
            else if (this.CurrentConnectedIsPBL2)
            {
                // A background thread does not keep the process alive on exit; ThreadRunning and
                // quick_measure are set before Start so that the thread sees them and a second
                // call is turned away.
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.MeasureVoltageCurrentField_PBL2_Thread));
                thread.IsBackground = true;
                this.ThreadRunning = true;
                this.quick_measure = quick;
                thread.Start();
            }
        }

        private void MeasureVoltageCurrentField_PBL2_Thread()
        {
            this.Reset();
            this.SetupCurrentMeasure("Please connect current measurement probes from ampere meter to CURRENT.", null);
            this.SetupVoltageMeasureDC("Please connect voltage measurement probes from voltage meter to DUT BUS.", null);
            this.ShowInstruction("Please connect digital switch 1 to DUT BUS.");

            // Defaults to one pass. The entered count is rounded, set to 1 if it doesn't convert
            // to int, and clamped to 1 through 10, so 3.6 gives 4 passes and 25 gives 10. If
            // ShowInput returns false, the default of 1 is kept.
            int loop_it = 1;
            double n_loops = 1;
            if (this.ShowInput("How many times do you want to loop this test (min. 1 / max. 10)?", ref n_loops))
            {
                n_loops = SupportLibrary.Numbers.cNumbers.Round(n_loops, 0);

                try
                {
                    loop_it = Convert.ToInt32(n_loops);
                }
                catch
                {
                    loop_it = 1;
                }
                if (loop_it < 1) loop_it = 1;
                if (loop_it > 10) loop_it = 10;
            }

            for (int n = 0; n < loop_it; n++)
            {
                // Set again on every pass because it is cleared at the end of each pass before
                // that pass's results are saved.
                this.ThreadRunning = true;
                // A fresh grid for each pass: 46 voltage steps (0.0V to 22.5V in 0.5V steps) by 12
                // current-limit configurations, so a previous pass's data is never mixed in.
                this.m_measured_field_pbl2 = new cVoltageCurrentPair[46, 12]; 
                this.Reset();
                this.RequestInformation(true);
                this.ReadCalibrationSet(true);
                // Transmitter off, BPS on the DS stage, reference sink on AS, and the DUT terminal
                // connected; the reset and calibration read just before this give each pass the
                // same starting point.
                this.m_probit_device_data_pbl2.TransmitterStageSelect = cDeviceDataEnums.eTransmitterStageSelect.OFF;
                this.m_probit_device_data_pbl2.BPSStageSelect = cDeviceDataEnums.eBPSStageSelect.DS;
                this.m_probit_device_data_pbl2.ReferenceSinkStageSelect = cDeviceDataEnums.eReferenceSinkStageSelect.AS;
                this.m_probit_device_data_pbl2.DALITerminalDUTConnect = true;

                // Quick mode waits once per voltage step and measures all 12 voltages, then closes
                // DigitalSwitch0 once and measures all 12 currents. Normal mode sets and waits for
                // each cell separately, which takes far longer.
                if (this.quick_measure)
                {
                    for (int vol_it_configuration = 45; vol_it_configuration >= 0; vol_it_configuration--)
                    {
                        // Index 45 gives 22.5V and index 0 gives 0.0V; the field is filled from
                        // the highest voltage down.
                        double voltage = (double)vol_it_configuration / 2.0;
                        // Holds this voltage step's open-switch readings by current index until
                        // the current pass pairs them with a current value; only the first 12
                        // slots are used.
                        double[] voltages = new double[46];
                        this.m_probit_device_data_pbl2.BPSVoltageLevel = voltage;
                        System.Threading.Thread.Sleep(this.MeasurementLongRelaxationTimeVoltage + 1000);

                        for (int cur_it_configuration = 11; cur_it_configuration >= 0; cur_it_configuration--)
                        {
                            double current_limit;
                            // Fixed index-to-limit table used in all three loops. Indices 0 to 7
                            // rise from 8 to 300, and 8 to 11 add 10, 35, 125 and 230, so the
                            // column order in the report is not sorted by limit value.
                            if (cur_it_configuration == 0) current_limit = 8;
                            else if (cur_it_configuration == 1) current_limit = 25;
                            else if (cur_it_configuration == 2) current_limit = 50;
                            else if (cur_it_configuration == 3) current_limit = 100;
                            else if (cur_it_configuration == 4) current_limit = 150;
                            else if (cur_it_configuration == 5) current_limit = 200;
                            else if (cur_it_configuration == 6) current_limit = 250;
                            else if (cur_it_configuration == 7) current_limit = 300;
                            else if (cur_it_configuration == 8) current_limit = 10;
                            else if (cur_it_configuration == 9) current_limit = 35;
                            else if (cur_it_configuration == 10) current_limit = 125;
                            else current_limit = 230;

                            this.m_probit_device_data_pbl2.BPSCurrentLimit = current_limit;
                            // Each wait adds 1000 to the configured relaxation time before the
                            // meter is read.
                            System.Threading.Thread.Sleep(this.MeasurementRelaxationTimeVoltage + 1000);
                            double voltage_measure = 0;
                            this.MeasureVoltage(null, ref voltage_measure);
                            voltages[cur_it_configuration] = voltage_measure;
                        }

                        // DigitalSwitch0 is closed once for the whole current sweep at this
                        // voltage, and the long current relaxation time is waited once before the
                        // first reading.
                        this.m_probit_device_data_pbl2.DigitalSwitch0 = true;
                        System.Threading.Thread.Sleep(this.MeasurementLongRelaxationTimeCurrent + 1000);
                        for (int cur_it_configuration = 11; cur_it_configuration >= 0; cur_it_configuration--)
                        {
                            double current_limit;
                            if (cur_it_configuration == 0) current_limit = 8;
                            else if (cur_it_configuration == 1) current_limit = 25;
                            else if (cur_it_configuration == 2) current_limit = 50;
                            else if (cur_it_configuration == 3) current_limit = 100;
                            else if (cur_it_configuration == 4) current_limit = 150;
                            else if (cur_it_configuration == 5) current_limit = 200;
                            else if (cur_it_configuration == 6) current_limit = 250;
                            else if (cur_it_configuration == 7) current_limit = 300;
                            else if (cur_it_configuration == 8) current_limit = 10;
                            else if (cur_it_configuration == 9) current_limit = 35;
                            else if (cur_it_configuration == 10) current_limit = 125;
                            else current_limit = 230;

                            this.m_probit_device_data_pbl2.BPSCurrentLimit = current_limit;
                            System.Threading.Thread.Sleep(this.MeasurementRelaxationTimeCurrent + 1000);

                            double current_measure = 0;
                            this.MeasureCurrent(null, ref current_measure);
                            // The current reading is multiplied by 1000 before it is stored, so
                            // the report's current map is in thousandths of the unit
                            // MeasureCurrent returns.
                            current_measure *= 1000.0;
                            double temperature = this.GetCurrentTemperature(true);
                            // Pairs the voltage measured earlier at the same current index with
                            // the current just measured and the temperature read at this moment.
                            this.m_measured_field_pbl2[vol_it_configuration, cur_it_configuration] = new cVoltageCurrentPair(voltages[cur_it_configuration], current_measure, temperature);
                        }
                        // The switch is opened again before the next voltage step, so its voltages
                        // are measured with the switch open, as in the first sweep.
                        this.m_probit_device_data_pbl2.DigitalSwitch0 = false;
                    }
                }
                else
                {
                    for (int vol_it_configuration = 45; vol_it_configuration >= 0; vol_it_configuration--)
                    {
                        double voltage = (double)vol_it_configuration / 2.0;
                        for (int cur_it_configuration = 11; cur_it_configuration >= 0; cur_it_configuration--)
                        {
                            double current_limit;
                            if (cur_it_configuration == 0) current_limit = 8;
                            else if (cur_it_configuration == 1) current_limit = 25;
                            else if (cur_it_configuration == 2) current_limit = 50;
                            else if (cur_it_configuration == 3) current_limit = 100;
                            else if (cur_it_configuration == 4) current_limit = 150;
                            else if (cur_it_configuration == 5) current_limit = 200;
                            else if (cur_it_configuration == 6) current_limit = 250;
                            else if (cur_it_configuration == 7) current_limit = 300;
                            else if (cur_it_configuration == 8) current_limit = 10;
                            else if (cur_it_configuration == 9) current_limit = 35;
                            else if (cur_it_configuration == 10) current_limit = 125;
                            else current_limit = 230;

                            // Both settings are written for every cell, and each cell waits the
                            // long voltage time, so every reading starts from a freshly set state.
                            this.m_probit_device_data_pbl2.BPSVoltageLevel = voltage;
                            this.m_probit_device_data_pbl2.BPSCurrentLimit = current_limit;

                            System.Threading.Thread.Sleep(this.MeasurementLongRelaxationTimeVoltage + 1000);
                            double voltage_measure = 0;
                            this.MeasureVoltage(null, ref voltage_measure);

                            // The switch is closed only for the current reading and opened again
                            // right after, so the next cell's voltage is measured with it open.
                            this.m_probit_device_data_pbl2.DigitalSwitch0 = true;
                            System.Threading.Thread.Sleep(this.MeasurementLongRelaxationTimeCurrent + 1000);
                            double current_measure = 0;
                            this.MeasureCurrent(null, ref current_measure);
                            current_measure *= 1000.0;
                            double temperature = this.GetCurrentTemperature(true);
                            this.m_probit_device_data_pbl2.DigitalSwitch0 = false;
                            this.m_measured_field_pbl2[vol_it_configuration, cur_it_configuration] = new cVoltageCurrentPair(voltage_measure, current_measure, temperature);
                        }
                    }
                }
                // Cleared per pass, so the flag is false while this pass's files are written; the
                // next pass sets it again at the top of the loop.
                this.ThreadRunning = false;

                // Each pass saves into the first folder from Messungen\A to Messungen\Z that does
                // not exist yet, so with no folders present ten passes use A through J. If all 26
                // exist, the pass is not saved.
                if ((this.measure_storing_path != "") && (System.IO.Directory.Exists(this.measure_storing_path)))
                {
                    // Runs over the byte values 'A' through 'Z'; after 'Z' the counter reaches the
                    // next character and the loop ends without wrapping.
                    for (byte i = (byte)'A'; i <= (byte)'Z'; i++)
                    {
                        string writedir = @"Messungen\" + System.Convert.ToChar(i);
                        if (!System.IO.Directory.Exists(this.measure_storing_path + @"\" + writedir))
                        {
                            string write_to_directory = this.measure_storing_path + @"\" + writedir;
                            string measure_field1 = "";
                            string measure_field2 = "";
                            string measure_field3 = "";
                            string measure_field4 = "";
                            string measure_field5 = "";
                            // The report is built before the folder is made, so no empty folder is
                            // left behind when it returns false.
                            if(!this.GetMeasureFieldReport(ref measure_field1, ref measure_field2, ref measure_field3, ref measure_field4, ref measure_field5)) break;
                            System.IO.Directory.CreateDirectory(write_to_directory);
                            if(!System.IO.Directory.Exists(write_to_directory)) break;

                            // field1 through field3 hold the measured voltage, current and
                            // temperature maps, and field4 and field5 hold the stored voltage and
                            // current calibration tables, in the order GetMeasureFieldReport fills
                            // them.
                            System.IO.StreamWriter sw = new System.IO.StreamWriter(write_to_directory + @"\field1.txt");
                            if (sw != null)
                            {
                                try
                                {
                                    sw.Write(measure_field1);
                                    sw.Flush();
                                    sw.Close();
                                }
                                catch { sw.Close(); }
                                sw = null;
                            }
                            sw = new System.IO.StreamWriter(write_to_directory + @"\field2.txt");
                            if (sw != null)
                            {
                                try
                                {
                                    sw.Write(measure_field2);
                                    sw.Flush();
                                    sw.Close();
                                }
                                catch { sw.Close(); }
                                sw = null;
                            }
                            sw = new System.IO.StreamWriter(write_to_directory + @"\field3.txt");
                            if (sw != null)
                            {
                                try
                                {
                                    sw.Write(measure_field3);
                                    sw.Flush();
                                    sw.Close();
                                }
                                catch { sw.Close(); }
                                sw = null;
                            }
                            sw = new System.IO.StreamWriter(write_to_directory + @"\field4.txt");
                            if (sw != null)
                            {
                                try
                                {
                                    sw.Write(measure_field4);
                                    sw.Flush();
                                    sw.Close();
                                }
                                catch { sw.Close(); }
                                sw = null;
                            }
                            sw = new System.IO.StreamWriter(write_to_directory + @"\field5.txt");
                            if (sw != null)
                            {
                                try
                                {
                                    sw.Write(measure_field5);
                                    sw.Flush();
                                    sw.Close();
                                }
                                catch { sw.Close(); }
                                sw = null;
                            }
                            // Stops after the first free letter, so each pass writes exactly one
                            // folder.
                            break;
                        }
                    }
                }
            }
        }
    }
}
