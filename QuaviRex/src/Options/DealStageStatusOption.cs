using System.Collections.Generic;
using System.Data;
using QuaviRex.Database;

namespace QuaviRex.Options
{
    /// <summary>
    /// Where a deal stands: an open deal by its stage (Value, the stage ID), a deal that is
    /// inactive or closed by its status alone (Value2, a Deals.Status number). Two options are
    /// equal when they stand for the same place, whatever their names.
    /// </summary>
    public class DealStageStatusOption : BaseOption<long>
    {
        public long Value2 { get; private set; }

        public DealStageStatusOption(string sName, long lStageID, Deals.Status status)
            : base(sName, lStageID)
        {
            Value2 = (long)status;
        }

        /// <summary>
        /// A status the stage stands for: a deal with no status counts as open.
        /// </summary>
        private long StageStatus
        {
            get { return (Value2 == (long)Deals.Status.Unknown) ? (long)Deals.Status.Open : Value2; }
        }

        /// <summary>
        /// The stages in their order, then Inactive, Closed Won and Closed Lost, then the Manage
        /// entry (the option manager value the edit pages trap) when bIncludeManage is set.
        /// Deleted stages are left out unless bIncludeDeleted is set or the stage is selectId, the
        /// stage of the record shown.
        /// </summary>
        public static List<DealStageStatusOption> GetOptions(bool bIncludeDeleted = false, bool bIncludeManage = true, long selectId = 0)
        {
            List<DealStageStatusOption> options = new List<DealStageStatusOption>();

            if (App.DB != null && App.DB.IsOpen)
            {
                // Naming the deleted column in the selection keeps GetRecords from leaving the
                // deleted stages out, so they can be picked here.
                using (DataTable table = App.DB.DealStages.GetRecords(null, DealStages.Fields.SELLAZA_DELETED + ">=?", new string[] { "0" }, DealStages.Fields.SORTORDER))
                {
                    if (table != null)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            long lID = (long)row[DealStages.Fields.ID];
                            object oDeleted = row[DealStages.Fields.SELLAZA_DELETED];
                            bool bDeleted = (oDeleted is long) && (long)oDeleted != 0;
                            if (bDeleted && !bIncludeDeleted && lID != selectId)
                                continue;

                            options.Add(new DealStageStatusOption(row[DealStages.Fields.NAME] as string, lID, Deals.Status.Open));
                        }
                    }
                }
            }

            options.Add(new DealStageStatusOption(App.GetString("DealStatusInactive"), 0, Deals.Status.Inactive));
            options.Add(new DealStageStatusOption(App.GetString("DealStatusClosedWon"), 0, Deals.Status.ClosedWon));
            options.Add(new DealStageStatusOption(App.GetString("DealStatusClosedLost"), 0, Deals.Status.ClosedLost));

            if (bIncludeManage)
                options.Add(new DealStageStatusOption("< " + App.GetString("Manage") + " >", Pages.BaseEditPage.OPTION_MANAGE, Deals.Status.Open));

            return options;
        }

        public override bool Equals(object obj)
        {
            DealStageStatusOption other = obj as DealStageStatusOption;
            if (other == null || StageStatus != other.StageStatus)
                return false;

            // Only an open deal is told apart by its stage.
            return (StageStatus != (long)Deals.Status.Open) || (Value == other.Value);
        }

        public override int GetHashCode()
        {
            return (StageStatus == (long)Deals.Status.Open) ? Value.GetHashCode() : StageStatus.GetHashCode();
        }
    }
}
