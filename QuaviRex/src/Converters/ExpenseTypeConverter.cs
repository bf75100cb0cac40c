/*
 * Translates expense type IDs into names for display and typed names back into IDs. An ID-to-name
 * dictionary and an upper-cased name-to-ID dictionary are filled together from the expense type
 * records on the first call in either direction. Refresh reloads both after the records change.
 * Convert passes through values that are not longs or are not known.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class ExpenseTypeConverter : IValueConverter
    {
        private Dictionary<long, string> ExpenseTypes;
        private Dictionary<string, long> ExpenseTypesNamesToID;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ExpenseTypes == null)
                LoadExpenseTypes();

            object oReturn = null;

            if (value != null && value is long)
            {
                long lValue = (long)value;
                if (ExpenseTypes.ContainsKey(lValue))
                    oReturn = ExpenseTypes[lValue];
                else
                    oReturn = value;
            }
            else
                oReturn = value;

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ExpenseTypes == null)
                LoadExpenseTypes();

            object oReturn = null;

            // A string matches a stored name whatever its case, such as "travel" for "Travel". An
            // unmatched string gives null, and any non-string value is returned unchanged.
            if (value != null && value is string)
            {
                string sValue = value as string;
                if (sValue != null && ExpenseTypesNamesToID.ContainsKey(sValue.ToUpper()))
                    oReturn = ExpenseTypesNamesToID[sValue.ToUpper()];
            }
            else
                oReturn = value;

            return oReturn;
        }

        private void LoadExpenseTypes()
        {
            ExpenseTypes = new Dictionary<long, string>();
            ExpenseTypesNamesToID = new Dictionary<string, long>();

            using (DataTable dtExpenseTypes = App.DB.ExpenseTypes.GetRecords())
            {
                if (dtExpenseTypes != null && dtExpenseTypes.Rows.Count > 0)
                {
                    foreach (DataRow drMethods in dtExpenseTypes.Rows)
                    {
                        long lID = (long)drMethods[0];
                        string sName = drMethods[1] as string;
                        ExpenseTypes[lID] = sName;
                        // Names that differ only by case collide here, and the later row's ID
                        // replaces the earlier one, though both IDs keep their own names in the
                        // forward dictionary.
                        ExpenseTypesNamesToID[sName.ToUpper()] = lID;
                    }
                }
            }
        }

        public void Refresh()
        {
            ExpenseTypes = null;
            ExpenseTypesNamesToID = null;
            LoadExpenseTypes();
        }
    }
}
