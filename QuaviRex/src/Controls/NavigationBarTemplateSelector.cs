/*
 * Picks the data template for each navigation bar item: a NavigationBarOption with IsSyncOption
 * set gets SyncProgressTemplate, any other NavigationBarOption gets ButtonTemplate, and a null
 * item or any other type gets null.
 */
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Objects;

namespace QuaviRex.Controls
{
    public class NavigationBarTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ButtonTemplate
        {
            get;
            set;
        }

        public DataTemplate SyncProgressTemplate
        {
            get;set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate SelectedTemplate = null;
            if (item != null)
            {
                var OBJ = item as NavigationBarOption;
                if (OBJ != null)
                {
                    // SyncProgressNavigationBarOption's constructors set this flag, so those
                    // options get the progress template.
                    if (OBJ.IsSyncOption)
                    {
                        SelectedTemplate = SyncProgressTemplate;
                    }
                    else
                    {
                        SelectedTemplate = ButtonTemplate;
                    }
                }
            }
            return SelectedTemplate;
        }
    }
}
