/*
 * Defines the attachments table and a checksum helper for byte arrays and files. Each row is keyed
 * to a record by recordType and recordID, with an index on that pair for finding one record's
 * attachments. The table class reports its schema, its field list and its modifiedHH
 * change-tracking column to BaseTable. It has no create-date or soft-delete column.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace QuaviRex.Database
{
    public class Attachments : BaseTable
    {
        private const string TAG = "Attachments";

        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME +
            "(" +
            Fields.ID + " " + DbHelper.COLUMN_PRIMARY_KEY + ", " +
            Fields.NAME + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.FILE + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + "," +
            Fields.RECORD_TYPE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.RECORDID + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.WIRELESSID + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING + ", " +
            Fields.MODIFIED_HH + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + "," +
            Fields.SIZE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.CRC + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.MASTERID + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 +
            ");";

        /// <summary>
        /// The name of the table
        /// </summary>
        public const string TABLE_NAME = "attachments";

        /// <summary>
        /// The column order matches lookups that filter on recordType first and then recordID.
        /// </summary>
        public const string INDEX_RECORDTYPE_RECORDID = "CREATE INDEX IF NOT EXISTS RecordTypeRecordID ON " + TABLE_NAME + " (" + Fields.RECORD_TYPE + ", " + Fields.RECORDID + ")";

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
            return Type;
        }

        public override string GetModifiedField()
        {
            return Fields.MODIFIED_HH;
        }

        public override string GetCreateDateField()
        {
            return null;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        public Attachments(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        public class Fields
        {
            public const string ID = "_id";
            public const string NAME = "name";
            public const string FILE = "file";
            public const string RECORD_TYPE = "recordType";
            public const string RECORDID = "recordID";
            public const string WIRELESSID = "wirelessID";
            public const string MODIFIED_HH = "modifiedHH";
            public const string SIZE = "size";
            public const string CRC = "crc";
            public const string MASTERID = "masterID";

            public const short COL_ID = 0;
            public const short COL_NAME = 1;
            public const short COL_FILE = 2;
            public const short COL_RECORD_TYPE = 3;
            public const short COL_RECORDID = 4;
            public const short COL_WIRELESSID = 5;
            public const short COL_MODIFIED_HH = 6;
            public const short COL_SIZE = 7;
            public const short COL_CRC = 8;
            public const short COL_MASTERID = 9;


            /// <summary>
            /// COL_* values are positions in ALL_FIELDS and CREATE_TABLE, which list the columns in
            /// the same order; for example, CRC is at 8.
            /// </summary>
            public static readonly string[] ALL_FIELDS = { ID, NAME, FILE, RECORD_TYPE, RECORDID, WIRELESSID, MODIFIED_HH, SIZE, CRC, MASTERID };
        }

        /// <summary>
        /// Computes an additive checksum, not a polynomial CRC. Each byte is taken as signed, from
        /// -128 to 127, its index is added, and the result is summed as uint. For {0x01, 0xFF}: 1 +
        /// 0 = 1, then -1 + 1 = 0, giving 1. Null or empty input returns 0, the same as data whose
        /// terms sum to 0.
        /// </summary>
        static public uint Crc(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return 0;

            uint crc = 0;
            uint iterations;
            int length = bytes.Length;

            int offset = 0;
            crc = 0;
            for (iterations = 0; iterations < length; iterations++)
            {
                // sbyte plus uint is evaluated as long, so a negative term such as -128 at index 0
                // becomes 4294967168 through the unchecked cast.
                crc += unchecked((uint)(((sbyte)bytes[offset]) + iterations));
                offset++;
            }
            return crc;
        }

        /// <summary>
        /// Reads the whole file with Utility.FileToBinary and checksums the bytes. A null or empty
        /// array from that call yields 0.
        /// </summary>
        static public uint Crc(string sFileName)
        {
            return Crc(Utility.FileToBinary(sFileName));
        }

        public override List<string> Indexes => new List<string> { INDEX_RECORDTYPE_RECORDID };
    }
}
