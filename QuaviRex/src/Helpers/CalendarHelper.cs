/*
 * Answers scheduling questions against the internal events table and moves events. The conflict
 * search and the open-slot search share one overlap query over startUTC and endUTC. The slot
 * search marks busy minutes in an array and reads the free runs back out. Start-date options
 * resolve to a concrete DateTime, which MoveEvent combines with the slot search to pick a target.
 * MoveEventToDate keeps the event's time of day and changes only its date, and both write through
 * App.DB.MoveEvent.
 */
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;

namespace QuaviRex.Helpers
{
	public static class CalendarHelper
	{
		/// <summary>
		/// One conflicting event: EventID holds the row's master_id and InternalEventID its _id,
		/// and the times are converted to local time when filled.
		/// </summary>
		public class CalendarConflictInfo
		{
			public long			EventID = 0;
			public long			InternalEventID = 0;
			public string		Subject { get; set; } = null;
			public DateTime		StartTime { get; set; } = DateTime.MinValue;
			public DateTime		EndTime { get; set; } = DateTime.MinValue;
			public bool			Allday { get; set; } = false;
		}
		public class CalendarOpenTimeSlotInfo
		{
			/// <summary>
			/// Whole minutes between the ends; the cast drops leftover seconds, so 9:00 to 9:30:50
			/// reports 30.
			/// </summary>
			public long			DurationMinutes
			{
				get
				{
					return (long)(EndTime - StartTime).TotalMinutes;
				}
			}

			public DateTime		StartTime = DateTime.MinValue;
			public DateTime		EndTime = DateTime.MinValue;

			public CalendarOpenTimeSlotInfo(DateTime dtStart, DateTime dtEnd)
			{
				StartTime = dtStart;
				EndTime = dtEnd;
			}

			/// <summary>
			/// Uses the current culture's short date and time patterns for both ends.
			/// </summary>
			public override string ToString()
			{
				return "[" + StartTime.ToShortDateString() + " " + StartTime.ToShortTimeString() + "] to [" + EndTime.ToShortDateString() + " " + EndTime.ToShortTimeString() + "]";
			}
		}
		/// <summary>
		/// Relative targets resolved by GetDateFromStartDateOption, numbered from 0 for Today to 7
		/// for Date.
		/// </summary>
		public enum StartDateOption : long
		{
			Today					= 0,
			Tomorrow,
			Monday,
			Tuesday,
			Wednesday,
			Thursday,
			Friday,
			Date
		}
		private const string TAG = "CalendarHelper";

		// Returns a collection of CalendarConflictInfo for the conflicting events found
		public static List<CalendarConflictInfo> FindEventConflicts(DateTime dtStartTime, DateTime dtEndTime, bool bAllday, long lIgnoreEventID = 0, long lUserID = 0, bool bCreateInternalEvents = false)
		{
			List<CalendarConflictInfo>		conflicts = new List<CalendarConflictInfo>();
			// Regenerates internal event rows from the earliest date to one day past the window
			// end before querying. While App.CurrentApp.IsSyncing is set, it only logs.
			if (bCreateInternalEvents)
			{
				if (!App.CurrentApp.IsSyncing)
					App.DB.CreateInternalEvents(DateTime.MinValue, dtEndTime.AddDays(1), false);
				else
				{
					Log.d(TAG, "FindEventConflicts() unable to create internal events, sync is running");
				}
			}

			string		sQuery = null;
			List<string>	sWhereValues = new List<string>();
			// SQL binds AND tighter than OR, so the three pairs below are separate alternatives
			// inside the parentheses: an event that starts inside the window, ends inside it, or
			// spans it. Each ? takes the next sWhereValues entry, so the Add calls must follow the
			// placeholder order.
			sQuery = "(";
			// Event starts on or after our start time AND before our end time
			sQuery += "startUTC>=?" + " AND " + "startUTC<?";
			sWhereValues.Add(BaseTable.ToDateTime(dtStartTime, true).ToString());
			sWhereValues.Add(BaseTable.ToDateTime(dtEndTime, true).ToString());
			// OR event ends after our start time and ON OR BEFORE our end time
			sQuery += " OR " + "endUTC>?" + " AND " + "endUTC<=?";
			sWhereValues.Add(BaseTable.ToDateTime(dtStartTime, true).ToString());
			sWhereValues.Add(BaseTable.ToDateTime(dtEndTime, true).ToString());
			// OR event starts before our start time and ends after our end time
			sQuery += " OR " + "startUTC<?" + " AND " + "endUTC>?";
			sWhereValues.Add(BaseTable.ToDateTime(dtStartTime, true).ToString());
			sWhereValues.Add(BaseTable.ToDateTime(dtEndTime, true).ToString());
			sQuery += ")";
			// Rows with busyStatus 0 are never reported, and the user filter applies only for a
			// nonzero lUserID.
			sQuery += " AND " + "busyStatus!=?";
			sWhereValues.Add(0.ToString());
			if (lUserID != 0)
			{
				sQuery += " AND " + "userID=?";
				sWhereValues.Add(lUserID.ToString());
			}

			// Rows come back ordered by startUTC, and only the first row for each master_id is
			// kept. The ignored event is still recorded as found, so its later rows are skipped
			// too.
			Dictionary<long, bool>	conflictFound = new Dictionary<long, bool>();
			using (DataTable calendarConflictTable = App.DB.InternalEvents.GetRecords(sQuery, sWhereValues.ToArray(), "startUTC"))
			{
				if (calendarConflictTable != null &&
					calendarConflictTable.Rows.Count > 0)
				{
					foreach (DataRow row in calendarConflictTable.Rows)
					{
						CalendarConflictInfo conflict = new CalendarConflictInfo();
						conflict.EventID = (long)row["master_id"];
						conflict.InternalEventID = (long)row["_id"];
						conflict.Subject = row["subject"] as string;
						conflict.StartTime = BaseTable.ToDateTime((long)row["startUTC"]).ToLocalTime();
						conflict.EndTime = BaseTable.ToDateTime((long)row["endUTC"]).ToLocalTime();
						conflict.Allday = ((long)row["isAllDay"] == 1);
						if (!conflictFound.ContainsKey(conflict.EventID))
						{
							if (lIgnoreEventID == 0 || lIgnoreEventID != conflict.EventID)
								conflicts.Add(conflict);
							conflictFound[conflict.EventID] = true;
						}
					}
				}
			}

			return conflicts;
		}

		public static List<CalendarOpenTimeSlotInfo> FindOpenTimeSlots(DateTime dtStartTime, DateTime dtEndTime, long lDurationMinutes, long lUserID)
		{
			// An empty or reversed range returns null rather than an empty list, so callers must
			// check for null.
			if (dtEndTime <= dtStartTime)
				return null;

			List<CalendarOpenTimeSlotInfo>		slots = new List<CalendarOpenTimeSlotInfo>();

			string		sQuery = null;
			List<string>	sWhereValues = new List<string>();
			// Same overlap query as FindEventConflicts, but it filters out all-day rows instead of
			// filtering on busyStatus, so all-day events never block a slot.
			sQuery = "(";
			// Event starts on or after our start time AND before our end time
			sQuery += "startUTC>=?" + " AND " + "startUTC<?";
			sWhereValues.Add(BaseTable.ToDateTime(dtStartTime, true).ToString());
			sWhereValues.Add(BaseTable.ToDateTime(dtEndTime, true).ToString());
			// OR event ends after our start time and ON OR BEFORE our end time
			sQuery += " OR " + "endUTC>?" + " AND " + "endUTC<=?";
			sWhereValues.Add(BaseTable.ToDateTime(dtStartTime, true).ToString());
			sWhereValues.Add(BaseTable.ToDateTime(dtEndTime, true).ToString());
			// OR event starts before our start time and ends after our end time
			sQuery += " OR " + "startUTC<?" + " AND " + "endUTC>?";
			sWhereValues.Add(BaseTable.ToDateTime(dtStartTime, true).ToString());
			sWhereValues.Add(BaseTable.ToDateTime(dtEndTime, true).ToString());
			sQuery += ")";
			sQuery += " AND " + "isAllDay =? ";
			sWhereValues.Add("0");
			if (lUserID != 0)
			{
				sQuery += " AND " + "userID=?";
				sWhereValues.Add(lUserID.ToString());
			}

			// One cell per minute of the range, 0 for free and 1 for busy. For example, 9:00 to
			// 11:00 gives 120 cells, and an event from 9:30 to 10:00 marks cells 30 to 59.
			int iArraySize = (int)(dtEndTime - dtStartTime).TotalMinutes;
			int[] minuteArray = new int[iArraySize];
			FillMinuteArray(minuteArray, 0, iArraySize - 1, 0);
			using (DataTable calendarConflictTable = App.DB.InternalEvents.GetRecords(sQuery, sWhereValues.ToArray(), "startUTC"))
			{
				if (calendarConflictTable != null &&
					calendarConflictTable.Rows.Count > 0)
				{
					foreach (DataRow row in calendarConflictTable.Rows)
					{
						DateTime dtStart = BaseTable.ToDateTime((long)row["startUTC"]).ToLocalTime();
						DateTime dtEnd = BaseTable.ToDateTime((long)row["endUTC"]).ToLocalTime();
						// Offsets count from the range start, so an event that starts earlier gets
						// a negative index and a long one runs past the end; FillMinuteArray
						// clamps both.
						int startIndex = (int)(dtStart - dtStartTime).TotalMinutes;
						int endIndex = startIndex + (int)(dtEnd - dtStart).TotalMinutes;
						FillMinuteArray(minuteArray, startIndex, endIndex, 1);
					}
				}
			}
			// A free run opens at the first 0 and closes at the next 1, or at the last cell with i
			// + 1 as its end. In the example this gives 9:00 to 9:30 and 10:00 to 11:00, in time
			// order.
			int iStartIndex = -1;
			for (int i = 0; i < minuteArray.Length; i++)
			{
				if (iStartIndex < 0 && minuteArray[i] == 0)
					iStartIndex = i;
				else if (iStartIndex >= 0 && minuteArray[i] == 1)
				{
					slots.Add(new CalendarOpenTimeSlotInfo(dtStartTime.AddMinutes(iStartIndex), dtStartTime.AddMinutes(i)));
					iStartIndex = -1;
				}
				else if (iStartIndex >= 0 && i == minuteArray.Length - 1)
				{
					slots.Add(new CalendarOpenTimeSlotInfo(dtStartTime.AddMinutes(iStartIndex), dtStartTime.AddMinutes(i + 1)));
					iStartIndex = -1;
				}
			}

			// A 45 minute minimum drops the 30 minute slot at 9:00, and a value of zero or less
			// keeps every slot. Walking backward keeps the indexes valid while items are removed.
			if (lDurationMinutes > 0)
			{
				// Remove any slots that are too small
				for (int i = slots.Count - 1; i >= 0; i--)
				{
					if (slots[i].DurationMinutes < lDurationMinutes)
						slots.RemoveAt(i);
				}
			}

			return slots;
		}

		private static void FillMinuteArray(int[] iMinuteArray, int iStartIndex, int iEndIndex, int iValue)
		{
			// Clamping lets callers pass offsets outside the array without an
			// IndexOutOfRangeException.
			if (iStartIndex < 0)
				iStartIndex = 0;
			if (iEndIndex >= iMinuteArray.Length)
				iEndIndex = iMinuteArray.Length;
			// The end index is exclusive, so an event from minute 30 to 60 marks cells 30 to 59
			// and the cell at 60 stays free. A clamped end becomes Length, so the last
			// minute of the range is marked too.
			for (int i = iStartIndex; i < iEndIndex; i++)
			{
				iMinuteArray[i] = iValue;
			}
		}

		// Takes a start time option and an optional time of the day to start at to come up with a start date
		public static DateTime GetDateFromStartDateOption(StartDateOption option, DateTime dtStartTime, bool bAllday)
		{
			// Passes hour 12 as the fallback, which matters only when dtStartTime is
			// DateTime.MinValue, then rebuilds the result from its own components.
			DateTime	dtDate = GetDateFromStartDateOption(option, dtStartTime, 12, bAllday);
			dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond, dtDate.Kind);
			return dtDate;
		}
		public static DateTime GetDateFromStartDateOption(StartDateOption option, DateTime dtStartTime, long lStartHour, bool bAllday)
		{
			return GetDateFromStartDateOption(option, dtStartTime, lStartHour, bAllday, false);
		}
		public static DateTime GetDateFromStartDateOption(StartDateOption option, DateTime dtStartTime, long lStartHour, bool bAllday, bool bAllowPastForToday)
		{
			long iStartMinute = 0;
			DateTime dtDate = DateTime.MinValue;
			DateTime dtNow = DateTime.Now;
			DateTime dtDateToday = DateTime.Today;
			DateTime dtDateTomorrow = DateTime.MinValue;
			// A real start time overrides lStartHour, so the event's own hour and minute carry
			// over to the new date.
			if (dtStartTime != DateTime.MinValue)
			{
				lStartHour = dtStartTime.Hour;
				iStartMinute = dtStartTime.Minute;
			}
			dtDateToday = new DateTime(dtDateToday.Year, dtDateToday.Month, dtDateToday.Day, 0, 0, 0, 0, DateTimeKind.Local);
			dtDateTomorrow = dtDateToday.AddDays(1);
			switch (option)
			{
				// Today ignores the hour settings. Minutes 0 to 14 round down to the hour, 15 to
				// 44 to half past, and 45 to 59 to the next hour: 10:20 gives 10:30 and 10:50
				// gives 11:00. 10:10 gives 10:00, which has passed, so it becomes 10:30 unless
				// bAllowPastForToday is set.
				case StartDateOption.Today:
					{
						// Round to nearest 30 minutes
						int iMins = (15 + dtNow.Minute) / 30 * 30;
						dtDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, 0, 0, 0, DateTimeKind.Local);
						dtDate = dtDate.AddMinutes(iMins);
						// Not allowing a past time.  Fine for most uses, but at times, like when moving an event, we
						// actually want to move an event to a pasttime
						if (!bAllowPastForToday && dtDate < dtNow)
							dtDate = dtDate.AddMinutes(30);
					}
					break;
				case StartDateOption.Tomorrow:
					// Use tomorrow but use user time pref
					dtDate = dtDateTomorrow;
					dtDate = dtDate.AddHours(lStartHour);
					dtDate = dtDate.AddMinutes(iStartMinute);
					break;
				default:
					{
						DayOfWeek dow = DayOfWeek.Monday;
						switch (option)
						{
							case StartDateOption.Monday:
								dow = DayOfWeek.Monday;
								break;
							case StartDateOption.Tuesday:
								dow = DayOfWeek.Tuesday;
								break;
							case StartDateOption.Wednesday:
								dow = DayOfWeek.Wednesday;
								break;
							case StartDateOption.Thursday:
								dow = DayOfWeek.Thursday;
								break;
							case StartDateOption.Friday:
								dow = DayOfWeek.Friday;
								break;
						}
						// The weekday search starts from tomorrow, so choosing today's own weekday
						// lands a week later: on a Monday, Monday means seven days ahead.
						dtDate = dtDateTomorrow;
						while (dtDate.DayOfWeek != dow)
						{
							dtDate = dtDate.AddDays(1);
						}
						dtDate = dtDate.AddHours(lStartHour);
						dtDate = dtDate.AddMinutes(iStartMinute);
					}
					break;
			}
			// All-day results are pinned to noon UTC on the chosen calendar date, dropping the
			// time of day.
			if (bAllday)
				dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
			return dtDate;
		}

		// Moves an event to the start of a date, keeping the same length
		public static void MoveEvent(long lInternalEventID, StartDateOption option)
		{
			MoveEvent(lInternalEventID, option, false);
		}
		public static void MoveEvent(long lInternalEventID, StartDateOption option, bool bRequireOpenSlot)
		{
			long lEventID = 0;
			DateTime	dtStart = DateTime.MinValue;
			DateTime	dtEnd = DateTime.MinValue;
			bool bAllday = false;
			// The preference hour, or 8 without preferences, matters only when no row is found,
			// because a found row's start time overrides it.
			long lStartHour = App.Prefs!=null ? App.Prefs.Events.StartOfDayHour : 8;
			long lUserID = 0;
			using (DataTable table = App.DB.InternalEvents.GetRecord(lInternalEventID))
			{
				if (table != null && table.Rows.Count > 0)
				{
					DataRow eventRow = table.Rows[0];
					lEventID = (long)eventRow["master_id"];
					dtStart = BaseTable.ToDateTime((long)eventRow["startUTC"]);
					dtEnd = BaseTable.ToDateTime((long)eventRow["endUTC"]);
					bAllday = ((long)eventRow["isAllDay"] == 1);
					lUserID = eventRow.GetInt64("userID", 0);
					if (!bAllday)
					{
						dtStart = dtStart.ToLocalTime();
						dtEnd = dtEnd.ToLocalTime();
					}
				}
			}
			// The event's length also serves as the minimum slot size, so a 45 minute event only
			// moves into a free run of at least 45 minutes.
			long lMinutes = (long)(dtEnd - dtStart).TotalMinutes;
			DateTime dtDate = GetDateFromStartDateOption(option, dtStart, lStartHour, bAllday);
			// The search window runs from the target time to the local midnight after the target
			// date; for all-day events that end sits at noon UTC.
			DateTime dtEnd2 = (new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 0, 0, 0, 0, DateTimeKind.Local)).AddDays(1);
			if (bAllday)
			{
				dtEnd2 = new DateTime(dtEnd2.Year, dtEnd2.Month, dtEnd2.Day, 12, 0, 0, 0, DateTimeKind.Utc);
			}
			if (bRequireOpenSlot)
			{
				// Slots come back in time order, so the earliest one that fits is used. With no
				// slot, the event goes to the target time even if it is busy.
				List<CalendarOpenTimeSlotInfo> openSlots = FindOpenSlots(dtDate, dtEnd2, lMinutes, lUserID);
				if (	openSlots != null &&
						openSlots.Count > 0)
				{
					DateTime dtStart2 = openSlots[0].StartTime;
					App.DB.MoveEvent(lEventID, lInternalEventID, dtStart2, bAllday, -1);
				}
				else
				{
					App.DB.MoveEvent(lEventID, lInternalEventID, dtDate, bAllday, -1);
				}
			}
			else
			{
				App.DB.MoveEvent(lEventID, lInternalEventID, dtDate, bAllday, -1);
			}
		}
		public static List<CalendarOpenTimeSlotInfo> FindOpenSlots(DateTime dtStartTime, DateTime dtEndTime, long lMinDurationMinutes, long lUserID)
		{
			return FindOpenTimeSlots(dtStartTime, dtEndTime, lMinDurationMinutes, lUserID);
		}
		public static void MoveInternalEventToDate(long lInternalEventID, DateTime dtDate)
		{
			MoveEventToDate(0, lInternalEventID, dtDate);
		}
		public static void MoveEventToDate(long lEventID, DateTime dtDate)
		{
			MoveEventToDate(lEventID, 0, dtDate);
		}
		public static void MoveEventToDate(long lEventID, long lInternalEventID, DateTime dtDate)
		{
			// At least one positive ID is required. When an internal ID is given, its row is read
			// and that row's master_id replaces lEventID.
			if (lEventID <= 0 && lInternalEventID <= 0)
			{
				Log.e(TAG, "MoveEventToDate() failed, invalid event/internal id");
				return;
			}

			DateTime dtStart = DateTime.MinValue;
			DateTime dtEnd = DateTime.MinValue;
			bool bAllday = false;
			if (lInternalEventID > 0)
			{
				using (DataTable table = App.DB.InternalEvents.GetRecord(lInternalEventID))
				{
					if (table != null && table.Rows.Count > 0)
					{
						DataRow eventRow = table.Rows[0];
						lEventID = (long)eventRow["master_id"];
						dtStart = BaseTable.ToDateTime((long)eventRow["startUTC"]);
						dtEnd = BaseTable.ToDateTime((long)eventRow["endUTC"]);
						bAllday = ((long)eventRow["isAllDay"] == 1);
						if (!bAllday)
						{
							dtStart = dtStart.ToLocalTime();
							dtEnd = dtEnd.ToLocalTime();
						}
					}
				}
			}
			else if (lEventID > 0)
			{
				// Event rows use different column names from internal rows: startTimestampUTC,
				// endTimestampUTC and allDay.
				using (DataTable table = App.DB.Events.GetRecord(lEventID))
				{
					if (table != null && table.Rows.Count > 0)
					{
						DataRow eventRow = table.Rows[0];
						dtStart = BaseTable.ToDateTime((long)eventRow["startTimestampUTC"]);
						dtEnd = BaseTable.ToDateTime((long)eventRow["endTimestampUTC"]);
						bAllday = ((long)eventRow["allDay"] == 1);
						if (!bAllday)
						{
							dtStart = dtStart.ToLocalTime();
							dtEnd = dtEnd.ToLocalTime();
						}
					}
				}
			}
			// A year of 1900 or earlier means no row was read and the MinValue defaults remain, so
			// nothing is moved.
			if (dtStart.Year > 1900)
			{
				TimeSpan ts = dtEnd - dtStart;

				dtStart = dtStart.ToLocalTime();
				// Only the date changes, taking the time of day from the old start: an event at
				// 14:15 still starts at 14:15 on the new date.
				dtStart = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtStart.Hour, dtStart.Minute, dtStart.Second, dtStart.Millisecond, DateTimeKind.Local);
				dtEnd = dtStart + ts;
				App.DB.MoveEvent(lEventID, lInternalEventID, dtStart, bAllday, -1);
			}
		}

	}
}
