// Stand-in for WMI (System.Management) with the iSCSI initiator's classes: only the members that Program.cs calls.
// "SELECT * FROM <Class>" yields the lines of wmi/<Class> of the host state (HostState.cs), one instance a line of
// Property=Value pairs separated by ';'. Win32_Service.Name='<name>' is the file services/<name>.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WindowsHost;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    public class ManagementScope
    {
        public ManagementScope(string path) { }

        public void Connect() { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryOrClassName) : base(queryOrClassName) { }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return properties.TryGetValue(propertyName, out object value) ? value : null; }
            set { properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string serviceName;

        internal ManagementObject() { }

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
        {
            serviceName = Regex.Match(pathString, @"^Win32_Service\.Name='(.*)'$").Groups[1].Value;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        // Win32_Service.ChangeStartMode: writes the StartMode parameter into the service's file.
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            string[] service = HostState.ReadService(serviceName) ?? throw new ManagementException("Not found");
            HostState.WriteService(serviceName, (string)inParameters["StartMode"], service[1]);
            return new ManagementBaseObject();
        }

        // MSiSCSIInitiator_MethodClass.RefreshTargetList needs no effect here.
        public object InvokeMethod(string methodName, object[] args)
        {
            return 0u;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            queryString = query.QueryString;
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            string className = Regex.Match(queryString, @"^SELECT \* FROM (\w+)$", RegexOptions.IgnoreCase).Groups[1].Value;
            string path = HostState.FilePath("wmi", className);
            List<ManagementObject> objects = new List<ManagementObject>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path).Where(l => l.Trim() != ""))
                {
                    ManagementObject instance = new ManagementObject();
                    foreach (string[] pair in line.Split(';').Select(p => p.Split(new[] { '=' }, 2)))
                        instance[pair[0].Trim()] = pair[1].Trim();
                    objects.Add(instance);
                }
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose() { }
    }
}
