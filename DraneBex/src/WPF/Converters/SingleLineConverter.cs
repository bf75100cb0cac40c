/*
 * Flattens a string to one line. It first turns CRLF and lone CR into LF, then either replaces
 * every LF with a space or cuts the text at the first LF, as the int parameter chooses. Non-string
 * values pass through, and ConvertBack returns its value unchanged.
 */
using System;
using System.Windows.Data;

namespace DraneBex.WPF.Converters
{
    /// <summary>
    /// convert value to a single line 
    /// </summary>
    public class SingleLineConverter : IValueConverter
    {
        public const int PARAMETER_CONVERT_TO_SPACE = 0;
        public const int PARAMETER_STRIP_OFF_AFTER_LINE = 1;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is string))
                return value;

            // A missing or non-int parameter means PARAMETER_CONVERT_TO_SPACE.
            int iParameter = PARAMETER_CONVERT_TO_SPACE;
            if (parameter != null && parameter is int)
            {
                iParameter = (int)parameter;
            }
            string sInput = (string)value;
            // for windows line endings
            sInput = sInput.Replace("\r\n", "\n");
            //for mac line endings
            sInput = sInput.Replace("\r", "\n");

            if (iParameter == PARAMETER_CONVERT_TO_SPACE)
            {
                //replace line ending with space
                sInput = sInput.Replace("\n", " ");
                sInput = sInput.Trim();
            }
            else if (iParameter == PARAMETER_STRIP_OFF_AFTER_LINE)
            {
                // Trimming comes first so a leading line break does not leave an empty first line;
                // for example, "\nTitle\nBody" becomes "Title".
                sInput = sInput.Trim();

                if (sInput.IndexOf("\n") >= 0)
                    sInput = sInput.Substring(0, sInput.IndexOf("\n"));
            }

            return sInput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
