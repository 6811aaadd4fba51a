/*
 * Keeps a local mirror of a device's switches, inputs, scope samples, supply settings and
 * calibration tables, and moves values between that mirror and the device through m_probit_api.
 * Read sends batches of value requests for one category, setting a frame ID derived from
 * cCalibration.CURRENT_FRAME_ID before each batch. UpdateDeviceValues takes a list of received
 * cDeviceData items and writes each valid one into its field while holding
 * m_device_data_change_lock. The property setters send one value to the device and then store it
 * locally, and Reset restores local start values without contacting the device. All device traffic
 * is skipped while m_probit_api is null.
 */
using System;
using System.Collections.Generic;
using GalvoDex;
using ProbitConstants.Probit;
using ProbitConstants.Probit.Defines;
using static ProbitConstants.Probit.Defines.cDeviceDataEnums;
using SupportLibrary.List;
using SupportLibrary.Numbers;
using SupportLibrary.Enum;


namespace Probit_Calibrator
{
    /// <summary>
    /// Fields are public so callers can read them directly. Array indexes always come from the
    /// parameter of a cDeviceData item, and the size constants below bound which parameters
    /// UpdateDeviceValues accepts.
    /// </summary>
    class cProbitDeviceDataPBL
    {
        /// <summary>
        /// Number of points in each BPS voltage table. Read's calibration pass requests indexes 0
        /// through 58 for both tables, and UpdateDeviceValues drops any index of 59 or more.
        /// </summary>
        public const int VOLTAGE_CURVE       = 59;
        /// <summary>
        /// Length of the two BPS current calibration arrays, so only low-byte indexes 0 and 1 are
        /// stored.
        /// </summary>
        public const int CURRENT_LIMIT       = 2;
        /// <summary>
        /// Length of every two-entry calibration array: the receiver threshold, the four analog
        /// references and the scope reference. The low byte of the parameter picks entry 0 or 1.
        /// </summary>
        public const int MIN_MAX             = 2;
        /// <summary>
        /// Six switches, matching the DigitalSwitch0 to DigitalSwitch5 properties and the six
        /// switch requests in Read.
        /// </summary>
        public const int NUM_DIG_SW          = 6;
        /// <summary>
        /// digital_in and digital_in_is_new share this length and the same index.
        /// </summary>
        public const int NUM_DIG_IN          = 8;
        /// <summary>
        /// analog_in and analog_in_is_new share this length and the same index.
        /// </summary>
        public const int NUM_ANA_IN          = 4;
        /// <summary>
        /// Size of scope_data. A ScopeData item is stored in it only when its full 16-bit parameter
        /// is below 32768.
        /// </summary>
        public const int NUM_SCOPE_DATA      = 32768;
        /// <summary>
        /// Parameter that selects the single current scope sample instead of an array slot. 0xFFFF
        /// is 65535, above NUM_SCOPE_DATA, so such an item never lands in scope_data and goes to
        /// scope_current_value instead.
        /// </summary>
        public const int SCOPE_CURRENT_VALUE_INDEX = 0xFFFF;

        /// <summary>
        /// Taken by Reset and UpdateDeviceValues, so a reset and a batch of received values never
        /// interleave. The property setters and getters do not take it. It is internal, so other
        /// code in the assembly can lock on it as well.
        /// </summary>
        internal object m_device_data_change_lock = new object();

        /// <summary>
        /// Written by the DigitalSwitch setters and by ReadWrite DigitalSwitch items.
        /// </summary>
        public bool[] digital_switch = new bool[NUM_DIG_SW];

        /// <summary>
        /// The flag is copied from the first value of each DigitalIn item. digital_in beside it
        /// takes the second value.
        /// </summary>
        public bool[] digital_in_is_new = new bool[NUM_DIG_IN];
        public bool[] digital_in = new bool[NUM_DIG_IN];

        /// <summary>
        /// Same pairing as the digital inputs: the flag comes from the first value of an AnalogIn
        /// item and the reading from the second.
        /// </summary>
        public bool[] analog_in_is_new = new bool[NUM_ANA_IN];
        public ushort[] analog_in = new ushort[NUM_ANA_IN];

        /// <summary>
        /// Has no public property. It changes only through Reset and through ReadWrite
        /// TestRunningLED items.
        /// </summary>
        public bool test_running_led;
        public bool external_trigger_port;

        /// <summary>
        /// One byte per scope slot, filled by ScopeData items whose parameter is the slot index.
        /// Read never requests these slots.
        /// </summary>
        public byte[] scope_data        = new byte[NUM_SCOPE_DATA];

        public bool supply_on_dut;
        public bool supply_on_dali;
        public bool dali_terminal_dut_connect;
        public bool dali_terminal_polarity_invert;
        public eSnubberSelect snubber_select;
        public eBPSStageSelect bps_stage_select;
        /// <summary>
        /// Taken from cVoltage.Voltage and cCurrent.Current when read back, and adjusted by the
        /// BPSVoltageLevel and BPSCurrentLimit setters before storing.
        /// </summary>
        public double bps_voltage_level;
        public double bps_current_limit;
        /// <summary>
        /// Two-entry BPS current calibration tables. A BPSCurrent item with high parameter byte 0
        /// fills bps_current_ds, and one with high byte 1 fills bps_current_as, at the slot given
        /// by the low byte.
        /// </summary>
        public uint[] bps_current_ds   = new uint[CURRENT_LIMIT];
        public uint[] bps_current_as   = new uint[CURRENT_LIMIT];
        /// <summary>
        /// Same scheme for the 59-point voltage tables. Parameter 0x0105 has low byte 5 and high
        /// byte 1, so it writes bps_voltage_as[5]. Parameter 5 writes bps_voltage_ds[5].
        /// </summary>
        public uint[] bps_voltage_ds   = new uint[VOLTAGE_CURVE];
        public uint[] bps_voltage_as   = new uint[VOLTAGE_CURVE];
        public double transmitter_high_voltage_level;
        public double transmitter_low_voltage_level;
        /// <summary>
        /// Raw bytes with no scaling. Reset sets them to 8 and 6, and ReadWrite items overwrite
        /// them.
        /// </summary>
        public byte basic_stage_rise_time;
        public byte basic_stage_fall_time;
        public double receiver_threshold_voltage_level;
        /// <summary>
        /// Two calibration entries. Only the low parameter byte chooses the slot, so parameters
        /// 0x0001 and 0x0101 both write entry 1.
        /// </summary>
        public uint[] receiver_threshold_voltage = new uint[MIN_MAX];
        /// <summary>
        /// No property writes this. It changes through Reset and through the single WriteOnly id
        /// mirrored by UpdateDeviceValues.
        /// </summary>
        public double current_transmitter_voltage_level;
        /// <summary>
        /// One reference pair per analog input. The high parameter byte (0 to 3) picks the array
        /// and the low byte picks entry 0 or 1, so parameter 0x0201 writes analog_in_reference2[1].
        /// </summary>
        public ushort[] analog_in_reference0 = new ushort[MIN_MAX];
        public ushort[] analog_in_reference1 = new ushort[MIN_MAX];
        public ushort[] analog_in_reference2 = new ushort[MIN_MAX];
        public ushort[] analog_in_reference3 = new ushort[MIN_MAX];
        /// <summary>
        /// Two scope reference bytes, indexed by the low parameter byte alone.
        /// </summary>
        public byte[] scope_reference = new byte[MIN_MAX];
        /// <summary>
        /// Filled only by a ScopeData item whose parameter equals SCOPE_CURRENT_VALUE_INDEX.
        /// </summary>
        public byte scope_current_value;
        /// <summary>
        /// Set from the cBool of a ReadOnly CurrentReceiverLevel item.
        /// </summary>
        public bool current_receiver_level;

        /// <summary>
        /// When null, Read, GetDeviceDataValue, SetDeviceDataValue and SetCalibrationDataValue send
        /// nothing. The property setters still update their local fields in that case.
        /// </summary>
        internal cProbitAPI m_probit_api;

        #region Methods
        #region internal
        /// <summary>
        /// Restores every mirrored field to its start value inside the lock. Nothing is sent to the
        /// device, so the mirror and the device can differ afterwards until values are read back or
        /// the setters are used.
        /// </summary>
        internal void                         Reset()
        {
            lock (m_device_data_change_lock)
            {
                test_running_led                   = false;
                external_trigger_port              = false;
                for (int index = 0; index < NUM_DIG_SW; index++)
                {
                    digital_switch [index]         = false;
                }
                for (int index = 0; index < NUM_DIG_IN; index++)
                {
                    digital_in_is_new [index]      = false;
                    digital_in [index]             = false;
                }
                for (int index = 0; index < NUM_ANA_IN; index++)
                {
                    analog_in_is_new [index]          = false;
                    analog_in [index]                 = 0;
                }
                // All 32768 scope bytes are cleared one by one, so samples from before the reset
                // cannot remain in slots that are not refreshed.
                for (int index = 0; index < NUM_SCOPE_DATA; index++)
                {
                    scope_data [index]             = 0;
                }
                supply_on_dut                   = false;
                supply_on_dali                  = false;
                dali_terminal_dut_connect       = false;
                dali_terminal_polarity_invert   = false;

                // These non-zero defaults are local start values only. They are replaced when
                // UpdateDeviceValues applies the matching device items.
                snubber_select                  = eSnubberSelect.eSnubberSelect_Off;
                bps_stage_select                = eBPSStageSelect.eBPSStageSelect_Basic;
                bps_voltage_level               = 16.0;
                bps_current_limit               = 230.0;
                // The BPS current and voltage calibration tables start as all zeros, and stay that
                // way until Calibration items are applied.
                for (int index = 0; index < CURRENT_LIMIT; index++)
                {
                    bps_current_ds [index]         = 0; 
                    bps_current_as [index]         = 0; 
                }
                for (int index = 0; index < VOLTAGE_CURVE; index++)
                {
                    bps_voltage_ds [index]         = 0; 
                    bps_voltage_as [index]         = 0; 
                }
                transmitter_high_voltage_level  = 16;
                transmitter_low_voltage_level   = 0;
                basic_stage_rise_time           = 8;
                basic_stage_fall_time           = 6;
                receiver_threshold_voltage_level = 8;
                // The receiver threshold pair and the reference pairs below are zeroed. Unlike
                // receiver_threshold_voltage_level, they have no non-zero default.
                for (int index = 0; index < MIN_MAX; index++)
                {
                    receiver_threshold_voltage [index] = 0; 
                }
                
                for (int index = 0; index < MIN_MAX; index++)
                {
                    scope_reference [index]         = 0; 
                    analog_in_reference0 [index]    = 0; 
                    analog_in_reference1 [index]    = 0; 
                    analog_in_reference2 [index]    = 0; 
                    analog_in_reference3 [index]    = 0; 
                }
                current_transmitter_voltage_level = 16;
                scope_current_value             = 0;
                current_receiver_level          = false;
            }
        }
        /// <summary>
        /// Applies a batch of received values to the mirror and reports whether anything was
        /// accepted. A null list returns false without taking the lock. The result becomes true
        /// once any valid item with one of the four handled categories is seen, even if its id has
        /// no case or its index is out of range. So true means a known category arrived, not that a
        /// field changed.
        /// </summary>
        internal bool                         UpdateDeviceValues(
            List<ProbitConstants.Probit.Defines.cDeviceData>  device_data_values)
        {
            // Stays false for a null or empty list, or for a list whose items are all invalid or
            // of an unhandled category.
            bool values_updated = false;
            if (device_data_values != null)
            {
                // The whole batch is applied under the lock, so Reset cannot run halfway through
                // it. If an item throws, for example because an as-cast yields null and reading
                // m_value then throws NullReferenceException, the lock statement releases the
                // lock. Items already applied stay applied and the rest of the list is not
                // processed.
                lock (m_device_data_change_lock)
                {
                    // iterate through supplied device data values
                    foreach (var device_data_value in device_data_values)
                    {
                        // update local values, which are valid
                        if (device_data_value.IsValid())
                        {
                            // A category with no case here skips the item and leaves
                            // values_updated as it was.
                            switch (device_data_value.m_data_type.m_category)
                            {
                                case eDeviceDataCategory.eDeviceData_ReadWrite:
                                    // The raw id is converted to the ReadWrite enum, with
                                    // eDeviceDataID_Undefined as the second argument. An id that
                                    // reaches no case below leaves every field unchanged.
                                    eDeviceDataID_ReadWrite id_rw = cEnum.GetEnum(
                                        device_data_value.m_data_type.m_id,
                                        eDeviceDataID_ReadWrite.eDeviceDataID_Undefined);
                                    switch (id_rw)
                                    {
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_TestRunningLED:
                                            // Single-value items read m_values[0]. The wrapper
                                            // type expected differs per id (cBool here, then
                                            // cUChar, cVoltage, cCurrent or cTVoltage below) and
                                            // has to match what arrives, or the member access
                                            // throws.
                                            test_running_led = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_ExternalTriggerPort:
                                            external_trigger_port = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch:
                                            // The full 16-bit parameter is compared, unlike
                                            // DigitalIn which masks it to the low byte. Parameter
                                            // 3 sets digital_switch[3], while 0x0103 (259) is
                                            // ignored.
                                            ushort parameter_dd = device_data_value.m_data_type.m_parameters;
                                            if (parameter_dd < NUM_DIG_SW)
                                            {
                                                digital_switch[parameter_dd] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            }
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDUT:
                                            supply_on_dut = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDALI:
                                            supply_on_dali = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_DALITerminalDUTConnect:
                                            dali_terminal_dut_connect = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_DALITerminalPolarityInvert:
                                            dali_terminal_polarity_invert = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_SnubberSelect:
                                            // Snubber and stage values arrive as one byte and are
                                            // mapped to their enums. The second argument differs:
                                            // eSnubberSelect_Undefined for the snubber and
                                            // eBPSStageSelect_Off for the stage.
                                            snubber_select = cEnum.GetEnum((device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value, eSnubberSelect.eSnubberSelect_Undefined);
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_BPSStageSelect:
                                            bps_stage_select = cEnum.GetEnum((device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value, eBPSStageSelect.eBPSStageSelect_Off);
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_BPSVoltageLevel:
                                            bps_voltage_level = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cVoltage).Voltage;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_BPSCurrentLimit:
                                            bps_current_limit = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cCurrent).Current;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_TransmitterHighLevel:
                                            transmitter_high_voltage_level = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cVoltage).Voltage;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_TransmitterLowLevel:
                                            transmitter_low_voltage_level = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cVoltage).Voltage;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_BasicStageRiseTime:
                                            basic_stage_rise_time = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_BasicStageFallTime:
                                            basic_stage_fall_time = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value;
                                            break;
                                        case eDeviceDataID_ReadWrite.eDeviceDataID_ReceiverThresholdVoltageLevel:
                                            // The receiver threshold level arrives wrapped in
                                            // cTVoltage, not cVoltage like the other voltage
                                            // levels.
                                            receiver_threshold_voltage_level = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cTVoltage).Voltage;
                                            break;
                                    }
                                    // This is set after the inner switch, so it becomes true for
                                    // any valid ReadWrite item, whether or not its id matched.
                                    values_updated = true;
                                    break;
                                case eDeviceDataCategory.eDeviceData_WriteOnly:
                                    eDeviceDataID_WriteOnly id_wo = cEnum.GetEnum(
                                        device_data_value.m_data_type.m_id,
                                        eDeviceDataID_WriteOnly.eDeviceDataID_Undefined);
                                    switch(id_wo)
                                    {
                                        case eDeviceDataID_WriteOnly.eDeviceDataID_CurrentTransmitterLevel:
                                            // This is the only WriteOnly id stored locally. Read's
                                            // WriteOnly request returns it here.
                                            current_transmitter_voltage_level = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cVoltage).Voltage;
                                            break;
                                    }
                                    values_updated = true;
                                    break;
                                case eDeviceDataCategory.eDeviceData_ReadOnly:
                                    eDeviceDataID_ReadOnly id_ro = cEnum.GetEnum(
                                        device_data_value.m_data_type.m_id,
                                        eDeviceDataID_ReadOnly.eDeviceDataID_Undefined);
                                    switch (id_ro)
                                    {
                                        case eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn:
                                            // Only the low byte of the parameter selects the
                                            // input, so the 0x0100 to 0x0107 parameters that Read
                                            // sends map to indexes 0 to 7; for example, 0x0103
                                            // gives input 3. The first value is a cBool flag and
                                            // the second is the input level.
                                            byte parameter_di = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            // The first value is read with a direct cast before
                                            // the range check. A non-cBool value therefore throws
                                            // InvalidCastException even when the input index is
                                            // out of range.
                                            Boolean value_update = ((ProbitConstants.Probit.Defines.cBool)device_data_value.m_values[0]).m_value;
                                            if (parameter_di < NUM_DIG_IN)
                                            {
                                                digital_in_is_new[parameter_di] = value_update;
                                                digital_in[parameter_di] = (device_data_value.m_values[1] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            }
                                            break;
                                        case eDeviceDataID_ReadOnly.eDeviceDataID_AnalogIn:
                                            byte parameter_ai = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            // Same layout as DigitalIn, but the second value is a
                                            // cUShort reading. Parameter 0x0102 stores into
                                            // analog_in[2].
                                            Boolean valueai_update = ((ProbitConstants.Probit.Defines.cBool)device_data_value.m_values[0]).m_value;
                                            if (parameter_ai < NUM_ANA_IN)
                                            {
                                                analog_in_is_new[parameter_ai] = valueai_update;
                                                analog_in[parameter_ai] = (device_data_value.m_values[1] as ProbitConstants.Probit.Defines.cUShort).m_value;
                                            }
                                            break;
                                        case eDeviceDataID_ReadOnly.eDeviceDataID_ScopeData:
                                            // A parameter passes at most one of the two tests
                                            // below. Values 0 to 32767 address scope_data, 65535
                                            // addresses scope_current_value, and anything in
                                            // between is dropped.
                                            ushort parameter_sd = (device_data_value.m_data_type.m_parameters);
                                            if (parameter_sd < NUM_SCOPE_DATA)
                                            {
                                                scope_data[parameter_sd] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value;
                                            }
                                            if (parameter_sd == SCOPE_CURRENT_VALUE_INDEX)
                                            {
                                                scope_current_value = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value;
                                            }
                                            break;
                                        case eDeviceDataID_ReadOnly.eDeviceDataID_CurrentReceiverLevel:
                                            current_receiver_level = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cBool).m_value;
                                            break;
                                    }
                                    values_updated = true;
                                    break;
                                // Calibration parameters pack two indexes: the low byte is the
                                // entry and the high byte selects the table or input where one is
                                // needed. Table values are unsigned 32-bit numbers from cULong;
                                // the references use cUShort and cUChar.
                                case eDeviceDataCategory.eDeviceData_Calibration:
                                    eDeviceDataID_Calibration id_c = cEnum.GetEnum(
                                        device_data_value.m_data_type.m_id,
                                        eDeviceDataID_Calibration.eDeviceDataID_Undefined);
                                    switch (id_c)
                                    {
                                        case eDeviceDataID_Calibration.eDeviceDataID_BPSCurrent:
                                        {
                                            byte o_index = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            byte mm_index = (byte)((device_data_value.m_data_type.m_parameters >> 8) & 0xFF);

                                            // A high byte other than 0 or 1 matches neither test,
                                            // and the item changes nothing.
                                            if (mm_index == 0 && o_index < CURRENT_LIMIT)
                                            {
                                                bps_current_ds[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cULong).m_value;
                                            }
                                            if (mm_index == 1 && o_index < CURRENT_LIMIT)
                                            {
                                                bps_current_as[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cULong).m_value;
                                            }
                                        }
                                        break;
                                        case eDeviceDataID_Calibration.eDeviceDataID_BPSVoltage:
                                        {
                                            byte o_index = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            byte mm_index = (byte)((device_data_value.m_data_type.m_parameters >> 8) & 0xFF);
                                            // Voltage entries run from 0 to 58. Parameter 0x013A
                                            // (low 58, high 1) writes bps_voltage_as[58], while
                                            // 0x013B (low 59) is dropped.
                                            if (mm_index == 0 && o_index < VOLTAGE_CURVE)
                                            {
                                                bps_voltage_ds[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cULong).m_value;
                                            }
                                            if (mm_index == 1 && o_index < VOLTAGE_CURVE)
                                            {
                                                bps_voltage_as[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cULong).m_value;
                                            }
                                        }
                                        break;
                                        case eDeviceDataID_Calibration.eDeviceDataID_ReceiverThresholdVoltage:
                                        {
                                            byte o_index = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            byte mm_index = (byte)((device_data_value.m_data_type.m_parameters >> 8) & 0xFF);
                                            // Only the low byte is checked here, so both 0x0000
                                            // and 0x0100 write entry 0.
                                            if (o_index < MIN_MAX)
                                            {
                                                receiver_threshold_voltage[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cULong).m_value;
                                            }
                                        }
                                        break;
                                        case eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference:
                                        {
                                            byte o_index = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            byte p_index = (byte)((device_data_value.m_data_type.m_parameters >> 8) & 0xFF);
                                            // The high byte picks which of the four reference
                                            // arrays is written and the low byte picks entry 0 or
                                            // 1. A high byte of 4 or more matches no test.
                                            if (p_index == 0 && o_index < MIN_MAX)
                                            {
                                                analog_in_reference0[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUShort).m_value;
                                            }
                                            if (p_index == 1 && o_index < MIN_MAX)
                                            {
                                                analog_in_reference1[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUShort).m_value;
                                            }
                                            if (p_index == 2 && o_index < MIN_MAX)
                                            {
                                                analog_in_reference2[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUShort).m_value;
                                            }
                                            if (p_index == 3 && o_index < MIN_MAX)
                                            {
                                                analog_in_reference3[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUShort).m_value;
                                            }
                                        }
                                        break;
                                        case eDeviceDataID_Calibration.eDeviceDataID_ScopeReference:
                                        {
                                            byte o_index = (byte)(device_data_value.m_data_type.m_parameters & 0xFF);
                                            byte p_index = (byte)((device_data_value.m_data_type.m_parameters >> 8) & 0xFF);
                                            // As with the receiver threshold, only the low byte is
                                            // checked. The value is a single cUChar byte.
                                            if (o_index < MIN_MAX)
                                            {
                                                scope_reference[o_index] = (device_data_value.m_values[0] as ProbitConstants.Probit.Defines.cUChar).m_value;
                                            }
                                        }
                                        break;
                                        // Unknown calibration ids land here and change nothing,
                                        // but values_updated still becomes true below.
                                        default:
                                        break;
                                    }
                                    values_updated = true;
                                    break;
                            }
                        }
                    }
                }
            }
            // Reports whether any valid, handled-category item was seen. It does not report
            // whether a field actually changed.
            return values_updated;
        }
        /// <summary>
        /// Asks the device for every mirrored value of one category. It writes no field itself; the
        /// mirror changes when received items are given to UpdateDeviceValues. SetFrameID is called
        /// before each batch with CURRENT_FRAME_ID plus 0, 1 or 2. Every case ends on the plain
        /// CURRENT_FRAME_ID, so later single requests go out under that ID. A category without a
        /// case sends nothing.
        /// </summary>
        internal void                         Read(eDeviceDataCategory category)
        {
            if (m_probit_api != null)
            {
                switch (category)
                {
                    case eDeviceDataCategory.eDeviceData_ReadWrite:
                        {
                            // First ReadWrite batch, under frame ID + 1, has ten items: the LED,
                            // the trigger port, all six switches and both supply flags. The
                            // switches use parameters 0 to 5, which pass the full-parameter check
                            // in UpdateDeviceValues.
                            m_probit_api.SetFrameID((ushort)(cCalibration.CURRENT_FRAME_ID + 1));
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_TestRunningLED)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_ExternalTriggerPort)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch, 0)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch, 1)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch, 2)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch, 3)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch, 4)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch, 5)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDUT)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDALI)
                            );
                            // Second batch, under the base frame ID, covers the remaining eleven
                            // ReadWrite values, from the DALI terminal settings through the rise
                            // time.
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DALITerminalDUTConnect)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DALITerminalPolarityInvert)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_SnubberSelect)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BPSStageSelect)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BPSVoltageLevel)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BPSCurrentLimit)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_TransmitterHighLevel)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_TransmitterLowLevel)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_ReceiverThresholdVoltageLevel)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BasicStageFallTime)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BasicStageRiseTime)
                            );
                        }
                        break;
                    case eDeviceDataCategory.eDeviceData_WriteOnly:
                        {
                            // WriteOnly has one mirrored value, so a single request is sent.
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)eDeviceDataID_WriteOnly.eDeviceDataID_CurrentTransmitterLevel)
                            );
                        }
                        break;
                    case eDeviceDataCategory.eDeviceData_ReadOnly:
                        {
                            // The eight digital inputs go out with parameters 0x0100 to 0x0107.
                            // UpdateDeviceValues keeps only the low byte, so the replies land in
                            // indexes 0 to 7.
                            m_probit_api.SetFrameID((ushort)(cCalibration.CURRENT_FRAME_ID + 1));
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0100)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0101)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0102)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0103)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0104)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0105)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0106)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_DigitalIn, 0x0107));
                            // The analog inputs, the current scope sample and the receiver level
                            // share the base-frame batch. The current scope sample uses parameter
                            // 0xFFFF, not an array slot, and the scope_data array itself is not
                            // requested.
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_AnalogIn, 0x0100)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_AnalogIn, 0x0101)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_AnalogIn, 0x0102)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_AnalogIn, 0x0103)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_ScopeData, SCOPE_CURRENT_VALUE_INDEX)
                                , new cDeviceDataType(category, (ushort)eDeviceDataID_ReadOnly.eDeviceDataID_CurrentReceiverLevel));
                            break;
                        }
                    case eDeviceDataCategory.eDeviceData_Calibration:
                        {
                            // The voltage tables take 59 requests under frame ID + 2, each
                            // carrying one point of both tables: parameter i for the ds table and
                            // 0x0100|i for the as table. For i = 10, the two parameters are 10 and
                            // 0x010A.
                            m_probit_api.SetFrameID((ushort)(cCalibration.CURRENT_FRAME_ID + 2));
                            for (ushort i = 0; i < VOLTAGE_CURVE; i++)
                            {
                                m_probit_api.GetDeviceDataValue(
                                      new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_BPSVoltage, i)
                                    , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_BPSVoltage, (ushort)(0x0100 | i))
                                    );
                            }
                            // The four BPS current entries (high byte 0 or 1, low byte 0 or 1) and
                            // both receiver threshold entries share one request under frame ID +
                            // 1.
                            m_probit_api.SetFrameID((ushort)(cCalibration.CURRENT_FRAME_ID + 1));
                            m_probit_api.GetDeviceDataValue(
                                  new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_BPSCurrent, 0x0000 | 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_BPSCurrent, 0x0000 | 1)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_BPSCurrent, 0x0100 | 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_BPSCurrent, 0x0100 | 1)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_ReceiverThresholdVoltage, 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_ReceiverThresholdVoltage, 1)
                                );
                            // All eight ADC reference entries go out under the base frame ID, with
                            // high byte 0 to 3 selecting the input and low byte 0 or 1 the entry.
                            // The two scope reference entries go in the same request.
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                  new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0000 | 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0000 | 1)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0100 | 0), new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0100 | 1)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0200 | 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0200 | 1)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0300 | 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_AnalogInADCReference, 0x0300 | 1)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_ScopeReference, 0 | 0)
                                , new cDeviceDataType(eDeviceDataCategory.eDeviceData_Calibration, (ushort)eDeviceDataID_Calibration.eDeviceDataID_ScopeReference, 0 | 1)
                                );
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends one value, or several, to the device under the base frame ID. The values array is
        /// wrapped into a list and packed with the category, id and optional parameter by
        /// cDeviceData.CreateFromList. The mirror is not touched here, so each property setter
        /// stores its own field after calling this.
        /// </summary>
        internal void                         SetDeviceDataValue(
            eDeviceDataCategory category     // see enum eDeviceDataCategory
            , ushort id                      // see enum eDeviceDataIDs_xxxx individual lists
            , ushort? parameter              // optional
            , params object[] values)          // optional
        {
            if (m_probit_api != null)
            {
                m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                m_probit_api.SetDeviceDataValue(
                    cDeviceData.CreateFromList(
                        category
                        , id
                        , parameter
                        , cList<object>.CreateList(values)));
            }
        }

        /// <summary>
        /// Requests one value under the base frame ID. Leave the parameter null for ids that
        /// address a single value. This method writes no field; the answer reaches the mirror only
        /// through UpdateDeviceValues.
        /// </summary>
        internal void                         GetDeviceDataValue(
            eDeviceDataCategory category     // see enum eDeviceDataCategory
            , ushort id                      // see enum eDeviceDataIDs_xxxx individual lists
            , ushort? parameter = null       // optional
            )
        {
            if (m_probit_api != null)
            {
                m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                m_probit_api.GetDeviceDataValue(
                    new cDeviceDataType(
                        category
                        , id
                        , parameter
                        ));
            }
        }
        /// <summary>
        /// Shortcut for writing one Calibration-category value. It sets the base frame ID, and
        /// SetDeviceDataValue sets the same ID again, so the ID used is unchanged.
        /// </summary>
        internal void                         SetCalibrationDataValue(
            eDeviceDataID_Calibration id     // see enum eDeviceDataIDs_xxxx individual lists
            , ushort? parameter              // optional
            , object value)
        {
            if (m_probit_api != null)
            {
                m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_Calibration
                    , (ushort)id
                    , parameter
                    , value);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each setter below sends the new value first and then writes the local field without
        /// taking the lock. The field is updated even when m_probit_api is null and nothing was
        /// sent. Getters return the mirror only and do not query the device.
        /// </summary>
        public bool                           ExternalTriggerPort
        {
            set
            {
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_ExternalTriggerPort
                    , null
                    , value);
                external_trigger_port = value;
            }
            get
            {
                return external_trigger_port;
            }
        }

        public bool                           DigitalSwitch0
        {
            set
            {
                // A switch write carries two values, the new state followed by false. The other
                // boolean settings carry only the state.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch
                    , 0
                    , value, false);
                digital_switch[0] = value;
            }
            get
            {
                return digital_switch[0];
            }
        }
        public bool                           DigitalSwitch1
        {
            set
            {
                // Same two-value write as DigitalSwitch0, for switch 1.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch
                    , 1
                    , value, false);
                digital_switch[1] = value;
            }
            get
            {
                return digital_switch[1];
            }
        }
        public bool                           DigitalSwitch2
        {
            set
            {
                // Same two-value write, for switch 2.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch
                    , 2
                    , value, false);
                digital_switch[2] = value;
            }
            get
            {
                return digital_switch[2];
            }
        }
        public bool                           DigitalSwitch3
        {
            set
            {
                // Same two-value write, for switch 3.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch
                    , 3
                    , value, false);
                digital_switch[3] = value;
            }
            get
            {
                return digital_switch[3];
            }
        }
        public bool                           DigitalSwitch4
        {
            set
            {
                // Same two-value write, for switch 4.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch
                    , 4
                    , value, false);
                digital_switch[4] = value;
            }
            get
            {
                return digital_switch[4];
            }
        }
        public bool                           DigitalSwitch5
        {
            set
            {
                // Same two-value write, for switch 5, the last index NUM_DIG_SW allows.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DigitalSwitch
                    , 5
                    , value, false);
                digital_switch[5] = value;
            }
            get
            {
                return digital_switch[5];
            }
        }
        public bool                           SupplyOnDUT
        {
            set
            {
                // Single-value write. The local flag is set regardless of whether the send
                // happened.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDUT
                    , null
                    , value);
                supply_on_dut = value;
            }
            get
            {
                return supply_on_dut;
            }
        }
        public bool                           SupplyOnDALI
        {
            set
            {
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDALI
                    , null
                    , value);
                supply_on_dali = value;
            }
            get
            {
                return supply_on_dali;
            }
        }
        public bool                           DALITerminalDUTConnect
        {
            set
            {
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DALITerminalDUTConnect
                    , null
                    , value);
                dali_terminal_dut_connect = value;
            }
            get
            {
                return dali_terminal_dut_connect;
            }
        }
        public bool                           DALITerminalPolarityInvert
        {
            set
            {
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_DALITerminalPolarityInvert
                    , null
                    , value);
                dali_terminal_polarity_invert = value;
            }
            get
            {
                return dali_terminal_polarity_invert;
            }
        }
        public eSnubberSelect                 SnubberSelect
        {
            set
            {
                // Enums are sent as their byte value, the same width UpdateDeviceValues reads back
                // through cUChar.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_SnubberSelect
                    , null
                    , (byte)value);
                snubber_select = value;
            }
            get
            {
                return snubber_select;
            }
        }
        public eBPSStageSelect                BPSStageSelect
        {
            set
            {
                // Sent as a byte, like SnubberSelect.
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BPSStageSelect
                    , null
                    , (byte)value);
                bps_stage_select = value;
            }
            get
            {
                return bps_stage_select;
            }
        }
        public double                         BPSVoltageLevel
        {
            set
            {
                // The level is rounded to two decimals before cNumbers.Clip is applied with 22.5
                // and -6.5. The adjusted value is both sent and stored, so the getter returns it
                // rather than the caller's input.
                value = cNumbers.Round(value, 2);
                value = cNumbers.Clip(value, 22.5, -6.5);
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BPSVoltageLevel
                    , null
                    , value);
                bps_voltage_level = value;
            }
            get
            {
                return bps_voltage_level;
            }
        }
        public double                         BPSCurrentLimit
        {
            set
            {
                // Rounded to a whole number first, then passed through cNumbers.Clip with the
                // extra arguments shown. The result is what is sent and stored.
                value = cNumbers.Round(value, 0);
                value = cNumbers.Clip(value, 300, 100, 300, 8, 0);
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_BPSCurrentLimit
                    , null
                    , value);
                bps_current_limit = value;
            }
            get
            {
                return bps_current_limit;
            }
        }
        public double                         TransmitterHighLevel
        {
            set
            {
                // Transmitter levels keep one decimal place, coarser than the BPS voltage level,
                // and use the same 22.5 and -6.5 Clip arguments.
                value = cNumbers.Round(value, 1);
                value = cNumbers.Clip(value, 22.5, -6.5);
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_TransmitterHighLevel
                    , null
                    , value);
                transmitter_high_voltage_level = value;
            }
            get
            {
                return transmitter_high_voltage_level;
            }
        }
        public double                         TransmitterLowLevel
        {
            set
            {
                // Same rounding and Clip arguments as TransmitterHighLevel, applied to the low
                // level.
                value = cNumbers.Round(value, 1);
                value = cNumbers.Clip(value, 22.5, -6.5);
                SetDeviceDataValue(
                    eDeviceDataCategory.eDeviceData_ReadWrite
                    , (ushort)eDeviceDataID_ReadWrite.eDeviceDataID_TransmitterLowLevel
                    , null
                    , value);
                transmitter_low_voltage_level = value;
            }
            get
            {
                return transmitter_low_voltage_level;
            }
        }
        /// <summary>
        /// Input getters return the last stored level. The matching digital_in_is_new flag is not
        /// exposed or cleared by these getters.
        /// </summary>
        public bool                           DigitalIn0
        {
            get
            {
                return digital_in[0];
            }
        }
        public bool                           DigitalIn1
        {
            get
            {
                return digital_in[1];
            }
        }
        public bool                           DigitalIn2
        {
            get
            {
                return digital_in[2];
            }
        }
        public bool                           DigitalIn3
        {
            get
            {
                return digital_in[3];
            }
        }
        public bool                           DigitalIn4
        {
            get
            {
                return digital_in[4];
            }
        }
        public bool                           DigitalIn5
        {
            get
            {
                return digital_in[5];
            }
        }
        public bool                           DigitalIn6
        {
            get
            {
                return digital_in[6];
            }
        }
        public bool                           DigitalIn7
        {
            get
            {
                return digital_in[7];
            }
        }
        /// <summary>
        /// Raw 16-bit readings from the last AnalogIn items. The analog_in_reference arrays are not
        /// applied to them here.
        /// </summary>
        public ushort                         AnalogIn0
        {
            get
            {
                return analog_in[0];
            }
        }
        public ushort                         AnalogIn1
        {
            get
            {
                return analog_in[1];
            }
        }
        public ushort                         AnalogIn2
        {
            get
            {
                return analog_in[2];
            }
        }
        public ushort                         AnalogIn3
        {
            get
            {
                return analog_in[3];
            }
        }
        /// <summary>
        /// Last value from a ScopeData item with parameter 0xFFFF, which Read requests in its
        /// ReadOnly batch.
        /// </summary>
        public byte                           ScopeCurrentValue
        {
            get
            {
                return scope_current_value;
            }
        }
        #endregion
        #endregion
    }
}
