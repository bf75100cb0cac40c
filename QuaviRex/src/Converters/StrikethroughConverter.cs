/*
 * Maps a completed flag to TextDecorations.Strikethrough. The flag may be a bool true or a long
 * equal to 1. Every other case returns DependencyProperty.UnsetValue so the text keeps its normal
 * decoration, and UseStrikethrough set to false turns the effect off entirely.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class StrikethroughConverter : IValueConverter
    {
        public bool UseStrikethrough;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object decoration = DependencyProperty.UnsetValue;

            if (value is bool)
                decoration = ((bool)value) ? System.Windows.TextDecorations.Strikethrough : DependencyProperty.UnsetValue;
            else if (value is long)
                decoration = ((long)value == 1) ? System.Windows.TextDecorations.Strikethrough : DependencyProperty.UnsetValue;
            // This check runs after the flag test, so it overrides any match.
            if (!UseStrikethrough)
                decoration = DependencyProperty.UnsetValue;

            return decoration;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
