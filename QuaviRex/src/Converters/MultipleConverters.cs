/*
 * Acts as one value converter built from a list of converters. Convert feeds the value through
 * each converter in list order, and each output becomes the next input. ConvertBack is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class MultipleConverters : List<IValueConverter>, IValueConverter
    {
        #region Methods

        public object Convert(
            object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // With converters [A, B] the result is B.Convert(A.Convert(value)). An empty list
            // returns the value unchanged. Every converter receives the same targetType, parameter
            // and culture.
            return this.Aggregate(
                value,
                (current, converter) => converter.Convert(
                    current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
         System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
