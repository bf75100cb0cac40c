using System.Collections.Generic;

using QuaviRex.Database;

namespace QuaviRex.Prefs
{
    /// <summary>
    /// Category settings. Whether a record may carry several categories belongs to the database;
    /// the rest are user preferences. Enum settings are saved as their numbers.
    /// </summary>
    public class CategoryPrefs : BasePrefs
    {
        private const string TAG = "CategoryPrefs";

        public class PreferenceNames
        {
            public const string CategorySearch = "categorySearch";
            public const string MultiCategoryMode = "multiCategoryMode";
            public const string MultiSelect = "categoryMultiSelect";
            public const string FilterMultiSelect = "categoryFilterMultiSelect";
            public const string MultipleCategoriesPerRecord = "multipleCategoriesPerRecord";
            public const string ListLastRecordID = "categoryListLastRecordID";
            public const string ListCategoryColor = "listCategoryColor";
        }

        /// <summary>
        /// Whether a search keeps to the categories the list is filtered by, or looks through all
        /// records and hides the filter.
        /// </summary>
        public enum CategorySearchOption
        {
            SelectedCategory = 0,
            AllCategories = 1,
        }

        /// <summary>
        /// How a filter of several categories matches: a record in any of them, or in all.
        /// </summary>
        public enum MultiCategoryModeOption
        {
            Or = 0,
            And = 1,
        }

        public enum ListCategoryColorOption
        {
            Circle = 0,
            OnBackground = 1,
        }

        public CategoryPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        public CategorySearchOption CategorySearch
        {
            get { return (CategorySearchOption)GetUserPrefInt(PreferenceNames.CategorySearch, (long)CategorySearchOption.SelectedCategory); }
            set { SetUserPref(PreferenceNames.CategorySearch, (long)value); }
        }

        public MultiCategoryModeOption MultiCategoryMode
        {
            get { return (MultiCategoryModeOption)GetUserPrefInt(PreferenceNames.MultiCategoryMode, (long)MultiCategoryModeOption.Or); }
            set { SetUserPref(PreferenceNames.MultiCategoryMode, (long)value); }
        }

        /// <summary>
        /// Whether the category picker of a record lets several categories be chosen.
        /// </summary>
        public bool MultiSelect
        {
            get { return GetUserPrefBool(PreferenceNames.MultiSelect, false); }
            set { SetUserPref(PreferenceNames.MultiSelect, value); }
        }

        /// <summary>
        /// Whether a list can be filtered by several categories at once.
        /// </summary>
        public bool FilterMultiSelect
        {
            get { return GetUserPrefBool(PreferenceNames.FilterMultiSelect, false); }
            set { SetUserPref(PreferenceNames.FilterMultiSelect, value); }
        }

        public bool MultipleCategoriesPerRecord
        {
            get { return GetDBPrefBool(PreferenceNames.MultipleCategoriesPerRecord, false); }
            set { SetDBPref(PreferenceNames.MultipleCategoriesPerRecord, value); }
        }

        public long ListLastRecordID
        {
            get { return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0); }
            set { SetUserPref(PreferenceNames.ListLastRecordID, value); }
        }

        public ListCategoryColorOption ListCategoryColor
        {
            get { return (ListCategoryColorOption)GetUserPrefInt(PreferenceNames.ListCategoryColor, (long)ListCategoryColorOption.Circle); }
            set { SetUserPref(PreferenceNames.ListCategoryColor, (long)value); }
        }
    }
}
