/*
 * Colours a due date red once its calendar day is before today, and otherwise returns
 * DefaultBrush, or DependencyProperty.UnsetValue when no brush is set so that the binding falls
 * back to its own value. The single-value Convert hands the test to IsOverdue. The multi-value
 * Convert repeats the same year, month and day comparison inline, then lets a nonzero long in
 * values[1] override the result with light grey. A due value of zero means no date and is never
 * overdue.
 */
using System;
using System.Windows.Media;

namespace QuaviRex.Converters
{
    public class DateToColorConverter : System.Windows.Data.IValueConverter, System.Windows.Data.IMultiValueConverter
    {
        public Brush DefaultBrush;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object oReturn = DefaultBrush ?? System.Windows.DependencyProperty.UnsetValue;

            if (value != null && value is long && IsOverdue((long)value))
                oReturn = Brushes.Red;

            return oReturn;
        }

        /// <summary>
        /// Compares only year, month and day, so the time of day is ignored: a date stamped earlier
        /// today is not overdue, while one stamped yesterday at any hour is.
        /// </summary>
        public static bool IsOverdue(long lValue)
        {
            if (lValue == 0)
                return false;

            DateTime dtDateTime = Database.BaseTable.ToDateTime(lValue);
            DateTime dtNow = DateTime.Now;

            if (dtDateTime.Year < dtNow.Year)
                return true;
            else if (dtDateTime.Year == dtNow.Year && dtDateTime.Month < dtNow.Month)
                return true;
            else if (dtDateTime.Year == dtNow.Year && dtDateTime.Month == dtNow.Month && dtDateTime.Day < dtNow.Day)
                return true;
            else
                return false;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object oReturn = DefaultBrush ?? System.Windows.DependencyProperty.UnsetValue;

            if (values != null && values.Length > 0)
            {
                if (values.Length > 0 && values[0] is long)
                {
                    long lDueDate = (long)values[0];

                    if (lDueDate != 0)
                    {
                        DateTime dtDueDate = Database.BaseTable.ToDateTime(lDueDate);
                        DateTime dtNow = DateTime.Now;

                        if (dtDueDate.Year < dtNow.Year ||
                            dtDueDate.Year == dtNow.Year && dtDueDate.Month < dtNow.Month ||
                            dtDueDate.Year == dtNow.Year && dtDueDate.Month == dtNow.Month && dtDueDate.Day < dtNow.Day)
                            oReturn = Brushes.Red;
                    }
                }

                // This check runs after the due-date test, so a nonzero second value turns the
                // result light grey even when the date is overdue.
                if (values.Length > 1 && values[1] is long && (long)values[1] != 0)
                    oReturn = Brushes.LightGray;
            }

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
