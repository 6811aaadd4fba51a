using System;
using System.IO;
using System.Collections.Generic;

using MeasurementAPI.Global.Defines;
using MeasurementAPI.StreamTransceiver;

using SupportLibrary.List;

namespace MeasurementAPI.BGLIB
{
  /// <summary>
  /// BGLIB Kommunication
  /// </summary>
  class cBGLIBCommunication : iMeasurementCommunication
  {
    //
    // member
    //
    private cStreamTransceiver m_stream_transceiver;
    private bool m_stream_initialized;
    private dMeasurementFrameReceive m_api_frame_receive_callback;
    private dMeasurementDirectReceive m_api_direct_receive_callback;
    private int m_checksum_error_counter;
    private int m_sync_counter;

    //
    // methodes
    //

    //
    // interface methodes: transceiver
    //
    /// <summary>
    /// BGLIB transceiver initialisieren
    /// </summary>
    /// <param name="stream">streams</param>
    /// <param name="api_frame_receive_callback">api frame empfangs funktion</param>
    /// <param name="error_callback">api error funktion</param>
    /// <param name="api_direct_receive_callback">api direkt empfangs funktion</param>
    /// <returns>true=erfolgreich </returns>
    public bool InitTransceiver(Stream stream,dMeasurementFrameReceive api_frame_receive_callback,cStreamTransceiver.dErrorNotification error_callback,dMeasurementDirectReceive api_direct_receive_callback)
    {
      // Stops any earlier transceiver and clears the callbacks first, so a second call never
      // leaves two transceivers running. With a null stream the old transceiver is still gone and
      // false is returned.
      UninitTransceiver();
      if (stream != null)
      {
        m_api_frame_receive_callback  = api_frame_receive_callback;
        m_api_direct_receive_callback = api_direct_receive_callback;
        m_stream_transceiver = new cStreamTransceiver(stream,stream,ReceiveCallback,ProofReceiveCallback,error_callback);
        m_stream_transceiver.StartTransceive();
        // This is set only after the transceiver has started. Until then both receive callbacks
        // return null.
        m_stream_initialized = true;
        return true;
      }
      return false;
    }

    /// <summary>
    /// BGLIB transceiver beenden
    /// </summary>
    /// <returns>true=erfolgreich </returns>
    public bool UninitTransceiver()
    {
      // The callbacks are cleared before the transceiver stops, so nothing is handed to the
      // application while it shuts down. Always returns true, even when nothing was initialised.
      m_api_frame_receive_callback = null;
      m_api_direct_receive_callback = null;
      if (m_stream_transceiver != null) { m_stream_transceiver.StopTransceive(); }
      m_stream_transceiver = null;
      m_stream_initialized = false;
      return true;
    }

    /// <summary>
    /// BGLIB transceiver beenden
    /// </summary>
    /// <returns>true=erfolgreich </returns>
    public bool ExceptionUninitTransceiver()
    {
      m_api_frame_receive_callback = null;
      m_api_direct_receive_callback = null;
      if (m_stream_transceiver != null) { m_stream_transceiver.StopTransceive(); }
      // Differs from UninitTransceiver only in suppressing the transceiver's finalizer.
      if (m_stream_transceiver != null) { System.GC.SuppressFinalize(m_stream_transceiver); }
      m_stream_transceiver = null;
      m_stream_initialized = false;
      return true;
    }

    /// <summary>
    /// BGLIB transceiver flushen
    /// </summary>
    /// <returns>true=erfolgreich </returns>
    public bool FlushTransceiver()
    {
      if (m_stream_transceiver != null)
      {
        m_stream_transceiver.FlushStreams();
        return true;
      }
      return false;
    }

    /// <summary>
    /// anwendungsdaten an das gerät austransferieren
    /// </summary>
    /// <param name="data">transfer daten</param>
    /// <returns>true=erfolgreich </returns>
    public bool SendData(List<byte> data)
    {
      if (m_stream_transceiver != null)
      {
        return m_stream_transceiver.TransmitData(data);
      }
      return false;
    }

    /// <summary>
    /// anwendungsdaten an das gerät austransferieren
    /// </summary>
    /// <param name="data">transfer daten</param>
    /// <returns>true=erfolgreich </returns>
    public bool SendData(byte[] data)
    {
      if (data != null)
      {
        List<byte> transmit_data = cList<byte>.CreateList(data);
        if (m_stream_transceiver != null)
        {
          return m_stream_transceiver.TransmitData(transmit_data);
        }
      }
      return false;
    }


    /// <summary>
    /// benachrichtigt das das gerät die messung beendete
    /// </summary>
    /// <returns>true=erfolgreich </returns>
    public bool MeasureStopNotification()
    {
      return true;
    }

    /// <summary>
    /// transceiver vorbereiten
    /// </summary>
    public void ClearCommunicationCounter()
    {
      m_checksum_error_counter = 0;
      m_sync_counter = 0;
    }

    /// <summary>
    /// transceiver counter lesen
    /// </summary>
    /// <param name="checksum_errors">prüfsummen fehler</param>
    /// <param name="sync">sync fehler</param>
    public void GetCommunicationCounter(ref int checksum_errors,ref int sync)
    {
      sync = m_sync_counter;
      checksum_errors = m_checksum_error_counter;
    }

    //
    // callback methodes from stream transceiver
    //
    private Nullable<bool> ProofReceiveCallback(List<byte> data,List<byte> tail_data)
    {
      // ist der stream schon benutzbar ?
      if (data != null && tail_data != null && m_stream_initialized)
      {
        // letzten rohen daten byte jedes empfangs mit dem api senden
        Nullable<byte> last_raw_data_byte = null;
        // Taken before the loop, because the loop drops leading bytes and cuts data down to the
        // frame.
        if (data.Count>0) { last_raw_data_byte = data[data.Count-1]; }

        bool received_frames_found;

        //
        // frame auswerten
        //
        received_frames_found = false;
        // Stops at the first frame. Returns null when the state is not usable, true when a frame
        // now starts data, and false when too few bytes remain.
        while (data.Count>0 && received_frames_found==false)
        {
          bool enough_data = false;
          bool checksum_error = false;
          cBGLIBFrame frame = cBGLIBFrame.FromBytes(data,false,ref enough_data,ref checksum_error);
          // A checksum error is counted whether or not a frame comes back.
          if (checksum_error) { m_checksum_error_counter++; }
          // frame gefunden ?
          if (frame != null)
          {
            // The frame is decoded with remove_data false, so its bytes stay at the start of data
            // and SplitList cuts off what follows.
            received_frames_found = true;
            // liste anpassen
            SplitList(data,tail_data,frame.m_frame_length);

          }
          // zuwenig daten ?
          else
          {
            if (enough_data==false)
            {
              // Too few bytes for a frame: all of them are kept untouched for a later call.
              break;
            }
            else
            {
              m_sync_counter++;
              // Drops one byte and retries, so decoding resynchronises on the next start position.
              data.RemoveAt(0);
            }
          }
        }
        // rohe empfangs daten durchreichen
        // ist die anwendung angemeldet ?
        if (last_raw_data_byte != null && m_api_direct_receive_callback != null)
        {
          List<byte> data_copy = null;
          // Here data holds only the frame bytes. Without a frame the application gets null
          // instead.
          if (received_frames_found) { data_copy = cList<byte>.CopyList(data); }
          // Called for every receive with at least one byte, whether or not a frame was found.
          m_api_direct_receive_callback(last_raw_data_byte.Value,data_copy);
        }

        //
        // rückgabe ok
        //
        return received_frames_found;
      }

      //
      // rückgabe fehlerhaft
      //
      return null;
    }


    //
    // callback methodes from stream transceiver
    //
    private Nullable<bool> ReceiveCallback(List<byte> data)
    {
      // ist der stream schon benutzbar ?
      if (data != null && m_stream_initialized)
      {
        //
        // frame auswerten
        //

        bool enough_data = false;
        bool checksum_error = false;
        // Returns null when not initialised and false when no frame is decoded. Otherwise it
        // returns the application's result, or true when no application callback is set.
        cBGLIBFrame frame = cBGLIBFrame.FromBytes(data,true,ref enough_data,ref checksum_error);
        if (frame != null)
        {
          // ist die anwendung angemeldet ?
          if (m_api_frame_receive_callback != null)
          {
            return m_api_frame_receive_callback(frame);
          }
          return true;
        }

        //
        // rückgabe: fehlerhaft
        //
        return false;
      }

      //
      // rückgabe: fehlerhaft, weil zustand falsch ist
      //
      return null;
    }

    /// <summary>
    /// Requires length &lt;= data.Count, because RemoveRange throws otherwise. Example: 12 bytes
    /// with length 9 leave 9 in data. Always returns true; with a null list, empty data or a length
    /// of 0 nothing changes.
    /// </summary>
    private bool SplitList(List<byte> data,List<byte> tail_data,int length)
    {
      // backup to tail
      if (data != null && tail_data != null && data.Count>0 && length>0)
      {
        cList<byte>.CopyList(data,length,tail_data);
        data.RemoveRange(length,data.Count-length);
        data.TrimExcess();
        tail_data.TrimExcess();
      }

      return true;
    }
  }
}
