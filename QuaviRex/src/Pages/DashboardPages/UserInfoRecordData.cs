
/*
 * Builds an empty DataTable schema for per-user activity rows and holds their column names as
 * constants in Fields, so other code can name columns without literal strings. The row ID is an
 * auto-incrementing Int64. The table also holds user ID, start time, all-day, created, record
 * type, activity type ID and completed as Int64, and subject, activity type name and status as
 * strings.
 */
using System;
using System.Data;

namespace QuaviRex.Pages.DashboardPages
{
	public static class UserInfoRecordData
	{
		#region Private
		private const string TAG = "UserInfoRecordData";
		#endregion

		public static DataTable CreateTable()
		{
			DataTable dt = new DataTable();

			// If adding a column throws, the error is logged and the partly built table is still
			// returned, never null.
			try
			{
				DataColumn colID = new DataColumn();
				colID.ColumnName = Fields.ID;
				colID.DataType = typeof(System.Int64);
				// Rows added without an ID are numbered 1, 2, 3 and so on.
				colID.AutoIncrement = true;
				colID.AutoIncrementSeed = 1;
				colID.AutoIncrementStep = 1;
				dt.Columns.Add(colID);

				dt.Columns.Add(Fields.USERID, typeof(System.Int64));
				dt.Columns.Add(Fields.SUBJECT, typeof(System.String));
				dt.Columns.Add(Fields.START_TIME, typeof(System.Int64));
				dt.Columns.Add(Fields.ALL_DAY, typeof(System.Int64));
				dt.Columns.Add(Fields.CREATED, typeof(System.Int64));
				dt.Columns.Add(Fields.RECORD_TYPE, typeof(System.Int64));

				dt.Columns.Add(Fields.ACTIVITY_TYPE_ID, typeof(System.Int64));
				dt.Columns.Add(Fields.ACTIVITY_TYPE_NAME, typeof(System.String));

				dt.Columns.Add(Fields.COMPLETED, typeof(System.Int64));
				dt.Columns.Add(Fields.STATUS, typeof(System.String));
			}
			catch (Exception ex)
			{
				Log.e(TAG, "CreateTable()", ex);
			}

			return (dt);
		}

		public class Fields
		{
			#region Public
			public const string ID			= "_id";
			public const string USERID		= "userid";
			public const string SUBJECT		= "subject";			
			public const string START_TIME	= "startTime";			
			public const string ALL_DAY		= "allday";
			public const string CREATED		= "created";
			public const string RECORD_TYPE	= "recordType";

			public const string ACTIVITY_TYPE_ID	= "activityTypeID";
			public const string ACTIVITY_TYPE_NAME	= "activityTypeName";

			public const string COMPLETED	= "completed";			
			public const string STATUS		= "status";
			#endregion
		}
	}
}
