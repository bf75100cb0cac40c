using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;

namespace QuaviRex.Pages
{
    /// <summary>
    /// The members list pages override: their controls, fields, record loading and the record
    /// actions.
    /// </summary>
    public abstract partial class BaseListPage : BasePage, IRecordDisplayListWithViewEdit
    {
        #region Controls and fields of the page
        protected abstract ListView ListControl { get; }
        protected abstract Frame ViewFrameControl { get; }
        protected abstract Frame ViewFrameControlList { get; }
        protected abstract GridSplitter GridSplitterControl { get; }
        protected abstract GridSplitter GridSplitterRightSideControl { get; }
        protected abstract ExpandShrinkControl ExpandShrinkControl { get; }
        protected abstract Grid GridNoRecordsControl { get; }
        protected abstract SearchListControl SearchControl { get; }
        protected abstract CategoryFilterButton CategoryFilterButton { get; }
        protected abstract Button ButtonPrivateViewControl { get; }
        protected abstract Grid GridPrivateViewControl { get; }

        protected abstract Uri NavigationUriDataGridPage { get; }
        protected abstract Uri ViewPageUri { get; }
        protected abstract Uri EditPageUri { get; }
        protected abstract Uri MiniListPageUri { get; }

        protected abstract string IDField { get; }
        protected abstract string UserField { get; }
        protected abstract string MultiUserField { get; }
        protected abstract string CategoryField { get; }
        protected abstract string MultiCategoryField { get; }
        #endregion

        #region Records
        /// <summary>
        /// Reads the records the list shows; bAllFields asks for every column (reports, exports).
        /// </summary>
        protected virtual DataTable LoadRecords(bool bAllFields = false)
        {
            return null;
        }

        protected virtual string GetRecordDisplayString(long lID)
        {
            return "";
        }

        public override DataTable LoadRecordsForReport(DialogReportOptions.DialogReportOptionsResult options)
        {
            if (options != null && options.SelectionType == DialogReportOptions.PrintSelectionType.Selection)
            {
                DataTable table = LoadRecords(true);
                if (table != null && table.Columns.Contains(IDField))
                {
                    foreach (DataRow row in table.Select().Where(r => !(r[IDField] is long) || !SelectedRecordIDs.Contains((long)r[IDField])))
                        table.Rows.Remove(row);
                }
                return table;
            }
            return LoadRecords(true);
        }

        protected virtual void OnRecordsLoaded()
        {
        }

        protected virtual string GetCategories(long lRecordID)
        {
            DataRow row = GetRecordRowByID(lRecordID);
            if (row != null && !string.IsNullOrEmpty(MultiCategoryField) && row.Table.Columns.Contains(MultiCategoryField))
                return row[MultiCategoryField] as string;
            return null;
        }

        protected virtual void UpdateCategory(long lRecordID, string sCategoryList)
        {
        }

        #endregion

        #region Record actions
        protected virtual string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmation", GetRecordDisplayString(lID));
        }

        protected virtual string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationMultiple", listIDs.Count.ToString());
        }

        protected virtual void OnDeleteRecord(long lID)
        {
            if (ViewPage != null && ViewPage.RecordID == lID)
                SetViewPage(null);
        }

        protected virtual void OnDeleteRecords(List<long> listIds)
        {
            if (ViewPage != null && listIds != null && listIds.Contains(ViewPage.RecordID))
                SetViewPage(null);
        }

        protected virtual void OnCopyRecord(long lID)
        {
        }

        protected virtual void OnCopyRecords(List<long> listIds)
        {
            foreach (long lID in listIds)
                OnCopyRecord(lID);
        }

        protected virtual PageParameters GetAddRecordParameters()
        {
            PageParameters parameters = new PageParameters();
            if (CategoryFilterList != null && CategoryFilterList.Count > 0)
                parameters[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(string.Join(";", CategoryFilterList.Where(c => c != "-")));
            return parameters;
        }

        protected virtual PageParameters GetEditRecordParameters()
        {
            return new PageParameters();
        }

        protected virtual Size GetEditDefaultSize()
        {
            return BasePage.DefaultSize;
        }

        protected virtual void OnAddRecord()
        {
            AddRecord(EditPageUri);
        }

        protected virtual void AddRecord(Uri uri)
        {
            AddRecord(uri, PageDisplayName);
        }

        /// <summary>
        /// Opens the edit page for a new record in a dialog.
        /// </summary>
        protected virtual void AddRecord(Uri uri, string sTitle)
        {
            if (uri == null || IsUserReadOnly)
                return;
            PageParameters parameters = GetAddRecordParameters() ?? new PageParameters();
            parameters[PARAMETER_ID] = 0L;
            ShowEditDialog(uri, parameters, sTitle);
        }

        protected virtual void OnEditRecord(long lID, long lID2 = 0, PageParameters parametersExtra = null)
        {
            OnEditRecord(lID, lID2, EditPageUri, parametersExtra, PageDisplayName);
        }

        /// <summary>
        /// Opens the record's edit page in a dialog.
        /// </summary>
        protected virtual void OnEditRecord(long lID, long lID2, Uri uriEditPage, PageParameters parametersExtra, string sTitle)
        {
            if (uriEditPage == null || lID < MinIDForEdit)
                return;
            PageParameters parameters = new PageParameters(parametersExtra);
            parameters[PARAMETER_ID] = lID;
            if (lID2 != 0)
                parameters[PARAMETER_INTERNALID] = lID2;
            ShowEditDialog(uriEditPage, parameters, sTitle);
        }

        private void ShowEditDialog(Uri uri, PageParameters parameters, string sTitle)
        {
            Size size = GetEditDefaultSize();
            SizeToContent stc = size.Width > 0 ?
                size.Height > 0 ? SizeToContent.Manual : SizeToContent.Height :
                size.Height > 0 ? SizeToContent.Width : SizeToContent.WidthAndHeight;
            DialogWindow dialog = new DialogWindow(uri, string.IsNullOrEmpty(sTitle) ? PageDisplayName : sTitle, parameters, stc, size, uri.ToString() + "_editDialog");
            if (ParentWindow != null)
                dialog.Owner = ParentWindow;
            dialog.CenterWindowIfNearEdge = true;
            dialog.HideTitleBarOnDeactivate = false;
            DBMonitorRefreshNextImmediately = true;
            if (IsFloating)
                dialog.Show();
            else
                dialog.ShowDialog();
        }

        protected virtual void OnViewRecord(long lID, long lID2)
        {
            ShowViewDialog(ViewPageUri, lID, lID2);
        }

        protected virtual void SetViewPage(Uri uri, long lRecordID)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_ID] = lRecordID;
            SetViewPage(uri, parameters);
        }

        /// <summary>
        /// Swaps to the grid page of the same records.
        /// </summary>
        protected virtual void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
        {
            if (NavigationUriDataGridPage == null)
                return;
            SaveListPageInfo();
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE] = bAllowGridListSwapOnSizeChange ? 1L : 0L;
            if (!string.IsNullOrEmpty(SearchText))
                parameters["searchText"] = SearchText;
            ChangeCurrentPage(NavigationUriDataGridPage, parameters);
        }

        public virtual void SaveListPageInfo()
        {
            if (ListControl != null && !IsDashboard && !IsMiniMode)
                SaveScrollPosition();
        }
        #endregion

        #region Sorting, grouping and search options
        public virtual List<SortByOption> GetSortByOptions()
        {
            return new List<SortByOption>();
        }

        protected virtual List<GroupByOption> GetGroupByOptions()
        {
            return new List<GroupByOption>();
        }

        public virtual List<BaseOption<long>> GetSearchOptions()
        {
            return new List<BaseOption<long>>();
        }

        public virtual List<BaseOption<long>> GetSearchOptions2()
        {
            return new List<BaseOption<long>>();
        }

        public virtual List<BaseOption<long>> GetSearchOptions3()
        {
            return new List<BaseOption<long>>();
        }

        protected virtual void OnSelectedSortDirectionChanged()
        {
            UpdateSortByMenuOptions();
            if (IsListReady)
                RefreshList();
        }

        protected virtual void OnSelectedSortByIDChanged()
        {
            UpdateSortByMenuOptions();
            if (IsListReady)
                RefreshList();
        }

        protected virtual void OnSelectedGroupByIDChanged()
        {
            if (IsListReady)
                RefreshList();
        }

        protected virtual void OnSearchIDChanged()
        {
            UpdateSearchingFieldText();
            if (IsListReady && !string.IsNullOrEmpty(SearchText))
                RefreshList();
        }

        protected void OnSearchID2Changed()
        {
            OnSearchIDChanged();
        }

        protected void OnSearchID3Changed()
        {
            OnSearchIDChanged();
        }

        /// <summary>
        /// Names the field(s) a search looks in, shown as the search box hint.
        /// </summary>
        protected virtual void UpdateSearchingFieldText()
        {
            List<BaseOption<long>> listOptions = GetSearchOptions();
            BaseOption<long> option = listOptions?.FirstOrDefault(o => o.Value == SelectedSearchID);
            SearchingFieldText = option != null ? App.GetString("SearchingField", option.Name) : null;
        }

        public virtual string MRUSearch { get; set; }

        public virtual long ListViewWidthPercent { get; set; }

        protected virtual bool LaunchListInSearchMode { get { return false; } }
        protected virtual bool QueryFilterSupported { get { return false; } }
        protected virtual bool UseCRLFPropertyGroupDescription { get { return false; } }
        protected virtual bool ShowListItemHoverView { get { return false; } }
        protected virtual bool IsSearchTextSupported { get { return true; } }
        #endregion
    }
}
