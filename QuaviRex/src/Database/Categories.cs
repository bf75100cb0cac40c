/*
 * Stores categories in the categories table and converts their colors. Each category row holds a
 * name, flags saying which record types (contacts, events, tasks, memos, expenses, history) may
 * use it, a palette index into Colors and a hex color string. The overrides supply the table name,
 * field list and special columns to BaseTable, and the instance methods query, insert, restore,
 * deduplicate and repair rows through the inherited GetRecords, AddRecord, UpdateRecords and
 * transaction calls. Static helpers convert between Color values, blue-green-red hex strings and
 * packed integers, and compare and merge semicolon-separated category lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Linq;
using System.Windows.Media;
using System.Windows;


namespace QuaviRex.Database
{
    /// <summary>
    /// Table wrapper built from an open DbConnection and the owning Database, both handed straight
    /// to BaseTable.
    /// </summary>
    public class Categories : BaseTable
    {
        /// <summary>
        /// Boolean columns such as isTask and clxdeleted hold 0 or 1 and are read back as long.
        /// colorIndex defaults to -1, which is outside Colors, so color lookups for such rows fall
        /// back to the hex string in color; rows inserted by this class set both. The column order
        /// here differs from Fields.ALL_FIELDS, and the COL_* positions follow ALL_FIELDS, not this
        /// statement.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS categories(autoid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, "
            + "clxcategory TEXT DEFAULT '', color TEXT DEFAULT '', modifiedPC INTEGER DEFAULT 0, modifiedHH INTEGER DEFAULT 0, clxdeleted INTEGER DEFAULT 0, "
            + "isTask INTEGER DEFAULT 0, isMemo INTEGER DEFAULT 0, isCalendar INTEGER DEFAULT 0, isContact INTEGER DEFAULT 0, accountName TEXT, accountType TEXT, specialCode INTEGER DEFAULT 0, "
            + "colorIndex INTEGER DEFAULT -1, accountCalendarId INTEGER DEFAULT 0,isExpense INTEGER DEFAULT 0, ringtoneID INTEGER DEFAULT 0, isHistory INTEGER DEFAULT 0, private INTEGER DEFAULT 0, "
            + "wirelessID TEXT DEFAULT '', eventAlarmID TEXT DEFAULT '', taskAlarmID TEXT DEFAULT '', createDate INTEGER DEFAULT 0, hideCategory INTEGER DEFAULT 0)";

        public const string TABLE_NAME = "categories";
        /// <summary>
        /// Same value that GetRecordType returns.
        /// </summary>
        public const RecordType Type = RecordType.Category;

        public const int DEFAULT_COLORINDEX_NOCATEGORY = 10;

        public enum SpecialCode
        {
            None = 0,
            AllCategories = 90,
            Unfiled = 100
        }

        public static readonly System.Windows.Media.Color[] ColorsOriginal = new System.Windows.Media.Color[]
        {
            System.Windows.Media.Color.FromRgb((byte)236, (byte)147, (byte)150),
            System.Windows.Media.Color.FromRgb((byte)246, (byte)178, (byte)128),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)218, (byte)125),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)250, (byte)135), //Light Yellow
            System.Windows.Media.Color.FromRgb((byte)166, (byte)221, (byte)158),
            System.Windows.Media.Color.FromRgb((byte)156, (byte)221, (byte)200),
            System.Windows.Media.Color.FromRgb((byte)194, (byte)207, (byte)165), //Olive green
            System.Windows.Media.Color.FromRgb((byte)151, (byte)179, (byte)221),
            System.Windows.Media.Color.FromRgb((byte)176, (byte)156, (byte)221),
            System.Windows.Media.Color.FromRgb((byte)214, (byte)170, (byte)191),
            System.Windows.Media.Color.FromRgb((byte)214, (byte)217, (byte)228), //Dark Steel
            System.Windows.Media.Color.FromRgb((byte)95, (byte)109, (byte)138), //Steel
            System.Windows.Media.Color.FromRgb((byte)188, (byte)188, (byte)188), //Gray
            System.Windows.Media.Color.FromRgb((byte)101, (byte)101, (byte)101), //Dark gray
            System.Windows.Media.Color.FromRgb((byte)49, (byte)49, (byte)49), //Black
            System.Windows.Media.Color.FromRgb((byte)192, (byte)32, (byte)42),
            System.Windows.Media.Color.FromRgb((byte)203, (byte)91, (byte)16),
            System.Windows.Media.Color.FromRgb((byte)193, (byte)146, (byte)34),
            System.Windows.Media.Color.FromRgb((byte)181, (byte)176, (byte)0),
            System.Windows.Media.Color.FromRgb((byte)61, (byte)147, (byte)51),
            System.Windows.Media.Color.FromRgb((byte)53, (byte)150, (byte)119),
            System.Windows.Media.Color.FromRgb((byte)114, (byte)131, (byte)71),
            System.Windows.Media.Color.FromRgb((byte)46, (byte)90, (byte)161),
            System.Windows.Media.Color.FromRgb((byte)92, (byte)62, (byte)161),
            System.Windows.Media.Color.FromRgb((byte)147, (byte)67, (byte)108),
        };

        /// <summary>
        /// Palette addressed by the colorIndex column: GetColorName, ToColor, GetCategoryColor and
        /// CreateCategory all index it, so reordering or removing entries changes the color of
        /// every stored category that points at them. It has 25 entries, indexes 0 to 24, matching
        /// the cases in GetColorName.
        /// </summary>
        public static readonly System.Windows.Media.Color[] Colors = new System.Windows.Media.Color[]
        {
            //https://material.io/design/color/the-color-system.html#tools-for-picking-colors
            System.Windows.Media.Color.FromRgb((byte)239, (byte)154, (byte)154),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)171, (byte)145),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)204, (byte)128),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)245, (byte)157), //Light Yellow
            System.Windows.Media.Color.FromRgb((byte)165, (byte)214, (byte)167),
            System.Windows.Media.Color.FromRgb((byte)128, (byte)203, (byte)196),
            System.Windows.Media.Color.FromRgb((byte)197, (byte)225, (byte)165), //Green
            System.Windows.Media.Color.FromRgb((byte)159, (byte)168, (byte)218), //Blue
            System.Windows.Media.Color.FromRgb((byte)179, (byte)157, (byte)219), //Purple
            System.Windows.Media.Color.FromRgb((byte)244, (byte)143, (byte)177), //Pink
            System.Windows.Media.Color.FromRgb((byte)208, (byte)208, (byte)208), //Gray, no change
            System.Windows.Media.Color.FromRgb((byte)176, (byte)190, (byte)197), //Blue Gray
            System.Windows.Media.Color.FromRgb((byte)189, (byte)189, (byte)189), //Gray, no change
            System.Windows.Media.Color.FromRgb((byte)158, (byte)158, (byte)158), //Gray
            System.Windows.Media.Color.FromRgb((byte)66, (byte)66, (byte)66), //Black
            System.Windows.Media.Color.FromRgb((byte)239, (byte)83, (byte)80),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)112, (byte)67),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)167, (byte)38),
            System.Windows.Media.Color.FromRgb((byte)255, (byte)238, (byte)88),
            System.Windows.Media.Color.FromRgb((byte)102, (byte)187, (byte)106),
            System.Windows.Media.Color.FromRgb((byte)38, (byte)166, (byte)154), //Teal
            System.Windows.Media.Color.FromRgb((byte)104, (byte)159, (byte)56), //Olive
            System.Windows.Media.Color.FromRgb((byte)63, (byte)81, (byte)181), //Blue
            System.Windows.Media.Color.FromRgb((byte)103, (byte)58, (byte)183), //Purple
            System.Windows.Media.Color.FromRgb((byte)136, (byte)14, (byte)79), //Maroon
        };

        /// <summary>
        /// Returns the localized display name for a palette slot by passing a fixed resource key to
        /// App.GetString; indexes below 0 or at or past Colors.Length give null. Example: 3 gives
        /// the string for ColorYellow, 25 gives null. A new palette entry needs a matching case
        /// here, or its name comes back null.
        /// </summary>
        public static string GetColorName(int iIndex)
        {
            if (iIndex < 0)
                return null;
            if (iIndex >= Colors.Length)
                return null;

            string sColorName = null;
            switch (iIndex)
            {
                case 0:
                    sColorName = App.GetString("ColorRed");
                    break;
                case 1:
                    sColorName = App.GetString("ColorOrange");
                    break;
                case 2:
                    sColorName = App.GetString("ColorPeach");
                    break;
                case 3:
                    sColorName = App.GetString("ColorYellow");
                    break;
                case 4: 
                    sColorName = App.GetString("ColorGreen");
                    break;
                case 5:
                    sColorName = App.GetString("ColorTeal");
                    break;
                case 6:
                    sColorName = App.GetString("ColorOlive");
                    break;
                case 7:
                    sColorName = App.GetString("ColorBlue");
                    break;
                case 8:
                    sColorName = App.GetString("ColorPurple");
                    break;
                case 9:
                    sColorName = App.GetString("ColorMaroon");
                    break;
                case 10:
                    sColorName = App.GetString("ColorSteel");
                    break;
                case 11:
                    sColorName = App.GetString("ColorDarkSteel");
                    break;
                case 12:
                    sColorName = App.GetString("ColorGray");
                    break;
                case 13:
                    sColorName = App.GetString("ColorDarkGray");
                    break;
                case 14:
                    sColorName = App.GetString("ColorBlack");
                    break;
                case 15:
                    sColorName = App.GetString("ColorDarkRed");
                    break;
                case 16:
                    sColorName = App.GetString("ColorDarkOrange");
                    break;
                case 17:
                    sColorName = App.GetString("ColorDarkPeach");
                    break;
                case 18:
                    sColorName = App.GetString("ColorDarkYellow");
                    break;
                case 19:
                    sColorName = App.GetString("ColorDarkGreen");
                    break;
                case 20:
                    sColorName = App.GetString("ColorDarkTeal");
                    break;
                case 21:
                    sColorName = App.GetString("ColorDarkOlive");
                    break;
                case 22:
                    sColorName = App.GetString("ColorDarkBlue");
                    break;
                case 23:
                    sColorName = App.GetString("ColorDarkPurple");
                    break;
                case 24:
                    sColorName = App.GetString("ColorDarkMaroon");
                    break;
            }
            return sColorName;
        }

        // Constructor
        public Categories(DbConnection dbConnection, Database db)
            : base(dbConnection, db)
        {
        }

        /// <summary>
        /// Log tag for the Log.d calls in this class, also returned by GetTag.
        /// </summary>
        private const string TAG = "Categories";


        /// <summary>
        /// Column names for building selections and key-value maps, plus COL_* positions for
        /// reading DataRow values by index.
        /// </summary>
        public class Fields
        {
            public const string ID = "autoid";
            public const string CATEGORY = "clxcategory";
            public const string COLOR = "color";
            public const string MODIFIED_PC = "modifiedPC";
            public const string MODIFIED_HH = "modifiedHH";
            /// <summary>
            /// Mark-delete flag column; RestoreDeletedRecords selects rows where it is 1 and sets
            /// it back to 0, and GetDeletedField exposes it to the base class.
            /// </summary>
            public const string SELLAZA_DELETED = "clxdeleted";

            public const string IS_TASK = "isTask";
            public const string IS_MEMO = "isMemo";
            public const string IS_CALENDAR = "isCalendar";
            public const string IS_CONTACT = "isContact";
            public const string IS_EXPENSE = "isExpense";
            public const string IS_HISTORY = "isHistory";
            public const string ACCOUNT_NAME = "accountName";
            public const string ACCOUNT_TYPE = "accountType";
            public const string SPECIALCODE = "specialCode";
            public const string COLORINDEX = "colorIndex";

            public const string ACCOUNT_CALENDAR_ID = "accountCalendarId";
            public const string RINGTONEID = "ringtoneID";
            public const string PRIVATE = "private";

            public const string WIRELESSID = "wirelessID";
            public const string EVENT_ALARM_ID = "eventAlarmID";
            public const string TASK_ALARM_ID = "taskAlarmID";
            public const string CREATEDATE = "createDate";
            public const string HIDE_CATEGORY = "hideCategory";

            /// <summary>
            /// Each COL_* value must equal its name's position in ALL_FIELDS below; a new column is
            /// appended there and given the next number, 23.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_CATEGORY = 1;
            public const short COL_COLOR = 2;
            public const short COL_ACCOUNTNAME = 3;
            public const short COL_ACCOUNTTYPE = 4;
            public const short COL_SPECIALCODE = 5;
            public const short COL_COLORINDEX = 6;
            public const short COL_MODIFIEDPC = 7;
            public const short COL_MODIFIEDHH = 8;
            public const short COL_ACCOUNTCALENDARID = 9;
            public const short COL_IS_CONTACT = 10;
            public const short COL_IS_CALENDAR = 11;
            public const short COL_IS_TASK = 12;
            public const short COL_IS_MEMO = 13;
            public const short COL_IS_EXPENSE = 14;
            public const short COL_RINGTONEID = 15;
            public const short COL_IS_HISTORY = 16;
            public const short COL_PRIVATE = 17;
            public const short COL_WIRELESSID = 18;
            public const short COL_EVENT_ALARM_ID = 19;
            public const short COL_TASK_ALARM_ID = 20;
            public const short COL_CREATEDATE = 21;
            public const short COL_HIDE_CATEGORY = 22;

            /// <summary>
            /// The order must match the COL_* constants, because rows are read by position.
            /// </summary>
            public static readonly string[] ALL_FIELDS = new string[]
            {
                ID,
                CATEGORY,
                COLOR,
                ACCOUNT_NAME,
                ACCOUNT_TYPE,
                SPECIALCODE,
                COLORINDEX,
                MODIFIED_PC,
                MODIFIED_HH,
                ACCOUNT_CALENDAR_ID,
                IS_CONTACT,
                IS_CALENDAR,
                IS_TASK,
                IS_MEMO,
                IS_EXPENSE,
                RINGTONEID,
                IS_HISTORY,
                PRIVATE,
                WIRELESSID,
                EVENT_ALARM_ID,
                TASK_ALARM_ID,
                CREATEDATE,
                HIDE_CATEGORY
            };
        }

        /// <summary>
        /// These overrides describe the table to BaseTable; renaming a column means changing both
        /// Fields and CREATE_TABLE.
        /// </summary>
        public override string GetCreateTable() { return CREATE_TABLE; }
        public override string GetTableName() { return TABLE_NAME; }
        public override string GetTag() { return TAG; }
        public override string[] GetFields() { return Fields.ALL_FIELDS; }
        public override string GetIDField() { return Fields.ID; }
        public override RecordType GetRecordType() { return RecordType.Category; }
        /// <summary>
        /// Modification time is read from modifiedHH, the column every insert and restore in this
        /// class stamps with ToDateTime(now, true); modifiedPC is not written anywhere in this
        /// class.
        /// </summary>
        public override string GetModifiedField() { return Fields.MODIFIED_HH; }
        public override string GetCreateDateField() { return Fields.CREATEDATE; }
        public override string GetDeletedField() { return Fields.SELLAZA_DELETED; }

        /// <summary>
        /// Inserts iCount categories with random unique names, random palette colors and every
        /// record-type flag set, committing in batches of 100 so a single transaction does not grow
        /// with iCount.
        /// </summary>
        public override void CreateTestRecords(int iCount)
        {
            int i = 0;
            Dictionary<String, Object> kvPairs = new Dictionary<String, Object>();
            HashSet<string> setCategories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            long lTime = ToDateTime(DateTime.Now, true);
            Random random = new Random();
            string sCategoryName;
            int iColorIndex;

            BeginTransaction();

            for (i = 0; i < iCount; i++)
            {
                // At i = 0 this commits the transaction just begun; after that batches close at
                // 100, 200 and so on. For iCount = 250 there are commits at 0, 100 and 200 plus
                // the final one after the loop.
                if (i % 100 == 0)
                {
                    CommitTransaction();
                    BeginTransaction();
                }
                // Names go through NormalizeCategoryName like names from CreateCategory, so
                // generated rows follow the same semicolon rule.
                sCategoryName = NormalizeCategoryName(CreateRandomString(random, 5, 20, true, false).Trim());
                // A name is rejected if it is empty, was already made in this run (compared
                // ignoring case), or is already in the table; i-- makes the loop retry the same
                // slot, so exactly iCount rows are added.
                if (sCategoryName == null || sCategoryName.Length == 0 || setCategories.Contains(sCategoryName) || IsCategory(sCategoryName))
                {
                    i--;
                    continue;
                }
                setCategories.Add(sCategoryName);
                // Same range as GetRandomCategoryColorIndex, since Random.Next excludes its upper
                // bound.
                iColorIndex = random.Next(0, Colors.Length-1);
                // kvPairs is reused across rows and cleared so each insert carries only this row's
                // values.
                kvPairs.Clear();
                kvPairs["clxcategory"] =  sCategoryName;
                kvPairs["colorIndex"] = iColorIndex;
                // Both the index and its hex string are stored, so either lookup path in
                // GetCategoryColor yields the same color.
                kvPairs["color"] = ToColor(Colors[iColorIndex]);
                kvPairs["isContact"] = 1L;
                kvPairs["isCalendar"] = 1L;
                kvPairs["isTask"] = 1L;
                kvPairs["isMemo"] = 1L;
                kvPairs["isExpense"] =  1L;
                kvPairs["isHistory"] = 1L;
                kvPairs["createDate"] = lTime;
                kvPairs["modifiedHH"] = lTime;
                AddRecord(kvPairs);
            }
            CommitTransaction();
        }

        /// <summary>
        /// Resolves a stored color: a valid palette index wins; otherwise a six-character hex
        /// string is read in blue, green, red order; anything else gives Gray. Example: index -1
        /// with ff8000 gives blue 255, green 128, red 0. Non-hex characters make Convert.ToInt32
        /// throw FormatException.
        /// </summary>
        public static Color ToColor(String sColor, int iColorIndex=-1)
        {
            Color color = System.Windows.Media.Colors.Gray;
            byte green = 0;
            byte blue = 0;

            if (iColorIndex >= 0 && iColorIndex < Colors.Length)
                color = Colors[iColorIndex];
            else if (sColor != null && sColor.Length == 6)
            {
                blue = (byte)Convert.ToInt32(sColor.Substring(0, 2), 16);
                green = (byte)Convert.ToInt32(sColor.Substring(2, 2), 16);
                color = System.Windows.Media.Color.FromRgb((byte)Convert.ToInt32(sColor.Substring(4, 2), 16), green, blue);
            }
            return color;
        }

        /// <summary>
        /// Inverse of the string parser above: writes blue, green, red as two lowercase hex digits
        /// each and drops alpha. Example: red 255, green 128, blue 0 gives 0080ff.
        /// </summary>
        public static String ToColor(Color color)
        {
            return (String.Format("{0:X2}", color.B) 
                + String.Format("{0:X2}", color.G) 
                + String.Format("{0:X2}", color.R)).ToLower();
        }

        /// <summary>
        /// Resolves the color exactly as ToColor does, then packs it with ToColorInt(Color).
        /// </summary>
        public static int ToColorInt(String sColor, int iColorIndex = -1)
        {
            return ToColorInt(ToColor(sColor, iColorIndex));
        }

        /// <summary>
        /// Packs blue into the lowest byte, green next and red into the third, with the top byte 0,
        /// on a little-endian machine; alpha is dropped. Example: red 0x12, green 0x34, blue 0x56
        /// gives 0x00123456.
        /// </summary>
        public static int ToColorInt(Color color)
        {
            return BitConverter.ToInt32(new byte[] { color.B, color.G, color.R, 0 }, 0);
        }

        /// <summary>
        /// Unpacks with the default byte order, the inverse of ToColorInt(Color).
        /// </summary>
        public static Color ToColorInt(int iColor)
        {
            return ToColorInt(iColor, false);
        }

        /// <summary>
        /// With bReverse false the lowest byte is blue and the third is red, so 0x00123456 gives
        /// red 0x12, green 0x34, blue 0x56; with bReverse true the lowest byte is read as red,
        /// giving red 0x56 and blue 0x12. The top byte is ignored and FromRgb sets alpha to 255.
        /// </summary>
        public static Color ToColorInt(int iColor, bool bReverse)
        {
            byte[] memberBytes;

            memberBytes = BitConverter.GetBytes(iColor);
            if (bReverse)
                return System.Windows.Media.Color.FromRgb(memberBytes[0], memberBytes[1], memberBytes[2]);
            return System.Windows.Media.Color.FromRgb(memberBytes[2], memberBytes[1], memberBytes[0]);
        }


        /// <summary>
        /// Swaps the four bytes of the low 32 bits, then shifts right by 8, which exchanges the
        /// outer two of the three color bytes. Example: 0x00123456 becomes 0x56341200 after the
        /// swap and 0x00563412 after the shift. 0 and -1 are returned unchanged.
        /// </summary>
        public static long ReverseColorInt(long lColor)
        {
            uint uiColor;

            if (lColor == 0 || lColor == -1)
                return lColor;
            uiColor = (uint)lColor;
            uiColor = (((uiColor & 0x000000FF) << 24) | ((uiColor & 0x0000FF00) << 8) | ((uiColor & 0x00FF0000) >> 8) | ((uiColor & 0xFF000000) >> 24));
            return (uiColor & 0x00000000FFFFFFFF) >> 8;
        }

        /// <summary>
        /// Gives a darker shade for outlines by lowering HSL lightness by 0.25 and clamping at 0.
        /// Example: lightness 0.6 becomes 0.35, while 0.1 becomes 0.
        /// </summary>
        public static Color BorderColor(Color color)
        {
            Utility.ColorHSL colorHsl = null;
            
            colorHsl = Utility.ConvertColor(color);
            colorHsl.l -= 0.25;
            if (colorHsl.l < 0)
                colorHsl.l = 0;
            color = Utility.ConvertColor(colorHsl);
            return color;
        }

        /// <summary>
        /// True when at least one row has this name, ignoring case; a null table counts as no
        /// match.
        /// </summary>
        public bool IsCategory(string sCategoryName)
        {
            bool bIsCategory = false;

            // NOCASE matches case-insensitively for ASCII in SQLite. The name is compared
            // literally, so % and _ are ordinary characters.
            using (DataTable dataTable = GetRecords("clxcategory = ? COLLATE NOCASE", new String[]{sCategoryName}))
            { 
                if (dataTable != null && dataTable.Rows.Count > 0)
                    bIsCategory = true;
            }
            return bIsCategory;
        }

        /// <summary>
        /// Returns the color of the first row named sCategoryName (ignoring case) that is enabled
        /// for recordType; with RecordType.Unknown the first matching row is used whatever its
        /// flags. Record types not handled by the switch never match. With no match the result is a
        /// default Color whose components, alpha included, are all 0, so it draws transparent.
        /// </summary>
        public Color GetCategoryColor(string sCategoryName, RecordType recordType=RecordType.Unknown)
        {
            Color color = new Color();
            bool bFoundColor = false;

            using (DataTable dataTable = GetRecords("clxcategory = ? COLLATE NOCASE", new String[] { sCategoryName }))
            {
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        if ((long)recordType == (long)RecordType.Unknown)
                            bFoundColor = true;
                        if (!bFoundColor)
                        {
                            switch (recordType)
                            {
                                case RecordType.Contact:
                                    bFoundColor = (long)dataRow[Fields.COL_IS_CONTACT] == 1L;
                                    break;
                                case RecordType.Event:
                                    bFoundColor = (long)dataRow[Fields.COL_IS_CALENDAR] == 1L;
                                    break;
                                case RecordType.Task:
                                    bFoundColor = (long)dataRow[Fields.COL_IS_TASK] == 1L;
                                    break;
                                case RecordType.Memo:
                                    bFoundColor = (long)dataRow[Fields.COL_IS_MEMO] == 1L;
                                    break;
                                case RecordType.Expense:
                                    bFoundColor = (long)dataRow[Fields.COL_IS_EXPENSE] == 1L;
                                    break;
                                case RecordType.History:
                                    bFoundColor = (long)dataRow[Fields.COL_IS_HISTORY] == 1L;
                                    break;
                            }
                        }
                        if (bFoundColor)
                        {
                            // A palette index wins over the hex string; colorIndex -1, the column
                            // default, falls through to the stored string, and a null string gives
                            // Gray.
                            long lColorIndex = (long)dataRow[Fields.COL_COLORINDEX];

                            if (lColorIndex >= 0 && lColorIndex < Categories.Colors.Length)
                            {
                                color = Categories.Colors[lColorIndex];
                            }
                            else
                            {
                                color = Categories.ToColor(dataRow[Fields.COL_COLOR] as string);
                            }
                            // Stops at the first qualifying row, so any later rows with the same
                            // name are not considered.
                            break;
                        }
                    }
                }
            }
            return color;
        }

        /// <summary>
        /// Returns a LIKE clause on the category name and its single argument, the text wrapped in
        /// %, so Work matches Homework and Workout. Null or empty text gives a null clause and null
        /// arguments. A % or _ typed in the text acts as a LIKE wildcard.
        /// </summary>
        public static string BuildSearchSelection(string sSearchText, out List<string> listSelectionArgs)
        {
            if (string.IsNullOrEmpty(sSearchText))
            {
                listSelectionArgs = null;
                return null;
            }
            listSelectionArgs = new List<string>();

            string sSelection = null;
            sSelection += Fields.CATEGORY + " LIKE ?";
            listSelectionArgs.Add("%" + sSearchText + "%");
            return sSelection;
        }

        /// <summary>
        /// Keeps one row per name, compared after ToUpper, and deletes the others in one
        /// transaction. The row kept is the first one GetRecords returns for that name. Example:
        /// rows Work (3), WORK (8) and work (12) returned in that order keep 3 and delete 8 and 12.
        /// </summary>
        public void RemoveDuplicates()
        {
            Dictionary<string, List<long>> dictCategories = new Dictionary<string, List<long>>();
            string sCategory = null;
            long lRecordID = 0;
            List<long> listRecordsToDelete = new List<long>();
            int iCount;
            int i;

            using (DataTable dataTable = GetRecords())
            {
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        lRecordID = (long)dataRow[Fields.COL_ID];
                        sCategory = dataRow[Fields.COL_CATEGORY] as string;
                        if (!dictCategories.ContainsKey(sCategory.ToUpper()))
                            dictCategories[sCategory.ToUpper()] = new List<long>();
                        dictCategories[sCategory.ToUpper()].Add(lRecordID);
                    }
                }
            }
            foreach (List<long> listRecordIDs in dictCategories.Values)
            {
                iCount = listRecordIDs.Count;
                for (i = 1; i < iCount; i++)
                    listRecordsToDelete.Add(listRecordIDs[i]);
            }
            if (listRecordsToDelete.Count > 0)
            {
                BeginTransaction();
                foreach (long lRecordToDelete in listRecordsToDelete)
                    DeleteRecord(lRecordToDelete);
                CommitTransaction();
            }
        }


        /// <summary>
        /// Undeletes mark-deleted categories, optionally only those whose modifiedHH is at or after
        /// dtDeleteTimeAndLater, and returns how many rows were updated. Names already present in
        /// the first query, and repeated names among the deleted rows, are skipped so a restore
        /// adds no duplicate names. Returns 0 without touching the table when UseMarkDelete is off.
        /// </summary>
        public override int RestoreDeletedRecords(DateTime dtDeleteTimeAndLater, long lUserID, bool bIncludeUnassigned)
        {
            string sCategory = null;
            HashSet<string> setExistingCategories;
            List<long> listDeletedCategories;
            int iModified = 0;
            string sSelection;
            List<string> listSelectionArgs;


            if (!UseMarkDelete)
                return 0;
            Log.d(TAG, "RestoreDeletedRecords(" + dtDeleteTimeAndLater.ToString() + ")");

            setExistingCategories = new HashSet<string>();
            listDeletedCategories = new List<long>();

            //-- Get the list of existing categories
            using (DataTable dataTable = GetRecords())
            {
                if (dataTable != null)
                { 
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        sCategory = dataRow[Fields.COL_CATEGORY] as string;
                        // Names are keyed in upper case, with null treated as an empty name, so
                        // the check against deleted rows below ignores case.
                        setExistingCategories.Add((sCategory ?? "").ToUpper());
                    }
                }
            }

            //-- Get the list of deleted categories
            sSelection = Fields.SELLAZA_DELETED + "=?";
            listSelectionArgs = new List<string>();
            listSelectionArgs.Add("1");
            // MinValue and MaxValue both mean no time limit; any other value adds a modifiedHH
            // lower bound using the same ToDateTime conversion as the stamps.
            if (dtDeleteTimeAndLater != DateTime.MinValue && dtDeleteTimeAndLater != DateTime.MaxValue)
            { 
                sSelection += " AND " + Fields.MODIFIED_HH + ">=?";
                listSelectionArgs.Add(ToDateTime(dtDeleteTimeAndLater, true).ToString());
            }
            // Newest first, so when several deleted rows share a name, HashSet.Add succeeds only
            // for the most recent one. Example: deleted Home at time 5 and home at time 3, with no
            // live Home, restores only the time-5 row.
            using (DataTable dataTable = GetRecords(null, sSelection, listSelectionArgs.ToArray(), Fields.MODIFIED_HH + " DESC"))
            {
                if (dataTable != null)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        sCategory = dataRow[Fields.COL_CATEGORY] as string;
                        if (setExistingCategories.Add((sCategory ?? "").ToUpper()))
                            listDeletedCategories.Add((long)dataRow[Fields.COL_ID]);
                        else
                            Log.d(TAG, "RestoreDeletedRecords() Skipping duplicate category: " + sCategory);
                    }
                }
            }


            //-- UNDELETE THE CATEGORIES
            iModified = 0;
            if (listDeletedCategories.Count > 0)
            { 
                Dictionary<String, Object> kvPairs = new Dictionary<string, object>();

                // One map serves every update: it clears the delete flag and stamps the same
                // current time on each restored row.
                kvPairs[Fields.SELLAZA_DELETED] = 0L;
                kvPairs[Fields.MODIFIED_HH] = ToDateTime(DateTime.Now, true);
                BeginTransaction();
                foreach (long lRecordID in listDeletedCategories)
                {
                    // Rows are updated one at a time by ID inside a single transaction, and
                    // iModified adds up the counts UpdateRecords reports.
                    iModified += UpdateRecords(Fields.ID + "=?", new String[] { lRecordID.ToString() }, kvPairs);
                }
                CommitTransaction();
            }
            Log.d(TAG, "RestoreDeletedRecords() restored " + iModified + " records");
            return iModified;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so this gives 0 to Colors.Length - 2, that is 0 to
        /// 23 for the 25 colors.
        /// </summary>
        public int GetRandomCategoryColorIndex()
        {
            return (new Random()).Next(0, Colors.Length - 1);
        }

        /// <summary>
        /// Inserts one category enabled for every record type with a random palette color and
        /// returns AddRecord's result; a null, empty or whitespace name returns -1 without touching
        /// the table. The name goes through NormalizeCategoryName but is not trimmed, and no check
        /// is made for an existing name, which IsCategory can do beforehand.
        /// </summary>
        public long CreateCategory(string sCategory)
        {
            if (string.IsNullOrWhiteSpace(sCategory))
                return -1L;
            Dictionary<String, Object> kvPairs = new Dictionary<string, object>();
            System.Windows.Media.Color randomColor;
            DateTime dtNow;
            int iColorIndex = GetRandomCategoryColorIndex();

            randomColor = Colors[iColorIndex];
            dtNow = DateTime.Now;
            kvPairs = new Dictionary<string, object>();
            kvPairs["clxcategory"] = NormalizeCategoryName(sCategory);
            kvPairs["colorIndex"] = iColorIndex;
            kvPairs["color"] = Categories.ToColor(randomColor);
            kvPairs["isContact"] = 1L;
            kvPairs["isCalendar"] = 1L;
            kvPairs["isTask"] = 1L;
            kvPairs["isMemo"] = 1L;
            kvPairs["isExpense"] = 1L;
            kvPairs["isHistory"] = 1L;
            // createDate and modifiedHH come from one DateTime.Now reading, so both columns hold
            // the same value.
            kvPairs["createDate"] = BaseTable.ToDateTime(dtNow, true);
            kvPairs["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
            return AddRecord(kvPairs);
        }

        /// <summary>
        /// Re-enables categories that are switched off for every record type: only rows with all
        /// six flags 0 are changed, and all six are set to 1. Rows with any flag on keep their
        /// settings, and modifiedHH is left as it was.
        /// </summary>
        public void FixDisabledCategoryConduits()
        {
            string sSelection = Fields.IS_CONTACT+ "=? AND " + Categories.Fields.IS_CALENDAR + "=? AND " + Categories.Fields.IS_EXPENSE + "=? AND " + Categories.Fields.IS_HISTORY + "=? AND " + Categories.Fields.IS_MEMO + "=? AND " + Categories.Fields.IS_TASK + "=?";
            // The arguments are text; SQLite converts them to numbers when comparing against the
            // INTEGER columns, so '0' matches 0.
            String[] asSelectionArgs = new String[] { "0", "0", "0", "0", "0", "0" };
            Dictionary<String, Object> kvPairs = new Dictionary<String, object>();
            int iModified = 0;

            kvPairs[Fields.IS_CONTACT] = 1L;
            kvPairs[Fields.IS_CALENDAR] = 1L;
            kvPairs[Fields.IS_EXPENSE] = 1L;
            kvPairs[Fields.IS_HISTORY] = 1L;
            kvPairs[Fields.IS_MEMO] = 1L;
            kvPairs[Fields.IS_TASK] = 1L;
            iModified = UpdateRecords(sSelection, asSelectionArgs, kvPairs);
            Log.d(TAG, "FixDisabledCategoryConduits() updated " + iModified + " categories");

        }


        /// <summary>
        /// Semicolons separate categories in list values, as ToList(..., ';') shows, so one inside
        /// a name is turned into a comma. Example: A;B becomes A,B. Null is returned unchanged.
        /// </summary>
        public static string NormalizeCategoryName(string sName)
        {
            if (sName != null && sName.IndexOf(";") >= 0)
            {
                sName = sName.Replace(";", ",");
            }
            return sName;
        }


        //-- List<String> = ";" separated values list

        /// <summary>
        /// Given a list of multiple Category values (semi-colon separated) determine the categories in the
        /// list that also appear in all other lists and build the "Same" list.  Any category that appears
        /// in one list but not all of them, is added to the Ambiguous list.
        /// </summary>
        public static void FindAmbiguousCategories(List<String> listCategories, out List<string> listSame, out List<string> listAmbiguous)
        {
            Dictionary<string, bool> dictUniqueCategories;
            Dictionary<string, int> dictCategoryCount;
            List<string> listValues;
            Dictionary<string, bool> dictSame;
            int iTotalLists;

            listSame = new List<string>();
            listAmbiguous = new List<string>();
            // Null or empty input leaves both output lists empty but not null.
            if (listCategories == null || listCategories.Count == 0)
                return;

            //-- Find all unique categoires in all lists and count the number of times each one appears in a list
            dictUniqueCategories = new Dictionary<string, bool>();
            dictCategoryCount = new Dictionary<string, int>();
            foreach (string sCategories in listCategories)
            {
                listValues = ToList(sCategories, ';');
                if (listValues != null)
                { 
                    foreach (string sCategory in listValues.Distinct(StringComparer.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrWhiteSpace(sCategory))
                        {
                            // Counts are case-insensitive and are kept per list. A category
                            // repeated inside one list counts only once.
                            dictCategoryCount[sCategory.ToUpper()] = (dictCategoryCount.ContainsKey(sCategory.ToUpper()) ? dictCategoryCount[sCategory.ToUpper()] : 0) + 1;
                            // Keys keep the original spelling, so Work and work can both be stored
                            // here; the loop below reports each name once, in whichever spelling
                            // it reaches first.
                            dictUniqueCategories[sCategory] = true;
                        }
                    }
                }
            }


            //-- For each unique category, see if it appeared in all lists and add it to the list of same or ambiguous categories
            dictSame = new Dictionary<string, bool>();
            // The total counts every input entry, including null or empty strings, so a single
            // empty entry makes every category ambiguous. Example: Work;Home, work and Work;Travel
            // give WORK 3 of 3, so Work goes to Same while Home and Travel go to Ambiguous.
            iTotalLists = listCategories.Count;
            foreach (string sCategory in dictUniqueCategories.Keys)
            {
                if (!dictSame.ContainsKey(sCategory.ToUpper()))
                {
                    dictSame[sCategory.ToUpper()] = true;
                    if (dictCategoryCount[sCategory.ToUpper()] >= iTotalLists)
                    { 
                        listSame.Add(sCategory);
                    }
                    else
                    { 
                        listAmbiguous.Add(sCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Merges a new semicolon list into an existing one after FindAmbiguousCategories: with no
        /// ambiguous names the new list is used as it is. Otherwise each name in the new list is
        /// kept unless it is ambiguous and missing from the existing list, and names only in the
        /// existing list are dropped. Example: existing Work;Home, new Work;Travel;Home and
        /// ambiguous Travel and Home keep Work and Home and drop Travel.
        /// </summary>
        public static string UpdateCategoryList(string sExisting, string sNew, List<String> listAmbiguous)
        {
            string sUpdated = null;

            if (listAmbiguous != null && listAmbiguous.Count > 0)
            {
                //-- Descide how to rebuild the category list using the existing & new
                //-- Usually the most conservative approach includes only what's in both lists
                //-- but clears any categories that are not in one list or the other
                List<string> listUpdated = new List<string>();
                List<String> listExisting = ToList(sExisting, ';');
                List<String> listNew = ToList(sNew, ';');
                Dictionary<string, bool> dictExisting = new Dictionary<string, bool>();
                Dictionary<string, bool> dictAmbiguous;
                if (listExisting != null && listExisting.Count > 0)
                {
                    foreach (string sCategory in listExisting)
                    {
                        if (!string.IsNullOrWhiteSpace(sCategory))
                            dictExisting[sCategory.ToUpper()] = true;
                    }
                }
                dictAmbiguous = new Dictionary<string, bool>();
                if (listAmbiguous != null && listAmbiguous.Count > 0)
                {
                    foreach (string sCategory in listAmbiguous)
                    {
                        if (!string.IsNullOrWhiteSpace(sCategory))
                            dictAmbiguous[sCategory.ToUpper()] = true;
                    }
                }
                if (listNew != null && listNew.Count > 0)
                {
                    foreach (string sCategory in listNew)
                    {
                        if (!string.IsNullOrWhiteSpace(sCategory))
                        {
                            // Compared in upper case, so case differences between the lists do not
                            // matter; the new list's spelling is the one kept.
                            if (dictAmbiguous.ContainsKey(sCategory.ToUpper()))
                            {
                                if (dictExisting.ContainsKey(sCategory.ToUpper()))
                                    listUpdated.Add(sCategory);
                            }
                            else
                            {
                                listUpdated.Add(sCategory);
                            }
                        }
                    }
                }
                sUpdated = NormalizeList(listUpdated);// Build the list back as a semi-colon separated values list.
            }
            else
            {
                // Only the new list is passed to NormalizeList; the existing value is not
                // consulted.
                sUpdated = NormalizeList(sNew);
            }
            return sUpdated;
        }

    }
}
