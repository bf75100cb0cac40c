/*
 * Maps the users table onto the shared table base class and adds user-related helpers on top of
 * it. A static helper builds SQL WHERE fragments with ? placeholders that limit other tables'
 * queries by owning user and by a private flag, appending each argument in placeholder order.
 * Login checks find rows by name and compare the stored salted hash. An id/name cache guarded by
 * one lock is refilled in bulk from the table on any miss. The delete and update overrides empty
 * it so that later lookups reload.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Windows;

namespace QuaviRex.Database
{
    public class Users : BaseTable
    {
        private const string TAG = "Users";

        /// <summary>
        /// Column order here matches ALL_FIELDS and the COL_ indexes below; all three must change
        /// together.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS users(" +
                 "_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
                 "name TEXT DEFAULT '', " +
                 "password TEXT DEFAULT '', " +
                 "modifiedHH INTEGER DEFAULT 0, " +
                 "createDate INTEGER DEFAULT 0," +
                 "lastLogon INTEGER DEFAULT 0," +
                 "salt INTEGER DEFAULT 0, " +
                 "userLevel INTEGER DEFAULT 0, " +
                 "lastPing INTEGER DEFAULT 0, " +
                 "lastIP TEXT DEFAULT '')";
        public const string TABLE_NAME = "users";

        public const RecordType Type = RecordType.User;

        #region Fields
        public class Fields
        {
            public const string ID = "_id";
            public const string NAME = "name";
            public const string PASSWORD = "password";
            public const string MODIFIED_HH = "modifiedHH";
            public const string CREATEDATE = "createDate";
            public const string LAST_LOGON = "lastLogon";
            public const string SALT = "salt";
            public const string USER_LEVEL = "userLevel";
            public const string LAST_PING = "lastPing";
            public const string LAST_IP = "lastIP";

            /// <summary>
            /// Zero-based row positions that follow ALL_FIELDS; CheckUsernameAndPassword reads rows
            /// by these indexes, so reordering columns breaks it.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_NAME = 1;
            public const short COL_PASSWORD = 2;
            public const short COL_MODIFIED_HH = 3;
            public const short COL_CREATEDATE = 4;
            public const short COL_LAST_LOGON = 5;
            public const short COL_SALT = 6;
            public const short COL_USER_LEVEL = 7;
            public const short COL_LAST_PING = 8;
            public const short COL_LAST_IP = 9;// String

            public static readonly string[] ALL_FIELDS = new string[]
            {
                ID,
                NAME, 
                PASSWORD, 
                MODIFIED_HH, 
                CREATEDATE, 
                LAST_LOGON,
                SALT,
                USER_LEVEL,
                LAST_PING,
                LAST_IP
            };
        }

        #endregion

        #region Overrides

        public override string GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public override string GetTableName()
        {
            return TABLE_NAME;
        }

        public override string GetTag()
        {
            return TAG;
        }

        public override string[] GetFields()
        {
            return Fields.ALL_FIELDS;
        }

        public override string GetIDField()
        {
            return Fields.ID;
        }

        public override RecordType GetRecordType()
        {
            return RecordType.User;
        }

        public override string GetModifiedField()
        {
            return Fields.MODIFIED_HH;
        }

        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            // Don't allow deleting a user for now.
            return null;
        }

        #endregion

        /// <summary>
        /// Stored as a plain integer in the userLevel column; the numbers have gaps, and any stored
        /// value converts through Enum.ToObject even if it names no member.
        /// </summary>
        public enum UserLevel : int
        {
            Master = 0,
            Full = 2,
            Limited = 5,
            ReadOnly = 9
        }

        // Keep track of users so that we don't have to keep querying.
        private object UserMapLock = new object();
        /// <summary>
        /// Two views of the same id/name pairs, always filled and cleared together under
        /// UserMapLock; names in UserNameToID are upper-cased keys.
        /// </summary>
        private Dictionary<long, string> UserIDToName = new Dictionary<long, string>();
        private Dictionary<string, long> UserNameToID = new Dictionary<string, long>();

        public Users(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        protected override string FieldCategories
        {
            get { return null; }
        }

        protected override string FieldCategory
        {
            get { return null; }
        }

        public string GetCategoryField()
        {
            return null;
        }

        public string GetMultiCategoryField()
        {
            return null;
        }

        /// <summary>
        /// Single-id form: the id becomes its decimal text, so 5 acts exactly like the list "5".
        /// </summary>
        public static void AddUserFilterToQuery(long lID, string sUserIDFieldName, string sMultiUserIDFieldName, string sPrivateFieldName, long lCurrentUserID, bool bUseMultiUserID, ref string sSelection, ref List<string> listArgs)
        {
            AddUserFilterToQuery(lID.ToString(), sUserIDFieldName, sMultiUserIDFieldName, sPrivateFieldName, lCurrentUserID, bUseMultiUserID, ref sSelection, ref listArgs);
        }

        /// <summary>
        /// Appends to sSelection and listArgs in step: every ? added here gets its value added to
        /// listArgs in the same order. Any ? already in sSelection must have its values in listArgs
        /// before the call, because the old selection stays first. Example with list "3", user
        /// field u, multi field m and multi on gives "m LIKE ? OR u=?" with args "%;3-%" and "3".
        /// </summary>
        public static void AddUserFilterToQuery(string sUserFilterIdList, string sUserIDFieldName, string sMultiUserIDFieldName, string sPrivateFieldName, long lCurrentUserID, bool bUseMultiUserID, ref string sSelection, ref List<string> listArgs)
        {
            string sUserFilter = "";
            string sPrivateFilter = "";
            List<string> UserFilterIDStrings = null;

            // Done before the early return so the caller always gets a usable list back, even when
            // nothing is added.
            if (listArgs == null)
            {
                listArgs = new List<string>();
            }

            if (string.IsNullOrWhiteSpace(sUserFilterIdList))
            {
				// Nothing to do.
                return;
            }

            // Without a multi-user column there is nothing to match with LIKE, so only the plain
            // user-id test is built.
            if (string.IsNullOrWhiteSpace(sMultiUserIDFieldName))
            {
                bUseMultiUserID = false;
            }

            // NOTE: '*' means the filter chooses '** All **'
            if (!string.Equals(sUserFilterIdList, "*"))
            {
                // Blank entries from the split are skipped below, so "3;;4" yields two tests.
                UserFilterIDStrings = ToList(sUserFilterIdList, ';');
                if (UserFilterIDStrings != null && UserFilterIDStrings.Count > 0)
                {
                    foreach (string sUserFilterID in UserFilterIDStrings)
                    {
                        if (!string.IsNullOrWhiteSpace(sUserFilterID))
                        {
                            if (sUserFilter.Length > 0)
                            {
                                sUserFilter += " OR ";
                            }

                            if (bUseMultiUserID)
                            {
                                sUserFilter += (sMultiUserIDFieldName + " LIKE ?");
                                // Matches the id between a ';' and a '-' in the multi-user text,
                                // so id 3 does not match an entry that begins with 31.
                                listArgs.Add("%;" + sUserFilterID + "-%");
                                sUserFilter += " OR ";
                            }

                            // Id 0 with multi on is narrowed to rows whose multi-user text is
                            // empty, so rows that name other users there are not pulled in by
                            // owner 0. Example: list "0" gives "m LIKE ? OR (u=? AND length(m)=0)"
                            // with args "%;0-%" and "0".
                            if (bUseMultiUserID && !string.IsNullOrWhiteSpace(sMultiUserIDFieldName) && sUserFilterID.Equals("0"))
                            {
                                sUserFilter += ("(" + sUserIDFieldName + "=? AND length(" + sMultiUserIDFieldName + ")=0)");
                                listArgs.Add(sUserFilterID);
                            }
                            else
                            {
                                sUserFilter += (sUserIDFieldName + "=?");
                                listArgs.Add(sUserFilterID);
                            }
                        }
                    }
                }

                if (sUserFilter.Length == 0)
                {
                    // We know that no records can be returned if filtered by
                    // non-existing user ids.
                    sUserFilter = (sUserIDFieldName + "=?");
                    listArgs.Add("0");
                }
            }

            // The private test is added even for '*', so non-private rows always pass and private
            // ones pass only through the branch below.
            if (!string.IsNullOrWhiteSpace(sPrivateFieldName))
			{
				// Add private check to filter.
				sPrivateFilter = sPrivateFieldName + "=?";
				listArgs.Add("0");
				if (lCurrentUserID > 0)
				{
					// Each id in the list is compared whole, so "12;3" does not count as
					// containing user 1 or 2. Private records of the current user, and private
					// records owned by user 0, are let through only when the current user is
					// selected or '*' is chosen.
					if (string.Equals(sUserFilterIdList, "*") || (UserFilterIDStrings != null && UserFilterIDStrings.Exists(s => s != null && s.Trim() == lCurrentUserID.ToString())))
					{
						// Three placeholders, filled in order by "1", the current user id and "0".
						sPrivateFilter += (" OR (" + sPrivateFieldName + "=? AND (" + sUserIDFieldName + "=? OR " + sUserIDFieldName + "=?))");
						listArgs.Add("1");
						listArgs.Add(lCurrentUserID.ToString());
						listArgs.Add("0");
					}
				}
			}

            // With '*' sUserFilter stays empty and only the private filter is joined.
            if (!string.IsNullOrWhiteSpace(sUserFilter))
            {
                if (string.IsNullOrWhiteSpace(sSelection))
                {
                    sSelection = sUserFilter;
                }
                else
                {
                    // Each part is wrapped in parentheses so an OR inside one part cannot leak
                    // into the AND. Example: "a=?" with user filter "u=?" becomes "(a=?) AND
                    // (u=?)", and a private filter then wraps that whole string again.
                    sSelection = "(" + sSelection + ") AND ("
                            + sUserFilter + ")";
                }
            }

            if (!string.IsNullOrWhiteSpace(sPrivateFilter))
			{
				if (string.IsNullOrWhiteSpace(sSelection))
				{
					sSelection = sPrivateFilter;
				}
				else
				{
					sSelection = "(" + sSelection + ") AND (" + sPrivateFilter + ")";
				}
			}
		}

        /// <summary>
        /// Convenience form that discards the out values and reports only whether the login
        /// matched.
        /// </summary>
        public bool CheckUsernameAndPassword(string sUsername, string sPassword)
        {
            long lUserID;
            string sUsernameInDB;
            DateTime dtLastLogin;
            UserLevel userLevel;
            return CheckUsernameAndPassword(sUsername, sPassword, out lUserID, out sUsernameInDB, out dtLastLogin, out userLevel);
        }

        /// <summary>
        /// Out values start as defaults and are set only from a matching row; a last logon of 0
        /// leaves dtLastLogin at DateTime.MinValue.
        /// </summary>
        public bool CheckUsernameAndPassword(string sUsername, string sPassword, out long lUserID, out string sUsernameInDB, out DateTime dtLastLogin, out UserLevel userLevel)
        {
            bool bSuccess = false;
            lUserID = 0;
            sUsernameInDB = null;
            dtLastLogin = DateTime.MinValue;
            userLevel = UserLevel.Master;
            // Wildcards in the typed name are escaped so LIKE compares the name as literal text
            // rather than as a pattern.
            using (DataTable dataTable = App.DB.Users.GetRecords(Fields.NAME + " LIKE ? ESCAPE '\\'", new string[]
                {
                    EscapeLikeWildcards(sUsername)
                }
            ))
            {
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Several rows can match the name; they are tried in turn and the first whose
                    // password checks out wins.
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        if (dataRow != null)
						{
                            string sPasswordFromDB = dataRow[Fields.COL_PASSWORD] as string;
                            // The salt column is read as a 64-bit integer and narrowed to int
                            // before hashing.
                            int iSalt = (int)(long)dataRow[Fields.COL_SALT];

                            // The stored hash and the freshly computed one are compared without
                            // regard to letter case.
                            if (((string.IsNullOrWhiteSpace(sPasswordFromDB)) && (string.IsNullOrWhiteSpace(sPassword))) ||
                                 (string.Equals(sPasswordFromDB, Database.HashPassword(sPassword, iSalt), StringComparison.InvariantCultureIgnoreCase)))
							{
								bSuccess = true;
                                lUserID = (long)dataRow[Fields.COL_ID];
                                sUsernameInDB = dataRow[Fields.COL_NAME] as string;
                                userLevel = (UserLevel)Enum.ToObject(typeof(UserLevel), dataRow[Fields.COL_USER_LEVEL]);

                                long lLastLogin = (long)dataRow[Fields.COL_LAST_LOGON];
                                if (lLastLogin != 0)
                                {
                                    dtLastLogin = ToDateTime(lLastLogin);
                                }
                            }
                        }

                        if (bSuccess)
                        {
                            break;
                        }
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Backslash is doubled first so the escapes added for % and _ are not themselves doubled.
        /// Example: "a_b%" becomes "a\_b\%". Pairs with the ESCAPE '\' clause in the query.
        /// </summary>
        private static string EscapeLikeWildcards(string sValue)
        {
            if (sValue == null)
            {
                return null;
            }

            return sValue.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        /// <summary>
        /// Loads every user's name and id and only adds or overwrites entries; it never removes
        /// any, so removals rely on ClearCache.
        /// </summary>
        private void InitializeUserIDNameMaps()
        {
            lock (UserMapLock)
            {
                // Only the name and id columns are requested, in that order, which is why the loop
                // reads positions 0 and 1.
                using (DataTable dataTable = GetRecords(new string[] {Fields.NAME, Fields.ID}, null, null, null))
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        string sName = dataRow[0] as string;
                        long lID = (long)dataRow[1];
                        UserIDToName[lID] = sName;
                        sName = sName.ToUpper();
                        UserNameToID[sName] = lID;
                    }
                }
            }
        }

        /// <summary>
        /// A miss reloads the whole table once and then looks again; an id still absent after that
        /// returns null.
        /// </summary>
        public string GetUserName(long lUserID)
        {
            string sUserName = null;
            bool bQueryDB = false;
            lock (UserMapLock)
            {
                if (UserIDToName.Count == 0 || !UserIDToName.ContainsKey(lUserID))
                {
                    bQueryDB = true;
                }
            }

            // The lock is not held during the query, so two threads may reload at once; both only
            // write the same pairs.
            if (bQueryDB)
            {
                // This inits both maps.
                InitializeUserIDNameMaps();
            }

            lock (UserMapLock)
            {
                if (UserIDToName.ContainsKey(lUserID))
                {
                    sUserName = UserIDToName[lUserID];
                }
            }

            return sUserName;
        }

        /// <summary>
        /// Case-insensitive lookup because both the key and the stored names are upper-cased.
        /// Returns -1 for a blank name or a name still unknown after a reload.
        /// </summary>
        public long GetUserID(string sUserName)
        {
            if (string.IsNullOrWhiteSpace(sUserName))
            {
                return -1;
            }

            long userID = -1;
            sUserName = sUserName.ToUpper();
            bool bQueryDB = false;
            lock (UserMapLock)
            {
                if (UserIDToName.Count == 0 || !UserNameToID.ContainsKey(sUserName))
                {
                    // This could be a new user that has been added or we haven't
                    // initialized yet, so reinitialize.
                    bQueryDB = true;
                }
            }

            if (bQueryDB)
            {
                // This inits both maps.
                InitializeUserIDNameMaps();
            }

            lock (UserMapLock)
            {
                if (UserNameToID.ContainsKey(sUserName))
                {
                    userID = UserNameToID[sUserName];
                }
            }

            return userID;
        }

        /// <summary>
        /// Emptying both maps makes the next GetUserName or GetUserID call reload from the table.
        /// </summary>
        private void ClearCache()
        {
            lock (UserMapLock)
            {
                UserIDToName.Clear();
                UserNameToID.Clear();
            }
        }

        public override void DeleteRecord(long lID)
        {
            base.DeleteRecord(lID);
            ClearCache();
        }

        /// <summary>
        /// The cache is kept when nothing was deleted.
        /// </summary>
        public override int DeleteRecords(string sSelection, string[] sSelectionArgs)
        {
            int rows = base.DeleteRecords(sSelection, sSelectionArgs);
            if (rows > 0)
            {
                ClearCache();
            }
            return rows;
        }

        public override bool UpdateRecord(long lID, Dictionary<string, object> values)
        {
            // Cleared before the write so a later lookup cannot reuse a name or id that the update
            // changed.
            ClearCache();
            return base.UpdateRecord(lID, values);
        }

        public override bool UpdateRecord(long lID, Dictionary<string, object> values, int iMaxRetries)
        {
            ClearCache();
            return base.UpdateRecord(lID, values, iMaxRetries);
        }

        public override int UpdateRecords(string sSelection, string[] sSelectionArgs, Dictionary<string, object> values)
        {
            ClearCache();
            return base.UpdateRecords(sSelection, sSelectionArgs, values);
        }
    }

    public class ColumnInfo
    {
        public string ColumnName;
        public string FieldTypeAsString;
        public Type DataType;
        public object DefaultValue;
        public bool IsUnique;
        public bool AllowDBNull;
    }

    /// <summary>
    /// Pairs a user id with a notify flag; fields only, no behaviour.
    /// </summary>
    public class MultiUserOwnerInfo
	{
        public bool Notify;
        public long UserID;
	}
}
