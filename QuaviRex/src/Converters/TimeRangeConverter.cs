/*
 * Formats a start and end time for display. The values are start, end and a UTC flag, and each
 * time may be a long, converted with BaseTable.ToDateTime, or a DateTime. Times are moved to local
 * time unless the flag is set, and then DateTimeFormatter.GetTimeRange gets both times plus the
 * flag. Fewer than three values returns null.
 */
using System;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    public class TimeRangeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 3)
            {
                return null;
            }

            System.DateTime start = DateTime.MinValue;
            System.DateTime end = DateTime.MinValue;
            bool isUTC = false;

            // The flag counts as set for a long or int equal to 1, or a bool true. Any other type
            // leaves it false.
            if (values[2] is long)
            {
                isUTC = ((long)values[2] == 1);
            }
            else if (values[2] is int)
            {
                isUTC = ((int)values[2] == 1);
            }
            else if (values[2] is bool)
            {
                isUTC = (bool)values[2];
            }

            // A start of any other type stays DateTime.MinValue. The end follows the same rule
            // below.
            if (values[0] is long)
            {
                start = BaseTable.ToDateTime((long)values[0]);
                // Without the UTC flag, the stored time is treated as UTC and shifted into the
                // machine's local zone.
                if (!isUTC)
                    start = start.ToLocalTime();
            }
            else if (values[0] is DateTime)
            {
                start = (DateTime)values[0];
                if (!isUTC)
                    start = start.ToLocalTime();
            }

            if (values[1] is long)
            {
                end = BaseTable.ToDateTime((long)values[1]);
                if (!isUTC)
                    end = end.ToLocalTime();
            }
            else if (values[1] is DateTime)
            {
                end = (DateTime)values[1];
                if (!isUTC)
                    end = end.ToLocalTime();
            }

            return DateTimeFormatter.GetTimeRange(start, end, isUTC);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
