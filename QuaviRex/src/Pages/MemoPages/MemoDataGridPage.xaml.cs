/*
 * Supplies the memo-specific half of a data grid page built on BaseDataGridPage: which columns,
 * URIs, field names and preference slots to use, and how memo rows are queried, saved, deleted,
 * imported and exported through App.DB.Memos. LoadRecords builds one parameterised selection by
 * chaining privacy, category, search and user filters, each wrapped in parentheses and joined with
 * AND, with the arguments kept in placeholder order. Filters, sort, column widths, visible fields
 * and the last selected record are all persisted in Prefs.Memos. Most overrides call the base
 * implementation first and then read or write those preferences, while OnLoaded restores the
 * filters before calling the base so the base load sees them.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuaviRex.Dialogs;
using System.Linq;

namespace QuaviRex.Pages.MemoPages
{
    /// <summary>
    /// Interaction logic for MemoDataGridPage.xaml
    /// </summary>
    public partial class MemoDataGridPage : BaseDataGridPage
    {
        /// <summary>
        /// Relative URI of this page; SelfUri returns it.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/MemoPages/MemoDataGridPage.xaml", UriKind.Relative);

        private const string TAG = "MemoDataGridPage";

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override DataGrid DataGridControl { get { return DataGridRecords; } }
        protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
        protected override Uri NavigationUriListPage { get { return MemoListPage.NAVIGATE_URI; } }
        protected override Uri EditPageUri { get { return MemoEditPage.NAVIGATE_URI; } }
        protected override Uri ViewPageUri { get { return MemoViewPage.NAVIGATE_URI; } }
        /// <summary>
        /// Matches the column marked IsIDField in GetFields and the "autoid" entry in the
        /// import/export list.
        /// </summary>
        protected override String IDField { get { return "autoid"; } }
        protected override String UserField { get { return PARAMETER_USER_ID; } }
        protected override String MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }
        /// <summary>
        /// Single-category column; ImportRecord fills it from the first entry of "multiCategory"
        /// when an imported record lacks it.
        /// </summary>
        protected override String CategoryField { get { return "clxcategory"; } }
        protected override String MultiCategoryField { get { return "multiCategory"; } }
        protected override String PageDisplayName { get { return App.GetString("DejaMemos"); } }	    
        protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } } 
        /// <summary>
        /// Passes straight through to Prefs.Memos.GridFieldList, so the chosen grid fields persist
        /// between sessions.
        /// </summary>
        protected override String GridSelectedFields 
        {
            get 
            {
                return Prefs.Memos.GridFieldList; 
            }
            set 
            {
                Prefs.Memos.GridFieldList = value; 
            } 
        }

        protected override SearchListControl SearchControl { get { return SearchListControl; } } 
        protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } } 
        protected override String NoteField { get { return "newnote"; } }

        public MemoDataGridPage()
            : base()
        {
            InitializeComponent();
            // Set after InitializeComponent so the record type is in place once the page's
            // controls exist.
            PageRecordType = BaseTable.RecordType.Memo;
        }

        /// <summary>
        /// The selection uses "?" placeholders, and listSelArgs must hold one argument per
        /// placeholder in the same order. For example, with private items hidden and a category
        /// filter active, sSel becomes "(private=?) AND (&lt;category clause&gt;)" and the args are
        /// "0" followed by the category args. iLimit stays 0 unless a search clause is added, and
        /// iOffset is always 0.
        /// </summary>
        protected override DataTable LoadRecords()
        {
            string sSel = "";
            List<string> listSelArgs = new List<string>();
            int iOffset = 0;
            int iLimit = 0;

            // limit to non private items if needed
            if (App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive)
            {
                // Only rows whose private flag equals "0" pass when private items are hidden or
                // masked.
                sSel = "private=?";
                listSelArgs.Add("0");
            }

            // category filter - not for search
            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {                
                string sCategoryFilter = null;
                List<string> listArgsCat = null;

                // The last argument selects And matching across the chosen categories when that
                // preference is set. The returned clause is used only if both it and its argument
                // list are present.
                sCategoryFilter = App.DB.Memos.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out listArgsCat, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sCategoryFilter) && listArgsCat != null)
                {
                    // An existing clause is wrapped in parentheses and joined with AND, so
                    // precedence inside either part cannot leak across.
                    if (sSel.Length > 0)
                    {
                        sSel = "(" + sSel + ") AND (";
                    }
                    else
                    {
                        sSel += "(";
                    }

                    sSel += sCategoryFilter + ")";
                    listSelArgs.AddRange(listArgsCat);
                }
            }

            // search
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSearchSelection = null;
                List<string> listSearchArgs = null;
                String[] searchCategories = null;

                // if in overall mode, then we should filter by the current filter if we are in one
                if ((Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.AllCategories) && (CategoryFilterList != null) && CategoryFilterList.Count > 0)
                {
                    searchCategories = CategoryFilterList.ToArray();
                }

                sSearchSelection = Database.Memos.BuildSearchSelection(SearchText, out listSearchArgs, searchCategories);
                if (!string.IsNullOrEmpty(sSearchSelection))
                {
                    if (sSel != null && sSel.Length > 0)
                    {
                        sSel = "(" + sSel + ") AND (";
                    }
                    else
                    {
                        sSel = "(";
                    }

                    sSel += sSearchSelection + ")";
                    listSelArgs.AddRange(listSearchArgs);
                    // The row limit applies only when a search clause was actually added.
                    iLimit = SEARCH_LIMIT;
                }
            }

            // user filter - will include private
            if ((Product.IsMultiUserSupported) && (Prefs.App.MultiUserEnabled))
            {
                // Runs last and receives the combined clause and argument list by reference, so it
                // can extend both.
                Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSel, ref listSelArgs);
            }

            String[] selargs = listSelArgs.ToArray();
            return App.DB.Memos.GetRecords(Database.Memos.Fields.ALL_FIELDS, sSel, selargs, null, null, iLimit, iOffset);
        }

        /// <summary>
        /// Stamps "modifiedHH" with the current UTC time only when there are values to write.
        /// Because Dictionary.Add throws on a duplicate key, callers must not already include
        /// "modifiedHH". A positive lID updates that row and raises OnRecordChanged. Zero or
        /// negative lID inserts a new row, even with empty values, and raises OnRecordAdded with
        /// the new id.
        /// </summary>
        protected override void SaveRecord(long lID, Dictionary<String, object> values)
        {
            if (values.Count > 0)
            {
                values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
            }

            if (lID > 0)
            {
                App.DB.Memos.UpdateRecord(lID, values);
                OnRecordChanged(BaseTable.RecordType.Memo, lID);
            }
            else
            {
                lID = App.DB.Memos.AddRecord(values);
                OnRecordAdded(BaseTable.RecordType.Memo, lID);
            }
        }

        /// <summary>
        /// Deletes the row, refreshes the grid and only then raises OnRecordDeleted.
        /// </summary>
        protected override void OnDeleteRecord(long lID)
        {
            Log.d(TAG, "OnDeleteRecord(" + lID + ")");

            App.DB.Memos.DeleteRecord(lID);
            RefreshList();

            OnRecordDeleted(BaseTable.RecordType.Memo, lID);
        }

        /// <summary>
        /// Returns the memo's subject, or "" when the record is missing, has no rows, or its
        /// subject is null or not a string.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sDisplay = "";

            using (DataTable table = App.DB.Memos.GetRecord(lID))
            {
                if (table != null)
                {
                    DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
                    if (row != null)
                    {
                        sDisplay = row[PARAMETER_SUBJECT] as String ?? "";
                    }
                    row = null;
                }
            }

            return sDisplay;
        }

        /// <summary>
        /// All deletions run inside one database transaction, with OnRecordDeleted raised for each
        /// id before the commit. Unlike OnDeleteRecord, this method does not refresh the list
        /// itself.
        /// </summary>
        protected override void OnDeleteRecords(List<long> listIds)
        {
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

            // start transaction
            App.DB.BeginTransaction();

            // delete all items
            foreach (long lID in listIds)
            {
                App.DB.Memos.DeleteRecord(lID);
                OnRecordDeleted(BaseTable.RecordType.Memo, lID);
            }

            // end transaction
            App.DB.CommitTransaction();
        }

        // possibly show the next screen instead
        protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
        {
            // Records List as the last memo view before the base performs the swap.
            App.Prefs.Memos.LastListView = BasePrefs.LastListViewOption.List;
            base.OnGridListSwap(bAllowGridListSwapOnSizeChange, bLargerView);
        }

        // returns a list of FieldInfo structures
        protected override List<BaseDataGridPage.FieldInfo> GetFields()
        {
            // Memo columns are appended after any the base supplies; an empty list is started if
            // the base returns null.
            List<BaseDataGridPage.FieldInfo> fields = base.GetFields();
            if (fields == null)
            {
                fields = new List<BaseDataGridPage.FieldInfo>();
            }

            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Subject"), PARAMETER_SUBJECT));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Category"), "multiCategory", this.FindResource("SemicolonListConverter") as IValueConverter, null, true));
            // The note column is shown through the StringLimitConverter resource with
            // MaxNoteLength passed in.
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Note"), "newnote", this.FindResource("StringLimitConverter") as IValueConverter, MaxNoteLength));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoCheck(App.GetString("Private"), "private"));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Location"), "location"));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoDateTime(App.GetString("Date"), PARAMETER_DATE));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Contacts"), "multiContactNames", FindResource("SemicolonListConverter") as IValueConverter, null, true));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoDateTime(App.GetString("Modified"), "modifiedHH"));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoDateTime(App.GetString("Created"), "createDate"));

            // Marks the "autoid" column as the record identifier, in line with IDField.
            BaseDataGridPage.FieldInfo fieldIndex = BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("UniqueID"), "autoid");
            fieldIndex.IsIDField = true;
            fields.Add(fieldIndex);

            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoRowNumber());

            return fields;
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            // Embeds the memo subject, which is "" if the record cannot be read.
            return App.GetString("DeleteConfirmationMemo", GetRecordDisplayString(lID));
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationMemoMultiple", listIDs.Count.ToString());
        }

        // returns the field info for an export
        protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
        {
            // A single SemicolonListConverter instance is shared by the Categories and Contacts
            // entries.
            List<ImportExportHelper.FieldInfo> fieldList = base.GetImportExportFieldList();
            if (fieldList == null)
            {
                fieldList = new List<ImportExportHelper.FieldInfo>();
            }

            QuaviRex.Converters.SemicolonListConverter semicolonListConverter = new QuaviRex.Converters.SemicolonListConverter(); 
            fieldList.Add(new ImportExportHelper.FieldInfo(PARAMETER_SUBJECT, ImportExportHelper.FieldFormatType.String, "Subject"));
            fieldList.Add(new ImportExportHelper.FieldInfo("newnote", ImportExportHelper.FieldFormatType.String, "Note Body"));
            fieldList.Add(new ImportExportHelper.FieldInfo("multiCategory", ImportExportHelper.FieldFormatType.String, "Categories", semicolonListConverter));
            fieldList.Add(new ImportExportHelper.FieldInfo("private", ImportExportHelper.FieldFormatType.TrueFalse, "Private"));
            fieldList.Add(new ImportExportHelper.FieldInfo("location", ImportExportHelper.FieldFormatType.String, "Location"));
            fieldList.Add(new ImportExportHelper.FieldInfo("multiContactNames", ImportExportHelper.FieldFormatType.String, "Contacts", semicolonListConverter));
            fieldList.Add(new ImportExportHelper.FieldInfo("autoid", ImportExportHelper.FieldFormatType.String, "Unique ID", null, new string[] { App.GetString("UniqueID") }, true, true));

            return fieldList;
        }

        /// <summary>
        /// The record is built up in place in this order: null input returns false, the modified
        /// stamp is set, a legacy combined note is split, the single category is derived, and
        /// contacts are resolved. A record matching an existing id updates that row, or is skipped
        /// when unchanged; both cases return true. Otherwise the record is added with a created
        /// stamp, and the result is whether the new id is positive.
        /// </summary>
        protected override bool ImportRecord(Dictionary<String, object> record)
        {
            if (record == null)
            {
                return false;
            }

            // The modified stamp is set in UTC, as in SaveRecord and SetOwnersForRecord. The
            // created stamp is set only when a new row is added, so a matched memo keeps its own.
            DateTime dateTimeCreate = DateTime.UtcNow;
            record["modifiedHH"] = BaseTable.ToDateTime(dateTimeCreate, true);

            // some older exports have this in newnote - the first line being the subject, and the rest the notes         
            string sNoteField = null;
            if (record.ContainsKey(PARAMETER_NOTE))
            {
                // The split runs when either the subject or "newnote" is missing, and it
                // overwrites both. Example: "Shopping\r\nMilk\r\nEggs" normalises to
                // "Shopping\nMilk\nEggs"; the first newline is at 8, giving subject "Shopping" and
                // note "Milk\nEggs".
                if (!record.ContainsKey(PARAMETER_SUBJECT) || !record.ContainsKey("newnote"))
                {
                    string sSubject = null;
                    string sNote = null;
                    int iFormatEnd = 0;

                    sNoteField = record[PARAMETER_NOTE] as string;
                    if (sNoteField != null)
                    {
                        sNoteField = sNoteField.Trim();
                        sNoteField = sNoteField.Replace("\r\n", "\n");
                        sNoteField = sNoteField.Replace("\r", "\n");
                        iFormatEnd = sNoteField.IndexOf("\n");
                        if (iFormatEnd >= 0)
                        {
                            sSubject = sNoteField.Substring(0, iFormatEnd).Trim();
                            // This substring starts at the newline itself; the Trim removes it
                            // along with any other surrounding whitespace.
                            sNote = sNoteField.Substring(iFormatEnd).Trim();
                        }
                        else
                        {
                            sSubject = sNoteField;
                            sNote = "";
                        }

                        record[PARAMETER_SUBJECT] = sSubject;
                        record["newnote"] = sNote;
                    }
                }
            }

            // take first element
            if (record.ContainsKey("multiCategory") && !record.ContainsKey("clxcategory"))
            {
                // Uses the first entry of the multi-category value and never replaces an existing
                // "clxcategory".
                record["clxcategory"] = BaseTable.FirstInList(record["multiCategory"] as string);
            }

            // contacts - resolve using the Ids first, then just the names
            string sContactIDs = record.ContainsKey("multiContactIds") ? record["multiContactIds"] as string : "";
            string sContactNames = record.ContainsKey("multiContactNames") ? record["multiContactNames"] as string : "";
            // The resolved IDs and names are written back into the record.
            App.DB.ResolveContacts(sContactNames, sContactIDs, out sContactNames, out sContactIDs);
            record["multiContactIds"] = sContactIDs;
            record["multiContactNames"] = sContactNames;

            // update or add
            long lID = GetIDFromImportFields(record, true);
            // Any non-negative id counts as a match. Setting "clxdeleted" to 0 makes the import
            // also clear the row's deleted flag.
            if (lID >= 0)
            {
                record["clxdeleted"] = 0L;
                if (App.DB.Memos.IsChanged(lID, record))
                {
                    if (App.DB.Memos.UpdateRecord(lID, record))
                    {
                        return true;
                    }
                }
                else
                {
                    // not changed, just ignore it
                    Log.d(TAG, "ImportRecord() Record not changed, ignoring");
                    return true;
                }
            }

            // add new, or a line failed, so just add new
            record["createDate"] = BaseTable.ToDateTime(dateTimeCreate, true);
            // The created stamp reuses the same UTC instant as "modifiedHH", so a newly added memo
            // has equal created and modified times.
            return App.DB.Memos.AddRecord(record) > 0;
        }

        // update the searching string
        protected override void UpdateSearchingFieldText()
        {
            base.UpdateSearchingFieldText();
            // Runs after the base, so this subject-and-notes text replaces whatever the base set.
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
        }

        // save the sort field prefs
        protected override void SaveSort(string sField, BasePrefs.SortDirectionOption sortDirection)
        {
            base.SaveSort(sField, sortDirection);
            Prefs.Memos.GridSortField = sField;
            Prefs.Memos.GridSortDirection = sortDirection;
        }

        // load the sort fields and direction
        public override bool LoadSort(out string sField, out BasePrefs.SortDirectionOption sortDirection)
        {
            // The values from the base are overwritten with the memo preferences, and the method
            // always returns true.
            base.LoadSort(out sField, out sortDirection);
            sField = Prefs.Memos.GridSortField;
            sortDirection = Prefs.Memos.GridSortDirection;
            return true;
        }

        // load things on page load
        protected override void OnLoaded()
        {
            // filter prefs
            if (!string.IsNullOrWhiteSpace(Prefs.Memos.UserFilter))
            {
                // Writes the backing field rather than the UserFilterIds property.
                _UserFilterIds = Prefs.Memos.UserFilter;
            }
            CategoryFilterList = CategoryFilterPrefToList(Prefs.Memos.CategoryFilter);

            // base handling
            base.OnLoaded();
        }

        // save the filter prefs
        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            Prefs.Memos.UserFilter = UserFilterIds;
        }

        // attempt to keep the selected row selected
        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();

            // Reselects the saved record only on a fresh load, not a refresh, and only when a
            // record id was saved, the page is not a picker or floating, nothing is selected and
            // no search is active. These conditions mirror those under which SaveGridPageInfo
            // stores the id.
            if (!RefreshingList)
            {
                if ((Prefs.Memos.ListLastRecordID != 0) && !IsPicker && (DataGridControl.SelectedItem == null) && !IsFloating && string.IsNullOrEmpty(SearchText))
                {
                    DataGridControl.SelectedValue = Prefs.Memos.ListLastRecordID;
                    ScrollToSelectedIndex();
                }
            }
        }

        // save pref settings
        public override void SaveGridPageInfo()
        {
            base.SaveGridPageInfo();

            // saves the last record id - only if we're not searching
            if (!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                // Saved under the same conditions that OnRecordsLoaded checks before restoring the
                // selection.
                Prefs.Memos.ListLastRecordID = SelectedRecordID;
            }

            // column prefs
            Prefs.Memos.GridColumnWidths = ColumnWidthsToPreference(ColumnWidths);
        }

        // loads the grid prefs
        protected override void LoadFieldWidths()
        {
            base.LoadFieldWidths();
            // Applied after the base has loaded its widths, so the memo preference takes
            // precedence.
            ColumnWidths = PreferenceToColumnWidths(Prefs.Memos.GridColumnWidths);
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            Prefs.Memos.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
        }

        // returns the params for adding a record
        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters parameters = base.GetAddRecordParameters();
            if (parameters == null)
            {
                parameters = new PageParameters();
            }

            // add new prefs if needed only if none currently set (default category is a single)
            if (CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Memos.DefaultCategory == "")
            {
                // The filter list is copied so that removing "-" does not alter
                // CategoryFilterList. List.Remove drops only the first occurrence.
                List<string> categoryList = new List<string>(CategoryFilterList);
                if (categoryList != null && categoryList.Count > 0)
                {
                    categoryList.Remove("-");
                }
                parameters[PARAMETER_CATEGORIES] = QuaviRex.Database.BaseTable.NormalizeList(categoryList);
            }

            return parameters;
        }

        protected override String ReportName { get { return App.GetString("MemoReport"); } }

        // update contacts
        protected override void OnResolveContacts(bool bAllContacts)
        {
            base.OnResolveContacts(bAllContacts);
            // Delegates to the overload with the memo table and its progress string key.
            OnResolveContacts(App.DB.Memos, "UpdatingMemosCount", bAllContacts);
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

            // Restores the deleted rows, reloads the grid and then reports how many rows were
            // restored.
            int iCount = App.DB.Memos.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            RefreshList();

            DialogPrompt.Show(App.GetString("RestoredXRecords", iCount.ToString()), DialogPrompt.PromptType.OK);
        }

        // set owners for a record
        protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
        {
            // An empty owner list returns before the base is called, leaving the record untouched.
            if (listOwnerIds.Count == 0)
            {
                return;
            }

            // in parent
            base.SetOwnersForRecord(lID, listOwnerIds);

            // set values
            List<MultiUserOwnerInfo> listOwners = new List<MultiUserOwnerInfo>();
            foreach (long lUserId in listOwnerIds)
            {
                MultiUserOwnerInfo ownerInfo = new MultiUserOwnerInfo();
                ownerInfo.UserID = lUserId;
                ownerInfo.Notify = false;
                listOwners.Add(ownerInfo);
            }

            Dictionary<String, object> values = new Dictionary<string, object>();
            // The first id in the list becomes the primary owner. Every id, including the first,
            // goes into the multi-user field with Notify set to false. The modified stamp is
            // refreshed in the same update.
            values[PARAMETER_USER_ID] = listOwnerIds[0];
            values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listOwners);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Memos.UpdateRecord(lID, values);

            // post update
            OnRecordChanged(BaseTable.RecordType.Memo, lID);
        }
    }
}
