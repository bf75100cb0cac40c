/*
 * Turns owner user IDs into display names for WPF bindings, using the UserIDToUserName map that
 * the caller fills in. The single-value path takes one long ID. The multi-value path takes that ID
 * plus a multi-user ID string, decodes it with BaseTable.FromMultiUserID and joins the mapped
 * names with ", ". An int parameter picks either the bare name or one of the localized "OwnedBy"
 * and "ScheduledFor" templates. UserIDToUserName must be set before binding, or both paths return
 * null. Both ConvertBack methods throw, so bindings must be one-way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    public class OwnerConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Maps user ID to display name. In the single-value path an ID missing from the map gives
        /// a null name, and in the multi-user path it is skipped.
        /// </summary>
        public Dictionary<long, string> UserIDToUserName;
        /// <summary>
        /// When true, ID 0 or an empty owner list shows "" instead of the localized "Everyone".
        /// </summary>
        public bool BlankIfNoOwner;
        /// <summary>
        /// When false, the multi-value Convert only uses values[0] and hands it to the single-value
        /// Convert.
        /// </summary>
        public bool UseMultiUserID;

        /// <summary>
        /// Values for the int ConverterParameter. A parameter that is not an int falls back to
        /// PARAMETER_NAME, and an int outside 0 to 2 makes Convert return null.
        /// </summary>
        public const int PARAMETER_NAME = 0;
        public const int PARAMETER_OWNED_BY_NAME = 1;
        public const int PARAMETER_SCHEDULED_FOR_NAME = 2;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //this converter is to convert ownerID into a name
            if (UserIDToUserName == null)
                return null;
            // The string "0" gives null, while the long 0 gives "Everyone" or blank. Any other
            // non-long value is returned unchanged by the next check.
            if (value is string && Equals("0", value as string))
                return null;
            if (!(value is long))
                return value;

            string sResult = null;
            // For example, parameter 1 and ID 7 mapped to "name7" produce App.GetString("OwnedBy",
            // "name7").
            int nParameter = ((parameter != null) && (parameter is int)) ? (int)parameter : PARAMETER_NAME;
            long nUserID = (long)value;
            string sUserName = null;
            if (nUserID == 0)
            {
                // The long 0 means no specific owner.
                sUserName = BlankIfNoOwner ? "" : App.GetString("Everyone");
            }
            else if (UserIDToUserName.ContainsKey(nUserID))
            {
                // An ID absent from the map leaves sUserName null, and the templates below then
                // receive null.
                sUserName = UserIDToUserName[nUserID];
            }

            if (nParameter == PARAMETER_NAME)
                sResult = sUserName;
            else if (nParameter == PARAMETER_OWNED_BY_NAME)
                sResult = App.GetString("OwnedBy", sUserName);
            else if (nParameter == PARAMETER_SCHEDULED_FOR_NAME)
                sResult = App.GetString("ScheduledFor", sUserName);
            return sResult;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //this converter is to convert ownerID into a name
            if (UserIDToUserName == null)
                return null;

            if (!UseMultiUserID)
                return Convert(values[0], targetType, parameter, culture);

            // lUserID stays 0 for a "0" string, for a missing first value and for any type other
            // than long.
            long lUserID = 0;
            string sMultiUserID = null;
            if ((values != null) && (values.Length > 0))
            {

                if ((values[0] is string) && Equals("0", values[0] as string))
                    lUserID = 0;
                else if (values[0] is long)
                    lUserID = (long)values[0];
            }
            if ((values != null) && (values.Length > 1))
                sMultiUserID = values[1] as string;

            string sResult = null;
            int nParameter = ((parameter != null) && (parameter is int)) ? (int)parameter : PARAMETER_NAME;
            string sUserName = "";
            // A single owner is wrapped in a one-entry list and encoded with ToMultiUserID, so
            // both cases are decoded the same way by FromMultiUserID.
            if (string.IsNullOrWhiteSpace(sMultiUserID) && (lUserID > 0))
            {
                //if the list is empty but there is a single owner, use the single owner
                List<MultiUserOwnerInfo> singleList = new List<MultiUserOwnerInfo>();
                MultiUserOwnerInfo singleEntry = new MultiUserOwnerInfo();
                singleEntry.UserID = lUserID;
                singleList.Add(singleEntry);
                sMultiUserID = BaseTable.ToMultiUserID(singleList);
            }
            List <MultiUserOwnerInfo> multiUserList = BaseTable.FromMultiUserID(sMultiUserID);
            if ((multiUserList != null) && (multiUserList.Count > 0))
            {
                //get all the names
                foreach (MultiUserOwnerInfo user in multiUserList)
                {
                    // IDs of 0, and IDs that are not in the map, are left out. For IDs 3 and 9
                    // with only 3 mapped, the result is just 3's name. If none are mapped the name
                    // stays "" rather than "Everyone".
                    if ((user.UserID > 0) && UserIDToUserName.ContainsKey(user.UserID))
                    {
                        //add a separator if there is already a name in the list
                        if (sUserName.Length > 0)
                            sUserName += ", ";
                        sUserName += UserIDToUserName[user.UserID];
                    }
                }
            }
            // The "Everyone" or blank fallback applies only when the decoded list is null or
            // empty.
            if ((multiUserList == null) || (multiUserList.Count == 0))
            {
                sUserName = BlankIfNoOwner ? "" : App.GetString("Everyone");
            }
            if (nParameter == PARAMETER_NAME)
                sResult = sUserName;
            else if (nParameter == PARAMETER_OWNED_BY_NAME)
                sResult = App.GetString("OwnedBy", sUserName);
            else if (nParameter == PARAMETER_SCHEDULED_FOR_NAME)
                sResult = App.GetString("ScheduledFor", sUserName);
            return sResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
