/*
 * Lets the user pin six kinds of floating windows (contacts, day, week, month, tasks, memos) and
 * keeps their stored records and open windows in step with six bindable flags. Each Pinned* setter
 * raises a change notification and then calls OnPinnedChanged, which reruns all six per-kind
 * handlers. Each handler finds the stored FloatingWindowHelper record, creates one when the kind
 * is pinned but has none, sets its Enabled flag, saves it, and opens or closes the window through
 * SetupPinnedWindow unless ShowWindowsOnPinChange is false. OnLoaded seeds the flags from which
 * windows are open, and Show All lays windows out on the monitor before opening them.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Windows;

namespace QuaviRex.Pages.SettingPages
{

    /// <summary>
    /// Interaction logic for PinnedSettingsPage.xaml
    /// </summary>
    public partial class PinnedSettingsPage : BaseSettingsPage
    {
        /// <summary>
        /// Tag passed to Log.d by the button handlers.
        /// </summary>
        private const string TAG = "PinnedSettingsPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/PinnedSettingsPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        /// <summary>
        /// This page supplies no top bar control to the base page.
        /// </summary>
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("SettingsPinnedWindows"); } }

        /// <summary>
        /// Backing fields for the six flags. OnLoaded writes them directly, so loading the page
        /// does not trigger OnPinnedChanged and change no windows.
        /// </summary>
        private bool _PinnedContacts;
        private bool _PinnedDay;
        private bool _PinnedWeek;
        private bool _PinnedMonth;
        private bool _PinnedTask;
        private bool _PinnedMemo;

        /// <summary>
        /// Every setter runs OnPinnedChanged, which reprocesses all six kinds, not just the one
        /// changed. Setting one flag therefore also re-saves and re-syncs the other five records
        /// from their current flag values.
        /// </summary>
        public bool PinnedContacts { get { return this._PinnedContacts; } set { this._PinnedContacts = value; OnPropertyChanged("PinnedContacts"); OnPinnedChanged(); } }
        public bool PinnedDay { get { return this._PinnedDay; } set { this._PinnedDay = value; OnPropertyChanged("PinnedDay"); OnPinnedChanged(); } }
        public bool PinnedWeek { get { return this._PinnedWeek; } set { this._PinnedWeek = value; OnPropertyChanged("PinnedWeek"); OnPinnedChanged(); } }
        public bool PinnedMonth { get { return this._PinnedMonth; } set { this._PinnedMonth = value; OnPropertyChanged("PinnedMonth"); OnPinnedChanged(); } }
        public bool PinnedTask { get { return this._PinnedTask; } set { this._PinnedTask = value; OnPropertyChanged("PinnedTask"); OnPinnedChanged(); } }
        public bool PinnedMemo { get { return this._PinnedMemo; } set { this._PinnedMemo = value; OnPropertyChanged("PinnedMemo"); OnPinnedChanged(); } }

        /// <summary>
        /// When false, the per-kind handlers still create, enable and save records but do not open
        /// or close any window. ButtonShowAll_Click turns it off while setting the flags and on
        /// again before opening windows itself.
        /// </summary>
        private bool ShowWindowsOnPinChange = true;

        public PinnedSettingsPage()
        {
            InitializeComponent();

            // The page is its own binding source, so the Pinned* and LaunchOnStartup properties
            // are what the XAML binds to.
            this.DataContext = this;
        }

        private void OnPinnedChanged()
        {
            // The stored record list is fetched once here and the same list is handed to all six
            // handlers for their lookups.
            List<FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;

            OnPinnedChangedContacts(listFloatingWindows);
            OnPinnedChangedDay(listFloatingWindows);
            OnPinnedChangedWeek(listFloatingWindows);
            OnPinnedChangedMonth(listFloatingWindows);
            OnPinnedChangedTask(listFloatingWindows);
            OnPinnedChangedMemo(listFloatingWindows);
        }

        /// <summary>
        /// Syncs the contacts record with PinnedContacts. The list-page record is searched first
        /// and the data-grid record is the fallback, so either counts as the contacts window. A new
        /// record, though, is always built for the list page.
        /// </summary>
        private void OnPinnedChangedContacts(List<FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, ContactListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, ContactDataGridPage.NAVIGATE_URI, null, 1);
            // A record is only created when the kind is pinned and none exists. When unpinned with
            // no record, floatingWindow stays null, the Enabled step is skipped, and
            // SetupPinnedWindow does nothing.
            if (PinnedContacts && floatingWindow == null)
                floatingWindow = CreatePinnedContacts();
            // An existing record is kept and only its Enabled flag changes, so its ID and stored
            // size survive unpinning and re-pinning.
            if (floatingWindow != null)
                floatingWindow.Enabled = PinnedContacts;
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            // With the flag on, an enabled record's window is opened if not already open, and a
            // disabled record's open window is closed.
            if (ShowWindowsOnPinChange == true)
            {
                SetupPinnedWindow(floatingWindow);
            }
        }

        /// <summary>
        /// Syncs the day record with PinnedDay. Three records are tried in order: the day/week page
        /// with dayWeekMode 0, then the event list page, then the event data-grid page. The first
        /// match is used; a new one is always the day/week page in mode 0.
        /// </summary>
        private void OnPinnedChangedDay(List<FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDayWeekPage.NAVIGATE_URI, new PageParameters("dayWeekMode", 0L), 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDataGridPage.NAVIGATE_URI, null, 1);
            if (PinnedDay && floatingWindow == null)
                floatingWindow = CreatePinnedDay();
            if (floatingWindow != null)
                floatingWindow.Enabled = PinnedDay;
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            if (ShowWindowsOnPinChange == true)
            {
                SetupPinnedWindow(floatingWindow);
            }
        }

        /// <summary>
        /// Syncs the week record with PinnedWeek. It shares the day/week page URI with the day
        /// record and is told apart only by dayWeekMode 1, and it has no fallback pages.
        /// </summary>
        private void OnPinnedChangedWeek(List<FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDayWeekPage.NAVIGATE_URI, new PageParameters("dayWeekMode", 1L), 1);
            if (PinnedWeek && floatingWindow == null)
                floatingWindow = CreatePinnedWeek();
            if (floatingWindow != null)
                floatingWindow.Enabled = PinnedWeek;
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            if (ShowWindowsOnPinChange == true)
            {
                SetupPinnedWindow(floatingWindow);
            }
        }

        /// <summary>
        /// Syncs the month record with PinnedMonth; only the month page URI is looked up.
        /// </summary>
        private void OnPinnedChangedMonth(List<FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventMonthPage.NAVIGATE_URI, null, 1);
            if (PinnedMonth && floatingWindow == null)
                floatingWindow = CreatePinnedMonth();
            if (floatingWindow != null)
                floatingWindow.Enabled = PinnedMonth;
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            if (ShowWindowsOnPinChange == true)
            {
                SetupPinnedWindow(floatingWindow);
            }
        }

        /// <summary>
        /// Syncs the tasks record with PinnedTask, trying the task list page before the task
        /// data-grid page.
        /// </summary>
        private void OnPinnedChangedTask(List<FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, TaskListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, TaskDataGridPage.NAVIGATE_URI, null, 1);
            if (PinnedTask && floatingWindow == null)
                floatingWindow = CreatePinnedTask();
            if (floatingWindow != null)
                floatingWindow.Enabled = PinnedTask;
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            if (ShowWindowsOnPinChange == true)
            {
                SetupPinnedWindow(floatingWindow);
            }
        }

        /// <summary>
        /// Syncs the memos record with PinnedMemo, trying the memo list page before the memo
        /// data-grid page.
        /// </summary>
        private void OnPinnedChangedMemo(List<FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, MemoListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, MemoDataGridPage.NAVIGATE_URI, null, 1);
            if (PinnedMemo && floatingWindow == null)
                floatingWindow = CreatePinnedMemo();
            if (floatingWindow != null)
                floatingWindow.Enabled = PinnedMemo;
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            if (ShowWindowsOnPinChange == true)
            {
                SetupPinnedWindow(floatingWindow);
            }
        }

        /// <summary>
        /// Builds a new enabled contacts record for the list page with a fresh ID, empty
        /// parameters, the list page's default float size and the compact title bar. The record is
        /// only stored when the caller passes it to SetFloatingWindowInfo.
        /// </summary>
        private FloatingWindowHelper CreatePinnedContacts()
        {
            FloatingWindowHelper floatingWindow = new FloatingWindowHelper();

            floatingWindow.ID = Guid.NewGuid();
            floatingWindow.PageDisplayName = App.GetString("DejaContacts");
            floatingWindow.PageUri = ContactListPage.NAVIGATE_URI;
            floatingWindow.Parameters = new PageParameters();
            // The size name comes from the page URI, so the record is tied to that URI's saved
            // size entry.
            floatingWindow.WindowSizeName = GetFloatWindowSizeName(floatingWindow.PageUri);
            floatingWindow.WindowSize = new Rect(BaseListPage.GetFloatDefaultSizeStatic());
            floatingWindow.TitleBarMiniMode = true;
            floatingWindow.Enabled = true;

            return floatingWindow;
        }

        /// <summary>
        /// Builds the day record: the day/week page in dayWeekMode 0. Its size name and default
        /// size are both asked for with 1, while CreatePinnedWeek uses 7. The dayWeekMode value
        /// here must match the one OnPinnedChangedDay and SetupPositions look up, or the record
        /// would not be found again.
        /// </summary>
        private FloatingWindowHelper CreatePinnedDay()
        {
            FloatingWindowHelper floatingWindow = new FloatingWindowHelper();

            floatingWindow.ID = Guid.NewGuid();
            floatingWindow.PageDisplayName = App.GetString("DejaCalendar");
            floatingWindow.PageUri = EventDayWeekPage.NAVIGATE_URI;
            floatingWindow.Parameters = new PageParameters("dayWeekMode", 0L);
            floatingWindow.WindowSizeName = EventDayWeekPage.GetFloatWindowSizeName(floatingWindow.PageUri, 1);
            floatingWindow.WindowSize = new Rect(EventDayWeekPage.GetFloatDefaultSizeStatic(1));
            floatingWindow.TitleBarMiniMode = true;
            floatingWindow.Enabled = true;

            return floatingWindow;
        }

        /// <summary>
        /// Builds the week record: the same page as the day record, with dayWeekMode 1 and size
        /// lookups made with 7. Both differences keep its record and size entry apart from the day
        /// record.
        /// </summary>
        private FloatingWindowHelper CreatePinnedWeek()
        {
            FloatingWindowHelper floatingWindow = new FloatingWindowHelper();

            floatingWindow.ID = Guid.NewGuid();
            floatingWindow.PageDisplayName = App.GetString("DejaCalendar");
            floatingWindow.PageUri = EventDayWeekPage.NAVIGATE_URI;
            floatingWindow.Parameters = new PageParameters("dayWeekMode", 1L);
            floatingWindow.WindowSizeName = EventDayWeekPage.GetFloatWindowSizeName(floatingWindow.PageUri, 7);
            floatingWindow.WindowSize = new Rect(EventDayWeekPage.GetFloatDefaultSizeStatic(7));
            floatingWindow.TitleBarMiniMode = true;
            floatingWindow.Enabled = true;

            return floatingWindow;
        }

        /// <summary>
        /// Builds the month record; unlike the list-style records, its default size comes from
        /// EventMonthPage rather than BaseListPage.
        /// </summary>
        private FloatingWindowHelper CreatePinnedMonth()
        {
            FloatingWindowHelper floatingWindow = new FloatingWindowHelper();

            floatingWindow.ID = Guid.NewGuid();
            floatingWindow.PageDisplayName = App.GetString("DejaCalendar");
            floatingWindow.PageUri = EventMonthPage.NAVIGATE_URI;
            floatingWindow.Parameters = new PageParameters();
            floatingWindow.WindowSizeName = GetFloatWindowSizeName(floatingWindow.PageUri);
            floatingWindow.WindowSize = new Rect(EventMonthPage.GetFloatDefaultSizeStatic());
            floatingWindow.TitleBarMiniMode = true;
            floatingWindow.Enabled = true;

            return floatingWindow;
        }

        /// <summary>
        /// Builds the tasks record for the task list page with the list page's default size.
        /// </summary>
        private FloatingWindowHelper CreatePinnedTask()
        {
            FloatingWindowHelper floatingWindow = new FloatingWindowHelper();

            floatingWindow.ID = Guid.NewGuid();
            floatingWindow.PageDisplayName = App.GetString("DejaTasks");
            floatingWindow.PageUri = TaskListPage.NAVIGATE_URI;
            floatingWindow.Parameters = new PageParameters();
            floatingWindow.WindowSizeName = GetFloatWindowSizeName(floatingWindow.PageUri);
            floatingWindow.WindowSize = new Rect(BaseListPage.GetFloatDefaultSizeStatic());
            floatingWindow.TitleBarMiniMode = true;
            floatingWindow.Enabled = true;

            return floatingWindow;
        }

        /// <summary>
        /// Builds the memos record for the memo list page with the list page's default size.
        /// </summary>
        private FloatingWindowHelper CreatePinnedMemo()
        {
            FloatingWindowHelper floatingWindow = new FloatingWindowHelper();

            floatingWindow.ID = Guid.NewGuid();
            floatingWindow.PageDisplayName = App.GetString("DejaMemos");
            floatingWindow.PageUri = MemoListPage.NAVIGATE_URI;
            floatingWindow.Parameters = new PageParameters();
            floatingWindow.WindowSizeName = GetFloatWindowSizeName(floatingWindow.PageUri);
            floatingWindow.WindowSize = new Rect(BaseListPage.GetFloatDefaultSizeStatic());
            floatingWindow.TitleBarMiniMode = true;
            floatingWindow.Enabled = true;

            return floatingWindow;
        }

        /// <summary>
        /// Opens or closes the window for one record to match its Enabled flag. A null record is
        /// ignored. An enabled record opens a window only when none is open, so repeated calls do
        /// not duplicate it. A disabled record is closed by its ID only when it is open.
        /// </summary>
        private void SetupPinnedWindow(FloatingWindowHelper floatingWindow)
        {
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled == true)
                {
                    if (App.IsFloatingWindowOpen(floatingWindow) == false)
                        BasePage.CreateFloatingDialog(floatingWindow);
                }
                else if (floatingWindow.Enabled == false && App.IsFloatingWindowOpen(floatingWindow) == true)
                {
                    App.CurrentApp.ClosePinned(floatingWindow.ID);
                }
            }
        }

        private void ButtonShowAll_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ShowAll()");

            // Window opening is suppressed while the six flags are set, because each setter reruns
            // all six handlers and windows would otherwise open at their old or default positions
            // before SetupPositions places them.
            ShowWindowsOnPinChange = false;
            // Existing pinned windows are hidden and saved sizes cleared first, so every window is
            // reopened from its record after the layout below.
            App.CurrentApp.HidePinned(true);
            Prefs.App.ClearWindowSizes();
            // After these six setters every kind has an enabled record, with any missing ones
            // newly created, but no window has been opened yet.
            PinnedContacts = true;
            PinnedDay = true;
            PinnedWeek = true;
            PinnedMonth = true;
            PinnedTask = true;
            PinnedMemo = true;
            ShowWindowsOnPinChange = true;
            // Placement runs only after all records exist and are enabled, since SetupPositions
            // skips records that are missing or disabled.
            SetupPositions();

            //  You've gotta do this again to update open windows with new settings
            foreach (var pinnedWindow in Prefs.App.FloatingWindowInfos)
            {
                // Opens each enabled record not already open. Records that are not enabled are
                // closed if open or otherwise left alone.
                SetupPinnedWindow(pinnedWindow);
            }
        }

        /// <summary>
        /// ShowWindowsOnPinChange is true here, so each setter disables its record and closes that
        /// window if open. The records themselves are kept for later re-pinning.
        /// </summary>
        private void ButtonHideAll_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "HideAll()");

            PinnedContacts = false;
            PinnedDay = false;
            PinnedWeek = false;
            PinnedMonth = false;
            PinnedTask = false;
            PinnedMemo = false;
        }

        /// <summary>
        /// Unpins all six kinds, closing their windows through the setters, then hides pinned
        /// windows, deletes every stored record and saved size, and resets the day view list width
        /// to 0 before telling the user.
        /// </summary>
        private void ButtonClearSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ClearSettings()");

            PinnedContacts = false;
            PinnedDay = false;
            PinnedWeek = false;
            PinnedMonth = false;
            PinnedTask = false;
            PinnedMemo = false;

            App.CurrentApp.HidePinned(true);
            Prefs.App.ClearFloatingWindowInfos();
            Prefs.App.ClearWindowSizes();
            Prefs.Events.DayViewListWidth = 0;

            DialogPrompt.Show(App.GetString("PinnedWindowsCleared"), DialogPrompt.PromptType.OK);
        }

        /// <summary>
        /// Places enabled records at origin 0,0 on the monitor of the parent window. The monitor
        /// rectangle is split into a top band r1 and a bottom band r2 with 5-unit margins. Each
        /// band is filled from right to left, with each placed window shrinking the band's free
        /// width by its width plus 5. The top band takes month then day; the bottom band takes
        /// tasks, contacts, memos, then week.
        /// </summary>
        private void SetupPositions()
        {
            List<FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;
            FloatingWindowHelper floatingWindow = null;
            Rect rectWindow = Rect.Empty;
            Rect r1 = Rect.Empty, r2 = Rect.Empty;
            Rect rDay = Rect.Empty;
            Rect rNoteDates = Rect.Empty;
            double dSideMargin = 5, dTopBottomMargin = 5;

            MonitorHelper.GetMonitorSizeForWindow(ParentWindow, out rectWindow);
            // For a monitor at 0,0 sized 1920 by 1080: r1 is x 5, y 5, width 1910, height 535.
            r1 = new Rect(rectWindow.X + dSideMargin, rectWindow.Y + dTopBottomMargin, rectWindow.Width - dSideMargin * 2, (rectWindow.Height / 2) - dTopBottomMargin);
            // Continuing the example: r2 starts at y 545 (r1 bottom 540 plus 5) and is 1080 minus
            // 535 minus 15, i.e. 530 high, ending at 1075.
            r2 = new Rect(rectWindow.X + dSideMargin, r1.Bottom + dTopBottomMargin, rectWindow.Width - dSideMargin * 2, rectWindow.Height - r1.Height - dTopBottomMargin * 3);

            rDay = r1;
            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventMonthPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
            {
                // Only an enabled record at origin 0,0 is placed. Any other left or top value is
                // kept as stored, and that window takes no space from the band.
                if (floatingWindow.Enabled == true && floatingWindow.WindowSize.Left == 0 && floatingWindow.WindowSize.Top == 0)
                {
                    // Right-aligns the window in the free part of the band at the band's full
                    // height, keeping its own width. A 600-wide month window in the example band
                    // becomes x 1315, y 5, width 600, height 535.
                    floatingWindow.WindowSize = new Rect(
                        rDay.Right - floatingWindow.WindowSize.Width,
                        rDay.Y,
                        floatingWindow.WindowSize.Width,
                        rDay.Height);
                    // The placed rectangle is then clamped to the band; see VerifySize for a case
                    // where it shifts.
                    floatingWindow.WindowSize = VerifySize(floatingWindow.WindowSize, rDay);
                    Prefs.App.SetFloatingWindowInfo(floatingWindow);

                    // The example's month window takes 605 off the band, leaving x 5, width 1305,
                    // so the next window is right-aligned at 1310.
                    rDay = ReduceWidth(rDay, floatingWindow.WindowSize.Width + dSideMargin);
                }
            }
            // The day record is matched only by dayWeekMode 0, so a day record stored on the event
            // list or data-grid page is not placed here.
            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDayWeekPage.NAVIGATE_URI, new PageParameters("dayWeekMode", 0L), 1);
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled == true && floatingWindow.WindowSize.Left == 0 && floatingWindow.WindowSize.Top == 0)
                {
                    floatingWindow.WindowSize = new Rect(
                        rDay.Right - floatingWindow.WindowSize.Width,
                        rDay.Y,
                        floatingWindow.WindowSize.Width,
                        rDay.Height);
                    floatingWindow.WindowSize = VerifySize(floatingWindow.WindowSize, rDay);
                    Prefs.App.SetFloatingWindowInfo(floatingWindow);

                    rDay = ReduceWidth(rDay, floatingWindow.WindowSize.Width + dSideMargin);
                }
            }

            // The bottom band starts fresh from r2, independent of how much of the top band was
            // used.
            rNoteDates = r2;
            // Only the task list page record is placed; a task data-grid record is not looked up
            // here.
            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, TaskListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled == true && floatingWindow.WindowSize.Left == 0 && floatingWindow.WindowSize.Top == 0)
                {
                    floatingWindow.WindowSize = new Rect(
                        rNoteDates.Right - floatingWindow.WindowSize.Width,
                        rNoteDates.Y,
                        floatingWindow.WindowSize.Width,
                        rNoteDates.Height);
                    floatingWindow.WindowSize = VerifySize(floatingWindow.WindowSize, rNoteDates);
                    Prefs.App.SetFloatingWindowInfo(floatingWindow);

                    rNoteDates = ReduceWidth(rNoteDates, floatingWindow.WindowSize.Width + dSideMargin);
                }
            }

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, ContactListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled == true && floatingWindow.WindowSize.Left == 0 && floatingWindow.WindowSize.Top == 0)
                {
                    floatingWindow.WindowSize = new Rect(
                        rNoteDates.Right - floatingWindow.WindowSize.Width,
                        rNoteDates.Y,
                        floatingWindow.WindowSize.Width,
                        rNoteDates.Height);
                    floatingWindow.WindowSize = VerifySize(floatingWindow.WindowSize, rNoteDates);
                    Prefs.App.SetFloatingWindowInfo(floatingWindow);

                    rNoteDates = ReduceWidth(rNoteDates, floatingWindow.WindowSize.Width + dSideMargin);
                }
            }
            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, MemoListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled == true && floatingWindow.WindowSize.Left == 0 && floatingWindow.WindowSize.Top == 0)
                {
                    floatingWindow.WindowSize = new Rect(
                        rNoteDates.Right - floatingWindow.WindowSize.Width,
                        rNoteDates.Y,
                        floatingWindow.WindowSize.Width,
                        rNoteDates.Height);
                    floatingWindow.WindowSize = VerifySize(floatingWindow.WindowSize, rNoteDates);
                    Prefs.App.SetFloatingWindowInfo(floatingWindow);

                    rNoteDates = ReduceWidth(rNoteDates, floatingWindow.WindowSize.Width + dSideMargin);
                }
            }
            // The week window is placed last, so it gets whatever width the three bottom-band
            // windows before it left.
            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDayWeekPage.NAVIGATE_URI, new PageParameters("dayWeekMode", 1L), 1);
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled == true && floatingWindow.WindowSize.Left == 0 && floatingWindow.WindowSize.Top == 0)
                {
                    floatingWindow.WindowSize = new Rect(
                        rNoteDates.Right - floatingWindow.WindowSize.Width,
                        rNoteDates.Y,
                        floatingWindow.WindowSize.Width,
                        rNoteDates.Height);
                    floatingWindow.WindowSize = VerifySize(floatingWindow.WindowSize, rNoteDates);
                    Prefs.App.SetFloatingWindowInfo(floatingWindow);

                    rNoteDates = ReduceWidth(rNoteDates, floatingWindow.WindowSize.Width + dSideMargin);
                }
            }
        }

        /// <summary>
        /// Keeps a rectangle within an area. When the test below is true, left and top are raised
        /// to at least the area's, and width and height are cut to at most the area's. For example,
        /// a 600-wide window right-aligned in a band at x 5 of width 300 starts at x minus 295 and
        /// becomes x 5, width 300.
        /// </summary>
        private Rect VerifySize(Rect rectFloatingWindow, Rect rectArea)
        {
            // A window exactly filling the area (same left, right, top and bottom) fails every
            // test and is returned unchanged.
            if (rectFloatingWindow.Left < rectArea.Left || rectFloatingWindow.Right > rectArea.Right ||
                rectFloatingWindow.Bottom < rectArea.Bottom || rectFloatingWindow.Top > rectArea.Top)
            {
                rectFloatingWindow = new Rect(
                    Math.Max(rectFloatingWindow.Left, rectArea.Left),
                    Math.Max(rectFloatingWindow.Top, rectArea.Top),
                    Math.Min(rectFloatingWindow.Width, rectArea.Width),
                    Math.Min(rectFloatingWindow.Height, rectArea.Height));
            }

            return rectFloatingWindow;
        }

        /// <summary>
        /// Returns the rectangle with its left edge kept and its width reduced, clamped at 0. A
        /// band of width 300 reduced by 605 gives width 0, after which later windows in that band
        /// are clamped to zero width by VerifySize.
        /// </summary>
        private Rect ReduceWidth(Rect rect, double dWidth)
        {
            return new Rect(
                rect.Left,
                rect.Top,
                Math.Max(rect.Width - dWidth, 0),
                rect.Height);
        }

        /// <summary>
        /// Reads true when either the app is set to launch on startup or pinned windows are set to
        /// show on boot. Writing stores only the boot preference and then asks App to update the
        /// startup setting.
        /// </summary>
        public bool LaunchOnStartup { get { return App.LaunchOnStartup || Prefs.App.PinnedShowOnBootup; } set { Prefs.App.PinnedShowOnBootup = value; App.UpdateLaunchOnStartup(); } }

        /// <summary>
        /// Sets each flag to whether that kind's stored window is open now, using the same lookup
        /// order as the per-kind handlers. A kind with no record keeps its current field value,
        /// which is false on a new page.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            List<FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;
            FloatingWindowHelper floatingWindow = null;

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, ContactListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, ContactDataGridPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
                _PinnedContacts = App.IsFloatingWindowOpen(floatingWindow);

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDayWeekPage.NAVIGATE_URI, new PageParameters("dayWeekMode", 0L), 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDataGridPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
                _PinnedDay = App.IsFloatingWindowOpen(floatingWindow);

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventDayWeekPage.NAVIGATE_URI, new PageParameters("dayWeekMode", 1L), 1);
            if (floatingWindow != null)
                _PinnedWeek = App.IsFloatingWindowOpen(floatingWindow);

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, EventMonthPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
                _PinnedMonth = App.IsFloatingWindowOpen(floatingWindow);

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, TaskListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, TaskDataGridPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
                _PinnedTask = App.IsFloatingWindowOpen(floatingWindow);

            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, MemoListPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
                floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, MemoDataGridPage.NAVIGATE_URI, null, 1);
            if (floatingWindow != null)
                _PinnedMemo = App.IsFloatingWindowOpen(floatingWindow);

            // A null property name tells WPF bindings that all properties changed, refreshing
            // every checkbox in one notification after the direct field writes.
            OnPropertyChanged(null);
        }

        private void ButtonMemorize_Click(object sender, RoutedEventArgs e)
        {
            // Hands saving the current state of the floating windows to App; this page keeps no
            // state of its own for it.
            App.MemorizeFloatingWindows();
        }
    }
}
