using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Reads and writes the recurrence rule of events and tasks ("RRULE:FREQ=...;INTERVAL=..."),
    /// expands it into instances between two dates, and keeps the list of excluded dates.
    /// Exception dates are stored as milliseconds since 1970 of midnight UTC of the excluded day,
    /// separated by commas. A rule part X-REGENERATIVE=1 marks a task that repeats counted from
    /// the day it is completed; its COUNT is the number of occurrences left.
    /// </summary>
    public class RecurringHelper
    {
        public const int RECUR_NONE = 0;
        public const int RECUR_DAILY = 1;
        public const int RECUR_WEEKLY = 2;
        public const int RECUR_MONTHLY_BY_DAY = 3;     // e.g. the 2nd Tuesday
        public const int RECUR_MONTHLY_BY_DATE = 4;    // e.g. the 15th
        public const int RECUR_YEARLY_BY_DAY = 5;      // e.g. the last Monday of May
        public const int RECUR_YEARLY_BY_DATE = 6;     // e.g. March 5

        private const string PREFIX = "RRULE:";
        private const string PART_REGENERATIVE = "X-REGENERATIVE";
        private const int MAX_ITERATIONS = 100000;

        public class RecurringInstance
        {
            public DateTime m_dtStartDate;
            public DateTime m_dtEndDate;
            /// <summary>True when the series has no instance after this one.</summary>
            public bool LastInstance;
        }

        public int m_iRecurrenceType = RECUR_NONE;
        public int m_iInterval = 1;
        /// <summary>Days of the week as bits, see convertCalendarDayOfWeek; 0 = the start's day.</summary>
        public int m_iDayOfWeek = 0;
        /// <summary>Day of the month for the by-date types; 0 = the start's day.</summary>
        public int m_iByDay = 0;
        /// <summary>Week of the month for the by-day types (1-5, -1 = last); 0 = the start's week.</summary>
        public int m_iWeekOfMonth = 0;
        /// <summary>Month for the yearly types; 0 = the start's month.</summary>
        public int m_iMonth = 0;
        /// <summary>Number of occurrences (COUNT), -1 when not limited.</summary>
        public int m_iOccurrences = -1;
        /// <summary>Last day of the series (UNTIL), DateTime.MaxValue when open.</summary>
        public DateTime m_dtRecurrenceEndDate = DateTime.MaxValue;
        public bool m_bAllday = false;
        public bool m_bRegenerative = false;

        private DateTime m_dtStart;
        private readonly SortedSet<long> m_setExceptions = new SortedSet<long>();
        private readonly List<string> m_listOtherParts = new List<string>();

        public RecurringHelper(string sRRule, DateTime dtStart) : this(sRRule, dtStart, null, null)
        {
        }

        public RecurringHelper(string sRRule, DateTime dtStart, string sExceptions) : this(sRRule, dtStart, sExceptions, null)
        {
        }

        public RecurringHelper(string sRRule, DateTime dtStart, string sExceptions, string sID)
        {
            // sID (the record's sync identifier) is not needed to read the rule.
            m_dtStart = dtStart;
            Parse(sRRule);
            ParseExceptions(sExceptions);
        }

        /// <summary>Bit of a day of the week in m_iDayOfWeek: Sunday 1, Monday 2 ... Saturday 64.</summary>
        public static int convertCalendarDayOfWeek(DayOfWeek day)
        {
            return 1 << (int)day;
        }

        private static readonly string[] DAY_CODES = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        private void Parse(string sRRule)
        {
            if (string.IsNullOrWhiteSpace(sRRule)) { return; }

            string sRule = sRRule.Trim();
            if (sRule.StartsWith(PREFIX, StringComparison.OrdinalIgnoreCase)) { sRule = sRule.Substring(PREFIX.Length); }

            string sFreq = null;
            string sByDay = null;
            bool bByMonthDay = false;
            int iSetPos = 0;
            foreach (string sPartRaw in sRule.Split(';'))
            {
                string sPart = sPartRaw.Trim();
                int iEq = sPart.IndexOf('=');
                if (iEq <= 0) { continue; }
                string sName = sPart.Substring(0, iEq).Trim().ToUpperInvariant();
                string sValue = sPart.Substring(iEq + 1).Trim();
                int iValue;
                switch (sName)
                {
                    case "FREQ": sFreq = sValue.ToUpperInvariant(); break;
                    case "INTERVAL": if (int.TryParse(sValue, out iValue) && iValue > 0) { m_iInterval = iValue; } break;
                    case "COUNT": if (int.TryParse(sValue, out iValue)) { m_iOccurrences = iValue; } break;
                    case "UNTIL": m_dtRecurrenceEndDate = ParseUntil(sValue); break;
                    case "BYDAY": sByDay = sValue.ToUpperInvariant(); break;
                    case "BYMONTHDAY": if (int.TryParse(sValue.Split(',')[0], out iValue)) { m_iByDay = iValue; bByMonthDay = true; } break;
                    case "BYMONTH": if (int.TryParse(sValue.Split(',')[0], out iValue) && iValue >= 1 && iValue <= 12) { m_iMonth = iValue; } break;
                    case "BYSETPOS": int.TryParse(sValue.Split(',')[0], out iSetPos); break;
                    case PART_REGENERATIVE: m_bRegenerative = sValue == "1" || sValue.Equals("TRUE", StringComparison.OrdinalIgnoreCase); break;
                    case "WKST": break;
                    default: m_listOtherParts.Add(sPart); break;
                }
            }

            int iWeek = 0;
            if (sByDay != null)
            {
                foreach (string sDayRaw in sByDay.Split(','))
                {
                    string sDay = sDayRaw.Trim();
                    if (sDay.Length < 2) { continue; }
                    int iDay = Array.IndexOf(DAY_CODES, sDay.Substring(sDay.Length - 2));
                    if (iDay < 0) { continue; }
                    m_iDayOfWeek |= convertCalendarDayOfWeek((DayOfWeek)iDay);
                    int iNum;
                    if (sDay.Length > 2 && int.TryParse(sDay.Substring(0, sDay.Length - 2), out iNum)) { iWeek = iNum; }
                }
                if (iWeek == 0 && iSetPos != 0) { iWeek = iSetPos; }
            }

            switch (sFreq)
            {
                case "DAILY": m_iRecurrenceType = RECUR_DAILY; break;
                case "WEEKLY": m_iRecurrenceType = RECUR_WEEKLY; break;
                case "MONTHLY":
                    m_iRecurrenceType = (iWeek != 0 && !bByMonthDay) ? RECUR_MONTHLY_BY_DAY : RECUR_MONTHLY_BY_DATE;
                    break;
                case "YEARLY":
                    m_iRecurrenceType = (iWeek != 0 && !bByMonthDay) ? RECUR_YEARLY_BY_DAY : RECUR_YEARLY_BY_DATE;
                    break;
                default: m_iRecurrenceType = RECUR_NONE; break;
            }
            if (iWeek != 0) { m_iWeekOfMonth = iWeek; }
        }

        /// <summary>UNTIL as a date: a UTC time is taken on its local day, a plain date as it is.</summary>
        private static DateTime ParseUntil(string sValue)
        {
            DateTime dt;
            string[] formats = { "yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss", "yyyyMMdd" };
            if (DateTime.TryParseExact(sValue, formats[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dt))
            {
                dt = dt.ToLocalTime();
            }
            else if (!DateTime.TryParseExact(sValue, new[] { formats[1], formats[2] }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return DateTime.MaxValue;
            }
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local);
        }

        private void ParseExceptions(string sExceptions)
        {
            if (string.IsNullOrWhiteSpace(sExceptions)) { return; }
            foreach (string sToken in sExceptions.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long lDate;
                DateTime dt;
                if (long.TryParse(sToken, out lDate))
                {
                    addException(lDate);
                }
                else if (DateTime.TryParseExact(sToken, new[] { "yyyyMMdd'T'HHmmss'Z'", "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    addException(dt);
                }
                // Anything else is not a date and is skipped.
            }
        }

        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static long DayKey(DateTime dt)
        {
            return (long)(new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Utc) - EPOCH).TotalMilliseconds;
        }

        /// <summary>Excludes the day of dtDate (its year, month and day as given).</summary>
        public void addException(DateTime dtDate)
        {
            m_setExceptions.Add(DayKey(dtDate));
        }

        /// <summary>Excludes the UTC day of a stored date (milliseconds since 1970).</summary>
        public void addException(long lDate)
        {
            addException(EPOCH.AddMilliseconds(lDate));
        }

        public int getExceptionCount()
        {
            return m_setExceptions.Count;
        }

        /// <summary>The i-th excluded day, earliest first, as stored (milliseconds since 1970).</summary>
        public long getException(int i)
        {
            return m_setExceptions.ElementAt(i);
        }

        public void clearExceptions()
        {
            m_setExceptions.Clear();
        }

        public string getExceptions()
        {
            return string.Join(",", m_setExceptions.Select(l => l.ToString(CultureInfo.InvariantCulture)));
        }

        private int DayMask(DateTime dtAnchor)
        {
            return m_iDayOfWeek != 0 ? m_iDayOfWeek : convertCalendarDayOfWeek(dtAnchor.DayOfWeek);
        }

        private static int WeekOfMonth(DateTime dt)
        {
            return (dt.Day - 1) / 7 + 1;
        }

        private static DayOfWeek FirstDay(int iMask)
        {
            for (int i = 0; i < 7; i++)
            {
                if ((iMask & (1 << i)) != 0) { return (DayOfWeek)i; }
            }
            return DayOfWeek.Sunday;
        }

        /// <summary>The iWeek-th (1-5, or -1 for the last) given weekday of a month, or null.</summary>
        private static DateTime? NthWeekday(int iYear, int iMonth, DayOfWeek day, int iWeek)
        {
            if (iWeek > 0)
            {
                DateTime dt = new DateTime(iYear, iMonth, 1);
                dt = dt.AddDays(((int)day - (int)dt.DayOfWeek + 7) % 7 + 7 * (iWeek - 1));
                return dt.Month == iMonth ? dt : (DateTime?)null;
            }
            DateTime last = new DateTime(iYear, iMonth, DateTime.DaysInMonth(iYear, iMonth));
            last = last.AddDays(-(((int)last.DayOfWeek - (int)day + 7) % 7));
            last = last.AddDays(7 * (iWeek + 1));
            return last.Month == iMonth ? last : (DateTime?)null;
        }

        private static DateTime? DayOfMonth(int iYear, int iMonth, int iDay)
        {
            int iDays = DateTime.DaysInMonth(iYear, iMonth);
            if (iDay < 0) { iDay = iDays + 1 + iDay; }
            if (iDay < 1 || iDay > iDays) { return null; }
            return new DateTime(iYear, iMonth, iDay);
        }

        /// <summary>Days of period k of the rule (wall-clock dates, no time), in order.</summary>
        private IEnumerable<DateTime> PeriodDates(DateTime dtAnchor, int k)
        {
            int iStep = k * m_iInterval;
            int iWeek = m_iWeekOfMonth != 0 ? m_iWeekOfMonth : WeekOfMonth(dtAnchor);
            int iMonthOfYear = m_iMonth != 0 ? m_iMonth : dtAnchor.Month;
            int iDayOfMonth = m_iByDay != 0 ? m_iByDay : dtAnchor.Day;
            switch (m_iRecurrenceType)
            {
                case RECUR_DAILY:
                    {
                        DateTime dt = dtAnchor.Date.AddDays(iStep);
                        if (m_iDayOfWeek == 0 || (m_iDayOfWeek & convertCalendarDayOfWeek(dt.DayOfWeek)) != 0) { yield return dt; }
                        break;
                    }
                case RECUR_WEEKLY:
                    {
                        int iMask = DayMask(dtAnchor);
                        DateTime dtWeek = dtAnchor.Date.AddDays(-(int)dtAnchor.DayOfWeek).AddDays(7 * iStep);
                        for (int i = 0; i < 7; i++)
                        {
                            if ((iMask & (1 << i)) != 0) { yield return dtWeek.AddDays(i); }
                        }
                        break;
                    }
                case RECUR_MONTHLY_BY_DAY:
                case RECUR_MONTHLY_BY_DATE:
                    {
                        DateTime dtMonth = new DateTime(dtAnchor.Year, dtAnchor.Month, 1).AddMonths(iStep);
                        DateTime? dt = m_iRecurrenceType == RECUR_MONTHLY_BY_DATE
                            ? DayOfMonth(dtMonth.Year, dtMonth.Month, iDayOfMonth)
                            : NthWeekday(dtMonth.Year, dtMonth.Month, FirstDay(DayMask(dtAnchor)), iWeek);
                        if (dt.HasValue) { yield return dt.Value; }
                        break;
                    }
                case RECUR_YEARLY_BY_DAY:
                case RECUR_YEARLY_BY_DATE:
                    {
                        int iYear = dtAnchor.Year + iStep;
                        DateTime? dt = m_iRecurrenceType == RECUR_YEARLY_BY_DATE
                            ? DayOfMonth(iYear, iMonthOfYear, iDayOfMonth)
                            : NthWeekday(iYear, iMonthOfYear, FirstDay(DayMask(dtAnchor)), iWeek);
                        if (dt.HasValue) { yield return dt.Value; }
                        break;
                    }
            }
        }

        private static TimeZoneInfo ZoneOf(string sTimeZone)
        {
            if (string.IsNullOrEmpty(sTimeZone) || sTimeZone.Equals("Local", StringComparison.OrdinalIgnoreCase)) { return TimeZoneInfo.Local; }
            if (sTimeZone.Equals("UTC", StringComparison.OrdinalIgnoreCase)) { return TimeZoneInfo.Utc; }
            return TimeZoneHelper.StandardIDToTimeZoneInfo(sTimeZone) ?? TimeZoneInfo.Local;
        }

        private static DateTime ToUtc(DateTime dt)
        {
            if (dt == DateTime.MaxValue || dt == DateTime.MinValue) { return dt; }
            return dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();
        }

        /// <summary>
        /// Instances that start at or after dtFrom (or are still running at dtFrom) and start no later
        /// than dtTo, at most iMax of them (0 = no limit). The rule is expanded in the wall clock of
        /// sTimeZone ("UTC", "Local" or a standard zone ID); the dates returned are UTC. Each
        /// instance lasts lDurationMs. A regenerative rule starts counting at dtFrom.
        /// </summary>
        public List<RecurringInstance> getInstances(DateTime dtFrom, DateTime dtTo, int iMax, long lDurationMs, string sTimeZone)
        {
            List<RecurringInstance> list = new List<RecurringInstance>();
            if (m_iRecurrenceType == RECUR_NONE) { return list; }

            TimeZoneInfo zone = ZoneOf(sTimeZone);
            DateTime dtFromUtc = ToUtc(dtFrom);
            DateTime dtToUtc = ToUtc(dtTo);
            TimeSpan duration = TimeSpan.FromMilliseconds(Math.Max(0, lDurationMs));

            DateTime dtAnchorUtc = m_bRegenerative && dtFrom != DateTime.MinValue ? dtFromUtc : ToUtc(m_dtStart);
            DateTime dtAnchor = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dtAnchorUtc, DateTimeKind.Utc), zone);
            TimeSpan timeOfDay = dtAnchor.TimeOfDay;

            int iGenerated = 0;
            RecurringInstance last = null;
            bool bSeriesEnded = false;
            bool bStopped = false;
            for (int k = 0; k < MAX_ITERATIONS && !bSeriesEnded && !bStopped; k++)
            {
                foreach (DateTime dtDay in PeriodDates(dtAnchor, k))
                {
                    if (dtDay < dtAnchor.Date) { continue; }
                    if (dtDay.Year >= 9999
                        || (m_iOccurrences >= 0 && iGenerated >= m_iOccurrences)
                        || (m_dtRecurrenceEndDate != DateTime.MaxValue && dtDay > m_dtRecurrenceEndDate.Date))
                    {
                        bSeriesEnded = true;
                        break;
                    }
                    iGenerated++;

                    DateTime dtWall = DateTime.SpecifyKind(dtDay + timeOfDay, DateTimeKind.Unspecified);
                    if (zone.IsInvalidTime(dtWall)) { dtWall = dtWall.AddHours(1); }
                    DateTime dtStartUtc = TimeZoneInfo.ConvertTimeToUtc(dtWall, zone);
                    if (m_setExceptions.Contains(DayKey(dtDay))) { continue; }
                    if (dtStartUtc < dtFromUtc && dtStartUtc + duration <= dtFromUtc) { continue; }
                    if ((dtToUtc != DateTime.MaxValue && dtStartUtc > dtToUtc) || (iMax > 0 && list.Count >= iMax))
                    {
                        bStopped = true;
                        break;
                    }
                    last = new RecurringInstance { m_dtStartDate = dtStartUtc, m_dtEndDate = dtStartUtc + duration };
                    list.Add(last);
                }
            }

            // Nothing follows the last instance listed when the series itself ran out after it.
            if (last != null && bSeriesEnded)
            {
                last.LastInstance = true;
            }
            return list;
        }

        private string DayCodes(int iMask)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                if ((iMask & (1 << i)) != 0) { list.Add(DAY_CODES[i]); }
            }
            return string.Join(",", list);
        }

        /// <summary>The rule as stored, "RRULE:FREQ=...", or "" when it does not repeat.</summary>
        public string toRRule()
        {
            if (m_iRecurrenceType == RECUR_NONE) { return ""; }

            // Parts left at 0 follow the start date, as in the stored rule, so they are not
            // written; only the position of a by-day rule must be spelled out.
            DateTime dtStart = m_dtStart.Kind == DateTimeKind.Utc && !m_bAllday ? m_dtStart.ToLocalTime() : m_dtStart;
            int iWeek = m_iWeekOfMonth != 0 ? m_iWeekOfMonth : WeekOfMonth(dtStart);
            string sWeekday = iWeek.ToString(CultureInfo.InvariantCulture) + DAY_CODES[(int)FirstDay(DayMask(dtStart))];

            StringBuilder sb = new StringBuilder(PREFIX);
            switch (m_iRecurrenceType)
            {
                case RECUR_DAILY:
                    sb.Append("FREQ=DAILY");
                    break;
                case RECUR_WEEKLY:
                    sb.Append("FREQ=WEEKLY");
                    break;
                case RECUR_MONTHLY_BY_DAY:
                case RECUR_MONTHLY_BY_DATE:
                    sb.Append("FREQ=MONTHLY");
                    break;
                default:
                    sb.Append("FREQ=YEARLY");
                    break;
            }
            sb.Append(";INTERVAL=").Append(m_iInterval.ToString(CultureInfo.InvariantCulture));
            if ((m_iRecurrenceType == RECUR_YEARLY_BY_DAY || m_iRecurrenceType == RECUR_YEARLY_BY_DATE) && m_iMonth != 0)
            {
                sb.Append(";BYMONTH=").Append(m_iMonth.ToString(CultureInfo.InvariantCulture));
            }
            if (m_iRecurrenceType == RECUR_MONTHLY_BY_DAY || m_iRecurrenceType == RECUR_YEARLY_BY_DAY)
            {
                sb.Append(";BYDAY=").Append(sWeekday);
            }
            else if ((m_iRecurrenceType == RECUR_DAILY || m_iRecurrenceType == RECUR_WEEKLY) && m_iDayOfWeek != 0)
            {
                sb.Append(";BYDAY=").Append(DayCodes(m_iDayOfWeek));
            }
            else if ((m_iRecurrenceType == RECUR_MONTHLY_BY_DATE || m_iRecurrenceType == RECUR_YEARLY_BY_DATE) && m_iByDay != 0)
            {
                sb.Append(";BYMONTHDAY=").Append(m_iByDay.ToString(CultureInfo.InvariantCulture));
            }
            // A series cut at an end date keeps the end date; RRULE takes only one of the two.
            if (m_dtRecurrenceEndDate != DateTime.MaxValue) { sb.Append(";UNTIL=").Append(m_dtRecurrenceEndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)); }
            else if (m_iOccurrences >= 0) { sb.Append(";COUNT=").Append(m_iOccurrences.ToString(CultureInfo.InvariantCulture)); }
            if (m_bRegenerative) { sb.Append(";").Append(PART_REGENERATIVE).Append("=1"); }
            foreach (string sPart in m_listOtherParts) { sb.Append(";").Append(sPart); }
            return sb.ToString();
        }

        /// <summary>The rule in words, one line for the pattern and one for its end, joined by CRLF.</summary>
        public string getDisplayText()
        {
            if (m_iRecurrenceType == RECUR_NONE) { return ""; }

            DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
            DateTime dtStart = m_dtStart.Kind == DateTimeKind.Utc && !m_bAllday ? m_dtStart.ToLocalTime() : m_dtStart;
            int iWeek = m_iWeekOfMonth != 0 ? m_iWeekOfMonth : WeekOfMonth(dtStart);
            string sWeek = iWeek < 0 ? "last" : iWeek == 1 ? "1st" : iWeek == 2 ? "2nd" : iWeek == 3 ? "3rd" : iWeek + "th";
            string sDayName = dtfi.GetDayName(FirstDay(DayMask(dtStart)));
            int iMonth = m_iMonth != 0 ? m_iMonth : dtStart.Month;
            int iDay = m_iByDay != 0 ? m_iByDay : dtStart.Day;
            string sEvery = m_iInterval > 1 ? "Every " + m_iInterval + " " : "Every ";

            string sText;
            switch (m_iRecurrenceType)
            {
                case RECUR_DAILY:
                    sText = m_iInterval > 1 ? sEvery + "days" : "Daily";
                    if (m_iDayOfWeek != 0) { sText += " on " + string.Join(", ", Enumerable.Range(0, 7).Where(i => (m_iDayOfWeek & (1 << i)) != 0).Select(i => dtfi.GetAbbreviatedDayName((DayOfWeek)i))); }
                    break;
                case RECUR_WEEKLY:
                    sText = (m_iInterval > 1 ? sEvery + "weeks" : "Weekly") + " on "
                        + string.Join(", ", Enumerable.Range(0, 7).Where(i => (DayMask(dtStart) & (1 << i)) != 0).Select(i => dtfi.GetAbbreviatedDayName((DayOfWeek)i)));
                    break;
                case RECUR_MONTHLY_BY_DAY:
                    sText = (m_iInterval > 1 ? sEvery + "months" : "Monthly") + " on the " + sWeek + " " + sDayName;
                    break;
                case RECUR_MONTHLY_BY_DATE:
                    sText = (m_iInterval > 1 ? sEvery + "months" : "Monthly") + " on day " + iDay;
                    break;
                case RECUR_YEARLY_BY_DAY:
                    sText = (m_iInterval > 1 ? sEvery + "years" : "Yearly") + " on the " + sWeek + " " + sDayName + " of " + dtfi.GetMonthName(iMonth);
                    break;
                default:
                    sText = (m_iInterval > 1 ? sEvery + "years" : "Yearly") + " on " + dtfi.GetMonthName(iMonth) + " " + iDay;
                    break;
            }
            if (m_bRegenerative) { sText += " after completion"; }
            if (m_dtRecurrenceEndDate != DateTime.MaxValue) { sText += "\r\nUntil " + m_dtRecurrenceEndDate.ToString(dtfi.LongDatePattern, dtfi); }
            else if (m_iOccurrences >= 0) { sText += "\r\n" + m_iOccurrences + " times"; }
            return sText;
        }
    }
}
