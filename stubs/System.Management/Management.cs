// Stand-in for WMI: queries run against the host's device table, which holds no PnP or USB controller entries on this host, so searches find nothing and watchers see no event.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementPath
    {
        public string ClassName { get; set; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public ManagementPath ClassPath { get; } = new ManagementPath();

        public object this[string propertyName]
        {
            get => _properties.TryGetValue(propertyName, out var value) ? value : null;
            set => _properties[propertyName] = value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count => _objects.Count;

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string scope, string queryString)
        {
            Scope = scope;
            QueryString = queryString;
        }

        public string Scope { get; }

        public string QueryString { get; }

        /// <summary>The objects of the queried class present on this host.</summary>
        public ManagementObjectCollection Get() => new ManagementObjectCollection(DeviceTable.Select(QueryString));

        public void Dispose()
        {
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        public ManagementEventWatcher(WqlEventQuery query)
        {
            Query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public WqlEventQuery Query { get; }

        public bool Started { get; private set; }

        /// <summary>Instance events arrive when the device table changes; it never does here.</summary>
        public void Start() => Started = true;

        public void Stop() => Started = false;

        public void Dispose() => Stop();
    }

    /// <summary>The host's PnP devices: this host exposes none to WMI.</summary>
    internal static class DeviceTable
    {
        internal static List<ManagementObject> Select(string query) => new List<ManagementObject>();
    }
}
