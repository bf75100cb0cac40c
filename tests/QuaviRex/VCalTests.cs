using System;
using System.Collections.Generic;
using System.Data;

using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// iCalendar import and export through VCalData, VEntry, VLine, VParam and VCalParser.
	/// VCalParser.Parse and CreateVCal log through Log (which needs the WPF App), so the tests join
	/// the parts the way those two methods do.
	/// </summary>
	public class VCalTests
	{
		private static List<Dictionary<string, object>> Import(string sText)
		{
			VCalData vcal = new VCalData();
			Assert.True(vcal.Parse(sText));
			List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
			foreach (VEntry entry in vcal.Entries)
				Assert.True(VCalParser.ParseVCalEntry(entry, records));
			return records;
		}

		private static long Ms(int iYear, int iMonth, int iDay, int iHour, int iMinute)
		{
			return new DateTimeOffset(iYear, iMonth, iDay, iHour, iMinute, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
		}

		private static string Calendar(params string[] lines)
		{
			return "BEGIN:VCALENDAR\r\nVERSION:2.0\r\n" + string.Join("\r\n", lines) + "\r\nEND:VCALENDAR\r\n";
		}

		[Fact]
		public void ImportGivesAnEventAndATaskRecord()
		{
			var records = Import(Calendar(
				"BEGIN:VEVENT", "DTSTART:20240311T140000Z", "DTEND:20240311T153000Z", "SUMMARY:Budget review",
				"LOCATION:Room 4\\, east wing", "DESCRIPTION:Bring the figures\\nand the plan", "CATEGORIES:Work,Finance", "RRULE:FREQ=WEEKLY;BYDAY=MO", "END:VEVENT",
				"BEGIN:VTODO", "DUE;VALUE=DATE:20240315", "SUMMARY:Send report", "PRIORITY:1", "END:VTODO"));

			Assert.Equal(2, records.Count);
			var ev = records[0];
			Assert.Equal(2L, ev["recordType"]);
			Assert.Equal("Budget review", ev["subject"]);
			Assert.Equal("Room 4, east wing", ev["location"]);
			Assert.Equal("Bring the figures\nand the plan", ev["note"]);
			Assert.Equal(";Work;Finance;", ev["multiCategory"]);
			Assert.Equal("Work", ev["clxcategory"]);
			Assert.Equal(Ms(2024, 3, 11, 14, 0), ev["startTimestampUTC"]);
			Assert.Equal(Ms(2024, 3, 11, 15, 30), ev["endTimestampUTC"]);
			Assert.StartsWith("RRULE:FREQ=WEEKLY", (string)ev["rrule"]);

			var task = records[1];
			Assert.Equal(3L, task["recordType"]);
			Assert.Equal("Send report", task["subject"]);
			Assert.Equal(1L, task["priority"]);
			Assert.Equal(Ms(2024, 3, 15, 12, 0), task["startTimestamp"]);
		}

		// A backslash before any other character stays as written, as in a Windows path.
		[Fact]
		public void OtherBackslashIsKept()
		{
			var ev = Import(Calendar("BEGIN:VEVENT", "DTSTART:20240311T140000Z", "DESCRIPTION:Plans in D:\\Data\\Plans", "END:VEVENT"))[0];

			Assert.Equal("Plans in D:\\Data\\Plans", ev["note"]);
		}

		// Outlook's busy status comes in as busyStatus (out of office is 3).
		[Fact]
		public void BusyStatusIsImported()
		{
			var ev = Import(Calendar("BEGIN:VEVENT", "DTSTART:20240311T140000Z", "X-MICROSOFT-CDO-BUSYSTATUS:OOF", "END:VEVENT"))[0];

			Assert.Equal(3, ev["busyStatus"]);
		}

		// The end comes from DTEND, else from DTSTART plus DURATION, else it is the start.
		[Theory]
		[InlineData("DTEND:20240311T153000Z", 90)]
		[InlineData("DURATION:PT1H30M", 90)]
		[InlineData("DURATION:P1DT2H", 26 * 60)]
		[InlineData("X-NONE:1", 0)]
		public void EventEndFollowsDtEndOrDuration(string sEndLine, int iMinutes)
		{
			var ev = Import(Calendar("BEGIN:VEVENT", "DTSTART:20240311T140000Z", sEndLine, "END:VEVENT"))[0];

			Assert.Equal(iMinutes * 60000L, (long)ev["endTimestampUTC"] - (long)ev["startTimestampUTC"]);
		}

		// A floating time is read in the calendar's VTIMEZONE (New York is on daylight time from 10 March 2024).
		[Fact]
		public void FloatingTimeIsReadInTheCalendarsTimeZone()
		{
			var ev = Import(Calendar("BEGIN:VTIMEZONE", "TZID:America/New_York", "END:VTIMEZONE",
				"BEGIN:VEVENT", "DTSTART:20240311T090000", "DTEND:20240311T100000", "END:VEVENT"))[0];

			Assert.Equal(Ms(2024, 3, 11, 13, 0), ev["startTimestampUTC"]);
			Assert.Equal("America/New_York", ev["eventTZ"]);
		}

		// Export of a stored event (CreateEventVCal inside a VCALENDAR, as CreateVCal builds it) reads back
		// as the same event: UTC times for vCalendar, local times with TZID for iCalendar, and all-day events
		// with the exclusive end date of calendar text.
		[Theory]
		[InlineData(0L, VCalParser.VCalVersion.VCS, "1.0")]
		[InlineData(0L, VCalParser.VCalVersion.ICS, "2.0")]
		[InlineData(1L, VCalParser.VCalVersion.ICS, "2.0")]
		public void ExportedEventImportsUnchanged(long lAllDay, VCalParser.VCalVersion version, string sVersion)
		{
			DataTable table = new DataTable();
			foreach (string sColumn in new[] { "eventTZ", "multiCategory", "note", "subject", "location", "rrule" })
				table.Columns.Add(sColumn, typeof(string));
			foreach (string sColumn in new[] { "allDay", "startTimestampUTC", "endTimestampUTC" })
				table.Columns.Add(sColumn, typeof(long));
			long lStart = lAllDay == 1 ? Ms(2024, 3, 11, 12, 0) : Ms(2024, 3, 11, 14, 0);
			long lEnd = lAllDay == 1 ? Ms(2024, 3, 12, 12, 0) : Ms(2024, 3, 11, 15, 30);
			DataRow row = table.Rows.Add("America/New_York", ";Work;Finance;", "Line one\r\nLine two", "Budget review", "Room 4, east wing",
				null, lAllDay, lStart, lEnd);

			VEntry calendar = new VEntry("VCALENDAR");
			calendar.Add(new VLine("VERSION", sVersion));
			calendar.Add(VCalParser.CreateEventVCal(row, version));
			var ev = Import(calendar.ToVCalString())[0];

			Assert.Equal(lStart, ev["startTimestampUTC"]);
			Assert.Equal(lEnd, ev["endTimestampUTC"]);
			Assert.Equal(lAllDay == 1, ev.ContainsKey("allDay"));
			Assert.Equal("Budget review", ev["subject"]);
			Assert.Equal("Room 4, east wing", ev["location"]);
			Assert.Equal("Line one\nLine two", ev["note"]);
			Assert.Equal(";Work;Finance;", ev["multiCategory"]);
		}

		// Long values are folded at 75 bytes (UTF-8) with CRLF and a tab, never inside an escape,
		// and come back whole with their escapes undone.
		[Fact]
		public void LongValueIsFoldedAndReadBack()
		{
			string sNote = "Café \\ crème, " + new string('x', 60) + "\r\n" + string.Concat(System.Linq.Enumerable.Repeat("é,\\", 40));
			VEntry ev = new VEntry("VEVENT");
			ev.Add(new VLine("DESCRIPTION", sNote));
			VEntry calendar = new VEntry("VCALENDAR");
			calendar.Add(new VLine("VERSION", "2.0"));
			calendar.Add(ev);

			string sText = calendar.ToVCalString();
			foreach (string sLine in sText.Split(new[] { "\r\n" }, StringSplitOptions.None))
				Assert.True(System.Text.Encoding.UTF8.GetByteCount(sLine) <= 75, sLine);

			VCalData vcal = new VCalData();
			Assert.True(vcal.Parse(sText));
			Assert.Equal(sNote.Replace("\r\n", "\n"), vcal.Entries[0].GetEntry("VEVENT").GetLine("DESCRIPTION").Value);
		}

		// Parameters as VLine writes them (comma between, quotes around values with a space or comma)
		// and as other programs write them (semicolon between).
		[Theory]
		[InlineData("ATTENDEE;CN=\"Smith\\, Anne\",ROLE=CHAIR:mailto:anne@example.com", "Smith, Anne")]
		[InlineData("ATTENDEE;CN=Anne,ROLE=CHAIR:mailto:anne@example.com", "Anne")]
		[InlineData("ATTENDEE;CN=Anne;ROLE=CHAIR:mailto:anne@example.com", "Anne")]
		public void ParametersAreSplitFromTheValue(string sLine, string sName)
		{
			VCalData vcal = new VCalData();
			Assert.True(vcal.Parse(Calendar("BEGIN:VEVENT", sLine, "END:VEVENT")));
			VLine line = vcal.Entries[0].GetEntry("VEVENT").GetLine("ATTENDEE");

			Assert.Equal(sName, line.GetParam("CN").Value);
			Assert.Equal("CHAIR", line.GetParam("role").Value);
			Assert.Equal("mailto:anne@example.com", line.Value);
		}

		[Fact]
		public void WrittenParametersAreQuotedAndEscaped()
		{
			VLine line = new VLine("ATTENDEE", "mailto:anne@example.com", new VParam("CN", "Smith, Anne"), new VParam("ROLE", "CHAIR"));

			Assert.Equal("ATTENDEE;CN=\"Smith\\, Anne\",ROLE=CHAIR:mailto:anne@example.com", line.ToVCalString());
		}

		// In a vCalendar 1.0 quoted-printable value each UTF-8 byte sequence gives one character; a
		// byte that is not UTF-8 stays one character.
		[Fact]
		public void QuotedPrintableUtf8IsDecoded()
		{
			Assert.Equal("Café €5", VCalData.TranslateValue("Caf=C3=A9 =E2=82=AC5", "1.0"));
			Assert.Equal("Café", VCalData.TranslateValue("Caf=E9", "1.0"));
		}

		// A value that ends with '=' but is not quoted-printable, such as base64 padding, leaves the
		// next line its own.
		[Fact]
		public void ValueEndingWithEqualsKeepsTheNextLine()
		{
			var ev = Import(Calendar("BEGIN:VEVENT", "DTSTART:20240311T140000Z",
				"ATTACH;ENCODING=BASE64;VALUE=BINARY:QUJDRA==", "SUMMARY:Budget review", "END:VEVENT"))[0];

			Assert.Equal("Budget review", ev["subject"]);
		}

		// Text with only LF line ends, or whose first line ends in LF while others end in CRLF, reads the same.
		[Theory]
		[InlineData("\r\n")]
		[InlineData("\n")]
		[InlineData("mixed")]
		public void LineEndsAreNormalised(string sNewLine)
		{
			string sText = Calendar("BEGIN:VEVENT", "SUMMARY:Budget review", "END:VEVENT");
			if (sNewLine == "mixed")
				sText = sText.Replace("BEGIN:VCALENDAR\r\n", "BEGIN:VCALENDAR\n");
			else
				sText = sText.Replace("\r\n", sNewLine);

			VCalData vcal = new VCalData();
			Assert.True(vcal.Parse(sText));
			Assert.Single(vcal.Entries);
			Assert.Equal("Budget review", vcal.Entries[0].GetEntry("VEVENT").GetLine("SUMMARY").Value);
		}
	}
}
