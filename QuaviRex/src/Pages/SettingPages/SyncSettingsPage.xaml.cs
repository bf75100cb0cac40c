/*
 * Backs a settings page where the user picks a source profile and a device profile for an external
 * sync helper, chooses which sync mode handles syncing, checks for or downloads the helper, and
 * locks its settings with a password. The constructor builds the two profile option lists and
 * binds the page to itself. LoadParameters then applies navigation flags that hide parts of the
 * page and recomputes whether the mode selector is visible. While loaded, the page listens to sync
 * preference changes, answering profile changes by stopping, reconfiguring and switching mode
 * through SyncHelper, and it refreshes every binding and the version text whenever its window is
 * activated. Most state lives in SyncHelper and Prefs.Sync, and the page's bound properties
 * largely relay to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Data;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Pages.SetupWizard;
using QuaviRex.Prefs;
using QuaviRex.Dialogs;
using static QuaviRex.Dialogs.DialogPrompt;
using QuaviRex.Options;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for SyncSettingsPage.xaml
    /// </summary>
    public partial class SyncSettingsPage : BaseSettingsPage
    {
        /// <summary>
        /// Prefix passed to every Log.d call in this class, so its log lines can be picked out.
        /// </summary>
        private const string TAG = "SyncSettingsPage";

        /// <summary>
        /// Relative URI of this page's XAML, returned by SelfUri so the base page can navigate to
        /// itself.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/SyncSettingsPage.xaml", UriKind.Relative);

        /// <summary>
        /// Keys that LoadParameters reads from the navigation parameters; each flag is applied only
        /// when its key is present, so an absent key leaves the field default in place.
        /// </summary>
        public const string PARAMETER_SHOW_SOURCE = "showSource";
        public const string PARAMETER_SHOW_DEVICE = "showDevice";
        public const string PARAMETER_SHOW_HANDLED_BY = "showHandledBy";
        public const string PARAMETER_SHOW_HEADER = "showHeader";
        public const string PARAMETER_SHOW_DOWNLOAD_ONLY_IF_NOT_INSTALLED = "showDownloadOnlyIfNotInstalled";

        /// <summary>
        /// Option lists bound to the source and device pickers, built once by InitializeProfiles
        /// during construction.
        /// </summary>
        private List<BaseImageOption<SyncPrefs.SyncProfileTarget>> _ProfilesSource;
        private List<BaseImageOption<SyncPrefs.SyncProfileTarget>> _ProfilesDevice;
        /// <summary>
        /// Status text and button caption, both computed by UpdateSyncVersionInfo.
        /// </summary>
        private string _SyncVersionInfo;
        private string _DownloadOrUpdate;
        /// <summary>
        /// The section flags default to showing everything; only navigation parameters or the
        /// constructor's registration check clear them.
        /// </summary>
        private bool _ShowSource = true;
        private bool _ShowDevice = true;
        private bool _ShowHandledBy = true;
        private bool _ShowHeader = true;
        private bool _ShowDownloadOnlyIfNotInstalled;

        /// <summary>
        /// Uri for self-navigation support
        /// </summary>
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        /// <summary>
        /// Top bar control associated with this page
        /// </summary>
        protected override TopBarControl TopBarControl { get { return null; } }

        /// <summary>
        /// Page name to display in window title
        /// </summary>
        protected override string PageDisplayName { get { return App.GetString("SettingsSync"); } }

        /// <summary>
        /// The setter raises change notification, so assigning a new list rebinds the picker;
        /// adding to or removing from the existing list in place would not notify.
        /// </summary>
        public List<BaseImageOption<SyncPrefs.SyncProfileTarget>> ProfilesSource { get { return _ProfilesSource; } set { _ProfilesSource = value; OnPropertyChanged("ProfilesSource"); } }

        public List<BaseImageOption<SyncPrefs.SyncProfileTarget>> ProfilesDevice { get { return _ProfilesDevice; } set { _ProfilesDevice = value; OnPropertyChanged("ProfilesDevice"); } }

        public string SyncVersionInfo { get { return _SyncVersionInfo; } set { _SyncVersionInfo = value; OnPropertyChanged("SyncVersionInfo"); } }

        public string DownloadOrUpdate { get { return _DownloadOrUpdate; } set { _DownloadOrUpdate = value; OnPropertyChanged("DownloadOrUpdate"); } }

        public bool ShowSource { get { return _ShowSource; } set { _ShowSource = value; OnPropertyChanged("ShowSource"); } }
        public bool ShowDevice { get { return _ShowDevice; } set { _ShowDevice = value; OnPropertyChanged("ShowDevice"); } }
        public bool ShowHandledBy { get { return _ShowHandledBy; } set { _ShowHandledBy = value; OnPropertyChanged("ShowHandledBy"); } }
        public bool ShowHeader { get { return _ShowHeader; } set { _ShowHeader = value; OnPropertyChanged("ShowHeader"); } }
        /// <summary>
        /// Also notifies the two derived properties below, because both read this flag and have no
        /// setter of their own to raise notifications.
        /// </summary>
        public bool ShowDownloadOnlyIfNotInstalled { get { return _ShowDownloadOnlyIfNotInstalled; } set { _ShowDownloadOnlyIfNotInstalled = value; OnPropertyChanged("ShowDownloadOnlyIfNotInstalled"); OnPropertyChanged("ShowSyncDownload"); OnPropertyChanged("ShowSyncDownloadButton"); } }

        public bool ShowSyncDownload
        {
            get
            {
                // True always when the flag is off; with the flag on, true only when the helper is
                // not installed or is older than required. Example: flag on, helper installed,
                // Version equal to VersionRequired gives false.
                return !this.ShowDownloadOnlyIfNotInstalled || !this.SyncInstalled || SyncHelper.Version < SyncHelper.VersionRequired;
            }
        }

        public bool ShowSyncDownloadButton
        {
            get
            {
                // The button is hidden whenever DPC sync is supported, whatever ShowSyncDownload
                // says.
                if (Product.IsDPCSyncSupported)
                {
                    return false;
                }
                return this.ShowSyncDownload;
            }
        }

        /// <summary>
        /// Reads the lock state live from SyncHelper instead of from a field. The setter only
        /// starts the password dialog flow and does not itself decide the outcome.
        /// </summary>
        public bool LockSyncSettings
        {
            get { return SyncHelper.IsSettingsPasswordSet; }
            set { SetLockSyncSettings(value); }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public SyncSettingsPage()
        {
            // InitializeComponent has to run first, because InitializeProfiles looks up images
            // with FindResource and needs the XAML resources loaded.
            this.InitializeComponent();

            this.InitializeProfiles();
            // Both lists and the version text are filled before DataContext is set, so the
            // bindings see filled values when they first attach.
            this.UpdateSyncVersionInfo();

            this.DataContext = this;

            // These registrations hide the source picker section.
            if (Registration.IsDPCGoogle || Registration.IsDPCFree)
            {
                this.ShowSource = false;
            }
            // the branded product always uses DejaOffice sync mode
            if (Product.IsNordeRix)
            {
                SyncHelper.SyncMode = SyncHelper.SyncModeOption.DejaOffice;
            }
        }

        /// <summary>
        /// Builds the source and device option lists, each starting with a None entry that has a
        /// null image. Entries are added in display order, some only once SyncHelper.Version
        /// reaches a threshold, and branded products then filter each list. FindResource throws for
        /// a key it cannot find, and the BitmapImage cast throws for a resource of another type, so
        /// every key used here must exist in the page resources as an image.
        /// </summary>
        private void InitializeProfiles()
        {
            // Source
            List<BaseImageOption<SyncPrefs.SyncProfileTarget>> profiles = null;
            profiles = new List<BaseImageOption<SyncPrefs.SyncProfileTarget>>();
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("None"), SyncPrefs.SyncProfileTarget.None, null));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfilePalmDesktop"), SyncPrefs.SyncProfileTarget.PalmDesktop, (BitmapImage)this.FindResource("DriverPalmDesktop")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileTimeAndChaos"), SyncPrefs.SyncProfileTarget.TimeAndChaos, (BitmapImage)this.FindResource("DriverTimeAndChaos")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGoogle"), SyncPrefs.SyncProfileTarget.Google, (BitmapImage)this.FindResource("DriverGoogle")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileOutlook"), SyncPrefs.SyncProfileTarget.Outlook, (BitmapImage)this.FindResource("DriverOutlook")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileOutlookCom"), SyncPrefs.SyncProfileTarget.OutlookCom, (BitmapImage)this.FindResource("DriverOutlookCom")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAct"), SyncPrefs.SyncProfileTarget.Act, (BitmapImage)this.FindResource("DriverAct2005")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileActPremiumCloud"), SyncPrefs.SyncProfileTarget.ActPremiumCloud, (BitmapImage)this.FindResource("DriverActPremiumCloud")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGoldmine"), SyncPrefs.SyncProfileTarget.Goldmine, (BitmapImage)this.FindResource("DriverGoldmine")));
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileIBMNotes"), SyncPrefs.SyncProfileTarget.IBMNotes, (BitmapImage)this.FindResource("DriverIBMNotes")));
            // Entries in these blocks appear only when the installed helper's Version is at or
            // above the given value. With a Version below the first value, only the fixed entries
            // and the final Graph entry are offered.
            if (SyncHelper.Version >= 10015)
            {
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileSalesforce"), SyncPrefs.SyncProfileTarget.Salesforce, (BitmapImage)this.FindResource("DriverSalesforce")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileZoho"), SyncPrefs.SyncProfileTarget.Zoho, (BitmapImage)this.FindResource("DriverZoho")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileMonday"), SyncPrefs.SyncProfileTarget.Monday, (BitmapImage)this.FindResource("DriverMonday")));
            }
            if (SyncHelper.Version >= 10021)
            {
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileThunderbird"), SyncPrefs.SyncProfileTarget.Thunderbird, (BitmapImage)this.FindResource("DriverThunderbird")));
            }
            if (SyncHelper.Version >= 10035)
            {
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileHubSpot"), SyncPrefs.SyncProfileTarget.HubSpot, (BitmapImage)this.FindResource("DriverHubSpot")));
            }
            // Added after the version-gated entries, so it comes last before the branding filter;
            // it reuses the DriverOutlookCom image.
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGraph"), SyncPrefs.SyncProfileTarget.Graph, (BitmapImage)this.FindResource("DriverOutlookCom")));
            // Branded customer specific mods
            if (Product.IsBranded)
            {
                AdjustProfileListForBranding(profiles, true);
            }
            this.ProfilesSource = profiles;

            // Device
            profiles = new List<BaseImageOption<SyncPrefs.SyncProfileTarget>>();
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("None"), SyncPrefs.SyncProfileTarget.None, null));
            // With IsDPCGoogle, the device list holds only None and the Google entry appended
            // after this block.
            if (!Registration.IsDPCGoogle)
            {
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAndroidUSB"), SyncPrefs.SyncProfileTarget.AndroidUSB, (BitmapImage)this.FindResource("DriverAndroid")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAndroidWifi"), SyncPrefs.SyncProfileTarget.AndroidWifi, (BitmapImage)this.FindResource("DriverAndroid")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAndroidCloud"), SyncPrefs.SyncProfileTarget.AndroidCloud, (BitmapImage)this.FindResource("DriverAndroid")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAndroidBluetooth"), SyncPrefs.SyncProfileTarget.AndroidBluetooth, (BitmapImage)this.FindResource("DriverAndroid")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAndroidUSBPacket"), SyncPrefs.SyncProfileTarget.AndroidUSBPacket, (BitmapImage)this.FindResource("DriverAndroid")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAppleUSB"), SyncPrefs.SyncProfileTarget.AppleUSB, (BitmapImage)this.FindResource("DriverApple")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAppleWifi"), SyncPrefs.SyncProfileTarget.AppleWifi, (BitmapImage)this.FindResource("DriverApple")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAppleCloud"), SyncPrefs.SyncProfileTarget.AppleCloud, (BitmapImage)this.FindResource("DriverApple")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileAppleiCloud"), SyncPrefs.SyncProfileTarget.AppleiCloud, (BitmapImage)this.FindResource("DriverApple")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileDejaCloud"), SyncPrefs.SyncProfileTarget.DejaCloud, (BitmapImage)this.FindResource("DriverCloud")));
                profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGraph"), SyncPrefs.SyncProfileTarget.Graph, (BitmapImage)this.FindResource("DriverOutlookCom")));
                // This device entry exists only when Product.IsNordeRix is set, and it is one of
                // the entries the branding filter keeps.
                if (Product.IsNordeRix)
                {
                    profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileNordeRix"), SyncPrefs.SyncProfileTarget.NordeRix, (BitmapImage)this.FindResource("DriverNordeRix")));
                }
            }
            profiles.Add(new BaseImageOption<SyncPrefs.SyncProfileTarget>(App.GetString("SyncProfileGoogle"), SyncPrefs.SyncProfileTarget.Google, (BitmapImage)this.FindResource("DriverGoogle")));
            // Branded customer specific mods
            if (Product.IsBranded)
            {
                // Filtering runs for every branded product but only changes the list when
                // Product.IsNordeRix is set; other branded products keep the full list.
                AdjustProfileListForBranding(profiles, false);
            }
            this.ProfilesDevice = profiles;
        }

        /// <summary>
        /// True when any open SetupWizardDialog currently shows a SyncSettingsPage; the loop stops
        /// at the first match.
        /// </summary>
        private bool IsSetupWizardOpenToSyncSettings
        {
            get
            {
                bool sync = false;

                foreach (Window window in App.CurrentApp.Windows)
                {
                    if (window is SetupWizardDialog)
                    {
                        SetupWizardDialog wizard = window as SetupWizardDialog;
                        if (wizard != null)
                        {
                            if (wizard.CurrentPage is SyncSettingsPage)
                            {
                                sync = true;
                                break;
                            }
                        }
                    }
                }

                return sync;
            }
        }
        /// <summary>
        /// True when the main window shows this page type directly, or as the inner page of a
        /// SettingsPage; only one level of nesting is checked.
        /// </summary>
        private bool IsMainWindowOpenToSyncSettings
        {
            get
            {
                bool sync = false;

                if (App.CurrentApp.MainWindow is MainWindow)
                {
                    MainWindow main = App.CurrentApp.MainWindow as MainWindow;
                    if (main != null)
                    {
                        if (main.CurrentPage is SyncSettingsPage)
                        {
                            sync = true;
                        }
                        else if (main.CurrentPage is SettingsPage)
                        {
                            SettingsPage settings = (main.CurrentPage as SettingsPage);
                            if (settings != null)
                            {
                                if (settings.CurrentPage is SyncSettingsPage)
                                {
                                    sync = true;
                                }
                            }
                        }
                    }
                }

                return sync;
            }
        }
        /// <summary>
        /// Handles every sync preference change while the page is loaded. Profile changes are acted
        /// on only if this page has a parent window and either that window is active or the page is
        /// not open in both the wizard and the main window at once. Example: both windows show the
        /// page and the wizard is active, so only the wizard's copy reconfigures. The main window's
        /// sync menu is refreshed on every change, including unrelated ones.
        /// </summary>
        private void Sync_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            bool bPageOpenInWizard = this.IsSetupWizardOpenToSyncSettings;
            bool bPageOpenInMain = this.IsMainWindowOpenToSyncSettings;

            // avoid triggering updates multiple times if another window is open where this page is displayed (wizard vs main)
            bool bPageOpenInOtherWindow = bPageOpenInWizard && bPageOpenInMain;

            bool bSourceChanged = false;
            bool bDeviceChanged = false;
            // Only these two names set a flag, and the else-if means at most one profile handler
            // runs for one event.
            if (e.Name.Equals("syncSourceProfile"))
            {
                bSourceChanged = true;
            }
            else if (e.Name.Equals("syncDeviceProfile"))
            {
                bDeviceChanged = true;
            }

            if (bSourceChanged || bDeviceChanged)
            {
                if (this.ParentWindow != null && (this.ParentWindow.IsActive || !bPageOpenInOtherWindow))
                {
                    if (bSourceChanged)
                    {
                        this.OnSourceProfileChanged();
                    }
                    if (bDeviceChanged)
                    {
                        this.OnDeviceProfileChanged();
                    }
                }
                else
                {
                    Log.d(TAG, "Sync_OnPreferenceChanged() Ignoring profile setting change for this page, another SyncSettingsPage is open (Setup Wizard and Main Window)");
                }
            }

            // The combined-icon change skips the active-window check, so each loaded copy of the
            // page reacts to it.
            if (e.Name.Equals("syncCombinedIcon"))
            {
                this.OnCombinedIconChanged();
            }

            // when settings changes trigger a change to the sync menu items in the main window

            MainWindow mainWindow = this.MainWindow as MainWindow;
            // Cast with as, so a main window of any other type skips the menu refresh.
            if (mainWindow != null)
            {
                mainWindow.UpdateSyncNowContextMenu();
            }
        }
        /// <summary>
        /// Sets the status text and button caption from three inputs: whether the helper is
        /// installed at or above VersionRequired, whether DPC sync is supported, and whether the
        /// stored UpdateBuildCL is newer than App.BradaVexBuildNumber. Example: installed, not DPC,
        /// UpdateBuildCL above the build number gives the installed text, then the update message
        /// on a new line, and a Download caption.
        /// </summary>
        private void UpdateSyncVersionInfo()
        {
            string executable = SyncHelper.SyncExecutable;
            if (SyncHelper.SyncInstalled && SyncHelper.Version >= SyncHelper.VersionRequired)
            {
                if (Product.IsDPCSyncSupported)
                {
                    this.SyncVersionInfo = App.GetString("DPCSyncInstalled", SyncHelper.VersionWithSubVersion);
                }
                else
                {
                    if (this.Prefs.App.UpdateBuildCL > App.BradaVexBuildNumber)
                    {
                        this.SyncVersionInfo = App.GetString("BradaVexInstalled", SyncHelper.VersionWithSubVersion) + "\r\n" + this.Prefs.App.UpdateUMessageCL;
                    }
                    else
                    {
                        this.SyncVersionInfo = App.GetString("BradaVexInstalled", SyncHelper.VersionWithSubVersion);
                    }
                }

                // The caption depends only on the stored update build, even in the DPC branch
                // where the status text leaves out the update message.
                if (this.Prefs.App.UpdateBuildCL > App.BradaVexBuildNumber)
                {
                    this.DownloadOrUpdate = App.GetString("Download");
                }
                else
                {
                    this.DownloadOrUpdate = App.GetString("CheckForUpdates");
                }
            }
            else
            {
                // Not installed or too old: the text names the required version and the button
                // always offers a download.
                this.SyncVersionInfo = App.GetString("BradaVexNotInstalledOrVersionOld", SyncHelper.VersionRequired.ToString());
                this.DownloadOrUpdate = App.GetString("Download");
            }
        }

        /// <summary>
        /// Either downloads at once or checks for updates first. A download starts directly when
        /// UpdateBuildCL already exceeds App.BradaVexBuildNumber, or when the executable path is
        /// empty, the file is absent or the version is too old. Only an installed, current helper
        /// with no known update reaches the check.
        /// </summary>
        private void ButtonDownloadOrUpdate_Click(object sender, RoutedEventArgs e)
        {
            bool bCheckForUpdates = false;
            string executable = SyncHelper.SyncExecutable;
            if (!String.IsNullOrEmpty(executable) && File.Exists(executable) && SyncHelper.Version >= SyncHelper.VersionRequired)
            {
                if (this.Prefs.App.UpdateBuildCL > App.BradaVexBuildNumber)
                {
                    // If there's an update, go right to download it
                    this.DownloadUpdateForCL();
                }
                else
                {
                    // Check for updates to see if there's new version available
                    bCheckForUpdates = true;
                }
            }
            else
            {
                // If the sync helper isn't installed, we don't need to check for updates
                this.DownloadUpdateForCL();
            }

            if (bCheckForUpdates)
            {
                // The modal delay box is created before the task starts and shown only after the
                // continuation is scheduled. The continuation is posted to this UI context, which
                // cannot run it before ShowDialog starts pumping messages, so the box cannot be
                // closed before it is shown.
                var delay = new DialogDelayBox(App.GetString("CheckingForUpdates"), this.ParentWindow);

                Task.Run(() =>
                {
                    // Runs the update check off the UI thread, so the delay box keeps responding
                    // while it waits.
                    return Support.CheckForUpdatesCL();
                }).ContinueWith((T) =>
                {
                    // Outcomes: a true result with UpdateBuildCL above SyncHelper.Version offers a
                    // download; UpdateBuildCL at or below Version reports no update whatever the
                    // result; a false result with a newer UpdateBuildCL shows nothing.
                    delay.Close();
                    if (T.Result == true && App.Prefs.App.UpdateBuildCL > SyncHelper.Version)
                    {
                        // new version available
                        PromptResult result = DialogPrompt.Show(App.GetString("UpdateAvailable", App.GetString("AppNameBradaVex")) + "\r\n\r\n" + App.GetString("DownloadNow"), PromptType.YesNo);
                        if (result == PromptResult.Yes)
                        {
                            this.DownloadUpdateForCL();
                        }
                    }
                    else if (App.Prefs.App.UpdateBuildCL <= SyncHelper.Version)
                    {
                        // no new version available
                        DialogPrompt.Show(App.GetString("NoUpdatesAvailable", App.GetString("AppNameBradaVex")));
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                delay.ShowDialog();
            }
        }

        /// <summary>
        /// Applies a new source profile to the helper. It returns early when None is chosen outside
        /// DejaOffice mode. Outside that mode, when the helper already has profiles, a real choice
        /// asks to switch modes, and a refusal resets the preference to None. Otherwise it may stop
        /// sync, configures the source profile, switches to DejaOffice mode when a profile is set,
        /// and prunes disabled profiles.
        /// </summary>
        private void OnSourceProfileChanged()
        {
            Log.d(TAG, "OnSourceProfileChanged()");
            // Choosing None while the other sync tool (or no sync mode) is set needs nothing done.
            if (this.Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None && SyncHelper.SyncMode != SyncHelper.SyncModeOption.DejaOffice)
            {
                return;
            }

            Log.d(TAG, "OnSourceProfileChanged() SourceProfile: " + this.Prefs.Sync.SourceProfile.ToString() +
                ", SyncMode: " + SyncHelper.SyncMode.ToString() + 
                ", SyncProfileCount: " + SyncHelper.SyncProfileCount.ToString());

            // if sync already configured in BradaVex, and user changes selection to something besides none
            if (this.Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None &&
                SyncHelper.SyncMode != SyncHelper.SyncModeOption.DejaOffice && 
                SyncHelper.SyncProfileCount > 0 && !SyncHelper.ShowModeChangePrompt(this.ParentWindow))
            {
                // user declined offer to make DejaOffice Sync the prime sync solution, revert selection
                this.Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        // Posted through the Dispatcher, so it runs after this handler returns. If
                        // the assignment raises another preference change with None, the early
                        // return above takes it while the mode is still not DejaOffice.
                        this.Prefs.Sync.SourceProfile = SyncPrefs.SyncProfileTarget.None;
                    }));

                return;
            }

            if (SyncHelper.SyncMode != SyncHelper.SyncModeOption.DejaOffice)
            {
                // The sync process is stopped, with a 5000 ms wait, before reconfiguring when
                // leaving BradaVex mode, or in DejaOffice mode on DPC version 2 or later when both
                // profiles are now None.
                SyncHelper.ExitSync(5000);
            }
            else if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.DejaOffice && Product.DPCVersion >= 2 && 
                this.Prefs.Sync.DeviceProfile == SyncPrefs.SyncProfileTarget.None && this.Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None)
            {
                SyncHelper.ExitSync(5000);
            }
            // Runs for None as well: choosing None in DejaOffice mode gets past the early return,
            // so None is passed to the helper here.
            SyncHelper.ConfigureProfile(this.Prefs.Sync.SourceProfile, SyncHelper.ProfileType.Source);

            if (this.Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)
            {
                // Going through SyncModeValue instead of SyncHelper.SyncMode also runs the
                // setter's notifications and may launch the helper when the mode actually changes.
                this.SyncModeValue = (long)SyncHelper.SyncModeOption.DejaOffice;
            }

            // Reached by every path that configures a profile, including a None selection in
            // DejaOffice mode.
            SyncHelper.RemoveDisabledProfiles();
        }
        /// <summary>
        /// Same flow as OnSourceProfileChanged, applied to the device profile: the same early
        /// return, mode-change prompt, stop conditions and switch to DejaOffice mode. The both-None
        /// stop reads both profiles, so clearing the last remaining profile in DejaOffice mode on
        /// DPC version 2 or later stops sync.
        /// </summary>
        private void OnDeviceProfileChanged()
        {
            Log.d(TAG, "OnDeviceProfileChanged()");
            if (this.Prefs.Sync.DeviceProfile == SyncPrefs.SyncProfileTarget.None && SyncHelper.SyncMode != SyncHelper.SyncModeOption.DejaOffice)
            {
                return;
            }

            Log.d(TAG, "OnDeviceProfileChanged() DeviceProfile: " + this.Prefs.Sync.DeviceProfile.ToString() +
                ", SyncMode: " + SyncHelper.SyncMode.ToString() +
                ", SyncProfileCount: " + SyncHelper.SyncProfileCount.ToString());

            // if sync already configured in BradaVex, and user changes selection to something besides none
            if (this.Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None &&
                SyncHelper.SyncMode != SyncHelper.SyncModeOption.DejaOffice &&
                SyncHelper.SyncProfileCount > 0 && !SyncHelper.ShowModeChangePrompt(this.ParentWindow))
            {
                // user declined offer to make DejaOffice Sync the prime sync solution, revert selection
                this.Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        // Posted for the same reason as the source reset: it runs after this
                        // handler returns.
                        this.Prefs.Sync.DeviceProfile = SyncPrefs.SyncProfileTarget.None;
                    }));

                return;
            }

            // Example: mode BradaVex with no helper profiles skips the prompt; sync is stopped
            // with a 5000 ms wait, the device profile is configured, and then SyncModeValue
            // switches to DejaOffice.
            if (SyncHelper.SyncMode != SyncHelper.SyncModeOption.DejaOffice)
            {
                SyncHelper.ExitSync(5000);
            }
            else if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.DejaOffice && Product.DPCVersion >= 2 &&
                this.Prefs.Sync.DeviceProfile == SyncPrefs.SyncProfileTarget.None && this.Prefs.Sync.SourceProfile == SyncPrefs.SyncProfileTarget.None)
            {
                SyncHelper.ExitSync(5000);
            }
            SyncHelper.ConfigureProfile(this.Prefs.Sync.DeviceProfile, SyncHelper.ProfileType.Device);

            if (this.Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None)
            {
                this.SyncModeValue = (long)SyncHelper.SyncModeOption.DejaOffice;
            }

            SyncHelper.RemoveDisabledProfiles();
        }

        /// <summary>
        /// Opens the helper's setup for the saved source profile, or shows the not-installed
        /// message instead; disabled profiles are pruned in both cases.
        /// </summary>
        private void ButtonSourceSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonSourceSettings_Click()");
            if (SyncHelper.SyncInstalled && SyncHelper.Version >= SyncHelper.VersionRequired)
            {
                SyncHelper.OpenSetup(this.Prefs.Sync.SourceProfile, SyncHelper.ProfileType.Source);
            }
            else
            {
                DialogPrompt.Show(App.GetString("BradaVexNotInstalledOrVersionOld", SyncHelper.VersionRequired.ToString()));
            }

            SyncHelper.RemoveDisabledProfiles();
        }

        /// <summary>
        /// Same flow as the source button, for the saved device profile.
        /// </summary>
        private void ButtonDeviceSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonDeviceSettings_Click()");
            if (SyncHelper.SyncInstalled && SyncHelper.Version >= SyncHelper.VersionRequired)
            {
                SyncHelper.OpenSetup(this.Prefs.Sync.DeviceProfile, SyncHelper.ProfileType.Device);
            }
            else
            {
                DialogPrompt.Show(App.GetString("BradaVexNotInstalledOrVersionOld", SyncHelper.VersionRequired.ToString()));
            }

            SyncHelper.RemoveDisabledProfiles();
        }

        private void DownloadUpdateForCL()
        {
            // Passes the window that hosts this page to the download flow.
            Support.DownloadUpdateForCL(GetWindow(this));
        }

        /// <summary>
        /// Built on first read and cached. The values are SyncModeOption members cast to long, so
        /// the picker binds plain long values.
        /// </summary>
        private List<BaseOption<long>> _SyncModeOptions;
        public List<BaseOption<long>> SyncModeOptions
        {
            get
            {
                if (this._SyncModeOptions == null)
                {
                    this._SyncModeOptions = new List<BaseOption<long>>();
                    this._SyncModeOptions.Add(new BaseOption<long>(App.GetString("AppNameBradaVex"), (long)SyncHelper.SyncModeOption.BradaVex));
                    this._SyncModeOptions.Add(new BaseOption<long>(App.GetString("AppName"), (long)SyncHelper.SyncModeOption.DejaOffice));
                }
                return this._SyncModeOptions;
            }
        }

        /// <summary>
        /// Bridges the mode picker to SyncHelper.SyncMode. Only a real change does any work: it
        /// notifies SyncControlsEnabled, re-raises both profile preferences, then stops sync at
        /// once for BradaVex, or launches the helper for DejaOffice when a profile is set and the
        /// helper is installed. SyncModeValue is notified even when nothing changed, so the picker
        /// rereads the current mode.
        /// </summary>
        public long SyncModeValue
        {
            get
            {
                return (long)SyncHelper.SyncMode;
            }
            set
            {
                // Compared after the cast, so picking the current mode again skips every side
                // effect below.
                if (SyncHelper.SyncMode != (SyncHelper.SyncModeOption)value)
                {
                    SyncHelper.SyncMode = (SyncHelper.SyncModeOption)value;
                    OnPropertyChanged("SyncControlsEnabled");

                    // just in case we're changing profiles without changing mode (currently necessary)
                    this.Prefs.Sync.OnPropertyChanged("syncSourceProfile");
                    this.Prefs.Sync.OnPropertyChanged("syncDeviceProfile");

                    if (SyncHelper.SyncMode == SyncHelper.SyncModeOption.BradaVex)
                    {
                        // Switching to BradaVex stops sync with a 0 ms wait.
                        SyncHelper.ExitSync(0);
                    }
                    else
                    {
                        // restart sync if running in BradaVex mode and it should be in DejaOffice mode
                        if (this.Prefs.Sync.DeviceProfile != SyncPrefs.SyncProfileTarget.None || this.Prefs.Sync.SourceProfile != SyncPrefs.SyncProfileTarget.None)
                        {
                            if (SyncHelper.SyncInstalled)
                            {
                                SyncHelper.Launch();
                            }
                        }
                    }
                }
                OnPropertyChanged("SyncModeValue");
            }
        }

        /// <summary>
        /// Read live from SyncHelper on every call; the blanket notification in
        /// ParentWindow_Activated makes bindings pick up an install done while the window was
        /// inactive.
        /// </summary>
        public bool SyncInstalled
        {
            get
            {
                return SyncHelper.SyncInstalled;
            }
        }

        public bool SyncControlsEnabled
        {
            get
            {
                // Constant, so controls bound to it stay enabled; the mode setter still raises a
                // notification for it.
                return true;
            }
        }

        /// <summary>
        /// Should we use centered layout?
        /// </summary>
        public override bool UseCenteredLayout
        {
            get
            {
                // A hidden header forces the non-centered layout; otherwise the base class
                // decides.
                if (this.ShowHeader == false)
                {
                    return false;
                }
                return base.UseCenteredLayout;
            }
        }
        /// <summary>
        /// On page load, sign up for events
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // A null parent window at load skips the Activated hook; OnUnloaded makes the same
            // check before unhooking.
            if (this.ParentWindow != null)
            {
                this.ParentWindow.Activated += ParentWindow_Activated;
            }
            // Added on each load and removed on each unload, so repeated load and unload cycles
            // leave at most one subscription from this pair.
            this.Prefs.Sync.OnPreferenceChanged += new BasePrefs.PreferenceChangedHandler(Sync_OnPreferenceChanged);
        }

        /// <summary>
        /// On page unload, sign out of events
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            // Removing with a newly built delegate still works, because delegates compare equal by
            // target and method.
            this.Prefs.Sync.OnPreferenceChanged -= new BasePrefs.PreferenceChangedHandler(Sync_OnPreferenceChanged);

            if (this.ParentWindow != null)
            {
                this.ParentWindow.Activated -= ParentWindow_Activated;
            }
        }

        void ParentWindow_Activated(object sender, EventArgs e)
        {
            // Passing null tells listeners that every property changed, which refreshes the
            // install and lock state read live from SyncHelper, since these may have changed while
            // the window was inactive.
            this.OnPropertyChanged(null);

            this.UpdateSyncVersionInfo();
        }

        /// <summary>
        /// Each flag is overwritten only when its key is present. Mode visibility is recomputed
        /// even with no parameters, because it depends on ShowHandledBy.
        /// </summary>
        protected override void LoadParameters()
        {
            base.LoadParameters();

            if (this.Parameters != null)
            {
                if (this.Parameters.Contains(SyncSettingsPage.PARAMETER_SHOW_SOURCE))
                {
                    this.ShowSource = this.Parameters.GetBool(SyncSettingsPage.PARAMETER_SHOW_SOURCE, false);
                }
                if (this.Parameters.Contains(SyncSettingsPage.PARAMETER_SHOW_DEVICE))
                {
                    this.ShowDevice = this.Parameters.GetBool(SyncSettingsPage.PARAMETER_SHOW_DEVICE, false);
                }
                if (this.Parameters.Contains(SyncSettingsPage.PARAMETER_SHOW_HANDLED_BY))
                {
                    this.ShowHandledBy = this.Parameters.GetBool(SyncSettingsPage.PARAMETER_SHOW_HANDLED_BY, false);
                }
                if (this.Parameters.Contains(SyncSettingsPage.PARAMETER_SHOW_HEADER))
                {
                    this.ShowHeader = this.Parameters.GetBool(SyncSettingsPage.PARAMETER_SHOW_HEADER, false);
                }
                if (this.Parameters.Contains(SyncSettingsPage.PARAMETER_SHOW_DOWNLOAD_ONLY_IF_NOT_INSTALLED))
                {
                    this.ShowDownloadOnlyIfNotInstalled = this.Parameters.GetBool(SyncSettingsPage.PARAMETER_SHOW_DOWNLOAD_ONLY_IF_NOT_INSTALLED, false);
                }
            }
            this.UpdateSyncModeVisibility();
        }

        /// <summary>
        /// Set only by UpdateSyncModeVisibility; until that runs, the field holds the enum default,
        /// Visibility.Visible.
        /// </summary>
        private Visibility _SyncModeVisibility;
        public Visibility SyncModeVisibility
        {
            get
            {
                return this._SyncModeVisibility;
            }
            set
            {
                this._SyncModeVisibility = value;
                this.OnPropertyChanged("SyncModeVisibility");
            }
        }

        /// <summary>
        /// Starts visible and collapses the mode picker when any one condition holds: helper not
        /// installed, ShowHandledBy cleared, Product.IsNordeRix set, or DPC sync supported. Each
        /// check can only collapse, so their order does not matter.
        /// </summary>
        private void UpdateSyncModeVisibility()
        {
            Visibility visibility = Visibility.Visible;
            if (!this.SyncInstalled)
            {
                visibility = Visibility.Collapsed;
            }
            if (this.ShowHandledBy == false)
            {
                visibility = Visibility.Collapsed;
            }
            // not supported on the branded product
            if (Product.IsNordeRix)
            {
                visibility = Visibility.Collapsed;
            }
            // no BradaVex in DPC sync, so always DejaOffice mode
            if (Product.IsDPCSyncSupported)
            {
                visibility = Visibility.Collapsed;
            }
            this.SyncModeVisibility = visibility;
        }
        /// <summary>
        /// A null list is ignored. Example: with Product.IsNordeRix the device list ends as just
        /// None and NordeRix, while the source list, which has no NordeRix entry, ends as None and
        /// Outlook.
        /// </summary>
        private void AdjustProfileListForBranding(List<BaseImageOption<SyncPrefs.SyncProfileTarget>> list, bool bIsSource)
        {
            if (list == null)
            {
                return;
            }
            if (Product.IsNordeRix)
            {
                // Walks backwards so RemoveAt does not shift entries not yet checked; only None,
                // NordeRix and Outlook remain.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].Value != SyncPrefs.SyncProfileTarget.None &&
                        list[i].Value != SyncPrefs.SyncProfileTarget.NordeRix &&
                        list[i].Value != SyncPrefs.SyncProfileTarget.Outlook)
                    {
                        list.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// Locking asks for a new password and applies it only when the dialog returns true with a
        /// non-blank password. Unlocking asks for the current password and, if SyncHelper accepts
        /// it, clears the lock by setting an empty password. Cancelling either dialog changes
        /// nothing. LockSyncSettings is notified at the end in every case, so a toggle whose change
        /// did not happen rebinds to the real state.
        /// </summary>
        private void SetLockSyncSettings(bool bLock)
        {
            if (bLock)
            {
                DialogPasswordSet.DialogPasswordSetResult result = DialogPasswordSet.ShowPrompt(this.ParentWindow);
                if (result != null && result.Result == true && !String.IsNullOrWhiteSpace(result.Password))
                {
                    Log.d(TAG, "SetLockSyncSettings() Password set");
                    SyncHelper.SetSettingsPassword(result.Password, new EventHandler(OnSettingsPasswordSet));
                }
            }
            else
            {
                DialogPasswordGet.DialogPasswordGetResult result = DialogPasswordGet.ShowPrompt(this.ParentWindow);
                if (result != null && result.Result == true)
                {
                    if (SyncHelper.CheckSettingsPassword(result.Password))
                    {
                        Log.d(TAG, "SetLockSyncSettings() Password cleared");
                        SyncHelper.SetSettingsPassword("", new EventHandler(OnSettingsPasswordSet));
                    }
                    else
                    {
                        Log.d(TAG, "SetLockSyncSettings() Password incorrect");
                        DialogPrompt.Show(App.GetString("PasswordIncorrect"), DialogPrompt.PromptType.OK);
                    }
                }
            }

            Log.d(TAG, "SetLockSyncSettings(" + bLock.ToString() + ")");
            OnPropertyChanged("LockSyncSettings");
        }

        /// <summary>
        /// Callback handed to SetSettingsPassword; when SyncHelper invokes it, it notifies again so
        /// the lock toggle rereads the state.
        /// </summary>
        private void OnSettingsPasswordSet(object sender, EventArgs e)
        {
            this.OnPropertyChanged("LockSyncSettings");
            Log.d(TAG, "OnSettingsPasswordSet() Locked=" + this.LockSyncSettings.ToString());
        }

        /// <summary>
        /// Restarts a running helper after the combined-icon preference changes. The stop, with a
        /// 10000 ms wait, and the relaunch run in that order on a worker thread, so the UI thread
        /// is not held while waiting. Nothing happens when the helper is not running.
        /// </summary>
        private void OnCombinedIconChanged()
        {
            if (SyncHelper.IsRunning)
            {
                Task.Run(() =>
                {
                    // give it time to exit
                    SyncHelper.ExitSync(10000);
                    SyncHelper.Launch();
                });
            }
        }
    }
}
