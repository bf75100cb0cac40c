/*
 * Replaces a record ID with something to show for it, using whichever of three public lookups the
 * caller filled: a name, a key-and-name pair, or a whole DataRow. The ID may arrive as a long, an
 * int or a numeric string. When all three lookups are null or empty the value is returned
 * unchanged, and an ID that is zero, negative or unparseable gives null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class IDToNameConverter : System.Windows.Data.IValueConverter
    {
        private const string TAG = "IDToNameConverter";

        public Dictionary<long, string> DictionaryIDToName;
        public Dictionary<long, KeyValuePair<long, string>> DictionaryIDToValuePair;
        public Dictionary<long, DataRow> DictionaryIDToDataRow;

        private KeyValuePair<long, string> KeyValuePairNone;
        public DataRow DataRowNone;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((DictionaryIDToName == null || DictionaryIDToName.Count == 0) &&
                (DictionaryIDToValuePair == null || DictionaryIDToValuePair.Count == 0) &&
                (DictionaryIDToDataRow == null || DictionaryIDToDataRow.Count == 0))
                return value;

            object oReturn = null;
            string sReturn = null;

            long lValueID = 0;

            if (value is long)
                lValueID = (long)value;
            else if (value is int)
                lValueID = (int)value;
            else if (value is string)
                long.TryParse(value as string, out lValueID);

            if (lValueID > 0)
            {
                // The first non-null lookup, in the order name, pair, row, is used even if it is
                // empty. An ID missing from it gives a fallback: the localized "None" text, a pair
                // of 0 and "None", or DataRowNone.
                if (DictionaryIDToName != null)
                {
                    if (DictionaryIDToName.ContainsKey(lValueID))
                        sReturn = DictionaryIDToName[lValueID];
                    if (sReturn == null)
                        sReturn = App.GetString("None");
                    oReturn = sReturn;
                }
                else if (DictionaryIDToValuePair != null)
                {
                    if (DictionaryIDToValuePair.ContainsKey(lValueID))
                        oReturn = DictionaryIDToValuePair[lValueID];
                    if (oReturn == null)
                    {
                        // A default KeyValuePair has a null Value, so the "None" pair is built on
                        // first need and reused afterwards.
                        if (KeyValuePairNone.Value == null)
                            KeyValuePairNone = new KeyValuePair<long, string>(0, App.GetString("None"));

                        oReturn = KeyValuePairNone;
                    }
                }
                else if (DictionaryIDToDataRow != null)
                {
                    if (DictionaryIDToDataRow.ContainsKey(lValueID))
                        oReturn = DictionaryIDToDataRow[lValueID];
                    // DataRowNone is set by the caller and stays null if it never is.
                    if (oReturn == null)
                        oReturn = DataRowNone;
                }
            }

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
