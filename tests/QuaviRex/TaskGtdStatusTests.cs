using System;
using System.Collections.Generic;
using System.Data.SQLite;
using QuaviRex.Database;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Grouping the task list by GTD status: Tasks.GtdStatusField in a select over the tasks table (Tasks.CREATE_TABLE),
	/// on the native library the build copies. Task dates are untimed: noon UTC of the day.
	/// </summary>
	public class TaskGtdStatusTests
	{
		private static long Day(int iDaysFromToday)
		{
			DateTime day = DateTime.Today.AddDays(iDaysFromToday);
			return BaseTable.ToDateTime(new DateTime(day.Year, day.Month, day.Day, 12, 0, 0, DateTimeKind.Utc));
		}

		[Fact]
		public void GtdStatus_FromDueDateThenStartDate()
		{
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:"))
			{
				connection.Open();
				new SQLiteCommand(Tasks.CREATE_TABLE, connection).ExecuteNonQuery();

				// due yesterday, today, tomorrow, in a week; no due date but a later start; neither
				long[,] dates = { { Day(-1), 0 }, { Day(0), Day(3) }, { Day(1), 0 }, { Day(7), 0 }, { 0, Day(2) }, { 0, 0 } };
				for (int i = 0; i < dates.GetLength(0); i++)
				{
					SQLiteCommand insert = new SQLiteCommand("INSERT INTO tasks (" + Tasks.Fields.DUE_TIME + ", " + Tasks.Fields.START_TIME + ") VALUES (?, ?)", connection);
					insert.Parameters.AddWithValue(null, dates[i, 0]);
					insert.Parameters.AddWithValue(null, dates[i, 1]);
					insert.ExecuteNonQuery();
				}

				List<long> statuses = new List<long>();
				using (SQLiteDataReader reader = new SQLiteCommand("SELECT " + Tasks.GtdStatusField + " FROM tasks ORDER BY autoid", connection).ExecuteReader())
				{
					while (reader.Read())
						statuses.Add(reader.GetInt64(0));
				}

				Assert.Equal(new long[] { Tasks.Fields.GTDSTATUS_OVERDUE, Tasks.Fields.GTDSTATUS_TODAY, Tasks.Fields.GTDSTATUS_TOMORROW,
					Tasks.Fields.GTDSTATUS_ACTIVE, Tasks.Fields.GTDSTATUS_FUTURE, Tasks.Fields.GTDSTATUS_ACTIVE }, statuses);
			}
		}
	}
}
