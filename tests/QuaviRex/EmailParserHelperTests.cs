using System;

using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// The start time that EmailParserHelper.ParseEventInfo reads from the text of an email, and
	/// the mailto URL that Email builds for a new one.
	/// </summary>
	public class EmailParserHelperTests
	{
		[Fact]
		public void TwelveAmIsMidnight()
		{
			Assert.True(EmailParserHelper.ParseEventInfo("Call at 12:30am on Wed, Feb 12, 2020", out EmailParserHelper.EventInfo info));

			Assert.Equal(new DateTime(2020, 2, 12, 0, 30, 0), info.StartTime);
		}

		// Without a date and time pattern, the first line with a date on one side of a dash gives it.
		[Fact]
		public void FirstDashedLineGivesTheDate()
		{
			Assert.True(EmailParserHelper.ParseEventInfo("Kickoff - Jan 2, 2020\nReview - Mar 4, 2020", out EmailParserHelper.EventInfo info));

			Assert.Equal(new DateTime(2020, 1, 2), info.StartTime);
		}

		// A "#" or "%" in the subject is escaped, so the mail program gets the whole subject.
		[Fact]
		public void MailtoKeepsTheWholeSubject()
		{
			Assert.Equal("mailto:?to=anne@example.com&subject=Order%20%2312%20at%2050%25",
				new Email.EmailBatch("anne@example.com", null, "Order #12 at 50%", null).ToString());
		}
	}
}
