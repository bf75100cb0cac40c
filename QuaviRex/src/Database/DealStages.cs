/*
 * Defines the deal stage lookup table, including its schema, its column names and positions, and
 * the upkeep of each stage's sortorder. AddDefaults seeds five named stages into an empty table,
 * numbered 1 to 5 in one transaction. UpdateOrders() gives each stage whose sortorder is 0 the
 * lowest number not yet used. UpdateOrders(id, order) puts one stage at a position and shifts the
 * stages at or after that position up by one. Deals reach this table through their stage column,
 * which matches _id here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;


namespace QuaviRex.Database
{
    public class DealStages : BaseTable
    {
        private const string TAG = "DealStages";

        public const string TABLE_NAME = "deals_stages";
        public const RecordType Type = BaseTable.RecordType.Unknown;

        public const string CREATE_TABLE =
            "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + "(" +
            "_id" + " INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "name" + " TEXT DEFAULT '', " +
            "createDate" + " INTEGER DEFAULT 0, " +
            "clxdeleted" + " INTEGER DEFAULT 0, " +
            "sortorder" + " INTEGER DEFAULT 0, " +
            "modifiedPC" + " INTEGER DEFAULT 0, " +
            "modifiedHH" + " INTEGER DEFAULT 0" +
            ")";

        public new class Fields
        {
            public const string ID = "_id";
            public const string NAME = "name";
            public const string CREATEDATE = "createDate";
            public const string SELLAZA_DELETED = "clxdeleted";
            public const string SORTORDER = "sortorder";
            public const string MODIFIED_PC = "modifiedPC";
            public const string MODIFIED_HH = "modifiedHH";

            /// <summary>
            /// Each COL_ value is the index of its name in ALL_FIELDS, so rows read with ALL_FIELDS
            /// can be indexed by these; clxdeleted has no position and is not read.
            /// </summary>
            public const short COL_ID = 0;
            public const short COL_NAME = 1;
            public const short COL_CREATEDATE = 2;
            public const short COL_SORTORDER = 3;
            public const short COL_MODIFIED_HH = 4;
            public const short COL_MODIFIED_PC = 5;

            public static readonly string[] ALL_FIELDS =
            {
                ID,
                NAME,
                CREATEDATE,
                SORTORDER,
                MODIFIED_HH,
                MODIFIED_PC,
            };
        }

        public override string GetCreateTable() { return CREATE_TABLE; }
        public override string GetTableName() { return TABLE_NAME; }
        public override string GetTag() { return TAG; }
        public override string[] GetFields() { return DealStages.Fields.ALL_FIELDS; }
        public override string GetIDField() { return DealStages.Fields.ID; }
        public override RecordType GetRecordType() { return Type; } // no record type for stages, they have no sync.
        /// <summary>
        /// Both values come from Deals.Fields, whose strings are the same modifiedHH and createDate
        /// column names this table declares.
        /// </summary>
        public override string GetModifiedField() { return Deals.Fields.MODIFIED_HH; }
        public override string GetCreateDateField() { return Deals.Fields.CREATEDATE; }
        public override string GetDeletedField() { return DealStages.Fields.SELLAZA_DELETED; }
        public DealStages(DbConnection dbConnection, Database db) : base(dbConnection, db) { }

        public void AddDefaults()
        {
            // Seeding runs only when the table holds no records, so later calls add nothing.
            if (GetRecordCount() == 0)
            {
                BeginTransaction();
                // Postfix increments give 1 to the first stage and 5 to the last, and the
                // transaction keeps the five inserts together.
                long lSortOrder = 1;
                AddDefault(App.GetString("StageStarted"), lSortOrder++);
                AddDefault(App.GetString("StagePreSales"), lSortOrder++);
                AddDefault(App.GetString("StageInProcess"), lSortOrder++);
                AddDefault(App.GetString("StageAskForClose"), lSortOrder++);
                AddDefault(App.GetString("StageDelayed"), lSortOrder++);
                CommitTransaction();
            }
        }
        private void AddDefault(string sName, long lOrder)
        {
            Dictionary<String, Object> dictionary = new Dictionary<string, object>();
            DateTime utcNow = DateTime.Now;// returns a DateTime with Kind as local

            dictionary.Add(Fields.NAME, sName);
            dictionary.Add(Fields.SORTORDER, lOrder);

            // Create and modified stamps share one reading of the clock, turned by ToDateTime into
            // the stored integer form; modifiedPC and clxdeleted keep their column default of 0.
            dictionary.Add(Fields.CREATEDATE, ToDateTime(utcNow));
            dictionary.Add(Fields.MODIFIED_HH, ToDateTime(utcNow));
            AddRecord(dictionary);
        }

        public void UpdateOrders()
        {
            DateTime dtNow = DateTime.Now;
            int iResult = 0;
            using (DataTable datas = GetRecords())
                if (datas != null && datas.Rows.Count > 0)
                {
                    // get all the order numbers already assigned
                    Dictionary<long, bool> dictionary = new Dictionary<long, bool>();
                    foreach (DataRow row in datas.Rows)
                    {
                        // Every stored order, including 0, goes into the set first, so no number
                        // already held by a row is handed out again.
                        long lValue = (long)row[Fields.SORTORDER];
                        dictionary[lValue] = true;
                    }
                    // The cursor only moves forward: with stored orders 1, 0, 3, 0 the first
                    // unordered row skips 1 and gets 2, and the second skips 3 and gets 4.
                    long lSortOrder = 1;
                    // process all the rows missing order
                    foreach (DataRow row in datas.Rows)
                    {
                        long lID = (long)row[Fields.ID];
                        long lOrder = (long)row[Fields.SORTORDER];
                        if (lOrder == 0)
                        {   // find one not in the list of assigned orders
                            while (dictionary.ContainsKey(lSortOrder))
                                lSortOrder++;
                            // update the sortorder in the table
                            Dictionary<string, object> dictionaryUpdate = new Dictionary<string, object>();
                            dictionaryUpdate[Fields.SORTORDER] = lSortOrder;
                            dictionaryUpdate[Fields.MODIFIED_HH] = ToDateTime(dtNow);
                            // Only rows whose sortorder is 0 are written, each with a fresh
                            // modifiedHH; rows that already have an order keep it, even when two
                            // rows share a number.
                            UpdateRecord(lID, dictionaryUpdate);
                            // mark the order id as assigned
                            dictionary[lSortOrder] = true;
                            // increment to next id
                            lSortOrder++;
                            iResult++;
                        }
                    }
                }
            Log.d(TAG, "UpdateOrders() updated " + iResult + " records");
        }
        public void UpdateOrders(long lID, long lOrder)
        {
            // An id of 0 runs only the gap-filling pass and places no stage.
            if (lID == 0)
            {
                UpdateOrders();
                return;
            }
            Log.d(TAG, "UpdateOrders(" + lID + ", " + lOrder + ")");
            // Zero returned above, so this is true only for a negative id, which matches no row;
            // then every row is renumbered from lStart + 1 and lStart is left free, e.g. orders 1,
            // 2, 3 with (-1, 1) become 2, 3, 4.
            bool bMove = lID <= 0;
            DateTime dtNow = DateTime.Now;
            // see if the order is changing
            bool bChanging = false;
            int iResult = 0;
            // Rows come back ordered by sortorder, so the renumbering loop below keeps the stages'
            // relative order.
            using (DataTable datas = GetRecords(null, null, null, Fields.SORTORDER))
                if (datas != null && datas.Rows.Count > 0)
                {
                    // update passed order
                    if (lOrder < 1 && lID > 0)
                    {
                        DataRow[] rows = datas.Select(DealStages.Fields.ID + "='" + lID + "'");
                        DataRow row = (rows != null && rows.Length > 0) ? rows[0] : null;
                        if (row != null)
                            lOrder = (long)row[Fields.SORTORDER];
                    }
                    if (lOrder < 1)
                        lOrder = 1;
                    // get all the order numbers already assigned
                    Dictionary<long, bool> dictionary = new Dictionary<long, bool>();
                    // The requested position is claimed before the scan, so another row already
                    // holding it counts as a collision; the target's own row is not added.
                    dictionary[lOrder] = true;
                    foreach (DataRow row in datas.Rows)
                    {
                        long lValueID = (long)row[Fields.ID];
                        long lValueOrder = (long)row[Fields.SORTORDER];
                        if (lValueID != lID)
                        {
                            if (!dictionary.ContainsKey(lValueOrder))
                                dictionary[lValueOrder] = true;
                            else
                                // collision
                                bChanging = true;
                        }
                        // if we're changing and found our match, its moving
                        if (lValueID == lID && lOrder != lValueOrder)
                            bChanging = true;
                    }
                    // if the order is changing or entering update the orders
                    if (bChanging)
                    {
                        // lStart keeps the requested slot for the target while lOrder becomes the
                        // counter for rows pushed after it; orders A1, B2, C3, D4 with (D, 2) end
                        // as A1, D2, B3, C4.
                        long lStart = lOrder;
                        // set next sort order
                        lOrder++;
                        // process all the rows missing order
                        foreach (DataRow row in datas.Rows)
                        {
                            long lValueID = (long)row[Fields.ID];
                            long lValueOrder = (long)row[Fields.SORTORDER];
                            // The target row is left unchanged only when its stored order equals
                            // the counter at the moment it is reached.
                            if (lValueID != lID || lValueOrder != lOrder)
                            {
                                // if our order is greater, only process sort order greater or equal our sort order
                                if (lValueOrder >= lStart || bMove || lValueID == lID)
                                {
                                    // build updated values
                                    Dictionary<string, object> dictionaryUpdate = new Dictionary<string, object>();
                                    // put sort order in table
                                    if (lID == lValueID) // insert it at its designated spot
                                        dictionaryUpdate[Fields.SORTORDER] = lStart;
                                    else // up the next value by one
                                        dictionaryUpdate[Fields.SORTORDER] = lOrder++;
                                    dictionaryUpdate[Fields.MODIFIED_HH] = ToDateTime(dtNow);
                                    // update all that need updating ( grater or equal sort order )
                                    UpdateRecord(lValueID, dictionaryUpdate);
                                    iResult++;
                                }
                            }
                        }
                    }
                }
        }
    }
}
