/*
 * Produces display text for history entries. The single-value Convert maps a HistoryType, or its
 * long value, to a localized string via App.GetString and returns null for any other value. The
 * multi-value Convert takes a type in values[0] and a result value in values[1]. It returns the
 * name of the first HistoryResultOption whose type and value both match, and otherwise falls back
 * to the type's own text.
 */
using static QuaviRex.Database.Histories;
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class HistoryTypeConverter : System.Windows.Data.IValueConverter, System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Defaults to HistoryResultOption.All and is public, so a caller can narrow or replace the
        /// list that the multi-value lookup searches.
        /// </summary>
        public List<HistoryResultOption> HistoryResultOptions = HistoryResultOption.All;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object oReturn = null;

            // A boxed enum is not a long, so it is reboxed as a long before the switch can match
            // it.
            if (value is HistoryType)
                value = (long)(HistoryType)value;

            if (value is long && value is long)
            {
                switch ((long)value)
                {
                    case (long)HistoryType.Call:
                        oReturn = App.GetString("HistoryTypeCall");
                        break;
                    case (long)HistoryType.Email:
                        oReturn = App.GetString("HistoryTypeEmail");
                        break;
                    case (long)HistoryType.Event:
                        oReturn = App.GetString("HistoryTypeEvent");
                        break;
                    case (long)HistoryType.Note:
                        oReturn = App.GetString("HistoryTypeNote");
                        break;
                    case (long)HistoryType.Other:
                        oReturn = App.GetString("HistoryTypeOther");
                        break;
                    case (long)HistoryType.SMSMMS:
                        oReturn = App.GetString("HistoryTypeSMSMMS");
                        break;
                    case (long)HistoryType.Task:
                        oReturn = App.GetString("HistoryTypeTask");
                        break;
                }
            }

            return oReturn;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sReturn = null;

            if (values != null && values.Length > 0 && values[0] is long && values[1] is long)
            {
                long lType = (long)values[0];
                long lValue = (long)values[1];

                foreach (HistoryResultOption oOption in HistoryResultOptions)
                {
                    // The option's type is compared by its integer value against the long type
                    // code, and the first match in list order wins.
                    if ((int)oOption.HistoryTypeOption == lType && oOption.Value == lValue)
                    {
                        sReturn = oOption.Name;
                        break;
                    }
                }
                // A blank option name counts as no match, so the type text, such as the call
                // label, is shown instead.
                if (string.IsNullOrWhiteSpace(sReturn))
                    sReturn = Convert(values[0], targetType, parameter, culture) as string;
            }

            return sReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
