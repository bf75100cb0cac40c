using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// The vCard line reader VCardParser's import rests on. VCardParser.Parse and CreateVCard log
	/// through Log, which needs the WPF App, so they don't run here.
	/// </summary>
	public class VCardTests
	{
		// Bare 2.1 types, named and repeated 3.0 types, values holding ':', ';' or '=', a quoted type,
		// escapes (an unknown one, as in a Windows path, keeps its backslash) and quoted-printable
		// (UTF-8 bytes make one character).
		[Theory]
		[InlineData("TEL;HOME;VOICE:555-1234", "2.1", "TEL", "HOME,VOICE", "555-1234")]
		[InlineData("TEL;TYPE=home;TYPE=cell:555-1234", "3.0", "TEL", "home,cell", "555-1234")]
		[InlineData("ADR;TYPE=work:;;1 Main St;Springfield;IL;62701;USA", "3.0", "ADR", "work", ";;1 Main St;Springfield;IL;62701;USA")]
		[InlineData("URL:http://example.com/a", "3.0", "URL", null, "http://example.com/a")]
		[InlineData("NOTE:Line one\\nLine two\\, three\\;", "3.0", "NOTE", null, "Line one\nLine two, three;")]
		[InlineData("NOTE;ENCODING=QUOTED-PRINTABLE:A=3DB", "2.1", "NOTE", null, "A=B")]
		[InlineData("URL:http://example.com/?a=b", "3.0", "URL", null, "http://example.com/?a=b")]
		[InlineData("URL;TYPE=work:http://example.com/?a=b", "3.0", "URL", "work", "http://example.com/?a=b")]
		[InlineData("EMAIL;TYPE=\"work\":anne@example.com", "3.0", "EMAIL", "work", "anne@example.com")]
		[InlineData("NOTE;TYPE=work:Total=Sum", "3.0", "NOTE", "work", "Total=Sum")]
		[InlineData("N;CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE:M=C3=BCller;Hans", "2.1", "N", null, "M\u00fcller;Hans")]
		[InlineData("NOTE:C:\\Users\\Anne", "3.0", "NOTE", null, "C:\\Users\\Anne")]
		public void LineIsSplitIntoNameTypeAndValue(string sLine, string sVersion, string sName, string sType, string sValue)
		{
			VCardLine line = new VCardLine();

			Assert.True(line.ParseVCardLine(sLine, sVersion));
			Assert.Equal(sName, line.Name);
			Assert.Equal(sValue, line.Values["VALUE"]);
			Assert.Equal(sType, line.Values.TryGetValue("TYPE", out string sGot) ? sGot : null);
		}

		// The import reads the n-th line of a name, whatever its case, and its TYPE.
		[Fact]
		public void CardGivesTheNthLineOfAName()
		{
			VCardData card = new VCardData();
			card.Lines.Add(new VCardLine("TEL;TYPE=work:111", "3.0"));
			card.Lines.Add(new VCardLine("EMAIL:a@example.com", "3.0"));
			card.Lines.Add(new VCardLine("tel;TYPE=cell:222", "3.0"));

			Assert.Equal("222", card.GetValue("TEL", 1));
			Assert.Equal("cell", card.GetType("TEL", 1));
			Assert.Null(card.GetValue("TEL", 2));
		}
	}
}
