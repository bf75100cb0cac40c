/*
 * Chooses the user-info template from one switch instead of from the item. Every item gets
 * DetailsTemplate when IncludeDetails is set, and CountsTemplate otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.DashboardPages
{
    public class UserInfoDataTemplateSelector : DataTemplateSelector
    {
        #region Properties
        //[Properties]

        public bool IncludeDetails { get; set; }
        public DataTemplate DetailsTemplate { get; set; }
        public DataTemplate CountsTemplate { get; set; }

        #endregion

        #region Template Configuration
        //[Template Configuration]

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // The item and container are ignored, so all items share one template.
            if(IncludeDetails)
            {
                return DetailsTemplate;
            }
            else
            {
                return CountsTemplate;
            }
        }

        #endregion
    }
}
