using System;
using System.Collections.Generic;

using QuaviRex;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Joining and splitting the ";" lists the program stores (categories, drop-down values).
	/// </summary>
	public class UtilityTests
	{
		// A leading empty item gets its separator too, so the joined text splits back the same.
		[Fact]
		public void JoinKeepsALeadingEmptyItem()
		{
			Assert.Equal(";a;b", Utility.ArrayToString(new string[] { "", "a", "b" }, ";"));
			Assert.Equal(";a;b", Utility.ListToString(new List<string> { "", "a", "b" }, ";"));
		}
	}
}
