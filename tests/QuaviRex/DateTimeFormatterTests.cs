using System;

using QuaviRex;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Week numbers as the date group headers of the lists show them (DateOnlyConverterGroupHeader),
	/// and event durations of calendar text.
	/// </summary>
	public class DateTimeFormatterTests
	{
		// Week 1 holds the year's first Thursday; early January days before it belong to the last week
		// of the year before (53 weeks when that year began, or ended, on a Thursday), late December days
		// after the last full week to week 1.
		[Theory]
		[InlineData(2024, 1, 1, 1, 1)]
		[InlineData(2015, 1, 14, 3, 3)]
		[InlineData(2021, 1, 1, 53, 5)]
		[InlineData(2022, 1, 1, 52, 6)]
		[InlineData(2024, 12, 30, 1, 1)]
		[InlineData(2026, 12, 31, 53, 4)]
		public void WeekNumberOfADate(int iYear, int iMonth, int iDay, int iWeek, int iDayInWeek)
		{
			DateTimeFormatter.WeekNumberInfo info = DateTimeFormatter.GetWeekNumber(new DateTime(iYear, iMonth, iDay), DayOfWeek.Monday);

			Assert.Equal(iWeek, info.WeekNumber);
			Assert.Equal(iDayInWeek, info.DayInWeek);
		}

		// A fractional unit of an event duration counts with its fraction: an hour and a half.
		[Fact]
		public void FractionalDurationKeepsItsFraction()
		{
			Assert.Equal(90 * 60 * 1000L, DateTimeFormatter.ConvertISO8601Duration("PT1.5H"));
		}
	}
}
