/*
 * Turns a deal status value into its display name, using a dictionary built on first use from
 * DealStatusOption.All. Values that are not longs, are not in the dictionary, or map to a null
 * name are returned unchanged.
 */
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class DealStatusConverter : System.Windows.Data.IValueConverter
    {
        private Dictionary<long, string> DealStatusDictionary;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DealStatusDictionary == null)
                LoadDealStatus();

            object oReturn = null;

            if (value != null && value is long && DealStatusDictionary.ContainsKey((long)value))
                oReturn = DealStatusDictionary[(long)value];

            if (oReturn == null)
                oReturn = value;

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void LoadDealStatus()
        {
            DealStatusDictionary = new Dictionary<long, string>();

            // Options that share a Value overwrite each other, so the last one in the list
            // supplies the name.
            foreach (DealStatusOption oOption in DealStatusOption.All)
                DealStatusDictionary[oOption.Value] = oOption.Name;
        }
    }
}
