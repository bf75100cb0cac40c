/*
 * Shows how many whole days a deal has been open. values[0] is its creation stamp and values[1]
 * its close stamp, where zero means not closed and the count runs to today. Both ends are cut to
 * midnight before subtracting. A zero or negative count yields null, which a Visibility target
 * turns into Collapsed.
 */
using QuaviRex.Database;
using System;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class DealDaysOpenConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sReturn = null;

            // Both values are expected to be longs; until both are, the count is not shown.
            long lDateCreated = values[1] is long ? (values[0] as long? ?? 0) : 0;
            long lDateClosed = values[1] as long? ?? 0;

            int iDays = 0;

            DateTime dtClosed = DateTime.Today;
            DateTime dtCreated = DateTime.MinValue;

            if (lDateCreated != 0)
            {
                dtCreated = BaseTable.ToDateTime(lDateCreated);
                dtCreated = new DateTime(dtCreated.Year, dtCreated.Month, dtCreated.Day, 0, 0, 0, 0, DateTimeKind.Local); // Ignore Time

                if (lDateClosed != 0)
                    dtClosed = BaseTable.ToDateTime(lDateClosed);

                dtClosed = new DateTime(dtClosed.Year, dtClosed.Month, dtClosed.Day, 0, 0, 0, 0, DateTimeKind.Local); // Ignore Time

                // Both dates sit at midnight, so TotalDays is a whole number. A deal created three
                // days ago and still open gives 3, while one created today gives 0 and shows
                // nothing.
                iDays = (int)(dtClosed - dtCreated).TotalDays;
                if (iDays > 0)
                    sReturn = DateTimeFormatter.GetDurationDays(iDays);
            }

            if (targetType == typeof(Visibility))
                return string.IsNullOrEmpty(sReturn) ? Visibility.Collapsed : Visibility.Visible;

            return sReturn;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
