/*
 * Maintains derived data in the partial Database class: yearly birthday and anniversary rows in
 * InternalEvents, with their alarms, built per contact and removed per contact or in bulk. It also
 * fills single category columns from multi-category lists and condenses the Attachments table in
 * two steps. BuildCondenseAttachmentsInfo reads the table and the attachment folder and returns an
 * AttachmentCondenseInfo, and CondenseAttachments later acts on that snapshot rather than
 * recomputing it. Generated rows are kept apart from user events by internal_recordType and tied
 * to a contact by master_id, which is what the delete methods filter on. It also checks the size
 * of the write-ahead log file and chooses whether WAL mode is enabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Media;

namespace QuaviRex.Database
{
    //-------------------------------------------------------------------------------------------
    public partial class Database
    {
        //-------------------------------------------------------------------------------------------
        private int AddBirthdayAnniversaryInternalEvent(long lContactID, string sName, DateTime dtDate, BaseTable.RecordType recordType, bool bPrivate, string sCategories, Color color, long lReminderMillisecondsBefore, DateTime dtOriginalDate)
        {
            // Adds one all-day InternalEvents row per year for a contact's birthday or anniversary
            // and returns how many it added. A result of 0 means nothing was added, either because
            // an input was rejected here or because matching rows already cover this year.
            // Rejected inputs are an unset date, a date whose stored long form is zero, any record
            // type other than Birthday or Anniversary, a blank name and contact ID 0.
            if (dtDate == DateTime.MinValue)
                return 0;

            if (BaseTable.ToDateTime(dtDate, true) == 0)
                return 0;

            if (recordType != BaseTable.RecordType.Birthday && recordType != BaseTable.RecordType.Anniversary)
                return 0;

            if (string.IsNullOrWhiteSpace(sName))
                return 0;

            if (lContactID == 0)
                return 0;

            DateTime dtNow = DateTime.Now;
            DateTime dtLastEventDate = DateTime.MinValue;
            // Noon on 31 December of the current local year; existing rows that start on or before
            // it count as already covering the contact.
            DateTime dt31Dec = new DateTime(dtNow.Year, 12, 31, 12, 0, 0, 0, DateTimeKind.Local);

            // IsBirthdayAnniversary reports the earliest matching start in InternalEvents or
            // Events. Generation goes on only when nothing matches or the earliest match starts
            // after the end of this year, and in that second case the loop below stops before that
            // year.
            if (IsBirthdayAnniversary(lContactID, sName, dtDate, recordType, out dtLastEventDate))
            {
                if (dtLastEventDate == DateTime.MinValue)
                    return 0;

                if (dtLastEventDate <= dt31Dec)
                {
                    return 0;
                }
            }

            int iRecordCount = 0;
            string sSubject = null;
            Dictionary<string, object> map = new Dictionary<string, object>();
            // Every row carries the same yearly recurrence rule, and separate rows are still
            // written for each year.
            string sRRule = "RRULE:FREQ=YEARLY;INTERVAL=1";
            int iOriginalYear = dtDate.Year;
            // Years run from the year of the date itself up to but not including iMaxYear, so at
            // most five rows are added: for a date in 1990 the loop covers 1990 to 1994.
            int iMaxYear = iOriginalYear + 5;
            // 12 h × 60 × 60 × 1000 = 43,200,000 ms, written as every row's displayTime.
            long lReminderHourMinutes = 12 * 60 * 60 * 1000;    // 12:00 clocktime
            int iYear = iMaxYear;

            // Keeps the end year within DateTime's range: a date in 9997 would give 10002, which
            // is clamped to 9998, so the DateTime constructors in the loop never see a year past
            // 9999.
            if (iYear > DateTime.MaxValue.Year)
            {
                iYear = DateTime.MaxValue.Year - 1;
                iMaxYear = iYear;
            }

            // Example: rows already exist starting in 1992 and the date is 1990-03-15. iMaxYear
            // drops from 1995 to 1992, so only 1990 and 1991 are added.
            if (dtLastEventDate != DateTime.MinValue && iMaxYear > dtLastEventDate.Year)
                iMaxYear = dtLastEventDate.Year;

            // The subject is built from the same resource strings used in IsBirthdayAnniversary,
            // whose subject LIKE check depends on the text matching exactly.
            if (recordType == BaseTable.RecordType.Birthday)
                sSubject = App.GetString("PersonsBirthday", sName);
            else
                sSubject = App.GetString("PersonsAnniversary", sName);

            // Fields shared by every year's row. The loop overwrites only the per-year keys in
            // this same dictionary before each AddRecord call.
            map["isAllDay"] = 1L;
            map["master_id"] = lContactID;
            map["internal_modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
            map["createDate"] = BaseTable.ToDateTime(dtNow, true);
            map["internal_recordType"] = (long)recordType;
            map["recurring_parentId"] = 0L;
            map["subject"] = sSubject;
            map["clxcategory"] = BaseTable.FirstInList(sCategories);
            map["multiCategory"] = BaseTable.NormalizeList(sCategories);
            map["location"] = "";
            map["rrule"] = sRRule;
            map["private"] = bPrivate ? 1L : 0L;
            map["multiContactNames"] = BaseTable.NormalizeList(sName);
            map["multiContactIds"] = BaseTable.NormalizeList(lContactID.ToString());
            map["completed"] = 0L;
            map["busyStatus"] = 0L;
            map["lastSnooze"] = 0L;
            map["lastSnoozeTime"] = 0L;
            map["alarmTone"] = "";
            map["colorInt"] = Categories.ToColorInt(color);
            map["userID"] = 0L;
            map["multiUserID"] = "";

            // One list is shared across all years and handed to IsCompletedHistory on each pass.
            List<long> lstCompletedHistory = new List<long>();

            for (int i = iOriginalYear; i < iMaxYear; i++)
            {
                int iDayOfMonth = dtDate.Day;

                // A 29 February date falls back to the 28th in non-leap years: 2000-02-29 yields
                // 2001-02-28, then 2004-02-29 again.
                if (dtDate.Month == 2 && iDayOfMonth == 29 && !DateTime.IsLeapYear(i))
                    iDayOfMonth = 28;

                // dtLocalStart, noon UTC on the day, is used only for the completed-history check;
                // all stored times below come from local midnight.
                DateTime dtLocalStart = new DateTime(i, dtDate.Month, iDayOfMonth, 12, 0, 0, 0, DateTimeKind.Utc);
                DateTime dtLocalMidnightDate = new DateTime(i, dtDate.Month, iDayOfMonth, 0, 0, 0, 0, DateTimeKind.Local);
                DateTime dtReminderTime = GetAnniversaryBirthdayAlarm(lReminderMillisecondsBefore, dtLocalMidnightDate);

                // When the year is not found in the completed history, the key is removed rather
                // than set to 0, so AddRecord receives no completed value for that year's row.
                if (IsCompletedHistory(sSubject, dtLocalStart, null, lstCompletedHistory))
                    map["completed"] = 1L;
                else if (map.ContainsKey("completed"))
                    map.Remove("completed");

                map["displayDay"] = BaseTable.ToDateTime(dtLocalMidnightDate, true);
                map["displayTime"] = lReminderHourMinutes;
                map["startUTC"] = BaseTable.ToDateTime(dtLocalMidnightDate, true);
                // The row spans exactly one local day, from that midnight to the next.
                map["endUTC"] = BaseTable.ToDateTime(dtLocalMidnightDate.AddDays(1), true);

                // Only reminders still in the future get an alarm time. Past ones, and the
                // DateTime.MinValue returned when no reminder is set, store 0.
                if (dtReminderTime > dtNow)
                    map["alarmInstance"] = BaseTable.ToDateTime(dtReminderTime, true);
                else
                    map["alarmInstance"] = 0L;

                this.InternalEvents.AddRecord(map);

                // The alarm is registered from the same map just added, and only for a nonzero
                // alarmInstance.
                if ((long)map["alarmInstance"] != 0)
                    this.Alarms.AddInternalEventAlarm(map);

                iRecordCount++;
            }

            return iRecordCount;
        }

        //-------------------------------------------------------------------------------------------
        public void AddBirthdayAnniversaryToInternalEventsForModifiedContacts(DateTime dtModifiedHH, DateTime dtModifiedPC, bool bBirthdays, bool bAnniversaries)
        {
            // Collects contacts with a birthday or anniversary whose modifiedHH or modifiedPC is
            // later than the given time, then rebuilds the requested event types for each one.
            // DateTime.MaxValue disables a check, so passing it for both times, or false for both
            // flags, does nothing.
            if (!bBirthdays && !bAnniversaries)
                return;

            if (dtModifiedHH == DateTime.MaxValue && dtModifiedPC == DateTime.MaxValue)
                return;

            Log.d(TAG, "AddBirthdayAnniversaryToInternalEventsForModifiedContacts(" + dtModifiedHH.ToString() + ", " + dtModifiedPC.ToString() + ", " + bBirthdays.ToString() + ", " + bAnniversaries.ToString() + ")");

            // IDs from both queries are merged here. The Contains checks keep a contact matched by
            // both queries from being processed twice.
            List<long> lstAllContactIDs = new List<long>();

            string[] idField = new string[] { "autoid" };

            #region ModifiedHH
            if (dtModifiedHH != DateTime.MaxValue)
            {
                // length() > 0 leaves out contacts whose birthday and anniversary are both NULL or
                // empty.
                string whereClause = "modifiedHH>? AND (length(birthday)>0 OR length(anniversary)>0)";
                string[] whereParams = new string[] { BaseTable.ToDateTime(dtModifiedHH, true).ToString() };

                using (DataTable dt = Contacts.GetRecords(idField, whereClause, whereParams))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Only autoid is selected, so column 0 is the contact ID.
                            long lModifiedHH_id = (long)row[0];
                            if (!lstAllContactIDs.Contains(lModifiedHH_id))
                                lstAllContactIDs.Add(lModifiedHH_id);
                        }
                    }
                }
            }
            #endregion

            #region ModifiedPC
            if (dtModifiedPC != DateTime.MaxValue)
            {
                string whereClause = "modifiedPC>? AND (length(birthday)>0 OR length(anniversary)>0)";
                string[] whereParams = new string[] { BaseTable.ToDateTime(dtModifiedPC, true).ToString() };

                using (DataTable dt = Contacts.GetRecords(idField, whereClause, whereParams))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            long lModifiedPC_id = (long)row[0];
                            if (!lstAllContactIDs.Contains(lModifiedPC_id))
                                lstAllContactIDs.Add(lModifiedPC_id);
                        }
                    }
                }
            }
            #endregion

            Log.d(TAG, "AddBirthdayAnniversaryToInternalEventsForModifiedContacts() found " + lstAllContactIDs.Count.ToString() + " modified contacts");

            if (lstAllContactIDs.Count > 0)
            {
                foreach (long lContactID in lstAllContactIDs)
                {
                    // Each requested type is handled by a separate call through App.DB, once per
                    // contact.
                    if (bBirthdays)
                        App.DB.AddBirthdayAnniversaryToInternalEvents(lContactID, BaseTable.RecordType.Birthday);

                    if (bAnniversaries)
                        App.DB.AddBirthdayAnniversaryToInternalEvents(lContactID, BaseTable.RecordType.Anniversary);
                }
            }
        }

        //-------------------------------------------------------------------------------------------
        private DateTime GetAnniversaryBirthdayAlarm(long lReminderMillisecondsBefore, DateTime dtLocalMidnightDate)
        {
            // Turns a reminder offset into a local date and time relative to the event day. A
            // value of -1 means no reminder and returns DateTime.MinValue, which the caller treats
            // as already past.
            DateTime rateTime = DateTime.MinValue;

            if (lReminderMillisecondsBefore != -1)
            {
                // Integer division drops seconds and milliseconds, then splits the minutes into
                // days, hours and minutes. Example: 90,000,000 ms is 1500 minutes, or 25 hours, so
                // 1 day, 1 hour and 0 minutes.
                long lMinutes = lReminderMillisecondsBefore / 60000;
                long lHour = lMinutes / 60;
                lMinutes = lMinutes % 60;
                long lDay = lHour / 24;
                lHour = lHour % 24;

                // The date is rebuilt from year, month and day, so any time of day in the input is
                // dropped. Days are subtracted from midnight while the leftover hours and minutes
                // are added. The 90,000,000 ms example therefore gives 01:00 on the previous day,
                // and 54,000,000 ms (15 hours) gives 15:00 on the event day itself.
                rateTime = new DateTime(dtLocalMidnightDate.Year, dtLocalMidnightDate.Month, dtLocalMidnightDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                rateTime = rateTime.AddDays(lDay * -1);
                rateTime = rateTime.AddHours(lHour);
                rateTime = rateTime.AddMinutes(lMinutes);
            }

            return rateTime;
        }

        //-------------------------------------------------------------------------------------------
        private bool IsBirthdayAnniversary(long lContactID, string sName, DateTime dtDate, BaseTable.RecordType recordType, out DateTime dtFoundRecordWithStartDate)
        {
            // Reports whether a birthday or anniversary for the contact already exists and,
            // through the out value, the earliest start found. The out value is set to MinValue
            // first so every false return leaves it there.
            dtFoundRecordWithStartDate = DateTime.MinValue;

            if (lContactID == 0)
                return false;

            if (string.IsNullOrWhiteSpace(sName))
                return false;

            if (dtDate == DateTime.MinValue)
                return false;

            if (BaseTable.ToDateTime(dtDate, true) == 0)
                return false;

            if (recordType != BaseTable.RecordType.Birthday && recordType != BaseTable.RecordType.Anniversary)
                return false;

            bool bFound = false;
            string sTitle = null;
            string whereClause = null;
            List<string> whereParams = new List<string>();

            if (recordType == BaseTable.RecordType.Birthday)
                sTitle = App.GetString("PersonsBirthday", sName);
            else
                sTitle = App.GetString("PersonsAnniversary", sName);

            #region Check InternalEvents
            // InternalEvents match on the record type and either the contact ID or the localized
            // subject, so rows made for the same name under another contact also count.
            if (!bFound)
            {
                whereClause = "internal_recordType=? ";
                whereClause += " AND (";
                // LIKE is given the title with no added wildcards, so it matches the whole
                // subject; any % or _ in the name still act as wildcards.
                whereClause += "master_id=? OR subject LIKE ?";
                whereClause += ")";

                whereParams.Add(((long)recordType).ToString());
                whereParams.Add(lContactID.ToString());
                whereParams.Add(sTitle);

                // Ascending order makes row 0 the earliest start.
                using (DataTable dtInternal = this.InternalEvents.GetRecords(new string[] { "startUTC" }, whereClause, whereParams.ToArray(), "startUTC ASC"))
                {
                    if (dtInternal != null && dtInternal.Rows.Count > 0)
                    {
                        bFound = true;
                        DataRow row = dtInternal.Rows[0];
                        dtFoundRecordWithStartDate = BaseTable.ToDateTime((long)row["startUTC"]);
                    }
                }
            }
            #endregion

            #region Check Events
            // Only when no internal row was found are the calendar Events searched. The search
            // covers non-deleted all-day events whose subject matches the same title, whatever the
            // contact.
            if (!bFound)
            {
                // The parameter list is reused, so it is emptied before the second query's values
                // are added.
                whereParams.Clear();
                whereClause = "clxdeleted=? AND ";
                whereParams.Add("0");
                whereClause += "allDay=? AND ";
                whereParams.Add("1");
                whereClause += "subject LIKE ?";
                whereParams.Add(sTitle);

                using (DataTable dt = this.Events.GetRecords(new string[] { "startTimestampUTC" }, whereClause, whereParams.ToArray(), "startTimestampUTC ASC"))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        bFound = true;
                        DataRow row = dt.Rows[0];
                        dtFoundRecordWithStartDate = BaseTable.ToDateTime((long)row["startTimestampUTC"]);
                    }
                }
            }
            #endregion

            return bFound;
        }

        //-------------------------------------------------------------------------------------------
        public void DeleteContactBirthdayAnnviersaryInternalEvent(long lContactID, BaseTable.RecordType recordType)
        {
            // Removes a contact's generated rows and their alarms. Birthday or Anniversary limits
            // the delete to that type, Unknown removes every InternalEvents row with this
            // master_id whatever its type, and any other type does nothing.
            if (recordType != BaseTable.RecordType.Birthday && recordType != BaseTable.RecordType.Anniversary && recordType != BaseTable.RecordType.Unknown)
                return;

            string whereClause = null;
            List<string> whereParams = new List<string>();

            if (recordType == BaseTable.RecordType.Unknown)
            {
                whereClause = "master_id=?";
                whereParams.Add(lContactID.ToString());
            }
            else
            {
                whereClause = "internal_recordType=? AND master_id=?";
                whereParams.Add(((long)recordType).ToString());
                whereParams.Add(lContactID.ToString());
            }

            // Alarms are removed first, while the rows still exist to supply their IDs. The first
            // column of each full row is passed as that ID, and the same filter then deletes the
            // rows.
            using (DataTable dt = this.InternalEvents.GetRecords(whereClause, whereParams.ToArray()))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        this.Alarms.DeleteInternalEventAlarm((long)row[0]);
                    }
                }
            }

            this.InternalEvents.DeleteRecords(whereClause, whereParams.ToArray());
        }

        //-------------------------------------------------------------------------------------------
        public void DeleteAllContactBirthdayAnnviersaryInternalEvents(BaseTable.RecordType recordType)
        {
            // Same scheme as the per-contact delete but across all contacts, with Unknown limited
            // to the two generated types.
            if (recordType != BaseTable.RecordType.Birthday && recordType != BaseTable.RecordType.Anniversary && recordType != BaseTable.RecordType.Unknown)
                return;

            string whereClause = null;
            string[] whereParams;

            if (recordType == BaseTable.RecordType.Unknown)
            {
                // Unknown deletes both birthday and anniversary types. As with the per-contact
                // delete, their alarms are removed too.
                whereClause = "internal_recordType=? OR internal_recordType=?";
                whereParams = new string[] { ((long)BaseTable.RecordType.Birthday).ToString(), ((long)BaseTable.RecordType.Anniversary).ToString() };
            }
            else
            {
                whereClause = "internal_recordType=?";
                whereParams = new string[] { ((long)recordType).ToString() };
            }

            // As in the per-contact delete, alarms go first, keyed by each row's first column,
            // before the rows themselves are deleted.
            using (DataTable dt = this.InternalEvents.GetRecords(whereClause, whereParams))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        this.Alarms.DeleteInternalEventAlarm((long)row[0]);
                    }
                }
            }

            this.InternalEvents.DeleteRecords(whereClause, whereParams);
        }

        //-------------------------------------------------------------------------------------------
        public void RebuildContactBirthdayAnniversaryInternalEvents()
        {
            // Only clears: all generated rows and their alarms are deleted, and both built flags
            // in App.Prefs.Events are reset to false. Nothing is regenerated in this method.
            DeleteAllContactBirthdayAnnviersaryInternalEvents(BaseTable.RecordType.Unknown);
            App.Prefs.Events.BirthdaysBuilt = false;
            App.Prefs.Events.AnniversariesBuilt = false;
        }

        #region WAL
        //-------------------------------------------------------------------------------------------
        public bool IsWALFileLarge
        {
            get
            {
                bool bIsLarge = false;

                // The write-ahead log sits beside the database as its path plus "-wal". It counts
                // as large above 1,048,576 bytes (1 MiB), and a missing file is never large.
                FileInfo walFile = new FileInfo(DatabasePath + "-wal");
                if (walFile.Exists && walFile.Length > 1048576L)
                    bIsLarge = true;

                return bIsLarge;
            }
        }
        #endregion

        #region UpdateMissingSingleCategories
        //-------------------------------------------------------------------------------------------
        public void UpdateMissingSingleCategories()
        {
            // For each table exposing both a single and a multi-category column, fills an empty or
            // NULL single category with the first entry of the multi-category list. It also stamps
            // the table's modified column with the current time when the table has one.
            Log.d(TAG, "UpdateMissingSingleCategories()");

            DateTime dtNow = DateTime.Now;
            int iCountChanged = 0;

            // Tables that do not implement ICategoryFields, or that return a blank field name, are
            // skipped.
            foreach (BaseTable table in Tables)
            {
                if (!(table is ICategoryFields))
                    continue;

                string categoryField = ((ICategoryFields)table).GetCategoryField();
                string multiCategoryField = ((ICategoryFields)table).GetMultiCategoryField();

                if (string.IsNullOrWhiteSpace(categoryField) || string.IsNullOrWhiteSpace(multiCategoryField))
                    continue;

                string[] columns = new string[] { table.GetIDField(), categoryField, multiCategoryField };
                // Column names come from the table itself and are put directly into the SQL. Only
                // rows with a nonempty list and no single value are read.
                string whereClause = "length(" + multiCategoryField + ")>0 AND (" + categoryField + " IS NULL OR length(" + categoryField + ")=0)";

                using (DataTable dt = table.GetRecords(columns, whereClause))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // A transaction is opened per table, and only when that table has rows to
                        // change; all of that table's updates commit together.
                        BeginTransaction();

                        foreach (DataRow row in dt.Rows)
                        {
                            Dictionary<string, object> map = new Dictionary<string, object>();

                            map[categoryField] = BaseTable.FirstInList(row[multiCategoryField] as string);

                            string modifiedField = table.GetModifiedField();
                            if (!string.IsNullOrWhiteSpace(modifiedField))
                                map[modifiedField] = BaseTable.ToDateTime(dtNow, true);

                            table.UpdateRecord((long)row[table.GetIDField()], map);
                            iCountChanged++;
                        }

                        CommitTransaction();
                    }
                }
            }

            Log.d(TAG, "UpdateMissingSingleCategories() updated " + iCountChanged.ToString() + " records");
        }
        #endregion

        //-------------------------------------------------------------------------------------------
        private void CheckLock(object obj, string sName)
        {
        }

        //-------------------------------------------------------------------------------------------
        private void LogLock(string sName, bool bLocked)
        {
        }

        #region BaseDB
        //-------------------------------------------------------------------------------------------
        public void VerifyWALMode()
        {
            try
            {
                // The shared flag is read once on entry, before this method may change it.
                bool bIsSharedDatabase = IsSharedDatabase;

                // WAL is enabled only for a path that supports it and a database that is neither
                // multi-user nor shared. Otherwise WAL is turned off and the database is marked
                // shared.
                if (IsPathWALSupported(DatabasePath) 
                    && !IsMultiUserDB 
                    && !bIsSharedDatabase)
                {
                    EnableWALMode(true);
                }
                else
                {
                    EnableWALMode(false);

                    if (!bIsSharedDatabase)
                        IsSharedDatabase = true;
                }

                // Uses the value read on entry. A database that was not shared and whose path
                // lacks WAL support ends with IsSharedDatabase true but IsOneConnectionPerRequest
                // false.
                IsOneConnectionPerRequest = bIsSharedDatabase;
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, leaving whatever settings were already
                // applied.
                Log.e(TAG, "VerifyWALMode()", e);
            }
        }
        #endregion

        //-------------------------------------------------------------------------------------------
        public AttachmentCondenseInfo BuildCondenseAttachmentsInfo()
        {
            // Reads all Attachments rows and the attachment folder and returns what
            // CondenseAttachments should act on. That covers groups of rows holding the same
            // content under different files, files with no row, rows whose record is gone, and
            // repeat rows on one record. Nothing is changed here.
            AttachmentCondenseInfo condenseInfo = new AttachmentCondenseInfo();

            // dataList is consumed by the grouping loop below, while dataListToProcess keeps the
            // full set for the later checks.
            List<AttachmentCondenseData> dataList = new List<AttachmentCondenseData>();
            List<AttachmentCondenseData> dataListToProcess = new List<AttachmentCondenseData>();

            int iFilesMergedCount = 0;

            Log.d(TAG, "BuildCondenseAttachmentsInfo() START");

            using (DataTable dt = this.Attachments.GetRecords())
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        AttachmentCondenseData data = new AttachmentCondenseData();
                        data.ID = (long)row["_id"];
                        data.MasterID = (long)row["masterID"];
                        data.DisplayName = row["name"] as string;
                        data.FileName = row["file"] as string;
                        // The CRC is stored as a long and narrowed to uint here;
                        // CondenseAttachments widens it back when writing.
                        data.CRC = (uint)(long)row["crc"];
                        data.Size = (long)row["size"];
                        data.RecordID = (long)row["recordID"];
                        data.RecordType = (long)row["recordType"];

                        // Rows whose file does not resolve inside the attachment folder are left
                        // out of every result list.
                        if (App.IsInAttachmentPath(App.GetAttachmentPath(data.FileName)))
                        {
                            dataList.Add(data);
                            dataListToProcess.Add(data);
                        }
                    }
                }
            }

            Log.d(TAG, "BuildCondenseAttachmentsInfo() " + dataList.Count.ToString() + " attachment records");

            condenseInfo.TotalAttachments = dataList.Count;

            // Each pass takes the first remaining entry, finds every entry with the same CRC, size
            // and display name (case-insensitive), and removes them all. The match includes the
            // entry itself, so the list shrinks on every pass and the loop ends.
            while (dataList.Count > 0)
            {
                List<AttachmentCondenseData> listFound = FindMatchingAttachmentCondenseData(dataList[0], dataList);

                if (listFound != null && listFound.Count >= 2)
                {
                    bool bIdentical = true;
                    string sFileName = listFound[0].FileName;
                    // A group whose entries all point at one file name, compared
                    // case-insensitively, needs no merge and is dropped.
                    foreach (AttachmentCondenseData data in listFound)
                    {
                        if (!string.Equals(sFileName, data.FileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bIdentical = false;
                            break;
                        }
                    }

                    if (!bIdentical)
                    {
                        Log.d(TAG, "BuildCondenseAttachmentsInfo() found " + listFound.Count.ToString() + " similar files named: " + listFound[0].DisplayName);

                        if (condenseInfo.AttachmentsToCondense == null)
                            condenseInfo.AttachmentsToCondense = new List<List<AttachmentCondenseData>>();

                        condenseInfo.AttachmentsToCondense.Add(listFound);
                        // TotalToMerge counts every entry in a group, including the one that will
                        // be kept: files a.pdf, a.pdf and b.pdf with equal content add a group of
                        // 3.
                        iFilesMergedCount += listFound.Count;
                    }
                }

                foreach (AttachmentCondenseData data in listFound)
                    dataList.Remove(data);
            }

            condenseInfo.TotalToMerge = iFilesMergedCount;

            // The three remaining checks use the full list, not the emptied one.
            condenseInfo.OrphanedAttachments = FindOrphanedAttachments();
            condenseInfo.AttachmentsMissingRecords = FindAttachmentsWithMissingRecords(dataListToProcess);
            condenseInfo.AttachmentsDuplicatedOnSameRecords = FindAttachmentsDuplicatedOnSameRecord(dataListToProcess);

            Log.d(TAG, "BuildCondenseAttachmentsInfo() END");

            return condenseInfo;
        }

        //-------------------------------------------------------------------------------------------
        public void CondenseAttachments(AttachmentCondenseInfo attachmentCondenseInfo)
        {
            // Applies an AttachmentCondenseInfo: merges each group onto one file, moves files no
            // longer referenced to the deleted-attachments folder, then handles orphaned files and
            // stale rows. A null info does nothing.
            if (attachmentCondenseInfo == null)
            {
                Log.d(TAG, "CondenseAttachments() failed, invalid info");
                return;
            }

            DateTime dtNow = DateTime.Now;
            List<string> lstFilesProcessed = new List<string>();

            Log.d(TAG, "CondenseAttachments() START");

            // The folder is created up front because both the cleanup below and
            // DeleteOrphanedAttachments move files into it.
            if (!Directory.Exists(App.DeletedAttachmentPath))
            {
                Log.d(TAG, "CondenseAttachments() Creating DeletedAttachment folder: " + App.DeletedAttachmentPath);
                Directory.CreateDirectory(App.DeletedAttachmentPath);
            }

            if (attachmentCondenseInfo.AttachmentsToCondense != null && attachmentCondenseInfo.AttachmentsToCondense.Count > 0)
            {
                foreach (List<AttachmentCondenseData> list in attachmentCondenseInfo.AttachmentsToCondense)
                {
                    try
                    {
                        if (list == null || list.Count == 0)
                        {
                            Log.d(TAG, "CondenseAttachments() List of data is empty");
                            continue;
                        }

                        // The kept entry is the one whose MasterID equals its own ID; failing
                        // that, the first entry is kept.
                        AttachmentCondenseData masterData = null;
                        foreach (AttachmentCondenseData data in list)
                        {
                            if (data != null && data.MasterID == data.ID)
                            {
                                masterData = data;
                                break;
                            }
                        }

                        if (masterData == null)
                        {
                            Log.d(TAG, "CondenseAttachments() No master attachment found, using first one");
                            masterData = list[0];
                        }

                        // Entries that already share the master's file name, or already point at
                        // the master, are left as they are.
                        foreach (AttachmentCondenseData data in list)
                        {
                            if (data == null)
                                continue;

                            if (data == masterData)
                                continue;

                            if (string.Equals(data.FileName, masterData.FileName, StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            if (data.MasterID == masterData.ID)
                                continue;

                            Log.d(TAG, "CondenseAttachments() Merging: \"" + masterData.FileName + "\" and \"" + data.FileName + "\"");

                            // Instead of updating in place, a new row is added with the master's
                            // file, name, CRC and size but the entry's own record. The old row is
                            // then deleted and the record's has-attachment state is refreshed.
                            Dictionary<string, object> map = new Dictionary<string, object>();
                            map["masterID"] = masterData.ID;
                            map["file"] = masterData.FileName;
                            map["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
                            map["name"] = masterData.DisplayName;
                            map["crc"] = (long)masterData.CRC;
                            map["size"] = masterData.Size;
                            map["recordID"] = data.RecordID;
                            map["recordType"] = data.RecordType;
                            this.Attachments.AddRecord(map);

                            this.Attachments.DeleteRecord(data.ID);

                            UpdateHasAttachment((BaseTable.RecordType)data.RecordType, data.RecordID);

                            // The old file name is queued for removal from disk.
                            lstFilesProcessed.Add(data.FileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure stops only the current group. Rows already merged in it stay
                        // merged, and the next group is still tried.
                        AttachmentCondenseData data = (list != null && list.Count > 0) ? list[0] : null;
                        Log.e(TAG, "CondenseAttachments() failed updating attachment data: " + (data != null ? data.ToString() : ""), ex);
                    }
                }
            }

            #region Cleanup Files
            // Before any file moves, every name still found in the file column is dropped from the
            // queue, so a file another row still points at stays on disk.
            if (lstFilesProcessed != null && lstFilesProcessed.Count > 0)
            {
                using (DataTable dt = this.Attachments.GetRecords(new string[] { "file" }))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            string sFileName = row["file"] as string;
                            if (lstFilesProcessed.Contains(sFileName))
                            {
                                Log.e(TAG, "CondenseAttachments() trying to delete a file that is still being used in attachments table (" + sFileName + "), ignoring delete");
                                lstFilesProcessed.Remove(sFileName);
                            }
                        }
                    }
                }

                foreach (string sFileName in lstFilesProcessed)
                {
                    // Files already gone are skipped. The rest go to the deleted-attachments
                    // folder under a name unique there, and a failed move is logged and skipped.
                    if (!File.Exists(App.GetAttachmentPath(sFileName)))
                        continue;

                    try
                    {
                        Log.d(TAG, "CondenseAttachments() Moving file: \"" + sFileName + "\" to Deleted Attachments folder");

                        File.Move(App.GetAttachmentPath(sFileName), App.GetUniqueFileNameForFolder(Path.GetFileName(sFileName), App.DeletedAttachmentPath));
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "CondenseAttachments() failed to delete file: " + sFileName, ex);
                    }
                }
            }
            #endregion

            // These three steps use the lists gathered when the info was built, not a fresh scan.
            DeleteOrphanedAttachments(attachmentCondenseInfo.OrphanedAttachments);

            DeleteAttachmentsMissingRecords(attachmentCondenseInfo.AttachmentsMissingRecords);
            DeleteAttachmentsDuplicatedOnSameRecords(attachmentCondenseInfo.AttachmentsDuplicatedOnSameRecords);

            Log.d(TAG, "CondenseAttachments() END");
        }

        //-------------------------------------------------------------------------------------------
        private List<AttachmentCondenseData> FindMatchingAttachmentCondenseData(AttachmentCondenseData data, List<AttachmentCondenseData> list)
        {
            // Returns every entry of the list with the same CRC, size and case-insensitive display
            // name as data, including data itself when it is in the list. Null input gives null.
            if (data == null)
                return null;

            if (list == null || list.Count == 0)
                return null;

            List<AttachmentCondenseData> listMatches = new List<AttachmentCondenseData>();

            foreach (AttachmentCondenseData d in  list)
            {
                if (d.CRC == data.CRC
                    && d.Size == data.Size
                    && string.Equals(d.DisplayName, data.DisplayName, StringComparison.InvariantCultureIgnoreCase)
                    )
                {
                    listMatches.Add(d);
                }
            }

            return listMatches;
        }

        //-------------------------------------------------------------------------------------------
        private List<string> FindOrphanedAttachments()
        {
            // Lists bare names of files directly in the attachment folder that no Attachments row
            // names; subfolders are not searched. Names are upper-cased so case differences do not
            // matter. The stored file value is compared whole, so it matches only when stored as a
            // bare file name.
            List<string> list = new List<string>();

            Dictionary<string, bool> mapFileNames = new Dictionary<string, bool>();
            using (DataTable dt = this.Attachments.GetRecords(new string[] { "file" }))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        mapFileNames[(row["file"] as string).ToUpper()] = true;
                    }
                }
            }

            string[] filePaths = Directory.GetFiles(App.AttachmentPath);
            foreach (string filePath in filePaths)
            {
                if (filePath == null || filePath.Equals(".") || filePath.Equals(".."))
                    continue;

                string sFileName = Path.GetFileName(filePath);

                if (!mapFileNames.ContainsKey(sFileName.ToUpper()))
                {
                    list.Add(sFileName);
                }
            }

            return list;
        }

        //-------------------------------------------------------------------------------------------
        private List<AttachmentCondenseData> FindAttachmentsWithMissingRecords(List<AttachmentCondenseData> listAttachments)
        {
            // Returns the entries whose RecordID no longer exists in the table for their record
            // type. Entries whose type has no table from GetTable are skipped rather than
            // reported.
            if (listAttachments == null || listAttachments.Count == 0)
                return new List<AttachmentCondenseData>();

            List<AttachmentCondenseData> list = new List<AttachmentCondenseData>();
            Dictionary<BaseTable.RecordType, Dictionary<long, bool>> mapRecordIDsMaps = new Dictionary<BaseTable.RecordType, Dictionary<long, bool>>();

            foreach (AttachmentCondenseData data in listAttachments)
            {
                BaseTable.RecordType recordType = (BaseTable.RecordType)data.RecordType;
                BaseTable table = GetTable(recordType);

                if (table == null)
                    continue;

                Dictionary<long, bool> mapRecordIDs = null;

                // Each table's full ID set is loaded once per record type and cached, so many
                // attachments on one type cost a single query.
                if (!mapRecordIDsMaps.ContainsKey(recordType))
                {
                    mapRecordIDs = new Dictionary<long, bool>();
                    mapRecordIDsMaps[recordType] = mapRecordIDs;

                    using (DataTable dt = table.GetRecords(new string[] { table.GetIDField() }))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                mapRecordIDs[(long)row[0]] = true;
                            }
                        }
                    }
                }

                // On a cache hit, the set is taken from the dictionary.
                if (mapRecordIDs == null)
                    mapRecordIDs = mapRecordIDsMaps[recordType];
                
                if (!mapRecordIDs.ContainsKey(data.RecordID))
                    list.Add(data);
            }

            return list;
        }

        //-------------------------------------------------------------------------------------------
        private List<AttachmentCondenseData> FindAttachmentsDuplicatedOnSameRecord(List<AttachmentCondenseData> listAttachments)
        {
            // Returns repeat rows that attach the same file to the same record. Entries are
            // grouped by record ID and type, then by exact file name, and all but the first of
            // each group of two or more are returned. Example: three rows for x.jpg on record 7 of
            // type 3 share key "7-3", and the second and third are returned.
            if (listAttachments == null || listAttachments.Count == 0)
                return new List<AttachmentCondenseData>();

            List<AttachmentCondenseData> list = new List<AttachmentCondenseData>();

            Dictionary<string, List<AttachmentCondenseData>> mapRecordAttachments = new Dictionary<string, List<AttachmentCondenseData>>();

            foreach (AttachmentCondenseData data in listAttachments)
            {
                // The dash keeps ID and type apart in the key; ID 17 and type 3 give "17-3".
                string sKey = data.RecordID.ToString() + "-" + data.RecordType.ToString();

                if (!mapRecordAttachments.ContainsKey(sKey))
                    mapRecordAttachments[sKey] = new List<AttachmentCondenseData>();

                mapRecordAttachments[sKey].Add(data);
            }

            foreach (string sKey in mapRecordAttachments.Keys)
            {
                List<AttachmentCondenseData> listForRecord = mapRecordAttachments[sKey];

                Dictionary<string, List<AttachmentCondenseData>> mapDuplicatedFiles = new Dictionary<string, List<AttachmentCondenseData>>();

                foreach (AttachmentCondenseData data in listForRecord)
                {
                    // File names are compared exactly here, so names differing only in case count
                    // as different files.
                    if (!mapDuplicatedFiles.ContainsKey(data.FileName))
                        mapDuplicatedFiles[data.FileName] = new List<AttachmentCondenseData>();

                    mapDuplicatedFiles[data.FileName].Add(data);
                }

                foreach (string sFileName in mapDuplicatedFiles.Keys)
                {
                    List<AttachmentCondenseData> filesForRecord = mapDuplicatedFiles[sFileName];

                    if (filesForRecord == null || filesForRecord.Count < 2)
                        continue;

                    int iCount = filesForRecord.Count;
                    for (int i = 1; i < iCount; i++)
                    {
                        list.Add(filesForRecord[i]);
                    }
                }
            }

            return list;
        }

        //-------------------------------------------------------------------------------------------
        private void DeleteOrphanedAttachments(List<string> listOrphanedAttachments)
        {
            // Orphaned files are moved into the deleted-attachments folder under a unique name,
            // not erased. Missing files are skipped and failed moves are logged.
            if (listOrphanedAttachments == null || listOrphanedAttachments.Count == 0)
            {
                Log.d(TAG, "DeleteOrphanedAttachments() No files to delete");
                return;
            }

            Log.d(TAG, "DeleteOrphanedAttachments() START");

            // The folder is created here as well, so this method does not depend on its caller
            // having done so.
            if (!Directory.Exists(App.DeletedAttachmentPath))
                Directory.CreateDirectory(App.DeletedAttachmentPath);

            foreach (string sFilename in listOrphanedAttachments)
            {
                string filePath = App.GetAttachmentPath(sFilename);
                string fileName = Path.GetFileName(filePath);

                if (File.Exists(filePath))
                {
                    string dest = App.GetUniqueFileNameForFolder(fileName, App.DeletedAttachmentPath);
                    Log.d(TAG, "DeleteOrphanedAttachments() Moving file: \"" + filePath + "\" to \"" + dest + "\"");

                    try
                    {
                        File.Move(filePath, dest);
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "DeleteOrphanedAttachments() failed to move file: " + filePath, ex);
                    }
                }
            }

            Log.d(TAG, "DeleteOrphanedAttachments() END");
        }

        //-------------------------------------------------------------------------------------------
        private void DeleteAttachmentsMissingRecords(List<AttachmentCondenseData> list)
        {
            // Deletes only the table rows, in one transaction; their files stay in place.
            if (list == null || list.Count == 0)
                return;

            BeginTransaction();

            foreach (AttachmentCondenseData data in list)
            {
                Log.d(TAG, "DeleteAttachmentsMissingRecords() Deleting attachment table entry (not file): " + data.ID.ToString() + " [" + data.FileName + "]");
                this.Attachments.DeleteRecord(data.ID);
            }

            CommitTransaction();
        }

        //-------------------------------------------------------------------------------------------
        private void DeleteAttachmentsDuplicatedOnSameRecords(List<AttachmentCondenseData> list)
        {
            // Deletes only the repeat rows, in one transaction. The file stays because the first
            // row of each group still points at it.
            if (list == null || list.Count == 0)
                return;

            BeginTransaction();

            foreach (AttachmentCondenseData data in list)
            {
                Log.d(TAG, "DeleteAttachmentsDuplicatedOnSameRecords() Deleting attachment table entry (not file): " + data.ID.ToString() + " [" + data.FileName + "]");
                this.Attachments.DeleteRecord(data.ID);
            }

            CommitTransaction();
        }

        //-------------------------------------------------------------------------------------------
        public void TouchRecord(BaseTable.RecordType recordType, long lRecordID)
        {
            // Touches the record in the first table whose record type matches; if none matches,
            // nothing happens.
            foreach (BaseTable table in Tables)
            {
                if (table.GetRecordType() == recordType)
                {
                    table.TouchRecord(lRecordID);
                    break;
                }
            }
        }
    }
}
