/*
 * Shows a record's view page inside a frame, used as hover or tooltip content. Setting the ID,
 * internal ID, record type or the whole pair calls OnRecordIDChanged, which picks a page URI from
 * the record type and navigates FrameRecord to it. Once a page arrives, FrameRecord_Navigated
 * passes it the current ids and a tooltip flag and subscribes to its load-complete event. That
 * event makes this control and a ToolTip parent visible. A stopped navigation re-runs the same
 * routine, and the other frame events are only logged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Runtime;

using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Pages.ExpensePages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.DealPages;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for EventHoverView.xaml
    /// </summary>
    public partial class EventHoverView : UserControl, INotifyPropertyChanged
    {
        private const string TAG = "EventHoverView";

        /// <summary>
        /// Bundles both ids with a record type, which defaults to Event, so they can be applied
        /// together.
        /// </summary>
        public class EventIDPair
        {
            public long ID;
            public long InternalID;

            public Database.BaseTable.RecordType Type = Database.BaseTable.RecordType.Event;

            public EventIDPair(long lID, long lInternalID)
            {
                ID = lID;
                InternalID = lInternalID;
            }

            public EventIDPair(long lID, long lInternalID, Database.BaseTable.RecordType type) : this(lID, lInternalID)
            {
                this.Type = type;
            }
        }

        private long _RecordID = 0;

        public EventIDPair IDPair
        {
            get { return new EventIDPair(RecordID, RecordInternalID); }
            // Writes the backing fields directly, so OnRecordIDChanged runs once for the whole
            // pair rather than once per property.
            set { _RecordID = value.ID; _RecordInternalID = value.InternalID; _RecordType = value.Type; this.OnRecordIDChanged(); }
        }
        public long RecordID
        {
            get { return _RecordID; }
            // Each individual setter navigates at once, so setting several properties one after
            // another can navigate more than once unless earlier calls return early on zero ids.
            set { _RecordID = value; this.OnRecordIDChanged(); }
        }

        private long _RecordInternalID = 0;
        public long RecordInternalID
        {
            get { return _RecordInternalID; }
            set { _RecordInternalID = value; this.OnRecordIDChanged(); }
        }
        private Database.BaseTable.RecordType _RecordType = Database.BaseTable.RecordType.Event;
        public Database.BaseTable.RecordType RecordType
        {
            get { return _RecordType; }
            set { _RecordType = value; this.OnRecordIDChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Scales content to 70% by default; the setter raises PropertyChanged so bindings pick up
        /// a replacement transform.
        /// </summary>
        private ScaleTransform _TransformLayout = new ScaleTransform(0.7, 0.7);
        public ScaleTransform TransformLayout
		{
			get { return _TransformLayout; }
			set { _TransformLayout = value; OnPropertyChanged("TransformLayout"); }
		}

        public EventHoverView()
        {
            InitializeComponent();
        }

        private void OnRecordIDChanged()
        {
            // A zero ID means no record. The internal ID is required only when the type is Event;
            // for example, Contact with ID 5 and internal ID 0 still navigates.
            if (this.RecordID == 0) return;
            if (this.RecordInternalID == 0 && RecordType == Database.BaseTable.RecordType.Event) return;

            // All four event-related types share one view page. An unlisted type is logged and the
            // frame stays on whatever it shows.
            switch(this.RecordType)
            {
                case Database.BaseTable.RecordType.Contact:
                    this.FrameRecord.Navigate(ContactViewPage.NAVIGATE_URI );
                    break;
                case Database.BaseTable.RecordType.Task:
                    this.FrameRecord.Navigate(TaskViewPage.NAVIGATE_URI);
                    break;
                case Database.BaseTable.RecordType.Event:
                case Database.BaseTable.RecordType.EventInstance:
                case Database.BaseTable.RecordType.EventRecurrence:
                case Database.BaseTable.RecordType.EventException:
                    this.FrameRecord.Navigate(EventViewPage.NAVIGATE_URI);
                    break;
                case Database.BaseTable.RecordType.Memo:
                    this.FrameRecord.Navigate(MemoViewPage.NAVIGATE_URI);
                    break;
                case Database.BaseTable.RecordType.History:
                    this.FrameRecord.Navigate(HistoryViewPage.NAVIGATE_URI);
                    break;
                case Database.BaseTable.RecordType.Expense:
                    this.FrameRecord.Navigate(ExpenseViewPage.NAVIGATE_URI);
                    break;
                case Database.BaseTable.RecordType.Deal:
                    this.FrameRecord.Navigate(DealViewPage.NAVIGATE_URI);
                    break;
                case Database.BaseTable.RecordType.ContactNote:
                    this.FrameRecord.Navigate(ContactNoteViewPage.NAVIGATE_URI);
                    break;
                default:
                    Log.e(TAG, "OnRecordIDChanged() Unsupported record type: " + this.RecordType.ToString());
                    break;
            }
        }

        private void FrameRecord_Navigated(object sender, NavigationEventArgs e)
        {
            // Navigate only takes a URI, so the ids reach the page here after the frame has
            // created it.
            var basePage = e.Content as Pages.BaseViewPage;

            // Subscribing before the parameters are set means visibility changes only after the
            // page reports its record loaded.
            basePage.RecordLoadComplete += FrameRecord_RecordLoadComplete;
            Pages.PageParameters parameters = new Pages.PageParameters();
            parameters.Add("id", this.RecordID);
            parameters.Add("internalid", this.RecordInternalID);
            // Passed as a long, like the two ids, to mark the page as shown inside a tooltip.
            parameters.Add("isTooltip", 1L);
            basePage.Parameters = parameters;



        }

        private void FrameRecord_RecordLoadComplete(object sender, RoutedEventArgs e)
        {
            // Reveals this control, and also the enclosing ToolTip when that is the direct parent.
            this.Visibility = Visibility.Visible;
            if ((this.Parent as ToolTip) != null)
            {
                (this.Parent as ToolTip).Visibility = Visibility.Visible;

            }
        }

		protected void OnPropertyChanged(string sProperty)
		{
			// With no subscribers the event is null and nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
			}
		}

		private void FrameRecord_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Failures are only logged, and no retry follows.
            Log.d(TAG, "FrameRecord_NavigationFailed()");
        }

        private void FrameRecord_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Log.d(TAG, "FrameRecord_Navigating()");


        }

        private void FrameRecord_NavigationProgress(object sender, NavigationProgressEventArgs e)
        {
            Log.d(TAG, "FrameRecord_NavigationProgress()");
        }

        private void FrameRecord_NavigationStopped(object sender, NavigationEventArgs e)
        {
            Log.d(TAG, "FrameRecord_NavigationStopped()");
            // Re-runs navigation with the current ids and type, so a stopped load is attempted
            // again.
            OnRecordIDChanged();

        }

    }
}
