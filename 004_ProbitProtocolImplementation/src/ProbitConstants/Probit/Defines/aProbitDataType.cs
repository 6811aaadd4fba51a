// The maker's ProbitConstants library is not shipped with the program: these are the Probit data types
// that the four parts use, written from their call sites and from the frame format that cProbitFrame pins.
// Wire format: little-endian, no tags and no lengths: each value writes only its own bytes, and a List slot
// of a frame is the rest of the payload.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProbitConstants.Probit.Defines
{
    /// <summary>
    /// Each value's size and checksum are found by writing it into a scratch list, so GetLength and
    /// GetChecksum each cost one full ToBytes call. Reading goes through the static FromBytes and
    /// ReadOne, which create instances without running any constructor and then let the protected
    /// Read fill the fields.
    /// </summary>
    public abstract class aProbitDataType
    {
        /// <summary>
        /// Appends the bytes of this value
        /// </summary>
        public abstract void ToBytes(List<byte> list);

        /// <summary>
        /// Reads this value from data at position; false if the bytes do not form this value
        /// </summary>
        protected abstract bool Read(List<byte> data, ref int position);

        /// <summary>
        /// Smallest number of bytes of this type (fixed-size types: their size)
        /// </summary>
        protected virtual int GetMinimumLength()
        {
            // This default works for fixed-size types because they write the same number of bytes
            // whatever their field values, including the zeroed fields of an uninitialized object
            // made by ReadOne or GetMinLength. A type whose length varies must override it, as
            // cGearData does, so that ToBytes is not run on null fields.
            return GetLength();
        }

        public int GetLength()
        {
            List<byte> bytes = new List<byte>();
            ToBytes(bytes);
            return bytes.Count;
        }

        /// <summary>
        /// Adds the bytes modulo 256, with overflow wrapping in the byte. For example,
        /// cUShort(0x1234) writes 34 12, giving a checksum of 0x46.
        /// </summary>
        public byte GetChecksum()
        {
            List<byte> bytes = new List<byte>();
            ToBytes(bytes);
            byte checksum = 0;
            foreach (byte item in bytes)
            {
                // Byte addition wraps silently, because C# arithmetic is unchecked by default.
                // That wrap is what keeps the sum within 0..255.
                checksum += item;
            }
            return checksum;
        }

        /// <summary>
        /// Proofs if value fits the required type; a List type accepts its element type
        /// </summary>
        public static bool CompareType(aProbitDataType value, Type required_type, out bool source_is_list, out Type source_type)
        {
            // For a List<T> slot the check is made against T, so one element value satisfies a
            // list slot.
            source_is_list = IsList(required_type);
            source_type = source_is_list ? required_type.GetGenericArguments()[0] : required_type;
            // The comparison is exact type equality, not assignability. A cTriggerCondition
            // therefore does not satisfy a cUChar slot, and a null value never matches.
            return (value != null) && (value.GetType() == source_type);
        }

        /// <summary>
        /// Sum of the minimum lengths of the given types; a List may be empty
        /// </summary>
        public static int GetMinLength(List<Type> types)
        {
            // List types add nothing, because a list slot takes the rest of the payload and may be
            // empty. For example, the types cUShort, cULong and List<cUChar> give 2 + 4 = 6.
            int length = 0;
            foreach (Type type in types)
            {
                if (!IsList(type))
                {
                    // No constructor runs here. Only GetMinimumLength is called on the blank
                    // instance, so an override must not depend on field values.
                    length += ((aProbitDataType)FormatterServices.GetUninitializedObject(type)).GetMinimumLength();
                }
            }
            return length;
        }

        /// <summary>
        /// Reads one value of type (or, for a List type, values until data ends) from the front of data
        /// </summary>
        /// <returns>The value, a List of aProbitDataType, or null when data is too short</returns>
        public static object FromBytes(List<byte> data, bool remove, Type type, out bool is_list)
        {
            int position = 0;
            object result;
            is_list = IsList(type);
            if (is_list)
            {
                List<aProbitDataType> values = new List<aProbitDataType>();
                aProbitDataType value;
                // Elements are read until the bytes are used up or one element fails to read. On a
                // failure, the leftover bytes stay unconsumed and the list holds only the elements
                // before it. Empty data yields an empty list, not null.
                while ((position < data.Count) && ((value = ReadOne(type.GetGenericArguments()[0], data, ref position)) != null))
                {
                    values.Add(value);
                }
                result = values;
            }
            else
            {
                result = ReadOne(type, data, ref position);
            }
            // Only the bytes actually consumed are removed, which is position. A failed single
            // read leaves position at 0, so data is left unchanged.
            if (remove)
            {
                data.RemoveRange(0, position);
            }
            return result;
        }

        protected static aProbitDataType ReadOne(Type type, List<byte> data, ref int position)
        {
            // The instance is created without calling its constructor, so Read must set every
            // field it uses.
            aProbitDataType value = (aProbitDataType)FormatterServices.GetUninitializedObject(type);
            int start = position;
            // The length check comes first, which lets fixed-size Read methods index data without
            // their own bounds checks. A failed Read is rolled back to start, so callers never see
            // a partial read.
            if ((position + value.GetMinimumLength() <= data.Count) && value.Read(data, ref position))
            {
                return value;
            }
            position = start;
            return null;
        }

        private static bool IsList(Type type)
        {
            // Only the closed generic List<T> counts as a list; other collections and subclasses
            // of List do not.
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>));
        }

        /// <summary>
        /// Writes the lowest size bytes, least significant byte first, and drops any higher bits.
        /// For example, Put(list, 0x1234, 2) appends 0x34 and then 0x12.
        /// </summary>
        protected static void Put(List<byte> list, ulong value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                list.Add((byte)(value >> (8 * i)));
            }
        }

        /// <summary>
        /// This is the inverse of Put: byte i is shifted left by 8*i. It advances position by size
        /// and assumes the caller has checked that the bytes exist.
        /// </summary>
        protected static ulong Get(List<byte> data, ref int position, int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                value |= (ulong)data[position++] << (8 * i);
            }
            return value;
        }
    }

    public class cUChar : aProbitDataType
    {
        public byte m_value;
        public cUChar(byte value) { m_value = value; }
        public override void ToBytes(List<byte> list) { Put(list, m_value, 1); }
        protected override bool Read(List<byte> data, ref int position) { m_value = (byte)Get(data, ref position, 1); return true; }
    }

    public class cBool : aProbitDataType
    {
        public bool m_value;
        public cBool(bool value) { m_value = value; }
        public override void ToBytes(List<byte> list) { Put(list, m_value ? 1UL : 0UL, 1); }
        /// <summary>
        /// Any nonzero byte reads as true, while ToBytes always writes exactly 1 or 0.
        /// </summary>
        protected override bool Read(List<byte> data, ref int position) { m_value = Get(data, ref position, 1) != 0; return true; }
    }

    public class cUShort : aProbitDataType
    {
        public ushort m_value;
        public cUShort(ushort value) { m_value = value; }
        public override void ToBytes(List<byte> list) { Put(list, m_value, 2); }
        protected override bool Read(List<byte> data, ref int position) { m_value = (ushort)Get(data, ref position, 2); return true; }
    }

    public class cULong : aProbitDataType
    {
        public uint m_value;
        public cULong(uint value) { m_value = value; }
        public override void ToBytes(List<byte> list) { Put(list, m_value, 4); }
        protected override bool Read(List<byte> data, ref int position) { m_value = (uint)Get(data, ref position, 4); return true; }
    }

    public class cULong48 : aProbitDataType
    {
        public ulong m_value;
        public cULong48(ulong value) { m_value = value; }
        /// <summary>
        /// Only the low 48 bits are written, and a read value is always below 2^48.
        /// </summary>
        public override void ToBytes(List<byte> list) { Put(list, m_value, 6); }
        protected override bool Read(List<byte> data, ref int position) { m_value = Get(data, ref position, 6); return true; }
    }

    public class cULongLong : aProbitDataType
    {
        public ulong m_value;
        public cULongLong(ulong value) { m_value = value; }
        public override void ToBytes(List<byte> list) { Put(list, m_value, 8); }
        protected override bool Read(List<byte> data, ref int position) { m_value = Get(data, ref position, 8); return true; }
    }

    /// <summary>
    /// A physical value, sent as a signed 16 bit number of 1/scale units
    /// </summary>
    public abstract class aProbitScaledValue : aProbitDataType
    {
        protected short m_raw_value;
        /// <summary>
        /// The value is rounded to whole 1/scale units, with halves rounded away from zero. For
        /// example, cVoltage(1.2345) gives 1234.5, which becomes raw 1235 and reads back as 1.235.
        /// Raw values are limited to -32768..32767, which is -32.768..32.767 V at a scale of 1000.
        /// </summary>
        protected aProbitScaledValue(double value, double scale) { m_raw_value = (short)Math.Round(value * scale, MidpointRounding.AwayFromZero); }
        protected double GetValue(double scale) { return m_raw_value / scale; }
        /// <summary>
        /// The cast to ushort keeps the two's complement bits of negative values. For example,
        /// cCurrent(-1.5) gives raw -150, which is written as bytes 6A FF.
        /// </summary>
        public override void ToBytes(List<byte> list) { Put(list, (ushort)m_raw_value, 2); }
        /// <summary>
        /// Casting the 16-bit result back to short restores the sign, so bytes 6A FF read back as
        /// -150.
        /// </summary>
        protected override bool Read(List<byte> data, ref int position) { m_raw_value = (short)Get(data, ref position, 2); return true; }
    }

    public class cVoltage : aProbitScaledValue
    {
        public const double SCALE = 1000.0; // mV
        public cVoltage(double voltage) : base(voltage, SCALE) { }
        public double Voltage { get { return GetValue(SCALE); } }
    }

    /// <summary>
    /// Receiver threshold voltage
    /// </summary>
    public class cTVoltage : aProbitScaledValue
    {
        public const double SCALE = 1000.0; // mV
        public cTVoltage(double voltage) : base(voltage, SCALE) { }
        public double Voltage { get { return GetValue(SCALE); } }
    }

    public class cCurrent : aProbitScaledValue
    {
        public const double SCALE = 100.0; // 0.01 mA
        public cCurrent(double current) : base(current, SCALE) { }
        public double Current { get { return GetValue(SCALE); } }
    }

    public class cTemperature : aProbitScaledValue
    {
        public const double SCALE = 100.0; // 0.01 °C
        public cTemperature(double temperature) : base(temperature, SCALE) { }
        public double Temperature { get { return GetValue(SCALE); } }
    }

    /// <summary>
    /// One level of a timing session: u16 duration, u8 level
    /// </summary>
    public class cTimingData : aProbitDataType
    {
        public ushort m_duration;
        public bool m_high;

        public cTimingData(ushort duration, bool high)
        {
            m_duration = duration;
            m_high = high;
        }

        public override void ToBytes(List<byte> list)
        {
            Put(list, m_duration, 2);
            Put(list, m_high ? 1UL : 0UL, 1);
        }

        protected override bool Read(List<byte> data, ref int position)
        {
            m_duration = (ushort)Get(data, ref position, 2);
            m_high = Get(data, ref position, 1) != 0;
            return true;
        }
    }

    /// <summary>
    /// Session id (the device sends the session's TIMING_DATA with it as frame id), loops and idle times: 6 x u16
    /// </summary>
    public class cSessionControl : aProbitDataType
    {
        public ushort m_session_id;
        public ushort m_session_loops;
        public ushort m_minimum_idle_time_before_first_session_loop;
        public ushort m_minimum_idle_time_before_other_session_loops;
        public ushort m_minimum_idle_time_after_other_session_loops;
        public ushort m_minimum_idle_time_after_last_session_loop;

        /// <summary>
        /// All four idle times are set to zero.
        /// </summary>
        public cSessionControl(ushort session_id, ushort session_loops)
            : this(session_id, session_loops, 0, 0, 0, 0)
        {
        }

        public cSessionControl(ushort session_id, ushort session_loops, ushort before_first, ushort before_other, ushort after_other, ushort after_last)
        {
            m_session_id = session_id;
            m_session_loops = session_loops;
            m_minimum_idle_time_before_first_session_loop = before_first;
            m_minimum_idle_time_before_other_session_loops = before_other;
            m_minimum_idle_time_after_other_session_loops = after_other;
            m_minimum_idle_time_after_last_session_loop = after_last;
        }

        public override void ToBytes(List<byte> list)
        {
            // The array fixes the wire order, which Read must match field for field.
            foreach (ushort value in new ushort[] { m_session_id, m_session_loops, m_minimum_idle_time_before_first_session_loop,
                m_minimum_idle_time_before_other_session_loops, m_minimum_idle_time_after_other_session_loops, m_minimum_idle_time_after_last_session_loop })
            {
                Put(list, value, 2);
            }
        }

        protected override bool Read(List<byte> data, ref int position)
        {
            m_session_id = (ushort)Get(data, ref position, 2);
            m_session_loops = (ushort)Get(data, ref position, 2);
            m_minimum_idle_time_before_first_session_loop = (ushort)Get(data, ref position, 2);
            m_minimum_idle_time_before_other_session_loops = (ushort)Get(data, ref position, 2);
            m_minimum_idle_time_after_other_session_loops = (ushort)Get(data, ref position, 2);
            m_minimum_idle_time_after_last_session_loop = (ushort)Get(data, ref position, 2);
            return true;
        }
    }

    /// <summary>
    /// A bit frame (e.g. a DALI forward frame: 0x11 bits including the start bit, 4 stop half-bits):
    /// u16, u16, u8, u8, u8, u8, u64, u8, u8
    /// </summary>
    public class cBitFrameData : aProbitDataType
    {
        public ushort m_halfbit_duration_1;
        public ushort m_halfbit_duration_2;
        public byte m_slope_1;
        public byte m_slope_2;
        public bool m_msb_first;
        public byte m_number_of_bits;
        public ulong m_frame;
        public byte m_number_of_stop_halfbits;
        public bool m_inverted;

        public cBitFrameData(ushort halfbit_duration_1, ushort halfbit_duration_2, byte slope_1, byte slope_2, bool msb_first, byte number_of_bits, ulong frame, byte number_of_stop_halfbits, bool inverted)
        {
            m_halfbit_duration_1 = halfbit_duration_1;
            m_halfbit_duration_2 = halfbit_duration_2;
            m_slope_1 = slope_1;
            m_slope_2 = slope_2;
            m_msb_first = msb_first;
            m_number_of_bits = number_of_bits;
            m_frame = frame;
            m_number_of_stop_halfbits = number_of_stop_halfbits;
            m_inverted = inverted;
        }

        public override void ToBytes(List<byte> list)
        {
            Put(list, m_halfbit_duration_1, 2);
            Put(list, m_halfbit_duration_2, 2);
            Put(list, m_slope_1, 1);
            Put(list, m_slope_2, 1);
            Put(list, m_msb_first ? 1UL : 0UL, 1);
            Put(list, m_number_of_bits, 1);
            // All 8 bytes of the frame are always written, whatever m_number_of_bits says.
            Put(list, m_frame, 8);
            Put(list, m_number_of_stop_halfbits, 1);
            Put(list, m_inverted ? 1UL : 0UL, 1);
        }

        protected override bool Read(List<byte> data, ref int position)
        {
            m_halfbit_duration_1 = (ushort)Get(data, ref position, 2);
            m_halfbit_duration_2 = (ushort)Get(data, ref position, 2);
            m_slope_1 = (byte)Get(data, ref position, 1);
            m_slope_2 = (byte)Get(data, ref position, 1);
            m_msb_first = Get(data, ref position, 1) != 0;
            m_number_of_bits = (byte)Get(data, ref position, 1);
            m_frame = Get(data, ref position, 8);
            m_number_of_stop_halfbits = (byte)Get(data, ref position, 1);
            m_inverted = Get(data, ref position, 1) != 0;
            return true;
        }
    }

    public class cTriggerActionTarget : cUChar
    {
        public cTriggerActionTarget(byte target) : base(target) { }
    }

    public class cTriggerActionParameter : cUShort
    {
        public cTriggerActionParameter(ushort parameter) : base(parameter) { }
    }

    public class cTriggerCondition : cUChar
    {
        public cTriggerCondition(byte condition) : base(condition) { }
    }

    /// <summary>
    /// One bit per DALI short address 0..63
    /// </summary>
    public class cGearsAddressMask : cULongLong
    {
        public cGearsAddressMask(ulong mask) : base(mask) { }
    }

    public class cGearDataType : cUShort
    {
        public cGearDataType(ushort id) : base(id) { }
    }

    /// <summary>
    /// Gear data: the data type, a u8 count, then that many u32 values
    /// </summary>
    public class cGearData : aProbitDataType
    {
        public cGearDataType m_data_type;
        public List<aProbitDataType> m_values;

        public cGearData(cGearDataType data_type, List<aProbitDataType> values)
        {
            m_data_type = data_type;
            m_values = values;
        }

        /// <summary>
        /// This is the 2-byte data type plus the 1-byte count, which is the size of a value with no
        /// entries.
        /// </summary>
        protected override int GetMinimumLength()
        {
            return 3;
        }

        public override void ToBytes(List<byte> list)
        {
            m_data_type.ToBytes(list);
            // The count is stored as one byte, so only the low 8 bits of m_values.Count are
            // written. Read expects exactly that many values.
            Put(list, (ulong)m_values.Count, 1);
            m_values.ForEach(value => value.ToBytes(list));
        }

        protected override bool Read(List<byte> data, ref int position)
        {
            // The outer ReadOne has already checked for at least 3 bytes, so this read and the
            // count byte below always have data.
            m_data_type = (cGearDataType)ReadOne(typeof(cGearDataType), data, ref position);
            int count = (int)Get(data, ref position, 1);
            m_values = new List<aProbitDataType>();
            aProbitDataType value;
            // Each entry is read as a 4-byte cULong. For example, 05 00 02 followed by 8 bytes
            // gives data type 5, count 2 and two values, 11 bytes in all.
            while ((m_values.Count < count) && ((value = ReadOne(typeof(cULong), data, ref position)) != null))
            {
                m_values.Add(value);
            }
            // If fewer than count values fit in the data, the read fails and ReadOne rewinds
            // position to where this value started.
            return m_values.Count == count;
        }
    }
}
