/*
 * Maps the contactnotes table: its schema, the subset of columns read through GetFields with their
 * positions, the note-format codes, and the base-table hooks. Unlike those in ActivityTypes and
 * Templates, these hooks name a soft-delete column. BuildSearchSelection is a standalone static
 * helper that turns search text into a parameterized WHERE fragment, plus its arguments, for
 * matching subject or note.
 */
using System.Data.Common;
using System.Collections.Generic;

namespace QuaviRex.Database
{
    public class ContactNotes : BaseTable
    {
        private const string TAG = "ContactNotes";

        // --------------------------------------------------------------------------------
        // Create Table
        // --------------------------------------------------------------------------------
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS contactnotes(autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, id TEXT, note TEXT DEFAULT '', subject TEXT DEFAULT '', modifiedPC INTEGER DEFAULT 0, modifiedHH INTEGER DEFAULT 0, clxdeleted INTEGER DEFAULT 0, recordType INTEGER DEFAULT 21000, private INTEGER DEFAULT 0, contactID INTEGER DEFAULT 0, date INTEGER DEFAULT 0, createDate INTEGER DEFAULT 0, noteType TEXT DEFAULT '', noteFormat INTEGER DEFAULT 0)";

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// The single entry puts key at position 3, which is the private column in ALL_FIELDS.
            /// </summary>
            key = Fields.COL_PRIVATE,
        }

        public class Fields
        {
            /// <summary>
            /// Read order used with the COL_ indexes. The list has 11 names; recordType and
            /// clxdeleted are table columns but are not among them.
            /// </summary>
            public static readonly string[] ALL_FIELDS =
            {
                ID,
                SUBJECT,
                NOTE,
                PRIVATE,
                MODIFIED_HH,
                MODIFIED_PC,
                CONTACTID,
                DATE,
                CREATEDATE,
                NOTE_TYPE,
                NOTE_FORMAT
            };

            public const string ID               = "autoid";
            public const string SUBJECT          = "subject";
            public const string NOTE             = "note";
            public const string RECORD_TYPE      = "recordType";
            public const string MODIFIED_PC      = "modifiedPC";
            public const string MODIFIED_HH      = "modifiedHH";
            public const string SELLAZA_DELETED      = "clxdeleted";
            public const string PRIVATE          = "private";
            public const string CONTACTID        = "contactID";
            public const string DATE             = "date";
            public const string CREATEDATE       = "createDate";
            public const string NOTE_TYPE        = "noteType";
            public const string NOTE_FORMAT      = "noteFormat";

            /// <summary>
            /// Positions within ALL_FIELDS, which differ from the CREATE TABLE order: subject is 1
            /// here but comes after note in the table definition.
            /// </summary>
            public const short COL_ID            = 0;
            public const short COL_SUBJECT       = 1;
            public const short COL_NOTE          = 2;
            public const short COL_PRIVATE       = 3;
            public const short COL_MODIFIED_HH   = 4;
            public const short COL_MODIFIED_PC   = 5;
            public const short COL_CONTACTID     = 6;
            public const short COL_DATE          = 7;
            public const short COL_CREATEDATE    = 8;
            public const short COL_NOTE_TYPE     = 9;
            public const short COL_NOTE_FORMAT   = 10;
        }

        /// <summary>
        /// Values stored in the noteFormat integer column; the schema default of 0 matches None.
        /// </summary>
        public enum NoteFormat
        {
            None = 0,
            DateDPC = 1,
            DateTimeDPC = 2,
            CL = 3
        }

        public const string TABLE_NAME = "contactnotes";
        public const BaseTable.RecordType Type = RecordType.ContactNote;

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

        /// <summary>
        /// Names clxdeleted as the soft-delete column for the shared code, even though GetFields
        /// doesn't include it.
        /// </summary>
        public override string GetDeletedField()
        {
            return Fields.SELLAZA_DELETED;
        }

        // --------------------------------------------------------------------------------
        // Constructors
        // --------------------------------------------------------------------------------

        public ContactNotes(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// For null or empty text this sets the list to null and returns null, meaning no filter.
        /// Otherwise it returns 'subject LIKE ? OR note LIKE ?' with the same wrapped value twice,
        /// one for each placeholder. For example, 'bob' gives the arguments '%bob%' and '%bob%',
        /// which match bob anywhere in either column.
        /// </summary>
        public static string BuildSearchSelection(string sSearchText, out List<string> listSelectionArgs)
        {
            if (string.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }

            listSelectionArgs = new List<string>();

            string sSelection = "subject LIKE ?";
            listSelectionArgs.Add("%" + sSearchText + "%");

            // Arguments are added in placeholder order, so any new condition must append its value
            // at the matching position.
            sSelection += " OR note LIKE ?";
            listSelectionArgs.Add("%" + sSearchText + "%");

            return sSelection;
        }
    }
}
