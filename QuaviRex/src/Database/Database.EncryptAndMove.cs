/*
 * Copies the open SQLite database into a new file table by table under an optional password, and
 * also moves calendar events, reassigns or deletes records per user, hashes passwords, checks
 * whether a path suits WAL mode, reads shared and multi-user preference flags and builds birthday
 * and anniversary internal events. EncryptDecrypt reads table names and CREATE statements from
 * sqlite_master, recreates each table in a second Database instance and streams rows into it
 * inside transactions, reporting progress through EncryptDecryptProgress. MoveEvent turns a moved
 * instance of a recurring event into a separate child event by adding an exception date to the
 * parent; for other events it rewrites the start and end times in place. In both cases the event's
 * internal_events rows are deleted and rebuilt afterwards. The methods share this Database's table
 * objects (Events, InternalEvents, Contacts, Preferences, Categories) and its
 * BeginTransaction/CommitTransaction pair.
 */
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;

namespace QuaviRex.Database
{
	public partial class Database
	{
		/// <summary>
		/// Returns true only when every table was created and every copied table was filled; an
		/// exception closes the new database, deletes its file and returns false. bEncrypt only
		/// decides whether a blank password is rejected. Whether the copy is encrypted depends on
		/// sPassword alone, which goes unchanged apart from trimming into the new Database.
		/// sNewDBFile is a file name that is combined with DatabaseFolder.
		/// </summary>
		public bool EncryptDecrypt(bool bEncrypt, string sPassword, string sNewDBFile)
		{
			if (bEncrypt && string.IsNullOrWhiteSpace(sPassword))
            {
				Log.d(TAG, $"EncryptDecrypt() failed, no password set for encrypted db", true);
				return false;
			}

			// The name must differ, ignoring case, because an existing file with the new name is
			// renamed aside below and the copy is written under that name; on the same name that
			// would target the open source file.
			if (string.Equals(DatabaseFile, sNewDBFile, StringComparison.InvariantCultureIgnoreCase))
			{
				Log.d(TAG, $"EncryptDecrypt() failed, new db name must be different", true);
				return false;
			}

			if (sPassword != null)
            {
				// Trimming happens after the blank check, so a password of "  abc " is used as
				// "abc" and a password of only spaces was already refused when encrypting.
				sPassword = sPassword.Trim();
			}

			// The Outlook add-in is told to close the database only in the full application, not
			// when running as a library, and only if Outlook is running with the add-in enabled.
			if (!App.IsLibrary && OutlookMessageHelper.IsOutlookRunning && App.Prefs.General.OutlookAddinEnabled)
			{
				App.CurrentApp.SendMessageToOutlookAddin(App.DJOWMessage.CloseDB);
			}

			// bRestartSync records that sync was running, so that sync can be relaunched with
			// "-icon" once the copy has succeeded.
			bool bRestartSync = false;
			if (SyncHelper.IsRunning)
            {
				SyncHelper.ExitSync(5000);
				bRestartSync = true;
			}

			string sNewDB = Path.Combine(DatabaseFolder, sNewDBFile);
			//if the file already exists, rename it out of the way
			if (File.Exists(sNewDB))
			{
				// An existing target is moved aside by inserting "_" and a timestamp before the
				// last dot, so "new.db" becomes "new_<timestamp>.db"; colons are replaced by
				// underscores because Windows file names cannot contain them. A name with no dot
				// is left where it is.
				int nIndex = sNewDB.LastIndexOf(".");
				if (nIndex >= 0)
				{
					string sDT = DateTimeFormatter.DateTimeCL(DateTime.Now);
					sDT = sDT.Replace(":","_");
					string sRename = sNewDB.Substring(0, nIndex) + "_" + sDT + sNewDB.Substring(nIndex);
					File.Move(sNewDB, sRename);
				}
			}

			//open the new database with the password to be sure we are ok
			Database NewDB = new Database(DatabaseFolder, sNewDBFile, sPassword);
			NewDB.OpeningForCloning = true;
			if (!NewDB.OpenDatabase())
			{
				Log.d(TAG, $"EncryptDecrypt() failed, unable to open new db file", true);
				return false;
			}

			// bRet stays false unless the try block runs to its end.
			bool bRet = false;

			Log.d(TAG, $"EncryptDecrypt({bEncrypt.ToString()}, {sNewDBFile})");

			try
            {
				// Progress first reports 0 of 100, before the real record total is known.
				if (EncryptDecryptProgress != null)
					EncryptDecryptProgress(this, new EncryptDecryptProgressArgs(0, 100));

				List<string> lsTables = new List<string>();
				List<string> lsCreateSQL = new List<string>();

				//read the tables and table structure from the db
				using (BaseTableImplementation iTable = new BaseTableImplementation(DBConnection, this, "sqlite_master", new string[] { "name", "sql" }, TransactionLock))
                {
					// Only rows of type 'table' are read, giving each table's name and CREATE
					// statement. android_metadata, sqlite_sequence and sqlite_master are skipped,
					// since SQLite reserves or creates these itself and running their CREATE
					// statements in the new file would fail or duplicate them.
					using(DataTable tList = iTable.GetRecords("type=?", new string[] { "table" }))
					{
						foreach(DataRow rRow in tList.Rows)
						{
							string sTable = rRow[0] as string;
							string sCreateSQL = rRow[1] as string;

							if (!string.IsNullOrEmpty(sTable) && !string.IsNullOrEmpty(sCreateSQL) &&
								!sTable.Equals("android_metadata", StringComparison.InvariantCultureIgnoreCase) &&
								!sTable.Equals("sqlite_sequence", StringComparison.InvariantCultureIgnoreCase) &&
								!sTable.Equals("sqlite_master", StringComparison.InvariantCultureIgnoreCase))
							{
								lsTables.Add(sTable);
								lsCreateSQL.Add(sCreateSQL);
							}
						}
					}
				}

				//find out how many records are in the db
				long lTotalRecords = 0;
				// internal_events is left out of the total because its rows are not copied below;
				// only its empty table is created.
				foreach (string sTable in lsTables)
				{
					using (BaseTableImplementation iTable = new BaseTableImplementation(DBConnection, this, sTable, null, TransactionLock))
					{
						if (!sTable.Equals("internal_events", StringComparison.InvariantCultureIgnoreCase))
							lTotalRecords += iTable.GetRecordCount();
					}
				}
				Log.d(TAG, $"EncryptDecrypt() found {lTotalRecords.ToString()} records in {lsTables.Count.ToString()} tables");

				// A single dictionary is reused for every row and cleared before each one.
				Dictionary<string, object> dValues = new Dictionary<string, object>();

				long lRecordCount = 0;
				// lsTables and lsCreateSQL are parallel lists, so index i gives the name and
				// CREATE statement of the same table.
				for (int i = 0; i < lsCreateSQL.Count; i++)
				{
					string sCreateSQL = lsCreateSQL[i];
					// sqlite_stat1 is neither created nor copied; it holds ANALYZE statistics,
					// which SQLite produces itself.
					string sTable = lsTables[i];

					//don't copy sqlite_stat1
					if (sTable.Equals("sqlite_stat1"))
						continue;

					Log.d(TAG, $"EncryptDecrypt() copying table \"{sTable}\"");

					// create the table in the new database
					NewDB.CreateTable(sCreateSQL);

					// copy the data to the new table in the new database
					if (!sTable.Equals("internal_events", StringComparison.InvariantCultureIgnoreCase))
					{
						using (BaseTableImplementation iOld = new BaseTableImplementation(DBConnection, this, sTable, null, TransactionLock))
						{
							using (BaseTableImplementation iNew = new BaseTableImplementation(NewDB.DBConnection, NewDB, sTable, null, NewDB.TransactionLock))
							{
								// Every row and column of the source table is loaded into one
								// DataTable before any insert.
								using (DataTable tRecords = iOld.GetRecords((string[])null, (string)null, (string[])null, (string)null, (string)null))
								{
									// A transaction is opened for each table, and iNew must be
									// handed the new Transaction object because each commit below
									// replaces it.
									NewDB.BeginTransaction();
									iNew.Transaction = NewDB.Transaction;
									foreach (DataRow rRow in tRecords.Rows)
									{
										dValues.Clear();

										foreach (DataColumn cColumn in tRecords.Columns)
										{
											//strip out the firstInstanceDate and lastInstanceDate from calendar
											//they will be rebuilt from exceptions on reopen
											bool bAdd = true;
											// For the calendar table these two columns are left
											// out of dValues, so the new rows take whatever
											// defaults the CREATE statement gives them.
											if (sTable.Equals("calendar", StringComparison.InvariantCultureIgnoreCase))
											{
												if (cColumn.ColumnName.Equals("firstInstanceDate", StringComparison.InvariantCultureIgnoreCase) ||
													cColumn.ColumnName.Equals("lastInstanceDate", StringComparison.InvariantCultureIgnoreCase))
                                                {
													bAdd = false;
												}
                                            }

											if (bAdd)
												dValues[cColumn.ColumnName] = rRow[cColumn.ColumnName];
										}

										// Every other column is passed through exactly as read
										// from the source row.
										iNew.AddRecord(dValues);

										lRecordCount++;

										if (EncryptDecryptProgress != null)
											EncryptDecryptProgress(this, new EncryptDecryptProgressArgs(lRecordCount, lTotalRecords));

										// lRecordCount runs across all tables, so the 100-record
										// boundary can fall partway through a table. For example,
										// with table A at 150 rows and table B after it, commits
										// happen at row 100 of A, at the end of A, and then after
										// 50 rows of B, when the total reaches 200.
										if ((lRecordCount % 100) == 0) // commit every 100 records
                                        {
											NewDB.CommitTransaction();
											NewDB.BeginTransaction();
											iNew.Transaction = NewDB.Transaction;
										}
									}

									// This commit writes the rows left over since the last
									// multiple of 100. Clearing iNew.Transaction drops the link to
									// the committed transaction before iNew is disposed.
									NewDB.CommitTransaction();
									iNew.Transaction = null;
								}
							}
						}
					}
				}

				// Only the copy is closed; this source database stays open and unchanged.
				NewDB.CloseDatabase();

				if (bRestartSync)
					// restart sync with the icon
					SyncHelper.Launch("-icon");

				bRet = true;

				Log.d(TAG, "EncryptDecrypt() complete");
			}
			catch (Exception ex)
			{
				Log.e(TAG, "EncryptDecrypt() failed", ex);
                
				// The half-made copy is closed (so its file can go on Windows) and removed.
				NewDB.CloseDatabase();
				if (File.Exists(sNewDB))
				{
					File.Delete(sNewDB);
				}
			}

			return bRet;
		}

		/// <summary>
		/// Counts the rows in every user table and writes one debug entry. It returns at once when
		/// logging is off, because counting each table costs a full query.
		/// </summary>
		public void LogDatabaseInfo()
        {
			if (!Log.Enabled)
				return;

			// bLogColumns is a local switch; while it is false, only the record and column counts
			// are written.
			bool bLogColumns = false;

			StringBuilder sbInfo = new StringBuilder();
			List<string> lsTables = new List<string>();
			using (BaseTableImplementation iTable = new BaseTableImplementation(DBConnection, this, "sqlite_master", new string[] { "name", "sql" }, TransactionLock))
			{
				using (DataTable tList = iTable.GetRecords("type=?", new string[] { "table" }))
				{
					foreach (DataRow rRow in tList.Rows)
					{
						string sTable = rRow[0] as string;
						string sCreateSQL = rRow[1] as string;

						if (!string.IsNullOrEmpty(sTable) && !string.IsNullOrEmpty(sCreateSQL) &&
							!sTable.Equals("android_metadata", StringComparison.InvariantCultureIgnoreCase) &&
							!sTable.Equals("sqlite_sequence", StringComparison.InvariantCultureIgnoreCase) &&
							!sTable.Equals("sqlite_master", StringComparison.InvariantCultureIgnoreCase))
						{
							lsTables.Add(sTable);
						}
					}
				}
			}

			// Each table adds a line such as "contacts: Records=120, Columns=45", and lines are
			// joined with CRLF.
			foreach (string sTable in lsTables)
			{
				int nNumColumns = 0;
				long nRecords = 0;
				string sColumns = null;
				using (BaseTableImplementation iTable = new BaseTableImplementation(DBConnection, this, sTable, null, TransactionLock))
				{
					nNumColumns = iTable.ColumnDefinitions.Count;
					nRecords = iTable.GetRecordCount();
					if (bLogColumns)
					{
						sColumns = "";
						foreach (ColumnInfo cColumn in iTable.ColumnDefinitions)
						{
							if (sColumns.Length > 0)
								sColumns += ", ";
							sColumns += cColumn.ColumnName + " " + cColumn.DataType;
						}
					}
				}

				if (sbInfo.Length > 0)
					sbInfo.Append("\r\n");
				sbInfo.Append($"{sTable}: Records={nRecords.ToString()}, Columns={nNumColumns.ToString()}");
				if (bLogColumns)
					sbInfo.Append($", Column Details={sColumns}");
			}

			Log.d(TAG, $"LogDatabaseInfo():\r\n{sbInfo.ToString()}");
		}

		/// <summary>
		/// Passing DateTime.MinValue as the end time selects the month-view duration rules in the
		/// main overload. lOldUserID stays at -1, so this overload never rewrites the owner list.
		/// </summary>
		public long MoveEvent(long lEventID, long lInternalEventID, DateTime dtStartTime, bool bAllday, long lUserID = -1)
        {
			return MoveEvent(lEventID, lInternalEventID, dtStartTime, DateTime.MinValue, bAllday, lUserID);
		}

		/// <summary>
		/// Returns the ID of the event that now holds the moved instance. For a non-recurring event
		/// that is the same ID; for a recurring one it is a newly added child event whose parentId
		/// is the original. If the event or the internal event is missing, the original ID comes
		/// back and nothing changes. A dtEndTime other than MinValue gives the exact new length;
		/// MinValue derives the length from the original times.
		/// </summary>
		public long MoveEvent(long lEventID, long lInternalEventID, DateTime dtStartTime, DateTime dtEndTime, bool bAllday, long lUserID = -1, long lOldUserID = -1)
		{
			DateTime dtOrigStart = DateTime.MinValue;
			DateTime dtOrigEnd = DateTime.MinValue;
			long lDuration = 0;
			Dictionary<string, object> dValues = new Dictionary<string, object>();
			string sRecurring = null;
			Dictionary<string, object> dModified = null;
			string sExceptions = null;
			bool bFoundEvent = false;
			DateTime dtInternalStart = DateTime.MinValue;
			bool bFoundInternalEvent = false;

			bool bOrigAllDay = false;

			long lParentID = 0;
			string sMultiUserID = null;
			string sNewMultiUserID = null;
			bool bMultiNotify = false;

			using (DataTable tList = Events.GetRecord(lEventID))
			{
				if (tList != null)
				{
					DataRow drFound = tList.Rows.Count > 0 ? tList.Rows[0] : null;
					if (drFound != null)
					{
						// Fields are read by column position, so these indexes depend on the
						// column order of the events table.
						dtOrigStart = BaseTable.ToDateTime(drFound.GetInt64(3));
						dtOrigEnd = BaseTable.ToDateTime(drFound.GetInt64(4));
						sRecurring = drFound.GetString(10);
						sExceptions = drFound.GetString(11);
						bOrigAllDay = drFound.GetInt64(5) == 1;

						sMultiUserID = drFound.GetString(60);
						bMultiNotify = drFound.GetInt64(59) == 1;

						bFoundEvent = true;
					}
				}
			}

			using (DataTable tList = InternalEvents.GetRecord(lInternalEventID))
			{
				if (tList != null)
				{
					DataRow drFound = tList.Rows.Count > 0 ? tList.Rows[0] : null;
					if (drFound != null)
					{
						// The stored UTC start is converted to local time; its calendar date later
						// identifies which recurrence instance gets the exception.
						dtInternalStart = BaseTable.ToDateTime((Int64)drFound[InternalEvents.Fields.COL_START_TIME_UTC]).ToLocalTime();
						bFoundInternalEvent = true;
					}
				}
			}

			// The owner list changes only when both user IDs are given and differ. The old owner
			// is removed and the new one is added with the event's notify flag unless already
			// present (bFound turns false when it is present). For example, owners [5,7] with old
			// 5 and new 9 become [7,9], and with new 7 they become [7].
			if (lUserID >= 0 && lOldUserID >= 0 && lUserID != lOldUserID)
			{
				if (!string.IsNullOrWhiteSpace(sMultiUserID))
				{
					List<MultiUserOwnerInfo> lsOwners = BaseTable.FromMultiUserID(sMultiUserID);
					if (lsOwners != null && lsOwners.Count > 0)
					{
						bool bFound = true;
						for (int i = lsOwners.Count - 1; i >= 0; i--)
                        {
							if (lsOwners[i].UserID == lUserID)
								bFound = false;
							if (lsOwners[i].UserID == lOldUserID)
                            {
								lsOwners.RemoveAt(i);
                            }
                        }

						if (bFound)
                        {
							MultiUserOwnerInfo m = new MultiUserOwnerInfo();
							m.UserID = lUserID;
							m.Notify = bMultiNotify;
							lsOwners.Add(m);
                        }

						sNewMultiUserID = BaseTable.ToMultiUserID(lsOwners);
					}
				}
			}

			// The lookups and the owner calculation above run before this check; a missing row
			// only stops the move here.
			if (!bFoundEvent || !bFoundInternalEvent)
			{
				Log.d(TAG, "MoveEvent() failed to find event/internal event");
				return lEventID;
			}

			Log.d(TAG, $"MoveEvent({lEventID.ToString()})");

			// if this is a recurring event, add an exception for the moved instance
			//		and convert the instance to its own event
			if (!string.IsNullOrWhiteSpace(sRecurring))
			{
				// need to copy the event for removing the instance
				dModified = new Dictionary<string, object>();
				// The parent row is read again in full, so that the child event can later be
				// filled with the parent's column values.
				using (DataTable tList = Events.GetRecord(lEventID))
				{
					DataRow drFound = tList.Rows.Count > 0 ? tList.Rows[0] : null;
					if (drFound != null)
					{
						int nColCount = tList.Columns.Count;
						int i = 0;
						for (i = 0; i < nColCount; i++)
							dModified.Add(tList.Columns[i].ColumnName, drFound[i]);
					}
				}

				DateTime dIS = dtInternalStart;
				// The exception is stored at midnight UTC of the instance's local date. An
				// instance at 18:00 local on day D therefore gets exception D 00:00 UTC, whatever
				// the local offset.
				RecurringHelper r = new RecurringHelper(sRecurring, dtOrigStart, sExceptions);
                //make it the original UTC date - keeps exceptions on time
                r.addException(BaseTable.ToDateTime(new DateTime(dIS.Year, dIS.Month, dIS.Day, 0, 0, 0, 0, DateTimeKind.Utc), true));

				dValues.Clear();
				// The parent keeps its recurrence rule with the new exception added, and its
				// instance-date range columns are reset to 0.
				dValues.Add("exceptionDates", r.getExceptions());
				dValues.Add("firstInstanceDate", 0);
				dValues.Add("lastInstanceDate", 0);
				dValues.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));

				if (lUserID >= 0)
                {
					dValues.Add("userID", lUserID);
					if (!string.IsNullOrWhiteSpace(sNewMultiUserID))
						dValues.Add("multiUserID", sNewMultiUserID);
                }

				Events.UpdateRecord(lEventID, dValues);

				//**NOTE: need to remove ALL internal events "after" this, not just the one for this event
				//		eg. if we move an instance in the past, internal events for all instances after this
				//			need to be removed
				InternalEvents.DeleteRecordByEventID(lEventID);

				//add a new internal event for the instance on the new date
				Log.d(TAG, $"MoveEvent({lEventID.ToString()}) Creating internal event");

				// Internal events are rebuilt for the parent without the excepted instance. When
				// an end time is given, the range passed is one day past it. Setting lEventID to 0
				// makes the code below add a new child event instead of updating the parent.
				CreateInternalEvent(lEventID, DateTime.MinValue, dtEndTime != DateTime.MinValue ? dtEndTime.AddDays(1) : DateTime.MinValue);
				lParentID = lEventID;
				lEventID = 0;
			}

			// With no valid original start, nothing is written and the ID is returned as it
			// stands.
			if (dtOrigStart != DateTime.MinValue)
			{
				if (dtEndTime != DateTime.MinValue)
                {
					//for moving a day/week view, we know the length
					lDuration = (int)(dtEndTime - dtStartTime).TotalMilliseconds;
				}
				else
				{
					//for moving within the month view, we just know the date, not the time, calculate using the orig times
					if (bAllday && !bOrigAllDay)
						lDuration = 0;
					else if (!bAllday && bOrigAllDay)
						lDuration = 3600 * 1000;
					else
						lDuration = (int)(dtOrigEnd - dtOrigStart).TotalMilliseconds;
				}

				// An all-day start at midnight becomes 12:00 UTC of the same date; a noon UTC
				// value keeps its calendar date when shifted by any offset up to twelve hours, and
				// ToUniversalTime below leaves a Utc-kind value unchanged.
				if (bAllday && dtStartTime.Hour == 0)
					dtStartTime = new DateTime(dtStartTime.Year, dtStartTime.Month, dtStartTime.Day, 12, 0, 0, 0, DateTimeKind.Utc);

				dValues.Clear();
				dValues["startTimestampUTC"] = BaseTable.ToDateTime(dtStartTime.ToUniversalTime(), true);
				dValues["endTimestampUTC"] = BaseTable.ToDateTime(dtStartTime.AddMilliseconds(lDuration).ToUniversalTime(), true);
				dValues["allDay"] = bAllday ? 1L : 0L;
				if (lParentID != 0)
					dValues["parentId"] = lParentID;

				if (lUserID >= 0)
				{
					dValues.Add("userID", lUserID);
					if (!string.IsNullOrWhiteSpace(sNewMultiUserID))
						dValues.Add("multiUserID", sNewMultiUserID);
				}

				dValues["firstInstanceDate"] = 0;
				dValues["lastInstanceDate"] = 0;
				dValues["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

				// For a recurring move the child gets every other parent column not already set
				// here. The key, rrule, exceptionDates, parentId and instance-date columns are
				// excluded, so the child is a single, non-recurring copy.
				if (dModified != null)
				{
					foreach (string sKey in dModified.Keys)
					{
						if (!sKey.Equals("autoid", StringComparison.InvariantCultureIgnoreCase) &&
							!sKey.Equals("rrule", StringComparison.InvariantCultureIgnoreCase) &&
							!sKey.Equals("exceptionDates", StringComparison.InvariantCultureIgnoreCase) &&
							!sKey.Equals("parentId", StringComparison.InvariantCultureIgnoreCase) &&
							!sKey.Equals("firstInstanceDate", StringComparison.InvariantCultureIgnoreCase) &&
							!sKey.Equals("lastInstanceDate", StringComparison.InvariantCultureIgnoreCase) &&
							!dValues.ContainsKey(sKey))
						{
							dValues[sKey] = dModified[sKey];
						}
					}
				}

				Log.d(TAG, $"MoveEvent() moving event to {dtStartTime.ToString("yyyy-MM-dd HH:mm:ss")}");

				// The old internal events are removed before the update, and CreateInternalEvent
				// then builds fresh ones for the new time.
				if (lEventID != 0)
				{
					//clear out the old internal event before we update the record
					InternalEvents.DeleteRecordByEventID(lEventID);
					Events.UpdateRecord(lEventID, dValues);
				}
				else
				{
					lEventID = Events.AddRecord(dValues);
				}

				//add a new internal event for the instance on the new date
				CreateInternalEvent(lEventID, DateTime.MinValue, dtEndTime != DateTime.MinValue ? dtEndTime.AddDays(1) : DateTime.MinValue);
			}
			else
			{
				Log.d(TAG, $"MoveEvent() failed to find event");
			}

			return lEventID;
		}
		
		/// <summary>
		/// Reassigns, in every table that implements IUserIDField and names a non-blank user
		/// column, all rows whose user column equals lUserIDSource. Each table's modified column,
		/// if any, gets the same UTC time. Internal events are not touched here.
		/// </summary>
		public void ReassignRecords(long lUserIDSource, long lUserIDTarget)
		{
			Dictionary<string, object> dChanges = new Dictionary<string, object>();

			DateTime dtNow = DateTime.UtcNow;

			foreach (BaseTable iTable in Tables)
			{
				if (iTable is IUserIDField)
				{
					string sUserIDField = ((IUserIDField)iTable).GetUserIDField();
					if (!string.IsNullOrWhiteSpace(sUserIDField))
					{
						dChanges.Clear();
						
						dChanges[sUserIDField] = lUserIDTarget;
						if (!string.IsNullOrWhiteSpace(iTable.GetModifiedField()))
							dChanges[iTable.GetModifiedField()] = BaseTable.ToDateTime(dtNow, true);

						iTable.UpdateRecords(sUserIDField + "=?", new string[] { lUserIDSource.ToString() }, dChanges);
					}
				}
			}
		}

		/// <summary>
		/// Same reassignment, limited to the selected tables. Internal events are cleared
		/// afterwards when events were reassigned, since they are derived from event rows.
		/// </summary>
		public void ReassignRecords(long lUserIDSource, long lUserIDTarget, bool bContacts, bool bEvents, bool bTasks, bool bMemos, bool bHistories, bool bExpenses, bool bDeals)
		{
			Dictionary<string, object> dChanges = new Dictionary<string, object>();

			DateTime dtNow = DateTime.UtcNow;

			List<BaseTable> lsModTables = new List<BaseTable>();

			if (bContacts)
				lsModTables.Add(Contacts);
			if (bEvents)
				lsModTables.Add(Events);
			if (bTasks)
				lsModTables.Add(Tasks);
			if (bMemos)
				lsModTables.Add(Memos);
			if (bHistories)
				lsModTables.Add(Histories);
			if (bExpenses)
				lsModTables.Add(Expenses);
			if (bDeals)
				lsModTables.Add(Deals);

			foreach (BaseTable iTable in lsModTables)
			{
				if (iTable is IUserIDField)
				{
					string sUserIDField = ((IUserIDField)iTable).GetUserIDField();
					if (!string.IsNullOrWhiteSpace(sUserIDField))
					{
						dChanges.Clear();

						dChanges[sUserIDField] = lUserIDTarget;
						if (!string.IsNullOrWhiteSpace(iTable.GetModifiedField()))
							dChanges[iTable.GetModifiedField()] = BaseTable.ToDateTime(dtNow, true);

						iTable.UpdateRecords(sUserIDField + "=?", new string[] { lUserIDSource.ToString() }, dChanges);
					}
				}
			}

			if (bEvents)
				ClearInternalEvents();
		}

		/// <summary>
		/// Deletes, in every table that implements IUserIDField with a non-blank user column, all
		/// rows belonging to lUserID; no modified time is written.
		/// </summary>
		public void DeleteRecordsForUser(long lUserID)
        {
			foreach(BaseTable iTable in Tables)
            {
				if (iTable is IUserIDField)
				{
					string sUserIDField = ((IUserIDField)iTable).GetUserIDField();
					if (!string.IsNullOrWhiteSpace(sUserIDField))
					{
						iTable.DeleteRecords(sUserIDField + "=?", new string[] { lUserID.ToString() });
					}
				}
			}
        }

		/// <summary>
		/// A null or empty password is returned unchanged rather than hashed. Otherwise the 4 salt
		/// bytes, in BitConverter order, come before the UTF-16LE password bytes, and the SHA-256
		/// digest of 32 bytes is returned as a 44-character Base64 string. For example, "ab" hashes
		/// 4 + 4 = 8 bytes, and the same password and salt always give the same result.
		/// </summary>
		public static string HashPassword(string sPassword, int salt)
        {
			if (string.IsNullOrEmpty(sPassword))
				return sPassword;

			SHA256Managed hasher = new SHA256Managed();

			byte[] saltBytes = BitConverter.GetBytes(salt);

			/* the byte arrays are concatenated manually below
			 * for the hash lookup to match android, we should match that they convert password to byte[] in little endian
			 * but using UTF-16LE (as of Java 8)
			 * C# UTF-16LE is the same as Unicode (not UTF-16 that sends a BOM though)
			*/
			byte[] baPasswordData = Encoding.Unicode.GetBytes(sPassword);
			byte[] saltedData = new byte[baPasswordData.Length + saltBytes.Length];
			saltBytes.CopyTo(saltedData, 0);
			baPasswordData.CopyTo(saltedData, saltBytes.Length);

			return Convert.ToBase64String(hasher.ComputeHash(saltedData));
		}

		/// <summary>
		/// Four random bytes become an Int32, and masking with int.MaxValue clears the sign bit, so
		/// the salt lies between 0 and int.MaxValue inclusive.
		/// </summary>
		public static int GenerateSalt()
        {
			byte[] baSalt = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(baSalt);
			return BitConverter.ToInt32(baSalt, 0) & int.MaxValue;
        }

		/// <summary>
		/// A blank path counts as supported. A path starting with a backslash (a UNC or
		/// root-relative path) is not supported. A drive-letter path is supported only if the first
		/// drive whose root it starts with is a fixed drive. Anything else, including a relative
		/// path, "C:" alone or an unknown drive letter, returns false.
		/// </summary>
		public static bool IsPathWALSupported(string sPath)
        {
			if (string.IsNullOrWhiteSpace(sPath))
				return true;

			bool bFileLocationOk = false;
			if (sPath.StartsWith(@"\"))
			{
				bFileLocationOk = false; // network drive
			}
			else if (sPath.Length > 2 && sPath[1] == ':') // drive:\ but not \\server
			{
				foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
				{
					if (sPath.StartsWith(driveInfo.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						if (driveInfo.DriveType == DriveType.Fixed)
							bFileLocationOk = true;
						else
							bFileLocationOk = false;
						break;
					}
				}
			}

			return bFileLocationOk;
		}

		/// <summary>
		/// Backed by the Preferences row named "sharedDatabase"; only value_int 1 means true, and a
		/// missing row reads as false. The setter writes only when the value changes, so setting
		/// false with no row writes nothing, while setting true inserts the row.
		/// </summary>
		public bool IsSharedDatabase
        {
			get
            {
				long lIsShared = 0;
				using (DataTable tList = Preferences.GetRecords("name=?", new string[] { "sharedDatabase" }))
				{
					if (tList.Rows.Count > 0)
					{
						lIsShared = (long)tList.Rows[0]["value_int"];
					}
				}
				return lIsShared == 1;
			}
            set
            {
				long lAutoID = 0;
				long lCurrentValue = 0;
				long lNewValue = (value == true ? 1 : 0);
				using (DataTable tList = Preferences.GetRecords("name=?", new string[] { "sharedDatabase" }))
                {
					if (tList.Rows.Count > 0)
                    {
						lCurrentValue = (long)tList.Rows[0]["value_int"];
						lAutoID = (long)tList.Rows[0][Preferences.Fields.ID];
					}
                }

				if (lCurrentValue != lNewValue)
                {
					Dictionary<string, object> dChanges = new Dictionary<string, object>();
					dChanges["value_int"] = lNewValue;

					if (lAutoID <= 0)
                    {
						dChanges["name"] = "sharedDatabase";
						Preferences.AddRecord(dChanges);
                    }
					else
                    {
						Preferences.UpdateRecord(lAutoID, dChanges);
					}
                }
            }
        }

        /// <summary>
        /// Passes 0 in place of a record ID, giving listeners only the table name.
        /// </summary>
        public void SendTableChanged(string sTable)
        {
            if (this.RecordChanged != null)
				this.RecordChanged(this, new RecordChangedArgs(sTable, 0));
		}

		/// <summary>
		/// Is this a MultiUser DB?
		/// </summary>
		public bool IsMultiUserDB
        {
			// A missing row or a null result reads as false; only value_int 1 counts as true.
			get
            {
				bool bRet = false;
				using (DataTable tList = Preferences.GetRecords("name=?", new string[] { "multiUserEnabled" }))
				{
					if (tList != null && tList.Rows.Count > 0)
					{
						bRet = (long)tList.Rows[0]["value_int"] == 1;
					}
				}
				return bRet;
			}
        }


		/// <summary>
		/// The preference flag is set after the build finishes, even if some contacts failed and
		/// were only logged.
		/// </summary>
		public void AddBirthdaysToInternalEvents()
        {
			AddBirthdayAnniversaryToInternalEvents(BaseTable.RecordType.Birthday);
			App.Prefs.Events.BirthdaysBuilt = true;
		}

		public void AddAnniversariesToInternalEvents()
        {
			AddBirthdayAnniversaryToInternalEvents(BaseTable.RecordType.Anniversary);
			App.Prefs.Events.AnniversariesBuilt = true;
		}

		/// <summary>
		/// Passing contact ID 0 builds events for every matching contact.
		/// </summary>
		public void AddBirthdayAnniversaryToInternalEvents(BaseTable.RecordType recordType)
        {
			AddBirthdayAnniversaryToInternalEvents(0, recordType);
        }

		/// <summary>
		/// Creates one internal event for each undeleted contact that has a birthday or
		/// anniversary, or for a single contact when lContactID is above 0. Any other record type
		/// returns at once.
		/// </summary>
		public void AddBirthdayAnniversaryToInternalEvents(long lContactID, BaseTable.RecordType recordType)
		{
			if (recordType != BaseTable.RecordType.Birthday && recordType != BaseTable.RecordType.Anniversary)
				return;

			Log.d(TAG, $"AddBirthdayAnniversaryToInternalEvents() ({recordType.ToString()}) START");

			DateTime dtThis = DateTime.Now;
			DateTime dtStart = new DateTime(dtThis.Year, dtThis.Month, dtThis.Day, 0, 0, 0, 0, DateTimeKind.Local);
			DateTime dtNextYear = DateTime.MinValue;
			DateTime dtBirthdayOrAnniversary = DateTime.MinValue;

			string sWhere = null;
			List<string> lsValues = new List<string>();

			long lReminder = -1;
			string sCategory = null;
			Color cCategoryColor = Colors.White;

			Dictionary<string, Color> dColorCategories = new Dictionary<string, Color>();
			
			int nOpenTransactions = 0;
			bool bTransactionOpen = false;


			Log.d(TAG, "Getting categories");
			//read all categories so we can add color information
			using (DataTable tList = Categories.GetRecords())
			{
				// Categories are mapped by upper-case name to a color: a color index of 0 or above
				// picks an entry from Categories.Colors, and otherwise the stored color string is
				// converted.
				if (tList != null && tList.Rows.Count > 0)
				{
					foreach (DataRow dr in tList.Rows)
					{
						Int64 lColorIndex = (Int64)dr[Categories.Fields.COL_COLORINDEX];
						if (lColorIndex >= 0)
							cCategoryColor = Categories.Colors[lColorIndex];
						else
							cCategoryColor = Categories.ToColor(dr[Categories.Fields.COL_COLOR] as string);
						dColorCategories[(dr[Categories.Fields.COL_CATEGORY] as string).ToUpper()] = cCategoryColor;
					}
				}
			}

			Log.d(TAG, "Building query");
			//start one or two years back, depending on the time of year
			dtStart = dtStart.AddYears(dtThis.Month >= 7 ? -2 : -1);
			//find the most recent leap year, so the 29th of Feb has a valid date
			dtNextYear = dtStart;
			// This walks back to the nearest leap year at or before the start year, so that 29
			// February can be given a valid date below.
			while (DateTime.IsLeapYear(dtNextYear.Year) == false)
				dtNextYear = dtNextYear.AddYears(-1);
			
			dtNextYear = new DateTime(dtNextYear.Year, dtStart.Month, dtStart.Day, 0, 0, 0, 0, DateTimeKind.Local);

			if (recordType == BaseTable.RecordType.Birthday)
			{
				sWhere = "birthday NOT NULL AND length(birthday)>0 AND clxdeleted=?";
				lsValues.Add("0");

				sCategory = App.GetString("Birthday");
				lReminder = App.Prefs.Events.BirthdayReminder;
			}
			else
			{
				sWhere = "anniversary NOT NULL AND length(anniversary)>0 AND clxdeleted=?";
				lsValues.Add("0");

				sCategory = App.GetString("Anniversary");
				lReminder = App.Prefs.Events.AnniversaryReminder;
			}

			// The category is created if it does not exist, and its color is cached under the same
			// upper-case key.
			if (!dColorCategories.ContainsKey(sCategory.ToUpper()))
            {
				Categories.CreateCategory(sCategory);
				cCategoryColor = Categories.GetCategoryColor(sCategory);
				dColorCategories[sCategory.ToUpper()] = cCategoryColor;
            }
			else
            {
				cCategoryColor = dColorCategories[sCategory.ToUpper()];
			}

			// Adding an autoid filter narrows the query to the one contact.
			if (lContactID > 0)
            {
				sWhere = sWhere + " AND autoid=?";
				lsValues.Add(lContactID.ToString());
			}

			Log.d(TAG, "Getting contacts");
			//We will select all contacts with a reminder type birthday/anniversary

			string[] saColumns = new string[] { "autoid", "fullName", "private", "birthday", "anniversary", "clxcategory" };
			using (DataTable tList = Contacts.GetRecords(saColumns, sWhere, lsValues.ToArray(), null))
			{
				if (tList != null && tList.Rows.Count > 0)
				{
					foreach(DataRow dr in tList.Rows)
					{
						string sTheContact = null;
						string sBorA = null;
						try
						{
							long lTheContactID = (Int64)dr["autoid"];
							sTheContact = dr["fullName"] as string;
							bool bPrivate = (Int64)dr["private"] == 1;

							sBorA = null;

							//Start with the birthday/anniversary field
							string sBilling = null;
							if (recordType == BaseTable.RecordType.Birthday)
							{
								sBorA = dr["birthday"] as string;
							}
							else
                            {
								sBorA = dr["anniversary"] as string;
							}
							sBilling = dr["clxcategory"] as string;

							// Rows with no categories still pass through NormalizeList before the
							// Contains check. The birthday or anniversary category is appended
							// only when its name is not already a substring of the list.
							sBilling = BaseTable.NormalizeList(sBilling);

							//Add to the category list if not already included
							if (!sBilling.Contains(sCategory))
							{
								//keep the list normalized with commas on each end
								sBilling += sCategory;
								sBilling = BaseTable.NormalizeList(sBilling);
							}

							// Rows whose converted date is 1 January 1900 are skipped.
							// dtBirthdayOrAnniversary keeps the real date, while dtInternalDate
							// may be moved into the start year.
							DateTime dtInternalDate = Contacts.ConvertBirthdayAnniversary(sBorA);
							//skip past contacts (dtBirthdayOrAnniversary = 1900-1-1)
							if (dtInternalDate.Year == 1900 && dtInternalDate.Month == 1 && dtInternalDate.Day == 1)
								continue;

							//save the actual date
							dtBirthdayOrAnniversary = dtInternalDate;

							//events in the past are based off of the start year
							if (dtInternalDate.Year < dtStart.Year)
							{
								// Dates before the start year are moved into it; for example, a
								// birthday in 1980 becomes the same day in the start year, and 29
								// February goes to the leap year found above.
								if (dtInternalDate.Month == 2 && dtInternalDate.Day == 29)
								{
									//the 29th of Feb only exists in a leap year, so use the leap year found above
									dtInternalDate = new DateTime(dtNextYear.Year, dtInternalDate.Month, dtInternalDate.Day, dtInternalDate.Hour, dtInternalDate.Minute, dtInternalDate.Second, dtInternalDate.Millisecond, dtInternalDate.Kind);
								}
								else
								{
									dtInternalDate = new DateTime(dtStart.Year, dtInternalDate.Month, dtInternalDate.Day, dtInternalDate.Hour, dtInternalDate.Minute, dtInternalDate.Second, dtInternalDate.Millisecond, dtInternalDate.Kind);
								}
							}

							// Contacts with a blank full name get no internal event.
							if (!string.IsNullOrWhiteSpace(sTheContact))
							{
								//if we haven't started, start a transaction
								if (!bTransactionOpen)
                                {
									BeginTransaction();
									bTransactionOpen = true;
								}

								nOpenTransactions++;

								AddBirthdayAnniversaryInternalEvent(lTheContactID, sTheContact, dtInternalDate,
												recordType, bPrivate, sBilling, cCategoryColor, lReminder, dtBirthdayOrAnniversary);

								//commit every 100 records to keep the memory use down
								if (nOpenTransactions > 100)
								{
									CommitTransaction();
									bTransactionOpen = false;
									nOpenTransactions = 0;
								}
							}
						}
						catch (Exception ex)
                        {
							// A failing contact is logged and skipped. The open transaction is not
							// rolled back, so events already added in it are still committed
							// later.
							Log.e(TAG, $"AddBirthdayAnniversaryToInternalEvents() failed for contact: {sTheContact} [{sBorA}]", ex);
						}
					}
				}
			}

			// This commits the events added since the last batch commit, if any.
			if (bTransactionOpen)
				CommitTransaction();

			Log.d(TAG, $"AddBirthdayAnniversaryToInternalEvents() ({recordType.ToString()}) END");
		}
	}
}
