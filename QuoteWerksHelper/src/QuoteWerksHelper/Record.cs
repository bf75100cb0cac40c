/*
 * Supplies the header field names used by Helper and Events, plus conversions on record values:
 * date strings to DateTime and back, and currency strings to decimal for summing line item prices.
 * CalculateTotal works on the dictionary built by Helper.CurrentRecordData, reading the list under
 * LineItems and each line's ExtendedPrice string. Date and amount parsing both use the current
 * culture and fall back to a default value instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace QuoteWerksHelper
{
    public static class Record
    {
        private const string TAG = "Record";

        /// <summary>
        /// Returns DateTime.MinValue for a blank string or one the current culture cannot parse,
        /// logging only the parse failure. MinValue thus stands for no date and pairs with the
        /// formatter below.
        /// </summary>
        public static DateTime ToDateTime(string sDate)
        {
            DateTime dtValue = DateTime.MinValue;

            if (string.IsNullOrWhiteSpace(sDate))
                return dtValue;

            if (DateTime.TryParse(sDate, out dtValue))
            {
                /* OK */
            }
            else
            {
                Log.Debug(TAG, "ToDateTime(" + sDate + ") failed to parse");
            }

            return dtValue;
        }

        /// <summary>
        /// Treats DateTime.MinValue as no date and returns an empty string, so
        /// ToDateTime(ToDateTime("")) gives "" back. Any other value becomes the current culture's
        /// short date, with the time dropped.
        /// </summary>
        public static string ToDateTime(DateTime dtValue)
        {
            if (dtValue == DateTime.MinValue)
                return "";
            return dtValue.ToShortDateString();
        }

        /// <summary>
        /// Sums the ExtendedPrice strings of every line item and returns the total as text. Null
        /// comes back when values is null, when there is no usable LineItems list, or when the
        /// total is zero, including amounts that cancel such as 5 and -5.
        /// </summary>
        public static string CalculateTotal(Dictionary<string, object> values)
        {
            if (values == null)
                return null;

            string sTotal = null;
            decimal dTotal = 0;

            string sCurrency = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol;
            bool bUseCurrency = false;

            if (values.ContainsKey(QuoteWerksHelper.Record.Fields.LineItems))
            {
                // A LineItems value of any type other than this list casts to null and counts as
                // no lines.
                List<Dictionary<string, object>> lines = values[QuoteWerksHelper.Record.Fields.LineItems] as List<Dictionary<string, object>>;
                if (lines != null)
                {
                    foreach (Dictionary<string, object> line in lines)
                    {
                        // A line that lacks ExtendedPrice is skipped; such a line can come
                        // from a failed field read in CurrentRecordData.
                        object oAmount;
                        line.TryGetValue(QuoteWerksHelper.LineItem.Fields.ExtendedPrice, out oAmount);
                        string sAmount = oAmount as string;
                        if (!string.IsNullOrWhiteSpace(sAmount))
                        {
                            // An amount that does not parse counts as zero but can still switch on
                            // currency formatting below.
                            decimal dAmount = CurrencyToDecimal(sAmount);

                            dTotal += dAmount;

                            // Only the current culture's symbol is matched. Under a $ culture,
                            // lines "$10.00" and "5.50" total 15.50 and give "$15.50", while "10"
                            // and "5.5" give "15.5".
                            if (sAmount.Contains(sCurrency))
                                bUseCurrency = true;
                        }
                    }
                }
            }

            if (dTotal != 0)
            {
                // Decide if we want to display as currency
                // .ToString("C") doesn't work because we also have foreign currencies.
                // Couldn't find a better way to do this, so if we find the same
                // currency symbol in any of the ExtendedPrice strings, we will assume
                // this should also be displayed with a currency symbol

                if (bUseCurrency)
                {
                    sTotal = dTotal.ToString("C");
                }
                else
                {
                    sTotal = dTotal.ToString();
                }
            }

            return sTotal;
        }

        /// <summary>
        /// Parses with the current culture and the currency number style, so symbols, group
        /// separators, signs and parentheses are accepted: under a $ culture "$1,234.50" gives
        /// 1234.50 and "($5.00)" gives -5.00. A null or unparseable value gives 0.
        /// </summary>
        public static decimal CurrencyToDecimal(string sValue)
        {
            decimal value = 0;
            decimal.TryParse(sValue, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture, out value);
            return value;
        }

        /// <summary>
        /// Header field names as passed to the document header functions; Helper opens documents by
        /// DocNo.
        /// </summary>
        public static class Fields
        {
            public const string DocNo = "DocNo";
            public const string DocDate = "DocDate";
            public const string DocDueDate = "DocDueDate";
            public const string DocStatus = "DocStatus";
            public const string DocType = "DocType";
            /// <summary>
            /// The only field NewDocument sets before a new document's first save.
            /// </summary>
            public const string DocName = "DocName";

            public const string BillToAddress1 = "BillToAddress1";
            public const string BillToAddress2 = "BillToAddress2";
            public const string BillToAddress3 = "BillToAddress3";
            public const string BillToCity = "BillToCity";
            public const string BillToCMAccountNo = "BillToCMAccountNo";
            public const string BillToCompany = "BillToCompany";
            public const string BillToContact = "BillToContact";
            public const string BillToCountry = "BillToCountry";
            public const string BillToEmail = "BillToEmail";
            public const string BillToFax = "BillToFax";
            public const string BillToFaxExt = "BillToFaxExt";
            public const string BillToMobile = "BillToMobile";
            public const string BillToPhone = "BillToPhone";
            public const string BillToPhoneExt = "BillToPhoneExt";
            public const string BillToPostalCode = "BillToPostalCode";
            public const string BillToState = "BillToState";
            public const string BillToTitle = "BillToTitle";

            public const string ShipToAddress1 = "ShipToAddress1";
            public const string ShipToAddress2 = "ShipToAddress2";
            public const string ShipToAddress3 = "ShipToAddress3";
            public const string ShipToCity = "ShipToCity";
            public const string ShipToCMAccountNo = "ShipToCMAccountNo";
            public const string ShipToCompany = "ShipToCompany";
            public const string ShipToContact = "ShipToContact";
            public const string ShipToCountry = "ShipToCountry";
            public const string ShipToEmail = "ShipToEmail";
            public const string ShipToFax = "ShipToFax";
            public const string ShipToFaxExt = "ShipToFaxExt";
            public const string ShipToMobile = "ShipToMobile";
            public const string ShipToPhone = "ShipToPhone";
            public const string ShipToPhoneExt = "ShipToPhoneExt";
            public const string ShipToPostalCode = "ShipToPostalCode";
            public const string ShipToState = "ShipToState";
            public const string ShipToTitle = "ShipToTitle";

            public const string ShipVia = "ShipVia";

            public const string SubTotal = "SubTotal";
            public const string GrandTotal = "GrandTotal";
            public const string AlternateSubTotal = "AlternateSubTotal";
            public const string AlternateGrandTotal = "AlternateGrandTotal";
            public const string LastModified = "LastModified";
            public const string ShippingAmount = "ShippingAmount";
            public const string ProfitAmount = "ProfitAmount";
            public const string Superceeded = "Superceeded";
            public const string CommissionAmount = "CommissionAmount";

            /// <summary>
            /// Not a header field: the key under which CurrentRecordData stores its list of line
            /// item dictionaries and from which CalculateTotal reads. It is absent from ALL_FIELDS,
            /// so it is never read as a header value.
            /// </summary>
            public const string LineItems = "LineItems";

            /// <summary>
            /// Sets which header fields CurrentRecordData fetches and the column order
            /// LogCurrentRecord writes; LastModified comes before GrandTotal here, unlike the
            /// declaration order.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[]
            {
                DocNo, DocDate, DocDueDate, DocStatus, DocType, DocName,
                BillToAddress1, BillToAddress2, BillToAddress3, BillToCity, BillToCMAccountNo, BillToCompany, BillToContact, BillToCountry, BillToEmail, BillToFax, BillToFaxExt, BillToMobile, BillToPhone, BillToPhoneExt, BillToPostalCode, BillToState, BillToTitle,
                ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToCity, ShipToCMAccountNo, ShipToCompany, ShipToContact, ShipToCountry, ShipToEmail, ShipToFax, ShipToFaxExt, ShipToMobile, ShipToPhone, ShipToPhoneExt, ShipToPostalCode, ShipToState, ShipToTitle,
                ShipVia,
                SubTotal, LastModified, GrandTotal, AlternateSubTotal, AlternateGrandTotal, ShippingAmount, ProfitAmount, Superceeded, CommissionAmount,
            };
        }
    }
}
