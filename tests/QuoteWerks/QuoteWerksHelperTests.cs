using System;
using System.Collections.Generic;
using System.IO;

using QuoteWerksHelper;
using QuoteWerksStandIn;
using Xunit;

using Record = QuoteWerksHelper.Record;

namespace Tests.QuoteWerks
{
    /// <summary>
    /// QuoteWerksHelper's jobs against the stand-in of the quoting program (stubs/QuoteWerks).
    /// The program's state is static, so these tests run one after another in one class, each
    /// starting with the program closed.
    /// </summary>
    public class QuoteWerksHelperTests : IDisposable
    {
        private readonly Events events = new Events();
        private readonly List<Events.DocumentSavedArgs> opened = new List<Events.DocumentSavedArgs>();
        private readonly List<Events.DocumentSavedArgs> saved = new List<Events.DocumentSavedArgs>();

        public QuoteWerksHelperTests()
        {
            QuoteProgram.Exit();
            QuoteProgram.ReadOnly = false;
            events.DocumentOpened += (s, e) => opened.Add(e);
            events.DocumentSaved += (s, e) => saved.Add(e);
        }

        public void Dispose()
        {
            events.UnregisterForEvents();
            QuoteProgram.Exit();
            QuoteProgram.ReadOnly = false;
        }

        private static string NewQuote(string sName)
        {
            string sDocNo;
            Assert.True(Helper.NewDocument(Helper.DocumentType.Quote, out sDocNo, new Dictionary<string, object> { { Record.Fields.DocName, sName } }));
            return sDocNo;
        }

        private static string UserSaves()
        {
            return new QuoteWerksStandIn.Application().DoAction("CallMenuFileSave");
        }

        [Fact]
        public void Launch_StartsTheProgramAndAttachesToIt()
        {
            Assert.True(Helper.IsInstalled);
            Assert.False(Helper.IsRunning);
            Assert.Null(Helper.App);

            Assert.True(Helper.Launch());

            Assert.True(Helper.IsRunning);
            Assert.NotNull(Helper.App);
            Assert.True(Helper.Launch());
        }

        [Fact]
        public void NewDocument_LaunchesAndSavesAQuoteWithItsInitialData()
        {
            string sDocNo;
            var initial = new Dictionary<string, object> { { Record.Fields.DocName, "Fleet radios" }, { Record.Fields.BillToCompany, "Dockside Ltd" } };

            Assert.True(Helper.NewDocument(Helper.DocumentType.Quote, out sDocNo, initial));

            Assert.False(string.IsNullOrWhiteSpace(sDocNo));
            Assert.Equal(sDocNo, Helper.CurrentDocNo);
            Dictionary<string, object> data = Helper.CurrentRecordData;
            Assert.Equal("Quote", data[Record.Fields.DocType]);
            Assert.Equal("Fleet radios", data[Record.Fields.DocName]);
            Assert.Equal("Dockside Ltd", data[Record.Fields.BillToCompany]);
            Assert.NotEqual(sDocNo, NewQuote("Second"));
        }

        [Fact]
        public void NewDocument_ReturnsFalseWhenTheProgramCreatesNoDocument()
        {
            Assert.True(Helper.Launch());
            QuoteProgram.ReadOnly = true;
            events.RegisterForEvents();

            string sDocNo;
            Assert.False(Helper.NewDocument(Helper.DocumentType.Quote, out sDocNo, new Dictionary<string, object> { { Record.Fields.DocName, "Refused" } }));

            Assert.Equal("", sDocNo);
            Assert.Null(Helper.CurrentRecordData);
            Assert.Empty(saved);
        }

        [Fact]
        public void OpenDocument_MakesTheDocumentCurrentAndRaisesDocumentOpened()
        {
            string sFirst = NewQuote("First");
            NewQuote("Second");
            events.RegisterForEvents();

            Assert.True(Helper.OpenDocument(sFirst));

            Assert.Equal(sFirst, Helper.CurrentDocNo);
            Events.DocumentSavedArgs e = Assert.Single(opened);
            Assert.Equal(sFirst, e.DocNo);
            Assert.Equal("First", e.Data[Record.Fields.DocName]);
        }

        [Fact]
        public void OpenDocument_UnknownDocNo_ReturnsFalseAndKeepsTheCurrentDocument()
        {
            string sDocNo = NewQuote("Kept");
            events.RegisterForEvents();

            Assert.False(Helper.OpenDocument("Q99999"));

            Assert.Equal(sDocNo, Helper.CurrentDocNo);
            Assert.Empty(opened);
        }

        [Fact]
        public void CurrentRecordData_ReadsHeaderFieldsAndLineItems()
        {
            string sDocNo = NewQuote("Lines");
            QuoteProgram.AddLineItem("Radio", 3, 100m, 60m, new Dictionary<string, string> { { LineItem.Fields.CloseProbability, "75" } });
            QuoteProgram.AddLineItem("Antenna", 1, 50m, 20m);

            Dictionary<string, object> data = Helper.CurrentRecordData;

            Assert.Equal(Record.Fields.ALL_FIELDS.Length + 1, data.Count);
            Assert.Equal(sDocNo, data[Record.Fields.DocNo]);
            Assert.Equal(350m, Record.CurrencyToDecimal(data[Record.Fields.SubTotal] as string));
            var lines = Assert.IsType<List<Dictionary<string, object>>>(data[Record.Fields.LineItems]);
            Assert.Equal(2, lines.Count);
            Assert.Equal("Radio", lines[0][LineItem.Fields.Description]);
            Assert.Equal("75", lines[0][LineItem.Fields.CloseProbability]);
            Assert.Equal(50m, Record.CurrencyToDecimal(lines[1][LineItem.Fields.ExtendedPrice] as string));
        }

        [Fact]
        public void UpdateCurrentRecord_WritesFieldsOnlyToADocumentWithADocNo()
        {
            Assert.True(Helper.Launch());
            var values = new Dictionary<string, object> { { Record.Fields.ShipToCity, "Hull" }, { Record.Fields.DocDueDate, "2027-01-31" } };
            Assert.False(Helper.UpdateCurrentRecord(values));

            NewQuote("Update");
            Assert.True(Helper.UpdateCurrentRecord(values));

            Dictionary<string, object> data = Helper.CurrentRecordData;
            Assert.Equal("Hull", data[Record.Fields.ShipToCity]);
            Assert.Equal(new DateTime(2027, 1, 31), Record.ToDateTime(data[Record.Fields.DocDueDate] as string));
        }

        [Fact]
        public void Focus_BringsTheRunningProgramToTheFront()
        {
            Assert.False(Helper.Focus());

            Assert.True(Helper.Launch());
            Assert.True(Helper.Focus());
            Assert.True(QuoteProgram.HasFocus);
        }

        [Fact]
        public void LogCurrentRecord_WritesTheFieldNamesAndValues()
        {
            string sLog = Path.GetTempFileName();
            try
            {
                string sDocNo = NewQuote("Logged\tname");
                Helper.LogPath = sLog;
                Helper.LogEnabled = true;

                Assert.True(Helper.LogCurrentRecord());

                string sText = File.ReadAllText(sLog);
                Assert.Contains(string.Join("\t", Record.Fields.ALL_FIELDS), sText);
                Assert.Contains(sDocNo + "\t", sText);
                Assert.Contains("Logged<tab>name", sText);
            }
            finally
            {
                Helper.LogEnabled = false;
                File.Delete(sLog);
            }
        }

        [Fact]
        public void DocumentSaved_RaisedWithTheSavedRecord_WhenRegisteredBeforeTheLaunch()
        {
            // As QuaviRex does: register, then create the quote, which starts the program.
            events.RegisterForEvents();
            string sDocNo = NewQuote("Saved");
            Assert.Equal(sDocNo, Assert.Single(saved).DocNo);

            QuoteProgram.AddLineItem("Radio", 2, 100m, 60m);
            Assert.Equal("", UserSaves());

            Assert.Equal(2, saved.Count);
            Assert.Equal(sDocNo, saved[1].DocNo);
            Assert.Equal(200m, Record.CurrencyToDecimal(saved[1].Data[Record.Fields.SubTotal] as string));
            Assert.Single((List<Dictionary<string, object>>)saved[1].Data[Record.Fields.LineItems]);

            // the program is closed and launched again: the registration still holds
            QuoteProgram.Exit();
            Assert.True(Helper.Launch());
            Assert.True(Helper.OpenDocument(sDocNo));
            Assert.Equal("", UserSaves());
            Assert.Equal(3, saved.Count);

            events.UnregisterForEvents();
            UserSaves();
            Assert.Equal(3, saved.Count);
        }

        [Fact]
        public void FailedSave_RaisesNoDocumentSaved()
        {
            NewQuote("Locked");
            events.RegisterForEvents();
            QuoteProgram.ReadOnly = true;

            Assert.NotEqual("", UserSaves());

            Assert.Empty(saved);
        }
    }
}
