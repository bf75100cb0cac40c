/*
 * Describes the expense_methods table, with an id, a name and a creation date, to the shared
 * BaseTable logic and seeds it with a fixed list of payment methods. The overrides supply the
 * schema, table name, column list and id column, and report no modified or deleted column. The
 * create-date column is reported, and AddDefault fills it. AddDefaults inserts seven named methods
 * with ids 0 to 6, but only into an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace QuaviRex.Database
{
    public class ExpenseMethods : BaseTable
    {
        #region Constants

        private const String TAG = "ExpenseMethods";

        public const String CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS expense_methods(" +
            "_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT" +
            ", name TEXT DEFAULT ''" +
            ", createDate INTEGER DEFAULT 0" +
            ")";

        public const String TABLE_NAME = "expense_methods";
        /// <summary>
        /// Both this constant and GetRecordType give RecordType.Unknown.
        /// </summary>
        public const RecordType Type = RecordType.Unknown;

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// Maps to COL_NAME, so Type is position 1, the name column.
            /// </summary>
            Type = Fields.COL_NAME,
        }

        public class Fields
        {
            public const String ID = "_id";
            public const String NAME = "name";
            public const String CREATEDATE = "createDate";

            /// <summary>
            /// These positions follow the order of ALL_FIELDS: _id is 0, name is 1 and createDate
            /// is 2.
            /// </summary>
            public const Int16 COL_ID = 0;
            public const Int16 COL_NAME = 1;
            public const Int16 COL_CREATEDATE = 2;

            public static readonly String[] ALL_FIELDS = new String[]
            {
            ID,
            NAME,
            CREATEDATE,
            };
        } // class Fields

        #endregion Constants

        #region Construction

        /// <summary>
        /// Answers true because AddDefaults writes its first row, AmericanExpress, with _id 0.
        /// </summary>
        protected override bool IsIDZeroValid
        {
            get
            {
                return true;
            }
        }

        #endregion Construction

        #region PureVirtual Function Implementations

        public override String GetCreateTable()
        {
            return ExpenseMethods.CREATE_TABLE;
        }

        public override String GetTableName()
        {
            return ExpenseMethods.TABLE_NAME;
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

        #endregion PureVirtual Function Implementations

        #region Construction

        public ExpenseMethods(DbConnection dbConnection, Database db) : base (dbConnection, db)
        {
        }

        #endregion Construction
        
        #region High Level Functions

        public void AddDefaults()
        {
            // Seeding happens only when the table has no rows, so repeated calls add no
            // duplicates. If even one row exists, nothing is added.
            if (GetRecordCount() == 0)
            {
                // All seven inserts run inside one transaction, which is committed after the last
                // insert.
                BeginTransaction();

                AddDefault(0, App.GetString("AmericanExpress"));
                AddDefault(1, App.GetString("Cash"));
                AddDefault(2, App.GetString("CreditCard"));
                AddDefault(3, App.GetString("MasterCard"));
                AddDefault(4, App.GetString("Prepaid"));
                AddDefault(5, App.GetString("VISA")); 
                AddDefault(6, App.GetString("Other"));

                CommitTransaction();
            }
        }


         /// <summary>
         /// Sets _id explicitly instead of leaving it to AUTOINCREMENT, so each default keeps a
         /// fixed id, for example Cash always has 1.
         /// </summary>
         private void AddDefault(long lID, string sName)
        {
            Dictionary<String, object> args = new Dictionary<String, object>();

            args.Add(Fields.ID, lID);
            args.Add(Fields.NAME, sName);
            // Stamps the row with the current UTC time, converted through ToDateTime.
            args.Add(Fields.CREATEDATE, ToDateTime(DateTime.UtcNow, true));
                    
            AddRecord(args);

        }
        #endregion High Level Functions
        
    } // class ExpenseMethods

} // namespace
