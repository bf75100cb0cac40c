/*
 * Exposes the history list's settings as typed properties over the two preference dictionaries
 * handed to BasePrefs. Each property pairs a key from PreferenceNames with a getter and a setter.
 * The getter supplies a default when nothing is stored, and the setter writes the value back under
 * the same key. Enum choices travel as their int values and are cast back on read. UseHistories
 * and UseFollowups go through GetDBPrefBool/SetDBPref, while every other property uses the
 * user-pref accessors. The grid field list and non-sentinel category filters pass through
 * BaseTable.NormalizeList before they are saved.
 */
using System.Collections.Generic;
using QuaviRex.Database;

namespace QuaviRex.Prefs
{
    public class HistoryPrefs : BasePrefs
    {
        // Constants
        private const string GridListDefault = "subject;category;note;private;location;timeStamp";
        /// <summary>
        /// Filter value meaning every category; it is the default for both CategoryFilter and
        /// UserFilter, and CategoryFilter stores it without normalizing.
        /// </summary>
        public const string CATEGORY_FILTER_ALL = "*";
        /// <summary>
        /// Filter value for unfiled entries; like CATEGORY_FILTER_ALL it bypasses NormalizeList
        /// when CategoryFilter is set.
        /// </summary>
        public const string CATEGORY_FILTER_UNFILED = "-";

        /// <summary>
        /// Keys under which each property below is read and written. Getters fall back to their
        /// defaults when a key has no saved value, so changing one of these strings leaves values
        /// saved under the old string unread.
        /// </summary>
        public class PreferenceNames
        {
            public const string UseHistories = "useDejaJournal";
            public const string LastListView = "historyLastListView";
            public const string GridFieldList = "historyGridFieldList";
            public const string SortBy = "historySortOrder";
            public const string GroupBy = "groupByHistory";
            public const string SearchField = "historySearchFields";
            public const string CategoryFilter = "historyCategoryFilter";
            public const string ListLastRecordID = "historyListLastRecordID";
            public const string SortDirection = "hsitorySortDirection";
            public const string UseCompletionDialog = "hsitoryUseCompletionDialog";
            public const string ListViewWidth = "historyListViewWidth";
            public const string GridSortField = "historyGridSortField";
            public const string GridSortDirection = "historyGridSortDirection";
            public const string UserFilter = "historyUserFilter";
            public const string MiniSortBy = "historySortOrderMini";
            public const string MiniGroupBy = "groupByHistoryMini";
            public const string MiniSortDirection = "historySortDirectionMini";
            public const string LaunchListInSearchMode = "launchInSearchHistory";
            public const string DefaultCategory = "defaultCategoryJournal";
            public const string ShowMoreByDefault = "historyShowMoreByDefault";
            public const string GridColumnWidths = "historyGridColumnWidths";
            public const string UseFollowups = "historyUseFollowups";
            public const string RollUncompletedEventsLikeGoldmine = "historyRollUncompletedEventsLikeGoldmine";
            public const string MRUSubject = "historyMRUSubject";
            public const string MRUSearch = "historyMRUSearch";
        }

        /// <summary>
        /// Persisted as its int value, so members keep their positional numbers, None 0 through
        /// Type 5. Inserting or reordering members would make saved choices read back as a
        /// different option.
        /// </summary>
        public enum GroupByOption
        {
            None,
            Location,
            Category,
            Contacts,
            Date,
            Type
        }
        /// <summary>
        /// Subject is 0 and SubjectNotes is 1; SearchField defaults to SubjectNotes.
        /// </summary>
        public enum SearchFieldOption
        {
            Subject,
            SubjectNotes
        }
        /// <summary>
        /// Numbered None 0, Subject 1, Date 2, Category 3, MostRecent 4, CreateDate 5. These differ
        /// from MemosPrefs.SortByOption, which has no Date, so a stored int only has meaning
        /// together with the class that saved it.
        /// </summary>
        public enum SortByOption
        {
            None,
            Subject,
            Date,
            Category,
            MostRecent,
            CreateDate
        }

        /// <summary>
        /// Both dictionaries go straight to BasePrefs; this class has no fields, so every property
        /// reads or writes through them on each access.
        /// </summary>
        public HistoryPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }


        /// <summary>
        /// Goes through the DB-pref accessors rather than the user-pref ones, and is true when
        /// unset.
        /// </summary>
        public bool UseHistories
        {
            get
            {
                return GetDBPrefBool(PreferenceNames.UseHistories, true);
            }
            set
            {
                SetDBPref(PreferenceNames.UseHistories, value);
            }
        }
        public BasePrefs.LastListViewOption LastListView
        {
            // The stored int is cast back with no range check, so a number outside the enum comes
            // back as an unnamed enum value rather than an error; the same holds for every enum
            // getter here.
            get { return (BasePrefs.LastListViewOption) GetUserPrefInt(PreferenceNames.LastListView, (int)BasePrefs.LastListViewOption.None); }
            set { SetUserPref(PreferenceNames.LastListView, (int)value); }
        }
        public string GridFieldList
        {
            get { return GetUserPrefStr(PreferenceNames.GridFieldList, GridListDefault); }
            // Only written values pass through NormalizeList; the getter returns the stored
            // string, or GridListDefault, unchanged.
            set { SetUserPref(PreferenceNames.GridFieldList, BaseTable.NormalizeList(value)); }
        }
        public SortByOption SortBy
        {
            // Defaults to Date (2), paired with SortDirection's Descending default.
            get { return (SortByOption) GetUserPrefInt(PreferenceNames.SortBy, (int)SortByOption.Date); }
            set { SetUserPref(PreferenceNames.SortBy, (int)value); }
        }
        public SortDirectionOption SortDirection
        {
            get { return (SortDirectionOption) GetUserPrefInt(PreferenceNames.SortDirection, (int)SortDirectionOption.Descending); }
            set { SetUserPref(PreferenceNames.SortDirection, (int)value); }
        }
        public GroupByOption GroupBy
        {
            get { return (GroupByOption) GetUserPrefInt(PreferenceNames.GroupBy, (int)GroupByOption.None); }
            set { SetUserPref(PreferenceNames.GroupBy, (int)value); }
        }
        public SearchFieldOption SearchField
        {
            get 
            { 
                return (SearchFieldOption) GetUserPrefInt(PreferenceNames.SearchField, (int)SearchFieldOption.SubjectNotes); 
            }
            set 
            { 
                SetUserPref(PreferenceNames.SearchField, (int)value); 
            }
        }
        public string CategoryFilter
        {
            get 
            {
                return GetUserPrefStr(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL);
            }
            set 
            { 
                // The sentinels are matched by exact string, so setting "*" or "-" stores it as
                // is, while any other value is stored as NormalizeList's result.
                SetUserPref(PreferenceNames.CategoryFilter, (value != CATEGORY_FILTER_ALL && value != CATEGORY_FILTER_UNFILED) ? BaseTable.NormalizeList(value) : value); 
            }
        }
        public long ListLastRecordID
        {
            // Reads back as 0 when nothing has been saved.
            get { return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0); }
            set { SetUserPref(PreferenceNames.ListLastRecordID, (long)value); }
        }
        public bool UseCompletionDialog
        {
            get {
                return GetUserPrefBool(PreferenceNames.UseCompletionDialog, false);
            }
            set { SetUserPref(PreferenceNames.UseCompletionDialog, value); }
        }
        public long ListViewWidth
        {
            get
            {
                // A result of 0 means no width has been saved.
                return GetUserPrefInt(PreferenceNames.ListViewWidth, 0);
            }
            set { SetUserPref(PreferenceNames.ListViewWidth, value); }
        }
        public string GridSortField
        {
            // Returns null, not an empty string, when no grid sort column has been saved, so
            // callers must handle null.
            get { return GetUserPrefStr(PreferenceNames.GridSortField, null); }
            set { SetUserPref(PreferenceNames.GridSortField, value); }
        }
        public BasePrefs.SortDirectionOption GridSortDirection
        {
            // Kept under its own key, apart from SortDirection, with the same Descending default.
            get { return (BasePrefs.SortDirectionOption)GetUserPrefInt(PreferenceNames.GridSortDirection, (int)BasePrefs.SortDirectionOption.Descending); }
            set { SetUserPref(PreferenceNames.GridSortDirection, (int)value); }
        }
        public string UserFilter
        {
            // Shares CATEGORY_FILTER_ALL as its default but, unlike CategoryFilter, is saved
            // exactly as given without NormalizeList.
            get { return GetUserPrefStr(PreferenceNames.UserFilter, CATEGORY_FILTER_ALL); }
            set { SetUserPref(PreferenceNames.UserFilter, value); }
        }
        public SortByOption MiniSortBy
        {
            // The mini list's sort defaults to CreateDate (5) rather than SortBy's Date.
            // MiniSortDirection and MiniGroupBy likewise have keys separate from the full list's.
            get { return (SortByOption)GetUserPrefInt(PreferenceNames.MiniSortBy, (int)SortByOption.CreateDate); }
            set { SetUserPref(PreferenceNames.MiniSortBy, (int)value); }
        }
        public SortDirectionOption MiniSortDirection
        {
            get { return (SortDirectionOption)GetUserPrefInt(PreferenceNames.MiniSortDirection, (int)SortDirectionOption.Descending); }
            set { SetUserPref(PreferenceNames.MiniSortDirection, (int)value); }
        }
        public GroupByOption MiniGroupBy
        {
            get { return (GroupByOption)GetUserPrefInt(PreferenceNames.MiniGroupBy, (int)GroupByOption.None); }
            set { SetUserPref(PreferenceNames.MiniGroupBy, (int)value); }
        }
        public bool LaunchListInSearchMode
        {
            get { return GetUserPrefBool(PreferenceNames.LaunchListInSearchMode, false); }
            set { SetUserPref(PreferenceNames.LaunchListInSearchMode, value); }
        }
        public string DefaultCategory
        {
            get
            {
                // Empty string, not null, when no default category is saved.
                return GetUserPrefStr(PreferenceNames.DefaultCategory, "");
            }
            set
            {
                SetUserPref(PreferenceNames.DefaultCategory, value);
            }
        }
        public bool ShowMoreByDefault
        {
            get { return GetUserPrefBool(PreferenceNames.ShowMoreByDefault, false); }
            set { SetUserPref(PreferenceNames.ShowMoreByDefault, value); }
        }
        public string GridColumnWidths
        {
            // Saved and returned as a plain string; this class neither parses nor checks it, and
            // an empty string means nothing was saved.
            get { return GetUserPrefStr(PreferenceNames.GridColumnWidths, ""); }
            set { SetUserPref(PreferenceNames.GridColumnWidths, value); }
        }
        public bool UseFollowups
        {
            // Another DB-pref flag, defaulting to true like UseHistories.
            get { return GetDBPrefBool(PreferenceNames.UseFollowups, true); }
            set { SetDBPref(PreferenceNames.UseFollowups, value); }
        }
        public bool RollUncompletedEventsLikeGoldmine
        {
            // Per-user flag, false unless it has been set.
            get { return GetUserPrefBool(PreferenceNames.RollUncompletedEventsLikeGoldmine, false); }
            set { SetUserPref(PreferenceNames.RollUncompletedEventsLikeGoldmine, value); }
        }
        public string MRUSubject
        {
            // Both MRU values are single strings defaulting to empty; this class does no splitting
            // or trimming of them.
            get { return GetUserPrefStr(PreferenceNames.MRUSubject, ""); }
            set { SetUserPref(PreferenceNames.MRUSubject, value); }
        }
        public string MRUSearch
        {
            get { return GetUserPrefStr(PreferenceNames.MRUSearch, ""); }
            set { SetUserPref(PreferenceNames.MRUSearch, value); }
        }

    }
}
