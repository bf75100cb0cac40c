using QuaviRex.Helpers;
using Xunit;

using Format = QuaviRex.Helpers.PhoneFormat.PhoneFormatType;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Phone numbers as the lists show them (PhoneToFormatConverter calls FormatPhone with no home
	/// country) and with a home country code.
	/// </summary>
	public class PhoneFormatTests
	{
		[Theory]
		[InlineData("2125551234", Format.Parenthesis, null, "(212)555-1234")]
		[InlineData("212.555.1234", Format.Dots, null, "212.555.1234")]
		[InlineData("1 212 555 1234", Format.Dashes, null, "+1 212-555-1234")]
		[InlineData("(212) 555-1234 x22", Format.Standard, null, "(212) 555-1234 x22")]
		[InlineData("+1 212-555-1234", Format.Parenthesis, "1", "(212)555-1234")]
		[InlineData("555 1234", Format.Dashes, "1", "555-1234")]
		[InlineData("555-1234", Format.Dashes, null, "555-1234")]
		[InlineData("+44 20 7946 0958", Format.Parenthesis, null, "+44 20 7946 0958")]
		[InlineData("(44) 020 7946 0958", Format.Parenthesis, "44", "20 7946 0958")]
		[InlineData("anne@example.com", Format.Dashes, null, "anne@example.com")]
		public void NumberIsFormatted(string sPhone, Format format, string sCountryCode, string sExpected)
		{
			Assert.Equal(sExpected, PhoneFormat.FormatPhone(sPhone, format, sCountryCode));
		}
	}
}
