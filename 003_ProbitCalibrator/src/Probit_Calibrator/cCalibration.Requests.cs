/*
 * Runs the hardware side of a calibration. It sets up a power supply and reads current, voltage,
 * resistance, light and scope values, either from instruments or by asking the operator. It also
 * sends requests to the connected device through m_probit_api. Each automated instrument read
 * resets a wait handle, issues the request, waits up to DEFAULT_MEASURE_TIMEOUT and then takes the
 * stored answer field. Device requests share CURRENT_FRAME_ID and m_wait_for_probit_answer:
 * SetupWait must run before the request, and WaitForEnd then waits and restores the default frame
 * ID. The getters choose one of four device data objects by the CurrentConnectedIs flags and
 * return what that object holds after the wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MeasurementAPI;
using Defines = MeasurementAPI.Global.Defines;
using Probit = ProbitConstants.Probit;

namespace Probit_Calibrator
{
    internal partial class cCalibration
    {
        /// <summary>
        /// Shows pre_instruction, then either programs the supply itself or asks the operator to,
        /// and shows post_instruction last. In automated mode, setup_mode 0 and 1 send the same
        /// steps. Any other setup_mode does nothing between the two instructions. A null argument
        /// skips its step, so passing null voltage and current with a non-null enable only switches
        /// the output.
        /// </summary>
        private void SetupPowerSupply(string pre_instruction, string post_instruction, int setup_mode, bool? enable, double? voltage, double? current)
        {
            ShowInstruction(pre_instruction);

            // In automated mode a null m_power_supply_api makes this part do nothing, with no
            // prompt and no error, so the caller cannot tell that the supply was left unchanged.
            if (AutomatedPowerSupplySetup)
            {
                switch (setup_mode)
                {
                    // constant voltage
                    case 0:
                        if (m_power_supply_api != null)
                        {
                            if (voltage != null)
                            {
                                // Commands go out in a fixed order: voltage, then current, then
                                // the output state. Each one is followed by a
                                // DEFAULT_SETUP_WAIT_TIME pause, so the output is switched only
                                // after both limits have been sent and have had that pause.
                                m_power_supply_api.ConfigureVoltage((double)(voltage), 0);
                                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                            }
                            if (current != null)
                            {
                                m_power_supply_api.ConfigureCurrent((double)(current), 0);
                                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                            }
                            if (enable != null)
                            {
                                m_power_supply_api.SetOutput((bool)enable, 0);
                                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                            }
                        }
                        break;
                    // constant current
                    case 1:
                        if (m_power_supply_api != null)
                        {
                            if (voltage != null)
                            {
                                // Same sequence as the constant voltage case: the code does not
                                // send a mode command, so the two cases differ only in which
                                // comment labels them.
                                m_power_supply_api.ConfigureVoltage((double)(voltage), 0);
                                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                            }
                            if (current != null)
                            {
                                m_power_supply_api.ConfigureCurrent((double)(current), 0);
                                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                            }
                            if (enable != null)
                            {
                                m_power_supply_api.SetOutput((bool)enable, 0);
                                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (setup_mode)
                {
                    // constant voltage
                    case 0:
                        // A null voltage or current is concatenated as an empty string, so the
                        // prompt would read "voltage to V". The manual prompts never mention
                        // enable, so the output state is left to post_instruction or the operator.
                        ShowInstruction("Set power supply to 'constant voltage', voltage to " + voltage + "V and max. current to " + current + "A. Press then OK.");
                        break;
                    // constant current
                    case 1:
                        ShowInstruction("Set power supply to 'constant current', current to " + current + "A and max. voltage to " + voltage + "V. Press then OK.");
                        break;
                }
            }
            ShowInstruction(post_instruction);
        }

        /// <summary>
        /// Returns true only when a value was obtained. In automated mode, value is written only
        /// when the answer arrived in time and was not null, so on failure it keeps the value the
        /// caller passed in.
        /// </summary>
        private bool MeasureCurrent(string pre_instruction, ref double value)
        {
            bool ok = false;

            ShowInstruction(pre_instruction);

            if (AutomatedCurrentMeasure)
            {
                // Reset before the request is sent, so a signal left over from an earlier answer
                // cannot end this wait at once and hand back a stale reading.
                m_wait_for_current_measure_answer.Reset();

                m_current_api.MeasureValue(0);

                // A false result here means the handle was not signalled within
                // DEFAULT_MEASURE_TIMEOUT milliseconds, and value stays untouched.
                ok = m_wait_for_current_measure_answer.WaitOne(DEFAULT_MEASURE_TIMEOUT);

                if (ok)
                {
                    // A signalled wait with a null stored answer is also treated as a failed
                    // measurement.
                    if (m_current_measure_answer != null)
                        value = (double)m_current_measure_answer;
                    else
                        ok = false;
                }
            }
            else
            {
                // The manual path returns whatever ShowInput reports, with the operator's number
                // written into value.
                ok = ShowInput("Enter measured current value in [A].", ref value);
            }

            return ok;
        }
        /// <summary>
        /// Reads a voltage with the same reset, request and wait handshake as MeasureCurrent, using
        /// the voltage instrument, its wait handle and its answer field.
        /// </summary>
        private bool MeasureVoltage(string pre_instruction, ref double value)
        {
            bool ok = false;

            ShowInstruction(pre_instruction);

            if (AutomatedVoltageMeasure)
            {
                m_wait_for_voltage_measure_answer.Reset();

                m_voltage_api.MeasureValue(0);

                ok = m_wait_for_voltage_measure_answer.WaitOne(DEFAULT_MEASURE_TIMEOUT);

                if (ok)
                {
                    if (m_voltage_measure_answer != null)
                        value = (double)m_voltage_measure_answer;
                    else
                        ok = false;
                }
            }
            else
            {
                ok = ShowInput("Enter measured voltage value in [V].", ref value);
            }

            return ok;
        }
        /// <summary>
        /// The automated path uses the voltage instrument's handle, request and answer field,
        /// exactly as MeasureVoltage does. Only the manual prompt asks for a value in Ohm.
        /// </summary>
        private bool MeasureResistance(string pre_instruction, ref double value)
        {
            bool ok = false;

            ShowInstruction(pre_instruction);

            if (AutomatedVoltageMeasure)
            {
                m_wait_for_voltage_measure_answer.Reset();

                m_voltage_api.MeasureValue(0);

                ok = m_wait_for_voltage_measure_answer.WaitOne(DEFAULT_MEASURE_TIMEOUT);

                if (ok)
                {
                    if (m_voltage_measure_answer != null)
                        value = (double)m_voltage_measure_answer;
                    else
                        ok = false;
                }
            }
            else
            {
                ok = ShowInput("Enter measured resistance value in [Ohm].", ref value);
            }

            return ok;
        }
        /// <summary>
        /// Reads a light value with the same handshake as MeasureCurrent through the light
        /// instrument. The manual prompt asks for the value in lux.
        /// </summary>
        private bool MeasureLight(string pre_instruction, ref double value)
        {
            bool ok = false;

            ShowInstruction(pre_instruction);

            if (AutomatedLightMeasure)
            {
                m_wait_for_light_measure_answer.Reset();

                m_light_api.MeasureValue(0);

                ok = m_wait_for_light_measure_answer.WaitOne(DEFAULT_MEASURE_TIMEOUT);

                if (ok)
                {
                    if (m_light_measure_answer != null)
                        value = (double)m_light_measure_answer;
                    else
                        ok = false;
                }
            }
            else
            {
                ok = ShowInput("Enter measured light value in [lx].", ref value);
            }

            return ok;
        }
        /// <summary>
        /// Passes type and channel unchanged to the scope instrument in automated mode. In manual
        /// mode they are only used to word the operator prompt.
        /// </summary>
        private bool MeasureScope(string pre_instruction, Defines.eScopeMeasureType type, int channel, ref double value)
        {
            bool ok = false;

            ShowInstruction(pre_instruction);

            if (AutomatedScopeMeasure)
            {
                m_wait_for_scope_measure_answer.Reset();

                m_scope_api.MeasureValue(type, channel);

                ok = m_wait_for_scope_measure_answer.WaitOne(DEFAULT_MEASURE_TIMEOUT);

                if (ok)
                {
                    if (m_scope_measure_answer != null)
                        value = (double)m_scope_measure_answer;
                    else
                        ok = false;
                }
            }
            else
            {
                // Builds the prompt label and unit from type. Any type not listed gets an empty
                // label and unit "s". For example, MEAN on channel 2 produces the prompt "Enter
                // measured scope value of 'mean voltage' in [V] of channel 2."
                string type_string = "";
                string unit_type_string = "s";

                switch (type)
                {
                    case Defines.eScopeMeasureType.POS_WIDTH:
                        type_string = "positive pulse width";
                        unit_type_string = "s";
                        break;
                    case Defines.eScopeMeasureType.NEG_WIDTH:
                        type_string = "negative pulse width";
                        unit_type_string = "s";
                        break;
                    case Defines.eScopeMeasureType.RISE_TIME:
                        type_string = "rise time";
                        unit_type_string = "s";
                        break;
                    case Defines.eScopeMeasureType.FALL_TIME:
                        type_string = "fall time";
                        unit_type_string = "s";
                        break;
                    case Defines.eScopeMeasureType.MEAN:
                        type_string = "mean voltage";
                        unit_type_string = "V";
                        break;
                    case Defines.eScopeMeasureType.FREQUENCY:
                        type_string = "frequncy";
                        unit_type_string = "Hz";
                        break;
                    default:
                        type_string = "";
                        unit_type_string = "s";
                        break;
                }
                ok = ShowInput("Enter measured scope value of '" + type_string + "' in [" + unit_type_string + "] of channel " + channel + ".", ref value);
            }

            return ok;
        }

        /// <summary>
        /// Sends a long train of equal low and high pulses to the device and collects the timing
        /// records that come back into m_wait_for_timing_data_list. It then discards three records
        /// at each end and averages the remaining high and low durations. Returns false when too
        /// few records arrive or when either side has none. The averages and counts are still
        /// written in that case.
        /// </summary>
        private bool MeasureSymmetry(UInt16 pulse_width, UInt16 slope_time, ref double high_avg, ref double low_avg, ref int num_highs, ref int num_lows)
        {
            bool ok = true;
            List<Probit.Defines.cTimingData> timing_values;
            UInt16 on_time;

            // The shared list is locked while collection is re-armed. The flag is cleared first,
            // the list emptied and the ID set to 1, and the flag is turned on again last.
            lock (m_wait_for_timing_data_list)
            {
                m_wait_for_timing_data = false;
                m_wait_for_timing_data_list.Clear();
                m_wait_for_timing_data_id = 1;
                m_wait_for_timing_data = true;
            }

            timing_values = new List<Probit.Defines.cTimingData>();
            // The subtraction is done in int and cast to UInt16. Example: pulse_width 100 and
            // slope_time 20 give on_time 80. If slope_time is larger than pulse_width, the cast
            // wraps in an unchecked context, so 10 - 20 becomes 65526.
            on_time = (UInt16)(pulse_width - slope_time);

            timing_values.Clear();
            for (int i = 0; i < 1; i++)
            {
                // One group is low slope, low on, high slope, high on. With the example values
                // this is 20 + 80 low followed by 20 + 80 high, so each level lasts pulse_width.
                timing_values.Add(new Probit.Defines.cTimingData(slope_time, false));
                timing_values.Add(new Probit.Defines.cTimingData(on_time, false));
                timing_values.Add(new Probit.Defines.cTimingData(slope_time, true));
                timing_values.Add(new Probit.Defines.cTimingData(on_time, true));
            }

            Probit.Defines.cSessionControl session_control = new Probit.Defines.cSessionControl(m_wait_for_timing_data_id, 0);
            // With false, SetupWait changes nothing, and WaitForEnd only restores CURRENT_FRAME_ID
            // and returns true. The buffers are therefore sent back to back without waiting for an
            // answer. Only this first buffer passes true as the first argument.
            SetupWait(false);
            m_probit_api.BuildSessionBufferTiming(true, session_control, timing_values.ToArray());
            WaitForEnd(false);

            // Ten batches of two periods each follow. Counting the opening and closing groups, 4 +
            // 10 × 8 + 4 = 88 timing entries are sent in total.
            for (int i = 0; i < 10; i++)
            {
                timing_values.Clear();
                for (int j = 0; j < 1; j++)
                {
                    timing_values.Add(new Probit.Defines.cTimingData(slope_time, false));
                    timing_values.Add(new Probit.Defines.cTimingData(on_time, false));
                    timing_values.Add(new Probit.Defines.cTimingData(slope_time, true));
                    timing_values.Add(new Probit.Defines.cTimingData(on_time, true));

                    timing_values.Add(new Probit.Defines.cTimingData(slope_time, false));
                    timing_values.Add(new Probit.Defines.cTimingData(on_time, false));
                    timing_values.Add(new Probit.Defines.cTimingData(slope_time, true));
                    timing_values.Add(new Probit.Defines.cTimingData(on_time, true));
                }
                session_control = new Probit.Defines.cSessionControl(m_wait_for_timing_data_id, 0);
                SetupWait(false);
                m_probit_api.BuildSessionBufferTiming(false, session_control, timing_values.ToArray());
                WaitForEnd(false);
            }

            timing_values.Clear();
            for (int i = 0; i < 1; i++)
            {
                timing_values.Add(new Probit.Defines.cTimingData(slope_time, false));
                timing_values.Add(new Probit.Defines.cTimingData(on_time, false));
                timing_values.Add(new Probit.Defines.cTimingData(slope_time, true));
                timing_values.Add(new Probit.Defines.cTimingData(on_time, true));
            }
            // Only the closing buffer carries loop and idle settings: one loop, 1 before the first
            // loop, and 30000 before and after the other loops and after the last one.
            session_control = new Probit.Defines.cSessionControl(m_wait_for_timing_data_id, 0);
            session_control.m_session_loops = 1;
            session_control.m_minimum_idle_time_before_first_session_loop = 1;
            session_control.m_minimum_idle_time_before_other_session_loops = 30000;
            session_control.m_minimum_idle_time_after_other_session_loops = 30000;
            session_control.m_minimum_idle_time_after_last_session_loop = 30000;
            SetupWait(false);
            m_probit_api.BuildSessionBufferTiming(false, session_control, timing_values.ToArray());
            WaitForEnd(false);

            // Collection stays on for a fixed 1000 ms after the last buffer is sent and is then
            // switched off under the lock. Records handled after that are not expected in the
            // list.
            Thread.Sleep(1000);

            lock (m_wait_for_timing_data_list)
            {
                m_wait_for_timing_data = false;
            }

            // fewer records than the two ramps: nothing to measure
            if (m_wait_for_timing_data_list.Count < 6)
                return false;

            // remove end ramp
            m_wait_for_timing_data_list.RemoveRange(m_wait_for_timing_data_list.Count - 3, 3);
            // remove ini ramp
            m_wait_for_timing_data_list.RemoveRange(0, 3);

            // The durations left after trimming are split by m_high. With exactly 6 records, both
            // trims empty the list, so both sides end up empty and ok becomes false.
            List<double> high_data = new List<double>();
            List<double> low_data = new List<double>();

            foreach (Probit.Defines.cTimingData timing_data in m_wait_for_timing_data_list)
            {
                // Null entries are skipped, and they are not counted in num_highs or num_lows.
                if (timing_data != null)
                {
                    if (timing_data.m_high)
                        high_data.Add(timing_data.m_duration);
                    else
                        low_data.Add(timing_data.m_duration);
                }
            }

            // The sum is turned into a mean in place. Example: highs of 80, 80 and 82 give 242 / 3
            // ≈ 80.67. With no high records, ok becomes false and high_avg is reported as 0.
            double high_sum = 0;
            foreach (double high in high_data)
                high_sum += high;
            if (high_data.Count > 0)
            {
                high_sum /= high_data.Count;
            }
            else
                ok = false;

            double low_sum = 0;
            foreach (double low in low_data)
                low_sum += low;
            if (low_data.Count > 0)
            {
                low_sum /= low_data.Count;
            }
            else
                ok = false;

            // The outputs are written even when ok is false, so a caller that ignores the result
            // sees averages of 0 together with a count of 0.
            high_avg = high_sum;
            low_avg = low_sum;
            num_highs = high_data.Count;
            num_lows = low_data.Count;

            return ok;
        }
        /// <summary>
        /// Shorthand for SetupWait with io_data_wait_mode false, which selects
        /// DEFAULT_PROBIT_ANSWER_ID_WAIT.
        /// </summary>
        private void SetupWait(bool wait_for_end)
        {
            SetupWait(wait_for_end, false);
        }
        /// <summary>
        /// Does nothing unless wait_for_end is true. Otherwise it chooses the wait frame ID and
        /// resets m_wait_for_probit_answer. It must run before the request goes out, because a
        /// reset after sending could erase a signal for an answer that had already arrived.
        /// </summary>
        private void SetupWait(bool wait_for_end, bool io_data_wait_mode)
        {
            if (wait_for_end)
            {
                if (io_data_wait_mode)
                    CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID_WAIT_IO_DATA;
                else
                    CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID_WAIT;

                m_wait_for_probit_answer.Reset();
            }
        }
        /// <summary>
        /// Shorthand for WaitForEnd with a null timeout, which falls back to
        /// DEFAULT_PROBIT_TIMEOUT.
        /// </summary>
        private bool WaitForEnd(bool wait_for_end)
        {
            return WaitForEnd(wait_for_end, null);
        }
        /// <summary>
        /// Returns whether m_wait_for_probit_answer was signalled in time. With wait_for_end false
        /// it returns true without waiting. Both paths put CURRENT_FRAME_ID back to
        /// DEFAULT_PROBIT_ANSWER_ID, so the next request starts from the default ID unless
        /// SetupWait runs again.
        /// </summary>
        private bool WaitForEnd(bool wait_for_end, int? overwrite_timeout)
        {
            if (wait_for_end)
            {
                // The timeout is in milliseconds, as WaitOne takes it. For example,
                // WaitForEnd(true, 10000) waits up to ten seconds.
                if (overwrite_timeout == null)
                    overwrite_timeout = DEFAULT_PROBIT_TIMEOUT;

                bool ok = m_wait_for_probit_answer.WaitOne((int)overwrite_timeout);
                CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
                return ok;
            }
            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            return true;
        }
        /// <summary>
        /// Resets the device and waits for its answer. Returns false only when no API is present or
        /// the wait times out. The cached information and all four device data objects are cleared,
        /// and the GUI is refreshed, whatever the result.
        /// </summary>
        public bool Reset()
        {
            if (m_probit_api == null)
                return false;

            // The default ID is set first, but SetupWait(true) replaces it with
            // DEFAULT_PROBIT_ANSWER_ID_WAIT. That wait ID is the value SetFrameID hands to the API
            // before the reset request is sent.
            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            SetupWait(true);
            m_probit_api.SetFrameID(CURRENT_FRAME_ID);
            m_probit_api.ResetDevice();
            bool ok = WaitForEnd(true);
            // The caches are cleared even after a timeout, so stale values from before the reset
            // are not shown.
            m_probit_information_data.Reset();
            m_probit_device_data.Reset();
            m_probit_device_data_pbl2.Reset();
            m_probit_device_data_pbd.Reset();
            m_probit_device_data_pbs.Reset();

            UpdateGUICallback();
            return ok;
        }
        /// <summary>
        /// Same sequence as Reset, but it waits up to DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT for the
        /// reboot answer before clearing the caches.
        /// </summary>
        public bool Reboot()
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            SetupWait(true);
            m_probit_api.SetFrameID(CURRENT_FRAME_ID);
            m_probit_api.RebootDevice();
            bool ok = WaitForEnd(true, DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT);
            m_probit_information_data.Reset();
            m_probit_device_data.Reset();
            m_probit_device_data_pbl2.Reset();
            m_probit_device_data_pbd.Reset();
            m_probit_device_data_pbs.Reset();

            UpdateGUICallback();
            return ok;
        }
        /// <summary>
        /// Switches the calibration output mode with the same frame ID and wait sequence as Reset.
        /// It leaves the cached device data untouched and then refreshes the GUI.
        /// </summary>
        public bool EnableCalibrationMode(bool enable)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            SetupWait(true);
            m_probit_api.SetFrameID(CURRENT_FRAME_ID);
            m_probit_api.SetCalibrationOutputMode(enable);
            bool ok = WaitForEnd(true);

            UpdateGUICallback();
            return ok;
        }
        /// <summary>
        /// ok starts as true, so the result is simply whether the device answered within
        /// DEFAULT_PROBIT_TIMEOUT.
        /// </summary>
        public bool SetupIOExtensionPort(bool enable)
        {
            bool ok = true;

            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            // Cleared before the request, so IO extension bytes collected afterwards belong to
            // this setup and not to an earlier exchange.
            last_received_io_extension_data.Clear();
            SetupWait(true);
            m_probit_api.SetFrameID(CURRENT_FRAME_ID);
            
            // enable chooses ACTIVE mode and false chooses SIMPLE mode. Both modes use 460800
            // baud.
            if (enable)
                m_probit_api.SetupIOExtensionData(Probit.Defines.cIOExtensionDataEnums.eMode.ACTIVE, Probit.Defines.cIOExtensionDataEnums.eBaudrate.BAUD_460800);
            else
                m_probit_api.SetupIOExtensionData(Probit.Defines.cIOExtensionDataEnums.eMode.SIMPLE, Probit.Defines.cIOExtensionDataEnums.eBaudrate.BAUD_460800);

            ok &= WaitForEnd(true);

            return ok;
        }
        /// <summary>
        /// Checks a two-way path. First, bytes go from the IO extension out to RS232 and must come
        /// back unchanged in last_received_rs232_data. Then bytes are sent through the RS232
        /// adapter and must arrive in last_received_io_extension_data. The result is true only if
        /// both checks and the device wait succeed.
        /// </summary>
        public bool TransmitIOExtensionData(byte[] transmit_data_from_io_extension_to_rs232, byte wait_for_number_of_received_bytes, byte[] transmit_data_from_rs232_to_io_extension, ref List<byte> io_extension_answer)
        {
            bool ok = true;

            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            last_received_rs232_data.Clear();
            last_received_io_extension_data.Clear();
            // The second argument selects DEFAULT_PROBIT_ANSWER_ID_WAIT_IO_DATA as the frame ID
            // for this exchange.
            SetupWait(true,true);
            m_probit_api.SetFrameID(CURRENT_FRAME_ID);
            // wait_for_number_of_received_bytes is a byte, so at most 255 bytes can be requested
            // for the return leg.
            m_probit_api.TransmitIOExtensionData(wait_for_number_of_received_bytes, 5000, transmit_data_from_io_extension_to_rs232);

            // The first leg is not tied to a wait handle. The RS232 side is read after a fixed
            // 1000 ms pause, so bytes arriving later are not counted.
            Thread.Sleep(1000);

            byte[] readable_rs232_data = last_received_rs232_data.ToArray();
            // The first leg must match in length and in every byte. A mismatch sets ok to false,
            // but the second leg is still carried out.
            if (transmit_data_from_io_extension_to_rs232.Length == readable_rs232_data.Length)
            {
                for (int i = 0; i < readable_rs232_data.Length; i++)
                    ok &= (readable_rs232_data[i] == transmit_data_from_io_extension_to_rs232[i]);
            }
            else
                ok = false;

            // Sent regardless of the first check, so the device is always given data for the byte
            // count it was told to wait for.
            m_rs232_adapter_api.SendRS232Data(transmit_data_from_rs232_to_io_extension);

            // Waits up to 10000 ms for the device to report the return leg.
            ok &= WaitForEnd(true, 10000);

            byte[] readable_io_extension_data = last_received_io_extension_data.ToArray();
            io_extension_answer.Clear();
            // The answer list is cleared in every case and filled only if the echo check and the
            // wait both passed. It is filled before the comparison below, so it can hold data
            // while the method still returns false.
            if (ok)
                io_extension_answer.AddRange(readable_io_extension_data);

            // Sets how many bytes are expected back. Example: sending 5 bytes with a wait count of
            // 3 expects exactly 3 bytes, equal to the first 3 sent. Sending 2 bytes with a wait
            // count of 3 expects exactly those 2 bytes.
            if (transmit_data_from_rs232_to_io_extension.Length >= wait_for_number_of_received_bytes)
            {
                if (readable_io_extension_data.Length == wait_for_number_of_received_bytes)
                {
                    for (int i = 0; i < readable_io_extension_data.Length; i++)
                        ok &= (readable_io_extension_data[i] == transmit_data_from_rs232_to_io_extension[i]);
                }
                else
                    ok = false;
            }
            else
            {
                if (readable_io_extension_data.Length == transmit_data_from_rs232_to_io_extension.Length)
                {
                    for (int i = 0; i < readable_io_extension_data.Length; i++)
                        ok &= (readable_io_extension_data[i] == transmit_data_from_rs232_to_io_extension[i]);
                }
                else
                    ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Refreshes the general information and the EXTERN_DATA, STATE and VALUE categories of
        /// whichever device type is connected. The flags are tested in the order PBL, PBL2, PBD,
        /// PBS. Returns false when no API is present or no flag is set.
        /// </summary>
        public bool RequestInformation(bool wait_for_end)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;
            // Called before the type check, so the information request is issued even when no
            // device flag matches and the method returns false.
            m_probit_information_data.ReadInformation();

            if (CurrentConnectedIsPBL)
            {
                m_probit_device_data.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.EXTERN_DATA);
                m_probit_device_data.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.STATE);
                // The wait is armed only just before the VALUE read, after the other two reads
                // were issued. Only that last step is awaited, and with wait_for_end false the
                // method returns true at once.
                SetupWait(wait_for_end);
                m_probit_device_data.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE);
                // Uses DEFAULT_PROBIT_LONG_TIMEOUT instead of the default timeout.
                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_LONG_TIMEOUT);
            }
            else if (CurrentConnectedIsPBL2)
            {
                m_probit_device_data_pbl2.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.EXTERN_DATA);
                m_probit_device_data_pbl2.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.STATE);
                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE);
                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_LONG_TIMEOUT);
            }
            else if (CurrentConnectedIsPBD)
            {
                m_probit_device_data_pbd.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.EXTERN_DATA);
                m_probit_device_data_pbd.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.STATE);
                SetupWait(wait_for_end);
                m_probit_device_data_pbd.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE);
                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_LONG_TIMEOUT);
            }
            else if (CurrentConnectedIsPBS)
            {
                m_probit_device_data_pbs.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.EXTERN_DATA);
                m_probit_device_data_pbs.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.STATE);
                SetupWait(wait_for_end);
                m_probit_device_data_pbs.Read(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE);
                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_LONG_TIMEOUT);
            }
            return false;
        }

        /// <summary>
        /// The result is the cached input state, not the outcome of the wait. After a timeout it
        /// returns whatever the cache held before. An out-of-range index, or a PBD or PBS device,
        /// returns false without writing is_new.
        /// </summary>
        public bool GetDigitalIn(int index, ref bool is_new, bool wait_for_end)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL)
            {
                // Rejects negative indexes and those at or above NUM_DIG_IN before anything is
                // sent, which also keeps the array reads below in range.
                if (index < 0 || index >= cProbitDeviceDataPBL.NUM_DIG_IN)
                    return false;

                SetupWait(wait_for_end);
                // The value index is sent as index | 256. Example: index 3 becomes 259.
                m_probit_device_data.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.DIGITAL_IN, (UInt16)(index | 256));
                WaitForEnd(wait_for_end);

                is_new = m_probit_device_data.digital_in_is_new[index];
                return m_probit_device_data.digital_in[index];
            }
            else if (CurrentConnectedIsPBL2)
            {
                if (index < 0 || index >= cProbitDeviceDataPBL2.NUM_DIG_IN)
                    return false;

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.DIGITAL_IN, (UInt16)(index | 256));
                WaitForEnd(wait_for_end);

                is_new = m_probit_device_data_pbl2.digital_in_is_new[index];
                return m_probit_device_data_pbl2.digital_in[index];
            }

            return false;
        }
        /// <summary>
        /// Returns 0 when no API is present, the index is rejected or the device type is not
        /// matched. These cases cannot be told apart from a real reading of 0.
        /// </summary>
        public UInt16 GetAnalogIn(int index, ref bool is_new, bool wait_for_end)
        {
            if (m_probit_api == null)
                return 0;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL)
            {
                if (index < 0 || index >= cProbitDeviceDataPBL.NUM_ANA_IN)
                    return 0;

                SetupWait(wait_for_end);
                m_probit_device_data.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.ANALOG_IN, (UInt16)(index | 256));
                WaitForEnd(wait_for_end);

                is_new = m_probit_device_data.analog_in_is_new[index];
                return m_probit_device_data.analog_in[index];
            }
            else if (CurrentConnectedIsPBL2)
            {
                // PBL2 accepts indexes below NUM_ANA_IN, plus ANA_IN_DALI_BUS_INDEX even when it
                // lies outside that range.
                if (index < 0 || index >= cProbitDeviceDataPBL2.NUM_ANA_IN)
                {
                    if (index != cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX)
                        return 0;
                }

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.ANALOG_IN, (UInt16)(index | 256));
                WaitForEnd(wait_for_end);

                // After the wait, the same index decides where the value comes from: the analog_in
                // array or the separate DALI bus fields.
                if (index < cProbitDeviceDataPBL2.NUM_ANA_IN)
                {
                    is_new = m_probit_device_data_pbl2.analog_in_is_new[index];
                    return m_probit_device_data_pbl2.analog_in[index];
                }
                else if (index == cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX)
                {
                    is_new = m_probit_device_data_pbl2.analog_in_dali_bus_is_new;
                    return m_probit_device_data_pbl2.analog_in_dali_bus;
                }
            }
            else if (CurrentConnectedIsPBD)
            {
                // PBD accepts only the DALI bus index and reads its DALI fields. Every other index
                // returns 0 with is_new unchanged.
                if (index != cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX)
                    return 0;


                SetupWait(wait_for_end);
                m_probit_device_data_pbd.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.ANALOG_IN, (UInt16)(index | 256));
                WaitForEnd(wait_for_end);

                is_new = m_probit_device_data_pbd.analog_in_dali_bus_is_new;
                return m_probit_device_data_pbd.analog_in_dali_bus;

            }
            else if (CurrentConnectedIsPBS)
            {
                // PBS checks the index against cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX and
                // reads the DALI fields of the PBS data object.
                if (index != cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX)
                    return 0;

                SetupWait(wait_for_end);
                m_probit_device_data_pbs.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.ANALOG_IN, (UInt16)(index | 256));
                WaitForEnd(wait_for_end);

                is_new = m_probit_device_data_pbs.analog_in_dali_bus_is_new;
                return m_probit_device_data_pbs.analog_in_dali_bus;
            }

            return 0;
        }

        /// <summary>
        /// Reads one high-speed analog sample as a byte for PBL or PBL2. Unlike the digital and
        /// analog inputs, the index is sent unchanged, not OR'd with 256.
        /// </summary>
        public byte GetScopeData(int index, bool wait_for_end)
        {
            if (m_probit_api == null)
                return 0;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL)
            {
                // Indexes outside the scope buffer are accepted only when they equal
                // SCOPE_CURRENT_VALUE_INDEX, which reads the live value instead of a buffer entry.
                if (index < 0 || index >= cProbitDeviceDataPBL.NUM_SCOPE_DATA)
                {
                    if (index != cProbitDeviceDataPBL.SCOPE_CURRENT_VALUE_INDEX)
                        return 0;
                }

                SetupWait(wait_for_end);
                m_probit_device_data.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.ANALOG_IN_HIGH_SPEED, (UInt16)index);
                WaitForEnd(wait_for_end);

                if (index == cProbitDeviceDataPBL.SCOPE_CURRENT_VALUE_INDEX)
                    return m_probit_device_data.scope_current_value;
                else
                    return m_probit_device_data.scope_data[index];
            }
            else if (CurrentConnectedIsPBL2)
            {
                if (index < 0 || index >= cProbitDeviceDataPBL2.NUM_SCOPE_DATA)
                {
                    if (index != cProbitDeviceDataPBL2.SCOPE_CURRENT_VALUE_INDEX)
                        return 0;
                }

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.ANALOG_IN_HIGH_SPEED, (UInt16)index);
                WaitForEnd(wait_for_end);

                if (index == cProbitDeviceDataPBL2.SCOPE_CURRENT_VALUE_INDEX)
                    return m_probit_device_data_pbl2.scope_current_value;
                else
                    return m_probit_device_data_pbl2.scope_data[index];
            }

            return 0;
        }

        /// <summary>
        /// Requests the receiver level for any of the four device types and returns the cached
        /// flag. As with the other getters, the wait result is not part of the return value.
        /// </summary>
        public bool GetCurrentReceiverLevel(bool wait_for_end)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL)
            {

                SetupWait(wait_for_end);
                m_probit_device_data.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.RECEIVER_LEVEL);
                WaitForEnd(wait_for_end);

                return m_probit_device_data.current_receiver_level;
            }
            else if (CurrentConnectedIsPBL2)
            {

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.RECEIVER_LEVEL);
                WaitForEnd(wait_for_end);

                return m_probit_device_data_pbl2.current_receiver_level;
            }
            else if (CurrentConnectedIsPBD)
            {

                SetupWait(wait_for_end);
                m_probit_device_data_pbd.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.RECEIVER_LEVEL);
                WaitForEnd(wait_for_end);

                return m_probit_device_data_pbd.current_receiver_level;
            }
            else if (CurrentConnectedIsPBS)
            {

                SetupWait(wait_for_end);
                m_probit_device_data_pbs.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.RECEIVER_LEVEL);
                WaitForEnd(wait_for_end);

                return m_probit_device_data_pbs.current_receiver_level;
            }

            return false;
        }

        /// <summary>
        /// Only PBL2 is asked for the measure port state. Every other type returns false with no
        /// request sent.
        /// </summary>
        public bool GetCurrentMeasurePortUsed(bool wait_for_end)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL2)
            {

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.MEASURE_PORT_USED);
                WaitForEnd(wait_for_end);

                return m_probit_device_data_pbl2.current_measure_port_used;
            }

            return false;
        }
        /// <summary>
        /// PBL2 only. The mains state is written through mains_power_monitor and the DUT mains
        /// state is returned. For other types the ref argument is left unchanged.
        /// </summary>
        public bool GetCurrentDUTPowerMonitor(ref bool mains_power_monitor, bool wait_for_end)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL2)
            {

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.POWER_MONITOR);
                WaitForEnd(wait_for_end);

                mains_power_monitor = m_probit_device_data_pbl2.current_mains_power;
                return m_probit_device_data_pbl2.current_dut_mains_power;
            }

            return false;
        }
        /// <summary>
        /// PBL2 only. Every other type returns 0, the same value as a reading of 0.
        /// </summary>
        public double GetCurrentTemperature(bool wait_for_end)
        {
            if (m_probit_api == null)
                return 0;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL2)
            {

                SetupWait(wait_for_end);
                m_probit_device_data_pbl2.GetDeviceDataValue(Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.VALUE, (UInt16)Probit.Defines.cDeviceDataEnums.eDeviceDataValueTypesPBL.TEMPERATURE);
                WaitForEnd(wait_for_end);

                return m_probit_device_data_pbl2.current_temperature;
            }

            return 0;
        }
        /// <summary>
        /// Always waits for the answer. The result is whether it arrived within
        /// DEFAULT_PROBIT_TIMEOUT, and for any type other than PBL2 it is false with nothing sent.
        /// </summary>
        private bool SetCurrentMeasurePortForceBridge(bool force_bridge)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);
                m_probit_device_data_pbl2.CurrentMeasurePortForceBridge = force_bridge;
                return WaitForEnd(true);
            }

            return false;
        }
        /// <summary>
        /// Sets the DALI terminal DUT connection on PBL or PBL2 and waits for the answer. Other
        /// device types return false without a request.
        /// </summary>
        private bool SetDALITerminalDUTConnect(bool dali_terminal_dut_connect)
        {
            if (m_probit_api == null)
                return false;

            CURRENT_FRAME_ID = DEFAULT_PROBIT_ANSWER_ID;

            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);
                m_probit_device_data.DALITerminalDUTConnect = dali_terminal_dut_connect;
                return WaitForEnd(true);
            }
            else if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);
                m_probit_device_data_pbl2.DALITerminalDUTConnect = dali_terminal_dut_connect;
                return WaitForEnd(true);
            }

            return false;
        }
    }
}
