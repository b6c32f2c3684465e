// Stand-in for System.Management (WMI), which Mono does not implement: only the types and
// members that BLLVersionLogGlobalFunction.GetDSHDDSerialNumber calls. A query on
// Win32_PhysicalMedia answers one object per disk of this machine with its SerialNumber, read
// from /sys/block/*/device/serial; with none, from /etc/machine-id.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found");
                }
                return value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < objects.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> objects = new List<ManagementObject>();
            // Only the class name is checked. A WHERE clause and the selected properties are
            // ignored, and each object holds only SerialNumber, whereas WMI filters by the query
            // and fills the selected properties.
            if (queryString.IndexOf("Win32_PhysicalMedia", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new ManagementException("Invalid class");
            }
            List<string> serials = Directory.Exists("/sys/block")
                ? Directory.GetDirectories("/sys/block").Select(d => Path.Combine(d, "device/serial")).Where(File.Exists).Select(f => File.ReadAllText(f).Trim()).Where(s => s.Length > 0).ToList()
                : new List<string>();
            if (serials.Count == 0 && File.Exists("/etc/machine-id"))
            {
                serials.Add(File.ReadAllText("/etc/machine-id").Trim());
            }
            foreach (string serial in serials)
            {
                ManagementObject disk = new ManagementObject();
                disk.properties["SerialNumber"] = serial;
                objects.Add(disk);
            }
            return new ManagementObjectCollection(objects);
        }
    }
}
