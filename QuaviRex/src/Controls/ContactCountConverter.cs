/*
 * Turns a semicolon-separated string of contact ids into a localized label saying how many
 * contacts it holds, for one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Controls
{
    public class ContactCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a string, including null, is returned unchanged.
            if (value is string)
            {
                var ids = Database.BaseTable.ToList(value as string, ';');
                if(ids != null && ids.Count > 0)
                {
                    // Counts of one to three each have their own resource string. Larger counts
                    // share ContactX with the count passed in, so eight ids give ContactX
                    // formatted with "8".
                    switch(ids.Count)
                    {
                        case 1:
                            value = App.GetString("Contact1");
                            break;
                        case 2:
                            value = App.GetString("Contact2");
                            break;
                        case 3:
                            value = App.GetString("Contact3");
                            break;
                        default:
                            value = App.GetString("ContactX", ids.Count.ToString());
                            break;
                    }
                }
                else
                {
                    // Reached when the list is null or empty.
                    value = App.GetString("NoContacts");
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion only works one way, so a two-way binding through this converter throws
            // here.
            throw new NotSupportedException();
        }
    }
}
