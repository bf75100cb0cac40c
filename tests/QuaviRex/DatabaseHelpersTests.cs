using System;
using System.Collections.Generic;
using System.Globalization;
using QuaviRex.Database;
using QuaviRex.Prefs;
using Xunit;
using Record = QuaviRex.Database.Record;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Table helpers that run without a database: the user filter and Record.
	/// </summary>
	public class DatabaseHelpersTests
	{
		[Fact]
		public void UserFilter_PrivateRecordsOnlyForSelectedUser()
		{
			// current user 1; the filter chooses users 12 and 3, so user 1 is not selected
			string sSelection = null;
			List<string> listArgs = null;
			Users.AddUserFilterToQuery("12;3", "userID", null, "private", 1, false, ref sSelection, ref listArgs);
			Assert.DoesNotContain("private=? AND", sSelection);

			sSelection = null;
			listArgs = null;
			Users.AddUserFilterToQuery("12;1", "userID", null, "private", 1, false, ref sSelection, ref listArgs);
			Assert.Contains("private=? AND", sSelection);
		}

		[Fact]
		public void Record_NewColumnJoinsColumnList()
		{
			Record record = new Record(new Dictionary<string, object> { { "subject", "Call" } });
			record["note"] = "Ask about the quote";
			Assert.Equal(new List<string> { "subject", "note" }, record.ColumnList);
		}

		[Fact]
		public void Record_GetLongByIndex_NullAndInt32()
		{
			Record record = new Record(new Dictionary<string, object> { { "completed", DBNull.Value }, { "priority", 2 } });
			Assert.Equal(0L, record.GetLong(0));
			Assert.Equal(2L, record.GetLong(1));
		}

		// The category filter holds for the terms added after the name fields too, such as notes.
		[Fact]
		public void ContactSearch_CategoryFilterCoversEveryTerm()
		{
			string sSelection = Contacts.BuildSearchSelection(ContactsPrefs.SearchFieldOption.NameCompanyNotes, "smith", out List<string> listArgs, true, new[] { "work" }, false, false, false);
			Assert.EndsWith(") AND (multiCategory LIKE ?)", sSelection);
			Assert.Equal("%;work;%", listArgs[listArgs.Count - 1]);
		}

		// A language written without word spaces, on a large table, still gives a whole clause.
		[Fact]
		public void ContactSearch_NoWordSpacesLargeTableHasNoDanglingOr()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
			try
			{
				string sSelection = Contacts.BuildSearchSelection(ContactsPrefs.SearchFieldOption.NameCompany, "smith", out List<string> listArgs, true, null, false, false, false);
				Assert.DoesNotContain("OR  OR", sSelection);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
