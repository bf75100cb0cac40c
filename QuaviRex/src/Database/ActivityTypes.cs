/*
 * Maps the activityTypes table: its schema, its column names and positions, the UI-mode values
 * each type belongs to, and the base-table hooks that tell the shared code which columns hold the
 * ID, the modified time and the create date. AddDefaults seeds the table once, inside one
 * transaction, by passing localized and English names through the two AddDefault overloads. Those
 * overloads build a column-to-value map and hand it to AddRecord. GetRecordData turns a row read
 * with the column list from GetFields back into an ActivityTypeData by position, so that list, the
 * COL_ indexes and the copy must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using QuaviRex.Helpers;

namespace QuaviRex.Database
{
    public class ActivityTypes : BaseTable
    {
        /// <summary>
        /// Log tag returned by GetTag for the shared table code.
        /// </summary>
        private const string TAG = "ActivityTypes";

        // --------------------------------------------------------------------------------
        // Create Table
        // --------------------------------------------------------------------------------
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS activityTypes(_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, name TEXT DEFAULT '', nameEnglish TEXT DEFAULT '', nameEnglishVariant1 TEXT DEFAULT '', abbreviation TEXT DEFAULT '', abbreviationEnglish TEXT DEFAULT '', uiMode INTEGER DEFAULT 0, emoji TEXT DEFAULT '', modifiedHH INTEGER DEFAULT 0, createDate INTEGER DEFAULT 0)";

        public class Fields
        {
            /// <summary>
            /// Column list returned by GetFields; this order is the row layout GetRecordData reads,
            /// so adding or moving a name means shifting the matching COL_ constant too.
            /// </summary>
            public static readonly string[] ALL_FIELDS =
            {
                ID,
                NAME,
                NAME_ENGLISH,
                NAME_ENGLISH_VARIANT1,
                ABBREVIATION,
                ABBREVIATION_ENGLISH,
                UI_MODE,
                EMOJI,
                MODIFIED_HH,
                CREATEDATE
            };

            public const string ID                      = "_id";
            public const string NAME                    = "name";
            public const string NAME_ENGLISH            = "nameEnglish";
            public const string NAME_ENGLISH_VARIANT1   = "nameEnglishVariant1";
            public const string ABBREVIATION            = "abbreviation";
            public const string ABBREVIATION_ENGLISH    = "abbreviationEnglish";
            public const string UI_MODE                 = "uiMode";
            public const string EMOJI                   = "emoji";
            public const string MODIFIED_HH             = "modifiedHH";
            public const string CREATEDATE              = "createDate";

            /// <summary>
            /// Zero-based positions into ALL_FIELDS, not into the CREATE TABLE text; the two orders
            /// coincide here because both list the columns the same way.
            /// </summary>
            public const short COL_ID                   = 0;
            public const short COL_NAME                 = 1;
            public const short COL_NAME_ENGLISH         = 2;
            public const short COL_NAME_ENGLISH_VARIANT1 = 3;
            public const short COL_ABBREVIATION         = 4;
            public const short COL_ABBREVIATION_ENGLISH = 5;
            public const short COL_UI_MODE              = 6;
            public const short COL_EMOJI                = 7;
            public const short COL_MODIFIED_HH          = 8;
            public const short COL_CREATEDATE           = 9;
        }

        /// <summary>
        /// Single-bit values, 1 and 2, stored as a long in uiMode; every row AddDefaults seeds gets
        /// exactly one of them.
        /// </summary>
        public enum UIMode
        {
            Act = (1 << 0),
            Goldmine = (1 << 1)
        }

        public const string TABLE_NAME = "activityTypes";
        /// <summary>
        /// Exposed through Indexes; IF NOT EXISTS lets the statement run again against a database
        /// that already has the index without raising an error.
        /// </summary>
        public const string INDEX_UI_MODE = "CREATE INDEX IF NOT EXISTS IndexUIMode ON activityTypes (uiMode)";
        /// <summary>
        /// The table has no record type of its own, so GetRecordType reports Unknown.
        /// </summary>
        public const BaseTable.RecordType Type = RecordType.Unknown;

        /// <summary>
        /// Fallback emoji used for every seeded type that isn't given one of its own.
        /// </summary>
        public const string EmojiDefault = "\uD83D\uDCC5"; // calendar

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
        /// The table has no soft-delete column, so this returns null, whereas ContactNotes names
        /// clxdeleted here.
        /// </summary>
        public override string GetDeletedField()
        {
            return null;
        }

        // --------------------------------------------------------------------------------
        // Constructors
        // --------------------------------------------------------------------------------

        public ActivityTypes(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// Seeds 23 built-in activity types, 8 under UIMode.Act and 15 under UIMode.Goldmine, but
        /// only when the table has no rows at all. A table holding even one record is left
        /// untouched, so repeated calls add nothing once any row exists.
        /// </summary>
        public void AddDefaults()
        {
            long numRecords = GetRecordCount();

            if (numRecords == 0)
            {
                // All the inserts run inside one transaction, which is committed after the last
                // AddDefault.
                BeginTransaction();
                string emojiAct = EmojiDefault;

                // The arguments are the localized name, the English name, the localized
                // abbreviation, the English abbreviation, the mode and the emoji; this 6-argument
                // overload leaves the English variant null.
                AddDefault(
                    App.GetString("ActivityTypeCall"),
                    "Call",
                    App.GetString("ActivityTypeCallAbbreviation"),
                    "C",
                    UIMode.Act,
                    "\uD83D\uDCDE");
                AddDefault(
                    App.GetString("ActivityTypeMeeting"),
                    "Meet",
                    App.GetString("ActivityTypeMeetingAbbreviation"),
                    "M",
                    UIMode.Act,
                    "\uD83E\uDD1D");
                AddDefault(
                    App.GetString("ActivityTypeToDo"),
                    "To-Do",
                    "Todo",
                    App.GetString("ActivityTypeToDoAbbreviation"),
                    "T",
                    UIMode.Act,
                    "\u2611");
                AddDefault(
                    App.GetString("ActivityTypePersonalActivity"),
                    "Personal Activity",
                    App.GetString("ActivityTypePersonal_activityAbbreviation"),
                    "P",
                    UIMode.Act,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeVacation"),
                    "Vacation",
                    App.GetString("ActivityTypeVacationAbbreviation"),
                    "V",
                    UIMode.Act,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeOpportunity"),
                    "Opportunity",
                    App.GetString("ActivityTypeOpportunityAbbreviation"),
                    "OP",
                    UIMode.Act,
                    emojiAct);
                // Event and Other, like Call, are seeded once per mode with the same names and
                // abbreviations, so only uiMode tells such a pair of rows apart.
                AddDefault(
                    App.GetString("ActivityTypeEvent"),
                    "Event",
                    App.GetString("ActivityTypeEventAbbreviation"),
                    "E",
                    UIMode.Act,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeOther"),
                    "Other",
                    App.GetString("ActivityTypeOtherAbbreviation"),
                    "O",
                    UIMode.Act,
                    emojiAct);
                // From here on every row is UIMode.Goldmine. English abbreviations aren't unique
                // across the table: 'T' is both the Act To-Do and this mode's Action, and 'M' is
                // both Meet and E-Mail.
                AddDefault(
                    App.GetString("ActivityTypeForm"),
                    "Form",
                    App.GetString("ActivityTypeFormAbbreviation"),
                    "L",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeAppointment"),
                    "Appt",
                    App.GetString("ActivityTypeAppointmentAbbreviation"),
                    "A",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeAction"),
                    "Action",
                    App.GetString("ActivityTypeActionAbbreviation"),
                    "T",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeEmail"),
                    "E-Mail",
                    "Email",
                    App.GetString("ActivityTypeEmailAbbreviation"),
                    "M",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeEvent"),
                    "Event",
                    App.GetString("ActivityTypeEventAbbreviation"),
                    "E",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeOther"),
                    "Other",
                    App.GetString("ActivityTypeOtherAbbreviation"),
                    "O",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeCall"),
                    "Call",
                    App.GetString("ActivityTypeCallAbbreviation"),
                    "C",
                    UIMode.Goldmine,
                    "\uD83D\uDCDE");
                AddDefault(
                    App.GetString("ActivityTypeSale"),
                    "Sale",
                    App.GetString("ActivityTypeSaleAbbreviation"),
                    "S",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeTodo"),
                    "Todo",
                    "To-Do",
                    App.GetString("ActivityTypeTodoAbbreviation"),
                    "D",
                    UIMode.Goldmine,
                    "\u2611");
                // The six rows from Anniversary through Occasion all share the English
                // abbreviation 'B'.
                AddDefault(
                    App.GetString("ActivityTypeAnniversary"),
                    "Anniversary",
                    App.GetString("ActivityTypeAnniversaryAbbreviation"),
                    "B",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeBirthday"),
                    "Birthday",
                    App.GetString("ActivityTypeBirthdayAbbreviation"),
                    "B",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeFestival"),
                    "Festival",
                    App.GetString("ActivityTypeFestivalAbbreviation"),
                    "B",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeReunion"),
                    "Reunion",
                    App.GetString("ActivityTypeReunionAbbreviation"),
                    "B",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeRetreat"),
                    "Retreat",
                    App.GetString("ActivityTypeRetreatAbbreviation"),
                    "B",
                    UIMode.Goldmine,
                    emojiAct);
                AddDefault(
                    App.GetString("ActivityTypeOccasion"),
                    "Occasion",
                    App.GetString("ActivityTypeOccasionAbbreviation"),
                    "B",
                    UIMode.Goldmine,
                    emojiAct);
                // Ends the transaction begun above, once all 23 inserts have run.
                CommitTransaction();
            }
        }

        /// <summary>
        /// Short overload for types with no second English spelling; it forwards null as the
        /// variant.
        /// </summary>
        private void AddDefault(string sName, string sNameEnglish, string sAbbreviation, string sAbbreviationEnglish, UIMode mode, string sEmoji)
        {
            AddDefault(sName, sNameEnglish, null, sAbbreviation, sAbbreviationEnglish, mode, sEmoji);
        }

        /// <summary>
        /// Builds one row as a map from column name to value and inserts it through AddRecord. The
        /// keys come from Fields, and _id is left out so the AUTOINCREMENT key assigns it.
        /// </summary>
        private void AddDefault(string sName, string sNameEnglish, string sNameEnglish2, string sAbbreviation, string sAbbreviationEnglish, UIMode mode, string sEmoji)
        {
            Dictionary<string, object> mapValues = new Dictionary<string, object>();
            // The time is read once, so modifiedHH and createDate get the same converted
            // timestamp.
            var dateNow = DateTime.UtcNow;

            mapValues.Add(Fields.NAME, sName);
            mapValues.Add(Fields.NAME_ENGLISH, sNameEnglish);
            mapValues.Add(Fields.NAME_ENGLISH_VARIANT1, sNameEnglish2);
            mapValues.Add(Fields.ABBREVIATION, sAbbreviation);
            mapValues.Add(Fields.ABBREVIATION_ENGLISH, sAbbreviationEnglish);
            // The enum is stored as its numeric value widened to long; for example, Goldmine is
            // stored as 2.
            mapValues.Add(Fields.UI_MODE, (long)mode);
            mapValues.Add(Fields.EMOJI, sEmoji);
            mapValues.Add(Fields.MODIFIED_HH, ToDateTime(dateNow, true));
            mapValues.Add(Fields.CREATEDATE, ToDateTime(dateNow, true));

            AddRecord(mapValues);
        }

        /// <summary>
        /// Copies a row into ActivityTypeData by column position, so the row must have been read in
        /// ALL_FIELDS order; a null row gives null. modifiedHH and createDate are not copied.
        /// </summary>
        public ActivityTypeData GetRecordData(DataRow record)
        {
            ActivityTypeData retval = null;

            if (record != null)
            {
                // Make sure same order as Fields class above
                retval = new ActivityTypeData();

                // ID and uiMode are unboxed directly as long, so those cells must hold Int64
                // values, or the cast throws InvalidCastException. The text cells use 'as' and so
                // become null on DBNull.
                retval.ID = (long)record[Fields.COL_ID];
                retval.Name = record[Fields.COL_NAME] as string;
                retval.NameEnglish = record[Fields.COL_NAME_ENGLISH] as string;
                retval.NameEnglishVariant1 = record[Fields.COL_NAME_ENGLISH_VARIANT1] as string;
                retval.Abbreviation = record[Fields.COL_ABBREVIATION] as string;
                retval.AbbreviationEnglish = record[Fields.COL_ABBREVIATION_ENGLISH] as string;
                // The long is narrowed to int after the unbox; for example, a stored 1 yields
                // UIMode 1, which is Act.
                retval.UIMode = (int)(long)record[Fields.COL_UI_MODE];
                retval.Emoji = record[Fields.COL_EMOJI] as string;
            }

            return retval;
        }

        /// <summary>
        /// A new list is built on every get, so changes a caller makes to it don't carry over to
        /// later reads.
        /// </summary>
        public override List<string> Indexes
        {
            get
            {
                return new List<string>()
                {
                    INDEX_UI_MODE
                };
            }
        }
    }
}
