using System;
using System.Collections.Generic;
using QuaviRex.Database;
using QuaviRex.Helpers;
using System.ComponentModel;

namespace QuaviRex.Prefs
{
    public class DealsPrefs : BasePrefs
    {
        /// <summary>
        /// Semicolon-separated field names used as GridFieldList's fallback; unlike values written
        /// through the setter, this string is not passed through NormalizeList.
        /// </summary>
        private const string GridListDefault = "subject;clxcategory;note;private;location;estCloseDate;openDate;actualCloseDate";

        /// <summary>
        /// Storage keys for every preference. Changing a string here changes which stored entry is
        /// read, so values saved under the old key would no longer be found.
        /// </summary>
        public class PreferenceNames
        {
            public const string LastListView = "dealLastListView";
            public const string GridFieldList = "dealGridFieldList";
            public const string SortBy = "dealSortOrder";
            public const string GroupBy = "groupByDeal";
            public const string SearchField = "dealSearchFields";
            public const string CategoryFilter = "dealCategoryFilter";
            public const string ListLastRecordID = "dealListLastRecordID";
            public const string SortDirection = "dealSortDirection";
            public const string ListViewWidth = "dealListViewWidth";
            public const string UseDeals = "useDeals";
            public const string GridSortField = "ealGridSortField";
            public const string GridSortDirection = "dealGridSortDirection";
            public const string UserFilter = "dealUserFilter";
            public const string LaunchListInSearchMode = "launchInSearchDeals";
            public const string DefaultCategory = "defaultCategoryDeal";
            public const string ShowMoreByDefault = "dealShowMoreByDefault";
            public const string UserLabel1 = "dealUserLabel1";
            public const string UserLabel2 = "dealUserLabel2";
            public const string QuoteWerksIntegration = "dealQuoteWerksIntegration";
            public const string UIFormat = "dealUIFormat";
            public const string SummaryCalculationOption = "dealSummaryCalculationOption";
            public const string GridColumnWidths = "dealGridColumnWidths";
            public const string UseGross = "dealGross";
            public const string RightSidePercent = "dealRightSidePercent";
            public const string MRUSubject = "dealMRUSubject";
            public const string MRUSearch = "dealMRUSearch";
            public const string DealStageFilter = "dealStageFilter";
        }
        /// <summary>
        /// Sentinel filter values. The CategoryFilter setter stores these two unchanged rather than
        /// normalizing them as a list.
        /// </summary>
        public const string CATEGORY_FILTER_ALL = "*";
        public const string CATEGORY_FILTER_UNFILED = "-";
        /// <summary>
        /// Only sentinel the DealStageFilter setter exempts from normalization; there is no
        /// "unfiled" counterpart for stages.
        /// </summary>
        public const string DEAL_STAGE_FILTER_ALL = "*";

        /// <summary>
        /// Both dictionaries go straight to BasePrefs; this class holds no state of its own, so
        /// every read and write goes through the base getters and setters.
        /// </summary>
        public DealsPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues)
                : base(prefValues, userPrefValues)
        {
        }

        public SortByOption SortBy
        {
            // Fallback is EstimatedCloseDate, numeric value 2. The stored long is cast without a
            // range check, so a number outside the enum gives an undefined SortByOption.
            get => (SortByOption)GetUserPrefInt(PreferenceNames.SortBy, (long)SortByOption.EstimatedCloseDate);
            set { SetUserPref(PreferenceNames.SortBy, (long)value); }
        }

        public SortDirectionOption SortDirection
        {
            // Fallback 0L maps to whichever SortDirectionOption member has value 0.
            get => (SortDirectionOption)GetUserPrefInt(PreferenceNames.SortDirection, 0L);
            set { SetUserPref(PreferenceNames.SortDirection, (long)value); }
        }

        public GroupByOption GroupBy
        {
            get => (GroupByOption)GetUserPrefInt(PreferenceNames.GroupBy, 0L);
            set { SetUserPref(PreferenceNames.GroupBy, (long)value); }
        }

        public SearchFieldOption SearchField
        {
            // Fallback is SubjectNotes, numeric value 1.
            get => (SearchFieldOption)GetUserPrefInt(PreferenceNames.SearchField, (long)SearchFieldOption.SubjectNotes);
            set { SetUserPref(PreferenceNames.SearchField, (long)value); }
        }

        public string CategoryFilter
        {
            get => GetUserPrefStr(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL);
            // "*" and "-" are stored exactly as given; any other string is normalized first.
            // Equals is called on the constant, so a null value reaches NormalizeList rather than
            // failing in the comparison.
            set { SetUserPref(PreferenceNames.CategoryFilter, CATEGORY_FILTER_ALL.Equals(value) || CATEGORY_FILTER_UNFILED.Equals(value) ? value : BaseTable.NormalizeList(value)); }
        }

        public long ListLastRecordID
        {
            get => GetUserPrefInt(PreferenceNames.ListLastRecordID, 0L);
            set { SetUserPref(PreferenceNames.ListLastRecordID, value); }
        }

        public long ListViewWidth
        {
            get => GetUserPrefInt(PreferenceNames.ListViewWidth, 0L);
            set { SetUserPref(PreferenceNames.ListViewWidth, value); }
        }

        public bool UseDeals
        {
            // Database-level rather than per-user, and on unless explicitly stored as false.
            get => GetDBPrefBool(PreferenceNames.UseDeals, true);
            set { SetDBPref(PreferenceNames.UseDeals, value); }
        }

        public string GridFieldList
        {
            get => GetUserPrefStr(PreferenceNames.GridFieldList, GridListDefault);
            // Only written values are normalized; the fallback returned by the getter is the raw
            // GridListDefault string.
            set { SetUserPref(PreferenceNames.GridFieldList, BaseTable.NormalizeList(value)); }
        }

        public string GridSortField
        {
            // Fallback is null, so callers must handle there being no stored grid sort field.
            get => GetUserPrefStr(PreferenceNames.GridSortField, null);
            set { SetUserPref(PreferenceNames.GridSortField, value); }
        }

        public SortDirectionOption GridSortDirection
        {
            get => (SortDirectionOption)GetUserPrefInt(PreferenceNames.GridSortDirection, 0L);
            set { SetUserPref(PreferenceNames.GridSortDirection, (long)value); }
        }

        public LastListViewOption LastListView
        {
            get => (LastListViewOption)GetUserPrefInt(PreferenceNames.LastListView, 0L);
            set { SetUserPref(PreferenceNames.LastListView, (long)value); }
        }

        public string UserFilter
        {
            get => GetUserPrefStr(PreferenceNames.UserFilter, "*"); // default is the 'All' filter
            // Stored as given, with no normalization, unlike CategoryFilter and DealStageFilter.
            set { SetUserPref(PreferenceNames.UserFilter, value); }
        }

        public bool LaunchListInSearchMode
        {
            get => GetUserPrefBool(PreferenceNames.LaunchListInSearchMode, false);
            set { SetUserPref(PreferenceNames.LaunchListInSearchMode, value); }
        }

        public string DefaultCategory
        {
            get => GetUserPrefStr(PreferenceNames.DefaultCategory, "");
            set { SetUserPref(PreferenceNames.DefaultCategory, value); }
        }

        public bool ShowMoreByDefault
        {
            get => GetUserPrefBool(PreferenceNames.ShowMoreByDefault, false);
            set { SetUserPref(PreferenceNames.ShowMoreByDefault, value); }
        }

        public string UserLabel1
        {
            // Database-level, and null when nothing is stored; UserLabel2 follows the same
            // pattern.
            get => GetDBPrefStr(PreferenceNames.UserLabel1, null);
            set { SetDBPref(PreferenceNames.UserLabel1, value); }
        }

        public string UserLabel2
        {
            get => GetDBPrefStr(PreferenceNames.UserLabel2, null);
            set { SetDBPref(PreferenceNames.UserLabel2, value); }
        }

        public bool QuoteWerksIntegration
        {
            get => GetUserPrefBool(PreferenceNames.QuoteWerksIntegration, false);
            set { SetUserPref(PreferenceNames.QuoteWerksIntegration, value); }
        }

        public UIFormatMode UIFormat
        {
            // Fallback is UIFormatMode.Format2020, stored as its numeric value.
            get => (UIFormatMode)GetUserPrefInt(PreferenceNames.UIFormat, (long)UIFormatMode.Format2020);
            set { SetUserPref(PreferenceNames.UIFormat, (long)value); }
        }

        public CalculationOption SummaryCalculationOption
        {
            // Fallback is Profit, numeric value 0.
            get => (CalculationOption)GetUserPrefInt(PreferenceNames.SummaryCalculationOption, (long)CalculationOption.Profit);
            set { SetUserPref(PreferenceNames.SummaryCalculationOption, (long)value); }
        }

        public string GridColumnWidths
        {
            get => GetUserPrefStr(PreferenceNames.GridColumnWidths, "");
            set { SetUserPref(PreferenceNames.GridColumnWidths, value); }
        }

        public bool UseGross
        {
            // Database-level and off by default.
            get => GetDBPrefBool(PreferenceNames.UseGross, false);
            set { SetDBPref(PreferenceNames.UseGross, value); }
        }

        public long RightSidePercent
        {
            get => GetUserPrefInt(PreferenceNames.RightSidePercent, 0L);
            set { SetUserPref(PreferenceNames.RightSidePercent, value); }
        }

        public string MRUSubject
        {
            get => GetUserPrefStr(PreferenceNames.MRUSubject, "");
            set { SetUserPref(PreferenceNames.MRUSubject, value); }
        }

        public string MRUSearch
        {
            get => GetUserPrefStr(PreferenceNames.MRUSearch, "");
            set { SetUserPref(PreferenceNames.MRUSearch, value); }
        }

        public string DealStageFilter
        {
            get => GetUserPrefStr(PreferenceNames.DealStageFilter, DEAL_STAGE_FILTER_ALL);
            // Same pattern as CategoryFilter, but only "*" bypasses NormalizeList.
            set { SetUserPref(PreferenceNames.DealStageFilter, DEAL_STAGE_FILTER_ALL.Equals(value) ? value : BaseTable.NormalizeList(value)); }
        }

        /// <summary>
        /// Members are persisted by position. Inserting a member before an existing one shifts the
        /// numbers; for example, a new member placed before EstimatedCloseDate would make a stored
        /// 2 read back as the new member.
        /// </summary>
        public enum SortByOption
        {
            None,
            Subject,
            EstimatedCloseDate,
            Category,
            MostRecent,
            CreateDate,
            OpenDate,
            ActualCloseDate
        }

        /// <summary>
        /// Persisted by numeric value through GroupBy, whose fallback 0 is None; reordering members
        /// changes the meaning of stored values.
        /// </summary>
        public enum GroupByOption
        {
            None,
            Location,
            Category,
            Contacts,
            EstimatedCloseDate,
            OpenDate,
            ActualCloseDate,
            Stage
        }

        /// <summary>
        /// Values run 0 to 2 and are persisted by number; SubjectNotes (1) is the SearchField
        /// fallback.
        /// </summary>
        public enum SearchFieldOption
        {
            Subject,
            SubjectNotes,
            Contacts
        }

        /// <summary>
        /// Persisted by number through SummaryCalculationOption, whose fallback is Profit (0).
        /// </summary>
        public enum CalculationOption
        {
            Profit, 
            Revenue,
            Total,
            TotalNet
        }
    }
}
