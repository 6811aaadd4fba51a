/*
 * Builds and parses the ASCII text exchanged with a Tektronix oscilloscope. ToBytes turns a
 * command and its positional, boxed parameters into one line ending in CRLF. FromBytes turns a
 * reply ending in CR or LF into an ACKNOWLEDGE, ACK_MEASURE_VALUE or ACK_GET_DATA frame by finding
 * header text in it, and records how many bytes the reply used. The GetValue overloads read those
 * parameters back by the same positions that FromBytes stores, so the two must keep the same
 * order. GetAnswerResult reports every parsed reply kind as OK.
 */
using SupportLibrary.List;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Defines = MeasurementAPI.Global.Defines;

namespace MeasurementAPI.Tektronix
{
    public class cTektronixFrame
    {
        #region delegate, enums

        /// <summary>
        /// Commands that ToBytes can encode and reply kinds that FromBytes can produce; ACKNOWLEDGE
        /// and the ACK_ values come only from parsing, and ToBytes writes nothing for them or for
        /// UNKNOWN.
        /// </summary>
        public enum eTektronixCommand
        {
            UNKNOWN = -1,

            ACKNOWLEDGE = 0,

            CONFIGURE_HORIZONTAL = 1,
            CONFIGURE_VERTICAL = 2,
            SHOW_VERTICAL = 3,
            CONFIGURE_TRIGGER = 4,
            SET_ACQUISITION_MODE = 5,
            MEASURE_VALUE = 6,
            ACK_MEASURE_VALUE = 7,
            GET_DATA = 8,
            ACK_GET_DATA = 9,

            PRINT = 10,
        }

        #endregion

        #region Attributes

        public cTektronixFrame.eTektronixCommand m_command = cTektronixFrame.eTektronixCommand.UNKNOWN;
        /// <summary>
        /// Boxed values read by position; each must have exactly the type of its cast, because
        /// unboxing a boxed Int32 as Double throws InvalidCastException.
        /// </summary>
        public Object[] m_parameters = null;

        /// <summary>
        /// Count of received bytes the parsed reply covered, terminator included; stays 0 for
        /// frames built for sending.
        /// </summary>
        public Int32 m_frame_length = 0;

        #endregion

        #region Constructor

        public cTektronixFrame(cTektronixFrame.eTektronixCommand command, params Object[] parameters)
        {
            m_command = command;
            m_parameters = parameters;
        }

        #endregion

        #region public static Methods

        /// <summary>
        /// Rejects only UNKNOWN; the parameter count and types are not checked until ToBytes or
        /// GetValue runs.
        /// </summary>
        public static cTektronixFrame CreateCommand(cTektronixFrame.eTektronixCommand command, params Object[] parameters)
        {
            if (command == cTektronixFrame.eTektronixCommand.UNKNOWN)
                return null;

            return new cTektronixFrame(command, parameters);
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Appends the ASCII command for m_command to list. A wrong parameter count or an unhandled
        /// command leaves list unchanged, while a parameter of the wrong boxed type throws at its
        /// cast. Every command except PRINT starts with :HEADER ON and ends in queries, so the
        /// reply carries the header text that FromBytes classifies by.
        /// </summary>
        public void ToBytes(List<Byte> list)
        {
            if (list == null)
                return;

            ASCIIEncoding encoding = new ASCIIEncoding();

            Byte[] bytes = null;

            switch (m_command)
            {
                case eTektronixCommand.CONFIGURE_HORIZONTAL:
                    {
                        if (m_parameters == null || m_parameters.Length != 2)
                            break;

                        Double time = (Double)m_parameters[0];
                        Double position = (Double)m_parameters[1];

                        // "E" gives scientific notation with six decimals in the current culture,
                        // and the replace turns a decimal comma into a point: 0.001 under a German
                        // culture gives "1,000000E-003" and then "1.000000E-003".
                        String time_string = time.ToString("E").Replace(",", ".");
                        String pos_string = position.ToString("E").Replace(",", ".");

                        // Parameter 0 goes to SECDIV and parameter 1 to POSITION; the reply to the
                        // final :HORIZONTAL:MAIN? query is what FromBytes recognises as an
                        // acknowledge.
                        String set_command = ":HEADER ON;:HORIZONTAL:MAIN:SECDIV " + time_string + ";:HORIZONTAL:MAIN:POSITION " + pos_string + ";:HORIZONTAL:MAIN?\r\n";

                        bytes = encoding.GetBytes(set_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.CONFIGURE_VERTICAL:
                    {
                        // Expects range, offset, coupling, inverted flag and channel in that
                        // order, typed Double, Double, eScopeVerticalCoupling, Boolean and Int32.
                        if (m_parameters == null || m_parameters.Length != 5)
                            break;

                        Double range = (Double)m_parameters[0];
                        Double offset = (Double)m_parameters[1];
                        Defines.eScopeVerticalCoupling coupling = (Defines.eScopeVerticalCoupling)m_parameters[2];
                        Boolean inverted = (Boolean)m_parameters[3];
                        Int32 channel = (Int32)m_parameters[4];

                        String range_string = range.ToString("E").Replace(",", ".");
                        String offset_string = offset.ToString("E").Replace(",", ".");

                        // Any coupling other than AC or GROUND is sent as DC.
                        String coupling_string = "DC";

                        if (coupling == Defines.eScopeVerticalCoupling.AC)
                            coupling_string = "AC";
                        else if (coupling == Defines.eScopeVerticalCoupling.GROUND)
                            coupling_string = "GND";

                        String invert_string = "OFF";

                        if (inverted)
                            invert_string = "ON";

                        // The channel number is appended unchecked, so 2 gives "CH2".
                        String channel_string = "CH" + channel;

                        // The :SELECT? query puts :SELECT into the reply, and FromBytes maps that
                        // to ACKNOWLEDGE.
                        String set_command = ":HEADER ON;:" + channel_string + ":SCALE " + range_string + ";:" + channel_string + ":POSITION " + offset_string + ";:" + channel_string + ":COUPLING " + coupling_string + ";:" + channel_string + ":INVERT " + invert_string + ";:SELECT?;:" + channel_string + "?\r\n";

                        bytes = encoding.GetBytes(set_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.SHOW_VERTICAL:
                    {
                        // Expects a Boolean for on or off, then the Int32 channel.
                        if (m_parameters == null || m_parameters.Length != 2)
                            break;

                        Boolean show = (Boolean)m_parameters[0];
                        Int32 channel = (Int32)m_parameters[1];

                        String show_string = "OFF";

                        if (show)
                            show_string = "ON";

                        String channel_string = "CH" + channel;

                        String show_command = ":HEADER ON;:SELECT:" + channel_string + " " + show_string + ";:SELECT:" + channel_string + "?\r\n";

                        bytes = encoding.GetBytes(show_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.CONFIGURE_TRIGGER:
                    {
                        // Expects mode, trigger type, coupling, level and channel; the level is
                        // formatted like the other Double values.
                        if (m_parameters == null || m_parameters.Length != 5)
                            break;

                        Defines.eScopeTriggerMode mode = (Defines.eScopeTriggerMode)m_parameters[0];
                        Defines.eScopeTriggerType type = (Defines.eScopeTriggerType)m_parameters[1];
                        Defines.eScopeTriggerCoupling coupling = (Defines.eScopeTriggerCoupling)m_parameters[2];
                        Double level = (Double)m_parameters[3];
                        Int32 channel = (Int32) m_parameters[4];

                        // Only AUTO changes the mode, and any other value sends NORMAL. The type
                        // is always EDGE; only the slope follows the trigger type, with RISE as
                        // the default.
                        String mode_string = "NORMAL";

                        if (mode == Defines.eScopeTriggerMode.AUTO)
                            mode_string = "AUTO";

                        String type_string = "EDGE";
                        String slope_string = "RISE";
                        String coupling_string = "DC";

                        if (type == Defines.eScopeTriggerType.FALLING_EDGE)
                            slope_string = "FALL";
                        else if (type == Defines.eScopeTriggerType.FALLING_AND_RISING_EDGE)
                            slope_string = "BOTH";

                        if (coupling == Defines.eScopeTriggerCoupling.AC)
                            coupling_string = "AC";
                        else if (coupling == Defines.eScopeTriggerCoupling.HF_REJECT)
                            coupling_string = "HFREJ";
                        else if (coupling == Defines.eScopeTriggerCoupling.LF_REJECT)
                            coupling_string = "LFREJ";
                        else if (coupling == Defines.eScopeTriggerCoupling.NOISE_REJECT)
                            coupling_string = "NOISEREJ";

                        String channel_string = "CH" + channel;

                        String levelstring = level.ToString("E").Replace(",", ".");

                        // The trailing :TRIGGER:MAIN queries give the reply the header that
                        // FromBytes maps to ACKNOWLEDGE.
                        String send_command = ":HEADER ON;:TRIGGER:MAIN:MODE " + mode_string + ";:TRIGGER:MAIN:TYPE " + type_string + ";:TRIGGER:MAIN:EDGE:SLOPE " + slope_string + ";:TRIGGER:MAIN:EDGE:COUPLING " + coupling_string + ";:TRIGGER:MAIN:EDGE:SOURCE " + channel_string + ";:TRIGGER:MAIN:LEVEL " + levelstring + ";:TRIGGER:MAIN:MODE?;:TRIGGER:MAIN:TYPE?;:TRIGGER:MAIN:EDGE?;:TRIGGER:MAIN:LEVEL?\r\n";

                        bytes = encoding.GetBytes(send_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.SET_ACQUISITION_MODE:
                    {
                        if (m_parameters == null || m_parameters.Length != 1)
                            break;

                        Defines.eAcquisitionMode mode = (Defines.eAcquisitionMode)m_parameters[0];

                        // These defaults apply to every mode other than SINGLE_SEQUENCE and STOP.
                        String stopafter_string = "RUNSTOP";
                        String state_string = "RUN";

                        if (mode == Defines.eAcquisitionMode.SINGLE_SEQUENCE)
                        {
                            stopafter_string = "SEQUENCE";
                            state_string = "RUN";
                        }
                        else if (mode == Defines.eAcquisitionMode.STOP)
                        {
                            stopafter_string = "RUNSTOP";
                            state_string = "STOP";
                        }

                        String set_command = ":HEADER ON;:ACQUIRE:STOPAFTER " + stopafter_string + ";:ACQUIRE:STATE " + state_string + ";:ACQUIRE:STOPAFTER?;:ACQUIRE:STATE?\r\n";

                        bytes = encoding.GetBytes(set_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.MEASURE_VALUE:
                    {
                        if (m_parameters == null || m_parameters.Length != 2)
                            break;

                        Defines.eScopeMeasureType type = (Defines.eScopeMeasureType)m_parameters[0];
                        Int32 channel = (Int32)m_parameters[1];

                        // Any type not listed below, an unknown value included, is sent as MEAN.
                        String type_string = "MEAN";

                        if (type == Defines.eScopeMeasureType.POS_WIDTH)
                            type_string = "PWIDTH";
                        else if (type == Defines.eScopeMeasureType.NEG_WIDTH)
                            type_string = "NWIDTH";
                        else if (type == Defines.eScopeMeasureType.RISE_TIME)
                            type_string = "RISE";
                        else if (type == Defines.eScopeMeasureType.FALL_TIME)
                            type_string = "FALL";
                        else if (type == Defines.eScopeMeasureType.FREQUENCY)
                            type_string = "FREQUENCY";

                        String channel_string = "CH" + channel;

                        // None of the acknowledge headers appear in this command, so the reply
                        // reaches the :MEASUREMENT:IMMED branch of FromBytes, which accepts it
                        // only if it splits into exactly four ;-separated fields.
                        String set_command = ":HEADER ON;:MEASUREMENT:IMMED:TYPE " + type_string + ";:MEASUREMENT:IMMED:SOURCE " + channel_string + ";:MEASUREMENT:IMMED?;:MEASUREMENT:IMMED:VALUE?\r\n";

                        bytes = encoding.GetBytes(set_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.GET_DATA:
                    {
                        if (m_parameters == null || m_parameters.Length != 2)
                            break;

                        Int32 channel = (Int32)m_parameters[0];
                        Int32 width = (Int32)m_parameters[1];

                        String channel_string = "CH" + channel;
                        String width_string = width.ToString();

                        // Parameters are channel, then width. ASCII encoding is requested because
                        // FromBytes accepts curve replies only in ASCII, and the range covers
                        // points 1 to 1000000.
                        String get_command = ":HEADER ON;:DATA:ENCDG ASCII;:DATA:SOURCE " + channel_string + ";:DATA:WIDTH " + width_string + ";:DATA:START 1;:DATA:STOP 1000000;:DATA?;:CURVE?\r\n";

                        bytes = encoding.GetBytes(get_command);

                        if (bytes == null)
                            break;

                        foreach (Byte b in bytes)
                            list.Add(b);

                        break;
                    }

                case eTektronixCommand.PRINT:
                    {
                        // Reads no parameters and is sent without :HEADER ON or any query.
                        foreach (Byte b in encoding.GetBytes(":HARDCOPY START\r\n"))
                            list.Add(b);

                        break;
                    }

            }
        }

        /// <summary>
        /// FromBytes treats an empty list as not enough data; a single byte is enough to be tested.
        /// </summary>
        public static Int32 GetMinLength()
        {
            return 1;
        }

        /// <summary>
        /// Tries to read one reply from the whole list. enough_data ends false when the list is
        /// null, empty or its last byte is not CR or LF, and true whenever that terminator is
        /// present, even if no frame results. On success m_frame_length is the full list count, so
        /// every byte in the list counts toward the reply.
        /// </summary>
        public static cTektronixFrame FromBytes(List<Byte> list, Boolean remove_data, ref Boolean enough_data, ref Boolean checksum_error)
        {
            enough_data = false;
            checksum_error = false;

            if (list == null || list.Count < GetMinLength())
            {
                
                return null;
            }

            enough_data = true;

            Int32 count = list.Count;

            Boolean has_endsymbol = false;

            if ((list[count - 1] == 0x0D) || (list[count - 1] == 0x0A))
                has_endsymbol = true;


            if (has_endsymbol)
            {
                List<Byte> new_list = SupportLibrary.List.cList<Byte>.CopyList(list);
                // Only the final terminator byte is cut here; any other CR or LF, such as the CR
                // of a CRLF pair, is stripped from the string below.
                new_list.RemoveRange(new_list.Count - 1, 1); //End-Chars entfernen

                // A lone "\n" leaves nothing, so null is returned with enough_data true, and
                // ProofReceiveCallback discards that byte.
                if (new_list.Count == 0)
                    return null;

                ASCIIEncoding encoding = new ASCIIEncoding();
                String string_value = encoding.GetString(new_list.ToArray());

                string_value = string_value.Replace("\r", "");
                string_value = string_value.Replace("\n", "");
                string_value = string_value.Trim();

                cTektronixFrame frame;

                // Tested in this order, so a reply holding any of these four headers is an
                // ACKNOWLEDGE even if it also contains :CURVE or :MEASUREMENT:IMMED text.
                if (string_value.Contains(":HORIZONTAL:MAIN") || string_value.Contains(":SELECT") || string_value.Contains(":TRIGGER:MAIN") || string_value.Contains(":ACQUIRE"))
                {
                    String[] split = string_value.Split(';');

                    // A String[] passed to the params Object[] constructor becomes the parameter
                    // array itself, so each element is one ;-separated piece of the reply.
                    frame = new cTektronixFrame(eTektronixCommand.ACKNOWLEDGE, split);
                    frame.m_frame_length = count;

                    return frame;
                }
                else if (string_value.Contains(":CURVE"))
                {
                    // Example: ":DATA:ENCDG ASCII;X;SOURCE CH1;START 1;STOP 3;WIDTH 1;:CURVE
                    // 1,-2,3" becomes "ENCDG ASCII;X;SOURCE CH1;START 1;STOP 3;WIDTH 1;1,-2,3",
                    // which gives seven fields: channel 1, start 1, stop 3, width 1 and samples 1,
                    // -2 and 3.
                    string_value = string_value.Replace(":DATA:", "");
                    string_value = string_value.Replace(":CURVE ", "");

                    String[] split = string_value.Split(';');

                    if (split.Length == 7)
                    {
                        Boolean passed = true;

                        String encoding_string = split[0].Replace("ENCDG ", "");
                        String destination_string = split[1].Replace("DESITINATION ", "");
                        String source_string = split[2].Replace("SOURCE CH", "");
                        String start_string = split[3].Replace("START ", "");
                        String stop_string = split[4].Replace("STOP ", "");
                        String width_string = split[5].Replace("WIDTH ", "");
                        String data_string = split[6];

                        Int32 channel = 0;
                        Int32 start = 0;
                        Int32 stop = 0;
                        Int32 width = 0;

                        // Any field that is not an integer fails the whole reply; Convert.ToInt32
                        // accepts surrounding spaces and a leading sign.
                        try
                        {
                            channel = Convert.ToInt32(source_string);
                            start = Convert.ToInt32(start_string);
                            stop = Convert.ToInt32(stop_string);
                            width = Convert.ToInt32(width_string);
                        }
                        catch
                        {
                            passed = false;
                        }

                        List<Int32> data = new List<int>();

                        if (encoding_string == "ASCII")
                        {
                            // Every comma-separated sample must parse. An empty data field splits
                            // into one empty string, which throws, so a reply without samples
                            // returns null.
                            String[] values = data_string.Split(',');

                            if (values != null)
                            {
                                foreach (String value in values)
                                {
                                    try
                                    {
                                        data.Add(Convert.ToInt32(value));
                                    }
                                    catch
                                    {
                                        passed = false;
                                    }
                                }
                            }
                            else
                            {
                                passed = false;
                            }
                        }
                        else
                        {
                            passed = false;
                        }

                        if (passed)
                        {
                            // The order channel, samples, start, stop, width is the order in which
                            // the list overload of GetValue reads them back.
                            frame = new cTektronixFrame(eTektronixCommand.ACK_GET_DATA, channel, data, start, stop, width);
                            frame.m_frame_length = count;

                            return frame;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (string_value.Contains(":MEASUREMENT:IMMED"))
                {
                    // Removes every ":MEASUREMENT:IMMED:" prefix, leaving the fields type, units,
                    // source and value.
                    string_value = string_value.Replace(":MEASUREMENT:IMMED:", "");

                    String[] split = string_value.Split(';');

                    if (split.Length == 4)
                    {
                        Boolean passed = true;

                        String type_string = split[0].Replace("TYPE ", "");
                        String units_string = split[1].Replace("UNITS ", "");
                        String source_string = split[2].Replace("SOURCE CH", "");
                        String value_string = split[3].Replace("VALUE ", "");

                        Int32 channel = 0;
                        Double value = 0.0;

                        try
                        {
                            channel = Convert.ToInt32(source_string);
                            // InvariantCulture requires a decimal point whatever the local
                            // culture; "VALUE 1.5E-3" gives 0.0015.
                            value = Convert.ToDouble(value_string, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            passed = false;
                        }

                        if (passed)
                        {
                            // The order channel, value, units, type matches the Double overload of
                            // GetValue; units and type stay raw text once their prefix is removed.
                            frame = new cTektronixFrame(eTektronixCommand.ACK_MEASURE_VALUE, channel, value, units_string, type_string);
                            frame.m_frame_length = count;

                            return frame;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                // Terminated text that matches no known header returns null with enough_data still
                // true, so ProofReceiveCallback drops a leading byte and tries again.
                return null;
            }

            // Without a CR or LF as the last byte, the reply counts as incomplete.
            enough_data = false;

            return null;
        }

        /// <summary>
        /// Every parsed reply kind counts as OK; frames built for sending give UNKNOWN.
        /// </summary>
        public Defines.eMeasurementAnswerResult GetAnswerResult()
        {
            switch (m_command)
            {
                case cTektronixFrame.eTektronixCommand.ACKNOWLEDGE:
                case cTektronixFrame.eTektronixCommand.ACK_MEASURE_VALUE:
                case cTektronixFrame.eTektronixCommand.ACK_GET_DATA:
                    return Defines.eMeasurementAnswerResult.OK;

                default:
                    return Defines.eMeasurementAnswerResult.UNKNOWN;
            }
        }

        /// <summary>
        /// Sets all outputs to null, then fills them only for an ACK_MEASURE_VALUE frame. Each slot
        /// is read in its own try, so a missing, mistyped or null slot nulls only its own output.
        /// Other frame kinds return null and leave every output null.
        /// </summary>
        public Nullable<Double> GetValue(ref Nullable<Int32> channel, ref String unit, ref String type)
        {
            Nullable<Double> value = null;

            channel = null;
            unit = null;
            type = null;

            switch (m_command)
            {
                case cTektronixFrame.eTektronixCommand.ACK_MEASURE_VALUE:
                    {
                        try
                        {
                            channel = (Int32)m_parameters[0];
                        }
                        catch
                        {
                            channel = null;
                        }

                        try
                        {
                            value = (Double)m_parameters[1];
                        }
                        catch
                        {
                            value = null;
                        }

                        try
                        {
                            unit = (String)m_parameters[2];
                        }
                        catch
                        {
                            unit = null;
                        }

                        try
                        { 
                            type = (String)m_parameters[3];
                        }
                        catch
                        {
                            type = null;
                        }

                        break;
                    }
            }

            return value;
        }

        /// <summary>
        /// Works the same way for ACK_GET_DATA frames and returns the sample list; the cast does
        /// not copy the list, so changes the caller makes show in the frame.
        /// </summary>
        public List<Int32> GetValue(ref Nullable<Int32> channel, ref Nullable<Int32> start_index, ref Nullable<Int32> stop_index, ref Nullable<Int32> byte_width)
        {
            List<Int32> values = null;

            channel = null;
            start_index = null;
            stop_index = null;
            byte_width = null;

            switch (m_command)
            {
                case cTektronixFrame.eTektronixCommand.ACK_GET_DATA:
                    {
                        try
                        {
                            channel = (Int32)m_parameters[0];
                        }
                        catch
                        {
                            channel = null;
                        }

                        try
                        {
                            values = (List<Int32>)m_parameters[1];
                        }
                        catch
                        {
                            values = null;
                        }

                        try
                        {
                            start_index = (Int32)m_parameters[2];
                        }
                        catch
                        {
                            start_index = null;
                        }

                        try
                        {
                            stop_index = (Int32)m_parameters[3];
                        }
                        catch
                        {
                            stop_index = null;
                        }

                        try
                        {
                            byte_width = (Int32)m_parameters[4];
                        }
                        catch
                        {
                            byte_width = null;
                        }

                        break;
                    }
            }

            return values;
        }

        #endregion
    }
}
