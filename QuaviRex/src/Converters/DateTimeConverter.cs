/*
 * Holds two converters between stored timestamps and display text. DateTimeConverter formats a
 * long timestamp, a DateTime or a parseable string as medium date-time, medium date or relative
 * text, chosen by an int parameter that can also request UTC-to-local conversion; its multi-value
 * form takes a date-only flag as the second value, and its ConvertBack parses edited medium
 * date-time text into a string or a stored long. DateTimeToLongConverter moves between DateTime,
 * long timestamps and fixed-format strings in both directions, with DateType and
 * FormatDateFriendly choosing the string format on the way back. Both rely on BaseTable.ToDateTime
 * for the long encoding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Prefs;
using System.Windows.Controls.Primitives;

namespace QuaviRex.Converters
{
    public class DateTimeConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Modes are compared with Equals against boxed ints, so a parameter written as text in
        /// XAML matches none of them and behaves like PARAMETER_NONE.
        /// </summary>
        public const int PARAMETER_NONE = 0;
        public const int PARAMETER_CONVERT_UTC_TO_LOCAL = 1;
        public const int PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE = 2;
        public const int PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE_HIDE_TODAY = 3;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            DateTime dt = ToDateTime(value, parameter);

            if (dt != DateTime.MinValue)
            {
                // For modes 1 and 2 ToDateTime has already produced a Local-kind value, which this
                // ToLocalTime leaves unchanged; mode 3 gets its only local conversion here.
                if (parameter != null && (parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL) || parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE) || parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE_HIDE_TODAY)))
                    dt = dt.ToLocalTime();

                if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))
                {
                    result = DateTimeFormatter.GetRelativeDate(dt, true);
                }
                else if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE_HIDE_TODAY))
                {
                    result = DateTimeFormatter.GetRelativeDate(dt, true, true);
                }
                else
                {
                    result = DateTimeFormatter.MediumDateTime(dt);
                }
            }
            else if (targetType.Equals(typeof(string)) && value is string)
            {
                // A value that cannot be read as a date is shown as its original text when the
                // target is a string, instead of an empty string.
                result = value as string;
            }

            return result;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            // Requires a non-null, non-empty values array, since values[0] is read here before the
            // null check below.
            DateTime dt = ToDateTime(values[0], parameter);
            bool bDateOnly = false;

            // Date-only applies only when the second value is a boxed long equal to 1.
            if (values != null && values.Length >= 2 && values[1] is long && (long)values[1] == 1)
            {
                bDateOnly = true;
            }

            if (dt != DateTime.MinValue)
            {
                if (!bDateOnly)
                {
                    // This form has no hide-today mode and calls no ToLocalTime itself: modes 1
                    // and 2 are converted inside ToDateTime, while mode 3 gets the plain medium
                    // format in the stored time.
                    if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))
                    {
                        result = DateTimeFormatter.GetRelativeDate(dt, true);
                    }
                    else
                    {
                        result = DateTimeFormatter.MediumDateTime(dt);
                    }
                }
                else
                {
                    if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))
                    {
                        result = DateTimeFormatter.GetRelativeDate(dt, false);
                    }
                    else
                    {
                        result = DateTimeFormatter.MediumDate(dt);
                    }
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            // Text is parsed back in every mode except the relative one; relative text in mode 2
            // leaves the result null.
            int iParameterMode = parameter != null && parameter is int ? (int)parameter : PARAMETER_NONE;

            if (value is string && !string.IsNullOrWhiteSpace(value as string))
            {
                if (iParameterMode != PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE)
                {
                    DateTime dt = DateTimeFormatter.MediumDateTime(value as string);

                    if (iParameterMode == PARAMETER_CONVERT_UTC_TO_LOCAL)
                        dt = dt.ToUniversalTime();

                    if (targetType.Equals(typeof(string)))
                    {
                        // A string target gets the date rewritten as the current culture's short
                        // date and time; a MinValue result hands the typed text back unchanged.
                        if (dt != DateTime.MinValue)
                        {
                            result = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                        }
                        else
                        {
                            result = value as string;
                        }
                    }
                    else
                    {
                        result = BaseTable.ToDateTime(dt, true);
                    }
                }
            }
            else
            {
                // Null, non-string or blank input writes back 1L rather than null or 0.
                result = 1L;
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        protected DateTime ToDateTime(object value, object parameter)
        {
            // Only long, DateTime and string are recognized; 0L and anything else stay MinValue,
            // which the callers treat as no date. Strings are parsed in the current culture and
            // are never shifted to local time.
            DateTime dt = DateTime.MinValue;

            if (value != null && value is long && !value.Equals(0L))
            {
                dt = BaseTable.ToDateTime((long)value);

                if (parameter != null && (parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL) || parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE)))
                    dt = dt.ToLocalTime();
            }
            else if (value is DateTime)
            {
                dt = (DateTime)value;

                if (parameter != null && (parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL) || parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE)))
                    dt = dt.ToLocalTime();
            }
            else if (value is string)
            {
                // A failed TryParse sets dt to DateTime.MinValue, matching the no-date result.
                DateTime.TryParse(value as string, out dt);
            }

            return dt;
        }
    }

    /// <summary>
    /// Convert turns a DateTime into a long, a long into a local DateTime, and a string into a
    /// DateTime or a long; ConvertBack goes the other way, or to formatted text for a string
    /// target. Any exception in Convert is logged and yields null.
    /// </summary>
    public class DateTimeToLongConverter : IValueConverter
    {
        private const string TAG = "DateTimeToLongConverter";

        public enum FormatStringDateType { Date, DateTime };
        /// <summary>
        /// Defaults to Date, the enum's first member; it and FormatDateFriendly only affect
        /// ConvertBack to a string.
        /// </summary>
        public FormatStringDateType DateType;
        public bool FormatDateFriendly = true;            // XAML form fields may want to use this as false

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;

            try
            {
                // DateTime and long inputs ignore targetType; only the string and null paths look
                // at it.
                if (value is DateTime)
                {
                    result = BaseTable.ToDateTime((DateTime)value, true);
                }
                else if (value is long)
                {
                    result = BaseTable.ToDateTime((long)value).ToLocalTime();
                }
                else
                {
                    string strDate = value as string;

                    if(strDate != null)
                    {
                        // Ten characters with dashes at 4 and 7 are read as year-month-day at
                        // midnight UTC. A part that fails TryParse stays 0, so the DateTime
                        // constructor throws and the outer catch logs and returns null.
                        if(strDate.Length == 10 && strDate[4] == '-' && strDate[7] == '-')
                        {
                            int iYear = 0;
                            int iMonth = 0;
                            int iDay = 0;

                            int.TryParse(strDate.Substring(0, 4), out iYear);
                            int.TryParse(strDate.Substring(5, 2), out iMonth);
                            int.TryParse(strDate.Substring(8, 2), out iDay);

                            result = new DateTime(iYear, iMonth, iDay, 0, 0, 0, 0, DateTimeKind.Utc);
                        }
                        else if (strDate.Length == 19 && strDate[4] == '-' && strDate[7] == '-' && strDate[13] == ':' && strDate[16] == ':')
                        {
                            int iYear = 0;
                            int iMonth = 0;
                            int iDay = 0;
                            int iHour = 0;
                            int iMinute = 0;
                            int iSecond = 0;

                            int.TryParse(strDate.Substring(0, 4), out iYear);
                            int.TryParse(strDate.Substring(5, 2), out iMonth);
                            int.TryParse(strDate.Substring(8, 2), out iDay);
                            int.TryParse(strDate.Substring(11, 2), out iHour);
                            int.TryParse(strDate.Substring(14, 2), out iMinute);
                            int.TryParse(strDate.Substring(17, 2), out iSecond);

                            result = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond, 0, DateTimeKind.Utc);
                        }
                        else
                        {
                            // Any other text gets an invariant-culture parse; a failure is
                            // swallowed and MinValue is used below.
                            try
                            {
                                result = DateTime.Parse(strDate, CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {

                            }
                        }

                        if (result == null)
                            result = DateTime.MinValue;

                        // Only a long target receives the stored encoding; other targets receive
                        // the DateTime itself.
                        if (targetType == typeof(long))
                            result = BaseTable.ToDateTime((DateTime)result, true);
                    }
                    else if(value == null)
                    {
                        // Null gives 0L for a long target, MinValue for a DateTime target and null
                        // for anything else.
                        if(targetType == typeof(long))
                        {
                            result = 0L;
                        }
                        else if (targetType == typeof(DateTime))
                        {
                            result = DateTime.MinValue;
                        }
                    }
                }
            }
            catch
            { Log.d(TAG, "Convert() Unable to convert: \"" + value?.ToString() + "\" into a " + targetType); }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;

            if (value is DateTime)
            {
                result = BaseTable.ToDateTime((DateTime)value, true);
            }
            else if (value is long)
            {
                // A long is decoded without the ToLocalTime that Convert applies to longs.
                result = BaseTable.ToDateTime((long)value);
            }

            if (targetType == typeof(string))
            {
                // A value of any other type formats DateTime.MinValue.
                DateTime dt = DateTime.MinValue;

                if (value is DateTime)
                    dt = (DateTime)value;
                else if (value is long)
                    dt = BaseTable.ToDateTime((long)value);

                // Friendly text uses the current culture's short formats; otherwise the fixed
                // yyyy-MM-dd and yyyy-MM-dd HH:mm:ss forms match the two fixed-length layouts
                // Convert reads back.
                if (FormatDateFriendly)
                { 
                    if(DateType == FormatStringDateType.Date)
                        result = dt.ToShortDateString();
                    else if (DateType == FormatStringDateType.DateTime)
                        result = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                }
                else
                {
                    if (DateType == FormatStringDateType.Date)
                        result = dt.ToString("yyyy-MM-dd");
                    else if (DateType == FormatStringDateType.DateTime)
                        result = dt.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            return result;
        }
    }
}
