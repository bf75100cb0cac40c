/*
 * Defines the expense currency lookup table and seeds it; each row gives a currency id a name and
 * a number of decimal digits. AddDefaults fills an empty table with five currencies at fixed ids 0
 * to 4 in one transaction. Deals.GetTotal reads the digits by _id to format deal totals.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;


namespace QuaviRex.Database
{
    public class ExpenseCurrency : BaseTable
    {
        private const string TAG = "ExpenseCurrency";

        public const string TABLE_NAME = "expense_currency";
        public const RecordType Type = RecordType.Unknown;

        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + "(" +
            "_id" + " INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "name" + " TEXT DEFAULT '', " +
            "digits" + " INTEGER DEFAULT 0, " +
            "readOnly" + " INTEGER DEFAULT 0, " +
            "createDate" + " INTEGER DEFAULT 0" +
            ")";

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// type maps to the currency name column and multiplier to the digit count.
            /// </summary>
            type = Fields.COL_NAME,
            multiplier = Fields.COL_DIGITS,
        }

        public new class Fields
        {
            public const string ID = "_id";
            public const string NAME = "name";
            public const string DIGITS = "digits";
            public const string READONLY = "readOnly";
            public const string CREATEDATE = "createDate";

            public const short COL_ID = 0;
            public const short COL_NAME = 1;
            public const short COL_DIGITS = 2;
            public const short COL_READONLY = 3;
            public const short COL_CREATEDATE = 4;

            public static readonly string[] ALL_FIELDS =
            {
                /*0*/ ID,
                /*1*/ NAME,
                /*2*/ DIGITS,
                /*3*/ READONLY,
                /*4*/ CREATEDATE,
            };
        }

        /// <summary>
        /// The seeded dollar row has _id 0, so zero must be accepted as a real record id in this
        /// table.
        /// </summary>
        protected override bool IsIDZeroValid { get => true; }

        public override string GetCreateTable() { return CREATE_TABLE; }
        public override string GetTableName() { return TABLE_NAME; }
        public override string GetTag() { return TAG; }
        public override string[] GetFields() { return ExpenseCurrency.Fields.ALL_FIELDS; }
        public override string GetIDField() { return ExpenseCurrency.Fields.ID; }
        public override RecordType GetRecordType() { return Type; }
        /// <summary>
        /// This table has no modified or deleted column, so both getters return null.
        /// </summary>
        public override string GetModifiedField() { return null; }
        public override string GetCreateDateField() { return ExpenseCurrency.Fields.CREATEDATE; }
        public override string GetDeletedField() { return null; }

        public ExpenseCurrency(DbConnection dbConnection, Database db) : base(dbConnection, db) { }

        public void AddDefaults()
        {
            if (GetRecordCount() == 0)
            {
                BeginTransaction();
                // Ids are passed in explicitly rather than left to AUTOINCREMENT, so each currency
                // gets the same id in every database; the yen row uses 0 digits, and only the last
                // row, named from resources, has readOnly 0.
                AddDefault(0, "$", 2, true);
                AddDefault(1, "£", 2, true);
                AddDefault(2, "€", 2, true);
                AddDefault(3, "¥", 0, true);
                AddDefault(4, App.GetString("Other"), 2, false);
                CommitTransaction();
            }
        }
        private void AddDefault(long lID, string sName, long lDigits, bool bReadOnly)
        {
            Dictionary<String, Object> dictionary = new Dictionary<string, object>();
            dictionary.Add(Fields.ID, lID);
            dictionary.Add(Fields.NAME, sName);
            dictionary.Add(Fields.DIGITS, lDigits);
            // The flag is stored as 1 or 0 in the INTEGER column, and createDate is taken from UTC
            // time.
            dictionary.Add(Fields.READONLY, bReadOnly ? 1L : 0L);
            dictionary.Add(Fields.CREATEDATE, ToDateTime(System.DateTime.UtcNow));
            AddRecord(dictionary);
        }
    }
}
