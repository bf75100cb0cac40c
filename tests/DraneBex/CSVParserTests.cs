using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using DraneBex;
using Xunit;

using ProgramCSVParser = QuaviRex.Helpers.CSVParser;

namespace Tests.DraneBexTests
{
	/// <summary>
	/// A mail dragged onto the add-in's pane: its tab-separated text gets the sender's columns
	/// (ContactInfoControl.ToDPCData) and goes to the program, which reads it with its own parser
	/// (OutlookMessageHelper).
	/// </summary>
	public class CSVParserTests
	{
		[Fact]
		public void DroppedMailGetsColumnsAndReachesTheProgram()
		{
			CSVParser csv = new CSVParser();
			Assert.True(csv.ParseData("From\tSubject\r\nAnne Smith\t\"Budget\tQ1\"\r\n", null, '\t'));
			csv.MakeFirstRowHeaders();
			Assert.Equal(1, csv.IndexOfHeader("subject"));
			int iFromEmail = csv.AddHeader("FromEmail", "");
			int iBody = csv.AddHeader("Body", "");
			csv.GetRow(0)[iFromEmail] = "anne@example.com";
			csv.GetRow(0)[iBody] = "Hello\r\nAnne";

			string sText = csv.ToTableString('\t', "\r\n");
			Assert.Equal("From\tSubject\tFromEmail\tBody\r\nAnne Smith\tBudget\\tQ1\tanne@example.com\tHello\\nAnne", sText);

			ProgramCSVParser program = new ProgramCSVParser();
			Assert.True(program.ParseData(sText, null, '\t'));
			program.MakeFirstRowHeaders();
			Assert.Equal("Anne Smith", program.GetRow(0)[program.IndexOfHeader("From")]);
			Assert.Equal("anne@example.com", program.GetRow(0)[program.IndexOfHeader("FromEmail")]);
		}

		// A mail from Sent Items (IsSentItemFolder 1, as ThisAddIn.ToDPCData writes it) is about its
		// first recipient, not the user who sent it.
		[Fact]
		public void SentMailIsAboutItsFirstRecipient()
		{
			CSVParser csv = new CSVParser();
			Assert.True(csv.ParseData("Subject\r\nBudget\r\n", null, '\t'));
			csv.MakeFirstRowHeaders();
			List<string> values = csv.GetRow(0);
			values[csv.AddHeader("From", "")] = "Me";
			values[csv.AddHeader("FromEmail", "")] = "me@example.com";
			values[csv.AddHeader("To", "")] = Utility.ListToString(new List<string> { "Anne Smith", "Bob" });
			values[csv.AddHeader("ToEmail", "")] = Utility.ListToString(new List<string> { "anne@example.com", "bob@example.com" });
			values[csv.AddHeader("IsSentItemFolder", "")] = "1";

			Type helper = typeof(ProgramCSVParser).Assembly.GetType("QuaviRex.Helpers.OutlookMessageHelper");
			object mail = ((IList)helper.GetMethod("ParseMails", BindingFlags.Static | BindingFlags.NonPublic)
				.Invoke(null, new object[] { csv.ToTableString('\t', "\r\n") }))[0];
			Assert.Equal("Anne Smith", mail.GetType().GetField("ContactName").GetValue(mail));
			Assert.Equal("anne@example.com", mail.GetType().GetField("ContactEmail").GetValue(mail));
		}

		// The default comma output quotes a value that starts with a quote, so it reads back whole
		// and the row keeps its width.
		[Fact]
		public void DefaultTableKeepsAValueStartingWithAQuote()
		{
			CSVParser csv = new CSVParser();
			Assert.True(csv.ParseData("Subject,From\r\nHi,Anne\r\n", null, ','));
			csv.MakeFirstRowHeaders();
			csv.GetRow(0)[0] = "\"Budget\" Q1";

			CSVParser read = new CSVParser();
			Assert.True(read.ParseData(csv.ToTableString(), null, ','));
			Assert.Equal(new List<string> { "\"Budget\" Q1", "Anne" }, read.GetRow(1));
		}

		// Rows of another width than the first fail the parse; the rows read stay.
		[Fact]
		public void RowOfAnotherWidthFails()
		{
			CSVParser csv = new CSVParser();

			Assert.False(csv.ParseData("From\tSubject\r\nAnne\tHi\tthere\r\n", null, '\t'));
			Assert.Equal(2, csv.Count);
		}

		// A row whose last column is empty keeps that empty cell, so the rows stay as wide as the
		// first one.
		[Fact]
		public void RowWithEmptyLastColumnKeepsItsWidth()
		{
			CSVParser csv = new CSVParser();

			Assert.True(csv.ParseData("From\tSubject\r\nAnne\t\r\n", null, '\t'));
			Assert.Equal(new List<string> { "Anne", "" }, csv.GetRow(1));
		}

		// A quote left open ends with its line; the next line is split into its columns again.
		[Fact]
		public void OpenQuoteEndsWithItsLine()
		{
			CSVParser csv = new CSVParser();

			csv.ParseData("From,Subject\r\nAnne,\"Budget\r\nBob,Hi\r\n", null, ',');
			Assert.Equal(new List<string> { "Bob", "Hi" }, csv.GetRow(2));
		}

		// Adding a column that is already there gives that column's position.
		[Fact]
		public void AddingAnExistingHeaderGivesItsColumn()
		{
			CSVParser csv = new CSVParser();
			Assert.True(csv.ParseData("From\tSubject\r\nAnne\tHi\r\n", null, '\t'));
			csv.MakeFirstRowHeaders();

			Assert.Equal(0, csv.AddHeader("From", ""));
		}
	}
}
