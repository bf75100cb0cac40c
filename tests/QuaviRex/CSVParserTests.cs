using System.Collections.Generic;

using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// CSV export and import the way ImportExportHelper and OutlookMessageHelper use CSVParser.
	/// </summary>
	public class CSVParserTests
	{
		// Export writes quoted values (ToTableString(",", "\r\n", true)); import reads them back with
		// the first row as headers. Commas, quotes and line breaks survive; blank values stay blank.
		[Fact]
		public void ExportedTableImportsUnchanged()
		{
			CSVParser export = new CSVParser();
			Assert.Equal(0, export.AddHeader("Name"));
			Assert.Equal(1, export.AddHeader("Note"));
			Assert.Equal(-1, export.AddHeader("Name"));  // Export renames a duplicate column
			export.AddHeader("Phone");
			export.AddRow(new List<string> { "Smith, Anne", "She said \"hi\"\r\nthen left", "" });
			export.AddRow(new List<string> { "Bob", "", "555-1234" });

			CSVParser import = new CSVParser();
			Assert.True(import.ParseData(export.ToTableString(",", "\r\n", true)));
			import.MakeFirstRowHeaders();

			Assert.Equal(new[] { "Name", "Note", "Phone" }, import.Headers);
			Assert.Equal(2, import.Count);
			Assert.Equal(new[] { "Smith, Anne", "She said \"hi\"\nthen left", "" }, import.GetRow(0));
			Assert.Equal(new[] { "Bob", "", "555-1234" }, import.GetRow(1));
			Assert.Equal(1, import.IndexOfHeader("note"));
		}

		// A column name with quotes in it is exported escaped like the values, so the import reads the
		// same names and every row keeps its width.
		[Fact]
		public void HeaderWithQuotesImportsUnchanged()
		{
			CSVParser export = new CSVParser();
			export.AddHeader("Size \"XL\"");
			export.AddHeader("Name");
			export.AddRow(new List<string> { "2", "Anne" });

			CSVParser import = new CSVParser();
			Assert.True(import.ParseData(export.ToTableString(",", "\r\n", true)));
			import.MakeFirstRowHeaders();

			Assert.Equal(new[] { "Size \"XL\"", "Name" }, import.Headers);
			Assert.Equal(new[] { "2", "Anne" }, import.GetRow(0));
		}

		// A value with a quote, at its start or inside, is exported with "" inside quotes and imports unchanged.
		[Fact]
		public void ValueWithQuotesImportsUnchanged()
		{
			CSVParser export = new CSVParser();
			export.AddHeader("Note");
			export.AddHeader("Size");
			export.AddRow(new List<string> { "\"VIP\" client", "5\" screen" });

			CSVParser import = new CSVParser();
			Assert.True(import.ParseData(export.ToTableString()));
			Assert.Equal(new[] { "\"VIP\" client", "5\" screen" }, import.GetRow(1));
		}

		// An empty quoted field at the end of a row is still a field, so the row keeps its width.
		[Fact]
		public void EmptyQuotedLastFieldIsKept()
		{
			CSVParser import = new CSVParser();
			Assert.True(import.ParseData("\"Name\",\"Phone\"\r\n\"Anne\",\"\"\r\n"));
			Assert.Equal(new[] { "Anne", "" }, import.GetRow(1));
		}

		// The default output quotes a value that holds a comma, so the row keeps its width.
		[Fact]
		public void DefaultTableKeepsACommaInAValue()
		{
			CSVParser export = new CSVParser();
			export.AddHeader("Name");
			export.AddHeader("Phone");
			export.AddRow(new List<string> { "Smith, Anne", "555-1234" });

			CSVParser import = new CSVParser();
			Assert.True(import.ParseData(export.ToTableString()));
			Assert.Equal(new[] { "Smith, Anne", "555-1234" }, import.GetRow(1));
		}

		// Tabs are taken when the first line has no comma; one blank field past the first row's width is
		// dropped; blank lines give no row.
		[Theory]
		[InlineData("From\tSubject\nAnne\tHello, there\n", ',')]
		[InlineData("From,Subject\nAnne,\"Hello, there\",\n", ',')]
		[InlineData("From|Subject\r\n\r\nAnne|Hello, there\r\n", '|')]
		public void RowsKeepTheirWidth(string sData, char cDelimiter)
		{
			CSVParser csv = new CSVParser();

			Assert.True(csv.ParseData(sData, null, cDelimiter));
			csv.MakeFirstRowHeaders();
			Assert.Equal(new[] { "From", "Subject" }, csv.Headers);
			Assert.Equal(new[] { "Anne", "Hello, there" }, csv.GetRow(0));
			Assert.Equal(1, csv.Count);
		}
	}
}
