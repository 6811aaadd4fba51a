using System;
using System.Collections.Generic;

using MeasurementAPI.Global.Defines;

namespace MeasurementAPI.BGLIB
{
  /// <summary>
  /// BGLIB anwendung rahmen
  /// </summary>
  public class cBGLIBFrame
  {
    /// <summary>
    /// BGLIB kommandos
    /// </summary>
    public enum eBGLIBCommand
    {
      /// <summary>
      /// unbekannt
      /// </summary>
      UNKNOWN = -1,

      /// <summary>
      /// acknowledge
      /// </summary>
      ACKNOWLEDGE = 0,

      /// <summary>
      /// not acknowledge
      /// </summary>
      NOT_ACKNOWLEDGE,

      /// <summary>
      /// discovery: start scan
      /// </summary>
      BLE_DISCOVER_START_SCAN,

      /// <summary>
      /// discovery: stop scan
      /// </summary>
      BLE_DISCOVER_STOP_SCAN,

      /// <summary>
      /// discovery: scan response
      /// </summary>
      BLE_DISCOVER_SCAN_RESPONSE,

      /// <summary>
      /// discovery: set scan timing parameters
      /// </summary>
      BLE_DISCOVER_SET_SCAN_TIMINGS
    }

    //
    // member
    //
    /// <summary>
    /// rahmen kommando
    /// </summary>
    public eBGLIBCommand m_command = eBGLIBCommand.UNKNOWN;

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
    /// <param name="command">BGLIB kommando</param>
    /// <param name="parameters">kommando parameter</param>
    public cBGLIBFrame(eBGLIBCommand command, params object[] parameters)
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
    /// <param name="command">BGLIB kommando</param>
    /// <param name="parameters">kommando parameter</param>
    /// <returns>rahmen (null wenn nicht möglich)</returns>
    public static cBGLIBFrame CreateCommand(eBGLIBCommand command,params object[] parameters)
    {
      if (command == eBGLIBCommand.UNKNOWN) return null;
      return new cBGLIBFrame(command,parameters);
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
          case eBGLIBCommand.BLE_DISCOVER_START_SCAN:
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 1) { return; }
            list.Add(32);
            list.Add(1);
            list.Add(3);
            list.Add(2);
            list.Add(Convert.ToByte((int)m_parameters[0]&0xFF));
          } break;

          case eBGLIBCommand.BLE_DISCOVER_STOP_SCAN:
          {
            list.Add(32);
            list.Add(0);
            list.Add(3);
            list.Add(3);
          } break;

          case eBGLIBCommand.BLE_DISCOVER_SET_SCAN_TIMINGS:
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 3) { return; }
            list.Add(32);
            list.Add(5);
            list.Add(3);
            list.Add(22);
            list.Add(Convert.ToByte((int)m_parameters[0] & 0xFF));
            list.Add(Convert.ToByte(((int)m_parameters[1]>>0) & 0xFF));
            list.Add(Convert.ToByte(((int)m_parameters[1]>>8) & 0xFF));
            list.Add(Convert.ToByte(((int)m_parameters[2]>>0) & 0xFF));
            list.Add(Convert.ToByte(((int)m_parameters[2]>>8) & 0xFF));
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
      return 4;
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
    public static cBGLIBFrame FromBytes(List<byte> list,bool remove_data,ref bool enough_data,ref bool checksum_error)
    {
      enough_data = false;
      checksum_error = false;
      if (list != null && list.Count >= GetMinLength())
      {
        enough_data = true;
        int frame_minimal_length = 4;
        int payload_length = list[1];
        if (list.Count >= payload_length + frame_minimal_length)
        {
          if (list[0]==0x20 && payload_length==2 && list[2]==0x03 && list[3]==0x02)
          {
            if (list[4]==0x00 && list[5]==0x00)
            {
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.ACKNOWLEDGE,null);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
            else
            {
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.NOT_ACKNOWLEDGE,null);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
          }
          else
          if (list[0]==0x20 && payload_length==2 && list[2]==0x03 && list[3]==0x03)
          {
            if (list[4]==0x00 && list[5]==0x00)
            {
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.ACKNOWLEDGE,null);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
            else
            {
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.NOT_ACKNOWLEDGE,null);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
          }
          else
          if (list[0]==0x20 && payload_length==2 && list[2]==0x03 && list[3]==0x16)
          {
            if (list[4]==0x00 && list[5]==0x00)
            {
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.ACKNOWLEDGE,null);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
            else
            {
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.NOT_ACKNOWLEDGE,null);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
          }
          else
          if (list[0]==0xA0 && payload_length>=11 && list[2]==0x03 && list[3]==0x00)
          {
            Int32 rssi = list[4]; if (rssi>=128) { rssi -= 256; }
            byte packet_type = list[5];
            byte[] bt_address = new byte[]{ list[6],list[7],list[8],list[9],list[10],list[11] };
            byte address_type = list[12];
            byte bond = list[13];
            byte data_length = list[14];
            if (payload_length==data_length+11)
            {
              byte[] data = new byte[data_length];
              for (int i=0;i<data_length;i++) { data[i] = list[15+i]; }
              if (remove_data) { list.RemoveRange(0,payload_length+frame_minimal_length); }
              cBGLIBFrame frame = new cBGLIBFrame(eBGLIBCommand.BLE_DISCOVER_SCAN_RESPONSE,rssi,packet_type,bt_address,address_type,bond,data);
              frame.m_frame_length = payload_length+frame_minimal_length;
              return frame; 
            }
          }
          else
          {
            return null;
          }
        }
        else
        {
          enough_data = false;
          return null;
        }
      }
      else
      {      
        return null;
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
        case eBGLIBCommand.ACKNOWLEDGE :
        case eBGLIBCommand.BLE_DISCOVER_SCAN_RESPONSE: return eMeasurementAnswerResult.OK;
        case eBGLIBCommand.NOT_ACKNOWLEDGE : return eMeasurementAnswerResult.EXECUTION_ERROR;
      }
      return eMeasurementAnswerResult.UNKNOWN;
    }

    /// <summary>
    /// gibt die gemessene rssi zurück
    /// </summary>
    /// <returns>rssi (null wenn nicht vorhanden)</returns>
    public Nullable<Int32> GetRSSI(ref byte[] bt_address, ref string name)
    {
      Nullable<Int32> rssi = null;
      switch (m_command)
      {
        case eBGLIBCommand.BLE_DISCOVER_SCAN_RESPONSE:
        {
          try { rssi = (Int32)m_parameters[0]; }
          catch { rssi = null; }
          try { bt_address = (byte[])m_parameters[2]; }
          catch { bt_address = null; }
          // advertising data: [length][type][data] structures, the name is the complete (0x09) or shortened (0x08) local name
          name = null;
          try
          {
            byte[] data = (byte[])m_parameters[5];
            for (int i=0;i+1<data.Length && data[i]>0;i+=data[i]+1)
            {
              if (data[i+1]==0x09 || (data[i+1]==0x08 && name==null)) { name = System.Text.Encoding.UTF8.GetString(data,i+2,data[i]-1); }
            }
          }
          catch { name = null; }
        } break;
      }
      return rssi;
    }
  }
}
