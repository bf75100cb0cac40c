/*
 * Turns a stored timestamp (a long) into a group header of weekday name plus medium date,
 * optionally followed by a week number and the day within that week. The timestamp is decoded by
 * BaseTable and shown as is, or converted to local time in PARAMETER_LOCAL mode. The mode comes
 * from an int converter parameter, but an int ParameterOverride on the instance takes precedence,
 * which is how DateOnlyConverterGroupHeaderLocal forces local time without a parameter. A zero
 * timestamp gives the localized None text and a non-long value an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Converts DateTime from tblLog or somewhere else to date only, grouped by date only, for timeline group
    /// </summary>
    public class DateOnlyConverterGroupHeader : IValueConverter
    {
        private const string TAG = "DateOnlyConverterGroupHeader";

        public const int PARAMETER_UTC = 0;
        public const int PARAMETER_LOCAL = 1;

        public object ParameterOverride = null;

        public bool ShowWeekNumber = false;
        /// <summary>
        /// Passed to GetWeekNumber with the date; it matters only when ShowWeekNumber is true.
        /// </summary>
        public DayOfWeek FirstDayOfWeek = DayOfWeek.Sunday;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";
            int iMode = parameter is int ? (int)parameter : PARAMETER_UTC;

            if (ParameterOverride != null && ParameterOverride is int)
            {
                iMode = (int)ParameterOverride;
            }

            if (value is long)
            {
                long lValue = (long)value;

                if (lValue != 0)
                {
                    DateTime dt = BaseTable.ToDateTime(lValue);

                    if (iMode == PARAMETER_LOCAL)
                        dt = dt.ToLocalTime();

                    result = DateTimeFormatter.DayOfWeekName(dt.DayOfWeek) + ", " + DateTimeFormatter.MediumDate(dt);

                    if (ShowWeekNumber)
                    {
                        DateTimeFormatter.WeekNumberInfo info = DateTimeFormatter.GetWeekNumber(dt, FirstDayOfWeek);

                        if (info != null)
                        {
                            // For example week 12, day 3 appends ", w12-3"; nothing is appended
                            // when GetWeekNumber returns null.
                            result += ", w" + info.WeekNumber.ToString() + "-" + info.DayInWeek.ToString();
                        }
                    }
                }
                else
                {
                    result = App.GetString("None");
                }
            }

            Log.d(TAG, "Convert(" + value?.ToString() + ") " + result);

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class DateOnlyConverterGroupHeaderLocal : DateOnlyConverterGroupHeader
    {
        public DateOnlyConverterGroupHeaderLocal() : base()
        {
            ParameterOverride = PARAMETER_LOCAL;
        }
    }
}
