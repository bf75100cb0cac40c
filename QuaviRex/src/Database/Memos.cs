/*
 * Defines the notes table for the BaseTable framework: its CREATE statement, its column names, and
 * the ALL_FIELDS list with matching COL_ positions that positional reads depend on. The overrides
 * give BaseTable the table name, key, modified, create-date and deleted columns, and the interface
 * accessors give shared code the category, user, contact-link, notify and private column names.
 * BuildSearchSelection turns search text and a category filter into a WHERE fragment plus
 * positional arguments for the caller's own query. CreateTestRecords fills the table with random
 * notes through BaseTable's transaction methods and AddRecord.
 */
namespace QuaviRex.Database
{
    using QuaviRex.Prefs;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// Notes table. Deleted rows are flagged in clxdeleted rather than removed, as GetDeletedField
    /// reports.
    /// </summary>
    public class Memos : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
    {
        private const string TAG = "Memos";
        /// <summary>
        /// IF NOT EXISTS makes this statement do nothing when a memos table already exists, so
        /// editing the column list here does not change an existing table.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS memos"
            + "(autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT"
            + ", id TEXT"
            + ", externalId TEXT"
            + ", note TEXT DEFAULT ''"
            + ", subject TEXT DEFAULT ''"
            + ", clxcategory TEXT DEFAULT ''"
            + ", modifiedPC INTEGER DEFAULT 0"
            + ", modifiedHH INTEGER DEFAULT 0"
            + ", clxdeleted INTEGER DEFAULT 0"
            + ", recordType INTEGER DEFAULT 4"
            + ", multiCategory TEXT DEFAULT ''"
            + ", private INTEGER DEFAULT 0"
            + ", wirelessID TEXT DEFAULT ''"
            + ", newnote TEXT DEFAULT ''"
            + ", multiContactIds TEXT DEFAULT ''"
            + ", multiContactNames TEXT DEFAULT ''"
            + ", sortTime INTEGER DEFAULT 0"
            + ", hasAttachment INTEGER DEFAULT 0"
            + ", location TEXT DEFAULT ''"
            + ", locLong REAL DEFAULT 0"
            + ", locLat REAL DEFAULT 0"
            + ", alarmTone TEXT DEFAULT ''"
            + ", locName TEXT DEFAULT ''"
            + ", locCompany TEXT DEFAULT ''"
            + ", locStreet TEXT DEFAULT ''"
            + ", locCity TEXT DEFAULT ''"
            + ", locState TEXT DEFAULT ''"
            + ", locZip TEXT DEFAULT ''"
            + ", locCountry TEXT DEFAULT ''"
            + ", locMapType INTEGER DEFAULT 0"
            + ", locMapFile TEXT DEFAULT ''"
            + ", locMapFileOther TEXT DEFAULT ''"
            + ", date INTEGER DEFAULT 0"
            + ", createDate INTEGER DEFAULT 0"
            + ", userID INTEGER DEFAULT 0"
            + ", notify INTEGER DEFAULT 0"
            + ", multiUserID TEXT DEFAULT '')";
        /// <summary>
        /// The name inside CREATE_TABLE is written out separately, so the two strings must be
        /// changed together.
        /// </summary>
        public const string TABLE_NAME = "memos";

        /// <summary>
        /// Holds the same value GetRecordType returns, but the two are written separately, so
        /// changing one does not change the other.
        /// </summary>
        public const RecordType Type = RecordType.Memo;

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
            return RecordType.Memo;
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
            // Names the flag column that marks a note as deleted while its row stays in the table.
            return Fields.SELLAZA_DELETED;
        }

        public Memos(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
            // nothing to do
        }

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// Each member takes its value from a COL_ constant, so the enum follows changes to
            /// those constants but not a reordering of ALL_FIELDS alone.
            /// </summary>
            Title = Fields.COL_SUBJECT,
            Categories = Fields.COL_MULTICATEGORY,
            LinkedName = Fields.COL_MULTICONTACTNAMES,
            LinkedID = Fields.COL_MULTICONTACTIDS,
            Private = Fields.COL_PRIVATE,
            Location = Fields.COL_LOCATION,
            Date = Fields.COL_DATE,
            Memo = Fields.COL_NOTE,
        }

        public class Fields
        {
            /// <summary>
            /// The autoincrement key is autoid; the column named id is a separate TEXT column, held
            /// under UNUSED_ID.
            /// </summary>
            public const string ID = "autoid";
            public const string UNUSED_ID = "id";
            public const string EXTERNAL_ID = "externalId";
            public const string SUBJECT = "subject";
            public const string NOTE = "note";
            public const string CATEGORY = "clxcategory";
            public const string RECORD_TYPE = "recordType";
            public const string MODIFIED_PC = "modifiedPC";
            public const string MODIFIED_HH = "modifiedHH";
            /// <summary>
            /// The column returned by GetDeletedField; it is not part of ALL_FIELDS.
            /// </summary>
            public const string SELLAZA_DELETED = "clxdeleted";
            public const string MULTICATEGORY = "multiCategory";
            public const string PRIVATE = "private";
            public const string WIRELESSID = "wirelessID";
            public const string NEWNOTE = "newnote";
            public const string MULTICONTACTIDS = "multiContactIds";
            public const string MULTICONTACTNAMES = "multiContactNames";
            public const string SORTTIME = "sortTime";
            public const string HASATTACHMENT = "hasAttachment";
            public const string LOCATION = "location";
            public const string LOCATION_LONGITUDE = "locLong";
            public const string LOCATION_LATITUDE = "locLat";
            public const string LOCATION_NAME = "locName";
            public const string LOCATION_COMPANY = "locCompany";
            public const string LOCATION_STREET = "locStreet";
            public const string LOCATION_CITY = "locCity";
            public const string LOCATION_STATE = "locState";
            public const string LOCATION_ZIP = "locZip";
            public const string LOCATION_COUNTRY = "locCountry";
            public const string LOCATION_MAPTYPE = "locMapType";
            public const string LOCATION_MAPFILE = "locMapFile";
            public const string LOCATION_MAPFILE_OTHER = "locMapFileOther";
            public const string DATE = "date";
            public const string CREATEDATE = "createDate";
            public const string USERID = "userID";
            public const string MULTIUSERID = "multiUserID";
            public const string NOTIFY = "notify";

            /// <summary>
            /// Positions index ALL_FIELDS, not the CREATE TABLE order, and hold only for queries
            /// that fetch ALL_FIELDS.
            /// </summary>
            public const short COL_ID = 0;
            /// <summary>
            /// For example, subject is the fifth column in CREATE_TABLE but sits at position 1
            /// here, because it is second in ALL_FIELDS.
            /// </summary>
            public const short COL_SUBJECT = 1;
            public const short COL_CATEGORY = 2;
            public const short COL_NOTE = 3;
            public const short COL_MULTICATEGORY = 4;
            public const short COL_PRIVATE = 5;
            public const short COL_WIRELESSID = 6;
            public const short COL_MODIFIED_HH = 7;
            public const short COL_MODIFIED_PC = 8;
            public const short COL_NEWNOTE = 9;
            public const short COL_MULTICONTACTIDS = 10;
            public const short COL_MULTICONTACTNAMES = 11;
            public const short COL_UNUSED_ID = 12;  // The id column is not used but needs to be the same as the key column was in the old data.
            public const short COL_EXTERNAL_ID = 13;
            public const short COL_SORTTIME = 14;
            public const short COL_HASATTACHMENT = 15;
            public const short COL_LOCATION = 16;
            public const short COL_LOCATION_LONGITUDE = 17;
            public const short COL_LOCATION_LATITUDE = 18;
            public const short COL_LOCATION_NAME = 19;
            public const short COL_LOCATION_COMPANY = 20;
            public const short COL_LOCATION_STREET = 21;
            public const short COL_LOCATION_CITY = 22;
            public const short COL_LOCATION_STATE = 23;
            public const short COL_LOCATION_ZIP = 24;
            public const short COL_LOCATION_COUNTRY = 25;
            public const short COL_LOCATION_MAPTYPE = 26;
            public const short COL_LOCATION_MAPFILE = 27;
            public const short COL_LOCATION_MAPFILE_OTHER = 28;
            public const short COL_DATE = 29;
            public const short COL_CREATEDATE = 30;
            public const short COL_USERID = 31;
            public const short COL_NOTIFY = 32;
            public const short COL_MULTIUSERID = 33;

            /// <summary>
            /// 34 names, one for each COL_ position from 0 to 33. The table has three more columns,
            /// clxdeleted, recordType and alarmTone, which are not listed, so a read with
            /// ALL_FIELDS does not return them.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[]{
                ID,
                SUBJECT,
                CATEGORY,
                NOTE,
                MULTICATEGORY,
                PRIVATE,
                WIRELESSID,
                MODIFIED_HH,
                MODIFIED_PC,
                NEWNOTE,
                MULTICONTACTIDS,
                MULTICONTACTNAMES,
                UNUSED_ID,
                EXTERNAL_ID,
                SORTTIME,
                HASATTACHMENT,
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
                DATE,
                CREATEDATE,
                USERID,
                NOTIFY,
                MULTIUSERID
            };
        }

        /// <summary>
        /// The multi-value category list column, which the category filter in BuildSearchSelection
        /// also matches against.
        /// </summary>
        protected override string FieldCategories
        {
            get
            {
                return Fields.MULTICATEGORY;
            }
        }

        /// <summary>
        /// The single-category column, kept apart from the multi-value list above.
        /// </summary>
        protected override string FieldCategory
        {
            get
            {
                return Fields.CATEGORY;
            }
        }

        /// <summary>
        /// Builds a WHERE fragment for note search. Text containing a space and no comma is split
        /// into words; every word must match subject, note or contact names. A comma keeps the
        /// whole text as one phrase. Returns null with null arguments for empty text.
        /// </summary>
        public static string BuildSearchSelection(string sSearchText, out List<string> listSelectionArgs, string[] sCategoryFilter)
        {
            // Returning here also skips the category filter, so empty text gives no condition even
            // when categories are selected.
            if (string.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }

            string sSelection = "";

            string[] sArgs = null;
            // Splitting happens only when the text has a space and no comma, so "red car" is split
            // while "red, car" stays one phrase.
            if (sSearchText.IndexOf(",") < 0 && sSearchText.IndexOf(" ") >= 0)
            {
                sArgs = Utility.StringToArray(sSearchText, " ");
            }

            // Falls back to the whole text when it is not split, or when splitting yields nothing,
            // so at least one group is always built.
            if (sArgs == null || sArgs.Length == 0)
            {
                sArgs = new string[] { sSearchText };
            }

            listSelectionArgs = new List<string>();

            foreach (String sArg in sArgs)
            {
                // Word groups are joined with AND, so every word must match, but each word may
                // match in a different column. If "red car" splits into red and car, two groups
                // are built with three arguments each, six in all.
                if (sSelection.Length > 0) sSelection += " AND ";

                // Each group is parenthesised so that its ORs stay inside it and do not bind to
                // the ANDs between groups.
                sSelection += "(";
                sSelection += Fields.SUBJECT + " LIKE ?" + " OR ";
                sSelection += Fields.NOTE + " LIKE ?";
                // Two identical arguments are added because the subject and note placeholders each
                // consume one, by position.
                listSelectionArgs.Add("%" + sArg + "%");
                listSelectionArgs.Add("%" + sArg + "%");

                sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
                // Needs a semicolon at both ends of the stored contact-name list to match; see the
                // same pattern in InternalEvents.
                listSelectionArgs.Add(";%" + sArg + "%;");
                sSelection += ")";
            }

            // Same category filter as InternalEvents.BuildSearchSelection: "-" means
            // uncategorised, and the other names are matched inside semicolons.
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                // With groups (A) AND (B) and filter categories Work and "-", the result is "((A)
                // AND (B)) AND (multiCategory LIKE ? OR length(multiCategory)=0)", and one
                // argument, "%;Work;%", is added after the word arguments.
                sSelection = "(" + sSelection + ") AND (";
                String sExtraSelect = "";
                foreach (String sCat in sCategoryFilter)
                {
                    if (sExtraSelect.Length > 0)
                    {
                        sExtraSelect += " OR ";
                    }
                    // The unfiled test takes no placeholder, so no argument is added for it and
                    // the argument count stays in step with the "?" marks.
                    if (sCat.Equals("-")) //UNFILED
                    {
                        sExtraSelect += "length(" + Fields.MULTICATEGORY + ")=0";
                    }
                    else
                    {
                        sExtraSelect += Fields.MULTICATEGORY + " LIKE ?"; //Handles multiple categories searches
                        listSelectionArgs.Add("%;" + sCat + ";%");
                    }
                }
                sSelection += sExtraSelect;
                sSelection += ")";
            }

            return sSelection;
        }

        public string GetCategoryField()
        {
            // Unlike the InternalEvents accessors, these return this table's own Fields constants.
            return Fields.CATEGORY;
        }

        public string GetMultiCategoryField()
        {
            return Fields.MULTICATEGORY;
        }

        /// <summary>
        /// Inserts iCount random notes for testing, all stamped with the current time. Commits
        /// every 100 records to keep each transaction small. At i == 0 this commits the transaction
        /// that was just opened, which is empty.
        /// </summary>
        public override void CreateTestRecords(int iCount)
        {
            int i = 0;
            Dictionary<string, object> memo = new Dictionary<string, object>();
            // Computed once before the loop, so the create and modified stamps are equal across
            // all generated notes.
            long date = BaseTable.ToDateTime(System.DateTime.Now, true);
            System.Random rand = new Random();

            // The outer transaction is opened before the loop, so the commit at i == 0 and the
            // final commit each close a transaction that is open.
            BeginTransaction();
            for (i = 0; i < iCount; i++)
            {
                // A new transaction is started right after each commit, so records added from here
                // on are again inside a transaction.
                if (i % 100 == 0)
                {
                    CommitTransaction();
                    BeginTransaction();
                }

                // The one dictionary is reused for each record, and clearing it keeps the previous
                // record's keys from being added with the next one.
                memo.Clear();
                memo[Fields.SUBJECT] = CreateRandomString(rand, 10, 20, true, false);
                memo[Fields.NEWNOTE] = CreateRandomString(rand, 100, 5000, true, true);
                // The cast binds tighter than `as`, so `as string` applies to the whole
                // concatenation, which is already a string. The note is the subject, a line break
                // and the body.
                memo[Fields.NOTE] = (string)memo[Fields.SUBJECT] + "\r\n" + memo[Fields.NEWNOTE] as string;
                // Create and modified stamps are set in the same form that ToDateTime produced
                // above.
                memo[Fields.CREATEDATE] = date;
                memo[Fields.MODIFIED_HH] = date;
                memo[Fields.LOCATION] = CreateRandomString(rand, 10, 20, true, false);
                // The record type column is set explicitly rather than left to its column default.
                memo[Fields.RECORD_TYPE] = GetRecordType();

                AddRecord(memo);
            }
            // Closes the last open transaction; when iCount is 0 the loop never runs and this
            // commits the transaction opened before it.
            CommitTransaction();
        }

        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        public string GetNotifyField()
        {
            // Returns a real column here, while InternalEvents returns null from its
            // GetNotifyField.
            return Fields.NOTIFY;
        }

        public string GetMultiContactNamesField()
        {
            return Fields.MULTICONTACTNAMES;
        }

        public string GetMultiContactIdsField()
        {
            // The contact id list is searched elsewhere with ";id;" patterns, which rely on each
            // id being wrapped in semicolons.
            return Fields.MULTICONTACTIDS;
        }

        /// <summary>
        /// Names the column that marks a note as private; it appears in ALL_FIELDS at COL_PRIVATE.
        /// </summary>
        public string GetPrivateField() => Fields.PRIVATE;
    }
}
