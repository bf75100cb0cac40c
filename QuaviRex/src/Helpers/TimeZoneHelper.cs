using System;
using System.Globalization;
using System.Linq;
using TimeZoneConverter;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Time zones as records store them: by their standard (IANA) ID, e.g. "America/New_York",
    /// while Windows names them by its own IDs, e.g. "Eastern Standard Time".
    /// </summary>
    public static class TimeZoneHelper
    {
        /// <summary>How a grid column reads the time zone of its value.</summary>
        public enum TzParseOption
        {
            None = 0,
            Placement,
        }

        /// <summary>Standard ID of this computer's time zone.</summary>
        public static string CurrentTimezoneStandardID
        {
            get { return WindowsIDToStandardID(TimeZoneInfo.Local.Id); }
        }

        /// <summary>
        /// Standard ID for a Windows ID. An ID that is already standard, or unknown, is returned
        /// as it is.
        /// </summary>
        public static string WindowsIDToStandardID(string sWindowsID)
        {
            if (string.IsNullOrWhiteSpace(sWindowsID)) { return sWindowsID; }
            string sIana;
            if (TZConvert.TryWindowsToIana(sWindowsID, out sIana)) { return sIana; }
            return sWindowsID;
        }

        /// <summary>Windows ID for a standard ID, or null when the zone is unknown.</summary>
        public static string StandardIDToWindowsID(string sStandardID)
        {
            if (string.IsNullOrWhiteSpace(sStandardID)) { return null; }
            string sWindows;
            if (TZConvert.TryIanaToWindows(sStandardID, out sWindows)) { return sWindows; }
            if (TZConvert.KnownWindowsTimeZoneIds.Contains(sStandardID, StringComparer.OrdinalIgnoreCase)) { return sStandardID; }
            return null;
        }

        /// <summary>The zone for a standard (or Windows) ID, or null when it is unknown.</summary>
        public static TimeZoneInfo StandardIDToTimeZoneInfo(string sStandardID)
        {
            if (string.IsNullOrWhiteSpace(sStandardID)) { return null; }
            TimeZoneInfo tz;
            return TZConvert.TryGetTimeZoneInfo(sStandardID, out tz) ? tz : null;
        }

        public static TimeZoneInfo WindowsIDToTimeZoneInfo(string sWindowsID)
        {
            return StandardIDToTimeZoneInfo(sWindowsID);
        }

        /// <summary>
        /// A UTC time as the clock shows it in the zone with that standard ID; an unknown zone
        /// gives local time.
        /// </summary>
        public static DateTime ConvertUtcToTimeZone(DateTime dtUtc, string sStandardID)
        {
            TimeZoneInfo tz = StandardIDToTimeZoneInfo(sStandardID) ?? TimeZoneInfo.Local;
            if (dtUtc.Kind == DateTimeKind.Local) { dtUtc = dtUtc.ToUniversalTime(); }
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dtUtc, DateTimeKind.Utc), tz);
        }

        /// <summary>
        /// Start, end and saving of daylight time in a year (0 = this year), or null when the zone
        /// has none that year.
        /// </summary>
        public static DaylightTime GetDaylightTime(TimeZoneInfo tz, int iYear)
        {
            if (tz == null || !tz.SupportsDaylightSavingTime) { return null; }
            if (iYear <= 0) { iYear = DateTime.Now.Year; }

            // Some systems split a year into several rules, only one of them with a saving.
            TimeZoneInfo.AdjustmentRule rule = tz.GetAdjustmentRules().FirstOrDefault(r => r.DateStart.Year <= iYear && r.DateEnd.Year >= iYear && r.DaylightDelta != TimeSpan.Zero);
            if (rule == null) { return null; }

            return new DaylightTime(TransitionDate(rule.DaylightTransitionStart, iYear), TransitionDate(rule.DaylightTransitionEnd, iYear), rule.DaylightDelta);
        }

        private static DateTime TransitionDate(TimeZoneInfo.TransitionTime transition, int iYear)
        {
            TimeSpan time = transition.TimeOfDay.TimeOfDay;
            if (transition.IsFixedDateRule)
            {
                int iDay = Math.Min(transition.Day, DateTime.DaysInMonth(iYear, transition.Month));
                return new DateTime(iYear, transition.Month, iDay) + time;
            }

            // Week 1-4, or 5 for the last such day of the month.
            DateTime dt = new DateTime(iYear, transition.Month, 1);
            dt = dt.AddDays(((int)transition.DayOfWeek - (int)dt.DayOfWeek + 7) % 7 + 7 * (transition.Week - 1));
            while (dt.Month != transition.Month) { dt = dt.AddDays(-7); }
            return dt + time;
        }
    }
}
