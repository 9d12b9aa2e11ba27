/*
 * Reads hub firmware versions and flashes hub firmware through RHC.exe in the RHC folder under the
 * current directory. Versions come either from the UsingWmi helper, looked up by vendor and
 * product ID, or from the tool's -showVer output in RHCVer.log. Flashing runs the tool directly
 * with -flash, or runs a batch file through a hidden cmd.exe. Each flashing path deletes RHC.log
 * before starting and reports success only if the newly written log contains "Update Fw Success".
 * Exceptions are caught and end in false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace USBlib
{
    public class RTS54XX
    {
        private const int USB_VID = 0xBDA;
        private readonly string RHCTool_Path = "RHC";
        private string RHCTool = "RHC.exe";
        private string RHC5420Bat = "5420.bat";
        private string RHC5411Bat = "5411.bat";

        private string RTS5420BIN_File_Path = string.Empty;
        private string RTS5411BIN_File_Path = string.Empty;

        /// <summary>
        /// Records the file names of the last RHC entries containing MatterhornRTS5420 and
        /// MatterhornRTS5411; the index test is &gt; 0 because each entry begins with the folder
        /// name.
        /// </summary>
        public RTS54XX()
        {
            foreach (string file in Directory.GetFileSystemEntries("RHC/"))
            {
                if (file.IndexOf("MatterhornRTS5420") > 0)
                {
                    RTS5420BIN_File_Path = file;
                    RTS5420BIN_File_Path = RTS5420BIN_File_Path.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                }
                if (file.IndexOf("MatterhornRTS5411") > 0)
                {
                    RTS5411BIN_File_Path = file;
                    RTS5411BIN_File_Path = RTS5411BIN_File_Path.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                }
            }
        }

        /// <summary>
        /// Device_PID is product ID text such as "5420", paired with vendor "0BDA". Exactly one
        /// matching device returns its revision, several return the text "Find several devices",
        /// and none returns an empty string.
        /// </summary>
        public string Readversion(string Device_PID)
        {
            UsingWmi USBinfo = new UsingWmi();
            string[] pid = USBinfo.List_PID(USB_VID);

            if (USBinfo.Devices_Count(USB_VID.ToString("X4"), Device_PID) == 1)
                return USBinfo.Get_Revision(USB_VID.ToString("X4"), Device_PID);
            else if (USBinfo.Devices_Count(USB_VID.ToString("X4"), Device_PID) > 1)
                return "Find several devices";
            else return "";
        }

        /// <summary>
        /// The log line must begin with "Cur Hub Ver[": the prefix is cut by length and the next
        /// four characters are kept, e.g. "Cur Hub Ver[1.02]" gives "1.02". A missing log, no such
        /// line, or fewer than four remaining characters (which throws and is caught) all return an
        /// empty string.
        /// </summary>
        public string Readversion(short Port_num, short Port_level)
        {

            string LogLine = "";
            try
            {
                // Removing the previous log makes sure that any version read comes from this run.
                if (File.Exists(RHCTool_Path + "/RHCVer.log")) File.Delete(RHCTool_Path + "/RHCVer.log");
                Process S_Cmd = new Process();
                S_Cmd.StartInfo.FileName = RHCTool_Path + "/RHC.exe";
                S_Cmd.StartInfo.Arguments = " -port " + Port_num + " -level " + Port_level + " -showVer ";
                S_Cmd.StartInfo.WorkingDirectory = RHCTool_Path;
                S_Cmd.StartInfo.CreateNoWindow = true;
                S_Cmd.StartInfo.UseShellExecute = false;
                S_Cmd.Start();
                S_Cmd.WaitForExit();
                if (S_Cmd != null) S_Cmd.Close();
                if (File.Exists(RHCTool_Path + "/RHCVer.log"))
                {
                    using (StreamReader oStreamReader = new StreamReader(RHCTool_Path + "/RHCVer.log"))
                    {
                        while (!oStreamReader.EndOfStream)
                        {
                            LogLine = oStreamReader.ReadLine();
                            if (LogLine.Contains("Cur Hub Ver[")) return LogLine.Remove(0, "Cur Hub Ver[".Length).Remove(4);
                        }
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Port_num and Port_level are passed to RHC.exe unchanged to select the hub, and Binfile
        /// is quoted so it may contain spaces.
        /// </summary>
        public bool Update(short Port_num, short Port_level, string Binfile)
        {
            try
            {
                if (File.Exists(RHCTool_Path + "/RHC.log")) File.Delete(RHCTool_Path + "/RHC.log");
                Process flash_cmd = new Process();
                flash_cmd.StartInfo.WorkingDirectory = RHCTool_Path;                                        //設定程式執行Working Directory
                flash_cmd.StartInfo.FileName = RHCTool_Path + "/RHC.exe";                                  //設定程式執行檔路徑
                flash_cmd.StartInfo.Arguments = " -port " + Port_num + " -level " + Port_level + " -flash \"" + Binfile + "\"";      //設定程式執行參數
                flash_cmd.StartInfo.CreateNoWindow = true;                                                  //不建立新視窗
                flash_cmd.StartInfo.UseShellExecute = false;
                // Output is redirected and read in the background, so a tool writing more than the
                // pipe holds cannot block before exiting.
                flash_cmd.StartInfo.RedirectStandardInput = true;                                           //可能接受來自呼叫程式的輸出資料
                flash_cmd.StartInfo.RedirectStandardOutput = true;                                          //可能將輸出資訊寫入 StandardOutput資料流
                flash_cmd.StartInfo.RedirectStandardError = true;                                           //把外部程序的錯誤輸出讀到程式裡來
                flash_cmd.Start();                                                                          //啟動RHC.exe
                // No OutputDataReceived or ErrorDataReceived handler is attached, so the
                // asynchronous reads only drain the streams; the result comes solely from RHC.log.
                flash_cmd.BeginOutputReadLine();
                flash_cmd.BeginErrorReadLine();
                flash_cmd.WaitForExit();
                if (flash_cmd != null) flash_cmd.Close();

                if (File.Exists(RHCTool_Path + "/RHC.log"))
                {
                    using (StreamReader oStreamReader = new StreamReader(RHCTool_Path + "/RHC.log"))
                    {
                        while (!oStreamReader.EndOfStream)
                        {
                            if (oStreamReader.ReadLine().Contains("Update Fw Success"))
                                return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged to Trace with a timestamp, and the method returns false.
                Trace.WriteLine(string.Format("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ex));
            }
            return false;
        }
        /// <summary>
        /// The outer cmd.exe runs a second cmd.exe that takes its commands from redirected standard
        /// input: first a change to StartPath under the current directory, then cmdStr followed by
        /// &amp;exit, then exit. For Update_RTS5420 it sends cd /d "&lt;current directory&gt;\RHC"
        /// and then "5420.bat &amp;exit". Success requires RHC.log in the RHC folder to hold
        /// "Update Fw Success", so it depends on what the command writes there.
        /// </summary>
        public bool RunAsCmd(string StartPath, string cmdStr)
        {
            try
            {
                if (File.Exists(RHCTool_Path + "/RHC.log")) File.Delete(RHCTool_Path + "/RHC.log");
                Process myPro = new Process();
                myPro.StartInfo.FileName = "cmd.exe";
                myPro.StartInfo.Arguments = "/c C:\\Windows\\System32\\cmd.exe ";
                myPro.StartInfo.Verb = "RunAs";                 //system administrator
                myPro.StartInfo.UseShellExecute = false;
                myPro.StartInfo.RedirectStandardInput = true;   //接受來自呼叫程式的輸入資訊 Process(cmd.exe) Start
                myPro.StartInfo.RedirectStandardOutput = true;  //由呼叫程式獲取輸出資訊  Process(.bat) out put console
                myPro.StartInfo.RedirectStandardError = true;   //執行程式掛掉時，也會讀取其error output
                myPro.StartInfo.CreateNoWindow = true;          //hidden console
                myPro.Start();
                // Nothing consumes these output events; starting the reads keeps the child from
                // blocking on full pipes.
                myPro.BeginOutputReadLine();
                myPro.BeginErrorReadLine();
                myPro.StandardInput.WriteLine("cd /d \"" + Environment.CurrentDirectory + "\\" + StartPath + "\"");  //StandardInput 資料流寫入
                string vUpdateInstruction = string.Format("{0} {1}", cmdStr, "&exit");
                myPro.StandardInput.WriteLine(vUpdateInstruction);              //執行RHC Update
                myPro.StandardInput.WriteLine("exit");                      //執行exit離開
                myPro.StandardInput.AutoFlush = true;                       //將輸出寫入流
                myPro.WaitForExit();
                if (myPro != null) myPro.Close();
                if (File.Exists(RHCTool_Path + "/RHC.log"))
                {
                    using (StreamReader oStreamReader = new StreamReader(RHCTool_Path + "/RHC.log"))
                    {
                        while (!oStreamReader.EndOfStream)
                        {
                            string Loger = oStreamReader.ReadLine();
                            if (Loger.Contains("Update Fw Success"))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions in this path go to the console rather than to Trace.
                Console.WriteLine(e);
            }
            return false;
        }
        /// <summary>
        /// Flashes by running 5420.bat from the RHC folder; Update_RTS5411 does the same with
        /// 5411.bat.
        /// </summary>
        public bool Update_RTS5420()
        {
            return RunAsCmd(RHCTool_Path, RHC5420Bat);
        }
        public bool Update_RTS5411()
        {
            return RunAsCmd(RHCTool_Path, RHC5411Bat);
        }
        /// <summary>
        /// Looks up the device with product ID text "5420" under vendor 0BDA; Readversion_RTS5411
        /// uses "5411".
        /// </summary>
        public string Readversion_RTS5420()
        {
            return Readversion("5420");
        }
        public string Readversion_RTS5411()
        {
            return Readversion("5411");
        }
    }

}
