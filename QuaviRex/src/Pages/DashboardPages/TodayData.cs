/*
 * Builds one flat DataTable that merges internal events, events, tasks, contacts, memos,
 * histories, expenses and deals under a single shared column layout. A caller first gets an empty
 * table from CreateTodayTable. It then hands that table, with each source table, to the matching
 * Fill method. Each Fill method walks its source rows, asks the today table for a new row, has a
 * private FillRowFrom method copy and rename the source columns into it, and appends the row.
 * Columns a kind has no counterpart for are set to empty strings or zero, so rows of every kind
 * sit side by side, and GetContactIDList later reads the finished table back to gather the
 * distinct contact ids its rows reference.
 */
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace QuaviRex.Pages.DashboardPages
{
    /// <summary>
    /// Holds no mutable state; the only static field is the log tag, so each method works solely on
    /// the tables and rows passed to it.
    /// </summary>
    public static class TodayData
    {
        /// <summary>
        /// Tag passed to Log.e so failures from these helpers can be told apart in the log.
        /// </summary>
        private static readonly string TAG = "TodayData";

        /// <summary>
        /// Column names of the table built by CreateTodayTable. The FillRowFrom methods write
        /// through these constants, so changing a value here renames the column and every write to
        /// it at once. Several values also equal source column names, which FillRowFromContact
        /// relies on when it reads the contact row through these constants.
        /// </summary>
        public class Fields
        {
            /// <summary>
            /// _id is filled by the table itself through auto-increment, never by a FillRowFrom
            /// method.
            /// </summary>
            public const string ID = "_id";
            /// <summary>
            /// ACTUAL_ID holds the source record's id. ACTUAL_ID2 carries a second id only for
            /// internal events, where ACTUAL_ID is master_id and ACTUAL_ID2 the occurrence's own
            /// _id; the other kinds write zero.
            /// </summary>
            public const string ACTUAL_ID = "actualid";
            public const string ACTUAL_ID2 = "actualid2";
            /// <summary>
            /// Internal events and events copy the record kind from their source row; the other
            /// kinds write a fixed BaseTable.RecordType value.
            /// </summary>
            public const string RECORD_TYPE = "recordType";
            public const string NAME = "name";
            public const string NAME_ALT = "nameAlt";
            /// <summary>
            /// Start and end hold whichever long timestamp each kind uses, copied without
            /// conversion, for example openDate and estCloseDate for deals, or zero for contacts.
            /// </summary>
            public const string STARTTIME = "starttime";
            public const string ENDTIME = "endtime";
            public const string ALL_DAY = "allDay";
            public const string COMPLETED = "completed";
            public const string PHONE = "phone";
            public const string PRIVATE = "private";
            public const string RRULE = "rrule";
            public const string CATEGORY = "multiCategory";
            public const string USERID = "userID";
            public const string MULTIUSERID = "multiUserID";
            public const string COLOR_INT = "colorInt";
            public const string EMOJI = "emoji";
            public const string MULTICONTACTNAMES = "multiContactNames";
            /// <summary>
            /// MULTICONTACTIDS is the column GetContactIDList splits on ';' to collect contact ids.
            /// </summary>
            public const string MULTICONTACTIDS = "multiContactIds";
            public const string ALARM_INSTANCE = "alarmInstance";
            public const string PRIORITY = "priority";
            public const string PRIORITY_STRING = "priorityString";
            public const string LOCATION = "location";
            public const string STATUS = "status";
            public const string TYPE = "type";
            public const string RESULT = "result";
            /// <summary>
            /// NOTELINE is only filled for histories, and holds at most the first 100 characters of
            /// the note.
            /// </summary>
            public const string NOTELINE = "noteline";
            public const string PAYMENT = "payment";
            public const string AMOUNT = "amount";
            public const string CURRENCY = "currency";
            /// <summary>
            /// The columns from FIRSTNAME down are only filled from contact rows; every other kind
            /// stores empty strings there.
            /// </summary>
            public const string FIRSTNAME = "firstName";
            public const string LASTNAME = "lastName";
            public const string COMPANYNAME = "companyName";
            public const string DISPLAYTEXT = "displayText";
            public const string FULLNAME = "fullName";
            public const string NICKNAME = "nickname";
            public const string CUSTOMVALUE1 = "customValue1";
            public const string ADDRESSCITY1 = "addrCity1";
            public const string ADDRESSSTATE1 = "addrState1";
            public const string PHONEVALUE1 = "phoneValue1";
            public const string EMAILVALUE1 = "emailValue1";
            public const string PICTUREFILE = "pictureFile";
        }

        

        /// <summary>
        /// Appends one today row per internal-event row, but once a row of a given master_id starts
        /// and ends on different local dates, later rows of that master are left out; the row that
        /// triggers this is still appended. The skip set lives only for this call, so a second call
        /// starts fresh, and which rows survive depends on the order of rows in the source table.
        /// </summary>
        public static void FillInternalEvents(DataTable recordsInternalEvents, DataTable recordsToday)
        {
            // A null table is logged and ignored rather than thrown, leaving the today table as it
            // was.
            if (recordsInternalEvents == null)
            {
                Log.e(TAG, "FillInternalEvents() failed, invalid events table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillInternalEvents() failed, invalid today table");
                return;
            }
            // Keys are master ids already seen with a multi-day occurrence; only the presence of a
            // key is tested, the stored value is never read.
            Dictionary<long, bool> skipMasters = new Dictionary<long, bool>();
            foreach (DataRow rowInternalEvent in recordsInternalEvents.Rows)
            {
                // A null entry is skipped rather than treated as an error.
                if (rowInternalEvent == null)
                    continue;

                // Once an occurrence ends on another date, later occurrences of the same master are skipped
                long id = (long)rowInternalEvent["master_id"];
                // Example: master 7 has three rows in this order, 10:00 to 11:00 on one day, 23:00
                // to 01:00 across midnight, then 10:00 to 11:00 a week later. The first two rows
                // are appended, the second marks 7, and the third is dropped.
                if (skipMasters.ContainsKey(id) == false)
                {
                    // startUTC and endUTC must be non-null long cells. A DBNull or other type
                    // makes the unboxing cast throw, which ends the loop with the rows added so
                    // far left in the today table.
                    long start = (long)rowInternalEvent["startUTC"];
                    long end = (long)rowInternalEvent["endUTC"];
                    // Both ends are moved to local time before the date test, so the day boundary
                    // used is the local one rather than the UTC one.
                    DateTime dtStart = BaseTable.ToDateTime(start).ToLocalTime();
                    DateTime dtEnd = BaseTable.ToDateTime(end).ToLocalTime();

                    if (DateTimeExtensions.IsDayMonthYearEqual(dtStart, dtEnd) == false)
                    {
                        // The master is marked before its row is added, so this occurrence itself
                        // still goes into the today table below.
                        skipMasters[id] = true;
                    }

                    // NewRow gives the row its _id from the auto-increment column and the today
                    // table's column set, which FillRowFromInternalEvent then writes by name.
                    DataRow rowToday = recordsToday.NewRow();
                    FillRowFromInternalEvent(rowInternalEvent, rowToday);
                    recordsToday.Rows.Add(rowToday);
                }

            }
        }

        /// <summary>
        /// Appends one today row per event row with no filtering, logging and returning without
        /// changes if either table is null. Like every Fill method it only appends, so calling it
        /// twice with the same source gives duplicate rows with different _id values.
        /// </summary>
        public static void FillEvents(DataTable recordsEvents, DataTable recordsToday)
        {
            if (recordsEvents == null)
            {
                Log.e(TAG, "FillEvents() failed, invalid events table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillEvents() failed, invalid today table");
                return;
            }

            foreach (DataRow rowEvent in recordsEvents.Rows)
            {
                if (rowEvent == null)
                    continue;

                // If FillRowFromEvent throws on a bad cell, the new row is never added to the
                // table; rows added earlier in the loop stay.
                DataRow rowToday = recordsToday.NewRow();
                FillRowFromEvent(rowEvent, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }

        /// <summary>
        /// Same append loop as FillEvents, mapping each task row through FillRowFromTask.
        /// </summary>
        public static void FillTasks(DataTable recordsTasks, DataTable recordsToday)
        {
            if (recordsTasks == null)
            {
                Log.e(TAG, "FillTasks() failed, invalid tasks table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillTasks() failed, invalid today table");
                return;
            }

            foreach (DataRow rowTask in recordsTasks.Rows)
            {
                if (rowTask == null)
                    continue;

                DataRow rowToday = recordsToday.NewRow();
                FillRowFromTask(rowTask, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }

        /// <summary>
        /// Appends one today row per contact row via FillRowFromContact, which also picks a
        /// fallback display name when fullName is blank.
        /// </summary>
        public static void FillContacts(DataTable recordsContacts, DataTable recordsToday)
        {
            if (recordsContacts == null)
            {
                Log.e(TAG, "FillContacts() failed, invalid tasks table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillContacts() failed, invalid today table");
                return;
            }

            foreach (DataRow rowContact in recordsContacts.Rows)
            {
                if (rowContact == null)
                    continue;

                DataRow rowToday = recordsToday.NewRow();
                FillRowFromContact(rowContact, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }

        /// <summary>
        /// Same append loop, mapping each memo row through FillRowFromMemo.
        /// </summary>
        public static void FillMemos(DataTable recordsMemos, DataTable recordsToday)
        {
            if (recordsMemos == null)
            {
                Log.e(TAG, "FillMemos() failed, invalid tasks table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillMemos() failed, invalid today table");
                return;
            }

            foreach (DataRow rowMemo in recordsMemos.Rows)
            {
                if (rowMemo == null)
                    continue;

                DataRow rowToday = recordsToday.NewRow();
                FillRowFromMemo(rowMemo, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }

        /// <summary>
        /// Same append loop, mapping each history row through FillRowFromHistory, which also
        /// shortens the note.
        /// </summary>
        public static void FillHistories(DataTable recordsHistories, DataTable recordsToday)
        {
            if (recordsHistories == null)
            {
                Log.e(TAG, "FillHistories() failed, invalid tasks table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillHistories() failed, invalid today table");
                return;
            }

            foreach (DataRow rowHistory in recordsHistories.Rows)
            {
                if (rowHistory == null)
                    continue;

                DataRow rowToday = recordsToday.NewRow();
                FillRowFromHistory(rowHistory, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }

        /// <summary>
        /// Same append loop, mapping each expense row through FillRowFromExpense.
        /// </summary>
        public static void FillExpenses(DataTable recordsExpenses, DataTable recordsToday)
        {
            if (recordsExpenses == null)
            {
                Log.e(TAG, "FillExpenses() failed, invalid tasks table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillExpenses() failed, invalid today table");
                return;
            }

            foreach (DataRow rowExpense in recordsExpenses.Rows)
            {
                if (rowExpense == null)
                    continue;

                DataRow rowToday = recordsToday.NewRow();
                FillRowFromExpense(rowExpense, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }
        /// <summary>
        /// Same append loop, mapping each deal row through FillRowFromDeal.
        /// </summary>
        public static void FillDeals(DataTable recordsDeals, DataTable recordsToday)
        {
            if (recordsDeals == null)
            {
                Log.e(TAG, "FillExpenses() failed, invalid tasks table");
                return;
            }

            if (recordsToday == null)
            {
                Log.e(TAG, "FillExpenses() failed, invalid today table");
                return;
            }

            foreach (DataRow rowDeal in recordsDeals.Rows)
            {
                if (rowDeal == null)
                    continue;

                DataRow rowToday = recordsToday.NewRow();
                FillRowFromDeal(rowDeal, rowToday);
                recordsToday.Rows.Add(rowToday);
            }
        }

        /// <summary>
        /// Copies an internal-event row into a today row, keeping both the master id and the
        /// occurrence id so rows of one master can be grouped yet told apart. Unlike events,
        /// internal events carry their own colorInt, emoji and alarmInstance values.
        /// </summary>
        private static void FillRowFromInternalEvent(DataRow rowInternalEvent, DataRow rowToday)
        {
            // The Fill methods already skip null rows and check the table first, so these guards
            // matter only for direct callers; they log and return with the today row unwritten.
            if (rowInternalEvent == null)
            {
                Log.e(TAG, "FillRowFromInternalEvent() failed, invalid event row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromInternalEvent() failed, invalid today row");
                return;
            }

            // Each (long) cast unboxes the cell, so the source column must hold a long. An
            // int-typed or DBNull cell throws InvalidCastException and leaves the today row partly
            // written.
            rowToday[Fields.ACTUAL_ID] = (long)rowInternalEvent["master_id"];
            rowToday[Fields.ACTUAL_ID2] = (long)rowInternalEvent["_id"];
            rowToday[Fields.RECORD_TYPE] = (long)rowInternalEvent["internal_recordType"];
            // as string yields null when the cell is DBNull or not a string, so text columns
            // tolerate missing values where the long columns do not.
            rowToday[Fields.NAME] = rowInternalEvent["subject"] as string;
            rowToday[Fields.NAME_ALT] = "";
            // Start and end stay as raw UTC longs in the today row; only the multi-day test in
            // FillInternalEvents converts them to local time.
            rowToday[Fields.STARTTIME] = (long)rowInternalEvent["startUTC"];
            rowToday[Fields.ENDTIME] = (long)rowInternalEvent["endUTC"];
            rowToday[Fields.ALL_DAY] = (long)rowInternalEvent["isAllDay"];
            rowToday[Fields.COMPLETED] = (long)rowInternalEvent["completed"];
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowInternalEvent["private"];
            rowToday[Fields.RRULE] = rowInternalEvent["rrule"] as string;
            rowToday[Fields.CATEGORY] = rowInternalEvent["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowInternalEvent["userID"];
            rowToday[Fields.MULTIUSERID] = rowInternalEvent["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)rowInternalEvent["colorInt"];
            rowToday[Fields.EMOJI] = rowInternalEvent["emoji"] as string;
            rowToday[Fields.MULTICONTACTNAMES] = rowInternalEvent["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowInternalEvent["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)rowInternalEvent["alarmInstance"];
            // Columns this kind has no source for get zero or an empty string instead of being
            // left unset.
            rowToday[Fields.PRIORITY] = (long)0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = "";
            rowToday[Fields.STATUS] = "";
            rowToday[Fields.TYPE] = (long)0;
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;
            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }

        /// <summary>
        /// Maps an event row. ACTUAL_ID comes from autoid, the record kind from the row's own
        /// recordType, and start and end from the UTC timestamp columns. ACTUAL_ID2, colour, emoji
        /// and alarm are zero or empty for this kind.
        /// </summary>
        private static void FillRowFromEvent(DataRow rowEvent, DataRow rowToday)
        {
            if (rowEvent == null)
            {
                Log.e(TAG, "FillRowFromEvent() failed, invalid event row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromEvent() failed, invalid today row");
                return;
            }

            rowToday[Fields.ACTUAL_ID] = (long)rowEvent["autoid"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            rowToday[Fields.RECORD_TYPE] = (long)rowEvent["recordType"];
            rowToday[Fields.NAME] = rowEvent["subject"] as string;
            rowToday[Fields.NAME_ALT] = "";
            // startTimestampUTC and endTimestampUTC are copied as-is, so they must be long cells.
            rowToday[Fields.STARTTIME] = (long)rowEvent["startTimestampUTC"];
            rowToday[Fields.ENDTIME] = (long)rowEvent["endTimestampUTC"];
            rowToday[Fields.ALL_DAY] = (long)rowEvent["allDay"];
            rowToday[Fields.COMPLETED] = (long)rowEvent["completed"];
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowEvent["private"];
            rowToday[Fields.RRULE] = rowEvent["rrule"] as string;
            rowToday[Fields.CATEGORY] = rowEvent["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowEvent["userID"];
            rowToday[Fields.MULTIUSERID] = rowEvent["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            rowToday[Fields.MULTICONTACTNAMES] = rowEvent["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowEvent["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)0;
            rowToday[Fields.PRIORITY] = (long)0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = "";
            rowToday[Fields.STATUS] = "";
            rowToday[Fields.TYPE] = (long)0;
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;
            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }

        /// <summary>
        /// Maps a task row as an all-day item: ALL_DAY is fixed to 1 and the record kind to
        /// BaseTable.RecordType.Task, whatever the source holds.
        /// </summary>
        private static void FillRowFromTask(DataRow rowTask, DataRow rowToday)
        {
            if (rowTask == null)
            {
                Log.e(TAG, "FillRowFromTask() failed, invalid task row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromTask() failed, invalid today row");
                return;
            }

            rowToday[Fields.ACTUAL_ID] = (long)rowTask["autoid"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            // The enum value is cast to long to fit the long RECORD_TYPE column.
            rowToday[Fields.RECORD_TYPE] = (long)BaseTable.RecordType.Task;
            rowToday[Fields.NAME] = rowTask["subject"] as string;
            rowToday[Fields.NAME_ALT] = "";
            // STARTTIME is taken from startDate2 and ENDTIME from startTimestamp, and the alarm
            // column further down from alarmDateTime. All three source columns must hold longs.
            rowToday[Fields.STARTTIME] = (long)rowTask["startDate2"];
            rowToday[Fields.ENDTIME] = (long)rowTask["startTimestamp"];
            rowToday[Fields.ALL_DAY] = (long)1;
            rowToday[Fields.COMPLETED] = (long)rowTask["completed"];
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowTask["private"];
            rowToday[Fields.RRULE] = rowTask["rrule"] as string;
            rowToday[Fields.CATEGORY] = rowTask["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowTask["userID"];
            rowToday[Fields.MULTIUSERID] = rowTask["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            rowToday[Fields.MULTICONTACTNAMES] = rowTask["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowTask["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)rowTask["alarmDateTime"];
            // Tasks are the only kind that fill PRIORITY, PRIORITY_STRING and STATUS from the
            // source.
            rowToday[Fields.PRIORITY] = (long)rowTask["priority"];
            rowToday[Fields.PRIORITY_STRING] = rowTask["priorityString"] as string;
            rowToday[Fields.LOCATION] = rowTask["location"] as string;
            rowToday[Fields.STATUS] = rowTask["status"] as string;
            rowToday[Fields.TYPE] = (long)0;
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;
            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }

        /// <summary>
        /// Maps a contact row. Contacts have no time, so STARTTIME and ENDTIME are zero and ALL_DAY
        /// is 1, while the contact-only text columns are copied across. NAME starts as fullName and
        /// is then replaced by the first non-blank value among companyName, displayText and
        /// emailValue1.
        /// </summary>
        private static void FillRowFromContact(DataRow rowContact, DataRow rowToday)
        {
            if (rowContact == null)
            {
                Log.e(TAG, "FillRowFromContact() failed, invalid contact row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromContact() failed, invalid today row");
                return;
            }

            // autoid, private and userID must be long cells here, as in the other kinds.
            rowToday[Fields.ACTUAL_ID] = (long)rowContact["autoid"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            rowToday[Fields.RECORD_TYPE] = (long)BaseTable.RecordType.Contact;
            rowToday[Fields.NAME] = rowContact["fullName"] as string;
            rowToday[Fields.NAME_ALT] = "";
            rowToday[Fields.STARTTIME] = (long)0;
            rowToday[Fields.ENDTIME] = (long)0;
            rowToday[Fields.ALL_DAY] = (long)1;
            rowToday[Fields.COMPLETED] = (long)0;
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowContact["private"];
            rowToday[Fields.RRULE] = "";
            rowToday[Fields.CATEGORY] = rowContact["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowContact["userID"];
            rowToday[Fields.MULTIUSERID] = rowContact["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            rowToday[Fields.MULTICONTACTNAMES] = rowContact["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowContact["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)0;
            rowToday[Fields.PRIORITY] = 0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = "";
            rowToday[Fields.STATUS] = "";
            rowToday[Fields.TYPE] = (long)0;
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;
            // These text columns are copied only for contacts, each becoming null in the read when
            // the cell is DBNull.
            rowToday[Fields.FIRSTNAME] = rowContact["firstName"] as string;
            rowToday[Fields.LASTNAME] = rowContact["lastName"] as string;
            rowToday[Fields.COMPANYNAME] = rowContact["companyName"] as string;
            rowToday[Fields.DISPLAYTEXT] = rowContact["displayText"] as string;
            rowToday[Fields.FULLNAME] = rowContact["fullName"] as string;
            rowToday[Fields.NICKNAME] = rowContact["nickname"] as string;
            rowToday[Fields.CUSTOMVALUE1] = rowContact["customValue1"] as string;
            rowToday[Fields.ADDRESSCITY1] = rowContact["addrCity1"] as string;
            rowToday[Fields.ADDRESSSTATE1] = rowContact["addrState1"] as string;
            rowToday[Fields.PHONEVALUE1] = rowContact["phoneValue1"] as string;
            rowToday[Fields.EMAILVALUE1] = rowContact["emailValue1"] as string;
            rowToday[Fields.PICTUREFILE] = rowContact["pictureFile"] as string;

            // Each fallback runs only while NAME is still null, empty or whitespace. Example:
            // fullName is "  ", companyName is null and displayText is "Front desk", so NAME
            // becomes "Front desk" and emailValue1 is never looked at. If all four are blank, NAME
            // ends with the emailValue1 value, blank or null.
            if (string.IsNullOrWhiteSpace(rowToday[Fields.NAME] as string))
            {
                // Reads the contact row through Fields.COMPANYNAME, which works because that
                // constant equals the source column name companyName; the same holds for
                // displayText and emailValue1 below.
                rowToday[Fields.NAME] = rowContact[Fields.COMPANYNAME] as string;
            }

            if (string.IsNullOrWhiteSpace(rowToday[Fields.NAME] as string))
            {
                rowToday[Fields.NAME] = rowContact[Fields.DISPLAYTEXT] as string;
            }

            if (string.IsNullOrWhiteSpace(rowToday[Fields.NAME] as string))
            {
                rowToday[Fields.NAME] = rowContact[Fields.EMAILVALUE1] as string;
            }
            

        }

        /// <summary>
        /// Maps a memo as a single point in time. STARTTIME comes from date, ENDTIME and ALL_DAY
        /// are zero, and the memo's location is kept.
        /// </summary>
        private static void FillRowFromMemo(DataRow rowMemo, DataRow rowToday)
        {
            if (rowMemo == null)
            {
                Log.e(TAG, "FillRowFromMemo() failed, invalid task row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromMemo() failed, invalid today row");
                return;
            }

            rowToday[Fields.ACTUAL_ID] = (long)rowMemo["autoid"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            rowToday[Fields.RECORD_TYPE] = (long)BaseTable.RecordType.Memo;
            rowToday[Fields.NAME] = rowMemo["subject"] as string;
            rowToday[Fields.NAME_ALT] = "";
            // date must be a long cell; it becomes STARTTIME unchanged.
            rowToday[Fields.STARTTIME] = (long)rowMemo["date"];
            rowToday[Fields.ENDTIME] = (long)0;
            rowToday[Fields.ALL_DAY] = (long)0;
            rowToday[Fields.COMPLETED] = (long)0;
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowMemo["private"];
            rowToday[Fields.RRULE] = "";
            rowToday[Fields.CATEGORY] = rowMemo["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowMemo["userID"];
            rowToday[Fields.MULTIUSERID] = rowMemo["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            rowToday[Fields.MULTICONTACTNAMES] = rowMemo["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowMemo["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)0;
            rowToday[Fields.PRIORITY] = (long)0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = rowMemo["location"] as string;
            rowToday[Fields.STATUS] = "";
            rowToday[Fields.TYPE] = (long)0;
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;
            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }

        /// <summary>
        /// Maps a history row. Unlike the other kinds it takes ACTUAL_ID from _id and reads
        /// contacts from contactNames and contactIds rather than the multi-prefixed columns. TYPE
        /// and RESULT come from the row, and the note is shortened into NOTELINE.
        /// </summary>
        private static void FillRowFromHistory(DataRow rowHistory, DataRow rowToday)
        {
            if (rowHistory == null)
            {
                Log.e(TAG, "FillRowFromHistory() failed, invalid task row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromHistory() failed, invalid today row");
                return;
            }

            rowToday[Fields.ACTUAL_ID] = (long)rowHistory["_id"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            rowToday[Fields.RECORD_TYPE] = (long)BaseTable.RecordType.History;
            rowToday[Fields.NAME] = rowHistory["subject"] as string;
            rowToday[Fields.NAME_ALT] = "";
            // timeStamp becomes STARTTIME; histories have no end time, so ENDTIME is zero.
            rowToday[Fields.STARTTIME] = (long)rowHistory["timeStamp"];
            rowToday[Fields.ENDTIME] = (long)0;
            rowToday[Fields.ALL_DAY] = (long)0;
            rowToday[Fields.COMPLETED] = (long)0;
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowHistory["private"];
            rowToday[Fields.RRULE] = "";
            rowToday[Fields.CATEGORY] = rowHistory["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowHistory["userID"];
            rowToday[Fields.MULTIUSERID] = rowHistory["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            // The history's contact ids still land in MULTICONTACTIDS, so GetContactIDList picks
            // them up like those of the other kinds.
            rowToday[Fields.MULTICONTACTNAMES] = rowHistory["contactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowHistory["contactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)0;
            rowToday[Fields.PRIORITY] = (long)0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = rowHistory["location"] as string;
            rowToday[Fields.STATUS] = "";
            // type and result must be long cells.
            rowToday[Fields.TYPE] = (long)rowHistory["type"];
            rowToday[Fields.RESULT] = (long)rowHistory["result"];
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;

            // A DBNull or non-text note becomes an empty string, so the length test below never
            // sees null.
            string strNoteLine = rowHistory["note"] as string;
            if (strNoteLine == null)
                strNoteLine = "";

            // Keeps at most the first 100 characters: a 250-character note is cut to 100, while a
            // note of exactly 100 keeps all its text.
            if (strNoteLine.Length >= 100)
                strNoteLine = strNoteLine.Substring(0, 100);

            rowToday[Fields.NOTELINE] = strNoteLine;

            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }

        /// <summary>
        /// Maps an expense. NAME is the vendor, STARTTIME the datetime column, and TYPE is copied
        /// from the row. It is the only kind that fills PAYMENT, CURRENCY and AMOUNT.
        /// </summary>
        private static void FillRowFromExpense(DataRow rowExpense, DataRow rowToday)
        {
            if (rowExpense == null)
            {
                Log.e(TAG, "FillRowFromExpense() failed, invalid task row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromExpense() failed, invalid today row");
                return;
            }

            rowToday[Fields.ACTUAL_ID] = (long)rowExpense["autoid"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            rowToday[Fields.RECORD_TYPE] = (long)BaseTable.RecordType.Expense;
            rowToday[Fields.NAME] = rowExpense["vendor"] as string;
            rowToday[Fields.NAME_ALT] = "";
            rowToday[Fields.STARTTIME] = (long)rowExpense["datetime"];
            rowToday[Fields.ENDTIME] = (long)0;
            rowToday[Fields.ALL_DAY] = (long)0;
            rowToday[Fields.COMPLETED] = (long)0;
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowExpense["private"];
            rowToday[Fields.RRULE] = "";
            rowToday[Fields.CATEGORY] = rowExpense["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowExpense["userID"];
            rowToday[Fields.MULTIUSERID] = rowExpense["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            rowToday[Fields.MULTICONTACTNAMES] = rowExpense["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowExpense["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)0;
            rowToday[Fields.PRIORITY] = (long)0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = rowExpense["location"] as string;
            rowToday[Fields.STATUS] = "";
            rowToday[Fields.TYPE] = (long)rowExpense["type"];
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)rowExpense["payment"];
            rowToday[Fields.CURRENCY] = (long)rowExpense["currency"];
            // payment, currency and amount must be boxed longs; a decimal or double cell makes the
            // cast throw.
            rowToday[Fields.AMOUNT] = (long)rowExpense["amount"];            
            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }

        /// <summary>
        /// Maps a deal. STARTTIME comes from openDate and ENDTIME from estCloseDate, and location
        /// is kept, while the completed and all-day flags are zero.
        /// </summary>
        private static void FillRowFromDeal(DataRow rowDeal, DataRow rowToday)
        {
            if (rowDeal == null)
            {
                Log.e(TAG, "FillRowFromDeal() failed, invalid task row");
                return;
            }

            if (rowToday == null)
            {
                Log.e(TAG, "FillRowFromDeal() failed, invalid today row");
                return;
            }

            rowToday[Fields.ACTUAL_ID] = (long)rowDeal["autoid"];
            rowToday[Fields.ACTUAL_ID2] = (long)0;
            rowToday[Fields.RECORD_TYPE] = (long)BaseTable.RecordType.Deal;
            rowToday[Fields.NAME] = rowDeal["subject"] as string;
            rowToday[Fields.NAME_ALT] = "";
            rowToday[Fields.STARTTIME] = (long)rowDeal["openDate"];
            rowToday[Fields.ENDTIME] = (long)rowDeal["estCloseDate"];
            rowToday[Fields.ALL_DAY] = (long)0;
            rowToday[Fields.COMPLETED] = (long)0;
            rowToday[Fields.PHONE] = "";
            rowToday[Fields.PRIVATE] = (long)rowDeal["private"];
            rowToday[Fields.RRULE] = "";
            rowToday[Fields.CATEGORY] = rowDeal["multiCategory"] as string;
            rowToday[Fields.USERID] = (long)rowDeal["userID"];
            rowToday[Fields.MULTIUSERID] = rowDeal["multiUserID"] as string;
            rowToday[Fields.COLOR_INT] = (long)0;
            rowToday[Fields.EMOJI] = "";
            rowToday[Fields.MULTICONTACTNAMES] = rowDeal["multiContactNames"] as string;
            rowToday[Fields.MULTICONTACTIDS] = rowDeal["multiContactIds"] as string;
            rowToday[Fields.ALARM_INSTANCE] = (long)0;
            rowToday[Fields.PRIORITY] = (long)0;
            rowToday[Fields.PRIORITY_STRING] = "";
            rowToday[Fields.LOCATION] = rowDeal["location"] as string;
            rowToday[Fields.STATUS] = "";
            rowToday[Fields.TYPE] = (long)0;
            rowToday[Fields.RESULT] = (long)0;
            rowToday[Fields.NOTELINE] = "";
            rowToday[Fields.PAYMENT] = (long)0;
            rowToday[Fields.CURRENCY] = (long)0;
            rowToday[Fields.AMOUNT] = (long)0;
            rowToday[Fields.FIRSTNAME] = "";
            rowToday[Fields.LASTNAME] = "";
            rowToday[Fields.COMPANYNAME] = "";
            rowToday[Fields.DISPLAYTEXT] = "";
            rowToday[Fields.FULLNAME] = "";
            rowToday[Fields.NICKNAME] = "";
            rowToday[Fields.CUSTOMVALUE1] = "";
            rowToday[Fields.ADDRESSCITY1] = "";
            rowToday[Fields.ADDRESSSTATE1] = "";
            rowToday[Fields.PHONEVALUE1] = "";
            rowToday[Fields.EMAILVALUE1] = "";
            rowToday[Fields.PICTUREFILE] = "";
        }



        /// <summary>
        /// Builds the empty table the Fill methods write into. Its columns must match the names the
        /// FillRowFrom methods assign, since writing a name that is not a column throws. Each call
        /// returns a new, independent table.
        /// </summary>
        public static DataTable CreateTodayTable()
        {
            DataTable tableResults = new DataTable();

            // _id is an auto-increment long starting at 1 and stepping by 1. Rows get 1, 2, 3 and
            // so on in the order NewRow is called across all Fill calls on this table, so kinds
            // are numbered in whatever order the caller fills them.
            DataColumn dcId = new DataColumn();
            dcId.ColumnName = Fields.ID;
            dcId.DataType = typeof(long);
            dcId.AutoIncrement = true;
            dcId.AutoIncrementSeed = 1;
            dcId.AutoIncrementStep = 1;
            tableResults.Columns.Add(dcId);

            // Ids, flags and timestamps are long columns, and text fields are string columns,
            // matching the casts in the FillRowFrom methods.
            tableResults.Columns.Add(Fields.ACTUAL_ID, typeof(long));
            tableResults.Columns.Add(Fields.ACTUAL_ID2, typeof(long));
            tableResults.Columns.Add(Fields.RECORD_TYPE, typeof(long));
            tableResults.Columns.Add(Fields.NAME, typeof(string));
            tableResults.Columns.Add(Fields.NAME_ALT, typeof(string));
            tableResults.Columns.Add(Fields.STARTTIME, typeof(long));
            tableResults.Columns.Add(Fields.ENDTIME, typeof(long));
            tableResults.Columns.Add(Fields.ALL_DAY, typeof(long));
            tableResults.Columns.Add(Fields.COMPLETED, typeof(long));
            tableResults.Columns.Add(Fields.PHONE, typeof(string));
            tableResults.Columns.Add(Fields.PRIVATE, typeof(long));
            tableResults.Columns.Add(Fields.RRULE, typeof(string));
            tableResults.Columns.Add(Fields.CATEGORY, typeof(string));
            tableResults.Columns.Add(Fields.USERID, typeof(long));
            tableResults.Columns.Add(Fields.MULTIUSERID, typeof(string));
            tableResults.Columns.Add(Fields.COLOR_INT, typeof(long));
            tableResults.Columns.Add(Fields.EMOJI, typeof(string));
            tableResults.Columns.Add(Fields.MULTICONTACTNAMES, typeof(string));
            tableResults.Columns.Add(Fields.MULTICONTACTIDS, typeof(string));
            tableResults.Columns.Add(Fields.ALARM_INSTANCE, typeof(long));
            tableResults.Columns.Add(Fields.PRIORITY, typeof(long));
            tableResults.Columns.Add(Fields.PRIORITY_STRING, typeof(string));
            tableResults.Columns.Add(Fields.LOCATION, typeof(string));
            tableResults.Columns.Add(Fields.STATUS, typeof(string));
            tableResults.Columns.Add(Fields.TYPE, typeof(long));
            tableResults.Columns.Add(Fields.RESULT, typeof(long));
            tableResults.Columns.Add(Fields.NOTELINE, typeof(string));

            // The money columns are longs as well, matching the casts in FillRowFromExpense.
            tableResults.Columns.Add(Fields.PAYMENT, typeof(long));
            tableResults.Columns.Add(Fields.CURRENCY, typeof(long));
            tableResults.Columns.Add(Fields.AMOUNT, typeof(long));

            tableResults.Columns.Add(Fields.FIRSTNAME, typeof(string));
            tableResults.Columns.Add(Fields.LASTNAME, typeof(string));
            tableResults.Columns.Add(Fields.COMPANYNAME, typeof(string));
            tableResults.Columns.Add(Fields.DISPLAYTEXT, typeof(string));
            tableResults.Columns.Add(Fields.FULLNAME, typeof(string));
            tableResults.Columns.Add(Fields.NICKNAME, typeof(string));
            tableResults.Columns.Add(Fields.CUSTOMVALUE1, typeof(string));
            tableResults.Columns.Add(Fields.ADDRESSCITY1, typeof(string));
            tableResults.Columns.Add(Fields.ADDRESSSTATE1, typeof(string));
            tableResults.Columns.Add(Fields.PHONEVALUE1, typeof(string));
            tableResults.Columns.Add(Fields.EMAILVALUE1, typeof(string));
            tableResults.Columns.Add(Fields.PICTUREFILE, typeof(string));

            return tableResults;
        }

        /// <summary>
        /// Collects the distinct contact ids referenced by the rows of a today table, in first-seen
        /// order. Returns null after logging when the table is null, and an empty list when no row
        /// yields ids.
        /// </summary>
        public static List<long> GetContactIDList(DataTable recordsToday)
        {
            if (recordsToday == null)
            {
                Log.e(TAG, "GetContactIDList() failed, invalid today records");
                return null;
            }

            List<long> retValue = new List<long>();

            // The dictionary only answers whether an id was already added, so the list keeps
            // first-appearance order while dropping repeats.
            Dictionary<long, bool> idsAdded = new Dictionary<long, bool>();
            foreach (DataRow row in recordsToday.Rows)
            {
                if (row == null)
                    continue;

                // MULTICONTACTIDS may be null for a row. The text is handed to BaseTable.ToList
                // with ';' as separator, and a null result from it is skipped below.
                string strContactIDList = row[Fields.MULTICONTACTIDS] as string;
                List<long> contactIDs = BaseTable.ToList<long>(strContactIDList, ';');
                if (contactIDs != null)
                {
                    foreach (long id in contactIDs)
                    {
                        // Example: if the rows yield 3 and 5, then 5 and 9, the result is 3, 5, 9.
                        if (idsAdded.ContainsKey(id) == false)
                        {
                            idsAdded[id] = true;
                            retValue.Add(id);
                        }
                    }
                }
            }
            return retValue;
        }
    }
}
