/*
 * Maps a history type to the display text looked up by key through App.GetString; the type comes
 * as a Histories.HistoryType value or as a long. An enum value is first cast to long so both forms
 * go through the same switch. Null, other types and a long that matches no case give null.
 * ConvertBack throws.
 */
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

            if (value is Histories.HistoryType)
            {
                // The cast to long lets the switch below, whose cases are long constants, handle
                // the enum and the stored number the same way.
                value = (long)(Histories.HistoryType)value;
            }

            if (value != null)
            {
                if (value is long)
                {
                    long lType = (long)value;

                    // Each case casts its enum member to long. An int or another numeric type
                    // never reaches this switch, because value is checked with "is long".
                    switch (lType)
                    {
                        case (long)Histories.HistoryType.Call:
                            result = App.GetString("HistoryTypeCall");
                            break;
                        case (long)Histories.HistoryType.Email:
                            result = App.GetString("HistoryTypeEmail");
                            break;
                        case (long)Histories.HistoryType.Event:
                            result = App.GetString("HistoryTypeEvent");
                            break;
                        case (long)Histories.HistoryType.Note:
                            result = App.GetString("HistoryTypeNote");
                            break;
                        case (long)Histories.HistoryType.Other:
                            result = App.GetString("HistoryTypeOther");
                            break;
                        case (long)Histories.HistoryType.SMSMMS:
                            result = App.GetString("HistoryTypeSMSMMS");
                            break;
                        case (long)Histories.HistoryType.Task:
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
