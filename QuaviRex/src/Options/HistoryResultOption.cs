/*
 * Builds localized result choices for activity-history entries, grouped by history type. GetAll
 * maps one HistoryType to a new list of options, each holding a numeric result code as Value, a
 * display name from App.GetString and the type it belongs to. The All property calls GetAll once
 * for each enum member and joins the lists. Each call creates fresh objects, so lists returned by
 * separate calls share no state.
 */
using System;
using System.Collections.Generic;
using static QuaviRex.Database.Histories;

namespace QuaviRex.Options
{
    /// <summary>
    /// Result of an activity-history entry; Value is a code that is only meaningful together with
    /// HistoryTypeOption.
    /// </summary>
    public class HistoryResultOption : BaseOption<long>
    {
        /// <summary>
        /// The constructor sets this field from its argument, so the Call default is replaced on
        /// every construction shown here.
        /// </summary>
        public HistoryType HistoryTypeOption = HistoryType.Call;

        public HistoryResultOption(string sName, long oValue, HistoryType historyType)
            : base(sName, oValue)
        {
            HistoryTypeOption = historyType;
        }


        /// <summary>
        /// Codes repeat across types, e.g. 3 means completed for calls but sent for faxes, so a
        /// Value must never be looked up without its type. The order here is display order, not
        /// value order. A type with no case gives an empty list.
        /// </summary>
        public static List<HistoryResultOption> GetAll(HistoryType historyType)
        {
            var results = new List<HistoryResultOption>();
            // Within one type the codes need not be contiguous or ascending; for example, Call
            // uses 1, 4, 6 and 3.
            switch (historyType)
            {
                case HistoryType.Call:
                    // Call choices are listed as attempted (1), left message (4), received (6) and
                    // completed (3), so sorting by Value would change the order users see.
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultCallAttempted"), 1, HistoryType.Call));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultCallLeftMessage"), 4, HistoryType.Call));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultCallReceived"), 6, HistoryType.Call));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultCallCompleted"), 3, HistoryType.Call));
                    break;
                case HistoryType.Event:
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEventNotHeld"), 2, HistoryType.Event));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEventHeld"), 3, HistoryType.Event));
                    break;
                case HistoryType.Task:
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultTodoNotDone"), 2, HistoryType.Task));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultTodoDone"), 3, HistoryType.Task)); 
                    break;
                case HistoryType.Email:
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEmailNotSent"), 2, HistoryType.Email));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEmailSent"), 3, HistoryType.Email));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEmailReceived"), 6, HistoryType.Email));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEmailAttachment"), 1, HistoryType.Email));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultEmailAutoAttached"), 9, HistoryType.Email));
                    break;
                case HistoryType.Other:
                    // Code 0 also appears under Note and SMSMMS with a different meaning, which is
                    // why each option keeps its own type.
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultOtherOther"), 0, HistoryType.Other));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultOtherFailed"), 2, HistoryType.Other));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultOtherCompleted"), 3, HistoryType.Other));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultOtherLetterSent"), 7, HistoryType.Other));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultOtherAttachment"), 8, HistoryType.Other));
                    break;
                case HistoryType.Note:
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultNoteCompleted"), 0, HistoryType.Note));
                    break;
                case HistoryType.SMSMMS:
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultTextMessageSent"), 0, HistoryType.SMSMMS));
                    break;
                case HistoryType.Fax:
                    // Fax lists sent (3) before not sent (2), which is the reverse of Event, Task
                    // and Email, where the code 2 entry comes first.
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultFaxSent"), 3, HistoryType.Fax));
                    results.Add(new HistoryResultOption(App.GetString("HistoryResultFaxNotSent"), 2, HistoryType.Fax));
                    break;
            }
            return results;
        }

        /// <summary>
        /// Concatenates the results of every HistoryType in enum order; entries with equal Value
        /// from different types stay separate.
        /// </summary>
        public static List<HistoryResultOption> All
        {
            get
            {
                var results = new List<HistoryResultOption>();
                List<HistoryResultOption> listPart;

                // Enum.GetValues returns the members sorted by their underlying values, and that
                // order decides the order of the blocks; for example, if Call sorts before Event,
                // the four call results come before the two event results.
                foreach (HistoryType type in Enum.GetValues(typeof(HistoryType)))
                {
                    listPart = HistoryResultOption.GetAll(type);
                    // A type with no case in GetAll adds nothing, so the combined list holds only
                    // the types that GetAll handles.
                    if (listPart != null && listPart.Count > 0)
                    {
                        results.AddRange(listPart);
                    }
                }

                // A new list is built on every get, so changing the returned list doesn't affect
                // later calls.
                return results;
            }
        }
    }


}
