/*
 * Display-only converter that shows just the file-name part of a path string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Controls
{
    public class FileNameOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object oRetval = value;
            string? sFilename = null;

            // Null, non-string and blank values pass through unchanged. For example, a full path
            // ending in "a.txt" becomes "a.txt".
            if (value is string)
            {
                sFilename = value as string;

                if (!string.IsNullOrWhiteSpace(sFilename))
                {
                    oRetval = System.IO.Path.GetFileName(sFilename);
                }
            }

            return oRetval;
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
