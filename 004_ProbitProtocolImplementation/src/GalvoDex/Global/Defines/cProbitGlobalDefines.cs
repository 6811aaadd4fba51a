using System.Collections.Generic;

namespace GalvoDex.Global.Defines
{
    /// <summary>
    /// Delegatenstruktur bei empfangenen Daten.
    /// </summary>
    /// <param name="result">Ergebnis der Operation</param>
    /// <param name="parameters">Zusätzliche Parameter</param>
    public delegate void dProbitReceive(eProbitAnswerResult result, List<object> parameters);

    /// <summary>
    /// Delegatenstruktur bei direkt empfangenen Daten.
    /// </summary>
    /// <param name="new_byte">Zusätzliches Datenbyte des Frames</param>
    /// <param name="frame_data">Aktuell beinhaltete Frameliste</param>
    public delegate void dProbitDirectReceive(byte new_byte, List<byte> frame_data);


    /// <summary>
    /// Enumeration der Ergebnisse der einzelnen API-Transaktionen.
    /// </summary>
    public enum eProbitAnswerResult
    {
        /// <summary>
        /// Ungültiges Ergebnis
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// Zeitüberschreitung der empfangenenen Antwort.
        /// </summary>
        TIMEOUT = -2,

        /// <summary>
        /// Frame auf der Gegenseite verloren.
        /// </summary>
        PACKET_LOST = -3,

        /// <summary>
        /// Puffer zerstört.
        /// </summary>
        STREAM_LOST = -4,

        /// <summary>
        /// Verbindungsabbruch.
        /// </summary>
        CONNECTION_LOST = -5,

        /// <summary>
        /// Replikator hat komplett gebootet.
        /// </summary>
        BOOT_COMPLETE = -6,

        /// <summary>
        /// Es kommen gerade Debug-Daten im Kanal.
        /// </summary>
        DEBUG_DATA = -7,

        /// <summary>
        /// Status ist OK.
        /// </summary>
        OK = 0,

        /// <summary>
        /// Der Replikator konnte den Befehl nicht ausführen und meldet das auch.
        /// </summary>
        EXECUTION_ERROR,

        /// <summary>
        /// Das Gerät meldet eine Statusänderung.
        /// </summary>
        UPDATE
    };

    /// <summary>
    /// Enumeration der Ergebnisse der einzelnen API-Operationen.
    /// </summary>
    public enum eProbitResult
    {
        /// <summary>
        /// Ungültiges Ergebnis
        /// </summary>
        UNKNOWN = -1,


        /// <summary>
        /// Status ist OK.
        /// </summary>
        OK = 0,

        /// <summary>
        /// Der Replikator konnte den Befehl nicht ausführen und meldet das auch.
        /// </summary>
        EXECUTION_ERROR
    };

    /// <summary>
    /// Enumeration der Hardware-Typen basierend auf den Hardware-ID-Markierungen.
    /// </summary>
    public enum eHardwareDeviceType
    {
        /// <summary>
        /// Ungültiger Device-Typ.
        /// </summary>
        PROBIT_UNKNOWN = 0,

        /// <summary>
        /// QuavaRia.
        /// </summary>
        QUAVARIA = 1,

        /// <summary>
        /// CalviLor.
        /// </summary>
        CALVILOR = 2,

        /// <summary>
        /// Probit Diagnostic.
        /// </summary>
        PROBIT_DIAGNOSTIC = 3,

        /// <summary>
        /// Probit Sniffer.
        /// </summary>
        PROBIT_SNIFFER = 4,

        /// <summary>
        /// Probit Lab2.
        /// </summary>
        PROBIT_LAB2 = 5
    }



    /// <summary>
    /// Enumeration der physikalischen Schnittstellen.
    /// </summary>
    public enum ePhysicalLayerType
    {
        /// <summary>
        /// Physikalische Layer-Mechanismen unbekannt.
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// Physikalische Schnittstellen als Serieller Port.
        /// </summary>
        COMPORT = 0,

        /// <summary>
        /// Physikalische Schnittstellen als Bluetooth.
        /// </summary>
        BLUETOOTH
    }
}
