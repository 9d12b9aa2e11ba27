/*
 * Drives the external RTD2142/ISPTool.exe to flash firmware and to read its version, taking
 * results only from text files the tool writes in that folder. Update_RTD first locates the
 * firmware image by name, then runs the tool with ISP and that file; RTD_Readversion runs it with
 * ReadVersion and parses Version.txt. Any exception is swallowed and becomes a false or empty
 * result.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace USBlib
{
    public class RTD
    {
        private static readonly string RTDTool_Path = "RTD2142";
        internal static string ISPTool = "ISPTool.exe";
        private static string BIN_File_Path = string.Empty;

        public RTD()
        {

        }
        /// <summary>
        /// Keeps the file-name part of the last RTD2142 entry whose path contains Matterhorn, e.g.
        /// "RTD2142/Matterhorn.bin" splits into the folder and that name; with no match the static
        /// path keeps its previous value.
        /// </summary>
        public void RTD2142U_Realtek()
        {
            foreach (string file in Directory.GetFileSystemEntries("RTD2142/"))
            {
                if (file.IndexOf("Matterhorn") > 0)
                {
                    BIN_File_Path = file;
                    BIN_File_Path = BIN_File_Path.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                }
            }
        }
        public bool Update_RTD()
        {
            this.RTD2142U_Realtek();
            bool FlashRes = false;
            try
            {
                // Deleting the old result first means that a run writing no file throws on open
                // and yields false instead of a stale result.
                if (File.Exists(RTDTool_Path + "/IspResult.txt")) File.Delete(RTDTool_Path + "/IspResult.txt");
                Process S_Cmd = new Process();
                S_Cmd.StartInfo.FileName = RTDTool_Path + "/ISPTool.exe";
                S_Cmd.StartInfo.Arguments = " ISP \"" + BIN_File_Path + "\"";
                S_Cmd.StartInfo.CreateNoWindow = true;                      //不建立新視窗
                S_Cmd.Start();
                S_Cmd.WaitForExit();
                if (S_Cmd != null) S_Cmd.Close();
                String ISPResult = string.Empty;
                using (StreamReader oStreamReader = new StreamReader(RTDTool_Path + "/IspResult.txt"))
                {
                    ISPResult = oStreamReader.ReadLine().Trim();
                }
                // Success is decided from the first line of the result file only.
                FlashRes = ISPResult.Contains("0x0");
            }
            catch
            {
            }
            return FlashRes;
        }
        public string ReadRTD_Ver()
        {
            return this.RTD_Readversion();
        }
        public string RTD_Readversion()
        {
            string[] version_res = new string[3];
            String ver = null;
            try
            {
                if (File.Exists(RTDTool_Path + "/Version.txt")) File.Delete(RTDTool_Path + "/Version.txt");
                Process S_Cmd = new Process();
                S_Cmd.StartInfo.FileName = RTDTool_Path + "/ISPTool.exe";
                S_Cmd.StartInfo.Arguments = "ReadVersion";
                S_Cmd.StartInfo.CreateNoWindow = true;                      //不建立新視窗
                S_Cmd.Start();
                S_Cmd.WaitForExit();
                if (S_Cmd != null) S_Cmd.Close();
                if (File.Exists(RTDTool_Path + "/Version.txt"))
                {
                    version_res = File.ReadAllLines(RTDTool_Path + "/Version.txt", Encoding.Default);
                    if (version_res[1].Contains("Success"))
                    {
                        // Keeps only the last character of the fourth line, so the method returns
                        // "0" plus that character, e.g. "05"; a second line without Success gives
                        // "0" + "00" = "000".
                        ver = version_res[3].Substring(version_res[3].Length - 1);
                    }
                    else
                        ver = "00";
                }
            }
            catch { }
            // A failure before the version is read leaves ver null, and "" is returned.
            return ver == null ? "" : ("0" + ver);
        }
    }
}
