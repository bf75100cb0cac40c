/*
 * Defines the contacts table of a SQLite database: its schema, its indexes, its column names, the
 * fixed column order used for positional reads, and helpers that turn slot numbers into column
 * names and positions. AddConvertedFields adds label-based views of the numbered phone and address
 * slots to loaded DataTable rows. On save, the UpdateConvertedFields pair turns those views back
 * into raw slot keys, with the record overload filling gaps from the stored row before the plain
 * rewrite. Static helpers compose and parse addresses and personal names, and BuildSearchSelection
 * builds a parameterised WHERE clause whose argument list must stay in step with its '?' marks.
 * ALL_FIELDS, the COL_ constants and the Get...Col offsets must all agree.
 */
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace QuaviRex.Database
{
    /// <summary>
    /// Binds the contacts schema to BaseTable. Each override in this block only hands back a
    /// constant of this class, so a column rename is made in the constant and the override follows
    /// it. The getters near the end of the class return the category, user, link and private column
    /// names the same way. GetNotifyField returns null.
    /// </summary>
    public class Contacts : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
    {
        /// <summary>
        /// Passed as the first argument of each Log call in this class and returned by GetTag, so
        /// the static helpers and the instance methods share one tag.
        /// </summary>
        private const string TAG = "Contacts";

        /// <summary>
        /// Returns the statement text only; nothing runs here. Because the statement uses CREATE
        /// TABLE IF NOT EXISTS, running it on a database that already has a contacts table leaves
        /// that table exactly as it is. A column added to CREATE_TABLE therefore does not reach an
        /// existing table through this statement, and a read of ALL_FIELDS naming that column would
        /// find no such column there.
        /// </summary>
        public override String GetCreateTable()
        {
            return Contacts.CREATE_TABLE;
        }

        /// <summary>
        /// The same text as TABLE_NAME, which the search clause also uses to qualify clxcategory.
        /// </summary>
        public override String GetTableName()
        {
            return Contacts.TABLE_NAME;
        }

        public override String GetTag()
        {
            return Contacts.TAG;
        }

        /// <summary>
        /// Returns the shared static array itself, not a copy, so callers must not write into it.
        /// Its order gives every COL_ constant, the FieldIndex values and the Get...Col helpers
        /// their meaning. A query that selects these names in a different order makes all three
        /// point at the wrong columns.
        /// </summary>
        public override string[] GetFields()
        {
            return Contacts.Fields.ALL_FIELDS;
        }

        /// <summary>
        /// The key is autoid, the INTEGER PRIMARY KEY AUTOINCREMENT column and position 0 of
        /// ALL_FIELDS. It is not the TEXT column named id that UNUSED_ID refers to.
        /// </summary>
        public override string GetIDField()
        {
            return Contacts.Fields.ID;
        }

        /// <summary>
        /// Matches the Type constant further down; both give RecordType.Contact.
        /// </summary>
        public override RecordType GetRecordType()
        {
            return RecordType.Contact;
        }

        /// <summary>
        /// modifiedHH is an INTEGER that defaults to 0, so a row inserted without it reads 0.
        /// INDEX_MODIFIEDHH keys it together with autoid, so rows that share a value still sit in a
        /// fixed order in that index.
        /// </summary>
        public override string GetModifiedField()
        {
            return Contacts.Fields.MODIFIED_HH;
        }

        /// <summary>
        /// The deleted flag lives in clxdeleted, an INTEGER that defaults to 0. The constant's name
        /// differs from the column name, so trace uses through the constant rather than by
        /// searching for the column text.
        /// </summary>
        public override string GetDeletedField()
        {
            return Contacts.Fields.SELLAZA_DELETED;
        }

        /// <summary>
        /// createDate is an INTEGER defaulting to 0 and has its own index, INDEX_CREATEDATE. That
        /// index has no collation because the column holds numbers.
        /// </summary>
        public override string GetCreateDateField()
        {
            return Contacts.Fields.CREATEDATE;
        }

        /// <summary>
        /// Holds no state of its own; the connection and the database go straight to BaseTable.
        /// </summary>
        public Contacts(DbConnection dbConnection, Database db) : base(dbConnection, db)
        {
        }

        /// <summary>
        /// The column order here does not match ALL_FIELDS, and positional reads always use the
        /// ALL_FIELDS order. Most TEXT columns default to '' and most numeric ones to 0.
        /// externalId, id, the three addrCustomLabel columns, pictureFile, pictureFileSquare,
        /// pictureLocSquare and the phoneQuickdial columns have no default, so they hold NULL when
        /// an insert omits them. recordType defaults to 1. AddConvertedFields casts the phone and
        /// address label, coordinate and map type columns straight to long or double, which works
        /// for rows that took these defaults.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS contacts(" +
            "autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT" +
            ", anniversary TEXT DEFAULT ''" +
            ", birthday TEXT DEFAULT ''" +
            ", children TEXT DEFAULT ''" +
            ", companyName TEXT DEFAULT ''" +
            ", displayText TEXT DEFAULT ''" +
            ", externalId TEXT" +
            ", extraDetails TEXT DEFAULT ''" +
            ", firstName TEXT DEFAULT ''" +
            ", id TEXT" +
            ", imAvatarLoc TEXT DEFAULT ''" +
            ", jobTitle TEXT DEFAULT ''" +
            ", lastName TEXT DEFAULT ''" +
            ", middleName TEXT DEFAULT ''" +
            ", nickname TEXT DEFAULT ''" +
            ", notes TEXT DEFAULT ''" +
            ", prefix TEXT DEFAULT ''" +
            ", spouse TEXT DEFAULT ''" +
            ", suffix TEXT DEFAULT ''" +
            ", url TEXT DEFAULT ''" +
            ", clxcategory TEXT DEFAULT ''" +
            ", modifiedPC INTEGER DEFAULT 0" +
            ", modifiedHH INTEGER DEFAULT 0" +
            ", clxdeleted INTEGER DEFAULT 0" +
            ", addrCity1 TEXT DEFAULT ''" +
            ", addrCountry1 TEXT DEFAULT ''" +
            ", addrCustomLabel1 TEXT" +
            ", addrFreeformAddress1 TEXT DEFAULT ''" +
            ", addrLabel1 INTEGER DEFAULT 0" +
            ", addrState1 TEXT DEFAULT ''" +
            ", addrStreetAddress1 TEXT DEFAULT ''" +
            ", addrZipCode1 TEXT DEFAULT ''" +
            ", addrCity2 TEXT DEFAULT ''" +
            ", addrCountry2 TEXT DEFAULT ''" +
            ", addrCustomLabel2 TEXT" +
            ", addrFreeformAddress2 TEXT DEFAULT ''" +
            ", addrLabel2 INTEGER DEFAULT 0" +
            ", addrState2 TEXT DEFAULT ''" +
            ", addrStreetAddress2 TEXT DEFAULT ''" +
            ", addrZipCode2 TEXT DEFAULT ''" +
            ", addrCity3 TEXT DEFAULT ''" +
            ", addrCountry3 TEXT DEFAULT ''" +
            ", addrCustomLabel3 TEXT" +
            ", addrFreeformAddress3 TEXT DEFAULT ''" +
            ", addrLabel3 INTEGER DEFAULT 0" +
            ", addrState3 TEXT DEFAULT ''" +
            ", addrStreetAddress3 TEXT DEFAULT ''" +
            ", addrZipCode3 TEXT DEFAULT ''" +
            ", customName1 TEXT DEFAULT ''" +
            ", customValue1 TEXT DEFAULT ''" +
            ", customName2 TEXT DEFAULT ''" +
            ", customValue2 TEXT DEFAULT ''" +
            ", customName3 TEXT DEFAULT ''" +
            ", customValue3 TEXT DEFAULT ''" +
            ", customName4 TEXT DEFAULT ''" +
            ", customValue4 TEXT DEFAULT ''" +
            ", customName5 TEXT DEFAULT ''" +
            ", customValue5 TEXT DEFAULT ''" +
            ", customName6 TEXT DEFAULT ''" +
            ", customValue6 TEXT DEFAULT ''" +
            ", customName7 TEXT DEFAULT ''" +
            ", customValue7 TEXT DEFAULT ''" +
            ", customName8 TEXT DEFAULT ''" +
            ", customValue8 TEXT DEFAULT ''" +
            ", customName9 TEXT DEFAULT ''" +
            ", customValue9 TEXT DEFAULT ''" +
            ", emailCustomLabel1 TEXT DEFAULT ''" +
            ", emailLabel1 INTEGER DEFAULT 0" +
            ", emailValue1 TEXT DEFAULT ''" +
            ", emailCustomLabel2 TEXT DEFAULT ''" +
            ", emailLabel2 INTEGER DEFAULT 0" +
            ", emailValue2 TEXT DEFAULT ''" +
            ", emailCustomLabel3 TEXT DEFAULT ''" +
            ", emailLabel3 INTEGER DEFAULT 0" +
            ", emailValue3 TEXT DEFAULT ''" +
            ", imCustomLabel1 TEXT DEFAULT ''" +
            ", imLabel1 INTEGER DEFAULT 0" +
            ", imServiceProtocol1 INTEGER DEFAULT 0" +
            ", imValue1 TEXT DEFAULT ''" +
            ", imCustomLabel2 TEXT DEFAULT ''" +
            ", imLabel2 INTEGER DEFAULT 0" +
            ", imServiceProtocol2 INTEGER DEFAULT 0" +
            ", imValue2 TEXT DEFAULT ''" +
            ", imCustomLabel3 TEXT DEFAULT ''" +
            ", imLabel3 INTEGER DEFAULT 0" +
            ", imServiceProtocol3 INTEGER DEFAULT 0" +
            ", imValue3 TEXT DEFAULT ''" +
            ", phoneCustomLabel1 TEXT DEFAULT ''" +
            ", phoneLabel1 INTEGER DEFAULT 0" +
            ", phoneValue1 TEXT DEFAULT ''" +
            ", phoneCustomLabel2 TEXT DEFAULT ''" +
            ", phoneLabel2 INTEGER DEFAULT 0" +
            ", phoneValue2 TEXT DEFAULT ''" +
            ", phoneCustomLabel3 TEXT DEFAULT ''" +
            ", phoneLabel3 INTEGER DEFAULT 0" +
            ", phoneValue3 TEXT DEFAULT ''" +
            ", phoneCustomLabel4 TEXT DEFAULT ''" +
            ", phoneLabel4 INTEGER DEFAULT 0" +
            ", phoneValue4 TEXT DEFAULT ''" +
            ", phoneCustomLabel5 TEXT DEFAULT ''" +
            ", phoneLabel5 INTEGER DEFAULT 0" +
            ", phoneValue5 TEXT DEFAULT ''" +
            ", phoneCustomLabel6 TEXT DEFAULT ''" +
            ", phoneLabel6 INTEGER DEFAULT 0" +
            ", phoneValue6 TEXT DEFAULT ''" +
            ", phoneCustomLabel7 TEXT DEFAULT ''" +
            ", phoneLabel7 INTEGER DEFAULT 0" +
            ", phoneValue7 TEXT DEFAULT ''" +
            ", phoneCustomLabel8 TEXT DEFAULT ''" +
            ", phoneLabel8 INTEGER DEFAULT 0" +
            ", phoneValue8 TEXT DEFAULT ''" +
            ", phoneCustomLabel9 TEXT DEFAULT ''" +
            ", phoneLabel9 INTEGER DEFAULT 0" +
            ", phoneValue9 TEXT DEFAULT ''" +
            ", phoneCustomLabel10 TEXT DEFAULT ''" +
            ", phoneLabel10 INTEGER DEFAULT 0" +
            ", phoneValue10 TEXT DEFAULT ''" +
            ", urlLabel1 TEXT DEFAULT ''" +
            ", urlURL1 TEXT DEFAULT ''" +
            ", urlLabel2 TEXT DEFAULT ''" +
            ", urlURL2 TEXT DEFAULT ''" +
            ", urlLabel3 TEXT DEFAULT ''" +
            ", urlURL3 TEXT DEFAULT ''" +
            ", pictureLocSquare BLOB" +
            ", recordType INTEGER DEFAULT 1" +
            ", pictureFile TEXT" +
            ", phoneQuickdial1 TEXT" +
            ", phoneQuickdial2 TEXT" +
            ", phoneQuickdial3 TEXT" +
            ", phoneQuickdial4 TEXT" +
            ", phoneQuickdial5 TEXT" +
            ", phoneQuickdial6 TEXT" +
            ", phoneQuickdial7 TEXT" +
            ", phoneQuickdial8 TEXT" +
            ", phoneQuickdial9 TEXT" +
            ", phoneQuickdial10 TEXT" +
            ", pictureFileSquare TEXT" +
            ", version INTEGER DEFAULT 0" +
            ", urlLabelValue1 TEXT DEFAULT ''" +
            ", urlLabelValue2 TEXT DEFAULT ''" +
            ", urlLabelValue3 TEXT DEFAULT ''" +
            ", fullName TEXT DEFAULT ''" +
            ", multiCategory TEXT DEFAULT ''" +
            ", private INTEGER DEFAULT 0" +
            ", wirelessID TEXT DEFAULT ''" +
            ", ringtoneID INTEGER DEFAULT 0" +
            ", modifiedForAndroid INTEGER DEFAULT 0" +
            ", androidAccountName TEXT DEFAULT ''" +
            ", androidAccountType TEXT DEFAULT ''" +
            ", multiContactIds TEXT DEFAULT ''" +
            ", multiContactNames TEXT DEFAULT ''" +
            ", hasNote INTEGER DEFAULT 0" +
            ", hasHistory INTEGER DEFAULT 0" +
            ", department TEXT DEFAULT ''" +
            ", addrLong1 REAL DEFAULT 0" +
            ", addrLat1 REAL DEFAULT 0" +
            ", addrLong2 REAL DEFAULT 0" +
            ", addrLat2 REAL DEFAULT 0" +
            ", addrLong3 REAL DEFAULT 0" +
            ", addrLat3 REAL DEFAULT 0" +
            ", phoneDisplay TEXT DEFAULT ''" +
            ", addrMapType1 INTEGER DEFAULT 0" +
            ", addrMapType2 INTEGER DEFAULT 0" +
            ", addrMapType3 INTEGER DEFAULT 0" +
            ", addrMapFile1 TEXT DEFAULT ''" +
            ", addrMapFile2 TEXT DEFAULT ''" +
            ", addrMapFile3 TEXT DEFAULT ''" +
            ", addrMapFileOther1 TEXT DEFAULT ''" +
            ", addrMapFileOther2 TEXT DEFAULT ''" +
            ", addrMapFileOther3 TEXT DEFAULT ''" +
            ", hasAttachment INTEGER DEFAULT 0" +
            ", nextActionTextA TEXT DEFAULT ''" +
            ", nextActionTextD TEXT DEFAULT ''" +
            ", nextActionTextT TEXT DEFAULT ''" +
            ", nextActionIDA INTEGER DEFAULT 0" +
            ", nextActionIDD INTEGER DEFAULT 0" +
            ", nextActionIDT INTEGER DEFAULT 0" +
            ", nextActionTimeA INTEGER DEFAULT 0" +
            ", nextActionTimeD INTEGER DEFAULT 0" +
            ", nextActionTimeT INTEGER DEFAULT 0" +
            ", searchName TEXT DEFAULT ''" +
            ", searchCompany TEXT DEFAULT ''" +
            ", multiContactEmails TEXT DEFAULT ''" +
            ", createDate INTEGER DEFAULT 0" +
            ", assistantName TEXT DEFAULT ''" +
            ", hoursJSON TEXT DEFAULT ''" +
            ", timezone TEXT DEFAULT ''" +
            ", userID INTEGER DEFAULT 0" +
            ", customName10 TEXT DEFAULT ''" +
            ", customValue10 TEXT DEFAULT ''" +
            ", customName11 TEXT DEFAULT ''" +
            ", customValue11 TEXT DEFAULT ''" +
            ", customName12 TEXT DEFAULT ''" +
            ", customValue12 TEXT DEFAULT ''" +
            ", customName13 TEXT DEFAULT ''" +
            ", customValue13 TEXT DEFAULT ''" +
            ", customName14 TEXT DEFAULT ''" +
            ", customValue14 TEXT DEFAULT ''" +
            ", customName15 TEXT DEFAULT ''" +
            ", customValue15 TEXT DEFAULT ''" +
            ", customName16 TEXT DEFAULT ''" +
            ", customValue16 TEXT DEFAULT ''" +
            ", customName17 TEXT DEFAULT ''" +
            ", customValue17 TEXT DEFAULT ''" +
            ", customName18 TEXT DEFAULT ''" +
            ", customValue18 TEXT DEFAULT ''" +
            ", customName19 TEXT DEFAULT ''" +
            ", customValue19 TEXT DEFAULT ''" +
            ", customName20 TEXT DEFAULT ''" +
            ", customValue20 TEXT DEFAULT ''" +
            ", multiUserID TEXT DEFAULT ''" +
            ", subscribed INTEGER DEFAULT 0" +
            ", aweberID TEXT DEFAULT ''" +
            ", lastNoteTableBuild INTEGER DEFAULT 0" +
            ")";
        /// <summary>
        /// Also used to qualify clxcategory in the search clause. Some table columns have no entry
        /// in ALL_FIELDS: extraDetails, imAvatarLoc, url, pictureLocSquare and phoneQuickdial1 to
        /// 10. A read through ALL_FIELDS therefore never returns them, and no COL_ position exists
        /// for them.
        /// </summary>
        public const string TABLE_NAME = "contacts";
        
        /// <summary>
        /// Sort key for listing by company: company, then last name, then first name, all
        /// case-insensitive, with autoid last so equal names keep a fixed order. SQLite can only
        /// use it for an ORDER BY that names the same columns in this order with the same NOCASE
        /// collation. Changing the collation in a query, or in this statement, stops the index from
        /// serving that sort.
        /// </summary>
        public const string INDEX_COMPANY = "CREATE INDEX IF NOT EXISTS IndexCompanyName2 " +
            "ON contacts (companyName COLLATE NOCASE, lastName COLLATE NOCASE, firstName COLLATE NOCASE, autoid)";
        /// <summary>
        /// Same shape as INDEX_COMPANY but keyed by first name, then last name, then autoid, with
        /// no company column.
        /// </summary>
        public const string INDEX_FIRSTNAME = "CREATE INDEX IF NOT EXISTS IndexFirstName2 " +
            "ON contacts (firstName COLLATE NOCASE, lastName COLLATE NOCASE, autoid)";
        /// <summary>
        /// Mirror of INDEX_FIRSTNAME with last name first, for listings sorted by surname.
        /// </summary>
        public const string INDEX_LASTNAME = "CREATE INDEX IF NOT EXISTS IndexLastName2 " +
            "ON contacts (lastName COLLATE NOCASE, firstName COLLATE NOCASE, autoid)";
        /// <summary>
        /// File-as listing: displayText first, then last name, first name and company, then autoid.
        /// It is the only plain index here that carries four name columns.
        /// </summary>
        public const string INDEX_FILEAS = "CREATE INDEX IF NOT EXISTS IndexFileAs " +
            "ON contacts (displayText COLLATE NOCASE, lastName COLLATE NOCASE, firstName COLLATE NOCASE, companyName COLLATE NOCASE, autoid)";
        /// <summary>
        /// A single-column index on createDate, with no collation because the column is an INTEGER.
        /// </summary>
        public const string INDEX_CREATEDATE = "CREATE INDEX IF NOT EXISTS IndexCreateDate ON contacts (createDate)";
        /// <summary>
        /// Pairs modifiedHH with autoid, so a range scan over the modified value also comes out in
        /// key order for equal values.
        /// </summary>
        public const string INDEX_MODIFIEDHH = "CREATE INDEX IF NOT EXISTS IndexModifiedHH ON contacts (modifiedHH, autoid)";
        /// <summary>
        /// Indexes custom field 1 only, with the name columns and autoid as tie breakers. Custom
        /// fields 2 to 20 have no index, so sorting or searching on them scans the table.
        /// </summary>
        public const string INDEX_CUSTOMVALUE1 = "CREATE INDEX IF NOT EXISTS IndexCustomValue1 " +
            "ON contacts (customValue1 COLLATE NOCASE, lastName COLLATE NOCASE, firstName COLLATE NOCASE, companyName COLLATE NOCASE, autoid)";

        /// <summary>
        /// Expression indexes serve ORDER BY clauses that fall back through empty names. These must
        /// use the same COALESCE expression to use the index.
        /// </summary>
        public const string INDEX_LASTFIRSTCOMPANY = "CREATE INDEX IF NOT EXISTS IndexLastFirstCompany " +
            "ON contacts (COALESCE(nullif(lastName,''),nullif(firstName,''),nullif(companyName,'')) COLLATE NOCASE)";
        /// <summary>
        /// nullif turns '' into NULL, so COALESCE moves past empty names. firstName '' with
        /// lastName 'L' gives 'L'. A row with all three empty gives NULL, and SQLite sorts NULLs
        /// first in ascending order, so such rows lead the list.
        /// </summary>
        public const string INDEX_FIRSTLASTCOMPANY = "CREATE INDEX IF NOT EXISTS IndexFirstLastCompany " +
            "ON contacts (COALESCE(nullif(firstName,''),nullif(lastName,''),nullif(companyName,'')) COLLATE NOCASE)";
        /// <summary>
        /// Company first, then last and first name, for a company listing that still places people
        /// without a company among the companies by their name.
        /// </summary>
        public const string INDEX_COMPANYLASTFIRST = "CREATE INDEX IF NOT EXISTS IndexCompanyLastFirst " +
            "ON contacts (COALESCE(nullif(companyName,''),nullif(lastName,''),nullif(firstName,'')) COLLATE NOCASE)";
        /// <summary>
        /// Falls back from displayText to last name, first name and company. displayText '' with
        /// lastName 'L' therefore sorts as 'L'.
        /// </summary>
        public const string INDEX_FILEASLASTFIRSTCOMPANY = "CREATE INDEX IF NOT EXISTS IndexFileAsLastFirstCompany " +
            "ON contacts (COALESCE(nullif(displayText,''),nullif(lastName,''),nullif(firstName,''),nullif(companyName,'')) COLLATE NOCASE)";
        /// <summary>
        /// Nickname first, then first name, last name and company. A contact with no nickname sorts
        /// under its first name.
        /// </summary>
        public const string INDEX_NICKNAMEFIRSTLASTCOMPANY = "CREATE INDEX IF NOT EXISTS IndexNicknameFirstLastCompany " +
            "ON contacts (COALESCE(nullif(nickname,''),nullif(firstName,''),nullif(lastName,''),nullif(companyName,'')) COLLATE NOCASE)";
        /// <summary>
        /// Custom field 1 first, then the name columns, so contacts with an empty custom field 1
        /// sort by last name among the others.
        /// </summary>
        public const string INDEX_CUSTOM1LASTFIRSTCOMPANY = "CREATE INDEX IF NOT EXISTS IndexCustom1LastFirstCompany " +
            "ON contacts (COALESCE(nullif(customValue1,''),nullif(lastName,''),nullif(firstName,''),nullif(companyName,'')) COLLATE NOCASE)";
        /// <summary>
        /// Uses address slot 1 only: its city, then its state, then the name columns. A row whose
        /// city is stored in slot 2 or 3 sorts by its name instead, because slot 1's empty city and
        /// state both become NULL.
        /// </summary>
        public const string INDEX_CITYSTATELASTFIRSTCOMPANY = "CREATE INDEX IF NOT EXISTS IndexCityStateLastFirstCompany " +
            "ON contacts (COALESCE(nullif(addrCity1,''),nullif(addrState1,''),nullif(lastName,''),nullif(firstName,''),nullif(companyName,'')) COLLATE NOCASE)";

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// Each member equals the COL_ position of its column, so (int)FieldIndex.Name is 102,
            /// the position of fullName, and (int)FieldIndex.Notes is 79. The enum covers 14
            /// columns only, and it moves together with any change to ALL_FIELDS because it is
            /// defined through the COL_ constants.
            /// </summary>
            Name = Fields.COL_FULLNAME,
            CompanyName = Fields.COL_COMPANYNAME,
            Categories = Fields.COL_MULTICATEGORY,
            Title = Fields.COL_JOBTITLE,
            Department = Fields.COL_DEPARTMENT,
            AssistantName = Fields.COL_ASSISTANT_NAME,
            Spouse = Fields.COL_SPOUSE,
            Children = Fields.COL_CHILDREN,
            Birthday = Fields.COL_BIRTHDAY,
            Anniversary = Fields.COL_ANNIVERSARY,
            Private = Fields.COL_PRIVATE,
            LinkedName = Fields.COL_MULTICONTACTNAMES,
            LinkedID = Fields.COL_MULTICONTACTIDS,
            Notes = Fields.COL_NOTES,
        }

        /// <summary>
        /// Holds, for each column, its name and its position in ALL_FIELDS. For the numbered slot
        /// groups it also holds the slot count, the name prefix, and two helpers per part: one
        /// builds the column name and one computes the position. None of the helpers checks the
        /// slot number it is given.
        /// </summary>
        public class Fields
        {
            /// <summary>
            /// autoid is also position 0 in ALL_FIELDS, so a row read with ALL_FIELDS has its key
            /// in column 0.
            /// </summary>
            public const string ID = "autoid";
            /// <summary>
            /// The TEXT column id, separate from the autoid key. It has no default, and it is still
            /// read through ALL_FIELDS, at position 14 between firstName and lastName.
            /// </summary>
            public const string UNUSED_ID = "id";
            /// <summary>
            /// externalId has no default in CREATE_TABLE, so a row inserted without it holds NULL
            /// rather than ''. Code reading it with 'as string' gets null.
            /// </summary>
            public const string EXTERNAL_ID = "externalId";
            /// <summary>
            /// displayText is the column the search treats as its index field, matched only as a
            /// prefix. It is also the first key of INDEX_FILEAS and of the file-as expression
            /// index.
            /// </summary>
            public const string DISPLAYTEXT = "displayText";

            public const string FIRSTNAME = "firstName";
            public const string LASTNAME = "lastName";
            public const string MIDDLENAME = "middleName";

            public const string NICKNAME = "nickname";

            public const string PREFIX = "prefix";
            public const string SUFFIX = "suffix";

            /// <summary>
            /// Each of the ten phone slots has three columns: a custom label text, a numeric label
            /// holding a PhoneLabel value, and the number text. Slot n's names are these prefixes
            /// followed by n, and GetPhoneLabel and its siblings build them the same way.
            /// </summary>
            public const string PHONECUSTOMLABEL1 = "phoneCustomLabel1";
            public const string PHONELABEL1 = "phoneLabel1";
            public const string PHONEVALUE1 = "phoneValue1";

            public const string PHONECUSTOMLABEL2 = "phoneCustomLabel2";
            public const string PHONELABEL2 = "phoneLabel2";
            public const string PHONEVALUE2 = "phoneValue2";

            public const string PHONECUSTOMLABEL3 = "phoneCustomLabel3";
            public const string PHONELABEL3 = "phoneLabel3";
            public const string PHONEVALUE3 = "phoneValue3";

            public const string PHONECUSTOMLABEL4 = "phoneCustomLabel4";
            public const string PHONELABEL4 = "phoneLabel4";
            public const string PHONEVALUE4 = "phoneValue4";

            public const string PHONECUSTOMLABEL5 = "phoneCustomLabel5";
            public const string PHONELABEL5 = "phoneLabel5";
            public const string PHONEVALUE5 = "phoneValue5";

            public const string PHONECUSTOMLABEL6 = "phoneCustomLabel6";
            public const string PHONELABEL6 = "phoneLabel6";
            public const string PHONEVALUE6 = "phoneValue6";

            public const string PHONECUSTOMLABEL7 = "phoneCustomLabel7";
            public const string PHONELABEL7 = "phoneLabel7";
            public const string PHONEVALUE7 = "phoneValue7";

            public const string PHONECUSTOMLABEL8 = "phoneCustomLabel8";
            public const string PHONELABEL8 = "phoneLabel8";
            public const string PHONEVALUE8 = "phoneValue8";

            public const string PHONECUSTOMLABEL9 = "phoneCustomLabel9";
            public const string PHONELABEL9 = "phoneLabel9";
            public const string PHONEVALUE9 = "phoneValue9";

            public const string PHONECUSTOMLABEL10 = "phoneCustomLabel10";
            public const string PHONELABEL10 = "phoneLabel10";
            public const string PHONEVALUE10 = "phoneValue10";

            /// <summary>
            /// Each of the three email slots also has three columns. The label is an INTEGER
            /// defaulting to 0 and the custom label and value are TEXT defaulting to ''.
            /// </summary>
            public const string EMAILCUSTOMLABEL1 = "emailCustomLabel1";
            public const string EMAILLABEL1 = "emailLabel1";
            public const string EMAILVALUE1 = "emailValue1";

            public const string EMAILCUSTOMLABEL2 = "emailCustomLabel2";
            public const string EMAILLABEL2 = "emailLabel2";
            public const string EMAILVALUE2 = "emailValue2";

            public const string EMAILCUSTOMLABEL3 = "emailCustomLabel3";
            public const string EMAILLABEL3 = "emailLabel3";
            public const string EMAILVALUE3 = "emailValue3";
            
            /// <summary>
            /// Address slot 1 of 3. Its label column holds an AddressLabel number, and the
            /// converted views read only slots labelled Work, Home or Other. addrCustomLabel has no
            /// default, unlike the other address text columns, so it can be NULL.
            /// </summary>
            public const string ADDRESSCITY1 = "addrCity1";
            public const string ADDRESSCOUNTRY1 = "addrCountry1";
            public const string ADDRESSCUSTOMLABEL1 = "addrCustomLabel1";
            public const string ADDRESSFREEFORMADDRESS1 = "addrFreeformAddress1";
            public const string ADDRESSLABEL1 = "addrLabel1";
            public const string ADDRESSSTATE1 = "addrState1";
            public const string ADDRESSSTREETADDRESS1 = "addrStreetAddress1";
            public const string ADDRESSZIPCODE1 = "addrZipCode1";

            /// <summary>
            /// The coordinates are REAL columns defaulting to 0, the map type is an INTEGER and the
            /// map files are TEXT. In ALL_FIELDS these come much later than the other address
            /// parts, at 139 and beyond.
            /// </summary>
            public const string ADDRESSLONGITUDE1 = "addrLong1";
            public const string ADDRESSLATITUDE1 = "addrLat1";
            public const string ADDRESSMAPTYPE1 = "addrMapType1";
            public const string ADDRESSMAPFILE1 = "addrMapFile1";
            public const string ADDRESSMAPFILE_OTHER1 = "addrMapFileOther1";

            public const string ADDRESSCITY2 = "addrCity2";
            public const string ADDRESSCOUNTRY2 = "addrCountry2";
            public const string ADDRESSCUSTOMLABEL2 = "addrCustomLabel2";
            public const string ADDRESSFREEFORMADDRESS2 = "addrFreeformAddress2";
            public const string ADDRESSLABEL2 = "addrLabel2";
            public const string ADDRESSSTATE2 = "addrState2";
            public const string ADDRESSSTREETADDRESS2 = "addrStreetAddress2";
            public const string ADDRESSZIPCODE2 = "addrZipCode2";

            public const string ADDRESSLONGITUDE2 = "addrLong2";
            public const string ADDRESSLATITUDE2 = "addrLat2";
            public const string ADDRESSMAPTYPE2 = "addrMapType2";
            public const string ADDRESSMAPFILE2 = "addrMapFile2";
            public const string ADDRESSMAPFILE_OTHER2 = "addrMapFileOther2";

            public const string ADDRESSCITY3 = "addrCity3";
            public const string ADDRESSCOUNTRY3 = "addrCountry3";
            public const string ADDRESSCUSTOMLABEL3 = "addrCustomLabel3";
            public const string ADDRESSFREEFORMADDRESS3 = "addrFreeformAddress3";
            public const string ADDRESSLABEL3 = "addrLabel3";
            public const string ADDRESSSTATE3 = "addrState3";
            public const string ADDRESSSTREETADDRESS3 = "addrStreetAddress3";
            public const string ADDRESSZIPCODE3 = "addrZipCode3";
            
            public const string ADDRESSLONGITUDE3 = "addrLong3";
            public const string ADDRESSLATITUDE3 = "addrLat3";
            public const string ADDRESSMAPTYPE3 = "addrMapType3";
            public const string ADDRESSMAPFILE3 = "addrMapFile3";
            public const string ADDRESSMAPFILE_OTHER3 = "addrMapFileOther3";

            /// <summary>
            /// companyName is matched in most search branches, and the Acct: and Proj: markers may
            /// start it as well as the last name.
            /// </summary>
            public const string COMPANYNAME = "companyName";

            public const string JOBTITLE = "jobTitle";

            public const string NOTES = "notes";

            /// <summary>
            /// Each IM slot has a numeric service protocol column beside its numeric label and text
            /// value, both defaulting to 0.
            /// </summary>
            public const string IMCUSTOMLABEL1 = "imCustomLabel1";
            public const string IMLABEL1 = "imLabel1";
            public const string IMSERVICEPROTOCOL1 = "imServiceProtocol1";
            public const string IMVALUE1 = "imValue1";

            public const string IMCUSTOMLABEL2 = "imCustomLabel2";
            public const string IMLABEL2 = "imLabel2";
            public const string IMSERVICEPROTOCOL2 = "imServiceProtocol2";
            public const string IMVALUE2 = "imValue2";

            public const string IMCUSTOMLABEL3 = "imCustomLabel3";
            public const string IMLABEL3 = "imLabel3";
            public const string IMSERVICEPROTOCOL3 = "imServiceProtocol3";
            public const string IMVALUE3 = "imValue3";

            /// <summary>
            /// URL labels are TEXT columns, unlike the numeric phone, email and IM labels.
            /// urlLabelValue has no Get...Col helper; its positions are 98 to 100.
            /// </summary>
            public const string URLLABEL1 = "urlLabel1";
            public const string URLURL1 = "urlURL1";
            public const string URLLABELVALUE1 = "urlLabelValue1";

            public const string URLLABEL2 = "urlLabel2";
            public const string URLURL2 = "urlURL2";
            public const string URLLABELVALUE2 = "urlLabelValue2";

            public const string URLLABEL3 = "urlLabel3";
            public const string URLURL3 = "urlURL3";
            public const string URLLABELVALUE3 = "urlLabelValue3";

            /// <summary>
            /// clxcategory holds a single category. The search qualifies it with the table name and
            /// matches it as a prefix. multiCategory, further down, is the column the category
            /// filter matches. FieldCategory returns this one and FieldCategories returns
            /// multiCategory.
            /// </summary>
            public const string CATEGORY = "clxcategory";
            /// <summary>
            /// recordType defaults to 1 in CREATE_TABLE, the only non-zero numeric default in the
            /// table.
            /// </summary>
            public const string RECORD_TYPE = "recordType";
            public const string MODIFIED_PC = "modifiedPC";
            public const string MODIFIED_HH = "modifiedHH";
            /// <summary>
            /// The constant's name differs from its column, clxdeleted. GetDeletedField returns it.
            /// </summary>
            public const string SELLAZA_DELETED = "clxdeleted";
            public const string VERSION = "version";
            public const string FULLNAME = "fullName";

            /// <summary>
            /// Both picture file columns have no default and so can hold NULL.
            /// </summary>
            public const string PICTUREFILE = "pictureFile";
            public const string PICTUREFILESQUARE = "pictureFileSquare";

            public const string CHILDREN = "children";
            public const string BIRTHDAY = "birthday";
            public const string ANNIVERSARY = "anniversary";
            public const string SPOUSE = "spouse";

            public const string CUSTOMNAME1 = "customName1";
            public const string CUSTOMVALUE1 = "customValue1";
            public const string CUSTOMNAME2 = "customName2";
            public const string CUSTOMVALUE2 = "customValue2";
            public const string CUSTOMNAME3 = "customName3";
            public const string CUSTOMVALUE3 = "customValue3";
            public const string CUSTOMNAME4 = "customName4";
            public const string CUSTOMVALUE4 = "customValue4";
            public const string CUSTOMNAME5 = "customName5";
            public const string CUSTOMVALUE5 = "customValue5";
            public const string CUSTOMNAME6 = "customName6";
            public const string CUSTOMVALUE6 = "customValue6";
            public const string CUSTOMNAME7 = "customName7";
            public const string CUSTOMVALUE7 = "customValue7";
            public const string CUSTOMNAME8 = "customName8";
            public const string CUSTOMVALUE8 = "customValue8";
            public const string CUSTOMNAME9 = "customName9";
            public const string CUSTOMVALUE9 = "customValue9";
            public const string CUSTOMNAME10 = "customName10";
            public const string CUSTOMVALUE10 = "customValue10";
            public const string CUSTOMNAME11 = "customName11";
            public const string CUSTOMVALUE11 = "customValue11";
            public const string CUSTOMNAME12 = "customName12";
            public const string CUSTOMVALUE12 = "customValue12";
            public const string CUSTOMNAME13 = "customName13";
            public const string CUSTOMVALUE13 = "customValue13";
            public const string CUSTOMNAME14 = "customName14";
            public const string CUSTOMVALUE14 = "customValue14";
            public const string CUSTOMNAME15 = "customName15";
            public const string CUSTOMVALUE15 = "customValue15";
            public const string CUSTOMNAME16 = "customName16";
            public const string CUSTOMVALUE16 = "customValue16";
            public const string CUSTOMNAME17 = "customName17";
            public const string CUSTOMVALUE17 = "customValue17";
            public const string CUSTOMNAME18 = "customName18";
            public const string CUSTOMVALUE18 = "customValue18";
            public const string CUSTOMNAME19 = "customName19";
            public const string CUSTOMVALUE19 = "customValue19";
            public const string CUSTOMNAME20 = "customName20";
            public const string CUSTOMVALUE20 = "customValue20";

            /// <summary>
            /// The category list matched by the category filter and by a contains term in the All
            /// search. A filter entry '-' selects rows where its length is 0.
            /// </summary>
            public const string MULTICATEGORY = "multiCategory";
            public const string PRIVATE = "private";
            public const string WIRELESSID = "wirelessID";
            public const string RINGTONEID = "ringtoneID";
            public const string MODIFIED_FOR_ANDROID = "modifiedForAndroid";
            public const string ANDROID_ACCOUNT_NAME = "androidAccountName";
            public const string ANDROID_ACCOUNT_TYPE = "androidAccountType";
            /// <summary>
            /// The three ';'-separated lists that the three-list GetEmailsFromContacts reads:
            /// member ids, member names and stored addresses. They are in ALL_FIELDS at 134, 135
            /// and 167.
            /// </summary>
            public const string MULTICONTACTIDS = "multiContactIds";
            public const string MULTICONTACTNAMES = "multiContactNames";
            public const string MULTICONTACTEMAILS = "multiContactEmails";

            /// <summary>
            /// Both flag columns default to 0, which is the UNDEFINED value of each group below.
            /// </summary>
            public const string HASNOTE = "hasNote";
            public const string HASHISTORY = "hasHistory";

            /// <summary>
            /// 0 matches the column default, so a row never updated reads as undefined. Here YES is
            /// 1 and NO is 2, the other way round from HASHISTORY, where NO is 1.
            /// </summary>
            public const int HASNOTE_UNDEFINED = 0;
            public const int HASNOTE_YES = 1;
            public const int HASNOTE_NO = 2;

            public const int HASHISTORY_UNDEFINED = 0;
            /// <summary>
            /// 1 shares no bit with 2, 4 or 8, so a bit test such as value &amp;
            /// HASHISTORY_YES_HISTORIES gives 0 for NO.
            /// </summary>
            public const int HASHISTORY_NO = 1;
            /// <summary>
            /// The YES values are single bits, so they can be combined: 2 | 8 = 10 means both.
            /// </summary>
            public const int HASHISTORY_YES_SELFCONTACTS = 2;
            public const int HASHISTORY_YES_OTHERCONTACTS = 4;
            public const int HASHISTORY_YES_HISTORIES = 8;

            public const string DEPARTMENT = "department";
            public const string PHONE_DISPLAY = "phoneDisplay";
            public const string HASATTACHMENT = "hasAttachment";
            public const string ASSISTANT_NAME = "assistantName";
            public const string HOURS_JSON = "hoursJSON";

            /// <summary>
            /// Three next-action groups share the suffixes A, D and T. Each group has a text column
            /// defaulting to '', and an id column and a time column that are INTEGERs defaulting to
            /// 0.
            /// </summary>
            public const string NEXTACTION_TEXT_A = "nextActionTextA";
            public const string NEXTACTION_TEXT_D = "nextActionTextD";
            public const string NEXTACTION_TEXT_T = "nextActionTextT";

            public const string NEXTACTION_ID_A = "nextActionIDA";
            public const string NEXTACTION_ID_D = "nextActionIDD";
            public const string NEXTACTION_ID_T = "nextActionIDT";

            public const string NEXTACTION_TIME_A = "nextActionTimeA";
            public const string NEXTACTION_TIME_D = "nextActionTimeD";
            public const string NEXTACTION_TIME_T = "nextActionTimeT";

            /// <summary>
            /// 0 is also the column default, so a row whose time was never written reads as not
            /// set.
            /// </summary>
            public const long NEXTACTION_TIME_NOTSET = 0;
            /// <summary>
            /// Negative times are markers, not timestamps.
            /// </summary>
            public const long NEXTACTION_TIME_NOTSUPPORTED = -1;
            public const long NEXTACTION_TIME_NORECORD = -2;
            
            /// <summary>
            /// Indexed alone by INDEX_CREATEDATE and returned by GetCreateDateField.
            /// </summary>
            public const string CREATEDATE = "createDate";

            public const string TIMEZONE = "timezone";

            /// <summary>
            /// Two TEXT columns defaulting to '', at positions 165 and 166. The search clauses in
            /// this class match the name columns directly rather than these.
            /// </summary>
            public const string SEARCH_NAME = "searchName";
            public const string SEARCH_COMPANY = "searchCompany";

            /// <summary>
            /// userID is an INTEGER defaulting to 0, and multiUserID is TEXT defaulting to ''.
            /// GetUserIDField and GetMultiUserIDField return these names.
            /// </summary>
            public const string USERID = "userID";
            public const string MULTIUSERID = "multiUserID";
            public const string SUBSCRIBED = "subscribed";
            public const string AWEBER_ID = "aweberID";
            /// <summary>
            /// An INTEGER defaulting to 0. It is the last name in ALL_FIELDS, at position 198.
            /// </summary>
            public const string LAST_NOTE_TABLE_BUILD = "lastNoteTableBuild";

            /// <summary>
            /// The order here defines the COL_ indexes below. Inserting or moving a field shifts
            /// every later index and the Get...Col offsets.
            /// </summary>
            public static readonly String[] ALL_FIELDS = {
                ID, CATEGORY, DISPLAYTEXT,
                EMAILCUSTOMLABEL1, EMAILCUSTOMLABEL2, EMAILCUSTOMLABEL3,
                EMAILLABEL1, EMAILLABEL2, EMAILLABEL3,
                EMAILVALUE1, EMAILVALUE2, EMAILVALUE3,
                EXTERNAL_ID, FIRSTNAME, UNUSED_ID,
                LASTNAME, MIDDLENAME, 
                MODIFIED_HH, MODIFIED_PC, NICKNAME,
                PHONECUSTOMLABEL1, PHONECUSTOMLABEL2, PHONECUSTOMLABEL3,
                PHONECUSTOMLABEL4, PHONECUSTOMLABEL5, PHONECUSTOMLABEL6,
                PHONECUSTOMLABEL7, PHONECUSTOMLABEL8, PHONECUSTOMLABEL9,
                PHONECUSTOMLABEL10, PHONELABEL1, PHONELABEL2,
                PHONELABEL3, PHONELABEL4, PHONELABEL5,
                PHONELABEL6, PHONELABEL7, PHONELABEL8,
                PHONELABEL9, PHONELABEL10,
                PHONEVALUE1, PHONEVALUE2,
                PHONEVALUE3, PHONEVALUE4, PHONEVALUE5,
                PHONEVALUE6, PHONEVALUE7, PHONEVALUE8,
                PHONEVALUE9, PHONEVALUE10,
                PREFIX, RECORD_TYPE, SUFFIX,
                ADDRESSCITY1, ADDRESSCITY2, ADDRESSCITY3,
                ADDRESSCOUNTRY1, ADDRESSCOUNTRY2, ADDRESSCOUNTRY3,
                ADDRESSCUSTOMLABEL1, ADDRESSCUSTOMLABEL2, ADDRESSCUSTOMLABEL3,
                ADDRESSFREEFORMADDRESS1, ADDRESSFREEFORMADDRESS2, ADDRESSFREEFORMADDRESS3,
                ADDRESSLABEL1, ADDRESSLABEL2, ADDRESSLABEL3,
                ADDRESSSTATE1, ADDRESSSTATE2, ADDRESSSTATE3,
                ADDRESSSTREETADDRESS1, ADDRESSSTREETADDRESS2, ADDRESSSTREETADDRESS3,
                ADDRESSZIPCODE1, ADDRESSZIPCODE2, ADDRESSZIPCODE3,
                COMPANYNAME,
                JOBTITLE, NOTES,
                IMCUSTOMLABEL1, IMCUSTOMLABEL2, IMCUSTOMLABEL3,
                IMLABEL1, IMLABEL2, IMLABEL3,
                IMSERVICEPROTOCOL1, IMSERVICEPROTOCOL2, IMSERVICEPROTOCOL3,
                IMVALUE1, IMVALUE2, IMVALUE3,
                URLLABEL1, URLLABEL2, URLLABEL3,
                URLURL1, URLURL2, URLURL3,
                URLLABELVALUE1, URLLABELVALUE2, URLLABELVALUE3,
                VERSION, FULLNAME, PICTUREFILE, 
                CHILDREN, BIRTHDAY, ANNIVERSARY, SPOUSE, 
                CUSTOMNAME1, CUSTOMNAME2, CUSTOMNAME3, CUSTOMNAME4, CUSTOMNAME5, 
                CUSTOMNAME6, CUSTOMNAME7, CUSTOMNAME8, CUSTOMNAME9,
                CUSTOMVALUE1, CUSTOMVALUE2, CUSTOMVALUE3, CUSTOMVALUE4, CUSTOMVALUE5, 
                CUSTOMVALUE6, CUSTOMVALUE7, CUSTOMVALUE8, CUSTOMVALUE9,
                PICTUREFILESQUARE, MULTICATEGORY,
                PRIVATE, WIRELESSID, RINGTONEID,
                MODIFIED_FOR_ANDROID, ANDROID_ACCOUNT_NAME, ANDROID_ACCOUNT_TYPE,
                MULTICONTACTIDS, MULTICONTACTNAMES, 
                HASNOTE, HASHISTORY, DEPARTMENT,
                ADDRESSLONGITUDE1, ADDRESSLONGITUDE2, ADDRESSLONGITUDE3,
                ADDRESSLATITUDE1, ADDRESSLATITUDE2, ADDRESSLATITUDE3,
                PHONE_DISPLAY,
                ADDRESSMAPTYPE1, ADDRESSMAPTYPE2, ADDRESSMAPTYPE3,
                ADDRESSMAPFILE1, ADDRESSMAPFILE2, ADDRESSMAPFILE3,
                ADDRESSMAPFILE_OTHER1, ADDRESSMAPFILE_OTHER2, ADDRESSMAPFILE_OTHER3,
                HASATTACHMENT,
                NEXTACTION_TEXT_A, NEXTACTION_TEXT_D, NEXTACTION_TEXT_T,
                NEXTACTION_ID_A, NEXTACTION_ID_D, NEXTACTION_ID_T,
                NEXTACTION_TIME_A, NEXTACTION_TIME_D, NEXTACTION_TIME_T,
                SEARCH_NAME, SEARCH_COMPANY,
                MULTICONTACTEMAILS, CREATEDATE,
                ASSISTANT_NAME, HOURS_JSON, TIMEZONE,
                USERID,
                CUSTOMNAME10, CUSTOMNAME11, CUSTOMNAME12, CUSTOMNAME13, CUSTOMNAME14, 
                CUSTOMNAME15, CUSTOMNAME16, CUSTOMNAME17, CUSTOMNAME18, CUSTOMNAME19, CUSTOMNAME20,
                CUSTOMVALUE10, CUSTOMVALUE11, CUSTOMVALUE12, CUSTOMVALUE13, CUSTOMVALUE14, 
                CUSTOMVALUE15, CUSTOMVALUE16, CUSTOMVALUE17, CUSTOMVALUE18, CUSTOMVALUE19, CUSTOMVALUE20,
                MULTIUSERID, SUBSCRIBED, AWEBER_ID, LAST_NOTE_TABLE_BUILD
            };

            /// <summary>
            /// Positions in ALL_FIELDS, not in CREATE_TABLE. They hold only for rows read with
            /// ALL_FIELDS in this order.
            /// </summary>
            public const short COL_ID = 0;
            /// <summary>
            /// The positions run in ALL_FIELDS order from 0 to 198, 199 in all. Each slot group
            /// fills a consecutive run, and the Get...Col helpers add slot minus one to the first
            /// position of a run.
            /// </summary>
            public const short COL_CATEGORY = 1;
            public const short COL_DISPLAYTEXT = 2;
            public const short COL_EMAILCUSTOMLABEL1 = 3;
            public const short COL_EMAILCUSTOMLABEL2 = 4;
            public const short COL_EMAILCUSTOMLABEL3 = 5;
            public const short COL_EMAILLABEL1 = 6;
            public const short COL_EMAILLABEL2 = 7;
            public const short COL_EMAILLABEL3 = 8;
            public const short COL_EMAILVALUE1 = 9;
            public const short COL_EMAILVALUE2 = 10;
            public const short COL_EMAILVALUE3 = 11;
            public const short COL_EXTERNAL_ID = 12;
            public const short COL_FIRSTNAME = 13;
            /// <summary>
            /// 14 is the id TEXT column, between firstName at 13 and lastName at 15. The name
            /// columns are therefore not contiguous, and code cannot step through them by position.
            /// </summary>
            public const short COL_UNUSED_ID = 14;
            public const short COL_LASTNAME = 15;
            public const short COL_MIDDLENAME = 16;
            public const short COL_MODIFIED_HH = 17;
            public const short COL_MODIFIED_PC = 18;
            public const short COL_NICKNAME = 19;
            /// <summary>
            /// Phone columns fill 20 to 49 in three runs of ten: custom labels 20 to 29, labels 30
            /// to 39 and values 40 to 49. Slot 7's value is 40 + 6 = 46, which GetPhoneValueCol(7)
            /// also gives.
            /// </summary>
            public const short COL_PHONECUSTOMLABEL1 = 20;
            public const short COL_PHONECUSTOMLABEL2 = 21;
            public const short COL_PHONECUSTOMLABEL3 = 22;
            public const short COL_PHONECUSTOMLABEL4 = 23;
            public const short COL_PHONECUSTOMLABEL5 = 24;
            public const short COL_PHONECUSTOMLABEL6 = 25;
            public const short COL_PHONECUSTOMLABEL7 = 26;
            public const short COL_PHONECUSTOMLABEL8 = 27;
            public const short COL_PHONECUSTOMLABEL9 = 28;
            public const short COL_PHONECUSTOMLABEL10 = 29;
            public const short COL_PHONELABEL1 = 30;
            public const short COL_PHONELABEL2 = 31;
            public const short COL_PHONELABEL3 = 32;
            public const short COL_PHONELABEL4 = 33;
            public const short COL_PHONELABEL5 = 34;
            public const short COL_PHONELABEL6 = 35;
            public const short COL_PHONELABEL7 = 36;
            public const short COL_PHONELABEL8 = 37;
            public const short COL_PHONELABEL9 = 38;
            public const short COL_PHONELABEL10 = 39;
            public const short COL_PHONEVALUE1 = 40;
            public const short COL_PHONEVALUE2 = 41;
            public const short COL_PHONEVALUE3 = 42;
            public const short COL_PHONEVALUE4 = 43;
            public const short COL_PHONEVALUE5 = 44;
            public const short COL_PHONEVALUE6 = 45;
            public const short COL_PHONEVALUE7 = 46;
            public const short COL_PHONEVALUE8 = 47;
            public const short COL_PHONEVALUE9 = 48;
            public const short COL_PHONEVALUE10 = 49;
            public const short COL_PREFIX = 50;
            public const short COL_RECORD_TYPE = 51;
            public const short COL_SUFFIX = 52;
            /// <summary>
            /// Address parts are grouped by part, not by slot. All three cities take 53 to 55, then
            /// countries, custom labels, freeforms, labels, states, streets and zips follow, each a
            /// run of three ending at 76. Slot 2's zip is 74 + 1 = 75.
            /// </summary>
            public const short COL_ADDRESSCITY1 = 53;
            public const short COL_ADDRESSCITY2 = 54;
            public const short COL_ADDRESSCITY3 = 55;
            public const short COL_ADDRESSCOUNTRY1 = 56;
            public const short COL_ADDRESSCOUNTRY2 = 57;
            public const short COL_ADDRESSCOUNTRY3 = 58;
            public const short COL_ADDRESSCUSTOMLABEL1 = 59;
            public const short COL_ADDRESSCUSTOMLABEL2 = 60;
            public const short COL_ADDRESSCUSTOMLABEL3 = 61;
            public const short COL_ADDRESSFREEFORMADDRESS1 = 62;
            public const short COL_ADDRESSFREEFORMADDRESS2 = 63;
            public const short COL_ADDRESSFREEFORMADDRESS3 = 64;
            public const short COL_ADDRESSLABEL1 = 65;
            public const short COL_ADDRESSLABEL2 = 66;
            public const short COL_ADDRESSLABEL3 = 67;
            public const short COL_ADDRESSSTATE1 = 68;
            public const short COL_ADDRESSSTATE2 = 69;
            public const short COL_ADDRESSSTATE3 = 70;
            public const short COL_ADDRESSSTREETADDRESS1 = 71;
            public const short COL_ADDRESSSTREETADDRESS2 = 72;
            public const short COL_ADDRESSSTREETADDRESS3 = 73;
            public const short COL_ADDRESSZIPCODE1 = 74;
            public const short COL_ADDRESSZIPCODE2 = 75;
            public const short COL_ADDRESSZIPCODE3 = 76;
            /// <summary>
            /// Company, job title and notes sit between the address runs and the IM runs, at 77 to
            /// 79.
            /// </summary>
            public const short COL_COMPANYNAME = 77;
            public const short COL_JOBTITLE = 78;
            public const short COL_NOTES = 79;
            /// <summary>
            /// IM runs are custom labels at 80, labels at 83, protocols at 86 and values at 89,
            /// each three long. These starts match the bases in the GetIM...Col helpers.
            /// </summary>
            public const short COL_IMCUSTOMLABEL1 = 80;
            public const short COL_IMCUSTOMLABEL2 = 81;
            public const short COL_IMCUSTOMLABEL3 = 82;
            public const short COL_IMLABEL1 = 83;
            public const short COL_IMLABEL2 = 84;
            public const short COL_IMLABEL3 = 85;
            public const short COL_IMSERVICEPROTOCOL1 = 86;
            public const short COL_IMSERVICEPROTOCOL2 = 87;
            public const short COL_IMSERVICEPROTOCOL3 = 88;
            public const short COL_IMVALUE1 = 89;
            public const short COL_IMVALUE2 = 90;
            public const short COL_IMVALUE3 = 91;
            /// <summary>
            /// URL runs are labels at 92, URLs at 95 and label values at 98, each three long.
            /// </summary>
            public const short COL_URLLABEL1 = 92;
            public const short COL_URLLABEL2 = 93;
            public const short COL_URLLABEL3 = 94;
            public const short COL_URLURL1 = 95;
            public const short COL_URLURL2 = 96;
            public const short COL_URLURL3 = 97;
            public const short COL_URLLABELVALUE1 = 98;
            public const short COL_URLLABELVALUE2 = 99;
            public const short COL_URLLABELVALUE3 = 100;
            public const short COL_VERSION = 101;
            public const short COL_FULLNAME = 102;
            public const short COL_PICTUREFILE = 103;
            public const short COL_CHILDREN = 104;
            public const short COL_BIRTHDAY = 105;
            public const short COL_ANNIVERSARY = 106;
            public const short COL_SPOUSE = 107;
            /// <summary>
            /// Custom names 1 to 9 are 108 to 116, and values 1 to 9 are 117 to 125. Slots 10 to 20
            /// come much later, with names at 173 and values at 184, which is why GetCustomNameCol
            /// and GetCustomValueCol switch base at slot 10.
            /// </summary>
            public const short COL_CUSTOMNAME1 = 108;
            public const short COL_CUSTOMNAME2 = 109;
            public const short COL_CUSTOMNAME3 = 110;
            public const short COL_CUSTOMNAME4 = 111;
            public const short COL_CUSTOMNAME5 = 112;
            public const short COL_CUSTOMNAME6 = 113;
            public const short COL_CUSTOMNAME7 = 114;
            public const short COL_CUSTOMNAME8 = 115;
            public const short COL_CUSTOMNAME9 = 116;
            public const short COL_CUSTOMVALUE1 = 117;
            public const short COL_CUSTOMVALUE2 = 118;
            public const short COL_CUSTOMVALUE3 = 119;
            public const short COL_CUSTOMVALUE4 = 120;
            public const short COL_CUSTOMVALUE5 = 121;
            public const short COL_CUSTOMVALUE6 = 122;
            public const short COL_CUSTOMVALUE7 = 123;
            public const short COL_CUSTOMVALUE8 = 124;
            public const short COL_CUSTOMVALUE9 = 125;
            public const short COL_PICTUREFILESQUARE = 126;
            public const short COL_MULTICATEGORY = 127;
            public const short COL_PRIVATE = 128;
            public const short COL_WIRELESSID = 129;
            public const short COL_RINGTONEID = 130;
            public const short COL_MODIFIED_FOR_ANDROID = 131;
            public const short COL_ANDROID_ACCOUNT_NAME = 132;
            public const short COL_ANDROID_ACCOUNT_TYPE = 133;
            public const short COL_MULTICONTACTIDS = 134;
            public const short COL_MULTICONTACTNAMES = 135;
            public const short COL_HASNOTE = 136;
            public const short COL_HASHISTORY = 137;
            public const short COL_DEPARTMENT = 138;
            /// <summary>
            /// Longitudes 139 to 141 come before latitudes 142 to 144. GetAddressLongitudeCol uses
            /// base 139 and GetAddressLatitudeCol uses base 142.
            /// </summary>
            public const short COL_ADDRESSLONGITUDE1 = 139;
            public const short COL_ADDRESSLONGITUDE2 = 140;
            public const short COL_ADDRESSLONGITUDE3 = 141;
            public const short COL_ADDRESSLATITUDE1 = 142;
            public const short COL_ADDRESSLATITUDE2 = 143;
            public const short COL_ADDRESSLATITUDE3 = 144;
            public const short COL_PHONEDISPLAY = 145;
            /// <summary>
            /// Map types are at 146 to 148, map files at 149 to 151, and the other map files at 152
            /// to 154.
            /// </summary>
            public const short COL_ADDRESSMAPTYPE1 = 146;
            public const short COL_ADDRESSMAPTYPE2 = 147;
            public const short COL_ADDRESSMAPTYPE3 = 148;
            public const short COL_ADDRESSMAPFILE1 = 149;
            public const short COL_ADDRESSMAPFILE2 = 150;
            public const short COL_ADDRESSMAPFILE3 = 151;
            public const short COL_ADDRESSMAPFILE_OTHER1 = 152;
            public const short COL_ADDRESSMAPFILE_OTHER2 = 153;
            public const short COL_ADDRESSMAPFILE_OTHER3 = 154;
            public const short COL_HASATTACHMENT = 155;
            /// <summary>
            /// Next-action texts are at 156 to 158, ids at 159 to 161 and times at 162 to 164, each
            /// in A, D, T order.
            /// </summary>
            public const short COL_NEXTACTION_TEXT_A = 156;
            public const short COL_NEXTACTION_TEXT_D = 157;
            public const short COL_NEXTACTION_TEXT_T = 158;
            public const short COL_NEXTACTION_ID_A = 159;
            public const short COL_NEXTACTION_ID_D = 160;
            public const short COL_NEXTACTION_ID_T = 161;
            public const short COL_NEXTACTION_TIME_A = 162;
            public const short COL_NEXTACTION_TIME_D = 163;
            public const short COL_NEXTACTION_TIME_T = 164;
            public const short COL_SEARCH_NAME = 165;
            public const short COL_SEARCH_COMPANY = 166;
            public const short COL_MULTICONTACTEMAILS = 167;
            public const short COL_CREATEDATE = 168;
            public const short COL_ASSISTANT_NAME = 169;
            public const short COL_HOURS_JSON = 170;
            public const short COL_TIMEZONE = 171;
            public const short COL_USERID = 172;
            /// <summary>
            /// Custom names 10 to 20 take 173 to 183, and their values follow at 184 to 194.
            /// </summary>
            public const short COL_CUSTOMNAME10 = 173;
            public const short COL_CUSTOMNAME11 = 174;
            public const short COL_CUSTOMNAME12 = 175;
            public const short COL_CUSTOMNAME13 = 176;
            public const short COL_CUSTOMNAME14 = 177;
            public const short COL_CUSTOMNAME15 = 178;
            public const short COL_CUSTOMNAME16 = 179;
            public const short COL_CUSTOMNAME17 = 180;
            public const short COL_CUSTOMNAME18 = 181;
            public const short COL_CUSTOMNAME19 = 182;
            public const short COL_CUSTOMNAME20 = 183;
            public const short COL_CUSTOMVALUE10 = 184;
            public const short COL_CUSTOMVALUE11 = 185;
            public const short COL_CUSTOMVALUE12 = 186;
            public const short COL_CUSTOMVALUE13 = 187;
            public const short COL_CUSTOMVALUE14 = 188;
            public const short COL_CUSTOMVALUE15 = 189;
            public const short COL_CUSTOMVALUE16 = 190;
            public const short COL_CUSTOMVALUE17 = 191;
            public const short COL_CUSTOMVALUE18 = 192;
            public const short COL_CUSTOMVALUE19 = 193;
            public const short COL_CUSTOMVALUE20 = 194;
            public const short COL_MULTIUSERID = 195;
            public const short COL_SUBSCRIBED = 196;
            public const short COL_AWEBER_ID = 197;
            /// <summary>
            /// The last position, so ALL_FIELDS holds 199 names. A column appended to ALL_FIELDS
            /// would take position 199.
            /// </summary>
            public const short COL_LAST_NOTE_TABLE_BUILD = 198;

            private const string PREFIX_PHONELABEL = "phoneLabel";
            private const string PREFIX_PHONEVALUE = "phoneValue";
            private const string PREFIX_PHONECUSTOMLABEL = "phoneCustomLabel";
            /// <summary>
            /// Ten slots, numbered 1 to 10 in the column names. The phone loops in this class run
            /// from 1 up to this value inclusive.
            /// </summary>
            public const int PhoneCount = 10;
            /// <summary>
            /// Builds slot i's column name, so 3 gives phoneLabel3. Nothing checks the range, so 0
            /// or 11 give names that are not columns of the table, and a DataRow lookup with such a
            /// name throws.
            /// </summary>
            public static string GetPhoneLabel(int i)
            {
                return PREFIX_PHONELABEL + i.ToString();
            }
            /// <summary>
            /// GetPhoneValue(10) gives phoneValue10, the last phone value column.
            /// </summary>
            public static string GetPhoneValue(int i)
            {
                return PREFIX_PHONEVALUE + i.ToString();
            }
            public static string GetPhoneCustomLabel(int i)
            {
                return PREFIX_PHONECUSTOMLABEL + i.ToString();
            }
            public static int GetPhoneLabelCol(int i)
            {
                // Slot 1 gives 30, matching COL_PHONELABEL1. Slots run 1 to PhoneCount.
                return 30 + (i - 1);
            }
            /// <summary>
            /// Slot 1 gives 40, the same as COL_PHONEVALUE1, and slot 10 gives 49.
            /// </summary>
            public static int GetPhoneValueCol(int i)
            {
                return 40 + (i - 1);
            }
            public static int GetPhoneCustomLabelCol(int i)
            {
                // Slot 1 gives 20, matching COL_PHONECUSTOMLABEL1.
                return CustomCount + (i - 1);
            }

            /// <summary>
            /// Public, unlike the other address prefixes, so code outside this class can build
            /// freeform column names from it.
            /// </summary>
            public const string PREFIX_ADDRESS_FREEFORM = "addrFreeformAddress";
            private const string PREFIX_ADDRESS_STREET = "addrStreetAddress";
            private const string PREFIX_ADDRESS_CITY = "addrCity";
            private const string PREFIX_ADDRESS_STATE = "addrState";
            private const string PREFIX_ADDRESS_ZIPCODE = "addrZipCode";
            private const string PREFIX_ADDRESS_COUNTRY = "addrCountry";
            private const string PREFIX_ADDRESS_MAPTYPE = "addrMapType";
            private const string PREFIX_ADDRESS_MAPFILE = "addrMapFile";
            private const string PREFIX_ADDRESS_MAPFILEOTHER = "addrMapFileOther";
            private const string PREFIX_ADDRESS_LATITUDE = "addrLat";
            private const string PREFIX_ADDRESS_LONGITUDE = "addrLong";
            private const string PREFIX_ADDRESS_LABEL = "addrLabel";

            /// <summary>
            /// Three address slots. There is one view set each for Work, Home and Other, so at most
            /// three labelled addresses can be shown at once.
            /// </summary>
            public const int AddressCount = 3;
            /// <summary>
            /// Same pattern as the phone helpers: GetAddressCity(2) gives addrCity2. The int
            /// overloads here build raw column names; the AddressLabel overloads in ConvertedFields
            /// build view names.
            /// </summary>
            public static string GetAddressFreeform(int i)
            {
                return PREFIX_ADDRESS_FREEFORM + i.ToString();
            }
            public static string GetAddressStreet(int i)
            {
                return PREFIX_ADDRESS_STREET + i.ToString();
            }
            public static string GetAddressCity(int i)
            {
                return PREFIX_ADDRESS_CITY + i.ToString();
            }
            public static string GetAddressState(int i)
            {
                return PREFIX_ADDRESS_STATE + i.ToString();
            }
            public static string GetAddressZipCode(int i)
            {
                return PREFIX_ADDRESS_ZIPCODE + i.ToString();
            }
            public static string GetAddressCountry(int i)
            {
                return PREFIX_ADDRESS_COUNTRY + i.ToString();
            }
            public static string GetAddressMapType(int i)
            {
                return PREFIX_ADDRESS_MAPTYPE + i.ToString();
            }
            public static string GetAddressMapFile(int i)
            {
                return PREFIX_ADDRESS_MAPFILE + i.ToString();
            }
            public static string GetAddressMapFileOther(int i)
            {
                return PREFIX_ADDRESS_MAPFILEOTHER + i.ToString();
            }
            public static string GetAddressLatitude(int i)
            {
                return PREFIX_ADDRESS_LATITUDE + i.ToString();
            }
            public static string GetAddressLongitude(int i)
            {
                return PREFIX_ADDRESS_LONGITUDE + i.ToString();
            }
            public static string GetAddressLabel(int i)
            {
                return PREFIX_ADDRESS_LABEL + i.ToString();
            }
            /// <summary>
            /// Slot 1 gives 62, the same as COL_ADDRESSFREEFORMADDRESS1, and slot 3 gives 64.
            /// </summary>
            public static int GetAddressFreeformCol(int i)
            {
                return 62 + (i - 1);
            }
            /// <summary>
            /// 71 is COL_ADDRESSSTREETADDRESS1, so slot 2 gives 72.
            /// </summary>
            public static int GetAddressStreetCol(int i)
            {
                return 71 + (i - 1);
            }
            /// <summary>
            /// 53 is COL_ADDRESSCITY1, so slot 3 gives 55.
            /// </summary>
            public static int GetAddressCityCol(int i)
            {
                return 53 + (i - 1);
            }
            /// <summary>
            /// 68 is COL_ADDRESSSTATE1, the start of the state run.
            /// </summary>
            public static int GetAddressStateCol(int i)
            {
                return 68 + (i - 1);
            }
            /// <summary>
            /// 74 is COL_ADDRESSZIPCODE1, and slot 3 gives 76, the end of the address block.
            /// </summary>
            public static int GetAddressZipCodeCol(int i)
            {
                return 74 + (i - 1);
            }
            /// <summary>
            /// 56 is COL_ADDRESSCOUNTRY1.
            /// </summary>
            public static int GetAddressCountryCol(int i)
            {
                return 56 + (i - 1);
            }
            /// <summary>
            /// 146 is COL_ADDRESSMAPTYPE1.
            /// </summary>
            public static int GetAddressMapTypeCol(int i)
            {
                return 146 + (i - 1);
            }
            /// <summary>
            /// 149 is COL_ADDRESSMAPFILE1.
            /// </summary>
            public static int GetAddressMapFileCol(int i)
            {
                return 149 + (i - 1);
            }
            /// <summary>
            /// 152 is COL_ADDRESSMAPFILE_OTHER1.
            /// </summary>
            public static int GetAddressMapFileOtherCol(int i)
            {
                return 152 + (i - 1);
            }
            /// <summary>
            /// 142 is COL_ADDRESSLATITUDE1, three places after the longitude run starts.
            /// </summary>
            public static int GetAddressLatitudeCol(int i)
            {
                return 142 + (i - 1);
            }
            /// <summary>
            /// 139 is COL_ADDRESSLONGITUDE1.
            /// </summary>
            public static int GetAddressLongitudeCol(int i)
            {
                return 139 + (i - 1);
            }
            /// <summary>
            /// 65 is COL_ADDRESSLABEL1, so slot 2's label is at 66.
            /// </summary>
            public static int GetAddressLabelCol(int i)
            {
                return 65 + (i - 1);
            }

            /// <summary>
            /// Twenty custom name and value pairs. GetPhoneCustomLabelCol takes its base of 20 from
            /// this constant, so changing the count also moves that helper's result. The All search
            /// loops 1 to 20 with a literal rather than through this constant.
            /// </summary>
            public const int CustomCount = 20;
            public const string PREFIX_CUSTOM_VALUE = "customValue";
            public const string PREFIX_CUSTOM_NAME = "customName";
            public static int GetCustomValueCol(int i)
            {
                // Slot 1 gives 117, matching COL_CUSTOMVALUE1.
                return i < 10 ? 117 + (i - 1) : 184 + (i - 10);
            }
            /// <summary>
            /// Slot 9 gives 108 + 8 = 116, slot 10 gives 173, and slot 20 gives 183.
            /// </summary>
            public static int GetCustomNameCol(int i)
            {
                return i < 10 ? 108 + (i - 1) : 173 + (i - 10);
            }
            /// <summary>
            /// GetCustomValue(12) gives customValue12. The column name has no gap between 9 and 10,
            /// even though the positions do.
            /// </summary>
            public static string GetCustomValue(int i)
            {
                return PREFIX_CUSTOM_VALUE + i.ToString();
            }
            public static string GetCustomName(int i)
            {
                return PREFIX_CUSTOM_NAME + i.ToString();
            }

            /// <summary>
            /// Three URL slots. The All search also loops 1 to 3 literally for URLs, emails, IMs
            /// and freeform addresses.
            /// </summary>
            public const int UrlCount = 3;
            public const string PREFIX_URL_LABEL = "urlLabel";
            public const string PREFIX_URL_URL = "urlURL";
            /// <summary>
            /// Slot 1 gives 92, the same as COL_URLLABEL1.
            /// </summary>
            public static int GetUrlLabelCol(int i)
            {
                return 92 + (i - 1);
            }
            /// <summary>
            /// Slot 1 gives 95, the same as COL_URLURL1.
            /// </summary>
            public static int GetUrlURLCol(int i)
            {
                return 95 + (i - 1);
            }
            public static string GetUrlLabel(int i)
            {
                return PREFIX_URL_LABEL + i.ToString();
            }
            public static string GetUrlURL(int i)
            {
                return PREFIX_URL_URL + i.ToString();
            }
            
            /// <summary>
            /// Three email slots. The email collection methods read them in slot order, 1 to 3.
            /// </summary>
            public const int EmailCount = 3;
            public const string PREFIX_EMAIL_LABEL = "emailLabel";
            public const string PREFIX_EMAIL_VALUE = "emailValue";
            public const string PREFIX_EMAIL_CUSTOM_LABEL = "emailCustomLabel";
            /// <summary>
            /// 6 is COL_EMAILLABEL1, and slot 3 gives 8.
            /// </summary>
            public static int GetEmailLabelCol(int i)
            {
                return 6 + (i - 1);
            }
            /// <summary>
            /// 9 is COL_EMAILVALUE1, and slot 3 gives 11.
            /// </summary>
            public static int GetEmailValueCol(int i)
            {
                return 9 + (i - 1);
            }
            /// <summary>
            /// 3 is COL_EMAILCUSTOMLABEL1, the first position after autoid, clxcategory and
            /// displayText.
            /// </summary>
            public static int GetEmailCustomLabelCol(int i)
            {
                return 3 + (i - 1);
            }
            public static string GetEmailLabel(int i)
            {
                return PREFIX_EMAIL_LABEL + i.ToString();
            }
            public static string GetEmailValue(int i)
            {
                return PREFIX_EMAIL_VALUE + i.ToString();
            }
            public static string GetEmailCustomLabel(int i)
            {
                return PREFIX_EMAIL_CUSTOM_LABEL + i.ToString();
            }

            public const int IMCount = 3;
            public const string PREFIX_IM_LABEL = "imLabel";
            public const string PREFIX_IM_VALUE = "imValue";
            public const string PREFIX_IM_SERVICE_PROTOCOL = "imServiceProtocol";
            /// <summary>
            /// 83 is COL_IMLABEL1.
            /// </summary>
            public static int GetIMLabelCol(int i)
            {
                return 83 + (i - 1);
            }
            /// <summary>
            /// 89 is COL_IMVALUE1.
            /// </summary>
            public static int GetIMValueCol(int i)
            {
                return 89 + (i - 1);
            }
            /// <summary>
            /// 86 is COL_IMSERVICEPROTOCOL1, between the label and value runs.
            /// </summary>
            public static int GetIMServiceProtocolCol(int i)
            {
                return 86 + (i - 1);
            }
            public static string GetIMLabel(int i)
            {
                return PREFIX_IM_LABEL + i.ToString();
            }
            public static string GetIMValue(int i)
            {
                return PREFIX_IM_VALUE + i.ToString();
            }
            public static string GetIMServiceProtocol(int i)
            {
                return PREFIX_IM_SERVICE_PROTOCOL + i.ToString();
            }
        }

        /// <summary>
        /// Stored in addrLabel1 to 3 as numbers. 0 is the column default, so an address slot nobody
        /// labelled is None, which the converted views skip. Enum.GetValues lists members in value
        /// order, so loops over this enum visit Home before Work.
        /// </summary>
        public enum AddressLabel
        {
            None = 0,
            Home = 1,
            Work = 2,
            Other = 3
        }

        /// <summary>Values of the imLabel columns.</summary>
        public enum IMLabel
        {
            /// <summary>
            /// Stored in imLabel1 to 3. As with the other labels, the column default 0 reads as
            /// None.
            /// </summary>
            None = 0,
            Home = 1,
            Work = 2,
            Other = 3
        }

        /// <summary>
        /// The numbers stored in phoneLabel1 to 10, so changing a value would reinterpret saved
        /// rows. Only eleven of the twenty non-None labels have a converted view: Work, Home,
        /// Mobile, FaxWork, Assistant, CompanyMain, Other, Radio, Pager, Car and Main.
        /// </summary>
        public enum PhoneLabel
        {
            None = 0,
            Home = 1,
            Mobile = 2,
            Work = 3,
            FaxWork = 4,
            FaxHome = 5,
            Pager = 6,
            Other = 7,
            Callback = 8,
            Car = 9,
            CompanyMain = 10,
            ISDN = 11,
            Main = 12,
            OtherFax = 13,
            Radio = 14,
            Telex = 15,
            TTYTTD = 16,
            WorkMobile = 17,
            WorkPager = 18,
            Assistant = 19,
            MMS = 20
        }

        /// <summary>
        /// Label-based views of the numbered phone and address slots, added as extra DataTable
        /// columns for display and mapped back on save.
        /// </summary>
        public class ConvertedFields
        {
            /// <summary>
            /// These are names of extra DataTable columns only; none of them is a column of the
            /// contacts table. PhoneWork also serves as the marker AddConvertedFields checks to see
            /// whether a table was already converted.
            /// </summary>
            public const string PhoneWork = "PhoneWork";
            /// <summary>
            /// Work, Home and Mobile each have three views, filled in slot order. Every other label
            /// has a single view.
            /// </summary>
            public const string PhoneWork2 = "PhoneWork2";
            public const string PhoneWork3 = "PhoneWork3";
            public const string PhoneHome = "PhoneHome";
            public const string PhoneHome2 = "PhoneHome2";
            public const string PhoneHome3 = "PhoneHome3";
            public const string PhoneMobile = "PhoneMobile";
            public const string PhoneMobile2 = "PhoneMobile2";
            public const string PhoneMobile3 = "PhoneMobile3";
            public const string PhoneWorkFax = "PhoneWorkFax";
            public const string PhoneAssistant = "PhoneAssistant";
            public const string PhoneCompany = "PhoneCompany";
            public const string PhoneOther = "PhoneOther";
            public const string PhoneRadio = "PhoneRadio";
            public const string PhonePager = "PhonePager";
            public const string PhoneCar = "PhoneCar";
            public const string PhoneMain = "PhoneMain";

            /// <summary>
            /// Builds a fresh list of the 17 phone view names on every access.
            /// UpdateConvertedFields(values) does not walk this list; it writes the views in its
            /// own fixed order, Work through Main.
            /// </summary>
            public static List<string> AllPhoneFields
            {
                get
                {
                    return new List<string>()
                    {
                        PhoneWork, PhoneWork2, PhoneWork3, PhoneHome, PhoneHome2, PhoneHome3,
                        PhoneMobile, PhoneMobile2, PhoneMobile3, PhoneWorkFax, PhoneAssistant,
                        PhoneCompany, PhoneOther, PhoneRadio, PhonePager, PhoneCar, PhoneMain
                    };
                }
            }

            /// <summary>
            /// There are eleven views for each address label and three labels. Names ending in
            /// Other belong to the Other label.
            /// </summary>
            public const string AddressFreeformWork = "AddressFreeformWork";
            public const string AddressCountryWork = "AddressCountryWork";
            public const string AddressCityWork = "AddressCityWork";
            public const string AddressStateWork = "AddressStateWork";
            public const string AddressStreetWork = "AddressStreetWork";
            public const string AddressZipCodeWork = "AddressZipCodeWork";
            public const string AddressLongitudeWork = "AddressLongitudeWork";
            public const string AddressLatitudeWork = "AddressLatitudeWork";
            public const string AddressMapTypeWork = "AddressMapTypeWork";
            public const string AddressMapFileWork = "AddressMapFileWork";
            public const string AddressMapFileOtherWork = "AddressMapFileOtherWork";

            public const string AddressFreeformHome = "AddressFreeformHome";
            public const string AddressCountryHome = "AddressCountryHome";
            public const string AddressCityHome = "AddressCityHome";
            public const string AddressStateHome = "AddressStateHome";
            public const string AddressStreetHome = "AddressStreetHome";
            public const string AddressZipCodeHome = "AddressZipCodeHome";
            public const string AddressLongitudeHome = "AddressLongitudeHome";
            public const string AddressLatitudeHome = "AddressLatitudeHome";
            public const string AddressMapTypeHome = "AddressMapTypeHome";
            public const string AddressMapFileHome = "AddressMapFileHome";
            public const string AddressMapFileOtherHome = "AddressMapFileOtherHome";

            public const string AddressFreeformOther = "AddressFreeformOther";
            public const string AddressCountryOther = "AddressCountryOther";
            public const string AddressCityOther = "AddressCityOther";
            public const string AddressStateOther = "AddressStateOther";
            public const string AddressStreetOther = "AddressStreetOther";
            public const string AddressZipCodeOther = "AddressZipCodeOther";
            public const string AddressLongitudeOther = "AddressLongitudeOther";
            public const string AddressLatitudeOther = "AddressLatitudeOther";
            public const string AddressMapTypeOther = "AddressMapTypeOther";
            /// <summary>
            /// AddressMapFileOther is the Other label's map file, and the Other label's other map
            /// file is AddressMapFileOtherOther. For Work and Home the other map file names end in
            /// Work and Home.
            /// </summary>
            public const string AddressMapFileOther = "AddressMapFileOther";
            public const string AddressMapFileOtherOther = "AddressMapFileOtherOther";

            /// <summary>
            /// Inside ConvertedFields, the unqualified GetAddress...(label) calls resolve to the
            /// label overloads below, not the slot-number ones in Fields. With None skipped and
            /// GetValues in value order, the list holds 33 names: Home first, then Work, then
            /// Other, each in street, city, state, zip, country, freeform, longitude, latitude, map
            /// type, map file and other map file order.
            /// </summary>
            public static List<string> AllAddressFields
            {
                get
                {
                    List<string> allFields = new List<string>();
                    foreach (AddressLabel label in Enum.GetValues(typeof(AddressLabel)))
                    {
                        if (label == AddressLabel.None)
                            continue;
                        allFields.Add(GetAddressStreet(label));
                        allFields.Add(GetAddressCity(label));
                        allFields.Add(GetAddressState(label));
                        allFields.Add(GetAddressZipCode(label));
                        allFields.Add(GetAddressCountry(label));
                        allFields.Add(GetAddressFreeform(label));
                        allFields.Add(GetAddressLongitude(label));
                        allFields.Add(GetAddressLatitude(label));
                        allFields.Add(GetAddressMapType(label));
                        allFields.Add(GetAddressMapFile(label));
                        allFields.Add(GetAddressMapFileOther(label));
                    }
                    return allFields;
                }
            }

            /// <summary>
            /// 33 address views followed by 17 phone views, 50 names. IsConvertedFieldInQuery walks
            /// them in this order.
            /// </summary>
            public static List<string> AllConvertedFields
            {
                get
                {
                    List<string> allFields = new List<string>();
                    allFields.AddRange(AllAddressFields);
                    allFields.AddRange(AllPhoneFields);
                    return allFields;
                }
            }

            /// <summary>
            /// The raw columns the views stand for: two per phone slot, 20 names, then twelve per
            /// address slot, 36 names, 56 in all. Custom label columns, phone or address, are not
            /// in it.
            /// </summary>
            public static List<string> AllRawConvertedFields
            {
                get
                {
                    List<string> fields = new List<string>();
                    for (int iPhoneRaw = 1; iPhoneRaw <= Fields.PhoneCount; iPhoneRaw++)
                    {
                        fields.Add(Fields.GetPhoneLabel(iPhoneRaw));
                        fields.Add(Fields.GetPhoneValue(iPhoneRaw));
                    }
                    for (int iAddressRaw = 1; iAddressRaw <= Fields.AddressCount; iAddressRaw++)
                    {
                        fields.Add(Fields.GetAddressLabel(iAddressRaw));
                        fields.Add(Fields.GetAddressStreet(iAddressRaw));
                        fields.Add(Fields.GetAddressCity(iAddressRaw));
                        fields.Add(Fields.GetAddressState(iAddressRaw));
                        fields.Add(Fields.GetAddressZipCode(iAddressRaw));
                        fields.Add(Fields.GetAddressCountry(iAddressRaw));
                        fields.Add(Fields.GetAddressFreeform(iAddressRaw));
                        fields.Add(Fields.GetAddressLongitude(iAddressRaw));
                        fields.Add(Fields.GetAddressLatitude(iAddressRaw));
                        fields.Add(Fields.GetAddressMapType(iAddressRaw));
                        fields.Add(Fields.GetAddressMapFile(iAddressRaw));
                        fields.Add(Fields.GetAddressMapFileOther(iAddressRaw));
                    }
                    return fields;
                }
            }

            /// <summary>
            /// Same part order as AllAddressFields uses for one label. For None every getter
            /// returns null, so the list holds eleven nulls.
            /// </summary>
            public static List<string> GetAllAddressFields(AddressLabel label)
            {
                return new List<string>()
                {
                    GetAddressStreet(label), GetAddressCity(label), GetAddressState(label),
                    GetAddressZipCode(label), GetAddressCountry(label), GetAddressFreeform(label),
                    GetAddressLongitude(label), GetAddressLatitude(label), GetAddressMapType(label),
                    GetAddressMapFile(label), GetAddressMapFileOther(label)
                };
            }

            /// <summary>
            /// Each getter in this group maps a label to its view name. It returns null for None or
            /// for any number outside the enum, such as (AddressLabel)7.
            /// </summary>
            public static string GetAddressFreeform(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressFreeformWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressFreeformHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressFreeformOther;
                        break;
                }
                return field;
            }
            public static string GetAddressCountry(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressCountryWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressCountryHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressCountryOther;
                        break;
                }
                return field;
            }
            public static string GetAddressCity(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressCityWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressCityHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressCityOther;
                        break;
                }
                return field;
            }
            public static string GetAddressState(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressStateWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressStateHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressStateOther;
                        break;
                }
                return field;
            }
            public static string GetAddressStreet(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressStreetWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressStreetHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressStreetOther;
                        break;
                }
                return field;
            }                
            public static string GetAddressZipCode(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressZipCodeWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressZipCodeHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressZipCodeOther;
                        break;
                }
                return field;
            }
            public static string GetAddressLatitude(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressLatitudeWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressLatitudeHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressLatitudeOther;
                        break;
                }
                return field;
            }
            public static string GetAddressLongitude(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressLongitudeWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressLongitudeHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressLongitudeOther;
                        break;
                }
                return field;
            }
            public static string GetAddressMapType(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressMapTypeWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressMapTypeHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressMapTypeOther;
                        break;
                }
                return field;
            }
            public static string GetAddressMapFile(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressMapFileWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressMapFileHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressMapFileOther;
                        break;
                }
                return field;
            }
            public static string GetAddressMapFileOther(AddressLabel label)
            {
                string field = null;
                switch (label)
                {
                    case AddressLabel.Work:
                        field = AddressMapFileOtherWork;
                        break;
                    case AddressLabel.Home:
                        field = AddressMapFileOtherHome;
                        break;
                    case AddressLabel.Other:
                        field = AddressMapFileOtherOther;
                        break;
                }
                return field;
            }

            /// <summary>
            /// Only coordinates and map type are non-string. Every other name, including unknown
            /// ones, counts as a string.
            /// </summary>
            public static bool IsString(string sFieldName)
            {
                if (string.IsNullOrWhiteSpace(sFieldName))
                    return false;
                // Map files are TEXT and so count as strings. Only the six coordinate names and
                // the three map type names return false here, and the comparison ignores case, so
                // 'addresslongitudework' also returns false.
                if (sFieldName.Equals(AddressLongitudeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressMapTypeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLongitudeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressMapTypeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLongitudeOther, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeOther, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressMapTypeOther, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Tests the same nine names as IsString, so for any non-blank name exactly one of the
            /// two returns true. A blank or null name gives false from both.
            /// </summary>
            public static bool IsNumber(string sFieldName)
            {
                if (string.IsNullOrWhiteSpace(sFieldName))
                    return false;
                if (sFieldName.Equals(AddressLongitudeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressMapTypeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLongitudeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressMapTypeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLongitudeOther, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeOther, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressMapTypeOther, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Only the six coordinate views. Map type is a number but not a double, which is why
            /// the record overload gives a missing map type a long 0 and not a double.
            /// </summary>
            public static bool IsDouble(string sFieldName)
            {
                if (string.IsNullOrWhiteSpace(sFieldName))
                    return false;
                if (sFieldName.Equals(AddressLongitudeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeWork, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLongitudeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeHome, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLongitudeOther, StringComparison.InvariantCultureIgnoreCase) ||
                    sFieldName.Equals(AddressLatitudeOther, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Substring match, so any query text that contains a converted name, even inside a
            /// longer word, counts.
            /// </summary>
            public static bool IsConvertedFieldInQuery(string sQuery)
            {
                // sQuery must not be null, because IndexOf is called on it. The first view name
                // found ends the loop. Because 'PhoneWork' is contained in 'PhoneWork2', a query
                // naming either one returns true at the PhoneWork step.
                bool bRet = false;
                foreach (string field in AllConvertedFields)
                {
                    if (sQuery.IndexOf(field, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        bRet = true;
                        break;
                    }
                }
                return bRet;
            }
        }

        /// <summary>
        /// multiCategory, the ';'-delimited list. FieldCategory below gives the single-category
        /// column.
        /// </summary>
        protected override string FieldCategories
        {
            get
            {
                return Fields.MULTICATEGORY;
            }
        }

        protected override string FieldCategory
        {
            get
            {
                return Fields.CATEGORY;
            }
        }

        /// <summary>
        /// Same RecordType as GetRecordType returns, usable where a compile-time constant is
        /// needed.
        /// </summary>
        public const RecordType Type = RecordType.Contact;

        /// <summary>
        /// Country names are compared as whole strings ignoring case, so 'germany' switches the
        /// order but ' Germany' with a leading space does not. A null country keeps the
        /// city-then-zip order.
        /// </summary>
        public static string CreateFullAddress(string sStreet, string sCity, string sState, string sZip, string sCountry)
        {
            // These countries write the postal code before the city.
            bool bZipBeforeCity = false;
            if (sCountry != null)
            {
                if (sCountry.Equals("Germany", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("Deutschland", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("Switzerland", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("Schweiz", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("Deutsch", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("France", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("Denmark", StringComparison.InvariantCultureIgnoreCase) ||
                    sCountry.Equals("Danmark", StringComparison.InvariantCultureIgnoreCase))
                {
                    bZipBeforeCity = true;
                }
            }
            // No company line is added in this form.
            return CreateFullAddress(null, sStreet, sCity, sState, sZip, sCountry, bZipBeforeCity);
        }
        /// <summary>
        /// Trims each line and joins the non-blank ones with CR LF, so a skipped line leaves no
        /// gap. (' A ', null, 'B') gives 'A', a line break and 'B'. All blank or null gives ''.
        /// </summary>
        public static string CreateStreet1_3(string sStreet1, string sStreet2, string sStreet3)
        {
            string sRet = "";
            if (sStreet1 != null)
                sStreet1 = sStreet1.Trim();
            if (sStreet2 != null)
                sStreet2 = sStreet2.Trim();
            if (sStreet3 != null)
                sStreet3 = sStreet3.Trim();
            if (!string.IsNullOrWhiteSpace(sStreet1))
            {
                if (sRet.Length > 0)
                    sRet += "\r\n";
                sRet += sStreet1;
            }
            if (!string.IsNullOrWhiteSpace(sStreet2))
            {
                if (sRet.Length > 0)
                    sRet += "\r\n";
                sRet += sStreet2;
            }
            if (!string.IsNullOrWhiteSpace(sStreet3))
            {
                if (sRet.Length > 0)
                    sRet += "\r\n";
                sRet += sStreet3;
            }
            return sRet;
        }
        /// <summary>
        /// All three outputs start as '' and stay '' for blank input or for lines that are not
        /// there.
        /// </summary>
        public static void ParseStreet1_3(string sStreet,
            out string sStreet1, out string sStreet2, out string sStreet3)
        {
            sStreet1 = "";
            sStreet2 = "";
            sStreet3 = "";
            if (string.IsNullOrWhiteSpace(sStreet))
                return;
            // Line breaks are normalised to '\n' before splitting, so "\r\n", "\r" and "\n" all
            // separate lines. Lines after the third are dropped.
            sStreet = sStreet.Replace("\r\n", "\n");
            sStreet = sStreet.Replace("\r", "\n");
            // ToList is BaseTable's splitter. The three lines are taken by position from its
            // result.
            List<string> list = ToList(sStreet, '\n');
            if (list != null)
            {
                if (list.Count > 0)
                    sStreet1 = list[0];
                if (list.Count > 1)
                    sStreet2 = list[1];
                if (list.Count > 2)
                    sStreet3 = list[2];
                if (sStreet1 != null)
                    sStreet1 = sStreet1.Trim();
                if (sStreet2 != null)
                    sStreet2 = sStreet2.Trim();
                if (sStreet3 != null)
                    sStreet3 = sStreet3.Trim();

            }
        }
        /// <summary>
        /// Builds up to four lines joined by CR LF: company, street, a city line and country. Parts
        /// are tested with IsNullOrEmpty, so a part of only spaces still makes a line. The street
        /// is used as given, so a multi-line street keeps its own breaks. City C, state ST and zip
        /// 12345 give 'C, ST 12345', or '12345 C, ST' when bZipBeforeCity is set.
        /// </summary>
        public static string CreateFullAddress(string sCompany, string sStreet, string sCity, string sState, string sZip, string sCountry, bool bZipBeforeCity)
        {
            string sRet = "";
            List<string> sections = new List<string>();
            string sSection = null;
            if (!string.IsNullOrEmpty(sCompany))
                sections.Add(sCompany);
            if (!string.IsNullOrEmpty(sStreet))
                sections.Add(sStreet);
            sSection = "";
            // US style gives "City, ST 12345"; zip-before-city style gives "12345 City".
            if (bZipBeforeCity && sZip != null && sZip.Length > 0)
                sSection += sZip;
            if (sCity != null && sCity.Length > 0)
            {
                if (sSection.Length > 0)
                    sSection += " ";
                sSection += sCity;
            }
            if (sState != null && sState.Length > 0)
            {
                if (sSection.Length > 0)
                    sSection += ", ";
                sSection += sState;
            }
            if (!bZipBeforeCity && sZip != null && sZip.Length > 0)
            {
                if (sSection.Length > 0)
                    sSection += " ";
                sSection += sZip;
            }
            // With city, state and zip all empty no city line is added, so street and country end
            // up on adjacent lines.
            if (sSection.Length > 0)
                sections.Add(sSection);
            if (sCountry != null && sCountry.Length > 0)
                sections.Add(sCountry);
            sRet = "";
            foreach (string s in sections)
            {
                if (sRet.Length > 0)
                    sRet += "\r\n";
                sRet += s;
            }
            return sRet;
        }

        /// <summary>
        /// Splits a freeform address into street, city, state, zip and country. It finds the city
        /// line, treats the lines above it as street lines and the line after it as the country.
        /// Null or empty input returns false, with street '' and the other outputs null. When input
        /// is given but no city line is found, street is '' and city, state, zip and country stay
        /// null, yet the method still returns true.
        /// </summary>
        public static bool ParseAddress(string sFullAddress,
            out string sStreet, out string sCity, out string sState,
            out string sZip, out string sCountry)
        {
            bool bRet = false;
            string[] sections = null;
            List<string> array = null;
            bool bIsCountry = false;
            int iTotalSections = 0;
            int iRemainingSection = 0;

            string sRemaining = null;
            string sSecondRemaining = null;
            string sThirdRemaining = null;

            string sCity2 = null;
            string sState2 = null;
            string sZip2 = null;
            string sCountry2 = null;
            bool bIsCountryFound = false;
            bool bIsZipFound = false;

            if (!string.IsNullOrEmpty(sFullAddress))
            {
                sFullAddress = sFullAddress.Replace("\r\n", "\n");
                sFullAddress = sFullAddress.Replace("\r", "\n");

                // A single line with a comma is split at its first comma only. "1 Main St,
                // Springfield IL 62701" becomes a street line and a city line, and the city line
                // keeps any later commas.
                if (sFullAddress.IndexOf("\n") < 0 && sFullAddress.IndexOf(",") >= 0)
                {
                    int iComma = sFullAddress.IndexOf(",");
                    sFullAddress = sFullAddress.Substring(0, iComma) + "\n" + sFullAddress.Substring(iComma + 1);
                }

                array = Utility.StringToList(sFullAddress, "\n");
                // With no line break and no comma there is one section, which is handed to the
                // word-based single-line splitter instead.
                if (array.Count == 1)
                {
                    array = ParseSingleLineAddressToParts(sFullAddress);
                }
                // Pads to five sections so every index up to 4 exists. The lookbacks at
                // iRemainingSection - 1 to - 3 and the country lookahead at + 1 stay inside the
                // array.
                while (array.Count < 5)
                {
                    array.Add("");
                }
                sections = array.ToArray();


                // Sections 4 and beyond can set the country and zip flags as the loop passes them,
                // but only sections 0 to 3 can become the city line.
                iTotalSections = sections.Length;
                iRemainingSection = iTotalSections - 1;
                // Walks the sections from last to first, so the city/state/zip line is looked for
                // near the end, where it usually sits. The first match stops the loop.
                for (; iRemainingSection >= 0; iRemainingSection--)
                {
                    sections[iRemainingSection] = sections[iRemainingSection].Trim();

                    // These names mark a country written in zip-before-city order. The flag stays
                    // set for the sections still to be visited, so the city line above is parsed
                    // zip first.
                    if (sections[iRemainingSection].Equals("Germany", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Deutschland", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Switzerland", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Schweiz", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Deutsch", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("France", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Sweden", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Sverige", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Denmark", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].Equals("Danmark", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bIsCountry = true;
                    }
                    else if (sections[iRemainingSection].Equals("US", StringComparison.InvariantCultureIgnoreCase) ||
                        sections[iRemainingSection].StartsWith("United States", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A US line is not parsed itself. The flag makes the next section visited,
                        // the line above it, the city line, and the lookahead then takes this US
                        // line as the country.
                        bIsCountryFound = true;
                    }
                    else
                    {
                        if (sections[iRemainingSection] != null && sections[iRemainingSection].Length > 0)
                        {
                            // Split(' ') keeps empty entries, so two spaces between words add an
                            // empty word to the count.
                            string[] arWords = sections[iRemainingSection].Split(' ');
                            // Needs at least three words ending in a number, hyphens ignored.
                            // "Springfield IL 62701" counts, but "Springfield 62701" does not.
                            if (arWords != null && arWords.Length >= 3)
                            {
                                int dContainsNumeric = 0;
                                // The zip test parses an Int32, so letters make it fail, and so
                                // does a run of digits too long for Int32. '12345-6789' passes as
                                // 123456789.
                                if (Int32.TryParse(arWords[arWords.Length - 1].Replace("-", ""), out dContainsNumeric) == true)
                                {
                                    bIsZipFound = true;
                                }
                            }

                        }
                         
                        if (sections[iRemainingSection].IndexOf(",") >= 0 ||
                            bIsCountry == true || bIsCountryFound == true ||
                            bIsZipFound == true)
                        {
                            // Only sections 0 to 3 can be the city line. Section 4 is at most the
                            // country or padding.
                            if (iRemainingSection < 4)
                            {
                                // The section right after the city line becomes the country,
                                // whatever it holds. It can be a padding "".
                                if (iRemainingSection + 1 < iTotalSections)
                                {
                                    sCountry2 = sections[iRemainingSection + 1];
                                }
                                if (bIsCountry == false)
                                {
                                    // "City, ST 12345" splits at the comma. "City ST 12345" splits
                                    // at the first space, so a multi-word city without a comma
                                    // loses its later words to state and zip.
                                    if (sections[iRemainingSection].Contains(","))
                                    {
                                        sCity2 = Utility.TokenWord(ref sections[iRemainingSection], ",");
                                    }
                                    else
                                    {
                                        sCity2 = Utility.TokenWord(ref sections[iRemainingSection], " ");
                                    }
                                    sections[iRemainingSection] = sections[iRemainingSection].Trim();
                                    sState2 = Utility.TokenWord(ref sections[iRemainingSection], " ");
                                    sections[iRemainingSection] = sections[iRemainingSection].Trim();
                                    sZip2 = sections[iRemainingSection];
                                }
                                else
                                {
                                    // Zip-before-city form: "80331 Munich" gives zip "80331" and
                                    // city "Munich".
                                    sZip2 = Utility.TokenWord(ref sections[iRemainingSection], " ");
                                    sections[iRemainingSection] = sections[iRemainingSection].Trim();
                                    sCity2 = sections[iRemainingSection];
                                }

                                // Up to three sections above the city line become street lines,
                                // nearest last. Anything above those three is dropped.
                                if (iRemainingSection >= 3)
                                {
                                    sThirdRemaining = sections[iRemainingSection - 1];
                                    sSecondRemaining = sections[iRemainingSection - 2];
                                    sRemaining = sections[iRemainingSection - 3];
                                }
                                else if (iRemainingSection >= 2)
                                {
                                    sSecondRemaining = sections[iRemainingSection - 1];
                                    sRemaining = sections[iRemainingSection - 2];
                                    sThirdRemaining = "";
                                }
                                else if (iRemainingSection >= 1)
                                {
                                    sRemaining = sections[iRemainingSection - 1];
                                    sSecondRemaining = "";
                                    sThirdRemaining = "";
                                }
                                else
                                {
                                    // The city line is the very first section, so there is no
                                    // street.
                                    break;
                                }
                                break;
                            }
                        }
                    }
                }
                // True whenever input was given, even if no city line was found. Only the
                // short-zip check below lowers it.
                bRet = true;

            }

            // sRemaining is the line farthest above the city line and comes first. The street
            // lines are joined by CR LF, and empty padding lines are skipped.
            sStreet = sRemaining;
            if (sStreet == null)
            {
                sStreet = "";
            }
            if (!string.IsNullOrEmpty(sSecondRemaining))
            {
                if (sStreet.Length > 0)
                {
                    sStreet = sStreet + "\r\n";
                }
                sStreet = sStreet + sSecondRemaining;
            }
            if (!string.IsNullOrEmpty(sThirdRemaining))
            {
                if (sStreet.Length > 0)
                {
                    sStreet = sStreet + "\r\n";
                }
                sStreet = sStreet + sThirdRemaining;
            }
            // Trailing commas are left behind by the tokenising above and are removed from each
            // part.
            if (sCity2 != null && sCity2.EndsWith(","))
                sCity2 = sCity2.Substring(0, sCity2.Length - 1);
            if (sState2 != null && sState2.EndsWith(","))
                sState2 = sState2.Substring(0, sState2.Length - 1);
            if (sZip2 != null && sZip2.EndsWith(","))
                sZip2 = sZip2.Substring(0, sZip2.Length - 1);
            if (sCountry2 != null && sCountry2.EndsWith(","))
                sCountry2 = sCountry2.Substring(0, sCountry2.Length - 1);
            sCity = sCity2;
            sState = sState2;
            sZip = sZip2;
            sCountry = sCountry2;

            // A zip under four characters is still returned, but the result is flagged as not
            // parsed.
            if (!string.IsNullOrWhiteSpace(sZip) && sZip.Length < 4)
                bRet = false;
            return bRet;
        }

        /// <summary>
        /// Splits one line with no commas into up to four parts for ParseAddress: street, country,
        /// the zip with the two words before it, and the words after the zip. Blank input returns
        /// null. A part that comes out blank is left out, so the list can be shorter than four.
        /// </summary>
        private static List<string> ParseSingleLineAddressToParts(string sFullAddress)
        {
            if (string.IsNullOrWhiteSpace(sFullAddress))
                return null;
            List<string> listRet = new List<string>();
            string sZip = null;
            string sCityState = null;
            string sStreet = null;
            string sCountry = null;
            int iStreetEnd = 0;
            List<string> listParts = new List<string>();

            // Everything up to the end of the street marker and its trailing number is treated as
            // the street. The rest is parsed word by word from the end.
            iStreetEnd = FindEndOfStreetIndex(sFullAddress);
            // -1 means no street marker was found. The whole line is then left for the word scan
            // below.
            if (iStreetEnd >= 0)
            {
                sStreet = sFullAddress.Substring(0, iStreetEnd).Trim();
                sFullAddress = sFullAddress.Substring(iStreetEnd).Trim();
            }
            // Split(' ') yields empty words for repeated spaces; the blank check in the loop skips
            // them.
            listParts.AddRange(sFullAddress.Split(' '));
            while (listParts.Count > 0)
            {
                string sPart = listParts[listParts.Count - 1];
                listParts.RemoveAt(listParts.Count - 1);
                if (string.IsNullOrWhiteSpace(sPart))
                    continue;
                // The first numeric word found from the end is the zip, and it takes up to two
                // words before it. "Springfield IL 62701" gives zip "Springfield IL 62701". Words
                // after the zip become the city/state; words before its two companions become the
                // country.
                if (sZip == null)
                {
                    int num = 0;
                    if (Int32.TryParse(sPart.Replace("-", ""), out num))
                    {
                        sZip = sPart;
                        if (listParts.Count > 0)
                        {
                            sZip = listParts[listParts.Count - 1] + " " + sZip;
                            listParts.RemoveAt(listParts.Count - 1);
                        }
                        if (listParts.Count > 0)
                        {
                            sZip = listParts[listParts.Count - 1] + " " + sZip;
                            listParts.RemoveAt(listParts.Count - 1);
                        }
                    }
                    else
                    {
                        if (sCityState == null)
                            sCityState = sPart;
                        else
                            sCityState = sPart + " " + sCityState;
                    }
                }
                else
                {
                    if (sCountry == null)
                        sCountry = sPart;
                    else
                        sCountry = sPart + " " + sCountry;
                }
            }
            // Order is street, country, zip, city/state. ParseAddress then reads these as lines,
            // so it depends on this order.
            if (!string.IsNullOrWhiteSpace(sStreet))
                listRet.Add(sStreet);
            if (!string.IsNullOrWhiteSpace(sCountry))
                listRet.Add(sCountry);
            if (!string.IsNullOrWhiteSpace(sZip))
                listRet.Add(sZip);
            if (!string.IsNullOrWhiteSpace(sCityState))
                listRet.Add(sCityState);
            return listRet;
        }
        /// <summary>
        /// Returns the index where the street part ends, or -1. The street is everything before
        /// that index. A marker must follow a space, so one at the very start of the text is not
        /// found.
        /// </summary>
        private static int FindEndOfStreetIndex(string sAddress)
        {
            if (string.IsNullOrWhiteSpace(sAddress))
                return -1;
            int iRet = -1;
            int i = 0;
            List<string> listStreetTypes = new List<string>();
            listStreetTypes.Add("Ave");
            listStreetTypes.Add("St");
            listStreetTypes.Add("Street");
            listStreetTypes.Add("Avenue");
            listStreetTypes.Add("Way");
            listStreetTypes.Add("Place");
            listStreetTypes.Add("Road");
            listStreetTypes.Add("Rd");
            listStreetTypes.Add("Apt");
            foreach (string sStreetType in listStreetTypes)
            {
                // Only the first street type in list order is used, not the first in the text. "
                // St" also matches the start of "Street" or "Stone", and a later word can match
                // before an earlier one.
                i = sAddress.IndexOf(" " + sStreetType, StringComparison.InvariantCultureIgnoreCase);
                if (i >= 0)
                {
                    // Moves past the marker, then over spaces, '#' and digits. "12 Main St 4
                    // Springfield" ends the street after "4 ".
                    i = i + sStreetType.Length + 1;
                    break;
                }
            }
            // When no marker matches, i is still -1 from the last IndexOf, so -1 is returned and
            // the caller treats the whole text as city/state/zip.
            if (i >= 0)
            {
                // Char.IsNumber also accepts non-ASCII digits and other numeric characters. The
                // result can equal the text length, which leaves an empty rest for the caller.
                while (i < sAddress.Length &&
                    (sAddress[i] == ' ' || sAddress[i] == '#' || Char.IsNumber(sAddress[i])))
                {
                    i++;
                }
                iRet = i;
            }
            return iRet;
        }

        /// <summary>
        /// Joins prefix, first, middle, last and suffix with single spaces. A space is added only
        /// when text already exists and the next part is non-empty. Parts are not trimmed, and null
        /// parts are skipped. ('Dr', 'A', null, 'B', '') gives 'Dr A B'. All null gives ''.
        /// </summary>
        public static string CreateFullName(string sFirstName, string sMiddleName, string sLastName, string sPrefix, string sSuffix)
        {
            string sRet = null;
            sRet = sPrefix;
            if (sRet == null)
                sRet = "";
            if (sRet.Length > 0 && sFirstName != null && sFirstName.Length > 0)
                sRet += " ";
            if (sFirstName != null)
                sRet += sFirstName;

            if (sRet.Length > 0 && sMiddleName != null && sMiddleName.Length > 0)
                sRet += " ";
            if (sMiddleName != null)
                sRet += sMiddleName;

            if (sRet.Length > 0 && sLastName != null && sLastName.Length > 0)
                sRet += " ";
            if (sLastName != null)
                sRet += sLastName;

            if (sRet.Length > 0 && sSuffix != null && sSuffix.Length > 0)
                sRet += " ";
            if (sSuffix != null)
                sRet += sSuffix;

            return sRet;
        }

        /// <summary>
        /// Parts are trimmed first, so a part of only spaces counts as empty. With no last name the
        /// result is just the first and middle names, such as 'F M'. With nothing at all, the
        /// result is ''.
        /// </summary>
        public static string CreateFileAs(string sFirstName, string sMiddleName, string sLastName, string sCompany)
        {
            if (sFirstName != null)
                sFirstName = sFirstName.Trim();
            if (sMiddleName != null)
                sMiddleName = sMiddleName.Trim();
            if (sLastName != null)
                sLastName = sLastName.Trim();
            if (sCompany != null)
                sCompany = sCompany.Trim();

            // Produces "Last, First Middle". Company is used only when no name part is present.
            string sRet = sLastName;
            if (sRet == null)
                sRet = "";
            string sFirstAndMiddle = sFirstName;
            if (sFirstAndMiddle == null)
                sFirstAndMiddle = "";
            if (sMiddleName != null && sMiddleName.Length > 0)
            {
                if (sFirstAndMiddle.Length == 0)
                    sFirstAndMiddle = sMiddleName;
                else
                    sFirstAndMiddle = sFirstAndMiddle + " " + sMiddleName;
            }
            if (sFirstAndMiddle.Length > 0)
            {
                if (sRet.Length == 0)
                    sRet = sFirstAndMiddle;
                else
                    sRet = sRet + ", " + sFirstAndMiddle;
            }
            if (sRet.Length == 0 && sCompany != null && sCompany.Length > 0)
                sRet = sCompany;
            return sRet;
        }

        /// <summary>Positions of the parts in the array SplitFullName returns.</summary>
        public enum NameParts
        {
            Prefix = 0,
            First = 1,
            Middle = 2,
            Last = 3,
            Suffix = 4,
        }

        /// <summary>
        /// Returns null for blank input and a five-element array otherwise. The name first goes
        /// through RearrangeFullName, so 'Last, First' arrives here as 'First Last'. If anything
        /// throws, the exception is caught and the array is returned as far as it was filled, with
        /// untouched entries still null rather than ''.
        /// </summary>
        public static string[] SplitFullName(string sFullName)
        {
            if (string.IsNullOrWhiteSpace(sFullName))
                return null;
            // Index order is prefix, first, middle, last, suffix. The out-parameter overload reads
            // these by position.
            string[] arRet = new string[5];
            string[] arSplit = null;
            int index = 0;
            int total = 0;
            try
            {
                sFullName = RearrangeFullName(sFullName);

                arSplit = Utility.StringToArray(sFullName, " ");
                if (arSplit != null)
                    total = arSplit.Length;
                // When the name starts with a salutation, the first word goes to the prefix slot,
                // so a two-word salutation leaves its second word counted as a name.
                if (GetSalutation(sFullName).Length > 0)
                    if (arSplit.Length > 0)
                        arRet[0] = arSplit[index++];
                // With one word left it is the first name, with two they are first and last, and
                // with three or more they are first, middle and last. Any fourth word becomes the
                // suffix, and words past that are dropped.
                if (total - index > 0)
                {
                    if (total - index == 1)
                    {
                        arRet[1] = arSplit[index++];
                    }
                    else if (total - index == 2)
                    {
                        arRet[1] = arSplit[index++];
                        arRet[3] = arSplit[index++];
                    }
                    else
                    {
                        arRet[1] = arSplit[index++];
                        arRet[2] = arSplit[index++];
                        arRet[3] = arSplit[index++];
                    }
                }
                // This runs even when fewer than four words were left. In that case index has
                // already reached total, so no suffix is set. 'Dr. F M L S' gives prefix 'Dr.',
                // first F, middle M, last L and suffix S.
                if (index < total)
                    arRet[4] = arSplit[index++];
                for (index = 0; index < 5; index++)
                {
                    if (arRet[index] == null)
                        arRet[index] = "";
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "splitFullName() " + sFullName, e);
            }
            return arRet;
        }

        /// <summary>
        /// Returns true whenever the name is not blank; the out values are then non-null unless the
        /// split threw partway. Blank input gives false and five nulls.
        /// </summary>
        public static bool SplitFullName(string sFullName, out string sPrefix, out string sFirstName, out string sMiddleName, out string sLastName, out string sSuffix)
        {
            bool bRet = false;
            string[] ar = null;
            ar = SplitFullName(sFullName);
            if (ar != null && ar.Length > 0)
            {
                sPrefix = ar[0];
                sFirstName = ar[1];
                sMiddleName = ar[2];
                sLastName = ar[3];
                sSuffix = ar[4];
                bRet = true;
            }
            else
            {
                sPrefix = null;
                sFirstName = null;
                sMiddleName = null;
                sLastName = null;
                sSuffix = null;
            }
            return bRet;
        }
        /// <summary>
        /// Reorders comma forms into plain word order for SplitFullName. Two parts 'Last, First'
        /// become 'First Last', and three parts become 'First Last Middle'. A part that is a known
        /// suffix stays after the last name. A name without commas comes back trimmed and otherwise
        /// unchanged.
        /// </summary>
        public static string RearrangeFullName(string fld)
        {
            string sRet = "";
            string sFirst = "";
            string sMiddle = "";
            string sLast = "";
            string sNames = "";
            string sIs = "";
            string sPrefix = "";
            int indexComma;
            int indexComma2 = 0;
            int iNumCommas = 0;
            int index = 0;
            int iTotal = 0;

            // Both lists are delimited by '/', so a lookup of '/jr/' finds a whole entry, while
            // '/j/' matches none.
            sNames = "/sr./sr/jr./jr/md/rn/esq/";
            sIs = "/i/ii/iii/iv/";

            fld = fld.Trim();
            int indexSpace = fld.IndexOf(' ');
            int indexCommaCk = fld.IndexOf(',');
            // When a space comes before the first comma, the text is taken as "First Last,
            // Suffix". It is returned unchanged unless the word before the last comma is a known
            // suffix. A name with no comma gives -1 here, so this branch is skipped.
            if (indexSpace < indexCommaCk)
            {
                // A name with a comma but no space also enters this branch, because the space
                // index -1 is less than the comma position. 'Last,First' therefore finds that
                // 'last' is not a suffix and is returned unchanged. 'A B Jr., C' gets past the
                // check, because 'jr.' is in sNames, and ends as 'C A B Jr.'.
                string sTemp = fld.Substring(0, fld.LastIndexOf(','));
                sTemp = sTemp.Replace(",", " ");
                sTemp = sTemp.Trim();
                sTemp = sTemp.Substring(sTemp.LastIndexOf(' ') + 1);
                sTemp = sTemp.ToLower();
                sTemp = "/" + sTemp + "/";
                if (sNames.IndexOf(sTemp) == -1 && sIs.IndexOf(sTemp) == -1)
                {
                    return fld;
                }
            }
            if (indexSpace == -1 && indexCommaCk == -1)
            {
                return fld;
            }
            // Spaces around commas are removed so the comma counts and splits below see bare
            // parts.
            while ((fld.IndexOf(" ,")) != -1)
            {
                fld = fld.Replace(" ,", ",");
            }
            while ((fld.IndexOf(", ")) != -1)
            {
                fld = fld.Replace(", ", ",");
            }

            // Counts the commas after the spaces around them are gone. iTotal is the number of
            // comma-separated parts.
            index = fld.Length;
            int x = 0;
            for (; x < index; x++)
            {
                if (fld[x] == ',')
                    iNumCommas++;
            }
            iTotal = iNumCommas + 1;

            // Two or three comma-separated parts are rearranged. More parts are returned as they
            // are.
            if (iTotal > 1 && iTotal < 4)
            {
                if (iTotal == 2)
                {
                    string[] arSplit = Utility.StringToArray(fld, ",");
                    if (arSplit != null && arSplit.Length > 0)
                        sLast = arSplit[0];
                    // Takes what follows the first comma as sFirst. For "Smith,John" it gives
                    // sLast "Smith" and sFirst "John".
                    index = fld.Length - sLast.Length - 1;
                    // 'Last,First' has length 10 and sLast has length 4, so index is 5 and sFirst
                    // is Substring(5), 'First'. The result is 'First Last'.
                    sFirst = fld.Substring(fld.Length - index);
                    sPrefix = sFirst;

                    sPrefix = sPrefix.ToLower();
                    // The trailing dot is dropped only for the lookup. 'Jr.' is looked up as 'jr'
                    // but stays 'Jr.' in the result.
                    arSplit = Utility.StringToArray(sPrefix, ".");
                    if (sPrefix.EndsWith(".") && arSplit != null && arSplit.Length > 0)
                    {
                        sPrefix = arSplit[0];
                    }
                    // "Smith,Jr." is turned into "Smith Jr.", not into "Jr. Smith".
                    if (sNames.IndexOf("/" + sPrefix + "/") != -1)
                    {
                        sRet = sLast + " " + sFirst;
                        return sRet;
                    }
                    else if (sIs.IndexOf("/" + sPrefix + "/") != -1)
                    {
                        // A numeral part is upper-cased, so 'Last,iii' gives 'Last III'.
                        sFirst = sFirst.ToUpper();
                        sRet = sLast + " " + sFirst;
                        return sRet;
                    }

                    // "Smith,John iv" gives "John Smith iv", and the trailing numeral is
                    // upper-cased to "IV".
                    sRet = sFirst + " " + sLast;
                    indexSpace = sRet.LastIndexOf(' ');
                    sPrefix = sRet.Substring(indexSpace + 1);
                    sPrefix = sPrefix.ToLower();
                    if (sIs.IndexOf("/" + sPrefix + "/") != -1)
                    {
                        sPrefix = sPrefix.ToUpper();
                        sRet = sRet.Substring(0, indexSpace + 1);
                        sRet = sRet + sPrefix;
                    }
                }
                else if (iTotal == 3)
                {
                    // "Last,Middle,First" is reordered to "First Last Middle".
                    index = fld.Length;
                    indexComma = fld.IndexOf(',');
                    indexComma2 = fld.LastIndexOf(',');
                    if (indexComma == -1 || indexComma2 == -1)
                    {
                        return fld;
                    }
                    if (indexComma == indexComma2)
                    {
                        return fld;
                    }
                    string[] sSplit;
                    sSplit = Utility.StringToArray(fld, ",");
                    if (sSplit != null && sSplit.Length > 0)
                        sLast = sSplit[0];
                    sMiddle = fld.Substring(indexComma + 1, indexComma2 - (indexComma + 1));
                    sFirst = fld.Substring(indexComma2 + 1);
                    // 'L,M,F' gives 'F L M'. The first part is the last name and the middle part
                    // moves to the end.
                    sRet = sFirst + " " + sLast + " " + sMiddle;
                }
                return sRet;
            }
            return fld;
        }

        /// <summary>
        /// A new list on each access, holding each title with and without its dot, plus 'And' and
        /// '&amp;'. IsPrefix checks against it. GetSalutation uses its own inline list instead.
        /// </summary>
        public static List<string> Prefixes
        {
            get
            {
                List<string> listRet = new List<string>();
                listRet.Add("Mr");
                listRet.Add("Mrs");
                listRet.Add("Ms");
                listRet.Add("Dr");
                listRet.Add("Rev");
                listRet.Add("Prof");
                listRet.Add("Miss");
                listRet.Add("And");
                listRet.Add("&");
                listRet.Add("Mr.");
                listRet.Add("Mrs.");
                listRet.Add("Ms.");
                listRet.Add("Dr.");
                listRet.Add("Rev.");
                listRet.Add("Prof.");
                return listRet;
            }
        }
        /// <summary>
        /// Returns null for null or empty input, '' when the text does not start with a title, and
        /// otherwise the titles found.
        /// </summary>
        public static string GetSalutation(string First)
        {
            string sTemp = null;
            return GetSalutation(First, out sTemp);
        }
        /// <summary>
        /// Trace for 'Dr. F L': the dot at index 2 gives 'Dr.', which is looked up as '/dr/', and
        /// 'F L' remains. The next pass finds no dot, takes 'F' up to the space, and '/f/' is not
        /// in the list. The result is 'Dr.', with 'F L' left over.
        /// </summary>
        public static string GetSalutation(string First, out string sFirstNoSalutation)
        {
            if (string.IsNullOrEmpty(First))
            {
                sFirstNoSalutation = First;
                return null;
            }

            int index;

            string sSal = "";
            bool bKeepLooping = true;
            while (bKeepLooping == true)
            {
                string sSalutationSearch = "";
                string sSalutation = "";

                // A dot within the first four characters ends a salutation ("Dr."). Otherwise a
                // space within the first six does ("Miss ").
                index = First.IndexOf(".");
                // This is the first dot anywhere in the text. If it lies at index 4 or later, the
                // space rule is tried instead.
                if (index != -1 && index < 4)
                {
                    sSalutation = First.Substring(0, index + 1);
                }
                else
                {
                    index = First.IndexOf(" ");
                    if (index != -1 && index < 6)
                    {
                        sSalutation = First.Substring(0, index);
                    }
                }
                // Dots are removed before the lookup, so 'Dr.' and 'Dr' both become '/dr/'.
                // Lower-casing makes the lookup case-insensitive.
                sSalutationSearch = "/" + sSalutation.Replace(".", "") + "/";
                sSalutationSearch = sSalutationSearch.ToLower();

                // The bare salutation search "//" also matches this list, so a name with no dot or
                // space in range would loop. In practice a match consumes text up to the separator
                // each time.
                if ("/mr/mrs/ms/dr/rev/prof/miss/and/&/".IndexOf(sSalutationSearch) != -1)
                {
                    First = First.Substring(index + 1).Trim();
                    // Repeats so that stacked titles such as "Mr. and Mrs." are all collected,
                    // separated by spaces.
                    sSal = sSal + " " + sSalutation;
                }
                else
                { 
                    bKeepLooping = false;
                }
            }
            sFirstNoSalutation = First;
            return sSal.Trim();
        }

        /// <summary>
        /// Lower-case entries that GetSuffix and IsSuffix compare while ignoring case. A fresh list
        /// is built on each access.
        /// </summary>
        public static List<string> Suffixes
        {
            get
            {
                List<string> listRet = new List<string>();
                listRet.Add("sr.");
                listRet.Add("sr");
                listRet.Add("jr.");
                listRet.Add("jr");
                listRet.Add("i");
                listRet.Add("ii");
                listRet.Add("iii");
                listRet.Add("iv");
                listRet.Add("md");
                listRet.Add("rn");
                listRet.Add("esq");
                listRet.Add("dds");
                return listRet;
            }
        }
        public static string GetSuffix(string sName)
        {
            string sTemp = null;
            return GetSuffix(sName, out sTemp);
        }
        /// <summary>
        /// Looks only at the last word. 'A B Jr.' gives 'Jr.' as written, with 'A B' as the rest.
        /// 'A B' gives null and the trimmed name. Null or empty input gives null for both.
        /// </summary>
        public static string GetSuffix(string sName, out string sNameWithoutSuffix)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sNameWithoutSuffix = null;
                return null;
            }
            string sRet = null;
            int iSpace = 0;
            string sTemp = null;
            List<string> listSuffixes = Suffixes;
            string sNameNoSuffix = null;

            sName = sName.Trim();
            iSpace = sName.LastIndexOf(" ");
            // Needs at least two words. A single word is never treated as a suffix.
            if (iSpace > 0)
            {
                sTemp = sName.Substring(iSpace).Trim();
                foreach (string s in listSuffixes)
                {
                    if (sTemp.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sRet = sTemp;
                        sNameNoSuffix = sName.Substring(0, iSpace);
                        break;
                    }
                }
            }
            // When no suffix is found, the trimmed name is returned unchanged.
            sNameWithoutSuffix = (!string.IsNullOrEmpty(sNameNoSuffix)) ? sNameNoSuffix : sName;
            return sRet;
        }
        /// <summary>
        /// A whole-string comparison that ignores case, so 'JR.' matches and 'Jr.,' does not.
        /// </summary>
        public static bool IsSuffix(string sSuffix)
        {
            if (string.IsNullOrWhiteSpace(sSuffix))
                return false;

            bool bRet = false;
            List<string> arList = Suffixes;
            if (arList != null)
            {
                foreach (string s in arList)
                {
                    if (string.Equals(s, sSuffix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }
        /// <summary>
        /// 'mr.' matches 'Mr.' because case is ignored. 'Mr.,' does not match, since the whole
        /// string is compared.
        /// </summary>
        public static bool IsPrefix(string sPrefix)
        {
            if (string.IsNullOrWhiteSpace(sPrefix))
                return false;

            bool bRet = false;
            List<string> arList = Prefixes;
            if (arList != null)
            {
                foreach (string s in arList)
                {
                    if (string.Equals(s, sPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// The only call in this class passes no language, so the current culture decides.
        /// </summary>
        private static bool UseSpaceInSearch(string sLanguage = null)
        {
            bool bRet = true;
            string sThisLanguage = null;
            if (string.IsNullOrEmpty(sLanguage))
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
                if (ci != null)
                {
                    sThisLanguage = ci.TwoLetterISOLanguageName;
                }
            }
            // sThisLanguage is only filled from the current culture when no language is passed. A
            // passed language leaves it null, so the result is always true.
            if (!string.IsNullOrEmpty(sThisLanguage))
            {
                // These languages are written without word spaces. Their searches use one unsplit
                // LIKE term instead of per-word terms.
                if (sThisLanguage.Equals("zh", StringComparison.InvariantCultureIgnoreCase) ||
                    sThisLanguage.Equals("ja", StringComparison.InvariantCultureIgnoreCase) ||
                    sThisLanguage.Equals("jpn", StringComparison.InvariantCultureIgnoreCase) ||
                    sThisLanguage.Equals("ko", StringComparison.InvariantCultureIgnoreCase))
                {
                    bRet = false;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Returns a two-element array: the clause text and its argument list. sSearchText must not
        /// be null, and BuildSearchSelection rejects null and empty text before calling.
        /// bIsTableLarge drops the full-name terms and uses prefix patterns. bIsAccount and
        /// bIsProject add terms that match the marked name.
        /// </summary>
        private static object[] BuildSearchSelectionParameters(ContactsPrefs.SearchFieldOption searchFieldOption, string sSearchText, bool bIsTableLarge, bool bIsAccount, bool bIsProject, bool bSearchPartial)
        {
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSpace = UseSpaceInSearch();
            string[] sSearchTexts = null;
            // Text with a comma is never split into words, so "Smith, John" is searched as one
            // term.
            if (sSearchText.IndexOf(",") < 0 && sSearchText.IndexOf(" ") >= 0)
                sSearchTexts = Utility.StringToArray(sSearchText, " ");
            if (sSearchTexts == null || sSearchTexts.Length == 0)
                sSearchTexts = new string[] { sSearchText };

            // displayText is matched only as a prefix in every branch below.
            string sIndexField = Contacts.Fields.DISPLAYTEXT;
            // In this branch the whole text is one term, with no AND groups. CompanyOnly and
            // Custom1Only give one LIKE each. The other options give first, last, company, display
            // and full name, five '?' in all, with NameOnly dropping company and large tables
            // dropping full name.
            if (!bUseSpace)
            {
                if (searchFieldOption == ContactsPrefs.SearchFieldOption.CompanyOnly)
                {
                    sSelection += Contacts.Fields.COMPANYNAME + " LIKE ?";
                    if (bIsAccount)
                        listSelectionArgs.Add("%" + BuildAccountName(sSearchText) + "%");
                    else if (bIsProject)
                        listSelectionArgs.Add("%" + BuildProjectName(sSearchText) + "%");
                    else
                        listSelectionArgs.Add("%" + sSearchText + "%");
                }
                else if (searchFieldOption == ContactsPrefs.SearchFieldOption.Custom1Only)
                {
                    sSelection += Contacts.Fields.CUSTOMVALUE1 + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                }
                else
                {
                    sSelection = Contacts.Fields.FIRSTNAME + " LIKE ? OR ";
                    sSelection += Contacts.Fields.LASTNAME + " LIKE ? OR ";
                    listSelectionArgs.Add("%" + sSearchText + "%");
                    // The lastName argument takes the account or project form, matching how
                    // IsAccount and IsProject look for the markers in the last name or company.
                    if (bIsAccount)
                        listSelectionArgs.Add("%" + BuildAccountName(sSearchText) + "%");
                    else if (bIsProject)
                        listSelectionArgs.Add("%" + BuildProjectName(sSearchText) + "%");
                    else
                        listSelectionArgs.Add("%" + sSearchText + "%");

                    if (searchFieldOption != ContactsPrefs.SearchFieldOption.NameOnly)
                    {
                        sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? OR ";
                        listSelectionArgs.Add("%" + sSearchText + "%");
                    }
                    if (!string.IsNullOrWhiteSpace(sIndexField))
                    {
                        sSelection += sIndexField + " LIKE ? OR ";
                        // The display text is matched only as a prefix, with no leading '%'.
                        listSelectionArgs.Add("" + sSearchText + "%");
                    }
                    if (bIsTableLarge == false)
                    { 
                        sSelection += Contacts.Fields.FULLNAME + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");
                    }
                    if (sSelection.EndsWith(" OR "))
                        sSelection = sSelection.Substring(0, sSelection.Length - 4);
                }
            }
            else
            {
                // Each word gets its own parenthesised OR group, and the groups are joined with
                // AND, so every word must match somewhere.
                foreach (string sSearchTextLoop in sSearchTexts)
                {
                    if (!string.IsNullOrWhiteSpace(sSearchTextLoop))
                    {
                        if (sSelection.Length > 0)
                        {
                            sSelection += " AND ";
                        }
                        sSelection += "(";

                        // CompanyOnly has three company terms per word: the word at the start of a
                        // later word, the word at the start of the field, and the whole text at
                        // the start of the field. A fourth term is added for the marked name when
                        // the search is flagged as account or project.
                        if (searchFieldOption == ContactsPrefs.SearchFieldOption.CompanyOnly)
                        {
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ?";
                            if (bIsProject || bIsAccount)
                            {
                                sSelection += " OR " + Contacts.Fields.COMPANYNAME + " LIKE ?";
                            }
                            // The "% word%" pattern matches the word at the start of a later word
                            // in the field. "word%" matches it at the start of the field.
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            // This argument uses the whole search text, not the current word.
                            listSelectionArgs.Add("" + sSearchText + "%");
                            if (bIsProject)
                                listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                            else if (bIsAccount)
                                listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                        }
                        else if (searchFieldOption == ContactsPrefs.SearchFieldOption.Custom1Only)
                        {
                            sSelection += Contacts.Fields.CUSTOMVALUE1 + " LIKE ? OR ";
                            sSelection += Contacts.Fields.CUSTOMVALUE1 + " LIKE ? OR ";
                            sSelection += Contacts.Fields.CUSTOMVALUE1 + " LIKE ?";
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchText + "%");
                        }
                        else if (searchFieldOption == ContactsPrefs.SearchFieldOption.NameOnly)
                        {
                            // NameOnly has four '?' for first and last name, then full name and
                            // display text: seven in all on a small table and five on a large one,
                            // plus two when flagged as account or project.
                            sSelection += Contacts.Fields.FIRSTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.LASTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.FIRSTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.LASTNAME + " LIKE ? OR ";
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            if (bIsTableLarge == false)
                            {
                                sSelection += Contacts.Fields.FULLNAME + " LIKE ? OR ";
                                listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            }
                            if (!string.IsNullOrWhiteSpace(sIndexField))
                            {
                                sSelection += sIndexField + " LIKE ? OR ";
                                listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            }
                            if (bIsTableLarge == false)
                            {
                                sSelection += Contacts.Fields.FULLNAME + " LIKE ?";
                                listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            }
                            if (bIsProject || bIsAccount)
                            {
                                // The name-only group is built with trailing " OR " pieces. The
                                // account/project terms must follow a separator, and the final
                                // trailing " OR " is cut off below.
                                if (!sSelection.EndsWith(" OR "))
                                    sSelection += " OR ";
                                sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? OR " + Contacts.Fields.LASTNAME + " LIKE ? OR ";
                                if (bIsProject)
                                {
                                    listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                                    listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                                }
                                else if (bIsAccount)
                                {
                                    listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                                    listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                                }
                            }
                            if (sSelection.EndsWith(" OR "))
                            {
                                sSelection = sSelection.Substring(0, sSelection.Length - 4);
                            }
                        }
                        else if (bIsTableLarge == true)
                        {

                            // Large tables use prefix-only patterns so the NOCASE indexes on these
                            // columns can serve the query.
                            sSelection += Contacts.Fields.FIRSTNAME + " LIKE ? COLLATE NOCASE OR ";
                            sSelection += Contacts.Fields.LASTNAME + " LIKE ? COLLATE NOCASE OR ";
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? COLLATE NOCASE OR ";
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? COLLATE NOCASE";
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            // The fourth company term takes the whole text, so 'A B' also matches
                            // a company that starts with 'A B'.
                            listSelectionArgs.Add("" + sSearchText + "%");
                            if (bIsProject || bIsAccount)
                            {
                                sSelection += " OR " + Contacts.Fields.COMPANYNAME + " LIKE ? OR " + Contacts.Fields.LASTNAME + " LIKE ?";
                                if (bIsProject)
                                {
                                    listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                                    listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                                }
                                else if (bIsAccount)
                                {
                                    listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                                    listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                                }
                            }
                        }
                        else
                        {
                            // The default small-table group has nine '?': word-start matches in
                            // first, last and full name, a contains match in company, and
                            // field-start matches in first, last, company, display text and full
                            // name. The arguments are added in the same order, so the seven plain
                            // entries line up with the seven terms before display text.
                            sSelection += Contacts.Fields.FIRSTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.LASTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.FULLNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.FIRSTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.LASTNAME + " LIKE ? OR ";
                            sSelection += Contacts.Fields.COMPANYNAME + " LIKE ? OR ";
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("% " + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");

                            if (!string.IsNullOrWhiteSpace(sIndexField))
                            {
                                sSelection += sIndexField + " LIKE ? OR ";
                                listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            }
                            sSelection += Contacts.Fields.FULLNAME + " LIKE ?";
                            listSelectionArgs.Add("" + sSearchTextLoop + "%");
                            if (bIsProject || bIsAccount)
                            {
                                sSelection += " OR " + Contacts.Fields.COMPANYNAME + " LIKE ? OR " + Contacts.Fields.LASTNAME + " LIKE ?";
                                if (bIsProject)
                                {
                                    listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                                    listSelectionArgs.Add("" + BuildProjectName(sSearchText) + "%");
                                }
                                else if (bIsAccount)
                                {
                                    listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                                    listSelectionArgs.Add("" + BuildAccountName(sSearchText) + "%");
                                }
                            }
                        }
                        // Closes the word's group, so two words give '(...) AND (...)'.
                        sSelection += ")";
                    }
                }
            }
            // For two words, the full name is also matched with the words in either order, each at
            // a word start. "John Smith" also finds "Smith, John".
            if (sSearchTexts != null && sSearchTexts.Length == 2 &&
                searchFieldOption != ContactsPrefs.SearchFieldOption.CompanyOnly && 
                bIsTableLarge == false)
            {
                // SQL gives AND precedence over OR. These terms, and all terms added later before
                // any category filter, are therefore alternatives to the whole AND chain, not to
                // its last group.
                sSelection += " OR " + Contacts.Fields.FULLNAME + " LIKE ?";
                sSelection += " OR " + Contacts.Fields.FULLNAME + " LIKE ?";
                sSelection += " OR " + Contacts.Fields.FULLNAME + " LIKE ?";
                sSelection += " OR " + Contacts.Fields.FULLNAME + " LIKE ?";
                // For words A and B, the first two patterns need ' B' followed later by ' A', or '
                // A' followed by ' B'. The last two need the full name to start with one word.
                // Together the four allow either order.
                listSelectionArgs.Add("% " + sSearchTexts[1] + "% % " + sSearchTexts[0] + "%");
                listSelectionArgs.Add("% " + sSearchTexts[0] + "% % " + sSearchTexts[1] + "%");
                listSelectionArgs.Add("" + sSearchTexts[1] + "% % " + sSearchTexts[0] + "%");
                listSelectionArgs.Add("" + sSearchTexts[0] + "% % " + sSearchTexts[1] + "%");
            }
            if (bIsTableLarge == false)
            {
                if (sSearchTexts != null && sSearchTexts.Length == 2)
                {
                    // "John Smith" also matches a full name with anything between the two words.
                    string sRemovedSpace = sSearchTexts[0] + "%" + sSearchTexts[1];
                    sSelection += " OR " + Contacts.Fields.FULLNAME + " LIKE ?";
                    listSelectionArgs.Add("%" + sRemovedSpace + "%");
                }
                else if (sSearchText.IndexOf("'") >= 1)
                {
                    string sApostropheReplaced = sSearchText.Replace("'", "%");
                    sSelection += " OR " + Contacts.Fields.FULLNAME + " LIKE ?";
                    listSelectionArgs.Add("%" + sApostropheReplaced + "%");
                }
            }
            // The arguments are in the same order as the '?' marks; any change to the clause must
            // keep the two in step.
            return new object[] { sSelection, listSelectionArgs };
        }
        /// <summary>
        /// Wraps BuildSearchSelectionParameters and appends the initial-letter, notes, extra-field
        /// and category terms. Null or empty text returns null with a null argument list. Otherwise
        /// the list holds one entry per '?' in the returned clause, in order; '-' category entries
        /// add none.
        /// </summary>
        public static string BuildSearchSelection(ContactsPrefs.SearchFieldOption searchFieldOption, string sSearchText, out List<string> listSelectionArgs, bool bIsTableLarge, string[] sCategoryFilter, bool bIsAccount, bool bIsProject, bool bSearchPartial)
        {
            if (string.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }
            int i = 0;
            object[] returnObjects = BuildSearchSelectionParameters(searchFieldOption, sSearchText, bIsTableLarge, bIsAccount, bIsProject, bSearchPartial);
            listSelectionArgs = new List<string>();
            string sSelection = "";
            if (returnObjects.Length == 2)
            {
                sSelection = (string)returnObjects[0];
                listSelectionArgs = (List<string>)returnObjects[1];
            }
            string[] sSearchTexts = null;
            // The same word split as in BuildSearchSelectionParameters, repeated here for the
            // extra terms.
            if (sSearchText.IndexOf(",") < 0 && sSearchText.IndexOf(" ") >= 0)
                sSearchTexts = Utility.StringToArray(sSearchText, " ");
            if (sSearchTexts == null || sSearchTexts.Length == 0)
                sSearchTexts = new string[] { sSearchText };
            // Without partial search, the extra clauses below use the whole text once instead of
            // each word.
            if (bSearchPartial == false)
                sSearchTexts = new string[] { sSearchText };

            // Leading wildcards are stripped for large tables so that LIKE can use an index.
            // "%smith%" becomes "smith%".
            if (bIsTableLarge == true)
            {
                // Remove leading wildcards
                int iCountArgs = listSelectionArgs.Count;
                // Only arguments already in the list are stripped. The notes, custom, phone and
                // category arguments added below keep their leading '%'.
                for (i = 0; i < iCountArgs; i++)
                {
                    if (listSelectionArgs[i].StartsWith("%"))
                    {
                        listSelectionArgs[i] = listSelectionArgs[i].Substring(1);
                    }
                    else if (listSelectionArgs[i].StartsWith(" %"))
                    {
                        listSelectionArgs[i] = listSelectionArgs[i].Substring(2);
                    }
                }
            }

            // The first letter is treated as a first-name initial and the rest as a last name.
            // "jsmith" matches first "J%" and last "smith%".
            if (sSearchText.Length >= 2)
            {
                // Applies to any text of two or more characters. The pair is ANDed inside its own
                // parentheses and ORed onto the rest, so it can match on its own.
                string sFirst = sSearchText.Substring(0, 1);
                string sRest = sSearchText.Substring(1);
                sSelection += " OR (" + Contacts.Fields.FIRSTNAME + " LIKE ?" +
                    " AND " + Contacts.Fields.LASTNAME + " LIKE ?)";
                listSelectionArgs.Add(sFirst + "%");
                listSelectionArgs.Add(sRest + "%");
            }
            foreach (string sSearchTextLoop in sSearchTexts)
            {
                // These OR terms are added after the grouped clause, so they widen the match
                // regardless of the per-word AND groups.
                if (searchFieldOption == ContactsPrefs.SearchFieldOption.NameCompanyNotes)
                {
                    // One notes term per word when partial search is on, and one for the whole
                    // text otherwise.
                    sSelection += " OR " + Contacts.Fields.NOTES + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                }
                else if (searchFieldOption == ContactsPrefs.SearchFieldOption.All ||
                    searchFieldOption == ContactsPrefs.SearchFieldOption.AllExceptNotes)
                {
                    // All and AllExceptNotes add the same fields apart from notes. Per word that
                    // is six prefix terms, three URLs, three freeforms, twenty custom values,
                    // three emails, three IMs, ten phones and two category terms: 50 '?', or 51
                    // with notes for All.
                    if (searchFieldOption != ContactsPrefs.SearchFieldOption.AllExceptNotes)
                    {
                        sSelection += " OR " + Contacts.Fields.NOTES + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                    }
                    sSelection += " OR " + Contacts.Fields.CHILDREN + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");
                    sSelection += " OR " + Contacts.Fields.JOBTITLE + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");
                    sSelection += " OR " + Contacts.Fields.NICKNAME + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");
                    sSelection += " OR " + Contacts.Fields.PREFIX + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");
                    sSelection += " OR " + Contacts.Fields.SUFFIX + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");
                    sSelection += " OR " + Contacts.Fields.SPOUSE + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");

                    for (i = 1; i <= 3; i++)
                    {
                        sSelection += " OR " + Contacts.Fields.GetUrlURL(i) + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                    }
                    for (i = 1; i <= 3; i++)
                    {
                        sSelection += " OR " + Contacts.Fields.GetAddressFreeform(i) + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                    }

                    for (i = 1; i <= 20; i++)
                    {
                        sSelection += " OR " + Contacts.Fields.GetCustomValue(i) + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                    }
                    for (i = 1; i <= 3; i++)
                    {
                        sSelection += " OR " + Contacts.Fields.GetEmailValue(i) + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                    }
                    for (i = 1; i <= 3; i++)
                    {
                        sSelection += " OR " + Contacts.Fields.GetIMValue(i) + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                    }

                    // Phone values are compared with punctuation and spaces removed on both sides.
                    // "(555) 123-4567" matches "5551234567".
                    string sForPhone = sSearchText;
                    sForPhone = sForPhone.Replace("-", "");
                    sForPhone = sForPhone.Replace("(", "");
                    sForPhone = sForPhone.Replace(")", "");
                    sForPhone = sForPhone.Replace(" ", "");
                    // replace() strips the same four characters from the stored value, so both
                    // sides compare with brackets, dashes and spaces removed. Dots and plus signs
                    // stay on both sides.
                    for (i = 1; i <= 10; i++)
                    {
                        sSelection += " OR replace(replace(replace(replace(" + Contacts.Fields.GetPhoneValue(i) + ", '(', ''), ')', ''), '-', ''), ' ', '') LIKE ?";
                        listSelectionArgs.Add("%" + sForPhone + "%");
                    }

                    // The table name is qualified because the query may join a table with its own
                    // category column.
                    sSelection += " OR " + Contacts.TABLE_NAME + "." + Contacts.Fields.CATEGORY + " LIKE ?";
                    listSelectionArgs.Add("" + sSearchTextLoop + "%");
                    sSelection += " OR " + Contacts.Fields.MULTICATEGORY + " LIKE ?";
                    listSelectionArgs.Add("%" + sSearchTextLoop + "%");
                }
            }
            // The text filter is wrapped so the category filter is ANDed with all of it.
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                // Filter {'-', 'W'} gives '(text) AND (length(multiCategory)=0 OR multiCategory
                // LIKE ?)', and only '%;W;%' is added to the arguments.
                sSelection = "(" + sSelection + ") AND (";
                string sCategorySelection = "";
                foreach (string s in sCategoryFilter)
                {
                    if (sCategorySelection.Length > 0)
                        sCategorySelection += " OR ";
                    // "-" selects records with no categories at all.
                    if (s.Equals("-"))
                    {
                        sCategorySelection += "length(" + Contacts.Fields.MULTICATEGORY + ")=0";
                    }
                    else
                    {
                        sCategorySelection += Contacts.Fields.MULTICATEGORY + " LIKE ?";
                        // Categories are stored delimited by ';' on both sides, so ";work;" does
                        // not match "homework".
                        listSelectionArgs.Add("%;" + s + ";%");
                    }
                }
                sSelection += sCategorySelection;
                sSelection += ")";
            }
            return sSelection;
        }

        /// <summary>
        /// A public getter for the same column that FieldCategory returns.
        /// </summary>
        public string GetCategoryField()
        {
            return Contacts.Fields.CATEGORY;
        }

        public string GetMultiCategoryField()
        {
            return Contacts.Fields.MULTICATEGORY;
        }

        /// <summary>
        /// Adds 50 view columns to the table in place, 17 phone and 33 address, and fills them for
        /// every row. The table must hold the raw phone and address columns under their table
        /// names, with labels and map types typed as long and coordinates as double; otherwise the
        /// lookups or casts throw. Null, column-less or already converted tables are left as they
        /// are.
        /// </summary>
        public void AddConvertedFields(DataTable records)
        {
            if (records == null)
                return;
            if (records.Columns.Count == 0)
                return;
            // The PhoneWork column marks a table already converted, so a second call does nothing.
            if (records.Columns.Contains(Contacts.ConvertedFields.PhoneWork))
                return;
            // BeginLoadData suspends notifications and constraints while many columns and cells
            // are written.
            records.BeginLoadData();
            int iPhoneRaw = 0;
            long rawPhoneLabel = 0;
            string rawPhoneValue = null;
            string rawAddressFreeform = null;
            string rawAddressCountry = null;
            string rawAddressCity = null;
            string rawAddressState = null;
            string rawAddressStreet = null;
            string rawAddressZipCode = null;
            double rawAddressLongitude = 0;
            double rawAddressLatitude = 0;
            long rawAddressMapType = 0;
            string rawAddressMapFile = null;
            string rawAddressMapFileOther = null;

            // String views are typed string. Coordinate views are double and map types long,
            // matching the raw columns, so values copy across without conversion.
            System.Type tString = typeof(string);
            records.Columns.Add(Contacts.ConvertedFields.PhoneWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneWork2, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneWork3, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneHome2, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneHome3, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneMobile, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneMobile2, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneMobile3, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneWorkFax, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneAssistant, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneCompany, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneRadio, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhonePager, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneCar, tString);
            records.Columns.Add(Contacts.ConvertedFields.PhoneMain, tString);

            records.Columns.Add(Contacts.ConvertedFields.AddressFreeformWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressCountryWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressCityWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressStateWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressStreetWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressZipCodeWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressLongitudeWork, typeof(double));
            records.Columns.Add(Contacts.ConvertedFields.AddressLatitudeWork, typeof(double));
            records.Columns.Add(Contacts.ConvertedFields.AddressMapTypeWork, typeof(long));
            records.Columns.Add(Contacts.ConvertedFields.AddressMapFileWork, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressMapFileOtherWork, tString);

            records.Columns.Add(Contacts.ConvertedFields.AddressFreeformHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressCountryHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressCityHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressStateHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressStreetHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressZipCodeHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressLongitudeHome, typeof(double));
            records.Columns.Add(Contacts.ConvertedFields.AddressLatitudeHome, typeof(double));
            records.Columns.Add(Contacts.ConvertedFields.AddressMapTypeHome, typeof(long));
            records.Columns.Add(Contacts.ConvertedFields.AddressMapFileHome, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressMapFileOtherHome, tString);

            records.Columns.Add(Contacts.ConvertedFields.AddressFreeformOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressCountryOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressCityOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressStateOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressStreetOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressZipCodeOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressLongitudeOther, typeof(double));
            records.Columns.Add(Contacts.ConvertedFields.AddressLatitudeOther, typeof(double));
            records.Columns.Add(Contacts.ConvertedFields.AddressMapTypeOther, typeof(long));
            records.Columns.Add(Contacts.ConvertedFields.AddressMapFileOther, tString);
            records.Columns.Add(Contacts.ConvertedFields.AddressMapFileOtherOther, tString);

            iPhoneRaw = 0;
            rawPhoneLabel = 0;
            rawPhoneValue = null;
            rawAddressFreeform = null;
            rawAddressCountry = null;
            rawAddressCity = null;
            rawAddressState = null;
            rawAddressStreet = null;
            rawAddressZipCode = null;
            rawAddressLongitude = 0;
            rawAddressLatitude = 0;
            rawAddressMapType = 0;
            rawAddressMapFile = null;
            rawAddressMapFileOther = null;
            // String views for a label that no slot carries stay DBNull. Only the numeric views
            // get the zeros below.
            foreach (DataRow record in records.Rows)
            {
                int iWorkIndex = 0;
                int iHomeIndex = 0;
                int iMobileIndex = 0;
                // Numeric converted columns start at zero, so rows with no address for a label
                // hold 0 rather than DBNull.
                record[Contacts.ConvertedFields.AddressMapTypeWork] = 0L;
                record[Contacts.ConvertedFields.AddressLongitudeWork] = 0D;
                record[Contacts.ConvertedFields.AddressLatitudeWork] = 0D;
                record[Contacts.ConvertedFields.AddressMapTypeHome] = 0L;
                record[Contacts.ConvertedFields.AddressLongitudeHome] = 0D;
                record[Contacts.ConvertedFields.AddressLatitudeHome] = 0D;
                record[Contacts.ConvertedFields.AddressMapTypeOther] = 0L;
                record[Contacts.ConvertedFields.AddressLongitudeOther] = 0D;
                record[Contacts.ConvertedFields.AddressLatitudeOther] = 0D;
                // iWorkIndex, iHomeIndex and iMobileIndex restart at 0 for every row, so each
                // row's first Work number goes to PhoneWork.
                for (iPhoneRaw = 1; iPhoneRaw <= Fields.PhoneCount; iPhoneRaw++)
                {
                    // The raw label and coordinate columns are cast directly. A DBNull there
                    // throws, so the columns are expected to hold their schema defaults.
                    rawPhoneLabel = (long)record[Fields.GetPhoneLabel(iPhoneRaw)];
                    rawPhoneValue = record[Fields.GetPhoneValue(iPhoneRaw)] as string;
                    switch (rawPhoneLabel)
                    {
                        case (long)PhoneLabel.Work:
                            // Up to three numbers per Work, Home or Mobile label fill the numbered
                            // fields in slot order. A fourth one is counted but not shown.
                            switch (iWorkIndex)
                            {
                                case 0:
                                    record[Contacts.ConvertedFields.PhoneWork] = rawPhoneValue;
                                    break;
                                case 1:
                                    record[Contacts.ConvertedFields.PhoneWork2] = rawPhoneValue;
                                    break;
                                case 2:
                                    record[Contacts.ConvertedFields.PhoneWork3] = rawPhoneValue;
                                    break;
                            }
                            iWorkIndex++;
                            break;
                        case (long)PhoneLabel.Home:
                            switch (iHomeIndex)
                            {
                                case 0:
                                    record[Contacts.ConvertedFields.PhoneHome] = rawPhoneValue;
                                    break;
                                case 1:
                                    record[Contacts.ConvertedFields.PhoneHome2] = rawPhoneValue;
                                    break;
                                case 2:
                                    record[Contacts.ConvertedFields.PhoneHome3] = rawPhoneValue;
                                    break;
                            }
                            iHomeIndex++;
                            break;
                        case (long)PhoneLabel.Mobile:
                            switch (iMobileIndex)
                            {
                                case 0:
                                    record[Contacts.ConvertedFields.PhoneMobile] = rawPhoneValue;
                                    break;
                                case 1:
                                    record[Contacts.ConvertedFields.PhoneMobile2] = rawPhoneValue;
                                    break;
                                case 2:
                                    record[Contacts.ConvertedFields.PhoneMobile3] = rawPhoneValue;
                                    break;
                            }
                            iMobileIndex++;
                            break;
                        // Labels with a single converted field keep the last slot that carries
                        // them. Labels with no converted field, such as FaxHome, are not shown.
                        case (long)PhoneLabel.Assistant:
                            record[Contacts.ConvertedFields.PhoneAssistant] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.CompanyMain:
                            record[Contacts.ConvertedFields.PhoneCompany] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.Other:
                            record[Contacts.ConvertedFields.PhoneOther] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.Radio:
                            record[Contacts.ConvertedFields.PhoneRadio] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.Pager:
                            record[Contacts.ConvertedFields.PhonePager] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.Car:
                            record[Contacts.ConvertedFields.PhoneCar] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.FaxWork:
                            record[Contacts.ConvertedFields.PhoneWorkFax] = rawPhoneValue;
                            break;
                        case (long)PhoneLabel.Main:
                            record[Contacts.ConvertedFields.PhoneMain] = rawPhoneValue;
                            break;
                    }
                }
                bool bFoundWork = false;
                bool bFoundHome = false;
                bool bFoundOther = false;
                for (iPhoneRaw = 1; iPhoneRaw <= Fields.AddressCount; iPhoneRaw++)
                {
                    // In this loop iPhoneRaw is the address slot number, and rawPhoneLabel holds
                    // that address slot's label.
                    rawPhoneLabel = (long)record[Fields.GetAddressLabel(iPhoneRaw)];
                    rawAddressFreeform = record[Fields.GetAddressFreeform(iPhoneRaw)] as string;
                    rawAddressCountry = record[Fields.GetAddressCountry(iPhoneRaw)] as string;
                    rawAddressCity = record[Fields.GetAddressCity(iPhoneRaw)] as string;
                    rawAddressState = record[Fields.GetAddressState(iPhoneRaw)] as string;
                    rawAddressStreet = record[Fields.GetAddressStreet(iPhoneRaw)] as string;
                    rawAddressZipCode = record[Fields.GetAddressZipCode(iPhoneRaw)] as string;
                    rawAddressLongitude = (double)record[Fields.GetAddressLongitude(iPhoneRaw)];
                    rawAddressLatitude = (double)record[Fields.GetAddressLatitude(iPhoneRaw)];
                    rawAddressMapType = (long)record[Fields.GetAddressMapType(iPhoneRaw)];
                    rawAddressMapFile = record[Fields.GetAddressMapFile(iPhoneRaw)] as string;
                    rawAddressMapFileOther = record[Fields.GetAddressMapFileOther(iPhoneRaw)] as string;
                    // A slot whose label is None, or any unknown number, matches no case and is
                    // not shown.
                    switch (rawPhoneLabel)
                    {
                        case (long)AddressLabel.Work:
                            // Only the first address slot with each label is shown. Later slots
                            // with the same label are ignored.
                            if (bFoundWork == false)
                            {
                                record[Contacts.ConvertedFields.AddressFreeformWork] = rawAddressFreeform;
                                record[Contacts.ConvertedFields.AddressCountryWork] = rawAddressCountry;
                                record[Contacts.ConvertedFields.AddressCityWork] = rawAddressCity;
                                record[Contacts.ConvertedFields.AddressStateWork] = rawAddressState;
                                record[Contacts.ConvertedFields.AddressStreetWork] = rawAddressStreet;
                                record[Contacts.ConvertedFields.AddressZipCodeWork] = rawAddressZipCode;
                                record[Contacts.ConvertedFields.AddressLongitudeWork] = rawAddressLongitude;
                                record[Contacts.ConvertedFields.AddressLatitudeWork] = rawAddressLatitude;
                                record[Contacts.ConvertedFields.AddressMapTypeWork] = rawAddressMapType;
                                record[Contacts.ConvertedFields.AddressMapFileWork] = rawAddressMapFile;
                                record[Contacts.ConvertedFields.AddressMapFileOtherWork] = rawAddressMapFileOther;
                                bFoundWork = true;
                            }
                            break;
                        case (long)AddressLabel.Home:
                            if (bFoundHome == false)
                            {
                                record[Contacts.ConvertedFields.AddressFreeformHome] = rawAddressFreeform;
                                record[Contacts.ConvertedFields.AddressCountryHome] = rawAddressCountry;
                                record[Contacts.ConvertedFields.AddressCityHome] = rawAddressCity;
                                record[Contacts.ConvertedFields.AddressStateHome] = rawAddressState;
                                record[Contacts.ConvertedFields.AddressStreetHome] = rawAddressStreet;
                                record[Contacts.ConvertedFields.AddressZipCodeHome] = rawAddressZipCode;
                                record[Contacts.ConvertedFields.AddressLongitudeHome] = rawAddressLongitude;
                                record[Contacts.ConvertedFields.AddressLatitudeHome] = rawAddressLatitude;
                                record[Contacts.ConvertedFields.AddressMapTypeHome] = rawAddressMapType;
                                record[Contacts.ConvertedFields.AddressMapFileHome] = rawAddressMapFile;
                                record[Contacts.ConvertedFields.AddressMapFileOtherHome] = rawAddressMapFileOther;
                                bFoundHome = true;
                            }
                            break;
                        case (long)AddressLabel.Other:
                            if (bFoundOther == false)
                            {
                                record[Contacts.ConvertedFields.AddressFreeformOther] = rawAddressFreeform;
                                record[Contacts.ConvertedFields.AddressCountryOther] = rawAddressCountry;
                                record[Contacts.ConvertedFields.AddressCityOther] = rawAddressCity;
                                record[Contacts.ConvertedFields.AddressStateOther] = rawAddressState;
                                record[Contacts.ConvertedFields.AddressStreetOther] = rawAddressStreet;
                                record[Contacts.ConvertedFields.AddressZipCodeOther] = rawAddressZipCode;
                                record[Contacts.ConvertedFields.AddressLongitudeOther] = rawAddressLongitude;
                                record[Contacts.ConvertedFields.AddressLatitudeOther] = rawAddressLatitude;
                                record[Contacts.ConvertedFields.AddressMapTypeOther] = rawAddressMapType;
                                record[Contacts.ConvertedFields.AddressMapFileOther] = rawAddressMapFile;
                                record[Contacts.ConvertedFields.AddressMapFileOtherOther] = rawAddressMapFileOther;
                                bFoundOther = true;
                            }
                            break;
                    }
                }
            }
            // Pairs with BeginLoadData above.
            records.EndLoadData();
        }
        
        /// <summary>
        /// Turns converted field names in values back into raw numbered slots, then removes the
        /// converted keys. Phone slots are filled from 1 in a fixed label order, and empty values
        /// take no slot.
        /// </summary>
        public void UpdateConvertedFields(Dictionary<string, object> values)
        {
            if (values == null)
            {
                Log.d(TAG, "UpdateConvertedFields() invalid values");
                return;
            }
            // Both counters are the next free raw slot and start at 1. Home 'x' and Mobile 'y'
            // with an empty Work give slot 1 Home 'x' and slot 2 Mobile 'y'; the Work key is still
            // removed.
            int iPhoneRaw = 1;
            int iAddressRaw = 1;
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneWork))
            {
                // Once all ten phone slots are used, further numbers are dropped but their keys
                // are still removed.
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneWork] as string))
                {
                    // Slots above the last one filled here are not cleared here: the version with
                    // a record clears them first.
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Work;
                    // The value is copied as the caller's object. The blank test uses 'as string',
                    // so a non-string value counts as blank and takes no slot.
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneWork];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneWork);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneWork2))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneWork2] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Work;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneWork2];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneWork2);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneWork3))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneWork3] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Work;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneWork3];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneWork3);
            }


            // Home numbers follow the Work ones in the next free slots.
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneHome))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneHome] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Home;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneHome];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneHome);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneHome2))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneHome2] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Home;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneHome2];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneHome2);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneHome3))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneHome3] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Home;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneHome3];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneHome3);
            }

            if (values.ContainsKey(Contacts.ConvertedFields.PhoneMobile))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneMobile] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Mobile;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneMobile];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneMobile);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneMobile2))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneMobile2] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Mobile;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneMobile2];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneMobile2);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneMobile3))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneMobile3] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Mobile;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneMobile3];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneMobile3);
            }

            // After Mobile, the single views follow in this order: Assistant, Car, Company, Other,
            // Pager, Radio, WorkFax, Main. With all 17 views filled, the last seven find no slot.
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneAssistant))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneAssistant] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Assistant;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneAssistant];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneAssistant);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneCar))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneCar] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Car;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneCar];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneCar);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneCompany))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneCompany] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.CompanyMain;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneCompany];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneCompany);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneOther))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneOther] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Other;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneOther];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneOther);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhonePager))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhonePager] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Pager;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhonePager];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhonePager);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneRadio))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneRadio] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Radio;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneRadio];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneRadio);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneWorkFax))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneWorkFax] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.FaxWork;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneWorkFax];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneWorkFax);
            }
            if (values.ContainsKey(Contacts.ConvertedFields.PhoneMain))
            {
                if (iPhoneRaw <= Fields.PhoneCount &&
                    !string.IsNullOrWhiteSpace(values[Contacts.ConvertedFields.PhoneMain] as string))
                {
                    values[Fields.GetPhoneLabel(iPhoneRaw)] = (long)PhoneLabel.Main;
                    values[Fields.GetPhoneValue(iPhoneRaw)] = values[Contacts.ConvertedFields.PhoneMain];
                    iPhoneRaw++;
                }
                values.Remove(Contacts.ConvertedFields.PhoneMain);
            }


            // Map type and map file alone do not start this block. They are only removed when
            // another Work address field is present.
            if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressStreetWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressCityWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressStateWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressCountryWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeWork) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeWork))
            {
                string sAddressFreeformWork = values.ContainsKey(Contacts.ConvertedFields.AddressFreeformWork) ? values[Contacts.ConvertedFields.AddressFreeformWork] as string : null;
                string AddressStreetWork = values.ContainsKey(Contacts.ConvertedFields.AddressStreetWork) ? values[Contacts.ConvertedFields.AddressStreetWork] as string : null;
                string AddressCityWork = values.ContainsKey(Contacts.ConvertedFields.AddressCityWork) ? values[Contacts.ConvertedFields.AddressCityWork] as string : null;
                string AddressStateWork = values.ContainsKey(Contacts.ConvertedFields.AddressStateWork) ? values[Contacts.ConvertedFields.AddressStateWork] as string : null;
                string AddressZipCodeWork = values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeWork) ? values[Contacts.ConvertedFields.AddressZipCodeWork] as string : null;
                string AddressCountryWork = values.ContainsKey(Contacts.ConvertedFields.AddressCountryWork) ? values[Contacts.ConvertedFields.AddressCountryWork] as string : null;
                // Coordinates are unboxed as double, so values must hold a boxed double here. An
                // int or a float would throw InvalidCastException.
                double AddressLatitudeWork = values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeWork) ? (double)values[Contacts.ConvertedFields.AddressLatitudeWork] : 0;
                double AddressLongitudeWork = values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeWork) ? (double)values[Contacts.ConvertedFields.AddressLongitudeWork] : 0;

                if (string.IsNullOrEmpty(sAddressFreeformWork))
                {
                    // An empty freeform address is rebuilt from its parts.
                    sAddressFreeformWork = CreateFullAddress(AddressStreetWork, AddressCityWork, AddressStateWork, AddressZipCodeWork, AddressCountryWork);
                }
                // When the freeform and every part are empty, nothing is written and no slot is
                // used. The Work keys are still removed below.
                if (!string.IsNullOrWhiteSpace(sAddressFreeformWork))
                {
                    // The freeform slot is written only when freeform or street was supplied. A
                    // city-only change keeps the stored freeform.
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformWork) || values.ContainsKey(Contacts.ConvertedFields.AddressStreetWork))
                    {
                        values[Fields.GetAddressFreeform(iAddressRaw)] = sAddressFreeformWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressStreetWork))
                    {
                        values[Fields.GetAddressStreet(iAddressRaw)] = AddressStreetWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressCityWork))
                    {
                        values[Fields.GetAddressCity(iAddressRaw)] = AddressCityWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressStateWork))
                    {
                        values[Fields.GetAddressState(iAddressRaw)] = AddressStateWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeWork))
                    {
                        values[Fields.GetAddressZipCode(iAddressRaw)] = AddressZipCodeWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressCountryWork))
                    {
                        values[Fields.GetAddressCountry(iAddressRaw)] = AddressCountryWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeWork))
                    {
                        values[Fields.GetAddressLatitude(iAddressRaw)] = AddressLatitudeWork;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeWork))
                    {
                        values[Fields.GetAddressLongitude(iAddressRaw)] = AddressLongitudeWork;
                    }

                    // Address slots are filled in Work, Home, Other order from slot 1, whatever
                    // slot the address held before.
                    values[Fields.GetAddressLabel(iAddressRaw)] = (long)AddressLabel.Work;
                    // Home and Other then take the next slots. If only Work is given, slot 1 is
                    // Work; if only Home is given, slot 1 is Home.
                    iAddressRaw++;
                }
                if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformWork))
                    values.Remove(Contacts.ConvertedFields.AddressFreeformWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressStreetWork))
                    values.Remove(Contacts.ConvertedFields.AddressStreetWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressCityWork))
                    values.Remove(Contacts.ConvertedFields.AddressCityWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressStateWork))
                    values.Remove(Contacts.ConvertedFields.AddressStateWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeWork))
                    values.Remove(Contacts.ConvertedFields.AddressZipCodeWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressCountryWork))
                    values.Remove(Contacts.ConvertedFields.AddressCountryWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeWork))
                    values.Remove(Contacts.ConvertedFields.AddressLatitudeWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeWork))
                    values.Remove(Contacts.ConvertedFields.AddressLongitudeWork);
                // The map type and map file views are removed without being copied into any raw
                // slot.
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapTypeWork))
                    values.Remove(Contacts.ConvertedFields.AddressMapTypeWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapFileWork))
                    values.Remove(Contacts.ConvertedFields.AddressMapFileWork);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapFileOtherWork))
                    values.Remove(Contacts.ConvertedFields.AddressMapFileOtherWork);
            }

            // Same steps as Work, writing to the slot after any Work address.
            if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressStreetHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressCityHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressStateHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressCountryHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeHome) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeHome))
            {
                string sAddressFreeformHome = values.ContainsKey(Contacts.ConvertedFields.AddressFreeformHome) ? values[Contacts.ConvertedFields.AddressFreeformHome] as string : null;
                string sAddressStreetHome = values.ContainsKey(Contacts.ConvertedFields.AddressStreetHome) ? values[Contacts.ConvertedFields.AddressStreetHome] as string : null;
                string sAddressCityHome = values.ContainsKey(Contacts.ConvertedFields.AddressCityHome) ? values[Contacts.ConvertedFields.AddressCityHome] as string : null;
                string sAddressStateHome = values.ContainsKey(Contacts.ConvertedFields.AddressStateHome) ? values[Contacts.ConvertedFields.AddressStateHome] as string : null;
                string sAddressZipCodeHome = values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeHome) ? values[Contacts.ConvertedFields.AddressZipCodeHome] as string : null;
                string sAddressCountryHome = values.ContainsKey(Contacts.ConvertedFields.AddressCountryHome) ? values[Contacts.ConvertedFields.AddressCountryHome] as string : null;
                double AddressLatitudeHome = values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeHome) ? (double)values[Contacts.ConvertedFields.AddressLatitudeHome] : 0;
                double AddressLongitudeHome = values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeHome) ? (double)values[Contacts.ConvertedFields.AddressLongitudeHome] : 0;

                if (string.IsNullOrEmpty(sAddressFreeformHome))
                {
                    sAddressFreeformHome = CreateFullAddress(sAddressStreetHome, sAddressCityHome, sAddressStateHome, sAddressZipCodeHome, sAddressCountryHome);
                }
                if (!string.IsNullOrWhiteSpace(sAddressFreeformHome))
                {
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformHome) || values.ContainsKey(Contacts.ConvertedFields.AddressStreetHome))
                    {
                        values[Fields.GetAddressFreeform(iAddressRaw)] = sAddressFreeformHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressStreetHome))
                    {
                        values[Fields.GetAddressStreet(iAddressRaw)] = sAddressStreetHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressCityHome))
                    {
                        values[Fields.GetAddressCity(iAddressRaw)] = sAddressCityHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressStateHome))
                    {
                        values[Fields.GetAddressState(iAddressRaw)] = sAddressStateHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeHome))
                    {
                        values[Fields.GetAddressZipCode(iAddressRaw)] = sAddressZipCodeHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressCountryHome))
                    {
                        values[Fields.GetAddressCountry(iAddressRaw)] = sAddressCountryHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeHome))
                    {
                        values[Fields.GetAddressLatitude(iAddressRaw)] = AddressLatitudeHome;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeHome))
                    {
                        values[Fields.GetAddressLongitude(iAddressRaw)] = AddressLongitudeHome;
                    }

                    values[Fields.GetAddressLabel(iAddressRaw)] = (long)AddressLabel.Home;
                    iAddressRaw++;
                }
                if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformHome))
                    values.Remove(Contacts.ConvertedFields.AddressFreeformHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressStreetHome))
                    values.Remove(Contacts.ConvertedFields.AddressStreetHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressCityHome))
                    values.Remove(Contacts.ConvertedFields.AddressCityHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressStateHome))
                    values.Remove(Contacts.ConvertedFields.AddressStateHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeHome))
                    values.Remove(Contacts.ConvertedFields.AddressZipCodeHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressCountryHome))
                    values.Remove(Contacts.ConvertedFields.AddressCountryHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeHome))
                    values.Remove(Contacts.ConvertedFields.AddressLatitudeHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeHome))
                    values.Remove(Contacts.ConvertedFields.AddressLongitudeHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapTypeHome))
                    values.Remove(Contacts.ConvertedFields.AddressMapTypeHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapFileHome))
                    values.Remove(Contacts.ConvertedFields.AddressMapFileHome);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapFileOtherHome))
                    values.Remove(Contacts.ConvertedFields.AddressMapFileOtherHome);
            }

            // Same steps again for Other, taking the slot after Work and Home.
            if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressStreetOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressCityOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressStateOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressCountryOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeOther) ||
                values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeOther))
            {
                string sAddressFreeformOther = values.ContainsKey(Contacts.ConvertedFields.AddressFreeformOther) ? values[Contacts.ConvertedFields.AddressFreeformOther] as string : null;
                string sAddressStreetOther = values.ContainsKey(Contacts.ConvertedFields.AddressStreetOther) ? values[Contacts.ConvertedFields.AddressStreetOther] as string : null;
                string sAddressCityOther = values.ContainsKey(Contacts.ConvertedFields.AddressCityOther) ? values[Contacts.ConvertedFields.AddressCityOther] as string : null;
                string sAddressStateOther = values.ContainsKey(Contacts.ConvertedFields.AddressStateOther) ? values[Contacts.ConvertedFields.AddressStateOther] as string : null;
                string sAddressZipCodeOther = values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeOther) ? values[Contacts.ConvertedFields.AddressZipCodeOther] as string : null;
                string sAddressCountryOther = values.ContainsKey(Contacts.ConvertedFields.AddressCountryOther) ? values[Contacts.ConvertedFields.AddressCountryOther] as string : null;
                double sAddressLatitudeOther = values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeOther) ? (double)values[Contacts.ConvertedFields.AddressLatitudeOther] : 0;
                double sAddressLongitudeOther = values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeOther) ? (double)values[Contacts.ConvertedFields.AddressLongitudeOther] : 0;

                if (string.IsNullOrEmpty(sAddressFreeformOther))
                {
                    sAddressFreeformOther = CreateFullAddress(sAddressStreetOther, sAddressCityOther, sAddressStateOther, sAddressZipCodeOther, sAddressCountryOther);
                }
                if (!string.IsNullOrWhiteSpace(sAddressFreeformOther))
                {
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformOther) || values.ContainsKey(Contacts.ConvertedFields.AddressStreetOther))
                    {
                        values[Fields.GetAddressFreeform(iAddressRaw)] = sAddressFreeformOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressStreetOther))
                    {
                        values[Fields.GetAddressStreet(iAddressRaw)] = sAddressStreetOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressCityOther))
                    {
                        values[Fields.GetAddressCity(iAddressRaw)] = sAddressCityOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressStateOther))
                    {
                        values[Fields.GetAddressState(iAddressRaw)] = sAddressStateOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeOther))
                    {
                        values[Fields.GetAddressZipCode(iAddressRaw)] = sAddressZipCodeOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressCountryOther))
                    {
                        values[Fields.GetAddressCountry(iAddressRaw)] = sAddressCountryOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeOther))
                    {
                        values[Fields.GetAddressLatitude(iAddressRaw)] = sAddressLatitudeOther;
                    }
                    if (values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeOther))
                    {
                        values[Fields.GetAddressLongitude(iAddressRaw)] = sAddressLongitudeOther;
                    }

                    values[Fields.GetAddressLabel(iAddressRaw)] = (long)AddressLabel.Other;
                    iAddressRaw++;
                }
                if (values.ContainsKey(Contacts.ConvertedFields.AddressFreeformOther))
                    values.Remove(Contacts.ConvertedFields.AddressFreeformOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressStreetOther))
                    values.Remove(Contacts.ConvertedFields.AddressStreetOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressCityOther))
                    values.Remove(Contacts.ConvertedFields.AddressCityOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressStateOther))
                    values.Remove(Contacts.ConvertedFields.AddressStateOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressZipCodeOther))
                    values.Remove(Contacts.ConvertedFields.AddressZipCodeOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressCountryOther))
                    values.Remove(Contacts.ConvertedFields.AddressCountryOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressLatitudeOther))
                    values.Remove(Contacts.ConvertedFields.AddressLatitudeOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressLongitudeOther))
                    values.Remove(Contacts.ConvertedFields.AddressLongitudeOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapTypeOther))
                    values.Remove(Contacts.ConvertedFields.AddressMapTypeOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapFileOther))
                    values.Remove(Contacts.ConvertedFields.AddressMapFileOther);
                if (values.ContainsKey(Contacts.ConvertedFields.AddressMapFileOtherOther))
                    values.Remove(Contacts.ConvertedFields.AddressMapFileOtherOther);
            }
        }
        /// <summary>
        /// Fills in, from the loaded row, every converted field the caller left out, clears the raw
        /// slots, and then lets the plain overload rebuild all slots from the complete set of
        /// views. record should come from a table that went through AddConvertedFields; otherwise
        /// its view columns are missing and typed defaults are used instead.
        /// </summary>
        public void UpdateConvertedFields(Dictionary<string, object> values, DataRow record)
        {
            if (values == null)
            {
                Log.d(TAG, "UpdateConvertedFields() invalid values");
                return;
            }
            bool bHasConvertedPhone = false;
            bool bHasConvertedAddress = false;
            // Detects which converted groups are present. Without a record to fill gaps, or with
            // none present, the plain conversion is used.
            foreach (string fld in ConvertedFields.AllPhoneFields)
            {
                if (values.ContainsKey(fld))
                {
                    bHasConvertedPhone = true;
                    break;
                }
            }
            foreach (AddressLabel label in Enum.GetValues(typeof(AddressLabel)))
            {
                if (label == AddressLabel.None)
                    continue;
                foreach (string fld in ConvertedFields.AllAddressFields)
                {
                    if (values.ContainsKey(fld))
                    {
                        bHasConvertedAddress = true;
                        break;
                    }
                }
            }
            if (record == null || (!bHasConvertedPhone && !bHasConvertedAddress))
            {
                Log.d(TAG, "UpdateConvertedFields() invalid record, using non-record version of function");
                UpdateConvertedFields(values);
                return;
            }
            // The column list of the row's table, used to check whether each view exists before
            // reading it.
            DataColumnCollection cols = record.Table.Columns;

            // Phone
            if (HasPhoneField(values))
            {
                // Every phone slot is cleared first, so a slot the rebuild leaves unused is emptied.
                for (int i = 1; i <= Fields.PhoneCount; i++)
                {
                    // Labels are boxed as long, the type the plain overload writes.
                    values[Fields.GetPhoneLabel(i)] = (long)PhoneLabel.None;
                    values[Fields.GetPhoneValue(i)] = "";
                }
                foreach (string fld in ConvertedFields.AllPhoneFields)
                {
                    // Phone fields the caller left out are copied from the record. The rebuild
                    // then recreates all phone slots, not only the changed one.
                    if (!values.ContainsKey(fld))
                    {
                        // A DBNull copied from the row reads as null through 'as string' in the
                        // rebuild, so that view takes no slot.
                        if (cols.Contains(fld))
                            values[fld] = record[fld];
                        else
                            values[fld] = "";
                    }
                }
            }

            // Address
            if (HasAddressField(values))
            {
                // Every address slot is cleared first, so a slot the rebuild leaves unused is emptied.
                for (int i = 1; i <= Fields.AddressCount; i++)
                {
                    // The raw map types and map files are not reset here.
                    values[Fields.GetAddressLabel(i)] = (long)AddressLabel.None;
                    values[Fields.GetAddressFreeform(i)] = values[Fields.GetAddressStreet(i)] = values[Fields.GetAddressCity(i)] = "";
                    values[Fields.GetAddressState(i)] = values[Fields.GetAddressZipCode(i)] = values[Fields.GetAddressCountry(i)] = "";
                    values[Fields.GetAddressLatitude(i)] = values[Fields.GetAddressLongitude(i)] = 0D;
                }
                foreach (AddressLabel label in Enum.GetValues(typeof(AddressLabel)))
                {
                    if (label == AddressLabel.None)
                        continue;
                    // bFreeForm means the caller gave this label's freeform. bNeedParsed means the
                    // caller gave any other view of this label.
                    bool bFreeForm = false;
                    bool bNeedParsed = false;
                    string sFreeFormField = ConvertedFields.GetAddressFreeform(label);
                    if (values.ContainsKey(sFreeFormField))
                        bFreeForm = true;
                    foreach (string fld in ConvertedFields.GetAllAddressFields(label))
                    {
                        // After this loop all eleven views of the label are in values. The plain
                        // overload therefore rewrites every label with a non-empty address, not
                        // just the edited one.
                        if (!values.ContainsKey(fld))
                        {
                            // Missing address parts are filled from the record, or with a typed
                            // default so the casts in the rebuild work.
                            if (cols.Contains(fld))
                                values[fld] = record[fld];
                            else if (ConvertedFields.IsString(fld))
                                values[fld] = "";
                            else if (ConvertedFields.IsDouble(fld))
                                values[fld] = (double)0;
                            else
                                values[fld] = (long)0;
                        }
                        else if (!fld.Equals(sFreeFormField))
                        {
                            bNeedParsed = true;
                        }
                    }
                    // Parts were changed but freeform was not, so the freeform is rebuilt from the
                    // parts.
                    if (bFreeForm == false && bNeedParsed != false)
                    {
                        string sStreet = values[ConvertedFields.GetAddressStreet(label)] as string;
                        string sCity = values[ConvertedFields.GetAddressCity(label)] as string;
                        string sState = values[ConvertedFields.GetAddressState(label)] as string;
                        string sZip = values[ConvertedFields.GetAddressZipCode(label)] as string;
                        string sCountry = values[ConvertedFields.GetAddressCountry(label)] as string;
                        string sFreeform = CreateFullAddress(sStreet, sCity, sState, sZip, sCountry);
                        values[ConvertedFields.GetAddressFreeform(label)] = sFreeform;
                    }
                    else if (bFreeForm == true && bNeedParsed == false)
                    {
                        string sFreeform = values[ConvertedFields.GetAddressFreeform(label)] as string;
                        string sStreet = null;
                        string sCity = null;
                        string sState = null;
                        string sZip = null;
                        string sCountry = null;
                        ParseAddress(sFreeform, out sStreet, out sCity, out sState, out sZip, out sCountry);
                        values[ConvertedFields.GetAddressStreet(label)] = sStreet;
                        values[ConvertedFields.GetAddressCity(label)] = sCity;
                        values[ConvertedFields.GetAddressState(label)] = sState;
                        values[ConvertedFields.GetAddressZipCode(label)] = sZip;
                        values[ConvertedFields.GetAddressCountry(label)] = sCountry;
                    }
                }
            }
            // By now, for each group that had a change, the raw slots in values are cleared and
            // all views are filled, so the plain rewrite decides every slot.
            UpdateConvertedFields(values);
        }
        /// <summary>
        /// Rebuilds the freeform address of each slot whose parts are in values. Parts not in
        /// values are taken from the stored record's converted fields for the slot's label.
        /// </summary>
        public void AddAddressParts(long lID, Dictionary<string, object> values)
        {
            // values must not be null. Nothing is done unless some slot has a street, city, state,
            // zip or country key.
            bool bParts = false;
            for (int i = 1; i <= Fields.AddressCount; i++)
            {
                if (values.ContainsKey(Fields.GetAddressStreet(i)) ||
                    values.ContainsKey(Fields.GetAddressCity(i)) ||
                    values.ContainsKey(Fields.GetAddressState(i)) ||
                    values.ContainsKey(Fields.GetAddressZipCode(i)) ||
                    values.ContainsKey(Fields.GetAddressCountry(i)))
                {
                    bParts = true;
                    break;
                }
            }
            if (bParts == false)
                return;
            // GetRecord comes from BaseTable. The table is disposed when the block ends, after the
            // freeform strings have been written into values.
            using (DataTable dt = GetRecord(lID))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Adding the views lets the stored parts be read by label rather than by slot.
                    AddConvertedFields(dt);
                    DataRow row = dt.Rows[0];
                    if (row != null)
                    {
                        for (int i = 1; i <= Fields.AddressCount; i++)
                        {
                            if (values.ContainsKey(Fields.GetAddressStreet(i)) ||
                                values.ContainsKey(Fields.GetAddressCity(i)) ||
                                values.ContainsKey(Fields.GetAddressState(i)) ||
                                values.ContainsKey(Fields.GetAddressZipCode(i)) ||
                                values.ContainsKey(Fields.GetAddressCountry(i)))
                            {
                                // The slot's label must be in values. Without it the stored
                                // address cannot be matched and the freeform is left as is.
                                if (row != null && values.ContainsKey(Fields.GetAddressLabel(i)))
                                {
                                    // The label is unboxed as long, so values must hold a long
                                    // here; an int would throw.
                                    AddressLabel label = (AddressLabel)(long)values[Fields.GetAddressLabel(i)];
                                    string sStreet = row[ConvertedFields.GetAddressStreet(label)] as string;
                                    string sCity = row[ConvertedFields.GetAddressCity(label)] as string;
                                    string sState = row[ConvertedFields.GetAddressState(label)] as string;
                                    string sZip = row[ConvertedFields.GetAddressZipCode(label)] as string;
                                    string sCountry = row[ConvertedFields.GetAddressCountry(label)] as string;

                                    if (values.ContainsKey(Fields.GetAddressStreet(i)))
                                        sStreet = values[Fields.GetAddressStreet(i)] as string;
                                    if (values.ContainsKey(Fields.GetAddressCity(i)))
                                        sCity = values[Fields.GetAddressCity(i)] as string;
                                    if (values.ContainsKey(Fields.GetAddressState(i)))
                                        sState = values[Fields.GetAddressState(i)] as string;
                                    if (values.ContainsKey(Fields.GetAddressZipCode(i)))
                                        sZip = values[Fields.GetAddressZipCode(i)] as string;
                                    if (values.ContainsKey(Fields.GetAddressCountry(i)))
                                        sCountry = values[Fields.GetAddressCountry(i)] as string;

                                    // Example: the stored Work address has city C and state ST and
                                    // no street or country. If values changes only the zip to
                                    // 12345 and labels slot 1 Work, the freeform becomes 'C, ST
                                    // 12345'.
                                    string sFull = CreateFullAddress(sStreet, sCity, sState, sZip, sCountry);
                                    values[Fields.GetAddressFreeform(i)] = sFull;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True if any raw phoneValue key or phone view is in values. A change to a phone label
        /// alone is not detected.
        /// </summary>
        public bool HasPhoneField(Dictionary<string, object> values)
        {
            bool bFound = false;
            if (!bFound)
            {
                for (int i = 1; i <= Fields.PhoneCount; i++)
                {
                    if (values.ContainsKey(Fields.GetPhoneValue(i)))
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            if (!bFound)
            {
                foreach (string s in ConvertedFields.AllPhoneFields)
                {
                    if (values.ContainsKey(s))
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }
        /// <summary>
        /// Checks eleven raw parts per slot, then the address views. Label and custom label keys on
        /// their own do not count.
        /// </summary>
        public bool HasAddressField(Dictionary<string, object> values)
        {
            bool bFound = false;
            if (!bFound)
            {
                for (int i = 1; i <= Fields.AddressCount; i++)
                {
                    if (values.ContainsKey(Fields.GetAddressStreet(i)) ||
                        values.ContainsKey(Fields.GetAddressCity(i)) ||
                        values.ContainsKey(Fields.GetAddressState(i)) ||
                        values.ContainsKey(Fields.GetAddressZipCode(i)) ||
                        values.ContainsKey(Fields.GetAddressCountry(i)) ||
                        values.ContainsKey(Fields.GetAddressFreeform(i)) ||
                        values.ContainsKey(Fields.GetAddressLatitude(i)) ||
                        values.ContainsKey(Fields.GetAddressLongitude(i)) ||
                        values.ContainsKey(Fields.GetAddressMapFile(i)) ||
                        values.ContainsKey(Fields.GetAddressMapType(i)) ||
                        values.ContainsKey(Fields.GetAddressMapFileOther(i)))
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            if (!bFound)
            {
                foreach (string s in ConvertedFields.AllAddressFields)
                {
                    if (values.ContainsKey(s))
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }

        /// <summary>
        /// Accounts, projects and groups are contacts whose name starts with these markers,
        /// compared case-insensitively.
        /// </summary>
        public static bool IsAccount(DataRow record)
        {
            // The record's table must have lastName and companyName columns, or the lookups throw.
            return IsAccount(record[Fields.LASTNAME] as string, record[Fields.COMPANYNAME] as string);
        }
        /// <summary>
        /// The marker may start either the last name or the company, and 'acct:X' counts too.
        /// Nothing after the marker is checked.
        /// </summary>
        public static bool IsAccount(string sLastName, string sCompany)
        {
            bool bRet = false;
            if (sLastName != null && sLastName.StartsWith("Acct:", StringComparison.InvariantCultureIgnoreCase))
            {
                bRet = true;
            }
            if (sCompany != null && sCompany.StartsWith("Acct:", StringComparison.InvariantCultureIgnoreCase))
            {
                bRet = true;
            }
            return bRet;
        }
        public static bool IsGroup(DataRow record)
        {
            return IsGroup(record[Fields.LASTNAME] as string);
        }
        /// <summary>
        /// Groups are marked in the last name only, unlike accounts and projects.
        /// </summary>
        public static bool IsGroup(string sLastName)
        {
            bool bRet = false;
            if (sLastName != null && sLastName.StartsWith("Group:", StringComparison.InvariantCultureIgnoreCase))
            {
                bRet = true;
            }
            return bRet;
        }
        
        public static bool IsProject(DataRow record)
        {
            return IsProject(record[Fields.LASTNAME] as string, record[Fields.COMPANYNAME] as string);
        }
        public static bool IsProject(string sLastName, string sCompany)
        {
            bool bRet = false;
            if (sLastName != null && sLastName.StartsWith("Proj:", StringComparison.InvariantCultureIgnoreCase))
            {
                bRet = true;
            }
            if (sCompany != null && sCompany.StartsWith("Proj:", StringComparison.InvariantCultureIgnoreCase))
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// 'X ' becomes 'Proj: X'. A value that already starts with 'Proj:', in any case, is
        /// returned untrimmed. Null gives 'Proj: '.
        /// </summary>
        public static string BuildProjectName(string sValue)
        {
            if (sValue == null)
                sValue = "";
            if (sValue.StartsWith("Proj:", StringComparison.InvariantCultureIgnoreCase))
                return sValue;
            // The marker is followed by one space. "Proj: X" strips back to "X".
            sValue = "Proj: " + sValue.Trim();
            return sValue;
        }
        /// <summary>
        /// Same rules with the Acct: marker, so 'X' gives 'Acct: X'.
        /// </summary>
        public static string BuildAccountName(string sValue)
        {
            if (sValue == null)
                sValue = "";
            if (sValue.StartsWith("Acct:", StringComparison.InvariantCultureIgnoreCase))
                return sValue;
            sValue = "Acct: " + sValue.Trim();
            return sValue;
        }
        /// <summary>
        /// Removes the marker and trims, so 'Proj:  X' gives 'X'. BuildProjectName followed by this
        /// gives back the trimmed original.
        /// </summary>
        public static string StripProjectFromName(string sValue)
        {
            if (sValue == null)
                return sValue;
            if (sValue.StartsWith("Proj:", StringComparison.InvariantCultureIgnoreCase))
                return sValue.Substring("Proj:".Length).Trim();
            return sValue;
        }
        /// <summary>
        /// Mirror of StripProjectFromName for the Acct: marker. Null is returned as null.
        /// </summary>
        public static string StripAccountFromName(string sValue)
        {
            if (sValue == null)
                return sValue;
            if (sValue.StartsWith("Acct:", StringComparison.InvariantCultureIgnoreCase))
                return sValue.Substring("Acct:".Length).Trim();
            return sValue;
        }

        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        /// <summary>
        /// Returns null, so callers get no notify column name for contacts.
        /// </summary>
        public string GetNotifyField()
        {
            return null;
        }

        /// <summary>
        /// Builds a new list on each access: seven plain indexes always, and seven expression
        /// indexes more when the check below passes. Each statement uses IF NOT EXISTS, so running
        /// the list again on the same database adds nothing.
        /// </summary>
        public override List<string> Indexes
        {
            get
            {
                List<string> indexes = new List<string>();
                indexes.Add(INDEX_COMPANY);
                indexes.Add(INDEX_FIRSTNAME);
                indexes.Add(INDEX_LASTNAME);
                indexes.Add(INDEX_FILEAS);
                indexes.Add(INDEX_CREATEDATE);
                indexes.Add(INDEX_MODIFIEDHH);
                indexes.Add(INDEX_CUSTOMVALUE1);
                // The expression indexes are created only when the build number is 0 or at least
                // 9030.
                int iBuild = App.BradaVexBuildNumber;
                if (iBuild == 0 || iBuild >= 9030)
                {
                    indexes.Add(INDEX_LASTFIRSTCOMPANY);
                    indexes.Add(INDEX_FIRSTLASTCOMPANY);
                    indexes.Add(INDEX_COMPANYLASTFIRST);
                    indexes.Add(INDEX_FILEASLASTFIRSTCOMPANY);
                    indexes.Add(INDEX_NICKNAMEFIRSTLASTCOMPANY);
                    indexes.Add(INDEX_CUSTOM1LASTFIRSTCOMPANY);
                    indexes.Add(INDEX_CITYSTATELASTFIRSTCOMPANY);
                }
                return indexes;
            }
        }

        #region Birthday Anniversary
        /// <summary>
        /// A part that fails to parse stays 0, and MinValue is returned, so 'XXXXXXXX' gives
        /// MinValue.
        /// </summary>
        public static DateTime ConvertBirthdayAnniversary(string sDate)
        {
            DateTime dtRet = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(sDate))
                return dtRet;
            // Dates are stored as "yyyyMMdd"; any other length gives MinValue. "20190315" gives 15
            // March 2019 at noon local time.
            if (sDate.Length != 8)
                return dtRet;
            int iYear = 0;
            int iMonth = 0;
            int iDay = 0;
            Int32.TryParse(sDate.Substring(0, 4), out iYear);
            Int32.TryParse(sDate.Substring(4, 2), out iMonth);
            Int32.TryParse(sDate.Substring(6, 2), out iDay);
            if (iYear > 0 && iMonth > 0 && iDay > 0)
            {
                // Noon keeps the local date the same when converted across nearby time zones. An
                // impossible day such as "20190230" throws here.
                dtRet = new DateTime(iYear, iMonth, iDay, 12, 0, 0, 0, DateTimeKind.Local);
            }
            return dtRet;
        }
        /// <summary>
        /// Reverses the string overload for dates it produced. The time of day is dropped and only
        /// year, month and day are kept.
        /// </summary>
        public static string ConvertBirthdayAnniversary(DateTime dtValue)
        {
            // MinValue, or a value that ToDateTime maps to 0, is stored as an empty string.
            if (dtValue == DateTime.MinValue || ToDateTime(dtValue, true) == 0)
                return "";
            return dtValue.ToString("yyyyMMdd");
        }
        #endregion

        #region MultiContact
        public string GetMultiContactNamesField()
        {
            return Fields.MULTICONTACTNAMES;
        }
        public string GetMultiContactIdsField()
        {
            return Fields.MULTICONTACTIDS;
        }
        /// <summary>
        /// For each id, the record is fetched through App.DB.Contacts rather than this instance.
        /// The contact's own addresses come first, then, for a group, its members' addresses
        /// through the three-list overload. Results keep first-seen order without duplicates.
        /// listIds must not be null.
        /// </summary>
        public List<string> GetEmailsFromContacts(List<long> listIds, bool bIncludeAll, bool bUseNameEmailFormat)
        {
            List<string> listRet = new List<string>();
            foreach (long lID in listIds)
            {
                using (DataTable dt = App.DB.Contacts.GetRecord(lID))
                {
                    DataRow row = (dt.Rows.Count > 0) ? dt.Rows[0] : null;
                    if (row != null)
                    {
                        bool bIsGroup = IsGroup(row);
                        // Only the first valid address of each contact is taken unless bIncludeAll
                        // is set. Invalid addresses are logged and skipped.
                        for (int i = 1; i <= 3; i++)
                        {
                            string sPrefix = null;
                            if (bUseNameEmailFormat)
                            {
                                // The display name falls back from full name to display text to
                                // company.
                                sPrefix = row[Fields.FULLNAME] as string;
                                if (string.IsNullOrWhiteSpace(sPrefix))
                                    sPrefix = row[Fields.DISPLAYTEXT] as string;
                                if (string.IsNullOrWhiteSpace(sPrefix))
                                    sPrefix = row[Fields.COMPANYNAME] as string;
                            }
                            string sEmail = row[Fields.GetEmailValue(i)] as string;
                            if (!string.IsNullOrWhiteSpace(sEmail))
                            {
                                if (Utility.IsEmail(sEmail))
                                {
                                    if (bUseNameEmailFormat && !string.IsNullOrWhiteSpace(sPrefix))
                                        sEmail = sPrefix + "<" + sEmail + ">";

                                    // Duplicates are compared after formatting, so the same
                                    // address under two different names appears twice.
                                    if (!listRet.Contains(sEmail))
                                    {
                                        listRet.Add(sEmail);
                                    }
                                    if (bIncludeAll == true)
                                        continue;
                                    break;
                                }
                                else
                                {
                                    Log.d(TAG, "GetEmailsFromContacts() invalid email: " + sEmail);
                                }
                            }
                        }
                        // Group members' addresses are added after the group's own, without
                        // duplicates.
                        if (bIsGroup == true)
                        {
                            string sMultiContactIds = row[Fields.MULTICONTACTIDS] as string;
                            string sMultiContactNames = row[Fields.MULTICONTACTNAMES] as string;
                            string sMultiContactEmails = row[Fields.MULTICONTACTEMAILS] as string;
                            // The three-list overload does not check whether a member is itself a
                            // group, so members of a member group are not reached.
                            List<string> listRecursive = GetEmailsFromContacts(sMultiContactIds, sMultiContactNames, sMultiContactEmails);
                            if (listRecursive != null)
                            {
                                foreach (string se in listRecursive)
                                {
                                    if (!listRet.Contains(se))
                                        listRet.Add(se);
                                }
                            }
                        }
                    }
                }
            }
            return listRet;
        }
        public List<string> GetEmailsFromContacts(string sMultiContactIds, string sMultiContactNames)
        {
            return GetEmailsFromContacts(sMultiContactIds, sMultiContactNames, null);
        }
        /// <summary>
        /// Collects addresses from the three ';'-separated lists in this order: stored emails, the
        /// first address of each member id, then names that contain '@'. Duplicates are skipped.
        /// </summary>
        public List<string> GetEmailsFromContacts(string sMultiContactIds, string sMultiContactNames, string sMultiContactEmails)
        {
            // Stored addresses are added as they are, with no format check.
            List<string> listRet = new List<string>();
            if (sMultiContactEmails != null)
            {
                List<string> list = BaseTable.ToList(sMultiContactEmails, ';');
                if (list != null && list.Count > 0)
                {
                    foreach (string s in list)
                    {
                        if (!listRet.Contains(s))
                        {
                            listRet.Add(s);
                        }
                    }

                }
            }
            if (sMultiContactIds != null)
            {
                // ToList<long> is BaseTable's parser for the ';'-separated ids.
                List<long> list = BaseTable.ToList<long>(sMultiContactIds, ';');
                if (list != null && list.Count > 0)
                {
                    foreach (long id in list)
                    {
                        using (DataTable dt = App.DB.Contacts.GetRecord(id))
                        {
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                DataRow row = dt.Rows[0];
                                for (int i = 1; i <= 3; i++)
                                {
                                    string sEmail = row[Fields.GetEmailValue(i)] as string;
                                    if (!string.IsNullOrWhiteSpace(sEmail))
                                    {
                                        // Each member adds at most its first non-empty address,
                                        // unchecked for format. A duplicate adds nothing and the
                                        // member's other addresses are not tried.
                                        if (listRet.Contains(sEmail))
                                            break;
                                        listRet.Add(sEmail);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (sMultiContactNames != null)
            {
                List<string> list = BaseTable.ToList(sMultiContactNames, ';');
                if (list != null && list.Count > 0)
                {
                    foreach (string s in list)
                    {
                        // A name counts as an address only because it contains '@'.
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            if (s.Contains("@") && !listRet.Contains(s))
                                listRet.Add(s);
                        }
                    }

                }
            }
            return listRet;
        }
        #endregion MultiContact

        /// <summary>
        /// private is an INTEGER defaulting to 0.
        /// </summary>
        public string GetPrivateField()
        {
            return Fields.PRIVATE;
        }
    }
}
