// Stand-in for Windows Management Instrumentation (System.Management), which Mono does not implement.
// It answers the two queries the project makes from the serial devices plugged in in the current
// directory: a symlink COMn to the device's pseudo-terminal and a file COMn.pnp whose two lines are
// the caption and the device id that Windows would show for it.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string m_query;

        public ManagementObjectSearcher(string scope, string query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            string[] pnp_files = Directory.GetFiles(Directory.GetCurrentDirectory(), "COM*.pnp");
            // in the order of the port numbers
            Array.Sort(pnp_files, (a, b) => a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal(a, b));
            foreach (string pnp_file in pnp_files)
            {
                string port_name = Path.GetFileNameWithoutExtension(pnp_file);
                string[] lines = File.ReadAllLines(pnp_file);
                if (lines.Length < 2 || !File.Exists(Path.Combine(Directory.GetCurrentDirectory(), port_name)))
                    continue;
                ManagementObject management_object = new ManagementObject();
                if (m_query.Contains("Win32_PnPEntity"))
                {
                    management_object.m_properties["Caption"] = lines[0];
                    management_object.m_properties["DeviceID"] = lines[1];
                }
                else
                {
                    management_object.m_properties["InstanceName"] = lines[1] + "_0";
                    management_object.m_properties["PortName"] = port_name;
                }
                objects.Add(management_object);
            }
            return new ManagementObjectCollection(objects);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public object this[string property_name]
        {
            get { object value; return m_properties.TryGetValue(property_name, out value) ? value : null; }
        }
    }
}
