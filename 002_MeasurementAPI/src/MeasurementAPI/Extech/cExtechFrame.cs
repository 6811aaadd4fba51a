/*
 * Decodes fixed 16-byte ASCII frames received from a meter into frame objects, and lets callers
 * query those frames for an answer status and a measured value. FromBytes checks the buffer length
 * and the delimiter bytes, and can remove the frame from the caller's receive list. It then reads
 * text fields at fixed positions and scales the reading by its range digit. A decoded reading
 * becomes an ACK_MEASURE frame whose parameter array GetValue unpacks by position. A rejected
 * reading becomes NOT_ACKNOWLEDGE, which GetAnswerResult maps to an execution error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MeasurementAPI.Global.Defines;
using SupportLibrary.List;

namespace MeasurementAPI.Extech
{
    public class cExtechFrame
    {
        #region - - - - - - Enumeration - - - - - -
        
        /// <summary>
        /// Implicit values follow NOT_ACKNOWLEDGE, so ACKNOWLEDGE is 1, MEASURE is 2 and
        /// ACK_MEASURE is 3.
        /// </summary>
        public enum eExtechCommand
        {
            UNKNOWN = -1,
            NOT_ACKNOWLEDGE = 0x00,

            ACKNOWLEDGE,
            MEASURE,
            ACK_MEASURE
        }
        #endregion

        #region - - - - - - Member - - - - - -

        public eExtechCommand m_command = eExtechCommand.UNKNOWN;

        /// <summary>
        /// For a decoded reading this holds, in order, the channel as a boxed int, the value as a
        /// boxed double and the unit string; GetValue depends on these positions.
        /// </summary>
        public object[] m_parameters;

        /// <summary>
        /// Only FromBytes sets this, to the number of bytes the frame occupied; frames built any
        /// other way leave it at 0.
        /// </summary>
        public int m_frame_length;

        #endregion

        #region - - - - - - Constructors - - - - - -

        public cExtechFrame(eExtechCommand command, params object[] parameters)
        {
            m_command = command;
            m_parameters = parameters;
        }

        #endregion

        #region - - - - - - Methods - - - - - -

        /// <summary>
        /// Returns null for UNKNOWN, so callers must check the result before use.
        /// </summary>
        public static cExtechFrame CreateCommand(eExtechCommand command, params object[] parameters)
        {
            if (command == eExtechCommand.UNKNOWN)
            {
                return null;
            }

            return new cExtechFrame(command, parameters);
        }


        public void ToBytes(List<byte> list)
        {

        }

        

        /// <summary>
        /// The frame size is fixed, so this is both the minimum buffer length and the exact frame
        /// length: start byte at 0, terminator at 15.
        /// </summary>
        public static int GetMinLength()
        {
            return 16;
        }

        /// <summary>
        /// enough_data reports whether at least one frame's worth of bytes was present.
        /// checksum_error is only reset here and never set.
        /// </summary>
        public static cExtechFrame FromBytes(List<byte> list, bool remove_data, ref bool enough_data, ref bool checksum_error)
        {
            enough_data = false;
            checksum_error = false;

            // Nur bei Daten
            if (list != null && list.Count >= GetMinLength())
            {
                enough_data = true;

                // Requires an ASCII start-of-text byte first and a carriage return last; otherwise
                // the method returns null with enough_data true and the list untouched.
                if (list[0] == 0x02 && list[GetMinLength() - 1] == 0x0d)
                {
                    // The frame is copied first so that it can still be parsed after removal from
                    // the caller's list.
                    List<byte> new_list = cList<byte>.CopyList(list, 0, GetMinLength());

                    // Removal happens before parsing, so a frame from an unrecognised product is
                    // consumed even though the method then returns null.
                    if (remove_data)
                    {
                        list.RemoveRange(0, GetMinLength());
                    }

                    ASCIIEncoding encode = new ASCIIEncoding();
                    string content = encode.GetString(new_list.ToArray());

                    // Field offsets: 1 product id, 2 sub-id, 3–4 type, 5 equipment, 6 range digit,
                    // 7–14 an eight-character value.
                    string s_product_id = content.Substring(1, 1);
                    string s_product_subid = content.Substring(2, 1);
                    string s_product_type = content.Substring(3, 2);
                    string s_equipment = content.Substring(5, 1);
                    string s_measure_range = content.Substring(6, 1);
                    string s_value = content.Substring(7, 8);

                    double? value = null;

                    bool measurement_range_error = false;

                    // Data Logging Light Meter
                    if ((s_product_id == "4") && (s_product_subid == "1") && (s_product_type == "15"))
                    {
                        try
                        {
                            // A non-numeric value text throws here and is caught below as an
                            // error. For example, "00012345" with range "1" gives 12345 / 10 =
                            // 1234.5.
                            value = Convert.ToDouble(s_value);

                            if (s_equipment == "0")
                            {
                                switch (s_measure_range)
                                {
                                    case "0":
                                        break;
                                    case "1":
                                        value /= 10;    // Range 2: 0.1lux~2.0kLux
                                        break;
                                    case "2":
                                        value /= 100;   // Range 3: 0.01~200.0 f.c.(1 f.c.=10.764lux)
                                        break;
                                    case "3":
                                        value /= 1000;  // Range 4: 0.001~200.0 f.c.(1 f.c.=10.764lux)
                                        break;
                                    default:
                                        value = null;
                                        measurement_range_error = true;
                                        break;
                                }
                            }
                            else
                            {
                                // Any equipment code other than "0" is treated as an error.
                                value = null;
                                measurement_range_error = true;
                            }
                        }
                        catch
                        {
                            value = null;
                            measurement_range_error = true;
                        }
                    }

                    if (value != null)
                    {
                        // The channel is fixed at -1 and the unit at "lx", whatever the range
                        // digit.
                        cExtechFrame frame = new cExtechFrame(eExtechCommand.ACK_MEASURE, -1, value, "lx");
                        frame.m_frame_length = GetMinLength();

                        return frame;
                    }
                    else
                    {
                        if (measurement_range_error)
                        {
                            // Returning a frame rather than null carries m_frame_length, so
                            // callers can tell a rejected reading from missing data.
                            cExtechFrame frame = new cExtechFrame(eExtechCommand.NOT_ACKNOWLEDGE);
                            frame.m_frame_length = GetMinLength();

                            return frame;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }

            // A null list or one shorter than 16 bytes leaves enough_data false, signalling the
            // caller to wait for more bytes.
            return null;
        }

        /// <summary>
        /// MEASURE and UNKNOWN fall through to UNKNOWN.
        /// </summary>
        public eMeasurementAnswerResult GetAnswerResult()
        {
            switch (m_command)
            {
                case eExtechCommand.ACKNOWLEDGE:
                case eExtechCommand.ACK_MEASURE:
                    return eMeasurementAnswerResult.OK;

                case eExtechCommand.NOT_ACKNOWLEDGE:
                    return eMeasurementAnswerResult.EXECUTION_ERROR;
                    
            }
            return eMeasurementAnswerResult.UNKNOWN;
        }

        /// <summary>
        /// Both outputs are reset first, so on any command other than ACK_MEASURE all three results
        /// are null. Each cast is caught on its own, so one missing or wrong-typed parameter nulls
        /// only its own output.
        /// </summary>
        public double? GetValue(ref int? channel, ref String unit)
        {
            double? value_double = null;

            channel = null;
            unit = null;

            switch (m_command)
            {
                case eExtechCommand.ACK_MEASURE:
                    try
                    {
                        channel = (int)m_parameters[0];
                    }
                    catch
                    {
                        channel = null;
                    }
                    try
                    {
                        value_double = (double)m_parameters[1];
                    }
                    catch
                    {
                        value_double = null;
                    }
                    try
                    {
                        unit = (String)m_parameters[2];
                    }
                    catch
                    {
                        unit = null;
                    }
                    break;

            }

            return value_double;
        }

        #endregion
    }
}
