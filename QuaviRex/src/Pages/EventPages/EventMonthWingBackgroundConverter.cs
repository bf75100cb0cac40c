/*
 * Maps a bound date to a background brush: a DateTime in the current local year and month gets
 * CurrentMonthBrush, and anything else gets a transparent brush. ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace QuaviRex.Pages.EventPages {
    public class EventMonthWingBackgroundConverter : IValueConverter {
        public Brush CurrentMonthBrush { get; set; } = System.Windows.Media.Brushes.Transparent;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            object result = System.Windows.Media.Brushes.Transparent;
            if (value is DateTime) {
                DateTime date = (DateTime)value;
                DateTime now = DateTime.Now;
                // Both year and month must match DateTime.Now, so the same month of last year
                // stays transparent.
                if (date.Year == now.Year && date.Month == now.Month) {
                    result = CurrentMonthBrush;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
