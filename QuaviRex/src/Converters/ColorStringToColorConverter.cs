/*
 * Converts stored category colors, given as strings or integer color values, to WPF colors and
 * brushes, and converts a brush or Color back into the stored string form through Categories.
 * Null, zero or unrecognized input gives Transparent. The multi-value form lets a nonnegative long
 * in the second value pick an entry from the Categories.Colors palette in place of the string in
 * the first.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    public class ColorStringToColorConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = Colors.Transparent;

            if (value != null)
            {
                if (value is string)
                {
                    color = Categories.ToColor((string)value, -1);
                }
                else if (value is long)
                {
                    // 0 means no color and leaves Transparent; a long is narrowed to int before
                    // ToColorInt.
                    if ((long)value != 0)
                        color = Categories.ToColorInt((int)(long)value);
                }
                else if (value is int)
                {
                    if ((int)value != 0)
                        color = Categories.ToColorInt((int)value);
                }
            }

            // A binding to a Color property receives the Color itself; every other target type
            // receives a SolidColorBrush.
            if (targetType == typeof(Color))
            {
                return color;
            }

            return new SolidColorBrush(color);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = Colors.Transparent;

            if (values != null && values.Length > 0)
            {
                if (values.Length >= 2 && values[1] is long && (long)values[1] >= 0)
                {
                    // The long is used directly as a palette index; only negative values are
                    // excluded here, so it must lie within Categories.Colors.
                    color = Categories.Colors[(long)values[1]];
                }
                else if (values[0] is string)
                {
                    color = Categories.ToColor((string)values[0], -1);
                }
            }

            return new SolidColorBrush(color);
        }

        /// Back converter only goes from Color to string
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input returns an empty string rather than null.
            string strColor = "";

            if (value != null)
            {
                // Any value other than a SolidColorBrush or a Color yields an empty string.
                if (value is SolidColorBrush)
                {
                    strColor = Categories.ToColor(((SolidColorBrush)value).Color);
                }
                else if (value is Color)
                {
                    strColor = Categories.ToColor((Color)value);
                }
            }

            return strColor;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
