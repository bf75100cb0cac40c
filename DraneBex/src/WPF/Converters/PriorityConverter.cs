/*
 * Turns a task priority into display text according to PriorityStyle. Alpha shows the string in
 * values[1]. Basic maps the long in values[0] to a symbol or, when UseSymbol is false, to a High,
 * Medium or Low word from App.GetString. Any other style shows values[0].ToString(). Under Basic,
 * a non-long value is logged and shown as a fallback. ConvertBack throws.
 */
using System;
using System.Text;
using System.Windows.Data;

using DraneBex.Helpers;
using QuaviRex.Prefs;


using AlraViaPC;

namespace DraneBex.WPF.Converters
{
    public class PriorityConverter : IMultiValueConverter
    {
        private const string TAG = "PriorityConverter";
        /// <summary>
        /// Priority uses either symbols or words for information that is displayed on screen.
        /// </summary>
        public TasksPrefs.PriorityStyleOption PriorityStyle;
        /// <summary>
        /// Chooses symbols over words under the Basic style, and defaults to symbols.
        /// </summary>
        public bool UseSymbol = true;

        /// <summary>
        /// Alpha shows the text in values[1], so the binding must supply at least two values, and a
        /// non-string gives null. Basic (symbols and colours) maps the long in values[0].
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sBinding = "";

            if (PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
            {
                sBinding = values[1] as string;
            }
            else if (PriorityStyle == TasksPrefs.PriorityStyleOption.Basic)
            {
                //convert to string baseds on style 
                if (UseSymbol)
                {
                    // Example: 1 gives "!", 2 gives an empty string, 3 gives a down arrow, and any
                    // other long keeps the initial "".
                    if (values[0] is long)
                    {
                        switch ((long)values[0])
                        {
                            case 1:
                                sBinding = "!";
                                break;
                            case 2:
                                sBinding = "";
                                break;
                            case 3:
                                sBinding = "\x2193";
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A non-long priority shows a right-pointing triangle and writes the value
                        // to the debug log.
                        sBinding = "\x25B6";
                        Log.d(TAG, "Convert() invalid priority value: " + values[0]?.ToString());
                    }
                }
                else
                {
                    if (values[0] is long)
                    {
                        // Example: 3 gives the "PriorityLow" string, while longs outside 1 to 3
                        // leave the empty string.
                        switch ((long)values[0])
                        {
                            case 1:
                                sBinding = App.GetString("PriorityHigh");
                                break;
                            case 2:
                                sBinding = App.GetString("PriorityMedium");
                                break;
                            case 3:
                                sBinding = App.GetString("PriorityLow");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A non-long value shows the medium text, so a bad value still displays a
                        // word.
                        sBinding = App.GetString("PriorityMedium"); //default to medium
                        Log.d(TAG, "Convert() invalid priority value: " + values[0]?.ToString());
                    }
                }
            }
            else
            {
                // Other styles need a non-null values[0], because a null makes ToString throw.
                sBinding = values[0].ToString();
            }

            return sBinding;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) // not supported - one way only
        {
            throw new NotImplementedException();
        }
    }
}
