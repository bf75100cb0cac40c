using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using QuaviRex.Pages.OtherPages;
using QuaviRex.Prefs;
using H.NotifyIcon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace QuaviRex
{
    /// <summary>
    /// The rest of App: the state the other pieces read (user, paths, database, preferences,
    /// timers, events), the start of the program and of the library mode, themes, language,
    /// tray icon and the pipes to the mail add-in and the sync program.
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        public const string TAG = "App";

        #region Nested types

        public enum DatabaseOperation
        {
            Create,
            Open,
            Copy,
            Move,
            OpenOnly,
            Ignore
        }

        /// <summary>
        /// Ids of the messages that travel over the pipes between the program, the mail add-in
        /// and the sync program; the numbers are the add-in's (DraneBex DPCHelper.DJOWMessage).
        /// </summary>
        public enum DJOWMessage
        {
            None = -1,
            SyncStart = 0,
            SyncEnd = 1,
            LaunchedMultipleInstance = 2,
            Exit = 3,
            OutlookData = 4,
            OutlookCommand = 5,
            QueryEncryptionPassword = 6,
            SyncProgress = 7,
            OpenEmail = 8,
            OpenSyncSettings = 9,
            DatabaseChanged = 10,
            SyncError = 11,
            RecordChanged = 12,
            Logout = 13,
            CloseDB = 14,
            PreferencesChanged = 15,

            SyncStarting = SyncStart,
            SyncComplete = SyncEnd,
        }

        public enum AppWindow
        {
            None,
            Contacts,
            Settings,
            Tasks,
            Memos,
            Histories,
            Expenses,
            Deals,
            Calendar,
            CalendarWeek,
            CalendarMonth,
            Categories
        }

        /// <summary>
        /// Levels of Database.Users.UserLevel, with SystemAdmin as the bound of the levels that
        /// count as administrators (a lower number means more rights).
        /// </summary>
        public enum UserLevel
        {
            Master = (int)QuaviRex.Database.Users.UserLevel.Master,
            SystemAdmin = 1,
            Full = (int)QuaviRex.Database.Users.UserLevel.Full,
            Limited = (int)QuaviRex.Database.Users.UserLevel.Limited,
            ReadOnly = (int)QuaviRex.Database.Users.UserLevel.ReadOnly
        }

        public class DatabaseChangedArgs : EventArgs
        {
            public string Path;
            public DatabaseChangedArgs(string sPath)
            {
                Path = sPath;
            }
        }
        public delegate void DatabaseChangedHandler(object source, DatabaseChangedArgs e);

        public class SyncProgressChangedArgs : EventArgs
        {
            public string Text;
            public int Percent;
            public SyncProgressChangedArgs(string sText, int iPercent)
            {
                Text = sText;
                Percent = iPercent;
            }
        }
        public delegate void SyncProgressChangedHandler(object source, SyncProgressChangedArgs e);

        public class SyncErrorArgs : EventArgs
        {
            public string Text;
            public SyncErrorArgs(string sText)
            {
                Text = sText;
            }
        }
        public delegate void SyncErrorHandler(object source, SyncErrorArgs e);

        public class DJOWMessageReceivedArgs : EventArgs
        {
            public DJOWMessage Message;
            public DJOWMessageReceivedArgs(DJOWMessage message)
            {
                Message = message;
            }
        }
        public delegate void DJOWMessageReceivedHandler(object source, DJOWMessageReceivedArgs e);

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event DatabaseChangedHandler DatabaseChanged;
        public event RoutedEventHandler DatabaseDecrypted;
        public event RoutedEventHandler DatabaseEncryptionTimedOut;
        public event EventHandler LoginCompleted;
        public event EventHandler LogoutCompleted;
        public event EventHandler PingCompleted;
        public event EventHandler SyncCompleted;
        public event EventHandler TimezoneChangedEvent;
        public event EventHandler StartupCompleted;
        public event SyncProgressChangedHandler SyncProgressChanged;
        public event SyncErrorHandler SyncError;
        public event DJOWMessageReceivedHandler DJOWMessageReceived;

        protected void OnPropertyChanged(string sPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
        }

        #endregion

        #region Core state

        public static App CurrentApp { get; private set; }

        public static QuaviRex.Prefs.Prefs Prefs { get; set; }

        public static QuaviRex.Database.Database DB { get; set; }

        /// <summary>
        /// Text of a string resource; with arguments, the leading run of non-null values fills
        /// {0}, {1}, {2}. Returns null for a key no dictionary holds.
        /// </summary>
        public static string GetString(string sKey, string sValue1 = null, string sValue2 = null, string sValue3 = null)
        {
            if (string.IsNullOrEmpty(sKey))
                return null;

            string sFormat = null;
            try
            {
                Application app = Current;
                if (app != null)
                    sFormat = app.TryFindResource(sKey) as string;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "GetString(" + sKey + ")", ex);
            }

            if (sFormat == null || sValue1 == null)
                return sFormat;

            try
            {
                if (sValue2 == null)
                    return string.Format(sFormat, sValue1);
                if (sValue3 == null)
                    return string.Format(sFormat, sValue1, sValue2);
                return string.Format(sFormat, sValue1, sValue2, sValue3);
            }
            catch (FormatException)
            {
                return sFormat;
            }
        }

        /// <summary>
        /// The build is the second part of the version, which starts with the major one: 2.2002.x
        /// is build 2002 (as the version steps of CheckIfUpdatedVersionSinceLastRun count).
        /// </summary>
        public static int BuildNumber
        {
            get
            {
                Version version = typeof(App).Assembly.GetName().Version;
                if (version == null)
                    return 0;
                return version.Minor;
            }
        }

        public bool SafeMode { get; set; }
        public bool NoImages { get; set; }
        public bool ShowTrayOnLaunch { get; set; }
        public bool ShowPinnedOnLaunch { get; set; }
        public bool ShowReleaseNotesAfterLogin { get; set; }
        public bool NeverShowReleaseNotes { get; set; }
        public bool IsCombinedSyncIcon { get; set; } = true;
        public string BrandingAssemblyName { get; set; }
        public AlarmHelper AlarmManager { get; set; }

        public DayOfWeek FirstDayOfWeek
        {
            get
            {
                if (Prefs != null)
                    return Prefs.Events.FirstDayOfWeek;
                return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            }
        }

        public static bool IsModernStyleSupported
        {
            get { return Environment.OSVersion.Version >= new Version(6, 2); }
        }

        public static double OpacityMainTitle
        {
            get
            {
                object value = Current?.TryFindResource("OpacityDefault");
                return value is double ? (double)value : 1.0;
            }
        }

        public static bool UsePhoneLocalTime
        {
            get
            {
                return Prefs != null &&
                    (Prefs.General.UsePhoneLocalTime == GeneralPrefs.UsePhoneLocalTimeOption.Yes ||
                     Prefs.General.UsePhoneLocalTime == GeneralPrefs.UsePhoneLocalTimeOption.YesHomeTimezone);
            }
        }

        public static bool UsePhoneLocalTimeHomeTZ
        {
            get { return Prefs != null && Prefs.General.UsePhoneLocalTime == GeneralPrefs.UsePhoneLocalTimeOption.YesHomeTimezone; }
        }

        #endregion

        #region Users

        public static long CurrentUserID { get; set; }
        public static string CurrentUserName { get; set; }
        public static QuaviRex.Database.Users.UserLevel CurrentUserLevel { get; set; } = QuaviRex.Database.Users.UserLevel.Master;
        public static bool IsLoggedIn { get; set; }
        private static bool ShowingLoginPrompt { get; set; }

        public static bool IsUserMaster { get { return CurrentUserLevel == QuaviRex.Database.Users.UserLevel.Master; } }
        public static bool IsUserLimited { get { return CurrentUserLevel == QuaviRex.Database.Users.UserLevel.Limited; } }
        public static bool IsUserReadOnly { get { return CurrentUserLevel == QuaviRex.Database.Users.UserLevel.ReadOnly; } }

        // The last login is kept per user of the machine, next to the other settings of the app.
        public static long LastUserID
        {
            get { return RegistryHelper.GetLong(Registry.CurrentUser, RegistryAppPath, "LastUserID", 0); }
            set { RegistryHelper.SetLong(Registry.CurrentUser, RegistryAppPath, "LastUserID", value); }
        }

        public static string LastUserName
        {
            get { return RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPath, "LastUserName", null); }
            set
            {
                if (value == null)
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, RegistryAppPath, "LastUserName");
                else
                    RegistryHelper.SetString(Registry.CurrentUser, RegistryAppPath, "LastUserName", value);
            }
        }

        /// <summary>
        /// Kept only while "remember me" is on, and stored through BasicEncrypt.
        /// </summary>
        public static string LastUserPassword
        {
            get
            {
                try
                {
                    return BasicDecrypt(RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPath, "LastUserData", null));
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "LastUserPassword", ex);
                    return null;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, RegistryAppPath, "LastUserData");
                else
                    RegistryHelper.SetString(Registry.CurrentUser, RegistryAppPath, "LastUserData", BasicEncrypt(value));
            }
        }

        public static bool AutoLogin
        {
            get { return RegistryHelper.GetLong(Registry.CurrentUser, RegistryAppPath, "AutoLogin", 0) != 0; }
            set { RegistryHelper.SetLong(Registry.CurrentUser, RegistryAppPath, "AutoLogin", value ? 1 : 0); }
        }

        /// <summary>
        /// Opens a new conversation with the given users (the current user included) and shows it.
        /// </summary>
        public void StartChat(List<long> listUsers)
        {
            if (DB == null || !DB.IsOpen || listUsers == null || listUsers.Count == 0)
                return;

            List<MultiUserOwnerInfo> owners = new List<MultiUserOwnerInfo>();
            owners.Add(new MultiUserOwnerInfo() { UserID = CurrentUserID, Notify = false });
            foreach (long lUserID in listUsers)
            {
                if (lUserID != CurrentUserID)
                    owners.Add(new MultiUserOwnerInfo() { UserID = lUserID, Notify = true });
            }

            Dictionary<string, object> fields = new Dictionary<string, object>();
            DateTime dtNow = DateTime.UtcNow;
            fields[ChatConversations.Fields.USERID] = CurrentUserID;
            fields[ChatConversations.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(owners);
            fields[ChatConversations.Fields.CREATEDATE] = BaseTable.ToDateTime(dtNow, true);
            fields[ChatConversations.Fields.MODIFIED_HH] = BaseTable.ToDateTime(dtNow, true);
            long lConversationID = DB.ChatConversations.AddRecord(fields);
            Log.d(TAG, "StartChat() conversation " + lConversationID);
            if (lConversationID > 0)
                ChatMessagePage.ShowDialog(lConversationID, MainWindow);
        }

        #endregion

        #region Paths

        private static bool _IsLibrary = false;
        private static string _LibraryName = null;
        private static IntPtr _WindowHandle = IntPtr.Zero;
        private static string _AppDataPath = null;

        /// <summary>
        /// The folder of the database: the one stored under the app's registry key ("DataPath"),
        /// else the brand's default folder. Setting it stores it there.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                if (_AppDataPath == null)
                {
                    _AppDataPath = GetAppDataPathFromRegistry();
                    if (string.IsNullOrWhiteSpace(_AppDataPath))
                        _AppDataPath = Product.AppDataPathDefault;
                }
                return _AppDataPath;
            }
            set
            {
                _AppDataPath = value;
                if (string.IsNullOrWhiteSpace(value))
                    RegistryHelper.DeleteKeyValue(Registry.CurrentUser, RegistryAppPath, "DataPath");
                else
                    RegistryHelper.SetString(Registry.CurrentUser, RegistryAppPath, "DataPath", value);
            }
        }

        public static string GetAppDataPathFromRegistry()
        {
            string sPath = RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPath, "DataPath", null);
            return string.IsNullOrWhiteSpace(sPath) ? Product.AppDataPathDefault : sPath;
        }

        public static string AppPath { get { return Product.AppPath; } }
        public static string AppExeFile { get { return Product.AppExeFile; } }
        public static string DPCExeFileAndPath { get { return Product.DPCSyncExeFileAndPath; } }
        public static string DatabaseFile { get { return Product.DatabaseFile; } }
        public static string DatabaseEncryptedFile { get { return Product.DatabaseEncryptedFile; } }
        public static string RegistryAppPath { get { return Product.RegistryAppPath; } }
        public static string RegistryAppPathCL { get { return Product.RegistryAppPathCL; } }
        public static string BradaVexAppPath { get { return Product.BradaVexAppPath; } }
        public static string BradaVexAppDataPath { get { return Product.BradaVexAppDataPath; } }
        public static string BradaVexAppDataPathInDPCMode { get { return Product.BradaVexAppDataPathInDPCMode; } }
        public static string BradaVexExeFileAndPath { get { return Product.BradaVexExeFileAndPath; } }
        public static int BradaVexBuildNumber { get { return Product.BradaVexBuildNumber; } }

        /// <summary>
        /// The encrypted store counts when it is the one open, or, with none open, when it is the
        /// only store in the folder.
        /// </summary>
        public static bool IsEncryptedDB
        {
            get
            {
                if (DB != null && DB.IsOpen)
                    return DB.IsEncrypted;
                return File.Exists(Path.Combine(AppDataPath, DatabaseEncryptedFile)) && !File.Exists(Path.Combine(AppDataPath, DatabaseFile));
            }
        }

        public static bool IsEncryptionPasswordStored
        {
            get { return CurrentApp != null && !string.IsNullOrEmpty(CurrentApp.SettingEncryptionPassword); }
        }

        public static string DatabaseFileAndPath
        {
            get { return Path.Combine(AppDataPath, IsEncryptedDB ? DatabaseEncryptedFile : DatabaseFile); }
        }

        public static string AttachmentPath { get { return Path.Combine(AppDataPath, "Attachments"); } }
        public static string DeletedAttachmentPath { get { return Path.Combine(AppDataPath, "Deleted Attachments"); } }
        public static string ContactPictureFolderName { get { return "Contact Pictures"; } }
        public static string ContactPicturePath { get { return Path.Combine(AppDataPath, ContactPictureFolderName); } }
        public static string LocationPicturePath { get { return Path.Combine(AppDataPath, "Location Pictures"); } }
        public static string DefaultBackupPath { get { return Path.Combine(AppDataPath, "Backups"); } }
        public static string BackgroundPicturePath { get { return Path.Combine(AppDataPath, "Backgrounds"); } }
        public static string DownloadedUpdatesPath { get { return Path.Combine(AppDataPath, "Updates"); } }
        /// <summary>
        /// The document templates folder chosen in the settings, else the one in the data folder.
        /// </summary>
        public static string TemplatesPath
        {
            get
            {
                string sFolder = Prefs != null ? Prefs.Templates.TemplatesPath : null;
                return string.IsNullOrWhiteSpace(sFolder) ? Path.Combine(AppDataPath, "Templates") : sFolder;
            }
        }
        public static string ReportPath { get { return Path.Combine(AppDataPath, "Reports"); } }
        public static string ReportAppPath { get { return Path.Combine(AppPath, "Reports"); } }
        public static string PreferencesPath { get { return Path.Combine(AppDataPath, "Preferences"); } }
        public static string SpellCheckDictionaryPath { get { return Path.Combine(AppPath, "Dictionaries"); } }
        public static string SpellCheckFile { get { return "custom.lex"; } }
        public static string LogFile { get { return "log.txt"; } }
        public static string ChangeLogFile { get { return "changelog.txt"; } }

        /// <summary>
        /// The backup folder chosen in the settings, else the default one in the data folder.
        /// </summary>
        public static string BackupPath
        {
            get
            {
                string sFolder = Prefs != null ? Prefs.App.BackupFolder : null;
                return string.IsNullOrWhiteSpace(sFolder) ? DefaultBackupPath : sFolder;
            }
        }

        /// <summary>
        /// The picture shown behind the lists: stored as a file name when it sits in
        /// BackgroundPicturePath, else as the full path of a picture used in place.
        /// </summary>
        public static string BackgroundPictureFile
        {
            get
            {
                string sFile = Prefs != null ? Prefs.App.BackgroundCurrentFile : null;
                if (string.IsNullOrWhiteSpace(sFile))
                    return null;
                return Path.IsPathRooted(sFile) ? sFile : Path.Combine(BackgroundPicturePath, sFile);
            }
            set
            {
                if (Prefs == null)
                    return;
                string sFile = value;
                if (!string.IsNullOrWhiteSpace(sFile) && string.Equals(Path.GetDirectoryName(Path.GetFullPath(sFile)).TrimEnd('\\'), Path.GetFullPath(BackgroundPicturePath).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase))
                    sFile = Path.GetFileName(sFile);
                Prefs.App.BackgroundCurrentFile = string.IsNullOrWhiteSpace(sFile) ? null : sFile;
            }
        }

        /// <summary>
        /// The branding assembly ships next to the program as "*Resources.dll"; none for DPC.
        /// </summary>
        public static string BrandingFile
        {
            get
            {
                try
                {
                    string sPath = AppPath;
                    if (string.IsNullOrEmpty(sPath) || !Directory.Exists(sPath))
                        return null;
                    foreach (string sFile in Directory.GetFiles(sPath, "*Resources.dll"))
                    {
                        // "NordeRixResources.dll", not a satellite such as "X.Resources.dll".
                        if (Path.GetFileNameWithoutExtension(sFile).IndexOf('.') < 0)
                            return sFile;
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "BrandingFile", ex);
                }
                return null;
            }
        }

        /// <summary>
        /// The user.config of the .NET settings of this program, used by ClearSettingsFiles.
        /// </summary>
        public static string SettingsFileLocation
        {
            get
            {
                try
                {
                    return System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "SettingsFileLocation", ex);
                    return null;
                }
            }
        }

        #endregion

        #region Instance state

        public TaskbarIcon TaskbarHelper { get; private set; }
        private System.Drawing.Icon _SysTrayIcon = null;
        public System.Drawing.Icon SysTrayIcon
        {
            get
            {
                if (_SysTrayIcon == null)
                {
                    try
                    {
                        _SysTrayIcon = System.Drawing.Icon.ExtractAssociatedIcon(AppExeFile);
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "SysTrayIcon", ex);
                    }
                }
                return _SysTrayIcon;
            }
        }

        private List<System.Drawing.Icon> _SpinIcons = null;
        private int SpinIconOnSpin = 0;
        private System.Threading.Timer SpinTimer = null;

        public List<BitmapImage> SyncSpinIcons
        {
            get
            {
                List<BitmapImage> list = new List<BitmapImage>();
                for (int i = 0; i < 8; i++)
                {
                    BitmapImage image = TryFindResource("SyncSpin" + i) as BitmapImage;
                    if (image != null)
                        list.Add(image);
                }
                return list;
            }
        }

        private bool _IsSyncing = false;
        public bool IsSyncing
        {
            get { return _IsSyncing; }
            set
            {
                if (_IsSyncing == value)
                    return;
                _IsSyncing = value;
                if (_IsSyncing)
                    StartSyncIconSpinning();
                OnPropertyChanged("IsSyncing");
                UpdateTaskbarMenuItems();
            }
        }

        private ResourceDictionary DictionaryTheme = null;
        private ResourceDictionary DictionaryBranding = null;
        private ResourceDictionary DictionaryBrandingLanguage = null;
        private ResourceDictionary DictionaryBrandingLanguageENUS = null;
        private ResourceDictionary DictionaryBrandingTheme = null;
        private ResourceDictionary DictionaryLanguage = null;
        private ResourceDictionary DictionaryBaseLanguage = null;
        private ResourceDictionary DictionaryNoBorders = null;
        private ResourceDictionary DictionaryNoBordersOrPadding = null;
        private ResourceDictionary DictionaryRoundedBorders = null;
        private ResourceDictionary DictionaryIconStyle2023Light = null;
        private ResourceDictionary DictionaryIconStyle2023Dark = null;

        /// <summary>
        /// The dark (black) icons of the 2023 icon style, as shown on light backgrounds.
        /// </summary>
        public ResourceDictionary IconStyleDark
        {
            get
            {
                if (DictionaryIconStyle2023Dark == null)
                {
                    DictionaryIconStyle2023Dark = new ResourceDictionary();
                    DictionaryIconStyle2023Dark.Source = new Uri("/DejaOfficePC;component/Themes/IconStyle2023_Black.xaml", UriKind.RelativeOrAbsolute);
                }
                return DictionaryIconStyle2023Dark;
            }
        }

        private System.Threading.Timer UpdateUserPingTimer = null;
        private System.Threading.Timer EncryptionTimeoutTimer = null;
        private System.Threading.Timer PrivacyTimeoutTimer = null;
        private System.Threading.Timer AutoBackupCheckTimer = null;
        private static System.Threading.Timer RolloverTimer = null;
        private const int PING_INTERVAL_MS = 60 * 1000;
        private const ulong AutoBackupIdleMS = 5 * 60 * 1000;
        private readonly object TimeoutLock = new object();
        private DateTime EncryptionTimeoutTime = DateTime.MinValue;
        private DateTime PrivacyExpiration = DateTime.MinValue;
        private QuaviRex.Prefs.PrivacyPrefs.PasswordMode _EncryptionPasswordType = QuaviRex.Prefs.PrivacyPrefs.PasswordMode.None;
        private Dictionary<string, Dictionary<string, object>> EncyptionTempSettings = new Dictionary<string, Dictionary<string, object>>();
        private DateTime LastPreferenceReload = DateTime.MinValue;
        private bool LoadingPreferences = false;

        #endregion

        #region Start

        public App()
        {
            CurrentApp = this;
            DispatcherUnhandledException += Application_DispatcherUnhandledException;

            // In library mode the host program runs the message loop and no Startup comes: the
            // start is queued behind InitializeLibrary, which merges the dictionaries first.
            if (IsLibrary)
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => StartApplication(new string[0])));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            StartApplication(e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.d(TAG, "OnExit()");
            try
            {
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                SystemEvents.SessionEnded -= SystemEvents_SessionEnded;
                SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
                StopPipeListener();
                if (TaskbarHelper != null)
                    TaskbarHelper.Dispose();
                if (Prefs != null && Prefs.PendingChangesToSave)
                    Prefs.Save();
                if (DB != null)
                    DB.CloseDatabase();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "OnExit()", ex);
            }
            base.OnExit(e);
        }

        /// <summary>
        /// The start: branding, data folder, database (or the prompt for an encrypted one),
        /// preferences and theme, main window, tray and pipes, login, then the checks that run
        /// once the user is in (trial of the add-in, registration, backgrounds, backup, updates).
        /// </summary>
        private void StartApplication(string[] args)
        {
            foreach (string sArg in args ?? new string[0])
            {
                if (string.Equals(sArg, "-tray", StringComparison.InvariantCultureIgnoreCase))
                    ShowTrayOnLaunch = true;
                else if (string.Equals(sArg, "-showpinnedonly", StringComparison.InvariantCultureIgnoreCase))
                    ShowPinnedOnLaunch = true;
            }

            // Nothing may end the program while prompts come before the main window.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Log.Initialize();
            LoadBranding(System.Globalization.CultureInfo.CurrentUICulture.Name);
            Product.Initialize();
            Log.d(TAG, "StartApplication() build " + BuildNumber + ", library=" + IsLibrary + ", data=" + AppDataPath);

            // A second start of the program hands over to the copy that runs (it shows its main
            // window) and ends.
            if (!IsLibrary && SendMessageToRunningCopy(DJOWMessage.LaunchedMultipleInstance))
            {
                Shutdown();
                return;
            }

            // The prompts of a missing folder may end the process: not as a library in a host.
            if (!IsLibrary)
                VerifyCreateDatabaseFolder();
            else
                ValidateDirectory(AppDataPath);
            Log.InitializePath();

            if (InitializeDB(SettingEncryptionPassword))
            {
                InitializeAfterDBCheck();
            }
            else if (File.Exists(Path.Combine(AppDataPath, DatabaseEncryptedFile)))
            {
                ShowOpenEncryptedDatabasePrompt();
            }

            if (Prefs != null)
                LoadTheme(Prefs.General.Theme, Prefs.General.SideMenuColor, Prefs.General.DisplayStyle);

            if (!IsLibrary)
            {
                if (!ShowTrayOnLaunch && !ShowPinnedOnLaunch)
                    ShowMainWindow(AppWindow.None);
                CreateSystemTrayIcon();
                CreatePipeListener();
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                SystemEvents.SessionEnded += SystemEvents_SessionEnded;
                SystemEvents.TimeChanged += SystemEvents_TimeChanged;
                TCPHelper.CheckChat -= TCPHelper_CheckChat;
                TCPHelper.CheckChat += TCPHelper_CheckChat;
                TCPHelper.ListenForChats();
            }

            ShowLoginPrompt();
            LaunchSyncIfSetup();

            if (!IsLibrary)
            {
                // Only now: the login dialog may be the only window, and the pinned windows open
                // after it.
                UpdateShutdownMode();
                CheckOutlookAddinTrial();
                UpdateLaunchOnStartup();

                // The server check of the registration goes over the network, off the UI thread;
                // the trial and expiry checks of the main window follow on the UI thread.
                Task.Run(() =>
                {
                    try
                    {
                        Registration.ServerAutoVerify();
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "Registration.ServerAutoVerify()", ex);
                    }
                }).ContinueWith((T) =>
                {
                    AppDialog dialog = MainWindow as AppDialog;
                    if (dialog != null)
                    {
                        dialog.EvalCheck();
                        dialog.CheckForExpiration();
                    }
                    else
                    {
                        // Started without the main window (-tray, -showpinnedonly): the prompt
                        // comes all the same.
                        AppDialog.CheckForExpiration(null);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                UpdateBackgroundsFromWeb(3000);
                ScheduleNextAutoBackupCheck(60 * 1000);
                Support.CheckForUpdatesAuto(5000, () => (AppMainWindow as AppDialog)?.CheckUpdateMessage(0));
                StartRolloverTimer();
            }
            TouchEncryptionTimeout(true);
            RegisterUserActivityHandlers();

            OnDatabaseChanged();
            StartupCompleted?.Invoke(this, EventArgs.Empty);
        }

        private static bool UserActivityHandlersRegistered = false;

        /// <summary>
        /// A key or a click in any window of the program counts as activity: it pushes back the
        /// relock of an encrypted database and the hiding of private records.
        /// </summary>
        private void RegisterUserActivityHandlers()
        {
            if (UserActivityHandlersRegistered)
                return;
            UserActivityHandlersRegistered = true;
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler((s, e) => OnUserActivity()), true);
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseDownEvent, new System.Windows.Input.MouseButtonEventHandler((s, e) => OnUserActivity()), true);
        }

        private void OnUserActivity()
        {
            if (DB == null || !DB.IsOpen || Prefs == null)
                return;
            TouchEncryptionTimeout();
            TouchPrivacyTimeout();
        }

        /// <summary>
        /// Opens the database in AppDataPath: the plain store, or the encrypted one with the given
        /// password (or the remembered one), and reloads the preferences from it.
        /// </summary>
        public bool InitializeDB(string sPassword = null)
        {
            if (DB != null)
            {
                DB.CloseDatabase();
                DB = null;
            }

            string sFolder = AppDataPath;
            bool bPlainExists = File.Exists(Path.Combine(sFolder, DatabaseFile));
            bool bEncryptedExists = File.Exists(Path.Combine(sFolder, DatabaseEncryptedFile));

            if (string.IsNullOrEmpty(sPassword) && bEncryptedExists && !bPlainExists)
                sPassword = SettingEncryptionPassword;

            QuaviRex.Database.Database db = null;
            if (!string.IsNullOrEmpty(sPassword) && (bEncryptedExists || !bPlainExists))
            {
                db = new QuaviRex.Database.Database(sFolder, DatabaseEncryptedFile, sPassword);
            }
            else if (bEncryptedExists && !bPlainExists)
            {
                Log.d(TAG, "InitializeDB() encrypted database, no password");
                return false;
            }
            else
            {
                db = new QuaviRex.Database.Database(sFolder, DatabaseFile, null);
            }

            Log.d(TAG, "InitializeDB() " + sFolder + (db.IsEncrypted ? " (encrypted)" : ""));
            if (!db.OpenDatabase())
            {
                Log.d(TAG, "InitializeDB() failed: " + db.OpenDatabaseError);
                db.CloseDatabase();
                return false;
            }

            DB = db;
            LoadPreferences();
            CreateDBDirectories();
            return true;
        }

        /// <summary>
        /// What follows an open database: logging as the preferences say, the handlers of the
        /// preferences, date formats, theme, borders, icons, font, language and the alarms.
        /// </summary>
        public void InitializeAfterDBCheck()
        {
            if (DB == null || !DB.IsOpen)
                return;
            Log.d(TAG, "InitializeAfterDBCheck()");

            if (Prefs == null)
                LoadPreferences();

            Log.Enabled = Prefs.App.LoggingEnabled && Prefs.App.LoggingUntil > DateTime.UtcNow;
            if (Log.Enabled)
                Log.Initialize();

            Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;
            Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;
            Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
            Prefs.App.OnPreferenceChanged += App_OnPreferenceChanged;

            DateTimeFormatter.Initialize();
            DateTimeFormatter.UpdateFormats();

            Product.InitializeSettingsForBranding(Product.Brand, Prefs.App.LastAppVersion == 0, Prefs.App.LastAppVersion != BuildNumber);

            LoadTheme(Prefs.General.Theme, Prefs.General.SideMenuColor, Prefs.General.DisplayStyle);
            UpdateUseBorders();
            UpdateIconStyle();
            LoadFont();
            ChangeZoom(Prefs.General.DisplaySize);
            LoadLanguage();

            // Private records start masked or hidden as the privacy settings say (as when the
            // settings page is left).
            MaskPrivateActive = Prefs.Privacy.MaskPrivate;
            HidePrivateActive = Prefs.Privacy.HidePrivate;

            if (AlarmManager == null)
                AlarmManager = new AlarmHelper();
        }

        /// <summary>
        /// Reloads the preferences of the current user from the database into Prefs.
        /// </summary>
        public void LoadPreferences()
        {
            if (DB == null || !DB.IsOpen || DB.Preferences == null)
                return;
            if (LoadingPreferences)
                return;

            LoadingPreferences = true;
            try
            {
                Prefs = DB.Preferences.GetPreferences(Prefs, CurrentUserID);
                LastPreferenceReload = DateTime.Now;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadPreferences()", ex);
            }
            finally
            {
                LoadingPreferences = false;
            }
        }

        /// <summary>
        /// Settings a store gets on its first open (or after an update of the program): the
        /// brand's and the edition's defaults.
        /// </summary>
        public void UpdateDBPreferencesOnLaunch(bool bDatabaseExistedBeforeOpen)
        {
            if (Prefs == null)
                return;
            bool bInitialSetup = !bDatabaseExistedBeforeOpen;
            if (bInitialSetup)
                Product.InitializeSettingsForProduct(Registration.Product, true);
            if (Prefs.PendingChangesToSave)
                Prefs.SaveInBackground();
        }

        /// <summary>
        /// Shows (creating when needed) the main window of the brand, brought to the front on the
        /// given screen; lParam selects a settings page (12: sync) when the screen is Settings.
        /// </summary>
        public void ShowMainWindow(AppWindow window, long lParam = 0)
        {
            if (IsLibrary)
                return;

            // WPF makes the first window MainWindow, which may be a prompt shown before this
            // one: the window of the program is kept apart.
            if (AppMainWindow == null || MainWindowClosed)
            {
                MainWindowClosed = false;
                AppMainWindow = Product.IsLiveDeskCal ? (Window)new DialogLiveDeskCal() : new Pages.MainWindow();
                AppMainWindow.Closed += (s, e) => { MainWindowClosed = true; };
            }
            MainWindow = AppMainWindow;

            if (!MainWindow.IsVisible)
                MainWindow.Show();
            if (MainWindow.WindowState == WindowState.Minimized)
                MainWindow.WindowState = WindowState.Normal;
            MainWindow.Activate();

            Pages.MainWindow mainWindow = MainWindow as Pages.MainWindow;
            if (mainWindow != null && window != AppWindow.None)
                mainWindow.ShowAppWindow(window, lParam);
        }
        private Window AppMainWindow = null;
        private bool MainWindowClosed = false;

        public void ChangeZoom(GeneralPrefs.DisplaySizeOption size)
        {
            double dSize = 12;
            switch (size)
            {
                case GeneralPrefs.DisplaySizeOption.Small: dSize = 11; break;
                case GeneralPrefs.DisplaySizeOption.Large: dSize = 14; break;
            }
            Resources["AppFontSize"] = dSize;
            OnPropertyChanged("Zoom");
        }

        public void LoadFont()
        {
            if (Prefs == null)
                return;
            Resources["AppFontFamily"] = GetFont(Prefs.General.Font, Prefs.General.FontNameOther);
            OnPropertyChanged("Font");
        }

        public FontFamily GetFont(GeneralPrefs.FontOption font, string sOther = null)
        {
            switch (font)
            {
                case GeneralPrefs.FontOption.Arial:
                    return new FontFamily("Arial");
                case GeneralPrefs.FontOption.DejaOffice:
                    return new FontFamily("Segoe UI");
                case GeneralPrefs.FontOption.Other:
                    if (!string.IsNullOrWhiteSpace(sOther))
                        return new FontFamily(sOther);
                    break;
            }
            return SystemFonts.MessageFontFamily;
        }

        /// <summary>
        /// Merges the dictionaries of the theme: the app's own theme, then the branding theme and
        /// the icon style; a dictionary other than the app's (a floating window's) gets its own.
        /// </summary>
        public void LoadTheme(GeneralPrefs.ThemeOption theme, GeneralPrefs.SideMenuColorOption sideMenuColor, GeneralPrefs.DisplayStyleOption displayStyle, ResourceDictionary resources = null, bool bFloating = false)
        {
            if (resources == null)
                resources = Resources;

            string sThemeFile = "Themes/WhiteTheme.xaml";
            switch (theme)
            {
                case GeneralPrefs.ThemeOption.DarkBackground: sThemeFile = "Themes/BlackTheme.xaml"; break;
                case GeneralPrefs.ThemeOption.DarkBackgroundTransparent: sThemeFile = "Themes/BlackThemeTransparent.xaml"; break;
                case GeneralPrefs.ThemeOption.HighContrastDark: sThemeFile = "Themes/BlackThemeHighContrast.xaml"; break;
                case GeneralPrefs.ThemeOption.LightBackgroundTransparent: sThemeFile = "Themes/WhiteThemeTransparent.xaml"; break;
                case GeneralPrefs.ThemeOption.HighContrastLight: sThemeFile = "Themes/WhiteThemeHighContrast.xaml"; break;
            }
            if (NoImages)
                sThemeFile = "Themes/EmptyTheme.xaml";

            try
            {
                for (int i = resources.MergedDictionaries.Count - 1; i >= 0; i--)
                {
                    Uri source = resources.MergedDictionaries[i].Source;
                    if (source != null && source.OriginalString.IndexOf("DejaOfficePC;component/Themes/", StringComparison.InvariantCultureIgnoreCase) >= 0 &&
                        source.OriginalString.IndexOf("IconStyle", StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        resources.MergedDictionaries.RemoveAt(i);
                    }
                }

                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri("/DejaOfficePC;component/" + sThemeFile, UriKind.RelativeOrAbsolute);
                resources.MergedDictionaries.Add(dictionary);
                if (resources == Resources)
                    DictionaryTheme = dictionary;

                // The side menu follows the theme unless a light or dark one is chosen.
                bool bSideMenuLight = sideMenuColor == GeneralPrefs.SideMenuColorOption.Automatic ? GeneralPrefs.IsThemeLight(theme) : sideMenuColor == GeneralPrefs.SideMenuColorOption.LightBackground;
                resources["SideMenuBackgroundColor"] = bSideMenuLight ? Color.FromRgb(0xF0, 0xF0, 0xF0) : Color.FromRgb(0x20, 0x20, 0x20);
                resources["SideMenuForegroundBrush"] = bSideMenuLight ? Brushes.Black : Brushes.White;
                resources["DisplayStyleModern"] = displayStyle == GeneralPrefs.DisplayStyleOption.Modern || displayStyle == GeneralPrefs.DisplayStyleOption.New;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadTheme(" + theme + ")", ex);
            }

            LoadBrandingTheme(theme, sideMenuColor, resources, bFloating);
            UpdateIconStyle(resources, theme);

            if (resources == Resources)
                OnPropertyChanged("Theme");
        }

        /// <summary>
        /// Merges the strings of the chosen language over the en-US base strings; a language
        /// without a dictionary keeps the base ones.
        /// </summary>
        public void LoadLanguage()
        {
            string sLocale = "en-US";
            if (Prefs != null && !string.IsNullOrWhiteSpace(Prefs.General.LanguageCode))
            {
                sLocale = Prefs.General.LanguageCode.ToLowerInvariant();
                if (!string.IsNullOrWhiteSpace(Prefs.General.LanguageCountry))
                    sLocale += "-" + Prefs.General.LanguageCountry.ToUpperInvariant();
            }

            if (DictionaryBaseLanguage == null)
            {
                foreach (ResourceDictionary dictionary in Resources.MergedDictionaries)
                {
                    if (dictionary.Source != null && dictionary.Source.OriginalString.IndexOf("Strings.en-US.xaml", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        DictionaryBaseLanguage = dictionary;
                        break;
                    }
                }
            }

            if (DictionaryLanguage != null)
            {
                Resources.MergedDictionaries.Remove(DictionaryLanguage);
                DictionaryLanguage = null;
            }

            if (!string.Equals(sLocale, "en-US", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    ResourceDictionary dictionary = new ResourceDictionary();
                    dictionary.Source = new Uri("/DejaOfficePC;component/Strings/Strings." + sLocale + ".xaml", UriKind.RelativeOrAbsolute);
                    DictionaryLanguage = dictionary;
                    Resources.MergedDictionaries.Add(DictionaryLanguage);
                }
                catch (Exception ex)
                {
                    Log.d(TAG, "LoadLanguage() no strings for " + sLocale + ", using en-US (" + ex.Message + ")");
                    DictionaryLanguage = null;
                }
            }

            LoadBrandingLanguage(sLocale);
            OnPropertyChanged("Language");
        }

        #endregion

        #region Pinned windows

        public void ShowPinned()
        {
            if (Prefs == null || IsLibrary)
                return;
            List<FloatingWindowHelper> listFloatingWindows = Prefs.App.FloatingWindowInfos;
            if (listFloatingWindows == null)
                return;
            foreach (FloatingWindowHelper floatingWindow in listFloatingWindows)
            {
                if (floatingWindow != null && floatingWindow.Enabled && !IsFloatingWindowOpen(floatingWindow))
                    BasePage.CreateFloatingDialog(floatingWindow);
            }
        }

        /// <summary>
        /// Closes every pinned window, saving its place first when asked.
        /// </summary>
        public void HidePinned(bool bSaveInfo)
        {
            List<Window> list = new List<Window>();
            foreach (Window window in Windows)
            {
                DialogWindow dw = window as DialogWindow;
                if (dw != null && dw.PageDialog != null && dw.PageDialog.FloatingID != Guid.Empty)
                    list.Add(dw);
            }
            foreach (DialogWindow dw in list)
            {
                if (bSaveInfo)
                    dw.PageDialog.SaveFloatingWindowInfo();
                dw.Close();
            }
        }

        public void ClosePinned(Guid id)
        {
            foreach (Window window in Windows)
            {
                DialogWindow dw = window as DialogWindow;
                if (dw != null && dw.PageDialog != null && dw.PageDialog.FloatingID == id)
                {
                    dw.Close();
                    break;
                }
            }
        }

        #endregion

        #region Timers

        /// <summary>
        /// With automatic rollover on, moves the open tasks (and the calls, as the settings say)
        /// to today once a day at the new-day time (minutes after midnight), the way the Today
        /// screen's rollover does; Prefs.Tasks.RolloverDate keeps the day done (yyyyMMdd).
        /// </summary>
        public static void StartRolloverTimer()
        {
            if (RolloverTimer != null)
            {
                RolloverTimer.Dispose();
                RolloverTimer = null;
            }
            if (Prefs == null || !Prefs.Tasks.RolloverAuto)
                return;

            DateTime dtNow = DateTime.Now;
            DateTime dtToday = dtNow.Date.AddMinutes(Prefs.Tasks.RolloverTime);
            long lToday = long.Parse(dtNow.ToString("yyyyMMdd"));
            DateTime dtNext = (dtNow >= dtToday && Prefs.Tasks.RolloverDate != lToday) ? dtNow : (dtNow < dtToday ? dtToday : dtToday.AddDays(1));
            long lDueMS = Math.Max(0, (long)(dtNext - dtNow).TotalMilliseconds);
            Log.d(TAG, "StartRolloverTimer() next at " + dtNext);

            RolloverTimer = new System.Threading.Timer((state) =>
            {
                Application app = Current;
                if (app == null)
                    return;
                app.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (DB != null && DB.IsOpen && Prefs != null && Prefs.Tasks.RolloverAuto)
                        {
                            Log.d(TAG, "RolloverTimer rolling over tasks");
                            DB.RolloverTasks(QuaviRex.Database.Database.RolloverType.All, Prefs.Tasks.ClearAlarmOnRollover);
                            if (Prefs.Events.RolloverCalls)
                                DB.RolloverCalls(Prefs.Tasks.ClearAlarmOnRollover, Prefs.Events.RolloverCalls, Prefs.Tasks.RolloverCalls);
                            Prefs.Tasks.RolloverDate = long.Parse(DateTime.Now.ToString("yyyyMMdd"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "RolloverTimer", ex);
                    }
                    StartRolloverTimer();
                }));
            }, null, lDueMS, Timeout.Infinite);
        }

        #endregion

        #region Tray icon

        public void CreateSystemTrayIcon()
        {
            if (IsLibrary)
                return;

            try
            {
                if (TaskbarHelper == null)
                {
                    TaskbarHelper = new TaskbarIcon();
                    TaskbarHelper.TrayMouseDoubleClick += (s, e) => ShowMainWindow(AppWindow.None);
                    TaskbarHelper.ForceCreate(false);
                }
                TaskbarHelper.Icon = IsSyncing && _SpinIcons != null && _SpinIcons.Count > 0 ? _SpinIcons[0] : SysTrayIcon;
                TaskbarHelper.ToolTipText = GetString("AppName");
                TaskbarHelper.Visibility = Visibility.Visible;
                UpdateTaskbarMenuItems();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CreateSystemTrayIcon()", ex);
            }
        }

        public void UpdateTaskbarMenuItems()
        {
            if (TaskbarHelper == null)
                return;

            ContextMenu menu = new ContextMenu();
            menu.Items.Add(CreateTrayMenuItem(GetString("Open"), () => ShowMainWindow(AppWindow.None)));
            if (SyncHelper.SyncInstalled)
            {
                if (IsSyncing)
                    menu.Items.Add(CreateTrayMenuItem(GetString("CancelSync"), OnCancelSync));
                else
                    menu.Items.Add(CreateTrayMenuItem(GetString("SyncNow"), OnSyncNow));
            }
            if (Registration.IsEval)
                menu.Items.Add(CreateTrayMenuItem(GetString("Register"), OnRegister));
            if (IsLoggedIn && Product.IsMultiUserSupported && Prefs != null && Prefs.App.MultiUserEnabled && CurrentUserID > 0)
                menu.Items.Add(CreateTrayMenuItem(GetString("Logout"), OnLogout));
            if (IsDebugMode)
                menu.Items.Add(CreateTrayMenuItem("Debug test", OnDebugTest));
            menu.Items.Add(new Separator());
            menu.Items.Add(CreateTrayMenuItem(GetString("Exit"), () =>
            {
                ShowTrayOnLaunch = false;
                CloseApplication();
                Shutdown();
            }));
            TaskbarHelper.ContextMenu = menu;
        }

        private static MenuItem CreateTrayMenuItem(string sHeader, Action action)
        {
            MenuItem item = new MenuItem();
            item.Header = sHeader;
            item.Click += (s, e) => action();
            return item;
        }

        #endregion

        #region Pipes

        private SellazaPipeHelper PipeListenerSync = null;
        private SellazaPipeHelper PipeListenerOutlookAddin = null;
        private bool PipeListenerCancel = false;
        private int PipeListenerGeneration = 0;

        /// <summary>
        /// The base pipe name both sides read from the app's registry key (made once, here or in
        /// the add-in).
        /// </summary>
        private static string PipeName
        {
            get
            {
                string sPipeName = RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPath, "PipeName", null);
                if (sPipeName == null)
                {
                    sPipeName = "QuaviRex_" + Guid.NewGuid().ToString();
                    RegistryHelper.SetString(Registry.CurrentUser, RegistryAppPath, "PipeName", sPipeName);
                }
                return sPipeName;
            }
        }

        /// <summary>
        /// Sends a message without text to a copy of the program that runs already for this user,
        /// over the base pipe it listens on; false when there is none.
        /// </summary>
        private static bool SendMessageToRunningCopy(DJOWMessage message)
        {
            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            if (System.Diagnostics.Process.GetProcessesByName(current.ProcessName).Length < 2)
                return false;

            return SendMessageToPipe(PipeName, message, null);
        }

        /// <summary>
        /// Sends a message to the add-in's listener pipe: the id, then the text for the messages
        /// that carry one.
        /// </summary>
        public bool SendMessageToOutlookAddin(DJOWMessage message, string sData = null)
        {
            // In the add-in's process only OpenEmail goes to its listener; DatabaseChanged would loop back.
            if (IsLibrary && message != DJOWMessage.OpenEmail)
                return false;
            if (!OutlookMessageHelper.IsOutlookRunning)
                return false;

            return SendMessageToPipe(PipeName + "_OutlookAddinListener", message, sData);
        }

        /// <summary>
        /// Writes the message id, then the text or record type for the messages that carry one.
        /// </summary>
        private static bool SendMessageToPipe(string sName, DJOWMessage message, string sData)
        {
            bool bSent = false;
            SellazaPipeHelper pipe = new SellazaPipeHelper();
            try
            {
                if (pipe.OpenPipes(sName, sName) && pipe.ConnectPipes(1000))
                {
                    SellazaPipeHelper.SellazaPipeParameters parameters = new SellazaPipeHelper.SellazaPipeParameters();
                    parameters.WriteParameterInt((int)message);
                    if (message == DJOWMessage.OpenEmail || message == DJOWMessage.DatabaseChanged)
                        parameters.WriteParameterString(sData ?? "");
                    else if (message == DJOWMessage.RecordChanged)
                        parameters.WriteParameterInt(Convert.ToInt32(sData));
                    bSent = pipe.WriteToPipe(parameters);
                }
                Log.d(TAG, "SendMessageToPipe(" + sName + ", " + message + ") " + (bSent ? "sent" : "not sent"));
            }
            catch (Exception ex)
            {
                Log.e(TAG, "SendMessageToPipe(" + sName + ", " + message + ")", ex);
            }
            finally
            {
                pipe.ClosePipes();
            }
            return bSent;
        }

        /// <summary>
        /// Listens on two pipes: the base one for the sync program's messages, and the add-in's
        /// one for its requests (answered on the same pipe).
        /// </summary>
        public void CreatePipeListener()
        {
            if (IsLibrary || PipeListenerSync != null)
                return;
            PipeListenerCancel = false;
            string sBase = PipeName;
            PipeListenerSync = new SellazaPipeHelper();
            PipeListenerOutlookAddin = new SellazaPipeHelper();
            StartPipeListener(PipeListenerSync, sBase);
            StartPipeListener(PipeListenerOutlookAddin, sBase + "_OutlookAddin");
        }

        public void StopPipeListener()
        {
            PipeListenerCancel = true;
            PipeListenerGeneration++;
            foreach (SellazaPipeHelper pipe in new SellazaPipeHelper[] { PipeListenerSync, PipeListenerOutlookAddin })
            {
                if (pipe == null)
                    continue;
                try
                {
                    pipe.Cancel();
                    pipe.ClosePipes();
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "StopPipeListener()", ex);
                }
            }
            PipeListenerSync = null;
            PipeListenerOutlookAddin = null;
        }

        private void StartPipeListener(SellazaPipeHelper pipe, string sName)
        {
            int iGeneration = PipeListenerGeneration;
            Func<bool> stopped = () => PipeListenerCancel || iGeneration != PipeListenerGeneration;
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (!pipe.CreatePipes(sName, sName))
                    {
                        Log.d(TAG, "StartPipeListener() could not create " + sName);
                        return;
                    }
                    // The server end waits for a client and reads its messages (answering the
                    // queries on the same pipe) until it hangs up; then the pipe is made again for
                    // the next client (ReconnectPipes waits for it).
                    bool bConnected = pipe.ConnectPipes();
                    while (!stopped())
                    {
                        if (bConnected)
                        {
                            SellazaPipeHelper.SellazaPipeParameters parameters = pipe.ReadParametersFromPipe();
                            if (parameters != null)
                            {
                                if (!stopped())
                                    OnPipeMessage(pipe, parameters);
                                continue;
                            }
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                        if (!stopped())
                            bConnected = pipe.ReconnectPipes(Timeout.Infinite);
                    }
                }
                catch (Exception ex)
                {
                    if (!stopped())
                        Log.e(TAG, "StartPipeListener(" + sName + ")", ex);
                }
            });
            thread.IsBackground = true;
            thread.Name = "PipeListener " + sName;
            thread.Start();
        }

        private void OnPipeMessage(SellazaPipeHelper pipe, SellazaPipeHelper.SellazaPipeParameters parameters)
        {
            int iMessage = -1;
            if (!parameters.ReadParameterInt(out iMessage))
                return;
            DJOWMessage message = (DJOWMessage)iMessage;
            Log.d(TAG, "OnPipeMessage(" + message + ")");

            switch (message)
            {
                case DJOWMessage.OutlookData:
                case DJOWMessage.OutlookCommand:
                {
                    int iOutlookMessage = 0;
                    string sData = null;
                    parameters.ReadParameterInt(out iOutlookMessage);
                    if (message == DJOWMessage.OutlookData)
                        parameters.ReadParameterString(out sData);
                    OutlookMessageHelper.OutlookMessage outlookMessage = (OutlookMessageHelper.OutlookMessage)iOutlookMessage;
                    Func<string> handle = () => OutlookMessageHelper.OnOutlookMessage(outlookMessage, sData);
                    // Only the queries wait for their answer; the rest (which may open a dialog)
                    // are queued, so the listener reads the add-in's next request meanwhile.
                    if (outlookMessage == OutlookMessageHelper.OutlookMessage.QueryContactInfo || outlookMessage == OutlookMessageHelper.OutlookMessage.QuerySettingsInfo)
                    {
                        SellazaPipeHelper.SellazaPipeParameters reply = new SellazaPipeHelper.SellazaPipeParameters();
                        reply.WriteParameterString((string)Dispatcher.Invoke(handle) ?? "");
                        pipe.WriteToPipe(reply);
                    }
                    else
                        Dispatcher.BeginInvoke(handle);
                    return;
                }
                case DJOWMessage.SyncProgress:
                {
                    string sText = null;
                    int iPercent = -1;
                    parameters.ReadParameterString(out sText);
                    parameters.ReadParameterInt(out iPercent);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        IsSyncing = true;
                        SyncProgressChanged?.Invoke(this, new SyncProgressChangedArgs(sText, iPercent));
                    }));
                    return;
                }
                case DJOWMessage.SyncError:
                {
                    string sText = null;
                    parameters.ReadParameterString(out sText);
                    Dispatcher.BeginInvoke(new Action(() => SyncError?.Invoke(this, new SyncErrorArgs(sText))));
                    return;
                }
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (message)
                {
                    case DJOWMessage.SyncStart:
                        IsSyncing = true;
                        break;
                    case DJOWMessage.SyncEnd:
                        IsSyncing = false;
                        SyncCompleted?.Invoke(this, EventArgs.Empty);
                        break;
                    case DJOWMessage.LaunchedMultipleInstance:
                        ShowMainWindow(AppWindow.None);
                        break;
                    case DJOWMessage.Exit:
                        ShowTrayOnLaunch = false;
                        CloseApplication();
                        Shutdown();
                        break;
                    case DJOWMessage.QueryEncryptionPassword:
                        OnDJOWMessageQueryEncryptionPassword();
                        break;
                    case DJOWMessage.OpenSyncSettings:
                        OnDJOWMessageOpenSyncSettings();
                        break;
                    case DJOWMessage.Logout:
                        OnLogout();
                        break;
                    case DJOWMessage.PreferencesChanged:
                        LoadPreferences();
                        break;
                }
                DJOWMessageReceived?.Invoke(this, new DJOWMessageReceivedArgs(message));
            }));
        }

        #endregion
    }
}
