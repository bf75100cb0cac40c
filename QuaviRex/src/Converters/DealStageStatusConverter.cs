/*
 * Finds the deal stage-and-status option matching bound values and returns it, or its Name when
 * the target is a string. The multi-value form takes a stage ID and status as two longs, or a text
 * value plus a long, which goes through the same "status;x;stageID" parsing as the single-value
 * form. Options are loaded once and cached until RefreshOptions clears them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using QuaviRex.Options;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    public class DealStageStatusConverter : IMultiValueConverter, IValueConverter
    {
        private const string TAG = "DealStageStatusConverter";
        #region "Properties"

        private List<DealStageStatusOption> _Options;
        private List<DealStageStatusOption> Options
        {
            get
            {
                if (_Options == null)
                {
                    // Built on first use. RefreshOptions sets this back to null, so the next
                    // lookup reloads.
                    _Options = DealStageStatusOption.GetOptions(true, true);
                }
                return _Options;
            }
        }
        #endregion

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // When the first value is not a long, it is treated as the semicolon text. A blank one
            // is rebuilt with the second value as status and stage 0, so {null, 2} becomes
            // "2;0;0".
            if ((values != null) && (values.Length == 2) && (!(values[0] is Int64))) {
                string sValue = values[0] as string;
                long lValue2 = ((values[1] is Int64) ? (long)values[1] : 0);

                if (string.IsNullOrWhiteSpace(sValue)) {
                    sValue = lValue2.ToString() + ";0;0";
                }
                return Convert(sValue, targetType, parameter, culture);
            }

            // Otherwise both values must be longs, stage ID first and status second; anything else
            // returns null.
            if ((values == null) || (values.Length != 2) || (!(values[0] is Int64)) || (!(values[1] is Int64))) {
		        return null;
	        }

            DealStageStatusOption dOption = FindOption((long)values[0], (Deals.Status)((long)values[1]));

            if (targetType == typeof(string))
            {
                return (dOption != null) ? (dOption.Name) : (null);
            }
            else
            {
                return dOption;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DealStageStatusOption dbOption = null;

            if (value is string) {

                long lStageID = 0;
                Deals.Status status = Deals.Status.Open;

                // Only three-part text is read: part 0 is the status and part 2 the stage ID, and
                // the middle part is ignored. Malformed text looks up stage 0 with status Open.
                List<string> parts = Utility.StringToList(value as string, ";");
                if ((parts != null) && (parts.Count == 3)) {
                    if (long.TryParse(parts[0], out long iStatus)) {
                        status = (Deals.Status)(iStatus);
                    }
                    long.TryParse(parts[2], out lStageID);
                }

                dbOption = FindOption(lStageID, status);
            }

            if (targetType == typeof(string)) {
                return (dbOption != null) ? (dbOption.Name) : (null);
            }
            else {
                return dbOption;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] result = new object[2];

            // Returns the option's Value and Value2 as the two source values. Any other input
            // gives an array of two nulls.
            if (value is DealStageStatusOption)
            {
                DealStageStatusOption dStage = (DealStageStatusOption)value;
                result[0] = dStage.Value;
                result[1] = dStage.Value2;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private DealStageStatusOption FindOption(long lStageID, Deals.Status status) {
            DealStageStatusOption result = null;
            try
            {
                // A probe option is built from the ID and status, and matching relies on
                // DealStageStatusOption.Equals. Any exception is logged and yields null.
                DealStageStatusOption item = new DealStageStatusOption(null, lStageID, status);

                if (Options != null) {
                    foreach (DealStageStatusOption dt in Options) {
                        if (dt.Equals(item)) {
                            result = dt;
                            break;
                        }
                    }
                }
		    }
            catch  (Exception ex) {
		        Log.e(TAG, "FindOption()", ex);
            }
            return result;
        }

        public void RefreshOptions()
        {
            _Options = null;
        }
    }
}
