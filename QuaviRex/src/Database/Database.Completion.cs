/*
 * Completes tasks and events, including recurring ones, writes history rows for completions, and
 * keeps the alarm table in step. A recurring task is completed by adding a finished copy that
 * points back to it through parentId, then moving the master to its next occurrence. A recurring
 * event occurrence is completed by adding an exception record with the completed flag; a one-off
 * event is flagged in place. History values come from the record row, with any activity-type
 * prefix taken off the subject and used to choose the history type. The alarm helpers delete a
 * record's alarm rows, rebuild at most one, and reschedule notifications. Event handlers forward
 * row changes and log deletions, and a maintenance pass fills blank create dates in batched
 * transactions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System.Threading.Tasks;

namespace QuaviRex.Database
{
    public partial class Database
    {
        //**************************************************************************
        // API
        //**************************************************************************
        public void CompleteTask(long lTaskID, bool bCompleted = true)
        {
            // The task row is written first because UpdateAlarms rebuilds the alarm from the
            // stored row. In this order it sees the advanced due date or the cleared alarm, not
            // the occurrence just completed.
            CompleteTaskRecord(lTaskID, bCompleted);
            // A recurring task moved on to its next alarm, a finished one has none.
            UpdateAlarms(BaseTable.RecordType.Task, lTaskID);
        }

        /// <summary>
        /// Has three paths. A task with a blank rrule is completed or reopened in place. A
        /// recurring task that yields a next occurrence, or has a regenerative rule, gets a
        /// completed copy and is moved forward. A recurring task with no further occurrence falls
        /// through to an in-place update that keeps its rrule. If the id has no row, nothing is
        /// written.
        /// </summary>
        private void CompleteTaskRecord(long lTaskID, bool bCompleted)
        {
            // One dictionary serves every write below, so each path clears or overwrites it before
            // filling it.
            Dictionary<string, object>  recordValues  = new Dictionary<string, object>();
            // Stored stamps use the UTC completion moment. dtNow is local because it is compared
            // with a local alarm time when the next alarm is computed.
            DateTime                    dtCompleted   = DateTime.UtcNow;
            DateTime                    dtNow         = DateTime.Now;
            String                      sRRule        = null;
            long                        lStartDate    = 0;
            long                        lStartDate2   = 0;
            long                        lAlarmTime    = 0;
            long                        lOriginalAlarm = 0;
            long                        recurrenceStartDate = 0;
            // A history row is written only when histories are on, the call completes rather than
            // reopens, and the completion dialog preference is off.
            bool                        bCreateHistory  = App.Prefs.Histories.UseHistories && (bCompleted == true) && !App.Prefs.Histories.UseCompletionDialog;
            bool                        bUpdateRecSD    = false;
            RecurringHelper             recurringHelper = null;
            List<RecurringHelper.RecurringInstance> instances = null;

            RecurringHelper.RecurringInstance nextInst = null;
            DataRow                     task            = null;

            using (DataTable dtTask = Tasks.GetRecord(lTaskID))
            {
                if ((dtTask != null) && (dtTask.Rows.Count > 0))
                {
                    task = dtTask.Rows.Count > 0 ? dtTask.Rows[0] : null;

                    if (task != null)
                    {
                        // Stays true when the row already has an original alarm. When false, the
                        // current alarm becomes the anchor and is saved to originalAlarm while the
                        // next alarm is computed.
                        bool recurStartDateSet = true;

                        sRRule        = task[Tasks.Fields.COL_RRULE]          as string;
                        // lStartDate holds the due date and lStartDate2 the start date. The due
                        // date is what later moves under startTimestamp and seeds the recurrence.
                        lStartDate    = (long)task[Tasks.Fields.COL_DUEDATE];
                        lStartDate2   = (long)task[Tasks.Fields.COL_STARTDATE];
                        lAlarmTime    = (long)task[Tasks.Fields.COL_ALARMTIME];
                        recurrenceStartDate = (long)task[Tasks.Fields.COL_RECURRENCE_STARTDATE];
                        lOriginalAlarm= (long)task[Tasks.Fields.COL_ORIGINALALARM];

                        // A zero originalAlarm means no anchor has been stored yet, so the task's
                        // current alarm time stands in for it in the offset arithmetic below.
                        if (lOriginalAlarm == 0)
                        {
                            lOriginalAlarm = lAlarmTime;
                            recurStartDateSet = false;
                        }

                        // The history is built from the row as read, before any update, so it
                        // records the occurrence being finished rather than the next one.
                        if (bCreateHistory)
                        {
                            CreateHistoryForTask(task);
                        }

                        // Non-recurring path, which also handles reopening when bCompleted is
                        // false: status, percentage and completed date are set to match. Both the
                        // alarm and the stored original alarm are reset, and the method returns.
                        if (string.IsNullOrWhiteSpace(sRRule))
                        {
                            recordValues.Clear();
                            recordValues.Add("completed", (long)(bCompleted ? 1 : 0));
                            recordValues.Add("status", bCompleted ? Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.Completed, true) : Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.NotStarted, true));
                            recordValues.Add("percentComplete", (long)(bCompleted ? 100 : 0));
                            recordValues.Add("alarmDateTime", Tasks.ALARM_NOT_SET);
                            recordValues.Add("originalAlarm", (long)0);
                            recordValues.Add("completedDate", bCompleted ? BaseTable.ToDateTime(dtCompleted, true) : 0);
                            recordValues.Add("modifiedHH", BaseTable.ToDateTime(dtCompleted, true));
                            Tasks.UpdateRecord(lTaskID, recordValues);
                            App.CurrentApp.AlarmManager.ClearAlarm(lTaskID, BaseTable.RecordType.Task);
                            return;
                        }

                        // The recurrence needs an anchor. It falls back first to the due date and
                        // then to the start date, and bUpdateRecSD marks that the chosen value
                        // must be saved. Example: anchor 0, due date 0, start date set gives the
                        // start date.
                        if (recurrenceStartDate == 0)
                        {
                            recurrenceStartDate = lStartDate;
                            bUpdateRecSD = true;
                        }

                        if (recurrenceStartDate == 0)
                        {
                            recurrenceStartDate = lStartDate2;
                            bUpdateRecSD = true;
                        }

                        // The rule is expanded from the anchor rather than the current due date,
                        // so every completion counts occurrences from the same starting point.
                        recurringHelper = new RecurringHelper(sRRule, BaseTable.ToDateTime(recurrenceStartDate));

                        // A regenerative rule counts the next dates from today, not from the old
                        // due date. The search starts at noon of today's local calendar date, with
                        // the value tagged as UTC.
                        if (recurringHelper.m_bRegenerative)
                        {
                            DateTime startDate = System.DateTime.Now;
                            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                            instances = recurringHelper.getInstances(startDate, DateTime.MaxValue, 2, 0, "UTC");
                        }
                        else
                        {
                            // A fixed rule is expanded from the current due date. The code then
                            // takes the second returned instance as the next occurrence.
                            instances = recurringHelper.getInstances(BaseTable.ToDateTime(lStartDate), DateTime.MaxValue, 2, 0, "UTC");
                        }

                        if (instances != null)
                        {
                            // Continues when a next occurrence exists, or when the rule is
                            // regenerative even without one. Otherwise control drops to the plain
                            // in-place update at the end.
                            if ((instances.Count > 1) || recurringHelper.m_bRegenerative)
                            {
                                if (instances.Count > 1)
                                {
                                    // Builds a standalone copy of the finished occurrence. It
                                    // takes every field except the id and the rrule, so the copy
                                    // does not recur.
                                    nextInst = instances[1];
                                    // Create a new "non-recurring" task for the completed one passed in
                                    recordValues.Clear();
                                    for (int ixField = 0; ixField < QuaviRex.Database.Tasks.Fields.ALL_FIELDS.Length; ++ixField)
                                    {
                                        if (ixField == Tasks.Fields.COL_ID)
                                        {
                                            continue;
                                        }

                                        if (ixField == Tasks.Fields.COL_RRULE)
                                        {
                                            continue;
                                        }

                                        // These columns are either set explicitly just below or
                                        // left out so the copy does not inherit them: recurrence
                                        // anchor, wireless id, modified-PC and the listed date and
                                        // status fields.
                                        if ((ixField != Tasks.Fields.COL_RECURRENCE_STARTDATE)
                                            && (ixField != Tasks.Fields.COL_PARENT_ID)
                                            && (ixField != Tasks.Fields.COL_DUEDATE)
                                            && (ixField != Tasks.Fields.COL_STARTDATE)
                                            && (ixField != Tasks.Fields.COL_COMPLETED)
                                            && (ixField != Tasks.Fields.COL_ALARMTIME)
                                            && (ixField != Tasks.Fields.COL_PERCENT_COMPLETE)
                                            && (ixField != Tasks.Fields.COL_WIRELESSID)
                                            && (ixField != Tasks.Fields.COL_STATUS)
                                            && (ixField != Tasks.Fields.COL_MODIFIED_HH)
                                            && (ixField != Tasks.Fields.COL_MODIFIED_PC)
                                            && (ixField != Tasks.Fields.COL_COMPLETEDDATE)
                                            && (ixField != Tasks.Fields.COL_CREATEDATE)
                                           )
                                        {
                                            recordValues.Add(QuaviRex.Database.Tasks.Fields.ALL_FIELDS[ixField], task[ixField]);
                                        }
                                    }
                                    // The copy keeps the finished occurrence's due and start
                                    // dates, is fully completed, and links to the master through
                                    // parentId. Its create date equals its completion stamp.
                                    recordValues["completed"] = 1;
                                    recordValues["startTimestamp"] = lStartDate;
                                    recordValues["startDate2"] = lStartDate2;
                                    recordValues["percentComplete"] = (long)100;
                                    recordValues["status"] = Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.Completed, true);
                                    recordValues["parentId"] = lTaskID;
                                    recordValues["completedDate"] = BaseTable.ToDateTime(dtCompleted, true);
                                    recordValues["modifiedHH"] = BaseTable.ToDateTime(dtCompleted, true);
                                    recordValues["createDate"] = recordValues["modifiedHH"];

                                    Tasks.AddRecord(recordValues);
                                    App.CurrentApp.AlarmManager.ClearAlarm(lTaskID, BaseTable.RecordType.Task);
                                }
                                else
                                {
                                    // A regenerative rule with fewer than two instances has no
                                    // next occurrence. The master's dates and alarm are then not
                                    // advanced below.
                                    nextInst = null;
                                }

                                //*** Modify the recurring task
                                recordValues.Clear();
                                // The master's due date moves to the next occurrence.
                                if (nextInst != null)
                                {
                                    recordValues.Add("startTimestamp", BaseTable.ToDateTime(nextInst.m_dtStartDate, true));
                                }

                                // A regenerative rule whose remaining occurrence count is 0 or 1
                                // leaves the master completed. Example: COUNT=1 marks it done;
                                // COUNT=3 reopens it, and the count drops to 2 further down.
                                if (recurringHelper.m_bRegenerative && recurringHelper.m_iOccurrences <=1 && recurringHelper.m_iOccurrences >= 0)
                                {
                                    recordValues.Add("completed", (long)1);
                                    recordValues.Add("percentComplete", (long)100);
                                    recordValues.Add("status", Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.Completed, true));
                                    recordValues.Add("completedDate", BaseTable.ToDateTime(dtCompleted, true));
                                }
                                else
                                {
                                    // Any other recurring master is reopened for its next
                                    // occurrence, with the completed date cleared.
                                    recordValues.Add("completed", (long)0);
                                    recordValues.Add("percentComplete", (long)0);
                                    recordValues.Add("status", Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.NotStarted, true));
                                    recordValues.Add("completedDate", (long)0);
                                }

                                // The start date is moved only when the task had one. It goes
                                // through VerifyUntimedDateInUTC because it holds a date without a
                                // time.
                                if ((lStartDate2 > 0) && (nextInst != null))
                                {
                                    recordValues.Add("startDate2", BaseTable.ToDateTime(BaseTable.VerifyUntimedDateInUTC(nextInst.m_dtStartDate), true));
                                }

                                // The alarm keeps its lead time over the anchor. Example: anchor
                                // Monday 09:00 and original alarm Monday 08:45 give a 15-minute
                                // lead, so a next occurrence on Tuesday 09:00 gives Tuesday 08:45.
                                if ((lOriginalAlarm > 0) && (nextInst != null))
                                {
                                    DateTime origAlarmTime = BaseTable.ToDateTime(lOriginalAlarm).ToLocalTime();
                                    DateTime alarmTime = BaseTable.ToDateTime(BaseTable.ToDateTime(nextInst.m_dtStartDate, true) - (recurrenceStartDate - lOriginalAlarm)).ToLocalTime();
                                    // Only the date is taken from the computed value; the local
                                    // clock time is copied from the original alarm. A
                                    // daylight-saving change between the two dates therefore does
                                    // not move the alarm's local time.
                                    alarmTime = new DateTime(alarmTime.Year, alarmTime.Month, alarmTime.Day, origAlarmTime.Hour, origAlarmTime.Minute, origAlarmTime.Second, 0, DateTimeKind.Local);

                                    // An alarm that would already be in the past is not set, so
                                    // completing a late task does not fire it at once.
                                    if (alarmTime >= dtNow)
                                    {
                                        recordValues.Add("alarmDateTime", BaseTable.ToDateTime(alarmTime, true));
                                    }
                                    else
                                    {
                                        recordValues.Add("alarmDateTime", Tasks.ALARM_NOT_SET);
                                    }

                                    // When no anchor existed before this completion, the alarm
                                    // read from the row is saved as the original, so later
                                    // completions keep its time of day.
                                    if (!recurStartDateSet)
                                    {
                                        recordValues.Add("originalAlarm", lAlarmTime);
                                    }
                                }

                                // The anchor found through the due-date or start-date fallback is
                                // saved, so the next completion uses the same anchor.
                                if (bUpdateRecSD)
                                {
                                    recordValues.Add("recurrenceStartDate", recurrenceStartDate);
                                }

                                // A regenerative rule counts down by one per completion and is
                                // written back as a new rrule string. A count of 0 is left as is.
                                if (recurringHelper.m_bRegenerative)
                                {
                                    if (recurringHelper.m_iOccurrences > 0)
                                    {
                                        recurringHelper.m_iOccurrences--;
                                    }
                                    recordValues["rrule"] = recurringHelper.toRRule();
                                }

                                recordValues["modifiedHH"] = BaseTable.ToDateTime(dtCompleted, true);
                                // If no next alarm was produced, for example with no next
                                // occurrence or a past alarm, the field is reset and the pending
                                // alarm is cleared from AlarmManager.
                                if (!recordValues.ContainsKey("alarmDateTime"))
                                {
                                    recordValues["alarmDateTime"] = Tasks.ALARM_NOT_SET;
                                    App.CurrentApp.AlarmManager.ClearAlarm(lTaskID, BaseTable.RecordType.Task);
                                }

                                Tasks.UpdateRecord(lTaskID, recordValues);

                                return;
                            }
                        }

                        // Reached when the rule gives no instances, or only one on a fixed rule.
                        // The task is completed or reopened in place, keeping its rrule, and its
                        // alarm is cleared.
                        recordValues.Clear();
                        recordValues["completed"] = (long)(bCompleted ? 1 : 0);
                        recordValues["alarmDateTime"] = Tasks.ALARM_NOT_SET;
                        if (!bCompleted)
                        {
                            recordValues["status"] = Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.NotStarted, true);
                            recordValues["percentComplete"] = (long)0;
                            recordValues["completedDate"] = (long)0;
                        }
                        else
                        {
                            recordValues["status"]          = Options.StatusOption.GetString(QuaviRex.Database.Tasks.Status.Completed, true);
                            recordValues["percentComplete"] = (long)100;
                            recordValues["completedDate"]   = BaseTable.ToDateTime(dtCompleted, true);
                        }

                        recordValues["modifiedHH"] = BaseTable.ToDateTime(dtCompleted, true);

                        Tasks.UpdateRecord(lTaskID, recordValues);
                        App.CurrentApp.AlarmManager.ClearAlarm(lTaskID, BaseTable.RecordType.Task);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the occurrence's times, recurring parent and kind from the internal-event row,
        /// then sends the completion either to the event record or to the internal instance. If the
        /// row is missing, the times stay MinValue, the parent is 0 and the kind stays Event.
        /// </summary>
        public void CompleteEvent(long lEventID, long lInternalEventID, bool bComplete = true, string sCompletionCode = null)
        {
            DateTime    dtStartTime = DateTime.MinValue;
            DateTime    dtEndTime   = DateTime.MinValue;
            long        lParentID   = 0;
            bool        bAllday     = false;
            Dictionary<string,object>   dict = new Dictionary<string,object>();
            BaseTable.RecordType  rType = BaseTable.RecordType.Event;

            using (DataTable dt = InternalEvents.GetRecord(lInternalEventID))
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataRow rec = dt.Rows.Count > 0 ? dt.Rows[0] : null;

                    if (rec != null)
                    {
                        dtStartTime = BaseTable.ToDateTime((long)rec[InternalEvents.Fields.COL_START_TIME_UTC]);
                        dtEndTime   = BaseTable.ToDateTime((long)rec[InternalEvents.Fields.COL_END_TIME_UTC]);
                        lParentID   = (long)rec[InternalEvents.Fields.COL_RECURRING_PARENT_ID];
                        // All-day times are kept as stored; timed ones are shifted to local clock
                        // time before being passed on.
                        bAllday     = (long)rec[InternalEvents.Fields.COL_ALL_DAY] == 1;
                        rType       = (BaseTable.RecordType)(long)rec["internal_recordType"];

                        if (!bAllday)
                        {
                            dtStartTime = dtStartTime.ToLocalTime();
                            dtEndTime = dtEndTime.ToLocalTime();
                        }
                    }
                }
            }

            // Holidays, birthdays and anniversaries are completed on the internal instance itself.
            // All other kinds go to the event record.
            if ((rType == BaseTable.RecordType.Holiday) || (rType == BaseTable.RecordType.Birthday) || (rType == BaseTable.RecordType.Anniversary))
            {
                CompleteInternalEvent(lInternalEventID, dtStartTime, dtEndTime, bAllday, lParentID, bComplete, sCompletionCode);
            }
            else
            {
                CompleteEvent(lEventID, dtStartTime, dtEndTime, bAllday, lParentID, bComplete, sCompletionCode);
            }
        }

        /// <summary>
        /// Returns the id of the record that now carries the completed flag: the event itself for a
        /// one-off or parentless event, or a new exception record for an occurrence of a recurring
        /// event. It returns 0 when the event row is not found.
        /// </summary>
        public long CompleteEvent(long lEventID, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, long lParentID, bool bComplete, string sCompletionCode = null)
        {
            long                        lRecurInstanceEventID = 0;
            Dictionary<string, object>  recordValues    = new Dictionary<string, object>();
            bool                        bCreateHistory  = App.Prefs.Histories.UseHistories && (bComplete == true) && !App.Prefs.Histories.UseCompletionDialog;
            DateTime                    dtCompleted     = DateTime.UtcNow;

                // The loop body runs exactly once, because it ends in an unconditional break.
                for(;;) {
                    using (DataTable dt = Events.GetRecord(lEventID))
                    {
                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            DataRow eventRow = dt.Rows.Count > 0 ? dt.Rows[0] : null;

                            if (eventRow != null)
                            {
                                if (bCreateHistory)
                                {
                                    CreateHistoryForEvent(eventRow, dtStartTime, dtEndTime, bAllday, sCompletionCode);
                                }

                                String sRRule  = eventRow["rrule"] as string;

                                // A call with no recurring parent, or an event without an rrule,
                                // updates the event in place, clears its alarm minutes and deletes
                                // its alarm rows.
                                if ((lParentID == 0) || string.IsNullOrWhiteSpace(sRRule))
                                {
                                    recordValues.Clear();
                                    recordValues["alarmMins"] = Events.ALARM_NOT_SET;
                                    recordValues["completed"] = (long)(bComplete ? 1 : 0);
                                    recordValues["modifiedHH"]  = BaseTable.ToDateTime(dtCompleted, true);
                                    Events.UpdateRecord(lEventID, recordValues);

                                    lRecurInstanceEventID = lEventID;

                                    // Alarm table is now canonical - clear the alarm for the event
                                    Alarms.DeleteEventAlarm(lEventID);
                                }
                                else
                                {
                                    //*** Recurring event - create a new event with completed set ***

                                    // Create a non-repeating event or specific instance which is done
                                    recordValues.Clear();
                                    // CreateEventException replaces the dictionary with the values
                                    // for a single occurrence at dtStartTime. Only the completed
                                    // flag is added before it is inserted as a new event.
                                    CreateEventException(lEventID, dtStartTime, out recordValues);

                                    recordValues["completed"] = (long)(bComplete ? 1 : 0);

                                    lRecurInstanceEventID = Events.AddRecord(recordValues);
                                }

                                // Runs on both paths, removing the internal-event rows generated
                                // for this event.
                                DeleteInternalEventByEventID(lEventID);
                            }
                        }
                    }

                    break;
                }
            
            return lRecurInstanceEventID;
        }

        /// <summary>
        /// Completes an internal-event row. Returns the id from CompleteEvent when the row stands
        /// for an event occurrence, and 0 otherwise.
        /// </summary>
        public long CompleteInternalEvent(long lInternalEventID, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, long lParentID, bool bComplete, string sCompletionCode = null)
        {
            long                        lRecurInstanceEventID   = 0;
            long                        lMasterEventId          = 0;
            Dictionary<string, object>  recordValues            = new Dictionary<string, object>();
            bool                        bCreateHistory          = App.Prefs.Histories.UseHistories && (bComplete == true) && !App.Prefs.Histories.UseCompletionDialog;
            DateTime                    dtCompleted             = DateTime.UtcNow;

            using (DataTable dt = InternalEvents.GetRecord(lInternalEventID))
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataRow internalEventRow = dt.Rows[0];
                    BaseTable.RecordType rType = (BaseTable.RecordType)(long)internalEventRow["internal_recordType"];
                    if (rType == BaseTable.RecordType.Event) // Rows generated from an event carry its type (2), so complete the actual master event
                    {
                        // Only the master id is captured here. The event is completed after the
                        // data table is disposed.
                        lMasterEventId = (long)internalEventRow["master_id"];
                    }
                    else // This is a real instance
                    {
                        // For holidays, birthdays and anniversaries, only completion is recorded.
                        // Calling with bComplete false changes nothing.
                        if (bComplete) // Create a new event with completed set in the case that this instance is completed
                        {
                            if (bCreateHistory)
                            {
                                CreateHistoryForInternalEvent(internalEventRow, dtStartTime, dtEndTime, bAllday, sCompletionCode);
                            }

                            // Update instance (internal event) itself with the completed flag
                            Dictionary<string, object> internalEventValues = new Dictionary<string, object>();
                            // The instance row itself is flagged completed and stamped with the
                            // current local time as converted by ToDateTime.
                            internalEventValues["completed"] = 1L;
                            internalEventValues["internal_modifiedHH"] = BaseTable.ToDateTime(System.DateTime.Now, true);
                            App.DB.InternalEvents.UpdateRecord(lInternalEventID, internalEventValues);
                        }
                    }
                }
            }

            // Also skipped when the row is missing or is not an event occurrence.
            if (lMasterEventId > 0)
            {
                lRecurInstanceEventID = CompleteEvent(lMasterEventId, dtStartTime, dtEndTime, bAllday, lParentID, bComplete, sCompletionCode);
            }
            
            return lRecurInstanceEventID;
        }

        // Fills in the bulk of a dictionary of values which are common to Events and
        // Tasks, for inserting into the History table.
        public Dictionary<string, object> GetHistoryValuesForTask(DataRow task)
        {
            // Returns null for a null row; callers that go on to add to the result need a row.
            if (task == null) { return null; }

            Dictionary<string, object> values = new Dictionary<string, object>();

            DateTime                    dtNow       = DateTime.Now;
            String                      sSubject;
            Histories.HistoryType       type        = QuaviRex.Database.Histories.HistoryType.Task;

            sSubject    = task[Tasks.Fields.COL_SUBJECT] as string;

            // The activity-type table follows the user's CRM style. If it cannot be loaded, the
            // Act style is tried instead.
            ActivityTypeHelper atHelper = new ActivityTypeHelper(App.Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes);

            if (!atHelper.IsLoaded)
            {
                atHelper = new ActivityTypeHelper(AppPrefs.CRMStyleOption.Act, App.Prefs.Events.UseActivityTypes);
            }

            // A recognized activity type is taken off the subject and chooses the history type;
            // otherwise the subject stays whole and the type stays Task.
            ActivityTypeInfo atInfo = atHelper.GetActivityTypeInfo(sSubject);
            if (atInfo != null)
            {
                sSubject = atInfo.SubjectNoType;
                if (atInfo.TypeData != null)
                {
                    type = atInfo.TypeData.GetHistoryType();
                }
            }

            values.Add("subject", sSubject);
            values.Add("category", task[Tasks.Fields.COL_CATEGORY]);
            values.Add("multiCategory", task[Tasks.Fields.COL_MULTICATEGORY]);
            values.Add("contactNames", task[Tasks.Fields.COL_MULTICONTACTNAMES]);
            values.Add("contactIds", task[Tasks.Fields.COL_MULTICONTACTIDS]);
            values.Add("priorityString", task[Tasks.Fields.COL_PRIORITY_STRING]);
            values.Add("priority", task[Tasks.Fields.COL_PRIORITY]);
            values.Add("private", task[Tasks.Fields.COL_PRIVATE]);
            values.Add("location", task[Tasks.Fields.COL_LOCATION]);
            values.Add("locLong", task[Tasks.Fields.COL_LOCATION_LONGITUDE]);
            values.Add("locLat", task[Tasks.Fields.COL_LOCATION_LATITUDE]);
            values.Add("locName", task[Tasks.Fields.COL_LOCATION_NAME]);
            values.Add("locCompany", task[Tasks.Fields.COL_LOCATION_COMPANY]);
            values.Add("locStreet", task[Tasks.Fields.COL_LOCATION_STREET]);
            values.Add("locCity", task[Tasks.Fields.COL_LOCATION_CITY]);
            values.Add("locState", task[Tasks.Fields.COL_LOCATION_STATE]);
            values.Add("locZip", task[Tasks.Fields.COL_LOCATION_ZIP]);
            values.Add("locMapFile", task[Tasks.Fields.COL_LOCATION_MAPFILE]);
            values.Add("locMapFileOther", task[Tasks.Fields.COL_LOCATION_MAPFILE_OTHER]);
            values.Add("locMapType", task[Tasks.Fields.COL_LOCATION_MAPTYPE]);
            values.Add("type", (long)type);
            values.Add("result", (long)Histories.HistoryResult.Unsupported);
            values.Add("note", task[Tasks.Fields.COL_NOTE]);

            // Missing dates are filled in turn. The start falls back to the due date and then to
            // now, and the due date falls back to now.
            DateTime dtStartTime    = BaseTable.ToDateTime((long)task[Tasks.Fields.COL_STARTDATE]);
            DateTime dtEndTime      = BaseTable.ToDateTime((long)task[Tasks.Fields.COL_DUEDATE]);
            if (dtStartTime == BaseTable.DateNotSet)
            {
                dtStartTime = dtEndTime;
            }
            if (dtStartTime == BaseTable.DateNotSet)
            {
                dtStartTime = dtNow;
            }
            if (dtEndTime == BaseTable.DateNotSet)
            {
                dtEndTime = dtNow;
            }

            // The history time is the task's start day combined with the current local clock time.
            values.Add("timeStamp", BaseTable.ToDateTime(new DateTime(dtStartTime.Year, dtStartTime.Month, dtStartTime.Day, dtNow.Hour, dtNow.Minute, dtNow.Second, 0, DateTimeKind.Local), true));

            // The cast applies to TotalDays before the multiplication, so only whole days count.
            // Example: 2.7 days gives 2 × 24 × 60 = 2880 minutes. A span under one day, including
            // a due date before the start, records 5 minutes.
            if ((dtEndTime - dtStartTime).TotalDays >= 1)
            {
                values.Add("duration", (long)(dtEndTime - dtStartTime).TotalDays * 24 * 60);
            }
            else
            {
                values.Add("duration", (long)5);
            }

            return values;
        }

        // Fills in the bulk of a dictionary of values which are common to Events and
        // Tasks, for inserting into the History table.
        public Dictionary<string, object> GetHistoryValuesForEvent(DataRow recordEvent, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, string sCompletionCode = null)
        {
            // Returns null for a null row. The same activity-type handling as for tasks is
            // applied, with Event as the default type.
            if (recordEvent == null) { return null; }

            Dictionary<string, object>  values      = new Dictionary<string, object>();

            String                      sSubject    = null;
            DateTime                    dtCompleted = DateTime.UtcNow;
            String                      sLocation   = null;
            Histories.HistoryType       type        = QuaviRex.Database.Histories.HistoryType.Event;

            sSubject    = recordEvent[Events.Fields.COL_SUBJECT] as string;
            
            ActivityTypeHelper atHelper = new ActivityTypeHelper(App.Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes);

            if (!atHelper.IsLoaded)
            {
                atHelper = new ActivityTypeHelper(AppPrefs.CRMStyleOption.Act, App.Prefs.Events.UseActivityTypes);
            }

            ActivityTypeInfo atInfo = atHelper.GetActivityTypeInfo(sSubject);

            if (atInfo != null)
            {
                sSubject = atInfo.SubjectNoType;
                if (atInfo.TypeData != null)
                {
                    type = atInfo.TypeData.GetHistoryType();
                }
            }

            // With the completion-code preference on, the code is put in front of the subject in
            // parentheses unless it is already there, ignoring case. Example: code "Done" and
            // subject "Call" give "(Done) Call".
            if (!String.IsNullOrEmpty(sCompletionCode) && App.Prefs.Events.UseCompletionCode)
            {
                String sPrefix = "(" + sCompletionCode + ")";
                if (!sSubject.StartsWith(sPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    sSubject = sPrefix + " " + sSubject;
                }
            }

            values["subject"]          = sSubject;
            // The numeric casts here and for latitude, longitude and map type need these columns
            // to hold values of those types.
            values["private"]          = (long)recordEvent[Events.Fields.COL_PRIVATE];
            values["category"]         = recordEvent[Events.Fields.COL_CATEGORY] as string;
            values["multiCategory"]    = recordEvent[Events.Fields.COL_MULTICATEGORY] as string;
            values["contactIds"]       = recordEvent[Events.Fields.COL_MULTICONTACTIDS] as string;
            values["contactNames"]     = recordEvent[Events.Fields.COL_MULTICONTACTNAMES] as string;
            values["type"]             = (long)type;
            values["result"]           = (long)Histories.HistoryResult.Unsupported;
            values["note"]             = recordEvent[Events.Fields.COL_NOTE];
            sLocation                  = recordEvent[Events.Fields.COL_LOCATION] as string;
            values["location"]         = sLocation;
            values["locLat"]           = (double)recordEvent[Events.Fields.COL_LOCATION_LATITUDE];
            values["locLong"]          = (double)recordEvent[Events.Fields.COL_LOCATION_LONGITUDE];
            values["locName"]          = recordEvent[Events.Fields.COL_LOCATION_NAME] as string;
            values["locCompany"]       = recordEvent[Events.Fields.COL_LOCATION_COMPANY] as string;
            values["locStreet"]        = recordEvent[Events.Fields.COL_LOCATION_STREET] as string;
            values["locCity"]          = recordEvent[Events.Fields.COL_LOCATION_CITY] as string;
            values["locState"]         = recordEvent[Events.Fields.COL_LOCATION_STATE] as string;
            values["locZip"]           = recordEvent[Events.Fields.COL_LOCATION_ZIP] as string;
            values["locMapType"]       = (long)recordEvent[Events.Fields.COL_LOCATION_MAPTYPE];
            values["locMapFile"]       = recordEvent[Events.Fields.COL_LOCATION_MAPFILE] as string;
            values["locMapFileOther"]  = recordEvent[Events.Fields.COL_LOCATION_MAPFILE_OTHER] as string;
            // The passed occurrence times are used; without them (no instance given) the master row's.
            DateTime eventStartTime    = BaseTable.IsDateSet(dtStartTime) ? dtStartTime : BaseTable.ToDateTime((long)recordEvent[Events.Fields.COL_START_TIME_UTC]);
            DateTime EventEndTime      = BaseTable.IsDateSet(dtEndTime) ? dtEndTime : BaseTable.ToDateTime((long)recordEvent[Events.Fields.COL_END_TIME_UTC]);
            // All-day occurrences use the event's day with the current local clock time. Their
            // duration is whole days in minutes, or 5 when the span is under a day.
            if (bAllday)
            {
                DateTime dtCompletedLocal = dtCompleted.ToLocalTime();
                values.Add("timeStamp", BaseTable.ToDateTime(new DateTime(eventStartTime.Year, eventStartTime.Month, eventStartTime.Day, dtCompletedLocal.Hour, dtCompletedLocal.Minute, dtCompletedLocal.Second, 0, DateTimeKind.Local), true));
                if ((EventEndTime - eventStartTime).TotalDays >= 1)
                {
                    values.Add("duration", (long)(EventEndTime - eventStartTime).TotalDays * 24 * 60);
                }
                else
                {
                    values.Add("duration", (long)5);
                }
            }
            else
            {
                // Timed occurrences use the real start. The duration is in whole minutes, because
                // the millisecond total is cast to long before dividing by 60000; for example,
                // 90.5 minutes becomes 90.
                values["timeStamp"] = BaseTable.ToDateTime(eventStartTime, true);
                values["duration"]  = (long)(EventEndTime - eventStartTime).TotalMilliseconds / (1000 * 60);
            }

            return values;
        }

        // Fills in the bulk of a dictionary of values which are common to Events and
        // Tasks, for inserting into the History table.
        public Dictionary<string, object> GetHistoryValuesForInternalEvent(DataRow recordInternalEvent, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, string sCompletionCode = null)
        {
            // Same handling as for events, but with fewer fields copied: no note and no detailed
            // location.
            if (recordInternalEvent == null) { return null; }

            Dictionary<string, object>  values      = new Dictionary<string, object>();

            String                      sSubject    = null;
            DateTime                    dtCompleted = DateTime.UtcNow;
            String                      sLocation   = null;
            Histories.HistoryType       type        = QuaviRex.Database.Histories.HistoryType.Event;

            sSubject    = recordInternalEvent[InternalEvents.Fields.COL_SUBJECT] as string;

            ActivityTypeHelper atHelper = new ActivityTypeHelper(App.Prefs.App.CRMStyle, App.Prefs.Events.UseActivityTypes);

            if (!atHelper.IsLoaded)
            {
                atHelper = new ActivityTypeHelper(AppPrefs.CRMStyleOption.Act, App.Prefs.Events.UseActivityTypes);
            }

            ActivityTypeInfo atInfo = atHelper.GetActivityTypeInfo(sSubject);

            if (atInfo != null)
            {
                sSubject = atInfo.SubjectNoType;
                if (atInfo.TypeData != null)
                {
                    type = atInfo.TypeData.GetHistoryType();
                }
            }

            if (!String.IsNullOrEmpty(sCompletionCode) && App.Prefs.Events.UseCompletionCode)
            {
                String sPrefix = "(" + sCompletionCode + ")";
                if (!sSubject.StartsWith(sPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    sSubject = sPrefix + " " + sSubject;
                }
            }

            values["subject"]          = sSubject;
            values["private"]          = (long)recordInternalEvent[InternalEvents.Fields.COL_PRIVATE];
            values["category"]         = recordInternalEvent[InternalEvents.Fields.COL_CATEGORY] as string;
            values["multiCategory"]    = recordInternalEvent[InternalEvents.Fields.COL_MULTICATEGORY] as string;
            values["contactIds"]       = recordInternalEvent[InternalEvents.Fields.COL_MULTICONTACTIDS] as string;
            // The contact names are read by the literal column name.
            values["contactNames"]     = recordInternalEvent["multiContactNames"] as string;
            values["type"]             = (long)type;
            values["result"]           = (long)Histories.HistoryResult.Unsupported;
            sLocation                  = recordInternalEvent[InternalEvents.Fields.COL_LOCATION] as string;
            values["location"]         = sLocation;
            // The times come from the instance row itself; the dtStartTime and dtEndTime arguments
            // are not used for them.
            DateTime eventStartTime    = BaseTable.ToDateTime((long)recordInternalEvent[InternalEvents.Fields.COL_START_TIME_UTC]);
            DateTime eventEndTime      = BaseTable.ToDateTime((long)recordInternalEvent[InternalEvents.Fields.COL_END_TIME_UTC]);
            if (bAllday)
            {
                DateTime dtCompletedLocal = dtCompleted.ToLocalTime();
                values.Add("timeStamp", BaseTable.ToDateTime(new DateTime(eventStartTime.Year, eventStartTime.Month, eventStartTime.Day, dtCompletedLocal.Hour, dtCompletedLocal.Minute, dtCompletedLocal.Second, 0, DateTimeKind.Local), true));
                if ((eventEndTime - eventStartTime).TotalDays >= 1)
                {
                    values.Add("duration", (long)(eventEndTime - eventStartTime).TotalDays * 24 * 60);
                }
                else
                {
                    values.Add("duration", (long)5);
                }
                
            }
            else
            {
                values["timeStamp"] = BaseTable.ToDateTime(eventStartTime, true);
                values["duration"] = (long)(eventEndTime - eventStartTime).TotalMilliseconds / (1000 * 60);
            }


            return values;
        }

        /// <summary>
        /// Builds the task's history values, stamps them with the current UTC time as both modified
        /// and create date, and inserts them into Histories.
        /// </summary>
        protected void CreateHistoryForTask(DataRow task)
        {
            if (task == null) { return; }

                Dictionary<string, object> values = null;
                DateTime                   dtNow  = DateTime.UtcNow;

                values = GetHistoryValuesForTask(task);

                // Add is used, so these keys must not already be in the dictionary from
                // GetHistoryValuesForTask.
                values.Add("modifiedHH",         BaseTable.ToDateTime(dtNow, true));
                values.Add("createDate",      values["modifiedHH"]);

                Histories.AddRecord(values);
        }

        /// <summary>
        /// Like the task version, but the stamps are taken from local DateTime.Now, and indexer
        /// assignment overwrites any existing keys.
        /// </summary>
        protected void CreateHistoryForEvent(DataRow recordEvent, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, string sCompletionCode = null)
        {
            if (recordEvent == null) { return; }

                Dictionary<string, object>  values      = null;
                DateTime                    dtCompleted = DateTime.Now;

                values = GetHistoryValuesForEvent(recordEvent, dtStartTime, dtEndTime, bAllday, sCompletionCode);

                values["modifiedHH"]    = BaseTable.ToDateTime(dtCompleted, true);
                values["createDate"] = BaseTable.ToDateTime(dtCompleted, true);

                Histories.AddRecord(values);
        }

        /// <summary>
        /// Same as CreateHistoryForEvent, but the values are built from an internal-event row.
        /// </summary>
        protected void CreateHistoryForInternalEvent(DataRow recordEvent, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, string sCompletionCode = null)
        {
            if (recordEvent == null) { return; }

                Dictionary<string, object> values = null;
                DateTime dtCompleted = DateTime.Now;

                values = GetHistoryValuesForInternalEvent(recordEvent, dtStartTime, dtEndTime, bAllday, sCompletionCode);

                values["modifiedHH"] = BaseTable.ToDateTime(dtCompleted, true);
                values["createDate"] = BaseTable.ToDateTime(dtCompleted, true);

                Histories.AddRecord(values);
        }

        //*** Must always use when dismissing alarm
        public void DismissEventAlarm(long lEventID, long lInternalEventID, long lAlarmID = 0)
        {
                // Delegates to Alarms, handing over the Events and InternalEvents tables it
                // updates. An alarm id of 0 is the default when the caller has none.
                Alarms.DismissEventAlarm(Events, InternalEvents, lAlarmID, lEventID, lInternalEventID);
        }

        public void DismissTaskAlarm(long lTaskID, long lAlarmID = 0)
        {
                // The task counterpart passes only the Tasks table.
                Alarms.DismissTaskAlarm(Tasks, lAlarmID, lTaskID);
        }

        /// <summary>
        /// The snooze length is given in milliseconds and passed on unchanged.
        /// </summary>
        public void SnoozeEventAlarm(long lEventID, long lInternalEventID, long lSnoozeTimeMS, long lAlarmID = 0)
        {
                Alarms.SnoozeEventAlarm(Events, InternalEvents, lAlarmID, lEventID, lInternalEventID, lSnoozeTimeMS);
        }
        
        public void SnoozeTaskAlarm(long lTaskID, long lSnoozeTimeMS, long lAlarmID = 0)
        {
                Alarms.SnoozeTaskAlarm(Tasks, lAlarmID, lTaskID, lSnoozeTimeMS);
        }

        /// <summary>
        /// Rebuilds at most one alarm row for an event: the earliest generated instance whose alarm
        /// time is no more than 30 minutes in the past.
        /// </summary>
        public void AddEventAlarm(long lEventID)
        {
            // Existing alarm rows with this parent id are removed first, so repeated calls do not
            // leave duplicates.
            if (Alarms.GetRecordCount("parentId=?", new string[] { lEventID.ToString() }) > 0)
            {
                Alarms.DeleteEventAlarm(lEventID);
            }

            // The 30-minute look-back keeps an alarm that fell due moments ago in the candidate
            // set.
            DateTime dtRangeStart = DateTime.Now.AddMinutes(-30);
            using (DataTable dt = Events.GetRecord(lEventID))
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataRow eventRow    = dt.Rows.Count > 0 ? dt.Rows[0] : null;

                    if (eventRow != null)
                    {
                        // Events without an alarm end up with no alarm row after the deletion
                        // above.
                        if (Events.ALARM_NOT_SET != (long)eventRow["alarmMins"])
                        {
                            // Generates internal instances for the event up to seven days ahead,
                            // so only alarms within that window can be found.
                            CreateInternalEvent(eventRow, DateTime.MinValue, DateTime.Now.AddDays(7), null, null);

                            // Rows are sorted by alarm time ascending, so the first row is the
                            // nearest qualifying alarm.
                            using (DataTable instances = InternalEvents.GetRecords("master_id=? AND alarmInstance>=?", new string[] { lEventID.ToString(), BaseTable.ToDateTime(dtRangeStart, true).ToString() }, "alarmInstance ASC"))
                            {
                                DataRow instance = instances.Rows.Count > 0 ? instances.Rows[0] : null;
                                if (instance != null)
                                {
                                    Alarms.AddInternalEventAlarm(instance);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the task's alarm row: old rows with this parent id are deleted, and
        /// Alarms.AddTaskAlarm is given the freshly read row.
        /// </summary>
        public void AddTaskAlarm(long lTaskID)
        {
            if (Alarms.GetRecordCount("parentId=?", new string[] { lTaskID.ToString() }) > 0)
            {
                Alarms.DeleteTaskAlarm(lTaskID);
            }

            using (DataTable dt = Tasks.GetRecord(lTaskID))
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataRow taskRow = dt.Rows.Count > 0 ? dt.Rows[0] : null;

                    if (taskRow != null)
                    { 
                        Alarms.AddTaskAlarm(taskRow);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the alarm rows of events or tasks just saved, moved or completed and schedules
        /// the alarm timers again; the alarm table is otherwise built only at login.
        /// </summary>
        public void UpdateAlarms(BaseTable.RecordType recordType, params long[] arrIDs)
        {
            foreach (long lID in arrIDs)
            {
                // A zero id is skipped, so callers can pass ids that may be unset.
                if (lID == 0)
                    continue;
                if (recordType == BaseTable.RecordType.Task)
                    AddTaskAlarm(lID);
                else
                    AddEventAlarm(lID);
            }
            // Notifications are rescheduled once after all ids are processed. The call is skipped
            // when App.CurrentApp or its AlarmManager is null.
            App.CurrentApp?.AlarmManager?.ScheduleNotifications(false);
        }

        //*********************************
        // Event Handlers
        //*********************************
        private void RecordDeletedHandler(object source, BaseTable.RecordDeletedArgs e)
        {
            // Adds one row to the Deleted table for each deleted record, holding its type, id and
            // the UTC time of deletion.
            Dictionary<string, object> recordValues = new Dictionary<string, object>();
            recordValues["recordType"]     = e.RecordType;
            recordValues["modifiedHH"]       = BaseTable.ToDateTime(DateTime.UtcNow, true);
            recordValues["recordId"]       = e.ID;
            Deleted.AddRecord(recordValues);
        }

        //*********************************
        // Miscellaneous
        //*********************************
        protected void UpdateBlankCreateDates()
        {
            // Fills a zero create date in every table that names id, create and modified fields.
            // The record's modified date is used, or the current time when that is also zero.
            // Tables missing any of the three field names are skipped.
            String                      sCreateField    = null;
            String                      sModifiedField  = null;
            String                      sIDField        = null;

            bool                        bInBatch = false;
            Dictionary<string,object>   values   = new Dictionary<string,object>();

            long                        lModified;
            long                        lNow        = BaseTable.ToDateTime(DateTime.UtcNow, true);
            // Counts updates across all tables, so batch boundaries do not restart per table.
            int                         i2          = 0;

            Log.d(TAG, "UpdateBlankCreateDates() START");

                foreach (BaseTable table in Tables)
                {
                    sIDField = table.GetIDField();
                    sCreateField = table.GetCreateDateField();
                    sModifiedField = table.GetModifiedField();

                    if (string.IsNullOrEmpty(sIDField) || string.IsNullOrEmpty(sCreateField) || string.IsNullOrEmpty(sModifiedField))
                    {
                        continue;
                    }

                    // Only the id and modified columns are read, in that order, which is why the
                    // loop reads row[0] as the id and row[1] as the modified date.
                    using (DataTable dt = table.GetRecords(new string[] { sIDField, sModifiedField }, sCreateField + "=?", new string[] { "0" }, null))
                    {
                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Lazy create batches
                                if (!bInBatch)
                                {
                                    // A transaction is opened only when a row actually needs
                                    // updating, so tables with no blank dates cost no transaction.
                                    bInBatch = true;
                                    BeginTransaction();
                                }

                                // Set Create field for historical reasons (the previous Create field was the date that the record was last modified)
                                lModified = (long)row[1];
                                values.Clear();
                                values.Add(sModifiedField, lModified);
                                // The modified value is written back unchanged alongside the new
                                // create date.
                                values.Add(sCreateField, (lModified != 0) ? lModified : lNow);
                                table.UpdateRecord((long)row[0], values);
                                // Because the counter is shared, batches span tables. Example: 150
                                // rows in table A commit at the end of A. In table B the count
                                // reaches 200 after 50 rows and commits, and B's remaining rows
                                // commit at the end of B.
                                ++i2;

                                // Commit batches
                                if ((i2 % 200) == 0)
                                {
                                    Log.d(TAG, "UpdateBlankCreateDates() Committing batch (Updated=" + i2.ToString() + ")");
                                    CommitTransaction();
                                    bInBatch = false;
                                }
                            }
                            // Commits the partial batch left at the end of each table, so no
                            // transaction stays open into the next table.
                            if (bInBatch)
                            {
                                CommitTransaction();
                                bInBatch = false;
                            }
                        }
                    }
                }

            Log.d(TAG, "UpdateBlankCreateDates() END");
        }

        // Occurs whenever any row is changed
        private void DBConnection_Update(object sender, UpdateEventArgs e)
        {
            // Turns each row-level update from the SQLite connection into a RecordChanged event
            // with the table name and row id.
            if (RecordChanged != null)
            {
                RecordChanged(this, new RecordChangedArgs(e.Table, e.RowId));
            }
        }

        /// <summary>
        /// Handles table-level changes that name no single row.
        /// </summary>
        private void Table_TableChanged(object sender, EventArgs e)
        {
            QuaviRex.Database.BaseTable tbl = sender as QuaviRex.Database.BaseTable;
            if ((RecordChanged != null) && (tbl != null))
            {
                // Passes 0 as the row id, since the change covers the table rather than one row.
                RecordChanged(this, new RecordChangedArgs(tbl.GetTableName(), 0));
            }
        }
    }
}
