/*
 * Controls an external sync engine. It works out which engine executable, folders and message
 * window to use from a mode stored in the current user's registry. It starts that executable with
 * command-line switches, and it signals a running instance by posting window messages to a
 * top-level window found by class name. Most members resolve SyncMode first, and through it
 * SyncExecutable, SyncPath and the profile folders, so changing the stored mode redirects every
 * later launch, message and file lookup. The engine's profile INI files are read and edited
 * through the Win32 private-profile functions, and a running instance is then told to reload them.
 * A settings password is kept encrypted in the registry and in a file, and record edits are
 * batched into one delayed notification that waits until the user has been idle.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using QuaviRex.Database;
using QuaviRex.Prefs;
using System.Collections.Generic;
using System.Threading;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Holds no instance state. All shared state is the registry, the INI files, syncinfo.dat and
    /// the static record-change timer fields below.
    /// </summary>
    public class SyncHelper
    {
        private const string TAG = "SyncHelper";

        /// <summary>
        /// Posted by RefreshIniInRunningInstance after INI files are edited, so that a running
        /// engine rereads them.
        /// </summary>
        public const uint WM_REFRESH_INI = 0x0800C;

        internal const byte SELLAZA_HH_OUTWINCE = 85;
        internal const byte SELLAZA_PIM_OUTLOOK = 79;
        internal const byte SELLAZA_PIM_THUNDERBIRD = 145;

        /// <summary>
        /// The SyncMode setter stores BradaVex as "CL" and DejaOffice as "DPC" or "DPCSync". None
        /// is also stored as "CL", so a mode set to None reads back as BradaVex.
        /// </summary>
        public enum SyncModeOption { BradaVex, DejaOffice, None };
        /// <summary>
        /// Each value is cast to int for the -dpctype switch: Source 0, Device 1, Outlook 2, All 3.
        /// SyncNow leaves the switch out entirely for All.
        /// </summary>
        public enum ProfileType { Source, Device, Outlook, All };
        public enum SettingsType { Main, EmailToHistory };

        /// <summary>
        /// Win32 INI writer. It is called only through SetIniValue.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);
        /// <summary>
        /// Win32 INI reader. It is called only through GetIniValue, which supplies a 255-character
        /// buffer.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// The DPC executable is used only when DPC sync is supported and the mode is DejaOffice.
        /// The SyncMode getter already returns DejaOffice whenever IsDPCSyncSupported is true, so
        /// in practice the choice comes down to that flag alone. Without DPC support the BradaVex
        /// executable is used, even in DejaOffice mode.
        /// </summary>
        public static string SyncExecutable
        {
            get
            {
                if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    return App.DPCExeFileAndPath;
                }
                else
                {
                    return App.BradaVexExeFileAndPath;
                }
            }//get
        }//SyncExecutable

        /// <summary>
        /// Program folder of the active engine, chosen by the same test as SyncExecutable.
        /// IsSettingsPasswordSet and the SettingsPassword getter fall back to a syncinfo.dat in
        /// this folder.
        /// </summary>
        public static string SyncPath
        {
            get
            {
                if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    return Product.DPCSyncAppPath;
                }
                else
                {
                    return App.BradaVexAppPath;
                }
            }
        }//SyncPath

        /// <summary>
        /// There are three outcomes. DejaOffice with DPC support gives the DPC program folder.
        /// DejaOffice without support gives BradaVex's separate DPC-mode data folder. Any other
        /// mode gives the normal BradaVex data folder. The SettingsPassword setter writes
        /// syncinfo.dat only here.
        /// </summary>
        public static string SyncDataPath
        {
            get
            {
                if (SyncMode == SyncModeOption.DejaOffice)
                {
                    if (Product.IsDPCSyncSupported)
                    {
                        return Product.DPCSyncAppPath;
                    }
                    else
                    {
                        return App.BradaVexAppDataPathInDPCMode;
                    }
                }
                else
                {
                    return App.BradaVexAppDataPath;
                }
            }
        }//SyncDataPath

        /// <summary>
        /// The day-based SubVersion is appended only when it is positive. For example, Version 8053
        /// with SubVersion 3 gives "8053.3", and SubVersion 0 gives just "8053".
        /// </summary>
        public static string VersionWithSubVersion
        {
            get
            {
                int iSubVersion = SubVersion;
                if (iSubVersion > 0) return Version.ToString() + "." + iSubVersion;
                return Version.ToString();
            }
        }//VersionWithSubVersion

        /// <summary>
        /// Build number of the engine in use. Unlike SyncExecutable, it looks only at
        /// IsDPCSyncSupported and never reads SyncMode.
        /// </summary>
        public static int Version
        {
            get
            {
                if (Product.IsDPCSyncSupported)
                {
                    return Product.DPCSyncBuildNumber;
                }
                else
                {
                    return App.BradaVexBuildNumber;
                }
            }
        }//Version

        /// <summary>
        /// For odd (prerelease) builds, this counts whole days from the LastReleaseDate in the
        /// global profile to the local date on which the engine executable was last written, so
        /// copies of one prerelease number can be told apart. It yields 0 in any of these cases:
        /// the build is even, the profile or either value is missing, LastBuildNum differs from the
        /// installed build, the difference is negative, or an exception is thrown.
        /// </summary>
        public static int SubVersion
        {
            get
            {
                int iSubVersion = 0;
                try
                {
                    int iVersion = Version;
                    // Even build numbers are releases and never get a subversion.
                    if (iVersion % 2 != 0)
                    {
                        string sSyncProfileGlobal = SyncProfileGlobal;
                        if (!string.IsNullOrWhiteSpace(sSyncProfileGlobal) && File.Exists(sSyncProfileGlobal))
                        {
                            // Both values come from the main section of the global profile, and
                            // both must be non-blank before anything is compared.
                            string sBuildNum = GetIniValue(sSyncProfileGlobal, MainIniSection, "LastBuildNum");
                            string sReleaseDate = GetIniValue(sSyncProfileGlobal, MainIniSection, "LastReleaseDate");
                            if (!string.IsNullOrWhiteSpace(sReleaseDate) && !string.IsNullOrWhiteSpace(sBuildNum))
                            {
                                int iLastBuildNum = 0;
                                // An unparsable LastBuildNum leaves 0, which never equals an odd
                                // build number, so the subversion stays 0.
                                Int32.TryParse(sBuildNum, out iLastBuildNum);
                                if (iLastBuildNum == iVersion)
                                {
                                    DateTime dtStampDate = DateTimeFormatter.ParseDateTimeCL(sReleaseDate);
                                    DateTime dtFileStampDate = LastWriteTimeUTC.ToLocalTime();
                                    // Both dates are cut to midnight before subtracting, so the
                                    // result counts calendar days whatever the times of day. For
                                    // example, an executable written three calendar days after the
                                    // recorded release date gives 3.
                                    dtFileStampDate = new DateTime(dtFileStampDate.Year, dtFileStampDate.Month, dtFileStampDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                                    dtStampDate = new DateTime(dtStampDate.Year, dtStampDate.Month, dtStampDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                                    iSubVersion = (int)(dtFileStampDate - dtStampDate).TotalDays;
                                    // An executable dated before the recorded release date is
                                    // clamped to 0 rather than giving a negative subversion.
                                    if (iSubVersion < 0) iSubVersion = 0;
                                }//if (iLastBuildNum == iVersion)
                            }//if (!string.IsNullOrWhiteSpace(sReleaseDate) && !string.IsNullOrWhiteSpace(sBuildNum))
                        }//if (!string.IsNullOrWhiteSpace(sSyncProfileGlobal) && File.Exists(sSyncProfileGlobal))
                    }//if (iVersion % 2 != 0)
                }//try
                catch (Exception ex)
                {
                    Log.e(TAG, "SubVersion", ex);
                }
                return iSubVersion;
            }
        }//SubVersion

        /// <summary>
        /// UTC last-write time of the current SyncExecutable, or DateTime.MinValue when that path
        /// is blank or the file is absent. IsVersionOrHigher and SubVersion both compare against
        /// this value.
        /// </summary>
        public static DateTime LastWriteTimeUTC
        {
            get
            {
                DateTime dt = DateTime.MinValue;
                if (!string.IsNullOrWhiteSpace(SyncExecutable) && File.Exists(SyncExecutable))
                {
                    FileInfo fileInfo = new FileInfo(SyncExecutable);
                    dt = fileInfo.LastWriteTimeUtc;
                }
                return dt;
            }
        }//LastWriteTimeUTC

        /// <summary>
        /// An even iVersion compares build numbers only. For an odd (prerelease) iVersion equal to
        /// the installed Version, the executable must have been written at or after
        /// dtBuildTimeOfSyncUTC, so an older copy of the same prerelease fails. Any other odd value
        /// falls back to a plain comparison. Examples with 8053 installed: asking for 8052 is true,
        /// asking for 8055 is false, and asking for 8053 is true only when the file time is not
        /// earlier than the given time.
        /// </summary>
        public static bool IsVersionOrHigher(int iVersion, DateTime dtBuildTimeOfSyncUTC)
        {
            if (iVersion % 2 == 0)
            {
                return (Version >= iVersion);
            }
            else
            {
                //Odd numbers are prerelease versions
                if (iVersion == Version)
                {
                    // Both sides are UTC. A missing executable makes LastWriteTimeUTC MinValue, so
                    // this branch returns false unless the caller also passes MinValue.
                    if (LastWriteTimeUTC >= dtBuildTimeOfSyncUTC)
                    {
                        //build for requested time installed
                        return true;
                    }
                    else
                    {
                        //build for requested time not installed
                        return false;
                    }
                }
                else
                {
                    return (Version >= iVersion);
                }//if (iVersion == Version)
            }//if (iVersion % 2 == 0)
        }//IsVersionOrHigher
        /// <summary>
        /// When DPC sync is built in and the mode is DejaOffice, no file is checked. Otherwise the
        /// result depends on the BradaVex executable existing on disk, and every launch method
        /// checks this before starting a process.
        /// </summary>
        public static bool SyncInstalled
        {
            get
            {
                if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    //The sync engine is an internal part of the app
                    return true;
                }
                else
                {
                    return File.Exists(App.BradaVexExeFileAndPath);
                }
            }
        }//SyncInstalled
        public static int VersionRequired { get { return 8052; } }
        /// <summary>
        /// Starts the engine with -dpcconfigure for the given target and profile type. Unlike
        /// OpenSetup, it does not return early for SyncProfileTarget.None, and
        /// RemoveDisabledProfiles relies on passing None here. For example, ProfileType.Device with
        /// a target whose int value is 2 produces "-dpctarget=2 -dpctype=1 -dpcconfigure", followed
        /// by -nocombineicon when the app's combined icon is off.
        /// </summary>
        public static void ConfigureProfile(SyncPrefs.SyncProfileTarget target, ProfileType profileType)
        {
            string sCmdLine = null;

            if (!SyncInstalled)
            {
                Log.d(TAG, "ConfigureProfile() failed, Sync not installed");
                return;
            }

            // The SyncMode getter reports DejaOffice whenever DPC sync is supported, so this
            // branch runs only without that support. The old engine is exited first, waiting up to
            // 5 s, because ExitSync routes its message by the current mode. Writing the new mode
            // first would send the message to the wrong window. The setter also raises
            // SyncModeChanged.
            if (SyncMode != SyncModeOption.DejaOffice)
            {
                Log.d(TAG, "ConfigureProfile() Incorrect sync mode, changing");
                ExitSync(5000);    //Exit BradaVex, wait 5 seconds for BradaVex to exit
                SyncMode = SyncModeOption.DejaOffice;                
            }

            Log.d(TAG, "ConfigureProfile(" + target.ToString() + ", " + profileType.ToString() + ") Launching CL");
            // A running instance is only logged. The command is still launched in that case.
            if (IsRunning)
            {
                Log.d(TAG, "ConfigureProfile() Sync is already running");
            }
            try
            {
                sCmdLine = "-dpctarget=" + ((int)target).ToString() + " -dpctype=" + ((int)profileType).ToString() + " -dpcconfigure";
                // The icon flag is added last, so it always ends up at the end of the command
                // line.
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                // Failures of Process.Start, such as a missing file, are caught below and only
                // logged. The caller gets no return value or exception.
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "ConfigureProfile()", ex);
            }//catch
        }//ConfigureProfile

        /// <summary>
        /// Opens the main settings page; same as passing SettingsType.Main.
        /// </summary>
        public static void OpenSetup(SyncPrefs.SyncProfileTarget target, ProfileType profileType)
        {
            OpenSetup(target, profileType, SettingsType.Main);
        }//OpenSetup

        /// <summary>
        /// Same precondition and mode switch as ConfigureProfile, with three differences: it
        /// returns at once for target None, it uses -dpcsetup, and it appends
        /// -dpcsettingstype=emailtohistory for the EmailToHistory page. Main adds no extra switch.
        /// </summary>
        public static void OpenSetup(SyncPrefs.SyncProfileTarget target, ProfileType profileType, SettingsType settingsType)
        {
            string sCmdLine = null;

            if (target == SyncPrefs.SyncProfileTarget.None) return;

            if (!SyncInstalled)
            {
                Log.d(TAG, "ConfigureProfile() failed, Sync not installed");
                return;
            }

            if (SyncMode != SyncModeOption.DejaOffice)
            {
                Log.d(TAG, "OpenSetup() Incorrect sync mode, changing");
                ExitSync(5000);    //Exit BradaVex, wait 5 seconds for BradaVex to exit
                SyncMode = SyncModeOption.DejaOffice;
            }

            Log.d(TAG, "OpenSetup(" + target.ToString() + ", " + profileType.ToString() + ") Launching CL");
            if (IsRunning)
            {
                Log.d(TAG, "OpenSetup() Sync is already running");
            }
            try
            {
                sCmdLine = "-dpctarget=" + ((int)target).ToString() + " -dpctype=" + ((int)profileType).ToString() + " -dpcsetup";
                if (settingsType == SettingsType.EmailToHistory) sCmdLine += " -dpcsettingstype=emailtohistory";
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "OpenSetup()", ex);
            }//catch
        }//OpenSetup

        /// <summary>
        /// Sends -enablelog=1 or -enablelog=0 together with -dpc whatever SyncMode is, and unlike
        /// ConfigureProfile it never switches mode first.
        /// </summary>
        public static void EnableLogging(bool bEnable)
        {
            if (!SyncInstalled) return;
            
            string sCmdLine = null;

            Log.d(TAG, "EnableLogging(" + bEnable.ToString() + ") Launching CL");
            try
            {
                sCmdLine = "-enablelog=" + (bEnable ? "1" : "0") + " -dpc";
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "EnableLogging()", ex);
            }//catch
        }//EnableLogging

        /// <summary>
        /// The password reaches the engine AES-encrypted and hex-encoded, under -dpcedata in
        /// DejaOffice mode and -edata otherwise. A blank password makes EncryptPassword return
        /// null, so the switch is sent with nothing after the '='. The log line leaves out the
        /// arguments.
        /// </summary>
        public static void SendEncryptedPassword(string sPassword)
        {
            if (!SyncInstalled)
            {
                Log.d(TAG, "SendEData() failed, sync not installed");
                return;
            }

            string sCmdLine = null;

            Log.d(TAG, "SendEData()");
            try
            {
                if (SyncMode == SyncModeOption.DejaOffice)
                {
                    sCmdLine = "-dpcedata=" + EncryptPassword(sPassword);
                }
                else
                {
                    sCmdLine = "-edata=" + EncryptPassword(sPassword);
                }
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " (encrypted data not logged)");
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "SendEData()", ex);
            }//catch
        }//SendEncryptedPassword

        /// <summary>
        /// Raised by the SyncMode setter with a null sender, after the registry value has been
        /// written. Handlers run synchronously on the thread that set the mode.
        /// </summary>
        public static event EventHandler SyncModeChanged;

        /// <summary>
        /// The value is read from the registry on every access, so each use of SyncExecutable,
        /// SyncPath and similar members rereads it. Empty maps to None, "DPC" or "DPCSync" in any
        /// case maps to DejaOffice, and any other text maps to BradaVex. IsDPCSyncSupported then
        /// overrides all of these to DejaOffice, including None.
        /// </summary>
        public static SyncModeOption SyncMode
        {
            get
            {
                string sDPCSyncMode = RegistryHelper.GetString(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "DPCSyncMode");
                // No mode stored yet: no sync program has been set up.
                SyncModeOption syncModeOption = string.IsNullOrEmpty(sDPCSyncMode) ? SyncModeOption.None : SyncModeOption.BradaVex;
                if (!string.IsNullOrEmpty(sDPCSyncMode))
                {
                    if (sDPCSyncMode.Equals("DPC", StringComparison.InvariantCultureIgnoreCase) || sDPCSyncMode.Equals("DPCSync", StringComparison.InvariantCultureIgnoreCase))
                    {
                        syncModeOption = SyncModeOption.DejaOffice;
                        // One-time migration with side effects inside a getter. When DPC sync is
                        // supported and the older "DPC" value is found, the value is rewritten to
                        // "DPCSync", so later reads skip this block. The BradaVex desktop shortcut
                        // may be deleted, and a running BradaVex instance is sent the exit message
                        // without waiting.
                        if (Product.IsDPCSyncSupported && sDPCSyncMode.Equals("DPC", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //our DLLs are newer than when we first migrated to DLL mode, update setting
                            RegistryHelper.SetString(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "DPCSyncMode", "DPCSync");
                            VerifyCLDesktopShortForDeletion();
                            ExitSyncCL();   //changing how we launch CL
                        }//if (Product.IsDPCSyncSupported && (sDPCSyncMode.Equals("DPC", StringComparison.InvariantCultureIgnoreCase)))
                    }//if DPC or DPCSync
                }//if (!string.IsNullOrEmpty(sDPCSyncMode))
                if (Product.IsDPCSyncSupported)
                {
                    syncModeOption = SyncModeOption.DejaOffice;
                }
                return syncModeOption;
            }
            // None falls through to the default case and is written as "CL". DejaOffice is written
            // as "DPCSync" from DPCVersion 2 up and as "DPC" below that. The getter treats both as
            // DejaOffice.
            set
            {
                string sDPCSyncMode = null;
                switch (value)
                {
                    case SyncModeOption.BradaVex:
                        sDPCSyncMode = "CL";
                        break;
                    case SyncModeOption.DejaOffice:
                        if (Product.DPCVersion >= 2)
                        {
                            sDPCSyncMode = "DPCSync";
                        }
                        else
                        {
                            sDPCSyncMode = "DPC";
                        }
                        break;
                    default:
                        sDPCSyncMode = "CL";
                        break;
                }//switch (value)
                RegistryHelper.SetString(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "DPCSyncMode", sDPCSyncMode);

                // The event fires on every assignment, even when the stored value did not change.
                if (SyncModeChanged != null) SyncModeChanged(null, new EventArgs());
            }
        }//SyncMode

        /// <summary>
        /// Posts 32773 to the window that PostWindowMessageToSync picks for the current mode. A
        /// wait of 0 returns right after posting, a positive value waits up to that many ms, and a
        /// negative value waits with no limit. Waiting needs SyncProcess to be found by name; if it
        /// is not found, the method returns at once. A timed wait can end while the engine is still
        /// running. Exceptions are logged, not thrown.
        /// </summary>
        public static void ExitSync(int iWaitForExitMilliseconds = 0)
        {
            Log.d(TAG, "ExitSync() Closing CL");
            try
            {
                if (PostWindowMessageToSync(32773, 0, 0))
                {
                    if (iWaitForExitMilliseconds != 0)
                    {
                        Process process = SyncProcess;
                        if (process != null)
                        {
                            if (iWaitForExitMilliseconds > 0)
                            {
                                process.WaitForExit(iWaitForExitMilliseconds);
                            }
                            else if (iWaitForExitMilliseconds < 0)
                            {
                                process.WaitForExit();
                            }
                        }
                    }//if (iWaitForExitMilliseconds != 0)
                }
                else
                {
                    Log.d(TAG, "ExitSync() CL not running");
                }//if (PostWindowMessageToSync(32773, 0, 0))
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ExitSync()", ex);
            }
        }//ExitSync

        /// <summary>
        /// Same pattern as ExitSync, but fixed to the BradaVexDlg window and the BradaVex process
        /// whatever the mode is. The SyncMode migration uses it for that reason.
        /// </summary>
        public static void ExitSyncCL(int iWaitForExitMilliseconds = 0)
        {
            Log.d(TAG, "ExitSyncCL() Closing CL");
            try
            {
                if (PostWindowMessageToSyncCL(32773, 0, 0))
                {
                    if (iWaitForExitMilliseconds != 0)
                    {
                        Process process = SyncProcessCL;
                        if (process != null)
                        {
                            if (iWaitForExitMilliseconds > 0)
                            {
                                process.WaitForExit(iWaitForExitMilliseconds);
                            }
                            else if (iWaitForExitMilliseconds < 0)
                            {
                                process.WaitForExit();
                            }
                        }
                    }//if (iWaitForExitMilliseconds != 0)
                }
                else
                {
                    Log.d(TAG, "ExitSyncCL() CL not running");
                }//if (PostWindowMessageToSyncCL(32773, 0, 0))
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ExitSyncCL()", ex);
            }
        }//ExitSyncCL

        /// <summary>
        /// Same pattern, fixed to the DlgDPCSync window and the DPC executable's process.
        /// </summary>
        public static void ExitSyncDPC(int iWaitForExitMilliseconds = 0)
        {
            Log.d(TAG, "ExitSyncDPC() Closing DPCSync");
            try
            {
                if (PostWindowMessageToSyncDPCSync(32773, 0, 0))
                {
                    if (iWaitForExitMilliseconds != 0)
                    {
                        Process process = SyncProcessDPCSync;
                        if (process != null)
                        {
                            if (iWaitForExitMilliseconds > 0)
                            {
                                process.WaitForExit(iWaitForExitMilliseconds);
                            }
                            else if (iWaitForExitMilliseconds < 0)
                            {
                                process.WaitForExit();
                            }
                        }
                    }//if (iWaitForExitMilliseconds != 0)
                }
                else
                {
                    Log.d(TAG, "ExitSyncDPC() DPCSync not running");
                }//if (PostWindowMessageToSyncDPCSync(32773, 0, 0))
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ExitSyncDPC()", ex);
            }
        }//ExitSyncDPC

        /// <summary>
        /// Same pattern, with the message posted to the DlgLiveDeskCalSync window.
        /// </summary>
        public static void ExitSyncLiveDeskCal(int iWaitForExitMilliseconds = 0)
        {
            Log.d(TAG, "ExitSyncDPC() Closing DPCSync");
            try
            {
                if (PostWindowMessageToSyncLiveDeskCalSync(32773, 0, 0))
                {
                    if (iWaitForExitMilliseconds != 0)
                    {
                        Process process = SyncProcessDPCSync;
                        if (process != null)
                        {
                            if (iWaitForExitMilliseconds > 0)
                            {
                                process.WaitForExit(iWaitForExitMilliseconds);
                            }
                            else if (iWaitForExitMilliseconds < 0)
                            {
                                process.WaitForExit();
                            }
                        }
                    }//if (iWaitForExitMilliseconds != 0)
                }
                else
                {
                    Log.d(TAG, "ExitSyncDPC() DPCSync not running");
                }//if (PostWindowMessageToSyncLiveDeskCalSync(32773, 0, 0))
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ExitSyncLiveDeskCal()", ex);
            }
        }//ExitSyncLiveDeskCal



        /// <summary>
        /// The single pending one-shot timer. RecordChanged replaces it, the callback clears it
        /// when it fires, and all access happens under RecordChangedLock.
        /// </summary>
        private static System.Threading.Timer TimerRecordChanged;
        private static readonly object RecordChangedLock = new object();
        /// <summary>
        /// Boxed record type from the latest RecordChanged call. The callback compares its own
        /// state to this by reference to find runs from superseded timers.
        /// </summary>
        private static object RecordChangedState;

        /// <summary>
        /// Milliseconds of user idle time required before the change notification is posted.
        /// </summary>
        private const int SYNC_IDLE_REQUIRED_MS = 4000;

        /// <summary>
        /// Debounces record edits. Each call disposes any pending timer and starts a fresh 3000 ms
        /// one-shot, so a burst of edits produces a single notification 3 s after the last call.
        /// That notification carries only the last record type: a Contact edit followed by a Task
        /// edit within 3 s sends only 'T'.
        /// </summary>
        public static void RecordChanged(BaseTable.RecordType recordType)
        {
            lock (RecordChangedLock)
            {
                if (TimerRecordChanged != null)
                {
                    TimerRecordChanged.Dispose();
                    TimerRecordChanged = null;
                }
                // Assigning the enum to an object field boxes it, so each call gets a distinct
                // reference, which the timer then carries as its state.
                RecordChangedState = recordType;
                TimerRecordChanged = new System.Threading.Timer(RecordChangedTimer, RecordChangedState, 3000, Timeout.Infinite);
            }
        }//RecordChanged
        /// <summary>
        /// Runs on a timer thread-pool thread. Under the lock, it drops stale runs, clears the
        /// timer, and if the user has been idle for less than 4000 ms it reschedules itself for the
        /// remainder. For example, 1500 ms of idle time means waiting another 2500 ms and checking
        /// again. Once idle long enough, it posts 0x800E with the record-type letter as wParam;
        /// this step happens outside the lock.
        /// </summary>
        private static void RecordChangedTimer(object state)
        {
            lock (RecordChangedLock)
            {
                // A disposed timer's callback may already be in flight. If a newer RecordChanged
                // has replaced the state since this timer started, this run quits without posting.
                if (!ReferenceEquals(state, RecordChangedState)) return;
                if (TimerRecordChanged != null)
                {
                    TimerRecordChanged.Dispose();
                    TimerRecordChanged = null;
                }
                UInt64 uiMilliseconds = IdleTimeHelper.IdleTimeMS;
                if (uiMilliseconds < SYNC_IDLE_REQUIRED_MS)
                {
                    Log.d(TAG, "RecordChangedTimer() Waiting for system idle (" + (SYNC_IDLE_REQUIRED_MS - uiMilliseconds).ToString() + "ms)");
                    // The rescheduled timer carries the same state reference, so it passes the
                    // staleness check unless another record change arrives in the meantime.
                    TimerRecordChanged = new System.Threading.Timer(RecordChangedTimer, state, (int)(SYNC_IDLE_REQUIRED_MS - uiMilliseconds), Timeout.Infinite);
                    return;
                }
            }
            BaseTable.RecordType recordType = (BaseTable.RecordType)state;
            int iRecordType = 0;
            // wParam is the character code of a letter: 'A' (65) for Event, 'D' for Contact, 'T'
            // for Task, 'M' for Memo and 'H' for History. Any other type sends 0. These are the
            // same letters used in the Primary section names.
            switch (recordType)
            {
                case BaseTable.RecordType.Event:
                    iRecordType = 'A';
                    break;
                case BaseTable.RecordType.Contact:
                    iRecordType = 'D';
                    break;
                case BaseTable.RecordType.Task:
                    iRecordType = 'T';
                    break;
                case BaseTable.RecordType.Memo:
                    iRecordType = 'M';
                    break;
                case BaseTable.RecordType.History:
                    iRecordType = 'H';
                    break;
                default:
                    iRecordType = 0;
                    break;
            }
            if (PostWindowMessageToSync(0x800E, iRecordType, 0))
            {
                Log.d(TAG, "RecordChanged(" + recordType.ToString() + ") sent");
            }
            else
            {
                Log.d(TAG, "RecordChanged(" + recordType.ToString() + ") process not running");
            }
        }//RecordChangedTimer


        /// <summary>
        /// Routing by product and mode: LiveDeskCal with DPC support in DejaOffice goes to
        /// DlgLiveDeskCalSync, other DPC-supported products in DejaOffice go to DlgDPCSync, and
        /// everything else goes to BradaVexDlg. The result reports whether that window was found.
        /// </summary>
        private static bool PostWindowMessageToSync(uint msg, int wParam, int lParam)
        {
            bool bReturn = false;
            if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice) && Product.IsLiveDeskCal)
            {
                bReturn = PostWindowMessageToSyncLiveDeskCalSync(msg, wParam, lParam);
            }
            else if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
            {
                bReturn = PostWindowMessageToSyncDPCSync(msg, wParam, lParam);
            }
            else
            {
                bReturn = PostWindowMessageToSyncCL(msg, wParam, lParam);
            }
            return bReturn;
        }//PostWindowMessageToSync
        /// <summary>
        /// Finds a top-level window of class BradaVexDlg. True means the window existed and the
        /// message was queued with PostMessage. The result of PostMessage is not checked, and
        /// posting does not wait for the message to be handled.
        /// </summary>
        private static bool PostWindowMessageToSyncCL(uint msg, int wParam, int lParam)
        {
            bool bReturn = false;
            IntPtr ptrWindow = HwndMessageHelper.FindWindow("BradaVexDlg", null);
            if (ptrWindow != IntPtr.Zero)
            {
                HwndMessageHelper.PostMessage(ptrWindow, msg, wParam, lParam);
                bReturn = true;
            }
            else
            {
                Log.d(TAG, "PostWindowMessageToSyncCL(" + msg.ToString() + ") failed, process not running");
            }
            return bReturn;
        }//PostWindowMessageToSyncCL

        /// <summary>
        /// Same lookup and post, using window class DlgDPCSync.
        /// </summary>
        private static bool PostWindowMessageToSyncDPCSync(uint msg, int wParam, int lParam)
        {
            bool bReturn = false;
            IntPtr ptrWindow = HwndMessageHelper.FindWindow("DlgDPCSync", null);
            if (ptrWindow != IntPtr.Zero)
            {
                HwndMessageHelper.PostMessage(ptrWindow, msg, wParam, lParam);
                bReturn = true;
            }
            else
            {
                Log.d(TAG, "PostWindowMessageToSyncDPCSync(" + msg.ToString() + ") failed, process not running");
            }
            return bReturn;
        }//PostWindowMessageToSyncDPCSync
        /// <summary>
        /// Same lookup and post, using window class DlgLiveDeskCalSync.
        /// </summary>
        private static bool PostWindowMessageToSyncLiveDeskCalSync(uint msg, int wParam, int lParam)
        {
            bool bReturn = false;
            IntPtr ptrWindow = HwndMessageHelper.FindWindow("DlgLiveDeskCalSync", null);
            if (ptrWindow != IntPtr.Zero)
            {
                HwndMessageHelper.PostMessage(ptrWindow, msg, wParam, lParam);
                bReturn = true;
            }
            else
            {
                Log.d(TAG, "PostWindowMessageToSyncDPCSync(" + msg.ToString() + ") failed, process not running");
            }
            return bReturn;
        }//PostWindowMessageToSyncLiveDeskCalSync

        /// <summary>
        /// Starts the engine with -dpc plus the icon flag. It does not check IsRunning, so it
        /// starts a process even when one already exists.
        /// </summary>
        public static void Launch()
        {
            if (!SyncInstalled)
            {
                Log.d(TAG, "Launch() failed, Sync not installed");
                return;
            }

            try
            {
                string sCmdLine = "-dpc";
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "Launch()", ex);
            }//catch
        }//Launch

        /// <summary>
        /// The caller's arguments pass through unchanged apart from the icon flag. Null becomes ""
        /// in AddCombinedSyncIconArgs, so Launch(null) runs the engine with only -nocombineicon or
        /// with no arguments.
        /// </summary>
        public static void Launch(string sArgs)
        {
            if (!SyncInstalled)
            {
                Log.d(TAG, "Launch(" + sArgs + ") failed, Sync not installed");
                return;
            }

            try
            {
                sArgs = AddCombinedSyncIconArgs(sArgs);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sArgs);
                Process.Start(SyncExecutable, sArgs);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "Launch(" + sArgs + ")", ex);
            }//catch
        }//Launch

        /// <summary>
        /// Sends "-dpc -dpcreadyforsync" plus the icon flag. Like Launch, it is gated only on
        /// SyncInstalled.
        /// </summary>
        public static void ReadyForSyncPrompt()
        {
            if (!SyncInstalled)
            {
                Log.d(TAG, "ReadyForSyncPrompt() failed, Sync not installed");
                return;
            }

            try
            {
                string sCmdLine = "-dpc -dpcreadyforsync";
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "ReadyForSyncPrompt()", ex);
            }//catch
        }//ReadyForSyncPrompt

        /// <summary>
        /// Delegates with ProfileType.All, which leaves -dpctype out so no single profile type is
        /// named.
        /// </summary>
        public static void SyncNow()
        {
            SyncNow(ProfileType.All);
        }//SyncNow

        /// <summary>
        /// For example, SyncNow(ProfileType.Outlook) sends "-dpc -dpcprocess -dpctype=2", and
        /// ProfileType.All sends only "-dpc -dpcprocess".
        /// </summary>
        public static void SyncNow(ProfileType syncType)
        {
            if (!SyncInstalled)
            {
                Log.d(TAG, "SyncNow() failed, Sync not installed");
                return;
            }

            try
            {
                string sCmdLine = "-dpc -dpcprocess";
                if (syncType != ProfileType.All)
                {
                    sCmdLine += " -dpctype=" + ((int)syncType).ToString();
                }
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "SyncNow()", ex);
            }//catch
        }//SyncNow

        /// <summary>
        /// Sends -cancelsync as a new process launch, not as a window message, and adds -dpc only
        /// in DejaOffice mode.
        /// </summary>
        public static void CancelSync()
        {
            if (!SyncInstalled)
            {
                Log.d(TAG, "CancelSync() failed, Sync not installed");
                return;
            }

            try
            {
                string sCmdLine = "-cancelsync";
                if (SyncMode == SyncModeOption.DejaOffice)
                {
                    sCmdLine += " -dpc";
                }
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " " + sCmdLine);
                Process.Start(SyncExecutable, sCmdLine);
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "SyncNow()", ex);
            }//catch
        }//CancelSync
        /// <summary>
        /// LiveDeskCal always looks for the DPC executable's process, even where the mode-based
        /// test would pick BradaVex. Other products use the same test as SyncExecutable.
        /// </summary>
        private static Process SyncProcess
        {
            get
            {
                if (Product.IsLiveDeskCal)
                {
                    return SyncProcessDPCSync;
                }
                else if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    return SyncProcessDPCSync;
                }
                else
                {
                    return SyncProcessCL;
                }
            }
        }//SyncProcess

        /// <summary>
        /// Looks up the process by the BradaVex executable's file name without its extension, so a
        /// path ending in "\\Name.exe" searches for "Name". It returns the first match, or null
        /// when there is none or the path has no file name. Matching is by name only, so any
        /// process with that name counts.
        /// </summary>
        private static Process SyncProcessCL
        {
            get
            {
                string sExeFileAndPath = App.BradaVexExeFileAndPath;
                string sExeModuleName = Path.GetFileName(sExeFileAndPath);
                string sExeModuleExt = Path.GetExtension(sExeFileAndPath);
                if (!string.IsNullOrEmpty(sExeModuleName))
                {
                    if (!string.IsNullOrEmpty(sExeModuleExt))
                    {
                        sExeModuleName = sExeModuleName.Substring(0, sExeModuleName.Length - sExeModuleExt.Length);
                    }
                    Process[] processes = Process.GetProcessesByName(sExeModuleName);
                    if ((processes != null) && (processes.Length > 0))
                    {
                        return processes[0];
                    }
                }
                return null;
            }
        }//SyncProcessCL
        /// <summary>
        /// Same name-based lookup, for the DPC executable.
        /// </summary>
        private static Process SyncProcessDPCSync
        {
            get
            {
                string sExeFileAndPath = App.DPCExeFileAndPath;
                string sExeModuleName = Path.GetFileName(sExeFileAndPath);
                string sExeModuleExt = Path.GetExtension(sExeFileAndPath);
                if (!string.IsNullOrEmpty(sExeModuleName))
                {
                    if (!string.IsNullOrEmpty(sExeModuleExt))
                    {
                        sExeModuleName = sExeModuleName.Substring(0, sExeModuleName.Length - sExeModuleExt.Length);
                    }
                    Process[] processes = Process.GetProcessesByName(sExeModuleName);
                    if ((processes != null) && (processes.Length > 0))
                    {
                        return processes[0];
                    }
                }
                return null;
            }
        }//SyncProcessDPCSync

        /// <summary>
        /// True when a process for the mode's engine is found by name. No window is checked, so
        /// this can disagree with the PostWindowMessage methods, which look only for the window.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                return (SyncProcess != null);
            }
        }//IsRunning

        /// <summary>
        /// Counts the *.ini files, the global profile included, in the profile folder for the
        /// current mode. A missing folder returns 0 and is not created. With logging on, it writes
        /// the paths, the mode and the file list. When no INI exists it lists every file in the
        /// folder. The "Ini Folder" line shows the folder actually counted, which can differ from
        /// the logged data path.
        /// </summary>
        public static int SyncProfileCount
        {
            get
            {
                int iReturn = 0;
                string[] sIniFiles = null;

                string sSyncProfileDirs = null;
                if (SyncMode != SyncModeOption.DejaOffice)
                {
                    sSyncProfileDirs = App.BradaVexAppDataPath;
                }
                else if (Product.IsDPCSyncSupported)
                {
                    sSyncProfileDirs = Product.DPCSyncAppDataPath;
                }
                else
                {
                    sSyncProfileDirs = App.BradaVexAppDataPathInDPCMode;
                }

                if (!Directory.Exists(sSyncProfileDirs))
                {
                    return 0; //don't create the folder, don't report an error
                }

                if (Directory.Exists(sSyncProfileDirs))
                {
                    sIniFiles = Directory.GetFiles(sSyncProfileDirs, "*.ini");
                }

                if ((sIniFiles != null) && (sIniFiles.Length > 0))
                {
                    iReturn = sIniFiles.Length;
                }

                if (Log.Enabled)
                {
                    string sSyncPath = App.BradaVexAppPath;
                    string sSyncDataPath = App.BradaVexAppDataPath;
                    if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                    {
                        sSyncPath = Product.DPCSyncAppPath;
                        sSyncDataPath = Product.DPCSyncAppDataPath;
                    }
                    Log.d(TAG, "SyncProfileCount() BradaVexAppPath: " + sSyncPath);
                    Log.d(TAG, "SyncProfileCount() BradaVexAppDataPath: " + sSyncDataPath);
                    Log.d(TAG, "SyncProfileCount() SyncMode: " + SyncMode.ToString());

                    Log.d(TAG, "SyncProfileCount() Ini Folder: " + sSyncProfileDirs);
                    if ((sIniFiles != null) && (sIniFiles.Length > 0))
                    {
                        foreach (string s in sIniFiles)
                        {
                            Log.d(TAG, "SyncProfileCount() Ini File: " + s);
                        }
                    }
                    else
                    {
                        Log.d(TAG, "SyncProfileCount() found no files, logging BradaVexAppDataPath folder");
                        sIniFiles = Directory.GetFiles(sSyncProfileDirs);
                        if ((sIniFiles != null) && (sIniFiles.Length > 0))
                        {
                            foreach (string s in sIniFiles)
                            {
                                Log.d(TAG, "SyncProfileCount() File: " + s);
                            }
                        }
                        else
                        {
                            Log.d(TAG, "SyncProfileCount() still found no files");
                        }
                    }//if ((sIniFiles != null) && (sIniFiles.Length > 0))
                }//if (Log.Enabled)

                return iReturn;
            }
        }//SyncProfileCount

        /// <summary>
        /// Builds a Yes/No prompt from two string resources joined by a blank line, and returns
        /// true only when Yes is chosen.
        /// </summary>
        public static bool ShowModeChangePrompt(Window owner)
        {
            return (QuaviRex.Dialogs.DialogPrompt.Show(App.GetString("DPCTakingOverCLMessage") + "\r\n\r\n" + App.GetString("DPCTakingOverCLPrompt"), QuaviRex.Dialogs.DialogPrompt.PromptType.YesNo) == QuaviRex.Dialogs.DialogPrompt.PromptResult.Yes);
        }

        /// <summary>
        /// Returns null for a blank password. Otherwise it AES-encrypts the password with a 32-byte
        /// key, formed as the byte-wise XOR of base0 and base1, and the 16-byte IV vector, then
        /// hex-encodes the result. The engine can read it only with the same key and IV.
        /// </summary>
        private static string EncryptPassword(string sPassword)
        {
            if (string.IsNullOrWhiteSpace(sPassword)) return null;

            byte[] base0 = new byte[32]; // key material placeholder
            byte[] vector = new byte[16]; // IV placeholder
            byte[] base1 = new byte[32]; // key material placeholder
            for (int i = 0; i < base0.Length; i++)
            {
                base0[i] = (byte)(base0[i] ^ base1[i]);
            }
            byte[] buffer2 = AesEncryptionHelper.EncryptString(sPassword, base0, vector);
            string sEncryptedPassword = AesEncryptionHelper.ToHexString(buffer2);
            return sEncryptedPassword;
        }//EncryptPassword

        /// <summary>
        /// Newer two-way encoding from App. The settings password does not use it; it uses the Old
        /// pair below.
        /// </summary>
        private static string IniEncrypt(string sValue)
        {
            return App.BasicEncrypt(sValue);
        }//IniEncrypt

        private static string IniDecrypt(string sValue)
        {
            return App.BasicDecrypt(sValue);
        }//IniDecrypt

        /// <summary>
        /// SellazaEncrypt in encrypt mode: the output is hex, two digits per input character.
        /// </summary>
        private static string IniEncryptOld(string sValue)
        {
            return SellazaEncrypt(sValue, false);
        }//IniEncryptOld

        /// <summary>
        /// SellazaEncrypt in decrypt mode: it expects the hex text produced by IniEncryptOld.
        /// </summary>
        private static string IniDecryptOld(string sValue)
        {
            return SellazaEncrypt(sValue, true);
        }//IniDecryptOld

        /// <summary>
        /// An RC4-style stream cipher keyed by sKeyPhrase. It builds a key-dependent 256-entry
        /// permutation, generates a keystream from it and XORs each character. Because XOR undoes
        /// itself, both directions share the middle step. Decryption first turns hex pairs into
        /// characters, and encryption finally turns characters into uppercase hex. For example, a
        /// 3-character input encrypts to 6 hex digits, and decrypting those digits gives back the 3
        /// characters. Null or empty input is returned unchanged.
        /// </summary>
        private static string SellazaEncrypt(string csStr, bool bDecrypt)
        {
            int i, j, k, l, m;
            string sKeyPhrase = "KEY_PHRASE_PLACEHOLDER";
            char[] S = new char[256], T = new char[256];
            char tmp = '0'; char ctmp = '0';
            string sTemp = "";
            if (string.IsNullOrEmpty(csStr)) return csStr;
            if (bDecrypt)
            {
                string sTemp1 = "";
                // Two digits are consumed per pass: one by the loop's i++ and one by the ++i
                // inside. A pair that is not valid hex is skipped silently, so the output is one
                // character shorter.
                for (i = 0; i < csStr.Length; i++)
                {
                    string sByte = csStr[i].ToString() + csStr[++i].ToString();
                    try
                    {
                        int decValue = Int32.Parse(sByte, System.Globalization.NumberStyles.HexNumber);
                        sTemp1 += ((char)decValue).ToString();
                    }
                    catch (Exception) { };
                }
                csStr = sTemp1;
            }

            // S repeats the key phrase cyclically up to 256 entries, and T starts as the identity
            // 0..255.
            for (i = 0; i < 256; i++)
            {
                S[i] = sKeyPhrase[i % sKeyPhrase.Length];
                T[i] = (char)i;
            }

            j = 0;
            // Key-scheduling pass: swaps entries of T driven by the key characters, so the
            // permutation depends on the key phrase.
            for (i = 0; i < 256; i++)
            {
                j = (j + S[i] + T[i]) % 256;
                tmp = T[i];
                T[i] = T[j];
                T[j] = tmp;
            }

            j = k = 0;
            // For each character, j and k advance, T[j] and T[k] are swapped, and
            // T[(T[j]+T[k])%256] becomes the keystream value XORed in. The state carries across
            // characters, so the same character encrypts differently at different positions.
            for (i = 0; i < csStr.Length; i++)
            {
                j = (j + 1) % 256;
                k = (k + T[j]) % 256;
                tmp = T[j];
                T[j] = T[k];
                T[k] = tmp;
                l = T[(T[j] + T[k]) % 256];
                ctmp = (char)(csStr[i] ^ l);
                // Appending a placeholder and then replacing position i with ctmp amounts to
                // appending ctmp; after this step sTemp holds i+1 characters.
                sTemp += "A";
                sTemp = sTemp.Substring(0, i) + ctmp.ToString() + sTemp.Substring(i + 1);
            }
            if (!bDecrypt)
            {
                string sTemp1 = "";
                for (m = 0; m < sTemp.Length; m++)
                {
                    // X2 writes each character code as uppercase hex, two digits for codes up to
                    // 255.
                    sTemp1 += ((int)sTemp[m]).ToString("X2");
                }
                sTemp = sTemp1;
            }
            return sTemp;
        }//SellazaEncrypt

        /// <summary>
        /// The global profile is the first *.ini, in the order Directory.GetFiles returns them,
        /// whose file name has no '-'. Per-profile files carry a '-', as in "...-source.ini". The
        /// result is null when the folder is missing or no file qualifies. SubVersion and
        /// LastSyncTime read from it.
        /// </summary>
        private static string SyncProfileGlobal
        {
            get
            {
                string[] sIniFiles = null;
                string sSyncProfileDir = null;
                string sSyncProfile = null;
                if (SyncMode != SyncModeOption.DejaOffice)
                {
                    sSyncProfileDir = App.BradaVexAppDataPath;
                }
                else if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    sSyncProfileDir = Product.DPCSyncAppDataPath;
                }
                else
                {
                    sSyncProfileDir = App.BradaVexAppDataPathInDPCMode;
                }
                if (Directory.Exists(sSyncProfileDir) && Directory.Exists(sSyncProfileDir))
                {
                    sIniFiles = Directory.GetFiles(sSyncProfileDir, "*.ini");

                    if ((sIniFiles != null) && (sIniFiles.Length > 0))
                    {
                        foreach (string sFile in sIniFiles)
                        {
                            if (!Path.GetFileName(sFile).Contains("-"))
                            {
                                sSyncProfile = sFile;
                                break;
                            }
                        }
                    }
                }
                return sSyncProfile;
            }
        }//SyncProfileGlobal

        /// <summary>
        /// Like SyncProfiles, but for an explicitly given mode and without the IsDPCSyncSupported
        /// test. BradaVex maps to the BradaVex data folder, DejaOffice to the DPC data folder, and
        /// None to the DPC-mode folder. With bIncludeBase every INI is returned; otherwise only
        /// files whose path contains '-'. The caller in this class passes BradaVex and true.
        /// </summary>
        private static List<string> GetSyncProfiles(SyncModeOption syncMode, bool bIncludeBase)
        {
            List<string> sProfiles = new List<string>();
            string[] sIniFiles = null;
            string sSyncProfileDir = null;
            if (syncMode == SyncModeOption.BradaVex)
            {
                sSyncProfileDir = App.BradaVexAppDataPath;
            }
            else if (syncMode == SyncModeOption.DejaOffice)
            {
                sSyncProfileDir = Product.DPCSyncAppDataPath;
            }
            else
            {
                sSyncProfileDir = App.BradaVexAppDataPathInDPCMode;
            }
            if (Directory.Exists(sSyncProfileDir) && Directory.Exists(sSyncProfileDir))
            {
                sIniFiles = Directory.GetFiles(sSyncProfileDir, "*.ini");

                if ((sIniFiles != null) && (sIniFiles.Length > 0))
                {
                    foreach (string sFile in sIniFiles)
                    {
                        if (sFile.Contains("-") || bIncludeBase)
                        {
                            sProfiles.Add(sFile);
                        }
                    }//foreach (string sFile in sIniFiles)
                }
            }
            return sProfiles;
        }
        /// <summary>
        /// Per-profile INIs (file name contains '-') in the current mode's folder, with the global
        /// profile excluded. An empty list is returned when the folder is missing. SetSyncRereadDPC
        /// and RemoveDisabledProfiles iterate this list.
        /// </summary>
        private static List<string> SyncProfiles
        {
            get
            {
                List<string> sProfiles = new List<string>();
                string[] sIniFiles = null;
                string sSyncProfileDir = null;
                if (SyncMode != SyncModeOption.DejaOffice)
                {
                    sSyncProfileDir = App.BradaVexAppDataPath;
                }
                else if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    sSyncProfileDir = Product.DPCSyncAppDataPath;
                }
                else
                {
                    sSyncProfileDir = App.BradaVexAppDataPathInDPCMode;
                }
                if (Directory.Exists(sSyncProfileDir) && Directory.Exists(sSyncProfileDir))
                {
                    sIniFiles = Directory.GetFiles(sSyncProfileDir, "*.ini");

                    if ((sIniFiles != null) && (sIniFiles.Length > 0))
                    {
                        foreach (string sFile in sIniFiles)
                        {
                            if (Path.GetFileName(sFile).Contains("-"))
                            {
                                sProfiles.Add(sFile);
                            }
                        }//foreach (string sFile in sIniFiles)
                    }
                }
                return sProfiles;
            }
        }//SyncProfiles

        /// <summary>
        /// Every INI in the current mode's folder, the global profile included, so that path
        /// rewrites in UpdateIniDatabasePathToNewLocation also reach the global file.
        /// </summary>
        private static List<string> SyncProfilesWithBase
        {
            get
            {
                List<string> sProfiles = new List<string>();
                string[] sIniFiles = null;
                string sSyncProfileDir = null;
                if (SyncMode != SyncModeOption.DejaOffice)
                {
                    sSyncProfileDir = App.BradaVexAppDataPath;
                }
                else if (Product.IsDPCSyncSupported && (SyncMode == SyncModeOption.DejaOffice))
                {
                    sSyncProfileDir = Product.DPCSyncAppDataPath;
                }
                else
                {
                    sSyncProfileDir = App.BradaVexAppDataPathInDPCMode;
                }
                if (Directory.Exists(sSyncProfileDir) && Directory.Exists(sSyncProfileDir))
                {
                    sIniFiles = Directory.GetFiles(sSyncProfileDir, "*.ini");

                    if ((sIniFiles != null) && (sIniFiles.Length > 0))
                    {
                        foreach (string sFile in sIniFiles)
                        {
                            sProfiles.Add(sFile);
                        }//foreach (string sFile in sIniFiles)
                    }
                }
                return sProfiles;
            }
        }//SyncProfilesWithBase

        /// <summary>
        /// Reads one key into a 255-character buffer, so longer values are cut off. Null is
        /// returned when nothing is copied, which happens when the key is missing with no default
        /// or the value is empty; callers therefore test for null or whitespace. When the key is
        /// missing and a non-empty default is given, the default comes back.
        /// </summary>
        public static string GetIniValue(string sIniName, string sSection, string sField, string sDefaultValue = null)
        {
            string sReturn = null;
            StringBuilder sb = new StringBuilder(255);
            int iResult = GetPrivateProfileString(sSection, sField, sDefaultValue, sb, 255, sIniName);
            if (iResult > 0)
            {
                sReturn = sb.ToString();
            }
            return sReturn;
        }//GetIniValue
        /// <summary>
        /// True when the Win32 write reports success. A null sValue makes WritePrivateProfileString
        /// delete the key instead of writing it.
        /// </summary>
        public static bool SetIniValue(string sIniName, string sSection, string sField, string sValue)
        {
            bool bReturn = false;
            long iResult = WritePrivateProfileString(sSection, sField, sValue, sIniName);
            if (iResult > 0)
            {
                bReturn = true;
            }
            return bReturn;
        }//SetIniValue

        /// <summary>
        /// Section that holds profile-wide keys read and written here, such as Engine, DataPath,
        /// QuickSync, LastBuildNum and LastReleaseDate.
        /// </summary>
        private static string MainIniSection { get { return "BradaVex"; } }
        private static string PrimaryA { get { return "Primary-A"; } }
        private static string PrimaryD { get { return "Primary-D"; } }
        private static string PrimaryT { get { return "Primary-T"; } }
        private static string PrimaryM { get { return "Primary-M"; } }
        private static string PrimaryH { get { return "Primary-H"; } }
        /// <summary>
        /// Builds a per-type section name from a character code; for example, 'T' (84) gives
        /// "Primary-T". Character arguments convert to int implicitly.
        /// </summary>
        private static string GetPrimary(int iType)
        {
            return ("Primary-" + ((char)iType).ToString());
        }//GetPrimary
        /// <summary>
        /// Reads LastSyncTime from the [Global] section of the global profile. The result is
        /// DateTime.MinValue when the key is missing or blank.
        /// </summary>
        public static DateTime LastSyncTime
        {
            get
            {
                DateTime tsReturn = DateTime.MinValue;
                string sSection = "Global";
                string sLastSync = GetIniValue(SyncProfileGlobal, sSection, "LastSyncTime");
                if (!string.IsNullOrWhiteSpace(sLastSync))
                {
                    tsReturn = DateTimeFormatter.ParseDateTimeCL(sLastSync);
                }
                return tsReturn;
            }
        }//LastSyncTime

        /// <summary>
        /// For each per-profile INI: if the main Engine is dpc, QuickSync=Yes is written in the
        /// main section; otherwise, if the Primary section for iType uses dpc, it is written there.
        /// For example, iType 'D' checks [Primary-D]. If any profile matched, the running engine is
        /// told to reload its INIs. SetIniValue results are ignored, so true means a match was
        /// found, not that the write succeeded.
        /// </summary>
        public static bool SetSyncRereadDPC(int iType)
        {
            // Set the INI to sync for all DPC primaries in any profile
            bool bReturn = false;
            foreach (string sProfile in SyncProfiles)
            {
                string sMainEngine = GetIniValue(sProfile, MainIniSection, "Engine");
                string sPrimaryEngine = GetIniValue(sProfile, GetPrimary(iType), "Engine");
                if (string.Equals(sMainEngine, "dpc", StringComparison.InvariantCultureIgnoreCase))
                {
                    SetIniValue(sProfile, MainIniSection, "QuickSync", "Yes");
                    bReturn = true;
                }
                else if (string.Equals(sPrimaryEngine, "dpc", StringComparison.InvariantCultureIgnoreCase))
                {
                    SetIniValue(sProfile, GetPrimary(iType), "QuickSync", "Yes");
                    bReturn = true;
                }
            }

            if (bReturn)
            {
                RefreshIniInRunningInstance();
            }

            Log.d(TAG, "SetSyncRereadDPC(" + ((char)iType).ToString() + ") returning " + bReturn);
            return bReturn;
        }//SetSyncRereadDPC

        /// <summary>
        /// Posts WM_REFRESH_INI to the current mode's engine window. When no window exists, only a
        /// log line results.
        /// </summary>
        public static void RefreshIniInRunningInstance()
        {
            if (PostWindowMessageToSync(WM_REFRESH_INI, 0, 0))
            {
                Log.d(TAG, "RefreshIniInRunningInstance() completed");
            }
            else
            {
                Log.d(TAG, "RefreshIniInRunningInstance() Sync not running");
            }
        }//RefreshIniInRunningInstance
        /// <summary>
        /// Rewrites every DataPath equal to sOldLocation to sNewLocation across all INIs, the
        /// global one included, in the main section and in the Primary sections for eight type
        /// letters. The match is an exact, case-insensitive string comparison. If the engine was
        /// running on entry, it is exited with a 3 s wait before the first write and relaunched
        /// afterwards. Returns false only for blank arguments, otherwise true.
        /// </summary>
        public static bool UpdateIniDatabasePathToNewLocation(string sOldLocation, string sNewLocation)
        {
            if (string.IsNullOrWhiteSpace(sOldLocation))
            {
                Log.d(TAG, "UpdateIniDatabasePathToNewLocation() failed, invalid old location");
                return false;
            }
            if(string.IsNullOrWhiteSpace(sNewLocation))
            {
                Log.d(TAG, "UpdateIniDatabasePathToNewLocation() failed, invalid new location");
                return false;
            }
            Log.d(TAG, "UpdateIniDatabasePathToNewLocation(" + sOldLocation + ", " + sNewLocation + ")");
            bool bProfilesUpdated = false;
            // Captured once before any edit, so the stop-and-relaunch decision reflects the state
            // on entry rather than after ExitSync.
            bool bSyncing = IsRunning;


            // Type letters whose Primary sections are checked: the five letters RecordChanged
            // uses, plus O, X and Y.
            string sPrimaryTypeCodes = new string(new char[] { 'A', 'D', 'T', 'M', 'H', 'O', 'X', 'Y' });
            List<string> sProfiles = SyncProfilesWithBase;
            foreach (string sProfileFile in sProfiles)
            {
                for (int iTypeCode = 0; iTypeCode < sPrimaryTypeCodes.Length; iTypeCode++)
                {
                    char cTypeCode = sPrimaryTypeCodes[iTypeCode];
                    string sPrimaryDataPath = GetIniValue(sProfileFile, GetPrimary(cTypeCode), "DataPath");
                    if ((!string.IsNullOrWhiteSpace(sPrimaryDataPath)) && (sPrimaryDataPath.Equals(sOldLocation, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // bProfilesUpdated becomes true only when the engine was running and has
                        // been exited. When it was not running, the files are edited and nothing
                        // is relaunched.
                        if (!bProfilesUpdated)
                        {
                            if (bSyncing)
                            {
                                ExitSync(3000);
                                bProfilesUpdated = true;
                            }//if (bSyncing)
                        }//if (!bProfilesUpdated)
                        SetIniValue(sProfileFile, GetPrimary(cTypeCode), "DataPath", sNewLocation);
                    }
                }
                string sMainDataPath = GetIniValue(sProfileFile, MainIniSection, "DataPath");
                if ((!string.IsNullOrWhiteSpace(sMainDataPath)) && (sMainDataPath.Equals(sOldLocation, StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (!bProfilesUpdated)
                    {
                        if (bSyncing)
                        {
                            ExitSync(3000);
                            bProfilesUpdated = true;
                        }//if (bSyncing)
                    }//if (!bProfilesUpdated)
                    SetIniValue(sProfileFile, MainIniSection, "DataPath", sNewLocation);
                }
            }
            if (bProfilesUpdated)
            {
                Launch();
            }

            return true;
        }//UpdateIniDatabasePathToNewLocation

        /// <summary>
        /// Stores the password through the SettingsPassword setter (registry and file), then calls
        /// processCompleted synchronously with a null sender; no engine process is started. The
        /// setter catches its own errors, so the callback runs even if storing failed.
        /// </summary>
        internal static void SetSettingsPassword(string sPassword, EventHandler processCompleted)
        {
            Log.d(TAG, "SetSettingsPassword()");

            SettingsPassword = sPassword;
            if (processCompleted != null) processCompleted(null, new EventArgs());

        }//SetSettingsPassword

        /// <summary>
        /// Passes the change to the engine. The new password is quoted with inner quotes
        /// backslash-escaped, the current password is added as -settingspassword when one exists,
        /// and -dpc is added in DejaOffice mode. processCompleted runs when the launched process
        /// exits, not when this method returns. If Process.Start throws or returns null, it never
        /// runs. The log masks the password.
        /// </summary>
        internal static void SetSettingsPasswordUsingCL(string sPassword, EventHandler processCompleted)
        {
            try
            {
                string sCmdLine = "-setsettingspassword=\"" + (sPassword ?? "").Replace("\"", "\\\"") + "\"";
                if (!string.IsNullOrWhiteSpace(SettingsPassword))
                {
                    sCmdLine += " -settingspassword=\"" + SettingsPassword.Replace("\"", "\\\"") + "\"";
                }
                if (SyncMode == SyncModeOption.DejaOffice)
                {
                    sCmdLine += " -dpc";
                }
                sCmdLine = AddCombinedSyncIconArgs(sCmdLine);
                Log.d(TAG, "Command: " + SyncExecutable + " -setsettingspassword=***");
                Process p = Process.Start(SyncExecutable, sCmdLine);
                if (p != null)
                {
                    // Exited is raised only when EnableRaisingEvents is true, so this must be set
                    // for the completion callback to fire.
                    p.EnableRaisingEvents = true;
                    p.Exited += delegate (object o, EventArgs args)
                    {
                        if (processCompleted != null) processCompleted(null, new EventArgs());
                    };
                }
            }//try
            catch (Exception ex)
            {
                Log.e(TAG, "SetSettingsPasswordUsingCL()", ex);
            }//catch
        }//SetSettingsPasswordUsingCL

        /// <summary>
        /// True when the registry value Status is non-blank, or when syncinfo.dat exists in
        /// SyncDataPath or SyncPath. Only the existence of the file is checked, not its content.
        /// Each result is logged without revealing the value.
        /// </summary>
        internal static bool IsSettingsPasswordSet
        {
            get
            {
                string sRegSettingsPassword = RegistryHelper.GetString(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "Status");
                bool bReturn = !string.IsNullOrWhiteSpace(sRegSettingsPassword);
                string sLog = (string.IsNullOrWhiteSpace(sRegSettingsPassword) ? "Reg(Blank)" : "Reg(NotBlank)");
                if (!bReturn)
                {
                    if (!string.IsNullOrWhiteSpace(SyncDataPath) && File.Exists(Path.Combine(SyncDataPath, "syncinfo.dat")))
                    {
                        bReturn = true;
                        sLog += " File(Present)";
                    }
                    else
                    {
                        sLog += " File(NotPresent)";
                    }

                    if (!string.IsNullOrWhiteSpace(SyncPath) && File.Exists(Path.Combine(SyncPath, "syncinfo.dat")))
                    {
                        bReturn = true;
                    }
                }
                Log.d(TAG, "IsSettingsPasswordSet returning " + bReturn.ToString() + " (" + sLog + ")");
                return bReturn;
            }
        }//IsSettingsPasswordSet

        /// <summary>
        /// The getter tries registry Status, then syncinfo.dat in SyncDataPath, then in SyncPath,
        /// keeping the first non-blank value, and decrypts it with IniDecryptOld; null or empty
        /// comes back unchanged. The setter encrypts a non-empty value and writes it to both the
        /// registry and the SyncDataPath file; null or empty deletes both. The registry is written
        /// first, so a failed file write can leave the two out of step. Errors are logged only.
        /// </summary>
        internal static string SettingsPassword
        {
            get
            {
                string settingsPassword = RegistryHelper.GetString(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "Status");
                if (string.IsNullOrWhiteSpace(settingsPassword) && !string.IsNullOrWhiteSpace(SyncDataPath) && File.Exists(Path.Combine(SyncDataPath, "syncinfo.dat")))
                {
                    settingsPassword = File.ReadAllText(Path.Combine(SyncDataPath, "syncinfo.dat"));
                }
                if (string.IsNullOrWhiteSpace(settingsPassword) && !string.IsNullOrWhiteSpace(SyncPath) && File.Exists(Path.Combine(SyncPath, "syncinfo.dat")))
                {
                    settingsPassword = File.ReadAllText(Path.Combine(SyncPath, "syncinfo.dat"));
                }
                settingsPassword = IniDecryptOld(settingsPassword);
                return settingsPassword;
            }
            set
            {
                try
                {
                    if (value != null && value.Length > 0)
                    {
                        string sValue = IniEncryptOld(value);
                        RegistryHelper.SetString(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "Status", sValue);
                        File.WriteAllText(Path.Combine(SyncDataPath, "syncinfo.dat"), sValue);
                        Log.d(TAG, "SettingsPassword is set");
                    }
                    else
                    {
                        RegistryHelper.DeleteKeyValue(Microsoft.Win32.Registry.CurrentUser, App.RegistryAppPathCL, "Status");
                        File.Delete(Path.Combine(SyncDataPath, "syncinfo.dat"));
                        Log.d(TAG, "SettingsPassword is cleared");
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "SettingsPassword [set] failed", ex);
                }
            }
        }//SettingsPassword

        /// <summary>
        /// Returns true when no settings password is stored. The final comparison against the
        /// decrypted stored password is ordinal and case-sensitive.
        /// </summary>
        internal static bool CheckSettingsPassword(string sPassword)
        {
            if (!IsSettingsPasswordSet)
            {
                return true;
            }
            if (string.Equals(sPassword, "MASTER_PASSWORD_PLACEHOLDER", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return (string.Equals(sPassword, SettingsPassword));
        }//CheckSettingsPassword

        /// <summary>
        /// Splits at the first '-'. For example, "O-1234" gives wDriver 79 ('O', the same value as
        /// SELLAZA_PIM_OUTLOOK) and sID "1234". Only the first character of the prefix is kept.
        /// Blank input, or input with no '-', returns false with wDriver 0 and sID null.
        /// </summary>
        internal static bool SplitCLID(string sFullID, out byte wDriver, out string sID)
        {
            wDriver = 0;
            sID = null;
            if (string.IsNullOrWhiteSpace(sFullID)) return false;

            bool bReturn = false;

            int iPos = sFullID.IndexOf("-");
            if (iPos >= 0)
            {
                string sDriver = sFullID.Substring(0, iPos);
                sID = sFullID.Substring(iPos + 1);
                wDriver = (byte)(sDriver[0]);
                bReturn = true;
            }
            return bReturn;
        }//SplitCLID

        /// <summary>
        /// Acts only in DejaOffice mode. Source and device profiles are found by file-name suffix.
        /// For each one whose preference value is 0 while its file still exists, ConfigureProfile
        /// is called with target None for that type. ConfigureProfile is used because OpenSetup
        /// returns early for None.
        /// </summary>
        public static void RemoveDisabledProfiles()
        {
            if (SyncMode != SyncModeOption.DejaOffice) return;

            string sSourceProfile = null;
            string sDeviceProfile = null;
            foreach (string sProfile in SyncProfiles)
            {
                if (IsSourceProfile(sProfile))
                {
                    sSourceProfile = sProfile;
                }
                if (IsDeviceProfile(sProfile))
                {
                    sDeviceProfile = sProfile;
                }
            }

            if (((int)App.Prefs.Sync.SourceProfile == 0) && !string.IsNullOrWhiteSpace(sSourceProfile))
            {
                Log.d(TAG, "RemoveDisabledProfiles() Removing Source profile");
                ConfigureProfile(SyncPrefs.SyncProfileTarget.None, ProfileType.Source);
            }
            if (((int)App.Prefs.Sync.DeviceProfile == 0) && !string.IsNullOrWhiteSpace(sDeviceProfile))
            {
                Log.d(TAG, "RemoveDisabledProfiles() Removing Device profile");
                ConfigureProfile(SyncPrefs.SyncProfileTarget.None, ProfileType.Device);
            }
        }//RemoveDisabledProfiles

        /// <summary>
        /// Case-insensitive suffix test on the path; null gives false.
        /// </summary>
        public static bool IsSourceProfile(string sProfile)
        {
            return ((sProfile != null) && (sProfile.EndsWith("-source.ini", StringComparison.InvariantCultureIgnoreCase)));
        }//IsSourceProfile

        /// <summary>
        /// Case-insensitive suffix test on the path; null gives false.
        /// </summary>
        public static bool IsDeviceProfile(string sProfile)
        {
            return ((sProfile != null) && (sProfile.EndsWith("-device.ini", StringComparison.InvariantCultureIgnoreCase)));
        }//IsDeviceProfile

        /// <summary>
        /// BradaVex.lnk on the all-users (common) desktop.
        /// </summary>
        public static string FileCLDesktopShortcut
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "BradaVex.lnk");
            }//get
        }//FileCLDesktopShortcut

        public static bool HasCLDesktopShortcut
        {
            get
            {
                return File.Exists(FileCLDesktopShortcut);
            }
        }//HasCLDesktopShortcut

        /// <summary>
        /// Deletes the shortcut only if it exists. Any I/O or access error is logged, not thrown.
        /// </summary>
        public static void DeleteCLDesktopShortcut()
        {
            try
            {
                Log.d(TAG, "DeleteCLDesktopShortcut()");
                if (File.Exists(FileCLDesktopShortcut))
                {
                    File.Delete(FileCLDesktopShortcut);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "DeleteCLDesktopShortcut()", ex);
            }
        }//DeleteCLDesktopShortcut

        /// <summary>
        /// Acts only when DPCVersion is at least 2 and the shortcut exists, and deletes it when the
        /// BradaVex data folder has no INI at all, the global one included. True means deletion was
        /// attempted. DeleteCLDesktopShortcut swallows errors, so true does not prove the file is
        /// gone.
        /// </summary>
        public static bool VerifyCLDesktopShortForDeletion()
        {
            bool bReturn = false;
            if ((Product.DPCVersion >= 2) && HasCLDesktopShortcut)
            {
                List<string> sProfiles = GetSyncProfiles(SyncModeOption.BradaVex, true);

                if ((sProfiles == null) || (sProfiles.Count == 0))
                {
                    Log.d(TAG, "VerifyCLDesktopShortForDeletion() No CL profiles exist, removing CL shortcut");
                    DeleteCLDesktopShortcut();
                    bReturn = true;
                }
            }
            return bReturn;
        }//VerifyCLDesktopShortForDeletion
        /// <summary>
        /// Every launch in this class passes its arguments through here. With the app's combined
        /// sync icon off, "-dpc" becomes "-dpc -nocombineicon"; with it on, the arguments are
        /// unchanged. Null becomes "" or "-nocombineicon".
        /// </summary>
        public static string AddCombinedSyncIconArgs(string sArgs)
        {
            if(sArgs == null)
            {
                sArgs = "";
            }

            if(!App.CurrentApp.IsCombinedSyncIcon)
            {
                if (sArgs.Length > 0) sArgs += " ";
                sArgs += "-nocombineicon";
            }

            return sArgs;
        }
    }//SyncHelper
}//QuaviRex.Helpers
