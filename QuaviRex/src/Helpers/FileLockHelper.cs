/*
 * Finds the running processes that hold a given file open by asking the Windows Restart Manager,
 * and can log them. GetFileLocks opens a session, registers the one path and asks for the list
 * twice: first for the count, then to fill a buffer. It then turns each process ID into a Process
 * object; LogFileLocks only formats that result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace QuaviRex.Helpers
{
	class FileLockHelper
	{
		public const string TAG = "FileLockHelper";
		#region Restart Manager

		private enum RM_APP_TYPE
		{
			RmUnknownApp = 0,
			RmMainWindow = 1,
			RmOtherWindow = 2,
			RmService = 3,
			RmExplorer = 4,
			RmConsole = 5,
			RmCritical = 1000
		}

		/// <summary>
		/// Identifies a process by ID together with its start time, so a later process that reuses
		/// the ID is not taken for the same one.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RM_UNIQUE_PROCESS
		{
			public int dwProcessId;
			public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
		}

		private const int RmRebootReasonNone = 0;
		private const int CCH_RM_MAX_APP_NAME = 255;
		private const int CCH_RM_MAX_SVC_NAME = 63;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct RM_PROCESS_INFO
		{
			public RM_UNIQUE_PROCESS Process;

			/// <summary>
			/// Fixed-length inline UTF-16 buffers, because the struct's CharSet is Unicode. The
			/// extra character leaves room for the terminating null, so the marshalled layout
			/// matches the native struct.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
			public string strAppName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
			public string strServiceShortName;

			public RM_APP_TYPE ApplicationType;
			public uint AppStatus;
			public uint TSSessionId;
			[MarshalAs(UnmanagedType.Bool)]
			public bool bRestartable;
		}

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

		[DllImport("rstrtmgr.dll")]
		private static extern int RmEndSession(uint pSessionHandle);

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		private static extern int RmRegisterResources(
			uint pSessionHandle,
			uint nFiles,
			string[] rgsFilenames,
			uint nApplications,
			RM_UNIQUE_PROCESS[] rgApplications,
			uint nServices,
			string[] rgsServiceNames);

		[DllImport("rstrtmgr.dll")]
		private static extern int RmGetList(
			uint pSessionHandle,
			out uint pnProcInfoNeeded,
			ref uint pnProcInfo,
			[In, Out] RM_PROCESS_INFO[] rgAffectedApps,
			ref uint lpdwRebootReasons);
		#endregion

		/// <summary>
		/// Returns null when the session, registration or listing fails and an empty list when no
		/// process uses the file. If an exception is thrown, it returns whatever was collected so
		/// far.
		/// </summary>
		public static List<Process> GetFileLocks(string filePath)
		{
			var lockingProcesses = new List<Process>();
			uint handle = 0;
			try
			{
				// Start RestartManager session
				if (RmStartSession(out handle, 0, Guid.NewGuid().ToString()) != 0)
				{
					Log.d(TAG, "GetFileLocks() failed to start RestartManager");
					return null;
				}

				// Register the file
				uint pnProcInfoNeeded = 0, pnProcInfo = 0, lpdwRebootReasons = RmRebootReasonNone;
				string[] resources = new string[] { filePath };
				if (RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null) != 0)
				{
					Log.d(TAG, "GetFileLocks() Unable to register resource with RestartManager");
					return null;
				}

				// Get list of processes using the resource
				int result = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, null, ref lpdwRebootReasons);
				// The first call passes no buffer and a capacity of zero. It returns 0 when no
				// process holds the file, leaving the list empty, or ERROR_MORE_DATA with
				// pnProcInfoNeeded set to the count.
				if (result == 234) // ERROR_MORE_DATA
				{
					RM_PROCESS_INFO[] processInfo = new RM_PROCESS_INFO[pnProcInfoNeeded];
					// The capacity goes in and the filled count comes out, so after the second
					// call pnProcInfo holds how many entries were written. If that call does not
					// return 0, the empty list is returned.
					pnProcInfo = pnProcInfoNeeded;

					if (RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, processInfo, ref lpdwRebootReasons) == 0)
					{
						for (int i = 0; i < pnProcInfo; i++)
						{
							try
							{
								// GetProcessById throws ArgumentException when no process with
								// that ID is running any more, so such entries are skipped and the
								// loop goes on.
								lockingProcesses.Add(Process.GetProcessById(processInfo[i].Process.dwProcessId));
							}
							catch (ArgumentException)
							{
								// Process already exited, ignore
							}
						}
					}
				}
				else if (result != 0)
				{
					Log.d(TAG, "GetFileLocks() Failed to list processes locking resource.");
					return null;
				}
			}
			catch (Exception exception)
			{
				// The exception is logged and the method falls through to return the partial list,
				// not null.
				Log.e(TAG, "GetFileLocks()", exception);
			}
			finally
			{
				// Always end the RestartManager session
				RmEndSession(handle);
			}
			return lockingProcesses;
		}

		/// <summary>
		/// A failed lookup (null) and an empty result both log the same "no processes" line, so the
		/// log does not tell them apart.
		/// </summary>
		public static void LogFileLocks(string filePath)
		{
			Log.d(TAG, "LogFileLocks(" + filePath + ")");
			var processes = GetFileLocks(filePath);
			if (processes == null || processes.Count == 0)
			{
				Log.d(TAG, "No processes locking the file");
				return;
			}
			foreach (var process in processes)
			{
				Log.d(TAG, "File locked by process: " + process.ProcessName + " (ID=" + process.Id + ")");
			}
		}
	}
}
