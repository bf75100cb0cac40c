/*
 * Builds a calendar title from an event subject, the first of its contact names and a company. It
 * trims the inputs and strips any name or company decorations already in the subject. The chosen
 * format option then rebuilds the title from the cleaned parts, so reformatting a formatted title
 * does not repeat them.
 */
using QuaviRex.Extensions;
using QuaviRex.Prefs;
using System;

namespace QuaviRex.Helpers
{
	public class CalendarFormatHelper
	{
		public static string Format(EventsPrefs.CalendarFormatOption calendarFormat, string sSubject, string sContactNames, string sCompany)
		{
			string sFormatted = null;

			string sFirstName = Database.BaseTable.FirstInList(sContactNames);

			if (sSubject != null)
				sSubject = sSubject.Trim();
			if (sFirstName != null)
				sFirstName = sFirstName.Trim();
			if (sCompany != null)
				sCompany = sCompany.Trim();

			if (sSubject == null)
				sSubject = "";

			// Strips earlier decorations case-insensitively: with first name Kim, "Kim: Review"
			// and "Review (Kim)" both become "Review", and "Kim [Acme]: Review" becomes "[Acme]:
			// Review", which the company step below reduces to "Review".
			if (!string.IsNullOrEmpty(sFirstName))
                {
				sSubject = sSubject.Replace("(" + sFirstName + ")", "", StringComparison.InvariantCultureIgnoreCase);
				sSubject = sSubject.Replace(sFirstName + ":", "", StringComparison.InvariantCultureIgnoreCase);
				sSubject = sSubject.Replace(sFirstName + " [", "[", StringComparison.InvariantCultureIgnoreCase);
			}
			if (!string.IsNullOrEmpty(sCompany))
			{
				sSubject = sSubject.Replace("[" + sCompany + "]:", "", StringComparison.InvariantCultureIgnoreCase);
			}
			sSubject = sSubject.Trim();

			// With subject "Review", name Kim and company Acme, SubjectLink gives "Review (Kim)",
			// LinkSubject gives "Kim: Review" and CompanyLink gives "Kim [Acme]: Review". A value
			// that matches no case leaves the result null.
			switch (calendarFormat)
			{
				case EventsPrefs.CalendarFormatOption.BradaVexOriginal:
					{
						sFormatted = sSubject;
					}
					break;
				case EventsPrefs.CalendarFormatOption.SubjectLink:
					{
						sFormatted = sSubject;
						if (!string.IsNullOrEmpty(sFirstName))
						{
							sFormatted += " (" + sFirstName + ")";
						}
					}
					break;
				case EventsPrefs.CalendarFormatOption.LinkSubject:
					{
						if (!string.IsNullOrEmpty(sFirstName))
						{
							sFormatted = sFirstName;
						}
						if (!string.IsNullOrEmpty(sFormatted))
						{
							sFormatted += ": ";
						}
						sFormatted += sSubject;
					}
					break;
				case EventsPrefs.CalendarFormatOption.CompanyLink:
					{
						if (!string.IsNullOrEmpty(sFirstName))
						{
							sFormatted = sFirstName;
						}
						if (!string.IsNullOrEmpty(sCompany))
						{
							if (!string.IsNullOrEmpty(sFormatted))
							{
								sFormatted += " ";
							}
							sFormatted += "[" + sCompany + "]";
						}
						if (!string.IsNullOrEmpty(sFormatted))
						{
							sFormatted += ": ";
						}
						sFormatted += sSubject;
					}
					break;
				case EventsPrefs.CalendarFormatOption.None:
					{
						sFormatted = sSubject;
					}
					break;
			}

			if (sFormatted != null)
				sFormatted = sFormatted.Trim();

			return sFormatted;
		}
	}
}
