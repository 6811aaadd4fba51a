// Device information and the selector enums of the Probit commands (part of the missing ProbitConstants,
// see aProbitDataType.cs). Wire of cInformationData: u8 information type, then the values that
// cInformationDataEnums' table gives for it; an information type without a layout carries the rest as bytes.
using System;
using System.Collections.Generic;

namespace ProbitConstants.Probit.Defines
{
    public class cInformationData : aProbitDataType
    {
        public cInformationDataEnums.eInformationType m_info_type;
        public List<aProbitDataType> m_info_values;

        public cInformationData(cInformationDataEnums.eInformationType info_type, List<aProbitDataType> info_values)
        {
            m_info_type = info_type;
            m_info_values = info_values;
        }

        protected override int GetMinimumLength()
        {
            // Only the type byte is required, since an information type without a layout may carry
            // nothing after it.
            return 1;
        }

        public override void ToBytes(List<byte> list)
        {
            Put(list, (ulong)m_info_type, 1);
            // Values are written without a check against the layout.
            m_info_values.ForEach(value => value.ToBytes(list));
        }

        protected override bool Read(List<byte> data, ref int position)
        {
            // The byte is cast without a range check. A number outside eInformationType reaches
            // the default branch and is read as raw bytes.
            m_info_type = (cInformationDataEnums.eInformationType)Get(data, ref position, 1);
            Type[] value_types = cInformationDataEnums.GetValueTypes(m_info_type);
            m_info_values = new List<aProbitDataType>();
            if (value_types == null)
            {
                // With no layout, every byte up to the end of data becomes one cUChar value. This
                // item must therefore be the last thing in the buffer.
                while (position < data.Count)
                {
                    m_info_values.Add(ReadOne(typeof(cUChar), data, ref position));
                }
                return true;
            }
            foreach (Type value_type in value_types)
            {
                aProbitDataType value = ReadOne(value_type, data, ref position);
                // A failed value fails the read. The values before it stay in m_info_values.
                if (value == null)
                {
                    return false;
                }
                m_info_values.Add(value);
            }
            return true;
        }
    }

    public static class cInformationDataEnums
    {
        public enum eInformationType
        {
            API_INFO_HARDWARE = 0,
            DEV_INFO_SUPPORTED = 1,
            DEV_INFO_NUM_APP_CTRL = 2,
            DEV_INFO_NUM_INPUT_DEV = 3,
            SPECIFIC_INFO = 4,
            TEST_EVALUATION_TIME = 5
        }

        /// <summary>
        /// The value types of an information type, in wire order; null for SPECIFIC_INFO and unknown types
        /// </summary>
        public static Type[] GetValueTypes(eInformationType info_type)
        {
            // A new array is built on every call, so a caller may change the result without
            // affecting later calls.
            Type u8 = typeof(cUChar), u16 = typeof(cUShort), u32 = typeof(cULong), u64 = typeof(cULongLong);
            switch (info_type)
            {
                case eInformationType.API_INFO_HARDWARE:
                    // hardware type, firmware version, year, month, day, id, status, maximum frame length
                    return new Type[] { u8, u8, u16, u8, u8, u16, u16, u16 };
                case eInformationType.DEV_INFO_SUPPORTED:
                    // number of gears, supported device types, function blocks, gear features
                    return new Type[] { u8, u64, u64, u64 };
                case eInformationType.DEV_INFO_NUM_APP_CTRL:
                    return new Type[] { u8 };
                case eInformationType.DEV_INFO_NUM_INPUT_DEV:
                    // number of inputs, supported instance types
                    return new Type[] { u8, u64 };
                case eInformationType.TEST_EVALUATION_TIME:
                    // evaluation time, evaluation duration
                    return new Type[] { u32, u32 };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A known layout and exactly its values
        /// </summary>
        public static bool IsValid(cInformationData information_data)
        {
            if ((information_data == null) || (information_data.m_info_values == null))
            {
                return false;
            }
            Type[] value_types = GetValueTypes(information_data.m_info_type);
            // SPECIFIC_INFO has no layout and so is never valid here, though Read accepts it.
            if ((value_types == null) || (value_types.Length != information_data.m_info_values.Count))
            {
                return false;
            }
            for (int i = 0; i < value_types.Length; i++)
            {
                if ((information_data.m_info_values[i] == null) || (information_data.m_info_values[i].GetType() != value_types[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static class cTriggerActionEnums
    {
        /// <summary>
        /// No members are named, so such a value exists only as a cast number.
        /// </summary>
        public enum eClearTriggerAction { }
    }

    public static class cMacroModeEnums
    {
        public enum eMacroMode { }
    }

    public static class cConditionalFrameGeneratorEnums
    {
        public enum eConditionMode { }
    }

    public static class cIOExtensionDataEnums
    {
        public enum eMode
        {
            SIMPLE = 0,
            ACTIVE = 1
        }

        public enum eBaudrate
        {
            /// <summary>
            /// The member's value is 0, so casting it to a number gives 0, not the rate in its
            /// name.
            /// </summary>
            BAUD_460800 = 0
        }
    }
}
