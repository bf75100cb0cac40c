/*
 * Maps calendar events onto the SQLite calendar table. It supplies the table schema, the index
 * statements, the column names and a fixed column order for reads, and answers the BaseTable and
 * field-interface lookups with those names. Two static builders turn a search text, a field choice
 * and an optional category filter into a WHERE clause with `?` placeholders. Each builder fills an
 * argument list in the same order as those placeholders. AddNoteToInternalEvents fills a note
 * column in an already loaded result table, reading each master event through GetRecord only once.
 * IsModifiedTimeSet widens the base rule so that writes touching only the instance-date range also
 * report true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.Common;
using System.Data;
using SQLitePCL;
using QuaviRex.Prefs;

namespace QuaviRex.Database
{
    /// <summary>
    /// Table class for calendar events; besides the abstract BaseTable members it exposes category,
    /// user, contact-link, private and notify column names for code that works across tables.
    /// </summary>
    public class Events : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
    {
        #region Constants

        /// <summary>
        /// Log tag returned by GetTag.
        /// </summary>
        private const string TAG = "Events";

        /// <summary>
        /// IF NOT EXISTS makes this safe to run on every start. Some defaults line up with the
        /// constants below: alarmMins -1 equals ALARM_NOT_SET, busyStatus 2 equals
        /// BUSY_STATUS_BUSY, and localTime 0 equals LOCALTIME_NOTSET.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS calendar (autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, id TEXT, alarmMins INTEGER DEFAULT -1, allDay INTEGER DEFAULT 0, startTimestampLocal INTEGER DEFAULT 0, endTimestampLocal INTEGER DEFAULT 0, startTimestampUTC INTEGER DEFAULT 0, endTimestampUTC INTEGER DEFAULT 0, endValidity TEXT DEFAULT '', externalId TEXT, location TEXT DEFAULT '', note TEXT DEFAULT '', parentId TEXT, rrule TEXT, subject TEXT DEFAULT '', clxcategory TEXT DEFAULT '', modifiedPC INTEGER DEFAULT 0, modifiedHH INTEGER DEFAULT 0, clxdeleted INTEGER DEFAULT 0, rruleTZ TEXT DEFAULT '', eventTZ TEXT DEFAULT '', exceptionDates TEXT DEFAULT '', customDates TEXT DEFAULT '', dataSource INTEGER DEFAULT 0, recordType INTEGER DEFAULT 2, version INTEGER DEFAULT 0, multiCategory TEXT DEFAULT '', multiContactIds TEXT DEFAULT '', multiContactNames TEXT DEFAULT '', private INTEGER DEFAULT 0, droidAlarm INTEGER DEFAULT -1, firstInstanceDate INTEGER DEFAULT 0, lastInstanceDate INTEGER DEFAULT 0, wirelessID TEXT DEFAULT '', originalInstanceDate INTEGER DEFAULT 0, lastSnooze INTEGER DEFAULT 0, modifiedForAndroid INTEGER DEFAULT 0, eventTZInfo TEXT DEFAULT '', completed INTEGER DEFAULT 0, busyStatus INTEGER DEFAULT 2,lastSnoozeTime INTEGER DEFAULT 0, locLong REAL DEFAULT 0, locLat REAL DEFAULT 0, alarmTone TEXT DEFAULT '',locName TEXT DEFAULT '', locCompany TEXT DEFAULT '', locStreet TEXT DEFAULT '', locCity TEXT DEFAULT '', locState TEXT DEFAULT '', locZip TEXT DEFAULT '', locCountry TEXT DEFAULT '', locMapType INTEGER DEFAULT 0, locMapFile TEXT DEFAULT '', locMapFileOther TEXT DEFAULT '', hasAttachment INTEGER DEFAULT 0, minAlarmTime INTEGER DEFAULT 0, localTime INTEGER DEFAULT 0, colorInt INTEGER DEFAULT 0, activityType TEXT DEFAULT '', activityTypeID INTEGER DEFAULT 0, createDate INTEGER DEFAULT 0,userID INTEGER DEFAULT 0, notify INTEGER DEFAULT 0, multiUserID TEXT DEFAULT '')";
        public const string TABLE_NAME = "calendar";

        /// <summary>
        /// Each index statement uses IF NOT EXISTS, so rerunning the Indexes list against an
        /// existing database adds nothing twice; the column lists are composite, with the first
        /// column leading the lookup.
        /// </summary>
        public const string INDEX_STARTTIMESTAMP_UTC = "CREATE INDEX IF NOT EXISTS startTimestampUTC ON calendar (startTimestampUTC, endTimestampUTC, firstInstanceDate)";
        public const string INDEX_FIRSTINSTANCEDATE = "CREATE INDEX IF NOT EXISTS firstInstanceDate ON calendar (firstInstanceDate, lastInstanceDate)";
        public const string INDEX_LASTINSTANCEDATE = "CREATE INDEX IF NOT EXISTS lastInstanceDate ON calendar (lastInstanceDate, firstInstanceDate)";
        /// <summary>
        /// Indexes notify together with userID, so lookups filtering on both columns can use it.
        /// </summary>
        public const string INDEX_NOTIFY = "CREATE INDEX IF NOT EXISTS Notify ON calendar (notify, userID)";

        /// <summary>
        /// Record type reported by GetRecordType for every row of this table.
        /// </summary>
        public const BaseTable.RecordType Type = RecordType.Event;

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// Takes its value from COL_NOTE (16), so it stays correct only while ALL_FIELDS keeps
            /// NOTE at that position.
            /// </summary>
            Notes = Fields.COL_NOTE,
        }

        /// <summary>
        /// Column names of the calendar table, plus the ordered ALL_FIELDS list and the COL_
        /// positions into it.
        /// </summary>
        public class Fields
        {
            public const string ID = "autoid";
            public const string UNUSED_ID = "id";
            public const string EXTERNAL_ID = "externalId";
            public const string SUBJECT = "subject";
            public const string NOTE = "note";
            public const string CATEGORY = "clxcategory";
            public const string START_TIME_LOCAL = "startTimestampLocal";
            public const string START_TIME_UTC = "startTimestampUTC";
            public const string END_TIME_LOCAL = "endTimestampLocal";
            public const string END_TIME_UTC = "endTimestampUTC";
            public const string ALL_DAY = "allDay";
            public const string LOCATION = "location";
            public const string ALARM_MINS = "alarmMins";
            public const string RECORD_TYPE = "recordType";
            public const string EVENT_TIMEZONE = "eventTZ";
            public const string MODIFIED_PC = "modifiedPC";
            public const string MODIFIED_HH = "modifiedHH";
            public const string SELLAZA_DELETED = "clxdeleted";
            public const string PARENT_ID = "parentId";
            public const string RRULE = "rrule";
            public const string EXCEPTION_DATES = "exceptionDates";
            public const string CUSTOM_DATES = "customDates";
            public const string DATA_SOURCE = "dataSource";
            public const string RRULE_TIMEZONE = "rruleTZ";
            public const string VERSION = "version";

            public const string MULTICATEGORY = "multiCategory";
            public const string MULTICONTACTIDS = "multiContactIds";
            public const string MULTICONTACTNAMES = "multiContactNames";
            public const string PRIVATE = "private";
            public const string UNUSED_DROIDALARM = "droidAlarm";
            public const string FIRSTINSTANCEDATE = "firstInstanceDate";
            public const string LASTINSTANCEDATE = "lastInstanceDate";
            public const string WIRELESSID = "wirelessID";
            public const string ORIGINAL_INSTANCE_DATE = "originalInstanceDate";
            public const string LASTSNOOZE = "lastSnooze";
            public const string MODIFIED_FOR_ANDROID = "modifiedForAndroid";
            public const string EVENT_TIMEZONE_INFO = "eventTZInfo";
            public const string COMPLETED = "completed";
            public const string BUSY_STATUS = "busyStatus";
            public const string LASTSNOOZETIME = "lastSnoozeTime";
            public const string LOCATION_LONGITUDE = "locLong";
            public const string LOCATION_LATITUDE = "locLat";
            public const string ALARMTONE = "alarmTone";
            public const string LOCATION_NAME = "locName";
            public const string LOCATION_COMPANY = "locCompany";
            public const string LOCATION_STREET = "locStreet";
            public const string LOCATION_CITY = "locCity";
            public const string LOCATION_STATE = "locState";
            public const string LOCATION_ZIP = "locZip";
            public const string LOCATION_COUNTRY = "locCountry";
            public const string LOCATION_MAPTYPE = "locMapType";
            public const string LOCATION_MAPFILE = "locMapFile";
            public const string LOCATION_MAPFILE_OTHER = "locMapFileOther";
            public const string HASATTACHMENT = "hasAttachment";
            public const string MINALARMTIME = "minAlarmTime";
            public const string LOCALTIME = "localTime";
            public const string COLORINT = "colorInt";
            public const string ACTIVITY_TYPE = "activityType";
            public const string ACTIVITY_TYPE_ID = "activityTypeID";
            public const string CREATEDATE = "createDate";
            public const string USERID = "userID";
            public const string NOTIFY = "notify";
            public const string MULTIUSERID = "multiUserID";
            /// <summary>
            /// Read order for the table, deliberately different from the column order in
            /// CREATE_TABLE; for example, colorInt comes after createDate here. Each COL_ constant
            /// below must equal the index of its name in this array, so inserting or moving an
            /// entry means renumbering every following COL_ value.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[] { ID,
            SUBJECT, CATEGORY, START_TIME_UTC, END_TIME_UTC, ALL_DAY, ALARM_MINS, MODIFIED_PC, MODIFIED_HH,
            RECORD_TYPE, RRULE, EXCEPTION_DATES, CUSTOM_DATES, EVENT_TIMEZONE,
            UNUSED_ID, EXTERNAL_ID, NOTE, LOCATION, VERSION, START_TIME_LOCAL,
            MULTICATEGORY, MULTICONTACTIDS, MULTICONTACTNAMES, PRIVATE,
            UNUSED_DROIDALARM, FIRSTINSTANCEDATE, LASTINSTANCEDATE,PARENT_ID,
            END_TIME_LOCAL, WIRELESSID, ORIGINAL_INSTANCE_DATE, LASTSNOOZE,
            MODIFIED_FOR_ANDROID, RRULE_TIMEZONE, EVENT_TIMEZONE_INFO,
            COMPLETED,BUSY_STATUS,LASTSNOOZETIME,
            LOCATION_LONGITUDE,LOCATION_LATITUDE,ALARMTONE,LOCATION_NAME,
            LOCATION_COMPANY,LOCATION_STREET,LOCATION_CITY,LOCATION_STATE,
            LOCATION_ZIP,LOCATION_COUNTRY,LOCATION_MAPTYPE,LOCATION_MAPFILE,LOCATION_MAPFILE_OTHER,
            HASATTACHMENT,MINALARMTIME,LOCALTIME,ACTIVITY_TYPE,ACTIVITY_TYPE_ID,
            CREATEDATE,COLORINT,USERID,NOTIFY,MULTIUSERID
            };

            /// <summary>
            /// Positions in ALL_FIELDS; for example, ALL_FIELDS[16] is "note", hence COL_NOTE = 16,
            /// and the last entry, multiUserID, sits at 60.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_SUBJECT = 1;
            public const short COL_CATEGORY = 2;
            public const short COL_START_TIME_UTC = 3;
            public const short COL_END_TIME_UTC = 4;
            public const short COL_ALL_DAY = 5;
            public const short COL_ALARM_MINS = 6;
            public const short COL_MODIFIED_PC = 7;
            public const short COL_MODIFIED_HH = 8;
            public const short COL_RECORD_TYPE = 9;
            public const short COL_RRULE = 10;
            public const short COL_EXCEPTION_DATES = 11;
            public const short COL_CUSTOM_DATES = 12;
            public const short COL_EVENT_TIMEZONE = 13;
            public const short COL_UNUSED_ID = 14;
            public const short COL_EXTERNAL_ID = 15;
            public const short COL_NOTE = 16;
            public const short COL_LOCATION = 17;
            public const short COL_VERSION = 18;
            public const short COL_START_TIME_LOCAL = 19;
            public const short COL_MULTICATEGORY = 20;
            public const short COL_MULTICONTACTIDS = 21;
            public const short COL_MULTICONTACTNAMES = 22;
            public const short COL_PRIVATE = 23;
            public const short COL_DROIDALARM = 24;
            public const short COL_FIRSTINSTANCEDATE = 25;
            public const short COL_LASTINSTANCEDATE = 26;
            public const short COL_PARENT_ID = 27;
            public const short COL_END_TIME_LOCAL = 28;
            public const short COL_WIRELESSID = 29;
            public const short COL_ORIGINAL_INSTANCE_DATE = 30;
            public const short COL_LASTSNOOZE = 31;
            public const short COL_MODIFIED_FOR_ANDROID = 32;
            public const short COL_RRULE_TIMEZONE = 33;
            public const short COL_EVENT_TIMEZONE_INFO = 34;
            public const short COL_COMPLETED = 35;
            public const short COL_BUSY_STATUS = 36;
            public const short COL_LASTSNOOZETIME = 37;
            public const short COL_LOCATION_LONGITUDE = 38;
            public const short COL_LOCATION_LATITUDE = 39;
            public const short COL_ALARMTONE = 40;
            public const short COL_LOCATION_NAME = 41;
            public const short COL_LOCATION_COMPANY = 42;
            public const short COL_LOCATION_STREET = 43;
            public const short COL_LOCATION_CITY = 44;
            public const short COL_LOCATION_STATE = 45;
            public const short COL_LOCATION_ZIP = 46;
            public const short COL_LOCATION_COUNTRY = 47;
            public const short COL_LOCATION_MAPTYPE = 48;
            public const short COL_LOCATION_MAPFILE = 49;
            public const short COL_LOCATION_MAPFILE_OTHER = 50;
            public const short COL_HASATTACHMENT = 51;
            public const short COL_MINALARMTIME = 52;
            public const short COL_LOCALTIME = 53;
            public const short COL_ACTIVITY_TYPE = 54;
            public const short COL_ACTIVITY_TYPE_ID = 55;
            public const short COL_CREATEDATE = 56;
            public const short COL_COLORINT = 57;
            public const short COL_USERID = 58;
            public const short COL_NOTIFY = 59;
            public const short COL_MULTIUSERID = 60;
        }

        /// <summary>
        /// Numbered 0 to 4 in order, matching the BUSY_STATUS_ int constants below; the two sets
        /// must change together.
        /// </summary>
        public enum BusyStatus { Free = 0, Tentative, Busy, OutOfOffice, WorkingElsewhere };

        /// <summary>
        /// Backed by long so it can be compared directly with the INTEGER localTime column; the
        /// values mirror the LOCALTIME_ int constants.
        /// </summary>
        public enum LocalTimeOption : long
        {
            NotSet = 0,
            AutomaticOn = 1,
            AutomaticOff = 2,
            ManualOn = 3,
            ManualOff = 4
        };

        /// <summary>
        /// Int forms of LocalTimeOption, for code that works with raw column values.
        /// </summary>
        public const int LOCALTIME_NOTSET = 0;
        public const int LOCALTIME_AUTOMATIC_ON = 1;
        public const int LOCALTIME_AUTOMATIC_OFF = 2;
        public const int LOCALTIME_MANUAL_ON = 3;
        public const int LOCALTIME_MANUAL_OFF = 4;

        /// <summary>
        /// Int forms of BusyStatus; BUSY_STATUS_BUSY (2) is also the column default.
        /// </summary>
        public const int BUSY_STATUS_FREE = 0;
        public const int BUSY_STATUS_TENTATIVE = 1;
        public const int BUSY_STATUS_BUSY = 2;
        public const int BUSY_STATUS_OUT_OF_OFFICE = 3;
        public const int BUSY_STATUS_WORKING_ELSEWHERE = 4;

        /// <summary>
        /// Same value as the alarmMins column default, so a newly inserted row without an alarm
        /// reads back as ALARM_NOT_SET.
        /// </summary>
        public const long ALARM_NOT_SET = -1;
        /// <summary>
        /// The extremes of Int64 serve as sentinels for lastInstanceDate, keeping them outside any
        /// real timestamp range.
        /// </summary>
        public const long LASTINSTANCE_NOMOREINSTANCES = Int64.MaxValue;
        public const long LASTINSTANCE_EARLIESTINSTANCE = Int64.MinValue;

        #endregion

        #region AbstractTable methods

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
            return Events.TAG;
        }
        public override string[] GetFields()
        {
            return Fields.ALL_FIELDS;
        }

        public override string GetIDField()
        {
            return Events.Fields.ID;
        }

        public override BaseTable.RecordType GetRecordType()
        {
            return Events.Type;
        }

        /// <summary>
        /// BaseTable treats modifiedHH as this table's modification column; modifiedPC is not
        /// reported here.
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
        /// Rows are marked through clxdeleted, the column BaseTable is given as the deletion flag.
        /// </summary>
        public override string GetDeletedField()
        {
            return Fields.SELLAZA_DELETED;
        }


        #endregion

        #region Constructor

        /// <summary>
        /// Holds no state of its own; the connection and owning Database are kept by BaseTable.
        /// </summary>
        public Events(DbConnection dbConnection, Database db)
            : base(dbConnection, db)
        {

        }

        #endregion

        #region ICategoryFields implementation

        /// <summary>
        /// These two overrides name the same columns as GetMultiCategoryField and GetCategoryField
        /// below, so both routes must stay in agreement.
        /// </summary>
        protected override string FieldCategories
        {
            get { return Fields.MULTICATEGORY; }
        }

        protected override string FieldCategory
        {
            get { return Fields.CATEGORY; }
        }

        /// <summary>
        /// Single-category column, the one the search builders match by text.
        /// </summary>
        public string GetCategoryField()
        {
            return Fields.CATEGORY;
        }

        public string GetMultiCategoryField()
        {
            return Fields.MULTICATEGORY;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Compares only year, month and day, so times of 23:59 and 00:01 on the same date match,
        /// while 23:59 and 00:01 the next day do not.
        /// </summary>
        public static bool IsOnSameDay(DateTime dtDate1, DateTime dtDate2)
        {
            // No time zone conversion is done, so a UTC and a local DateTime are compared by their
            // raw components.
            return ((dtDate1.Year == dtDate2.Year && dtDate1.Month == dtDate2.Month && dtDate1.Day == dtDate2.Day));
        }

        #endregion

        #region BaseTable methods

        /// <summary>
        /// Widens the base check so that an update containing only firstInstanceDate and/or
        /// lastInstanceDate also returns true.
        /// </summary>
        protected override bool IsModifiedTimeSet(Dictionary<string, object> values)
        {
            // The base result wins whenever it is already true; the extra test below runs only
            // when it is false.
            bool bReturn = base.IsModifiedTimeSet(values);
            if (bReturn == false)
            {
                // At most two keys can qualify, so larger dictionaries skip the counting.
                if (values.Count <= 2)
                {
                    int iCounter = 0;
                    if (values.ContainsKey(Events.Fields.LASTINSTANCEDATE))
                    {
                        iCounter++;
                    }

                    if (values.ContainsKey(Events.Fields.FIRSTINSTANCEDATE))
                    {
                        iCounter++;
                    }

                    // True only when every key is one of the two instance-date fields. Tracing it:
                    // {firstInstanceDate, lastInstanceDate} counts 2 of 2 and returns true;
                    // {firstInstanceDate, subject} counts 1 of 2 and returns false; an empty
                    // dictionary counts 0 of 0 and also returns true.
                    if (values.Count == iCounter)
                    {
                        bReturn = true;
                    }
                }
            }
            return bReturn;
        }

        #endregion

        #region Search by text

        /// <summary>
        /// Builds a WHERE clause of OR-ed LIKE tests and fills listSelectionArgs in the same order
        /// as its `?` placeholders. For example, "lunch" with SubjectNotes and the filter
        /// {"Work","-"} gives "(subject LIKE ? OR note LIKE ?) AND (multiCategory LIKE ? OR
        /// length(multiCategory)=0)" with the arguments "%lunch%", "%lunch%", "%;Work;%".
        /// </summary>
        public static string BuildSearchSelection(EventsPrefs.SearchFieldOption searchFieldOption, string sSearchText, out List<string> listSelectionArgs, string[] sCategoryFilter)
        {
            // With no search text, both the selection and the argument list come back null, and
            // the category filter is not applied either.
            if (String.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }

            string sSelection = null;

            listSelectionArgs = new List<string>();

            // Subject is always searched; any option not listed in the switch searches subject
            // alone.
            sSelection = Fields.SUBJECT + " LIKE ?";
            listSelectionArgs.Add("%" + sSearchText + "%");
            switch (searchFieldOption)
            {
                case EventsPrefs.SearchFieldOption.SubjectNotes:
                    sSelection += " OR " + Fields.NOTE + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;

                // All and AllExceptNotes share the same steps; the check below decides whether
                // notes are included.
                case EventsPrefs.SearchFieldOption.All:
                case EventsPrefs.SearchFieldOption.AllExceptNotes:
                    {
                        if (searchFieldOption != EventsPrefs.SearchFieldOption.AllExceptNotes)
                        {
                            sSelection += " OR " + Fields.NOTE + " LIKE ?";
                            listSelectionArgs.Add("%" + sSearchText + "%");
                        }

                        sSelection += " OR " + Fields.LOCATION + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");

                        sSelection += " OR " + Fields.CATEGORY + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");

                        sSelection += " OR " + Fields.MULTICATEGORY + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");

                        sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
                        listSelectionArgs.Add(";%" + sSearchText + "%;");
                    }
                    break;

                default:
                    break;
            }

            // The text conditions are parenthesized before the AND, so their ORs do not bind with
            // the category ORs.
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                sSelection = "(" + sSelection + ") AND (";
                string sOp = "";
                foreach (string sCat in sCategoryFilter)
                {
                    if (sOp.Length > 0)
                        sOp += " OR ";

                    // "-" selects rows with an empty multiCategory and adds no argument, so the
                    // placeholder count still matches the list.
                    if (sCat.Equals("-"))
                    {
                        sOp += "length(" + Fields.MULTICATEGORY + ")=0";
                    }
                    else
                    {
                        sOp += Fields.MULTICATEGORY + " LIKE ?";

                        // Wrapping the name in semicolons matches it only as a whole entry between
                        // delimiters within multiCategory.
                        listSelectionArgs.Add("%;" + sCat + ";%");
                    }
                }
                sSelection += sOp;
                sSelection += ")";
            }

            // The clause holds only column names and placeholders; the search text and category
            // names travel in listSelectionArgs.
            return sSelection;
        }


        #endregion

        #region Internal event methods

        /// <summary>
        /// Adds a note column to rows that carry a master_id, copying the note from each master
        /// event; it does nothing if the table is null, has no rows, or already has a note column.
        /// </summary>
        public void AddNoteToInternalEvents(DataTable recordsInternalEvents)
        {
            // Are there any events to check notes for?
            if (recordsInternalEvents == null || recordsInternalEvents.Rows.Count == 0)
                return;

            // If the query results already contain the note column, then we don't need to retrieve notes.
            if (recordsInternalEvents.Columns.Contains(Fields.NOTE) == true)
                return;

            // The column is added before the loop, so rows without a found master keep the
            // column's default value.
            recordsInternalEvents.Columns.Add(Fields.NOTE, typeof(string));

            long lMasterID = 0;
            // Caches each master's note, so several rows sharing one master_id cost a single
            // GetRecord call.
            Dictionary<long, string> htNotes = new Dictionary<long, string>();     // Contains notes for all internal events
            foreach (DataRow dataRow in recordsInternalEvents.Rows)
            {
                // The unboxing cast requires master_id to hold an Int64; DBNull or any other type
                // throws InvalidCastException here.
                lMasterID = (long)dataRow["master_id"];

                // Rows with a master_id of zero or below are left without a note.
                if (lMasterID > 0)
                {
                    // Do we have any notes for this master event already?  If so, no need to retrieve new ones.
                    if (htNotes.ContainsKey(lMasterID) == true)
                    {
                        dataRow[Fields.NOTE] = htNotes[lMasterID];
                    }
                    else
                    {
                        // We don't have notes for this master event yet.  Try to retrieve the note for the
                        // master event.
                        using (DataTable recordsEvent = GetRecord(lMasterID))
                        {
                            // A master that is not found is not cached, so later rows with that
                            // same id query it again.
                            if (recordsEvent.Rows.Count > 0)
                            {
                                DataRow dataRow1 = recordsEvent.Rows[0];
                                // `as string` turns a DBNull note into null instead of throwing.
                                htNotes[lMasterID] = (dataRow1[Fields.NOTE] as string);
                                dataRow[Fields.NOTE] = (dataRow1[Fields.NOTE] as string);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region IUserIDField Members

        /// <summary>
        /// User column named for IUserIDField.
        /// </summary>
        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        #endregion

        #region IMultiUsers Members

        /// <summary>
        /// Column holding multiple user ids for an event.
        /// </summary>
        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        #endregion

        #region INotify implementation

        /// <summary>
        /// Notify column; it is also the leading column of INDEX_NOTIFY.
        /// </summary>
        public string GetNotifyField()
        {
            return Events.Fields.NOTIFY;
        }

        #endregion

        #region IContactNamesField Implementation

        /// <summary>
        /// Column searched with semicolon-wrapped patterns by both search builders.
        /// </summary>
        public string GetMultiContactNamesField()
        {
            return Fields.MULTICONTACTNAMES;
        }

        #endregion

        #region IContactIDsField Implementation

        /// <summary>
        /// Column of linked contact ids, paired with multiContactNames.
        /// </summary>
        public string GetMultiContactIdsField()
        {
            return Fields.MULTICONTACTIDS;
        }

        #endregion

        #region Indexes

        /// <summary>
        /// Builds a new list on every get, so a caller that modifies it does not affect other
        /// callers.
        /// </summary>
        public override List<string> Indexes
        {
            // Same four statements as the constants above, in the order they are run.
            get { return new List<string>() { INDEX_STARTTIMESTAMP_UTC, INDEX_FIRSTINSTANCEDATE, INDEX_LASTINSTANCEDATE, INDEX_NOTIFY }; }
        }

        #endregion

        #region Search with join

        /// <summary>
        /// Same clause, arguments and category filter as the overload above, with sJoin as an extra
        /// output.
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
            // sJoin is null on every path in this method, including the early return.
            sJoin = null;

            sSelection = Fields.SUBJECT + " LIKE ?";
            listSelectionArgs.Add("%" + sSearchText + "%");
            switch (searchFieldOption)
            {
                case EventsPrefs.SearchFieldOption.SubjectNotes:
                    sSelection += " OR " + Fields.NOTE + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    break;

                case EventsPrefs.SearchFieldOption.All:
                case EventsPrefs.SearchFieldOption.AllExceptNotes:
                    {
                        if (searchFieldOption != EventsPrefs.SearchFieldOption.AllExceptNotes)
                        {
                            sSelection += " OR " + Fields.NOTE + " LIKE ?";
                            listSelectionArgs.Add("%" + sSearchText + "%");
                        }

                        sSelection += " OR " + Fields.LOCATION + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");

                        // The only difference from the other overload: the category column is
                        // qualified with the table name, keeping the reference unambiguous if the
                        // query joins another table that also has a clxcategory column.
                        sSelection += " OR " + TABLE_NAME + "." + Fields.CATEGORY + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");

                        sSelection += " OR " + Fields.MULTICATEGORY + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");

                        sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
                        listSelectionArgs.Add(";%" + sSearchText + "%;");
                    }
                    break;

                default:
                    break;
            }

            // Same category filter as the other overload: "-" tests for an empty multiCategory,
            // and any other name adds a "%;name;%" argument.
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                sSelection = "(" + sSelection + ") AND (";
                string sOp = "";
                foreach (string sCat in sCategoryFilter)
                {
                    if (sOp.Length > 0)
                        sOp += " OR ";

                    if (sCat.Equals("-"))
                    {
                        sOp += "length(" + Fields.MULTICATEGORY + ")=0";
                    }
                    else
                    {
                        sOp += Fields.MULTICATEGORY + " LIKE ?";

                        listSelectionArgs.Add("%;" + sCat + ";%");
                    }
                }
                sSelection += sOp;
                sSelection += ")";
            }

            // The returned clause must be used together with listSelectionArgs, in the order that
            // was built.
            return sSelection;
        }


        #endregion

        #region IPrivateField Members
        /// <summary>
        /// Private flag column, an INTEGER that defaults to 0.
        /// </summary>
        public string GetPrivateField()
        {
            return Fields.PRIVATE;
        }

        #endregion
    }
}
