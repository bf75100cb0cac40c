/*
 * Shows a calendar year as twelve month grids and refills their event lists whenever the year, the
 * filters or the monitored tables change. SelectedDate is always held as 1 January of its year,
 * and the year range and the twelve month dates are derived from it. RefreshList first rebuilds
 * the internal events for the year, then builds a filtered query with "?" placeholders. It runs
 * the query on a background task, splits the rows into one list per month, and assigns Records1 to
 * Records12 on the UI scheduler. Top bar options, the add dialog, the category picker and
 * table-change callbacks all lead back to RefreshList, while zoom changes go through a debounced
 * timer.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.CategoryPages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace QuaviRex.Pages.EventPages
{
    public partial class EventYearPage : BasePage
    {
        /// <summary>
        /// Prefix passed to every Log.d call in this page.
        /// </summary>
        private const string TAG = "EventYearPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventYearPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
        protected override string PageDisplayName { get { return App.GetString("DejaCalendar"); } }
        protected CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }

        public ICommand RefreshCommand { get; set; }
        public ICommand AddCommand { get; set; }
        public ICommand ReportCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        protected Uri EditPageUri { get { return EventEditPage.NAVIGATE_URI; } }
        /// <summary>
        /// Font scale percentage for the month grids, where 100 means unscaled. It is only changed
        /// by ZoomUpdateCallback.
        /// </summary>
        private long _ZoomFontSizeScale = 100;
        /// <summary>
        /// DateTime.MinValue marks "not yet chosen". The SelectedDate getter replaces it with 1
        /// January of the current year on first read.
        /// </summary>
        private DateTime _SelectedDate = DateTime.MinValue;
        private List<string> _CategoryFilterList;
        
        /// <summary>
        /// List&lt;string&gt; does not override Equals, so object.Equals compares references here.
        /// Assigning a new list with the same contents still raises both notifications and writes
        /// the filter back to Prefs.
        /// </summary>
        public List<string> CategoryFilterList
        {
            get { return _CategoryFilterList; }
            set
            {
                if (!object.Equals(_CategoryFilterList, value))
                {
                    _CategoryFilterList = value;
                    OnPropertyChanged("CategoryFilterList");
                    OnPropertyChanged("CategoryFilterListVisibility");
                    OnCategoryFilterListChanged();
                }
            }
        }
        /// <summary>
        /// Hidden when there is no filter at all or the filter list is empty, and shown as soon as
        /// one category is selected.
        /// </summary>
        public Visibility CategoryFilterListVisibility { get { return (CategoryFilterList == null || CategoryFilterList.Count <= 0 ? Visibility.Collapsed : Visibility.Visible); } }

        public long ZoomFontSizeScale
        {
            get { return _ZoomFontSizeScale; }
            set { _ZoomFontSizeScale = value; OnPropertyChanged("ZoomFontSizeScale"); }
        }

        /// <summary>
        /// Every stored value is local midnight on 1 January. The setter compares the stored value
        /// with the raw incoming value, not the normalized one. For example, setting 5 June 2024
        /// while 1 January 2024 is stored counts as a change, so it stores 1 January 2024 again and
        /// still triggers a refresh.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                if (_SelectedDate == DateTime.MinValue)
                {
                    DateTime dtToday = DateTime.Now;
                    _SelectedDate = new DateTime(dtToday.Year, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                }
                return _SelectedDate;
            }
            set
            {
                if (!_SelectedDate.Equals(value))
                {
                    _SelectedDate = new DateTime(value.Year, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                    OnSelectedDateChanged();
                }
            }
        }
        /// <summary>
        /// The year range is half-open. For 2024 it runs from 1 January 2024 to 1 January 2025.
        /// </summary>
        public DateTime DateRangeStart { get { return new DateTime(SelectedDate.Year, 1, 1, 0, 0, 0, 0, DateTimeKind.Local); } }
        public DateTime DateRangeEnd { get { return DateRangeStart.AddYears(1); } }

        /// <summary>
        /// Because SelectedDate is always 1 January, MonthNDate is the first day of month N. These
        /// getters raise no notifications of their own; OnSelectedDateChanged raises them.
        /// </summary>
        public DateTime Month1Date { get { return SelectedDate.AddMonths(0); } }
        public DateTime Month2Date { get { return SelectedDate.AddMonths(1); } }
        public DateTime Month3Date { get { return SelectedDate.AddMonths(2); } }
        public DateTime Month4Date { get { return SelectedDate.AddMonths(3); } }
        public DateTime Month5Date { get { return SelectedDate.AddMonths(4); } }
        public DateTime Month6Date { get { return SelectedDate.AddMonths(5); } }
        public DateTime Month7Date { get { return SelectedDate.AddMonths(6); } }
        public DateTime Month8Date { get { return SelectedDate.AddMonths(7); } }
        public DateTime Month9Date { get { return SelectedDate.AddMonths(8); } }
        public DateTime Month10Date { get { return SelectedDate.AddMonths(9); } }
        public DateTime Month11Date { get { return SelectedDate.AddMonths(10); } }
        public DateTime Month12Date { get { return SelectedDate.AddMonths(11); } }

        /// <summary>
        /// One list per month, where Records1 is January and Records12 is December. All twelve are
        /// assigned together in RefreshList's UI continuation.
        /// </summary>
        private List<Record> _Records1;
        public List<Record> Records1 { get { return _Records1; } set { _Records1 = value; OnPropertyChanged("Records1"); } }
        private List<Record> _Records2;
        public List<Record> Records2 { get { return _Records2; } set { _Records2 = value; OnPropertyChanged("Records2"); } }
        private List<Record> _Records3;
        public List<Record> Records3 { get { return _Records3; } set { _Records3 = value; OnPropertyChanged("Records3"); } }
        private List<Record> _Records4;
        public List<Record> Records4 { get { return _Records4; } set { _Records4 = value; OnPropertyChanged("Records4"); } }
        private List<Record> _Records5;
        public List<Record> Records5 { get { return _Records5; } set { _Records5 = value; OnPropertyChanged("Records5"); } }
        private List<Record> _Records6;
        public List<Record> Records6 { get { return _Records6; } set { _Records6 = value; OnPropertyChanged("Records6"); } }
        private List<Record> _Records7;
        public List<Record> Records7 { get { return _Records7; } set { _Records7 = value; OnPropertyChanged("Records7"); } }
        private List<Record> _Records8;
        public List<Record> Records8 { get { return _Records8; } set { _Records8 = value; OnPropertyChanged("Records8"); } }
        private List<Record> _Records9;
        public List<Record> Records9 { get { return _Records9; } set { _Records9 = value; OnPropertyChanged("Records9"); } }
        private List<Record> _Records10;
        public List<Record> Records10 { get { return _Records10; } set { _Records10 = value; OnPropertyChanged("Records10"); } }
        private List<Record> _Records11;
        public List<Record> Records11 { get { return _Records11; } set { _Records11 = value; OnPropertyChanged("Records11"); } }
        private List<Record> _Records12;
        public List<Record> Records12 { get { return _Records12; } set { _Records12 = value; OnPropertyChanged("Records12"); } }

        /// <summary>
        /// Sums the sizes of all non-null month lists. The list setters do not notify this
        /// property, so RefreshList raises RecordCount after assigning all twelve lists.
        /// </summary>
        public long RecordCount
        {
            get
            {
                long lCount = 0;
                if (Records1 != null)
                    lCount += Records1.Count;
                if (Records2 != null)
                    lCount += Records2.Count;
                if (Records3 != null)
                    lCount += Records3.Count;
                if (Records4 != null)
                    lCount += Records4.Count;
                if (Records5 != null)
                    lCount += Records5.Count;
                if (Records6 != null)
                    lCount += Records6.Count;
                if (Records7 != null)
                    lCount += Records7.Count;
                if (Records8 != null)
                    lCount += Records8.Count;
                if (Records9 != null)
                    lCount += Records9.Count;
                if (Records10 != null)
                    lCount += Records10.Count;
                if (Records11 != null)
                    lCount += Records11.Count;
                if (Records12 != null)
                    lCount += Records12.Count;
                return lCount;
            }
        }

        /// <summary>
        /// Backed by Prefs.Events, so the choice persists. It reads as false and ignores writes
        /// when Prefs is null, and a real change refreshes the grids immediately.
        /// </summary>
        public bool ShowCompleted
        {
            get { return (Prefs == null ? false : Prefs.Events.ShowCompleted); }
            set
            {
                if (Prefs != null && ShowCompleted != value)
                {
                    Prefs.Events.ShowCompleted = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// The commands route to the same handlers as the top bar options. Monitoring both tables
        /// lets MonitorForDBCallback refresh the page when either table changes.
        /// </summary>
        public EventYearPage()
        {
            InitializeComponent();

            MiniViewTitle = App.GetString("Calendar");
            PageRecordType = BaseTable.RecordType.Event;

            RefreshCommand = new FunctionCommand(() => { OnRefresh(); });
            AddCommand = new FunctionCommand(() => { OnAddRecord(); });
            ReportCommand = new FunctionCommand(() => { OnReport(); });
            SearchCommand = new FunctionCommand(() => { OnSearch(); });

            AddDBTableMonitor("calendar");
            AddDBTableMonitor("internal_events");
        }

        protected override void OnLoaded()
        {
            // LoadingFromCache is read before base.OnLoaded runs, and the captured value later
            // decides between a delayed refresh and setting today's year.
            bool bLoadFromCache = LoadingFromCache;

            // The "*" and "-" tokens here must match those used by OnCategoryFilterListChanged.
            // Assigning the property also writes the converted filter straight back to Prefs.
            CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");
            if (!string.IsNullOrWhiteSpace(Prefs.Events.UserFilter))
                _UserFilterIds = Prefs.Events.UserFilter;
            base.OnLoaded();
            
            if (IsFloating)
                App.CurrentApp.LoadTheme(App.Prefs.General.ThemeFloating, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, Resources, true);
            if (IsFloating)
            {
                GridMainList.Margin = new Thickness(0);
                TopBarControl.Margin = new Thickness(0);
                CategoryFilterButton.Margin = new Thickness(0);
            }

            if (CategoryFilterButton != null)
                CategoryFilterButton.Click += CategoryFilterButton_Click;

            // A page loaded from cache shows its cached lists first and refreshes after
            // CacheRefreshTimeMS on the UI context. It skips that refresh if the page has been
            // unloaded in the meantime.
            if (bLoadFromCache)
            {
                Task.Run(() => { System.Threading.Thread.Sleep(CacheRefreshTimeMS); }).ContinueWith(T => {
                    if (IsLoaded)
                        RefreshList();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // DateTime.Now carries a time of day, so it differs from any stored 1 January
                // midnight value. The assignment therefore normalizes it to this year and performs
                // the first RefreshList.
                SelectedDate = DateTime.Now;
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            // Removes the Click handler that OnLoaded added.
            CategoryFilterButton.Click -= CategoryFilterButton_Click;
        }

        /// <summary>
        /// Both the holiday toggle here and OnShowHolidays use value 1 for "show holidays" and 2
        /// for "hide holidays".
        /// </summary>
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD, 0);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH, 0);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT, 0);

            if (!IsOptionManager)
            {
                // The category filter option is added only outside the option manager and only
                // when the filter button exists.
                if (CategoryFilterButton != null)
                    topBarHelper.Add(TopBarHelper.TOPBAR_ID_CATEGORY_FILTER, 0);
            }

            AddShowPrivateOption(topBarHelper);

            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_HOLIDAYS, 0);
            if (topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_HOLIDAYS) is TopBarToggleButtonOption holidays)
                holidays.SelectedValue = (Prefs.Events.ShowMonthlyHolidays ? 1 : 2);

            if (App.Prefs.Events.ShowCompleteOptions)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_COMPLETED_TOGGLE, 0);

            // The completed toggle is only added when the ShowCompleteOptions preference is set.
            // If it exists, its checked state is synced from ShowCompleted.
            TopBarToggleButtonOption showCompleted = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_COMPLETED_TOGGLE) as TopBarToggleButtonOption;
            if (showCompleted != null)
                showCompleted.IsChecked = ShowCompleted;
        }

        private void OnRefresh()
        {
            RefreshList();
        }

        /// <summary>
        /// Opens EventEditPage as a new-record dialog, refusing when there is no edit URI or the
        /// user is read-only. Whatever happens in the dialog, its Closed handler refreshes the
        /// grids.
        /// </summary>
        private void OnAddRecord()
        {
            if (EditPageUri == null)
            {
                Log.d(TAG, "OnAddRecord() failed, invalid EditPageUri");
                return;
            }

            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "OnAddRecord()");
            Size sizeDialog = GetEditDefaultSize();
            // Only a positive dimension is fixed; the other sizes to content. For example, (500,
            // 0) gives SizeToContent.Height, and (0, 0) gives WidthAndHeight.
            SizeToContent sizeToContent = sizeDialog.Width > 0 && sizeDialog.Height > 0 ? SizeToContent.Manual :
                sizeDialog.Width > 0 ? SizeToContent.Height :
                sizeDialog.Height > 0 ? SizeToContent.Width :
                SizeToContent.WidthAndHeight;
            PageParameters parameters = new PageParameters();
            DialogWindow editDialog = new DialogWindow(EditPageUri, PageDisplayName, parameters, sizeToContent, sizeDialog, null);
            if (ParentWindow != null)
                editDialog.Owner = ParentWindow;
            editDialog.Closed += OnAddRecord_Closed;
            editDialog.CenterWindowIfNearEdge = true;
            // A floating page opens the dialog modelessly, while a docked page blocks until the
            // dialog closes.
            if (IsFloating)
                editDialog.Show();
            else
                editDialog.ShowDialog();
        }

        /// <summary>
        /// Opens the event list page in a separate modeless window in search mode, with record
        /// viewing and the side pane turned off. No refresh is wired to this window's closing.
        /// </summary>
        private void OnSearch()
        {
            PageParameters parameters = new PageParameters();
            parameters.Add(PARAMETER_NO_VIEW_RECORD, true);
            parameters.Add(PARAMETER_SHOW_SEARCH, true);
            parameters.Add(PARAMETER_SHOW_SIDE_PANE, false);
            DialogWindow searchDialog = new DialogWindow(EventListPage.NAVIGATE_URI, App.GetString("DejaCalendar"), parameters, SizeToContent.Manual, BaseListPage.GetFloatDefaultSizeStatic(), GetFloatWindowSizeName(EventListPage.NAVIGATE_URI) + "_Search");
            searchDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            searchDialog.ShowActivated = true;
            searchDialog.TitleBarMiniMode = false;
            if (ParentWindow != null)
                searchDialog.Owner = ParentWindow;
            searchDialog.CloseOnEscape = true;
            searchDialog.Show();
        }

        /// <summary>
        /// Overridable so a derived page can size its add dialog differently.
        /// </summary>
        protected virtual Size GetEditDefaultSize()
        {
            return EventEditPage.DefaultSize;
        }

        protected virtual void OnAddRecord_Closed(object sender, EventArgs e)
        {
            RefreshList();
        }

        /// <summary>
        /// Opens the category picker preloaded with the current filter joined by ";". The
        /// check-active display is offered only in single-select mode.
        /// </summary>
        protected void OnCategoryFilter()
        {
            CategoryManager catMgr = new CategoryManager();
            bool multiSelect = Prefs.Categories.FilterMultiSelect;
            bool showCheckActive = !multiSelect;

            CategoryListPage.ShowCategoryPicker(ParentWindow, Utility.ListToString(CategoryFilterList, ";"), multiSelect, multiSelect, catMgr, true, true, 
                true, result => 
                {
                    // An empty result becomes a null list, which clears the filter and hides the
                    // filter indicator. The assignment persists the filter before the refresh.
                    CategoryFilterList = Utility.StringToList(!string.IsNullOrEmpty(result.CategoryList) ? result.CategoryList : null, ";");
                    RefreshList(); 
                }, false, null, showCheckActive, PageRecordType);
        }

        private void CategoryFilterButton_Click(object sender, RoutedEventArgs e)
        {
            OnCategoryFilter();
        }

        protected void OnCategoryFilterListChanged()
        {
            // Writes the filter back to Prefs with the same "*" and "-" tokens that OnLoaded
            // reads.
            Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            // The base handler runs first, and then this page handles its own option IDs.
            base.OnTopBarOption(item);

            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_ADD:
                    OnAddRecord();
                    break;

                case TopBarHelper.TOPBAR_ID_SHOW_HOLIDAYS:
                    OnShowHolidays((int)(item as TopBarToggleButtonOption).SelectedValue);
                    break;

                case TopBarHelper.TOPBAR_ID_TODAY:
                    OnToday();
                    break;

                case TopBarHelper.TOPBAR_ID_CATEGORY_FILTER:
                    OnCategoryFilter();
                    break;

                case TopBarHelper.TOPBAR_ID_SEARCH:
                    OnSearch();
                    break;

                case TopBarHelper.TOPBAR_ID_SHOW_COMPLETED_TOGGLE:
                    // Flipping the property updates Prefs and refreshes through the ShowCompleted
                    // setter.
                    ShowCompleted = !ShowCompleted;
                    break;
            }
        }
        
        private void OnToday()
        {
        }

        /// <summary>
        /// Selections other than 1 or 2 leave the preference unchanged, but the grids are still
        /// refreshed.
        /// </summary>
        private void OnShowHolidays(int iSelection)
        {
            switch (iSelection)
            {
                case 1:
                    Prefs.Events.ShowMonthlyHolidays = true;
                    break;

                case 2:
                    Prefs.Events.ShowMonthlyHolidays = false;
                    break;
            }
            RefreshList();
            OnPropertyChanged("Prefs.Events.ShowMonthlyHolidays");
        }

        /// <summary>
        /// A new year shifts all twelve month dates, so each is announced before the event lists
        /// are reloaded for the new range.
        /// </summary>
        private void OnSelectedDateChanged()
        {
            OnPropertyChanged("Month1Date");
            OnPropertyChanged("Month2Date");
            OnPropertyChanged("Month3Date");
            OnPropertyChanged("Month4Date");
            OnPropertyChanged("Month5Date");
            OnPropertyChanged("Month6Date");
            OnPropertyChanged("Month7Date");
            OnPropertyChanged("Month8Date");
            OnPropertyChanged("Month9Date");
            OnPropertyChanged("Month10Date");
            OnPropertyChanged("Month11Date");
            OnPropertyChanged("Month12Date");
            RefreshList();
        }

        /// <summary>
        /// Opens the month page for the month that was clicked. If the sender is not a button
        /// holding an EventMonthControl, it falls back to SelectedDate, which is 1 January.
        /// </summary>
        private void ButtonMonth_Click(object sender, RoutedEventArgs e)
        {
            EventMonthControl monthControl = null;
            Button buttonSender = sender as Button;
            if (buttonSender != null)
                monthControl = buttonSender.Content as EventMonthControl;

            DateTime dateSelected = SelectedDate;
            if (monthControl != null)
                dateSelected = monthControl.SelectedDate;

            EventMonthPage.ShowAsDialog(ParentWindow, dateSelected);
        }

        /// <summary>
        /// Each layout or font change disposes any pending timer and starts a new one-shot 100 ms
        /// timer. A burst of changes therefore usually produces a single zoom update.
        /// </summary>
        System.Threading.Timer UpdateZoomTimer;
        public override void UpdateTransformLayout()
        {
            base.UpdateTransformLayout();

            if (UpdateZoomTimer != null)
                UpdateZoomTimer.Dispose();
            UpdateZoomTimer = new System.Threading.Timer(ZoomUpdateCallback);
            UpdateZoomTimer.Change(100, System.Threading.Timeout.Infinite);
        }
        /// <summary>
        /// The timer was created without an explicit state, so state is that timer itself. The
        /// identity check below stops an older timer's callback from disposing a newer pending one.
        /// </summary>
        private void ZoomUpdateCallback(object state)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                long lZoomScale = ZoomScale;
                // Outside font-size zoom mode, the month fonts stay at 100 percent.
                if (Prefs.App.ZoomMode != QuaviRex.Prefs.AppPrefs.ZoomModeOption.FontSize)
                    lZoomScale = 100;
                if (lZoomScale != ZoomFontSizeScale)
                {
                    ZoomFontSizeScale = lZoomScale;
                }
                if (UpdateZoomTimer != null && UpdateZoomTimer == state)
                {
                    UpdateZoomTimer.Dispose();
                    UpdateZoomTimer = null;
                }
            }));
        }

        /// <summary>
        /// Uses the same 100 ms debounce as UpdateTransformLayout.
        /// </summary>
        protected override void UpdateZoomFontSize()
        {
            base.UpdateZoomFontSize();

            if (UpdateZoomTimer != null)
                UpdateZoomTimer.Dispose();
            UpdateZoomTimer = new System.Threading.Timer(ZoomUpdateCallback);
            UpdateZoomTimer.Change(100, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// A report prints the instances of the dialog's date range, its end day included, filtered as the page is.
        /// </summary>
        public override DataTable LoadRecordsForReport(DialogReportOptions.DialogReportOptionsResult options)
        {
            // The end date is pushed to the next midnight so that the whole last day is included.
            // For example, 5 March 14:00 becomes 6 March 00:00. DateTime.MaxValue is passed
            // unchanged because adding a day to it would throw.
            return EventListPage.LoadEventInstances(options.StartDate, options.EndDate == DateTime.MaxValue ? options.EndDate : options.EndDate.Date.AddDays(1), null, CategoryFilterList, UserFilterIds, ShowCompleted, true);
        }

        private void RefreshList()
        {
            SkipNextRefresh();

            // The query runs only after the internal events for the whole year are built. It is
            // abandoned if the database is closed, or if the build failed while no sync is
            // running.
            BuildInternalEvents(DateRangeStart, DateRangeEnd, (bool bResult, bool bAdded) =>
            {
                if (App.DB == null || !App.DB.IsOpen)
                    return;
                if (!bResult && !App.CurrentApp.IsSyncing)
                    return;

                // Each clause appends its arguments in the same order as its "?" placeholders. Any
                // clause added later must keep that pairing.
                string sSelection = $"displayDay >= ? AND displayDay <= ?";
                List<string> listArgs = new List<string>();
                listArgs.Add(BaseTable.ToDateTime(DateRangeStart, true).ToString());
                listArgs.Add(BaseTable.ToDateTime(DateRangeEnd, true).ToString());
                if (App.CurrentApp.HidePrivateActive)
                {
                    sSelection += " AND private=?";
                    listArgs.Add("0");
                }
                if (!Prefs.Events.ShowMonthlyHolidays)
                {
                    sSelection += " AND " + InternalEvents.Fields.RECORD_TYPE + "<>?";
                    listArgs.Add(((long)BaseTable.RecordType.Holiday).ToString());
                }
                // The existing selection is wrapped in parentheses before the category clause is
                // ANDed on. When MultiCategoryMode is And, the helper is asked to match every
                // selected category.
                if (CategoryFilterList != null && CategoryFilterList.Count > 0)
                {
                    string sCatSelection = null;
                    List<string> listCatArgs = null;
                    sCatSelection = App.DB.InternalEvents.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out listCatArgs, Prefs.Categories.MultiCategoryMode == QuaviRex.Prefs.CategoryPrefs.MultiCategoryModeOption.And);
                    if (!string.IsNullOrEmpty(sCatSelection) && listCatArgs != null)
                    {
                        if (sSelection.Length > 0)
                            sSelection = $"({sSelection}) AND (";
                        else
                            sSelection += "(";
                        sSelection += $"{sCatSelection})";
                        listArgs.AddRange(listCatArgs);
                    }
                }
                if (!ShowCompleted)
                {
                    // Uses the same wrapping as the category clause, so "a AND b" becomes "(a AND
                    // b) AND (completed=?)".
                    if (sSelection.Length > 0)
                        sSelection = $"({sSelection}) AND (";
                    else
                        sSelection = "(";
                    sSelection += $"completed=?";
                    listArgs.Add("0");

                    sSelection += ")";
                }

                // The user filter may rewrite both the selection and its argument list, so it is
                // passed by reference after all other clauses are built.
                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);

                Log.d(TAG, "RefreshList() displaying records in range: " + DateRangeStart.ToString() + " to " + DateRangeEnd.ToString());
                // The database query and the month split run off the UI thread. With category dots
                // turned off, no query runs and twelve empty lists clear the grids.
                Task.Run(() =>
                {
                    List<List<Record>> listRecords = null;
                    if (Prefs.Events.ShowYearViewCategoryDots)
                    {
                        Log.d(TAG, "RefreshList() querying records START");
                        using (DataTable records = App.DB.InternalEvents.GetRecords(sSelection, listArgs.ToArray(), "startUTC"))
                        {
                            listRecords = GetRecordsForMonths(records);
                        }
                    }
                    else
                    {
                        listRecords = new List<List<Record>>();
                        for (int i = 0; i < 12; i++)
                            listRecords.Add(new List<Record>());
                    }
                    Log.d(TAG, "RefreshList() querying records END");
                    return listRecords;
                }).ContinueWith(T =>
                {
                    // A null result from a null table leaves the previous lists in place. Every
                    // non-null result has exactly twelve entries, so indexes 0 to 11 are valid.
                    List<List<Record>> listRecords = T.Result;
                    if (listRecords != null && listRecords.Count > 0)
                    {
                        Log.d(TAG, "RefreshList() Records queried, updating UI START");
                        Records1 = listRecords[0];
                        Records2 = listRecords[1];
                        Records3 = listRecords[2];
                        Records4 = listRecords[3];
                        Records5 = listRecords[4];
                        Records6 = listRecords[5];
                        Records7 = listRecords[6];
                        Records8 = listRecords[7];
                        Records9 = listRecords[8];
                        Records10 = listRecords[9];
                        Records11 = listRecords[10];
                        Records12 = listRecords[11];
                        OnPropertyChanged("RecordCount");
                        Log.d(TAG, "RefreshList() Records queried, updating UI END");
                    }

                    // In report mode, converters and layout are updated with the new lists before
                    // the report-ready signal is raised.
                    if (IsReport)
                    {
                        UpdateConverters();
                        UpdateLayout();
                        RaiseOnReportReady();
                    }
                }, TaskSchedulerUI);
            });
        }

        /// <summary>
        /// Splits the year's rows into exactly twelve lists in month order, using in-memory
        /// DataTable.Select filters. It returns null only for a null table.
        /// </summary>
        private List<List<Record>> GetRecordsForMonths(DataTable records)
        {
            if (records == null)
                return null;

            List<List<Record>> listRecords = new List<List<Record>>();
            // The months are taken from SelectedDate's year, the same year used for the query
            // range.
            int iSelectedyear = SelectedDate.Year;
            for (int i = 1; i <= 12; i++)
            {
                // Each month's window runs from the first of that month to the first of the next.
                // Example: March uses startUTC < April 1 and an end after March 1.
                DateTime dtStart = new DateTime(iSelectedyear, i, 1, 0, 0, 0, 0, DateTimeKind.Local);
                // Events that overlap the month are kept. An event spanning
                // a month boundary appears in each month's list it touches.
                string sCopyFilter = $"startUTC < {BaseTable.ToDateTime(dtStart.AddMonths(1), true).ToString()} AND (endUTC > {BaseTable.ToDateTime(dtStart, true).ToString()} OR startUTC >= {BaseTable.ToDateTime(dtStart, true).ToString()})";
                // The OR branch keeps zero-length events that start at the month's first midnight.
                // For example, an event that starts and ends at 1 March 00:00 fails endUTC > 1
                // March but passes startUTC >= 1 March.
                DataRow[] monthRecords = records.Select(sCopyFilter);
                if (monthRecords != null && monthRecords.Length > 0)
                {
                    List<Record> recordList = BaseTable.ToRecordList(monthRecords);
                    listRecords.Add(recordList);
                }
                else
                    listRecords.Add(new List<Record>());
            }
            return listRecords;
        }

        /// <summary>
        /// Clicking a day inside a month grid opens the day view dialog for that date.
        /// </summary>
        private void EventMonthControl_OnDateSelected(object source, DateSelectedArgs e)
        {
            EventDayWeekPage.ShowDayViewDialog(ParentWindow, e.SelectedDate);
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            // Only changes to the two tables registered in the constructor trigger a reload.
            if (listTables.Contains("calendar") || listTables.Contains("internal_events"))
                RefreshList();
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

            // Restores deleted events that match the given time and user scope, reloads the grids,
            // and then reports how many records were restored.
            int iRestoreCount = App.DB.Events.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            RefreshList();
            DialogPrompt.Show(App.GetString("RestoredXRecords", iRestoreCount.ToString()), DialogPrompt.PromptType.OK);
        }
    }
}
