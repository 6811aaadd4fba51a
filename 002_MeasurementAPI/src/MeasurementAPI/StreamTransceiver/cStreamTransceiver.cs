/*
 * Moves byte packets between streams and callers on three background threads. TransmitData queues
 * packets, and the transmit thread, woken by an auto-reset event, writes them in order. The
 * receive thread reads one byte at a time into a growing buffer and asks the proof delegate
 * whether the frame is complete, broken or still partial. Complete frames go into a receive queue
 * that the invocation thread drains into the receive notification. StartTransceive must run before
 * TransmitData accepts anything. StopTransceive clears the active flags, wakes the transmit thread
 * and joins each thread with a timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SupportLibrary.AsyncCall;
using SupportLibrary.Delegates;

namespace MeasurementAPI.StreamTransceiver
{
    internal class cStreamTransceiver
    {
        public delegate bool dErrorNotification();
        /// <summary>
        /// Result as used by ReceiveThread: null drops the frame buffer and the tail, true queues
        /// the frame and makes tail_data the start of the next frame, and false keeps collecting
        /// bytes.
        /// </summary>
        public delegate bool? dProofReceivedData(List<byte> data, List<byte> tail_data);
        /// <summary>
        /// InvokationThread ignores the returned value.
        /// </summary>
        public delegate bool? dReceiveNotification(List<byte> data);

        #region CONSTANTS

        private const int DEFAULT_TRANSMIT_WAIT = 1; // ms pause time in transmit thread
        private const int DEFAULT_RECEIVE_WAIT = 0; // ms pause time in receive thread
        private const int DEFAULT_INVOKATION_WAIT = 1;

        /// <summary>
        /// Applied only when the receive stream supports timeouts, so ReadByte does not block long
        /// and the receive loop soon sees its active flag cleared.
        /// </summary>
        private const int DEFAULT_READ_TIMEOUT = 10;
        private const int DEFAULT_WRITE_TIMEOUT = 1000;

        /// <summary>
        /// A thread that does not end within this time is left running, and its field is still set
        /// to null.
        /// </summary>
        private const int DEFAULT_THREAD_JOIN_TIMEOUT = 2000; // ms wait for thread to stop/join

        private const ThreadPriority TRANSMISSION_PRIORITY = ThreadPriority.Normal;
        private const ThreadPriority RECEIVE_PRIORITY = ThreadPriority.Highest;
        private const ThreadPriority INVOKATION_PRIORITY = ThreadPriority.AboveNormal;

        #endregion

        #region PRIVATE VARS

        /// <summary>
        /// Shared by TransmitData callers and the transmit thread; every access locks on the queue
        /// itself.
        /// </summary>
        private Queue<List<byte>> m_transmit_queue; // queue of packages
        /// <summary>
        /// Filled by the receive thread and drained by the invocation thread, both under a lock on
        /// the queue.
        /// </summary>
        private Queue<List<byte>> m_receive_queue; // queue of packages

        /// <summary>
        /// FlushStreams also uses both stream objects as lock targets.
        /// </summary>
        private Stream m_transmit_stream;
        private Stream m_receive_stream;

        /// <summary>
        /// Signals the transmit thread that packets are waiting. The transmit thread resets it when
        /// it finds the queue empty.
        /// </summary>
        private AutoResetEvent m_transmit_event;

        /// <summary>
        /// Bound to ErrorDataInvokation; the receive thread runs it through cAsyncCall after an
        /// UnauthorizedAccessException.
        /// </summary>
        private dVoidMethod m_error_data_invokation;
        private object m_receive_data_invokation_lock;

        private dReceiveNotification m_receive_notification;
        private dProofReceivedData m_proof_received_data;
        private dErrorNotification m_error_notification;

        private Thread m_transmit_thread;
        private Thread m_receive_thread;
        private Thread m_invokation_thread;

        /// <summary>
        /// Read across threads without locks. Clearing a flag makes the matching loop exit after
        /// its current pass.
        /// </summary>
        private volatile bool m_transmit_thread_active;
        private volatile bool m_receive_thread_active;
        private volatile bool m_invokation_thread_active;

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Stores the streams and callbacks and creates no threads. Either stream may be null;
        /// StartTransceive then leaves out that stream's thread.
        /// </summary>
        public cStreamTransceiver(Stream transmit_stream, Stream receive_stream, dReceiveNotification receive_notification, dProofReceivedData proof_received_data, dErrorNotification error_notification)
        {
            m_receive_queue = new Queue<List<byte>>();
            m_transmit_queue = new Queue<List<byte>>();

            m_transmit_stream = transmit_stream;
            m_receive_stream = receive_stream;

            m_transmit_event = new AutoResetEvent(false);

            m_error_data_invokation = ErrorDataInvokation;
            m_receive_data_invokation_lock = new object();

            m_receive_notification = receive_notification;
            m_proof_received_data = proof_received_data;
            m_error_notification = error_notification;

            m_transmit_thread = null;
            m_receive_thread = null;
            m_invokation_thread = null;

            m_transmit_thread_active = false;
            m_receive_thread_active = false;
            m_invokation_thread_active = false;
        }

        /// <summary>
        /// Each thread is created only while its field is null, so a second call without
        /// StopTransceive between them adds no threads. All setup finishes before any thread
        /// starts.
        /// </summary>
        public void StartTransceive()
        {
            bool start_transmit_thread = false;
            if ((m_transmit_stream != null) && (m_transmit_thread == null))
            {
                m_transmit_thread = new Thread(TransmitThread);
                m_transmit_thread.IsBackground = true;
                m_transmit_thread.Priority = TRANSMISSION_PRIORITY;
                m_transmit_thread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                // Set before Start, or the thread's loop would exit at once.
                m_transmit_thread_active = true;

                // Drops the signal and any packets left from an earlier session.
                m_transmit_event.Reset();
                m_transmit_queue.Clear();
                m_transmit_queue.TrimExcess();
                
                // Assigning WriteTimeout to a stream that cannot time out throws
                // InvalidOperationException, so it is set only after the check.
                if (m_transmit_stream.CanTimeout)
                {
                    m_transmit_stream.WriteTimeout = DEFAULT_WRITE_TIMEOUT;
                }
                m_transmit_stream.Flush();

                start_transmit_thread = true;
            }

            bool start_receive_thread = false;
            // The receive thread calls the proof delegate on every byte without a null check, so
            // it is not started without one.
            if ((m_receive_stream != null) && (m_receive_thread == null) && (m_proof_received_data != null))
            {
                m_receive_thread = new Thread(ReceiveThread);
                m_receive_thread.IsBackground = true;
                m_receive_thread.Priority = RECEIVE_PRIORITY;
                m_receive_thread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                m_receive_thread_active = true;

                m_receive_queue.Clear();
                m_receive_queue.TrimExcess();

                if (m_receive_stream.CanTimeout)
                {
                    m_receive_stream.ReadTimeout = DEFAULT_READ_TIMEOUT;
                }
                m_receive_stream.Flush();

                start_receive_thread = true;
            }

            bool start_invokation_thread = false;
            // Started even when no receive stream is given; it then just polls an empty queue.
            if (m_invokation_thread == null)
            {
                m_invokation_thread = new Thread(InvokationThread);
                m_invokation_thread.IsBackground = true;
                m_invokation_thread.Priority = INVOKATION_PRIORITY;
                m_invokation_thread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                m_invokation_thread_active = true;

                start_invokation_thread = true;
            }

            if (start_transmit_thread)
            {
                m_transmit_thread.Start();
            }

            if (start_receive_thread)
            {
                m_receive_thread.Start();
            }

            if (start_invokation_thread)
            {
                m_invokation_thread.Start();
            }
        }

        /// <summary>
        /// The flags are cleared before the joins, so each loop ends on its next pass.
        /// </summary>
        public void StopTransceive()
        {
            m_transmit_thread_active = false;
            m_receive_thread_active = false;
            m_invokation_thread_active = false;
            if (m_transmit_thread != null)
            {
                try
                {
                    m_transmit_event.Set(); //wake up the transmit thread so it can finish
                    m_transmit_thread.Join(DEFAULT_THREAD_JOIN_TIMEOUT);
                }
                catch
                {
                    //do not disturb!
                }
            }

            if (m_receive_thread != null)
            {
                try
                {
                    m_receive_thread.Join(DEFAULT_THREAD_JOIN_TIMEOUT);
                }
                catch
                {
                    //do not disturb!
                }
            }

            if (m_invokation_thread != null)
            {
                try
                {
                    m_invokation_thread.Join(DEFAULT_THREAD_JOIN_TIMEOUT);
                }
                catch
                {
                    //do not disturb!
                }
            }

            // Clearing the fields lets StartTransceive create fresh threads, even if an old one
            // outlived its join timeout.
            m_transmit_thread = null;
            m_receive_thread = null;
            m_invokation_thread = null;
        }

        public void FlushStreams()
        {
            if (m_transmit_stream != null)
            {
                lock (m_transmit_stream)
                {
                    if (m_transmit_stream != null)
                    {
                        m_transmit_stream.Flush();
                    }
                }
            }

            if (m_receive_stream != null)
            {
                lock (m_receive_stream)
                {
                    if (m_receive_stream != null)
                    {
                        m_receive_stream.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for null or empty data, or while the transmit thread is inactive, either
        /// before StartTransceive or after StopTransceive. The list is queued as is, so the caller
        /// changing it before it is written changes what is sent.
        /// </summary>
        public bool TransmitData(List<byte> data) // quick way to add in transmit queue
        {
            if ((data != null) && (m_transmit_thread_active))
            {
                if (data.Count > 0)
                {
                    lock (m_transmit_queue)
                    {
                        m_transmit_queue.Enqueue(data);
                    }

                    // Set after the lock is released. Because TransmitThread resets the event only
                    // under the same lock, any packet added after its empty check raises the event
                    // again and is not stranded.
                    m_transmit_event.Set();
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Waits for the event, then drains the queue one packet per pass, sleeping between
        /// packets. When the queue is empty, it goes back to waiting.
        /// </summary>
        private void TransmitThread()
        {
            System.Threading.Thread.CurrentThread.Name = "API Transmit Thread";

            while (m_transmit_thread_active)
            {
                m_transmit_event.WaitOne();

                bool t_empty = false;
                List<byte> t_data = null;
                while ((!t_empty) && (m_transmit_thread_active))
                {
                    lock (m_transmit_queue)
                    {
                        if (m_transmit_queue.Count == 0)
                        {
                            t_empty = true;

                            m_transmit_event.Reset();
                        }
                        else
                        {
                            t_empty = false;

                            t_data = m_transmit_queue.Dequeue();
                        }
                    }
                    if ((!t_empty) && (t_data != null))
                    {
                        if (t_data.Count > 0)
                        {
                            try
                            {
                                // Write errors are swallowed, so a failed packet is lost and the
                                // loop goes on with the next one.
                                m_transmit_stream.Write(t_data.ToArray(), 0, t_data.Count);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                GC.SuppressFinalize(m_transmit_stream);
                            }
                            catch
                            {
                                //do not disturb!
                            }
                        }
                    }

                    if (m_transmit_thread_active)
                    {
                        Thread.Sleep(DEFAULT_TRANSMIT_WAIT);
                    }
                }
            }
        }

        /// <summary>
        /// Builds frames byte by byte. For example, if bytes A B C arrive and the delegate returns
        /// false for [A] and [A,B], then true for [A,B,C], that frame is queued and the tail list
        /// becomes the new buffer.
        /// </summary>
        private void ReceiveThread()
        {
            System.Threading.Thread.CurrentThread.Name = "API Receive Thread";

            int t_new_byte = -1;
            bool unauthorized_exception = false;
            List<byte> t_data_set_new = new List<byte>();
            List<byte> t_data_set_next = new List<byte>();
            bool? t_proof_result;
            while (m_receive_thread_active)
            {
                try
                {
                    // With a read timeout set, a timeout surfaces here as an exception and is
                    // treated as no byte.
                    t_new_byte = m_receive_stream.ReadByte();
                }
                catch(UnauthorizedAccessException)
                {
                    GC.SuppressFinalize(m_receive_stream);
                    m_receive_thread_active = false;
                    unauthorized_exception = true;
                    t_new_byte = -1;
                }
                catch
                {
                    t_new_byte = -1;
                }

                // -1 means end of stream or a caught read error. Nothing is added, and the loop
                // polls again.
                if (t_new_byte >= 0)
                {
                    // ReadByte yields 0 to 255 when it returns a byte, so the conversion cannot
                    // overflow.
                    t_data_set_new.Add(Convert.ToByte(t_new_byte));

                    t_proof_result = null;
                    try
                    {
                        t_proof_result = m_proof_received_data(t_data_set_new, t_data_set_next);
                    }
                    catch
                    {
                        // A throwing delegate is treated like a null result, and the buffers are
                        // discarded.
                        t_proof_result = null;
                    }

                    if (t_proof_result == null)
                    {
                        t_data_set_new.Clear();
                        t_data_set_new.TrimExcess();

                        t_data_set_next.Clear();
                        t_data_set_next.TrimExcess();
                    }
                    else
                    {
                        if ((t_proof_result == true) && (t_proof_result != null))
                        {
                            lock (m_receive_queue)
                            {
                                // From here the invocation thread owns this list; the receive
                                // thread swaps in the tail list and never touches the queued one
                                // again.
                                m_receive_queue.Enqueue(t_data_set_new);
                            }

                            t_data_set_new = t_data_set_next;
                            t_data_set_next = new List<byte>();
                        }
                    } 
                }
                if (m_receive_thread_active)
                {
                    System.Threading.Thread.Sleep(DEFAULT_RECEIVE_WAIT);
                }
            }

            // Runs only after a read raised UnauthorizedAccessException. The loop has already
            // stopped, so the error path runs once as the thread ends.
            if(unauthorized_exception)
            {
                SupportLibrary.AsyncCall.cAsyncCall t_invokation = cAsyncCall.BeginInvoke(m_error_data_invokation);
                SupportLibrary.AsyncCall.cAsyncCall.EndInvoke(t_invokation);
            }
        }

        /// <summary>
        /// Dequeues frames under the lock and calls the notification outside it, so a slow handler
        /// does not block the receive thread from queuing. After the queue empties it sleeps
        /// briefly and checks again.
        /// </summary>
        private void InvokationThread()
        {
            System.Threading.Thread.CurrentThread.Name = "RDI Thread";

            bool t_empty = false;
            List<byte> t_data = null;
            while (m_invokation_thread_active)
            {
                t_empty = false;
                t_data = null;
                while ((!t_empty) && (m_invokation_thread_active))
                {
                    lock (m_receive_queue)
                    {
                        if (m_receive_queue.Count == 0)
                        {
                            t_empty = true;
                        }
                        else
                        {
                            t_empty = false;

                            t_data = m_receive_queue.Dequeue();
                        }
                    }

                    if ((!t_empty) && (t_data != null))
                    {
                        // Frames dequeued while there is no notification or the receive thread is
                        // inactive are dropped, not requeued.
                        if ((m_receive_notification != null) && (m_receive_thread_active))
                        {
                            if (t_data.Count > 0)
                            {
                                m_receive_notification(t_data);
                            }
                        }
                    }
                }
                if (m_invokation_thread_active)
                {
                    System.Threading.Thread.Sleep(DEFAULT_INVOKATION_WAIT);
                }
            }
        }

        /// <summary>
        /// With an error callback set, only that callback runs and its result is ignored; the
        /// transmit and invocation threads keep running. Without one, it stops those threads and
        /// sets the event so the transmit thread leaves WaitOne. The thread fields stay set either
        /// way, so StartTransceive starts nothing again until StopTransceive has run.
        /// </summary>
        private void ErrorDataInvokation()
        {
            Thread.CurrentThread.Name = "EDI Thread";

            if (m_error_notification != null)
            {
                m_error_notification();
            }
            else
            {
                m_transmit_thread_active = false;
                m_transmit_event.Set();

                m_receive_thread_active = false;
                m_invokation_thread_active = false;
            }
        }

        #endregion
    }
}
