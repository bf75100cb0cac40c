using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Objects;
using QuaviRex.Pages.CategoryPages;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.DashboardPages;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.ExpensePages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.OtherPages;
using QuaviRex.Pages.SettingPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaviRex.Pages
{
    /// <summary>
    /// The main window: the side navigation bar with an option for each main screen, the
    /// screen shown in its content frame, and the trial and update notices of AppDialog.
    /// </summary>
    public partial class MainWindow : AppDialog
    {
        private const string TAG = "MainWindow";

        /// <summary>
        /// Ids of the options; they are stored as LastMainViewID, so they keep their numbers
        /// (the same as the add-in's main page).
        /// </summary>
        public const long NAVBAR_ID_NONE = 0;
        public const long NAVBAR_ID_CONTACTS = 1;
        public const long NAVBAR_ID_CALENDAR_DAYVIEW = 2;
        public const long NAVBAR_ID_CALENDAR_WEEKVIEW = 3;
        public const long NAVBAR_ID_CALENDAR_MONTHVIEW = 4;
        public const long NAVBAR_ID_TASKS = 5;
        public const long NAVBAR_ID_MEMOS = 6;
        public const long NAVBAR_ID_DEALS = 7;
        public const long NAVBAR_ID_EXPENSE = 8;
        public const long NAVBAR_ID_HISTORY = 9;
        public const long NAVBAR_ID_CATEGORY = 10;
        public const long NAVBAR_ID_SETTINGS = 11;
        public const long NAVBAR_ID_SYNC = 12;
        public const long NAVBAR_ID_CALENDAR_DAYMULTIUSERVIEW = 13;
        public const long NAVBAR_ID_DASHBOARD = 14;
        public const long NAVBAR_ID_CALENDAR_YEARVIEW = 15;
        public const long NAVBAR_ID_SEARCH = 16;

        /// <summary>
        /// The settings page ShowMainWindow(Settings, 12) opens (asked for by the sync program).
        /// </summary>
        public const long SETTINGS_ID_SYNC = 12;

        private List<NavigationBarOption> NavBarItems;
        private List<NavigationBarOption> NavBarBottomItems;
        private SyncProgressNavigationBarOption SyncProgressOption;

        public MainWindow()
        {
            InitializeComponent();
            InitializeNavigationBar();

            EvalMessageChanged += (s, e) => NavigationBarControl.EvalMessage = EvalMessage;
            UpdateMessageChanged += (s, e) => NavigationBarControl.UpdateMessage = UpdateMessage;
        }

        #region Members used by other screens

        /// <summary>
        /// The screen shown in the content frame.
        /// </summary>
        public Page CurrentPage
        {
            get { return NavigationBarControl.ContentFrame != null ? NavigationBarControl.ContentFrame.Content as Page : null; }
        }

        public void ClearNavigationCache()
        {
            NavigationBarControl.ClearCache();
        }

        /// <summary>
        /// The right-click menu of the sync option: all profiles, or the source or the device
        /// profile alone, following the sync settings.
        /// </summary>
        public void UpdateSyncNowContextMenu()
        {
            if (SyncProgressOption == null)
                return;

            ContextMenu menu = new ContextMenu();
            menu.Items.Add(CreateMenuItem(App.GetString("SyncNow"), () => SyncHelper.SyncNow()));
            if (Prefs != null && Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)
                menu.Items.Add(CreateMenuItem(App.GetString("SyncSourceOnly"), () => SyncHelper.SyncNow(SyncHelper.ProfileType.Source)));
            if (Prefs != null && Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None)
                menu.Items.Add(CreateMenuItem(App.GetString("SyncDeviceOnly"), () => SyncHelper.SyncNow(SyncHelper.ProfileType.Device)));
            if (App.CurrentApp != null && App.CurrentApp.IsSyncing)
                menu.Items.Add(CreateMenuItem(App.GetString("CancelSync"), () => SyncHelper.CancelSync()));
            SyncProgressOption.Menu = menu;
        }

        /// <summary>
        /// Shows one of the main screens (App.ShowMainWindow); for Settings, lParam 12 opens the
        /// sync settings.
        /// </summary>
        public void ShowAppWindow(App.AppWindow window, long lParam = 0)
        {
            long lViewID = NAVBAR_ID_NONE;
            switch (window)
            {
                case App.AppWindow.Contacts: lViewID = NAVBAR_ID_CONTACTS; break;
                case App.AppWindow.Calendar: lViewID = NAVBAR_ID_CALENDAR_DAYVIEW; break;
                case App.AppWindow.CalendarWeek: lViewID = NAVBAR_ID_CALENDAR_WEEKVIEW; break;
                case App.AppWindow.CalendarMonth: lViewID = NAVBAR_ID_CALENDAR_MONTHVIEW; break;
                case App.AppWindow.Tasks: lViewID = NAVBAR_ID_TASKS; break;
                case App.AppWindow.Memos: lViewID = NAVBAR_ID_MEMOS; break;
                case App.AppWindow.Histories: lViewID = NAVBAR_ID_HISTORY; break;
                case App.AppWindow.Expenses: lViewID = NAVBAR_ID_EXPENSE; break;
                case App.AppWindow.Deals: lViewID = NAVBAR_ID_DEALS; break;
                case App.AppWindow.Categories: lViewID = NAVBAR_ID_CATEGORY; break;
                case App.AppWindow.Settings: lViewID = NAVBAR_ID_SETTINGS; break;
            }
            if (lViewID == NAVBAR_ID_NONE || GetNavigationBarOption(lViewID) == null)
                return;

            if (NavigationBarControl.SelectedViewID != lViewID)
                NavigationBarControl.SelectedViewID = lViewID;

            if (window == App.AppWindow.Settings && lParam == SETTINGS_ID_SYNC)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SettingsPage settings = CurrentPage as SettingsPage;
                    if (settings != null)
                        settings.SetViewPage(SyncSettingsPage.NAVIGATE_URI);
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        public override void OnRegistrationChanged()
        {
            base.OnRegistrationChanged();
            RebuildNavigationBar();
        }

        #endregion

        #region Navigation bar

        private ImageSource Image(string sKey)
        {
            return TryFindResource(sKey) as ImageSource;
        }

        private NavigationBarOption CreateOption(long lID, string sNameKey, string sImageKey, Uri uri, object navigationData = null)
        {
            return new NavigationBarOption(lID, App.GetString(sNameKey), Image(sImageKey), Image(sImageKey), uri, navigationData);
        }

        /// <summary>
        /// One option per main screen the edition and the settings turn on; Sync (when a profile
        /// is set) and Settings at the bottom.
        /// </summary>
        private void InitializeNavigationBar()
        {
            Log.d(TAG, "InitializeNavigationBar()");
            NavBarItems = new List<NavigationBarOption>();
            NavBarBottomItems = new List<NavigationBarOption>();

            if (Product.IsDashboardSupportedOrTrial && Prefs != null && Prefs.Dashboard.UseDashboard)
                NavBarItems.Add(CreateOption(NAVBAR_ID_DASHBOARD, "Dashboard", "ImageToday", DashboardPage.NAVIGATE_URI));
            NavBarItems.Add(CreateOption(NAVBAR_ID_CONTACTS, "Contacts", "ImageContacts", ContactListPage.NAVIGATE_URI));
            NavBarItems.Add(CreateOption(NAVBAR_ID_CALENDAR_DAYVIEW, "DayView", "ImageCalendarDay", EventDayWeekPage.NAVIGATE_URI_DAY, new PageParameters("dayWeekMode", 0L)));
            NavBarItems.Add(CreateOption(NAVBAR_ID_CALENDAR_DAYMULTIUSERVIEW, "DayMultiUserView", "ImageCalendarDay", EventMultiUserDayPage.NAVIGATE_URI));
            NavBarItems.Add(CreateOption(NAVBAR_ID_CALENDAR_WEEKVIEW, "WeekView", "ImageCalendarWeek", EventDayWeekPage.NAVIGATE_URI_WEEK, new PageParameters("dayWeekMode", 1L)));
            NavBarItems.Add(CreateOption(NAVBAR_ID_CALENDAR_MONTHVIEW, "MonthView", "ImageCalendarMonth", EventMonthPage.NAVIGATE_URI));
            NavBarItems.Add(CreateOption(NAVBAR_ID_CALENDAR_YEARVIEW, "YearView", "ImageCalendarList", EventYearPage.NAVIGATE_URI));
            NavBarItems.Add(CreateOption(NAVBAR_ID_TASKS, "Tasks", "ImageTasks", TaskListPage.NAVIGATE_URI));
            if (Prefs == null || Prefs.Memos.UseMemos)
                NavBarItems.Add(CreateOption(NAVBAR_ID_MEMOS, "Memos", "ImageMemos", MemoListPage.NAVIGATE_URI));
            if (Product.IncludeDeals && (Prefs == null || Prefs.Deals.UseDeals))
                NavBarItems.Add(CreateOption(NAVBAR_ID_DEALS, "Deals", "ImageDeals", DealListPage.NAVIGATE_URI));
            if (Product.IncludeExpenses && (Prefs == null || Prefs.Expenses.UseExpenses))
                NavBarItems.Add(CreateOption(NAVBAR_ID_EXPENSE, "Expense", "ImageExpense", ExpenseListPage.NAVIGATE_URI));
            if (Product.IncludeHistories && (Prefs == null || Prefs.Histories.UseHistories))
                NavBarItems.Add(CreateOption(NAVBAR_ID_HISTORY, "History", "ImageHistory", HistoryListPage.NAVIGATE_URI));
            if (Product.IncludeCategories)
                NavBarItems.Add(CreateOption(NAVBAR_ID_CATEGORY, "Categories", "ImageCategories", CategoryListPage.NAVIGATE_URI));
            NavBarItems.Add(CreateOption(NAVBAR_ID_SEARCH, "Search", "ImageSearch", SearchListPage.NAVIGATE_URI));
            VerifyMultiUserOption();
            NavBarItems.RemoveAll(option => !option.IsVisible);

            SyncProgressOption = null;
            if (Prefs != null && (Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None || Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None))
            {
                SyncProgressOption = new SyncProgressNavigationBarOption(NAVBAR_ID_SYNC, App.GetString("SyncNow"), Image("ImageSync"), null, null, App.CurrentApp != null ? App.CurrentApp.SyncSpinIcons : null);
                if (App.CurrentApp != null && App.CurrentApp.IsSyncing)
                    SyncProgressOption.Syncing = true;
                NavBarBottomItems.Add(SyncProgressOption);
                UpdateSyncNowContextMenu();
            }
            NavBarBottomItems.Add(CreateOption(NAVBAR_ID_SETTINGS, "Settings", "ImageSettings", SettingsPage.NAVIGATE_URI));

            NavigationBarControl.ItemsSource = NavBarItems;
            NavigationBarControl.BottomItemsSource = NavBarBottomItems;
            if (Product.IsNordeRix)
                NavigationBarControl.ShowSideBar = false;
            UpdateLoggedInUser();
        }

        /// <summary>
        /// Builds the options again (after a change of edition, settings or language), keeping
        /// the screen shown.
        /// </summary>
        private void RebuildNavigationBar()
        {
            long lSelectedViewID = NavigationBarControl.SelectedViewID;
            InitializeNavigationBar();
            if (lSelectedViewID != NAVBAR_ID_NONE && GetNavigationBarOption(lSelectedViewID) != null)
                NavigationBarControl.SelectedViewID = lSelectedViewID;
        }

        /// <summary>
        /// The day view of all users is offered in multi-user Pro with more than one user.
        /// </summary>
        private void VerifyMultiUserOption()
        {
            bool bVisible = Product.IsMultiUserSupported && App.CurrentUserID > 0 && App.DB != null && App.DB.IsOpen && App.DB.Users.GetRecordCount() > 1;
            NavigationBarOption option = GetNavigationBarOption(NAVBAR_ID_CALENDAR_DAYMULTIUSERVIEW);
            if (option != null)
                option.IsVisible = bVisible;
        }

        public NavigationBarOption GetNavigationBarOption(long lNavBarID)
        {
            foreach (NavigationBarOption option in NavBarItems)
            {
                if (option.ID == lNavBarID)
                    return option;
            }
            foreach (NavigationBarOption option in NavBarBottomItems)
            {
                if (option.ID == lNavBarID)
                    return option;
            }
            return null;
        }

        private void UpdateLoggedInUser()
        {
            bool bShowUser = App.IsLoggedIn && App.CurrentUserID > 0 && Product.IsMultiUserSupported && Prefs != null && Prefs.App.MultiUserEnabled;
            NavigationBarControl.LoggedInUser = bShowUser ? App.CurrentUserName : null;
        }

        private static MenuItem CreateMenuItem(string sHeader, Action action)
        {
            MenuItem item = new MenuItem();
            item.Header = sHeader;
            item.Click += (s, e) => action();
            return item;
        }

        /// <summary>
        /// The option holds the list page of its records; the layout last used (list, grid, or
        /// the contacts' list with details) picks the page opened. Sync is an action, not a view.
        /// </summary>
        private void NavigationBarControl_OptionSelected(object source, NavigationBar.OptionSelectedArgs e)
        {
            if (e.Option == null)
                return;

            Uri uri = e.Option.NavigationUri;
            if (uri != null)
            {
                if (uri.Equals(ContactListPage.NAVIGATE_URI))
                {
                    if (Prefs.Contacts.LastListView == BasePrefs.LastListViewOption.List)
                        e.NavigationUri = ContactListPage.NAVIGATE_URI;
                    else if (Prefs.Contacts.LastListView == BasePrefs.LastListViewOption.Grid)
                        e.NavigationUri = ContactDataGridPage.NAVIGATE_URI;
                    else
                        e.NavigationUri = ContactListDetailPage.NAVIGATE_URI;
                }
                else if (e.Option.ID == NAVBAR_ID_CALENDAR_DAYVIEW)
                {
                    if (Prefs.Events.LastListView == BasePrefs.LastListViewOption.List)
                        e.NavigationUri = EventListPage.NAVIGATE_URI;
                    else if (Prefs.Events.LastListView == BasePrefs.LastListViewOption.Grid)
                        e.NavigationUri = EventDataGridPage.NAVIGATE_URI;
                }
                else if (uri.Equals(TaskListPage.NAVIGATE_URI))
                {
                    e.NavigationUri = Prefs.Tasks.LastListView == BasePrefs.LastListViewOption.Grid ? TaskDataGridPage.NAVIGATE_URI : TaskListPage.NAVIGATE_URI;
                }
                else if (uri.Equals(MemoListPage.NAVIGATE_URI))
                {
                    e.NavigationUri = Prefs.Memos.LastListView == BasePrefs.LastListViewOption.Grid ? MemoDataGridPage.NAVIGATE_URI : MemoListPage.NAVIGATE_URI;
                }
                else if (uri.Equals(HistoryListPage.NAVIGATE_URI))
                {
                    e.NavigationUri = Prefs.Histories.LastListView == BasePrefs.LastListViewOption.Grid ? HistoryDataGridPage.NAVIGATE_URI : HistoryListPage.NAVIGATE_URI;
                }
                else if (uri.Equals(DealListPage.NAVIGATE_URI))
                {
                    e.NavigationUri = Prefs.Deals.LastListView == BasePrefs.LastListViewOption.Grid ? DealDataGridPage.NAVIGATE_URI : DealListPage.NAVIGATE_URI;
                }
                else if (uri.Equals(ExpenseListPage.NAVIGATE_URI))
                {
                    e.NavigationUri = Prefs.Expenses.LastListView == BasePrefs.LastListViewOption.Grid ? ExpenseDataGridPage.NAVIGATE_URI : ExpenseListPage.NAVIGATE_URI;
                }
            }

            if (e.Option.ID == NAVBAR_ID_SYNC)
            {
                NavigationBarControl.SelectedViewID = Prefs.App.LastMainViewID;
                SyncHelper.SyncNow();
                return;
            }
            Prefs.App.LastMainViewID = e.Option.ID;
        }

        private void NavigationBarControl_UpdateMessageClicked(object sender, RoutedEventArgs e)
        {
            DownloadUpdate();
        }

        private void NavigationBarControl_EvalMessageClicked(object sender, RoutedEventArgs e)
        {
            ShowRegistration();
        }

        #endregion

        #region Window events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "Window_Loaded()");
            App app = App.CurrentApp;
            if (app != null)
            {
                app.PropertyChanged += CurrentApp_PropertyChanged;
                app.DatabaseDecrypted += CurrentApp_DatabaseDecrypted;
                app.DatabaseEncryptionTimedOut += CurrentApp_DatabaseEncryptionTimedOut;
                app.DatabaseChanged += CurrentApp_DatabaseChanged;
                app.SyncProgressChanged += CurrentApp_SyncProgressChanged;
                app.DJOWMessageReceived += CurrentApp_DJOWMessageReceived;
                app.LoginCompleted += CurrentApp_LoginChanged;
                app.LogoutCompleted += CurrentApp_LoginChanged;
            }
            SubscribePreferences(true);
            ShowLastView();

            ShowSetupWizardIfNeeded();
        }

        private bool ShowingSetupWizard = false;

        /// <summary>
        /// The setup wizard opens once, on the first start with a database, after the login
        /// (as in the add-in).
        /// </summary>
        private void ShowSetupWizardIfNeeded()
        {
            if (ShowingSetupWizard || !App.IsLoggedIn || App.DB == null || !App.DB.IsOpen || Prefs == null || !Prefs.App.ShowSetupWizardOnLaunch)
                return;
            ShowingSetupWizard = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SetupWizard.SetupWizardDialog dialog = new SetupWizard.SetupWizardDialog();
                dialog.Owner = this;
                dialog.ShowDialog();
                Prefs.App.ShowSetupWizardOnLaunch = false;
                ShowingSetupWizard = false;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            App app = App.CurrentApp;
            if (app != null)
            {
                app.PropertyChanged -= CurrentApp_PropertyChanged;
                app.DatabaseDecrypted -= CurrentApp_DatabaseDecrypted;
                app.DatabaseEncryptionTimedOut -= CurrentApp_DatabaseEncryptionTimedOut;
                app.DatabaseChanged -= CurrentApp_DatabaseChanged;
                app.SyncProgressChanged -= CurrentApp_SyncProgressChanged;
                app.DJOWMessageReceived -= CurrentApp_DJOWMessageReceived;
                app.LoginCompleted -= CurrentApp_LoginChanged;
                app.LogoutCompleted -= CurrentApp_LoginChanged;
            }
            SubscribePreferences(false);
        }

        private void SubscribePreferences(bool bSubscribe)
        {
            if (Prefs == null)
                return;
            Prefs.Histories.OnPreferenceChanged -= Prefs_OnPreferenceChanged;
            Prefs.Sync.OnPreferenceChanged -= Prefs_OnPreferenceChanged;
            Prefs.Memos.OnPreferenceChanged -= Prefs_OnPreferenceChanged;
            Prefs.Deals.OnPreferenceChanged -= Prefs_OnPreferenceChanged;
            Prefs.Expenses.OnPreferenceChanged -= Prefs_OnPreferenceChanged;
            Prefs.Dashboard.OnPreferenceChanged -= Prefs_OnPreferenceChanged;
            if (!bSubscribe)
                return;
            Prefs.Histories.OnPreferenceChanged += Prefs_OnPreferenceChanged;
            Prefs.Sync.OnPreferenceChanged += Prefs_OnPreferenceChanged;
            Prefs.Memos.OnPreferenceChanged += Prefs_OnPreferenceChanged;
            Prefs.Deals.OnPreferenceChanged += Prefs_OnPreferenceChanged;
            Prefs.Expenses.OnPreferenceChanged += Prefs_OnPreferenceChanged;
            Prefs.Dashboard.OnPreferenceChanged += Prefs_OnPreferenceChanged;
        }

        /// <summary>
        /// The screen of the last session, else the contacts, once the database is open and a
        /// user is logged in.
        /// </summary>
        private void ShowLastView()
        {
            if (App.DB == null || !App.DB.IsOpen || Prefs == null || !App.IsLoggedIn)
                return;
            long lViewID = Prefs.App.LastMainViewID;
            if (lViewID == NAVBAR_ID_NONE || lViewID == NAVBAR_ID_SYNC || GetNavigationBarOption(lViewID) == null)
                lViewID = NAVBAR_ID_CONTACTS;
            NavigationBarControl.SelectedViewID = lViewID;
        }

        private void Prefs_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            if (e.Name.StartsWith("sync", StringComparison.InvariantCultureIgnoreCase))
                UpdateSyncNowContextMenu();
            if (e.Name.StartsWith("use", StringComparison.InvariantCultureIgnoreCase) ||
                e.Name.Equals("syncSourceProfile") || e.Name.Equals("syncDeviceProfile"))
            {
                RebuildNavigationBar();
            }
        }

        private void CurrentApp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "Language", StringComparison.InvariantCultureIgnoreCase))
                RebuildNavigationBar();
            else if (string.Equals(e.PropertyName, "IsSyncing", StringComparison.InvariantCultureIgnoreCase))
                UpdateSyncNowContextMenu();
        }

        private void CurrentApp_DatabaseDecrypted(object sender, RoutedEventArgs e)
        {
            SubscribePreferences(true);
            RebuildNavigationBar();
            ShowLastView();
        }

        private void CurrentApp_DatabaseEncryptionTimedOut(object sender, RoutedEventArgs e)
        {
            NavigationBarControl.ClearSelection();
        }

        private void CurrentApp_DatabaseChanged(object source, App.DatabaseChangedArgs e)
        {
            SubscribePreferences(true);
            RebuildNavigationBar();
            if (NavigationBarControl.SelectedViewID == NAVBAR_ID_NONE)
                ShowLastView();
        }

        /// <summary>
        /// The screens hold the records of the user before: they are made again for the one
        /// logged in (and none is shown while no one is).
        /// </summary>
        private void CurrentApp_LoginChanged(object sender, EventArgs e)
        {
            NavigationBarControl.ClearSelection();
            NavigationBarControl.ClearCache();
            RebuildNavigationBar();
            ShowLastView();
            ShowSetupWizardIfNeeded();
        }

        private void CurrentApp_DJOWMessageReceived(object source, App.DJOWMessageReceivedArgs e)
        {
            if (SyncProgressOption == null)
                return;
            if (e.Message == App.DJOWMessage.SyncStart)
            {
                SyncProgressOption.Syncing = true;
                SyncProgressOption.SyncProgressText = App.GetString("Synchronizing");
                SyncProgressOption.SyncProgressPercent = 0;
            }
            else if (e.Message == App.DJOWMessage.SyncEnd)
            {
                SyncProgressOption.Syncing = false;
                SyncProgressOption.SyncProgressPercent = 100;
            }
        }

        private void CurrentApp_SyncProgressChanged(object source, App.SyncProgressChangedArgs e)
        {
            if (SyncProgressOption == null)
                return;
            if (!string.IsNullOrEmpty(e.Text))
                SyncProgressOption.SyncProgressText = e.Text;
            if (e.Percent >= 0)
                SyncProgressOption.SyncProgressPercent = e.Percent;
        }

        /// <summary>
        /// Ctrl+wheel and Ctrl+plus/minus zoom the screen shown, Ctrl+0 resets it.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && CurrentPage is BasePage)
                ((BasePage)CurrentPage).ChangeZoom(e.Delta > 0);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 || !(CurrentPage is BasePage))
                return;
            BasePage page = (BasePage)CurrentPage;
            if (e.Key == Key.D0)
                page.ResetZoom();
            else if (e.Key == Key.OemPlus || e.Key == Key.Add)
                page.ChangeZoom(true);
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                page.ChangeZoom(false);
        }

        #endregion
    }
}
