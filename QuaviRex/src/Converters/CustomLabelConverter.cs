/*
 * Supplies display names for up to twenty numbered custom fields, using labels the user has
 * defined and falling back to localized default names. The parameter gives a one-based field
 * index. Convert shows the stored text, or the field's label when that text is blank. ConvertBack
 * returns null when the entered text equals the user or default label, so a label is not stored as
 * data. Labels are read once, lazily, into UserLabels: from the Userfields table for contacts, or
 * from deal preferences for deals.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using QuaviRex.Database;
using QuaviRex.Options;

namespace QuaviRex.Converters
{
    public class CustomLabelConverter : IValueConverter
    {
        /// <summary>
        /// Must be set before the first conversion, because LoadUserLabels reads it only when
        /// UserLabels is still null.
        /// </summary>
        public BaseTable.RecordType RecordType;
        /// <summary>
        /// Index 0 holds field 1. This stays null until the database is open, so loading is retried
        /// on later calls.
        /// </summary>
        private String[] UserLabels;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sFieldName = null;
            int index = (-1);
            if (parameter != null)
            {
                if (parameter is int) {
                    index = (int)parameter;
                }
                if (parameter is string) {
                    // A numeric string is converted, but a non-numeric one makes Convert.ToInt32
                    // throw FormatException.
                    index = System.Convert.ToInt32(parameter);
                }
            }

            /// In order for users to show only custom labels where needed, we are allowing the user to set this to blank
            if ((value == null) || (string.IsNullOrWhiteSpace(value as string))) {
                // No value for the label (first time they've seen it)
                sFieldName = GetCustomLabel(index);
            }

            // A non-blank value passes through as its text, and so does a blank one with no label
            // found. A null value stays null.
            if (string.IsNullOrWhiteSpace(sFieldName)) {
                sFieldName = (value != null) ? (value.ToString()) : (null);
            }
            return sFieldName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = value;
            int index = (-1);
            // As in Convert, the parameter may be an int or a numeric string.
            if ((parameter != null) && (parameter is int))
            {
                index = (int)parameter;
            }
            else if (parameter is string)
            {
                index = System.Convert.ToInt32(parameter);
            }
            String sCustomValue = GetCustomLabel(index);
            String sDefaultCustomLabel = GetDefaultCustomLabel(index);

            // Nothing is cleared unless both labels exist for this index. Indexes outside 1 to 20
            // get no default label, so their values are returned unchanged.
            if ((!string.IsNullOrWhiteSpace(sDefaultCustomLabel)) && (!string.IsNullOrWhiteSpace(sCustomValue)) && (value is String))
            {
                String sInput = value as String;
                // The comparison is ordinal and case-sensitive, so a label typed in different case
                // is kept as data.
                if ((string.Equals(sInput, sCustomValue)) || (string.Equals(sInput, sDefaultCustomLabel)))
                {
                    result = null;
                }
            }

            return result;
        }

        private String GetDefaultCustomLabel(int index) {
            String sName = null;
            switch (index)
            {
                case 1:
                    sName = App.GetString("Custom1");
                    break;

                case 2:
                    sName = App.GetString("Custom2");
                    break;

                case 3:
                    sName = App.GetString("Custom3");
                    break;

                case 4:
                    sName = App.GetString("Custom4");
                    break;

                case 5:
                    sName = App.GetString("Custom5");
                    break;

                case 6:
                    sName = App.GetString("Custom6");
                    break;

                case 7:
                    sName = App.GetString("Custom7");
                    break;

                case 8:
                    sName = App.GetString("Custom8");
                    break;

                case 9:
                    sName = App.GetString("Custom9");
                    break;

                case 10:
                    sName = App.GetString("Custom10");
                    break;

                case 11:
                    sName = App.GetString("Custom11");
                    break;

                case 12:
                    sName = App.GetString("Custom12");
                    break;

                case 13:
                    sName = App.GetString("Custom13");
                    break;

                case 14:
                    sName = App.GetString("Custom14");
                    break;

                case 15:
                    sName = App.GetString("Custom15");
                    break;

                case 16:
                    sName = App.GetString("Custom16");
                    break;

                case 17:
                    sName = App.GetString("Custom17");
                    break;

                case 18:
                    sName = App.GetString("Custom18");
                    break;

                case 19:
                    sName = App.GetString("Custom19");
                    break;

                case 20:
                    sName = App.GetString("Custom20");
                    break;
            };
            return sName;
        }

        private String GetCustomLabel(int index) {
            if (UserLabels == null) {
                LoadUserLabels();
            }
            // Out-of-range indexes, including the -1 used when no parameter is given, give an
            // empty string.
            if ((UserLabels != null) && (index >= 1) && (index <= UserLabels.Length)) {
				return UserLabels[index-1];
		    }
		    return "";
        }

        private void LoadUserLabels() {
            string sValue = null;
		    // Returning before the array is created keeps UserLabels null, so the next call tries
		    // again once the database is open.
		    if ((App.DB == null) || (!App.DB.IsOpen)) {
			    return;
		    }

            UserLabels = new string[20];
            if (RecordType == BaseTable.RecordType.Contact)
            {
                using (DataTable dt = App.DB.Userfields.GetRecords())
                {
                    if ((dt != null) && (dt.Rows.Count > 0))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Get field name
                            sValue = row[1] as string;
                            if (!string.IsNullOrWhiteSpace(sValue))
                            {
                                // Column 1 holds the name and column 2 the one-based field number,
                                // stored as a long. Rows with a blank name or a number outside 1
                                // to 20 are skipped.
                                int iIndex = (int)((long)row[2]);
                                if ((iIndex >= 1) && (iIndex <= 20))
                                {
                                    UserLabels[iIndex - 1] = sValue;
                                }
                            }
                        }
                    }
                }
            }
            else
            if (RecordType == BaseTable.RecordType.Deal)
            {
                // Deals have only two user labels, and the other eighteen slots fall back to
                // defaults below.
                UserLabels[0] = App.Prefs.Deals.UserLabel1;
                UserLabels[1] = App.Prefs.Deals.UserLabel2;
            }

            // Each empty slot is filled with the localized default for its number, such as
            // "Custom7" for slot 7.
            for (int i = 1; i <= 20; i++)
            {
                if (string.IsNullOrWhiteSpace(UserLabels[i - 1]))
                {
                    UserLabels[i - 1] = App.GetString("Custom" + i.ToString());
                }
            }
        }
    }
}
