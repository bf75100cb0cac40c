/*
 * Flattens multi-line text into one line for display by turning every line break into a marker,
 * "~" unless ConvertValue is changed, and turns markers back into CRLF for editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class LinefeedConverter : System.Windows.Data.IValueConverter
    {
        public string ConvertValue = "~";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object oReturn = value;

            if (value is string)
            {
                string sValue = value as string;
                sValue = sValue.Replace("\r\n", "\n");
                sValue = sValue.Replace("\r", "\n");
                // Trailing line breaks are removed before the replacement, so "a\r\nb\r\n" becomes
                // "a~b" rather than "a~b~", and ConvertBack does not restore them.
                for (; sValue.EndsWith("\n");)
                    sValue = sValue.Substring(0, sValue.Length - 1);
                sValue = sValue.Replace("\n", ConvertValue);
                oReturn = sValue;
            }

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object oReturn = value;

            if (value is string)
                oReturn = (value as string).Replace(ConvertValue, "\r\n");

            return oReturn;
        }
    }
}
