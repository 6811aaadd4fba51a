/*
 * Finds serial ports that may host measurement instruments and opens one of them as a stream.
 * ScanPorts queries WMI twice, first for plug-and-play entries whose caption holds a COM name and
 * then for serial port names. Each candidate port is opened briefly at the default settings, sent
 * an identification query, and recorded from its reply in m_comport_device_info. DoDeviceDiscovery
 * turns that list into connection entries whose index is the host_id that ConnectTo later takes,
 * so the code needs Init, then GetConnectionList, then ConnectTo in that order. ConnectTo applies
 * the stored baud rate, parity and handshake to one reused SerialPort and returns its BaseStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;

using MeasurementAPI.COMPort.Classes;
using MeasurementAPI.StreamTransceiver;
using MeasurementAPI.Global.Defines;

namespace MeasurementAPI.COMPort
{
    /// <summary>
    /// Keeps one SerialPort for the live connection, reused across ConnectTo calls; scanning uses
    /// separate short-lived SerialPort objects that are closed after each probe.
    /// </summary>
    internal class cCOMPort
    {
        #region - - - - - - Const - - - - - -

        /// <summary>
        /// ConnectTo accepts host_pin only when its length is at most this value, so only an empty
        /// string passes.
        /// </summary>
        private const uint MAX_HOST_PIN_LENGTH = 0;
        private const int MAX_DISCOVERABLE_HOSTS = -1;

        private const ePhysicalLayerType PHYSICAL_LAYER_TYPE = ePhysicalLayerType.COMPORT;

        private const int DEFAULT_BAUDRATE = 9600;
        private const Parity DEFAULT_PARITY = Parity.None;
        private const int DEFAULT_DATA_BITS = 8;
        private const StopBits DEFAULT_STOP_BITS = StopBits.One;
        private const Handshake DEFAULT_HANDSHAKE = Handshake.None;
        private const bool DEFAULT_DTR_ENABLE = true;
        private const bool DEFAULT_RTS_ENABLE = false;

        private const int DEFAULT_WRITE_BUFFER_SIZE = 16 * 1024;
        private const int DEFAULT_READ_BUFFER_SIZE = 16 * 1024;

        /// <summary>
        /// Milliseconds a probe waits after the query before reading; also used as the probe's
        /// ReadTimeout.
        /// </summary>
        private const int CHECKING_DURATION = 500;
        /// <summary>
        /// Minimum reply length in characters for a probed port to count as active; for example, a
        /// 4-character reply leaves m_device_is_active false.
        /// </summary>
        private const int CHECKING_LENGTH = 5;
        /// <summary>
        /// Extra wait in milliseconds before a second read when the first reply matched none of the
        /// known identification texts.
        /// </summary>
        private const int OBSERVE_CHECKING_DURATION = 1500;
       

        #endregion
        #region - - - - - - Member - - - - - -

        /// <summary>
        /// Null until Init, then reused by every ConnectTo; ExceptionDisconnect swaps in a new
        /// object.
        /// </summary>
        private SerialPort m_comport_client;
        /// <summary>
        /// Rebuilt by each ScanPorts; positions in this list are the host_id values handed out by
        /// DoDeviceDiscovery and read by ConnectTo.
        /// </summary>
        private List<cCOMPortDeviceInfo> m_comport_device_info;
        private string m_comport_name;
        /// <summary>
        /// Parity, baud rate and handshake are only stored here and take effect on the next
        /// ConnectTo, not on a port that is already open.
        /// </summary>
        private Parity m_parity;
        private int m_baudrate;
        private Handshake m_handshake;

        private bool m_is_initialized;

        #endregion

        #region - - - - - - Constructors - - - - - -

        public cCOMPort(int baudrate)
        {
            m_comport_client = null;
            m_comport_device_info = new List<cCOMPortDeviceInfo>();
            m_comport_name = "";
            
            // Zero or negative falls back to DEFAULT_BAUDRATE, the same rule SetBaudrate uses.
            if (baudrate <= 0)
            {
                m_baudrate = DEFAULT_BAUDRATE;
            }
            else
            {
                m_baudrate = baudrate;
            }
            m_parity = Parity.None;
            m_handshake = Handshake.None;

            m_is_initialized = false;
        }

        ~cCOMPort()
        {
            this.Disconnect();
        }

        #endregion

        #region - - - - - - Methods - - - - - -

        #region - - - - - Control - - - - -

        /// <summary>
        /// Creates the SerialPort once; later calls keep the same object and return true.
        /// Discovery, ConnectTo and GetStream do nothing until this has run.
        /// </summary>
        public bool Init()
        {
            if (!m_is_initialized)
            {
                m_comport_client = new SerialPort();

                m_is_initialized = true;
            }
            
            return m_is_initialized;
        }

        public bool GetConnectionList(List<cMeasurementConnectionInfo> connection_list)
        {
            return DoDeviceDiscovery(connection_list);
        }

        /// <summary>
        /// host_id indexes the list from the last GetConnectionList; with no discovery yet the list
        /// is empty and the result is null.
        /// </summary>
        public Stream ConnectTo(int host_id, string host_pin)
        {
            if (m_comport_client != null && m_is_initialized)
            {
                // Any open port is closed first; if it still reports open, the call returns null
                // instead of reconfiguring a live port.
                if (!this.Disconnect())
                {
                    return null;
                }
                // An out-of-range host_id or a non-empty host_pin gives null.
                if (host_id >= 0 && host_id < m_comport_device_info.Count && host_pin.Length <= MAX_HOST_PIN_LENGTH)
                {
                    m_comport_name = m_comport_device_info[host_id].m_device_comport_name;
                    m_comport_client.PortName = m_comport_name;
                    m_comport_client.BaudRate = m_baudrate;
                    m_comport_client.Parity = m_parity;
                    m_comport_client.DataBits = DEFAULT_DATA_BITS;
                    m_comport_client.StopBits = DEFAULT_STOP_BITS;
                    m_comport_client.Handshake = m_handshake;
                    m_comport_client.DtrEnable = DEFAULT_DTR_ENABLE;
                    // RTS is reset to its default on every connect, so a value set with SetRTS
                    // does not survive a reconnect.
                    m_comport_client.RtsEnable = DEFAULT_RTS_ENABLE;

                    m_comport_client.WriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
                    m_comport_client.ReadBufferSize = DEFAULT_READ_BUFFER_SIZE;

                    // Failures in Open, such as a port that is absent or held elsewhere, are
                    // swallowed and end in null.
                    try
                    {
                        m_comport_client.Open();

                        if (m_comport_client.IsOpen)
                        {
                            return m_comport_client.BaseStream;
                        }
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when there is no port object, or when the port reports closed after Close;
        /// an exception from Close is ignored and the IsOpen check decides.
        /// </summary>
        public bool Disconnect()
        {
            if (m_comport_client != null)
            {
                try
                {
                    m_comport_client.Close();
                }
                catch { }
                return !m_comport_client.IsOpen;
            }

            return true;
        }

        /// <summary>
        /// Drops the current SerialPort without calling Close and puts a fresh, unopened one in its
        /// place. m_is_initialized stays true, so ConnectTo can run again; the result is always
        /// true.
        /// </summary>
        public bool ExceptionDisconnect()
        {
            if (m_comport_client != null)
            {
                // Asks the runtime not to run the finalizer of the SerialPort object being
                // dropped.
                GC.SuppressFinalize(m_comport_client);
                // It's no good from the logical point of view here, but we can delete the object away.
            }

            if (m_comport_client != null)
            {
                m_comport_client = new SerialPort();  // Reinitialize the object
            }

            return true;
        }

        public bool IsConnected()
        {
            return m_comport_client != null && m_is_initialized && m_comport_client.IsOpen;
        }

        #endregion

        #region - - - - Getter & Setter - - - -

        /// <summary>
        /// Takes effect on the next ConnectTo; for example, SetBaudrate(0) followed by ConnectTo
        /// opens at 9600.
        /// </summary>
        public void SetBaudrate(int baudrate)
        {
            if (baudrate <= 0)
            {
                m_baudrate = DEFAULT_BAUDRATE;
            }
            else
            {
                m_baudrate = baudrate;
            }
        }

        /// <summary>
        /// Null restores DEFAULT_PARITY; the value is used from the next ConnectTo on.
        /// </summary>
        public void SetParity(Parity? parity)
        {
            if (!parity.HasValue)
            {
                m_parity = DEFAULT_PARITY;
            }
            else
            {
                m_parity = parity.Value;
            }
        }

        /// <summary>
        /// Null restores DEFAULT_HANDSHAKE; the value is used from the next ConnectTo on.
        /// </summary>
        public void SetHandshake(Handshake? handshake)
        {
            if (!handshake.HasValue)
            {
                m_handshake = DEFAULT_HANDSHAKE;
            }
            else
            {
                m_handshake = handshake.Value;
            }
        }

        /// <summary>
        /// Acts only on an open port and is not stored, so ConnectTo later sets RTS back to its
        /// default.
        /// </summary>
        public void SetRTS(bool enable)
        {
            if (m_comport_client != null && m_comport_client.IsOpen)
            {
                m_comport_client.RtsEnable = enable;
            }
        }

        /// <summary>
        /// Returns null before Init, while the port is closed, or when reading IsOpen or BaseStream
        /// throws.
        /// </summary>
        public Stream GetStream()
        {
            if (m_comport_client != null && m_is_initialized)
            {
                try
                {
                    if (m_comport_client.IsOpen)
                    {
                        return m_comport_client.BaseStream;
                    }
                }
                catch { }
            }

            return null;
        }

        #endregion

        #region - - - - - Internals - - - - -

        /// <summary>
        /// Returns false and leaves connection_list untouched before Init, while the port is open,
        /// or when the list is null. Otherwise it rescans and appends entries without clearing what
        /// the caller already put in the list.
        /// </summary>
        private bool DoDeviceDiscovery(List<cMeasurementConnectionInfo> connection_list)
        {
            if (m_comport_client != null && connection_list != null && m_is_initialized && !m_comport_client.IsOpen)
            {
                this.ScanPorts();

                // Create Connectionlist
                cMeasurementConnectionInfo s_con_info;

                for (int i = 0; i < m_comport_device_info.Count; i++)
                {
                    // Index i is the position in m_comport_device_info that ConnectTo reads for
                    // the same host_id.
                    s_con_info = new cMeasurementConnectionInfo(ePhysicalLayerType.COMPORT, i, m_comport_device_info[i].m_device_name, m_comport_device_info[i].m_device_comport_name, m_comport_device_info[i].m_device_comport_in_use);
                    connection_list.Add(s_con_info);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Probe for entries from the WMI port-name table, where the port name arrives separately
        /// from the device name. It returns whether the device was a candidate, not whether it
        /// answered, so a candidate whose port cannot be opened is still reported.
        /// </summary>
        private bool CheckCOMPortForNoProbit(cCOMPortDeviceInfo comport_device_info, string device_name, string comport_name)
        {
            if (comport_device_info != null)
            {
                bool check_device;

                // A device name containing any of these four identifiers is never probed, and the
                // method returns false for it.
                if (device_name.Contains("FTDIBUS\\VID_0403+PID_D043"))
                {
                    check_device = false;
                }
                else if (device_name.Contains("FTDIBUS\\VID_0403+PID_D044"))
                {
                    check_device = false;
                }
                else if (device_name.Contains("FTDIBUS\\VID_0403+PID_D045"))
                {
                    check_device = false;
                }
                else if (device_name.Contains("FTDIBUS\\VID_0403+PID_D046"))
                {
                    check_device = false;
                }
                else
                {
                    check_device = cMeasurementConnectionInfo.IsPossibleMeasurementDevice(device_name);
                }

                if (check_device)
                {
                    comport_device_info.m_device_comport_name = comport_name;
                    // The port stays marked in use unless the Open below succeeds, so a port that
                    // cannot be opened keeps this flag true.
                    comport_device_info.m_device_comport_in_use = true;
                    comport_device_info.m_device_is_active = false;

                    // A throwaway port, separate from m_comport_client, so probing never touches
                    // the connection's settings; it is closed at the end of the method.
                    SerialPort sc = new SerialPort();

                    sc.PortName = comport_name;
                    sc.BaudRate = DEFAULT_BAUDRATE;
                    sc.Parity = DEFAULT_PARITY;
                    sc.DataBits = DEFAULT_DATA_BITS;
                    sc.StopBits = DEFAULT_STOP_BITS;
                    sc.Handshake = DEFAULT_HANDSHAKE;
                    sc.DtrEnable = DEFAULT_DTR_ENABLE;
                    sc.RtsEnable = DEFAULT_RTS_ENABLE;

                    sc.WriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
                    sc.ReadBufferSize = DEFAULT_READ_BUFFER_SIZE;
                    sc.ReadTimeout = CHECKING_DURATION; // Mono: ReadExisting() waits for data forever without it

                    try
                    {
                        sc.Open();
                        comport_device_info.m_device_comport_in_use = false;
                    }
                    catch { }

                    if (sc.IsOpen)
                    {
                        string buffer = "";
                        try
                        {
                            // Sends the query, pauses 100 ms, sends the line ending, then waits
                            // CHECKING_DURATION before taking whatever has arrived. Each opened
                            // port therefore costs at least about 600 ms.
                            sc.Write("*IDN?");
                            sc.BaseStream.Flush();
                            Thread.Sleep(100);
                            sc.Write("\r\n");
                            sc.BaseStream.Flush();
                            Thread.Sleep(CHECKING_DURATION);
                            buffer = sc.ReadExisting();

                            if (buffer.Length >= CHECKING_LENGTH)
                            {
                                comport_device_info.m_device_is_active = true;


                                // The first matching text decides the name, so the order of these
                                // checks matters when a reply contains more than one.
                                if (buffer.Contains("FLUKE, 8808A"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.FLUKE_8808A.ToString();
                                }
                                else  if (buffer.Contains("FLUKE, 45"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.FLUKE_8846A.ToString();
                                }
                                else if (buffer.Contains("TEKTRONIX,TDS 2014"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.TEKTRONIX_TDS2014.ToString();
                                }
                                else if (buffer.Contains("KORADKA3005P"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.KORAD_KA3005P.ToString();
                                }
                                else if (this.IsExtechSDL400(buffer))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.EXTECH_SDL400.ToString();
                                }
                                else
                                {
                                    // No known text matched, so wait another 1.5 s and read again,
                                    // testing only the framed-byte pattern. The new read replaces
                                    // the first reply rather than adding to it; if it also fails,
                                    // the name keeps whatever value it already had.
                                    Thread.Sleep(OBSERVE_CHECKING_DURATION);
                                    buffer = sc.ReadExisting();
                                    if (this.IsExtechSDL400(buffer))
                                    {
                                        comport_device_info.m_device_name = eHardwareDeviceType.EXTECH_SDL400.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // A reply shorter than CHECKING_LENGTH, including none at all,
                                // leaves the port inactive.
                                comport_device_info.m_device_is_active = false;
                            }
                        }
                        catch { }
                    }
                    if (sc != null)
                    {
                        try
                        {
                            sc.Close();
                        }
                        catch { }
                    }

                }

                return check_device;
            }
            return false;
        }

        /// <summary>
        /// Probe for plug-and-play captions, which must contain "COM". It skips devices that
        /// IsProbitDevice flags, keeps only those that IsPossibleMeasurementDevice accepts, then
        /// probes in the same way as the other overload.
        /// </summary>
        private bool CheckCOMPortForNoProbit(cCOMPortDeviceInfo comport_device_info, string device_manager_name)
        {
            if (comport_device_info != null && device_manager_name != null && device_manager_name.Contains("COM"))
            {
                bool check_device = !cMeasurementConnectionInfo.IsProbitDevice(device_manager_name) && cMeasurementConnectionInfo.IsPossibleMeasurementDevice(device_manager_name);

                if (check_device)
                {
                    // Takes everything from the first "COM" and strips ")" and spaces; a caption
                    // ending "(COM3)" gives "COM3".
                    string comport_name = device_manager_name.Substring(device_manager_name.IndexOf("COM"));
                    comport_name = comport_name.Replace(")", "").Replace(" ", "");

                    comport_device_info.m_device_comport_name = comport_name;
                    comport_device_info.m_device_comport_in_use = true;
                    comport_device_info.m_device_is_active = false;

                    SerialPort sc = new SerialPort();

                    sc.PortName = comport_name;
                    sc.BaudRate = DEFAULT_BAUDRATE;
                    sc.Parity = DEFAULT_PARITY;
                    sc.DataBits = DEFAULT_DATA_BITS;
                    sc.StopBits = DEFAULT_STOP_BITS;
                    sc.Handshake = DEFAULT_HANDSHAKE;
                    sc.DtrEnable = DEFAULT_DTR_ENABLE;
                    sc.RtsEnable = DEFAULT_RTS_ENABLE;

                    sc.WriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
                    sc.ReadBufferSize = DEFAULT_READ_BUFFER_SIZE;
                    sc.ReadTimeout = CHECKING_DURATION; // Mono: ReadExisting() waits for data forever without it

                    try
                    {
                        sc.Open();
                        comport_device_info.m_device_comport_in_use = false;
                    }
                    catch (Exception)
                    {
                    }

                    if (sc.IsOpen)
                    {
                        string buffer = "";
                        try
                        {
                            sc.Write("*IDN?");
                            sc.BaseStream.Flush();
                            Thread.Sleep(100);
                            sc.Write("\r\n");
                            sc.BaseStream.Flush();
                            Thread.Sleep(CHECKING_DURATION);
                            buffer = sc.ReadExisting();

                            if (buffer.Length >= CHECKING_LENGTH)
                            {
                                comport_device_info.m_device_is_active = true;


                                if (buffer.Contains("FLUKE, 8808A"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.FLUKE_8808A.ToString();
                                }
                                else if (buffer.Contains("FLUKE, 45"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.FLUKE_8846A.ToString();
                                }
                                else if (buffer.Contains("TEKTRONIX,TDS 2014"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.TEKTRONIX_TDS2014.ToString();
                                }
                                else if (buffer.Contains("KORADKA3005P"))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.KORAD_KA3005P.ToString();
                                }
                                else if (this.IsExtechSDL400(buffer))
                                {
                                    comport_device_info.m_device_name = eHardwareDeviceType.EXTECH_SDL400.ToString();
                                }
                                else
                                {
                                    Thread.Sleep(OBSERVE_CHECKING_DURATION);
                                    buffer = sc.ReadExisting();
                                    if (this.IsExtechSDL400(buffer))
                                    {
                                        comport_device_info.m_device_name = eHardwareDeviceType.EXTECH_SDL400.ToString();
                                    }
                                }
                            }
                            else
                            {
                                comport_device_info.m_device_is_active = false;
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                    if (sc != null)
                    {
                        try
                        {
                            sc.Close();
                        }
                        catch(Exception)
                        {
                        }
                    }

                }
                return check_device;
            }
            return false;
        }


        /// <summary>
        /// Rebuilds the device list from scratch in two passes. First-pass entries are added
        /// without a duplicate check. The second pass adds a port only if no earlier entry has the
        /// same port name, so a port found in both passes keeps its first-pass entry. Every probe
        /// opens the real port, so a scan takes at least about 600 ms per opened candidate.
        /// </summary>
        private void ScanPorts()
        {
            m_comport_device_info.Clear();

            // First Part
            ManagementObjectSearcher search_management_comport;
            try
            {
                // If the query or its enumeration throws, the first pass ends silently and the
                // second pass still runs.
                search_management_comport = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");

                foreach (ManagementObject o in search_management_comport.Get())
                {
                    cCOMPortDeviceInfo device_info = new cCOMPortDeviceInfo();

                    object value = null;
                    
                    value = o["Caption"];
                    

                    if (value != null)
                    {
                        try
                        {
                            // An exception inside one probe skips only that entry.
                            if (this.CheckCOMPortForNoProbit(device_info, value.ToString()))
                            {
                                m_comport_device_info.Add(device_info);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                }
                
            }
            catch (Exception)
            {
            }

            // Second Part
            ManagementObjectSearcher search_port_comport = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName");

            try
            {
                foreach (ManagementObject qObj in search_port_comport.Get())
                {
                    cCOMPortDeviceInfo device_info = new cCOMPortDeviceInfo();

                    try
                    {
                        // A missing InstanceName or PortName throws on ToString and skips just
                        // that entry.
                        if (this.CheckCOMPortForNoProbit(device_info, qObj["InstanceName"].ToString(), qObj["PortName"].ToString()))
                        {
                            bool exist = false;
                            for (int i = 0; i < m_comport_device_info.Count; i++)
                            {
                                // Case-sensitive string comparison, so "COM3" and "com3" count as
                                // different ports.
                                if (m_comport_device_info[i].m_device_comport_name == device_info.m_device_comport_name)
                                {
                                    exist = true;
                                    break;
                                }
                            }

                            if (!exist)
                            {
                                m_comport_device_info.Add(device_info);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
            }
            catch (Exception)
            {
            }

            // Releases spare list capacity once the scan is complete.
            m_comport_device_info.TrimExcess();
        }

        /// <summary>
        /// Looks for a 0x02 character with a 0x0d character exactly 15 positions after it. For
        /// example, 0x02 at index 3 needs a buffer of at least 19 characters with 0x0d at index 18.
        /// The first match returns true; an empty buffer gives false.
        /// </summary>
        private bool IsExtechSDL400(string buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0x02)
                {
                    if ((i + 16 - 1) < buffer.Length && buffer[i + 16 - 1] == 0x0d)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #endregion
    }
}
