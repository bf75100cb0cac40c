using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

using Newtonsoft.Json.Linq;

using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Pages;

namespace QuaviRex.Prefs
{
    /// <summary>
    /// Settings of the program as a whole. The multi-user, shared-database and CRM style settings
    /// belong to the database and hold for every user; the list of recent databases lives in the
    /// registry, since it must outlast a change of database; the rest are user preferences. Enum
    /// settings are saved as their numbers.
    /// </summary>
    public class AppPrefs : BasePrefs
    {
        private const string TAG = "AppPrefs";

        public class PreferenceNames
        {
            public const string MultiUserEnabled = "multiUserEnabled";
            public const string MultiUserMultipleOwners = "multiUserMultipleOwners";
            public const string MultiUserDefaultOwnerToUser = "multiUserDefaultOwnerToUser";
            public const string SharedDatabase = "sharedDatabase";
            public const string OptimizeLargeDBSearches = "optimizeLargeDBSearches";
            public const string CRMStyle = "crmStyle";
            public const string LastDatabaseMRU = "lastDatabaseMRU";
            public const string LastAppVersion = "lastAppVersion";
            public const string LastAppVersionLatest = "lastAppVersionLatest";
            public const string LastMainViewID = "lastMainViewID";
            public const string LastExpirationMessage = "lastExpirationMessage";
            public const string ShowSetupWizardOnLaunch = "showSetupWizardOnLaunch";
            public const string PinnedShowOnLaunch = "pinnedShowOnLaunch";
            public const string PinnedShowOnBootup = "pinnedShowOnBootup";
            public const string LaunchOnStartup = "launchOnStartup";
            /// <summary>
            /// LoggingEnabled is kept under this name too, so a listener of this name hears both.
            /// </summary>
            public const string LoggingUntil = "LoggingUntil";
            public const string IconStyle = "iconStyle";
            public const string ZoomMode = "zoomMode";
            public const string ReportZoomScale = "reportZoomScale";
            public const string BackupFolder = "backupFolder";
            public const string AutoBackupIntervalDays = "autoBackupIntervalDays";
            public const string AutoBackupMax = "autoBackupMax";
            public const string AutoBackupIncludePicturesAndAttachments = "autoBackupIncludePicturesAndAttachments";
            public const string AutoBackupLastAttempt = "autoBackupLastAttempt";
            public const string BackgroundPictureEnabled = "BackgroundPictureEnabled";
            public const string BackgroundDownloadEnabled = "BackgroundDownloadEnabled";
            public const string BackgroundCurrentFile = "BackgroundCurrentFile";
            public const string BackgroundLastChange = "BackgroundLastChange";
            public const string BackgroundLastDownload = "BackgroundLastDownload";
            public const string BackgroundAutomaticallyChangeMode = "BackgroundAutomaticallyChangeMode";
            public const string BackgroundClearOldMode = "BackgroundClearOldMode";
            public const string UpdateBuildDPC = "dpcUpdateBuild";
            public const string UpdateBuildCL = "clUpdateBuild";
            public const string UpdateLastCheckDPC = "dpcUpdateLastCheck";
            public const string UpdateLastCheckCL = "clUpdateLastCheck";
            public const string UpdateSMessageDPC = "dpcUpdateSMessage";
            public const string UpdateSMessageCL = "clUpdateSMessage";
            public const string UpdateUMessageDPC = "dpcUpdateUMessage";
            public const string UpdateUMessageCL = "clUpdateUMessage";
            public const string FloatingWindowInfos = "floatingWindowInfos";
            public const string WindowSizePrefix = "windowSize_";
            public const string ZoomScalePrefix = "zoomScale_";
        }

        /// <summary>
        /// Which CRM's activity types and layout the program follows.
        /// </summary>
        public enum CRMStyleOption
        {
            ActivityType = 0,
            Act = 1,
            Goldmine = 2,
            PHONESlips = 3,
            ActivityTypeEmoji = 4,
        }

        public enum IconStyleOption
        {
            Old = 0,
            vClassic = 1,
            v2023 = 2,
        }

        public enum ZoomModeOption
        {
            FontSize = 0,
            Percent = 1,
        }

        public enum BackgroundClearOldOption
        {
            DoNotClear = 0,
            Keep5 = 1,
            Keep10 = 2,
            Keep20 = 3,
            Keep40 = 4,
        }

        public enum BackgroundAutomaticallyChangeOption
        {
            EveryDay = 0,
            EveryWeek = 1,
            Never = 2,
        }

        public AppPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        #region Database

        public bool MultiUserEnabled
        {
            get { return GetDBPrefBool(PreferenceNames.MultiUserEnabled, false); }
            set { SetDBPref(PreferenceNames.MultiUserEnabled, value); }
        }

        public bool MultiUserMultipleOwners
        {
            get { return GetDBPrefBool(PreferenceNames.MultiUserMultipleOwners, false); }
            set { SetDBPref(PreferenceNames.MultiUserMultipleOwners, value); }
        }

        public bool MultiUserDefaultOwnerToUser
        {
            get { return GetDBPrefBool(PreferenceNames.MultiUserDefaultOwnerToUser, true); }
            set { SetDBPref(PreferenceNames.MultiUserDefaultOwnerToUser, value); }
        }

        public bool SharedDatabase
        {
            get { return GetDBPrefBool(PreferenceNames.SharedDatabase, false); }
            set { SetDBPref(PreferenceNames.SharedDatabase, value); }
        }

        public bool OptimizeLargeDBSearches
        {
            get { return GetDBPrefBool(PreferenceNames.OptimizeLargeDBSearches, false); }
            set { SetDBPref(PreferenceNames.OptimizeLargeDBSearches, value); }
        }

        public CRMStyleOption CRMStyle
        {
            get { return (CRMStyleOption)GetDBPrefInt(PreferenceNames.CRMStyle, (long)CRMStyleOption.ActivityType); }
            set { SetDBPref(PreferenceNames.CRMStyle, (long)value); }
        }

        #endregion

        #region Registry

        /// <summary>
        /// Folders of the databases opened before, newest first. Kept as one registry string with
        /// the folders separated by '|', which no path holds.
        /// </summary>
        public List<string> LastDatabaseMRU
        {
            get
            {
                List<string> list = new List<string>();
                string sValue = GetRegistryPrefString(PreferenceNames.LastDatabaseMRU, null);
                if (!string.IsNullOrEmpty(sValue))
                {
                    foreach (string sFolder in sValue.Split('|'))
                    {
                        if (!string.IsNullOrWhiteSpace(sFolder))
                            list.Add(sFolder);
                    }
                }
                return list;
            }
            set
            {
                if (value == null || value.Count == 0)
                    ClearRegistryPref(PreferenceNames.LastDatabaseMRU);
                else
                    SetRegistryPref(PreferenceNames.LastDatabaseMRU, string.Join("|", value));
            }
        }

        #endregion

        #region Versions, views and start-up

        public long LastAppVersion
        {
            get { return GetUserPrefInt(PreferenceNames.LastAppVersion, 0); }
            set { SetUserPref(PreferenceNames.LastAppVersion, value); }
        }

        /// <summary>
        /// The highest build ever run, where LastAppVersion is the last one run.
        /// </summary>
        public long LastAppVersionLatest
        {
            get { return GetUserPrefInt(PreferenceNames.LastAppVersionLatest, 0); }
            set { SetUserPref(PreferenceNames.LastAppVersionLatest, value); }
        }

        public long LastMainViewID
        {
            get { return GetUserPrefInt(PreferenceNames.LastMainViewID, 0); }
            set { SetUserPref(PreferenceNames.LastMainViewID, value); }
        }

        public DateTime LastExpirationMessage
        {
            get { return GetUserPrefDate(PreferenceNames.LastExpirationMessage, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.LastExpirationMessage, value); }
        }

        public bool ShowSetupWizardOnLaunch
        {
            get { return GetUserPrefBool(PreferenceNames.ShowSetupWizardOnLaunch, true); }
            set { SetUserPref(PreferenceNames.ShowSetupWizardOnLaunch, value); }
        }

        public bool PinnedShowOnLaunch
        {
            get { return GetUserPrefBool(PreferenceNames.PinnedShowOnLaunch, false); }
            set { SetUserPref(PreferenceNames.PinnedShowOnLaunch, value); }
        }

        public bool PinnedShowOnBootup
        {
            get { return GetUserPrefBool(PreferenceNames.PinnedShowOnBootup, false); }
            set { SetUserPref(PreferenceNames.PinnedShowOnBootup, value); }
        }

        public bool LaunchOnStartup
        {
            get { return GetUserPrefBool(PreferenceNames.LaunchOnStartup, false); }
            set { SetUserPref(PreferenceNames.LaunchOnStartup, value); }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Logging runs until this UTC time; switching it on gives it one day.
        /// </summary>
        public DateTime LoggingUntil
        {
            get { return GetUserPrefDate(PreferenceNames.LoggingUntil, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.LoggingUntil, value); }
        }

        public bool LoggingEnabled
        {
            get { return LoggingUntil > DateTime.UtcNow; }
            set { LoggingUntil = value ? DateTime.UtcNow.AddDays(1) : DateTime.MinValue; }
        }

        #endregion

        #region Display

        public IconStyleOption IconStyle
        {
            get { return (IconStyleOption)GetUserPrefInt(PreferenceNames.IconStyle, (long)IconStyleOption.Old); }
            set { SetUserPref(PreferenceNames.IconStyle, (long)value); }
        }

        public ZoomModeOption ZoomMode
        {
            get { return (ZoomModeOption)GetUserPrefInt(PreferenceNames.ZoomMode, (long)ZoomModeOption.FontSize); }
            set { SetUserPref(PreferenceNames.ZoomMode, (long)value); }
        }

        /// <summary>
        /// Percent.
        /// </summary>
        public long ReportZoomScale
        {
            get { return GetUserPrefInt(PreferenceNames.ReportZoomScale, 100); }
            set { SetUserPref(PreferenceNames.ReportZoomScale, value); }
        }

        /// <summary>
        /// Zoom of one page or window in percent, 100 until set.
        /// </summary>
        public long GetZoomScale(string sName)
        {
            return GetUserPrefInt(PreferenceNames.ZoomScalePrefix + sName, 100);
        }

        public void SetZoomScale(string sName, long lScale)
        {
            SetUserPref(PreferenceNames.ZoomScalePrefix + sName, lScale);
        }

        public void ClearZoomScale()
        {
            ClearUserPreferencesStartingWith(PreferenceNames.ZoomScalePrefix);
        }

        /// <summary>
        /// Size last given to a window, or sizeDefault when none is kept.
        /// </summary>
        public Size GetWindowSize(string sName, Size sizeDefault = default(Size))
        {
            string sValue = GetUserPrefStr(PreferenceNames.WindowSizePrefix + sName, null);
            if (!string.IsNullOrEmpty(sValue))
            {
                string[] parts = sValue.Split(',');
                double dWidth, dHeight;
                if (parts.Length == 2 &&
                    double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dWidth) &&
                    double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dHeight))
                {
                    return new Size(dWidth, dHeight);
                }
            }
            return sizeDefault;
        }

        public void SetWindowSize(string sName, Size size)
        {
            SetUserPref(PreferenceNames.WindowSizePrefix + sName,
                size.Width.ToString(CultureInfo.InvariantCulture) + "," + size.Height.ToString(CultureInfo.InvariantCulture));
        }

        public void ClearWindowSizes()
        {
            ClearUserPreferencesStartingWith(PreferenceNames.WindowSizePrefix);
        }

        #endregion

        #region Backup

        /// <summary>
        /// Empty until the user picks a folder.
        /// </summary>
        public string BackupFolder
        {
            get { return GetUserPrefStr(PreferenceNames.BackupFolder, ""); }
            set { SetUserPref(PreferenceNames.BackupFolder, value); }
        }

        /// <summary>
        /// Days between automatic backups; 0 switches them off.
        /// </summary>
        public long AutoBackupIntervalDays
        {
            get { return GetUserPrefInt(PreferenceNames.AutoBackupIntervalDays, 7); }
            set { SetUserPref(PreferenceNames.AutoBackupIntervalDays, value); }
        }

        public long AutoBackupMax
        {
            get { return GetUserPrefInt(PreferenceNames.AutoBackupMax, 5); }
            set { SetUserPref(PreferenceNames.AutoBackupMax, value); }
        }

        public bool AutoBackupIncludePicturesAndAttachments
        {
            get { return GetUserPrefBool(PreferenceNames.AutoBackupIncludePicturesAndAttachments, true); }
            set { SetUserPref(PreferenceNames.AutoBackupIncludePicturesAndAttachments, value); }
        }

        public DateTime AutoBackupLastAttempt
        {
            get { return GetUserPrefDate(PreferenceNames.AutoBackupLastAttempt, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.AutoBackupLastAttempt, value); }
        }

        #endregion

        #region Background picture

        public bool BackgroundPictureEnabled
        {
            get { return GetUserPrefBool(PreferenceNames.BackgroundPictureEnabled, true); }
            set { SetUserPref(PreferenceNames.BackgroundPictureEnabled, value); }
        }

        public bool BackgroundDownloadEnabled
        {
            get { return GetUserPrefBool(PreferenceNames.BackgroundDownloadEnabled, true); }
            set { SetUserPref(PreferenceNames.BackgroundDownloadEnabled, value); }
        }

        public string BackgroundCurrentFile
        {
            get { return GetUserPrefStr(PreferenceNames.BackgroundCurrentFile, ""); }
            set { SetUserPref(PreferenceNames.BackgroundCurrentFile, value); }
        }

        public DateTime BackgroundLastChange
        {
            get { return GetUserPrefDate(PreferenceNames.BackgroundLastChange, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.BackgroundLastChange, value); }
        }

        public DateTime BackgroundLastDownload
        {
            get { return GetUserPrefDate(PreferenceNames.BackgroundLastDownload, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.BackgroundLastDownload, value); }
        }

        public BackgroundAutomaticallyChangeOption BackgroundAutomaticallyChangeMode
        {
            get { return (BackgroundAutomaticallyChangeOption)GetUserPrefInt(PreferenceNames.BackgroundAutomaticallyChangeMode, (long)BackgroundAutomaticallyChangeOption.EveryDay); }
            set { SetUserPref(PreferenceNames.BackgroundAutomaticallyChangeMode, (long)value); }
        }

        public BackgroundClearOldOption BackgroundClearOldMode
        {
            get { return (BackgroundClearOldOption)GetUserPrefInt(PreferenceNames.BackgroundClearOldMode, (long)BackgroundClearOldOption.Keep20); }
            set { SetUserPref(PreferenceNames.BackgroundClearOldMode, (long)value); }
        }

        #endregion

        #region Updates

        /// <summary>
        /// Newest build of the program the update server reported.
        /// </summary>
        public long UpdateBuildDPC
        {
            get { return GetUserPrefInt(PreferenceNames.UpdateBuildDPC, 0); }
            set { SetUserPref(PreferenceNames.UpdateBuildDPC, value); }
        }

        /// <summary>
        /// Newest build of the sync tool the update server reported.
        /// </summary>
        public long UpdateBuildCL
        {
            get { return GetUserPrefInt(PreferenceNames.UpdateBuildCL, 0); }
            set { SetUserPref(PreferenceNames.UpdateBuildCL, value); }
        }

        public DateTime UpdateLastCheckDPC
        {
            get { return GetUserPrefDate(PreferenceNames.UpdateLastCheckDPC, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.UpdateLastCheckDPC, value); }
        }

        public DateTime UpdateLastCheckCL
        {
            get { return GetUserPrefDate(PreferenceNames.UpdateLastCheckCL, DateTime.MinValue); }
            set { SetUserPref(PreferenceNames.UpdateLastCheckCL, value); }
        }

        public string UpdateSMessageDPC
        {
            get { return GetUserPrefStr(PreferenceNames.UpdateSMessageDPC, ""); }
            set { SetUserPref(PreferenceNames.UpdateSMessageDPC, value); }
        }

        public string UpdateSMessageCL
        {
            get { return GetUserPrefStr(PreferenceNames.UpdateSMessageCL, ""); }
            set { SetUserPref(PreferenceNames.UpdateSMessageCL, value); }
        }

        public string UpdateUMessageDPC
        {
            get { return GetUserPrefStr(PreferenceNames.UpdateUMessageDPC, ""); }
            set { SetUserPref(PreferenceNames.UpdateUMessageDPC, value); }
        }

        public string UpdateUMessageCL
        {
            get { return GetUserPrefStr(PreferenceNames.UpdateUMessageCL, ""); }
            set { SetUserPref(PreferenceNames.UpdateUMessageCL, value); }
        }

        #endregion

        #region Floating windows

        /// <summary>
        /// The pinned and floating windows, kept as one JSON array of their JSON strings. Each
        /// read builds new objects; a change is kept through SetFloatingWindowInfo.
        /// </summary>
        public List<FloatingWindowHelper> FloatingWindowInfos
        {
            get
            {
                List<FloatingWindowHelper> list = new List<FloatingWindowHelper>();
                string sValue = GetUserPrefStr(PreferenceNames.FloatingWindowInfos, null);
                if (string.IsNullOrEmpty(sValue))
                    return list;

                try
                {
                    foreach (JToken item in JArray.Parse(sValue))
                    {
                        FloatingWindowHelper info = new FloatingWindowHelper();
                        if (info.LoadJSONString(item.ToObject<string>()))
                            list.Add(info);
                    }
                }
                catch (Exception e)
                {
                    Log.e(TAG, "FloatingWindowInfos [get]", e);
                }
                return list;
            }
        }

        private void SaveFloatingWindowInfos(List<FloatingWindowHelper> list)
        {
            JArray array = new JArray();
            foreach (FloatingWindowHelper info in list)
                array.Add(info.ToJSONString());
            SetUserPref(PreferenceNames.FloatingWindowInfos, array.ToString(Newtonsoft.Json.Formatting.None));
        }

        public FloatingWindowHelper GetFloatingWindowInfo(Guid id)
        {
            foreach (FloatingWindowHelper info in FloatingWindowInfos)
            {
                if (info.ID == id)
                    return info;
            }
            return null;
        }

        /// <summary>
        /// Replaces the kept window of the same ID, or adds it.
        /// </summary>
        public void SetFloatingWindowInfo(FloatingWindowHelper info)
        {
            if (info == null)
                return;

            List<FloatingWindowHelper> list = FloatingWindowInfos;
            int iIndex = list.FindIndex(item => item.ID == info.ID);
            if (iIndex >= 0)
                list[iIndex] = info;
            else
                list.Add(info);
            SaveFloatingWindowInfos(list);
        }

        public void ClearFloatingWindowInfos()
        {
            ClearUserPreference(PreferenceNames.FloatingWindowInfos);
        }

        /// <summary>
        /// The window of the list that shows the page at uri as the given instance. With
        /// parameters, each of them must be among the window's parameters with the same value.
        /// </summary>
        public static FloatingWindowHelper FindExistingFloatingDialog(List<FloatingWindowHelper> list, Uri uri, PageParameters parameters, int iInstance)
        {
            if (list == null || uri == null)
                return null;

            foreach (FloatingWindowHelper info in list)
            {
                if (info == null || info.PageUri == null || info.Instance != iInstance)
                    continue;
                if (!string.Equals(info.PageUri.OriginalString, uri.OriginalString, StringComparison.OrdinalIgnoreCase))
                    continue;

                bool bMatches = true;
                if (parameters != null && parameters.Parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters.Parameters)
                    {
                        if (info.Parameters == null || !info.Parameters.Contains(parameter.Key) || !object.Equals(info.Parameters[parameter.Key], parameter.Value))
                        {
                            bMatches = false;
                            break;
                        }
                    }
                }
                if (bMatches)
                    return info;
            }
            return null;
        }

        #endregion
    }
}
