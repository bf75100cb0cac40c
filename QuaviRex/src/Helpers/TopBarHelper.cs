/*
 * Builds and keeps the model for a page's toolbar. Integer IDs select a prebuilt button, toggle,
 * separator or combo option, each with a default Placement. Every add path ends in
 * Add(TopBarOption), which inserts the option into Options (the bar), MenuOptions (the overflow
 * menu) or both, keeping each list in ascending Placement order. Icons come from FindResource,
 * which asks the page when one is set and the application otherwise, and labels come from
 * App.GetString. Each add path stops at the GetOption check when the ID already exists, so a
 * repeated add of one ID is dropped, while Remove and MoveOptionToMenu pull or relocate entries
 * after the bar is built.
 */
using QuaviRex.Controls;
using QuaviRex.Options;
using QuaviRex.Pages;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Collects a page's toolbar entries into two lists kept sorted by Placement. Options holds
    /// entries for the bar and MenuOptions holds entries for the overflow menu. The same option object
    /// can sit in both lists at once.
    /// </summary>
    public class TopBarHelper
    {
        /// <summary>
        /// Option IDs 1 to 62 name the toolbar entries. GetOption, Remove and MoveOptionToMenu find
        /// entries by these values, and Add skips any ID already present, so two different options
        /// must not share one value.
        /// </summary>
        public const int     TOPBAR_ID_ADD = 1;
        public const int    TOPBAR_ID_EDIT = 2;
        public const int  TOPBAR_ID_SEARCH = 3;
        public const int TOPBAR_ID_SWAP_TO_GRID = 4;
        public const int TOPBAR_ID_GROUPBY = 5;
        public const int TOPBAR_ID_FLOAT = 6;
        public const int TOPBAR_ID_DELETE = 7;
        public const int TOPBAR_ID_HOME = 8;
        public const int TOPBAR_ID_SAVE = 9;
        public const int TOPBAR_ID_CALENDAR_LIST = 10;
        public const int TOPBAR_ID_SORTBY = 11;
        public const int TOPBAR_ID_CHANGE_THEME = 12;
        public const int TOPBAR_ID_SWAP_TO_LIST = 13;
        public const int TOPBAR_ID_SHOW_ACTIVE = 14;
        public const int TOPBAR_ID_SHOW_PAST_DUE = 15;
        public const int TOPBAR_ID_SHOW_COMPLETED = 16;
        public const int TOPBAR_ID_SHOW_DATA = 17;
        public const int TOPBAR_ID_SHOW_WINGS = 18;
        public const int TOPBAR_ID_SHOW_WEEKLY_RECURRING = 19;
        public const int TOPBAR_ID_SHOW_HOLIDAYS = 20;
        public const int TOPBAR_ID_SEPARATOR_CALENDAR_OPTIONS = 21;
        public const int TOPBAR_ID_TODAY = 22;
        public const int TOPBAR_ID_HIDE_TITLEBAR = 23;
        public const int TOPBAR_ID_DAYS_SHOWN_DAY = 24;
        public const int TOPBAR_ID_DAYS_SHOWN_WEEK = 25;
        public const int TOPBAR_ID_SEARCH_FIELD = 26;
        public const int TOPBAR_ID_CATEGORY_FILTER = 27;
        public const int TOPBAR_ID_SELECT_ALL = 28;
        public const int TOPBAR_ID_SELECT_NONE = 29;
        public const int TOPBAR_ID_SHOW_HIDE_MINIMODE = 30;
        public const int TOPBAR_ID_ADD_FOLLOWUP_EVENT = 31;
        public const int TOPBAR_ID_ADD_FOLLOWUP_TASK = 32;
        public const int TOPBAR_ID_ADD_FOLLOWUP_CALL = 33;
        public const int TOPBAR_ID_ADD_FOLLOWUP_HISTORY = 34;
        public const int TOPBAR_ID_SHOW_PRIVATE = 35;
        public const int TOPBAR_ID_REPORT = 36;
        public const int TOPBAR_ID_IMPORT = 37;
        public const int TOPBAR_ID_EXPORT = 38;
        public const int TOPBAR_ID_SHOW_TASKS = 39;
        public const int TOPBAR_ID_ALARMS = 40;
        public const int TOPBAR_ID_SETTINGS = 41;
        public const int TOPBAR_ID_USER_FILTER = 42;
        public const int TOPBAR_ID_SHOW_COMPLETED_TOGGLE = 43;
        public const int TOPBAR_ID_CREATE_TEMPLATE_DOCUMENT = 44;
        public const int TOPBAR_ID_ADD_FOLLOWUP_DEAL = 45;
        public const int TOPBAR_ID_RESTORE_DELETED = 46;
        public const int TOPBAR_ID_GO_TO_DATE = 47;
        public const int TOPBAR_ID_TIMESTAMP = 48;
        public const int TOPBAR_ID_ADD_MULTIPLE = 49;
        public const int TOPBAR_ID_SHOW_FUTURE_DAYS = 50;
        public const int TOPBAR_ID_TIMEZONE_SHIFT = 51;
        public const int TOPBAR_ID_SHOW_WEEK_GRID = 52;
        public const int TOPBAR_ID_SORT_ORDER = 53;
        public const int TOPBAR_ID_DEAL_STAGE_FILTER = 54;
        public const int TOPBAR_ID_TEMPLATE_LIST = 55;
        public const int TOPBAR_ID_BACK = 56;
        public const int TOPBAR_ID_SELECT_MULTIPLE = 57;
        public const int TOPBAR_ID_DAYS_SHOWN_DAY_OR_WEEK = 58;
        public const int TOPBAR_ID_ROLLOVER_TASKS = 59;
        public const int TOPBAR_ID_SWAP_TO_DETAIL = 60;
        public const int TOPBAR_ID_LOCK = 61;
        public const int TOPBAR_ID_ADD_BY_TYPE = 62;
        /// <summary>
        /// These are entry IDs inside a combo's option list, not top-level option IDs.
        /// AddShowActive and AddShowCompleted append one extra checkable entry with one of these
        /// IDs after the caller's entries.
        /// </summary>
        public const int TOPBAR_COMBO_ID_NO_DUE_DATE = 100000;
        public const int TOPBAR_COMBO_ID_COMPLETED_AT_BOTTOM = 100001;
        /// <summary>
        /// Toggle state IDs only mean something within a single toggle option, so each pair reuses
        /// 1 and 2. SHOW, LESS, YES, ASCENDING and LOCK are always 1, and their opposites are
        /// always 2.
        /// </summary>
        public const int TOPBAR_TOGGLE_ID_SHOW = 1;
        public const int TOPBAR_TOGGLE_ID_HIDE = 2;
        public const int TOPBAR_TOGGLE_ID_LESS = 1;
        public const int TOPBAR_TOGGLE_ID_MORE = 2;
        public const int TOPBAR_TOGGLE_ID_YES = 1;
        public const int TOPBAR_TOGGLE_ID_NO = 2;
        public const int TOPBAR_TOGGLE_ID_ASCENDING = 1;
        public const int TOPBAR_TOGGLE_ID_DESCENDING = 2;
        public const int TOPBAR_TOGGLE_ID_LOCK = 1;
        public const int TOPBAR_TOGGLE_ID_UNLOCK = 2;

        /// <summary>
        /// Scope for icon lookups in FindResource. It may be null, and then lookups go to the
        /// application's resources instead.
        /// </summary>
        public BasePage Page;
        /// <summary>
        /// When true, bar options other than separators are also placed in MenuOptions. This is read
        /// only at insertion time, so changing it later does not touch options already added.
        /// </summary>
        public bool IncludeOptionsOnMenu { get; set; } = true;
        /// <summary>
        /// Backing lists for Options and MenuOptions. The insertion code keeps both in ascending
        /// Placement order, and entries with equal Placement keep the order in which they were
        /// added.
        /// </summary>
        List<TopBarOption> _Options = new List<TopBarOption>();
        List<TopBarOption> _MenuOptions = new List<TopBarOption>();

        /// <summary>
        /// page may be null. It is only used to resolve resources.
        /// </summary>
        public TopBarHelper(BasePage page)
        {
            Page = page;
        }

        /// <summary>
        /// Returns the live list, not a copy. Anything added or reordered through it skips the
        /// sorted insertion and the duplicate-ID check in Add(TopBarOption).
        /// </summary>
        public List<TopBarOption> Options
        {
            get
            {
                return _Options;
            }
        }

        /// <summary>
        /// Also returns the live list that MenuIndex scans. One option object can be referenced
        /// here and in Options at the same time, which is why Remove walks both lists.
        /// </summary>
        public List<TopBarOption> MenuOptions
        {
            get
            {
                return _MenuOptions;
            }
        }

        /// <summary>
        /// Builds the predefined option for iTopBarID and inserts it. An ID already present in
        /// either list is ignored before any resource is looked up. IDs with no case below, such as
        /// TOPBAR_ID_GROUPBY or TOPBAR_ID_SORTBY, build nothing, and the call then does nothing.
        /// </summary>
        public void Add(int iTopBarID, int iPlacement = 0)
        {
            TopBarOption option = null;
            // -1 means no default placement was chosen. Every case below overwrites it, so it
            // stays -1 only when no case matched, and then option is still null.
            int iPlace = -1;

            if (!IsOption(iTopBarID))
            {
                switch (iTopBarID)
                {
                    case TOPBAR_ID_ADD:
                        // Each case pairs an image resource key with a localized label.
                        // FindResource throws when the key is missing, and the cast throws when
                        // the resource exists but is not a BitmapImage.
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAdd"), App.GetString("MenuAdd"));
                        // Negative placements sort ahead of everything else. With all defaults,
                        // Home (-2000), Save (-1500), Add (-1000), the follow-up adds (-900 down
                        // to -550) and Edit (-500) lead the bar in that order.
                        iPlace = -1000;
                        break;
                    case TOPBAR_ID_ADD_FOLLOWUP_EVENT:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAddEvent"), App.GetString("MenuAddEvent"));
                        iPlace = -900;
                        break;
                    case TOPBAR_ID_ADD_FOLLOWUP_TASK:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAddTask"), App.GetString("MenuAddTask"));
                        iPlace = -800;
                        break;
                    case TOPBAR_ID_ADD_FOLLOWUP_CALL:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAddCall"), App.GetString("MenuAddCall"));
                        iPlace = -700;
                        break;
                    case TOPBAR_ID_ADD_FOLLOWUP_HISTORY:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAddHistory"), App.GetString("MenuAddHistory"));
                        iPlace = -600;
                        break;
                    case TOPBAR_ID_ADD_FOLLOWUP_DEAL:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAddDeal"), App.GetString("MenuAddDeal"));
                        iPlace = -550;
                        break;
                    case TOPBAR_ID_EDIT:
                        // Edit uses the longer constructor overload, with an extra null argument
                        // and an explicit Visibility.Visible. The other buttons here use the
                        // three-argument form.
                        option = new TopBarButtonOption(iTopBarID, null, Visibility.Visible, (BitmapImage)FindResource("ImageEdit"), App.GetString("MenuEdit"));
                        iPlace = -500;
                        break;
                    case TOPBAR_ID_SEARCH:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageSearch"), App.GetString("MenuSearch"));
                        iPlace = 500;
                        break;
                    case TOPBAR_ID_SWAP_TO_GRID:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageGrid"), App.GetString("MenuGrid"));
                        // The Grid, List and Detail swap buttons share placement 2000. If more
                        // than one is added, they appear in the order they were added, because
                        // ties insert after existing equal entries.
                        iPlace = 2000;
                        break;
                    case TOPBAR_ID_FLOAT:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageFloat"), App.GetString("MenuFloat"));
                        iPlace = 10000;
                        break;
                    case TOPBAR_ID_HOME:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageApp"), App.GetString("MenuHome"));
                        iPlace = -2000;
                        break;
                    case TOPBAR_ID_DELETE:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageDelete"), App.GetString("MenuDelete"));
                        iPlace = 1000;
                        break;
                    case TOPBAR_ID_SAVE:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageSave"), App.GetString("MenuSave"));
                        iPlace = -1500;
                        break;
                    case TOPBAR_ID_CALENDAR_LIST:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageCalendarList"), App.GetString("MenuList"));
                        iPlace = 2100;
                        break;
                    case TOPBAR_ID_CHANGE_THEME:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageTheme"), App.GetString("MenuChangeTheme"));
                        iPlace = 3000;
                        break;
                    case TOPBAR_ID_SWAP_TO_LIST:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageList"), App.GetString("MenuList"));
                        iPlace = 2000;
                        break;
                    case TOPBAR_ID_SWAP_TO_DETAIL:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageDetailView"), App.GetString("MenuDetail"));
                        iPlace = 2000;
                        break;
                    case TOPBAR_ID_TODAY:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageToday"), App.GetString("Today"));
                        // Today uses the numeric value of TOPBAR_COMBO_ID_NO_DUE_DATE (100000) as
                        // its placement. That puts it after the separator at 99999 and before the
                        // calendar toggles that start at 100100.
                        iPlace = TOPBAR_COMBO_ID_NO_DUE_DATE;
                        break;
                    case TOPBAR_ID_HIDE_TITLEBAR:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageHideTitlebar"), App.GetString("HideTitlebar"));
                        iPlace = 3500;
                        break;
                    case TOPBAR_ID_CATEGORY_FILTER:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageCategoryFilter"), App.GetString("CategoryFilter"));
                        iPlace = 4000;
                        break;
                    case TOPBAR_ID_SELECT_ALL:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageTodo"), App.GetString("SelectAll"));
                        iPlace = 4100;
                        break;
                    case TOPBAR_ID_SELECT_NONE:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageHideWings"), App.GetString("SelectNone"));
                        iPlace = 4200;
                        break;
                    case TOPBAR_ID_USER_FILTER:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageTodo"), App.GetString("UserFilter"));
                        iPlace = 4300;
                        break;
                    case TOPBAR_ID_REPORT:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImagePrint"), App.GetString("MenuReport"));
                        // Report, Import and Export sit at 200000, 201000 and 202000. With default
                        // placements they follow the calendar toggles and come before Alarms at
                        // 300000.
                        iPlace = 200000;
                        break;
                    case TOPBAR_ID_IMPORT:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageImport"), App.GetString("MenuImport"));
                        iPlace = 201000;
                        break;
                    case TOPBAR_ID_EXPORT:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageExport"), App.GetString("MenuExport"));
                        iPlace = 202000;
                        break;
                    // Separators go into Options only. Add(TopBarOption) keeps them out of
                    // MenuOptions even when IncludeOptionsOnMenu is true.
                    case TOPBAR_ID_SEPARATOR_CALENDAR_OPTIONS:
                        option = new TopBarSeparatorOption(iTopBarID);
                        iPlace = 99999;
                        break;
                    case TOPBAR_ID_SHOW_TASKS:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageShowTasks"), App.GetString("ShowTasks"));
                        iPlace = 5000;
                        break;
                    case TOPBAR_ID_ALARMS:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAlarm"), App.GetString("Alarms"));
                        iPlace = 300000;
                        break;
                    case TOPBAR_ID_SHOW_DATA:
                        // A toggle option gets one state per AddToggleOption call, and each state
                        // carries its own image, state ID and label. The show/hide toggles below
                        // all add the SHOW state before the HIDE state.
                        TopBarToggleButtonOption showDataOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuShowData"));
                        showDataOption.AddToggleOption((BitmapImage)FindResource("ImageShowData"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("MenuShowData"));
                        showDataOption.AddToggleOption((BitmapImage)FindResource("ImageHideData"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("MenuHideData"));
                        option = showDataOption;
                        // Calendar display toggles run from 100100 to 100700 in steps of 100. With
                        // default placements they follow the separator at 99999 and Today at
                        // 100000.
                        iPlace = 100100;
                        break;
                    case TOPBAR_ID_SHOW_WINGS:
                        TopBarToggleButtonOption showWingsOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuShowWings"));
                        showWingsOption.AddToggleOption((BitmapImage)FindResource("ImageShowWings"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("MenuShowWings"));
                        showWingsOption.AddToggleOption((BitmapImage)FindResource("ImageHideWings"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("MenuHideWings"));
                        option = showWingsOption;
                        iPlace = 100200;
                        break;
                    case TOPBAR_ID_SHOW_WEEKLY_RECURRING:
                        TopBarToggleButtonOption showWeeklyRecurringsOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuShowWeeklyRecurrings"));
                        showWeeklyRecurringsOption.AddToggleOption((BitmapImage)FindResource("ImageShowWeeklyRecurrings"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("MenuShowWeeklyRecurrings"));
                        showWeeklyRecurringsOption.AddToggleOption((BitmapImage)FindResource("ImageHideWeeklyRecurrings"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("MenuHideWeeklyRecurrings"));
                        option = showWeeklyRecurringsOption;
                        iPlace = 100300;
                        break;
                    case TOPBAR_ID_SHOW_HOLIDAYS:
                        TopBarToggleButtonOption showHolidaysOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuShowHolidays"));
                        showHolidaysOption.AddToggleOption((BitmapImage)FindResource("ImageShowHolidays"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("MenuShowHolidays"));
                        showHolidaysOption.AddToggleOption((BitmapImage)FindResource("ImageHideHolidays"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("MenuHideHolidays"));
                        option = showHolidaysOption;
                        iPlace = 100400;
                        break;
                    case TOPBAR_ID_DAYS_SHOWN_DAY:
                        TopBarToggleButtonOption daysShownDayOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuDaysShown1"));
                        daysShownDayOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarNumber1"), TOPBAR_TOGGLE_ID_LESS, App.GetString("MenuDaysShown1"));
                        daysShownDayOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarNumber3"), TOPBAR_TOGGLE_ID_MORE, App.GetString("MenuDaysShown3"));
                        option = daysShownDayOption;
                        iPlace = 100500;
                        break;
                    case TOPBAR_ID_DAYS_SHOWN_WEEK:
                        TopBarToggleButtonOption daysShownWeekOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuDaysShown5"));
                        daysShownWeekOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarNumber5"), TOPBAR_TOGGLE_ID_LESS, App.GetString("MenuDaysShown5"));
                        daysShownWeekOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarNumber7"), TOPBAR_TOGGLE_ID_MORE, App.GetString("MenuDaysShown7"));
                        option = daysShownWeekOption;
                        iPlace = 100600;
                        break;
                    case TOPBAR_ID_DAYS_SHOWN_DAY_OR_WEEK:
                        TopBarToggleButtonOption daysShownDayOrWeekOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuDaysShown1"));
                        daysShownDayOrWeekOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarNumber1"), TOPBAR_TOGGLE_ID_LESS, App.GetString("MenuDaysShown1"));
                        daysShownDayOrWeekOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarNumber7"), TOPBAR_TOGGLE_ID_MORE, App.GetString("MenuDaysShown7"));
                        option = daysShownDayOrWeekOption;
                        // Shares placement 100500 with DAYS_SHOWN_DAY, but its two states are 1
                        // and 7 days instead of 1 and 3.
                        iPlace = 100500;
                        break;
                    case TOPBAR_ID_TIMEZONE_SHIFT:
                        TopBarToggleButtonOption timezoneShiftOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("TimeZoneShift"));
                        timezoneShiftOption.AddToggleOption((BitmapImage)FindResource("ImageTimeZoneShift"), TOPBAR_TOGGLE_ID_YES, App.GetString("TimeZoneShift") + ": " + App.GetString("Yes"));
                        timezoneShiftOption.AddToggleOption((BitmapImage)FindResource("ImageTimeZoneShift"), TOPBAR_TOGGLE_ID_NO, App.GetString("TimeZoneShift") + ": " + App.GetString("No"));
                        option = timezoneShiftOption;
                        // 500000 is also the default placement of AddGroupBy. When both options
                        // land in MenuOptions, their relative order is the order in which they
                        // were added.
                        iPlace = 500000;
                        break;
                    case TOPBAR_ID_SHOW_HIDE_MINIMODE:
                        TopBarToggleButtonOption showMiniOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuShowData"));
                        showMiniOption.AddToggleOption((BitmapImage)FindResource("ImageShowMiniView"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("MenuShowData"));
                        showMiniOption.AddToggleOption((BitmapImage)FindResource("ImageHideMiniView"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("MenuHideData"));
                        option = showMiniOption;
                        // Placement 5000 is also the default for SHOW_TASKS.
                        iPlace = 5000;
                        break;
                    case TOPBAR_ID_SHOW_PRIVATE:
                        TopBarToggleButtonOption showPrivateOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("MenuShowPrivate"));
                        showPrivateOption.AddToggleOption((BitmapImage)FindResource("ImageShowMiniView"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("MenuShowPrivate"));
                        showPrivateOption.AddToggleOption((BitmapImage)FindResource("ImageHideMiniView"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("MenuShowPrivate"));
                        // This is the only toggle built in this method that is marked Checkable.
                        showPrivateOption.Checkable = true;
                        option = showPrivateOption;
                        iPlace = 3500;
                        break;
                    case TOPBAR_ID_SHOW_COMPLETED_TOGGLE:
                        TopBarToggleButtonOption completedOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("ShowCompleted"));
                        completedOption.AddToggleOption((BitmapImage)FindResource("ImageShowCompleted"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("ShowCompleted"));
                        completedOption.AddToggleOption((BitmapImage)FindResource("ImageShowCompleted"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("HideCompleted"));
                        option = completedOption;
                        iPlace = 3600;
                        break;
                    case TOPBAR_ID_SHOW_WEEK_GRID:
                        TopBarToggleButtonOption gridOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("ShowWeekStack"));
                        gridOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarStackMenu"), TOPBAR_TOGGLE_ID_HIDE, App.GetString("ShowWeekStack"));
                        gridOption.AddToggleOption((BitmapImage)FindResource("ImageCalendarStackMenu"), TOPBAR_TOGGLE_ID_SHOW, App.GetString("ShowWeek"));
                        option = gridOption;
                        iPlace = 100700;
                        break;
                    case TOPBAR_ID_SORT_ORDER:
                        TopBarToggleButtonOption sortOrderOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("SortOrder"));
                        sortOrderOption.AddToggleOption((BitmapImage)FindResource("ImageSortOrder"), TOPBAR_TOGGLE_ID_ASCENDING, App.GetString("SortOrder"));
                        sortOrderOption.AddToggleOption((BitmapImage)FindResource("ImageSortOrder"), TOPBAR_TOGGLE_ID_DESCENDING, App.GetString("SortOrder"));
                        option = sortOrderOption;
                        iPlace = 3700;
                        break;
                    case TOPBAR_ID_LOCK:
                        TopBarToggleButtonOption lockOption = new TopBarToggleButtonOption(iTopBarID, App.GetString("Lock"));
                        // The lock toggle and the Settings button pass a text glyph in place of a
                        // BitmapImage, so neither needs a resource lookup.
                        lockOption.AddToggleOption("🔓", TOPBAR_TOGGLE_ID_LOCK, App.GetString("Lock"));
                        lockOption.AddToggleOption("🔐", TOPBAR_TOGGLE_ID_UNLOCK, App.GetString("Unlock"));
                        option = lockOption;
                        iPlace = 3700;
                        break;
                    case TOPBAR_ID_SETTINGS:
                        // 800000 is the largest default placement in this file, so Settings sorts
                        // last unless a caller passes a larger value.
                        option = new TopBarButtonOption(iTopBarID, "⚙️", App.GetString("Settings"));
                        iPlace = 800000;
                        break;
                    case TOPBAR_ID_CREATE_TEMPLATE_DOCUMENT:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageNote"), App.GetString("CreateTemplateDocument"));
                        iPlace = 10000;
                        break;
                    case TOPBAR_ID_RESTORE_DELETED:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageEdit"), App.GetString("MenuRestoreDeleted"));
                        iPlace = 305000;
                        break;
                    case TOPBAR_ID_GO_TO_DATE:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageToday"), App.GetString("GoToDate"));
                        iPlace = 200200;
                        break;
                    case TOPBAR_ID_TIMESTAMP:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageAddEvent"), App.GetString("Timestamp"));
                        iPlace = 15000;
                        break;
                    case TOPBAR_ID_DEAL_STAGE_FILTER:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageCategoryFilter"), App.GetString("StageFilter"));
                        iPlace = 4050;
                        break;
                    case TOPBAR_ID_TEMPLATE_LIST:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageEdit"), App.GetString("Templates"));
                        iPlace = 4100;
                        break;
                    case TOPBAR_ID_SELECT_MULTIPLE:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageTodo"), App.GetString("SelectMultiple"));
                        iPlace = 4700;
                        break;
                    case TOPBAR_ID_ROLLOVER_TASKS:
                        option = new TopBarButtonOption(iTopBarID, (BitmapImage)FindResource("ImageTodo"), App.GetString("RollOverOverdue"));
                        iPlace = 6200;
                        break;

                }

                // option is null only when no case matched, and then nothing is added.
                if (option != null)
                {
                    // A nonzero iPlacement from the caller overrides the default. Zero means use
                    // the default, so placement 0 cannot be requested through this overload. For
                    // example, Add(TOPBAR_ID_DELETE) gets 1000, while Add(TOPBAR_ID_DELETE, 50)
                    // gets 50.
                    if ((iPlace != -1) && (iPlacement == 0))
                    {
                        option.Placement = iPlace;
                    }
                    else
                    {
                        option.Placement = iPlacement;
                    }

                    // Add(TopBarOption) repeats the ID check and decides which list or lists
                    // receive the option.
                    Add(option);
                }
            }
        }

        /// <summary>
        /// Builds the group-by combo with one entry per GroupByOption and lSelectedGroupByID as the
        /// selection. A null or empty list adds nothing at all. The default placement is 500000.
        /// </summary>
        public void AddGroupBy(List<GroupByOption> groupByOptions, long lSelectedGroupByID, int iPlacement = 0)
        {
            TopBarOption option = null;
            List<TopBarComboOption.Option> options = new List<TopBarComboOption.Option>();

            if ((groupByOptions != null) && (groupByOptions.Count > 0))
            {
                if (iPlacement == 0)
                {
                    iPlacement = 500000;
                }

                foreach (GroupByOption groupByOption in groupByOptions)
                {
                    // Only ID and Name are copied from each GroupByOption into the combo entry.
                    options.Add(new TopBarComboOption.Option(groupByOption.ID, groupByOption.Name));
                }

                option = new TopBarComboOption(TOPBAR_ID_GROUPBY, App.GetString("GroupBy"), options, lSelectedGroupByID, (BitmapImage)FindResource("ImageGroupBy"));
                option.Placement = iPlacement;
                // With OptionMenu left at 0, Add(TopBarOption) routes a combo to MenuOptions only.
                Add(option);
            }
        }

        /// <summary>
        /// Builds the sort-by combo, where lSelectedGroupByID holds the selected sort option's ID.
        /// A null or empty list adds nothing. The default placement is 500100.
        /// </summary>
        public void AddSortBy(List<SortByOption> sortByOptions, long lSelectedGroupByID, int iPlacement = 0)
        {
            TopBarOption option = null;
            TopBarComboOption.Option topBarOption = null;
            List<TopBarComboOption.Option> optionList = new List<TopBarComboOption.Option>();

            if ((sortByOptions != null) && (sortByOptions.Count > 0))
            {
                if (iPlacement == 0)
                {
                    iPlacement = 500100;
                }

                foreach (SortByOption sortByOption in sortByOptions)
                {
                    topBarOption = new TopBarComboOption.Option(sortByOption.ID, sortByOption.Name);

                    // Only the entry whose ID matches the selection copies SelectedName from its
                    // SortByOption. Every other entry keeps what the Option constructor gave it.
                    if (lSelectedGroupByID == sortByOption.ID)
                    {
                        topBarOption.SelectedName = sortByOption.SelectedName;
                    }

                    optionList.Add(topBarOption);
                }

                option = new TopBarComboOption(TOPBAR_ID_SORTBY, App.GetString("SortBy"), optionList, lSelectedGroupByID, (BitmapImage)FindResource("ImageSortBy"));
                option.Placement = iPlacement;
                Add(option);
            }
        }

        /// <summary>
        /// Builds the show-active combo from the caller's entries in order, followed by one
        /// checkable entry. For example, three entries in listOptions give a combo of four. A null
        /// or empty listOptions adds nothing, so the extra entry never appears on its own.
        /// </summary>
        public void AddShowActive(List<BaseOption<long>> listOptions, long lSelectedOptionID, bool bNoDueDate, BitmapImage image, int iPlacement = 0)
        {
            TopBarOption option = null;
            TopBarComboOption.Option topBarOption = null;
            List<TopBarComboOption.Option> optionList = new List<TopBarComboOption.Option>();

            if ((listOptions != null) && (listOptions.Count > 0))
            {
                if (iPlacement == 0)
                {
                    iPlacement = 500200;
                }

                foreach (BaseOption<long> baseOption in listOptions)
                {
                    topBarOption = new TopBarComboOption.Option(baseOption.Value, baseOption.Name);
                    optionList.Add(topBarOption);
                }

                // Appended after the loop, so it is always the last entry. Its ID is
                // TOPBAR_COMBO_ID_NO_DUE_DATE, and its check state comes from bNoDueDate.
                topBarOption = new TopBarComboOption.Option(TOPBAR_COMBO_ID_NO_DUE_DATE, App.GetString("NoDueDate"));
                topBarOption.Checkable = true;
                topBarOption.IsChecked = bNoDueDate;
                optionList.Add(topBarOption);

                option = new TopBarComboOption(TOPBAR_ID_SHOW_ACTIVE, App.GetString("ShowActive"), optionList, lSelectedOptionID, image);
                option.Placement = iPlacement;
                Add(option);
            }
        }

        /// <summary>
        /// Same shape as AddShowActive. The appended checkable entry is
        /// TOPBAR_COMBO_ID_COMPLETED_AT_BOTTOM, checked from bShowCompletedAtBottom. The default
        /// placement 500575 matches the one the generic combo overload uses for
        /// TOPBAR_ID_SHOW_COMPLETED.
        /// </summary>
        public void AddShowCompleted(List<BaseOption<long>> listOptions, long lSelectedOptionID, bool bShowCompletedAtBottom, BitmapImage image, int iPlacement = 0)
        {
            TopBarOption option = null;
            TopBarComboOption.Option topBarOption = null;
            List<TopBarComboOption.Option> optionList = new List<TopBarComboOption.Option>();

            if ((listOptions != null) && (listOptions.Count > 0))
            {
                if (iPlacement == 0)
                {
                    iPlacement = 500575;
                }

                foreach (BaseOption<long> baseOption in listOptions)
                {
                    topBarOption = new TopBarComboOption.Option(baseOption.Value, baseOption.Name);
                    optionList.Add(topBarOption);
                }

                topBarOption = new TopBarComboOption.Option(TOPBAR_COMBO_ID_COMPLETED_AT_BOTTOM, App.GetString("ShowCompletedAtBottom"));
                topBarOption.Checkable = true;
                topBarOption.IsChecked = bShowCompletedAtBottom;
                optionList.Add(topBarOption);

                option = new TopBarComboOption(TOPBAR_ID_SHOW_COMPLETED, App.GetString("ShowCompleted"), optionList, lSelectedOptionID, image);
                option.Placement = iPlacement;
                Add(option);
            }
        }

        /// <summary>
        /// Adds the back button with default placement 400000 and subscribes fillMenuHandler to its
        /// FillContextMenu event. No ID check happens here. If TOPBAR_ID_BACK already exists, Add
        /// drops the new option, so the handler ends up on the dropped object and not on the
        /// existing one.
        /// </summary>
        public void AddBack(TopBarOption.FillContextMenuHandler fillMenuHandler, int iPlacement=0)
        {
            if (iPlacement == 0)
            {
                iPlacement = 400000;
            }

            TopBarButtonOption option = new TopBarButtonOption(TOPBAR_ID_BACK, (BitmapImage)FindResource("ImageActionHistoryBack"), App.GetString("Back"));
            option.Placement = iPlacement;
            option.FillContextMenu += fillMenuHandler;
            Add(option);
        }

        /// <summary>
        /// Generic combo builder for IDs that need a caller-supplied list. The switch chooses the
        /// heading and the default placement. An ID with no case still builds a combo, with a null
        /// heading and placement 0 unless iPlacement is given. A null or empty listOptions adds
        /// nothing.
        /// </summary>
        public void Add(int iTopBarID, List<BaseOption<long>> listOptions, long lSelectedOptionID, BitmapImage image, int iPlacement = 0)
        {
            string heading = null;
            TopBarOption option = null;
            TopBarComboOption.Option topBarOption = null;
            List<TopBarComboOption.Option> optionList = new List<TopBarComboOption.Option>();
            int iPlace = 0;
            // Most combos keep these defaults: the selection is shown and OptionMenu is 0, which
            // Add(TopBarOption) resolves to menu-only.
            bool bShowSelection = true;
            int iOptionMenu = 0;

            if ((listOptions != null) && (listOptions.Count > 0))
            {
                switch (iTopBarID)
                {
                    case TOPBAR_ID_SHOW_ACTIVE:
                        heading = App.GetString("ShowActive");
                        iPlace = 500200;
                        break;
                    case TOPBAR_ID_SHOW_PAST_DUE:
                        heading = App.GetString("ShowPastDue");
                        iPlace = 500550;
                        break;
                    case TOPBAR_ID_SHOW_COMPLETED:
                        heading = App.GetString("ShowCompleted");
                        iPlace = 500575;
                        break;
                    case TOPBAR_ID_SEARCH_FIELD:
                        heading = App.GetString("SearchOn");
                        iPlace = 500600;
                        break;
                    case TOPBAR_ID_SHOW_FUTURE_DAYS:
                        heading = App.GetString("ShowFutureEventDays");
                        iPlace = 500100;
                        break;
                    // Add-by-type is the exception. Placement -950 puts it between Add (-1000) and
                    // the first follow-up add (-900). ShowSelection is off, and OptionMenu 1
                    // routes it to the bar like a button, and also to the menu when
                    // IncludeOptionsOnMenu is true.
                    case TOPBAR_ID_ADD_BY_TYPE:
                        heading = App.GetString("MenuAdd");
                        iPlace = -950;
                        bShowSelection = false;
                        iOptionMenu = 1;
                        break;

                }

                foreach (BaseOption<long> baseOption in listOptions)
                {
                    topBarOption = new TopBarComboOption.Option(baseOption.Value, baseOption.Name);
                    optionList.Add(topBarOption);
                }

                option = new TopBarComboOption(iTopBarID, heading, optionList, lSelectedOptionID, image);
                // Here a nonzero iPlacement wins, and 0 falls back to the default chosen by the
                // switch.
                option.Placement = (iPlacement != 0) ? iPlacement : iPlace;
                option.OptionMenu = iOptionMenu;
                ((TopBarComboOption)option).ShowSelection = bShowSelection;
                Add(option);
            }
        }



        /// <summary>
        /// Every other add path ends here. An ID already held in either list is ignored. OptionMenu
        /// picks the target. A value of 1 means Options, plus MenuOptions when IncludeOptionsOnMenu
        /// is true and the option is not a separator. A value of 2 means MenuOptions only.
        /// </summary>
        public void Add(TopBarOption option)
        {
            if (!IsOption(option.ID))
            {
                int iOptions = 0;
                int iIndex = 0;
                TopBarOption testOption = null;
                bool bAdded = false;
                // The resolved value is kept only in this local, and the option's own OptionMenu
                // is left unchanged. When OptionMenu is 0, combos resolve to 2 and all other kinds
                // resolve to 1.
                int iOptionMenu = option.OptionMenu;

                if (iOptionMenu == 0)
                {
                    iOptionMenu = 1;

                    if (option is TopBarComboOption)
                    {
                        iOptionMenu = 2;
                    }
                }

                // The target list is scanned to find the insert position. The menu list finds its
                // own position through MenuIndex.
                iOptions = (iOptionMenu == 2) ? MenuOptions.Count : Options.Count;

                // Finds the first entry with a strictly larger Placement and inserts in front of
                // it, so equal placements go after the entries already there. For example, with
                // Options placements [-1000, 500, 2000], adding Delete (1000) stops at index 2,
                // and the list becomes [-1000, 500, 1000, 2000].
                for (iIndex = 0; iIndex<iOptions; iIndex++)
                {
                    if (iOptionMenu == 2)
                    {
                        testOption = MenuOptions[iIndex];
                    }
                    else
                    {
                        testOption = Options[iIndex];
                    }

                    if (option.Placement < testOption.Placement)
                    {
                        // MenuOptions gets its own position from MenuIndex, because the loop index
                        // belongs to Options whenever the target is the bar.
                        if ((iOptionMenu == 2) || (IncludeOptionsOnMenu && !(option is TopBarSeparatorOption)))
                        {
                            MenuOptions.Insert(MenuIndex(option), option);
                        }

                        if (iOptionMenu == 1)
                        {
                            Options.Insert(iIndex, option);
                        }

                        // bAdded stops the end-of-list fallback below from inserting the option a
                        // second time.
                        bAdded = true;
                        break;
                    }
                }

                // No larger placement was found, so the option goes at the end of the target list.
                // This also covers an empty list.
                if (!bAdded)
                {
                    // Reached when no larger placement exists, which includes an empty list. The
                    // menu position still comes from MenuIndex, and bar options are appended.
                    if ((iOptionMenu == 2) || (IncludeOptionsOnMenu && !(option is TopBarSeparatorOption)))
                    {
                        MenuOptions.Insert(MenuIndex(option), option);
                    }

                    if (iOptionMenu == 1)
                    {
                        Options.Add(option);
                    }
                }
            }
        }

        /// <summary>
        /// True when the ID is in either list.
        /// </summary>
        public bool IsOption(int iTopBarID)
        {
            return (GetOption(iTopBarID) != null);
        }

        /// <summary>
        /// Searches Options before MenuOptions. An option held in both lists is therefore found
        /// through Options. Returns null when the ID is in neither.
        /// </summary>
        public TopBarOption GetOption(int iTopBarID)
        {
            TopBarOption existingOption = null;

            if (existingOption == null)
            {
                foreach (TopBarOption testOption in Options)
                {
                    if (testOption.ID == iTopBarID)
                    {
                        existingOption = testOption;
                        break;
                    }
                }
            }

            // This search runs only when Options had no match.
            if (existingOption == null)
            {
                foreach (TopBarOption testOption in MenuOptions)
                {
                    if (testOption.ID == iTopBarID)
                    {
                        existingOption = testOption;
                        break;
                    }
                }
            }

            return existingOption;
        }

        /// <summary>
        /// Empties both lists. Page and IncludeOptionsOnMenu keep their values.
        /// </summary>
        public void Clear()
        {
            Options.Clear();
            MenuOptions.Clear();
        }

        /// <summary>
        /// Resolves the key in the page's resource scope when Page is set, and in the application's
        /// resources otherwise. Both are WPF FindResource calls, which throw when the key cannot be
        /// found instead of returning null.
        /// </summary>
        public object FindResource(object resourceKey)
        {
            if (Page != null)
            {
                return Page.FindResource(resourceKey);
            }
            else
            {
                return App.Current.FindResource(resourceKey);
            }
        }

        /// <summary>
        /// Removes every entry with this ID from both lists. Each list is walked from the end, so
        /// RemoveAt does not shift entries that have not been checked yet. An option held in both
        /// lists leaves both, and an unknown ID changes nothing.
        /// </summary>
        public void Remove(int iTopBarID)
        {
            int iIndex = 0;

            iIndex = ((Options != null) ? Options.Count : 0) - 1;

            for (;iIndex>= 0; iIndex--)
            {
                if (Options[iIndex].ID == iTopBarID)
                {
                    Options.RemoveAt(iIndex);
                }
            }

            iIndex = ((MenuOptions != null) ? MenuOptions.Count : 0) - 1;

            for (; iIndex >= 0; iIndex--)
            {
                if (MenuOptions[iIndex].ID == iTopBarID)
                {
                    MenuOptions.RemoveAt(iIndex);
                }
            }

        }

        /// <summary>
        /// Moves an option to a single list. It is taken out of both lists first, then inserted by
        /// Placement into MenuOptions when iOptionIndex is 2, and into Options for any other value.
        /// IncludeOptionsOnMenu is not applied here, so a moved option ends up in exactly one list.
        /// An unknown ID is a no-op.
        /// </summary>
        public void MoveOptionToMenu(int iTopBarID, int iOptionIndex)
        {
            // The reference is taken before Remove, because afterwards the option can no longer be
            // found through either list.
            TopBarOption option = GetOption(iTopBarID);

            if (option != null)
            {
                Remove(iTopBarID);
                int iOptions = 0;
                int iOptionCount = 0;
                bool bAdded = false;
                List<TopBarOption> optionList = null;

                // Only 2 selects the menu. Any other value, including 0 and 1, selects Options.
                switch (iOptionIndex)
                {
                    case 2:
                        optionList = MenuOptions;
                        break;
                    default:
                        optionList = Options;
                        break;
                }

                if (optionList != null)
                {
                    iOptionCount = optionList.Count;

                    // Follows the same rule as Add: the option goes before the first larger
                    // Placement, after any equal ones, or at the end of the list.
                    for (iOptions = 0; iOptions < iOptionCount; iOptions++)
                    {
                        if (option.Placement < optionList[iOptions].Placement)
                        {
                            optionList.Insert(iOptions, option);
                            bAdded = true;
                            break;
                        }
                    }

                    if (!bAdded)
                    {
                        optionList.Add(option);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the position in MenuOptions just after the last entry whose Placement is not
        /// larger than the option's. For example, with menu placements [500000, 500100, 500100,
        /// 500575], an option at 500100 gets index 3, after both existing 500100 entries. An empty
        /// menu gives 0.
        /// </summary>
        private int MenuIndex(TopBarOption option)
        {
            int iIndex = 0;

            while ((iIndex < MenuOptions.Count) && (option.Placement >= MenuOptions[iIndex].Placement))
            {
                iIndex++;
            }

            return iIndex;
        }

        private static BitmapImage EmojiToBitmap(string sEmoji)
        {
            return null;
        }
    }
}
