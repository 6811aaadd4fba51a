/*
 * Holds device information read from a Probit device and writes calibration records to the
 * device's non-volatile memory. ReadInformation only sends one request per information type
 * through m_probit_api. UpdateInformationValues takes lists of cInformationData and copies their
 * typed values into the public fields, and Reset zeroes those fields; both hold
 * m_information_data_change_lock. The three WriteNVM methods each build a cProbitFrame of typed
 * values, serialize it and send it in direct mode, waiting a second after a successful send.
 * ToString turns the stored fields into a multi-line text report, and every read or write method
 * does nothing while m_probit_api is null.
 */
namespace Probit_Calibrator
{
    using GalvoDex;
    using GalvoDex.Communication;
    using ProbitConstants.Probit.Defines;
    using SupportLibrary.List;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal class cProbitInformationData
    {
        /// <summary>
        /// Zeroes every stored value under the change lock, so it cannot interleave with an
        /// UpdateInformationValues call; m_hw_type becomes the enum member whose value is 0.
        /// </summary>
        internal void Reset()
        {
            lock (this.m_information_data_change_lock)
            {
                this.m_fw_version = 0;
                this.m_max_frame_length = 0;
                this.m_year = 0;
                this.m_month = 0;
                this.m_day = 0;
                this.m_id = 0;
                this.m_status = 0;
                this.m_hw_type = 0;
                this.m_num_gears = 0;
                this.m_supported_device_types = 0;
                this.m_supported_function_blocks = 0;
                this.m_supported_gear_features = 0;
                this.m_num_app_controllers = 0;
                this.m_num_inputs = 0;
                this.m_supported_instance_types = 0;
                this.m_evaluation_time = 0;
                this.m_evaluation_duration = 0;
            }
        }

        /// <summary>
        /// Returns true if at least one entry passed IsValid and had one of the five handled types.
        /// It returns false for a null or empty list, or one holding only rejected entries or other
        /// types such as SPECIFIC_INFO. If the list has two entries of the same type, the later one
        /// overwrites the earlier.
        /// </summary>
        internal bool UpdateInformationValues(List<cInformationData> information_data_values)
        {
            bool ret_val = false;

            if (information_data_values != null)
            {
                lock (this.m_information_data_change_lock)
                {
                    foreach (cInformationData information_data in information_data_values)
                    {
                        // Entries that fail IsValid are skipped without changing ret_val. The
                        // casts below depend on each entry holding its values in exactly this
                        // order and of exactly these wrapper types; any other type at an index
                        // throws InvalidCastException.
                        if (cInformationDataEnums.IsValid(information_data))
                        {
                            switch (information_data.m_info_type)
                            {
                                case cInformationDataEnums.eInformationType.API_INFO_HARDWARE:
                                    // API_INFO_HARDWARE carries eight values: the hardware type
                                    // byte, the firmware byte, then year, month, day, id, status
                                    // and the maximum frame length.
                                    this.m_hw_type = SupportLibrary.Enum.cEnum.GetEnum<GalvoDex.Global.Defines.eHardwareDeviceType>(((cUChar)information_data.m_info_values[0]).m_value);
                                    this.m_fw_version = ((cUChar)information_data.m_info_values[1]).m_value;
                                    this.m_year = ((cUShort)information_data.m_info_values[2]).m_value;
                                    this.m_month = ((cUChar)information_data.m_info_values[3]).m_value;
                                    this.m_day = ((cUChar)information_data.m_info_values[4]).m_value;
                                    this.m_id = ((cUShort)information_data.m_info_values[5]).m_value;
                                    this.m_status = ((cUShort)information_data.m_info_values[6]).m_value;
                                    this.m_max_frame_length = ((cUShort)information_data.m_info_values[7]).m_value;
                                    ret_val = true;
                                    break;
                                // DEV_INFO_SUPPORTED carries the gear count followed by three
                                // 64-bit masks.
                                case cInformationDataEnums.eInformationType.DEV_INFO_SUPPORTED:
                                    this.m_num_gears = ((cUChar)information_data.m_info_values[0]).m_value;
                                    this.m_supported_device_types = ((cULongLong)information_data.m_info_values[1]).m_value;
                                    this.m_supported_function_blocks = ((cULongLong)information_data.m_info_values[2]).m_value;
                                    this.m_supported_gear_features = ((cULongLong)information_data.m_info_values[3]).m_value;
                                    ret_val = true;
                                    break;
                                case cInformationDataEnums.eInformationType.DEV_INFO_NUM_APP_CTRL:
                                    this.m_num_app_controllers = ((cUChar)information_data.m_info_values[0]).m_value;
                                    ret_val = true;
                                    break;
                                // DEV_INFO_NUM_INPUT_DEV carries the input count and a 64-bit mask
                                // of supported instance types.
                                case cInformationDataEnums.eInformationType.DEV_INFO_NUM_INPUT_DEV:
                                    this.m_num_inputs = ((cUChar)information_data.m_info_values[0]).m_value;
                                    this.m_supported_instance_types = ((cULongLong)information_data.m_info_values[1]).m_value;
                                    ret_val = true;
                                    break;
                                // TEST_EVALUATION_TIME carries two 32-bit values, the same pair
                                // that WriteNVMEvaluationInfo writes.
                                case cInformationDataEnums.eInformationType.TEST_EVALUATION_TIME:
                                    this.m_evaluation_time = ((cULong)information_data.m_info_values[0]).m_value;
                                    this.m_evaluation_duration = ((cULong)information_data.m_info_values[1]).m_value;
                                    ret_val = true;
                                    break;
                            }
                        }
                    }
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Only sends the requests; it neither waits for answers nor updates any field itself. The
        /// frame ID is set first, so all six requests go out with CURRENT_FRAME_ID.
        /// UpdateInformationValues has no case for SPECIFIC_INFO.
        /// </summary>
        public void ReadInformation()
        {
            if (this.m_probit_api != null)
            {
                this.m_probit_api.SetFrameID(cCalibration.CURRENT_FRAME_ID);
                this.m_probit_api.GetDeviceInformation(cInformationDataEnums.eInformationType.API_INFO_HARDWARE);
                this.m_probit_api.GetDeviceInformation(cInformationDataEnums.eInformationType.DEV_INFO_SUPPORTED);
                this.m_probit_api.GetDeviceInformation(cInformationDataEnums.eInformationType.DEV_INFO_NUM_APP_CTRL);
                this.m_probit_api.GetDeviceInformation(cInformationDataEnums.eInformationType.DEV_INFO_NUM_INPUT_DEV);
                this.m_probit_api.GetDeviceInformation(cInformationDataEnums.eInformationType.SPECIFIC_INFO);
                this.m_probit_api.GetDeviceInformation(cInformationDataEnums.eInformationType.TEST_EVALUATION_TIME);
            }
        }

        private const int NVM_SYSTEM_INFORMATION_SIZE = 8;
        private const int NVM_DONGLE_INFORMATION_SIZE = 0x40;
        private const int NVM_EVALUATION_INFORMATION_SIZE = 8;

        /// <summary>
        /// The high nibble holds the major version minus one and the low nibble holds the minor
        /// version; ToString decodes it.
        /// </summary>
        public byte m_fw_version;
        public ushort m_max_frame_length;
        public ushort m_year;
        public byte m_month;
        public byte m_day;
        public ushort m_id;
        public ushort m_status;
        public GalvoDex.Global.Defines.eHardwareDeviceType m_hw_type;
        public byte m_num_gears;
        public ulong m_supported_device_types;
        public ulong m_supported_function_blocks;
        public ulong m_supported_gear_features;
        public byte m_num_app_controllers;
        public byte m_num_inputs;
        public ulong m_supported_instance_types;
        public uint m_evaluation_time;
        public uint m_evaluation_duration;
        internal cProbitAPI m_probit_api;

        /// <summary>
        /// The payload starts with the bytes 0 and 3. Then come year, month, day and id, and status
        /// is written as 0. From year through status this is the same layout that API_INFO_HARDWARE
        /// reads back.
        /// </summary>
        public void WriteNVMSystemInfo(ushort year, byte month, byte day, ushort id)
        {
            if (this.m_probit_api != null)
            {
                List<aProbitDataType> values = SupportLibrary.List.cList<aProbitDataType>.CreateList(new aProbitDataType[] { 
                    new cUChar(0), new cUChar(3), new cUShort(year), new cUChar(month), new cUChar(day), new cUShort(id), new cUShort(0)
                 });
                GalvoDex.Communication.cProbitFrame data = new cProbitFrame(0xdade, cCalibration.CURRENT_FRAME_ID, 0x12, 0, 0, values);

                if (data != null)
                {
                    // SetFrameValid is called before ToBytes, so the serialized bytes include
                    // whatever that call sets on the frame.
                    data.SetFrameValid(0);

                    List<byte> byte_list = new List<byte>();

                    data.ToBytes(byte_list);

                    // The one-second sleep blocks the calling thread and happens only when the
                    // send succeeded. A failed send returns at once and the caller is not told.
                    if (this.m_probit_api.SendDataDirectMode(byte_list))
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// The payload starts with the bytes 1 and 4. The parameters follow in signature order,
        /// with zero-valued fields written between them. The hardware type is written as a raw byte
        /// here, while UpdateInformationValues turns it into the enum.
        /// </summary>
        public void WriteNVMDongleInfo(byte hardware_device_type, byte number_of_ballasts, ulong supported_device_types, ulong supported_function_blocks, ulong supported_gear_features, byte number_of_app_controllers, byte number_of_input_devices, ulong supported_instance_types)
        {
            if (this.m_probit_api != null)
            {
                List<aProbitDataType> values = SupportLibrary.List.cList<aProbitDataType>.CreateList(new aProbitDataType[] { 
                    new cUChar(1), new cUChar(4), new cUChar(hardware_device_type), new cUChar(number_of_ballasts), new cULongLong(supported_device_types), new cULongLong(supported_function_blocks), new cULongLong(supported_gear_features), new cULong(0), new cUShort(0), new cUChar(number_of_app_controllers), 
                    new cULongLong(0L), new cULong(0), new cUShort(0), new cUChar(0), new cUChar(number_of_input_devices), new cULongLong(supported_instance_types), new cULong(0), new cUShort(0), new cUChar(0)
                 });
                // The same frame source and frame ID are used as in the other writes; only the
                // third constructor argument and the values differ.
                GalvoDex.Communication.cProbitFrame data = new cProbitFrame(0xdade, cCalibration.CURRENT_FRAME_ID, 0x4a, 0, 0, values);

                if (data != null)
                {
                    data.SetFrameValid(0);

                    List<byte> byte_list = new List<byte>();

                    data.ToBytes(byte_list);

                    // As with the system record, the calling thread waits a second only after a
                    // successful send.
                    if (this.m_probit_api.SendDataDirectMode(byte_list))
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// The payload starts with the bytes 2 and 5, followed by the two 32-bit values in the
        /// order that TEST_EVALUATION_TIME reads them back.
        /// </summary>
        public void WriteNVMEvaluationInfo(uint eval_time, uint eval_duration)
        {
            if (this.m_probit_api != null)
            {
                List<aProbitDataType> values = SupportLibrary.List.cList<aProbitDataType>.CreateList(new aProbitDataType[] { new cUChar(2), new cUChar(5), new cULong(eval_time), new cULong(eval_duration) });
                GalvoDex.Communication.cProbitFrame data = new cProbitFrame(0xdade, cCalibration.CURRENT_FRAME_ID, 0x12, 0, 0, values);

                if (data != null)
                {
                    data.SetFrameValid(0);

                    List<byte> byte_list = new List<byte>();

                    data.ToBytes(byte_list);

                    // As with the other two writes, the calling thread waits a second only after a
                    // successful send.
                    if (this.m_probit_api.SendDataDirectMode(byte_list))
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the report line by line with CRLF separators. The date is zero-padded to four,
        /// two and two digits. The hardware name comes from cProbitConnectionInfo, and the mask
        /// fields print as plain decimal numbers.
        /// </summary>
        public override string ToString()
        {
            string ret_val = "";

            ret_val += "Initialization date = " + this.m_year.ToString("0000") + "-" + this.m_month.ToString("00") + "-" + this.m_day.ToString("00");
            ret_val += "\r\nID = " + this.m_id;
            ret_val += "\r\nHW type = " + cProbitConnectionInfo.GetHardwareName(this.m_hw_type);
            // Masking with 240 and shifting by 4 gives the high nibble plus one, and masking with
            // 15 gives the low nibble. For example, 0x23 gives (2+1).3, which prints "3.3", and 0
            // prints "1.0".
            ret_val += "\r\nFW = " + ((((this.m_fw_version & 240) >> 4) + 1) + "." + (this.m_fw_version & 15));
            ret_val += "\r\nStatus = " + this.m_status;
            ret_val += "\r\nNumber of gears = " + this.m_num_gears;
            ret_val += "\r\nSupported device types = " + this.m_supported_device_types;
            ret_val += "\r\nSupported function blocks = " + this.m_supported_function_blocks;
            ret_val += "\r\nSupported gear features = " + this.m_supported_gear_features;
            ret_val += "\r\nNumber of application controllers = " + this.m_num_app_controllers;
            ret_val += "\r\nNumber of inputs = " + this.m_num_inputs;
            ret_val += "\r\nSupported instance types = " + this.m_supported_instance_types;
            ret_val += "\r\nEvaluation time = " + this.m_evaluation_time;
            ret_val += "\r\nEvaluation duration = " + this.m_evaluation_duration;

            return ret_val;
        }

        /// <summary>
        /// Reset and UpdateInformationValues both lock on this object. Because it is internal,
        /// other code in the assembly can take the same lock while it reads the public fields.
        /// </summary>
        internal object m_information_data_change_lock = new object();
    }
}
