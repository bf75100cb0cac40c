/*
 * When UseFriendlyText is on, rewrites a string that parses as a date into a long date, with the
 * time unless it is exactly midnight, followed by a parenthesized relative duration such as days,
 * months or years ago or from now. The relative part comes from whole days between the date and
 * the current local time. Non-strings, blank or unparseable strings, and every value when
 * UseFriendlyText is off, are returned unchanged.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class CustomFieldConverter : IValueConverter
    {
        public bool UseFriendlyText { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Turns value into "friendly" text, if it's a date field, then + (x days|weeks|months|years from now)"?
            if (!UseFriendlyText)
                return value;

            object result = value;

            if (value is string)
            {
                string str = value as string;

                if (!string.IsNullOrWhiteSpace(str))
                {
                    DateTime dt = DateTime.MinValue;

                    // TryParse uses the current culture, so the same text can parse differently
                    // under different regional settings.
                    if (DateTime.TryParse(str, out dt))
                    {
                        // Start showing # days after N days (change to # months after N months, e.g., 3 months (45), 18 months (547.5), # years (365.25))
                        DateTime dtNow = DateTime.Now;
                        TimeSpan ts = dt - dtNow;
                        // The cast truncates toward zero, so a date-only value for tomorrow,
                        // parsed as midnight and read at 10:00 today, is 14 hours away, counts as
                        // 0 days and shows as Today.
                        int iDays = (int)ts.TotalDays;
                        bool bIsPast = iDays < 0;
                        string strRelative = "";

                        // The sign is kept in bIsPast so that only the magnitude chooses the unit
                        // below.
                        if (iDays < 0)
                            iDays *= -1;

                        // Get relative text: Today, Tomorrow, Yesterday
                        // Get relative days: # days/months/years
                        if (iDays == 0)
                        {
                            strRelative = App.GetString("Today");
                        }
                        else if (iDays <= 45)
                        {
                            // Up to 45 days the duration is given in days.
                            strRelative = DateTimeFormatter.GetDurationDays(iDays);
                        }
                        else if (iDays <= 547.5)
                        {
                            // From 46 to 547 days the count is in months of 30.44 days; for
                            // example 100 days gives (int)(100 / 30.44) = 3 months.
                            strRelative = DateTimeFormatter.GetDurationMonths((int)(iDays / 30.44));
                        }
                        else
                        {
                            // Beyond 547 days the count is in years of 365.25 days; for example
                            // 800 days gives 2 years.
                            strRelative = DateTimeFormatter.GetDurationYears((int)(iDays / 365.25));
                        }

                        // A zero-day difference keeps the plain Today text with no ago or from-now
                        // wording.
                        if (iDays > 0)
                        {
                            if (bIsPast)
                                strRelative = App.GetString("RelativeTimeAgo", strRelative);
                            else
                                strRelative = App.GetString("RelativeTimeFromNow", strRelative);
                        }

                        // Get formatted text: Date (Time if not midnight)
                        if (dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
                            str = DateTimeFormatter.LongDate(dt);
                        else
                            str = DateTimeFormatter.LongDateTime(dt);

                        // Append relative text: Date (Time) - # days ago/from now
                        str = str + " (" + strRelative + ")";

                        result = str;
                    }
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
