/*
 * Exposes expense-screen settings as typed properties over the preference store held by BasePrefs,
 * which receives both dictionaries from the constructor. Each property reads or writes one key
 * from PreferenceNames and supplies a default when nothing is stored. All of them use the per-user
 * helpers except UseExpenses, which uses the database-level pair. Enum settings are written as
 * long and cast back on read, and list-valued strings pass through BaseTable.NormalizeList before
 * they are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviRex.Database;

namespace QuaviRex.Prefs
{
    public class ExpensePrefs : BasePrefs
    {
        /// <summary>
        /// Saved by numeric value, so inserting or reordering members changes the meaning of
        /// settings already stored; for example, Location is 1 and Currency is 6.
        /// </summary>
        public enum GroupByOption { None = 0, Location, Category, Contacts, Date, PaymentMethod, Currency };
        public enum SortByOption { None = 0, Vendor, Date, Category, MostRecent, CreateDate };
        /// <summary>
        /// Numbered explicitly; SubjectNotes (1) is what SearchField returns when nothing is
        /// stored.
        /// </summary>
        public enum SearchFieldOption { Subject = 0, SubjectNotes = 1 }

        /// <summary>
        /// Semicolon-separated column keys that GridFieldList returns when the user has none
        /// stored.
        /// </summary>
        private const string GridListDefault = "vendor;clxcategory;note;private;location;datetime;amount";
        /// <summary>
        /// Marker values that CategoryFilter saves verbatim instead of normalizing; the all marker
        /// is also its default.
        /// </summary>
        public const string CATEGORY_FILTER_ALL = "*";
        public const string CATEGORY_FILTER_UNFILED = "-";

        /// <summary>
        /// Storage keys for the settings below; renaming a string here leaves any value saved under
        /// the old key unread, so the getter falls back to its default.
        /// </summary>
        public class PreferenceNames
        {
            public const string LastListView = "expenseLastListView";
            public const string GridFieldList = "expenseGridFieldList";
            public const string SortBy = "expenseSortOrder";
            public const string GroupBy = "groupByExpense";
            public const string SearchField = "expenseSearchFields";
            public const string CategoryFilter = "expenseCategoryFilter";
            public const string ListLastRecordID = "expenseListLastRecordID";

            public const string SortDirection = "expenseSortDirection";
            public const string ListViewWidth = "expenseListViewWidth";
            public const string UseExpenses = "useExpense";

            public const string GridSortField = "expenseGridSortField";
            public const string GridSortDirection = "expenseGridSortDirection";

            public const string UserFilter = "expenseUserFilter";

            #region new for v5
            public const string LaunchListInSearchMode = "launchInSearchExpense";
            public const string DefaultCategory = "defaultCategoryExpense";
            public const string ShowMoreByDefault = "expenseShowMoreByDefault";
            public const string GridColumnWidths = "expenseGridColumnWidths";
            public const string MRUSubject = "expenseMRUSubject";
            public const string MRUSearch = "expenseMRUSearch";
            #endregion
        }

        /// <summary>
        /// Passes both dictionaries straight to BasePrefs; this class keeps no state of its own, so
        /// every property reads and writes through the base helpers.
        /// </summary>
        public ExpensePrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }
        /// <summary>
        /// Falls back to 0 cast to LastListViewOption when unset.
        /// </summary>
        public LastListViewOption LastListView
        {
            get { return (LastListViewOption)GetUserPrefInt(PreferenceNames.LastListView, 0); }
            set { SetUserPref(PreferenceNames.LastListView, (long)value); }
        }
        public string GridFieldList
        {
            get { return GetUserPrefStr(PreferenceNames.GridFieldList, GridListDefault); }
            // The list is normalized before it is stored, so a later read returns the normalized
            // form rather than the exact string assigned.
            set { SetUserPref(PreferenceNames.GridFieldList, BaseTable.NormalizeList(value)); }
        }
        public SortByOption SortBy
        {
            // Falls back to Date when unset; GroupBy below falls back to None.
            get
            { return (SortByOption)GetUserPrefInt(PreferenceNames.SortBy, (long)SortByOption.Date); }
            set
            { SetUserPref(PreferenceNames.SortBy, (long)value); }
        }
        public SortDirectionOption SortDirection
        {
            get
            { return (SortDirectionOption)GetUserPrefInt(PreferenceNames.SortDirection, 0); }
            set
            { SetUserPref(PreferenceNames.SortDirection, (long)value); }
        }
        public GroupByOption GroupBy
        {
            get
            { return (GroupByOption)GetUserPrefInt(PreferenceNames.GroupBy, (long)GroupByOption.None); }
            set
            { SetUserPref(PreferenceNames.GroupBy, (long)value); }
        }
        public SearchFieldOption SearchField
        {
            get
            { return (SearchFieldOption)GetUserPrefInt(PreferenceNames.SearchField, (long)SearchFieldOption.SubjectNotes); }
            set
            { SetUserPref(PreferenceNames.SearchField, (long)value); }
        }
        public string CategoryFilter
        {
            get { return GetUserPrefStr(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL); }
            // The two markers bypass normalization, so assigning "*" stores "*" and "-" stores
            // "-"; any other value, such as a list of category names, is normalized by BaseTable
            // before it is saved.
            set { SetUserPref(PreferenceNames.CategoryFilter, (!CATEGORY_FILTER_ALL.Equals(value) && !CATEGORY_FILTER_UNFILED.Equals(value)) ? BaseTable.NormalizeList(value) : value); }
        }
        public Int64 ListLastRecordID
        {
            // Reads 0 when no record id has been saved for this user.
            get { return GetUserPrefInt(PreferenceNames.ListLastRecordID, 0); }
            set { SetUserPref(PreferenceNames.ListLastRecordID, (long)value); }
        }
        #region new for v5
        public Int64 ListViewWidth
        {
            get { return GetUserPrefInt(PreferenceNames.ListViewWidth, 0); }
            set { SetUserPref(PreferenceNames.ListViewWidth, (long)value); }
        }
        /// <summary>
        /// Stored through the database-level helpers rather than per user, and reads as true until
        /// a value is saved.
        /// </summary>
        public bool UseExpenses
        {
            get { return GetDBPrefBool(PreferenceNames.UseExpenses, true); }
            set { SetDBPref(PreferenceNames.UseExpenses, value); }
        }
        public string GridSortField
        {
            // Defaults to null, not an empty string, so callers must handle the case where no sort
            // field is stored.
            get { return GetUserPrefStr(PreferenceNames.GridSortField, null); }
            set { SetUserPref(PreferenceNames.GridSortField, value); }
        }
        public SortDirectionOption GridSortDirection
        {
            get
            { return (SortDirectionOption)GetUserPrefInt(PreferenceNames.GridSortDirection, 0); }
            set
            { SetUserPref(PreferenceNames.GridSortDirection, (long)value); }
        }
        public string UserFilter
        {
            // Defaults to "*" and, unlike CategoryFilter, is saved exactly as assigned, without
            // normalization.
            get { return GetUserPrefStr(PreferenceNames.UserFilter, "*"); }
            set { SetUserPref(PreferenceNames.UserFilter, value); }
        }
        /// <summary>
        /// This setting and ShowMoreByDefault both read false until the user saves a value.
        /// </summary>
        public bool LaunchListInSearchMode
        {
            get { return GetUserPrefBool(PreferenceNames.LaunchListInSearchMode, false); }
            set { SetUserPref(PreferenceNames.LaunchListInSearchMode, value); }
        }
        /// <summary>
        /// DefaultCategory and the other string settings after it default to an empty string and
        /// are stored exactly as given.
        /// </summary>
        public string DefaultCategory
        {
            get { return GetUserPrefStr(PreferenceNames.DefaultCategory, ""); }
            set { SetUserPref(PreferenceNames.DefaultCategory, value); }
        }
        public bool ShowMoreByDefault
        {
            get { return GetUserPrefBool(PreferenceNames.ShowMoreByDefault, false); }
            set { SetUserPref(PreferenceNames.ShowMoreByDefault, value); }
        }
        public string GridColumnWidths
        {
            get { return GetUserPrefStr(PreferenceNames.GridColumnWidths, ""); }
            set { SetUserPref(PreferenceNames.GridColumnWidths, value); }
        }
        public string MRUSubject
        {
            get { return GetUserPrefStr(PreferenceNames.MRUSubject, ""); }
            set { SetUserPref(PreferenceNames.MRUSubject, value); }
        }
        public string MRUSearch
        {
            get { return GetUserPrefStr(PreferenceNames.MRUSearch, ""); }
            set { SetUserPref(PreferenceNames.MRUSearch, value); }
        }
        #endregion

    }
}
