using System;
using System.Windows;
using System.Windows.Data;

using System.IO;
using System.Windows.Media;

namespace DraneBex.WPF.Converters
{
    /// <summary>
    /// this converter will convert Null value of an imagesource binding to unset 
    /// so that the imagesource don't need to be set to null 
    /// and visibility of image don't need to be set separately too 
    /// </summary>
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Only file URIs are checked. Other schemes and other value types pass through
            // unchanged.
            if (value!= null && value is System.Uri)
            {
                //convert file not exist uri to unset 
                string sUri = (value as System.Uri).ToString();

                if (sUri.StartsWith("file:///", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!(File.Exists(sUri.Substring(8))))
                    {
                        value = DependencyProperty.UnsetValue;
                    }
                }
            }
            
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning DoNothing leaves the source untouched.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
