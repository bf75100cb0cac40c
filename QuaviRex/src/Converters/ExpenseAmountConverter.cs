/*
 * Formats an expense amount with its currency for display and parses typed text back into an
 * amount and a currency. Both directions lazily load two lookups over the same currency records,
 * one keyed by ID and one by symbol, and Refresh rebuilds them after the records change. Amounts
 * are whole numbers in minor units, scaled by each currency's digit count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class ExpenseAmountConverter : IMultiValueConverter
    {
        const string TAG = "ExpenseAmountConverter";

        private Dictionary<long, CurrencyInfo> Currencies;
        private Dictionary<string, CurrencyInfo> CurrenciesSymbol;

        /// <summary>
        /// values[0] is the amount and values[1] the currency ID, each read as zero when it is not
        /// a long. For an unknown currency an optional string in values[2] is shown instead, and
        /// failing that the bare amount number.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Currencies == null)
                LoadCurrencies();

            string sReturn = null;

            try
            {
                long lValueAmount = values[0] is long ? (long)values[0] : 0;
                long lValueCurrency = values[1] is long ? (long)values[1] : 0;
                string sOtherCurrencySymbol = null;

                if (values.Length >= 3 && values[2] is string)
                    sOtherCurrencySymbol = values[2] as string;

                if (Currencies.ContainsKey(lValueCurrency))
                {
                    CurrencyInfo oCurrency = Currencies[lValueCurrency];
                    sReturn = Database.Expenses.GetFormattedCurrency(oCurrency.Symbol, oCurrency.Digits, lValueAmount);
                }
                else if(!string.IsNullOrWhiteSpace(sOtherCurrencySymbol))
                    sReturn = sOtherCurrencySymbol;
                else
                    sReturn = lValueAmount.ToString();


                // A Visibility target depends on the amount alone: zero collapses the element
                // whatever the currency.
                if (targetType == typeof(Visibility))
                    return lValueAmount == 0 ? Visibility.Collapsed : Visibility.Visible;

            }
            catch (Exception e)
            {
                // Any failure is logged and the text built so far is returned, which is null when
                // reading the values fails.
                Log.e(TAG, "Convert()", e);
            }

            return sReturn;
        }

        /// <summary>
        /// Fills three slots: the amount in minor units, the currency in the form targetTypes[1]
        /// asks for (the symbol for string, the ID for long or object), and the text left after
        /// removing the symbol. Without a known symbol the first two slots stay null and the third
        /// holds the whole input; null or empty input leaves all three null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Currencies == null)
                LoadCurrencies();


            object[] oReturn = new object[3];

            string sValue = value as string;


            if (!string.IsNullOrEmpty(sValue))
            {
                CurrencyInfo oInfo = null;
                int iIndexToStartAmount = 0;
                // Skips each leading character that is neither a digit nor a decimal point, so for
                // "$12.50" the index stops at 1 and "$" is the candidate symbol.
                for (; iIndexToStartAmount < sValue.Length && !char.IsNumber(sValue[iIndexToStartAmount]) && sValue[iIndexToStartAmount] != '.'; iIndexToStartAmount++) // Determine where numbers begin in string
                { }


                if (CurrenciesSymbol.ContainsKey(sValue.Substring(0, iIndexToStartAmount))) // Symbol at front?
                {

                    oInfo = CurrenciesSymbol[sValue.Substring(0, iIndexToStartAmount)];
                    sValue = sValue.Substring(iIndexToStartAmount);
                }
                else if (CurrenciesSymbol.ContainsKey(sValue.Substring(sValue.Length - 1))) // Symbol at end?
                {
                    // Only the last character is tested as a symbol, so a trailing symbol must be
                    // one character long.
                    oInfo = CurrenciesSymbol[sValue.Substring(sValue.Length - 1)];
                    sValue = sValue.Substring(0, sValue.Length - 1);
                }

                if (oInfo != null) // Found currency symbol?
                {
                    long lAmount = 0;

                    // With zero digits the text must be a whole number, and text that fails either
                    // parse leaves the amount at zero.
                    if (oInfo.Digits > 0)
                    {
                        double dblAmount = 0;

                        if (double.TryParse(sValue, out dblAmount))
                        {
                            // Scales to minor units: 12.50 with 2 digits gives 1250; any further
                            // fraction is rounded to the nearest minor unit.
                            lAmount = (long)Math.Round(dblAmount * Math.Pow(10, oInfo.Digits));
                        }
                    }
                    else
                        long.TryParse(sValue, out lAmount);

                    oReturn[0] = lAmount;

                    if (targetTypes[1].Equals(typeof(string)))
                        oReturn[1] = oInfo.Symbol;
                    else if (targetTypes[1].Equals(typeof(long)))
                        oReturn[1] = oInfo.ID;
                    else if (targetTypes[1].Equals(typeof(object)))
                        oReturn[1] = oInfo.ID;
                    else
                        Log.e(TAG, "ConvertBack() Unexpected targetType: " + targetTypes[1]?.ToString());
                }
                oReturn[2] = sValue;
            }

            return oReturn;
        }


        /// <summary>
        /// Column 0 is the ID, column 1 the symbol and column 2 the digit count, and a repeated
        /// symbol maps to the last row. Without a database both lookups stay empty and, being
        /// non-null, are not reloaded until Refresh is called.
        /// </summary>
        private void LoadCurrencies()
        {
            try
            {
                Currencies = new Dictionary<long, CurrencyInfo>();
                CurrenciesSymbol = new Dictionary<string, CurrencyInfo>();

                if (App.DB != null)
                {
                    using (DataTable dtCurrencies = App.DB.ExpenseCurrency.GetRecords())
                    {
                        if (dtCurrencies != null && dtCurrencies.Rows.Count > 0)
                        {
                            foreach (DataRow drCurrency in dtCurrencies.Rows)
                            {
                                CurrencyInfo oInfo = new CurrencyInfo(drCurrency[1] as string, (long)drCurrency[2], (long)drCurrency[0]);
                                Currencies[(long)drCurrency[0]] = oInfo;
                                CurrenciesSymbol[drCurrency[1] as string] = oInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "LoadCurrencies()", e);
            }
        }

        public void Refresh()
        {
            Currencies = null;
            CurrenciesSymbol = null;
            LoadCurrencies();
        }


        private class CurrencyInfo
        {
            public string Symbol;
            public long Digits;
            public long ID;

            public CurrencyInfo(string sSymbol, long lDigits, long lID)
            {
                Symbol = sSymbol;
                Digits = lDigits;
                ID = lID;
            }
        }
    }
}
