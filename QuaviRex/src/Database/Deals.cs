/*
 * Defines the deals table and how deal rows are read: the schema, the column names and positions,
 * deal statuses and money calculations. BuildSearchSelection and GetNextActionForContact build
 * parameterized LIKE filters over the semicolon-delimited multiContactNames, multiContactIds and
 * multiCategory values, with arguments listed in the same order as the ? marks. GetTotal turns a
 * stored total into a decimal, using each currency's digit count from the expense currency table,
 * which it holds in a per-instance cache. GetProfit builds on GetTotal and GetPrice, and
 * GetWeightedTotal builds on GetProfit. GetJoinStage supplies the SQL that links a deal to its
 * stage row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using QuaviRex.Prefs;

namespace QuaviRex.Database
{
    public class Deals : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
    {
        private const string TAG = "Deals";

        public const string TABLE_NAME = "deals";
        public const RecordType Type = BaseTable.RecordType.Deal;

        /// <summary>
        /// Of these 53 columns, clxdeleted and recordType are not in ALL_FIELDS, so rows read with
        /// it lack them; the status default of 1 is Status.Open, and stage also starts at 1.
        /// </summary>
        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" +
            "autoid" + " INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "id" + " TEXT, " +
            "alarmDateTime" + " INTEGER DEFAULT 0, " +
            "actualCloseDate" + " INTEGER DEFAULT 0, " +
            "externalId" + " TEXT, " +
            "location" + " TEXT DEFAULT '', " +
            "note" + " TEXT DEFAULT '', " +
            "subject" + " TEXT DEFAULT '', " +
            "estCloseDate" + " INTEGER DEFAULT 0, " +
            "clxcategory" + " TEXT DEFAULT '', " +
            "modifiedPC" + " INTEGER DEFAULT 0, " +
            "modifiedHH" + " INTEGER DEFAULT 0, " +
            "clxdeleted" + " INTEGER DEFAULT 0, " +
            "recordType" + " INTEGER DEFAULT 9, " +
            "multiCategory" + " TEXT DEFAULT '', " +
            "status" + " INTEGER DEFAULT 1, " +
            "probability" + " INTEGER DEFAULT 0, " +
            "openDate" + " INTEGER DEFAULT 0, " +
            "private" + " INTEGER DEFAULT 0, " +
            "multiContactIds" + " TEXT DEFAULT '', " +
            "multiContactNames" + " TEXT DEFAULT '', " +
            "wirelessID" + " TEXT DEFAULT '', " +
            "source" + " TEXT DEFAULT '', " +
            "lastSnooze" + " INTEGER DEFAULT 0, " +
            "locLong" + " REAL DEFAULT 0, " +
            "locLat" + " REAL DEFAULT 0, " +
            "alarmTone" + " TEXT DEFAULT '', " +
            "locName" + " TEXT DEFAULT '', " +
            "locCompany" + " TEXT DEFAULT '', " +
            "locStreet" + " TEXT DEFAULT '', " +
            "locCity" + " TEXT DEFAULT '', " +
            "locState" + " TEXT DEFAULT '', " +
            "locZip" + " TEXT DEFAULT '', " +
            "locCountry" + " TEXT DEFAULT '', " +
            "locMapType" + " INTEGER DEFAULT 0, " +
            "locMapFile" + " TEXT DEFAULT '', " +
            "locMapFileOther" + " TEXT DEFAULT '', " +
            "hasAttachment" + " INTEGER DEFAULT 0, " +
            "createDate" + " INTEGER DEFAULT 0, " +
            "stage" + " INTEGER DEFAULT 1, " +
            "total" + " INTEGER DEFAULT 0, " +
            "currency" + " INTEGER DEFAULT 0, " +
            "user1" + " TEXT DEFAULT '', " +
            "user2" + " TEXT DEFAULT '', " +
            "userID" + " INTEGER DEFAULT 0, " +
            "quoteWerksID" + " TEXT DEFAULT '', " +
            "price" + " INTEGER DEFAULT 0, " +
            "totalString" + " TEXT DEFAULT '', " +
            "priceString" + " TEXT DEFAULT '', " +
            "multiUserID" + " TEXT DEFAULT ''," +
            "gross" + " TEXT DEFAULT '', " +
            "commission" + " TEXT DEFAULT '', " +
            "overage" + " TEXT DEFAULT ''" +
            ")";


        /// <summary>
        /// Column names and positional indexes for this table. Each COL_* value must equal the
        /// position of its name in ALL_FIELDS, so adding or moving a field means updating both
        /// together.
        /// </summary>
        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// CloseDate points at estCloseDate, not actualCloseDate, and ExpensesTotal and
            /// ExpensesCurrency point at the deal's total and currency columns.
            /// </summary>
            Title = Fields.COL_SUBJECT,
            Category = Fields.COL_MULTICATEGORY,
            Private = Fields.COL_PRIVATE,
            OpenDate = Fields.COL_OPEN_DATE,
            CloseDate = Fields.COL_ESTIMATED_CLOSE_DATE,
            ActualCloseDate = Fields.COL_ACTUAL_CLOSE_DATE,
            ExpensesTotal = Fields.COL_TOTAL,
            ExpensesCurrency = Fields.COL_CURRENCY,
            Source = Fields.COL_SOURCE,
            Status = Fields.COL_STATUS,
            Probability = Fields.COL_PROBABILITY,
            Stage = Fields.COL_STAGE,
            Custom1 = Fields.COL_USER1,
            Custom2 = Fields.COL_USER2,
            LinkedName = Fields.COL_MULTICONTACTNAMES,
            LinkedID = Fields.COL_MULTICONTACTIDS,
            Location = Fields.COL_LOCATION,
            Notes = Fields.COL_NOTE,
        }

        public new class Fields
        {
            /// <summary>
            /// GetIDField returns this integer primary key; the text id column is kept under
            /// UNUSED_ID.
            /// </summary>
            public const string ID = "autoid";
            public const string UNUSED_ID = "id";
            public const string EXTERNAL_ID = "externalId";
            public const string SUBJECT = "subject";
            public const string NOTE = "note";
            public const string CATEGORY = "clxcategory";
            public const string ESTIMATED_CLOSE_DATE = "estCloseDate";
            public const string LOCATION = "location";
            public const string RECORD_TYPE = "recordType";
            public const string MODIFIED_PC = "modifiedPC";
            public const string MODIFIED_HH = "modifiedHH";
            public const string SELLAZA_DELETED = "clxdeleted";
            public const string ALARM_TIME = "alarmDateTime";
            public const string MULTICATEGORY = "multiCategory";
            public const string STATUS = "status";
            public const string PROBABILITY = "probability";
            public const string OPEN_DATE = "openDate";
            public const string PRIVATE = "private";
            public const string MULTICONTACTIDS = "multiContactIds";
            public const string MULTICONTACTNAMES = "multiContactNames";
            public const string WIRELESSID = "wirelessID";
            public const string SOURCE = "source";
            public const string LASTSNOOZE = "lastSnooze";
            public const string LOCATION_LONGITUDE = "locLong";
            public const string LOCATION_LATITUDE = "locLat";
            public const string STAGE = "stage";
            public const string ALARMTONE = "alarmTone";
            public const string LOCATION_NAME = "locName";
            public const string LOCATION_COMPANY = "locCompany";
            public const string LOCATION_STREET = "locStreet";
            public const string LOCATION_CITY = "locCity";
            public const string LOCATION_STATE = "locState";
            public const string LOCATION_ZIP = "locZip";
            public const string LOCATION_COUNTRY = "locCountry";
            public const string LOCATION_MAPTYPE = "locMapType";
            public const string LOCATION_MAPFILE = "locMapFile";
            public const string LOCATION_MAPFILE_OTHER = "locMapFileOther";
            public const string HASATTACHMENT = "hasAttachment";
            public const string ACTUAL_CLOSE_DATE = "actualCloseDate";
            public const string CREATEDATE = "createDate";
            public const string TOTAL = "total";
            public const string CURRENCY = "currency";
            public const string USER1 = "user1";
            public const string USER2 = "user2";
            public const string USERID = "userID";
            public const string QUOTEWERKS_ID = "quoteWerksID";
            public const string PRICE = "price";
            public const string TOTAL_STRING = "totalString";
            public const string PRICE_STRING = "priceString";
            public const string MULTIUSERID = "multiUserID";

            public const string GROSS = "gross";
            public const string COMMISSION = "commission";
            public const string OVERAGE = "overage";

            /// <summary>
            /// Positions run 0 to 50 in ALL_FIELDS order, which differs from the column order in
            /// CREATE_TABLE.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_SUBJECT = 1;
            public const short COL_CATEGORY = 2;
            public const short COL_ESTIMATED_CLOSE_DATE = 3;
            public const short COL_ACTUAL_CLOSE_DATE = 4;
            public const short COL_NOTE = 5;
            public const short COL_LOCATION = 6;
            public const short COL_ALARMTIME = 7;
            public const short COL_MULTICATEGORY = 8;
            public const short COL_STATUS = 9;
            public const short COL_PROBABILITY = 10;
            public const short COL_OPEN_DATE = 11;
            public const short COL_PRIVATE = 12;
            public const short COL_MULTICONTACTIDS = 13;
            public const short COL_MULTICONTACTNAMES = 14;
            public const short COL_WIRELESSID = 15;
            public const short COL_MODIFIED_HH = 16;
            public const short COL_MODIFIED_PC = 17;
            public const short COL_SOURCE = 18;
            public const short COL_LASTSNOOZE = 19;
            public const short COL_LOCATION_LONGITUDE = 20;
            public const short COL_LOCATION_LATITUDE = 21;
            public const short COL_UNUSED_ID = 22;
            public const short COL_EXTERNAL_ID = 23;
            public const short COL_ALARMTONE = 24;
            public const short COL_LOCATION_NAME = 25;
            public const short COL_LOCATION_COMPANY = 26;
            public const short COL_LOCATION_STREET = 27;
            public const short COL_LOCATION_CITY = 28;
            public const short COL_LOCATION_STATE = 29;
            public const short COL_LOCATION_ZIP = 30;
            public const short COL_LOCATION_COUNTRY = 31;
            public const short COL_LOCATION_MAPTYPE = 32;
            public const short COL_LOCATION_MAPFILE = 33;
            public const short COL_LOCATION_MAPFILE_OTHER = 34;
            public const short COL_HASATTACHMENT = 35;
            public const short COL_CREATEDATE = 36;
            public const short COL_STAGE = 37;
            public const short COL_TOTAL = 38;
            public const short COL_CURRENCY = 39;
            public const short COL_USER1 = 40;
            public const short COL_USER2 = 41;
            public const short COL_USERID = 42;
            public const short COL_QUOTEWERKS_ID = 43;
            public const short COL_PRICE = 44;
            public const short COL_TOTAL_STRING = 45;
            public const short COL_PRICE_STRING = 46;
            public const short COL_MULTIUSERID = 47;

            public const short COL_GROSS = 48;
            public const short COL_COMMISSION = 49;
            public const short COL_OVERAGE = 50;

            public static readonly string[] ALL_FIELDS =
            {
                ID,
                SUBJECT,
                CATEGORY,
                ESTIMATED_CLOSE_DATE,
                ACTUAL_CLOSE_DATE,
                NOTE,
                LOCATION,
                ALARM_TIME,
                MULTICATEGORY,
                STATUS,
                PROBABILITY,
                OPEN_DATE,
                PRIVATE,
                MULTICONTACTIDS,
                MULTICONTACTNAMES,
                WIRELESSID,
                MODIFIED_HH,
                MODIFIED_PC,
                SOURCE,
                LASTSNOOZE,
                LOCATION_LONGITUDE,
                LOCATION_LATITUDE,
                UNUSED_ID,
                EXTERNAL_ID,
                ALARMTONE,
                LOCATION_NAME,
                LOCATION_COMPANY,
                LOCATION_STREET,
                LOCATION_CITY,
                LOCATION_STATE,
                LOCATION_ZIP,
                LOCATION_COUNTRY,
                LOCATION_MAPTYPE,
                LOCATION_MAPFILE,
                LOCATION_MAPFILE_OTHER,
                HASATTACHMENT,
                CREATEDATE,
                STAGE,
                TOTAL,
                CURRENCY,
                USER1,
                USER2,
                USERID,
                QUOTEWERKS_ID,
                PRICE,
                TOTAL_STRING,
                PRICE_STRING,
                MULTIUSERID,

                GROSS,
                COMMISSION,
                OVERAGE,
            };
        }

        /// <summary>
        /// Values are the integers stored in the status column; ClosedWon and ClosedLost are the
        /// two that GetWeightedTotal and GetNextActionForContact treat as closed.
        /// </summary>
        public enum Status
        {
            Unknown = 0,
            Open = 1,
            Inactive = 2,
            ClosedWon = 3,
            ClosedLost = 4,
        }

        /// <summary>
        /// With currency -1, GetTotal parses totalString as stored, unless that string is blank and
        /// the integer total is nonzero.
        /// </summary>
        public const long CURRENCY_NONE = -1;
        /// <summary>
        /// Equal to the alarmDateTime column default of 0.
        /// </summary>
        public const long ALARM_NOT_SET = 0;

        /// <summary>
        /// Maps ExpenseCurrency _id to digit count; it is filled on first use in GetTotal and
        /// rebuilt only when a deal's currency id is missing from it, so later edits to digits
        /// appear only after such a rebuild.
        /// </summary>
        private Dictionary<long, long> DictionaryCurrencyToDigits;

        public override string GetCreateTable() { return CREATE_TABLE; }
        public override string GetTableName() { return TABLE_NAME; }
        public override string GetTag() { return TAG; }
        public override string[] GetFields() { return Fields.ALL_FIELDS; }
        public override string GetIDField() { return Fields.ID; }
        public override RecordType GetRecordType() { return Type; }
        public override string GetModifiedField() { return Fields.MODIFIED_HH; }
        public override string GetCreateDateField() { return Fields.CREATEDATE; }
        public override string GetDeletedField() { return Fields.SELLAZA_DELETED; }

        public Deals(DbConnection dbConnection, Database db) : base(dbConnection, db) { }


        /// <summary>
        /// Give the base class the multiCategory and clxcategory column names for its category
        /// handling.
        /// </summary>
        protected override string FieldCategories => Fields.MULTICATEGORY;
        protected override string FieldCategory => Fields.CATEGORY;


        /// <summary>
        /// Keeps the year, month and day exactly as given and sets 12:00 with Kind Utc, with no
        /// time-zone conversion; a local 23:30 stays on its own day, and noon stays on that date
        /// under any shift of up to 11 hours.
        /// </summary>
        public static DateTime ToUntimed(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 12/*noon*/, 0, 0, DateTimeKind.Utc);
        }
        public override void CreateTestRecords(int iCount)
        {
            long lID = 0;

            // One dictionary is reused, and Clear at the top of each pass drops the previous
            // record's values before the next AddRecord.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();

            DateTime dtNow = DateTime.Now;
            // Every test record shares this single timestamp for createDate and modifiedHH, and
            // its estimated close date is today's date at noon UTC via ToUntimed.
            long lNow = ToDateTime(dtNow);
            for (lID = 0; lID < iCount; lID++)
            {
                dictionary.Clear();

                dictionary[Deals.Fields.SUBJECT] = ("Test " + lID.ToString());

                dictionary[Deals.Fields.STATUS] = Deals.Status.Open;

                dictionary[Deals.Fields.NOTE] = ("Test note " + lID.ToString());
                dictionary[Deals.Fields.CREATEDATE] = lNow;
                dictionary[Fields.MODIFIED_HH] = lNow;
                dictionary[Deals.Fields.LOCATION] = ("Location " + lID.ToString());
                // Sets recordType to Deal, a column that ALL_FIELDS does not read back.
                dictionary[Fields.RECORD_TYPE] = GetRecordType();

                dictionary[Fields.ESTIMATED_CLOSE_DATE] = ToDateTime(ToUntimed(dtNow));

                AddRecord(dictionary);
            }
        }
        public static string BuildSearchSelection(DealsPrefs.SearchFieldOption searchFieldOption, string sSearchText, out List<string> listSelectionArgs, string[] sCategoryFilter)
        {
            string sSelection = null;

            // Null or empty search text returns a null selection and null arguments, and the
            // category filter is then not applied either.
            if (string.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return sSelection;
            }

            sSelection = "";
            listSelectionArgs = new List<string>();

            // Subject is searched for every option except Contacts, while contact names are
            // searched for every option.
            if (searchFieldOption != DealsPrefs.SearchFieldOption.Contacts)
            {
                sSelection += Fields.SUBJECT + " LIKE ?";
                listSelectionArgs.Add("%" + sSearchText + "%");
            }

            if (sSelection.Length > 0)
                sSelection += " OR ";

            sSelection += Fields.MULTICONTACTNAMES + " LIKE ?";
            // The pattern ;%text%; matches only when the stored names value begins and ends with a
            // semicolon and contains the text somewhere between.
            listSelectionArgs.Add(";%" + sSearchText + "%;");


            // Search Notes if selected
            if (searchFieldOption == DealsPrefs.SearchFieldOption.SubjectNotes)
            {
                sSelection += " OR " + Fields.NOTE + " LIKE ?";
                listSelectionArgs.Add("%" + sSearchText + "%");
            }

            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                // if there was search text it will be encased in parens.
                // Add paren to demarcate the category search text
                sSelection = "(" + sSelection + ") AND (";

                // Build the category selections (either or each will contain a 
                // wildcard for the multi-category search
                string sCategorySelection = "";
                foreach (string sCategoryFilterString in sCategoryFilter)
                {
                    if (sCategorySelection.Length > 0)
                        sCategorySelection += " OR ";
                    // A filter entry of "-" selects deals with an empty multiCategory and adds no
                    // argument; any other entry must appear between semicolons in the list.
                    if (sCategoryFilterString.Equals("-"))
                    {
                        sCategorySelection += "length(multiCategory)=0";
                    }
                    else
                    {
                        sCategorySelection += Fields.MULTICATEGORY + " LIKE ?";
                        listSelectionArgs.Add("%;" + sCategoryFilterString + ";%");
                    }
                }
                sSelection += sCategorySelection;

                sSelection += ")";
            }
            // Example: SubjectNotes, text lunch and filter {-, Hot} give (subject LIKE ? OR
            // multiContactNames LIKE ? OR note LIKE ?) AND (length(multiCategory)=0 OR
            // multiCategory LIKE ?) with arguments %lunch%, ;%lunch%;, %lunch%, %;Hot;%.
            return sSelection;
        }

        /// <summary>
        /// These getters answer the category, user and contact-link interfaces with this table's
        /// column names.
        /// </summary>
        public string GetCategoryField() { return Fields.CATEGORY; }
        public string GetMultiCategoryField() { return Fields.MULTICATEGORY; }
        public string GetUserIDField() { return Fields.USERID; }
        public string GetMultiUserIDField() { return Fields.MULTIUSERID; }
        /// <summary>
        /// The deals table has no notify column, so callers get null.
        /// </summary>
        public string GetNotifyField() { return null; }
        public string GetMultiContactNamesField() { return Fields.MULTICONTACTNAMES; }
        public string GetMultiContactIdsField() { return Fields.MULTICONTACTIDS; }

        public decimal GetTotal(DataRow record)
        {
            if (record == null)
                return (decimal)0;

            decimal totalAmount = 0;

            // The casts assume total and currency arrive as long values; a null totalString fails
            // TryParse below and yields 0.
            string totalString = record[Fields.TOTAL_STRING] as string;
            long total = (long)record[Fields.TOTAL];
            long currency = (long)record[Fields.CURRENCY];

            // The integer total is formatted when a currency is set, or when there is no text
            // total but the integer total is nonzero; otherwise totalString is parsed as stored.
            if (currency != CURRENCY_NONE || (string.IsNullOrWhiteSpace(totalString) && total != 0))
            {
                // The cache is rebuilt from the whole ExpenseCurrency table when it is empty or
                // lacks this currency id, so an id the table does not hold causes a reload on
                // every call.
                if (DictionaryCurrencyToDigits == null || !DictionaryCurrencyToDigits.ContainsKey(currency))
                {
                    DictionaryCurrencyToDigits = new Dictionary<long, long>();
                    using (DataTable dataTable = App.DB.ExpenseCurrency.GetRecords())
                        if (dataTable != null && dataTable.Rows.Count > 0)
                        {
                            foreach (DataRow row in dataTable.Rows)
                            {
                                long _id = (long)row[ExpenseCurrency.Fields.ID];
                                long rowDigits = (long)row[ExpenseCurrency.Fields.DIGITS];

                                DictionaryCurrencyToDigits[_id] = rowDigits;
                            }
                        }
                }

                // A currency id not in the table, including -1 from the fallback case, is
                // formatted with 0 digits.
                long digits = 0;
                if (DictionaryCurrencyToDigits.ContainsKey(currency))
                    digits = DictionaryCurrencyToDigits[currency];

                totalString = Expenses.GetFormattedCurrency(null, digits, total);
            }

            // TryParse follows the current culture's number format and leaves 0 when the text does
            // not parse.
            decimal.TryParse(totalString, out totalAmount);

            return totalAmount;
        }

        public decimal GetPrice(DataRow record)
        {
            if (record == null)
                return (decimal)0;

            decimal totalAmount = 0;

            // Only priceString is read; the integer price column plays no part here, and text that
            // does not parse gives 0.
            string totalString = record[Fields.PRICE_STRING] as string;

            decimal.TryParse(totalString, out totalAmount);

            return totalAmount;
        }
        public decimal GetProfit(DataRow record)
        {
            if (record == null)
                return (decimal)0;

            decimal total = GetTotal(record);
            decimal price = GetPrice(record);
            // Profit is total minus price, so it is negative when the price exceeds the total.
            decimal profit = total - price;

            return profit;
        }


        public decimal GetWeightedTotal(DataRow record)
        {
            if (record == null)
                return (decimal)0;

            decimal profit = GetProfit(record);
            // Closed deals override the stored probability: a won deal counts in full and a lost
            // deal counts as 0.
            int intProbability = (int)(long)record[Deals.Fields.PROBABILITY];
            int status = (int)(long)record[Deals.Fields.STATUS];

            if (status == (int)Deals.Status.ClosedWon)
                intProbability = 100;
            if (status == (int)Deals.Status.ClosedLost)
                intProbability = 0;

            // Example: total 1000, price 400 and probability 25 on an open deal give 600 * 25 /
            // 100 = 150; the same deal closed won gives 600.
            return (profit * intProbability) / (decimal)100;
        }


        public DataTable GetNextActionForContact(long lContactID, string[] sFields = null, bool bIncludeCompleted = true, ContactsPrefs.SortByFollowupOption sort = ContactsPrefs.SortByFollowupOption.None, bool bSortAscending = true)
        {
            string selection = null;
            List<String> selectionArgs = new List<String>();
            DataTable data = null;

            // Defaulting to ALL_FIELDS lets callers index the result with the COL_ positions.
            if (sFields == null)
                sFields = Deals.Fields.ALL_FIELDS;

            // Contact ids are matched between semicolons, so contact 12 matches ;12; but not
            // ;112;.
            selection = "multiContactIds LIKE ?";
            selectionArgs.Add("%;" + lContactID.ToString() + ";%");

            if (!bIncludeCompleted) // leave out closed deals
            {
                selection += " AND status!=? AND status!=?";
                selectionArgs.Add(((int)Deals.Status.ClosedWon).ToString());
                selectionArgs.Add(((int)Deals.Status.ClosedLost).ToString());
            }

            // The default order puts the latest estimated close date first; only the AlarmDate
            // sort option changes it, and then bSortAscending picks the direction.
            string orderBy = Deals.Fields.ESTIMATED_CLOSE_DATE + " DESC";
            if (sort == ContactsPrefs.SortByFollowupOption.AlarmDate)
                orderBy = Deals.Fields.ALARM_TIME + (bSortAscending ? " ASC" : " DESC");
            data = GetRecords(sFields, selection, selectionArgs.ToArray(), orderBy, null);
            // A result with no rows is disposed and replaced by null, so callers test for null
            // rather than an empty table.
            if (data != null && data.Rows.Count <= 0)
            {
                data.Dispose();
                data = null;
            }
            return data;
        }
        public string GetJoinStage()
        {
            // The leading space lets callers append this after a FROM clause; the result is LEFT
            // JOIN deals_stages ON (deals.stage=deals_stages._id), which keeps deals whose stage
            // has no row, with the stage columns null.
            return " LEFT JOIN " + DealStages.TABLE_NAME + " ON (" + GetTableName() + "." + Deals.Fields.STAGE + "=" + DealStages.TABLE_NAME + "." + DealStages.Fields.ID + ")";
        }
        public string GetPrivateField() { return Fields.PRIVATE; }
    }
}
