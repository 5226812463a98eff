// Stand-in for the WMI calls of System.Management, which Mono does not implement: the
// Win32_Process owner query that Program.countInstances makes, read from /proc, and the process
// stop watcher that ProcessMon sets up (no events are raised here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        int processId;

        public ManagementObject(int processId)
        {
            this.processId = processId;
        }

        /// <summary>
        /// GetOwner: puts the user name owning the process in args[0]; returns 0 on success.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "GetOwner") throw new NotSupportedException(methodName);
            string uidLine = File.ReadAllLines("/proc/" + processId + "/status").FirstOrDefault(l => l.StartsWith("Uid:"));
            if (uidLine == null) return 2;
            string uid = uidLine.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            foreach (string line in File.ReadAllLines("/etc/passwd"))
            {
                string[] f = line.Split(':');
                if (f.Length > 2 && f[2] == uid)
                {
                    args[0] = f[0];
                    return 0;
                }
            }
            return 2;
        }
    }

    public class ManagementObjectSearcher
    {
        string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        /// <summary>
        /// Answers "Select * From Win32_Process Where ProcessID = N" with that process, if it runs.
        /// </summary>
        public List<ManagementObject> Get()
        {
            Match m = Regex.Match(query, @"from\s+Win32_Process\s+where\s+ProcessID\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            if (!m.Success) throw new NotSupportedException(query);
            List<ManagementObject> result = new List<ManagementObject>();
            if (Directory.Exists("/proc/" + m.Groups[1].Value)) result.Add(new ManagementObject(int.Parse(m.Groups[1].Value)));
            return result;
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string query) { }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementBaseObject
    {
        public Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        public ManagementEventWatcher(WqlEventQuery query) { }
        public event EventArrivedEventHandler EventArrived;
        public void Start() { }
    }
}
