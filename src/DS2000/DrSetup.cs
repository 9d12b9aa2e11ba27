/*
 * Silently runs dpinst_amd64.exe from the Win10 folder under the current directory with the /S
 * argument and blocks until it exits; the installer's own exit code is not inspected.
 */
using System.Diagnostics;

namespace DS2000
{
    public class DrSetup
    {
        private static readonly string STTool_Path = "Win10";
        internal static string STTool = "dpinst_amd64.exe";

        public bool ST_Driver_Setup()
        {
            try
            {
                Process S_Cmd = new Process();
                S_Cmd.StartInfo.FileName = STTool_Path + "/" + STTool;
                S_Cmd.StartInfo.Arguments = " /S";
                S_Cmd.StartInfo.CreateNoWindow = true;        //不建立新視窗
                S_Cmd.Start();
                S_Cmd.WaitForExit();
                if (S_Cmd != null) S_Cmd.Close();
            }
            catch
            { return false; }
            // False only when the installer is missing or fails to start.
            return true;
        }
    }
}
