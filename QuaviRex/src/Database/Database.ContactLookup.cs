/*
 * Groups record operations on the shared Database object that span several tables. They cover
 * cutting a recurring event off at a chosen instance, finding and resolving contacts by name,
 * phone or email, and turning events, internal events, tasks and deals into field dictionaries for
 * another record type. They also purge or restore soft-deleted rows, list categories no record
 * uses, and register a case-insensitive collation. Most methods read one row through a table
 * object such as Events, Tasks or Deals, derive values from it, and either return a dictionary or
 * write back through the same table. Contact lookup is layered: ResolveContacts splits semicolon
 * lists, builds name variants and calls FindContact, which builds a parameterized LIKE query and
 * retries with fewer criteria when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using QuaviRex.Extensions;
using QuaviRex.Helpers;

namespace QuaviRex.Database
{
    public partial class Database
    {
        /// <summary>
        /// Ends a recurring event's series just before dtInstanceDate, or deletes the event when
        /// the series starts on that same local day, then rebuilds its internal events. The master
        /// row is read and the new rule is computed inside the using block; writes happen only
        /// after the table is released. A non-recurring event leaves sRRULE null, so the master row
        /// is untouched but its internal events are still deleted and recreated.
        /// </summary>
        public void DeleteEventFutureInstances(long lEventID, DateTime dtInstanceDate)
        {
            // Stays null unless the event has a nonblank rule; the write-back step below is
            // skipped while it is null.
            string sRRULE = null;
            bool bTotalReplace = false;

            Log.d(TAG, "DeleteEventFutureInstances(" + lEventID + ", " + dtInstanceDate + ")");

            using (DataTable tableEvents = Events.GetRecord(lEventID))
            {
                if (tableEvents != null && tableEvents.Rows.Count > 0)
                {
                    DataRow eventRow = tableEvents.Rows[0];
                    string sRRule = eventRow["rrule"] as String;
                    string sTimeZone = eventRow[Events.Fields.COL_EVENT_TIMEZONE] as String;
                    // Requires a non-NULL integer start column, since the unboxing cast throws on
                    // DBNull; the value is later converted to local time for the same-day check.
                    DateTime dtStartTimestampUTC = Events.ToDateTime((long)eventRow[Events.Fields.COL_START_TIME_UTC]);
                    if (!string.IsNullOrWhiteSpace(sRRule))
                    {
                        // The helper is built from the stored rule, start and time zone so that
                        // toRRule serializes that same rule with only the end date changed.
                        RecurringHelper rh = new RecurringHelper(sRRule, dtStartTimestampUTC, sTimeZone, null);
                        // The series ends on the day before the instance, normalized to local
                        // midnight. For example, an instance at 09:00 on some day yields an end of
                        // 00:00 local on the previous day, so that instance and every later one
                        // fall outside the rule.
                        rh.m_dtRecurrenceEndDate = dtInstanceDate.AddDays(-1);
                        rh.m_dtRecurrenceEndDate = new DateTime(rh.m_dtRecurrenceEndDate.Year, rh.m_dtRecurrenceEndDate.Month,
                            rh.m_dtRecurrenceEndDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                        sRRULE = rh.toRRule();

                        // now check for total replacement
                        // only if the start date falls on the replaced date
                        // must assume the internal events have not been created
                        dtStartTimestampUTC = dtStartTimestampUTC.ToLocalTime();
                        // Compares the local calendar day only. If the series starts on the
                        // instance day, the shortened rule would end before its first occurrence,
                        // so the master row is removed instead.
                        if (dtStartTimestampUTC.Year == dtInstanceDate.Year &&
                            dtStartTimestampUTC.Month == dtInstanceDate.Month &&
                            dtStartTimestampUTC.Day == dtInstanceDate.Day)
                        {
                            bTotalReplace = true;
                        }
                    }
                };
            }

            // Only recurring events reach either write; modifiedHH gets the current local time
            // converted through Events.ToDateTime with its second argument true.
            if (!string.IsNullOrWhiteSpace(sRRULE))
            {
                // update new rrule
                if (!bTotalReplace)
                {
                    Dictionary<string, object> dictEventUpdates = new Dictionary<string, object>();
                    DateTime dt = DateTime.Now;
                    dictEventUpdates["rrule"] = sRRULE;
                    dictEventUpdates["modifiedHH"] = Events.ToDateTime(dt, true);
                    Events.UpdateRecord(lEventID, dictEventUpdates);
                }
                else
                {
                    // Total replacement removes the master row; the internal-event deletion and
                    // CreateInternalEvent call below still run with its id.
                    Events.DeleteRecord(lEventID);
                }
            }

            // Existing internal events are dropped after the master row is changed, so the
            // regeneration below starts from an empty set for this event.
            DeleteInternalEventByEventID(lEventID);

            // create new master instance
            // this will create the ancestors too
            CreateInternalEvent(lEventID, DateTime.MinValue, dtInstanceDate);
        }

        /// <summary>
        /// Returns the first entry of Tables whose GetRecordType equals recordType, or null when
        /// none does; RestoreDeletedRecords relies on that null to report zero.
        /// </summary>
        public BaseTable GetTable(BaseTable.RecordType recordType)
        {
            BaseTable baseTable = null;

            foreach (BaseTable table in Tables)
            {
                if (table.GetRecordType() == recordType)
                {
                    baseTable = table;
                    break;
                }
            }

            return baseTable;
        }

        /// <summary>
        /// Returns the _id of the first internal event of master event lEventID, with startUTC as
        /// the sort column, or -1. When none exists and bCreateIfNeeded is true, internal events
        /// are generated and the identical query runs once more; if that still finds nothing, -1 is
        /// returned.
        /// </summary>
        public long GetFirstInternalEventID(long lEventID, bool bCreateIfNeeded = true)
        {
            long lID = -1;

            string[] columns = new string[] { "_id" };
            // The master id is passed as a bound string argument rather than concatenated into the
            // SQL.
            string sSelection = "master_id=?";
            List<string> argsSelection = new List<string>();
            argsSelection.Add(lEventID.ToString());

            using (DataTable tableInternalEvents = InternalEvents.GetRecords(columns, sSelection, argsSelection.ToArray(), "startUTC", null, 1, 0))
            {
                if (tableInternalEvents != null && tableInternalEvents.Rows.Count > 0)
                {
                    // Column 0 is _id, the only requested column; the cast assumes a non-NULL
                    // integer value.
                    lID = (long)tableInternalEvents.Rows[0][0];
                }
            }

            if (lID == -1)
            {
                if (bCreateIfNeeded)
                {
                    Log.d(TAG, "GetFirstInternalEventID(" + lEventID + ")) Creating internal event");

                    // Generation gets DateTime.MinValue and one month after the current local time
                    // as its date arguments.
                    CreateInternalEvent(lEventID, DateTime.MinValue, DateTime.Now.AddMonths(1));

                    using (DataTable tableInternalEvents = InternalEvents.GetRecords(columns, sSelection, argsSelection.ToArray(), "startUTC", null, 1, 0))
                    {
                        if (tableInternalEvents != null && tableInternalEvents.Rows.Count > 0)
                        {
                            lID = (long)tableInternalEvents.Rows[0][0];
                        }
                    }
                }
            }

            return lID;
        }
        
        /// <summary>
        /// Convenience overload that discards the matched full name.
        /// </summary>
        public List<long> FindContact(string sName, string sPhone, string sEmail)
        {
            string sNameActual = null;

            return FindContact(sName, sPhone, sEmail, out sNameActual);
        }

        /// <summary>
        /// Finds contact autoid values matching the supplied name, phone or email, after trimming
        /// inputs and treating blank ones as absent. Supplied criteria are ANDed, and within each
        /// criterion several columns are ORed. Exact name matches come first in the returned list,
        /// and sNameActual receives a matched full name for callers that correct capitalization.
        /// With no criterion, an empty list and an empty name are returned without a query.
        /// </summary>
        public List<long> FindContact(string sName, string sPhone, string sEmail, out string sNameActual)
        {
            List<long> lstContacts = new List<long>();
            // Holds name parts indexed by Contacts.NameParts; its values are used only when at
            // least five parts come back.
            string[] sNames = null; // use SplitFullName
            string sFirst = null;
            string sLast = null;
            string sSelection = null;
            List<string> sArgsSelection = null;
            string[] sColumns = { "autoid", "fullName", "displayText", "firstName", "lastName" };

            List<long> lstPreferredContacts = new List<long>();
            int iMatches = 0;
            // True when exactly one of the First and Last parts is nonempty; that single part is
            // then matched against either name column while the other column must be empty.
            bool bOrderMatters = false;
            string sLikeMatch = null;
            int i = 0;

            // Assigned up front so the out parameter has a value on every path, including the path
            // with no criterion.
            sNameActual = "";

            if (sName != null)
                sName = sName.Trim();

            if (sPhone != null)
                sPhone = sPhone.Trim();

            if (sEmail != null)
                sEmail = sEmail.Trim();

            if (sName != null && sName.Length == 0)
                sName = null;

            if (sPhone != null && sPhone.Length == 0)
                sPhone = null;

            if (sEmail != null && sEmail.Length == 0)
                sEmail = null;

            // When all three inputs are absent no WHERE clause is built and the empty list is
            // returned.
            if (sName != null || sPhone != null || sEmail != null)
            {
                sArgsSelection = new List<string>();

                if (sName != null)
                {
                    sNames = Contacts.SplitFullName(sName);
                    // Indexing by NameParts needs at least five elements. On a shorter or null
                    // result, sFirst and sLast stay null, and none of the extra name clauses below
                    // are added.
                    if (sNames != null && sNames.Length >= 5)
                    {
                        sFirst = sNames[(int)Contacts.NameParts.First];
                        sLast = sNames[(int)Contacts.NameParts.Last];

                        int iNames = 0;
                        if (sLast != null && sLast.Length > 0)
                            ++iNames;
                        if (sFirst != null && sFirst.Length > 0)
                            ++iNames;

                        // Example: if First is empty and Last holds a word, iNames is 1, order
                        // matters, and sLikeMatch is that word. With both parts filled, iNames is
                        // 2 and both columns must match.
                        bOrderMatters = (iNames == 1);
                        if (bOrderMatters)
                            sLikeMatch = (sLast != null && sLast.Length > 0) ? sLast : sFirst;
                    }

                    // SQLite LIKE without wildcards compares whole values case-insensitively for
                    // ASCII text, so these clauses act as case-insensitive equality unless the
                    // name itself contains % or _. companyName uses =, which follows the column's
                    // collation instead.
                    sSelection = "(displayText LIKE ? OR " +          // matches last, first as displayed (exact match)
                                 "fullName LIKE ? OR " +              // matches first, (middle), last (exact match)
                                 "(firstName || ' ' || lastName) LIKE ? OR " +     // matches first, last which will drop the middle (exact match)
                                 "(nickname || ' ' || lastName) LIKE ? OR " +      // matches nickname, last (exact match)
                                 "nickname LIKE ? OR " +              // matches nickname (exact)
                                 "firstName LIKE ? OR " +             // matched first name like (exact)
                                 "companyName=?";                      // company exact

                    // One argument per placeholder above and in the same order; all seven bind the
                    // trimmed name.
                    sArgsSelection.Add(sName);
                    sArgsSelection.Add(sName);
                    sArgsSelection.Add(sName);
                    sArgsSelection.Add(sName);
                    sArgsSelection.Add(sName);
                    sArgsSelection.Add(sName);
                    sArgsSelection.Add(sName);

                    // Both parts are non-null only after a successful split. When both are empty
                    // strings, iNames is 0 and order does not matter, so the else branch binds
                    // empty strings to both columns.
                    if (sFirst != null && sLast != null)
                    {
                        if (bOrderMatters)
                        {
                            sSelection += " OR (lastName LIKE ? AND length(firstName)=0)";
                            sArgsSelection.Add(sLikeMatch);
                            sSelection += " OR (length(lastName)=0 AND firstName LIKE ?)";
                            sArgsSelection.Add(sLikeMatch);

                        }
                        else
                        {
                            sSelection += " OR (lastName LIKE ? AND firstName LIKE ?)";
                            sArgsSelection.Add(sLast);
                            sArgsSelection.Add(sFirst);
                        }

                        // Substring matching on both parts is added only when the name is the sole
                        // criterion and both parts are nonempty. Example: sFirst "Jo" and sLast
                        // "Smi" bind "%Smi%" and "%Jo%".
                        if (sPhone == null && sEmail == null &&
                            sFirst != null && sFirst.Length > 0 &&
                            sLast != null && sLast.Length > 0) // last like %last% AND first like %first%
                        {
                            sSelection += " OR (lastName LIKE ? AND firstName LIKE ?)";
                            sArgsSelection.Add("%" + sLast + "%");
                            sArgsSelection.Add("%" + sFirst + "%");
                        }


                    }
                    else if (sLast != null)
                    {
                        // Reached when sLast is set but sFirst is null; the next branch covers the
                        // reverse.
                        sSelection += " OR (lastName LIKE ?)";
                        sArgsSelection.Add(sLast);
                    }
                    else if (sFirst != null)
                    {
                        sSelection += " OR (firstName LIKE ?)";
                        sArgsSelection.Add(sFirst);
                    }

                    // Closes the parenthesis opened at the start of the name block, so the phone
                    // and email blocks are ANDed with the whole OR group.
                    sSelection += ")";
                }

                if (sPhone != null)
                {
                    // Formatting characters become % wildcards, so stored numbers with other
                    // punctuation between the digit groups still match. Example: "(555) 123-4567"
                    // becomes "%555%%123%4567".
                    sPhone = sPhone.Replace("(", "%");
                    sPhone = sPhone.Replace(")", "%");
                    sPhone = sPhone.Replace("-", "%");
                    sPhone = sPhone.Replace(" ", "%");

                    // Joins with AND when a name block exists; when phone is the first criterion,
                    // sSelection starts empty instead.
                    if (sSelection != null && sSelection.Length > 0)
                        sSelection += " AND ";
                    if (sSelection == null)
                        sSelection = "";

                    sSelection += "(";

                    // The ten phone columns, named by GetPhoneValue(1) through GetPhoneValue(10),
                    // are ORed and each is bound to the same pattern, so the loop count and the
                    // number of added arguments stay equal.
                    for (i = 0; i < 10; i++)
                    {
                        if (i > 0)
                            sSelection += " OR ";
                        sSelection += QuaviRex.Database.Contacts.Fields.GetPhoneValue(i + 1) + " LIKE ?";
                        sArgsSelection.Add(sPhone);
                    }

                    sSelection += ")";
                }

                if (sEmail != null)
                {
                    if (sSelection != null && sSelection.Length > 0)
                        sSelection += " AND ";
                    if (sSelection == null)
                        sSelection = "";

                    sSelection += "(";

                    // Same pattern for three email columns. The address gets no added wildcards,
                    // so it is a whole-value LIKE comparison that ignores ASCII case.
                    for (i = 0; i < 3; i++)
                    {
                        if (i > 0)
                            sSelection += " OR ";
                        sSelection += QuaviRex.Database.Contacts.Fields.GetEmailValue(i + 1) + " LIKE ?";
                        sArgsSelection.Add(sEmail);
                    }

                    sSelection += ")";
                }

                bool bActualNameExactMatch = false;
                // Only the five columns in sColumns are read, so rows are addressed by position: 0
                // autoid, 1 fullName, 2 displayText, 3 firstName, 4 lastName.
                using (DataTable tableContacts = Contacts.GetRecords(sColumns, sSelection, sArgsSelection.ToArray(), null))
                {
                    if (tableContacts != null && tableContacts.Rows.Count > 0)
                    {
                        foreach (DataRow contact in tableContacts.Rows)
                        {
                            string sCNN_First = contact[3] as string;
                            string sCNN_Last = contact[4] as string;
                            string sFullName = contact[1] as string;
                            string sDisplayName = contact[2] as string;
                            bool bIsExactMatch = false;

                            // A row is exact when fullName, displayText or "first last" equals the
                            // searched name under invariant, case-insensitive comparison. With no
                            // name supplied, sName is null and no row counts as exact.
                            if ((sFullName != null && sFullName.Equals(sName, StringComparison.InvariantCultureIgnoreCase)) ||
                                (sDisplayName != null && sDisplayName.Equals(sName, StringComparison.InvariantCultureIgnoreCase)) ||
                                (sCNN_First != null && sCNN_Last != null && (sCNN_First + " " + sCNN_Last).Equals(sName, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                bIsExactMatch = true;
                            }

                            // The first row's full name becomes the fallback result when no row is
                            // exact.
                            if (string.IsNullOrWhiteSpace(sNameActual))
                                sNameActual = sFullName;

                            // Case-sensitive check: if the chosen full name ever equals the input
                            // exactly, the input itself is returned as sNameActual after the loop.
                            if (string.Equals(sNameActual, sName))
                                bActualNameExactMatch = true;

                            // right now, better to have a case-insensitive match over a close, case-sensitive match
                            // future, might consider searching with collation, then case-insensitive

                            if (bIsExactMatch)
                            {
                                // Exact matches are inserted at the front, so among several exact
                                // matches the later rows come first, and the other rows keep query
                                // order after them. Each exact match also replaces sNameActual
                                // with its full name.
                                lstPreferredContacts.Insert(0, (long)contact[0]);
                                sNameActual = sFullName;
                            }
                            else
                            {
                                lstPreferredContacts.Add((long)contact[0]);
                            }


                        }
                    }

                    // Restores the caller's spelling whenever it matched a chosen full name
                    // exactly, overriding any later exact match that differs in capitalization.
                    if (bActualNameExactMatch)
                        sNameActual = sName;
                }

                Log.d(TAG, "findContact(" + sName + ", " + sPhone + ", " + sEmail + ") had multiple potential matches (" + lstPreferredContacts.Count + ")");

                // Any returned row ends the search; relaxation happens only when the combined
                // query found nothing.
                if (lstPreferredContacts.Count > 0)
                {
                    lstContacts.AddRange(lstPreferredContacts);
                }
                else
                {
                    // relax search parameters
                    if (sName != null)
                        ++iMatches;
                    if (sPhone != null)
                        ++iMatches;
                    if (sEmail != null)
                        ++iMatches;
                    // With two or more criteria, each is retried alone in the order name, email,
                    // phone, stopping at the first that finds a contact. Each recursive call has a
                    // single criterion, so it cannot recurse further. The phone passed on is
                    // already wildcarded, and a second substitution leaves it unchanged because %
                    // is not replaced. sNameActual comes from the last attempt made.
                    if (iMatches > 1)
                    {
                        // order preference: name, followed by email, followed by phone
                        if ((lstContacts == null || lstContacts.Count == 0) && sName != null)
                            lstContacts = FindContact(sName, null, null, out sNameActual);
                        if ((lstContacts == null || lstContacts.Count == 0) && sEmail != null)
                            lstContacts = FindContact(null, null, sEmail, out sNameActual);
                        if ((lstContacts == null || lstContacts.Count == 0) && sPhone != null)
                            lstContacts = FindContact(null, sPhone, null, out sNameActual);
                    }
                }
            }

            return lstContacts;
        }

        /// <summary>
        /// Overload with no caches and bAllContacts true, so every named entry is looked up again
        /// by name.
        /// </summary>
        public bool ResolveContacts(string sContactNames, string sContactIds, out string sContactNameResult, out string sContactIdResult)
        {
            return ResolveContacts(sContactNames, sContactIds, out sContactNameResult, out sContactIdResult, null, null, true);
        }

        /// <summary>
        /// Matches a semicolon list of contact names to contact ids and builds new name and id
        /// lists. Returns false for blank input. Otherwise it returns true when any step assigned
        /// or cleared an id, unless the resulting id string equals the input and no name variant or
        /// stored spelling was used. dictionaryNameToID caches upper-cased names across calls, with
        /// 0 recording a failed search; dictionaryExistingIds, when given, holds the ids that still
        /// exist.
        /// </summary>
        public bool ResolveContacts(string sContactNames, string sContactIds, out string sContactNameResult, out string sContactIdResult, Dictionary<string, long> dictionaryNameToID, Dictionary<long, bool> dictionaryExistingIds, bool bAllContacts)
        {
            // attempt to resolve contacts that are unclassified
            // if a name is not found, then one will not be created

            if (string.IsNullOrWhiteSpace(sContactNames))
            {
                sContactIdResult = "";
                sContactNameResult = "";
                return false;
            }

            bool bReturn = false;

            bool bPerfectMatch = false;

            List<string> sContactNamesList = BaseTable.ToList(sContactNames, ';');
            List<string> sContactIdsList = BaseTable.ToList(sContactIds, ';');

            int iContacts = 0;
            int iContactIds = 0;
            int i = 0;

            sContactIdResult = "";
            sContactNameResult = "";

            iContacts = sContactNamesList != null ? sContactNamesList.Count : 0;
            iContactIds = sContactIdsList != null ? sContactIdsList.Count : 0;

            for (i = 0; i < iContacts; i++)
            {
                List<string> sContactNamesToTry = new List<string>();

                string sTryName = sContactNamesList[i];
                // Ids pair with names by position; an id list shorter than the name list gives
                // empty ids to the extra names.
                string sId = (i < iContactIds) ? sContactIdsList[i] : "";

                int iOriginalNameLevel = 0;                

                sContactNamesToTry.Add(sTryName);

                // Candidates are tried in list order, and the index of the one that matches
                // (iOriginalNameLevel) decides which spelling goes into the result. Runs of spaces
                // collapse to one, so "Ann  Lee" adds "Ann Lee".
                if (sTryName != null && sTryName.IndexOf("  ") >= 0)
                {
                    string s = sTryName;

                    // collapse spaces
                    while (s.IndexOf("  ") >= 0)
                        s = s.Replace("  ", " ");

                    if (!sContactNamesToTry.Contains(s))
                        sContactNamesToTry.Add(s);
                }

                // Parts come from the original string, not the collapsed one. Each branch below
                // moves one misplaced part and adds the rebuilt full name as another candidate;
                // only the first branch whose test holds runs.
                string[] sNames = Contacts.SplitFullName(sTryName);

                if (sNames != null && sNames.Length >= 5)
                {
                    // A suffix-like word in the First slot, with no suffix or prefix parsed, is
                    // moved to Suffix. Middle then moves to First and Middle is cleared.
                    if (Contacts.IsSuffix(sNames[(int)Contacts.NameParts.First]) &&
                        string.IsNullOrWhiteSpace(sNames[(int)Contacts.NameParts.Suffix]) &&
                        string.IsNullOrWhiteSpace(sNames[(int)Contacts.NameParts.Prefix]))
                    {
                        sNames[(int)Contacts.NameParts.Suffix] = sNames[(int)Contacts.NameParts.First];
                        sNames[(int)Contacts.NameParts.First] = sNames[(int)Contacts.NameParts.Middle];
                        sNames[(int)Contacts.NameParts.Middle] = "";

                        string sReorganize = Contacts.CreateFullName(sNames[(int)Contacts.NameParts.First], sNames[(int)Contacts.NameParts.Middle],
                            sNames[(int)Contacts.NameParts.Last], sNames[(int)Contacts.NameParts.Prefix], sNames[(int)Contacts.NameParts.Suffix]);

                        if (!sContactNamesToTry.Contains(sReorganize))
                            sContactNamesToTry.Add(sReorganize);
                    }
                    else if (Contacts.IsPrefix(sNames[(int)Contacts.NameParts.Last]))
                    {
                        // A prefix-like word in the Last slot becomes the prefix, Middle moves
                        // into Last, and Middle is cleared.
                        sNames[(int)Contacts.NameParts.Prefix] = sNames[(int)Contacts.NameParts.Last];
                        sNames[(int)Contacts.NameParts.Last] = sNames[(int)Contacts.NameParts.Middle];
                        sNames[(int)Contacts.NameParts.Middle] = "";

                        string sReorganize = Contacts.CreateFullName(sNames[(int)Contacts.NameParts.First], sNames[(int)Contacts.NameParts.Middle],
                            sNames[(int)Contacts.NameParts.Last], sNames[(int)Contacts.NameParts.Prefix], sNames[(int)Contacts.NameParts.Suffix]);

                        if (!sContactNamesToTry.Contains(sReorganize))
                            sContactNamesToTry.Add(sReorganize);
                    }
                    else if (!string.IsNullOrWhiteSpace(sNames[(int)Contacts.NameParts.Prefix]) &&
                             string.IsNullOrWhiteSpace(sNames[(int)Contacts.NameParts.Suffix])) // middle names can just be part of first
                    {
                        // A parsed prefix with no suffix is retried as a suffix, leaving the other
                        // parts in place.
                        sNames[(int)Contacts.NameParts.Suffix] = sNames[(int)Contacts.NameParts.Prefix];
                        sNames[(int)Contacts.NameParts.Prefix] = "";

                        string sReorganize = Contacts.CreateFullName(sNames[(int)Contacts.NameParts.First], sNames[(int)Contacts.NameParts.Middle],
                            sNames[(int)Contacts.NameParts.Last], sNames[(int)Contacts.NameParts.Prefix], sNames[(int)Contacts.NameParts.Suffix]);

                        if (!sContactNamesToTry.Contains(sReorganize))
                            sContactNamesToTry.Add(sReorganize);
                    }
                }

                // When a set of existing ids is given, an id that parses but is missing from it is
                // cleared and forces a true result. Ids that do not parse are left for the steps
                // below.
                if (dictionaryExistingIds != null)
                {
                    // validate id
                    long lID = 0;
                    if (long.TryParse(sId, out lID))
                    {
                        // look for missing contact
                        if (dictionaryExistingIds != null && !dictionaryExistingIds.ContainsKey(lID))
                        {
                            // missing contact, reset
                            sId = "";
                            bReturn = true; // return true, because the original event or task contact had been deleted
                        }
                    }
                }

                // Blank names are not resolved; their id, as validated above, passes through to
                // the id result unchanged.
                if (!string.IsNullOrWhiteSpace(sTryName))
                {
                    bool bExactName = false;
                    if (sTryName.StartsWith("'") && sTryName.EndsWith("'"))
                        bExactName = true;

                    if (bAllContacts)
                        bExactName = true;

                    // Resolution runs when the id is empty or "0", when the name is quoted, or
                    // always when bAllContacts is true. Otherwise the existing id is kept and no
                    // name is appended, so sContactNameResult can hold fewer entries than the id
                    // result.
                    if (string.IsNullOrWhiteSpace(sId) || sId.Equals("0") || bExactName)
                    {
                        sTryName = sTryName.Trim();
                        // A name wrapped in single quotes is searched without its quotes.
                        if (sTryName.StartsWith("'") && sTryName.EndsWith("'"))
                            sTryName = sTryName.Substring(1, sTryName.Length - 2);

                        bool bFound = false;
                        long lID = 0;

                        // The cache is looked up with upper-cased candidates. iOriginalNameLevel
                        // ends at the index of the first hit, or is reset to 0 when nothing hits.
                        // A cached 0 is not greater than zero, so it falls through to a fresh
                        // search below.
                        if (dictionaryNameToID != null)
                        {
                            iOriginalNameLevel = 0;
                            foreach (string sName in sContactNamesToTry)
                            {
                                if (dictionaryNameToID.ContainsKey(sName.ToUpper()))
                                {
                                    lID = dictionaryNameToID[sName.ToUpper()];
                                    break;
                                }
                                ++iOriginalNameLevel;
                            }

                            if (iOriginalNameLevel >= sContactNamesToTry.Count)
                                iOriginalNameLevel = 0;
                        }

                        if (lID > 0)
                        {
                            sId = lID.ToString();
                            bFound = true;

                            sTryName = sContactNamesToTry[iOriginalNameLevel];
                            // Matching through a variant rather than the original name marks the
                            // result as changed even if the id list comes out equal.
                            if (iOriginalNameLevel > 0)
                                bPerfectMatch = true;
                            // The name result starts with ';' and each entry ends with ';'; two
                            // names A and B give ";A;B;".
                            if (sContactNameResult.Length == 0)
                                sContactNameResult += ";";
                            sContactNameResult += sTryName + ";";
                        }
                        else if (bAllContacts == true && !string.IsNullOrEmpty(sId)) // it is set and doesn't match anything
                        {
                            // On a cache miss with bAllContacts, a given id is dropped before
                            // searching, so the entry's final id comes only from the search below
                            // and stays empty if that search fails.
                            sId = "";
                            bReturn = true;
                        }

                        if (!bFound)
                        {
                            string sNameActual = null;
                            // The trimmed, unquoted name is tried first. If it finds nothing,
                            // every candidate is tried in order, including the original untrimmed
                            // form.
                            List<long> lstContacts = FindContact(sTryName, null, null, out sNameActual);

                            if (lstContacts == null || lstContacts.Count == 0)
                            {
                                // keep trying, might return unexpected result
                                iOriginalNameLevel = 0;
                                foreach (string sName in sContactNamesToTry)
                                {
                                    lstContacts = FindContact(sName, null, null, out sNameActual);
                                    if (lstContacts != null && lstContacts.Count > 0)
                                        break;
                                    ++iOriginalNameLevel;
                                }

                                if (iOriginalNameLevel >= sContactNamesToTry.Count)
                                    iOriginalNameLevel = 0;
                            }

                            if (lstContacts != null && lstContacts.Count > 0)
                            {
                                // FindContact puts exact name matches first, so index 0 is an
                                // exact match whenever one exists.
                                lID = lstContacts[0]; // take first id, should be best alternative, since it can't decide otherwise

                                sId = lID.ToString();

                                string sOriginalName = sContactNamesToTry[iOriginalNameLevel];

                                // When FindContact reports a stored full name that differs from
                                // the candidate, for instance only in capitalization, that stored
                                // spelling goes to the result and the cache instead.
                                if (!string.Equals(sNameActual, sOriginalName) && !string.IsNullOrWhiteSpace(sNameActual))
                                {
                                    // find with different capitalization
                                    sOriginalName = sNameActual;
                                }

                                if (dictionaryNameToID != null)
                                {
                                    // Caching under the upper-cased name lets later entries with
                                    // the same name skip the query.
                                    dictionaryNameToID[sOriginalName.ToUpper()] = lID;
                                }

                                if (sContactNameResult.Length == 0)
                                    sContactNameResult += ";";
                                sContactNameResult += sOriginalName + ";";

                                // A variant match, or a case-sensitive difference between the
                                // searched name and the stored one, marks the result as changed.
                                if (iOriginalNameLevel > 0 ||
                                    !string.Equals(sTryName, sNameActual))
                                {
                                    bReturn = true;
                                    bPerfectMatch = true;
                                }
                            }
                            else
                            {
                                // A failed search is cached as 0, and the name is kept as the
                                // unquoted, trimmed input.
                                if (dictionaryNameToID != null)
                                {
                                    dictionaryNameToID[sTryName.ToUpper()] = 0;
                                }

                                if (bAllContacts && !string.IsNullOrWhiteSpace(sId)) // it is set and doesn't match anything
                                {
                                    sId = "";
                                    bReturn = true;
                                }

                                if (sContactNameResult.Length == 0)
                                    sContactNameResult += ";";
                                sContactNameResult += sTryName + ";";
                            }
                        }

                        // Any assigned id counts as a change here; the check after the loop turns
                        // this back to false when nothing actually differs.
                        if (!string.IsNullOrWhiteSpace(sId))
                            bReturn = true;
                    }
                }

                // Every name entry appends exactly one id slot, empty when unresolved, so
                // positions are kept: names "A;B" resolving to 12 and to nothing give ";12;;".
                if (sContactIdResult.Length == 0)
                    sContactIdResult = ";";

                sContactIdResult += sId + ";";
            }

            // The input is compared case-insensitively with the built string. Because the result
            // begins with ';', an input without that leading separator never counts as unchanged.
            if (bReturn && string.Equals(sContactIds, sContactIdResult, StringComparison.InvariantCultureIgnoreCase))
            {
                // unchanged
                if (!bPerfectMatch)
                    bReturn = false; // id not changed, and names have correct capitalization
            }

            return bReturn;
        }

        /// <summary>
        /// Passes the cutoff to RemoveRecordsMarkedDeleted on each entry of Tables that reports a
        /// nonblank deleted field name; tables without one are skipped.
        /// </summary>
        public void CleanDeletedRecords(DateTime dtDeletedDateAndOlder)
        {
            Log.d(TAG, "CleanDeletedRecords(" + dtDeletedDateAndOlder + ")");

            // go through all supported tables
            foreach (BaseTable table in Tables)
            {
                // to be extra safe, make sure this is a table with a deleted field
                if (!string.IsNullOrWhiteSpace(table.GetDeletedField()))
                {
                    table.RemoveRecordsMarkedDeleted(dtDeletedDateAndOlder);
                }
            }
        }

        /// <summary>
        /// Delegates to the table registered for recordType and returns its restored-row count, or
        /// 0 when no table has that type.
        /// </summary>
        public int RestoreDeletedRecords(BaseTable.RecordType recordType, DateTime dtDeleteTimeAndLater, long lUserID, bool bIncludeUnassigned)
        {
            int iCount = 0; // return count of restored records

            BaseTable table = GetTable(recordType);

            if (table != null)
            {
                iCount = table.RestoreDeletedRecords(dtDeleteTimeAndLater, lUserID, bIncludeUnassigned);
            }

            return iCount;
        }

        /// <summary>
        /// Builds a task field dictionary from event lID, or returns null when the event row is
        /// missing. Text, location, contact, category, note and private values are copied as
        /// stored, and the two dates are reduced to calendar days.
        /// </summary>
        public Dictionary<string, object> EventToTask(long lID)
        {
            Dictionary<string, object> recordTask = null;
            using (DataTable tableEvents = Events.GetRecord(lID))
            {
                if (tableEvents != null && tableEvents.Rows.Count > 0)
                {
                    DataRow drEvent = tableEvents.Rows[0];
                    recordTask = new Dictionary<string, object>();

                    // Both columns are unboxed as long, so NULL values would throw; 0 is treated
                    // as no date.
                    long lStartTimestampUTC = (long)drEvent["startTimestampUTC"];
                    long lEndTimestampUTC = (long)drEvent["endTimestampUTC"];

                    DateTime dtStartDate = DateTime.MinValue;
                    DateTime dtStartTimestamp = DateTime.MinValue;
                    // The task start date comes from the event start, and the task startTimestamp
                    // comes from the event end. A missing one copies the other, and when both are
                    // missing, today at 12:00 UTC is used.
                    if (lStartTimestampUTC != 0)
                        dtStartDate = Events.ToDateTime(lStartTimestampUTC);
                    if (lEndTimestampUTC != 0)
                        dtStartTimestamp = Events.ToDateTime(lEndTimestampUTC);
                    if (dtStartDate == DateTime.MinValue && dtStartTimestamp != DateTime.MinValue)
                        dtStartDate = dtStartTimestamp;
                    if (dtStartTimestamp == DateTime.MinValue && dtStartDate != DateTime.MinValue)
                        dtStartTimestamp = dtStartDate;
                    if (dtStartDate == DateTime.MinValue && dtStartTimestamp == DateTime.MinValue)
                    {
                        DateTime dt = DateTime.Now;
                        dtStartDate = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                        dtStartTimestamp = dtStartDate;
                    }
                    // Each value is converted to local time, and only its local calendar day is
                    // kept, stamped at 12:00 with Kind Utc. Example: 02:00 UTC seen in a zone five
                    // hours behind UTC is 21:00 on the previous local day, so that previous day at
                    // noon is stored.
                    dtStartDate = dtStartDate.ToLocalTime();
                    dtStartTimestamp = dtStartTimestamp.ToLocalTime();

                    dtStartDate = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                    dtStartTimestamp = new DateTime(dtStartTimestamp.Year, dtStartTimestamp.Month, dtStartTimestamp.Day, 12, 0, 0, 0, DateTimeKind.Utc);

                    recordTask["subject"] = drEvent["subject"];
                    recordTask["location"] = drEvent["location"];
                    recordTask["locCity"] = drEvent["locCity"];
                    recordTask["locCompany"] = drEvent["locCompany"];
                    recordTask["locCountry"] = drEvent["locCountry"];
                    recordTask["locLat"] = drEvent["locLat"];
                    recordTask["locLong"] = drEvent["locLong"];
                    recordTask["locName"] = drEvent["locName"];
                    recordTask["locState"] = drEvent["locState"];
                    recordTask["locStreet"] = drEvent["locStreet"];
                    recordTask["locZip"] = drEvent["locZip"];
                    recordTask["multiContactNames"] = drEvent["multiContactNames"];
                    recordTask["multiContactIds"] = drEvent["multiContactIds"];
                    recordTask["clxcategory"] = drEvent["clxcategory"];
                    recordTask["multiCategory"] = drEvent["multiCategory"];
                    recordTask["note"] = drEvent["note"];
                    recordTask["private"] = drEvent["private"];
                    
                    // Both values are stored through Events.ToDateTime with its second argument
                    // true.
                    recordTask["startDate2"] = Events.ToDateTime(dtStartDate, true);
                    recordTask["startTimestamp"] = Events.ToDateTime(dtStartTimestamp, true);
                }
            }
            return recordTask;
        }

        /// <summary>
        /// Builds a task dictionary for an internal event, starting from its master event or from
        /// an empty dictionary when the master is gone. A missing master therefore gives just the
        /// two date keys for rows with a rule and an empty dictionary otherwise. Returns null only
        /// when the internal event row itself is missing.
        /// </summary>
        public Dictionary<string, object> InternalEventToTask(long lID)
        {
            Dictionary<string, object> recordTask = null;
            using (DataTable tableIE = InternalEvents.GetRecord(lID))
            {
                if (tableIE != null && tableIE.Rows.Count > 0)
                {
                    DataRow drIE = tableIE.Rows[0];
                    long lMasterID = (long)drIE["master_id"];
                    recordTask = EventToTask(lMasterID);
                    if (recordTask == null)
                        recordTask = new Dictionary<string, object>();

                    // if no rrule, use master event data
                    if (!string.IsNullOrWhiteSpace(drIE["rrule"] as String))
                    {
                        // Occurrence dates from this row's startUTC and endUTC replace the
                        // master's, using the same fallbacks and noon-UTC day normalization as
                        // EventToTask.
                        long lStartUTC = (long)drIE["startUTC"];
                        long lEndUTC = (long)drIE["endUTC"];

                        DateTime dtStartDate = DateTime.MinValue;
                        DateTime dtStartTimestamp = DateTime.MinValue;
                        if (lStartUTC != 0)
                            dtStartDate = InternalEvents.ToDateTime(lStartUTC);
                        if (lEndUTC != 0)
                            dtStartTimestamp = InternalEvents.ToDateTime(lEndUTC);
                        if (dtStartDate == DateTime.MinValue && dtStartTimestamp != DateTime.MinValue)
                            dtStartDate = dtStartTimestamp;
                        if (dtStartTimestamp == DateTime.MinValue && dtStartDate != DateTime.MinValue)
                            dtStartTimestamp = dtStartDate;
                        if (dtStartDate == DateTime.MinValue && dtStartTimestamp == DateTime.MinValue)
                        {
                            DateTime dt = DateTime.Now;
                            dtStartDate = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                            dtStartTimestamp = dtStartDate;
                        }
                        dtStartDate = dtStartDate.ToLocalTime();
                        dtStartTimestamp = dtStartTimestamp.ToLocalTime();

                        dtStartDate = new DateTime(dtStartDate.Year, dtStartDate.Month, dtStartDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                        dtStartTimestamp = new DateTime(dtStartTimestamp.Year, dtStartTimestamp.Month, dtStartTimestamp.Day, 12, 0, 0, 0, DateTimeKind.Utc);

                        recordTask["startDate2"] = InternalEvents.ToDateTime(dtStartDate, true);
                        recordTask["startTimestamp"] = InternalEvents.ToDateTime(dtStartTimestamp, true);
                    }
                }
            }
            return recordTask;
        }

        /// <summary>
        /// Builds an event dictionary from task lID, or returns null when the task is missing. The
        /// task's start date and start timestamp become the event start and end, with no local-day
        /// normalization, and the event is marked all-day with busy status 0.
        /// </summary>
        public Dictionary<string, object> TaskToEvent(long lID)
        {
            Dictionary<string, object> recordEvent = null;
            using (DataTable tableTask = Tasks.GetRecord(lID))
            {
                if (tableTask != null && tableTask.Rows.Count > 0)
                {
                    DataRow drTask = tableTask.Rows[0];
                    recordEvent = new Dictionary<string, object>();

                    long lStartDate2 = (long)drTask["startDate2"];
                    long lStartTimestamp = (long)drTask["startTimestamp"];

                    DateTime dtStartTimestampUTC = DateTime.MinValue;
                    DateTime dtEndTimestampUTC = DateTime.MinValue;

                    if (lStartDate2 != 0)
                        dtStartTimestampUTC = Tasks.ToDateTime(lStartDate2);
                    if (lStartTimestamp != 0)
                        dtEndTimestampUTC = Tasks.ToDateTime(lStartTimestamp);

                    // If only one date is set, both ends use it; with neither, the event is a
                    // zero-length span at today's 12:00 UTC.
                    if (dtStartTimestampUTC == DateTime.MinValue && dtEndTimestampUTC != DateTime.MinValue)
                        dtStartTimestampUTC = dtEndTimestampUTC;
                    if (dtEndTimestampUTC == DateTime.MinValue && dtStartTimestampUTC != DateTime.MinValue)
                        dtEndTimestampUTC = dtStartTimestampUTC;
                    if (dtStartTimestampUTC == DateTime.MinValue && dtEndTimestampUTC == DateTime.MinValue)
                    {
                        DateTime dt = DateTime.Now;
                        dtStartTimestampUTC = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                        dtEndTimestampUTC = dtStartTimestampUTC;
                    }

                    recordEvent["subject"] = drTask["subject"];
                    recordEvent["location"] = drTask["location"];
                    recordEvent["locCity"] = drTask["locCity"];
                    recordEvent["locCompany"] = drTask["locCompany"];
                    recordEvent["locCountry"] = drTask["locCountry"];
                    recordEvent["locLat"] = drTask["locLat"];
                    recordEvent["locLong"] = drTask["locLong"];
                    recordEvent["locName"] = drTask["locName"];
                    recordEvent["locState"] = drTask["locState"];
                    recordEvent["locStreet"] = drTask["locStreet"];
                    recordEvent["locZip"] = drTask["locZip"];
                    recordEvent["multiContactNames"] = drTask["multiContactNames"];
                    recordEvent["multiContactIds"] = drTask["multiContactIds"];
                    recordEvent["clxcategory"] = drTask["clxcategory"];
                    recordEvent["multiCategory"] = drTask["multiCategory"];
                    recordEvent["note"] = drTask["note"];
                    recordEvent["private"] = drTask["private"];
                    
                    recordEvent["startTimestampUTC"] = Events.ToDateTime(dtStartTimestampUTC, true);
                    recordEvent["endTimestampUTC"] = Events.ToDateTime(dtEndTimestampUTC, true);
                    recordEvent["allDay"] = 1L;
                    recordEvent["busyStatus"] = 0L;
                }
            }
            return recordEvent;
        }

        /// <summary>
        /// Builds an all-day event dictionary from deal lID spanning its open date to its close
        /// date, or returns null when the deal is missing.
        /// </summary>
        public Dictionary<string, object> DealToEvent(long lID)
        {
            Dictionary<string, object> recordEvent = null;
            using (DataTable tableDeal = Deals.GetRecord(lID))
            {
                if (tableDeal != null && tableDeal.Rows.Count > 0)
                {
                    DataRow drDeal = tableDeal.Rows[0];
                    recordEvent = new Dictionary<string, object>();

                    long lOpenDate = (long)drDeal["openDate"];
                    // An actual close date of 0 falls back to the estimated close date. For
                    // example, an open date with both close dates 0 gives a zero-length event at
                    // the open date.
                    long lCloseDate = (long)drDeal["actualCloseDate"];
                    if (lCloseDate == 0)
                        lCloseDate = (long)drDeal["estCloseDate"];

                    DateTime dtStartTimestampUTC = DateTime.MinValue;
                    DateTime dtEndTimestampUTC = DateTime.MinValue;

                    if (lOpenDate != 0)
                        dtStartTimestampUTC = Deals.ToDateTime(lOpenDate);
                    if (lCloseDate != 0)
                        dtEndTimestampUTC = Deals.ToDateTime(lCloseDate);
                    if (dtStartTimestampUTC == DateTime.MinValue && dtEndTimestampUTC != DateTime.MinValue)
                        dtStartTimestampUTC = dtEndTimestampUTC;
                    if (dtEndTimestampUTC == DateTime.MinValue && dtStartTimestampUTC != DateTime.MinValue)
                        dtEndTimestampUTC = dtStartTimestampUTC;
                    if (dtStartTimestampUTC == DateTime.MinValue && dtEndTimestampUTC == DateTime.MinValue)
                    {
                        DateTime dt = DateTime.Now;
                        dtStartTimestampUTC = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                        dtEndTimestampUTC = dtStartTimestampUTC;
                    }

                    recordEvent["subject"] = drDeal["subject"];
                    recordEvent["location"] = drDeal["location"];
                    recordEvent["locCity"] = drDeal["locCity"];
                    recordEvent["locCompany"] = drDeal["locCompany"];
                    recordEvent["locCountry"] = drDeal["locCountry"];
                    recordEvent["locLat"] = drDeal["locLat"];
                    recordEvent["locLong"] = drDeal["locLong"];
                    recordEvent["locName"] = drDeal["locName"];
                    recordEvent["locState"] = drDeal["locState"];
                    recordEvent["locStreet"] = drDeal["locStreet"];
                    recordEvent["locZip"] = drDeal["locZip"];
                    recordEvent["multiContactNames"] = drDeal["multiContactNames"];
                    recordEvent["multiContactIds"] = drDeal["multiContactIds"];
                    recordEvent["clxcategory"] = drDeal["clxcategory"];
                    recordEvent["multiCategory"] = drDeal["multiCategory"];
                    recordEvent["note"] = drDeal["note"];
                    recordEvent["private"] = drDeal["private"];
                    
                    recordEvent["startTimestampUTC"] = Events.ToDateTime(dtStartTimestampUTC, true);
                    recordEvent["endTimestampUTC"] = Events.ToDateTime(dtEndTimestampUTC, true);
                    recordEvent["allDay"] = 1L;
                    recordEvent["busyStatus"] = 0L;
                }
            }
            return recordEvent;
        }

        /// <summary>
        /// Returns the autoid and clxcategory of categories with specialCode 0 whose upper-cased
        /// names appear in no multi-category value of any table implementing ICategoryFields.
        /// </summary>
        public List<Dictionary<string, object>> GetUnusedCategories()
        {
            List<Dictionary<string, object>> lstCategories = new List<Dictionary<string, object>>();

            Dictionary<string, Dictionary<string, object>> dictCategories = new Dictionary<string, Dictionary<string, object>>(); // starts with all categories, removes those being used
            Dictionary<string, bool> dictUsedCategories = new Dictionary<string, bool>();

            using (DataTable tableCategories = Categories.GetRecords())
            {
                if (tableCategories != null && tableCategories.Rows.Count > 0)
                {
                    foreach (DataRow d in tableCategories.Rows)
                    {
                        // specialCode is unboxed as long, so it must be a non-NULL integer;
                        // categories with nonzero codes are never reported.
                        if ((int)(long)d["specialCode"] == 0) // no special codes
                        {
                            Dictionary<string, object> rowData = new Dictionary<string, object>();
                            rowData["autoid"] = d["autoid"];
                            rowData["clxcategory"] = d["clxcategory"];
                            // Keys are upper-cased so matching against record categories ignores
                            // case. Two categories that differ only by case share one key, and the
                            // later row wins.
                            string sNameKey = ((rowData["clxcategory"] as String)).ToUpper();
                            dictCategories[sNameKey] = rowData;
                        }
                    }
                }
            }

            // go through all supported tables
            foreach (BaseTable table in Tables)
            {
                ICategoryFields category = table as ICategoryFields;
                if (category != null)
                {
                    // DISTINCT in the column expression reads each distinct serialized category
                    // list once per table instead of once per record.
                    string[] scolumns = new string[] { "DISTINCT " + category.GetMultiCategoryField() };

                    using (DataTable tableDistinctCategories = table.GetRecords(scolumns, null, null, null))
                    {
                        if (tableDistinctCategories != null && tableDistinctCategories.Rows.Count > 0)
                        {
                            foreach (DataRow d in tableDistinctCategories.Rows)
                            {
                                String sCategoriesSerialized = d[0] as String;
                                if (!string.IsNullOrWhiteSpace(sCategoriesSerialized))
                                {
                                    // Stored lists are ';'-separated, and blank entries are
                                    // skipped before marking a name as used.
                                    List<string> sCategories = BaseTable.ToList(sCategoriesSerialized, ';');
                                    foreach (string sCategory in sCategories)
                                    {
                                        if (!string.IsNullOrWhiteSpace(sCategory))
                                        {
                                            dictUsedCategories[sCategory.ToUpper()] = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Output follows the dictionary's key enumeration, not any sort order.
            foreach (string sKey in dictCategories.Keys)
            {
                if (!dictUsedCategories.ContainsKey(sKey))
                    lstCategories.Add(dictCategories[sKey]);
            }

            return lstCategories;
        }

        /// <summary>
        /// Registers a collation named UNICODE on the open connection. The Microsoft.Data.Sqlite
        /// path compares with invariant culture ignoring case, and the System.Data.SQLite path
        /// binds UnicodeCollation; any other connection type gets nothing. Exceptions are logged
        /// and not rethrown, so callers continue without the collation.
        /// </summary>
        protected void CreateCollations()
        {
            try
            {
                if (DBConnection is Microsoft.Data.Sqlite.SqliteConnection)
                {
                    (DBConnection as Microsoft.Data.Sqlite.SqliteConnection).CreateCollation("UNICODE",
                        ((string x, string y) => { return String.Compare(x, y, StringComparison.InvariantCultureIgnoreCase); }));
                }
                else if (DBConnection is System.Data.SQLite.SQLiteConnection)
                {
                    (DBConnection as System.Data.SQLite.SQLiteConnection).BindFunction(new UnicodeCollation());
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "CreateDatabase() failed adding collations", e);
            }
        }
    }
}
