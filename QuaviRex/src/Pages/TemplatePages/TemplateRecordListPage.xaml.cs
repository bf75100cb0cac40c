/*
 * Lists the stored templates of the record-data type and opens each one, new or existing, in the
 * edit page of the record type it belongs to, shown as a modal dialog. The class plugs into
 * BaseListPage by overriding properties that hand over its controls and field names, then supplies
 * the query, delete handling and display strings. Both the add-by-type top-bar combo and
 * OnEditRecord end in AddEditRecordByType, so new and existing templates share one dialog setup.
 * SaveListPageInfo stores the selected template ID in preferences, OnRecordsLoaded restores it,
 * and the delete handlers reset it to 0. ShowAsPickerDialog opens the same page as a picker,
 * optionally limited to one record type, and returns the first chosen ID or -1.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.ExpensePages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.TaskPages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

// ReSharper disable HeapView.BoxingAllocation

namespace QuaviRex.Pages.TemplatePages
{
    /// <summary>
    /// Interaction logic for TemplateRecordListPage.xaml
    /// </summary>
	public partial class TemplateRecordListPage : BaseListPage
    {
        // Public Constants ------------------------------------------------------------------------------
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TemplatePages/TemplateRecordListPage.xaml", UriKind.Relative);

        // Private Constants -----------------------------------------------------------------------------
        const string TAG = "TemplateRecordListPage";

        /// <summary>
        /// These overrides give the base list page its controls, URIs and field names. Several
        /// return null, so this page names no data grid page, view page, mini list page, user field
        /// or category field.
        /// </summary>
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override ListView ListControl { get { return ListViewRecords; } }
        protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
        protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
        protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
        protected override Uri NavigationUriDataGridPage { get { return null; } }
        protected override Uri ViewPageUri { get { return null; } }
        protected override Uri EditPageUri { get { return TemplateEditPage.NAVIGATE_URI; } }
        protected override Uri MiniListPageUri { get { return null; } }             
        protected override string IDField { get { return Database.Templates.Fields.ID; } }

        protected override string UserField { get { return null; } }
        protected override string MultiUserField { get { return null; } }
        protected override string CategoryField { get { return null; } }
        protected override string MultiCategoryField { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("Templates"); } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
        protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
        protected override SearchListControl SearchControl { get { return SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
        protected override bool LaunchListInSearchMode { get { return false; } }
        protected override GridSplitter GridSplitterRightSideControl { get { return GridSplitterRightPanels; } }
        protected override bool QueryFilterSupported { get { return true; } }

        protected override Frame ViewFrameControlList { get { return null; } }
        protected override Button ButtonPrivateViewControl { get { return null; } }
        protected override Grid GridPrivateViewControl { get { return null; } }

        /// <summary>
        /// The constructor registers the Templates table with the base page's table monitor and
        /// tags the page with the Template record type.
        /// </summary>
        public TemplateRecordListPage()
        {
            this.InitializeComponent();
            MiniViewTitle = App.GetString("Templates");
            AddDBTableMonitor(Database.Templates.TABLE_NAME);
            PageRecordType = BaseTable.RecordType.Template;
        }

        /// <summary>
        /// Builds a column list, a WHERE clause with ? placeholders and a matching list of string
        /// arguments, then passes them to GetRecords with the current sort field. Without
        /// bAllFields only five columns are fetched: ID, name, create date, modified time and
        /// record type.
        /// </summary>
        protected override DataTable LoadRecords(bool bAllFields = false)
        {
            string queryFilter = null;
            List<string> sqlFields = new List<string>();
            string sqlSelection = "";
            List<string> sqlArgs = new List<string>();
            int nLimit = 0;
            int nOffset = 0;

            if (bAllFields)
            {
                sqlFields.AddRange(Database.Templates.Fields.ALL_FIELDS);
            }
            else
            {
                sqlFields.Add(Database.Templates.Fields.ID);
                sqlFields.Add(PARAMETER_NAME);
                sqlFields.Add(Database.Templates.Fields.CREATEDATE);
                sqlFields.Add(Database.Templates.Fields.MODIFIED_HH);
                sqlFields.Add(PARAMETER_RECORD_TYPE);
            }

            // The selection is still empty here, so this guard adds nothing yet. It lets each
            // condition be appended in any order without a leading AND.
            if (sqlSelection.Length > 0) { sqlSelection += " AND "; }
            sqlSelection += Database.Templates.Fields.TEMPLATE_TYPE + "=?";
            // Arguments are strings, so the enum is cast to long and then formatted. This
            // condition keeps the list to record-data templates only.
            sqlArgs.Add(((long)Database.Templates.TemplateType.RecordData).ToString());

            // If we're a picker, make sure we limit them to only certain record types if
            // that was specified
            if (IsPicker)
            {
                // A missing parameter reads as 0, which is then cast to RecordType. A second
                // condition is added only when the result is not Unknown. For Task the clause
                // becomes the template-type test AND the record-type test, with two arguments in
                // that order.
                BaseTable.RecordType recordType = (BaseTable.RecordType)Parameters.GetLong(PARAMETER_RECORD_TYPE, 0L);

                if (recordType != BaseTable.RecordType.Unknown)
                {
                    if (sqlSelection.Length > 0) { sqlSelection += " AND "; }
                    sqlSelection += Database.Templates.Fields.RECORD_TYPE + "=?";
                    sqlArgs.Add(((long)recordType).ToString());
                }
            }

            return App.DB.Templates.GetRecords(sqlFields.ToArray(), sqlSelection, sqlArgs.ToArray(), this.SelectedSortField, queryFilter, nLimit, nOffset);
        }

        protected override void UpdateConverters()
        {
            base.UpdateConverters();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        /// <summary>
        /// Deletes the row and then clears the remembered selection so OnRecordsLoaded does not try
        /// to reselect it. It refreshes the list and only then raises OnRecordDeleted, so listeners
        /// see the row already gone.
        /// </summary>
        protected override void OnDeleteRecord(long lID)
        {
            base.OnDeleteRecord(lID);
            Log.d(TAG, "OnDeleteRecord(" + lID + ")");
            App.DB.Templates.DeleteRecord(lID);
            Prefs.Templates.ListLastRecordID = 0;
            RefreshList();


            // Let any interested parties know that a record was deleted
            OnRecordDeleted(BaseTable.RecordType.Template, lID);
        }

        /// <summary>
        /// All deletions run inside one transaction. OnRecordDeleted fires for each ID before the
        /// commit, and the remembered selection is cleared once afterwards.
        /// </summary>
        protected override void OnDeleteRecords(List<long> listIds)
        {
            base.OnDeleteRecords(listIds);
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

            App.DB.BeginTransaction();

            foreach (long lID in listIds)
            {
                App.DB.Templates.DeleteRecord(lID);
                // Let any interested parties know that a record was deleted
                OnRecordDeleted(BaseTable.RecordType.Template, lID);
            }

            App.DB.CommitTransaction();

            Prefs.Templates.ListLastRecordID = 0;

        }

        /// <summary>
        /// Returns the template's name, or an empty string when no table or no row comes back. The
        /// name column must hold a string, since casting DBNull to string throws.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sRet = "";

            using (DataTable tblRecord = App.DB.Templates.GetRecord(lID))
            {
                if (tblRecord != null)
                {
                    DataRow rowRecord = tblRecord.Rows.Count > 0 ? tblRecord.Rows[0] : null;
                    if (rowRecord != null)
                    {
                        sRet = (string)rowRecord[TemplateEditPage.PARAMETER_NAME];
                    }
                }
            }

            return sRet;
        }

        /// <summary>
        /// Builds the choices for the add-by-type combo. Contacts, calendar, tasks and memos are
        /// always listed, while deals, expenses and history appear only when enabled in
        /// preferences. Each option's value is its RecordType as a long, which
        /// OnTopBarOptionChanged casts back. The plain add, multi-select, template-document and
        /// sort-order options are removed, and the combo replaces the plain add.
        /// </summary>
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);

            List<BaseOption<long>> listNewRecords = new List<BaseOption<long>>();
            listNewRecords.Add(new BaseOption<long>(App.GetString("Contacts"), (long)BaseTable.RecordType.Contact));
            listNewRecords.Add(new BaseOption<long>(App.GetString("Calendar"), (long)BaseTable.RecordType.Event));
            listNewRecords.Add(new BaseOption<long>(App.GetString("Tasks"), (long)BaseTable.RecordType.Task));
            listNewRecords.Add(new BaseOption<long>(App.GetString("Memos"), (long)BaseTable.RecordType.Memo));

            if (this.Prefs.Deals.UseDeals)
            {
                listNewRecords.Add(new BaseOption<long>(App.GetString("Deals"), (long)BaseTable.RecordType.Deal));
            }

            if (this.Prefs.Expenses.UseExpenses)
            {
                listNewRecords.Add(new BaseOption<long>(App.GetString("Expense"), (long)BaseTable.RecordType.Expense));
            }

            if (this.Prefs.Histories.UseHistories)
            {
                listNewRecords.Add(new BaseOption<long>(App.GetString("History"), (long)BaseTable.RecordType.History));
            }

            // Remove options we don't need
            topBarHelper.Remove(TopBarHelper.TOPBAR_ID_ADD);
            topBarHelper.Remove(TopBarHelper.TOPBAR_ID_SELECT_MULTIPLE);
            topBarHelper.Remove(TopBarHelper.TOPBAR_ID_CREATE_TEMPLATE_DOCUMENT);
            topBarHelper.Remove(TopBarHelper.TOPBAR_ID_SORT_ORDER);

            // Add new options
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_BY_TYPE, listNewRecords, 0L, (System.Windows.Media.Imaging.BitmapImage)FindResource("ImageAdd"));

        }

        protected override void OnTopBarOption(Controls.TopBarOption item)
        {
            base.OnTopBarOption(item);
        }

        
        /// <summary>
        /// When the add-by-type combo changes, the selected value is cast back to RecordType and a
        /// new-template dialog opens with ID 0. For example, picking "Tasks" yields RecordType.Task
        /// and opens TaskEditPage.
        /// </summary>
        protected override void OnTopBarOptionChanged(TopBarComboOption item)
        {
            base.OnTopBarOptionChanged(item);

            if (item.ID == TopBarHelper.TOPBAR_ID_ADD_BY_TYPE)
            {
                BaseTable.RecordType recordType = (BaseTable.RecordType)(long)item.SelectedID;
                AddEditRecordByType(recordType);
            }
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationTemplate", GetRecordDisplayString(lID));
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationTemplateMultiple", listIDs.Count.ToString());
        }

        /// <summary>
        /// The selection is remembered only in the normal page: not a picker, not floating and not
        /// searching. This way a filtered or picker view never overwrites it.
        /// </summary>
        public override void SaveListPageInfo()
        {
            base.SaveListPageInfo();

            if (!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                Prefs.Templates.ListLastRecordID = SelectedRecordID;
            }
        }

        /// <summary>
        /// Restores the remembered template after a load only when one is stored (non-zero) and
        /// nothing is selected yet. The page must also be in its normal mode: not a picker,
        /// floating, searching or mini. It then scrolls the restored row into view.
        /// </summary>
        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();

            if (Prefs.Templates.ListLastRecordID != 0 && !IsPicker && ListControl.SelectedItem == null && !IsFloating
                && string.IsNullOrEmpty(SearchText) && !IsMiniMode)
            {
                ListControl.SelectedValue = Prefs.Templates.ListLastRecordID;
                ScrollToSelectedIndex();
            }
        }

        /// <summary>
        /// Holds the ID of the row last right-clicked, read from the item's DataRowView.
        /// </summary>
        private long LastListViewContextMenuRecordID { get; set; }

        /// <summary>
        /// OriginalSource is the element under the pointer, and its DataContext is the row's
        /// DataRowView only when the click lands inside an item. Otherwise the stored ID keeps its
        /// previous value.
        /// </summary>
        private void ListViewRecords_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Get the list item they right-clicked
            FrameworkElement control = e.OriginalSource as FrameworkElement;
            if (control != null)
            {
                DataRowView rowView = control.DataContext as DataRowView;
                if (rowView != null)
                {
                    DataRow row = rowView.Row;
                    LastListViewContextMenuRecordID = (long)row[IDField];
                }
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Base_ListViewItem_MouseDoubleClick(sender, e);
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// The passed page URI, second ID, extra parameters and title are not used. Instead the
        /// template's own row supplies its record type, so a contact template opens in
        /// ContactEditPage. If no row is found for the ID, nothing opens.
        /// </summary>
        protected override void OnEditRecord(long lID, long lID2, Uri uriEditPage, PageParameters parametersExtra, string sTitle)
        {
            DataRow rowTemplate = GetRecordRowByID(lID);
            if (rowTemplate != null)
            {
                BaseTable.RecordType recordType = (BaseTable.RecordType)(long)rowTemplate[TemplateRecordListPage.PARAMETER_RECORD_TYPE];
                AddEditRecordByType(recordType, lID);
            }
        }

        /// <summary>
        /// Maps a record type to its edit page URI, default dialog size and title. Types without a
        /// case, such as Unknown, leave uriPage null, and building the window name below then
        /// throws.
        /// </summary>
        private void AddEditRecordByType(BaseTable.RecordType recordType, long lID = 0L)
        {
            Uri uriPage = null;
            Size size = new Size(1100, 0);   // Width = 1100, Height = AutoSize
            string title = null;

            Log.d(TAG, "AddEditRecordByType(" + recordType + ", " + lID + ")");

            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    uriPage = ContactEditPage.NAVIGATE_URI;
                    size = ContactEditPage.DefaultSize;
                    title = App.GetString("Contacts");
                    break;
                case BaseTable.RecordType.Event:
                    uriPage = EventEditPage.NAVIGATE_URI;
                    size = EventEditPage.DefaultSize;
                    title = App.GetString("Calendar");
                    break;
                case BaseTable.RecordType.Task:
                    uriPage = TaskEditPage.NAVIGATE_URI;
                    size = TaskEditPage.DefaultSize;
                    title = App.GetString("Tasks");
                    break;
                case BaseTable.RecordType.Memo:
                    uriPage = MemoEditPage.NAVIGATE_URI;
                    size = MemoEditPage.DefaultSize;
                    title = App.GetString("Memos");
                    break;
                case BaseTable.RecordType.Expense:
                    uriPage = ExpenseEditPage.NAVIGATE_URI;
                    size = ExpenseEditPage.DefaultSize;
                    title = App.GetString("Expense");
                    break;
                case BaseTable.RecordType.History:
                    uriPage = HistoryEditPage.NAVIGATE_URI;
                    size = HistoryEditPage.DefaultSize;
                    title = App.GetString("History");
                    break;
                case BaseTable.RecordType.Deal:
                    uriPage = DealEditPage.NAVIGATE_URI;
                    size = DealEditPage.DefaultSize;
                    title = App.GetString("Deals");
                    break;
            }

            // A positive width with zero height gives SizeToContent.Height. For example, (1100, 0)
            // gives a fixed width of 1100 with height fitted to content. Both positive gives
            // Manual, and both zero gives WidthAndHeight.
            SizeToContent stc = size.Width > 0 && size.Height > 0 ? SizeToContent.Manual : size.Width > 0 ? SizeToContent.Height : size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight;
            PageParameters parameters = new PageParameters();
            // The window name is built from the page URI, so each record type's dialog gets its
            // own name.
            String sWindowName = uriPage.ToString() + "_editDialog";

            // An ID of 0 opens an empty record, and a template ID opens that template. The three
            // flags mark the edit page as a dialog, floating and in template mode.
            parameters[PARAMETER_ID] = lID;
            parameters[PARAMETER_IS_DIALOG] = 1L;
            parameters[PARAMETER_FLOATING] = 1L;
            parameters[PARAMETER_IS_TEMPLATE] = 1L;

            DialogWindow dlg = new DialogWindow(uriPage, title, parameters, stc, size, sWindowName);

            // The dialog is owned by the page's window when one exists; otherwise no owner is set.
            if (ParentWindow != null)
            {
                dlg.Owner = ParentWindow;
            }

            dlg.CenterWindowIfNearEdge = true;
        
            dlg.ShowInTaskbar = true;
            dlg.HideTitleBarOnDeactivate = false;

            // ShowDialog blocks until the dialog closes. Afterwards the flag asks the base page's
            // monitor to run its next refresh at once, so changes saved in the dialog appear.
            dlg.ShowDialog();

            DBMonitorRefreshNextImmediately = true;
        }

        /// <summary>
        /// Opens this page as a modal picker and returns the first selected ID. It returns -1 when
        /// the dialog is cancelled, the hosted page is not a list page, or nothing is selected.
        /// Passing Unknown leaves the record-type parameter unset, so LoadRecords falls back to its
        /// default of 0.
        /// </summary>
        public static long ShowAsPickerDialog(Window owner, BaseTable.RecordType recordType)
        {
            long lRetID = -1L;

            Size size = new Size(400, 700);
            // Here (400, 700) has both sides positive, so the dialog is Manual with a fixed 400 by
            // 700 size.
            SizeToContent stc = size.Width > 0 && size.Height > 0 ? SizeToContent.Manual : size.Width > 0 ? SizeToContent.Width : size.Height > 0 ? SizeToContent.Height : SizeToContent.WidthAndHeight;
            PageParameters parameters = new PageParameters();
            String sWindowName = NAVIGATE_URI.ToString() + "_editDialog";

            // No ID parameter is set, because the picker lists templates rather than editing one.
            parameters[PARAMETER_IS_DIALOG] = 1L;
            parameters[PARAMETER_PICKER] = 1L;
            if (recordType != BaseTable.RecordType.Unknown)
            {
                parameters[PARAMETER_RECORD_TYPE] = (long)recordType;
            }

            DialogWindow dlg = new DialogWindow(NAVIGATE_URI, App.GetString("Templates"), parameters, stc, size, sWindowName);

            // The owner is the caller's window when given, or else the main window. The main
            // window is skipped when it is this dialog itself, since a window cannot own itself.
            if (owner != null)
            {
                dlg.Owner = owner;
            }
            else if (App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow != dlg)
            {
                dlg.Owner = App.CurrentApp.MainWindow;
            }

            dlg.CenterWindowIfNearEdge = true;
            dlg.ShowInTaskbar = true;

            dlg.HideTitleBarOnDeactivate = false;
            // The OK/Cancel bar sets the Result checked below, which decides whether the picker's
            // selection is returned.
            dlg.BottomBar = DialogWindow.BottomBarMode.OKCancel;

            dlg.ShowDialog();

            // If we were a picker page, grab the selected IDs (a cancelled picker picks none)
            BaseListPage pickerPage = dlg.PageDialog as BaseListPage;
            if (dlg.Result && pickerPage != null)
            {
                if (pickerPage.SelectedRecordIDs != null && pickerPage.SelectedRecordIDs.Count > 0)
                {
                    lRetID = pickerPage.SelectedRecordIDs[0];
                }
            }

            return lRetID;
        }
    }
}
