/*
 * Keeps a table of pending reminders derived from internal event instances and from tasks, and
 * carries out snooze and dismiss against it. BuildAlarms empties the table and refills it by
 * querying each source table within an optional time window and passing every row to an Add
 * method, which skips unset or stale alarms and copies display fields into a new alarm row. Each
 * alarm points back to its source through parentId, an event or task ID told apart by recordType,
 * and, for events, parentId2, the internal event ID. Snooze and dismiss first resolve whichever of
 * the alarm ID and parent IDs the caller passed as 0, then update the source rows and finally the
 * alarm row. Snooze state is also saved on the source rows, so a later rebuild recreates the
 * snoozed time instead of losing it.
 */
using QuaviRex.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace QuaviRex.Database
{
    public class Alarms : BaseTable, IUserIDField
    {
        private const string TAG = "Alarms";

        /// <summary>
        /// Columns the Add methods leave out take the defaults declared here, 0 for integers or an
        /// empty string for text. For example, a task alarm never sets lastSnooze or parentId2, and
        /// the Dictionary overload of AddInternalEventAlarm may omit parentId2 and userID. Those
        /// columns read back as 0.
        /// </summary>
        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME +
            " (" +
            Fields.ID + " " + DbHelper.COLUMN_PRIMARY_KEY + ", " +
            Fields.RECORD_TYPE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.NAME + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.ALARM_TIME + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.LAST_SNOOZE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.MODIFIED + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.PARENTID + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.PARENTID2 + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.STATUS + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.LOCATION + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.ISRECURRING + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.PRIVATE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.START_TIME + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.ALARM_SOUND_URI + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.ALLDAY + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.DISPLAYDAY + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.MULTICATEGORY + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.CREATEDATE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.USERID + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.MULTIUSERID + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.PROJECT + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING +
            ")";

        /// <summary>
        /// The name of the table
        /// </summary>
        public const string TABLE_NAME = "alarms";

        /// <summary>
        /// Each index pairs a lookup column with a second column: userID with private, and parentId
        /// or parentId2 with _id. The parent pairs match the filters used by GetID and the
        /// Delete*Alarm methods.
        /// </summary>
        public const string INDEX_USERID = "CREATE INDEX IF NOT EXISTS IndexUserID ON " + TABLE_NAME + " (" + Fields.USERID + ", " + Fields.PRIVATE + ")";
        public const string INDEX_PARENTID = "CREATE INDEX IF NOT EXISTS IndexParentID ON " + TABLE_NAME + " (" + Fields.PARENTID + ", " + Fields.ID + ")";
        public const string INDEX_PARENTID2 = "CREATE INDEX IF NOT EXISTS IndexParentID2 ON " + TABLE_NAME + " (" + Fields.PARENTID2 + ", " + Fields.ID + ")";

        public const RecordType Type = RecordType.Unknown;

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
            return Type;
        }

        public override string GetModifiedField()
        {
            return Fields.MODIFIED;
        }

        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        public Alarms(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// Categories come from the multiCategory column. There is no single-category column, so
        /// FieldCategory returns null.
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
                return null;
            }
        }

        public class Fields
        {
            public const string ID = "_id";
            public const string RECORD_TYPE = "recordType";
            public const string NAME = "name";
            public const string ALARM_TIME = "alarmTime";
            public const string LAST_SNOOZE = "lastSnooze";
            public const string MODIFIED = "modified";
            public const string PARENTID = "parentId";
            public const string PARENTID2 = "parentId2";
            public const string STATUS = "status";
            public const string LOCATION = "location";
            public const string ISRECURRING = "isRecurring";
            public const string PRIVATE = "private";
            public const string START_TIME = "startTime";
            public const string ALARM_SOUND_URI = "alarmSoundUri";
            public const string ALLDAY = "allday";
            public const string DISPLAYDAY = "displayDay";
            public const string MULTICATEGORY = "multiCategory";
            public const string CREATEDATE = "createDate";
            public const string USERID = "userID";
            public const string MULTIUSERID = "multiUserID";
            public const string PROJECT = "project";

            public const short COL_ID = 0;
            public const short COL_RECORD_TYPE = 1;
            public const short COL_NAME = 2;
            public const short COL_ALARM_TIME = 3;
            public const short COL_LAST_SNOOZE = 4;
            public const short COL_MODIFIED = 5;
            public const short COL_PARENTID = 6;
            public const short COL_PARENTID2 = 7;
            public const short COL_STATUS = 8;
            public const short COL_LOCATION = 9;
            public const short COL_ISRECURRING = 10;
            public const short COL_PRIVATE = 11;
            public const short COL_START_TIME = 12;
            public const short COL_ALARM_SOUND_URI = 13;
            public const short COL_ALLDAY = 14;
            public const short COL_DISPLAYDAY = 15;
            public const short COL_MULTICATEGORY = 16;
            public const short COL_CREATEDATE = 17;
            public const short COL_USERID = 18;
            public const short COL_MULTIUSERID = 19;
            public const short COL_PROJECT = 20;

            /// <summary>
            /// ALL_FIELDS lists the columns in the same order as CREATE_TABLE, so each entry's
            /// array index equals its COL_* value; for example, USERID is at 18 and PROJECT at 20.
            /// Adding or moving a column means changing the CREATE_TABLE text, the COL_* constants
            /// and this array together.
            /// </summary>
            public static readonly string[] ALL_FIELDS = {ID, RECORD_TYPE, NAME, ALARM_TIME, LAST_SNOOZE, MODIFIED, PARENTID, PARENTID2, STATUS, LOCATION, ISRECURRING, PRIVATE, START_TIME, ALARM_SOUND_URI, ALLDAY, DISPLAYDAY, MULTICATEGORY, CREATEDATE, USERID, MULTIUSERID, PROJECT};
        }

        /// <summary>
        /// Stored as a long in the status column. The Add methods always write Active, and the
        /// snooze and dismiss methods here change the alarm time or delete the row rather than
        /// change its status.
        /// </summary>
        public enum Status
        {
            Active = 0,
            Snoozed = 1,
            Dismissed = 2,
            Completed = 3,
        }

        public void DeleteEventAlarm(long lEventID)
        {
            // parentId holds either an event ID or a task ID, so the recordType test limits the
            // delete to event alarms. Both values are passed as strings, in the same order as the
            // two placeholders.
            DeleteRecords(Fields.PARENTID + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM + DbHelper.OPERATOR_AND + Fields.RECORD_TYPE + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lEventID.ToString(), ((long)RecordType.Event).ToString() });
        }

        public void DeleteInternalEventAlarm(long lInternalEventID)
        {
            // Only the internal-event Add methods write parentId2, so the filter uses that column
            // alone, with no recordType test.
            DeleteRecords(Fields.PARENTID2 + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lInternalEventID.ToString() });
        }

        /// <summary>
        /// Task alarms also use parentId, so the filter checks recordType as well: a task ID equal
        /// to an event ID leaves the event's alarms alone.
        /// </summary>
        public void DeleteTaskAlarm(long lTaskID)
        {
            DeleteRecords(Fields.PARENTID + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM + DbHelper.OPERATOR_AND + Fields.RECORD_TYPE + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lTaskID.ToString(), ((long)RecordType.Task).ToString() });
        }

        /// <summary>
        /// Does a full rebuild: every existing alarm is deleted first, including snoozed ones.
        /// Event alarms are then added before task alarms, each pass in its own transaction. A
        /// snoozed time survives only because the snooze methods also write it to the source rows,
        /// which the Add methods read back.
        /// </summary>
        public void BuildAlarms(DateTime dtStart, DateTime dtEnd, InternalEvents tableInternalEvents, Tasks tableTasks)
        {
            Log.d(TAG, "BuildAlarms() START");
            DeleteAllRecords();

            Log.d(TAG, "Building Internal Event Alarms");
            BuildInternalEventAlarms(dtStart, dtEnd, tableInternalEvents);

            Log.d(TAG, "Building Task Alarms");
            BuildTaskAlarms(dtStart, dtEnd, tableTasks);

            Log.d(TAG, "BuildAlarms() END");
        }

        /// <summary>
        /// Queries internal events whose alarm instance lies strictly between the bounds and adds
        /// an alarm for each one. DateTime.MinValue or MaxValue for a bound means no limit on that
        /// side; with both unlimited the where clause stays empty. The transaction opens on the
        /// first returned row, so an empty result never begins one, and it is committed once after
        /// all rows.
        /// </summary>
        private void BuildInternalEventAlarms(DateTime dtStart, DateTime dtEnd, InternalEvents table)
        {
            string sWhere = "";
            List<string> whereParams = new List<string>();
            int count = 0;
            bool inTransaction = false;

            if (dtStart != DateTime.MinValue && dtStart != DateTime.MaxValue)
            {
                if (sWhere.Length > 0)
                    sWhere += DbHelper.OPERATOR_AND;
                sWhere += InternalEvents.Fields.ALARM_INSTANCE + " > " + DbHelper.PARAM;
                // Parameters are appended in the same order as the placeholders they fill. For
                // example, with dtStart set to MinValue and dtEnd set, the clause has one "<"
                // condition and the list holds one value.
                whereParams.Add((ToDateTime(dtStart, true)).ToString());
            }
            if (dtEnd != DateTime.MinValue && dtEnd != DateTime.MaxValue)
            {
                if (sWhere.Length > 0)
                    sWhere += DbHelper.OPERATOR_AND;
                sWhere += InternalEvents.Fields.ALARM_INSTANCE + " < " + DbHelper.PARAM;
                whereParams.Add((ToDateTime(dtEnd, true)).ToString());
            }

            using (DataTable tblEvents = table.GetRecords(sWhere, whereParams.ToArray()))
            {
                if (tblEvents != null && tblEvents.Rows.Count > 0)
                {
                    foreach (DataRow row in tblEvents.Rows)
                    {
                        if (inTransaction == false)
                        {
                            inTransaction = true;
                            BeginTransaction();
                        }

                        AddInternalEventAlarm(row);
                        count++;
                    }
                }
            }

            if (inTransaction == true)
                CommitTransaction();

            // count is the number of rows handed to AddInternalEventAlarm, not the number
            // inserted. That method silently skips rows whose alarm is 0 or older than seven days.
            Log.d(TAG, "BuildInternalEventAlarms() built " + count + " alarms (Start: " + dtStart + ", End: " + dtEnd + ")");
        }

        /// <summary>
        /// Uses the same window and lazy-transaction pattern as BuildInternalEventAlarms, applied
        /// to the task alarmTime column, and keeps no count.
        /// </summary>
        private void BuildTaskAlarms(DateTime dtStart, DateTime dtEnd, Tasks table)
        {
            string sWhere = "";
            List<string> whereParams = new List<string>();
            bool inTransaction = false;

            if (dtStart != DateTime.MinValue && dtStart != DateTime.MaxValue)
            {
                if (sWhere.Length > 0)
                    sWhere += DbHelper.OPERATOR_AND;
                sWhere += Tasks.Fields.ALARM_TIME + " > " + DbHelper.PARAM;
                whereParams.Add((ToDateTime(dtStart, true)).ToString());
            }
            if (dtEnd != DateTime.MinValue && dtEnd != DateTime.MaxValue)
            {
                if (sWhere.Length > 0)
                    sWhere += DbHelper.OPERATOR_AND;
                sWhere += Tasks.Fields.ALARM_TIME + " < " + DbHelper.PARAM;
                whereParams.Add((ToDateTime(dtEnd, true)).ToString());
            }

            using (DataTable tblTasks = table.GetRecords(sWhere, whereParams.ToArray()))
            {
                if (tblTasks != null && tblTasks.Rows.Count > 0)
                {
                    foreach (DataRow row in tblTasks.Rows)
                    {
                        if (inTransaction == false)
                        {
                            inTransaction = true;
                            BeginTransaction();
                        }

                        AddTaskAlarm(row);
                    }
                }
            }

            if (inTransaction == true)
                CommitTransaction();
        }

        /// <summary>
        /// Builds one event alarm from an internal event row, reading columns by position. The
        /// effective alarm is the instance's alarm time, unless a later snooze was recorded; then
        /// it becomes the snooze moment plus the snooze length. For example, instance 1000, last
        /// snooze time 5000 and snooze 300000 give 305000. A row whose effective alarm is 0, or not
        /// after the point seven days before now, produces no insert.
        /// </summary>
        public void AddInternalEventAlarm(DataRow record)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();
            long lAlarmTime = 0;
            long lLastSnooze = 0;
            long lLastSnoozeTime;

            // lDisplayDay is local midnight of today and lKeepDate is this moment minus seven
            // days. Both are converted by ToDateTime(..., true), so they compare in the same form
            // as the stored alarm times.
            DateTime dt = DateTime.Now;
            long lDisplayDay = ToDateTime(new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local), true);
            long lKeepDate = ToDateTime(dt.AddDays(-7), true);

            // The (long) casts unbox directly, so these columns must hold 64-bit integers; a
            // DBNull or another boxed type throws InvalidCastException.
            lAlarmTime = (long)record[InternalEvents.Fields.COL_ALARM_INSTANCE];
            lLastSnooze = (long)record[InternalEvents.Fields.COL_LASTSNOOZE];
            lLastSnoozeTime = (long)record[InternalEvents.Fields.COL_LASTSNOOZETIME];
            if (lLastSnoozeTime != 0 && lLastSnoozeTime > lAlarmTime)
            {
                lAlarmTime = lLastSnoozeTime + lLastSnooze;
            }

            if (lAlarmTime != 0 && lAlarmTime > lKeepDate)
            {
                // Set the foreign records
                newRecord.Add(Fields.PARENTID, record[InternalEvents.Fields.COL_MASTER]); // Event ID
                newRecord.Add(Fields.PARENTID2, record[InternalEvents.Fields.COL_ID]); // Internal Event ID;

                // Copy basic record information
                newRecord.Add(Fields.NAME, record[InternalEvents.Fields.COL_SUBJECT]);
                newRecord.Add(Fields.LOCATION, record[InternalEvents.Fields.COL_LOCATION]);
                // The recurring flag is 1 when the recurrence rule is a non-blank string. Null,
                // DBNull, a non-string value or whitespace all give 0.
                newRecord.Add(Fields.ISRECURRING, string.IsNullOrWhiteSpace(record[InternalEvents.Fields.COL_RRULE] as string) ? 0 : 1);
                newRecord.Add(Fields.PRIVATE, record[InternalEvents.Fields.COL_PRIVATE]);
                newRecord.Add(Fields.START_TIME, record[InternalEvents.Fields.COL_START_TIME_UTC]);
                newRecord.Add(Fields.ALLDAY, record[InternalEvents.Fields.COL_ALL_DAY]);
                newRecord.Add(Fields.DISPLAYDAY, lDisplayDay);
                newRecord.Add(Fields.MULTICATEGORY, record[InternalEvents.Fields.COL_MULTICATEGORY]);

                // Set the snooze and alarm time, leave 0 to be active
                newRecord.Add(Fields.LAST_SNOOZE, lLastSnooze);
                newRecord.Add(Fields.ALARM_TIME, lAlarmTime);
                // A new alarm always starts Active, even when it was rebuilt from a snooze. Its
                // modified value is written as 0, matching what the snooze methods store.
                newRecord.Add(Fields.STATUS, (long)Status.Active);

                // Add the user ID
                newRecord.Add(Fields.USERID, record.GetInt64(InternalEvents.Fields.COL_USERID));


                // recordType Event marks parentId as an event ID. DeleteEventAlarm and the
                // single-parent branch of GetID filter on this value.
                newRecord.Add(Fields.RECORD_TYPE, (long)RecordType.Event);
                newRecord.Add(Fields.MODIFIED, 0);
                newRecord.Add(Fields.CREATEDATE, ToDateTime(DateTime.UtcNow, true));

                AddRecord(newRecord);
            }
        }

        /// <summary>
        /// Does the same work as the DataRow overload, reading by InternalEvents column name from a
        /// dictionary. The internal event ID and the userID key are copied only when present;
        /// otherwise those alarm columns fall back to their default 0. Every other key read here
        /// must exist, because the dictionary indexer throws KeyNotFoundException for a missing
        /// key. The (long) casts need boxed longs.
        /// </summary>
        public void AddInternalEventAlarm(Dictionary<string, object> record)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();
            long lAlarmTime = 0;
            long lLastSnooze = 0;
            long lLastSnoozeTime;

            DateTime dt = DateTime.Now;
            long lDisplayDay = ToDateTime(new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local), true);
            long lKeepDate = ToDateTime(dt.AddDays(-7), true);

            lAlarmTime = (long)record[InternalEvents.Fields.ALARM_INSTANCE];
            lLastSnooze = (long)record[InternalEvents.Fields.LASTSNOOZE];
            lLastSnoozeTime = (long)record[InternalEvents.Fields.LASTSNOOZETIME];
            if (lLastSnoozeTime != 0 && lLastSnoozeTime > lAlarmTime)
            {
                lAlarmTime = lLastSnoozeTime + lLastSnooze;
            }

            if (lAlarmTime != 0 && lAlarmTime > lKeepDate)
            {
                // Set the foreign records
                newRecord.Add(Fields.PARENTID, record[InternalEvents.Fields.MASTER_ID]); // Event ID

                if (record.ContainsKey(InternalEvents.Fields.ID))
                {
                    newRecord.Add(Fields.PARENTID2, record[InternalEvents.Fields.ID]); // Internal Event ID;
                }

                // Copy basic record information
                newRecord.Add(Fields.NAME, record[InternalEvents.Fields.SUBJECT]);
                newRecord.Add(Fields.LOCATION, record[InternalEvents.Fields.LOCATION]);
                newRecord.Add(Fields.ISRECURRING, string.IsNullOrWhiteSpace(record[InternalEvents.Fields.RRULE] as string) ? 0 : 1);
                newRecord.Add(Fields.PRIVATE, record[InternalEvents.Fields.PRIVATE]);
                newRecord.Add(Fields.START_TIME, record[InternalEvents.Fields.START_TIME_UTC]);
                newRecord.Add(Fields.ALLDAY, record[InternalEvents.Fields.ALL_DAY]);
                newRecord.Add(Fields.DISPLAYDAY, lDisplayDay);
                newRecord.Add(Fields.MULTICATEGORY, record[InternalEvents.Fields.MULTICATEGORY]);

                // Set the snooze and alarm time, leave 0 to be active
                newRecord.Add(Fields.LAST_SNOOZE, lLastSnooze);
                newRecord.Add(Fields.ALARM_TIME, lAlarmTime);
                newRecord.Add(Fields.STATUS, (long)Status.Active);

                // Add the user ID
                if (record.ContainsKey(Fields.USERID))
                {
                    newRecord.Add(Fields.USERID, record[Fields.USERID]);
                }

                newRecord.Add(Fields.RECORD_TYPE, (long)RecordType.Event);
                newRecord.Add(Fields.MODIFIED, 0);
                newRecord.Add(Fields.CREATEDATE, ToDateTime(DateTime.UtcNow, true));

                AddRecord(newRecord);
            }
        }

        /// <summary>
        /// Builds one task alarm from a task row, with the same zero and seven-day cutoff as event
        /// alarms. There is no snooze adjustment, because SnoozeTaskAlarm writes the new time
        /// straight into the task's alarm column. The task is stored as all-day, with its due date
        /// as the start time and its project copied; lastSnooze keeps its default 0.
        /// </summary>
        public void AddTaskAlarm(DataRow record)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();
            long lAlarmTime = 0;

            DateTime dt = DateTime.Now;
            long lDisplayDay = ToDateTime(new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local), true);
            long lKeepDate = ToDateTime(dt.AddDays(-7), true);

            lAlarmTime = (long)record[Tasks.Fields.COL_ALARMTIME];
            if (lAlarmTime != 0 && lAlarmTime > lKeepDate)
            {
                // Set the foreign record
                newRecord.Add(Fields.PARENTID, record[Tasks.Fields.COL_ID]); // Task ID

                // Copy basic record info
                newRecord.Add(Fields.NAME, record[Tasks.Fields.COL_SUBJECT]);
                newRecord.Add(Fields.LOCATION, record[Tasks.Fields.COL_LOCATION]);
                newRecord.Add(Fields.ISRECURRING, string.IsNullOrWhiteSpace(record[Tasks.Fields.COL_RRULE] as string) ? 0 : 1);
                newRecord.Add(Fields.PRIVATE, record[Tasks.Fields.COL_PRIVATE]);
                newRecord.Add(Fields.START_TIME, record[Tasks.Fields.COL_DUEDATE]);
                newRecord.Add(Fields.ALLDAY, 1L);
                newRecord.Add(Fields.DISPLAYDAY, lDisplayDay);
                newRecord.Add(Fields.MULTICATEGORY, record[Tasks.Fields.COL_MULTICATEGORY]);

                // Set the alarm time
                newRecord.Add(Fields.ALARM_TIME, lAlarmTime);
                newRecord.Add(Fields.STATUS, (long)Status.Active);

                // Set the userID
                if (record.Table.Columns.Contains(Tasks.Fields.USERID))
                {
                    // The column test is by name, but the value is read by the COL_USERID
                    // position, so that position has to be the same column.
                    newRecord.Add(Fields.USERID, record.GetInt64(Tasks.Fields.COL_USERID));
                }

                newRecord.Add(Fields.PROJECT, record[Tasks.Fields.COL_PROJECT]);
                newRecord.Add(Fields.RECORD_TYPE, (long)RecordType.Task);
                newRecord.Add(Fields.MODIFIED, 0);
                newRecord.Add(Fields.CREATEDATE, ToDateTime(DateTime.UtcNow, true));

                AddRecord(newRecord);
            }
        }

        /// <summary>
        /// Snoozes an event alarm. The new time is the current UTC time truncated to whole seconds
        /// plus the snooze length. For example, at 10:15:42.870 with lSnoozeTimeMS 300000, the new
        /// time is 10:20:42.000. That time goes into the internal event instance and the alarm row.
        /// The snooze length and moment are stored on the event, so AddInternalEventAlarm can
        /// derive the alarm from them after a rebuild.
        /// </summary>
        public void SnoozeEventAlarm(Events tableEvents, InternalEvents tableInternalEvents, long lAlarmID, long lEventID, long lInternalEventID, long lSnoozeTimeMS)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();
            DateTime dtNow = DateTime.UtcNow;
            // Setting milliseconds to 0 drops the sub-second part before the snooze length is
            // added. Kind is fixed to Utc to match dtNow.
            long lSnoozeTime = ToDateTime(new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second, 0, DateTimeKind.Utc).AddMilliseconds(lSnoozeTimeMS), true);

            // Determine the IDs
            if (lAlarmID != 0)
            {
                // A missing parent makes both parents reload from the alarm row, so a parent the
                // caller did pass is replaced by the stored value.
                if (lEventID == 0 || lInternalEventID == 0)
                {
                    GetParentIds(lAlarmID, out lEventID, out lInternalEventID);
                }
            }
            else
            {
                // Without an alarm ID, any non-zero parent is enough to look the alarm up. With
                // all three IDs 0, nothing is resolved and the updates below run with those zeros.
                if (lInternalEventID != 0 || lEventID != 0)
                {
                    if (lAlarmID == 0)
                    {
                        lAlarmID = GetID(lEventID, lInternalEventID, RecordType.Event);
                    }
                }
            }

            // Update the alarm time on the event
            newRecord.Clear();
            // The one newRecord dictionary is cleared and refilled before each of the three
            // updates. Each UpdateRecord call therefore sees only the columns added just before
            // it.
            newRecord.Add(InternalEvents.Fields.ALARM_INSTANCE, lSnoozeTime);
            newRecord.Add(InternalEvents.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
            tableInternalEvents.UpdateRecord(lInternalEventID, newRecord);

            // Update the last snooze time
            newRecord.Clear();
            // lastSnooze stores the snooze length in milliseconds, and lastSnoozeTime stores the
            // untruncated current time. AddInternalEventAlarm adds the two together.
            newRecord.Add(Events.Fields.LASTSNOOZE, lSnoozeTimeMS);
            newRecord.Add(Events.Fields.LASTSNOOZETIME, ToDateTime(dtNow, true));
            newRecord.Add(Events.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
            tableEvents.UpdateRecord(lEventID, newRecord);

            // Update the alarm
            newRecord.Clear();
            newRecord.Add(Fields.ALARM_TIME, lSnoozeTime);
            // The alarm row gets the same snoozed time as the instance, and modified is reset to 0
            // as in the Add methods.
            newRecord.Add(Fields.MODIFIED, 0);
            UpdateRecord(lAlarmID, newRecord);
        }

        /// <summary>
        /// Task counterpart of SnoozeEventAlarm, computing the new time the same way. It writes
        /// that time to both the task's alarm column and the alarm row. The snooze length is stored
        /// on the task, with no separate snooze moment.
        /// </summary>
        public void SnoozeTaskAlarm(Tasks tableTasks, long lAlarmID, long lTaskID, long lSnoozeTimeMS)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();
            DateTime dtNow = DateTime.UtcNow;
            long lSnoozeTime = ToDateTime(new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second, 0, DateTimeKind.Utc).AddMilliseconds(lSnoozeTimeMS), true);

            // Determine the IDs
            if (lAlarmID != 0)
            {
                long lTempEventID = 0;
                if (lTaskID == 0)
                {
                    // The alarm's parentId is the task ID. parentId2 goes into a throwaway
                    // variable, since task alarms do not set it.
                    GetParentIds(lAlarmID, out lTaskID, out lTempEventID);
                }
            }
            else
            {
                if (lTaskID != 0 && lAlarmID == 0)
                {
                    // Passing parentId2 as 0 sends GetID to its parentId branch, which also
                    // requires the Task record type.
                    lAlarmID = GetID(lTaskID, 0, RecordType.Task);
                }
            }

            // Update the alarm time on the task
            newRecord.Clear();
            newRecord.Add(Tasks.Fields.ALARM_TIME, lSnoozeTime);
            newRecord.Add(Tasks.Fields.LASTSNOOZE, lSnoozeTimeMS);
            newRecord.Add(Tasks.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
            tableTasks.UpdateRecord(lTaskID, newRecord);

            // Update the alarm
            newRecord.Clear();
            newRecord.Add(Fields.ALARM_TIME, lSnoozeTime);
            newRecord.Add(Fields.MODIFIED, 0);
            UpdateRecord(lAlarmID, newRecord);
        }

        /// <summary>
        /// Resolves the IDs, reads the alarm's isRecurring flag, then hands off to DismissEvent.
        /// The flag is true only when the stored value is exactly 1; a missing alarm row leaves it
        /// false. DismissEvent repeats the same ID resolution on the IDs already filled in here.
        /// </summary>
        public void DismissEventAlarm(Events tableEvents, InternalEvents tableInternalEvents, long lAlarmID, long lEventID, long lInternalEventID)
        {
            // Determine the IDs
            if (lAlarmID != 0)
            {
                if (lEventID == 0 || lInternalEventID == 0)
                {
                    GetParentIds(lAlarmID, out lEventID, out lInternalEventID);
                }
            }
            else
            {
                if (lInternalEventID != 0 || lEventID != 0)
                {
                    if (lAlarmID == 0)
                    {
                        lAlarmID = GetID(lEventID, lInternalEventID, RecordType.Event);
                    }
                }
            }

            // Determine if this is a recurring alarm/event
            bool bIsRecurring = false;
            // isRecurring must be read before DismissEvent runs, because DismissEvent deletes the
            // alarm row at the end.
            using (DataTable alarm = GetRecord(lAlarmID, Fields.ISRECURRING))
            {
                if (alarm != null && alarm.Rows.Count > 0)
                {
                    bIsRecurring = (long)alarm.Rows[0][0] == 1;
                }
            }

            DismissEvent(tableEvents, tableInternalEvents, lAlarmID, lEventID, lInternalEventID, bIsRecurring);
        }

        /// <summary>
        /// Clears the alarm state on the source event and then deletes the alarm row. The
        /// instance's alarm time is always zeroed. For a one-off event, the event's alarm-minutes
        /// setting becomes ALARM_NOT_SET. For a recurring event, that setting stays and
        /// MINALARMTIME moves to the next instance's start.
        /// </summary>
        public void DismissEvent(Events tableEvents, InternalEvents tableInternalEvents, long lAlarmID, long lEventID, long lInternalEventID, bool bIsRecurring)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();

            // Determine the IDs
            if (lAlarmID != 0)
            {
                if (lEventID == 0 || lInternalEventID == 0)
                {
                    GetParentIds(lAlarmID, out lEventID, out lInternalEventID);
                }
            }
            else
            {
                if (lInternalEventID != 0 || lEventID != 0)
                {
                    if (lAlarmID == 0)
                    {
                        lAlarmID = GetID(lEventID, lInternalEventID, RecordType.Event);
                    }
                }
            }

            // Remove the alarm time from the event
            newRecord.Clear();
            // 0L keeps the boxed value a long, the same type the Add methods unbox when they read
            // this column back.
            newRecord.Add(InternalEvents.Fields.ALARM_INSTANCE, 0L);
            newRecord.Add(InternalEvents.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
            tableInternalEvents.UpdateRecord(lInternalEventID, newRecord);

            // Remove the alarm minute setting from the event, or set it to the next value
            newRecord.Clear();
            // A recurring event keeps its alarm-minutes setting, so later instances can still
            // raise alarms.
            if (!bIsRecurring)
            {
                newRecord.Add(Events.Fields.ALARM_MINS, Events.ALARM_NOT_SET);
                newRecord.Add(Events.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
                tableEvents.UpdateRecord(lEventID, newRecord);
            }
            else
            {
                // The next instance is the first row, in ascending start order, with the same
                // master and a start strictly after the current one. For starts 100, 200 and 300
                // with the current one at 200, lNextAlarmTime becomes 300. Dismissing the one at
                // 300 gives 0, which is still written. If the current instance has no start time,
                // the event is left unchanged.
                long lLastEventDateTime = 0, lNextAlarmTime = 0;

                // Get the start time for the current internal event
                using (DataTable internalEvent = tableInternalEvents.GetRecord(lInternalEventID, InternalEvents.Fields.START_TIME_UTC))
                {
                    if (internalEvent != null && internalEvent.Rows.Count > 0)
                    {
                        lLastEventDateTime = (long)internalEvent.Rows[0][0];
                    }
                }

                if (lLastEventDateTime != 0)
                {
                    // Get the next internal event
                    using (DataTable internalEvent = tableInternalEvents.GetRecords(new string[] { InternalEvents.Fields.START_TIME_UTC }, InternalEvents.Fields.START_TIME_UTC + DbHelper.OPERATOR_GREATER_THAN + DbHelper.PARAM + DbHelper.OPERATOR_AND + InternalEvents.Fields.MASTER_ID + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lLastEventDateTime.ToString(), lEventID.ToString() }, InternalEvents.Fields.START_TIME_UTC + DbHelper.OPERATOR_ASC))
                    {
                        if (internalEvent != null && internalEvent.Rows.Count > 0)
                        {
                            lNextAlarmTime = (long)internalEvent.Rows[0][0];
                        }
                    }

                    newRecord.Add(Events.Fields.MINALARMTIME, lNextAlarmTime);
                    newRecord.Add(Events.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
                    tableEvents.UpdateRecord(lEventID, newRecord);
                }
            }

            // Can now delete the alarm
            DeleteRecord(lAlarmID);
        }

        /// <summary>
        /// Dismisses a task alarm. The task's alarm time is set to ALARM_NOT_SET, its originalAlarm
        /// is cleared or kept, and the alarm row is deleted. The recurring flag and start time come
        /// from the alarm row; a missing row leaves them false and 0.
        /// </summary>
        public void DismissTaskAlarm(Tasks tableTasks, long lAlarmID, long lTaskID)
        {
            Dictionary<string, object> newRecord = new Dictionary<string, object>();

            // Determine the IDs
            if (lAlarmID != 0)
            {
                long lTempEventID = 0;
                if (lTaskID == 0)
                {
                    GetParentIds(lAlarmID, out lTaskID, out lTempEventID);
                }
            }
            else
            {
                if (lTaskID != 0 && lAlarmID == 0)
                {
                    lAlarmID = GetID(lTaskID, 0, RecordType.Task);
                }
            }

            // Determine if this is a recurring alarm/event
            bool bIsRecurring = false;
            long lStartTime = 0;
            long lOriginalAlarm = 0;
            // Columns come back by position in the order requested: 0 is isRecurring and 1 is
            // startTime.
            using (DataTable alarm = GetRecord(lAlarmID, new string[] { Fields.ISRECURRING, Fields.START_TIME }))
            {
                if (alarm != null && alarm.Rows.Count > 0)
                {
                    bIsRecurring = (long)alarm.Rows[0][0] == 1;
                    lStartTime = (long)alarm.Rows[0][1];
                }
            }

            // Set values on the task, clear out the alarm or move to next recurring value
            long lTaskStartDate = 0;
            bool bIsUsingTimestampToRecur = false;
            // The four requested columns are read by position in this order: 0 alarmTime, 1
            // originalAlarm, 2 recurrence start date, 3 due time. Reordering the array changes
            // what each row[n] means.
            using (DataTable task = tableTasks.GetRecord(lTaskID, new string[] { Tasks.Fields.ALARM_TIME, Tasks.Fields.ORIGINAL_ALARM, Tasks.Fields.RECURRENCE_START_DATE, Tasks.Fields.DUE_TIME }))
            {
                if (task != null && task.Rows.Count > 0)
                {
                    DataRow row = task.Rows[0];

                    // Keep the current setting for the alarm
                    lOriginalAlarm = (long)row[1];
                    // Alarm time was set to 0 by sync for recurring tasks so use this instead
                    if (lOriginalAlarm == 0)
                    {
                        // For example, originalAlarm 0 with alarmTime 7000 gives lOriginalAlarm
                        // 7000, which is written back below for a recurring or timed alarm.
                        lOriginalAlarm = (long)row[0];
                    }

                    // Use the start timestamp if there is no recurring start date instead
                    lTaskStartDate = (long)row[2];
                    // With no recurrence start date, the due time stands in and the flag makes it
                    // be saved as the recurrence start date. For example, recurrence start 0 and
                    // due time 5000 write 5000 back.
                    if (lTaskStartDate == 0)
                    {
                        lTaskStartDate = (long)row[3];
                        bIsUsingTimestampToRecur = true;
                    }
                }
            }
            newRecord.Clear();
            newRecord.Add(Tasks.Fields.ALARM_TIME, Tasks.ALARM_NOT_SET);
            newRecord.Add(Tasks.Fields.MODIFIED_HH, ToDateTime(DateTime.UtcNow, true));
            // Not recurring and no start time, clear the original alarm
            if (!bIsRecurring && lStartTime == 0)
            {
                newRecord.Add(Tasks.Fields.ORIGINAL_ALARM, 0);
            }
            // Otherwise save the original alarm setting
            else if (lOriginalAlarm > 0)
            {
                // If originalAlarm and alarmTime are both 0, no entry is added and the task's
                // stored originalAlarm is not touched by this update.
                newRecord.Add(Tasks.Fields.ORIGINAL_ALARM, lOriginalAlarm);
            }

            // Use the start timestamp as the recurrence start date
            if (bIsUsingTimestampToRecur)
            {
                // This runs whether or not the alarm is recurring, whenever the task had no
                // recurrence start date.
                newRecord.Add(Tasks.Fields.RECURRENCE_START_DATE, lTaskStartDate);
            }

            tableTasks.UpdateRecord(lTaskID, newRecord);

            // Can now delete the alarm
            DeleteRecord(lAlarmID);
        }

        /// <summary>
        /// Reads parentId and parentId2 of one alarm by position, in the order requested. Both
        /// outputs are 0 when the alarm does not exist. For task alarms, the second output is the
        /// unused parentId2.
        /// </summary>
        public void GetParentIds(long lAlarmID, out long lParentID, out long lParentID2)
        {
            using (DataTable alarm = GetRecord(lAlarmID, Fields.PARENTID, Fields.PARENTID2))
            {
                if (alarm != null && alarm.Rows.Count > 0)
                {
                    lParentID = (long)alarm.Rows[0][0];
                    lParentID2 = (long)alarm.Rows[0][1];
                }
                else
                {
                    lParentID = 0;
                    lParentID2 = 0;
                }
            }
        }

        /// <summary>
        /// Finds the first alarm ID matching the parents, or 0. When both IDs are given both must
        /// match. Otherwise only the non-zero one is used, parentId together with the record type,
        /// and with both 0 nothing is queried.
        /// </summary>
        public long GetID(long lParentID, long lParentID2, RecordType recordType)
        {
            long lID = 0;

            if (lParentID != 0 && lParentID2 != 0)
            {
                // The filter and its parameter array both put parentId2 first. recordType is not
                // part of this filter.
                using(DataTable alarm = GetRecords(new string[] { Fields.ID }, Fields.PARENTID2 + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM + DbHelper.OPERATOR_AND + Fields.PARENTID + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lParentID2.ToString(), lParentID.ToString() }, null))
                {
                    if (alarm != null && alarm.Rows.Count > 0)
                    {
                        lID = (long)alarm.Rows[0][0];
                    }
                }
            }
            else if (lParentID2 != 0)
            {
                using(DataTable alarm = GetRecords(new string[] { Fields.ID }, Fields.PARENTID2 + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lParentID2.ToString() }, null))
                {
                    if (alarm != null && alarm.Rows.Count > 0)
                    {
                        lID = (long)alarm.Rows[0][0];
                    }
                }
            }
            else if (lParentID != 0)
            {
                // Only this branch checks recordType, because a parentId value alone could be an
                // event ID or a task ID.
                using(DataTable alarm = GetRecords(new string[] { Fields.ID }, Fields.PARENTID + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM + DbHelper.OPERATOR_AND + Fields.RECORD_TYPE + DbHelper.OPERATOR_EQUAL + DbHelper.PARAM, new string[] { lParentID.ToString(), ((long)recordType).ToString() }, null))
                {
                    if (alarm != null && alarm.Rows.Count > 0)
                    {
                        lID = (long)alarm.Rows[0][0];
                    }
                }
            }

            return lID;
        }

        /// <summary>
        /// A new list of the three index statements is built on each access.
        /// </summary>
        public override List<string> Indexes => new List<string> { INDEX_USERID, INDEX_PARENTID, INDEX_PARENTID2 };

        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        /// <summary>
        /// The table has user and multi-user columns but no notify column, so this returns null.
        /// </summary>
        public string GetNotifyField()
        {
            return null;
        }
    }
}
