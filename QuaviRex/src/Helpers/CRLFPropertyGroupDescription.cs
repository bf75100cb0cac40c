using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Windows.Data;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Group description whose name matching ignores differences in line endings and surrounding
    /// whitespace, so "a\r\nb" and "a\nb " fall into the same group.
    /// </summary>
    class CRLFPropertyGroupDescription : PropertyGroupDescription
    {
        string PropertyName2 = null;
        IMultiValueConverter MultiConverter = null;

        public CRLFPropertyGroupDescription(string propertyName, IValueConverter converter)
            : base(propertyName, converter) { }

        /// <summary>
        /// With a multi-value converter and a second property name, group names come from two row
        /// columns instead of one property.
        /// </summary>
        public CRLFPropertyGroupDescription(string propertyName, string sPropertyName2, IMultiValueConverter converter)
            : base(propertyName, null) 
        {
            PropertyName2 = sPropertyName2;
            MultiConverter = converter;
        }

        public override bool NamesMatch(object groupName, object itemName)
        {
            if (groupName is string)
            {
                string sGroupName = groupName as string;
                // Only strings containing "\n" are normalized; a value with lone "\r" breaks and
                // no "\n" is compared unchanged, as is its trailing whitespace.
                if (sGroupName.IndexOf("\n") >= 0)
                {
                    // make sure crlfs are formatted the same when comparing
                    sGroupName = sGroupName.Replace("\r\n", "\n");
                    sGroupName = sGroupName.Replace("\r", "\n");
                    sGroupName = sGroupName.Trim();
                    groupName = sGroupName;
                }
            }
            if (itemName is string)
            {
                string sItemName = itemName as string;
                if (sItemName.IndexOf("\n") >= 0)
                {
                    // make sure crlfs are formatted the same when comparing
                    sItemName = sItemName.Replace("\r\n", "\n");
                    sItemName = sItemName.Replace("\r", "\n");
                    sItemName = sItemName.Trim();
                    itemName = sItemName;
                }
            }
            return base.NamesMatch(groupName, itemName);
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {

            // The two-column path applies only to DataRowView items; any other item, or a missing
            // converter or second name, falls back to the single-property grouping.
            if (MultiConverter != null && !string.IsNullOrWhiteSpace(PropertyName2) &&
                    item is DataRowView)
            {
                DataRow row = (item as DataRowView).Row;
                // Column order here is the order the multi converter receives: first the base
                // property, then the second one.
                object[] values = new object[2] { row[PropertyName], row[PropertyName2] };
                return MultiConverter.Convert(values, typeof(string), null, culture);
            }

            return base.GroupNameFromItem(item, level, culture);
        }
    }
}
