using System;
using System.Linq;

using DraneBex;
using Xunit;

namespace Tests.DraneBexTests
{
	/// <summary>
	/// The add-in's contact pane shows the contact's local time when it differs from the user's.
	/// </summary>
	public class ContactInfoTests
	{
		[Fact]
		public void TimeShowsOnlyForAContactInAnotherZone()
		{
			TimeSpan local = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
			TimeZoneInfo same = TimeZoneInfo.GetSystemTimeZones().First(z => z.GetUtcOffset(DateTime.Now) == local);
			TimeZoneInfo other = TimeZoneInfo.GetSystemTimeZones().First(z => z.GetUtcOffset(DateTime.Now) != local);

			Assert.Null(new ContactInfo { TimeZone = same.Id }.TimeZoneDisplay);
			Assert.Null(new ContactInfo().TimeZoneDisplay);
			string sDisplay = new ContactInfo { TimeZone = other.Id }.TimeZoneDisplay;
			Assert.StartsWith((other.IsDaylightSavingTime(DateTime.Now) ? other.DaylightName : other.StandardName) + ": ", sDisplay);
		}
	}
}
