/*
 * Builds the dashboard's per-user activity summary. CreateUsersTable defines a table with fixed
 * user columns plus a label/created/completed column group for each activity type. FillUsers
 * appends one row per local user per day to that table. For each day it reads the events modified
 * that day, assigns each to a known activity type (or Other) and to every owning user, and tallies
 * created and completed counts per user and type. Rows then get totals, readable summaries and,
 * optionally, a detail table of that user's events keyed by the row's auto-increment ID.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Helpers;

namespace QuaviRex.Pages.DashboardPages
{
    public static class UserInfoData
    {
        private const string TAG = "UserInfoData";

        //[Operations]

        public static void FillUsers(DataTable records, DateTime dtMinDate, DateTime dtMaxDate, Dictionary<long, DataTable> dictionaryIDToRecords)
        {
            // Both bounds are converted to local time and cut to midnight, so the loop below steps
            // over whole local days.
            dtMinDate = dtMinDate.ToLocalTime();
            dtMaxDate = dtMaxDate.ToLocalTime();

            DateTime dtMinLocal = new DateTime(
                dtMinDate.Year,
                dtMinDate.Month,
                dtMinDate.Day,
                0,0,0,0,
                DateTimeKind.Local);

            DateTime dtMaxLocal = new DateTime(
                dtMaxDate.Year,
                dtMaxDate.Month,
                dtMaxDate.Day,
                0,0,0,0,
                DateTimeKind.Local);

            // A reversed range collapses to the start day instead of producing no days at all.
            if (dtMaxLocal < dtMinLocal)
            {
                dtMaxLocal = dtMinLocal;
            }

            // An empty range is widened to one day, so a same-day or reversed request still
            // produces one call.
            if (dtMaxLocal == dtMinLocal)
            {
                dtMaxLocal = dtMinLocal.AddDays(1);
            }

            DateTime dtCursor;
            // The end day is exclusive. Take a start at 15:00 on one day and an end at 09:00 two
            // days later: both truncate to midnight, so the loop runs for the first and second day
            // only, and the end day gets no rows.
            for (dtCursor = dtMinLocal; dtCursor < dtMaxLocal; dtCursor = dtCursor.AddDays(1))
            {
                // Each call appends rows to the same records table and may add to
                // dictionaryIDToRecords, so the table ends up with one row per user per day.
                FillUsers(records, dtCursor, dictionaryIDToRecords);
            }
        }

        /// <summary>
        /// Appends one row per local user for the local day containing dtDate, then fills totals
        /// and display text for that day's rows. records must come from CreateUsersTable, because
        /// type columns are found by their eventTypeLabel prefix and default value. Passing a
        /// dictionary also builds a detail table of that user's events for each new row.
        /// </summary>
        public static void FillUsers(DataTable records, DateTime dtDate, Dictionary<long, DataTable> dictionaryIDToRecords)
        {
            // A null table is logged and nothing is added.
            if (records == null)
            {
                Log.e(TAG, "FillUsers() failed, invalid table");
                return;
            }

            // Any exception is logged and swallowed, so records may keep some of this day's rows
            // without their totals or display text.
            try
            {
                dtDate = dtDate.ToLocalTime();

                DateTime dtFromLocal = new DateTime(
                    dtDate.Year,
                    dtDate.Month,
                    dtDate.Day,
                    0, 0, 0, 0,
                    DateTimeKind.Local);

                // The window runs from local midnight to the next midnight, matching the half-open
                // selection below.
                DateTime dtToLocal = dtFromLocal.AddDays(1);
                // Events are selected by modification time, so an event created earlier but edited
                // or completed in this day is also read.
                string sel = "modifiedHH>=? AND modifiedHH<?";
                // Both bounds go through the same BaseTable.ToDateTime conversion used for stored
                // times before being passed as text query arguments.
                string[] selArgs = new string[] { BaseTable.ToDateTime(dtFromLocal, true).ToString(), BaseTable.ToDateTime(dtToLocal, true).ToString() };
                string[] projection = new string[] { "subject", "userID", "multiUserID", "activityType", "activityTypeID", "completed", "createDate", "startTimestampUTC", "allDay" };
                // Built with the same settings as in CreateUsersTable; it resolves a type from an
                // ID or from a subject.
                ActivityTypeHelper ath = new ActivityTypeHelper(App.Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes);
                // Maps an upper-cased type label to its column index. For example, a column
                // eventTypeLabel2 whose default value is Appointment gives APPOINTMENT -> 2.
                Dictionary<string, int> dictionaryStringIDToEventTypeIndex = new Dictionary<string, int>();
                string strOther = App.GetString("Other");

                // Per user ID, maps an upper-cased type name to the number of events created in
                // the day window. Only users who own at least one selected event get an entry.
                Dictionary<long, Dictionary<String, int>> dictionaryTypeCountsLocalEvents = new Dictionary<long, Dictionary<String, int>>();
                // ID->Count:
                Dictionary<long, Dictionary<String, int>> dictionaryTypeCountsCompletedLocalEvents = new Dictionary<long, Dictionary<string, int>>();
                // Used as a scratch counter while tallying, and later as the number of type
                // columns.
                int iEventCount = 0;
                // Stored in each new row's DATE column and used at the end to pick out only the
                // rows added by this call.
                long lDtDate = BaseTable.ToDateTime(dtDate, true);

                //Identify the Event category data fields. Map the event type id and the index in the record.
                List<Dictionary<string, object>> listRecords = null;
                // The flat event list is only collected when the caller wants detail tables.
                if (dictionaryIDToRecords != null)
                {
                    listRecords = new List<Dictionary<string, object>>();
                }

                // Column names are parsed after the literal eventTypeLabel prefix, which has to
                // stay equal to Fields.PREFIX_EVENT_TYPE_LABEL. Names whose suffix is not an
                // integer are skipped.
                foreach (DataColumn col in records.Columns)
                {
                    if (col.ColumnName.StartsWith("eventTypeLabel"))
                    {
                        int i = 0;
                        if (int.TryParse(col.ColumnName.Substring("eventTypeLabel".Length), out i))
                        {
                            // The label text comes from the column's default value set in
                            // CreateUsersTable. Keys are upper-cased so matching ignores case.
                            dictionaryStringIDToEventTypeIndex[(col.DefaultValue as string).ToUpper()] = i;
                        }
                    }
                }

                // The result is disposed after tallying. A null or empty result leaves every user
                // at zero.
                using (DataTable tableLocalEvents = App.DB.Events.GetRecords(projection, sel, selArgs, null))
                {

                    if (tableLocalEvents != null && tableLocalEvents.Rows.Count > 0)
                    {

                        foreach (DataRow dataRow in tableLocalEvents.Rows)
                        {


                            string evSubject = dataRow["subject"] as string;
                            // Columns are read with direct casts to long, so these fields must
                            // come back as 64-bit integers.
                            long evUserID = (long)dataRow["userID"];
                            string evMultiUserID = dataRow["multiUserID"] as string;
                            string evActivityType = dataRow["activityType"] as string;
                            long evActivityTypeID = (long)dataRow["activityTypeID"];
                            // Flags are stored as integers, and only 1 means true.
                            bool evCompleted = ((long)dataRow["completed"]) == 1;
                            DateTime evCreateDate = BaseTable.ToDateTime((long)dataRow["createDate"]);
                            DateTime evStartTimestamp = BaseTable.ToDateTime((long)dataRow["startTimestampUTC"]);
                            bool evAllDay = ((long)dataRow["allDay"]) == 1;

                            // A non-zero activityTypeID takes priority; otherwise the subject is
                            // looked up as a type name. If neither lookup finds a type, the stored
                            // activityType text is kept.
                            if (evActivityTypeID != 0)
                            {
                                ActivityTypeData atDat = ath.GetActivityTypeDataByID(evActivityTypeID);
                                if (atDat != null)
                                {
                                    evActivityType = atDat.Name;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrWhiteSpace(evSubject))
                                {
                                    ActivityTypeData atDat = ath.GetActivityTypeData(evSubject);
                                    if (atDat != null)
                                    {
                                        evActivityType = atDat.Name;
                                    }
                                }
                            }

                            // Blank types and types with no label column fall back to the
                            // localized Other label. If even that has no column, the counts are
                            // skipped later when the row is filled.
                            if (string.IsNullOrWhiteSpace(evActivityType))
                            {
                                evActivityType = strOther;
                            }

                            if (!dictionaryStringIDToEventTypeIndex.ContainsKey(evActivityType.ToUpper()))
                            {
                                evActivityType = strOther;
                            }

                            // Owners are the users encoded in multiUserID plus the event's own
                            // userID. The userID is added only if it is not already listed, so
                            // each owner counts the event once.
                            List<MultiUserOwnerInfo> listOwnerInfo = BaseTable.FromMultiUserID(evMultiUserID);
                            List<long> listUserIDs = new List<long>();
                            if (listOwnerInfo != null)
                            {
                                foreach (MultiUserOwnerInfo info in listOwnerInfo)
                                {
                                    listUserIDs.Add(info.UserID);
                                }
                            }
                            if (!listUserIDs.Contains(evUserID))
                            {
                                listUserIDs.Add(evUserID);
                            }

                            foreach (long userID in listUserIDs)
                            {
                                Dictionary<string, int> dictionaryTypeCounts = null;
                                Dictionary<string, int> dictionaryTypeCountsCompleted = null;
                                bool bEventAddedFlag = false;

                                // Both per-user maps are created together, so a user found in the
                                // created map always has a completed map too. The row fill below
                                // relies on that.
                                if (!dictionaryTypeCountsLocalEvents.ContainsKey(userID))
                                {
                                    dictionaryTypeCounts = new Dictionary<string, int>();
                                    dictionaryTypeCountsCompleted = new Dictionary<string, int>();
                                    dictionaryTypeCountsLocalEvents[userID] = dictionaryTypeCounts;
                                    dictionaryTypeCountsCompletedLocalEvents[userID] = dictionaryTypeCountsCompleted;
                                }
                                else
                                {
                                    dictionaryTypeCounts = dictionaryTypeCountsLocalEvents[userID];
                                    dictionaryTypeCountsCompleted = dictionaryTypeCountsCompletedLocalEvents[userID];
                                }

                                // Zero entries are seeded in both maps, so every type key in one
                                // exists in the other and both can be read with the same key.
                                if (!dictionaryTypeCounts.ContainsKey(evActivityType.ToUpper()))
                                {
                                    dictionaryTypeCounts[evActivityType.ToUpper()] = 0;
                                }

                                if (!dictionaryTypeCountsCompleted.ContainsKey(evActivityType.ToUpper()))
                                {
                                    dictionaryTypeCountsCompleted[evActivityType.ToUpper()] = 0;
                                }

                                iEventCount = 0;
                                // Created is counted only when the creation time lies in the
                                // window, inclusive of both ends. Events modified but not created
                                // in this day add nothing here.
                                if (evCreateDate >= dtFromLocal && evCreateDate <= dtToLocal)
                                {
                                    iEventCount = dictionaryTypeCounts[evActivityType.ToUpper()];
                                    iEventCount++;
                                    dictionaryTypeCounts[evActivityType.ToUpper()] = iEventCount;
                                    bEventAddedFlag = true;
                                }

                                // Completed is counted for every selected completed event, without
                                // checking when it was completed.
                                if (evCompleted)
                                {
                                    iEventCount = dictionaryTypeCountsCompleted[evActivityType.ToUpper()];
                                    iEventCount++;
                                    dictionaryTypeCountsCompleted[evActivityType.ToUpper()] = iEventCount;
                                }

                                if (listRecords != null)
                                {
                                    // One detail record per owner per event. Keys are copied by
                                    // name into the detail table, so they must match the columns
                                    // of UserInfoRecordData.CreateTable.
                                    Dictionary<string, object> dictionaryFields = new Dictionary<string, object>();

                                    dictionaryFields["userid"] = userID;                /*sqlite3*/
                                    dictionaryFields["startTime"] = BaseTable.ToDateTime(evStartTimestamp, true); /*sqlite3*/
                                    dictionaryFields["created"] = BaseTable.ToDateTime(evCreateDate, true);     /*sqlite3*/
                                    dictionaryFields["completed"] = evCompleted == true ? 1L : 0L;     /*sqlite3*/
                                    dictionaryFields["allday"] = evAllDay == true ? 1L : 0L;     /*sqlite3*/
                                    dictionaryFields["recordType"] = 2L;                 /*sqlite3*/
                                    dictionaryFields["activityTypeID"] = evActivityTypeID;      /*postgreSql*/
                                    dictionaryFields["activityTypeName"] = evActivityType;      /*postgreSql*/
                                    dictionaryFields["subject"] = evSubject;             /*postgreSql*/

                                    // Status combines the two tallies above. Created in the window
                                    // and completed gives both labels, either one alone gives that
                                    // label, and neither gives an empty string.
                                    if (bEventAddedFlag == true && evCompleted == true)
                                    {
                                        dictionaryFields["status"] = App.GetString("Created") + ", " + App.GetString("TaskStatusCompleted");
                                    }
                                    else if (evCompleted == true)
                                    {
                                        dictionaryFields["status"] = App.GetString("TaskStatusCompleted");

                                    }
                                    else if (bEventAddedFlag == true)
                                    {
                                        dictionaryFields["status"] = App.GetString("Created");
                                    }
                                    else
                                    {
                                        dictionaryFields["status"] = string.Empty;
                                    }

                                    listRecords.Add(dictionaryFields);
                                } // if (listRecords != null)
                            }
                        } // foreach (DataRow dataRow in tableLocalEvents.Rows)
                    } // if (tableLocalEvents != null && tableLocalEvents.Rows.Count > 0)
                } // using (DataTable tableLocalEvents = App.DB.Events.GetRecords(projection, sel, selArgs, null))
                // Every local user gets a row, ordered by name, even with no events, so users with
                // zero counts still appear.
                using (DataTable tableLocalUsers = App.DB.Users.GetRecords(new string[] { "_id", "name" }, null, null, "name ASC"))
                {
                    if (tableLocalUsers != null && tableLocalUsers.Rows.Count > 0)
                    {
                        foreach (DataRow dataRow in tableLocalUsers.Rows)
                        {
                            DataRow dataRow2 = records.NewRow();

                            long userID = (long)dataRow["_id"];

                            dataRow2[Fields.USERID] = userID;
                            dataRow2[Fields.USERNAME] = dataRow["name"] as string;
                            // Totals start at zero and are recomputed from the per-type columns in
                            // the final pass.
                            dataRow2[Fields.EVENT_COUNT] = 0;
                            dataRow2[Fields.EVENT_COMPLETED_COUNT] = 0;
                            dataRow2[Fields.DATE] = lDtDate;
                            dataRow2[Fields.HAS_RECORDS] = 0L;

                            // Only type columns with a tally are assigned; the rest stay unset and
                            // are read with a 0 fallback in the final pass.
                            if (dictionaryTypeCountsLocalEvents.ContainsKey(userID))
                            {
                                Dictionary<String, int> dictionaryCounts = dictionaryTypeCountsLocalEvents[userID];
                                Dictionary<String, int> dictionaryCountsCompleted = dictionaryTypeCountsCompletedLocalEvents[userID];
                                if (dictionaryCounts != null)
                                {
                                    foreach (string name in dictionaryCounts.Keys)
                                    {
                                        int iEventTypeIndex = -1;
                                        if (dictionaryStringIDToEventTypeIndex.ContainsKey(name))
                                        {
                                            iEventTypeIndex = dictionaryStringIDToEventTypeIndex[name];
                                        }

                                        if (iEventTypeIndex >= 0)
                                        {
                                            dataRow2[Fields.GetEventTypeCreated(iEventTypeIndex)] = dictionaryCounts[name];
                                            dataRow2[Fields.GetEventTypeCompleted(iEventTypeIndex)] = dictionaryCountsCompleted[name];
                                        }
                                    }
                                }
                            }

                            records.Rows.Add(dataRow2);

                            //Fill list of records
                            if (dictionaryIDToRecords != null)
                            {
                                // Detail tables are keyed by the row's auto-increment ID, which
                                // stays distinct across all days appended to the same table.
                                long lID = (long)dataRow2[Fields.ID];
                                DataTable tableRecords = UserInfoRecordData.CreateTable();
                                dictionaryIDToRecords[lID] = tableRecords;

                                // The whole event list is scanned for each user. HAS_RECORDS
                                // becomes 1 once any event for this user is copied.
                                if (listRecords != null && listRecords.Count > 0)
                                {
                                    foreach (Dictionary<string, object> record in listRecords)
                                    {
                                        if ((long)record["userid"] == userID)
                                        {
                                            DataRow row = tableRecords.NewRow();
                                            foreach (string key in record.Keys)
                                            {
                                                row[key] = record[key];
                                            }

                                            tableRecords.Rows.Add(row);
                                            dataRow2[Fields.HAS_RECORDS] = 1L;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // From here iEventCount holds the number of type columns. Indices 0 to Count-1 are
                // read, matching the consecutive numbering from CreateUsersTable.
                iEventCount = dictionaryStringIDToEventTypeIndex.Count;

                foreach (DataRow row in records.Rows)
                {
                    long lEventCount = 0;
                    long lEventCompleteCount = 0;

                    string displayTypes = "";
                    string displayCompletedTypes = "";

                    // Rows from earlier days in the same table are left alone; only rows stamped
                    // with this call's date are summed.
                    if ((long)row[Fields.DATE] == lDtDate)
                    {
                        for (int i = 0; i < iEventCount; i++)
                        {
                            // Unset type columns are read with a fallback of 0L.
                            long lTypeEventCount = row.GetInt64(Fields.GetEventTypeCreated(i), 0L);
                            long lTypeEventCompletedCount = row.GetInt64(Fields.GetEventTypeCompleted(i), 0L);
                            string strLabel = row[Fields.GetEventTypeLabel(i)] as string;

                            lEventCount += lTypeEventCount;
                            lEventCompleteCount += lTypeEventCompletedCount;

                            if (lTypeEventCount > 0)
                            {
                                if (displayTypes.Length > 0)
                                {
                                    displayTypes += ", ";
                                }
                                // Builds text such as "2 Appointment, 1 Phone Call", listing only
                                // types with a non-zero count, in column order.
                                displayTypes += lTypeEventCount.ToString() + " " + strLabel;
                            }
                            if (lTypeEventCompletedCount > 0)
                            {
                                if (displayCompletedTypes.Length > 0)
                                {
                                    displayCompletedTypes += ", ";
                                }

                                displayCompletedTypes += lTypeEventCompletedCount.ToString() + " " + strLabel;
                            }
                        }

                        // The list is wrapped in a localized sentence, or replaced by a localized
                        // no-events message when empty.
                        if (!string.IsNullOrWhiteSpace(displayTypes))
                        {
                            displayTypes = App.GetString("UserInfoLabelCreatedEvents", displayTypes);
                        }
                        else
                        {
                            displayTypes = App.GetString("UserInfoNoEventsCreated");
                        }

                        if (!string.IsNullOrWhiteSpace(displayCompletedTypes))
                        {
                            displayCompletedTypes = App.GetString("UserInfoLabelCompletedEvents", displayCompletedTypes);
                        }
                        else
                        {
                            displayCompletedTypes = App.GetString("UserInfoNoEventsCompleted");
                        }

                        row[Fields.EVENT_COUNT] = lEventCount;
                        row[Fields.EVENT_COMPLETED_COUNT] = lEventCompleteCount;

                        row[Fields.DISPLAY_TYPES] = displayTypes;
                        row[Fields.DISPLAY_COMPLETED_TYPES] = displayCompletedTypes;
                    }
                }
            }
            catch (System.Exception x)
            {
                Log.e(TAG, "FillUsers()", x);
            }

            return;
        }

        //[Static Operations]

        public static DataTable CreateUsersTable()
        {
            // Builds the empty table whose column layout FillUsers expects.
            DataTable table = new DataTable();

            try
            {
                // _id auto-increments from 1, giving every row appended across FillUsers calls a
                // distinct key for its detail table.
                DataColumn dataColumn = new DataColumn();
                dataColumn.ColumnName = Fields.ID;
                dataColumn.DataType = typeof(System.Int64);
                dataColumn.AutoIncrement = true;
                dataColumn.AutoIncrementSeed = 1;
                dataColumn.AutoIncrementStep = 1;
                table.Columns.Add(dataColumn);

                table.Columns.Add(Fields.USERID, typeof(long));
                table.Columns.Add(Fields.USERNAME, typeof(string));
                table.Columns.Add(Fields.EVENT_COUNT, typeof(long));
                table.Columns.Add(Fields.EVENT_COMPLETED_COUNT, typeof(long));
                table.Columns.Add(Fields.DATE, typeof(long));
                table.Columns.Add(Fields.HAS_RECORDS, typeof(long));
                table.Columns.Add(Fields.DISPLAY_TYPES, typeof(string));
                table.Columns.Add(Fields.DISPLAY_COMPLETED_TYPES, typeof(string));

                ActivityTypeHelper ath = new ActivityTypeHelper(App.Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes);

                int i = 0;
                bool bHasOther = false;
                string strOther = App.GetString("Other");

                // Each activity type gets three columns sharing index i. For example, the first
                // type yields eventTypeLabel0, eventTypeCreated0 and eventTypeCompleted0. The
                // label column's default value holds the type name, so every new row carries it
                // and FillUsers can map names to indices.
                foreach (ActivityTypeData ataData in ath.ActivityTypeList)
                {

                    string strLabelColumnName = Fields.GetEventTypeLabel(i);
                    string strCreatedColumnName = Fields.GetEventTypeCreated(i);
                    string strCompletedColumnName = Fields.GetEventTypeCompleted(i);

                    DataColumn column = new DataColumn();
                    column.ColumnName = strLabelColumnName;
                    column.DataType = typeof(string);
                    column.DefaultValue = ataData.Name;
                    table.Columns.Add(column);

                    table.Columns.Add(strCreatedColumnName, typeof(long));
                    table.Columns.Add(strCompletedColumnName, typeof(long));

                    i++;

                    // A type counts as Other when it matches either the English word or the
                    // localized label, ignoring case.
                    if (ataData.Name.Equals("Other", StringComparison.InvariantCultureIgnoreCase) || ataData.Name.Equals(strOther, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bHasOther = true;
                    }
                }

                // When no type is Other, one more column group is appended at the next index with
                // the localized label, giving FillUsers a column for events it maps to Other.
                if (bHasOther == false)
                {
                    string strLabelColumnName = Fields.GetEventTypeLabel(i);
                    string strCreatedColumnName = Fields.GetEventTypeCreated(i);
                    string strCompletedColumnName = Fields.GetEventTypeCompleted(i);

                    DataColumn column = new DataColumn();
                    column.ColumnName = strLabelColumnName;
                    column.DataType = typeof(string);
                    column.DefaultValue = strOther;
                    table.Columns.Add(column);

                    table.Columns.Add(strCreatedColumnName, typeof(long));
                    table.Columns.Add(strCompletedColumnName, typeof(long));

                    i++;
                }


            }
            catch (Exception x)
            {
                // On failure the partly built table is still returned.
                Log.e(TAG, "CreateUsersTable()", x);
            }

            return table;
        }

        //[Static Properties]

        public static bool IsUserInfoAvailable
        {
            get
            {
                // Available only when multi-user is enabled and the current user level is below
                // ManageSubUsers. The comparison depends on how Constants.UserLevel values are
                // ordered.
                if (App.Prefs.App.MultiUserEnabled == false)
                {
                    return false;
                }

                if (App.CurrentUserLevel >= Constants.UserLevel.ManageSubUsers)
                {
                    return false;
                }

                return true;
            }
        }

        //[Inner Classes]


        /*
         * Access filed sswwith this class
        */
        public class Fields
        {
            // Default:
            public const string ID = "_id";
            /// <summary>
            /// FillUsers and the detail-table copy address columns by these exact strings.
            /// </summary>
            public const string USERID = "userid";
            public const string USERNAME = "username";
            public const string EVENT_COUNT = "eventCount";
            public const string EVENT_COMPLETED_COUNT = "eventCompletedCount";
            public const string DATE = "date";
            public const string HAS_RECORDS = "hasRecords";

            public const string DISPLAY_TYPES = "displayTypes";
            public const string DISPLAY_COMPLETED_TYPES = "displayCompletedTypes";

            // EventTypes:
            public const string PREFIX_EVENT_TYPE_LABEL = "eventTypeLabel";
            /// <summary>
            /// Each prefix is joined with a type index to name that type's column.
            /// </summary>
            public const string PREFIX_EVENT_TYPE_CREATED = "eventTypeCreated";
            public const string PREFIX_EVENT_TYPE_COMPLETED = "eventTypeCompleted";


            // EventType label: eg. Appointment, Phone Call, Follow Up, other

            public static string GetEventTypeLabel(int i)
            {
                // GetEventTypeLabel(3) returns eventTypeLabel3. The three helpers called with the
                // same index address one activity type's columns.
                return PREFIX_EVENT_TYPE_LABEL + i.ToString();
            }

            public static string GetEventTypeCreated(int i)
            {
                return PREFIX_EVENT_TYPE_CREATED + i.ToString();
            }

            public static string GetEventTypeCompleted(int i)
            {
                return PREFIX_EVENT_TYPE_COMPLETED + i.ToString();
            }
        }
    }// class UserInfoData
}
