/*
 * Displays currency data. A long is treated as a currency ID and shown as its symbol, while a
 * string is taken as an already formatted amount and passed to Expenses.GetFormattedCurrency,
 * where a parameter of 1, given as a long or an int, asks for the symbol to be included. Anything
 * else, or an ID with no matching record, comes back unchanged. The ID lookup is loaded from the
 * currency records on first use and rebuilt by Refresh, and ConvertBack returns its input
 * untouched.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class ExpenseCurrencyConverter : IValueConverter
    {
        private Dictionary<long, CurrencyInfo> Currencies;
        private const long PARAMETER_INCLUDE_SYMBOL = 1;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Currencies == null)
                LoadCurrencies();

            object oReturn = null;
            long lParameter = 0;

            if (parameter != null)
            {
                if (parameter is long)
                    lParameter = (long)parameter;
                else if (parameter is int)
                    lParameter = (int)parameter;
            }

            if (value != null && value is long)
            {
                long lID = (long)value;

                if (Currencies.ContainsKey(lID))
                    oReturn = Currencies[lID].Symbol;
            }
            else if (value != null && value is string) // Pre-formatted string already
                oReturn = Expenses.GetFormattedCurrency(value as string, lParameter == PARAMETER_INCLUDE_SYMBOL);


            // A null result from GetFormattedCurrency also falls back to the original string.
            if (oReturn == null) // In case not an int or we don't have the ID for the Currency
                oReturn = value;

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        private void LoadCurrencies()
        {
            Currencies = new Dictionary<long, CurrencyInfo>();

            using (DataTable dtCurrencies = App.DB.ExpenseCurrency.GetRecords())
            {
                if (dtCurrencies != null && dtCurrencies.Rows.Count > 0)
                {
                    // Column 0 is the ID, column 1 the symbol and column 2 the digit count, and a
                    // repeated ID keeps the last row.
                    foreach (DataRow drCurrency in dtCurrencies.Rows)
                        Currencies[(long)drCurrency[0]] = new CurrencyInfo( drCurrency[1] as string, (long)drCurrency[2]  );
                }
            }
        }


        public void Refresh()
        {
            Currencies = null;
            LoadCurrencies();
        }

        private class CurrencyInfo
        {
            public string Symbol;
            public long Digits;

            public CurrencyInfo(string sSymbol, long lDigits)
            {
                Symbol = sSymbol;
                Digits = lDigits;
            }
        }
    }
}
