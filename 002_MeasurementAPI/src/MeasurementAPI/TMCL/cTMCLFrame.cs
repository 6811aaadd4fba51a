using System;
using System.Collections.Generic;

using MeasurementAPI.Global.Defines;

namespace MeasurementAPI.TMCL
{
  /// <summary>
  /// TMCL anwendung rahmen
  /// </summary>
  public class cTMCLFrame
  {
    /// <summary>
    /// TMCL kommandos
    /// </summary>
    public enum eTMCLCommand
    {
      /// <summary>
      /// unbekannt
      /// </summary>
      UNKNOWN = -1,

      /// <summary>
      /// anweisung angenommen
      /// </summary>
      ACKNOWLEDGE = 0xFFFF,

      /// <summary>
      /// anweisung abgewiessen
      /// </summary>
      NOT_ACKNOWLEDGE = 0xFFFE,

      /// <summary>
      /// bewegen: rechts starten
      /// </summary>
      ROTATE_RIGHT = 0x0001,

      /// <summary>
      /// bewegen: links starten
      /// </summary>
      ROTATE_LEFT = 0x0002,

      /// <summary>
      /// bewegen: stoppen
      /// </summary>
      STOP_MOVEMENT = 0x0003,

      /// <summary>
      /// bewegen: zum punkt
      /// </summary>
      MOVE_TO_POSITION = 0x0004,

      /// <summary>
      /// parameter schreiben
      /// </summary>
      SET_AXIS_PARAMETER = 0x0005,

      /// <summary>
      /// parameter lesen
      /// </summary>
      GET_AXIS_PARAMETER = 0x0006,

      /// <summary>
      /// global parameter schreiben
      /// </summary>
      SET_GLOBAL_PARAMETER = 0x0009,

      /// <summary>
      /// global parameter lesen
      /// </summary>
      GET_GLOBAL_PARAMETER = 0x000A,

    }

    //
    // member
    //
    /// <summary>
    /// rahmen kommando
    /// </summary>
    public eTMCLCommand m_command = eTMCLCommand.UNKNOWN;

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
    /// <param name="command">TMCL kommando</param>
    /// <param name="parameters">kommando parameter</param>
    public cTMCLFrame(eTMCLCommand command, params object[] parameters)
    {
      // The array is stored as passed. ToBytes unboxes it later, so byte positions must hold boxed
      // bytes and value positions boxed Int32, or the casts throw InvalidCastException.
      m_command = command;
      m_parameters = parameters;
    }

    //
    // static methodes to create a frame
    //
    /// <summary>
    /// erzeugt einen anwendung rahmen
    /// </summary>
    /// <param name="command">TMCL kommando</param>
    /// <param name="parameters">kommando parameter</param>
    /// <returns>rahmen (null wenn nicht möglich)</returns>
    public static cTMCLFrame CreateCommand(eTMCLCommand command, params object[] parameters)
    {
      // Only UNKNOWN is rejected here. A wrong parameter count shows up only in ToBytes, which
      // then writes nothing.
      if (command == eTMCLCommand.UNKNOWN) { return null; }
      return new cTMCLFrame(command,parameters);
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
      // Only the low 8 bits of the command code go out. ACKNOWLEDGE and NOT_ACKNOWLEDGE reach the
      // default case and are never written.
      byte command = Convert.ToByte((int)m_command & 255);
      byte module = 0;
      byte motor = 0;
      byte type = 0;
      Int32 value = 0;
      Int32 cksum = 0;

      if (list != null)
      {
        bool parameters_ok = true;
        switch (m_command)
        {
          case (eTMCLCommand.ROTATE_RIGHT):
          case (eTMCLCommand.ROTATE_LEFT):
          {
            // A null array or a wrong parameter count returns with the list untouched and no error
            // signalled.
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 2) { return; }
            module = (byte)m_parameters[0];
            motor = 0;
            type = 0;
            value = (Int32)m_parameters[1];
          } break;

          case (eTMCLCommand.STOP_MOVEMENT):
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 1) { return; }
            module = (byte)m_parameters[0];
            motor = 0;
            type = 0;
            value = 0;
          } break;

          case (eTMCLCommand.MOVE_TO_POSITION):
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 4) { return; }
            // Order here is module, type, motor, value, while SET_GLOBAL_PARAMETER takes module,
            // motor, type, value.
            module = (byte)m_parameters[0];
            type = (byte)m_parameters[1];
            motor = (byte)m_parameters[2];
            value = (Int32)m_parameters[3];

            // type must be 0..2, and motor may be non-zero only when type is 2. Otherwise nothing
            // is written.
            if (type > 2) { return; } // 2 bedeutet bereich 0..2
            if (type < 2 && motor > 0) { return; }
          } break;

          case (eTMCLCommand.SET_AXIS_PARAMETER):
          case (eTMCLCommand.GET_AXIS_PARAMETER):
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 3) { return; }
            module = (byte)m_parameters[0];
            motor = 0;
            type = (byte)m_parameters[1];
            value = (Int32)m_parameters[2];
          } break;

          case (eTMCLCommand.SET_GLOBAL_PARAMETER):
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 4) { return; }
            module = (byte)m_parameters[0];
            motor = (byte)m_parameters[1];
            type = (byte)m_parameters[2];
            value = (Int32)m_parameters[3];
          } break;

          case (eTMCLCommand.GET_GLOBAL_PARAMETER):
          {
            if (m_parameters == null) { return; }
            if (m_parameters.Length != 3) { return; }
            module = (byte)m_parameters[0];
            motor = (byte)m_parameters[1];
            type = (byte)m_parameters[2];
            value = 0;
          } break;

          default :
          {
            parameters_ok = false;
          } break;
        }

        if (parameters_ok)
        {
          // Nine bytes go out: module, command, type, motor, the value big-endian, then the
          // checksum.
          list.Add(module);
          list.Add(command);
          list.Add(type);
          list.Add(motor);
          // Masking keeps each part in 0..255, so Convert.ToByte never overflows. A negative value
          // goes out as two's complement, e.g. -1 as FF FF FF FF.
          list.Add(Convert.ToByte((value>>24)&255));
          list.Add(Convert.ToByte((value>>16)&255));
          list.Add(Convert.ToByte((value>>8)&255));
          list.Add(Convert.ToByte((value>>0)&255));
          // Sums only the eight bytes just added, so the list may already hold earlier data.
          // Example: module 1, ROTATE_RIGHT and value 500 give 01 01 00 00 00 00 01 F4, with
          // checksum 0xF7 (247).
          for (int i=0;i<8;i++) { cksum += list[list.Count-1-i]; }
          list.Add(Convert.ToByte(cksum&255));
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
      // Replies always have this fixed length, so the minimum is also the full frame length.
      return 9;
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
    public static cTMCLFrame FromBytes(List<byte> list,bool remove_data,ref bool enough_data,ref bool checksum_error)
    {
      byte cksum;
      enough_data = false;
      checksum_error = false;
      if (list != null)
      {
        if (list.Count >= GetMinLength())
        {
          enough_data = true;
          int protocol_frame_length = GetMinLength();
          cksum = 0;
          // Adding into a byte wraps modulo 256, which matches the low byte of the sum that
          // ToBytes writes.
          for (int i=0;i<protocol_frame_length-1;i++) { cksum += list[i]; }
          if (list[protocol_frame_length-1]==cksum)
          {
            // Reply layout: reply address, module, status, command, value big-endian, checksum.
            byte reply_address = list[0];
            byte module   = list[1];
            byte status   = list[2];
            byte command  = list[3];
            // A top byte of 0x80 or more gives a negative value.
            Int32 value   = (list[4]<<24) | (list[5]<<16) | (list[6]<<8) | list[7];
            // Bytes are removed only for a valid checksum. On a checksum error nothing is
            // consumed, and the caller has to drop bytes itself.
            if (remove_data) { list.RemoveRange(0,protocol_frame_length); }

            // Only status 100 counts as acknowledged; any other status gives NOT_ACKNOWLEDGE.
            // Parameters are reply address, module, status and command as boxed bytes, then value
            // as a boxed Int32.
            if (status==100)
            {
              cTMCLFrame frame = new cTMCLFrame(eTMCLCommand.ACKNOWLEDGE,reply_address,module,status,command,value);
              frame.m_frame_length = 9;
              return frame;
            }
            else
            {
              cTMCLFrame frame = new cTMCLFrame(eTMCLCommand.NOT_ACKNOWLEDGE,reply_address,module,status,command,value);
              frame.m_frame_length = 9;
              return frame;
            }
          }
          else
          {
            // enough_data stays true, so a bad checksum can be told apart from a short buffer.
            checksum_error = true;
            return null;
          }
        }
        else
        {
          enough_data = false;
          return null;
        }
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
      // Only decoded replies give OK or EXECUTION_ERROR. Frames built for sending give UNKNOWN.
      switch (m_command)
      {
        case eTMCLCommand.ACKNOWLEDGE : return eMeasurementAnswerResult.OK;
        case eTMCLCommand.NOT_ACKNOWLEDGE : return eMeasurementAnswerResult.EXECUTION_ERROR;
      }
      return eMeasurementAnswerResult.UNKNOWN;
    }

  }
}
