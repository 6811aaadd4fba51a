/*
 * Keeps a local copy of one device's settings, live readings and calibration tables, and moves
 * values between that copy and the device through the attached cProbitAPI. Read sends batches of
 * get requests for one data category. UpdateDeviceValues takes lists of received cDeviceData
 * entries and routes each one, by category, id and packed parameter bytes, into the matching field
 * or table slot. The setter properties work in the other direction: each sends its value through
 * SetDeviceDataValue and then overwrites the local field. Reset and UpdateDeviceValues share
 * m_device_data_change_lock. The static helpers turn table indices into volts and milliamp-style
 * steps, and ToString dumps the calibration tables as text.
 */
using System.Collections.Generic;

using ProbitConstants.Probit.Defines;

using GalvoDex;

using SupportLibrary.Enum;
using SupportLibrary.List;
using SupportLibrary.Numbers;

namespace Probit_Calibrator
{
    /// <summary>
    /// Holds four groups of state that UpdateDeviceValues fills: read-write settings, write-only
    /// values, read-only readings with their is-new flags, and calibration tables indexed by the
    /// bytes of each entry's parameter. Every array is allocated once in its field initialiser,
    /// sized by a constant. Afterwards it is only cleared or written in place, never replaced, so a
    /// reference handed out, such as the one from ScopeData, keeps pointing at the live data.
    /// </summary>
    internal class cProbitDeviceDataPBL2
    {
        /// <summary>
        /// Reset and UpdateDeviceValues lock on this object, so a reset and an incoming batch
        /// cannot interleave field by field. Read, ToString, the property accessors and the Set/Get
        /// helpers do not take it.
        /// </summary>
        internal object m_device_data_change_lock = new object();
        public bool test_running_led;
        public bool external_trigger_port;
        /// <summary>
        /// Filled together with external_trigger_port and the parameter below from one
        /// DATA_EXTERNAL_TRIGGER_PORT entry. That entry's three values are, in order, the port
        /// flag, the mode as a byte and a ushort parameter.
        /// </summary>
        public cDeviceDataEnums.eExternalTriggerCouplingMode external_trigger_coupling_mode;
        public ushort external_trigger_coupling_mode_parameter;
        /// <summary>
        /// Indexed by the full 16-bit parameter of DATA_DIGITAL_OUT entries. Entries whose index is
        /// not below NUM_DIG_OUT are ignored, so the array never grows or overflows.
        /// </summary>
        public bool[] digital_out = new bool[NUM_DIG_OUT];
        /// <summary>
        /// Indexed the same way from DATA_DIGITAL_SWITCH entries, bounded by NUM_DIG_SW.
        /// </summary>
        public bool[] digital_switch = new bool[NUM_DIG_SW];
        public cDeviceDataEnums.eMainsStageSelect mains_stage_select;
        public bool supply_on_dut;
        public bool dali_terminal_dut_connect;
        public bool dali_terminal_polarity_invert;
        public cDeviceDataEnums.eBPSStageSelect bps_stage_select;
        public double bps_voltage_level;
        public double bps_current_limit;
        public cDeviceDataEnums.eTransmitterStageSelect transmitter_stage_select;
        public double transmitter_high_voltage_level;
        public double transmitter_low_voltage_level;
        public double receiver_threshold_voltage_level;
        public cDeviceDataEnums.eReferenceSinkStageSelect reference_sink_stage_select;
        public double current_transmitter_voltage_level;
        /// <summary>
        /// Static, so one value is shared by every instance. Reset, an update or the setter on any
        /// instance changes what CurrentMeasurePortForceBridge returns on all of them.
        /// </summary>
        public static bool current_measure_port_force_bridge;
        /// <summary>
        /// Each is-new slot is written from value 0 of the same DATA_DIGITAL_IN entry whose value 1
        /// goes into digital_in at the same index. Both slots are therefore always set together,
        /// and Reset clears both.
        /// </summary>
        public bool[] digital_in_is_new = new bool[NUM_DIG_IN];
        public bool[] digital_in = new bool[NUM_DIG_IN];
        public bool[] analog_in_is_new = new bool[NUM_ANA_IN];
        public ushort[] analog_in = new ushort[NUM_ANA_IN];
        /// <summary>
        /// Receives DATA_ANALOG_IN entries whose low parameter byte equals ANA_IN_DALI_BUS_INDEX,
        /// kept apart from the two regular analog inputs.
        /// </summary>
        public bool analog_in_dali_bus_is_new;
        public ushort analog_in_dali_bus;
        /// <summary>
        /// Holds 32768 bytes addressed directly by the full 16-bit parameter of DATA_SCOPE entries.
        /// Only parameters below NUM_SCOPE_DATA reach it, and the READ_ONLY batch in Read asks only
        /// for SCOPE_CURRENT_VALUE_INDEX, which goes to scope_current_value instead.
        /// </summary>
        public byte[] scope_data = new byte[NUM_SCOPE_DATA];
        public byte scope_current_value;
        /// <summary>
        /// Marks the first BPS row that has a current calibration. UpdateDeviceValues drops
        /// DATA_BPS_CURRENT entries for rows 0 and 1, Read asks only for voltage values on those
        /// rows, and ToString starts the current table at this row.
        /// </summary>
        public const int BPS_CURRENT_MIN_VOLTAGE_INDEX = 2;
        /// <summary>
        /// Row count of both BPS tables. Rows 0 to 13 map through GetVoltageFromIndex onto 0.0 up
        /// to 23.0.
        /// </summary>
        public const int BPS_VOLTAGE = 14;
        /// <summary>
        /// Column count of both BPS tables. Columns 0 to 7 map through GetCurrentFromIndex onto 8.0
        /// up to 300.0.
        /// </summary>
        public const int BPS_CURRENT = 8;
        /// <summary>
        /// Both tables are indexed [voltage index, current index], even though DATA_BPS_CURRENT and
        /// DATA_BPS_VOLTAGE pack those two indices into opposite bytes of their parameter.
        /// </summary>
        public uint[,] bps_current = new uint[BPS_VOLTAGE, BPS_CURRENT];
        public uint[,] bps_voltage = new uint[BPS_VOLTAGE, BPS_CURRENT];
        /// <summary>
        /// Five slots, chosen by the low byte of a DATA_RECEIVER_THRESHOLD_VOLTAGE parameter. Read
        /// requests parameters 0 to 4.
        /// </summary>
        public uint[] receiver_threshold_voltage = new uint[RECEIVER_THRESHOLD_NUM_SELECTS];
        /// <summary>
        /// Filled from DATA_ANALOG_IN_REFERENCE entries whose high parameter byte is 0; the low
        /// byte picks the input.
        /// </summary>
        public ushort[] analog_in_reference0 = new ushort[NUM_ANA_IN];
        /// <summary>
        /// Filled from DATA_ANALOG_IN_REFERENCE entries whose high parameter byte is 1.
        /// </summary>
        public ushort[] analog_in_reference1 = new ushort[NUM_ANA_IN];
        /// <summary>
        /// Filled from DATA_ANALOG_IN_REFERENCE entries whose high byte is ANA_IN_DALI_BUS_INDEX.
        /// It has 2 + 5 = 7 slots, and Read requests low bytes 0 to 6.
        /// </summary>
        public ushort[] analog_in_reference_dali_bus = new ushort[NUM_ANA_IN + NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES];
        /// <summary>
        /// One byte per analog input, chosen by the low byte of a DATA_SCOPE_REFERENCE parameter.
        /// </summary>
        public byte[] scope_reference = new byte[NUM_ANA_IN];
        /// <summary>
        /// The current_* readings below are written only from READ_ONLY entries and exposed through
        /// getter-only properties.
        /// </summary>
        public bool current_receiver_level;
        public bool current_measure_port_used;
        public bool current_mains_power;
        public bool current_dut_mains_power;
        public double current_temperature;
        /// <summary>
        /// ToString prints OPA entries from this index on. Through GetTransmitterVoltageFromIndex,
        /// index 13 gives 13 / 2.0 - 6.5 = 0.0. Read and UpdateDeviceValues still cover OPA indices
        /// from 0.
        /// </summary>
        public const int TRANSMITTER_VOLTAGE_OPA_MIN = 13;
        /// <summary>
        /// Covers step indices 0 to 58. These map through GetTransmitterVoltageFromIndex onto -6.5
        /// up to 58 / 2.0 - 6.5 = 22.5 in 0.5 steps.
        /// </summary>
        public const int TRANSMITTER_VOLTAGE = 59;
        /// <summary>
        /// The FET table takes DATA_TRANSMITTER_VOLTAGE entries with high parameter byte 0. The OPA
        /// table below takes those with high byte 1.
        /// </summary>
        public uint[] transmitter_voltage_fet = new uint[TRANSMITTER_VOLTAGE];
        public uint[] transmitter_voltage_opa = new uint[TRANSMITTER_VOLTAGE];
        /// <summary>
        /// Converts a BPS row index into volts through a fixed table. Indices 0 to 12 are listed
        /// explicitly. Every other input, including 13 (the last row) and any negative number,
        /// falls into the final else and yields 23.0. For example, x = 7 gives 12.0, x = 13 gives
        /// 23.0 and x = 20 also gives 23.0. The smallest and largest results, 0.0 and 23.0, are the
        /// same limits BPSVoltageLevel passes to cNumbers.Clip.
        /// </summary>
        public static double GetVoltageFromIndex(int x)
        {
            double result = 0;

            if (x == 0) { result = 0.0; }
            else if (x == 1) { result = 0.5; }
            else if (x == 2) { result = 3.0; }
            else if (x == 3) { result = 4.5; }
            else if (x == 4) { result = 6.5; }
            else if (x == 5) { result = 8.0; }
            else if (x == 6) { result = 9.5; }
            else if (x == 7) { result = 12.0; }
            else if (x == 8) { result = 14.0; }
            else if (x == 9) { result = 16.0; }
            else if (x == 10) { result = 18.0; }
            else if (x == 11) { result = 20.0; }
            else if (x == 12) { result = 22.5; }
            else { result = 23.0; }

            return result;
        }
        public const int MIN_MAX = 2;
        public const int RECEIVER_THRESHOLD_NUM_SELECTS = 5;
        public const ushort MIN = 0;
        public const ushort MAX = 1;

        public const int NUM_DIG_SW = 4;
        public const int NUM_DIG_OUT = 4;
        public const int NUM_DIG_IN = 2;
        public const int NUM_ANA_IN = 2;
        /// <summary>
        /// Fits in one byte, so it can be compared with the masked low byte of a DATA_ANALOG_IN
        /// parameter and with the high byte of a DATA_ANALOG_IN_REFERENCE parameter. Because 255 is
        /// not below NUM_ANA_IN, an analog entry matches either the regular-input branch or the
        /// DALI-bus branch, never both.
        /// </summary>
        public const int ANA_IN_DALI_BUS_INDEX = 255;

        /// <summary>
        /// Linear step map with 0.5 V per index and an offset of -6.5. For example, i = 0 gives
        /// -6.5, i = 13 gives 0.0, i = 40 gives 13.5 and i = 58 gives 22.5. There is no clamping,
        /// so i = 59 gives 23.0 and negative indices go below -6.5.
        /// </summary>
        public static double GetTransmitterVoltageFromIndex(int i)
        {
            return ((double)i) / 2.0 - 6.5;
        }
        /// <summary>
        /// Extra DALI-bus reference slots on top of the NUM_ANA_IN regular ones, giving
        /// analog_in_reference_dali_bus its 7 entries.
        /// </summary>
        public const int NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES = 5;
        public const int NUM_SCOPE_DATA = 32768;
        /// <summary>
        /// The largest ushort value. It is above NUM_SCOPE_DATA, so a DATA_SCOPE entry with this
        /// parameter never touches scope_data and only sets scope_current_value.
        /// </summary>
        public const int SCOPE_CURRENT_VALUE_INDEX = 65535;
        
        /// <summary>
        /// Converts a BPS column index into a current value through a fixed table. Indices 0 to 6
        /// are listed, while 7 (the last column) and any other input, negatives included, give
        /// 300.0. For example, y = 3 gives 100.0, y = 7 gives 300.0 and y = -1 gives 300.0. The
        /// endpoints 8.0 and 300.0 are the limits BPSCurrentLimit passes to cNumbers.Clip.
        /// </summary>
        public static double GetCurrentFromIndex(int y) {
            double result = 0;

            if (y == 0) { result = 8.0; }
            else if (y == 1) { result = 25.0; }
            else if (y == 2) { result = 50.0; }
            else if (y == 3) { result = 100.0; }
            else if (y == 4) { result = 150.0; }
            else if (y == 5) { result = 200.0; }
            else if (y == 6) { result = 250.0; }
            else { result = 300.0; }

            return result;
        }
        /// <summary>
        /// Returns every field to its start value under the lock. Nothing is sent to the device;
        /// only the local copy changes. Most values become false or zero, but some settings get
        /// non-zero defaults: BPS level 16.0, current limit 230.0, transmitter high level and
        /// current transmitter level 16.0, and receiver threshold 8.0. Every calibration table is
        /// zeroed, so ToString right after a Reset prints zeros throughout.
        /// </summary>
        internal void Reset()
        {
            lock (m_device_data_change_lock)
            {
                test_running_led = false;
                external_trigger_port = false;
                external_trigger_coupling_mode = cDeviceDataEnums.eExternalTriggerCouplingMode.NO;
                external_trigger_coupling_mode_parameter = 0;
                for (int i = 0; i < NUM_DIG_OUT; ++i)
                {
                    digital_out[i] = false;
                }
                for (int i = 0; i < NUM_DIG_SW; ++i)
                {
                    digital_switch[i] = false;
                }
                mains_stage_select = cDeviceDataEnums.eMainsStageSelect.NONE;
                supply_on_dut = false;
                dali_terminal_dut_connect = false;
                dali_terminal_polarity_invert = false;
                bps_stage_select = cDeviceDataEnums.eBPSStageSelect.NONE;
                bps_voltage_level = 16.0;
                bps_current_limit = 230.0;
                transmitter_stage_select = cDeviceDataEnums.eTransmitterStageSelect.CLOSED;
                transmitter_high_voltage_level = 16.0;
                transmitter_low_voltage_level = 0.0;
                receiver_threshold_voltage_level = 8.0;
                reference_sink_stage_select = cDeviceDataEnums.eReferenceSinkStageSelect.NONE;
                current_transmitter_voltage_level = 16.0;
                // This is the static field, so resetting one instance also clears the value seen
                // by every other instance.
                current_measure_port_force_bridge = false;
                for (int i = 0; i < NUM_DIG_IN; ++i)
                {
                    digital_in_is_new[i] = false;
                    digital_in[i] = false;
                }
                for (int i = 0; i < NUM_ANA_IN; ++i)
                {
                    analog_in_is_new[i] = false;
                    analog_in[i] = 0;
                }
                analog_in_dali_bus_is_new = false;
                analog_in_dali_bus = 0;
                // Clears all 32768 scope bytes one by one, so this is the largest part of a Reset.
                for (int i = 0; i < NUM_SCOPE_DATA; ++i)
                {
                    scope_data[i] = 0;
                }
                scope_current_value = 0;
                // Zeroes both BPS tables in the same pass, including rows 0 and 1 of bps_current,
                // which UpdateDeviceValues never writes.
                for (int i = 0; i < BPS_VOLTAGE; ++i)
                {
                    for (int j = 0; j < BPS_CURRENT; ++j)
                    {
                        bps_voltage[i, j] = 0;
                        bps_current[i, j] = 0;
                    }
                }
                for (int i = 0; i < RECEIVER_THRESHOLD_NUM_SELECTS; ++i)
                {
                    receiver_threshold_voltage[i] = 0;
                }
                for (int i = 0; i < NUM_ANA_IN; ++i)
                {
                    scope_reference[i] = 0;
                    analog_in_reference0[i] = 0;
                    analog_in_reference1[i] = 0;
                }
                // The DALI-bus reference array has its own bound of NUM_ANA_IN +
                // NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES, so it needs a separate loop from the
                // two-slot arrays above.
                for (int i = 0; i < NUM_ANA_IN + NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES; ++i)
                {
                    analog_in_reference_dali_bus[i] = 0;
                }
                current_receiver_level = false;
                current_measure_port_used = false;
                current_mains_power = false;
                current_dut_mains_power = false;
                current_temperature = 0;
                for (int i = 0; i < TRANSMITTER_VOLTAGE; ++i)
                {
                    transmitter_voltage_fet[i] = 0;
                    transmitter_voltage_opa[i] = 0;
                }
            }
        }
        /// <summary>
        /// Applies a batch of received entries to the fields under the lock. It returns true if at
        /// least one entry passed cDeviceDataEnums.IsValid and had one of the four handled
        /// categories. The result does not say whether any field changed: an entry with a known
        /// category but an unmatched id, or one whose index fails its range check, still sets the
        /// flag. A null list, an empty list, or a list whose entries are all invalid or of other
        /// categories returns false. The list is walked in order, so a later entry for the same
        /// slot overwrites an earlier one.
        /// </summary>
        internal bool UpdateDeviceValues(List<cDeviceData> device_data_values)
        {
            bool found_any_values = false;
            // A null list is checked before the lock is taken, so it returns false without
            // locking.
            if (device_data_values != null)
            {

                lock (m_device_data_change_lock)
                {
                    foreach (var v in device_data_values)
                    {
                        // Entries that fail validation are skipped without any effect on the flag
                        // or the fields.
                        if (cDeviceDataEnums.IsValid(v))
                        {
                            // Categories other than the four cases fall out of this switch without
                            // setting found_any_values.
                            switch (v.m_data_type.m_category) {
                                case cDeviceDataEnums.eDeviceDataCategory.READ_WRITE:
                                    {
                                        // The raw id is converted to the read-write id enum; the
                                        // cast 0xFFFF is the fallback value handed to
                                        // cEnum.GetEnum. An id that matches none of the cases
                                        // below passes through the inner switch without touching
                                        // any field.
                                        cDeviceDataEnums.eDeviceDataID_ReadWrite id = cEnum.GetEnum<cDeviceDataEnums.eDeviceDataID_ReadWrite>(v.m_data_type.m_id, (cDeviceDataEnums.eDeviceDataID_ReadWrite)0xFFFF);
                                        switch (id)
                                        {
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TEST_RUNNING_LED:
                                                {
                                                    // Each case reads m_values by position and casts to
                                                    // the wrapper type for that id. The order and types
                                                    // of the values in an entry are therefore part of
                                                    // the contract with whatever builds it, and a value
                                                    // of another type would make the cast throw.
                                                    test_running_led = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_EXTERNAL_TRIGGER_PORT:
                                                {
                                                    external_trigger_port = ((cBool)v.m_values[0]).m_value;
                                                    // Values 1 and 2 of the same entry carry the
                                                    // coupling mode as a byte and its ushort parameter.
                                                    // This is the same three-value layout that the
                                                    // ExternalTriggerPort setter sends.
                                                    external_trigger_coupling_mode = cEnum.GetEnum<cDeviceDataEnums.eExternalTriggerCouplingMode>(((cUChar)v.m_values[1]).m_value, (cDeviceDataEnums.eExternalTriggerCouplingMode)0xFF);
                                                    external_trigger_coupling_mode_parameter = ((cUShort)v.m_values[2]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT:
                                                {
                                                    // Uses the full 16-bit parameter as the index,
                                                    // unlike the read-only inputs, which mask it to the
                                                    // low byte. For example, parameter 2 sets
                                                    // digital_out[2], while parameter 4 or 0x102 is
                                                    // dropped.
                                                    ushort index = v.m_data_type.m_parameters;
                                                    if (index < NUM_DIG_OUT)
                                                    {
                                                        digital_out[index] = ((cBool)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH:
                                                {
                                                    ushort index = v.m_data_type.m_parameters;
                                                    if (index < NUM_DIG_SW)
                                                    {
                                                        digital_switch[index] = ((cBool)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_MAINS_STAGE_SELECT:
                                                {
                                                    // The stage selects are stored exactly as
                                                    // cEnum.GetEnum returns them, which may be the cast
                                                    // fallback value if the byte does not convert.
                                                    mains_stage_select = cEnum.GetEnum<cDeviceDataEnums.eMainsStageSelect>(((cUChar)v.m_values[0]).m_value, (cDeviceDataEnums.eMainsStageSelect)0xFF);
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_SUPPLY_ON_DUT:
                                                {
                                                    supply_on_dut = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_DUT_CONNECT:
                                                {
                                                    dali_terminal_dut_connect = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_POLARITY_INVERT:
                                                {
                                                    dali_terminal_polarity_invert = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_STAGE_SELECT:
                                                {
                                                    bps_stage_select = cEnum.GetEnum<cDeviceDataEnums.eBPSStageSelect>(((cUChar)v.m_values[0]).m_value, (cDeviceDataEnums.eBPSStageSelect)0xFF);
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_VOLTAGE_LEVEL:
                                                {
                                                    bps_voltage_level = ((cVoltage)v.m_values[0]).Voltage;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_CURRENT_LIMIT:
                                                {
                                                    bps_current_limit = ((cCurrent)v.m_values[0]).Current;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_STAGE_SELECT:
                                                {
                                                    transmitter_stage_select = cEnum.GetEnum<cDeviceDataEnums.eTransmitterStageSelect>(((cUChar)v.m_values[0]).m_value, (cDeviceDataEnums.eTransmitterStageSelect)0xFF);
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_HIGH_LEVEL:
                                                {
                                                    transmitter_high_voltage_level = ((cVoltage)v.m_values[0]).Voltage;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_LOW_LEVEL:
                                                {
                                                    transmitter_low_voltage_level = ((cVoltage)v.m_values[0]).Voltage;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_RECEIVER_THRESHOLD_LEVEL:
                                                {
                                                    // The receiver threshold arrives as cTVoltage, not
                                                    // the cVoltage used by the other voltage levels.
                                                    receiver_threshold_voltage_level = ((cTVoltage)v.m_values[0]).Voltage;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_REFERENCE_SINK_STAGE_SELECT:
                                                {
                                                    reference_sink_stage_select = cEnum.GetEnum<cDeviceDataEnums.eReferenceSinkStageSelect>(((cUChar)v.m_values[0]).m_value, (cDeviceDataEnums.eReferenceSinkStageSelect)0xFF);
                                                    break;
                                                }
                                        }
                                        // Set after the inner switch whether or not an id case
                                        // matched, which is why the return value reflects
                                        // categories rather than actual field changes.
                                        found_any_values = true;
                                        break;
                                    }
                                case cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_WriteOnly id = cEnum.GetEnum<cDeviceDataEnums.eDeviceDataID_WriteOnly>(v.m_data_type.m_id, (cDeviceDataEnums.eDeviceDataID_WriteOnly)0xFFFF);
                                        switch (id)
                                        {
                                            case cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL:
                                                {
                                                    current_transmitter_voltage_level = ((cVoltage)v.m_values[0]).Voltage;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_MEASURE_PORT_FORCE_BRIDGE:
                                                {
                                                    // Writes the static field, so the update shows on
                                                    // every instance.
                                                    current_measure_port_force_bridge = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                        }
                                        found_any_values = true;
                                        break;
                                    }
                                case cDeviceDataEnums.eDeviceDataCategory.READ_ONLY:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_ReadOnly id = cEnum.GetEnum<cDeviceDataEnums.eDeviceDataID_ReadOnly>(v.m_data_type.m_id, (cDeviceDataEnums.eDeviceDataID_ReadOnly)0xFFFF);
                                        switch (id)
                                        {
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_DIGITAL_IN:
                                                {
                                                    // Only the low byte of the parameter is the input
                                                    // index. Read puts 1 in the high byte (0x100 |
                                                    // index), and this mask removes it, so the request
                                                    // parameter 0x101 is stored at index 1.
                                                    byte index = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    // Value 0 of a digital or analog input entry is the
                                                    // is-new flag, and value 1 is the reading itself.
                                                    bool is_new = ((cBool)v.m_values[0]).m_value;
                                                    if (index < NUM_DIG_IN)
                                                    {
                                                        digital_in_is_new[index] = is_new;
                                                        digital_in[index] = ((cBool)v.m_values[1]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_ANALOG_IN:
                                                {
                                                    byte index = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    bool is_new = ((cBool)v.m_values[0]).m_value;
                                                    if (index < NUM_ANA_IN)
                                                    {
                                                        analog_in_is_new[index] = is_new;
                                                        analog_in[index] = ((cUShort)v.m_values[1]).m_value;
                                                    }
                                                    // The same masked byte is compared with 255, so the
                                                    // parameter 0x1FF requested by Read lands in
                                                    // analog_in_dali_bus rather than in analog_in.
                                                    if (index == ANA_IN_DALI_BUS_INDEX)
                                                    {
                                                        analog_in_dali_bus_is_new = is_new;
                                                        analog_in_dali_bus = ((cUShort)v.m_values[1]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_SCOPE:
                                                {
                                                    // Uses the full 16-bit parameter. For example,
                                                    // parameter 100 writes scope_data[100], 65535 writes
                                                    // scope_current_value, and 40000 matches neither and
                                                    // is dropped.
                                                    ushort index = v.m_data_type.m_parameters;
                                                    if (index < NUM_SCOPE_DATA)
                                                    {
                                                        scope_data[index] = ((cUChar)v.m_values[0]).m_value;
                                                    }
                                                    if (index == SCOPE_CURRENT_VALUE_INDEX)
                                                    {
                                                        scope_current_value = ((cUChar)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_RECEIVER_LEVEL:
                                                {
                                                    current_receiver_level = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_MEASURE_PORT_USED:
                                                {
                                                    current_measure_port_used = ((cBool)v.m_values[0]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_MAINS_POWER:
                                                {
                                                    current_mains_power = ((cBool)v.m_values[0]).m_value;
                                                    // One DATA_CURRENT_MAINS_POWER entry carries two
                                                    // booleans, which fill two separate fields.
                                                    current_dut_mains_power = ((cBool)v.m_values[1]).m_value;
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_TEMPERATURE:
                                                {
                                                    current_temperature = ((cTemperature)v.m_values[0]).Temperature;
                                                    break;
                                                }
                                        }
                                        found_any_values = true;
                                        break;
                                    }
                                case cDeviceDataEnums.eDeviceDataCategory.CALIBRATION:
                                    {
                                        cDeviceDataEnums.eDeviceDataID_Calibration id = cEnum.GetEnum<cDeviceDataEnums.eDeviceDataID_Calibration>(v.m_data_type.m_id, (cDeviceDataEnums.eDeviceDataID_Calibration)0xFFFF);
                                        switch (id)
                                        {
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_CURRENT:
                                                {
                                                    // DATA_BPS_CURRENT packs the current index in the
                                                    // low byte and the voltage index in the high byte.
                                                    // Parameter 0x0305 gives current 5 and voltage 3 and
                                                    // is stored at bps_current[3, 5]. Parameter 0x0105
                                                    // is rejected because row 1 is below
                                                    // BPS_CURRENT_MIN_VOLTAGE_INDEX.
                                                    byte current_id = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    byte voltage_id = (byte)((v.m_data_type.m_parameters >> 8) & 0xFF);
                                                    if ((voltage_id >= BPS_CURRENT_MIN_VOLTAGE_INDEX) && (voltage_id < BPS_VOLTAGE) && (current_id < BPS_CURRENT))
                                                    {
                                                        bps_current[voltage_id, current_id] = ((cULong)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_VOLTAGE:
                                                {
                                                    // DATA_BPS_VOLTAGE uses the opposite byte order,
                                                    // voltage low and current high, and has no minimum
                                                    // row. Parameter 0x0503 gives voltage 3 and current
                                                    // 5 and is stored at bps_voltage[3, 5], the same
                                                    // cell as the current example above.
                                                    byte voltage_id = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    byte current_id = (byte)((v.m_data_type.m_parameters >> 8) & 0xFF);
                                                    if ((voltage_id < BPS_VOLTAGE) && (current_id < BPS_CURRENT))
                                                    {
                                                        bps_voltage[voltage_id, current_id] = ((cULong)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE:
                                                {
                                                    byte id0 = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    if (id0 < RECEIVER_THRESHOLD_NUM_SELECTS)
                                                    {
                                                        receiver_threshold_voltage[id0] = ((cULong)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE:
                                                {
                                                    // The low byte is the slot and the high byte picks
                                                    // the array: 0 selects analog_in_reference0, 1
                                                    // selects analog_in_reference1, and 255 selects the
                                                    // seven-slot DALI-bus array. Parameter 0xFF04 stores
                                                    // at analog_in_reference_dali_bus[4], while 0x0104
                                                    // is dropped because slot 4 is past NUM_ANA_IN. Any
                                                    // other high byte matches no branch.
                                                    byte id0 = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    byte id1 = (byte)((v.m_data_type.m_parameters >> 8) & 0xFF);
                                                    if ((id1 == 0) && (id0 < NUM_ANA_IN))
                                                    {
                                                        analog_in_reference0[id0] = ((cUShort)v.m_values[0]).m_value;
                                                    }
                                                    if ((id1 == 1) && (id0 < NUM_ANA_IN))
                                                    {
                                                        analog_in_reference1[id0] = ((cUShort)v.m_values[0]).m_value;
                                                    }
                                                    if ((id1 == ANA_IN_DALI_BUS_INDEX) && (id0 < NUM_ANA_IN + NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES))
                                                    {
                                                        analog_in_reference_dali_bus[id0] = ((cUShort)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.DATA_SCOPE_REFERENCE:
                                                {
                                                    byte id0 = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    if (id0 < NUM_ANA_IN)
                                                    {
                                                        scope_reference[id0] = ((cUChar)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                            case cDeviceDataEnums.eDeviceDataID_Calibration.DATA_TRANSMITTER_VOLTAGE:
                                                {
                                                    // High byte 0 selects the FET table and 1 the OPA
                                                    // table, and the low byte is the step index, which
                                                    // must be below 59. For example, parameter 0x0120
                                                    // (high byte 1, low byte 32) writes
                                                    // transmitter_voltage_opa[32].
                                                    byte id0 = (byte)(v.m_data_type.m_parameters & 0xFF);
                                                    byte id1 = (byte)((v.m_data_type.m_parameters >> 8) & 0xFF);
                                                    if ((id1 == 0) && (id0 < TRANSMITTER_VOLTAGE))
                                                    {
                                                        transmitter_voltage_fet[id0] = ((cULong)v.m_values[0]).m_value;
                                                    }
                                                    if ((id1 == 1) && (id0 < TRANSMITTER_VOLTAGE))
                                                    {
                                                        transmitter_voltage_opa[id0] = ((cULong)v.m_values[0]).m_value;
                                                    }
                                                    break;
                                                }
                                        }
                                        // As in the other categories, the flag is raised even when
                                        // the id or the indices matched nothing.
                                        found_any_values = true;
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            return found_any_values;
        }
        /// <summary>
        /// The link used by Read and the Set/Get helpers. While it is null, those methods send
        /// nothing, but the property setters still overwrite their local fields.
        /// </summary>
        internal cProbitAPI m_probit_api;
        /// <summary>
        /// Asks the device for every value of one category by building cDeviceDataType descriptors
        /// and passing them to m_probit_api.GetDeviceDataValue. Replies are not stored here; the
        /// fields change only when received entries are passed to UpdateDeviceValues. Each batch is
        /// preceded by SetFrameID, and some batches use cCalibration.CURRENT_FRAME_ID + 1. In every
        /// branch the last SetFrameID uses CURRENT_FRAME_ID, which leaves the API on that frame
        /// afterwards. A null link or an unhandled category does nothing.
        /// </summary>
        internal void Read(cDeviceDataEnums.eDeviceDataCategory category)
        {
            if (m_probit_api != null)
            {
                switch (category)
                {
                    case cDeviceDataEnums.eDeviceDataCategory.READ_WRITE: {
                            // The first READ_WRITE batch holds 10 descriptors (LED, trigger port,
                            // four outputs, four switches) and goes out on CURRENT_FRAME_ID + 1.
                            // The remaining 12 settings follow on CURRENT_FRAME_ID.
                            m_probit_api.SetFrameID((ushort)(cCalibration.CURRENT_FRAME_ID + 1));
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TEST_RUNNING_LED),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_EXTERNAL_TRIGGER_PORT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT, (ushort)cDeviceDataEnums.eDigitalOut.OUT1),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT, (ushort)cDeviceDataEnums.eDigitalOut.OUT2),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT, (ushort)cDeviceDataEnums.eDigitalOut.OUT3),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT, (ushort)cDeviceDataEnums.eDigitalOut.OUT4),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH, (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH1),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH, (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH2),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH, (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH3),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH, (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH4));
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_MAINS_STAGE_SELECT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_SUPPLY_ON_DUT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_DUT_CONNECT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_POLARITY_INVERT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_STAGE_SELECT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_VOLTAGE_LEVEL),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_CURRENT_LIMIT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_STAGE_SELECT),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_HIGH_LEVEL),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_LOW_LEVEL),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_RECEIVER_THRESHOLD_LEVEL),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_REFERENCE_SINK_STAGE_SELECT));
                            break;
                        }
                    case cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY: {
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_MEASURE_PORT_FORCE_BRIDGE));
                            break;
                        }
                    case cDeviceDataEnums.eDeviceDataCategory.READ_ONLY: {
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            // Inputs are requested with 1 in the high parameter byte, which
                            // UpdateDeviceValues masks away again. For the scope, only the single
                            // current value at SCOPE_CURRENT_VALUE_INDEX is requested, not the
                            // 32768-byte buffer.
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_DIGITAL_IN, (ushort)(0x100 | (int)cDeviceDataEnums.eDigitalIn.IN1)),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_DIGITAL_IN, (ushort)(0x100 | (int)cDeviceDataEnums.eDigitalIn.IN2)),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_ANALOG_IN, (ushort)(0x100 | (int)cDeviceDataEnums.eAnalogIn.ANA_IN1)),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_ANALOG_IN, (ushort)(0x100 | (int)cDeviceDataEnums.eAnalogIn.ANA_IN2)),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_ANALOG_IN, (ushort)(0x100 | ANA_IN_DALI_BUS_INDEX)),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_SCOPE, (ushort)SCOPE_CURRENT_VALUE_INDEX),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_RECEIVER_LEVEL),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_MEASURE_PORT_USED),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_MAINS_POWER),
                                new cDeviceDataType(category, (ushort)cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_TEMPERATURE));
                            break;
                        }
                    case cDeviceDataEnums.eDeviceDataCategory.CALIBRATION: {
                            ushort current_id;
                            ushort voltage_id;
                            // The BPS tables, both transmitter tables and DALI-bus reference slots
                            // 2 to 6 are requested on CURRENT_FRAME_ID + 1. The frame is switched
                            // back before the final batch.
                            m_probit_api.SetFrameID((ushort)(cCalibration.CURRENT_FRAME_ID + 1));
                            // Rows 0 and 1 send one DATA_BPS_VOLTAGE descriptor per cell. Rows 2
                            // to 13 send a DATA_BPS_CURRENT and a DATA_BPS_VOLTAGE descriptor for
                            // the same cell in one call. That makes 16 single and 96 paired calls,
                            // or 208 descriptors in all.
                            for (voltage_id = 0; voltage_id < BPS_VOLTAGE; ++voltage_id) {
                                for (current_id = 0; current_id < BPS_CURRENT; ++current_id) {
                                    if (voltage_id < BPS_CURRENT_MIN_VOLTAGE_INDEX) {
                                        m_probit_api.GetDeviceDataValue(
                                            new cDeviceDataType(
                                                cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                                (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_VOLTAGE,
                                                (ushort)(voltage_id | (current_id << 8))));
                                    } else {
                                        // The indices are packed in the byte order that
                                        // UpdateDeviceValues unpacks. For voltage 3 and current 5,
                                        // the current descriptor gets 5 | (3 << 8) = 0x0305 and
                                        // the voltage descriptor gets 3 | (5 << 8) = 0x0503.
                                        m_probit_api.GetDeviceDataValue(
                                            new cDeviceDataType(
                                                cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                                (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_CURRENT,
                                                (ushort)(current_id | (voltage_id << 8))),
                                            new cDeviceDataType(
                                                cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                                (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_VOLTAGE,
                                                (ushort)(voltage_id | (current_id << 8))));
                                    }
                                }
                            }
                            // Reuses voltage_id as the step index over 59 calls, with 2
                            // descriptors each, 118 in total. The plain index has high byte 0 and
                            // reads the FET entry, while 0x100 | index reads the OPA entry.
                            for (voltage_id = 0; voltage_id < TRANSMITTER_VOLTAGE; voltage_id++) {
                                m_probit_api.GetDeviceDataValue(
                                    new cDeviceDataType(
                                        cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                        (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_TRANSMITTER_VOLTAGE,
                                        voltage_id),
                                    new cDeviceDataType(
                                        cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                        (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_TRANSMITTER_VOLTAGE,
                                        (ushort)(0x100 | voltage_id)));
                            }
                            // DALI-bus reference slots 2 to 6, each with 255 in the high byte; for
                            // example, slot 2 is (255 << 8) | 2 = 0xFF02.
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 2)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 3)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 4)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 5)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 6)));
                            // The last batch holds 13 descriptors on CURRENT_FRAME_ID: the five
                            // receiver thresholds, the two reference arrays for both inputs,
                            // DALI-bus slots 0 and 1, and the two scope references. The plain
                            // eAnalogIn values and the same values with 0x100 added address the
                            // arrays that UpdateDeviceValues selects by high byte 0 and 1.
                            m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                            m_probit_api.GetDeviceDataValue(
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE,
                                    0),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE,
                                    1),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE,
                                    2),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE,
                                    3),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE,
                                    4),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)cDeviceDataEnums.eAnalogIn.ANA_IN1),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)cDeviceDataEnums.eAnalogIn.ANA_IN2),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)(0x100 | (int)cDeviceDataEnums.eAnalogIn.ANA_IN1)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)(0x100 | (int)cDeviceDataEnums.eAnalogIn.ANA_IN2)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 0)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE,
                                    (ushort)((ANA_IN_DALI_BUS_INDEX << 8) | 1)),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_SCOPE_REFERENCE,
                                    (ushort)cDeviceDataEnums.eAnalogIn.ANA_IN1),
                                new cDeviceDataType(
                                    cDeviceDataEnums.eDeviceDataCategory.CALIBRATION,
                                    (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_SCOPE_REFERENCE,
                                    (ushort)cDeviceDataEnums.eAnalogIn.ANA_IN2));
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Sends one entry built from the category, id, optional parameter and the values in the
        /// order given. That order must match the positions UpdateDeviceValues reads for the same
        /// id. The frame ID is set to CURRENT_FRAME_ID first. Nothing happens when m_probit_api is
        /// null, and no local field is touched here; updating the local copy is left to the
        /// callers.
        /// </summary>
        internal void SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory category, ushort id, ushort? parameter, params object[] values)
        {
            if (m_probit_api != null)
            {
                m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                m_probit_api.SetDeviceDataValue(cDeviceData.CreateFromList(category, id, parameter, cList<object>.CreateList(values)));
            }
        }
        /// <summary>
        /// Requests a single value. The parameter defaults to null for ids that carry no index.
        /// </summary>
        internal void GetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory category, ushort id, ushort? parameter = null)
        {
            if (m_probit_api != null)
            {
                m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                m_probit_api.GetDeviceDataValue(new cDeviceDataType(category, id, parameter));
            }
        }
        /// <summary>
        /// Writes one calibration value, wrapped in a one-item list, under the CALIBRATION
        /// category. The local calibration tables are not updated by this call.
        /// </summary>
        internal void SetCalibrationDataValue(cDeviceDataEnums.eDeviceDataID_Calibration id, ushort? parameter, object value)
        {
            if (m_probit_api != null)
            {
                m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                m_probit_api.SetDeviceDataValue(cDeviceData.CreateFromList(cDeviceDataEnums.eDeviceDataCategory.CALIBRATION, (ushort)id, parameter, cList<object>.CreateList(value)));
            }
        }
        /// <summary>
        /// The setter sends three values (the flag, a byte 0 for the mode and a ushort 0 for the
        /// parameter), matching the three positions UpdateDeviceValues reads for this id. It then
        /// zeroes the local mode and parameter, so setting the port always sends and records a zero
        /// coupling mode alongside it.
        /// </summary>
        public bool ExternalTriggerPort
        {
            get { return external_trigger_port; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_EXTERNAL_TRIGGER_PORT,
                        null, value, (byte)0, (ushort)0);
                external_trigger_port = value;
                external_trigger_coupling_mode = 0;
                external_trigger_coupling_mode_parameter = 0;
            }
        }
        /// <summary>
        /// The outputs are numbered from 0 here but address OUT1 to OUT4. The enum values, cast to
        /// int, serve as array indices, so they must stay below NUM_DIG_OUT.
        /// </summary>
        public bool DigitalOut0
        {
            get { return digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT1]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT,
                        (ushort)cDeviceDataEnums.eDigitalOut.OUT1, value);
                digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT1] = value;
            }
        }
        public bool DigitalOut1
        {
            get { return digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT2]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT,
                        (ushort)cDeviceDataEnums.eDigitalOut.OUT2, value);
                digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT2] = value;
            }
        }
        public bool DigitalOut2
        {
            get { return digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT3]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT,
                        (ushort)cDeviceDataEnums.eDigitalOut.OUT3, value);
                digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT3] = value;
            }
        }
        public bool DigitalOut3
        {
            get { return digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT4]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT,
                        (ushort)cDeviceDataEnums.eDigitalOut.OUT4, value);
                digital_out[(int)cDeviceDataEnums.eDigitalOut.OUT4] = value;
            }
        }
        /// <summary>
        /// Switch setters send a second value, false, after the switch state, whereas
        /// UpdateDeviceValues reads only the first value back for this id.
        /// </summary>
        public bool DigitalSwitch0
        {
            get { return digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH1]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH,
                        (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH1, value, false);
                digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH1] = value;
            }
        }
        public bool DigitalSwitch1
        {
            get { return digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH2]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH,
                        (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH2, value, false);
                digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH2] = value;
            }
        }
        public bool DigitalSwitch2
        {
            get { return digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH3]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH,
                        (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH3, value, false);
                digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH3] = value;
            }
        }
        public bool DigitalSwitch3
        {
            get { return digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH4]; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE, (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH,
                        (ushort)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH4, value, false);
                digital_switch[(int)cDeviceDataEnums.eDigitalSwitch.DIG_SWITCH4] = value;
            }
        }
        /// <summary>
        /// The enum is sent as a byte, matching the cUChar that UpdateDeviceValues reads for the
        /// stage selects.
        /// </summary>
        public cDeviceDataEnums.eMainsStageSelect MainsStageSelect
        {
            get { return mains_stage_select; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                    (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_MAINS_STAGE_SELECT,
                    null, (byte)value);
                mains_stage_select = value;
            }
        }
        public bool SupplyOnDUT
        {
            get { return supply_on_dut; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                    (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_SUPPLY_ON_DUT,
                    null, value);
                supply_on_dut = value;
            }
        }
        public bool DALITerminalDUTConnect
        {
            get { return dali_terminal_dut_connect; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                    (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_DUT_CONNECT,
                    null, value);
                dali_terminal_dut_connect = value;
            }
        }
        public bool DALITerminalPolarityInvert
        {
            get { return dali_terminal_polarity_invert; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                    (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_POLARITY_INVERT,
                    null, value);
                dali_terminal_polarity_invert = value;
            }
        }
        public cDeviceDataEnums.eBPSStageSelect BPSStageSelect
        {
            get { return bps_stage_select; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                    (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_STAGE_SELECT,
                    null, (byte)value);
                bps_stage_select = value;
            }
        }
        /// <summary>
        /// The new level goes through cNumbers.Round with 2 and cNumbers.Clip with limits 23.0 and
        /// 0.0, the same span GetVoltageFromIndex covers. The processed value is both sent and
        /// stored, so the getter returns what went to the device rather than the raw input.
        /// </summary>
        public double BPSVoltageLevel
        {
            get { return bps_voltage_level; }
            set
            {
                double new_value = value;
                new_value = cNumbers.Round(new_value, 2);
                new_value = cNumbers.Clip(new_value, 23.0, 0.0);
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                    (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_VOLTAGE_LEVEL,
                    null, new_value);
                bps_voltage_level = new_value;
            }
        }
        /// <summary>
        /// Rounded with 0 and clipped with limits 300.0 and 8.0, the endpoints of
        /// GetCurrentFromIndex. The processed value is both sent and stored.
        /// </summary>
        public double BPSCurrentLimit
        {
            get { return bps_current_limit; }
            set
            {
                double new_value = value;
                new_value = cNumbers.Round(new_value, 0);
                new_value = cNumbers.Clip(new_value, 300.0, 8.0);
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                        (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_CURRENT_LIMIT,
                        null, new_value);
                bps_current_limit = new_value;
            }
        }
        public cDeviceDataEnums.eTransmitterStageSelect TransmitterStageSelect
        {
            get { return transmitter_stage_select; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                        (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_STAGE_SELECT,
                        null, (byte)value);
                transmitter_stage_select = value;
            }
        }
        /// <summary>
        /// Rounded with 1 and clipped with limits 22.5 and -6.5. These are
        /// GetTransmitterVoltageFromIndex at indices 58 and 0.
        /// </summary>
        public double TransmitterHighLevel
        {
            get { return transmitter_high_voltage_level; }
            set
            {
                double new_value = value;
                new_value = cNumbers.Round(new_value, 1);
                new_value = cNumbers.Clip(new_value, 22.5, -6.5);
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                        (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_HIGH_LEVEL,
                        null, new_value);
                transmitter_high_voltage_level = new_value;
            }
        }
        /// <summary>
        /// Uses the same rounding and limits as the high level, so both transmitter levels share
        /// one span.
        /// </summary>
        public double TransmitterLowLevel
        {
            get { return transmitter_low_voltage_level; }
            set
            {
                double new_value = value;
                new_value = cNumbers.Round(new_value, 1);
                new_value = cNumbers.Clip(new_value, 22.5, -6.5);
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                        (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_LOW_LEVEL,
                        null, new_value);
                transmitter_low_voltage_level = new_value;
            }
        }
        public cDeviceDataEnums.eReferenceSinkStageSelect ReferenceSinkStageSelect
        {
            get { return reference_sink_stage_select; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
                        (ushort)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_REFERENCE_SINK_STAGE_SELECT,
                        null, (byte)value);
                reference_sink_stage_select = value;
            }
        }
        /// <summary>
        /// This value belongs to the WRITE_ONLY category. It is rounded with 2 and clipped with
        /// limits 23.0 and -6.5, an upper limit wider than the 22.5 used for the transmitter high
        /// and low levels.
        /// </summary>
        public double CurrentTransmitterVoltageLevel
        {
            get { return current_transmitter_voltage_level; }
            set
            {
                double new_value = value;
                new_value = cNumbers.Round(new_value, 2);
                new_value = cNumbers.Clip(new_value, 23.0, -6.5);
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY,
                    (ushort)cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL,
                    null, new_value);
                current_transmitter_voltage_level = new_value;
            }
        }
        /// <summary>
        /// Backed by the static field, so setting it on one instance changes the value on all of
        /// them.
        /// </summary>
        public bool CurrentMeasurePortForceBridge
        {
            get { return current_measure_port_force_bridge; }
            set
            {
                SetDeviceDataValue(cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY,
                        (ushort)cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_MEASURE_PORT_FORCE_BRIDGE,
                        null, value);
                current_measure_port_force_bridge = value;
            }
        }
        /// <summary>
        /// The read-only inputs below have no setters. Their values change only through
        /// UpdateDeviceValues and Reset, and the is-new flags are not exposed.
        /// </summary>
        public bool DigitalIn0
        {
            get { return digital_in[(int)cDeviceDataEnums.eDigitalIn.IN1]; }
        }
        public bool DigitalIn1
        {
            get { return digital_in[(int)cDeviceDataEnums.eDigitalIn.IN2]; }
        }
        /// <summary>
        /// Returns the raw ushort reading as received. No reference array is applied here.
        /// </summary>
        public ushort AnalogIn0
        {
            get { return analog_in[(int)cDeviceDataEnums.eAnalogIn.ANA_IN1]; }
        }
        public ushort AnalogIn1
        {
            get { return analog_in[(int)cDeviceDataEnums.eAnalogIn.ANA_IN2]; }
        }
        public ushort AnalogInDALIBus
        {
            get { return analog_in_dali_bus; }
        }
        /// <summary>
        /// Returns the live array itself. Callers see later updates, and a caller writing into it
        /// changes the stored copy.
        /// </summary>
        public byte[] ScopeData
        {
            get { return scope_data; }
        }
        public byte ScopeCurrentValue
        {
            get { return scope_current_value; }
        }
        public bool CurrentReceiverLevel
        {
            get { return current_receiver_level; }
        }
        public bool CurrentMeasurePortUsed
        {
            get { return current_measure_port_used; }
        }
        public bool CurrentMainsPower
        {
            get { return current_mains_power; }
        }
        public bool CurrentDUTMainsPower
        {
            get { return current_dut_mains_power; }
        }
        public double CurrentTemperature
        {
            get { return current_temperature; }
        }
        /// <summary>
        /// Builds a multi-line text of the calibration tables only, with one "[i,j] = value" or
        /// "[i] = value" line per entry joined by \r\n. It skips BPS current rows 0 and 1 and OPA
        /// entries below 13, giving 331 entry lines in all. It reads the tables without taking the
        /// lock.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            result += "BPS current:";
            for (int i = cProbitDeviceDataPBL2.BPS_CURRENT_MIN_VOLTAGE_INDEX; i < cProbitDeviceDataPBL2.BPS_VOLTAGE; ++i)
            {
                for (int j = 0; j < cProbitDeviceDataPBL2.BPS_CURRENT; ++j)
                {
                    result += "\r\n[" + i + "," + j + "] = " + this.bps_current[i,j];
                }
            }
            // Each section after the first starts with an empty line, made by the doubled \r\n.
            result += "\r\n\r\nBPS voltage:";
            for (int i = 0; i < cProbitDeviceDataPBL2.BPS_VOLTAGE; ++i)
            {
                for (int j = 0; j < cProbitDeviceDataPBL2.BPS_CURRENT; ++j)
                {
                    result += "\r\n[" + i + "," + j + "] = " + this.bps_voltage[i,j];
                }
            }
            result += "\r\n\r\nTransmitter FET:";
            for (int i = 0; i < cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE; ++i)
            {
                result += "\r\n[" + i + "] = " + this.transmitter_voltage_fet[i];
            }
            result += "\r\n\r\nTransmitter OPA:";
            // Starts at TRANSMITTER_VOLTAGE_OPA_MIN, index 13 or 0.0 V by
            // GetTransmitterVoltageFromIndex, while the FET table above is printed from index 0.
            for (int i = cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE_OPA_MIN; i < cProbitDeviceDataPBL2.TRANSMITTER_VOLTAGE; ++i)
            {
                result += "\r\n[" + i + "] = " + this.transmitter_voltage_opa[i];
            }
            result += "\r\n\r\nReceiver threshold:";
            for (int i = 0; i < cProbitDeviceDataPBL2.RECEIVER_THRESHOLD_NUM_SELECTS; ++i)
            {
                result += "\r\n[" + i + "] = " + this.receiver_threshold_voltage[i];
            }
            result += "\r\n\r\nAnalog in 0 reference:";
            for (int i = 0; i < NUM_ANA_IN; ++i)
            {
                result += "\r\n[" + i + "] = " + this.analog_in_reference0[i];
            }
            result += "\r\n\r\nAnalog in 1 reference:";
            for (int i = 0; i < NUM_ANA_IN; ++i)
            {
                result += "\r\n[" + i + "] = " + this.analog_in_reference1[i];
            }
            result += "\r\n\r\nAnalog in reference DALI bus:";
            // The DALI-bus references have 7 slots, so this loop runs further than the two-slot
            // reference sections around it.
            for (int i = 0; i < NUM_ANA_IN + NUM_ADDITIONAL_ANA_IN_DALI_BUS_REFERENCES; ++i)
            {
                result += "\r\n[" + i + "] = " + this.analog_in_reference_dali_bus[i];
            }
            result += "\r\n\r\nScope reference:";
            for (int i = 0; i < NUM_ANA_IN; ++i)
            {
                result += "\r\n[" + i + "] = " + this.scope_reference[i];
            }
            return result;
        }
    }
}
