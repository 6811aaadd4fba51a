/*
 * Holds the device connection and the instrument connections for a calibration run, and turns
 * their asynchronous answers into stored results. Init stores every API handle and subscribes the
 * callbacks, so it has to run before any answer can be processed. When a callback runs, it parses
 * the frame, writes the value or appends bytes to a shared field, and then sets the matching wait
 * handle. A thread blocked on that handle can therefore read the fresh value. The Automated*
 * properties decide whether an instrument is driven by commands or by user dialogs, and the Setup*
 * routines then follow one path or the other between optional pre and post instructions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SupportLibrary.MessageBox;

namespace Probit_Calibrator
{
    internal partial class cCalibration
    {
        /// <summary>
        /// Answer IDs tag device requests. The callbacks mask the reported ID to 16 bits and
        /// compare it with the WAIT and WAIT_IO_DATA values to decide whether to release
        /// m_wait_for_probit_answer.
        /// </summary>
        private const UInt16 DEFAULT_PROBIT_ANSWER_ID = 0xCACB;
        private const UInt16 DEFAULT_PROBIT_ANSWER_ID_WAIT = 0xCACA;
        private const UInt16 DEFAULT_PROBIT_ANSWER_ID_WAIT_IO_DATA = 0xCACC;
        private const int DEFAULT_PROBIT_TIMEOUT = 5000;                    // miliseconds
        private const int DEFAULT_PROBIT_LONG_TIMEOUT = 20000;              // miliseconds
        private const int DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT = 60000;         // miliseconds
        private const int DEFAULT_MEASURE_TIMEOUT = 5000;                   // miliseconds
        /// <summary>
        /// Pause after the Setup* helpers send configuration commands, before the next dialog
        /// appears. The scope setup uses it as its only automated step.
        /// </summary>
        private const int DEFAULT_SETUP_WAIT_TIME = 2000;                   // miliseconds

        /// <summary>
        /// Gate for ProbitUpdateCallback. Timing frames are collected only while this is true and
        /// the frame ID equals m_wait_for_timing_data_id; all other timing frames are dropped.
        /// </summary>
        private Boolean m_wait_for_timing_data;
        /// <summary>
        /// Shared device connection, which Init also hands to every device data holder. While it is
        /// null, the Start methods return at once and every CurrentConnectedIs* property reads
        /// false.
        /// </summary>
        private GalvoDex.cProbitAPI m_probit_api;

        internal Boolean pbl2_mode;

        /// <summary>
        /// Fired through UpdateGUICallback after an answer or update changes stored device
        /// information. It may be null, in which case no refresh happens.
        /// </summary>
        private SupportLibrary.Delegates.dVoidMethod m_gui_update_callback_async;

        /// <summary>
        /// Each instrument API is paired with a user-set flag. The Automated* getters combine the
        /// flag with a null check and a device type check, so commands are sent only when the
        /// expected instrument is connected.
        /// </summary>
        private MeasurementAPI.cMeasurementAPI m_current_api;
        private bool m_automated_current_measure = false;
        private MeasurementAPI.cMeasurementAPI m_voltage_api;
        private bool m_automated_voltage_measure = false;
        private MeasurementAPI.cMeasurementAPI m_light_api;
        private MeasurementAPI.cMeasurementAPI m_scope_api;
        private bool m_automated_scope_measure = false;
        private MeasurementAPI.cMeasurementAPI m_power_supply_api;
        private bool m_automated_power_supply_setup = false;
        private MeasurementAPI.cMeasurementAPI m_rs232_adapter_api;

        Boolean thread_running = false;
        String calibration_log = "";
        Boolean user_calibration = false;
        Boolean do_transmitter_testing_only = false;
        Boolean quick_measure = false;

        private cVoltageCurrentPair[,] m_measured_field_pbl2;

        /// <summary>
        /// Gives the device API to the information holder and the four device data holders and
        /// resets them, so values from an earlier connection are gone. It then stores each
        /// instrument API and subscribes its answer callback. A null API is stored as null and gets
        /// no subscription; for the instruments that have an Automated* property, that property
        /// then reads false.
        /// </summary>
        public void Init(GalvoDex.cProbitAPI probit_api, SupportLibrary.Delegates.dVoidMethod gui_update_callback_async, MeasurementAPI.cMeasurementAPI current_api, MeasurementAPI.cMeasurementAPI voltage_api, MeasurementAPI.cMeasurementAPI light_api, MeasurementAPI.cMeasurementAPI scope_api, MeasurementAPI.cMeasurementAPI power_supply_api, MeasurementAPI.cMeasurementAPI rs232_adapter_api)
        {
            m_probit_api = probit_api;
            m_probit_information_data.m_probit_api = m_probit_api;
            m_probit_device_data.m_probit_api = m_probit_api;
            m_probit_device_data_pbl2.m_probit_api = m_probit_api;
            m_probit_device_data_pbd.m_probit_api = m_probit_api;
            m_probit_device_data_pbs.m_probit_api = m_probit_api;
            m_probit_information_data.Reset();
            m_probit_device_data.Reset();
            m_probit_device_data_pbl2.Reset();
            m_probit_device_data_pbd.Reset();
            m_probit_device_data_pbs.Reset();
            // The update callback is registered for both update and special events. It filters by
            // result itself, acting only on UPDATE or BOOT_COMPLETE.
            if (m_probit_api != null)
            {
                m_probit_api.AddAnswerReceiveEvent(ProbitAnswerCallback);
                m_probit_api.AddUpdateReceiveEvent(ProbitUpdateCallback);
                m_probit_api.AddSpecialReceiveEvent(ProbitUpdateCallback);
            }

            m_gui_update_callback_async = gui_update_callback_async;

            m_current_api = current_api;
            if (m_current_api != null)
            {
                m_current_api.AddAnswerReceiveEvent(AmperemeterAnswerCallback);
            }
            m_voltage_api = voltage_api;
            if (m_voltage_api != null)
            {
                m_voltage_api.AddAnswerReceiveEvent(VoltmeterAnswerCallback);
            }
            m_light_api = light_api;
            if (m_light_api != null)
            {
                m_light_api.AddAnswerReceiveEvent(LightMeterAnswerCallback);
            }
            m_scope_api = scope_api;
            if (m_scope_api != null)
            {
                m_scope_api.AddAnswerReceiveEvent(ScopeAnswerCallback);
            }
            m_power_supply_api = power_supply_api;
            if (m_power_supply_api != null)
            {
                m_power_supply_api.AddAnswerReceiveEvent(PowerSupplyAnswerCallback);
            }
            m_rs232_adapter_api = rs232_adapter_api;
            if (m_rs232_adapter_api != null)
            {
                m_rs232_adapter_api.AddAnswerReceiveEvent(RS232AnswerCallback);
            }
        }

        #region Core API callbacks

        /// <summary>
        /// Acts only on OK results whose parameters are bytes sent, answer ID and the decoded
        /// frame, in that order. Device data value frames are filtered to device data entries and
        /// pushed into all four device data holders. Information frames are filtered the same way
        /// and go to the information holder. Only frames with one of these two headers trigger a
        /// GUI refresh, and a null frame is ignored entirely.
        /// </summary>
        private void ProbitAnswerCallback(GalvoDex.Global.Defines.eProbitAnswerResult result, List<Object> parameters)
        {
            if (result == GalvoDex.Global.Defines.eProbitAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                // Masking to the low 16 bits lets the int ID compare with the UInt16 constants;
                // for example, 0x1CACA & 0xFFFF gives 0xCACA.
                UInt16 answer_id = (UInt16)((int)parameters[1] & 0xFFFF);
                GalvoDex.Communication.cProbitFrame probit_frame = (GalvoDex.Communication.cProbitFrame)parameters[2];
                Boolean received_something = false;
                if (probit_frame != null)
                {
                    if (probit_frame.GetAnswerHeader() == GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate.DEVICE_DATA_VALUE)
                    {
                        List<ProbitConstants.Probit.Defines.cDeviceData> data_list = new List<ProbitConstants.Probit.Defines.cDeviceData>();
                        for (int i = 0; i < probit_frame.m_frame_data.Count; i++)
                        {
                            // This is an exact type match, so entries whose runtime type is a
                            // subclass are skipped.
                            if (probit_frame.m_frame_data[i].GetType() == typeof(ProbitConstants.Probit.Defines.cDeviceData))
                            {
                                data_list.Add((ProbitConstants.Probit.Defines.cDeviceData)probit_frame.m_frame_data[i]);
                            }
                        }
                        // Every holder receives the same list, whichever device type is connected.
                        m_probit_device_data.UpdateDeviceValues(data_list);
                        m_probit_device_data_pbl2.UpdateDeviceValues(data_list);
                        m_probit_device_data_pbd.UpdateDeviceValues(data_list);
                        m_probit_device_data_pbs.UpdateDeviceValues(data_list);
                        received_something = true;
                    }
                    if (probit_frame.GetAnswerHeader() == GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate.DEVICE_INFORMATION)
                    {
                        List<ProbitConstants.Probit.Defines.cInformationData> data_list = new List<ProbitConstants.Probit.Defines.cInformationData>();
                        for (int i = 0; i < probit_frame.m_frame_data.Count; i++)
                        {
                            if (probit_frame.m_frame_data[i].GetType() == typeof(ProbitConstants.Probit.Defines.cInformationData))
                            {
                                data_list.Add((ProbitConstants.Probit.Defines.cInformationData)probit_frame.m_frame_data[i]);
                            }
                        }
                        m_probit_information_data.UpdateInformationValues(data_list);
                        received_something = true;
                    }
                    // Released for any non-null frame carrying the WAIT ID, even if its header
                    // matched neither case above. A thread waiting on that request therefore wakes
                    // up whatever the frame contained.
                    if (answer_id == DEFAULT_PROBIT_ANSWER_ID_WAIT)
                    {
                        m_wait_for_probit_answer.Set();
                    }
                    if (received_something)
                    {
                        UpdateGUICallback();
                    }
                }
            }
        }

        /// <summary>
        /// Handles device-initiated frames. A boot-complete frame resets every stored information
        /// and device value, so nothing from before the reboot is shown, and then refreshes the
        /// GUI. Timing frames are appended to the timing list only while a wait is armed for the
        /// matching frame ID. IO extension acknowledges append their byte values to
        /// last_received_io_extension_data. Timing and IO frames do not trigger a GUI refresh.
        /// </summary>
        private void ProbitUpdateCallback(GalvoDex.Global.Defines.eProbitAnswerResult result, List<Object> parameters)
        {
            if (result == GalvoDex.Global.Defines.eProbitAnswerResult.UPDATE || result == GalvoDex.Global.Defines.eProbitAnswerResult.BOOT_COMPLETE)
            {
                int bytes_sent = (int)parameters[0];
                UInt16 answer_id = (UInt16)((int)parameters[1] & 0xFFFF);
                GalvoDex.Communication.cProbitFrame probit_frame = (GalvoDex.Communication.cProbitFrame)parameters[2];
                Boolean received_something = false;
                if (probit_frame != null)
                {
                    if (probit_frame.GetAnswerHeader() == GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate.BOOT_COMPLETE)
                    {
                        m_probit_information_data.Reset();
                        m_probit_device_data.Reset();
                        m_probit_device_data_pbl2.Reset(); 
                        m_probit_device_data_pbd.Reset();
                        m_probit_device_data_pbs.Reset();
                        received_something = true;
                    }
                    if (probit_frame.GetAnswerHeader() == GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate.TIMING_DATA)
                    {
                        // Locking on the list object serializes these additions with any other
                        // code that locks the same list while reading or clearing it.
                        lock (m_wait_for_timing_data_list)
                        {
                            if (m_wait_for_timing_data && probit_frame.m_frame_id == m_wait_for_timing_data_id)
                            {
                                
                                // Entries are appended in frame order, and the list is never
                                // cleared here, so several matching frames accumulate.
                                foreach (ProbitConstants.Probit.Defines.aProbitDataType item in probit_frame.m_frame_data)
                                {
                                    if (item.GetType() == typeof(ProbitConstants.Probit.Defines.cTimingData))
                                    {
                                        m_wait_for_timing_data_list.Add((ProbitConstants.Probit.Defines.cTimingData)item);
                                    }
                                }
                            }
                        }
                    }
                    if (probit_frame.GetAnswerHeader() == GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate.IO_EXTENSION_DATA_ACKNOWLEDGE)
                    {
                        // Each byte entry is appended in order. This list is also not cleared
                        // here, so bytes from consecutive acknowledges run together.
                        for (int i = 0; i < probit_frame.m_frame_data.Count; i++)
                        {
                            if (probit_frame.m_frame_data[i].GetType() == typeof(ProbitConstants.Probit.Defines.cUChar))
                            {
                                last_received_io_extension_data.Add(((ProbitConstants.Probit.Defines.cUChar)probit_frame.m_frame_data[i]).m_value);
                            }
                        }
                    }
                    // The IO wait is released for any update with this ID, whether or not the
                    // frame carried IO extension data.
                    if (answer_id == DEFAULT_PROBIT_ANSWER_ID_WAIT_IO_DATA)
                    {
                        m_wait_for_probit_answer.Set();
                    }
                    if (received_something)
                    {
                        UpdateGUICallback();
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only OK results whose third parameter is exactly a measurement frame with an
        /// ACK_MEASURE command and a non-negative byte count. The parsed value is written to
        /// m_current_measure_answer before the wait handle is set, so a thread woken by the handle
        /// reads the new value. The digit count and unit that GetValue returns are discarded.
        /// </summary>
        private void AmperemeterAnswerCallback(MeasurementAPI.Global.Defines.eMeasurementAnswerResult result, List<Object> parameters)
        {
            if (result == MeasurementAPI.Global.Defines.eMeasurementAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                int answer_id = (int)parameters[1];
                MeasurementAPI.Fluke.cFlukeFrame meter_frame = null;
                // The exact type check means the cast below cannot fail. A frame of another type
                // leaves meter_frame null, and the answer is ignored.
                if (parameters[2].GetType() == typeof(MeasurementAPI.Fluke.cFlukeFrame))
                {
                    try
                    {
                        meter_frame = (MeasurementAPI.Fluke.cFlukeFrame)parameters[2];
                    }
                    catch
                    {
                        meter_frame = null;
                    }
                }
                if ((bytes_sent >= 0 && meter_frame != null) && (meter_frame.m_command == MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.ACK_MEASURE))
                {
                    int? output_digits = null;
                    String output_unit = null;
                    m_current_measure_answer = meter_frame.GetValue(ref output_digits, ref output_unit);
                    m_wait_for_current_measure_answer.Set();
                }
            }
        }

        /// <summary>
        /// Handled the same way as the current meter, but it writes m_voltage_measure_answer and
        /// releases the voltage wait handle.
        /// </summary>
        private void VoltmeterAnswerCallback(MeasurementAPI.Global.Defines.eMeasurementAnswerResult result, List<Object> parameters)
        {
            if (result == MeasurementAPI.Global.Defines.eMeasurementAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                int answer_id = (int)parameters[1];
                MeasurementAPI.Fluke.cFlukeFrame meter_frame = null;
                if (parameters[2].GetType() == typeof(MeasurementAPI.Fluke.cFlukeFrame))
                {
                    try
                    {
                        meter_frame = (MeasurementAPI.Fluke.cFlukeFrame)parameters[2];
                    }
                    catch
                    {
                        meter_frame = null;
                    }
                }
                if ((bytes_sent >= 0 && meter_frame != null) && (meter_frame.m_command == MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.ACK_MEASURE))
                {
                    int? output_digits = null;
                    String output_unit = null;
                    m_voltage_measure_answer = meter_frame.GetValue(ref output_digits, ref output_unit);
                    m_wait_for_voltage_measure_answer.Set();
                }
            }
        }


        /// <summary>
        /// Follows the meter callbacks for the light meter. A negative byte count or a frame
        /// without ACK_MEASURE leaves both the stored value and the wait handle untouched.
        /// </summary>
        private void LightMeterAnswerCallback(MeasurementAPI.Global.Defines.eMeasurementAnswerResult result, List<Object> parameters)
        {
            if (result == MeasurementAPI.Global.Defines.eMeasurementAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                int answer_id = (int)parameters[1];
                MeasurementAPI.Extech.cExtechFrame meter_frame = null;
                if (parameters[2].GetType() == typeof(MeasurementAPI.Extech.cExtechFrame))
                {
                    try
                    {
                        meter_frame = (MeasurementAPI.Extech.cExtechFrame)parameters[2];
                    }
                    catch
                    {
                        meter_frame = null;
                    }
                }
                if (bytes_sent >= 0)
                {
                    if (meter_frame != null && meter_frame.m_command == MeasurementAPI.Extech.cExtechFrame.eExtechCommand.ACK_MEASURE)
                    {
                        int? output_digits = null;
                        String output_unit = null;
                        m_light_measure_answer = meter_frame.GetValue(ref output_digits, ref output_unit);
                        m_wait_for_light_measure_answer.Set();

                    }

                }
                else
                {
                    bytes_sent = -1;
                }
            }
        }

        /// <summary>
        /// Looks for ACK_MEASURE_VALUE frames. This GetValue overload also returns a unit prefix,
        /// which is discarded along with the digits and unit.
        /// </summary>
        private void ScopeAnswerCallback(MeasurementAPI.Global.Defines.eMeasurementAnswerResult result, List<Object> parameters)
        {
            if (result == MeasurementAPI.Global.Defines.eMeasurementAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                int answer_id = (int)parameters[1];
                MeasurementAPI.Tektronix.cTektronixFrame meter_frame = null;
                if (parameters[2].GetType() == typeof(MeasurementAPI.Tektronix.cTektronixFrame))
                {
                    try
                    {
                        meter_frame = (MeasurementAPI.Tektronix.cTektronixFrame)parameters[2];
                    }
                    catch
                    {
                        meter_frame = null;
                    }
                }
                if ((bytes_sent >= 0 && meter_frame != null) && (meter_frame.m_command == MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.ACK_MEASURE_VALUE))
                {
                    int? output_digits = null;
                    String output_unit = null;
                    String output_unit_prefix = null;
                    m_scope_measure_answer = meter_frame.GetValue(ref output_digits, ref output_unit, ref output_unit_prefix);
                    m_wait_for_scope_measure_answer.Set();
                }
            }
        }

        /// <summary>
        /// Reads the byte count and answer ID of OK results but stores nothing and sets no handle,
        /// so power supply answers wake no waiting thread.
        /// </summary>
        private void PowerSupplyAnswerCallback(MeasurementAPI.Global.Defines.eMeasurementAnswerResult result, List<Object> parameters)
        {
            if (result == MeasurementAPI.Global.Defines.eMeasurementAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                int answer_id = (int)parameters[1];
                
            }
        }

        /// <summary>
        /// Appends the payload of each DATA frame to last_received_rs232_data, keeping order across
        /// frames. The byte count is not checked here, and a null payload is skipped.
        /// </summary>
        private void RS232AnswerCallback(MeasurementAPI.Global.Defines.eMeasurementAnswerResult result, List<Object> parameters)
        {
            if (result == MeasurementAPI.Global.Defines.eMeasurementAnswerResult.OK)
            {
                int bytes_sent = (int)parameters[0];
                int answer_id = (int)parameters[1];
                MeasurementAPI.RS232.cRS232Frame rs232_frame = null;
                if (parameters[2].GetType() == typeof(MeasurementAPI.RS232.cRS232Frame))
                {
                    try
                    {
                        rs232_frame = (MeasurementAPI.RS232.cRS232Frame)parameters[2];
                    }
                    catch
                    {
                        rs232_frame = null;
                    }
                }
                if (rs232_frame != null && rs232_frame.m_command == MeasurementAPI.RS232.cRS232Frame.eRS232Command.DATA)
                {
                    List<byte> data = rs232_frame.GetData();
                    if (data != null)
                    {
                        last_received_rs232_data.AddRange(data.ToArray());
                    }
                }
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Delegate.BeginInvoke runs the delegate on a thread-pool thread. The API callback thread
        /// therefore returns without waiting for the GUI, and the delegate runs on neither of those
        /// threads.
        /// </summary>
        private void UpdateGUICallback()
        {
            if (m_gui_update_callback_async != null)
            {
                m_gui_update_callback_async.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// True only when IsConnectedWith reports QUAVARIA. Each read queries the API again, so the
        /// result follows connects and disconnects.
        /// </summary>
        public Boolean CurrentConnectedIsPBL
        {
            get
            {
                if (m_probit_api == null)
                {
                    return false;
                }
                if (m_probit_api.IsConnectedWith() == GalvoDex.Global.Defines.eHardwareDeviceType.QUAVARIA)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Same pattern for PROBIT_LAB2; StartUserCalibrationPBL2 refuses to run unless this is
        /// true.
        /// </summary>
        public Boolean CurrentConnectedIsPBL2
        {
            get
            {
                if (m_probit_api == null)
                {
                    return false;
                }
                if (m_probit_api.IsConnectedWith() == GalvoDex.Global.Defines.eHardwareDeviceType.PROBIT_LAB2)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Same pattern for PROBIT_DIAGNOSTIC.
        /// </summary>
        public Boolean CurrentConnectedIsPBD
        {
            get
            {
                if (m_probit_api == null)
                {
                    return false;
                }
                if (m_probit_api.IsConnectedWith() == GalvoDex.Global.Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Same pattern for PROBIT_SNIFFER.
        /// </summary>
        public Boolean CurrentConnectedIsPBS
        {
            get
            {
                if (m_probit_api == null)
                {
                    return false;
                }
                if (m_probit_api.IsConnectedWith() == GalvoDex.Global.Defines.eHardwareDeviceType.PROBIT_SNIFFER)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// This and the relaxation time properties below are plain pass-throughs with no range
        /// check; zero or negative values are stored as given.
        /// </summary>
        public int PreAdjustmentLoops
        {
            get
            {
                return m_pre_adjustment_loops;
            }
            set
            {
                m_pre_adjustment_loops = value;
            }
        }

        public int MeasurementLongRelaxationTimeVoltage
        {
            get
            {
                return m_measurement_long_relaxation_time_voltage;
            }
            set
            {
                m_measurement_long_relaxation_time_voltage = value;
            }
        }

        public int MeasurementRelaxationTimeVoltage
        {
            get
            {
                return m_measurement_relaxation_time_voltage;
            }
            set
            {
                m_measurement_relaxation_time_voltage = value;
            }
        }

        public int MeasurementLongRelaxationTimeCurrent
        {
            get
            {
                return m_measurement_long_relaxation_time_current;
            }
            set
            {
                m_measurement_long_relaxation_time_current = value;
            }
        }

        public int MeasurementRelaxationTimeCurrent
        {
            get
            {
                return m_measurement_relaxation_time_current;
            }
            set
            {
                m_measurement_relaxation_time_current = value;
            }
        }
        
        /// <summary>
        /// Accepts either of the two multimeter device types checked here. The api must not be
        /// null, and the Automated* getters in this class check for null first.
        /// </summary>
        private static Boolean IsFluke(MeasurementAPI.cMeasurementAPI api)
        {
            return (api.IsConnectedWith() == MeasurementAPI.Global.Defines.eHardwareDeviceType.FLUKE_8808A || api.IsConnectedWith() == MeasurementAPI.Global.Defines.eHardwareDeviceType.FLUKE_8846A);
        }

        /// <summary>
        /// The stored flag only records the user's choice. The getter also requires a connected
        /// multimeter of an accepted type, so setting true without one still reads false.
        /// </summary>
        public Boolean AutomatedCurrentMeasure
        {
            get
            {
                return (m_current_api != null && IsFluke(m_current_api) && m_automated_current_measure);
            }
            set
            {
                m_automated_current_measure = value;
            }
        }

        /// <summary>
        /// Gives the same result as the current meter getter, written as an if instead of one
        /// expression.
        /// </summary>
        public Boolean AutomatedVoltageMeasure
        {
            get
            {
                if (m_voltage_api != null && IsFluke(m_voltage_api))
                {
                    return m_automated_voltage_measure;
                }
                return false;
            }
            set
            {
                m_automated_voltage_measure = value;
            }
        }

        /// <summary>
        /// Requires the single light meter device type checked here as well as the user flag.
        /// </summary>
        public Boolean AutomatedLightMeasure
        {
            get
            {
                return (m_light_api != null && m_light_api.IsConnectedWith() == MeasurementAPI.Global.Defines.eHardwareDeviceType.EXTECH_SDL400 && m_automated_light_measure);
            }
            set
            {
                m_automated_light_measure = value;
            }
        }

        /// <summary>
        /// Requires the single scope device type checked here. SetupScopeMeasure branches on this
        /// value.
        /// </summary>
        public Boolean AutomatedScopeMeasure
        {
            get
            {
                return (m_scope_api != null && m_scope_api.IsConnectedWith() == MeasurementAPI.Global.Defines.eHardwareDeviceType.TEKTRONIX_TDS2014 && m_automated_scope_measure);
            }
            set
            {
                m_automated_scope_measure = value;
            }
        }

        /// <summary>
        /// Requires the single power supply device type checked here and the user flag.
        /// </summary>
        public Boolean AutomatedPowerSupplySetup
        {
            get
            {
                return (m_power_supply_api != null && m_power_supply_api.IsConnectedWith() == MeasurementAPI.Global.Defines.eHardwareDeviceType.KORAD_KA3005P && m_automated_power_supply_setup);
            }
            set
            {
                m_automated_power_supply_setup = value;
            }
        }

        /// <summary>
        /// Null or empty text shows nothing, so Setup* callers can pass empty pre and post
        /// instructions to skip those dialogs.
        /// </summary>
        private void ShowInstruction(String instruction)
        {
            if (instruction != null && instruction != "")
            {
                cMessageBox.Show(instruction, "User instruction", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Returns true only for Yes. Null or empty text returns false without asking.
        /// </summary>
        private Boolean ShowQuestion(String instruction)
        {
            if (instruction != null && instruction != "")
            {
                System.Windows.Forms.DialogResult result = cMessageBox.Show(instruction, "User instruction", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Commas become dots before parsing, so an entry of "1,5" is parsed as "1.5". A parse
        /// failure sets value to 0 and returns false. Cancel or an empty instruction leaves value
        /// unchanged and also returns false.
        /// </summary>
        private Boolean ShowInput(String instruction, ref double value)
        {
            Boolean return_val = false;
            if (instruction != null && instruction != "")
            {
                String input_val = "";
                if (cMessageBox.ShowInput(instruction, "User input", out input_val) == System.Windows.Forms.DialogResult.OK)
                {
                    input_val = input_val.Replace(",", ".");
                    try
                    {
                        value = Convert.ToDouble(input_val);
                        return_val = true;
                    }
                    catch
                    {
                        value = 0;
                        return_val = false;
                    }
                }
            }
            return return_val;
        }

        /// <summary>
        /// Nothing is shown for null or empty text. The range, start value, callback and its
        /// parameters are passed to the dialog unchanged.
        /// </summary>
        private void ShowAdjustment(String instruction, int input_min, int input_max, int input_initial, SupportLibrary.Delegates.dVoidMethodObjectArray adjust_callback, object[] callback_parameters)
        {
            if(instruction != null && instruction != "")
            {
                Dialogs.cAdjustmentDialog show_adjustment = new Dialogs.cAdjustmentDialog();
                show_adjustment.Show(instruction, "User adjustment", input_min, input_max, input_initial, adjust_callback, callback_parameters);
            }
        }

        /// <summary>
        /// Unlike ShowAdjustment, the automatic variants always open a new dialog with a fixed
        /// title and forward every argument unchanged.
        /// </summary>
        private void ShowAutoAdjustment(double target_value, double target_delta, int input_min, int input_max, int input_initial, Probit_Calibrator.Dialogs.cAdjustmentDialog.dGetMeasurement measurement_callback, int measurement_long_relaxation_time, int measurement_relaxation_time, int step_size, SupportLibrary.Delegates.dVoidMethodObjectArray adjust_callback, object[] callback_parameters)
        {
            Dialogs.cAdjustmentDialog show_adjustment = new Dialogs.cAdjustmentDialog();
            show_adjustment.ShowAuto("Automated adjustment", target_value, target_delta, input_min, input_max, input_initial, measurement_callback, measurement_long_relaxation_time, measurement_relaxation_time, step_size, adjust_callback, callback_parameters);
        }

        /// <summary>
        /// Forwards separate voltage and current targets, ranges, timings and callback parameters,
        /// plus a short circuit callback, to one combined dialog call.
        /// </summary>
        private void ShowAutoAdjustmentVC(double target_voltage, double target_voltage_delta, int v_input_min, int v_input_max, int v_input_initial, double target_current, double target_current_delta, int c_input_min, int c_input_max, int c_input_initial, Probit_Calibrator.Dialogs.cAdjustmentDialog.dGetMeasurement measurement_callback, int v_measurement_long_relaxation_time, int v_measurement_relaxation_time, int v_step_size, int c_measurement_long_relaxation_time, int c_measurement_relaxation_time, int c_step_size, SupportLibrary.Delegates.dVoidMethodObjectArray adjust_callback, object[] v_callback_parameters, object[] c_callback_parameters, SupportLibrary.Delegates.dVoidMethodObjectArray short_circuit_callback)
        {
            Dialogs.cAdjustmentDialog show_adjustment = new Dialogs.cAdjustmentDialog();
            show_adjustment.ShowAutoVC("Automated adjustment", target_voltage, target_voltage_delta, v_input_min, v_input_max, v_input_initial, target_current, target_current_delta, c_input_min, c_input_max, c_input_initial, measurement_callback, v_measurement_long_relaxation_time, v_measurement_relaxation_time, v_step_size, c_measurement_long_relaxation_time, c_measurement_relaxation_time, c_step_size, adjust_callback, v_callback_parameters, c_callback_parameters, short_circuit_callback);
        }

        /// <summary>
        /// The two threshold variants differ only in the measurement delegate type: the dynamic one
        /// takes dGetMeasurement2.
        /// </summary>
        private void ShowAutoAdjustmentThresholdStatic(int input_min, int input_max, int input_initial, Probit_Calibrator.Dialogs.cAdjustmentDialog.dGetMeasurement measurement_callback, int measurement_long_relaxation_time, int measurement_relaxation_time, int step_size, SupportLibrary.Delegates.dVoidMethodObjectArray adjust_callback, object[] callback_parameters)
        {
            Dialogs.cAdjustmentDialog show_adjustment = new Dialogs.cAdjustmentDialog();
            show_adjustment.ShowAutoThresholdStatic("Automated adjustment", input_min, input_max, input_initial, measurement_callback, measurement_long_relaxation_time, measurement_relaxation_time, step_size, adjust_callback, callback_parameters);
        }

        private void ShowAutoAdjustmentThresholdDynamic(int input_min, int input_max, int input_initial, Probit_Calibrator.Dialogs.cAdjustmentDialog.dGetMeasurement2 measurement_callback, int measurement_long_relaxation_time, int measurement_relaxation_time, int step_size, SupportLibrary.Delegates.dVoidMethodObjectArray adjust_callback, object[] callback_parameters)
        {
            Dialogs.cAdjustmentDialog show_adjustment = new Dialogs.cAdjustmentDialog();
            show_adjustment.ShowAutoThresholdDynamic("Automated adjustment", input_min, input_max, input_initial, measurement_callback, measurement_long_relaxation_time, measurement_relaxation_time, step_size, adjust_callback, callback_parameters);
        }


        /// <summary>
        /// Shows pre_instruction, configures the ammeter or asks the user to, then shows
        /// post_instruction. With automation on, the user may still decline the question. In that
        /// case no command is sent and no manual instruction appears either.
        /// </summary>
        private void SetupCurrentMeasure(String pre_instruction, String post_instruction)
        {
            ShowInstruction(pre_instruction);
            if (AutomatedCurrentMeasure)
            {
                if (ShowQuestion("Do you want to setup the ampere meter?"))
                {
                    // Commands go out in order: read configuration, mode, fixed range with
                    // argument 2, then slow rate. The pause gives the meter time to apply them
                    // before the user is asked to confirm the range.
                    m_current_api.ReadConfiguredCurrent(0);
                    m_current_api.ConfigureMeasureMode(MeasurementAPI.Global.Defines.eMultimeterMode.ADC, 0);
                    m_current_api.ConfigureRange(MeasurementAPI.Global.Defines.eMultimeterRange.FIXED, 0, 2);
                    m_current_api.ConfigureRate(MeasurementAPI.Global.Defines.eMultimeterRate.SLOW, 0);
                    Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                    ShowInstruction("Please make sure the measure range is set to 400mA.");
                }
            }
            else
            {
                ShowInstruction("Set current measurement to 'DC', '400mA fixed range' and 'slow rate'. Press then OK.");
            }
            ShowInstruction(post_instruction);
        }

        /// <summary>
        /// Unlike the current setup, automation applies here without asking the user first.
        /// </summary>
        private void SetupVoltageMeasureDC(String pre_instruction, String post_instruction)
        {
            ShowInstruction(pre_instruction);
            if (AutomatedVoltageMeasure)
            {
                // Mode is sent before range and rate. Auto range takes null instead of a fixed
                // range argument.
                m_voltage_api.ConfigureMeasureMode(MeasurementAPI.Global.Defines.eMultimeterMode.VDC, 0);
                m_voltage_api.ConfigureRange(MeasurementAPI.Global.Defines.eMultimeterRange.AUTO, 0, null);
                m_voltage_api.ConfigureRate(MeasurementAPI.Global.Defines.eMultimeterRate.SLOW, 0);
                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
            }
            else
            {
                ShowInstruction("Set voltage measurement to 'DC', 'auto range' and 'slow rate'. Press then OK.");
            }
            ShowInstruction(post_instruction);
        }

        /// <summary>
        /// Identical to the DC setup except for the VAC mode and the manual text.
        /// </summary>
        private void SetupVoltageMeasureAC(String pre_instruction, String post_instruction)
        {
            ShowInstruction(pre_instruction);
            if (AutomatedVoltageMeasure)
            {
                m_voltage_api.ConfigureMeasureMode(MeasurementAPI.Global.Defines.eMultimeterMode.VAC, 0);
                m_voltage_api.ConfigureRange(MeasurementAPI.Global.Defines.eMultimeterRange.AUTO, 0, null);
                m_voltage_api.ConfigureRate(MeasurementAPI.Global.Defines.eMultimeterRate.SLOW, 0);
                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
            }
            else
            {
                ShowInstruction("Set voltage measurement to 'AC', 'auto range' and 'slow rate'. Press then OK.");
            }
            ShowInstruction(post_instruction);
        }

        /// <summary>
        /// Same sequence with IMPEDANCE mode, sent through the voltage meter API.
        /// </summary>
        private void SetupVoltageMeasureOhm(String pre_instruction, String post_instruction)
        {
             ShowInstruction(pre_instruction);
            if (AutomatedVoltageMeasure)
            {
                m_voltage_api.ConfigureMeasureMode(MeasurementAPI.Global.Defines.eMultimeterMode.IMPEDANCE, 0);
                m_voltage_api.ConfigureRange(MeasurementAPI.Global.Defines.eMultimeterRange.AUTO, 0, null);
                m_voltage_api.ConfigureRate(MeasurementAPI.Global.Defines.eMultimeterRate.SLOW, 0);
                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
            }
            else
            {
                ShowInstruction("Set voltage measurement to 'Ohms', 'auto range' and 'slow rate'. Press then OK.");
            }
            ShowInstruction(post_instruction);
        }

        /// <summary>
        /// Only mode and range are sent, because no rate is configured for the light meter.
        /// </summary>
        private void SetupLightMeasure(String pre_instruction, String post_instruction)
        {
            ShowInstruction(pre_instruction);
            if (AutomatedLightMeasure)
            {
                m_light_api.ConfigureMeasureMode(MeasurementAPI.Global.Defines.eMultimeterMode.LIGHT, 0);
                m_light_api.ConfigureRange(MeasurementAPI.Global.Defines.eMultimeterRange.AUTO, 0, null);
                Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
            }
            else
            {
                ShowInstruction("Set light measurement to 'lx' and 'auto range'. Press then OK.");
            }
            ShowInstruction(post_instruction);
        }

        /// <summary>
        /// A setup_mode from 0 to 5 selects one manual instruction text. With automation, each of
        /// those modes only waits DEFAULT_SETUP_WAIT_TIME and sends nothing to the scope. Any other
        /// value skips both branches and goes straight to post_instruction.
        /// </summary>
        private void SetupScopeMeasure(String pre_instruction, String post_instruction, int setup_mode)
        {
            ShowInstruction(pre_instruction);
            
            if (AutomatedScopeMeasure)
            {
                switch (setup_mode)
                {
                    default:
                        break;
                    case 0:
                        Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                        break;
                    case 1:
                        Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                        break;
                    case 2:
                        Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                        break;
                    case 3:
                        Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                        break;
                    case 4:
                        Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                        break;
                    case 5:
                        Thread.Sleep(DEFAULT_SETUP_WAIT_TIME);
                        break;
                }
            }
            else
            {
                switch (setup_mode)
                {
                    // Modes 0 and 5 differ from the others in horizontal offset, trigger level or
                    // trigger mode; mode 3 alone triggers on a rising edge.
                    default:
                        break;
                    case 0:
                        ShowInstruction("Set scope measurement to '250 µs/div', '4 hdiv offset' and trigger at 8V on falling edge in normal mode. Press then OK.");
                        break;
                    case 1:
                        ShowInstruction("Set scope measurement to '5 ms/div', '0 hdiv offset' and trigger at 8V on falling edge in normal mode. Press then OK.");
                        break;
                    case 2:
                        ShowInstruction("Set scope measurement to '50 ms/div', '0 hdiv offset' and trigger at 8V on falling edge in normal mode. Press then OK.");
                        break;
                    case 3:
                        ShowInstruction("Set scope measurement to '25 µs/div', '0 hdiv offset' and trigger at 8V on rising edge in normal mode. Press then OK.");
                        break;
                    case 4:
                        ShowInstruction("Set scope measurement to '25 µs/div', '0 hdiv offset' and trigger at 8V on falling edge in normal mode. Press then OK.");
                        break;
                    case 5:
                        ShowInstruction("Set scope measurement to '250 µs/div', '0 hdiv offset' and trigger at 1.5V on falling edge in auto mode. Press then OK.");
                        break;
                }
            }
            ShowInstruction(post_instruction);
        }

        #endregion
    }
}
