/*
 * Converts between the stored form of a list, wrapped and delimited by semicolons, and its display
 * form. Convert removes one leading and one trailing semicolon. When the parameter is a non-empty
 * separator it also splits the items, trims them, drops empty ones, sorts them case-insensitively
 * in the current culture and joins them. ConvertBack wraps the text in semicolons again.
 * Non-string values pass through both methods unchanged.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Convert a semicolon delimited list into a sorted display field with each item separated by a comma
    /// </summary>
    public class SemicolonListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is string))
            {
                string sNames = value as string;
                if (sNames.StartsWith(";"))
                    sNames = sNames.Substring(1);
                if (sNames.EndsWith(";"))
                    sNames = sNames.Substring(0, sNames.Length - 1);

                string sSeparator = parameter as string;
                // Trace of ";b; a;;" with separator ", ": trimming the ends gives "b; a;", the
                // split gives "b", " a" and "". After trimming, dropping the empty item and
                // sorting, the result is "a, b". With no separator, inner semicolons and the order
                // are kept.
                if ((sSeparator != null) && (sSeparator.Length > 0))
                    sNames = string.Join(sSeparator, sNames.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase));
                value = sNames;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is string))
            {
                string sNames = value as string;
                // An empty string stays empty instead of becoming ";;". The text is wrapped as it
                // is, so "a, b" becomes ";a, b;".
                if (sNames.Length > 0)
                {
                    if (!sNames.StartsWith(";"))
                        sNames = ";" + sNames;
                    if (!sNames.EndsWith(";"))
                        sNames = sNames + ";";
                    value = sNames;
                }
            }
            return value;
        }
    }
}
