// Stand-in of the quoting program (not served here, and no COM on this machine): the program's
// state shared by every object that Interaction.GetObject/CreateObject hands out. It keeps saved
// documents (header fields and line items) in memory, numbers them on their first save, and
// raises AfterOpenDocument / AfterSaveDocument to the connected handlers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using QuoteWerks;

namespace QuoteWerksStandIn
{
    public static class QuoteProgram
    {
        private static readonly object Sync = new object();

        private static readonly string[] DocTypes = { "Quote", "Invoice", "Order" };

        /// <summary>Saved documents, by DocNo.</summary>
        private static readonly Dictionary<string, Document> Saved = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);

        private static int LastDocNumber;

        private static Document Current;

        private static __Application_AfterOpenDocumentEventHandler AfterOpen;
        private static __Application_AfterSaveDocumentEventHandler AfterSave;

        public static bool Running { get; private set; }

        /// <summary>The database is open read-only (e.g. locked by another user): new documents
        /// and saves are refused.</summary>
        public static bool ReadOnly { get; set; }

        /// <summary>Set when a client brings the window to the front.</summary>
        public static bool HasFocus { get; private set; }

        public static void Start()
        {
            Running = true;
        }

        /// <summary>Closes the program: the open document and the connected handlers are dropped,
        /// saved documents stay.</summary>
        public static void Exit()
        {
            lock (Sync)
            {
                Running = false;
                HasFocus = false;
                Current = null;
                AfterOpen = null;
                AfterSave = null;
            }
        }

        internal static void Focus()
        {
            HasFocus = true;
        }

        internal static void Connect(__Application_AfterOpenDocumentEventHandler handler, bool add)
        {
            lock (Sync)
                AfterOpen = add ? AfterOpen + handler : AfterOpen - handler;
        }

        internal static void Connect(__Application_AfterSaveDocumentEventHandler handler, bool add)
        {
            lock (Sync)
                AfterSave = add ? AfterSave + handler : AfterSave - handler;
        }

        internal static short NewDocument(string sDocType)
        {
            string type = DocTypes.FirstOrDefault(t => t.Equals(sDocType, StringComparison.OrdinalIgnoreCase));
            lock (Sync)
            {
                if (type == null || ReadOnly)
                    return -1;

                Current = new Document();
                Current.Header[Fields.DocType] = type;
                Current.Header[Fields.DocDate] = DateTime.Today.ToShortDateString();
                return 0;
            }
        }

        internal static short OpenDocument(string sField, string sValue)
        {
            __Application_AfterOpenDocumentEventHandler handler;
            lock (Sync)
            {
                Document found = Saved.Values.FirstOrDefault(d => string.Equals(d.Get(sField), sValue ?? "", StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    return -1;

                Current = found.Copy();
                handler = AfterOpen;
            }
            if (handler != null)
                handler();
            return 0;
        }

        /// <summary>Saves the open document, numbering it on its first save, and raises
        /// AfterSaveDocument with 0, or 1 when the save is refused. Returns "" or the error.</summary>
        internal static string Save()
        {
            string sError = "";
            __Application_AfterSaveDocumentEventHandler handler;
            lock (Sync)
            {
                if (Current == null)
                    return "No document is open";

                if (ReadOnly)
                {
                    sError = "The database is read-only";
                }
                else
                {
                    if (Current.Get(Fields.DocNo) == "")
                        Current.Header[Fields.DocNo] = Current.Get(Fields.DocType).Substring(0, 1) + (++LastDocNumber).ToString("00000");
                    Current.Header[Fields.LastModified] = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                    Recalculate();
                    Saved[Current.Get(Fields.DocNo)] = Current.Copy();
                }
                handler = AfterSave;
            }
            if (handler != null)
                handler((short)(sError == "" ? 0 : 1));
            return sError;
        }

        internal static string GetHeader(string sField)
        {
            lock (Sync)
                return Current == null ? "" : Current.Get(sField);
        }

        internal static short SetHeader(string sField, object value)
        {
            lock (Sync)
            {
                // DocNo is given by the program on the first save.
                if (Current == null || string.IsNullOrEmpty(sField) || sField.Equals(Fields.DocNo, StringComparison.OrdinalIgnoreCase))
                    return -1;
                Current.Header[sField] = Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
                return 0;
            }
        }

        internal static short LineItemCount
        {
            get
            {
                lock (Sync)
                    return (short)(Current == null ? 0 : Current.Lines.Count);
            }
        }

        internal static string GetLineItem(short iIndex, string sField)
        {
            lock (Sync)
            {
                if (Current == null || iIndex < 0 || iIndex >= Current.Lines.Count)
                    throw new ArgumentOutOfRangeException("iIndex", "No line item " + iIndex);
                string sValue;
                return Current.Lines[iIndex].TryGetValue(sField ?? "", out sValue) ? sValue : "";
            }
        }

        /// <summary>
        /// What a user does in the program's window: adds a line item to the open document. The
        /// extended amounts and the document's SubTotal, GrandTotal and ProfitAmount follow from
        /// quantity, unit price and unit cost; other fields (e.g. CloseProbability) are kept as
        /// given. Returns false when no document is open.
        /// </summary>
        public static bool AddLineItem(string sDescription, decimal qty, decimal unitPrice, decimal unitCost, IDictionary<string, string> other = null)
        {
            lock (Sync)
            {
                if (Current == null)
                    return false;

                var line = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (other != null)
                    foreach (var pair in other)
                        line[pair.Key] = pair.Value;
                line["ID"] = (Current.Lines.Count + 1).ToString(CultureInfo.InvariantCulture);
                line["Description"] = sDescription ?? "";
                line["QtyBase"] = Amount(qty);
                line["QtyTotal"] = Amount(qty);
                line["UnitPrice"] = Amount(unitPrice);
                line["ExtendedPrice"] = Amount(qty * unitPrice);
                line["ExtendedCost"] = Amount(qty * unitCost);
                Current.Lines.Add(line);
                Recalculate();
                return true;
            }
        }

        /// <summary>SubTotal, GrandTotal and ProfitAmount of the open document from its line
        /// items and ShippingAmount.</summary>
        private static void Recalculate()
        {
            decimal price = 0, cost = 0, shipping;
            foreach (var line in Current.Lines)
            {
                price += decimal.Parse(line["ExtendedPrice"], CultureInfo.CurrentCulture);
                cost += decimal.Parse(line["ExtendedCost"], CultureInfo.CurrentCulture);
            }
            decimal.TryParse(Current.Get(Fields.ShippingAmount), NumberStyles.Number, CultureInfo.CurrentCulture, out shipping);
            Current.Header[Fields.SubTotal] = Amount(price);
            Current.Header[Fields.GrandTotal] = Amount(price + shipping);
            Current.Header[Fields.ProfitAmount] = Amount(price - cost);
        }

        private static string Amount(decimal value)
        {
            return value.ToString("0.00", CultureInfo.CurrentCulture);
        }

        private static class Fields
        {
            public const string DocNo = "DocNo", DocType = "DocType", DocDate = "DocDate", LastModified = "LastModified";
            public const string SubTotal = "SubTotal", GrandTotal = "GrandTotal", ProfitAmount = "ProfitAmount", ShippingAmount = "ShippingAmount";
        }

        private sealed class Document
        {
            public readonly Dictionary<string, string> Header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly List<Dictionary<string, string>> Lines = new List<Dictionary<string, string>>();

            public string Get(string sField)
            {
                string sValue;
                return Header.TryGetValue(sField ?? "", out sValue) ? sValue : "";
            }

            public Document Copy()
            {
                var copy = new Document();
                foreach (var pair in Header)
                    copy.Header[pair.Key] = pair.Value;
                foreach (var line in Lines)
                    copy.Lines.Add(new Dictionary<string, string>(line, StringComparer.OrdinalIgnoreCase));
                return copy;
            }
        }
    }
}
