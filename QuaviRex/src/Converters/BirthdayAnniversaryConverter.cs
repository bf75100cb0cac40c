/*
 * Converts between a date stored as an eight-character "YYYYMMDD" string and the values
 * BaseTable.ToDateTime works with. Convert hands noon UTC of the parsed day to
 * BaseTable.ToDateTime and returns its result. ConvertBack accepts a long, turns it into a
 * DateTime through BaseTable.ToDateTime and writes it back as the digit string, with an empty
 * string for anything unusable.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using QuaviRex.Database;
using QuaviRex.Options;

namespace QuaviRex.Converters
{
    public class BirthdayAnniversaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) {
                return DateTime.MinValue;
            }
            String sValue = value as string;
            if ((sValue == null) || (sValue.Length != 8)) {
                return DateTime.MinValue;
            }
            int year = 0, month = 0, day = 0;

            int.TryParse(sValue.Substring(0, 4), out year);
            int.TryParse(sValue.Substring(4, 2), out month);
            int.TryParse(sValue.Substring(6, 2), out day);

            // TryParse leaves 0 on failure, so any non-numeric part is caught here. For example,
            // "1990AB15" gives month 0 and returns MinValue.
            if ((year == 0) || (month == 0) || (day == 0)) 
            {
                return DateTime.MinValue;
            }

            return BaseTable.ToDateTime(new DateTime(year, month, day, 12, 0, 0, DateTimeKind.Utc), true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) {
                return "";
            }
            if (!(value is long)) {
                return "";
            }

            long iValue = (long)value;
            DateTime dt = BaseTable.ToDateTime(iValue);
            if ((dt.Year <= 1) || (iValue == 0))
            {
                return "";
            }

            // Zero-padded parts rebuild the stored layout, so 5 March 1990 becomes "19900305".
            return dt.Year.ToString("0000") + dt.Month.ToString("00") + dt.Day.ToString("00");
        }
    }
}
