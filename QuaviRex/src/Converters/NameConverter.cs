/*
 * Builds a display name from values[0] (first), values[1] (fileAs) and an optional values[2]
 * (company). It falls back from first to fileAs to company and appends the company in quotes when
 * it adds information.
 */
using System;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    internal class NameConverter : IMultiValueConverter
    {
        #region Methods

        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            object obj = null;
            // Fewer than two values, or a null array, gives null.
            if (values != null && values.Length >= 2)
            {
                string first = values[0] as string;
                string fileAs = values[1] as string;
                string company = values.Length > 2 ? values[2] as string : null;
                string name = first;

                // Whitespace-only text counts as missing, so the fallback applies as well when the
                // first value is only blanks.
                if(string.IsNullOrWhiteSpace(name))
                {
                    name = fileAs;
                }

                // If first and fileAs are both blank, the company alone, or null, becomes the
                // result.
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = company;
                }
                else if(!string.Equals(name, company, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrWhiteSpace(company))
                {
                    if(name == null)
                    {
                        name = "";
                    }
                    // For example, name "Ann " with company "Acme" gives Ann "Acme". When the name
                    // equals the company ignoring case, or the company is blank, the name is
                    // returned untrimmed with nothing appended.
                    name = name.Trim() + " \"" + company + "\"";
                }

                obj = name;
            }
            return obj;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
