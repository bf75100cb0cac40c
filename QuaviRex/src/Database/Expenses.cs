/*
 * Defines the expense table: its column names, their positions in a row read with ALL_FIELDS, the
 * create statement, and the overrides and interface methods through which the base class and
 * callers learn which columns hold categories, users, contacts, the private flag, the modified
 * stamp and the deleted flag. Static helpers sit beside these: BuildSearchSelection turns search
 * text and a category filter into a parameterised WHERE fragment with its argument list, the
 * GetFormattedCurrency overloads render amounts as current-culture currency text with or without
 * the symbol, and CurrencyToDecimal parses such text back. The helpers keep no state and can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;

namespace QuaviRex.Database
{
    /// <summary>
    /// Expense records: category, user, contact-link and private-flag columns are exposed through
    /// the interfaces it implements.
    /// </summary>
    public class Expenses : BaseTable, ICategoryFields, IUserIDField, IContactLinkFields, IPrivateField
    {
        #region Constants

        private const String TAG = "Expenses";

        /// <summary>Positions in a row read with ALL_FIELDS, under the names the record copy uses.</summary>
        public enum FieldIndex
        {
            /// <summary>
            /// layoutname reads the vendor column and Category reads multiCategory rather than
            /// clxcategory, so values taken through these names come from those columns.
            /// </summary>
            layoutname = Fields.COL_VENDOR,
            Category = Fields.COL_MULTICATEGORY,
            ExpenseType = Fields.COL_TYPE,
            Amount = Fields.COL_AMOUNT,
            Currency = Fields.COL_CURRENCY,
            Payment = Fields.COL_PAYMENT,
            Date = Fields.COL_DATETIME,
            Private = Fields.COL_PRIVATE,
            LinkedName = Fields.COL_MULTICONTACTNAMES,
            LinkedID = Fields.COL_MULTICONTACTIDS,
            Location = Fields.COL_LOCATION,
            Notes = Fields.COL_NOTE,
        }

        public class Fields
        {
            /// <summary>
            /// The primary key is autoid, not the id column; GetIDField returns this one.
            /// </summary>
            public const String ID = "autoid";
            public const String UNUSED_ID2 = "id";
            public const String UNUSED_EXTERNAL_ID = "externalId";
            public const String CATEGORY = "clxcategory";
            public const String MULTICATEGORY = "multiCategory";
            public const String RECORD_TYPE = "recordType";
            public const String MODIFIED_PC = "modifiedPC";
            public const String MODIFIED_HH = "modifiedHH";
            public const String PRIVATE = "private";
            public const String AMOUNT = "amount";
            public const String NOTE = "note";
            public const String DATETIME = "datetime";
            public const String TYPE = "type";
            public const String PAYMENT = "payment";
            public const String CURRENCY = "currency";
            public const String LOCATION = "location";
            public const String VENDOR = "vendor";
            public const String MULTICONTACTIDS = "multiContactIds";
            public const String MULTICONTACTNAMES = "multiContactNames";
            public const String WIRELESSID = "wirelessID";
            public const String TYPESTRING = "typeString";
            public const String LOCATION_LONGITUDE = "locLong";
            public const String LOCATION_LATITUDE = "locLat";
            public const String LOCATION_NAME = "locName";
            public const String LOCATION_COMPANY = "locCompany";
            public const String LOCATION_STREET = "locStreet";
            public const String LOCATION_CITY = "locCity";
            public const String LOCATION_STATE = "locState";
            public const String LOCATION_ZIP = "locZip";
            public const String LOCATION_COUNTRY = "locCountry";
            public const String LOCATION_MAPTYPE = "locMapType";
            public const String LOCATION_MAPFILE = "locMapFile";
            public const String LOCATION_MAPFILE_OTHER = "locMapFileOther";
            public const String HASATTACHMENT = "hasAttachment";
            public const String CREATEDATE = "createDate";
            public const String USERID = "userID";
            /// <summary>
            /// This is the column GetDeletedField reports; like id, externalId and recordType it
            /// has no place in ALL_FIELDS, so reads through GetFields do not return it.
            /// </summary>
            public const String SELLAZA_DELETED = "clxdeleted";
            public const String MULTIUSERID  = "multiUserID";

            /// <summary>
            /// Ordinals index into ALL_FIELDS, which skips id, externalId, recordType and
            /// clxdeleted, so these do not match the physical table column order.
            /// </summary>
            public const Int16 COL_ID = 0;
            //externalId

            public const Int16 COL_CATEGORY = 1;
            public const Int16 COL_MULTICATEGORY = 2;
            public const Int16 COL_MODIFIED_PC = 3;
            public const Int16 COL_MODIFIED_HH = 4;
            //record_type
            public const Int16 COL_PRIVATE = 5;

            public const Int16 COL_AMOUNT = 6;
            public const Int16 COL_NOTE = 7;
            public const Int16 COL_DATETIME = 8;
            public const Int16 COL_TYPE = 9;
            public const Int16 COL_PAYMENT = 10;
            public const Int16 COL_CURRENCY = 11;
            public const Int16 COL_LOCATION = 12;
            public const Int16 COL_VENDOR = 13;
            public const Int16 COL_MULTICONTACTIDS = 14;
            public const Int16 COL_MULTICONTACTNAMES = 15;
            public const Int16 COL_WIRELESSID = 16;
            public const Int16 COL_TYPESTRING = 17;
            public const Int16 COL_LOCATION_LONGITUDE = 18;
            public const Int16 COL_LOCATION_LATITUDE = 19;
            public const Int16 COL_LOCATION_NAME = 20;
            public const Int16 COL_LOCATION_COMPANY = 21;
            public const Int16 COL_LOCATION_STREET = 22;
            public const Int16 COL_LOCATION_CITY = 23;
            public const Int16 COL_LOCATION_STATE = 24;
            public const Int16 COL_LOCATION_ZIP = 25;
            public const Int16 COL_LOCATION_COUNTRY = 26;
            public const Int16 COL_LOCATION_MAPTYPE = 27;
            public const Int16 COL_LOCATION_MAPFILE = 28;
            public const Int16 COL_LOCATION_MAPFILE_OTHER = 29;
            public const Int16 COL_HASATTACHMENT = 30;
            public const Int16 COL_CREATEDATE = 31;
            public const Int16 COL_USERID = 32;
            //clxdeleted
            public const Int16 COL_MULTIUSERID = 33;

            /// <summary>
            /// Order here defines the COL_ ordinals above; inserting a field shifts every later
            /// ordinal.
            /// </summary>
            public static readonly String[] ALL_FIELDS = new String[]
            {
            ID,
            CATEGORY, MULTICATEGORY, MODIFIED_PC, MODIFIED_HH, PRIVATE, AMOUNT, NOTE, DATETIME, TYPE, PAYMENT, CURRENCY, LOCATION,
                VENDOR, MULTICONTACTIDS, MULTICONTACTNAMES, WIRELESSID, TYPESTRING, LOCATION_LONGITUDE, LOCATION_LATITUDE,
                LOCATION_NAME, LOCATION_COMPANY, LOCATION_STREET, LOCATION_CITY, LOCATION_STATE,
                LOCATION_ZIP, LOCATION_COUNTRY, LOCATION_MAPTYPE, LOCATION_MAPFILE, LOCATION_MAPFILE_OTHER,
                HASATTACHMENT, CREATEDATE, USERID, MULTIUSERID,
            };
        } // class Fields

        /// <summary>
        /// Defaults fill every column an insert leaves out, e.g. recordType 6, numbers 0 and text
        /// ''. amount and datetime are INTEGER, while the two coordinates are REAL.
        /// </summary>
        public const String CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS expenses (" +
            "autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT" +
            ", id TEXT" +
            ", externalId TEXT" +
            ", clxcategory TEXT DEFAULT ''" +
            ", multiCategory TEXT DEFAULT ''" +
            ", recordType INTEGER DEFAULT 6" +
            ", modifiedPC INTEGER DEFAULT 0" +
            ", modifiedHH INTEGER DEFAULT 0" +
            ", private INTEGER DEFAULT 0" +
            ", amount INTEGER DEFAULT 0" +
            ", note TEXT DEFAULT ''" +
            ", datetime INTEGER DEFAULT 0" +
            ", type INTEGER DEFAULT 0" +
            ", payment INTEGER DEFAULT 0" +
            ", currency INTEGER DEFAULT 0" +
            ", location TEXT DEFAULT ''" +
            ", vendor TEXT DEFAULT ''" +
            ", multiContactIds TEXT DEFAULT ''" +
            ", multiContactNames TEXT DEFAULT ''" +
            ", wirelessID TEXT DEFAULT ''" +
            ", typeString TEXT DEFAULT ''" +
            ", locLong REAL DEFAULT 0" +
            ", locLat REAL DEFAULT 0" +
            ", locName TEXT DEFAULT ''" +
            ", locCompany TEXT DEFAULT ''" +
            ", locStreet TEXT DEFAULT ''" +
            ", locCity TEXT DEFAULT ''" +
            ", locState TEXT DEFAULT ''" +
            ", locZip TEXT DEFAULT ''" +
            ", locCountry TEXT DEFAULT ''" +
            ", locMapType INTEGER DEFAULT 0" +
            ", locMapFile TEXT DEFAULT ''" +
            ", locMapFileOther TEXT DEFAULT ''" +
            ", hasAttachment INTEGER DEFAULT 0" +
            ", createDate INTEGER DEFAULT 0" +
            ", userID INTEGER DEFAULT 0" +
            ", clxdeleted INTEGER DEFAULT 0" +
            ", multiUserID TEXT DEFAULT ''" +
            ")";

        public const String TABLE_NAME = "expenses";
        /// <summary>
        /// The constant and GetRecordType below both give Expense, so either can be used to tag
        /// rows of this table.
        /// </summary>
        public const RecordType Type = RecordType.Expense;
        #endregion Constants

        #region PureVirtual Function Implementations

        public override String GetCreateTable()
        {
            return CREATE_TABLE;
        }

        public override String GetTableName()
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
            return RecordType.Expense;
        }

        /// <summary>
        /// The handheld modified column is the one reported as the change stamp.
        /// </summary>
        public override string GetModifiedField()
        {
            return Fields.MODIFIED_HH;
        }

        /// <summary>
        /// Returns null if no column used
        /// </summary> 
        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            return Fields.SELLAZA_DELETED;
        }

        #endregion PureVirtual Function Implementations

        #region Construction

        /// <summary>
        /// Only hands the connection and database to the base class; the class keeps no state of
        /// its own.
        /// </summary>
        public Expenses(DbConnection dbConnection, Database db) : base (dbConnection, db)
        {
        }
        #endregion Construction
        #region High Level Functions

        /// <summary>
        /// Returns a WHERE fragment with ? placeholders and fills listSelectionArgs in the same
        /// order; returns null with null args when the search text is null or empty, so callers
        /// must handle both.
        /// </summary>
        static public string BuildSearchSelection(Prefs.ExpensePrefs.SearchFieldOption searchFieldOption, String sSearchText, out List<String> listSelectionArgs, string[] sCategoryFilter)
        {
            if (String.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }

            // sSelection starts as null, and C# concatenation treats null as empty, so the first
            // += yields plain "vendor LIKE ?" with nothing in front.
            String sSelection = null;
            listSelectionArgs = new List<string>();

                // Vendor and contact names are always searched; notes are added only for the
                // SubjectNotes option.
                sSelection += Fields.VENDOR + " LIKE ?";
                listSelectionArgs.Add("%" + sSearchText + "%");

                sSelection += " OR " + Fields.MULTICONTACTNAMES + " LIKE ?";
                // The pattern is wrapped in semicolons, so it only matches when the stored names
                // value has them at its start and end.
                listSelectionArgs.Add(";%" + sSearchText + "%;");

                // Only SubjectNotes adds a third term; e.g. SubjectNotes with "tax" gives "vendor
                // LIKE ? OR multiContactNames LIKE ? OR note LIKE ?" with args "%tax%", ";%tax%;",
                // "%tax%". Any other option keeps the first two.
                switch (searchFieldOption)
                {
                    case Prefs.ExpensePrefs.SearchFieldOption.SubjectNotes:
                        sSelection += " OR " + Fields.NOTE + " LIKE ?";
                        listSelectionArgs.Add("%" + sSearchText + "%");
                        break;

                    default:
                        break;
                }

            // Text terms are parenthesised before the AND, so the category clause applies to every
            // OR branch.
            if (sCategoryFilter != null && sCategoryFilter.Length > 0)
            {
                // Example: text "tax" with filter {"Work", "-"} gives "(vendor LIKE ? OR
                // multiContactNames LIKE ?) AND (multiCategory LIKE ? OR length(multiCategory)=0)"
                // with args "%tax%", ";%tax%;", "%;Work;%".
                sSelection = "(" + sSelection + ") AND (";

                String s = "";

                // Categories are joined by OR, so a row matches when it carries any listed
                // category; a null or empty array skips the whole clause and the search is by text
                // alone.
                foreach (String sCategory in sCategoryFilter)
                {
                    if (s.Length > 0)
                    {
                        s = s + " OR ";
                    }

                    // "-" means uncategorised: matches rows whose category list is empty, with no
                    // argument added.
                    if (sCategory.Equals("-"))
                        s = s + "length(" + Fields.MULTICATEGORY + ")=0";
                    else
                    {
                        s = s + Fields.MULTICATEGORY + " LIKE ?";
                        // Each category is matched between semicolons, e.g. "Work" becomes
                        // "%;Work;%", so it doesn't match "Workshop".
                        listSelectionArgs.Add("%;" + sCategory + ";%");
                    }
                }
                sSelection = sSelection + s;
                sSelection = sSelection + ")"; ;
            }
            // Each "?" was added together with exactly one argument, in the same order, and "-"
            // adds neither, so the argument count always equals the placeholder count.
            return sSelection;
        } // BuildSearchSelection(

        /// <summary>
        /// If the text doesn't parse as a decimal it is returned unformatted, apart from symbol
        /// stripping.
        /// </summary>
        static public string GetFormattedCurrency(String sAmount, bool bIncludeSymbol = false)
        {

            decimal dAmount;
            dAmount = default(decimal);

            // TryParse without a style uses NumberStyles.Number in the current culture, so text
            // that already holds a currency symbol fails to parse and keeps its form; only the
            // symbol stripping below then applies.
            if (decimal.TryParse(sAmount, out dAmount))
            {
                // "C" uses the current culture's currency pattern and its default decimal count,
                // e.g. "1234.5" gives "$1,234.50" in a US culture.
                sAmount = dAmount.ToString("C");
            }

            if (!bIncludeSymbol)
            {
                String cs = NumberFormatInfo.CurrentInfo.CurrencySymbol;

                // Removes the current culture's symbol and surrounding spaces, e.g. "$1,234.50"
                // becomes "1,234.50".
                sAmount = sAmount.Replace(cs, "");

                // Trim drops the space some cultures put between symbol and number, which would
                // otherwise be left at one end.
                sAmount = sAmount.Trim();
            }

            return sAmount;
        }

        /// <summary>
        /// Same symbol stripping as the string overload, but the amount is already numeric, so it
        /// is always formatted.
        /// </summary>
        static public string GetFormattedCurrency(decimal amount, bool bIncludeSymbol = false, bool bIncludeDecimal = true)
        {

            // "C0" rounds to whole units, e.g. 12.60 gives "$13" in a dollar culture.
            String sAmount = bIncludeDecimal ? amount.ToString("C") : amount.ToString("C0");

            if (!bIncludeSymbol)
            {
                String cs = NumberFormatInfo.CurrentInfo.CurrencySymbol;

                sAmount = sAmount.Replace(cs, "");

                sAmount = sAmount.Trim();
            }

            return sAmount;
        }

        /// <summary>
        /// lAmount is in minor units scaled by lDigits, e.g. 12345 with 2 digits gives "123.45";
        /// the symbol is prefixed with no space.
        /// </summary>
        static public string GetFormattedCurrency(String sSymbol, long lDigits, long lAmount)
        {
            string sAmount = null;

            // Zero or negative lDigits takes the else branch and prints whole units with group
            // separators, e.g. 12345 gives "12,345" in a US culture.
            if (lDigits > 0)
            {
                double v = lAmount;

                // Divides through a double, so very large amounts can lose precision.
                v = v / Math.Pow(10.0, lDigits);

                // Builds e.g. "N2", so the output shows exactly lDigits decimals with group
                // separators: 1234567 with 2 digits gives "12,345.67" in a US culture.
                string sFormat = "N" + lDigits.ToString();

                sAmount = v.ToString(sFormat);
            }
            else
                sAmount = lAmount.ToString("N0");


            // A null or empty symbol leaves the number bare; otherwise "$" with the value above
            // gives "$12,345.67".
            if (sSymbol != null && sSymbol.Length > 0)
            {
                sAmount = sSymbol + sAmount; ;

            }


            return sAmount;
        }

        /// <summary>
        /// Accepts symbol, thousands separators and either leading or trailing sign in the current
        /// culture; throws on text it can't parse.
        /// </summary>
        static public decimal CurrencyToDecimal(String sValue)
        {
            decimal dValue;
            NumberStyles styles;

            // Without AllowParentheses or AllowExponent, "(12.50)" and "1E3" do not parse;
            // "$1,234.50" gives 1234.50 and "12.50-" gives -12.50 in a US culture.
            styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                      NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                      NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                      NumberStyles.AllowCurrencySymbol;
            // Decimal.Parse throws FormatException for text it cannot read and
            // ArgumentNullException for null, so callers must catch or check first.
            dValue = Decimal.Parse(sValue, styles);
            return dValue;
        }
        #endregion High Level Functions

        #region Database Abstraction

        /// <summary>
        /// Base-class hooks naming the category columns: FieldCategories is the multi-category
        /// list, FieldCategory the single category.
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
        /// These interface methods return the same two columns as the overrides above, so base code
        /// and interface callers see the same category columns.
        /// </summary>
        public string GetCategoryField()
        {
            return Fields.CATEGORY;
        }

        public string GetMultiCategoryField()
        {
            return Fields.MULTICATEGORY;
        }
        
        /// <summary>
        /// userID holds one user as an INTEGER, while multiUserID below is a TEXT column.
        /// </summary>
        public string GetUserIDField()
        {
            return Fields.USERID;
        }

        public string GetMultiUserIDField()
        {
            return Fields.MULTIUSERID;
        }

        /// <summary>
        /// Null reports that expenses have no notify column, the same null convention
        /// GetCreateDateField documents.
        /// </summary>
        public string GetNotifyField()
        {
            return null;
        }


        /// <summary>
        /// Names and ids are separate TEXT columns; BuildSearchSelection searches only the names
        /// column.
        /// </summary>
        public string GetMultiContactNamesField()
        {
            return Fields.MULTICONTACTNAMES;
        }
        public string GetMultiContactIdsField()
        {
            return Fields.MULTICONTACTIDS;
        }

        /// <summary>
        /// The private column is an INTEGER that defaults to 0 when an insert leaves it out.
        /// </summary>
        public string GetPrivateField()
        {
            return Fields.PRIVATE;
        }

       
        #endregion Database Abstraction
    } // class Expenses
}
