/*
 * Shows the expense list by plugging this page's controls, URIs and column names into
 * BaseListPage, then building the expense query in LoadRecords from the current group, sort,
 * category filter, private-hiding, search and user-filter settings. Group, sort, search, filter,
 * user and width choices are restored from Prefs.Expenses in OnLoaded and written back there by
 * the change hooks. Table monitors registered in the constructor lead to MonitorForDBCallback,
 * which reloads the display converters when lookup tables change. Deletes, category edits and
 * owner edits write through App.DB.Expenses and then report the change with OnRecordDeleted or
 * OnRecordChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.ExpensePages
{
    public partial class ExpenseListPage : BaseListPage
    {
        /// <summary>
        /// Log source tag used by the Log.d and Log.e calls below.
        /// </summary>
        private const string TAG = "ExpenseListPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ExpensePages/ExpenseListPage.xaml", UriKind.Relative);

        /// <summary>
        /// These overrides give the base list page this page's URIs, XAML-named controls and column
        /// names; the ones returning null supply no page or control for that slot.
        /// </summary>
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override Uri ViewPageUri { get { return ExpenseViewPage.NAVIGATE_URI; } }
        protected override Uri EditPageUri { get { return ExpenseEditPage.NAVIGATE_URI; } }
        protected override Uri MiniListPageUri { get { return null; } }
        protected override Uri NavigationUriDataGridPage { get { return ExpenseDataGridPage.NAVIGATE_URI; } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
        protected override System.Windows.Controls.Grid GridNoRecordsControl { get { return GridNoRecords; } }
        protected override String PageDisplayName { get { return App.GetString("DejaExpense"); } }
        protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
        protected override System.Windows.Controls.ListView ListControl { get { return ListViewRecords; } }
        /// <summary>
        /// "autoid" is also the first column LoadRecords selects when it is not loading all fields.
        /// </summary>
        protected override String IDField { get { return "autoid"; } }
        /// <summary>
        /// The user parameter names double as column names; LoadRecords selects them and
        /// SetOwnersForRecord writes them.
        /// </summary>
        protected override String UserField { get { return PARAMETER_USER_ID; } }
        protected override String MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }
        /// <summary>
        /// clxcategory holds one category and multiCategory holds the whole list; UpdateCategory
        /// keeps clxcategory equal to the first entry of the list.
        /// </summary>
        protected override String CategoryField { get { return "clxcategory"; } }
        protected override String MultiCategoryField { get { return "multiCategory"; } }
        protected override System.Windows.Controls.Frame ViewFrameControl { get { return RecordContentFrame; } }
        protected override System.Windows.Controls.Frame ViewFrameControlList { get { return null; } }
        protected override System.Windows.Controls.GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
        protected override SearchListControl SearchControl { get { return SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
        protected override System.Windows.Controls.Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
        protected override System.Windows.Controls.Grid GridPrivateViewControl { get { return GridPrivateView; } }
        protected override Boolean LaunchListInSearchMode { get { return Prefs.Expenses.LaunchListInSearchMode; } }
        protected override System.Windows.Controls.GridSplitter GridSplitterRightSideControl { get { return null; } }

        /// <summary>
        /// Each SortOrder string is a raw ORDER BY fragment in which only the leading keys carry
        /// the selected direction text. For vendor sorting this gives "vendor COLLATE NOCASE
        /// &lt;direction&gt;, &lt;datetime expression&gt;", so the datetime tie-breaker keeps its
        /// own fixed order.
        /// </summary>
        private String SortOrderVendor { get { return "vendor COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("datetime"); } }
        /// <summary>
        /// Date first, with a case-insensitive vendor name breaking ties between equal dates.
        /// </summary>
        private String SortOrderDate { get { return GetSortTimeFieldUnsetAtEnd("datetime") + " " + SelectedSortDirection + ", vendor COLLATE NOCASE"; } }
        /// <summary>
        /// Category and then vendor both follow the selected direction, and the datetime expression
        /// comes last as the tie-breaker.
        /// </summary>
        private String SortOrderCategory { get { return "clxcategory COLLATE NOCASE " + SelectedSortDirection + ", vendor COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("datetime"); } }
        /// <summary>
        /// The modified time uses the opposite of the selected direction while vendor follows the
        /// selected one, so flipping the direction reverses both keys at once.
        /// </summary>
        private String SortOrderMostRecent { get { return "expenses.modifiedHH " + SelectedSortDirectionOpposite + ", vendor COLLATE NOCASE " + SelectedSortDirection + ", " + GetSortTimeFieldUnsetAtEnd("datetime"); } }

        /// <summary>
        /// The most recent search text is kept in the expense preferences and not on the page.
        /// </summary>
        public override String MRUSearch
        {
            get { return Prefs.Expenses.MRUSearch; }
            set { Prefs.Expenses.MRUSearch = value; }
        }

        public ExpenseListPage()
        {
            // InitializeComponent must run before the FindResource call below, because the
            // resource comes from this page's XAML.
            InitializeComponent();

            MiniViewTitle = App.GetString("Expense");

            // The selector is paired with the "private" column, which LoadRecords always selects
            // so private rows can be masked.
            PrivateDataTemplteSelector = (System.Windows.Controls.DataTemplateSelector)FindResource("MaskPrivateDataTemplateSelector");
            PrivateField = "private";

            PageRecordType = BaseTable.RecordType.Expense;
            // The first monitor watches the expense rows; the other three are lookup tables, and
            // MonitorForDBCallback refreshes converters when those change.
            AddDBTableMonitor("expenses");
            AddDBTableMonitor("expense_types");
            AddDBTableMonitor("expense_currency");
            AddDBTableMonitor("expense_methods");
        }

        /// <summary>
        /// Builds the column list, grouping, ORDER BY and a WHERE clause with "?" placeholders,
        /// then runs GetRecords. Arguments go into listSelectArgs in the same order the clauses are
        /// appended, so the placeholders line up. nSkipCount stays 0, and nTakeCount stays 0 unless
        /// a search clause is added.
        /// </summary>
        protected override DataTable LoadRecords(bool bAllFields = false)
        {
            String sJoinCategory = null;
            List<String> listSelectedFields = new List<String>();
            String sSelection = "";
            List<String> listSelectArgs = new List<String>();
            Boolean bJoinCategory = false;
            Boolean bJoinContacts = false;
            Int32 nTakeCount = 0;
            Int32 nSkipCount = 0;

            // A full load takes every expense field; otherwise only the columns the list needs are
            // read.
            if (bAllFields) listSelectedFields.AddRange(Expenses.Fields.ALL_FIELDS);
            else
            {
                listSelectedFields.Add("autoid");
                listSelectedFields.Add(CategoryField);
                listSelectedFields.Add(MultiCategoryField);
                listSelectedFields.Add("vendor");
                listSelectedFields.Add("amount");
                listSelectedFields.Add("currency");
                listSelectedFields.Add("type");
                listSelectedFields.Add("payment");
                listSelectedFields.Add("location");
                listSelectedFields.Add("datetime");
                listSelectedFields.Add("private");
                listSelectedFields.Add(PARAMETER_USER_ID);
                listSelectedFields.Add(PARAMETER_MULTIUSER_ID);
            }

            // Cleared first so a converter from an earlier grouping does not carry over; only
            // group IDs 3 to 6 set a new one.
            SelectedGroupConverter = null;

            // The switch has no default case, so an unknown group ID leaves SelectedGroupField as
            // it was.
            switch (SelectedGroupByID)
            {
                case 0L: SelectedGroupField = null; break;
                case 1L: SelectedGroupField = "location"; break;
                case 2L:
                    // Category grouping joins the categories table and selects its clxcategory
                    // under the joined alias; sJoinCategory carries the join clause to GetRecords.
                    SelectedGroupField = App.DB.Expenses.FieldCategoryJoined;
                    sJoinCategory = App.DB.Expenses.GetJoinCategory();
                    listSelectedFields.Add("categories.clxcategory AS " + App.DB.Expenses.FieldCategoryJoined);
                    bJoinCategory = true;
                    break;
                case 3L: 
                    // Contacts grouping reuses sJoinCategory because GetRecords takes a single
                    // join clause.
                    SelectedGroupField = App.DB.Expenses.FieldContactsJoined;
                    sJoinCategory = App.DB.Expenses.GetJoinContacts();
                    listSelectedFields.Add("contacts.displayText AS " + App.DB.Expenses.FieldContactsJoined);
                    bJoinContacts = true;
                    SelectedGroupConverter = (System.Windows.Data.IValueConverter)FindResource("BlankToNoContactsConverter");
                    break;
                case 4L: 
                    // Groups on the raw datetime; the converter reduces each value to a date-only
                    // header, and the extra sort key added further down handles unset dates.
                    SelectedGroupField = "datetime"; 
                    SelectedGroupConverter = (System.Windows.Data.IValueConverter)FindResource("DateOnlyConverterGroupHeader");
                    break;
                case 5L: 
                    SelectedGroupField = "payment";
                    SelectedGroupConverter = (System.Windows.Data.IValueConverter)FindResource("ExpensePaymentMethodConverter");
                    break;
                case 6L: 
                    SelectedGroupField = "currency";
                    SelectedGroupConverter = (System.Windows.Data.IValueConverter)FindResource("ExpenseCurrencyConverter");
                    break;
            }

            // ID 0 clears the sort; an unknown ID leaves the previous sort in place because there
            // is no default case.
            switch (SelectedSortByID)
            {
                case 0L: SelectedSortField = null; break;
                case 1L: SelectedSortField = SortOrderVendor; break;
                case 2L: SelectedSortField = SortOrderDate; break;
                case 3L: SelectedSortField = SortOrderCategory; break;
                case 4L: SelectedSortField = SortOrderMostRecent; break;
            }

            // When a join is present, the Expenses table builds the ORDER BY around the joined
            // column; otherwise BaseTable.AddGroupByToSort merges the group field into the sort.
            if (bJoinCategory) SelectedSortField = App.DB.Expenses.GetJoinCategorySort(SelectedSortField, SelectedSortDirection);
            else if (bJoinContacts) SelectedSortField = App.DB.Expenses.GetJoinContactsSort(SelectedSortField, SelectedSortDirection);
            else SelectedSortField = BaseTable.AddGroupByToSort(SelectedSortField, SelectedGroupField);

            // The category filter is applied here only when the search is not part of the query.
            // It matches against multiCategory, and requiring all categories (And mode) depends on
            // the category preference.
            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                String sFilterSelection = null;
                List<String> listFilterArgs = null;
                sFilterSelection = App.DB.Expenses.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out listFilterArgs, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                // The clause is added only when both the text and its argument list came back. For
                // example, a filter clause F on an empty selection yields "(F)".
                if (!String.IsNullOrEmpty(sFilterSelection) && listFilterArgs != null)
                {
                    if (sSelection.Length > 0) sSelection = "(" + sSelection + ") AND (";
                    else sSelection += "(";
                    sSelection += sFilterSelection + ")";
                    listSelectArgs.AddRange(listFilterArgs);
                }
            }

            // Wraps what came before and adds one argument of "0". A selection of "(F)" becomes
            // "((F)) AND (expenses.private=?)".
            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0) sSelection = "(" + sSelection + ") AND ";
                sSelection += "(expenses.private=?)";
                listSelectArgs.Add("0");
            }

            // Prepends a key that is always ASC, whatever the selected direction. A null datetime
            // gives max(0, Int64.MaxValue), a 0 datetime gives max(0, Int64.MaxValue), and a set
            // datetime d gives max(d, d) = d. Both unset forms therefore sort as Int64.MaxValue
            // and land after every real date.
            if (SelectedGroupByID == (long)ExpensePrefs.GroupByOption.Date) SelectedSortField = "max(ifnull(datetime,0),ifnull(nullif(datetime,0)," + Int64.MaxValue + ")) ASC, " + SelectedSortField;	// Sort by nulls last when ASC

            // A search needs at least two characters, so one-character text is ignored. The search
            // is limited to the filtered categories only when the preference asks for the selected
            // categories and the filter is non-empty.
            if (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                String sSearchSelection = null;
                List<String> listSearchArgs = null;
                String[] aCategoriesToFilter = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;
                sSearchSelection = Expenses.BuildSearchSelection(Prefs.Expenses.SearchField, SearchText, out listSearchArgs, aCategoriesToFilter);
                if (!String.IsNullOrEmpty(sSearchSelection))
                {
                    // Search arguments are appended after the filter and private arguments, which
                    // matches the position of their clause in the text. SEARCH_LIMIT caps the rows
                    // only when a search clause was actually produced.
                    if (sSelection != null && sSelection.Length > 0) sSelection = "(" + sSelection + ") AND (";
                    else sSelection = "(";
                    sSelection += sSearchSelection + ")";
                    listSelectArgs.AddRange(listSearchArgs);
                    nTakeCount = SEARCH_LIMIT;
                }
            }
            // The sort column is added to the selected fields; with the category join,
            // SortDataFieldSkip1 is passed instead of SortDataField.
            AddSortFieldToFieldList(listSelectedFields, bJoinCategory ? SortDataFieldSkip1 : SortDataField);

            // Only filter by user if multi-user is supported AND enabled
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectArgs);

            // The collected fields, selection, arguments, sort and join clause go to GetRecords in
            // one call; a null argument list is passed as null instead of an array.
            return App.DB.Expenses.GetRecords(listSelectedFields.ToArray(), sSelection, (listSelectArgs != null) ? listSelectArgs.ToArray() : null, SelectedSortField, sJoinCategory, nTakeCount, nSkipCount);
        }

        /// <summary>
        /// Reads the full record and returns the column at position 13 cast to String, or "" when
        /// no row comes back. The delete confirmation message uses this text.
        /// </summary>
        protected override String GetRecordDisplayString(Int64 lID)
        {
            var sRecordDisplayString = "";
            using (DataTable dataTableRecord = App.DB.Expenses.GetRecord(lID))
            {
                DataRow dataRowRecord = (dataTableRecord != null && dataTableRecord.Rows.Count > 0) ? dataTableRecord.Rows[0] : null;
                if (dataRowRecord != null) sRecordDisplayString = (String)dataRowRecord[13];
            }
            return sRecordDisplayString;
        }

        /// <summary>
        /// The base runs first, then the row is deleted. ListLastRecordID is reset to 0 so
        /// OnRecordsLoaded does not try to reselect the deleted row after RefreshList.
        /// </summary>
        protected override void OnDeleteRecord(Int64 lID)
        {
            base.OnDeleteRecord(lID);

            Log.d(TAG, "OnDeleteRecord(" + lID + ")");
            App.DB.Expenses.DeleteRecord(lID);
            Prefs.Expenses.ListLastRecordID = 0L;
            RefreshList();
            OnRecordDeleted(BaseTable.RecordType.Expense, lID);
        }

        /// <summary>
        /// All deletions share one transaction, and each id is reported as it is deleted. Unlike
        /// the single delete, this method neither calls RefreshList nor resets ListLastRecordID.
        /// </summary>
        protected override void OnDeleteRecords(List<Int64> listIds)
        {
            base.OnDeleteRecords(listIds);

            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

            // BeginTransaction and CommitTransaction enclose the whole loop, so the deletions are
            // committed together at the end.
            App.DB.BeginTransaction();
            foreach (long lID in listIds)
            {
                App.DB.Expenses.DeleteRecord(lID);
                OnRecordDeleted(BaseTable.RecordType.Expense, lID);
            }
            App.DB.CommitTransaction();
        }

        /// <summary>
        /// Both the id and the bound row must resolve from the clicked element; the row's
        /// multiCategory text is passed on as the current category list.
        /// </summary>
        private void ButtonListItemCategory_Click(object sender, RoutedEventArgs e)
        {
            Int64 lRecordID = GetIDFromListItemControl((FrameworkElement)sender);
            DataRow rowRecordData = GetRowFromListItemControl((FrameworkElement)sender);
            if (lRecordID != 0L && rowRecordData != null)
            {
                OnListItemCategory(lRecordID, rowRecordData[MultiCategoryField] as String);
            }
        }

        /// <summary>
        /// GetCategories has to read the old list before UpdateRecord overwrites it, because
        /// IsCategoryPrivate compares the old and new lists. The record can only be switched to
        /// private here and is never switched back. The view page is then asked to refresh at once.
        /// </summary>
        protected override void UpdateCategory(Int64 lRecordID, String sCategoryList)
        {
            base.UpdateCategory(lRecordID, sCategoryList);
            if (lRecordID != 0L)
            {
                Boolean bIsPrivateCategory = IsCategoryPrivate(BaseTable.ToList(GetCategories(lRecordID), ';'), BaseTable.ToList(sCategoryList, ';'));

                Dictionary<String, Object> mapValueChanges = new Dictionary<String, Object>();
                // Both category columns are written together: the normalized list and its first
                // entry.
                mapValueChanges["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                mapValueChanges["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                mapValueChanges["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                if (bIsPrivateCategory)
                {
                    mapValueChanges["private"] = 1L;
                    if (ViewPage != null) ViewPage.DBMonitorRefreshNextImmediately = true;
                }
                App.DB.Expenses.UpdateRecord(lRecordID, mapValueChanges);

                OnRecordChanged(BaseTable.RecordType.Expense, lRecordID);
            }
        }

        /// <summary>
        /// Reads only the multiCategory column; the result is null when the record is missing or
        /// the value is not a string.
        /// </summary>
        protected override String GetCategories(Int64 lRecordID)
        {
             String sCategories = null;
            using (DataTable dataTableRecord = App.DB.Expenses.GetRecord(lRecordID, new String[] { "multiCategory" }))
            {
                if (dataTableRecord != null && dataTableRecord.Rows.Count > 0) sCategories = dataTableRecord.Rows[0]["multiCategory"] as String;
            }
            return sCategories;
        }

        /// <summary>
        /// Both handlers forward directly to the base list page implementations.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) { Base_ListViewItem_MouseDoubleClick(sender, e); }
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e); }

        protected override void UpdateSearchingFieldText()
        {
            base.UpdateSearchingFieldText();
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
        }

        /// <summary>
        /// Saves Grid as the last list view before the base performs the swap.
        /// </summary>
        protected override void OnGridListSwap(Boolean bAllowGridListSwapOnSizeChange)
        {
            App.Prefs.Expenses.LastListView = BasePrefs.LastListViewOption.Grid;
            base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
        }

        /// <summary>
        /// The single-record message embeds the text from GetRecordDisplayString, and the
        /// multiple-record message below embeds the count.
        /// </summary>
        protected override String GetDeleteConfirmationMessage(Int64 lID)
        {
            return App.GetString("DeleteConfirmationExpense", GetRecordDisplayString(lID));
        }

        protected override String GetDeleteConfirmationMultipleMessage(List<Int64> listIDs)
        {
            return App.GetString("DeleteConfirmationExpenseMultiple", listIDs.Count.ToString());
        }

        /// <summary>
        /// LoadRecords switches on the literal numbers 0 to 6 and compares against
        /// GroupByOption.Date. These enum values and those cases therefore have to agree, and the
        /// date case has to be 4.
        /// </summary>
        protected override List<GroupByOption> GetGroupByOptions()
        {
            List<GroupByOption> listGroupBy = base.GetGroupByOptions();
            if (listGroupBy == null) listGroupBy = new List<GroupByOption>();

            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.None, App.GetString("None")));
            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.Location, App.GetString("Location")));
            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.Category, App.GetString("Category")));
            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.Contacts, App.GetString("Contacts")));
            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.Date, App.GetString("Date")));
            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.PaymentMethod, App.GetString("Payment")));
            listGroupBy.Add(new GroupByOption((long)ExpensePrefs.GroupByOption.Currency, App.GetString("Currency")));

            return listGroupBy;
        }

        /// <summary>
        /// As with grouping, LoadRecords switches on the literal numbers 1 to 4 for these options.
        /// </summary>
        public override List<SortByOption> GetSortByOptions()
        {
            List<SortByOption> listSortBy = base.GetSortByOptions();
            if (listSortBy == null) listSortBy = new List<SortByOption>();

            listSortBy.Add(new SortByOption((long)ExpensePrefs.SortByOption.Vendor, App.GetString("Vendor")));
            listSortBy.Add(new SortByOption((long)ExpensePrefs.SortByOption.Date, App.GetString("Date")));
            listSortBy.Add(new SortByOption((long)ExpensePrefs.SortByOption.Category, App.GetString("Category")));
            listSortBy.Add(new SortByOption((long)ExpensePrefs.SortByOption.MostRecent, App.GetString("MostRecent")));

            return listSortBy;
        }

        /// <summary>
        /// Sort, group, search, direction and category filter are restored from preferences before
        /// base.OnLoaded runs. The user filter is taken from preferences only when it is not blank,
        /// and it is written to the backing field.
        /// </summary>
        protected override void OnLoaded()
        {
            SelectedSortByID = (Int64)Prefs.Expenses.SortBy;
            SelectedGroupByID = (Int64)Prefs.Expenses.GroupBy;
            SelectedSearchID = (Int64)Prefs.Expenses.SearchField;
            SelectedSortDirection = BasePrefs.ToSortDirection(Prefs.Expenses.SortDirection);
            CategoryFilterList = CategoryFilterPrefToList(Prefs.Expenses.CategoryFilter, "*", "-");
            if (!String.IsNullOrWhiteSpace(Prefs.Expenses.UserFilter)) _UserFilterIds = Prefs.Expenses.UserFilter;
            base.OnLoaded();
        }

        protected override void OnSelectedSortByIDChanged()
        {
            base.OnSelectedSortByIDChanged();
            // Each change hook below calls the base and then stores the new choice in the expense
            // preferences.
            Prefs.Expenses.SortBy = (ExpensePrefs.SortByOption)SelectedSortByID;
        }

        protected override void OnSelectedSortDirectionChanged()
        {
            base.OnSelectedSortDirectionChanged();
            Prefs.Expenses.SortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
        }

        protected override void OnSearchIDChanged()
        {
            // The search field is written only when it actually differs from the stored value.
            if (SelectedSearchID != (Int64)Prefs.Expenses.SearchField) Prefs.Expenses.SearchField = (ExpensePrefs.SearchFieldOption)SelectedSearchID;
            base.OnSearchIDChanged();
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            Prefs.Expenses.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
        }

        protected override void OnSelectedGroupByIDChanged()
        {
            base.OnSelectedGroupByIDChanged();
            Prefs.Expenses.GroupBy = (ExpensePrefs.GroupByOption)SelectedGroupByID;
        }

        public override void SaveListPageInfo()
        {
            base.SaveListPageInfo();
            // The selection is remembered only for a normal page, meaning not a picker, not
            // floating and with no search text.
            if (!IsPicker && !IsFloating && String.IsNullOrEmpty(SearchText)) Prefs.Expenses.ListLastRecordID = SelectedRecordID;
        }

        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();
            // Restores the remembered row only when nothing is selected yet and the page is a
            // normal, non-mini list with no search text; a stored 0 means there is nothing to
            // restore.
            if (Prefs.Expenses.ListLastRecordID != 0L && !IsPicker && ListControl.SelectedItem == null && !IsFloating && String.IsNullOrEmpty(SearchText) && !IsMiniMode)
            {
                ListControl.SelectedValue = Prefs.Expenses.ListLastRecordID;
                ScrollToSelectedIndex();
            }
        }

        public override Int64 ListViewWidthPercent
        {
            get { return Prefs.Expenses.ListViewWidth; }
            // On the dashboard the width is read from preferences but never saved.
            set { if (!IsDashboard) Prefs.Expenses.ListViewWidth = value; }
        }

        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            Prefs.Expenses.UserFilter = UserFilterIds;
        }

        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters parameters = base.GetAddRecordParameters();
            if (parameters == null) parameters = new PageParameters();

            // New records get the filtered categories only when no default category is set. The
            // check is against "" exactly, so a null default does not count. The "-" entry is
            // removed first, so a filter of Travel and "-" passes Travel alone.
            if (CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Expenses.DefaultCategory == "")
            {
                List<String> listCategories = new List<String>(CategoryFilterList);
                if (listCategories != null && listCategories.Count > 0) listCategories.Remove("-");
                parameters[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
            }

            return parameters;
        }

        protected override void OnCopyRecord(Int64 lID)
        {
            base.OnCopyRecord(lID);

            // The clipboard is set only when the formatted text is not blank.
            String sExpenseCopy = CopyRecord.ExpenseToString(lID);
            if (!String.IsNullOrWhiteSpace(sExpenseCopy)) ClipboardHelper.SetText(sExpenseCopy);
        }

        protected override void OnCopyRecords(List<Int64> listIds)
        {
            base.OnCopyRecords(listIds);

            // Records are joined with a blank line between them, so A and B become "A\r\n\r\nB".
            // An empty first result adds no separator.
            String sAllExpenseCopy = "";
            foreach (long lID in listIds)
            {
                if (sAllExpenseCopy.Length > 0) sAllExpenseCopy += "\r\n\r\n";
                sAllExpenseCopy += CopyRecord.ExpenseToString(lID);
            }

            if (!String.IsNullOrWhiteSpace(sAllExpenseCopy)) ClipboardHelper.SetText(sAllExpenseCopy);
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, Int64 lUserID, Boolean bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

            // The immediate-refresh flag is set before the restore writes, and then the restored
            // count is shown in an OK prompt.
            DBMonitorRefreshNextImmediately = true;

            Int32 nResultCount = App.DB.Expenses.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            Dialogs.DialogPrompt.Show(App.GetString("RestoredXRecords", nResultCount.ToString()), Dialogs.DialogPrompt.PromptType.OK);
        }

        protected override void MonitorForDBCallback(List<String> listTables)
        {
            // This is an else-if chain, so each callback refreshes only the first matching lookup
            // table's converters. If expense_types and expense_currency change together, only the
            // type converter is reloaded. A currency change reloads both the currency and amount
            // converters.
            if (listTables.Contains("expense_types")) RefreshExpenseTypeConverter();
            else if (listTables.Contains("expense_methods")) RefreshExpensePaymentMethodConverter();
            else if (listTables.Contains("expense_currency"))
            {
                RefreshExpenseCurrencyConverter();
                RefreshExpenseAmountConverter();
            }

            // The base handling runs after the converters are reloaded.
            base.MonitorForDBCallback(listTables);
        }

        private void RefreshExpenseTypeConverter()
        {
            // Each helper fetches the shared converter resource from the page and asks it to
            // reload.
            var converter = (Converters.ExpenseTypeConverter)FindResource("ExpenseTypeConverter");
            if (converter != null) converter.Refresh();
        }
        private void RefreshExpenseAmountConverter()
        {
            var converter = (Converters.ExpenseAmountConverter)FindResource("ExpenseAmountConverter");
            if (converter != null) converter.Refresh();
        }
        private void RefreshExpenseCurrencyConverter()
        {
            var converter = (Converters.ExpenseCurrencyConverter)FindResource("ExpenseCurrencyConverter");
            if (converter != null) converter.Refresh();
        }

        private void RefreshExpensePaymentMethodConverter()
        {
            var converter = (Converters.ExpensePaymentMethodConverter)FindResource("ExpensePaymentMethodConverter");
            if (converter != null) converter.Refresh();
        }

        protected override void OnSyncEnd()
        {
            base.OnSyncEnd();
            // After a sync all four converters are reloaded; any exception is logged and not
            // rethrown.
            try
            {
                RefreshExpenseTypeConverter();
                RefreshExpenseAmountConverter();
                RefreshExpenseCurrencyConverter();
                RefreshExpensePaymentMethodConverter();
            }
            catch (Exception ex) { Log.e(TAG, "OnSyncEnd()", ex); }
        }

        protected override void SetOwnersForRecord(Int64 lID, List<Int64> listOwnerIds)
        {
            // An empty owner list returns before the base runs and leaves the record untouched.
            if (listOwnerIds.Count == 0) return;
            base.SetOwnersForRecord(lID, listOwnerIds);

            // Every owner is stored with Notify false and encoded into the multi-user column. The
            // first id also becomes the single user column, so owners 7 and 3 give a user id of 7.
            List<MultiUserOwnerInfo> listOwnerInfo = new List<MultiUserOwnerInfo>();
            foreach (Int64 lUserId in listOwnerIds)
            {
                MultiUserOwnerInfo ownerInfo = new MultiUserOwnerInfo();
                ownerInfo.UserID = lUserId;
                ownerInfo.Notify = false;
                listOwnerInfo.Add(ownerInfo);
            }
            Dictionary<String, Object> mapValueChanges = new Dictionary<String, Object>();
            mapValueChanges[PARAMETER_USER_ID] = listOwnerIds[0];
            mapValueChanges[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listOwnerInfo);
            // The modified time is stamped with the current UTC time, as in UpdateCategory, and
            // then OnRecordChanged reports the change.
            mapValueChanges["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Expenses.UpdateRecord(lID, mapValueChanges);
            OnRecordChanged(BaseTable.RecordType.Expense, lID);
        }
    }
}
