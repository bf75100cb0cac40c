/*
 * Formats a date as a date-only string; the date comes either as a DateTime or as a long read
 * through BaseTable.ToDateTime. The int parameter picks MediumDate, GetRelativeDate(false), or
 * MediumDate with a "None" text for a missing date. Otherwise a missing date gives an empty
 * string. ConvertBack throws.
 */
using System;
using System.Text;
using System.Windows.Data;

using DraneBex.Helpers;
using QuaviRex.Database;


using AlraViaPC;

namespace DraneBex.WPF.Converters
{
    public class DateOnlyConverter : IValueConverter
    {
        public const int PARAMETER_DATE_ONLY = 0;
        public const int PARAMETER_RELATIVE_DATE = 1;
        public const int PARAMETER_NONE_DISPLAY_TEXT = 2;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sDate = "";
            int iParameter = 0;

            // A missing or non-int parameter falls back to PARAMETER_DATE_ONLY.
            if (parameter != null && parameter is int)
            {
                iParameter = (int)parameter;
            }

            DateTime dtDate = DateTime.MinValue;
            if (value is long)
            {
                long dt = (long)value;
                // A long of 0, and any type other than long or DateTime, leaves dtDate at
                // MinValue, which counts as no date below.
                if (dt != 0)
                {
                    dtDate = BaseTable.ToDateTime(dt);
                }
            }
            else if (value is DateTime)
            {
                dtDate = (DateTime)value;
            }

            if (dtDate != DateTime.MinValue)
            {
                if (iParameter == PARAMETER_DATE_ONLY || iParameter == PARAMETER_NONE_DISPLAY_TEXT)
                {
                    sDate = dtDate.MediumDate();
                }
                else if (iParameter == PARAMETER_RELATIVE_DATE)
                {
                    sDate = dtDate.GetRelativeDate(false);
                }
            }
            else
            {
                // Only PARAMETER_NONE_DISPLAY_TEXT shows text for a missing date; the other
                // options give "".
                if (iParameter == PARAMETER_NONE_DISPLAY_TEXT)
                {
                    sDate = App.GetString("None");
                }
            }
            return sDate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
