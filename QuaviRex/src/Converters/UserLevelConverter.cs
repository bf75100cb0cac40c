/*
 * Turns a user level into a localized label. The level may be an Int64 database value or the
 * UserLevel enum, and DBNull gives "". Any other value, null included, keeps the Full default and
 * so shows the Full label. A number outside the four cases is logged and shown as its enum
 * ToString text. ConvertBack throws, so the binding must be one-way.
 */
using System;
using System.Windows.Data;
using QuaviRex.Database;

namespace QuaviRex.Converters
{
    /// <summary>
    /// Represents a UserLevel enum as a display string.
    /// </summary>
    public class UserLevelConverter : IValueConverter
    {
        private const string TAG = "UserLevelConverter";

        /// <summary>
        /// Convert the db value or UserLevel enum to a display string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                             System.Globalization.CultureInfo culture)
        {
            // This is the fallback returned if an exception is caught below.
            string result = ((value == null) ? "" : value.ToString());

            // The default level for values that are neither Int64 nor UserLevel.
            QuaviRex.Database.Users.UserLevel userLevel = QuaviRex.Database.Users.UserLevel.Full;
            try
            {
                if (value is System.DBNull)
                {
                    return "";
                }
                if (value is Int64)
                {
                    // Enum.ToObject also accepts numbers with no named member. Those reach the
                    // default case below.
                    userLevel = (QuaviRex.Database.Users.UserLevel)Enum.ToObject(typeof(QuaviRex.Database.Users.UserLevel), value);
                }
                else if (value is QuaviRex.Database.Users.UserLevel)
                {
                    userLevel = (QuaviRex.Database.Users.UserLevel)value;
                }
                switch (userLevel)
                {
                    case QuaviRex.Database.Users.UserLevel.Master:
                        result = QuaviRex.App.GetString("UserLevelMaster");
                        break;
                    case QuaviRex.Database.Users.UserLevel.Full:
                        result = QuaviRex.App.GetString("UserLevelFull");
                        break;
                    case QuaviRex.Database.Users.UserLevel.Limited:
                        result = QuaviRex.App.GetString("UserLevelLimited");
                        break;
                    case QuaviRex.Database.Users.UserLevel.ReadOnly:
                        result = QuaviRex.App.GetString("UserLevelReadOnly");
                        break;
                    default:
                        Log.e(TAG, "Convert() Unknown user level: " + userLevel);
                        result = userLevel.ToString();
                        break;
                }
            }
            catch (Exception ex)
            {
                // After an exception, result still holds the value's string form (or "" for null),
                // unless a label was already assigned.
                Log.e(TAG, "Convert()", ex);
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType,
                                 object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
