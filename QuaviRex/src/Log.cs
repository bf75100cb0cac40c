/*
 * Writes timestamped diagnostic lines to one log file per app data folder, can echo them to a
 * console window, and keeps that file bounded and headed by a block of system details. Every d and
 * e overload goes through WriteToLog, which builds a numbered line while holding a shared static
 * lock and appends it. Clear and Initialize take the same lock, so rotation and appends never
 * interleave. Initialize returns at once unless Enabled is set; otherwise it heads a new or empty
 * file, rotates an oversized one, or swaps an existing header for a fresh one while keeping the
 * entries. WriteToFile stands apart: it takes no lock and ignores Enabled.
 */
using System.Linq;
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using QuaviRex.Helpers;

namespace QuaviRex
{
	/// <summary>
	/// Every member is static, so there is a single log, line counter and lock per process.
	/// </summary>
	public class Log
	{
        /// <summary>
        /// Shown as "&lt;n&gt;" at the start of each entry and advanced only inside the lock in
        /// WriteToLog; nothing in this class resets it, so numbering carries on across Clear and
        /// Initialize.
        /// </summary>
        private static int _Line = 1;
        public static int Line
        {
            get
            {
                return _Line;
            }
            set
            {
                _Line = value;
            }
        }

        private const string TAG = "Log";

        /// <summary>
        /// Gates only the file append; WriteToLog still formats and prints entries when ShowConsole
        /// is on.
        /// </summary>
        private static bool _Enabled = false;
        public static bool Enabled
        {
            get
            {
                return _Enabled;
            }

            set
            {
                _Enabled = value;
            }
        }

        // Adding milliseconds creates MANY unnecessary Android debug logs
        // (because the logs are written on a separate thread than App).
        // So disable this by default.
        public static bool ShowMilliseconds = false;

        /// <summary>
        /// Guards the log file and the Line counter; WriteToLog waits at most one second for it,
        /// while Clear and Initialize wait indefinitely.
        /// </summary>
        static object m_lock = new object();
        
        static string _LogPath = null;
        /// <summary>
        /// Built lazily from App.AppDataPath and App.LogFile on first read; after InitializePath
        /// sets it back to null, the next read rebuilds it from those values.
        /// </summary>
        public static string LogPath
        {
            get
            {
                if (_LogPath == null)
                {
                    _LogPath = Path.Combine(App.AppDataPath, App.LogFile);
                }

                return _LogPath;
            }

            set
            {
                _LogPath = value;
            }
        }

        private const long MAX_SIZE = 10000000; // Max size of log file before it gets dumped (10MB).  Useful because some log display screens are sluggish with large logs.

        static string _PersistentLogPath = null;
        /// <summary>
        /// Built once from App.AppDataPath and has no setter; InitializePath does not reset it, so
        /// it keeps the first data path it saw.
        /// </summary>
        public static string PersistentLogPath
        {
            get
            {
                if (_PersistentLogPath == null)
                {
                    _PersistentLogPath = Path.Combine(App.AppDataPath, "PersistentLog.txt");
                }

                return _PersistentLogPath;
            }
        }

        /// <summary>
        /// All d and e overloads append through WriteToLog in the same format; no level marker is
        /// written, so debug and error entries differ only by their text.
        /// </summary>
        public static void d(string sTag, string sLine)
		{
			d(sTag, sLine, false);
		}

		public static void d(string sTag, string sLine, bool bAssert)
		{
            WriteToLog(sTag, sLine);
		}

		/// <summary>
		/// The exception text comes from e.ToString(), which includes the type, message and stack
		/// trace; a null exception throws here, before WriteToLog's own try block.
		/// </summary>
		public static void d(string sTag, string sLine, Exception e)
		{
			WriteToLog(sTag, sLine + ", " + e.ToString());
		}

		public static void e(string sTag, string sLine, Exception e)
		{
			WriteToLog(sTag, sLine + ", " + e.ToString());
		}

		public static void e(string sTag, string sLine)
		{
			WriteToLog(sTag, sLine);
		}

		/// <summary>
		/// Counts lock timeouts; nothing resets it, so after the fifth timeout WriteToLog returns
		/// at once for the rest of the process.
		/// </summary>
		private static int LogLockFailureCount = 0;
        protected static void WriteToLog(string sTag, string sLine)
        {
            // Returns early only when all three outputs are off; with just a debugger attached the
            // line is still built and Line still advances, but nothing is printed or written.
            if (!Enabled && !Debugger.IsAttached && !ShowConsole)
                return;

            // If we've failed to acquire the lock 5 times, we're probably in a deadlock situatation, so just get out of here.
            if (LogLockFailureCount >= 5)
                return;

            string sLog = null;
            DateTime dt = DateTime.Now;
            string sBackgroundThreadMarker = "";
            // On a one-second timeout the entry is dropped and only the failure counter changes.
            if (Monitor.TryEnter(m_lock, 1000))
            {
                try
                {
                    // Code sometimes throws if we reference Thread.CurrentThread, so have to wrap in try/catch
                    if (!App.IsLibrary && Thread.CurrentThread.IsBackground)
                    {
                        // Never added when App.IsLibrary is true, because the thread check is
                        // skipped entirely.
                        sBackgroundThreadMarker = "[BT] ";
                    }
                    if (ShowMilliseconds)
                        sLog = "<" + Line++ + "> (" + dt.ToString("yyyy-MM-dd HH:mm:ss.fff") + ") [" + sTag + "] " + sBackgroundThreadMarker + sLine + "\r\n";
                    else
                        sLog = "<" + Line++ + "> (" + dt.ToString("yyyy-MM-dd HH:mm:ss") + ") [" + sTag + "] " + sBackgroundThreadMarker + sLine + "\r\n";

                    if (ShowConsole)
                    {
                        // sLog already ends in CRLF and WriteLine adds another newline, so console
                        // entries are separated by a blank line.
                        Console.WriteLine(sLog);
                    }
                    if (Enabled)
                    {
                        // Regular log
                        if (!File.Exists(LogPath))
                        {
                            WriteLogHeader();
                        }

                        // Initialize looks for a UTF-8 byte order mark at the start of the file,
                        // so appends here and in the header use UTF-8.
                        File.AppendAllText(LogPath, sLog, Encoding.UTF8);
                    }
                }
                catch (Exception ex)
                {                    
                    ex.ToString();
                }
                finally
                {
                    // Runs even after a swallowed formatting or I/O error, so a failed append
                    // never leaves later writers waiting for the lock.
                    Monitor.Exit(m_lock);
                }
            }
            else
            {
                // Uses Interlocked because this branch runs without holding m_lock.
                Interlocked.Increment(ref LogLockFailureCount);
            }
        }

        // This will log even if normal logging is not enabled.
        // This is useful for log files that are intended for use in the app rather than 
        // diagnostic debug logs.
        public static void WriteToFile(string sFile, string sLine)
        {                        
            // A blank file name or blank text makes this a no-op; otherwise the text is trimmed
            // and given a seconds timestamp. Errors from the append are not caught here and reach
            // the caller.
            if (string.IsNullOrWhiteSpace(sFile))
                return;
            if (string.IsNullOrWhiteSpace(sLine))
                return;

            DateTime dt = DateTime.Now;

            sLine = "(" + dt.ToString("yyyy-MM-dd HH:mm:ss") + ") " + sLine.Trim() + "\r\n";

            // Uses the default UTF-8 encoding and no lock, so concurrent callers on the same file
            // are not serialised.
            File.AppendAllText(sFile, sLine);
        }

        /// <summary>
        /// Initialize calls ClearNoLock directly because it already holds m_lock.
        /// </summary>
        public static void Clear(bool bRenameLog = true)
		{
			lock (m_lock)
			{
				ClearNoLock(bRenameLog);
            }
		}

		/// <summary>
		/// With bRenameLog true the current log becomes the single backup through RenameLog; with
		/// false it is deleted outright. Any error is swallowed and the file stays as it was.
		/// </summary>
		private static void ClearNoLock(bool bRenameLog = true)
		{
			try
			{
				// Clear all log files
				if (File.Exists(LogPath))
				{
                    if (bRenameLog)
					    RenameLog();
                    else
						File.Delete(LogPath);
                }
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The whole header is built in a StringBuilder and appended with a single call.
		/// </summary>
		private static void WriteLogHeader()
		{
			try
			{
                MemoryInfoHelper mih = new MemoryInfoHelper();

                // Assumes MemoryLoad is a percentage in use: a load of 37 gives "63% free".
                // Integer division by 1048576 truncates, so 4294967296 available bytes shows as
                // 4096 MB.
                string sMemoryLoad = (100 - mih.MemoryLoad) + "% free ";
                sMemoryLoad += "(" + (mih.AvailablePhysical / (1024 * 1024)) + " MB free of " + (mih.TotalPhysical / (1024 * 1024)) + " MB total)";

                StringBuilder sb = new StringBuilder();
				sb.Append("---------------- LOG START " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ----------------" + "\r\n");
				sb.Append("DejaOffice Version:       " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\r\n");
                if (SyncHelper.SyncInstalled)
                    sb.Append("BradaVex:            " + SyncHelper.Version + "\r\n");   // Version of BradaVex Classic Direct Connect included with BradaVex (or Enterprise Connect Version if CL was installed in this folder)
				else
                    sb.Append("BradaVex:            Not Installed\r\n");
                sb.Append("Modified time (DPC):      " + new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                if (!string.IsNullOrEmpty(App.BradaVexExeFileAndPath))
                    sb.Append("Modified time (CL):       " + new FileInfo(App.BradaVexExeFileAndPath).LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                else
                    sb.Append("Modified time (CL):       Not Installed\r\n");
                if (Product.IsDPCSyncSupported)
                {
                    // This also requires the BradaVex path to be set, so DPCSync is reported as
                    // not installed whenever CL is absent.
                    if (!string.IsNullOrEmpty(App.BradaVexExeFileAndPath) && File.Exists(App.DPCExeFileAndPath))
                        sb.Append("Modified time (DPCSync):  " + new FileInfo(App.DPCExeFileAndPath).LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                    else
                        sb.Append("Modified time (DPCSync):  Not Installed\r\n");
                }
                sb.Append("Country:                  " + System.Globalization.RegionInfo.CurrentRegion.DisplayName + " (" + System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName + ")\r\n");
                sb.Append("Time Zone:                " + TimeZone.CurrentTimeZone.StandardName + "\r\n");
                sb.Append("DST:                      " + TZDSTDisplay + "\r\n");
                sb.Append("System Language:          " + System.Globalization.CultureInfo.CurrentCulture.DisplayName + " (" + System.Globalization.CultureInfo.CurrentCulture.Name + ")\r\n");
                sb.Append("OS Version:               " + OSVersion + " (" + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit") + ")\r\n");
				sb.Append(".NET Version:             " + DotNetVersion + "\r\n");
				sb.Append("Screen Resolution:        " + System.Windows.SystemParameters.PrimaryScreenWidth + "x" + System.Windows.SystemParameters.PrimaryScreenHeight + " (Work Area: " + System.Windows.SystemParameters.WorkArea.ToString() + ")\r\n");
                // Width is Right minus Left, so a monitor from -1920 to 0 reports 1920; the
                // primary flag is tested as a bit within dwFlags.
                foreach (MonitorHelper.MONITORINFO mi in MonitorHelper.Monitors)
                {
                    string smi = "";
                    if ((mi.dwFlags & MonitorHelper.MONITORINFOF_PRIMARY) == MonitorHelper.MONITORINFOF_PRIMARY)
                        smi = " [Primary]";
                    sb.Append("  Monitor:                " + (mi.rcMonitor.Right - mi.rcMonitor.Left) + "x" + (mi.rcMonitor.Bottom - mi.rcMonitor.Top) + 
                        " (Work Area: " + mi.rcWork.Left + "," + mi.rcWork.Top + "," + mi.rcWork.Right + "," + mi.rcWork.Bottom + 
                        ")" + smi + "\r\n");
                }
                sb.Append("UWP Mode:                 " + QuaviRex.Helpers.UWPHelper.IsUWP + "\r\n");
                sb.Append("Memory:                   " + sMemoryLoad + "\r\n");
                sb.Append("Branding:                 " + Product.Brand + (Product.IsBranded ? " (" + App.CurrentApp?.BrandingAssemblyName + ") (" + App.BrandingFile + ")" : "") + "\r\n");
                sb.Append("Data Path:                " + App.AppDataPath + "\r\n");
                sb.Append("Windows Store:            " + Product.IsWindowsStore.ToString() + "\r\n");
                sb.Append("Encrypted DB:             " + App.IsEncryptedDB + "\r\n");
                // Recomputed on each read from the current time and the system uptime.
                sb.Append("Computer Bootup Time:     " + BootupTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                sb.Append("---------------------------------------------------------------\r\n");

                File.AppendAllText(LogPath, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
			{
				// If the header fails partway, nothing from it is written, because the text is
				// built in memory first and appended in one call. The error is only logged when
				// the file exists, so logging it cannot ask for another header.
				if (File.Exists(LogPath))
					d(TAG, "WriteLogHeader()", ex);
			}
		}

		/// <summary>
		/// Looks up the Release value read from the registry in a fixed table. Only exact matches
		/// get a version label, so any other value, including 0, gives "Unknown (n)". The CLR
		/// version and the raw release are always appended; 528040, for example, gives "4.8
		/// (&lt;CLR version&gt;) (Release 528040)".
		/// </summary>
		private static string DotNetVersion
		{
            get
            {
                string sFramework = "";

                // https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed
                // DotNetVersionRegistry constants for .NET version found at: https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/versions-and-dependencies#net-framework-45
                long lRelease = Helpers.RegistryHelper.GetLong(
                    Microsoft.Win32.Registry.LocalMachine,
                    @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full",
                    "Release",
                    0);
                switch (lRelease)
                {
                    case 533320:
                    case 533325:
                        sFramework = "4.8.1";
                        break;
                    case 528040:
                    case 528049:
                    case 528372:
                    case 528449:
                        sFramework = "4.8";
                        break;
                    case 461808:
                    case 461814:
                        sFramework = "4.7.2";
                        break;
                    case 461308:
                    case 461310:
                        sFramework = "4.7.1";
                        break;
                    case 460798:
                    case 460805:
                        sFramework = "4.7";
                        break;
                    case 394802:
                    case 394806:
                        sFramework = "4.6.2";
                        break;
                    case 394254:
                    case 394271:
                        sFramework = "4.6.1";
                        break;
                    case 393295:
                    case 393297:
                        sFramework = "4.6";
                        break;
                    case 379893:
                        sFramework = "4.5.2";
                        break;
                    case 378675:
                    case 378758:
                        sFramework = "4.5.1";
                        break;
                    case 378389:
                        sFramework = "4.5";
                        break;
                    default:
                        sFramework = "Unknown (" + lRelease + ")";
                        break;
                }

                sFramework += " (" + Environment.Version + ")";
                sFramework += " (Release " + lRelease + ")";

                return sFramework;
            }
        }

		/// <summary>
		/// Major 10 is split on build 22000, so build 19045 gives "Windows 10 (Microsoft Windows NT
		/// 10.0.19045.0)". A major or minor not listed leaves the label empty, and the result then
		/// starts with a space before the version string.
		/// </summary>
		private static string OSVersion
		{
			get
			{
				string sMajorMinor = "";
				System.Version version = Environment.OSVersion.Version;

				if (version.Major == 10)
				{
					if (version.Build >= 22000)
						sMajorMinor = "Windows 11";
					else
						sMajorMinor = "Windows 10";
				}
				else if (version.Major == 6)
				{
					if (version.Minor == 3)
					{
						sMajorMinor = "Windows 8.1";
					}
					else if (version.Minor == 2)
					{
						sMajorMinor = "Windows 8";
					}
					else if (version.Minor == 1)
					{
						sMajorMinor = "Windows 7";
					}
					else if (version.Minor == 0)
					{
						sMajorMinor = "Windows Vista";
					}
				}
				else if (version.Major == 5)
				{
					if (version.Minor == 2)
					{
						sMajorMinor = "Windows XP Professional";
					}
					else if (version.Minor == 1)
					{
						sMajorMinor = "Windows XP";
					}
					else if (version.Minor == 0)
					{
						sMajorMinor = "Windows 2000";
					}
				}
				else if (version.Major == 4)
				{
					sMajorMinor = "Windows NT 4.0";
				}

				string sVersion = sMajorMinor + " (" + Environment.OSVersion.VersionString + ")";
				return sVersion;
			}
		}

		/// <summary>
		/// FileInfo.Length throws when the file is missing; Initialize avoids this by testing
		/// Exists first through short-circuit evaluation.
		/// </summary>
		public static long Length
		{
			get
			{
                return new FileInfo(LogPath).Length;
			}
		}

		public static bool Exists
		{
			get
			{
                return new FileInfo(LogPath).Exists;
			}
		}

		// Performs rotation and dump at appropriate times
		public static void Initialize()
		{
            if (!Enabled)
                return;

            try
			{
				lock (m_lock)
				{
					// A missing or zero-length file just gets a new header.
					if (!Exists || Length == 0)
					{
						WriteLogHeader();
					}
					else if (Length > MAX_SIZE)
					{
						// ClearNoLock renames the oversized log to the "-1" backup, and the header
						// then starts a new file at LogPath.
						ClearNoLock();
						WriteLogHeader();
					}
					else
					{
						// Reaching this branch means the file is no larger than MAX_SIZE, so it is
						// read whole into memory.
						byte[] buff = File.ReadAllBytes(LogPath);
						int index = 0;
						string text = null;
						if (buff != null && buff.Length > 0)
						{
							// Only a file that starts with the UTF-8 mark is decoded as UTF-8 past
							// those three bytes; any other file is decoded as ASCII, so bytes
							// above 127 come back as '?' when the body is rewritten.
							if (buff.Length > 3 &&
								buff[0] == 0xEF &&
								buff[1] == 0xBB &&
								buff[2] == 0xBF)	// UTF-8 (with BOM)
							{
								index = 3;
								text = Encoding.UTF8.GetString(buff, index, buff.Length - index);
							}
							else
							{
								text = Encoding.ASCII.GetString(buff, index, buff.Length - index);
							}

							// Handles a file that starts with a header. The first "\n" ends the
							// header's opening dash line, the next "---------" found after it is
							// the header's closing line, and the "\n" after that ends it.
							// Everything beyond is the body, which is then put back under a fresh
							// header. A file that does not start with dashes is left untouched.
							if (text.StartsWith("---------"))
							{
								index = text.IndexOf("\n");
								index = text.IndexOf("---------", index + 1);
								index = text.IndexOf("\n", index + 1);
								text = text.Substring(index + 1);
								ClearNoLock(false);
								WriteLogHeader();
								File.AppendAllText(LogPath, text, Encoding.UTF8);
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps a single backup: any earlier backup is deleted first, because File.Move throws
		/// when the target exists.
		/// </summary>
		private static void RenameLog()
		{
            if (File.Exists(LogPath))
            {
                // Replace changes every ".txt" in the path, so "Log.txt" becomes "Log-1.txt".
                string sNewPath = LogPath.Replace(".txt", "-1.txt");
                if (File.Exists(sNewPath))
                    File.Delete(sNewPath);
                File.Move(LogPath, sNewPath);
            }
        }

        /// <summary>
        /// Clears the cached path so the next read of LogPath rebuilds it from the current App
        /// values.
        /// </summary>
        public static void InitializePath()
		{
			_LogPath = null;
		}

        /// <summary>
        /// Gives one of four texts: "Supported (start to end)" when the zone has DST and the helper
        /// returns dates, "&lt;Invalid DST rules&gt;" when it has DST but no dates come back, "Not
        /// Supported" otherwise, and the failure text on any exception.
        /// </summary>
        public static string TZDSTDisplay
        {
            get
            {
                string sRet = "";

                try
                {
                    DateTime dt = DateTime.Now;
                    TimeZoneInfo tz = TimeZoneInfo.Local;
                    // Called before the zone's DST support is checked, so it runs for every zone,
                    // and an exception from it yields the failure text.
                    System.Globalization.DaylightTime dst = TimeZoneHelper.GetDaylightTime(tz, dt.Year);
                    if (tz.SupportsDaylightSavingTime)
                    {
                        if (dst != null)
                        {
                            sRet = "Supported (" +
                                DateTimeFormatter.DateCL(dst.Start) + " to " +
                                DateTimeFormatter.DateCL(dst.End) + ")";
                        }
                        if (String.IsNullOrEmpty(sRet))
                        {
                            sRet = "<Invalid DST rules>";
                        }                     
                    }
                    else
                    {
                        sRet = "Not Supported";
                    }
                }
                catch (System.Exception)
                {
                    sRet = "<Failed to retrieve DST data>";
                }

                return sRet;
            }
        }

        private static bool _ShowConsole = false;
        /// <summary>
        /// The setter acts only on a change: turning it on allocates a console for the process and
        /// turning it off frees it. While it is on, WriteToLog runs even when Enabled is false.
        /// </summary>
        public static bool ShowConsole
        {
            get
            {
                return _ShowConsole;
            }
            set
            {
                if (_ShowConsole != value)
                {
                    _ShowConsole = value;
                    if (value)
                    {
                        AllocConsole();
                    }
                    else
                    {
                        FreeConsole();
                    }
                }
            }
        }

        [DllImport("kernel32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int FreeConsole();

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(uint dwProcessId);

        const uint ATTACH_PARENT_PROCESS = 0xFFFFFFFF;

        [DllImport("kernel32.dll")]
        static extern uint GetLastError();

        /// <summary>
        /// GetTickCount64 is the 64-bit uptime counter used by BootupTime.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern ulong GetTickCount64();

        public static DateTime BootupTime
        {
            get
            {
                // GetTickCount64 gives the uptime in milliseconds without wrapping.
                long tickCount = (long)GetTickCount64();
                // An uptime of 3600000 ms puts the boot time one hour before the current local
                // time.
                var time = DateTime.Now - TimeSpan.FromMilliseconds(tickCount); // Remove Uptime from current time 

                return time;
            }
        }
    }
}
