namespace QuaviRex.Helpers
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Locates, configures startup for, and shuts down the companion DejaDesktop program for the
    /// current user.
    /// </summary>
    public class DejaDesktopHelper
    {
        private const string TAG = "DejaDesktopHelper";
        private const string REGISTRY_MAIN = @"Software\BradaVex\DejaDesktop";
        private const string REGISTRY_DATAPATH = @"Software\BradaVex\DejaDesktop\DataPath";
        private const string EXE_NAME = "DejaDesktop.exe";

        private const string REGISTRY_STARTUP = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Null unless a registered data directory actually holds the exe; the Run entry then
        /// overrides the directory only if it names an existing file.
        /// </summary>
        private static string INSTALL_PATH
        {
            get
            {
                string sDir = null;
                List<string> arrDirectories = null;
                
                string sStartupCommand = null;

                // Directories are stored as value names under the DataPath key, not as values, and
                // the first one containing the exe wins.
                arrDirectories = RegistryHelper.GetValueNames(Registry.CurrentUser, REGISTRY_DATAPATH);
                if (arrDirectories != null)
                {
                    foreach(string sTempDir in arrDirectories)
                    {
                        if (!string.IsNullOrEmpty(sTempDir) && Directory.Exists(sTempDir) && File.Exists(System.IO.Path.Combine(sTempDir, EXE_NAME)))
                        {
                            sDir = sTempDir;
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sDir))
                {
                    // make sure the found path exists and has the correct exe (get it from Run at startup if need by)
                    sStartupCommand = RegistryHelper.GetString(Registry.CurrentUser, REGISTRY_STARTUP, "Dejadesktop", null);
                    if (!string.IsNullOrEmpty(sStartupCommand))
                    {
                        // strip off /Icon or -icon suffix
                        sStartupCommand = sStartupCommand.Replace("-icon", "");
                        sStartupCommand = sStartupCommand.Replace("-Icon", "");
                        sStartupCommand = sStartupCommand.Trim();

                        // find the exe and dir
                        if(sStartupCommand.StartsWith("\""))
                        {
                            // find ending dbl quote
                            int idx = sStartupCommand.IndexOf("\"", 1);
                            if(idx > 0)
                            {
                                sStartupCommand = sStartupCommand.Substring(1,idx-1);
                            }
                        }

                        // the path must exist
                        sStartupCommand = sStartupCommand.Trim();

                        if (File.Exists(sStartupCommand))
                        {
                            sDir = Path.GetDirectoryName(sStartupCommand);
                        }

                        


                    }
                }
                
                return sDir;
            }
        }

        private static string EXE_AND_PATH
        {
            get
            {
                string sRegPath = null;
                string sExe = null;
                sRegPath = INSTALL_PATH;
                if (!string.IsNullOrEmpty(sRegPath))
                {
                    sExe = Path.Combine(sRegPath, EXE_NAME);
                }
                return sExe;
            }
        }

        public static bool IsInstalled { get { return !string.IsNullOrEmpty(INSTALL_PATH); } }

        /// <summary>
        /// Reading only tests for a non-empty Run value; enabling writes nothing when the exe
        /// cannot be found.
        /// </summary>
        public static bool RunOnStartup
        {
            get
            {
                return !string.IsNullOrEmpty(RegistryHelper.GetString(Registry.CurrentUser, REGISTRY_STARTUP, "Dejadesktop", null));
            }
            set
            {
                if (!value)
                {
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, REGISTRY_STARTUP, "Dejadesktop");
                    return;
                }
                string sExe = EXE_AND_PATH;
                if (!string.IsNullOrEmpty(sExe) && File.Exists(sExe))
                {
                    RegistryHelper.SetString(Registry.CurrentUser, REGISTRY_STARTUP, "Dejadesktop", "\"" + sExe + "\" -Icon");
                }
            }
        }

        public static void RevertBackground()
        {
            string sExe = EXE_AND_PATH;
            if (!string.IsNullOrEmpty(sExe) && File.Exists(sExe))
            {
                // Waits at most five seconds; the exit status is not checked.
                using (Process proc = Process.Start(sExe, "-preuninstall"))
                {
                    proc.WaitForExit(5000);
                }
            }
        }

        /// <summary>
        /// Posts an exit request, then polls for the window up to 10 times at 500 ms, so this
        /// blocks about five seconds at most and returns even if the window remains.
        /// </summary>
        public static void Close()
        {
            IntPtr hwndDlg = HwndMessageHelper.FindWindow("DejaDesktopDlg",null);
            if (hwndDlg != IntPtr.Zero)
            {
                Log.d(TAG, "Close() Closing DejaDesktop (DDW)");
                HwndMessageHelper.PostMessage(hwndDlg, (uint)HwndMessageHelper.WMessages.CL_EXIT, 0, 0);
                for (int i = 0; i < 10 && hwndDlg != IntPtr.Zero; i++)
                {
                    Thread.Sleep(500);
                    hwndDlg = HwndMessageHelper.FindWindow("DejaDesktopDlg", null);
                }
            }
            else
            {
                Log.d(TAG, "ExitSync() DejaDesktop (DDW) not running");
            }
        }
    }
}
