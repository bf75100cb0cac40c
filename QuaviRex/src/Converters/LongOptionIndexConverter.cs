/*
 * Adapts BaseOptionIndexConverter<long> to enum-typed bindings. Enum values are widened to long
 * before the base class converts them, and when the binding target is an enum type, the base
 * class's result is turned back into that enum.
 */
using System;
using System.Text;

namespace QuaviRex.Converters
{
    // When used with enums
    public class LongOptionIndexConverter : BaseOptionIndexConverter<long>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt64 takes the enum's underlying numeric value, so an enum member with
            // value 2 reaches the base class as 2L.
            if (value is Enum)
                return base.Convert(System.Convert.ToInt64(value), targetType, parameter, culture);
            return base.Convert(value, targetType, parameter, culture);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object returnValue = base.ConvertBack(value, targetType, parameter, culture);

            // Enum.ToObject wraps the base result as the target enum. For example, 2 becomes the
            // member whose value is 2.
            if (targetType.IsEnum)
                returnValue = Enum.ToObject(targetType, returnValue);

            return returnValue;
        }
    }
}
