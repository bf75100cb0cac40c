using System;

namespace QuaviRex.Extensions
{
    public static class DateTimeExtensions
    {

        /// <summary>
        /// Counts calendar rows from the week start. For example, a 31-day month starting on a
        /// Wednesday, with Sunday as the first day, gives offset 3 and (31+3+6)/7 = 5.
        /// </summary>
        public static int WeeksInMonth(this DateTime dtValue, DayOfWeek firstDayOfWeek)
        {
            int iDaysInMonth = DateTime.DaysInMonth(dtValue.Year, dtValue.Month);
            DateTime firstOfMonth = new DateTime(dtValue.Year, dtValue.Month, 1);
            int iFirstDayOffset = 0;
            while (firstOfMonth.DayOfWeek != firstDayOfWeek)
            {
                firstOfMonth = firstOfMonth.AddDays(-1.0d);
                iFirstDayOffset++;
            }
            return (iDaysInMonth + iFirstDayOffset + 6) / 7;
        }

        public static bool IsToday(this DateTime dtValue)
        {
            DateTime dt = DateTime.Now;
            return (dtValue.Year == dt.Year && dtValue.Month == dt.Month && dtValue.Day == dt.Day);
        }

        public static bool IsSameDay(this DateTime dtValue, DateTime dtCompare)
        {
            return (dtValue.Year == dtCompare.Year && dtValue.Month == dtCompare.Month && dtValue.Day == dtCompare.Day);
        }


        /// <summary>
        /// This method converts a UTC dateTime object to a Local Datetime object, with the same 
        /// values in the DateTime.   Examples:   A UTC of 2015-12-1 9:00 AM converts to 2015-12-1 9:00 AM EST, which probably isn't correct because you have actually
        /// modified the value.
        /// </summary>
        /// <param name="dtValue"></param>
        /// <returns></returns>
        public static DateTime ToLocalWithSameValues(this DateTime dtValue)
        {
            // Only the Kind changes; the clock fields stay the same, so the instant moves by the
            // local UTC offset.
            return new DateTime(dtValue.Year, dtValue.Month, dtValue.Day, dtValue.Hour, dtValue.Minute, dtValue.Second, dtValue.Millisecond, DateTimeKind.Local);
        }


        /// <summary>
        /// This method converts a local Datetime object to a UTC Datetime object with the same values in the DateTime.    
        /// </summary>
        /// <param name="dtValue"></param>
        /// <returns></returns>
        public static DateTime ToUtcWithSameValues(this DateTime dtValue)
        {
            // Same as above, in the other direction: the Kind becomes Utc with the clock fields
            // unchanged.
            return new DateTime(dtValue.Year, dtValue.Month, dtValue.Day, dtValue.Hour, dtValue.Minute, dtValue.Second, dtValue.Millisecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// This method returns a datetime object on the last day in the month of the DateTime object provided, keeping its time of day and kind.
        /// </summary>
        /// <param name="dtValue"></param>
        /// <returns></returns>
        public static DateTime GetLastDateOfMonth(this DateTime dtValue)
        {
            return new DateTime(dtValue.Year, dtValue.Month, DateTime.DaysInMonth(dtValue.Year, dtValue.Month), dtValue.Hour, dtValue.Minute, dtValue.Second, dtValue.Millisecond, dtValue.Kind);
        }

        /// <summary>
        /// This method returns true if the Day/Month and year of the dtValue are equal.  It doesn't check hours, minutes, or seconds.  Right now, it doesn't check timezone either, so it is possible that between
        /// timezones that the dates are off, because you could be comparing a UTC time that is Dec-1 and the intended day could be Nov 30 local. So be careful with this.  It works better, though when the 
        /// DateTime objects are both in the same timezone.
        /// </summary>
        /// <param name="dtValue"></param>
        /// <param name="dtValue2"></param>
        /// <returns></returns>
        public static bool IsDayMonthYearEqual(this DateTime dtValue, DateTime dtValue2)
        {
            return (dtValue.Year == dtValue2.Year && dtValue.Month == dtValue2.Month && dtValue.Day == dtValue2.Day);
        }

    }
}
