/*
 * Turns a stored "YYYYMMDD" birthday or anniversary into display text: the long date, optionally
 * followed by a localized note of the years passed. ConvertBack reads typed text through
 * ConvertStringToDate, which tries the stored layout first and then several common formats. It
 * passes the result to Contacts.ConvertBirthdayAnniversary.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
	public class BirthdayAnniversaryConverterString : IValueConverter
	{
		private const string TAG = "BirthdayAnniversaryConverterString";
		public const int PARAMETER_SHOW_RELATIVE = 0;
		public const int PARAMETER_NO_RELATIVE = 1;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) {
				return "";
			}
			String sValue = value as string;
			if ((sValue == null) || (sValue.Length != 8)) {
				return "";
			}
			int year = 0, month = 0, day = 0;

			// The note is shown unless the parameter is the int PARAMETER_NO_RELATIVE; a missing
			// or different parameter keeps it.
			bool bIncludeRelative = true;
			if (parameter != null)
			{
				if (parameter is int)
				{
					if (((int)parameter) == PARAMETER_NO_RELATIVE) {
						// No relative information (no 10 years ago)
						bIncludeRelative = false;
					}
				}
			}

			int.TryParse(sValue.Substring(0, 4), out year);
			int.TryParse(sValue.Substring(4, 2), out month);
			int.TryParse(sValue.Substring(6, 2), out day);

			if ((year == 0) || (month == 0) || (day == 0)) {
				Log.d(TAG, "Convert() Invalide date: " + sValue);
				return "";
			}

			String sRelative = "";
			DateTime now = DateTime.Now;
			DateTime bday = new DateTime(year, month, day, 12, 0, 0, DateTimeKind.Local);
			// Distance is measured to this year's occurrence of the date. 29 February moves to the
			// 28th so the constructor gets a valid day in non-leap years.
			TimeSpan distance = new DateTime(now.Year, month, ((month == 2) && (day == 29)) ? 28 : day, 12, 0, 0, DateTimeKind.Local) - now;

			const int IN_THE_PAST = 182;	// 6 months
			// Counts whole years at 365.25 days each, so a date less than a year ago gives 0 and
			// no note.
			int years = (int)((now - bday).TotalDays / 365.25);
			if (years > 0)
			{
				if (bIncludeRelative)
				{
					// Ahead by more than 182 days, or behind by at most 182 days, uses the Ahead
					// text with years. The other two cases use the Behind text with years + 1.
					if (distance.TotalDays >= 0)
					{
						if (Math.Abs(distance.TotalDays) > IN_THE_PAST) {
							sRelative = App.GetString("BirthdayAnniversaryRelativeAhead", years.ToString());	// Default (February 14, 2009 - 2 years ago)
						} else {
							sRelative = App.GetString("BirthdayAnniversaryRelativeBehind", (years + 1).ToString());			// Default (February 14, 2009 - 3 years ago)
						}
					}
					else
					{
						if (Math.Abs(distance.TotalDays) > IN_THE_PAST) {
							sRelative = App.GetString("BirthdayAnniversaryRelativeBehind", (years + 1).ToString());			// Default (February 14, 2009 - 3 years ago)
						} else {
							sRelative = App.GetString("BirthdayAnniversaryRelativeAhead", years.ToString());	// Default (February 14, 2009 - 2 years ago)
						}
					}
				}
			}

			// Final result, what's returned to the property we are binding to
			if (!bIncludeRelative) {
				return DateTimeFormatter.LongDate(bday); // No relative information (February 14, 2009)
			}
			return DateTimeFormatter.LongDate(bday) + " " + sRelative;	// Full relative information (February 14, 2009 - 2 years ago)
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			DateTime dtValue = DateTime.MinValue;
			// Text that cannot be read as a date throws NotSupportedException instead of writing a
			// value back.
			if (ConvertStringToDate(value as string, out dtValue))
			{
				return Contacts.ConvertBirthdayAnniversary(dtValue);

			}
			throw new NotSupportedException();
		}

		public static bool ConvertStringToDate(string sDate, out DateTime dtValue) {
			bool bResult = false;

			// Blank input counts as success with MinValue, so clearing the field is accepted.
			if (string.IsNullOrWhiteSpace(sDate))
			{
				dtValue = DateTime.MinValue;
				sDate = null;
				return true;
			}

			dtValue = DateTime.MinValue;

			// Each attempt runs only if all earlier ones failed, so the first format that accepts
			// the text wins. For example, 03/04/2010 is tried with the current culture, then as
			// MM/dd/yyyy, and as dd/MM/yyyy only if both fail.
			if (!bResult)
			{
				//... we will assume this is a date in "YYYYMMDD" format, which is what we save it as to the database.
				dtValue = Contacts.ConvertBirthdayAnniversary(sDate);
				bResult = (dtValue != DateTime.MinValue);
			}
			if (!bResult)
			{
				//... Check to see if the user entered a date in our system settings format
				if (DateTime.TryParse(sDate, out dtValue))
				{
					bResult = true;

				}
			}
			if (!bResult)
			{
				if (DateTime.TryParseExact(sDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dtValue))
				{
					bResult = true;
				}
			}
			if (!bResult)
			{
				if (DateTime.TryParseExact(sDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dtValue))
				{
					bResult = true;
				}
			}
			if (!bResult)
			{
				if (DateTime.TryParseExact(sDate, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dtValue))
				{
					bResult = true;
				}
			}
			// European formats
			if (!bResult)
			{
				if (DateTime.TryParseExact(sDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dtValue))
				{
					bResult = true;
				}
			}
			if (!bResult)
			{
				if (DateTime.TryParseExact(sDate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dtValue))
				{
					bResult = true;
				}
			}
			return bResult;
		}
	}
}
