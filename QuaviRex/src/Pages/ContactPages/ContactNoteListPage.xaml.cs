/*
 * Lists contact notes, either for one contact or unfiltered, by giving BaseListPage its controls,
 * field names and a query. LoadRecords builds the SQL selection in stages: private filter, then
 * search filter, then contact filter. Each stage wraps the earlier text in parentheses and appends
 * its arguments in the same order as its ? placeholders. Assigning SelectedContactID, which
 * LoadParameters does, resets paging and reloads the list. Sort choices are saved to Prefs, and
 * date-based sorts switch the direction to DESC. Deletes remove the rows, refresh the owning
 * contact through UpdateContactNoteRecord, then reload the list.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Interaction logic for ContactNoteListPage.xaml
    /// </summary>
    public partial class ContactNoteListPage : BaseListPage
    {
        private const string TAG = "ContactNoteListPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactNoteListPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        /// <summary>
        /// Returns null, so notes supply no view page URI here; EditPageUri below points to
        /// ContactNoteEditPage instead.
        /// </summary>
        protected override Uri ViewPageUri { get { return null; } }
        protected override Uri EditPageUri { get { return ContactNoteEditPage.NAVIGATE_URI; } }
        protected override Uri MiniListPageUri { get { return null; } }
        protected override Uri NavigationUriDataGridPage { get { return null; } }

        protected override Controls.ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
        protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
        protected override string PageDisplayName { get { return App.GetString("Notes"); } }
        protected override Controls.TopBarControl TopBarControl { get { return TopBarOptionControl; } }
        protected override ListView ListControl { get { return ListViewRecords; } }
        /// <summary>
        /// Must match the "autoid" column that LoadRecords always selects.
        /// </summary>
        protected override string IDField { get { return "autoid"; } }
        /// <summary>
        /// Notes carry no user or category columns, so these stay null; LoadRecords also passes a
        /// null category list.
        /// </summary>
        protected override string UserField { get { return null; } }
        protected override string MultiUserField { get { return null; } }
        protected override string CategoryField { get { return null; } }
        protected override string MultiCategoryField { get { return null; } }
        protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
        protected override Frame ViewFrameControlList { get { return null; } }
        protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
        protected override Controls.SearchListControl SearchControl { get { return SearchListControl; } }
        protected override Controls.CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
        protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
        protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
        protected override bool LaunchListInSearchMode { get { return false; } }
        protected override GridSplitter GridSplitterRightSideControl { get { return null; } }
        protected override bool OpenViewOnSelection { get { return false; } }
        /// <summary>
        /// Each sort property is an ORDER BY fragment ending in SelectedSortDirection; the
        /// date-based ones add subject as a tiebreak with no direction of its own, so with DESC
        /// SortOrderTimestamp yields "contactnotes.date DESC, subject".
        /// </summary>
        private string SortOrderSubject { get { return "subject COLLATE NOCASE " + SelectedSortDirection; } }
        private string SortOrderTimestamp { get { return "contactnotes.date " + SelectedSortDirection + ", subject"; } }
        private string SortOrderMostRecent { get { return "contactnotes.modifiedHH " + SelectedSortDirection + ", subject"; } }
        private string SortOrderCreateDate { get { return "contactnotes.createDate " + SelectedSortDirection + ", subject"; } }
        /// <summary>
        /// -1 means no contact filter. 0 means the contact is not saved yet, and LoadRecords then
        /// filters on contactID -1. A positive value filters to that contact.
        /// </summary>
        private long _SelectedContactID = -1;
        private long SelectedContactID
        {
            get { return _SelectedContactID; }
            // Resetting both offsets and clearing the partial list before RefreshList makes the
            // new contact's notes load from the top. Writing _SelectedContactID directly, as
            // GetAddRecordParameters does, skips this reload.
            set
            {
                _SelectedContactID = value;
                HighestOffset = 0;
                LastOffset = 0;
                ClearPartialListNextLoad = true;
                ListControl.ScrollToTop();
                RefreshList();
            }
        }

        protected override bool ShowListItemHoverView { get { return true; } }
        /// <summary>
        /// HTML note controls apply only when the product supports them and the general preference
        /// is on.
        /// </summary>
        public bool IsHTMLNoteSupported { get { return Product.IsHTMLNoteSupported && Prefs.General.ShowHTMLControls; } }

        #region Search
        protected override bool IsSearchTextSupported { get { return true; } }
        #endregion Search

        #region Keyboard Shortcuts
        public System.Windows.Input.ICommand UpCommand { get; set; }
        public System.Windows.Input.ICommand DownCommand { get; set; }
        #endregion Keyboard Shortcuts

        public ContactNoteListPage()
        {
            InitializeComponent();

            MiniViewTitle = App.GetString("Notes");

            PrivateDataTemplteSelector = (DataTemplateSelector)FindResource("MaskPrivateDataTemplateSelector");

            // Names the column used by the private mask template selector; LoadRecords always
            // selects this column.
            PrivateField = "private";
            PageRecordType = BaseTable.RecordType.ContactNote;

            // Registers the contactnotes table with the base page's table monitor.
            AddDBTableMonitor("contactnotes");

            UseSearchInMiniMode = true;
        }

        protected override System.Data.DataTable LoadRecords(bool bAllFields = false)
        {
            string sCategoryList = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            int nLimit = 0;
            int nOffset = 0;

            // bAllFields selects every ContactNotes column; otherwise only the columns the list
            // items show are read.
            if (bAllFields)
                listFields.AddRange(ContactNotes.Fields.ALL_FIELDS);
            else
            {
                listFields.Add("autoid");
                listFields.Add(PARAMETER_SUBJECT);
                listFields.Add(PARAMETER_NOTE);
                listFields.Add("private");
                listFields.Add(PARAMETER_DATE);
            }

            // Subject order is the default, so a SelectedSortByID outside 0–4 still sorts by
            // subject.
            SelectedSortField = SortOrderSubject;
            SelectedGroupConverter = null;
            SelectedGroupField = null;

            // IDs match GetSortByOptions: 1 date, 2 subject, 3 modifiedHH (most recent), 4 create
            // date; 0 clears the sort field.
            switch (SelectedSortByID)
            {
                case 0:  // Unsorted
                    SelectedSortField = null;
                    break;
                case 2:  // Subject
                    SelectedSortField = SortOrderSubject;
                    break;
                case 1:  // Date/Time
                    SelectedSortField = SortOrderTimestamp;
                    break;
                case 3:
                    SelectedSortField = SortOrderMostRecent;
                    break;
                case 4:
                    SelectedSortField = SortOrderCreateDate;
                    break;
            }

            // Example: with private notes hidden and contact 42, the selection becomes
            // "((contactnotes.private=?)) AND (contactID=?)" with arguments "0" and "42", in the
            // same order as the placeholders.
            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                    sSelection = "(" + sSelection + ") AND ";
                sSelection += "(contactnotes.private=?)";
                listSelectionArgs.Add("0");
            }

            // Search needs at least two characters. If BuildSearchSelection returns an empty
            // selection, neither a filter nor a limit is added.
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string selection = null;
                List<string> listSelectionArgsSearch = null;
                selection = ContactNotes.BuildSearchSelection(SearchText, out listSelectionArgsSearch);

                if (!string.IsNullOrEmpty(selection))
                {
                    if (sSelection != null && sSelection.Length > 0)
                        sSelection = "(" + sSelection + ") AND (";
                    else
                        sSelection = "(";
                    sSelection += selection + ")";

                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    // Only a search caps the row count; otherwise nLimit stays 0.
                    nLimit = SEARCH_LIMIT;
                }
            }

            if (SelectedContactID != -1)
            {
                if (sSelection.Length > 0)
                    sSelection = "(" + sSelection + ") AND ";
                sSelection += "(contactID=?)";
                // A contact ID of 0 is sent as "-1", so the query does not match notes with
                // contactID 0.
                if (SelectedContactID != 0)
                    listSelectionArgs.Add(SelectedContactID.ToString());
                else
                    listSelectionArgs.Add("-1");
            }

            AddSortFieldToFieldList(listFields, SortDataField);

            // nOffset is always 0 and sCategoryList always null in this page.
            return App.DB.ContactNotes.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs.ToArray(), SelectedSortField, sCategoryList, nLimit, nOffset);
        }

        /// <summary>
        /// Returns the subject of the note, or an empty string when no table or no row comes back.
        /// GetDeleteConfirmationMessage uses it.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            System.Data.DataRow row = null;
            string sDisplay = "";
            using (System.Data.DataTable dataTable = App.DB.ContactNotes.GetRecord(lID))
            {
                if (dataTable != null)
                {
                    row = dataTable.Rows.Count > 0 ? dataTable.Rows[0] : null;
                    if (row != null)
                    {
                        sDisplay = (string)row[PARAMETER_SUBJECT];
                    }
                }
                row = null;
            }
            return sDisplay;
        }

        /// <summary>
        /// Sort field, direction and category filter come from Prefs before base.OnLoaded, so the
        /// first load already uses them.
        /// </summary>
        protected override void OnLoaded()
        {
            SelectedSortByID = (int)Prefs.Contacts.SortByContactNotes;
            SelectedGroupByID = 0;
            SelectedSortDirection = QuaviRex.Prefs.BasePrefs.ToSortDirection(Prefs.Contacts.SortDirectionContactNotes);
            CategoryFilterList = null;
            base.OnLoaded();
        }

        /// <summary>
        /// Order matters here: delete the row, refresh the selected contact's note data, reload the
        /// list, then raise the deleted notification.
        /// </summary>
        protected override void OnDeleteRecord(long lID)
        {
            base.OnDeleteRecord(lID);
            Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");

            App.DB.ContactNotes.DeleteRecord(lID);
            App.DB.UpdateContactNoteRecord(SelectedContactID);

            RefreshList();

            OnRecordDeleted(BaseTable.RecordType.ContactNote, lID);
        }

        /// <summary>
        /// All deletes and their notifications run inside one transaction. The contact is updated
        /// once, after the commit.
        /// </summary>
        protected override void OnDeleteRecords(List<long> listIds)
        {
            base.OnDeleteRecords(listIds);
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count.ToString() + " records)");
            App.DB.BeginTransaction();
            foreach (var lID in listIds)
            {
                App.DB.ContactNotes.DeleteRecord(lID);
                OnRecordDeleted(BaseTable.RecordType.ContactNote, lID);
            }
            App.DB.CommitTransaction();
            App.DB.UpdateContactNoteRecord(SelectedContactID);

            RefreshList();
        }

        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Forwards to the base list handler so double-click behaves as on other list pages.
            Base_ListViewItem_MouseDoubleClick(sender, e);
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// The base text is set first and then replaced, so the search label names subject and
        /// notes.
        /// </summary>
        protected override void UpdateSearchingFieldText()
        {
            base.UpdateSearchingFieldText();
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"), null, null);
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationNote", GetRecordDisplayString(lID), null, null);
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            // Only the count goes into the message; the subjects are not read for multiple
            // deletes.
            return App.GetString("DeleteConfirmationNoteMultiple", listIDs.Count.ToString(), null, null);
        }

        /// <summary>
        /// Appends to whatever the base returns. Unsorted (0) is not offered here, although
        /// LoadRecords handles it.
        /// </summary>
        public override List<Options.SortByOption> GetSortByOptions()
        {
            List<Options.SortByOption> listSortByOptions = base.GetSortByOptions();
            if (listSortByOptions == null)
                listSortByOptions = new List<Options.SortByOption>();
            listSortByOptions.Add(new Options.SortByOption(2, App.GetString("Subject")));
            listSortByOptions.Add(new Options.SortByOption(1, App.GetString("Date")));
            listSortByOptions.Add(new Options.SortByOption(3, App.GetString("MostRecent")));
            listSortByOptions.Add(new Options.SortByOption(4, App.GetString("CreateDate")));
            return listSortByOptions;
        }

        protected override void OnSelectedSortByIDChanged()
        {
            base.OnSelectedSortByIDChanged();
            // Runs only when the choice differs from the stored preference. Because OnLoaded sets
            // SelectedSortByID from that preference, loading does not overwrite the saved
            // direction. A real change sets DESC for the date-based sorts and ASC for subject.
            if ((int)Prefs.Contacts.SortByContactNotes != SelectedSortByID)
            {
                Prefs.Contacts.SortByContactNotes = (QuaviRex.Prefs.ContactsPrefs.SortByContactNotesOption)SelectedSortByID;
                // if the user changes to a date based sort, also change the direction
                if (Prefs.Contacts.SortByContactNotes == QuaviRex.Prefs.ContactsPrefs.SortByContactNotesOption.Date ||
                    Prefs.Contacts.SortByContactNotes == QuaviRex.Prefs.ContactsPrefs.SortByContactNotesOption.MostRecent ||
                    Prefs.Contacts.SortByContactNotes == QuaviRex.Prefs.ContactsPrefs.SortByContactNotesOption.CreateDate)
                    SelectedSortDirection = "DESC";
                else
                    SelectedSortDirection = "ASC";
            }
        }

        protected override void OnSelectedSortDirectionChanged()
        {
            base.OnSelectedSortDirectionChanged();
            // Saves each direction change, including those made by OnSelectedSortByIDChanged.
            Prefs.Contacts.SortDirectionContactNotes = QuaviRex.Prefs.BasePrefs.ToSortDirection(SelectedSortDirection);
        }

        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters pageParams = base.GetAddRecordParameters();
            if (pageParams == null)
                pageParams = new PageParameters();

            // A contact ID of 0 means the parent contact is unsaved. The parent edit page is saved
            // first, and its new RecordID is written to the backing field, which avoids a list
            // reload.
            if (SelectedContactID == 0)
            {
                BaseEditPage parentEditPage = ParentBasePage as BaseEditPage;
                if (parentEditPage != null)
                {
                    // force current contact info to save first
                    parentEditPage.ForceSaveRecord();
                    // request the new contactID
                    _SelectedContactID = parentEditPage.RecordID;
                }
            }

            // Only a positive ID is linked. If the parent is not an edit page, the ID stays 0 and
            // the new note gets no linked contact.
            if (SelectedContactID > 0)
                pageParams.Add(PARAMETER_LINKED_CONTACT_ID, SelectedContactID);

            return pageParams;
        }

        protected override void OnCopyRecord(long lID)
        {
            base.OnCopyRecord(lID);
            string sText = Helpers.CopyRecord.ContactNoteToString(lID);
            // Copies to the clipboard only when the note produced non-blank text.
            if (!string.IsNullOrWhiteSpace(sText))
                Helpers.ClipboardHelper.SetText(sText);
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
            // The flag is set before the restore so the monitor's next refresh after the restore
            // runs at once; the dialog then reports the restored count.
            DBMonitorRefreshNextImmediately = true;
            int restored = App.DB.ContactNotes.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            DialogPrompt.Show(App.GetString("RestoredXRecords", restored.ToString(), null, null), DialogPrompt.PromptType.OK);
        }

        protected override void LoadParameters()
        {
            base.LoadParameters();
            // PARAMETER_ID holds the contact ID, defaulting to 0 when unreadable. Without it the
            // page shows all notes (-1). Either assignment reloads the list through the setter.
            if (Parameters != null && Parameters.Contains(PARAMETER_ID))
            {
                SelectedContactID = Parameters.GetLong(PARAMETER_ID, 0);
            }
            else
                SelectedContactID = -1;
        }

        /// <summary>
        /// Sets the line count of the note preview converter from the contact preference;
        /// UpdateConverters calls it.
        /// </summary>
        private void UpdateNoteMultiLineConverter()
        {
            Converters.MultiLineConverter converter = (Converters.MultiLineConverter)FindResource("NoteMultiLineConverter");
            if (converter != null)
                converter.Lines = (int)Prefs.Contacts.NoteLineDisplayMax;
        }

        protected override void UpdateConverters()
        {
            base.UpdateConverters();
            UpdateNoteMultiLineConverter();
        }

        protected override void OnSearchTextChanged()
        {
            base.OnSearchTextChanged();
        }

        /// <summary>
        /// Handles only Ctrl alone, so Ctrl+Shift+Up is ignored. Up at index 0 and Down at the last
        /// item leave the event unhandled.
        /// </summary>
        void Control_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers != System.Windows.Input.ModifierKeys.Control)
                return;
            if (e.Key != System.Windows.Input.Key.Up && e.Key != System.Windows.Input.Key.Down)
                return;

            // handle [CTRL][UP] and [CTRL][DOWN] to cycle between notes
            int iNewSelection = -1;
            // With no selection (index -1), Up does nothing and Down selects item 0; on an empty
            // list Down compares -1 < -1 and does nothing.
            if (e.Key == System.Windows.Input.Key.Up && ListControl.SelectedIndex > 0)
                iNewSelection = ListControl.SelectedIndex - 1;
            else if (e.Key == System.Windows.Input.Key.Down && ListControl.SelectedIndex < ListControl.Items.Count - 1)
                iNewSelection = ListControl.SelectedIndex + 1;

            if (iNewSelection >= 0)
            {
                ListControl.SelectedIndex = iNewSelection;
                ListControl.ScrollIntoView(ListControl.Items[iNewSelection]);
                // Marking it handled keeps the list's own key handling from also moving the
                // selection.
                e.Handled = true;
            }
        }
    }
}
