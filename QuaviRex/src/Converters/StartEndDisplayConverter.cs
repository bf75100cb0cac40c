/*
 * Formats an event's start, end, all-day flag and optional time zone ID into a date range string.
 * The start and end arrive as longs and are converted with BaseTable.ToDateTime. With parameter 0
 * (the default) the times are shifted from UTC into the record's zone, or into local time when
 * there is no zone. All-day end dates are pulled back one day, and a zone name in parentheses is
 * appended. Parameter 1 formats the stored times as they are. IsReport chooses
 * DateTimeFormatter.GetDateRange over GetRelativeDateRange.
 */
using System;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Converters
{
    public class StartEndDisplayConverter : IMultiValueConverter
    {
        public bool IsReport = false;

        /// <summary>
        /// Both parameter groups use 0 for the time-zone-aware path, so the default parameter runs
        /// both the shift and the zone-label logic below.
        /// </summary>
        public const int PARAMETER_INTERNAL_EVENT = 0;
        public const int PARAMETER_UTC = 1;

        public const int PARAMETER_INTERNAL_EVENT_TIMEZONE = 0;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object value = null;
            int nParameter = ((parameter != null) && (parameter is int)) ? (int)parameter : PARAMETER_INTERNAL_EVENT;
            if ((values != null) && (values.Length >= 2) && (values[0] != DependencyProperty.UnsetValue) && (values[1] != DependencyProperty.UnsetValue) && (values[2] != DependencyProperty.UnsetValue))
            {
                DateTime dt1 = BaseTable.ToDateTime((long)values[0]);
                DateTime dt2 = BaseTable.ToDateTime((long)values[1]);
                bool bAllDayEvent = false;
                string sTimeZone = null;
                // The all-day flag accepts a long equal to 1 or a bool. Any other type counts as
                // not all-day.
                if (values[2] is long)
                    bAllDayEvent = (long)values[2] == 1;
                else if (values[2] is bool)
                    bAllDayEvent = (bool)values[2];
                // An optional fourth value carries the record's time zone ID.
                if ((values.Length > 3) && (values[3] != null) && (values[3] is string))
                    sTimeZone = values[3] as string;

                if ((nParameter == PARAMETER_INTERNAL_EVENT) || (nParameter == PARAMETER_INTERNAL_EVENT))
                {
                    bool UTCTimeMatchesLocalTime = false;
                    if (!string.IsNullOrWhiteSpace(sTimeZone))
                    {
                        //adjust the record time zone, dt1 and dt2 to be in local time
                        DateTime adjustedDate1 = TimeZoneHelper.ConvertUtcToTimeZone(dt1, sTimeZone);
                        DateTime adjustedDate2 = TimeZoneHelper.ConvertUtcToTimeZone(dt2, sTimeZone);
                        // If converting the start into the record's zone gives the same time as
                        // converting it into the machine's local zone, the zone label is
                        // redundant. In that case the parameter-0 path returns "" just below.
                        if (dt1.ToLocalTime() == adjustedDate1)
                        {
                            UTCTimeMatchesLocalTime = true;
                        }
                        dt1 = adjustedDate1;
                        dt2 = adjustedDate2;
                    }
                    else
                    {
                        dt1 = dt1.ToLocalTime();
                        dt2 = dt2.ToLocalTime();
                    }
                    if (nParameter == PARAMETER_INTERNAL_EVENT_TIMEZONE)
                    {
                        if (UTCTimeMatchesLocalTime)
                        {
                            return "";
                        }
                    }
                    // An end date one day after an all-day start is shown on the start day. The
                    // dt2 > dt1 guard keeps an equal start and end from moving the end before the
                    // start.
                    if (bAllDayEvent && (dt2 > dt1))
                    {
                        dt2 = dt2.AddDays(-1);
                    }
                }
                if (IsReport)
                {
                    value = DateTimeFormatter.GetDateRange(dt1, dt2, bAllDayEvent);
                }
                else
                {
                    value = DateTimeFormatter.GetRelativeDateRange(dt1, dt2, bAllDayEvent);
                }

                // For all-day events with a zone, the whole value becomes "", not just the label,
                // so nothing is displayed.
                if ((nParameter == PARAMETER_INTERNAL_EVENT_TIMEZONE) && (!string.IsNullOrWhiteSpace(sTimeZone)))
                {
                    //also add the time zone information. common kind of data
                    //we need to use the original StartUTC even if it is a repeating event
                    if (bAllDayEvent)
                    {
                        //for all day events that are completely in different time zones (hawaii and guam for example), there really isn't a good way to get the right time.
                        value = "";
                    }
                    else
                    {
                        TimeZoneInfo TimeZone = TimeZoneHelper.StandardIDToTimeZoneInfo(sTimeZone);
                        if (TimeZone != null)
                        {
                            // Daylight time is tested at dt1, which here is the start already
                            // shifted into the record's zone.
                            if (TimeZone.SupportsDaylightSavingTime && TimeZone.IsDaylightSavingTime(dt1))
                            {
                                value = value + " (" + TimeZone.DaylightName + ")";
                            }
                            else
                            {
                                value = value + " (" + TimeZone.StandardName + ")";
                            }
                        }
                    }
                }
            }
            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
