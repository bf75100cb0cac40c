/*
 * Shows one contact note. LoadRecord reads the record on a background task and applies it on the
 * UI scheduler. When the table is not yet decrypted, a modal delay box waits until that
 * continuation closes it. UpdateRecord stamps modifiedHH with the current UTC time before saving
 * and raising the changed notification. Scrolling down turns off the length-limiting converter and
 * re-creates the note binding, so the full text appears.
 */
using System;
using System.Windows.Controls;
using System.Windows.Automation;
using QuaviRex.Helpers;
using QuaviRex.Database;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Interaction logic for ContactNoteViewPage.xaml
    /// </summary>
    public partial class ContactNoteViewPage : BaseViewPage
    {
        private const string TAG = "ContactNoteViewPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactNoteViewPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override Controls.TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("Notes"); } }
        protected override Controls.EditableTextBlock NoteFieldControl2 { get { return EditableTextBlockNote; } }
        protected override System.Windows.IInputElement AlternateNoteArea { get { return ScrollViewerMain; } }
        protected override Uri EditPageUri { get { return ContactNoteEditPage.NAVIGATE_URI; } }
        protected override Controls.SearchListControl SearchNoteControl { get { return SearchNoteControlXaml; } }
        protected override Controls.TopBarControl TopBarNoteControl { get { return TopBarNoteControlXaml; } }
        protected override string IDField { get { return "autoid"; } }
        /// <summary>
        /// Same column that UpdateRecord stamps on every save.
        /// </summary>
        protected override string ModifiedField { get { return "modifiedHH"; } }

        /// <summary>
        /// The note bar is hidden when the page is shown as a tooltip.
        /// </summary>
        public bool IsNoteBarVisible { get { return !IsTooltip; } }

        public ContactNoteViewPage()
        {
            InitializeComponent();

            PageRecordType = BaseTable.RecordType.ContactNote;

            AddDBTableMonitor("contactnotes");
        }

        protected override void LoadRecord()
        {
            base.LoadRecord();

            DialogDelayBox delay = null;
            // The read runs off the UI thread. The continuation runs on TaskSchedulerUI, so
            // RecordTable and DataContext are set on the UI thread, and only when IsRecordSame
            // reports a different record.
            System.Threading.Tasks.Task.Run(() => App.DB.ContactNotes.GetRecord(RecordID)).ContinueWith(T =>
            {
                try
                {
                    if (!IsRecordSame(T.Result))
                    {
                        RecordTable = T.Result;
                        DataContext = RecordsToItemsSource(RecordTable);
                        ResetStringLimitConverter("StringLimitConverter");
                    }
                }
                finally
                {
                    // The finally block closes the delay box even when reading T.Result throws.
                    if (delay != null)
                        delay.Close();
                }
                Log.d(TAG, "LoadRecord(" + GetField(PARAMETER_SUBJECT) + ")");
            }, TaskSchedulerUI);
            // When single-record decryption is not ready, a modal box is shown, and ShowDialog
            // blocks here until the continuation closes it.
            if (!App.DB.ContactNotes.IsDecryptedForSingleRecord)
            {
                delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
                delay.ShowDialog();
            }
        }

        protected override void UpdateCategory(string sCategoryList)
        {
            // NOT SUPPORTED
        }

        protected override void UpdateRecord(long lID, System.Collections.Generic.Dictionary<string, object> values)
        {
            base.UpdateRecord(lID, values);
            // Runs after base.UpdateRecord and overwrites any modifiedHH already in values, so
            // each save records the current UTC time.
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.ContactNotes.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.ContactNote, lID);
        }

        private void ButtonDateAndTime_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddDateTimeStamp(2, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Acts only after scrolling past the top, only while the converter is enabled, and
            // only when the note is longer than the StringLimitLength resource. Example: with a
            // limit of 500, an 800-character note gets its full text back.
            if (e.VerticalOffset > 0)
            {
                // user scrolled the window, show full text (i.e. no more StringLimitConverting)
                Converters.StringLimitConverter converter = FindResource("StringLimitConverter") as Converters.StringLimitConverter;
                if (converter != null && converter.IsEnabled)
                {
                    string note = GetFieldString(PARAMETER_NOTE, null);
                    int limitLength = (int)(FindResource("StringLimitLength") ?? 0);
                    if (limitLength > 0 && note != null && note.Length > limitLength)
                    {
                        // disable converter on StringLimitLength
                        converter.IsEnabled = false;
                        // re-bind the field value to the EditableTextBlock
                        var binding = System.Windows.Data.BindingOperations.GetBinding(EditableTextBlockNote, Controls.EditableTextBlock.TextViewProperty);
                        // Clearing and re-setting the same binding makes it re-evaluate, so the
                        // now-disabled converter no longer cuts the text.
                        System.Windows.Data.BindingOperations.ClearBinding(EditableTextBlockNote, Controls.EditableTextBlock.TextViewProperty);
                        System.Windows.Data.BindingOperations.SetBinding(EditableTextBlockNote, Controls.EditableTextBlock.TextViewProperty, binding);
                    }
                }
            }
        }
    }
}
