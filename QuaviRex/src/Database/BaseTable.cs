/*
 * Abstract base for one SQLite table: subclasses name the table, its columns, its create statement
 * and its id, modified, create-date and deleted columns, and the selects, inserts, updates and
 * deletes here are assembled from those names. Reads go through GetRecords, which builds the
 * select, runs it under a monitor, turns the result into a DataTable (reusing cached column
 * layouts) and drops mark-deleted rows in the usual cases. Writes build a parameterized command
 * under the same monitor, release it, execute it with busy retries, then raise TableChanged and,
 * for single deletes, RecordDeleted. Encrypted databases use Microsoft.Data.Sqlite with numbered
 * ?1 parameters, others System.Data.SQLite with positional ?.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Microsoft.Data.Sqlite;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using QuaviRex.Extensions;
using QuaviRex.Controls;
using System.Data;
using QuaviRex.Prefs;

namespace QuaviRex.Database
{
    public abstract class BaseTable : IDisposable
    {
        /// <summary>
        /// Each table reports one of these through GetRecordType, and DeleteRecord and
        /// MarkRecordDeleted put it into RecordDeletedArgs so listeners can tell what kind of
        /// record went away. The underlying type is long and every member carries an explicit
        /// value, so adding a member does not shift the numbers of the others.
        /// </summary>
        public enum RecordType : long
        {
            Unknown = 0,
            Contact = 1,
            Event = 2,
            Task = 3,
            Memo = 4,
            Expense = 6, //expensereport
            History = 7,
            Category = 8,
            Deal = 9,
            
            User = 100,
            Filter = 101,

            ChatMessages = 102,
            ChatConversations = 103,

            Template = 104,

            Birthday = 10000,
            Anniversary = 10001,
            Holiday = 10002,
            InternalEvent = 10003,

            Today = 20000,
            
            ContactNote = 21000,

            GridSettingsContacts = 22000,

            // Kinds of calendar entries the lists and views tell apart.
            EventInstance = 201,
            EventRecurrence = 202,
            EventException = 203,
            EventOriginalInstance = 204,
            EventInvited = 205,
            EventChanged = 206,
            EventCanceled = 207,
            EventRemoteStored = 208,
            EventDeviceCalendar = 209,
            EventHoliday = 210,

            // Items of the mail program and its folders.
            Note = 300,
            Mail = 301,
            Journal = 302,
            Folder = 303,
        }

        // Column names shared by the record tables (history names its key "_id").
        public const string AUTOID_FIELD = "autoid";
        public const string AUTOID_FIELD_SHORT = "_id";
        public const string CATEGORY_FIELD = "clxcategory";
        public const string MULTI_CATEGORY_FIELD = "multiCategory";
        public const string MODIFIED_HH_FIELD = "modifiedHH";

        /// <summary>Positions of the id and the name in rows of the small lookup tables (currencies, types, methods).</summary>
        public enum CommonFieldID
        {
            RecordID = 0,
            FieldName = 1,
        }

        public static class Contact
        {
            /// <summary>Shown for "none" in pickers of linked values.</summary>
            public const string CATEGORY_NoneSymbol = "-";
        }
        
        /// <summary>
        /// Replaced in the constructor by GetTag(), so log lines written after construction carry
        /// the subclass tag; the literal here is only the value before that assignment.
        /// </summary>
        private String TAG = "BaseTable";
        private const bool LogQueries = true;
        /// <summary>
        /// Default for the bExplain parameter of BuildSelectCommand; when true the command text
        /// starts with EXPLAIN QUERY PLAN, so the command returns SQLite's plan rows instead of
        /// data and GetRecords would hand those rows back as its result.
        /// </summary>
        private const bool ExplainQueries = false;

        public static String FieldCategoryJoinedStatic = "categories_clxcategory";
        public String FieldCategoryJoined = FieldCategoryJoinedStatic;
        public String FieldContactsJoined = "contacts_displayText";

        /// <summary>
        /// Zero milliseconds after the Unix epoch, so DateNotSet below is the epoch instant itself,
        /// which IsDateSet treats as the marker for a missing date.
        /// </summary>
        public static long DateNotSetLong = 0;
        /// <summary>
        /// Computed once when the type is initialized, from the value DateNotSetLong has at that
        /// moment; assigning DateNotSetLong later does not move DateNotSet.
        /// </summary>
        public static DateTime DateNotSet = ToDateTime(DateNotSetLong);

        /// <summary>
        /// Tri-state caches for the two size properties: 0 means not measured yet, 1 means the
        /// table passed the threshold and -1 means it did not. Both are filled together by
        /// InitializeIsTableLarge on the first read of either property and are never recomputed, so
        /// rows added or removed later do not change the answer.
        /// </summary>
        private int _IsTableLarge = 0;
        private int _IsTableVeryLarge = 0;
        /// <summary>
        /// The connection given to the constructor. DBConnection returns it unless the Database
        /// hands out a connection per request, but every Build*Command method checks this field for
        /// null in either mode, and Dispose clears it, after which those methods return null.
        /// </summary>
        private DbConnection _DBConnection = null;
        /// <summary>
        /// Shared monitor for GetRecords and the Build*Command methods when the Database is not in
        /// one-connection-per-request mode. It is not assigned in this class, so the owner must set
        /// it before the first query: Monitor.TryEnter rejects a null object, and in the
        /// Build*Command methods that exception reaches the caller.
        /// </summary>
        public object TransactionLock;
        private bool _IsEncrypted = false;
        /// <summary>
        /// Milliseconds to wait for the monitor; after 10 seconds GetRecords returns null and the
        /// Build*Command methods return null, which the write methods turn into 0 rows affected or
        /// false.
        /// </summary>
        const int LockTimeout = 10 * 1000;

        private Dictionary<String, DataColumn> DictionaryColumnNameToColumn = new Dictionary<String, DataColumn>();
        /// <summary>
        /// Schema cache for ToDataTable, keyed by the comma-joined column names of a result
        /// (RecordsToFieldList) and holding an empty Clone of a table already loaded with that
        /// layout, so repeated queries skip building columns. An entry is removed whenever its
        /// column types stop matching a reader or filling through it fails.
        /// </summary>
        private Dictionary<String, DataTable> DictionaryFieldsToClone = new Dictionary<String, DataTable>();

        /// <summary>
        /// Lets a running select be abandoned: CancelQuery sets Canceling before calling
        /// DbCommand.Cancel, so even if Cancel throws and is only logged, GetRecords and
        /// ToDataTable still see the flag at their next check and hand back null instead of a
        /// partial table.
        /// </summary>
        protected class CancelQueryRequestInfo
        {
            private const String TAG = "CancelQueryRequestInfo";

            private DbCommand Command;
            public Boolean Canceling { get;  private set; }
            
            public CancelQueryRequestInfo(DbCommand command)
            {
                Command = command;
            }
            
            public void CancelQuery()
            {
                try
                {
                    Canceling = true;
                    Command.Cancel();
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "CancelQuery()", ex);
                }
            }
        }

        /// <summary>
        /// Set by GetRecords to the query it is running and cleared when that query ends, but only
        /// if no later query has replaced it in the meantime; the comparison at the end of
        /// GetRecords keeps a finishing query from clearing a newer one.
        /// </summary>
        private CancelQueryRequestInfo LastCommand = null;

        /// <summary>
        /// RecordDeleted fires only from the single-record paths, DeleteRecord with a real delete
        /// and MarkRecordDeleted, and only when a row was affected; the bulk DeleteRecords and
        /// MarkRecordsDeleted raise just TableChanged. TableChanged follows each successful insert,
        /// update or delete, so a mark-delete, single or bulk, which goes through an update that
        /// raises it and then raises it again itself, reaches handlers twice.
        /// </summary>
        public delegate void RecordDeletedHandler(Object source, RecordDeletedArgs e);
        public event RecordDeletedHandler RecordDeleted;
        public event EventHandler TableChanged;
        /// <summary>
        /// Carries the id of the removed or flagged record and the table's record type, taken from
        /// GetRecordType when the event is raised.
        /// </summary>
        public class RecordDeletedArgs
        {
            public long ID;
            public RecordType RecordType;
            
            public RecordDeletedArgs(long lID, RecordType recordType)
            {
                ID = lID;
                RecordType = recordType;
            }
        }

        /// <summary>
        /// The Database this table belongs to; the constructor reads db.IsEncrypted, so it cannot
        /// be null, and the transaction helpers and the connection-per-request setting are all
        /// taken from it.
        /// </summary>
        protected Database DB = null;

        #region Abstract methods required by BaseTable
        /// <summary>
        /// Subclasses describe their table through these. The create statement feeds CreateTable
        /// and the column parsing in VerifyFields; GetFields is the default column list and the set
        /// of names AddTableNameToQueryFields qualifies in joins; the modified, deleted and
        /// create-date names may be null or blank, which turns off automatic time stamps,
        /// mark-delete and deleted-row filtering for that table.
        /// </summary>
        public abstract string GetCreateTable();
        public abstract string GetTableName();
        public abstract string GetTag();
        public abstract string[] GetFields();
        public abstract string GetIDField();
        public abstract RecordType GetRecordType();
        public abstract string GetModifiedField();
        public abstract string GetDeletedField();
        public abstract string GetCreateDateField();
        #endregion

        Dictionary<String, Type> FieldNameToType = null;
        
        /// <summary>
        /// Counts every row, deleted ones included, and sets both size flags from thresholds of
        /// 10,000 and 50,000 rows. Both flags are set to 1 before counting, so a read of either
        /// property during the count returns true instead of starting another count. A failed count
        /// gives -1, which marks the table as neither large nor very large; 20,000 rows gives large
        /// but not very large.
        /// </summary>
        void InitializeIsTableLarge()
        {
            _IsTableLarge = 1;
            _IsTableVeryLarge = 1;
            
            var count = GetRecordCount(null, null, true);
            if (count > 10000) { _IsTableLarge = 1; } else { _IsTableLarge = -1; }
            if (count > 50000) { _IsTableVeryLarge = 1; } else { _IsTableVeryLarge = -1; }
            
            Log.d(TAG, "IsTableLarge: " + (_IsTableLarge == 1) + ", IsTableVeryLarge: " + (_IsTableVeryLarge == 1) + " (Count=" + count + ")");
        }

        /// <summary>
        /// Potentially expensive performance operation, used to decide on how to show lists of records.
        /// Once evaulated value is cached for future queries.
        /// </summary>
        public bool IsTableLarge
        {
            get
            {
                if (_IsTableLarge == 0) { InitializeIsTableLarge(); }
                return (_IsTableLarge == 1);
            }
        }

        /// <summary>
        /// Potentially expensive performance operation, used to decide on how to show lists of records.
        /// Once evaulated value is cached for future queries.
        /// </summary>
        public bool IsTableVeryLarge
        {
            get
            {
                if (_IsTableVeryLarge == 0) { InitializeIsTableLarge(); }
                return (_IsTableVeryLarge == 1);
            }
        }

        /// <summary>
        /// Set to true by both GetRecord overloads after their query; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool IsDecryptedForSingleRecord { get; set; }

        /// <summary>
        /// False when no Database is attached, which makes DBConnection fall back to the stored
        /// connection and the locking code use TransactionLock.
        /// </summary>
        protected bool IsOneConnectionPerRequest
        {
            get
            {
                if (DB == null) { return false; }
                return DB.IsOneConnectionPerRequest;
            }
        }

        /// <summary>
        /// Read on every command build, so in per-request mode each command gets whatever
        /// connection the Database currently hands out for the request rather than one fixed at
        /// construction.
        /// </summary>
        protected DbConnection DBConnection
        {
            get
            {
                if (IsOneConnectionPerRequest) 
                { 
                    return DB.DBConnectionForRequest; 
                }
                else
                {
                    return _DBConnection;
                }
            }
        }

        /// <summary>
        /// Attached to the Microsoft.Data.Sqlite commands and to the System.Data.SQLite insert,
        /// update and delete commands built here; the System.Data.SQLite select and the commands
        /// from CreateCommand are created without it. BeginTransaction and CommitTransaction go
        /// through DB, not through this property.
        /// </summary>
        public DbTransaction Transaction { get; set; }

        public bool IsEncrypted { get { return _IsEncrypted; } }

        /// <summary>
        /// Encrypted databases are reached through Microsoft.Data.Sqlite commands whose parameters
        /// are added under the names ?1, ?2 and so on, so the SQL text must carry matching numbers;
        /// ReplaceParameterWithNumber rewrites each bare ? for that case, while System.Data.SQLite
        /// binds bare ? by position.
        /// </summary>
        private bool UseNumberedParameters { get { return IsEncrypted; } }

        /// <summary>
        /// True from the constructor whenever GetDeletedField returns a non-blank name;
        /// DeleteRecord, DeleteRecords and DeleteAllRecords then set the deleted column instead of
        /// removing rows, and RemoveRecordsMarkedDeleted and RestoreDeletedRecords do nothing while
        /// it is false.
        /// </summary>
        protected bool UseMarkDelete { get; set; }

        /// <summary>
        /// False unless a subclass overrides it; while false, GetRecord with id 0 returns an empty
        /// table shaped like the columns without touching the database.
        /// </summary>
        protected virtual bool IsIDZeroValid { get; }

        /// <summary>
        /// Treats the value as milliseconds after the Unix epoch and returns a UTC DateTime; 0
        /// gives the epoch itself (DateNotSet) and 86,400,000 gives midnight UTC one day later.
        /// Negative values fall before the epoch.
        /// </summary>
        public static DateTime ToDateTime(long lDate)
        {
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = date.AddMilliseconds(lDate);
            return date;
        }

        /// <summary>
        /// DateTime equality compares ticks only, so the first test also catches a local or
        /// unspecified value that shows epoch midnight. The third test catches a local value whose
        /// UTC equivalent is the epoch: at UTC+2, 02:00 local on the epoch day converts to 00:00
        /// UTC and counts as not set. DateTime.MinValue, the default of an unassigned DateTime, is
        /// also treated as not set.
        /// </summary>
        public static bool IsDateSet(DateTime dtValue)
        {
            if (dtValue == DateNotSet) { return false; }
            if (dtValue == DateTime.MinValue) { return false; }
            if (dtValue.ToUniversalTime() == DateNotSet) { return false; }
            return true;
        }

        /// <summary>
        /// Returns milliseconds since the Unix epoch. Local values are converted to UTC unless
        /// bConvertToUTC is false, in which case the local wall-clock time is counted as if it were
        /// UTC; Unspecified values are relabelled as UTC without shifting; UTC values are used as
        /// they are. The fraction below one millisecond is dropped by the cast. Example: 00:00:01.5
        /// UTC on the epoch day gives 1000 + 500 = 1500.
        /// </summary>
        public static long ToDateTime(DateTime date, bool bConvertToUTC = true)
        {
            DateTime ourEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if (date.Kind == DateTimeKind.Local && bConvertToUTC != false)
            {
                date = date.ToUniversalTime();
            }
            else if (date.Kind == DateTimeKind.Unspecified)
            {
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond, DateTimeKind.Utc);
            }
            
            return (long)((date - ourEpoch).TotalMilliseconds);
        }

        /// <summary>
        /// Converts date to noon UTC, so any epoch timezones will be the same date
        /// </summary>
        public static long VerifyUntimedDateInUTC(long lDate)
        {
            // Three cases decide the result: a UTC hour of 0 moves the value to 12:00 on the same
            // UTC day, a UTC hour of 12 is left as it is, minutes included, and otherwise a local
            // hour of 0 or 12 moves it to noon UTC on the local calendar day. Example: local
            // midnight at UTC-5 is 05:00 UTC, so the first test fails, the local hour 0 passes the
            // second, and the result is noon UTC of the local date.
            DateTime date = ToDateTime(lDate);
            // Only the hour is tested, so 00:45 UTC also becomes 12:00 UTC, while 12:45 UTC stays
            // unchanged because the inner test skips hour 12.
            if (date.Hour == 0 || date.Hour == 12)
            {
                //Midnight UTC is moved to noon UTC on the same date
                if (date.Hour != 12)
                {
                    date = new DateTime(date.Year, date.Month, date.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                }
            }
            else
            {
                // Local time follows the machine's zone, so the same stored value can take this
                // branch on one machine and the untouched odd-time branch on another.
                DateTime dateLocal = date.ToLocalTime();
                if (dateLocal.Hour == 0 || dateLocal.Hour == 12)
                {
                    //Local time was set to 12AM or 12PM, so just use the date value in that timezone
                    date = new DateTime(dateLocal.Year, dateLocal.Month, dateLocal.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                }
                else
                {
                    //This is an odd time. UTC day might be different from the intended local timezone.
                    //No attempt is made to fix it
                }
            }

            return ToDateTime(date, true);
        }

        /// <summary>
        /// Converts date to noon UTC, so any epoch timezones will be the same date
        /// </summary>
        public static DateTime VerifyUntimedDateInUTC(DateTime dtDate)
        {
            // ToUniversalTime treats an Unspecified value as local, so unlike the long overload an
            // unlabelled value is shifted by the machine's offset before the tests. The same three
            // cases then apply, and a value in the odd-time case comes back converted to UTC but
            // otherwise unchanged.
            dtDate = dtDate.ToUniversalTime();
            if (dtDate.Hour == 0 || dtDate.Hour == 12)
            {
                //Midnight UTC is moved to noon UTC on the same date
                if (dtDate.Hour != 12)
                {
                    dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                }
            }
            else
            {
                DateTime dateLocal = dtDate.ToLocalTime();
                if (dateLocal.Hour == 0 || dateLocal.Hour == 12)
                {
                    //Local time was set to 12AM or 12PM, so just use the date value in that timezone
                    dtDate = new DateTime(dateLocal.Year, dateLocal.Month, dateLocal.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                }
                else
                {
                    //This is an odd time. UTC day might be different from the intended local timezone.
                    //No attempt is made to fix it
                }
            }

            return dtDate;
        }
        
        /// <summary>
        /// Returns current datetime, but sets to noon in UTC. 
        /// Use when intent is to track a date.
        /// </summary>
        public static DateTime NowUtcNoon
        {
            get
            {
                // Takes the calendar day of the local clock and labels noon of that day as UTC, so
                // just after local midnight at UTC+10 this already gives the new day even though
                // UTC is still on the previous one.
                DateTime now = DateTime.Now;
                return new DateTime(now.Year, now.Month, now.Day, 12, 0, 0, 0, DateTimeKind.Utc);
            }
        }

        #region Constructors
        /// <summary>
        /// GetTag and GetDeletedField are virtual calls made here, before the subclass constructor
        /// body runs, so their overrides must not depend on fields the subclass assigns in its own
        /// constructor. The encryption choice is read once here and fixes which SQLite provider
        /// every later command uses.
        /// </summary>
        public BaseTable(DbConnection dbConnection, Database db)
        {
            TAG = GetTag();
            _DBConnection = dbConnection;
            DB = db;
            _IsEncrypted = db.IsEncrypted;
            UseMarkDelete = !String.IsNullOrWhiteSpace(GetDeletedField());
        }
        #endregion

        #region DB Queries
        /// <summary>
        /// These overloads only fill in defaults: no join, and a limit and offset of 0, which
        /// BuildSelectCommand reads as no limit clause.
        /// </summary>
        public DataTable GetRecords(String[] sFields, String sSelection, String[] sSelectionArgs, String sSortOrder)
        {
            return GetRecords(sFields, sSelection, sSelectionArgs, sSortOrder, null);
        }

        public DataTable GetRecords(String[] sFields, String sSelection, String[] sSelectionArgs, String sSortOrder, String sJoinStr)
        {
            return GetRecords(sFields, sSelection, sSelectionArgs, sSortOrder, sJoinStr, 0, 0);
        }

        public DataTable GetRecords(String[] sFields, String sSelection, String[] sSelectionArgs, String sSortOrder, String sJoinStr, int iLimit)
        {
            return GetRecords(sFields, sSelection, sSelectionArgs, sSortOrder, sJoinStr, iLimit, 0);
        }

        /// <summary>
        /// Main read path. Before building the query it decides how mark-deleted rows are excluded:
        /// the field ' count(*)' with a leading space counts every row, 'count(*)' gets 'deleted=0'
        /// added to its where clause, and any other explicit field list lacking the deleted column
        /// gets it appended so rows can be filtered after loading. A null field list (select *), a
        /// list already naming the deleted column, or a selection mentioning it skips filtering and
        /// returns deleted rows as stored. Returns null on lock timeout, cancellation or exception.
        /// </summary>
        public virtual DataTable GetRecords(String[] sFields, String sSelection, String[] sSelectionArgs, String sSortOrder, String sJoinStr, int iLimit, int iOffset)
        {
            DataTable dtResults = null;
            String deletedField = GetDeletedField();
            // Stays true only when the deleted column may need filtering after the load; the
            // branches below set it to false for counts and for field lists that are null or
            // already name the deleted column.
            Boolean bDeletedFieldNotIncluded = true;

            //If asking for the count, do not check for deleted field
            if (sFields != null && sFields.Length == 1 && sFields[0].Equals(" count(*)", StringComparison.InvariantCultureIgnoreCase))
            {
                // The leading space is the signal from GetRecordCount(..., true); nothing is
                // added, so deleted rows are counted.
                bDeletedFieldNotIncluded = false;
            }
            else if (sFields != null && sFields.Length == 1 && sFields[0].Equals("count(*)", StringComparison.InvariantCultureIgnoreCase))
            {
                bDeletedFieldNotIncluded = false;

                //If marking deleted and not already checking for record, then exclude deleted 
                if (!String.IsNullOrWhiteSpace(deletedField) && (sSelection == null || !sSelection.Contains(deletedField)))
                {
                    // Example: selection 'a=?' with args {'5'} becomes '(a=?) AND deleted=?' with
                    // args {'5', '0'}, where deleted stands for the table's deleted column; the
                    // parentheses keep an OR in the caller's selection from escaping the deleted
                    // test.
                    if (sSelection == null) { sSelection = ""; }
                    if (sSelection.Length > 0) { sSelection = "(" + sSelection + ") AND " + deletedField + "=?"; } 
                    else { sSelection = deletedField + "=?"; }

                    List<String> args = new List<String>();
                    if (sSelectionArgs != null) { args.AddRange(sSelectionArgs); }
                    args.Add("0");
                    sSelectionArgs = args.ToArray();
                }
            }
            else if (!String.IsNullOrEmpty(deletedField))
            {
                if (sSelection == null || !sSelection.Contains(deletedField))
                {
                    // The deleted column is appended to the fields rather than tested in the where
                    // clause; the filtering happens on the loaded DataTable below, and the
                    // appended column stays in the returned table.
                    if (sFields != null && !sFields.Contains(deletedField))
                    {
                        List<String> f = new List<String>();
                        f.AddRange(sFields);
                        f.Add(deletedField);
                        sFields = f.ToArray();
                    }
                    else
                    {
                        bDeletedFieldNotIncluded = false;
                    }
                }
            }

            try
            {
                // In per-request mode each call locks a new object, so concurrent reads do not
                // wait for each other; otherwise every GetRecords call and command build holding
                // the same TransactionLock runs one at a time.
                object objLock = IsOneConnectionPerRequest ? new Object() : TransactionLock;
                CheckLock(objLock, "TransactionLock [GetRecords()]");
                if (Monitor.TryEnter(objLock, LockTimeout))
                {
                    try
                    {
                        LogLock("TransactionLock [GetRecords()]", true);
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        CancelQueryRequestInfo cancelRequestInfo = null;
                        // BuildSelectCommand returns null when there is no stored connection; the
                        // first use of command then throws and the catch below leaves the result
                        // null.
                        using (DbCommand command = BuildSelectCommand(sFields, sSelection, sSelectionArgs, sSortOrder, sJoinStr, iLimit, iOffset))
                        {
                            Log.d(TAG, "GetRecords(" + GetTableName() + ") " + command.CommandText + "\r\n" + Utility.ArrayToString(sSelectionArgs, ";"));
                            cancelRequestInfo = new CancelQueryRequestInfo(command);
                            LastCommand = cancelRequestInfo;
                            // System.Data.SQLite commands fill through SQLiteDataAdapter, which
                            // builds the columns itself; Microsoft.Data.Sqlite commands go through
                            // ToDataTable, which builds or reuses a cached column layout.
                            if (command is SQLiteCommand)
                            {
                                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command as SQLiteCommand))
                                {
                                    dtResults = new DataTable();
                                    adapter.Fill(dtResults);
                                    dtResults.TableName = GetTableName();
                                }
                            }
                            else
                            {
                                using (DbDataReader cursor = command.ExecuteReader())
                                {
                                    //Force requery of columns
                                    Boolean bAlwaysRequireColumns = false;
                                    // A case-insensitive substring test: any selection text
                                    // containing the id column name, such as 'autoid=?', makes
                                    // ToDataTable build the columns even when no row matches, so a
                                    // lookup by id returns a table with columns instead of a
                                    // column-less empty one.
                                    if (!String.IsNullOrWhiteSpace(GetIDField()) && sSelection != null && sSelection.IndexOf(GetIDField(), StringComparison.InvariantCultureIgnoreCase) >= 0)
                                    {
                                        bAlwaysRequireColumns = true; //If retrieving specific AutoID
                                    }
                                    dtResults = ToDataTable(cursor, cancelRequestInfo, bAlwaysRequireColumns);
                                }
                            }
                        }
                        //Remove deleted entries
                        if (bDeletedFieldNotIncluded)
                        {
                            // Rows are only filtered when the deleted column was appended above
                            // and the query was not cancelled; every deleted value other than 0 is
                            // removed, so any nonzero marker counts as deleted.
                            if (cancelRequestInfo == null || cancelRequestInfo.Canceling == false)
                            {
                                if (dtResults != null && dtResults.Rows.Count > 0 && !String.IsNullOrEmpty(deletedField))
                                {
                                    if (String.IsNullOrEmpty(sSelection) || !sSelection.Contains(deletedField))
                                    {
                                        // DataTable.Select returns the matching rows as an array,
                                        // so removing them from Rows afterwards does not disturb
                                        // the iteration.
                                        DataRow[] rowsDeletedField = dtResults.Select(deletedField + " <> '0'");
                                        if (rowsDeletedField != null && rowsDeletedField.Length > 0)
                                        {
                                            foreach (DataRow row in rowsDeletedField)
                                            {
                                                dtResults.Rows.Remove(row);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // A cancelled query yields null even if some rows were already loaded, so
                        // callers can tell it from an empty result.
                        if (cancelRequestInfo != null && cancelRequestInfo.Canceling)
                        {
                            dtResults = null;
                        }

                        sw.Stop();
                        Log.d(TAG, "GetRecords(" + GetTableName() + ") took " + sw.ElapsedMilliseconds + " milliseconds) " + (dtResults != null ? dtResults.Rows.Count : 0) + " records");
                        if (cancelRequestInfo == LastCommand) { LastCommand = null; } //Clear reference if this is last command
                        LogLock("TransactionLock [GetRecords()]", false);
                    }
                    finally
                    {
                        Monitor.Exit(objLock);
                    }
                }
                else { Log.e(TAG, "GetRecords() failed due to lock"); }
            }
            catch (Exception ex)
            {
                // Every failure, including SQL errors and a rejected lock object, is caught here
                // and logged with the inputs; callers see only the table as it stood, which is
                // null unless the failure came after loading.
                Log.e(TAG, "GetRecords() failed", ex);
                Log.d(TAG, "Fields: " + Utility.ArrayToString(sFields, ", "));
                Log.d(TAG, "Selection: " + sSelection);
                Log.d(TAG, "SelectionArgs: " + Utility.ArrayToString(sSelectionArgs, ", "));
                Log.d(TAG, "SortOrder: " + sSortOrder);
                Log.d(TAG, "Join: " + sJoinStr);
            }

            return dtResults;
        }

        public DataTable GetRecords(String sSelection, String[] sSelectionArgs, String sSortOrder)
        {
            return GetRecords(GetFields(), sSelection, sSelectionArgs, sSortOrder);
        }

        public DataTable GetRecords(String sSelection, String[] sSelectionArgs)
        {
            return GetRecords(GetFields(), sSelection, sSelectionArgs, null);
        }

        /// <summary>
        /// GetFields() supplies the column list, so the deleted column is appended and mark-deleted
        /// rows are filtered out as described in the main overload.
        /// </summary>
        public DataTable GetRecords()
        {
            return GetRecords(GetFields(), null, null, null);
        }

        public DataTable GetRecords(String[] sFields)
        {
            return GetRecords(sFields, null, null, null);
        }

        public DataTable GetRecords(String[] sFields, String sSelection)
        {
            return GetRecords(sFields, sSelection, null, null);
        }

        public DataTable GetRecords(String[] sFields, String sSelection, String[] sSelectionArgs)
        {
            return GetRecords(sFields, sSelection, sSelectionArgs, null);
        }

        public DataTable GetRecords(List<long> listIds)
        {
            return GetRecords(GetFields(), listIds);
        }

        /// <summary>
        /// Builds 'id=? OR id=? ...' with one placeholder per id, in list order; {3, 8} gives
        /// 'autoid=? OR autoid=?' with args {'3', '8'} for an autoid key. An empty list leaves the
        /// selection empty, which BuildSelectCommand turns into a query with no where clause, so
        /// all rows come back, deleted filtering aside; a null list throws in the foreach.
        /// </summary>
        public DataTable GetRecords(String[] sFields, List<long> listIds)
        {
            String sSelection = "";
            List<String> listSelectionArgs = new List<String>();

            foreach (long lID in listIds)
            {
                if (sSelection.Length > 0) { sSelection += " OR "; }

                sSelection += GetIDField() + "=?";
                listSelectionArgs.Add(lID.ToString());
            }

            return GetRecords(sFields, sSelection, listSelectionArgs.ToArray(), null);
        }

        /// <summary>
        /// Retrieves records with matching ID
        /// </summary>
        public DataTable GetRecord(long lID)
        {
            // With the default IsIDZeroValid, id 0 never reaches the database and the empty table
            // comes from GetEmptyTable. Any other id runs a normal select with the deleted column
            // appended, so a mark-deleted record comes back as an empty table.
            if (lID == 0 && !IsIDZeroValid)
            {
                return GetEmptyTable();
            }

            DataTable records = GetRecords(GetIDField() + "=?", new String[] { lID.ToString() }, null);
            IsDecryptedForSingleRecord = true;
            return records;
        }

        /// <summary>
        /// Retrieves records with matching ID
        /// </summary>
        public DataTable GetRecord(long lID, params String[] sFields)
        {
            // Same as the overload above with an explicit column list; GetEmptyTable treats a null
            // or empty list as GetFields(), and the select path appends the deleted column when
            // the list lacks it.
            if (lID == 0 && !IsIDZeroValid)
            {
                return GetEmptyTable(sFields);
            }

            DataTable records = GetRecords(sFields, GetIDField() + "=?", new String[] { lID.ToString() }, null);
            IsDecryptedForSingleRecord = true;
            return records;
        }

        public List<long> GetRecordIDs(String sSelection, String[] sSelectionArgs)
        {
            // Asks only for the id column (plus the appended deleted column) and casts the first
            // column of each row to long, so the id column must come back as a 64-bit integer; a
            // null result from GetRecords gives an empty list.
            List<long> listIDs = new List<long>();
            long lID = 0;
            using (DataTable dtResult = GetRecords(new String[] { GetIDField() }, sSelection, sSelectionArgs, null))
            {
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    foreach (DataRow record in dtResult.Rows)
                    {
                        lID = (long)record[0];
                        listIDs.Add(lID);
                    }
                }
            }

            return listIDs;
        }

        public long GetRecordID(String sSelection, String[] sSelectionArgs)
        {
            // Returns the first id in result order, which with no sort is whatever order SQLite
            // returns, or 0 when nothing matches, so a real id of 0 cannot be told from no match.
            List<long> listIDs = GetRecordIDs(sSelection, sSelectionArgs);
            if (listIDs == null || listIDs.Count <= 0)
            {
                return 0;
            }
            else
            {
                return listIDs[0];
            }
        }

        public bool IsRecord(long lID)
        {
            // Goes through the 'count(*)' path, so a record that exists but is marked deleted
            // reports false; a failed count (-1) also reports false.
            long lCount = GetRecordCount(GetIDField() + "=?", new String[] { lID.ToString() });
            return lCount > 0;
        }

        /// <summary>
        /// Retrieves count of records matching selection
        /// </summary>
        public long GetRecordCount(String sSelection, String[] sSelectionArgs)
        {
            return GetRecordCount(sSelection, sSelectionArgs, false);
        }

        /// <summary>
        /// Retrieves count of records matching selection
        /// </summary>
        public long GetRecordCount(String sSelection, String[] sSelectionArgs, bool bIncludeDeleted)
        {
            // Starts at -1 so a failed query or an unexpected result type reads as -1, not as zero
            // rows. bIncludeDeleted switches the field to ' count(*)' with a leading space, the
            // only signal GetRecords uses to skip the deleted test; without it, 'count(*)' gets
            // 'deleted=0' added unless the selection already names the deleted column. The count
            // may arrive as Int32 or long, so both are accepted.
            long lCount = -1;
            String[] sFields = new String[] { "count(*)" };
            if (bIncludeDeleted)
            {
                sFields = new String[] { " count(*)" };
            }

            using (DataTable dtResult = GetRecords(sFields, sSelection, sSelectionArgs, null))
            {
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    if (dtResult.Rows[0][0] is Int32)
                    {
                        lCount = (int)dtResult.Rows[0][0];
                    }
                    else if (dtResult.Rows[0][0] is long)
                    {
                        lCount = (long)dtResult.Rows[0][0];
                    }
                    else
                    {
                        Log.e(TAG, "GetRecordCount() invalid record type");
                    }
                }
            }

            return lCount;
        }

        /// <summary>
        /// Retrieves record count, but only respects deleted status
        /// </summary>
        public long GetRecordCount()
        {
            // No selection, so this counts every row whose deleted column is 0, or every row when
            // the table has no deleted column.
            return GetRecordCount(null, null);
        }

        /// <summary>
        /// Set modified field to current time
        /// </summary>
        public void TouchRecord(long lRecordID)
        {
            // DateTime.Now is local and ToDateTime converts it to UTC milliseconds; because the
            // modified key is already present, BuildUpdateCommand does not add a second one. Does
            // nothing for tables without a modified column, and raises TableChanged through
            // UpdateRecord when the row exists.
            String sModifiedField = GetModifiedField();
            if (!String.IsNullOrWhiteSpace(sModifiedField))
            {
                Dictionary<String, Object> values = new Dictionary<String, Object>();
                values[sModifiedField] = ToDateTime(DateTime.Now);
                UpdateRecord(lRecordID, values);
            }
        }
        #endregion

        
        #region SQL Query Helpers
        /// <summary>
        /// Assembles 'select &lt;fields&gt; from &lt;table&gt; [join] [where] [order by] [limit
        /// [offset]]'. With a join, bare field names are qualified and aliased and the selection
        /// and sort go through AddTableNameToQueryFields, so table T with fields {title} and a join
        /// gives 'select T.title AS title from T &lt;join&gt;'. The command is created on
        /// DBConnection for the provider chosen by IsEncrypted and carries the selection args;
        /// returns null when no connection was stored.
        /// </summary>
        protected DbCommand BuildSelectCommand(String[] sFields, String sSelection, String[] sSelectionArgs, String sSortOrder, String sJoin, int iLimit = 0, int iOffset = 0, bool bExplain = ExplainQueries)
        {
            if (_DBConnection == null)
            {
                return null;
            }

            DbCommand sqCommand = null;
            String sCommandText = null;

            Boolean bFirstField = true;
            String sIDField = GetIDField();
            bool bJoin = !String.IsNullOrEmpty(sJoin);

            if (bExplain)
            {
                sCommandText = "EXPLAIN QUERY PLAN select ";
            }
            else
            {
                sCommandText = "select ";
            }

            // A null or empty field list selects '*', which also bypasses the join qualification
            // below.
            if (sFields != null && sFields.Length > 0)
            {
                foreach (String sField in sFields)
                {
                    if (!bFirstField)
                    {
                        sCommandText += ", ";
                    }
                    else
                    {
                        bFirstField = false;
                    }

                    // Fields that already name a table, call COALESCE, substr, max or min, or
                    // carry ' AS ' are left as written; only bare names are qualified, because
                    // with a join the same name can exist in both tables, and the alias keeps the
                    // DataTable column named as the caller asked.
                    if (bJoin && !sField.Contains(".") && !sField.StartsWith("COALESCE", StringComparison.InvariantCultureIgnoreCase) && !sField.StartsWith("substr", StringComparison.InvariantCultureIgnoreCase) && !sField.StartsWith("max(", StringComparison.InvariantCultureIgnoreCase) && !sField.StartsWith("min(", StringComparison.InvariantCultureIgnoreCase) && !sField.Contains(" AS "))
                    {
                        sCommandText += GetTableName() + "." + sField + " AS " + sField;
                    }
                    else
                    {
                        sCommandText += sField;
                    }
                }
            }
            else
            {
                sCommandText += "*";
            }

            if (bJoin)
            {
                if (!String.IsNullOrEmpty(sSelection))
                {
                    // Qualification happens before parameter numbering and only touches words
                    // matching GetFields() names, so the ? placeholders are left in place.
                    sSelection = AddTableNameToQueryFields(sSelection);
                }
                if (!String.IsNullOrEmpty(sSortOrder))
                {
                    sSortOrder = AddTableNameToQueryFields(sSortOrder);
                }
            }

            sCommandText += " from " + GetTableName();
            if (bJoin)
            {
                // A space is added when the join text does not start with one, so the table name
                // and the join keyword do not run together.
                if (!sJoin.StartsWith(" ")) { sCommandText += " "; }
                sCommandText += sJoin;
            }

            if (!String.IsNullOrEmpty(sSelection))
            {
                // Every ? in the selection is numbered from 1 in text order, matching the order in
                // which the args are added under '?1', '?2' below.
                if (UseNumberedParameters) { sSelection = ReplaceParameterWithNumber(sSelection); }
                sCommandText += " where " + sSelection;
            }

            if (sSortOrder != null && sSortOrder.Length > 0)
            {
                sCommandText += " order by " + sSortOrder;
            }

            // A limit of 0 or less means no limit, and an offset without a positive limit is
            // dropped.
            if (iLimit > 0)
            {
                sCommandText += " limit " + iLimit;
                if (iOffset > 0)
                {
                    sCommandText += " offset " + iOffset;
                }
            }

            if (IsEncrypted)
            {
                Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand(sCommandText, DBConnection as Microsoft.Data.Sqlite.SqliteConnection, Transaction as Microsoft.Data.Sqlite.SqliteTransaction);

                // Args are bound only when there is a selection; a null arg is bound as DBNull so
                // its placeholder receives SQL NULL, which an '=' comparison never matches.
                if (!String.IsNullOrEmpty(sSelection) && sSelectionArgs != null && sSelectionArgs.Length > 0)
                {
                    int iCounter = 1;
                    foreach (String arg in sSelectionArgs)
                    {
                        if (arg == null)
                        {
                            command.Parameters.AddWithValue("?" + iCounter, DBNull.Value);
                        }
                        else
                        {
                            command.Parameters.AddWithValue("?" + iCounter, arg);
                        }
                        iCounter++;
                    }
                }

                sqCommand = command;
            }
            else
            {
                SQLiteCommand command = new SQLiteCommand(sCommandText, DBConnection as SQLiteConnection);

                // System.Data.SQLite binds these unnamed parameters by position, so sSelectionArgs
                // must be in the same order as the ? marks in the selection; null args are passed
                // on as they are.
                if (!String.IsNullOrEmpty(sSelection) && sSelectionArgs != null && sSelectionArgs.Length > 0)
                {
                    foreach (String sArg in sSelectionArgs)
                    {
                        command.Parameters.AddWithValue(null, sArg);
                    }
                }

                sqCommand = command;
            }

            return sqCommand;
        }

        /// <summary>
        /// if decrypted then use Named Parameters (SqliteCommand)
        /// if encrypted then use Numbered Parameters (SQLiteCommand)
        /// </summary>
        protected DbCommand BuildInsertCommand(Dictionary<String, Object> values)
        {
            // Adds the modified and create-date values (UTC now, as epoch milliseconds) to the
            // caller's own dictionary when the table has those columns and the caller left them
            // out, so a dictionary reused for a second insert carries the first timestamps. Column
            // names, placeholders and parameters come from enumerating the same unchanged
            // dictionary, so they line up. The lock covers only building the command; execution
            // happens after it is released.
            if (_DBConnection == null)
            {
                return null;
            }

            DbCommand sqCommand = null; //This returns a prepared statement
            String sCommandText = null;
            String sNames = null;
            String sValues = null;
            
            // KeyCollection is a live view, so the two keys added on the next lines are included
            // when the column list is built.
            Dictionary<String, Object>.KeyCollection keys = values.Keys;
            if (IsModifiedTimeSet(values) == false) { values.Add(GetModifiedField(), ToDateTime(DateTime.UtcNow)); }
            if (IsCreateDateSet(values) == false) { values.Add(GetCreateDateField(), ToDateTime(DateTime.UtcNow)); }
            
            sCommandText = "insert into " + GetTableName() + " (";
            foreach (String sKey in keys)
            {
                if (sNames == null)
                {
                    sNames = sKey;
                    sValues = "?";
                }
                else
                {
                    sNames = sNames + "," + sKey;
                    sValues += ",?";
                }
            }

            // Example: three keys give '?,?,?', which becomes '?1,?2,?3' for the encrypted path,
            // matching the '?' + iCounter names used when binding.
            if (UseNumberedParameters) { sValues = ReplaceParameterWithNumber(sValues); }
            sCommandText = sCommandText + sNames + ") VALUES (" + sValues + ")";

            object objLock = IsOneConnectionPerRequest ? new Object() : TransactionLock;
            if (Monitor.TryEnter(objLock, LockTimeout))
            {
                try
                {
                    if (IsEncrypted)
                    {
                        Int32 iCounter = 1;
                        Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand(sCommandText, DBConnection as Microsoft.Data.Sqlite.SqliteConnection, Transaction as Microsoft.Data.Sqlite.SqliteTransaction);
                        object objValue = null;
                        foreach (String key in keys)
                        {
                            objValue = values[key];
                            // A null value is bound as DBNull, so the column is written as SQL
                            // NULL.
                            if (objValue == null)
                            {
                                command.Parameters.AddWithValue("?" + iCounter, DBNull.Value);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("?" + iCounter, objValue);
                            }

                            iCounter++;
                        }

                        sqCommand = command;
                    }
                    else
                    {
                        // Unlike the encrypted branch, values are passed as they are, null
                        // included, and matched to the ? marks by position.
                        SQLiteCommand command = new SQLiteCommand(sCommandText, DBConnection as SQLiteConnection, Transaction as SQLiteTransaction); //Prepare statement
                        foreach (String sKey in keys)
                        {
                            command.Parameters.AddWithValue(null, values[sKey]);
                        }

                        sqCommand = command;
                    }
                }
                finally
                {
                    Monitor.Exit(objLock); //Don't hold lock longer than necessary 
                }
            }
            else { Log.e(TAG, "BuildInsertCommand() failed due to lock");}

            return sqCommand;
        }

        /// <summary>
        /// Builds 'update T SET a=?,b=? WHERE id=?', adding the modified column to the caller's
        /// dictionary first when the table has one and the caller left it out. In numbered form the
        /// SET part takes ?1..?n and the WHERE clause takes the next number: values {a, b} plus an
        /// added modified column give 'SET a=?1,b=?2,modified=?3 WHERE id=?4', and the id is bound
        /// last as ?4.
        /// </summary>
        protected DbCommand BuildUpdateCommand(long lID, Dictionary<String, Object> values)
        {
            if (_DBConnection == null)
            {
                return null;
            }

            DbCommand sqCommand = null;
            String sql = null;
            String update = null;
            Dictionary<String, Object>.KeyCollection keys = values.Keys;
            String select = null;
            Int32 iCounter = 1;

            if (IsModifiedTimeSet(values) == false) { values.Add(GetModifiedField(), ToDateTime(DateTime.UtcNow)); }
            sql = "update " + GetTableName() + " SET ";
            foreach (String key in keys)
            {
                if (update == null)
                {
                    update = key + "=?";
                }
                else
                {
                    update = update + "," + key + "=?";
                }
            }
            // ReplaceParameterWithNumber returns the next free number through iCounter, which is
            // how the WHERE placeholder continues the sequence instead of restarting at 1.
            if (UseNumberedParameters) { update = ReplaceParameterWithNumber(update, iCounter, out iCounter); }
            sql += update;

            select = GetIDField() + "=?";
            if (UseNumberedParameters) { select = ReplaceParameterWithNumber(select, iCounter, out iCounter); }
            sql = sql + " WHERE " + select;

            object objLock = IsOneConnectionPerRequest ? new Object() : TransactionLock;
            if (Monitor.TryEnter(objLock, LockTimeout))
            {
                try
                {
                    if (IsEncrypted)
                    {
                        // Reset to 1 because the counter was advanced while numbering the text;
                        // binding must start again from ?1 to match the names written into the
                        // SQL.
                        iCounter = 1;
                        Microsoft.Data.Sqlite.SqliteCommand dbCommand = new Microsoft.Data.Sqlite.SqliteCommand(sql, DBConnection as Microsoft.Data.Sqlite.SqliteConnection, Transaction as Microsoft.Data.Sqlite.SqliteTransaction);
                        object data = null;
                        foreach (String key in keys)
                        {
                            data = values[key];
                            if (data == null) { dbCommand.Parameters.AddWithValue("?" + iCounter, DBNull.Value); }
                            else                { dbCommand.Parameters.AddWithValue("?" + iCounter, data); }
                            iCounter++;
                        }

                        dbCommand.Parameters.AddWithValue("?" + iCounter, lID); iCounter++;
                        sqCommand = dbCommand;
                    }
                    else
                    {
                        SQLiteCommand command = new SQLiteCommand(sql, DBConnection as SQLiteConnection, Transaction as SQLiteTransaction); //Prepare statement
                        foreach (String key in keys)
                        {
                            command.Parameters.AddWithValue(null, values[key]);
                        }

                        command.Parameters.AddWithValue(null, lID);

                        sqCommand = command;
                    }
                }
                finally
                {
                    Monitor.Exit(objLock); //Don't hold lock longer than necessary 
                }
            }
            else { Log.e(TAG, "BuildUpdateCommand() failed due to lock");}
            
            return sqCommand;
        }

        /// <summary>
        /// Unlike the id overload, this one adds no modified time stamp, which
        /// UpdateRecordNoModified relies on. SET placeholders are numbered from 1 and the selection
        /// continues from there: values {a} with selection 'x=? AND y=?' give 'SET a=?1 WHERE x=?2
        /// AND y=?3', with value args bound before selection args. A null or empty selection leaves
        /// out the WHERE clause, so the update applies to every row.
        /// </summary>
        protected DbCommand BuildUpdateCommand(String sSelection, String[] sSelectionArgs, Dictionary<String, Object> values)
        {
            if (_DBConnection == null)
            {
                return null;
            }

            DbCommand sqCommand = null;
            String sql = null;
            String update = null;
            Dictionary<String, Object>.KeyCollection keys = values.Keys;
            int iCounter = 0;

            sql = "update " + GetTableName() + " SET ";
            foreach (String sKey in keys)
            {
                if (update == null)
                {
                    update = sKey + "=?";
                }
                else
                {
                    update = update + "," + sKey + "=?";
                }
            }

            if (UseNumberedParameters) { update = ReplaceParameterWithNumber(update, 1, out iCounter); }
            sql += update;

            if (sSelection != null && sSelection.Length > 0)
            {
                if (UseNumberedParameters) { sSelection = ReplaceParameterWithNumber(sSelection, iCounter, out iCounter); }
                sql = sql + " WHERE " + sSelection;
            }

            object objLock = IsOneConnectionPerRequest ? new Object() : TransactionLock;
            if (Monitor.TryEnter(objLock, LockTimeout))
            {
                try
                {
                    if (IsEncrypted)
                    {
                        // As in the id overload, binding restarts at ?1 because numbering the SQL
                        // text advanced the counter.
                        iCounter = 1;
                        Microsoft.Data.Sqlite.SqliteCommand dbCommand = new Microsoft.Data.Sqlite.SqliteCommand(sql, DBConnection as Microsoft.Data.Sqlite.SqliteConnection, Transaction as Microsoft.Data.Sqlite.SqliteTransaction);
                        object data = null;
                        foreach (String key in keys)
                        {
                            data = values[key];
                            if (data == null) { dbCommand.Parameters.AddWithValue("?" + iCounter, DBNull.Value); }
                            else                { dbCommand.Parameters.AddWithValue("?" + iCounter, data); }
                            iCounter++;
                        }

                        // Selection args follow the value parameters on the same counter, so their
                        // names continue exactly where the SET part stopped.
                        if (sSelectionArgs != null && sSelectionArgs.Length > 0)
                        {
                            foreach (String sSelectionArg in sSelectionArgs)
                            {
                                dbCommand.Parameters.AddWithValue("?" + iCounter, sSelectionArg);
                                iCounter++;
                            }
                        }

                        sqCommand = dbCommand;
                    }
                    else
                    {
                        SQLiteCommand command = new SQLiteCommand(sql, DBConnection as SQLiteConnection, Transaction as SQLiteTransaction); //Prepare statement

                        foreach (String key in keys)
                        {
                            command.Parameters.AddWithValue(null, values[key]);
                        }

                        if (sSelectionArgs != null && sSelectionArgs.Length > 0)
                        {
                            foreach (String sSelectionArg in sSelectionArgs)
                            {
                                command.Parameters.AddWithValue(null, sSelectionArg);
                            }
                        }

                        sqCommand = command;
                    }
                }
                finally
                {
                    Monitor.Exit(objLock); //Don't hold lock longer than necessary 
                }
            }
            else { Log.e(TAG, "BuildUpdateCommand() failed due to lock"); }

            return sqCommand;
        }

        /// <summary>
        /// Deletes the row with the given id outright, with the id as the only parameter (?1 in
        /// numbered form); mark-delete is decided in DeleteRecord before this is reached.
        /// </summary>
        protected DbCommand BuildDeleteCommand(long lID)
        {
            if (_DBConnection == null)
            {
                return null;
            }

            DbCommand sqCommand = null;
            String sql = null;
            String selection = GetIDField() + "=?";
            if (UseNumberedParameters) { selection = ReplaceParameterWithNumber(selection); }

            sql = "delete from " + GetTableName() + " where " + selection;

            object objLock = IsOneConnectionPerRequest ? new Object() : TransactionLock;
            if (Monitor.TryEnter(objLock, LockTimeout))
            {
                try
                {
                    if (IsEncrypted)
                    {
                        int iCounter = 1;
                        Microsoft.Data.Sqlite.SqliteCommand dbCommand = new Microsoft.Data.Sqlite.SqliteCommand(sql, DBConnection as Microsoft.Data.Sqlite.SqliteConnection, Transaction as Microsoft.Data.Sqlite.SqliteTransaction);
                        dbCommand.Parameters.AddWithValue("?" + iCounter, lID);
                        sqCommand = dbCommand;
                        iCounter++;
                    }
                    else
                    {
                        SQLiteCommand command = new SQLiteCommand(sql, DBConnection as SQLiteConnection, Transaction as SQLiteTransaction); //Prepare statement
                        command.Parameters.AddWithValue(null, lID);
                        sqCommand = command;
                    }
                }
                finally
                {
                    Monitor.Exit(objLock); //Don't hold lock longer than necessary 
                }
            }
            else { Log.e(TAG, "BuildDeleteCommand() failed due to lock"); }

            return sqCommand;
        }

        /// <summary>
        /// A null selection leaves out the where clause, which deletes every row; DeleteAllRecords
        /// reaches this with null when mark-delete is off. Args are bound in order, with null
        /// mapped to DBNull on the encrypted path.
        /// </summary>
        protected DbCommand BuildDeleteCommand(String sSelection, String[] sSelectionArgs)
        {
            if (_DBConnection == null)
            {
                return null;
            }

            DbCommand sqCommand = null;
            String sql = null;
            sql = "delete from " + GetTableName();
            if (sSelection != null)
            {
                if (UseNumberedParameters) { sSelection = ReplaceParameterWithNumber(sSelection); }
                sql = sql + " where " + sSelection;
            }

            object objLock = IsOneConnectionPerRequest ? new Object() : TransactionLock;
            if (Monitor.TryEnter(objLock, LockTimeout))
            {
                try
                {
                    if (IsEncrypted)
                    {
                        int iCounter = 1;
                        Microsoft.Data.Sqlite.SqliteCommand dbCommand = new Microsoft.Data.Sqlite.SqliteCommand(sql, DBConnection as Microsoft.Data.Sqlite.SqliteConnection, Transaction as Microsoft.Data.Sqlite.SqliteTransaction);
                        if (sSelectionArgs != null && sSelectionArgs.Length > 0)
                        {
                            foreach (String arg in sSelectionArgs)
                            {
                                if (arg == null) { dbCommand.Parameters.AddWithValue("?" + iCounter, DBNull.Value); }
                                else                { dbCommand.Parameters.AddWithValue("?" + iCounter, arg); }
                                iCounter++;
                            }
                        }
                        sqCommand = dbCommand;
                    }
                    else
                    {
                        SQLiteCommand command = new SQLiteCommand(sql, DBConnection as SQLiteConnection, Transaction as SQLiteTransaction); //Prepare statement
                        if (sSelectionArgs != null && sSelectionArgs.Length > 0)
                        {
                            foreach (String sSelectionArg in sSelectionArgs)
                            {
                                command.Parameters.AddWithValue(null, sSelectionArg);
                            }
                        }
                        sqCommand = command;
                    }
                }
                finally
                {
                    Monitor.Exit(objLock); //Don't hold lock longer than necessary 
                }
            }
            else { Log.e(TAG, "BuildDeleteCommand() failed due to lock"); }

            return sqCommand;
        }
        #endregion

        #region Methods (public)
        /// <summary>
        /// Loads all rows through GetRecords, so mark-deleted rows are left out, and writes them as
        /// one tab-separated block; a null result logs nothing.
        /// </summary>
        public void LogRecords()
        {
            using (DataTable records = GetRecords())
            {
                if (records == null) { return; }

                LogRecords(records);
            }
        }

        /// <summary>
        /// Reads the reader to its end, so it cannot be used for anything else afterwards. The
        /// header comes from GetColumnSchema and its column count bounds how many values each row
        /// contributes.
        /// </summary>
        public void LogRecords(DbDataReader records)
        {
            if (records == null)
            {
                Log.d(TAG, "LogRecords() called with no records");
                return;
            }

            String recordsToLog = null;
            String sTemp = null;
            String sRecord = null;
            int i = 0;
            int iStop = 0;

            foreach (DbColumn column in records.GetColumnSchema())
            {
                if (sTemp != null) { sTemp += "\t"; }
                sTemp += column.ColumnName;
                iStop++;
            }
            recordsToLog = sTemp + "\r\n";

            while (records.Read())
            {
                sTemp = null;
                i = 0;
                for (; i < iStop; i++)
                {
                    if (sTemp != null) { sTemp += "\t"; }
                    sRecord = records[i].ToString();
                    sRecord = sRecord.Replace("\r\n", "\n"); //Replace Windows New Line with *nix
                    sRecord = sRecord.Replace("\r", "\n"); //Replace Windows New Line with *nix
                    sRecord = sRecord.Replace("\n", "<CRLF>"); //Replace New Line (to appear on one line)
                    sRecord = sRecord.Replace("\t", "<TAB>"); //Replace Tab (to appear on one line and not delimit columns)
                    sTemp += sRecord;
                }
                recordsToLog = recordsToLog + sTemp + "\r\n";
            }

            Log.d(TAG, "LogRecords(" + GetTableName() + ")\r\n" + recordsToLog);
        }

        public void LogRecords(DataTable records)
        {
            LogRecords(records, TAG, GetTableName());
        }

        /// <summary>
        /// Static so that code without a table instance can dump any DataTable under its own tag;
        /// the first line holds the column names and each following line one row, tab-separated.
        /// </summary>
        public static void LogRecords(DataTable records, String sTag, String sTableName)
        {
            if (records == null)
            {
                Log.d(sTag, "LogRecords() called with no records");
                return;
            }

            String recordsToLog = null;
            String sTemp = null; 
            String sRecord = null;
            int i = 0;

            for (i = 0; i < records.Columns.Count; i++)
            {
                if (sTemp != null) { sTemp += "\t"; }
                sTemp += records.Columns[i].ColumnName;
            }
            recordsToLog = sTemp + "\r\n";

            foreach (DataRow row in records.Rows)
            {
                sTemp = null;
                for (i = 0; i < records.Columns.Count; i++)
                {
                    if (sTemp != null) { sTemp += "\t"; }
                    sRecord = row[i].ToString();
                    sRecord = sRecord.Replace("\r\n", "\n"); //Replace Windows New Line with *nix
                    sRecord = sRecord.Replace("\r", "\n"); //Replace Windows New Line with *nix
                    sRecord = sRecord.Replace("\n", "<CRLF>"); //Replace New Line (to appear on one line)
                    sRecord = sRecord.Replace("\t", "<TAB>"); //Replace Tab (to appear on one line and not delimit columns)
                    sTemp += sRecord;
                }
                recordsToLog = recordsToLog + sTemp + "\r\n";
            }

            Log.d(sTag, "LogRecords(" + sTableName + ")\r\n" + recordsToLog);
        }

        //https://www.sqlite.org/rescode.html#busy
        private int ExecuteNonQueryWithRetry(DbCommand command)
        {
            return ExecuteNonQueryWithRetry(command, 0);
        }

        /// <summary>
        /// Runs a non-query and retries while SQLite reports Busy: a max of 0 means 10 tries, with
        /// a 500 ms pause after each busy result, about five seconds of waiting by default. When
        /// every try is busy it returns 0 without throwing. Only SQLiteException from
        /// System.Data.SQLite is caught, so other exception types, and SQLite errors other than
        /// Busy, reach the caller. A null command returns 0, which is how a failed command build
        /// becomes zero rows affected.
        /// </summary>
        private int ExecuteNonQueryWithRetry(DbCommand command, int iMaxRetries)
        {
            if (command == null)
            {
                Log.d(TAG, "ExecuteNonQueryWithRetry() failed, invalid command");
                return 0;
            }

            if (iMaxRetries == 0) { iMaxRetries = 10; }

            int iRowsAffected = 0;
            int iCount = 0;
            while (iCount < iMaxRetries)
            {
                try
                {
                    iRowsAffected = command.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    //Busy state, retry many times
                    if (ex.ResultCode == SQLiteErrorCode.Busy)
                    {
                        Log.d(TAG, "ExecuteNonQueryWithRetry() db busy, retrying (#" + (iCount + 1) + ")");
                        // No monitor of this class is held here, since command building released
                        // it before execution, so the pause does not block other tables sharing
                        // TransactionLock.
                        System.Threading.Thread.Sleep(500);
                        iCount++;
                        continue;
                    }
                    else { throw ex; }
                }
                break; //if no exception then break loop
            }

            return iRowsAffected;
        }

        /// <summary>
        /// Inserts the values and returns the new rowid, or 0 when nothing was inserted; the
        /// caller's dictionary gains any modified and create-date entries added by
        /// BuildInsertCommand. TableChanged fires only for a positive id.
        /// </summary>
        public virtual long AddRecord(Dictionary<String, Object> values)
        {
            long lID = 0;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            DbConnection useDBConnection = null;
            using (DbCommand command = BuildInsertCommand(values))
            {
                // A failed build or zero inserted rows returns 0 before the rowid query, so an
                // older rowid from an earlier insert is never reported for this one.
                if (ExecuteNonQueryWithRetry(command) <= 0) { return 0; }
                // Captured before the command is disposed, because SQLite tracks the last inserted
                // rowid per connection and in per-request mode a later DBConnection read can hand
                // out a different one.
                useDBConnection = command.Connection;
            }

            using (DbCommand autoIdCommand = CreateCommand("select last_insert_rowid()", useDBConnection))
            {
                ExecuteNonQueryWithRetry(autoIdCommand);
                lID = (long)autoIdCommand.ExecuteScalar();
            }

            sw.Stop();
            Log.d(TAG, "UpdateRecord(" + lID + ") took " + sw.ElapsedMilliseconds + " ms");

            if (lID > 0 && TableChanged != null) { TableChanged(this, new EventArgs()); }
            return lID;
        }

        /// <summary>
        /// Goes through the selection-based update, which adds no modified time stamp, so the
        /// change is written without marking the record as modified; returns true when at least one
        /// row had the id.
        /// </summary>
        public virtual bool UpdateRecordNoModified(long lID, Dictionary<String, Object> values)
        {
            return (UpdateRecords(GetIDField() + "=?", new String[] { lID.ToString() }, values) > 0);
        }

        public virtual bool UpdateRecord(long lID, Dictionary<String, Object> values)
        {
            return UpdateRecord(lID, values, 0);
        }

        /// <summary>
        /// Returns true when the row was updated. A missing id, a failed command build or a run of
        /// busy retries all give false; other SQLite or provider errors are thrown to the caller.
        /// iMaxRetries of 0 means the default of 10 tries, and the caller's dictionary may gain the
        /// modified entry.
        /// </summary>
        public virtual bool UpdateRecord(long lID, Dictionary<String, Object> values, int iMaxRetries)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            DbCommand command = BuildUpdateCommand(lID, values);

            int iRowsAffected = 0;
            if (command != null)
            {
                iRowsAffected = ExecuteNonQueryWithRetry(command, iMaxRetries);
                command.Dispose();
            }
            else
            {
                Log.d(TAG, "UpdateRecord() failed, unable to build db command");
            }
            
            sw.Stop();
            Log.d(TAG, "UpdateRecord(" + lID + ") took " + sw.ElapsedMilliseconds + " ms");
            
            if (iRowsAffected > 0 && TableChanged != null) { TableChanged(this, new EventArgs()); }
            return iRowsAffected > 0;
        }

        /// <summary>
        /// Returns the number of rows changed, 0 when the command could not be built; a null or
        /// empty selection updates every row, and no modified time stamp is added.
        /// </summary>
        public virtual int UpdateRecords(String sSelection, String[] sSelectionArgs, Dictionary<String, Object> values)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            DbCommand command = BuildUpdateCommand(sSelection, sSelectionArgs, values);
            int iRowsAffected = ExecuteNonQueryWithRetry(command);
            if (command != null) { command.Dispose(); }
            
            sw.Stop();
            Log.d(TAG, "UpdateRecords() took " + sw.ElapsedMilliseconds + " ms");

            if (iRowsAffected > 0 && TableChanged != null) { TableChanged(this, new EventArgs()); }
            return iRowsAffected;
        }

        /// <summary>
        /// Uses the table's default: mark-delete when it has a deleted column, real delete
        /// otherwise.
        /// </summary>
        public virtual void DeleteRecord(long lID)
        {
            DeleteRecord(lID, UseMarkDelete);
        }

        /// <summary>
        /// With bMarkDeleted the row is only flagged through MarkRecordDeleted; otherwise it is
        /// removed, and RecordDeleted then TableChanged fire only if a row was actually deleted, so
        /// deleting a missing id raises nothing.
        /// </summary>
        public virtual void DeleteRecord(long lID, bool bMarkDeleted)
        {
            if (bMarkDeleted)
            {
                MarkRecordDeleted(lID);
            }
            else
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                DbCommand command = BuildDeleteCommand(lID);

                int iRowsAffected = 0;
                iRowsAffected = ExecuteNonQueryWithRetry(command);
                if (command != null) { command.Dispose(); }

                sw.Stop();
                Log.d(TAG, "DeleteRecord(" + lID + ") took " + sw.ElapsedMilliseconds + " ms");

                if (iRowsAffected > 0)
                {
                    if (RecordDeleted != null) { RecordDeleted(this, new RecordDeletedArgs(lID, GetRecordType())); }
                    if (iRowsAffected > 0 && TableChanged != null) { TableChanged(this, new EventArgs()); }
                }
            }
        }

        /// <summary>
        /// Flags one record by setting its deleted column to 1 and its modified column to now, as
        /// UTC milliseconds, so change tracking by modified time sees the deletion. Logs and
        /// returns for tables without a deleted column; events fire only when UpdateRecord reports
        /// a changed row.
        /// </summary>
        public virtual void MarkRecordDeleted(long lID)
        {
            if (String.IsNullOrWhiteSpace(GetDeletedField()))
            {
                Log.e(TAG, "MarkRecordDeleted() Table does not have deleted field");
                return;
            }

            Dictionary<String, Object> values = new Dictionary<String, Object>();
            String modifiedField = GetModifiedField();

            values[GetDeletedField()] = 1L;
            if (!String.IsNullOrWhiteSpace(modifiedField))
            {
                values[modifiedField] = ToDateTime(DateTime.Now);
            }

            if (UpdateRecord(lID, values))
            {
                if (RecordDeleted != null) { RecordDeleted(this, new RecordDeletedArgs(lID, GetRecordType())); }
                if (TableChanged != null) { TableChanged(this, new EventArgs()); }
            }
        }

        /// <summary>
        /// Flags every row matching the selection, or every row for a null selection, and returns
        /// how many were flagged; no RecordDeleted events are raised because the individual ids are
        /// never read.
        /// </summary>
        public virtual int MarkRecordsDeleted(String sSelection, String[] sSelectionArgs)
        {
            if (String.IsNullOrWhiteSpace(GetDeletedField()))
            {
                Log.e(TAG, "MarkRecordsDeleted() Table does not have deleted field");
                return 0;
            }

            Log.d(TAG, "MarkRecordsDeleted()");

            Dictionary<String, Object> values = new Dictionary<String, Object>();
            String modifiedField = GetModifiedField();

            values[GetDeletedField()] = 1L;
            if (!String.IsNullOrWhiteSpace(modifiedField))
            {
                values[modifiedField] = ToDateTime(DateTime.Now);
            }

            int iRowsAffected = UpdateRecords(sSelection, sSelectionArgs, values);
            if (iRowsAffected > 0 && TableChanged != null) { TableChanged(this, new EventArgs()); }

            return iRowsAffected;
        }

        public virtual int DeleteRecords(String sSelection, String[] sSelectionArgs)
        {
            return DeleteRecords(sSelection, sSelectionArgs, UseMarkDelete);
        }

        /// <summary>
        /// Bulk counterpart of DeleteRecord: mark-delete returns the count from MarkRecordsDeleted,
        /// otherwise rows are removed and the number removed returned, 0 when the command could not
        /// be built.
        /// </summary>
        public virtual int DeleteRecords(String sSelection, String[] sSelectionArgs, bool bMarkDeleted)
        {
            if (bMarkDeleted)
            {
                return MarkRecordsDeleted(sSelection, sSelectionArgs);
            }
            else
            {
                Log.d(TAG, "DeleteRecords()");

                Stopwatch sw = new Stopwatch();
                sw.Start();

                DbCommand command = BuildDeleteCommand(sSelection, sSelectionArgs);

                int iRowsAffected = 0;
                if (command != null)
                {
                    iRowsAffected = ExecuteNonQueryWithRetry(command);
                    command.Dispose();

                    sw.Stop();
                    Log.d(TAG, "DeleteRecords() took " + sw.ElapsedMilliseconds + " ms");
                    if (iRowsAffected > 0 && TableChanged != null) { TableChanged(this, new EventArgs()); }
                }
                else
                {
                    Log.d(TAG, "DeleteRecords() failed, invalid command");
                }

                return iRowsAffected;
            }
        }

        /// <summary>
        /// With UseMarkDelete this flags every row as deleted instead of emptying the table.
        /// </summary>
        public int DeleteAllRecords()
        {
            return DeleteRecords(null, null);
        }
        #endregion

        #region Utility Functions
        public static Record ToRecord(DataRow record)
        {
            Record activeRecord = new Record(record);
            return activeRecord;
        }

        /// <summary>
        /// A null table gives a null list and an empty table an empty list, so callers can tell a
        /// failed query from no rows; each Record is built from its DataRow in row order.
        /// </summary>
        public static List<Record> ToRecordList(DataTable records)
        {
            List<Record> Records = null;

            if (records != null)
            {
                Records = new List<Record>();
                if (records.Rows.Count > 0)
                {
                    foreach (DataRow record in records.Rows)
                    {
                        Record activeRecord = new Record(record);
                        Records.Add(activeRecord);
                    }
                }
            }

            return Records;
        }

        /// <summary>
        /// Same null and empty rules as the DataTable overload, for row arrays such as those
        /// DataTable.Select returns.
        /// </summary>
        public static List<Record> ToRecordList(DataRow[] records)
        {
            List<Record> Records = null;

            if (records != null)
            {
                Records = new List<Record>();

                if (records != null && records.Length > 0)
                {
                    foreach (DataRow record in records)
                    {
                        Record activeRecord = new Record(record);
                        Records.Add(activeRecord);
                    }
                }
            }

            return Records;
        }

        /// <summary>
        /// Splits a delimited list such as ';a;b;' through Utility.StringToArray, with the
        /// delimiter passed as a one-character string.
        /// </summary>
        public static String[] ToArray(String sList, char cDelimiter = ';')
        {
            return Utility.StringToArray(sList, cDelimiter.ToString());
        }

        public static List<String> ToList(String sList, char cDelimiter = ';')
        {
            return Utility.StringToList(sList, cDelimiter.ToString());
        }

        /// <summary>
        /// Converts each entry with Convert.ChangeType, so ';3;7;' as List&lt;long&gt; gives {3,
        /// 7}; any empty entry the splitter yields becomes default(T), 0 for numbers. An entry that
        /// does not convert to T throws, and a null result from the splitter gives null.
        /// </summary>
        public static List<T> ToList<T>(String sList, char cDelimiter = ';')
        {
            List<T> listTargetType = null;
            List<String> listTempIds = Utility.StringToList(sList, cDelimiter.ToString());
            if (listTempIds != null)
            {
                listTargetType = new List<T>();
                foreach (String key in listTempIds)
                {
                    if (key == null || key.Length == 0)
                    {
                        listTargetType.Add(default(T));
                    }
                    else
                    {
                        listTargetType.Add((T)Convert.ChangeType(key, typeof(T)));
                    }
                }
            }

            return listTargetType;
        }
        #endregion

        #region Database Initializations
        /// <summary>
        /// Adds columns that the create statement declares but the existing table lacks. The text
        /// after the first '(' is split on commas and the first word of each entry is its column
        /// name: for 'CREATE TABLE T (autoid INTEGER PRIMARY KEY, name TEXT);' the entries are
        /// 'autoid INTEGER PRIMARY KEY' and 'name TEXT', and a missing name column runs 'ALTER
        /// TABLE T ADD name TEXT'. Entries starting with FOREIGN are skipped. VerifyIndexes runs
        /// afterwards whenever a create statement exists.
        /// </summary>
        public void VerifyFields()
        {
            String sTable = GetCreateTable();
            if (sTable == null || sTable.Length == 0)
            {
                return;
            }

            int iColumnStrStart = sTable.IndexOf("(");
            if (iColumnStrStart >= 0)
            {
                String sColumns = sTable.Substring(iColumnStrStart + 1);
                // Stripping repeats until none of the three characters ends the text, so a closing
                // ');' is removed and the last column definition is left whole.
                while (sColumns.EndsWith(")") || sColumns.EndsWith(";") || sColumns.EndsWith(" ")) { sColumns = sColumns.Substring(0, sColumns.Length - 1); }
                String[] columns = sColumns.Split(',');

                Dictionary<String, Boolean> existingColumns = new Dictionary<String, Boolean>();
                DbDataReader cursor = null;
                String[] parts = null;
                String sColumn = null;
                DbCommand dbCommand = CreateCommand("PRAGMA table_info(" + GetTableName() + ")", DBConnection);
                cursor = dbCommand.ExecuteReader();
                while (cursor.Read())
                {
                    existingColumns[(String)cursor["name"]] = true;
                }
                cursor.Close();
                cursor = null;
                dbCommand.Dispose();
                dbCommand = null;

                bool bInSqlTransaction = false;

                foreach (String column in columns)
                {
                    // The trim removes the space after each comma, so the first space-separated
                    // word is the column name.
                    parts = column.Trim().Split(' ');
                    if (parts.Length > 0)
                    {
                        sColumn = parts[0];
                        if (!existingColumns.ContainsKey(sColumn) && !sColumn.StartsWith("FOREIGN", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Log.d(TAG, "Missing Field in " + GetTableName() + ": " + sColumn);
                            // The transaction is opened at the first missing column only, so a
                            // complete table runs no transaction; all ALTER statements then commit
                            // together at the end.
                            if (bInSqlTransaction == false) { BeginTransaction(); bInSqlTransaction = true; }

                            dbCommand = CreateCommand("ALTER TABLE " + GetTableName() + " ADD " + column.Trim(), DBConnection);
                            ExecuteNonQueryWithRetry(dbCommand);
                            dbCommand.Dispose();
                        }
                    }
                }

                if (bInSqlTransaction == true) { CommitTransaction(); }
            }

            VerifyIndexes();
        }

        public void VerifyIndexes()
        {
            DbCommand dbCommand = null;
            DbDataReader cursor = null;
            Dictionary<String, Boolean> existingIndex = new Dictionary<String, Boolean>();
            List<String> listSqlCreateStmts = Indexes;
            List<String> listSqlCreateStmtsMissing = new List<String>();

            Log.d(TAG, "VerifyIndexes()");
            try
            {
                if (listSqlCreateStmts != null && listSqlCreateStmts.Count > 0)
                {
                    //Get our existing indexes
                    dbCommand = CreateCommand("PRAGMA index_list(" + GetTableName() + ")", DBConnection);
                    cursor = dbCommand.ExecuteReader();
                    while (cursor.Read())
                    {
                        existingIndex[(String)cursor["name"]] = true;
                    }
                    cursor.Close();
                    cursor = null;
                    dbCommand.Dispose();
                    dbCommand = null;

                    //Compare everything required, and build a list of what we need to add
                    foreach (String sSqlIndex in listSqlCreateStmts)
                    {
                        //Assumptions: statement is in format: <verb> <index name> on
                        int iStop = sSqlIndex.IndexOf(" on ", StringComparison.InvariantCultureIgnoreCase);
                        if (iStop >= 0)
                        {
                            // Example: 'CREATE UNIQUE INDEX idx_b on T(b)' gives 'CREATE UNIQUE
                            // INDEX idx_b', and the backward scan to the last space leaves
                            // 'idx_b'.
                            String sIndexName = sSqlIndex.Substring(0, iStop).Trim();
                            String sTemp = sIndexName;
                            iStop = sTemp.Length - 1;
                            while (sTemp.Length > 0 && sTemp[iStop] != ' ') { iStop--; }; //Remove bookend statements
                            sTemp = sTemp.Substring(iStop).Trim();

                            if (!existingIndex.ContainsKey(sTemp))
                            {
                                listSqlCreateStmtsMissing.Add(sSqlIndex);
                            }
                        }
                    }

                    //Add any missing index
                    foreach (String sSqlIndex in listSqlCreateStmtsMissing)
                    {
                        Log.d(TAG, "VerifyIndexes() Creating index: " + sSqlIndex);
                        // Only missing statements run, one at a time; a failure stops the
                        // remaining ones and is logged by the catch below.
                        dbCommand = CreateCommand(sSqlIndex, DBConnection);
                        dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "VerifyIndexes()", ex);
            }
        }
        
        /// <summary>
        /// Used for development and testing only, do not use in production code
        /// </summary>
        public virtual void CreateTestRecords(int iCount)
        {
            //Used for testing only
        }

        /// <summary>
        /// Names of the single and multi category columns that GetJoinCategory writes into its join
        /// text; both are null here, so that text only names real columns when a subclass overrides
        /// them.
        /// </summary>
        protected virtual String FieldCategory { get { return null; } }
        protected virtual String FieldCategories { get { return null; } }

        /// <summary>
        /// Builds join text pairing each record with the categories listed in its multi-category
        /// column, matching ';name;' inside the stored list. Because it is an inner join, a record
        /// listed as ';Work;Home;' appears once per category, and a record with no matching
        /// category and a non-empty single category drops out of the result. Deleted categories
        /// (clxdeleted not '0') never match.
        /// </summary>
        public String GetJoinCategory()
        {
            //If category list is null or empty or there is no category for this entry and there is an entry with no name then
            //also show category of "". This can happen if the admin deletes a category or if the category is removed from another 
            //user or if the category is blank.  
            //The "100" is the specialCode that marks the special place holder items such as UNFILED and ALL CATEGORIES
            return " INNER JOIN categories ON ((" + GetTableName() + "." + FieldCategories + " LIKE ('%;' || categories.clxcategory || ';%') " +
                "OR ((" + GetTableName() + "." + FieldCategory + " ='' OR " + GetTableName() + "." + FieldCategory + " IS NULL) " +
                "AND categories.specialCode='" + 100 + "'))  " +
                "AND categories.clxdeleted='0')";
        }

        /// <summary>
        /// Returns null when the table does not implement IContactLinkFields. The LEFT JOIN keeps
        /// records with no linked contact, with null contact columns, and repeats a record once per
        /// contact whose autoid appears as ';id;' in its multi-contact list; ';12;40;' matches
        /// contacts 12 and 40.
        /// </summary>
        public String GetJoinContacts()
        {
            IContactLinkFields contactLinkFields = this as IContactLinkFields;
            if (contactLinkFields == null) { return null; }
            String sMultiContactField = contactLinkFields.GetMultiContactIdsField();

            return " LEFT JOIN contacts ON (" + GetTableName() + "." + sMultiContactField + " LIKE ('%;' || contacts.autoid || ';%'))";
        }

        /// <summary>
        /// Builds a where fragment for records whose multi-category list holds the selected
        /// categories. '-' means unfiled, matched as an empty list, ';' or ';;'. Other names become
        /// 'field LIKE ?' with '%;name;%', joined by AND or OR; empty names are skipped. {'Work',
        /// '-'} with OR gives '(field LIKE ?) OR (length(field)&lt;=0 OR field=? OR field=?)' with
        /// args {'%;Work;%', ';', ';;'}. There are no outer parentheses, so callers combining it
        /// with other conditions must add them. Null or empty inputs return null.
        /// </summary>
        public String GetSelectCategoryFilter(String sMultiCategoryFieldName, List<String> sSelectedCategories, out List<String> listSelectionArgs, bool bRequireAllCategoriesToMatch)
        {
            if (sSelectedCategories == null || sSelectedCategories.Count == 0 || String.IsNullOrEmpty(sMultiCategoryFieldName))
            {
                listSelectionArgs = null;
                return null;
            }

            String sCategorySelection = "";
            List<String> args = new List<String>();
            if (sSelectedCategories.Count == 1 && sSelectedCategories[0].Equals("-")) //Unfiled
            {
                sCategorySelection = "length(" + sMultiCategoryFieldName + ")<=0 OR " + sMultiCategoryFieldName + "=? OR " + sMultiCategoryFieldName + "=?";
                args.Add(";");
                args.Add(";;");
            }
            else
            {
                bool bToUnfiled = false;
                foreach (String s in sSelectedCategories)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (s.Equals("-"))
                        {
                            bToUnfiled = true;
                        }
                        else
                        {
                            if (sCategorySelection.Length > 0)
                            {
                                if (bRequireAllCategoriesToMatch)
                                {
                                    sCategorySelection += " AND ";
                                }
                                else
                                {
                                    sCategorySelection += " OR ";
                                }
                            }
                            sCategorySelection = sCategorySelection + sMultiCategoryFieldName + " LIKE ?";
                            args.Add("%;" + s + ";%");
                        }
                    }
                }

                if (bToUnfiled)
                {
                    sCategorySelection = "(" + sCategorySelection + ") OR (";

                    //Show unfiled
                    sCategorySelection = sCategorySelection + "length(" + sMultiCategoryFieldName + ")<=0 OR " + sMultiCategoryFieldName + "=? OR " + sMultiCategoryFieldName + "=?";
                    args.Add(";");
                    args.Add(";;");

                    sCategorySelection += ")";
                }
            }

            if (args.Count > 0)
            {
                listSelectionArgs = args;
            }
            else
            {
                listSelectionArgs = null;
            }

            return sCategorySelection;
        }

        /// <summary>
        /// Puts category ordering ahead of any existing sort: the special code is sorted opposite
        /// to the requested direction, then names case-insensitively in it. 'DESC' gives
        /// 'categories.specialCode ASC, categories.clxcategory COLLATE NOCASE DESC,
        /// &lt;existing&gt;'. Only the exact text 'ASC' counts as ascending, so 'asc' also sorts
        /// the special code ASC, as a descending request does.
        /// </summary>
        public String GetJoinCategorySort(String sSortExisting, String sSortOrder)
        {
            String sSort = null;

            //Default to ASC
            if (String.IsNullOrEmpty(sSortOrder)) { sSortOrder = "ASC"; }

            String sSortOrderInSpecialCases = sSortOrder.Equals("ASC") ? "DESC" : "ASC"; //If user is sorting by descending need to keep ALL CATEGORIES and UNFILED at top of list, apply an opposite sort to specialCode

            String sCategoriesSort = "categories.specialCode " + sSortOrderInSpecialCases + ", categories.clxcategory COLLATE NOCASE " + sSortOrder;
            if (!String.IsNullOrEmpty(sSortExisting))
            {
                sSort = sCategoriesSort + ", " + sSortExisting;
            }
            else
            {
                sSort = sCategoriesSort;
            }

            return sSort;
        }

        /// <summary>
        /// Sorts by contacts.fullName before any existing sort; the direction argument is defaulted
        /// but not written into the text, so fullName uses SQLite's default ascending order.
        /// </summary>
        public String GetJoinContactsSort(String sSortExisting, String sSortOrder)
        {
            String sSort = null;

            //Default to ASC
            if (String.IsNullOrEmpty(sSortOrder)) { sSortOrder = "ASC"; }

            String sSortOrderInSpecialCases = sSortOrder.Equals("ASC") ? "DESC" : "ASC";

            String sContactsSort = "contacts.fullName";
            if (!String.IsNullOrEmpty(sSortExisting))
            {
                sSort = sContactsSort + ", " + sSortExisting;
            }
            else
            {
                sSort = sContactsSort;
            }

            return sSort;
        }
        
        /// <summary>
        /// Puts the group column first so the rows of one group end up together: group 'status' and
        /// sort 'name DESC' give 'status, name DESC'; a blank group returns the sort unchanged and
        /// a blank sort returns just the group.
        /// </summary>
        public static String AddGroupByToSort(String sSortBy, String sGroupBy)
        {
            if (String.IsNullOrWhiteSpace(sGroupBy))
            {
                return sSortBy;
            }
            
            if (String.IsNullOrWhiteSpace(sSortBy))
            {
                sSortBy = sGroupBy;
                
            }
            else
            {
                sSortBy = sGroupBy + ", " + sSortBy;
            }
            
            return sSortBy;
        }

        /// <summary>
        /// Returns the first entry produced by Utility.StringToArray for the ';'-delimited text, or
        /// null for blank input or no entries.
        /// </summary>
        public static String FirstInList(String sList)
        {
            if (String.IsNullOrWhiteSpace(sList))
            {
                return null;
            }
            
            String[] entries = Utility.StringToArray(sList, ";", true);
            if (entries != null && entries.Length > 0)
            {
                return entries[0];
            }
            
            return null;
        }

        /// <summary>
        /// Wraps the list in ';' at both ends, which the '%;x;%' patterns and IsInList rely on to
        /// match the first and last entries: 'a;b' becomes ';a;b;' and ';a;b;' stays the same. Null
        /// or empty input gives ''.
        /// </summary>
        public static String NormalizeList(String sList)
        {
            String sProcessedList = sList;
            if (sProcessedList != null && sProcessedList.Length > 0)
            {
                if (sProcessedList.StartsWith(";") == false)
                {
                    sProcessedList = ";" + sProcessedList;
                }

                if (sProcessedList.EndsWith(";") == false)
                {
                    sProcessedList = sProcessedList + ";";
                }
            }
            else
            {
                sProcessedList = "";
            }

            return sProcessedList;
        }

        /// <summary>
        /// Joins the entries into the same ';a;b;' form; entries are not trimmed, checked for ';'
        /// or de-duplicated. A null or empty list gives ''.
        /// </summary>
        public static String NormalizeList(List<String> list)
        {
            String sProcessedList = null;
            if (list != null && list.Count > 0)
            {
                foreach (String sEntry in list)
                {
                    if (sProcessedList == null)
                    {
                        sProcessedList = ";";
                    }

                    sProcessedList = sProcessedList + sEntry + ";";
                }
            }
            else
            {
                sProcessedList = "";
            }

            return sProcessedList;
        }

        /// <summary>
        /// Number form of the above: {12, 40} gives ';12;40;'.
        /// </summary>
        public static String NormalizeList(List<long> list)
        {
            String sProcessedList = null;
            if (list != null && list.Count > 0)
            {
                foreach (long lEntry in list)
                {
                    if (sProcessedList == null)
                    {
                        sProcessedList = ";";
                    }

                    sProcessedList = sProcessedList + lEntry + ";";
                }
            }
            else
            {
                sProcessedList = "";
            }

            return sProcessedList;
        }

        /// <summary>
        /// Tests membership by looking for ';entry;' in the normalized list, so '5;12' does not
        /// contain '2' even though the text does. Surrounding ';' on the entry are stripped first.
        /// An empty entry always counts as present, an empty list otherwise contains nothing, and
        /// the comparison is case-sensitive.
        /// </summary>
        public static bool IsInList(String sList, String sEntry)
        {
            if (String.IsNullOrEmpty(sList) && String.IsNullOrEmpty(sEntry)) { return true; }
            if (String.IsNullOrEmpty(sEntry)) { return true; }
            if (String.IsNullOrEmpty(sList)) { return false; }

            while (sEntry.StartsWith(";")) { sEntry = sEntry.Substring(1); }
            while (sEntry.EndsWith(";")) { sEntry = sEntry.Substring(0, sEntry.Length - 1); }
            if (!(sList.StartsWith(";") && sList.EndsWith(";"))) //Normalize if not already normalized
            {
                sList = NormalizeList(sList);
            }
            return (sList.Contains(";" + sEntry + ";"));
        }

        public static bool IsInList(String sList, long lValue)
        {
            return IsInList(sList, lValue.ToString());
        }

        /// <summary>
        /// Appends an entry when it is not already present, ignoring case, and normalizes the
        /// result: '' plus 'Work' gives ';Work;', and ';Work;' plus 'Home' gives ';Work;Home;'.
        /// When the entry is already present, or blank, the list is returned as it came, null
        /// included.
        /// </summary>
        public static String AddToList(String sList, String sEntry)
        {
            if (String.IsNullOrWhiteSpace(sEntry)) { return sList; }

            if (sList == null) { sList = ""; }
            if (!IsInList(sList.ToUpper(), sEntry.ToUpper())) //Case insensitive comparison
            {
                sList = NormalizeList(sList);
                sList += sEntry;
                sList = NormalizeList(sList);
            }

            return sList;
        }

        public static String AddToList(String sList, long lValue)
        {
            return AddToList(sList, lValue.ToString());
        }

        /// <summary>
        /// Compares two lists as sets: order, duplicates and blank entries are ignored and names
        /// compare case-sensitively, so ';a;b;' and 'b;a' are the same while ';a;' and ';A;' are
        /// not. Two blank lists are the same.
        /// </summary>
        public static bool IsListSame(String sList1, String sList2)
        {
            if (String.IsNullOrWhiteSpace(sList1) && String.IsNullOrWhiteSpace(sList2))
            {
                return true;
            }

            //Logic could be improved with sorting and a single loop, but is unlikely to have
            //large categories lists, so keep as multi-loop for simplicity

            List<String> listA = ToList(sList1);
            List<String> listB = ToList(sList2);
            Boolean bSame = true;

            if (listA == null) { listA = new List<String>(); }
            if (listB == null) { listB = new List<String>(); }

            //List1 has item list2 does not
            foreach (var item in listA)
            {
                if (!String.IsNullOrWhiteSpace(item) && !listB.Contains(item))
                {
                    bSame = false;
                    break;
                }
            }

            //List2 has item list1 does not
            foreach (var item in listB)
            {
                if (!String.IsNullOrWhiteSpace(item) && !listA.Contains(item))
                {
                    bSame = false;
                    break;
                }
            }

            return bSame;
        }
        
        /// <summary>
        /// Returns true when the table has no modified column, so callers never add a value under
        /// an empty name; false only when the column exists and the dictionary lacks it. The
        /// create-date check below follows the same rule.
        /// </summary>
        protected virtual bool IsModifiedTimeSet(Dictionary<String, Object> values)
        {
            Boolean bModifiedTimeSet = true;
            String sModifiedField = GetModifiedField();
            if (!String.IsNullOrEmpty(sModifiedField) && !values.ContainsKey(sModifiedField))
            {
                bModifiedTimeSet = false;
            }
            return bModifiedTimeSet;
        }

        protected virtual bool IsCreateDateSet(Dictionary<String, Object> values)
        {
            Boolean bCreateDateSet = true;
            String sCreateDateField = GetCreateDateField();
            if (!String.IsNullOrEmpty(sCreateDateField) && !values.ContainsKey(sCreateDateField))
            {
                bCreateDateSet = false;
            }
            return bCreateDateSet;
        }

        Dictionary<String, Object> _DefaultValues;
        public Dictionary<String, Object> DefaultValues
        {
            get
            {
                if (_DefaultValues == null)
                {
                    Dictionary<String, Object> dictDefaultValues = new Dictionary<string, object>();
                    String sFieldName = null;
                    Object oValue = null;
                    String sFieldType = null;

                    //Only include our matching fields
                    String[] fields = GetFields();
                    List<String> listFields = new List<String>();
                    listFields.AddRange(fields);

                    using (DbCommand dbCommand = CreateCommand("PRAGMA table_info(" + GetTableName() + ")", DBConnection))
                    {
                        using (DbDataReader cursor = dbCommand.ExecuteReader())
                        {
                            while (cursor.Read())
                            {
                                sFieldName = cursor["name"] as String;
                                if (!String.IsNullOrEmpty(sFieldName))
                                {
                                    if (listFields.Contains(sFieldName) && !sFieldName.Equals(GetIDField(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        //Process the types and convert to SQLite standards
                                        sFieldType = cursor["type"] as String;
                                        oValue = cursor["dflt_value"];
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(sFieldType))
                                            {
                                                //INTEGER affinity							
                                                if ((sFieldType.Equals("INTEGER") || sFieldType.Equals("INTEGET")))
                                                {
                                                    if (oValue is String)
                                                    {
                                                        oValue = long.Parse(((String)oValue).Replace(" ", ""));
                                                    }
                                                }
                                                else if (sFieldType.Equals("TEXT") || sFieldType.Equals("BLOB"))//TEXT affinity, BLOB affinity						
                                                {
                                                    if (oValue is String)
                                                    {
                                                        if (((String)oValue).Equals("''"))
                                                        {
                                                            oValue = "";
                                                        }
                                                        //else we leave oValue as is
                                                    }
                                                }
                                                else if (sFieldType.Equals("REAL") && oValue is String) //REAL affinity	
                                                {
                                                    oValue = double.Parse((String)oValue);
                                                }

                                                dictDefaultValues.Add(sFieldName, oValue);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.e(TAG, "DefaultValues failed to convert to type " + sFieldType + ": " + oValue, ex);
                                        }
                                    }
                                }
                            }

                            cursor.Close();
                        }
                    }

                    _DefaultValues = dictDefaultValues;
                }

                return _DefaultValues;
            }
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Only drops the references to the connection and transaction; neither is closed or
        /// disposed here. Afterwards the Build*Command methods return null, so reads give null and
        /// writes 0 rows.
        /// </summary>
        public void Dispose()
        {
            _DBConnection = null;
            Transaction = null;
        }
        #endregion

        /// <summary>
        /// Runs DROP TABLE through the busy retry; since the statement has no IF EXISTS, a missing
        /// table raises a SQLite error that reaches the caller.
        /// </summary>
        public void DeleteTable()
        {
            using (DbCommand dbCommand = CreateCommand("DROP TABLE " + GetTableName(), DBConnection))
            {
                ExecuteNonQueryWithRetry(dbCommand);
            }
        }

        /// <summary>
        /// Runs GetCreateTable() as written, so whether an existing table is an error depends on
        /// that statement.
        /// </summary>
        public void CreateTable()
        {
            using (DbCommand dbCommand = CreateCommand(GetCreateTable(), DBConnection))
            {
                ExecuteNonQueryWithRetry(dbCommand);
            }
        }
        
        /// <summary>
        /// Returns field, but truncated to length specified
        /// </summary>
        public static String NotelineField(String sNoteField, int iLength)
        {
            // NotelineField('note', 80) gives 'substr(note, 1, 80) AS noteline'; substr counts
            // from 1, so this keeps the first iLength characters, and BuildSelectCommand leaves
            // fields starting with substr unqualified when joining.
            return "substr(" + sNoteField + ", 1, " + iLength + ") AS noteline";
        }

        protected void BeginTransaction()
        {
            DB.BeginTransaction();

            //* Isolation 
            //No explicit database lock statement or command needed. By default, SQLite implements full serializable isolation --
            //see figure 1 in SQLite Isolation for a list of hazards which are prevented in this way.
            
            //* Lock timeout period 
            //Each database connection has a default busy timeout of 0 milliseconds. 
            //The timeout period can be changed by sqlite3_busy_timeout() and the current setting can be queried by sqlite3_db_config().
            
            //* Lock acquisition
            //Waiting reader/writer connections just retry their request (after the current busy-timeout period).
            //* Generating SQLITE_BUSY 
            //If the busy timeout period expires and there is still a conflicting read/write lock, SQLITE_BUSY is returned.
            //* Deadlocks 
            //SQLite does not currently check for mutual deadlocks of read/write locks or transactions. But retry and timeout mechanisms may generate timeout errors in these cases.

        }

        protected void CommitTransaction()
        {
            DB.CommitTransaction();
        }

        protected void CancelTransaction()
        {
            DB.CancelTransaction();
        }

        public Type GetFieldType(String sFieldName)
        {
            if (FieldNameToType == null)
            {
                Dictionary<String, Type> dictFieldNameToType = new Dictionary<string, Type>();
                String sFieldName2 = null;
                String sFieldType = null;
                Type type = null;

                using (DbCommand dbCommand = CreateCommand("PRAGMA table_info(" + GetTableName() + ")", DBConnection))
                {
                    using (DbDataReader cursor = dbCommand.ExecuteReader())
                    {
                        while (cursor.Read())
                        {
                            sFieldName2 = cursor["name"] as String;
                            sFieldType = cursor["type"] as String;

                            //Process the types and convert to SQLite standards
                            if (!String.IsNullOrEmpty(sFieldType))
                            {
                                if (sFieldType.Equals("INTEGER") || sFieldType.Equals("INTEGET"))//INTEGER affinity							
                                {
                                    type = typeof(long);
                                }
                                else if (sFieldType.Equals("TEXT") || sFieldType.Equals("BLOB"))//TEXT affinity, BLOB affinity						
                                {
                                    type = typeof(String);
                                }
                                else if (sFieldType.Equals("REAL"))//REAL affinity	
                                {
                                    type = typeof(double);
                                }
                                //NUMERIC affinity
                                else
                                {
                                    type = typeof(String);
                                }

                                dictFieldNameToType[sFieldName2] = type;
                                dictFieldNameToType[sFieldName2.ToUpper()] = type; //For case insensitive
                            }
                        }

                        cursor.Close();
                    }
                }

                FieldNameToType = dictFieldNameToType;
            }

            if (FieldNameToType.ContainsKey(sFieldName.ToUpper()))
            {
                return FieldNameToType[sFieldName.ToUpper()];
            }
            else
            {
                return typeof(String);
            }
        }
        
        /// <summary>
        /// Use on fields that have been encrypted and we need to strip the emoji
        /// DO NOT use on fields that are unencrypted (doing so is actually slower)
        /// mainly this is intended for the following fields: contacts.name, contacts.displayText
        /// </summary>
        public static String StripEmojiField(String sField)
        {
            // Wraps the field in a call to the SQL function StripEmoji only when App.DB exists, is
            // open and reports custom functions; otherwise the field text is returned unchanged so
            // the query can still run.
            if (App.DB == null || !App.DB.IsCustomFunctionsSupported || !App.DB.IsOpen)
            {
                return sField;
            }

            return "StripEmoji(" + sField + ")";
        }
        
        /// <summary>
        /// Called events, membership, etc have emoji converted to letters A, P, M, etc,
        /// call this function to strip those
        /// DO NOT use on fields that are unencrypted (doing so is actually slower)
        /// mainly this is intended for the following fields: contacts.name, contacts.displayText
        /// </summary>
        public static String StripActivityTypeField(String sField)
        {
            if (App.DB == null || !App.DB.IsCustomFunctionsSupported || !App.DB.IsOpen)
            {
                return sField;
            }

            return "StripActivityType(" + sField + ")";
        }

        /// <summary>
        /// Use on fields that have been encrypted and we need to strip the emoji
        /// DO NOT use on fields that are unencrypted (doing so is actually slower)
        /// mainly this is intended for the following fields: contacts.name, contacts.displayText
        /// </summary>
        public static String StripEmojiAndActivityTypeField(String sField)
        {
            // Activity-type stripping is added only when the CRM style is ActivityTypeEmoji or
            // ActivityType and UseEmojisForActivityTypes is on; then the result is
            // 'StripActivityType(StripEmoji(field))', otherwise just the emoji wrapper, and the
            // same App.DB check as StripEmojiField applies first.
            if (App.DB == null || !App.DB.IsCustomFunctionsSupported || !App.DB.IsOpen)
            {
                return sField;
            }

            Boolean bUseEmojisForActivityTypes = false;
            if (App.Prefs != null)
            {
                AppPrefs.CRMStyleOption option = App.Prefs.App.CRMStyle;
                if (option == AppPrefs.CRMStyleOption.ActivityTypeEmoji || option == AppPrefs.CRMStyleOption.ActivityType)
                { 
                    if (App.Prefs.Events.UseEmojisForActivityTypes)
                    {
                        bUseEmojisForActivityTypes = true;
                    }
                }
            }

            if (!bUseEmojisForActivityTypes)
            {
                return StripEmojiField(sField);
            }
            else
            {
                return StripActivityTypeField(StripEmojiField(sField));
            }

        }

        public static String StripGroupField(String sField)
        {
            // Same availability rule as StripEmojiField, wrapping the field in StripGroup.
            if (App.DB == null || !App.DB.IsCustomFunctionsSupported || !App.DB.IsOpen)
            {
                return sField;
            }

            return "StripGroup(" + sField + ")";
        }
        
        private String RecordsToFieldList(DbDataReader records)
        {
            // Comma-joins the reader's column names in order, such as 'autoid,name'; this string
            // is the key of DictionaryFieldsToClone, so two results share a cached layout only
            // when their names and order match exactly.
            String sFieldList = "";

            for (int i = 0; i < records.FieldCount; i++)
            {
                String sName = records.GetName(i);
                if (sFieldList.Length > 0) { sFieldList = sFieldList + ","; }
                sFieldList = sFieldList + sName;
            }

            return sFieldList;
        }
        
        /// <summary>
        /// Turns a data reader into a DataTable. With no rows and no forced columns it returns an
        /// empty table without columns. Otherwise it tries the layout cached for the same column
        /// list, checking each type against the reader; failing that, it builds columns from
        /// GetSchemaTable for a SqliteDataReader, loads rows with DataTable.Load and caches an
        /// empty clone. An ArgumentException while a cached layout was in use drops that layout and
        /// runs the method again. Returns null when the query was cancelled.
        /// </summary>
        private DataTable ToDataTable(DbDataReader records, CancelQueryRequestInfo cancelRequestInfo = null, bool bAlwaysRequireColumns = false)
        {
            DataTable newDataTable = new DataTable();
            Boolean bForceRowByRow = false;
            Stopwatch st = new Stopwatch();
            Boolean bCanGetColumnSchema = records.CanGetColumnSchema(); //More efficient to call this function once, than GetColumnSchema().Count() or RecordsToFieldList()
            Boolean bUsedClonedDataTable = false;
            String sFieldList = null;

            try
            {
                if (DB.IsOneConnectionPerRequest) { bCanGetColumnSchema = false; } // This logic causes issues with multi-threaded Database access

                st.Start();
                // bAlwaysRequireColumns overrides this early exit, so a lookup by id with no match
                // still builds its columns and the later steps run with no rows.
                if (records.HasRows == false && !bAlwaysRequireColumns)
                {
                    st.Stop();
                    Log.d(TAG, "ToDataTable() no rows (" + st.ElapsedMilliseconds + " ms)");
                    return newDataTable; //If no rows return a blank table. This also prevents a null reference when retrieving columns.
                }

                //Check cached table layouts first
                Boolean bCachedSchema = false;
                // The field list is only computed when schema access is allowed, so in per-request
                // mode the cache is neither read nor written.
                if (bCanGetColumnSchema)
                {
                    sFieldList = RecordsToFieldList(records);
                    bCachedSchema = DictionaryFieldsToClone.ContainsKey(sFieldList);
                    if (bCachedSchema)
                    {
                        Log.d(TAG, "ToDataTable() Using clone");
                        int i = 0;
                        int j = 0;

                        try
                        {
                            DataTable newDataTableClone = DictionaryFieldsToClone[sFieldList].Clone();
                            // Types are compared by position, so a result whose column at index i
                            // comes back with a different type drops the cached layout and falls
                            // through to building columns.
                            for (i = 0; i < records.FieldCount; i++)
                            {
                                Type typeRecords = records.GetFieldType(i);
                                String sColumnName = records.GetName(i);
                                Type typeClone = newDataTableClone.Columns[i].DataType;
                                if (!typeRecords.Equals(typeClone))
                                {
                                    //Fall back if types differ, if unique index is created between types the clone dataset will throw errors
                                    Log.d(TAG, "ToDataTable() Column type differs in clone, not using clone");
                                    DictionaryFieldsToClone.Remove(sFieldList);
                                    newDataTableClone = null;
                                    break;
                                }
                            }

                            if (newDataTableClone != null)
                            {
                                bUsedClonedDataTable = true;
                                newDataTable = newDataTableClone;
                                if (records.HasRows)
                                {
                                    while (records.Read())
                                    {
                                        i = 0;
                                        j = 0;
                                        DataRow row = newDataTable.NewRow();
                                        foreach (DataColumn column in newDataTable.Columns)
                                        {
                                            j++;
                                            // Values are copied by column name from the current
                                            // reader row; a failure here is caught below, which
                                            // removes the cached layout and continues with the
                                            // column-building path.
                                            row[column.ColumnName] = records[column.ColumnName];
                                        }
                                        newDataTable.Rows.Add(row);
                                    }
                                }

                                return newDataTable;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.d(TAG, "ToDataTable() Cloning failed, using non-clone logic", ex);
                            DictionaryFieldsToClone.Remove(sFieldList);
                        }
                    }
                }

                //SQLite is typeless so need to determine datatypes or type of each column
                //we can get this from DataTable.DataTypeName or DbDataReader.GetDataTypeName() which
                //gives the datatype as declared in the table schema or PRAGMA

                //Columns provide better logic to create the columns
                if ((records is SqliteDataReader) || bForceRowByRow)
                {
                    //Try to determine the data type based on the underlying SQLite database type
                    try
                    {
                        // Names already added are skipped, because a join can return the same
                        // column name from both tables; the first occurrence defines the column.
                        Dictionary<String, bool> dictAddedColumns = new Dictionary<String, bool>();

                        //This appears to be the standard to get schema for the result columns
                        DataTable recordsSchema = records.GetSchemaTable();

                        foreach (DataRow recordSchema in recordsSchema.Rows)
                        {
                            //Exit if user cancelled query
                            if (cancelRequestInfo != null && cancelRequestInfo.Canceling) { break; }

                            //In order to add our column to the DataTable we need the following information
                            String sColumnName = recordSchema["ColumnName"] as String;
                            String sDataType = recordSchema["DataTypeName"] as String;
                            Type type = recordSchema["DataType"] as Type;

                            Boolean bIsPrimaryKey = recordSchema.GetBool("IsKey");
                            Boolean bIsAutoincrement = recordSchema.GetBool("IsAutoIncrement");
                            Boolean bIsExpression = recordSchema.GetBool("IsExpression");
                            Boolean bIsUnique = recordSchema.GetBool("IsUnique");
                            Boolean bIsNotNull = recordSchema.GetBool("AllowDBNull");
                            
                            //If JOIN query, then duplicate columns will exist across multiple tables
                            if (!dictAddedColumns.ContainsKey(sColumnName))
                            {
                                dictAddedColumns[sColumnName] = true;

                                DataColumn column = new DataColumn();
                                column.DataType = type;
                                column.ColumnName = sColumnName;
                                // AutoIncrement is copied only for key or unique columns, and
                                // AllowDBNull is the schema's AllowDBNull value or true for
                                // expressions, so computed columns such as count(*) accept null.
                                if (bIsUnique || bIsPrimaryKey) { column.AutoIncrement = bIsAutoincrement; }
                                column.AllowDBNull = (bIsNotNull ? true : bIsExpression);
                                column.Unique = bIsUnique;

                                //The SQLite native strings for datatypes don't match C#, for example Integer should be a long
                                column.DataType = ToColumnType(sDataType, type);

                                //Expressions reported as Int32 (such as max(autoid)) are stored as object
                                if (bIsExpression && type == typeof(Int32))
                                {
                                    column.DataType = typeof(object);
                                }

                                //No length is reported for text fields, so remove the limit
                                if (type == typeof(String))
                                {
                                    column.MaxLength = -1;
                                }
                                
                                newDataTable.Columns.Add(column);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A schema failure is logged together with the schema table itself, and
                        // the method then continues to Load with whatever columns were added.
                        Log.e(TAG, "ToDataTable() building column schema", ex);
                        DataTable recordsSchema = records.GetSchemaTable();
                        LogRecords(recordsSchema);
                    }

                    //If forced to row by row, then no need to call Load()
                    if (bForceRowByRow)
                    {
                        while (records.Read())
                        {
                            //Exit if user cancelled query
                            if (cancelRequestInfo != null && cancelRequestInfo.Canceling) { break; }

                            DataRow row = newDataTable.NewRow();
                            for (int j = 0; j < newDataTable.Columns.Count; j++)
                            {
                                row[j] = records[j];
                            }
                            newDataTable.Rows.Add(row);
                        }
                    }
                }
                
                //Load data if we haven't done so row by row
                if (!bForceRowByRow)
                {
                    //Exit if user cancelled query
                    if (cancelRequestInfo == null || cancelRequestInfo.Canceling == false)
                    {
                        // On a fresh table PreserveChanges just adds the rows;
                        // ToDataTableErrorHandler sets Continue, so a value that does not fit its
                        // column is logged instead of stopping the load.
                        newDataTable.Load(records, LoadOption.PreserveChanges, ToDataTableErrorHandler);
                        if (bCanGetColumnSchema)
                        {
                            // Only a layout built fresh is cached, taken from the table after
                            // loading, so the cache keeps the column types that came out of Load.
                            if (bCachedSchema == false) { DictionaryFieldsToClone[sFieldList] = newDataTable.Clone(); }
                        }
                    }
                }

                st.Stop();
                Log.d(TAG, "ToDataTable() took " + st.ElapsedMilliseconds + "ms");
            }
            catch (Exception ex)
            {
                Log.d(TAG, "ToDataTable() Error");
                if (newDataTable != null)
                {
                    // On any error, the row and column errors already recorded in the table are
                    // logged before the exception itself.
                    DataRow[] errors = newDataTable.GetErrors();
                    foreach (DataRow row in errors)
                    {
                        if (row.HasErrors)
                        {
                            Log.d(TAG, "Row Error: " + row.RowError);
                            foreach (DataColumn column in row.GetColumnsInError())
                            {
                                Log.d(TAG, "  Column Error: " + column.ColumnName + ": " + row.GetColumnError(column));
                            }
                        }
                    }
                }

                Log.e(TAG, "ToDataTable()", ex);

                if (ex is ArgumentException)
                {
                    //Error due to value different than what clone data type supports, example using clone with different aggregate value types
                    if (bUsedClonedDataTable)
                    {
                        //Remove from clone dictionary and try again
                        Log.d(TAG, "ToDataTable() Removing clone from dictionary and trying again");
                        // The cached layout is removed before retrying, so the second attempt
                        // builds columns from the schema and cannot fall back into the same clone
                        // again.
                        if (DictionaryFieldsToClone.ContainsKey(sFieldList))
                        {
                            DictionaryFieldsToClone.Remove(sFieldList);
                        }

                        //Try again
                        newDataTable = ToDataTable(records, cancelRequestInfo, bAlwaysRequireColumns);
                    }
                }
            }

            //Exit if user cancelled query
            if (cancelRequestInfo != null && cancelRequestInfo.Canceling)
            {
                newDataTable = null;
            }

            return newDataTable;
        }

        /// <summary>
        /// The column type for a declared SQLite type; any other declared type keeps the reader's type.
        /// </summary>
        private static Type ToColumnType(String sDataType, Type type)
        {
            // Matches exact, case-sensitive names only: 'integer' or 'VARCHAR(10)' keep the
            // reader's type, as does a null declared type.
            if (sDataType == null)
            {
                //Don't change
            }
            else if (sDataType.Equals("INTEGER") || sDataType.Equals("INTEGET"))//INTEGER affinity							
            {
                type = typeof(long);
            }
            else if (sDataType.Equals("TEXT"))//TEXT affinity						
            {
                type = typeof(string);
            }
            else if (sDataType.Equals("BLOB"))//BLOB affinity, the reader gives the bytes						
            {
                type = typeof(byte[]);
            }
            else if (sDataType.Equals("REAL"))//REAL affinity	
            {
                type = typeof(double);
            }
            return type;
        }

        /// <summary>
        /// Logs each column whose incoming value has a different runtime type than the column, then
        /// sets Continue so DataTable.Load carries on with the remaining rows.
        /// </summary>
        private void ToDataTableErrorHandler(Object sender, FillErrorEventArgs e)
        {
            Log.d(TAG, "ToDataTableErrorHandler: " + e.Errors + ", " + e, true);

            int iCols = e.DataTable.Columns.Count;
            DataColumn column = null;
            Object obj = null;
            for (int i = 0; i < iCols; i++)
            {
                column = e.DataTable.Columns[i];
                if (e.Values != null && e.Values.Length > i)
                {
                    obj = e.Values[i];
                    if (obj != null && (!(obj is DBNull)) && column.DataType != obj.GetType())
                    {
                        Log.d(TAG, "Expected type for column: " + column.ColumnName + " = " + (obj.GetType()) + " (" + column.DataType + ")", true);
                    }
                }
            }

            e.Continue = true;
        }

        private DbCommand CreateCommand(String sQuery, DbConnection db, DbTransaction transaction = null)
        {
            DbCommand cmd = db.CreateCommand();
            cmd.Connection = db;
            cmd.CommandText = sQuery;
            if (transaction != null)
            {
                cmd.Transaction = transaction;
            }

            return cmd;
        }
        
        private static String ReplaceParameterWithNumber(String sSelection)
        {
            // Numbers from 1 and discards the next free number, which the callers of this form do
            // not need because no further placeholders follow in the same command.
            int iNextNumber = 0;
            return ReplaceParameterWithNumber(sSelection, 1, out iNextNumber);
        }


        /// <summary>
        /// Given a list of unnumbered parameters "?, ?, ?" replaces them with Numbered parameters "?1, ?2, ?3"
        /// </summary>
        private static String ReplaceParameterWithNumber(String sSelection, int iStartNumber, out int iNextNumber)
        {
            // Replaces every ? in order, starting at iStartNumber (at least 1), and reports the
            // next unused number: 'a=? AND b=?' from 3 gives 'a=?3 AND b=?4' with next 5. Each
            // search resumes after the ? just written, so the inserted digits are never read as
            // placeholders. The input must hold bare ? only, since text already numbered like '?1'
            // would become '?11'. Empty input is returned as is with next 1.
            if (String.IsNullOrEmpty(sSelection))
            {
                iNextNumber = 1;
                return sSelection;
            }

            int iNumber = iStartNumber;
            int iFindIndex = 0;
            if (iNumber < 1) { iNumber = 1; }
            iFindIndex = sSelection.IndexOf("?");
            while (iFindIndex >= 0)
            {
                sSelection = sSelection.Substring(0, iFindIndex) + "?" + iNumber + sSelection.Substring(iFindIndex + 1);
                iFindIndex = sSelection.IndexOf("?", iFindIndex + 1); //Find next entry
                iNumber++;
            }

            iNextNumber = iNumber;
            return sSelection;
        }

        /// <summary>
        /// Column metadata cached by LoadColumnDefinitions; ColumnDefinitions fills it on first use
        /// and GetEmptyTable reads it.
        /// </summary>
        List<ColumnInfo> _ColumnsDefinitions;

        public void LoadColumnDefinitions()
        {
            _ColumnsDefinitions = new List<ColumnInfo>();
            using (DbCommand dbCommand = CreateCommand("PRAGMA table_info(" + GetTableName() + ")", DBConnection))
            {
                using (DbDataReader cursor = dbCommand.ExecuteReader())
                {
                    String sColumnName2 = null;
                    String sFieldType = null;
                    Type dataType = null;
                    Object oDefaultValue;
                    ColumnInfo columnInfo = null;
                    bool bAllowDBNull = false;
                    bool bIsUnique = false;

                    while (cursor.Read())
                    {
                        sColumnName2 = cursor["name"] as String;
                        sFieldType = cursor["type"] as String;
                        oDefaultValue = cursor["dflt_value"];
                        bAllowDBNull = ((long)cursor["notnull"] == 0);
                        bIsUnique = ((long)cursor["pk"] == 1);

                        //Process the types and convert to SQLite standards
                        if (!String.IsNullOrEmpty(sFieldType))
                        {
                            if (sFieldType.Equals("INTEGER") || sFieldType.Equals("INTEGET"))//INTEGER affinity							
                            {
                                dataType = typeof(long);
                                sFieldType = "INTEGER";
                            }
                            else if (sFieldType.Equals("TEXT") || sFieldType.Equals("BLOB"))//TEXT affinity, BLOB affinity						
                            {
                                dataType = typeof(String);
                            }
                            else if (sFieldType.Equals("REAL"))//REAL affinity	
                            {
                                dataType = typeof(double);
                            }
                            //NUMERIC affinity
                            else
                            {
                                dataType = typeof(String);
                            }

                            columnInfo = new ColumnInfo();
                            columnInfo.ColumnName = sColumnName2;
                            columnInfo.FieldTypeAsString = sFieldType;
                            columnInfo.DataType = dataType;
                            columnInfo.DefaultValue = oDefaultValue;
                            columnInfo.AllowDBNull = bAllowDBNull;
                            columnInfo.IsUnique = bIsUnique;

                            _ColumnsDefinitions.Add(columnInfo);
                        }
                    }

                    cursor.Close();
                }
            }
        }

        /// <summary>
        /// Loads the definitions on first use only; call LoadColumnDefinitions to pick up columns
        /// added later, for example by VerifyFields.
        /// </summary>
        public List<ColumnInfo> ColumnDefinitions
        {
            get
            {
                if (_ColumnsDefinitions == null)
                {
                    LoadColumnDefinitions();
                }
                return _ColumnsDefinitions;
            }
        }

        /// <summary>
        /// Fixed-length form: Random.Next(n, n) returns n, so the result has exactly iLength
        /// characters.
        /// </summary>
        protected String CreateRandomString(Random random, int iLength, bool bIncludeSpace, bool bIncludeCRLF)
        {
            return CreateRandomString(random, iLength, iLength, bIncludeSpace, bIncludeCRLF);
        }

        /// <summary>
        /// Test-data helper. The length comes from Random.Next, whose upper bound is exclusive, so
        /// (3, 6) gives 3 to 5 characters. Lowercase letters fill the string; with bIncludeSpace a
        /// space falls at position 4 to 7 and then every 4 to 7 characters, and with bIncludeCRLF a
        /// '\r\n' pair starts at 15 to 24 and the next starts 15 to 24 characters after each '\n'.
        /// Invalid bounds or a null Random give ''.
        /// </summary>
        protected String CreateRandomString(Random random, int iMinLength, int iMaxLength, bool bIncludeSpace, bool bIncludeCRLF)
        {
            if (iMinLength < 0 || iMaxLength <= 0 || iMinLength > iMaxLength)
            {
                return "";
            }

            if (random == null)
            {
                return "";
            }

            String sResults = "";
            int iSpaceLocation = -1;
            int iCRLFLocation = -1;

            char c;
            int iLength = random.Next(iMinLength, iMaxLength);
            if (bIncludeSpace) { iSpaceLocation = random.Next(4, 8); }
            if (bIncludeCRLF) { iCRLFLocation = random.Next(15, 25); }
            for (int i = 0; i < iLength; i++)
            {
                if (bIncludeSpace && i == iSpaceLocation)
                {
                    sResults += " ";
                    iSpaceLocation = i + random.Next(4, 8);
                }
                else if (bIncludeCRLF && (i == iCRLFLocation || i == iCRLFLocation + 1))
                {
                    if (i == iCRLFLocation)
                    {
                        sResults += "\r";
                    }
                    else
                    {
                        sResults += "\n";
                        iCRLFLocation = i + random.Next(15, 25);
                    }
                }
                else
                {
                    c = (char)('a' + random.Next(0, 26));
                    sResults += c;
                }
            }

            return sResults;
        }

        /// <summary>
        /// Subclasses return their CREATE INDEX statements here; each must name the index as the
        /// last word before ' on ' for VerifyIndexes to find it, and the null default makes
        /// VerifyIndexes do nothing.
        /// </summary>
        public virtual List<string> Indexes
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Given the complexities of joined SQLite tables, and lack of reliable methods to identify this,
        /// simply extract all words, and add tablename before entry. This will still work for non-join queries
        /// </summary>
        private String AddTableNameToQueryFields(String sSelection)
        {
            // Prefixes every word matching a GetFields() name, ignoring case, with the table name
            // unless it already contains a dot. A word is a run of letters and digits, with dots
            // allowed after its first character. With table T and fields {name, autoid}, 'name
            // LIKE ? AND contacts.autoid=?' becomes 'T.name LIKE ? AND contacts.autoid=?'.
            // Matching words inside quoted literals are prefixed too; values bound through ? are
            // not touched.
            if (String.IsNullOrWhiteSpace(sSelection))
            {
                return sSelection;
            }

            String sTableName = GetTableName();

            //Consider any in plus any user added fields
            String[] fields = GetFields();
            Dictionary<String, bool> dictFields = new Dictionary<string, bool>();
            foreach (String field in fields)
            {
                dictFields[field.ToUpper()] = true;
            }

            String processedSelection = "";
            int i = 0, iStop = 0;
            int j = 0;

            iStop = sSelection.Length;

            for (i = 0; i < iStop; i++)
            {
                if (char.IsLetterOrDigit(sSelection[i]))
                {
                    for (j = i; j < iStop && (char.IsLetterOrDigit(sSelection[j]) || sSelection[j] == '.'); j++)
                    {
                    }

                    String sWord = sSelection.Substring(i, j - i);
                    if (dictFields.ContainsKey(sWord.ToUpper()) && !sWord.Contains("."))
                    {
                        sWord = sTableName + "." + sWord;
                    }
                    processedSelection = processedSelection + sWord;
                    // j stops at the first character after the word, so i is set just before it
                    // and the loop's increment resumes there.
                    i = j - 1;
                }
                else
                {
                    processedSelection = processedSelection + sSelection[i];
                }
            }

            return processedSelection;
        }

        private void CheckLock(Object obj, String sName)
        {
        }
        
        private void LogLock(String sName, Boolean bLocked)
        {
        }

        /// <summary>
        /// Counts records whose modified time is strictly after dtModified, converted to UTC epoch
        /// milliseconds. It uses the 'count(*)' path, so rows marked deleted are not counted;
        /// tables without a modified column report 0.
        /// </summary>
        public long CountChanges(DateTime dtModified)
        {
            if (String.IsNullOrWhiteSpace(GetModifiedField()))
            {
                return 0; //Table doesn't track modified time
            }
            
            return GetRecordCount(GetModifiedField() + ">?", new String[] { ToDateTime(dtModified).ToString() });
        }

        /// <summary>
        /// Permanently removes rows already marked deleted whose modified time is before the
        /// cutoff. DateTime.MinValue or MaxValue, or a table without a modified column, drops the
        /// time test, so every marked row is removed. The call below passes false for bMarkDeleted
        /// so the rows are really deleted instead of being marked again.
        /// </summary>
        public void RemoveRecordsMarkedDeleted(DateTime dtDeleteTimeAndOlder)
        {
            if (String.IsNullOrEmpty(GetDeletedField()))
            {
                return; //Delete mark not supported
            }

            if (!UseMarkDelete)
            {
                return; //Based on user preference, desktop clients should not be asking the server to track the deleted state, so don't check for mark deletes
            }

            Log.d(TAG, "RemoveRecordsMarkedDeleted(" + dtDeleteTimeAndOlder + ")");
            String sSelection = null;
            List<String> listSelectionArgs = new List<string>();

            sSelection = GetDeletedField() + "=?";
            listSelectionArgs.Add("1");

            //Add Time test -> Should always be included
            if (dtDeleteTimeAndOlder != DateTime.MinValue && dtDeleteTimeAndOlder != DateTime.MaxValue && !String.IsNullOrWhiteSpace(GetModifiedField()))
            {
                sSelection = sSelection + " AND " + GetModifiedField() + "<?";
                listSelectionArgs.Add(ToDateTime(dtDeleteTimeAndOlder).ToString());
            }

            this.DeleteRecords(sSelection, listSelectionArgs.ToArray(), false);
        }

        /// <summary>
        /// Clears the deleted flag on marked rows and stamps them modified now, so they count as
        /// changed. Optional filters: modified at or after dtDeleteTimeAndLater (dropped for
        /// MinValue, MaxValue or no modified column) and, for IUserIDField tables with a positive
        /// user id, that user's rows plus unassigned rows with user 0 when bIncludeUnassigned is
        /// set; user 7 with unassigned adds ' AND (user=? OR user=?)' with args '7', '0'. Returns
        /// the number restored.
        /// </summary>
        public virtual int RestoreDeletedRecords(DateTime dtDeleteTimeAndLater, long lUserID, bool bIncludeUnassigned)
        {
            if (String.IsNullOrEmpty(GetDeletedField()))
            {
                return 0; //Delete mark not supported
            }

            if (!UseMarkDelete)
            {
                return 0; //Based on user preference, desktop clients should not be asking the server to track the deleted state, so don't check for mark deletes
            }

            Log.d(TAG, "RestoreDeletedRecords(" + dtDeleteTimeAndLater + ")");
            String sSelection = null;
            List<String> listSelectionArgs = new List<string>();

            //Specifying this selection isn't required since records marked deleted would also have a .autoid. However it might be faster
            sSelection = GetDeletedField() + "=?";
            listSelectionArgs.Add("1");
            
            //Add Time test -> Should always be included
            if (dtDeleteTimeAndLater != DateTime.MinValue && dtDeleteTimeAndLater != DateTime.MaxValue && !String.IsNullOrWhiteSpace(GetModifiedField()))
            {
                sSelection = sSelection + " AND " + GetModifiedField() + ">=?";
                listSelectionArgs.Add(ToDateTime(dtDeleteTimeAndLater).ToString());
            }

            //Add User test -> Only needed filter to user -> Not needed for server, since server has no filter to user and effectively always sets back to admin
            if (lUserID > 0 && this is IUserIDField)
            {
                IUserIDField useridTable = this as IUserIDField;
                
                if (bIncludeUnassigned)
                {
                    sSelection = sSelection + " AND (" + useridTable.GetUserIDField() + "=? OR " + useridTable.GetUserIDField() + "=?)";
                }
                else
                {
                    sSelection = sSelection + " AND " + useridTable.GetUserIDField() + "=?";
                }
                listSelectionArgs.Add(lUserID.ToString());
                if (bIncludeUnassigned)
                {
                    listSelectionArgs.Add("0");
                }
            }

            Dictionary<String, Object> values = new Dictionary<String, Object>();
            values[GetDeletedField()] = 0L;
            if (!String.IsNullOrWhiteSpace(GetModifiedField()))
            {
                values[GetModifiedField()] = ToDateTime(DateTime.Now);
            }

            int iRowsAffected = UpdateRecords(sSelection, listSelectionArgs.ToArray(), values);
            Log.d(TAG, "RestoreDeleteRecords() restored " + iRowsAffected.ToString() + " records");

            return iRowsAffected;
        }

        /// <summary>
        /// No values means unchanged and an id of 0 or less means a new record and so changed; an
        /// id that finds no row, including a mark-deleted one, reports unchanged.
        /// </summary>
        public bool IsChanged(long lID, Dictionary<String, Object> values)
        {
            bool bChanged = false;
            if (values == null || values.Count == 0)
            {
                return bChanged; //Hasn't changed since nothing being changed
            }

            if (lID <= 0)
            {
                return true; //must be new record
            }

            using (DataTable records = GetRecord(lID))
            {
                if (records != null && records.Rows.Count > 0)
                {
                    bChanged = IsChanged(records.Rows[0], values);
                }
            }

            return bChanged;
        }

        /// <summary>
        /// Stops at the first difference and skips the id, modified and create-date keys. Strings
        /// compare exactly and treat null, DBNull and '' alike; a long against DBNull counts as
        /// changed; longs, ints and doubles compare by value; any other mismatch is logged and
        /// treated as unchanged. Every key must be a column of the row, since record[key] throws
        /// for unknown names. Example: '' against a DBNull column is unchanged, 5L against DBNull
        /// is changed.
        /// </summary>
        public bool IsChanged(DataRow record, Dictionary<String, Object> values)
        {
            bool bChanged = false;
            if (values == null || values.Count == 0)
            {
                return bChanged; //Hasn't changed since nothing being changed
            }

            if (record == null)
            {
                return true; //must be new record
            }

            if (bChanged == false)
            {
                foreach (String key in values.Keys)
                {
                    //Exclude fields that aren't intended to be compared - Can't compare createDate on server vs mobile since adjusts for timezones
                    if (String.IsNullOrWhiteSpace(key) || key.Equals(GetIDField()) || key.Equals(GetModifiedField()) || key.Equals(GetCreateDateField()))
                    {
                        continue;
                    }

                    Object oValue = values[key];
                    Object oRecordValue = record[key];
                    if (oValue == null && oRecordValue == null)
                    {
                        continue;
                    }

                    if (oValue is String || oRecordValue is String)
                    {
                        String sValue = oValue as String;
                        String sRecordValue = oRecordValue as String;
                        if (sValue == null) { sValue = ""; }
                        if (sRecordValue == null) { sRecordValue = ""; }
                        if (!sValue.Equals(sRecordValue))
                        {
                            bChanged = true;
                        }
                    }
                    else if (oValue is long && oRecordValue is DBNull)
                    {
                        bChanged = true;
                    }
                    else if (oValue is long || oRecordValue is long)
                    {
                        long lValue = (long)oValue;
                        long lRecordValue = (long)oRecordValue;
                        if (lValue != lRecordValue)
                        {
                            bChanged = true;
                        }
                    }
                    else if (oValue is int || oRecordValue is int)
                    {
                        int iValue = (int)oValue;
                        int iRecordValue = (int)oRecordValue;
                        if (iValue != iRecordValue)
                        {
                            bChanged = true;
                        }
                    }
                    else if (oValue is double || oRecordValue is double)
                    {
                        double dValue = (double)oValue;
                        double dRecordValue = (double)oRecordValue;
                        if (dValue != dRecordValue)
                        {
                            bChanged = true;
                        }
                    }
                    else if (!(oValue is DBNull) || !(oRecordValue is DBNull)) //NULL
                    {
                        Log.e(TAG, "IsChanged() Unexpected type (" + key + "): " + oValue + " vs " + oRecordValue);
                        bChanged = false; //Just assume it didn't change
                    }

                    if (bChanged == true) { break; }
                }
            }

            return bChanged;
        }

        /// <summary>
        /// Encodes one owner as '&lt;id&gt;-&lt;flag&gt;': user 12 with notify gives '12-1',
        /// without gives '12-0'.
        /// </summary>
        public static String BuildMultiUserNotify(long lID, bool bNotify)
        {
            return lID + "-" + (bNotify ? "1" : "0");
        }

        /// <summary>
        /// Joins the owners into ';12-1;40-0;' form, with a leading ';' before the first entry; a
        /// null or empty list gives ''.
        /// </summary>
        public static String ToMultiUserID(List<MultiUserOwnerInfo> list)
        {
            String sMultiUserNotify = "";
            if (list != null && list.Count > 0)
            {
                foreach (MultiUserOwnerInfo info in list)
                {
                    if (sMultiUserNotify.Length == 0) { sMultiUserNotify += ";"; }
                    sMultiUserNotify += BuildMultiUserNotify(info.UserID, info.Notify) + ";";
                }
            }

            return sMultiUserNotify;
        }

        /// <summary>
        /// The -1 arguments mean no separate single owner, so the result is just the decoded list,
        /// or null for blank text.
        /// </summary>
        public static List<MultiUserOwnerInfo> FromMultiUserID(String sMultiUserID)
        {
            return FromMultiUserID(sMultiUserID, -1, -1);
        }

        /// <summary>
        /// When lSingleUserID is positive that owner comes first at index 0, notified when
        /// lSingleUserNotify is 1, and a list entry for the same user is skipped. Each entry is
        /// split on '-'; entries with fewer than two parts are skipped and an id that does not
        /// parse becomes 0. Example: (';12-1;40-0;', 40, 0) gives [40 not notified, 12 notified].
        /// Returns null only when the text is blank and the single owner is not positive.
        /// </summary>
        public static List<MultiUserOwnerInfo> FromMultiUserID(String sMultiUserID, long lSingleUserID, long lSingleUserNotify)
        {
            if (String.IsNullOrWhiteSpace(sMultiUserID) && lSingleUserID <= 0) { return null; }

            List<MultiUserOwnerInfo> list = new List<MultiUserOwnerInfo>();

            if (lSingleUserID > 0)
            {
                MultiUserOwnerInfo info = new MultiUserOwnerInfo();
                info.UserID = lSingleUserID;
                info.Notify = lSingleUserNotify == 1;
                list.Add(info);
            }

            if (!String.IsNullOrWhiteSpace(sMultiUserID))
            {
                List<String> listEntries = ToList(sMultiUserID);
                if (listEntries != null && listEntries.Count > 0)
                {
                    foreach (String sEntry in listEntries)
                    {
                        List<String> listIDNotify = ToList(sEntry, '-');
                        if (listIDNotify != null && listIDNotify.Count >= 2)
                        {
                            MultiUserOwnerInfo info = new MultiUserOwnerInfo();
                            long lNotifyFlag = 0;

                            long.TryParse(listIDNotify[0], out info.UserID);
                            long.TryParse(listIDNotify[1], out lNotifyFlag);
                            info.Notify = lNotifyFlag == 1;

                            if (info.UserID != lSingleUserID) //Already handled, add to start to preserve index 0 for ownerships
                            {
                                list.Add(info);
                            }
                        }
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Reads the record's user id and multi-user id and works out which columns to set to clear
        /// this user's notification; nothing is written here. Returns null when the table lacks
        /// notify support or the needed user field, or when the record is missing or marked
        /// deleted. The user id column must not be null, since it is cast straight to long.
        /// </summary>
        public Dictionary<String, Object> GetClearNotifyValues(long lRecordID, long lUserID, ClearNotifyType clearType, bool bMultiOwner)
        {
            Dictionary<String, Object> updateColumns = null;
            IUserIDField activeRecord = this as IUserIDField;
            if (activeRecord == null) { return null; }
            if (String.IsNullOrWhiteSpace(activeRecord.GetNotifyField())) { return null; }
            if (!bMultiOwner && String.IsNullOrWhiteSpace(activeRecord.GetUserIDField())) { return null; }
            if (bMultiOwner && String.IsNullOrWhiteSpace(activeRecord.GetMultiUserIDField())) { return null; }

            using (DataTable record = GetRecord(lRecordID, new String[] { activeRecord.GetUserIDField(), activeRecord.GetMultiUserIDField() }))
            {
                if (record != null && record.Rows.Count > 0)
                {
                    DataRow row = record.Rows[0];
                    long lUserIDExisting = (long)row[0];
                    String sMultiUserIDExisting = row[1] as String;

                    updateColumns = GetClearNotifyValues(lUserID, clearType, bMultiOwner, lUserIDExisting, sMultiUserIDExisting);
                }
            }

            return updateColumns;
        }

        /// <summary>
        /// For a single-owner record the notify flag becomes 0, and RemoveUser also sets the user
        /// id to 0. For multi-owner records the entry for App.CurrentUserID, not lUserID, is
        /// removed (RemoveUser) or has its notify turned off, and the rewritten list is stored;
        /// then, if lUserID is the nonzero main owner, notify is cleared and RemoveUser clears the
        /// owner. Example: ';12-1;40-1;', current user 40, ClearNotifyFlag gives ';12-1;40-0;'.
        /// With nothing to change the dictionary is empty.
        /// </summary>
        protected Dictionary<String, Object> GetClearNotifyValues(long lUserID, ClearNotifyType clearType, bool bMultiOwner, long lExistingUserID, String sExistingMultiUserID)
        {
            Dictionary<String, Object> updateColumns = new Dictionary<string, object>();
            IUserIDField activeRecord = this as IUserIDField;
            if (activeRecord == null)
            {
                return null;
            }

            String sNotifyField = activeRecord.GetNotifyField();
            String sUserField = activeRecord.GetUserIDField();
            String sMultiUserField = activeRecord.GetMultiUserIDField();

            if (!bMultiOwner)
            {
                if (!String.IsNullOrWhiteSpace(sNotifyField))
                {
                    updateColumns[sNotifyField] = 0L;
                }

                if (!String.IsNullOrWhiteSpace(sUserField) && clearType == ClearNotifyType.RemoveUser)
                {
                    updateColumns[sUserField] = 0L;
                }
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(sMultiUserField))
                {
                    List<MultiUserOwnerInfo> listMultiOwners = FromMultiUserID(sExistingMultiUserID);
                    if (listMultiOwners != null && listMultiOwners.Count > 0)
                    {
                        MultiUserOwnerInfo info = null;
                        foreach (MultiUserOwnerInfo multiOwner in listMultiOwners)
                        {
                            if (multiOwner.UserID == App.CurrentUserID)
                            {
                                info = multiOwner;
                                break;
                            }
                        }

                        //Since should we saving user then clear
                        if (info != null)
                        {
                            if (clearType == ClearNotifyType.RemoveUser)
                            {
                                listMultiOwners.Remove(info);
                            }
                            else
                            {
                                info.Notify = false;
                            }

                            // The whole list is written back, so owners other than the current
                            // user keep their entries and flags.
                            updateColumns[sMultiUserField] = ToMultiUserID(listMultiOwners);
                        }
                    }
                }

                //If changing the Main Owner, then clear the notify flag - Must clear the notify flag because of scenario
                //where Bob is notified of Xyz and Sally edits Xyz, which preserves the notify flag for Bob (via multiuserid field), Sally saves first
                //if Bob saves second it causes the notify to be cleared since it's not his Xyz, then sallys Xyz will cause notification to pop up for Bob
                if (lExistingUserID != 0 && lExistingUserID == lUserID)
                {
                    if (!String.IsNullOrWhiteSpace(sNotifyField))
                    {
                        updateColumns[sNotifyField] = 0L;
                    }

                    if (clearType == ClearNotifyType.RemoveUser)
                    {
                        if (!String.IsNullOrWhiteSpace(sUserField))
                        {
                            updateColumns[sUserField] = 0L;
                        }
                    }
                }
            }

            return updateColumns;
        }

        /// <summary>
        /// Because the aliases share values with the first two members, no comparison can tell, for
        /// instance, Accepted from Cancel; only the choice between clearing the flag and removing
        /// the user reaches GetClearNotifyValues.
        /// </summary>
        public enum ClearNotifyType
        {
            ClearNotifyFlag = 0,
            RemoveUser,

            // Names the callers use for the answer given to a notification: a decline takes the
            // user off the record, every other answer only clears the notify flag.
            ClearLabel = ClearNotifyFlag,
            ClearReminder = ClearNotifyFlag,
            Accepted = ClearNotifyFlag,
            Declined = RemoveUser,
            Completed = ClearNotifyFlag,
            Cancel = ClearNotifyFlag,
            Cleared = ClearNotifyFlag,
            Dismissed = ClearNotifyFlag,
        }

        public DataTable GetEmptyTable()
        {
            return GetEmptyTable(GetFields());
        }

        /// <summary>
        /// Builds a table with no rows whose columns take name, type and default from
        /// ColumnDefinitions, in the order given. A null or empty list means GetFields(), and any
        /// field that is not a real column, such as an expression, makes the whole result null.
        /// </summary>
        public DataTable GetEmptyTable(String[] sFields)
        {
            if (sFields == null || sFields.Length <= 0)
            {
                sFields = GetFields();
            }

            DataTable table = new DataTable(GetTableName());
            Dictionary<String, ColumnInfo> dictColumnInfo = new Dictionary<String, ColumnInfo>();
            foreach (ColumnInfo column in this.ColumnDefinitions)
            {
                dictColumnInfo[column.ColumnName] = column;
            }
            foreach (String sField in sFields)
            {
                if (dictColumnInfo.ContainsKey(sField))
                {
                    ColumnInfo info = dictColumnInfo[sField];
                    DataColumn column = new DataColumn(info.ColumnName, info.DataType);
                    column.DefaultValue = info.DefaultValue;
                    table.Columns.Add(column);
                }
                else
                {
                    Log.e(TAG, "GetEmptyTable() failed, invalid columns");
                    table = null;
                    break;
                }
            }

            return table;
        }

        /// <summary>
        /// Returns ids of records whose multi-category list holds ';sCategory;', optionally
        /// narrowed by an extra selection wrapped in parentheses and ANDed, its args following the
        /// category pattern. For 'Work' and extra 'userid=?' with {'7'} the selection is 'field
        /// LIKE ? AND (userid=?)' with args {'%;Work;%', '7'}. Mark-deleted records are left out by
        /// GetRecords; null comes back when the table has no category fields or a needed column
        /// name is blank.
        /// </summary>
        public List<long> GetRecordIdsWithCategory(String sCategory, String sAdditionalSelection, String[] sAdditionalSelectionArgs)
        {
            //Marker interface, see https://stackoverflow.com/questions/2663541/how-to-take-two-objects-and-compare-their-shared-interface-in-c-sharp
            if (!(this is ICategoryFields))
            {
                return null;
            }

            List<long> list = new List<long>();
            String sMultiCategoryField = (this as ICategoryFields).GetMultiCategoryField();
            String sIdField = GetIDField();

            if (String.IsNullOrWhiteSpace(sMultiCategoryField)) { return null; }
            if (String.IsNullOrWhiteSpace(sIdField)) { return null; }

            String sSelection = sMultiCategoryField + " LIKE ?";
            String[] sSelectionArgs = null;
            List<String> listSelectionArgs = new List<string>();
            listSelectionArgs.Add("%;" + sCategory + ";%");

            if (!String.IsNullOrWhiteSpace(sAdditionalSelection))
            {
                sSelection += " AND (" + sAdditionalSelection + ")";
                if (sAdditionalSelectionArgs != null) { listSelectionArgs.AddRange(sAdditionalSelectionArgs); }
            }
            sSelectionArgs = listSelectionArgs.ToArray();


            using (DataTable records = GetRecords(new String[] { sIdField }, sSelection, sSelectionArgs, null))
            {
                if (records != null && records.Rows.Count > 0)
                {
                    foreach (DataRow row in records.Rows)
                    {
                        list.Add((long)row[sIdField]);
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Turns a record's values into a template row whose only key, 'data', holds the JSON text;
        /// OnNewTemplate strips the id and sync columns from the JSON, not from the caller's
        /// dictionary.
        /// </summary>
        public virtual Dictionary<string, object> ToTemplate(Dictionary<string, object> valuesRecord)
        {
            Dictionary<string, object> valuesTemplate = new Dictionary<string, object>();
            JObject jsonRecord = RecordToJSON(valuesRecord);
            OnNewTemplate(jsonRecord);

            valuesTemplate["data"] = jsonRecord.ToString();
            return valuesTemplate;
        }

        /// <summary>
        /// Copies each entry into a JObject: null and DBNull become JSON null and other values go
        /// through JToken.FromObject; a null dictionary gives an empty object.
        /// </summary>
        protected virtual JObject RecordToJSON(Dictionary<string, object> valuesRecord)
        {
            JObject jsonRecord = new JObject();
            if (valuesRecord == null)
            {
                return jsonRecord;
            }

            foreach (var entry in valuesRecord)
            {
                var value = entry.Value;
                if (value == null || value is System.DBNull)
                {
                    jsonRecord[entry.Key] = null;
                }
                else
                {
                    jsonRecord[entry.Key] = JToken.FromObject(value);
                }
            }

            return jsonRecord;
        }

        /// <summary>
        /// Removes the modified, create-date, deleted and id properties when the table has those
        /// columns, so inserting from the template gets fresh stamps from BuildInsertCommand and a
        /// new rowid. JObject.Remove ignores names that are absent. Overrides that strip more
        /// should still call this to keep the base removals.
        /// </summary>
        protected virtual void OnNewTemplate(JObject jsonRecord)
        {
            //We always want to be inserting new records so that they show as not synced
            if (String.IsNullOrWhiteSpace(GetModifiedField()) == false)
            {
                jsonRecord.Remove(GetModifiedField());
            }

            if (String.IsNullOrWhiteSpace(GetCreateDateField()) == false)
            {
                jsonRecord.Remove(GetCreateDateField());
            }

            if (String.IsNullOrWhiteSpace(GetDeletedField()) == false)
            {
                jsonRecord.Remove(GetDeletedField());
            }

            //And we want them to be new records and not CloudPC1234
            if (String.IsNullOrWhiteSpace(GetIDField()) == false)
            {
                jsonRecord.Remove(GetIDField());
            }
        }
    }
}
