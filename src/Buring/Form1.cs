/*
 * Shows the firmware versions of the RTS5420 and RTS5411 hubs and the RTD2142 in a log box. The
 * versions are shown on load, after each update or driver button, and whenever a watched hub
 * arrives or leaves. Hub notifications are registered once the window handle exists and
 * unregistered when the form closes. WndProc picks WM_DEVICECHANGE arrivals and removals out of
 * the message stream and matches them against vendor 0x0BDA.
 */
using System;
using System.Windows.Forms;
using DS2000;
using USBlib;

namespace Buring
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One instance of each helper serves both the version readout and the update buttons for
        /// the life of the form.
        /// </summary>
        private readonly RTS54XX RTS = new RTS54XX();
        private readonly RTD RTD2142 = new RTD();
        private readonly DrSetup ST = new DrSetup();

        public Form1()
        {
            InitializeComponent();
        }

        private void Log(string text)
        {
            textBox1.AppendText(text + Environment.NewLine);
        }

        private void Show_Versions()
        {
            // Every call queries all three devices afresh, so the log reflects the hardware after
            // the latest action.
            Log("RTS5420 version: " + RTS.Readversion_RTS5420());
            Log("RTS5411 version: " + RTS.Readversion_RTS5411());
            Log("RTD2142 version: " + RTD2142.ReadRTD_Ver());
        }

        private void Show_Result(string job, bool result)
        {
            // For example, Show_Result("Update RTS5411", false) logs "Update RTS5411: Fail" and
            // then the three version lines.
            Log(job + (result ? ": OK" : ": Fail"));
            Show_Versions();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Registration needs the window handle, which first exists here; the returned handle
            // is kept in the shared static field notificationHandle.
            UsbNotification.RegisterUsbDeviceNotification(Handle, UsbNotification.Hub_Guid, ref UsbNotification.notificationHandle);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            UsbNotification.UnregisterUsbDeviceNotification();
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handling runs first, so every message is processed normally before
            // WM_DEVICECHANGE is inspected.
            base.WndProc(ref m);
            if (m.Msg != UsbNotification.WmDevicechange) return;
            int change = (int)m.WParam;
            if (change != UsbNotification.DbtDevice_Arrival && change != UsbNotification.DbtDevice_Remove) return;
            foreach (int pid in new int[] { 0x5420, 0x5411 })
            {
                if (!UsbNotification.Active_Devices(m, 0x0BDA, pid)) continue;
                // The PID is printed as four uppercase hex digits, so 0x5420 logs "RTS5420 hub
                // arrived".
                Log("RTS" + pid.ToString("X4") + (change == UsbNotification.DbtDevice_Arrival ? " hub arrived" : " hub removed"));
                Show_Versions();
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            Show_Versions();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Show_Result("Update RTS5420", RTS.Update_RTS5420());
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Show_Result("Update RTS5411", RTS.Update_RTS5411());
        }

        private void button3_Click(object sender, EventArgs e)
        {
            Show_Result("Update RTD2142", RTD2142.Update_RTD());
        }

        private void button4_Click(object sender, EventArgs e)
        {
            Show_Result("Install ST driver", ST.ST_Driver_Setup());
        }
    }
}
