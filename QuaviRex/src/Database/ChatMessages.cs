/*
 * Describes the SQLite chatmessages table and hands its schema and column names to BaseTable
 * through the Get* overrides. Each row carries a conversationId that references the id column of
 * the conversations table. The table keeps no deleted flag, so GetDeletedField reports null.
 */
using System.Data.Common;

namespace QuaviRex.Database
{
    /// <summary>
    /// Chat messages, each belonging to a conversation. Deleting the conversation removes its
    /// messages, provided SQLite foreign keys are enabled on the connection.
    /// </summary>
    public class ChatMessages : BaseTable
    {
        private const string TAG = "ChatMessages";

        public const string TABLE_NAME = "chatmessages";
        public const RecordType Type = BaseTable.RecordType.ChatMessages;

        /// <summary>
        /// An insert that leaves out recordType gets this column default. The ON DELETE CASCADE
        /// clause on conversationId ties each row's lifetime to its conversation row.
        /// </summary>
        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + "(" +
            "autoid" + " INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "modifiedHH" + " INTEGER DEFAULT 0, " +
            "recordType" + " INTEGER DEFAULT 102, " +
            "createDate" + " INTEGER DEFAULT 0, " +
            "userID" + " INTEGER DEFAULT 0, " +
            "message" + " TEXT DEFAULT '', " +
            "conversationId" + " INTEGER REFERENCES " + ChatConversations.TABLE_NAME + "(" + ChatConversations.Fields.ID + ") ON DELETE CASCADE" +
            ")";

        public new class Fields
        {
            public const string ID = "autoid";
            public const string RECORD_TYPE = "recordType";
            public const string MODIFIED_HH = "modifiedHH";
            public const string CREATEDATE = "createDate";
            public const string USERID = "userID";
            public const string MESSAGE = "message";
            public const string CONVERSATION_ID = "conversationId";

            /// <summary>
            /// Each COL_* value is a position in ALL_FIELDS, not in the CREATE TABLE column order.
            /// For example, COL_MESSAGE is 4 because message is the fifth entry, so both lists must
            /// change together.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_MODIFIED_HH = 1;
            public const short COL_CREATEDATE = 2;
            public const short COL_USERID = 3;
            public const short COL_MESSAGE = 4;
            public const short COL_CONVERSATION_ID = 5;

            /// <summary>
            /// recordType is not listed here, so the default selects do not return it.
            /// </summary>
            public static readonly string[] ALL_FIELDS =
            {
                ID,
                MODIFIED_HH,
                CREATEDATE,
                USERID,
                MESSAGE,
                CONVERSATION_ID,
            };
        }

        public override string GetCreateTable() { return CREATE_TABLE; }
        public override string GetTableName() { return TABLE_NAME; }
        public override string GetTag() { return TAG; }
        public override string[] GetFields() { return ChatMessages.Fields.ALL_FIELDS; }
        public override string GetIDField() { return ChatMessages.Fields.ID; }
        public override RecordType GetRecordType() { return Type; }
        public override string GetModifiedField() { return ChatMessages.Fields.MODIFIED_HH; }
        public override string GetCreateDateField() { return ChatMessages.Fields.CREATEDATE; }
        /// <summary>
        /// Null because CREATE_TABLE declares no deleted-flag column for messages.
        /// </summary>
        public override string GetDeletedField() { return null; }

        /// <summary>
        /// The connection and database object go straight to BaseTable, which the overrides above
        /// configure.
        /// </summary>
        public ChatMessages(DbConnection dbConnection, Database db) : base(dbConnection, db) { }
    }
}
