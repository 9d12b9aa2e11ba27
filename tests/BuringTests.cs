/*
 * Tests Form1 and UsbNotification.Active_Devices with a WM_DEVICECHANGE message built by hand.
 * Device_Change writes the broadcast into unmanaged memory. The window test opens the form inside
 * a Rig, checks the version log written on load, and then delivers a hub arrival through the
 * form's window target.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Buring;
using Xunit;

namespace Tests
{
    public class BuringTests
    {
        // WM_DEVICECHANGE laid out in unmanaged memory as Windows lays out DEV_BROADCAST_DEVICEINTERFACE.
        private static Message Device_Change(int change, int device_type, string pid)
        {
            string name = "\\\\?\\USB#VID_0BDA&PID_" + pid + "#1&1#{" + UsbNotification.Hub_Guid + "}";
            byte[] data = new byte[1024];
            // dbcc_size is the 28-byte header (size, device type, reserved, GUID at offset 12)
            // plus the UTF-16 name and its terminator: the 68-character name gives 28 + 2 × 69 =
            // 166.
            BitConverter.GetBytes(28 + 2 * (name.Length + 1)).CopyTo(data, 0);
            BitConverter.GetBytes(device_type).CopyTo(data, 4);
            UsbNotification.Hub_Guid.ToByteArray().CopyTo(data, 12);
            Encoding.Unicode.GetBytes(name).CopyTo(data, 28);
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, buffer, data.Length);
            // WParam carries the event code and LParam points at the broadcast, as Windows passes
            // them.
            return Message.Create(IntPtr.Zero, UsbNotification.WmDevicechange, (IntPtr)change, buffer);
        }

        [Fact]
        public void The_window_shows_the_versions_and_each_hub_arrival()
        {
            using (new Rig())
            using (Form1 form = new Form1())
            {
                form.Show();
                // Show creates the handle, so OnHandleCreated has already registered and stored a
                // non-zero notification handle.
                Assert.NotEqual(IntPtr.Zero, UsbNotification.notificationHandle);
                TextBox log = form.Controls.OfType<TextBox>().Single();
                // These versions come from the dock files the Rig places in its devices folder.
                Assert.Equal("RTS5420 version: 0105|RTS5411 version: 0102|RTD2142 version: 03|", log.Text.Replace(Environment.NewLine, "|"));
                Message arrival = Device_Change(UsbNotification.DbtDevice_Arrival, UsbNotification.DbtDevtypDeviceinterface, "5420");
                // Sending the message through WindowTarget reaches the form's WndProc as a real
                // window message would.
                form.WindowTarget.OnMessage(ref arrival);
                Assert.EndsWith("|RTS5420 hub arrived|RTS5420 version: 0105|RTS5411 version: 0102|RTD2142 version: 03|", log.Text.Replace(Environment.NewLine, "|"));
                form.Close();
            }
        }

        [Fact]
        public void Active_Devices_matches_only_the_hub_of_a_device_interface_broadcast()
        {
            Message hub = Device_Change(UsbNotification.DbtDevice_Arrival, UsbNotification.DbtDevtypDeviceinterface, "5420");
            Assert.True(UsbNotification.Active_Devices(hub, 0x0BDA, 0x5420));
            Assert.True(UsbNotification.Active_Devices(hub, "0BDA", "5420"));
            Assert.False(UsbNotification.Active_Devices(hub, 0x0BDA, 0x5411));
            // A device type other than DbtDevtypDeviceinterface is rejected even when the name
            // matches.
            Message port = Device_Change(UsbNotification.DbtDevice_Arrival, 3, "5420");
            Assert.False(UsbNotification.Active_Devices(port, 0x0BDA, 0x5420));
        }
    }
}
