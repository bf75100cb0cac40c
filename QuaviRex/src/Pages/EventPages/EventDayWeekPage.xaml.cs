using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.CategoryPages;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.EventPages
{
    /// <summary>
    /// The calendar by time: one day (or the number of days the day view is set to show), a
    /// week, or one user's day as a column of the multi-user day view. The week can also be shown
    /// as the week grid. The mode comes from the "dayWeekMode" parameter or from the URI the page
    /// is opened with.
    /// </summary>
    public partial class EventDayWeekPage : BasePage
    {
        private const string TAG = "EventDayWeekPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventDayWeekPage.xaml", UriKind.Relative);
        public static readonly Uri NAVIGATE_URI_DAY = new Uri("/Pages/EventPages/EventDayWeekPage.xaml?mode=day", UriKind.Relative);
        public static readonly Uri NAVIGATE_URI_WEEK = new Uri("/Pages/EventPages/EventDayWeekPage.xaml?mode=week", UriKind.Relative);
        public static readonly Uri NAVIGATE_URI_DAY_MULTIUSER = new Uri("/Pages/EventPages/EventDayWeekPage.xaml?mode=multiuser", UriKind.Relative);

        /// <summary>The values of the "dayWeekMode" parameter.</summary>
        public enum DayWeekMode
        {
            Day = 0,
            Week = 1,
            DayMultiUser = 2,
        }

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return TopBarOptionControl; } }
        protected override string PageDisplayName { get { return App.GetString("DejaCalendar"); } }

        public event ScrollChangedEventHandler HourScrollChanged;
        public event RoutedEventHandler UserNameChanged;
        public event EventDayWeekControl.MoveRecordHandler MoveRecord;
        public event EventHandler ListUpdated;

        public DayWeekMode ViewMode { get; private set; } = DayWeekMode.Day;

        private DateTime _CurrentDate = DateTime.Today;
        private int _DaysShownParameter = 0;
        private bool _ShowTasks;
        private DataTable _Records;

        public EventDayWeekPage()
        {
            InitializeComponent();
            MiniViewTitle = App.GetString("Calendar");
            IsFloatingPersistenceAllowed = true;
            PageRecordType = BaseTable.RecordType.Event;
            AddDBTableMonitor(Events.TABLE_NAME);
            AddDBTableMonitor(Tasks.TABLE_NAME);
            ButtonToday.Content = App.GetString("Today");
            ToggleButtonWeekGrid.Content = App.GetString("WeekGrid");

            DayWeekControl.HourScrollChanged += (s, e) => HourScrollChanged?.Invoke(this, e);
            DayWeekControl.MoveRecord += DayWeekControl_MoveRecord;
            DayWeekControl.RecordOpened += DayWeekControl_RecordOpened;
            DayWeekControl.SlotOpened += DayWeekControl_SlotOpened;
        }

        #region Mode, dates and users
        /// <summary>Number of days the page shows.</summary>
        public int DaysShown
        {
            get
            {
                switch (ViewMode)
                {
                    case DayWeekMode.Week:
                        return (int)Math.Max(1, Math.Min(7, Prefs.Events.DaysShownWeek));
                    case DayWeekMode.DayMultiUser:
                        return 1;
                }
                return _DaysShownParameter > 0 ? _DaysShownParameter : (int)Math.Max(1, Math.Min(7, Prefs.Events.DaysShownDay));
            }
        }

        /// <summary>The first day shown: the current day, or the first day of its week.</summary>
        public DateTime DateRangeStart
        {
            get
            {
                if (ViewMode != DayWeekMode.Week)
                    return _CurrentDate.Date;
                int iOffset = ((int)_CurrentDate.DayOfWeek - (int)Prefs.Events.FirstDayOfWeek + 7) % 7;
                return _CurrentDate.Date.AddDays(-iOffset);
            }
        }

        public DateTime DateRangeEnd
        {
            get { return DateRangeStart.AddDays(DaysShown); }
        }

        private bool IsWeekGridShown
        {
            get { return ViewMode == DayWeekMode.Week && !IsReport && Prefs.Events.LastWeekView == EventsPrefs.LastWeekViewOption.WeekGrid; }
        }

        /// <summary>The owner the page shows (the multi-user day's column), or 0.</summary>
        public long FirstUserFilterID
        {
            get
            {
                long lID;
                return long.TryParse(BaseTable.FirstInList(UserFilterIds), out lID) ? lID : 0;
            }
        }

        public long RecordCount
        {
            get { return _Records == null ? 0 : _Records.Rows.Count; }
        }

        private bool _Shown;

        protected override void LoadParameters()
        {
            base.LoadParameters();
            PageParameters p = Parameters;
            if (p.Contains("dayWeekMode"))
                ViewMode = (DayWeekMode)p.GetLong("dayWeekMode", 0);
            else
                ViewMode = ModeFromUri(LoadedUri ?? NavigationService?.CurrentSource);
            _DaysShownParameter = (int)p.GetLong(PARAMETER_DAYS_SHOWN, 0);
            if (p.Contains(PARAMETER_DATE) && p.GetLong(PARAMETER_DATE, 0) != 0)
                _CurrentDate = BaseTable.ToDateTime(p.GetLong(PARAMETER_DATE, 0)).ToLocalTime().Date;
            else if (p.Contains(PARAMETER_STARTTIME) && p.GetLong(PARAMETER_STARTTIME, 0) != 0)
                _CurrentDate = BaseTable.ToDateTime(p.GetLong(PARAMETER_STARTTIME, 0)).ToLocalTime().Date;
            if (ViewMode == DayWeekMode.DayMultiUser && p.Contains(PARAMETER_USER_ID))
                _UserFilterIds = BaseTable.NormalizeList(p.GetString(PARAMETER_USER_ID, null));
            // New parameters of a page already shown (a frame reused) show at once.
            if (_Shown)
                RefreshList();
        }

        private static DayWeekMode ModeFromUri(Uri uri)
        {
            string sUri = uri == null ? "" : uri.OriginalString;
            if (sUri.IndexOf("mode=week", StringComparison.InvariantCultureIgnoreCase) >= 0)
                return DayWeekMode.Week;
            if (sUri.IndexOf("mode=multiuser", StringComparison.InvariantCultureIgnoreCase) >= 0)
                return DayWeekMode.DayMultiUser;
            return DayWeekMode.Day;
        }

        /// <summary>Shows the given day (in the week view, its week).</summary>
        public void ChangeDate(DateTime dtDate)
        {
            if (dtDate.Date == _CurrentDate.Date)
                return;
            _CurrentDate = dtDate.Date;
            if (IsWeekGridShown)
            {
                UpdateTitle();
                return;
            }
            RefreshList();
        }

        private void UpdateTitle()
        {
            DateTime dtStart = DateRangeStart;
            TextBlockTitle.Text = DaysShown == 1 ? dtStart.ToString("D") : dtStart.ToString("d") + " - " + dtStart.AddDays(DaysShown - 1).ToString("d");
            ButtonUser.Visibility = ViewMode == DayWeekMode.DayMultiUser ? Visibility.Visible : Visibility.Collapsed;
            ButtonUser.Content = FirstUserFilterID == Constants.UNASSIGNED_ID ? App.GetString("Unassigned") : App.DB.Users.GetUserName(FirstUserFilterID);
            ToggleButtonWeekGrid.Visibility = ViewMode == DayWeekMode.Week && !IsReport ? Visibility.Visible : Visibility.Collapsed;
            ToggleButtonWeekGrid.IsChecked = IsWeekGridShown;
            bool bNavigation = ViewMode != DayWeekMode.DayMultiUser;
            ButtonPrevious.Visibility = ButtonNext.Visibility = ButtonToday.Visibility = bNavigation ? Visibility.Visible : Visibility.Collapsed;
            CategoryFilterButtonControl.Visibility = bNavigation ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Loading
        protected override void OnLoaded()
        {
            // Opened by URI alone, the page takes its mode from the URI.
            if (Parameters == null || !Parameters.Contains("dayWeekMode"))
                ViewMode = ModeFromUri(LoadedUri ?? NavigationService?.CurrentSource);
            if (ViewMode != DayWeekMode.DayMultiUser)
            {
                CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");
                if (string.IsNullOrWhiteSpace(_UserFilterIds) && !string.IsNullOrWhiteSpace(Prefs.Events.UserFilter))
                    _UserFilterIds = Prefs.Events.UserFilter;
            }
            _ShowTasks = Prefs.Tasks.ShowTasksOnWeek;
            base.OnLoaded();
            CategoryFilterButtonControl.Click -= CategoryFilterButton_Click;
            CategoryFilterButtonControl.Click += CategoryFilterButton_Click;
            RefreshList();
            _Shown = true;
            // The day opens at the hour the working day starts.
            DayWeekControl.ScrollToHour(Prefs.Events.StartOfDayHour);
        }

        protected override void OnUnloaded()
        {
            CategoryFilterButtonControl.Click -= CategoryFilterButton_Click;
            base.OnUnloaded();
        }

        /// <summary>Reads the shown days' events (and tasks) again and draws them.</summary>
        public void RefreshList()
        {
            UpdateTitle();
            if (IsWeekGridShown)
            {
                DayWeekControl.Visibility = Visibility.Collapsed;
                FrameWeekGrid.Visibility = Visibility.Visible;
                // The week grid takes its week from a start time.
                PageParameters parameters = new PageParameters();
                parameters[PARAMETER_STARTTIME] = BaseTable.ToDateTime(DateRangeStart, true);
                if (FrameWeekGrid.Content == null)
                    FrameWeekGrid.Navigate(EventWeekGridPage.NAVIGATE_URI, parameters);
                else if (FrameWeekGrid.Content is EventWeekGridPage weekGrid)
                    weekGrid.CurrentDate = DateRangeStart;
                return;
            }
            FrameWeekGrid.Visibility = Visibility.Collapsed;
            DayWeekControl.Visibility = Visibility.Visible;

            _Records?.Dispose();
            // All the columns, in their table order: the multi-user day reads a moved record by position.
            _Records = EventListPage.LoadEventInstances(DateRangeStart, DateRangeEnd, null, CategoryFilterList, UserFilterIds, Prefs.Events.ShowCompleted, true);
            DayWeekControl.StartDate = DateRangeStart;
            DayWeekControl.Days = DaysShown;
            DayWeekControl.Records = _Records;
            DayWeekControl.Tasks = _ShowTasks ? LoadTasks() : null;
            DayWeekControl.ShowStartTime = (ViewMode == DayWeekMode.Week ? Prefs.Events.ShowStartTimeInWeekView : Prefs.Events.ShowStartTimeInDayView) != EventsPrefs.ShowStartTime.Never;
            DayWeekControl.Rebuild();

            OnPropertyChanged("RecordCount");
            ListUpdated?.Invoke(this, EventArgs.Empty);
            if (IsReport)
            {
                UpdateLayout();
                IsReportReady = true;
                RaiseOnReportReady();
            }
        }

        /// <summary>The open tasks due in the shown days.</summary>
        private DataTable LoadTasks()
        {
            string sSelection = Tasks.Fields.DUE_TIME + ">=? AND " + Tasks.Fields.DUE_TIME + "<? AND " + Tasks.Fields.COMPLETED + "=?";
            List<string> listArgs = new List<string>() { BaseTable.ToDateTime(DateRangeStart, true).ToString(), BaseTable.ToDateTime(DateRangeEnd, true).ToString(), "0" };
            if (App.CurrentApp.HidePrivateActive)
            {
                sSelection = "(" + sSelection + ") AND (" + Tasks.Fields.PRIVATE + "=?)";
                listArgs.Add("0");
            }
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                Database.Users.AddUserFilterToQuery(UserFilterIds, Tasks.Fields.USERID, Tasks.Fields.MULTIUSERID, Tasks.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);
            return App.DB.Tasks.GetRecords(new string[] { Tasks.Fields.ID, Tasks.Fields.SUBJECT, Tasks.Fields.DUE_TIME }, sSelection, listArgs.ToArray(), Tasks.Fields.DUE_TIME);
        }

        /// <summary>Shows or hides the tasks due in the shown days.</summary>
        public void ShowTasks(bool bShow)
        {
            if (_ShowTasks == bShow)
                return;
            _ShowTasks = bShow;
            RefreshList();
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            RefreshList();
        }

        protected override void OnSyncEnd()
        {
            base.OnSyncEnd();
            RefreshList();
        }

        public void ScrollToVerticalOffset(double dOffset)
        {
            DayWeekControl.ScrollToVerticalOffset(dOffset);
        }

        public override string GetZoomPrefName()
        {
            return base.GetZoomPrefName() + "_" + ViewMode.ToString();
        }

        /// <summary>Applies the zoom preference again (after the multi-user day changed it).</summary>
        public void VerifyZoom()
        {
            UpdateTransformLayout();
        }

        private void FrameWeekGrid_Navigated(object sender, NavigationEventArgs e)
        {
            BasePage page = e.Content as BasePage;
            if (page == null)
                return;
            page.ParentBasePage = this;
            if (e.ExtraData is PageParameters parameters)
                page.Parameters = parameters;
        }
        #endregion

        #region Top bar
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
            if (ViewMode == DayWeekMode.DayMultiUser)
                return;
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_TODAY);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_TASKS);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_RESTORE_DELETED);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_USER_FILTER);
            // The way back to the event grid (and its drop import) and to the event list.
            if (!IsFloating)
            {
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SWAP_TO_GRID);
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_CALENDAR_LIST);
            }
            // The day shows 1 or 3 days, the week 5 or 7.
            int iDaysShownID = ViewMode == DayWeekMode.Week ? TopBarHelper.TOPBAR_ID_DAYS_SHOWN_WEEK : TopBarHelper.TOPBAR_ID_DAYS_SHOWN_DAY;
            topBarHelper.Add(iDaysShownID);
            TopBarToggleButtonOption daysShownOption = topBarHelper.GetOption(iDaysShownID) as TopBarToggleButtonOption;
            if (daysShownOption != null)
                daysShownOption.SelectedValue = DaysShown > (ViewMode == DayWeekMode.Week ? 5 : 1) ? TopBarHelper.TOPBAR_TOGGLE_ID_MORE : TopBarHelper.TOPBAR_TOGGLE_ID_LESS;
        }

        private static bool IsToggleMore(TopBarOption item)
        {
            TopBarToggleButtonOption option = item as TopBarToggleButtonOption;
            return option != null && Equals(option.SelectedValue, TopBarHelper.TOPBAR_TOGGLE_ID_MORE);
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
                case TopBarHelper.TOPBAR_ID_SEARCH:
                    OnSearch();
                    break;
                case TopBarHelper.TOPBAR_ID_TODAY:
                    ChangeDate(DateTime.Today);
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_TASKS:
                    Prefs.Tasks.ShowTasksOnWeek = !Prefs.Tasks.ShowTasksOnWeek;
                    ShowTasks(Prefs.Tasks.ShowTasksOnWeek);
                    break;
                case TopBarHelper.TOPBAR_ID_SWAP_TO_GRID:
                    Prefs.Events.LastListView = BasePrefs.LastListViewOption.Grid;
                    ChangeCurrentPage(EventDataGridPage.NAVIGATE_URI, new PageParameters());
                    break;
                case TopBarHelper.TOPBAR_ID_CALENDAR_LIST:
                    Prefs.Events.LastListView = BasePrefs.LastListViewOption.List;
                    ChangeCurrentPage(EventListPage.NAVIGATE_URI, new PageParameters());
                    break;
                case TopBarHelper.TOPBAR_ID_DAYS_SHOWN_DAY:
                    Prefs.Events.DaysShownDay = IsToggleMore(item) ? 3 : 1;
                    _DaysShownParameter = 0;
                    RefreshList();
                    break;
                case TopBarHelper.TOPBAR_ID_DAYS_SHOWN_WEEK:
                    Prefs.Events.DaysShownWeek = IsToggleMore(item) ? 7 : 5;
                    RefreshList();
                    break;
            }
        }

        protected override void OnReport()
        {
            ReportHelper.Show(new ReportHelper.ReportParameters()
            {
                Owner = ParentWindow,
                Option = ViewMode == DayWeekMode.Week ? (IsWeekGridShown ? ReportHelper.ReportOption.EventWeekGridView : ReportHelper.ReportOption.EventWeekView) : ReportHelper.ReportOption.EventDayView,
                StartTime = DateRangeStart,
                RecordType = PageRecordType,
                Scale = ReportScale,
            });
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
            DBMonitorRefreshNextImmediately = true;
            int iRecordsRestored = App.DB.Events.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), DialogPrompt.PromptType.OK);
        }
        #endregion

        #region Actions
        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            ChangeDate(_CurrentDate.AddDays(-(ViewMode == DayWeekMode.Week ? 7 : DaysShown)));
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            ChangeDate(_CurrentDate.AddDays(ViewMode == DayWeekMode.Week ? 7 : DaysShown));
        }

        private void ButtonToday_Click(object sender, RoutedEventArgs e)
        {
            ChangeDate(DateTime.Today);
        }

        private void ToggleButtonWeekGrid_Click(object sender, RoutedEventArgs e)
        {
            Prefs.Events.LastWeekView = ToggleButtonWeekGrid.IsChecked == true ? EventsPrefs.LastWeekViewOption.WeekGrid : EventsPrefs.LastWeekViewOption.Week;
            RefreshList();
        }

        /// <summary>In the multi-user day, picks the user the column shows.</summary>
        private void ButtonUser_Click(object sender, RoutedEventArgs e)
        {
            string sSelected;
            if (!UserPages.UserListPage.ShowPickerDialog(ParentWindow, UserFilterIds, out sSelected, false))
                return;
            string sFirst = BaseTable.FirstInList(sSelected);
            if (string.IsNullOrEmpty(sFirst) || sFirst == "*")
                return;
            UserFilterIds = BaseTable.NormalizeList(sFirst);
            RefreshList();
            UserNameChanged?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            if (ViewMode != DayWeekMode.DayMultiUser)
            {
                Prefs.Events.UserFilter = UserFilterIds;
                RefreshList();
            }
        }

        private void CategoryFilterButton_Click(object sender, RoutedEventArgs e)
        {
            CategoryManager categoryManager = new CategoryManager();
            bool bMultiSelect = Prefs.Categories.FilterMultiSelect;
            CategoryListPage.ShowCategoryPicker(ParentWindow, Utility.ListToString(CategoryFilterList, ";"), bMultiSelect, bMultiSelect, categoryManager, true, true, true, result =>
            {
                if (result.IsCategory)
                    CategoryFilterList = Utility.StringToList(!string.IsNullOrEmpty(result.CategoryList) ? result.CategoryList : null, ";");
                else if (result.IsFilter)
                    CategoryFilterList = null;
                RefreshList();
            }, false, null, !bMultiSelect, PageRecordType);
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            if (ViewMode != DayWeekMode.DayMultiUser)
                Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
        }

        /// <summary>Opens a new event on the first shown day, at the next full hour.</summary>
        public void OnAddRecord()
        {
            AddEvent(DateRangeStart.AddHours(Math.Min(23, DateTime.Now.Hour + 1)), false);
        }

        /// <summary>Opens the calendar list in search mode.</summary>
        public void OnSearch()
        {
            PageParameters parameters = new PageParameters();
            parameters.Add(PARAMETER_NO_VIEW_RECORD, true);
            parameters.Add(PARAMETER_SHOW_SEARCH, true);
            parameters.Add(PARAMETER_SHOW_SIDE_PANE, false);
            DialogWindow dialog = new DialogWindow(EventListPage.NAVIGATE_URI, App.GetString("DejaCalendar"), parameters, SizeToContent.Manual, GetFloatDefaultSizeStatic(), GetFloatWindowSizeName(EventListPage.NAVIGATE_URI) + "_Search");
            if (ParentWindow != null)
                dialog.Owner = ParentWindow;
            dialog.Show();
        }

        private void AddEvent(DateTime dtStart, bool bAllDay)
        {
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_STARTTIME] = BaseTable.ToDateTime(dtStart, true);
            if (bAllDay)
                parameters[PARAMETER_ALLDAY] = 1L;
            if (ViewMode == DayWeekMode.DayMultiUser && FirstUserFilterID != 0)
                parameters[PARAMETER_USER_ID] = FirstUserFilterID;
            if (CategoryFilterList != null && CategoryFilterList.Count > 0 && string.IsNullOrEmpty(Prefs.Events.DefaultCategory))
            {
                List<string> listCategories = new List<string>(CategoryFilterList);
                listCategories.Remove(Constants.DB.CATEGORY_NO_FILTER);
                parameters[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
            }
            DBMonitorRefreshNextImmediately = true;
            EventEditPage.Show(ParentWindow, 0, 0, parameters);
        }

        private void DayWeekControl_SlotOpened(object sender, EventDayWeekControl.SlotArgs e)
        {
            AddEvent(e.Start, e.AllDay);
        }

        private void DayWeekControl_RecordOpened(object sender, EventDayWeekControl.RecordArgs e)
        {
            long lEventID = e.Row[InternalEvents.Fields.MASTER_ID] is long ? (long)e.Row[InternalEvents.Fields.MASTER_ID] : 0;
            long lInstanceID = e.Row[InternalEvents.Fields.ID] is long ? (long)e.Row[InternalEvents.Fields.ID] : 0;
            if (lEventID == 0)
                return;
            DBMonitorRefreshNextImmediately = true;
            EventEditPage.Show(ParentWindow, lEventID, lInstanceID);
        }

        /// <summary>
        /// Moves the dropped instance to the time it was dropped on; in the multi-user day a drop
        /// on another user's column also gives the event to that user.
        /// </summary>
        private void DayWeekControl_MoveRecord(object source, EventDayWeekControl.MoveRecordArgs e)
        {
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            long lEventID = e.Record.GetLong(InternalEvents.Fields.MASTER_ID);
            long lInstanceID = e.Record.GetLong(InternalEvents.Fields.ID);
            if (lEventID == 0)
                return;
            DateTime dtStart = e.NewStart;
            // A timed event dropped on the all-day strip keeps its day only; an all-day event
            // dropped on an hour becomes a timed one.
            long lUserID = ViewMode == DayWeekMode.DayMultiUser ? FirstUserFilterID : -1;
            long lOldUserID = e.Record.GetLong(InternalEvents.Fields.USERID);
            DBMonitorRefreshNextImmediately = true;
            long lMovedID = App.DB.MoveEvent(lEventID, lInstanceID, dtStart, DateTime.MinValue, e.AllDay, lUserID, lOldUserID);
            // A moved instance of a series becomes an event of its own.
            App.DB.UpdateAlarms(BaseTable.RecordType.Event, lEventID, lMovedID);
            OnRecordChanged(BaseTable.RecordType.Event, lMovedID);
            RefreshList();
            MoveRecord?.Invoke(this, e);
        }
        #endregion

        #region Statics
        /// <summary>Shows the day view of a date in its own window.</summary>
        public static void ShowDayViewDialog(Window owner, DateTime dtDate)
        {
            PageParameters parameters = new PageParameters("dayWeekMode", (long)DayWeekMode.Day);
            parameters[PARAMETER_DATE] = BaseTable.ToDateTime(dtDate.Date, true);
            DialogWindow dialog = new DialogWindow(NAVIGATE_URI_DAY, App.GetString("DejaCalendar"), parameters, SizeToContent.Manual, GetFloatDefaultSizeStatic(1), GetFloatWindowSizeName(NAVIGATE_URI, 1));
            if (owner != null)
                dialog.Owner = owner;
            dialog.CenterWindowIfNearEdge = true;
            dialog.ShowDialog();
        }

        /// <summary>The size preference name of a floating day (1) or week (7) window.</summary>
        public static string GetFloatWindowSizeName(Uri uri, int iDays)
        {
            return GetFloatWindowSizeName(uri) + "_" + iDays;
        }

        /// <summary>A day window is narrow; a week window is wide.</summary>
        public static Size GetFloatDefaultSizeStatic(int iDays)
        {
            return iDays <= 1 ? new Size(400, 700) : new Size(1000, 700);
        }
        #endregion
    }
}
