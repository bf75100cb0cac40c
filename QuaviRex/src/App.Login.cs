/*
 * Handles app branding, login, logout and database switching for the WPF application object.
 * LoadBranding loads an external resource assembly and merges its main, language and theme
 * dictionaries into Resources, then rewrites default product names in language strings.
 * ShowLoginPrompt authenticates the user: it logs in directly when multi-user is off or
 * unsupported, or when there are no users, and otherwise uses saved credentials or up to three
 * dialog attempts. OnLoginComplete then loads preferences, theme, release notes, sync and the ping
 * timer. OpenOrCreateDatabase closes the current database, logs out, moves or copies files,
 * reopens, and calls ShowLoginPrompt again. The ping timer then updates the user's lastPing on a
 * background thread until logout.
 */
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using H.NotifyIcon;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;

namespace QuaviRex
{
    public partial class App : System.Windows.Application, INotifyPropertyChanged
    {
        #region "Methods"
        /// <summary>
        /// Adds a branded copy of each language string that contains a default product name to
        /// DictionaryBrandingLanguage, so the branded text takes precedence over the base string. A
        /// key is skipped if the branding dictionary or the branding language dictionary already
        /// defines it, so explicit values in the branding assembly win. Example: "About DejaOffice
        /// PC CRM" with full name "X CRM" becomes "About X CRM". The longer name is replaced first,
        /// so the short-name pass finds nothing left to change in it.
        /// </summary>
        public void Rebrand(string sAppNameBranded, string sAppNameFullBranded)
        {
            // Without a loaded branding assembly there is nothing to rebrand against.
            if (DictionaryBranding == null)
                return;
            string sAppNameDefault = "DejaOffice";
            string sAppNameFullDefault = "DejaOffice PC CRM";

            // The active language dictionary is preferred; the base language dictionary is the
            // fallback when no language has been loaded.
            System.Windows.ResourceDictionary dict = DictionaryLanguage;
            if (dict == null)
                dict = DictionaryBaseLanguage;

            if (dict != null)
            {
                string sValue = null;
                string sNewValue = null;
                foreach (String sKey in dict.Keys)
                {
                    sValue = dict[sKey] as string;
                    sNewValue = sValue;
                    if (!string.IsNullOrWhiteSpace(sValue))
                    {
                        if (sValue.IndexOf(sAppNameFullDefault, StringComparison.InvariantCultureIgnoreCase) >= 0)
                            sNewValue = sNewValue.Replace(sAppNameFullDefault, sAppNameFullBranded);
                        if (sValue.IndexOf(sAppNameDefault, StringComparison.InvariantCultureIgnoreCase) >= 0)
                            sNewValue = sNewValue.Replace(sAppNameDefault, sAppNameBranded);

                        // Only keys whose text actually changed are written; unchanged strings are
                        // left to the normal lookup.
                        if (sNewValue != null && !sNewValue.Equals(sValue) && !DictionaryBranding.Contains(sKey))
                        {
                            if (DictionaryBrandingLanguage != null && !DictionaryBrandingLanguage.Contains(sKey))
                                DictionaryBrandingLanguage[sKey] = sNewValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no branding file is configured. Otherwise it derives the assembly
        /// name, loads the assembly and merges its main dictionary. It then loads the branding
        /// strings for sLocaleName and runs the rebrand pass.
        /// </summary>
        public void LoadBranding(string sLocaleName)
        {
            string sFile = App.BrandingFile;
            if (!string.IsNullOrWhiteSpace(sFile))
            {
                System.IO.FileInfo info = new System.IO.FileInfo(sFile);
                // The pack URIs below use the assembly's simple name. Example:
                // "C:\Brand\Custom.dll" gives Name "Custom.dll", Extension ".dll", and "Custom".
                string sAssemblyName = info.Name;
                if (!string.IsNullOrWhiteSpace(info.Extension))
                    sAssemblyName = sAssemblyName.Substring(0, sAssemblyName.Length - info.Extension.Length);

                BrandingAssemblyName = sAssemblyName;

                Log.d(TAG, "LoadBranding() " + sFile + " [" + sAssemblyName + "]");
                if (DictionaryBranding == null)
                {
                    // The assembly is loaded from its file before the dictionary Source is set, so
                    // that the "/Name;component/" pack URI can resolve against it. This happens
                    // only the first time; later calls reuse the dictionary.
                    Assembly asm = Assembly.LoadFrom(sFile);
                    DictionaryBranding = new System.Windows.ResourceDictionary();
                    DictionaryBranding.Source = new Uri("/" + BrandingAssemblyName + ";component/" + "MainResources.xaml", UriKind.RelativeOrAbsolute);
                }
                // Removing and re-adding puts the branding dictionary last in MergedDictionaries.
                // In WPF the last merged dictionary wins a key lookup, so branding overrides
                // anything merged earlier.
                if (DictionaryBranding != null && Resources.MergedDictionaries.Contains(DictionaryBranding))
                    Resources.MergedDictionaries.Remove(DictionaryBranding);
                if (DictionaryBranding != null)
                    Resources.MergedDictionaries.Add(DictionaryBranding);

                // ImageApp is copied into the top-level Resources so it overrides a same-named
                // top-level entry, which a merged dictionary cannot do.
                if (DictionaryBranding != null)
                    Resources["ImageApp"] = DictionaryBranding["ImageApp"];

                LoadBrandingLanguage(sLocaleName);

                Rebrand();
            }
        }

        /// <summary>
        /// Requires BrandingAssemblyName, so it must run after LoadBranding has set it. The en-US
        /// branding strings are merged once as a fallback. The locale dictionary is then added
        /// after them so that its keys take precedence. Errors from each stage are logged
        /// separately, so a failed dictionary load does not stop the rebrand pass.
        /// </summary>
        private void LoadBrandingLanguage(string sLocaleName)
        {
            if (string.IsNullOrWhiteSpace(BrandingAssemblyName))
                return;

            try
            {
                Log.d(TAG, "LoadBrandingLanguage(" + sLocaleName + ")");
                if (DictionaryBrandingLanguageENUS == null)
                {
                    DictionaryBrandingLanguageENUS = new System.Windows.ResourceDictionary();
                    DictionaryBrandingLanguageENUS.Source = new Uri("/" + BrandingAssemblyName + ";component/" + "Strings/strings.en-US.xaml", UriKind.RelativeOrAbsolute);
                    Resources.MergedDictionaries.Add(DictionaryBrandingLanguageENUS);
                }

                // The locale dictionary is rebuilt when none exists or when its Source does not
                // mention the requested locale. Example: Source ".../strings.de-DE.xaml" with
                // sLocaleName "fr-FR" triggers a reload. An empty fallback dictionary has no
                // Source, so it is kept until a new locale is requested.
                if (DictionaryBrandingLanguage == null || 
                    (DictionaryBrandingLanguage.Source != null && DictionaryBrandingLanguage.Source.ToString().IndexOf(sLocaleName, StringComparison.InvariantCultureIgnoreCase) < 0))
                {
                    try
                    {
                        if (DictionaryBrandingLanguage != null && Resources.MergedDictionaries.Contains(DictionaryBrandingLanguage))
                            Resources.MergedDictionaries.Remove(DictionaryBrandingLanguage);

                        System.Windows.ResourceDictionary dict = new System.Windows.ResourceDictionary();
                        dict.Source = new Uri("/" + BrandingAssemblyName + ";component/" + "Strings/strings." + sLocaleName + ".xaml", UriKind.RelativeOrAbsolute);
                        // It is assigned only after Source loads, so a failed load never leaves a
                        // half-built dictionary in the field.
                        DictionaryBrandingLanguage = dict;
                    }
                    catch
                    {
                        // If the language dictionary fails to load, just assume its missing, so we want en_US as a default. So failing here is not a failure
                        DictionaryBrandingLanguage = new System.Windows.ResourceDictionary();
                    }
                }

                // Remove then add keeps the locale dictionary after the en-US one, even when it
                // was not rebuilt.
                if (DictionaryBrandingLanguage != null && Resources.MergedDictionaries != null && Resources.MergedDictionaries.Contains(DictionaryBrandingLanguage))
                    Resources.MergedDictionaries.Remove(DictionaryBrandingLanguage);

                if (DictionaryBrandingLanguage != null)
                    Resources.MergedDictionaries.Add(DictionaryBrandingLanguage);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadBrandingLanguage() (resource dictionaries)", ex);
            }

            try
            {
                Rebrand();

            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadBrandingLanguage() Rebrand()", ex);
            }
        }

        /// <summary>
        /// Swaps the branding theme dictionary in the given resources, or in the application
        /// Resources when null. The ThemeOption selects a theme XAML from the branding assembly.
        /// NoImages replaces the choice with EmptyTheme.xaml.
        /// </summary>
        private void LoadBrandingTheme(QuaviRex.Prefs.GeneralPrefs.ThemeOption theme, QuaviRex.Prefs.GeneralPrefs.SideMenuColorOption sideMenuTheme, System.Windows.ResourceDictionary resources, bool bFloating)
        {
            if (string.IsNullOrWhiteSpace(BrandingAssemblyName))
                return;

            if (resources == null)
                resources = Resources;

            // Base branding theme
            if (DictionaryBrandingTheme != null && resources.MergedDictionaries.Contains(DictionaryBrandingTheme))
                resources.MergedDictionaries.Remove(DictionaryBrandingTheme);

            string sThemeFile = null;
            switch (theme)
            {
                // A ThemeOption that is not listed leaves sThemeFile null, so the URI points at
                // the bare component root.
                case QuaviRex.Prefs.GeneralPrefs.ThemeOption.DarkBackground:
                    sThemeFile = "Themes/BlackTheme.xaml";
                    break;
                case QuaviRex.Prefs.GeneralPrefs.ThemeOption.DarkBackgroundTransparent:
                    sThemeFile = "Themes/BlackThemeTransparent.xaml";
                    break;
                case QuaviRex.Prefs.GeneralPrefs.ThemeOption.HighContrastDark:
                    sThemeFile = "Themes/BlackThemeHighContrast.xaml";
                    break;
                case QuaviRex.Prefs.GeneralPrefs.ThemeOption.LightBackground:
                    sThemeFile = "Themes/WhiteTheme.xaml";
                    break;
                case QuaviRex.Prefs.GeneralPrefs.ThemeOption.LightBackgroundTransparent:
                    sThemeFile = "Themes/WhiteThemeTransparent.xaml";
                    break;
                case QuaviRex.Prefs.GeneralPrefs.ThemeOption.HighContrastLight:
                    sThemeFile = "Themes/WhiteThemeHighContrast.xaml";
                    break;
            }

            // Override
            if (NoImages)
                sThemeFile = "Themes/EmptyTheme.xaml";

            try
            {
                // The new dictionary is assigned before Source is set. If loading throws, an empty
                // dictionary is still merged below and replaces the old theme.
                DictionaryBrandingTheme = new System.Windows.ResourceDictionary();
                DictionaryBrandingTheme.Source = new Uri("/" + BrandingAssemblyName + ";component/" + sThemeFile, UriKind.RelativeOrAbsolute);
            }
            catch {}

            if (DictionaryBrandingTheme != null)
                resources.MergedDictionaries.Add(DictionaryBrandingTheme);
        }

        /// <summary>
        /// Runs on every database open and on logout. IsLoggedIn is cleared first, so a closed
        /// database or a failed prompt leaves the app logged out. Three conditions skip the dialog
        /// and log in directly with the current user ID. ShowingLoginPrompt keeps the prompt from
        /// being shown twice at once.
        /// </summary>
        public static void ShowLoginPrompt()
        {
            IsLoggedIn = false;
            if (DB == null || !DB.IsOpen)
                return;
            if (!Product.IsMultiUserSupported)
            {
                // If the system doesnt support multiuser (CRM or DD only)...auto login as "master" admin
                IsLoggedIn = true;
                LastUserID = CurrentUserID;
                LastUserPassword = "";
                OnLoginComplete(DateTime.MinValue);
                return;
            }

            if (!Prefs.App.MultiUserEnabled)
            {
                // If the system has multiuser turned off...simply log in as "master" admin
                IsLoggedIn = true;
                LastUserID = CurrentUserID;
                LastUserPassword = "";
                OnLoginComplete(DateTime.MinValue);
                return;
            }

            // A database with no user records cannot authenticate anyone, so access is granted
            // without a prompt.
            if (DB.Users.GetRecordCount() <= 0)
            {
                // If the system has no users...we will start up in master admin mode
                IsLoggedIn = true;
                LastUserID = CurrentUserID;
                LastUserPassword = "";
                OnLoginComplete(DateTime.MinValue);
                return;
            }

            // Re-entrant calls, for example from a second database change, return while a prompt
            // is open. Callers that must re-prompt from inside one clear the flag first.
            if (ShowingLoginPrompt)
            {
                Log.d(TAG, "ShowLoginPrompt() Ignoring, already being shown");
                return;
            }

            Log.d(TAG, "ShowLoginPrompt()");
            ShowingLoginPrompt = true;

            try
            {
                // BEGIN: Prompt for user name and password
                bool bDone = false;
                int iAttemptCounter = 0;
                string sUserName = null;
                DateTime dtLastLogin = DateTime.MinValue;
                long lUserId = 0;
                bool bRememberMe = false;
                string sPassword = null;
                bool bIsAutoLogin = false;
                // Defaults to Master; it is overwritten by CheckUsernameAndPassword on a
                // successful check.
                Database.Users.UserLevel userLevel = Database.Users.UserLevel.Master;

                // Saved credentials from a previous "remember me" login are tried silently. If
                // they fail, the normal dialog loop runs.
                if (AutoLogin)
                {
                    if (DB.Users.CheckUsernameAndPassword(LastUserName, LastUserPassword, out lUserId, out sUserName, out dtLastLogin, out userLevel))
                    {
                        bDone = true;
                        bIsAutoLogin = true;
                    }
                }

                // Builds the list for the "open different database" button. MRU folders that no
                // longer hold a plain or encrypted database file are dropped from the saved MRU.
                // The button is offered only if at least one remaining database differs from the
                // one now open.
                bool bOpenDifferentDatabaseEnabled = false;
                List<string> databaseFolders = Prefs.App.LastDatabaseMRU;
                List<string> databaseFilesAndFolders = new List<string>();
                List<string> databaseFoldersFiltered = new List<string>();
                if (databaseFolders != null)
                {
                    string sDatabaseFile = null;
                    foreach (string sDatabaseFolder in databaseFolders)
                    {
                        sDatabaseFile = null;
                        if (System.IO.File.Exists(System.IO.Path.Combine(sDatabaseFolder, DatabaseFile)))
                        {
                            sDatabaseFile = System.IO.Path.Combine(sDatabaseFolder, DatabaseFile);
                        }
                        else if (System.IO.File.Exists(System.IO.Path.Combine(sDatabaseFolder, DatabaseEncryptedFile)))
                        {
                            sDatabaseFile = System.IO.Path.Combine(sDatabaseFolder, DatabaseEncryptedFile);
                        }
                        if (!string.IsNullOrWhiteSpace(sDatabaseFile))
                            databaseFoldersFiltered.Add(sDatabaseFolder);
                        if (!string.IsNullOrWhiteSpace(sDatabaseFile) && !sDatabaseFile.Equals(DatabaseFileAndPath))
                        {
                            databaseFilesAndFolders.Add(sDatabaseFile);
                        }
                        else
                        {
                            Log.d(TAG, "Removing item from MRU: " + sDatabaseFolder);
                        }
                    }
                }
                if (databaseFilesAndFolders.Count > 0)
                    bOpenDifferentDatabaseEnabled = true;

                // The preference is written back only when something was removed, to avoid a
                // needless save.
                if (databaseFolders != null && databaseFoldersFiltered.Count != databaseFolders.Count)
                {
                    Prefs.App.LastDatabaseMRU = databaseFoldersFiltered;
                }

                // Three rejected username/password pairs end the loop. Cancelling the dialog ends
                // it at once, and choosing no folder from the custom button repeats it without
                // counting an attempt.
                while (iAttemptCounter < 3 && !bDone)
                {
                    Dialogs.DialogPasswordGet.DialogPasswordGetResult result = Dialogs.DialogPasswordGet.ShowPromptWithUsername(App.CurrentApp?.MainWindow, LastUserName, bOpenDifferentDatabaseEnabled ? App.GetString("OpenDifferentDatabase") : null);
                    if (result != null && result.Result && result.ClickedCustomButton)
                    {
                        string sSelectedDatabaseFolder = ShowPromptForDatabaseSelection();
                        if (!string.IsNullOrWhiteSpace(sSelectedDatabaseFolder))
                        {
                            // OpenOrCreateDatabase calls ShowLoginPrompt again for the new
                            // database. The flag is cleared first so the re-entrancy guard does
                            // not ignore that call, and this prompt returns without touching login
                            // state.
                            ShowingLoginPrompt = false;
                            App.OpenOrCreateDatabase(sSelectedDatabaseFolder, DatabaseOperation.Open, true);
                            return;
                        }
                    }
                    else if (result != null && result.Result)
                    {
                        if (DB.Users.CheckUsernameAndPassword(result.Username, result.Password, out lUserId, out sUserName, out dtLastLogin, out userLevel))
                        {
                            bDone = true;
                            bRememberMe = result.RememberMe;
                            sPassword = result.Password;
                        }

                        if (!bDone)
                        {
                            // Only a rejected check counts toward the three-attempt limit.
                            Dialogs.DialogPrompt.Show(App.GetString("InvalidUsernamePassword"), DialogPrompt.PromptType.OK);
                            iAttemptCounter++;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                if (bDone)
                {
                    App.CurrentUserName = sUserName;
                    App.CurrentUserID = lUserId;
                    App.CurrentUserLevel = userLevel;
                    App.IsLoggedIn = true;

                    App.LastUserName = App.CurrentUserName;
                    App.LastUserID = App.CurrentUserID;
                    // An auto-login keeps the stored AutoLogin flag and password as they were. A
                    // dialog login stores the password only when "remember me" was ticked and
                    // clears it otherwise.
                    if (!bIsAutoLogin)
                    {
                        App.AutoLogin = bRememberMe;
                        if (App.AutoLogin)
                            App.LastUserPassword = sPassword;
                        else
                            App.LastUserPassword = null;
                    }
                    Log.d(TAG, "Logging in as user: " + App.CurrentUserName + " [" + App.CurrentUserID + "]");
                    OnLoginComplete(dtLastLogin);
                }
                // END: Prompt for user name and password
                if (!bDone)
                {
                    Log.d(TAG, "ShowLoginPrompt() Failed to login, closing app");
                    // As a library the host program keeps running: only the database is closed.
                    if (IsLibrary)
                    {
                        DB.CloseDatabase();
                        DB = null;
                    }
                    else
                    {
                        // At the start the shutdown mode is still explicit: closing the windows alone
                        // would not end the program.
                        App.CurrentApp?.CloseApplication();
                        App.CurrentApp?.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ShowLoginPrompt()", ex);
            }

            // Reached after success, failure or an exception, so the guard is always released
            // except on the early database-switch return, which clears it itself.
            ShowingLoginPrompt = false;
        }

        /// <summary>
        /// Finishes a login. On a first login (dtLastLogin is MinValue) it may ask for a new
        /// password. It then loads preferences and theme, schedules alarms and shows release notes.
        /// Finally it stores the login time and any new password, starts sync and raises
        /// LoginCompleted.
        /// </summary>
        private static void OnLoginComplete(DateTime dtLastLogin)
        {
            Log.d(TAG, "OnLoginComplete()");

            string sPassword = null;

            // If its a new installation with no password, set one
            if (CurrentUserID > 0 && dtLastLogin == DateTime.MinValue)
            {
                bool bPromptForNewPassword = false;
                if (CurrentUserLevel == Database.Users.UserLevel.Master)
                {
                    // Must set password since its master level
                    Dialogs.DialogPrompt.Show(App.GetString("MasterUsersMustHavePassword"), DialogPrompt.PromptType.OK);
                    bPromptForNewPassword = true;
                }

                if (!bPromptForNewPassword && Dialogs.DialogPrompt.Show(App.GetString("SetPasswordForUser"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                {
                    bPromptForNewPassword = true;
                }

                if (bPromptForNewPassword)
                {
                    Dialogs.DialogPasswordSet.DialogPasswordSetResult result = Dialogs.DialogPasswordSet.ShowPrompt(App.CurrentApp?.MainWindow, false, CurrentUserLevel != Database.Users.UserLevel.Master);
                    if (result != null && result.Result)
                    {
                        sPassword = result.Password;
                    }

                    // A master user who cancels or enters an empty password is logged out and
                    // prompted again. This call runs inside the outer ShowLoginPrompt, so the
                    // guard flag is cleared first or the new prompt would be ignored.
                    if (CurrentUserLevel == Database.Users.UserLevel.Master && string.IsNullOrEmpty(sPassword))
                    {
                        // Must set password since its master level
                        Logout();
                        ShowingLoginPrompt = false;
                        ShowLoginPrompt();
                        return;
                    }
                }
            }

            // Read from the open database before preferences are loaded, and passed to
            // UpdateDBPreferencesOnLaunch.
            bool bDBCreatedOnOpen = App.DB != null ? App.DB.DidDatabaseExistBeforeOpen : false;

            App.CurrentApp?.LoadPreferences();
            App.CurrentApp?.UpdateDBPreferencesOnLaunch(bDBCreatedOnOpen);
            App.CurrentApp?.LoadTheme(Prefs.General.Theme, Prefs.General.SideMenuColor, Prefs.General.DisplayStyle);

            // The pinned window is shown when the preference or the launch option asks for it, but
            // never in tray-launch or library mode.
            if ((Prefs != null && Prefs.App.PinnedShowOnLaunch) || App.CurrentApp?.ShowPinnedOnLaunch == true)
            {
                if (App.CurrentApp?.ShowTrayOnLaunch != true && !IsLibrary)
                    App.CurrentApp?.ShowPinned();
            }

            // Fire the alarms
            App.CurrentApp?.AlarmManager?.ScheduleNotifications(true, 5000);

            // The version of the last run, read before the release notes below store this one.
            long lVersionOfLastRun = Prefs.App.LastAppVersion;

            // Show release notes
            if (App.CurrentApp != null)
            {
                // iLastVersion keeps the previous run's version unless this build is newer than
                // the highest build seen so far. Example: last 100, latest 100, build 105 stores
                // 105 in both and passes 105. Last 105, latest 110, build 105 leaves the values
                // and passes 105. With ShowReleaseNotesAfterLogin the value -1 is passed instead.
                long iLastVersion = Prefs.App.LastAppVersion;
                if (iLastVersion != App.BuildNumber)
                    Prefs.App.LastAppVersion = App.BuildNumber;

                // Check if the app version just upgraded (bLastVersionIsLatest)
                if (App.BuildNumber > Prefs.App.LastAppVersionLatest)
                {
                    Prefs.App.LastAppVersionLatest = App.BuildNumber;
                    iLastVersion = App.BuildNumber;
                }

                App.CurrentApp.CheckAndShowReleaseNotes(App.CurrentApp.ShowReleaseNotesAfterLogin ? -1 : iLastVersion);
            }

            // Save off login date
            if (CurrentUserID > 0)
            {
                // A password chosen in the prompt above is stored as a hash with a freshly
                // generated salt; the salt is saved beside it. Timestamps are taken from one
                // UtcNow so the three fields match.
                Dictionary<string, object> fields = new Dictionary<string, object>();
                DateTime dtNowUtc = DateTime.UtcNow;
                if (!string.IsNullOrWhiteSpace(sPassword))
                {
                    int iSaltForPassword = Database.Database.GenerateSalt();
                    fields["salt"] = (long)iSaltForPassword;
                    fields["password"] = Database.Database.HashPassword(sPassword, iSaltForPassword);
                }
                fields["lastLogon"] = BaseTable.ToDateTime(dtNowUtc, true);
                fields["modifiedHH"] = BaseTable.ToDateTime(dtNowUtc, true);
                fields["lastPing"] = BaseTable.ToDateTime(dtNowUtc, true);
                fields["lastIP"] = QuaviRex.Helpers.TCPHelper.NetworkIPAddress;
                DB.Users.UpdateRecord(CurrentUserID, fields);
            }

            // Receives the version read before LastAppVersion was overwritten above.
            App.CurrentApp?.CheckIfUpdatedVersionSinceLastRun(lVersionOfLastRun);

            App.CurrentApp?.LaunchSyncIfSetup();

            App.CurrentApp?.LoadLanguage();

            if (App.CurrentApp?.LoginCompleted != null)
                App.CurrentApp?.LoginCompleted(App.CurrentApp, new System.EventArgs());

            App.CurrentApp?.UpdateTaskbarMenuItems();
            // Started last, once the user record and preferences are in place, because the ping
            // writes to that user's record.
            App.CurrentApp?.StartUserPingTimer();
        }

        public static void Logout()
        {
            Logout(false);
        }

        /// <summary>
        /// Clears the current user back to ID 0 and the Master level, which is also the default
        /// before any login. A manual logout also forgets the saved auto-login password, so the
        /// next prompt does not log back in silently. Preferences are reloaded for the logged-out
        /// state before LogoutCompleted is raised.
        /// </summary>
        public static void Logout(bool bManualLogout)
        {
            Log.d(TAG, "Logout()");
            App.CurrentUserID = 0;
            App.CurrentUserName = null;
            App.IsLoggedIn = false;
            App.CurrentUserLevel = Database.Users.UserLevel.Master;

            if (bManualLogout)
            {
                AutoLogin = false;
                LastUserPassword = null;
            }

            App.CurrentApp?.LoadPreferences();

            if (App.CurrentApp?.LogoutCompleted != null)
                App.CurrentApp?.LogoutCompleted(App.CurrentApp, new System.EventArgs());

            Log.d(TAG, "Logout() completed");
        }

        /// <summary>
        /// A user-initiated logout forgets saved credentials before the prompt is shown again.
        /// </summary>
        private void OnLogout()
        {
            Logout(true);
            UpdateTaskbarMenuItems();
            ShowLoginPrompt();
        }

        /// <summary>
        /// Builds the key by XORing rb with ra byte by byte, decodes the hex input and AES-decrypts
        /// it with ivb. Trailing and leading whitespace is trimmed from the result. Null or empty
        /// input returns null. The key derivation must match BasicEncrypt's for values to
        /// round-trip.
        /// </summary>
        internal static string BasicDecrypt(string sEncrypted)
        {
            byte[] rb = new byte[32]; // key placeholder
            byte[] ivb = new byte[16]; // IV placeholder
            byte[] ra = new byte[32]; // key mask placeholder
            for (int iIndex = 0; iIndex < rb.Length; iIndex++)
                rb[iIndex] = (byte)(rb[iIndex] ^ ra[iIndex]);

            string sDecrypted = null;
            if (sEncrypted != null && sEncrypted.Length > 0)
                sDecrypted = Helpers.AesEncryptionHelper.DecryptString(Helpers.AesEncryptionHelper.FromHexString(sEncrypted), rb, ivb);

            if (sDecrypted != null)
                sDecrypted = sDecrypted.Trim();
            return sDecrypted;
        }

        /// <summary>
        /// Mirrors BasicDecrypt: the same XOR-derived key and IV, AES-encrypts the value and
        /// returns it as a hex string. Null, empty or whitespace-only input is returned unchanged.
        /// </summary>
        internal static string BasicEncrypt(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return value;
            byte[] rb = new byte[32]; // key placeholder
            byte[] ivb = new byte[16]; // IV placeholder
            byte[] ra = new byte[32]; // key mask placeholder
            for (int iIndex = 0; iIndex < rb.Length; iIndex++)
                rb[iIndex] = (byte)(rb[iIndex] ^ ra[iIndex]);            

            return Helpers.AesEncryptionHelper.ToHexString(Helpers.AesEncryptionHelper.EncryptString(value, rb, ivb));

        }

        /// <summary>
        /// Starts the external sync process only when a device or source profile is set. The sync
        /// tool must be installed in this mode, not already running, with at least one profile, and
        /// a user must be logged in.
        /// </summary>
        public void LaunchSyncIfSetup()
        {
            if (Prefs != null)
            {
                // Launch CLSYNC (if its setup)
                if (!(Prefs.Sync.DeviceProfile == QuaviRex.Prefs.SyncPrefs.SyncProfileTarget.None && Prefs.Sync.SourceProfile == QuaviRex.Prefs.SyncPrefs.SyncProfileTarget.None))
                {
                    if (SyncHelper.SyncInstalled && SyncHelper.SyncMode == SyncHelper.SyncModeOption.DejaOffice
                        && !SyncHelper.IsRunning && App.IsLoggedIn && SyncHelper.SyncProfileCount > 0)
                    {
                        Log.d(TAG, "LaunchSyncIfSetup() Launching CL since configured for sync and not running currently");
                        SyncHelper.Launch();
                    }
                }
            }
        }

        /// <summary>
        /// Queues an empty action at ApplicationIdle and blocks until it runs, so all dispatcher
        /// work at higher priority, such as layout and rendering, is processed first. Failures are
        /// only logged.
        /// </summary>
        public static void WaitForUI()
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => { })).Wait();
            }
            catch (System.Exception ex)
            {
                Log.e(TAG, "WaitForUI()", ex);
            }
        }

        /// <summary>
        /// Reads only the modifiedPC column sorted newest first and takes the first row. It returns
        /// DateTime.MinValue for an empty table. The column is read as a stored long and converted
        /// by BaseTable.ToDateTime.
        /// </summary>
        private static DateTime GetLatestModifiedPCContacts()
        {
            DateTime dtLast = DateTime.MinValue;
            using (System.Data.DataTable dt = DB.Contacts.GetRecords(new string[] { "modifiedPC" }, null, null, "modifiedPC DESC", null, 1, 0))
            {
                if (dt != null && dt.Rows.Count > 0)
                    dtLast = BaseTable.ToDateTime((long)dt.Rows[0]["modifiedPC"]);
            }
            return dtLast;
        }

        private static DateTime GetLatestModifiedPCEvents()
        {
            DateTime dtLast = DateTime.MinValue;
            using (System.Data.DataTable dt = DB.Events.GetRecords(new string[] { "modifiedPC" }, null, null, "modifiedPC DESC", null, 1, 0))
            {
                if (dt != null && dt.Rows.Count > 0)
                    dtLast = BaseTable.ToDateTime((long)dt.Rows[0]["modifiedPC"]);
            }
            return dtLast;
        }

        private static DateTime GetLatestModifiedPCHistories()
        {
            DateTime dtLast = DateTime.MinValue;
            using (System.Data.DataTable dt = DB.Histories.GetRecords(new string[] { "modifiedPC" }, null, null, "modifiedPC DESC", null, 1, 0))
            {
                if (dt != null && dt.Rows.Count > 0)
                    dtLast = BaseTable.ToDateTime((long)dt.Rows[0]["modifiedPC"]);
            }
            return dtLast;
        }

        /// <summary>
        /// Returns false without side effects when the folder is blank. It also returns false when
        /// a create, copy or move target is not empty, or when an open target holds neither
        /// database file. Past those checks it closes the current database, logs out and stops
        /// sync, then moves or copies files. It switches AppDataPath when opening, reopens the
        /// database, re-prompts for login and updates the MRU. It returns true even if the new
        /// database fails to open.
        /// </summary>
        public static bool OpenOrCreateDatabase(string sFolder, DatabaseOperation operation, bool bOpenAfterCreate)
        {
            if (string.IsNullOrWhiteSpace(sFolder))
                return false;

            if (operation == DatabaseOperation.Create || operation == DatabaseOperation.Copy || operation == DatabaseOperation.Move)
            {
                if (!Utility.IsFolderEmpty(sFolder))
                    return false;
            }
            else if (operation == DatabaseOperation.Open && !System.IO.File.Exists(System.IO.Path.Combine(sFolder, DatabaseFile)) && !System.IO.File.Exists(System.IO.Path.Combine(sFolder, DatabaseEncryptedFile)))
            {
                return false;
            }

            Log.d(TAG, "OpenOrCreateDatabase(Folder=" + sFolder + ", Operation=" + operation.ToString() + ", OpenAfterCreate=" + bOpenAfterCreate + ")");

            // Captured before AppDataPath can change, for the MRU update at the end.
            string sOldAppPath = AppDataPath;

            // Close the old DB file
            bool bBringUp = false;
            // By operator precedence this is (bOpenAfterCreate and Create) or Open. Copy and Move
            // never bring the pinned window back, and a plain Create does not either.
            if (bOpenAfterCreate && operation == DatabaseOperation.Create || operation == DatabaseOperation.Open)
            {
                bBringUp = true;
            }

            if (bBringUp)
                App.CurrentApp.HidePinned(false);

            if (DB != null)
            {
                DB.CloseDatabase();
                DB = null;
            }

            // Logout also reloads preferences, which now happens with no database open.
            Logout();

            // Parent CL before we move/copy/delete DB files so it closes all connections/files
            if (SyncHelper.SyncInstalled && SyncHelper.IsRunning)
                SyncHelper.ExitSync(3000);

            // A locked file cannot be moved. The current database is reopened and the user is
            // prompted again, so the app is back where it started before returning false.
            if (operation == DatabaseOperation.Move && Utility.IsFileLocked(DatabaseFileAndPath))
            {
                Log.d(TAG, "OpenOrCreateDatabase() failed, db file is locked");
                if (!App.CurrentApp.InitializeDB(null) && System.IO.File.Exists(System.IO.Path.Combine(AppDataPath, DatabaseEncryptedFile)))
                    App.CurrentApp.ShowOpenEncryptedDatabasePrompt();
                ShowLoginPrompt();
                App.CurrentApp?.LaunchSyncIfSetup();
                return false;
            }

            // Create it
            if (sFolder.EndsWith("\\"))
                sFolder = sFolder.Substring(0, sFolder.Length - 1);
            if (!System.IO.Directory.Exists(sFolder))
                System.IO.Directory.CreateDirectory(sFolder);

            // Copy the files in the app data path to the new path
            if (operation == DatabaseOperation.Copy)
                CopyFiles(AppDataPath, sFolder, true);
            if (operation == DatabaseOperation.Move)
                MoveFiles(AppDataPath, sFolder, true);

            // Set the new patth
            if (bOpenAfterCreate || operation == DatabaseOperation.Open)
            {
                // Only an opened database becomes the working path. Log.InitializePath runs right
                // after so log output follows the new location.
                AppDataPath = sFolder;
                Log.InitializePath();
            }

            // Open the new file
            if (!App.CurrentApp.InitializeDB(null) && System.IO.File.Exists(System.IO.Path.Combine(sFolder, DatabaseEncryptedFile)))
            {
                App.CurrentApp.ShowOpenEncryptedDatabasePrompt();
            }
            App.CurrentApp.LoadTheme(Prefs.General.Theme, Prefs.General.SideMenuColor, Prefs.General.DisplayStyle);

            ShowLoginPrompt();

            // Launch CLSYNC (if its setup)
            App.CurrentApp?.LaunchSyncIfSetup();

            if (!bOpenAfterCreate && operation == DatabaseOperation.Create)
            {
                // If we arent going to open the db, close it so we dont leave unnecessary file locks
                Database.Database tempDB = new Database.Database(sFolder, App.DatabaseFile, null);
                tempDB.OpenDatabase();
                tempDB.CloseDatabase();
            }

            if (bBringUp)
            {
                if (Prefs.App.PinnedShowOnLaunch || Prefs.App.PinnedShowOnBootup)
                    App.CurrentApp.ShowPinned();
            }

            // Add new location to MRU
            List<string> mru = Prefs.App.LastDatabaseMRU;
            if (mru == null)
                mru = new List<string>();

            // A moved database no longer exists at the old path, so that path is dropped.
            // Otherwise the old path is kept near the front. The new folder then goes to position
            // 0 and the list is cut to five. Example: [A,B], old A, new C on Open gives [C,A,B].
            if (operation == DatabaseOperation.Move)
                mru.Remove(sOldAppPath);
            else if (!mru.Contains(sOldAppPath))
                mru.Insert(0, sOldAppPath);

            mru.Remove(sFolder);
            mru.Insert(0, sFolder);
            while (mru.Count > 5)
                mru.RemoveAt(5);
            Prefs.App.LastDatabaseMRU = mru;

            // Cached pages may hold data from the previous database, so navigation history is
            // cleared before listeners hear of the change.
            Pages.MainWindow mainWindow = App.CurrentApp.MainWindow as Pages.MainWindow;
            if (mainWindow != null)
                mainWindow.ClearNavigationCache();
            App.CurrentApp?.OnDatabaseChanged();

            if (bOpenAfterCreate && operation == DatabaseOperation.Create)
                App.SetPreferencesForNewDB();

            return true;
        }

        /// <summary>
        /// Tells the Outlook add-in the new database path and rebuilds the tray icon. It then
        /// raises DatabaseChanged with the new AppDataPath and a null sender.
        /// </summary>
        public void OnDatabaseChanged()
        {
            Log.d(TAG, "OnDatabaseChanged()");
            SendMessageToOutlookAddin(DJOWMessage.DatabaseChanged, App.DatabaseFileAndPath);

            CreateSystemTrayIcon();

            if (DatabaseChanged != null)
                DatabaseChanged(null, new App.DatabaseChangedArgs(AppDataPath));
        }

        /// <summary>
        /// OnLastWindowClose is used only when the app is neither a tray app nor hosted as a
        /// library. In the other modes closing windows must not end the process, so an explicit
        /// Shutdown is needed.
        /// </summary>
        private void UpdateShutdownMode()
        {
            if (!ShowTrayOnLaunch && !IsLibrary)
                ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose;
            else
                ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        }

        /// <summary>
        /// Runs on a thread-pool thread from the ping timer. It refreshes the user's lastPing and
        /// modifiedHH and reloads preferences if they are more than five minutes old. It also
        /// checks alarms, shared notifications and chats, then raises PingCompleted on the UI
        /// thread. It returns quietly when no user is logged in or the database is closed, and any
        /// exception is only logged.
        /// </summary>
        public void UpdateCurrentUserPing()
        {
            if (!App.IsLoggedIn)
                return;
            if (App.CurrentUserID <= 0)
                return;

            if (App.DB == null || !DB.IsOpen)
                return;

            try
            {
                Log.d(TAG, "UpdateCurrentUserPing()");

                DateTime dtNow = System.DateTime.Now;
                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields["lastPing"] = BaseTable.ToDateTime(dtNow, true);
                fields["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);
                DB.Users.UpdateRecord(CurrentUserID, fields, 1);

                // Ensure cache is up to date
                if (LastPreferenceReload.AddMinutes(5) < System.DateTime.Now && !LoadingPreferences)
                {
                    Log.d(TAG, "UpdateCurrentUserPing() Reloading preferences into cache");
                    LoadPreferences();
                }

                if (AlarmManager != null)
                    AlarmManager.CheckIfAlarmsChangedByAnotherUser();

                // On failure the ping thread waits 30 to 49 seconds, since Random.Next excludes
                // the upper bound. It then recreates the timer, which restarts its full interval
                // from that moment.
                if (!CheckAndShowNotifyRecords())
                {
                    // Ran after another user had just run it...check again after waiting a bit
                    int backOffSec = new Random().Next(30, 50);
                    Log.d(TAG, "UpdateCurrentUserPing() CheckAndShowNotifyRecords() failed, re-setting the ping interval after random wait (" + backOffSec + " seconds)");
                    Thread.Sleep(backOffSec * 1000);
                    StopUserPingTimer();
                    StartUserPingTimer();
                }

                CheckAndShowChats();

                if (PingCompleted != null)
                {
                    // Handlers are invoked through the Dispatcher because this method runs off the
                    // UI thread.
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        try
                        {
                            PingCompleted(this, new EventArgs());
                        }
                        catch (System.Exception ex)
                        {
                            Log.e(TAG, "UpdateCurrentUserPing() PingCompleted()", ex);
                        }
                    }));
                }
            }
            catch (System.Exception ex)
            {
                Log.e(TAG, "UpdateCurrentUserPing()", ex);
            }
        }

        /// <summary>
        /// Stops the timer as soon as the session ends or the database is gone, so it does not keep
        /// ticking after a logout or a database switch.
        /// </summary>
        private void UpdateCurrentUserPingCallback(Object state)
        {
            if (!App.IsLoggedIn || App.CurrentUserID <= 0 || App.DB == null)
            {
                StopUserPingTimer();
                return;
            }

            UpdateCurrentUserPing();
        }

        private void StartUserPingTimer()
        {
            // Creates the timer only when none exists, so repeated logins do not stack timers. The
            // first tick comes one PING_INTERVAL_MS after start and then repeats at that interval.
            if (UpdateUserPingTimer == null)
                UpdateUserPingTimer = new Timer(UpdateCurrentUserPingCallback, null, PING_INTERVAL_MS, PING_INTERVAL_MS);
        }

        private void StopUserPingTimer()
        {
            // Disposing and clearing the field lets StartUserPingTimer create a fresh timer later.
            if (UpdateUserPingTimer != null)
            {
                UpdateUserPingTimer.Dispose();
                UpdateUserPingTimer = null;
            }
        }
        #endregion
    }
}
