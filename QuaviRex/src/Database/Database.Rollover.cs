using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace QuaviRex.Database
{
	public partial class Database
	{
		public event EncryptDecryptProgressHandler EncryptDecryptProgress;

		#region Change Category
		/// <summary>
		/// Change a category name. Will search all tables and all records and change anything matching
		/// the old category name to the new.
		/// </summary>
		/// <param name="sOriginalName"></param>
		/// <param name="sNewName"></param>
		public void ChangeCategoryName(string sOriginalName, string sNewName)
		{
			// Only tables that implement ICategoryFields are touched. A row is selected when its
			// single category matches the old name or when its multi-category list holds the name
			// between semicolons, so the list is expected to carry a leading and a trailing ';'.
			// LIKE treats '%' and '_' in the name as wildcards and ignores ASCII case, but the C#
			// comparisons below are case-sensitive. A row matched only by case therefore gets a
			// new modified time without a rename. Nothing here catches exceptions, so a failing
			// update reaches the caller.
			Log.d(TAG, "ChangeCategoryName(" + sOriginalName + ", " + sNewName + ") START");

			ICategoryFields oCategoryFields			= null;
			string[]		asCategoryFieldsToReturn	= null;
			string			sWhereClause				= null;
			List<string>	oArgs						= new List<string>();
			int				iCounter					= 0;
			bool			bTransaction				= false;
			long			lID							= 0;
			string			sCategory					= null;
			string			sMultiCategory				= null;
			List<string>	oMultiCategories			= new List<string>();
			// This dictionary is reused for every row and cleared first, so no field from an
			// earlier row is written into the next update.
			Dictionary<string, object> oUpdateFieldsTable = new Dictionary<string, object>();

			foreach (BaseTable oTable in Tables)
			{
				oCategoryFields = oTable as ICategoryFields;

				if (oCategoryFields != null)
				{
					oArgs.Clear();

					asCategoryFieldsToReturn =
						new string[]
						{
							oTable.GetIDField(),
							oCategoryFields.GetCategoryField(),
							oCategoryFields.GetMultiCategoryField()
						};

					sWhereClause = oCategoryFields.GetCategoryField() + " LIKE ?";
					oArgs.Add(sOriginalName);

					sWhereClause += " OR " + oCategoryFields.GetMultiCategoryField() + " LIKE ?";
					oArgs.Add("%;" + sOriginalName + ";%");

					// Columns come back as ID, category, multi-category, and the row indexes below
					// rely on that order. The (long) cast needs the ID to arrive as Int64.
					using (DataTable oDataTable = oTable.GetRecords(asCategoryFieldsToReturn, sWhereClause, oArgs.ToArray(), null))
					{
						foreach (DataRow oRow in oDataTable.Rows)
						{
							lID = (long)oRow[0];
							sCategory = oRow[1] as string;
							sMultiCategory = oRow[2] as string;

							oUpdateFieldsTable.Clear();
							oMultiCategories.Clear();

							if (string.Equals(sCategory, sOriginalName))
							{
								oUpdateFieldsTable[oCategoryFields.GetCategoryField()] = sNewName;
							}

							// Example: renaming Work to Office when multiCategory is ";Work;Home;"
							// splits it into Work and Home and passes [Office, Home] to
							// NormalizeList. With a blank new name, Work is dropped and [Home]
							// remains, while the single category field is still set to the blank
							// name.
							if (!string.IsNullOrEmpty(sMultiCategory))
							{
								foreach (string sTempCategory in BaseTable.ToArray(sMultiCategory, ';'))
								{
									if (sTempCategory.Equals(sOriginalName))
									{
										if (!string.IsNullOrWhiteSpace(sNewName))
										{
											oMultiCategories.Add(sNewName);
										}
									}
									else
									{
										oMultiCategories.Add(sTempCategory);
									}
								}

								oUpdateFieldsTable[oCategoryFields.GetMultiCategoryField()] = BaseTable.NormalizeList(oMultiCategories);
							}

							// Every matched row gets a fresh UTC modified stamp, even when neither
							// category field changed.
							oUpdateFieldsTable[oTable.GetModifiedField()] = BaseTable.ToDateTime(DateTime.UtcNow, true);

							// A transaction begins on the first updated row of a table, and
							// bTransaction keeps the later rows of that table inside it. The check
							// after the row loop commits it, so each table's updates are written
							// together. The 200-row test runs only when no transaction is open,
							// which is on the first updated row of a later table.
							if (bTransaction == false)
							{
								if ((iCounter % 200 == 0) && (iCounter > 0))
								{
									CommitTransaction();
								}

								BeginTransaction();
								bTransaction = true;
							}

							oTable.UpdateRecord(lID, oUpdateFieldsTable);

							iCounter++;
						}
					}
				}

				if (bTransaction == true)
				{
					CommitTransaction();
					bTransaction = false;
				}
			}

			Log.d(TAG, "ChangeCategoryName() END (" + iCounter.ToString() + " records changed)");
		}
		#endregion

		#region VerifyCategoriesExist()
		public void VerifyCategoriesExist()
		{
			// Reads the distinct multi-category values of each category table that is not flagged
			// large, and creates a category for every name not yet known. Names are compared
			// upper-cased, so "work" and "Work" count as the same existing category. Any exception
			// is logged and swallowed, so startup goes on.
			ICategoryFields oCategoryFields = null;
			string sMultiCategory = null;
			List<Record> oCategories;
			Dictionary<string, Record> oCategoriesByName;
			Dictionary<Categories.SpecialCode, Record> oCategoriesBySpecialCode;
			Dictionary<long, Record> oAllCategories;
			bool bHasDefaultCategory;
			string[] asFields = null;
			List<string> oMissingCategories = new List<string>();

			try
			{
				GetCategories(out oCategories, out oCategoriesByName, out oCategoriesBySpecialCode, out oAllCategories, out bHasDefaultCategory);

				Log.d(TAG, "VerifyCategoriesExist() START");

				foreach (BaseTable oTable in Tables)
				{
					oCategoryFields = oTable as ICategoryFields;

					// Large tables are not checked on startup.
					if ((oCategoryFields != null) && (oTable.IsTableLarge == false))
					{
						// Prefixing the column with DISTINCT makes the select distinct, so a list
						// string shared by many rows is read only once.
						asFields = new string[] { "DISTINCT " + oCategoryFields.GetMultiCategoryField() };

						using (DataTable oDataTable = oTable.GetRecords(asFields, null, null, null))
						{
							if ((oDataTable != null) && (oDataTable.Rows.Count > 0))
							{
								foreach (DataRow oRow in oDataTable.Rows)
								{
									sMultiCategory = oRow[0] as string;

									if (!String.IsNullOrWhiteSpace(sMultiCategory))
									{
										foreach (string sItem in BaseTable.ToList(sMultiCategory, ';'))
										{
											if (!String.IsNullOrWhiteSpace(sItem) && (oCategoriesByName.ContainsKey(sItem.ToUpper()) == false))
											{
												oMissingCategories.Add(sItem);
												// Storing null under the upper-cased name marks it
												// as seen, so the same name in later rows or tables
												// is not queued twice. For example, "Home" in one
												// table and "HOME" in another queue only "Home",
												// keeping the first spelling.
												oCategoriesByName[sItem.ToUpper()] = null;
											}
										}
									}
								}
							}
						}
					}
				}

				if (oMissingCategories.Count > 0)
				{
					// All missing categories are created in one transaction after the scan, so no
					// reads are mixed in with these writes.
					BeginTransaction();

					foreach (string sCategory in oMissingCategories)
					{
						Log.d(TAG, "VerifyCategoriesExist() Adding missing category: " + sCategory);
						Categories.CreateCategory(sCategory);
					}

					CommitTransaction();
				}

				Log.d(TAG, "VerifyCategoriesExist() END (" + oMissingCategories.Count.ToString() + " records changed)");
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "VerifyCategoriesExist()", oEx);
			}
		}
		#endregion

		#region RolloverCalls
		public void RolloverCalls(bool bClearAlarmsOnRollover, bool bRolloverEventCallsToEvents, bool bRolloverEventCallsToTasks)
		{
Log.d(TAG, "RolloverCalls()");
			// When both flags are set, moving call events within the events table wins and no call
			// becomes a task. The task pass runs in every case, after the event pass. Tasks made
			// from events in the same call start at noon UTC today, so they fall outside the task
			// pass's "before today" filter.
			if (bRolloverEventCallsToEvents)
			{
				RolloverEventCalls();
			}
			else if (bRolloverEventCallsToTasks)
			{
				RolloverEventCallsToTasks();
			}

			RolloverTaskCalls(bClearAlarmsOnRollover);
		}
		#endregion

		#region RolloverEventCallsToTasks
		/// <summary>
		/// Call - Events that are not recurring will be rolled over to Tasks if they were scheduled on a previous day.
		/// This task will be adjusted to the current day so it shows up on the tasks list.
		/// Only calls will be checked. Other events will be ignored.
		/// </summary>
		private void RolloverEventCallsToTasks()
		{
			string sWhereClause = null;
			List<string> oArgs = new List<string>();
			Dictionary<string, object> oUpdateFields = new Dictionary<string, object>();

			// dtNowLocalMidnight is the start of the local day and bounds the search. Despite its
			// name, dtNowUtcMidnight is noon UTC on the local calendar date and becomes the new
			// task's start. It stays on the same date for offsets under twelve hours either side
			// of UTC.
			DateTime dtNow = DateTime.Now;
			DateTime dtNowLocalMidnight = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, System.DateTimeKind.Local);
			DateTime dtNowUtcMidnight = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 12, 0, 0, 0, System.DateTimeKind.Utc);
			DateTime dtToday31 = dtNowLocalMidnight.AddDays(-31);
			string sNote = null;
			string sOrigNotes = null;
			DateTime dtOrigStart = DateTime.MinValue;
			DateTime dtOrigEnd = DateTime.MinValue;
			int iCounter = 0;
			long lID = 0;

			try
			{
				// A call is recognised only by its subject starting with "(Call)", "(C)", "Call-"
				// or "C-". These are LIKE patterns, so ASCII case is ignored and "c-follow up"
				// also matches.
				sWhereClause = "subject LIKE ?";
				oArgs.Add("(Call)%");

				sWhereClause += " OR subject LIKE ?";
				oArgs.Add("(C)%");

				sWhereClause += " OR subject LIKE ?";
				oArgs.Add("Call-%");

				sWhereClause += " OR subject LIKE ?";
				oArgs.Add("C-%");

				// The OR group is wrapped in parentheses before the ANDs are added, because AND
				// binds tighter than OR. Without them the date, recurrence and completion filters
				// would apply only to the last pattern. The bracket opened here is closed after
				// the start-time condition.
				sWhereClause = "(" + sWhereClause + ") AND (";

				// Start before today
				sWhereClause += "startTimestampUTC < ?)";
				// Timestamps are bound as the string form of the stored long values. Together with
				// the 31-day bound, only calls that started within 31 days before local midnight
				// today are rolled over. For example, a call from 15 days ago qualifies, and one
				// from 40 days ago is left alone.
				oArgs.Add(BaseTable.ToDateTime(dtNowLocalMidnight, true).ToString());

				// Not recurring
				sWhereClause += " AND (rrule is null OR length(rrule)=0)";

				// Not completed
				sWhereClause += " AND completed=?";
				oArgs.Add("0");

				// no more than 31 days ago
				sWhereClause += " AND startTimestampUTC > ?";
				oArgs.Add(BaseTable.ToDateTime(dtToday31, true).ToString());

				using (DataTable oDataTable = Events.GetRecords(sWhereClause, oArgs.ToArray()))
				{
					if (oDataTable != null)
					{
						foreach (DataRow oRow in oDataTable.Rows)
						{
							iCounter++;
							oUpdateFields.Clear();
							// Column 0 is taken as the record ID. The direct double and long casts
							// need non-null values. A DBNull there throws, the catch below ends
							// the whole pass, and rows handled before it stay converted.
							lID = (long)oRow[0];

							oUpdateFields["subject"] = oRow[Events.Fields.COL_SUBJECT] as string;
							oUpdateFields["location"] = oRow[Events.Fields.COL_LOCATION] as string;
							oUpdateFields["locCity"] = oRow[Events.Fields.COL_LOCATION_CITY] as string;
							oUpdateFields["locCompany"] = oRow[Events.Fields.COL_LOCATION_COMPANY] as string;
							oUpdateFields["locCountry"] = oRow[Events.Fields.COL_LOCATION_COUNTRY] as string;
							oUpdateFields["locLat"] = (double)oRow[Events.Fields.COL_LOCATION_LATITUDE];
							oUpdateFields["locLong"] = (double)oRow[Events.Fields.COL_LOCATION_LONGITUDE];
							oUpdateFields["locMapFile"] = oRow[Events.Fields.COL_LOCATION_MAPFILE] as string;
							oUpdateFields["locMapFileOther"] = oRow[Events.Fields.COL_LOCATION_MAPFILE_OTHER] as string;
							oUpdateFields["locMapType"] = (long)oRow[Events.Fields.COL_LOCATION_MAPTYPE];
							oUpdateFields["locName"] = oRow[Events.Fields.COL_LOCATION_NAME] as string;
							oUpdateFields["locState"] = oRow[Events.Fields.COL_LOCATION_STATE] as string;
							oUpdateFields["locStreet"] = oRow[Events.Fields.COL_LOCATION_STREET] as string;
							oUpdateFields["locZip"] = oRow[Events.Fields.COL_LOCATION_ZIP] as string;
							oUpdateFields["startTimestamp"] = BaseTable.ToDateTime(dtNowUtcMidnight, true);
							oUpdateFields["clxcategory"] = oRow[Events.Fields.COL_CATEGORY] as string;
							oUpdateFields["multiCategory"] = oRow[Events.Fields.COL_MULTICATEGORY] as string;
							oUpdateFields["multiContactNames"] = oRow[Events.Fields.COL_MULTICONTACTNAMES] as string;
							oUpdateFields["multiContactIds"] = oRow[Events.Fields.COL_MULTICONTACTIDS] as string;
							// The new task copies the subject, location, categories, contacts,
							// privacy flag and owner from the event, and starts at noon UTC today.
							// Its record type is set to 3. The event's own end time survives only
							// in the note.
							oUpdateFields["recordType"] = 3L;
							oUpdateFields["private"] = (long)oRow[Events.Fields.COL_PRIVATE];
							oUpdateFields["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
							oUpdateFields["createDate"] = BaseTable.ToDateTime(dtNow, true);
							oUpdateFields["userID"] = oRow.GetInt64("userID", 0L);

							dtOrigStart = BaseTable.ToDateTime((long)oRow[Events.Fields.COL_START_TIME_UTC]);
							dtOrigEnd = BaseTable.ToDateTime((long)oRow[Events.Fields.COL_END_TIME_UTC]);
							// In the note, all-day events get date-only original times and timed
							// events get date and time. Both are converted to local time.
							bool bAllDay = ((long)oRow[Events.Fields.COL_ALL_DAY] == 1L);

							sOrigNotes = oRow[Events.Fields.COL_NOTE] as string;

							if (sOrigNotes == null)
							{
								sOrigNotes = "";
							}

							if (bAllDay)
							{
								sNote = App.GetString("OriginalStartTime") + ": " + DateTimeFormatter.MediumDate(dtOrigStart.ToLocalTime()) + "\n";
								sNote += App.GetString("OriginalEndTime") + ": " + DateTimeFormatter.MediumDate(dtOrigEnd.ToLocalTime()) + "\n";
							}
							else
							{
								sNote = App.GetString("OriginalStartTime") + ": " + DateTimeFormatter.MediumDateTime(dtOrigStart.ToLocalTime()) + "\n";
								sNote += App.GetString("OriginalEndTime") + ": " + DateTimeFormatter.MediumDateTime(dtOrigEnd.ToLocalTime()) + "\n";
							}

							// Example result: "<OriginalStartTime>: <date>\n<OriginalEndTime>:
							// <date>\n----------\n\n<old notes>". The labels come from localized
							// resources, and Trim removes the trailing blank lines when the old
							// notes were empty.
							sOrigNotes = sNote + "----------\n\n" + sOrigNotes;
							sOrigNotes = sOrigNotes.Trim();

							oUpdateFields["note"] = sOrigNotes;

							// Add the call as a task for today
							Tasks.AddRecord(oUpdateFields);

							// Remove the original event from the calls
							Events.DeleteRecord(lID);
							// The task is added first, and then the event and its internal event
							// are removed. None of these three calls runs inside a transaction.
							DeleteInternalEventByEventID(lID);
						}
					}
				}
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "RolloverEventCallsToTasks()", oEx);
			}

			Log.d(TAG, "RolloverEventCallsToTasks() rolled over " + iCounter.ToString() + " events");
		}
		#endregion

		#region RolloverEventCalls
		/// <summary>
		/// Call - Events that are not recurring will be rolled over if they were scheduled on a previous day.
		/// This events will be adjusted to the current day so it shows up on the calls list.
		/// Only calls will be checked. Other events will be ignored.
		/// </summary>
		private void RolloverEventCalls()
		{
			string sWhereClause = null;
			List<string> oArgs = new List<string>();
			Dictionary<string, object> oUpdateFields = new Dictionary<string, object>();

			// Uses the same call selection and 31-day window as the task conversion pass, but
			// updates each event in place instead of replacing it with a task.
			DateTime dtNow = DateTime.Now;
			DateTime dtNowLocalMidnight = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, System.DateTimeKind.Local);
			DateTime dtToday31 = dtNowLocalMidnight.AddDays(-31);
			string sNote = null;
			string sOrigNotes = null;
			DateTime dtOrigStart = DateTime.MinValue;
			DateTime dtOrigEnd = DateTime.MinValue;
			int iCounter = 0;
			long lID = 0;

			try
			{
				sWhereClause = "subject LIKE ?";
				oArgs.Add("(Call)%");

				sWhereClause += " OR subject LIKE ?";
				oArgs.Add("(C)%");

				sWhereClause += " OR subject LIKE ?";
				oArgs.Add("Call-%");

				sWhereClause += " OR subject LIKE ?";
				oArgs.Add("C-%");

				sWhereClause = "(" + sWhereClause + ") AND (";

				// Start before today
				sWhereClause += "startTimestampUTC < ?)";
				oArgs.Add(BaseTable.ToDateTime(dtNowLocalMidnight, true).ToString());

				// Not recurring
				sWhereClause += " AND (rrule is null OR length(rrule)=0)";

				// Not completed
				sWhereClause += " AND completed=?";
				oArgs.Add("0");

				// no more than 31 days ago
				sWhereClause += " AND startTimestampUTC > ?";
				oArgs.Add(BaseTable.ToDateTime(dtToday31, true).ToString());

				using (DataTable oDataTable = Events.GetRecords(sWhereClause, oArgs.ToArray()))
				{
					if (oDataTable != null)
					{
						foreach (DataRow oRow in oDataTable.Rows)
						{
							iCounter++;
							bool bAllDay = ((long)oRow["allDay"] == 1L);
							DateTime dtStart = BaseTable.ToDateTime((long)oRow["startTimestampUTC"]);
							DateTime dtEnd = BaseTable.ToDateTime((long)oRow["endTimestampUTC"]);

							// Timed example: 09:30–10:15 local on an earlier day gives 45 minutes,
							// and the event becomes 09:30–10:15 local today. All-day events keep
							// their UTC time of day and length, so 00:00 UTC plus 1440 minutes
							// becomes today's date at 00:00 UTC. The int cast truncates the length
							// to whole minutes.
							if (bAllDay == false)
							{
								dtStart = dtStart.ToLocalTime();
								dtEnd = dtEnd.ToLocalTime();

								// How long is the timed event?
								int iMinutes = (int)(dtEnd - dtStart).TotalMinutes;

								// Start at the beginning of today
								dtStart = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtStart.Hour, dtStart.Minute, dtStart.Second, dtStart.Millisecond, DateTimeKind.Local);
								dtEnd = dtStart.AddMinutes(iMinutes);
							}
							else
							{
								// How long is the timed event?
								int iMinutes = (int)(dtEnd - dtStart).TotalMinutes;

								// Start at the beginning of today
								dtStart = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtStart.Hour, dtStart.Minute, dtStart.Second, dtStart.Millisecond, DateTimeKind.Utc);
								dtEnd = dtStart.AddMinutes(iMinutes);
							}

							oUpdateFields.Clear();
							lID = (long)oRow[0];
							oUpdateFields["startTimestampUTC"] = BaseTable.ToDateTime(dtStart, true);
							oUpdateFields["endTimestampUTC"] = BaseTable.ToDateTime(dtEnd, true);
							// Every rolled call loses its alarm whatever bClearAlarmsOnRollover
							// says, because that flag only reaches the task pass.
							oUpdateFields["alarmMins"] = Events.ALARM_NOT_SET;
							oUpdateFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

							// The original times for the note are read again from the row, because
							// dtStart and dtEnd now hold today's values.
							dtOrigStart = BaseTable.ToDateTime((long)oRow[Events.Fields.COL_START_TIME_UTC]);
							dtOrigEnd = BaseTable.ToDateTime((long)oRow[Events.Fields.COL_END_TIME_UTC]);

							sOrigNotes = oRow[Events.Fields.COL_NOTE] as string;

							if (sOrigNotes == null)
							{
								sOrigNotes = "";
							}

							if (bAllDay)
							{
								sNote = App.GetString("OriginalStartTime") + ": " + DateTimeFormatter.MediumDate(dtOrigStart.ToLocalTime()) + "\n";
								sNote += App.GetString("OriginalEndTime") + ": " + DateTimeFormatter.MediumDate(dtOrigEnd.ToLocalTime()) + "\n";
							}
							else
							{
								sNote = App.GetString("OriginalStartTime") + ": " + DateTimeFormatter.MediumDateTime(dtOrigStart.ToLocalTime()) + "\n";
								sNote += App.GetString("OriginalEndTime") + ": " + DateTimeFormatter.MediumDateTime(dtOrigEnd.ToLocalTime()) + "\n";
							}

							sOrigNotes = sNote + "----------\n\n" + sOrigNotes;
							sOrigNotes = sOrigNotes.Trim();

							// The note is built the same way as in the task conversion pass. After
							// the update the internal event is only deleted; unlike the
							// uncompleted-event pass, this method does not recreate it.
							oUpdateFields["note"] = sOrigNotes;

							// Update this event to today
							Events.UpdateRecord(lID, oUpdateFields);

							// Regenerate Internal event
							DeleteInternalEventByEventID(lID);
						}
					}
				}
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "RolloverEventCallsToTasks()", oEx);
			}

			Log.d(TAG, "RolloverEventCallsToTasks() rolled over " + iCounter.ToString() + " events");
		}
		#endregion

		#region RolloverTaskCalls
		private void RolloverTaskCalls(bool bClearAlarmsOnRollover)
		{
Log.d(TAG, "RolloverTaskCalls()");
			// Limits the general task rollover to tasks whose subject has a call prefix.
			RolloverTasks(RolloverType.Calls, bClearAlarmsOnRollover);
		}
		#endregion

		#region RolloverTasks
		/// <summary>
		/// Task - Move uncompleted Tasks forward to today if they are not recurring.
		/// </summary>
		public void RolloverTasks(RolloverType rolloverType, bool bClearAlarmsOnRollover)
		{
			string sWhereClause = null;
			List<string> oArgs = new List<string>();
			Dictionary<string, object> oUpdateFields = new Dictionary<string, object>();

			// dtUtcMidnight is noon UTC on the local calendar date, the same value the
			// event-to-task pass stores. It serves both as the "before today" cutoff and as the
			// new start, and the 31-day bound counts back from that noon. With any type other than
			// Calls no subject filter is added, so every qualifying task is rolled.
			DateTime dtNow = DateTime.Now;
			DateTime dtUtcMidnight = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 12, 0, 0, 0, System.DateTimeKind.Utc);
			DateTime dtToday31 = dtUtcMidnight.AddDays(-31);
			int iCounter = 0;
			DateTime dtOrigStart = DateTime.MinValue;
			DateTime dtOrigEnd = DateTime.MinValue;
			string sNotes = null;
			string sNote = "";
			long lID = 0;
			long lStart = 0;

			try
			{
				if (rolloverType == RolloverType.Calls)
				{
					sWhereClause = "subject LIKE ?";
					oArgs.Add("(Call)%");

					sWhereClause += " OR subject LIKE ?";
					oArgs.Add("(C)%");

					sWhereClause += " OR subject LIKE ?";
					oArgs.Add("Call-%");

					sWhereClause += " OR subject LIKE ?";
					oArgs.Add("C-%");
				}

				// Without a subject filter the clause starts with a bare "(". Both shapes then end
				// in the same parenthesized date condition followed by the same AND terms.
				if (!string.IsNullOrWhiteSpace(sWhereClause))
				{
					sWhereClause = "(" + sWhereClause + ") AND (";
				}
				else
				{
					sWhereClause = "(";
				}

				// Past due and scheduled at a date
				sWhereClause += "startTimestamp < ? AND startTimestamp > ?)";
				// "startTimestamp > 0" leaves out tasks whose start is zero, which the comment
				// above treats as having no date. The 31-day bound added later is stricter still.
				oArgs.Add(BaseTable.ToDateTime(dtUtcMidnight, true).ToString());
				oArgs.Add("0");

				// Not recurring
				sWhereClause += " AND (rrule is null OR length(rrule)=0)";

				// Not completed
				sWhereClause += " AND completed=?";
				oArgs.Add("0");

				// no more than 31 days ago
				sWhereClause += " AND startTimestamp > ?";
				oArgs.Add(BaseTable.ToDateTime(dtToday31, true).ToString());

				using (DataTable oDataTable = Tasks.GetRecords(sWhereClause, oArgs.ToArray()))
				{
					if (oDataTable != null)
					{
						foreach (DataRow oRow in oDataTable.Rows)
						{
							iCounter++;
							oUpdateFields.Clear();
							lID = (long)oRow[0];
							lStart = (long)oRow[Tasks.Fields.COL_STARTDATE];
							// A zero due date is converted with ToDateTime and then tested below
							// by converting back, so only nonzero due dates reach the note.
							long lEndTimestamp = (long)oRow[Tasks.Fields.COL_DUEDATE];
							dtOrigStart = BaseTable.ToDateTime(lStart);
							dtOrigEnd = BaseTable.ToDateTime(lEndTimestamp);

							oUpdateFields["startTimestamp"] = BaseTable.ToDateTime(dtUtcMidnight, true);

							if (bClearAlarmsOnRollover)
							{
								oUpdateFields["alarmDateTime"] = Tasks.ALARM_NOT_SET;
							}

							sNotes = oRow[Tasks.Fields.COL_NOTE] as string;

							// Don't alter anything if the task starts with the rollover data.
							// It may be a duplicate.
							if (string.IsNullOrEmpty(sNotes) || ((sNotes.Contains("----------") == false) && (sNotes.Contains(App.GetString("OriginalStartTime")) == false) && (sNotes.Contains(App.GetString("OriginalDueTime")) == false)))
							{
								// Any note that already contains the "----------" separator or
								// either localized label is treated as already rolled, so repeated
								// runs do not stack headers. A user note that happens to contain
								// "----------" is also kept unchanged.
								sNote = "";
								// After the query lStart is always above zero, so the start line
								// is always written. Unlike the event passes, these dates are
								// formatted without ToLocalTime.
								if (lStart != 0)
								{
									sNote = App.GetString("OriginalStartTime") + ": " + DateTimeFormatter.MediumDate(dtOrigStart) + "\n";
								}

								if (BaseTable.ToDateTime(dtOrigEnd, true) != 0)
								{
									sNote += App.GetString("OriginalDueTime") + ": " + DateTimeFormatter.MediumDate(dtOrigEnd) + "\n";
								}

								sNotes = sNote + "----------\n\n" + sNotes;
								sNotes = sNotes.Trim();

								oUpdateFields["note"] = sNotes;
							}

							// Update this task to today
							oUpdateFields["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
							// The start is moved, and the alarm is cleared when requested, even
							// when the note is kept as is. Each update is also reported to
							// ChangeLog as a task change.
							Tasks.UpdateRecord(lID, oUpdateFields);
							ChangeLog.Update(BaseTable.RecordType.Task, lID);

						}
					}
				}
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "RolloverTaskCalls()", oEx);
			}

			Log.d(TAG, "RolloverTaskCalls() rolled over " + iCounter.ToString() + " tasks");
		}
		#endregion

		#region RolloverUncompletedEventsLikeGoldmine
		/// <summary>
		/// Any uncompleted timed event that is not recurring will get rolled over to today at the same start time.
		/// </summary>
		public void RolloverUncompletedEventsLikeGoldmine()
		{
			// Returns at once when multi-user mode is on but no current user is set (ID 0), so the
			// user filter below always has an owner to filter by.
			if ((App.Prefs.App.MultiUserEnabled == true) && (App.CurrentUserID == 0))
			{
				return;
			}

			string sWhereClause = null;
			List<string> oArgs = new List<string>();
			Dictionary<string, object> oUpdateFields = new Dictionary<string, object>();

			DateTime dtNow = DateTime.Now;
			DateTime dtNowLocalMidnight = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
			DateTime dtToday31 = dtNowLocalMidnight.AddDays(-31);
			// dtTomorrow is exactly 24 hours from now, not a midnight, and is the upper bound
			// passed to CreateInternalEvent.
			DateTime dtTomorrow = DateTime.Now.AddDays(1);
			DateTime dtStart = DateTime.MinValue;
			DateTime dtEnd = DateTime.MinValue;
			int iCounter = 0;
			long lID = 0;

			Log.d(TAG, "RolloverUncompletedEventsLikeGoldmine()");
			try
			{
				// Start before today
				sWhereClause = "startTimestampUTC < ?";
				oArgs.Add(BaseTable.ToDateTime(dtNowLocalMidnight, true).ToString());

				// Not recurring
				sWhereClause += " AND (rrule is null OR length(rrule)=0)";

				// Not completed
				sWhereClause += " AND completed=?";
				oArgs.Add("0");

				// Timed events only. Can't do anything about moving all days
				sWhereClause += " AND allDay=?";
				// allDay=0 limits the pass to timed events. Unlike the call passes there is no
				// subject filter, so every uncompleted timed event in the window moves.
				oArgs.Add("0");

				// no more than 31 days ago
				sWhereClause += " AND startTimestampUTC > ?";
				oArgs.Add(BaseTable.ToDateTime(dtToday31, true).ToString());

				if (App.Prefs.App.MultiUserEnabled == true)
				{
					// In multi-user mode AddUserFilterToQuery extends the clause and the argument
					// list by reference. This narrows the rows as that method decides for the
					// current user and the multiple-owners setting.
					Users.AddUserFilterToQuery(App.CurrentUserID, "userID", "multiUserID", null, App.CurrentUserID, App.Prefs.App.MultiUserMultipleOwners, ref sWhereClause, ref oArgs);
				}

				using (DataTable oDataTable = Events.GetRecords(sWhereClause, oArgs.ToArray()))
				{
					if (oDataTable != null)
					{
						foreach (DataRow oRow in oDataTable.Rows)
						{
							iCounter++;
							oUpdateFields.Clear();
							lID = (long)oRow[0];

							long lStart = (long)oRow["startTimestampUTC"];
							long lEnd = (long)oRow["endTimestampUTC"];
							dtStart = BaseTable.ToDateTime(lStart).ToLocalTime();
							dtEnd = BaseTable.ToDateTime(lEnd).ToLocalTime();
							// Example: 14:00–15:30 local on an earlier day becomes 14:00–15:30
							// today. The TimeSpan keeps the full length, seconds included, while
							// the start's milliseconds are set to zero.
							TimeSpan tsDuration = dtEnd - dtStart;

							dtStart = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtStart.Hour, dtStart.Minute, dtStart.Second, 0, DateTimeKind.Local);
							dtEnd = dtStart + tsDuration;

							oUpdateFields["startTimestampUTC"] = BaseTable.ToDateTime(dtStart, true);
							oUpdateFields["endTimestampUTC"] = BaseTable.ToDateTime(dtEnd, true);
							oUpdateFields["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);

							// Update this event to today
							Events.UpdateRecord(lID, oUpdateFields);

							// Regenerate Internal event
							DeleteInternalEventByEventID(lID);
							// The internal event is deleted and then rebuilt for the moved event,
							// with DateTime.MinValue as the lower bound and dtTomorrow as the
							// upper bound.
							CreateInternalEvent(lID, DateTime.MinValue, dtTomorrow);
						}
					}
				}
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "RolloverUncompletedEventsLikeGoldmine()", oEx);
			}

			Log.d(TAG, "RolloverUncompletedEventsLikeGoldmine() rolled over " + iCounter.ToString() + " events");
		}
		#endregion

		#region Encryption
		SqliteConnection CreateConnectionEncrypted()
		{
			SqliteConnection oConnection = null;

			try
			{
				// Path.Combine with a single argument returns that argument unchanged.
				string sDatabasePath = System.IO.Path.Combine(DatabasePath);
				string sPassword = Password;

				// SQLite3 Multiple Ciphers, set to read and write the SQLCipher 4 file format.
				SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());

				oConnection = new SqliteConnection("Data Source=" + sDatabasePath);
				oConnection.Open();

				new SqliteCommand("PRAGMA cipher = 'sqlcipher'; PRAGMA legacy = 4;", oConnection).ExecuteNonQuery();

				// Quoted here ('' for '), since any statement run on the database before the key reads the file.
				new SqliteCommand("PRAGMA key = '" + sPassword.Replace("'", "''") + "'", oConnection).ExecuteNonQuery();
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "CreateConnectionEncrypted()", oEx);
			}

			return oConnection;
		}
		#endregion

		#region EnableWALMode
		/// <summary>
		/// Put a database in or out of WAL mode.
		/// </summary>
		/// <param name="bEnable"></param>
		void EnableWALMode(bool bEnable)
		{
			try
			{
				// Does nothing when the mode already matches, when running as a library, or while
				// Outlook is running with its add-in enabled.
				if (bEnable == IsWALMode)
				{
					return;
				}

				if (App.IsLibrary)
				{
					return;
				}

				if (OutlookMessageHelper.IsOutlookRunning && OutlookMessageHelper.OutlookAddinEnabled)
				{
					return;
				}

				Log.d(TAG, "EnableWALMode(" + bEnable.ToString() + ")");
				string sCommand = null;

				if (bEnable)
				{
					sCommand = "PRAGMA journal_mode=WAL;";
				}
				else
				{
					sCommand = "PRAGMA journal_mode=DELETE;";
				}

				// IsEncrypted picks the provider: System.Data.SQLite for plain databases and
				// Microsoft.Data.Sqlite for encrypted ones. The "as" cast must match
				// DBConnection's real type.
				if (IsEncrypted == false)
				{
					new SQLiteCommand(sCommand, DBConnection as SQLiteConnection).ExecuteNonQuery();
				}
				else
				{
					new SqliteCommand(sCommand, DBConnection as SqliteConnection).ExecuteNonQuery();
				}

				// Setting the cache back to -1 makes the next IsWALMode read query SQLite again
				// instead of using the old value.
				m_iIsWALMode = -1;
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "EnableWALMode()", oEx);
			}
		}
		#endregion

		#region IsWALMode
		bool IsWALMode
		{
			get
			{
				if (m_iIsWALMode == -1)
				{

					if (IsEncrypted == false)
					{
						using (SQLiteCommand oCommand = new SQLiteCommand("PRAGMA journal_mode", DBConnection as SQLiteConnection))
						{
							using (SQLiteDataReader oReader = oCommand.ExecuteReader())
							{
								if (oReader.Read())
								{
									if (string.Equals(oReader[0] as string, "wal", StringComparison.InvariantCultureIgnoreCase))
									{
										m_iIsWALMode = 1;
									}
									else
									{
										m_iIsWALMode = 0;
									}
								}
							}
						}
					}
					else
					{
						using (SqliteCommand oCommand = new SqliteCommand("PRAGMA journal_mode", DBConnection as SqliteConnection))
						{
							using (SqliteDataReader oReader = oCommand.ExecuteReader())
							{
								if (oReader.Read())
								{
									if (string.Equals(oReader[0] as string, "wal", StringComparison.InvariantCultureIgnoreCase))
									{
										m_iIsWALMode = 1;
									}
									else
									{
										m_iIsWALMode = 0;
									}
								}
							}
						}
					}
				}

				return (m_iIsWALMode == 1);
			}
		}
		#endregion

		#region WALCheckpoint
		/// <summary>
		/// Force a checkpoint 
		/// </summary>
		/// <param name="bFull"></param>
		public void WALCheckpoint(bool bFull = false)
		{
			try
			{
				// Checkpoints mean something only in WAL mode; otherwise the method returns
				// without running a query. PASSIVE copies what it can without waiting on other
				// connections, while FULL waits until the whole log can be copied.
				if (!IsWALMode)
				{
					return;
				}

				Log.d(TAG, "WALCheckpoint(" + bFull.ToString() + ") START");
				string sCommand = null;

				if (bFull)
				{
					sCommand = "PRAGMA wal_checkpoint(FULL);";
				}
				else
				{
					sCommand = "PRAGMA wal_checkpoint(PASSIVE);";
				}

				if (IsEncrypted == false)
				{
					new SQLiteCommand(sCommand, DBConnection as SQLiteConnection).ExecuteNonQuery();
				}
				else
				{
					new SqliteCommand(sCommand, DBConnection as SqliteConnection).ExecuteNonQuery();
				}

				Log.d(TAG, "WALCheckpoint(" + bFull.ToString() + ") END");
			}
			catch (Exception oEx)
			{
				// Failures are logged at debug level, not as errors.
				Log.d(TAG, "WALCheckpoint()", oEx);
			}
		}
		#endregion

		#region EnableForeignKeys
		public void EnableForeignKeys(bool bEnable)
		{
			try
			{
				Log.d(TAG, "EnableForeignKeys(" + bEnable.ToString() + ")");
				// The setting applies only to this connection, and SQLite ignores a foreign_keys
				// change made while a transaction is open.
				string sCommand = bEnable ? "pragma foreign_keys=on" : "pragma foreign_keys=off";

				if (!IsEncrypted)
				{
					new SQLiteCommand(sCommand, DBConnection as SQLiteConnection).ExecuteNonQuery();
				}
				else
				{
					new SqliteCommand(sCommand, DBConnection as SqliteConnection).ExecuteNonQuery();
				}
			}
			catch (Exception oEx)
			{
				Log.e(TAG, "EnableForeignKeys(" + bEnable.ToString() + ")", oEx);
			}
		}
		#endregion

		#region IsCustomFunctionsSupported
		public bool IsCustomFunctionsSupported
		{
			get
			{
				// Custom functions are reported as available only for unencrypted databases, which
				// use the System.Data.SQLite connection.
				return !IsEncrypted;
			}
		}
		#endregion
	}
}
