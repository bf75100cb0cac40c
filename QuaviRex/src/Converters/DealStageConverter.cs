/*
 * Turns a deal stage ID into its name, using a dictionary loaded from the deal stages table on the
 * first conversion and kept for the life of the converter instance. IDs not in the dictionary, and
 * any value that is not a long, are returned unchanged.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Data;

namespace QuaviRex.Converters
{
    public class DealStageConverter : System.Windows.Data.IValueConverter
    {
        private Dictionary<long, string> DealStages;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DealStages == null)
                LoadDealStages();

            object oReturn = null;
            if (value != null && value is long)
            {
                long lID = (long)value;
                if (DealStages.ContainsKey(lID))
                    oReturn = DealStages[lID];
                else
                    oReturn = value;
            }
            else
                oReturn = value;

            return oReturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void LoadDealStages()
        {
            DealStages = new Dictionary<long, string>();

            // Filters out rows whose clxdeleted column equals -1; sValues supplies that value for
            // the ? placeholder.
            string sWhere = "clxdeleted!=?";
            string[] sValues = new string[] { "-1" };

            using (DataTable dtDealStages = App.DB.DealStages.GetRecords(sWhere, sValues))
            {
                if (dtDealStages != null && dtDealStages.Rows.Count > 0)
                {
                    // Column 0 is read as the long ID and column 1 as the name, and a repeated ID
                    // keeps the last row's name.
                    foreach (DataRow drDealStage in dtDealStages.Rows)
                        DealStages[(long)drDealStage[0]] = drDealStage[1] as string;
                }
            }
        }
    }
}
