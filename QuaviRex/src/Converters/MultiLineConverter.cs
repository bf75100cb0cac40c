/*
 * Cuts text down to its first few lines for display and trims each line. The count comes from an
 * int or long parameter, or else from the Lines field.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using QuaviRex.Extensions;

namespace QuaviRex.Converters
{
    class MultiLineConverter : IValueConverter
    {
        public int Lines;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int iLines = Lines;

            //... Pick up passed in lines
            if ((parameter != null) && (parameter is int)) {
                iLines = (int)parameter;
            }
            else
            if ((parameter != null) && (parameter is long)) {
                iLines = (int)(long)parameter;
            }

            // -1 means return the original text.  Used to differentiate from setting lines to 0.
            if (iLines == -1) {
                return value;
            }

            // Zero or negative counts other than -1 return null, which hides the text. Non-string
            // values pass through unchanged.
            if (iLines <= 0)
            {
                return null;
            }

            if (!(value is string)) {
                return value;
            }

            string val = (string)value;

            /// Normalize /r/n and /r to /n
            val = val.Replace("\r\n", "\n");
            // Converting \r\n first keeps it from becoming two breaks, so "a\r\nb" splits into two
            // lines, not three.
            val = val.Replace("\r", "\n");

            var parts = val.ToList("\n");
            val = null;
            if ((parts != null) && (parts.Count > 0))
            {
                StringBuilder sbResult = new StringBuilder();
                for (int i = 0; ((i < parts.Count) && (i < iLines)); i++)
                {
                    // AppendLine rejoins lines with Environment.NewLine. For example, "  a\n b
                    // \nc" limited to 2 lines gives "a", a newline, then "b".
                    if (i > 0) { sbResult.AppendLine(); }
                    sbResult.Append(parts[i].Trim());
                }
                val = sbResult.ToString();
            }

            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
