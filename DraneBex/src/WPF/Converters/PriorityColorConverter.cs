using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using DraneBex.Helpers;
using QuaviRex.Prefs;


using AlraViaPC;

namespace DraneBex.WPF.Converters
{
    public class PriorityColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Priority uses either symbols or words for information that is displayed on screen.
        /// </summary>
        public TasksPrefs.PriorityStyleOption PriorityStyle;
        public Brush DefaultBrush;


        /// <summary>
        /// Only the Basic style (symbols and colours) colours anything. Priority 1 is red and 3 is blue, and
        /// everything else keeps DefaultBrush or UnsetValue. values[0] must be a boxed long; an int
        /// is not matched.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object foregroundBrushBinding = DependencyProperty.UnsetValue;
            if (DefaultBrush != null)
            {
                foregroundBrushBinding = DefaultBrush;
            }

            if (values != null && values.Length > 0 && values[0] != null)
            {
                if (PriorityStyle == TasksPrefs.PriorityStyleOption.Basic)
                {
                    if (values[0] is long)
                    {
                        long lPriority = (long)values[0];
                        if (lPriority == 1)
                            foregroundBrushBinding = System.Windows.Media.Brushes.Red;
                        else if (lPriority == 3)
                            foregroundBrushBinding = System.Windows.Media.Brushes.Blue;
                    }
                }
            }

            return foregroundBrushBinding;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) // not supported - one way only
        {
            throw new NotImplementedException();
        }
    }
}
