/*
 * Maintenance routines for the application database. They answer whether a task was completed on a
 * given day according to the history table, and clear notify flags for the current user on events,
 * tasks and memos. They run VACUUM, keep a contact's free-text notes and the ContactNotes rows in
 * step in both directions, delete note rows whose contact is gone, keep hasAttachment flags in
 * line with the Attachments table, and collect record IDs by category across every table. Bulk
 * passes open a transaction with BeginTransaction and close it with CommitTransaction every so
 * many rows, and read shared state from App.DB, App.Prefs and App.CurrentUserID. The rest declares
 * event-argument classes, delegates, attachment-condense holders and scalar functions and a
 * collation registered with System.Data.SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using Newtonsoft.Json;
using Microsoft.Win32;
using Microsoft.Data.Sqlite;
using System.Text.RegularExpressions;

namespace QuaviRex.Database
{
    public partial class Database
    {
        #region Completed
        /// <summary>
        /// Looks for a Task history row with result Completed whose normalized subject starts with
        /// the subject or any of its variations. listInstances selects one of three modes. If it is
        /// null, only the day of dtStartDate is queried. If it is an empty list, every date is
        /// queried, and each completed day's recurrence ID is added to the list. If it already
        /// holds entries, the answer comes from the list alone with no query. A caller can
        /// therefore pass the same list for many days of one recurring task and query the table
        /// only once.
        /// </summary>
        public bool IsCompletedHistory(string sSubject, DateTime dtStartDate, List<string> arraySubjectVariations, List<long> listInstances = null)
        {
            // A null or empty subject returns false before any query. A whitespace-only subject
            // gets past here but is not added to the subject list further down, so only the
            // variations are matched.
            if ((sSubject == null) || (sSubject.Length == 0))
                return false;

            bool bIsCompleted = false;
            string sWhere = null;
            List<string> listArgs = new List<string>();
            List<string> listSubjects;
            string[] arrayColumns = { "REPLACE(REPLACE(subject, '.', ''), \"'\", '') AS newSubject" };
            string sSubjectOrClauses = "";
            // The recurrence ID is midnight UTC of the calendar date of dtStartDate, taken from
            // its Year, Month and Day whatever its Kind, then converted with BaseTable.ToDateTime.
            // Rows read from history are reduced the same way further down, so the two values can
            // be compared as plain longs.
            long lRecurrenceID = BaseTable.ToDateTime(new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, 0, 0, 0, 0, DateTimeKind.Utc), true);

            if ((listInstances != null) && (listInstances.Count > 0))
            {
                // Cache path. A list that holds only the 0 sentinel added at the end of an earlier
                // empty search contains no real day, so the answer is false unless the recurrence
                // ID is itself 0.
                bIsCompleted = listInstances.Contains(lRecurrenceID);

                Log.d(TAG, "IsCompletedHistory(" + sSubject + ", " + lRecurrenceID + ") returning " + bIsCompleted.ToString());
                return bIsCompleted;
            }

            // At this point listInstances is either null or an empty list. The empty-list case
            // drops the timestamp bounds so that every completed date for the subject is returned
            // and can be cached.
            if (listInstances != null)
            {
                sWhere = "type=? AND result=?";
                listArgs.Add(((long)Histories.HistoryType.Task).ToString());
                listArgs.Add(((long)Histories.HistoryResult.Completed).ToString());
            }
            else
            {
                // Without a cache, the search is limited to the half-open day [midnight, next
                // midnight) built in dtStartDate's own Kind. A local 3:45 PM start gives local
                // midnight of that day as the lower bound and local midnight of the following day
                // as the upper bound.
                sWhere = "timeStamp>=? AND timeStamp<? AND type=? AND result=?";
                DateTime dtStartOfDay = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, 0, 0, 0, 0, dtStartDate.Kind);
                DateTime dtEndOfDay = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, 0, 0, 0, 0, dtStartDate.Kind).AddDays(1);

                listArgs.Add(BaseTable.ToDateTime(dtStartOfDay, true).ToString());
                listArgs.Add(BaseTable.ToDateTime(dtEndOfDay, true).ToString());
                listArgs.Add(((long)Histories.HistoryType.Task).ToString());
                listArgs.Add(((long)Histories.HistoryResult.Completed).ToString());
            }

            // Subjects are collected without duplicates so that the OR clause below has one LIKE
            // per distinct text. The main subject comes first and the variations follow in their
            // given order.
            listSubjects = new List<string>();
            if (!string.IsNullOrWhiteSpace(sSubject))
                listSubjects.Add(sSubject);
            if (arraySubjectVariations != null)
            {
                foreach (string sVariation in arraySubjectVariations)
                {
                    if (!listSubjects.Contains(sVariation))
                        listSubjects.Add(sVariation);
                }
            }

            sSubjectOrClauses = "";
            sWhere += " AND (";
            foreach (string s in listSubjects)
            {
                if (sSubjectOrClauses.Length > 0)
                    sSubjectOrClauses += " OR ";
                sSubjectOrClauses += "newSubject LIKE ?";
                // Apostrophes and periods are removed from the argument because the selected
                // newSubject column removes the same characters from the stored subject. This way
                // both sides are compared in the same normalized form.
                string sSafeSubject = s.Replace("'", "").Replace(".", "");

                if (sSafeSubject.EndsWith(")"))
                {
                    // Ludicrous way to detect if this subject ends with a parenthesized word
                    // Normally we don't want to do this since subjects might have places like (Austin, TX)
                    // Or (Back to) or (your choice)
                    // Check for subjects with parens in them first...
                    int iIndex = sSafeSubject.LastIndexOf("(");
                    if (iIndex >= 0)
                    {
                        // A trailing parenthesized word is cut off and the rest is matched as a
                        // prefix, so "Call Bob (Home)" becomes "Call Bob%". A subject that ends in
                        // ")" but has no "(" is left as it is with no "%", so it has to match the
                        // whole stored subject.
                        sSafeSubject = sSafeSubject.Substring(0, iIndex).Trim() + "%";
                    }
                }
                else
                {
                    // Any other subject becomes a prefix pattern, so "Call Bob" also matches a
                    // stored "Call Bob later".
                    sSafeSubject += "%";
                }
                // The arguments line up with the placeholders in order: the fixed type, result and
                // timestamp values first, then one pattern for each subject in the same order as
                // the LIKE clauses.
                listArgs.Add(sSafeSubject);
            }
            sWhere += sSubjectOrClauses;
            sWhere += ")";

            // The WHERE clause refers to the newSubject alias, so that expression must stay in the
            // select list. timeStamp is column index 1, and the cache loop reads it by that index.
            arrayColumns = new string[] { "REPLACE(REPLACE(subject, '.', ''), \"'\", '') AS newSubject", "timeStamp" };

            using (DataTable dataHistory = App.DB.Histories.GetRecords(arrayColumns, sWhere, listArgs.ToArray(), null))
            {
                if (dataHistory != null && dataHistory.Rows.Count > 0)
                {
                    if (listInstances != null)
                    {
                        foreach (DataRow row in dataHistory.Rows)
                        {
                            // The stored timestamp is converted to local time, and its local
                            // calendar date is then labelled as UTC midnight. This mirrors how the
                            // recurrence ID was built, so a completion late in the local evening
                            // still counts for that local day.
                            DateTime dtHistoryStartDate = BaseTable.ToDateTime((long)row[1]);
                            dtHistoryStartDate = dtHistoryStartDate.ToLocalTime();

                            dtHistoryStartDate = new DateTime(dtHistoryStartDate.Year, dtHistoryStartDate.Month, dtHistoryStartDate.Day,
                                                              0, 0, 0, 0, DateTimeKind.Utc);

                            long lHistoryRecurrenceID = BaseTable.ToDateTime(dtHistoryStartDate, true);
                            // One entry is added for every matching history row, so two
                            // completions on the same day add the same ID twice.
                            listInstances.Add(lHistoryRecurrenceID);

                            if (lHistoryRecurrenceID == lRecurrenceID)
                                bIsCompleted = true;
                        }
                    }
                    else
                    {
                        // Any returned row is enough to count the day as completed.
                        if ((dataHistory.Rows.Count > 0 ? dataHistory.Rows[0] : null) != null)
                        {
                            bIsCompleted = true;
                        }
                    }
                }
            }

            if ((listInstances != null) && (listInstances.Count > 0))
            {
                foreach (long lDate in listInstances)
                {
                    Log.d(TAG, "IsCompletedHistory(" + sSubject + ") " + lDate);
                }
            }

            // If the empty-list search found nothing, 0 is stored as a marker. The next call with
            // the same list then sees a non-empty list and returns from the cache instead of
            // querying again.
            if ((listInstances != null) && (listInstances.Count == 0))
            {
                listInstances.Add(0);
            }

            Log.d(TAG, "IsCompletedHistory(" + sSubject + ", " + lRecurrenceID + ") returning " + bIsCompleted.ToString());
            return bIsCompleted;
        }
        #endregion
        #region Misc
        /// <summary>
        /// Requires a UTC input. Any other Kind is logged and returned unchanged. The UTC value is
        /// converted to wall-clock time in the source timezone, which defaults to the current
        /// standard timezone ID when null. The same clock fields are then relabelled as
        /// DateTimeKind.Local with no further shift. Whatever hour ConvertUtcToTimeZone returns,
        /// for example 09:00, the result reads 09:00 Local.
        /// </summary>
        public static DateTime ChangeTimezoneAndKeepTime(DateTime dtDate, string sSourceTimezone)
        {
            if (dtDate.Kind != DateTimeKind.Utc)
            {
                Log.e(TAG, "ChangeTimezoneAndKeepTime() date should be in UTC");
                return dtDate;
            }

            if (sSourceTimezone == null)
                sSourceTimezone = TimeZoneHelper.CurrentTimezoneStandardID;

            dtDate = TimeZoneHelper.ConvertUtcToTimeZone(dtDate, sSourceTimezone);
            dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond, DateTimeKind.Local);

            return dtDate;
        }

        /// <summary>
        /// Finds records of the current user that still have notify set, in Events, Tasks and Memos
        /// in that order. Each one is rewritten with the values from its table's
        /// GetClearNotifyValues plus a fresh modifiedHH. Each table has its own try block, so an
        /// exception in one table is logged and the following tables are still processed.
        /// </summary>
        public void ClearNotifications()
        {
            Log.d(TAG, "ClearNotifications()");
            string sWhere = null;
            string[] arrayArgs = null;

            bool bMultiOwner = App.Prefs.App.MultiUserMultipleOwners;
            // bClearAll stays true throughout this method, so every GetClearNotifyValues call
            // below is given ClearLabel rather than ClearReminder.
            bool bClearAll = true;
            int iRemoved = 0;

            Log.d(TAG, "MultiOwnerEnabled: " + bMultiOwner.ToString());

            // With a single owner per record, a row matches only on its notify flag and userID
            // column.
            if (!bMultiOwner)
            {
                sWhere = "notify=? AND userID=?";
                arrayArgs = new string[] { "1", App.CurrentUserID.ToString() };
            }
            else
            {
                sWhere = "(notify=? AND userID=?)";
                sWhere += " OR (multiUserID LIKE ?)";
                // With multiple owners, a row also matches when multiUserID contains the segment
                // ";<current user ID>-1;" anywhere. For user 5 the pattern is "%;5-1;%". The same
                // WHERE text and arguments are reused for all three tables.
                arrayArgs = new string[] { "1", App.CurrentUserID.ToString(), "%;" + App.CurrentUserID.ToString()
                    + "-1;%" };
            }

            // Events
            try
            {
                using (DataTable dataEvents = App.DB.Events.GetRecords(new string[] { "autoid", "multiUserID" }, sWhere, arrayArgs, null))
                {
                    if (dataEvents != null && dataEvents.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataEvents.Rows)
                        {
                            long lEventID = (long)row["autoid"];
                            App.DB.GetFirstInternalEventID(lEventID, true);

                            string sMultiUser = row["multiUserID"] as string;
                            bool bRecordHandled = false;
                            // In multi-owner mode a row can match through the userID branch even
                            // though the current user's own owner entry already has Notify false.
                            // Such rows are skipped instead of being rewritten.
                            if (bMultiOwner && !string.IsNullOrWhiteSpace(sMultiUser))
                            {
                                List<MultiUserOwnerInfo> listOwners = BaseTable.FromMultiUserID(sMultiUser);
                                if (listOwners != null && listOwners.Count > 0)
                                {
                                    foreach (MultiUserOwnerInfo info in listOwners)
                                    {
                                        if (info.UserID == App.CurrentUserID && info.Notify == false)
                                        {
                                            //we have already turned the notifier off go to next record
                                            bRecordHandled = true;
                                        }
                                    }
                                }
                            }

                            if (!bRecordHandled)
                            {
                                Dictionary<string, object> dictUpdate = null;
                                dictUpdate = App.DB.Events.GetClearNotifyValues(lEventID,
                                                                                    App.CurrentUserID,
                                                                                    (bClearAll) ? Events.ClearNotifyType.ClearLabel : Events.ClearNotifyType.ClearReminder,
                                                                                    bMultiOwner);
                                // The modifiedHH value returned by GetClearNotifyValues, if any,
                                // is overwritten with the current time before the update is
                                // written.
                                dictUpdate["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now, true);
                                App.DB.Events.UpdateRecord(lEventID, dictUpdate);

                                // The event's internal event rows are deleted and then created
                                // again for the range DateTime.MinValue to 365 days from now.
                                // Tasks and memos have no such step.
                                App.DB.DeleteInternalEventByEventID(lEventID);
                                App.DB.CreateInternalEvent(lEventID, DateTime.MinValue, DateTime.Now.AddDays(365));

                                iRemoved++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // iRemoved keeps the rows counted before the failure, and the Tasks and Memos
                // passes still run.
                Log.e(TAG, "ClearNotifications() Events", ex);
            }

            // Tasks
            try
            {
                using (DataTable dataTasks = App.DB.Tasks.GetRecords(new string[] { "autoid", "multiUserID" }, sWhere, arrayArgs, null))
                {
                    if (dataTasks != null && dataTasks.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTasks.Rows)
                        {
                            // The variable holds the task's autoid, even though it is named after
                            // events.
                            long lEventID = (long)row["autoid"];

                            string sMultiUser = row["multiUserID"] as string;
                            bool bRecordHandled = false;
                            if (bMultiOwner && !string.IsNullOrWhiteSpace(sMultiUser))
                            {
                                List<MultiUserOwnerInfo> listOwners = BaseTable.FromMultiUserID(sMultiUser);
                                if (listOwners != null && listOwners.Count > 0)
                                {
                                    foreach (MultiUserOwnerInfo info in listOwners)
                                    {
                                        if (info.UserID == App.CurrentUserID && info.Notify == false)
                                        {
                                            //we have already turned the notifier off go to next record
                                            bRecordHandled = true;
                                        }
                                    }
                                }
                            }

                            {
                                if (!bRecordHandled)
                                {
                                    Dictionary<string, object> dictUpdate = null;

                                    dictUpdate = App.DB.Tasks.GetClearNotifyValues(lEventID,
                                                                                        App.CurrentUserID,
                                                                                        (bClearAll) ? Tasks.ClearNotifyType.ClearLabel : Tasks.ClearNotifyType.ClearReminder,
                                                                                        bMultiOwner);

                                    dictUpdate["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now, true);
                                    App.DB.Tasks.UpdateRecord(lEventID, dictUpdate);

                                    iRemoved++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading or updating tasks is logged here and the Memos pass
                // still runs.
                Log.e(TAG, "ClearNotifications() Tasks", ex);
            }

            // Memos
            try
            {
                using (DataTable dataMemos = App.DB.Memos.GetRecords(new string[] { "autoid", "multiUserID" }, sWhere, arrayArgs, null))
                {
                    if (dataMemos != null && dataMemos.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataMemos.Rows)
                        {
                            long lEventID = (long)row["autoid"];

                            string sMultiUser = row["multiUserID"] as string;
                            bool bRecordHandled = false;
                            if (bMultiOwner && !string.IsNullOrWhiteSpace(sMultiUser))
                            {
                                List<MultiUserOwnerInfo> listOwners = BaseTable.FromMultiUserID(sMultiUser);
                                if (listOwners != null && listOwners.Count > 0)
                                {
                                    foreach (MultiUserOwnerInfo info in listOwners)
                                    {
                                        if (info.UserID == App.CurrentUserID && info.Notify == false)
                                        {
                                            //we have already turned the notifier off go to next record
                                            bRecordHandled = true;
                                        }
                                    }
                                }
                            }

                            {

                                if (!bRecordHandled)
                                {
                                    Dictionary<string, object> dictUpdate = null;

                                    dictUpdate = App.DB.Memos.GetClearNotifyValues(lEventID,
                                                                                    App.CurrentUserID,
                                                                                    (bClearAll) ? Memos.ClearNotifyType.ClearLabel : Memos.ClearNotifyType.ClearReminder,
                                                                                    bMultiOwner);

                                    dictUpdate["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now, true);
                                    App.DB.Memos.UpdateRecord(lEventID, dictUpdate);

                                    iRemoved++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the Memos pass is logged. The final log still reports every record
                // updated in all three passes.
                Log.e(TAG, "ClearNotifications() Memos", ex);
            }

            // The count is of records updated across the three tables, not of separate
            // notifications within a record.
            Log.d(TAG, "ClearNotifications() cleared " + iRemoved.ToString() + " notifications");
        }

        /// <summary>
        /// Runs SQLite's VACUUM, which rebuilds the database file, through the provider that
        /// matches the connection. System.Data.SQLite is used when the database is not encrypted
        /// and Microsoft.Data.Sqlite when it is, so DBConnection must be of the matching connection
        /// type. SQLite rejects VACUUM while a transaction is open. That error, like any other, is
        /// only logged.
        /// </summary>
        public void Vacuum()
        {
            try
            {
                Log.d(TAG, "Vacuum()");
                string sql = "VACUUM";
                if (!IsEncrypted)
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, DBConnection as SQLiteConnection))
                        command.ExecuteNonQuery();
                }
                else
                {
                    using (SqliteCommand command = new SqliteCommand(sql, DBConnection as SqliteConnection))
                        command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "Vacuum()", ex);
            }
        }
        #endregion
        #region ContactNote Table
        public void UpdateContactNoteTable()
        {
            UpdateContactNoteTable(null);
        }

        /// <summary>
        /// Brings ContactNotes in line with every contact's notes text through the per-contact
        /// overload. Writes are grouped in transactions of 20 contacts. With 45 contacts, commits
        /// happen after 20, after 40 and for the last 5. Progress is reported before each contact,
        /// so Current runs from 0 to Max-1.
        /// </summary>
        public void UpdateContactNoteTable(DatabaseProgressHandler progressHandler)
        {
            Log.d(TAG, "UpdateContactNoteTable()");

            int iTransactionCounter = 0;
            try
            {
                using (DataTable dataContacts = Contacts.GetRecords(new string[] { "autoid", "notes", "modifiedHH", "lastNoteTableBuild" }, null, null, null))
                {
                    if (dataContacts != null && dataContacts.Rows.Count > 0)
                    {
                        int iRecord = dataContacts.Rows.Count;
                        int iDone = 0;

                        foreach (DataRow row in dataContacts.Rows)
                        {
                            if (progressHandler != null)
                            {
                                progressHandler(this, new DatabaseProgressArgs(iDone, iRecord));
                            }

                            iDone++;

                            // These unboxing casts need non-null values. A DBNull in modifiedHH or
                            // lastNoteTableBuild throws, and the exception ends the whole pass in
                            // the catch block below.
                            long iID = (long)row["autoid"];
                            string sNotes = row["notes"] as string;
                            long lModifiedTime = (long)row["modifiedHH"];
                            long lLastBuildTime = (long)row["lastNoteTableBuild"];

                            if (iTransactionCounter == 0)
                            {
                                BeginTransaction();
                            }
                            iTransactionCounter++;

                            UpdateContactNoteTable(iID, sNotes, lModifiedTime, lLastBuildTime);

                            if (iTransactionCounter >= 20)
                            {
                                CommitTransaction();
                                iTransactionCounter = 0;
                            }
                        }
                    }
                    // Commits the last partial batch of fewer than 20 contacts.
                    if (iTransactionCounter > 0)
                    {
                        CommitTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "UpdateContactNoteTable()", ex);
                // On failure the open batch is committed, not rolled back, so the contacts already
                // processed in it keep their changes.
                if (iTransactionCounter > 0)
                {
                    CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Parses one contact's notes text into separate entries and compares them with the rows
        /// stored for that contact. Entries that are no longer present are deleted and entries
        /// reported as changed are inserted as new rows. Unchanged rows are left alone and no
        /// existing row is updated. The contact is then stamped as built. The early return skips a
        /// contact whose modified time equals its last build time.
        /// </summary>
        public void UpdateContactNoteTable(long lContactID, string sNote, long lContactModifiedTime, long lLastNoteTableBuildTime)
        {
            if (lContactModifiedTime == lLastNoteTableBuildTime)
                return;

            Log.d(TAG, "UpdateContactNoteTable(" + lContactID + ")");

            try
            {
                List<NoteParser.NoteData> listExistingNotes = GetNotesForContact(lContactID);
                List<ContactNotes.NoteFormat> listNoteFormats = new List<ContactNotes.NoteFormat>();
                List<NoteParser.NoteData> listParsedNotes;

                // Every NoteFormat value is offered to the parser. The only exception is DateDPC,
                // which is dropped unless the IncludeTimeForDateTimeStamp preference is on.
                foreach (ContactNotes.NoteFormat enumType in Enum.GetValues(typeof(ContactNotes.NoteFormat)))
                {
                    if (App.Prefs.General.IncludeTimeForDateTimeStamp ||
                        enumType != ContactNotes.NoteFormat.DateDPC)
                        listNoteFormats.Add(enumType);
                }

                listParsedNotes = NoteParser.Parse(sNote, listNoteFormats);

                // If parsing returns null, no note rows are touched, but the contact is still
                // stamped as built below.
                if (listParsedNotes != null)
                {
                    List<NoteParser.NoteData> listParsedNoteChanged = null;
                    List<NoteParser.NoteData> listParsedNoteDeleted = null;
                    List<NoteParser.NoteData> listParsedNoteUnchanged = null;

                    NoteParser.CompareNoteList(listExistingNotes, listParsedNotes, out listParsedNoteDeleted, out listParsedNoteChanged, out listParsedNoteUnchanged);

                    if (listParsedNoteDeleted != null && listParsedNoteDeleted.Count > 0)
                    {
                        foreach (NoteParser.NoteData note in listParsedNoteDeleted)
                        {
                            ContactNotes.DeleteRecord(note.ID);
                        }
                    }

                    // One timestamp is taken for the whole call, so every row inserted here gets
                    // the same modifiedHH and createDate.
                    DateTime dtUTCNow = DateTime.Now;

                    if (listParsedNoteChanged != null && listParsedNoteChanged.Count > 0)
                    {
                        foreach (NoteParser.NoteData note in listParsedNoteChanged)
                        {
                            if (note != null)
                            {
                                Dictionary<string, object> dictInsert = new Dictionary<string, object>();

                                dictInsert["subject"] = note.SubjectNoHTML;
                                dictInsert["note"] = note.Note;
                                dictInsert["date"] = BaseTable.ToDateTime(note.Timestamp, true);
                                dictInsert["contactID"] = lContactID;
                                dictInsert["noteType"] = note.NoteType;
                                dictInsert["noteFormat"] = (long)note.NoteFormat;
                                dictInsert["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);
                                dictInsert["createDate"] = BaseTable.ToDateTime(dtUTCNow, true);

                                ContactNotes.AddRecord(dictInsert);
                            }
                        }
                    }
                }

                {
                    // Update contact
                    Dictionary<string, object> dictUpdate = new Dictionary<string, object>();
                    dictUpdate = new Dictionary<string, object>();
                    // Both fields get the contact's own modified time rather than the current
                    // time. They stay equal, and the early return skips this contact until its
                    // modifiedHH changes again.
                    dictUpdate["lastNoteTableBuild"] = lContactModifiedTime;
                    dictUpdate["modifiedHH"] = lContactModifiedTime;

                    Contacts.UpdateRecord(lContactID, dictUpdate);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "UpdateContactNoteTable()", ex);
            }
        }

        /// <summary>
        /// Works in the opposite direction to UpdateContactNoteTable. It rebuilds the contact's
        /// notes text from its ContactNotes rows, read newest date first, and joins the entries
        /// with a blank line (CRLF CRLF). Rows dated A (newer), B (older) and an undated C give
        /// "C", a blank line, "A", a blank line, "B". Several undated entries end up in the reverse
        /// of the order they were read. With no rows, notes becomes an empty string.
        /// </summary>
        public void UpdateContactNoteRecord(long lContactID)
        {
            Log.d(TAG, "UpdateContactNoteRecord(" + lContactID + ")");

            StringBuilder sbNote = new StringBuilder();
            DateTime dtUTCNow = DateTime.Now;

            using (DataTable dataNotes = ContactNotes.GetRecords("contactID=?", new string[] { lContactID.ToString() }, "date DESC"))
            {
                if (dataNotes != null && dataNotes.Rows.Count > 0)
                {
                    foreach (DataRow row in dataNotes.Rows)
                    {
                        string sSubject = row["subject"] as string;
                        string sBody = row["note"] as string;
                        string sType = row["noteType"] as string;
                        DateTime dtDate = BaseTable.ToDateTime((long)row["date"]);
                        // noteFormat is stored as a 64-bit integer and is unboxed to long before
                        // being narrowed to the enum.
                        ContactNotes.NoteFormat iFormat = (ContactNotes.NoteFormat)(int)(long)row["noteFormat"];

                        // A row with format None but a real date is written out as DateTimeDPC so
                        // that its date is not lost from the text.
                        if (iFormat == ContactNotes.NoteFormat.None && dtDate != DateTime.MinValue)
                            iFormat = ContactNotes.NoteFormat.DateTimeDPC;

                        string sAppendNote = NoteParser.NoteEntryToNote(sSubject, sBody, sType, dtDate, iFormat);

                        if (!string.IsNullOrWhiteSpace(sAppendNote))
                        {
                            if (dtDate == DateTime.MinValue)
                            {
                                // An undated entry is put at the front, with the separator after
                                // it if text already follows.
                                if (sbNote.Length > 0)
                                    sAppendNote += "\r\n\r\n";
                                sbNote.Insert(0, sAppendNote);
                            }
                            else
                            {
                                if (sbNote.Length > 0)
                                    sbNote.Append("\r\n\r\n");
                                sbNote.Append(sAppendNote);
                            }
                        }
                    }
                }
            }

            Dictionary<string, object> dictUpdate = new Dictionary<string, object>();
            dictUpdate["notes"] = sbNote.ToString();
            dictUpdate["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);
            // lastNoteTableBuild is set to the same value as modifiedHH. The contact is therefore
            // treated as up to date by the early return in the per-contact UpdateContactNoteTable
            // and is not parsed again.
            dictUpdate["lastNoteTableBuild"] = BaseTable.ToDateTime(dtUTCNow, true);

            Contacts.UpdateRecord(lContactID, dictUpdate);
        }

        /// <summary>
        /// Loads every stored note of a contact, newest date first, as NoteData objects with their
        /// row IDs. These IDs are what UpdateContactNoteTable uses to delete entries. A null table
        /// or a contact with no notes gives an empty list, never null.
        /// </summary>
        private List<NoteParser.NoteData> GetNotesForContact(long lContactID)
        {
            List<NoteParser.NoteData> listNotes = new List<NoteParser.NoteData>();

            using (DataTable dataNotes = ContactNotes.GetRecords("contactID=?", new string[] { lContactID.ToString() }, "date DESC"))
            {
                if (dataNotes != null)
                {
                    foreach (DataRow row in dataNotes.Rows)
                    {
                        NoteParser.NoteData note = new NoteParser.NoteData();

                        note.ID = (long)row["autoid"];
                        note.Subject = row["subject"] as string;
                        note.Note = row["note"] as string;
                        note.NoteType = row["noteType"] as string;
                        note.NoteFormat = (ContactNotes.NoteFormat)(int)(long)row["noteFormat"];
                        note.Timestamp = BaseTable.ToDateTime((long)row["date"]);

                        listNotes.Add(note);
                    }
                }
            }

            return listNotes;
        }

        /// <summary>
        /// Deletes ContactNotes rows whose contactID matches no existing contact. All contact IDs
        /// are loaded into a dictionary used as a set, so each note is checked with one lookup. The
        /// deletes run in batches that are committed when the counter passes 50, that is every 51
        /// deletes. 120 orphans commit at 51, at 102 and finally for the last 18.
        /// </summary>
        public void CompactContactNotes()
        {
            List<long> listIDsToRemove = new List<long>();

            Dictionary<long, bool> dictContactIDs = new Dictionary<long, bool>();
            using (DataTable dt = Contacts.GetRecords(new string[] { "autoid" }, null, null, null))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        long lContactID = (long)row[0];
                        dictContactIDs[lContactID] = true;
                    }
                }
            }

            using (DataTable dtNotes = ContactNotes.GetRecords(new string[] { "autoid", "contactID" }, null, null, null))
            {
                if (dtNotes != null && dtNotes.Rows.Count > 0)
                {
                    foreach (DataRow row in dtNotes.Rows)
                    {
                        long lNoteID = (long)row[0];
                        long lContactID = (long)row[1];

                        // Notes of contacts that still exist are kept whatever their content.
                        if (!dictContactIDs.ContainsKey(lContactID))
                        {
                            listIDsToRemove.Add(lNoteID);
                        }
                    }
                }
            }

            int iTransactionCounter = 0;
            foreach (long lNoteID in listIDsToRemove)
            {
                if (iTransactionCounter == 0)
                    BeginTransaction();
                iTransactionCounter++;

                ContactNotes.DeleteRecord(lNoteID);

                if (iTransactionCounter > 50)
                {
                    CommitTransaction();

                    iTransactionCounter = 0;
                }
            }

            if (iTransactionCounter > 0)
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Sets hasAttachment to 1 on the owning record of every attachment row, without changing
        /// modifiedHH. iCounter is never reset, so BeginTransaction runs once and all updates share
        /// one transaction that is committed at the end. Records with no attachments are not
        /// cleared here, and a record with several attachments is updated once for each of them.
        /// </summary>
        public void UpdateAllHasAttachment()
        {
            Log.d(TAG, "UpdateAllHasAttachment()");

            using (DataTable data = Attachments.GetRecords())
            {
                if (data != null && data.Rows.Count > 0)
                {
                    int iCounter = 0;

                    foreach (DataRow row in data.Rows)
                    {
                        long lRecordID = (long)row["recordID"];
                        // recordType is stored as a 64-bit integer and is unboxed to long before
                        // the enum cast.
                        BaseTable.RecordType recordType = (BaseTable.RecordType)(long)row["recordType"];

                        if (iCounter == 0)
                        {
                            BeginTransaction();
                        }
                        iCounter++;

                        UpdateHasAttachment(recordType, lRecordID, true, false);
                    }

                    if (iCounter > 0)
                    {
                        CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Writes hasAttachment as 1L or 0L to the table chosen by recordType. modifiedHH is
        /// stamped with the current time only when bUpdateModifiedTime is true, and every branch
        /// uses UpdateRecordNoModified. Record IDs of 0 or below are rejected with a log entry.
        /// Record types without a case fall through the switch and nothing is written.
        /// </summary>
        public void UpdateHasAttachment(BaseTable.RecordType recordType, long lRecordID, bool bHasAttachment, bool bUpdateModifiedTime)
        {
            if (lRecordID <= 0)
            {
                Log.d(TAG, "UpdateHasAttachment() failed, invalid record id");
                return;
            }

            Log.d(TAG, "UpdateHasAttachment(" + recordType.ToString() + ", " + lRecordID + ", " + bHasAttachment.ToString() + ")");

            DateTime dtUTCNow = DateTime.Now;

            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    {
                        Dictionary<string, object> dictUpdateContact = new Dictionary<string, object>();

                        dictUpdateContact["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateContact["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Contacts.UpdateRecordNoModified(lRecordID, dictUpdateContact);
                    }
                    break;

                case BaseTable.RecordType.Event:
                    {
                        Dictionary<string, object> dictUpdateEvent = new Dictionary<string, object>();

                        dictUpdateEvent["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateEvent["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Events.UpdateRecordNoModified(lRecordID, dictUpdateEvent);
                    }
                    break;

                case BaseTable.RecordType.Task:
                    {
                        Dictionary<string, object> dictUpdateTask = new Dictionary<string, object>();

                        dictUpdateTask["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateTask["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Tasks.UpdateRecordNoModified(lRecordID, dictUpdateTask);
                    }
                    break;

                case BaseTable.RecordType.Memo:
                    {
                        Dictionary<string, object> dictUpdateMemo = new Dictionary<string, object>();

                        dictUpdateMemo["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateMemo["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Memos.UpdateRecordNoModified(lRecordID, dictUpdateMemo);
                    }
                    break;

                case BaseTable.RecordType.Expense:
                    {
                        Dictionary<string, object> dictUpdateEvent = new Dictionary<string, object>();

                        dictUpdateEvent["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateEvent["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Expenses.UpdateRecordNoModified(lRecordID, dictUpdateEvent);
                    }
                    break;

                case BaseTable.RecordType.History:
                    {
                        Dictionary<string, object> dictUpdateEvent = new Dictionary<string, object>();

                        dictUpdateEvent["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateEvent["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Histories.UpdateRecordNoModified(lRecordID, dictUpdateEvent);
                    }
                    break;

                case BaseTable.RecordType.Deal:
                    {
                        Dictionary<string, object> dictUpdateEvent = new Dictionary<string, object>();

                        dictUpdateEvent["hasAttachment"] = (bHasAttachment == true) ? 1L : 0L;
                        if (bUpdateModifiedTime)
                            dictUpdateEvent["modifiedHH"] = BaseTable.ToDateTime(dtUTCNow, true);

                        Deals.UpdateRecordNoModified(lRecordID, dictUpdateEvent);
                    }
                    break;
            }
        }

        public void UpdateHasAttachment(BaseTable.RecordType recordType, long lRecordID)
        {
            // Works out the flag from whether any attachment row points at this record type and
            // ID, and always updates modifiedHH.
            if (Attachments.GetRecordCount("recordType=? AND recordID=?", new string[] { ((long)recordType).ToString(), lRecordID.ToString() }) > 0)
            {
                UpdateHasAttachment(recordType, lRecordID, true, true);
            }
            else
            {
                UpdateHasAttachment(recordType, lRecordID, false, true);
            }
        }

        /// <summary>
        /// For each table in Tables, builds a filter and collects the IDs of rows in the given
        /// category. The filter requires the private field to equal bPrivate where the table has
        /// one, and adds a user filter when lUserID is non-zero. Only tables implementing
        /// ICategoryFields appear in the result, keyed by their record type. A table without a
        /// private field or user field gets no filter of its own.
        /// </summary>
        public Dictionary<BaseTable.RecordType, List<long>> GetRecordIDsInCategory(string sCategory, bool bPrivate, long lUserID)
        {
            Dictionary<BaseTable.RecordType, List<long>> data = new Dictionary<BaseTable.RecordType, List<long>>();
            List<long> listLongs = null;

            foreach (BaseTable table in Tables)
            {
                string sWhere = "";
                List<string> listArgs = new List<string>();

                if (table is IPrivateField)
                {
                    IPrivateField pTable = (IPrivateField)table;

                    if (sWhere.Length > 0)
                        sWhere += " AND ";
                    // The private flag is compared as the string "1" or "0", so the filter selects
                    // either only private or only non-private rows, never both.
                    sWhere += pTable.GetPrivateField() + "=?";
                    if (bPrivate)
                        listArgs.Add("1");
                    else
                        listArgs.Add("0");
                }

                if ((lUserID != 0) && (table is IUserIDField))
                {
                    IUserIDField u = (IUserIDField)table;

                    // AddUserFilterToQuery appends its condition and arguments to sWhere and
                    // listArgs by reference, after any private-field clause already added.
                    Users.AddUserFilterToQuery("0;" + lUserID.ToString(),
                        u.GetUserIDField(),
                        u.GetMultiUserIDField(), null,
                        lUserID, App.Prefs.App.MultiUserMultipleOwners,
                        ref sWhere, ref listArgs);
                }

                if (table is ICategoryFields)
                {
                    BaseTable.RecordType rt = table.GetRecordType();
                    listLongs = table.GetRecordIdsWithCategory(sCategory, sWhere, listArgs.ToArray());
                    // If two tables report the same record type, the later table's list replaces
                    // the earlier one.
                    data[rt] = listLongs;
                }
            }

            return data;
        }
        #endregion
        #region Events and Delegates

        /// <summary>
        /// Carries the table name and the row ID of a changed record to RecordChangedHandler
        /// subscribers.
        /// </summary>
        public class RecordChangedArgs
        {
            public string Table;
            public long RowID;

            public RecordChangedArgs(string sTable, long lRowID)
            {
                Table = sTable;
                RowID = lRowID;
            }
        }

        /// <summary>
        /// Carries the current and total counts for DatabaseProgressHandler. UpdateContactNoteTable
        /// reports Current as the number of contacts done before the one being processed.
        /// </summary>
        public class DatabaseProgressArgs
        {
            public int Current;
            public int Max;

            public DatabaseProgressArgs(int iCurrent, int iMax)
            {
                Current = iCurrent;
                Max = iMax;
            }
        }

        /// <summary>
        /// Registered by attribute with System.Data.SQLite as a one-argument scalar SQL function,
        /// StripEmoji. Strings come back with emoji removed by the RemoveEmojis extension. Any
        /// non-string argument, including SQL NULL, comes back as null.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "StripEmoji", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class StripEmojiSQLiteFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                string sString = args[0] as string;
                if (sString != null)
                    sString = sString.RemoveEmojis();
                return sString;
            }
        }

        /// <summary>
        /// SQL function StripActivityType. It passes the text to ActivityTypeHelper.StripType, and
        /// a non-string argument reaches it as null.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "StripActivityType", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class StripActivityTypeSQLiteFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return ActivityTypeHelper.StripType(args[0] as string);
            }
        }

        /// <summary>
        /// SQL function StripGroup. It removes a leading "Group:" in any letter case and trims the
        /// rest, so "group:  Sales " gives "Sales". The 6 in Substring is the length of that
        /// prefix. Text without the prefix, and null, are returned unchanged.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "StripGroup", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class StripGroupSQLiteFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                string sGroupName = args[0] as string;
                if (sGroupName != null && sGroupName.StartsWith("Group:", StringComparison.InvariantCultureIgnoreCase))
                    sGroupName = sGroupName.Substring(6).Trim();
                return sGroupName;
            }
        }

        /// <summary>
        /// Collation named UNICODE, used through COLLATE UNICODE in SQL. It orders text with
        /// invariant-culture, case-insensitive comparison, so "apple" and "Apple" compare as equal.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "UNICODE", Arguments = 1, FuncType = FunctionType.Collation)]
        public class UnicodeCollation : SQLiteFunction
        {
            public override int Compare(string param1, string param2)
            {
                return string.Compare(param1, param2, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Signature for subscribers told which table and row changed.
        /// </summary>
        public delegate void RecordChangedHandler(object source, RecordChangedArgs e);
        public delegate void EncryptDecryptProgressHandler(object source, EncryptDecryptProgressArgs e);
        /// <summary>
        /// Carries the record being processed and the total record count for
        /// EncryptDecryptProgressHandler.
        /// </summary>
        public class EncryptDecryptProgressArgs
        {
            public long OnRecord;
            public long MaxRecords;
            public EncryptDecryptProgressArgs(long lOnRecord, long lMaxRecords)
            {
                OnRecord = lOnRecord;
                MaxRecords = lMaxRecords;
            }
        }

        /// <summary>
        /// Signature of the progress callback taken by UpdateContactNoteTable.
        /// </summary>
        public delegate void DatabaseProgressHandler(object source, DatabaseProgressArgs e);

        #endregion Events & Delegates

        /// <summary>
        /// Describes one attachment by row ID, file names, CRC, size and the record type and record
        /// ID it belongs to. ToString gives a single line with the display name, CRC, size and file
        /// name.
        /// </summary>
        public class AttachmentCondenseData
        {
            public long ID;
            public long MasterID;
            public string DisplayName;
            public string FileName;
            public uint CRC;
            public long Size;
            public long RecordID;
            public long RecordType;
            public override string ToString()
            {
                return DisplayName + ", CRC=" + CRC.ToString() + ", Size=" + Size.ToString() + " [" + FileName + "]";
            }
        }
        /// <summary>
        /// AttachmentsToCondense holds groups of attachments as lists of AttachmentCondenseData.
        /// Orphaned attachments are stored as plain strings, while missing-record and same-record
        /// duplicates are kept as full entries, alongside two integer totals.
        /// </summary>
        public class AttachmentCondenseInfo
        {
            public List<List<AttachmentCondenseData>> AttachmentsToCondense;
            public List<string> OrphanedAttachments;
            public List<AttachmentCondenseData> AttachmentsMissingRecords;
            public List<AttachmentCondenseData> AttachmentsDuplicatedOnSameRecords;
            public int TotalAttachments;
            public int TotalToMerge;
        }

        /// <summary>
        /// Created once when the class is first used and shared by every Database instance.
        /// </summary>
        private static Random RandomSalt = new Random();
    }
}
