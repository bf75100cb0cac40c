/*
 * Holds the list of expense types that expense rows point at by number, as one table of id, name
 * and creation stamp. The base class does the reading and writing, guided by the overrides here,
 * which name the table, its columns and its create-date column and report no modified or deleted
 * column. AddDefaults seeds an empty table with 28 named rows, ids 0 through 27, inside one
 * transaction; AddDefault builds each row and the base AddRecord writes it. Names come from
 * App.GetString at the moment seeding runs, so the stored text is whatever that call returned
 * then.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace QuaviRex.Database
{
    /// <summary>
    /// Lookup table of expense types; rows are referenced by _id and 0 is a valid id.
    /// </summary>
    public class ExpenseTypes : BaseTable
    {
        #region Constants

        private const String TAG = "ExpenseCurrency";

        /// <summary>
        /// The id column is AUTOINCREMENT, yet the seeded rows pass their own _id values, so SQLite
        /// stores those ids as given and a later insert without an id gets the next number above
        /// the highest, 28 after the defaults.
        /// </summary>
        public const String CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS expense_types(" +
            "_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT" +
            ", name TEXT DEFAULT ''" +
            ", createDate INTEGER DEFAULT 0" +
            ")";

        public const String TABLE_NAME = "expense_types";
        public const RecordType Type = RecordType.Unknown;

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// The Type entry resolves to the name column, ordinal 1, so reading a row through
            /// FieldIndex.Type returns its name text.
            /// </summary>
            Type = Fields.COL_NAME,
        }

        public class Fields
        {
            public const String ID = "_id";
            public const String NAME = "name";
            public const String CREATEDATE = "createDate";

            /// <summary>
            /// These ordinals are positions in ALL_FIELDS below, which has the same order as the
            /// table here; change them together.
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
        /// Default rows start at _id 0, so zero must count as a real record.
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
            return ExpenseTypes.CREATE_TABLE;
        }

        public override String GetTableName()
        {
            return ExpenseTypes.TABLE_NAME;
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
            // Reports Unknown, the same value as the Type constant above, since this table holds
            // no record kind of its own.
            return RecordType.Unknown;
        }

        public override string GetModifiedField()
        {
            // Null here, as in GetDeletedField below, reports that the table has no such column,
            // following the convention documented on GetCreateDateField.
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

        /// <summary>
        /// Only hands the connection and database to the base class; this class keeps no state of
        /// its own.
        /// </summary>
        public ExpenseTypes(DbConnection dbConnection, Database db) : base (dbConnection, db)
        {
        }

        #endregion Construction
        
        #region High Level Functions

        /// <summary>
        /// Seeds only an empty table, so defaults are added once and user edits survive.
        /// </summary>
        public void AddDefaults()
        {
            // A table with even one row is left untouched, so a partly filled list is never topped
            // up with the missing defaults.
            if (GetRecordCount() == 0)
            {
                // All defaults are committed together or not at all.
                BeginTransaction();

                // These ids are what expense rows store in their type column; keep existing ids
                // unchanged when editing the list.
                AddDefault(0, App.GetString("Airfare"));
                AddDefault(1, App.GetString("Breakfast"));
                AddDefault(2, App.GetString("Bus"));
                AddDefault(3, App.GetString("BusinessMeals"));
                AddDefault(4, App.GetString("CarRental"));
                AddDefault(5, App.GetString("Dinner"));
                AddDefault(6, App.GetString("Entertainment"));
                AddDefault(7, App.GetString("Fax"));
                AddDefault(8, App.GetString("Gas"));
                AddDefault(9, App.GetString("Gifts"));
                AddDefault(10, App.GetString("Hotel"));
                AddDefault(11, App.GetString("Incidentals"));
                AddDefault(12, App.GetString("Laundry"));
                AddDefault(13, App.GetString("Limo"));
                AddDefault(14, App.GetString("Lodging"));
                AddDefault(15, App.GetString("Lunch"));
                AddDefault(16, App.GetString("Mileage"));
                AddDefault(17, App.GetString("Parking"));
                AddDefault(18, App.GetString("Postage"));
                AddDefault(19, App.GetString("Snack"));
                AddDefault(20, App.GetString("Subway"));
                AddDefault(21, App.GetString("Supplies"));
                AddDefault(22, App.GetString("Taxi"));
                AddDefault(23, App.GetString("Telephone"));
                AddDefault(24, App.GetString("Tips"));
                AddDefault(25, App.GetString("Tolls"));
                AddDefault(26, App.GetString("Train"));
                AddDefault(27, App.GetString("Other"));

                CommitTransaction();
            }
        }

         /// <summary>
         /// Builds the column-to-value map AddRecord takes; the keys are the Fields constants, so
         /// they match the column names in CREATE_TABLE.
         /// </summary>
         private void AddDefault(long lID, string sName)
        {
            Dictionary<String, object> args = new Dictionary<String, object>();

            args.Add(Fields.ID, lID);
            args.Add(Fields.NAME, sName);
            // Each call reads the UTC clock afresh, so the 28 rows get near but not always
            // identical stamps, all in the form the base ToDateTime produces.
            args.Add(Fields.CREATEDATE, ToDateTime(DateTime.UtcNow, true));
                    
            AddRecord(args);

        }
        #endregion High Level Functions
       
    } // class ExpenseTypes

} // namespace
