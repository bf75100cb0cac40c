/*
 * Keeps a page's in-memory DataTable of records in step with the list view, the right-hand view
 * frame and the database. Record edits go through UpdateRecordInRecordTable,
 * RemoveRecordFromRecordTable and AddCopyToTable; the first and last set
 * UpdateingRecordInRecordTable while they change the table, so Table_ColumnChanged passes only
 * other column changes on to UpdateRecord. Saved query filters are loaded lazily from the Filters
 * table into two dictionaries keyed by filter ID. QueryFilterList picks which of them apply:
 * GetQueriesForSelection joins their SQL and LoadQueryNameList posts their names to the UI thread.
 * Paged loading is driven by CalculateLoadRecordOffsets and by the scroll handler, which asks for
 * more rows at the end of the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Pages.CategoryPages;
using QuaviRex.Prefs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaviRex.Pages
{
    public abstract partial class BaseListPage : BasePage, IRecordDisplayListWithViewEdit
    {
        /// <summary>
        /// Stores the row's height as a whole-number percent of its parent grid's height, truncated
        /// by the cast to long; for example, a 300 px row in a 600 px grid stores 50.
        /// UpdateRightSidePercent turns this value back into pixels.
        /// </summary>
        private void GridSplitterRightSideControl_RowHeightChanged(object sender, EventArgs e)
        {
            RowDefinition rowDef = sender as RowDefinition;
            if(rowDef != null)
            {
                Grid parent = rowDef.Parent as Grid;
                Double dPercent = (rowDef.Height.Value * 100.0) / parent.ActualHeight;
                RightSideHeightPercent = (long)dPercent;
            }
        }

        private void OnCreateCopySelected()
        {
            CreateCopy(SelectedRecordID);
        }

        /// <summary>
        /// Calls EditRecord with the source ID, 0 as the second ID and PARAMETER_CREATE_COPY set to
        /// 1.
        /// </summary>
        protected void CreateCopy(long lID)
        {
            PageParameters parameters = new PageParameters();
            parameters[BasePage.PARAMETER_CREATE_COPY] = 1L;
            EditRecord(lID, 0L, parameters);
        }

        protected void RemoveRecordFromRecordTable(long lID)
        {
            if(RecordTable == null) { return; }
            // The filter expression is "IDField=lID", with the numeric ID left unquoted. Select
            // returns a separate array, so rows can be removed from the table while that array is
            // walked.
            DataRow[] rows = RecordTable.Select(IDField + "=" + lID);
            if(rows != null)
            {
                foreach(DataRow row in rows)
                {
                    RecordTable.Rows.Remove(row);
                }
            }
        }

        /// <summary>
        /// The flag is set around the static overload so that the ColumnChanged events raised by
        /// these assignments are ignored by Table_ColumnChanged and are not passed to UpdateRecord.
        /// </summary>
        protected void UpdateRecordInRecordTable(long lID, Dictionary<string, object> values)
        {
            if(RecordDataView == null) { return; }
            UpdateingRecordInRecordTable = true;
            UpdateRecordInRecordTable(lID, values, RecordTable, IDField);
            UpdateingRecordInRecordTable = false;
        }

        /// <summary>
        /// Only keys that name an existing column are written; other keys are skipped without
        /// notice. If no row has the ID, nothing changes. For example, {"name": "X", "extra": 1}
        /// updates only the name column when the table has no "extra" column.
        /// </summary>
        protected static void UpdateRecordInRecordTable(long lID, Dictionary<string, object> values, DataTable table,
            string sIDField)
        {
            if(table == null) { return; }
            DataRow row = table.GetRowByID(lID, sIDField);
            if(row != null)
            {
                foreach(string sKey in values.Keys)
                {
                    if(row.Table.Columns.Contains(sKey))
                    {
                        row[sKey] = values[sKey];
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when no DropDataConverter delegate is set; otherwise returns whatever the
        /// delegate reports for this page and the data.
        /// </summary>
        protected bool ConvertDropData(DropData data)
        {
            var result = false;
            if(DropDataConverter != null)
            {
                result = DropDataConverter(this, data);
            }
            return result;
        }

        /// <summary>
        /// Raised for each column change in the bound table. The value passed on is
        /// e.ProposedValue, which the row does not hold yet while this event runs.
        /// </summary>
        private void Table_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if(UpdateingRecordInRecordTable) { return; }
            if(String.IsNullOrWhiteSpace(IDField))
            {
                Log.d(TAG, "Table_ColumnChanged() ignored, no id field");
                return;
            }
            // The unboxing cast needs the ID column to hold an Int64 value.
            var lID = (Int64)e.Row[IDField];
            Log.d(TAG,
                "Table_ColumnChanged() " + e.Column.ColumnName + " [" + e.ProposedValue + "] [ID=" + lID + "]");
            UpdateRecord(e.Row, e.Column, e.ProposedValue);
        }

        /// <summary>
        /// Hook for column changes made outside the flagged update paths; the base version ignores
        /// them.
        /// </summary>
        protected virtual void UpdateRecord(DataRow row, DataColumn column, object value)
        {
            // Does nothing, derived classes override this
        }

        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            RefreshList();
        }

        /// <summary>
        /// Shows the record behind the first visible ListViewItem that is bound to a DataRowView.
        /// The loop stops at the first such item even if its row is null. When no item qualifies or
        /// the ID is not positive, the view page is left unchanged.
        /// </summary>
        protected void ShowTopVisibleRecord()
        {
            if(ListControl == null) { return; }
            Log.d(TAG, "ShowTopVisibleRecord()");
            if(!String.IsNullOrWhiteSpace(IDField))
            {
                Int64 lID = -1;
                var items = ListControl.GetVisibleItems();
                if(items != null && items.Count > 0)
                {
                    foreach(ContentControl cc in items)
                    {
                        if(cc is ListViewItem)
                        {
                            var lvi = (ListViewItem)cc;
                            if(lvi.Content is DataRowView)
                            {
                                DataRow row = (lvi.Content as DataRowView).Row;
                                if(row == null) { break; }
                                lID = (Int64)row[IDField];
                                break;
                            }
                        }
                    }
                }
                if(lID > 0)
                {
                    SetViewPage(ViewPageUri, lID);
                }
            }
        }

        /// <summary>
        /// Sets the flag only when the view frame currently hosts a BasePage; otherwise it does
        /// nothing.
        /// </summary>
        protected void SetViewPageDBMonitorRefreshNextImmediately()
        {
            if(ViewFrameControl != null && ViewFrameControl.Content != null && ViewFrameControl.Content is BasePage)
            {
                var viewPage = ViewFrameControl.Content as BasePage;
                if(viewPage != null) { viewPage.DBMonitorRefreshNextImmediately = true; }
            }
        }

        /// <summary>
        /// Two or more selected IDs are copied into a new list before being passed on, so later
        /// changes to the selection do not alter the list being copied; otherwise only the single
        /// selected record is copied.
        /// </summary>
        protected void OnCopyRecordSelected()
        {
            if(SelectedRecordIDs != null && SelectedRecordIDs.Count >= 2)
            {
                var listToCopy = new List<long>();
                listToCopy.AddRange(SelectedRecordIDs);
                OnCopyRecords(listToCopy);
            }
            else
            {
                OnCopyRecord(SelectedRecordID);
            }
        }

        /// <summary>
        /// Returns null when the page has no ID field; otherwise looks up the row in RecordTable by
        /// ID.
        /// </summary>
        protected DataRow GetRecordRowByID(long lID)
        {
            if(String.IsNullOrWhiteSpace(IDField))
            {
                return null;
            }
            return RecordTable.GetRowByID(lID, IDField);
        }

        protected virtual void OnAddCategoryToSelectedRecords()
        {
            if(SelectedRecordIDs == null || SelectedRecordIDs.Count == 0) { return; }
            var listToCategory = new List<long>();
            listToCategory.AddRange(SelectedRecordIDs);
            OnAddCategoryToRecords(listToCategory);
        }

        /// <summary>
        /// Yields null when the row is missing or when the column does not hold a string, such as a
        /// DBNull value.
        /// </summary>
        protected virtual string GetMultiCategoryByID(long lID) {
            string sResult = null;
            var row = GetRecordRowByID(lID);
            if(row != null) {
                sResult = row[MultiCategoryField] as string;
            }
            return sResult;
        }

        /// <summary>
        /// Assigns categories to several records at once through the category picker. Read-only
        /// users only get a permission prompt.
        /// </summary>
        protected void OnAddCategoryToRecords(List<long> listIds)
        {
            if(listIds == null || listIds.Count == 0) { return; }
            if(IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            Log.d(TAG, "OnAddCategoryToSelectedRecords()");
            List<string> listAmbiguousFound = null;
            List<string> listAmbiguousSelect = null;
            List<string> listCategories = new List<string>();
            // Ambiguity is checked only when more than one record is involved and the page has a
            // multi-category column. Each record's current categories, including nulls, are
            // collected, and Categories.FindAmbiguousCategories fills the two lists from them.
            if(!String.IsNullOrWhiteSpace(MultiCategoryField) && listIds.Count > 1) {
                string sBaseCategory = null;
                foreach(long lID in listIds) {
                    string sFound = GetMultiCategoryByID(lID);
                    if(sBaseCategory == null) { sBaseCategory = sFound; }
                    listCategories.Add(sFound);
                }
                Categories.FindAmbiguousCategories(listCategories, out listAmbiguousFound, out listAmbiguousSelect);
            }

            // Setup the category picker parameters
            var bMultiSelect = false;
            var bMultiCategoryPerRecord = false;
            var sCategoriesExisting = (string)null;
            // The picker is preset only when both category preferences are on. If an ambiguous
            // list was produced, it is preset with the normalized union of all records'
            // categories; otherwise it uses the first record's categories.
            if(Prefs.Categories.MultiSelect && Prefs.Categories.MultipleCategoriesPerRecord) {
                bMultiSelect = true;
                bMultiCategoryPerRecord = true;
                if(listAmbiguousSelect != null) {
                    sCategoriesExisting = BaseTable.NormalizeList(listCategories);
                } else {
                    sCategoriesExisting = GetCategories(listIds[0]);
                }
            }

            Log.d(TAG,
                "OnAddCategoryToRecords(IDs=" + Utility.ListToString(listIds, ";") + ", ExistingCategories=" +
                sCategoriesExisting + ", AmbiguousCategories=" + Utility.ListToString(listAmbiguousSelect, ";") + ")");

            Log.d(TAG, "MultiSelect=" + bMultiSelect + ", MultipleCategoriesPerRecord=" +
                    bMultiCategoryPerRecord);

            CategoryListPage.ShowCategoryPicker(Window.GetWindow(this), sCategoriesExisting, bMultiSelect,
                bMultiCategoryPerRecord, null, false, false, false, result =>
                {
                    if(result != null && result.Result && result.IsCategorySelected)
                    {
                        // The writes for all records run inside one database transaction, and the
                        // list is refreshed after the commit.
                        App.DB.BeginTransaction();
                        Log.d(TAG, "OnAddCAtegoryToRecords() result: Categories=" + result.CategoryList + 
                                ", Ambiguous=" + result.HasAmbiguous);
                        var sCategories = result.CategoryList;
                        // Collapses the ";-;" marker to a single separator, so "a;-;b" becomes
                        // "a;b". A result of only ";" becomes the empty string.
                        if(sCategories != null && sCategories.Contains(";-;"))
                        {
                            sCategories = sCategories.Replace(";-;", ";");
                        }
                        if(sCategories != null && sCategories.Equals(";")) {
                            sCategories = "";
                        }

                        var sNewCategories = sCategories;
                        // When the picker reports ambiguous categories, each record's own list is
                        // merged with the selection. Otherwise every record receives the same
                        // value from sCategories.
                        foreach(long lID in listIds) {
                            if(result.HasAmbiguous) {
                                sCategoriesExisting = GetMultiCategoryByID(lID);
                                sNewCategories = Categories.UpdateCategoryList(sCategoriesExisting, 
                                    sCategories,
                                    result.AmbiguousCategories);
                            }
                            // An empty result, or a page that allows several categories per
                            // record, replaces the record's categories through UpdateCategory.
                            // Otherwise AddCategory is used.
                            if(String.IsNullOrWhiteSpace(sNewCategories) || bMultiCategoryPerRecord) {
                                UpdateCategory(lID, sNewCategories); 
                            } else {
                                AddCategory(lID, sNewCategories);
                            }
                        }
                        App.DB.CommitTransaction();
                        RefreshList();
                    }
                }, BaseTable.NormalizeList(listAmbiguousSelect), false,
                    null, false, PageRecordType, false);
        }

        /// <summary>
        /// Setting the list reloads the displayed filter names through OnQueryFilterListChanged and
        /// raises the change notice for CategoryFilterListVisibility.
        /// </summary>
        protected List<long> QueryFilterList
        {
            get { return _QueryFilterList; }
            set
            {
                _QueryFilterList = value;
                OnQueryFilterListChanged();
                OnPropertyChanged("CategoryFilterListVisibility");
            }
        }

        // map query id to SQL, and loads in database if not already loaded
        private protected Dictionary<long,string> QueryFilterIdsToQueryString
        {
            // Both dictionaries are created together before LoadQueryFilterList runs. The load
            // then reads the already-created fields, so these getters do not call it again
            // recursively.
            get
            {
                if(_QueryFilterIdsToQueryString == null)
                {
                    _QueryFilterIdsToQueryString = new Dictionary<long, string>();
                    _QueryFilterIdsToNameString = new Dictionary<long, string>();
                    LoadQueryFilterList();
                }
                return _QueryFilterIdsToQueryString;
            }
        }
        
        // map query id to Name, and loads in database if not already loaded
        private protected Dictionary<long, string> QueryFilterIdsToNameString
        {
            get
            {
                if(_QueryFilterIdsToNameString == null)
                {
                    _QueryFilterIdsToQueryString = new Dictionary<long, string>();
                    _QueryFilterIdsToNameString = new Dictionary<long, string>();
                    LoadQueryFilterList();
                }
                return _QueryFilterIdsToNameString;
            }
        }

        public List<string> QueryNameList
        {
            get{ return _QueryNameList; }
            set {
                _QueryNameList = value;
                OnPropertyChanged("QueryNameList");
            }
        }

        /// <summary>
        /// Set true at the end of LoadQueryFilterList and reset to false by RebuildQueryFilters.
        /// </summary>
        protected bool IsQueryFilterListLoaded { get; private set; }

        /// <summary>
        /// OnContactLinkFilterChanged runs before the property change notice is raised.
        /// </summary>
        public List<long> ContactLinkIDList
        {
            get { return _ContactLinkIDList; }
            set
            {
                _ContactLinkIDList = value;
                OnContactLinkFilterChanged();
                OnPropertyChanged("ContactLinkIDList");
            }
        }

        public List<string> ContactLinkNameList
        {
            get { return _ContactLinkNameList; }
            set
            {
                _ContactLinkNameList = value;
                OnPropertyChanged("ContactLinkNameList");
            }
        }

        protected string ContactLinkIDField { get; set; }

        /// <summary>
        /// Holds at most one page: the BasePage hosted in ViewFrameControlList, if any.
        /// </summary>
        protected override List<BasePage> ListZoomMiniPageChildren
        {
            get
            {
                var result = new List<BasePage>();
                if(ViewFrameControlList != null && ViewFrameControlList.Content != null &&
                   ViewFrameControlList.Content is BasePage) {
                    result.Add(ViewFrameControlList.Content as BasePage);
                }
                return result;
            }
        }

        /// <summary>
        /// Caps the list height at the sum of the first iMaxItems visible item heights; for
        /// example, items of 20, 20 and 24 px with a maximum of 3 give 64 px. A value of zero or
        /// less removes the cap. If no more items are visible than the maximum, MaxHeight is left
        /// as it was.
        /// </summary>
        public void SetMaxHeightByItemCount(int iMaxItems)
        {
            if(ListControl == null) { return; }
            ListView lv = ListControl;
            var listItems = lv.GetVisibleItems();
            if(iMaxItems <= 0)
            {
                lv.MaxHeight = Double.PositiveInfinity;
                return;
            }
            if(listItems.Count > iMaxItems)
            {
                Double heightMax = 0;
                for(Int32 i = 0; i < iMaxItems; i++)
                {
                    heightMax += listItems[i].ActualHeight;
                }
                lv.MaxHeight = heightMax;
                lv.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Imports each source row whose ID is not yet in the destination, so existing rows are
        /// kept unchanged. When IDField is blank, nothing is imported.
        /// </summary>
        protected void MergeRecordsIntoTable(DataTable tableSource, DataTable tableDestination)
        {
            if(tableSource == null)
            {
                Log.d(TAG, "MergeRecordsIntoTable() failed, invalid source");
                return;
            }
            if(tableDestination == null)
            {
                Log.d(TAG, "MergeRecordsIntoTable() failed, invalid destination");
                return;
            }
            Log.d(TAG, "MergeRecordsIntoTable()");
            Int32 iCount = 0;
            foreach(DataRow row in tableSource.Rows)
            {
                if(!String.IsNullOrWhiteSpace(IDField))
                {
                    var lID = (Int64)row[IDField];
                    DataRow[] rows = tableDestination.Select(IDField + "=" + lID);
                    if(rows != null && rows.Length > 0) { continue; }
                    tableDestination.ImportRow(row);
                    iCount++;
                }
            }
            Log.d(TAG, "MergeRecordsIntoTable() imported " + iCount + " rows");
        }

        /// <summary>
        /// Loads the next chunk when the viewport reaches the end of the content. This happens only
        /// with partial loading, without search-in-query, with a non-empty table, when the offset
        /// differs from the last trigger, and at least one second after the previous load.
        /// </summary>
        private void BaseListPage_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if(UsePartialListLoading)
            {
                if(UseSearchInQuery == false)
                {
                    if(e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
                    {
                        if(RecordTable != null && RecordTable.Rows.Count > 0)
                        {
                            if(ScrollLastOffset != e.VerticalOffset)
                            {
                                DateTime dateNow = DateTime.Now;
                                var timeSinceLastScroll = dateNow - LastScrollTime;
                                if(timeSinceLastScroll.TotalSeconds >= 1)
                                {
                                    Log.d(TAG, "BaseListPage_ScrollChanged() scrolled to end of list");
                                    // Stored as Int32, so fractional offsets are truncated before
                                    // the next comparison.
                                    ScrollLastOffset = (Int32)e.VerticalOffset;
                                    UpdateListControlItemSource();
                                    LastScrollTime = dateNow;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void Window_ShowTitlebarChanged(object source, SourceChord.FluentWPF.AcrylicWindow.ShowTitlebarChangedChangedArgs e)
        {
            base.Window_ShowTitlebarChanged(source, e);
            UpdateMarginsForSettings();
        }

        /// <summary>
        /// Adds the sort expression to the field list under the FIELD_SORTDATA alias, unless a
        /// field already equals the token that Utility.TokenWord takes from it with "," or already
        /// aliases that token with " AS ". Both checks ignore case.
        /// </summary>
        protected void AddSortFieldToFieldList(List<string> listFields, string sSortData)
        {
            if(!String.IsNullOrEmpty(sSortData))
            {
                var sToken = Utility.TokenWord(sSortData, ",");
                var bSkipSortField = false;
                foreach(var field in listFields)
                {
                    if(field.IndexOf(" AS " + sToken, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                       field.Equals(sToken, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bSkipSortField = true;
                        break;
                    }
                }
                if(!bSkipSortField)
                {
                    listFields.Add(sSortData + " AS " + FIELD_SORTDATA);
                }
            }
        }

        /// <summary>
        /// Read-only users are always refused. Users who are not limited, and pages without a user
        /// or ID field, are always allowed. Limited users pass only if every record's user field
        /// equals the current user, and an empty list passes.
        /// </summary>
        protected bool IsPermissionAllowedForDelete(List<Int64> listIds)
        {
            if(IsUserReadOnly) { return false; }
            if(!IsUserLimited) { return true; }
            if(String.IsNullOrWhiteSpace(UserField) || String.IsNullOrWhiteSpace(IDField)) { return true; }
            // NOTE User-limited users can only delete their own records, so if it's limited and
            // there is a Users field, this should work
            var bResult = true;
            // only allow if all ID's are the same user as current user
            foreach(var lID in listIds) {
                var selectedRow = GetRecordRowByID(lID);
                var lUserID = (Int64)selectedRow[UserField];
                if(App.CurrentUserID != lUserID) {
                    bResult = false;
                    break;
                }
            }
            return bResult;
        }

        protected virtual void CurrentApp_PingCompleted(object sender, EventArgs e)
        {
        }

        protected string GetSortFirstNotBlank(string sField1, string sField2, string sField3 = null,
            string sField4 = null, string sField5 = null)
        {
            // Uses the NOCASE collation by default.
            return GetSortFirstNotBlankWithCollate(sField1, sField2, sField3, sField4, sField5, "NOCASE");
        }

        /// <summary>
        /// Builds an SQL expression that takes the first non-empty field. For example, fields "a"
        /// and "b" give "COALESCE(nullif(a,''),nullif(b,'')) COLLATE NOCASE". A single field is
        /// returned as it is, without a collation, and no fields return null. Only null or empty
        /// names are skipped, so names of only spaces are kept.
        /// </summary>
        protected string GetSortFirstNotBlankWithCollate(string sField1, string sField2, string sField3 = null,
            string sField4 = null, string sField5 = null, string sCollate = null)
        {
            string sSortField = null;
            var listFields = new List<string>();
            var bFirst = true;
            if (!String.IsNullOrEmpty(sField1))
            {
                listFields.Add(sField1);
            }
            if (!String.IsNullOrEmpty(sField2))
            {
                listFields.Add(sField2);
            }
            if (!String.IsNullOrEmpty(sField3))
            {
                listFields.Add(sField3);
            }
            if (!String.IsNullOrEmpty(sField4))
            {
                listFields.Add(sField4);
            }
            if (!String.IsNullOrEmpty(sField5))
            {
                listFields.Add(sField5);
            }
            if (listFields.Count == 0)
            {
                return null;
            }
            if (listFields.Count == 1)
            {
                return listFields[0];
            }
            sSortField = "COALESCE(";
            foreach (var s in listFields)
            {
                if (bFirst)
                {
                    bFirst = false;
                }
                else
                {
                    sSortField += ",";
                }
                sSortField += "nullif(" + s + ",'')";
            }
            sSortField += ")";
            if (!String.IsNullOrWhiteSpace(sCollate))
            {
                sSortField += " COLLATE " + sCollate;
            }
            return sSortField;
        }

        /// <summary>
        /// Restores a saved scroll position once layout has produced enough scrollable height; for
        /// example, 0.5 of an 800 px scrollable height scrolls to 400.
        /// </summary>
        private void ListControl_LayoutUpdated(object sender, EventArgs e)
        {
            if(ListControlScrollVerticalPercent >= 0 && ListControl != null)
            {
                var sv = ListControl.GetScrollViewer();
                var scroller = ListControl.GetScrollViewer();
                if(scroller.ScrollableHeight >= ListControlScrollVerticalMinHeight)
                {
                    var oldOffset = scroller.VerticalOffset;
                    var newOffset = ListControlScrollVerticalPercent * scroller.ScrollableHeight;
                    // The three saved values are reset to -1 before scrolling, so the restore runs
                    // only once and later layout passes skip it.
                    ListControlScrollVerticalPercent = -1;
                    ListControlScrollVerticalMinHeight = -1;
                    ListControlScrollVerticalPosition = -1;
                    scroller.ScrollToVerticalOffset(newOffset);
                    Log.d(TAG,
                        "ListControl_LayoutUpdated() ScrollableHeight: " + sv.ScrollableHeight + ", Position: " +
                        newOffset + ", OldPosition: " + oldOffset);
                }
            }
        }

        protected override List<Int64> GetSelectedRecords()
        {
            return SelectedRecordIDs;
        }

        protected virtual void OnSelectedRecordIDAdded(long lID)
        {
        }

        protected virtual void OnSelectedRecordIDRemoved(long lID)
        {
        }

        /// <summary>
        /// Adds to the base result the user IDs that BaseTable.FromMultiUserID derives from the
        /// row's multi-user and user fields, with 0 as the creator ID. A blank field name passes
        /// null or 0 instead of reading the row.
        /// </summary>
        protected override List<Int64> GetOwnerIdsForRecord(Int64 lRecordID)
        {
            var listResult = base.GetOwnerIdsForRecord(lRecordID);
            var pageRow = GetRecordRowByID(lRecordID);
            if(pageRow != null)
            {
                if(listResult == null) { listResult = new List<long>(); }
                var sMultiUserIds = !String.IsNullOrWhiteSpace(MultiUserField)
                    ? pageRow[MultiUserField] as string
                    : null;
                var lUserId = !String.IsNullOrWhiteSpace(UserField) ? (long)pageRow[UserField] : 0;
                var lCreatorUserId = 0L;
                var multiUserInfos = BaseTable.FromMultiUserID(sMultiUserIds, lUserId, lCreatorUserId);
                if(multiUserInfos != null) {
                    foreach(var multiUserInfo in multiUserInfos) {
                        listResult.Add(multiUserInfo.UserID);
                    }
                }
            }
            return listResult;
        }

        /// <summary>
        /// Computes the paging window. With a Limit of 50, the first call gives offset 0 and limit
        /// 50, and the second gives offset 50 and limit 50, raising HighestOffset to 50.
        /// </summary>
        protected void CalculateLoadRecordOffsets(out Int32 iLimit, out Int32 iOffset)
        {
            iLimit = 0;
            iOffset = 0;
            if (UsePartialListLoading)
            {
                iLimit = Limit;
                iOffset = LastOffset;
                LastOffset += Limit;
                // If LastOffset has been set back below HighestOffset, for example to 0 with
                // HighestOffset at 50, the call returns offset 0 and limit 100. That reloads
                // everything up to the furthest chunk in one query and sets LastOffset to 100.
                if (iOffset < HighestOffset)
                {
                    // e.g. we select all records up to Highest with step sizes of "Limit" so that
                    // sorts on partially loaded data scroll correctly
                    iLimit = HighestOffset + Limit;
                    LastOffset = iLimit;
                    return;
                }
                HighestOffset = iOffset;
            }
        }

        /// <summary>
        /// Returns the ID to jump to for the current search text, or 0 when there is no text, no
        /// list, or no match.
        /// </summary>
        protected virtual Int64 GetJumpToID()
        {
            if(String.IsNullOrWhiteSpace(SearchText)) { return 0; }
            if(ListControl == null) { return 0; }
            Int64 lID = 0;
            // First find an ID that matches what we entered
            if(lID <= 0)
            {
                if(!String.IsNullOrEmpty(JumpToSearchField) && !String.IsNullOrWhiteSpace(IDField))
                {
                    // The first pass checks rows already in the list and stops at the first whose
                    // JumpToSearchField starts with the search text, ignoring case.
                    foreach(DataRowView drv in ListControl.Items)
                    {
                        if(drv != null)
                        {
                            string sValue = drv[JumpToSearchField] as string;
                            if(sValue != null && sValue.Length > 0 &&
                               sValue.StartsWith(SearchText, StringComparison.InvariantCultureIgnoreCase))
                            {
                                lID = (Int64)drv[IDField];
                                break;
                            }
                        }
                    }
                }
            }
            // if that DID not work, do a selection from the database on JumpToSearchField
            if(lID <= 0)
            {
                // The second pass asks the database. SearchingForJumpTo is set only while
                // LoadRecords runs, and the first returned row wins.
                SearchingForJumpTo = true;
                DataTable resultTable = LoadRecords(false);
                if(resultTable != null && resultTable.Rows != null && resultTable.Rows.Count > 0)
                {
                    lID = (Int64)resultTable.Rows[0][IDField];
                }
                SearchingForJumpTo = false;
            }
            return lID;
        }

        protected virtual void OnSendSelectedRecord()
        {
            Log.d(TAG, "OnSendSelectedRecord()");
        }

        /// <summary>
        /// Default mapping: the row's IDField value, a second ID of 0 and the page's record type;
        /// derived pages can override it.
        /// </summary>
        protected virtual void GetIDAndTypeFromRow(DataRow record, out Int64 lID, out Int64 lID2, 
            out BaseTable.RecordType recordType)
        {
            lID = 0;
            lID2 = 0;
            recordType = PageRecordType;
            if(record != null) {
                lID = (Int64)record[IDField];
            }
        }

        /// <summary>
        /// Replaces the tooltip content with a hover view for the row's ID pair. If the tooltip has
        /// no DataRowView row, the IDs stay 0 and the type stays the page's type. The event is
        /// marked handled.
        /// </summary>
        protected void RecordTooltip_Opened(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "RecordTooltip_Opened()");
            if(ShowListItemHoverView)
            {
                Int64 lID = 0L;
                Int64 lID2 = 0L;
                BaseTable.RecordType recordType = PageRecordType;
                var tt = sender as ToolTip;
                if(tt != null)
                {
                    var drv = tt.DataContext as DataRowView;
                    if(drv != null)
                    {
                        var row = drv.Row;
                        if(row != null)
                        {
                            GetIDAndTypeFromRow(row, out lID, out lID2, out recordType);
                        }
                    }
                }
                var ghv = new EventHoverView();
                ghv.IDPair = new EventHoverView.EventIDPair(lID, lID2, recordType);
                ghv.Visibility = Visibility.Visible;
                tt.Visibility = Visibility.Visible;
                tt.Content = ghv;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies bExpand to the first Expander found inside each group container of the list.
        /// </summary>
        protected void ExpandAllGroups(Boolean bExpand)
        {
            if(ListControl == null || ListControl.ItemsSource == null) { return; }
            foreach(ContentControl control in ListControl.GetContentControlItems())
            {
                if(control is GroupItem)
                {
                    var expander = control.FindVisualChild<Expander>();
                    if(expander != null) { expander.IsExpanded = bExpand; }
                }
            }
        }

        /// <summary>
        /// Applies the stored percent to the row above the splitter; for example, 75 percent of a
        /// 600 px grid gives 450 px. The percent is clamped to the range 10 to 90. When the mini
        /// list is collapsed, that row fills the space as star-sized instead. Nothing happens
        /// before the grid has a height or while the percent is 0.
        /// </summary>
        private void UpdateRightSidePercent()
        {
            if (GridSplitterRightSideControl == null)
            {
                return;
            }

            RowDefinition tableRowDef = null;
            var parentGrid = GridSplitterRightSideControl.Parent as Grid;
            if (parentGrid != null && parentGrid.ActualHeight > 0 && RightSideHeightPercent != 0)
            {
                // Resize the table and the view control to match
                tableRowDef = parentGrid.RowDefinitions[Grid.GetRow(GridSplitterRightSideControl) - 1];
                if (VisibilityMiniList == Visibility.Collapsed)
                {
                    tableRowDef.Height = new GridLength(1.0, GridUnitType.Star);
                }
                else
                {
                    var iPercent = RightSideHeightPercent;
                    if (iPercent < 10)
                    {
                        iPercent = 10;
                    }
                    if (iPercent > 90)
                    {
                        iPercent = 90;
                    }
                    tableRowDef.Height = new GridLength((parentGrid.ActualHeight * iPercent) / 100.0, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Only the "useBorders" preference updates the expand and shrink buttons.
        /// </summary>
        private void General_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            if(e.Name.Equals("useBorders"))
            {
                UpdateExpandShrinkButtons();
            }
        }

        /// <summary>
        /// Maintains the search MRU list. Text of two characters or fewer is ignored.
        /// </summary>
        protected void UpdateSearchMRU(string sText)
        {
            if(String.IsNullOrWhiteSpace(sText)) { return; }
            if(sText.Length <= 2) { return; }
            string sMRU = MRUSearch;
            // Text shorter than 6 characters is dropped when an existing entry already starts with
            // it; for example, "app" is dropped while "apple" is in the list.
            if(sText.Length < 6)
            {
                // We call this before we add the text, so it should exist
                var listMRU = Utility.StringToList(sMRU, ";");
                if(listMRU != null)
                {
                    foreach(var s in listMRU)
                    {
                        if(s.StartsWith(sText, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return;
                        }
                    }
                }
            }
            if(UpdateAutoCompleteMRU(sText, ref sMRU))
            {
                // After a short entry is added, other entries shorter than 6 characters that do
                // not start with it are pruned. For example, adding "bana" removes "zo" but keeps
                // "orange", which is 6 characters long.
                if(sText.Length < 6)
                {
                    var listMRU = Utility.StringToList(sMRU, ";");
                    for(var iIndex = listMRU.Count - 1; iIndex >= 0; iIndex--)
                    {
                        if(listMRU[iIndex].Length < 6 &&
                           !listMRU[iIndex].StartsWith(sText, StringComparison.InvariantCultureIgnoreCase))
                        {
                            listMRU.RemoveAt(iIndex);
                        }
                    }
                    sMRU = Utility.ListToString(listMRU, ";");
                }
                MRUSearch = sMRU;
                OnPropertyChanged("MRUSearch");
            }
        }

        protected virtual void OnQueryFilterListChanged()
        {
            LoadQueryNameList();
        }

        /// <summary>
        /// Drops both cached dictionaries, so the next read of either property reloads them from
        /// the database.
        /// </summary>
        protected void RebuildQueryFilters()
        {
            _QueryFilterIdsToQueryString = null;
            _QueryFilterIdsToNameString = null;
            IsQueryFilterListLoaded = false;
        }

        /// <summary>
        /// Fills both dictionaries from the Filters table, limited to this page's record type and,
        /// when a user is logged in, to the user filter.
        /// </summary>
        protected void LoadQueryFilterList()
        {
            var sSelection = (string)null;
            var listSelectionArgs = new List<String>();
            // The backing fields must exist before the properties are read below; otherwise the
            // lazy getters would call this method again.
            if (_QueryFilterIdsToQueryString == null) {
                _QueryFilterIdsToQueryString = new Dictionary<long,string>();
            }
            if(_QueryFilterIdsToNameString == null) {
                _QueryFilterIdsToNameString = new Dictionary<long,string>();
            }
            QueryFilterIdsToQueryString.Clear();
            QueryFilterIdsToNameString.Clear();
            if(App.CurrentUserID > 0) {
                Users.AddUserFilterToQuery(UserFilterIds, BasePage.PARAMETER_USER_ID,
                    null, null,
                    App.CurrentUserID,
                    Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);

            }
            // The record type condition and its argument are added here for the filters lookup by
            // record type.
            sSelection = AddQueriesToSelection(sSelection, "recordType=?");
            listSelectionArgs.Add(((Int32)PageRecordType).ToString());
            using(var dt = App.DB.Filters.GetRecords(sSelection, listSelectionArgs.ToArray()))
            {
                if(dt != null && dt.Rows.Count > 0) {
                    foreach(DataRow row in dt.Rows) {
                        var lID = (Int64)row["_id"];
                        var sQuery = row["query"] as String;
                        var sName = row[PARAMETER_NAME] as String;
                        // Filters with a blank query are left out, and stored queries pass through
                        // Filters.ValidateFilter first.
                        if(!String.IsNullOrWhiteSpace(sQuery)) {
                            QueryFilterIdsToQueryString[lID] = Filters.ValidateFilter(sQuery);
                            QueryFilterIdsToNameString[lID] = sName;
                        }
                    }
                }
            }
            // A placeholder entry with ID -1 and an empty string keeps the dictionaries non-empty,
            // so LoadQueryNameList does not reload them again when no filters exist.
            if(QueryFilterIdsToQueryString.Count == 0)
            {
                QueryFilterIdsToQueryString[-1] = "";
            }
            if(QueryFilterIdsToNameString.Count == 0)
            {
                QueryFilterIdsToNameString[-1] = "";
            }
            LoadQueryNameList();
            IsQueryFilterListLoaded = true;
        }

        /// <summary>
        /// Names are assigned through Dispatcher.BeginInvoke, so QueryNameList changes later on the
        /// UI thread, not during this call. IDs without a known name are skipped.
        /// </summary>
        protected void LoadQueryNameList()
        {
            if(QueryFilterList == null || QueryFilterList.Count == 0)
            {
                // With no filters selected, the name list is cleared only if it currently holds
                // names.
                if(QueryNameList != null && QueryNameList.Count > 0)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        QueryNameList = null;
                    }));
                }
                return;
            }
            if(QueryFilterIdsToNameString.Count == 0)
            {
                LoadQueryFilterList();
            }
            var listQueryNames = new List<String>();
            foreach(Int64 lID in QueryFilterList)
            {
                if (QueryFilterIdsToNameString.ContainsKey(lID))
                {
                    listQueryNames.Add(QueryFilterIdsToNameString[lID]);
                }
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                QueryNameList= listQueryNames;
            }));
        }
        /// <summary>
        /// Joins the SQL of each selected filter, each in parentheses, with AND; for example,
        /// "(a=1) AND (b=2)". Unknown IDs and blank queries are skipped, and "" is returned when
        /// nothing remains.
        /// </summary>
        protected string GetQueriesForSelection()
        {
            var sResult = "";
            foreach(Int64 lID in QueryFilterList)
            {
                if (QueryFilterIdsToQueryString.ContainsKey(lID))
                {
                    var sQuery = QueryFilterIdsToQueryString[lID];
                    if(!String.IsNullOrWhiteSpace(sQuery))
                    {
                        var bAppend = true;
                        // For contact pages, a filter whose query refers to a converted field is
                        // left out.
                        if (PageRecordType == BaseTable.RecordType.Contact)
                        {
                            // If a query references a converted field, we can't use it right now, because
                            // it would remove contacts that don't reference the converted fields
                            if(Contacts.ConvertedFields.IsConvertedFieldInQuery(sQuery))
                            {
                                bAppend = false;
                            }
                        }
                        if(bAppend)
                        {
                            if(sResult.Length > 0)
                            {
                                sResult += " AND ";
                            }
                            sResult += "(" + sQuery + ")";
                        }
                    }
                }
            }
            return sResult;
        }

        /// <summary>
        /// Wraps an existing selection before appending, so "x=1" and "y=2" give "(x=1) AND y=2".
        /// Blank queries return the selection unchanged, which may be null.
        /// </summary>
        protected String AddQueriesToSelection(string sSelection, string sQueries)
        {
            if(!String.IsNullOrWhiteSpace(sQueries))
            {
                if(sSelection == null) { sSelection = ""; }
                if(sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                sSelection += sQueries;
            }
            return sSelection;
        }

        public void ClearRecords()
        {
            if(RecordTable == null) { return; }
            RecordTable.Clear();
        }

        public void VerifyTableStructure(DataTable table)
        {
            if(table == null) { return; }
            if(table.Columns.Count == 0) { return; }
            if(ListControl == null) { return; }

            // When RecordTable is null, the list is bound to an empty clone of the given table so
            // that it keeps the same columns.
            if(RecordTable == null)
            {
                // We have already released all records, so we need a new table with the right columns
                ListControl.ItemsSource = table.Clone().DefaultView;
            }
        }

        /// <summary>
        /// Copies the record field by field, by column name, so the record must have every column
        /// of the local table. The flag keeps Table_ColumnChanged from passing these assignments to
        /// UpdateRecord.
        /// </summary>
        public void AddCopyToTable(DataRow record)
        {
            DataTable localTable = RecordTable;
            if(localTable != null)
            {
                UpdateingRecordInRecordTable = true;
                var newRow = localTable.NewRow();
                foreach(DataColumn column in localTable.Columns)
                {
                    newRow[column.ColumnName] = record[column.ColumnName];
                }
                localTable.Rows.Add(newRow);
                UpdateingRecordInRecordTable = false;
            }
        }

        /// <summary>
        /// Handles view-record history entries of this page's type that the base class did not
        /// handle, and reports the entry as handled.
        /// </summary>
        protected override bool GoActionHistory(ActionHistory actionHistory)
        {
            var bHandled = base.GoActionHistory(actionHistory);
            if(!bHandled)
            {
                if(actionHistory.Action == ActionHistory.ActionType.ViewRecord &&
                   actionHistory.TypeOfRecord == PageRecordType)
                {
                    Log.d(TAG, "GoActionHistory() Opening view page");
                    // Select the record - do not show the mini-list, that just causes issues for right-panel with list page
                    SkipOnSelectionChanged = true;
                    SetViewPage(ViewPageUri, actionHistory.RecordID);
                    _SelectedRecordID = actionHistory.RecordID;
                    SelectedRecordIDs.Clear();
                    if(ListControl != null)
                    {
                        ListControl.SelectedValue = actionHistory.RecordID;
                    }
                    else if(RecordTable != null)
                    {
                        CurrentIndexID = actionHistory.RecordID;
                    }
                    SkipOnSelectionChanged = false;
                    OnSelectionChanged();
                    bHandled = true;
                    Log.d(TAG, "GoActionHistory() Done opening view page");
                }
                else
                {
                    Log.d(TAG, "GoActionHistory() Ignoring, Action=" + actionHistory.Action +
                                ", TypeOfRecord=" + actionHistory.TypeOfRecord +
                                ", PageRecordType=" + PageRecordType);
                }
            }
            return bHandled;
        }
    }
}
