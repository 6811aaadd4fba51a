// Device data of the Probit devices (part of the missing ProbitConstants, see aProbitDataType.cs).
// Wire: cDeviceDataType (u8 category, u16 id, u16 parameter; 0 when the id has none), then the values that
// cDeviceDataEnums' table gives for (category, id), back to back.
// Several name families (PBL eDeviceData*_..., PBL2 DATA_..., cCalibration.DeviceData.cs, cCalibration.Requests.cs, PBD) name the
// same data: the PBL2 names hold the numbers and every other name of the same data is an alias with its value.
using System;
using System.Collections.Generic;

namespace ProbitConstants.Probit.Defines
{
    /// <summary>
    /// Five-byte header in front of every device data value: category in one byte, then id and
    /// parameter in two bytes each, written and read in the same order.
    /// </summary>
    public class cDeviceDataType : aProbitDataType
    {
        public cDeviceDataEnums.eDeviceDataCategory m_category;
        public ushort m_id;
        /// <summary>
        /// Zero when the id takes no parameter; DIGITAL_IN and ANALOG_IN put 0x0100 | index here,
        /// so input index 1 is sent as 0x0101.
        /// </summary>
        public ushort m_parameters;

        /// <summary>
        /// A null parameter becomes 0, so the header always has its full five bytes and never
        /// leaves the parameter out.
        /// </summary>
        public cDeviceDataType(cDeviceDataEnums.eDeviceDataCategory category, ushort id, ushort? parameter = null)
        {
            m_category = category;
            m_id = id;
            m_parameters = parameter ?? 0;
        }

        /// <summary>
        /// The order category, id, parameter must match Read below, or a round trip would swap the
        /// fields.
        /// </summary>
        public override void ToBytes(List<byte> list)
        {
            Put(list, (ulong)m_category, 1);
            Put(list, m_id, 2);
            Put(list, m_parameters, 2);
        }

        /// <summary>
        /// Any category or id is taken as read; whether the pair is known is checked only by
        /// cDeviceData.Read through the table, so this method returns true once the three fields
        /// are taken.
        /// </summary>
        protected override bool Read(List<byte> data, ref int position)
        {
            m_category = (cDeviceDataEnums.eDeviceDataCategory)Get(data, ref position, 1);
            m_id = (ushort)Get(data, ref position, 2);
            m_parameters = (ushort)Get(data, ref position, 2);
            return true;
        }
    }

    /// <summary>
    /// A header plus the values that cDeviceDataEnums' table lists for its (category, id), in table
    /// order.
    /// </summary>
    public class cDeviceData : aProbitDataType
    {
        public cDeviceDataType m_data_type;
        /// <summary>
        /// Must hold exactly the table's types in table order for IsValid to pass; a subclass of a
        /// listed type does not count.
        /// </summary>
        public List<aProbitDataType> m_values;

        public cDeviceData(cDeviceDataType data_type, List<aProbitDataType> values)
        {
            m_data_type = data_type;
            m_values = values;
        }

        /// <summary>
        /// True only for a known (category, id) whose values match the table in count and exact
        /// type; see cDeviceDataEnums.IsValid.
        /// </summary>
        public bool IsValid()
        {
            return cDeviceDataEnums.IsValid(this);
        }

        /// <summary>
        /// Creates device data from plain values: bool, byte, ushort, uint; a double becomes the physical type
        /// (cVoltage, cTVoltage, cCurrent, cTemperature) that the table gives at its place
        /// </summary>
        public static cDeviceData CreateFromList(cDeviceDataEnums.eDeviceDataCategory category, ushort id, ushort? parameter, List<object> values)
        {
            // Null for an unknown (category, id), and then no double can be placed, because the
            // double branch needs a table entry.
            Type[] value_types = cDeviceDataEnums.GetValueTypes(category, id);
            List<aProbitDataType> data_values = new List<aProbitDataType>();
            // Each value must carry its exact CLR type: an int, such as a plain literal 2, matches
            // no branch and is left out, and so is a double at a place where the table has no
            // scaled type. The list is not checked against the table here, so call IsValid on the
            // result.
            foreach (object value in values)
            {
                // For DATA_EXTERNAL_TRIGGER_PORT, [true, (byte)2, (ushort)500] becomes cBool,
                // cUChar, cUShort, which matches the table entry b, u8, u16.
                if (value is bool) data_values.Add(new cBool((bool)value));
                else if (value is byte) data_values.Add(new cUChar((byte)value));
                else if (value is ushort) data_values.Add(new cUShort((ushort)value));
                else if (value is uint) data_values.Add(new cULong((uint)value));
                else if ((value is double) && (value_types != null) && (data_values.Count < value_types.Length)
                    && typeof(aProbitScaledValue).IsAssignableFrom(value_types[data_values.Count]))
                {
                    // The place of the double is the number of values added so far: for
                    // DATA_BPS_VOLTAGE_LEVEL, [12.0] looks up value_types[0], which is cVoltage,
                    // and that type's constructor taking the double is called.
                    data_values.Add((aProbitDataType)Activator.CreateInstance(value_types[data_values.Count], value));
                }
            }
            return new cDeviceData(new cDeviceDataType(category, id, parameter), data_values);
        }

        protected override int GetMinimumLength()
        {
            // Exactly the size of cDeviceDataType: 1 + 2 + 2 bytes.
            return 5; // the data type
        }

        public override void ToBytes(List<byte> list)
        {
            // Header first, then the values in list order; no count or length goes on the wire, so
            // the reader has to take the layout from the table.
            m_data_type.ToBytes(list);
            m_values.ForEach(value => value.ToBytes(list));
        }

        protected override bool Read(List<byte> data, ref int position)
        {
            m_data_type = (cDeviceDataType)ReadOne(typeof(cDeviceDataType), data, ref position);
            // The header alone decides how many values follow and of which types; the bytes
            // themselves carry no type marks.
            Type[] value_types = cDeviceDataEnums.GetValueTypes(m_data_type.m_category, m_data_type.m_id);
            // An unknown pair fails after the header has already been consumed, so position has
            // moved on by five bytes.
            if (value_types == null)
            {
                return false;
            }
            m_values = new List<aProbitDataType>();
            // Reads the values in table order; for READ_ONLY DATA_ANALOG_IN that is a cBool (the
            // "is new" flag) and then a cUShort.
            foreach (Type value_type in value_types)
            {
                aProbitDataType value = ReadOne(value_type, data, ref position);
                if (value == null)
                {
                    // Stops at the first value that cannot be read; m_values keeps the values read
                    // before it.
                    return false;
                }
                m_values.Add(value);
            }
            return true;
        }
    }

    /// <summary>
    /// Holds the id enums of each category and the table that maps (category, id) to value types;
    /// both serialization and validation look it up here.
    /// </summary>
    public static class cDeviceDataEnums
    {
        /// <summary>
        /// Sent as one byte; several names share each number, and which name ToString prints for
        /// such a number is not defined by .NET.
        /// </summary>
        public enum eDeviceDataCategory
        {
            READ_WRITE = 0,
            WRITE_ONLY = 1,
            READ_ONLY = 2,
            CALIBRATION = 3,

            /// <summary>
            /// The aliases add no new numbers, so a switch over this enum can have only one case
            /// per number.
            /// </summary>
            eDeviceData_ReadWrite = READ_WRITE,
            eDeviceData_WriteOnly = WRITE_ONLY,
            eDeviceData_ReadOnly = READ_ONLY,
            eDeviceData_Calibration = CALIBRATION,
            DEVICE_DATA_CALIBRATION = CALIBRATION,
            EXTERN_DATA = READ_WRITE,
            STATE = WRITE_ONLY,
            VALUE = READ_ONLY
        }

        /// <summary>
        /// Ids are sent in two bytes; 0xFFFF is named Undefined and has no table entry, so
        /// GetValueTypes returns null for it.
        /// </summary>
        public enum eDeviceDataID_ReadWrite
        {
            DATA_TEST_RUNNING_LED = 0,
            DATA_EXTERNAL_TRIGGER_PORT = 1,
            DATA_DIGITAL_OUT = 2,
            DATA_DIGITAL_SWITCH = 3,
            DATA_MAINS_STAGE_SELECT = 4,
            DATA_SUPPLY_ON_DUT = 5,
            DATA_DALI_TERMINAL_DUT_CONNECT = 6,
            DATA_DALI_TERMINAL_POLARITY_INVERT = 7,
            DATA_BPS_STAGE_SELECT = 8,
            DATA_BPS_VOLTAGE_LEVEL = 9,
            DATA_BPS_CURRENT_LIMIT = 10,
            DATA_TRANSMITTER_STAGE_SELECT = 11,
            DATA_TRANSMITTER_HIGH_LEVEL = 12,
            DATA_TRANSMITTER_LOW_LEVEL = 13,
            DATA_RECEIVER_THRESHOLD_LEVEL = 14,
            DATA_REFERENCE_SINK_STAGE_SELECT = 15,
            // PBL only
            eDeviceDataID_SupplyOnDALI = 16,
            /// <summary>
            /// The ids from 16 to 19 are in the table like any other READ_WRITE id.
            /// </summary>
            eDeviceDataID_SnubberSelect = 17,
            eDeviceDataID_BasicStageRiseTime = 18,
            eDeviceDataID_BasicStageFallTime = 19,

            eDeviceDataID_Undefined = 0xFFFF,
            eDeviceDataID_TestRunningLED = DATA_TEST_RUNNING_LED,
            eDeviceDataID_ExternalTriggerPort = DATA_EXTERNAL_TRIGGER_PORT,
            eDeviceDataID_DigitalSwitch = DATA_DIGITAL_SWITCH,
            eDeviceDataID_SupplyOnDUT = DATA_SUPPLY_ON_DUT,
            eDeviceDataID_DALITerminalDUTConnect = DATA_DALI_TERMINAL_DUT_CONNECT,
            eDeviceDataID_DALITerminalPolarityInvert = DATA_DALI_TERMINAL_POLARITY_INVERT,
            eDeviceDataID_BPSStageSelect = DATA_BPS_STAGE_SELECT,
            eDeviceDataID_BPSVoltageLevel = DATA_BPS_VOLTAGE_LEVEL,
            eDeviceDataID_BPSCurrentLimit = DATA_BPS_CURRENT_LIMIT,
            eDeviceDataID_TransmitterHighLevel = DATA_TRANSMITTER_HIGH_LEVEL,
            eDeviceDataID_TransmitterLowLevel = DATA_TRANSMITTER_LOW_LEVEL,
            eDeviceDataID_ReceiverThresholdVoltageLevel = DATA_RECEIVER_THRESHOLD_LEVEL
        }

        public enum eDeviceDataID_WriteOnly
        {
            DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL = 0,
            DATA_CURRENT_MEASURE_PORT_FORCE_BRIDGE = 1,

            eDeviceDataID_Undefined = 0xFFFF,
            eDeviceDataID_CurrentTransmitterLevel = DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL,
            /// <summary>
            /// Shares number 0 with DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL, so it reads and writes
            /// the same cVoltage layout.
            /// </summary>
            DALI_COMMAND = DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL
        }

        public enum eDeviceDataID_ReadOnly
        {
            DATA_DIGITAL_IN = 0,
            DATA_ANALOG_IN = 1,
            DATA_SCOPE = 2,
            DATA_CURRENT_RECEIVER_LEVEL = 3,
            DATA_CURRENT_MEASURE_PORT_USED = 4,
            DATA_CURRENT_MAINS_POWER = 5,
            DATA_CURRENT_TEMPERATURE = 6,

            eDeviceDataID_Undefined = 0xFFFF,
            eDeviceDataID_DigitalIn = DATA_DIGITAL_IN,
            eDeviceDataID_AnalogIn = DATA_ANALOG_IN,
            eDeviceDataID_ScopeData = DATA_SCOPE,
            eDeviceDataID_CurrentReceiverLevel = DATA_CURRENT_RECEIVER_LEVEL,
            ANALOG_IN_DALI_BUS = DATA_ANALOG_IN,
            RECEIVER_LEVEL_STATUS = DATA_CURRENT_RECEIVER_LEVEL
        }

        /// <summary>
        /// cCalibration.Requests.cs' names of the READ_ONLY ids
        /// </summary>
        public enum eDeviceDataValueTypesPBL
        {
            /// <summary>
            /// The same numbers as eDeviceDataID_ReadOnly, taken through an int cast, so a value of
            /// either enum can be cast to the other.
            /// </summary>
            DIGITAL_IN = (int)eDeviceDataID_ReadOnly.DATA_DIGITAL_IN,
            ANALOG_IN = (int)eDeviceDataID_ReadOnly.DATA_ANALOG_IN,
            ANALOG_IN_HIGH_SPEED = (int)eDeviceDataID_ReadOnly.DATA_SCOPE,
            RECEIVER_LEVEL = (int)eDeviceDataID_ReadOnly.DATA_CURRENT_RECEIVER_LEVEL,
            MEASURE_PORT_USED = (int)eDeviceDataID_ReadOnly.DATA_CURRENT_MEASURE_PORT_USED,
            POWER_MONITOR = (int)eDeviceDataID_ReadOnly.DATA_CURRENT_MAINS_POWER,
            TEMPERATURE = (int)eDeviceDataID_ReadOnly.DATA_CURRENT_TEMPERATURE
        }

        /// <summary>
        /// Calibration ids are numbered on their own: 0 here is a different table entry from
        /// READ_WRITE id 0, because the category is part of the key.
        /// </summary>
        public enum eDeviceDataID_Calibration
        {
            DATA_BPS_VOLTAGE = 0,
            DATA_BPS_CURRENT = 1,
            DATA_RECEIVER_THRESHOLD_VOLTAGE = 2,
            DATA_ANALOG_IN_REFERENCE = 3,
            DATA_SCOPE_REFERENCE = 4,
            DATA_TRANSMITTER_VOLTAGE = 5,

            eDeviceDataID_Undefined = 0xFFFF,
            eDeviceDataID_BPSVoltage = DATA_BPS_VOLTAGE,
            eDeviceDataID_BPSCurrent = DATA_BPS_CURRENT,
            eDeviceDataID_ReceiverThresholdVoltage = DATA_RECEIVER_THRESHOLD_VOLTAGE,
            eDeviceDataID_AnalogInADCReference = DATA_ANALOG_IN_REFERENCE,
            eDeviceDataID_ScopeReference = DATA_SCOPE_REFERENCE,
            BPS_VOLTAGE = DATA_BPS_VOLTAGE,
            BPS_VOLTAGE_DS = DATA_BPS_VOLTAGE,
            BPS_CURRENT = DATA_BPS_CURRENT,
            BPS_CURRENT_DS = DATA_BPS_CURRENT,
            TRANSMITTER_VOLTAGE = DATA_TRANSMITTER_VOLTAGE,
            RECEIVER_THRESHOLD = DATA_RECEIVER_THRESHOLD_VOLTAGE,
            ANALOG_REFERENCE = DATA_ANALOG_IN_REFERENCE,
            ANALOG_IN_DALI_BUS_LEVEL_UINT16 = DATA_ANALOG_IN_REFERENCE,
            SCOPE_REFERENCE = DATA_SCOPE_REFERENCE
        }

        public enum eBPSStageSelect
        {
            NONE = 0,
            DS = 1,
            eBPSStageSelect_Basic = 2,
            eBPSStageSelect_Off = NONE
        }

        public enum eSnubberSelect
        {
            eSnubberSelect_Off = 0,
            NORMAL = 1,
            REDUCED = 2,
            /// <summary>
            /// 0xFF fits the single byte that the table gives DATA_SNUBBER_SELECT's value.
            /// </summary>
            eSnubberSelect_Undefined = 0xFF
        }

        public enum eTransmitterStageSelect
        {
            OFF = 0,
            CLOSED = 1
        }

        public enum eReferenceSinkStageSelect
        {
            NONE = 0,
            AS = 1
        }

        public enum eMainsStageSelect
        {
            NONE = 0
        }

        public enum eExternalTriggerCouplingMode
        {
            NO = 0
        }

        public enum eDigitalOut { OUT1 = 0, OUT2 = 1, OUT3 = 2, OUT4 = 3 }

        public enum eDigitalSwitch { DIG_SWITCH1 = 0, DIG_SWITCH2 = 1, DIG_SWITCH3 = 2, DIG_SWITCH4 = 3 }

        public enum eDigitalIn { IN1 = 0, IN2 = 1 }

        public enum eAnalogIn { ANA_IN1 = 0, ANA_IN2 = 1 }

        /// <summary>
        /// The key is (category &lt;&lt; 16) | id: READ_ONLY (2) with DATA_ANALOG_IN (1) gives
        /// 0x20001. Because ids stay within 16 bits, two different pairs never share a key.
        /// </summary>
        private static readonly Dictionary<int, Type[]> m_value_types = new Dictionary<int, Type[]>();

        /// <summary>
        /// Runs once, before the first use of any member of the class, so GetValueTypes and IsValid
        /// always see the filled table.
        /// </summary>
        static cDeviceDataEnums()
        {
            // Short names for the value types; the types used only once are written out in full.
            Type b = typeof(cBool), u8 = typeof(cUChar), u16 = typeof(cUShort), u32 = typeof(cULong), v = typeof(cVoltage);
            eDeviceDataCategory rw = eDeviceDataCategory.READ_WRITE, ro = eDeviceDataCategory.READ_ONLY, cal = eDeviceDataCategory.CALIBRATION;

            // Every READ_WRITE id from 0 to 19 has an entry; the comment above each entry lists
            // its value types in wire order.
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_TEST_RUNNING_LED, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_EXTERNAL_TRIGGER_PORT, b, u8, u16);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH, b, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_MAINS_STAGE_SELECT, u8);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_SUPPLY_ON_DUT, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_DUT_CONNECT, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_DALI_TERMINAL_POLARITY_INVERT, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_BPS_STAGE_SELECT, u8);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_BPS_VOLTAGE_LEVEL, v);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_BPS_CURRENT_LIMIT, typeof(cCurrent));
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_TRANSMITTER_STAGE_SELECT, u8);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_TRANSMITTER_HIGH_LEVEL, v);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_TRANSMITTER_LOW_LEVEL, v);
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_RECEIVER_THRESHOLD_LEVEL, typeof(cTVoltage));
            Add(rw, (int)eDeviceDataID_ReadWrite.DATA_REFERENCE_SINK_STAGE_SELECT, u8);
            Add(rw, (int)eDeviceDataID_ReadWrite.eDeviceDataID_SupplyOnDALI, b);
            Add(rw, (int)eDeviceDataID_ReadWrite.eDeviceDataID_SnubberSelect, u8);
            Add(rw, (int)eDeviceDataID_ReadWrite.eDeviceDataID_BasicStageRiseTime, u8);
            Add(rw, (int)eDeviceDataID_ReadWrite.eDeviceDataID_BasicStageFallTime, u8);

            // WRITE_ONLY has two entries, the cVoltage level and the bool bridge flag.
            Add(eDeviceDataCategory.WRITE_ONLY, (int)eDeviceDataID_WriteOnly.DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL, v);
            Add(eDeviceDataCategory.WRITE_ONLY, (int)eDeviceDataID_WriteOnly.DATA_CURRENT_MEASURE_PORT_FORCE_BRIDGE, b);

            // Parameter of DIGITAL_IN and ANALOG_IN: 0x0100 | index; the values: is new, value
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_DIGITAL_IN, b, b);
            // The cBool first ("is new"), then the 16-bit reading.
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_ANALOG_IN, b, u16);
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_SCOPE, u8);
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_CURRENT_RECEIVER_LEVEL, b);
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_CURRENT_MEASURE_PORT_USED, b);
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_CURRENT_MAINS_POWER, b, b);
            Add(ro, (int)eDeviceDataID_ReadOnly.DATA_CURRENT_TEMPERATURE, typeof(cTemperature));

            // Calibration values are raw integers, not scaled types, so CreateFromList turns a
            // double for them into nothing; pass a uint for these.
            Add(cal, (int)eDeviceDataID_Calibration.DATA_BPS_VOLTAGE, u32);
            Add(cal, (int)eDeviceDataID_Calibration.DATA_BPS_CURRENT, u32);
            Add(cal, (int)eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE, u32);
            Add(cal, (int)eDeviceDataID_Calibration.DATA_TRANSMITTER_VOLTAGE, u32);
            Add(cal, (int)eDeviceDataID_Calibration.DATA_ANALOG_IN_REFERENCE, u16);
            Add(cal, (int)eDeviceDataID_Calibration.DATA_SCOPE_REFERENCE, u8);
        }

        /// <summary>
        /// The indexer is used, so a second Add for the same pair replaces the first instead of
        /// throwing.
        /// </summary>
        private static void Add(eDeviceDataCategory category, int id, params Type[] value_types)
        {
            // The array is stored as given; GetValueTypes hands out this same array, so a caller
            // must not write into it.
            m_value_types[((int)category << 16) | id] = value_types;
        }

        /// <summary>
        /// The value types of the device data (category, id), in wire order; null for unknown data
        /// </summary>
        public static Type[] GetValueTypes(eDeviceDataCategory category, ushort id)
        {
            Type[] value_types;
            // A miss yields null rather than an exception; every caller checks for null before
            // iterating.
            return m_value_types.TryGetValue(((int)category << 16) | id, out value_types) ? value_types : null;
        }

        /// <summary>
        /// Known (category, id) and exactly the values of the table
        /// </summary>
        public static bool IsValid(cDeviceData device_data)
        {
            // A header or value list that was never set counts as invalid instead of throwing.
            if ((device_data == null) || (device_data.m_data_type == null) || (device_data.m_values == null))
            {
                return false;
            }
            Type[] value_types = GetValueTypes(device_data.m_data_type.m_category, device_data.m_data_type.m_id);
            // The count must match exactly: CreateFromList given [true, (byte)2] for
            // DATA_EXTERNAL_TRIGGER_PORT yields 2 values against 3 types and fails here.
            if ((value_types == null) || (value_types.Length != device_data.m_values.Count))
            {
                return false;
            }
            for (int i = 0; i < value_types.Length; i++)
            {
                // Uses GetType() equality, so the type must match exactly; a null entry also
                // fails.
                if ((device_data.m_values[i] == null) || (device_data.m_values[i].GetType() != value_types[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
