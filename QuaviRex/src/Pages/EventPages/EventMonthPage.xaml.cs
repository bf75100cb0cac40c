using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.CategoryPages;

namespace QuaviRex.Pages.EventPages
{
    /// <summary>
    /// The calendar by month: six weeks of days with their events, and beside them (the "wing")
    /// the events of the chosen day. Events are dragged to another day; a double click on a day
    /// opens its day view. The wing is left out with the "wingMode" parameter 0 (calendar only)
    /// or when the month-view preference turns it off.
    /// </summary>
    public partial class EventMonthPage : BasePage
    {
        private const string TAG = "EventMonthPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventMonthPage.xaml", UriKind.Relative);

        /// <summary>The "wingMode" parameter value that shows the month without the day list.</summary>
        public const long WING_MODE_CALENDAR_ONLY = (long)BaseEventPage.WingMode.CalendarOnly;

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return TopBarOptionControl; } }
        protected override string PageDisplayName { get { return App.GetString("DejaCalendar"); } }

        private DateTime _Month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private DateTime _SelectedDay = DateTime.Today;
        private DataTable _Records;

        private class WingItem
        {
            public string Text { get; set; }
            public DataRow Row { get; set; }
        }

        public EventMonthPage()
        {
            InitializeComponent();
            MiniViewTitle = App.GetString("Calendar");
            IsFloatingPersistenceAllowed = true;
            PageRecordType = BaseTable.RecordType.Event;
            AddDBTableMonitor(Events.TABLE_NAME);
            ButtonToday.Content = App.GetString("Today");
        }

        public static new Size GetFloatDefaultSizeStatic()
        {
            return new Size(800, 600);
        }

        /// <summary>Shows the month of a date in its own window.</summary>
        public static void ShowAsDialog(Window owner, DateTime dtDate)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_DATE] = BaseTable.ToDateTime(dtDate.Date, true);
            DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("DejaCalendar"), parameters, SizeToContent.Manual, GetFloatDefaultSizeStatic(), GetFloatWindowSizeName(NAVIGATE_URI) + "_Dialog");
            if (owner != null)
                dialog.Owner = owner;
            dialog.CenterWindowIfNearEdge = true;
            dialog.ShowDialog();
        }

        private bool ShowWing
        {
            get
            {
                if (Parameters != null && Parameters.Contains("wingMode") && Parameters.GetLong(BaseEventPage.PARAMETER_WING_MODE, (long)BaseEventPage.WingMode.Default) == WING_MODE_CALENDAR_ONLY)
                    return false;
                return IsFloating ? Prefs.Events.ShowMonthlyWingsFloating : Prefs.Events.ShowMonthlyWings;
            }
        }

        /// <summary>The first day of the six weeks shown: the first day of the week the month starts in.</summary>
        private DateTime GridStart
        {
            get
            {
                int iOffset = ((int)_Month.DayOfWeek - (int)Prefs.Events.FirstDayOfWeek + 7) % 7;
                return _Month.AddDays(-iOffset);
            }
        }

        private bool _Shown;

        protected override void LoadParameters()
        {
            base.LoadParameters();
            if (Parameters.Contains(PARAMETER_DATE) && Parameters.GetLong(PARAMETER_DATE, 0) != 0)
            {
                _SelectedDay = BaseTable.ToDateTime(Parameters.GetLong(PARAMETER_DATE, 0)).ToLocalTime().Date;
                _Month = new DateTime(_SelectedDay.Year, _SelectedDay.Month, 1, 0, 0, 0, DateTimeKind.Local);
            }
            // New parameters of a page already shown (a frame reused) show at once.
            if (_Shown)
                RefreshList();
        }

        protected override void OnLoaded()
        {
            CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");
            if (!string.IsNullOrWhiteSpace(Prefs.Events.UserFilter))
                _UserFilterIds = Prefs.Events.UserFilter;
            base.OnLoaded();
            CategoryFilterButtonControl.Click -= CategoryFilterButton_Click;
            CategoryFilterButtonControl.Click += CategoryFilterButton_Click;
            RefreshList();
            _Shown = true;
        }

        protected override void OnUnloaded()
        {
            CategoryFilterButtonControl.Click -= CategoryFilterButton_Click;
            base.OnUnloaded();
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

        /// <summary>
        /// The day an instance row stands on, its displayDay (local midnight): an all-day or
        /// multi-day event has one row per day, each holding the whole event's start and end.
        /// </summary>
        private static DateTime DayOf(DataRow row)
        {
            object value = row[InternalEvents.Fields.DISPLAY_DAY];
            if (!(value is long))
                return DateTime.MinValue;
            return BaseTable.ToDateTime((long)value).ToLocalTime().Date;
        }

        private static string ItemText(DataRow row)
        {
            string sSubject = row[InternalEvents.Fields.SUBJECT] as string ?? "";
            if (row[InternalEvents.Fields.ALL_DAY] is long && (long)row[InternalEvents.Fields.ALL_DAY] == 1)
                return sSubject;
            return BaseTable.ToDateTime((long)row[InternalEvents.Fields.START_TIME_UTC]).ToLocalTime().ToString("t") + " " + sSubject;
        }

        /// <summary>Reads the six weeks' events again and draws the month.</summary>
        public void RefreshList()
        {
            DateTime dtStart = GridStart;
            TextBlockMonth.Text = _Month.ToString("Y");
            ListBoxWing.Visibility = ShowWing ? Visibility.Visible : Visibility.Collapsed;

            _Records?.Dispose();
            _Records = EventListPage.LoadEventInstances(dtStart, dtStart.AddDays(42), null, CategoryFilterList, UserFilterIds, Prefs.Events.ShowCompleted);
            ILookup<DateTime, DataRow> byDay = (_Records == null ? new List<DataRow>() : _Records.Rows.Cast<DataRow>())
                .Where(r => Prefs.Events.ShowMonthlyWeeklyRecurring || !IsWeeklyRecurring(r))
                .ToLookup(DayOf);

            GridDayNames.Children.Clear();
            for (int i = 0; i < 7; i++)
                GridDayNames.Children.Add(new TextBlock() { Text = dtStart.AddDays(i).ToString("ddd"), HorizontalAlignment = HorizontalAlignment.Center });

            GridDays.Children.Clear();
            Brush brushBorder = (TryFindResource("ListSeparatorColorBrush") as Brush) ?? Brushes.LightGray;
            for (int i = 0; i < 42; i++)
            {
                DateTime dtDay = dtStart.AddDays(i);
                StackPanel panel = new StackPanel();
                panel.Children.Add(new TextBlock()
                {
                    Text = dtDay.Day.ToString(),
                    FontWeight = dtDay == DateTime.Today ? FontWeights.Bold : FontWeights.Normal,
                    Opacity = dtDay.Month == _Month.Month ? 1.0 : 0.5,
                });
                List<DataRow> rows = byDay[dtDay].ToList();
                if (Prefs.Events.ShowMonthlyData)
                {
                    foreach (DataRow row in rows)
                    {
                        TextBlock item = new TextBlock() { Text = ItemText(row), TextTrimming = TextTrimming.CharacterEllipsis, Tag = row, Cursor = Cursors.Hand };
                        item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
                        item.MouseMove += Item_MouseMove;
                        panel.Children.Add(item);
                    }
                }
                else if (rows.Count > 0)
                    panel.Children.Add(new TextBlock() { Text = rows.Count.ToString() });

                Border cell = new Border()
                {
                    BorderBrush = brushBorder,
                    BorderThickness = new Thickness(0.5),
                    Background = dtDay == _SelectedDay ? ((TryFindResource("ListSelectedBackgroundColorBrush") as Brush) ?? Brushes.AliceBlue) : Brushes.Transparent,
                    Child = panel,
                    Tag = dtDay,
                    AllowDrop = true,
                    ClipToBounds = true,
                };
                cell.MouseLeftButtonDown += Cell_MouseLeftButtonDown;
                cell.Drop += Cell_Drop;
                GridDays.Children.Add(cell);
            }

            ListBoxWing.ItemsSource = byDay[_SelectedDay.Date].Select(r => new WingItem() { Text = ItemText(r), Row = r }).ToList();

            if (IsReport)
            {
                UpdateLayout();
                IsReportReady = true;
                RaiseOnReportReady();
            }
        }

        private static bool IsWeeklyRecurring(DataRow row)
        {
            string sRule = row[InternalEvents.Fields.RRULE] as string;
            return !string.IsNullOrEmpty(sRule) && sRule.IndexOf("FREQ=WEEKLY", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        #region Mouse
        private DataRow _DragRow;
        private Point _DragStart;

        private void Cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DateTime dtDay = (DateTime)((FrameworkElement)sender).Tag;
            if (e.ClickCount >= 2)
            {
                EventDayWeekPage.ShowDayViewDialog(ParentWindow, dtDay);
                return;
            }
            if (dtDay != _SelectedDay)
            {
                _SelectedDay = dtDay;
                if (dtDay.Month != _Month.Month)
                    _Month = new DateTime(dtDay.Year, dtDay.Month, 1, 0, 0, 0, DateTimeKind.Local);
                RefreshList();
            }
        }

        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataRow row = ((FrameworkElement)sender).Tag as DataRow;
            if (e.ClickCount >= 2 && row != null)
            {
                e.Handled = true;
                OpenEvent(row);
                return;
            }
            _DragRow = row;
            _DragStart = e.GetPosition(this);
        }

        private void Item_MouseMove(object sender, MouseEventArgs e)
        {
            if (_DragRow == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(this) - _DragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            DataRow row = _DragRow;
            _DragRow = null;
            DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(DataRow), row), DragDropEffects.Move);
        }

        /// <summary>Moves the dropped event to the day; a timed event keeps its time of day.</summary>
        private void Cell_Drop(object sender, DragEventArgs e)
        {
            DataRow row = e.Data.GetData(typeof(DataRow)) as DataRow;
            if (row == null)
                return;
            e.Handled = true;
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            DateTime dtDay = (DateTime)((FrameworkElement)sender).Tag;
            if (dtDay == DayOf(row))
                return;
            bool bAllDay = row[InternalEvents.Fields.ALL_DAY] is long && (long)row[InternalEvents.Fields.ALL_DAY] == 1;
            DateTime dtStart = dtDay;
            if (!bAllDay)
                dtStart = dtDay.Add(BaseTable.ToDateTime((long)row[InternalEvents.Fields.START_TIME_UTC]).ToLocalTime().TimeOfDay);
            long lEventID = (long)row[InternalEvents.Fields.MASTER_ID];
            DBMonitorRefreshNextImmediately = true;
            long lMovedID = App.DB.MoveEvent(lEventID, (long)row[InternalEvents.Fields.ID], dtStart, bAllDay);
            App.DB.UpdateAlarms(BaseTable.RecordType.Event, lEventID, lMovedID);
            OnRecordChanged(BaseTable.RecordType.Event, lMovedID);
            RefreshList();
        }

        private void ListBoxWing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WingItem item = ListBoxWing.SelectedItem as WingItem;
            if (item != null)
                OpenEvent(item.Row);
        }

        private void OpenEvent(DataRow row)
        {
            DBMonitorRefreshNextImmediately = true;
            EventEditPage.Show(ParentWindow, (long)row[InternalEvents.Fields.MASTER_ID], (long)row[InternalEvents.Fields.ID]);
        }
        #endregion

        #region Top bar
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_TODAY);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_DATA);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_WINGS);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_WEEKLY_RECURRING);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_USER_FILTER);
            SetToggle(topBarHelper, TopBarHelper.TOPBAR_ID_SHOW_DATA, Prefs.Events.ShowMonthlyData);
            SetToggle(topBarHelper, TopBarHelper.TOPBAR_ID_SHOW_WINGS, ShowWing);
            SetToggle(topBarHelper, TopBarHelper.TOPBAR_ID_SHOW_WEEKLY_RECURRING, Prefs.Events.ShowMonthlyWeeklyRecurring);
        }

        private static void SetToggle(TopBarHelper topBarHelper, int iTopBarID, bool bShown)
        {
            TopBarToggleButtonOption option = topBarHelper.GetOption(iTopBarID) as TopBarToggleButtonOption;
            if (option != null)
                option.SelectedValue = bShown ? TopBarHelper.TOPBAR_TOGGLE_ID_SHOW : TopBarHelper.TOPBAR_TOGGLE_ID_HIDE;
        }

        private static bool IsToggleShown(TopBarOption item)
        {
            TopBarToggleButtonOption option = item as TopBarToggleButtonOption;
            return option != null && Equals(option.SelectedValue, TopBarHelper.TOPBAR_TOGGLE_ID_SHOW);
        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            base.OnTopBarOption(item);
            if (item == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_ADD:
                    if (IsUserReadOnly)
                    {
                        DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                        break;
                    }
                    // A new event starts on the chosen day, at the next full hour.
                    PageParameters parameters = new PageParameters();
                    parameters[PARAMETER_STARTTIME] = BaseTable.ToDateTime(_SelectedDay.Date.AddHours(Math.Min(23, DateTime.Now.Hour + 1)), true);
                    DBMonitorRefreshNextImmediately = true;
                    EventEditPage.Show(ParentWindow, 0, 0, parameters);
                    break;
                case TopBarHelper.TOPBAR_ID_TODAY:
                    ButtonToday_Click(this, null);
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_DATA:
                    Prefs.Events.ShowMonthlyData = IsToggleShown(item);
                    RefreshList();
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_WINGS:
                    if (IsFloating)
                        Prefs.Events.ShowMonthlyWingsFloating = IsToggleShown(item);
                    else
                        Prefs.Events.ShowMonthlyWings = IsToggleShown(item);
                    RefreshList();
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_WEEKLY_RECURRING:
                    Prefs.Events.ShowMonthlyWeeklyRecurring = IsToggleShown(item);
                    RefreshList();
                    break;
            }
        }

        protected override void OnReport()
        {
            ReportHelper.Show(new ReportHelper.ReportParameters() { Owner = ParentWindow, Option = ReportHelper.ReportOption.EventMonthView, StartTime = _Month, RecordType = PageRecordType, Scale = ReportScale });
        }
        #endregion

        #region Navigation and filters
        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            _Month = _Month.AddMonths(-1);
            RefreshList();
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            _Month = _Month.AddMonths(1);
            RefreshList();
        }

        private void ButtonToday_Click(object sender, RoutedEventArgs e)
        {
            _SelectedDay = DateTime.Today;
            _Month = new DateTime(_SelectedDay.Year, _SelectedDay.Month, 1, 0, 0, 0, DateTimeKind.Local);
            RefreshList();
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
            Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
        }

        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            Prefs.Events.UserFilter = UserFilterIds;
            RefreshList();
        }
        #endregion
    }
}
