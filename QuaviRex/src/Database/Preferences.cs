/*
 * Reads a key-value preferences table in which each row has a name, a text value, an integer value
 * and a userID, with userID 0 marking a default shared by all users. GetPreferences loads every
 * row and splits the rows into defaults and the requested user's values. It hands both maps to a
 * Prefs object, either a new one or an existing one refilled through LoadPrefs. The single-value
 * getters query one name for one exact user id and otherwise return the caller's default.
 */
namespace QuaviRex.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    public class Preferences : BaseTable
    {
        private const string TAG = "Preferences";
        /// <summary>
        /// The table has no modified, create-date or deleted columns, which is why those getters
        /// below return null.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS preferences"
            + "(" + Fields.ID + " INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT"
            + ", " + Fields.NAME + " TEXT"
            + ", " + Fields.VALUE_STR + " TEXT"
            + ", " + Fields.VALUE_INT + " INTEGER DEFAULT 0"
            + ", " + Fields.USERID + " INTEGER DEFAULT 0"
            + ")";
        public const string TABLE_NAME = "preferences";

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
            return RecordType.Unknown;
        }

        public override string GetModifiedField()
        {
            return null;
        }

        public override string GetCreateDateField()
        {
            return null;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        public Preferences(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
            // nothing to do
        }

        public class Fields
        {
            public const string ID = "id";
            public const string NAME = "name";
            public const string VALUE_INT = "value_int";
            public const string VALUE_STR = "value_str";
            public const string USERID = "userID";

            /// <summary>
            /// Indices into rows selected with ALL_FIELDS; they follow that array's order, not the
            /// column order in CREATE_TABLE.
            /// </summary>
            public const short COL_PREFS_ID = 0;
            public const short COL_PREFS_NAME = 1;
            public const short COL_PREFS_VALUE_INT = 2;
            public const short COL_PREFS_VALUE_STR = 3;
            public const short COL_PREFS_USERID = 4;

            public static readonly string[] ALL_FIELDS = new String[] {
            ID,
            NAME,
            VALUE_INT,
            VALUE_STR,
            USERID
        };
        }

        /// <summary>
        /// Loads the defaults together with the values of App.CurrentUserID.
        /// </summary>
        public Prefs.Prefs GetPreferences(Prefs.Prefs prefsExisting = null)
        {
            return GetPreferences(prefsExisting, App.CurrentUserID);
        }


        public Prefs.Prefs GetPreferences(Prefs.Prefs prefsExisting, long lUserID)
        {
            Prefs.Prefs prefs = null;

            // Every row of the table is read; rows belonging to users other than lUserID and 0 are
            // dropped inside the loop.
            using (DataTable dataTable = GetRecords())
            {
                PrefValue prefValue = null;
                Dictionary<string, PrefValue> dictDefaultValues = new Dictionary<string, PrefValue>();
                Dictionary<string, PrefValue> dictUserValues = new Dictionary<string, PrefValue>();

                object value = null;
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        if (row != null)
                        {
                            prefValue = new PrefValue();
                            // Columns are read by position; the casts need id, name and userID to
                            // be non-null, since DBNull cannot be cast to long or string.
                            prefValue.ID = (long)row[0];
                            prefValue.Name = (string)row[1];

                            prefValue.UserID = (long)row[4];

                            value = row[3];
                            if (value != null && !(value is DBNull))
                            {
                                prefValue.ValueString = (string)value;
                            }

                            value = row[2];
                            if (value != null && !(value is DBNull))
                            {
                                prefValue.ValueInt = (long)value;
                            }

                            // Because 0 is checked first, a call with lUserID 0 puts every
                            // matching row in the defaults map and leaves the user map empty. A
                            // later row with an already-seen name replaces the earlier one.
                            if (prefValue.UserID == 0)
                            {
                                dictDefaultValues[prefValue.Name] = prefValue;
                            }
                            else if (prefValue.UserID == lUserID)
                            {
                                dictUserValues[prefValue.Name] = prefValue;
                            }
                        }
                    }
                }

                // An existing Prefs object is refilled in place and returned, so holders of that
                // object see the new values.
                if (prefsExisting != null)
                {
                    prefsExisting.LoadPrefs(dictDefaultValues, dictUserValues);
                    prefs = (Prefs.Prefs)prefsExisting;
                }
                else
                {
                    prefs = new Prefs.Prefs(dictDefaultValues, dictUserValues);
                }
            }

            return prefs;
        }

        /// <summary>
        /// Looks up the exact user only, with no fallback to the userID 0 row. sDefault is returned
        /// only when no row matches; a matching row whose text value is NULL yields null.
        /// </summary>
        public string GetPreferenceString(string sPreferenceName, long lUserID, string sDefault)
        {
            string ret = sDefault;

            using (DataTable dTable = GetRecords(Fields.NAME + "=? AND " + Fields.USERID + "=?", new string[] { sPreferenceName, lUserID.ToString() }))
            {
                if (dTable != null && dTable.Rows.Count > 0)
                {
                    ret = dTable.Rows[0][Fields.COL_PREFS_VALUE_STR] as string;
                }
            }

            return ret;
        }

        /// <summary>
        /// As with the string getter, only the exact user is matched, and a NULL integer value also
        /// leaves lDefault in place.
        /// </summary>
        public long GetPreferenceInt(string sPreferenceName, long lUserID, long lDefault)
        {
            long ret = lDefault;

            using (DataTable dTable = GetRecords(Fields.NAME + "=? AND " + Fields.USERID + "=?", new string[] { sPreferenceName, lUserID.ToString() }))
            {
                if (dTable != null && dTable.Rows.Count > 0)
                {
                    object value = dTable.Rows[0][Fields.COL_PREFS_VALUE_INT];
                    if (value != null && !(value is DBNull))
                    {
                        ret = (long)value;
                    }
                }
            }

            return ret;
        }
    }


    /// <summary>
    /// GetPreferences never sets the change and delete flags, so they stay false there.
    /// </summary>
    public class PrefValue
    {
        public long ID;
        public string Name;
        public string ValueString;
        public long ValueInt;
        public bool ChangedString;
        public bool ChangedInt;
        public bool Deleted;
        public long UserID;
    }
}
