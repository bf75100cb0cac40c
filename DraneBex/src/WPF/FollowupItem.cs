/*
 * Holds the display data for one follow-up entry; FollowupItemTemplateSelector reads its
 * RecordType to pick a WPF template.
 */
using QuaviRex.Pages.TaskPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DraneBex.WPF
{
    /// <summary>
    /// Plain property bag with no change notification, so a value set after the item is shown does
    /// not reach bound views.
    /// </summary>
    public class FollowupItem
    {
        #region Properties (public)
        /// <summary>
        /// Defaults to Event, so an item whose type is never set gets the event template.
        /// </summary>
        public BaseTable.RecordType RecordType { get; set; } = BaseTable.RecordType.Event;
        public long ID { get; set; }
        public long InternalID { get; set; }
        /// <summary>
        /// DateTime.MinValue is the default when no start time is assigned.
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public string Subject { get; set; }
        public string Emoji { get; set; }
        public long Priority { get; set; }
        public string PriorityString { get; set; }
        public string Category { get; set; }
        public string MultiCategory { get; set; }
        public string Location { get; set; }
        public bool Completed { get; set; }
        public string Status { get; set; }
        public string NoteLine { get; set; }
        public Histories.HistoryType HistoryType { get; set; } = Histories.HistoryType.Event;
        /// <summary>
        /// FollowupType is a public field, not a property; WPF binding paths resolve only
        /// properties.
        /// </summary>
        public FollowupItemType FollowupType = FollowupItemType.NextAction;
        public List<Color> Colors { get; set; }

        #endregion Properties

        #region Methods (public)
        public FollowupItem()
        {
        }
        #endregion Methods
    }
}
