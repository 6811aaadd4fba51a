/*
 * Holds what a port scan learns about one serial device. The constructor fills placeholder strings
 * and false flags, and cCOMPort overwrites them for each port it accepts.
 */
using GalvoDex.Global;

namespace GalvoDex.COMPort.Classes
{
    class cCOMPortDeviceInfo
    {
        private const string DEFAULT_NAME = "no device";
        private const string DEFAULT_COM_PORT = "no comport";
        private const string DEFAULT_ID = "no id";

        public cCOMPortDeviceInfo()
        {
            m_device_name = DEFAULT_NAME;
            m_device_comport_name = DEFAULT_COM_PORT;
            m_device_id = DEFAULT_ID;

            // In cCOMPort, in-use ends true only when opening the port fails, and active needs
            // enough incoming data.
            m_device_comport_in_use = false;
            m_device_is_active = false;
        }

        public string m_device_name;
        public string m_device_comport_name;
        public string m_device_id;

        public bool m_device_comport_in_use;
        public bool m_device_is_active;
    }
}
