/*
 * Keeps a plain-text, append-only journal of application launch and exit and of record adds,
 * updates and deletes, and builds the readable text that names each record. The Add, Update and
 * Delete overloads and Launch/Exit each build a one-line message and hand it to WriteToLog, which
 * timestamps it, tags it with the current user, and appends it to the file at LogPath under a
 * process-wide lock. When a caller passes only a record ID, RecordToString reads a few columns of
 * that record through App.DB and formats them with a type-specific helper, falling back to an ID
 * placeholder when nothing readable comes back.
 */
using QuaviRex.Database;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QuaviRex.Helpers
{
    static class ChangeLog
    {
        public const string TAG = "ChangeLog";

        /// <summary>
        /// When false, WriteToLog still sends each message to the debug log but does not touch the
        /// journal file.
        /// </summary>
        public static bool Enabled { get { return _Enabled; } set { _Enabled = value; } }
        private static bool _Enabled = true;

        /// <summary>
        /// Resolved lazily on first read from App.AppDataPath and App.ChangeLogFile; assigning a
        /// path overrides it, and assigning null makes the next read rebuild the default path.
        /// </summary>
        public static string LogPath
        {
            get
            {
                if (_LogPath == null)
                    _LogPath = Path.Combine(App.AppDataPath, App.ChangeLogFile);
                return _LogPath;
            }
            set { _LogPath = value; }
        }

        /// <summary>
        /// Switches the line timestamp from seconds to milliseconds resolution; read on every
        /// WriteToLog call, so a change affects the next line written.
        /// </summary>
        public static bool ShowMilliseconds = false;

        /// <summary>
        /// Size in bytes (10,000,000) that the journal must exceed before WriteToLog rotates it;
        /// the check happens before the append, so a file can end slightly over this limit.
        /// </summary>
        private const long MAX_SIZE = 10000000; // 10 MB

        /// <summary>
        /// Launch and Exit write bare markers, so the journal shows where each session starts and
        /// ends.
        /// </summary>
        public static void Launch()
        {
            WriteToLog("LAUNCH");
        }
        public static void Exit()
        {
            WriteToLog("EXIT");
        }

        /// <summary>
        /// These overloads log caller-supplied text as is, with no database read, which suits
        /// records that are gone or whose text the caller already has.
        /// </summary>
        public static void Add(BaseTable.RecordType recordType, string sRecordInfo)
        {
            WriteToLog("Add " + recordType.ToString() + ": " + sRecordInfo);
        }
        public static void Update(BaseTable.RecordType recordType, string sRecordInfo)
        {
            WriteToLog("Update " + recordType.ToString() + ": " + sRecordInfo);
        }
        public static void Delete(BaseTable.RecordType recordType, string sRecordInfo)
        {
            WriteToLog("Delete " + recordType.ToString() + ": " + sRecordInfo);
        }

        /// <summary>
        /// These overloads look the record up by ID to describe it, so they should run while the
        /// record still exists; for a Delete after removal the lookup finds no row and the entry
        /// reads "&lt;RecordID: 42&gt;" for ID 42.
        /// </summary>
        public static void Add(BaseTable.RecordType recordType, long lID)
        {
            WriteToLog("Add " + recordType.ToString() + ": " + RecordToString(recordType, lID));
        }
        public static void Update(BaseTable.RecordType recordType, long lID)
        {
            WriteToLog("Update " + recordType.ToString() + ": " + RecordToString(recordType, lID));
        }
        public static void Delete(BaseTable.RecordType recordType, long lID)
        {
            WriteToLog("Delete " + recordType.ToString() + ": " + RecordToString(recordType, lID));
        }
        /// <summary>
        /// Prefers the caller's display text, which lets a delete be logged with a readable name
        /// after the row is gone; only null or whitespace text triggers the database lookup.
        /// </summary>
        public static void Delete(BaseTable.RecordType recordType, long lID, string sDisplayText)
        {
            if (string.IsNullOrWhiteSpace(sDisplayText))
                sDisplayText = RecordToString(recordType, lID);
            WriteToLog("Delete " + recordType.ToString() + ": " + sDisplayText);
        }

        /// <summary>
        /// Every path that writes the journal goes through here; the message goes to the debug log
        /// first, so it is visible even when the journal is disabled or the lock cannot be taken.
        /// </summary>
        public static void WriteToLog(string sData)
        {
            Log.d(TAG, "ChangeLog: " + sData);
            if (!Enabled) return;
            // Waits at most one second for another writer; if the lock is still held, this entry
            // is dropped from the file without any error being logged.
            if (Monitor.TryEnter(m_lock, 1000))
            {
                string sText = null;
                DateTime now = DateTime.Now;
                try
                {
                    // With a current user name of U the line reads timestamp, " [U]", ": " and the
                    // message; with no name the bracketed part is left out entirely.
                    string sUser = "";
                    if (!string.IsNullOrWhiteSpace(App.CurrentUserName))
                        sUser = " [" + App.CurrentUserName + "]";
                    // Local time is used, and each line ends in CRLF so the file reads line by
                    // line on Windows.
                    if (ShowMilliseconds)
                        sText = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + sUser + ": " + sData + "\r\n"; // our version, plus milliseconds
                    else
                        sText = now.ToString("yyyy-MM-dd HH:mm:ss") + sUser + ": " + sData + "\r\n"; // our version
                    if (Enabled)
                    {
                        // Once the journal passes MAX_SIZE it is moved aside to a single ".old"
                        // copy, replacing any earlier one, and a new journal is started.
                        FileInfo fi = new FileInfo(LogPath);
                        // The copy overwrites any existing .old file, and the delete lets the
                        // following append create a new, empty journal.
                        if (fi.Exists && fi.Length > MAX_SIZE)
                        {
                            File.Copy(LogPath, LogPath + ".old", true);
                            File.Delete(LogPath);
                        }
                        // Appends as UTF-8, creating the file when it does not exist.
                        File.AppendAllText(LogPath, sText, Encoding.UTF8);
                    }
                }
                catch (Exception ex)
                {
                    // Any file error, such as a locked or missing folder, is logged and swallowed,
                    // so callers never see an exception from journal writing.
                    Log.e(TAG, "WriteToLog()", ex);
                }
                finally
                {
                    // Releasing in finally guarantees the lock is freed even after an exception,
                    // otherwise every later call would wait its full second and then skip writing.
                    Monitor.Exit(m_lock);
                }
            }
        }

        /// <summary>
        /// Convert a record reference to a human readable string
        /// </summary>
        /// <param name="recordType"></param>
        /// <param name="lID"></param>
        /// <returns></returns>
        public static string RecordToString(BaseTable.RecordType recordType, long lID)
        {
            string sRecord = null;
            // Each known type maps to a helper that reads only the columns it needs by ID and
            // returns null when no row is found.
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    sRecord = ContactToString(lID);
                    break;
                case BaseTable.RecordType.Event:
                    sRecord = EventToString(lID);
                    break;
                case BaseTable.RecordType.Task:
                    sRecord = TaskToString(lID);
                    break;
                case BaseTable.RecordType.Memo:
                    sRecord = MemoToString(lID);
                    break;
                case BaseTable.RecordType.Expense:
                    sRecord = ExpenseToString(lID);
                    break;
                case BaseTable.RecordType.History:
                    sRecord = HistoryToString(lID);
                    break;
                case BaseTable.RecordType.Category:
                    sRecord = CategoryToString(lID);
                    break;
                case BaseTable.RecordType.Deal:
                    sRecord = DealToString(lID);
                    break;
                case BaseTable.RecordType.User:
                    sRecord = UserToString(lID);
                    break;
                case BaseTable.RecordType.Filter:
                    sRecord = FilterToString(lID);
                    break;
                // This text is never blank, so an unknown type is reported by name rather than
                // replaced by the ID placeholder below.
                default:
                    sRecord = "Unknown record type (" + recordType.ToString() + ")";
                    break;
            }
            // Covers a missing row or a row whose chosen fields are all empty; ID 42 gives
            // "<RecordID: 42>".
            if (string.IsNullOrWhiteSpace(sRecord))
                sRecord = "<RecordID: " + lID.ToString() + ">";
            return sRecord;
        }
        /// <summary>
        /// Convert a record to a human readable string
        /// </summary>
        /// <param name="recordType"></param>
        /// <param name="lID"></param>
        /// <returns></returns>
        public static string RecordToString(BaseTable.RecordType recordType, long lID, DataRow record)
        {
            // A null row falls back to the ID overload, which reads the record from the database;
            // a real row is formatted directly with no database read.
            if (record == null)
                return RecordToString(recordType, lID);
            string sRecord = null;
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    sRecord = ContactToString(record);
                    break;
                case BaseTable.RecordType.Event:
                    sRecord = EventToString(record);
                    break;
                case BaseTable.RecordType.Task:
                    sRecord = TaskToString(record);
                    break;
                case BaseTable.RecordType.Memo:
                    sRecord = MemoToString(record);
                    break;
                case BaseTable.RecordType.Expense:
                    sRecord = ExpenseToString(record);
                    break;
                case BaseTable.RecordType.History:
                    sRecord = HistoryToString(record);
                    break;
                case BaseTable.RecordType.Category:
                    sRecord = CategoryToString(record);
                    break;
                case BaseTable.RecordType.Deal:
                    sRecord = DealToString(record);
                    break;
                case BaseTable.RecordType.User:
                    sRecord = UserToString(record);
                    break;
                case BaseTable.RecordType.Filter:
                    sRecord = FilterToString(record);
                    break;
                default:
                    sRecord = "Unknown record type (" + recordType.ToString() + ")";
                    break;
            }
            if (string.IsNullOrWhiteSpace(sRecord))
                sRecord = "<RecordID: " + lID.ToString() + ">";
            return sRecord;
        }


        /// <summary>
        /// Each ID-based helper asks its table for a fixed column list that matches what its row
        /// formatter reads, then formats the first row; the DataTable is disposed once the string
        /// is built.
        /// </summary>
        private static string ContactToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Contacts.GetRecord(lID, "fullName", "companyName", "firstName", "lastName", "displayText", "clxdeleted"))
            {
                // A null table or zero rows leaves the result null, which RecordToString turns
                // into the ID placeholder.
                if (result != null && result.Rows.Count > 0)
                    sRecord = ContactToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string EventToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Events.GetRecord(lID, "subject", "startTimestampUTC", "allDay", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = EventToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string TaskToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Tasks.GetRecord(lID, "subject", "startTimestamp", "startDate2", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = TaskToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string MemoToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Memos.GetRecord(lID, "subject", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = MemoToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string ExpenseToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Expenses.GetRecord(lID, "vendor", "datetime", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = ExpenseToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string HistoryToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Histories.GetRecord(lID, "subject", "timeStamp", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = HistoryToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string CategoryToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Categories.GetRecord(lID, "clxcategory", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = CategoryToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string DealToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Deals.GetRecord(lID, "subject", "estCloseDate", "actualCloseDate", "openDate", "clxdeleted"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = DealToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string UserToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Users.GetRecord(lID, "name"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = UserToString(result.Rows[0]);
            }
            return sRecord;
        }
        private static string FilterToString(long lID)
        {
            string sRecord = null;
            using (DataTable result = App.DB.Filters.GetRecord(lID, "name"))
            {
                if (result != null && result.Rows.Count > 0)
                    sRecord = FilterToString(result.Rows[0]);
            }
            return sRecord;
        }

        /// <summary>
        /// Builds a name from the first non-blank of fullName, displayText, or firstName plus
        /// lastName; if all are blank the company name is used instead, and if that is blank too
        /// the result is empty.
        /// </summary>
        private static string ContactToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "ContactToString() failed, invalid record");
                return null;
            }
            string sName = "";
            string sCompany = "";
            // sName starts empty, so this first test always passes when the column exists; each
            // later test runs only while no name has been found.
            if (string.IsNullOrWhiteSpace(sName) && record.Table.Columns.Contains("fullName")) sName = record["fullName"] as string;
            if (string.IsNullOrWhiteSpace(sName) && record.Table.Columns.Contains("displayText")) sName = record["displayText"] as string;
            if (string.IsNullOrWhiteSpace(sName) && record.Table.Columns.Contains("firstName"))
            {
                sName = record["firstName"] as string;
                if (sName == null) sName = "";
                // Null-conditional ToString keeps a missing last name from throwing; with
                // firstName null and lastName "Lee" the name is " Lee", which the trim below turns
                // into "Lee".
                if (record.Table.Columns.Contains("lastName")) sName += " " + (record["lastName"]?.ToString());
            }
            // The company is read only when no name was found, so a name and a company are not
            // combined in practice.
            if (string.IsNullOrWhiteSpace(sName) && record.Table.Columns.Contains("companyName")) sCompany = record["companyName"] as string;
            sName = sName != null ? sName.Trim() : "";
            sCompany = sCompany != null ? sCompany.Trim() : "";
            string sInfo = sName;
            if (string.IsNullOrWhiteSpace(sInfo))
                sInfo = sCompany;
            else if (!string.IsNullOrWhiteSpace(sCompany))
                sInfo = sInfo + " (" + sCompany + ")";
            return sInfo;
        }
        /// <summary>
        /// Produces the event date and subject separated by a space, or whichever of the two is
        /// present, or an empty string.
        /// </summary>
        private static string EventToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "EventToString() failed, invalid record");
                return null;
            }
            string sSubject = null;
            string sDate = null;
            DateTime dt = DateTime.MinValue;
            bool bAllDay = false;
            if (record.Table.Columns.Contains("subject")) sSubject = record["subject"] as string;
            // The stored start is treated as UTC and converted by BaseTable.ToDateTime; without
            // the allDay column below it is printed unconverted, with the time.
            if (record.Table.Columns.Contains("startTimestampUTC")) dt = BaseTable.ToDateTime((long)record["startTimestampUTC"]);
            if (record.Table.Columns.Contains("allDay"))
            {
                // A timed event with a real start is shown in local time with hours, minutes and
                // seconds; any other allDay value, or an unset start, marks the event as all-day
                // and prints only the date.
                if ((long)record["allDay"] == 0 && dt != DateTime.MinValue)
                    dt = dt.ToLocalTime(); // not an all day event, so we want to display local time
                else
                    bAllDay = true;
            }
            if (BaseTable.IsDateSet(dt))
            {
                if (!bAllDay)
                    sDate = dt.ToString("yyyy-MM-dd HH:mm:ss");
                else
                    sDate = dt.ToString("yyyy-MM-dd");
            }
            sSubject = sSubject != null ? sSubject.Trim() : "";
            sDate = sDate != null ? sDate.Trim() : "";
            // Date first, then subject: a set date and subject "Review" give the date, a space and
            // "Review"; no date gives just "Review"; neither gives an empty string.
            string sInfo = sDate;
            if (!string.IsNullOrWhiteSpace(sDate) && !string.IsNullOrWhiteSpace(sSubject))
                sInfo = sInfo + " " + sSubject;
            else if (!string.IsNullOrWhiteSpace(sSubject))
                sInfo = sSubject;
            return sInfo;
        }
        /// <summary>
        /// Same date-plus-subject format as events, with the date only and no local-time
        /// conversion.
        /// </summary>
        private static string TaskToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "TaskToString() failed, invalid record");
                return null;
            }
            string sSubject = null;
            string sDate = null;
            DateTime dt = DateTime.MinValue;
            if (record.Table.Columns.Contains("subject")) sSubject = record["subject"] as string;
            if (record.Table.Columns.Contains("startTimestamp")) dt = BaseTable.ToDateTime((long)record["startTimestamp"]);
            // startDate2 is consulted only when startTimestamp is absent or converts to
            // DateTime.MinValue.
            if (dt == DateTime.MinValue && record.Table.Columns.Contains("startDate2")) dt = BaseTable.ToDateTime((long)record["startDate2"]);
            if (BaseTable.IsDateSet(dt))
                sDate = dt.ToString("yyyy-MM-dd");
            sSubject = sSubject != null ? sSubject.Trim() : "";
            sDate = sDate != null ? sDate.Trim() : "";
            string sInfo = sDate;
            if (!string.IsNullOrWhiteSpace(sDate) && !string.IsNullOrWhiteSpace(sSubject))
                sInfo = sInfo + " " + sSubject;
            else if (!string.IsNullOrWhiteSpace(sSubject))
                sInfo = sSubject;
            return sInfo;
        }
        /// <summary>
        /// Returns the trimmed subject, or an empty string when the column is absent or the value
        /// is not a string.
        /// </summary>
        private static string MemoToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "MemoToString() failed, invalid record");
                return null;
            }
            string sSubject = null;
            if (record.Table.Columns.Contains("subject")) sSubject = record["subject"] as string;
            sSubject = sSubject != null ? sSubject.Trim() : "";
            return sSubject;
        }
        /// <summary>
        /// Same date-plus-text format as tasks, using the vendor name in place of a subject.
        /// </summary>
        private static string ExpenseToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "ExpenseToString() failed, invalid record");
                return null;
            }
            string sVendor = null;
            string sDate = null;
            DateTime dt = DateTime.MinValue;
            if (record.Table.Columns.Contains("vendor")) sVendor = record["vendor"] as string;
            if (record.Table.Columns.Contains("datetime")) dt = BaseTable.ToDateTime((long)record["datetime"]);
            if (BaseTable.IsDateSet(dt))
                sDate = dt.ToString("yyyy-MM-dd");
            sVendor = sVendor != null ? sVendor.Trim() : "";
            sDate = sDate != null ? sDate.Trim() : "";
            string sInfo = sDate;
            if (!string.IsNullOrWhiteSpace(sDate) && !string.IsNullOrWhiteSpace(sVendor))
                sInfo = sInfo + " " + sVendor;
            else if (!string.IsNullOrWhiteSpace(sVendor))
                sInfo = sVendor;
            return sInfo;
        }
        /// <summary>
        /// Same date-plus-subject format as tasks, dated by the record's timeStamp column.
        /// </summary>
        private static string HistoryToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "HistoryToString() failed, invalid record");
                return null;
            }
            string sSubject = null;
            string sDate = null;
            DateTime dt = DateTime.MinValue;
            if (record.Table.Columns.Contains("subject")) sSubject = record["subject"] as string;
            if (record.Table.Columns.Contains("timeStamp")) dt = BaseTable.ToDateTime((long)record["timeStamp"]);
            if (BaseTable.IsDateSet(dt))
                sDate = dt.ToString("yyyy-MM-dd");
            sSubject = sSubject != null ? sSubject.Trim() : "";
            sDate = sDate != null ? sDate.Trim() : "";
            string sInfo = sDate;
            if (!string.IsNullOrWhiteSpace(sDate) && !string.IsNullOrWhiteSpace(sSubject))
                sInfo = sInfo + " " + sSubject;
            else if (!string.IsNullOrWhiteSpace(sSubject))
                sInfo = sSubject;
            return sInfo;
        }
        /// <summary>
        /// Returns the trimmed clxcategory value, or an empty string.
        /// </summary>
        private static string CategoryToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "CategoryToString() failed, invalid record");
                return null;
            }
            string sCategory = null;
            if (record.Table.Columns.Contains("clxcategory")) sCategory = record["clxcategory"] as string;
            sCategory = sCategory != null ? sCategory.Trim() : "";
            return sCategory;
        }
        /// <summary>
        /// Same date-plus-subject format as tasks, dated by the first date set among several
        /// columns.
        /// </summary>
        private static string DealToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "DealToString() failed, invalid record");
                return null;
            }
            string sSubject = null;
            string sDate = null;
            DateTime dt = DateTime.MinValue;
            if (record.Table.Columns.Contains("subject")) sSubject = record["subject"] as string;
            // The actual close date wins; the estimated close date and then the open date are used
            // only while the earlier value converts to DateTime.MinValue.
            if (record.Table.Columns.Contains("actualCloseDate")) dt = BaseTable.ToDateTime((long)record["actualCloseDate"]);
            if (dt == DateTime.MinValue && record.Table.Columns.Contains("estCloseDate")) dt = BaseTable.ToDateTime((long)record["estCloseDate"]);
            if (dt == DateTime.MinValue && record.Table.Columns.Contains("openDate")) dt = BaseTable.ToDateTime((long)record["openDate"]);
            if (BaseTable.IsDateSet(dt))
                sDate = dt.ToString("yyyy-MM-dd");
            sSubject = sSubject != null ? sSubject.Trim() : "";
            sDate = sDate != null ? sDate.Trim() : "";
            string sInfo = sDate;
            if (!string.IsNullOrWhiteSpace(sDate) && !string.IsNullOrWhiteSpace(sSubject))
                sInfo = sInfo + " " + sSubject;
            else if (!string.IsNullOrWhiteSpace(sSubject))
                sInfo = sSubject;
            return sInfo;
        }
        /// <summary>
        /// Users and filters are both described by their trimmed name column alone.
        /// </summary>
        private static string UserToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "UserToString() failed, invalid record");
                return null;
            }
            string sName = null;
            if (record.Table.Columns.Contains("name")) sName = record["name"] as string;
            sName = sName != null ? sName.Trim() : "";
            return sName;
        }
        private static string FilterToString(DataRow record)
        {
            if (record == null)
            {
                Log.e(TAG, "FilterToString() failed, invalid record");
                return null;
            }
            string sName = null;
            if (record.Table.Columns.Contains("name")) sName = record["name"] as string;
            sName = sName != null ? sName.Trim() : "";
            return sName;
        }


        /// <summary>
        /// Serializes the size check, rotation and append in WriteToLog, so concurrent writers in
        /// this process neither interleave lines nor rotate the file mid-append.
        /// </summary>
        private static object m_lock = new object();

        private static string _LogPath = null;
    }
}
