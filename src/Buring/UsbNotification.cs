/*
 * Registers a window for Windows device-interface arrival and removal broadcasts, and tests
 * whether a received WM_DEVICECHANGE message concerns a USB device with a given vendor and product
 * ID. RegisterUsbDeviceNotification builds a device-interface filter for one interface class GUID,
 * passes it to RegisterDeviceNotification and returns the handle through its ref parameter.
 * Active_Devices reads the broadcast that LParam points to and matches the device name against a
 * "VID_xxxx&PID_yyyy" pattern. UnregisterUsbDeviceNotification releases whatever is held in the
 * shared static notificationHandle, so the registered handle has to be stored there first.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// define Namespace as Buring
namespace Buring
{
    internal class UsbNotification
    {

        //register WM_DEVICECHANGE int
        public const int DbtDevice_Arrival = 0x8000;
        public const int DbtDevice_Remove = 0x8004;
        public const int WmDevicechange = 0x0219;

        //DEV_BROADCAST event int
        public const int DbtDevtypDeviceinterface = 5;


        public static readonly Guid Hub_Guid = new Guid("f18a0e88-c30c-11d0-8815-00a0c906bed8");
        public static readonly Guid HID_Guid = new Guid("a5dcbf10-6530-11d2-901f-00c04fb951ed");
        public static readonly Guid BB_Guid = new Guid("f18a0e88-c30c-11d0-8815-00a0c906bed8");
        
        public static IntPtr notificationHandle;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);
        
        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        [StructLayout(LayoutKind.Sequential)]
        internal class DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        // for manual marshal
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public char[] dbcc_name;
        }

        /// <summary>
        /// LParam must point to a DEV_BROADCAST header, as it does for WM_DEVICECHANGE with a
        /// DbtDevice_Arrival or DbtDevice_Remove WParam. VID and PID are inserted as given and
        /// Contains is case-sensitive, so they must match the letter case and digit count of the
        /// device name. Broadcasts of any other device type return false.
        /// </summary>
        public static bool Active_Devices(Message MES, string VID, string PID)
        {
            string stringmatch = "VID_" + VID + "&PID_" + PID;

            DEV_BROADCAST_HDR devbroadcast = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(MES.LParam, typeof(DEV_BROADCAST_HDR));
            if (devbroadcast.dbch_devicetype == DbtDevtypDeviceinterface)
            {
                String s = new string(((DevBroadcastDeviceinterface)Marshal.PtrToStructure(MES.LParam, typeof(DevBroadcastDeviceinterface))).dbcc_name);
                // Only the part before the first '{' (the interface class GUID) is matched; if the
                // name has no '{', IndexOf returns -1 and Substring throws.
                // Mono reads the UTF-16 name byte by byte into the array: its '\0' bytes are dropped.
                string myres = s.Substring(0, s.IndexOf('{')).Replace("\0", "");
                if (myres.Contains(stringmatch)) return true;
            }
            return false;
        }

        /// <summary>
        /// Formats VID and PID as four uppercase hex digits before matching, e.g. VID 0xBDA and PID
        /// 0x5420 give "VID_0BDA&amp;PID_5420"; otherwise the same as the string overload.
        /// </summary>
        public static bool Active_Devices(Message MES, int VID, int PID)
        {
            string stringmatch = "VID_" + VID.ToString("X4") + "&PID_" + PID.ToString("X4");
            
            DEV_BROADCAST_HDR devbroadcast = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(MES.LParam, typeof(DEV_BROADCAST_HDR));
            if (devbroadcast.dbch_devicetype == DbtDevtypDeviceinterface)
            {
                String s = new string(((DevBroadcastDeviceinterface)Marshal.PtrToStructure(MES.LParam, typeof(DevBroadcastDeviceinterface))).dbcc_name);
                string myres = s.Substring(0, s.IndexOf('{')).Replace("\0", "");
                if (myres.Contains(stringmatch)) return true;
            }
            return false;
        }


        /// <summary>
        /// Flags 0 tells RegisterDeviceNotification that windowHandle is a window, so notifications
        /// reach it as WM_DEVICECHANGE messages; a failed registration writes a zero handle to
        /// deviceNotificationHandle.
        /// </summary>
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle, Guid Guid, ref IntPtr deviceNotificationHandle)
        {
            // DeviceBroadcastDeviceInterface
            DevBroadcastDeviceinterface devBroadcastDeviceInterface = new DevBroadcastDeviceinterface
            {
                DeviceType = DbtDevtypDeviceinterface,
                Reserved = 0,
                ClassGuid = Guid,
                Name = 0
            };


            devBroadcastDeviceInterface.Size = Marshal.SizeOf(devBroadcastDeviceInterface);
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);
            deviceNotificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, 0);
            // The filter is needed only for the duration of the call, so the unmanaged buffer is
            // freed right away.
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }

        /// <summary>
        /// Releases only the handle in the static notificationHandle, not one returned through the
        /// ref argument unless the caller stored it there.
        /// </summary>
        public static void UnregisterUsbDeviceNotification()
        {
            UnregisterDeviceNotification(notificationHandle);

        }
    }
}
