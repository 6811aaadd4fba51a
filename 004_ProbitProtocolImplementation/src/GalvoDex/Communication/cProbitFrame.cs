using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;

using GalvoDex.Global;
using GalvoDex.Global.Defines;
using SupportLibrary.List;
using SupportLibrary.Numbers;
using SupportLibrary.Enum;
using ProbitConstants.Probit.Defines;

namespace GalvoDex.Communication
{
    /// <summary>
    /// One Probit frame: an 8-byte overhead (2 header, 2 frame ID, 2 length, 1 packet index, 1
    /// checksum) followed by the payload items. Outgoing frames go through CreateProbitCommand,
    /// then SetFrameValid, then ToBytes. Incoming frames are read by FromBytes.
    /// </summary>
    public class cProbitFrame
    {
        // 8 Byte HEADER
        // 2 Byte Main Header (e.g. CONTROL_INTENSITY)
        // 2 Byte Frame ID
        // 2 Byte frameLength
        // 1 Byte PacketIndex
        // 1 Byte Checksum
        // frameData => payload
        //
        // HEADER SIZE
        public const int HEADER_SIZE = 2;
        // FRAME ID SIZE
        public const int FRAME_ID_SIZE = 2;
        // FRAME LENGTH SIZE
        public const int FRAME_LENGTH_SIZE = 2;
        // FRAME PACKET INDEX SIZE
        public const int FRAME_PACKET_INDEX_SIZE = 1;
        // CHECKSUM SIZE
        public const int CHECKSUM_SIZE = 1;
        // PROBIT OVERHEAD SIZE 
        public const int PROBIT_OVERHEAD_SIZE = (HEADER_SIZE + FRAME_ID_SIZE + FRAME_LENGTH_SIZE + FRAME_PACKET_INDEX_SIZE + CHECKSUM_SIZE);
        // PROBIT MINIMUM FRAME SIZE
        // -> frameLength must be gather or equal to this
        public const int PROBIT_MINIMUM_FRAME_SIZE = (PROBIT_OVERHEAD_SIZE);
        // PROBIT MAXIMUM FRAME SIZE
        // -> frameLength must be smaller or equal to this
        public const int PROBIT_MAXIMUM_FRAME_SIZE = (ushort.MaxValue); // 2^ (2 byte-8bit) - 1 = 65535



        /// <summary>
        /// Frame Header (2 Byte)
        /// </summary>
        public ushort m_header;
        /// <summary>
        /// Frame ID (2 Byte)
        /// </summary>
        public ushort m_frame_id;
        /// <summary>
        /// Frame Length (2 Byte)
        /// </summary>
        public ushort m_frame_length;
        /// <summary>
        /// Frame PacketIndex (1 Byte)
        /// </summary>
        public byte m_frame_packet_index;
        /// <summary>
        /// Frame Checksum (1 Byte)
        /// </summary>
        public byte m_checksum;
        /// <summary>
        /// Frame Data (n Byte)
        /// </summary>
        public List<aProbitDataType> m_frame_data;



        /// <summary>
        /// All ProbitCommand Header Codes
        /// </summary>
        public enum eProbitCommand
        {
            /// <summary>
            /// -1 lies outside the ushort range, so no 2-byte header can carry it. It is only the
            /// fallback passed to GetEnum.
            /// </summary>
            UNKNOWN = -1,
            /// <summary>
            /// Command codes are matched against the raw ushort header, and the low byte goes first
            /// on the wire. For example 257 = 0x0101 is sent as 0x01, 0x01. No command code equals
            /// an answer code, so a header is at most one of the two kinds.
            /// </summary>
            GET_DEVICE_INFORMATION = 1,
            SET_DEVICE_DATA_VALUE = 257,
            GET_DEVICE_DATA_VALUE = 513,
            SET_CALIBRATION_OUTPUT_MODE = 769,
            SETUP_TRIGGER_ACTION = 4097,
            SET_SOFT_TRIGGER_CONDITION = 4353,
            SETUP_MACRO_MODE = 8193,
            ADD_WAIT_TO_MACRO = 8449,
            ADD_DEVICE_DATA_TO_MACRO = 8705,
            SETUP_IO_EXTENSION_DATA = 12289,
            TRANSMIT_IO_EXTENSION_DATA = 12545,
            FLUSH_COMMUNICATION_PIPE = 64769,
            RESET_DEVICE = 65025,
            REBOOT_DEVICE = 65281,
            BUILD_SESSION_BUFFER_TIMING = 2,
            BUILD_SESSION_BUFFER_BIT_FRAME = 258,
            ADD_SESSION_PIPE_BIT_FRAME = 514,
            STOP_CURRENT_SESSION_TRANSMISSION = 770,
            CLEAR_SESSION_BUFFER_AND_SESSION_PIPE = 1026,
            SETUP_PULSE_TRIGGER = 4098,
            LOCK_GEARS_SIMULATION = 3,
            SET_GEAR_DATA_VALUE = 259,
            GET_GEAR_DATA_VALUE = 515,
            RESET_GEAR = 771,
            SETUP_CONDITIONAL_FRAME_GENERATOR = 1027,
            START_CONDITIONAL_FRAME_GENERATOR = 1283,
            STOP_CONDITIONAL_FRAME_GENERATOR = 1539,
        }
        /// <summary>
        /// All ProbitAnswerAndUpdate Header Codes
        /// </summary>
        public enum eProbitAnswerAndUpdate
        {
            UNKNOWN = -1,
            /// <summary>
            /// 65535 = 0xFFFF, 65279 = 0xFEFF and 65023 = 0xFDFF. The values must stay distinct
            /// from every command code so that IsCommandHeader and IsAnswerOrUpdateHeader never
            /// both hold.
            /// </summary>
            ACKNOWLEDGE = 65535,
            NOT_ACKNOWLEDGE = 65279,
            BUFFER_FULL_ERROR = 65023,
            DEVICE_INFORMATION = 254, 
            DEVICE_DATA_VALUE = 766,
            GEAR_DATA_VALUE = 764, 
            BOOT_COMPLETE = 65534, 
            IO_EXTENSION_DATA_ACKNOWLEDGE = 35070, 
            FRAME_RECEIVED = 33020, 
            GEAR_DATA_VALUE_CHANGE = 33276, 
            TIMING_DATA = 65533, 
            DEBUG_DATA = 56282 
        }

        /// <summary>
        /// Determines the data frame flow for all Probit command.
        /// </summary>
        /// <param name="header">Probit command header</param>
        /// <param name="value_type">Determined data type list</param>
        private static bool GetCommandDataTypes(ushort header, ref List<Type> value_type)
        {
            // Value Type must be set
            if (value_type != null)
            {
                // Clear Value Types
                value_type.Clear();
                // Get Probit Command
                eProbitCommand command = SupportLibrary.Enum.cEnum.GetEnum<eProbitCommand>(header, eProbitCommand.UNKNOWN);
                // Each case lists the parameter types in payload order. A List<> type may only
                // stand last, because ProofParameters rejects a list match at any other position.
                switch (command)
                {
                    case eProbitCommand.GET_DEVICE_INFORMATION:
                        value_type.Add(typeof(cUChar));
                        break;

                    case eProbitCommand.SET_DEVICE_DATA_VALUE:
                        value_type.Add(typeof(List<cDeviceData>));
                        break;
                    case eProbitCommand.GET_DEVICE_DATA_VALUE:
                        value_type.Add(typeof(List<cDeviceDataType>));
                        break;

                    case eProbitCommand.SET_CALIBRATION_OUTPUT_MODE:
                        value_type.Add(typeof(cBool));
                        break;

                    case eProbitCommand.SETUP_TRIGGER_ACTION:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cTriggerActionTarget));
                        value_type.Add(typeof(cTriggerActionParameter));
                        value_type.Add(typeof(cTriggerCondition));
                        break;

                    case eProbitCommand.BUILD_SESSION_BUFFER_TIMING:
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cSessionControl));
                        value_type.Add(typeof(List<cTimingData>));
                        break;

                    case eProbitCommand.BUILD_SESSION_BUFFER_BIT_FRAME:
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cSessionControl));
                        value_type.Add(typeof(cBitFrameData));
                        break;

                    case eProbitCommand.ADD_SESSION_PIPE_BIT_FRAME:
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cSessionControl));
                        value_type.Add(typeof(cBitFrameData));
                        break;

                    case eProbitCommand.SETUP_PULSE_TRIGGER:
                        value_type.Add(typeof(cUShort));
                        value_type.Add(typeof(cUShort));
                        value_type.Add(typeof(cUShort));
                        value_type.Add(typeof(cVoltage));
                        break;

                    case eProbitCommand.LOCK_GEARS_SIMULATION:
                        value_type.Add(typeof(cBool));
                        break;

                    case eProbitCommand.SET_GEAR_DATA_VALUE:
                        value_type.Add(typeof(cUShort));
                        value_type.Add(typeof(cGearsAddressMask));
                        value_type.Add(typeof(List<cGearData>));
                        break;

                    case eProbitCommand.GET_GEAR_DATA_VALUE:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(List<cGearDataType>));
                        break;

                    case eProbitCommand.RESET_GEAR:
                        value_type.Add(typeof(cGearsAddressMask));
                        break;

                    // There is no list type here, so exactly these 11 positions are checked.
                    case eProbitCommand.SETUP_CONDITIONAL_FRAME_GENERATOR:
                        value_type.Add(typeof(cSessionControl));
                        value_type.Add(typeof(cBitFrameData));
                        value_type.Add(typeof(cUShort));
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cULong));
                        value_type.Add(typeof(cULongLong));
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cULong));
                        value_type.Add(typeof(cULongLong));
                        value_type.Add(typeof(cUChar));
                        break;

                    case eProbitCommand.SET_SOFT_TRIGGER_CONDITION:
                        value_type.Add(typeof(cUShort));
                        break;

                    case eProbitCommand.SETUP_MACRO_MODE:
                        value_type.Add(typeof(cUChar));
                        break;
                    case eProbitCommand.ADD_WAIT_TO_MACRO:
                        value_type.Add(typeof(cULong));
                        break;
                    case eProbitCommand.ADD_DEVICE_DATA_TO_MACRO:
                        value_type.Add(typeof(cDeviceData));
                        value_type.Add(typeof(cULong));
                        break;

                    case eProbitCommand.SETUP_IO_EXTENSION_DATA:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cUChar));
                        break;

                    case eProbitCommand.TRANSMIT_IO_EXTENSION_DATA:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cUShort));
                        value_type.Add(typeof(List<cUChar>));
                        break;

                    // These commands have no payload. The type list stays empty and the method
                    // still returns true, so they are accepted with no parameters.
                    case eProbitCommand.FLUSH_COMMUNICATION_PIPE:
                        break;
                    case eProbitCommand.RESET_DEVICE:
                        break;
                    case eProbitCommand.REBOOT_DEVICE:
                        break;

                    case eProbitCommand.STOP_CURRENT_SESSION_TRANSMISSION:
                        break;

                    case eProbitCommand.CLEAR_SESSION_BUFFER_AND_SESSION_PIPE:
                        break;

                    case eProbitCommand.START_CONDITIONAL_FRAME_GENERATOR:
                        break;

                    case eProbitCommand.STOP_CONDITIONAL_FRAME_GENERATOR:
                        break;

                    // Every named command has a case, so only unmatched headers reach this point.
                    // A new eProbitCommand member without a case makes CreateProbitCommand return
                    // null.
                    default:
                        return false;
                }
                return true;
            }
            // A null type list also fails, just like an unknown header.
            return false;
        }

        /// <summary>
        /// Determines the data frame flow for all Probit answers and updates.
        /// </summary>
        /// <param name="header">Probit answer or update header</param>
        /// <param name="value_type">Determined data value type</param>
        private static bool GetAnswerDataTypes(ushort header, ref List<Type> value_type)
        {
            // Value Type must be set
            if (value_type != null)
            {
                // Clear Value Types
                value_type.Clear();
                // Get Probit Answer
                eProbitAnswerAndUpdate answer_header = SupportLibrary.Enum.cEnum.GetEnum<eProbitAnswerAndUpdate>(header, eProbitAnswerAndUpdate.UNKNOWN);
                // The types returned here tell FromBytes how to cut the payload, in this order.
                // Any header without a case, including every command header, makes FromBytes
                // return null.
                switch (answer_header)
                {
                    case eProbitAnswerAndUpdate.DEVICE_INFORMATION:
                        value_type.Add(typeof(cInformationData));
                        break;
                    case eProbitAnswerAndUpdate.DEVICE_DATA_VALUE:
                        value_type.Add(typeof(List<cDeviceData>));
                        break;

                    case eProbitAnswerAndUpdate.GEAR_DATA_VALUE:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(List<cGearData>));
                        break;

                    case eProbitAnswerAndUpdate.DEBUG_DATA:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(List<cULong>));
                        break;

                    case eProbitAnswerAndUpdate.IO_EXTENSION_DATA_ACKNOWLEDGE:
                        value_type.Add(typeof(List<cUChar>));
                        break;

                    case eProbitAnswerAndUpdate.FRAME_RECEIVED:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cULong48));
                        value_type.Add(typeof(cULong48));
                        value_type.Add(typeof(cULong48));
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(cULong));
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cBool));
                        value_type.Add(typeof(cBool));
                        break;

                    case eProbitAnswerAndUpdate.GEAR_DATA_VALUE_CHANGE:
                        value_type.Add(typeof(cULongLong));
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(List<cGearData>));
                        break;

                    case eProbitAnswerAndUpdate.TIMING_DATA:
                        value_type.Add(typeof(cUChar));
                        value_type.Add(typeof(List<cTimingData>));
                        break;

                    // These answers carry no payload. An empty type list with true still lets
                    // FromBytes accept them.
                    case eProbitAnswerAndUpdate.ACKNOWLEDGE:
                    case eProbitAnswerAndUpdate.NOT_ACKNOWLEDGE:
                    case eProbitAnswerAndUpdate.BUFFER_FULL_ERROR:
                    case eProbitAnswerAndUpdate.BOOT_COMPLETE:
                        break;
                    default:
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Constructor - Creates a Probit-Frame from the given values
        /// </summary>
        public cProbitFrame(ushort header, ushort frame_id, ushort frame_length, byte frame_packet_index, byte checksum, List<aProbitDataType> frame_data)
        {
            // Nothing is validated here. The list reference is stored as given, so later changes
            // to the caller's list change this frame. Length and checksum are taken as passed.
            m_header = header;
            m_frame_id = frame_id;
            m_frame_length = frame_length;
            m_frame_packet_index = frame_packet_index;
            m_checksum = checksum;
            m_frame_data = frame_data;
        }



        /// <summary>
        /// Compare the given parameters with the given data type list
        /// </summary>
        public static bool ProofParameters(List<aProbitDataType> parameters, List<Type> value_type)
        {
            // Both parameters must be avaliable
            // -> Count of given parameters must be atleast same as value_type 
            if (parameters != null && value_type != null && parameters.Count >= value_type.Count)
            {
                // Proof each parameter if the type are satisfied
                for (int i = 0; i < value_type.Count; i++)
                {
                    // Get required type
                    Type required_type = value_type[i];
                    // Get current type
                    Type actual_type = parameters[i].GetType();
                    bool source_is_list = false;
                    Type source_type = null;
                    // Proof
                    bool valid = aProbitDataType.CompareType(parameters[i], required_type, out source_is_list, out source_type);
                    // Exact type equality is not required. CompareType decides, and it also
                    // reports whether the match was against a list type.
                    if (!valid)
                    {
                        return false; // Wrong type
                    }
                    // A matched list takes up parameter i and every parameter after it. For
                    // example, with SET_GEAR_DATA_VALUE [cUShort, cGearsAddressMask,
                    // List<cGearData>] and five parameters, positions 2 to 4 form the list.
                    if (source_is_list)
                    {
                        // Check if this parameter is the last one in the required data type parameter list
                        // -> It MUST be the last one since the list can contains multiple parameters
                        if (i < (value_type.Count - 1))
                        {
                            // A list anywhere but last could not be delimited, because its element
                            // count is not fixed.
                            return false; // Wrong enumeration range
                        }
                        // All other parameters must be of the same type
                        // as the last iterated one
                        for (int j = i + 1; j < parameters.Count; j++)
                        {
                            // Use actual type
                            if (parameters[j].GetType() != source_type)
                            {
                                return false; // Wrong type
                            }
                        }

                    }
                }
                // This also holds when value_type is empty.
                return true;
            }
            // This is reached when there are fewer parameters than types. A list position
            // therefore needs at least one element: GET_DEVICE_DATA_VALUE with an empty parameter
            // list fails.
            return false;
        }

       
  
        /// <summary>
        /// Create Probit command on given parameters
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns>A valid cProbitFrame for the given parameters</returns>
        public static cProbitFrame CreateProbitCommand(eProbitCommand command, ushort frame_id, List<aProbitDataType> parameters)
        {
            // Inproper command
            if (command == eProbitCommand.UNKNOWN)
            {
                return null;
            }
            // If no frame data exists 
            if (parameters == null)
            {
                // An empty list lets payload-free commands pass ProofParameters, since 0 >= 0.
                parameters = new List<aProbitDataType>();
            }
            // Command type
            ushort header = (ushort)command;
            // Try to determine input data types and input data parameters
            //
            // Determine data type
            List<Type> determined_data_type_list = new List<Type>();
            // The result must be tested together with ProofParameters. A failed lookup leaves an
            // empty type list, and ProofParameters would accept that.
            bool determined = GetCommandDataTypes(header, ref determined_data_type_list);
            // Proof input parameters
            bool parameters_valid = ProofParameters(parameters, determined_data_type_list);
            // If determined types were valid create a command frame
            if (determined && parameters_valid)
            {
                // Length, packet index and checksum start as 0. SetFrameValid must run before
                // ToBytes. It computes the length before the checksum because the checksum sums
                // the length bytes.
                return new cProbitFrame(header, frame_id, 0, 0, 0, parameters);
            }
            else // Invalid command or parameters
            {
                return null;
            }
        }

        /// <summary>
        /// Sets length, packet index and checksum of this Probit frame
        /// </summary>
        /// <returns>Always true</returns>
        public bool SetFrameValid(byte frame_packet_index)
        {
            // Set length
            m_frame_length = this.GetLength();
            // Set frame packet index
            m_frame_packet_index = frame_packet_index;
            // Set new checksum
            m_checksum = this.GetChecksum();
            // Frame is valid anyway
            return true;
        }

        /// <summary>
        /// Converts Probit-Frame into a list of bytes
        /// </summary>
        /// <param name="list">Converted bytes</param>
        public void ToBytes(List<byte> list)
        {
            // List must be initialized
            if (list != null)
            {
                // Header
                list.Add(Convert.ToByte((m_header & 0x00FF)));
                // Multi-byte fields are written low byte first. For example header 4097 = 0x1001
                // becomes 0x01, 0x10. Bytes are appended and the list is not cleared.
                list.Add(Convert.ToByte((m_header & 0xFF00) >> 8));
                // Frame ID
                list.Add(Convert.ToByte((m_frame_id & 0x00FF)));
                list.Add(Convert.ToByte((m_frame_id & 0xFF00) >> 8));
                // Frame Length
                list.Add(Convert.ToByte((m_frame_length & 0x00FF)));
                list.Add(Convert.ToByte((m_frame_length & 0xFF00) >> 8));
                // Packet Index
                list.Add(Convert.ToByte((m_frame_packet_index & 0x00FF)));
                // Checksum
                list.Add(Convert.ToByte((m_checksum & 0x00FF)));
                // Frame Data
                foreach (aProbitDataType item in m_frame_data)
                {
                    // Payload items are written in list order, each item serializing itself. This
                    // order must match the type order of GetCommandDataTypes.
                    item.ToBytes(list);
                }
            }
        }

        /// <summary>
        /// Proof if this frame contains a Probit command header
        /// </summary>
        public bool IsCommandHeader()
        {
            // A frame made by FromBytes never satisfies this, because FromBytes only accepts
            // answer and update headers.
            eProbitCommand command = SupportLibrary.Enum.cEnum.GetEnum<eProbitCommand>(m_header, eProbitCommand.UNKNOWN);
            if (command != eProbitCommand.UNKNOWN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates the checksum
        /// </summary>
        /// <returns>Calculated Checksum</returns>
        private byte GetChecksum()
        {
            // This is an 8-bit sum of every frame byte except the checksum byte, wrapping modulo
            // 256. For example header 0xFFFF adds 0xFF + 0xFF = 0x1FE, which is kept as 0xFE.
            byte checksum = 0;
            // Header
            checksum += (byte)((m_header & 0x00FF));
            checksum += (byte)((m_header & 0xFF00) >> 8);
            // Frame ID
            checksum += (byte)((m_frame_id & 0x00FF));
            checksum += (byte)((m_frame_id & 0xFF00) >> 8);
            // Frame Length
            checksum += (byte)((m_frame_length & 0x00FF));
            checksum += (byte)((m_frame_length & 0xFF00) >> 8);
            // Packet Index
            checksum += (byte)((m_frame_packet_index & 0x00FF));
            // Frame Data
            if (m_frame_data != null)
            {
                // Iterate trough each frame data and sum up the checksum
                foreach (aProbitDataType item in m_frame_data)
                {
                    // Each item's checksum has to equal the byte sum of what its ToBytes writes.
                    // Otherwise FromBytes, which sums raw payload bytes, will not agree.
                    checksum += item.GetChecksum();
                }
            }

            return checksum;
        }

        /// <summary>
        /// Calculate Frame Length
        /// </summary>
        /// <returns>Calculated length of package</returns>
        private ushort GetLength()
        {
            // Initial size
            int length = PROBIT_OVERHEAD_SIZE;
            // Frame Data
            if (m_frame_data != null)
            {
                // Iterate trough each frame data and sum up the length
                foreach (aProbitDataType item in m_frame_data)
                {
                    // Length counts the 8 overhead bytes plus all payload bytes. For example an
                    // 8-byte overhead with a 4-byte payload gives 12.
                    length += item.GetLength();
                }
            }
            // Clip to the valid frame size range
            SupportLibrary.Numbers.cNumbers.Clip(ref length, cProbitFrame.PROBIT_MAXIMUM_FRAME_SIZE, cProbitFrame.PROBIT_MINIMUM_FRAME_SIZE);

            // The cast relies on the clip above keeping length within 8 to 65535.
            return (ushort)length;
        }

        /// <summary>
        /// Gets the minimum length of bytes to create a minimal Probit frame structure
        /// </summary>
        public static int GetMinLength()
        {
            return PROBIT_MINIMUM_FRAME_SIZE;
        }

        /// <summary>
        /// Creates a Probit Frame from a List of bytes
        /// </summary>
        /// <param name="list">Input list of byte</param>
        /// <returns>Created Probit Frame</returns>
        public static cProbitFrame FromBytes(List<byte> list, bool remove_data, out bool enough_data, out bool checksum_error)
        {
            // Init
            enough_data = false;
            // enough_data false means that more bytes are needed. checksum_error true means that a
            // whole frame arrived but its sum did not match. A null result with both false after
            // enough_data was set means a bad header or length.
            checksum_error = false;
            if (list != null)
            {
                // List must have a minimum amount of bytes
                if (list.Count >= cProbitFrame.GetMinLength())
                {
                    // Set as soon as the 8 overhead bytes are present. It is reset only if
                    // frame_length exceeds the bytes received.
                    enough_data = true;

                    // Get data
                    ushort header = Convert.ToUInt16((list[1] << 8) | (list[0]));
                    ushort frame_id = Convert.ToUInt16((list[3] << 8) | (list[2]));
                    ushort frame_length = Convert.ToUInt16((list[5] << 8) | (list[4]));
                    byte frame_packet_index = list[6];
                    byte frame_checksum = list[7];

                    List<Type> temp_type_list = new List<Type>();
                    // Only answer and update headers are parsed, so frames from
                    // CreateProbitCommand cannot be read back here.
                    bool valid_answer_type = cProbitFrame.GetAnswerDataTypes(header, ref temp_type_list);
                    if (valid_answer_type)
                    {
                        // Total minimum data byte length
                        int required_byte_length = cProbitFrame.GetMinLength() + aProbitDataType.GetMinLength(temp_type_list);
                        // proofs if the input data would contain the cProbitFrame.PROBIT_MINIMUM_FRAME_SIZE plus minimum aProbitBasicDataType data type length
                        // in case of a buffer error of the device the content will be zero -> the length of the frame will be ZERO 
                        // -> ABORT
                        if (frame_length >= required_byte_length)
                        {
                            // Proof if received data length is atleast equal or greater than frame length
                            if (list.Count >= frame_length)
                            {
                                // CHECK IF ENOUGH DATA IS AVALIABLE AND IF CHECKSUM IS VALID
                                // Copy data
                                List<byte> data = cList<byte>.CopyList(list, 0, frame_length);
                                // Remove the frame overhead to keep the payload only
                                data.RemoveRange(0, cProbitFrame.GetMinLength());
                                // Process checksum
                                byte calc_checksum = 0;
                                // The same byte sum as GetChecksum, but over the received fields
                                // and raw payload bytes 8 to frame_length - 1.
                                calc_checksum += (byte)((header & 0x00FF));
                                calc_checksum += (byte)((header & 0xFF00) >> 8);
                                calc_checksum += (byte)((frame_id & 0x00FF));
                                calc_checksum += (byte)((frame_id & 0xFF00) >> 8);
                                calc_checksum += (byte)((frame_length & 0x00FF));
                                calc_checksum += (byte)((frame_length & 0xFF00) >> 8);
                                calc_checksum += frame_packet_index;
                                if (data != null)
                                {
                                    // Iterate trough each frame data and sum up the checksum
                                    foreach (byte item in data)
                                    {
                                        calc_checksum += item;
                                    }
                                }
                                // Proof checksum
                                if (calc_checksum == frame_checksum)
                                {
                                    // Ok Let's try to extract data 
                                    List<aProbitDataType> value_data_list = new List<aProbitDataType>();

                                    foreach (Type item in temp_type_list)
                                    {
                                        bool is_list = false;
                                        // A null result is skipped silently, so the frame may hold
                                        // fewer items than the type list.
                                        object data_object = aProbitDataType.FromBytes(data, true, item, out is_list);
                                        if (data_object != null)
                                        {
                                            if (!is_list)
                                            {
                                                value_data_list.Add((aProbitDataType)data_object);
                                            }
                                            else
                                            {
                                                // List results are flattened, which gives the same
                                                // layout ProofParameters expects, with list elements
                                                // as trailing parameters.
                                                value_data_list.AddRange((List<aProbitDataType>)data_object);
                                            }
                                        }
                                    }
                                    // Remove data
                                    if (remove_data)
                                    {
                                        // Bytes are removed only on success. On every null return
                                        // the input list is left as it was, so the caller must
                                        // drop bad bytes itself or it will read the same bytes
                                        // again.
                                        list.RemoveRange(0, frame_length);
                                    }
                                    // The received length and checksum are kept as read, not
                                    // recomputed.
                                    return new cProbitFrame(header, frame_id, frame_length, frame_packet_index, frame_checksum, value_data_list);
                                }
                                else
                                {
                                    checksum_error = true;
                                    return null;
                                }
                            }
                            else
                            {
                                // The header and length were valid, but the frame is still
                                // incomplete. The caller should wait for more bytes.
                                enough_data = false;
                                return null;
                            }
                        }
                        else
                        {
                            // Something went really wrong, buffer error of device or wrong data package
                            return null;
                        }
                    }
                    else
                    {
                        // Wrong header
                        return null;
                    }
                }
                else
                {
                    // Return null indicating that the data package is unclear
                    return null;
                }
            }
            else
            {
                // List is null
                return null;
            }
        
        }



        /// <summary>
        /// Gets the AnswerAndUpdate header
        /// </summary>
        public eProbitAnswerAndUpdate GetAnswerHeader()
        {
            return SupportLibrary.Enum.cEnum.GetEnum<eProbitAnswerAndUpdate>(m_header, eProbitAnswerAndUpdate.UNKNOWN);
        }

        /// <summary>
        /// Indicates if this Probit frame is an answer or update frame
        /// </summary>
        public bool IsAnswerOrUpdateHeader()
        {
            eProbitAnswerAndUpdate answer_header = this.GetAnswerHeader();
            if (answer_header == eProbitAnswerAndUpdate.UNKNOWN)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indicates if this Probit frame is an answer frame
        /// </summary>
        public bool IsAnswerHeader()
        {
            eProbitAnswerAndUpdate answer_header = this.GetAnswerHeader();
            switch (answer_header)
            {
                // Together with IsUpdateHeader this splits all 12 answer codes into two disjoint
                // sets. IO_EXTENSION_DATA_ACKNOWLEDGE counts as an update.
                case eProbitAnswerAndUpdate.ACKNOWLEDGE:
                case eProbitAnswerAndUpdate.NOT_ACKNOWLEDGE:
                case eProbitAnswerAndUpdate.BUFFER_FULL_ERROR:
                case eProbitAnswerAndUpdate.DEVICE_INFORMATION:
                case eProbitAnswerAndUpdate.DEVICE_DATA_VALUE:
                case eProbitAnswerAndUpdate.GEAR_DATA_VALUE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Indicates if this Probit frame is an update frame
        /// </summary>
        public bool IsUpdateHeader()
        {
            eProbitAnswerAndUpdate answer_header = this.GetAnswerHeader();
            switch (answer_header)
            {
                case eProbitAnswerAndUpdate.BOOT_COMPLETE:
                case eProbitAnswerAndUpdate.FRAME_RECEIVED:
                case eProbitAnswerAndUpdate.GEAR_DATA_VALUE_CHANGE:
                case eProbitAnswerAndUpdate.IO_EXTENSION_DATA_ACKNOWLEDGE:
                case eProbitAnswerAndUpdate.TIMING_DATA:
                case eProbitAnswerAndUpdate.DEBUG_DATA:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Proof if this answer frame indicates a OK, ERROR or Update/Information
        /// </summary>
        public eProbitAnswerResult GetAnswerResult()
        {
            // NOT_ACKNOWLEDGE and BUFFER_FULL_ERROR both give EXECUTION_ERROR, so telling them
            // apart needs GetAnswerHeader. Command headers give UNKNOWN.
            eProbitAnswerAndUpdate answer_header = this.GetAnswerHeader();
            switch (answer_header)
            {
                // Answer
                case eProbitAnswerAndUpdate.ACKNOWLEDGE:
                case eProbitAnswerAndUpdate.DEVICE_INFORMATION:
                case eProbitAnswerAndUpdate.DEVICE_DATA_VALUE:
                case eProbitAnswerAndUpdate.GEAR_DATA_VALUE:
                    return eProbitAnswerResult.OK;

                // Error
                case eProbitAnswerAndUpdate.NOT_ACKNOWLEDGE:
                case eProbitAnswerAndUpdate.BUFFER_FULL_ERROR:
                    return eProbitAnswerResult.EXECUTION_ERROR;

                // Update
                case eProbitAnswerAndUpdate.BOOT_COMPLETE:
                    return eProbitAnswerResult.BOOT_COMPLETE;
                case eProbitAnswerAndUpdate.DEBUG_DATA:
                    return eProbitAnswerResult.DEBUG_DATA;
                case eProbitAnswerAndUpdate.FRAME_RECEIVED:
                    // All updates other than BOOT_COMPLETE and DEBUG_DATA fall together into
                    // UPDATE.
                    return eProbitAnswerResult.UPDATE;
                case eProbitAnswerAndUpdate.GEAR_DATA_VALUE_CHANGE:
                    return eProbitAnswerResult.UPDATE;
                case eProbitAnswerAndUpdate.IO_EXTENSION_DATA_ACKNOWLEDGE:
                    return eProbitAnswerResult.UPDATE;
                case eProbitAnswerAndUpdate.TIMING_DATA:
                    return eProbitAnswerResult.UPDATE;
                default:
                    return eProbitAnswerResult.UNKNOWN;
            }
        }
    }
}
