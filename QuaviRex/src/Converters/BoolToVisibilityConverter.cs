/*
 * Turns truth values into Visibility for WPF bindings. The single-value Convert accepts a bool, an
 * int or long (true only when equal to 1), or a Visibility, and the parameter picks a normal or
 * inverted mapping. The multi-value Convert combines all bound values under an all-true,
 * all-false, any-true or any-false rule. Neither ConvertBack is supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace QuaviRex.Converters
{
    public class BoolToVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// PARAMETER_DEFAULT and PARAMETER_OPPOSITE apply to the single-value Convert, while
        /// PARAMETER_ALL_* and PARAMETER_ANY_* apply to the multi-value one, so the same numbers
        /// mean different things in each.
        /// </summary>
        public const int PARAMETER_DEFAULT = 0;
        public const int PARAMETER_OPPOSITE = 1;
        public const int PARAMETER_ALL_TRUE = 0;
        public const int PARAMETER_ALL_FALSE = 1;
        public const int PARAMETER_ANY_TRUE = 2;
        public const int PARAMETER_ANY_FALSE = 3;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays Visible for unrecognised value types, and for bool or number values with a
            // parameter other than 0 or 1.
            Visibility vis = Visibility.Visible;
            int iParameter = 0;
		    if (parameter != null) {
			    if (parameter is Int32) {
				    iParameter = (int)parameter;
                }
            }

		    if (value is Boolean) {
			    Boolean boolVal = (Boolean)value;
			
			    switch (iParameter) {
				    case PARAMETER_DEFAULT:
					    vis = (boolVal == true) ? Visibility.Visible : Visibility.Collapsed;
					    break;
				
				    case PARAMETER_OPPOSITE:
					    vis = (boolVal == true) ? Visibility.Collapsed : Visibility.Visible;
					    break;
				
				    default:
					    break;
			    }
		    }
		    else
		    if (value is int) {
			    // Only exactly 1 counts as true, so 2 or -1 map the same as false.
			    Boolean boolVal = ((int)value == 1);
			
			    switch (iParameter) {
				    case PARAMETER_DEFAULT:
					    vis = (boolVal == true) ? Visibility.Visible : Visibility.Collapsed;
					    break;
				
				    case PARAMETER_OPPOSITE:
					    vis = (boolVal == true) ? Visibility.Collapsed : Visibility.Visible;
					    break;
				
				    default:
					    break;
			    }
		    }			
		    else
		    if (value is long) {
			    Boolean boolVal = ((long)value == 1);
			
			    switch (iParameter) {
				    case PARAMETER_DEFAULT:
					    vis = (boolVal == true) ? Visibility.Visible : Visibility.Collapsed;
					    break;

				    case PARAMETER_OPPOSITE:
					    vis = (boolVal == true) ? Visibility.Collapsed : Visibility.Visible;
					    break;
				
				    default:
					    break;
			    }
		    }			
		    else
		    if (value is Visibility) {
			    // With the opposite parameter, Visible becomes Collapsed, and both Hidden and
			    // Collapsed become Visible. Otherwise the value passes through unchanged.
			    if (iParameter == 1) {
				    vis = ((byte)(Visibility)value == (byte)Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
			    }
                else
                {
				    vis = (Visibility)value;
                }
            }

            return vis;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean result = true;
            int iCondition = PARAMETER_ALL_TRUE;

            if (parameter != null)
            {
                if (parameter is Int32)
                {
                    iCondition = (int)parameter;
                }
            }

            // A null array gives Visible because result starts true. The ALL modes start true and
            // stop at the first failing value, so an empty array gives Visible. The ANY modes
            // start false and stop at the first match, so an empty array gives Collapsed.
            if (values != null) {
                if ((iCondition == PARAMETER_ALL_TRUE) || 
                    (iCondition == PARAMETER_ALL_FALSE)) {
                    result = true;
                }
                else {
                    result = false;
                }

                foreach (object value in values)
                {
                    Boolean curValue = false;
                    // Values that are not bool, long or int count as false before any inversion.
                    if (value is bool)
                    {
                        curValue = (bool)value;
                    }
                    else if (value is long)
                    {
                        curValue = ((long)value == 1);
                    }
                    else if (value is int)
                    {
                        curValue = ((int)value == 1);
                    }

                    // The FALSE modes invert each value so the same all/any test applies. For
                    // example, ANY_FALSE with {true, false} inverts to {false, true} and returns
                    // Visible.
                    if ((iCondition == PARAMETER_ALL_FALSE) || 
                        (iCondition == PARAMETER_ANY_FALSE)) {
                        curValue = !curValue;
                    }

                    if ((iCondition == PARAMETER_ALL_TRUE) || 
                        (iCondition == PARAMETER_ALL_FALSE)) {
                            if (!curValue) {
                            result = false;
                            break;
                        }
                    }
                    else {
                        if (curValue) {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return ((result) ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
