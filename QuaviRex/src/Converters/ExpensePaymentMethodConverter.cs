/*
 * Maps expense payment method IDs to names for display and names back to IDs for editing. Two
 * dictionaries are filled together from the payment method records on the first call in either
 * direction. Refresh discards and reloads both so that later conversions see changed records.
 * Convert returns non-long or unknown values unchanged.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class ExpensePaymentMethodConverter : IValueConverter
    {
        private Dictionary<long, string> PaymentMethods;
        private Dictionary<string, long> PaymentMethodsNamesToID;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (PaymentMethods == null)
                LoadPaymentMethods();

            object oReturn = null;

            if (value != null && value is long)
            {
                long lValue = (long)value;
                if (PaymentMethods.ContainsKey(lValue))
                    oReturn = PaymentMethods[lValue];
                else
                    oReturn = value;
            }
            else
                oReturn = value;

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (PaymentMethods == null)
                LoadPaymentMethods();

            object oReturn = null;

            // Names match regardless of case because both the stored keys and the lookup text are
            // upper-cased. A string with no match gives null, while non-string input passes
            // through as is.
            if (value != null && value is string)
            {
                string sValue = value as string;
                if (sValue != null && PaymentMethodsNamesToID.ContainsKey(sValue.ToUpper()))
                    oReturn = PaymentMethodsNamesToID[sValue.ToUpper()];
            }
            else
                oReturn = value;

            return oReturn;
        }

        private void LoadPaymentMethods()
        {
            PaymentMethods = new Dictionary<long, string>();
            PaymentMethodsNamesToID = new Dictionary<string, long>();

            using (DataTable dtPaymentMethods = App.DB.ExpenseMethods.GetRecords())
            {
                if (dtPaymentMethods != null && dtPaymentMethods.Rows.Count > 0)
                {
                    foreach (DataRow drMethods in dtPaymentMethods.Rows)
                    {
                        long lID = (long)drMethods[0];
                        string sName = drMethods[1] as string;
                        PaymentMethods[lID] = sName;
                        // Two names that differ only in case share one upper-case key, so the
                        // later row's ID wins for the reverse lookup while both IDs keep their own
                        // display names.
                        PaymentMethodsNamesToID[sName.ToUpper()] = lID;
                    }
                }
            }
        }

        public void Refresh()
        {
            PaymentMethods = null;
            PaymentMethodsNamesToID = null;
            LoadPaymentMethods();
        }
    }
}
