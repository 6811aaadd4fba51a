/*
 * Drives a connected Probit device through its device-data objects during calibration. Each setter
 * checks that the API object exists, sets the shared CURRENT_FRAME_ID, picks the device-data
 * object for the connected device type (PBL, PBL2, PBD or PBS), and places one property write or
 * calibration-value write between SetupWait and WaitForEnd, returning what WaitForEnd reports.
 * Calibration setters also copy the written value into the device-data object's local arrays.
 * AdjustmentCallback and GetMeasurement2Callback dispatch on an eAdjustingMode, so a caller can
 * alternately write a calibration value and measure its effect. StartCalibrationPBL2 stores the
 * run options and starts Calibrate_PBL2_Thread, and ThreadRunning blocks a second start while one
 * runs.
 */
using System.Threading;

namespace Probit_Calibrator
{
    partial class cCalibration
    {
        /// <summary>
        /// Read-only public view of whether the calibration thread is marked as running; only the
        /// private ThreadRunning setter changes it.
        /// </summary>
        public bool IsThreadRunning
        {
            get
            {
                return ThreadRunning;
            }
        }
        /// <summary>
        /// Flag behind IsThreadRunning. Every assignment, even one that leaves the value unchanged,
        /// calls UpdateGUICallback so the user interface can follow the thread state.
        /// </summary>
        private bool ThreadRunning
        {
            get
            {
                return thread_running;
            }
            set
            {
                thread_running = value;
                UpdateGUICallback();
            }
        }
        /// <summary>
        /// Sets the DALI terminal polarity on PBL or PBL2 devices and returns false when no API
        /// object exists or any other device type is connected. The same guard, frame ID and
        /// SetupWait/WaitForEnd pattern repeats in the setters below.
        /// </summary>
        private bool SetDALITerminalPolarityInvert(bool dali_terminal_polarity_invert)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            // The frame ID is stored in shared state before the wait is set up. Every method in
            // this file that talks to the device uses this same value.
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                // SetupWait must run before the property write so that the wait started here
                // covers that write. WaitForEnd then supplies the method's return value.
                SetupWait(true);

                m_probit_device_data.DALITerminalPolarityInvert = dali_terminal_polarity_invert;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.DALITerminalPolarityInvert = dali_terminal_polarity_invert;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Selects the BPS stage on PBL or PBL2. The enum value is passed to the device-data object
        /// unchanged, with no range check here.
        /// </summary>
        private bool SetBPSStage(ProbitConstants.Probit.Defines.cDeviceDataEnums.eBPSStageSelect bps_stage)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);
                
                m_probit_device_data.BPSStageSelect = bps_stage;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.BPSStageSelect = bps_stage;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Writes the BPS voltage level as a double to PBL or PBL2. Range limits, if any, are not
        /// applied in this method.
        /// </summary>
        private bool SetBPSVoltageLevel(double bps_voltage_level)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);

                m_probit_device_data.BPSVoltageLevel = bps_voltage_level;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.BPSVoltageLevel = bps_voltage_level;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Writes the BPS current limit to PBL or PBL2 using the same wait pattern as the voltage
        /// setter.
        /// </summary>
        private bool SetBPSCurrentLimit(double bps_current_limit)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);

                m_probit_device_data.BPSCurrentLimit = bps_current_limit;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.BPSCurrentLimit = bps_current_limit;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Supported only on PBL2. A PBL device, or any other type, gets false without any write.
        /// </summary>
        private bool SetTransmitterStage(ProbitConstants.Probit.Defines.cDeviceDataEnums.eTransmitterStageSelect transmitter_stage)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.TransmitterStageSelect = transmitter_stage;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Unlike the transmitter stage, the low level is written on both PBL and PBL2.
        /// </summary>
        private bool SetTransmitterLowLevel(double transmitter_low_level)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);

                m_probit_device_data.TransmitterLowLevel = transmitter_low_level;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.TransmitterLowLevel = transmitter_low_level;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. This writes CurrentTransmitterVoltageLevel, which is a different property
        /// from TransmitterLowLevel.
        /// </summary>
        private bool SetCurrentTransmitterLevel(double transmitter_level)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.CurrentTransmitterVoltageLevel = transmitter_level;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL only. On a PBL2 or any other device this returns false without a write.
        /// </summary>
        private bool SetSnubber(ProbitConstants.Probit.Defines.cDeviceDataEnums.eSnubberSelect snubber)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);

                m_probit_device_data.SnubberSelect = snubber;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Sends one bit frame instead of writing a device-data property. Unlike the setters, it
        /// passes the frame ID to the API directly and uses SetupWait(false)/WaitForEnd(false). The
        /// PBL and PBL2 branches are identical; other device types get false.
        /// </summary>
        private bool TransmitDALITestFrame(uint frame_data, byte slope, ushort halfbit_duration)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            // The frame ID is passed to the API here because the frame below is built through
            // m_probit_api and not through a device-data property.
            m_probit_api.SetFrameID(CURRENT_FRAME_ID);
            if (CurrentConnectedIsPBL)
            {
                SetupWait(false);
                // The half-bit duration and the slope are each used for both of their constructor
                // slots. Bit 16 is ORed into the payload, so frame_data 0xFF00 becomes 0x1FF00;
                // the other constants are passed as given.
                ProbitConstants.Probit.Defines.cBitFrameData frame = new ProbitConstants.Probit.Defines.cBitFrameData(halfbit_duration, halfbit_duration, slope, slope, true, 0x11, frame_data | 0x10000UL, 4, false);
                // The session buffer is built with the current frame ID inside a cSessionControl,
                // so a frame can be matched to this session through that ID.
                m_probit_api.BuildSessionBufferBitFrame(true, new ProbitConstants.Probit.Defines.cSessionControl(CURRENT_FRAME_ID, 1, 0, 0, 15000, 15000), frame);
                return WaitForEnd(false);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(false);
                ProbitConstants.Probit.Defines.cBitFrameData frame = new ProbitConstants.Probit.Defines.cBitFrameData(halfbit_duration, halfbit_duration, slope, slope, true, 0x11, frame_data | 0x10000UL, 4, false);
                m_probit_api.BuildSessionBufferBitFrame(true, new ProbitConstants.Probit.Defines.cSessionControl(CURRENT_FRAME_ID, 1, 0, 0, 15000, 15000), frame);
                return WaitForEnd(false);
            }
            return false;
        }
        /// <summary>
        /// Sets one digital switch by index, first checking it against that device's NUM_DIG_SW. An
        /// index outside the range returns false before any wait is set up.
        /// </summary>
        private bool SetDigitalSwitch(bool on, int index)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (index < 0 || index >= cProbitDeviceDataPBL.NUM_DIG_SW)
                {
                    return false;
                }
                SetupWait(true);
             
                // Indexes 0 to 5 map one-to-one onto the six PBL switch properties; at most one
                // line matches.
                if (index == 0) m_probit_device_data.DigitalSwitch0 = on;
                if (index == 1) m_probit_device_data.DigitalSwitch1 = on;
                if (index == 2) m_probit_device_data.DigitalSwitch2 = on;
                if (index == 3) m_probit_device_data.DigitalSwitch3 = on;
                if (index == 4) m_probit_device_data.DigitalSwitch4 = on;
                if (index == 5) m_probit_device_data.DigitalSwitch5 = on;
               

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                // PBL2 has its own switch count constant and only four switch properties, mapped
                // from indexes 0 to 3.
                if (index < 0 || index >= cProbitDeviceDataPBL2.NUM_DIG_SW)
                {
                    return false;
                }
                SetupWait(true);
              
                if (index == 0) m_probit_device_data_pbl2.DigitalSwitch0 = on;
                if (index == 1) m_probit_device_data_pbl2.DigitalSwitch1 = on;
                if (index == 2) m_probit_device_data_pbl2.DigitalSwitch2 = on;
                if (index == 3) m_probit_device_data_pbl2.DigitalSwitch3 = on;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. The index is checked against NUM_DIG_OUT, then indexes 0 to 3 select
        /// DigitalOut0 to DigitalOut3.
        /// </summary>
        private bool SetDigitalOut(bool on, int index)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                if (index < 0 || index >= cProbitDeviceDataPBL2.NUM_DIG_OUT)
                {
                    return false;
                }
                SetupWait(true);

                if (index == 0) m_probit_device_data_pbl2.DigitalOut0 = on;
                if (index == 1) m_probit_device_data_pbl2.DigitalOut1 = on;
                if (index == 2) m_probit_device_data_pbl2.DigitalOut2 = on;
                if (index == 3) m_probit_device_data_pbl2.DigitalOut3 = on;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Sets the external trigger port on PBL or PBL2. Other device types get false.
        /// </summary>
        private bool SetExternalTriggerPort(bool on)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);

                m_probit_device_data.ExternalTriggerPort = on;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.ExternalTriggerPort = on;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. It selects the reference sink stage through the enum with no further check.
        /// </summary>
        private bool SetReferenceSinkStage(ProbitConstants.Probit.Defines.cDeviceDataEnums.eReferenceSinkStageSelect sink_stage_select)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.ReferenceSinkStageSelect = sink_stage_select;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Connects or disconnects the supply to the DUT through SupplyOnDUT on PBL or PBL2.
        /// </summary>
        private bool SetDUTPowerSupplyConnect(bool dut_power_supply_connect)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                SetupWait(true);

                m_probit_device_data.SupplyOnDUT = dut_power_supply_connect;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.SupplyOnDUT = dut_power_supply_connect;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. The supply selection for the DUT is written as MainsStageSelect.
        /// </summary>
        private bool SetDUTPowerSupplySelect(ProbitConstants.Probit.Defines.cDeviceDataEnums.eMainsStageSelect mains_stage_select)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(true);

                m_probit_device_data_pbl2.MainsStageSelect = mains_stage_select;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// The only public device method here and the only one that also supports PBD and PBS. It
        /// reads the calibration category into the matching device-data object.
        /// </summary>
        public bool ReadCalibrationSet(bool wait_for_end)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                // Whether to wait is chosen by the caller. A caller passing false gets back
                // whatever WaitForEnd(false, ...) reports, without waiting for the read to finish.
                SetupWait(wait_for_end);

                m_probit_device_data.Read(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.DEVICE_DATA_CALIBRATION);

                // The calibration read uses DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT, while the setters
                // in this file use WaitForEnd's default timeout.
                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT);
            }
            if (CurrentConnectedIsPBL2)
            {
                SetupWait(wait_for_end);

                m_probit_device_data_pbl2.Read(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.DEVICE_DATA_CALIBRATION);

                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT);
            }
            if (CurrentConnectedIsPBD)
            {
                SetupWait(wait_for_end);

                m_probit_device_data_pbd.Read(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.DEVICE_DATA_CALIBRATION);

                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT);
            }
            if (CurrentConnectedIsPBS)
            {
                SetupWait(wait_for_end);

                m_probit_device_data_pbs.Read(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataCategory.DEVICE_DATA_CALIBRATION);

                return WaitForEnd(wait_for_end, DEFAULT_PROBIT_EXTRA_LONG_TIMEOUT);
            }
            return false;
        }
        /// <summary>
        /// PBL only. It writes one entry of the BPS voltage DS table and mirrors it into
        /// bps_voltage_ds.
        /// </summary>
        private bool SetCalibrationBPSVoltageDS(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (select < 0)
                {
                    select = 0;
                }
                // Selectors above 58 are cut to 58, so a select of 70 writes entry 58 both on the
                // device and in the local array.
                if (select > 58)
                {
                    select = 58;
                }
                SetupWait(true);

                // The selector goes out unchanged under BPS_VOLTAGE_DS. The AS variant below uses
                // the same ID with bit 8 set.
                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.BPS_VOLTAGE_DS, select, value);
                // The local copy is updated before WaitForEnd, so it holds the new value whatever
                // WaitForEnd later returns.
                m_probit_device_data.bps_voltage_ds[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL only. It shares the BPS_VOLTAGE_DS calibration ID with the DS setter and tells its
        /// entries apart by the bit-8 flag on the selector.
        /// </summary>
        private bool SetCalibrationBPSVoltageAS(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 58)
                {
                    select = 58;
                }
                SetupWait(true);

                // 256 | select sets bit 8. For example, select 5 is sent as 261 (0x105), while the
                // local array is still indexed by plain 5.
                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.BPS_VOLTAGE_DS, 
                                                           (ushort)(256 | select), value);
                m_probit_device_data.bps_voltage_as[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. The voltage table has two dimensions, a voltage step and a current step, each
        /// clamped and then packed into one selector.
        /// </summary>
        private bool SetCalibrationBPSVoltage(ushort selectV, ushort selectC, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                if (selectV < 0)
                {
                    selectV = 0;
                }
                // A voltage index at or beyond BPS_VOLTAGE is replaced by 13, not by BPS_VOLTAGE
                // minus one.
                if (selectV >= cProbitDeviceDataPBL2.BPS_VOLTAGE)
                {
                    selectV = 13;
                }
                if (selectC < 0)
                {
                    selectC = 0;
                }
                // Likewise, a current index at or beyond BPS_CURRENT is replaced by 7.
                if (selectC >= cProbitDeviceDataPBL2.BPS_CURRENT)
                {
                    selectC = 7;
                }
                SetupWait(true);

                // The voltage index takes the low byte and the current index the high byte:
                // selectV 3 with selectC 2 packs to 0x203 (515). The current setter below packs
                // them the other way round.
                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.BPS_VOLTAGE, 
                                                                (ushort)(selectV | (selectC << 8)), value);
                // The local two-dimensional table is indexed [voltage, current], matching the
                // clamped selectors.
                m_probit_device_data_pbl2.bps_voltage[selectV,selectC] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL only. It writes one of two BPS current DS entries; selectors above 1 are cut to 1.
        /// </summary>
        private bool SetCalibrationBPSCurrentDS(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);
                
                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.BPS_CURRENT_DS, select, value);
                m_probit_device_data.bps_current_ds[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL only. It reuses the BPS_CURRENT_DS ID with bit 8 set in the selector, as the voltage
        /// AS setter does; for example, select 1 goes out as 257.
        /// </summary>
        private bool SetCalibrationBPSCurrentAS(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);

                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.BPS_CURRENT_DS,
                                                           (ushort)(256 | select), value);
                m_probit_device_data.bps_current_as[select] = value;
                
                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. The voltage index has a lower bound of BPS_CURRENT_MIN_VOLTAGE_INDEX instead
        /// of 0, so lower voltage steps are raised to that index.
        /// </summary>
        private bool SetCalibrationBPSCurrent(ushort selectV, ushort selectC, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                if (selectV < cProbitDeviceDataPBL2.BPS_CURRENT_MIN_VOLTAGE_INDEX)
                {
                    selectV = cProbitDeviceDataPBL2.BPS_CURRENT_MIN_VOLTAGE_INDEX;
                }
                if (selectV >= cProbitDeviceDataPBL2.BPS_VOLTAGE)
                {
                    selectV = 13;
                }
                if (selectC < 0)
                {
                    selectC = 0;
                }
                if (selectC >= cProbitDeviceDataPBL2.BPS_CURRENT)
                {
                    selectC = 7;
                }
                SetupWait(true);

                // Here the current index is the low byte and the voltage index the high byte:
                // selectV 3 with selectC 2 packs to 0x302 (770), the reverse of
                // SetCalibrationBPSVoltage.
                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.BPS_CURRENT,
                                                                (ushort)(selectC | (selectV << 8)), value);
                m_probit_device_data_pbl2.bps_current[selectV, selectC] = value;
                
                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. It writes one transmitter voltage entry in the FET table; a selector at or
        /// beyond TRANSMITTER_VOLTAGE becomes 58.
        /// </summary>
        private bool SetCalibrationTransmitterVoltageFET(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select >= cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE)
                {
                    select = 58;
                }
                SetupWait(true);

                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.TRANSMITTER_VOLTAGE, select, value);
                m_probit_device_data_pbl2.transmitter_voltage_fet[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// PBL2 only. It shares the TRANSMITTER_VOLTAGE ID with the FET setter, sets bit 8 to mark
        /// the OPA entries, and raises selectors below TRANSMITTER_VOLTAGE_OPA_MIN to that minimum.
        /// </summary>
        private bool SetCalibrationTransmitterVoltageOPA(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL2)
            {
                if (select < cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE_OPA_MIN)
                {
                    select = cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE_OPA_MIN;
                }
                if (select >= cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE)
                {
                    select = 58;
                }
                SetupWait(true);

                // For example, select 20 goes out as 276 (0x114), while transmitter_voltage_opa is
                // indexed by plain 20.
                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.TRANSMITTER_VOLTAGE,
                                                                (ushort)(256 | select), value);
                m_probit_device_data_pbl2.transmitter_voltage_opa[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// The selector limit depends on the device: PBL keeps 0 to 1 and PBL2 keeps 0 to 4. Both
        /// write the RECEIVER_THRESHOLD ID and mirror the value into receiver_threshold_voltage.
        /// </summary>
        private bool SetCalibrationReceiverThreshold(ushort select, uint value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);

                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.RECEIVER_THRESHOLD, select, value);
                m_probit_device_data.receiver_threshold_voltage[select] = value;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 4)
                {
                    select = 4;
                }
                SetupWait(true);

                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.RECEIVER_THRESHOLD, select, value);
                m_probit_device_data_pbl2.receiver_threshold_voltage[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Writes one analog reference value, packing the port into the high byte and the selector
        /// into the low byte. The allowed ports and selectors differ per device type, and value is
        /// a ushort here, not a uint.
        /// </summary>
        private bool SetCalibrationAnalog(ushort port_index, ushort select, ushort value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (port_index < 0)
                {
                    port_index = 0;
                }
                if (port_index > 3)
                {
                    // PBL has four ports, 0 to 3, each with a two-entry array; port 1 with select
                    // 1 packs to 0x101 (257).
                    port_index = 3;
                }
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);
                
                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_REFERENCE,
                                                           (ushort)((port_index << 8) | select), value);
                if (port_index == 0) m_probit_device_data.analog_in_reference0[select] = value;
                if (port_index == 1) m_probit_device_data.analog_in_reference1[select] = value;
                if (port_index == 2) m_probit_device_data.analog_in_reference2[select] = value;
                if (port_index == 3) m_probit_device_data.analog_in_reference3[select] = value;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                if (port_index < 0)
                {
                    port_index = 0;
                }
                // On PBL2, any port above 1 except ANA_IN_DALI_BUS_INDEX becomes port 1, so only
                // ports 0, 1 and the DALI bus port remain.
                if (port_index > 1 && port_index != cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX)
                {
                    port_index = 1;
                }
                // The DALI bus port keeps selectors 0 to 6, while ports 0 and 1 keep only 0 to 1.
                if (port_index == cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX)
                {
                    if (select < 0)
                    {
                        select = 0;
                    }
                    if (select > 6)
                    {
                        select = 6;
                    }
                }
                else
                {
                    if (select < 0)
                    {
                        select = 0;
                    }
                    if (select > 1)
                    {
                        select = 1;
                    }
                }
                SetupWait(true);

                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_REFERENCE,
                                                                (ushort)((port_index << 8) | select), value);
                if (port_index == 0) m_probit_device_data_pbl2.analog_in_reference0[select] = value;
                if (port_index == 1) m_probit_device_data_pbl2.analog_in_reference1[select] = value;
                if (port_index == cProbitDeviceDataPBL2.ANA_IN_DALI_BUS_INDEX) m_probit_device_data_pbl2.analog_in_reference_dali_bus[select] = value;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBD)
            {
                // PBD always writes the DALI bus port: any port_index given is replaced by
                // ANA_IN_DALI_BUS_INDEX, so the local write below always matches.
                if (port_index != cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX)
                {
                    port_index = cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX;
                }
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);

                m_probit_device_data_pbd.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_REFERENCE,
                                                               (ushort)((port_index << 8) | select), value);
                if (port_index == cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX) m_probit_device_data_pbd.analog_in_reference_dali_bus[select] = value;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBS)
            {
                // The PBS branch takes its port constant from cProbitDeviceDataPBD and stores into
                // m_probit_device_data_pbs.
                if (port_index != cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX)
                {
                    port_index = cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX;
                }
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);

                m_probit_device_data_pbs.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.ANALOG_REFERENCE,
                                                               (ushort)((port_index << 8) | select), value);
                if (port_index == cProbitDeviceDataPBD.ANA_IN_DALI_BUS_INDEX) m_probit_device_data_pbs.analog_in_reference_dali_bus[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Writes one of two scope reference entries on PBL or PBL2; the value is a single byte.
        /// </summary>
        private bool SetCalibrationScope(ushort select, byte value)
        {
            if (null == m_probit_api)
            {
                return false;
            }
            CURRENT_FRAME_ID = 0xCAFB;
            if (CurrentConnectedIsPBL)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);

                m_probit_device_data.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.SCOPE_REFERENCE, select, value);
                m_probit_device_data.scope_reference[select] = value;

                return WaitForEnd(true);
            }
            if (CurrentConnectedIsPBL2)
            {
                if (select < 0)
                {
                    select = 0;
                }
                if (select > 1)
                {
                    select = 1;
                }
                SetupWait(true);

                m_probit_device_data_pbl2.SetCalibrationDataValue(ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_Calibration.SCOPE_REFERENCE, select, value);
                m_probit_device_data_pbl2.scope_reference[select] = value;

                return WaitForEnd(true);
            }
            return false;
        }
        /// <summary>
        /// Write half of the adjustment callbacks. data[0] is the boxed value to write, and data[1]
        /// is an object array whose element 0 is the eAdjustingMode and whose further elements are
        /// the table indexes. The setters' return values are discarded, so a failed write is not
        /// reported to the caller.
        /// </summary>
        private void AdjustmentCallback(object[] data)
        {
            object callback_parameter = data[0];
            object[] pass_through = (object[])data[1];
            eAdjustingMode mode = (eAdjustingMode)pass_through[0];
            switch (mode)
            {
                case eAdjustingMode.VOLTAGE_ADJ_DS:
                    {
                        // Unboxing requires the boxed objects to be exactly int. Any other boxed
                        // type throws InvalidCastException here and in every case below.
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationBPSVoltageDS((ushort)(select), (uint)(value));
                    }
                    break;
                case eAdjustingMode.VOLTAGE_ADJ_AS:
                    {
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationBPSVoltageAS((ushort)(select), (uint)(value));
                    }
                    break;
                // The two-dimensional modes read two indexes from the pass-through array: voltage
                // index at 1 and current index at 2.
                case eAdjustingMode.VOLTAGE_ADJ:
                    {
                        int value = (int)callback_parameter;
                        int selectV = (int)pass_through[1];
                        int selectC = (int)pass_through[2];
                        this.SetCalibrationBPSVoltage((ushort)(selectV), (ushort)(selectC), (uint)(value));
                    }
                    break;
                case eAdjustingMode.CURRENT_ADJ_DS:
                    {
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationBPSCurrentDS((ushort)(select), (uint)(value));
                    }
                    break;
                case eAdjustingMode.CURRENT_ADJ_AS:
                    {
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationBPSCurrentAS((ushort)(select), (uint)(value));
                    }
                    break;
                case eAdjustingMode.CURRENT_ADJ:
                    {
                        int value = (int)callback_parameter;
                        int selectV = (int)pass_through[1];
                        int selectC = (int)pass_through[2];
                        this.SetCalibrationBPSCurrent((ushort)(selectV), (ushort)(selectC), (uint)(value));
                    }
                    break;
                case eAdjustingMode.TRANSMITTER_ADJ_FET:
                    {
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationTransmitterVoltageFET((ushort)(select), (uint)(value));
                    }
                    break;
                case eAdjustingMode.TRANSMITTER_ADJ_OPA:
                    {
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationTransmitterVoltageOPA((ushort)(select), (uint)(value));
                    }
                    break;
                // The static and dynamic receiver threshold modes write through the same setter;
                // they differ only in how GetMeasurement2Callback measures the result.
                case eAdjustingMode.RECEIVER_THRESHOLD_STATIC:
                case eAdjustingMode.RECEIVER_THRESHOLD_DYNAMIC:
                    {
                        int value = (int)callback_parameter;
                        int select = (int)pass_through[1];
                        this.SetCalibrationReceiverThreshold((ushort)(select), (uint)(value));
                    }
                    break;
                // Any mode not listed writes nothing.
                default: return;
            }
        }
        /// <summary>
        /// Measurement callback for callers that do not need the extra result details; it passes a
        /// local reference and drops whatever is filled into it.
        /// </summary>
        private double? GetMeasurementCallback(object[] data)
        {
            object[] result_info = null;
            return GetMeasurement2Callback(data, ref result_info);
        }
        /// <summary>
        /// Measure half of the adjustment callbacks. data[0] is the eAdjustingMode, and the mode
        /// picks the quantity read back. It returns null when a measurement fails or the mode is
        /// unknown; only the dynamic receiver mode fills result_info.
        /// </summary>
        private double? GetMeasurement2Callback(object[] data, ref object[] result_info)
        {
            eAdjustingMode mode = (eAdjustingMode)data[0];
            switch (mode)
            {
                case eAdjustingMode.VOLTAGE_ADJ_DS:
                case eAdjustingMode.VOLTAGE_ADJ_AS:
                case eAdjustingMode.TRANSMITTER_ADJ_FET:
                case eAdjustingMode.TRANSMITTER_ADJ_OPA:
                case eAdjustingMode.VOLTAGE_ADJ:
                    {
                        double voltage = 0;
                        // All voltage-type modes share one voltage measurement, with null passed
                        // as MeasureVoltage's first argument.
                        bool done = MeasureVoltage(null, ref voltage);
                        if (done)
                        {
                            return voltage;
                        }
                        return null;
                    }
                case eAdjustingMode.CURRENT_ADJ_DS:
                case eAdjustingMode.CURRENT_ADJ_AS:
                case eAdjustingMode.CURRENT_ADJ:
                    {
                        double current = 0;
                        bool done = MeasureCurrent(null, ref current);
                        if (done)
                        {
                            return current;
                        }
                        return null;
                    }
                case eAdjustingMode.RECEIVER_THRESHOLD_STATIC:
                    {
                        bool receiver_level = false;
                        // The static threshold returns a two-state value, 1.0 when the receiver
                        // level reads true and 0.0 otherwise. This call has no failure case, so
                        // this mode never returns null.
                        receiver_level = GetCurrentReceiverLevel(true);
                        if (receiver_level)
                        {
                            return 1.0;
                        }
                        return 0.0;
                    }
                case eAdjustingMode.RECEIVER_THRESHOLD_DYNAMIC:
                    {
                        double h_l = 0.0;
                        double l_h = 0.0;
                        int min_h_l = 0;
                        int min_l_h = 0;
                        // Both edge timings and their minimum counts come back through ref
                        // parameters; the numeric arguments are passed as given.
                        bool done = MeasureSymmetry(400, 50, ref h_l, ref l_h, ref min_h_l, ref min_l_h);                        
                        GetCurrentReceiverLevel(true); // restore DALI-1 receiver
                        if (done)
                        {
                            // result_info is replaced only on success. On failure it keeps
                            // whatever the caller passed, which for GetMeasurementCallback is
                            // null.
                            result_info = new object[]{ h_l, l_h, min_h_l, min_l_h };
                            // The returned figure is the difference of the two timings: h_l 2.5
                            // and l_h 1.0 give 1.5, so a balanced receiver gives 0.
                            return h_l-l_h;
                        }
                        return null;
                    }
                default: return null;
            }
        }
        /// <summary>
        /// Toggles DigitalSwitch0 from a boxed bool in data[0]. Unlike SetDigitalSwitch, it writes
        /// the property directly with no API null check, frame ID or SetupWait/WaitForEnd, and does
        /// nothing for device types other than PBL and PBL2.
        /// </summary>
        private void ShortCircuitCallback(object[] data)
        {
            object callback_parameter = data[0];
            bool on = (bool)callback_parameter;
            if (CurrentConnectedIsPBL)
            {
                m_probit_device_data.DigitalSwitch0 = on;
            }
            else if (CurrentConnectedIsPBL2)
            {
                m_probit_device_data_pbl2.DigitalSwitch0 = on;
            }
        }
        /// <summary>
        /// Starts the PBL2 calibration on a worker thread. The nullable flags are stored as given
        /// for Calibrate_PBL2_Thread to read, and a call made while a run is active or with no API
        /// object does nothing and reports nothing.
        /// </summary>
        internal void StartCalibrationPBL2(string storing_path,
            bool? _do_calibration,
            bool? _do_calibration_bps,
            bool? _do_calibration_fet,
            bool? _do_calibration_opa,
            bool? _do_calibration_receiver,
            bool? _do_calibration_analog,
            bool? _do_calibration_scope,
            bool? _do_testing,
            bool _do_transmitter_testing_only)
        {
            if (false == ThreadRunning && null != m_probit_api)
            {
                // The storing path is assigned before the device-type check, so it changes even
                // when the run is refused below.
                this.calibration_storing_path = storing_path;

                if (CurrentConnectedIsPBL2)
                {
                    // user_calibration is cleared for this run before the thread starts.
                    user_calibration = false;

                    this.do_calibration = _do_calibration;
                    this.do_calibration_bps = _do_calibration_bps;
                    this.do_calibration_fet = _do_calibration_fet;
                    this.do_calibration_opa = _do_calibration_opa;
                    this.do_calibration_receiver = _do_calibration_receiver;
                    this.do_calibration_analog = _do_calibration_analog;
                    this.do_calibration_scope = _do_calibration_scope;
                    this.do_testing = _do_testing;
                    this.do_transmitter_testing_only = _do_transmitter_testing_only;

                    Thread calib_thread = new Thread(this.Calibrate_PBL2_Thread);
                    // A background thread does not keep the process alive on exit, so closing the
                    // application ends a running calibration.
                    calib_thread.IsBackground = true;
                    // ThreadRunning is set before Start so that a second call arriving meanwhile
                    // is already rejected; the setter also refreshes the user interface.
                    ThreadRunning = true;
                    calib_thread.Start();
                }
                else
                {
                    // Shown when the API exists and no run is active but the connected device is
                    // not a PBL2; no thread starts.
                    ShowInstruction("Selected calibration cannot be run (incompatible device or not connected).");

                }

                
            }
        }
    }
}
