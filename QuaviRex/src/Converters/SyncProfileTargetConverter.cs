using System;
using System.Windows.Data;
using QuaviRex.Helpers;
using QuaviRex.Prefs;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Shows the sync target only in DejaOffice mode; other modes show None so the drop-down
    /// appears blank.
    /// </summary>
    class SyncProfileTargetConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object ret = null;
            if (values !=null && values.Length >= 2)
            {
                //we have both a type and a mode, only display accounts if it is a deja office mode origin
                if (values[0] is SyncPrefs.SyncProfileTarget)
                {
                    SyncPrefs.SyncProfileTarget target = (SyncPrefs.SyncProfileTarget)values[0];
                    //getting the mode here from the binding/target  seems to be the only way to make this work
                    //even though we're expecting in ConvertBack below that it will be a long
                    SyncHelper.SyncModeOption mode = SyncHelper.SyncModeOption.DejaOffice;
                    // The mode may arrive either as a stored long or as the enum; anything else
                    // keeps the DejaOffice default.
                    if (values[1] is long)
                    {
                        mode = (SyncHelper.SyncModeOption)(int)(long)values[1];
                    }
                    else if (values[1] is SyncHelper.SyncModeOption)
                    {
                        mode = (SyncHelper.SyncModeOption)values[1];
                    }

                    if (mode == SyncHelper.SyncModeOption.DejaOffice)
                    {
                        //target is anything
                        ret = target;
                    }
                    else
                    {
                        //origin mode, just return not-set (none) so the drop down doesnt show anything
                        ret = SyncPrefs.SyncProfileTarget.None;
                    }
                }
                else
                {
                    //returns null, no type is set yet
                }
            }
            else
            {
                //returns null, mode not set yet
            }
            return ret;
        }

        /// <summary>
        /// Both branches set the mode to DejaOffice, so any edit to the target switches the profile
        /// to DejaOffice mode.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] ret = new object[2];
            if (value !=null)
            {
                SyncPrefs.SyncProfileTarget valueTarget = (SyncPrefs.SyncProfileTarget)value;
                //if the target is set, that means they changed it, so change the mode to deja office
                if (valueTarget != SyncPrefs.SyncProfileTarget.None)
                {
                    ret[0] = valueTarget;
                    ret[1] = SyncHelper.SyncModeOption.DejaOffice;
                }
                else
                {
                    ret[0] = valueTarget;
                    ret[1] = SyncHelper.SyncModeOption.DejaOffice;
                }

                //make sure the target type is a long for the second binding (the mode)
                if (targetTypes[1] == typeof(long))
                {
                    ret[1] = System.Convert.ToInt64(ret[1]);
                }
            }

            return ret;
        }

    }
}
