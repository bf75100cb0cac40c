/*
 * Turns a date into display text with its date and time; the date is held as a DateTime or as a
 * long read through BaseTable.ToDateTime. ToDateTime does the type check shared by both Convert
 * forms and returns MinValue when there is no date, which makes the result an empty string. The
 * parameter picks local-time conversion and relative text. The multi-value form also reads an
 * all-day flag from values[1] and then shows the date alone. Both ConvertBack forms throw.
 */
using System;
using System.Windows;
using System.Windows.Data;

using DraneBex.Helpers;
using QuaviRex.Database;


using AlraViaPC;

namespace DraneBex.WPF.Converters
{
    public class DateTimeConverter : IValueConverter, IMultiValueConverter
    {
        public const int PARAMETER_NONE = 0;
        public const int PARAMETER_CONVERT_UTC_TO_LOCAL = 1;
        public const int PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE = 2;
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string sDate = "";

            // The parameter is compared with Equals against boxed ints, so a string parameter
            // matches no option and the date is formatted as given.
            DateTime dtDate = ToDateTime(value, parameter);

            if (dtDate != DateTime.MinValue)
            {
                if ((parameter != null && 
                    (parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL) ||
                    parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))))
                {
                    dtDate = dtDate.ToLocalTime();
                }

                // Relative text is used only with PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE; every
                // other case uses MediumDateTime.
                if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))
                {
                    sDate = dtDate.GetRelativeDate(true);
                }
                else
                {
                    sDate = dtDate.MediumDateTime();
                }
            }

            return sDate;
        }

        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string sDate = "";

            DateTime dtDate = ToDateTime(values[0], parameter);
            bool bAllDayEvent = false;

            // values[1] marks an all-day event only when it is a boxed long equal to 1. An int 1,
            // or a missing second value, leaves the event timed.
            if (values != null && values.Length >= 2 &&
                (values[1] is long) &&
                (long)values[1] == 1)
            {
                bAllDayEvent = true;
            }

            if (dtDate != DateTime.MinValue)
            {
                if (!bAllDayEvent)
                {
                    if (parameter != null
                        && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))
                    {
                        sDate = dtDate.ToLocalTime().GetRelativeDate(true);
                    }
                    else
                    {
                        sDate = dtDate.MediumDateTime();
                    }
                }
                else
                {//all day event 
                    //date only 
                    if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL_RELATIVE))
                    {
                        // All-day dates skip ToLocalTime here and are shown without a time, as
                        // relative text or MediumDate.
                        sDate = dtDate.GetRelativeDate(false);
                    }
                    else
                    {
                        sDate = dtDate.MediumDate();
                    }
                }
            }

            return sDate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        protected DateTime ToDateTime(object value, object parameter)
        {
            //convert to datetime
            DateTime dtDate = DateTime.MinValue;
            // A long of 0 is treated as no date, the same as null or any other type.
            if (value != null && value is long && !value.Equals(0L))
            {
                long dt = (long)value;

                dtDate = BaseTable.ToDateTime(dt);
                // Only PARAMETER_CONVERT_UTC_TO_LOCAL converts here; the relative option leaves
                // the value as it was read.
                if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL))
                {
                    dtDate = dtDate.ToLocalTime();
                }
            }
            else if (value is DateTime)
            {
                dtDate = (DateTime)value;
                if (parameter != null && parameter.Equals(PARAMETER_CONVERT_UTC_TO_LOCAL))
                {
                    dtDate = dtDate.ToLocalTime();
                }
            }

            return dtDate;
        }
    }
}
