/*
 * Formats contact group names for display by stripping a leading "Group:" prefix, and the "Acct:"
 * or "Proj:" prefix when ShowAcctLabel or ShowProjLabel is off, matching case-insensitively and
 * trimming what remains. The multi-value form picks one name from several candidates: the first
 * value with a strippable prefix wins, otherwise the first other nonblank string. ConvertBack adds
 * "Group: " to a nonblank name lacking it, so edited names are written back in prefixed form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using QuaviRex.Prefs;

namespace QuaviRex.Converters
{
    public class ContactGroupNameConverter : IValueConverter, IMultiValueConverter
    {
        /* usage:
         * 
         * <Label Style="{x:Static dw:DejaTheme.ContactListGroupHeader}" Content="{Binding Groups[0], Mode=OneWay, Converter={dw:ContactGroupNameConverter}, UpdateSourceTrigger=PropertyChanged}"/>
         */

        public bool ShowAcctLabel = true;
        /// <summary>
        /// When either flag is false, its prefix is removed for display just like "Group:"; both
        /// default to keeping the label.
        /// </summary>
        public bool ShowProjLabel = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string strValue = value as string;

                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    // For example "group:  Sales " becomes "Sales": Substring(6) drops the
                    // six-character prefix and Trim removes the spaces. Strings without a matching
                    // prefix, blank strings and non-strings are returned unchanged.
                    if (strValue.StartsWith("Group:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strValue = strValue.Substring(6).Trim();
                        value = strValue;
                    }
                    else if (!ShowAcctLabel && strValue.StartsWith("Acct:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strValue = strValue.Substring(5).Trim();
                        value = strValue;
                    }
                    else if (!ShowProjLabel && strValue.StartsWith("Proj:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strValue = strValue.Substring(5).Trim();
                        value = strValue;
                    }
                }
            }

            return value;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return null;

            List<string> strValues = new List<string>();
            object result = null;

            // The scan stops at the first value that yields a stripped name even if earlier values
            // were plain names, so ["Sales", "Group: East"] gives "East". A value of just "Group:"
            // yields an empty string, which is non-null and also ends the scan.
            foreach (object value in values)
            {
                if (value is string)
                {
                    string strValue = value as string;

                    // Here the "Group:" prefix is always stripped, as in the single-value Convert.
                    if (strValue.StartsWith("Group:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = strValue.Substring(6).Trim();
                    }
                    else if (!ShowAcctLabel && strValue.StartsWith("Acct:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = strValue.Substring(5).Trim();
                    }
                    else if (!ShowProjLabel && strValue.StartsWith("Proj:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = strValue.Substring(5).Trim();
                    }
                    else if (!string.IsNullOrWhiteSpace(strValue))
                    {
                        strValues.Add(strValue);
                    }
                }

                if (result != null)
                    break;
            }

            // Only when no prefixed value was found does the first plain name win; with none at
            // all, null is returned.
            if (result == null && strValues.Count > 0)
                result = strValues[0];

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string strValue = value as string;

                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    // The prefix check is case-insensitive, so "group: x" is kept as typed rather
                    // than prefixed twice; blank, null and non-string values pass through
                    // unchanged.
                    if (!strValue.StartsWith("Group:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strValue = "Group: " + strValue;
                    }

                    value = strValue;
                }
            }

            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
