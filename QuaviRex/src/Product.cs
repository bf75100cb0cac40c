/*
 * Decides, from the current brand and registered edition, which features are included, where
 * files, registry keys and companion programs live, and which default settings get written. Brand
 * starts as DPC and Initialize may switch it to NordeRix; most members re-read Brand on each
 * access, so Initialize should run before any path or flag is used. Companion lookups chain:
 * BradaVexExeFileAndPath uses BradaVexAppPath, which uses InstallPathInRegistryCL, and the build
 * numbers read the exe found. The InitializeSettingsFor methods write defaults into App.Prefs, so
 * preferences must already be loaded.
 */
using QuaviRex.Helpers;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace QuaviRex
{
    public class Product
    {
        /// <summary>
        /// Unknown is only a working value inside Initialize, which never stores it in Brand.
        /// </summary>
        public enum Branding
        {
            Unknown,
            DPC,
            NordeRix,
            LiveDeskCal
        }

        /// <summary>
        /// Public and mutable; the Is* checks below read it at the moment they run, so a later
        /// assignment changes every path and flag from then on.
        /// </summary>
        public static Branding Brand = Branding.DPC;

        /// <summary>
        /// Compares only against DPC, so Unknown also counts as branded.
        /// </summary>
        public static bool IsBranded { get { return Brand != Branding.DPC; } }

        /// <summary>
        /// A shortcut to App.Prefs, which can be null before preferences are loaded;
        /// IsDashboardSupportedOrTrial checks for that.
        /// </summary>
        public static Prefs.Prefs Prefs { get { return App.Prefs; } }

        public static void Initialize()
        {
            string brandingFile = null;
            // With no current App the name stays null, no brand is matched and Brand keeps its
            // value.
            if(App.CurrentApp != null)
                brandingFile = App.CurrentApp.BrandingAssemblyName;
            Branding brand = Branding.Unknown;
            // The match ignores case, so any casing of "NordeRixResources" selects NordeRix. No
            // branding file maps to LiveDeskCal here, so that brand is only reached by assigning
            // Brand directly.
            if (!string.IsNullOrWhiteSpace(brandingFile) && brandingFile.Equals("NordeRixResources", StringComparison.InvariantCultureIgnoreCase))
                brand = Branding.NordeRix;

            // Unknown means nothing matched, so an earlier value, including one assigned directly,
            // is not overwritten.
            if (brand != Branding.Unknown)
                Brand = brand;
        }

        public static bool IsDPC { get { return Brand == Branding.DPC; } }
        public static bool IsNordeRix { get { return Brand == Branding.NordeRix; } }
        public static bool IsLiveDeskCal { get { return Brand == Branding.LiveDeskCal; } }

        public static bool IncludeDeals 
        {
            get 
            {
                // Brand is checked before the edition, so NordeRix and LiveDeskCal hide deals even
                // with a Pro or Express registration.
                if (IsNordeRix)
                    return false;
                if (IsLiveDeskCal)
                    return false;
                if (Registration.IsDPCPro || Registration.IsDPCExpress)
                    return true;
                return false;
            }
        }
        public static bool IncludeExpenses
        {
            get
            {
                // Unlike deals, this ignores the registration: any brand other than NordeRix and
                // LiveDeskCal gets true.
                if (IsNordeRix)
                    return false;
                if (IsLiveDeskCal)
                    return false;
                return true;
            }
        }
        public static bool IncludeHistories
        {
            get
            {
                // The same brand rule as IncludeExpenses.
                if (IsNordeRix)
                    return false;
                if (IsLiveDeskCal)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Only NordeRix hides categories; LiveDeskCal keeps them. IncludeCategoryListInSettings is
        /// the exact opposite of this for NordeRix.
        /// </summary>
        public static bool IncludeCategories
        {
            get
            {
                if (IsNordeRix)
                    return false;
                return true;
            }
        }
        public static bool IncludeCategoryListInSettings
        {
            get
            {
                if (IsNordeRix)
                    return true;
                return false;
            }
        }
        public static bool IncludeProjects
        {
            get
            {
                // Decided by edition alone with no brand check, so Pro or Express returns true for
                // every brand.
                if (Registration.IsDPCPro || Registration.IsDPCExpress)
                    return true;
                return false;
            }
        }
        public static bool IncludeAccounts
        {
            get
            {
                if (Registration.IsDPCPro || Registration.IsDPCExpress)
                    return true;
                return false;
            }
        }

        public static bool IsFreeSupported { get; } = false;

        /// <summary>
        /// The folder is chosen per brand, so each brand keeps its own database. For example, DPC
        /// gives "%LOCALAPPDATA%\BradaVex\DejaOffice PC CRM".
        /// </summary>
        public static string AppDataPathDefault
        {
            get
            {
                string specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (OutlookMessageHelper.IsWindowsStoreOutlook)
                {
                    // Windows Store Outlook has a high level of security and MAPI files (ie database, attachments) are stored in the local user's Documents directory only
                    // If the installer writes the database file to a location other than the Documents folder (such as with special folder "local appdata"),
                    //  then DPC will think the database is corrupt the very first time it tries to open it.
                    // In order to resolve corruption problems in Windows Store Outlook (on 64 bit OSes), set ourselves to the "Personal" folder
                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                // The DPC folder is built first and replaced only for NordeRix and LiveDeskCal, so
                // Unknown also gets the DPC folder.
                var appdataPath = System.IO.Path.Combine(specialFolderPath, "BradaVex\\DejaOffice PC CRM");
                if (IsNordeRix)
                    appdataPath = System.IO.Path.Combine(specialFolderPath, "BradaVex\\NordeRix for Outlook");
                else if (IsLiveDeskCal)
                    appdataPath = System.IO.Path.Combine(specialFolderPath, "BradaVex\\LiveDeskCal");

                return appdataPath;
            }
        }
        
        public static string RegistryAppPath
        {
            get
            {
                string regPath = null;
                // A subkey path with no hive; DPCVersion reads it under HKEY_CURRENT_USER, and
                // Unknown falls to the DPC key.
                if (IsNordeRix)
                    regPath = "Software\\BradaVex\\NordeRix for Outlook";
                else if (IsLiveDeskCal)
                    regPath = "Software\\BradaVex\\LiveDeskCal";
                else
                    regPath = "Software\\BradaVex\\DejaOffice PC CRM";
                return regPath;
            }
        }
        /// <summary>
        /// This is the registry key of the companion sync tool, not the app's own key.
        /// BradaVexAppDataPath reads its "DataPath" subkey under HKCU.
        /// </summary>
        public static string RegistryAppPathCL
        {
            get
            {
                string regPath = null;
                if (IsNordeRix)
                    regPath = "Software\\BradaVex\\NordeRix Online Sync";
                else if (IsLiveDeskCal)
                    regPath = "Software\\BradaVex\\LiveDeskCal\\LiveDeskCalSync";
                else
                    regPath = "Software\\BradaVex\\BradaVex";
                return regPath;
            }
        }

        public static string InstallPathInRegistry
        {
            get
            {
                string path = null;
                if (IsNordeRix)
                {
                    // Each brand reads its own InstallPath under HKEY_LOCAL_MACHINE and, when that
                    // is missing or empty, gets a fixed Program Files (x86) folder, so this never
                    // returns null or empty.
                    path = RegistryHelper.GetString(Registry.LocalMachine, "SOFTWARE\\BradaVex\\NordeRix for Outlook", "InstallPath", null);
                    if (string.IsNullOrEmpty(path))
                        path = "C:\\Program Files (x86)\\NordeRix for Outlook";
                    return path;
                }
                else if (IsLiveDeskCal)
                {
                    path = RegistryHelper.GetString(Registry.LocalMachine, "SOFTWARE\\BradaVex\\LiveDeskCal", "InstallPath", null);
                    if (string.IsNullOrEmpty(path))
                        path = "C:\\Program Files (x86)\\LiveDeskCal";
                    return path;
                }

                path = RegistryHelper.GetString(Registry.LocalMachine, "SOFTWARE\\BradaVex\\DejaOffice PC CRM", "InstallPath", null);
                if (string.IsNullOrEmpty(path))
                    path = "C:\\Program Files (x86)\\DejaOffice PC CRM";
                return path;
            }
        }
        public static string InstallPathInRegistryCL
        {
            get
            {
                // For NordeRix and LiveDeskCal the companion sits in a Sync subfolder of the main
                // install and is returned only if its exe is there. For example, "C:\Program Files
                // (x86)\NordeRix for Outlook" gives "...\Sync" when NordeRix.exe exists in it, and
                // null otherwise.
                if (IsNordeRix)
                {
                    string path = Path.Combine(InstallPathInRegistry, "Sync");
                    if (File.Exists(Path.Combine(path, "NordeRix.exe")))
                        return path;
                    return null;
                }
                else if (IsLiveDeskCal)
                {
                    string path = Path.Combine(InstallPathInRegistry, "Sync");
                    if (File.Exists(Path.Combine(path, "LiveDeskCalSync.exe")))
                        return path;
                    return null;
                }

                // Other brands read the companion's own registered folder without checking that
                // any file exists, so this may be null or point at an empty folder.
                return RegistryHelper.GetString(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\BradaVex\\BradaVex", "InstallPath", null);
            }
        }

        public static string AppPath
        {
            get
            {
                // In library mode the registered install folder is used instead of the current
                // AppDomain's base directory.
                if (App.IsLibrary)
                    return InstallPathInRegistry;

                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        public static string AppExeFile
        {
            get
            {
                // In library mode the exe name is built from AppPath and the brand; otherwise it
                // is the running process's own main module file.
                if (App.IsLibrary)
                {
                    if (IsNordeRix)
                        return Path.Combine(AppPath, "NordeRixForOutlook.exe");
                    else if (IsLiveDeskCal)
                        return Path.Combine(AppPath, "LiveDeskCal.exe");
                    return Path.Combine(AppPath, "DejaOfficePC.exe");
                }
                    
                return Process.GetCurrentProcess().MainModule.FileName;
            }
        }
        public static string DatabaseFile
        {
            get
            {
                // Returns only a file name, with no folder.
                if(IsNordeRix)
                    return "norderix.db";
                if(IsLiveDeskCal)
                    return "livedeskcal.db";
                return "dejaoffice.db";
            }
        }

        public static string DatabaseEncryptedFile
        {
            get
            {
                // The same brand mapping as DatabaseFile with an "_enc" suffix.
                if(IsNordeRix)
                    return "norderix_enc.db";
                if(IsLiveDeskCal)
                    return "livedeskcal_enc.db";
                return "dejaoffice_enc.db";
            }
        }

        /// <summary>
        /// This returns null unless the companion exe actually exists in the chosen folder. When no
        /// registry path is found, NordeRix tries "NordeRix for Outlook\Sync" first and then
        /// "NordeRix Online Sync".
        /// </summary>
        public static string BradaVexAppPath
        {
            get
            {
                string clAppPath = null;
                var path = InstallPathInRegistryCL;
                if (string.IsNullOrEmpty(path))
                {
                    // LiveDeskCal takes the else branch, so its fallback folder is Program Files
                    // (x86)\BradaVex, where LiveDeskCalSync.exe is then looked for.
                    if (IsNordeRix)
                    {
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "NordeRix for Outlook", "Sync");
                        if (!File.Exists(Path.Combine(path, BradaVexExeName)))
                            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "NordeRix Online Sync");
                    }
                    else
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "BradaVex");// C:\Program Files (x86)\CompanionLink
                }
                // Whichever folder was chosen must hold the exe; for DPC this is the first time
                // the registered path is checked against the disk.
                if (File.Exists(Path.Combine(path, BradaVexExeName)))
                    clAppPath = path;
                return clAppPath;
            }
        }

        public static string BradaVexExeName
        {
            get
            {
                if (IsNordeRix)
                    return "NordeRix.exe";
                if (IsLiveDeskCal)
                    return "LiveDeskCalSync.exe";
                return "BradaVex.exe";
            }
        }
        public static string BradaVexExeFileAndPath
        {
            get
            {
                string exe = null;
                // BradaVexAppPath already confirmed the exe, so the second File.Exists only
                // rechecks it now. Null means no companion install was found.
                string path = BradaVexAppPath;
                if (!string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(path, BradaVexExeName);
                    if (File.Exists(path))
                        exe = path;
                }
                return exe;
            }
        }
        public static string BradaVexAppDataPath
        {
            get
            {
                // The getter evaluates BradaVexAppPath three times, and each time checks the disk.
                // Both copies start equal and are then normalised in opposite directions, so
                // "C:\X\" gives clAppDataPath "C:\X" and clAppDataPath2 "C:\X\".
                string clAppDataPath = BradaVexAppPath, clAppDataPath2 = BradaVexAppPath;
                if (!string.IsNullOrEmpty(BradaVexAppPath))
                {
                    if (clAppDataPath.EndsWith("\\"))
                        clAppDataPath = clAppDataPath.Substring(0, clAppDataPath.Length - 1);
                    if (!clAppDataPath2.EndsWith("\\"))
                        clAppDataPath2 += "\\";
                }
                // First check the Registry Option by CL: In either form ending or not ending with a slash.
                // Then perform a Default if the CL Registry does not contain.
                String path = RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPathCL + "\\DataPath", clAppDataPath, null);
                if (string.IsNullOrEmpty(path))
                { // We'll take the extra Registry path ending with slash
                    path = RegistryHelper.GetString(Registry.CurrentUser, RegistryAppPathCL + "\\DataPath", clAppDataPath2, null);
                }
                if (string.IsNullOrEmpty(path))
                { // If the CL <driven> Registry path fails: Perform what we know will work.
                    path = DefaultBradaVexAppDataPath;
                }
                return path;
            }
        }
        public static string DefaultBradaVexAppDataPath
        {
            get
            {
                string path = null;
                // Only NordeRix has its own folder; LiveDeskCal and DPC both get
                // LocalApplicationData\BradaVex\BradaVex. Unlike AppDataPathDefault, there is no
                // switch to Documents for Windows Store Outlook.
                if (IsNordeRix)
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BradaVex\\NordeRix Online Sync");
                else
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BradaVex\\BradaVex");
                return path;
            }
        }

        /// <summary>
        /// In multi-user Pro, each positive user ID gets its own folder, for example user 3 gives
        /// "BradaVex-3". A user ID of 0 or less shares the plain "BradaVex" folder.
        /// </summary>
        public static string BradaVexAppDataPathInDPCMode
        {
            get
            {
                // NordeRix is checked first, so it never gets a per-user folder;
                // IsMultiUserSupported is true only for the DPC brand anyway.
                if (IsNordeRix)
                    return System.IO.Path.Combine(App.AppDataPath, "NordeRix Online Sync");
                if (IsMultiUserSupported && App.CurrentUserID > 0)
                    return System.IO.Path.Combine(App.AppDataPath, "BradaVex-" + App.CurrentUserID.ToString());
                else
                    return System.IO.Path.Combine(App.AppDataPath, "BradaVex");
            }
        }

        public static string DPCSyncAppPath
        {
            get
            {
                string dpcsyncAppPath = null;
                string path;
                
                // LiveDeskCal looks in a LiveDeskCalSync subfolder of AppPath, other brands in
                // DPCSync, and the folder is returned only if the sync exe exists there.
                if (IsLiveDeskCal)
                    path = Path.Combine(AppPath, "LiveDeskCalSync");
                else
                    path = System.IO.Path.Combine(AppPath, "DPCSync");

                if (File.Exists(Path.Combine(path, DPCSyncExeName)))
                    dpcsyncAppPath = path;
                
                return dpcsyncAppPath;
            }
        }

        public static string DPCSyncExeName
        {
            get
            {
                if (IsLiveDeskCal)
                    return "LiveDeskCalSync.exe";
                return  "DPCSync.exe";
            }
        }

        public static string DPCSyncExeFileAndPath
        {
            get
            {
                string exe = null;
                // The same pattern as BradaVexExeFileAndPath: null unless the exe exists.
                string path = DPCSyncAppPath;
                if (!string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(path, DPCSyncExeName);
                    if (File.Exists(path))
                        exe = path;
                }
                return exe;
            }
        }

        public static string DPCSyncAppDataPath
        {
            get
            {
                // The same per-user rule as BradaVexAppDataPathInDPCMode without the NordeRix
                // branch, so both give the same folder for every brand except NordeRix.
                if (IsMultiUserSupported && App.CurrentUserID > 0)
                    return System.IO.Path.Combine(App.AppDataPath, "BradaVex-" + App.CurrentUserID.ToString());
                return System.IO.Path.Combine(App.AppDataPath, "BradaVex");
            }
        }

        public static bool IsDPCSyncSupported 
        {
            get 
            {
                // LiveDeskCal counts as supported without looking for the exe.
                if (IsLiveDeskCal)
                    return true;
                // File.Exists returns false for a null path, so when DPCSync isn't found this
                // gives false instead of throwing.
                if(DPCVersion >= 2 && File.Exists(DPCSyncExeFileAndPath))
                    return true;
                return false;
            }
        }

        private static void InitializeSettings()
        {
            // Both values come from the current culture and region, so they depend on the
            // machine's settings at first setup.
            Prefs.Events.FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            Prefs.Contacts.PhoneFormatStyle = DefaultPhoneFormat;
        }

        /// <summary>
        /// The common defaults are applied first so that the brand-specific settings that follow
        /// can overwrite them. Brands other than NordeRix and LiveDeskCal get only the common
        /// defaults.
        /// </summary>
        public static void InitializeSettingsForBranding(Branding brand, bool bInitialSetup, bool bVersionChanged)
        {
            // Only the first setup writes the common defaults, so later calls leave those user
            // choices alone.
            if (bInitialSetup)
                InitializeSettings();

            switch (brand)
            {
                case Branding.NordeRix:
                    InitializeSettingsForNordeRix(bInitialSetup, bVersionChanged);
                    break;
                case Branding.LiveDeskCal:
                    InitializeSettingsForLiveDeskCal(bInitialSetup, bVersionChanged);
                    break;
            }
        }

        private static void InitializeSettingsForNordeRix(bool bInitialSetup, bool bVersionChanged)
        {
            // This also runs on a version change, so NordeRix users have these sync profiles and
            // the display settings reset again on every upgrade.
            if (bInitialSetup || bVersionChanged)
            {
                SyncHelper.SyncMode = SyncHelper.SyncModeOption.DejaOffice;

                App.Prefs.Memos.GroupBy = QuaviRex.Prefs.MemosPrefs.GroupByOption.Date;
                App.Prefs.Tasks.ShowTasksOnWeek = true;
                App.Prefs.Tasks.PriorityStyle = QuaviRex.Prefs.TasksPrefs.PriorityStyleOption.Alpha;

                App.Prefs.Sync.SourceProfile = QuaviRex.Prefs.SyncPrefs.SyncProfileTarget.Outlook;
                App.Prefs.Sync.DeviceProfile = QuaviRex.Prefs.SyncPrefs.SyncProfileTarget.NordeRix;

                // ConfigureProfile is passed the values just stored, so the saved prefs and the
                // configured profiles agree.
                SyncHelper.ConfigureProfile(App.Prefs.Sync.SourceProfile, SyncHelper.ProfileType.Source);
                SyncHelper.ConfigureProfile(App.Prefs.Sync.DeviceProfile, SyncHelper.ProfileType.Device);

                App.Prefs.General.Font = QuaviRex.Prefs.GeneralPrefs.FontOption.System;
                
                // Background Picture
                App.Prefs.App.BackgroundPictureEnabled = false;
                // Both the pref flag and the App's picture file are cleared, so the feature is off
                // and no earlier file remains selected.
                App.BackgroundPictureFile = null;
            }
        }

        private static void InitializeSettingsForLiveDeskCal(bool bInitialSetup, bool bVersionChanged)
        {
            // Only the first setup sets the floating theme, so an upgrade keeps the user's choice.
            if (bInitialSetup)
            {
                App.Prefs.General.ThemeFloating = QuaviRex.Prefs.GeneralPrefs.ThemeOption.DarkBackgroundTransparent;
            }
        }

        public static void InitializeSettingsForProduct(Registration.ProductId productId, bool bInitialSetup)
        {
            // The common defaults run on first setup before the edition's own. If this and
            // InitializeSettingsForBranding both run with bInitialSetup true, InitializeSettings
            // runs twice and writes the same values again.
            if (bInitialSetup)
                InitializeSettings();

            switch (productId)
            {
                case Registration.ProductId.Express:
                    InitializeSettingsForDPCX(bInitialSetup);
                    break;
                case Registration.ProductId.Standalone:
                    InitializeSettingsForDPCS(bInitialSetup);
                    break;
                case Registration.ProductId.Google:
                    InitializeSettingsForDPCG(bInitialSetup);
                    break;
                case Registration.ProductId.Outlook:
                    InitializeSettingsForDPCO(bInitialSetup);
                    break;
                case Registration.ProductId.Pro:
                    InitializeSettingsForDPCP(bInitialSetup);
                    break;
                case Registration.ProductId.StandaloneFree:
                    InitializeSettingsForDPCSF(bInitialSetup);
                    break;
                case Registration.ProductId.GoogleFree:
                    InitializeSettingsForDPCGF(bInitialSetup);
                    break;
            }
        }

        /// <summary>
        /// Express has no defaults of its own; Pro and Outlook below are the same.
        /// </summary>
        private static void InitializeSettingsForDPCX(bool bInitialSetup)
        {
        }

        /// <summary>
        /// Standalone turns off expenses, histories and deals on first setup but, unlike the Google
        /// editions, keeps memos.
        /// </summary>
        private static void InitializeSettingsForDPCS(bool bInitialSetup)
        {
            if (bInitialSetup)
            {
                App.Prefs.Expenses.UseExpenses = false;
                App.Prefs.Histories.UseHistories = false;


                App.Prefs.Deals.UseDeals = false;
            }
        }
        private static void InitializeSettingsForDPCP(bool bInitialSetup)
        {
        }
        private static void InitializeSettingsForDPCO(bool bInitialSetup)
        {
        }
        /// <summary>
        /// The Google edition also turns memos off.
        /// </summary>
        private static void InitializeSettingsForDPCG(bool bInitialSetup)
        {
            if (bInitialSetup)
            {
                App.Prefs.Memos.UseMemos = false;
                App.Prefs.Expenses.UseExpenses = false;
                App.Prefs.Histories.UseHistories = false;
                App.Prefs.Deals.UseDeals = false;
            }
        }

        /// <summary>
        /// The free standalone edition matches Standalone and also turns the Outlook add-in off.
        /// </summary>
        private static void InitializeSettingsForDPCSF(bool bInitialSetup)
        {
            if (bInitialSetup)
            {
                App.Prefs.Expenses.UseExpenses = false;
                App.Prefs.Histories.UseHistories = false;
                App.Prefs.Deals.UseDeals = false;

                App.Prefs.General.OutlookAddinEnabled = false;
            }
        }
        /// <summary>
        /// The free Google edition matches Google and also turns the Outlook add-in off.
        /// </summary>
        private static void InitializeSettingsForDPCGF(bool bInitialSetup)
        {
            if (bInitialSetup)
            {
                App.Prefs.Memos.UseMemos = false;
                App.Prefs.Expenses.UseExpenses = false;
                App.Prefs.Histories.UseHistories = false;
                App.Prefs.Deals.UseDeals = false;

                App.Prefs.General.OutlookAddinEnabled = false;
            }
        }


        public static string StartupRegistryName
        {
            get
            {
                // Unknown falls through to the DPC name, as in the other brand switches.
                if (IsNordeRix)
                    return "NordeRix for Outlook";
                if (IsLiveDeskCal)
                    return "LiveDeskCal";
                return "DejaOffice PC CRM";
            }
        }
        /// <summary>
        /// Builds are encoded as major*1000+build, so 2.0.15 gives 2015, except for NordeRix, which
        /// uses the build part alone. The result is 0 when no exe is found.
        /// </summary>
        public static int BradaVexBuildNumber
        {
            get
            {
                int build = 0;
                string exe = BradaVexExeFileAndPath;
                if (!string.IsNullOrEmpty(exe) && File.Exists(exe))
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exe);
                    if (versionInfo != null)
                    {
                        if (IsNordeRix)
                            build = versionInfo.FileBuildPart;
                        else
                            build = (versionInfo.FileMajorPart * 1000) + versionInfo.FileBuildPart;
                    }
                }
                return build;
            }
        }
        /// <summary>
        /// Uses the same encoding as BradaVexBuildNumber on the DPCSync exe. The minor part is
        /// ignored, so 3.1.42 and 3.5.42 both give 3042.
        /// </summary>
        public static int DPCSyncBuildNumber
        {
            get
            {
                int build = 0;
                string exe = DPCSyncExeFileAndPath;
                if (!string.IsNullOrEmpty(exe) && File.Exists(exe))
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exe);
                    if (versionInfo != null)
                    {
                        if (IsNordeRix)
                            build = versionInfo.FileBuildPart;
                        else
                            build = (versionInfo.FileMajorPart * 1000) + versionInfo.FileBuildPart;
                    }
                }
                return build;
            }
        }

        public static bool IsOutlookAddinOnly
        {
            get
            {
                if (IsNordeRix)
                    return true;
                return false;
            }
        }

        // Returns true only for DPC Pro - this is the version of DPC with multi-user support
        public static bool IsMultiUserSupported
        {
            get
            {
                bool isSupported = false;

                if (Product.Brand == Branding.DPC)
                {
                    if (Registration.Product == Registration.ProductId.Pro)
                        isSupported = true;
                }

                return isSupported;
            }
        }

        // True for DPC Express and DPC Pro customers - this determines if older version upgrade tickets are supported
        public static bool IsUser10_20Supported
        {
            get
            {
                bool isUserUpgradeSupported = false;

                if (Product.Brand == Branding.DPC)
                {
                    var productId = Registration.Product;

                    if (productId == Registration.ProductId.Pro || productId == Registration.ProductId.Express)
                        isUserUpgradeSupported = true;
                }

                return isUserUpgradeSupported;
            }
        }

        public static Helpers.PhoneFormat.PhoneFormatType DefaultPhoneFormat
        {
            get
            {
                PhoneFormat.PhoneFormatType format = PhoneFormat.PhoneFormatType.None;
                // The match ignores case, and any region other than US gets None.
                if (string.Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName, "US", StringComparison.InvariantCultureIgnoreCase))
                    format = PhoneFormat.PhoneFormatType.Standard;

                return format;
            }
        }

        public static bool IsWindowsStore
        {
            get
            {
                // The whole text read from the version file is compared, ignoring case, with
                // "DPCWS"; a missing file gives false.
                string value = null;
                string file = VerFile;
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    value = Utility.FileToString(file);

                if (value != null && value.Equals("DPCWS", StringComparison.InvariantCultureIgnoreCase))
                    return true;
                return false;
            }
        }

        public static string VerFile
        {
            get
            {
                // Uses App.AppPath rather than this class's AppPath.
                if(IsLiveDeskCal)
                    return System.IO.Path.Combine(App.AppPath, "ldc.ver");
                return System.IO.Path.Combine(App.AppPath, "dejaoffice.ver");
            }
        }

        public static bool IsDashboardSupported
        {
            get
            {
                // Support DPC Express and DPC Pro
                if (Registration.IsDPCExpress || Registration.IsDPCPro)
                    return true;
                return false;
            }
        }

        // Is the current version of DPC supporting the Dashboard, OR is DPC in a Trial period with the Dashboard.
        public static bool IsDashboardSupportedOrTrial
        {
            get
            {
                if (IsDashboardSupported)
                    return true;

                // If is not a supported dashboard - perform a dashboard trial check.
                if (Product.Prefs != null && Product.Prefs.Dashboard.DashboardTrialStart != DateTime.MinValue)
                {
                    var dNow = DateTime.Now;
                    if(Product.Prefs.Dashboard.DashboardTrialStart.ToLocalTime() > dNow) // Time anomaly?
                        Product.Prefs.Dashboard.DashboardTrialStart = dNow;
                    // Check Dashboard Trial status - have we hit the overall 30 "day" limit on this request?
                    var dTrialStart = Product.Prefs.Dashboard.DashboardTrialStart;
                    // The trial ends at the last second of the start day plus DashboardTrialLength
                    // days, so a trial started at 09:00 on day 1 lasts until 23:59:59 on day 31.
                    DateTime dTrialEnd = new DateTime(dTrialStart.Year, dTrialStart.Month, dTrialStart.Day, 23, 59, 59, 0, DateTimeKind.Local);
                    dTrialEnd = dTrialEnd.AddDays(DashboardTrialLength);
                    // We are still in trial.
                    if (dTrialEnd > dNow)
                        return true;
                }

                return false;
            }
        }

        internal static int DashboardTrialLength { get; } = 30; // Dashboard trial expires in 30 days.

        /// <summary>
        /// 0 means not yet read; once set, the value stays for the life of the process, so later
        /// registry changes aren't seen.
        /// </summary>
        private static int _DPCVersion = 0; // Use: DPCVersion Property
        public static int DPCVersion // Used within App.cs: It's the Version number of Client - Prior to version 2c, DPCVersion is 1
        {
            get
            {
                if (_DPCVersion == 0)
                {
                    // A missing, zero or negative value becomes 1, and an App.BuildNumber of 2000
                    // or more forces 2 over any registry value: a stored 3 with build 2015 gives
                    // 2. The result is always at least 1, so this lookup runs only once.
                    _DPCVersion = RegistryHelper.GetInt(Microsoft.Win32.Registry.CurrentUser, RegistryAppPath, "DPCVersion", 0);
                    if (_DPCVersion <= 0)
                        _DPCVersion = 1;

                    //until Update 20a, 2b.... DPCVersion never got set in the Registry!, force it if App.BuildNumber implies 2.0+
                    if (App.BuildNumber >= 2000)
                        _DPCVersion = 2;
                }
                return _DPCVersion;
            }
        }
        public static bool IsHTMLNoteSupported // We are in Rich Email/Note Format mode.
        { 
            get 
            { 
                // Depends only on DPCVersion, so it shares that cached value.
                return (DPCVersion >= 2);
            } 
        }
        public static bool IsContactNotesTableSupported // There is a Notes table containing additional notes - attached to contacts.
        {
            // Support DPC Express and DPC Pro
            get 
            { 
                if (Registration.IsDPCPro || Registration.IsDPCExpress)
                    return true;
                return false;
            } 
        }
    }
}
