/*
 * Compares a bound number with the converter parameter and returns a bool. Each subclass fixes the
 * operator through the Comparison property, and the base class tests equality. Both sides are
 * reduced to long before the comparison.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace QuaviRex.Converters
{
    public class ComparisonConverter : IValueConverter
    {
        protected enum ComparisonType
        {
            Equal,
            LessThan,
            GreaterThan,
            LessThanOrEqual,
            GreaterThanOrEqual
        }

        /// <summary>
        /// Subclasses override only this property, and Convert reads it on each call to pick the
        /// operator.
        /// </summary>
        protected virtual ComparisonType Comparison { get { return ComparisonType.Equal; } }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean boolResult = false;
            long value1 = 0;
            long value2 = 0;

            // The parameter may be an int, long, double or numeric string, since XAML converter
            // parameters arrive as text. An unparsable string or any other type leaves 0.
            if (parameter is int) {
                value2 = (int)parameter;
            }
            else
            if (parameter is long) {
                value2 = (long)parameter;
            }
            else
            if (parameter is double) {
                // Doubles are truncated toward zero, so 2.9 compares as 2 and -2.9 as -2.
                value2 = (long)(double)parameter;
            }
            else
            if (parameter is string) {
                long.TryParse(parameter as string, out value2);
            }

            // A value of any other type, including null, is compared as 0. For example,
            // LessThanConverter with a null value and parameter "5" returns true.
            if (value is int) {
                value1 = (int)value;
            }
            else
            if (value is long) {
                value1 = (long)value;
            }
            else
            if (value is double) {
                value1 = (long)(double)value;
            }

            switch (Comparison)
            {
                case ComparisonType.LessThan:
                    boolResult = (value1 < value2);
                    break;

                case ComparisonType.GreaterThan:
                    boolResult = (value1 > value2);
                    break;

                case ComparisonType.LessThanOrEqual:
                    boolResult = (value1 <= value2);
                    break;

                case ComparisonType.GreaterThanOrEqual:
                    boolResult = (value1 >= value2);
                    break;

                case ComparisonType.Equal:
                    boolResult = (value1 == value2);
                    break;

                default:
                    break;
            }
            return boolResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// These variants differ only in the operator they select.
    /// </summary>
    public class LessThanConverter : ComparisonConverter
    {
        protected override ComparisonType Comparison { get { return ComparisonType.LessThan; } }
    }

    public class GreaterThanConverter : ComparisonConverter
    {
        protected override ComparisonType Comparison { get { return ComparisonType.GreaterThan; } }
    }

    public class LessThanOrEqualConverter : ComparisonConverter
    {
        protected override ComparisonType Comparison { get { return ComparisonType.LessThanOrEqual; } }
    }

    public class GreaterThanOrEqualConverter : ComparisonConverter
    {
        protected override ComparisonType Comparison { get { return ComparisonType.GreaterThanOrEqual; } }
    }
}
