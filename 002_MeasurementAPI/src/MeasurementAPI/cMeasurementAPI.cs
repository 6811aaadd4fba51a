using System;
using System.Threading;
using System.Collections.Generic;

using System.Collections.Specialized; // OrderedDictionary

using System.Globalization;

//
// Global
//
using MeasurementAPI.Global;
using MeasurementAPI.Global.Defines;
using MeasurementAPI.COMPort;

namespace MeasurementAPI
{
	/// <summary>
	/// Entry point for the instruments. It opens a COM port, binds one device module, and runs
	/// request-response commands one at a time with a queue, retries and a 3000 ms answer timeout.
	/// Device results arrive later through the answer and special events. The command methods only
	/// tell whether a command was sent or queued.
	/// </summary>
	public class cMeasurementAPI
	{
		//
		// DEFAULTS
		//
		private const int DEFAULT_STREAM_TIMEOUT = 2500; // in ms, use larger value to avoid too many repeats!
		/// <summary>
		/// Caps the stream_access counter in TimeoutThread.
		/// </summary>
		private const int DEFAULT_STREAM_TIMEOUT_TRYOUTS = 2; // 1 original and 2 tryouts
		/// <summary>
		/// Extra wait per loop while stream_access is above 0, and also the pause between failed
		/// retry writes.
		/// </summary>
		private const int DEFAULT_STREAM_TIMEOUT_TRYOUTS_WAIT = 250; // in ms
		/// <summary>
		/// Base period of the timeout loop, which bounds how late a TIMEOUT is noticed.
		/// </summary>
		private const int DEFAULT_STREAM_TIMEOUT_WAIT = 100; // in ms
		/// <summary>
		/// Time without a matching answer before a command is retried or reported as TIMEOUT.
		/// </summary>
		public const int DEFAULT_TRANSMIT_TIMEOUT = 3000;

		//
		// Variables
		//

		// initalized flag
		private bool m_is_initialized;

		// uninit locker
		private object m_uninit_lock;

		// Answer receive event handler
		private event dMeasurementReceive m_answer_receive_event;

		// special receive event handler
		private event dMeasurementReceive m_special_receive_event;

		// com port handler
		private cCOMPort m_comport;

		// the used layer description
		private ePhysicalLayerType m_selected_layer;

		// for direct measurement
		//
		// block stuff
		private bool m_block_active;
		/// <summary>
		/// Number of collected commands. Only whether it is above 0 matters, to decide a merge.
		/// </summary>
		private int m_num_block_elements;
		private List<byte> m_block_command = new List<byte>();


		// exception handler thread (For asynchronouse Exeption-Cleanup)
		private Thread m_exception_thread;

		// link layer handler
		private eHardwareDeviceType m_connected_communication_type;
		/// <summary>
		/// Null when no device module is bound. Every use checks for null first.
		/// </summary>
		private iMeasurementCommunication m_connected_communication_module;

		//
		// Communication
		//

		// Timeout Thread globals
		private volatile bool m_timeout_thread_active;
		/// <summary>
		/// Guards m_timeout_thread_state: 0 idle, 1 waiting for an answer. Other values are reset
		/// to 0 by the thread.
		/// </summary>
		private object m_timeout_thread_lock;
		/// <summary>
		/// Guards m_timeout_timestamp. It is taken inside m_timeout_thread_lock when both change
		/// together.
		/// </summary>
		private object m_timeout_lock;
		private long m_timeout_timestamp;
		private int m_timeout_thread_state;

		// New timeout stuff
		private object m_stream_timeout_thread_lock;
		/// <summary>
		/// Stream timer state: -1 off, 0 restart the timer, 1 timing. Other values are reset to 0.
		/// </summary>
		private long m_stream_timeout_timestamp;
		private int m_stream_timeout_thread_state;

		/// <summary>
		/// Serializes the receive handlers, TimeoutNotification and the final reports of
		/// ExceptionThread. It is always taken before m_send_lock, never inside it.
		/// </summary>
		private object m_receive_lock;

		// timeout Thread
		private Thread m_timeout_thread;

		// For request-response commands
		private Queue<cAPICommand> m_command_queue;
		/// <summary>
		/// The command awaiting its answer. It is never in m_command_queue.
		/// </summary>
		private cAPICommand m_current_command;
		/// <summary>
		/// Guards m_current_command, m_command_queue and m_num_current_commands.
		/// </summary>
		private object m_send_lock;
		/// <summary>
		/// 0 means the next command is written at once instead of queued.
		/// </summary>
		private int m_num_current_commands;

		// the frame id to use for new commands
		private ushort m_frame_id;

		// retries to use for new commands
		private int m_retries;

		/// <summary>
		/// Set by MuteStreamLostTimeout and cleared by Init.
		/// </summary>
		private volatile bool m_stream_lost_mute;

		//
		// Constructor & Destructor
		//
		public cMeasurementAPI()
		{
			// Initial rate only. Every connect sets the rate for its device type.
			m_comport = new cCOMPort(9600);
			m_selected_layer = ePhysicalLayerType.UNKNOWN;

			// handler init
			m_answer_receive_event = null;
			m_special_receive_event = null;

			// exception handling
			m_exception_thread = null;

			// connection link
			m_connected_communication_type = eHardwareDeviceType.UNKNOWN;
			m_connected_communication_module = null;

			// communication init
			m_command_queue = new Queue<cAPICommand>();
			m_current_command = null;
			m_send_lock = new object();
			m_num_current_commands = 0;

			// timeout thread init
			m_timeout_thread_active = false;
			m_timeout_thread_lock = new object();
			//
			m_receive_lock = new object();
			//
			m_timeout_lock = new object();
			m_timeout_timestamp = 0;
			m_timeout_thread_state = 0;

			// new
			m_stream_timeout_thread_lock = new object();
			m_stream_timeout_timestamp = 0;
			// -1 keeps the stream check off until a connection is made.
			m_stream_timeout_thread_state = -1;

			m_stream_lost_mute = false;

			// The timeout thread is created by Init.
			m_timeout_thread = null; // dont start!

			// init uninit lock
			m_uninit_lock = new object();

			// last is inited false
			m_is_initialized = false;
		}

		/// <summary>
		/// Returns true when initialized, also when it already was; a second call changes nothing.
		/// After Uninit or a lost link, it first waits for a pending teardown thread.
		/// </summary>
		public bool Init()
		{
			// join (exception) thread if still running
			if (m_exception_thread != null)
			{
				// Waits for a teardown started by a lost link, ignoring failures. Calling Init
				// from a handler raised by that teardown would make the thread wait on itself.
				try { m_exception_thread.Join(); }
				catch { } // ignore problems here from exceptions
			}

			//
			// INIT
			//
			if (!m_is_initialized)
			{
				// join (exception) thread if still running
				if (m_exception_thread != null)
				{
					// Unlike the wait above, a failed join here aborts Init.
					try
					{
						m_exception_thread.Join();
					}
					catch
					{
						return false;
					}
				}
				// Cleared only here, so ExceptionUninit can start one new teardown thread per
				// Init.
				m_exception_thread = null;

				// reset type connection
				m_connected_communication_type = eHardwareDeviceType.UNKNOWN;
				m_connected_communication_module = null;

				// craft init
				m_is_initialized = true;

				// comport
				m_is_initialized &= m_comport.Init();

				// clear queues
				FlushQueues();

				// remove any receive handler
				m_answer_receive_event = null;
				m_special_receive_event = null;

				// timeout thread
				m_timeout_thread_active = m_is_initialized; // a failed init leaves no thread that Uninit would not stop
				// The thread is started even when the port failed to init. With the flag false,
				// its loop ends at once.
				m_timeout_thread_state = 0;

				// new
				m_stream_timeout_thread_state = -1; // no TX detecting before a connection
				m_stream_lost_mute = false; // unmute
				// A background thread never holds the process open. Uninit and ExceptionThread
				// stop it by clearing m_timeout_thread_active and joining.
				m_timeout_thread = new Thread(TimeoutThread);
				m_timeout_thread.IsBackground = true;
				m_timeout_thread.Priority = ThreadPriority.Normal;
				// Number formatting and parsing on this thread use the invariant culture, whatever
				// the user locale.
				m_timeout_thread.CurrentCulture = CultureInfo.InvariantCulture;
				m_timeout_thread.Start();


				// Reset frame id and retries
				m_frame_id = 0;
				// With 0 retries, answered commands are not repeated until SetRetries is called.
				m_retries = 0;
			}


			// return retval
			return m_is_initialized;
		}

		/// <summary>
		/// Returns false when not initialized, including after a lost link already tore things
		/// down.
		/// </summary>
		public bool Uninit()
		{
			// m_uninit_lock is shared with ExceptionThread so the two teardowns never overlap.
			lock (m_uninit_lock)
			{
				// check inited
				if (m_is_initialized != false)
				{
					// disconnect and flush stream NOTE: some implementations need this first!
					this.Disconnect();

					// send terminate of the worker thread
					m_timeout_thread_active = false;
					if (m_timeout_thread != null) // there was no 'start' to begin with
					{
						try
						{
							// Uninit must not be called from a TIMEOUT handler. That handler runs
							// on the timeout thread, which would then wait to join itself.
							m_timeout_thread.Join();
						}
						catch
						{
							return false;
						}
					}
					m_timeout_thread = null;

					// last is inited false
					m_is_initialized = false;

					return true;
				}

				return false;
			}
		}

		//
		// ANSWER HANDLER
		//
		public bool AddAnswerReceiveEvent(dMeasurementReceive answer_receive)
		{
			// check inited
			if ((answer_receive != null) && (m_is_initialized != false))
			{
				// add it!
				m_answer_receive_event += answer_receive;
				// Init removes every handler, so handlers must be added again after each Init.
				return true; // NOTE: this handler takes responses that are NOT of the eMeasurementAnswerResult
			}
			else
			{
				return false;
			}
		}

		//
		// SPECIAL HANDLER
		//
		public bool AddSpecialReceiveEvent(dMeasurementReceive special_receive)
		{
			// check inited
			if ((special_receive != null) && (m_is_initialized != false))
			{
				// Also cleared by Init. Only ExceptionThread raises this event, with
				// CONNECTION_LOST.
				m_special_receive_event += special_receive;
				return true; // NOTE: special handler takes special notifications like a lost connection
			}
			else
			{
				return false;
			}
		}


		//
		// CONNECTION
		//
		public bool GetConnectionList(List<cMeasurementConnectionInfo> connection_list)
		{
			// check inited
			if ((connection_list != null) && (m_is_initialized != false))
			{
				// prepare
				connection_list.Clear();
				// The list is cleared first, so on false it holds whatever m_comport left in it.
				// Only COM ports are enumerated.
				bool retval = true;

				// check all layers (magic trick is to append them after it all)
				retval &= m_comport.GetConnectionList(connection_list);
				connection_list.TrimExcess(); // new -> trim the excess to save RAM on destroy

				// done
				return retval;
			}
			else
			{
				return false;
			}
		}

		public bool ConnectToMeasurement(cMeasurementConnectionInfo connection, String pin)
		{
			return this.ConnectToMeasurement(connection, null, pin);
		}
		public bool ConnectToMeasurement(cMeasurementConnectionInfo connection, eHardwareDeviceType? overwrite_multimeter_type, String pin)
		{
			return this.ConnectToMeasurementDirectMode(connection, overwrite_multimeter_type, pin, null, null, null, null);
		}
		/// <summary>
		/// Drops any current connection first. On success the stream timer starts and commands left
		/// from before are dropped. Returns false for a null connection, when not initialized, or
		/// for a layer other than COM port.
		/// </summary>
		public bool ConnectToMeasurementDirectMode(
				cMeasurementConnectionInfo connection,
				eHardwareDeviceType? overwrite_multimeter_type,
				String pin,
				int? overwrite_baudrate,
				System.IO.Ports.Parity? overwrite_parity,
				System.IO.Ports.Handshake? overwrite_handshake,
				dMeasurementDirectReceive api_direct_receive_callback
			)
		{
			// check inited
			if ((connection != null) && (m_is_initialized != false))
			{
				// disconnect other device if any
				this.Disconnect();

				// set layer that we selected
				m_selected_layer = connection.m_physical_layer_type;

				//
				// Connect to device
				//
				bool connection_established = false;
				// Stays null for an unsupported layer. Then no module is made and the result is
				// false.
				System.IO.Stream physical_stream = null;
				eHardwareDeviceType measurement_type;
				switch (m_selected_layer)
				{
				//
				// Connect via ComPort
				//
				case ePhysicalLayerType.COMPORT:
					// connection baudrate
					measurement_type = connection.m_device_type;
					// An explicit device type replaces the enumerated one. It selects the port
					// settings, frame module and receive handler.
					if (overwrite_multimeter_type.HasValue)
					{
						measurement_type = overwrite_multimeter_type.Value;
					}
					switch (measurement_type)
					{
#region Device Tests
					//
					// Test Fluke 8808A device
					//
					case eHardwareDeviceType.FLUKE_8808A:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								// Rate, parity and handshake are set before ConnectTo, so the port
								// opens with them. Parity and handshake default to None for every
								// device.
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_FLUKE_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.Fluke.cFlukeCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, FlukeReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.FLUKE_8808A;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Test Fluke 8846A device
					//
					case eHardwareDeviceType.FLUKE_8846A:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_FLUKE_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);


							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.Fluke.cFlukeCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, FlukeReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.FLUKE_8846A;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Extech SDL400 device
					//
					case eHardwareDeviceType.EXTECH_SDL400:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_EXTECH_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.Extech.cExtechCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, ExtechReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.EXTECH_SDL400;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Tektronix TDS2014 device
					//
					case eHardwareDeviceType.TEKTRONIX_TDS2014:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_TEKTRONIX_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.Tektronix.cTektronixCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, TektronixReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.TEKTRONIX_TDS2014;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Korad KA3005P device
					//
					case eHardwareDeviceType.KORAD_KA3005P:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_KORAD_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.Korad.cKoradCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, KoradReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.KORAD_KA3005P;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Test general RS232
					//
					case eHardwareDeviceType.RS232:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(9600);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.RS232.cRS232Communication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, RS232ReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.RS232;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Test BGLIB device
					//
					case eHardwareDeviceType.BGLIB:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_BGLIB_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.BGLIB.cBGLIBCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, BGLIBReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.BGLIB;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;

					//
					// Test TMCL device
					//
					case eHardwareDeviceType.TMCL:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(cMeasurementConnectionInfo.DEFAULT_TMCL_BAUDRATE);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// prepare answer stuff
							m_connected_communication_module = new MeasurementAPI.TMCL.cTMCLCommunication();

							// init link layer
							connection_established = m_connected_communication_module.InitTransceiver(physical_stream, TMCLReceiveNotification, ExceptionUninit, api_direct_receive_callback);

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.TMCL;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;


						//
						//
						//
						default:
						{
							//
							if (overwrite_baudrate.HasValue == false)
							{
								m_comport.SetBaudrate(9600);
							}
							else
							{
								m_comport.SetBaudrate(overwrite_baudrate.Value);
							}

							//
							if (overwrite_parity.HasValue == false)
							{
								m_comport.SetParity(System.IO.Ports.Parity.None);
							}
							else
							{
								m_comport.SetParity(overwrite_parity);
							}

							//
							if (overwrite_handshake.HasValue == false)
							{
								m_comport.SetHandshake(System.IO.Ports.Handshake.None);
							}
							else
							{
								m_comport.SetHandshake(overwrite_handshake);
							}

							// connect
							physical_stream = m_comport.ConnectTo(connection.m_host_id, pin);

							// no device handler!
							m_connected_communication_module = null;
							// Unlisted device types still open the port but get no module. The
							// type stays UNKNOWN, so SendData writes nothing and every command
							// wrapper returns UNKNOWN.
							connection_established = true;

							// wait for other devices
							if (connection_established == true)
							{
								// adapt type
								m_connected_communication_type = eHardwareDeviceType.UNKNOWN;
							}
							else
							{
								// destroy
								m_connected_communication_module = null;
							}
						}
						break;
#endregion
					}
					break;

				//
				// not supported layer type
				//
				default:
					physical_stream = null;
					break;
				}

				//
				// PROVIDE CONNECTION OPERATION
				//
				if (connection_established == true)
				{
					// start detecting TX lost detection
					m_stream_timeout_thread_state = 0;
				}
				else
				{
					// the stream could not be established
					m_stream_timeout_thread_state = -1;
				}

				// reset communication counter
				if (m_connected_communication_module != null)
				{
					// Error counters restart with each connection.
					m_connected_communication_module.ClearCommunicationCounter();
				}

				// no re-connect allowed, no retry, no discovery
				this.FlushQueues();

				// done
				return connection_established;
			}

			// return error
			return false;
		}


		/// <summary>
		/// Always returns true, also when nothing is connected. The module stops, the port closes
		/// and pending commands are dropped. The module reference is cleared only after
		/// FlushQueues, which still calls FlushTransceiver on it.
		/// </summary>
		public bool Disconnect()
		{
			// clear link stat
			m_connected_communication_type = eHardwareDeviceType.UNKNOWN;

			//
			// Disconnect device
			//

			// uninit last device handler
			if (m_connected_communication_module != null)
			{
				m_connected_communication_module.UninitTransceiver();
			}

			// no conn att
			m_stream_timeout_thread_state = -1;

			// close the physical layer on device side
			m_comport.Disconnect();

			// no re-connect allowed, no retry, no discovery
			this.FlushQueues();

			// uninit module
			m_connected_communication_module = null;

			// done
			return true;
		}

		/// <summary>
		/// Stamped into the lower 16 bits of every later command id and reported back with its
		/// answer. Only this method and Init change it.
		/// </summary>
		public void SetFrameID(ushort frame_id)
		{
			m_frame_id = frame_id;
		}
		/// <summary>
		/// Applies to commands created afterwards. A negative value makes Fluke, Extech, Korad read
		/// and scope commands write at once, with no queue, answer matching or timeout.
		/// </summary>
		public void SetRetries(int retries)
		{
			m_retries = retries;
		}

		public void ClearCommunicationCounter()
		{
			if (m_connected_communication_module != null)
			{
				m_connected_communication_module.ClearCommunicationCounter();
			}
		}

		//
		// HELPER
		//
		public bool FlushQueues()
		{
			// inited?
			if (m_is_initialized != false)
			{
				// acquire lock
				lock (m_send_lock)
				{
					// clear queue
					m_command_queue.Clear();
					// Dropped commands are not reported to handlers. A pending TIMEOUT cannot fire
					// either, since TimeoutNotification needs a current command.
					m_current_command = null;
					m_num_current_commands = 0;
				}

				// release lock


				// flush transceiver and stream
				if (m_connected_communication_module != null)
				{
					// The transceiver is flushed outside m_send_lock.
					m_connected_communication_module.FlushTransceiver();
				}

				return true;
			}
			else
			{
				// When not initialized, nothing is cleared.
				return false;
			}
		}


		public void MuteStreamLostTimeout(bool mute)
		{
			m_stream_lost_mute = mute;
		}

		//
		// GETTER
		//
		public eHardwareDeviceType IsConnectedWith()
		{
			// Stays UNKNOWN for unlisted device types even while their port is open.
			return m_connected_communication_type;
		}

		public int GetRetries()
		{
			return m_retries;
		}
		/// <summary>
		/// Leaves both arguments unchanged when no module is bound.
		/// </summary>
		public void GetCommunicationCounter(ref int checksum_errors, ref int sync)
		{
			if (m_connected_communication_module != null)
			{
				m_connected_communication_module.GetCommunicationCounter(ref checksum_errors, ref sync);
			}
		}
		/// <summary>
		/// Current plus queued commands, read without locking.
		/// </summary>
		public int GetNumberOfCommands()
		{
			return m_num_current_commands;
		}

		/// <summary>
		/// Writes raw bytes with no queue, block, answer matching or timeout. It needs a device
		/// module, so it returns false for unlisted device types.
		/// </summary>
		public bool SendDataDirectMode(List<byte> data)
		{
			return this.SendData(data, false);
		}
		/// <summary>
		/// A null array gives false instead of an exception.
		/// </summary>
		public bool SendDataDirectMode(byte[] data)
		{
			if (data != null)
			{
				return this.SendDataDirectMode(SupportLibrary.List.cList<byte>.CreateList(data));
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Needs only Init, not a connection.
		/// </summary>
		public bool SetRTS(bool enable)
		{
			// check inited
			if ((m_comport != null) && (m_is_initialized == true))
			{
				m_comport.SetRTS(enable);
				return true;
			}
			else
			{
				return false;
			}
		}


		//
		// BLOCKING
		//
		public bool IsBlockActive()
		{
			return m_block_active;
		}
		/// <summary>
		/// Returns false and drops the frame when no block is open.
		/// </summary>
		public bool AddBlock(List<byte> frame)
		{
			if (m_block_active == true)
			{
				m_num_block_elements++;
				m_block_command.AddRange(frame);
				return true;
			}
			return false;
		}
		/// <summary>
		/// From now on each device command is appended here instead of sent, and its wrapper still
		/// returns OK.
		/// </summary>
		public void BeginBlock()
		{
			this.m_block_active = true;
			this.m_num_block_elements = 0;
			this.m_block_command.Clear();
		}
		/// <summary>
		/// Discards the collected bytes; nothing is sent.
		/// </summary>
		public void CancelBlock()
		{
			this.m_block_active = false;
			this.m_num_block_elements = 0;
			this.m_block_command.Clear();
		}
		/// <summary>
		/// Keeps the collected bytes, which go out in front of the next device command. Disconnect
		/// and FlushQueues leave them in place; only CancelBlock drops them.
		/// </summary>
		public void EndBlock()
		{
			this.m_block_active = false;
		}






		//
		// Private
		//
		private void TimeoutNotification()
		{
			// lock
			lock (m_receive_lock)
			{
				// on good ones only
				if ((m_is_initialized == true) && (m_current_command != null))
				{
					// get state of the timeout
					long deltaTime = 0;
					// The thread polls every 100 ms or more, so a timeout is noticed 3000 ms or
					// somewhat later after the last marked write.
					lock (m_timeout_lock)
					{
						deltaTime = SupportLibrary.Time.cTime.GetDelta(SupportLibrary.Time.cTime.eDeltaFormat.MILLISECONDS, m_timeout_timestamp);
					}

					// test:
					if (deltaTime > DEFAULT_TRANSMIT_TIMEOUT)
					{
						// not really needed now, but at least it will not catch double...
						lock (m_timeout_thread_lock)
						{
							// mark scanning request as handled so that we avoid double timeouts
							m_timeout_thread_state = 0;
						}

						// get
						int frame_id = m_current_command.m_frame_id & 0xFFFF;
						// Both values are captured before SendRetryData, which may move on to the
						// next queued command. The TIMEOUT report carries the configured retry
						// count, not the used one.
						int retries = m_current_command.m_retries;

						//
						// Test to repeat the command, since you are the first...
						//
						if (SendRetryData() != true)
						{
							// get the number of checksum and sync errors
							int checksum_errors, sync_errors;
							checksum_errors = sync_errors = 0;
							if (m_connected_communication_module != null)
							{
								m_connected_communication_module.GetCommunicationCounter(ref checksum_errors, ref sync_errors);
							}

							// call handler (we already are marked as done, see above in the thread)
							List<Object> parameters = new List<object>();
							// TIMEOUT parameters are: configured retries, frame id, null in place
							// of a frame, checksum error count, sync error count. The last two
							// stay 0 without a module.
							parameters.Add(retries);
							parameters.Add(frame_id);
							parameters.Add(/*3*/null); // kind of bad since we are in timeout, but there is no response [but QUEUED]
							parameters.Add(checksum_errors);
							parameters.Add(sync_errors);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.TIMEOUT, parameters);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs about every 100 ms until m_timeout_thread_active is cleared. Each pass checks the
		/// answer timeout, then advances the stream timer.
		/// </summary>
		private void TimeoutThread()
		{
			// magic fudging
			Thread.CurrentThread.Name = "API Timeout Thread";


			// get staqte of the 'started' var
			int access;
			access = 0;

			int stream_access;
			stream_access = 0;


			//
			// Thread Loop
			//
			#region Loop
			while (m_timeout_thread_active != false)
			{
				//
				// The message handling
				//

				// get state
				lock (m_timeout_thread_lock)
				{
					// The state is copied so this lock is not held while TimeoutNotification runs.
					access = m_timeout_thread_state;
				}

				// check state
				switch (access)
				{
				// do it
				case 1:
					this.TimeoutNotification();
					break;

				// nothing to do
				case 0:
					break;

				// clean up otherwise!
				default:
					lock (m_timeout_thread_lock)
					{
						m_timeout_thread_state = 0;
					}
					break;
				}


				//
				// NEW!!!
				// Got to estimate tryout-times, since we need a proper rate of outgoing data to test!
				//
				lock (m_stream_timeout_thread_lock)
				{
					// get state of the companion timeout
					switch (m_stream_timeout_thread_state)
					{
					// start complaining a few seconds later about a missing TX-Stream
					case 0:
						// calculate starting point
						m_stream_timeout_timestamp = SupportLibrary.Time.cTime.GetNow(SupportLibrary.Time.cTime.eDeltaFormat.MILLISECONDS);

						// next state
						stream_access = 0; // set 0 return first
						// State 0 stamps the start time and moves to 1. In state 1, once 2500 ms
						// pass, stream_access grows by one per pass up to 2. While it is above 0,
						// each pass adds a 250 ms wait, stretching the loop from about 100 ms to
						// about 350 ms. UpdateTimeoutDetection resets the state to 0, which clears
						// the counter on the next pass.
						m_stream_timeout_thread_state = 1;
						break;

					// run this a few seconds and abort this afterwards
					case 1:
						// test for a few seconds
						if ((SupportLibrary.Time.cTime.GetDelta(SupportLibrary.Time.cTime.eDeltaFormat.MILLISECONDS, m_stream_timeout_timestamp) > DEFAULT_STREAM_TIMEOUT) && (stream_access < DEFAULT_STREAM_TIMEOUT_TRYOUTS))
						{
							// retry to get something on TX
							stream_access++;
						}
						break;

					// skip-no-op
					case -1:
						// unused state
						break;

					// clean up otherwise
					default:
						m_stream_timeout_thread_state = 0;
						break;
					}
				}

				// give other stuff some time to repeat and get the stream without too much fast calls...
				if ((m_timeout_thread_active == true) && (stream_access > 0))
				{
					// yea, we want some time...
					Thread.Sleep(DEFAULT_STREAM_TIMEOUT_TRYOUTS_WAIT);
				}


				//
				// Tick
				//
				if (m_timeout_thread_active == true)
				{
					// do not kill CPU
					Thread.Sleep(DEFAULT_STREAM_TIMEOUT_WAIT);
				}
			} // while
			#endregion
		}

		/// <summary>
		/// Called by the Fluke, scope, Extech and Korad handlers for every frame with a known
		/// result. It restarts the stream timer and also switches it on from -1.
		/// </summary>
		private void UpdateTimeoutDetection()
		{
			// stated new data so reset state
			lock (m_stream_timeout_thread_lock)
			{
				// next state
				m_stream_timeout_thread_state = 0;
			}
		}

		/// <summary>
		/// Sends a copy of the bytes. When mark_timeout is set, it also restarts the 3000 ms answer
		/// timer. Returns false when not initialized or when the write fails.
		/// </summary>
		private bool SendData(List<byte> data, bool mark_timeout)
		{
			// check
			if ((data != null) && (m_is_initialized != false))
			{
				// use a copy of the data (prevent race condition in receive!)
				List<byte> data_copy = SupportLibrary.List.cList<byte>.CopyList(data);

				// try phycial layer write
				bool write_ok = false;
				// A write needs both a known device type and a module. The fallback connection for
				// unlisted device types has neither.
				if (m_connected_communication_type != eHardwareDeviceType.UNKNOWN)
				{
					if (m_connected_communication_module != null)
					{
						write_ok = m_connected_communication_module.SendData(data_copy);
					}
				}

				// condition
				if (write_ok == true)
				{
					// Start timing
					if (mark_timeout == true)
					{
						// The state is read by the thread under m_timeout_thread_lock, so holding
						// it around both writes means the thread never sees state 1 with a stale
						// timestamp. Keep this nesting: thread lock outside, timeout lock inside.
						lock (m_timeout_thread_lock)
						{
							lock (m_timeout_lock)
							{
								// Timing is armed only after a successful write, so a failed write
								// never leads to a TIMEOUT.
								m_timeout_timestamp = SupportLibrary.Time.cTime.GetNow(SupportLibrary.Time.cTime.eDeltaFormat.MILLISECONDS);
								m_timeout_thread_state = 1;
							}
						}
					}
				}

				// condition
				return write_ok;
			}

			return false;
		}

		/// <summary>
		/// Every device command passes through here. While a block is open, the command is only
		/// collected. A negative retry count writes it at once. Otherwise it becomes current when
		/// nothing is pending, or waits in the queue until the current one is answered or given up.
		/// </summary>
		private bool SendDataWithRetry(cAPICommand command)
		{
			// check
			if ((command != null) && (m_is_initialized != false))
			{
#region BLOCK HANDLER
				//
				// BLOCKING HANDLER
				//
				if (this.m_block_active == true)
				{
					// Collected bytes are not counted, queued or timed, and the caller still gets
					// OK.
					return AddBlock(command.m_data);
				}
				else if (this.m_num_block_elements > 0)
				{
					// After EndBlock, the next command carries all collected bytes ahead of its
					// own. Only the answer to this last command's id is matched. The passed
					// command's m_data is replaced.
					List<byte> data = new List<byte>();
					data.AddRange(m_block_command);
					data.AddRange(command.m_data);
					command.m_data = data;

					m_num_block_elements = 0;
					m_block_command.Clear();
				}
#endregion


				//
				// NORMAL HANDLER
				//
#region NORMAL HANDLER

				// Quick cmd without any answer handling
				if (command.m_retries_left < 0)
				{
					// Fire-and-forget: not counted, no timeout, and written even while other
					// commands are pending.
					return SendData(command.m_data, false);
				}

				// see if we should send immeaditely or put into queue
				bool direct_send;
				// m_num_current_commands counts the current command plus all queued ones. The
				// current command itself is never inside the queue.
				direct_send = false;

				// get lock
				lock (m_send_lock)
				{
					// check if a command is pending or not -> anwser will call the next one in the queue if the response was
					// in time
					if (m_num_current_commands == 0)
					{
						// store as current
						m_current_command = command;

						// update last timestamp
						direct_send = true;
					}
					else
					{
						// A queued command returns true before it is written, so a later write
						// failure never reaches this caller.
						m_command_queue.Enqueue(command);
					}

					// count number of pending commands
					m_num_current_commands++;
				} // release lock



				// normal send or error on first try that we want to count?
				if (direct_send == true)
				{
					// send data we got so far
					bool write_ok = SendData(m_current_command.m_data, true);
					if (write_ok == true)
					{
						// we are ok!
						return true;
					}
					else
					{
						// update number of pending commands
						lock (m_send_lock)
						{
							// After a failed first write the command is taken back out of the
							// count and is not retried.
							m_num_current_commands--;
						} // release lock

						// howto retry? block 'enqueue'
						return false;
					}
				}
				else
				{
					// it is in queue, so take care they go out when they are answered, else it will time out!
					return true;
				}
#endregion
			}
			return false;
		}

		/// <summary>
		/// Advances the queue, discarding whether more acknowledges are due.
		/// </summary>
		private bool SendNextData()
		{
			// helper
			bool dummy = false;
			return SendNextData(ref dummy);
		}
		/// <summary>
		/// Called when an answer matched the current command. When no acknowledges are left, it
		/// sends the next queued command, or clears the current one if it was the last.
		/// </summary>
		private bool SendNextData(ref bool wait_for_acknowledge)
		{
			// check
			if (m_is_initialized == true)
			{
				// prepare
				bool sendQueued = false;
				wait_for_acknowledge = false;

				// acquire lock
				lock (m_send_lock)
				{
					// get some data
					if ((m_current_command != null) && (m_num_current_commands > 0))
					{
						// tick down acknowledges
						m_current_command.m_acknowledges_left--;

						// need another ACK?
						wait_for_acknowledge = (m_current_command.m_acknowledges_left > 0);
					}


					// dont send more if we need more ACKs here
					if (wait_for_acknowledge != true)
					{
						// FIFO, so when there is something in queue, send it
						if (m_num_current_commands > 1)
						{
							// get queued command data
							m_current_command = m_command_queue.Dequeue();
							m_num_current_commands--;

							// prevent 'retry-0' right away
							if (m_current_command.m_retries_left < 0)
							{
								m_current_command.m_retries_left = 0;
							}

							// we are OK to send next
							sendQueued = true;
						}
						else if (m_num_current_commands == 1)
						{
							// just one left
							m_current_command = null;
							m_num_current_commands = 0;
						}
						else
						{
							// numbers dont fit (-1?), so clean up
							m_current_command = null;
							m_num_current_commands = 0;
						}
					}
				} // release lock


				// mark timeout we are done
				lock (m_timeout_thread_lock)
				{
					// Timing stops here in every case, also while further acknowledges are
					// awaited. It restarts only with the next marked SendData.
					m_timeout_thread_state = 0;
				}


#region ACK
				// stop command before sending following one?
				if (wait_for_acknowledge != true)
				{
					// The module is told that a command is finished before the next one is
					// written, never between acknowledges of one command.
					if (m_connected_communication_module != null)
					{
						m_connected_communication_module.MeasureStopNotification();
					}
				}
#endregion


				//
				// send
				//
				if ((sendQueued == true) && (wait_for_acknowledge != true))
				{
					//
					return SendData(m_current_command.m_data, true);
				}
			}

			// nothing sent
			return false;
		}

		/// <summary>
		/// Called on a timeout or an error answer. Returns true only when the current command was
		/// written again.
		/// </summary>
		private bool SendRetryData()
		{
			// check device
			if (m_is_initialized == true)
			{
				//
				// Have valid command and retries left?
				//
				bool send_retry = false;
				lock (m_send_lock)
				{
					// get some data
					if ((m_current_command != null) && (m_num_current_commands > 0))
					{
						// retries left and an ACK must be expected...
						send_retry = ((m_current_command.m_retries_left > 0) && (m_current_command.m_acknowledges == 1));

						// retry used
						m_current_command.m_retries_left--;
					}
					else
					{
						// no valid command, so clean up
						m_current_command = null;
						m_num_current_commands = 0;
					}
				} // release lock




				// mark timeout we are done
				lock (m_timeout_thread_lock)
				{
					m_timeout_thread_state = 0;
				}




				// retry thread if we did not give out a certain timeout!
				if (send_retry == true)
				{
					// we may have another timeout here
					if (SendData(m_current_command.m_data, true) != true)
					{
						// wait a bit before the next retry
						Thread.Sleep(DEFAULT_STREAM_TIMEOUT_TRYOUTS_WAIT);

						//
						return SendRetryData();
					}

					//
					return true;
				}
				else
				{
					// When 'ack' did not work, forward next one?
					SendNextData();

					//
					return false;
				}
			}

			return false;
		}


		/// <summary>
		/// Retries spent on the current command, reported with its answer.
		/// </summary>
		private int GetUsedRetries()
		{
			// check device
			if (m_is_initialized == true)
			{
				//
				// Have valid command and retries left?
				//
				lock (m_send_lock)
				{
					// need data
					if (m_current_command != null)
					{
						//
						int retry = m_current_command.m_retries - m_current_command.m_retries_left;
						if (retry >= 0)
						{
							// done
							return retry;
						}
					}
				} // release lock
			}

			// fallback
			return 0;
		}


		/// <summary>
		/// This callback is handed to each module's transceiver. It returns at once because the
		/// teardown runs on its own thread, and only one such thread is started per Init. It
		/// returns false when not initialized.
		/// </summary>
		private bool ExceptionUninit()
		{
			// on good ones only
			if (m_is_initialized == true)
			{
				//
				// Call exception thread!
				//
				if (m_exception_thread == null)
				{
					// run a new task to auto clean up
					m_exception_thread = new System.Threading.Thread(ExceptionThread);
					// A foreground thread keeps the process alive until the teardown and its
					// failure reports are done.
					m_exception_thread.IsBackground = false;
					m_exception_thread.CurrentCulture = CultureInfo.InvariantCulture;
					m_exception_thread.Start();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Teardown after a lost link. m_uninit_lock keeps Uninit from running at the same time.
		/// m_is_initialized is cleared first so sends and receive handlers stop working. Handlers
		/// then get CONNECTION_LOST, followed by EXECUTION_ERROR for the current command and for
		/// each queued one.
		/// </summary>
		private void ExceptionThread()
		{
			// lock uninit
			lock (m_uninit_lock)
			{
				// on good ones only
				if (m_is_initialized == true)
				{
					//
					// Marked uninited here, so be sure you call Uninit at least once!
					//
					m_is_initialized = false;

					// report exception 'answer'
					List<Object> parameters = new List<object>();
					// CONNECTION_LOST carries 0, 0 and null in the same three slots as an answer
					// report.
					parameters.Add(0);
					parameters.Add(0);
					parameters.Add(/*3*/ null);
					if (m_special_receive_event != null)
					{
						m_special_receive_event(eMeasurementAnswerResult.CONNECTION_LOST, parameters);
					}


					//
					// Generate Exception
					//
					m_comport.ExceptionDisconnect();


					// ask device to go
					if (m_connected_communication_module != null)
					{
						m_connected_communication_module.ExceptionUninitTransceiver();
					}


					//
					// Killstream stuff
					//
					m_timeout_thread_active = false; // brute stop for extenal match failure
					// The join happens before m_receive_lock is taken. The timeout thread needs
					// that lock inside TimeoutNotification and would never finish otherwise.
					if (m_timeout_thread != null)
					{
						m_timeout_thread.Join();
					}
					m_timeout_thread = null;


					// finally, kill the queue
					lock (m_receive_lock)
					{
						// This is the same order as the receive handlers use, m_receive_lock
						// outside and m_send_lock inside, so the two paths cannot deadlock.
						lock (m_send_lock)
						{
							// current one is NOT!!! inside the queue, call it too!
							if (m_current_command != null)
							{
								// kill out the data
								int frame_id = m_current_command.m_frame_id & 0xFFFF;
								// The current command reports its configured retry count. Queued
								// commands below report 0 because they were never sent.
								int retries = m_current_command.m_retries;
								m_current_command = null;

								// report
								List<Object> command_parameters = new List<object>();
								command_parameters.Add(retries);
								command_parameters.Add(frame_id);
								command_parameters.Add(/*3*/null);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, command_parameters);
								}
							}

							//
							while (m_command_queue.Count > 0)
							{
								// kill out the data
								cAPICommand queued_command = m_command_queue.Dequeue();
								int frame_id = queued_command.m_frame_id & 0xFFFF;
								int retries = 0;

								//
								List<Object> queue_parameters = new List<object>();
								queue_parameters.Add(retries);
								queue_parameters.Add(frame_id);
								queue_parameters.Add(/*3*/null);

								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, queue_parameters);
								}
							}
						}
					} // lock
				}
			}
		}



		//
		// Fluke Communication
		//
		private bool FlukeReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.Fluke.cFlukeFrame frame = null;
				// A frame of another type throws InvalidCastException here and is dropped. A null
				// argument casts to null and is dropped as well. Returns true only for OK and
				// EXECUTION_ERROR results.
				try
				{
					frame = (MeasurementAPI.Fluke.cFlukeFrame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					// Answer parameters are: used retries, or -1 when no command matched; then the
					// frame id or -1; then the frame.
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();
					// This must be read before SendNextData or SendRetryData run below, because
					// both can replace the current command with the next one.
					int retries = GetUsedRetries(); // <- internal defined!
					int frame_id = -1;
					bool acknowledge_me = FlukeCheckFrameID(frame, ref frame_id);



					// timeout detection disable?
					if (result != eMeasurementAnswerResult.UNKNOWN)
					{
						//
						// Measurement device TX stuff flows, so DO the timeout detection!
						// Limits the number of freaky timeout detections due to slow
						// measurements in the instrument.
						this.UpdateTimeoutDetection();
					}


					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						// Only an answer matching the current command advances the queue.
						// Intermediate acknowledges of a multi-answer command are not reported.
						if (acknowledge_me == true)
						{
							// send next frame?
							bool wait_for_more_acknowledge = false;
							SendNextData(ref wait_for_more_acknowledge);
							if (wait_for_more_acknowledge == true)
							{
								//
							}
							else
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							// An unmatched answer is still passed on, with -1 as retries so
							// handlers can tell it from a command result. The queue stays as it
							// is.
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
							}
						}

						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						// An error answer triggers a retry first. EXECUTION_ERROR is reported only
						// when no retry was sent.
						if (acknowledge_me == true)
						{
							// Measurement reported some error aka repeat the command, so mark it as error
							if (SendRetryData() != true)
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
							}
						}

						call_client_notification = true;
						break;

					// special commands
					case eMeasurementAnswerResult.CONNECTION_LOST:
						// CONNECTION_LOST and other results return false. The special handler gets
						// CONNECTION_LOST only from ExceptionThread.
						break;


					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}

		/// <summary>
		/// Decides whether a frame answers the current command, judged by the command type kept in
		/// the command's id. Unknown command values map to UNKNOWN and match nothing.
		/// </summary>
		private bool FlukeCheckFrameID(MeasurementAPI.Fluke.cFlukeFrame frame, ref int frame_id)
		{
			if (frame != null)
			{
				bool retval = false;


				// answer to the current command, since it might start to differ...
				lock (m_send_lock)
				{
					// current one (!not inside the queue!)
					if (m_current_command != null)
					{
						// This unpacks what the Send*Frame methods packed. The mask is needed
						// because >> on an int keeps the sign. A command value of 0x8001 makes the
						// packed id negative, the shift yields 0xFFFF8001, and the mask brings it
						// back to 0x8001.
						int frame_state = ((m_current_command.m_frame_id >> 16) & 0xFFFF);
						// The lower 16 bits are the m_frame_id stamped at send time. It is handed
						// back to handlers as the frame id.
						int frame_last_id = m_current_command.m_frame_id & 0xFFFF;

						//
						switch (SupportLibrary.Enum.cEnum.GetEnum<MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand>(frame_state, MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.UNKNOWN))
						{
						//
						// Acknowledge...
						//
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.RESET:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.FLUSH:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RATE_S:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RATE_M:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RATE_F:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_AUTO_RANGE:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_FIXED_RANGE:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RANGE:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_VDC:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_VAC:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_ADC:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_AAC:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_FREQUENCY:
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_IMPEDANCE:
							// Configure, reset and flush accept ACKNOWLEDGE or NOT_ACKNOWLEDGE.
							// Whether the result counts as OK or as an error comes from
							// GetAnswerResult. The frame id is set even when the frame does not
							// match.
							retval = (frame.m_command == MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.ACKNOWLEDGE) ||
									(frame.m_command == MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.NOT_ACKNOWLEDGE);

							// adapt to last frame id ever got send
							frame_id = frame_last_id;
							break;


						//
						// Measure...
						//
						case MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.MEASURE:
							// A measurement may be answered by ACK_MEASURE or a plain ACKNOWLEDGE.
							// The id is set only on a match, so other frames report -1.
							if ((frame.m_command == MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.ACK_MEASURE) ||
									(frame.m_command == MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.ACKNOWLEDGE))
							{
								retval = true;

								// adapt to last frame id ever got send
								frame_id = frame_last_id;
							}
							break;
						}
					}
				}

				return retval;
			}//end

			return false;
		}

		private eMeasurementResult SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand command, params object[] parameters)
		{
			// create
			MeasurementAPI.Fluke.cFlukeFrame frame = MeasurementAPI.Fluke.cFlukeFrame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, m_retries, 1);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}



		//
		// Tektronix Communication
		//
		private bool TektronixReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.Tektronix.cTektronixFrame frame = null;
				// Same flow as FlukeReceiveNotification.
				try
				{
					frame = (MeasurementAPI.Tektronix.cTektronixFrame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();
					int retries = GetUsedRetries(); // <- internal defined!
					int frame_id = -1;
					bool acknowledge_me = TektronixCheckFrameID(frame, ref frame_id);



					// timeout detection disable?
					if (result != eMeasurementAnswerResult.UNKNOWN)
					{
						//
						// Measurement device TX stuff flows, so DO the timeout detection!
						// Limits the number of freaky timeout detections due to slow
						// measurements in the instrument.
						this.UpdateTimeoutDetection();
					}


					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						if (acknowledge_me == true)
						{
							// send next frame?
							bool wait_for_more_acknowledge = false;
							SendNextData(ref wait_for_more_acknowledge);
							if (wait_for_more_acknowledge == true)
							{
								//
							}
							else
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
							}
						}

						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						if (acknowledge_me == true)
						{
							// did NOT use 'commandqueue' reject, since some cmds are prioritzed!

							// Measurement reported some error aka repeat the command, so mark it as error
							if (SendRetryData() != true)
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
							}
						}

						call_client_notification = true;
						break;

					// special commands not handled here
					case eMeasurementAnswerResult.CONNECTION_LOST:
						break;

					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}

		/// <summary>
		/// Each scope command expects its own reply type: ACKNOWLEDGE for settings and PRINT,
		/// ACK_MEASURE_VALUE for measurements, and ACK_GET_DATA for data.
		/// </summary>
		private bool TektronixCheckFrameID(MeasurementAPI.Tektronix.cTektronixFrame frame, ref int frame_id)
		{
			if (frame != null)
			{
				bool retval = false;


				// answer to the current command, since it might start to differ...
				lock (m_send_lock)
				{
					// current one (!not inside the queue!)
					if (m_current_command != null)
					{
						// Decoded as in FlukeCheckFrameID.
						int frame_state = ((m_current_command.m_frame_id >> 16) & 0xFFFF);
						int frame_last_id = m_current_command.m_frame_id & 0xFFFF;
						switch (SupportLibrary.Enum.cEnum.GetEnum<MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand>(frame_state, MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.UNKNOWN))
						{
						//
						// Acknowledge...
						//
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.CONFIGURE_HORIZONTAL:
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.CONFIGURE_VERTICAL:
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.SHOW_VERTICAL:
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.CONFIGURE_TRIGGER:
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.SET_ACQUISITION_MODE:
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.PRINT:

							// The id is reported even when the frame is not the expected reply.
							retval = (frame.m_command == MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.ACKNOWLEDGE);

							// adapt to last frame id ever got send
							frame_id = frame_last_id;
							break;


						//
						// measure return...
						//
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.MEASURE_VALUE:
							retval = (frame.m_command == MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.ACK_MEASURE_VALUE);

							// adapt to last frame id ever got send
							frame_id = frame_last_id;
							break;

						//
						// data return...
						//
						case MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.GET_DATA:
							retval = (frame.m_command == MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.ACK_GET_DATA);

							// adapt to last frame id ever got send
							frame_id = frame_last_id;
							break;
						}
					}
				}

				return retval;
			}//end

			return false;
		}

		private eMeasurementResult SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand command, params object[] parameters)
		{
			// create
			MeasurementAPI.Tektronix.cTektronixFrame frame = MeasurementAPI.Tektronix.cTektronixFrame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				bool answered = (frame.m_command != MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.PRINT); // the scope does not answer a hardcopy
				// With retries -1, PRINT bypasses the queue and the timeout entirely. Every other
				// scope command waits for exactly one matching answer.
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, answered ? m_retries : -1, answered ? 1 : 0);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}


		//
		// Extech Communication
		//
		private bool ExtechReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.Extech.cExtechFrame frame = null;
				// Same flow as FlukeReceiveNotification.
				try
				{
					frame = (MeasurementAPI.Extech.cExtechFrame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();
					int retries = GetUsedRetries(); // <- internal defined!
					int frame_id = -1;
					bool acknowledge_me = ExtechCheckFrameID(frame, ref frame_id);



					// timeout detection disable?
					if (result != eMeasurementAnswerResult.UNKNOWN)
					{
						//
						// Measurement device TX stuff flows, so DO the timeout detection!
						// Limits the number of freaky timeout detections due to slow
						// measurements in the instrument.
						this.UpdateTimeoutDetection();
					}


					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						if (acknowledge_me == true)
						{
							// send next frame?
							bool wait_for_more_acknowledge = false;
							SendNextData(ref wait_for_more_acknowledge);
							if (wait_for_more_acknowledge == true)
							{
								//
							}
							else
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
							}
						}

						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						if (acknowledge_me == true)
						{
							// Measurement reported some error aka repeat the command, so mark it as error
							if (SendRetryData() != true)
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
							}
						}

						call_client_notification = true;
						break;

					// special commands
					case eMeasurementAnswerResult.CONNECTION_LOST:
						break;

					
					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}

		/// <summary>
		/// On this device only MEASURE is ever awaited.
		/// </summary>
		private bool ExtechCheckFrameID(MeasurementAPI.Extech.cExtechFrame frame, ref int frame_id)
		{
			if (frame != null)
			{
				bool retval = false;


				// answer to the current command, since it might start to differ...
				lock (m_send_lock)
				{
					// current one (!not inside the queue!)
					if (m_current_command != null)
					{
						int frame_state = ((m_current_command.m_frame_id >> 16) & 0xFFFF);
						int frame_last_id = m_current_command.m_frame_id & 0xFFFF;
						switch (SupportLibrary.Enum.cEnum.GetEnum<MeasurementAPI.Extech.cExtechFrame.eExtechCommand>(frame_state, MeasurementAPI.Extech.cExtechFrame.eExtechCommand.UNKNOWN))
						{
						//
						// measure return...
						//
						case MeasurementAPI.Extech.cExtechFrame.eExtechCommand.MEASURE:
							if ((frame.m_command == MeasurementAPI.Extech.cExtechFrame.eExtechCommand.ACK_MEASURE) ||
									(frame.m_command == MeasurementAPI.Extech.cExtechFrame.eExtechCommand.ACKNOWLEDGE))
							{
								retval = true;

								// adapt to last frame id ever got send
								frame_id = frame_last_id;
							}
							break;
						}
					}
				}

				return retval;
			}//end

			return false;
		}

		private eMeasurementResult SendExtechFrame(MeasurementAPI.Extech.cExtechFrame.eExtechCommand command, params object[] parameters)
		{
			// create
			MeasurementAPI.Extech.cExtechFrame frame = MeasurementAPI.Extech.cExtechFrame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, m_retries, 1);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}



		//
		// Korad Communication
		//
		private bool KoradReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.Korad.cKoradFrame frame = null;
				// Same flow as FlukeReceiveNotification.
				try
				{
					frame = (MeasurementAPI.Korad.cKoradFrame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();
					int retries = GetUsedRetries(); // <- internal defined!
					int frame_id = -1;
					bool acknowledge_me = KoradCheckFrameID(frame, ref frame_id);



					// timeout detection disable?
					if (result != eMeasurementAnswerResult.UNKNOWN)
					{
						//
						// Measurement device TX stuff flows, so DO the timeout detection!
						// Limits the number of freaky timeout detections due to slow
						// measurements in the instrument.
						this.UpdateTimeoutDetection();
					}


					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						if (acknowledge_me == true)
						{
							// send next frame?
							bool wait_for_more_acknowledge = false;
							SendNextData(ref wait_for_more_acknowledge);
							if (wait_for_more_acknowledge == true)
							{
								//
							}
							else
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
							}
						}

						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						if (acknowledge_me == true)
						{
							// Measurement reported some error aka repeat the command, so mark it as error
							if (SendRetryData() != true)
							{
								// write packet'ed data
								parameters.Add(retries);
								parameters.Add(frame_id);
								parameters.Add(frame);
								if (m_answer_receive_event != null)
								{
									m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
								}
							}
						}
						else
						{
							// Special internal response
							parameters.Add((-1)); // no command
							parameters.Add(frame_id);
							parameters.Add(frame);
							if (m_answer_receive_event != null)
							{
								m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
							}
						}

						call_client_notification = true;
						break;

					// special commands
					case eMeasurementAnswerResult.CONNECTION_LOST:
						break;

					
					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}

		/// <summary>
		/// All four reads share ACK_READ_VALUE, so a reply is matched to whichever read is current,
		/// in send order.
		/// </summary>
		private bool KoradCheckFrameID(MeasurementAPI.Korad.cKoradFrame frame, ref int frame_id)
		{
			if (frame != null)
			{
				bool retval = false;


				// answer to the current command, since it might start to differ...
				lock (m_send_lock)
				{
					// current one (!not inside the queue!)
					if (m_current_command != null)
					{
						int frame_state = ((m_current_command.m_frame_id >> 16) & 0xFFFF);
						int frame_last_id = m_current_command.m_frame_id & 0xFFFF;
						switch (SupportLibrary.Enum.cEnum.GetEnum<MeasurementAPI.Korad.cKoradFrame.eKoradCommand>(frame_state, MeasurementAPI.Korad.cKoradFrame.eKoradCommand.UNKNOWN))
						{
						//
						// read return...
						//
						case MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_CONFIGURED_VOLTAGE:
						case MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_CONFIGURED_CURRENT:
						case MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_ACTUAL_VOLTAGE:
						case MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_ACTUAL_CURRENT:
							// The id is reported even when the frame is not a read reply.
							retval = (frame.m_command == MeasurementAPI.Korad.cKoradFrame.eKoradCommand.ACK_READ_VALUE);

							// adapt to last frame id ever got send
							frame_id = frame_last_id;
							break;
						}
					}
				}

				return retval;
			}//end

			return false;
		}

		private eMeasurementResult SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand command, params object[] parameters)
		{
			// create
			MeasurementAPI.Korad.cKoradFrame frame = MeasurementAPI.Korad.cKoradFrame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				bool read_command = (frame.m_command >= MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_CONFIGURED_VOLTAGE); // set commands get no answer
				// Set commands get retries -1 and no expected acknowledge, so SendDataWithRetry
				// writes them at once without queue or timeout. Reads take the configured retries
				// and one acknowledge.
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, read_command ? m_retries : -1, read_command ? 1 : 0);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}


		//
		// RS232 Communication
		//
		private bool RS232ReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.RS232.cRS232Frame frame = null;
				// No id matching here. Commands for this device are never awaited, so every answer
				// goes out with -1 for retries and frame id, and the queue is not touched.
				try
				{
					frame = (MeasurementAPI.RS232.cRS232Frame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();

					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						// write packet'ed data
						parameters.Add((-1));
						parameters.Add((-1));
						parameters.Add(frame);
						if (m_answer_receive_event != null)
						{
							m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
						}


						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						// write packet'ed data
						parameters.Add((-1));
						parameters.Add((-1));
						parameters.Add(frame);
						if (m_answer_receive_event != null)
						{
							m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
						}

						call_client_notification = true;
						break;


					// special commands
					case eMeasurementAnswerResult.CONNECTION_LOST:
						break;


					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}


		private eMeasurementResult SendRS232Frame(MeasurementAPI.RS232.cRS232Frame.eRS232Command command, params object[] parameters)
		{
			// create
			MeasurementAPI.RS232.cRS232Frame frame = MeasurementAPI.RS232.cRS232Frame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, -1, 0);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}


		//
		// BGLIB Communication
		//
		private bool BGLIBReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.BGLIB.cBGLIBFrame frame = null;
				// Same as the RS232 handler: answers are passed on unmatched with -1 and -1.
				try
				{
					frame = (MeasurementAPI.BGLIB.cBGLIBFrame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();

					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						// write packet'ed data
						parameters.Add((-1));
						parameters.Add((-1));
						parameters.Add(frame);
						if (m_answer_receive_event != null)
						{
							m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
						}


						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						// write packet'ed data
						parameters.Add((-1));
						parameters.Add((-1));
						parameters.Add(frame);
						if (m_answer_receive_event != null)
						{
							m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
						}

						call_client_notification = true;
						break;


					// special commands
					case eMeasurementAnswerResult.CONNECTION_LOST:
						break;


					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}

		private eMeasurementResult SendBGLIBFrame(MeasurementAPI.BGLIB.cBGLIBFrame.eBGLIBCommand command, params object[] parameters)
		{
			// create
			MeasurementAPI.BGLIB.cBGLIBFrame frame = MeasurementAPI.BGLIB.cBGLIBFrame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, -1, 0);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}


		//
		// TMCL Communication
		//
		private bool TMCLReceiveNotification(object _frame)
		{
			// sync
			lock (m_receive_lock)
			{
				//
				// Cast frame object
				//
				MeasurementAPI.TMCL.cTMCLFrame frame = null;
				// Same as the RS232 handler: answers are passed on unmatched with -1 and -1.
				try
				{
					frame = (MeasurementAPI.TMCL.cTMCLFrame)_frame;
				}
				catch
				{
					// Wrong class
					frame = null;
				}

				//
				if ((frame != null) && (m_is_initialized != false))
				{
					// create param list with packet'ed data
					bool call_client_notification = false;
					List<Object> parameters = new List<object>();


					// prepare
					eMeasurementAnswerResult result = frame.GetAnswerResult();

					//
					// Client handle
					//
					switch (result)
					{
					// OK result
					case eMeasurementAnswerResult.OK:
						// write packet'ed data
						parameters.Add((-1));
						parameters.Add((-1));
						parameters.Add(frame);
						if (m_answer_receive_event != null)
						{
							m_answer_receive_event(eMeasurementAnswerResult.OK, parameters);
						}


						// handled
						call_client_notification = true;
						break;

					// Some error
					case eMeasurementAnswerResult.EXECUTION_ERROR:
						// write packet'ed data
						parameters.Add((-1));
						parameters.Add((-1));
						parameters.Add(frame);
						if (m_answer_receive_event != null)
						{
							m_answer_receive_event(eMeasurementAnswerResult.EXECUTION_ERROR, parameters);
						}

						call_client_notification = true;
						break;


					// special commands
					case eMeasurementAnswerResult.CONNECTION_LOST:
						break;


					// lost stuff
					default: // TIMEOUT
						call_client_notification = false;
						break;
					}

					if (call_client_notification == true)
					{
						// no error
						return true;
					}
				}
			} // lock

			// Break block inner
			return false;
		}


		private eMeasurementResult SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand command, params object[] parameters)
		{
			// create
			MeasurementAPI.TMCL.cTMCLFrame frame = MeasurementAPI.TMCL.cTMCLFrame.CreateCommand(command, parameters);
			if (frame != null)
			{
				// convert to packet
				List<byte> data = new List<byte>();
				frame.ToBytes(data);

				// add
				cAPICommand command_data = new cAPICommand(data, (int)frame.m_command << 16 | m_frame_id, -1, 0);
				bool send_ok = SendDataWithRetry(command_data);
				if (send_ok == true)
				{
					return eMeasurementResult.OK;
				}
				else
				{
					return eMeasurementResult.EXECUTION_ERROR;
				}
			}

			return eMeasurementResult.UNKNOWN;
		}




		//
		// Command wrapper
		//
		public eMeasurementResult ConfigureRate(eMultimeterRate rate, int channel)
		{
			// Every wrapper returns UNKNOWN when the connected type lacks the command. It returns
			// OK when the command was sent, queued or collected in a block, and EXECUTION_ERROR
			// when the write failed. The device's answer comes later through the answer event.
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.FLUKE_8808A:
			case eHardwareDeviceType.FLUKE_8846A:
				if (rate == eMultimeterRate.FAST)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RATE_F, channel);
				}
				else if (rate == eMultimeterRate.MEDIUM)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RATE_M, channel);
				}
				else
				{
					// Any rate other than FAST or MEDIUM selects CONFIGURE_RATE_S.
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RATE_S, channel);
				}
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ConfigureRange(eMultimeterRange range, int channel, int? optional_range_value)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.FLUKE_8808A:
			case eHardwareDeviceType.FLUKE_8846A:
				if (range == eMultimeterRange.AUTO)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_AUTO_RANGE, channel);
				}
				else if (optional_range_value == null)
				{
					// A fixed range without a value sends CONFIGURE_FIXED_RANGE. With a value,
					// CONFIGURE_RANGE carries it.
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_FIXED_RANGE, channel);
				}
				else
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_RANGE, channel, optional_range_value.Value);
				}
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ConfigureMeasureMode(eMultimeterMode input_mode, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.FLUKE_8808A:
			case eHardwareDeviceType.FLUKE_8846A:
				if (input_mode == eMultimeterMode.VDC)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_VDC, channel);
				}
				else if (input_mode == eMultimeterMode.VAC)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_VAC, channel);
				}
				else if (input_mode == eMultimeterMode.ADC)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_ADC, channel);
				}
				else if (input_mode == eMultimeterMode.AAC)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_AAC, channel);
				}
				else if (input_mode == eMultimeterMode.FREQUENCY)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_FREQUENCY, channel);
				}
				else if (input_mode == eMultimeterMode.IMPEDANCE)
				{
					return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.CONFIGURE_IMPEDANCE, channel);
				}
				// Other modes send nothing and return UNKNOWN.
				break;
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult MeasureValue(int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.FLUKE_8808A:
			case eHardwareDeviceType.FLUKE_8846A:
				return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.MEASURE, channel);

			case eHardwareDeviceType.EXTECH_SDL400:
				return this.SendExtechFrame(MeasurementAPI.Extech.cExtechFrame.eExtechCommand.MEASURE, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}


		//
		// misc
		//
		public eMeasurementResult ConfigureScopeHorizontal(double time_in_sec_per_div, double time_in_sec_offset)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.CONFIGURE_HORIZONTAL, time_in_sec_per_div, time_in_sec_offset);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ConfigureScopeVertical(double volt_in_v_per_div, double volt_in_v_offset, eScopeVerticalCoupling coupling, bool? inverted, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				// A null inverted is sent as false.
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.CONFIGURE_VERTICAL, volt_in_v_per_div, volt_in_v_offset, coupling, inverted ?? false, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ShowScopeVertical(bool enabled, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.SHOW_VERTICAL, enabled, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ConfigureScopeTrigger(eScopeTriggerMode mode, eScopeTriggerType type, eScopeTriggerCoupling coupling, double trigger_level_in_v, int source_channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.CONFIGURE_TRIGGER, mode, type, coupling, trigger_level_in_v, source_channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult SetAcquisitionMode(eAcquisitionMode mode)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.SET_ACQUISITION_MODE, mode);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult MeasureValue(eScopeMeasureType type, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.MEASURE_VALUE, type, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult GetData(int source_channel, int byte_width)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.GET_DATA, source_channel, byte_width);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult Print()
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TEKTRONIX_TDS2014:
				return this.SendTektronixFrame(MeasurementAPI.Tektronix.cTektronixFrame.eTektronixCommand.PRINT);
			}

			return eMeasurementResult.UNKNOWN;
		}


		//
		// KORAD
		//
		public eMeasurementResult ConfigureVoltage(double voltage, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.CONFIGURE_VOLTAGE, voltage, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ConfigureCurrent(double current, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.CONFIGURE_CURRENT, current, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult SetOutput(bool enable, int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.SET_OUTPUT, enable, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ReadConfiguredVoltage(int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_CONFIGURED_VOLTAGE, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ReadConfiguredCurrent(int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_CONFIGURED_CURRENT, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ReadActualVoltage(int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_ACTUAL_VOLTAGE, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ReadActualCurrent(int channel)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.KORAD_KA3005P:
				return this.SendKoradFrame(MeasurementAPI.Korad.cKoradFrame.eKoradCommand.READ_ACTUAL_CURRENT, channel);
			}

			return eMeasurementResult.UNKNOWN;
		}

		//
		// RS232
		//
		public eMeasurementResult SendRS232Data(params byte[] rs232_data)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.RS232:
				// Null or empty data gives EXECUTION_ERROR only on an RS232 link. Other links get
				// UNKNOWN first.
				if ((rs232_data != null) && (rs232_data.Length > 0))
				{
					// convert to list
					List<byte> list = new List<byte>();
					list.AddRange(rs232_data);

					// add command
					return this.SendRS232Data(list);
				}


				// nothing to send
				return eMeasurementResult.EXECUTION_ERROR;

			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult SendRS232Data(List<byte> rs232_data)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.RS232:
				return this.SendRS232Frame(MeasurementAPI.RS232.cRS232Frame.eRS232Command.DATA, rs232_data);
			}

			return eMeasurementResult.UNKNOWN;
		}

		//
		// BGLIB
		//
		public eMeasurementResult StartScan(byte mode)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.BGLIB:
				return this.SendBGLIBFrame(MeasurementAPI.BGLIB.cBGLIBFrame.eBGLIBCommand.BLE_DISCOVER_START_SCAN, (int)mode);

			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult StopScan()
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.BGLIB:
				return this.SendBGLIBFrame(MeasurementAPI.BGLIB.cBGLIBFrame.eBGLIBCommand.BLE_DISCOVER_STOP_SCAN);

			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult SetScanTimings(byte mode, double interval_in_ms, double window_in_ms)
		{
			// Milliseconds become steps of 0.625 ms (ms × 1.6). Example: a 100 ms interval gives
			// 160 and a 50 ms window gives 80. Math.Round rounds midpoints to even.
			interval_in_ms = System.Math.Round(interval_in_ms * 1.6, 0);
			window_in_ms = System.Math.Round(window_in_ms * 1.6, 0);

			// test
			if (interval_in_ms < 16)
			{
				// Both values are clamped to 16..16384 steps, which is 10 ms to 10240 ms. Example:
				// 5 ms gives 8, raised to 16; 20000 ms gives 32000, lowered to 16384.
				interval_in_ms = 16;
			}
			if (window_in_ms < 16)
			{
				window_in_ms = 16;
			}
			if (interval_in_ms > 16384)
			{
				interval_in_ms = 16384;
			}
			if (window_in_ms > 16384)
			{
				window_in_ms = 16384;
			}
			if (window_in_ms >= interval_in_ms)
			{
				// The window never exceeds the interval. Example: an interval of 50 ms (80) with a
				// window of 100 ms (160) sends 80 for both.
				window_in_ms = interval_in_ms;
			}

			// After clamping, finite input cannot overflow here. A NaN passes every comparison
			// unchanged and makes Convert.ToUInt16 throw OverflowException.
			ushort interval = System.Convert.ToUInt16(interval_in_ms);
			ushort window = System.Convert.ToUInt16(window_in_ms);

			//
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.BGLIB:
				// The conversion runs for every device, but the values are sent only on a BGLIB
				// link. Any other link returns UNKNOWN.
				return this.SendBGLIBFrame(MeasurementAPI.BGLIB.cBGLIBFrame.eBGLIBCommand.BLE_DISCOVER_SET_SCAN_TIMINGS, (int)mode, (int)interval, (int)window);
			}

			return eMeasurementResult.UNKNOWN;
		}

		//
		// TMCL
		//
		public eMeasurementResult StopMovement()
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TMCL:
				return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.STOP_MOVEMENT, (byte)0x01);
			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult MoveToPositionAbsolute(int position)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TMCL:
				return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.MOVE_TO_POSITION, (byte)0x01, (byte)0x00, (byte)0x00, position);
			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult MoveToPositionRelative(int position)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TMCL:
				return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.MOVE_TO_POSITION, (byte)0x01, (byte)0x01, (byte)0x00, position);
			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult Rotate(bool left_direction, int velocity)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TMCL:
				if (left_direction == true)
				{
					return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.ROTATE_LEFT, (byte)0x01, velocity);
				}
				else
				{
					return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.ROTATE_RIGHT, (byte)0x01, velocity);
				}
			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult ConfigureMaxPositioningSpeed(int velocity)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TMCL:
				return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.SET_AXIS_PARAMETER, (byte)0x01, (byte)0x04, velocity);
			}

			return eMeasurementResult.UNKNOWN;
		}
		public eMeasurementResult ConfigureMaxAcceleration(int acceleration)
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.TMCL:
				return this.SendTMCLFrame(MeasurementAPI.TMCL.cTMCLFrame.eTMCLCommand.SET_AXIS_PARAMETER, (byte)0x01, (byte)0x05, acceleration);
			}

			return eMeasurementResult.UNKNOWN;
		}




		//
		// Common
		//
		public eMeasurementResult FlushCommunicationPipe()
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.FLUKE_8808A:
			case eHardwareDeviceType.FLUKE_8846A:
				return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.FLUSH, -1);
			}

			return eMeasurementResult.UNKNOWN;
		}

		public eMeasurementResult ResetDevice()
		{
			switch (m_connected_communication_type)
			{
			case eHardwareDeviceType.FLUKE_8808A:
			case eHardwareDeviceType.FLUKE_8846A:
				return this.SendFlukeFrame(MeasurementAPI.Fluke.cFlukeFrame.eFlukeCommand.RESET, -1);
			}

			return eMeasurementResult.UNKNOWN;
		}


		//! Private internal classes
		private class cAPICommand
		{
			//
			public List<byte> m_data;
			/// <summary>
			/// Upper 16 bits hold the frame command, lower 16 bits the m_frame_id at send time.
			/// </summary>
			public int m_frame_id;
			public int m_retries;
			/// <summary>
			/// Below 0 means the command is written without queue or timeout. The count drops on
			/// each retry attempt and may go below 0 after the last one.
			/// </summary>
			public int m_retries_left;

			// SPECIEAL for multi response, so its no 1:1 mapping anymore
			public int m_acknowledges;
			/// <summary>
			/// Counts down per matching answer. The next command goes out once it is no longer
			/// above 0.
			/// </summary>
			public int m_acknowledges_left;


			// special with N responses
			public cAPICommand(List<byte> data, int frame_id, int retries, int num_expected_acknowledges)
			{
				m_data = data;
				m_frame_id = frame_id;

				m_retries = retries;
				m_retries_left = retries;

				m_acknowledges = num_expected_acknowledges;
				m_acknowledges_left = num_expected_acknowledges;
			}
		}
	}
}
