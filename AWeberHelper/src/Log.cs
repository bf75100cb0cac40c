/*
 * Static, process-wide logger: every d and e overload passes to WriteToLog, which numbers each
 * line, stamps it with local time and the tag, and appends it to LogPath under a lock. Enabled,
 * LogPath, ShowMilliseconds and Line are shared statics, so LogPath must be set before Enabled is
 * turned on for lines to reach a file. WriteToFile is a separate, unlocked append to any file.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;

namespace AWeberHelper
{
	public class Log
	{
		private const String TAG = "Log";

		private const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm:ss";
		private const string DATETIME_FORMAT_CL_MILLISECONDS = "yyyy-MM-dd HH:mm:ss.fff";

		/// <summary>
		/// Next sequence number; it advances for every formatted line, even one that is never
		/// written.
		/// </summary>
		private static int _Line = 1;
		public static int Line
		{
			get { return _Line; }
			set { _Line = value; }
		}

		private static bool _Enabled = false;
		public static bool Enabled
		{
			get { return _Enabled; }
			set { _Enabled = value; }
		}

		public static bool ShowMilliseconds = false;
		static object m_lock = new object();

		private static String _LogPath = null;
		public static String LogPath
		{
			get { return _LogPath; }
			set { _LogPath = value; }
		}

		public static void d(String sTag, String sLine)
		{
			d(sTag, sLine, false);
		}

		public static void d(String sTag, String sLine, Boolean bAssert)
		{
			WriteToLog(sTag, sLine);
		}

		public static void d(String sTag, String sLine, Exception e)
		{
			WriteToLog(sTag, sLine + ", " + e.ToString());
		}
		
		public static void e(String sTag, String sLine, Exception e)
		{
			WriteToLog(sTag, sLine + ", " + e.ToString());
		}

		public static void e(String sTag, String sLine)
		{
			WriteToLog(sTag, sLine);
		}

		private static int LogLockFailureCount = 0;
		protected static void WriteToLog(String sTag, String sLine)
		{
			// With only a debugger attached, the line is formatted and numbered but not written,
			// because the file append below also requires Enabled.
			if (!Enabled && !Debugger.IsAttached)
				return;

			// After five timed-out lock waits, logging stops for the rest of the process; nothing
			// in this class resets the counter.
			if (LogLockFailureCount >= 5)
				return;

			string sFormattedLine = null;

			DateTime dt = DateTime.Now;
			const string sThreadId = "";

			if (!Monitor.TryEnter(m_lock, 1000))
			{
				Interlocked.Increment(ref LogLockFailureCount);
				return;
			}

			try
			{
				// Produces e.g. "<12> (yyyy-MM-dd HH:mm:ss) [Inet] GetBytes() no response" plus
				// CRLF; the empty thread id adds nothing.
				if (ShowMilliseconds)
					sFormattedLine = "<" + Line++ + "> (" + dt.ToString(DATETIME_FORMAT_CL_MILLISECONDS) + ") [" + sTag + "] " + sThreadId + sLine + "\r\n";
				else
					sFormattedLine = "<" + Line++ + "> (" + dt.ToString(DATETIME_FORMAT_CL) + ") [" + sTag + "] " + sThreadId + sLine + "\r\n";

				if (Enabled)
					File.AppendAllText(LogPath, sFormattedLine, Encoding.UTF8);

			}
			catch (Exception ex)
			{
				// Write errors, such as a null LogPath, are swallowed so logging never throws to
				// the caller.
				ex.ToString();
			}
			finally
			{
			    Monitor.Exit(m_lock);
            }

		}


		/// <summary>
		/// Not gated by Enabled and not locked. Blank file names or lines are skipped; the text is
		/// trimmed and given a timestamp.
		/// </summary>
		public static void WriteToFile(String sFile, String sLine)
		{
			if (string.IsNullOrWhiteSpace(sFile))
				return;

			if (string.IsNullOrWhiteSpace(sLine))
				return;

			DateTime dt = DateTime.Now;

			sLine = "(" + dt.ToString(DATETIME_FORMAT_CL) + ") " + sLine.Trim() + "\r\n";

			File.AppendAllText(sFile, sLine);
		}
		public static long Length
		{
			get
			{
				FileInfo info = new FileInfo(LogPath);
				return info.Length;
			}
		}

		public static bool Exists
		{
			get
			{
				FileInfo info = new FileInfo(LogPath);
				return info.Exists;
			}
		}

		/// <summary>
		/// Clears the path; while Enabled stays on, later writes fail and are swallowed until
		/// LogPath is set again.
		/// </summary>
		public static void InitializePath()
	    {
	        _LogPath = null;
	        
	    }

    }
}
