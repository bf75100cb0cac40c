/*
 * Gives typed access to dashboard preferences on top of BasePrefs. It covers which panels are
 * included, how task items are filtered, user filters, a trial start date, and user-panel options.
 * Every property reads through a GetUserPref reader with its own default and writes through
 * SetUserPref, and the class keeps no state beyond what the constructor hands to the base. The
 * task-filter settings reuse the TasksPrefs enums and are stored by integer value under
 * dashboard-specific keys.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;

namespace QuaviRex.Prefs
{
    public class DashboardPrefs : BasePrefs
    {
        /// <summary>
        /// Key names matching the literals passed by the properties below; change both together, or
        /// the constant and the property will address different stored values.
        /// </summary>
        public class PreferenceNames {
            public const String UseDashboard = "useDashboard";
            public const String IncludeDays3 = "dashboardIncludeDays3";
            public const String IncludeWeek = "dashboardIncludeWeek";
            public const String IncludeMemos = "dashboardIncludeMemos";
            public const String IncludeTasks = "dashboardIncludeTasks";
            public const String IncludeDeals = "dashboardIncludeDeals";
            public const String IncludeMonth = "dashboardIncludeMonth";
            public const String IncludeTracking = "dashboardIncludeTracking";
            public const String IncludeUserInfo = "dashboardIncludeUserInfo";
            public const String ShowActive = "dashboardShowActive";
            public const String ShowPastDue = "dashboardShowPastDue";
            public const String ShowCompleted = "dashboardShowCompleted";
            public const String ShowNoDueDate = "dashboardShowNoDueDate";
            public const String ShowCompletedAtBottom = "dashboardShowCompletedAtBottom";
            public const String ShowFutureDays = "dashboardShowFutureDays";
            public const String ShowHoverPanel = "dashboardShowHoverPanel";
            public const String DisplayedDashboardPrompt = "dashboardDisplayedPrompt";
            public const String UserFilterToday = "dashboardTodayUserFilter";
            public const String UserFilterTracking = "dashboardTrackingUserFilter";
            public const String DashboardTrialStart = "dashboardTrialStart";
            public const String MRUSearch = "dashboardMRUSearch";
            public const String UserPanelShowData = "dashboardUserPanelShowData";
            public const String UserPanelDaysShown = "dashboardUserPanelDaysShown";
        }

        /// <summary>
        /// Values run from 0 to 7 in the same order as the Include properties below. No code in
        /// this class maps one to the other, so a caller working from this enum has to pick the
        /// matching property itself.
        /// </summary>
        public enum DashboardOption { Days3 = 0, Week = 1, Memos = 2, Tasks = 3, Deals = 4, Month = 5, Tracking = 6, UserInfo = 7 };

        public DashboardPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<String, PrefValue> userPrefValues) : base(prefValues, userPrefValues) {
        }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool UseDashboard {
            get { return GetUserPrefBool("useDashboard", false); }
            set { SetUserPref("useDashboard", value); }
        }

        /// <summary>
        /// Defaults when nothing is stored: Days3, Tasks, Month and Tracking are on, while Week,
        /// Memos, Deals and UserInfo are off.
        /// </summary>
        public bool IncludeDays3 {
            get { return GetUserPrefBool("dashboardIncludeDays3", true); }
            set { SetUserPref("dashboardIncludeDays3", value); }
        }

        public bool IncludeWeek {
            get { return GetUserPrefBool("dashboardIncludeWeek", false); }
            set { SetUserPref("dashboardIncludeWeek", value); }
        }

        public bool IncludeMemos {
            get { return GetUserPrefBool("dashboardIncludeMemos", false); }
            set { SetUserPref("dashboardIncludeMemos", value); }
        }

        public bool IncludeTasks {
            get { return GetUserPrefBool("dashboardIncludeTasks", true); }
            set { SetUserPref("dashboardIncludeTasks", value); }
        }

        public bool IncludeDeals {
            get { return GetUserPrefBool("dashboardIncludeDeals", false); }
            set { SetUserPref("dashboardIncludeDeals", value); }
        }

        public bool IncludeMonth {
            get { return GetUserPrefBool("dashboardIncludeMonth", true); }
            set { SetUserPref("dashboardIncludeMonth", value); }
        }

        public bool IncludeTracking {
            get { return GetUserPrefBool("dashboardIncludeTracking", true); }
            set { SetUserPref("dashboardIncludeTracking", value); }
        }

        public bool IncludeUserInfo {
            get { return GetUserPrefBool("dashboardIncludeUserInfo", false); }
            set { SetUserPref("dashboardIncludeUserInfo", value); }
        }

        /// <summary>
        /// Reuses the TasksPrefs option enums under dashboard keys, so these settings are stored
        /// apart from any task-list setting of the same kind. Defaults are Today here, All for
        /// past-due items, and None for completed items.
        /// </summary>
        public TasksPrefs.ShowActiveOption ShowActive {
            get { return (TasksPrefs.ShowActiveOption)GetUserPrefInt("dashboardShowActive", (Int64)TasksPrefs.ShowActiveOption.Today); }
            set { SetUserPref("dashboardShowActive", (Int64)value); }
        }

        public TasksPrefs.ShowPastDueOption ShowPastDue {
            get { return (TasksPrefs.ShowPastDueOption)GetUserPrefInt("dashboardShowPastDue", (Int64)TasksPrefs.ShowPastDueOption.All); }
            set { SetUserPref("dashboardShowPastDue", (Int64)value); }
        }

        public TasksPrefs.ShowCompletedOption ShowCompleted {
            get { return (TasksPrefs.ShowCompletedOption)GetUserPrefInt("dashboardShowCompleted", (Int64)TasksPrefs.ShowCompletedOption.None); }
            set { SetUserPref("dashboardShowCompleted", (Int64)value); }
        }

        /// <summary>
        /// ShowNoDueDate and ShowCompletedAtBottom both default to true.
        /// </summary>
        public bool ShowNoDueDate {
            get { return GetUserPrefBool("dashboardShowNoDueDate", true); }
            set { SetUserPref("dashboardShowNoDueDate", value); }
        }

        public bool ShowCompletedAtBottom {
            get { return GetUserPrefBool("dashboardShowCompletedAtBottom", true); }
            set { SetUserPref("dashboardShowCompletedAtBottom", value); }
        }

        /// <summary>
        /// Stored as a long, with 3 as the default.
        /// </summary>
        public long ShowFutureDays {
            get { return GetUserPrefInt("dashboardShowFutureDays", 3); }
            set { SetUserPref("dashboardShowFutureDays", value); }
        }

        public bool ShowHoverPanel {
            get { return GetUserPrefBool("dashboardShowHoverPanel", true); }
            set { SetUserPref("dashboardShowHoverPanel", value); }
        }

        public bool DisplayedDashboardPrompt {
            get { return GetUserPrefBool("dashboardDisplayedPrompt", false); }
            set { SetUserPref("dashboardDisplayedPrompt", value); }
        }

        /// <summary>
        /// Defaults to a period, unlike the * default of the contacts user filter. The setter
        /// stores any string unchanged, as does UserFilterTracking's.
        /// </summary>
        public String UserFilterToday {
            get { return GetUserPrefStr("dashboardTodayUserFilter", "."); }
            set { SetUserPref("dashboardTodayUserFilter", value); }
        }

        public String UserFilterTracking {
            get { return GetUserPrefStr("dashboardTrackingUserFilter", "."); }
            set { SetUserPref("dashboardTrackingUserFilter", value); }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue, the same default the contact AWeber dates use.
        /// </summary>
        public DateTime DashboardTrialStart {
            get { return GetUserPrefDate("dashboardTrialStart", DateTime.MinValue); }
            set { SetUserPref("dashboardTrialStart", value); }
        }

        public String MRUSearch {
            get { return GetUserPrefStr("dashboardMRUSearch", ""); }
            set { SetUserPref("dashboardMRUSearch", value); }
        }

        public bool UserPanelShowData {
            get { return GetUserPrefBool("dashboardUserPanelShowData", false); }
            set { SetUserPref("dashboardUserPanelShowData", value); }
        }

        /// <summary>
        /// Stored as a long, with 1 as the default.
        /// </summary>
        public long UserPanelDaysShown {
            get { return GetUserPrefInt("dashboardUserPanelDaysShown", 1); }
            set { SetUserPref("dashboardUserPanelDaysShown", value); }
        }
    }
}
