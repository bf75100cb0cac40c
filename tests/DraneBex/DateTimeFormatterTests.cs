using System;

using DraneBex;
using Xunit;

namespace Tests.DraneBexTests
{
	/// <summary>
	/// Week numbers as the add-in's date texts show them (DateTimeFormatter.WeekNumber).
	/// </summary>
	public class DateTimeFormatterTests
	{
		// Early January days before the first whole week belong to the last week of the year before,
		// which is 53 when that year began on a Thursday (2020 began on a Wednesday but ended on one).
		[Theory]
		[InlineData(2021, 1, 1, 53)]
		[InlineData(2016, 1, 1, 53)]
		[InlineData(2022, 1, 1, 52)]
		public void LeadingDaysGetTheLastWeekOfTheYearBefore(int iYear, int iMonth, int iDay, int iWeek)
		{
			Assert.Equal(iWeek, DateTimeFormatter.GetWeekNumber(new DateTime(iYear, iMonth, iDay), DayOfWeek.Monday).WeekNumber);
		}
	}
}
