/*
 * Shows the name of a time zone as it applies at a given moment. The values must be exactly a zone
 * ID and a time, where the time is a long converted with BaseTable.ToDateTime or a DateTime. A
 * known zone gives its daylight or standard name in parentheses. An unknown zone returns the ID
 * unchanged, and any other number of values is logged with the first value passed through.
 */
using System;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Converters
{
    public class TimeZoneNameConverter : IMultiValueConverter
    {
        private const string TAG = "TimeZoneNameConverter";

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object value = null;
            if (values != null && values.Length == 2)
            {
                value = values[0];
                // A time of another type stays DateTime.MinValue for the daylight check.
                DateTime atDateTime = DateTime.MinValue;
                string timeZone = values[0] as string;
                if (values[1] is long)
                {
                    atDateTime = BaseTable.ToDateTime((long)values[1]);
                }
                else if (values[1] is DateTime)
                {
                    atDateTime = (DateTime)values[1];
                }
                if (timeZone != null)
                {
                    TimeZoneInfo TimeZone = TimeZoneHelper.StandardIDToTimeZoneInfo(timeZone);
                    if (TimeZone != null)
                    {
                        // Clears the ID so the result holds only the parenthesized name, for
                        // example "(" + DaylightName + ")" when daylight time is in effect at
                        // atDateTime.
                        value = "";
                        if (TimeZone.SupportsDaylightSavingTime && TimeZone.IsDaylightSavingTime(atDateTime))
                        {
                            value = value + "(" + TimeZone.DaylightName + ")";
                        }
                        else
                        {
                            value = value + "(" + TimeZone.StandardName + ")";
                        }
                    }
                }
            }
            else if (values != null && values.Length >= 1)
            {
                value = values[0];
                Log.e(TAG, "Convert() invalid values");
            }
            else
            {
                Log.e(TAG, "Convert() invalid values");
            }
            return value;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
