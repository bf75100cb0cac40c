/*
 * Expands stored event rows into per-day display records in the InternalEvents table, and prepares
 * exception records for recurring events. CreateInternalEventLocked reads an event row by column
 * position. It writes one instance for a non-recurring event, or asks RecurringHelper for the
 * instances inside a date range, and hands each instance to CreateInternalEventInstance. That
 * method writes one InternalEvents record for each local calendar day the instance touches.
 * Afterwards the event's firstInstanceDate and lastInstanceDate bounds are updated with a WHERE
 * clause on their old values; if that update matches no row, the records just added are deleted
 * again. CreateEventException adds an exception date to a recurring parent, resets its bounds,
 * deletes its display records and returns the field values for the new exception event without
 * inserting it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using QuaviRex.Database;
using QuaviRex.Helpers;
using System.Data.SQLite;
using System.Data;
using QuaviRex.Extensions;
using System.Security.Cryptography;

namespace QuaviRex.Database
{
    public partial class Database
    {
        // ---------------------------------------------------------------------

        private void CreateInternalEventLocked(
            DataRow record,
            DateTime dtStartRange,
            DateTime dtEndRange,
            Dictionary<string, Record> dictionaryNameToCategory = null,
            Dictionary<Categories.SpecialCode, Record> dictionarySpecialCodeToCategory = null
        )
        {
            // Builds display records for one event row within the requested range. The
            // firstInstanceDate and lastInstanceDate columns record how far expansion has already
            // gone: Int64.MinValue together with Int64.MaxValue means there is nothing left to
            // generate, and 0 means the bounds were reset. Any exception is logged and swallowed,
            // so the caller never sees a failure and the bounds stay as they were.
            try
            {
                DateTime dtQueryStart = dtStartRange;
                DateTime dtQueryEnd = dtEndRange;

                // Integer forms of the query range, used at the end to push lastInstanceDate
                // forward when no instance list was produced.
                Int64 nQueryStart = BaseTable.ToDateTime(dtQueryStart, true);
                Int64 nQueryEnd = BaseTable.ToDateTime(dtQueryEnd, true);

                // Columns are read by fixed position (0 id, 1 identifier, 3/4 start and end
                // timestamps, 5 all-day flag, 10 rule, 11 exception dates, 25/26 instance bounds),
                // so the row must follow that column order.
                String identifier = record.GetString(1);
                String recurrenceRule = record.GetString(10);
                Int64 firstInstanceDate = record.GetInt64(25);
                Int64 lastInstanceDate = record.GetInt64(26);

                Boolean allday = record.GetInt64(5) == 1;
                Int64 startTimestamp = record.GetInt64(3);
                Int64 endTimestamp = record.GetInt64(4);

                DateTime dtStart = BaseTable.ToDateTime(startTimestamp);
                DateTime dtEnd = BaseTable.ToDateTime(endTimestamp);

                RecurringHelper rr = null;

                Int64 eventId = record.GetInt64(0);
                String exceptionDates = record.GetString(11);

                String dejacloudID = record.GetString(12);

                Dictionary<string, Object> additionalValues = new Dictionary<string, Object>();

                List<RecurringHelper.RecurringInstance> recurringInstances = null;
                RecurringHelper.RecurringInstance instance = null;
                int nInstances = 0;
                int i = 0;

                // The stored bounds are kept unchanged here because the final update matches on
                // them and compares against them to decide whether anything changed.
                Int64 firstInstanceDateOriginal = firstInstanceDate;
                Int64 lastInstanceDateOriginal = lastInstanceDate;
                // Collects the id of every InternalEvents record written in this call, so that
                // they can all be removed if the final update finds the bounds already changed.
                List<Int64> listIds = new List<long>();

                Boolean bChanges = false;
                Boolean bUsePhoneLocalTime = App.UsePhoneLocalTime;
                Events.LocalTimeOption localTimeOption = (Events.LocalTimeOption)record.GetInt64(53);
                String timezoneStandardID = record.GetString(13);

                // When the home-time-zone mode is on, the event's own LocalTimeOption replaces the
                // global setting: only AutomaticOn and ManualOn turn phone local time on.
                if (App.UsePhoneLocalTimeHomeTZ)
                {
                    bUsePhoneLocalTime = localTimeOption == Events.LocalTimeOption.AutomaticOn ||
                        localTimeOption == Events.LocalTimeOption.ManualOn;
                }

                // Both category dictionaries are reloaded if either one is missing, because
                // CreateInternalEventInstance looks up both without a null check.
                if (dictionaryNameToCategory == null || dictionarySpecialCodeToCategory == null)
                {
                    List<Record> lsCategories;
                    Dictionary<Int64, Record> dictionaryIdToCategory;
                    Boolean bCategoriesSuccess;
                    GetCategories(out lsCategories, out dictionaryNameToCategory,
                            out dictionarySpecialCodeToCategory, out dictionaryIdToCategory, out bCategoriesSuccess);
                }
                // A null or empty rule means a single, non-recurring instance.
                if ((recurrenceRule == null || recurrenceRule.Length == 0))
                {
                    // Expands the event only while neither bound holds its sentinel; once both are
                    // MinValue and MaxValue (as set below), later calls write nothing more for it.
                    if (firstInstanceDate != Int64.MinValue && lastInstanceDate != Int64.MaxValue)
                    {
                        // Only timed events whose stored timezone ID differs, ignoring case, from
                        // the current one are re-based; all-day events and matching zones keep
                        // their stored times.
                        if (bUsePhoneLocalTime && !allday && !String.Equals(timezoneStandardID,
                            TimeZoneHelper.CurrentTimezoneStandardID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            dtStart = ChangeTimezoneAndKeepTime(dtStart, timezoneStandardID).ToUniversalTime();
                            dtEnd = ChangeTimezoneAndKeepTime(dtEnd, timezoneStandardID).ToUniversalTime();
                        }

                        Log.d(TAG, "CreateInternalEventLocked(" + identifier + ", " +
                            DateTimeFormatter.DateTimeCL(allday ? dtStart : dtStart.ToLocalTime()) + ", " + recurrenceRule + ", " + lastInstanceDate.ToString() + ", " + eventId.ToString() + ")");

                        if (allday == true)
                        {
                            DataRow recordStart = record;
                            // All-day spans run from local midnight of the start day to local
                            // midnight after the end day. For example, start on day 5 and end on
                            // day 6 gives day 5 00:00 to day 7 00:00, which
                            // CreateInternalEventInstance turns into two day records.
                            DateTime dtStartLocalStart = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 0, 0, 0, 0, DateTimeKind.Local);
                            DateTime dtStartLocalEnd = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 0, 0, 0, 0, DateTimeKind.Local);
                            dtStartLocalEnd = dtStartLocalEnd.AddDays(1);

                            CreateInternalEventInstance(recordStart, dtStartLocalStart, dtStartLocalEnd, dictionaryNameToCategory, dictionarySpecialCodeToCategory, listIds);
                        }
                        else
                        {
                            CreateInternalEventInstance(record, dtStart.ToLocalTime(), dtEnd.ToLocalTime(), dictionaryNameToCategory, dictionarySpecialCodeToCategory, listIds);
                        }
                        Log.d(TAG, "CreateInternalEventLocked() Instance created");

                        // Marks the event as fully expanded, both in the values for the update and
                        // in the local variables that the change test below compares.
                        additionalValues["firstInstanceDate"] = Int64.MinValue;
                        additionalValues["lastInstanceDate"] = Int64.MaxValue;
                        bChanges = true;

                        firstInstanceDate = Int64.MinValue;
                        lastInstanceDate = Int64.MaxValue;
                    }
                }
                else
                {
                    // Recurring branch: RecurringHelper receives the rule, the event start, the
                    // exception dates and the string from column 12.
                    rr = new RecurringHelper(recurrenceRule, dtStart, exceptionDates, dejacloudID);
                    rr.m_bAllday = allday;
                    DateTime dtMaxDate = DateTime.MaxValue;

                    // With an end date on the rule, dtMaxDate becomes local midnight after that
                    // day, in UTC, so that instances on the final day still fall inside the range.
                    if (rr.m_dtRecurrenceEndDate != DateTime.MaxValue)
                    {
                        dtMaxDate = rr.m_dtRecurrenceEndDate;
                        dtMaxDate = new DateTime(dtMaxDate.Year, dtMaxDate.Month, dtMaxDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                        dtMaxDate = dtMaxDate.AddDays(1);
                        dtMaxDate = dtMaxDate.ToUniversalTime();
                    }

                    // As with single events, nothing is generated once both bounds are sentinels;
                    // recurringInstances stays null and the block for a null list further down
                    // makes no change.
                    if (firstInstanceDate != Int64.MinValue || lastInstanceDate != Int64.MaxValue)
                    {
                        // The range is narrowed to start no earlier than the event itself and
                        // widened to reach at least the event's end.
                        if (dtStart > dtStartRange) { dtStartRange = dtStart; }
                        if (dtEnd > dtEndRange) { dtEndRange = dtEnd; }
                        // When only the last generated instance is known, the range restarts there
                        // so that earlier instances are not produced again.
                        if (firstInstanceDate == Int64.MinValue && lastInstanceDate != Int64.MaxValue) { dtStartRange = BaseTable.ToDateTime(lastInstanceDate); }
                        // The range end is clipped to the day after the rule's end date whenever
                        // the rule ends before the range does.
                        if (rr.m_dtRecurrenceEndDate != DateTime.MaxValue && rr.m_dtRecurrenceEndDate < dtEndRange)
                        {
                            dtEndRange = dtMaxDate;
                        }
                        // Together with the first adjustment above, an event whose bounds were
                        // reset to 0 always starts its range at the event's own start, so the
                        // whole series is generated from the beginning.
                        if (firstInstanceDate == 0 && dtStart < dtStartRange) { dtStartRange = dtStart; }
                        // Timed events query in local time and all-day events do not, matching the
                        // "Local" or "UTC" argument given to getInstances.
                        if (!allday)
                        {
                            dtStartRange = dtStartRange.ToLocalTime();
                            dtEndRange = dtEndRange.ToLocalTime();
                        }
                        // An empty or inverted range is skipped, except for reset events, which
                        // always query. The duration passed is the event length in milliseconds.
                        if (dtEndRange > dtStartRange || firstInstanceDate == 0)
                        {
                            recurringInstances = rr.getInstances(dtStartRange, dtEndRange, 0, (Int64)(dtEnd - dtStart).TotalMilliseconds, allday ? "UTC" : "Local");
                        }
                    }
                    else
                    {
                        recurringInstances = null;
                    }

                    TimeSpan utcOffset = TimeZoneInfo.Local.GetUtcOffset(dtStart.ToLocalTime());
                    TimeSpan duration = TimeSpan.MinValue;

                    DateTime dateStart = DateTime.MinValue;
                    DateTime dateEnd = DateTime.MinValue;

                    // Snapshot of the stored last bound, taken before the loop moves
                    // lastInstanceDate. Instances starting at or before it were written by an
                    // earlier call and are skipped, unless it is 0.
                    long lastKnownInstanceDate = lastInstanceDate;
                    Boolean bTimestampLogged = false;

                    if (recurringInstances != null)
                    {
                        nInstances = recurringInstances.Count;

                        for (i = 0; i < nInstances; i++)
                        {
                            instance = recurringInstances[i];

                            if (instance != null)
                            {
                                // All-day instances are placed from local midnight of their start
                                // day to local midnight after their end day. Timed instances are
                                // only converted to local time.
                                if (allday == true)
                                {
                                    dateStart = new DateTime(instance.m_dtStartDate.Year, instance.m_dtStartDate.Month, instance.m_dtStartDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                                }
                                else
                                {
                                    dateStart = instance.m_dtStartDate.ToLocalTime();
                                }
                                if (allday == true)
                                {
                                    dateEnd = new DateTime(instance.m_dtEndDate.Year, instance.m_dtEndDate.Month, instance.m_dtEndDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                                    dateEnd = dateEnd.AddDays(1);
                                }
                                else
                                {
                                    dateEnd = instance.m_dtEndDate.ToLocalTime();
                                }

                                if (lastKnownInstanceDate == 0 || lastKnownInstanceDate < BaseTable.ToDateTime(instance.m_dtStartDate, true))
                                {
                                    // Logs only once per call, for the first instance actually
                                    // written.
                                    if (!bTimestampLogged)
                                    {
                                        Log.d(TAG, "CreateInternalEventLocked(" + identifier + ", " +
                                            DateTimeFormatter.DateTimeCL(dateStart) + ", " + recurrenceRule + ", " + lastInstanceDate.ToString() + ", " + eventId.ToString() + ")");
                                        bTimestampLogged = true;
                                    }

                                    CreateInternalEventInstance(record, dateStart, dateEnd, dictionaryNameToCategory, dictionarySpecialCodeToCategory, listIds);
                                    bChanges = true;

                                    if (i == 0)
                                    {
                                        if (instance.m_dtStartDate < dtStart)
                                        {
                                            firstInstanceDate = Int64.MinValue;
                                        }
                                        else
                                        {
                                            firstInstanceDate = BaseTable.ToDateTime(instance.m_dtStartDate, true);
                                        }
                                    }
                                    // When the final instance in the list is written, it decides
                                    // the new last bound. If it reaches the rule's end date or is
                                    // flagged LastInstance, the series is complete and the bound
                                    // becomes MaxValue. Otherwise the bound becomes its start, and
                                    // a later call resumes after it.
                                    if (i == nInstances - 1)
                                    {
                                        if ((rr.m_dtRecurrenceEndDate != DateTime.MaxValue && instance.m_dtEndDate >= rr.m_dtRecurrenceEndDate) || instance.LastInstance)
                                        {
                                            lastInstanceDate = Int64.MaxValue;
                                        }
                                        else
                                        {
                                            lastInstanceDate = BaseTable.ToDateTime(instance.m_dtStartDate, true);
                                        }
                                    }
                                }
                            }
                        }

                        // An empty result moves the last bound to the query end, so the next call
                        // starts its range there through the MinValue case above.
                        if (recurringInstances.Count == 0)
                        {
                            lastInstanceDate = nQueryEnd;
                        }

                        // After any result list, the first bound is always MinValue, which puts
                        // later calls on the resume-from-last path.
                        firstInstanceDate = Int64.MinValue;

                        if (bChanges || firstInstanceDate != firstInstanceDateOriginal || lastInstanceDate != lastInstanceDateOriginal)
                        {
                            additionalValues["firstInstanceDate"] = firstInstanceDate;
                            additionalValues["lastInstanceDate"] = lastInstanceDate;
                        }
                    }

                    // With no list at all, the stored bounds are widened to cover the query range
                    // when the last bound is 0 or lies before the query end. For example, last = 0
                    // becomes nQueryEnd, and the first bound drops to nQueryStart only if that is
                    // smaller.
                    if (recurringInstances == null)
                    {
                        if (lastInstanceDate == 0 || lastInstanceDate < nQueryEnd)
                        {
                            {
                                if (nQueryStart < firstInstanceDate) { firstInstanceDate = nQueryStart; }
                                if (nQueryEnd > lastInstanceDate) { lastInstanceDate = nQueryEnd; }
                            }

                            additionalValues["firstInstanceDate"] = firstInstanceDate;
                            additionalValues["lastInstanceDate"] = lastInstanceDate;
                        }
                    }
                }

                // The WHERE clause on the original bounds makes the update conditional. If another
                // pass has already moved the bounds, no row matches, and the records created here
                // are deleted as duplicates.
                if (bChanges || firstInstanceDate != firstInstanceDateOriginal || lastInstanceDate != lastInstanceDateOriginal)
                {
                    String queryWhereClause = "autoid=? AND firstInstanceDate=? AND lastInstanceDate=?";
                    String[] queryArgs = {
                    eventId.ToString(),
                    firstInstanceDateOriginal.ToString(),
                    lastInstanceDateOriginal.ToString()
                };
                    int i_countUpdated = Events.UpdateRecords(queryWhereClause, queryArgs, additionalValues);
                    if (i_countUpdated <= 0)
                    {
                        Log.d(TAG, "CreateInternalEventLocked(" + eventId.ToString() + ") failed, display records already created, deleting duplicates");

                        foreach (Int64 id in listIds)
                        {
                            App.DB.InternalEvents.DeleteRecord(id);
                        }
                    }
                }
            }
            catch (Exception e) { Log.e(TAG, "CreateInternalEventLocked()", e); }
        }

        /// <summary>
        /// Writes one InternalEvents record for each local calendar day from the start day through
        /// the end day. Every record carries the same startUTC and endUTC, and only the display day
        /// and display time differ. An end at exactly midnight does not add a record for that day.
        /// Ids are appended to listIds when it is given. The loop stops after 1001 records.
        /// </summary>
        private void CreateInternalEventInstance(
            System.Data.DataRow record,
            DateTime dtStartTimeLocal,
            DateTime dtEndTimeLocal,
            Dictionary<string, Record> dictionaryNameToCategory,
            Dictionary<Categories.SpecialCode, Record> dictionarySpecialCodeToCategory,
            List<Int64> listIds
        )
        {

            if (record == null)
            {
                Log.d(TAG, "CreateInternalEventInstance() failed, invalid record");
                return;
            }
            else if (dtEndTimeLocal < dtStartTimeLocal)
            {
                // An end before the start is rejected. Equal start and end are allowed and give a
                // single record.
                Log.d(TAG, "CreateInternalEventInstance() failed, " + dtEndTimeLocal.ToString("yyyy-MM-dd HH:mm:ss") + " < " + dtStartTimeLocal.ToString("yyyy-MM-dd HH:mm:ss") + " (" +
                    record[1]?.ToString() + ")");
                return;
            }

            Dictionary<String, Object> valuesInternalEvent = null;

            DateTime dtStartTimeLocal_first = DateTime.MinValue;
            DateTime dtEndTimeLocal_first = DateTime.MinValue;
            Boolean firstInstance = true;

            int nInstances = 0;

            Record category = null;

            // Columns are again read by position, with defaults for the numeric fields and several
            // text fields; the rest of the text fields may be null.
            string subject = record.GetString(1, "");
            long eventId = record.GetInt64(0, 0);
            long isAllDay = record.GetInt64(5, 0);
            long Private = record.GetInt64(23, 0);
            long completed = record.GetInt64(35, 0);
            long busyStatus = record.GetInt64(36, 0);
            long lastSnooze = record.GetInt64(31, 0);
            long lastSnoozeTime = record.GetInt64(37, 0);
            long activityTypeID = record.GetInt64(55, 0);
            long alarmminutes = record.GetInt64(6, 0);
            long alarmInstanceMinimum = record.GetInt64(52, 0);
            string categoryName = record.GetString(2);
            string multiCategory = record.GetString(20);
            string location = record.GetString(17);
            string guestAttendeesNames = record.GetString(42);
            string guestAttendeesIds = record.GetString(43);
            string guestAttendeesEmails = record.GetString(44);
            string recurrenceRule = record.GetString(10);
            string multiContactNames = record.GetString(22);
            string multiContactIds = record.GetString(21);
            string alarmTone = record.GetString(40);
            string activityType = record.GetString(54);
            Int64 color = record.GetInt64(57, 0);
            DateTime createdDate = BaseTable.ToDateTime(record.GetInt64(8)).ToLocalTime();
            DateTime now = DateTime.Now;
            long displayTime = 0;
            bool isRecurring = !string.IsNullOrWhiteSpace(recurrenceRule);
            bool hasNote = !string.IsNullOrWhiteSpace(record.GetString(16));
            long userID = record.GetInt64(58, 0);
            string multiUserID = record.GetString(60);

            // The event's own color is converted with ReverseColorInt before it is tested and
            // stored below.
            color = Categories.ReverseColorInt(color);

            // Guest names are dropped when they already appear, delimited by semicolons, in the
            // contact names. For example, contacts ";X;Y;" and guests "Y" match, so only ids and
            // emails remain.
            if (!string.IsNullOrWhiteSpace(guestAttendeesNames) && !string.IsNullOrWhiteSpace(multiContactNames) &&
                multiContactNames.IndexOf(";" + guestAttendeesNames + ";", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                guestAttendeesNames = null;
            }

            dtStartTimeLocal_first = dtStartTimeLocal;
            dtEndTimeLocal_first = dtEndTimeLocal;

            // If any guest field is present, the stored location is replaced by the guest names,
            // ids and emails joined with ", ", in that order.
            if (!String.IsNullOrEmpty(guestAttendeesNames) || !String.IsNullOrEmpty(guestAttendeesIds) || !String.IsNullOrEmpty(guestAttendeesEmails))
            {
                String temp = location;
                location = "";
                if (!String.IsNullOrEmpty(guestAttendeesNames)) { if (location.Length > 0) { location += ", "; } location += guestAttendeesNames; }
                if (!String.IsNullOrEmpty(guestAttendeesIds)) { if (location.Length > 0) { location += ", "; } location += guestAttendeesIds; }
                if (!String.IsNullOrEmpty(guestAttendeesEmails)) { if (location.Length > 0) { location += ", "; } location += guestAttendeesEmails; }
                if (string.IsNullOrEmpty(location) && !string.IsNullOrWhiteSpace(temp)) { location = temp; }
            }

            if (location == null)
            {
                location = "";
            }

            // Every line break style is normalised to "\n" and then flattened to ", ", so "A\r\nB"
            // is stored as "A, B".
            location = location.Replace("\r\n", "\n");
            location = location.Replace("\r", "\n");
            location = location.Replace("\n", ", ");

            // Local midnight of the first day; the loop advances it one day per record.
            DateTime dateStart = new DateTime(dtStartTimeLocal_first.Year, dtStartTimeLocal_first.Month, dtStartTimeLocal_first.Day, 0, 0, 0, 0, DateTimeKind.Local);

            // For timed events the first day's display time is the offset from midnight: a 09:30
            // start gives 34,200,000 ms. All-day events use a fixed 12 hours (43,200,000 ms), and
            // every later day uses 0.
            if (isAllDay == 0)
            {
                displayTime = (long)(dtStartTimeLocal_first - dateStart).TotalMilliseconds;
            }
            else
            {
                displayTime = (long)TimeSpan.FromHours(12).TotalMilliseconds;
            }

            // Each pass writes the record for dateStart. The loop exits when that day is the end
            // day, or when the next day is the end day and the end falls at 00:00.
            do
            {
                nInstances++;

                valuesInternalEvent = new Dictionary<String, Object>();
                valuesInternalEvent["master_id"] = eventId;
                valuesInternalEvent["startUTC"] = BaseTable.ToDateTime(dtStartTimeLocal_first.ToUniversalTime(), true);
                valuesInternalEvent["endUTC"] = BaseTable.ToDateTime(dtEndTimeLocal_first.ToUniversalTime(), true);
                valuesInternalEvent["recurring_parentId"] = isRecurring ? eventId : (long)0;
                valuesInternalEvent["isAllDay"] = isAllDay;
                valuesInternalEvent["displayDay"] = BaseTable.ToDateTime(dateStart.ToUniversalTime(), true);
                valuesInternalEvent["displayTime"] = displayTime;

                valuesInternalEvent["internal_recordType"] = 2L;

                valuesInternalEvent["subject"] = subject;
                valuesInternalEvent["clxcategory"] = categoryName;
                valuesInternalEvent["multiCategory"] = multiCategory;
                valuesInternalEvent["location"] = location;
                valuesInternalEvent["rrule"] = recurrenceRule;

                valuesInternalEvent["private"] = Private;
                valuesInternalEvent["multiContactNames"] = multiContactNames;
                valuesInternalEvent["multiContactIds"] = multiContactIds;
                valuesInternalEvent["completed"] = completed;
                valuesInternalEvent["busyStatus"] = busyStatus;

                valuesInternalEvent["lastSnooze"] = lastSnooze;

                valuesInternalEvent["lastSnoozeTime"] = lastSnoozeTime;
                valuesInternalEvent["alarmTone"] = alarmTone;
                valuesInternalEvent["activityType"] = activityType;
                valuesInternalEvent["activityTypeID"] = activityTypeID;
                valuesInternalEvent["hasNote"] = hasNote ? 1L : 0L;
                valuesInternalEvent["createDate"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                valuesInternalEvent["userID"] = userID;
                valuesInternalEvent["multiUserID"] = multiUserID;

                // Category lookup uses the upper-cased name, so dictionary keys must be upper
                // case. An unknown or empty name falls back to the Unfiled special category, if
                // present.
                if (categoryName != null && categoryName.Length > 0 && dictionaryNameToCategory.ContainsKey(categoryName.ToUpper()))
                {
                    category = dictionaryNameToCategory[categoryName.ToUpper()];
                }
                else if (dictionarySpecialCodeToCategory.ContainsKey(Categories.SpecialCode.Unfiled))
                {
                    category = dictionarySpecialCodeToCategory[Categories.SpecialCode.Unfiled];
                }
                else
                {
                    category = null;
                }

                if (!String.IsNullOrWhiteSpace(categoryName) && category == null)
                {
                    Log.d(TAG, "CreateInternalEventInstance() Unable to find category: " + categoryName + " (Count: " + dictionaryNameToCategory.Count.ToString() + ")");
                }

                // Color precedence: the category color first. The event's own color, unless it is
                // 0 or -1, replaces it only when there is no category or the category's
                // specialCode is 100. The default no-category color applies when neither is set.
                bool bCategoryColorAdded = false;
                if (category != null)
                {
                    valuesInternalEvent["colorInt"] = Categories.ToColorInt(
                        category.GetString(2),
                        (int)category.GetLong(6));
                    bCategoryColorAdded = true;
                }

                if (color != 0 && color != -1)
                {
                    if (category == null || category.GetLong("specialCode") == 100L)
                    {
                        valuesInternalEvent["colorInt"] = color;
                        bCategoryColorAdded = true;
                    }
                }

                if (!bCategoryColorAdded)
                {
                    valuesInternalEvent["colorInt"] = Categories.Colors[Categories.DEFAULT_COLORINDEX_NOCATEGORY];
                }

                long alarmInstance;

                // An alarm time is computed only while firstInstance is set and alarmminutes is
                // not -1. For recurring events it is stored only if the alarm is still ahead or
                // the event was created within the last five minutes; otherwise this record gets
                // no alarmInstance key at all. Alarm times earlier than alarmInstanceMinimum are
                // stored as 0.
                if (firstInstance && alarmminutes != -1)
                {
                    alarmInstance = BaseTable.ToDateTime(dtStartTimeLocal_first.AddMinutes(-1 * alarmminutes), true);
                    DateTime alarmInstanceDate = BaseTable.ToDateTime(alarmInstance).ToLocalTime();

                    if (!isRecurring || alarmInstanceDate > now || createdDate > now.AddMinutes(-5))
                    {
                        valuesInternalEvent["alarmInstance"] =
                            (alarmInstance >= alarmInstanceMinimum) ?
                                BaseTable.ToDateTime(dtStartTimeLocal_first.AddMinutes(-1 * alarmminutes), true) : 0L;
                        // Clearing the flag keeps the alarm on the first record only; later day
                        // records of the same instance receive 0.
                        firstInstance = false;
                    }
                }
                else
                {
                    valuesInternalEvent["alarmInstance"] = 0L;
                }

                valuesInternalEvent["internal_modifiedHH"] = BaseTable.ToDateTime(now, true);
                // createDate is overwritten with the same timestamp as internal_modifiedHH, which
                // replaces the UTC value set above.
                valuesInternalEvent["createDate"] = valuesInternalEvent["internal_modifiedHH"];

                Int64 id = InternalEvents.AddRecord(valuesInternalEvent);
                valuesInternalEvent.Clear();

                if (listIds != null)
                {
                    listIds.Add(id);
                }

                // Combines the current display day with the first day's time of day, and is used
                // only for the log line.
                DateTime date1 = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, dtStartTimeLocal_first.Hour, dtStartTimeLocal_first.Minute, dtStartTimeLocal_first.Second, 0, DateTimeKind.Local);
                Log.d(TAG, "CreateInternalEventInstance() " + subject + ", " + DateTimeFormatter.DateTimeCL(date1) + " [InternalEventID=" + id.ToString() + "]");

                // The loop has reached the end day, so the span is complete.
                if (dateStart.Year == dtEndTimeLocal.Year && dateStart.Month == dtEndTimeLocal.Month && dateStart.Day == dtEndTimeLocal.Day)
                {
                    return;
                }
                else
                {
                    dateStart = dateStart.AddDays(1);
                    displayTime = 0;
                    // An end at exactly midnight is exclusive: a span ending at day 7 00:00 stops
                    // after the day 6 record.
                    if (dateStart.Year == dtEndTimeLocal.Year && dateStart.Month == dtEndTimeLocal.Month && dateStart.Day == dtEndTimeLocal.Day &&
                        dtEndTimeLocal.Hour == 0 && dtEndTimeLocal.Minute == 0)
                    {
                        return;
                    }
                }
            }
            while (nInstances <= 1000);

            if (nInstances > 1000)
            {
                Log.d(TAG, "CreateInternalEventInstance() creating too many instances, aborting remainder (" + subject + ")");
            }
        }

        /// <summary>
        /// Convenience overload that discards the prepared exception values.
        /// </summary>
        public void CreateEventException(System.Int64 lEventID, DateTime dtExceptionDate)
        {
            Dictionary<string, object> valuesException = null;
            CreateEventException(lEventID, dtExceptionDate, out valuesException);
        }

        /// <summary>
        /// Prepares an exception for one occurrence of a recurring event. The parent's columns are
        /// copied, and new start and end times are placed on the exception date. For a recurring
        /// parent, the date is added to its exception list, its bounds are reset to 0 and its
        /// display records are deleted, so the next expansion rebuilds them. The values are
        /// returned through valuesException and not inserted here.
        /// </summary>
        public void CreateEventException(System.Int64 lEventID, DateTime dtExceptionDate, out Dictionary<string, object> valuesException)
        {
            String recurrenceRule = null;
            String exceptionDates = null;
            DateTime dtStartTimeLocal = DateTime.MinValue, dtEndTimeLocal = DateTime.MinValue;
            DateTime dtStartTimeLocal_new = DateTime.MinValue, dtEndTimeLocal_new = DateTime.MinValue;
            Dictionary<string, object> additionalValues = new Dictionary<string, object>();
            DateTime now = DateTime.UtcNow;

            using (DataTable dt = Events.GetRecord(lEventID))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow record = dt.Rows.Count > 0 ? dt.Rows[0] : null;
                    if (record != null)
                    {
                        recurrenceRule = record[Events.Fields.COL_RRULE] as String;
                        exceptionDates = record[Events.Fields.COL_EXCEPTION_DATES] as String;
                        dtStartTimeLocal = BaseTable.ToDateTime((Int64)record[Events.Fields.COL_START_TIME_UTC]);
                        dtEndTimeLocal = BaseTable.ToDateTime((Int64)record[Events.Fields.COL_END_TIME_UTC]);

                        // Columns at the listed positions are skipped, and all others are copied
                        // by position, so Events.Fields.ALL_FIELDS must be in the same order as
                        // the row's columns.
                        for (int i = 0; i < Events.Fields.ALL_FIELDS.Length; i++)
                        {
                            if (i == 0 || i == 3 || i == 4 || i == 6 || i == 7 ||
                                i == 8 || i == 10 || i == 11 || i == 12 || i == 15 ||
                                i == 19 || i == 24 || i == 25 || i == 26 || i == 27 ||
                                i == 28 || i == 29 || i == 30 || i == 31 || i == 32 ||
                                i == 35
                                )
                            {
                                continue;
                            }

                            additionalValues[Events.Fields.ALL_FIELDS[i]] = record[i];
                        }
                    }
                }
            }

            // An event without a rule is left unchanged; only the exception values are prepared.
            if (!string.IsNullOrWhiteSpace(recurrenceRule))
            {
                RecurringHelper rr = new RecurringHelper(recurrenceRule, dtStartTimeLocal, exceptionDates, null);
                rr.addException(dtExceptionDate);
                Dictionary<String, Object> valuesUpdate = new Dictionary<string, object>();
                valuesUpdate.Add("exceptionDates", rr.getExceptions());
                // Bounds of 0 make CreateInternalEventLocked regenerate the whole series from the
                // event start on its next call.
                valuesUpdate.Add("firstInstanceDate", 0);
                valuesUpdate.Add("lastInstanceDate", 0);
                valuesUpdate.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
                Events.UpdateRecord(lEventID, valuesUpdate);
                // Removes every display record of this event, so the regenerated instances do not
                // sit beside stale ones.
                InternalEvents.DeleteRecords("master_id=?", new string[] { lEventID.ToString() });
            }

            dtStartTimeLocal_new = dtStartTimeLocal.ToLocalTime();
            // Keeps the parent's local time of day and duration but moves them to the exception
            // date. For example, a 14:00 start lasting 90 minutes becomes 14:00 to 15:30 on that
            // date.
            dtStartTimeLocal_new = new DateTime(dtExceptionDate.Year, dtExceptionDate.Month, dtExceptionDate.Day, dtStartTimeLocal_new.Hour, dtStartTimeLocal_new.Minute, dtStartTimeLocal_new.Second, 0, DateTimeKind.Local);
            dtEndTimeLocal_new = dtStartTimeLocal_new + (dtEndTimeLocal - dtStartTimeLocal);

            additionalValues["startTimestampUTC"] = BaseTable.ToDateTime(dtStartTimeLocal_new, true);
            additionalValues["endTimestampUTC"] = BaseTable.ToDateTime(dtEndTimeLocal_new, true);

            // Links the exception to its parent, and records the occurrence it replaces as the new
            // start.
            additionalValues["parentId"] = lEventID;
            additionalValues["originalInstanceDate"] = BaseTable.ToDateTime(dtStartTimeLocal_new, true);
            additionalValues["modifiedHH"] = BaseTable.ToDateTime(now, true);
            additionalValues["createDate"] = BaseTable.ToDateTime(now, true);

            // Hands the assembled values to the caller, which must insert the exception record
            // itself.
            valuesException = additionalValues;
        }
    }
}
