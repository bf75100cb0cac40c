/*
 * Wraps any table given by name and field list at construction, so BaseTable's generic record
 * access can run against it. It supplies no create statement and returns null for the ID,
 * modified, create-date and deleted field names, and it reports RecordType.Unknown. The caller's
 * lock object becomes the TransactionLock, so transactions share that lock with other holders of
 * the same object.
 */
using System.Data.Common;

namespace QuaviRex.Database
{
    public class BaseTableImplementation : BaseTable
    {
        private const string TAG = "BaseTableImplementation";

        private string TABLE_NAME { get; set; }
        private string[] FIELDS { get; set; }

        public BaseTableImplementation(DbConnection dbConnection, Database db, string sTable, string[] sFields, object oTransactionLock) : base(dbConnection, db)
        {
            TABLE_NAME = sTable;
            FIELDS = sFields;
            TransactionLock = oTransactionLock;
        }

        public override string GetCreateDateField()
        {
            return null;
        }

        public override string GetCreateTable()
        {
            return null;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        public override string[] GetFields()
        {
            return FIELDS;
        }

        public override string GetIDField()
        {
            return null;
        }

        public override string GetModifiedField()
        {
            return null;
        }

        public override RecordType GetRecordType()
        {
            return RecordType.Unknown;
        }

        public override string GetTableName()
        {
            return TABLE_NAME;
        }

        public override string GetTag()
        {
            return TAG;
        }
    }
}
