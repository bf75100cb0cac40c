using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace QuoteWerksHelper
{

    public class Log
    {
        private const string TAG = "Log";

        #region Constants

        /// <summary>
        /// Initialize clears the file when it grows past this many bytes.
        /// </summary>
        private const long MAX_SIZE = 10000000; // Max 10 megabytes for log file

        public const string DATETIME_FORMAT_CL = "yyyy-MM-dd HH:mm:ss";
        public const string DATETIME_FORMAT_CL_MILLISECONDS = "yyyy-MM-dd HH:mm:ss.fff";
        public const string DATE_FORMAT_CL = "yyyy-MM-dd";

        #endregion

        #region Properties

        public static string LogPath { get; set; }

        #endregion

        #region public methods

        #region Logging

        public static void Debug(string sTag, string sLine)
        {
            Debug(sTag, sLine, false);
        }

        /// <summary>
        /// bAssert has no effect on the output.
        /// </summary>
        public static void Debug(string sTag, string sLine, bool bAssert)
        {
            WriteToLog(sTag, sLine);
        }

        public static void Debug(string sTag, string sLine, Exception e)
        {
            WriteToLog(sTag, sLine + ", " + e.ToString());
        }

        public static void Error(string sTag, string sLine, Exception e)
        {
            WriteToLog(sTag, sLine + ", " + e.ToString());
        }

        public static void Error(string sTag, string sLine)
        {
            WriteToLog(sTag, sLine);
        }

        #endregion

        #region Logging for external use

        /// <summary>
        /// Appends a timestamped line to any file; blank paths or lines are ignored, and I/O errors
        /// reach the caller because this does not take the log lock.
        /// </summary>
        public static void WriteToFile(string sFile, string sLine)
        {
            if (string.IsNullOrWhiteSpace(sFile))
                return;
            if (string.IsNullOrWhiteSpace(sLine))
                return;

            DateTime dt = DateTime.Now;
            // The input is trimmed and ends with CRLF, so each call adds exactly one line.
            sLine = "(" + dt.ToString(DATETIME_FORMAT_CL) + ") " + sLine.Trim() + "\r\n";

            System.IO.File.AppendAllText(sFile, sLine);
        }

        public static void Clear(bool bRenameLog = true)
        {
            lock (m_lock)
            {
                ClearNoLock(bRenameLog);
            }
        }

        #endregion

        #endregion

        #region protected methods

        private static void ClearNoLock(bool bRenameLog = true)
        {
        }

        private static void WriteLogHeader()
        {
        }

        #endregion

        #region protected members

        protected static int Line = 1;
        public static bool Enabled = false;
        public static bool ShowMilliseconds = false;

        private static Object m_lock = new Object();

        #endregion

        #region WriteToLog

        protected static void WriteToLog(string sTag, string sLine)
        {
            // Lines are built while a debugger is attached even when disabled, but only written to
            // disk when Enabled is true.
            if (!Enabled && !Debugger.IsAttached)
                return;

            string sLogLine = null;
            DateTime dtApplicationTime = DateTime.Now;
            string sTime = "";

            // Waits at most one second for the lock; when that fails the line is dropped and Line
            // is not advanced.
            if (Monitor.TryEnter(m_lock, 1000))
            {
                try
                {
                    if (ShowMilliseconds)
                    {
                        // Line is incremented only while the lock is held, so numbers are unique
                        // within the process.
                        sLogLine = "<" + (Line++) + "> (" + dtApplicationTime.ToString(DATETIME_FORMAT_CL_MILLISECONDS) + ") [" + sTag + "] " + sTime + sLine + "\r\n";
                    }
                    else
                    {
                        sLogLine = "<" + (Line++) + "> (" + dtApplicationTime.ToString(DATETIME_FORMAT_CL) + ") [" + sTag + "] " + sTime + sLine + "\r\n";
                    }

                    if (Enabled)
                    {
                        if (!File.Exists(LogPath))
                            WriteLogHeader();

                        File.AppendAllText(LogPath, sLogLine, System.Text.Encoding.UTF8);
                    }
                }
                catch (Exception ex)
                {
                    // Write failures are swallowed so that logging never throws into the caller.
                    ex.ToString();
                }
                finally
                {
                    Monitor.Exit(m_lock);
                }
            }
        }

        #endregion

        #region Info


        public static long Length
        {
            get
            {
                // Throws when LogPath is null or invalid; unlike WriteToLog there is no catch
                // here.
                var fi = new FileInfo(LogPath);
                return fi.Length;
            }
        }


        public static bool Exists
        {
            get
            {
                var fi = new FileInfo(LogPath);
                return fi.Exists;
            }
        }

        #endregion

        #region Startup methods

        /// <summary>
        /// Does nothing unless Enabled is set first, so set LogPath and Enabled before calling it.
        /// </summary>
        public static void Initialize()
        {
            if (!Enabled)
                return;

            try
            {
                lock (m_lock)
                {
                    // Exists is checked first, so Length is only read when the file exists.
                    if (!Exists || Length == 0)
                    {
                        WriteLogHeader();
                    }
                    else if (Length > MAX_SIZE)
                    {
                        ClearNoLock();
                        WriteLogHeader();
                    }
                    else
                    {
                        // Since we're locked, we can abuse the method
                        // and remove the log header from the file


                        // We need to do a good amount of extra processing, in case the 
                        // characters have changed. A new language or encoding method
                        // could produce non-standard encodings that we either don't recognizec
                        // or that we can't write.

                        // Read the file unicode and ascii
                        Byte[] bytes = File.ReadAllBytes(LogPath);
                        int iOffset = 0;
                        string sData = null;

                        if (bytes != null && bytes.Length > 0)
                        {
                            // Convert bytes into a unicode string
                            // In the array there can be these characters:
                            // ZeroWidthNoBreakSpace (U+FEFF) or the byte-order-mark (UTF-8 encoded as hex EF BB BF)
                            // http://en.wikipedia.org/wiki/Byte_order_mark
                            // http://en.wikipedia.org/wiki/UTF-16/UCS-2

                            // If the first three bytes equal 239, 187, 191 then the string should be UTF8.
                            // Otherwise, we assume the string is ASCII. Unicode is a multi-byte character set
                            // that is compatible with ASCII when only using the lower 127 characters of the ASCII
                            // set. By assuming an ASCII extended character set, we'll simply transform any bad
                            // characters (like the byte order mark above) into characters we can't display,
                            // instead of just blindly running into exceptions when the string pulled from
                            // the file is not a conversion-compatible string format.

                            if (bytes.Length > 3 && bytes[0] == 239 && bytes[1] == 187 && bytes[2] == 191)
                            {
                                iOffset = 3;
                                sData = System.Text.Encoding.UTF8.GetString(bytes, iOffset, bytes.Length - iOffset);
                            }
                            else
                            {
                                // We couldn't convert this from UTF8, so we will assume this is an ASCII
                                // string

                                sData = System.Text.Encoding.ASCII.GetString(bytes, iOffset, bytes.Length - iOffset);
                            }

                            // A file that starts with the header block has it removed: the first
                            // line, then the next dashed line and its line end, are skipped.
                            if (sData.StartsWith("---------"))
                            {
                                // Find the next record
                                iOffset = sData.IndexOf("\n");
                                iOffset = sData.IndexOf("---------", iOffset + 1);
                                // When a marker is missing IndexOf gives -1, and the next search
                                // begins again at the start of the text.
                                iOffset = sData.IndexOf("\n", iOffset + 1);

                                // remove the log header
                                sData = sData.Substring(iOffset + 1);

                                // Write the file without the header
                                ClearNoLock(false);
                                WriteLogHeader();
                                // The body is rewritten as UTF-8 without its header after the
                                // header is written again.
                                File.AppendAllText(LogPath, sData, System.Text.Encoding.UTF8);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region RenameLog

        private static void RenameLog()
        {
            if (File.Exists(LogPath))
            {
                // Renames only the first ".txt" match, e.g. "app.txt" to "app-1.txt"; a path with
                // no ".txt" gives the same name.
                var newName = LogPath.Replace(".txt", "-1.txt");
                if (File.Exists(newName))
                {
                    File.Delete(newName);
                }
                File.Move(LogPath, newName);
            }
        }

        #endregion
    }
}
