/*
 * Shows contacts one record at a time, with previous and next buttons that wrap at both ends.
 * OnLoaded restores the search field, category filter, query filter and user filter from contact
 * preferences, then refreshes the list. LoadRecords builds the WHERE clause and its arguments from
 * those filters and the search text. OnRecordsLoaded then reselects either the last viewed contact
 * or a neighbour queued by OnDeleteRecord. Changes to the search field, category filter and query
 * filter are written back to preferences, and deleting a contact also removes its birthday and
 * anniversary internal events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using QuaviRex.Database;
using QuaviRex.Prefs;
using QuaviRex.Options;
using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Extensions;
using System.Runtime;

namespace QuaviRex.Pages.ContactPages
{
    public partial class ContactListDetailPage : BaseListPage
    {
        private const string TAG = "ContactListDetailPage";

        public static readonly Uri NAVIGATE_URI = new Uri(UriList.DEJA_PAGE_START + UriList.DEJA_PAGE_CONTACT_LIST_DETAIL, UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        /// <summary>
        /// Returns null because this detail page shows no list view of its own; the same holds for
        /// the grid splitter, mini-list page and side panels below.
        /// </summary>
        protected override ListView ListControl { get { return null; } }
        protected override System.Windows.Controls.Frame ViewFrameControl { get { return RecordContentFrame; } }
        protected override System.Windows.Controls.Frame ViewFrameControlList { get { return null; } }

        protected override TopBarControl TopBarControlFull { get { return this.TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return this.TopBarOptionControl; } }
        protected override GridSplitter GridSplitterControl { get { return null; } }

        /// <summary>
        /// Builds the contacts list page URI and carries the account or project mode across with
        /// accounts=1 or projects=1. Accounts wins if both were set, because the else branch then
        /// skips projects.
        /// </summary>
        protected override Uri NavigationUriDataGridPage {
            get 
            {
                var uri = ContactListPage.NAVIGATE_URI;
                if (this.IsAccountList)
                {
                    uri = uri.AddParameter("accounts", 1);
                }
                else
                if (this.IsProjectList)
                {
                    uri = uri.AddParameter("projects", 1);
                }
                return uri;
            }
        }
        protected override Uri ViewPageUri { get { return ContactViewPage.NAVIGATE_URI; } }

        protected override Uri EditPageUri
        {
            get
            {
                // In group-only picker mode, editing opens the group editor instead of the full
                // contact editor.
                if (PickerGroupsOnly)
                {
                    return ContactEditGroupPage.NAVIGATE_URI;
                }
                return ContactEditPage.NAVIGATE_URI;
            }
        }
        protected override Uri MiniListPageUri { get { return null; } }

        /// <summary>
        /// The autoid column is the key used to find rows by ID, as in OnRecordsLoaded and the
        /// neighbour lookup in OnDeleteRecord.
        /// </summary>
        protected override string IDField { get { return "autoid"; } }
        protected override string UserField { get { return PARAMETER_USER_ID; } }
        protected override string MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }
        protected override string CategoryField { get { return "clxcategory"; } }
        protected override string MultiCategoryField { get { return "multiCategory"; } }

        protected override string PageDisplayName { get { return App.GetString("DejaContacts"); } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return null; } }
        protected override Grid GridNoRecordsControl { get { return null; } }
        protected override SearchListControl SearchControl { get { return this.SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return this.CategoryFilterButtonControl; } }
        protected override Button ButtonPrivateViewControl { get { return null; } }
        protected override Grid GridPrivateViewControl { get { return null; } }
        protected override GridSplitter GridSplitterRightSideControl { get { return null; } }

        protected override bool LaunchListInSearchMode { get { return this.Prefs.Contacts.LaunchListInSearchMode; } }
        protected override bool QueryFilterSupported { get { return true; } }

        /// <summary>
        /// True only when the loaded URI has accounts set to exactly the string 1. A missing URI, a
        /// missing parameter or any other value, such as true or 01, gives false.
        /// </summary>
        private bool IsAccountList
        {
            get
            {
                bool bAccountList = false;
                if (this.LoadedUri != null)
                {
                    string sParam = this.LoadedUri.GetParameterValue("accounts");
                    if (sParam != null && sParam.Equals("1"))
                    {
                        bAccountList = true;
                    }
                }
                return bAccountList;
            }
        }

        /// <summary>
        /// Same rule as IsAccountList, for the projects parameter.
        /// </summary>
        private bool IsProjectList
        {
            get
            {
                bool bProjectList = false;
                if (this.LoadedUri != null)
                {
                    string sParam = this.LoadedUri.GetParameterValue("projects");
                    if (sParam != null && sParam.Equals("1"))
                    {
                        bProjectList = true;
                    }
                }
                return bProjectList;
            }
        }

        public ContactListDetailPage()
        {
            InitializeComponent();

            // Mini view control information
            this.MiniViewTitle = App.GetString("Contacts");

            AddDBTableMonitor(QuaviRex.Database.Contacts.TABLE_NAME);
            AddDBTableMonitor(QuaviRex.Database.Histories.TABLE_NAME);

            this.PageRecordType = BaseTable.RecordType.Contact;
        }

        /// <summary>
        /// Steps back one record and wraps. At index 0, or an unset index below 0, it jumps to the
        /// last row; for example, with 5 records index 0 becomes 4. With no records the index is
        /// set to -1.
        /// </summary>
        private void ButtonContactPrevious_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonContactPrevious_Click()");

            if (this.CurrentIndex <= 0)
            {
                if (this.RecordCount > 0)
                {
                    this.CurrentIndex = this.RecordCount - 1;
                }
                else
                {
                    this.CurrentIndex = -1;
                }
            }
            else
            {
                this.CurrentIndex--;
            }
        }

        /// <summary>
        /// Steps forward and wraps to the first row, so with 5 records index 4 becomes 0. With 0
        /// records, RecordCount - 1 is -1, so any index of -1 or more takes the first branch and
        /// ends at -1.
        /// </summary>
        private void ButtonContactNext_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonContactNext_Click()");

            if (this.CurrentIndex >= (this.RecordCount - 1))
            {
                if (this.RecordCount > 0)
                {
                    this.CurrentIndex = 0;
                }
                else
                {
                    this.CurrentIndex = -1;
                }
            }
            else
            {
                this.CurrentIndex++;
            }
        }

        protected override void OnLoaded()
        {
            // All filters are restored before RefreshList, so the first load already applies them.
            base.OnLoaded();

            this.SelectedSearchID = (int)this.Prefs.Contacts.SearchField;
            this.CategoryFilterList = CategoryFilterPrefToList(this.Prefs.Contacts.CategoryFilter, "*", "-");
            // The saved query filter is restored only when no category filter was restored, so
            // after load at most one of the two comes from preferences.
            if (this.CategoryFilterList == null || this.CategoryFilterList.Count == 0)
            {
                this.QueryFilterList = BaseTable.ToList<long>(this.Prefs.Contacts.QueryFilter);
            }
            // A blank or whitespace preference leaves _UserFilterIds unchanged.
            if (!String.IsNullOrWhiteSpace(this.Prefs.Contacts.UserFilter))
            {
                this._UserFilterIds = this.Prefs.Contacts.UserFilter;
            }

            this.RefreshList();
        }

        /// <summary>
        /// Loads either every contact field or only the ID and name columns needed for display,
        /// sorted by display text. Args is filled in the same order the clauses are appended to
        /// sWhere: category arguments first, then search arguments.
        /// </summary>
        protected override DataTable LoadRecords(bool bAllFields = false)
        {
            List<string> Columns = new List<string>();

            if (bAllFields)
            {
                Columns.AddRange(Database.Contacts.Fields.ALL_FIELDS);
            }
            else
            {
                Columns.Add(Database.Contacts.Fields.ID);
                Columns.Add(Database.Contacts.Fields.FIRSTNAME);
                Columns.Add(Database.Contacts.Fields.LASTNAME);
                Columns.Add(Database.Contacts.Fields.COMPANYNAME);
                Columns.Add(Database.Contacts.Fields.DISPLAYTEXT);
                Columns.Add(Database.Contacts.Fields.FULLNAME);
            }

            string sWhere = "";
            List<string> Args = new List<string>();

            // Outside a search the category filter is a clause of its own; the query filters
            // always apply.
            if (!this.UseSearchInQuery && this.CategoryFilterList != null && this.CategoryFilterList.Count > 0)
            {
                List<string> ArgsCategory = null;
                string sCategory = App.DB.Contacts.GetSelectCategoryFilter(Database.Contacts.Fields.MULTICATEGORY, this.CategoryFilterList, out ArgsCategory,
                                                                           this.Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                // The category clause is used only when both its text and its argument list came
                // back; otherwise no category restriction is added.
                if (!String.IsNullOrEmpty(sCategory) && ArgsCategory != null)
                {
                    sWhere = "(" + sCategory + ")";
                    Args.AddRange(ArgsCategory);
                }
            }
            if (this.QueryFilterList != null && this.QueryFilterList.Count > 0)
            {
                sWhere = AddQueriesToSelection(sWhere, GetQueriesForSelection());
            }

            if (this.UseSearchInQuery)
            {
                // Add search filter
                string sSelectionSearch = null;
                List<string> SelectionArgs = null;
                ContactsPrefs.SearchFieldOption searchOption = this.Prefs.Contacts.SearchField;
                // The modes that cover notes or all fields are narrowed to name and company for
                // this list, so choosing All here matches only name and company.
                if (searchOption == ContactsPrefs.SearchFieldOption.NameCompanyNotes ||
                    searchOption == ContactsPrefs.SearchFieldOption.All ||
                    searchOption == ContactsPrefs.SearchFieldOption.AllExceptNotes)
                {
                    searchOption = ContactsPrefs.SearchFieldOption.NameCompany;
                }

                string[] CategoriesMatch = null;
                // Categories limit the search only when the category search preference is
                // SelectedCategory and a category filter is set; otherwise CategoriesMatch stays
                // null.
                if (this.Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory &&
                    this.CategoryFilterList != null && this.CategoryFilterList.Count > 0)
                {
                    CategoriesMatch = this.CategoryFilterList.ToArray();
                }

                // The large-table option is on only when both the preference is set and the
                // contacts table reports itself as large. Partial matching follows the SearchBy
                // preference.
                sSelectionSearch = Database.Contacts.BuildSearchSelection(searchOption, this.SearchText,
                                                                            out SelectionArgs,
                                                                            this.Prefs.App.OptimizeLargeDBSearches && App.DB.Contacts.IsTableLarge, CategoriesMatch,
                                                                            this.IsAccountList, this.IsProjectList,
                                                                            this.Prefs.Contacts.SearchBy == ContactsPrefs.SearchByOption.Partial);
                if (!String.IsNullOrEmpty(sSelectionSearch))
                {
                    // Wraps each side in parentheses before joining with AND, so an OR inside
                    // either part cannot reach across. For example, an existing (C) and a search S
                    // give ((C)) AND (S); with no earlier clause the result is just (S).
                    if (sWhere != null && sWhere.Length > 0)
                        sWhere = "(" + sWhere + ") AND (";
                    else
                        sWhere = "(";

                    sWhere += sSelectionSearch + ")";

                    if (SelectionArgs != null && SelectionArgs.Count > 0)
                    {
                        Args.AddRange(SelectionArgs);
                    }
                }
            }

            // The display-text order set here is the order that CurrentIndex and the previous and
            // next wrap refer to.
            return App.DB.Contacts.GetRecords(Columns.ToArray(), sWhere, Args != null ? Args.ToArray() : null, QuaviRex.Database.Contacts.Fields.DISPLAYTEXT + " ASC");
        }

        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();

            // Restores the last viewed contact only on a plain load. That needs a saved ID, no
            // picker, floating or mini mode, no search text, and no current selection.
            if (this.Prefs.Contacts.ListLastRecordID != 0 && !this.IsPicker && !this.IsFloating && String.IsNullOrEmpty(this.SearchText) && !this.IsMiniMode && this.CurrentIndex < 0)
            {
                var dataRow = this.RecordTable.GetRowByID(this.Prefs.Contacts.ListLastRecordID, this.IDField);
                // If the saved contact is not among the loaded rows, the index stays unset.
                if (dataRow != null)
                {
                    this.CurrentIndex = this.RecordTable.Rows.IndexOf(dataRow);
                }
            }
            else
            {
                if (this.SelectIDOnRefresh > 0)
                {
                    this.CurrentIndexID = this.SelectIDOnRefresh;
                    // Cleared after use, so a later refresh does not jump back to this record.
                    this.SelectIDOnRefresh = 0;
                }
                else
                {
                    this.OnPropertyChanged("RecordIndexDisplay");
                }
            }
        }

        public override void SaveListPageInfo()
        {
            base.SaveListPageInfo();

            // These are the same conditions OnRecordsLoaded checks before restoring, so the ID is
            // only saved where it would be used.
            if (!this.IsPicker && !this.IsFloating && String.IsNullOrEmpty(this.SearchText))
            {
                this.Prefs.Contacts.ListLastRecordID = this.SelectedRecordID;
            }
        }

        public override List<BaseOption<long>> GetSearchOptions()
        {
            // Appends the contact search fields to whatever the base supplies, starting a new list
            // if the base returned null.
            List<BaseOption<long>> SearchOptions = base.GetSearchOptions();
            if (SearchOptions == null)
            {
                SearchOptions = new List<BaseOption<long>>();
            }

            string sCustomUserName = null;
            // The last option's label is the name of user field 1 in the database. It falls back
            // to a localized default when that row is missing or its name is blank.
            using (DataTable rowsUserfields = App.DB.Userfields.GetRecords("userindex=?", new string[] { "1" }))
            {
                if (rowsUserfields != null && rowsUserfields.Rows.Count > 0)
                {
                    sCustomUserName = rowsUserfields.Rows[0][PARAMETER_NAME] as string;
                }
            }
            if (String.IsNullOrWhiteSpace(sCustomUserName))
            {
                sCustomUserName = App.GetString("SearchCustom1Only");
            }

            SearchOptions.Add(new BaseOption<long>(App.GetString("SearchNameCompany"), (int)ContactsPrefs.SearchFieldOption.NameCompany));
            SearchOptions.Add(new BaseOption<long>(App.GetString("SearchNameCompanyNotes"), (int)ContactsPrefs.SearchFieldOption.NameCompanyNotes));
            SearchOptions.Add(new BaseOption<long>(App.GetString("SearchAll"), (int)ContactsPrefs.SearchFieldOption.All));
            SearchOptions.Add(new BaseOption<long>(App.GetString("SearchAllExceptNotes"), (int)ContactsPrefs.SearchFieldOption.AllExceptNotes));
            SearchOptions.Add(new BaseOption<long>(App.GetString("SearchNameOnly"), (int)ContactsPrefs.SearchFieldOption.NameOnly));
            SearchOptions.Add(new BaseOption<long>(App.GetString("SearchCompanyOnly"), (int)ContactsPrefs.SearchFieldOption.CompanyOnly));
            SearchOptions.Add(new BaseOption<long>(sCustomUserName, (int)ContactsPrefs.SearchFieldOption.Custom1Only));

            return SearchOptions;
        }

        protected override void OnSearchIDChanged()
        {
            // Writes the preference only on a real change, so reselecting the same field leaves
            // preferences untouched; the base handling runs afterwards in both cases.
            if (this.SelectedSearchID != (int)this.Prefs.Contacts.SearchField)
            {
                this.Prefs.Contacts.SearchField = (ContactsPrefs.SearchFieldOption)this.SelectedSearchID;
            }

            base.OnSearchIDChanged();
        }

        protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
        {
            // Records List as the last contacts view before the base performs the swap.
            App.Prefs.Contacts.LastListView = BasePrefs.LastListViewOption.List;

            base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();

            // Saved after the base handling, using the same markers that OnLoaded uses to read the
            // preference back.
            this.Prefs.Contacts.CategoryFilter = CategoryFilterListToPref(this.CategoryFilterList, "*", "-");
        }

        protected override void OnQueryFilterListChanged()
        {
            // Unlike the category filter, the query filter is stored before the base handling
            // runs.
            this.Prefs.Contacts.QueryFilter = BaseTable.NormalizeList(QueryFilterList);

            base.OnQueryFilterListChanged();
        }

        /// <summary>
        /// Returns the contact's fullName column, or an empty string when the contact is not found.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sDisplaytext = "";

            using (DataTable rowsContact = App.DB.Contacts.GetRecord(lID))
            {
                if (rowsContact != null)
                {
                    var row = rowsContact.Rows.Count > 0 ? rowsContact.Rows[0] : null;
                    if (row != null)
                    {
                        sDisplaytext = (string)row["fullName"];
                    }
                    row = null;
                }
            }
            return sDisplaytext;
        }

        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);

            // Adds the delete option and replaces swap-to-grid with swap-to-list, because this
            // page is itself the single-record view.
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_DELETE, 2020);

            topBarHelper.Remove(TopBarHelper.TOPBAR_ID_SWAP_TO_GRID);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SWAP_TO_LIST, 0);

        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            base.OnTopBarOption(item);

            if (item.ID == TopBarHelper.TOPBAR_ID_DELETE)
            {
                // Deletes the record whose ID is currently selected.
                this.OnDeleteRecord(this.CurrentIndexID);
            }
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
            // The next monitor refresh is flagged as immediate before the restore writes to the
            // table, and the count the restore returns is then shown to the user.
            this.DBMonitorRefreshNextImmediately = true;
            int iRecordsRestored = App.DB.Contacts.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            Dialogs.DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), Dialogs.DialogPrompt.PromptType.OK);
        }

        protected override void OnDeleteRecord(long lID)
        {
            base.OnDeleteRecord(lID);

            // Auto select next record on delete
            if (this.RecordCount >= 2)
            {
                long iIndexNewSelection = 0;
                if (this.CurrentIndex > 0)
                {
                    iIndexNewSelection = this.CurrentIndex - 1;
                }
                else
                {
                    iIndexNewSelection = this.CurrentIndex + 1;
                }

                // The neighbour's ID is read now, because its row index shifts once the deleted
                // row is gone.
                this.SelectIDOnRefresh = (long)this.RecordTable.Rows[(int)iIndexNewSelection][this.IDField];
            }

            Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");
            this.DBMonitorRefreshNextImmediately = true;

            App.DB.Contacts.DeleteRecord(lID);
            App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Anniversary);
            App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Birthday);

            // Cleared so a later plain load does not try to restore the deleted contact.
            this.Prefs.Contacts.ListLastRecordID = 0;

            // Raised last, after all database deletes have run.
            OnRecordDeleted(BaseTable.RecordType.Contact, lID);
        }
    }
}
