/*
 * Turns vCalendar or iCalendar text into dictionaries of event and task fields for the Events and
 * Tasks tables, and turns stored event rows back into calendar text. On the way in, Parse hands
 * the text to VCalData and walks its entries through ParseVCalEntry. ParseVCalEntry resolves an
 * optional VTIMEZONE through ParseVTimeZone and passes each VEVENT to ParseVEvent and each VTODO
 * to ParseVTodo. AddVCALRecordsToDatabase then routes each dictionary by its recordType value: 2
 * for events, 3 for tasks. On the way out, CreateVCal loads event rows and builds one VCALENDAR,
 * with a VTIMEZONE from CreateTimeZoneVCal when the version is ICS, and one VEVENT per row from
 * CreateEventVCal, reading back keys that ParseVEvent writes.
 */
using QuaviRex.Database;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace QuaviRex.Helpers {
	public static class VCalParser
	{
        /// <summary>
        /// Log tag passed with every Log.d and Log.e call in this class.
        /// </summary>
        private const string TAG = "VCalParser";
        /// <summary>
        /// Returns null for null input or when VCalData.Parse reports failure; otherwise returns a
        /// list, possibly empty, with one dictionary per event or task. Top-level entries are
        /// handled in order, and the loop stops at the first entry whose ParseVCalEntry returns
        /// false, so records gathered from earlier entries are kept and later entries are never
        /// read.
        /// </summary>
        public static List<Dictionary<string, object>> Parse(string sVCalData)
        {
            var listRecords = new List<Dictionary<string, object>>();
            var vcal = new VCalData();
            int iSize;
            int i;

            if (sVCalData == null)
                return null;

            Log.d(TAG, "ParseVCal() START");

            if (vcal.Parse(sVCalData))
            {               
                iSize = vcal.Entries.Count;

                for (i = 0; i < iSize; i++)
                {
                    bool bParseSucceeded = ParseVCalEntry(vcal.Entries[i], listRecords);
                    if (!bParseSucceeded)
                        break;
                }
            }
            else
                listRecords = null;

            if (listRecords != null)
                Log.d(TAG, "ParseVCal() END - Returning " + listRecords.Count + " records");
            else
                Log.d(TAG, "ParseVCal() END - Returning no records");

            return listRecords;
        }

        /// <summary>
        /// Appends to arrayValues instead of returning a list, so nested calendars add to the same
        /// list. Returns false only when an exception escapes, and records added before that
        /// exception stay in the list. Children with names other than VCALENDAR, VEVENT or VTODO
        /// are skipped.
        /// </summary>
        public static bool ParseVCalEntry(VEntry ventry, List<Dictionary<string, object>> arrayValues)
        {
            bool bSuccess = false;
            int iSize;
            int i;
            VEntry vsubentry = null;
            Dictionary<string, object> ht = null;
            TimeZoneInfo tz = null;

            VEntry vtimezone;

            try
            {
                // The zone found here is resolved once and shared by every VEVENT and VTODO child
                // of this entry; a null tz lets the per-record code fall back to UTC or the local
                // zone.
                vtimezone = ventry.GetEntry("VTIMEZONE");
                if (vtimezone != null)
                {
                    tz = ParseVTimeZone(vtimezone);
                }

                iSize = ventry.Entries.Count;
                for (i = 0; i < iSize; i++)
                {
                    vsubentry = ventry.Entries[i];
                    if (vsubentry.Name.Equals("VCALENDAR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A nested calendar looks up its own VTIMEZONE instead of inheriting tz,
                        // and its true or false result does not affect this loop.
                        ParseVCalEntry(vsubentry, arrayValues);
                    }
                    else if (vsubentry.Name.Equals("VEVENT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // ParseVEvent and ParseVTodo return null after catching an exception, so
                        // one bad record is dropped without stopping its siblings.
                        ht = ParseVEvent(vsubentry, tz);
                        if (ht != null)
                            arrayValues.Add(ht);
                    }
                    else if (vsubentry.Name.Equals("VTODO", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ht = ParseVTodo(vsubentry, tz);
                        if (ht != null)
                            arrayValues.Add(ht);
                    }
                }
                bSuccess = true;
            }
            catch (Exception e)
            {
                Log.e(TAG, "ParseVCalEntry()", e);
            }

            return bSuccess;
        }

        /// <summary>
        /// Builds one dictionary of event fields. A VTIMEZONE inside the event overrides the tz
        /// passed in. DTSTART and DTEND each have their own try block, so a bad date only leaves
        /// its keys unset. Any other exception sends the whole event to the outer catch, which
        /// returns null.
        /// </summary>
        public static Dictionary<string, object> ParseVEvent(VEntry vevent, TimeZoneInfo tz)
		{
			Dictionary<string, object> ht = new Dictionary<string, object>();
			VLine vline = null;
			VParam vparam = null;
			VEntry ventry;

			// Name of the EXDATE parameter that must be present for that exception date to be
			// used.
			string RRULE_TZID = "TZID";

			const string sEXDATEFormat = "yyyyMMdd'T'HHmmss";
			string sValue;

			RecurringHelper rrule = null;

			int iSize;
			int i;

			GeneralPrefs.UsePhoneLocalTimeOption bSyncOutlookTimeODA = GeneralPrefs.UsePhoneLocalTimeOption.Undecided;

			try
			{
                ventry = vevent.GetEntry("VTIMEZONE");
				if (ventry != null)
					tz = ParseVTimeZone(ventry);

				// Commas become semicolons before NormalizeList, so "Work,Home" is handed on as
				// "Work;Home". The first list item becomes clxcategory and the whole list becomes
				// multiCategory. A value starting with http in any case is ignored.
				vline = vevent.GetLine("CATEGORIES");
				if (vline != null)
				{
                    if (!vline.Value.ToLower().StartsWith("http")) // this will cause invalid exception
                    {
                        sValue = vline.Value;
                        sValue = sValue.Replace(",", ";");
                        sValue = BaseTable.NormalizeList(sValue);
                        ht["clxcategory"] = BaseTable.FirstInList(sValue);
                        ht["multiCategory"] = sValue;
                    }
				}

				vline = vevent.GetLine("DESCRIPTION");
				if (vline != null)
					ht["note"] = vline.Value;

				vline = vevent.GetLine("LOCATION");
				if (vline != null)
					ht["location"] = vline.Value;

				vline = vevent.GetLine("SUMMARY");
				if (vline != null)
					ht["subject"] = vline.Value;

				// Maps FREE to 0, TENTATIVE to 1, BUSY to 2 and OOF to 3; any other value leaves
				// busyStatus unset.
				vline = vevent.GetLine("X-MICROSOFT-CDO-BUSYSTATUS");
				if (vline != null)
				{
					if (vline.Value.Equals("TENTATIVE", StringComparison.InvariantCultureIgnoreCase))
						ht["busyStatus"] = 1;
					else if (vline.Value.Equals("BUSY", StringComparison.InvariantCultureIgnoreCase))
						ht["busyStatus"] = 2;
					else if (vline.Value.Equals("FREE", StringComparison.InvariantCultureIgnoreCase))
						ht["busyStatus"] = 0;
					else if (vline.Value.Equals("OOF", StringComparison.InvariantCultureIgnoreCase))
						ht["busyStatus"] = 3;
				}
				
				// The start is stored as a long through BaseTable.ToDateTime. allDay is set only
				// when a VALUE=DATE parameter is present and the value parsed in the date-only
				// form. A bare yyyyMMdd value without that parameter still becomes noon UTC but is
				// not flagged as all-day.
				vline = vevent.GetLine("DTSTART");
				if (vline != null)
				{
				    try
					{
						vparam = vline.GetParam("VALUE");
						
						bool bAllday = false;
						var timestamp = ParseDateTime(vline.Value, tz, out bAllday);
						ht["startTimestampUTC"] = BaseTable.ToDateTime(timestamp, true);
						if (vparam != null && vparam.Value.Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
						{
							if (bAllday == true)
								ht["allDay"] = 1L;
						}
						// The local key holds the same number as the UTC key; the cast unboxes the
						// long that was just stored.
						ht["startTimestampLocal"] = (long)ht["startTimestampUTC"];
					}
					catch (Exception exc)
					{
						Log.e(TAG, "ParseVEvent() failed to parse DTSTART", exc);
					}
				}

				// DTEND goes through the same ParseDateTime call. For an all-day event, the
				// exclusive end date it yields is moved back one day further down.
				vline = vevent.GetLine("DTEND");
				if (vline != null)
				{
                    try
					{
						vparam = vline.GetParam("VALUE");

						bool bAllday = false;
						var timestamp = ParseDateTime(vline.Value, tz, out bAllday);
						ht["endTimestampUTC"] = BaseTable.ToDateTime(timestamp, true);
						ht["endTimestampLocal"] = (long)ht["endTimestampUTC"];
                    }
					catch (Exception exc)
					{
						Log.e(TAG, "ParseVEvent() failed to parse DTEND", exc);
					}
				}
				else
				{
					// The duration is added as is to the stored long timestamps, and only when a
					// start was parsed.
					vline = vevent.GetLine("DURATION");
					if (vline != null)
					{
						long lDuration = DateTimeFormatter.ConvertISO8601Duration(vline.Value);
                        if (ht.ContainsKey("startTimestampUTC"))
                            ht["endTimestampUTC"] = (long)ht["startTimestampUTC"] + lDuration;
                        if (ht.ContainsKey("startTimestampLocal"))
                            ht["endTimestampLocal"] = (long)ht["startTimestampLocal"] + lDuration;
                    }
					else
					{
						// Timestamp = End
						ht["endTimestampLocal"] = ht["startTimestampLocal"];
						// Without DTEND or DURATION the event ends when it starts. These indexer
						// reads throw if DTSTART was missing or failed, which sends the event to
						// the outer catch and returns null.
						ht["endTimestampUTC"] = ht["startTimestampUTC"];
					}
				}

				// From here tz only feeds eventTZ and rruleTZ. ParseDateTime has already run, and
				// it marked floating times as local when tz was null. All-day events get UTC to
				// match their noon-UTC timestamps.
				if (tz == null)
				{
					if (ht.ContainsKey("allDay") && ((long)ht["allDay"]) == 1)
					{
						tz = TimeZoneInfo.Utc;
					}
					else
					{
						// Event does not have a timezone, use local timezone
						tz = TimeZoneInfo.Local;
					}
				}
               
				// The helper is seeded with the parsed start, so an RRULE without a usable DTSTART
				// throws here and the event is dropped. All lines are scanned because an event may
				// carry several EXDATE lines.
				vline = vevent.GetLine("RRULE");
				if (vline != null)
				{
					rrule = new RecurringHelper("RRULE:" + vline.Value, BaseTable.ToDateTime((long)ht["startTimestampUTC"]));
					iSize = vevent.Lines.Count;
					for (i = 0; i < iSize; i++)
					{
						vline = vevent.Lines[i];
						if (vline.Name.Equals("EXDATE",StringComparison.InvariantCultureIgnoreCase))
						{
							vparam = vline.GetParam(RRULE_TZID);
							if (vparam != null)
							{
								try
								{
									DateTime dtExDate = DateTime.MinValue;
									// The TZID value itself is not applied; the time is read in
									// the floating form with Kind Unspecified. A value ending in
									// Z, or a comma-separated list, does not match the exact
									// format, and TryParseExact then leaves dtExDate at
									// DateTime.MinValue, which is still passed to addException.
									DateTime.TryParseExact(vline.Value, sEXDATEFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtExDate);
									rrule.addException(dtExDate);
								}
								catch (Exception)
								{
								}
							}
						}
					}

					// exceptionDates is written only when at least one exception was recorded.
					ht["rrule"] = rrule.toRRule();
					if (rrule.getExceptionCount() > 0)
						ht["exceptionDates"] = rrule.getExceptions();
				}

				// Both zone keys get the same converted ID. For an all-day event with no VTIMEZONE
				// that ID comes from TimeZoneInfo.Utc.
				ht["eventTZ"] = TimeZoneHelper.WindowsIDToStandardID(tz.Id);
				ht["rruleTZ"] = TimeZoneHelper.WindowsIDToStandardID(tz.Id);

				// iCalendar all-day ends are exclusive. A DTEND one day after DTSTART first
				// becomes noon UTC of that next day, and after subtracting a day start and end are
				// equal. CreateEventVCal adds the day back when writing.
				if (ht.ContainsKey("allDay") && (long)ht["allDay"] == 1L)
				{
					var old_end = BaseTable.ToDateTime((long)ht["endTimestampUTC"]);
					var new_end = old_end.AddDays(-1);
					ht["endTimestampUTC"] = BaseTable.ToDateTime(new_end, true);

                    var end_long = BaseTable.ToDateTime(new_end, true);
                    ht["endTimestampLocal"] = end_long;
				}

                if (tz != null && tz.Id != TimeZoneInfo.Local.Id)
                {
                    if (bSyncOutlookTimeODA == GeneralPrefs.UsePhoneLocalTimeOption.Yes ||
                        bSyncOutlookTimeODA == GeneralPrefs.UsePhoneLocalTimeOption.YesHomeTimezone)
                    {
                        TimeZoneInfo localtz = TimeZoneInfo.Local;
                        ht["eventTZ"] = TimeZoneHelper.WindowsIDToStandardID(localtz.Id);
                        ht["rruleTZ"] = TimeZoneHelper.WindowsIDToStandardID(localtz.Id);
                    }
                }

				// AddVCALRecordsToDatabase sends recordType 2 to the Events table. The modified
				// and created stamps are the parse time, not values from the calendar text.
				ht["recordType"] = 2L; // Calendar event
				var now = DateTime.Now;
				ht["modifiedHH"] = BaseTable.ToDateTime(now, true);
				ht["createDate"] = BaseTable.ToDateTime(now, true);
			}
			catch (Exception e)
			{
				Log.e(TAG, "ParseVEvent()", e);
				ht = null;
			}

			return ht;
		}
		

		/// <summary>
		/// Tries three exact forms in order: date-only, UTC with a trailing Z, then floating local.
		/// Blank input, or input matching none of them, returns DateTime.MinValue with bAllday
		/// false.
		/// </summary>
		private static DateTime ParseDateTime(string sValue, TimeZoneInfo tz, out bool bAllday)
		{
			bAllday = false;

			if (String.IsNullOrWhiteSpace(sValue))
				return DateTime.MinValue;

			DateTime dt = DateTime.MinValue;
			bool bSuccess = false;

			const string sDTFormatUTC = "yyyyMMdd'T'HHmmss'Z'";
			const string sDTFormatLocal = "yyyyMMdd'T'HHmmss";
			const string sDTFormatDate = "yyyyMMdd";
			
			if (!bSuccess)
			{
				if (DateTime.TryParseExact(sValue, sDTFormatDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt) == true)
				{
					bSuccess = true;
					// The date is pinned to 12:00 UTC so that any shift of under 12 hours either
					// way keeps the same calendar day. Only this branch sets bAllday.
					dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
					bAllday = true;
				}
			}

			if (!bSuccess)
			{
				// With AssumeUniversal and no AdjustToUniversal, .NET converts the parsed instant
				// to local time with Kind Local. Callers therefore get the same moment, but not a
				// Utc-kind value.
				if (DateTime.TryParseExact(sValue, sDTFormatUTC, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt) == true)
				{
					bSuccess = true;
				}
			}

			if (!bSuccess)
			{
				if (DateTime.TryParseExact(sValue, sDTFormatLocal, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt) == true)
				{
					bSuccess = true;
					// The value is rebuilt as Unspecified because ConvertTimeToUtc rejects a
					// Local-kind value paired with a non-local zone. For example, a floating 09:00
					// in a zone at UTC+02:00 becomes 07:00 UTC. Without a zone the value is simply
					// marked Local.
					dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Unspecified);
					if (tz != null)
						dt = TimeZoneInfo.ConvertTimeToUtc(dt, tz);
					else
						dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Local);
				}
			}


			return dt;
		}
		
		
		/// <summary>
		/// Uses the same category, text and zone handling as ParseVEvent, and adds PRIORITY.
		/// DTSTART is stored as startDate2 and DUE as startTimestamp, and each is reduced to noon
		/// UTC of a single day. No end, busy status, all-day or zone keys are written.
		/// </summary>
		public static Dictionary<string, object> ParseVTodo(VEntry vtodo, TimeZoneInfo tz)
		{
			Dictionary<string, object> ht = new Dictionary<string, object>();
			VLine vline = null;
			VParam vparam = null;
			VEntry ventry = null;

			string RRULE_TZID = "TZID";

			const string sDTFormat16 = "yyyyMMdd'T'HHmmss'Z'";
			const string sDTFormat15 = "yyyyMMdd'T'HHmmss";
			const string sDTFormatDate = "yyyyMMdd";
			string sValue;

			RecurringHelper rrule = null;

			int iSize;
			int i;

			try
			{
				ventry = vtodo.GetEntry("VTIMEZONE");
				if (ventry != null)
					tz = ParseVTimeZone(ventry);

				vline = vtodo.GetLine("CATEGORIES");
				if (vline != null)
				{
                    if (!vline.Value.ToLower().StartsWith("http")) // this will cause invalid exception
                    {
                        sValue = vline.Value;
                        sValue = sValue.Replace(",", ";");
                        sValue = BaseTable.NormalizeList(sValue);
                        ht["clxcategory"] = BaseTable.FirstInList(sValue);
                        ht["multiCategory"] = sValue;
                    }
				}
				
				vline = vtodo.GetLine("DESCRIPTION");
				if (vline != null)
					ht["note"] = vline.Value;

				vline = vtodo.GetLine("LOCATION");
				if (vline != null)
					ht["location"] = vline.Value;

				vline = vtodo.GetLine("SUMMARY");
				if (vline != null)
					ht["subject"] = vline.Value;

				vline = vtodo.GetLine("PRIORITY");
				if (vline != null)
				{
					long lPriority = 2L;
					// A non-numeric PRIORITY is stored as 0, because long.TryParse writes 0 to its
					// out value on failure.
					long.TryParse(vline.Value, out lPriority);
					ht["priority"] = lPriority;
				}
				
				// Each of the three branches keeps only a day and stores it at 12:00 UTC. A value
				// that matches no format leaves dt at DateTime.MinValue, so noon of year 1 is
				// stored.
				vline = vtodo.GetLine("DTSTART");
				if (vline != null)
				{
                    try
					{
						vparam = vline.GetParam("VALUE");
						if (vparam != null && vparam.Value.Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
						{
							DateTime dt = DateTime.MinValue;
							DateTime.TryParseExact(vline.Value, sDTFormatDate, CultureInfo.InvariantCulture,
								DateTimeStyles.AssumeLocal, out dt);
							dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
							ht["startDate2"] = BaseTable.ToDateTime(dt, true);
						}
						else if (vline.Value.EndsWith("Z"))
						{
							DateTime dt = DateTime.MinValue;
							DateTime.TryParseExact(vline.Value, sDTFormat16, CultureInfo.InvariantCulture,
								DateTimeStyles.AssumeUniversal, out dt);
							// AssumeUniversal has already moved dt to local time, so the local day
							// is kept. For example, 23:00Z read on a machine at UTC+02:00 is 01:00
							// the next day locally, and that next day is stored.
							dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
							ht["startDate2"] = BaseTable.ToDateTime(dt, true);
						}
						else
						{
							DateTime dt = DateTime.MinValue;
							DateTime.TryParseExact(vline.Value, sDTFormat15, CultureInfo.InvariantCulture,
								DateTimeStyles.AssumeLocal, out dt);
							dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Unspecified);
							if (tz != null)
								dt = TimeZoneInfo.ConvertTimeToUtc(dt, tz);
							else
								dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Local);
							// The UTC date after conversion is kept. For example, a floating 01:00
							// in a UTC+02:00 zone becomes 23:00 UTC the day before, and that
							// earlier day is stored.
							dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
							ht["startDate2"] = BaseTable.ToDateTime(dt, true);
						}
					}
					catch (Exception exc)
					{
						Log.e(TAG, "ParseVTodo() failed to parse DTSTART", exc);
					}
				}

				// DUE takes the same three branches as DTSTART, but its result is stored under
				// startTimestamp.
				vline = vtodo.GetLine("DUE");
				if (vline != null)
				{
                    try
					{
						vparam = vline.GetParam("VALUE");
						if (vparam != null && vparam.Value.Equals("DATE", StringComparison.InvariantCultureIgnoreCase))
						{
							DateTime dt = DateTime.MinValue;
							DateTime.TryParseExact(vline.Value, sDTFormatDate, CultureInfo.InvariantCulture,
								DateTimeStyles.AssumeLocal, out dt);
							dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
							ht["startTimestamp"] = BaseTable.ToDateTime(dt, true);
						}
						else if (vline.Value.EndsWith("Z"))
						{
							DateTime dt = DateTime.MinValue;
							DateTime.TryParseExact(vline.Value, sDTFormat16, CultureInfo.InvariantCulture,
								DateTimeStyles.AssumeUniversal, out dt);
							dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
							ht["startTimestamp"] = BaseTable.ToDateTime(dt, true);
						}
						else
						{
							DateTime dt = DateTime.MinValue;
							DateTime.TryParseExact(vline.Value, sDTFormat15, CultureInfo.InvariantCulture,
								DateTimeStyles.AssumeLocal, out dt);
							dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Unspecified);
							if (tz != null)
								dt = TimeZoneInfo.ConvertTimeToUtc(dt, tz);
							else
								dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Local);
							dt = new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0, 0, DateTimeKind.Utc);
							ht["startTimestamp"] = BaseTable.ToDateTime(dt, true);
						}
					}
					catch (Exception exc)
					{
						Log.e(TAG, "ParseVTodo() failed to parse DUE", exc);
					}
                }

				vline = vtodo.GetLine("RRULE");
				if (vline != null)
				{
					// The rule is seeded from the DUE value, so a task with an RRULE but no usable
					// DUE throws here and returns null.
					rrule = new RecurringHelper("RRULE:" + vline.Value, BaseTable.ToDateTime((long)ht["startTimestamp"]));
					iSize = vtodo.Lines.Count;
					for (i = 0; i < iSize; i++)
					{
						vline = vtodo.Lines[i];
						if (vline.Name.Equals("EXDATE",StringComparison.InvariantCultureIgnoreCase))
						{
							vparam = vline.GetParam(RRULE_TZID);
							if (vparam != null)
							{
								try
								{
									DateTime dtExDate = DateTime.MinValue;
									// Unlike ParseVEvent, EXDATE is read as UTC, which .NET then
									// turns into local time with Kind Local. Only the rule string
									// from toRRule is stored for tasks.
									DateTime.TryParseExact(vline.Value, sDTFormat15, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dtExDate);
									rrule.addException(dtExDate);
								}
								catch (Exception)
								{
								}
							}
						}
					}

					ht["rrule"] = rrule.toRRule();
				}
				
				// AddVCALRecordsToDatabase sends recordType 3 to the Tasks table.
				ht["recordType"] = 3L; // Task
				var now = DateTime.Now;
				ht["modifiedHH"] = BaseTable.ToDateTime(now, true);
				ht["createDate"] = BaseTable.ToDateTime(now, true);
			}
			catch (Exception e)
			{
				Log.e(TAG, "ParseVTodo()", e);
				ht = null;
			}

			return ht;
		}

		/// <summary>
		/// Prefers a TZID that TimeZoneHelper recognises and returns that zone at once. Otherwise
		/// it picks system zones whose base offset equals the STANDARD TZOFFSETTO, then compares
		/// the DAYLIGHT start rule. If no candidate matches, it falls back to the first non-local
		/// zone with daylight saving whose rule differed, or returns null.
		/// </summary>
		public static TimeZoneInfo ParseVTimeZone(VEntry vtimezone)
		{
			TimeZoneInfo tz = null;
			TimeZoneInfo tzdefault = null;
			VEntry ventStandard = null;
			VEntry ventDaylight = null;
			VLine vline;
			int iHoursOffset = 0;
			int iMinutesOffset = 0;
			int iOffset = 0;
			int i;
			int iSize;
			int iWeek = 1;
			string[] asParts;
			string sRRULE_FREQ = null;
			string sRRULE_BYDAY = null;
			string sRRULE_BYMONTH = null;
			bool bMatch = false;
			int iMonth = 0;
			TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
			

			var timeZones = new List<TimeZoneInfo>();
			DateTime now = DateTime.Now;
		
			DayOfWeek dayOfWeek = DayOfWeek.Sunday;

			try
			{
				vline = vtimezone.GetLine("TZID");
				if (vline != null && !String.IsNullOrWhiteSpace(vline.Value) && !String.IsNullOrWhiteSpace(TimeZoneHelper.StandardIDToWindowsID(vline.Value)))
				{
					tz = TimeZoneHelper.StandardIDToTimeZoneInfo(vline.Value);
					return tz;
				}
				
                ventStandard = vtimezone.GetEntry("STANDARD");
				ventDaylight = vtimezone.GetEntry("DAYLIGHT");
				if (ventStandard != null)
				{
					vline = ventStandard.GetLine("TZOFFSETTO");
					if (vline != null)
					{
						// The last two characters are minutes and the rest are hours. For example,
						// "+0530" gives 5 hours and 30 minutes, which is 19800000 ms.
						int.TryParse(vline.Value.Substring(0, vline.Value.Length - 2), out iHoursOffset);
						int.TryParse(vline.Value.Substring(vline.Value.Length - 2), out iMinutesOffset);

						iOffset = (iHoursOffset * 1000 * 60 * 60) + (iMinutesOffset * 1000 * 60);
						
						// Candidates are matched on base offset alone, ignoring daylight saving.
						foreach (TimeZoneInfo infoZones in TimeZoneInfo.GetSystemTimeZones())
						{
							if ((long)infoZones.BaseUtcOffset.TotalMilliseconds == iOffset)
								timeZones.Add(infoZones);
						}

						if (ventDaylight != null)
						{
							vline = ventDaylight.GetLine("RRULE");
							if (vline != null)
							{
								// Keys are matched case-insensitively, and only the BYDAY and
								// BYMONTH values affect the match below.
								asParts = Utility.StringToArray(vline.Value, ";");
								iSize = asParts.Length;
								for (i = 0; i < iSize; ++i)
								{
									if (asParts[i].ToUpper().StartsWith("FREQ="))
									{
										sRRULE_FREQ = asParts[i].Substring(asParts[i].IndexOf("=") + 1);
									}
									else if (asParts[i].ToUpper().StartsWith("BYDAY="))
									{
										sRRULE_BYDAY = asParts[i].Substring(asParts[i].IndexOf("=") + 1);
									}
									else if (asParts[i].ToUpper().StartsWith("BYMONTH="))
									{
										sRRULE_BYMONTH = asParts[i].Substring(asParts[i].IndexOf("=") + 1);
									}
								}

								if (sRRULE_BYDAY != null)
								{
									sRRULE_BYDAY = sRRULE_BYDAY.ToUpper();
									if (sRRULE_BYDAY.EndsWith("SU"))
										dayOfWeek = DayOfWeek.Sunday;
									if (sRRULE_BYDAY.EndsWith("MO"))
										dayOfWeek = DayOfWeek.Monday;
									if (sRRULE_BYDAY.EndsWith("TU"))
										dayOfWeek = DayOfWeek.Tuesday;
									if (sRRULE_BYDAY.EndsWith("WE"))
										dayOfWeek = DayOfWeek.Wednesday;
									if (sRRULE_BYDAY.EndsWith("TH"))
										dayOfWeek = DayOfWeek.Thursday;
									if (sRRULE_BYDAY.EndsWith("FR"))
										dayOfWeek = DayOfWeek.Friday;
									if (sRRULE_BYDAY.EndsWith("SA"))
										dayOfWeek = DayOfWeek.Saturday;
									// The weekday comes from the last two letters and the week
									// from the leading digit; for example, "2SU" gives Sunday and
									// week 2. A leading minus keeps its sign, so "-1SU" gives week
									// -1.
									int.TryParse(sRRULE_BYDAY.StartsWith("-") ? sRRULE_BYDAY.Substring(0, 2) : sRRULE_BYDAY.Substring(0, 1), out iWeek);
								}
								if (sRRULE_BYMONTH != null)
								{
									int.TryParse(sRRULE_BYMONTH, out iMonth);
								}
							}
						}

						iSize = timeZones.Count;
						// Starting at -1 tests the local zone first, and only when its base offset
						// matches. This gives the local zone priority over other zones with the
						// same offset.
						for (i = -1; i < iSize; ++i)
						{
							if (i == -1)
							{
								tz = localTimeZone;
								if ((int)tz.BaseUtcOffset.TotalMilliseconds == iOffset)
								{
									// Go on
								}
								else
								{
									continue;
								}
							}
							else
							{
								tz = timeZones[i];
							}

							if (tz != null)
							{
								// A zone without daylight saving matches a VTIMEZONE without
								// DAYLIGHT. A zone with daylight saving needs BYDAY, BYMONTH and a
								// matching start rule. Mixed cases are passed over.
								if (!tz.SupportsDaylightSavingTime && ventDaylight == null)
								{
									// No daylight savings time, and we do not have a daylight saving time, so we are done
									bMatch = true;
									break;
								}
								else if (tz.SupportsDaylightSavingTime && ventDaylight != null)
								{
									// Time zone does support daylight savings, and we do, do they match?

									if (sRRULE_BYDAY != null && sRRULE_BYMONTH != null)
									{
										if (IsTimezoneRuleSame(tz, iMonth, dayOfWeek, iWeek) == true)
										{
											bMatch = true;
											break;
										}
										else
										{
											// Remembers the first non-local candidate with
											// daylight saving whose rule differed, for use as the
											// fallback.
											if (tzdefault == null && (tz != localTimeZone))
											{
												tzdefault = tz;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.e(TAG, "parseVTimeZone()", e);
			}

			// After the loop tz still holds the last candidate tried, so it is cleared unless a
			// match broke the loop.
			if (!bMatch)
				tz = null;

			if (tz == null && tzdefault != null)
				tz = tzdefault;

			return tz;
		}
		
		// Sample: DaylightStart (October, first sunday): FREQ=YEARLY;BYDAY=SU;BYMONTH=10
		public static bool IsTimezoneRuleSame(TimeZoneInfo tzInfo, int iMonth, DayOfWeek dayOfWeek, int iWeek)
		{
			// Compares against the adjustment rule in force at the current local time.
			return IsTimezoneRuleSame(tzInfo, iMonth, dayOfWeek, iWeek, DateTime.Now);
		}

		/// <summary>
		/// Returns false for a null zone, a week of zero or less, or a month outside 1 to 12.
		/// Otherwise it looks for an adjustment rule covering dtValue whose daylight start has the
		/// same weekday, month and week. For example, BYDAY=2SU;BYMONTH=3 matches a start on the
		/// second Sunday of March.
		/// </summary>
		public static bool IsTimezoneRuleSame(TimeZoneInfo tzInfo, int iMonth, DayOfWeek dayOfWeek, int iWeek, DateTime dtValue)
		{
			if (tzInfo == null)
				return false;

			if (iWeek <= 0)
				return false;

			if (iMonth <= 0 ||
			    iMonth > 12)
				return false;

			bool bMatch = false;

			foreach (var tz in tzInfo.GetAdjustmentRules())
			{
				if (tz.DateStart <= dtValue && tz.DateEnd >= dtValue)
				{
					if (tz.DaylightTransitionStart.DayOfWeek == dayOfWeek)
					{
						if (tz.DaylightTransitionStart.Month == iMonth)
						{
							if (tz.DaylightTransitionStart.Week == iWeek)
							{
								bMatch = true;
								break;
							}
						}
					}
				}
			}
			
			return bMatch;
		}

        /// <summary>
        /// Records with no recordType, or with a value other than 2 or 3, are skipped and not
        /// counted. A null or empty list does nothing and logs nothing.
        /// </summary>
        public static void AddVCALRecordsToDatabase(List<Dictionary<string, object>> listRecords)
        {            
            int iEvents = 0;
            int iTasks = 0;
      
            if (listRecords != null && listRecords.Count > 0)
            {
                foreach (var record in listRecords)
                {
                    long recordType = -1L;
                    if (record.ContainsKey("recordType"))
                        recordType = (long)record["recordType"];

                    if (recordType == 2)
                    {
                        App.DB.Events.AddRecord(record);
                        iEvents++;
                    }
                    else if (recordType == 3)
                    {
                        App.DB.Tasks.AddRecord(record);
                        iTasks++;
                    }
                }

                Log.d(TAG, "AddVCALRecordsToDatabase() added " + iEvents + " events, " + iTasks + " tasks");
            }
            
        }
        #region Creating vCal

        /// <summary>
        /// VCS writes VERSION 1.0 and UTC times; ICS writes VERSION 2.0, adds a VTIMEZONE and
        /// writes local times with a TZID.
        /// </summary>
        public enum VCalVersion
        {
            VCS = 0x0,
            ICS = 0x1
        }

        public static string CreateVCal(long lEventID, VCalVersion version = VCalVersion.ICS)
        {
            // Wraps the single ID in a list so both overloads share one path.
            return CreateVCal(new List<long>(new long[]{lEventID}), version);
        }

        /// <summary>
        /// Returns null for a null or empty list, or when no ID is found. The VCALENDAR is created
        /// on the first row found, so missing IDs are only logged. Only the first row of each
        /// lookup is used, and each lookup result is disposed by the using block.
        /// </summary>
        public static string CreateVCal(List<long> listEventIDs, VCalVersion version = VCalVersion.ICS)
        {
            if (listEventIDs == null || listEventIDs.Count == 0)
                return null;

            VCalData data = new VCalData();
            VEntry ventCalendar = null;

            TimeZoneInfo tz = TimeZoneInfo.Local;


            foreach (long record in listEventIDs)
            {
                using (var dt = App.DB.Events.GetRecord(record))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var dr = dt.Rows[0];

                        if (ventCalendar == null)
                        {
                            ventCalendar = new VEntry("VCALENDAR");

                            if (version == VCalVersion.VCS)
                                ventCalendar.Add(new VLine("VERSION", "1.0"));
                            else if (version == VCalVersion.ICS)
                                ventCalendar.Add(new VLine("VERSION", "2.0"));

                            data.Add(ventCalendar);

                            if (version == VCalVersion.ICS)
                            {
                                // The local zone's VTIMEZONE is added once, before any VEVENT,
                                // because ICS events carry that zone's TZID.
                                ventCalendar.Add(CreateTimeZoneVCal(tz));                             
                            }
                        }
                        ventCalendar.Add(CreateEventVCal(dr, version));
                    }
                    else
                        Log.d(TAG, "CreateVCal(" + record + ") failed to find event");
                }
            }

            if (ventCalendar == null)
                return null;

            return ventCalendar.ToVCalString();
        }

        /// <summary>
        /// Builds a VTIMEZONE from the transitions given by TimeZoneHelper.GetDaylightTime.
        /// STANDARD starts at the daylight end and DAYLIGHT at the daylight start, each anchored in
        /// the year held by iYear. Returns null only when tz is null.
        /// </summary>
        private static VEntry CreateTimeZoneVCal(TimeZoneInfo tz)
        {
            VEntry ventTimeZone = null;
            VEntry ventDaylight = null;
            VEntry ventStandard = null;
            DateTime dtStart = DateTime.MinValue;
            DateTime dtEnd = DateTime.MinValue;

            const string sDTFormatLocal = "yyyyMMdd'T'HHmmss";
            int iYear = 1601;

            if (tz != null)
            {
                Log.d(TAG, "CreateTimeZoneVCal() " + tz?.ToString());
                ventTimeZone = new VEntry("VTIMEZONE");
                ventTimeZone.Add(new VLine("TZID", TimeZoneHelper.WindowsIDToStandardID(tz.Id)));
                var daylight = TimeZoneHelper.GetDaylightTime(tz, 0);
                if (daylight != null)
                {
                    dtStart = daylight.Start;
                    dtEnd = daylight.End;
                }

                ventStandard = new VEntry("STANDARD");
                if (dtStart != DateTime.MinValue)
                {
                    ventStandard.Add(new VLine("DTSTART", CalDSTToDate(dtEnd, iYear).ToString(sDTFormatLocal)));
                }
                else
                {
                    // A zone without transition dates gets a fixed STANDARD start, and further
                    // down its from and to offsets are equal.
                    ventStandard.Add(new VLine("DTSTART", "16010101T000000"));
                }

                if (dtEnd != DateTime.MinValue)
                {
                    ventStandard.Add(new VLine("RRULE", CalDSTToRRule(dtEnd)));
                }
                    
                if (tz.SupportsDaylightSavingTime)
                {
                    // STANDARD runs from base plus delta to base. For example, a base of 3600000
                    // ms and a delta of one hour give TZOFFSETFROM "0200" and TZOFFSETTO "0100".
                    ventStandard.Add(new VLine("TZOFFSETFROM",
                        OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds +
                                       (int)daylight.Delta.TotalMilliseconds)));
                    ventStandard.Add(new VLine("TZOFFSETTO", OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds)));
                }
                else
                {
                    ventStandard.Add(new VLine("TZOFFSETFROM", OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds)));
                    ventStandard.Add(new VLine("TZOFFSETTO", OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds)));
                }

                if (dtStart != DateTime.MinValue && dtEnd != DateTime.MinValue)
                {
                    ventDaylight = new VEntry("DAYLIGHT");
                    ventDaylight.Add(new VLine("DTSTART", CalDSTToDate(dtStart, iYear).ToString(sDTFormatLocal)));

                    if (dtStart != DateTime.MinValue)
                    {
                        ventDaylight.Add(new VLine("RRULE", CalDSTToRRule(dtStart)));
                    }

                    if (tz.SupportsDaylightSavingTime)
                    {
                        ventDaylight.Add(new VLine("TZOFFSETFROM",
                            OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds)));
                        ventDaylight.Add(new VLine("TZOFFSETTO", OffsetToString(
                            (int)tz.BaseUtcOffset.TotalMilliseconds + (int)daylight.Delta.TotalMilliseconds)));
                    }
                    else
                    {
                        ventDaylight.Add(new VLine("TZOFFSETFROM",
                            OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds)));
                        ventDaylight.Add(new VLine("TZOFFSETTO",
                            OffsetToString((int)tz.BaseUtcOffset.TotalMilliseconds)));
                    }
                }

                ventTimeZone.Add(ventStandard);
                if (ventDaylight != null)
                    ventTimeZone.Add(ventDaylight);
            }
            return ventTimeZone;
        }

        /// <summary>
        /// Starts on the 1st of the date's month in iYear, walks forward to the first day with the
        /// same weekday, then adds whole weeks. For example, a Sunday on day 25 gives week 4, so
        /// the result is the fourth Sunday of that month in iYear.
        /// </summary>
        private static DateTime CalDSTToDate(DateTime date, int iYear)
        {
            DateTime newTime = new DateTime(iYear, date.Month, 1, 0, 0, 0, 0, DateTimeKind.Local);
            int iWeek = 0;

            // Week counting uses (Day - 1) / 7 + 1, so days 1 to 7 count as week 1 and days 29 to
            // 31 give week 5.
            iWeek = ((date.Day - 1) / 7) + 1;
            for (; newTime.DayOfWeek != date.DayOfWeek; newTime = newTime.AddDays(1))
            {
            }

            newTime = newTime.AddDays(7L * (iWeek - 1));
            return newTime;
        }

        /// <summary>
        /// For example, a Sunday on day 25 of month 3 gives "FREQ=YEARLY;BYDAY=4SU;BYMONTH=3". The
        /// week is a single digit from 1 to 5, which ParseVTimeZone reads back from the first
        /// character.
        /// </summary>
        private static string CalDSTToRRule(DateTime date)
        {
            string sRRULE = null;

            sRRULE = "FREQ=YEARLY";
            sRRULE = sRRULE + (";BYDAY=" + (((date.Day - 1) / 7) + 1));
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    sRRULE += "SU";
                    break;
                case DayOfWeek.Monday:
                    sRRULE += "MO";
                    break;
                case DayOfWeek.Tuesday:
                    sRRULE += "TU";
                    break;
                case DayOfWeek.Wednesday:
                    sRRULE += "WE";
                    break;
                case DayOfWeek.Thursday:
                    sRRULE += "TH";
                    break;
                case DayOfWeek.Friday:
                    sRRULE += "FR";
                    break;
                case DayOfWeek.Saturday:
                    sRRULE += "SA";
                    break;
            }

            sRRULE = sRRULE + (";BYMONTH=" + date.Month);
            return sRRULE;
        }

        /// <summary>
        /// Converts milliseconds to HHMM, dropping any seconds. Negative offsets get a leading
        /// minus and positive ones get no sign. For example, 19800000 gives "0530" and -18000000
        /// gives "-0500".
        /// </summary>
        private static string OffsetToString(int iOffset)
        {
            int iMinutes = 0;
            string sOffset = null;
            string sMinutes = null;
            bool bNegative = false;

            iMinutes = iOffset / 60000;
            if (iMinutes < 0)
            {
                bNegative = true;
                iMinutes *= -1;
            }

            sOffset = (iMinutes / 60).ToString();
            if (sOffset.Length == 1)
                sOffset = "0" + sOffset;

            sMinutes = (iMinutes % 60).ToString();
            if (sMinutes.Length == 1)
                sMinutes = "0" + sMinutes;
            sOffset += sMinutes;

            if (bNegative)
                sOffset = "-" + sOffset;

            return sOffset;
        }
        
        /// <summary>
        /// The row must carry non-null allDay, startTimestampUTC and endTimestampUTC, because
        /// casting DBNull to long throws. Text columns that are null or whitespace are left out of
        /// the VEVENT.
        /// </summary>
        public static VEntry CreateEventVCal(DataRow record, VCalVersion version)
        {
            if (record == null)
                return null;

            VEntry ventEvent = null;

            const string sDTFormatUTC = "yyyyMMdd'T'HHmmss'Z'";
            const string sDTFormatLocal = "yyyyMMdd'T'HHmmss";
            const string sDTFormatDate = "yyyyMMdd";
            string sTemp = null;

            TimeZoneInfo tz = TimeZoneInfo.Local;
            var now = DateTime.Now;

            if (record != null)
            {
                bool allDay = ((long)record["allDay"]) == 1;
                var tzForEvent = record["eventTZ"];
                var windowTz = TimeZoneHelper.WindowsIDToStandardID(TimeZoneInfo.Local.Id);
                var start = BaseTable.ToDateTime((long)record["startTimestampUTC"]);
                var end = BaseTable.ToDateTime((long)record["endTimestampUTC"]);

                ventEvent = new VEntry("VEVENT");
                if (tz != null && allDay == false)
                {
                    if (version == VCalVersion.VCS)
                    {
                        // The Z is a literal in the format, so start and end are written as they
                        // stand, with no conversion.
                        ventEvent.Add(new VLine("DTSTART", start.ToString(sDTFormatUTC)));
                        ventEvent.Add(new VLine("DTEND", end.ToString(sDTFormatUTC)));
                        
                    }
                    else
                    {
                        // ToLocalTime treats an Unspecified value as UTC, and the TZID written
                        // alongside names the same local zone.
                        start = start.ToLocalTime();
                        end = end.ToLocalTime();

                        ventEvent.Add(new VLine("DTSTART", start.ToString(sDTFormatLocal),
                            new VParam("TZID", GetVCalTimeZoneID(tz))));
                        ventEvent.Add(new VLine("DTEND", end.ToString(sDTFormatLocal),
                            new VParam("TZID", GetVCalTimeZoneID(tz))));
                    }
                }
                else if (allDay)
                {
                    // Adds back the day that ParseVEvent removed. A stored one-day event whose
                    // start and end share a date gets a DTEND on the following date.
                    end = end.AddDays(1);
                    
                    ventEvent.Add(new VLine("DTSTART", start.ToString(sDTFormatDate), new VParam("VALUE", "DATE")));
                    ventEvent.Add(new VLine("DTEND", end.ToString(sDTFormatDate), new VParam("VALUE", "DATE")));
                }
                else
                {
                    ventEvent.Add(new VLine("DTSTART", start.ToString(sDTFormatUTC)));
                    ventEvent.Add(new VLine("DTEND", end.ToString(sDTFormatUTC)));
                }

                // Turns the stored list back into commas and trims one leading and one trailing
                // comma, so ";Work;Home;" becomes "Work,Home".
                sTemp = record["multiCategory"] as string;
                if (!String.IsNullOrWhiteSpace(sTemp))
                {
                    sTemp = sTemp.Replace(";", ",");
                    if (sTemp.StartsWith(","))
                        sTemp = sTemp.Substring(1);
                    if (sTemp.EndsWith(","))
                        sTemp = sTemp.Substring(0, sTemp.Length - 1);

                    ventEvent.Add(new VLine("CATEGORIES", sTemp));
                }

                sTemp = record["note"] as string;
                if (!String.IsNullOrWhiteSpace(sTemp))
                {
                    ventEvent.Add(new VLine("DESCRIPTION", sTemp));
                }

                sTemp = record["subject"] as string;
                if (!String.IsNullOrWhiteSpace(sTemp))
                {
                    ventEvent.Add(new VLine("SUMMARY", sTemp));
                }

                sTemp = record["location"] as string;
                if (!String.IsNullOrWhiteSpace(sTemp))
                {
                    ventEvent.Add(new VLine("LOCATION", sTemp));
                }

                sTemp = record["rrule"] as string;
                // Only a value starting with "rrule:" in any case is written, and those six
                // characters are stripped.
                if (!String.IsNullOrWhiteSpace(sTemp) && sTemp.StartsWith("rrule:", StringComparison.InvariantCultureIgnoreCase))
                {
                    ventEvent.Add(new VLine("RRULE", sTemp.Substring(6)));
                }
                
                ventEvent.Add(new VLine("CLASS", "PUBLIC"));
                // CREATED and LAST-MODIFIED use the current time, not any stored dates; the other
                // fixed lines are the same for every event.
                ventEvent.Add(new VLine("CREATED", now.ToUniversalTime().ToString(sDTFormatUTC)));
                ventEvent.Add(new VLine("LAST-MODIFIED", now.ToUniversalTime().ToString(sDTFormatUTC)));
                ventEvent.Add(new VLine("PRIORITY", "5"));
                ventEvent.Add(new VLine("SEQUENCE", "0"));
                ventEvent.Add(new VLine("TRANSP", "OPAQUE"));
            }
            
            return ventEvent;
        }

        private static string GetVCalTimeZoneID(TimeZoneInfo tz)
        {
            // Any ID other than Europe/London is returned exactly as WindowsIDToStandardID gives
            // it.
            string sID = TimeZoneHelper.WindowsIDToStandardID(tz.Id);

            // Special Case for GMT
            if (sID.Equals("Europe/London", StringComparison.InvariantCultureIgnoreCase))
                sID = "GMT Standard Time";

            return sID;
        }
        #endregion
    }
}
