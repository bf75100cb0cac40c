using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using DraneBex.Helpers;
using QuaviRex.Database;



namespace DraneBex.WPF.Converters
{
    public class HistoryTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = null;

            // Enum values are turned into long first so enums and raw longs share one switch.
            if (value is Histories.HistoryType)
            {
                value = (long)(Histories.HistoryType)value;
            }

            if (value != null)
            {
                if (value is long)
                {
                    long lType = (long)value;

                    // Codes outside these cases, and any non-long value, return null, so the
                    // target shows nothing.
                    switch (lType)
                    {
                        case 3:
                            result = App.GetString("HistoryTypeCall");
                            break;
                        case 4:
                            result = App.GetString("HistoryTypeEmail");
                            break;
                        case 1:
                            result = App.GetString("HistoryTypeEvent");
                            break;
                        case 5:
                            result = App.GetString("HistoryTypeNote");
                            break;
                        case 0:
                            result = App.GetString("HistoryTypeOther");
                            break;
                        case 6:
                            result = App.GetString("HistoryTypeSMSMMS");
                            break;
                        case 2:
                            result = App.GetString("HistoryTypeTask");
                            break;
                    }
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
