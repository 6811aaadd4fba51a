/*
 * Drives a serial connection to a Probit device. Public command methods build frames, and
 * SendDataWithRetry puts one command on the wire at a time while queueing the rest.
 * ReceiveNotification, called by the communication module, matches answers by frame id, advances
 * or retries the queue, and raises the update, answer and special events. A background timeout
 * thread polls two watches: a transmit timeout that triggers resends or a TIMEOUT answer, and a
 * stream watch that reports STREAM_LOST when no recognised frame arrives. Init must run before
 * anything else, and Uninit or a transport exception tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using SupportLibrary.Time;
using SupportLibrary.List;
using ProbitConstants.Probit.Defines;
using GalvoDex.COMPort;
using GalvoDex.Communication;
using System.IO;
using GalvoDex.StreamTransceiver;
using Defines = GalvoDex.Global.Defines;

namespace GalvoDex
{
	/// <summary>
	/// Received-frame handling and the transmit-timeout path both run under m_receive_lock, so an
	/// answer and a timeout for the same command cannot interleave. Queue state is changed under
	/// m_send_lock.
	/// </summary>
	public class cProbitAPI
	{
        #region Constants
	    /// <summary>
	    /// All durations are milliseconds. The stream watch fires after DEFAULT_STREAM_TIMEOUT and
	    /// then DEFAULT_STREAM_TIMEOUT_TRYOUTS extra polls spaced
	    /// DEFAULT_STREAM_TIMEOUT_TRYOUTS_WAIT apart, so about 2500 + 2 × 500 = 3500 ms without a
	    /// recognised frame. DEFAULT_STREAM_TIMEOUT_WAIT is the normal poll period.
	    /// </summary>
	    private const int DEFAULT_STREAM_TIMEOUT = 2500;
        private const int DEFAULT_STREAM_TIMEOUT_WAIT = 100;
        private const int DEFAULT_STREAM_TIMEOUT_TRYOUTS = 2;
        private const int DEFAULT_STREAM_TIMEOUT_TRYOUTS_WAIT = 500;

        /// <summary>
        /// A tracked command counts as unanswered once more than this many milliseconds pass after
        /// its last send. The check happens on the timeout thread's poll, so it can come up to one
        /// poll period later. The retry wait is the pause before SendRetryData tries again after a
        /// failed port write.
        /// </summary>
        public const int DEFAULT_TRANSMIT_TIMEOUT = 1000;
        private const int DEFAULT_TRANSMIT_RETRY_WAIT = 250;
		#endregion

        #region Events
        /// <summary>
        /// Subscribers get a result code and a List&lt;object&gt; of three items. The first is a
        /// count: retries used, or -1 for updates and mismatched answers, the lost-packet
        /// difference for PACKET_LOST, configured retries or 0 for commands ended by timeout or
        /// connection loss, otherwise 0. The second is the frame id as int (0 where none applies)
        /// and the third is the frame or null. TIMEOUT answers append checksum and sync error
        /// counters.
        /// </summary>
        private event Defines.dProbitReceive m_update_receive_event;
        private event Defines.dProbitReceive m_answer_receive_event;
        private event Defines.dProbitReceive m_special_receive_event;
        #endregion

        #region Variables
        /// <summary>
        /// Becomes true in Init only if the COM port layer initialises, and is cleared by Uninit
        /// and by ExceptionThread. While false, most public calls return false and incoming frames
        /// are dropped.
        /// </summary>
        private bool m_is_initialized;
        /// <summary>
        /// Serialises Uninit with ExceptionThread so an instance is torn down only once.
        /// </summary>
        private object m_uninit_lock;

		private cCOMPort m_comport;

		private Defines.ePhysicalLayerType m_selected_layer;
		private Defines.eHardwareDeviceType m_connected_hw_type;
        private cProbitCommunication m_connected_communication_module;
        /// <summary>
        /// When true, ReceiveNotification drops every frame. It is only changed by a successful
        /// connect.
        /// </summary>
        private bool m_ignore_probit_receive;

        /// <summary>
        /// Frame id stamped on every command built from now on; answers are matched against the
        /// current command's id.
        /// </summary>
        private ushort m_frame_id;
		/// <summary>
		/// Resend count given to each new command. A negative value makes SendDataWithRetry write
		/// commands directly, outside the queue and without timeout tracking.
		/// </summary>
		private int m_retries;
		/// <summary>
		/// While m_block_active is set, command bytes are appended to m_block_command and counted
		/// in m_num_block_elements instead of being sent.
		/// </summary>
		private bool m_block_active;
		private List<byte> m_block_command = new List<byte>();
		private int m_num_block_elements;

		/// <summary>
		/// Loop flag of the timeout thread. It is volatile because Uninit and ExceptionThread clear
		/// it from other threads.
		/// </summary>
		private volatile bool m_timeout_thread_active;
        private object m_timeout_thread_lock;
        private object m_timeout_lock;
        private long m_timeout_timestamp;
        /// <summary>
        /// 0 means no tracked send is pending. 1 means a tracked send happened at
        /// m_timeout_timestamp and TimeoutNotification must check it. Any other value is reset to 0
        /// by the thread.
        /// </summary>
        private int m_timeout_thread_state;
        private object m_stream_timeout_thread_lock;
        private long m_stream_timeout_timestamp;
        /// <summary>
        /// -1 means the stream watch is off and 0 means it is on. m_stream_timeout_reset asks the
        /// thread to restart the watch from the current time on its next poll.
        /// </summary>
        private int m_stream_timeout_thread_state;
        private bool m_stream_timeout_reset;
        private Thread m_timeout_thread;

        /// <summary>
        /// m_current_command is the one command on the wire awaiting answers.
        /// m_num_current_commands counts it plus every queued command, e.g. one in flight and two
        /// waiting give 3.
        /// </summary>
        private Queue<cAPICommand> m_command_queue;
        private cAPICommand m_current_command;
        private object m_send_lock;
        private int m_num_current_commands;

        /// <summary>
        /// Started once per connection loss by ExceptionUninit; Init joins it before rebuilding
        /// state.
        /// </summary>
        private Thread m_exception_thread;

        private object m_receive_lock;
        private object m_packet_index_lock;
        /// <summary>
        /// Packet index of the last received frame, or -1 when the next frame is not to be checked
        /// for loss.
        /// </summary>
        private int m_last_packet_index;
        /// <summary>
        /// Suppresses STREAM_LOST events without stopping the watch itself.
        /// </summary>
        private volatile bool m_stream_lost_mute;
        #endregion

        #region Initialization
        public cProbitAPI()
		{
			// The constructor only allocates locks and defaults. Nothing works until Init opens
			// the COM port layer and starts the timeout thread.
			m_comport = new cCOMPort(cProbitConnectionInfo.DEFAULT_PROBIT_BAUDRATE);
			m_selected_layer = Defines.ePhysicalLayerType.UNKNOWN;

            m_update_receive_event = null;
            m_answer_receive_event = null;
            m_special_receive_event = null;

            m_exception_thread = null;

            m_connected_hw_type = Defines.eHardwareDeviceType.PROBIT_UNKNOWN;
            m_connected_communication_module = null;

            m_packet_index_lock = new object();
            m_last_packet_index = -1;

            m_command_queue = new Queue<cAPICommand>();
            m_current_command = null;
            m_send_lock = new object();
            m_num_current_commands = 0;

            m_timeout_thread_active = false;
            m_timeout_thread_lock = new object();

            m_receive_lock = new object();

            m_timeout_lock = new object();
            m_timeout_timestamp = 0;
            m_timeout_thread_state = 0;

            m_stream_timeout_thread_lock = new object();
            m_stream_timeout_timestamp = 0;
            m_stream_timeout_thread_state = -1;
            m_stream_lost_mute = false;

            m_timeout_thread = null;

            m_uninit_lock = new object();
            m_is_initialized = false;
		}

        /// <summary>
        /// Waits first for any running ExceptionThread, so its teardown finishes before state is
        /// rebuilt. On an already initialised instance it changes nothing and returns true.
        /// </summary>
        public bool Init()
        {
            if(m_exception_thread != null)
            {
                try
                {
                    m_exception_thread.Join();
                }
                catch { }
            }

            if(m_is_initialized == false)
            {
                if(m_exception_thread != null)
                {
                    try
                    {
                        m_exception_thread.Join();
                    }
                    catch
                    {
                        return false;
                    }
                }
                m_exception_thread = null;

                m_connected_hw_type = Defines.eHardwareDeviceType.PROBIT_UNKNOWN;
                m_connected_communication_module = null;
                m_is_initialized = true;
                // Success depends on the COM port layer. FlushQueues below only clears anything
                // while this stays true.
                m_is_initialized &= m_comport.Init();

                // clear the queues
                FlushQueues();

                // clear the receive events
                m_update_receive_event = null;
                m_answer_receive_event = null;
                m_special_receive_event = null;

                // create the timeout thread
                m_timeout_thread_active = m_is_initialized; // a failed init leaves no thread that Uninit would not stop
                m_timeout_thread_state = 0;
                m_stream_timeout_thread_state = -1;

                m_stream_lost_mute = false;

                // A background thread cannot keep the process alive. Its culture is fixed to
                // invariant.
                m_timeout_thread = new Thread(this.TimeoutThread);
                m_timeout_thread.IsBackground = true;
                m_timeout_thread.Priority = ThreadPriority.Normal;
                m_timeout_thread.CurrentCulture = CultureInfo.InvariantCulture;
                m_timeout_thread.Start();

                // set default frame id and retries
                m_frame_id = 0;
                m_retries = 0;
            }

            // Returns the state after the call, so a repeated Init on a working instance also
            // reports true.
            return m_is_initialized;
        }

        /// <summary>
        /// Returns true only when it actually tore down an initialised instance. It returns false
        /// if the instance was already down or if joining the timeout thread threw. The lock keeps
        /// it from overlapping ExceptionThread.
        /// </summary>
        public bool Uninit()
        {
            lock(m_uninit_lock)
            {
                if(m_is_initialized == true)
                {
                    // ensure all receive methods are stopped and all commands are clear before disconnecting
                    DisconnectFromProbit();

                    // terminate the timeout thread
                    m_timeout_thread_active = false;
                    if(m_timeout_thread != null)
                    {
                        try
                        {
                            // Waits until the loop sees the cleared flag, which can take up to one
                            // sleep of 100 or 500 ms.
                            m_timeout_thread.Join();
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    m_timeout_thread = null;

                    m_is_initialized = false;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Update handlers receive UPDATE frames. Init drops all handlers, so register after Init;
        /// a null handler or a call before Init returns false.
        /// </summary>
        public bool AddUpdateReceiveEvent(Defines.dProbitReceive update_receive)
        {
            if(update_receive != null && m_is_initialized == true)
            {
                m_update_receive_event += update_receive;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Answer handlers receive OK, EXECUTION_ERROR and TIMEOUT results for sent commands.
        /// </summary>
        public bool AddAnswerReceiveEvent(Defines.dProbitReceive answer_receive)
        {
            if(answer_receive != null && m_is_initialized == true)
            {
                m_answer_receive_event += answer_receive;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Special handlers receive BOOT_COMPLETE, DEBUG_DATA, PACKET_LOST, STREAM_LOST and
        /// CONNECTION_LOST.
        /// </summary>
        public bool AddSpecialReceiveEvent(Defines.dProbitReceive special_receive)
        {
            if(special_receive != null && m_is_initialized == true)
            {
                m_special_receive_event += special_receive;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empties the caller's list and refills it from the COM port layer. It returns false
        /// before Init or for a null list.
        /// </summary>
        public bool GetProbitList(List<cProbitConnectionInfo> probit_list)
        {
            if(probit_list != null && m_is_initialized == true)
            {
                probit_list.Clear();

                bool result = true;

                // add all supported connections to the list
                result &= m_comport.GetConnectionList(probit_list);

                probit_list.TrimExcess();
                return result;
            }

            return false;
        }

        /// <summary>
        /// Works like the other overload, but passes the filter flag to the COM port enumeration.
        /// </summary>
        public bool GetProbitList(List<cProbitConnectionInfo> probit_list, bool filter)
        {
            if(probit_list != null && m_is_initialized == true)
            {
                probit_list.Clear();

                bool result = true;

                // add all supported connections to the list
                result &= m_comport.GetConnectionList(probit_list, filter);

                probit_list.TrimExcess();
                return result;
            }

            return false;
        }
        #endregion

        #region ConnectionCommands
        /// <summary>
        /// Normal connection: device-type baudrate, no parity or handshake override, no direct
        /// callback, and received frames are processed.
        /// </summary>
        public bool ConnectToProbit(cProbitConnectionInfo connection, String pin)
        {
            return ConnectToProbitDirectMode(connection, pin, null, null, null, null, false);
		}

        /// <summary>
        /// Drops any existing connection first, so a second call is a reconnect. Only the COMPORT
        /// layer opens a stream; any other layer type passes a null stream to InitTransceiver, and
        /// that call's result alone decides success.
        /// </summary>
        public bool ConnectToProbitDirectMode(cProbitConnectionInfo connection, String pin, int? overwrite_baudrate, Parity? overwrite_parity, Handshake? overwrite_handshake, Defines.dProbitDirectReceive api_direct_receive_callback, bool ignore_probit_receive)
        {
            if(connection != null && m_is_initialized == true)
            {
                DisconnectFromProbit();

                m_selected_layer = connection.m_physical_layer_type;

                // connect to a Probit system using the physical layer object
                Stream layer = null;
                switch(m_selected_layer)
                {
                    case Defines.ePhysicalLayerType.COMPORT:
                    {
                        // Without an override, the baudrate follows the device type. E.g. a
                        // QUAVARIA device gets DEFAULT_QUAVARIA_BAUDRATE and an unlisted type gets
                        // the Probit default.
                        if(overwrite_baudrate == null)
                        {
                            // set the fast baudrate of the com port ONLY for a Probit > Lab device
                            if(connection.m_device_type == Defines.eHardwareDeviceType.QUAVARIA)
                                m_comport.SetBaudrate(cProbitConnectionInfo.DEFAULT_QUAVARIA_BAUDRATE);
                            else if(connection.m_device_type == Defines.eHardwareDeviceType.CALVILOR)
                                m_comport.SetBaudrate(cProbitConnectionInfo.DEFAULT_CALVILOR_BAUDRATE);
                            else if(connection.m_device_type == Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC)
                                m_comport.SetBaudrate(cProbitConnectionInfo.DEFAULT_PROBIT_DIAGNOSTIC_BAUDRATE);
                            else if(connection.m_device_type == Defines.eHardwareDeviceType.PROBIT_SNIFFER)
                                m_comport.SetBaudrate(cProbitConnectionInfo.DEFAULT_PROBIT_SNIFFER_BAUDRATE);
                            else if(connection.m_device_type == Defines.eHardwareDeviceType.PROBIT_LAB2)
                                m_comport.SetBaudrate(cProbitConnectionInfo.DEFAULT_PROBIT_LAB2_BAUDRATE);
                            else
                                m_comport.SetBaudrate(cProbitConnectionInfo.DEFAULT_PROBIT_BAUDRATE);
                        }
                        else
                        {
                            m_comport.SetBaudrate(overwrite_baudrate.Value);
                        }

                        // Null overrides are handed to the COM port layer as they are.
                        m_comport.SetParity(overwrite_parity);
                        m_comport.SetHandshake(overwrite_handshake);

                        layer = m_comport.ConnectTo(connection.m_host_id, pin);
                        break;
                    }
                    default:
                    {
                        layer = null;
                        break;
                    }
                }

                // create the communication module
                m_connected_communication_module = new cProbitCommunication();
                // ReceiveNotification and ExceptionUninit are given to the transceiver as
                // callbacks, so they run on whatever thread it uses, not the caller's.
                bool result = m_connected_communication_module.InitTransceiver(layer, this.ReceiveNotification, this.ExceptionUninit, api_direct_receive_callback);

                // save if the communication was successful
                if(result == true)
                    m_connected_hw_type = connection.m_device_type;
                else
                    m_connected_communication_module = null;

                // save if the probit_receive object should be executed
                if(result == true) m_ignore_probit_receive = ignore_probit_receive;

                // reset the last packet index
                m_last_packet_index = -1;

                // start the stream timeout if the connection was successful
                if(result == true)
                {
                    // On success the thread restarts the watch with a fresh timestamp on its next
                    // poll; on failure the watch is switched off.
                    m_stream_timeout_reset = true;
                    m_stream_timeout_thread_state = 0;
                }
                else
                {
                    m_stream_timeout_thread_state = -1;
                }

                // clear the communication counter
                if(m_connected_communication_module != null)
                    m_connected_communication_module.ClearCommunicationCounter();

                // clear all commands of the sender
                FlushQueues();

                // Returns the transceiver result. Commands queued before the call have already
                // been discarded without any answer event.
                return result;
            }

            return false;
		}

        /// <summary>
        /// Always returns true. It marks the device unknown so SendData refuses further writes,
        /// switches off the stream watch, closes the port and discards queued commands without
        /// answer events.
        /// </summary>
        public bool DisconnectFromProbit()
        {
            // clear the used communication module
            m_connected_hw_type = Defines.eHardwareDeviceType.PROBIT_UNKNOWN;
            if(m_connected_communication_module != null)
                m_connected_communication_module.UninitTransceiver();

            // clear and reset everything
            m_stream_timeout_thread_state = -1;
            m_comport.Disconnect();
            FlushQueues();

            return true;
        }
        #endregion

        #region GeneralCommands
        /// <summary>
        /// Only commands built afterwards use the new id; commands already queued keep theirs.
        /// </summary>
        public void SetFrameID(ushort frame_id)
        {
            m_frame_id = frame_id;
        }

        /// <summary>
        /// Read when each command is built. E.g. 2 allows two resends after a timeout or
        /// EXECUTION_ERROR, and a negative value sends commands immediately without queueing.
        /// </summary>
        public void SetRetries(int retries)
        {
            m_retries = retries;
        }

        public void ClearCommunicationCounter()
        {
            if(m_connected_communication_module != null)
                m_connected_communication_module.ClearCommunicationCounter();
        }

        /// <summary>
        /// Drops the in-flight and queued commands under m_send_lock without telling subscribers,
        /// then empties the transceiver buffers. A transmit timeout that is still armed then finds
        /// no current command and does nothing. Returns false before Init.
        /// </summary>
        public bool FlushQueues()
        {
            if(m_is_initialized == true)
            {
                lock(m_send_lock)
                {
                    m_command_queue.Clear();
                    m_current_command = null;
                    m_num_current_commands = 0;
                }

                // clear the buffers of the communication module
                if(m_connected_communication_module != null)
                    m_connected_communication_module.FlushTransceiver();

                return true;
            }

            return false;
        }

        public void MuteStreamLostTimeout(bool mute)
        {
            m_stream_lost_mute = mute;
        }

        /// <summary>
        /// Returns PROBIT_UNKNOWN until a connect succeeds and after any disconnect; SendData
        /// refuses to write while it is unknown.
        /// </summary>
        public Defines.eHardwareDeviceType IsConnectedWith()
        {
            return m_connected_hw_type;
        }

        public int GetRetries()
        {
            return m_retries;
        }

        public void GetCommunicationCounter(ref int checksum_errors, ref int sync)
        {
            if(m_connected_communication_module != null)
                m_connected_communication_module.GetCommunicationCounter(ref checksum_errors, ref sync);
        }

        /// <summary>
        /// In-flight plus queued commands, read without the lock, so it is only a snapshot.
        /// </summary>
        public int GetNumberOfCommands()
        {
            return m_num_current_commands;
        }
        #endregion

        #region SenderMethods
        /// <summary>
        /// Raw bytes skip framing, queueing and timeout tracking. The result is true only if the
        /// communication module accepted them.
        /// </summary>
        public bool SendDataDirectMode(List<byte> data)
        {
            return SendData(data, false);
        }

        /// <summary>
        /// A null array returns false; otherwise the bytes are turned into a list first.
        /// </summary>
        public bool SendDataDirectMode(byte[] data)
        {
            if(data == null) return false;

            return SendDataDirectMode( cList<byte>.CreateList(data) );
        }

        /// <summary>
        /// Only requires Init, not an open connection.
        /// </summary>
        public bool SetRTS(bool enable)
        {
            if(m_comport != null && m_is_initialized == true)
            {
                m_comport.SetRTS(enable);
                return true;
            }

            return false;
        }

        # region Blocks
        public bool IsBlockActive()
        {
            return m_block_active;
        }

        /// <summary>
        /// Each call counts as one expected acknowledge, so the bytes passed here should form one
        /// frame. Returns false outside block mode.
        /// </summary>
        public bool AddBlock(List<byte> frame)
        {
            if(m_block_active == true)
            {
                m_num_block_elements += 1;
                m_block_command.AddRange(frame);
                return true;
            }

            // block is not active
            return false;
        }

        /// <summary>
        /// Until EndBlock or CancelBlock, every command method returns OK without sending, because
        /// SendDataWithRetry hands its bytes to AddBlock.
        /// </summary>
        public void BeginBlock()
        {
            m_block_active = true;
            m_num_block_elements = 0;
            m_block_command.Clear();
        }

        /// <summary>
        /// Discards the collected frames, so the next command goes out alone.
        /// </summary>
        public void CancelBlock()
        {
            m_block_active = false;
            m_num_block_elements = 0;
            m_block_command.Clear();
        }

        /// <summary>
        /// Only leaves block mode. The collected bytes stay pending and are put in front of the
        /// next command sent. E.g. BeginBlock, two commands, EndBlock, then a third command gives
        /// one telegram of three frames expecting 1 + 2 = 3 acknowledges.
        /// </summary>
        public void EndBlock()
        {
            m_block_active = false;
        }
		#endregion
		#endregion

		#region ReceiveNotificationMethods
		/// <summary>
		/// Runs on the timeout thread while the state is 1. Under m_receive_lock it returns early
		/// if no command is in flight or if 1000 ms have not yet passed since the last tracked
		/// send. Otherwise it disarms the timeout and asks SendRetryData to resend. If no resend
		/// happens, subscribers get TIMEOUT for the timed-out command, even when SendRetryData has
		/// already moved on to the next queued one.
		/// </summary>
		private void TimeoutNotification()
        {
            if(m_is_initialized == false) return;

            lock(m_receive_lock)
            {
                if(m_current_command == null) return;

                // check if the timeout timestamp is expired
                long timeout = 0;
                lock(m_timeout_lock)
                {
                    timeout = cTime.GetDelta(cTime.eDeltaFormat.MILLISECONDS,
                                             m_timeout_timestamp);
                }

                // check if the timeout time has expired
                if(timeout <= DEFAULT_TRANSMIT_TIMEOUT) return;

                // the timeout occured, reset the detection
                lock(m_timeout_thread_lock)
                {
                    m_timeout_thread_state = 0;
                }

                // save the command information
                ushort frame_id = m_current_command.m_frame_id;
                // Read before SendRetryData, which may replace m_current_command with the next
                // queued one. The count reported is the configured number of retries.
                int retries = m_current_command.m_retries;
                if(SendRetryData() == false)
                {
                    // Probit is not available anymore
                    int checksum_errors = 0, sync_errors = 0;
                    // Adds the module's checksum and sync error counters as the fourth and fifth
                    // items.
                    if(m_connected_communication_module != null) m_connected_communication_module.GetCommunicationCounter(ref checksum_errors, ref sync_errors);

                    List<object> values = new List<object>();
                    values.Add(retries);
                    values.Add((int)frame_id);
                    values.Add(null);
                    values.Add(checksum_errors);
                    values.Add(sync_errors);

                    if(m_answer_receive_event != null)
                        m_answer_receive_event(Defines.eProbitAnswerResult.TIMEOUT, values);
                }
            }
		}

        /// <summary>
        /// Polls until m_timeout_thread_active is cleared, checking the transmit timeout first and
        /// then the stream watch. It sleeps 100 ms between polls, or 500 ms while the stream watch
        /// is in its extra tryouts.
        /// </summary>
        private void TimeoutThread()
        {
            Thread.CurrentThread.Name = "API Timeout Thread";

            int timeout_thread_state = 0;
            // Counts the extra polls after the stream timeout first expires. It is local to this
            // thread and resets only when the watch restarts.
            int stream_timeout_steps = 0;

            while(m_timeout_thread_active == true)
            {
                // get the state of the transmit timeout
                lock(m_timeout_thread_lock)
                {
                    timeout_thread_state = m_timeout_thread_state;
                }

                // check if a timeout event occured
                switch(timeout_thread_state)
                {
                    // State 1 only means a tracked send happened; TimeoutNotification decides
                    // whether 1000 ms have passed.
                    case 1: // transmit timeout
                    {
                        // check if the timeout timestamp is expired
                        TimeoutNotification();
                        break;
                    }
                    case 0: // no timeout occured yet
                    {
                        break;
                    }
                    default:
                    {
                        // invalid state, reset the detection
                        lock(m_timeout_thread_lock)
                        {
                            m_timeout_thread_state = 0;
                        }
                        break;
                    }
                }

                // check if the stream was lost
                lock(m_stream_timeout_thread_lock)
                {
                    // The whole stream check runs under m_stream_timeout_thread_lock, so a
                    // received frame cannot request a reset halfway through it.
                    switch(m_stream_timeout_thread_state)
                    {
                        case 0: // stream detection active
                        {
                            // reset the detection for the next packet
                            if(m_stream_timeout_reset == true)
                            {
                                m_stream_timeout_reset = false;
                                m_stream_timeout_timestamp = cTime.GetNow(cTime.eDeltaFormat.MILLISECONDS);
                                stream_timeout_steps = 0;
                            }

                            // check if the stream timeout is reached
                            if(cTime.GetDelta(cTime.eDeltaFormat.MILLISECONDS, m_stream_timeout_timestamp) > DEFAULT_STREAM_TIMEOUT)
                            {
                                // multiple retries
                                if(stream_timeout_steps < DEFAULT_STREAM_TIMEOUT_TRYOUTS)
                                {
                                    stream_timeout_steps += 1;
                                    break;
                                }

                                // notify the receiver
                                List<object> values = new List<object>();
                                values.Add(0); // amount of lost packets
                                values.Add(0);
                                values.Add(null); // no frame was loaded

                                // Muting only skips the event; the watch still restarts below.
                                if(m_special_receive_event != null && m_stream_lost_mute == false)
                                    m_special_receive_event(Defines.eProbitAnswerResult.STREAM_LOST, values);

                                // reset the detection for the next packets
                                m_stream_timeout_reset = true;
                            }
                            break;
                        }
                        case -1: // stream detection disabled
                        {
                            break;
                        }
                        // Any state other than 0 or -1 switches the watch off.
                        default: // reset the state
                        {
                            m_stream_timeout_thread_state = -1;
                            m_stream_timeout_reset = true;
                            break;
                        }
                    }
                }

                // No sleep once stopping, so a Join returns sooner.
                if(m_timeout_thread_active == true)
                {
                    if(stream_timeout_steps > 0)
                        Thread.Sleep(DEFAULT_STREAM_TIMEOUT_TRYOUTS_WAIT);
                    else
                        Thread.Sleep(DEFAULT_STREAM_TIMEOUT_WAIT);
                }
            }
        }

        /// <summary>
        /// Called for every recognised received frame; the thread restarts the stream watch on its
        /// next poll.
        /// </summary>
        private void ResetTimeoutDetection()
        {
            lock(m_stream_timeout_thread_lock)
            {
                m_stream_timeout_reset = true;
            }
        }
        #endregion

        #region SendRequestMethods
        /// <summary>
        /// Every port write goes through here, and nothing is written while no device is connected.
        /// With mark_timeout set, a successful write stores the time and sets state 1. Both timeout
        /// locks are held, m_timeout_thread_lock first and then m_timeout_lock, so the thread never
        /// sees the new state with an old timestamp.
        /// </summary>
        private bool SendData(List<byte> data, bool mark_timeout)
        {
            if((data == null) || (m_is_initialized == false)) return false;

            List<byte> data_copy = cList<byte>.CopyList(data);
            bool result = false;

            // send the frame to the Probit system
            if((m_connected_hw_type != Defines.eHardwareDeviceType.PROBIT_UNKNOWN) && (m_connected_communication_module != null))
                result = m_connected_communication_module.SendData(data_copy);

            // check if the frame was sent via the port
            if(result == true)
            {
                // check if the transmit timeout should be marked for detection
                if(mark_timeout == true)
                {
                    lock(m_timeout_thread_lock)
                    {
                        lock(m_timeout_lock)
                        {
                            // get the current time and save it as the last send event
                            m_timeout_timestamp = cTime.GetNow(cTime.eDeltaFormat.MILLISECONDS);
                            // A failed write leaves the timeout state untouched.
                            m_timeout_thread_state = 1;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Entry point for framed commands. In block mode the bytes only go to AddBlock. Otherwise
        /// any pending block bytes are put in front and their count is added to both acknowledge
        /// counters. Commands with negative m_retries_left are written directly. All others become
        /// current if nothing is in flight, or else wait in m_command_queue. True means written,
        /// queued or collected.
        /// </summary>
        private bool SendDataWithRetry(cAPICommand command)
        {
            if((command != null) && (m_is_initialized == true))
            {
                // check if the block mode is on
                if(m_block_active == true)
                    return AddBlock(command.m_data);
                else
                {
                    // Pending block frames exist only after EndBlock without CancelBlock. Their
                    // acknowledges are counted against this command.
                    if(m_num_block_elements > 0)
                    {
                        List<byte> extended_command = new List<byte>();
                        extended_command.AddRange(m_block_command);
                        extended_command.AddRange(command.m_data);

                        command.m_data = extended_command;
                        command.m_acknowledges += m_num_block_elements;
                        command.m_acknowledges_left += m_num_block_elements;

                        m_num_block_elements = 0;
                        m_block_command.Clear();
                    }
                }

                // check if the command should not be send with the retry method
                if(command.m_retries_left < 0)
                    return SendData(command.m_data, false);

                // check if the last command was answered so the new command can be send
                bool transmit_command = false;
                // Choosing between sending and queueing, and counting, happen under one lock, so
                // SendNextData on the receive path sees a queue and count that agree.
                lock(m_send_lock)
                {
                    if(m_num_current_commands == 0)
                    {
                        m_current_command = command;
                        transmit_command = true;
                    }
                    else
                    {
                        m_command_queue.Enqueue(command);
                    }

                    m_num_current_commands += 1;
                }

                // check if the command should be transmitted
                if(transmit_command == true)
                {
                    // try to send the command
                    if(SendData(m_current_command.m_data, true) == true)
                        return true;

                    // the telegram could not be send, abort the connection
                    lock(m_send_lock)
                    {
                        // After a failed first write the count is lowered again, and false reaches
                        // the caller as EXECUTION_ERROR.
                        m_num_current_commands -= 1;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For callers that do not need to know whether more acknowledges are still expected.
        /// </summary>
        private bool SendNextData()
        {
            bool wait = false;
            return SendNextData(ref wait);
        }

        /// <summary>
        /// Called when the current command is answered OK or gives up. It lowers the outstanding
        /// acknowledges, and while some remain the command stays current. Otherwise the next queued
        /// command becomes current and is written with timeout tracking, or the pipeline empties.
        /// The transmit timeout is disarmed in every case. Returns true only if a next command was
        /// written.
        /// </summary>
        private bool SendNextData(ref bool wait_for_acknowledge)
        {
            if(m_is_initialized == true)
            {
                bool transmit_next_data = false;
                wait_for_acknowledge = false;

                lock(m_send_lock)
                {
                    // check if commands are left
                    if((m_current_command != null) && (m_num_current_commands > 0))
                    {
                        // decrement the number of left acknowledges
                        m_current_command.m_acknowledges_left -= 1;
                        // E.g. a triple-frame command starts at 3. The first two OKs leave 2 and
                        // 1, and only the third releases the queue.
                        wait_for_acknowledge = (m_current_command.m_acknowledges_left > 0);
                    }

                    if(wait_for_acknowledge == false)
                    {
                        // more than 1 command left
                        if(m_num_current_commands > 1)
                        {
                            // transmit the next command in the buffer
                            m_current_command = m_command_queue.Dequeue();
                            m_num_current_commands -= 1;
                            // Clamped so a negative count never reaches SendRetryData from the
                            // queue.
                            if(m_current_command.m_retries_left < 0)
                                m_current_command.m_retries_left = 0;
                            transmit_next_data = true;
                        }
                        // last command left
                        else if(m_num_current_commands == 1)
                        {
                            // clear the current command
                            m_current_command = null;
                            m_num_current_commands = 0;
                        }

                        // invalid
                        else
                        {
                            // A count of zero or less resets the pipeline to empty.
                            m_current_command = null;
                            m_num_current_commands = 0;
                        }
                    }
                }

                lock(m_timeout_thread_lock)
                {
                    m_timeout_thread_state = 0;
                }

                if(transmit_next_data == true && wait_for_acknowledge == false)
                    return SendData(m_current_command.m_data, true);

                return false;
            }

            return false;
        }

        /// <summary>
        /// Called on a timeout or EXECUTION_ERROR for the current command. Only single-acknowledge
        /// commands with retries left are resent, and the counter drops on every call. E.g. with 2
        /// retries, the first failure resends (1 left), the second resends (0 left), and the third
        /// calls SendNextData and returns false so the caller reports it. A failed port write waits
        /// 250 ms and recurses, spending another retry.
        /// </summary>
        private bool SendRetryData()
        {
            if(m_is_initialized == true)
            {
                bool retry_command = false;

                lock(m_send_lock)
                {
                    // check if a command was sent which is wrong
                    if((m_current_command != null) && (m_num_current_commands > 0))
                    {
                        // Commands with more than one acknowledge are never resent.
                        retry_command = (m_current_command.m_retries_left > 0) && (m_current_command.m_acknowledges == 1);
                        m_current_command.m_retries_left -= 1;
                    }
                    else
                    {
                        m_current_command = null;
                        m_num_current_commands = 0;
                    }
                }

                lock(m_timeout_thread_lock)
                {
                    m_timeout_thread_state = 0;
                }

                // check if the command must be send again
                if(retry_command == true)
                {
                    // try to resend the data
                    if(SendData(m_current_command.m_data, true) == false)
                    {
                        // wait before the execution is tried again
                        Thread.Sleep(DEFAULT_TRANSMIT_RETRY_WAIT);
                        return SendRetryData();
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // try to transmit the next telegram in the queue
                    SendNextData();
                    // False means no resend happened, even if SendNextData moved on to another
                    // command.
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Resends spent so far on the current command, e.g. 3 retries with 1 left give 2. A
        /// negative difference, as when m_retries is -1 but the queue clamped m_retries_left to 0,
        /// gives 0, as does having no current command.
        /// </summary>
        private int GetUsedRetries()
        {
            if(m_is_initialized == true)
            {
                lock(m_send_lock)
                {
                    if(m_current_command != null)
                    {
                        int retry = m_current_command.m_retries - m_current_command.m_retries_left;
                        if(retry >= 0) return retry;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// The transceiver calls this on a transport failure. It starts ExceptionThread as a
        /// foreground thread, so process exit waits for the teardown. While that thread reference
        /// exists, further calls start nothing.
        /// </summary>
        private bool ExceptionUninit()
        {
            if(m_is_initialized == true)
            {
                // start the exception thread
                if(m_exception_thread == null)
                {
                    m_exception_thread = new Thread(ExceptionThread);
                    m_exception_thread.IsBackground = false;
                    m_exception_thread.CurrentCulture = CultureInfo.InvariantCulture;
                    m_exception_thread.Start();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs under m_uninit_lock. It first clears m_is_initialized so new calls and incoming
        /// frames are refused, then raises CONNECTION_LOST and shuts down the transceiver, the
        /// timeout thread and the port. Finally it ends every pending command with EXECUTION_ERROR:
        /// the current one with its configured retries, queued ones with 0. Init must run again
        /// afterwards.
        /// </summary>
        private void ExceptionThread()
        {
            lock(m_uninit_lock)
            {
                if(m_is_initialized == true)
                {
                    // set the is initialized flag false
                    m_is_initialized = false;

                    // if the connection was lost in an active mode, tell the receiver that the connection was lost
                    List<object> values = new List<object>();
                    values.Add(0);
                    values.Add(0);
                    values.Add(null);

                    if(m_special_receive_event != null)
                        m_special_receive_event(Defines.eProbitAnswerResult.CONNECTION_LOST, values);

                    if(m_connected_communication_module != null)
                        m_connected_communication_module.ExceptionUninitTransceiver();

                    // terminate the timeout thread
                    m_timeout_thread_active = false;
                    // The loop ends on its next check, and TimeoutNotification returns at once now
                    // that m_is_initialized is false.
                    if(m_timeout_thread != null)
                        m_timeout_thread.Join();

                    m_timeout_thread = null;

                    // make sure the thread was closed and abort any command at all
                    m_comport.ExceptionDisconnect();

                    // m_receive_lock is taken before m_send_lock, the same order
                    // ReceiveNotification uses through CheckFrameID. This holds back any answer
                    // still arriving while pending commands are reported.
                    lock(m_receive_lock)
                    {
                        lock(m_send_lock)
                        {
                            // clear all commands, because they can not be interpreted anymore
                            if(m_current_command != null)
                            {
                                ushort disconnected_frame_id = m_current_command.m_frame_id;
                                int retries = m_current_command.m_retries;
                                m_current_command = null;

                                // send an answer message to the user which tells the command is done
                                values = new List<object>();
                                values.Add(retries);
                                values.Add((int)disconnected_frame_id);
                                values.Add(null);

                                if(m_answer_receive_event != null)
                                    m_answer_receive_event(Defines.eProbitAnswerResult.EXECUTION_ERROR, values);
                            }

                            while(m_command_queue.Count > 0)
                            {
                                cAPICommand resend_command = m_command_queue.Dequeue();
                                ushort disconnected_frame_id = resend_command.m_frame_id;

                                // send an answer message to the user which tells the command is done
                                values = new List<object>();
                                values.Add(0);
                                values.Add((int)disconnected_frame_id);
                                values.Add(null);

                                if(m_answer_receive_event != null)
                                    m_answer_receive_event(Defines.eProbitAnswerResult.EXECUTION_ERROR, values);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Transceiver callback for each decoded frame. Under m_receive_lock it classifies the
        /// frame, checks packet continuity and restarts the stream watch for any recognised type.
        /// The retry count and the frame-id match are read before the queue moves, because
        /// SendNextData and SendRetryData can replace m_current_command. Returns true only for
        /// recognised types.
        /// </summary>
        private bool ReceiveNotification(cProbitFrame frame)
        {
            if(m_ignore_probit_receive == true) return false;

            if((frame == null) || (m_is_initialized == false)) return false;

            lock(m_receive_lock)
            {
                bool was_probit_received = false;
                List<object> values = new List<object>();

                // get the information about the received bytes
                Defines.eProbitAnswerResult answer_type = frame.GetAnswerResult();
                int retry = GetUsedRetries();
                bool frame_id_ok = CheckFrameID(frame);

                // check for packet loss
                int packet_loss_difference = 0;
                // PACKET_LOST is reported before the frame itself is handled.
                bool packet_lost = CheckPacketLoss(frame, ref packet_loss_difference);
                if(packet_lost == true && m_special_receive_event != null)
                {
                    List<object> error_values = new List<object>();
                    error_values.Add(packet_loss_difference);
                    error_values.Add(0);
                    error_values.Add(null);

                    m_special_receive_event(Defines.eProbitAnswerResult.PACKET_LOST, error_values);
                }

                // reset the stream timeout
                if(answer_type != Defines.eProbitAnswerResult.UNKNOWN)
                    ResetTimeoutDetection();

                // handle the data according to the received value
                switch(answer_type)
                {
                    #region AnswerCommands
                    // A matching OK counts one acknowledge and may send the next command.
                    // Subscribers hear of it only after the last acknowledge, e.g. once for a
                    // triple-frame command. An OK with another frame id is passed on with retry -1
                    // and leaves the queue untouched, so the current command can still time out.
                    case Defines.eProbitAnswerResult.OK:
                    {
                        // check if the frame id is the same as the last command
                        if(frame_id_ok == true)
                        {
                            // try to send the next command
                            bool wait_for_acknowledge = false;
                            SendNextData(ref wait_for_acknowledge);

                            if(wait_for_acknowledge == false)
                            {
                                // build the information for the command
                                values.Add(retry);
                                values.Add((int)frame.m_frame_id);
                                values.Add(frame);

                                // notify the user about the received packet
                                if(m_answer_receive_event != null)
                                    m_answer_receive_event(answer_type, values);
                            }
                        }
                        else
                        {
                            // notify the user about the received packet
                            values.Add(-1);
                            values.Add((int)frame.m_frame_id);
                            values.Add(frame);

                            if(m_answer_receive_event != null)
                                m_answer_receive_event(answer_type, values);
                        }

                        was_probit_received = true;
                        break;
                    }
                    // A matching error is resent first, and subscribers see it only when no resend
                    // happened. Errors with another frame id are forwarded with retry -1.
                    case Defines.eProbitAnswerResult.EXECUTION_ERROR:
                    {
                        // check if the frame id is the same as the last command
                        if(frame_id_ok == true)
                        {
                            if(SendRetryData() == false)
                            {
                                // build the information for the command
                                values.Add(retry);
                                values.Add((int)frame.m_frame_id);
                                values.Add(frame);

                                // notify the user about the received packet
                                if(m_answer_receive_event != null)
                                    m_answer_receive_event(answer_type, values);
                            }
                        }
                        else
                        {
                            // notify the user about the received packet
                            values.Add(-1);
                            values.Add((int)frame.m_frame_id);
                            values.Add(frame);

                            if(m_answer_receive_event != null)
                                m_answer_receive_event(answer_type, values);
                        }

                        was_probit_received = true;
                        break;
                    }
                    #endregion
                    #region SpecialCommands
                    // With the index cleared, the next frame is not compared, so no PACKET_LOST
                    // follows this message.
                    case Defines.eProbitAnswerResult.BOOT_COMPLETE:
                    {
                        // reset the reboot packet detection
                        m_last_packet_index = -1;

                        values.Add(0);
                        values.Add((int)frame.m_frame_id);
                        values.Add(frame);

                        if(m_special_receive_event != null)
                            m_special_receive_event(answer_type, values);

                        was_probit_received = true;
                        break;
                    }
                    // Also clears the packet index, as BOOT_COMPLETE does.
                    case Defines.eProbitAnswerResult.DEBUG_DATA:
                    {
                        // reset the reboot packet detection
                        m_last_packet_index = -1;

                        values.Add(0);
                        values.Add((int)frame.m_frame_id);
                        values.Add(frame);

                        if(m_special_receive_event != null)
                            m_special_receive_event(answer_type, values);

                        was_probit_received = true;
                        break;
                    }
                    #endregion
                    #region UpdateCommands
                    // Unsolicited data gets retry -1 and leaves the queue unchanged.
                    case Defines.eProbitAnswerResult.UPDATE:
                    {
                        values.Add(-1);
                        values.Add((int)frame.m_frame_id);
                        values.Add(frame);

                        if(m_update_receive_event != null)
                            m_update_receive_event(answer_type, values);

                        was_probit_received = true;
                        break;
                    }
                    #endregion
                    #region InvalidCommands
                    // Unknown frames are neither forwarded nor counted for the stream watch.
                    default:
                    {
                        was_probit_received = false;
                        break;
                    }
                    #endregion
                }

                // check if something was received
                if(was_probit_received == true)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True only while a command is in flight and its id equals the frame's. A null frame or an
        /// idle pipeline gives false.
        /// </summary>
        private bool CheckFrameID(cProbitFrame frame)
        {
            if(frame != null)
            {
                bool frame_id_ok = false;
                lock(m_send_lock)
                {
                    if(m_current_command != null)
                    {
                        frame_id_ok = (frame.m_frame_id == m_current_command.m_frame_id);
                    }
                }

                return frame_id_ok;
            }

            return false;
        }

        /// <summary>
        /// Packet indices run modulo 256, and the first frame after a reset (-1) is never a loss.
        /// Otherwise any index other than last + 1 is a loss, and for last below 255 the difference
        /// is current − last. E.g. last 10 and current 13 give 3, while last 255 expects 0. The
        /// frame's index always becomes the new reference.
        /// </summary>
        private bool CheckPacketLoss(cProbitFrame frame, ref int difference)
        {
            bool packet_lost = false;

            if(frame != null)
            {
                int current_packet_index = frame.m_frame_packet_index;

                lock(m_packet_index_lock)
                {
                    if(m_last_packet_index < 0)
                        packet_lost = false;
                    else
                        packet_lost = !(((m_last_packet_index + 1) % 256) == current_packet_index);

                    if(packet_lost == false)
                        difference = 1;
                    else
                        difference = current_packet_index - (((m_last_packet_index + 1) % 256) - 1);

                    m_last_packet_index = current_packet_index;
                }
            }

            return packet_lost;
        }
        #endregion

        #region CommandSendingMethods
        /// <summary>
        /// Command without parameters.
        /// </summary>
        private Defines.eProbitResult SendProbitFrame(cProbitFrame.eProbitCommand command)
        {
            return SendProbitFrame(command, new List<aProbitDataType>());
        }

        /// <summary>
        /// The params overload wraps its arguments in a list.
        /// </summary>
        private Defines.eProbitResult SendProbitFrame(cProbitFrame.eProbitCommand command, params aProbitDataType[] parameters)
        {
            return SendProbitFrame(command, cList<aProbitDataType>.CreateList(parameters));
        }

        /// <summary>
        /// Builds one frame with the current frame id and marks it as position 0. SendDataWithRetry
        /// then takes its bytes, expecting one acknowledge. OK means written, queued or collected
        /// into a block, not answered; the device's answer arrives through the answer event.
        /// EXECUTION_ERROR means the write failed, and UNKNOWN means no frame could be built.
        /// </summary>
        private Defines.eProbitResult SendProbitFrame(cProbitFrame.eProbitCommand command, List<aProbitDataType> parameters)
        {
            ushort frame_id = m_frame_id;

            cProbitFrame frame = cProbitFrame.CreateProbitCommand(command, frame_id, parameters);
            if(frame != null)
            {
                // mark the frame as single frame
                frame.SetFrameValid(0);

                // create the telegram
                List<byte> stream = new List<byte>();
                frame.ToBytes(stream);

                // send the telegram
                if(SendDataWithRetry(new cAPICommand(stream, frame_id, m_retries, 1)) == true)
                    return Defines.eProbitResult.OK;
                else
                    return Defines.eProbitResult.EXECUTION_ERROR;
            }

            return Defines.eProbitResult.UNKNOWN;
        }

        /// <summary>
        /// Two frames share the frame id, are marked positions 0 and 1, and go out as one telegram
        /// expecting two acknowledges. Such commands are never resent on error or timeout.
        /// </summary>
        private Defines.eProbitResult SendDoubleProbitFrame(cProbitFrame.eProbitCommand command1, List<aProbitDataType> parameters1, cProbitFrame.eProbitCommand command2, List<aProbitDataType> parameters2)
        {
            ushort frame_id = m_frame_id;

            cProbitFrame frame1 = cProbitFrame.CreateProbitCommand(command1, frame_id, parameters1);
            cProbitFrame frame2 = cProbitFrame.CreateProbitCommand(command2, frame_id, parameters2);
            if(frame1 != null && frame2 != null)
            {
                // mark the position of each frame
                frame1.SetFrameValid(0);
                frame2.SetFrameValid(1);

                // create the telegram
                List<byte> stream1 = new List<byte>();
                List<byte> stream2 = new List<byte>();
                frame1.ToBytes(stream1);
                frame2.ToBytes(stream2);
                stream1.AddRange(stream2);

                // send the telegram, every frame is acknowledged
                if(SendDataWithRetry(new cAPICommand(stream1, frame_id, m_retries, 2)) == true)
                    return Defines.eProbitResult.OK;
                else
                    return Defines.eProbitResult.EXECUTION_ERROR;
            }

            return Defines.eProbitResult.UNKNOWN;
        }

        /// <summary>
        /// Three-frame form of SendDoubleProbitFrame, expecting three acknowledges.
        /// </summary>
        private Defines.eProbitResult SendTripleProbitFrame(cProbitFrame.eProbitCommand command1, List<aProbitDataType> parameters1, cProbitFrame.eProbitCommand command2, List<aProbitDataType> parameters2, cProbitFrame.eProbitCommand command3, List<aProbitDataType> parameters3)
        {
            ushort frame_id = m_frame_id;

            cProbitFrame frame1 = cProbitFrame.CreateProbitCommand(command1, frame_id, parameters1);
            cProbitFrame frame2 = cProbitFrame.CreateProbitCommand(command2, frame_id, parameters2);
            cProbitFrame frame3 = cProbitFrame.CreateProbitCommand(command3, frame_id, parameters3);
            if(frame1 != null && frame2 != null && frame3 != null)
            {
                // mark the position of each frame
                frame1.SetFrameValid(0);
                frame2.SetFrameValid(1);
                frame3.SetFrameValid(2);

                // create the telegram
                List<byte> stream1 = new List<byte>();
                List<byte> stream2 = new List<byte>();
                List<byte> stream3 = new List<byte>();
                frame1.ToBytes(stream1);
                frame2.ToBytes(stream2);
                frame3.ToBytes(stream3);
                stream1.AddRange(stream2);
                stream1.AddRange(stream3);

                // send the telegram, every frame is acknowledged
                if(SendDataWithRetry(new cAPICommand(stream1, frame_id, m_retries, 3)) == true)
                    return Defines.eProbitResult.OK;
                else
                    return Defines.eProbitResult.EXECUTION_ERROR;
            }

            return Defines.eProbitResult.UNKNOWN;
        }
        #endregion

        #region DeviceCommands
        /// <summary>
        /// The information type is sent as a single byte.
        /// </summary>
        public Defines.eProbitResult GetDeviceInformation(cInformationDataEnums.eInformationType information_type)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.GET_DEVICE_INFORMATION, new cUChar((byte)information_type));
        }

        /// <summary>
        /// Rejects the whole call with EXECUTION_ERROR, and sends nothing, if the array is null or
        /// empty or any entry is null or has no values.
        /// </summary>
        public Defines.eProbitResult SetDeviceDataValue(params cDeviceData[] device_data_list)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            bool error = false;

            if(device_data_list != null)
            {
                // at least one value must be given
                if(device_data_list.Length == 0)
                    error = true;

                for(int i = 0; i < device_data_list.Length; i++)
                {
                    if((device_data_list[i] != null) && (device_data_list[i].m_values != null) && (device_data_list[i].m_values.Count > 0))
                        parameters.Add(device_data_list[i]);
                    else
                        error = true;
                }
            }
            else
            {
                error = true;
            }

            if(error == true) return Defines.eProbitResult.EXECUTION_ERROR;

            return SendProbitFrame(cProbitFrame.eProbitCommand.SET_DEVICE_DATA_VALUE, parameters);
        }

        /// <summary>
        /// A null array or null entry rejects the call; an empty array passes and sends the command
        /// without parameters.
        /// </summary>
        public Defines.eProbitResult GetDeviceDataValue(params cDeviceDataType[] device_data_type_list)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            bool error = false;

            if(device_data_type_list != null)
            {
                for(int i = 0; i < device_data_type_list.Length; i++)
                {
                    if(device_data_type_list[i] != null)
                        parameters.Add(device_data_type_list[i]);
                    else
                        error = true;
                }
            }
            else
            {
                error = true;
            }

            if(error == true) return Defines.eProbitResult.EXECUTION_ERROR;

            return SendProbitFrame(cProbitFrame.eProbitCommand.GET_DEVICE_DATA_VALUE, parameters);
        }

        public Defines.eProbitResult SetCalibrationOutputMode(bool enable)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.SET_CALIBRATION_OUTPUT_MODE, new cBool(enable));
        }

        /// <summary>
        /// Parameterless commands are queued like any other and answered through the answer event.
        /// </summary>
        public Defines.eProbitResult FlushCommunicationPipe()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.FLUSH_COMMUNICATION_PIPE);
        }

        public Defines.eProbitResult ResetDevice()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.RESET_DEVICE);
        }

        public Defines.eProbitResult RebootDevice()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.REBOOT_DEVICE);
        }
        #endregion

        #region TriggerCommands
        /// <summary>
        /// The clear action is always the first parameter. Target, parameter and condition are all
        /// required; without them the call returns EXECUTION_ERROR and sends nothing.
        /// </summary>
        public Defines.eProbitResult SetupTriggerAction(cTriggerActionEnums.eClearTriggerAction clear_trigger_action, cTriggerActionTarget action_target, cTriggerActionParameter action_parameter, cTriggerCondition condition)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            bool error = false;

            parameters.Add(new cUChar((byte)clear_trigger_action));
            if((action_target != null) && (action_parameter != null) && (condition != null))
            {
                parameters.Add(action_target);
                parameters.Add(action_parameter);
                parameters.Add(condition);
            }
            else
            {
                error = true;
            }

            if(error == true) return Defines.eProbitResult.EXECUTION_ERROR;

            return SendProbitFrame(cProbitFrame.eProbitCommand.SETUP_TRIGGER_ACTION, parameters);
        }

        public Defines.eProbitResult SetSoftTriggerCondition(ushort soft_trigger_id)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.SET_SOFT_TRIGGER_CONDITION, new cUShort(soft_trigger_id));
        }

        /// <summary>
        /// Parameter order is fixed: edges, delay, duration, voltage.
        /// </summary>
        public Defines.eProbitResult SetupPulseTrigger(ushort trigger_num_edges, ushort pulse_delay_duration, ushort pulse_duration, double pulse_voltage)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cUShort(trigger_num_edges));
            parameters.Add(new cUShort(pulse_delay_duration));
            parameters.Add(new cUShort(pulse_duration));
            parameters.Add(new cVoltage(pulse_voltage));

            return SendProbitFrame(cProbitFrame.eProbitCommand.SETUP_PULSE_TRIGGER, parameters);
        }
        #endregion

        #region MacroCommands
        public Defines.eProbitResult SetupMacroMode(cMacroModeEnums.eMacroMode macro_mode)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.SETUP_MACRO_MODE, new cUChar((byte)macro_mode));
        }

        /// <summary>
        /// The uint wait is sent as a cULong value.
        /// </summary>
        public Defines.eProbitResult AddWaitToMacro(uint wait_duration)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.ADD_WAIT_TO_MACRO, new cULong(wait_duration));
        }

        /// <summary>
        /// Device data is passed on without the checks that SetDeviceDataValue applies.
        /// </summary>
        public Defines.eProbitResult AddDeviceDataToMacro(cDeviceData device_data, uint setup_duration)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.ADD_DEVICE_DATA_TO_MACRO, device_data, new cULong(setup_duration));
        }
        #endregion

        #region IOExtensionCommands
        /// <summary>
        /// Mode and baudrate are sent as one byte each.
        /// </summary>
        public Defines.eProbitResult SetupIOExtensionData(cIOExtensionDataEnums.eMode mode, cIOExtensionDataEnums.eBaudrate baudrate)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.SETUP_IO_EXTENSION_DATA, new cUChar((byte)mode), new cUChar((byte)baudrate));
        }

        /// <summary>
        /// Expected length and timeout come first. Each transmit byte becomes its own parameter,
        /// and a null list sends only those first two.
        /// </summary>
        public Defines.eProbitResult TransmitIOExtensionData(byte expected_number_of_received_bytes, ushort receive_timeout_in_ms, params byte[] serial_transmit_data_list)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cUChar(expected_number_of_received_bytes));
            parameters.Add(new cUShort(receive_timeout_in_ms));

            if(serial_transmit_data_list != null)
            {
                for(int i = 0; i < serial_transmit_data_list.Length; i++)
                    parameters.Add(new cUChar(serial_transmit_data_list[i]));
            }

            return SendProbitFrame(cProbitFrame.eProbitCommand.TRANSMIT_IO_EXTENSION_DATA, parameters);
        }
        #endregion

        #region SessionCommands
        /// <summary>
        /// A null session control is left out rather than rejected; timing entries follow in array
        /// order.
        /// </summary>
        public Defines.eProbitResult BuildSessionBufferTiming(bool buffer_clear, cSessionControl session_control, params cTimingData[] timing_data_list)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cBool(buffer_clear));

            if(session_control != null)
                parameters.Add(session_control);

            if(timing_data_list != null)
            {
                for(int i = 0; i < timing_data_list.Length; i++)
                    parameters.Add(timing_data_list[i]);
            }

            return SendProbitFrame(cProbitFrame.eProbitCommand.BUILD_SESSION_BUFFER_TIMING, parameters);
        }

        /// <summary>
        /// A missing session control or bit frame is left out of the parameter list.
        /// </summary>
        public Defines.eProbitResult BuildSessionBufferBitFrame(bool buffer_clear, cSessionControl session_control, cBitFrameData bit_frame_data)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cBool(buffer_clear));

            if(session_control != null)
                parameters.Add(session_control);

            if(bit_frame_data != null)
                parameters.Add(bit_frame_data);

            return SendProbitFrame(cProbitFrame.eProbitCommand.BUILD_SESSION_BUFFER_BIT_FRAME, parameters);
        }

        /// <summary>
        /// Clear and start flags come before the optional session control and bit frame.
        /// </summary>
        public Defines.eProbitResult AddSessionPipeBitFrame(bool pipe_clear, bool pipe_start, cSessionControl session_control, cBitFrameData bit_frame_data)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cBool(pipe_clear));
            parameters.Add(new cBool(pipe_start));

            if(session_control != null)
                parameters.Add(session_control);

            if(bit_frame_data != null)
                parameters.Add(bit_frame_data);

            return SendProbitFrame(cProbitFrame.eProbitCommand.ADD_SESSION_PIPE_BIT_FRAME, parameters);
        }

        public Defines.eProbitResult StopCurrentSessionTransmission()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.STOP_CURRENT_SESSION_TRANSMISSION);
        }

        public Defines.eProbitResult ClearSessionBufferAndSessionPipe()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.CLEAR_SESSION_BUFFER_AND_SESSION_PIPE);
        }
        #endregion

        #region GearCommands
        /// <summary>
        /// The underscore lets the name avoid the C# keyword.
        /// </summary>
        public Defines.eProbitResult LockGearsSimulation(bool _lock)
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.LOCK_GEARS_SIMULATION, new cBool(_lock));
        }

        /// <summary>
        /// Change id and gear mask come first. Gear data follow with the same checks as
        /// SetDeviceDataValue.
        /// </summary>
        public Defines.eProbitResult SetGearDataValue(ushort change_id, cGearsAddressMask gears, params cGearData[] gear_data_list)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cUShort(change_id));
            parameters.Add(gears);

            bool error = false;
            if(gear_data_list != null)
            {
                // at least one value must be given
                if(gear_data_list.Length == 0)
                    error = true;

                for(int i = 0; i < gear_data_list.Length; i++)
                {
                    if((gear_data_list[i] != null) && (gear_data_list[i].m_values != null) && (gear_data_list[i].m_values.Count > 0))
                        parameters.Add(gear_data_list[i]);
                    else
                        error = true;
                }
            }
            else
            {
                error = true;
            }

            if(error == true) return Defines.eProbitResult.EXECUTION_ERROR;

            return SendProbitFrame(cProbitFrame.eProbitCommand.SET_GEAR_DATA_VALUE, parameters);
        }

        /// <summary>
        /// The gear number is one byte. Null entries reject the call; an empty list does not.
        /// </summary>
        public Defines.eProbitResult GetGearDataValue(byte gear, params cGearDataType[] gear_data_type_list)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(new cUChar(gear));

            bool error = false;
            if(gear_data_type_list != null)
            {
                for(int i = 0; i < gear_data_type_list.Length; i++)
                {
                    if(gear_data_type_list[i] != null)
                        parameters.Add(gear_data_type_list[i]);
                    else
                        error = true;
                }
            }
            else
            {
                error = true;
            }

            if(error == true) return Defines.eProbitResult.EXECUTION_ERROR;

            return SendProbitFrame(cProbitFrame.eProbitCommand.GET_GEAR_DATA_VALUE, parameters);
        }

        public Defines.eProbitResult ResetGear(cGearsAddressMask gears)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();
            parameters.Add(gears);

            return SendProbitFrame(cProbitFrame.eProbitCommand.RESET_GEAR, parameters);
        }
        #endregion

        #region ConditionalFrameGeneratorCommands
        /// <summary>
        /// Parameters go in a fixed order: optional session control and bit frame, repeat count,
        /// then a start group and a repeat group. Each group is a mode byte, a delay, a ulong frame
        /// parameter and a trailing zero byte.
        /// </summary>
        public Defines.eProbitResult SetupConditionalFrameGenerator(cSessionControl session_control, cBitFrameData bit_frame_data, ushort generator_repeats, cConditionalFrameGeneratorEnums.eConditionMode start_mode, uint start_delay, ulong start_parameter_frame_including_startbit, cConditionalFrameGeneratorEnums.eConditionMode repeat_mode, uint repeat_delay, ulong repeat_parameter_frame_including_startbit)
        {
            List<aProbitDataType> parameters = new List<aProbitDataType>();

            if(session_control != null)
                parameters.Add(session_control);

            if(bit_frame_data != null)
                parameters.Add(bit_frame_data);

            parameters.Add(new cUShort(generator_repeats));

            parameters.Add(new cUChar((byte)start_mode));
            parameters.Add(new cULong(start_delay));
            parameters.Add(new cULongLong(start_parameter_frame_including_startbit));
            parameters.Add(new cUChar((byte)0));

            parameters.Add(new cUChar((byte)repeat_mode));
            parameters.Add(new cULong(repeat_delay));
            parameters.Add(new cULongLong(repeat_parameter_frame_including_startbit));
            parameters.Add(new cUChar((byte)0));

            return SendProbitFrame(cProbitFrame.eProbitCommand.SETUP_CONDITIONAL_FRAME_GENERATOR, parameters);
        }

        public Defines.eProbitResult StartConditionalFrameGenerator()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.START_CONDITIONAL_FRAME_GENERATOR);
        }

        public Defines.eProbitResult StopConditionalFrameGenerator()
        {
            return SendProbitFrame(cProbitFrame.eProbitCommand.STOP_CONDITIONAL_FRAME_GENERATOR);
        }
        #endregion

        #region Types
        /// <summary>
        /// One transmission in the pipeline. m_retries keeps the configured resend count so
        /// GetUsedRetries can compare it with m_retries_left. m_acknowledges is the number of
        /// frames in the telegram, and m_acknowledges_left counts down to 0 as OKs arrive.
        /// </summary>
        private class cAPICommand
        {
            public List<byte> m_data;
            public ushort m_frame_id;
            public int m_retries;
            public int m_retries_left;
            public int m_acknowledges;
            public int m_acknowledges_left;

            /// <summary>
            /// Both pairs of counters start equal. SendDataWithRetry may raise both acknowledge
            /// counters when block frames are put in front.
            /// </summary>
            public cAPICommand(List<byte> data, ushort frame_id, int retries, int num_expected_acknowledges)
            {
                m_data = data;
                m_frame_id = frame_id;
                m_retries = retries;
                m_retries_left = retries;
                m_acknowledges = num_expected_acknowledges;
                m_acknowledges_left = num_expected_acknowledges;
            }
        }
        #endregion
    }
}
