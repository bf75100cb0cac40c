/*
 * Picks a brush for a task row. It starts from DefaultBrush, lets values[2] override it with a
 * Brush or null, and in the Basic priority style replaces the result with red for priority 1 and
 * blue for priority 3.
 */
using QuaviRex.Prefs;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace QuaviRex.Converters
{
    public class PriorityColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// This field is read on every Convert call, so changing it takes effect on the next
        /// conversion.
        /// </summary>
        public QuaviRex.Prefs.TasksPrefs.PriorityStyleOption PriorityStyle;
        public Brush DefaultBrush;

        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // When neither DefaultBrush nor values[2] gives a brush, UnsetValue tells the binding
            // to use its fallback value.
            object obj = DependencyProperty.UnsetValue;

            if (DefaultBrush != null)
            {
                obj = DefaultBrush;
            }

            // A null in values[2] also overrides, so the result becomes null rather than
            // DefaultBrush.
            if (values.Length >= 3 && (values[2] == null || values[2] is Brush))
            {
                // Only a Brush or null in values[2] overrides; any other value keeps the default.
                obj = (Brush)values[2];
            }

            if(values != null && values.Length > 0 && values[0] != null)
            {
                // Special case, check the priority and return a color corresponding to that
                if (PriorityStyle == TasksPrefs.PriorityStyleOption.Basic)
                {
                    // The priority must be boxed as long. For example, 1L gives red and 2L keeps
                    // the earlier brush, while an int 1 changes nothing.
                    if (values[0] != null && values[0] is long)
                    {
                        long lPriority = (long)values[0];
                        if (lPriority == 1)
                        {
                            obj = Brushes.Red;
                        }
                        else if (lPriority == 3)
                        {
                            obj = Brushes.Blue;
                        }
                    }
                }
            }
            return obj;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
