/*
 * Chooses a template per item: a DataRowView whose PrivateField column holds 1 gets
 * PrivateTemplate; any other item goes to DefaultTemplateSelector when one is set, otherwise to
 * DefaultTemplate.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    public class MaskPrivateDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate PrivateTemplate { get; set; }
        public DataTemplateSelector DefaultTemplateSelector { get; set; }
        public string PrivateField { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The column value is unboxed as long, so the column must hold a 64-bit integer. Items
            // that are not DataRowView skip this test.
            if (item is DataRowView row && (long)row.Row[PrivateField] == 1)
                return PrivateTemplate;

            if (DefaultTemplateSelector != null)
                return DefaultTemplateSelector.SelectTemplate(item, container);

            return DefaultTemplate;
        }
    }

}
