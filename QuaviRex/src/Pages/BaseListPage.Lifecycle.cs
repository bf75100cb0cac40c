using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages
{
    /// <summary>
    /// List page state, control wiring, loading and selection.
    /// </summary>
    public abstract partial class BaseListPage : BasePage, IRecordDisplayListWithViewEdit
    {
        #region State
        private DataTable _RecordTable;
        private bool _ActiveListPage;
        private long _SelectedGroupByID;
        private long _SelectedSortByID;
        private long _SelectedSearchID;
        private long _SelectedSearchID2;
        private long _SelectedSearchID3;
        private List<long> _QueryFilterList;
        private List<string> _QueryNameList;
        private Dictionary<long, string> _QueryFilterIdsToQueryString;
        private Dictionary<long, string> _QueryFilterIdsToNameString;
        private List<long> _ContactLinkIDList;
        private List<string> _ContactLinkNameList;
        private string _SearchText;
        private string _SearchTextCompleted;
        private string _SearchingFieldText;
        private bool _ListWired;
        private bool _ListLoadedOnce;

        /// <summary>
        /// True once the page is loaded and its list was filled; setting sort, group or filter
        /// before that only stores the value.
        /// </summary>
        protected bool IsListReady { get { return IsLoaded && _ListLoadedOnce; } }

        public string PrivateField { get; set; }

        private ICommand _SetOwnersCommand;
        public ICommand SetOwnersCommand
        {
            get { return _SetOwnersCommand ?? (_SetOwnersCommand = new FunctionCommand(() => { OnSetOwners(); })); }
        }
        public bool RefreshingList { get; private set; }
        public bool IsMiniMode { get; set; }
        public bool IsDashboard { get; set; }
        public bool IsPickerMultiSelect { get; set; }
        public bool NoViewRecord { get; set; }

        /// <summary>
        /// Preference key under which the list's group expanders keep their open state, one per
        /// page and grouping; null (no state kept) in pickers and the dashboard.
        /// </summary>
        public string ExpandedStatePreferenceKey
        {
            get { return (IsPicker || IsDashboard) ? null : GetType().Name + "_GroupBy" + SelectedGroupByID; }
        }

        /// <summary>
        /// A picker of contact groups only (no single contacts).
        /// </summary>
        public bool PickerGroupsOnly { get { return Parameters.GetBool(PARAMETER_GROUPS_ONLY, false); } }
        public bool ShowListOnly { get; set; }
        public bool UsePartialListLoading { get; set; }
        public bool ClearPartialListNextLoad { get; set; }
        public int LastOffset { get; set; }
        public int HighestOffset { get; set; }
        protected int ScrollLastOffset { get; set; } = -1;
        public bool UpdateingRecordInRecordTable { get; set; }
        protected bool SkipOnSelectionChanged { get; set; }
        protected bool SkipNextRecordSelectionOnRefresh { get; set; }
        protected bool SelectionChangedDueToClick { get; set; }
        protected bool CloseOnSelectionChanged { get; set; }
        protected bool RunSearchNextEnter { get; set; }
        protected bool ManualSearchActivated { get; set; }
        protected bool SearchingForJumpTo { get; set; }
        protected string JumpToSearchField { get; set; }
        /// <summary>
        /// A search of two or more characters is running (a single character only jumps).
        /// </summary>
        public bool UseSearchInQuery { get { return !string.IsNullOrEmpty(SearchText) && SearchText.Length > 1; } }
        public bool UseSearchInMiniMode { get; set; }
        public bool UseSearchInTitlebar { get; set; }
        public bool UseScrollPositionForList { get; set; }
        public bool UseRoundedCornersInMainSection { get; set; }
        public bool IsEditingViewNote { get; set; }
        protected bool GroupFilterSupported { get; set; }
        protected bool ReportFromRightClickMenu { get; set; }
        protected SelectionMode? DefaultListSelectionMode { get; set; }
        protected DialogProgress DialogOnDeleteRecords { get; set; }
        protected int OnDeleteRecordsIndex { get; set; }
        protected int OnDeleteRecordsCount { get; set; }
        public long SelectIDOnRefresh { get; set; }
        protected DataTemplate NonPrivateDataTemplate { get; set; }
        protected DataTemplateSelector NonPrivateDataTemplateSelector { get; set; }
        protected DataTemplateSelector PrivateDataTemplteSelector { get; set; }
        public List<SortByOption> SortByOptions { get; set; }

        /// <summary>
        /// The category list shared by the application's pages.
        /// </summary>
        protected CategoryManager CategoryList
        {
            get { return TryFindResource("CategoryManager") as CategoryManager; }
        }
        public List<GroupByOption> GroupByOptions { get; set; }
        public long RightSideHeightPercent { get; set; }

        /// <summary>
        /// Width of the list column, in pixels, when the page shows the list alone.
        /// </summary>
        protected double WidthListOnly { get; set; } = 0;

        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                if (_SearchText == value)
                    return;
                _SearchText = value;
                OnPropertyChanged("SearchText");
                OnPropertyChanged("HighlightText");
                OnPropertyChanged("CategoryFilterListVisibility");
                OnSearchTextChanged();
            }
        }

        /// <summary>
        /// The search text handed on to the view page to highlight; short searches highlight
        /// nothing.
        /// </summary>
        public string HighlightText
        {
            get { return (SearchText != null && SearchText.Length > 1) ? SearchText : null; }
        }

        public string SearchingFieldText
        {
            get { return _SearchingFieldText; }
            set { _SearchingFieldText = value; OnPropertyChanged("SearchingFieldText"); }
        }

        public Visibility SearchVisibility
        {
            get { return _SearchVisibility; }
            set { _SearchVisibility = value; OnPropertyChanged("SearchVisibility"); }
        }

        public Visibility VisibilityMiniList
        {
            get { return _VisibilityMiniList; }
            set { _VisibilityMiniList = value; OnPropertyChanged("VisibilityMiniList"); }
        }

        public bool ShowMiniModeData
        {
            get { return _ShowMiniModeData; }
            set { _ShowMiniModeData = value; OnPropertyChanged("ShowMiniModeData"); }
        }

        public long SelectedRecordID
        {
            get { return _SelectedRecordID; }
            set { _SelectedRecordID = value; OnPropertyChanged("SelectedRecordID"); }
        }

        /// <summary>
        /// Row index of the current record in RecordTable, for pages without a list control.
        /// </summary>
        public long CurrentIndex
        {
            get { return _CurrentIndex; }
            set
            {
                _CurrentIndex = value;
                if (RecordTable != null && value >= 0 && value < RecordTable.Rows.Count && RecordTable.Columns.Contains(IDField))
                {
                    SelectedRecordID = (long)RecordTable.Rows[(int)value][IDField];
                    // A page without a list shows the record at the index.
                    if (ListControl == null)
                        OnSelectionChanged();
                }
                OnPropertyChanged("CurrentIndex");
                OnPropertyChanged("CurrentIndexID");
            }
        }

        public long CurrentIndexID
        {
            get
            {
                if (RecordTable != null && _CurrentIndex >= 0 && _CurrentIndex < RecordTable.Rows.Count && RecordTable.Columns.Contains(IDField))
                    return (long)RecordTable.Rows[(int)_CurrentIndex][IDField];
                return 0;
            }
            set
            {
                if (RecordTable == null || !RecordTable.Columns.Contains(IDField))
                    return;
                for (int i = 0; i < RecordTable.Rows.Count; i++)
                {
                    if (RecordTable.Rows[i][IDField] is long && (long)RecordTable.Rows[i][IDField] == value)
                    {
                        CurrentIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The record view page shown next to the list, if any.
        /// </summary>
        public BaseViewPage ViewPage
        {
            get { return ViewFrameControl == null ? null : ViewFrameControl.Content as BaseViewPage; }
        }
        #endregion

        #region Page overrides
        protected override void LoadParameters()
        {
            base.LoadParameters();
            PageParameters p = Parameters;
            IsPickerMultiSelect = p.GetBool(PARAMETER_PICKER_MULTIPLE, IsPickerMultiSelect);
            IsMiniMode = p.GetBool(PARAMETER_MINI_MODE, IsMiniMode);
            IsDashboard = p.GetBool(PARAMETER_DASHBOARD, IsDashboard);
            NoViewRecord = p.GetBool(PARAMETER_NO_VIEW_RECORD, NoViewRecord);
            if (p.Contains(PARAMETER_SELECTED_IDS))
            {
                SelectedRecordIDs.Clear();
                SelectedRecordIDs.AddRange(BaseTable.ToList<long>(p.GetString(PARAMETER_SELECTED_IDS, null)) ?? new List<long>());
            }
            if (p.Contains(PARAMETER_AMBIGUOUS_IDS))
            {
                AmbiguousRecordIDs.Clear();
                AmbiguousRecordIDs.AddRange(BaseTable.ToList<long>(p.GetString(PARAMETER_AMBIGUOUS_IDS, null)) ?? new List<long>());
            }
            if (p.Contains("searchText"))
                _SearchText = p.GetString("searchText", null);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            WireControls(true);
            if (IsPicker && ListControl != null)
                ListControl.SelectionMode = IsPickerMultiSelect ? SelectionMode.Multiple : SelectionMode.Single;
            UpdateSearchingFieldText();
            if (SearchControl != null)
                SearchControl.MRUList = MRUSearch;
            if (LaunchListInSearchMode && !IsMiniMode)
                SearchVisibility = Visibility.Visible;
            UpdateListWidthForSettings();
            UpdateMarginsForSettings();
            UpdateRightSidePercent();
            UpdateExpandShrinkButtons();
            UpdateConverters();
            LoadQueryFilterList();
            RefreshList();
            _ListLoadedOnce = true;
        }

        protected override void OnUnloaded()
        {
            SaveListPageInfo();
            WireControls(false);
            base.OnUnloaded();
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            if (UpdateingRecordInRecordTable)
                return;
            if (listTables != null && listTables.Any(t => t.Equals(Categories.TABLE_NAME, StringComparison.InvariantCultureIgnoreCase)))
                UpdateConverters();
            RefreshList();
        }

        protected override void OnSyncEnd()
        {
            base.OnSyncEnd();
            RefreshList();
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            OnPropertyChanged("CategoryFilterListVisibility");
            if (IsListReady)
                RefreshList();
        }

        protected override void OnParametersChanged()
        {
            base.OnParametersChanged();
            if (IsListReady)
                RefreshList();
        }

        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            if (IsMiniMode)
                return;
            if (EditPageUri != null && !IsUserReadOnly)
            {
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
                if (ListControl != null)
                    topBarHelper.Add(TopBarHelper.TOPBAR_ID_DELETE);
                if (!IsPicker && PageRecordType > BaseTable.RecordType.Unknown && PageRecordType <= BaseTable.RecordType.Deal && PageRecordType != BaseTable.RecordType.Category)
                    topBarHelper.Add(TopBarHelper.TOPBAR_ID_TEMPLATE_LIST);
            }
            if (PageRecordType == BaseTable.RecordType.Contact && !IsPicker)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_CREATE_TEMPLATE_DOCUMENT);
            if (SearchControl != null)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH);
            List<BaseOption<long>> listSearchOptions = GetSearchOptions();
            if (listSearchOptions != null && listSearchOptions.Count > 0)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH_FIELD, listSearchOptions, SelectedSearchID, (System.Windows.Media.Imaging.BitmapImage)FindResource("ImageSearch"));
            SortByOptions = GetSortByOptions();
            if (SortByOptions != null && SortByOptions.Count > 0 && !topBarHelper.IsOption(TopBarHelper.TOPBAR_ID_SORTBY))
                topBarHelper.AddSortBy(SortByOptions, SelectedSortByID);
            GroupByOptions = GetGroupByOptions();
            if (GroupByOptions != null && GroupByOptions.Count > 0 && !topBarHelper.IsOption(TopBarHelper.TOPBAR_ID_GROUPBY))
                topBarHelper.AddGroupBy(GroupByOptions, SelectedGroupByID);
            if (NavigationUriDataGridPage != null && !IsPicker && !IsFloating)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SWAP_TO_GRID);
            if (!IsPicker && !IsFloating)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT);
            if (!IsPicker && !IsFloating && !IsUserReadOnly)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_RESTORE_DELETED);
            if (Prefs.App.MultiUserEnabled && !string.IsNullOrEmpty(UserField) && !IsPicker)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_USER_FILTER);
            if (IsPicker && IsPickerMultiSelect)
            {
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SELECT_ALL);
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SELECT_NONE);
            }
            if (ViewPageUri != null && !IsPicker)
                topBarHelper.AddBack((source, e) => { GetBackOptions(e.ListMenuOptions); return true; });
            UpdateSortByMenuOptions();
        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            base.OnTopBarOption(item);
            if (item == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_ADD:
                    OnAddRecord();
                    break;
                case TopBarHelper.TOPBAR_ID_EDIT:
                    OnEditSelected();
                    break;
                case TopBarHelper.TOPBAR_ID_DELETE:
                    // A page without a list (a card page) deletes its shown record itself.
                    if (ListControl != null)
                        OnDeleteSelection();
                    break;
                case TopBarHelper.TOPBAR_ID_SEARCH:
                    OnSearch();
                    break;
                case TopBarHelper.TOPBAR_ID_SWAP_TO_GRID:
                case TopBarHelper.TOPBAR_ID_SWAP_TO_LIST:
                    OnGridListSwap(false);
                    break;
                case TopBarHelper.TOPBAR_ID_CATEGORY_FILTER:
                    OnCategoryFilter();
                    break;
                case TopBarHelper.TOPBAR_ID_SELECT_ALL:
                    OnSelectAll();
                    break;
                case TopBarHelper.TOPBAR_ID_SELECT_NONE:
                    OnSelectNone();
                    break;
                case TopBarHelper.TOPBAR_ID_SELECT_MULTIPLE:
                    OnTopBarSelectMultiple();
                    break;
                case TopBarHelper.TOPBAR_ID_SORT_ORDER:
                    SelectedSortDirection = SelectedSortDirectionOpposite;
                    break;
                case TopBarHelper.TOPBAR_ID_TEMPLATE_LIST:
                    OnAddRecordFromTemplate();
                    break;
                case TopBarHelper.TOPBAR_ID_CREATE_TEMPLATE_DOCUMENT:
                    TemplateHelper.ShowUseTemplateDialog(ParentWindow, SelectedRecordIDs);
                    break;
            }
        }

        /// <summary>
        /// Picks a record template of the page's type and opens a new record filled from it (the
        /// templateID parameter the edit page loads).
        /// </summary>
        private void OnAddRecordFromTemplate()
        {
            long lTemplateID = TemplatePages.TemplateRecordListPage.ShowAsPickerDialog(ParentWindow, PageRecordType);
            if (lTemplateID <= 0 || IsUserReadOnly)
                return;
            PageParameters parameters = GetAddRecordParameters() ?? new PageParameters();
            parameters[PARAMETER_ID] = 0L;
            parameters["templateID"] = lTemplateID;
            ShowEditDialog(EditPageUri, parameters, PageDisplayName);
        }

        protected override void OnTopBarOptionChanged(TopBarComboOption item)
        {
            base.OnTopBarOptionChanged(item);
            if (item == null || item.SelectedOption == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_SORTBY:
                    if (item.SelectedOption.ID == SelectedSortByID)
                        SelectedSortDirection = SelectedSortDirectionOpposite;
                    else
                        SelectedSortByID = item.SelectedOption.ID;
                    break;
                case TopBarHelper.TOPBAR_ID_GROUPBY:
                    SelectedGroupByID = item.SelectedOption.ID;
                    break;
                case TopBarHelper.TOPBAR_ID_SEARCH_FIELD:
                    SelectedSearchID = item.SelectedOption.ID;
                    break;
            }
        }

        /// <summary>
        /// Prints the list: the report gets the records the list shows (or the selected ones).
        /// </summary>
        protected override void OnReport()
        {
            DialogReportOptions.DialogReportOptionsParameters parameters = ReportDialogParameters;
            if (parameters == null)
                return;
            parameters.Owner = ParentWindow;
            parameters.RecordType = PageRecordType;
            parameters.AllowSelectionType = SelectedRecordIDs.Count > 0;
            if (ReportFromRightClickMenu && SelectedRecordIDs.Count > 0)
                parameters.DefaultSelectionType = DialogReportOptions.PrintSelectionType.Selection;
            DialogReportOptions.DialogReportOptionsResult result = DialogReportOptions.ShowDialog(parameters);
            if (result == null || !result.Result)
                return;
            ReportHelper.ReportParameters reportParameters = new ReportHelper.ReportParameters(result, ParentWindow, PageRecordType)
            {
                Records = LoadRecordsForReport(result),
            };
            OnReportParameters(reportParameters);
            ReportHelper.Show(reportParameters);
        }
        #endregion

        #region Wiring
        private void WireControls(bool bWire)
        {
            if (bWire == _ListWired)
                return;
            _ListWired = bWire;
            if (bWire)
            {
                PreviewTextInput += BaseListPage_PreviewTextInput;
                PreviewKeyDown += BaseListPage_PreviewKeyDown;
            }
            else
            {
                PreviewTextInput -= BaseListPage_PreviewTextInput;
                PreviewKeyDown -= BaseListPage_PreviewKeyDown;
            }
            if (ListControl != null)
            {
                ListControl.SelectionChanged -= ListControl_SelectionChanged;
                ListControl.LayoutUpdated -= ListControl_LayoutUpdated;
                ListControl.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(BaseListPage_ScrollChanged));
                if (bWire)
                {
                    ListControl.SelectionChanged += ListControl_SelectionChanged;
                    ListControl.LayoutUpdated += ListControl_LayoutUpdated;
                    ListControl.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(BaseListPage_ScrollChanged));
                }
            }
            if (ViewFrameControl != null)
            {
                ViewFrameControl.LoadCompleted -= ViewFrameControl_LoadCompleted;
                if (bWire)
                    ViewFrameControl.LoadCompleted += ViewFrameControl_LoadCompleted;
            }
            if (ExpandShrinkControl != null)
            {
                ExpandShrinkControl.Expand -= ExpandShrinkControl_Expand;
                ExpandShrinkControl.Shrink -= ExpandShrinkControl_Shrink;
                if (bWire)
                {
                    ExpandShrinkControl.Expand += ExpandShrinkControl_Expand;
                    ExpandShrinkControl.Shrink += ExpandShrinkControl_Shrink;
                }
            }
            if (SearchControl != null)
            {
                SearchControl.SearchTextChanged -= SearchControl_SearchTextChanged;
                SearchControl.SearchTargetClicked -= SearchControl_SearchTargetClicked;
                SearchControl.SearchTarget2Clicked -= SearchControl_SearchTarget2Clicked;
                SearchControl.SearchTarget3Clicked -= SearchControl_SearchTarget3Clicked;
                SearchControl.UpArrowPressed -= SearchControl_UpArrowPressed;
                SearchControl.DownArrowPressed -= SearchControl_DownArrowPressed;
                SearchControl.ClearSearchClicked -= SearchControl_ClearSearchClicked;
                SearchControl.LostFocus -= TextBoxSearchControl_LostFocus;
                if (bWire)
                {
                    SearchControl.SearchTextChanged += SearchControl_SearchTextChanged;
                    SearchControl.SearchTargetClicked += SearchControl_SearchTargetClicked;
                    SearchControl.SearchTarget2Clicked += SearchControl_SearchTarget2Clicked;
                    SearchControl.SearchTarget3Clicked += SearchControl_SearchTarget3Clicked;
                    SearchControl.UpArrowPressed += SearchControl_UpArrowPressed;
                    SearchControl.DownArrowPressed += SearchControl_DownArrowPressed;
                    SearchControl.ClearSearchClicked += SearchControl_ClearSearchClicked;
                    SearchControl.LostFocus += TextBoxSearchControl_LostFocus;
                }
            }
            if (TopBarControlFull != null)
            {
                TopBarControlFull.ClearSearchClicked -= TopBarOptionControlFull_ClearSearchClicked;
                if (bWire)
                    TopBarControlFull.ClearSearchClicked += TopBarOptionControlFull_ClearSearchClicked;
            }
            if (CategoryFilterButton != null)
            {
                CategoryFilterButton.Click -= CategoryFilterButton_Click;
                if (bWire)
                    CategoryFilterButton.Click += CategoryFilterButton_Click;
            }
            if (ButtonPrivateViewControl != null)
            {
                ButtonPrivateViewControl.Click -= ButtonPrivateViewControl_Click;
                if (bWire)
                    ButtonPrivateViewControl.Click += ButtonPrivateViewControl_Click;
            }
            if (GridSplitterControl != null)
                AddRemoveGridSplitterEvent(bWire);
            Window window = ParentWindow;
            if (window != null)
            {
                window.Activated -= ParentWindow_Activated;
                window.Deactivated -= ParentWindow_Deactivated;
                if (bWire)
                {
                    window.Activated += ParentWindow_Activated;
                    window.Deactivated += ParentWindow_Deactivated;
                }
            }
            if (Prefs != null)
            {
                Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;
                if (bWire)
                    Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;
            }
            if (App.CurrentApp != null)
            {
                App.CurrentApp.PingCompleted -= CurrentApp_PingCompleted;
                if (bWire)
                    App.CurrentApp.PingCompleted += CurrentApp_PingCompleted;
            }
        }

        private void SearchControl_SearchTextChanged(object source, SearchListControl.SearchTextChangedArgs e)
        {
            SearchText = e.Text;
        }

        private void OnActiveListPageChanged()
        {
            if (ActiveListPage && ListControl != null)
                FocusOnList();
        }

        /// <summary>
        /// A list opened from a grid that got too narrow swaps back to the grid once the page is
        /// wider than a grid needs (the WidthDataGrid resource) again.
        /// </summary>
        protected virtual void OnSizeChanged(Size sizePrevious, Size sizeNew)
        {
            UpdateRightSidePercent();
            if (!Parameters.GetBool(PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE, false) || NavigationUriDataGridPage == null)
                return;
            if (TryFindResource("WidthDataGrid") is double dWidthGrid && sizePrevious.Width > 0 && sizePrevious.Width < dWidthGrid && sizeNew.Width >= dWidthGrid)
                OnGridListSwap(true);
        }

        private void OnExpand()
        {
            double widthExpand = (double)FindResource("WidthListExpand");
            double widthDataGrid = (double)FindResource("WidthDataGrid");
            ColumnDefinition cd = ListColumnDefinition;
            if (cd == null)
                return;
            SetListWidth(cd.ActualWidth < widthExpand ? widthExpand : widthDataGrid);
            UpdateExpandShrinkButtons();
        }

        private void OnShrink()
        {
            double width = (double)FindResource("WidthList");
            double widthExpand = (double)FindResource("WidthListExpand");
            ColumnDefinition cd = ListColumnDefinition;
            if (cd == null)
                return;
            SetListWidth(cd.ActualWidth > widthExpand ? widthExpand : width);
            UpdateExpandShrinkButtons();
        }

        private ColumnDefinition ListColumnDefinition
        {
            get
            {
                if (ExpandShrinkControl == null || !(ExpandShrinkControl.Parent is Grid grid))
                    return null;
                int iColumn = Grid.GetColumn(ExpandShrinkControl) - 1;
                return iColumn >= 0 && iColumn < grid.ColumnDefinitions.Count ? grid.ColumnDefinitions[iColumn] : null;
            }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Reloads the records and shows them, keeping the selection where it can.
        /// </summary>
        public virtual void RefreshList()
        {
            if (RefreshingList)
                return;
            LastOffset = 0;
            ScrollLastOffset = -1;
            if (ClearPartialListNextLoad)
            {
                HighestOffset = 0;
                ClearPartialListNextLoad = false;
            }
            _RecordTable?.Dispose();
            _RecordTable = null;
            UpdateListControlItemSource();
        }

        /// <summary>
        /// Loads records (the next chunk with partial loading) and binds them to the list with the
        /// selected grouping.
        /// </summary>
        protected void UpdateListControlItemSource()
        {
            RefreshingList = true;
            try
            {
                long lSelectedID = SelectIDOnRefresh > 0 ? SelectIDOnRefresh : SelectedRecordID;
                DataTable table = null;
                lock (RecordsLock)
                {
                    table = LoadRecords(false);
                    if (table != null)
                        ApplySpecialFilters(table);
                    if (UsePartialListLoading && _RecordTable != null && table != null && LastOffset > Limit)
                    {
                        MergeRecordsIntoTable(table, _RecordTable);
                        table.Dispose();
                        table = _RecordTable;
                    }
                    if (table != null)
                    {
                        table.ColumnChanged -= Table_ColumnChanged;
                        table.ColumnChanged += Table_ColumnChanged;
                    }
                    _RecordTable = table;
                }
                LastUpdateListItems = DateTime.Now;

                if (ListControl != null)
                {
                    SkipOnSelectionChanged = true;
                    if (table == null)
                    {
                        ListControl.ItemsSource = null;
                    }
                    else
                    {
                        BindingListCollectionView view = new BindingListCollectionView(table.DefaultView);
                        if (!string.IsNullOrEmpty(SelectedGroupField) && table.Columns.Contains(SelectedGroupField))
                        {
                            GroupDescription group;
                            if (UseCRLFPropertyGroupDescription)
                                group = new CRLFPropertyGroupDescription(SelectedGroupField, SelectedGroupConverter);
                            else
                                group = new PropertyGroupDescription(SelectedGroupField, SelectedGroupConverter);
                            view.GroupDescriptions.Add(group);
                        }
                        ListControl.ItemsSource = view;
                    }
                    SkipOnSelectionChanged = false;

                    if (SelectIndexOnRefresh >= 0 && SelectIndexOnRefresh < ListControl.Items.Count)
                    {
                        ListControl.SelectedIndex = SelectIndexOnRefresh;
                    }
                    else if (!SkipNextRecordSelectionOnRefresh)
                    {
                        if (IsPicker && IsPickerMultiSelect && SelectedRecordIDs.Count > 0)
                            SelectListItemsByID(new List<long>(SelectedRecordIDs));
                        else if (lSelectedID > 0)
                            ListControl.SelectedValue = lSelectedID;
                    }
                    if (SelectPositionOnRefresh >= 0)
                        ListControl.GetScrollViewer()?.ScrollToVerticalOffset(SelectPositionOnRefresh);
                    else if (ListControl.SelectedIndex >= 0)
                        ScrollToSelectedIndex();
                }
                else if (table != null && lSelectedID > 0)
                {
                    CurrentIndexID = lSelectedID;
                    // The record is gone (filter changed, deleted elsewhere): the first row, or none.
                    if (CurrentIndexID != lSelectedID)
                    {
                        CurrentIndex = table.Rows.Count > 0 ? 0 : -1;
                        if (CurrentIndex < 0)
                            SelectedRecordID = 0;
                    }
                }
                SelectIndexOnRefresh = -1;
                SelectPositionOnRefresh = -1.0;
                SelectIDOnRefresh = 0;
                SkipNextRecordSelectionOnRefresh = false;
                UpdateListControlTemplateForMaskPrivate();
                ShowNoRecords(RecordCount == 0);
                OnRecordsLoaded();
                // After a search (not a reload while it stands), or while a page without a list
                // shows no record yet.
                if ((UseSearchInQuery && SearchText != _SearchTextCompleted) || (ListControl == null && CurrentIndex < 0))
                    OnSearchCompleted();
                _SearchTextCompleted = UseSearchInQuery ? SearchText : null;
            }
            finally
            {
                RefreshingList = false;
            }
        }

        protected void SaveScrollPosition()
        {
            if (ListControl == null)
                return;
            ScrollViewer sv = ListControl.GetScrollViewer();
            if (sv != null && sv.ScrollableHeight > 0)
            {
                ListControlScrollVerticalPercent = sv.VerticalOffset / sv.ScrollableHeight;
                ListControlScrollVerticalMinHeight = sv.ScrollableHeight;
                ListControlScrollVerticalPosition = sv.VerticalOffset;
            }
        }

        /// <summary>
        /// Shows the "no records" panel instead of the view when nothing is listed.
        /// </summary>
        protected void ShowNoRecords(bool bShow)
        {
            if (GridNoRecordsControl != null)
                GridNoRecordsControl.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            if (bShow && ViewFrameControl != null && ViewFrameControl.Content != null && RecordCount == 0)
                ViewFrameControl.Navigate((Uri)null);
        }

        /// <summary>
        /// Shows the button that unmasks a private record in place of its view.
        /// </summary>
        protected void ShowButtonPrivate(bool bShow)
        {
            if (GridPrivateViewControl != null)
                GridPrivateViewControl.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
            if (ViewFrameControl != null)
                ViewFrameControl.Visibility = bShow ? Visibility.Hidden : Visibility.Visible;
        }
        #endregion

        #region Selection
        protected void OnSelectionChanged()
        {
            OnSelectionChanged(null);
        }

        /// <summary>
        /// Keeps SelectedRecordIDs in step with the list, shows the selected record and tells
        /// listeners (pickers, the add-in).
        /// </summary>
        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SkipOnSelectionChanged)
                return;
            bool bClick = SelectionChangedDueToClick;
            SelectionChangedDueToClick = false;

            if (ListControl != null)
            {
                if (e != null)
                {
                    foreach (object o in e.RemovedItems)
                    {
                        if (o is DataRowView drv && drv[IDField] is long lRemoved)
                        {
                            SelectedRecordIDs.Remove(lRemoved);
                            AmbiguousRecordIDs.Remove(lRemoved);
                            OnSelectedRecordIDRemoved(lRemoved);
                        }
                    }
                    foreach (object o in e.AddedItems)
                    {
                        if (o is DataRowView drv && drv[IDField] is long lAdded && !SelectedRecordIDs.Contains(lAdded))
                        {
                            SelectedRecordIDs.Add(lAdded);
                            OnSelectedRecordIDAdded(lAdded);
                        }
                    }
                }
                else if (!(IsPicker && IsPickerMultiSelect))
                {
                    SelectedRecordIDs.Clear();
                    foreach (object o in ListControl.SelectedItems)
                    {
                        if (o is DataRowView drv && drv[IDField] is long lID)
                            SelectedRecordIDs.Add(lID);
                    }
                }
                DataRowView selected = ListControl.SelectedItem as DataRowView;
                if (selected != null && selected[IDField] is long lSelected)
                    SelectedRecordID = lSelected;
                else if (ListControl.SelectedItems.Count == 0)
                    SelectedRecordID = -1;
            }
            else if (SelectedRecordID > 0 && !SelectedRecordIDs.Contains(SelectedRecordID))
            {
                SelectedRecordIDs.Clear();
                SelectedRecordIDs.Add(SelectedRecordID);
            }
            OnPropertyChanged("IsAnyRecordSelected");

            if (!IsPicker && !NoViewRecord && OpenViewOnSelection && !IsMiniMode && SelectedRecordID > 0)
            {
                if (App.CurrentApp.MaskPrivateActive && IsRecordPrivate(SelectedRecordID))
                {
                    ShowButtonPrivate(true);
                }
                else
                {
                    long lID2 = 0;
                    DataRow row = GetRecordRowByID(SelectedRecordID);
                    if (row != null)
                    {
                        long lID;
                        BaseTable.RecordType recordType;
                        GetIDAndTypeFromRow(row, out lID, out lID2, out recordType);
                    }
                    PageParameters parameters = new PageParameters();
                    parameters[PARAMETER_ID] = SelectedRecordID;
                    if (lID2 != 0)
                        parameters[PARAMETER_INTERNALID] = lID2;
                    if (!string.IsNullOrEmpty(HighlightText))
                        parameters["searchText"] = HighlightText;
                    SetViewPage(ViewPageUri, parameters);
                }
            }

            SelectionChanged?.Invoke(this, new SelectionChangedArgs(new List<long>(SelectedRecordIDs)));

            if (CloseOnSelectionChanged && (bClick || e != null))
            {
                CloseOnSelectionChanged = false;
                if (IsPicker && SelectedRecordIDs.Count > 0)
                    ParentWindow?.Close();
            }
        }

        /// <summary>
        /// True once the list has shown its records.
        /// </summary>
        protected bool IsRecordsLoaded { get { return _ListLoadedOnce && RecordTable != null; } }

        /// <summary>
        /// Whether an item's check box still shows "some" (ambiguous); null when the converter
        /// doesn't know the item.
        /// </summary>
        protected bool? IsCheckBoxAmbiguousConverter(string sResourceName, long lID)
        {
            if (TryFindResource(sResourceName) is Converters.CheckBoxAmbiguousConverter converter
                && converter.CurrentAmbiguousState != null && converter.CurrentAmbiguousState.ContainsKey(lID))
                return converter.CurrentAmbiguousState[lID];
            return null;
        }

        /// <summary>
        /// Shows the viewed record again, e.g. after the list changed it.
        /// </summary>
        protected void RefreshViewPage()
        {
            if (ViewPage != null)
            {
                ViewPage.DBMonitorRefreshNextImmediately = true;
                ViewPage.Refresh();
            }
        }

        private void OnEditSelected()
        {
            if (SelectedRecordID > 0)
                OnEditRecord(SelectedRecordID);
        }

        private void OnViewSelected()
        {
            if (SelectedRecordID > 0)
                ShowViewDialog(ViewPageUri, SelectedRecordID);
        }

        /// <summary>
        /// Asks, then deletes the selected record(s), with a progress dialog for several.
        /// </summary>
        private void OnDeleteSelection()
        {
            List<long> listIds = new List<long>(SelectedRecordIDs);
            if (listIds.Count == 0 && SelectedRecordID > 0)
                listIds.Add(SelectedRecordID);
            if (listIds.Count == 0 || IsUserReadOnly)
                return;
            if (!IsPermissionAllowedForDelete(listIds))
                return;
            string sMessage = listIds.Count == 1 ? GetDeleteConfirmationMessage(listIds[0]) : GetDeleteConfirmationMultipleMessage(listIds);
            if (DialogPrompt.Show(ParentWindow, sMessage, App.GetString("Delete"), DialogPrompt.PromptType.YesNo) != DialogPrompt.PromptResult.Yes)
                return;
            SkipNextRefresh();
            if (listIds.Count == 1)
            {
                OnDeleteRecord(listIds[0]);
            }
            else
            {
                OnDeleteRecordsIndex = 0;
                OnDeleteRecordsCount = listIds.Count;
                DialogOnDeleteRecords = new DialogProgress();
                DialogOnDeleteRecords.Owner = ParentWindow;
                DialogOnDeleteRecords.Show();
                try
                {
                    OnDeleteRecords(listIds);
                }
                finally
                {
                    DialogOnDeleteRecords.Close();
                    DialogOnDeleteRecords = null;
                }
            }
            SelectedRecordIDs.Clear();
            RefreshList();
        }

        /// <summary>
        /// Pastes mails, files or text from the clipboard as new records, through the drop converter.
        /// </summary>
        private void OnPaste()
        {
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
                return;
            ConvertDropData(new DropData(data));
        }

        /// <summary>
        /// Closes open context menus of the list items.
        /// </summary>
        protected void CloseContextMenus()
        {
            if (ListControl == null)
                return;
            if (ListControl.ContextMenu != null)
                ListControl.ContextMenu.IsOpen = false;
            foreach (object o in ListControl.Items)
            {
                if (ListControl.ItemContainerGenerator.ContainerFromItem(o) is FrameworkElement element && element.ContextMenu != null)
                    element.ContextMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Adds a category to the record's category list.
        /// </summary>
        protected void AddCategory(long lRecordID, string sCategory)
        {
            if (lRecordID <= 0 || string.IsNullOrEmpty(sCategory))
                return;
            List<string> list = BaseTable.ToList<string>(GetCategories(lRecordID)) ?? new List<string>();
            if (list.Contains(sCategory))
                return;
            list.Add(sCategory);
            UpdateCategory(lRecordID, BaseTable.NormalizeList(string.Join(";", list)));
        }

        #endregion

    }
}
