/*
 * Colours a due date red when it falls on a day before today. Otherwise it returns DefaultBrush,
 * or UnsetValue when no brush is set, so the target keeps its normal value. Only a non-zero boxed
 * long is read, through BaseTable.ToDateTime.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using DraneBex.Helpers;
using QuaviRex.Database;


using AlraViaPC;

namespace DraneBex.WPF.Converters
{
    public class DateToColorConverter : IValueConverter
    {
        public Brush DefaultBrush;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Object result = DefaultBrush;
            if (result == null)
            {
                result = DependencyProperty.UnsetValue;
            }

            if (value != null && value is long)
            {
                long dt = (long)value;
                if (dt != 0)
                {
                    DateTime dtThis = BaseTable.ToDateTime(dt);
                    DateTime dtNow = DateTime.Now;

                    // Only year, month and day are compared, so an earlier time today is not red.
                    // For example, yesterday at 23:00 is red, but today at 00:01 is not.
                    if ((dtThis.Year < dtNow.Year) ||
                        (dtThis.Year == dtNow.Year && dtThis.Month < dtNow.Month) ||
                        (dtThis.Year == dtNow.Year && dtThis.Month == dtNow.Month && dtThis.Day < dtNow.Day))
                    {
                        result = System.Windows.Media.Brushes.Red;
                    }
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
