/*
 * Builds the picker list of event busy statuses, pairing each localized label from App.GetString
 * with a busy-status constant from Database.Events. It also defines SortByOption, a sort choice
 * whose identity is its ID alone; its direction changes only its display text.
 */
using System.Collections.Generic;

namespace QuaviRex.Options
{
    public class BusyStatusOption : BaseOption<long>
    {
        public BusyStatusOption(string sName, long lValue)
            : base(sName, lValue)
        {
        }

        public static List<BusyStatusOption> All
        {
            get
            {
                // A new list is built on each read, so a caller can change its copy without
                // affecting other callers, and the items keep this order.
                return new List<BusyStatusOption>()
                {
                    new BusyStatusOption(App.GetString("BusyStatusFree"), Database.Events.BUSY_STATUS_FREE),
                    new BusyStatusOption(App.GetString("BusyStatusTentative"), Database.Events.BUSY_STATUS_TENTATIVE),
                    new BusyStatusOption(App.GetString("BusyStatusBusy"), Database.Events.BUSY_STATUS_BUSY),
                    new BusyStatusOption(App.GetString("BusyStatusOutOfOffice"), Database.Events.BUSY_STATUS_OUT_OF_OFFICE),
                    new BusyStatusOption(App.GetString("BusyStatusWorkingElsewhere"), Database.Events.BUSY_STATUS_WORKING_ELSEWHERE)
                };
            }
        }
    }

    public class SortByOption
    {
        public string Name { get; set; }
        public long ID { get; set; }
        public bool Ascending { get; set; }
        public string NameWithSortOrder
        {
            get
            {
                // Example: with Name "Date" and Ascending true, this gives "Date, " followed by
                // the localized "Ascending" text.
                return Name + ", " + SelectedName;
            }
        }
        public string SelectedName
        {
            get
            {
                return App.GetString(Ascending ? "Ascending" : "Descending");
            }
        }

        /// <summary>
        /// Ascending is not set here, so it starts false and SelectedName reads as the localized
        /// "Descending" until it is set.
        /// </summary>
        public SortByOption(long lID, string sName)
        {
            ID = lID;
            Name = sName;
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Hash and equality use only ID, so two options with the same ID but a different Name or
        /// direction count as the same option.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is SortByOption))
            {
                return false;
            }
            return this.ID == ((SortByOption)obj).ID;
        }
    }


}
