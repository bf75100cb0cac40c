/*
 * Shows one calendar day for several users side by side, each user in its own Frame and grid
 * column hosting an EventDayWeekPage in DayMultiUser mode. On load it reads the category filter
 * preference, sets DateSelected to today's local midnight and builds the internal events for that
 * one-day range. Its callback then turns the MultiUserDayFilter preference into UserIds and
 * creates one frame per id. Child pages are wired when their frame navigates, so that scrolling,
 * user changes, record moves, report readiness and record counts flow back here. Date, filter,
 * sync and ping changes all rebuild the events for [DateSelected, DateSelected + 1 day) before the
 * children are updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Pages.CategoryPages;

namespace QuaviRex.Pages.EventPages
{
    public partial class EventMultiUserDayPage : BasePage
    {
        private const string TAG = "EventMultiUserDayPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventMultiUserDayPage.xaml", UriKind.Relative);
        /// <summary>
        /// Caps only the default case in LoadUsersFromFilter, when the preference names no users; a
        /// "*" filter or an explicit id list is not limited.
        /// </summary>
        private const int MAX_USERS = 5;
        /// <summary>
        /// WPF runs DateSelectedChanged only when the effective value actually changes, so
        /// assigning the date already selected does not rebuild events.
        /// </summary>
        public static readonly DependencyProperty DateSelectedProperty = DependencyProperty.Register("DateSelected", typeof(DateTime), typeof(EventMultiUserDayPage), new PropertyMetadata(DateTime.Now, DateSelectedChanged));

        public ObservableCollection<bool> IsUserVisible { get; set; } = new ObservableCollection<bool>();
        /// <summary>
        /// Frame order follows this list, because InitializeFrames adds one frame per id in list
        /// order: frame i shows UserIds[i]. Report mode compares its count with the loaded child
        /// pages.
        /// </summary>
        public List<string> UserIds = new List<string>();

        public EventMultiUserDayPage()
        {
            InitializeComponent();
            MiniViewTitle = App.GetString("Calendar");
            IsFloatingPersistenceAllowed = true;
            PageRecordType = BaseTable.RecordType.Event;
        }

        protected override System.Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return TopBarOptionControl; } }
        protected override string PageDisplayName { get { return App.GetString("DejaCalendar"); } }

        protected List<string> _CategoryFilterList = null;
        public List<string> CategoryFilterList
        {
            get { return _CategoryFilterList; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: any new list
                // instance, even one with the same contents, raises the notifications and rewrites
                // the preference.
                if (!Equals(_CategoryFilterList, value))
                {
                    _CategoryFilterList = value;
                    OnPropertyChanged("CategoryFilterList");
                    OnPropertyChanged("CategoryFilterListVisibility");
                    // Writes the list back to Prefs.Events.CategoryFilter, so the assignment in
                    // OnLoaded also re-saves the preference it just read.
                    OnCategoryFilterListChanged();
                }
            }
        }
        public Visibility CategoryFilterListVisibility
        {
            get { return (CategoryFilterList != null && CategoryFilterList.Count > 0) ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected CategoryFilterButton CategoryFilterButton { get { return (CategoryFilterButtonControl); } }

        public override double OpacityPage
        {
            get
            {
                // A floating page whose window is not active uses the inactive-float opacity
                // resource; every other case uses the list-page one.
                if (IsFloating && ParentWindow != null && ParentWindow.IsActive == false)
                    return ((double)FindResource("OpacityFloatInactive"));
                else
                    return ((double)FindResource("OpacityListPage"));
            }
        }

        public override List<BasePage> ChildrenBasePages
        {
            get
            {
                // Built fresh on each call from the frames' current content. A frame that has not
                // yet navigated is left out, so during loading the count can be lower than
                // UserIds.Count.
                List<BasePage> list = new List<BasePage>();
                foreach (var frame in Frames)
                    if (frame.Content is EventDayWeekPage)
                        list.Add(frame.Content as EventDayWeekPage);
                return (list);
            }
        }
        private List<Frame> Frames
        {
            get
            {
                // Returns only the Frame children of GridFrames, in child order, and an empty list
                // rather than null when the grid is not yet available.
                List<Frame> frames = new List<Frame>();
                if (GridFrames == null)
                    return (frames);
                foreach (UIElement element in GridFrames.Children)
                    if (element is Frame)
                        frames.Add(element as Frame);
                return (frames);
            }
        }
        public EventDayWeekPage FirstPage
        {
            get
            {
                var list = Frames;
                // Null when there are no frames or when the first frame has not yet loaded its
                // page; add, search, report and zoom all go through this first column.
                var frame = ((list != null && list.Count > 0) ? list[0] : null);
                return ((frame != null) ? (frame.Content as EventDayWeekPage) : null);
            }
        }

        public DateTime DateSelected
        {
            get { return ((DateTime)GetValue(DateSelectedProperty)); }
            set { SetValue(DateSelectedProperty, value); }
        }

        public long RecordCount
        {
            get
            {
                // Sums the counts of the loaded child pages. Listeners are told to re-read it
                // after navigation, list updates and Refresh.
                long lRecords = 0;
                foreach (var page in ChildrenBasePages)
                    if (page is EventDayWeekPage)
                        lRecords += ((EventDayWeekPage)page).RecordCount;
                return (lRecords);
            }
        }
        #region Page Lifecycle

        protected override void OnLoaded()
        {
            // Read before base.OnLoaded and captured by the callback below, so the frame rebuild
            // decision uses the value held on entry.
            bool bLoadingFromCache = LoadingFromCache;

            CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");
            base.OnLoaded();
            DateTime today = DateTime.Now;
            // Midnight local time; when this differs from the current value, the
            // DateSelectedChanged callback also starts an event rebuild.
            DateSelected = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, 0, DateTimeKind.Local);

            if (CategoryFilterButton != null)
                CategoryFilterButton.Click += CategoryFilterButton_Click;

            // Frames already in the grid get the navigation hook here; frames created later by
            // AddFrame subscribe themselves.
            foreach (Frame frame in Frames)
                frame.Navigated += FrameUser_Navigated;
            BuildInternalEvents(DateSelected, DateSelected.AddDays(1),
                delegate (bool bResult, bool bAdded)
                {
                    // A failed build stops here unless a sync is running. When the page is loading
                    // from cache, the existing frames are kept instead of being rebuilt from the
                    // filter.
                    if (bResult == false && App.CurrentApp.IsSyncing == false)
                        return;
                    if (bLoadingFromCache == false)
                        LoadUsersFromFilter();
                });
            App.CurrentApp.PingCompleted += CurrentApp_PingCompleted;
        }
        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            if (CategoryFilterButton != null)
                CategoryFilterButton.Click -= CategoryFilterButton_Click;
            App.CurrentApp.PingCompleted -= CurrentApp_PingCompleted;
        }
        #endregion
        #region Top Bar
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_WEEKLY_RECURRING);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_HOLIDAYS);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_TODAY);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_RESTORE_DELETED);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_TIMEZONE_SHIFT);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT);
            TopBarToggleButtonOption option = null;
            option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_WEEKLY_RECURRING) as TopBarToggleButtonOption;
            // Toggle value 1 means shown and 2 means hidden, the same encoding
            // OnShowWeeklyRecurring and OnShowHolidays switch on.
            if (option != null) option.SelectedValue = (Prefs.Events.ShowMonthlyWeeklyRecurring ? 1 : 2);
            option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_HOLIDAYS) as TopBarToggleButtonOption;
            if (option != null) option.SelectedValue = (Prefs.Events.ShowMonthlyHolidays ? 1 : 2);
            UpdateTimeZoneShiftMenuOption(topBarHelper);
        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            base.OnTopBarOption(item);
            // Toggle options carry their state in SelectedValue, cast to int for the handlers. IDs
            // with no case here get only the base handling.
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_ADD:
                    OnAddRecord();
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_WEEKLY_RECURRING:
                    OnShowWeeklyRecurring((int)((TopBarToggleButtonOption)item).SelectedValue);
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_HOLIDAYS:
                    OnShowHolidays((int)((TopBarToggleButtonOption)item).SelectedValue);
                    break;
                case TopBarHelper.TOPBAR_ID_TODAY:
                    OnToday();
                    break;
                case TopBarHelper.TOPBAR_ID_SEARCH:
                    OnSearch();
                    break;
                case TopBarHelper.TOPBAR_ID_CATEGORY_FILTER:
                    OnCategoryFilter();
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_TASKS:
                    OnShowTasks();
                    break;
            }
        }
        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();

            // Only a filter that differs from the stored one, ignoring case, is saved and makes
            // the frames rebuild; an equal value leaves the current columns alone.
            if (!string.Equals(Prefs.Events.MultiUserDayFilter, UserFilterIds, StringComparison.InvariantCultureIgnoreCase))
            {
                Prefs.Events.MultiUserDayFilter = UserFilterIds;
                LoadUsersFromFilter();
            }
        }

        protected override void OnReport()
        {
            // The report starts from the first column's range start, which is the same day for
            // every column.
            ReportHelper.Show(new ReportHelper.ReportParameters() { Owner = ParentWindow, Option = ReportHelper.ReportOption.EventMultiUserDayView, StartTime = FirstPage.DateRangeStart, RecordType = PageRecordType, Scale = ReportScale });
        }
        #endregion
        #region Frames
        private void FrameUser_Navigated(object sender, NavigationEventArgs e)
        {
            Frame frame = sender as Frame;
            // Carries the PageParameters passed as extra data by Frame.Navigate in UpdateFrame.
            PageParameters parameters = e.ExtraData as PageParameters;
            EventDayWeekPage page = frame.Content as EventDayWeekPage;
            if (page != null)
            {
                // Each handler is removed before it is added, so a page that navigates again is
                // not subscribed twice.
                page.HourScrollChanged -= FrameUser_HourScrollChanged;
                page.HourScrollChanged += FrameUser_HourScrollChanged;
                page.UserNameChanged -= FrameUser_UserNameChanged;
                page.UserNameChanged += FrameUser_UserNameChanged;
                page.MoveRecord -= FrameUser_MoveRecord;
                page.MoveRecord += FrameUser_MoveRecord;
                page.OnReportReady -= FrameUser_OnReportReady;
                page.OnReportReady += FrameUser_OnReportReady;
                page.ListUpdated -= FrameUser_ListUpdated;
                page.ListUpdated += FrameUser_ListUpdated;
            }
            if (parameters != null && page != null)
                page.Parameters = parameters;
            // In report mode the data is refreshed once every user's frame hosts a loaded page.
            if (IsReport && ChildrenBasePages.Count == UserIds.Count)
                Refresh();
            OnPropertyChanged("RecordCount");
        }

        private void FrameUser_ListUpdated(object sender, EventArgs e)
        {
            OnPropertyChanged("RecordCount");
        }

        private void FrameUser_OnReportReady(object sender, EventArgs e)
        {
            // The report is raised only after every child page reports ready; any page not yet
            // ready means this call does nothing.
            bool bReady = true;
            foreach (EventDayWeekPage page in ChildrenBasePages)
                if (page.IsReportReady == false)
                    bReady = false;
            if (bReady)
            {
                UpdateConverters();
                this.UpdateLayout();
                RaiseOnReportReady();
            }
        }

        private void FrameUser_HourScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Every column, the sender included, is moved to the same vertical offset so the hour
            // rows stay aligned across users.
            foreach (var frame in Frames)
                if (frame.Content is EventDayWeekPage)
                ((EventDayWeekPage)frame.Content).ScrollToVerticalOffset(e.VerticalOffset);
            // The shared ScrollBarFrames mirrors the range, viewport and position of the scroll
            // bar that moved; ScrollBarFrames_Scroll applies the reverse direction.
            var scrollBar = (e.Source as ScrollViewer)?.GetVerticalScrollBar();
            if (scrollBar != null)
            {
                ScrollBarFrames.ViewportSize = scrollBar.ViewportSize;
                ScrollBarFrames.Minimum = scrollBar.Minimum;
                ScrollBarFrames.Maximum = scrollBar.Maximum;
                ScrollBarFrames.Value = scrollBar.Value;
            }
        }

        private void FrameUser_UserNameChanged(object sender, RoutedEventArgs e)
        {
            // Rebuilds the stored filter from the first user id of each column, in column order,
            // dropping empty entries. Only the preference changes here; no frames are rebuilt.
            List<string> list = new List<string>();
            foreach (var frame in Frames)
            {
                if (frame.Content is EventDayWeekPage page)
                    list.Add(BaseTable.FirstInList(page.UserFilterIds));
            }
            list = list.RemoveEmpty();
            Prefs.Events.MultiUserDayFilter = BaseTable.NormalizeList(list);
        }

        private void FrameUser_MoveRecord(object source, EventDayWeekControl.MoveRecordArgs e)
        {
            EventDayWeekPage pageTarget = source as EventDayWeekPage;
            // The record's user before the move is read first, because the rebuild below runs in a
            // callback.
            long lPreviousUserID = e.Record.GetLong(Database.InternalEvents.Fields.COL_USERID);
            BuildInternalEvents(DateSelected, DateSelected.AddDays(1),
                delegate (bool bResult, bool bAdded)
                {
                    if (bResult == false)
                        return;
                    // After the rebuild, only the first other column still showing the previous
                    // user is refreshed, so the record leaves its old column; the target page is
                    // skipped.
                    foreach (EventDayWeekPage page in ChildrenBasePages)
                        if (page != pageTarget && page.FirstUserFilterID == lPreviousUserID)
                        {
                            page.RefreshList();
                            return;
                        }
                });
        }

        private void LoadUsersFromFilter()
        {
            // Three cases. A filter containing "*" uses every user id in the table plus "0". A
            // filter of ids such as "3;7" gives exactly ["3","7"], which means two columns. A null
            // or empty filter takes the first MAX_USERS ids in table order.
            List<string> list = BaseTable.ToList(Prefs.Events.MultiUserDayFilter, ';')?.RemoveEmpty();
            UserIds.Clear();
            if (list != null && list.Contains("*"))
            {
                using (DataTable users = App.DB.Users.GetRecords(new string[] { "_id" }, null, null, null))
                {
                    foreach (DataRow user in users.Rows)
                        UserIds.Add(((long)user[0]).ToString());
                    UserIds.Add("0");
                }
            }
            else if (list != null && list.Count > 0)
            {
                foreach (var s in list)
                    UserIds.Add(s);
            }
            else
            {
                using (DataTable users = App.DB.Users.GetRecords(new string[] { "_id" }, null, null, null))
                {
                    foreach (DataRow user in users.Rows)
                    {
                        UserIds.Add(((long)user[0]).ToString());
                        if (UserIds.Count >= MAX_USERS)
                            break;
                    }
                }
            }
            // UserFilterIds is set to the normalized list before the frames are rebuilt.
            UserFilterIds = BaseTable.NormalizeList(UserIds);
            InitializeFrames();
        }
        private void InitializeFrames()
        {
            Log.d(TAG, "InitializeFrames()");
            // Clearing both children and column definitions discards every existing page; each
            // user then gets a fresh frame that navigates from scratch.
            GridFrames.Children.Clear();
            GridFrames.ColumnDefinitions.Clear();
            foreach (string userID in UserIds)
                AddFrame(userID);
        }

        private void AddFrame(string sUserID)
        {
            Log.d(TAG, "AddFrame(" + sUserID + ")");

            Frame frame = new Frame();
            frame.Navigated += FrameUser_Navigated;

            ColumnDefinition coldef = new ColumnDefinition();
            // Star width of 1 gives each user an equal share; for example, three users each get
            // one third of the width.
            coldef.Width = new GridLength(1, GridUnitType.Star);
            GridFrames.ColumnDefinitions.Add(coldef);

            // The new column was just appended, so Count - 1 is its index and the frame lands in
            // the last column.
            Grid.SetColumn(frame, GridFrames.ColumnDefinitions.Count - 1);
            GridFrames.Children.Add(frame);

            UpdateFrame(frame, sUserID);
        }

        private void UpdateFrame(Frame frame, string sUserID)
        {
            // Each child is told to run in multi-user day mode for one user, with no top bar of
            // its own, inheriting floating and report state.
            PageParameters parameters = new PageParameters("dayWeekMode", (long)EventDayWeekPage.DayWeekMode.DayMultiUser);
            parameters[PARAMETER_USER_ID] = sUserID;
            parameters[PARAMETER_SHOW_TOP_BAR] = (long)0;
            if (IsFloating)
                parameters[PARAMETER_FLOATING] = (long)1;
            if (IsReport)
                parameters[PARAMETER_IS_REPORT] = true;
            // Frames from AddFrame are new and take the Navigate branch, which passes the
            // parameters as extra data; a loaded page instead receives them directly.
            if (frame.Content == null) //First load?
                frame.Navigate(EventDayWeekPage.NAVIGATE_URI_DAY_MULTIUSER, parameters);
            else if (frame.Content is BasePage)
                ((BasePage)frame.Content).Parameters = parameters;
        }
        #endregion

        protected void OnCategoryFilter()
        {
            CategoryManager cm = new CategoryManager();
            bool bMultiselect = Prefs.Categories.FilterMultiSelect;
            // The home option is offered only when multi-select is off.
            bool bHome = !bMultiselect;
            CategoryListPage.ShowCategoryPicker(ParentWindow, Utility.ListToString(CategoryFilterList, ";"), bMultiselect, bMultiselect, cm, true, true, true,
                delegate (CategoryListPage.CategoryPickerCallbackArgs result)
                {
                    // An empty picker result becomes a null list, which collapses the filter
                    // display. The list is then pushed to every loaded column before the events
                    // are rebuilt.
                    CategoryFilterList = Utility.StringToList(!string.IsNullOrEmpty(result.CategoryList) ? result.CategoryList : null, ";");
                    foreach (EventDayWeekPage page in ChildrenBasePages)
                        page.CategoryFilterList = CategoryFilterList;
                    Refresh();
                }, false, null, bHome, PageRecordType);
        }
        private void CategoryFilterButton_Click(object sender, RoutedEventArgs e)
        {
            OnCategoryFilter();
        }
        protected void OnCategoryFilterListChanged()
        {
            Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
        }
        private void Refresh()
        {
            // Rebuilds the events for the selected day, then reloads every loaded column and
            // notifies RecordCount. A failed build leaves the columns unchanged.
            BuildInternalEvents(DateSelected, DateSelected.AddDays(1),
            delegate (bool bResult, bool bAdded)
            {
                if (bResult == false)
                    return;
                foreach (var frame in Frames)
                    if (frame.Content is EventDayWeekPage)
                        ((EventDayWeekPage)frame.Content).RefreshList();
                OnPropertyChanged("RecordCount");
            });
        }
        protected override void OnSyncEnd()
        {
            base.OnSyncEnd();
            // Errors from the refresh are logged so they do not escape the sync-end handling.
            try
            { Refresh(); }
            catch (Exception e)
            { Log.e(TAG, "OnSyncEnd()", e); }
        }
        private void OnAddRecord()
        {
            (FirstPage)?.OnAddRecord();
        }
        private void OnToday()
        {
            DateTime today = DateTime.Now;
            // Setting the same midnight as the current value does not fire the date callback, so
            // pressing Today on today's date does no work.
            DateSelected = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, 0, DateTimeKind.Local);
        }
        private void OnShowWeeklyRecurring(int iSelection)
        {
            // Selections other than 1 or 2 leave the preference unchanged but still refresh.
            switch (iSelection)
            {
                case 1:
                    Prefs.Events.ShowMonthlyWeeklyRecurring = true;
                    break;
                case 2:
                    Prefs.Events.ShowMonthlyWeeklyRecurring = false;
                    break;
            }
            Refresh();
        }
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
            Refresh();
        }
        private void OnShowTasks()
        {
            // Flips the stored setting and pushes the new value to each loaded column, without
            // rebuilding events.
            Prefs.Tasks.ShowTasksOnWeek = !Prefs.Tasks.ShowTasksOnWeek;
            foreach (var frame in Frames)
                if (frame.Content is EventDayWeekPage)
                    ((EventDayWeekPage)frame.Content).ShowTasks(Prefs.Tasks.ShowTasksOnWeek);
        }
        private void OnSearch()
        {
            (FirstPage)?.OnSearch();
        }


        private static void DateSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EventMultiUserDayPage page)
                page.DateSelectedChanged();
        }
        private void DateSelectedChanged()
        {
            BuildInternalEvents(DateSelected, DateSelected.AddDays(1),
                delegate (bool bResult, bool bAdded)
                {
                    if (bResult == false)
                        return;
                    foreach (var frame in Frames)
                        if (frame.Content is EventDayWeekPage page)
                        {
                            // Only year, month and day are compared, so a column already on the
                            // selected day is skipped and is not moved again.
                            if (page.DateRangeStart.Year == DateSelected.Year &&
                            page.DateRangeStart.Month == DateSelected.Month &&
                            page.DateRangeStart.Day == DateSelected.Day)
                                continue;
                            page.ChangeDate(DateSelected);
                        }
                });
        }
        #region Layout and Zoom
        private void ScrollBarFrames_Scroll(object sender, ScrollEventArgs e)
        {
            // Applies the shared scroll bar's position to every column.
            foreach (var page in ChildrenBasePages)
                ((EventDayWeekPage)page).ScrollToVerticalOffset(e.NewValue);
        }
        public override void UpdateTransformLayout()
        {
            base.UpdateTransformLayout();

            if (ChildrenBasePages != null)
            {
                string sPrefNameSource = null;
                var first = FirstPage;
                // The zoom of the first column is synced to this page's zoom. For example, if the
                // page is at 120 and the first column's preference is at 100, the column
                // preference is set to 120 and each column re-checks its zoom.
                long lSourceScale = 0, lTargetScale = Prefs.App.GetZoomScale(GetZoomPrefName());
                if (first != null)
                {
                    sPrefNameSource = first.GetZoomPrefName();
                    lSourceScale = Prefs.App.GetZoomScale(sPrefNameSource);
                }
                if (lTargetScale != lSourceScale)
                {
                    Prefs.App.SetZoomScale(sPrefNameSource, lTargetScale);
                    foreach (EventDayWeekPage page in ChildrenBasePages)
                        (page)?.VerifyZoom();
                }
            }
        }
        #endregion

        private void CurrentApp_PingCompleted(object sender, EventArgs e)
        {
            // Refreshes only when some event changed within the last 60,000 ms, which is one
            // minute before the ping completed.
            if (App.DB.Events.CountChanges(DateTime.Now.AddMilliseconds(-60000)) > 0)
            {
                Log.d(TAG, "Refreshing due to ping");
                Refresh();
            }
        }
        protected override void OnRestoreDeleted()
        {
            // A read-only user gets a permission prompt and no dialog.
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            DialogRestoreDeletes dlg = new DialogRestoreDeletes();
            if (ParentWindow != null)
                dlg.Owner = ParentWindow;
            // The user selector appears only when the current user id is positive; the restore
            // runs with the dialog's record type, date, owner and unassigned choice, and the
            // restored count is shown.
            if (App.CurrentUserID > 0) dlg.ShowUsers = true;
            dlg.ShowRecordType = true;
            dlg.OwnerID = App.CurrentUserID;
            dlg.RecordTypeValue = BaseTable.RecordType.Event;
            dlg.ShowDialog();
            if (dlg.Result)
            {
                int count = App.DB.RestoreDeletedRecords(dlg.RecordTypeValue, dlg.DateSelected, dlg.OwnerID, dlg.IncludeUnassigned);
                DialogPrompt.Show(App.GetString("RestoredXRecords", count.ToString()), DialogPrompt.PromptType.OK);
            }
        }
        public void RestoreDeleted()
        {
            // Public entry point to the same restore flow used by the top bar.
            OnRestoreDeleted();
        }
    }
}
