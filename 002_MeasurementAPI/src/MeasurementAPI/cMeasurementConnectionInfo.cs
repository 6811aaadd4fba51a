/*
 * Describes one device connection: physical layer, host id, device type, serial port name and
 * whether that port is in use. All of these are fixed at construction. Device type names come from
 * a static table indexed by the enum's numeric value, and two other tables classify port
 * descriptions by substring. The class also holds the default serial settings for each device
 * family.
 */
using System.IO.Ports;
using Defines = MeasurementAPI.Global.Defines;

namespace MeasurementAPI
{
	public class cMeasurementConnectionInfo
	{
		public readonly Defines.ePhysicalLayerType m_physical_layer_type;
		public readonly int m_host_id;
		public readonly Defines.eHardwareDeviceType m_device_type;

		public readonly string m_device_comport_name;
		public readonly bool m_device_comport_in_use;

		/// <summary>
		/// Indexed by (int) eHardwareDeviceType in GetHardwareName, so the entries must stay in the
		/// enum's numeric order.
		/// </summary>
		private static readonly string[] m_device_names = new string[]
		{
			"Unknown",
			"Fluke 8808A",
			"Fluke 8846A",
			"Extech SDL400",
			"Tektronix TDS2014",
			"Korad KA3005P",
			"RS232",
			"BGLIB",
			"TMCL",
		};

		/// <summary>
		/// IsProbitDevice skips entry 0, so only the named entries from index 1 onward are matched.
		/// </summary>
		private static readonly string[] m_probit_device_names = new string[]
		{
			"Unknown",		// UNKNOWN
			"QuavaRia",		// QUAVARIA
			"CalviLor",		// CALVILOR
			"ProbitDiagnostic",	// PROBIT_DIAGNOSTIC
			"ProbitSniffer",	// PROBIT_SNIFFER
			"QuavaRia2",		// QUAVARIA_2
		};

		/// <summary>
		/// The substrings checked by IsPossibleMeasurementDevice; the last entry is the German
		/// wording of a port description.
		/// </summary>
		private static readonly string[] m_possible_measurement_device_names = new string[]
		{
			"USB Serial Port",
			"JLink CDC UART Port",
			"Serielles USB-Gerät"	// German
		};

		/////

		public static string GetHardwareName(Defines.eHardwareDeviceType type)
		{
			return m_device_names[(int) type];
		}

		/// <summary>
		/// A case-sensitive substring test: a description that contains any entry from index 1
		/// onward anywhere in it matches, and a null name returns false.
		/// </summary>
		internal static bool IsProbitDevice(string name)
		{
			if(name != null)
			{
				for(int c=1; c<m_probit_device_names.Length; c++)
				{
					if(name.Contains(m_probit_device_names[c]))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The same substring test as IsProbitDevice, but over every entry including the first.
		/// </summary>
		internal static bool IsPossibleMeasurementDevice(string name)
		{
			if(name != null)
			{
				for(int c=0; c<m_possible_measurement_device_names.Length; c++)
				{
					if(name.Contains(m_possible_measurement_device_names[c]))
					{
						return true;
					}
				}
			}

			return false;
		}

		/////

		public const int DEFAULT_MULTIMETER_BAUDRATE = 9600;
		public const Parity DEFAULT_MULTIMETER_PARITY = Parity.None;
		public const Handshake DEFAULT_MULTIMETER_HANDSHAKE = Handshake.None;

		public const int DEFAULT_FLUKE_BAUDRATE = 9600;
		public const Parity DEFAULT_FLUKE_PARITY = Parity.None;
		public const Handshake DEFAULT_FLUKE_HANDSHAKE = Handshake.None;

		public const int DEFAULT_EXTECH_BAUDRATE = 9600;
		public const Parity DEFAULT_EXTECH_PARITY = Parity.None;
		public const Handshake DEFAULT_EXTECH_HANDSHAKE = Handshake.None;
		
		public const int DEFAULT_TEKTRONIX_BAUDRATE = 9600;
		public const Parity DEFAULT_TEKTRONIX_PARITY = Parity.None;
		public const Handshake DEFAULT_TEKTRONIX_HANDSHAKE = Handshake.None;

		public const int DEFAULT_KORAD_BAUDRATE = 9600;
		public const Parity DEFAULT_KORAD_PARITY = Parity.None;
		public const Handshake DEFAULT_KORAD_HANDSHAKE = Handshake.None;

		/// <summary>
		/// Every device family defaults to no parity and no handshake at 9600 baud, except BGLIB at
		/// 115200.
		/// </summary>
		public const int DEFAULT_BGLIB_BAUDRATE = 115200;
		public const Parity DEFAULT_BGLIB_PARITY = Parity.None;
		public const Handshake DEFAULT_BGLIB_HANDSHAKE = Handshake.None;
		
		public const int DEFAULT_TMCL_BAUDRATE = 9600;
		public const Parity DEFAULT_TMCL_PARITY = Parity.None;
		public const Handshake DEFAULT_TMCL_HANDSHAKE = Handshake.None;
		
		/////

		public cMeasurementConnectionInfo(Defines.ePhysicalLayerType physical_layer_type, int host_id, Defines.eHardwareDeviceType device_type,
		                                  string comport_name, bool comport_in_use)
		{
			m_physical_layer_type = physical_layer_type;
			m_host_id = host_id;
			m_device_type = device_type;

			m_device_comport_name = comport_name;
			m_device_comport_in_use = comport_in_use;
		}

		public cMeasurementConnectionInfo(Defines.ePhysicalLayerType physical_layer_type, int host_id, string device_name,
		                                  string comport_name, bool comport_in_use)
		{
			m_physical_layer_type = physical_layer_type;
			m_host_id = host_id;
			// Parses device_name into the enum through cEnum.GetEnum, with UNKNOWN passed as the
			// default value.
			m_device_type = SupportLibrary.Enum.cEnum.GetEnum<Defines.eHardwareDeviceType>(device_name, false, Defines.eHardwareDeviceType.UNKNOWN);

			m_device_comport_name = comport_name;
			m_device_comport_in_use = comport_in_use;
		}

		/// <summary>
		/// All fields are readonly, so a field-by-field copy through the first constructor gives an
		/// equal, independent instance.
		/// </summary>
		public cMeasurementConnectionInfo GetCopy()
		{
			return new cMeasurementConnectionInfo(m_physical_layer_type, m_host_id, m_device_type,
			                                      m_device_comport_name, m_device_comport_in_use);
		}

		public string GetName()
		{
			return GetHardwareName(m_device_type);
		}

		public override string ToString()
		{
			// Puts the port name in parentheses after the device name, so a port named COM3 gives
			// the name followed by (COM3); a null port name gives empty parentheses.
			return GetName() +  " (" + m_device_comport_name + ")";
		}
	}
}
