/*
 * Converts a task priority to display text and back according to PriorityStyle. Alpha passes a
 * string through, Basic maps 1, 2 and 3 to localized words or to symbols, and other styles show
 * the value's own text. The multi-value form reads the numeric value from values[0] and the alpha
 * value from values[1], choosing by style.
 */
using QuaviRex.Prefs;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class PriorityConverter : IMultiValueConverter, IValueConverter
    {
        private const string TAG = "PriorityConverter";

        public QuaviRex.Prefs.TasksPrefs.PriorityStyleOption PriorityStyle;
        /// <summary>
        /// Symbols are the default. A boxed int parameter of 1 switches a single call to words.
        /// </summary>
        public bool UseSymbol = true;

        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string sResult = "";

            bool bUseSymbol = UseSymbol; 
            // Only a boxed int of 1 matters here. A long 1 or the string "1" leaves UseSymbol in
            // effect.
            if(parameter != null && parameter is int)
            {
                if((int)parameter == 1)
                {
                    bUseSymbol = false;
                }
            }

       
            // In the Alpha style values[1] must exist, and in other styles values[0] must exist.
            if (PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
            {
                // Only alpha mode use the string value
                sResult = ConvertPriorityToString(values[1], bUseSymbol);
            }
            else
            {
                // All the other modes use the numeric value
                sResult = ConvertPriorityToString(values[0], bUseSymbol);
            }

            return sResult;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object value, Type targetType,
                  object parameter, System.Globalization.CultureInfo culture)
        {
            // The priority value is passed in for conversion to string
            bool bUseSymbol = UseSymbol;
            if (parameter != null && parameter is int)
            {
                if ((int)parameter == 1)
                {
                    bUseSymbol = false;
                }
            }
            return ConvertPriorityToString(value, bUseSymbol);
        }
        

        // Backward conversion.
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is read with "as string", so a non-string value reaches
            // ConvertPriorityString as null.
            return ConvertPriorityString(value as string);
        }

        /// <summary>
        /// In the Basic style a long outside 1 to 3 gives null in both the word and symbol modes,
        /// while a value that is not a long gives a Medium default and is logged.
        /// </summary>
        private string ConvertPriorityToString(object value, bool bUseSymbol)
        {
            string sResult = null;

            if (PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
            {
                // Priority is passed in as an alpha-numeric value. 
                sResult = value as string;

            }
            else if (PriorityStyle == TasksPrefs.PriorityStyleOption.Basic)
            {
                // priority is passed in as a number 1, 2 or 3
                if (bUseSymbol == false)
                {
                    // User wants to use words instead of symbols
                    if (value is long)
                    {
                        switch ((long)value)
                        {
                            case 1:
                                sResult = App.GetString("PriorityHigh"); // "High";
                                break;

                            case 2:
                                sResult = App.GetString("PriorityMedium");  // "Medium";
                                break;

                            case 3:
                                sResult = App.GetString("PriorityLow");  // "Low"
                                break;
                        }
                    }
                    else
                    {
                        sResult = App.GetString("PriorityMedium");  // "Medium";
                        Log.d(TAG, "Convert() invalid priority value: " + value?.ToString());
                    }

                }
                else
                {
                    // User wants to use symbols instead of words
                    if (value is long)
                    {
                        switch ((long)value)
                        {
                            case 1:
                                sResult = "!";
                                break;

                            case 2:
                                // Medium priority shows no symbol, so only high and low stand out.
                                sResult = "";
                                break;

                            case 3:
                                sResult = "↓";
                                break;
                        }
                    }
                    else
                    {
                        // A value that is not a long shows this marker instead of a real priority
                        // symbol and is logged.
                        sResult = "▶";
                        Log.d(TAG, "Convert() invalid priority value: " + value?.ToString());
                    }

                }
            }
            else
            {
                // Styles other than Alpha and Basic, such as Numeric, show the value's own text.
                sResult = value.ToString();
            }
            return sResult;
        }

        /// <summary>
        /// Parses displayed text back into a priority: a string for Alpha, 1L to 3L for Basic, a
        /// parsed long for Numeric, and null for any other style.
        /// </summary>
        private object ConvertPriorityString(string sPriority)
        {
            object obj = null;
            if (PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
            {
                // Priority is passed in as an alpha-numeric value. 
                obj = sPriority;
            }
            else if (PriorityStyle == TasksPrefs.PriorityStyleOption.Basic)
            {
                // Priority is being passed in as a string,
                // we need to convert to a number
               
                if (string.Equals(sPriority, App.GetString("PriorityHigh"), StringComparison.InvariantCultureIgnoreCase) || string.Equals(sPriority, "High", StringComparison.InvariantCultureIgnoreCase))
                {
                    // High is matched against both the localized word and the English word,
                    // ignoring case. This applies to each level below as well.
                    obj = 1L;
                }
                else if (string.Equals(sPriority, App.GetString("PriorityMedium"), StringComparison.InvariantCultureIgnoreCase) || string.Equals(sPriority, "Medium", StringComparison.InvariantCultureIgnoreCase) || string.Equals(sPriority, "Normal", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "Normal" is also accepted as medium.
                    obj = 2L;
                }
                else if (string.Equals(sPriority, App.GetString("PriorityLow"), StringComparison.InvariantCultureIgnoreCase) || string.Equals(sPriority, "Low", StringComparison.InvariantCultureIgnoreCase))
                {
                    obj = 3L;
                }
                else
                {
                    // Unrecognized text becomes medium. The symbols do not round-trip, so "!"
                    // converts back to 2L.
                    obj = 2L;
                }
            }
            else if (PriorityStyle == TasksPrefs.PriorityStyleOption.Numeric)
            {
                // Priority is being passed in as a string,
                // we need to convert to a number
                long lPriority;
                if (!long.TryParse(sPriority, out lPriority))
                {
                    // Text that is not a whole number, including null, becomes 0.
                    lPriority = 0;
                }
                obj = lPriority;
            }

            return obj;
        }
       
    }
}
