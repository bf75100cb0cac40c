/*
 * Backs the application's main page: it lists the sync profiles the registration and installed
 * sync version allow, drives sync mode changes, shows sync progress, and opens or hides the pinned
 * month-calendar floating window. Sync preference changes arrive through Sync_OnPreferenceChanged
 * and reach OnSourceProfileChanged, which may prompt, configure the profile and set SyncModeValue,
 * whose setter launches or exits sync. App-level sync events update the shared SyncProgressOption,
 * which the page binds through its own DataContext. Event handlers are attached in OnLoaded and
 * removed in OnUnloaded, so they are live only while the page is loaded. Pinned-window state is
 * read from and written back to Prefs.App floating-window infos before any window is opened or
 * closed.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.SettingPages;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaviRex.Pages.LiveDeskCal
{
    public partial class LiveDeskCalMainPage : BasePage
    {
        /// <summary>
        /// Tag passed to every Log call made by this page.
        /// </summary>
        private const string TAG = "LiveDeskCalMainPage";

        /// <summary>
        /// Relative page address, also returned through SelfUri.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/LiveDeskCal/LiveDeskCalMainPage.xaml", UriKind.Relative);

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        /// <summary>
        /// Returns null, so this page supplies no top bar control.
        /// </summary>
        protected override TopBarControl TopBarControl
        {
            get { return null;  }
        }

        protected override string PageDisplayName
        {
            get { return App.GetString("AppName"); }
        }

        /// <summary>
        /// Backing list for the profile picker; it is replaced whole on first build and edited in
        /// place when the language changes.
        /// </summary>
        private List<Options.BaseImageOption<SyncPrefs.SyncProfileTarget>> _ProfilesSource = null;
        public List<Options.BaseImageOption<SyncPrefs.SyncProfileTarget>> ProfilesSource
        {
            get { return _ProfilesSource; }
            set
            {
                _ProfilesSource = value;
                OnPropertyChanged("ProfilesSource");
            }
        }

        /// <summary>
        /// Exposes SyncHelper.SyncMode as a long by casting the enum both ways, so the stored mode
        /// is the single source of truth.
        /// </summary>
        public long SyncModeValue
        {
            get { return (long)SyncHelper.SyncMode; }
            set
            {
                // Side effects run only on a real change; setting the current value again only
                // raises the SyncModeValue notification at the end.
                if (SyncHelper.SyncMode != (SyncHelper.SyncModeOption)value)
                {
                    SyncHelper.SyncMode = (SyncHelper.SyncModeOption)value;

                    // The dependent bindings and both profile preferences are re-announced,
                    // because what they show depends on the mode just set.
                    OnPropertyChanged("SyncControlsEnabled");
                    Prefs.Sync.OnPropertyChanged("syncSourceProfile");
                    Prefs.Sync.OnPropertyChanged("syncDeviceProfile");

                    // Switching to None exits sync at once; any other mode launches sync only when
                    // at least one profile is set and sync is installed, so a mode change with
                    // both profiles None starts nothing.
                    if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.None)
                    {
                        SyncHelper.ExitSync(0);
                    }
                    else if (Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None ||
                        Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)
                    {
                        if (SyncHelper.SyncInstalled)
                        {
                            SyncHelper.Launch();
                        }
                    }
                }
                // Raised on every set, changed or not, so a binding that pushed an unchanged value
                // still re-reads it.
                OnPropertyChanged("SyncModeValue");
            }
        }

        /// <summary>
        /// Single progress option shared by the progress, message and error handlers; it is created
        /// in the constructor and never replaced.
        /// </summary>
        private SyncProgressNavigationBarOption _SyncProgressOption;
        public SyncProgressNavigationBarOption SyncProgressOption
        {
            get { return _SyncProgressOption; }
            set
            {
                _SyncProgressOption = value;
                OnPropertyChanged("SyncProgressOption");
            }
        }

        /// <summary>
        /// Built on first read from GeneralSettingsPage and cached for the life of this page
        /// instance.
        /// </summary>
        private List<Options.BaseOption<GeneralPrefs.LanguageOption>> _LanguageOptions = null;
        public List<Options.BaseOption<GeneralPrefs.LanguageOption>> LanguageOptions
        {
            get
            {
                if (_LanguageOptions == null)
                {
                    _LanguageOptions = GeneralSettingsPage.GetAllLanguageOptions();
                }
                return _LanguageOptions;
            }
        }

        /// <summary>
        /// Profiles and the progress option are built before DataContext is set, so the first
        /// binding pass already sees filled values.
        /// </summary>
        public LiveDeskCalMainPage()
        {
            InitializeComponent();

            InitializeProfiles();

            InitializeSyncProgressData();

            this.DataContext = this;
        }

        /// <summary>
        /// Builds the picker entries for the current registration and sync version; with
        /// bUpdateExisting it only refreshes names on the existing entries.
        /// </summary>
        private void InitializeProfiles(bool bUpdateExisting = false)
        {
            List<Options.BaseImageOption<SyncPrefs.SyncProfileTarget>> listProfilesSource = null;

            listProfilesSource = new List<Options.BaseImageOption<SyncPrefs.SyncProfileTarget>>();
            // The None entry is always first and has no image, so the list is never empty even
            // when neither registration branch matches.
            listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("None"), SyncPrefs.SyncProfileTarget.None, null));

            // The lite registration gets two targets, the pro registration the long list; with
            // neither, only None is offered.
            if (Registration.IsLiveDeskCalLite)
            {
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGoogle"), SyncPrefs.SyncProfileTarget.Google, (BitmapImage)FindResource("DriverGoogle")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGraph"), SyncPrefs.SyncProfileTarget.Graph, (BitmapImage)FindResource("DriverOutlookCom")));
            }
            else if (Registration.IsLiveDeskCalPro)
            {
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfilePalmDesktop"), SyncPrefs.SyncProfileTarget.PalmDesktop, (BitmapImage)FindResource("DriverPalmDesktop")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileTimeAndChaos"), SyncPrefs.SyncProfileTarget.TimeAndChaos, (BitmapImage)FindResource("DriverTimeAndChaos")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGoogle"), SyncPrefs.SyncProfileTarget.Google, (BitmapImage)FindResource("DriverGoogle")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileOutlook"), SyncPrefs.SyncProfileTarget.Outlook, (BitmapImage)FindResource("DriverOutlook")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileOutlookCom"), SyncPrefs.SyncProfileTarget.OutlookCom, (BitmapImage)FindResource("DriverOutlookCom")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAct"), SyncPrefs.SyncProfileTarget.Act, (BitmapImage)FindResource("DriverAct2005")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileActPremiumCloud"), SyncPrefs.SyncProfileTarget.ActPremiumCloud, (BitmapImage)FindResource("DriverActPremiumCloud")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGoldmine"), SyncPrefs.SyncProfileTarget.Goldmine, (BitmapImage)FindResource("DriverGoldmine")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileIBMNotes"), SyncPrefs.SyncProfileTarget.IBMNotes, (BitmapImage)FindResource("DriverIBMNotes")));
                // Further targets appear only when SyncHelper.Version reaches each threshold; with
                // a version of 10021, for example, the first two blocks are added but not the
                // last.
                if (SyncHelper.Version >= 10015)
                {
                    listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileSalesforce"), SyncPrefs.SyncProfileTarget.Salesforce, (BitmapImage)FindResource("DriverSalesforce")));
                    listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileZoho"), SyncPrefs.SyncProfileTarget.Zoho, (BitmapImage)FindResource("DriverZoho")));
                    listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileMonday"), SyncPrefs.SyncProfileTarget.Monday, (BitmapImage)FindResource("DriverMonday")));
                }
                if (SyncHelper.Version >= 10021)
                {
                    listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileThunderbird"), SyncPrefs.SyncProfileTarget.Thunderbird, (BitmapImage)FindResource("DriverThunderbird")));
                }
                if (SyncHelper.Version >= 10035)
                {
                    listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileHubSpot"), SyncPrefs.SyncProfileTarget.HubSpot, (BitmapImage)FindResource("DriverHubSpot")));
                }
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGraph"), SyncPrefs.SyncProfileTarget.Graph, (BitmapImage)FindResource("DriverOutlookCom")));
                listProfilesSource.Add(new Options.BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileDejaCloud"), SyncPrefs.SyncProfileTarget.DejaCloud, (BitmapImage)FindResource("DriverCloud")));
            }

            // Update mode keeps the existing option objects, so a bound list keeps its items and
            // current selection while the text changes.
            if (bUpdateExisting && ProfilesSource != null)
            {
                // Keyed by target value so each existing entry can find its freshly localized
                // counterpart; a duplicate value keeps the last one added.
                Dictionary<SyncPrefs.SyncProfileTarget, Options.BaseImageOption<SyncPrefs.SyncProfileTarget>> dictProfilesSource = new Dictionary<SyncPrefs.SyncProfileTarget, Options.BaseImageOption<SyncPrefs.SyncProfileTarget>>();
                foreach (Options.BaseImageOption<SyncPrefs.SyncProfileTarget> option in listProfilesSource)
                {
                    dictProfilesSource[option.Value] = option;
                }

                foreach (Options.BaseImageOption<SyncPrefs.SyncProfileTarget> option in ProfilesSource)
                {
                    if (dictProfilesSource.ContainsKey(option.Value))
                    {
                        Options.BaseImageOption<SyncPrefs.SyncProfileTarget> optionSource = dictProfilesSource[option.Value];
                        // Only Name is copied; value and image of the existing entry stay as they
                        // were.
                        option.Name = optionSource.Name;
                    }
                    else
                    {
                        ProfilesSource.Add(option);
                    }
                }
            }
            else
            {
                // First build, or no list yet: the whole list is replaced and the setter raises
                // the change.
                ProfilesSource = listProfilesSource;
            }
        }

        /// <summary>
        /// Closing the host window is the only action taken; no preference is written here.
        /// </summary>
        private void ButtonCloseSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonCloseSettings_Click()");
            ParentWindow.Close();
        }
        
        /// <summary>
        /// Set when setup is opened and consumed once in OnSyncEnd to show the calendar after the
        /// next sync finishes.
        /// </summary>
        private bool ShowCalendarOnSync = false;

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonSettings_Click()");

            // The flag is set before the version check, so it stays armed even when only the
            // not-installed prompt is shown.
            ShowCalendarOnSync = true;

            // Setup opens only when sync is installed and at least SyncHelper.VersionRequired;
            // otherwise the prompt names the required version.
            if (SyncHelper.SyncInstalled && 
                SyncHelper.Version >= SyncHelper.VersionRequired)
            {
                SyncHelper.OpenSetup(Prefs.Sync.SourceProfile, SyncHelper.ProfileType.Source);
            }
            else
            {
                DialogPrompt.Show(App.GetString("BradaVexNotInstalledOrVersionOld", SyncHelper.VersionRequired.ToString()), DialogPrompt.PromptType.OK);
            }

            // Runs on both paths, after setup or the prompt.
            SyncHelper.RemoveDisabledProfiles();
        }

        private void ButtonShow_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonShow_Click()");

            // Open state is read before ShowCalendar, so a sync is started only when the month
            // window was already open before this click, not when this click first opens it.
            bool bOpen = App.IsFloatingWindowOpen(ExistingFloatingWindowMonth);

            ShowCalendar();

            // With no source profile nothing is synced; otherwise the progress bar is shown in the
            // syncing state before the request, so feedback appears before any progress event.
            if (bOpen && Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)
            {
                SyncProgressOption.SyncProgressText = App.GetString("Synchronizing");
                SyncProgressOption.IsVisible = true;
                SyncProgressOption.Syncing = true;

                SyncHelper.SyncNow(SyncHelper.ProfileType.Source);
            }
        }

        /// <summary>
        /// Hides the pinned windows first, then updates startup launch, so the launch setting sees
        /// PinnedShowOnBootup already false.
        /// </summary>
        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonHide_Click()");

            HidePinnedWindows();

            App.UpdateLaunchOnStartup();

            // Holding Ctrl also wipes the saved floating-window infos and sizes, after
            // HidePinnedWindows has written its disabled state, so the next show starts from
            // defaults.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                Prefs.App.ClearFloatingWindowInfos();
                Prefs.App.ClearWindowSizes();
            }
        }

        /// <summary>
        /// The bootup flag is set before the window is created, so startup launch is updated with
        /// the calendar marked to show.
        /// </summary>
        private void ShowCalendar()
        {
            Prefs.App.PinnedShowOnBootup = true;

            CreatePinnedMonthWindow();

            App.UpdateLaunchOnStartup();
        }

        /// <summary>
        /// Reacts to a changed source profile: may prompt about the mode, exits or configures sync,
        /// and switches the mode when a profile is chosen.
        /// </summary>
        private void OnSourceProfileChanged()
        {
            Log.d(TAG, "OnSourceProfileChanged()");
            // Both None means there is no sync to stop and no mode to set.
            if (Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None && 
                SyncHelper.SyncMode == SyncHelper.SyncModeOption.None)
            {
                return; // Don't bother if it doesn't need to change
            }

            Log.d(TAG, "OnSourceProfileChanged() SourceProfile: " + Prefs.Sync.SourceProfile.ToString() + ", SyncMode: " + SyncHelper.SyncMode.ToString() + ", SyncProfileCount: " + SyncHelper.SyncProfileCount.ToString());

            // Choosing a profile while the mode is None and profiles already exist asks the user
            // first; declining undoes the choice.
            if(Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None && 
                SyncHelper.SyncMode == SyncHelper.SyncModeOption.None &&
                SyncHelper.SyncProfileCount > 0)
            {
                if (!SyncHelper.ShowModeChangePrompt(ParentWindow))
                {
                    // The reset is queued on the dispatcher so it runs after the current change
                    // notification returns; when it then arrives here, profile and mode are both
                    // None and the early return is taken.
                    Dispatcher.BeginInvoke(new Action(() => Prefs.Sync.SourceProfile = SyncPrefs.SyncProfileTarget.None));
                    return;
                }
            }

            // Sync is exited when the mode is None, or, under the listed mode and DPC version,
            // when both profiles are None.
            if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.None)
            {
                SyncHelper.ExitSync(5000);
            }
            else if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.DejaOffice &&
                Product.DPCVersion >= 2 && 
                Prefs.Sync.DeviceProfile == SyncPrefs.SyncProfileTarget.None && 
                Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None)
            {
                SyncHelper.ExitSync(5000);
            }

            // Called even when SourceProfile is None, so the target is configured for the cleared
            // state as well.
            SyncHelper.ConfigureProfile(Prefs.Sync.SourceProfile, SyncHelper.ProfileType.Source);

            // Going through SyncModeValue rather than SyncHelper.SyncMode runs the setter, which
            // may launch sync and refreshes bindings.
            if (Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)
            {
                SyncModeValue = (long)SyncHelper.SyncModeOption.DejaOffice;
            }

            SyncHelper.RemoveDisabledProfiles();
        }

        /// <summary>
        /// Subscriptions here must mirror the removals in OnUnloaded; App.CurrentApp events would
        /// otherwise keep a handler on this page after it unloads.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            Prefs.Sync.OnPreferenceChanged += Sync_OnPreferenceChanged;

            App.CurrentApp.SyncProgressChanged += CurrentApp_SyncProgressChanged;
            App.CurrentApp.DJOWMessageReceived += CurrentApp_DJOWMessageReceived;
            App.CurrentApp.SyncError += CurrentApp_SyncError;

            // Eval and update messages exist only when the host is an AppDialog; the checks run
            // after the handlers are attached so their change events reach this page.
            if (ParentWindow is AppDialog)
            {
                AppDialog dlg = ParentWindow as AppDialog;
                dlg.EvalMessageChanged += Dlg_EvalMessageChanged;
                dlg.UpdateMessageChanged += Dlg_UpdateMessageChanged;
                dlg.EvalCheck();
                dlg.CheckForExpiration();
            }

        }

        /// <summary>
        /// Removes exactly the handlers added in OnLoaded.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            Prefs.Sync.OnPreferenceChanged -= Sync_OnPreferenceChanged;

            App.CurrentApp.SyncProgressChanged -= CurrentApp_SyncProgressChanged;
            App.CurrentApp.DJOWMessageReceived -= CurrentApp_DJOWMessageReceived;
            App.CurrentApp.SyncError -= CurrentApp_SyncError;

            if (ParentWindow is AppDialog)
            {
                AppDialog dlg = ParentWindow as AppDialog;

                dlg.EvalMessageChanged -= Dlg_EvalMessageChanged;
                dlg.UpdateMessageChanged -= Dlg_UpdateMessageChanged;
            }
        }

        /// <summary>
        /// Called for every sync preference change; only syncSourceProfile triggers profile
        /// handling, but the main window's Sync Now menu is refreshed for any change.
        /// </summary>
        private void Sync_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            bool bIgnorePreference = false;
            bool bSourceProfileChanged = false;

            if (e.Name.Equals("syncSourceProfile"))
            {
                bSourceProfileChanged = true;
            }

            if (bSourceProfileChanged)
            {
                // bIgnorePreference stays false here, so the condition reduces to ParentWindow
                // being non-null.
                if (ParentWindow != null && 
                    (ParentWindow.IsActive || !bIgnorePreference))
                {
                    OnSourceProfileChanged();
                }
                else
                {
                    Log.d(TAG, "Sync_OnPreferenceChanged() Ignoring profile setting change for this page, another SyncSettingsPage is open (Setup Wizard and Main Window)");
                }
            }

            // MainWindow may be absent or of another type, in which case the menu refresh is
            // skipped.
            MainWindow mainWindow = this.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.UpdateSyncNowContextMenu();
            }
        }

        /// <summary>
        /// Drives the progress option from sync messages: visible and syncing on SyncStart, hidden
        /// and syncing false on SyncEnd.
        /// </summary>
        void CurrentApp_DJOWMessageReceived(object source, App.DJOWMessageReceivedArgs e)
        {
            // Only SyncStart and SyncEnd messages change the progress display.
            if (e.Message == App.DJOWMessage.SyncStart || e.Message == App.DJOWMessage.SyncEnd)
            {
                Log.d(TAG, "CurrentApp_DJOWMessageReceived(" + e.Message.ToString() + ")");
                if (SyncProgressOption != null)
                {
                    // The previous Syncing value is saved before it is overwritten, since the
                    // SyncStart branch needs to know whether a sync was already marked.
                    bool bOldValue = SyncProgressOption.Syncing;
                    SyncProgressOption.Syncing = (e.Message == App.DJOWMessage.SyncStart);
                    SyncProgressOption.IsVisible = SyncProgressOption.Syncing;

                    if (e.Message == App.DJOWMessage.SyncStart)
                    {
                        // A SyncStart message resets the text and percent only when no sync was
                        // marked as running before. This keeps progress that is already in flight.
                        if (!bOldValue)
                        {
                            SyncProgressOption.SyncProgressText = App.GetString("Synchronizing");
                            SyncProgressOption.SyncProgressPercent = 0;
                        }
                        else
                        {
                            Log.d(TAG, "CurrentApp_DJOWMessageReceived() Already syncing, ignoring message");
                        }
                    }
                    else
                    {
                        // A finished sync is shown at 100 percent while the option is hidden.
                        SyncProgressOption.SyncProgressPercent = 100;
                    }
                }
                else
                {
                    Log.d(TAG, "CurrentApp_DJOWMessageReceived() Unable to find SyncProgressOption");
                }
            }
        }

        /// <summary>
        /// Applies partial progress updates: an empty text or a negative percent leaves that part
        /// as it was, so a sender can update only one of them.
        /// </summary>
        void CurrentApp_SyncProgressChanged(object source, App.SyncProgressChangedArgs e)
        {
            if (SyncProgressOption != null)
            {
                if (!String.IsNullOrEmpty(e.Text))
                {
                    SyncProgressOption.SyncProgressText = e.Text;
                }
                if (e.Percent >= 0)
                {
                    SyncProgressOption.SyncProgressPercent = e.Percent;
                }
            }
        }

        /// <summary>
        /// Shows the error text on the progress option, then clears it and hides the option after
        /// about five seconds.
        /// </summary>
        void CurrentApp_SyncError(object source, App.SyncErrorArgs e)
        {
            Log.d(TAG, "CurrentApp_SyncError() " + e.Text);

            if(SyncProgressOption != null)
            {
                SyncProgressOption.SyncError = e.Text;
                // The wait runs on a pool thread and the cleanup continues on the UI
                // synchronization context captured here, so the bound properties are changed on
                // the UI thread without blocking it.
                Task.Run(() => Thread.Sleep(5000)).ContinueWith((T) => { SyncProgressOption.SyncError = null; SyncProgressOption.IsVisible = false; }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                Log.e(TAG, "SyncProgressOption not valid, unable to display message");
            }
        }

        /// <summary>
        /// Creates the one progress option at 0 percent with the sync icon from the dark icon style
        /// and the spin icons, hidden until a sync starts.
        /// </summary>
        private void InitializeSyncProgressData()
        {
            ResourceDictionary dict = App.CurrentApp.IconStyleDark;
            List<BitmapImage> listIcons = App.CurrentApp.SyncSpinIcons;
            SyncProgressOption = new SyncProgressNavigationBarOption(0, App.GetString("Synchronizing"), dict["ImageSync"] as ImageSource, null, null, listIcons);
            SyncProgressOption.IsVisible = false;
        }

        /// <summary>
        /// Brings one floating window in line with its Enabled flag: enabled and closed opens it,
        /// disabled and open closes it by ID, anything else changes nothing; null is ignored.
        /// </summary>
        private void SetupPinnedWindow(Helpers.FloatingWindowHelper floatingWindow)
        {
            if (floatingWindow != null)
            {
                if (floatingWindow.Enabled)
                {
                    if (!App.IsFloatingWindowOpen(floatingWindow))
                    {
                        BasePage.CreateFloatingDialog(floatingWindow);
                    }
                }
                else if (!floatingWindow.Enabled && App.IsFloatingWindowOpen(floatingWindow))
                {
                    App.CurrentApp.ClosePinned(floatingWindow.ID);
                }
            }
        }

        /// <summary>
        /// Reuses the saved month-window entry or appends a new one, enables it, saves it,
        /// positions it and then opens it.
        /// </summary>
        private void CreatePinnedMonthWindow(List<Helpers.FloatingWindowHelper> listFloatingWindows)
        {
            if (listFloatingWindows == null)
            {
                Log.e(TAG, "CreatePinnedMonthWindow() invalid list of floating windows");
                return;
            }

            Helpers.FloatingWindowHelper floatingWindow = null;

            // Looks up an existing month-page entry in the list; when none is found a default one
            // is built and appended, so repeated shows keep a single entry.
            floatingWindow = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, Pages.EventPages.EventMonthPage.NAVIGATE_URI, null, 1);
            if (floatingWindow == null)
            {
                floatingWindow = FloatingWindowMonth;
                listFloatingWindows.Add(floatingWindow);
            }

            if (floatingWindow != null)
            {
                floatingWindow.Enabled = true;
            }

            // The entry is saved before positioning; SetupPositions saves again only when it
            // assigns a default position.
            Prefs.App.SetFloatingWindowInfo(floatingWindow);

            // Positioning runs before SetupPinnedWindow so a new window opens at its computed
            // place.
            SetupPositions(listFloatingWindows);

            SetupPinnedWindow(floatingWindow);
        }
        /// <summary>
        /// A missing saved list becomes an empty one, so the first show creates a new month entry
        /// instead of returning early.
        /// </summary>
        private void CreatePinnedMonthWindow()
        {
            List<Helpers.FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;
            if (listFloatingWindows == null)
            {
                listFloatingWindows = new List<FloatingWindowHelper>();
            }
            CreatePinnedMonthWindow(listFloatingWindows);
        }

        /// <summary>
        /// Builds a new default month-window entry on every read, each with a fresh Guid, so
        /// callers must hold on to the returned instance.
        /// </summary>
        private FloatingWindowHelper FloatingWindowMonth
        {
            get
            {
                FloatingWindowHelper floatingWindow = new FloatingWindowHelper()
                {
                    ID = Guid.NewGuid(),
                    PageDisplayName = App.GetString("AppName"),
                    PageUri = Pages.EventPages.EventMonthPage.NAVIGATE_URI,
                    Parameters = new PageParameters(),
                };
                // The size name is derived from the page URI, and the size comes from the month
                // page's default at position 0,0, which SetupPositions treats as not yet placed.
                floatingWindow.WindowSizeName = BasePage.GetFloatWindowSizeName(floatingWindow.PageUri);
                floatingWindow.WindowSize = new Rect(Pages.EventPages.EventMonthPage.GetFloatDefaultSizeStatic());
                floatingWindow.TitleBarMiniMode = true;
                floatingWindow.Enabled = true;
                floatingWindow.Parameters = new PageParameters();
                // The window opens in calendar-only wing mode.
                floatingWindow.Parameters.Add("wingMode", (long)BaseEventPage.WingMode.CalendarOnly);

                return floatingWindow;
            }
        }

        /// <summary>
        /// Returns the first saved entry whose PageUri equals the month page URI, or null when none
        /// exists or no list is saved.
        /// </summary>
        private FloatingWindowHelper ExistingFloatingWindowMonth
        {
            get
            {
                FloatingWindowHelper existingFloatingWindow = null;
                List<Helpers.FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;
                if (listFloatingWindows != null)
                {
                    foreach (FloatingWindowHelper floatingWindow in listFloatingWindows)
                    {
                        if (floatingWindow.PageUri.Equals(Pages.EventPages.EventMonthPage.NAVIGATE_URI))
                        {
                            existingFloatingWindow = floatingWindow;
                            break;
                        }
                    }
                }
                return existingFloatingWindow;
            }
        }

        /// <summary>
        /// Every saved month entry is disabled, saved and closed, not only the first, and the
        /// bootup flag is cleared even when no list is saved.
        /// </summary>
        private void HidePinnedWindows()
        {
            Log.d(TAG, "HidePinnedWindows()");

            List<Helpers.FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;

            if (listFloatingWindows != null)
            {
                foreach (FloatingWindowHelper floatingWindow in listFloatingWindows)
                {
                    if (floatingWindow.PageUri.Equals(Pages.EventPages.EventMonthPage.NAVIGATE_URI))
                    {
                        floatingWindow.Enabled = false;
                        Prefs.App.SetFloatingWindowInfo(floatingWindow);
                        App.CurrentApp.ClosePinned(floatingWindow.ID);
                    }
                }
            }
            Prefs.App.PinnedShowOnBootup = false;
        }

        /// <summary>
        /// Gives an enabled month window that still sits at 0,0 a default place in the upper half
        /// of the monitor, against its right edge.
        /// </summary>
        private void SetupPositions(List<Helpers.FloatingWindowHelper> listFloatingWindows)
        {
            FloatingWindowHelper floatingWindowCompanionTray = null;

            Rect monitorArea = Rect.Empty;
            Rect hideShowButtonArea = Rect.Empty;

            double spacingWidth = 5;
            double spacingHeight = 5;

            if (listFloatingWindows == null)
            {
                listFloatingWindows = Prefs.App.FloatingWindowInfos;
            }

            MonitorHelper.GetMonitorSizeForWindow(ParentWindow, out monitorArea);

            // Usable area is the monitor inset by 5 on each side and limited to its upper half; a
            // 1920x1080 monitor at 0,0 gives 5,5 sized 1910 by 535.
            hideShowButtonArea = new Rect(monitorArea.X + spacingWidth, monitorArea.Y + spacingHeight, monitorArea.Width - (spacingWidth * 2), (monitorArea.Height / 2) - spacingHeight);

            floatingWindowCompanionTray = AppPrefs.FindExistingFloatingDialog(listFloatingWindows, Pages.EventPages.EventMonthPage.NAVIGATE_URI, null, 1);
            if (floatingWindowCompanionTray != null && floatingWindowCompanionTray.Enabled)
            {
                // Only an unplaced window, at 0,0, is moved, so a position the user chose is kept.
                if (floatingWindowCompanionTray.WindowSize.Left == 0 && floatingWindowCompanionTray.WindowSize.Top == 0)
                {
                    // The window is aligned to the area's right edge and given the area's height;
                    // with width 300 in the example area it becomes 1615,5 sized 300 by 535.
                    floatingWindowCompanionTray.WindowSize = new Rect(hideShowButtonArea.Right - floatingWindowCompanionTray.WindowSize.Width, hideShowButtonArea.Y, floatingWindowCompanionTray.WindowSize.Width, hideShowButtonArea.Height);
                    floatingWindowCompanionTray.WindowSize = VerifySize(floatingWindowCompanionTray.WindowSize, hideShowButtonArea);
                    Prefs.App.SetFloatingWindowInfo(floatingWindowCompanionTray);

                    // Narrows the remaining area by the window width plus spacing; in the example
                    // 1910 minus 305 leaves 1605.
                    hideShowButtonArea = ReduceWidth(hideShowButtonArea, floatingWindowCompanionTray.WindowSize.Width + spacingWidth);
                }
            }
        }

        /// <summary>
        /// Pulls a rectangle back into an area when one of the compared edges falls outside,
        /// raising Left and Top to the area's and capping Width and Height at the area's size.
        /// </summary>
        private Rect VerifySize(Rect rectFloatingWindow, Rect rectArea)
        {
            if(rectFloatingWindow.Left < rectArea.Left || 
                rectFloatingWindow.Right > rectArea.Right || 
                rectFloatingWindow.Bottom < rectArea.Bottom || 
                rectFloatingWindow.Top > rectArea.Top)
            {
                // For a window at 0,0 sized 400 by 600 in the area 5,5 sized 1910 by 535, Left 0
                // is below 5, so the result is 5,5 sized 400 by 535.
                rectFloatingWindow = new Rect(Math.Max(rectFloatingWindow.Left, rectArea.Left),
                    Math.Max(rectFloatingWindow.Top, rectArea.Top),
                    Math.Min(rectFloatingWindow.Width, rectArea.Width),
                    Math.Min(rectFloatingWindow.Height, rectArea.Height));
            }

            return rectFloatingWindow;
        }

        /// <summary>
        /// Keeps position and height and subtracts from the width, never going below 0.
        /// </summary>
        private Rect ReduceWidth(Rect rect, double dWidth)
        {
            return new Rect(rect.Left, rect.Top, Math.Max(rect.Width - dWidth, 0), rect.Height);
        }

        /// <summary>
        /// Read from the host AppDialog on each access and returns null when there is no parent
        /// window; Dlg_EvalMessageChanged raises the change so bindings re-read it.
        /// </summary>
        public string EvalMessage
        {
            get
            {
                if (ParentWindow == null) return null;
                return (ParentWindow as AppDialog).EvalMessage;
            }
        }

        /// <summary>
        /// Read from the host AppDialog the same way, refreshed through Dlg_UpdateMessageChanged.
        /// </summary>
        public string UpdateMessage
        {
            get
            {
                if (ParentWindow == null) return null;
                return (ParentWindow as AppDialog).UpdateMessage;
            }
        }

        /// <summary>
        /// Ctrl+click on the update link opens registration instead of downloading the update.
        /// </summary>
        private void HyperlinkUpdateMessage_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marked handled so the navigation request does not continue routing.
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                AppDialog dlg = ParentWindow as AppDialog;
                if (dlg != null)
                {
                    dlg.ShowRegistration();
                }
            }
            else
            {
                AppDialog dlg = ParentWindow as AppDialog;
                if (dlg != null)
                {
                    dlg.DownloadUpdate();
                }
            }
        }

        /// <summary>
        /// The eval link always opens registration when the host is an AppDialog.
        /// </summary>
        private void HyperlinkEvalMessage_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;
            AppDialog dlg = ParentWindow as AppDialog;
            if (dlg != null)
            {
                dlg.ShowRegistration();
            }
        }

        /// <summary>
        /// Only re-announces UpdateMessage; the value itself is read from the dialog by the
        /// property getter.
        /// </summary>
        private void Dlg_UpdateMessageChanged(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("UpdateMessage");
        }

        private void Dlg_EvalMessageChanged(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("EvalMessage");
        }
        /// <summary>
        /// After the base handling, shows the calendar once if setup was opened from this page,
        /// then clears the flag; failures are logged, not rethrown.
        /// </summary>
        protected override void OnSyncEnd()
        {
            base.OnSyncEnd();
            try
            {
                if (ShowCalendarOnSync)
                {
                    ShowCalendar();
                    ShowCalendarOnSync = false;
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "OnSyncEnd()", ex);
            }
        }

        /// <summary>
        /// A changed language preference reloads the application's language resources.
        /// </summary>
        protected override void OnLanguagePrefChanged()
        {
            base.OnLanguagePrefChanged();
            App.CurrentApp.LoadLanguage();
        }

        /// <summary>
        /// After the language changes, profile names are refreshed in place on the existing entries
        /// instead of replacing the list.
        /// </summary>
        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();

            InitializeProfiles(true);
        }
    }
}
