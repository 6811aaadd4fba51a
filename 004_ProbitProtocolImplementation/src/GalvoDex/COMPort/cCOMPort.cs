/*
 * Finds serial ports whose WMI device names match a hardware type known to cProbitConnectionInfo,
 * and opens one of them as a raw stream. Init creates the shared SerialPort first. Discovery then
 * calls ScanPorts, which queries two WMI classes, probes each matching port for about one second
 * to mark it busy or active, and stores the results in m_comport_device_info. DoDeviceDiscovery
 * turns that list into cProbitConnectionInfo entries, nesting extra channels of a device under its
 * channel-0 entry. Each scanned entry's index is the host_id that ConnectTo uses, so a rescan can
 * renumber devices. Settings from the setters take effect at the next ConnectTo.
 */
using System;
using System.Collections.Generic;

using GalvoDex.Global;
using Defines = GalvoDex.Global.Defines;
using System.IO;
using System.IO.Ports;
using System.Management;

using GalvoDex.COMPort.Classes;
using System.Threading;

namespace GalvoDex.COMPort
{
    class cCOMPort
    {
        /// <summary>
        /// A limit of zero means ConnectTo accepts only an empty host_pin; any longer pin makes it
        /// return null.
        /// </summary>
        private const uint MAX_HOST_PIN_LENGTH = 0;
        private const int MAX_DISCOVERABLE_HOSTS = -1;

        private const Defines.ePhysicalLayerType PHYSICAL_LAYER_TYPE = Defines.ePhysicalLayerType.COMPORT;

        /// <summary>
        /// Used when a constructor or SetBaudrate argument is zero or negative, and as the probe
        /// rate for QUAVARIA and unmatched devices.
        /// </summary>
        private const int DEFAULT_BAUDRATE = 230400;
        private const Parity DEFAULT_PARITY = Parity.None;
        private const int DEFAULT_DATA_BITS = 8;
        private const StopBits DEFAULT_STOP_BITS = StopBits.One;
        private const Handshake DEFAULT_HANDSHAKE = Handshake.None;
        private const bool DEFAULT_DTR_ENABLE = true;
        private const bool DEFAULT_RTS_ENABLE = false;

        private const int DEFAULT_WRITE_BUFFER_SIZE = 16 * 1024;
        private const int DEFAULT_READ_BUFFER_SIZE = 16 * 1024;

        /// <summary>
        /// Milliseconds a discovery probe waits before reading, also used as its read timeout, so
        /// each port that opens adds about one second to a scan.
        /// </summary>
        private const int CHECKING_DURATION = 1000;
        /// <summary>
        /// A probed port counts as active when at least this many characters arrived during the
        /// wait.
        /// </summary>
        private const int CHECKING_LENGTH = 20;

        private SerialPort m_comport_client;
        /// <summary>
        /// Results of the last ScanPorts call; the list index doubles as the host_id that
        /// DoDeviceDiscovery reports and ConnectTo accepts.
        /// </summary>
        private List<cCOMPortDeviceInfo> m_comport_device_info;
        /// <summary>
        /// Port name of the last ConnectTo attempt, set before Open, so it holds the name even when
        /// opening fails.
        /// </summary>
        private String m_comport_name;
        private Parity m_parity;
        private int m_baudrate;
        private Handshake m_handshake;
        /// <summary>
        /// Set once by Init; the connect, discovery and stream methods do nothing until it is true.
        /// </summary>
        private bool m_is_initialized;

        /// <summary>
        /// Stores settings only; no SerialPort exists until Init. A baudrate of 0 or below falls
        /// back to 230400.
        /// </summary>
        public cCOMPort(int baudrate)
        {
            m_comport_client = null;
            m_comport_device_info = new List<cCOMPortDeviceInfo>();
            m_comport_name = "";

            if (baudrate <= 0)
                m_baudrate = DEFAULT_BAUDRATE;
            else
                m_baudrate = baudrate;
            m_parity = DEFAULT_PARITY;
            m_handshake = DEFAULT_HANDSHAKE;

            m_is_initialized = false;
        }

        /// <summary>
        /// Runs Disconnect when the object is finalized, closing the shared port if it is still
        /// open.
        /// </summary>
        ~cCOMPort()
        {
            Disconnect();
        }

        /// <summary>
        /// Creates the shared SerialPort once; repeat calls keep the existing one and still return
        /// true.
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

        /// <summary>
        /// Filtered discovery: ports whose names match no known hardware type are left out.
        /// </summary>
        public bool GetConnectionList(List<cProbitConnectionInfo> probit_connection_list)
        {
            return DoDeviceDiscovery(probit_connection_list, true);
        }

        /// <summary>
        /// With filter false, unmatched COM ports are kept as well and named PROBIT_UNKNOWN.
        /// </summary>
        public bool GetConnectionList(List<cProbitConnectionInfo> probit_connection_list, bool filter)
        {
            return DoDeviceDiscovery(probit_connection_list, filter);
        }

        /// <summary>
        /// Returns the open port's BaseStream, or null when Init was not called, the current port
        /// cannot be closed, host_id is outside the last scan's range, host_pin is not empty, or
        /// Open fails or throws.
        /// </summary>
        public Stream ConnectTo(int host_id, string host_pin)
        {
            if ((m_comport_client != null) && (m_is_initialized))
            {
                // Closes any earlier connection first so the same SerialPort object can be
                // reconfigured; if it stays open, the call gives up.
                if (!Disconnect()) return null;

                // For example, after a scan that found three devices, host_id 2 is accepted and 3
                // is rejected.
                if ((host_id >= 0) && (host_id < m_comport_device_info.Count) && (host_pin.Length <= MAX_HOST_PIN_LENGTH))
                {
                    m_comport_name = m_comport_device_info[host_id].m_device_comport_name;

                    // Every setting is reapplied on each connect, so DTR and RTS changed through
                    // SetDTR or SetRTS go back to true and false here.
                    m_comport_client.PortName = m_comport_name;
                    m_comport_client.BaudRate = m_baudrate;
                    m_comport_client.Parity = m_parity;
                    m_comport_client.DataBits = DEFAULT_DATA_BITS;
                    m_comport_client.StopBits = DEFAULT_STOP_BITS;
                    m_comport_client.Handshake = m_handshake;
                    m_comport_client.DtrEnable = DEFAULT_DTR_ENABLE;
                    m_comport_client.RtsEnable = DEFAULT_RTS_ENABLE;
                    m_comport_client.WriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
                    m_comport_client.ReadBufferSize = DEFAULT_READ_BUFFER_SIZE;

                    // Any open error, such as the port being held by another program, is swallowed
                    // and ends in the null return.
                    try
                    {
                        m_comport_client.Open();
                        if (m_comport_client.IsOpen)
                            return m_comport_client.BaseStream;
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when no port exists or when the port is closed after Close. A Close error
        /// is swallowed, and the open state alone decides the result.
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
                return !(m_comport_client.IsOpen);
            }
            else
                return true;
        }

        /// <summary>
        /// Suppresses the finalizer of the current SerialPort and swaps in a new unopened one
        /// without calling Close. m_is_initialized stays unchanged, and the result is always true.
        /// </summary>
        public bool ExceptionDisconnect()
        {
            if (m_comport_client != null)
                System.GC.SuppressFinalize(m_comport_client);

            if (m_comport_client != null)
                m_comport_client = new SerialPort();

            return true;
        }

        /// <summary>
        /// True only after Init and while the shared port is open.
        /// </summary>
        public bool IsConnected()
        {
            return ((m_comport_client != null) && (m_is_initialized) && (m_comport_client.IsOpen));
        }

        /// <summary>
        /// Only stored; the port picks it up at the next ConnectTo. Zero or negative restores
        /// 230400.
        /// </summary>
        public void SetBaudrate(int baudrate)
        {
            if (baudrate <= 0)
                m_baudrate = DEFAULT_BAUDRATE;
            else
                m_baudrate = baudrate;
        }

        /// <summary>
        /// Null restores Parity.None; like the baud rate, the value is applied at the next
        /// ConnectTo.
        /// </summary>
        public void SetParity(Parity? parity)
        {
            if (parity == null)
                m_parity = DEFAULT_PARITY;
            else
                m_parity = (Parity)parity;
        }

        /// <summary>
        /// Null restores Handshake.None; the value is applied at the next ConnectTo.
        /// </summary>
        public void SetHandshake(Handshake? handshake)
        {
            if (handshake == null)
                m_handshake = DEFAULT_HANDSHAKE;
            else
                m_handshake = (Handshake)handshake;
        }

        /// <summary>
        /// Changes the RTS line only while the port is open; calls on a closed port are ignored.
        /// </summary>
        public void SetRTS(bool enable)
        {
            if ((m_comport_client != null) && (m_comport_client.IsOpen))
                m_comport_client.RtsEnable = enable;
        }

        /// <summary>
        /// Same as SetRTS but for DTR; ignored while the port is closed.
        /// </summary>
        public void SetDTR(bool enable)
        {
            if ((m_comport_client != null) && (m_comport_client.IsOpen))
                m_comport_client.DtrEnable = enable;
        }

        /// <summary>
        /// Hands out the stream of the current connection, or null when not initialized, not open,
        /// or when reading the stream throws.
        /// </summary>
        public Stream GetStream()
        {
            if ((m_comport_client != null) && (m_is_initialized))
            {
                try
                {
                    if (m_comport_client.IsOpen)
                        return m_comport_client.BaseStream;
                }
                catch
                {
                }
            }

            return null;
        }

/**********************************************************************/

        private bool DoDeviceDiscovery(List<cProbitConnectionInfo> probit_connection_list, bool filter)
        {
            // Needs a non-null list, Init, and a closed port, since scanning probes ports itself;
            // otherwise it returns false and leaves the list untouched. The caller's list is
            // appended to, not cleared.
            if ((m_comport_client != null) && (probit_connection_list != null) && (m_is_initialized) && (!m_comport_client.IsOpen))
            {
                // Rebuilds m_comport_device_info, so indices from an earlier scan no longer apply.
                ScanPorts(filter);

                List<cProbitConnectionInfo> other_connection_list = new List<cProbitConnectionInfo>();
                for (int i = 0; i < m_comport_device_info.Count; ++i)
                {
                    // The scan index i becomes this connection's host id for ConnectTo.
                    cProbitConnectionInfo probit_connection_info = new cProbitConnectionInfo(Defines.ePhysicalLayerType.COMPORT, i, m_comport_device_info[i].m_device_name,
                                                                                 m_comport_device_info[i].m_device_comport_name, m_comport_device_info[i].m_device_id,
                                                                                 m_comport_device_info[i].m_device_comport_in_use, m_comport_device_info[i].m_device_is_active);

                    // Channel-0 entries go straight into the caller's list unless IsSameDevice
                    // already matches an entry there. Other channels are held back until all
                    // channel-0 entries are in.
                    if (probit_connection_info.GetChannelNumber() == 0)
                    {
                        bool is_already_added = false;
                        for (int j = 0; j < probit_connection_list.Count; ++j)
                        {
                            if (probit_connection_list[j].IsSameDevice(probit_connection_info.m_device_id) == true)
                            {
                                is_already_added = true;
                                break;
                            }
                        }

                        if (is_already_added == false)
                            probit_connection_list.Add(probit_connection_info);
                    }
                    else
                        other_connection_list.Add(probit_connection_info);
                }

                // duplicated된 장치를 filter해주는 코드. 
                while (other_connection_list.Count > 0)
                {
                    // Each held entry is attached to the first listed entry with the same device
                    // id, and only when their channel numbers differ; otherwise it is dropped.
                    // Example: scan entries 0 (device X, channel 0) and 1 (device X, channel 1)
                    // give one list entry for index 0, holding index 1 in
                    // multichannel_connection_info.
                    cProbitConnectionInfo other_connection = other_connection_list[0];

                    int index = -1;
                    for (int i = 0; i < probit_connection_list.Count; ++i)
                    {
                        if (probit_connection_list[i].IsSameDevice(other_connection.m_device_id) == true)
                        {
                            if (probit_connection_list[i].GetChannelNumber() != other_connection.GetChannelNumber())
                            {
                                index = i;
                            }
                            // The break stops at the first same-device match even when its channel
                            // equals this one, so later entries are never checked.
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        probit_connection_list[index].multichannel_connection_info.Add(other_connection);
                    }

                    // Removing from the front makes the loop end once every held entry has been
                    // handled.
                    other_connection_list.RemoveAt(0);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles one MSSerial_PortName row: device_name is the WMI instance name and comport_name
        /// the port name. Returns true when the port is accepted and comport_device_info is filled.
        /// The id checks run in order, and the first contained id decides the type and probe baud
        /// rate.
        /// </summary>
        private bool CheckCOMPortForProbit2(cCOMPortDeviceInfo comport_device_info, String device_name, String comport_name, bool filter)
        {
            if ((comport_device_info != null) && (device_name != null) && (comport_name != null))
            {
                // Port names without COM are rejected before any matching.
                if (comport_name.Contains("COM"))
                {
                    bool check = false;
                    int baudrate = DEFAULT_BAUDRATE;

                    if (device_name.Contains(cProbitConnectionInfo.basic_pbl2_id))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_LAB2.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_PROBIT_LAB2_BAUDRATE;
                        check = true;
                    }
                    else if (device_name.Contains(cProbitConnectionInfo.basic_pbl_id))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.QUAVARIA.ToString();
                        baudrate = DEFAULT_BAUDRATE;
                        check = true;
                    }
                    else if (device_name.Contains(cProbitConnectionInfo.basic_pbg_id))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.CALVILOR.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_CALVILOR_BAUDRATE;
                        check = true;
                    }
                    else if (device_name.Contains(cProbitConnectionInfo.basic_pbd_id))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_PROBIT_DIAGNOSTIC_BAUDRATE;
                        check = true;
                    }
                    else if (device_name.Contains(cProbitConnectionInfo.basic_pbs_id))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_SNIFFER.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_PROBIT_SNIFFER_BAUDRATE;
                        check = true;
                    }
                    else
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_UNKNOWN.ToString();

                        // Unmatched names pass only when filtering is off.
                        if (filter == true) 
                            check = false;
                        else 
                            check = true;
                    }


                    if (check)
                    {
                        comport_device_info.m_device_comport_name = comport_name;
                        // The device id drops the last two characters of the instance name; for
                        // example, ABCD_0 gives ABCD. A name shorter than two characters throws,
                        // and ScanPorts catches that and skips the row.
                        comport_device_info.m_device_id = device_name.Substring(0, device_name.Length - 2);
                        // In-use starts true and is cleared only if Open below succeeds, so it
                        // ends true for a port that could not be opened.
                        comport_device_info.m_device_comport_in_use = true;
                        comport_device_info.m_device_is_active = false;


                        // A separate SerialPort does the probing, so the shared connection port is
                        // not touched.
                        SerialPort comport_checker = new SerialPort();

                        comport_checker.PortName = comport_name;
                        comport_checker.BaudRate = baudrate;
                        comport_checker.Parity = DEFAULT_PARITY;
                        comport_checker.DataBits = DEFAULT_DATA_BITS;
                        comport_checker.StopBits = DEFAULT_STOP_BITS;
                        comport_checker.Handshake = DEFAULT_HANDSHAKE;
                        comport_checker.DtrEnable = DEFAULT_DTR_ENABLE;
                        comport_checker.RtsEnable = DEFAULT_RTS_ENABLE;
                        comport_checker.WriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
                        comport_checker.ReadBufferSize = DEFAULT_READ_BUFFER_SIZE;
                        comport_checker.ReadTimeout = CHECKING_DURATION; // Mono: ReadExisting() waits for data forever without it

                        try
                        {
                            comport_checker.Open();
                            comport_device_info.m_device_comport_in_use = false;

                        }
                        catch { }

                        if (comport_checker.IsOpen)
                        {
                            String read_existing = "";
                            try
                            {
                                // After flushing, the probe waits CHECKING_DURATION and counts the
                                // characters that arrived; 20 or more marks the device active.
                                // Example: 25 characters gives active, 5 gives inactive, and a
                                // read error leaves it false.
                                comport_checker.BaseStream.Flush();
                                Thread.Sleep(CHECKING_DURATION);

                                read_existing = comport_checker.ReadExisting();
                                if (read_existing.Length >= CHECKING_LENGTH)
                                    comport_device_info.m_device_is_active = true;
                                else
                                    comport_device_info.m_device_is_active = false;
                            }
                            catch
                            {
                            }
                        }

                        // The probe port is closed whether or not it opened, with any Close error
                        // ignored, so the port is free for a later ConnectTo.
                        if (comport_checker != null) 
                            try { comport_checker.Close(); } catch { }
                    }

                    return check;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles one Win32_PnPEntity row by matching the caption against GetHardwareName of each
        /// known type in order; the first contained name sets the type and probe baud rate. Unlike
        /// the second way, the id is the DeviceID passed in.
        /// </summary>
        private bool CheckCOMPortForProbit1(cCOMPortDeviceInfo comport_device_info, String device_manager_name, String id, bool filter)
        {
            if ((comport_device_info != null) && (device_manager_name != null))
            {
                // This COM check also guarantees the later IndexOf finds a match, so the Substring
                // call never starts at -1.
                if (device_manager_name.Contains("COM"))
                {
                    bool check = false;
                    int baudrate = DEFAULT_BAUDRATE;

                    if (device_manager_name.Contains(cProbitConnectionInfo.GetHardwareName(Defines.eHardwareDeviceType.PROBIT_LAB2)))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_LAB2.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_PROBIT_LAB2_BAUDRATE;
                        check = true;
                    }
                    else if (device_manager_name.Contains(cProbitConnectionInfo.GetHardwareName(Defines.eHardwareDeviceType.QUAVARIA)))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.QUAVARIA.ToString();
                        baudrate = DEFAULT_BAUDRATE;
                        check = true;
                    }
                    else if (device_manager_name.Contains(cProbitConnectionInfo.GetHardwareName(Defines.eHardwareDeviceType.CALVILOR)))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.CALVILOR.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_CALVILOR_BAUDRATE;
                        check = true;
                    }
                    else if (device_manager_name.Contains(cProbitConnectionInfo.GetHardwareName(Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC)))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_PROBIT_DIAGNOSTIC_BAUDRATE;
                        check = true;
                    }
                    else if (device_manager_name.Contains(cProbitConnectionInfo.GetHardwareName(Defines.eHardwareDeviceType.PROBIT_SNIFFER)))
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_SNIFFER.ToString();
                        baudrate = cProbitConnectionInfo.DEFAULT_PROBIT_SNIFFER_BAUDRATE;
                        check = true;
                    }
                    else
                    {
                        comport_device_info.m_device_name = Defines.eHardwareDeviceType.PROBIT_UNKNOWN.ToString();

                        if (filter == true) 
                            check = false;
                        else 
                            check = true;
                    }


                    if (check)
                    {
                        String comport_name;
                        // Takes the text from the first COM onward, then strips parentheses and
                        // spaces. Example: a caption ending in (COM7) gives COM7) and then COM7.
                        comport_name = device_manager_name.Substring(device_manager_name.IndexOf("COM"));
                        comport_name = comport_name.Replace(")", "").Replace(" ", "");

                        comport_device_info.m_device_comport_name = comport_name;
                        // The WMI DeviceID is stored as the id that DoDeviceDiscovery compares
                        // through IsSameDevice.
                        comport_device_info.m_device_id = id;
                        comport_device_info.m_device_comport_in_use = true;
                        comport_device_info.m_device_is_active = false;


                        // Probing matches CheckCOMPortForProbit2: in-use is cleared on a
                        // successful open, and active needs 20 characters within
                        // CHECKING_DURATION.
                        SerialPort comport_checker = new SerialPort();

                        comport_checker.PortName = comport_name;
                        comport_checker.BaudRate = baudrate;
                        comport_checker.Parity = DEFAULT_PARITY;
                        comport_checker.DataBits = DEFAULT_DATA_BITS;
                        comport_checker.StopBits = DEFAULT_STOP_BITS;
                        comport_checker.Handshake = DEFAULT_HANDSHAKE;
                        comport_checker.DtrEnable = DEFAULT_DTR_ENABLE;
                        comport_checker.RtsEnable = DEFAULT_RTS_ENABLE;
                        comport_checker.WriteBufferSize = DEFAULT_WRITE_BUFFER_SIZE;
                        comport_checker.ReadBufferSize = DEFAULT_READ_BUFFER_SIZE;
                        comport_checker.ReadTimeout = CHECKING_DURATION; // Mono: ReadExisting() waits for data forever without it

                        try
                        {
                            comport_checker.Open();
                            comport_device_info.m_device_comport_in_use = false;

                        }
                        catch { }

                        if (comport_checker.IsOpen)
                        {
                            String read_existing = "";
                            try
                            {
                                comport_checker.BaseStream.Flush();
                                Thread.Sleep(CHECKING_DURATION);

                                read_existing = comport_checker.ReadExisting();
                                if (read_existing.Length >= CHECKING_LENGTH)
                                    comport_device_info.m_device_is_active = true;
                                else
                                    comport_device_info.m_device_is_active = false;
                            }
                            catch
                            {
                            }
                        }

                        if (comport_checker != null) 
                            try { comport_checker.Close(); } catch { }
                    }

                    return check;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces m_comport_device_info with the ports found by two WMI queries. Each query and
        /// each row has its own try, so a failing query or row is skipped rather than ending the
        /// scan.
        /// </summary>
        private void ScanPorts(bool filter)
        {
            // 개발 시 windows 패치에 따른 예외 발생을 대비, try - catch 문으로 방어한다. 

            // WMI로 전체 port를 탐색한다.
            // 오류를 방지하기 위해 COM WMI 2가지 방식을 모두 체크.

            m_comport_device_info.Clear();


            // 1st-way 
            ManagementObjectSearcher search;
            cCOMPortDeviceInfo comport_device_info;
            object device_name, id;
            try
            {
                // Walks every Plug and Play entity, so most rows are not serial ports and are
                // dropped by the COM check.
                search = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");
                foreach (ManagementObject queryObj in search.Get())
                {
                    comport_device_info = new cCOMPortDeviceInfo();

                    device_name = queryObj["Caption"];    // Caption == device manager name
                    id = queryObj["DeviceID"];

                    // Rows lacking either property are skipped.
                    if ((device_name != null) && (id != null))
                    {
                        // Query DEVICE_NAME and COM port name to check Probit
                        try
                        {
                            if (CheckCOMPortForProbit1(comport_device_info, device_name.ToString(), id.ToString(), filter))
                            {
                                m_comport_device_info.Add(comport_device_info);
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

            // 2nd-way 
            ManagementObjectSearcher search2;
            cCOMPortDeviceInfo comport_device_info_2;

            // The second source lists serial ports by instance and port name; a row missing either
            // property throws inside the inner try and is skipped.
            search2 = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName");
            try
            {
                foreach (ManagementObject queryObj in search2.Get())
                {
                    comport_device_info_2 = new cCOMPortDeviceInfo();

                    try
                    {
                        // Query DEVICE_NAME and COM port name to check Probit
                        if (CheckCOMPortForProbit2(comport_device_info_2, queryObj["InstanceName"].ToString(), queryObj["PortName"].ToString(), filter))
                        {
                            // 1st-way와 2nd-way에서 중복되지 않는 장치들만 가져오도록. 
                            // PortName으로 중복 판단. 
                            bool isOverlapped = false;
                            // Rows whose port name the first query already found are dropped, so
                            // first-way results win.
                            foreach (cCOMPortDeviceInfo deviceInfo_temp in m_comport_device_info)
                            {
                                if (deviceInfo_temp.m_device_comport_name == comport_device_info_2.m_device_comport_name)
                                {
                                    isOverlapped = true;
                                    break;
                                }
                            }
                            if (!isOverlapped)
                            {
                                m_comport_device_info.Add(comport_device_info_2);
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
            
            // Shrinks the list's capacity to its final count.
            m_comport_device_info.TrimExcess();
        }
    }
}
