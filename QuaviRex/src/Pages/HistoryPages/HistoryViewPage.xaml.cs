/*
 * Shows one history record in a page. It loads the record from App.DB.Histories on a background
 * task and binds it on TaskSchedulerUI, keeping a DialogDelayBox up while single-record decryption
 * is not done. The category, priority and generic update paths each write a value dictionary that
 * includes a fresh modifiedHH, then raise OnRecordChanged. A hyperlink opens the linked email
 * through ThunderbirdHelper or an add-in message, chosen by the type code inside the email ID. The
 * static CreateWindow and ShowWindow host the page in a DialogWindow whose edit button opens
 * HistoryEditPage.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.TaskPages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QuaviRex.Pages.HistoryPages
{
    public partial class HistoryViewPage : BaseViewPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/HistoryPages/HistoryViewPage.xaml", System.UriKind.Relative);
        private const string TAG = "HistoryViewPage";
        /// <summary>
        /// Priority from before the last click; 0 means not yet seeded, and ButtonPriority_Click
        /// then seeds it with the current value.
        /// </summary>
        protected long PriorityPrevious = 0;

        override protected Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        override protected TopBarControl TopBarControl
        {
            get { return null; }
        }

        override protected string PageDisplayName
        {
            get { return App.GetString("DejaHistory"); }
        }

        override protected System.Windows.Controls.TextBlock NoteFieldControl
        {
            get { return null; }
        }

        override protected QuaviRex.Controls.EditableTextBlock NoteFieldControl2
        {
            get { return EditableTextBlockNote; }
        }

        override protected Uri EditPageUri
        {
            get { return HistoryEditPage.NAVIGATE_URI; }
        }

        override protected string IDField
        {
            get { return "_id"; }
        }

        override protected string ModifiedField
        {
            get { return "modifiedHH"; }
        }

        override protected QuaviRex.Controls.HtmlEditControls RichNoteFieldEditControl
        {
            get
            {
                return RichTextBoxEditControls;
            }
        }

        public Boolean IsEmailOpenable
        {
            get
            {
                var emailID = GetFieldString("emailID", null);
                // True only for a non-blank emailID other than 0; OnRecordLoaded raises the change
                // so bindings re-check it after each load.
                if (!string.IsNullOrWhiteSpace(emailID) && !emailID.Equals("0", StringComparison.InvariantCultureIgnoreCase))
                    return true;
                return false;
            }
        }

        public override string RecordDisplayName
        {
            get
            {
                String subject = GetFieldString(PARAMETER_SUBJECT, null);
                DateTime timeStamp = BaseTable.ToDateTime(GetFieldLong("timeStamp", 0));
                DateTime timeStampEnd = timeStamp;
                // Start and end are the same timestamp, so the range covers a single point. A
                // subject Call with range text R gives (R) Call, and a blank subject leaves just
                // (R) followed by a space.
                string dateRangeText = DateTimeFormatter.GetRelativeDateRange(timeStamp, timeStampEnd, false);

                if (string.IsNullOrWhiteSpace(subject))
                    subject = "";
                if (!string.IsNullOrWhiteSpace(dateRangeText))
                    subject = "(" + dateRangeText + ") " + subject;
                return subject;
            }
        }

        public HistoryViewPage()
        {
            InitializeComponent();
            UpdatePriorityConverter("PriorityConverter");
            PageRecordType = BaseTable.RecordType.History;
            AddDBTableMonitor("history");
        }

        override protected void LoadRecord()
        {
            base.LoadRecord();
            QuaviRex.Dialogs.DialogDelayBox delay = null;

            // The record is read off the UI thread. The continuation on TaskSchedulerUI rebinds
            // DataContext only when IsRecordSame reports different data, then refreshes
            // DateAndDurationText, which reads fields by index.
            Task <DataTable>.Run(() =>
            {
                return App.DB.Histories.GetRecord(RecordID);
            }
            ).ContinueWith((T) =>
            {
                try
                {
                    if (!IsRecordSame(T.Result))
                    {
                        RecordTable = T.Result;
                        DataContext = RecordsToItemsSource(RecordTable);
                        OnPropertyChanged(nameof(DateAndDurationText));
                    }
                }
                finally
                {
                    // delay is captured by the closure, so this sees the dialog assigned after the
                    // task was started; the finally closes it even if T.Result throws or the
                    // record is unchanged.
                    if (delay != null)
                    {
                        delay.Close();
                    }
                }
                return;
            }, TaskSchedulerUI);
            // The delay box is modal and shown only while single-record decryption is not done;
            // closing it is left to the continuation above.
            if (!App.DB.Histories.IsDecryptedForSingleRecord)
            {
                delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
                delay.ShowDialog();
            }
        }

        override protected void UpdateCategory(string sCategoryList)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // multiCategory gets the normalized full list and category only its first entry.
            values.Add("multiCategory", BaseTable.NormalizeList(sCategoryList));
            values.Add("category", BaseTable.FirstInList(sCategoryList));
            values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
            App.DB.Histories.UpdateRecord(RecordID, values);
            OnRecordChanged(BaseTable.RecordType.History, RecordID);
        }

        private void ButtonCategory_Click(object sender, RoutedEventArgs e)
        {
            ChangeCategory(GetFieldString(3));
        }

        new public string DateAndDurationText
        {
            get
            {
                String s = "";

                // The value at index 6 is read as a time, skipped when it equals
                // BaseTable.DateNotSet and otherwise shown in local time. The one at index 7 is a
                // duration, appended after a comma when positive, so a record with only a duration
                // shows just the duration text.
                DateTime startTime = BaseTable.ToDateTime(GetFieldLong(6));
                long lDuration = GetFieldLong(7);
                if (startTime != BaseTable.DateNotSet)
                    s = DateTimeFormatter.GetRelativeDate(startTime.ToLocalTime(), true);
                if (lDuration > 0)
                {
                    if (s.Length > 0)
                        s += ", ";
                    s += DateTimeFormatter.Duration((int)lDuration, false);
                }

                return s;
            }
        }

        private void ButtonPriority_Click(object sender, RoutedEventArgs e)
        {
            // On the first click the previous value is seeded with the current one.
            // GetNextPriority receives the current and previous priority, and the previous value
            // then moves to the priority before this change.
            if (PriorityPrevious == 0)
                PriorityPrevious = GetFieldLong(16);

            long newPriority = TaskListPage.GetNextPriority(GetFieldLong(16), PriorityPrevious);
            PriorityPrevious = GetFieldLong(16);

            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { "priority", newPriority },
                { "modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true) }
            };
            App.DB.Histories.UpdateRecord(RecordID, values);

            OnRecordChanged(BaseTable.RecordType.History, RecordID);
            // After the write the page reloads, and when a list page is attached, that list
            // refreshes too.
            Refresh();
            if (ListPage != null)
            {
                ListPage.RefreshList();
            }
        }

        private void LinkContactViewControl_LinkClicked(object source, LinkContactViewControl.LinkClickedArgs e)
        {
            QuaviRex.Pages.ContactPages.ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
        }

        private void LinkContactViewControl_EmailContacts(object sender, EventArgs e)
        {
            List<string> emails = GetEmailsFromContacts(GetFieldString(12, null), GetFieldString(13, null));
            SendEmailToLinkedContacts(emails);
        }

        override protected void UpdateRecord(long lID, Dictionary<string, object> values)
        {
            base.UpdateRecord(lID, values);
            // modifiedHH is added to the caller's own dictionary after the base call, so the
            // timestamp goes out in the same write.
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Histories.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.History, lID);
        }

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            AddDateTimeStamp(10, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        private void HyperlinkOpenEmail_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            String sEmailID = e.Uri.ToString();
            if (!string.IsNullOrWhiteSpace(sEmailID))
            {
                byte cEmailType;
                String sID;

                // SplitCLID separates a type code from the ID. Code 145 opens the email through
                // ThunderbirdHelper with the bare ID, and any other code takes the add-in path
                // with the full string.
                SyncHelper.SplitCLID(sEmailID, out cEmailType, out sID);
                bool bIsThunderbird = (cEmailType == 145);
                bool bIsOutlook = (cEmailType == 79 || cEmailType == 85);
                if (bIsThunderbird)
                {
                    // Open Thunderbird Email
                    ThunderbirdHelper.OpenEmail(sID);
                }
                else
                {
                    if (!OutlookMessageHelper.IsOutlookRunning)
                    {
                        // After the launch a background task on TaskScheduler.Default waits 2
                        // seconds. It then sends the add-in message up to 15 times, a second
                        // apart, stopping at the first success, so the UI thread never sleeps and
                        // delivery can take about 17 seconds.
                        OutlookMessageHelper.LaunchOutlook();
                        Task.Run(() =>
                        {
                            Thread.Sleep(2000);
                            return;
                        }
                        ).ContinueWith((T) =>
                        {
                            for (int i = 0; i < 15; i++)
                            {
                                if (App.CurrentApp.SendMessageToOutlookAddin(App.DJOWMessage.OpenEmail, sEmailID))
                                    break;
                                Thread.Sleep(1000);
                            }
                            return;
                        }
                        , TaskScheduler.Default);
                    }
                    else
                    {
                        App.CurrentApp.SendMessageToOutlookAddin(App.DJOWMessage.OpenEmail, sEmailID);
                    }
                }
            }
            // Marked handled for every ID, so the hyperlink's own navigation does not also run.
            e.Handled = true;
        }

        protected void ButtonChat_Click(object sender, RoutedEventArgs e)
        {
            StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
        }

        // static function to create and then show a dialog window containing an instance of this page
        public static void ShowWindow(long lHistoryID, Window parentWindow, PageParameters parametersExtra = null)
        {
            // Without a parent the window opens modeless and is activated; with one it opens
            // modal, and this call returns only after it closes.
            var window = CreateWindow(lHistoryID, parentWindow, parametersExtra);
            if (window != null)
            {
                if (parentWindow == null)
                {
                    window.Show();
                    window.Activate();
                }
                else
                {
                    window.ShowDialog();
                }
            }
        }

        public static DialogWindow CreateWindow(long lHistoryID, Window parentWindow, PageParameters parametersExtra = null)
        {
            PageParameters parameters = new PageParameters();
            parameters.Add(PARAMETER_ID, lHistoryID);
            // The page is marked as floating and as a dialog, and any extra parameters are merged
            // in after the ID.
            parameters.Add(PARAMETER_FLOATING, (long)1);
            parameters.Add(PARAMETER_IS_DIALOG, (long)1);
            if (parametersExtra != null)
                parameters.Add(parametersExtra);

            // The window's saved placement is kept under a name derived from this page's URI, so
            // every history view dialog shares it.
            string saveStateName = NAVIGATE_URI.ToString() + "_viewDialog";

            DialogWindow window = new DialogWindow(NAVIGATE_URI, App.GetString("DejaHistory"), parameters, SizeToContent.Manual, DefaultSize, saveStateName);
            if (parentWindow != null)
                window.Owner = parentWindow;
            window.CenterWindowIfNearEdge = true;
            window.TitleBarMiniMode = false;
            window.ShowTitleBar = true;
            window.HideTitleBarOnDeactivate = false;
            window.OKEditMode = DialogWindow.OKEditModeOption.Show;
            // The edit button opens HistoryEditPage for the same ID, parented to the original
            // parentWindow rather than to this dialog.
            window.EditClicked += delegate (object sender, RoutedEventArgs e)
            {
                HistoryEditPage.Show(parentWindow, lHistoryID);
            };
            return window;
        }

        override protected void OnRecordLoaded()
        {
            base.OnRecordLoaded();
            OnPropertyChanged(nameof(IsEmailOpenable));
        }
    }
}
