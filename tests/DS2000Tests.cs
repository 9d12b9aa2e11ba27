/*
 * Checks that ST_Driver_Setup puts STDevice.inf into the Rig's devices folder, and that it fails
 * once Win10/dpinst_amd64.exe is gone.
 */
using System.IO;
using DS2000;
using Xunit;

namespace Tests
{
    public class DS2000Tests
    {
        [Fact]
        public void ST_Driver_Setup_installs_the_kits_driver()
        {
            using (Rig rig = new Rig())
            {
                Assert.True(new DrSetup().ST_Driver_Setup());
                Assert.True(File.Exists(rig.Device("drivers/STDevice.inf")));
                // The relative path resolves inside the Rig folder, which is the current
                // directory.
                File.Delete("Win10/dpinst_amd64.exe");
                Assert.False(new DrSetup().ST_Driver_Setup());
            }
        }
    }
}
