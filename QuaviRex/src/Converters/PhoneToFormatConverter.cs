/*
 * Formats phone numbers for display. A string is run through PhoneFormat.FormatPhone in the style
 * held by Format, and the result goes through a SingleLineConverter. The multi-value form shows
 * the first non-empty string among its inputs. Neither direction converts back.
 */
using QuaviRex.Database;
using QuaviRex.Helpers;
using System;
using System.Text;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    class PhoneToFormatConverter : IValueConverter, IMultiValueConverter
    {
        #region Properties and variables

        /// <summary>
        /// A public field that callers set. Until it is set, it holds the enum's default value.
        /// </summary>
        public PhoneFormat.PhoneFormatType Format;
        private SingleLineConverter SingleLineConverter = new SingleLineConverter();
        #endregion

        #region Methods

        public object Convert(
            object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            object obj = value;
            // Values that are not strings, including null, are returned unchanged.
            if (value is string)
            {
                obj = PhoneFormat.FormatPhone(value as string, Format, null, null);
                // The parameter is not forwarded, so the SingleLineConverter always receives null
                // as its parameter.
                obj = SingleLineConverter.Convert(obj as string, targetType, null, culture);
            }

            return obj;
        }

        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            object obj = null;
            // For example, inputs [null, "", "5551234", "7770000"] format only "5551234". If no
            // input is a non-empty string, the result is null.
            if (values != null && values.Length > 0)
            {
                foreach(object value in values)
                {
                    if(value is string)
                    {
                        string sphone = value as string;
                        if (sphone != null && sphone.Length > 0)
                        {
                            // This calls the single-value overload, which ignores the parameter.
                            obj = Convert(value, targetType, parameter, culture);
                            break;
                        }
                    }
                }
            }

            return obj;
        }

        // backward conversion
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
