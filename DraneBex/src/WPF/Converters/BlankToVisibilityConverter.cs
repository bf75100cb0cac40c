/*
 * Converts bound values to a Visibility, so that blank values collapse an element and anything
 * else shows it. Both Convert forms read the parameter as PARAMETER_NONE or
 * PARAMETER_NUMBER_0_AS_BLANK and pass each value to ValueToVisibility, which holds the rules for
 * each type. The multi-value form shows the element as soon as any one value is non-blank. Both
 * ConvertBack forms throw, so bindings must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

using DraneBex.Helpers;

namespace DraneBex.WPF.Converters
{
    public class BlankToVisibilityConverter : IValueConverter, IMultiValueConverter
    {

        public const int PARAMETER_NONE = 0;
        /// <summary>
        /// With this parameter, a boxed int or long of 0 counts as blank. Without it, every number
        /// is visible.
        /// </summary>
        public const int PARAMETER_NUMBER_0_AS_BLANK = 1;

        public System.Object Convert(System.Object value, System.Type targetType, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be null or a boxed int; any other object, including a string,
            // makes the cast throw.
            int iParameter = (parameter == null) ? PARAMETER_NONE : (int)parameter;


            return ValueToVisibility(value, iParameter);
        }

        public System.Object Convert(System.Object[] values, System.Type targetType, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            int iParameter = (parameter == null) ? PARAMETER_NONE : (int)parameter;

            // A null array collapses the element, and an empty array also ends at Collapsed after
            // the loop.
            if (values == null)
                return Visibility.Collapsed;
            foreach (object o in values)
            {
                // Example: values {"", 5} with PARAMETER_NONE give Collapsed for the string, then
                // Visible for 5, which returns at once.
                visibility = ValueToVisibility(o, iParameter);
                if (visibility == Visibility.Visible)
                {
                    return visibility;
                }
            }

            return Visibility.Collapsed;
        }

        public System.Object ConvertBack(System.Object value, System.Type targetType, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        public System.Object[] ConvertBack(System.Object value, System.Type[] targetTypes, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #region Helpers 


        private Visibility ValueToVisibility(object value, int iParameter)
        {
            Visibility visibility = Visibility.Collapsed;
            if (value == null)
                visibility = Visibility.Collapsed;
            else if (value is string)
            {
                visibility = (string.IsNullOrWhiteSpace((string)value)) ? Visibility.Collapsed : Visibility.Visible;

                // A string made only of one or two semicolons also counts as blank, even though it
                // is not whitespace.
                if (((string)value).Equals(";") || ((string)value).Equals(";;"))
                {
                    visibility = Visibility.Collapsed;
                }

            }
            else if (value is System.Windows.Media.Imaging.BitmapImage)
            {
                visibility = (((System.Windows.Media.Imaging.BitmapImage)value).UriSource.ToString().Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is Uri)
            {
                visibility = (((Uri)value).ToString().Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is long)
            {
                if (iParameter == BlankToVisibilityConverter.PARAMETER_NUMBER_0_AS_BLANK && (long)value == 0)
                {
                    visibility = Visibility.Collapsed;
                }
                else
                {
                    visibility = Visibility.Visible;
                }
            }
            else if (value is int)
            {
                if (iParameter == BlankToVisibilityConverter.PARAMETER_NUMBER_0_AS_BLANK && (int)value == 0)
                {
                    visibility = Visibility.Collapsed;
                }
                else
                {
                    visibility = Visibility.Visible;
                }
            }
            else
            {
                // Any other type, such as a bool or a double, is treated as present and shown.
                visibility = Visibility.Visible;
            }
            return visibility;
        }
        #endregion
        }
}
