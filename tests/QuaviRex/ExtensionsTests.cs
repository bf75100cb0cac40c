using System;
using System.Collections.Generic;
using System.Data;

using QuaviRex.Extensions;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// The string, list, data-row and data-table extensions as the pages use them.
	/// </summary>
	public class ExtensionsTests
	{
		// The report dialogs name a report file after its name without extension, words capitalised.
		[Fact]
		public void ReportFileGivesItsFriendlyName()
		{
			Assert.Equal("Month View Report", "month_view_report.Xaml".Replace(".xaml", "", StringComparison.InvariantCultureIgnoreCase).Replace("_", " ").CapitalizeEachWord());
		}

		// Only the first match is replaced, wherever it is; no match leaves the text as it is.
		[Theory]
		[InlineData("<B>bold</b> <b>more</b>", "bold</b> <b>more</b>")]
		[InlineData("a <b>b <b>c", "a b <b>c")]
		[InlineData("plain", "plain")]
		public void ReplaceTakesTheFirstMatchIgnoringCase(string sText, string sExpected)
		{
			Assert.Equal(sExpected, sText.Replace("<b>", "", StringComparison.InvariantCultureIgnoreCase));
		}

		// An event subject's emoji (a surrogate pair, or a symbol with its variation selector) is split off.
		[Theory]
		[InlineData("\U0001F4C5 Team meeting", " Team meeting", "\U0001F4C5")]
		[InlineData("\u2611\uFE0F Done", " Done", "\u2611\uFE0F")]
		[InlineData("Team meeting", "Team meeting", null)]
		public void EmojiIsSplitFromTheSubject(string sSubject, string sText, string sEmoji)
		{
			Assert.Equal(sText, sSubject.RemoveEmojis(out string sGot));
			Assert.Equal(sEmoji, sGot);
			Assert.Equal(sEmoji != null, sSubject.HasEmoji());
		}

		// A subject cut off inside an emoji keeps the lone half as text.
		[Fact]
		public void SubjectCutInsideAnEmojiIsKept()
		{
			string sSubject = "Team meeting \U0001F4C5".Substring(0, 14);

			Assert.Equal(sSubject, sSubject.RemoveEmojis(out string sEmoji));
			Assert.Null(sEmoji);
			Assert.False(sSubject.HasEmoji());
		}

		[Fact]
		public void AllEmojisListsEachOne()
		{
			Assert.Equal(new[] { "\U0001F4C5", "\U0001F4DE", "\U0001F91D", "\u2611" }, "\U0001F4C5\U0001F4DE\U0001F91D\u2611".AllEmojis());
		}

		[Theory]
		[InlineData("https://example.com/a", true)]
		[InlineData("www.example.net", true)]
		[InlineData("example.net", false)]
		[InlineData("Room 4. east wing.com", false)]
		public void LocationIsALinkWhenItLooksLikeOne(string sText, bool bLink)
		{
			Assert.Equal(bLink, sText.IsHTTP());
		}

		// A delimiter such as "." or "|" is split on as it is written.
		[Fact]
		public void SplitTakesTheDelimiterLiterally()
		{
			Assert.Equal(new[] { "192", "168", "0", "1" }, "192.168.0.1".ToArray("."));
			Assert.Equal(new List<string> { "Anne", "Bob" }, "Anne|Bob".ToList("|"));
		}

		[Fact]
		public void EmptyEntriesAreRemovedBeforeJoining()
		{
			Assert.Equal("a;b", new List<string> { "a", "", null, "b" }.RemoveEmpty().ListToString(";"));
		}

		// Values as SQLite hands them: long, string, double, and DBNull (null here); other types give the default.
		[Theory]
		[InlineData(5L, 5L, false, "5", -1.0)]
		[InlineData(1L, 1L, true, "1", -1.0)]
		[InlineData("12", 12L, false, "12", 12.0)]
		[InlineData("x", 0L, false, "x", 0.0)]
		[InlineData(2.5, -1L, true, "2.5", 2.5)]
		[InlineData(2.5f, -1L, true, "2.5", 2.5)]
		[InlineData(3, -1L, true, "3", -1.0)]
		[InlineData(null, -1L, true, "none", -1.0)]
		public void RowValueIsReadAsItsType(object oValue, long lInt64, bool bBool, string sString, double dDouble)
		{
			DataTable table = new DataTable();
			table.Columns.Add("v", typeof(object));
			DataRow row = table.Rows.Add(oValue ?? DBNull.Value);

			Assert.Equal(lInt64, row.GetInt64("v", -1));
			Assert.Equal(bBool, row.GetBool("v", true));
			Assert.Equal(sString, row.GetString("v", "none"));
			Assert.Equal(dDouble, row.GetDouble("v", -1.0));
		}

		[Fact]
		public void ColumnChangeIsSeenAgainstTheSavedValue()
		{
			DataTable table = new DataTable();
			table.Columns.Add("name", typeof(string));
			table.Columns.Add("level", typeof(long));
			DataRow row = table.Rows.Add("Anne", DBNull.Value);
			Assert.True(row.IsColumnChanged("name"));
			table.AcceptChanges();

			row["name"] = "Bob";
			row["level"] = DBNull.Value;
			Assert.True(row.IsColumnChanged("name"));
			Assert.False(row.IsColumnChanged("level"));
			row["name"] = "Anne";
			row["level"] = 2L;
			Assert.False(row.IsColumnChanged("name"));
			Assert.True(row.IsColumnChanged("level"));
		}

		[Fact]
		public void TablePartIsCopiedAndRowFoundByID()
		{
			DataTable table = new DataTable("contacts");
			table.Columns.Add("autoid", typeof(long));
			table.Columns.Add("name", typeof(string));
			for (long l = 1; l <= 4; l++)
				table.Rows.Add(l, "Name " + l);

			DataTable copy = table.CreateCopy(1, 3);
			Assert.Equal(new object[] { 2L, 3L }, new[] { copy.Rows[0]["autoid"], copy.Rows[1]["autoid"] });
			Assert.Equal(1, table.CreateCopy(2, 1).Rows.Count);
			Assert.Equal("Name 3", table.GetRowByID(3, "autoid")["name"]);
			Assert.Null(table.GetRowByID(9, "autoid"));
		}
	}
}
