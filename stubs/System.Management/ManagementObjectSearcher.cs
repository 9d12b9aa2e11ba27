// Stand-in for WMI (System.Management), which Mono does not implement: only the members that
// USBlib.UsingWmi calls. A SELECT on Win32_PnPEntity gives one object per USB device file
// "<port>-<level>_<VID>_<PID>" in the hardware folder $STUB_DEVICES (first line: its version).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            internal set { properties[propertyName] = value; }
        }
    }

    public class ManagementObjectCollection : List<ManagementBaseObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection result = new ManagementObjectCollection();
            string folder = Environment.GetEnvironmentVariable("STUB_DEVICES");
            // In this stub, any other query, or a $STUB_DEVICES folder that is unset or absent,
            // gives an empty collection; real WMI runs any WQL query against the system.
            if (!Regex.IsMatch(query, @"^\s*SELECT\s.+\sFROM\s+Win32_PnPEntity\s*$", RegexOptions.IgnoreCase) || !Directory.Exists(folder))
                return result;
            foreach (string file in Directory.GetFiles(folder))
            {
                Match m = Regex.Match(Path.GetFileName(file), "^([0-9]+)-([0-9]+)_([0-9A-F]{4})_([0-9A-F]{4})$");
                if (!m.Success) continue;
                string ids = "USB\\VID_" + m.Groups[3].Value + "&PID_" + m.Groups[4].Value;
                string version = File.ReadAllLines(file)[0].Trim();
                ManagementBaseObject device = new ManagementBaseObject();
                device["DeviceID"] = ids + "\\" + m.Groups[1].Value + "&" + m.Groups[2].Value;
                device["HardwareID"] = new string[] { ids + "&REV_" + version, ids };
                result.Add(device);
            }
            return result;
        }
    }
}
