/*
 * Sends one or more firmware images in sequence to a bootloader over a GalvoDex.cProbitAPI
 * direct-mode connection. The constructor prepares the API and the page buffers. MainThread reads
 * every image into fixed-size pages, connects with the parameters stored by
 * SetConnectionParameters, and blocks until the download ends or TryAbortDownload is called. Each
 * received byte arrives through UpdateStream and drives the Update state machine, which matches
 * text prompts and binary page requests at the tail of m_stream and answers them through SendData.
 * Update, ConnectionLostCallback and MainThread share the active flag and the result, and every
 * step is logged, reported through m_update and saved to a file at the end.
 */
using System;
using System.Collections.Generic;

namespace Bootloader.QuavaRia
{
  public class cBootloaderAT91
  {
    /// <summary>
    /// Milliseconds waited between Uninit and Init after a lost connection.
    /// </summary>
    private const int           startup_sleep_duration = 1000;
    /// <summary>
    /// Milliseconds waited after each disconnect, before the next connect attempt or the end of
    /// MainThread.
    /// </summary>
    private const int           com_close_sleep_duration = 500;

    /// <summary>
    /// States of Update. Their numeric order matters: Update treats any state above
    /// WAIT_FOR_BOOTLOADER as one in which the device may announce the end of a file.
    /// </summary>
    private const int           IDLE =                        0;
    private const int           WAIT_FOR_BOOTLOADER =         1;
    private const int           WAIT_FOR_CONTROLLER_INFO =    2;
    private const int           WAIT_FOR_CONFIRMATION =       3;
    private const int           WAIT_FOR_PAGE_REQUEST =       4;
    private const int           DOWNLOAD_FINISHED =           5;

    private GalvoDex.cProbitAPI                            m_api;
    private List<string>                                    m_filenames;
    private List<int>                                       m_download_levels;
    /// <summary>
    /// One list per firmware file, each with m_max_num_pages buffers of m_page_size bytes; it stays
    /// null if either size is zero.
    /// </summary>
    private List<List<byte[]>>                              m_pages;
    /// <summary>
    /// Pages actually filled for each file; used for the page count sent to the device and for
    /// progress.
    /// </summary>
    private List<int>                                       m_num_pages;
    private int                                             m_max_num_pages;
    private int                                             m_page_size;
    private bool                                            m_download_active;
    private bool                                            m_try_abort;
    private int                                             m_download_state;
    /// <summary>
    /// Received bytes, one char per byte, cleared whenever a prompt or frame has been matched.
    /// </summary>
    private string                                          m_stream = "";
    /// <summary>
    /// Counts "Bootloader is waiting" prompts; the handshake starts on the second one.
    /// </summary>
    private int                                             m_counter;
    /// <summary>
    /// 0 while running or when no outcome was set, 1 when every file succeeded, -1 on failure.
    /// </summary>
    public int                                              m_download_result;
    /// <summary>
    /// Progress within the current file, derived from the last page number requested.
    /// </summary>
    private int                                             m_page_cnt;
    private int                                             m_current_download_file_index = -1;
    public string                                           m_logdata = "";
    private object                                          m_logdata_lock = new object();
    /// <summary>
    /// Set once the level byte has been sent; only after that does a STREAM_LOST event count as a
    /// failure.
    /// </summary>
    private bool                                            m_timeout_exception_valid;
    /// <summary>
    /// Log text of the current file only, checked for "Download successful" when that file
    /// finishes.
    /// </summary>
    private string                                          m_log_split;
    private GalvoDex.cProbitConnectionInfo                 m_connection;
    private string                                          m_pw;
    public dUpdate                                          m_update;


    /// <summary>
    /// m_pages gets one entry per filename present at this moment. The API, passed in or newly
    /// created, is re-initialised, gets ConnectionLostCallback registered and has its stream-lost
    /// timeout muted.
    /// </summary>
    public cBootloaderAT91(List<string> filenames, System.Reflection.Assembly file_embedded_assembly, List<Int32> download_levels, int page_size, int max_num_pages, GalvoDex.cProbitAPI api)
    {
      m_filenames = filenames;
      m_file_embedded_assembly = file_embedded_assembly;
      m_download_levels = download_levels;
      m_page_size = page_size;
      m_max_num_pages = max_num_pages;
      
      // With a zero page size or page count, m_pages stays null. BootloaderAT91_LoadFirmwares then
      // rejects every file in its size check, so the null buffers are never indexed.
      if (m_page_size != 0 && m_max_num_pages != 0)
      {
        m_pages = new List<List<byte[]>>();
        for (int i = 0; i < filenames.Count; i++)
        {
          m_pages.Add(new List<byte[]>());
          for (int j = 0; j < m_max_num_pages; j++)
          {
            m_pages[i].Add(new byte[m_page_size]);
          }
        }
      }
      m_num_pages = new List<int>();
      
      if (api == null)
      {
        m_api = new GalvoDex.cProbitAPI();
      }
      else
      {
        m_api = api;
      }
      m_api.Uninit();
      m_api.Init();
      m_api.AddSpecialReceiveEvent(ConnectionLostCallback);
      m_api.MuteStreamLostTimeout(true);
    }


    /// <summary>
    /// Refused with false while a download is running.
    /// </summary>
    public bool GetProbitList(List<GalvoDex.cProbitConnectionInfo> probit_list)
    {
      if (!m_download_active)
      {
        return m_api.GetProbitList(probit_list);
      }
      return false;
    }

    /// <summary>
    /// Refused with false while a download is running, so the connection cannot change in the
    /// middle of a download.
    /// </summary>
    public bool SetConnectionParameters(GalvoDex.cProbitConnectionInfo connection, string pw)
    {
      if (!m_download_active)
      {
        m_connection = connection;
        m_pw = pw;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Only sets a flag. MainThread's wait loop sees it and leaves after disconnecting.
    /// </summary>
    public void TryAbortDownload()
    {
      if (m_download_active)
      {
        m_try_abort = true;
        lock (m_logdata_lock)
        {
          m_logdata += "Try abort.\r\n";
        }
      }
    }
    
    /// <summary>
    /// step is the page count of all earlier files plus m_page_cnt; max_step is the page count of
    /// all files. Example: page counts 10 and 20, current file 1 and m_page_cnt 5 give step 15 of
    /// 30. Both refs are left untouched when no download is running.
    /// </summary>
    public bool IsActive(ref int step, ref int max_step)
    {
      if (m_download_active)
      {
        step = 0;
        max_step = 0;
        for (int i = 0; i < m_num_pages.Count; i++)
        {
          if (i < m_current_download_file_index)
          {
            step += m_num_pages[i];
          }
          max_step += m_num_pages[i];
        }
        step += m_page_cnt;
      }
      return m_download_active;
    }
    
    public bool IsActive()
    {
      return m_download_active;
    }


    /// <summary>
    /// Runs the whole download and blocks until it ends; the state itself is advanced by
    /// UpdateStream and ConnectionLostCallback.
    /// </summary>
    public void MainThread()
    {
      m_download_active = true;
      m_try_abort = false;
      m_download_result = 0;                  // not done yet
      m_page_cnt = 0;
      m_timeout_exception_valid = false;
      m_log_split = "";
      
      m_logdata = "";
      m_logdata += "-----------------------------------\r\n";
      m_logdata += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
      m_logdata += "-----------------------------------\r\n";

      m_current_download_file_index = 0;

      // All images are read before any connection is made, and one bad file ends the run with the
      // failure message.
      if (BootloaderAT91_LoadFirmwares() && m_api != null)
      {
        while (m_current_download_file_index < m_filenames.Count && !m_try_abort && m_download_active)
        {
          m_counter = 0;
          m_stream = "";
          m_download_state = WAIT_FOR_BOOTLOADER;

          if (m_try_abort == false)
          {
            // A failed connect leaves every flag unchanged, so the loop disconnects, waits and
            // tries again until an abort. Further files use the same connection, because Update
            // returns to WAIT_FOR_BOOTLOADER without clearing m_download_active.
            if (m_api.ConnectToProbitDirectMode(m_connection, m_pw,
                                                115200, null, null,
                                                UpdateStream, true))
            {
              m_api.FlushQueues();
              // Busy-waits until Update or ConnectionLostCallback clears m_download_active, or
              // until an abort is requested.
              while (m_download_active && !m_try_abort)
              {
                System.Threading.Thread.Sleep(1);
              }
              m_download_state = IDLE;
            }
          }
          m_api.DisconnectFromProbit();
          System.Threading.Thread.Sleep(com_close_sleep_duration);
        }
        m_timeout_exception_valid = false;
        // A result of 0 here means nothing set success or failure: either an abort or an exit with
        // no known cause.
        if (m_try_abort && m_download_result == 0)
        {
          m_logdata += "Update aborted.\r\n";
        }
        if (!m_try_abort && m_download_result == 0)
        {
          m_logdata += "Update exited without known reason.\r\n";
        }
        if (m_download_result == 1)
        {
          m_logdata += "Update finished.\r\n";
        }
        if (m_download_result == -1)
        {
          m_logdata += "Update failed.\r\n";
        }
      }
      else
      {
        m_logdata += "Failed to open firmware data.\r\n";
      }
      SaveLog();
      // Cleared only after SaveLog, so a caller polling IsActive sees the end only once the log
      // file has been written.
      m_download_active = false;
    }


    /// <summary>
    /// Receive handler given to ConnectToProbitDirectMode. Each byte becomes one char in the range
    /// 0–255, and the state machine runs once per byte, so a prompt is matched as soon as its last
    /// byte arrives.
    /// </summary>
    private void UpdateStream(byte new_byte, List<byte> frame_data)
    {
      m_stream += System.Convert.ToChar(new_byte);
      Update();
    }


    /// <summary>
    /// STREAM_LOST is ignored until the handshake has started. CONNECTION_LOST always fails the
    /// download and rebuilds the API the way the constructor does, re-registering this callback
    /// after Init.
    /// </summary>
    private void ConnectionLostCallback(GalvoDex.Global.Defines.eProbitAnswerResult result, List<object> parameters)
    {
      if (result == GalvoDex.Global.Defines.eProbitAnswerResult.STREAM_LOST)
      {
        if (m_timeout_exception_valid)
        {
          m_download_result = -1;
          m_download_active = false;
          m_download_state = IDLE;
        }
      }
      else if (result == GalvoDex.Global.Defines.eProbitAnswerResult.CONNECTION_LOST)
      {
        m_download_result = -1;
        m_download_active = false;
        m_download_state = IDLE;
        m_api.Uninit();
        System.GC.Collect();
        System.Threading.Thread.Sleep(startup_sleep_duration);
        m_api.Init();
        m_api.AddSpecialReceiveEvent(ConnectionLostCallback);
        m_api.MuteStreamLostTimeout(true);
      }
    }


    /// <summary>
    /// Each state waits for its prompt at the very end of m_stream, then logs the text, clears it
    /// and replies.
    /// </summary>
    private void Update()
    {
      // From controller info onward, a shutdown or application-start message ends the current
      // file, and the switch below runs DOWNLOAD_FINISHED in this same call.
      if (m_download_state > WAIT_FOR_BOOTLOADER)
      {
        if (ParseStream(STR_SHUTDOWN_BOOTLOADER))
        {
          m_download_state = DOWNLOAD_FINISHED;
        }
        if (ParseStream(STR_STARTING_APPLICATION))
        {
          m_download_state = DOWNLOAD_FINISHED;
        }
      }
      switch (m_download_state)
      {
      case IDLE:
        m_stream = "";
        m_counter = 0;
      break;
      
      case WAIT_FOR_BOOTLOADER:
        if (ParseStream(STR_BOOTLOADER_WAITING))
        {
          // wait for second waiting message
          m_counter++;
          // Keeps the stream from the first waiting prompt onward before logging it, so earlier
          // bytes are dropped.
          m_stream = m_stream.Substring(m_stream.IndexOf(STR_BOOTLOADER_WAITING), m_stream.Length - m_stream.IndexOf(STR_BOOTLOADER_WAITING));
          AddLog(m_stream);
          m_stream = "";
          // On the second prompt the level byte is sent, and from then on a lost stream counts as
          // a failure.
          if (m_counter > 1)
          {
            m_timeout_exception_valid = true;
            SendData(0, m_download_levels[m_current_download_file_index]);
            m_download_state = WAIT_FOR_CONTROLLER_INFO;
          }
        }
      break;

      case WAIT_FOR_CONTROLLER_INFO:
        if (ParseStream(STR_CONTROLLER_INFO_END))
        {
          AddLog(m_stream);
          m_stream = "";
          // Replies with the page count frame for the current file.
          SendData(1, m_num_pages[m_current_download_file_index]);
          m_download_state = WAIT_FOR_CONFIRMATION;
        }
      break;

      case WAIT_FOR_CONFIRMATION:
        if (ParseStream(STR_DOWNLOAD_CONFIRMED))
        {
          AddLog(m_stream);
          m_stream = "";
          m_download_state = WAIT_FOR_PAGE_REQUEST;
        }
      break;

      case WAIT_FOR_PAGE_REQUEST:
        int page = 0;
        if (ParseStream(ref page))
        {
          // The device numbers pages from 64, so the buffer index is page - 64. With 10 pages,
          // page 73 (buffer 9) gives 0 and page 64 gives 9, so the count rises as lower pages are
          // requested.
          m_page_cnt = m_num_pages[m_current_download_file_index] - (page - 64) - 1;
          AddLog(m_stream + "Page " + Convert.ToString(page) + " requested => page send \r\n", true);
          m_stream = "";
          // The state stays put so that further page requests are served until a finish message
          // arrives.
          SendData(2, page);
          m_download_state = WAIT_FOR_PAGE_REQUEST;
        }
      break;
      
      case DOWNLOAD_FINISHED:
        AddLog(m_stream);
        m_stream = "";
        m_counter = 0;
        m_current_download_file_index++;
        m_page_cnt = 0;

        // m_logdata spans every file so far, while m_log_split covers only this one. The file
        // fails unless its own log shows "Download successful".
        if (m_logdata.Contains("Download failed") ||
            !m_log_split.Contains("Download successful"))
        {
          m_download_result = -1;
        }
        if (m_download_result == 0)
        {
          // Further files continue on the same connection from the bootloader prompt. m_counter
          // has been reset, so two prompts are needed again.
          if (m_current_download_file_index < m_filenames.Count)
          {
            m_download_state = WAIT_FOR_BOOTLOADER;
          }
          else
          {
            m_timeout_exception_valid = false;
            // all downloads completed
            m_download_result = 1;
            m_download_active = false;
            m_download_state = IDLE;
          }
        }
        else
        {
          m_timeout_exception_valid = false;
          m_download_active = false;
          m_download_state = IDLE;
        }
        m_log_split = "";
      break;

      default:
        // Any unknown state drops the received text and returns to IDLE.
        m_stream = "";
        m_counter = 0;
        m_download_state = IDLE;
      break;
      }
    }


    /// <summary>
    /// True only when m_stream ends with str. Taking exactly the last str.Length chars turns
    /// Contains into an exact suffix match, and a shorter stream gives false.
    /// </summary>
    private bool ParseStream(string str)
    {
      if (m_stream.Length >= str.Length)
      {
        string s = m_stream.Substring(m_stream.Length - str.Length, str.Length);
        if (s.Contains(str))
        {
          return true;
        }
        return false;
      }
      return false;
    }


    /// <summary>
    /// Recognises a 14-byte request at the end of the stream: DF BE, two bytes that are not
    /// checked, length 8 in little-endian form in bytes 4–5, and the page number in little-endian
    /// form in bytes 6–9, repeated in 10–13. The two copies must agree. Example: 48 00 00 00 gives
    /// page 72. A match is cut from m_stream so that it is not logged as text.
    /// </summary>
    private bool ParseStream(ref int page)
    {
      if (m_stream.Length >= 14)
      {
        char[] data = m_stream.Substring(m_stream.Length - 14, 14).ToCharArray();
        if (Convert.ToByte(data[0]) == 0xDF && Convert.ToByte(data[1]) == 0xBE &&
            Convert.ToByte(data[4]) == 8 && Convert.ToByte(data[5]) == 0 &&
            Convert.ToByte(data[6]) == Convert.ToByte(data[10]) && Convert.ToByte(data[7]) == Convert.ToByte(data[11]) &&
            Convert.ToByte(data[8]) == Convert.ToByte(data[12]) && Convert.ToByte(data[9]) == Convert.ToByte(data[13]))
        {
          page = (Convert.ToInt32(data[9]) << 24) | (Convert.ToInt32(data[8]) << 16) | (Convert.ToInt32(data[7]) << 8) | (Convert.ToInt32(data[6]));
          m_stream = m_stream.Substring(0, m_stream.Length - 14);
          return true;
        }
        return false;
      }
      return false;
    }


    /// <summary>
    /// Task 0 sends a single byte. Tasks 1 and 2 send frames with a two-byte header, a 16-bit
    /// little-endian checksum in bytes 2–3 over all other bytes, a little-endian length, and the
    /// value in little-endian form at both the start and the end of the payload.
    /// </summary>
    private void SendData(int task, int value)
    {
      byte[] data;
      int ii, sum;
      switch (task)
      {
      case 0:
        data = new byte[1];
        // Convert.ToByte throws OverflowException when 0xAA + value falls outside 0–255, so levels
        // must be 85 or less; level 2 sends 0xAC.
        data[0] = Convert.ToByte(0xAA + value);
        m_api.SendDataDirectMode(data);
        break;
      
      case 1:
        data = new byte[14];
        data[0] = 0xCA;
        data[1] = 0xEF;
        data[4] = 8;
        data[5] = 0;
        data[6] = (byte)(value & 0xFF);
        data[7] = (byte)((value >> 8) & 0xFF);
        data[8] = (byte)((value >> 16) & 0xFF);
        data[9] = (byte)((value >> 24) & 0xFF);
        data[10] = (byte)(value & 0xFF);
        data[11] = (byte)((value >> 8) & 0xFF);
        data[12] = (byte)((value >> 16) & 0xFF);
        data[13] = (byte)((value >> 24) & 0xFF);
        // Example for value 3: 0xCA + 0xEF + 8 + 3 + 3 = 455 = 0x01C7, stored as C7 01. Only the
        // low 16 bits are kept.
        sum = data[0] + data[1];
        for (ii = 4; ii < 14; ii++)
        {
          sum += data[ii];
        }
        data[2] = (byte)(sum & 0xFF);
        data[3] = (byte)((sum >> 8) & 0xFF);

        m_api.SendDataDirectMode(data);
      break;
      
      case 2:
        data = new byte[14 + m_page_size];
        data[0] = 0xEC;
        data[1] = 0xFA;
        // The length counts the page data plus the two 4-byte page numbers; for example, 256-byte
        // pages give 264, stored as 08 01.
        data[4] = (byte)((m_page_size + 8) & 0xFF);
        data[5] = (byte)(((m_page_size + 8) >> 8) & 0xFF);
        data[6] = (byte)(value & 0xFF);
        data[7] = (byte)((value >> 8) & 0xFF);
        data[8] = (byte)((value >> 16) & 0xFF);
        data[9] = (byte)((value >> 24) & 0xFF);
        for (ii = 0; ii < m_page_size; ii++)
        {
          // Device page numbers start at 64, so value - 64 selects the buffer.
          data[10 + ii] = m_pages[m_current_download_file_index][value - 64][ii];
        }
        data[14 + m_page_size - 4] = (byte)(value & 0xFF);
        data[14 + m_page_size - 3] = (byte)((value >> 8) & 0xFF);
        data[14 + m_page_size - 2] = (byte)((value >> 16) & 0xFF);
        data[14 + m_page_size - 1] = (byte)((value >> 24) & 0xFF);
        sum = data[0] + data[1];
        for (ii = 4; ii < 14 + m_page_size; ii++)
        {
          sum += data[ii];
        }
        data[2] = (byte)(sum & 0xFF);
        data[3] = (byte)((sum >> 8) & 0xFF);
        for (ii = 14 + m_page_size; ii < data.Length; ii++)
        {
          data[ii] = 0;
        }

        m_api.SendDataDirectMode(data);
      break;
      }
    }


    /// <summary>
    /// Strips NUL chars, appends the text to the full log under the lock and to the per-file log,
    /// then hands the whole log to m_update asynchronously through BeginInvoke.
    /// </summary>
    private void AddLog(string str, bool newline = false)
    {
      string s = "";
      for (int i = 0; i < str.Length; i++)
      {
        char c = Convert.ToChar(str.Substring(i, 1));
        if (Convert.ToByte(c) != 0)
        {
          s += c;
        }
      }
      lock (m_logdata_lock)
      {
        m_logdata += s;
        if (newline)
        {
          m_logdata += "\r\n";
        }
      }
      m_log_split += s;
      if (newline)
      {
        m_log_split += "\r\n";
      }
      if (m_update != null)
      {
        m_update.BeginInvoke(m_logdata, null, null);
      }
    }


    /// <summary>
    /// Appends to "Probit Updater.log" in the current directory; OpenOrCreate plus a seek to the
    /// end keeps the text of earlier runs. Errors while opening or writing are swallowed, so a
    /// failed save never stops MainThread from finishing.
    /// </summary>
    private void SaveLog()
    {
      System.IO.FileStream stream = null;
      try
      {
        // use one single log
        stream = new System.IO.FileStream("Probit Updater.log", System.IO.FileMode.OpenOrCreate);
      }
      catch
      {
        stream = null;
      }
      if (stream != null)
      {
        try
        {
          stream.Seek(0, System.IO.SeekOrigin.End);
          m_logdata += "\r\n\r\n\r\n";
          byte[] log_bytes = System.Text.Encoding.Default.GetBytes(m_logdata);
          stream.Write(log_bytes, 0, log_bytes.Length);
        }
        catch
        {
        }
        stream.Close();
      }
    }
    
    /// <summary>
    /// Prompts are matched only as the exact tail of m_stream, including the CR LF.
    /// </summary>
    private string STR_SHUTDOWN_BOOTLOADER =    "Shutdown bootloader" + Convert.ToChar(13) + Convert.ToChar(10);
    private string STR_STARTING_APPLICATION =   "Starting application" + Convert.ToChar(13) + Convert.ToChar(10);
    private string STR_BOOTLOADER_WAITING =     "Bootloader is waiting" + Convert.ToChar(13) + Convert.ToChar(10);
    private string STR_CONTROLLER_INFO_END =    "Controller information end" + Convert.ToChar(13) + Convert.ToChar(10);
    private string STR_DOWNLOAD_CONFIRMED =     "Download confirmed" + Convert.ToChar(13) + Convert.ToChar(10);
    
    
    private System.Reflection.Assembly  m_file_embedded_assembly;
    
    /// <summary>
    /// Fills m_pages and m_num_pages for each file. Returns false as soon as one file is missing,
    /// empty or larger than m_max_num_pages * m_page_size, and also for a null or empty list.
    /// </summary>
    private bool BootloaderAT91_LoadFirmwares()
    {
      m_num_pages.Clear();
      // page size independend updater
      if (m_filenames != null)
      {
        if (m_filenames.Count > 0)
        {
          for (int m = 0; m < m_filenames.Count; m++)
          {
            m_num_pages.Add(0);
            bool file_found = false;
            System.IO.Stream read_file_ptr = null;
            try
            {
              // Each name is tried first as a manifest resource of the given assembly, or of the
              // executing assembly when none was given, and then as a file path.
              if (m_file_embedded_assembly == null)
              {
                m_file_embedded_assembly = System.Reflection.Assembly.GetExecutingAssembly();
              }
              read_file_ptr = m_file_embedded_assembly.GetManifestResourceStream(m_filenames[m]);
              file_found = (read_file_ptr != null);
            }
            catch
            {
              file_found = false;
            }
            if (!file_found)
            {
              try
              {
                read_file_ptr = new System.IO.FileStream(m_filenames[m], System.IO.FileMode.Open, System.IO.FileAccess.Read);
                file_found = (read_file_ptr != null);
              }
              catch
              {
                file_found = false;
              }
            }
            if (file_found)
            {
              read_file_ptr.Seek(0, System.IO.SeekOrigin.Begin);
              int file_length = Convert.ToInt32(read_file_ptr.Length);
              if (file_length > 0 && file_length <= (m_max_num_pages * m_page_size))
              {
                int str_idx = 0;
                int current_page = 0;
                while (str_idx < file_length)
                {
                  // clear with zeros
                  for (int i = 0; i < m_pages[m][current_page].Length; i++)
                  {
                    m_pages[m][current_page][i] = 0x00;
                  }

                  if (str_idx + m_page_size <= file_length)
                  {
                    read_file_ptr.Seek(str_idx, System.IO.SeekOrigin.Begin);
                    read_file_ptr.Read(m_pages[m][current_page], 0, m_page_size);
                  }
                  else
                  {
                    read_file_ptr.Seek(str_idx, System.IO.SeekOrigin.Begin);
                    read_file_ptr.Read(m_pages[m][current_page], 0, file_length - str_idx); // last page
                  }
                  str_idx += m_page_size;
                  current_page++;
                }
                read_file_ptr.Close();
                if (current_page <= m_max_num_pages)
                {
                  m_num_pages[m] = current_page;
                }
                else
                {
                  return false;
                }
              }
              else
              {
                read_file_ptr.Close();
                return false;
              }
            }
            else
            {
              return false;
            }
          } // for (int m = 0; m < m_filenames.Count; m++)
          return true;
        }
        return false;
      }
      return false;
    }
  }
}
