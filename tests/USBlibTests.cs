/*
 * Tests RTS54XX, UsingWmi and RTD against the Rig's dock files through the stubbed WMI and kit
 * tools. They cover reading versions by PID or by port and level, listing a vendor's PIDs, and
 * flashing images. Talkative_RHC swaps in an RHC.exe that floods its output before working, and
 * the updates after it run on a task with a 30-second limit.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using USBlib;
using Xunit;

namespace Tests
{
    public class USBlibTests
    {
        [Fact]
        public void Readversion_RTS5420_gives_the_one_hubs_revision_else_nothing_or_several()
        {
            using (Rig rig = new Rig())
            {
                RTS54XX hubs = new RTS54XX();
                Assert.Equal("0105", hubs.Readversion_RTS5420());
                // A copy under a second port name makes a second 5420 hub show up in the WMI
                // query.
                File.Copy(rig.Device("1-1_0BDA_5420"), rig.Device("2-1_0BDA_5420"));
                Assert.Equal("Find several devices", hubs.Readversion_RTS5420());
                File.Delete(rig.Device("1-1_0BDA_5420"));
                File.Delete(rig.Device("2-1_0BDA_5420"));
                // With no 5420 device file left, the reading is empty.
                Assert.Equal("", hubs.Readversion_RTS5420());
            }
        }

        [Fact]
        public void List_PID_gives_every_device_of_the_vendor_and_no_other()
        {
            using (Rig rig = new Rig())
            {
                // A device of vendor 046D must stay out of the 0BDA list.
                File.WriteAllText(rig.Device("3-1_046D_C52B"), "1200");
                string[] pid = new UsingWmi().List_PID(0x0BDA);
                // Sorted first, because Directory.GetFiles gives no guaranteed order.
                Array.Sort(pid);
                Assert.Equal(new[] { "5411", "5420" }, pid);
            }
        }

        [Fact]
        public void Readversion_by_port_and_level()
        {
            using (new Rig())
            {
                RTS54XX hubs = new RTS54XX();
                Assert.Equal("0105", hubs.Readversion(1, 1));
                // The dock has no device at port 3, level 1, so the reading is empty.
                Assert.Equal("", hubs.Readversion(3, 1));
            }
        }

        [Fact]
        public void Update_flashes_the_hub_with_an_image_that_is_there()
        {
            using (new Rig())
            {
                RTS54XX hubs = new RTS54XX();
                Assert.False(hubs.Update(1, 1, "Missing.bin"));
                Assert.True(hubs.Update(1, 1, "MatterhornRTS5420.bin"));
                // After the flash, the same hub reads 0107 instead of 0105.
                Assert.Equal("0107", hubs.Readversion(1, 1));
                Talkative_RHC();
                Task<bool> flash = Task.Run(() => hubs.Update(1, 1, "MatterhornRTS5420.bin"));
                // Wait(30000) bounds the run, so a tool stuck on a full output pipe fails the test
                // instead of hanging it.
                Assert.True(flash.Wait(30000) && flash.Result);
            }
        }

        [Fact]
        public void Update_RTS5411_runs_the_kits_batch_file()
        {
            using (Rig rig = new Rig())
            {
                Assert.True(new RTS54XX().Update_RTS5411());
                // After the kit's batch file runs, the 5411 hub's device file starts with version
                // 0104.
                Assert.Equal("0104", File.ReadAllLines(rig.Device("1-2_0BDA_5411"))[0]);
                Talkative_RHC();
                Task<bool> flash = Task.Run(() => new RTS54XX().Update_RTS5411());
                Assert.True(flash.Wait(30000) && flash.Result);
            }
        }

        // RHC.exe as a tool that writes more than a pipe holds before it does its work.
        private static void Talkative_RHC()
        {
            // The real tool is kept as RHC.sh; the script writes 100000 zero bytes to stdout, then
            // execs it with the same arguments.
            File.Copy("RHC/RHC.exe", "RHC/RHC.sh");
            File.WriteAllText("RHC/RHC.exe", "#!/bin/sh\nhead -c 100000 /dev/zero\nexec \"$(dirname \"$0\")/RHC.sh\" \"$@\"\n");
        }

        [Fact]
        public void Update_RTD_flashes_the_attached_RTD2142()
        {
            using (Rig rig = new Rig())
            {
                Assert.True(new RTD().Update_RTD());
                // The attached RTD2142's device file now holds exactly the kit's image.
                Assert.Equal(File.ReadAllText("RTD2142/Matterhorn_RTD2142.bin"), File.ReadAllText(rig.Device("RTD2142")));
                File.Delete(rig.Device("RTD2142"));
                // With no RTD2142 attached, the update reports failure.
                Assert.False(new RTD().Update_RTD());
            }
        }

        [Fact]
        public void ReadRTD_Ver_gives_the_RTD2142s_version()
        {
            using (new Rig())
            {
                Assert.Equal("03", new RTD().ReadRTD_Ver());
            }
        }
    }
}
