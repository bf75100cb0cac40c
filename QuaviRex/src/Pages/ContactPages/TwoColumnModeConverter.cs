using System;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Converter result is true for the narrow layout. The two flags override the width check, and
    /// Always wins if both are set.
    /// </summary>
    public class TwoColumnModeConverter : Converters.LessThanConverter
    {
        public bool AlwaysShowTwoColumnView = false;
        public bool NeverShowTwoColumnView = false;
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (AlwaysShowTwoColumnView)
                return false;
            if (NeverShowTwoColumnView)
                return true;
            // check if the width is small enough that we want to switch to the two column mode  
            return base.Convert(value, targetType, parameter, culture);
        }
    }
}
