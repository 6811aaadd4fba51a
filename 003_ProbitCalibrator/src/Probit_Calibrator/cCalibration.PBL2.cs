/*
 * Runs the PBL2 calibration and test sequence on a worker thread and builds a text log of it,
 * which is stored at the end. Calibrate_PBL2_Thread resets the device and reads its information,
 * and it stops early if the firmware version is not in COMPATIBLE_FIRMWARE_VERSIONS. It reads the
 * calibration set before and after the chosen steps, so the log holds both. RunStep chooses each
 * step, either from a preset flag or by asking the operator. The calibration steps run between
 * EnableCalibrationMode(true) and (false), and each one passes its values to AdjustmentCallback
 * along with an adjusting mode and indices. Testing can run with or without calibration.
 */
using System;
using ProbitConstants.Probit.Defines;
using Defines = MeasurementAPI.Global.Defines;

namespace Probit_Calibrator
{
    partial class cCalibration
    {
        // DALI test frame of the transmitter tests: broadcast forward frame, 417us half bit (DALI), 30us slopes
        private const uint TEST_FRAME_DATA = 0xFF00;
        /// <summary>
        /// Both values are passed with TEST_FRAME_DATA to TransmitDALITestFrame, once per
        /// TestScope_PBL2 call.
        /// </summary>
        private const ushort TEST_FRAME_HALFBIT_DURATION = 417;
        private const byte TEST_FRAME_SLOPE = 30;
        // DUT supply of the power supply test
        private const double TEST_DUT_SUPPLY_VOLTAGE = 24.0;
        /// <summary>
        /// Passed to SetupPowerSupply in Test_PBL2 together with TEST_DUT_SUPPLY_VOLTAGE.
        /// </summary>
        private const double TEST_DUT_SUPPLY_CURRENT = 1.0;

        // a step runs when its flag is true, is skipped when false and is asked for when null (the user calibration runs only what its starter enabled)
        private bool RunStep(bool? step_enabled, string question)
        {
            // In user calibration a null step is skipped without a question, because &&
            // short-circuits before ShowQuestion is called.
            if (step_enabled == null)
            {
                return !this.user_calibration && this.ShowQuestion(question);
            }
            // step_enabled is known to hold a value here, so the cast cannot throw.
            return (bool)step_enabled;
        }

        private void Calibrate_PBL2_Thread()
        {
            // The log is started from scratch, so each run's log holds only that run.
            this.calibration_log = (this.user_calibration ? "User calibration " : "Factory calibration ") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";

            this.Reset();
            // This fills m_probit_information_data, which the log line and the firmware check
            // below read.
            this.RequestInformation(true);
            this.calibration_log += "\r\nDevice information:\r\n" + this.m_probit_information_data.ToString() + "\r\n";
            // The version is cast to int to match the array's element type; IndexOf returns -1
            // when no entry matches, which ends the run.
            if (Array.IndexOf(this.COMPATIBLE_FIRMWARE_VERSIONS, (int)this.m_probit_information_data.m_fw_version) < 0)
            {
                this.ShowInstruction("Selected calibration cannot be run (incompatible firmware).");
                this.calibration_log += "\r\nIncompatible firmware, calibration not run.\r\n";
                // The early exit still stores the log and clears ThreadRunning, just like the
                // normal end.
                this.StoreCalibrationLog();
                this.ThreadRunning = false;
                return;
            }
            // This fills m_probit_device_data_pbl2, whose arrays give the starting values for the
            // adjustments below.
            this.ReadCalibrationSet(true);
            this.calibration_log += "\r\nCalibration set before:\r\n" + this.m_probit_device_data_pbl2.ToString() + "\r\n";

            if (this.RunStep(this.do_calibration, "Do you want to calibrate the device?"))
            {
                // All step questions are asked before any bench instruction, so the operator
                // answers them together and the probes are set up once.
                bool bps = this.RunStep(this.do_calibration_bps, "Do you want to calibrate the bus power supply?");
                bool fet = this.RunStep(this.do_calibration_fet, "Do you want to calibrate the transmitter (FET)?");
                bool opa = this.RunStep(this.do_calibration_opa, "Do you want to calibrate the transmitter (OPA)?");
                bool receiver = this.RunStep(this.do_calibration_receiver, "Do you want to calibrate the receiver thresholds?");
                bool analog = this.RunStep(this.do_calibration_analog, "Do you want to calibrate the analog inputs?");
                bool scope = this.RunStep(this.do_calibration_scope, "Do you want to calibrate the scope?");

                if (bps)
                {
                    // Only the BPS step adjusts a current, so only it needs the ampere meter.
                    this.SetupCurrentMeasure("Please connect current measurement probes from ampere meter to CURRENT.", null);
                }
                if (bps || fet || opa)
                {
                    // BPS and both transmitter steps adjust against the DUT bus voltage, so the
                    // voltage meter is set up if any of them runs.
                    this.SetupVoltageMeasureDC("Please connect voltage measurement probes from voltage meter to DUT BUS.", null);
                }
                if (bps)
                {
                    this.ShowInstruction("Please connect digital switch 1 to DUT BUS.");
                }

                this.EnableCalibrationMode(true);
                if (bps) this.CalibrateBPS_PBL2();
                // FET calibration starts at index 0, while OPA starts at
                // TRANSMITTER_VOLTAGE_OPA_MIN and leaves the OPA entries below that index
                // untouched.
                if (fet) this.CalibrateTransmitter_PBL2(eAdjustingMode.TRANSMITTER_ADJ_FET, 0, this.m_probit_device_data_pbl2.transmitter_voltage_fet);
                if (opa) this.CalibrateTransmitter_PBL2(eAdjustingMode.TRANSMITTER_ADJ_OPA, cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE_OPA_MIN, this.m_probit_device_data_pbl2.transmitter_voltage_opa);
                if (receiver) this.CalibrateReceiver_PBL2();
                if (analog) this.CalibrateAnalog_PBL2();
                if (scope) this.CalibrateScope_PBL2();
                // Calibration mode is switched off after the last chosen step and before the set
                // is read back.
                this.EnableCalibrationMode(false);

                // The set is read again so that the log shows what the device holds after the
                // steps.
                this.ReadCalibrationSet(true);
                this.calibration_log += "\r\nCalibration set after:\r\n" + this.m_probit_device_data_pbl2.ToString() + "\r\n";
            }

            // Testing is chosen independently of calibration, so a run may only test, or may do
            // neither.
            if (this.RunStep(this.do_testing, "Do you want to test the device?"))
            {
                this.Test_PBL2();
            }

            this.StoreCalibrationLog();
            this.ThreadRunning = false;
        }

        private void CalibrateBPS_PBL2()
        {
            this.calibration_log += "\r\nBPS calibration:";
            // The transmitter is off and the BPS stage and reference sink are on, so only the bus
            // power supply drives the DUT bus being measured.
            this.SetTransmitterStage(cDeviceDataEnums.eTransmitterStageSelect.OFF);
            this.SetBPSStage(cDeviceDataEnums.eBPSStageSelect.DS);
            this.SetReferenceSinkStage(cDeviceDataEnums.eReferenceSinkStageSelect.AS);
            this.SetDALITerminalDUTConnect(true);
            // Automatic adjustment needs both meters to be automated; if either is not, both
            // voltage and current are adjusted by hand.
            bool automated = this.AutomatedVoltageMeasure && this.AutomatedCurrentMeasure;

            // Every grid point is visited, BPS_VOLTAGE × BPS_CURRENT in all, and each is adjusted
            // in the range 0..1023 starting from the value stored for it.
            for (int v = 0; v < cProbitDeviceDataPBL2.BPS_VOLTAGE; v++)
            {
                for (int c = 0; c < cProbitDeviceDataPBL2.BPS_CURRENT; c++)
                {
                    double voltage = cProbitDeviceDataPBL2.GetVoltageFromIndex(v);
                    double current = cProbitDeviceDataPBL2.GetCurrentFromIndex(c);
                    // Current is adjusted only at voltage indices from
                    // BPS_CURRENT_MIN_VOLTAGE_INDEX up; below that, c_parameters carry ADJ_NONE
                    // and the manual path skips the current prompt.
                    bool with_current = (v >= cProbitDeviceDataPBL2.BPS_CURRENT_MIN_VOLTAGE_INDEX);
                    object[] v_parameters = new object[] { eAdjustingMode.VOLTAGE_ADJ, v, c };
                    object[] c_parameters = with_current ? new object[] { eAdjustingMode.CURRENT_ADJ, v, c } : new object[] { eAdjustingMode.ADJ_NONE };
                    this.SetBPSVoltageLevel(voltage);
                    this.SetBPSCurrentLimit(current);

                    if (automated)
                    {
                        // The voltage tolerance of 0.05 is in volts and the current tolerance of
                        // 1.0 is in the mA units shown in the manual prompt.
                        this.ShowAutoAdjustmentVC(voltage, 0.05, 0, 1023, (int)this.m_probit_device_data_pbl2.bps_voltage[v, c], current, 1.0, 0, 1023, (int)this.m_probit_device_data_pbl2.bps_current[v, c], this.GetMeasurementCallback, this.m_measurement_long_relaxation_time_voltage, this.m_measurement_relaxation_time_voltage, 30, this.m_measurement_long_relaxation_time_current, this.m_measurement_relaxation_time_current, 3, AdjustmentCallback, v_parameters, c_parameters, ShortCircuitCallback);
                    }
                    else
                    {
                        this.ShowAdjustment("Adjust voltage to " + voltage + "V. Press OK if ready.", 0, 1023, (int)this.m_probit_device_data_pbl2.bps_voltage[v, c], AdjustmentCallback, v_parameters);
                        if (with_current)
                        {
                            // The short circuit is switched on only while current is being
                            // adjusted, and off again before the next point's voltage adjustment.
                            this.ShortCircuitCallback(new object[] { true });
                            this.ShowAdjustment("Adjust current to " + current + "mA. Press OK if ready.", 0, 1023, (int)this.m_probit_device_data_pbl2.bps_current[v, c], AdjustmentCallback, c_parameters);
                            this.ShortCircuitCallback(new object[] { false });
                        }
                    }
                    // Only points where current was adjusted log a current entry.
                    this.calibration_log += "\r\n[" + v + "," + c + "] " + voltage + "V = " + this.m_probit_device_data_pbl2.bps_voltage[v, c];
                    if (with_current)
                    {
                        this.calibration_log += ", " + current + "mA = " + this.m_probit_device_data_pbl2.bps_current[v, c];
                    }
                }
            }
            this.calibration_log += "\r\n";
        }

        /// <summary>
        /// values supplies the starting value for each index; the mode and index go to
        /// AdjustmentCallback so the right entry is set.
        /// </summary>
        private void CalibrateTransmitter_PBL2(eAdjustingMode mode, int first_index, uint[] values)
        {
            this.calibration_log += "\r\nTransmitter calibration (" + (mode == eAdjustingMode.TRANSMITTER_ADJ_FET ? "FET" : "OPA") + "):";
            // The BPS stage is off so that only the transmitter stage drives the bus voltage being
            // measured.
            this.SetBPSStage(cDeviceDataEnums.eBPSStageSelect.NONE);
            this.SetTransmitterStage(cDeviceDataEnums.eTransmitterStageSelect.CLOSED);
            this.SetDALITerminalDUTConnect(true);

            // For OPA, first_index skips the indices below TRANSMITTER_VOLTAGE_OPA_MIN.
            for (int i = first_index; i < cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE; i++)
            {
                double voltage = cProbitDeviceDataPBL2.GetTransmitterVoltageFromIndex(i);
                this.SetCurrentTransmitterLevel(voltage);
                if (this.AutomatedVoltageMeasure)
                {
                    this.ShowAutoAdjustment(voltage, 0.05, 0, 1023, (int)values[i], this.GetMeasurementCallback, this.m_measurement_long_relaxation_time_voltage, this.m_measurement_relaxation_time_voltage, 30, AdjustmentCallback, new object[] { mode, i });
                }
                else
                {
                    this.ShowAdjustment("Adjust voltage to " + voltage + "V. Press OK if ready.", 0, 1023, (int)values[i], AdjustmentCallback, new object[] { mode, i });
                }
                this.calibration_log += "\r\n[" + i + "] " + voltage + "V = " + values[i];
            }
            this.calibration_log += "\r\n";
        }

        // factory: dynamic thresholds from the timing symmetry; user: static thresholds from the receiver level
        private void CalibrateReceiver_PBL2()
        {
            this.calibration_log += "\r\nReceiver threshold calibration (" + (this.user_calibration ? "static" : "dynamic") + "):";
            // The BPS stage and the closed transmitter stage are both on for the threshold
            // measurement.
            this.SetBPSStage(cDeviceDataEnums.eBPSStageSelect.DS);
            this.SetTransmitterStage(cDeviceDataEnums.eTransmitterStageSelect.CLOSED);

            for (int i = 0; i < cProbitDeviceDataPBL2.RECEIVER_THRESHOLD_NUM_SELECTS; i++)
            {
                int initial = (int)this.m_probit_device_data_pbl2.receiver_threshold_voltage[i];
                if (this.user_calibration)
                {
                    // Static adjustment reads the meter through GetMeasurementCallback.
                    this.ShowAutoAdjustmentThresholdStatic(0, 1023, initial, this.GetMeasurementCallback, this.m_measurement_long_relaxation_time_voltage, this.m_measurement_relaxation_time_voltage, 10, AdjustmentCallback, new object[] { eAdjustingMode.RECEIVER_THRESHOLD_STATIC, i });
                }
                else
                {
                    // Dynamic adjustment reads through GetMeasurement2Callback.
                    this.ShowAutoAdjustmentThresholdDynamic(0, 1023, initial, this.GetMeasurement2Callback, this.m_measurement_long_relaxation_time_voltage, this.m_measurement_relaxation_time_voltage, 10, AdjustmentCallback, new object[] { eAdjustingMode.RECEIVER_THRESHOLD_DYNAMIC, i });
                }
                this.calibration_log += "\r\n[" + i + "] = " + this.m_probit_device_data_pbl2.receiver_threshold_voltage[i];
            }
            this.calibration_log += "\r\n";
        }

        private void CalibrateAnalog_PBL2()
        {
            this.calibration_log += "\r\nAnalog input calibration:";
            // Analog inputs 0 and 1 plus the DALI bus input are calibrated; the bus input is
            // addressed by its own index constant.
            int[] ports = new int[] { 0, 1, cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX };
            foreach (int port in ports)
            {
                string name = (port == cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX) ? "DALI bus" : ("analog in " + (port + 1));
                // The DALI bus input takes NUM_ANA_IN + NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES
                // references, while the other inputs take MIN_MAX references.
                int selects = (port == cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX) ? cProbitDeviceDataPBL2.NUM_ANA_IN + cProbitDeviceDataPBL2.NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES : cProbitDeviceDataPBL2.MIN_MAX;
                for (int select = 0; select < selects; select++)
                {
                    this.ShowInstruction("Apply reference " + select + " to " + name + ". Press OK if ready.");
                    bool is_new = false;
                    // The is_new flag is not checked; the value read after the operator confirms
                    // is the one stored.
                    ushort value = this.GetAnalogIn(port, ref is_new, true);
                    // The reading is stored under the same port and reference index given in the
                    // prompt.
                    this.SetCalibrationAnalog((ushort)port, (ushort)select, value);
                    this.calibration_log += "\r\n" + name + " [" + select + "] = " + value;
                }
            }
            this.calibration_log += "\r\n";
        }

        private void CalibrateScope_PBL2()
        {
            this.calibration_log += "\r\nScope calibration:";
            // Each of the MIN_MAX references is read once from the scope's current-value index and
            // stored under its own index.
            for (ushort select = 0; select < cProbitDeviceDataPBL2.MIN_MAX; select++)
            {
                this.ShowInstruction("Apply reference " + select + " to the scope input. Press OK if ready.");
                byte value = this.GetScopeData(cProbitDeviceDataPBL2.SCOPE_CURRENT_VALUE_INDEX, true);
                this.SetCalibrationScope(select, value);
                this.calibration_log += "\r\n[" + select + "] = " + value;
            }
            this.calibration_log += "\r\n";
        }

        private void TestScope_PBL2(int setup_mode, params Defines.eScopeMeasureType[] types)
        {
            // setup_mode picks the scope setup; one test frame is transmitted per call, and all
            // the given measure types are then taken from it.
            this.SetupScopeMeasure(null, null, setup_mode);
            this.TransmitDALITestFrame(TEST_FRAME_DATA, TEST_FRAME_SLOPE, TEST_FRAME_HALFBIT_DURATION);
            foreach (Defines.eScopeMeasureType type in types)
            {
                double value = 0;
                // When a measurement fails, the log shows n.a. instead of the unchanged 0 in
                // value.
                bool ok = this.MeasureScope(null, type, 1, ref value);
                this.calibration_log += "\r\nScope " + type + " = " + (ok ? value.ToString() : "n.a.");
            }
        }

        private void Test_PBL2()
        {
            this.calibration_log += "\r\nTest results:";
            this.SetBPSStage(cDeviceDataEnums.eBPSStageSelect.DS);
            this.SetTransmitterStage(cDeviceDataEnums.eTransmitterStageSelect.CLOSED);
            this.SetDALITerminalDUTConnect(true);

            this.ShowInstruction("Please connect scope channel 1 to DUT BUS.");
            // There are four scope setups: pulse widths, rise time, fall time and mean level, each
            // with a fresh frame.
            this.TestScope_PBL2(0, Defines.eScopeMeasureType.POS_WIDTH, Defines.eScopeMeasureType.NEG_WIDTH);
            this.TestScope_PBL2(3, Defines.eScopeMeasureType.RISE_TIME);
            this.TestScope_PBL2(4, Defines.eScopeMeasureType.FALL_TIME);
            this.TestScope_PBL2(5, Defines.eScopeMeasureType.MEAN);

            // Transmitter-only testing stops after the scope checks.
            if (!this.do_transmitter_testing_only)
            {
                bool is_new = false;
                // Each digital output is switched on alone while both inputs are read, then off
                // again before the next output.
                for (int i = 0; i < cProbitDeviceDataPBL2.NUM_DIG_OUT; i++)
                {
                    this.SetDigitalOut(true, i);
                    this.calibration_log += "\r\nDigital out " + i + " on: digital in 0 = " + this.GetDigitalIn(0, ref is_new, true) + ", digital in 1 = " + this.GetDigitalIn(1, ref is_new, true);
                    this.SetDigitalOut(false, i);
                }

                // The supply is set to TEST_DUT_SUPPLY_VOLTAGE with a current limit of
                // TEST_DUT_SUPPLY_CURRENT.
                this.SetupPowerSupply("Please connect the power supply to the DUT power supply input.", null, 0, true, TEST_DUT_SUPPLY_VOLTAGE, TEST_DUT_SUPPLY_CURRENT);
                bool mains_power = false;
                // The monitor is read once with the DUT supply connected and once with it
                // disconnected, and both states go into the log.
                this.SetDUTPowerSupplyConnect(true);
                bool dut_power = this.GetCurrentDUTPowerMonitor(ref mains_power, true);
                this.calibration_log += "\r\nDUT power connected: mains power = " + mains_power + ", DUT power = " + dut_power;
                this.SetDUTPowerSupplyConnect(false);
                dut_power = this.GetCurrentDUTPowerMonitor(ref mains_power, true);
                this.calibration_log += "\r\nDUT power disconnected: mains power = " + mains_power + ", DUT power = " + dut_power;

                // The measure port is read with the bridge forced and then released, so the
                // forcing is not left on.
                this.SetCurrentMeasurePortForceBridge(true);
                this.calibration_log += "\r\nMeasure port used (bridge forced) = " + this.GetCurrentMeasurePortUsed(true);
                this.SetCurrentMeasurePortForceBridge(false);
                this.calibration_log += "\r\nMeasure port used = " + this.GetCurrentMeasurePortUsed(true);

                // value is shared by the light and resistance measurements; each result is logged
                // before the next one overwrites it.
                double value = 0;
                this.SetupLightMeasure("Please place the light meter sensor at the DUT.", null);
                this.calibration_log += "\r\nLight = " + (this.MeasureLight(null, ref value) ? value + "lx" : "n.a.");
                this.SetupVoltageMeasureOhm("Please connect voltage measurement probes from voltage meter to DUT BUS.", null);
                this.calibration_log += "\r\nResistance = " + (this.MeasureResistance(null, ref value) ? value + "Ohm" : "n.a.");
            }
            this.calibration_log += "\r\n";
        }
    }
}
