/*
 * Picks a WPF DataTemplate for each follow-up list entry from its RecordType. Event, Task and
 * History each map to one template property set by the owner of the selector.
 */
using QuaviRex.Pages.TaskPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Database;
using System.Windows;
using System.Windows.Controls;

namespace DraneBex.WPF
{
    public class FollowupItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EventTemplate { get; set; }
        public DataTemplate TaskTemplate { get; set; }
        public DataTemplate HistoryTemplate { get; set; }
        /// <summary>
        /// Returns null for a null item, an object that is not a FollowupItem, or any other
        /// RecordType, which matches what the base DataTemplateSelector returns. A template
        /// property left unset also yields null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = null;
            if (item != null)
            {
                FollowupItem followupItem = item as FollowupItem;
                if (followupItem != null)
                {
                    switch (followupItem.RecordType)
                    {
                        case BaseTable.RecordType.Event:
                        {
                            dataTemplate = EventTemplate;
                        }
                        break;
                        case BaseTable.RecordType.Task:
                        {
                            dataTemplate = TaskTemplate;
                        }
                        break;
                        case BaseTable.RecordType.History:
                        {
                            dataTemplate = HistoryTemplate;
                        }
                        break;
                        // Any RecordType other than Event, Task and History ends here and leaves
                        // dataTemplate null.
                        default:
                        {
                            // shouldn't get here
                        }
                        break;
                    }
                }
            }
            return dataTemplate;
        }
    }
}
