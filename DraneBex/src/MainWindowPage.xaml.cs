/*
 * Hosts the main window's navigation bar and background, and sends side-bar selections to list,
 * grid or calendar pages chosen by saved layout preferences. The constructor resolves the
 * background image, builds the option lists and wires the commands. Page_Loaded then subscribes to
 * app, preference, database and sync events, and Page_Unloaded removes most of them again.
 * Page_Loaded also starts one-shot timers whose thread-pool callbacks post the expiration,
 * setup-wizard and decryption prompts back to the UI thread. Preference and database events
 * rebuild the bar or the background, sync messages drive the progress option, and data dropped on
 * list pages is relayed through this page's converter event.
 */
using QuaviRex;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using QuaviRex.Pages.CategoryPages;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.ExpensePages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.SettingPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Prefs;
using QuaviRex.Objects;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Diagnostics;

namespace DraneBex
{
    /// <summary>
    /// Interaction logic for MainWindowPage.xaml
    /// </summary>
    public partial class MainWindowPage : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        /// <summary>
        /// TAG prefixes every Log.d line written by this page.
        /// </summary>
        private const string TAG = "MainWindowPage";
        public static readonly Uri NAVIGATE_URI = new Uri("MainWindowPage.xaml", UriKind.RelativeOrAbsolute);
        /// <summary>
        /// Options for the top list, recreated on every InitializeNavigationBar call;
        /// GetNavigationBarOption searches this list before the bottom one.
        /// </summary>
        private List<NavigationBarOption> NavBarItems;
        /// <summary>
        /// Bottom options: the sync option when a sync profile is set, followed by Settings.
        /// </summary>
        private List<NavigationBarOption> NavBarBottomItems;
        public QuaviRex.Pages.PageParameters Parameters;

        #region IDJOWPage Interface Properties

        public ICommand OpenDataFolderCommand { get; set; }
        public ICommand OnToggleLogCommand { get; set; }
        public ICommand HelpCommand { get; set; }
        public ICommand OutlookDebugCommand { get; set; }
        public ICommand OpenSettingsCommand { get; set; }

        /// <summary>
        /// Raised when a list page shown in the frame passes dropped or pasted data up;
        /// Page_DropDataConverter forwards to it and returns its result.
        /// </summary>
        public event BaseListPage.DropDataConverterHandler DropDataConverter;
        private Uri _BackgroundImageUri;
        /// <summary>
        /// Setting the URI notifies bindings and at once rebuilds BackgroundImageSource from it; a
        /// null URI clears the source.
        /// </summary>
        public Uri BackgroundImageUri 
        {
            get { return _BackgroundImageUri; }
            set
            {
                _BackgroundImageUri = value;
                OnPropertyChanged("BackgroundImageUri");
                UpdateBackgroundImageSource();
            } 
        }
        private Transform _BackgroundImageTransform;
        /// <summary>
        /// Changing the transform also reloads the bitmap through UpdateBackgroundImageSource, even
        /// when only the rotation differs.
        /// </summary>
        public Transform BackgroundImageTransform
        {
            get { return _BackgroundImageTransform; }
            set 
            { 
                _BackgroundImageTransform = value;
                OnPropertyChanged("BackgroundImageTransform");
                UpdateBackgroundImageSource();
            } 
        }
        private ImageSource _BackgroundImageSource;
        /// <summary>
        /// The bitmap that bindings display; within this page it is written by
        /// UpdateBackgroundImageSource.
        /// </summary>
        public ImageSource BackgroundImageSource
        {
            get { return _BackgroundImageSource; }
            set
            {
                _BackgroundImageSource = value;
                OnPropertyChanged("BackgroundImageSource");
            }
        }
        /// <summary>
        /// Raised from NavBar_FrameNavigated after every frame navigation of the navigation bar,
        /// with this page as sender.
        /// </summary>
        public event RoutedEventHandler MainPageLoaded;

        #endregion

        /// <summary>
        /// The background is resolved before InitializeComponent, so its values are already set
        /// when the XAML is built. The navigation bar is set up after InitializeComponent because
        /// NavigationBarControl is the named element that InitializeComponent creates.
        /// </summary>
        public MainWindowPage() {
            InitializeBackgroundImage();
            InitializeComponent();
            InitializeNavigationBar();
            // Each command wraps one private handler; these properties have no change
            // notification.
            OpenDataFolderCommand = new FunctionCommand(() => { OnOpenDataFolder(); });
            OnToggleLogCommand = new FunctionCommand(() => { OnToggleLog(); });
            HelpCommand = new FunctionCommand(() => { OnHelp(); });
            OutlookDebugCommand = new FunctionCommand(() => { OnOutlookDebugCommand(); });
            OpenSettingsCommand = new FunctionCommand(() => { OnOpenSettingsCommand(); });
            // Hooked once per page instance, so each content page the bar navigates to gets the
            // drop converter wired and MainPageLoaded raised.
            NavigationBarControl.FrameNavigated += new NavigatedEventHandler(NavBar_FrameNavigated);
        }

        #region Navigation Bar Methods

        /// <summary>
        /// Sets up the navigation part of the side bar of this page
        /// </summary>
        private void InitializeNavigationBar() {
            // Rebuilds both option lists from scratch and reassigns them to the bar, so it can run
            // again on language, history, sync or database changes. Callers that need the
            // selection kept save and restore SelectedViewID themselves, as OnLanguageChanged
            // does.
            Log.d(TAG, "InitializeNavigationBar()");
            NavBarItems = new List<NavigationBarOption>();
            NavBarBottomItems = new List<NavigationBarOption>();
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_CONTACTS, App.GetString("Contacts"), this.FindResource("ImageContacts") as ImageSource, this.FindResource("ImageContacts") as ImageSource, ContactListPage.NAVIGATE_URI));
            // Day and week views share EventDayWeekPage under distinct URIs; the day option passes
            // dayWeekMode 0 and the week option passes 1.
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_CALENDAR_DAYVIEW, App.GetString("DayView"), this.FindResource("ImageCalendarDay") as ImageSource, this.FindResource("ImageCalendarDay") as ImageSource, EventDayWeekPage.NAVIGATE_URI_DAY, new QuaviRex.Pages.PageParameters("dayWeekMode", 0L)));
            // The multi-user day option is always added; VerifyMultiUserOption below decides
            // whether it is visible.
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_CALENDAR_DAYMULTIUSERVIEW, App.GetString("DayMultiUserView"), this.FindResource("ImageCalendarDay") as ImageSource, this.FindResource("ImageCalendarDay") as ImageSource, EventMultiUserDayPage.NAVIGATE_URI));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_CALENDAR_WEEKVIEW, App.GetString("WeekView"), this.FindResource("ImageCalendarWeek") as ImageSource, this.FindResource("ImageCalendarWeek") as ImageSource, EventDayWeekPage.NAVIGATE_URI_WEEK, new QuaviRex.Pages.PageParameters("dayWeekMode", 1L)));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_CALENDAR_MONTHVIEW, App.GetString("MonthView"), this.FindResource("ImageCalendarMonth") as ImageSource, this.FindResource("ImageCalendarMonth") as ImageSource, EventMonthPage.NAVIGATE_URI));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_TASKS, App.GetString("Tasks"), this.FindResource("ImageTasks") as ImageSource, this.FindResource("ImageTasks") as ImageSource, TaskListPage.NAVIGATE_URI));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_MEMOS, App.GetString("Memos"), this.FindResource("ImageMemos") as ImageSource, this.FindResource("ImageMemos") as ImageSource, MemoListPage.NAVIGATE_URI));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_DEALS, App.GetString("Deals"), this.FindResource("ImageDeals") as ImageSource, this.FindResource("ImageDeals") as ImageSource, DealListPage.NAVIGATE_URI));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_EXPENSE, App.GetString("Expense"), this.FindResource("ImageExpense") as ImageSource, this.FindResource("ImageExpense") as ImageSource, ExpenseListPage.NAVIGATE_URI));
            // History is added only when Prefs exists and UseHistories is on; otherwise
            // GetNavigationBarOption(NAVBAR_ID_HISTORY) returns null.
            if(QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.Histories.UseHistories)
                NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_HISTORY, App.GetString("History"), this.FindResource("ImageHistory") as ImageSource, this.FindResource("ImageHistory") as ImageSource, HistoryListPage.NAVIGATE_URI));
            NavBarItems.Add(new NavigationBarOption(NAVBAR_ID_CATEGORY, App.GetString("Categories"), this.FindResource("ImageCategories") as ImageSource, this.FindResource("ImageCategories") as ImageSource, CategoryListPage.NAVIGATE_URI));
            // Must run after the list is filled, because it looks the multi-user option up in
            // NavBarItems.
            VerifyMultiUserOption();
            // Cleared first so that, with no sync profile configured, the sync start, end and
            // progress handlers find null and do nothing.
            SyncProgressOption = null;
            // The sync option is built when either the device profile or the source profile is
            // anything other than None.
            if(QuaviRex.App.Prefs != null && (QuaviRex.App.Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None ||
                                     QuaviRex.App.Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)) {
                // Eight spinner frames, SyncSpin0 through SyncSpin7, are handed to the sync option
                // in this order; the direct cast throws if a resource is not a BitmapImage.
                List<BitmapImage> animationImageList = new List<BitmapImage>();
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin0"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin1"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin2"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin3"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin4"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin5"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin6"));
                animationImageList.Add((BitmapImage)this.FindResource("SyncSpin7"));
                // The sync option has no selected image and no navigation URI; selecting it is
                // handled by the NAVBAR_ID_SYNC branch of NavigationBarControl_OptionSelected.
                SyncProgressOption = new SyncProgressNavigationBarOption(NAVBAR_ID_SYNC, App.GetString("SyncNow"), this.FindResource("ImageSync") as ImageSource, null, null, animationImageList);
                NavBarBottomItems.Add(SyncProgressOption);
            }            
            NavBarBottomItems.Add(new NavigationBarOption(NAVBAR_ID_SETTINGS, App.GetString("Settings"), this.FindResource("ImageSettings") as ImageSource, this.FindResource("ImageSettings") as ImageSource, SettingsPage.NAVIGATE_URI));
            // Assigning the new list instances replaces whatever the bar showed before.
            NavigationBarControl.ItemsSource = NavBarItems;
            NavigationBarControl.BottomItemsSource = NavBarBottomItems;
            // When App.IsNordeRix is set, the side bar is hidden, although its items are still
            // built.
            if (App.IsNordeRix) {
                NavigationBarControl.ShowSideBar = false;
            }
        }
        #endregion

        #region Page Event Handlers

        /// <summary>
        /// This is the Page_Loaded event.
        /// It attaches callback methods to selected events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Each timer receives a TaskScheduler captured here on the UI thread as its state, so
            // its thread-pool callback can post work back to the UI thread.
            Log.d(TAG, "Page_Loaded()");
            // The panel starts closed every time the page loads.
            NavigationBarControl.IsPanelOpen = false;
            NavigationBarControl.IsPanelOpenChanged += new NavigationBar.IsPanelOpenChangedHandler(NavigationBarControl_IsPanelOpenChanged);
            // A check, if one is due, waits 3000 ms on a background task before
            // Support.CheckForUpdates runs.
            CheckUpdateMessage(3000);
            CheckEvalMessage();
            if (Registration.IsExpired) {
                // A due time of 3000 ms with an infinite period makes the timer fire once; the
                // field keeps the timer referenced until it fires.
                ExpirationTimer = new Timer(new TimerCallback(ExpiredPrompt), TaskScheduler.FromCurrentSynchronizationContext(), 3000, Timeout.Infinite);
            }
            // The wizard timer fires once after 100 ms; SetupWizardDialog skips the dialog if the
            // database is not open by then.
            if (QuaviRex.App.Prefs.App.ShowSetupWizardOnLaunch) {
                SetupWizardTimer = new Timer(new TimerCallback(SetupWizardDialog), TaskScheduler.FromCurrentSynchronizationContext(), 100, Timeout.Infinite);
            }
            QuaviRex.App.CurrentApp.PropertyChanged += new PropertyChangedEventHandler(CurrentApp_PropertyChanged);
            QuaviRex.App.Prefs.App.OnPreferenceChanged += new BasePrefs.PreferenceChangedHandler(App_OnPreferenceChanged);
            QuaviRex.App.Prefs.Histories.OnPreferenceChanged += new BasePrefs.PreferenceChangedHandler(Histories_OnPreferenceChanged);
            QuaviRex.App.Prefs.Sync.OnPreferenceChanged += new BasePrefs.PreferenceChangedHandler(Sync_OnPreferenceChanged);
            QuaviRex.App.CurrentApp.DatabaseDecrypted += new RoutedEventHandler(CurrentApp_DatabaseDecrypted);
            QuaviRex.App.CurrentApp.DatabaseEncryptionTimedOut += new RoutedEventHandler(CurrentApp_DatabaseEncryptionTimedOut);
            // With no open database, DecryptionPrompt runs after 100 ms; it prompts only for an
            // encrypted database and disposes its own timer.
            if(QuaviRex.App.DB == null || QuaviRex.App.DB.IsOpen == false) {
                DecryptionTimer = new Timer(new TimerCallback(DecryptionPrompt), TaskScheduler.FromCurrentSynchronizationContext(), 100, Timeout.Infinite);
            }
            QuaviRex.App.CurrentApp.SyncProgressChanged += new QuaviRex.App.SyncProgressChangedHandler(CurrentApp_SyncProgressChanged);
            QuaviRex.App.CurrentApp.DJOWMessageReceived += new QuaviRex.App.DJOWMessageReceivedHandler(CurrentApp_DJOWMessageReceived);
            QuaviRex.App.CurrentApp.DatabaseChanged += new QuaviRex.App.DatabaseChangedHandler(CurrentApp_DatabaseChanged);
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the handlers that Page_Loaded added to app-wide objects, which outlive this
            // page; left attached, they would keep calling into an unloaded page.
            QuaviRex.App.CurrentApp.PropertyChanged -= CurrentApp_PropertyChanged;
            QuaviRex.App.Prefs.Histories.OnPreferenceChanged -= Histories_OnPreferenceChanged;
            QuaviRex.App.Prefs.Sync.OnPreferenceChanged -= Sync_OnPreferenceChanged;
            QuaviRex.App.Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
            QuaviRex.App.CurrentApp.DatabaseDecrypted -= CurrentApp_DatabaseDecrypted;
            QuaviRex.App.CurrentApp.DatabaseEncryptionTimedOut -= CurrentApp_DatabaseEncryptionTimedOut;
            QuaviRex.App.CurrentApp.SyncProgressChanged -= CurrentApp_SyncProgressChanged;
            QuaviRex.App.CurrentApp.DJOWMessageReceived -= CurrentApp_DJOWMessageReceived;
            QuaviRex.App.CurrentApp.DatabaseChanged -= CurrentApp_DatabaseChanged;
        }

        /// <summary>
        /// This is the method executed when the open data folder toolbar button is clicked
        /// </summary>
        private void OnOpenDataFolder()
        {
            // Opens Explorer on App.AppDataPath, the same folder that GetBackgroundUriInfo
            // combines with BackgroundPictureFile.
            Log.d(TAG, "OnOpenDataFolder()");
            System.Diagnostics.Process.Start("explorer.exe", App.AppDataPath);
            return;
        }

        /// <summary>
        /// This is the method executed when the toggle log toolbar button is clicked
        /// </summary>
        private void OnToggleLog()
        {
            // When turning logging off, the message is written first while logging is still on,
            // and the preference and SyncHelper are switched off along with Log.
            if(Log.Enabled)
            {
                Log.d(TAG, "OnToggleLog() Logging Disabled");
                Log.Enabled = false;
                QuaviRex.App.Prefs.App.LoggingEnabled = false;
                SyncHelper.EnableLogging(false);
                DialogPrompt.Show(App.GetString("LoggingDisabled"), App.GetString("AppName"), DialogPrompt.PromptType.Ok);
            }
            else if(Log.Enabled == false)
            {
                // Enabling sets LoggingUntil to one day from now in UTC, then clears and
                // reinitializes the log before writing, so the new log starts with this entry.
                QuaviRex.App.Prefs.App.LoggingUntil = DateTime.UtcNow.AddDays(1);
                Log.Enabled = true;
                Log.Clear();
                Log.Initialize();
                Log.d(TAG, "OnToggleLog() Logging Enabled");
                SyncHelper.EnableLogging(true);
                DialogPrompt.Show(App.GetString("LoggingEnabled"), App.GetString("AppName"), DialogPrompt.PromptType.Ok);
            }
        }
        /// <summary>
        /// Builds an ordered list of candidate pictures and returns the first that exists on disk,
        /// with a rotation taken from its orientation. Example: with files [a, b] and
        /// BackgroundPictureFile naming b, the list becomes [b, a]; if b is missing it is not
        /// moved, and any missing entry is dropped. Both outputs are null when the feature is off,
        /// Prefs is null or no candidate survives.
        /// </summary>
        public static void GetBackgroundUriInfo(out Uri uriBackground, out RotateTransform transformRotate)
        {
            Uri backgroundImageUri = null;
            RotateTransform backgroundImageTransform = null;
            List<string> samplePictureFiles = new List<string>();
            // Copied into a local list so the reordering and removals below do not touch
            // App.CurrentApp.BackgroundPictureFiles.
            samplePictureFiles.AddRange(QuaviRex.App.CurrentApp.BackgroundPictureFiles);
            if (samplePictureFiles.Count == 0)
            {
                // With no pictures at all, a background.jpg beside the executable is copied into
                // BackgroundPicturePath and becomes the only candidate.
                string bg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "background.jpg");
                if (File.Exists(bg))
                {
                    File.Copy(bg, Path.Combine(QuaviRex.App.BackgroundPicturePath, "background.jpg"));
                    samplePictureFiles.Add(Path.Combine(QuaviRex.App.BackgroundPicturePath, "background.jpg"));
                }
            }
            if (string.IsNullOrEmpty(QuaviRex.App.BackgroundPictureFile) == false)
            {
                // BackgroundPictureFile is taken relative to AppDataPath; if it is a rooted path,
                // Path.Combine returns it unchanged.
                string newPath = Path.Combine(App.AppDataPath, QuaviRex.App.BackgroundPictureFile);
                if (string.IsNullOrEmpty(newPath) == false && File.Exists(newPath))
                {
                    // Removing and then inserting at index 0 puts the chosen file first without
                    // leaving a duplicate entry.
                    if (samplePictureFiles.Contains(newPath))
                    {
                        samplePictureFiles.Remove(newPath);
                    }
                    samplePictureFiles.Insert(0, newPath);
                }
            }
            //
            // verify the files exist, remove null or missing files
            for (int i = samplePictureFiles.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that have not
                // been checked yet.
                if (File.Exists(samplePictureFiles[i]) == false)
                {
                    samplePictureFiles.RemoveAt(i);
                }
            }

            //
            // Initilize the back image
            //
            if (QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.App.BackgroundPictureEnabled && samplePictureFiles.Count > 0)
            {
                // Only the first surviving candidate is loaded.
                Log.d(TAG, "InitializeBackgroundImage() Loading: " + samplePictureFiles[0]);
                backgroundImageUri = new Uri(samplePictureFiles[0], UriKind.Absolute);
                //
                // Calculate and apply any image orientation specified in the file
                int iRotation = BackgroundPictureHelper.GetOrientation(samplePictureFiles[0]);
                // The orientation value is used as the RotateTransform angle in degrees; zero
                // leaves the transform null, so the image is drawn unrotated.
                if (iRotation != 0)
                {
                    Log.d(TAG, "InitializeBackgroundImage() Adjusting rotation: " + iRotation.ToString());
                    backgroundImageTransform = new RotateTransform(iRotation);
                    backgroundImageTransform.CenterX = 0.5;
                    backgroundImageTransform.CenterY = 0.5;
                }
                else
                {
                    backgroundImageTransform = null;
                }
            }
            else
            {
                Log.d(TAG, "InitializeBackgroundImage() Not using background image");
                // The transform keeps its initial null on this path.
                backgroundImageUri = null;
            }
            uriBackground = backgroundImageUri;
            transformRotate = backgroundImageTransform;
        }
        /// <summary>
        /// Writes the backing fields directly so the two property setters do not each reload the
        /// bitmap and notify. The single UpdateBackgroundImageSource call then loads the image once
        /// and raises only BackgroundImageSource.
        /// </summary>
        private void InitializeBackgroundImage() {
            Uri uri_ = null;
            RotateTransform transform_ = null;
            Log.d(TAG, "InitializeBackgroundImage()");
            GetBackgroundUriInfo(out uri_, out transform_);
            _BackgroundImageUri = uri_;
            _BackgroundImageTransform = transform_;
            UpdateBackgroundImageSource();
        }

        /// <summary>
        /// This is the event handler for the OptionSelected event of the NavigationBar control
        /// It will change the content page of the NavigationBar to the uri specified in the
        /// option that was selected.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void NavigationBarControl_OptionSelected(object source, NavigationBar.OptionSelectedArgs e)
        {
            // Changes e.NavigationUri in place to the page that matches the module's saved
            // LastListView, and records the chosen option as the last main view. Example: the
            // Tasks option with LastListView set to Grid is sent to TaskDataGridPage; set to List,
            // it stays on TaskListPage.
            bool bSaveLastMainViewID = true;
            if (e.Option != null)
            {
                // Options without a URI, such as sync, skip the rewrite.
                if (e.Option.NavigationUri != null) {
                    // The nav bar stores only the base list URI; the saved layout preference
                    // decides which page opens. For contacts, anything other than List or
                    // Grid opens the list-detail page.
                    if (e.Option.NavigationUri.Equals(ContactListPage.NAVIGATE_URI)) {
                        if (QuaviRex.App.Prefs.Contacts.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = ContactListPage.NAVIGATE_URI;
                        }
                        else if(QuaviRex.App.Prefs.Contacts.LastListView == BasePrefs.LastListViewOption.Grid) {
                            e.NavigationUri = ContactDataGridPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = ContactListDetailPage.NAVIGATE_URI;
                        }
                    }
                    else if ((e.Option.NavigationUri.Equals(EventDayWeekPage.NAVIGATE_URI) && e.Option.ID == NAVBAR_ID_CALENDAR_DAYVIEW) ||
                        (e.Option.NavigationUri.Equals(EventDayWeekPage.NAVIGATE_URI_DAY) && e.Option.ID == NAVBAR_ID_CALENDAR_DAYVIEW) ||
                        (e.Option.NavigationUri.Equals(EventDayWeekPage.NAVIGATE_URI_WEEK) && e.Option.ID == NAVBAR_ID_CALENDAR_DAYVIEW)) {
                        // Only the day-view option (ID 2) is rewritten; the week option carries
                        // NAVIGATE_URI_WEEK with ID 3 and keeps its URI. Other maps to the
                        // day/week page, List maps to the event list, and any other value maps to
                        // the data grid.
                        if (QuaviRex.App.Prefs.Events.LastListView == BasePrefs.LastListViewOption.Other) {
                            e.NavigationUri = EventDayWeekPage.NAVIGATE_URI;
                        }
                        else if (QuaviRex.App.Prefs.Events.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = EventListPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = EventDataGridPage.NAVIGATE_URI;
                        }
                    }
                    else if (e.Option.NavigationUri.Equals(TaskListPage.NAVIGATE_URI)) {
                        // For tasks, memos, histories, deals and expenses, only List keeps the
                        // list page; every other value opens the data grid.
                        if (QuaviRex.App.Prefs.Tasks.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = TaskListPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = TaskDataGridPage.NAVIGATE_URI;
                        }
                    }
                    else if (e.Option.NavigationUri.Equals(MemoListPage.NAVIGATE_URI)) {
                        if (QuaviRex.App.Prefs.Memos.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = MemoListPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = MemoDataGridPage.NAVIGATE_URI;
                        }
                    }
                    else if (e.Option.NavigationUri.Equals(HistoryListPage.NAVIGATE_URI)) {
                        if (QuaviRex.App.Prefs.Histories.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = HistoryListPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = HistoryDataGridPage.NAVIGATE_URI;
                        }
                    }
                    else if (e.Option.NavigationUri.Equals(DealListPage.NAVIGATE_URI)) {
                        if (QuaviRex.App.Prefs.Deals.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = DealListPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = DealDataGridPage.NAVIGATE_URI;
                        }
                    }
                    else if (e.Option.NavigationUri.Equals(ExpenseListPage.NAVIGATE_URI)) {
                        if (QuaviRex.App.Prefs.Expenses.LastListView == BasePrefs.LastListViewOption.List) {
                            e.NavigationUri = ExpenseListPage.NAVIGATE_URI;
                        }
                        else {
                            e.NavigationUri = ExpenseDataGridPage.NAVIGATE_URI;
                        }
                    }
                }
                // Sync is an action, not a view: the selection is put back to the last saved view,
                // the sync starts, and LastMainViewID is left unchanged.
                if (e.Option.ID == NAVBAR_ID_SYNC) {
                    bSaveLastMainViewID = false;
                    NavigationBarControl.SelectedViewID = QuaviRex.App.Prefs.App.LastMainViewID;
                    OnSyncNow();
                }
                if (bSaveLastMainViewID) {
                    // Stored so that CurrentApp_DatabaseDecrypted can reselect this view once the
                    // database opens.
                    QuaviRex.App.Prefs.App.LastMainViewID = e.Option.ID;
                }
            }
        }
        /// <summary>
        /// This is the method executed when the open settings toolbar button is clicked
        /// </summary>
        private void OnOpenSettingsCommand()
        {
            Log.d(TAG, "OnOpenSettingsCommand()");
            // Selection is made by view ID, the same ID that the Settings option in the bottom
            // list carries.
            NavigationBarControl.SelectedViewID = NAVBAR_ID_SETTINGS;
        }

        /// <summary>
        /// Base list URIs that have a side-bar option are opened by selecting that option, so the
        /// bar's selection matches the page. Any other URI, such as a grid page or EventMonthPage,
        /// goes straight to ChangeCurrentPage. A null URI is ignored.
        /// </summary>
        public void NavigateToUri(Uri uri, PageParameters parameters = null)
        {
            if (uri == null)
                return;

            // Zero means that no option matched; it equals NAVBAR_ID_NONE.
            long lSelectedViewID = 0;
            if (uri.Equals(ContactListPage.NAVIGATE_URI)) {
                lSelectedViewID = NAVBAR_ID_CONTACTS;
            }
            else if (uri.Equals(EventDayWeekPage.NAVIGATE_URI) || uri.Equals(EventDayWeekPage.NAVIGATE_URI_DAY)) {
                lSelectedViewID = NAVBAR_ID_CALENDAR_DAYVIEW;
            }
            else if (uri.Equals(EventDayWeekPage.NAVIGATE_URI_WEEK)) {
                lSelectedViewID = NAVBAR_ID_CALENDAR_WEEKVIEW;
            }
            else if (uri.Equals(TaskListPage.NAVIGATE_URI)) {
                lSelectedViewID = NAVBAR_ID_TASKS;
            }
            else if (uri.Equals(MemoListPage.NAVIGATE_URI)) {
                lSelectedViewID = NAVBAR_ID_MEMOS;
            }
            else if (uri.Equals(HistoryListPage.NAVIGATE_URI)) {
                lSelectedViewID = NAVBAR_ID_HISTORY;
            }
            else if (uri.Equals(DealListPage.NAVIGATE_URI)) {
                lSelectedViewID = NAVBAR_ID_DEALS;
            }
            else if (uri.Equals(ExpenseListPage.NAVIGATE_URI)) {
                lSelectedViewID = NAVBAR_ID_EXPENSE;
            }

            if (lSelectedViewID != 0)
            {
                // Parameters are assigned to NextParameters before the selection changes; when
                // they are null, NextParameters is left as it was.
                if (parameters != null)
                {
                    NavigationBarControl.NextParameters = parameters;
                }
                NavigationBarControl.SelectedViewID = lSelectedViewID;
            }
            else
            {
                NavigationBarControl.ChangeCurrentPage(uri, parameters);
            }
        }

        /// <summary>
        /// Ctrl plus the wheel zooms the content page; a positive Delta, from the wheel turned away
        /// from the user, zooms in.
        /// </summary>
        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ChangeZoom((e.Delta > 0));
            }
        }
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Ctrl+0 resets the zoom, and Ctrl with the plus or minus key on the main row steps
            // it; the numeric keypad keys are not matched.
            if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if(e.Key == Key.D0)
                {
                    ResetZoom();
                }
                else if (e.Key == Key.OemPlus)
                {
                    ChangeZoom(true);
                }
                else if (e.Key == Key.OemMinus)
                {
                    ChangeZoom(false);
                }
            }
        }
        #endregion

        private void NavigationBarControl_IsPanelOpenChanged(object source, NavigationBar.IsPanelOpenChangedArgs e) {
            // nothing needed, we just don't want to see tons of Log statements unless they are real errors.
        }
        /// <summary>
        /// NoBackgroundImageBackgroundVisibility is computed and has no setter, so its change is
        /// raised by hand after the background is rebuilt.
        /// </summary>
        private void App_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e) {
            if(e.Name.Equals("BackgroundPictureEnabled") ||
               e.Name.Equals("BackgroundCurrentFile")) {
                InitializeBackgroundImage();
                OnPropertyChanged("NoBackgroundImageBackgroundVisibility");
            }
        }
        private void CurrentApp_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Property names are compared case-insensitively.
            if (e.PropertyName.Equals("Language", StringComparison.InvariantCultureIgnoreCase)) {
                OnLanguageChanged();
            }
        }

        /// <summary>
        /// Rebuilding recreates every option with freshly looked-up strings. The selected view ID
        /// is saved first and reapplied, because the new lists replace the old selection.
        /// </summary>
        protected void OnLanguageChanged() {
            // Refresh all text in our object
            long lSelectedViewID = NavigationBarControl.SelectedViewID;
            InitializeNavigationBar();
            NavigationBarControl.SelectedViewID = lSelectedViewID;
        }

        /// <summary>
        /// Zoom is delegated to the bar's current content page; with no page shown, nothing
        /// happens.
        /// </summary>
        public void ChangeZoom(bool bIncrease)
        {
            if (NavigationBarControl.ContentPage != null)
                NavigationBarControl.ContentPage.ChangeZoom(bIncrease);
        }
        public void ResetZoom()
        {
            if (NavigationBarControl.ContentPage != null)
                NavigationBarControl.ContentPage.ResetZoom();
        }

        private string _UpdateMessage;
        public string UpdateMessage
        {
            get { return _UpdateMessage; }
            set
            {
                _UpdateMessage = value;
                OnPropertyChanged("UpdateMessage");
            }
        }
        /// <summary>
        /// If either last-check time is older than 24 hours, a background task waits
        /// iWaitMilliseconds and runs Support.CheckForUpdates. A continuation on the UI thread then
        /// calls this method again with no wait, to rebuild the message from the stored
        /// preferences. Example: a check 30 hours ago is earlier than now minus one day, so it
        /// runs. The message itself is built at once from the current values.
        /// </summary>
        private void CheckUpdateMessage(int iWaitMilliseconds = 0) {
            // Check for update message
            DateTime dtExpired = DateTime.UtcNow.AddDays(-1);
            if (QuaviRex.App.Prefs.App.UpdateLastCheckDPC < dtExpired || QuaviRex.App.Prefs.App.UpdateLastCheckCL < dtExpired)
            {
                Log.d(TAG, "CheckUpdateMessage() checking for updates");
                Task.Run(() => {
                    if(iWaitMilliseconds > 0) {
                        Thread.Sleep(iWaitMilliseconds);
                    }
                    Support.CheckForUpdates();
                }).ContinueWith((T) => {
                    CheckUpdateMessage(0);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            string sUpdateMessage = "";
            if (sUpdateMessage.Length > 0)
                sUpdateMessage += "\r\n";

            // A newer DPC build with a message takes priority; the CL update is shown only when
            // that one is absent.
            if (QuaviRex.App.Prefs.App.UpdateBuildDPC > QuaviRex.App.BuildNumber &&
                string.IsNullOrEmpty(QuaviRex.App.Prefs.App.UpdateUMessageDPC) == false)
            {
                sUpdateMessage += QuaviRex.App.Prefs.App.UpdateUMessageDPC;
            }
            else if (QuaviRex.App.Prefs.App.UpdateBuildCL > QuaviRex.App.BradaVexBuildNumber &&
                string.IsNullOrEmpty(QuaviRex.App.Prefs.App.UpdateUMessageCL) == false)
            {
                sUpdateMessage += QuaviRex.App.Prefs.App.UpdateUMessageCL;
            }
            else
            {
                // With no newer build, the text shows the running BuildNumber through the
                // DPCVersion string.
                sUpdateMessage += App.GetString("DPCVersion", QuaviRex.App.BuildNumber.ToString());
            }

            UpdateMessage = sUpdateMessage;
        }

        private string _EvalMessage;
        public string EvalMessage
        {
            get { return _EvalMessage; }
            set
            {
                _EvalMessage = value;
                OnPropertyChanged("EvalMessage");
            }
        }
        /// <summary>
        /// Example: with 1 day left the singular text is used, and with 5 days the count form. At
        /// zero or fewer days, only an expired registration produces text. Non-evaluation builds
        /// get an empty message.
        /// </summary>
        private void CheckEvalMessage() {
            // Check is this a registered build?
            // Display days remaining if not
            string sEvalMessage = "";
            if (Registration.IsEval)
            {
                if (sEvalMessage.Length > 0)
                    sEvalMessage += "\r\n";
                if (Registration.EvalDaysRemaining == 1)
                {
                    sEvalMessage += App.GetString("Evaluation1DaysRemaining");
                }
                else if (Registration.EvalDaysRemaining > 1)
                {
                    sEvalMessage += App.GetString("EvaluationXDaysRemaining", Registration.EvalDaysRemaining.ToString());
                }
                else if (Registration.IsExpired)
                {
                    sEvalMessage += App.GetString("EvaluationExpired");
                }
            }
            EvalMessage = sEvalMessage;
        }
        /// <summary>
        /// Tests the same two conditions, in the same order, as CheckUpdateMessage, so the click
        /// acts on the update whose message is shown; with neither, it runs a combined check and
        /// download.
        /// </summary>
        private void NavigationBarControl_UpdateMessageClicked(object sender, RoutedEventArgs e) {
            if (QuaviRex.App.Prefs.App.UpdateBuildDPC > QuaviRex.App.BuildNumber &&
                string.IsNullOrEmpty(QuaviRex.App.Prefs.App.UpdateUMessageDPC) == false)
            {
                Support.DownloadUpdateForDPC(Window.GetWindow(this));
            }
            else if (QuaviRex.App.Prefs.App.UpdateBuildCL > QuaviRex.App.BradaVexBuildNumber &&
                string.IsNullOrEmpty(QuaviRex.App.Prefs.App.UpdateUMessageCL) == false)
            {
                Support.DownloadUpdateForCL(Window.GetWindow(this));
            }
            else
            {
                CheckForAndDownloadUpdates();
            }
        }
        private void CheckForAndDownloadUpdates() {
            Support.CheckForAndDownloadUpdates(Window.GetWindow(this));
        }
        private void NavigationBarControl_EvalMessageClicked(object sender, RoutedEventArgs e) {
            Log.d(TAG, "EvalMessageClicked()");
            // After the registration dialog closes, the evaluation text is recomputed to reflect
            // any change in registration.
            RegistrationSettingsPage.ShowAsDialog(Application.Current.MainWindow, true);
            CheckEvalMessage();
        }


        #region INotifyPropertyChanged Stuff
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region private methods
        /// <summary>
        /// Runs on a thread-pool timer thread and posts the dialog to the UI scheduler passed as
        /// state. ShowingExpirationPrompt stops a second timer from stacking another prompt while
        /// one is open. LastExpirationMessage is stamped after the dialog closes and feeds the
        /// 60-minute limit in ShowExpirationPromptIfNeeded.
        /// </summary>
        private void ExpiredPrompt(Object state) {
            // Coming from a timer thread, need to get back into UI thread
            if (state is TaskScheduler)
            {
                Task.Factory.StartNew(() =>
                {
                    if (ShowingExpirationPrompt == false)
                    {
                        ShowingExpirationPrompt = true;
                        DialogPrompt.ShowParameters dialogParameters = new DialogPrompt.ShowParameters();
                        dialogParameters.Prompt = DialogPrompt.PromptType.OkCancelUrl;
                        dialogParameters.Message = App.GetString("EvaluationExpired") +
                            "\r\n\r\n" + App.GetString("RegisterNow");
                        // For IsDPCFree, the message text is replaced and a link with its own
                        // caption is added to the prompt.
                        if (Registration.IsDPCFree) {
                            dialogParameters.Message = App.GetString("EvaluationExpired") +
                            "\r\n\r\n" + App.GetString("RegisterForFreeVersion");
                            dialogParameters.URLText = App.GetString("LimitationsOfFreeLicense");
                            dialogParameters.URLLink = "https://www.vendor.example/pc-crm/free/limits/";
                        }
                        if(DialogPrompt.Show(dialogParameters) == DialogPrompt.PromptResult.Ok)
                        {
                            RegistrationSettingsPage.ShowAsDialog(Application.Current.MainWindow, true);
                            CheckEvalMessage();
                        }
                        QuaviRex.App.Prefs.App.LastExpirationMessage = DateTime.UtcNow;
                        ShowingExpirationPrompt = false;
                    }
                }, CancellationToken.None, TaskCreationOptions.None, (TaskScheduler)state);
            }
        }
        /// <summary>
        /// The database check runs on the timer thread before anything is posted to the UI. With no
        /// open database, the wizard is skipped and ShowSetupWizardOnLaunch stays true for the next
        /// load.
        /// </summary>
        private void SetupWizardDialog(Object state) {
            // check for database
            if (QuaviRex.App.DB == null || QuaviRex.App.DB.IsOpen == false)
                return;

            // Coming from a timer thread, need to get back into UI thread
            if (state is TaskScheduler)
            {
                Task.Factory.StartNew(() =>
                {
                    QuaviRex.Pages.SetupWizard.SetupWizardDialog dialog = new QuaviRex.Pages.SetupWizard.SetupWizardDialog();
                    // Owner is set only when the dialog is not itself the main window, because a
                    // window cannot own itself.
                    if (Application.Current.MainWindow != dialog)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    dialog.ShowDialog();
                    //
                    // Don't leave this enabled or we get annoyed to death!
                    QuaviRex.App.Prefs.App.ShowSetupWizardOnLaunch = false;
                }, CancellationToken.None, TaskCreationOptions.None, (TaskScheduler)state);
            }
        }

        /// <summary>
        /// Schedules a prompt 3 seconds out when the registration has expired and more than 60
        /// minutes have passed since LastExpirationMessage. Example: after a prompt at 10:00 UTC, a
        /// call at 10:45 does nothing and a call at 11:01 schedules one.
        /// </summary>
        public void ShowExpirationPromptIfNeeded() {
            if(Registration.IsExpired) {
                // allow for one expiration prompt per 60 minutes per app.
                if(DateTime.UtcNow > QuaviRex.App.Prefs.App.LastExpirationMessage.AddMinutes(60)) {
                    ExpirationTimer = new Timer(new TimerCallback(ExpiredPrompt), TaskScheduler.FromCurrentSynchronizationContext(), 3000, Timeout.Infinite);
                }
            }
        }

        // respond to changes in histories preferences
        private void Histories_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Only the useDejaJournal key rebuilds the bar; the rebuild re-evaluates UseHistories
            // to add or leave out the history option.
            if(e.Name.Equals("useDejaJournal"))
                InitializeNavigationBar();
        }

        // refresh sync options when sync preferences change.
        private void Sync_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e) {
            // Either profile key rebuilds the bar, which adds or removes the sync option and
            // resets SyncProgressOption.
            if (e.Name.Equals("syncSourceProfile") || e.Name.Equals("syncDeviceProfile")) {
                InitializeNavigationBar();
            }
        }
        private void OnSyncNow() {
            Log.d(TAG, "OnSyncNow()");
            SyncHelper.SyncNow();
        }

        #endregion

        public void ClearNavigationCache()
        {
            NavigationBarControl.ClearCache();
        }
        /// <summary>
        /// Raises PropertyChanged for the named property; nothing is raised when no handler is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(string sProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
            }
        }

        /// <summary>
        /// Flips OutlookMessageHelper.IsDebugDll, then reads the Manifest value under the add-in
        /// key in HKEY_CURRENT_USER, passing null as the default, and reports the new mode together
        /// with that value. The dialog appears only if reading the flag back shows that the toggle
        /// took effect.
        /// </summary>
        private void OnOutlookDebugCommand() {
            string sResult = "";
            //
            // Outlook Debug DLL registration
            bool blnDebugDll = OutlookMessageHelper.IsDebugDll;
            OutlookMessageHelper.IsDebugDll = !blnDebugDll;
            string sManifest = RegistryHelper.GetString(Registry.CurrentUser, OutlookMessageHelper.OutlookAddinRegistryKey, "Manifest", null);
            if (OutlookMessageHelper.IsDebugDll) {
                sResult = "Debug";
            }
            else {
                sResult = "Install";
            }
            sResult += " [" + sManifest + "]";
            if (OutlookMessageHelper.IsDebugDll != blnDebugDll) {
                DialogPrompt.Show("Outlook Debug\nToggled dll to " + sResult, DialogPrompt.PromptType.Ok);
            }
        }

        #region Properties
        /// <summary>
        /// Maps the selected view ID to an AppWindow value; sync, the multi-user day view and no
        /// selection all give None.
        /// </summary>
        public QuaviRex.App.AppWindow CurrentApp
        {
            get
            {
                QuaviRex.App.AppWindow eResult = QuaviRex.App.AppWindow.None;
                long sViewID = NavigationBarControl.SelectedViewID;
                switch (sViewID)
                {
                    case NAVBAR_ID_CONTACTS:
                        eResult = QuaviRex.App.AppWindow.Contacts;
                        break;
                    case NAVBAR_ID_CALENDAR_DAYVIEW:
                        eResult = QuaviRex.App.AppWindow.Calendar;
                        break;
                    case NAVBAR_ID_CALENDAR_WEEKVIEW:
                        eResult = QuaviRex.App.AppWindow.CalendarWeek;
                        break;
                    case NAVBAR_ID_CALENDAR_MONTHVIEW:
                        eResult = QuaviRex.App.AppWindow.CalendarMonth;
                        break;
                    case NAVBAR_ID_TASKS:
                        eResult = QuaviRex.App.AppWindow.Tasks;
                        break;
                    case NAVBAR_ID_MEMOS:
                        eResult = QuaviRex.App.AppWindow.Memos;
                        break;
                    case NAVBAR_ID_DEALS:
                        eResult = QuaviRex.App.AppWindow.Deals;
                        break;
                    case NAVBAR_ID_EXPENSE:
                        eResult = QuaviRex.App.AppWindow.Expenses;
                        break;
                    case NAVBAR_ID_HISTORY:
                        eResult = QuaviRex.App.AppWindow.Histories;
                        break;
                    case NAVBAR_ID_CATEGORY:
                        eResult = QuaviRex.App.AppWindow.Categories;
                        break;
                    case NAVBAR_ID_SETTINGS:
                        eResult = QuaviRex.App.AppWindow.Settings;
                        break;
                }

                return eResult;
            }
            set
            {
                // None is ignored, and a value without a case leaves the ID at 0, so the selection
                // is not changed.
                if (value == QuaviRex.App.AppWindow.None)
                    return;
                long sSelectedViewId = 0;
                switch (value)
                {
                    case QuaviRex.App.AppWindow.Contacts:
                        sSelectedViewId = NAVBAR_ID_CONTACTS;
                        break;
                    case QuaviRex.App.AppWindow.Calendar:
                        sSelectedViewId = NAVBAR_ID_CALENDAR_DAYVIEW;
                        break;
                    case QuaviRex.App.AppWindow.CalendarWeek:
                        sSelectedViewId = NAVBAR_ID_CALENDAR_WEEKVIEW;
                        break;
                    case QuaviRex.App.AppWindow.CalendarMonth:
                        sSelectedViewId = NAVBAR_ID_CALENDAR_MONTHVIEW;
                        break;
                    case QuaviRex.App.AppWindow.Tasks:
                        sSelectedViewId = NAVBAR_ID_TASKS;
                        break;
                    case QuaviRex.App.AppWindow.Memos:
                        sSelectedViewId = NAVBAR_ID_MEMOS;
                        break;
                    case QuaviRex.App.AppWindow.Histories:
                        sSelectedViewId = NAVBAR_ID_HISTORY;
                        break;
                    case QuaviRex.App.AppWindow.Expenses:
                        sSelectedViewId = NAVBAR_ID_EXPENSE;
                        break;
                    case QuaviRex.App.AppWindow.Deals:
                        sSelectedViewId = NAVBAR_ID_DEALS;
                        break;
                    case QuaviRex.App.AppWindow.Categories:
                        sSelectedViewId = NAVBAR_ID_CATEGORY;
                        break;
                    case QuaviRex.App.AppWindow.Settings:
                        sSelectedViewId = NAVBAR_ID_SETTINGS;
                        break;
                }

                if (sSelectedViewId != 0)
                {
                    NavigationBarControl.SelectedViewID = sSelectedViewId;
                }
            }
        }
        #endregion

        /// <summary>
        /// Fires once from the timer thread; if the database is still closed and is encrypted, the
        /// open prompt is posted to the UI scheduler. The timer disposes itself and clears the
        /// field whether or not a prompt was shown.
        /// </summary>
        private void DecryptionPrompt(Object state) {
            // is database encrypted and not open?
            if ((QuaviRex.App.DB == null || QuaviRex.App.DB.IsOpen == false) && QuaviRex.App.IsEncryptedDB) {
                if (state is TaskScheduler) {
                    Task.Factory.StartNew(() => {
                        QuaviRex.App.CurrentApp.ShowOpenEncryptedDatabasePrompt();
                    }, CancellationToken.None, TaskCreationOptions.None, (TaskScheduler)state);
                }
            }
            if (DecryptionTimer != null) {
                DecryptionTimer.Dispose();
                DecryptionTimer = null;
            }
        }

        /// <summary>
        /// Once the database opens, the background and the bar are rebuilt, and
        /// VerifyMultiUserOption counts users again. The last saved main view is then reselected if
        /// one was saved.
        /// </summary>
        private void CurrentApp_DatabaseDecrypted(object sender, RoutedEventArgs e) {
            InitializeBackgroundImage();
            InitializeNavigationBar();
            if (QuaviRex.App.Prefs.App.LastMainViewID != 0 && QuaviRex.App.DB != null && QuaviRex.App.DB.IsOpen) {
                NavigationBarControl.SelectedViewID = QuaviRex.App.Prefs.App.LastMainViewID;
            }
        }

        private void CurrentApp_DatabaseEncryptionTimedOut(object sender, RoutedEventArgs e) {
            // Only the selection is cleared here; the option lists are not rebuilt.
            NavigationBarControl.ClearSelection();
        }
        private void CurrentApp_DJOWMessageReceived(object source, QuaviRex.App.DJOWMessageReceivedArgs e) {
            // SyncStart resets progress to 0 with the synchronizing text; SyncEnd sets 100
            // and clears Syncing. Other messages are ignored.
            if (e.Message == QuaviRex.App.DJOWMessage.SyncStart ||
                e.Message == QuaviRex.App.DJOWMessage.SyncEnd) {
                if (SyncProgressOption != null) {
                    SyncProgressOption.Syncing = (e.Message == QuaviRex.App.DJOWMessage.SyncStart);
                    if (e.Message == QuaviRex.App.DJOWMessage.SyncStart) {
                        SyncProgressOption.SyncProgressText = App.GetString("Synchronizing");
                        SyncProgressOption.SyncProgressPercent = 0;
                    }
                    else {
                        SyncProgressOption.SyncProgressPercent = 100;
                    }
                }
            }
        }
        /// <summary>
        /// Empty text keeps the previous text and a negative Percent keeps the previous percent, so
        /// a sender can update one without the other; for example, Percent -1 with some text
        /// changes only the text.
        /// </summary>
        private void CurrentApp_SyncProgressChanged(object source, QuaviRex.App.SyncProgressChangedArgs e) {
            if (SyncProgressOption != null) {
                if (string.IsNullOrEmpty(e.Text) == false) {
                    SyncProgressOption.SyncProgressText = e.Text;
                }
                if (e.Percent >= 0) {
                    SyncProgressOption.SyncProgressPercent = e.Percent;
                }
            }
        }
        private void OnHelp() {
            // Display help
            DialogHtml.ShowHelp(Application.Current.MainWindow);
        }

        /// <summary>
        /// A null URI clears the displayed image.
        /// </summary>
        private void UpdateBackgroundImageSource()
        {
            if (BackgroundImageUri == null)
            {
                BackgroundImageSource = null;
                return;
            }
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = BackgroundImageUri;
            // IgnoreImageCache makes WPF read the file again even when the same URI was loaded
            // before, so a replaced picture shows its new content. OnLoad reads the file fully at
            // EndInit, so it is not held open afterwards.
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            BackgroundImageSource = image;
        }

        private void NavBar_FrameNavigated(object sender, NavigationEventArgs e) {
            // A list page hands its dropped or pasted data up through this page's converter.
            if (e.Content is BaseListPage listPage) {
                // Removing the handler before adding it keeps exactly one subscription when a
                // cached page is shown again.
                listPage.DropDataConverter -= Page_DropDataConverter;
                listPage.DropDataConverter += Page_DropDataConverter;
            }
            // Raised after every navigation, not only the first.
            if(MainPageLoaded != null) {
                MainPageLoaded.Invoke(this, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Hands on the list page the data came from. Returns false when no converter is attached.
        /// </summary>
        private bool Page_DropDataConverter(object source, DropData data) {
            bool bResult = false;
            // With several subscribers, the multicast call returns the last handler's result.
            if (DropDataConverter != null) {
                bResult = DropDataConverter(source, data);
            }
            return bResult;
        }
        #region IDJOWPage Interface Methods

        private void VerifyMultiUserOption() {
            bool blnValue = false;
            // Short-circuits before QuaviRex.App.DB is touched unless multi-user is supported and a user ID
            // greater than 0 is set. The view is shown only when the database holds more than one
            // user.
            if(Product.IsMultiUserSupported && QuaviRex.App.CurrentUserID > 0 && QuaviRex.App.DB.Users.GetRecordCount() > 1)
                blnValue = true;            
            // If the option is not found in either list, nothing changes.
            NavigationBarOption option = GetNavigationBarOption(NAVBAR_ID_CALENDAR_DAYMULTIUSERVIEW);
            if (option != null) {
                option.IsVisible = blnValue;
            }

        }
        #endregion

        /// <summary>
        /// One-shot timers; holding them in fields keeps each one referenced until it fires.
        /// </summary>
        private Timer ExpirationTimer;
        private Timer SetupWizardTimer;
        private Timer DecryptionTimer;
        /// <summary>
        /// Visible only when Prefs exists and the background picture is turned off;
        /// App_OnPreferenceChanged raises its change.
        /// </summary>
        public Visibility NoBackgroundImageBackgroundVisibility {
            get {
                if(QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.App.BackgroundPictureEnabled == false) {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        #region Navigation Bar Options
        /// <summary>
        /// These are the View IDs for the options that appear in the Navigation Bar
        /// of this page.
        /// </summary>
        public const long NAVBAR_ID_NONE = 0;
        /// <summary>
        /// The value 0 is reserved for no selection, and NavigateToUri and the CurrentApp setter
        /// treat 0 as no match. IDs are stored in LastMainViewID, so changing a value changes which
        /// view a saved preference selects.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Set while the expiration dialog is open; it is read and written only inside tasks posted
        /// to the UI scheduler.
        /// </summary>
        private bool ShowingExpirationPrompt = false;
        /// <summary>
        /// Searches the top list, then the bottom list, and returns the first option with the ID,
        /// or null; for example, NAVBAR_ID_SYNC returns null when no sync profile is set.
        /// </summary>
        public NavigationBarOption GetNavigationBarOption(long lNavBarID)
        {
            NavigationBarOption option = null;
            // Search the main items
            if (option == null)
            {
                foreach (NavigationBarOption navOption in NavBarItems)
                {
                    if (navOption.ID == lNavBarID)
                    {
                        option = navOption;
                        break;
                    }
                }
            }
            // search sync and settings items
            if (option == null)
            {
                foreach (NavigationBarOption navOption in NavBarBottomItems)
                {
                    if (navOption.ID == lNavBarID)
                    {
                        option = navOption;
                        break;
                    }
                }
            }

            return option;
        }
        /// <summary>
        /// Null when no sync profile is configured; the sync event handlers check for this before
        /// updating.
        /// </summary>
        private SyncProgressNavigationBarOption SyncProgressOption;

        /// <summary>
        /// Only the background is recomputed on a database change; the option lists stay as they
        /// are.
        /// </summary>
        private void CurrentApp_DatabaseChanged(object o, QuaviRex.App.DatabaseChangedArgs e) {
            InitializeBackgroundImage();
        }
    }
}
