/*
 * Defines the row model for a follow-up list and chooses its display template. FollowupItem holds
 * one event, task, history or deal entry, or a marker row for the current time.
 * FollowupItemTemplateSelector picks a template from the marker flag first and then from the
 * record type.
 */
using QuaviRex.Database;
using static QuaviRex.Database.Histories;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    public class FollowupItem
    {
        public long ID { get; set; } = 0;
        public long InternalID { get; set; } = 0;
        public string? Subject { get; set; } = null;
        public string? Emoji { get; set; } = null;

        /// <summary>
        /// Produces "(Type) Subject StartTime", leaving the time out while StartTime is still
        /// MinValue. A null Subject becomes an empty string.
        /// </summary>
        public override string ToString()
        {
            string sTimestamp = Subject ?? "";
            if (this.StartTime != DateTime.MinValue)
            {
                return "(" + this.RecordType.ToString() + ") " + sTimestamp + " " + this.StartTime.ToString();
            }
            else
            {
                return "(" + this.RecordType.ToString() + ") " + sTimestamp;

            }
        }

        public BaseTable.RecordType RecordType { get; set; } = BaseTable.RecordType.Event;
        public bool IsAllday { get; set; } = false;
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public DateTime EndTime { get; set; } = DateTime.MinValue;
        public DateTime AlarmTime { get; set; } = DateTime.MinValue;
        public long Priority { get; set; } = 0;
        public string PriorityString { get; set; }
        public string? Category { get; set; } = null;
        public string? MultiCategory { get; set; } = null;
        public string? Location { get; set; } = null;
        public bool Completed { get; set; } = false;
        public string? Status { get; set; }
        public HistoryType HistoryType { get; set; } = HistoryType.Event;
        public FollowupItemType FollowupType { get; set; } = FollowupItemType.NextAction;
        public string? NoteLine { get; set; } = null;
        /// <summary>
        /// When true, the selector shows the now-separator template regardless of RecordType.
        /// </summary>
        public bool IsCurrentTimeSeparator { get; set; } = false;
        public string? MultiContactNames { get; set; } = null;
        public string? MultiContactIds { get; set; } = null;
        public long UserID { get; set; } = 0;
        public string? MultiUserID { get; set; } = null;
        public string? RRule { get; set; } = null;
    }

    public class FollowupItemTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public DataTemplate? EventTemplate { get; set; } = null;
        public DataTemplate? TaskTemplate { get; set; } = null;
        public DataTemplate? HistoryTemplate { get; set; } = null;
        public DataTemplate? DealTemplate { get; set; } = null;

        public DataTemplate? NowSeparatorTemplate { get; set; } = null;


        /// <summary>
        /// Returns null for null input, non-FollowupItem items and record types not listed here.
        /// WPF then falls back to its default item display. A template property left null also
        /// yields null.
        /// </summary>
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate? templateRetval = null;

            if (item != null)
            {
                FollowupItem? followupitem = item as FollowupItem;
                if (followupitem != null)
                {
                    if (followupitem.IsCurrentTimeSeparator)
                    {
                        templateRetval = this.NowSeparatorTemplate;
                    }
                    else
                    {
                        switch (followupitem.RecordType)
                        {
                            // All four event kinds, whether local, remotely stored, device
                            // calendar or holiday, share one event template.
                            case BaseTable.RecordType.Event:
                            case BaseTable.RecordType.EventRemoteStored:
                            case BaseTable.RecordType.EventDeviceCalendar:
                            case BaseTable.RecordType.EventHoliday:
                                templateRetval = this.EventTemplate;
                                break;
                            case BaseTable.RecordType.Task:
                                templateRetval = this.TaskTemplate;
                                break;
                            case BaseTable.RecordType.History:
                                templateRetval = this.HistoryTemplate;
                                break;
                            case BaseTable.RecordType.Deal:
                                templateRetval = this.DealTemplate;
                                break;
                        }      
                    }            
                }
            }

            return templateRetval;
        }
    }
}
