using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Replace blank contact(s) with "No contact"
    /// </summary>
    class BlankToNoContactsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // this is supposed to be for contact names list
            if (value == null
                || (value is string && ((string)value).Length == 0)
                || value is DBNull)
            {
                // Null, DBNull and "" all count as no contacts. Whitespace-only text is passed
                // through unchanged.
                return App.GetString("NoContacts");
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
