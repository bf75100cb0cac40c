/*
 * Exposes the memo list's settings as typed properties over the preference dictionaries passed to
 * BasePrefs. Each getter supplies a default when nothing is stored, and each setter writes the
 * value back under its PreferenceNames key. Enum choices are saved as ints, and the GROUPBY_ and
 * SORTBY_ constants give those same numbers as longs. UseMemos is the only property read and
 * written through GetDBPrefBool/SetDBPref; the rest use the user-pref accessors. GridFieldList and
 * non-sentinel CategoryFilter values are normalized by BaseTable.NormalizeList on write.
 */
using System.Collections.Generic;
using QuaviRex.Database;

namespace QuaviRex.Prefs
{
    public class MemosPrefs : BasePrefs
    {
        // Constants
        private const string GridListDefault = "subject;clxcategory;note;private;location";
        /// <summary>
        /// Same "*" and "-" values as HistoryPrefs; CategoryFilter stores them without normalizing,
        /// and "*" is the default for both CategoryFilter and UserFilter.
        /// </summary>
        public const string CATEGORY_FILTER_ALL = "*";
        public const string CATEGORY_FILTER_UNFILED = "-";

        /// <summary>
        /// Keys under which each property below is read and written. After one of these strings
        /// changes, values saved under the old string are no longer found and the getter falls back
        /// to its default.
        /// </summary>
        public class PreferenceNames
        {
            public const string LastListView = "memoLastListView";
            public const string GridFieldList = "memoGridFieldList";
            public const string CategoryFilter = "memoCategoryFilter";
            public const string SortBy = "memoSortOrder";
            public const string GroupBy = "memoByHistory";
            public const string ListLastRecordID = "memoListLastRecordID";
            public const string SortDirection = "memoSortDirection";
            public const string ListViewWidth = "memoListViewWidth";
            public const string UseMemos = "useMemos";
            public const string GridSortField = "memoGridSortField";
            public const string GridSortDirection = "memoGridSortDirection";
            public const string UserFilter = "memoUserFilter";
            public const string LaunchListInSearchMode = "launchInSearchMemos";
            public const string DefaultCategory = "defaultCategoryMemo";
            public const string ShowMoreByDefault = "memoShowMoreByDefault";
            public const string GridColumnWidths = "memoGridColumnWidths";
            public const string MRUSubject = "memoMRUSubject";
            public const string MRUSearch = "memoMRUSearch";
        }

        /// <summary>
        /// Category is pinned to 2, so the members are None 0, Category 2, Contacts 3, Date 4, and
        /// no member has 1. These match the numbers of the same names in
        /// HistoryPrefs.GroupByOption.
        /// </summary>
        public enum GroupByOption
        {
            None,
            Category = 2,
            Contacts,
            Date
        }
        /// <summary>
        /// Numbered None 0, Subject 1, Category 2, MostRecent 3, CreateDate 4, with no Date member,
        /// so from Category onward the ints differ from HistoryPrefs.SortByOption. Reordering
        /// members would change what saved values mean.
        /// </summary>
        public enum SortByOption
        {
            None,
            Subject,
            Category,
            MostRecent,
            CreateDate
        }

        /// <summary>
        /// The options above as the IDs of the list page's group and sort pickers.
        /// </summary>
        public const long GROUPBY_NONE = (long)GroupByOption.None;
        /// <summary>
        /// Worked value: GROUPBY_CATEGORY is 2 and GROUPBY_DATE is 4, the same ints the GroupBy
        /// property stores.
        /// </summary>
        public const long GROUPBY_CATEGORY = (long)GroupByOption.Category;
        public const long GROUPBY_CONTACTS = (long)GroupByOption.Contacts;
        public const long GROUPBY_DATE = (long)GroupByOption.Date;
        public const long SORTBY_NONE = (long)SortByOption.None;
        /// <summary>
        /// The SORTBY_ values run 0 to 4 in enum order; SORTBY_SUBJECT (1) is also the SortBy
        /// default.
        /// </summary>
        public const long SORTBY_SUBJECT = (long)SortByOption.Subject;
        public const long SORTBY_CATEGORY = (long)SortByOption.Category;
        public const long SORTBY_MOST_RECENT = (long)SortByOption.MostRecent;
        public const long SORTBY_CREATE_DATE = (long)SortByOption.CreateDate;

        /// <summary>
        /// Hands both dictionaries to BasePrefs; there are no fields here, so every property works
        /// directly on them.
        /// </summary>
        public MemosPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        public BasePrefs.LastListViewOption LastListView
        {
            // Enum getters cast the stored int back with no range check, so an out-of-range number
            // yields an unnamed enum value rather than an error.
            get { return (BasePrefs.LastListViewOption)GetUserPrefInt(PreferenceNames.LastListView, (int)BasePrefs.LastListViewOption.None); }
            set { SetUserPref(PreferenceNames.LastListView, (int)value); }
        }
        public string GridFieldList
        {
            get { return GetUserPrefStr(PreferenceNames.GridFieldList, GridListDefault); }
            // Only written values are normalized; the getter returns the stored string, or
            // GridListDefault, unchanged.
            set { SetUserPref(PreferenceNames.GridFieldList, BaseTable.NormalizeList(value)); }
        }
        public string CategoryFilter
        {
            get { return GetUserPrefStr(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL); }
            // Exact-string sentinel check: "*" or "-" is stored verbatim, and any other value is
            // stored as NormalizeList's result.
            set { SetUserPref(PreferenceNames.CategoryFilter, (value != CATEGORY_FILTER_ALL && value != CATEGORY_FILTER_UNFILED) ? BaseTable.NormalizeList(value) : value); }
        }
        public SortByOption SortBy
        {
            // Default sort is Subject (1), paired with SortDirection's Descending default.
            get { return (SortByOption)GetUserPrefInt(PreferenceNames.SortBy, (int)SortByOption.Subject); }
            set { SetUserPref(PreferenceNames.SortBy, (int)value); }
        }
        public SortDirectionOption SortDirection
        {
            get { return (SortDirectionOption)GetUserPrefInt(PreferenceNames.SortDirection, (int)SortDirectionOption.Descending); }
            set { SetUserPref(PreferenceNames.SortDirection, (int)value); }
        }
        public GroupByOption GroupBy
        {
            get { return (GroupByOption)GetUserPrefInt(PreferenceNames.GroupBy, (int)GroupByOption.None); }
            set { SetUserPref(PreferenceNames.GroupBy, (int)value); }
        }
        public long ListLastRecordID
        {
            // Reads back as 0 when nothing has been saved.
            get { return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0); }
            set { SetUserPref(PreferenceNames.ListLastRecordID, (long)value); }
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
        public bool UseMemos
        {
            get
            {
                // Goes through the DB-pref accessors rather than the user ones, and is true when
                // unset.
                return GetDBPrefBool(PreferenceNames.UseMemos, true);
            }
            set
            {
                SetDBPref(PreferenceNames.UseMemos, value);
            }
        }
        public string GridSortField
        {
            // Returns null, not an empty string, when no grid sort column has been saved.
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
            // Defaults to CATEGORY_FILTER_ALL but, unlike CategoryFilter, is saved without
            // normalization.
            get { return GetUserPrefStr(PreferenceNames.UserFilter, CATEGORY_FILTER_ALL); }
            set { SetUserPref(PreferenceNames.UserFilter, value); }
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
            // Saved and returned as a plain string; this class does not parse it, and an empty
            // string means nothing was saved.
            get { return GetUserPrefStr(PreferenceNames.GridColumnWidths, ""); }
            set { SetUserPref(PreferenceNames.GridColumnWidths, value); }
        }
        public string MRUSubject
        {
            // Both MRU strings default to empty and are stored with no processing here.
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
