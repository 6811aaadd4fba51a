using System.Collections.Generic;

using MeasurementAPI.Global.Defines;

using SupportLibrary.List;

namespace MeasurementAPI.RS232
{
  /// <summary>
  /// rs232 anwendung rahmen
  /// </summary>
  public class cRS232Frame
  {
    /// <summary>
    /// rs232 kommandos
    /// </summary>
    public enum eRS232Command
    {
      /// <summary>
      /// unbekannt
      /// </summary>
      UNKNOWN = -1,

      /// <summary>
      /// reinroutierung auf daten
      /// </summary>
      DATA = 0
    }

    //
    // member
    //
    /// <summary>
    /// rahmen kommando
    /// </summary>
    public eRS232Command m_command = eRS232Command.UNKNOWN;

    /// <summary>
    /// rahmen parameter
    /// </summary>
    public object[] m_parameters;

    /// <summary>
    /// rahmen länge
    /// </summary>
    public int m_frame_length;

    //
    // construction, destruction
    //
    /// <summary>
    /// konstruktor: rahmen
    /// </summary>
    /// <param name="command">RS232 kommando</param>
    /// <param name="parameters">kommando parameter</param>
    public cRS232Frame(eRS232Command command,params object[] parameters)
    {
      m_command = command;
      m_parameters = parameters;
    }

    //
    // static methodes to create a frame
    //
    /// <summary>
    /// erzeugt einen anwendung rahmen
    /// </summary>
    /// <param name="command">RS232 kommando</param>
    /// <param name="parameters">kommando parameter</param>
    /// <returns>rahmen (null wenn nicht möglich)</returns>
    public static cRS232Frame CreateCommand(eRS232Command command,params object[] parameters)
    {
      if (command == eRS232Command.UNKNOWN) return null;
      return new cRS232Frame(command,parameters);
    }

    //
    // methodes
    //

    //
    // raw bytes
    //
    /// <summary>
    /// liste mit den bytes aus dem anwendung rahmen
    /// </summary>
    /// <param name="list">liste</param>
    public void ToBytes(List<byte> list)
    {
      if (list != null)
      {
        switch (m_command)
        {
          case eRS232Command.DATA:
          {
            if (m_parameters != null && m_parameters.Length==1 && m_parameters[0]!=null)
            {
              if (m_parameters[0].GetType()==typeof(byte[]))
              {
                list.AddRange((byte[])m_parameters[0]);
              }
              else if (m_parameters[0].GetType()==typeof(List<byte>))
              {
                list.AddRange(((List<byte>)m_parameters[0]).ToArray());
              }
            }
          } break;
        }
      }
    }

    //
    // get minmal length of frame
    //
    /// <summary>
    /// minimal länge die mindestens im protokoll vorhanden sein muss, damit die daten ausgewertet werden können,
    /// </summary>
    /// <returns>frame mindest länge</returns>
    public static int GetMinLength()
    {
      return 1;
    }

    //
    // decode protocol frame
    //
    /// <summary>
    /// auswertung von daten in den protokoll-frame
    /// </summary>
    /// <param name="list">list mit daten</param>
    /// <param name="remove_data">daten aus der liste entfernen </param>
    /// <param name="enough_data">liste hat genügend daten</param>
    /// <param name="checksum_error">checksum error</param>
    /// <returns>null wenn kein rahmen erzeugt wurde</returns>
    public static cRS232Frame FromBytes(List<byte> list,bool remove_data,ref bool enough_data,ref bool checksum_error)
    {
      enough_data = false;
      checksum_error = false;
      if (list != null && list.Count >= GetMinLength())
      {
        enough_data = true;
        List<byte> data = cList<byte>.CopyList(list,0,GetMinLength());
        if (remove_data) { list.RemoveRange(0,GetMinLength()); }
        cRS232Frame frame = new cRS232Frame(eRS232Command.DATA,data);
        frame.m_frame_length = data.Count;
        return frame;
      }
      return null;
    }

    //
    // answer state
    //
    /// <summary>
    /// pfade antort pfad
    /// </summary>
    /// <returns>eMeasurementAnswerResult result</returns>
    public eMeasurementAnswerResult GetAnswerResult()
    {
      switch (m_command)
      {
        case eRS232Command.DATA:       return eMeasurementAnswerResult.OK;
      }
      return eMeasurementAnswerResult.UNKNOWN;
    }

    /// <summary>
    /// gibt die daten des kommandos zurück
    /// </summary>
    public List<byte> GetData()
    {
      List<byte> daten = new List<byte>();
      switch (m_command)
      {
        case eRS232Command.DATA:       
        {
          if (m_parameters.Length == 1 && m_parameters[0]!=null)
          {
            if (m_parameters[0].GetType() == typeof(byte[]))
            {
              daten.AddRange((byte[])m_parameters[0]);
            }
            else
            if (m_parameters[0].GetType() == typeof(List<byte>))
            {
              daten.AddRange(((List<byte>)m_parameters[0]).ToArray());
            }
          }
        } break;
      }
      return daten;
    }

  }
}
