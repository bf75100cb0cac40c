/*
 * Supplies the fixed list of history entry types, each a localized label from App.GetString paired
 * with a numeric code.
 */
using System.Collections.Generic;

namespace QuaviRex.Options
{
    public class HistoryTypeOption : BaseOption<long>
    {
        public HistoryTypeOption(string sName, long oValue)
            : base(sName, oValue)
        {
        }

        public static List<HistoryTypeOption> All
        {
            get
            {
                // Codes run from 0 to 6 and then jump to 9 for fax, so the values 7 and 8 have no
                // entry; a fresh list is built on every read.
                return new List<HistoryTypeOption>()
                {
                    new HistoryTypeOption(App.GetString("HistoryTypeOther"), 0),
                    new HistoryTypeOption(App.GetString("HistoryTypeEvent"), 1),
                    new HistoryTypeOption(App.GetString("HistoryTypeTask"), 2),
                    new HistoryTypeOption(App.GetString("HistoryTypeCall"), 3),
                    new HistoryTypeOption(App.GetString("HistoryTypeEmail"), 4),
                    new HistoryTypeOption(App.GetString("HistoryTypeNote"), 5),
                    new HistoryTypeOption(App.GetString("HistoryTypeSMSMMS"), 6),
                    new HistoryTypeOption(App.GetString("HistoryTypeFax"), 9)
                };
            }
        }
    }


}
