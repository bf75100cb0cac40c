using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Converter to convert a boolean to opposite boolean.  Handles the case where an unexpected 
    /// value is passed into the Convert() method.
    /// </summary>
    public class BoolToOppositeConverter : IValueConverter
    {
        private const string TAG = "BoolToOppositeConverter";

        /// <summary>
        /// Opposite of ConvertBack.
        /// </summary>
        /// <remarks>
        /// Because the opposite of null is null, values must be non-null upon calling this function.
        /// </remarks>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // convert boolean to oppositeboolean
            if (value is bool)
            {
                // Non-bool input is returned unchanged rather than throwing, so a bad binding
                // shows its raw value.
                return !(bool)value;
            }

            Log.e(TAG, "Convert() unsupported value type");
            return value;
        }

        /// <summary>
        /// Opposite of Convert.
        /// </summary>
        /// <remarks>
        /// Because the opposite of null is null, values can be null upon calling this function
        /// but they will not be altered.
        /// </remarks>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // convert oppositeboolean to boolean
            if (value is bool)
            {
                return !(bool)value;
            }

            Log.e(TAG, "ConvertBack() unsupported value type");
            return value;
        }
    }
}
