/*
 * Describes the history table: its column names and their positions in ALL_FIELDS, the code enums
 * stored in its integer columns, and the SQL that creates the table and its indexes. It also
 * builds search filters, queries a contact's past actions, and creates test rows. Contacts are
 * linked through the contactIds and contactNames text columns, whose values are wrapped in
 * semicolons. Lookups of the form "does this contact have history" go through an in-memory map
 * from contact ID to history IDs. VerifyContactIDToHistoryIDCache rebuilds that map whenever a
 * row's modifiedHH is newer than the one the map was built from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace QuaviRex.Database
{
	/// <summary>
	/// The overrides below give BaseTable this table's name, columns, key, modified, create-date
	/// and deleted fields, and category fields, which the shared record methods use.
	/// </summary>
	public class Histories : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
	{
		private const String TAG = "Histories";


		/// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
		public enum FieldIndex
		{
		    /// <summary>
		    /// Each member holds a column position and not a field name: Notes reads the subject
		    /// column at 9, and Description reads the note column at 10.
		    /// </summary>
		    Notes = Fields.COL_SUBJECT,
		    Category = Fields.COL_MULTICATEGORY,
		    Type = Fields.COL_TYPE,
		    Result = Fields.COL_RESULT,
		    Date = Fields.COL_TIMESTAMP,
		    Duration = Fields.COL_DURATION,
		    Priority = Fields.COL_PRIORITY,
		    PriorityString = Fields.COL_PRIORITY_STRING,
		    Private = Fields.COL_PRIVATE,
		    LinkedName = Fields.COL_CONTACTNAMES,
		    LinkedID = Fields.COL_CONTACTIDS,
		    Location = Fields.COL_LOCATION,
		    Description = Fields.COL_NOTE,
		}

		/// <summary>
		/// The field names are the SQL column names, and they must match the names in CREATE_TABLE
		/// exactly.
		/// </summary>
		public class Fields
		{
			public const String RECORDTYPE = "recordType";
			public const String SELLAZA_DELETED = "clxdeleted";

			// IMPORTANT! Changing the values of these constants will CORRUPT your database and
			// cause you to lose data.
			public const String ID = "_id";
			public const String WIRELESSID = "wirelessID";
			public const String CATEGORY = "category";
			public const String MULTICATEGORY = "multiCategory";
			public const String MODIFIED_PC = "modifiedPC";
			public const String MODIFIED_HH = "modifiedHH";
			public const String TIMESTAMP = "timeStamp";
			public const String DURATION = "duration";
			public const String PRIVATE = "private";

			public const String SUBJECT = "subject";
			public const String TYPE = "type";
			public const String NOTE = "note";
			public const String CONTACTIDS = "contactIds";
			public const String CONTACTNAMES = "contactNames";
			public const String COMPANY = "company";
			public const String HASATTACHMENT = "hasAttachment";
			public const String PRIORITY = "priority";
			public const String PRIORITY_STRING = "priorityString";
			public const String LOCATION = "location";
			public const String LOCATION_LONGITUDE = "locLong";
			public const String LOCATION_LATITUDE = "locLat";
			public const String LOCATION_NAME = "locName";
			public const String LOCATION_COMPANY = "locCompany";
			public const String LOCATION_STREET = "locStreet";
			public const String LOCATION_CITY = "locCity";
			public const String LOCATION_STATE = "locState";
			public const String LOCATION_ZIP = "locZip";
			public const String LOCATION_COUNTRY = "locCountry";
			public const String LOCATION_MAPTYPE = "locMapType";
			public const String LOCATION_MAPFILE = "locMapFile";
			public const String LOCATION_MAPFILE_OTHER = "locMapFileOther";
			public const String NATIVEID = "nativeId";
			public const String SMSTHREADID = "smsThreadId";
			public const String SMSADDRESS = "smsAddress";
			public const String SMS_MMS_TYPE = "smsMmsType"; // See SMSMMSType.Type
			public const String CREATEDATE = "createDate";
			public const String RESULT = "result";
			public const String USERID = "userID";
			public const String EMAILID = "emailID";
			public const String MULTIUSERID = "multiUserID";

			/// <summary>
			/// Each name's position in this array must equal its COL_ constant. For example,
			/// SUBJECT is the tenth entry and COL_SUBJECT is 9, so adding or reordering a name
			/// means renumbering every COL_ constant after it.
			/// </summary>
			public static readonly String[] ALL_FIELDS = {
				ID,
				WIRELESSID,
				CATEGORY,
				MULTICATEGORY,
				MODIFIED_PC,
				MODIFIED_HH,
				TIMESTAMP,
				DURATION,
				PRIVATE,
				SUBJECT,
				NOTE,
				TYPE,
				CONTACTIDS,
				CONTACTNAMES,
				COMPANY,
				HASATTACHMENT,
				PRIORITY,
				PRIORITY_STRING,
				LOCATION,
				LOCATION_LONGITUDE,
				LOCATION_LATITUDE,
				LOCATION_NAME,
				LOCATION_COMPANY,
				LOCATION_STREET,
				LOCATION_CITY,
				LOCATION_STATE,
				LOCATION_ZIP,
				LOCATION_COUNTRY,
				LOCATION_MAPTYPE,
				LOCATION_MAPFILE,
				LOCATION_MAPFILE_OTHER,
				NATIVEID,
				SMSTHREADID,
				SMSADDRESS,
				SMS_MMS_TYPE,
				CREATEDATE,
				RESULT,
				USERID,
				EMAILID,
				MULTIUSERID
			};

			/// <summary>
			/// These positions index rows read with ALL_FIELDS, and FieldIndex is built from them.
			/// They cover the 40 entries from _id at 0 to multiUserID at 39.
			/// </summary>
			public const short COL_ID = 0;
			public const short COL_WIRELESSID = 1;
			public const short COL_CATEGORY = 2;
			public const short COL_MULTICATEGORY = 3;
			public const short COL_MODIFIED_PC = 4;
			public const short COL_MODIFIED_HH = 5;
			public const short COL_TIMESTAMP = 6;
			public const short COL_DURATION = 7;
			public const short COL_PRIVATE = 8;
			public const short COL_SUBJECT = 9;
			public const short COL_NOTE = 10;
			public const short COL_TYPE = 11;
			public const short COL_CONTACTIDS = 12;
			public const short COL_CONTACTNAMES = 13;
			public const short COL_COMPANY = 14;
			public const short COL_HASATTACHMENT = 15;
			public const short COL_PRIORITY = 16;
			public const short COL_PRIORITY_STRING = 17;
			public const short COL_LOCATION = 18;
			public const short COL_LOCATION_LONGITUDE = 19;
			public const short COL_LOCATION_LATITUDE = 20;
			public const short COL_LOCATION_NAME = 21;
			public const short COL_LOCATION_COMPANY = 22;
			public const short COL_LOCATION_STREET = 23;
			public const short COL_LOCATION_CITY = 24;
			public const short COL_LOCATION_STATE = 25;
			public const short COL_LOCATION_ZIP = 26;
			public const short COL_LOCATION_COUNTRY = 27;
			public const short COL_LOCATION_MAPTYPE = 28;
			public const short COL_LOCATION_MAPFILE = 29;
			public const short COL_LOCATION_MAPFILE_OTHER = 30;
			public const short COL_NATIVEID = 31;
			public const short COL_SMSTHREADID = 32;
			public const short COL_SMSADDRESS = 33;
			public const short COL_SMS_MMS_TYPE = 34;
			public const short COL_CREATEDATE = 35;
			public const short COL_RESULT = 36;
			public const short COL_USERID = 37;
			public const short COL_EMAILID = 38;
			public const short COL_MULTIUSERID = 39;
		}

		// IMPORTANT! Changing the values of these constants will CORRUPT the database and
		// cause the user to lose data!
		public enum HistoryType
		{
			Other = 0, // RecordType Remains History
			Event = 1,
			Task = 2,
			Call = 3,
			Email = 4,
			Note = 5,
			SMSMMS = 6,
			Opportunity = 7,
			BusinessProject = 8,
			Fax = 9,
			MeetingFollowUp = 10,	// offered by no result list yet
		};

		/// <summary>
		/// Stored as an integer in the result column; GetLastActionForContact compares against
		/// Completed (3) to leave out completed records.
		/// </summary>
		public enum HistoryResult
		{
			Unsupported = 0,
			Attempted = 1,
			Failed = 2,
			Completed = 3,
			LeftMessage = 4,
			Erased = 5,
			Received = 6,
			LetterSent = 7,
			Attachment = 8,
			AutoAttached = 9,
			Canceled = 10,
		};

		/// <summary>
		/// Stored in the smsMmsType column, whose default of 0 is None.
		/// </summary>
		public enum SMSMMSType
		{
			None = 0,
			SMS = 1,
			MMS = 2,
		};

		/// <summary>
		/// The defaults let an insert leave out any column, so AddRecord callers such as
		/// CreateTestRecords supply only the fields they set.
		/// </summary>
		public const String CREATE_TABLE = "CREATE TABLE IF NOT EXISTS history ("
			+ "_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, "
			+ "wirelessID TEXT DEFAULT '', "
			+ "subject TEXT DEFAULT '', "
			+ "type INTEGER DEFAULT 0, "
			+ "timeStamp INTEGER DEFAULT 0, "
			+ "duration INTEGER DEFAULT 0, "
			+ "category TEXT DEFAULT '', "
			+ "multiCategory TEXT DEFAULT '', "
			+ "modifiedPC INTEGER DEFAULT 0, "
			+ "modifiedHH INTEGER DEFAULT 0, "
			+ "private INTEGER DEFAULT 0, "
			+ "company TEXT DEFAULT '', "
			+ "note TEXT DEFAULT '', "
			+ "contactIds TEXT DEFAULT '', "
			+ "contactNames TEXT DEFAULT '', "
			+ "clxdeleted INTEGER DEFAULT 0, "
			+ "recordType INTEGER DEFAULT 7, "
			+ "hasAttachment INTEGER DEFAULT 0, "
			+ "priority INTEGER DEFAULT 2, "
			+ "priorityString TEXT DEFAULT '', "
			+ "location TEXT DEFAULT '', "
			+ "locLong REAL DEFAULT 0, "
			+ "locLat REAL DEFAULT 0, "
			+ "locName TEXT DEFAULT '', "
			+ "locCompany TEXT DEFAULT '', "
			+ "locStreet TEXT DEFAULT '', "
			+ "locCity TEXT DEFAULT '', "
			+ "locState TEXT DEFAULT '', "
			+ "locZip TEXT DEFAULT '', "
			+ "locCountry TEXT DEFAULT '', "
			+ "locMapType INTEGER DEFAULT 0, "
			+ "locMapFile TEXT DEFAULT '', "
			+ "locMapFileOther TEXT DEFAULT '', "
			+ "nativeId INTEGER DEFAULT 0, "
			+ "smsThreadId INTEGER DEFAULT 0, "
			+ "smsAddress TEXT DEFAULT '', "
			+ "smsMmsType INTEGER DEFAULT 0, "
			+ "createDate INTEGER DEFAULT 0, "
			+ "result INTEGER DEFAULT 0, "
			+ "userID INTEGER DEFAULT 0, "
			+ "emailID TEXT DEFAULT 0, "
			+ "multiUserID TEXT DEFAULT '' "
			+ ")";

		public const String TABLE_NAME = "history";
		
		/// <summary>
		/// Both statements use IF NOT EXISTS, so running them against an existing table is
		/// harmless; they reach BaseTable through the Indexes property.
		/// </summary>
		public const String INDEX_CREATEDATE = "CREATE INDEX IF NOT EXISTS IndexTasksCreateDate ON " + TABLE_NAME + " (createDate)";
		public const String INDEX_MODIFIEDHH = "CREATE INDEX IF NOT EXISTS IndexTasksModifiedHH ON " + TABLE_NAME + " (modifiedHH, _id)";

		public const RecordType Type = RecordType.History;

		// Cache
		private Dictionary<Int64, List<Int64>> ContactIDToHistoryIds = new Dictionary<Int64, List<Int64>>();
		/// <summary>
		/// Holds the largest modifiedHH among rows with non-blank contactIds, as seen at the last
		/// rebuild. The value 0 means the map must be rebuilt.
		/// </summary>
		private Int64 LastHistoryModifiedTimeForCache;
		private bool ContactIDToHistoryIDCacheLoaded;

		/// <summary>
		/// All queries go through dbConnection by way of BaseTable. The cache starts empty, so the
		/// first lookup builds it.
		/// </summary>
		public Histories(DbConnection dbConnection, Database db) : base(dbConnection, db)
		{
		}

		override public String GetCreateTable()
		{
			return CREATE_TABLE;
		}
		
		override public String GetTableName()
		{
			return TABLE_NAME;
		}
		
		override public String GetTag()
		{
			return TAG;
		}

		override public String[] GetFields()
		{
			return Fields.ALL_FIELDS;
		}

		override public String GetIDField()
		{
			return Fields.ID;
		}

		override public RecordType GetRecordType()
		{
			return RecordType.History;
		}

		override public String GetModifiedField()
		{
			return Fields.MODIFIED_HH;
		}

		override public String GetCreateDateField()
		{
			return Fields.CREATEDATE;
		}

		override public String GetDeletedField()
		{
			return Fields.SELLAZA_DELETED;
		}

		override protected String FieldCategories
		{
			get
			{
				return Fields.MULTICATEGORY;
			}
		}

		override protected String FieldCategory
		{
			get
			{
				return Fields.CATEGORY;
			}
		}

		/// <summary>
		/// Returns null with null args when the search text is null or empty, and then the category
		/// filter is ignored too. The arguments are added in the same order as the ? placeholders.
		/// For example, "ann" with SubjectNotes and filter {"-","Work"} gives "(subject LIKE ? OR
		/// contactNames LIKE ? OR note LIKE ?) AND (length(multiCategory)=0 OR multiCategory LIKE
		/// ?)" with args "%ann%", ";%ann%;", "%ann%", "%;Work;%".
		/// </summary>
		public static String BuildSearchSelection(Prefs.HistoryPrefs.SearchFieldOption searchFieldOption, String sSearchText, out List<String> listSelectionArgs, String[] sCategoryFilter)
		{
			if (String.IsNullOrEmpty(sSearchText))
			{
				listSelectionArgs = null;
				return null;
			}

			String sqlSelection = null;
			listSelectionArgs = new List<String>();
			// Subject, Notes
			//
			sqlSelection += "subject LIKE ?";
			// The ? placeholders carry the search text as arguments, so quotes in it never become
			// part of the SQL. Any % or _ it contains still act as LIKE wildcards.
			listSelectionArgs.Add("%" + sSearchText + "%");
			// Note- the FullName field of this table is terminated by a semicolons.
			//
			sqlSelection += " OR contactNames LIKE ?";
			// The pattern needs a semicolon at the very start and end of the stored value, which
			// matches the list form that contact names are saved in.
			listSelectionArgs.Add(";%" + sSearchText + "%;");
			if (searchFieldOption == Prefs.HistoryPrefs.SearchFieldOption.SubjectNotes)
			{
				sqlSelection += " OR note LIKE ?";
				listSelectionArgs.Add("%" + sSearchText + "%");
			}

			if (sCategoryFilter != null && sCategoryFilter.Length > 0)
			{
				// The search ORs are wrapped in brackets so the AND below applies to all of them
				// and not only to the last one.
				sqlSelection = "(" + sqlSelection + ") AND (";

				String sCategoryOrs = "";
				foreach (String sCategory in sCategoryFilter)
				{
					if (sCategoryOrs.Length > 0)
					{
						sCategoryOrs += " OR ";
					}

					// "-" selects rows with no categories and adds no argument. Every other name
					// must appear between semicolons in multiCategory.
					if (sCategory.Equals("-"))
					{
						sCategoryOrs += "length(" + Fields.MULTICATEGORY + ")=0";
					}
					else
					{
						sCategoryOrs += Fields.MULTICATEGORY + " LIKE ?";
						listSelectionArgs.Add("%;" + sCategory + ";%");

					}
				}
				sqlSelection += sCategoryOrs;
				sqlSelection += ")";
			}
			return sqlSelection;
		}

		// ICategory implementation

		public String GetCategoryField()
		{
			return Fields.CATEGORY;
		}

		public String GetMultiCategoryField()
		{
			return Fields.MULTICATEGORY;
		}

		/// <summary>
		/// Returns the history records of a contact with a time stamp in the past, newest first,
		/// or null if there are none.
		/// </summary>
		/// <param name="lContactID">ID of the contact.</param>
		/// <param name="bIncludeCompleted">true to include completed records, otherwise false.</param>
		/// <param name="sort">Not used. Default is None.</param>
		/// <param name="bSortAscending">Not used. Default is true.</param>
		/// <returns></returns>
		public DataTable GetLastActionForContact(long lContactID, bool bIncludeCompleted, Prefs.ContactsPrefs.SortByFollowupOption sort = Prefs.ContactsPrefs.SortByFollowupOption.None, bool bSortAscending = true)
		{
			String sqlSelection = null;
			List<string> listSelectionArgs = new List<String>();

			// The contact ID is matched between semicolons, so ID 5 matches ";5;12;" but not
			// ";15;". The check timeStamp != 0 drops rows whose time stamp was never set, which
			// would otherwise count as past.
			sqlSelection = Fields.CONTACTIDS + " LIKE ?" + " AND " + Fields.TIMESTAMP + " < ?" + " AND " + Fields.TIMESTAMP + " != ?";
			listSelectionArgs.Add("%;" + lContactID.ToString() + ";%");
			listSelectionArgs.Add(ToDateTime(DateTime.UtcNow, true).ToString());
			listSelectionArgs.Add("0");
			if (!bIncludeCompleted)
			{
				sqlSelection += " AND " + Fields.RESULT + "!=?";
				listSelectionArgs.Add(((int)HistoryResult.Completed).ToString());
			}

			String sqlSortOrder = Fields.TIMESTAMP + " DESC";

			DataTable dataTable = GetRecords(sqlSelection, listSelectionArgs.ToArray(), sqlSortOrder);
			// An empty table is disposed and replaced by null, so callers test for null instead of
			// counting rows. A null from GetRecords passes through unchanged.
			if (dataTable != null && dataTable.Rows.Count <= 0)
			{
				dataTable.Dispose();
				dataTable = null;
			}
			return dataTable;
		}

		// IUserIDFields implementation

		public String GetUserIDField()
		{
			return Fields.USERID;
		}

		public String GetMultiUserIDField()
		{
			return Fields.MULTIUSERID;
		}

		// IContactLinkFields implementation

		public String GetNotifyField()
		{
			// History events do not send AWeber notifications.
			return null;
		}

		public String GetMultiContactNamesField()
		{
			return Fields.CONTACTNAMES;
		}

		public String GetMultiContactIdsField()
		{
			return Fields.CONTACTIDS;
		}

		/// <summary>
		/// A new list is built on each read, so changes a caller makes to it never reach later
		/// callers.
		/// </summary>
		override public List<string> Indexes
		{
			get
			{
				return new List<string>(new string[] {
					INDEX_CREATEDATE,
					INDEX_MODIFIEDHH
				});
			}
		}

		/// <summary>
		/// Counts straight from the database, with no cache. Negative IDs return false without
		/// running a query.
		/// </summary>
		public bool HasContactHistoryOld(long lContactID)
		{
			bool bRet = false;

			if (lContactID >= 0)
			{
				String sqlSelection = Fields.CONTACTIDS + " LIKE ?";
				List<string> listSelectionArgs = new List<String>();
				listSelectionArgs.Add("%;" + lContactID.ToString() + ";%");
				int iCount = (int)App.DB.Histories.GetRecordCount(sqlSelection, listSelectionArgs.ToArray());
				bRet = iCount > 0;
			}

			return bRet;
		}

		public bool IsContactIDToHistoryIDCacheLoaded
		{
			get
			{
				return ContactIDToHistoryIDCacheLoaded;
			}
		}

		/// <summary>
		/// Every step runs under a lock on the map itself, which is the same object
		/// HasContactHistory and GetHistoryIdsByContact lock on.
		/// </summary>
		public void VerifyContactIDToHistoryIDCache()
		{
			lock (ContactIDToHistoryIds)
			{
				try
				{
					Int64 iLastHistoryModifiedTime = 0;
					// Reads the newest modifiedHH from the first row of a descending sort. An
					// empty table leaves the value at 0, which never causes an invalidation.
					using (System.Data.DataTable dataTable = GetRecords(new String[] { Fields.MODIFIED_HH }, null, null, Fields.MODIFIED_HH + " DESC", null, 1, 0))
					{
						if (dataTable != null && dataTable.Rows.Count > 0)
						{
							iLastHistoryModifiedTime = (Int64)dataTable.Rows[0][0];
						}
					}

					// If any row was modified after the last build, the map is dropped. For
					// example, a stored 1000 against a newest 1200 forces a full rebuild, while
					// 1000 against 1000 keeps the map.
					if (iLastHistoryModifiedTime > LastHistoryModifiedTimeForCache)
					{
						LastHistoryModifiedTimeForCache = 0;
						ContactIDToHistoryIds.Clear();
					}

					// The map is also rebuilt whenever it is empty. That includes a table with no
					// contact-linked rows, where every call reloads every row.
					if (LastHistoryModifiedTimeForCache == 0 || ContactIDToHistoryIds.Count == 0)
					{
						Log.d(TAG, "VerifyContactIDToHistoryIDCache() Building cache");
						ContactIDToHistoryIds.Clear();
						LastHistoryModifiedTimeForCache = 0;
						// The flag is cleared before loading and set again only after a full pass.
						// If loading throws, IsContactIDToHistoryIDCacheLoaded stays false.
						ContactIDToHistoryIDCacheLoaded = false;

						// Load from database.
						String[] aHistoryColumns = new String[] {
						Fields.ID,
						Fields.CONTACTIDS,
						Fields.MODIFIED_HH
					};
						using (System.Data.DataTable dataTable = GetRecords(aHistoryColumns, null, null, null))
						{
							if (dataTable != null && dataTable.Rows.Count > 0)
							{
								foreach (DataRow row in dataTable.Rows)
								{
									Int64 lHistoryID = (Int64)row[Fields.ID];
									String sContactIDs = row[Fields.CONTACTIDS] as String;
									Int64 lModifiedHH = (Int64)row[Fields.MODIFIED_HH];

									if (!String.IsNullOrWhiteSpace(sContactIDs))
									{
										// The stored stamp only counts rows that carry contact
										// IDs, so edits to unlinked rows do not raise it.
										if (lModifiedHH > LastHistoryModifiedTimeForCache)
										{
											LastHistoryModifiedTimeForCache = lModifiedHH;
										}

										// The semicolon-wrapped text, such as ";5;12;", becomes a
										// list of contact IDs. Each history ID is then appended
										// under each of those contacts.
										List<Int64> aContactIDs = BaseTable.ToList<Int64>(sContactIDs, ';');
										if (aContactIDs != null)
										{
											foreach (Int64 lContactID in aContactIDs)
											{
												// IDs of 0 or less are skipped. The same ID listed
												// twice in one row adds the history ID twice under
												// that contact.
												if (lContactID > 0)
												{
													List<Int64> aHistoryIDs = null;
													if (ContactIDToHistoryIds.ContainsKey(lContactID))
													{
														aHistoryIDs = ContactIDToHistoryIds[lContactID];
													}
													if (aHistoryIDs == null)
													{
														aHistoryIDs = new List<Int64>();
														ContactIDToHistoryIds[lContactID] = aHistoryIDs;
													}
													aHistoryIDs.Add(lHistoryID);
												}
											}
										}
									}
								}
							}
						}

						ContactIDToHistoryIDCacheLoaded = true;
					}
				}

				catch (Exception e)
				{
					// Errors are logged and swallowed, so callers carry on with whatever the map
					// held when the failure occurred, which may be partly built.
					Log.e(TAG, "VerifyContactIDToHistoryIDCache()", e);
				}
			}
		}

		/// <summary>
		/// Determines if a contact has a history for it.
		/// </summary>
		/// <param name="lContactID">Contact ID.</param>
		/// <returns>true if the Contact ID has history. false otherwise.</returns>
		public bool HasContactHistory(long lContactID)
		{
			bool bRet = false;

			VerifyContactIDToHistoryIDCache();
			// The map is read here under its lock, after the verify call has released it.
			lock (ContactIDToHistoryIds)
			{
				if (ContactIDToHistoryIds != null && ContactIDToHistoryIds.ContainsKey(lContactID))
				{
					List<Int64> aHistoryIDs = ContactIDToHistoryIds[lContactID];
					if (aHistoryIDs != null && aHistoryIDs.Count > 0)
					{
						bRet = true;
					}
				}
			}
			return bRet;
		}

		/// <summary>
		/// Gets the History items of the specified contact.
		/// </summary>
		/// <param name="lContactID">Contact ID.</param>
		/// <returns>List of HistoryIDs of the specified contact.</returns>
		public List<long> GetHistoryIdsByContact(long lContactID)
		{
			// Always returns a list, which is empty for an unknown contact. AddRange copies the
			// IDs, so the caller never holds the cached list itself.
			List<long> retIds = new List<long>();

			VerifyContactIDToHistoryIDCache();
			lock (ContactIDToHistoryIds)
			{
				if (ContactIDToHistoryIds != null && ContactIDToHistoryIds.ContainsKey(lContactID))
				{
					List<Int64> aHistoryIDs = ContactIDToHistoryIds[lContactID];
					if (aHistoryIDs != null && aHistoryIDs.Count > 0)
					{
						retIds.AddRange(aHistoryIDs);
					}
				}
			}

			return retIds;
		}

		/// <summary>
		/// After the base call, adds Event records linked to existing contacts, each named by
		/// fullName or, when that is empty, by companyName. With no contacts, no history rows are
		/// added.
		/// </summary>
		public override void CreateTestRecords(int iCount)
		{
			base.CreateTestRecords(iCount);

			List<long> aContactIDs = new List<long>();
			List<string> aContactNames = new List<string>();

			using (System.Data.DataTable dataTable = DB.Contacts.GetRecords(new String[] { "autoid", "fullName", "companyName" }, null, null, null))
			{
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					foreach (DataRow row in dataTable.Rows)
					{
						aContactIDs.Add((Int64)row["autoid"]);
						string s = row["fullName"] as string;
						if (string.IsNullOrEmpty(s))
						{
							s = row["companyName"] as string;
						}
						aContactNames.Add(s);
					}
				}
			}

			Random rand = new Random();
			int iNumRowsInCurrentTransaction = 0;
			DateTime dtNow = DateTime.Now;

			// The inner loop always runs through every contact before the outer test is checked
			// again. So the count rounds up to a multiple of the contact count: 10 requested with
			// 3 contacts gives 12 rows.
			for (int i = 0; i < iCount && aContactIDs.Count > 0; )
			{
				int iCountContacts = aContactIDs.Count;
				for (int iContact = 0; iContact < iCountContacts; iContact++)
				{
					long lContactID = aContactIDs[iContact];
					String sContactName = aContactNames[iContact];

					// Starts 120 days back and adds 0 to 117 days plus a random time of day, so
					// each time stamp falls between 120 days ago and just over 2 days ago.
					DateTime dt = dtNow.AddDays(-120);
					dt = dt.AddDays(rand.Next(118));
					dt = dt.AddHours(rand.Next(24));
					dt = dt.AddMinutes(rand.Next(60));
					dt = dt.AddSeconds(rand.Next(60));
					dt = dt.AddMilliseconds(rand.Next(1000));

					Dictionary<String, Object> createArgs = new Dictionary<string, object>();
					createArgs[Fields.SUBJECT] = "History " + (i + 1);
					createArgs[Fields.CONTACTIDS] = BaseTable.NormalizeList(lContactID.ToString());
					createArgs[Fields.CONTACTNAMES] = BaseTable.NormalizeList(sContactName);
					createArgs[Fields.NOTE] = "Test note";
					createArgs[Fields.TIMESTAMP] = ToDateTime(dt, true);
					createArgs[Fields.TYPE] = (long)HistoryType.Event;

					// All rows share one modifiedHH and createDate, taken once before the loop.
					createArgs[Fields.MODIFIED_HH] = ToDateTime(dtNow, true);
					createArgs[Fields.CREATEDATE] = ToDateTime(dtNow, true);

					// A transaction is committed once it holds 101 rows, and the next one opens
					// before the following insert. The final commit below closes the last partial
					// batch.
					if (iNumRowsInCurrentTransaction > 100)
					{
						CommitTransaction();
						iNumRowsInCurrentTransaction = 0;
					}
					if (iNumRowsInCurrentTransaction == 0)
					{
						BeginTransaction();
					}
					iNumRowsInCurrentTransaction++;
					AddRecord(createArgs);
					i++;
				}
			}
			if (iNumRowsInCurrentTransaction > 0)
			{
				CommitTransaction();
			}
		}

		public String GetPrivateField()
		{
			return Fields.PRIVATE;
		}
	}

}
