/*
 * Formats a date for display, with the style chosen by an int converter parameter: medium date,
 * relative date, or short weekday with day number. The value may be a stored long, a DateTime or a
 * parsable string. Zero, MinValue and BaseTable.DateNotSet count as unset, and in that case only
 * PARAMETER_NONE_DISPLAY_TEXT shows the localized None.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
	public class DateOnlyConverter : IValueConverter
	{
		public const int PARAMETER_DATE_ONLY = 0;

		public const int PARAMETER_RELATIVE_DATE = 1;

		public const int PARAMETER_NONE_DISPLAY_TEXT = 2;

		public const int PARAMETER_DAY_AND_DAY_OF_WEEK = 3;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string s = "";
			int iParamater = 0;
			// A parameter given as a string in XAML is not an int, so it falls back to
			// PARAMETER_DATE_ONLY.
			if (parameter != null && parameter is int)
				iParamater = (int)parameter;

			DateTime dateTime = DateTime.MinValue;

			if (value is long)
			{
				long lDateTime = (long)value;

				// Zero stays MinValue, so it is treated as unset instead of being converted.
				if (lDateTime != 0)
					dateTime = BaseTable.ToDateTime(lDateTime);
			}
			else if (value is DateTime)
				dateTime = (DateTime)value;
			else if (value is string && DateTime.TryParse(value as string, out dateTime) == false)
				s = value as string;

			// With a set date, PARAMETER_NONE_DISPLAY_TEXT shows the date as PARAMETER_DATE_ONLY
			// does, and an unparsable string is replaced by the formatted date's empty result only
			// when a date was found.
			if (dateTime != DateTime.MinValue && dateTime != BaseTable.DateNotSet)
			{
				if (iParamater == PARAMETER_DATE_ONLY || iParamater == PARAMETER_NONE_DISPLAY_TEXT)
					s = DateTimeFormatter.MediumDate(dateTime);
				else if (iParamater == PARAMETER_RELATIVE_DATE)
					s = DateTimeFormatter.GetRelativeDate(dateTime, false);
				else if (iParamater == PARAMETER_DAY_AND_DAY_OF_WEEK)
					s = dateTime.ToString("ddd d");
			}
			else if (iParamater == PARAMETER_NONE_DISPLAY_TEXT) 
			{
				s = App.GetString("None");
			}

			return s;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// For string targets, parsable text is rewritten in the short date format, and other
			// text passes through unchanged.
			if (targetType == typeof(string))
			{
				DateTime dt = DateTime.MinValue;

				if (DateTime.TryParse(value as string, out dt))
					return dt.ToShortDateString();
				else
					return value;
			}
			else if (targetType.IsInstanceOfType(value))
				return value;

			throw new NotSupportedException();
		}
	}
}
