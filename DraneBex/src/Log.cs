using System;
using System.IO;
using System.Text;
using System.Threading;

namespace DraneBex
{
    /// <summary>
    /// The add-in's own debug log, kept apart from the program's (QuaviRex.Log): written to
    /// App.LogFile in App.AppDataPath while Enabled. Logging never throws into the caller.
    /// </summary>
    public class Log
    {
        private const string TAG = "Log";
        private static readonly object m_lock = new object();
        private static int Line = 1;

        public static bool Enabled { get; set; } = false;

        public static string LogPath
        {
            get { return Path.Combine(App.AppDataPath, App.LogFile); }
        }

        public static void d(string sTag, string sLine)
        {
            WriteToLog(sTag, sLine);
        }

        public static void d(string sTag, string sLine, Exception ex)
        {
            WriteToLog(sTag, sLine + ", " + ex);
        }

        public static void e(string sTag, string sLine)
        {
            WriteToLog(sTag, sLine);
        }

        public static void e(string sTag, string sLine, Exception ex)
        {
            WriteToLog(sTag, sLine + ", " + ex);
        }

        /// <summary>
        /// Logs an exception under the name of the method that threw it.
        /// </summary>
        public static void ex(Exception ex)
        {
            WriteToLog(ex.TargetSite != null ? ex.TargetSite.DeclaringType?.Name + "." + ex.TargetSite.Name : TAG, ex.ToString());
        }

        /// <summary>
        /// Starts a new log: the header with the add-in's version and the time.
        /// </summary>
        public static void Initialize()
        {
            WriteToLog(TAG, "Log started, " + typeof(Log).Assembly.GetName().Name + " " + typeof(Log).Assembly.GetName().Version);
        }

        /// <summary>
        /// Deletes the log file; a missing file or a failure leaves things as they are.
        /// </summary>
        public static void Clear()
        {
            lock (m_lock)
            {
                try
                {
                    if (File.Exists(LogPath))
                        File.Delete(LogPath);
                    Line = 1;
                }
                catch (Exception)
                {
                }
            }
        }

        private static void WriteToLog(string sTag, string sLine)
        {
            if (!Enabled)
                return;
            if (!Monitor.TryEnter(m_lock, 1000))
                return;
            try
            {
                string sLog = "<" + Line++ + "> (" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ") [" + sTag + "] " + sLine + "\r\n";
                File.AppendAllText(LogPath, sLog, Encoding.UTF8);
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
        }
    }
}
