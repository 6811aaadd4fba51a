/*
 * Encodes device commands as ASCII text and decodes replies into frames. A frame holds an
 * eKoradCommand plus an object[] of parameters, which each command unboxes directly. ToBytes
 * appends a command's text to a caller's list. FromBytes goes the other way: it treats a whole
 * buffer as one decimal number and returns an ACK_READ_VALUE frame. GetAnswerResult reports that
 * frame as OK, and GetValue unpacks it into a channel and a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MeasurementAPI.Global.Defines;

namespace MeasurementAPI.Korad
{
    public class cKoradFrame
    {
        /// <summary>
        /// Only UNKNOWN is rejected by CreateCommand. ACK_READ_VALUE is produced only by FromBytes
        /// and is not encoded by ToBytes.
        /// </summary>
        public enum eKoradCommand
        {
            UNKNOWN = -1,

            CONFIGURE_VOLTAGE = 0,
            CONFIGURE_CURRENT = 1,

            SET_OUTPUT = 2,

            READ_CONFIGURED_VOLTAGE = 3,
            READ_CONFIGURED_CURRENT = 4,

            READ_ACTUAL_VOLTAGE = 5,
            READ_ACTUAL_CURRENT = 6,

            ACK_READ_VALUE = 7
        };
        public eKoradCommand m_command = eKoradCommand.UNKNOWN;        
        /// <summary>
        /// ToBytes checks the parameter count for each command. For ACK_READ_VALUE, index 0 holds a
        /// boxed int channel and index 1 a boxed double value.
        /// </summary>
        public object[] m_parameters = null;
        /// <summary>
        /// Set only by FromBytes, to the byte count of the buffer it parsed. It stays 0 for frames
        /// built by the constructor or CreateCommand.
        /// </summary>
        public int m_frame_length;

        /// <summary>
        /// Performs no validation; CreateCommand adds the UNKNOWN check.
        /// </summary>
        public cKoradFrame(eKoradCommand command, params object[] parameters)
        {
            m_command = command;           
            m_parameters = parameters;
        }

        public static cKoradFrame CreateCommand(eKoradCommand command, params object[] parameters)
        {
            if (command == eKoradCommand.UNKNOWN)
                return null;

            return new cKoradFrame(command, parameters);

        }

        /// <summary>
        /// Appends the command's ASCII text to list, with no terminator and without clearing the
        /// list. Nothing is appended for a null list, for a parameter count other than the one the
        /// command expects, or for an unhandled command such as ACK_READ_VALUE.
        /// </summary>
        public void ToBytes(List<byte> list)
        {
            if(list!=null)
            {
                ASCIIEncoding ascii = new ASCIIEncoding();

                switch (m_command)
                {
                    case eKoradCommand.CONFIGURE_VOLTAGE:     
                    {
                        if (m_parameters != null && m_parameters.Length == 2)
                        {                            
                            // Unboxing requires a boxed double; a boxed int or float throws
                            // InvalidCastException. Only the first of the two parameters is read.
                            double new_value = (double)m_parameters[0];
                            // F2 formats two decimals in the current culture, and the comma
                            // replacement forces a dot. For example, 12.5 gives "12,50" under a
                            // comma culture, which becomes "VSET1:12.50".
                            string text = "VSET1:" + new_value.ToString("F2").Replace(",",".");

                        
                            byte[] data = ascii.GetBytes(text);

                            if(data != null)
                            {
                                foreach(byte single_data in data)
                                    list.Add(single_data);
                            }

                            return;
                        }
                        break;
                    }
                    case eKoradCommand.CONFIGURE_CURRENT:
                    {
                         if (m_parameters != null && m_parameters.Length == 2)
                         {
                         
                             double new_value = (double)m_parameters[0];
                             // Uses three decimals: 1.5 becomes "ISET1:1.500".
                             string text = "ISET1:" + new_value.ToString("F3").Replace(",", ".");

                             byte[] data = ascii.GetBytes(text);

                             if (data != null)
                             {
                                 foreach (byte single_data in data)
                                     list.Add(single_data);
                             }

                             return;
                         }
                         break;
                    }
                    case eKoradCommand.SET_OUTPUT:
                    {
                         if (m_parameters != null && m_parameters.Length == 2)
                         {

                             // true encodes as OUT1 and false as OUT0. A first parameter that is
                             // not a bool throws when unboxed.
                             bool enabled = (bool)m_parameters[0];

                             string text = "OUT0";
                             if (enabled)
                                 text = "OUT1";

                             byte[] data = ascii.GetBytes(text);

                             if (data != null)
                             {
                                 foreach (byte single_data in data)
                                     list.Add(single_data);
                             }

                             return;
                         }
                         break;


                    }
                    case eKoradCommand.READ_CONFIGURED_VOLTAGE:
                    {
                        // Query commands need exactly one parameter, but its value is never read.
                        if (m_parameters != null && m_parameters.Length == 1)
                        {
                           
                            string text = "VSET1?";
                            byte[] data = ascii.GetBytes(text);

                            if (data != null)
                            {
                                foreach (byte single_data in data)
                                    list.Add(single_data);
                            }

                            return;
                        }
                        break;
                    }
                    case eKoradCommand.READ_CONFIGURED_CURRENT:
                    {
                         if (m_parameters != null && m_parameters.Length == 1)
                         {

                             string text = "ISET1?";
                             byte[] data = ascii.GetBytes(text);

                             if (data != null)
                             {
                                 foreach (byte single_data in data)
                                     list.Add(single_data);
                             }

                             return;
                         }
                         break;
                    }
                    case eKoradCommand.READ_ACTUAL_VOLTAGE:
                    {
                        if (m_parameters != null && m_parameters.Length == 1)
                        {

                            string text = "VOUT1?";
                            byte[] data = ascii.GetBytes(text);

                            if (data != null)
                            {
                                foreach (byte single_data in data)
                                    list.Add(single_data);
                            }

                            return;
                        }
                        break;
                    }
                    case eKoradCommand.READ_ACTUAL_CURRENT:
                    {
                         if (m_parameters != null && m_parameters.Length == 1)
                         {

                             string text = "IOUT1?";
                             byte[] data = ascii.GetBytes(text);

                             if (data != null)
                             {
                                 foreach (byte single_data in data)
                                     list.Add(single_data);
                             }

                             return;
                         }
                         break;
                    }
                        // not a known command. abort and return
                    default:
                        {
                            return;
                        }


                

                   
                }
            }
        }

        /// <summary>
        /// FromBytes reports any buffer shorter than this as not having enough data.
        /// </summary>
        public static int GetMinLength()
        {
            return 5;
        }

        /// <summary>
        /// Returns a frame only when the whole buffer parses as an invariant-culture double and
        /// contains no 'k' or 'K'. The buffer is first decoded as ASCII and trimmed of surrounding
        /// whitespace. enough_data is true whenever at least GetMinLength bytes were present, even
        /// if parsing then fails; ProofReceiveCallback relies on this to decide between dropping a
        /// byte and waiting. Example: "05.00\r\n" (7 bytes) trims to "05.00" and parses to 5.0. It
        /// yields channel -1, value 5.0 and m_frame_length 7.
        /// </summary>
        public static cKoradFrame FromBytes(List<byte>list, bool remove_data, out bool enough_data, out bool checksum_error)
        {

            enough_data = false;
            checksum_error = false;

            if (list != null && list.Count >= GetMinLength())
            {
                enough_data = true;

                int original_length = list.Count;

                List<byte> list_copy = SupportLibrary.List.cList<byte>.CopyList(list);

    
                ASCIIEncoding ascii = new ASCIIEncoding();

                string text = ascii.GetString(list_copy.ToArray());

                text = text.Trim();
                
                // Text containing k or K is rejected before any number parsing.
                if ( text.Contains("k") == false && text.Contains("K") == false)
                {
                    bool convert = false;
                    double value = 0;

                    try
                    {
                        // Invariant culture makes '.' the decimal separator whatever the system
                        // locale. Text that is not a number throws, and the catch below turns that
                        // into a null result.
                        value = System.Convert.ToDouble(text, System.Globalization.CultureInfo.InvariantCulture);
                        convert = true;
                    }
                    catch
                    {
                        convert = false;
                    }

                    if (convert != false)
                    {
                        // The channel is fixed at -1. m_frame_length counts the full buffer,
                        // including the whitespace that was trimmed.
                        cKoradFrame frame = new cKoradFrame(eKoradCommand.ACK_READ_VALUE, (int?)-1, value);
                        frame.m_frame_length = original_length;

                        return frame;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
                return null;
           
        }


        /// <summary>
        /// Only a parsed reading counts as OK; every command frame reports UNKNOWN.
        /// </summary>
        public eMeasurementAnswerResult GetAnswerResult()
        {
            switch (m_command)
            {
                case eKoradCommand.ACK_READ_VALUE:
                    {
                        return eMeasurementAnswerResult.OK;
                    }


                default:
                    {
                        return eMeasurementAnswerResult.UNKNOWN;
                    }
            }

            
        }

        /// <summary>
        /// Fills channel and returns the value only for ACK_READ_VALUE frames. For other commands
        /// both stay null. If a parameter is missing, null or of another type, the failing cast is
        /// caught and that output stays null. A frame from FromBytes yields channel -1 and the
        /// parsed double.
        /// </summary>
        public double? GetValue(ref int? channel)
        {
            double? return_value = new double?();
            channel = new int?();

            switch (m_command)
            {
                case eKoradCommand.ACK_READ_VALUE:
                    {
                        try
                        {
                            channel = (int?)this.m_parameters[0];
                        }
                        catch
                        {
                            channel = new int?();
                        }

                        try
                        {
                            return_value = (double?)this.m_parameters[1];
                        }
                        catch
                        {
                            return_value = new double?();
                        }

                        break;
                    }
            }

            return return_value;
        }
        
    }
}
