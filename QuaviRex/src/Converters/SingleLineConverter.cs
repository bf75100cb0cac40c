/*
 * Flattens multi-line text for single-line display. Line endings are first unified to \n, and the
 * parameter then decides between joining the lines with spaces and keeping only the first line.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Converters
{
	public class SingleLineConverter : IValueConverter
	{
		public const int PARAMETER_CONVERT_TO_SPACE = 0;

		public const int PARAMETER_STRIP_OFF_AFTER_LINE = 1;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Non-strings, including null, pass through untouched.
			if (value is string == false)
				return value;

			int iParameter = 0;
			if (parameter != null && parameter is int)
				iParameter = (int)parameter;

			string s = (string)value;

			s = s.Replace("\r\n", "\n");
			s = s.Replace("\r", "\n");

			// Any parameter other than the two constants returns the text with only its line
			// endings unified.
			if (iParameter == PARAMETER_CONVERT_TO_SPACE)
			{
				s = s.Replace("\n", " ");
				s = s.Trim();
			}
			else if (iParameter == PARAMETER_STRIP_OFF_AFTER_LINE)
			{
				// Trimming first drops leading blank lines, so "\r\n first\r\nsecond" gives
				// "first".
				s = s.Trim();
				if (s.IndexOf("\n") >= 0)
					s = s.Substring(0, s.IndexOf("\n"));
			}

			return s;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
