using System.Collections.Generic;
using QuaviRex.Database;

namespace QuaviRex.Options
{
    /// <summary>
    /// Status of a deal. The values are the numbers of Deals.Status that the status column holds.
    /// </summary>
    public class DealStatusOption : BaseOption<long>
    {
        public enum Type
        {
            Open_NegotiationStage = (int)Deals.Status.Open,
            Open_RFI = (int)Deals.Status.Inactive,
            Closed_Sold = (int)Deals.Status.ClosedWon,
            Closed_Lost = (int)Deals.Status.ClosedLost,
        }

        public DealStatusOption(string sName, Type type)
            : base(sName, (long)type)
        {
        }

        public static List<DealStatusOption> All
        {
            get
            {
                return new List<DealStatusOption>()
                {
                    new DealStatusOption(App.GetString("DealStatusOpen"), Type.Open_NegotiationStage),
                    new DealStatusOption(App.GetString("DealStatusInactive"), Type.Open_RFI),
                    new DealStatusOption(App.GetString("DealStatusClosedWon"), Type.Closed_Sold),
                    new DealStatusOption(App.GetString("DealStatusClosedLost"), Type.Closed_Lost),
                };
            }
        }
    }
}
