/*
 * Manages the priorityStrings table, which holds short priority labels such as A1 or D3 along with
 * a creation stamp. AddDefaults seeds the twelve labels A1 through D3 in one transaction when the
 * table is empty. VerifyDefault puts back any of those labels missing from a table that already
 * has rows, and both paths insert through AddDefault. ParsePriority splits a label into its
 * leading non-digit prefix and its trailing number. GetSortedPriorityList uses it to order the
 * stored labels by prefix first and number second, so B9 sorts before B10.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;

namespace QuaviRex.Database
{
    public class PriorityStrings : BaseTable
    {
        private const string TAG = "PriorityStrings";

        /// <summary>
        /// Rows carry only an autoincrement key, the label text and an integer creation stamp;
        /// there is no modified or deleted column, which is why GetModifiedField and
        /// GetDeletedField return null.
        /// </summary>
        public const string CREATE_TABLE =  "CREATE TABLE IF NOT EXISTS priorityStrings(_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, name TEXT DEFAULT '', createDate INTEGER DEFAULT 0)";
        public const string TABLE_NAME = "priorityStrings";

        public class Fields
        {
            public const string ID = "_id";
            public const string NAME = "name";
            public const string CREATEDATE = "createDate";
            public static readonly string[] ALL_FIELDS = {ID, NAME, CREATEDATE};
            public Fields() { }

            /// <summary>
            /// Ordinals follow the order of ALL_FIELDS; GetSortedPriorityList reads the label by
            /// COL_NAME, so reordering either list means keeping them in step.
            /// </summary>
            public const int COL_ID = 0;
            public const int COL_NAME = 1;
            public const int COL_CREATEDATE = 2;
        }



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

        public override BaseTable.RecordType GetRecordType()
        {
            return BaseTable.RecordType.Unknown;
        }

        public override string GetModifiedField()
        {
            return null;
        }

        public override string GetCreateDateField()
        {
            return Fields.CREATEDATE;
        }

        public override string GetDeletedField()
        {
            return null; 
        }

        public PriorityStrings(DbConnection dbConnection, Database db) : base(dbConnection, db) { }

        public void AddDefaults()
        {
            // Seeding happens only on an empty table; if even one row exists nothing is added
            // here, and VerifyDefault is the path that fills gaps.
            if (GetRecordCount() == 0)
            {
                // The twelve inserts share one transaction so the defaults are committed together.
                BeginTransaction();
                AddDefault("A1");
                AddDefault("A2");
                AddDefault("A3");
                AddDefault("B1");
                AddDefault("B2");
                AddDefault("B3");
                AddDefault("C1");
                AddDefault("C2");
                AddDefault("C3");
                AddDefault("D1");
                AddDefault("D2");
                AddDefault("D3");
                CommitTransaction();
            }
        }

        private void AddDefault(string sName)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add(Fields.NAME, sName);
            // The current UTC time is converted by BaseTable.ToDateTime before it goes into the
            // INTEGER createDate column; Record.GetDateTime turns such values back with the
            // single-argument overload.
            values.Add(Fields.CREATEDATE, ToDateTime(DateTime.UtcNow, true));
            AddRecord(values);
        }

        /// <summary>
        /// Unlike AddDefaults, this runs whatever the row count is and inserts each missing label
        /// on its own, outside any transaction.
        /// </summary>
        public void VerifyDefault()
        {
            List<string> list = new List<string>();
            using (DataTable dataTable = GetRecords())
            {
                if(dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        list.Add(dr["name"] as string);
                    }
                }
            }
            // List.Contains is an exact, case-sensitive match, so a stored a1 does not count as
            // A1, and a new A1 row is added.
            if (!list.Contains("A1")) AddDefault("A1");
            if (!list.Contains("A2")) AddDefault("A2");
            if (!list.Contains("A3")) AddDefault("A3");

            if (!list.Contains("B1")) AddDefault("B1");
            if (!list.Contains("B2")) AddDefault("B2");
            if (!list.Contains("B3")) AddDefault("B3");

            if (!list.Contains("C1")) AddDefault("C1");
            if (!list.Contains("C2")) AddDefault("C2");
            if (!list.Contains("C3")) AddDefault("C3");

            if (!list.Contains("D1")) AddDefault("D1");
            if (!list.Contains("D2")) AddDefault("D2");
            if (!list.Contains("D3")) AddDefault("D3");
        }

        /// <summary>
        /// Splits at the first numeric character: B12 gives B and 12, ABC gives ABC and 0 because
        /// the empty suffix fails to parse, and 12 gives an empty prefix and 0. Null or whitespace
        /// input comes back unchanged as the prefix, with number 0.
        /// </summary>
        public static void ParsePriority(string sPriority, out string sAlpha, out int iNumber)
        {
            sAlpha = sPriority;
            iNumber = 0;
            if(!string.IsNullOrWhiteSpace(sPriority))
            {
                int i = 0;
                for(i = 0; i < sPriority.Length; i++)
                {
                    if (Char.IsNumber(sPriority[i]))
                        break;
                }
                if(i > 0)
                {
                    sAlpha = sPriority.Substring(0, i);
                    // A failed parse, such as the suffix 1B in A1B, leaves iNumber at 0.
                    int.TryParse(sPriority.Substring(i), out iNumber);
                }
                else
                {
                    sAlpha = "";
                }
            }
        }

        public List<string> GetSortedPriorityList()
        {
            // Multi-Sort piorities by Letter then Number
            // e.g. A1, A2, A3, B1, B2, B3, C1, C2, C3, D1, D2, D3
            List<string> list = new List<string>();
            string sPriority = null;
            using (DataTable dt = GetRecords())
            {
                foreach(DataRow dr in dt.Rows)
                {
                    // Reads the label by ordinal rather than by name; blank labels are dropped and
                    // the rest are upper-cased, so duplicates are kept and case differences
                    // disappear before sorting.
                    sPriority = dr[PriorityStrings.Fields.COL_NAME] as string;
                    if(!string.IsNullOrWhiteSpace(sPriority))
                    {
                        list.Add(sPriority.ToUpper());
                    }
                }
            }

            list.Sort((string item1, string item2) => {
                // Are the 2 Equal
                if (String.Equals(item1, item2, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Yes, the 2 are the same. Return Equal
                    return 0;
                }
                else
                {
                    int iCompareResult = 0;
                    // No the 2 are Not the same so parse apart the Letter and the Number to see what Sorts first (Lowering Compare)
                    string sAlpha1 = "";
                    string sAlpha2 = "";
                    int iNumber1 = 0;
                    int iNumber2 = 0;
                    ParsePriority(item1, out sAlpha1, out iNumber1);
                    ParsePriority(item2, out sAlpha2, out iNumber2);

                    // Compare the Letters
                    if(String.Equals(sAlpha1, sAlpha2, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The Letters are equal
                        // Now compare the Numbers to see which sorts first
                        if (iNumber1 < iNumber2)
                            iCompareResult = -1;
                        else if (iNumber1 > iNumber2)
                            iCompareResult = 1;
                        else
                            iCompareResult = 0;
                    }
                    else
                    {
                        // The Letters are not equal
                        iCompareResult = sAlpha1.ToLower().CompareTo(sAlpha2.ToLower());
                    }

                    return iCompareResult;
                }
            });

            return list;
        }

    }
}
