/*
 * Wraps the userfields table of user-defined field definitions, each with a slot number, a name, a
 * type code and, for dropdowns, a semicolon-separated list of choices. Column names and their
 * ALL_FIELDS positions come from the nested Fields class, and the table has no modified, created
 * or deleted columns. AddDefaultFieldValues links a definition to the contacts table: it gathers
 * the distinct values stored in the matching custom contact column, merges them case-insensitively
 * into the existing choices and marks the field as a dropdown.
 */
using QuaviRex.Extensions;
using System;
using System.Data;
using System.Data.Common;

namespace QuaviRex.Database
{
    /// <summary>
    /// Database table wrapper for user record types.
    /// </summary>
    public class Userfields : BaseTable
    {
        private const string TAG = "Userfields";

        #region CREATE_TABLE

        /// <summary>
        /// userindex defaults to 0, which AddDefaultFieldValues treats as an invalid slot.
        /// </summary>
        public const string CREATE_TABLE = 
            "CREATE TABLE IF NOT EXISTS userfields(" +
            "autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "userindex INTEGER DEFAULT 0, " +
            "name TEXT, " +
            "fieldtype INTEGER DEFAULT 0, " +
            "fieldvalues TEXT DEFAULT \'\')";

        #endregion
        public override string GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public const string TABLE_NAME = "userfields";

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


        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            Name = Fields.COL_NAME,
            Number = Fields.COL_USERINDEX,
        }

        public class Fields
        {
            public const string ID          = "autoid";
            public const string NAME        = "name";
            public const string USERINDEX   = "userindex";
            public const string FIELD_TYPE  = "fieldtype";
            public const string FIELD_VALUES = "fieldvalues";

            /// <summary>
            /// Positions follow ALL_FIELDS, where name comes before userindex, not the CREATE TABLE
            /// order.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_NAME = 1;
            public const short COL_USERINDEX = 2;
            public const short COL_FIELDTYPE = 3;
            public const short COL_FIELDVALUES = 4;

            public static readonly string[] ALL_FIELDS = new string[] {
                ID,
                NAME,
                USERINDEX,
                FIELD_TYPE,
                FIELD_VALUES
            };

            /// <summary>
            /// Highest slot number; AddDefaultFieldValues accepts slots 1 to 20.
            /// </summary>
            public const int USERFIELD_MAX = 20;
        }

        /// <summary>
        /// Stored in fieldtype as a number; AddDefaultFieldValues writes Dropdown as 1.
        /// </summary>
        public enum FieldType {Text = 0, Dropdown = 1, Boolean = 2, Date = 3, DateTime = 4, Phone = 5, MultiLineText = 6}

        public override string GetIDField()
        {
            return Fields.ID;
        }

        public override RecordType GetRecordType()
        {
            return RecordType.Unknown;
        }

        #region implements BaseTable
        /// <summary>
        /// The table has no modified, created or deleted columns, so each of these returns null.
        /// </summary>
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
        #endregion


        public Userfields(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// Called when a user field is defined as a dropdown.  Adds default values
        /// that it finds in the correspoding contact field.
        /// </summary>
        public void AddDefaultFieldValues(long lUserfieldID)
        {
            // Ids below 1 are rejected before any read.
            if (lUserfieldID <= 0)
            {
                Log.e(TAG, "AddDefaultFieldValues() failed, index does not exist");
                return;
            }

            string sValues = null;
            // Stays -1 when no row is found, so the range check below also catches an unknown id.
            int iUserfieldIndex = -1;

            using (DataTable dt = GetRecord(lUserfieldID))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dr != null)
                    {
                        // userindex comes back as a 64-bit integer and is narrowed to int for the
                        // slot check and column lookup.
                        iUserfieldIndex = (int)(long)dr[Fields.USERINDEX];
                        sValues = dr[Fields.FIELD_VALUES] as string;
                    }
                }
            }

            if (iUserfieldIndex < 1 || iUserfieldIndex > Fields.USERFIELD_MAX)
            {
                Log.e(TAG, "AddDefaultFieldValues() invalid index " + iUserfieldIndex.ToString());
                return;
            }

            // convert existing string to list
            System.Collections.Generic.List<string> listValues = Utility.StringToList(sValues, ";");

            // listValuesNew keeps the choices in their original order and case, while dictValues
            // holds upper-cased keys so membership tests ignore case.
            System.Collections.Generic.List<string> listValuesNew = new System.Collections.Generic.List<string>();
            System.Collections.Generic.Dictionary<string, bool> dictValues = new System.Collections.Generic.Dictionary<string, bool>();

            // convert list to collection just to get values
            if (listValues != null)
            {
                foreach (string s in listValues)
                {
                    dictValues[s.ToUpper()] = true; // ignore case
                    listValuesNew.Add(s); // preserve case => this is the final list
                }
            }

            // Reads one DISTINCT column, the contact custom field for this slot; DISTINCT compares
            // case-sensitively, so Red and red can both come back and are merged below.
            using (DataTable dtContacts = DB.Contacts.GetRecords(
                new string[] { "DISTINCT " + Contacts.Fields.GetCustomValue(iUserfieldIndex) }))
            {
                if (dtContacts != null && dtContacts.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtContacts.Rows)
                    {
                        // single column - just need the value, not extra fields
                        string s = dr[0] as string;

                        // Null, empty and whitespace-only contact values are skipped.
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            // ignore leading and trailing whitespace
                            s = s.Trim();
                            string sKey = s.ToUpper();

                            // dictionary/common value check is case insensitive
                            if (!dictValues.ContainsKey(sKey))
                            {
                                // does not exist - add it to final list
                                // preserver case
                                listValuesNew.Add(s);
                                dictValues[sKey] = true;
                            }
                            // else exists - ignore it
                            // but check case against final list

                            // if the value is already in the list but has a different case
                            // choose this case as authortative
                            else if (listValuesNew.Exists(v => string.Equals(v, s, StringComparison.OrdinalIgnoreCase)))
                            {
                                // Reuses iUserfieldIndex as a list position; the slot number is no
                                // longer needed once the contacts query has run. The casing seen
                                // last wins: a stored choice red and a contact value " Red " leave
                                // Red in the list.
                                iUserfieldIndex = listValuesNew.FindIndex(v => string.Equals(v, s, StringComparison.OrdinalIgnoreCase));
                                if (iUserfieldIndex >= 0)
                                {
                                    listValuesNew[iUserfieldIndex] = s;
                                }
                            }
                        }
                    }
                }
            }

            // update with updated list
            System.Collections.Generic.Dictionary<string, object> map = 
                new System.Collections.Generic.Dictionary<string, object>();
            // An empty merge stores an empty string, and the type becomes Dropdown whatever it was
            // before.
            map[Fields.FIELD_VALUES] = (listValuesNew != null && listValuesNew.Count > 0) ?
                Utility.ListToString(listValuesNew, ";") : "";
            map[Fields.FIELD_TYPE] = (long)FieldType.Dropdown;
            UpdateRecord(lUserfieldID, map);
        }
    }
}
