/*
 * Turns an event's recurrence rule string and its start time into readable text through
 * RecurringHelper. The start arrives as a long and is converted with BaseTable.ToDateTime. An int
 * parameter of 1 flattens the text onto one line.
 */
using System;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Convert RecurRule and StartDate from an event into a displayable string
    /// </summary>
    public class RRuleToDisplayConverter : IMultiValueConverter
    {
        public const int PARAMETER_MULTI_LINE = 0;
        public const int PARAMETER_SINGLE_LINE = 1;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sDisplayText = null; //empty is not an error, it just means no recurrence

            // Only the int 1 selects single-line output. A null parameter or 0 keeps the line
            // breaks.
            bool bSingleLine = ((parameter != null) && ((int)parameter == PARAMETER_SINGLE_LINE));
            // Needs a string rule in values[0] and a long start in values[1]. Anything else
            // returns null, which means no recurrence is shown.
            if ((values != null) && (values.Length >= 2) && (values[0] is string) && (values[1] is long))
            {
                RecurringHelper RecurringHelper = new RecurringHelper((string)values[0], BaseTable.ToDateTime((long)values[1]));
                sDisplayText = RecurringHelper.getDisplayText();
                if (bSingleLine)
                {
                    // Each CRLF becomes a comma, so text with lines "A" and "B" becomes "A, B".
                    sDisplayText = sDisplayText.Replace("\r\n", ", ");
                }
            }
            return sDisplayText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
