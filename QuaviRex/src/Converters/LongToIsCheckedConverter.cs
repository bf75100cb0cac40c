/*
 * Maps a stored long or string to a checkbox state and back. Longs count as checked when they are
 * nonzero, and strings pass through a StringToBoolConverter in both directions.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class LongToIsCheckedConverter : IValueConverter
    {
        StringToBoolConverter StringConverter = new StringToBoolConverter();

        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            bool bIsChecked = false;  

            // A null value, or any type other than long or string, leaves the box unchecked.
            if(value!= null && value is long)
            {
                // null or zero means false, any other value is true
                if((long)value != 0)
                {
                    bIsChecked = true;
                }

            }
            else if(value!= null && value is string)
            {
                // The string case relies on StringToBoolConverter.Convert returning a boxed bool,
                // because the result is cast to bool here.
                bIsChecked = (bool)(StringConverter.Convert(value, targetType, parameter, culture));
            }
            return bIsChecked; 
        }

        // backward conversion
        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            object result = null;

            // A string target always goes through StringToBoolConverter, whatever the type of the
            // incoming value.
            if (targetType.Equals(typeof(string)))
            {
                result = StringConverter.ConvertBack(value, targetType, parameter, culture);
            }
            else if (value != null && value is bool)
            {
                // The result is a boxed int 1 or 0, not a long. A value that is not a bool yields
                // null.
                result = ((bool)value != false) ? 1 : 0;
            }
            return result;
        }
    }
}
