/*
 * Finds USB devices through WMI's Win32_PnPEntity and filters them by text in their DeviceID. The
 * public methods build a "VID_xxxx&PID_" match and read PIDs, a count or a revision from the
 * matching entities. Each call runs a fresh query.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace USBlib
{
    public class UsingWmi
    {
        // Every PnP entity whose DeviceID is a USB device id holding the given text.
        private List<ManagementBaseObject> USB_Devices(string match)
        {
            List<ManagementBaseObject> devices = new List<ManagementBaseObject>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
            foreach (ManagementBaseObject device in searcher.Get())
            {
                string id = device["DeviceID"] as string;
                // Contains is case-sensitive, so VID and PID text must be given in the case the
                // DeviceID uses.
                if (id != null && id.StartsWith("USB\\") && id.Contains(match)) devices.Add(device);
            }
            return devices;
        }

        public string[] List_PID(int VID)
        {
            List<string> pid = new List<string>();
            // Formats the VID as four uppercase hex digits, so 0x0BDA gives the match
            // "VID_0BDA&PID_".
            foreach (ManagementBaseObject device in USB_Devices("VID_" + VID.ToString("X4") + "&PID_"))
            {
                string id = (string)device["DeviceID"];
                // Takes the four characters after "&PID_", so "USB\VID_0BDA&PID_5420\1&1" gives
                // "5420"; two devices with one PID add it twice.
                pid.Add(id.Substring(id.IndexOf("&PID_") + "&PID_".Length, 4));
            }
            return pid.ToArray();
        }

        public int Devices_Count(string VID, string PID)
        {
            return USB_Devices("VID_" + VID + "&PID_" + PID).Count;
        }

        public string Get_Revision(string VID, string PID)
        {
            // Returns the text after "&REV_" from the first HardwareID that has one, so
            // "...&REV_0105" gives "0105"; gives "" when no matching device carries a revision.
            foreach (ManagementBaseObject device in USB_Devices("VID_" + VID + "&PID_" + PID))
                foreach (string hardware_id in (string[])device["HardwareID"])
                    if (hardware_id.Contains("&REV_"))
                        return hardware_id.Substring(hardware_id.IndexOf("&REV_") + "&REV_".Length);
            return "";
        }
    }
}
