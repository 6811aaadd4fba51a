using System;
using System.Collections.Generic;
using System.IO;
using GalvoDex.Global.Defines;
using GalvoDex.StreamTransceiver;
using SupportLibrary.List;

namespace GalvoDex.Communication
{
    /// <summary>
    /// Diese Klasse managed einen Verbindung zu einem API-Gerät (Schnittstelle zwischen API und Gerät).
    /// </summary>
    internal class cProbitCommunication
    {
        /// <summary>
        /// Delegate eines API-Empfangsdata-Handlers.
        /// </summary>
        /// <param name="frame">Empfangener Frame</param>
        public delegate bool dProbitReceiveFrame(cProbitFrame frame);


        /// <summary>
        /// Gibt an, ob der Stream inditialisiert ist.
        /// </summary>
        private bool m_stream_initialized;

        /// <summary>
        /// Callback-Methode zu einem API-Empfangs-Handler.
        /// </summary>
        private dProbitReceiveFrame m_api_frame_receive_callback;

        /// <summary>
        /// Callback-Methode zu einem API-Direktempfangs-Handler.
        /// </summary>
        private dProbitDirectReceive m_api_direct_receive_callback;

        /// <summary>
        /// Verwaltet die Verbindung zu einem Gerät.
        /// </summary>
        private cStreamTransceiver m_stream_transceiver;

        /// <summary>
        /// Zähler für Checksum-Errors
        /// </summary>
        private int m_checksum_error_counter;

        /// <summary>
        /// Zähler für Syncfehler
        /// </summary>
        private int m_sync_counter;



        /// <summary>
        /// Diese Methode initialisiert einen übergebenen Stream zum Senden und Empfangen von Daten.
        /// </summary>
        /// <param name="stream">Stream, der zum Senden und Empfangen genutzt werden soll</param>
        /// <param name="api_frame_receive_callback">Callback-Methode eines API-Frame-Empfangshandlers</param>
        /// <param name="error_callback">Callback-Methode eines API-Comunication-Error-Handlers</param>
        /// <param name="api_direct_receive_callback">Callback-Methode eines API-Direktempfangs-Handlers</param>
        /// <returns>true - Comunication erfolgreich initialisiert, false - Comunication konnte nicht initialisiert werden</returns>
        public bool InitTransceiver(Stream stream, dProbitReceiveFrame api_frame_receive_callback, cStreamTransceiver.dErrorNotification error_callback, dProbitDirectReceive api_direct_receive_callback)
        {
            // Aufräumen falls bereits eine Verbindung aktiv ist
            UninitTransceiver();

            // Sicherheitsabfrage ob der Stream überhaupt existiert
            if (stream != null)
            {
                // Callback zwischenspeichern
                m_api_frame_receive_callback = api_frame_receive_callback;
                // Both callbacks are stored before the transceiver is built and started.
                // m_stream_initialized is set only after StartTransceive, so until then both
                // receive handlers return null for any data that arrives.
                m_api_direct_receive_callback = api_direct_receive_callback;
                
                // StreamTransceiver initialisieren.
                m_stream_transceiver = new cStreamTransceiver(stream, stream, ReceiveCallback, ProofReceiveCallback, error_callback);

                // Stream aktivieren
                m_stream_transceiver.StartTransceive();

                // Initialzustandsmaskierung setzten
                m_stream_initialized = true;

                // Erfolgreich beenden
                return true;
            }

            // Fehlerhaft beenden
            return false;
        }


        /// <summary>
        /// Diese Methode sorgt dafür, dass beendet destroyed werden kann ohne einen Fehler zu melden.
        /// </summary>
        /// <returns>true - Aufräumen erfolgreich</returns>
        public bool UninitTransceiver()
        {
            // Callback löschen
            m_api_frame_receive_callback = null;
            // Callbacks are cleared before the transceiver is stopped. Any frame still handled
            // during shutdown is then not forwarded, because both handlers check for null before
            // invoking.
            m_api_direct_receive_callback = null;


            // Stream deaktivieren
            if(m_stream_transceiver != null)
                m_stream_transceiver.StopTransceive();

            // Streamobjekt löschen
            m_stream_transceiver = null;

            // Initialzustandsmaskierung löschen
           m_stream_initialized = false;

            // Erfolgreich beenden
            return true;
        }

        /// <summary>
        /// Diese Methode sorgt dafür, dass beendet destroyed werden kann ohne einen Fehler zu melden wenn eine unbehandelte Exception eine Kommunikationsverletzung hinterließ.
        /// </summary>
        /// <returns>true - Aufräumen erfolgreich</returns>
        public bool ExceptionUninitTransceiver()
        {
            // Callback löschen
            m_api_frame_receive_callback = null;
            // This runs the same steps as UninitTransceiver and also suppresses the transceiver's
            // finalizer. Any cleanup it still needs therefore rests on StopTransceive alone.
            m_api_direct_receive_callback = null;


            // Stream deaktivieren
            if (m_stream_transceiver != null)
                m_stream_transceiver.StopTransceive();

            // Finalisierung unterdrücken falls noch vorhanden
            if (m_stream_transceiver != null)
                GC.SuppressFinalize(m_stream_transceiver);

            // Streamobjekt löschen
            m_stream_transceiver = null;

            // Initialzustandsmaskierung löschen
            m_stream_initialized = false;

            // Erfolgreich beenden
            return true;
        }


        /// <summary>
        /// Diese Methode veranlasst die Streams des Transceivers zu flushen um im Falle von USB-Storage-Streams keinen Fehler zu erhalten.
        /// </summary>
        /// <returns>true - Flush wurde ausgeführt, false - Flush konnte nicht ausgeführt werden</returns>
        public bool FlushTransceiver()
        {
            // Bei Initialisierung flushen
            if(m_stream_transceiver != null)
            {
                // A flush is only possible while a transceiver exists, so this returns false
                // before InitTransceiver and after either uninit method.
                m_stream_transceiver.FlushStreams();

                // true only means the flush was requested; it does not report how the streams
                // handled it.
                return true;
            }

            // Fehlerhaft beenden
            return false;
        }


        /// <summary>
        /// Diese Methode sendet Daten über den verbundenen Stream.
        /// </summary>
        /// <param name="data">Liste mit zu sendenden Daten</param>
        /// <returns>true - Daten korrekt übergeben, false - Hardware nicht verbunden, oder Daten falsch</returns>
        public bool SendData(List<byte> data)
        {
            // Daten einspeisen falls Hardware verbunden
            return ((m_stream_transceiver != null) && m_stream_transceiver.TransmitData(data));
        }


        /// <summary>
        /// Diese Methode sendet Daten über den verbundenen Stream.
        /// </summary>
        /// <param name="data">Array mit zu sendenden Daten</param>
        /// <returns>true - Daten korrekt übergeben, false - Hardware nicht verbunden, oder Daten falsch</returns>
        public bool SendData(byte[] data)
        {
            // Prüfen ob Datensätze korrekt sind
            if (data != null)
            {
                // Daten konvertieren
                List<byte> local_data = cList<byte>.CreateList(data);

                // Daten einspeisen falls Hardware verbunden
                if (m_stream_transceiver != null)
                    return m_stream_transceiver.TransmitData(local_data);
            }

            // Fehlerhaft beenden
            return false;
        }


        /// <summary>
        /// Diese Methode überprüft ob die übergebenen Daten ein gültiger Frame sind.
        /// </summary>
        /// <param name="data">Empfangene Daten</param>
        /// <param name="tail_data">Zielliste für Daten hinter einem erkannten Frame</param>
        /// <returns>null - Daten ungültig oder Stream nicht initialisiert, true - Frame erkannt, false - kein Frame erkannt</returns>
        private bool? ProofReceiveCallback(List<byte> data, List<byte> tail_data)
        {
            // Prüfen ob Empfangsobjekt gültig und der Stream initialisiert ist
            if ((data != null) && (tail_data != null) && m_stream_initialized)
            {
                // Variable zum Speichern des letzten Bytes
                byte? last_byte = null;

                // Letztes Byte merken wenn verfügbar
                if (data.Count > 0)
                    last_byte = data[data.Count - 1];

                // Frame erkannt
                bool frame_detected = false;

                // Frame konvertieren
                while ((data.Count > 0) && (!frame_detected))
                {
                    // Maskierungsvariablen Initialisieren
                    bool enough_data = false;
                    // Each pass tries to parse a frame at the head of the buffer. If none is found
                    // but enough bytes were there, one leading byte is dropped and counted as a
                    // sync error, and the search goes on. Checksum errors are counted per attempt,
                    // so one corrupt frame can raise the counter more than once as the search
                    // moves through it.
                    bool checksum_error = false;

                    // Datenbytes konvertieren
                    cProbitFrame result_frame = cProbitFrame.FromBytes(data, false, out enough_data, out checksum_error);

                    // Fehlerzähler inkrementieren wenn Checksum-Error
                    if (checksum_error) m_checksum_error_counter++;

                    // Frame konvertiert
                    if (result_frame != null)
                    {
                        // A frame ends the search. SplitList moves every byte past m_frame_length
                        // into tail_data, so data keeps only the frame. For example, 12 buffered
                        // bytes with an 8-byte frame leave 8 in data and move 4 to tail_data. The
                        // direct-receive callback later copies data after this split, so it sees
                        // only the frame bytes, or null when no frame was found.
                        frame_detected = true;

                        // Nachdatensätze vorhanden?
                        SplitList(data, tail_data, result_frame.m_frame_length);
                    }
                    else
                    {
                        // Sync aufgefallen wenn keine weiteren Gültigen Daten vorhanden
                        if (!enough_data)
                            break;

                        // Syncfehlerzähler inkrementieren
                        m_sync_counter++;

                        // Erstes Byte löschen
                        data.RemoveAt(0);
                    }
                }

                // Daten für den Direktempfang
                List<byte> send_data;

                // Debugauswertung aktiv
                if ((last_byte != null) && (m_api_direct_receive_callback != null))
                {
                    // Listenvariable leeren
                    send_data = null;

                    // Bei erkanntem Frame Framedaten kopieren
                    if (frame_detected)
                        send_data = cList<byte>.CopyList(data);

                    // Invokation einleiten
                    m_api_direct_receive_callback(last_byte.Value, send_data);
                }

                // Ergebnis der Framesuche zurückgeben
                return frame_detected;
            }

            // Fehlerhaft beenden
            return null;
        }


        /// <summary>
        /// Diese Methode reagiert auf einen Empfangs-Frame der überprüft und ggf auch konvertiert werden kann.
        /// </summary>
        /// <param name="data">Erkannte Datasets</param>
        /// <returns>true - Verarbeitung OK, false - Verarbeitung konnte nicht ausgeführt werden, null - Daten ungültig oder Stream nicht initialisiert</returns>
        private bool? ReceiveCallback(List<byte> data)
        {
            // Prüfen ob Empfangsobjekt gültig und der Stream initialisiert ist
            if ((data != null) && m_stream_initialized)
            {
                // Dummy-Variable initalisieren
                bool enough_data = true;
                // Only the frame result matters here. enough_data and checksum_error are not used,
                // and no counter is raised, so checksum and sync errors are counted only in
                // ProofReceiveCallback.
                bool checksum_error = false;

                // Frame prüfen und bei Erfülllung konvertieren
                cProbitFrame frame = cProbitFrame.FromBytes(data, true, out enough_data, out checksum_error);

                // Frame Checken
                if (frame != null)
                {
                    // Frame an den Empfangshandler weitergeben
                    if (m_api_frame_receive_callback != null)
                        return m_api_frame_receive_callback(frame);

                    // Empfangsoperation erfolgreich ausgeführt
                    return true;
                }

                // Fehlerhaft beenden
                return false;
            }

            // Fehlerhaft beenden
            return null;
        }

        /// <summary>
        /// Diese Methode splittet Daten einer Liste nach der gewünnschten Länge auf.
        /// </summary>
        /// <param name="data">Datenquelle</param>
        /// <param name="tail_data">Zieldatenliste</param>
        /// <param name="length">Zu splittende Länge</param>
        /// <returns>true - Splitt-Vorgang ausgeführt</returns>
        private bool SplitList(List<byte> data, List<byte> tail_data, int length)
        {
            // Prüfen ob Daten überhaupt Splitabhängig sind
            if ((data != null) && (tail_data != null) && (data.Count > 0) && (length > 0))
            {
                // Nachdaten in Zielliste kopieren
                cList<byte>.CopyList(data, length, tail_data);

                // Nachdaten aus Datenquelle entfernen
                data.RemoveRange(length, data.Count - length);

                // TrimExcess
                data.TrimExcess();
                // Both lists shed the capacity left over from the split, since data may have grown
                // large while bytes piled up.
                tail_data.TrimExcess();
            }

            // Erfolgreich beenden
            return true;
        }

        /// <summary>
        /// Diese Methode löscht alle Communication-Zähler.
        /// </summary>
        public void ClearCommunicationCounter()
        {
            // Zähler löschen
            m_checksum_error_counter = 0;
            // This is the only place the counters are reset. InitTransceiver and the uninit
            // methods leave them as they are, so they keep counting across reconnects.
            m_sync_counter = 0;
        }

        /// <summary>
        /// Diese Methode gibt den aktuellen Stand der Communication-Zähler zurück.
        /// </summary>
        /// <param name="checksum_errors">Checksumfehlerzähler</param>
        /// <param name="sync">Syncfehlerzähler</param>
        public void GetCommunicationCounter(ref int checksum_errors, ref int sync)
        {
            // Zählerstände einlesen
            sync = m_sync_counter;
            // Both ref arguments are always overwritten, whatever they held before. The values are
            // a snapshot of the totals since the last ClearCommunicationCounter call.
            checksum_errors = m_checksum_error_counter;
        }
    }
}
