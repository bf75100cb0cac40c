/*
 * Reads common yes/true spellings as true and writes booleans back as "Yes" or "No".
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace QuaviRex.Converters
{
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;
            String sValue = value as string;
            if (sValue != null)
            {
                // Matching ignores case, so "yes", "Y", "TRUE", "t" and "1" give true. Anything
                // else gives false, including null, empty or "0", and untrimmed text such as "
                // yes".
                if ((sValue.Equals("Yes", StringComparison.InvariantCultureIgnoreCase)) ||
                    (sValue.Equals("Y", StringComparison.InvariantCultureIgnoreCase)) ||
                    (sValue.Equals("True", StringComparison.InvariantCultureIgnoreCase)) ||
                    (sValue.Equals("T", StringComparison.InvariantCultureIgnoreCase)) ||
                    (sValue.Equals("1", StringComparison.InvariantCultureIgnoreCase)))
                {
                    result = true;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool input, such as null, writes "No". A round trip normalises text, so "T"
            // reads as true and is written back as "Yes".
            String sResult = "No";
            if (value is bool)
            {
                bool boolValue = (bool)value;
                if (boolValue)
                {
                    sResult = "Yes";
                }
                else
                {
                    sResult = "No";
                }
            }
            return sResult;
        }
    }
}
