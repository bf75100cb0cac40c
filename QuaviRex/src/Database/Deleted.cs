/*
 * Defines the SQLite deleted table, where each row identifies a removed record by its recordType
 * and recordId together with its text id, externalId and wirelessID, and stamps it with
 * modifiedHH. The Get* overrides hand BaseTable this schema, the create-date and deleted-flag
 * lookups return null, and modifiedHH is the only timestamp column.
 */
using System.Data.Common;

namespace QuaviRex.Database
{
    /// <summary>
    /// Holds markers for deleted records, used for sync. It has no create-date or deleted-flag
    /// column of its own.
    /// </summary>
    public class Deleted : BaseTable
    {
        private const string TAG = "Deleted";

        public const string TABLE_NAME = "deleted";
        public const RecordType Type = BaseTable.RecordType.Unknown;

        /// <summary>
        /// The recordType default here is 0, so a marker inserted without a type stores 0.
        /// </summary>
        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + "(" +
            "autoid" + " INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "recordType" + " INTEGER DEFAULT 0, " +
            "modifiedHH" + " INTEGER DEFAULT 0," +
            "recordId" + " INTEGER DEFAULT 0, " +
            "id" + " TEXT, " +
            "externalId" + " TEXT, " +
            "wirelessID" + " TEXT DEFAULT ''" +
            ");";

        public new class Fields
        {
            public const string AUTOID = "autoid";
            public const string RECORD_TYPE = "recordType";
            public const string MODIFIED_HH = "modifiedHH";
            public const string RECORDID = "recordId";
            public const string ID = "id";
            public const string EXTERNALID = "externalId";
            public const string WIRELESSID = "wirelessID";

            /// <summary>
            /// COL_ID is position 0, the autoid column, while the text id that GetIDField names is
            /// at COL_ID2, position 4. Code that reads by index must pick the right one.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_RECORDTYPE = 1;
            public const short COL_MODIFIED_HH = 2;
            public const short COL_RECORDID = 3;
            public const short COL_ID2 = 4;
            public const short COL_EXTERNALID = 5;
            public const short COL_WIRELESSID = 6;

            /// <summary>
            /// The inline numbers match the COL_* constants above, so inserting a name here shifts
            /// every later index.
            /// </summary>
            public static readonly string[] ALL_FIELDS =
            {
                /*0*/ AUTOID,
                /*1*/ RECORD_TYPE,
                /*2*/ MODIFIED_HH,
                /*3*/ RECORDID,
                /*4*/ ID,
                /*5*/ EXTERNALID,
                /*6*/ WIRELESSID,
            };
        }

        public override string GetCreateTable() { return CREATE_TABLE; }
        public override string GetTableName() { return TABLE_NAME; }
        public override string GetTag() { return TAG; }
        public override string[] GetFields() { return Fields.ALL_FIELDS; }
        /// <summary>
        /// The id reported as this table's id field is the text "id" column, not the autoid primary
        /// key.
        /// </summary>
        public override string GetIDField() { return Fields.ID; }
        public override RecordType GetRecordType() { return Type; }
        /// <summary>
        /// modifiedHH is this table's only timestamp column.
        /// </summary>
        public override string GetModifiedField() { return Fields.MODIFIED_HH; }
        /// <summary>
        /// A null here means the table has no such column.
        /// </summary>
        public override string GetCreateDateField() { return null; }
        public override string GetDeletedField() { return null; }

        /// <summary>
        /// Passes the connection and database object straight to BaseTable.
        /// </summary>
        public Deleted(DbConnection dbConnection, Database db) : base(dbConnection, db) { }
    }
}
