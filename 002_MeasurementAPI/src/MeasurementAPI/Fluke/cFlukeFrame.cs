/*
 * Converts command enums to the ASCII text lines sent to the meter and parses replies back into
 * frames. CreateCommand builds a frame, and ToBytes serialises it by appending one fixed command
 * line for each supported enum value. FromBytes looks only at the last four bytes of a received
 * buffer. One terminator gives ACKNOWLEDGE, or ACK_MEASURE with channel, value and unit when a
 * number comes before it; either of two other terminators gives NOT_ACKNOWLEDGE. GetAnswerResult
 * and GetValue read the parsed command and parameters back out for the API.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SupportLibrary.Safe;
using SupportLibrary.List;
using MeasurementAPI.Global.Defines;

namespace MeasurementAPI.Fluke
{
	public class cFlukeFrame
	{
		/// <summary>
		/// Members after ACKNOWLEDGE are numbered implicitly, so inserting a member renumbers every
		/// member after it.
		/// </summary>
		public enum eFlukeCommand
		{
			UNKNOWN = -1,		// Unbekannt

			NOT_ACKNOWLEDGE = 0,// Ja, die 0 muss so sein, sonst geht Deserialisierung nicht
			ACKNOWLEDGE = 1,	// Ja, die 1 muss so sein, sonst geht Deserialisierung nicht

			RESET,
			FLUSH,

			// Konfiguration der Messung
			CONFIGURE_RATE_S,			// = 4
			CONFIGURE_RATE_M,
			CONFIGURE_RATE_F,
			CONFIGURE_AUTO_RANGE,
			CONFIGURE_FIXED_RANGE,
			CONFIGURE_RANGE,

			CONFIGURE_VDC,				// Spannung -- 10
			CONFIGURE_VAC,
			CONFIGURE_ADC,
			CONFIGURE_AAC,
			CONFIGURE_FREQUENCY,
			CONFIGURE_IMPEDANCE,		// 15

			MEASURE,

			ACK_MEASURE,
		}

		/// <summary>
		/// Free-form arguments. For ACK_MEASURE, FromBytes stores channel -1, the value as a
		/// double? and the unit string; for CONFIGURE_RANGE, ToBytes reads the range from index 1.
		/// </summary>
		public object[] m_parameters;

		/// <summary>
		/// Set by FromBytes to the count of the whole buffer it examined, not just the reply text.
		/// </summary>
		public int m_frame_length;

		public eFlukeCommand m_command = eFlukeCommand.UNKNOWN;

		public cFlukeFrame(eFlukeCommand command, params object[] parameters)
		{
			m_command = command;

			m_parameters = parameters;
		}

		/// <summary>
		/// Returns null for UNKNOWN; every other command, including reply-only ones, produces a
		/// frame.
		/// </summary>
		public static cFlukeFrame CreateCommand(eFlukeCommand command, params object[] parameters)
		{
			if(command == eFlukeCommand.UNKNOWN)
			{
				return null;
			}

			return new cFlukeFrame(command, parameters);
		}

		/// <summary>
		/// Appends to the caller's list instead of replacing it, and a null list is ignored.
		/// Commands without a case (UNKNOWN, NOT_ACKNOWLEDGE, ACKNOWLEDGE, ACK_MEASURE) add no
		/// bytes.
		/// </summary>
		public void ToBytes(List<byte> list)
		{
			if(list != null)
			{
				ASCIIEncoding encoding = new ASCIIEncoding();

				switch(m_command)
				{
					case eFlukeCommand.MEASURE:
					{
						byte[] bytes = encoding.GetBytes("MEAS1?\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_VDC:
					{
						byte[] bytes = encoding.GetBytes("VDC\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_VAC:
					{
						byte[] bytes = encoding.GetBytes("VAC\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_ADC:
					{
						byte[] bytes = encoding.GetBytes("ADC\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_AAC:
					{
						byte[] bytes = encoding.GetBytes("AAC\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;
					
					case eFlukeCommand.CONFIGURE_FREQUENCY:
					{
						byte[] bytes = encoding.GetBytes("FREQ\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_IMPEDANCE:
					{
						byte[] bytes = encoding.GetBytes("OHMS\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;
					
					/////

					case eFlukeCommand.CONFIGURE_RATE_S:
					{
						byte[] bytes = encoding.GetBytes("RATE S\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_RATE_M:
					{
						byte[] bytes = encoding.GetBytes("RATE M\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_RATE_F:
					{
						byte[] bytes = encoding.GetBytes("RATE F\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_AUTO_RANGE:
					{
						byte[] bytes = encoding.GetBytes("AUTO\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_FIXED_RANGE:
					{
						byte[] bytes = encoding.GetBytes("FIXED\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.CONFIGURE_RANGE:
					{
						// Falls back to 1 when m_parameters is null, has fewer than two entries,
						// or holds at index 1 a null or anything other than a boxed int. For
						// example, CreateCommand(CONFIGURE_RANGE, 0, 3) sends RANGE 3 followed by
						// CR LF, while passing 3L sends RANGE 1.
						int range = 1;

						try
						{
							range = (int) m_parameters[1];
						}
						catch
						{
							range = 1;
						}

						byte[] bytes = encoding.GetBytes("RANGE " + range + "\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					/////

					case eFlukeCommand.FLUSH:
					{
						byte[] bytes = encoding.GetBytes("*CLS\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;

					case eFlukeCommand.RESET:
					{
						byte[] bytes = encoding.GetBytes("*RST\r\n");

						if(bytes != null)
						{
							foreach(byte data in bytes)
							{
								list.Add(data);
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// The length of the reply terminator; FromBytes needs at least this many bytes before it
		/// looks at the end of the buffer.
		/// </summary>
		public static int GetMinLength()
		{
			return 4;
		}

		/// <summary>
		/// Only the end of the buffer is examined, so a reply is recognised only when it ends at
		/// the last byte of the list. enough_data is false whenever null is returned.
		/// </summary>
		public static cFlukeFrame FromBytes(List<byte> list, bool remove_data, ref bool enough_data, ref bool checksum_error)
		{
			enough_data = false;
			checksum_error = false;

			if(list != null)
			{
				if(list.Count >= GetMinLength())
				{
					enough_data = true;

					int count = list.Count;

					// Packs the last four bytes big-endian, with list[count-4] in the top byte, so
					// they can be compared with a single 32-bit terminator constant.
					UInt32 frame_end = (UInt32) (list[count-4] << 24 | list[count-3] << 16 | list[count-2] << 8 | list[count-1]);

					if(frame_end == 0x3D3E0D0A)
					{
						// ACK

						List<byte> data_list = cList<byte>.CopyList(list);
						// Works on a copy with the terminator removed, so clearing the caller's
						// list below does not lose the reply text.
						data_list.RemoveRange(data_list.Count - GetMinLength(), GetMinLength());

						if(remove_data)
						{
							// Only this ACK branch clears the list; NACK replies and unmatched
							// buffers are left for the caller.
							list.Clear();
						}

						// A bare terminator, such as a 4-byte buffer, is a plain acknowledge with
						// m_frame_length set to 4.
						if(data_list.Count == 0)
						{
							cFlukeFrame frame = new cFlukeFrame(eFlukeCommand.ACKNOWLEDGE);
							frame.m_frame_length = count;

							return frame;
						}

						// Daten

						ASCIIEncoding encoding = new ASCIIEncoding();
						string s = encoding.GetString(data_list.ToArray());
						s = s.Replace("\r\n", "");
						s = s.Trim();

						// Splits on single spaces without removing empty entries. So "12.5 V"
						// gives two parts, but a double space gives three parts and falls through
						// to a plain ACKNOWLEDGE.
						string[] parameters = s.Split(new char[]{' '});
						double? value = null;
						string unit = "";

						if(parameters != null)
						{
							if(parameters.Length == 2)
							{
								double value_tmp = 0;

								// The two parts are value and unit. If the first part does not
								// convert, it is retried with dots replaced by commas, and a
								// second failure leaves value null.
								if(cSafe.ConvertTo<double>(parameters[0], ref value_tmp) == true)
								{
									value = value_tmp;
									unit = parameters[1];
								}
								else
								{
									// Komma-Punkt-Fehler korrigieren
									parameters[0] = parameters[0].Replace(".", ",");

									if(cSafe.ConvertTo<double>(parameters[0], ref value_tmp) == true)
									{
										value = value_tmp;
										unit = parameters[1];
									}
									else
									{
										value = null;
										unit = "";
									}
								}
							}
							else if(parameters.Length == 1)
							{
								// A single part is a bare number with an empty unit, using the
								// same dot-to-comma retry.
								double value_tmp = 0;

								if(cSafe.ConvertTo<double>(parameters[0], ref value_tmp) == true)
								{
									value = value_tmp;
									unit = "";
								}
								else
								{
									// Komma-Punkt-Fehler korrigieren
									parameters[0] = parameters[0].Replace(".", ",");

									if(cSafe.ConvertTo<double>(parameters[0], ref value_tmp) == true)
									{
										value = value_tmp;
										unit = "";
									}
									else
									{
										value = null;
										unit = "";
									}
								}
							}
						}

						if(value.HasValue == true)
						{
							// FromBytes sets the channel to -1, and the value is boxed as a
							// double? holding a value, so the unboxing to double in GetValue
							// succeeds.
							cFlukeFrame frame = new cFlukeFrame(eFlukeCommand.ACK_MEASURE, -1, value, unit);
							frame.m_frame_length = count;

							return frame;
						}

						// Reply text that is not a number is still treated as a successful
						// acknowledge.
						cFlukeFrame frame2 = new cFlukeFrame(eFlukeCommand.ACKNOWLEDGE);
						frame2.m_frame_length = count;

						return frame2;
					}

					/////
					
					if(frame_end == 0x3F3E0D0A || frame_end == 0x213E0D0A)
					{
						// NACK

						cFlukeFrame frame = new cFlukeFrame(eFlukeCommand.NOT_ACKNOWLEDGE);
						// Either of the two other terminators means a rejection, and the buffer is
						// not cleared even when remove_data is set.
						frame.m_frame_length = count;

						return frame;
					}
				}

				// Längen ungenügend
				enough_data = false;
			}

			return null;
		}

		/////

		public eMeasurementAnswerResult GetAnswerResult()
		{
			// ACK_MEASURE counts as OK, just like a plain acknowledge; every other command,
			// including outgoing ones, maps to UNKNOWN.
			switch(m_command)
			{
				case eFlukeCommand.ACKNOWLEDGE:
				{
					return eMeasurementAnswerResult.OK;
				}

				case eFlukeCommand.NOT_ACKNOWLEDGE:
				{
					return eMeasurementAnswerResult.EXECUTION_ERROR;
				}

				case eFlukeCommand.ACK_MEASURE:
				{
					return eMeasurementAnswerResult.OK;
				}
			}

			return eMeasurementAnswerResult.UNKNOWN;
		}

		/////

		public double? GetValue(ref int? channel, ref string unit)
		{
			// The outputs are reset first, so non-measurement frames return null for value,
			// channel and unit. Each parameter is unboxed in its own try, so a bad entry makes
			// only its own output null.
			double? result = null;

			channel = null;
			unit = null;

			switch(m_command)
			{
				case eFlukeCommand.ACK_MEASURE:
				{
					try
					{
						channel = (int) m_parameters[0];
					}
					catch
					{
						channel = null;
					}

					try
					{
						result = (double) m_parameters[1];
					}
					catch
					{
						result = null;
					}

					try
					{
						unit = (string) m_parameters[2];
					}
					catch
					{
						unit = null;
					}
				}
				break;
			}

			return result;
		}
	}
}
