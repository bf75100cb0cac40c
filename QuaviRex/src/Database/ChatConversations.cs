/*
 * Defines the chat conversations table and prunes conversations no longer in use. DeleteClosed
 * loads every conversation and decodes its multi-user owner list. It deletes a conversation unless
 * some owner still has Notify set. Even then, a conversation untouched for three days or more is
 * deleted. Change tracking uses modifiedHH and creation time uses createDate.
 */
using QuaviRex.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace QuaviRex.Database
{
    public class ChatConversations : BaseTable
    {
        private const string TAG = "ChatConversations";

        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME +
            "(" +
            Fields.ID + " " + DbHelper.COLUMN_PRIMARY_KEY + ", " +
            Fields.MODIFIED_HH + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.RECORD_TYPE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_102 + ", " +
            Fields.CREATEDATE + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.USERID + " " + DbHelper.COLUMN_TYPE_INTEGER + " " + DbHelper.COLUMN_DEFAULT_0 + ", " +
            Fields.MULTIUSERID + " " + DbHelper.COLUMN_TYPE_STRING + " " + DbHelper.COLUMN_DEFAULT_EMPTY_STRING +
            ")";

        /// <summary>
        /// The name of the table
        /// </summary>
        public const string TABLE_NAME = "chatconversations";

        public const RecordType Type = RecordType.ChatConversations;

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
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            return null;
        }

        public ChatConversations(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// Any exception, including one raised by a single row, ends the whole pass and is only
        /// logged. Conversations after the failing row are not examined in that run.
        /// </summary>
        public void DeleteClosed()
        {
            try
            {
                using (DataTable conversations = GetRecords())
                {
                    if (conversations != null && conversations.Rows.Count > 0)
                    {
                        foreach (DataRow drConversation in conversations.Rows)
                        {
                            bool bShouldDelete = true;
                            // A conversation with no decoded owners, or none with Notify set, is
                            // deleted. One owner with Notify is enough to keep it, so the loop
                            // stops at the first such owner.
                            List<MultiUserOwnerInfo> multiUsers = FromMultiUserID(drConversation[Fields.MULTIUSERID] as string);
                            if (multiUsers != null && multiUsers.Count > 0)
                            {
                                foreach (MultiUserOwnerInfo item in multiUsers)
                                {
                                    if (item.Notify)
                                    {
                                        bShouldDelete = false;
                                        break;
                                    }
                                }
                            }

                            // Kept conversations still get the age check, so a conversation with a
                            // notifying owner does not persist forever.
                            if (!bShouldDelete)
                            {
                                // Delete it anyway if it has not been modified for 3 days
                                DateTime dtMs = ToDateTime((long)drConversation[Fields.MODIFIED_HH]).ToLocalTime();
                                // modifiedHH is converted to local time before comparing with
                                // DateTime.Now. A value 4 days old gives 4 >= 3 and is deleted;
                                // one 2.5 days old is kept.
                                if ((DateTime.Now - dtMs).TotalDays >= 3)
                                {
                                    bShouldDelete = true;
                                }
                            }

                            // Delete the conversation
                            if (bShouldDelete)
                            {
                                // The ID is read from the in-memory row already loaded, and each
                                // deletion is logged with that ID.
                                long lConversationID = (long)drConversation[Fields.ID];
                                DeleteRecord(lConversationID);
                                Log.d(TAG, "DeleteClosed() Deleting conversation id: " + lConversationID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "DeleteClosed()", ex);
            }
        }

        public class Fields
        {
            public const string ID = "autoid";
            public const string RECORD_TYPE = "recordType";
            public const string MODIFIED_HH = "modifiedHH";
            public const string CREATEDATE = "createDate";
            public const string USERID = "userID";
            public const string MULTIUSERID = "multiUserID";

            public const short COL_ID = 0;
            public const short COL_MODIFIED_HH = 1;
            public const short COL_CREATEDATE = 2;
            public const short COL_USERID = 3;
            public const short COL_MULTIUSERID = 4;

            public static readonly string[] ALL_FIELDS = { ID, MODIFIED_HH, CREATEDATE, USERID, MULTIUSERID };
        }
    }
}
