/*
 * Looks up the DataTable of records kept for a bound ID in IDToRecords. It returns null when the
 * map is unset or has no entry for that ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Data;
using System.Globalization;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    public class UserInfoIDToRecordsConverter : IValueConverter
    {
        public Dictionary<long, DataTable> IDToRecords;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            if (IDToRecords != null)
            {
                // The value must be a boxed long; any other type, even an int, makes this cast
                // throw.
                long iInfoID = (long)value;
                if (IDToRecords.ContainsKey(iInfoID))
                {
                    result = IDToRecords[iInfoID];
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
