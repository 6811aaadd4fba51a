/*
 * Flashes firmware into a device over a serial link by driving its bootloader byte by byte and
 * reading each written page back to compare it. The caller sets a connection with
 * SetConnectionParameters, runs MainThread on its own thread, and may poll IsActive or call
 * TryAbortDownload in the meantime. MainThread loads the image into pages, connects, triggers the
 * bootloader, identifies the device, erases, writes and verifies pages and reboots, then repeats
 * for each multichannel entry. Bytes from the reception thread enter m_stream through
 * UpdateStream, and the Wait methods consume them under its lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Reflection;
using System.IO.Ports;
using GalvoDex;
using GalvoDex.Global.Defines;
using SupportLibrary.Time;
using SupportLibrary.MessageBox;


namespace Bootloader.CalviLor
{
	public partial class cBootloaderSTM
	{
		/// <summary>
		/// Wait in milliseconds after RTS is cleared during the trigger and after the API is
		/// reinitialised, giving the device time to start.
		/// </summary>
		private const int startup_sleep_duration = 1000;
		/// <summary>
		/// Pause after disconnecting, and while RTS is held set during the bootloader trigger.
		/// </summary>
		private const int com_close_sleep_duration = 500;
		private const UInt16 PID = 0x413; // Product ID
		/// <summary>
		/// Address of page 0; page n is written at this base plus n times the page size.
		/// </summary>
		private const int FLASH_MEMORY_BASE_ADDRESS = 0x8000000;

		/// <summary>
		/// Serial link used for all device traffic; a new instance is created when the constructor
		/// receives null.
		/// </summary>
		private cProbitAPI m_api;
		private string m_filename;
		/// <summary>
		/// Firmware image split into m_max_num_pages buffers of m_page_size bytes, allocated once;
		/// only the first m_num_pages hold the current image.
		/// </summary>
		private List<byte[]> m_pages;
		private List<byte[]> m_pages_read;
		private int m_num_pages;
		private int m_max_num_pages;
		private int m_page_size;
		/// <summary>
		/// True while MainThread runs; ConnectionLostCallback clears it, and every later step tests
		/// it before running.
		/// </summary>
		private bool m_download_active;
		/// <summary>
		/// Set by TryAbortDownload and tested before every step; cleared only when MainThread
		/// starts.
		/// </summary>
		private bool m_try_abort;
		/// <summary>
		/// Outcome of the last pass: 1 success, -1 failed step or lost connection, -2 connection
		/// not opened, 0 otherwise (for example after an abort).
		/// </summary>
		public int m_download_result;
		/// <summary>
		/// Index of the page being written, reported by IsActive as progress.
		/// </summary>
		private int m_page_cnt;
		/// <summary>
		/// Bytes received and not yet consumed by a Wait method; it is also the lock that guards
		/// m_stream_shadow.
		/// </summary>
		private List<byte> m_stream = new List<byte>();
		/// <summary>
		/// Every byte received since the connection opened; the Wait methods never remove from it.
		/// </summary>
		private List<byte> m_stream_shadow = new List<byte>();
		private Queue<byte> m_stream_queue = new Queue<byte>();
		/// <summary>
		/// -1 for the main connection, then 0 to m_max_multichannels-1 for entries of
		/// multichannel_connection_info.
		/// </summary>
		private int m_current_multichannel_id;
		private int m_max_multichannels;
		/// <summary>
		/// When true, a STREAM_LOST report counts as a failed download.
		/// </summary>
		private bool m_timeout_exception_valid;
		/// <summary>
		/// Enables a second trigger attempt in which the user switches the device off and on by
		/// hand.
		/// </summary>
		private bool m_use_trigger_with_power_cycle;
		/// <summary>
		/// Switches the TRIGGER_BOOTLOADER case to the manual power-cycle path; set only around
		/// that retry.
		/// </summary>
		private bool m_trigger_with_power_cycle;
		private cProbitConnectionInfo m_connection;
		private string m_pw;
		/// <summary>
		/// Accumulated log text, guarded by m_logdata_lock in AddLog and TryAbortDownload.
		/// </summary>
		public string m_logdata = "";
		private object m_logdata_lock = new object();
		/// <summary>
		/// If set, receives the whole log text asynchronously after every AddLog.
		/// </summary>
		public dUpdate m_update;
		/// <summary>
		/// Assembly searched first for the firmware as a manifest resource; null means the
		/// executing assembly.
		/// </summary>
		private Assembly m_file_embedded_assembly;

		/// <summary>
		/// Allocates all page buffers up front; if page_size or max_num_pages is 0 none are
		/// allocated, and every later firmware load fails because the allowed length is then 0.
		/// </summary>
		public cBootloaderSTM(string filename, Assembly file_embedded_assembly, int page_size, int max_num_pages, cProbitAPI api)
		{
			m_filename = filename;
			m_file_embedded_assembly = file_embedded_assembly;
			m_page_size = page_size;
			m_max_num_pages = max_num_pages;
			if ((m_page_size != 0) && (m_max_num_pages != 0))
			{
				m_pages = new List<byte[]>();
				m_pages_read = new List<byte[]>();
				for (int i = 0; i < m_max_num_pages; i++)
				{
					m_pages.Add(new byte[m_page_size]);
					m_pages_read.Add(new byte[m_page_size]);
				}
			}
			m_num_pages = 0;

			if (api == null)
			{
				m_api = new cProbitAPI();
			}
			else
			{
				m_api = api;
			}
			// Resets any state of a passed-in API before the callback is registered;
			// ConnectionLostCallback repeats this same sequence.
			m_api.Uninit();
			m_api.Init();
			m_api.AddSpecialReceiveEvent(ConnectionLostCallback);
			m_api.MuteStreamLostTimeout(true);
		}

		/// <summary>
		/// Returns false without querying while a download is running; otherwise passes the API's
		/// result through.
		/// </summary>
		public bool GetProbitList(List<cProbitConnectionInfo> probit_list)
		{
			if (m_download_active == true)
			{
				return false;
			}
			return m_api.GetProbitList(probit_list);
		}

		/// <summary>
		/// Must be called before MainThread, which reads m_connection without a null check; ignored
		/// while a download runs.
		/// </summary>
		public bool SetConnectionParameters(cProbitConnectionInfo connection, string pw)
		{
			if (m_download_active == true)
			{
				return false;
			}
			m_connection = connection;
			m_pw = pw;
			return true;
		}

		/// <summary>
		/// Only sets a flag; MainThread checks it before each step and each page, so the command in
		/// progress finishes first.
		/// </summary>
		public void TryAbortDownload()
		{
			if (m_download_active)
			{
				m_try_abort = true;
				lock (m_logdata_lock)
				{
					m_logdata += "Try abort.\r\n";
				}
			}
		}

		/// <summary>
		/// Fills the ref values only while active. With two multichannel entries
		/// num_download_cycles is 3, and the cycle reads 0 for the main connection, then 1 and 2
		/// for the entries.
		/// </summary>
		public bool IsActive(ref int step, ref int max_step, ref int current_download_cycle, ref int num_download_cycles)
		{
			if (m_download_active == true)
			{
				step = m_page_cnt;
				max_step = m_num_pages;
				current_download_cycle = m_current_multichannel_id + 1;
				num_download_cycles = m_max_multichannels + 1;
			}
			return m_download_active;
		}

		public bool IsActive()
		{
			return m_download_active;
		}

		/// <summary>
		/// Maps channel 0 to 7 to a letter substituted for %X in the firmware name; -1 (the main
		/// connection) and any other value give an empty string.
		/// </summary>
		private string GetChannelIDString(int channel)
		{
			switch (channel)
			{
			case 0:
				{
					return "a";
				}
			case 1:
				{
					return "b";
				}
			case 2:
				{
					return "c";
				}
			case 3:
				{
					return "d";
				}
			case 4:
				{
					return "e";
				}
			case 5:
				{
					return "f";
				}
			case 6:
				{
					return "g";
				}
			case 7:
				{
					return "h";
				}
			default:
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Runs the whole update and blocks until done, including any message boxes in the
		/// power-cycle path. Each loop pass handles one target, the main connection first and then
		/// each multichannel entry, and it moves on only after a fully successful pass, so a
		/// failure or abort ends all remaining targets.
		/// </summary>
		public void MainThread()
		{
			Thread.CurrentThread.Name = "Bootloader Main Thread";

			bool proceed_with_multichannel_id = false;
			m_current_multichannel_id = -1;
			m_max_multichannels = 0;
			if (m_connection.multichannel_connection_info != null)
			{
				m_max_multichannels = m_connection.multichannel_connection_info.Count;
			}
			m_download_active = true;
			m_try_abort = false;

			//Clear log
			m_logdata = "";
			m_logdata += "-----------------------------------\r\n";
			m_logdata += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
			m_logdata += "-----------------------------------\r\n";

			do
			{
			proceed_with_multichannel_id = false;
			int i, k, l;
			m_download_result = 0;
			m_page_cnt = 0;
			m_timeout_exception_valid = false;

			// The firmware name is recomputed per target, so %X selects an image per channel: for
			// fw_%X.bin, entry 0 loads fw_a.bin and the main connection loads fw_.bin.
			if (BootloaderSTM_LoadFirmwares(GetChannelIDString(m_current_multichannel_id)) == true && m_api != null)
			{
				if (m_try_abort == false && m_download_active == true)
				{
					//Connect to the device
					cProbitConnectionInfo connection = null;
					if (m_current_multichannel_id < 0)
					{
						connection = m_connection;
					}
					else
					{
						connection = m_connection.multichannel_connection_info[m_current_multichannel_id];
					}
					// Opens a direct-mode link at 115200 baud with even parity, and UpdateStream
					// receives each incoming byte.
					if (m_api.ConnectToProbitDirectMode(connection, m_pw, 115200, Parity.Even, null, UpdateStream, true) == true)
					{
						m_api.FlushQueues();

						bool retVal = true;

						// Drops anything buffered before the bootloader dialogue starts, so
						// replies are not mixed with old bytes.
						ClearStream();
						lock (m_stream)
						{
							m_stream_shadow.Clear();
						}

						byte command_result = 0;
						byte version_result = 0;
						UInt16 pid = 0;
						bool erase_supported = false;
						bool extended_erase_supported = false;
						List<byte> _data = new List<byte>();

						AddLog("Serial connection established.", true);

						//Trigger bootloader
						if ((retVal == true) && (m_download_active == true) && (m_try_abort == false))
						{
							AddLog("Trigger bootloader => ", false);
							retVal = SendCommand(eSTMCommand.TRIGGER_BOOTLOADER, ref _data);
							if (retVal == true)
							{
								AddLog("ok", true);
							}
							else
							{
								AddLog("failed", true);
							}
							Thread.Sleep(10);

							//Maybe it is already to late eventually
							if (retVal == false && (m_use_trigger_with_power_cycle == true))
							{
								// Second trigger attempt, only when enabled; the flag makes
								// SendCommand prompt the user to switch the device off and on.
								m_trigger_with_power_cycle = true;
								AddLog("Trigger bootloader (via power cycle) => ", false);
								retVal = SendCommand(eSTMCommand.TRIGGER_BOOTLOADER, ref _data);
								if (retVal == true)
								{
									AddLog("ok", true);
								}
								else
								{
									AddLog("failed", true);
								}
								Thread.Sleep(10);
								m_trigger_with_power_cycle = false;
							}
						}

						//Check bootloader 
						if ((retVal == true) && (m_download_active == true) && (m_try_abort == false))
						{
							// GET returns the bootloader version followed by the supported command
							// codes, scanned here only for the erase codes. GETVERSION must report
							// the same version byte and GETID the expected product ID. A short
							// reply throws on indexing and is treated as zero or unsupported.
							AddLog("Check bootloader => ", false);
							retVal = SendCommand(eSTMCommand.GET, ref _data);
							try
							{
								if (retVal == true)
								{
									command_result = _data[0];
								}
								for (i = 1; i < _data.Count; i++)
								{
									if (_data[i] == (byte)eSTMCommand.ERASE)
									{
										erase_supported = true;
									}
									if (_data[i] == (byte)eSTMCommand.EXTENDEDERASE)
									{
										extended_erase_supported = true;
									}
								}
							}
							catch
							{
								command_result = 0;
								erase_supported = false;
								extended_erase_supported = false;
							}
							retVal &= SendCommand(eSTMCommand.GETVERSION, ref _data);
							try
							{
								if (retVal == true)
								{
									version_result = _data[0];
								}
							}
							catch
							{
								version_result = 0;
							}
							retVal &= SendCommand(eSTMCommand.GETID, ref _data);
							try
							{
								if (retVal == true)
								{
									// The ID arrives high byte first, so the bytes 0x04 and 0x13
									// give 0x413.
									pid = Convert.ToUInt16(((uint)_data[0] << 8) + (uint)_data[1]);
								}
							}
							catch
							{
								pid = 0;
							}
							if (retVal == true)
							{
								// Accepts only a version byte of 0x30 or 0x31 that is the same in
								// both replies, together with the PID constant.
								retVal = (command_result == 0x30 || command_result == 0x31) && (command_result == version_result) && (pid == PID);
							}
							if (retVal == true)
							{
								AddLog("ok", true);
							}
							else
							{
								AddLog("failed", true);
							}
							Thread.Sleep(10);
						}

						//Erase
						if (retVal == true)
						{
							// Normal erase wins when both are listed. _data is cleared because
							// SendCommand sends the full-erase request only for empty data.
							if (erase_supported == true)
							{
								AddLog("Full erase by normal erase => please wait", true, false);
								_data.Clear();
								retVal &= SendCommand(eSTMCommand.ERASE, ref _data);
								if (retVal == true)
								{
									AddLog("Full erase by normal erase => ok", true, true);
								}
								else
								{
									AddLog("Full erase by normal erase => failed", true, true);
								}
							}
							else if (extended_erase_supported == true)
							{
								AddLog("Full erase by extended erase => please wait", true, false);
								_data.Clear();
								retVal &= SendCommand(eSTMCommand.EXTENDEDERASE, ref _data);
								if (retVal == true)
								{
									AddLog("Full erase by extended erase => ok", true, true);
								}
								else
								{
									AddLog("Full erase by extended erase => failed", true, true);
								}
							}
							else
							{
								AddLog("Erase not suported => abort", true);
								retVal = false;
							}
							Thread.Sleep(10);
						}

						//Write pages and check it
						if (retVal == true)
						{
							// This line is later overwritten in place through replace_last_line,
							// so the log shows a single updating progress line for all pages.
							AddLog("Write and check 0 of " + m_num_pages.ToString() + " pages => please wait", true, false);
							m_page_cnt = 0; //invalidate progress display
							while ((m_page_cnt < m_num_pages) && (retVal == true) && (m_download_active == true) && (m_try_abort == false))
							{
								//Write page
								if ((retVal == true) && (m_download_active == true) && (m_try_abort == false))
								{
									// With 256-byte pages, page 3 is at 0x08000300, sent high byte
									// first as 08 00 03 00, followed by 255 as the length byte.
									// Convert.ToByte needs m_page_size between 1 and 256.
									int address = FLASH_MEMORY_BASE_ADDRESS + (m_page_cnt * m_page_size);
									_data.Clear();
									_data.Add(Convert.ToByte((address >> 24) & 0xFF));
									_data.Add(Convert.ToByte((address >> 16) & 0xFF));
									_data.Add(Convert.ToByte((address >> 8) & 0xFF));
									_data.Add(Convert.ToByte((address >> 0) & 0xFF));
									_data.Add(Convert.ToByte(m_page_size - 1));
									for (k = 0; k < m_page_size; k++)
									{
										_data.Add(m_pages[m_page_cnt][k]);
									}
									retVal = SendCommand(eSTMCommand.WRITEMEMORY, ref _data);
									Thread.Sleep(10);
								}

								//Read and check
								if ((retVal == true) && (m_download_active == true) && (m_try_abort == false))
								{
									// Same address and length frame as the write; on success
									// READMEMORY replaces _data with the bytes read.
									int address = FLASH_MEMORY_BASE_ADDRESS + (m_page_cnt * m_page_size);
									_data.Clear();
									_data.Add(Convert.ToByte((address >> 24) & 0xFF));
									_data.Add(Convert.ToByte((address >> 16) & 0xFF));
									_data.Add(Convert.ToByte((address >> 8) & 0xFF));
									_data.Add(Convert.ToByte((address >> 0) & 0xFF));
									_data.Add(Convert.ToByte(m_page_size - 1));
									retVal = SendCommand(eSTMCommand.READMEMORY, ref _data);
									if (retVal == true)
									{
										string failure_text = "";
										// Stops at the first mismatch, so failure_text names at
										// most one byte; a short reply throws on indexing and
										// counts as a mismatch.
										for (l = 0; (l < m_page_size) && (retVal == true); l++)
										{
											try
											{
												retVal &= m_pages[m_page_cnt][l] == _data[l];
											}
											catch
											{
												retVal = false;
											}
											if (retVal == false)
											{
												failure_text += "Error on byte " + l.ToString() + "\r\n";
											}
										}
										// When every byte matches this logs an empty string, which
										// adds nothing.
										AddLog(failure_text, false);
									}
									Thread.Sleep(10);
								}
								if (retVal == true && (m_page_cnt + 1) == m_num_pages)
								{
									AddLog("Write and check " + (m_page_cnt + 1).ToString() + " of " + m_num_pages.ToString() + " pages => ok", true, true);
								}
								else if (retVal == true)
								{
									AddLog("Write and check " + (m_page_cnt + 1).ToString() + " of " + m_num_pages.ToString() + " pages => please wait", true, true);
								}
								else
								{
									AddLog("Write and check " + (m_page_cnt + 1).ToString() + " of " + m_num_pages.ToString() + " pages => failed", true, true);
								}
								Thread.Sleep(10);
								// Incremented after each page whatever the outcome; the while
								// condition then ends the loop on failure.
								m_page_cnt += 1;
							}
						}

						//Reboot
						if ((retVal == true) && (m_download_active == true) && (m_try_abort == false))
						{
							_data.Clear();
							AddLog("Reboot => ", false);
							retVal = SendCommand(eSTMCommand.REBOOT, ref _data);
							if (retVal == true)
							{
								AddLog("ok", true);
							}
							else
							{
								AddLog("failed", true);
							}
							Thread.Sleep(10);
						}

						// Results are recorded only if neither an abort nor a lost connection
						// stopped the pass; m_current_multichannel_id advances only on success.
						if (m_download_active == true && m_try_abort == false)
						{
							if (retVal == true)
							{
								m_download_result = 1;

								m_current_multichannel_id += 1;
								if (m_current_multichannel_id < m_max_multichannels)
								{
									proceed_with_multichannel_id = true;
								}
							}
							else
							{
								m_download_result = -1;
							}
						}
					}
					else
					{
						m_download_result = -2;
					}

					//Disconnect from device
					m_api.DisconnectFromProbit();
					Thread.Sleep(com_close_sleep_duration);
				}

				m_timeout_exception_valid = false;

				//Final result
				if (m_try_abort == true)
				{
					AddLog("Update aborted.", true);
				}
				else if (m_download_result == 1)
				{
					AddLog("Update ok.", true);
				}
				else if (m_download_result == -1)
				{
					AddLog("Update failed.", true);
				}
				else if (m_download_result == -2)
				{
					AddLog("Update not started because of busy comport.", true);
				}
				else
				{
					AddLog("Update exited without known reason.", true);
				}
			}
			else
			{
				AddLog("Failed to open firmware data.", true);
			}

			if (proceed_with_multichannel_id == true)
			{
				AddLog("\r\nProceed with update of next component of device.\r\n", true);
			}

			}
			while (proceed_with_multichannel_id == true);

			// The log is saved once after all targets, then the active flag is cleared, which ends
			// IsActive polling.
			SaveLog();
			m_download_active = false;
		}

		/// <summary>
		/// Passes the byte through m_stream_queue and appends it to m_stream for the Wait methods
		/// and to m_stream_shadow as a full record. Locks are taken in the order m_stream then
		/// m_stream_queue.
		/// </summary>
		private void UpdateStream(byte new_byte, List<byte> frame_data) //this is called from the pubcom reception thread so don't do anything time intensive here!
		{
			lock (m_stream_queue)
			{
				m_stream_queue.Enqueue(new_byte);
			}

			lock (m_stream)
			{
				byte _byte;
				lock (m_stream_queue)
				{
					_byte = m_stream_queue.Dequeue();
					m_stream.Add(_byte);
					m_stream_shadow.Add(_byte);
				}
			}
		}

		/// <summary>
		/// STREAM_LOST ends the download only while m_timeout_exception_valid is set.
		/// CONNECTION_LOST always marks it failed and stops it, then reinitialises the API and
		/// re-registers this callback and stream-lost muting, the same as the constructor; this
		/// blocks the calling thread for startup_sleep_duration.
		/// </summary>
		private void ConnectionLostCallback(eProbitAnswerResult result, List<object> parameters)
		{
			if (result == eProbitAnswerResult.STREAM_LOST)
			{
				if (m_timeout_exception_valid == true)
				{
					m_download_result = -1;
					m_download_active = false;
				}
			}
			else if (result == eProbitAnswerResult.CONNECTION_LOST)
			{
				m_download_result = -1;
				m_download_active = false;

				m_api.Uninit();
				GC.Collect();
				Thread.Sleep(startup_sleep_duration);
				m_api.Init();
				m_api.AddSpecialReceiveEvent(ConnectionLostCallback);
				m_api.MuteStreamLostTimeout(true);
			}
		}

		/// <summary>
		/// XOR of the first num_values bytes, capped at the array length; null gives 0. Example: 08
		/// 00 03 00 gives 0x0B.
		/// </summary>
		private byte GetChecksum(byte[] array, int num_values)
		{
			byte checksum = 0;
			if (array != null)
			{
				for (int i = 0; i < num_values && i < array.Length; i++)
				{
					checksum = (byte)(checksum ^ array[i]);
				}
			}
			return checksum;
		}

		/// <summary>
		/// Bitwise inverse sent after a command or length byte, for example 0x11 becomes 0xEE.
		/// </summary>
		private byte GetComplement(byte value)
		{
			return Convert.ToByte((~value) & 0xFF);
		}

		/// <summary>
		/// Called before each command so that only that command's replies are waited on;
		/// m_stream_shadow keeps its bytes.
		/// </summary>
		private void ClearStream()
		{
			lock (m_stream)
			{
				m_stream.Clear();
			}
		}

		/// <summary>
		/// Same as WaitForAck but with a 60 s timeout, used for the erase confirmation. Any byte
		/// other than ACK or NACK is discarded and waiting continues.
		/// </summary>
		private bool WaitForAckLong()
		{
			bool retVal = false;
			cTime.eDeltaFormat timeformat = cTime.eDeltaFormat.MILLISECONDS;
			long timeout = 60000;
			long tstart = cTime.GetNow(timeformat);
			do
			{
				Thread.Sleep(10);
				lock (m_stream)
				{
					if (m_stream.Count >= 1)
					{
						byte answer = m_stream[0];
						m_stream.RemoveRange(0, 1);
						if (answer == (byte)eSTMAnswer.ACK)
						{
							retVal = true;
							break;
						}
						else if (answer == (byte)eSTMAnswer.NACK)
						{
							break;
						}
					}
				}
			} while (cTime.GetDelta(timeformat, tstart) <= timeout);
			return retVal;
		}

		/// <summary>
		/// Polls every 10 ms for up to 2 s. Returns true on ACK and false on NACK or timeout; other
		/// bytes are dropped one at a time.
		/// </summary>
		private bool WaitForAck()
		{
			bool retVal = false;
			cTime.eDeltaFormat timeformat = cTime.eDeltaFormat.MILLISECONDS;
			long timeout = 2000;
			long tstart = cTime.GetNow(timeformat);
			do
			{
				Thread.Sleep(10);
				lock (m_stream)
				{
					if (m_stream.Count >= 1)
					{
						byte answer = m_stream[0];
						m_stream.RemoveRange(0, 1);
						if (answer == (byte)eSTMAnswer.ACK)
						{
							retVal = true;
							break;
						}
						else if (answer == (byte)eSTMAnswer.NACK)
						{
							break;
						}
					}
				}

			} while (cTime.GetDelta(timeformat, tstart) <= timeout);
			return retVal;
		}

		/// <summary>
		/// Reads a length byte N and then waits for N+1 more bytes, so a length byte of 1 collects
		/// 2 bytes. The length byte itself is not put into data.
		/// </summary>
		private bool WaitForData(ref List<byte> data)
		{
			bool retVal = false;
			cTime.eDeltaFormat timeformat = cTime.eDeltaFormat.MILLISECONDS;
			long timeout = 2000;
			long tstart = cTime.GetNow(timeformat);
			int number_of_bytes = 0;
			do
			{
				Thread.Sleep(10);
				lock (m_stream)
				{
					if (m_stream.Count >= 1)
					{
						byte bytes_count = m_stream[0];
						m_stream.RemoveRange(0, 1);
						number_of_bytes = bytes_count + 1;
						retVal = true;
						break;
					}
				}
			} while (cTime.GetDelta(timeformat, tstart) <= timeout);

			if (retVal == true)
			{
				retVal = WaitForData(ref data, number_of_bytes);
			}
			return retVal;
		}

		/// <summary>
		/// Once enough bytes have arrived, moves exactly number_of_bytes from the front of m_stream
		/// into data, leaving later bytes for the next wait. Its own 2 s timeout starts here; with
		/// null data the bytes are only discarded.
		/// </summary>
		private bool WaitForData(ref List<byte> data, int number_of_bytes)
		{
			bool retVal = false;
			cTime.eDeltaFormat timeformat = cTime.eDeltaFormat.MILLISECONDS;
			long timeout = 2000;
			long tstart = cTime.GetNow(timeformat);
			do
			{
				Thread.Sleep(10);
				lock (m_stream)
				{
					if (m_stream.Count >= number_of_bytes)
					{
						if (data != null)
						{
							data.Clear();
							data.AddRange(m_stream.GetRange(0, number_of_bytes));
						}
						m_stream.RemoveRange(0, number_of_bytes);
						retVal = true;
						break;
					}
				}
			} while (cTime.GetDelta(timeformat, tstart) <= timeout);
			return retVal;
		}

		/// <summary>
		/// Runs one bootloader exchange; most cases stop at the first failed send or missing ACK
		/// and return false. _data carries the input parameters and, for GET, GETVERSION, GETID and
		/// READMEMORY, is replaced with the reply. Codes without a case return false.
		/// </summary>
		private bool SendCommand(eSTMCommand command, ref List<byte> _data)
		{
			bool retVal = false;
			switch (command)
			{
				case eSTMCommand.TRIGGER_BOOTLOADER:
					{
						// RTS is set for the break bytes or the manual power cycle and cleared
						// afterwards, then the device gets startup_sleep_duration before the
						// trigger byte.
						m_api.SetRTS(true);
						Thread.Sleep(com_close_sleep_duration);
						if (m_trigger_with_power_cycle == true)
						{
							cMessageBox.Show("Please power off your device and press then OK and wait.", "Action");
							Thread.Sleep(5000);
							cMessageBox.Show("Please power on your device and press then OK.", "Action");
							Thread.Sleep(startup_sleep_duration);
						}
						else
						{
							m_api.SendDataDirectMode(new byte[] { 0x00, 0x00, 0x00, 0x00 }); //send number of break characters
							Thread.Sleep(2500);
						}
						m_api.SetRTS(false); //SetRTS equals SetNRST (nRST is inverted)
						Thread.Sleep(startup_sleep_duration);
						// Discards any bytes received during the reset sequence before the trigger
						// byte goes out.
						ClearStream();
						// The trigger byte is sent alone, with no complement, and must be answered
						// with ACK.
						byte[] send_data = new byte[1 + 0];
						send_data[0] = (byte)command;
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.GET:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							retVal = WaitForData(ref _data);
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.GETVERSION:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							// GETVERSION has no length byte; a fixed 3 bytes follow the ACK, the
							// first being the version.
							retVal = WaitForData(ref _data, 3);
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.GETID:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							retVal = WaitForData(ref _data);
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.READMEMORY:
					{
						// Taken before _data is overwritten; a length byte of 255 reads 256 bytes.
						int number_of_bytes = _data[4] + 1;
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							send_data = new byte[1 + 4];
							send_data[0] = _data[0];
							send_data[1] = _data[1];
							send_data[2] = _data[2];
							send_data[3] = _data[3];
							send_data[4] = GetChecksum(send_data, 4);
							retVal = m_api.SendDataDirectMode(send_data);
						}
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							// Length byte followed by its complement; after its ACK the data
							// follow with no trailing ACK.
							send_data = new byte[1 + 1];
							send_data[0] = _data[4];
							send_data[1] = GetComplement(send_data[0]);
							retVal = m_api.SendDataDirectMode(send_data);
						}
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForData(ref _data, number_of_bytes);
						break;
					}
				case eSTMCommand.GO:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							send_data = new byte[1 + 4];
							send_data[0] = _data[0];
							send_data[1] = _data[1];
							send_data[2] = _data[2];
							send_data[3] = _data[3];
							send_data[4] = GetChecksum(send_data, 4);
							retVal = m_api.SendDataDirectMode(send_data);
						}
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.WRITEMEMORY:
					{
						int number_of_bytes = _data[4] + 1;
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							send_data = new byte[1 + 4];
							send_data[0] = _data[0];
							send_data[1] = _data[1];
							send_data[2] = _data[2];
							send_data[3] = _data[3];
							send_data[4] = GetChecksum(send_data, 4);
							retVal = m_api.SendDataDirectMode(send_data);
						}
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							// Frame is the length byte, N data bytes from _data[5] on, then the
							// XOR of both; for 256-byte pages that makes 258 bytes.
							send_data = new byte[2 + number_of_bytes];
							send_data[0] = _data[4];
							for (int i = 0; i < number_of_bytes; i++)
							{
								send_data[1 + i] = _data[5 + i];
							}
							send_data[1 + number_of_bytes] = GetChecksum(send_data, 1 + number_of_bytes);
							retVal = m_api.SendDataDirectMode(send_data);
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.ERASE:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						// The full-erase request is sent only when _data is empty; otherwise the
						// command ends after the first ACK.
						if (_data.Count == 0)
						{

							send_data = new byte[1 + 1];
							// 0xFF selects the full erase the log reports and is followed by its
							// complement; confirmation may take up to 60 s.
							send_data[0] = (byte)(0xFF);
							send_data[1] = GetComplement(send_data[0]);
							retVal = m_api.SendDataDirectMode(send_data);
							if (retVal == false)
							{
								break;
							}
							retVal = WaitForAckLong();
						}
						break;
					}
				case eSTMCommand.EXTENDEDERASE:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (_data.Count == 0)
						{
							// Two-byte 0xFF 0xFF selector for a full erase; the third byte equals
							// the XOR of the two.
							send_data = new byte[2 + 1];
							send_data[0] = (byte)(0xFF);
							send_data[1] = (byte)(0xFF);
							send_data[2] = GetComplement(send_data[1]);
							retVal = m_api.SendDataDirectMode(send_data);
							if (retVal == true)
							{
								retVal = WaitForAckLong();
							}
						}
						break;
					}
				case eSTMCommand.WRITEUNPROTECT:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						send_data[0] = (byte)command;
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == false)
						{
							break;
						}
						retVal = WaitForAck();
						break;
					}
				case eSTMCommand.REBOOT:
					{
						ClearStream();
						byte[] send_data = new byte[1 + 1];
						// Sends the character 's' with its complement rather than the REBOOT code,
						// waits for two ACKs, and clears RTS whatever the outcome.
						send_data[0] = (byte)'s';
						send_data[1] = GetComplement(send_data[0]);
						retVal = m_api.SendDataDirectMode(send_data);
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						if (retVal == true)
						{
							retVal = WaitForAck();
						}
						m_api.SetRTS(false);
						break;
					}
			}
			return retVal;
		}

		/// <summary>
		/// Appends without replacing the last line.
		/// </summary>
		private void AddLog(string str, bool newline)
		{
			AddLog(str, newline, false);
		}

		/// <summary>
		/// Removes NUL characters, then appends under the lock. With replace_last_line the last
		/// line is cut first: a log of line A and line B, each ending in CRLF, is cut to line A
		/// plus its CRLF before the new text is added, so progress messages overwrite each other.
		/// The delegate is invoked asynchronously with the whole log.
		/// </summary>
		private void AddLog(string str, bool newline, bool replace_last_line)
		{
			string filtered_str = "";
			for (int i = 0; i < str.Length; i++)
			{
				char chr = Convert.ToChar(str.Substring(i, 1));
				if (Convert.ToByte(chr) != 0)
				{
					filtered_str += chr;
				}
			}

			lock (m_logdata_lock)
			{
				if (replace_last_line == true)
				{
					if (m_logdata.EndsWith("\r\n"))
					{
						m_logdata = m_logdata.Remove(m_logdata.Length - 2, 2);
					}
					int pos = m_logdata.LastIndexOf("\r\n");
					if (pos < 0)
					{
						m_logdata = "";
					}
					else if ((pos + 2) < m_logdata.Length)
					{
						m_logdata = m_logdata.Remove(pos + 2, m_logdata.Length - pos - 2);
					}
				}

				m_logdata += filtered_str;
				if (newline == true)
				{
					m_logdata += "\r\n";
				}
			}
			if (m_update != null)
			{
				m_update.BeginInvoke(m_logdata, null, null);
			}
		}

		/// <summary>
		/// Appends the log to Probit Updater.log in the current directory after earlier runs,
		/// followed by three blank lines; open and write errors are ignored.
		/// </summary>
		private void SaveLog()
		{
			//Save log
			FileStream log_file = null;
			try
			{
				log_file = new FileStream("Probit Updater.log", FileMode.OpenOrCreate);
			}
			catch
			{
				log_file = null;
			}
			if (log_file != null)
			{
				try
				{
					log_file.Seek(0, SeekOrigin.End);
					m_logdata += "\r\n";
					m_logdata += "\r\n";
					m_logdata += "\r\n";
					byte[] log_bytes = Encoding.Default.GetBytes(m_logdata);
					log_file.Write(log_bytes, 0, log_bytes.Length);
				}
				catch { }
				log_file.Close();
			}
		}

		/// <summary>
		/// Replaces %X with channel_id, tries the name as a manifest resource of
		/// m_file_embedded_assembly and then as a file path, and splits the content into pages.
		/// Returns false with m_num_pages at 0 when nothing opens or the length is 0 or exceeds
		/// m_max_num_pages times m_page_size.
		/// </summary>
		private bool BootloaderSTM_LoadFirmwares(string channel_id)
		{
			m_num_pages = 0;
			if (m_filename != null)
			{
				string filename = m_filename;
				if (channel_id != null)
				{
					if (filename.Contains("%X"))
					{
						filename = filename.Replace("%X", channel_id);
					}
				}

				bool has_stream = false;
				Stream stream = null;
				try
				{
					if (m_file_embedded_assembly == null)
					{
						m_file_embedded_assembly = Assembly.GetExecutingAssembly();
					}
					stream = m_file_embedded_assembly.GetManifestResourceStream(filename);
					has_stream = stream != null;
				}
				catch
				{
					has_stream = false;
				}
				if (has_stream == false)
				{
					try
					{
						stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
						has_stream = stream != null;
					}
					catch
					{
						has_stream = false;
					}
				}
				if (has_stream == true)
				{
					stream.Seek(0, SeekOrigin.Begin);
					int length = Convert.ToInt32(stream.Length);
					if (length <= (m_max_num_pages * m_page_size) && (length > 0))
					{
						int position = 0;
						int pages = 0;

						while ((position < length))
						{
							// Each page is first filled with 0xFF so the tail of a short last page
							// is padded; 600 bytes in 256-byte pages give 3 pages, the last
							// holding 88 data bytes.
							for (int k = 0; k < m_pages[pages].Length; k++)
							{
								m_pages[pages][k] = 0xFF;
								m_pages_read[pages][k] = 0xFF;
							}
							if ((position + m_page_size) <= length)
							{
								stream.Seek(position, SeekOrigin.Begin);
								stream.Read(m_pages[pages], 0, m_page_size);
							}
							else
							{
								stream.Seek(position, SeekOrigin.Begin);
								stream.Read(m_pages[pages], 0, length - position);
							}

							position += m_page_size;
							pages += 1;
						}
						stream.Close();

						if (pages <= m_max_num_pages)
						{
							m_num_pages = pages;
						}
						else
						{
							return false;
						}
					}
					else
					{
						stream.Close();
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}
	}
}
