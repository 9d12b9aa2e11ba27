using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The code works from the process's current folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // A fresh folder laid out as the program's own: the kit's RHC/, RTD2142/ and Win10/, and the
    // hardware folder devices/ ($STUB_DEVICES) with the dock attached.
    public sealed class Rig : IDisposable
    {
        private static readonly string Stubs = FindStubs();
        private readonly string home = Environment.CurrentDirectory;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Rig()
        {
            Directory.CreateDirectory(Device(""));
            Process.Start("cp", "-r " + Stubs + "/RHC " + Stubs + "/RTD2142 " + Stubs + "/Win10 " + Folder).WaitForExit();
            foreach (string file in Directory.GetFiles(Path.Combine(Stubs, "dock")))
                File.Copy(file, Device(Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("STUB_DEVICES", Device(""));
            Environment.CurrentDirectory = Folder;
        }

        public string Device(string name)
        {
            return Path.Combine(Folder, "devices", name);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = home;
            Directory.Delete(Folder, true);
        }

        private static string FindStubs()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs"))) folder = folder.Parent;
            string stubs = Path.Combine(folder.FullName, "stubs");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "System32") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            return stubs;
        }
    }
}
