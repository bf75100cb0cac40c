// Example: QuoteWerksHelper's jobs against the stand-in of the quoting program (stubs/QuoteWerks).
using System;
using System.Collections.Generic;

using QuoteWerksHelper;
using QuoteWerksStandIn;

namespace QuoteWerksExample
{
    internal static class Program
    {
        private static int Main()
        {
            Console.WriteLine("installed: " + Helper.IsInstalled + ", running: " + Helper.IsRunning);

            Events events = new Events();
            events.DocumentOpened += (s, e) => Print("DocumentOpened", e);
            events.DocumentSaved += (s, e) => Print("DocumentSaved", e);
            events.RegisterForEvents();

            Console.WriteLine("launch: " + Helper.Launch() + ", running: " + Helper.IsRunning);

            string sDocNo;
            var initial = new Dictionary<string, object>
            {
                { Record.Fields.DocName, "Network upgrade" },
                { Record.Fields.BillToCompany, "Harbor Freight Lines" },
                { Record.Fields.BillToCity, "Portland" },
            };
            if (!Helper.NewDocument(Helper.DocumentType.Quote, out sDocNo, initial))
            {
                Console.WriteLine("new quote failed");
                return 1;
            }
            Console.WriteLine("new quote: " + sDocNo);

            // In the program a user adds the line items and saves.
            QuoteProgram.AddLineItem("Switch 24 port", 2, 350m, 240m, new Dictionary<string, string> { { "CloseProbability", "60" } });
            QuoteProgram.AddLineItem("Installation", 1, 400m, 150m);
            new QuoteWerksStandIn.Application().DoAction("CallMenuFileSave");

            Console.WriteLine("open " + sDocNo + ": " + Helper.OpenDocument(sDocNo));

            Dictionary<string, object> data = Helper.CurrentRecordData;
            Console.WriteLine("current record: " + Helper.CurrentDocNo);
            PrintData(data);

            Console.WriteLine("update: " + Helper.UpdateCurrentRecord(new Dictionary<string, object> { { Record.Fields.DocDueDate, DateTime.Today.AddDays(30).ToShortDateString() } }));
            Console.WriteLine("DocDueDate now: " + Helper.CurrentRecordData[Record.Fields.DocDueDate]);
            Console.WriteLine("focus: " + Helper.Focus());

            events.UnregisterForEvents();
            return 0;
        }

        private static void Print(string sEvent, Events.DocumentSavedArgs e)
        {
            var lines = e.Data == null ? null : e.Data[Record.Fields.LineItems] as List<Dictionary<string, object>>;
            Console.WriteLine(sEvent + ": DocNo " + e.DocNo + (e.Data == null ? "" : ", DocName " + e.Data[Record.Fields.DocName]
                + ", SubTotal " + e.Data[Record.Fields.SubTotal] + ", line items " + lines.Count));
        }

        private static void PrintData(Dictionary<string, object> data)
        {
            if (data == null)
            {
                Console.WriteLine("  (no data)");
                return;
            }
            foreach (var pair in data)
            {
                var lines = pair.Value as List<Dictionary<string, object>>;
                if (lines != null)
                {
                    Console.WriteLine("  " + pair.Key + ": " + lines.Count);
                    foreach (var line in lines)
                        Console.WriteLine("    " + line[LineItem.Fields.ID] + ". " + line[LineItem.Fields.Description] + " x" + line[LineItem.Fields.QtyTotal] + " = " + line[LineItem.Fields.ExtendedPrice] + " (CloseProbability " + line[LineItem.Fields.CloseProbability] + ")");
                }
                else if (!string.IsNullOrEmpty(pair.Value as string))
                {
                    Console.WriteLine("  " + pair.Key + ": " + pair.Value);
                }
            }
        }
    }
}
