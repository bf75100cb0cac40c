using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Cuts long text for display: a string longer than the limit (the converter parameter, else
    /// DefaultLimit) is cut to it and ends with "...". Pages that show the whole text on demand turn
    /// IsEnabled off and rebind.
    /// </summary>
    public class StringLimitConverter : IValueConverter
    {
        /// <summary>
        /// The limit when no parameter is given; the same value as the StringLimitLength resource.
        /// </summary>
        public const int DefaultLimit = 1000;

        public bool IsEnabled { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sText = value as string;
            if (!IsEnabled || sText == null)
                return value;

            int iLimit = DefaultLimit;
            if (parameter is int)
                iLimit = (int)parameter;
            else if (parameter is long)
                iLimit = (int)(long)parameter;
            else if (parameter != null && !int.TryParse(parameter.ToString(), out iLimit))
                iLimit = DefaultLimit;

            if (iLimit <= 0 || sText.Length <= iLimit)
                return sText;
            return sText.Substring(0, iLimit) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
