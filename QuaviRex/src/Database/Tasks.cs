/*
 * Wraps the SQLite tasks table: it supplies the schema, the indexes and the column-name and
 * column-position constants that the shared base-table code uses to read and write task rows, and
 * builds the SQL fragments used to query them. Task dates are stored untimed as noon UTC of the
 * day, so the contact queries, the move and reorder helpers and the computed GTD status all
 * compare against today's date built the same way. Search and contact queries pair a WHERE clause
 * with a list of positional arguments whose order must follow the placeholders. Priority strings
 * of the form letter plus number, such as A1, are split, sorted numerically and renumbered per due
 * date.
 */
using QuaviRex.Extensions;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace QuaviRex.Database
{
    /// <summary>
    /// Database table wrapper for tasks.
    /// </summary>
    public class Tasks : BaseTable, ICategoryFields, IUserIDField,
        IContactLinkFields, IPrivateField
    {
        /// <summary>
        /// Tag passed to every Log call in this class and returned by GetTag.
        /// </summary>
        private const string TAG = "Tasks";

        #region CREATE_TABLE

        /// <summary>
        /// Column order here differs from ALL_FIELDS; the COL_ positions below index rows read with
        /// ALL_FIELDS, not this declaration order. The due date lives in startTimestamp and the
        /// start date in startDate2, and new rows default to priority 2 and recordType 3.
        /// </summary>
        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS tasks (" +
            "autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "id TEXT, " +
            "alarmDateTime INTEGER DEFAULT 0, " + /* BaseTable */
            "completed INTEGER DEFAULT 0, " +
            "externalId TEXT, " +
            "location TEXT DEFAULT \'\', " +
            "note TEXT DEFAULT \'\', " +
            "originalStartTimestamp INTEGER DEFAULT 0, " +
            "priority INTEGER DEFAULT 2, " +
            "subject TEXT DEFAULT \'\', " +
            "startTimestamp INTEGER DEFAULT 0, " +
            "clxcategory TEXT DEFAULT \'\', " + /* BaseCategoryTable */
            "modifiedPC INTEGER DEFAULT 0, " + /* BaseTable */
            "modifiedHH INTEGER DEFAULT 0, " + /* BaseTable */
            "clxdeleted INTEGER DEFAULT 0, " + /* BaseTable */
            "recordType INTEGER DEFAULT 3, " + /* BaseTable */
            "multiCategory TEXT DEFAULT \'\', " + /* BaseCategoryTable */
            "status TEXT DEFAULT \'\', " +
            "percentComplete INTEGER DEFAULT 0, " +
            "priorityString TEXT DEFAULT \'\', " +
            "startDate2 INTEGER DEFAULT 0, " +
            "private INTEGER DEFAULT 0, " +
            "multiContactIds TEXT DEFAULT \'\', " +
            "multiContactNames TEXT DEFAULT \'\', " +
            "wirelessID TEXT DEFAULT \'\', " +
            "project TEXT DEFAULT \'\', " +
            "rrule TEXT, " +
            "recurrenceStartDate INTEGER DEFAULT 0, " +
            "parentId TEXT,"+
            "lastSnooze INTEGER DEFAULT 0, " +
            "originalAlarm INTEGER DEFAULT 0, " +
            "firstInstanceDate INTEGER DEFAULT 0, " +
            "lastInstanceDate INTEGER DEFAULT 0, " +
            "locLong REAL DEFAULT 0, " +
            "locLat REAL DEFAULT 0, " +
            "alarmTone TEXT DEFAULT \'\', " +
            "locName TEXT DEFAULT \'\', " +
            "locCompany TEXT DEFAULT \'\', " +
            "locStreet TEXT DEFAULT \'\', " +
            "locCity TEXT DEFAULT \'\', " +
            "locState TEXT DEFAULT \'\', " +
            "locZip TEXT DEFAULT \'\', " +
            "locCountry TEXT DEFAULT \'\', " +
            "locMapType INTEGER DEFAULT 0, " +
            "locMapFile TEXT DEFAULT \'\', " +
            "locMapFileOther TEXT DEFAULT \'\', " +
            "hasAttachment INTEGER DEFAULT 0, " +
            "completedDate INTEGER DEFAULT 0, " +
            "specialType INTEGER DEFAULT 0, " +
            "createDate INTEGER DEFAULT 0, " +
            "activityType TEXT DEFAULT \'\', " +
            "activityTypeID INTEGER DEFAULT 0, " +
            "userID INTEGER DEFAULT 0, " +
            "notify INTEGER DEFAULT 0, " + 
            "multiUserID TEXT DEFAULT '')";

        #endregion
        public override string GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public const string TABLE_NAME = "tasks";

        public override string GetTableName()
        {
            return TABLE_NAME;
        }

        public override string GetTag()
        {
            return TAG;
        }

        /// <summary>
        /// Rows read through the base class use this list, so its order, not the table's, fixes the
        /// positions the COL_ constants refer to.
        /// </summary>
        public override string[] GetFields()
        {
            return Fields.ALL_FIELDS;
        }

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// Each member takes its value from a COL_ constant, so the enum stays in step with
            /// ALL_FIELDS; Due maps to the startTimestamp position and StartDate to the startDate2
            /// position.
            /// </summary>
            Title = Fields.COL_SUBJECT,
            Categories = Fields.COL_MULTICATEGORY,
            StartDate = Fields.COL_STARTDATE,
            Due = Fields.COL_DUEDATE,
            Alarm = Fields.COL_ALARMTIME,
            Project = Fields.COL_PROJECT,
            Priority = Fields.COL_PRIORITY,
            PriorityString = Fields.COL_PRIORITY_STRING,
            Status = Fields.COL_STATUS,
            Complete = Fields.COL_COMPLETED,
            PercentComplete = Fields.COL_PERCENT_COMPLETE,
            Private = Fields.COL_PRIVATE,
            LinkedName = Fields.COL_MULTICONTACTNAMES,
            LinkedID = Fields.COL_MULTICONTACTIDS,
            Location = Fields.COL_LOCATION,
            RRule = Fields.COL_RRULE,
            Notes = Fields.COL_NOTE,
        }

        /// <summary>
        /// Holds three kinds of constant: column names, their positions in ALL_FIELDS, and value
        /// codes for the gtdstatus alias and the specialType column.
        /// </summary>
        public class Fields
        {
            public const string ID                = "autoid";
            public const string UNUSED_ID         = "id"; // unused just rely on autoid
            public const string EXTERNAL_ID       = "externalId";
            public const string SUBJECT           = "subject";
            public const string NOTE              = "note";
            public const string CATEGORY          = "clxcategory";
            public const string PRIORITY          = "priority";
            /// <summary>
            /// DUE_TIME names the startTimestamp column while START_TIME names startDate2, so the
            /// constant names do not match the column names.
            /// </summary>
            public const string DUE_TIME          = "startTimestamp";
            public const string LOCATION          = "location";
            public const string COMPLETED         = "completed";
            public const string RECORD_TYPE       = "recordType";
            public const string MODIFIED_PC       = "modifiedPC";
            public const string MODIFIED_HH       = "modifiedHH";
            public const string SELLAZA_DELETED       = "clxdeleted";
            public const string ALARM_TIME        = "alarmDateTime";
            public const string MULTICATEGORY     = "multiCategory";
            public const string STATUS            = "status";
            public const string PERCENT_COMPLETE  = "percentComplete";
            public const string PRIORITY_STRING   = "priorityString";
            public const string START_TIME       = "startDate2";
            public const string PRIVATE           = "private";
            public const string MULTICONTACTIDS   = "multiContactIds";
            public const string MULTICONTACTNAMES = "multiContactNames";
            public const string WIRELESSID        = "wirelessID";
            public const string PROJECT           = "project";
            public const string RRULE             = "rrule";
            public const string RECURRENCE_START_DATE = "recurrenceStartDate";
            public const string PARENT_ID         = "parentId";
            public const string LASTSNOOZE        = "lastSnooze";
            public const string ORIGINAL_ALARM    = "originalAlarm";
            public const string FIRSTINSTANCEDATE = "firstInstanceDate";
            public const string LASTINSTANCEDATE  = "lastInstanceDate";
            public const string LOCATION_LONGITUDE= "locLong";
            public const string LOCATION_LATITUDE = "locLat";
            /// <summary>
            /// gtdstatus is not a table column and is not in ALL_FIELDS; it is the alias produced
            /// by GtdStatusField, and the GTDSTATUS_ codes are the values its CASE yields.
            /// </summary>
            public const string GTDSTATUS         = "gtdstatus";
            public const int GTDSTATUS_OVERDUE    = 1;
            public const int GTDSTATUS_TODAY      = 2;
            public const int GTDSTATUS_TOMORROW   = 3;
            public const int GTDSTATUS_ACTIVE     = 4;
            public const int GTDSTATUS_FUTURE     = 5;
            public const string ALARMTONE         = "alarmTone";
            public const string LOCATION_NAME     = "locName";
            public const string LOCATION_COMPANY  = "locCompany";
            public const string LOCATION_STREET   = "locStreet";
            public const string LOCATION_CITY     = "locCity";
            public const string LOCATION_STATE    = "locState";
            public const string LOCATION_ZIP      = "locZip";
            public const string LOCATION_COUNTRY  = "locCountry";
            public const string LOCATION_MAPTYPE  = "locMapType";
            public const string LOCATION_MAPFILE  = "locMapFile";
            public const string LOCATION_MAPFILE_OTHER = "locMapFileOther";
            public const string HASATTACHMENT     = "hasAttachment";
            public const string COMPLETED_DATE    = "completedDate";
            public const string SPECIALTYPE       = "specialType";
            /// <summary>
            /// Codes stored in the specialType column, which the table defaults to 0.
            /// </summary>
            public const short SPECIALTYPE_UNKNOWN = 0;
            public const short SPECIALTYPE_TASK   = 1;
            public const short SPECIALTYPE_OPPORTUNITY = 2;
            public const string CREATEDATE        = "createDate";
            public const string ACTIVITY_TYPE     = "activityType";
            public const string ACTIVITY_TYPE_ID  = "activityTypeID";
            public const string USERID            = "userID";
            public const string NOTIFY            = "notify";
            public const string MULTIUSERID       = "multiUserID";

            /// <summary>
            /// Each COL_ value must equal the index of the matching name in ALL_FIELDS; for example
            /// RRULE is the 22nd entry, so COL_RRULE is 21. Reordering either list without the
            /// other makes every positional read return the wrong column.
            /// </summary>
            public const short COL_ID                = 0;
            public const short COL_SUBJECT           = 1;
            public const short COL_CATEGORY          = 2;
            public const short COL_PRIORITY          = 3;
            public const short COL_DUEDATE           = 4;
            public const short COL_COMPLETED         = 5;
            public const short COL_NOTE              = 6;
            public const short COL_LOCATION          = 7;
            public const short COL_ALARMTIME         = 8;
            public const short COL_MULTICATEGORY     = 9;
            public const short COL_STATUS            = 10;
            public const short COL_PERCENT_COMPLETE  = 11;
            public const short COL_PRIORITY_STRING   = 12;
            public const short COL_STARTDATE         = 13;
            public const short COL_PRIVATE           = 14;
            public const short COL_MULTICONTACTIDS   = 15;
            public const short COL_MULTICONTACTNAMES = 16;
            public const short COL_WIRELESSID        = 17;
            public const short COL_MODIFIED_HH       = 18;
            public const short COL_MODIFIED_PC       = 19;
            public const short COL_PROJECT           = 20;
            public const short COL_RRULE             = 21;
            public const short COL_RECURRENCE_STARTDATE = 22;
            public const short COL_PARENT_ID         = 23;
            public const short COL_LASTSNOOZE        = 24;
            public const short COL_ORIGINALALARM     = 25;
            public const short COL_FIRSTINSTANCEDATE = 26;
            public const short COL_LASTINSTANCEDATE  = 27;
            public const short COL_LOCATION_LONGITUDE= 28;
            public const short COL_LOCATION_LATITUDE = 29;
            public const short COL_UNUSED_ID         = 30;
            public const short COL_EXTERNAL_ID       = 31;
            public const short COL_ALARMTONE         = 32;
            public const short COL_LOCATION_NAME     = 33;
            public const short COL_LOCATION_COMPANY  = 34;
            public const short COL_LOCATION_STREET   = 35;
            public const short COL_LOCATION_CITY     = 36;
            public const short COL_LOCATION_STATE    = 37;
            public const short COL_LOCATION_ZIP      = 38;
            public const short COL_LOCATION_COUNTRY  = 39;
            public const short COL_LOCATION_MAPTYPE  = 40;
            public const short COL_LOCATION_MAPFILE  = 41;
            public const short COL_LOCATION_MAPFILE_OTHER  = 42;
            public const short COL_HASATTACHMENT     = 43;
            public const short COL_COMPLETEDDATE     = 44;
            public const short COL_SPECIALTYPE       = 45;
            public const short COL_CREATEDATE        = 46;
            public const short COL_ACTIVITY_TYPE     = 47;
            public const short COL_ACTIVITY_TYPE_ID  = 48;
            public const short COL_USERID            = 49;
            public const short COL_NOTIFY            = 50;
            public const short COL_MULTIUSERID       = 51;

            /// <summary>
            /// Select list for full-row reads; it names 52 columns, from ID at position 0 to
            /// MULTIUSERID at position 51.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[] {
                ID,
                SUBJECT,
                CATEGORY,
                PRIORITY,
                DUE_TIME,
                COMPLETED,
                NOTE,
                LOCATION,
                ALARM_TIME,
                MULTICATEGORY,
                STATUS,
                PERCENT_COMPLETE,
                PRIORITY_STRING,
                START_TIME,
                PRIVATE,
                MULTICONTACTIDS,
                MULTICONTACTNAMES,
                WIRELESSID,
                MODIFIED_HH,
                MODIFIED_PC,
                PROJECT,
                RRULE,
                RECURRENCE_START_DATE,
                PARENT_ID,
                LASTSNOOZE,
                ORIGINAL_ALARM,
                FIRSTINSTANCEDATE,
                LASTINSTANCEDATE,
                LOCATION_LONGITUDE,
                LOCATION_LATITUDE,
                UNUSED_ID,
                EXTERNAL_ID,
                ALARMTONE,
                LOCATION_NAME,
                LOCATION_COMPANY,
                LOCATION_STREET,
                LOCATION_CITY,
                LOCATION_STATE,
                LOCATION_ZIP,
                LOCATION_COUNTRY,
                LOCATION_MAPTYPE,
                LOCATION_MAPFILE,
                LOCATION_MAPFILE_OTHER,
                HASATTACHMENT,
                COMPLETED_DATE,
                SPECIALTYPE,
                CREATEDATE,
                ACTIVITY_TYPE,
                ACTIVITY_TYPE_ID,
                USERID,
                NOTIFY,
                MULTIUSERID
            };
        }

        /// <summary>
        /// Same value that GetRecordType returns.
        /// </summary>
        public const RecordType Type = RecordType.Task;

        // no value means no alarm
        public const long ALARM_NOT_SET = 0;

        /// <summary>
        /// The autoid integer column is the key; the text id column is not used for lookups.
        /// </summary>
        public override string GetIDField()
        {
            return Fields.ID;
        }

        public override RecordType GetRecordType()
        {
            return RecordType.Task;
        }

        #region implements BaseTable
        /// <summary>
        /// Modification time is kept in modifiedHH, the same column the test records, MoveTask and
        /// ReorderAlphaPriorityByDate stamp when they write a row.
        /// </summary>
        public override string GetModifiedField()
        {
            return Fields.MODIFIED_HH;
        }

        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        /// <summary>
        /// Name of the deleted-flag column reported to the base table.
        /// </summary>
        public override string GetDeletedField()
        {
            return Fields.SELLAZA_DELETED;
        }
        #endregion

        public Tasks(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        #region db indexes
        public const string INDEX_DUETIME = "CREATE INDEX IF NOT EXISTS IndexStartTimestamp ON tasks (startTimestamp)";
        public const string INDEX_ALARMDATETIME = "CREATE INDEX IF NOT EXISTS IndexAlarmTime ON tasks (alarmDateTime)";
        public const string INDEX_NOTIFY = "CREATE INDEX IF NOT EXISTS IndexNoitify ON tasks (notify, userID)";
        /// <summary>
        /// Builds a new list on each read, so a caller changing the list does not affect later
        /// reads. The due-date and alarm indexes serve the range and ordering queries on
        /// startTimestamp and alarmDateTime, and the notify index covers lookups on notify and
        /// userID together.
        /// </summary>
        public override List<string> Indexes
        {
            get
            {
                return new List<string>() { INDEX_DUETIME, INDEX_ALARMDATETIME, INDEX_NOTIFY };
            }
        }
        #endregion

        #region implements ICategoryFields
		/// <summary>
		/// Both category columns are reported to the base class: multiCategory for the multi-value
		/// list and clxcategory for the single category.
		/// </summary>
		protected override string FieldCategories
		{
			get { return Fields.MULTICATEGORY; }
		}
		protected override string FieldCategory
		{
			get { return Fields.CATEGORY; }
		}
        #endregion

        /// <summary>
        /// Remove (or ignore) the time component and force the time to noon.  This is
        /// done for all date columns except Lastsnooze which is filled with an actual
        /// alarm time.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime ToUntimed(DateTime dateTime)
        {
            // Tasks db only stores elapsed days.  The date (without timestamp) is all
            // that matters and the time defaults to noon.  Set the time now so that later
            // code can simply save DateTime.
            // this is for DateTime created with the UTC time kind
            // For date formatting and sorting purposed, DateTime.Date will be set to
            // midnight and therefore the day before.  So we must set the time back to
            // noon.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 12, 0, 0, DateTimeKind.Utc);

            // the exception to the rule is the Lastsnooze column.
            // We need a real time for that.
        }

        #region Test records
        /// <summary>
        /// Inserts iCount sample tasks, each due on a random day from 60 days back to 59 days ahead
        /// (Random.Next excludes its upper bound), normalized by ToUntimed to noon UTC. One map is
        /// cleared and refilled per row, and every row shares the creation and modification stamp
        /// taken once before the loop.
        /// </summary>
        public override void CreateTestRecords(int iCount)
        {
            int iIndex = 0;
            Random random = new Random();
            Dictionary<string, object> map = new Dictionary<string, object>();
            long lNow = ToDateTime(DateTime.Now, bConvertToUTC: true);

            for (iIndex = 0; iIndex < iCount; iIndex++)
            {
                DateTime date = DateTime.Now;  // don't use createtime for startdate and due date
                date = date.AddDays(random.Next(-60, 60));
                date = ToUntimed(date);

                map.Clear();
                map[Fields.SUBJECT] = "Test " + iIndex.ToString();
                map[Fields.STATUS] = Status.NotStarted;
                map[Fields.NOTE] = "Test note " + iIndex.ToString();
                map[Fields.CREATEDATE] = lNow;
                map[Fields.MODIFIED_HH] = lNow;
                map[Fields.PRIORITY] = 2;
                map[Fields.LOCATION] = "Location " + iIndex.ToString();
                map[Fields.RECORD_TYPE] = GetRecordType();
                map[Fields.DUE_TIME] = ToDateTime(date, bConvertToUTC: true);

                AddRecord(map);
            } 
        }
        #endregion


        /// <summary>
        /// Status codes; Unknown is -1 and the known states run from 0 to 5.
        /// </summary>
        public enum Status { Unknown = -1, NotStarted = 0, InProgress = 1, Completed = 2, Waiting = 3, Deferred = 4, Delegated = 5 };


        /// <summary>
        /// Build query search criteria from a list of words.
        /// </summary>
        /// <param name="searchFieldOption">The field to search.</param>
        /// <param name="sSearchText">Full search string, including quotes and other reserved characters for the local (not SQLite) syntax.</param>
        /// <param name="listSelectionArgs">Parameterized search values.</param>
        /// <returns>Where clause, null if there is no search text.</returns>
        public static string BuildSearchSelection(TasksPrefs.SearchFieldOption searchFieldOption, string sSearchText, out List<string> listSelectionArgs, string[] sCategoryFilter)
        {
            // Builds an OR of LIKE tests for the chosen option, adds the contact-name test for
            // every option, then ANDs an optional category filter; each ? gets exactly one entry
            // in listSelectionArgs, in the same left-to-right order. Example: option Subject, text
            // bob, no filter gives "subject LIKE ? OR multiContactNames LIKE ?" with arguments
            // %bob% and ;%bob%;.
            string sSelection = null;

            // Null or empty text yields no clause and null arguments, so callers must handle null
            // rather than an empty list.
            if (string.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }

            listSelectionArgs = new List<string>();

            switch (searchFieldOption)
            {
                case TasksPrefs.SearchFieldOption.Subject:
                    sSelection = Fields.SUBJECT + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;
                // Two placeholders, two identical arguments.
                case TasksPrefs.SearchFieldOption.SubjectNotes:
                    sSelection = Fields.SUBJECT + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    sSelection += " OR " + Fields.NOTE + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;
                case TasksPrefs.SearchFieldOption.Project:
                    sSelection = Fields.PROJECT + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;
                // The All option tests eight columns; one argument is added with the first test
                // and seven after the chain, giving eight arguments for eight placeholders.
                case TasksPrefs.SearchFieldOption.All:
                    sSelection = Fields.SUBJECT + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    sSelection += " OR " + Fields.NOTE + " LIKE ?";
                    sSelection += " OR " + Fields.LOCATION + " LIKE ?";
                    sSelection += " OR " + Fields.MULTICATEGORY + " LIKE ?";
                    sSelection += " OR " + Fields.STATUS + " LIKE ?";
                    sSelection += " OR " + Fields.PROJECT + " LIKE ?";
                    sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
                    sSelection += " OR " + Fields.PRIORITY_STRING + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;
            }

            // contact doesn't have its own search option
            // it is always part of search regardless of the field option
            sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
            // With no % before the first semicolon or after the last, this pattern matches only
            // when the stored names both start and end with a semicolon and contain the search
            // text somewhere between them.
            listSelectionArgs.Add(";%" + sSearchText + "%;");

            // Example: filter {"-", "Work"} turns the clause into "(...) AND
            // (length(multiCategory)=0 OR multiCategory LIKE ?)" and appends %;Work;% after the
            // search arguments, matching the placeholder order.
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                // must use parenthesis for prefix OR in selection with other clauses
                sSelection = "(" + sSelection + ") AND (";

                string sCatSel = "";
                foreach (string sCat in sCategoryFilter)
                {
                    if (sCatSel.Length > 0)
                    {
                        sCatSel += " OR ";
                    }
                    // "-" selects tasks with no categories and needs no argument, so nothing is
                    // added to listSelectionArgs for it.
                    if (sCat.Equals("-"))
                    {
                        sCatSel += "length(" + Fields.MULTICATEGORY + ")=0";
                    }
                    else
                    {
                        sCatSel += Fields.MULTICATEGORY + " LIKE ?";
                        // Wrapping the name in semicolons matches only a whole entry between
                        // semicolons, so Work does not match a stored ;Homework;.
                        listSelectionArgs.Add("%;" + sCat + ";%");
                    }
                }

                sSelection += sCatSel;
                sSelection += ")";
            }

            return sSelection;
        }

        public string GetCategoryField()
        {
            return Fields.CATEGORY;
        }

        public string GetMultiCategoryField()
        {
            return Fields.MULTICATEGORY;
        }

        /// <summary>
        /// Gets the most recent active task for the given contact.
        /// If there is none, gets the latest inactive one.
        /// </summary>
        /// <param name="lContactID"></param>
        /// <returns>as many columns as Tasks db</returns>
        public DataTable GetLastActionForContact(long lContactID, bool bIncludeCompleted, 
            ContactsPrefs.SortByFollowupOption sort = ContactsPrefs.SortByFollowupOption.None, 
            bool bSortAscending = true)
        {
            // Selects this contact's tasks due before today or carrying the not-set due value,
            // newest due date first unless alarm-date sorting is asked for, and returns every
            // matching row rather than only the first.
            string strSelection = null;
            List<string> listSelectionArgs = new List<string>();
            DataTable dt = null;
            DateTime dtNow = DateTime.Now;
            // Today as noon UTC of the local date, the form ToUntimed stores, so a task due today
            // compares equal and is excluded by the "<" test.
            DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 12, 0, 0, 0, DateTimeKind.Utc);

            // past task OR no due date offset (recurrender) OR far future date
            strSelection = Fields.MULTICONTACTIDS + " LIKE ? AND (" +
                Fields.DUE_TIME + " < ? OR " +
                Fields.DUE_TIME + " == ?)";
            // The contact id must appear between semicolons in multiContactIds; for id 5 the
            // pattern is %;5;%, which matches neither 15 nor 50.
            listSelectionArgs.Add("%;" + lContactID.ToString() + ";%");
            listSelectionArgs.Add(ToDateTime(dtToday, true).ToString());
            // Third argument is the base table's not-set date value, so tasks stored with that
            // value count as past actions.
            listSelectionArgs.Add(DateNotSetLong.ToString());

            // include completed records?
            if (!bIncludeCompleted)
            {
                // Keeps only rows whose completed flag is 0.
                strSelection += " AND " + Fields.COMPLETED + "=?";
                listSelectionArgs.Add("0");
            }

            // get most recent task by due date first
            string strOrderBy = Fields.DUE_TIME + " DESC";
            // Alarm-date sorting replaces the due-date order entirely and honours bSortAscending;
            // the default order ignores that flag.
            if (sort == ContactsPrefs.SortByFollowupOption.AlarmDate)
            {
                strOrderBy = Fields.ALARM_TIME + (bSortAscending ? " ASC" : " DESC");
            }

            dt = GetRecords(Fields.ALL_FIELDS, strSelection, listSelectionArgs.ToArray(), strOrderBy);
            // An empty result is disposed and turned into null, so callers test for null rather
            // than a zero row count; a null from GetRecords is passed on as is.
            if (dt != null && dt.Rows.Count <= 0)
            {
                dt.Dispose();
                dt = null;
            }

            return dt;
        }

        /// <summary>
        /// Gets the closest future (including today) task for the given contact.
        /// </summary>
        /// <param name="lContactID"></param>
        /// <returns>as many columns as Tasks db</returns>
        public DataTable GetNextActionForContact(long lContactID, string[] sFields = null, 
            bool bIncludeCompleted = true, ContactsPrefs.SortByFollowupOption sort = ContactsPrefs.SortByFollowupOption.None, 
            bool bSortAscending = true, bool bIncludeUntimed = false)
        {
            // Selects this contact's tasks due today or later, closest first, reading sFields or
            // all columns when none are given.
            string strSelection = null;
            List<string> listSelectionArgs = new List<string>();
            DataTable dt = null;
            DateTime dtNow = DateTime.Now;
            DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 12, 0, 0, 0, DateTimeKind.Utc);

            if (sFields == null)
            {
                sFields = GetFields();
            }

            // future task
            strSelection = Fields.MULTICONTACTIDS + " LIKE ?";
            listSelectionArgs.Add("%;" + lContactID.ToString() + ";%");
            // Without bIncludeUntimed, rows with a zero due value are excluded; with it they are
            // added by the OR. Example: due values 0, yesterday, today and tomorrow give today and
            // tomorrow, or 0, today and tomorrow when bIncludeUntimed is set.
            if (!bIncludeUntimed)
            {
                strSelection += " AND " + Fields.DUE_TIME + ">=? AND " + Fields.DUE_TIME + "<>?";
                // The >= test against today's noon UTC keeps tasks due today, since their stored
                // value equals it.
                listSelectionArgs.Add(ToDateTime(dtToday, true).ToString());
                listSelectionArgs.Add("0");
            }
            else
            {
                strSelection += " AND (" + Fields.DUE_TIME + ">=? OR " + Fields.DUE_TIME + "=?)";
                listSelectionArgs.Add(ToDateTime(dtToday, true).ToString());
                listSelectionArgs.Add("0");
            }
            // include completed records?
            if (!bIncludeCompleted)
            {
                // Keeps only rows whose completed flag is 0.
                strSelection += " AND " + Fields.COMPLETED + "=?";
                listSelectionArgs.Add("0");
            }

            // get closest task by due date first
            string strOrderBy = Fields.DUE_TIME + " ASC";
            // Alarm-date sorting replaces the due-date order and honours bSortAscending.
            if (sort == ContactsPrefs.SortByFollowupOption.AlarmDate)
            {
                strOrderBy = Fields.ALARM_TIME + (bSortAscending ? " ASC" : " DESC");
            }

            dt = GetRecords(sFields, strSelection, listSelectionArgs.ToArray(), strOrderBy);
            // Empty results come back as null, as in GetLastActionForContact.
            if (dt != null && dt.Rows.Count <= 0)
            {
                dt.Dispose();
                dt = null;
            }

            return dt;
        }


        /// <summary>
        /// Update the given task.
        /// </summary>
        /// <param name="lTaskID"></param>
        /// <param name="dtDate"></param>
        public void MoveTask(long lTaskID, DateTime dtDate)
        {
            // Loads the task only to learn its recurrence rule, then hands over to the
            // three-argument overload; an id with no row changes nothing.
            bool bFoundRecord = false;
            string sRrule = null;

            using (DataTable dt = GetRecord(lTaskID))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if(dr != null)
                    {
                        // Read by position, so the row must come back in ALL_FIELDS order for
                        // COL_RRULE to point at the rrule column.
                        sRrule = dr.GetString(Fields.COL_RRULE);
                        bFoundRecord = true;
                    }
                }
            }

            if (bFoundRecord)
            { 
                MoveTask(lTaskID, dtDate, sRrule);
            }
        }
		/// <summary>
		/// Update the given task.
		/// </summary>
		/// <param name="lTaskID"></param>
		/// <param name="dtDate"></param>
		public void MoveTask(long lTaskID, DateTime dtDate, string sRRule)
        {
            // Recurring tasks are left where they are; only a task with a null, empty or
            // whitespace rule gets a new due date.
            if (!string.IsNullOrWhiteSpace(sRRule))
            {
                Log.d(TAG, "MoveTask() ignoring recurring record");
                return;
            }

            Log.d(TAG, "MoveTask(" + lTaskID.ToString() + ") " + dtDate.ToString());
            Dictionary<string, object> map = new Dictionary<string, object>();

            // Keeps only the calendar day of dtDate and sets noon UTC, matching ToUntimed, so the
            // stored value equals what the due-date queries compare against.
            dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
            map[Fields.DUE_TIME] = ToDateTime(dtDate, true);

            // Stamps modifiedHH with the current time alongside the new due date in the same
            // update.
            map[Fields.MODIFIED_HH] = ToDateTime(DateTime.Now, bConvertToUTC: true);

            UpdateRecord(lTaskID, map);
        }

        /// <summary>
        /// Renumbers priority strings among tasks on one due date so that, after the starting
        /// record, each letter's numbers follow on without gaps or repeats. Rows are read in
        /// AlphaPrioritySortField order, the walk starts at lReplacingID or lID (or the first row
        /// when lID is 0), and each later row with the same letter as the previous one gets the
        /// previous number plus one when its number differs. Every update runs inside one
        /// transaction begun on the first change.
        /// </summary>
        public void ReorderAlphaPriorityByDate(long lID, DateTime dtDate, bool bIncludePastDue, long lReplacingID = 0)
        {
            string strSelection = null;
            List<string> listSelectionArgs = new List<string>();
            bool bNoDate = false;
            string strPrevPriority = null;
            string strPriority = null;
            long lIndex = 0;

            // DateNotSet or MinValue means no due date, and the query then looks for a zero due
            // value.
            if (dtDate == DateNotSet || dtDate == DateTime.MinValue)
            {
                bNoDate = true;
            }

            if (!bNoDate)
            {
                // Dated calls must pass noon UTC, as ToUntimed produces; any other time or kind
                // would not equal stored due values, so the method logs and stops.
                if (dtDate.Hour != 12
                    || dtDate.Kind != DateTimeKind.Utc)
                {
                    Log.e(TAG, "ReorderAlphaPriorityByDate() invalid datetime format: " + dtDate.ToString());
                    return;
                }
            }

            // timed task
            // between midnight of the next day
            if (bIncludePastDue && !bNoDate)
            {
                // With past-due included, the range runs from just after zero up to the given day,
                // so all dated tasks up to that day are renumbered as one list and undated ones
                // are left out.
                strSelection = Fields.DUE_TIME + ">? AND " + Fields.DUE_TIME + "<=?";
                listSelectionArgs.Add("0");
                listSelectionArgs.Add(ToDateTime(dtDate, true).ToString());
            }
            else
            {
                // Otherwise only tasks on exactly that day, or only undated ones when no date was
                // given, are renumbered.
                strSelection = Fields.DUE_TIME + "=?";
                listSelectionArgs.Add(bNoDate ? "0" : ToDateTime(dtDate, true).ToString());
            }

            using (DataTable dt = GetRecords(strSelection,
                listSelectionArgs.ToArray(), AlphaPrioritySortField + " ASC"))
            {
                if (dt != null && dt.Rows.Count > 0)  // should always find itself
                {
                    bool bPassedSingleRecord = false;
                    char cLetter = '\0';
                    int iSortNumber = 0;
                    char cLetter2 = '\0';
                    int iSortNumber2 = 0;
                    string strNewPriority = null;
                    Dictionary<string, object> map = null;
                    bool bRunningInTransaction = false;

                    foreach (DataRow dr in dt.Rows)
                    {
                        // always find the starting record first.
                        // if not found then start at the beginning
                        if (!bPassedSingleRecord && lID != 0 && lReplacingID != 0 && (long)dr[Fields.ID] == lReplacingID)
                        {
                            bPassedSingleRecord = true;
                            strPrevPriority = dr[Fields.PRIORITY_STRING] as string;
                        }

                        if (!bPassedSingleRecord)
                        {
                            // With lID 0 the first row starts the walk; otherwise rows sorted
                            // before the starting record are left untouched.
                            if (lID == 0 || (long)dr[Fields.ID] == lID)
                            {
                                bPassedSingleRecord = true;
                                strPrevPriority = dr[Fields.PRIORITY_STRING] as string;
                            }
                            // else ignore it
                        }
                        else
                        {
                            strPriority = dr[Fields.PRIORITY_STRING] as string;
                            lIndex = (long)dr[Fields.ID];

                            // do not affect the edited record
                            // this there is a possiblity that the edited record is located
                            // lower in the list than this one
                            if (lID == lIndex)
                                continue;

                            // A row whose previous or current priority does not split into a
                            // letter and a number is skipped and leaves strPrevPriority unchanged.
                            bool bPrevResult = SplitFranklinCoveyPriority(strPrevPriority, out cLetter, out iSortNumber);
                            bool bCurResult = SplitFranklinCoveyPriority(strPriority, out cLetter2, out iSortNumber2);

                            // Example: previous A1 and current A1 give A2; previous A2 and current
                            // A5 give A3, so the gap closes.
                            strNewPriority = cLetter + (iSortNumber + 1).ToString();

                            // if invalid priority
                            if (bPrevResult && bCurResult)
                            {
                                if (cLetter == cLetter2)
                                {
                                    // if priorities skip a number
                                    if (iSortNumber2 != iSortNumber + 1)
                                    {
                                        // The transaction is opened only when a row actually needs
                                        // a new value, so a pass with nothing to change never
                                        // opens one.
                                        if(!bRunningInTransaction)
                                        {
                                            BeginTransaction();
                                            bRunningInTransaction = true;
                                        }

                                        map = new Dictionary<string, object>();
                                        map[Fields.PRIORITY_STRING] = strNewPriority;
                                        map[Fields.MODIFIED_HH] = ToDateTime(DateTime.UtcNow, bConvertToUTC: true);
                                        UpdateRecord(lIndex, map);
                                    }
                                    // The next row is compared with the value this row now holds,
                                    // so one change ripples through the rest of the letter group:
                                    // A1, A1, A2 become A1, A2, A3.
                                    strPrevPriority = strNewPriority;
                                }
                                else
                                {
                                    // A new letter starts a new run; for a given lID the work ends
                                    // at the end of its letter group, while lID 0 goes on to
                                    // renumber every group. Example with lID 0: A1, A3, B2, B5
                                    // become A1, A2, B2, B3.
                                    strPrevPriority = strPriority;
                                    if (lID != 0)
                                    {
                                        break; // we are done
                                    }
                                }
                            }
                        }
                    }

                    // Commits only a transaction this method opened.
                    if(bRunningInTransaction)
                    {
                        CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Splits a priority such as A12 into letter A and number 12 and returns true. Blank text
        /// or a single character returns false with '\0' and 0; text whose tail is not an integer,
        /// such as AB, returns false but still sets cLetter to the first character.
        /// </summary>
        public static bool SplitFranklinCoveyPriority(string sPriority, out char cLetter, out int iNumber)
        {
            cLetter = '\0';
            iNumber = 0;

            if (string.IsNullOrWhiteSpace(sPriority))
            {
                return false;
            }

            bool bResult = false;

            if (sPriority.Length >= 2)
            {
                cLetter = sPriority[0];
                bResult = int.TryParse(sPriority.Substring(1), out iNumber);
            }

            return bResult;
        }

        /// <summary>
        /// The GTD status (Fields.GTDSTATUS_*) worked out in the select list, as "... AS gtdstatus":
        /// overdue, today or tomorrow by the due date, future when the start date is after today, and
        /// active otherwise. Task dates are untimed (noon UTC), so their UTC date is compared with
        /// today's local date.
        /// </summary>
        public static string GtdStatusField
        {
            // WHEN branches are tried in order, so a task that is overdue or due today or tomorrow
            // keeps that status even when its start date is later. Stored values are milliseconds,
            // hence the division by 1000 before unixepoch, and the "<>0" guard lets undated tasks
            // fall through to the start-date test. Example: due yesterday gives 1; no due date
            // with a start date next week gives 5.
            get
            {
                string sToday = "date('now','localtime')";
                string sDue = Fields.DUE_TIME + "<>0 AND date(" + Fields.DUE_TIME + "/1000,'unixepoch')";
                return "CASE WHEN " + sDue + "<" + sToday + " THEN " + Fields.GTDSTATUS_OVERDUE
                    + " WHEN " + sDue + "=" + sToday + " THEN " + Fields.GTDSTATUS_TODAY
                    + " WHEN " + sDue + "=date('now','localtime','+1 day') THEN " + Fields.GTDSTATUS_TOMORROW
                    + " WHEN " + Fields.START_TIME + "<>0 AND date(" + Fields.START_TIME + "/1000,'unixepoch')>" + sToday + " THEN " + Fields.GTDSTATUS_FUTURE
                    + " ELSE " + Fields.GTDSTATUS_ACTIVE + " END AS " + Fields.GTDSTATUS;
            }
        }

/// <summary>
/// Returns three comma-separated ORDER BY keys, so a direction appended by the caller, such as "
/// ASC" in ReorderAlphaPriorityByDate, applies only to the last key. The first key is the text Z99
/// for a blank priority and NULL otherwise; SQLite sorts NULL first in ascending order, so set
/// priorities come before blank ones.
/// </summary>
public static string AlphaPrioritySortField
{
  get
  {
    string s = null;
    s = s + "case ";
    s = s + "  when length(COALESCE(priorityString,\"\"))=0";
    s = s + "    then \"Z99\"";
    s = s + "  end,";
    s = s + "case ";
    // A leading letter casts to integer 0, so a letter followed by a positive number makes the
    // second key the letter and the third the number as an integer; A2 then sorts before A10,
    // which plain text order would reverse. Any other form sorts by the whole string ignoring
    // case, with a NULL third key.
    s = s + "  when cast(substr(priorityString, 1, 1) as integer) == 0 AND cast(substr(priorityString, 2) as integer) > 0";
    s = s + "    then substr(priorityString, 1, 1)";
    s = s + "  else";
    s = s + "    priorityString COLLATE NOCASE";
    s = s + "  end,";
    s = s + "case ";
    s = s + "  when cast(substr(priorityString, 1, 1) as integer) == 0 AND cast(substr(priorityString, 2) as integer) > 0";
    s = s + "     then cast(substr(priorityString, 2) as integer)";
    s = s + "  else";
    s = s + "     null";
    s = s + "  end";
    return s;
  }
}

        #region implements IUserIDField
        /// <summary>
        /// Reports userID, multiUserID and notify as the user columns; the notify index pairs
        /// notify with userID.
        /// </summary>
        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        public string GetNotifyField()
        {
            return Fields.NOTIFY;
        }
        #endregion

        #region implements IContactLinkFields
        /// <summary>
        /// Reports the semicolon-delimited contact link columns that the contact queries above
        /// match against.
        /// </summary>
        public string GetMultiContactNamesField()
        {
            return Fields.MULTICONTACTNAMES;
        }

        public string GetMultiContactIdsField()
        {
            return Fields.MULTICONTACTIDS;
        }
        #endregion

        public string GetPrivateField()
        {
            return Fields.PRIVATE;
        }
    }
}
