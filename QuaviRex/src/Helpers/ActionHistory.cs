/*
 * Keeps a shared history of viewed records in two static lists, a back list and a forward list,
 * each with its newest entry at the end. Add pushes onto the back list. Back pops the newest
 * matching entry and pushes it onto the forward list, and Forward moves an entry the other way
 * through Add. Each push first drops any equal entry, so a record appears once per list, and then
 * keeps only the newest ten entries of each record type.
 */
using QuaviRex.Database;
using QuaviRex.Options;
using System.Collections.Generic;

namespace QuaviRex.Helpers
{
    public class ActionHistory
    {
        public const string TAG = "ActionHistory";

        public BaseTable.RecordType TypeOfRecord;
        public ActionType Action;
        public long RecordID;
        /// <summary>
        /// Second key, zero when unused; it counts in equality, and ToString shows it only when it
        /// is nonzero.
        /// </summary>
        public long RecordID2;
        /// <summary>
        /// Display label only; Equals and GetHashCode leave it out, so adding a record again under
        /// a new name replaces the old entry.
        /// </summary>
        public string Name;

        /// <summary>
        /// Index 0 holds the oldest entry and the end holds the newest; Back, IsTopOfBack and the
        /// trimming all depend on this order.
        /// </summary>
        private static List<ActionHistory> ActionHistoryBack = new List<ActionHistory>();
        private static List<ActionHistory> ActionHistoryForward = new List<ActionHistory>();
        /// <summary>
        /// The cap applies to each record type separately, not to the list total; see
        /// VerifyMaxList.
        /// </summary>
        private const int MAX_ACTION_HISTORIES = 10;

        public enum ActionType
        {
            None = 0,
            ViewRecord = 1
        }

        public ActionHistory() { }
        /// <summary>
        /// Returns null when the type is Unknown or both IDs are zero; Add ignores null, so the
        /// result can go straight to Add.
        /// </summary>
        public static ActionHistory CreateViewRecord(BaseTable.RecordType recordType, string sName, long lID, long lID2 = 0)
        {
            if (recordType == BaseTable.RecordType.Unknown) { return null; }
            if (lID == 0 && lID2 == 0) { return null; }
            return new ActionHistory
            {
                Action = ActionType.ViewRecord,
                TypeOfRecord = recordType,
                Name = sName,
                RecordID = lID,
                RecordID2 = lID2
            };
        }
        public static void Add(ActionHistory actionHistory)
        {
            if (actionHistory == null) { return; }
            // Scans backward so that RemoveAt never shifts an index not yet visited; removing the
            // equal entry moves the record to the newest position instead of duplicating it.
            for (int q = ActionHistoryBack.Count - 1; q >= 0; q--)
            {
                if (ActionHistoryBack[q].Equals(actionHistory))
                {
                    ActionHistoryBack.RemoveAt(q);
                }
            }
            ActionHistoryBack.Add(actionHistory);
            // Trims only after the append, so the entry just added is never the one removed unless
            // its type holds more than ten entries.
            VerifyMaxList(ActionHistoryBack);
        }
        /// <summary>
        /// Mirrors Add for the forward list; only Back calls it.
        /// </summary>
        private static void AddForward(ActionHistory actionHistory)
        {
            if (actionHistory == null) { return; }
            for (int q = ActionHistoryForward.Count - 1; q >= 0; q--)
            {
                if (ActionHistoryForward[q].Equals(actionHistory))
                {
                    ActionHistoryForward.RemoveAt(q);
                }
            }
            ActionHistoryForward.Add(actionHistory);
            VerifyMaxList(ActionHistoryForward);
        }
        public static ActionHistory Back()
        {
            return Back(BaseTable.RecordType.Unknown);
        }
        /// <summary>
        /// Unknown matches any type. Example: with back list [A1, B2, A3] and type B, this returns
        /// B2, leaves [A1, A3] and pushes B2 onto the forward list; with Unknown it returns A3.
        /// </summary>
        public static ActionHistory Back(BaseTable.RecordType recordType)
        {
            if (ActionHistoryBack.Count == 0)
            {
                Log.d(TAG, "Back() No more back history");
                return null;
            }
            Log.d(TAG, "Back()");
            LogActionHistory();

            ActionHistory actionHistory = null;
            for (int q = ActionHistoryBack.Count - 1; q >= 0; q--)
            {
                ActionHistory item = ActionHistoryBack[q];
                if (recordType == BaseTable.RecordType.Unknown || item.TypeOfRecord == recordType)
                {
                    actionHistory = item;
                    break;
                }
            }

            // Null here means no entry of the requested type exists, and both lists stay
            // unchanged.
            if (actionHistory != null)
            {
                ActionHistoryBack.Remove(actionHistory);
                AddForward(actionHistory);
            }
            Log.d(TAG, "Back() [" + actionHistory?.ToString() + "]");
            return actionHistory;
        }
        public static ActionHistory Forward()
        {
            return Forward(BaseTable.RecordType.Unknown);
        }
        /// <summary>
        /// Same selection as Back, applied to the forward list, with Unknown again matching any
        /// type.
        /// </summary>
        public static ActionHistory Forward(BaseTable.RecordType recordType)
        {
            if (ActionHistoryForward.Count == 0)
            {
                Log.d(TAG, "Forward() No more forward history");
                return null;
            }
            Log.d(TAG, "Forward()");
            LogActionHistory();

            ActionHistory actionHistory = null;
            for (int q = ActionHistoryForward.Count - 1; q >= 0; q--)
            {
                ActionHistory item = ActionHistoryForward[q];
                if (recordType == BaseTable.RecordType.Unknown || item.TypeOfRecord == recordType)
                {
                    actionHistory = item;
                    break;
                }
            }

            if (actionHistory != null)
            {
                ActionHistoryForward.Remove(actionHistory);
                // Goes through Add, so the entry is deduplicated and trimmed on the back list and
                // a later Back can return it again.
                Add(actionHistory);
            }
            Log.d(TAG, "Forward() [" + actionHistory?.ToString() + "]");
            return actionHistory;
        }
        public override string ToString()
        {
            // The ID2 part appears only when RecordID2 is nonzero, for example "(ID=5, ID2=7)"
            // against "(ID=5)".
            return Action.ToString() + " " + TypeOfRecord.ToString() + " " + Name + " (ID=" + RecordID.ToString() + (RecordID2 != 0 ? ", ID2=" + RecordID2.ToString() : "") + ")";
        }
        public override bool Equals(object obj)
        {
            ActionHistory actionHistory = obj as ActionHistory;
            if (actionHistory == null) { return false; }
            // Compares action, record type and both IDs; Name is deliberately not compared.
            if (actionHistory.Action != Action) { return false; }
            if (actionHistory.TypeOfRecord != TypeOfRecord) { return false; }
            if (actionHistory.RecordID != RecordID) { return false; }
            if (actionHistory.RecordID2 != RecordID2) { return false; }
            return true;
        }
        public override int GetHashCode()
        {
            // Sums the same four fields that Equals compares, so equal entries always get equal
            // hashes.
            return Action.GetHashCode() + TypeOfRecord.GetHashCode() + RecordID.GetHashCode() + RecordID2.GetHashCode();
        }
        private static void LogActionHistory()
        {
            Log.d(TAG, "LogActionHistory()");
            foreach (ActionHistory item in ActionHistoryBack)
            {
                Log.d(TAG, "Back: " + item);
            }
            foreach (ActionHistory item in ActionHistoryForward)
            {
                Log.d(TAG, "Forward: " + item);
            }
        }
        /// <summary>
        /// Groups the entries by record type, keeping list order, and removes the oldest entries of
        /// any group larger than ten from both the group and the list. Example: twelve entries of
        /// one type and three of another leave the first type with its newest ten and the list with
        /// thirteen entries.
        /// </summary>
        private static void VerifyMaxList(List<ActionHistory> list)
        {
            // Below ten entries in total no group can pass the cap, so nothing needs checking.
            if (list == null || list.Count < MAX_ACTION_HISTORIES) { return; }
            Dictionary<BaseTable.RecordType, List<ActionHistory>> dictionary = new Dictionary<BaseTable.RecordType, List<ActionHistory>>();
            foreach (ActionHistory item in list)
            {
                if (item != null)
                {
                    List<ActionHistory> listDictionary = dictionary.ContainsKey(item.TypeOfRecord) ? dictionary[item.TypeOfRecord] : null;
                    if (listDictionary == null)
                    {
                        listDictionary = new List<ActionHistory>();
                        dictionary[item.TypeOfRecord] = listDictionary;
                    }
                    listDictionary.Add(item);
                }
            }
            foreach (BaseTable.RecordType key in dictionary.Keys)
            {
                List<ActionHistory> listDictionary = dictionary[key];
                while (listDictionary != null && listDictionary.Count > MAX_ACTION_HISTORIES)
                {
                    // Index 0 is the oldest entry of this type; because entries are unique within
                    // a list, list.Remove removes exactly this one.
                    ActionHistory actionHistory = listDictionary[0];
                    list.Remove(actionHistory);
                    listDictionary.Remove(actionHistory);
                }
            }
        }
        /// <summary>
        /// Lists back entries oldest first and then forward entries, filtered by type with Unknown
        /// matching all, and skips any entry equal to one already listed. Each option shows Name
        /// and carries RecordID as its value, and Tag keeps the whole entry so RecordID2 is still
        /// available.
        /// </summary>
        public static List<BaseOption<long>> GetBackContextMenuOptions(BaseTable.RecordType recordType)
        {
            List<BaseOption<long>> list = new List<BaseOption<long>>();
            List<ActionHistory> listDone = new List<ActionHistory>();
            foreach (ActionHistory actionHistory in ActionHistoryBack)
            {
                if (actionHistory.TypeOfRecord == recordType || recordType == BaseTable.RecordType.Unknown)
                {
                    if (!listDone.Contains(actionHistory))
                    {
                        BaseOption<long> baseOption = new BaseOption<long>(actionHistory.Name, actionHistory.RecordID);
                        baseOption.Tag = actionHistory;
                        list.Add(baseOption);
                        listDone.Add(actionHistory);
                    }
                }
            }
            foreach (ActionHistory actionHistory in ActionHistoryForward)
            {
                if (actionHistory.TypeOfRecord == recordType || recordType == BaseTable.RecordType.Unknown)
                {
                    if (!listDone.Contains(actionHistory))
                    {
                        BaseOption<long> baseOption = new BaseOption<long>(actionHistory.Name, actionHistory.RecordID);
                        baseOption.Tag = actionHistory;
                        list.Add(baseOption);
                        listDone.Add(actionHistory);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// True only when the given entry equals the newest back entry; a null entry or an empty
        /// list gives false.
        /// </summary>
        public static bool IsTopOfBack(ActionHistory actionHistory)
        {
            if (ActionHistoryBack == null || ActionHistoryBack.Count == 0) { return false; }
            if (actionHistory == null) { return false; }
            ActionHistory actionTop = ActionHistoryBack[ActionHistoryBack.Count - 1];
            if (actionTop != null && actionTop.Equals(actionHistory)) { return true; }
            return false;
        }
    }
}
