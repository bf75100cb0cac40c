/*
 * Maps a CRM style preference to a flag that is true only for the Goldmine and Act options,
 * returned either as a bool or as a WPF Visibility depending on the converter parameter. The value
 * may arrive as the enum itself or as a long that is cast to the enum; any other value, including
 * null, yields false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Prefs;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Returns true for Act! & Goldmine users, so activity fields are filled out with first activity of specific type instead of always just primary activity
    /// </summary>
    public class CRMStyleOptionToUseActivityTypes : IValueConverter
    {
        public const int PARAMETER_BOOL = 0;
        public const int PARAMETER_VISIBILITY = 1;  // Use Visibility.Visible/Collapsed instead of true/false

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bResult = false;
            int iMode = PARAMETER_BOOL;
            object result = null;

            // Only a boxed int parameter selects the mode, so a parameter written as plain text in
            // XAML is ignored and the bool mode stays in effect.
            if (parameter != null && parameter is int)
                iMode = (int)parameter;

            if (value is AppPrefs.CRMStyleOption || value is long)
            {
                // The long is cast directly to the enum, so a number with no matching member falls
                // through the switch and gives false.
                AppPrefs.CRMStyleOption crm = (value is AppPrefs.CRMStyleOption) ? (AppPrefs.CRMStyleOption)value : (AppPrefs.CRMStyleOption)(long)value;

                switch (crm)
                {
                    case AppPrefs.CRMStyleOption.Goldmine:
                    case AppPrefs.CRMStyleOption.Act:
                        bResult = true;
                        break;
                }
            }

            if (iMode == PARAMETER_VISIBILITY)
            {
                result = bResult ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                result = bResult;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
