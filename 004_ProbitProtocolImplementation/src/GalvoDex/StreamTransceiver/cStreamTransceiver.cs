using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using SupportLibrary.Delegates;
using SupportLibrary.AsyncCall;

namespace GalvoDex.StreamTransceiver
{
    /// <summary>
    /// Diese Klasse stellt einen Transceiver für einen oder mehrere Streams zur Verfügung.
    /// </summary>
    internal class cStreamTransceiver
    {
        /// <summary>
        /// Callback-Delegate für einen Received-Notification-Handler.
        /// </summary>
        /// <param name="data">Empfangene Daten</param>
        /// <returns>null - Process Data operation failed, true - Operation erfolgreich, false - Überprüfung erfolglos</returns>
        public delegate bool? dReceiveNotification(List<byte> data);


        /// <summary>
        /// Callback-Delegate für einen Proof-Received-Handler.
        /// </summary>
        /// <param name="data">Empfangene Daten</param>
        /// <param name="tail_data">Bei Composemismatch ggf resteinteilung in die Zieldaten</param>
        /// <returns>null - Response operation failed, true - Response erfolgreich, false - Response Fehlerhaft</returns>
        public delegate bool? dProofReceivedData(List<byte> data, List<byte> tail_data);


        /// <summary>
        /// Callback-Delegate für Error-Handler.
        /// </summary>
        /// <returns>Rückgabewert des Fehlerhandlers</returns>
        public delegate bool dErrorNotification();


        /// <summary>
        /// Die folgenden drei Konstanten dienen in den jeweiligen Threads zu aktiven Wartezyklen.
        /// </summary>
        private const int DEFAULT_TRANSMIT_WAIT = 1;
        /// <summary>
        /// Sleep(0) only gives up the rest of the time slice; pacing comes from ReadByte blocking
        /// up to the read timeout.
        /// </summary>
        private const int DEFAULT_RECEIVE_WAIT = 0;                                                    // So oder so vom Stream abhängig, meist sehr schnell                                                                                             .
        private const int DEFAULT_INVOKATION_WAIT = 1;                                               // Invokationen sollten so schnell wie möglich ausgeführt werden
        

        /// <summary>
        /// Die drei folgenden Konstanten sind für Timeouts für StreamReadService, StreamWriteService und Thread-Joins zuständig.
        /// </summary>
        private const int DEFAULT_READ_TIMEOUT = 100;
        private const int DEFAULT_WRITE_TIMEOUT = 1000;
        /// <summary>
        /// 2000 ms exceeds both the 100 ms read timeout and the 1000 ms write timeout, so a thread
        /// in a stream call on a stream that supports timeouts gets a chance to see its cleared
        /// flag.
        /// </summary>
        private const int DEFAULT_THREAD_JOIN_TIMEOUT = 2000;
      

        /// <summary>
        /// Die folgenden drei Konstanten sind für TransmissionThread/ReceiveThread/Invokationsthread Prioritäten verantwortlich.
        /// </summary>
        private const ThreadPriority TRANSMISSION_PRIORITY = ThreadPriority.Normal;
        /// <summary>
        /// The receive thread runs highest so bytes leave the stream ahead of sending and delivery.
        /// </summary>
        private const ThreadPriority RECEIVE_PRIORITY = ThreadPriority.Highest;
        private const ThreadPriority INVOKATION_PRIORITY = ThreadPriority.AboveNormal;

        
        /// <summary>
        /// Die folgenden vier Member sind für FIFO-TransmitQueue, FIFO-ReceiveQueue, TX-Stream, RX-Stream zuständig.
        /// </summary>
        private Queue<List<byte>> m_transmit_queue;
        private Queue<List<byte>> m_receive_queue;
        private Stream m_transmit_stream;
        private Stream m_receive_stream;

        /// <summary>
        /// Die folgenden drei Member sind für TXEvent, Stream-Error-Notification-Handler und RXData-Lock zuständig.
        /// </summary>
        private AutoResetEvent m_transmit_event;
        private dVoidMethod m_error_data_invokation;
        private Object m_receive_data_invokation_lock;

        /// <summary>
        /// Die folgenden drei Member sind für UserReceiveNotificationCallback, UserProofReceiveCallback und UserErrorNotificationCallback zuständig.
        /// </summary>
        private dReceiveNotification m_receive_notification;
        private dProofReceivedData m_proof_received_data;
        private dErrorNotification m_error_notification;

        /// <summary>
        /// Die folgenden drei Member sind für den Transmit, Receive und Invokation-Thread zuständig.
        /// </summary>
        private Thread m_transmit_thread;
        private Thread m_receive_thread;
        private Thread m_invokation_thread;

        /// <summary>
        /// Die folgenden drei Member sind für die Threadsteuerung und Synchronisierung zuständig.
        /// </summary>
        private volatile bool m_transmit_thread_active;
        private volatile bool m_receive_thread_active;
        private volatile bool m_invokation_thread_active;





        /// <summary>
        /// Diese Methode erzeugt eine Instanz der cStreamTransceiver Klasse.
        /// </summary>
        /// <param name="transmit_stream">Streamdatenquelle</param>
        /// <param name="receive_stream">Streamdatenempfang</param>
        /// <param name="receive_notification">Callback-Notificationmethode für empfangene Daten</param>
        /// <param name="proof_received_data">Callback-Method zur Bestätigung gültiger Framesets</param>
        /// <param name="error_notification">Callback-Notificationmethode für Fehlerdaten</param>
        public cStreamTransceiver(Stream transmit_stream, Stream receive_stream, dReceiveNotification receive_notification, dProofReceivedData proof_received_data, dErrorNotification error_notification)
        {
            // Bytefifos erzeugen
            m_receive_queue = new Queue<List<byte>>();
            m_transmit_queue = new Queue<List<byte>>();

            // Parameter speichern
            m_transmit_stream = transmit_stream;
            m_receive_stream = receive_stream;


            m_transmit_event = new AutoResetEvent(false);
            // Held as a dVoidMethod so the receive thread can pass it to cAsyncCall after its loop
            // ends.
            m_error_data_invokation = ErrorDataInvokation;
            m_receive_data_invokation_lock = new Object();

            m_receive_notification = receive_notification;
            m_proof_received_data = proof_received_data;
            m_error_notification = error_notification;

            // Threadvariablen noch nicht initialisieren
            m_transmit_thread = null;
            m_receive_thread = null;
            m_invokation_thread = null;


            m_transmit_thread_active = false;
            m_receive_thread_active = false;
            m_invokation_thread_active = false;
        }

        /// <summary>
        /// Diese Methode startet ein Transmit/Invokationsthread.
        /// </summary>
        public void StartTransceive()
        {
            // Aktivierungsstates
            bool start_transmit_thread = false;
            // Threads are created and configured first and started together at the end, after
            // every flag, queue and timeout is set.
            bool start_receive_thread = false;
            bool start_invokation_thread = false;

            // Transmission
            if ((m_transmit_stream != null) && (m_transmit_thread == null))
            {
                // Thread erstellen
                m_transmit_thread = new Thread(TransmitThread);
                m_transmit_thread.IsBackground = true;
                m_transmit_thread.Priority = TRANSMISSION_PRIORITY;
                m_transmit_thread.CurrentCulture = CultureInfo.InvariantCulture;

                // ThreadActive flag setzen
                m_transmit_thread_active = true;

                // Event-/Queue resetten
                m_transmit_event.Reset();
                m_transmit_queue.Clear();
                m_transmit_queue.TrimExcess();

                // Writetimeout instalieren
                if (m_transmit_stream.CanTimeout)
                    m_transmit_stream.WriteTimeout = DEFAULT_WRITE_TIMEOUT;

                // Stream flushen
                m_transmit_stream.Flush();

                // Transmitstateset
                start_transmit_thread = true;
            }

            // Receive
            if ((m_receive_stream != null) && (m_receive_thread == null) && (m_proof_received_data!=null))
            {
                // Thread erstellen
                m_receive_thread = new Thread(ReceiveThread);
                // Created only when a proof callback exists, because ReceiveThread calls it for
                // every byte without a null check.
                m_receive_thread.IsBackground = true;
                m_receive_thread.Priority = RECEIVE_PRIORITY;
                m_receive_thread.CurrentCulture = CultureInfo.InvariantCulture;

                // ThreadActive flag setzen
                m_receive_thread_active = true;

                // Event-/Queue resetten
                m_receive_queue.Clear();
                m_receive_queue.TrimExcess();

                // Readtimeout instalieren
                if (m_receive_stream.CanTimeout)
                    m_receive_stream.ReadTimeout = DEFAULT_READ_TIMEOUT;

                // Stream flushen
                m_receive_stream.Flush();

                // TransmitStateSet
                start_receive_thread = true;
            }
            
            // Invokation
            if (m_invokation_thread == null)
            {
                // Thread erstellen
                m_invokation_thread = new Thread(InvokationThread);
                // Created whenever none exists. Without an active receive thread, it dequeues
                // frames but delivers none.
                m_invokation_thread.IsBackground = true;
                m_invokation_thread.Priority = INVOKATION_PRIORITY;
                m_invokation_thread.CurrentCulture = CultureInfo.InvariantCulture;

                // ThreadActive flag setzen
                m_invokation_thread_active = true;

                // TransmitStateSet
                start_invokation_thread = true;
            }



            // Hardwarethread starten
            if (start_transmit_thread) m_transmit_thread.Start();
            if (start_receive_thread) m_receive_thread.Start();
            if (start_invokation_thread) m_invokation_thread.Start();
        }


        /// <summary>
        /// Diese Methode stoppt die interne Transmit/Receive- und Invokationsthreads.
        /// </summary>
        public void StopTransceive()
        {
            // ThreadsInActive flag setzen
            m_transmit_thread_active = false;
            // Flags are cleared before any join so every loop can leave on its next check.
            m_receive_thread_active = false;
            m_invokation_thread_active = false;

            // Thread Joinen (Transmit)
            if (m_transmit_thread != null)
            {
                // Kleine Verzögerung + Join
                try
                {
                    // Wakes a transmit thread blocked in WaitOne with nothing queued, so the join
                    // does not run to its timeout.
                    m_transmit_event.Set();
                    m_transmit_thread.Join(DEFAULT_THREAD_JOIN_TIMEOUT);
                }
                catch
                {
                }
            }

            // Thread Joinen (Receive)
            if (m_receive_thread != null)
            {
                // Kleine Verzögerung + Join
                try
                {
                    // ReadByte returns within the read timeout only if the stream supports
                    // timeouts.
                    m_receive_thread.Join(DEFAULT_THREAD_JOIN_TIMEOUT);
                }
                catch
                {
                }
            }

            // Thread Joinen (Invokation)
            if (m_invokation_thread != null)
            {
                // Kleine Verzögerung + Join
                try
                {
                    m_invokation_thread.Join(DEFAULT_THREAD_JOIN_TIMEOUT);
                }
                catch
                {
                }
            }

            // Thread löschen
            m_transmit_thread = null;
            // Cleared even if a join timed out; a later StartTransceive then creates fresh
            // threads.
            m_receive_thread = null;
            m_invokation_thread = null;
        }

        /// <summary>
        /// Diese Methode dient zum flushen der Streams um im Falle von USB-Datenträgersticks die Fehlermeldung "Access denied" zu entschärfen.
        /// </summary>
        public void FlushStreams()
        {
            // TXStream
            if (m_transmit_stream != null)
            {
                // Read and write threads do not take this lock; it only serialises FlushStreams
                // calls.
                lock (m_transmit_stream)
                {
                    // Flushen falls möglich
                    if (m_transmit_stream != null)
                        m_transmit_stream.Flush();
                }
            }

            // RXStream
            if (m_receive_stream != null)
            {
                lock (m_receive_stream)
                {
                    // Flushen falls möglich
                    if (m_receive_stream != null)
                        m_receive_stream.Flush();
                }
            }
        }

        /// <summary>
        /// Diese Methode überträgt Daten.
        /// </summary>
        /// <param name="data">Datensätze</param>
        /// <returns>true - Daten syntaktisch korrekt verarbeitet, false - Datenstruktur fehlerhaft</returns>
        public bool TransmitData(List <byte> data)
        {
            // Datenstruktur prüfen
            if ((data != null) && (m_transmit_thread_active) && (data.Count > 0))
            {
                // Datensätze in Queue erhöhen
                lock (m_transmit_queue)
                {
                    // Frame addieren
                    m_transmit_queue.Enqueue(data);
                }

                // Transmitevent für etwaiges Datum triggern
                m_transmit_event.Set();

                // Erfolgreich beenden
                return true;
            }

            // Fehlerhaft beenden
            return false;
        }



        /// <summary>
        /// Diese Methode stellt den TransmitThread dar der Datensätze aus der TransmitQueue in den Stream schreibt.
        /// </summary>
        private void TransmitThread()
        {
            // Threadnamen setzen
            Thread.CurrentThread.Name = "API Transmit Thread";

            // Zusätzlicher Steueraspekte für das Eindimensionale-Event
            bool queue_buffer_empty;

            // Loop-Thread
            while (m_transmit_thread_active)
            {
                // Auf Event aus Wartezyklus gehen
                m_transmit_event.WaitOne();

                // Leertest
                queue_buffer_empty = false;

                // Solange Datensätze vorhanden sind verarbeiten
                while (!queue_buffer_empty && m_transmit_thread_active)
                {
                    // Puffer-Dataarray
                    List<byte> tx_data = null;

                    // Queueread mit Exceptionhandler
                    lock (m_transmit_queue)
                    {
                        // Prüfen ob Queue gefüllt
                        if (m_transmit_queue.Count == 0)
                        {
                            // Reset happens under the queue lock, after the queue was seen empty.
                            // TransmitData enqueues under the same lock and calls Set afterwards,
                            // so a frame enqueued after this point always brings its own signal.
                            queue_buffer_empty = true;
                            m_transmit_event.Reset();
                        }
                        else
                        {
                            // Datensätze laden
                            queue_buffer_empty = false;
                            // The write happens outside the lock, so TransmitData is not held up
                            // by a slow stream.
                            tx_data = m_transmit_queue.Dequeue();
                        }
                    }


                    // Byteset schreiben (Exception falls kein Lesen möglich)
                    if ((!queue_buffer_empty) && (tx_data != null) && (tx_data.Count > 0))
                    {
                        // Exceptionhandler setzen
                        try
                        {
	                        // A failed write drops the frame; nothing is resent at this level.
	                        m_transmit_stream.Write(tx_data.ToArray(), 0, tx_data.Count);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            GC.SuppressFinalize(m_transmit_stream);
                        }
                        catch
                        {

                        }

                    }



                    // ThreadSinglecore an andere Threads Resourcen abgeben falls noch im loop
                    if (m_transmit_thread_active)
                        Thread.Sleep(DEFAULT_TRANSMIT_WAIT);
                }
            }
        }

        /// <summary>
        /// Diese Methode stellt den ReceiveThread dar, der eingelesene Datensätze in die ReceiveQueue schreibt.
        /// </summary>
        private void ReceiveThread()
        {
            // Threadnamen setzen
            Thread.CurrentThread.Name = "API Receive Thread";

            // Variablen des Empfangsthreads
            int in_byte = -1;
            bool errored = false;
            List<byte> buffered_data = new List<byte>();
            List<byte> tail_data = new List<byte>();
            bool? return_code;

            // Loop-Thread
            while (m_receive_thread_active)
            {
                // Daten einlesen
                try
                {
                	    // End of stream returns -1 and a timeout throws; both count as no byte,
                	    // and the loop keeps polling.
                	    in_byte = m_receive_stream.ReadByte();
                }
                catch (UnauthorizedAccessException)
                {
                    // Losing access ends the loop for good and triggers the error handler after
                    // it.
                    GC.SuppressFinalize(m_receive_stream);
                    m_receive_thread_active = false;
                    errored = true;
                    in_byte = -1;
                }
                catch
                {
                    // Sonstige Exceptions (z.B. Timeout) gelten als kein empfangenes Byte
                    in_byte = -1;
                }

                // Falls Daten da, Data-Event triggern
                if (in_byte >= 0)
                {
                    // Byte eintragen
                    buffered_data.Add(Convert.ToByte(in_byte));

                    // Eventinvokation ausführen
                    try
                    {
                        // The proof callback sees the whole buffer after every single byte. null
                        // means discard and resynchronise. true means buffered_data holds a
                        // complete frame and tail_data holds bytes that already belong to the next
                        // one. false means keep collecting.
                        return_code = m_proof_received_data(buffered_data, tail_data);
                    }
                    catch
                    {
                        // A throwing callback is handled like null.
                        return_code = null;
                    }

                    // Nullerror?
                    if (!return_code.HasValue)
                    {
                        // On null both lists are emptied, so a bad byte costs the frame in
                        // progress and any tail. On true the finished list object itself goes into
                        // the queue and tail_data becomes the new buffer, so this thread never
                        // touches a queued frame again.
                        buffered_data.Clear();
                        buffered_data.TrimExcess();
                        tail_data.Clear();
                        tail_data.TrimExcess();
                    }
                    else
                    {
                        // Daten invoken falls Event gefüllt ist
                        if (return_code.Value && return_code.HasValue)
                        {
                            // Datenkopie in Datenqueue schieben
                            lock (m_receive_queue)
                            {
                                // Filledbuffer in Lastbuffer-Array transferieren
                                m_receive_queue.Enqueue(buffered_data);
                            }

                            // Wechselspeicher von Last- und Filledbuffer
                            buffered_data = tail_data;

                            // Wegfallener Buffer leeren
                            tail_data = new List<byte>();
                        }
                    }
                }

                // ThreadRelease bei Leertest an andere Threads
                if ((m_receive_thread_active))
                    Thread.Sleep(DEFAULT_RECEIVE_WAIT);
            }

            // Bei Erroredabwicklung von unvorhergesehenen Fehlern (UnauthorizedAccess-Exception)
            if (errored)
            {
                // Parameterloser Async-Aufruf
                IAsyncResult async_result = cAsyncCall.BeginInvoke(m_error_data_invokation);

                // Warten bis zuende
                cAsyncCall.EndInvoke(async_result);
            }
        }

        /// <summary>
        /// Diese Methode stellt den InvokationThread dar, der die ReceiveQueue nach Datensätzen durchsucht und an den AnwendungsHandler gibt.
        /// </summary>
        private void InvokationThread()
        {
            // Threadnamen setzen
            Thread.CurrentThread.Name = "RDI Thread";

            // Datenobjekt lokal
            bool buffer_queue_empty = false;
            List<byte> receive_data = null;

            // Loop-Thread
            while (m_invokation_thread_active)
            {
                // Drains the whole queue before the 1 ms sleep, so bursts are delivered back to
                // back.
                buffer_queue_empty = false;
                receive_data = null;

                while (!buffer_queue_empty && m_invokation_thread_active)
                {
                    // Queueread mit Exceptionhandler
                    lock (m_receive_queue)
                    {
                        // Prüfen ob Queue gefüllt
                        if (m_receive_queue.Count == 0)
                        {
                            buffer_queue_empty = true;
                        }
                        else
                        {
                            // Datensätze laden
                            buffer_queue_empty = false;
                            // The user callback runs outside the queue lock, so a slow handler
                            // does not block enqueuing.
                            receive_data = m_receive_queue.Dequeue();
                        }
                    }





                    // Datenverarbeitung
                    if (!buffer_queue_empty && receive_data!=null && m_receive_notification != null && m_receive_thread_active && receive_data.Count > 0)
                        m_receive_notification(receive_data);
                }
                

                // ThreadSinglecore an andere Threads Resourcen abgeben falls noch im Loop
                if (m_invokation_thread_active)
                    Thread.Sleep(DEFAULT_INVOKATION_WAIT);
            }
        }

        /// <summary>
        /// Diese Methode dient zur asynchronen Bearbeitung des ErrorAnwenderHandlers bei Threadinvokation.
        /// </summary>
        private void ErrorDataInvokation()
        {
            // Threadnamen setzen
            Thread.CurrentThread.Name = "EDI Thread";

            // Data-Error-Event invoken
            if (m_error_notification != null)
            {
                // Callback invoken
                m_error_notification();
                // With a user error callback, the threads are left running.
                return;
            }

            // Transceiverthreads stoppen (Die jeweiligen Threads entsorgen sich somit selbst
            // Wichtig: Dieser Thread muss auf async gelegt werden da es sonst zur Laufzeitexception kommt.

            // Sperren der Threads von innen hervor
            m_transmit_thread_active = false;
            // Threads are only flagged here, not joined: the receive thread waits in EndInvoke for
            // this method, so joining it would never return. Set wakes the transmit thread so it
            // sees its cleared flag.
            m_transmit_event.Set();
            m_receive_thread_active = false;
            m_invokation_thread_active = false;
        }
    }
}
