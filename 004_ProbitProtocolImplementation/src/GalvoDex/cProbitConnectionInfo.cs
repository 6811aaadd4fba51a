using System;
using System.Collections.Generic;
using SupportLibrary.Enum;
using GalvoDex.Global;
using Defines = GalvoDex.Global.Defines;

namespace GalvoDex
{
    /// <summary>
    /// Describes one device found on a port: its layer, host, type, port name and instance id. All
    /// fields are readonly, so a changed state needs a new instance (see GetCopy).
    /// </summary>
    public class cProbitConnectionInfo
    {
        // These IDs are found by plugging in a probit, taking Device Manager -> Properties -> Device Instance Path of the device.
        // Example: FTDIBUS\VID_0403+PID_D042+A600B9DSA\0000, the number after + is the serial number of the probit.
        internal const string basic_pbl_id = "FTDIBUS\\VID_0403+PID_D043+";
        internal const string basic_pbg_id = "FTDIBUS\\VID_0403+PID_D044+";
        internal const string basic_pbd_id = "FTDIBUS\\VID_0403+PID_D045+";
        internal const string basic_pbs_id = "FTDIBUS\\VID_0403+PID_D046+";
        /// <summary>
        /// This is the only prefix that IsSameDevice and GetChannelNumber parse. The 9 characters
        /// after it are read as an 8-character id part plus one channel character.
        /// </summary>
        internal const string basic_pbl2_id = "FTDIBUS\\VID_0403+PID_D047+";

        // These are the default baudrates for each device - communication software can request and use a specific baudrate if needed
        public const int DEFAULT_PROBIT_BAUDRATE = 230400;
        public const int DEFAULT_QUAVARIA_BAUDRATE = 230400;
        public const int DEFAULT_CALVILOR_BAUDRATE = 921600;
        public const int DEFAULT_PROBIT_DIAGNOSTIC_BAUDRATE = 921600;
        public const int DEFAULT_PROBIT_SNIFFER_BAUDRATE = 921600;
        public const int DEFAULT_PROBIT_LAB2_BAUDRATE = 921600;

        // The names of the device that can be used to connect
        private static readonly string[] m_device_names = {
            "Unknown",
            "QuavaRia",
            "CalviLor",
            "ProbitDiagnostic", 
            "ProbitSniffer", 
            "QuavaRia2",
        };

        public static string GetHardwareName(Defines.eHardwareDeviceType type)
        {
            // The enum's integer value indexes m_device_names, so the array order must follow the
            // enum. A value of 6 or more throws IndexOutOfRangeException.
            return m_device_names[(int)type];
        }

        public readonly Defines.ePhysicalLayerType m_physical_layer_type;
        public readonly int m_host_id;
        public readonly Defines.eHardwareDeviceType m_device_type;
        public readonly string m_device_comport_name;
        public readonly string m_device_id;
        public readonly bool m_device_comport_in_use;
        public readonly bool m_device_is_active;


        // If the device has multiple channels, this holds the multi-channel connections
        // This is currently only used by the QuavaRia2
        public readonly List<cProbitConnectionInfo> multichannel_connection_info = new List<cProbitConnectionInfo>();

        public cProbitConnectionInfo(Defines.ePhysicalLayerType physical_layer_type, int host_id, Defines.eHardwareDeviceType device_type, string comport_name, string device_id, bool comport_in_use, bool device_is_active)
        {
            m_physical_layer_type = physical_layer_type;
            m_host_id = host_id;
            m_device_type = device_type;
            m_device_comport_name = comport_name;
            m_device_id = device_id;
            m_device_comport_in_use = comport_in_use;
            m_device_is_active = device_is_active;

            // Gears modules don't need to be active to connect to the host, they do activate themselves on new frame anyways
            // In fact, a Gears stays in watchdog mode so won't ever get its active set to true
            // By setting active to true always here, Gears can connect to the Phoenix host without issues
            if (m_device_type == Defines.eHardwareDeviceType.CALVILOR)
            {
                m_device_is_active = true;
            }
        }

        public cProbitConnectionInfo(Defines.ePhysicalLayerType physical_layer_type, int host_id, string device_name, string comport_name, string device_id, bool comport_in_use, bool device_is_active)
        {
            m_physical_layer_type = physical_layer_type;
            m_host_id = host_id;
            // Apart from resolving the type from its name, this must stay in step with the typed
            // constructor, including the CALVILOR override below.
            m_device_type = cEnum.GetEnum<Defines.eHardwareDeviceType>(device_name, false);
            m_device_comport_name = comport_name;
            m_device_id = device_id;
            m_device_comport_in_use = comport_in_use;
            m_device_is_active = device_is_active;

            // Gears modules don't need to be active to connect to the host, they do activate themselves on new frame anyways
            // In fact, a Gears stays in watchdog mode so won't ever get its active set to true
            // By setting active to true always here, Gears can connect to the Phoenix host without issues
            if (m_device_type == Defines.eHardwareDeviceType.CALVILOR)
            {
                m_device_is_active = true;
            }
        }

        /// <summary>
        /// Checks if the given device id matches this, which can be only the channel differs for QuavaRia2 for example.
        /// </summary>
        /// <param name="compare_id"></param>
        /// <returns></returns>
        public bool IsSameDevice(string compare_id)
        {
            // If the device is PBL2, we need to compare the device-id part without the channel id
            if (m_device_type == Defines.eHardwareDeviceType.PROBIT_LAB2)
            {
                // compare_id must not be null, because this call is outside the try. If either id
                // lacks the prefix, a PROBIT_LAB2 never matches, not even an identical id.
                if (m_device_id.Contains(basic_pbl2_id) && compare_id.Contains(basic_pbl2_id))
                {
                    // Substring throws ArgumentOutOfRangeException when fewer than 9 characters
                    // follow the prefix, and that case counts as a different device.
                    try
                    {
                        // This takes the wanted id part out of the full id
                        string current_id = m_device_id.Substring(m_device_id.IndexOf(basic_pbl2_id) + basic_pbl2_id.Length, 9);
                        // Sets the current id to exclude the channel
                        current_id = current_id.Substring(0, 8);

                        string cmp_id = compare_id.Substring(compare_id.IndexOf(basic_pbl2_id) + basic_pbl2_id.Length, 9);
                        cmp_id = cmp_id.Substring(0, 8);

                        return current_id == cmp_id;
                    }
                    catch
                    {
                        return false;
                    }
                }
                return false;
            }

            // For all the other units, the simple way is fine
            return m_device_id == compare_id;
        }

        /// <summary>
        /// Returns the QuavaRia2 channel number. Returns 0 for all other units.
        /// </summary>
        /// <returns></returns>
        public int GetChannelNumber()
        {
            // This value is not important for non-Pbl2
            if (m_device_type != Defines.eHardwareDeviceType.PROBIT_LAB2)
                return 0;

            if (m_device_id.Contains(basic_pbl2_id))
            {
                try
                {
                    // This takes the wanted id part out of the full id
                    string current_id = m_device_id.Substring(m_device_id.IndexOf(basic_pbl2_id) + basic_pbl2_id.Length, 9);
                    // Gets the last character of the id part (the channel)
                    string channel_char = current_id.Substring(8);

                    // If the channel is A, then the channel number is 0
                    if (channel_char == "A")
                        return 0;
                    // If the channel is B, then the channel number is 1
                    if (channel_char == "B")
                        return 1;
                    // Any channel character other than A or B also yields 0, so 0 does not tell
                    // channel A from an unknown one.
                    return 0;
                }
                catch
                {
                    // Reached when fewer than 9 characters follow the prefix.
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// The copy starts with an empty multichannel_connection_info, and entries of this instance
        /// are not carried over.
        /// </summary>
        public cProbitConnectionInfo GetCopy()
        {
            return new cProbitConnectionInfo(this.m_physical_layer_type, this.m_host_id,
                                             this.m_device_type, this.m_device_comport_name,
                                             this.m_device_id, this.m_device_comport_in_use, this.m_device_is_active);
        }

        /// <summary>
        /// Returns a string of hardware name that is suitable for user-interface. This can be used to display what device is connected to a com port.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return cProbitConnectionInfo.GetHardwareName(m_device_type);
        }

        public override string ToString()
        {
            // A null port name gives empty parentheses, since string concatenation treats null as
            // empty.
            return GetName() + " (" + m_device_comport_name + ")";
        }
    }
}
