// Stand-in for System.Management (WMI), whose Mono assembly throws NotImplementedException: only the
// members SerialPortSearcher calls. There is no WMI service here; the query
// "SELECT * FROM Win32_PnPEntity" is answered from the environment variable WELNORIO_SERIAL_DEVICES,
// which lists the plug-and-play serial devices as entries separated by ';', each "Caption=DeviceID",
// for example:
//   WELNORIO_SERIAL_DEVICES='Sierra simulator (COM7)=USB\VID_0403&PID_6001\S10001'
// A query for any other class finds nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default = 0,
        Impersonate = 3,
    }

    public enum AuthenticationLevel
    {
        Default = 0,
    }

    /// <summary>
    /// Connection settings; kept for the caller, there being no remote service to hand them to.
    /// </summary>
    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }

        public AuthenticationLevel Authentication { get; set; }

        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; set; }

        public ConnectionOptions Options { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Only the local root\CIMV2 namespace exists here; any other path fails as an unreachable
        /// namespace would.
        /// </summary>
        public void Connect()
        {
            string strPath = Path?.Path ?? string.Empty;
            if (!strPath.EndsWith(@"\root\CIMV2", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid namespace " + strPath);
            }

            IsConnected = true;
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    /// <summary>
    /// One plug-and-play entry; its properties are Caption and DeviceID.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> m_properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            m_properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!m_properties.TryGetValue(propertyName, out object oValue))
                {
                    throw new ArgumentException("Not found: " + propertyName);
                }

                return oValue;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// The environment variable listing the serial devices.
        /// </summary>
        public const string DevicesVariable = "WELNORIO_SERIAL_DEVICES";

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; set; }

        public ObjectQuery Query { get; set; }

        /// <summary>
        /// Answers "SELECT * FROM Win32_PnPEntity" with one object per entry of the setting; an entry
        /// without '=' has a caption and an empty DeviceID.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            if (Scope != null && !Scope.IsConnected)
            {
                Scope.Connect();
            }

            var objects = new List<ManagementObject>();
            Match match = Regex.Match(Query?.QueryString ?? string.Empty, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$",
                RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + Query?.QueryString);
            }

            if (!match.Groups[1].Value.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
            {
                return new ManagementObjectCollection(objects);
            }

            string strDevices = Environment.GetEnvironmentVariable(DevicesVariable) ?? string.Empty;
            foreach (string strEntry in strDevices.Split(';').Where(s => s.Trim().Length > 0))
            {
                int nSplit = strEntry.LastIndexOf('=');
                objects.Add(new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Caption"] = (nSplit < 0 ? strEntry : strEntry.Substring(0, nSplit)).Trim(),
                    ["DeviceID"] = nSplit < 0 ? string.Empty : strEntry.Substring(nSplit + 1).Trim(),
                }));
            }

            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }
}
