/*
 * Describes the internal_events table, whose rows each carry a master_id that the code treats as
 * the id of an owning event, and provides queries over it. The class gives BaseTable the table
 * name, schema, column list, indexes and key columns through overrides. Its own where clauses use
 * ? placeholders, with the arguments collected in the same order. Search selections and contact
 * queries match semicolon-delimited lists in text columns with LIKE patterns. A static filter
 * thins a loaded result so that each recurring master keeps one instance near a given day.
 */
namespace QuaviRex.Database
{
    using QuaviRex.Prefs;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using static QuaviRex.Prefs.EventsPrefs;

    /// <summary>
    /// Rows are read and written through BaseTable; the interfaces are met by the Get...Field
    /// methods further down.
    /// </summary>
    public class InternalEvents : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
    {
        private const string TAG = "InternalEvents";
        /// <summary>
        /// The column order here differs from ALL_FIELDS, so positional reads with the COL_
        /// constants hold only for rows selected with ALL_FIELDS, not for SELECT * results. Most
        /// columns default to 0 or an empty string, but master_id has no default and can be NULL.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS internal_events"
            + " (_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT"
            + ", master_id INTEGER"
            + ", startUTC INTEGER DEFAULT 0"
            + ", endUTC INTEGER DEFAULT 0"
            + ", isAllDay INTEGER DEFAULT 0"
            + ", alarmInstance INTEGER DEFAULT 0"
            + ", colorInt INTEGER DEFAULT 0"
            + ", displayDay INTEGER DEFAULT 0"
            + ", displayTime INTEGER DEFAULT 0"
            + ", internal_recordType INTEGER DEFAULT 2"
            + ", recurring_parentId INTEGER DEFAULT 0"
            + ", internal_modifiedPC INTEGER DEFAULT 0"
            + ", internal_modifiedHH INTEGER DEFAULT 0"
            + ", subject TEXT DEFAULT ''"
            + ", clxcategory TEXT DEFAULT ''"
            + ", location TEXT DEFAULT ''"
            + ", rrule TEXT DEFAULT ''"
            + ", private INTEGER DEFAULT 0"
            + ", multiContactNames TEXT DEFAULT ''"
            + ", multiCategory TEXT DEFAULT ''"
            + ", completed INTEGER DEFAULT 0"
            + ", multiContactIds TEXT DEFAULT ''"
            + ", busyStatus INTEGER DEFAULT 2"
            + ", lastSnooze INTEGER DEFAULT 0"
            + ", lastSnoozeTime INTEGER DEFAULT 0"
            + ", alarmTone TEXT DEFAULT ''"
            + ", emoji TEXT DEFAULT ''"
            + ", activityType TEXT DEFAULT ''"
            + ", activityTypeID INTEGER DEFAULT 0"
            + ", createDate INTEGER DEFAULT 0"
            + ",hasNote INTEGER DEFAULT 0"
            + ", userID INTEGER DEFAULT 0"
            + ", multiUserID TEXT DEFAULT '')";
        public const string TABLE_NAME = "internal_events";
        /// <summary>
        /// Each index statement uses IF NOT EXISTS, so running it again on an existing database
        /// changes nothing; all five are handed out through Indexes.
        /// </summary>
        public const string INDEX_DISPLAYDAY = "CREATE INDEX IF NOT EXISTS displayDay ON internal_events (displayDay)";
        public const string INDEX_STARTUTC = "CREATE INDEX IF NOT EXISTS startUTC ON internal_events (startUTC)";
        /// <summary>
        /// Composite index serving queries that filter on internal_recordType and then range over
        /// or sort by startUTC.
        /// </summary>
        public const string INDEX_RECORDTYPE_STARTUTC = "CREATE INDEX IF NOT EXISTS "
            + "internal_recordType_startUTC ON internal_events (internal_recordType, startUTC)";
        public const string INDEX_MASTER_ID = "CREATE INDEX IF NOT EXISTS master_id ON internal_events (master_id)";
        public const string INDEX_ALARM_INSTANCE = "CREATE INDEX IF NOT EXISTS alarmInstance ON internal_events (alarmInstance)";

        /// <summary>
        /// Means no alarm, matching the 0 default of the alarmInstance column.
        /// </summary>
        public const long ALARM_NOT_SET = 0;

        public override string GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public override string GetTableName()
        {
            return TABLE_NAME;
        }

        public override string GetTag()
        {
            return TAG;
        }

        public override string[] GetFields()
        {
            return Fields.ALL_FIELDS;
        }

        public override string GetIDField()
        {
            return Fields.ID;
        }

        public override RecordType GetRecordType()
        {
            return RecordType.Event;
        }

        /// <summary>
        /// Of the two modified columns, internal_modifiedHH is the one reported to BaseTable.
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
        /// The table has no deleted column, so null is returned.
        /// </summary>
        public override string GetDeletedField()
        {
            return null;
        }

        public InternalEvents(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
            // nothing to do
        }

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            Title = Fields.COL_SUBJECT,
            Categories = Fields.COL_MULTICATEGORY,
            StartDate = Fields.COL_START_TIME_UTC,
            EndDate = Fields.COL_END_TIME_UTC,
            AllDayEvent = Fields.COL_ALL_DAY,
            AlarmDue = Fields.COL_ALARM_INSTANCE,
            Status = Fields.COL_COMPLETED,
            Private = Fields.COL_PRIVATE,
            LinkedName = Fields.COL_MULTICONTACTNAME,
            LinkedID = Fields.COL_MULTICONTACTIDS,
            Location = Fields.COL_LOCATION,
            RRule = Fields.COL_RRULE,
        }

        public class Fields
        {
            public const string ID = "_id";
            public const string MASTER_ID = "master_id";
            public const string START_TIME_UTC = "startUTC";
            public const string END_TIME_UTC = "endUTC";
            public const string ALL_DAY = "isAllDay";
            public const string ALARM_INSTANCE = "alarmInstance";
            public const string DISPLAY_DAY = "displayDay";
            public const string DISPLAY_TIME = "displayTime";
            public const string COLOR_INT = "colorInt";
            public const string RECORD_TYPE = "internal_recordType";
            public const string RECURRING_PARENT_ID = "recurring_parentId";
            public const string MODIFIED_PC = "internal_modifiedPC";
            public const string MODIFIED_HH = "internal_modifiedHH";
            public const string EMOJI = "emoji";
            public const string SUBJECT = "subject";
            public const string CATEGORY = "clxcategory";
            public const string LOCATION = "location";
            public const string RRULE = "rrule";
            public const string PRIVATE = "private";
            public const string MULTICONTACTNAMES = "multiContactNames";
            public const string MULTICATEGORY = "multiCategory";
            public const string COMPLETED = "completed";
            public const string MULTICONTACTIDS = "multiContactIds";
            public const string BUSY_STATUS = "busyStatus";
            public const string LASTSNOOZE = "lastSnooze";
            public const string LASTSNOOZETIME = "lastSnoozeTime";
            public const string ALARMTONE = "alarmTone";
            public const string ACTIVITY_TYPE = "activityType";
            public const string ACTIVITY_TYPE_ID = "activityTypeID";
            public const string CREATEDATE = "createDate";
            public const string HASNOTE = "hasNote";
            public const string USERID = "userID";
            public const string MULTIUSERID = "multiUserID";

            /// <summary>
            /// Each COL_ value is the index of its name in ALL_FIELDS; moving or inserting a name
            /// there means renumbering these and FieldIndex. For example, COL_SUBJECT is 12 because
            /// subject is the thirteenth entry.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_MASTER = 1;
            public const short COL_DISPLAY_DAY = 2;
            public const short COL_DISPLAY_TIME = 3;
            public const short COL_START_TIME_UTC = 4;
            public const short COL_END_TIME_UTC = 5;
            public const short COL_ALL_DAY = 6;
            public const short COL_ALARM_INSTANCE = 7;
            public const short COL_COLOR_INT = 8;
            public const short COL_RECURRING_PARENT_ID = 9;
            public const short COL_RECORD_TYPE = 10;
            public const short COL_EMOJI = 11;
            public const short COL_SUBJECT = 12;
            public const short COL_CATEGORY = 13;
            public const short COL_LOCATION = 14;
            public const short COL_RRULE = 15;
            public const short COL_PRIVATE = 16;
            public const short COL_MULTICONTACTNAME = 17;
            public const short COL_MULTICATEGORY = 18;
            public const short COL_COMPLETED = 19;
            public const short COL_MULTICONTACTIDS = 20;
            public const short COL_BUSYSTATUS = 21;
            public const short COL_LASTSNOOZE = 22;
            public const short COL_LASTSNOOZETIME = 23;
            public const short COL_ALARMTONE = 24;
            public const short COL_ACTIVITY_TYPE = 25;
            public const short COL_ACTIVITY_TYPE_ID = 26;
            public const short COL_CREATEDATE = 27;
            public const short COL_HASNOTE = 28;
            public const short COL_USERID = 29;
            public const short COL_MULTIUSERID = 30;

            /// <summary>
            /// This is the select list GetFields hands to BaseTable, and it defines the COL_
            /// positions, so reordering it silently shifts every positional read.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[]{
                ID,
                MASTER_ID,
                DISPLAY_DAY,
                DISPLAY_TIME,
                START_TIME_UTC,
                END_TIME_UTC,
                ALL_DAY,
                ALARM_INSTANCE,
                COLOR_INT,
                RECURRING_PARENT_ID,
                RECORD_TYPE,
                EMOJI,
                SUBJECT,
                CATEGORY,
                LOCATION,
                RRULE,
                PRIVATE,
                MULTICONTACTNAMES,
                MULTICATEGORY,
                COMPLETED,
                MULTICONTACTIDS,
                BUSY_STATUS,
                LASTSNOOZE,
                LASTSNOOZETIME,
                ALARMTONE,
                ACTIVITY_TYPE,
                ACTIVITY_TYPE_ID,
                CREATEDATE,
                HASNOTE,
                USERID,
                MULTIUSERID
            };
        }

        /// <summary>
        /// Point the base class at this table's multi-category column and its single-category
        /// column.
        /// </summary>
        protected override string FieldCategories
        {
            get
            {
                return Fields.MULTICATEGORY;
            }
        }

        protected override string FieldCategory
        {
            get
            {
                return Fields.CATEGORY;
            }
        }

        /// <summary>
        /// Removes the rows whose master_id equals the given event id, passing the id as a bound
        /// argument rather than inlining it.
        /// </summary>
        public void DeleteRecordByEventID(long lEventID)
        {
            DeleteRecords(Fields.MASTER_ID + "=?", new string[] { lEventID.ToString() });
        }

        /// <summary>
        /// Reads only master_id from the row with the given internal id and returns 0 when no row
        /// is found. A NULL master_id makes the unboxing cast throw, since DBNull cannot be cast to
        /// long.
        /// </summary>
        public long GetEventID(long lInternalEventID)
        {
            long lEventID = 0;
            DataTable dTable = GetRecord(lInternalEventID, new string[] { Fields.MASTER_ID });
            if (dTable != null && dTable.Rows.Count > 0)
            {
                lEventID = (long)dTable.Rows[0][0];
            }

            return lEventID;
        }

        /// <summary>
        /// Builds a where clause with ? placeholders and fills listSelectionArgs with one argument
        /// per placeholder, in the same order. sJoin is set only when the clause refers to note
        /// from the joined calendar table. Empty or null search text returns null for all three
        /// outputs, and the category filter is then ignored.
        /// </summary>
        public static string BuildSearchSelection(EventsPrefs.SearchFieldOption searchFieldOption, string sSearchText, out List<string> listSelectionArgs, out string sJoin, string[] sCategoryFilter)
        {
            if (String.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                sJoin = null;
                return null;
            }

            string sSelection = null;
            listSelectionArgs = new List<string>();
            sJoin = null;

            // The subject match is always present; any option the switch does not handle leaves it
            // as the only text condition.
            sSelection = Fields.SUBJECT + " LIKE ?";
            listSelectionArgs.Add("%" + sSearchText + "%");

            switch (searchFieldOption)
            {
                case SearchFieldOption.SubjectNotes:
                    // note is not a column of this table, so the calendar join on master_id is
                    // added whenever note is searched. Example for "abc": subject LIKE ? OR note
                    // LIKE ?, with two "%abc%" arguments.
                    sJoin = "JOIN calendar ON " + TABLE_NAME + "." + Fields.MASTER_ID + "=calendar.autoid";
                    sSelection += " OR note LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;

                case SearchFieldOption.All:
                case SearchFieldOption.AllExceptNotes:
                    // All and AllExceptNotes share the matches that follow; only All adds the note
                    // match and the join.
                    if (searchFieldOption != SearchFieldOption.AllExceptNotes)
                    {
                        sJoin = "JOIN calendar ON " + TABLE_NAME + "." + Fields.MASTER_ID + "=calendar.autoid";
                        sSelection += " OR note LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");
                    }

                    sSelection += " OR " + Fields.LOCATION + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");

                    sSelection += " OR " + TABLE_NAME + "." + Fields.CATEGORY + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");

                    sSelection += " OR " + Fields.MULTICATEGORY + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");

                    sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
                    // This pattern starts and ends with a semicolon, so it matches only when the
                    // stored value begins and ends with ';' and contains the text somewhere
                    // between.
                    listSelectionArgs.Add(";%" + sSearchText + "%;");
                    break;
            }

            // The text conditions are wrapped in parentheses so the AND applies to all of them.
            // Example: the filter {"Work", "-"} appends AND (multiCategory LIKE ? OR
            // length(multiCategory)=0) and adds one argument, "%;Work;%".
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                sSelection = "(" + sSelection + ") AND (";
                String sExtraSelect = "";
                foreach (String sCat in sCategoryFilter)
                {
                    if (sExtraSelect.Length > 0)
                    {
                        sExtraSelect += " OR ";
                    }
                    // The unfiled marker adds no placeholder and so no argument, which keeps the
                    // list aligned with the ? marks.
                    if (sCat.Equals("-")) //UNFILED
                    {
                        sExtraSelect += "length(" + Fields.MULTICATEGORY + ")=0";
                    }
                    else
                    {
                        sExtraSelect += Fields.MULTICATEGORY + " LIKE ?"; //Handles multiple categories searches
                        // Wrapping the name in semicolons matches one whole entry of the delimited
                        // list, so "Work" does not match ";Homework;".
                        listSelectionArgs.Add("%;" + sCat + ";%");
                    }
                }
                sSelection += sExtraSelect;
                sSelection += ")";
            }

            return sSelection;
        }

        public string GetCategoryField()
        {
            return Memos.Fields.CATEGORY;
        }

        public string GetMultiCategoryField()
        {
            return Memos.Fields.MULTICATEGORY;
        }


        /// <summary>
        /// Finds events linked to the contact that start before now, newest first unless sorted by
        /// alarm date. An empty table is disposed and null is returned instead.
        /// </summary>
        public DataTable GetLastActionForContact(long lContactID, bool bIncludeCompleted, ContactsPrefs.SortByFollowupOption sort = ContactsPrefs.SortByFollowupOption.None, bool bSortAscending = true)
        {
            string whereClause = null;
            List<string> listWhereClauseValues = new List<string>();

            whereClause = InternalEvents.Fields.MULTICONTACTIDS + " LIKE ? AND " + InternalEvents.Fields.START_TIME_UTC + " < ?";
            // Wrapping the id in semicolons keeps id 12 from matching an entry such as 112 or 120
            // in multiContactIds.
            listWhereClauseValues.Add("%;" + lContactID.ToString() + ";%");
            // The current UTC time, converted by BaseTable.ToDateTime and passed as text for
            // comparison with startUTC.
            listWhereClauseValues.Add(BaseTable.ToDateTime(DateTime.UtcNow, true).ToString());

            if (!bIncludeCompleted)
            {
                whereClause += " AND " + InternalEvents.Fields.COMPLETED + "=?";
                listWhereClauseValues.Add("0");
            }

            string sortClause = InternalEvents.Fields.START_TIME_UTC + " DESC";
            // bSortAscending is consulted only for the alarm-date sort; the default start-time
            // order is fixed.
            if (sort == ContactsPrefs.SortByFollowupOption.AlarmDate)
            {
                sortClause = InternalEvents.Fields.ALARM_INSTANCE + (bSortAscending ? " ASC" : " DESC");
            }

            DataTable dTable = GetRecords(whereClause, listWhereClauseValues.ToArray(), sortClause);
            if (dTable != null && dTable.Rows.Count <= 0)
            {
                dTable.Dispose();
                dTable = null;
            }

            return dTable;
        }

        /// <summary>
        /// Counterpart of GetLastActionForContact for events starting now or later, earliest first.
        /// The column list is selectable and falls back to ALL_FIELDS through GetFields. Completed
        /// events are included by default here.
        /// </summary>
        public DataTable GetNextActionForContact(long lContactID, string[] sFields = null, bool bIncludeCompleted = true, ContactsPrefs.SortByFollowupOption sort = ContactsPrefs.SortByFollowupOption.None, bool bSortAscending = true)
        {
            string whereClause = null;
            List<string> listWhereClauseValues = new List<string>();

            if (sFields == null)
            {
                sFields = GetFields();
            }

            whereClause = InternalEvents.Fields.MULTICONTACTIDS + " LIKE ? AND " + InternalEvents.Fields.START_TIME_UTC + " >= ?";
            listWhereClauseValues.Add("%;" + lContactID.ToString() + ";%");
            listWhereClauseValues.Add(BaseTable.ToDateTime(DateTime.UtcNow, true).ToString());

            if (!bIncludeCompleted)
            {
                whereClause += " AND " + InternalEvents.Fields.COMPLETED + "=?";
                listWhereClauseValues.Add("0");
            }

            string sortClause = InternalEvents.Fields.START_TIME_UTC + " ASC";
            if (sort == ContactsPrefs.SortByFollowupOption.AlarmDate)
            {
                sortClause = InternalEvents.Fields.ALARM_INSTANCE + (bSortAscending ? " ASC" : " DESC");
            }

            DataTable dTable = GetRecords(sFields, whereClause, listWhereClauseValues.ToArray(), sortClause, null);

            // An empty result is disposed and replaced by null, so callers need only test for
            // null.
            if (dTable != null && dTable.Rows.Count <= 0)
            {
                dTable.Dispose();
                dTable = null;
            }

            return dTable;
        }

        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        /// <summary>
        /// This table has no notify column, so null is returned.
        /// </summary>
        public string GetNotifyField()
        {
            return null;
        }

        /// <summary>
        /// A new list is built on each read, and every statement in it is IF NOT EXISTS.
        /// </summary>
        public override List<string> Indexes => new List<string>() { INDEX_DISPLAYDAY, INDEX_STARTUTC, INDEX_RECORDTYPE_STARTUTC, INDEX_MASTER_ID, INDEX_ALARM_INSTANCE };

        public string GetMultiContactNamesField()
        {
            return Memos.Fields.MULTICONTACTNAMES;
        }

        public string GetMultiContactIdsField()
        {
            return Memos.Fields.MULTICONTACTIDS;
        }

        /// <summary>
        /// Works in place on a loaded result. Rows with a non-blank rrule are grouped by master_id,
        /// and each group keeps one row: the earliest whose display day is on or after the target
        /// day, or failing that a past one. Rows without an rrule are untouched. Example, with days
        /// counted from the target: a group on -3, -1, +2 and +5 keeps +2, and a group on -3 and -1
        /// keeps -1 when rows come in that order.
        /// </summary>
        public static void FilterRecurringsToOnlyLatest(DataTable records, DateTime dtDate)
        {
            if (records == null)
            {
                Log.e(TAG, "FilterRecurringsToOnlyLatest() invalid records");
                return;
            }

            Log.d(TAG, "FilterRecurringsToOnlyLatest()");

            int iRecordsRemoved = 0;

            // DateTime.MinValue means no day was given, so today is used; any other value is moved
            // to local time before the time of day is dropped.
            if (dtDate == DateTime.MinValue)
            {
                dtDate = DateTime.Now;
            }
            else
            {
                dtDate = dtDate.ToLocalTime();
            }
            // Truncating to local midnight lets an instance later on the target day still count as
            // on or after it.
            dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 0, 0, 0, 0, DateTimeKind.Local); //Ignore time

            Dictionary<long, List<DataRow>> dictRecurringMasters = new Dictionary<long, List<DataRow>>();

            foreach (DataRow drRecord in records.Rows)
            {
                // as string yields null for DBNull, and IsNullOrWhiteSpace then treats the row as
                // non-recurring.
                string sRRule = drRecord[Fields.RRULE] as string;
                if (!string.IsNullOrWhiteSpace(sRRule))
                {
                    // Recurring rows must have master_id set, since a DBNull here makes the cast
                    // throw.
                    long lMasterID = (long)drRecord[Fields.MASTER_ID];

                    List<DataRow> recurrences = null;
                    if (!dictRecurringMasters.ContainsKey(lMasterID))
                    {
                        recurrences = new List<DataRow>();
                        dictRecurringMasters[lMasterID] = recurrences;
                    }
                    else
                    {
                        recurrences = dictRecurringMasters[lMasterID];
                    }
                    recurrences.Add(drRecord);
                }
            }

            foreach (long lMasterID in dictRecurringMasters.Keys)
            {
                DataRow drToKeep = null;
                DataRow drDayPast = null;
                DateTime dtClosestInFuture = DateTime.MaxValue;

                List<DataRow> recurrences = dictRecurringMasters[lMasterID];
                foreach (DataRow drRecurrence in recurrences)
                {
                    // displayDay is an integer column; it is converted through
                    // BaseTable.ToDateTime and then to local time so that it compares with the
                    // local-midnight target.
                    DateTime dtRecurrenceDisplayDayLocal = BaseTable.ToDateTime((long)drRecurrence[Fields.DISPLAY_DAY]).ToLocalTime();

                    // Keeps the smallest day on or after the target; when two rows share that day,
                    // the first one met stays.
                    if (dtRecurrenceDisplayDayLocal < dtClosestInFuture && dtRecurrenceDisplayDayLocal >= dtDate)
                    {
                        drToKeep = drRecurrence;
                        dtClosestInFuture = dtRecurrenceDisplayDayLocal;
                    }

                    // Any past day is below dtClosestInFuture, whether that is still MaxValue or
                    // an already-found future day, so each past row overwrites drDayPast. It ends
                    // as the past row that comes last in list order and is used only when no
                    // future row exists.
                    if (dtRecurrenceDisplayDayLocal < dtClosestInFuture && dtRecurrenceDisplayDayLocal < dtDate)
                    {
                        //Garauntees that if no future event is found, the last past event is chosen to be displayed.
                        drDayPast = drRecurrence;
                    }
                }

                DataRow drTheOne = drToKeep != null ? drToKeep : drDayPast;

                // The loop walks the group's own list rather than records.Rows, so removing rows
                // from the table inside it does not disturb the enumeration.
                foreach (DataRow drRecurrence in recurrences)
                {
                    if (drRecurrence != drTheOne)
                    {
                        records.Rows.Remove(drRecurrence); //This will remove everything before and after
                        iRecordsRemoved++;
                    }
                }
            }

            Log.d(TAG, "FilterRecurringsToOnlyLatest() Removed " + iRecordsRemoved.ToString() + " instance records from results");
        }

        public string GetPrivateField() => Memos.Fields.PRIVATE;
    }
}
