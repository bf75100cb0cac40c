/*
 * Stores saved filters: each row has a name, a query text holding a SQL condition, the record kind
 * it applies to and a user id. The overrides tell the base class the table, columns, modified
 * column and create-date column and report no deleted column; the IUserIDField methods expose
 * userID and report no multi-user or notify column. BuildSearchSelection builds a parameterised
 * search over name and query, and ValidateFilter strips semicolons from a filter string.
 * AddDefaults seeds two contact filters and two task filters in one transaction when the table is
 * empty, through AddDefaultContacts, AddDefaultTasks and the private AddDefault.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace QuaviRex.Database
{
    /// <summary>
    /// Saved search filters, each a SQL condition for one record kind, tied to a user id.
    /// </summary>
    public class Filters : BaseTable, IUserIDField
    {
        #region Constants

        private const String TAG = "Filters";

        public class Fields
        {
            public const String ID = "_id";
            public const String NAME = "name";
            public const String RECORD_TYPE = "recordType";
            public const String QUERY = "query";
            public const String USERID = "userID";
            public const String MODIFIED_HH = "modifiedHH";
            public const String CREATEDATE = "createDate";

            public const Int16 COL_ID = 0;
            public const Int16 COL_NAME = 1;
            public const Int16 COL_QUERY = 2;
            /// <summary>
            /// COL_ ordinals follow ALL_FIELDS, where query comes before recordType, not the table
            /// order.
            /// </summary>
            public const Int16 COL_RECORDTYPE = 3;
            public const Int16 COL_USERID = 4;
            public const Int16 COL_MODIFIEDHH = 5;
            public const Int16 COL_CREATEDATE = 6;

            public static readonly String[] ALL_FIELDS = new String[]
            {
            ID, NAME, QUERY, RECORD_TYPE, USERID, MODIFIED_HH, CREATEDATE
            };
        } // class Fields

        /// <summary>
        /// The table lists userID before recordType, an order differing from ALL_FIELDS; recordType
        /// gets 101 when an insert leaves it out.
        /// </summary>
        public const String CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS filters(" +
            "_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT" +
            ", name TEXT DEFAULT ''" +
            ", query TEXT DEFAULT ''" +
            ", userID INTEGER DEFAULT 0" +
            ", recordType INTEGER DEFAULT 101" +
            ", modifiedHH INTEGER DEFAULT 0" +
            ", createDate INTEGER DEFAULT 0" +
            ")";

        public const String TABLE_NAME = "filters";
        public const RecordType Type = RecordType.Filter;

        #endregion Constants
        
        #region PureVirtual Function Implementations

        public override String GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public override String GetTableName()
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
            return RecordType.Filter;
        }

        public override string GetModifiedField()
        {
            return Fields.MODIFIED_HH;
        }

        /// <summary>
        /// Returns null if no column used
        /// </summary> 
        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        /// <summary>
        /// Null reports that filters have no multi-user or notify column; only the single userID
        /// column is exposed.
        /// </summary>
        public string GetMultiUserIDField()
        {
            return null;
        }
        public string GetNotifyField()
        {
            return null;
        }

        #endregion PureVirtual Function Implementations

        #region Construction

        public Filters(DbConnection dbConnection, Database db)
            : base(dbConnection, db)
        {
        }

        #endregion Construction
        #region HighLevelFunctions

        /// <summary>
        /// Matches name or query text; both placeholders get the same pattern, in that order.
        /// Returns null with null args for empty text.
        /// </summary>
        static public string BuildSearchSelection(String sSearchText, out List<String> listSelectionArgs)
        {
            if (String.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }

            listSelectionArgs = new List<string>();
            // Text "mail" gives "name LIKE ? OR query LIKE ?" with args "%mail%" twice; the OR has
            // no parentheses, so a caller adding more conditions must wrap it.
            String whereName = Fields.NAME + " LIKE ? OR ";
            String whereQuery = Fields.QUERY + " LIKE ?";
            
            String querySelection = whereName + whereQuery;

            listSelectionArgs.Add("%" + sSearchText + "%");
            listSelectionArgs.Add("%" + sSearchText + "%");
            
            return querySelection;

        }
        
        /// <summary>
        /// Null, empty or whitespace input is returned unchanged.
        /// </summary>
        static public string ValidateFilter(string sFilter)
        {
            if(String.IsNullOrWhiteSpace(sFilter))
            {
                return sFilter;
            }

            //remove any random sql injection attempts
            sFilter = sFilter.Replace(";", "");
            return sFilter;
        }

        /// <summary>
        /// Seeds only when no filters exist, in a single transaction.
        /// </summary>
        public void AddDefaults()
        {
            if (GetRecordCount() == 0)
            {
                BeginTransaction();

                // Contacts first, then tasks, both inside the one transaction, so all four rows
                // are committed together.
                AddDefaultContacts();
                AddDefaultTasks();

                CommitTransaction();
            }
        }

        /// <summary>
        /// Adds its rows with no count check of its own, so calling it directly on a filled table
        /// adds them a second time.
        /// </summary>
        public void AddDefaultContacts()
        {            
            DateTime dtNow = DateTime.Now;
            // Local midnight of January 1 of this year; its year is used in the name, and the
            // condition compares against it.
            DateTime dtLocal = new DateTime(dtNow.Year, 1, 1, 0, 0, 0, 0, DateTimeKind.Local); 

            AddDefault("Last name: Smith",
                       "lastName LIKE 'Smith'",
                        RecordType.Contact);                      
            AddDefault("Created after start of " + dtLocal.Year.ToString(),
                       "createDate > '" + BaseTable.ToDateTime(dtLocal, true) + "'", 
                       RecordType.Contact); 
        }

        public void AddDefaultTasks()
        {
            DateTime dtNow = DateTime.Now;
            DateTime dtLocal = new DateTime(dtNow.Year, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);

            AddDefault("Subject Contains: Email",
                       "subject LIKE '%Email%'",
                        RecordType.Task);
            AddDefault("Created after start of " + dtLocal.Year.ToString(),
                       "createDate > '" + BaseTable.ToDateTime(dtLocal, true) + "'",
                       RecordType.Task);
        }

        private void AddDefault(string sName, string sQuery, RecordType recordType)
        {
            Dictionary<String, object> args = new Dictionary<String, object>();

            // One clock read per row, so the modified and create stamps of a default always match.
            DateTime dtNow = DateTime.Now;                                   

            args[Fields.NAME] = sName;
            args[Fields.QUERY] = sQuery;            
            // Defaults use local time for both stamps, while the lookup tables use UTC.
            args[Fields.MODIFIED_HH] = BaseTable.ToDateTime(dtNow, true);
            args[Fields.CREATEDATE] = BaseTable.ToDateTime(dtNow, true);
            // The enum is cast to Int64, so its number is stored in the INTEGER recordType column.
            args[Fields.RECORD_TYPE] = (Int64)recordType;             
            // User id 0 marks the defaults as not owned by a particular user.
            args[Fields.USERID] = 0L;
            
            AddRecord(args);

        }
        #endregion HighLevelFunctions

        #region Database Abstraction

        public override DataTable GetRecords(String[] sFields, String sSelection, String[] sSelectionArgs, String sSortOrder, String sJoinStr, int iLimit, int iOffset)
        {
            // Passes every argument, including limit and offset, to the base unchanged and returns
            // its table as is.
            DataTable x = base.GetRecords(sFields, sSelection, sSelectionArgs, sSortOrder, sJoinStr, iLimit, iOffset );
            return x;
        }
        #endregion Database Abstraction
    } // class Filters

}
