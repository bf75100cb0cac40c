/*
 * Names the line item fields that Helper.CurrentRecordData reads for every line of the current
 * document. Each name serves as the field argument of LineItemGetValue and as the key in that
 * line's dictionary. Record.CalculateTotal reads only ExtendedPrice.
 */
namespace QuoteWerksHelper
{
    public static class LineItem
    {
        public static class Fields
        {
            public const string ID = "ID";
            public const string Description = "Description";
            public const string ExtendedCost = "ExtendedCost";
            public const string ExtendedPrice = "ExtendedPrice";
            public const string Manufacturer = "Manufacturer";
            public const string Notes = "Notes";
            public const string OrderDate = "OrderDate";
            public const string PONumber = "PONumber";
            public const string PriceModifier = "PriceModifier";
            public const string QtyBase = "QtyBase";
            public const string QtyTotal = "QtyTotal";
            public const string SalesTax = "SalesTax";
            public const string TaxCode = "TaxCode";
            public const string UnitPrice = "UnitPrice";
            public const string Vendor = "Vendor";
            public const string CloseProbability = "CloseProbability";

            /// <summary>
            /// Only names listed here are read; all sixteen constants above appear, in declaration
            /// order.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[]
            {
                ID, Description, ExtendedCost, ExtendedPrice, Manufacturer, Notes, OrderDate, PONumber, PriceModifier,
                QtyBase, QtyTotal, SalesTax, TaxCode, UnitPrice, Vendor, CloseProbability
            };
        }
    }
}
