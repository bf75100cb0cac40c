/*
 * Runs one search text against seven record tables (contacts, events, tasks, memos, histories,
 * expenses and deals) and shows all hits in one grouped list whose rows still act on their own
 * table. LoadRecords calls the seven LoadRecords* builders in a fixed order. Each builds a
 * parameterized WHERE clause, sets SelectedSortField as a side effect and returns a table, which
 * MergeTables appends with a position-based SearchID and a record-type column. Most actions first
 * turn a SearchID back into a real ID and type through GetRecordID, then dispatch by type.
 * SearchIDs are row positions, so they hold only until the next reload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.ExpensePages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Pages.MemoPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Prefs;
using QuaviRex.Converters;

namespace QuaviRex.Pages.OtherPages
{
    public partial class SearchListPage : BaseListPage
    {
        /// <summary>
        /// Converter instance used only by GetTitle to turn a record type into a display title. It
        /// is a separate object from the group converter that LoadRecords assigns to
        /// SelectedGroupConverter.
        /// </summary>
        private RecordTypeConverter RecordTypeConverter = new QuaviRex.Converters.RecordTypeConverter();
        /// <summary>
        /// Relative URI of this page's XAML. SelfUri returns it so the base list page can navigate
        /// back to this page.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/OtherPages/SearchListPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override ListView ListControl { get { return ListViewRecords; } }
        protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
        /// <summary>
        /// Null because the search list has no secondary list frame. Records open in
        /// RecordContentFrame or in dialogs chosen per row.
        /// </summary>
        protected override Frame ViewFrameControlList { get { return null; } }
        protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
        protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
        /// <summary>
        /// The data-grid, view, edit and mini-list URIs are all null because no single page fits a
        /// mixed result. OnGridListSwap, GetViewURI and GetEditURI pick a destination from the
        /// selected row's record type instead.
        /// </summary>
        protected override Uri NavigationUriDataGridPage { get { return null; } }
        protected override Uri ViewPageUri { get { return null; } }
        protected override Uri EditPageUri { get { return null; } }
        protected override Uri MiniListPageUri { get { return null; } }
        /// <summary>
        /// SearchID is not a database column. MergeTables creates it and numbers the merged rows,
        /// and the base page uses it as the row key for selection, lookup and removal.
        /// </summary>
        protected override string IDField { get { return "SearchID"; } }
        /// <summary>
        /// Name of the synthetic column that holds a BaseTable.RecordType as a long. GetRecordID,
        /// the context-menu handler and SelectedRecordDateTime read it, and LoadRecords groups the
        /// list by it.
        /// </summary>
        public const string RecordTypeField = "SearchRecordType";
        /// <summary>
        /// No single user column applies across the merged tables, so both user field names are
        /// null.
        /// </summary>
        protected override string UserField { get { return null; } }
        protected override string MultiUserField { get { return null; } }

        /// <summary>
        /// Only the multi-category column is named. In the reduced field lists each type selects
        /// BaseTable.MULTI_CATEGORY_FIELD, so MergeTables folds those columns into one merged
        /// column of that name.
        /// </summary>
        protected override string CategoryField { get { return null; } }
        protected override string MultiCategoryField { get { return BaseTable.MULTI_CATEGORY_FIELD; } }
        protected override string PageDisplayName { get { return App.GetString("SearchResults"); } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }

        protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
        protected override SearchListControl SearchControl { get { return SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
        protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
        protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
        /// <summary>
        /// The search page has no right-side splitter, so the base page receives null.
        /// </summary>
        protected override GridSplitter GridSplitterRightSideControl
        {
            get { return null; }
        }
        /// <summary>
        /// Contact order key. The first part is the expression GetSortFirstNotBlank builds over
        /// last name, first name and company name, in the chosen direction. First name, compared
        /// case-insensitively, breaks ties. With direction ASC the result reads
        /// "&lt;first-not-blank expression&gt; ASC, &lt;first name&gt; COLLATE NOCASE".
        /// </summary>
        private string SortOrderContacts
        {
            get
            {
                return GetSortFirstNotBlank(Database.Contacts.Fields.LASTNAME,
                                            Database.Contacts.Fields.FIRSTNAME,
                                            Database.Contacts.Fields.COMPANYNAME)
                    + " " + SelectedSortDirection
                    + ", " + Database.Contacts.Fields.FIRSTNAME + " COLLATE NOCASE";
            }
        }
        /// <summary>
        /// A field initializer, so it is built once when the page is created and carries no
        /// direction. It orders by start time, then by subject with emoji and activity type
        /// stripped. It is used only when the sort-by option is Alternate.
        /// </summary>
        private string SortOrderEventsAlternate = Database.Events.Fields.START_TIME_UTC + ", " + Database.BaseTable.StripEmojiAndActivityTypeField(Database.Events.Fields.SUBJECT);
        /// <summary>
        /// Default event order: stripped subject, case-insensitive, in the selected direction, with
        /// no secondary key.
        /// </summary>
        private string SortOrderEvents
        {
            get
            {
                return Database.BaseTable.StripEmojiAndActivityTypeField(Database.Events.Fields.SUBJECT) + " COLLATE NOCASE " + SelectedSortDirection;
            }
        }
        /// <summary>
        /// Task order: stripped subject, case-insensitive, in the selected direction. Ties fall to
        /// the priority key from GetSortPriorityField, whose direction depends on the task priority
        /// style.
        /// </summary>
        private string SortOrderTasks
        {
            get
            {
                return Database.BaseTable.StripEmojiAndActivityTypeField(Database.Tasks.Fields.SUBJECT) + " COLLATE NOCASE " + SelectedSortDirection
                    + ", " + GetSortPriorityField();
            }
        }
        /// <summary>
        /// Memo order uses the raw subject without emoji stripping, compared case-insensitively.
        /// </summary>
        private string SortOrderMemos
        {
            get
            {
                return Database.Memos.Fields.SUBJECT + " COLLATE NOCASE " + SelectedSortDirection;
            }
        }
        /// <summary>
        /// History order: subject in the selected direction, then the timestamp expression in the
        /// opposite direction. With ASC selected, histories with equal subjects are ordered by that
        /// expression descending.
        /// </summary>
        private string SortOrderHistories
        {
            get
            {
                return Database.Histories.Fields.SUBJECT + " COLLATE NOCASE " + SelectedSortDirection
                    + ", " + GetSortTimeFieldUnsetAtEnd(Database.Histories.Fields.TIMESTAMP) + " " + SelectedSortDirectionOpposite;
            }
        }
        /// <summary>
        /// Expense order: vendor, then the date expression from GetSortTimeFieldUnsetAtEnd. No
        /// explicit direction is appended to the date part.
        /// </summary>
        private string SortOrderExpenses
        {
            get
            {
                return Database.Expenses.Fields.VENDOR + " COLLATE NOCASE " + SelectedSortDirection +
                    ", " + GetSortTimeFieldUnsetAtEnd(Database.Expenses.Fields.DATETIME);
            }
        }

        /// <summary>
        /// Deal order: subject, then the estimated close date expression from
        /// GetSortTimeFieldUnsetAtEnd, with no explicit direction on the date part.
        /// </summary>
        private string SortOrderDeals
        {
            get
            {
                return Database.Deals.Fields.SUBJECT + " COLLATE NOCASE " + SelectedSortDirection +
                    ", " + GetSortTimeFieldUnsetAtEnd(Database.Deals.Fields.ESTIMATED_CLOSE_DATE);
            }
        }

        /// <summary>
        /// Last priority seen per task, used by ButtonPriority_Click to keep stepping in one
        /// direction. Keys are real task IDs from GetRecordID rather than SearchIDs, so entries
        /// stay valid when a reload renumbers the rows.
        /// </summary>
        private Dictionary<long, long> DictionaryPriorityIDToPreviousPriority = new Dictionary<long, long>();

        /// <summary>
        /// These commands are the targets of the per-type context menus. Row_ContextMenuOpening
        /// sets each menu's DataContext to this page so bindings reach them. The constructor
        /// assigns all of them.
        /// </summary>
        public ICommand CompleteCommand { get; set; }
        public ICommand ViewContactCommand { get; set; }
        public ICommand ViewMapCommand { get; set; }
        public ICommand CreateTaskCopyCommand { get; set; }
        public ICommand GoToDayCommand { get; set; }
        public ICommand GoToWeekCommand { get; set; }
        public ICommand GoToMonthCommand { get; set; }
        private DateTime SelectedRecordDateTime
        {
            get
            {
                // DateTime.MinValue is returned when nothing is selected or the selected row is
                // not an event, so the day, week and month jumps then receive MinValue.
                DateTime dtValue = DateTime.MinValue;
                if (ListControl.SelectedItems != null && ListControl.SelectedItems.Count > 0)
                {
                    // Only the first selected item is used, and only when the list holds
                    // DataRowView items.
                    DataRowView dr = ListControl.SelectedItems[0] as DataRowView;
                    if (dr != null)
                    {
                        // MergeTables always stores the type as a boxed long, so this direct
                        // unboxing matches the stored value.
                        long lRecordType = (long)dr[RecordTypeField];
                        switch (lRecordType)
                        {
                            case (long)BaseTable.RecordType.Event:
                                // Event start times are stored as a long in START_TIME_UTC and
                                // converted by BaseTable.ToDateTime. No other type has a case, so
                                // their rows keep MinValue.
                                dtValue = BaseTable.ToDateTime((long)dr[Database.Events.Fields.START_TIME_UTC]);
                                break;
                        }
                    }
                }
                return dtValue;
            }
        }
        public SearchListPage()
        {
            // InitializeComponent must run first. The control-returning overrides above hand back
            // fields that the XAML creates.
            InitializeComponent();

            CompleteCommand = new FunctionCommand(() =>
            {
                OnComplete();
            });
            ViewContactCommand = new FunctionCommand(() =>
            {
                OnViewContact();
            });
            ViewMapCommand = new FunctionCommand(() =>
            {
                OnViewMap();
            });
            CreateTaskCopyCommand = new FunctionCommand(() =>
            {
                OnCreateTaskCopySelected();
            });
            // The GoTo commands read SelectedRecordDateTime when they execute, not when they are
            // created, so they always act on the row selected at that moment.
            GoToDayCommand = new FunctionCommand(() =>
            {
                GoToDay(SelectedRecordDateTime);
            });
            GoToWeekCommand = new FunctionCommand(() =>
            {
                GoToWeek(SelectedRecordDateTime);
            });
            GoToMonthCommand = new FunctionCommand(() =>
            {
                GoToMonth(SelectedRecordDateTime);
            });
        }
        /// <summary>
        /// Runs one query per record type and stacks the results into one table grouped by record
        /// type. A blank or whitespace-only search returns null, so no query runs without search
        /// text.
        /// </summary>
        protected override DataTable LoadRecords(bool bAllFields = false)
        {
            DataTable results = null;
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return results;
            }
            // From here on the method always returns a table, possibly with no columns if every
            // per-type query returned null.
            results = new DataTable();
            // The merge order sets the SearchID ranges: contacts first, then events, tasks, memos,
            // histories, expenses and deals.
            using (DataTable results_contacts = LoadRecordsContacts(bAllFields))
            {
                // Each per-type table is disposed after MergeTables copies its values into new
                // rows of results, so the combined table does not refer to it. The first non-null
                // table also receives the SearchID and record-type columns, which then reach the
                // combined schema.
                MergeTables(results, results_contacts, BaseTable.RecordType.Contact);
            }

            using (DataTable results_events = LoadRecordsEvents(bAllFields))
            {
                MergeTables(results, results_events, BaseTable.RecordType.Event);
            }

            using (DataTable results_tasks = LoadRecordsTasks(bAllFields))
            {
                MergeTables(results, results_tasks, BaseTable.RecordType.Task);
            }
            
            using (DataTable results_memos = LoadRecordsMemos(bAllFields))
            {
                MergeTables(results, results_memos, BaseTable.RecordType.Memo);
            }
            
            using (DataTable results_histories = LoadRecordsHistories(bAllFields))
            {
                MergeTables(results, results_histories, BaseTable.RecordType.History);
            }
            
            using (DataTable results_expenses = LoadRecordsExpenses(bAllFields))
            {
                MergeTables(results, results_expenses, BaseTable.RecordType.Expense);
            }

            using (DataTable results_deals = LoadRecordsDeals(bAllFields))
            {
                MergeTables(results, results_deals, BaseTable.RecordType.Deal);
            }
            
            // Each LoadRecords* call overwrote SelectedSortField with its own sort order. It is
            // cleared here so that value does not carry over to the combined table, whose rows
            // stay grouped by type in merge order.
            SelectedSortField = null;

            // Grouping by the synthetic record-type column is what splits the combined list into
            // per-type sections.
            SelectedGroupField = RecordTypeField;
            // The converter is created once and then kept across reloads, so a converter set
            // elsewhere is not replaced.
            if (SelectedGroupConverter == null)
            {
                SelectedGroupConverter = new RecordTypeConverter();
            }

            // The caller gets rows grouped in merge order. The SearchIDs inside are valid only for
            // this table instance.
            return results;
        }

        /// <summary>
        /// Builds and runs the contact part of the search. In order, it chooses the columns and
        /// sort, then ANDs category filter, private filter and search clause, each wrapped in
        /// parentheses, then adds the user filter and paging. Arguments are appended in clause
        /// order so every ? lines up. With a category clause C and hidden privates, the selection
        /// becomes "((C)) AND (contacts.&lt;private&gt;=?)" and the arguments become C's arguments
        /// followed by "0".
        /// </summary>
        protected DataTable LoadRecordsContacts(bool bAllFields = false)
        {
            DataTable results = null;
            // No full sort is produced on the contact path, so GetRecords receives null for it.
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            // Always false here, so SortDataField is the sort column added to the field list.
            bool bUseSortDataFieldSkip1 = false;
            // These stay 0 unless the search clause sets SEARCH_LIMIT or partial list loading
            // computes a page.
            int nLimit = 0;
            int nOffset = 0;


            // bAllFields asks for every contact column. Otherwise only the columns the list row
            // shows are selected, plus the ID, the category columns, the private flag and the user
            // column.
            if (bAllFields)
            {
                listFields.AddRange(Database.Contacts.Fields.ALL_FIELDS);
            }
            else
            {
                listFields.Add(BaseTable.AUTOID_FIELD);
                listFields.Add(BaseTable.CATEGORY_FIELD);
                listFields.Add(BaseTable.MULTI_CATEGORY_FIELD);
                listFields.Add(Database.Contacts.Fields.FIRSTNAME);
                listFields.Add(Database.Contacts.Fields.LASTNAME);
                listFields.Add(Database.Contacts.Fields.COMPANYNAME);
                listFields.Add(Database.Contacts.Fields.DISPLAYTEXT);
                listFields.Add(Database.Contacts.Fields.FULLNAME);
                listFields.Add(Database.Contacts.Fields.NICKNAME);
                listFields.Add(Database.Contacts.Fields.CUSTOMVALUE1);
                listFields.Add(Database.Contacts.Fields.PHONEVALUE1);
                listFields.Add(Database.Contacts.Fields.EMAILVALUE1);
                listFields.Add(Database.Contacts.Fields.ADDRESSCITY1);
                listFields.Add(Database.Contacts.Fields.ADDRESSSTATE1);
                listFields.Add(Database.Contacts.Fields.ADDRESSCOUNTRY1);
                listFields.Add(Database.Contacts.Fields.PRIVATE);
                listFields.Add(Database.Contacts.Fields.PICTUREFILE);
                listFields.Add(Database.Contacts.Fields.MULTICONTACTNAMES);
                listFields.Add(PARAMETER_USER_ID);
            }
            // This assignment overwrites the base page's sort field. LoadRecords clears it again
            // after all seven queries.
            SelectedSortField = SortOrderContacts;
            // The last-name sort is wrapped with StripGroupField only when custom SQL functions
            // are available and the contacts table is not large.
            if (App.DB != null && App.DB.IsCustomFunctionsSupported && SelectedSortField != null)
            {
                if (App.DB.Contacts.IsTableLarge == false)
                {
                    // String Replace changes every occurrence of the last-name column name in the
                    // sort text to the StripGroupField form, including the one inside the
                    // first-not-blank expression.
                    SelectedSortField = SelectedSortField.Replace(Database.Contacts.Fields.LASTNAME, Database.BaseTable.StripGroupField(Database.Contacts.Fields.LASTNAME));
                }
            }


            // The category filter is added as its own AND clause only when the search does not go
            // into the query. Otherwise the OR category arguments are passed into the search
            // builder instead.
            if (UseSearchInQuery == false)
            {
                if (CategoryFilterList != null && CategoryFilterList.Count > 0)
                {
                    string sSelectionFilter = null;
                    List<string> listSelectionArgsFilter = null;
                    // GetSelectCategoryFilter returns the SQL fragment and fills its own argument
                    // list. The last flag is true only when the multi-category mode preference is
                    // And.
                    sSelectionFilter = App.DB.Contacts.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                                   CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                    // The filter is added only when both the clause and its argument list came
                    // back, so a partial result adds nothing.
                    if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                    {
                        // Each clause is wrapped in parentheses before it is ANDed on, so an OR
                        // inside a sub-clause cannot bind across clauses.
                        if (sSelection.Length > 0)
                        {
                            sSelection = "(" + sSelection + ") AND (";
                        }
                        else
                        {
                            sSelection += "(";
                        }
                        sSelection = sSelection + sSelectionFilter +
                            ")";
                        listSelectionArgs.AddRange(listSelectionArgsFilter);
                    }
                }
            }

            // While private records are hidden, only rows whose private column equals 0 are kept.
            // The value is passed as a bound argument.
            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the contacts table name, and the bound "0"
                // follows any category arguments, matching the order of the placeholders.
                sSelection += "(contacts." + Database.Contacts.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            // Only a contact search that was built into the query gets SEARCH_LIMIT with no paging
            // offset. Otherwise partial list loading may set the limit and offset.
            bool bDidSearchInQueryHere = false;
            if (UseSearchInQuery)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string[] sCategoryFilterArgs = null;
                // Category names go to the search builder only when the category-search preference
                // is SelectedCategory and a filter is set. Otherwise null is passed.
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }
                // The large-table optimization flag is true only when the preference is on and the
                // contacts table reports itself large. Partial matching is requested only when the
                // SearchBy preference is Partial. The two false flags are passed as they stand.
                sSelectionSearch = Database.Contacts.BuildSearchSelection(Prefs.Contacts.SearchField,
                                        SearchText, out listSelectionArgsSearch,
                                        App.Prefs.App.OptimizeLargeDBSearches && App.DB.Contacts.IsTableLarge,
                                        sCategoryFilterArgs,
                                        false,
                                        false,
                                        Prefs.Contacts.SearchBy == ContactsPrefs.SearchByOption.Partial);
                // An empty result from the builder adds no clause and no limit, and
                // bDidSearchInQueryHere stays false, so paging below may still apply.
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    // Search arguments are appended after the category and private arguments to
                    // follow the clause order built above.
                    if (listSelectionArgsSearch != null && listSelectionArgsSearch.Count > 0)
                    {
                        listSelectionArgs.AddRange(listSelectionArgsSearch);
                    }
                    nLimit = SEARCH_LIMIT;
                    bDidSearchInQueryHere = true;
                }
            }

            // An empty selection becomes null so GetRecords sees "no WHERE clause" rather than an
            // empty one.
            if (string.IsNullOrEmpty(sSelection))
            {
                sSelection = null;
            }

            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);
            // The multi-user filter runs after the empty-to-null step, so it receives null when no
            // other clause exists. It can rewrite both the selection and its arguments through
            // ref.
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }



            if (UsePartialListLoading && !bDidSearchInQueryHere)
            {
                // CalculateLoadRecordOffsets overwrites both the limit and the offset for the
                // current page.
                CalculateLoadRecordOffsets(out nLimit, out nOffset);
            }
            // An empty argument list is passed as null rather than as an empty array.
            results = App.DB.Contacts.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs != null && listSelectionArgs.Count > 0 ? listSelectionArgs.ToArray() : null, SelectedSortField, sSortFieldFull, nLimit, nOffset);

            return results;
        }

        /// <summary>
        /// Builds and runs the event part of the search. It follows the contact steps, with four
        /// differences. The search clause is added whenever the text has at least two characters,
        /// whatever UseSearchInQuery says. The builder can return an extra full sort. The Alternate
        /// option swaps the order key. There is no partial-list paging.
        /// </summary>
        protected DataTable LoadRecordsEvents(bool bAllFields = false)
        {
            DataTable results = null;
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSortDataFieldSkip1 = false;
            int nLimit = 0;
            int nOffset = 0;

            if (bAllFields)
            {
                listFields.AddRange(Database.Events.Fields.ALL_FIELDS);
            }
            else
            {
                listFields.Add(BaseTable.AUTOID_FIELD);
                listFields.Add(BaseTable.CATEGORY_FIELD);
                listFields.Add(BaseTable.MULTI_CATEGORY_FIELD);
                listFields.Add(Database.Events.Fields.SUBJECT);
                listFields.Add(Database.Events.Fields.START_TIME_UTC);
                listFields.Add(Database.Events.Fields.END_TIME_UTC);
                listFields.Add(Database.Events.Fields.LOCATION);
                // Events select their own RECORD_TYPE column. The merged list's type column is the
                // separate SearchRecordType set by MergeTables.
                listFields.Add(Database.Events.Fields.RECORD_TYPE);
                listFields.Add(Database.Events.Fields.PRIVATE);
                listFields.Add(Database.Events.Fields.ALL_DAY);
                listFields.Add(Database.Events.Fields.COLORINT);
                listFields.Add(Database.Events.Fields.ALARM_MINS);
                listFields.Add(Database.Events.Fields.MULTICONTACTNAMES);
                listFields.Add(Database.Events.Fields.MULTICONTACTIDS);
                listFields.Add(Database.Events.Fields.COMPLETED);
                listFields.Add(Database.Events.Fields.RRULE);
                listFields.Add(PARAMETER_USER_ID);
            }
            SelectedSortField = SortOrderEvents;
            // The Alternate sort orders events by start time and then by subject, instead of by
            // subject alone.
            if (SelectedSortByID == (long)GeneralPrefs.GlobalSortByOption.Alternate)
            {
                SelectedSortField = SortOrderEventsAlternate;
            }

            // With UseSearchInQuery false, the category clause is added here, and the search
            // clause below can still be added, so both filters can apply together.
            if (UseSearchInQuery == false)
            {
                if (CategoryFilterList != null && CategoryFilterList.Count > 0)
                {
                    string sSelectionFilter = null;
                    List<string> listSelectionArgsFilter = null;
                    sSelectionFilter = App.DB.Events.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                                   CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                    if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                    {
                        if (sSelection.Length > 0)
                        {
                            sSelection = "(" + sSelection + ") AND (";
                        }
                        else
                        {
                            sSelection += "(";
                        }
                        sSelection = sSelection + sSelectionFilter +
                            ")";
                        listSelectionArgs.AddRange(listSelectionArgsFilter);
                    }
                }
            }

            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the table name calendar for event queries.
                sSelection += "(calendar." + Database.Events.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            // Search terms shorter than two characters add no search clause, so only the category
            // and private filters apply, with no limit.
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string sSortFieldFullSearch = null;
                string[] sCategoryFilterArgs = null;
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }
                // Unlike the other builders, the event builder also returns a full-sort string
                // through an out parameter.
                sSelectionSearch = Database.Events.BuildSearchSelection(Prefs.Events.SearchField,
                                        SearchText, out listSelectionArgsSearch, out sSortFieldFullSearch,
                                        sCategoryFilterArgs);
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    nLimit = SEARCH_LIMIT;
                    // The extra sort returned by the search builder is appended to any full sort
                    // already set, separated by a space.
                    if (!string.IsNullOrEmpty(sSortFieldFullSearch))
                    {
                        if (string.IsNullOrEmpty(sSortFieldFull))
                        {
                            // sSortFieldFull is still null at this point in this method, so the
                            // search's full sort is taken as it is.
                            sSortFieldFull = sSortFieldFullSearch;
                        }
                        else
                        {
                            sSortFieldFull = sSortFieldFull + " " + sSortFieldFullSearch;
                        }
                    }
                }
            }

            // An empty selection becomes null so the user filter and GetRecords see no WHERE
            // clause.
            if (string.IsNullOrEmpty(sSelection))
            {
                sSelection = null;
            }
            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);

            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }

            // listSelectionArgs is never null here, so an empty list reaches GetRecords as an
            // empty array, not as null as on the contact path.
            results = App.DB.Events.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs != null ? listSelectionArgs.ToArray() : null, SelectedSortField, sSortFieldFull, nLimit, nOffset);
            return results;
        }
        /// <summary>
        /// Builds and runs the task part of the search with the same clause order as events:
        /// category filter, private filter, then search clause and limit. The empty selection is
        /// not turned into null, so with no filters the empty string reaches the user filter and
        /// GetRecords.
        /// </summary>
        protected DataTable LoadRecordsTasks(bool bAllFields = false)
        {
            DataTable results = null;
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSortDataFieldSkip1 = false;
            int nLimit = 0;
            int nOffset = 0;

            if (bAllFields)
            {
                listFields.AddRange(Database.Tasks.Fields.ALL_FIELDS);
            }
            else
            {
                // The reduced list includes completed, status, priority and priority string, which
                // the checkbox and priority-button handlers read from the loaded row.
                listFields.Add(BaseTable.AUTOID_FIELD);
                listFields.Add(Database.Tasks.Fields.SUBJECT);
                listFields.Add(Database.Tasks.Fields.DUE_TIME);
                listFields.Add(Database.Tasks.Fields.START_TIME);
                listFields.Add(Database.Tasks.Fields.LOCATION);
                listFields.Add(Database.Tasks.Fields.COMPLETED);
                listFields.Add(Database.Tasks.Fields.STATUS);
                listFields.Add(Database.Tasks.Fields.PRIORITY);
                listFields.Add(Database.Tasks.Fields.PRIORITY_STRING);
                listFields.Add(BaseTable.CATEGORY_FIELD);
                listFields.Add(BaseTable.MULTI_CATEGORY_FIELD);
                listFields.Add(Database.Tasks.Fields.PRIVATE);
                listFields.Add(Database.Tasks.Fields.RRULE);
                listFields.Add(PARAMETER_USER_ID);
            }
            SelectedSortField = SortOrderTasks;


            // The category clause is skipped when UseSearchInQuery is true. The search clause
            // below is added regardless.
            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string sSelectionFilter = null;
                List<string> listSelectionArgsFilter = null;
                sSelectionFilter = App.DB.Tasks.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                               CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                {
                    if (sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionFilter +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsFilter);
                }
            }

            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the table name tasks, and "0" is bound as
                // its value.
                sSelection += "(tasks." + Database.Tasks.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string[] sCategoryFilterArgs = null;
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }

                // The task builder takes the task search-field preference, the text and the
                // optional category names, and returns its own arguments.
                sSelectionSearch = Database.Tasks.BuildSearchSelection(Prefs.Tasks.SearchField,
                                                                SearchText, out listSelectionArgsSearch,
                                                                sCategoryFilterArgs);
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    // A task search that produced a clause is capped at SEARCH_LIMIT rows.
                    nLimit = SEARCH_LIMIT;
                }
            }

            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }


            // The argument list is always converted to an array here, even when it is empty.
            results = App.DB.Tasks.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs.ToArray(), SelectedSortField, sSortFieldFull, nLimit, nOffset);
            return results;
        }

        /// <summary>
        /// Builds and runs the memo part of the search, following the task steps. The memo builder
        /// takes no search-field preference, and the selection is not turned into null before the
        /// user filter and GetRecords.
        /// </summary>
        protected DataTable LoadRecordsMemos(bool bAllFields = false)
        {
            DataTable results = null;
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSortDataFieldSkip1 = false;
            int nLimit = 0;
            int nOffset = 0;

            if (bAllFields)
            {
                listFields.AddRange(Database.Memos.Fields.ALL_FIELDS);
            }
            else
            {
                // The reduced memo list selects only the ID, category columns, subject, location,
                // private flag and user column.
                listFields.Add(BaseTable.AUTOID_FIELD);
                listFields.Add(BaseTable.CATEGORY_FIELD);
                listFields.Add(BaseTable.MULTI_CATEGORY_FIELD);
                listFields.Add(Database.Memos.Fields.SUBJECT);
                listFields.Add(Database.Memos.Fields.LOCATION);
                listFields.Add(Database.Memos.Fields.PRIVATE);
                listFields.Add(PARAMETER_USER_ID);
            }
            SelectedSortField = SortOrderMemos;

            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string sSelectionFilter = null;
                List<string> listSelectionArgsFilter = null;
                sSelectionFilter = App.DB.Memos.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                               CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                {
                    if (sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionFilter +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsFilter);
                }
            }

            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the table name memos.
                sSelection += "(memos." + Database.Memos.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string[] sCategoryFilterArgs = null;
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }
                // The memo builder takes only the text, the out arguments and the optional
                // category names.
                sSelectionSearch = Database.Memos.BuildSearchSelection(SearchText, out listSelectionArgsSearch,
                                        sCategoryFilterArgs);
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    // A memo search that produced a clause is capped at SEARCH_LIMIT rows.
                    nLimit = SEARCH_LIMIT;
                }
            }
            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }


            results = App.DB.Memos.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs.ToArray(), SelectedSortField, sSortFieldFull, nLimit, nOffset);
            return results;
        }
        /// <summary>
        /// Builds and runs the history part of the search, following the task steps, with the
        /// history search-field preference. The selection is not turned into null before the user
        /// filter and GetRecords.
        /// </summary>
        protected DataTable LoadRecordsHistories(bool bAllFields = false)
        {
            DataTable results = null;
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSortDataFieldSkip1 = false;
            int nLimit = 0;
            int nOffset = 0;
            
            if (bAllFields)
            {
                listFields.AddRange(Database.Histories.Fields.ALL_FIELDS);
            }
            else
            {
                // Histories use the short auto-ID column name and their own category column, and
                // they select a note line built by NotelineField with the argument 100.
                listFields.Add(BaseTable.AUTOID_FIELD_SHORT);
                listFields.Add(Database.Histories.Fields.CATEGORY);
                listFields.Add(BaseTable.MULTI_CATEGORY_FIELD);
                listFields.Add(Database.Histories.Fields.SUBJECT);
                listFields.Add(Database.Histories.Fields.TIMESTAMP);
                listFields.Add(Database.Histories.Fields.TYPE);
                listFields.Add(Database.Histories.Fields.RESULT);
                listFields.Add(Database.Histories.Fields.LOCATION);
                listFields.Add(BaseTable.NotelineField(Database.Histories.Fields.NOTE,100));
                listFields.Add(Database.Histories.Fields.PRIVATE);
                listFields.Add(PARAMETER_USER_ID);
            }
            SelectedSortField = SortOrderHistories;


            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string sSelectionFilter = null;
                List<string> listSelectionArgsFilter = null;
                sSelectionFilter = App.DB.Histories.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                               CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                {
                    if (sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionFilter +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsFilter);
                }
            }

            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the table name history.
                sSelection += "(history." + Database.Histories.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string[] sCategoryFilterArgs = null;
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }
                // The history builder receives the history search-field preference and the
                // optional category names.
                sSelectionSearch = Database.Histories.BuildSearchSelection(Prefs.Histories.SearchField,
                                        SearchText, out listSelectionArgsSearch,
                                        sCategoryFilterArgs
                                        );
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    // A history search that produced a clause is capped at SEARCH_LIMIT rows.
                    nLimit = SEARCH_LIMIT;
                }
            }

            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }



            results = App.DB.Histories.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs.ToArray(), SelectedSortField, sSortFieldFull, nLimit, nOffset);
            return results;
        }
        /// <summary>
        /// Builds and runs the expense part of the search, following the task steps, with the
        /// expense search-field preference and vendor-first ordering.
        /// </summary>
        protected DataTable LoadRecordsExpenses(bool bAllFields = false)
        {
            DataTable results = null;
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSortDataFieldSkip1 = false;
            int nLimit = 0;
            int nOffset = 0;

            if (bAllFields)
            {
                listFields.AddRange(Database.Expenses.Fields.ALL_FIELDS);
            }
            else
            {
                listFields.Add(BaseTable.AUTOID_FIELD);
                listFields.Add(BaseTable.CATEGORY_FIELD);
                listFields.Add(BaseTable.MULTI_CATEGORY_FIELD);
                // The vendor column selected here is the one GetRecordDisplayString reads as an
                // expense's display text.
                listFields.Add(Database.Expenses.Fields.VENDOR);
                listFields.Add(Database.Expenses.Fields.AMOUNT);
                listFields.Add(Database.Expenses.Fields.CURRENCY);
                listFields.Add(Database.Expenses.Fields.TYPE);
                listFields.Add(Database.Expenses.Fields.PAYMENT);
                listFields.Add(Database.Expenses.Fields.LOCATION);
                listFields.Add(Database.Expenses.Fields.DATETIME);
                listFields.Add(Database.Expenses.Fields.PRIVATE);
                listFields.Add(PARAMETER_USER_ID);
            }
            SelectedSortField = SortOrderExpenses;

            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string sSelectionFilter = null;
                List<string> listSelectionArgsFilter = null;
                sSelectionFilter = App.DB.Expenses.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                               CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                {
                    if (sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionFilter +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsFilter);
                }
            }

            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the table name expenses.
                sSelection += "(expenses." + Database.Expenses.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string[] sCategoryFilterArgs = null;
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }
                // The expense builder receives the expense search-field preference and the
                // optional category names.
                sSelectionSearch = Database.Expenses.BuildSearchSelection(Prefs.Expenses.SearchField,
                                        SearchText, out listSelectionArgsSearch,
                                        sCategoryFilterArgs);
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    nLimit = SEARCH_LIMIT;
                }
            }

            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }


            // The null check on listSelectionArgs never fires, because the list is created at the
            // start of the method.
            results = App.DB.Expenses.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs == null ? null : listSelectionArgs.ToArray(), SelectedSortField, sSortFieldFull, nLimit, nOffset);
            return results;
        }
        /// <summary>
        /// Builds and runs the deal part of the search with the task-style steps. It always selects
        /// every deal column, so the bAllFields flag has no effect here.
        /// </summary>
        protected DataTable LoadRecordsDeals(bool bAllFields = false)
        {
            DataTable results = null;
            string sSortFieldFull = null;
            List<string> listFields = new List<string>();
            string sSelection = "";
            List<string> listSelectionArgs = new List<string>();
            bool bUseSortDataFieldSkip1 = false;
            int nLimit = 0;
            int nOffset = 0;

            listFields.AddRange(Database.Deals.Fields.ALL_FIELDS);
            SelectedSortField = SortOrderDeals;

            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string sSelectionFilter = null;
                List<string> listSelectionArgsFilter = null;
                sSelectionFilter = App.DB.Deals.GetSelectCategoryFilter(BaseTable.MULTI_CATEGORY_FIELD,
                               CategoryFilterList, out listSelectionArgsFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sSelectionFilter) && listSelectionArgsFilter != null)
                {
                    if (sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionFilter +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsFilter);
                }
            }

            if (App.CurrentApp.HidePrivateActive)
            {
                if (sSelection.Length > 0)
                {
                    sSelection = "(" + sSelection + ") AND ";
                }
                // The private column is qualified with the table name deals.
                sSelection += "(deals." + Database.Deals.Fields.PRIVATE + "=?)";
                listSelectionArgs.Add("0");
            }
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string sSelectionSearch = null;
                List<string> listSelectionArgsSearch = null;
                string[] sCategoryFilterArgs = null;
                if (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory
                    && CategoryFilterList != null
                    && CategoryFilterList.Count > 0)
                {
                    sCategoryFilterArgs = CategoryFilterList.ToArray();
                }
                // The deal builder receives the deal search-field preference and the optional
                // category names.
                sSelectionSearch = Database.Deals.BuildSearchSelection(Prefs.Deals.SearchField,
                                        SearchText, out listSelectionArgsSearch,
                                        sCategoryFilterArgs);
                if (!string.IsNullOrEmpty(sSelectionSearch))
                {
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection += "(";
                    }
                    sSelection = sSelection + sSelectionSearch +
                        ")";
                    listSelectionArgs.AddRange(listSelectionArgsSearch);
                    // A deal search that produced a clause is capped at SEARCH_LIMIT rows.
                    nLimit = SEARCH_LIMIT;
                }
            }

            AddSortFieldToFieldList(listFields, bUseSortDataFieldSkip1 ? SortDataFieldSkip1 : SortDataField);
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, Database.Events.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }


            results = App.DB.Deals.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs == null ? null : listSelectionArgs.ToArray(), SelectedSortField, sSortFieldFull, nLimit, nOffset);
            return results;
        }
        /// <summary>
        /// Returns the text used to describe a record, taken from the type's main name column: full
        /// name for contacts, vendor for expenses, and subject for the others. It is null for rows
        /// that are not found or of an unknown type.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sDisplay = null;
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            long lRecordID = GetRecordID(lID, out recordType);
            // The row is fetched from the loaded search table by SearchID, so the text comes from
            // the merged result, not from a new query. GetRecordID is called above only to learn
            // the type.
            DataRow drRecord = GetRecordRowByID(lID);

            if (drRecord != null)
            {
                switch (recordType)
                {
                    case BaseTable.RecordType.Contact:
                        sDisplay = (string)drRecord[Database.Contacts.Fields.FULLNAME];
                        break;
                    case BaseTable.RecordType.Event:
                        sDisplay = (string)drRecord[Database.Events.Fields.SUBJECT];
                        break;
                    case BaseTable.RecordType.Task:
                        sDisplay = (string)drRecord[Database.Tasks.Fields.SUBJECT];
                        break;
                    case BaseTable.RecordType.Memo:
                        sDisplay = (string)drRecord[Database.Memos.Fields.SUBJECT];
                        break;
                    case BaseTable.RecordType.Expense:
                        sDisplay = (string)drRecord[Database.Expenses.Fields.VENDOR];
                        break;
                    case BaseTable.RecordType.History:
                        sDisplay = (string)drRecord[Database.Histories.Fields.SUBJECT];
                        break;
                    case BaseTable.RecordType.Deal:
                        sDisplay = (string)drRecord[Database.Deals.Fields.SUBJECT];
                        break;
                    default:
                        // Unknown types are only logged, and the method then returns null.
                        Log.e(TAG, "GetRecordDisplayString() Unsupported record type: " + recordType.ToString());
                        break;
                }
            }
            return sDisplay;
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Row mouse handlers forward to the base list page, which owns selection and
            // double-click behavior.
            Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Base_ListViewItem_MouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Builds the top bar. It always adds refresh, search, the private-view option and default.
        /// It adds the category filter only outside option-manager mode and when the page has a
        /// filter button. It rebuilds the sort-by list from GetSortByOptions on each call and marks
        /// the current SelectedSortByID.
        /// </summary>
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            topBarHelper.Add(QuaviRex.Controls.TopBarOptionControl.Options.Refresh);
            topBarHelper.Add(QuaviRex.Controls.TopBarOptionControl.Options.Search);
            if (IsOptionManager == false && CategoryFilterButton != null)
            {
                topBarHelper.Add(QuaviRex.Controls.TopBarOptionControl.Options.CategoryFilter);
            }
            AddShowPrivateOption(topBarHelper);
            topBarHelper.Add(QuaviRex.Controls.TopBarOptionControl.Options.Default);
            SortByOptions = GetSortByOptions();
            topBarHelper.AddSortBy(SortByOptions, SelectedSortByID);
        }

        private void ButtonListItemCategory_Click(object sender, RoutedEventArgs e)
        {
            // The sender's list item supplies both the SearchID and the merged row. Nothing
            // happens unless both are found.
            long lID = GetIDFromListItemControl((FrameworkElement)sender);
            DataRow dr = GetRowFromListItemControl((FrameworkElement)sender);
            if (lID != 0 && dr != null)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                GetRecordID(lID, out recordType);
                // The multi-category column name depends on the row's type and comes from that
                // table's ICategoryFields. The current value is read from the merged row, not from
                // the database.
                OnListItemCategory(lID, dr[GetFieldNameMultiCategory(recordType)] as string);
            }
        }
        /// <summary>
        /// The search ID is resolved to the real record and type first, and the write then goes to
        /// that type's table. An ID of 0 does nothing.
        /// </summary>
        protected override void UpdateCategory(long lRecordID, string sCategoryList)
        {
            // The base update runs first with the SearchID. The type-specific database write
            // follows with the resolved real ID.
            base.UpdateCategory(lRecordID, sCategoryList);

            if (lRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                long lID = GetRecordID(lRecordID, out recordType);
                if (lID != 0)
                {
                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            UpdateCategoryContact(lID, sCategoryList);
                            break;
                        case BaseTable.RecordType.Event:
                            UpdateCategoryEvent(lID, sCategoryList);
                            break;
                        case BaseTable.RecordType.Task:
                            UpdateCategoryTask(lID, sCategoryList);
                            break;
                        case BaseTable.RecordType.Memo:
                            UpdateCategoryMemo(lID, sCategoryList);
                            break;
                        case BaseTable.RecordType.History:
                            UpdateCategoryHistory(lID, sCategoryList);
                            break;
                        case BaseTable.RecordType.Expense:
                            UpdateCategoryExpense(lID, sCategoryList);
                            break;
                        case BaseTable.RecordType.Deal:
                            UpdateCategoryDeal(lID, sCategoryList);
                            break;
                        default:
                            Log.e(TAG, "UpdateCategory() Not implemented for record type: " + recordType.ToString());
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Writes a category list to one contact. The same shape repeats for each type: a
        /// normalized multi-category list, the first entry as the single category, a modified
        /// timestamp from UtcNow, the update, then a change-log entry. An ID of 0 does nothing.
        /// </summary>
        protected void UpdateCategoryContact(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                // The full list is normalized into the multi-category column, and its first entry
                // is mirrored into the single category column so older single-category readers
                // still see a value.
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                dictValues[Database.BaseTable.CATEGORY_FIELD] = Database.BaseTable.FirstInList(sCategoryList);
                // The modified stamp is taken from DateTime.UtcNow and converted by
                // BaseTable.ToDateTime with true as its second argument.
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Contacts.UpdateRecord(lRecordID, dictValues);
                // The change log is written only after the update call returns.
                ChangeLog.Update(Database.BaseTable.RecordType.Contact, lRecordID);
            }
        }
        /// <summary>
        /// Like the contact version, but the event's internal event rows are deleted after the
        /// update and before the change-log entry.
        /// </summary>
        protected void UpdateCategoryEvent(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                dictValues[Database.BaseTable.CATEGORY_FIELD] = Database.BaseTable.FirstInList(sCategoryList);
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Events.UpdateRecord(lRecordID, dictValues);
                // delete any internal events generated
                App.DB.DeleteInternalEventByEventID(lRecordID);
                ChangeLog.Update(Database.BaseTable.RecordType.Event, lRecordID);
            }
        }
        /// <summary>
        /// Task version of the category write. It uses the shared category column names and logs
        /// the change as a task.
        /// </summary>
        protected void UpdateCategoryTask(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                dictValues[Database.BaseTable.CATEGORY_FIELD] = Database.BaseTable.FirstInList(sCategoryList);
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Tasks.UpdateRecord(lRecordID, dictValues);
                ChangeLog.Update(Database.BaseTable.RecordType.Task, lRecordID);
            }
        }
        /// <summary>
        /// Memo version of the category write. It uses the shared category column names and logs
        /// the change as a memo.
        /// </summary>
        protected void UpdateCategoryMemo(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                dictValues[Database.BaseTable.CATEGORY_FIELD] = Database.BaseTable.FirstInList(sCategoryList);
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Memos.UpdateRecord(lRecordID, dictValues);
                ChangeLog.Update(Database.BaseTable.RecordType.Memo, lRecordID);
            }
        }
        protected void UpdateCategoryHistory(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                // Histories use their own category column name instead of the shared
                // Database.BaseTable.CATEGORY_FIELD.
                dictValues[Database.Histories.Fields.CATEGORY] = Database.BaseTable.FirstInList(sCategoryList);
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Histories.UpdateRecord(lRecordID, dictValues);
                ChangeLog.Update(Database.BaseTable.RecordType.History, lRecordID);
            }
        }
        /// <summary>
        /// Expense version of the category write. It uses the shared category column names and logs
        /// the change as an expense.
        /// </summary>
        protected void UpdateCategoryExpense(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                dictValues[Database.BaseTable.CATEGORY_FIELD] = Database.BaseTable.FirstInList(sCategoryList);
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Expenses.UpdateRecord(lRecordID, dictValues);
                ChangeLog.Update(Database.BaseTable.RecordType.Expense, lRecordID);
            }
        }
        /// <summary>
        /// Deal version of the category write. It uses the shared category column names and logs
        /// the change as a deal.
        /// </summary>
        protected void UpdateCategoryDeal(long lRecordID, string sCategoryList)
        {
            if (lRecordID != 0)
            {
                Dictionary<string, object> dictValues = new Dictionary<string, object>();
                dictValues[Database.BaseTable.MULTI_CATEGORY_FIELD] = Database.BaseTable.NormalizeList(sCategoryList);
                dictValues[Database.BaseTable.CATEGORY_FIELD] = Database.BaseTable.FirstInList(sCategoryList);
                dictValues[Database.BaseTable.MODIFIED_HH_FIELD] = Database.BaseTable.ToDateTime(DateTime.UtcNow, true);
                App.DB.Deals.UpdateRecord(lRecordID, dictValues);
                ChangeLog.Update(Database.BaseTable.RecordType.Deal, lRecordID);
            }
        }

        /// <summary>
        /// Returns null when the table for the type does not implement ICategoryFields.
        /// </summary>
        private string GetFieldNameMultiCategory(BaseTable.RecordType recordType)
        {
            string multiField = null;

            // GetTable returns the table object for the type, and the interface check handles
            // tables that expose no multi-category field.
            BaseTable tableBase = App.DB.GetTable(recordType);
            if (tableBase != null && tableBase is Database.ICategoryFields)
            {
                multiField = (tableBase as Database.ICategoryFields).GetMultiCategoryField();
            }
            return multiField;
        }

        /// <summary>
        /// Turns a search-list ID into the real table record ID by reading the row's record type
        /// and taking that table's ID field from the merged row. The result is 0 and the type stays
        /// Unknown when the row is not found, or when the table or its ID field cannot be resolved.
        /// </summary>
        private long GetRecordID(long lSearchID, out BaseTable.RecordType recordType)
        {
            recordType = BaseTable.RecordType.Unknown;
            long lID = 0;
            DataRow dr = GetRecordRowByID(lSearchID);
            if (dr != null)
            {
                // The type column holds a boxed long, which is unboxed and then converted to the
                // enum.
                recordType = (BaseTable.RecordType)(long)dr[RecordTypeField];

                BaseTable tableBase = App.DB.GetTable(recordType);
                if (tableBase != null)
                {
                    string sIDField = tableBase.GetIDField();
                    if (!string.IsNullOrWhiteSpace(sIDField))
                    {
                        // This works because each per-type query selected its own ID column and
                        // MergeTables copied it under the same name. For example, SearchID 4 finds
                        // a row typed Event, and the value in the events ID column of that row,
                        // say 17, is returned.
                        lID = (long)dr[sIDField];
                    }
                }
            }
            return lID;
        }

        /// <summary>
        /// Copies one record as text. The SearchID is resolved to the real ID and type,
        /// CopyRecord.RecordToString formats it, and the clipboard is set only when the text is not
        /// blank.
        /// </summary>
        protected override void OnCopyRecord(long lID)
        {
            base.OnCopyRecord(lID);

            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            string sCopy = CopyRecord.RecordToString(GetRecordID(lID, out recordType), recordType);
            if (!string.IsNullOrWhiteSpace(sCopy))
            {
                ClipboardHelper.SetText(sCopy);
            }
        }

        /// <summary>
        /// Copies several records, separated by a blank line. The separator is added before every
        /// record after the first, even when that record's text is empty. Three records A, B and C
        /// become "A\r\n\r\nB\r\n\r\nC".
        /// </summary>
        protected override void OnCopyRecords(List<long> listIds)
        {
            base.OnCopyRecords(listIds);
            StringBuilder sbCopy = new StringBuilder();
            foreach (long lId in listIds)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                long lRecordId = GetRecordID(lId, out recordType);
                if (sbCopy.Length > 0)
                {
                    sbCopy.Append("\r\n\r\n");
                }
                sbCopy.Append(CopyRecord.RecordToString(lRecordId, recordType));
            }
            if (!string.IsNullOrWhiteSpace(sbCopy.ToString()))
            {
                ClipboardHelper.SetText(sbCopy.ToString());
            }
        }

        /// <summary>
        /// Appends the rows of one per-type result table to the combined search table, widening the
        /// combined schema with any columns not seen before. Rows from earlier types keep null in
        /// columns that only later types have.
        /// </summary>
        private void MergeTables(DataTable tableMain, DataTable tableChild, BaseTable.RecordType recordType)
        {
            // A null table from either side is skipped, so a type whose query returns nothing adds
            // no rows and no columns.
            if (tableMain == null || tableChild == null)
            {
                return;
            }
            // if main table has no columns add them in
            if (tableMain.Columns.Count == 0)
            {
                // The two synthetic columns are added to the child table, not the main one, so the
                // loop below carries them into the main schema along with the child's own columns.
                // Their copied values are empty and are overwritten for each row.
                tableChild.Columns.Add(IDField, typeof(long));
                tableChild.Columns.Add(RecordTypeField, typeof(long));
            }
            // copy new columns to the main table
            foreach (DataColumn dc in tableChild.Columns)
            {
                if (!tableMain.Columns.Contains(dc.ColumnName))
                {
                    // A column's type is fixed by the first merged table that has that name. Later
                    // tables with the same column name reuse it.
                    tableMain.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }

            foreach (DataRow drChild in tableChild.Rows)
            {
                // Each child row becomes a new row of the main table. Columns the child lacks keep
                // their default empty value.
                DataRow drNew = tableMain.NewRow();
                foreach (DataColumn dc in tableChild.Columns)
                {
                    drNew[dc.ColumnName] = drChild[dc];
                }
                // SearchID is the merged table's row count plus one, so IDs run 1, 2, 3… across
                // all record types in merge order. With 3 contacts and 2 events merged, the events
                // get 4 and 5. These IDs exist only in this result table and are not database
                // record IDs.
                drNew[IDField] = (long)(tableMain.Rows.Count + 1);
                // The record type is stored as a long, which matches the unboxing done by
                // GetRecordID, SelectedRecordDateTime and the context-menu handler.
                drNew[RecordTypeField] = (long)recordType;
                tableMain.Rows.Add(drNew);
            }
        }

        protected override void OnLoaded()
        {
            // Sort preferences are applied before base.OnLoaded so the first load uses the global
            // sort by and direction.
            SearchVisibility = Visibility.Visible;

            SelectedSortByID = (int)Prefs.General.GlobalSortBy;
            SelectedSortDirection = GeneralPrefs.ToSortDirection(Prefs.General.GlobalSortDirection);

            base.OnLoaded();

            // Focus goes to the search box after the base load, so the user can start typing at
            // once.
            SearchControl.FocusOnSearch();
        }

        /// <summary>
        /// Maps a record type to its view page. Unknown types are logged and give null.
        /// </summary>
        private Uri GetViewURI(BaseTable.RecordType recordType)
        {
            Uri uri = null;
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    uri = ContactViewPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Event:
                    uri = EventViewPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Task:
                    uri = TaskViewPage.NAVIGATE_URI;
                break;
                case BaseTable.RecordType.Memo:
                    uri = MemoViewPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.History:
                    uri = HistoryViewPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Expense:
                    uri = ExpenseViewPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Deal:
                    uri = DealViewPage.NAVIGATE_URI;
                    break;
                default:
                    Log.e(TAG, "GetViewURI() unsupported record type: " + recordType.ToString());
                break;
            }
            return uri;
        }

        /// <summary>
        /// Maps a record type to its edit page. Unknown types are logged and give null.
        /// </summary>
        private Uri GetEditURI(BaseTable.RecordType recordType)
        {
            Uri uri = null;
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    uri = ContactEditPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Event:
                    uri = EventEditPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Task:
                    uri = TaskEditPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Memo:
                    uri = MemoEditPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.History:
                    uri = HistoryEditPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Expense:
                    uri = ExpenseEditPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Deal:
                    uri = DealEditPage.NAVIGATE_URI;
                    break;
                default:
                    Log.e(TAG, "GetEditURI() unsupported record type: " + recordType.ToString());
                break;
            }
            return uri;
        }

        private string GetTitle(BaseTable.RecordType recordType)
        {
            // Converts the record type to a display string through the converter field, with no
            // parameter or culture. The result is null if the converter gives back something other
            // than a string.
            return RecordTypeConverter.Convert(recordType, typeof(string), null, null) as string;
        }

        /// <summary>
        /// Opens the record's view dialog. The second ID is ignored. The real ID and the page URI
        /// both come from the row's type, and the dialog gets 0 and an empty string for its extra
        /// arguments.
        /// </summary>
        protected override void OnViewRecord(long lID, long lID2)
        {
            Uri uri = null;
            long lRecordID = 0;
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            lRecordID = GetRecordID(lID, out recordType);
            uri = GetViewURI(recordType);
            ShowViewDialog(uri, lRecordID, 0, "");
        }

        /// <summary>
        /// Events also pass their first internal event ID so the view page opens on a specific
        /// occurrence.
        /// </summary>
        protected override void SetViewPage(Uri uri, long lRecordID)
        {
            long lId = 0;
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            // Both incoming arguments are replaced. The SearchID is resolved to the real ID, and
            // the URI is recomputed from the row's type.
            lId = GetRecordID(lRecordID, out recordType);
            uri = GetViewURI(recordType);
            PageParameters parameters = new PageParameters();
            parameters.Add(PARAMETER_ID, lId);
            if (recordType == BaseTable.RecordType.Event)
            {
                // GetFirstInternalEventID is called with true, and its result is added as the
                // internal-ID parameter.
                long lInternalId = App.DB.GetFirstInternalEventID(lId, true);
                parameters.Add(PARAMETER_INTERNALID, lInternalId);
            }
            SetViewPage(uri, parameters);
        }

        /// <summary>
        /// Opens the type's edit page for the real record. The incoming second ID is replaced, and
        /// the window title comes from GetTitle for the same type.
        /// </summary>
        protected override void OnEditRecord(long lID, long lID2, PageParameters parametersExtra = null)
        {
            Uri uri = null;
            long lRecordID = 0;
            long lRecordID2 = 0;
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            lRecordID = GetRecordID(lID, out recordType);
            uri = GetEditURI(recordType);
            if (recordType == BaseTable.RecordType.Event)
            {
                // Only events get a second ID, their first internal event. Other types pass 0.
                lRecordID2 = App.DB.GetFirstInternalEventID(lRecordID, true);
            }
            OnEditRecord(lRecordID, lRecordID2, uri, parametersExtra, GetTitle(recordType));
        }

        /// <summary>
        /// Builds the secondary task sort key used by SortOrderTasks. The Alpha style sorts its own
        /// priority field in the selected direction, Basic sorts the numeric priority against it,
        /// and other styles sort the numeric priority with it. With ASC and the Basic style the key
        /// reads "&lt;priority&gt; DESC".
        /// </summary>
        private string GetSortPriorityField()
        {
            string sSortPriority = null;
            if (App.Prefs.Tasks.PriorityStyle == TasksPrefs.PriorityStyleOption.Alpha)
            {
                // The Basic style sorts numeric priority in the opposite direction from
                // the list. The Alpha style sorts on its own field.
                sSortPriority = Tasks.AlphaPrioritySortField + " " + SelectedSortDirection;
            }
            else if (App.Prefs.Tasks.PriorityStyle == TasksPrefs.PriorityStyleOption.Basic)
            {
                sSortPriority = Tasks.Fields.PRIORITY + " " + SelectedSortDirectionOpposite;
            }
            else
            {
                sSortPriority = Tasks.Fields.PRIORITY + " " + SelectedSortDirection;
            }
            return sSortPriority;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // For a read-only user the click is reverted by flipping the checkbox back, because
            // WPF has already toggled it before this handler runs.
            if (IsUserReadOnly == true)
            {
                ((CheckBox)sender).IsChecked = !((CheckBox)sender).IsChecked;
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            // The checkbox's list item supplies the SearchID. A value of 0 or less skips the
            // resolve step, so nothing is changed.
            long lSearchID = GetIDFromListItemControl((CheckBox)sender);
            long lTaskID = 0;
            if (lSearchID > 0)
            {
                // The row's real ID is used as the task ID for the completion calls below.
                lTaskID = GetRecordID(lSearchID, out recordType);
            }
            if (lTaskID > 0)
            {
                // Un-completing an already completed task never shows the completion dialog.
                // Otherwise the dialog can cancel the completion when the history preference asks
                // for it.
                if (IsTaskCompleted(lTaskID) || this.Prefs.Histories.UseCompletionDialog == false || HistoryEditMiniPage.ShowCompletionDialog(Database.BaseTable.RecordType.Task, lTaskID, 0))
                {
                    // SkipNextRefresh is called before the database write and the change notice.
                    // The explicit RefreshList at the end redraws the list.
                    SkipNextRefresh();
                    // The completion state is toggled based on the current database value, not on
                    // the checkbox state.
                    App.DB.CompleteTask(lTaskID, !IsTaskCompleted(lTaskID));
                    OnRecordChanged(Database.BaseTable.RecordType.Task, lTaskID);
                }
                // The per-list last-record memory is cleared, and the scroll position or index is
                // saved so that RefreshList restores the view to where it was.
                this.Prefs.Tasks.ListLastRecordID = 0;
                if (this.UseScrollPositionForList)
                {
                    SelectPositionOnRefresh = ListViewExtensions.GetScrollVerticalOffset(ListControl);
                }
                else
                {
                    SelectIndexOnRefresh = GetIndexFromListItemControl((CheckBox)sender, ListControl);
                }
                // When completed tasks are hidden, the row is dropped locally so it disappears
                // without waiting for a reload.
                if (this.Prefs.Tasks.ShowCompleted == TasksPrefs.ShowCompletedOption.None)
                {
                    RemoveRecordFromRecordTable(lSearchID);
                }
                // RefreshList runs whether or not the completion dialog allowed the change, so the
                // checkbox always shows the stored state afterwards.
                RefreshList();
            }
            // The click is marked handled so it does not bubble up to the row and change selection
            // or open the record.
            e.Handled = true;
        }
        /// <summary>
        /// Cycles a task's priority from its row button. Numeric styles step through
        /// GetNextPriority and keep going in one direction. The Alpha style moves to the next entry
        /// of the sorted priority-string list. Both write to the database and patch the loaded row
        /// instead of reloading.
        /// </summary>
        private void ButtonPriority_Click(object sender, RoutedEventArgs e)
        {
            if (IsUserReadOnly == true)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            // The SearchID is kept for the in-memory row update, and the real ID from GetRecordID
            // is used for the database write and the priority memory.
            long lTableID = GetIDFromListItemControl((FrameworkElement)sender);
            // get row
            DataRow drRow = GetRowFromListItemControl((FrameworkElement)sender);
            long nNewPriority = 0;
            long nPriority = 0;
            long nPriorityPrevious = 0;
            Dictionary<string, object> dictionaryValues = new Dictionary<string, object>();
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            long lID = 0;
            if (lTableID > 0)
            {
                lID = GetRecordID(lTableID, out recordType);
            }

            if (drRow != null)
            {
                SkipNextRefresh();
                // A refresh is skipped because the changed values are written straight into the
                // loaded table below, so the list need not be reloaded.
                if (App.Prefs.Tasks.PriorityStyle != TasksPrefs.PriorityStyleOption.Alpha)
                {
                    // The current numeric priority comes from the loaded search row, not from the
                    // database.
                    nPriority = (long)drRow[Tasks.Fields.PRIORITY];
                    nPriorityPrevious = nPriority;
                    // The previous value is remembered per task so repeated clicks keep moving in
                    // one direction. On the first click for a task the previous value equals the
                    // current one, which makes GetNextPriority step up.
                    if (DictionaryPriorityIDToPreviousPriority.ContainsKey(lID))
                    {
                        nPriorityPrevious = DictionaryPriorityIDToPreviousPriority[lID];
                    }


                    // Example with the Numeric style, where the maximum is 5: a first click at 5
                    // has previous 5, which is equal and at the maximum, so it moves to 4. The
                    // next click has current 4 and previous 5, so it moves down to 3.
                    nNewPriority = GetNextPriority(nPriority, nPriorityPrevious);
                    // The value before this click is stored so the next click can tell which way
                    // the priority last moved.
                    DictionaryPriorityIDToPreviousPriority[lID] = nPriority;
                    dictionaryValues.Add(Tasks.Fields.PRIORITY, nNewPriority);
                    dictionaryValues.Add(Tasks.Fields.MODIFIED_HH, Database.BaseTable.ToDateTime(DateTime.UtcNow, true));
                    App.DB.Tasks.UpdateRecord(lID, dictionaryValues);
                    // The same values are applied to the loaded row under its SearchID, so the
                    // list reflects the change without a reload.
                    UpdateRecordInRecordTable(lTableID, dictionaryValues);
                }
                else
                {
                    // The sorted priority-string list is loaded lazily on the first click and
                    // reused afterwards.
                    if (ListPriorityFranklinCovey == null || ListPriorityFranklinCovey.Count == 0)
                    {
                        ListPriorityFranklinCovey = App.DB.PriorityStrings.GetSortedPriorityList();
                    }
                    if (ListPriorityFranklinCovey != null && ListPriorityFranklinCovey.Count > 0)
                    {
                        string sPriority = drRow[Tasks.Fields.PRIORITY_STRING] as string;
                        int nIndex = -1;
                        if (!string.IsNullOrWhiteSpace(sPriority))
                        {
                            // IndexOf is an exact string match, so a stored string that differs in
                            // case or spacing from the list entry counts as not found.
                            nIndex = ListPriorityFranklinCovey.IndexOf(sPriority);
                        }
                        // A missing or unknown priority string has index -1, which becomes 0 here,
                        // so it starts at the first entry. The last entry wraps back to the first.
                        nIndex++;
                        // Example with three entries: a task on the third entry (index 2) steps to
                        // index 3, which is past the end, so it wraps to the first entry.
                        if (nIndex >= ListPriorityFranklinCovey.Count)
                        {
                            nIndex = 0;
                        }
                        dictionaryValues.Add(Tasks.Fields.PRIORITY_STRING, ListPriorityFranklinCovey[nIndex]);
                        dictionaryValues.Add(Tasks.Fields.MODIFIED_HH, Database.BaseTable.ToDateTime(DateTime.UtcNow, true));
                        App.DB.Tasks.UpdateRecord(lID, dictionaryValues);
                        UpdateRecordInRecordTable(lTableID, dictionaryValues);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Reads the task from the database on every call. The result is false when the table is
        /// null or holds no row.
        /// </summary>
        private bool IsTaskCompleted(long lTaskID)
        {
            bool bCompleted = false;
            using (DataTable dt = App.DB.Tasks.GetRecord(lTaskID))
            {
                if (dt != null)
                {
                    DataRow dr = dt.Rows.Count > 0 ? dt.Rows[0] : null;
                    if (dr != null)
                    {
                        // This reads the completed flag by column position 5 of the full task
                        // record, not by name, so it depends on the column order that
                        // Tasks.GetRecord returns.
                        bCompleted = (long)dr[5] == 1;
                    }
                    dr = null;
                }
            }
            return bCompleted;
        }

        /// <summary>
        /// Priority strings for the Alpha style. The list starts empty, so the first Alpha click
        /// loads it. After that it lasts for the life of the page.
        /// </summary>
        private List<string> ListPriorityFranklinCovey = new List<string>();

        /// <summary>
        /// Cycles a numeric priority one step in the same direction as the last change, bouncing at
        /// the ends. The maximum is 5 for the Numeric style and 3 otherwise. For example, with
        /// maximum 3: current 2 and previous 1 moves up to 3; current 3 and previous 2 is at the
        /// top and moves back to 2; current 2 and previous 3 moves down to 1; current 1 and
        /// previous 2 bounces to 2. When current equals previous, the value steps up unless it is
        /// already at the maximum.
        /// </summary>
        public static long GetNextPriority(long lPriorityCurrent, long lPriorityPrevious)
        {
            long lPriorityNew = 0;
            // The priority style is read again on every call. ButtonPriority_Click only calls this
            // method when the style is not Alpha.
            long lMaxPriority = App.Prefs.Tasks.PriorityStyle == TasksPrefs.PriorityStyleOption.Numeric ? 5 : 3;
            if (lPriorityCurrent < lPriorityPrevious)
            {
                // down button
                if (lPriorityCurrent == 1)
                {
                    lPriorityNew = lPriorityCurrent + 1;
                }
                else
                {
                    lPriorityNew = lPriorityCurrent - 1;
                }
            }
            else if (lPriorityCurrent > lPriorityPrevious)
            {
                // up button
                if (lPriorityCurrent >= lMaxPriority)
                {
                    lPriorityNew = lPriorityCurrent - 1;
                }
                else
                {
                    lPriorityNew = lPriorityCurrent + 1;
                }
            }
            else
            {
                if (lPriorityCurrent == lMaxPriority)
                {
                    lPriorityNew = lPriorityCurrent - 1;
                }
                else
                {
                    lPriorityNew = lPriorityCurrent + 1;
                }
            }
            // Any result outside 1..max wraps around: 0 or less becomes max, and above max becomes
            // 1.
            if (lPriorityNew <= 0)
            {
                lPriorityNew = lMaxPriority;
            }
            else if (lPriorityNew > lMaxPriority)
            {
                lPriorityNew = 1;
            }

            return lPriorityNew;
        }
        /// <summary>
        /// Maps a record type to its private column name. Unknown types give null, which IsPrivate
        /// treats as not private.
        /// </summary>
        public static string GetFieldNamePrivate(BaseTable.RecordType recordType)
        {
            string sFieldNamePrivate = null;
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    sFieldNamePrivate = Contacts.Fields.PRIVATE;
                    break;
                case BaseTable.RecordType.Event:
                    sFieldNamePrivate = Events.Fields.PRIVATE;
                    break;
                case BaseTable.RecordType.Task:
                    sFieldNamePrivate = Tasks.Fields.PRIVATE;
                    break;
                case BaseTable.RecordType.Memo:
                    sFieldNamePrivate = Memos.Fields.PRIVATE;
                    break;
                case BaseTable.RecordType.History:
                    sFieldNamePrivate = Histories.Fields.PRIVATE;
                    break;
                case BaseTable.RecordType.Expense:
                    sFieldNamePrivate = Expenses.Fields.PRIVATE;
                    break;
                case BaseTable.RecordType.Deal:
                    sFieldNamePrivate = Deals.Fields.PRIVATE;
                    break;
            }
            return sFieldNamePrivate;
        }

        protected override bool IsPrivate(DataRow record)
        {
            bool bIsPrivate = false;
            // The private check resolves the record type from the search ID, then reads that
            // type's private column. Unknown types count as not private.
            long lID = (long)record[IDField];
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            GetRecordID(lID, out recordType);
            string sFieldNamePrivate = GetFieldNamePrivate(recordType);
            if (!string.IsNullOrEmpty(sFieldNamePrivate))
            {
                // The private value is unboxed as a long, and only 1 counts as private.
                bIsPrivate = (long)record[sFieldNamePrivate] == 1;
            }
            return bIsPrivate;
        }

        /// <summary>
        /// Adds Default and Alternate to whatever options the base page supplies, starting from an
        /// empty list if it supplies none. On this page only the event query reacts to Alternate.
        /// </summary>
        public override List<SortByOption> GetSortByOptions()
        {
            List<QuaviRex.Options.SortByOption> options = base.GetSortByOptions();
            if (options == null)
            {
                options = new List<QuaviRex.Options.SortByOption>();
            }
            options.Add(new QuaviRex.Options.SortByOption((long)GeneralPrefs.GlobalSortByOption.Default, App.GetString("Default")));
            options.Add(new QuaviRex.Options.SortByOption((long)GeneralPrefs.GlobalSortByOption.Alternate, App.GetString("Alternate")));
            return options;
        }

        protected override void OnSelectedSortByIDChanged()
        {
            base.OnSelectedSortByIDChanged();

            // The choice is written to the global preference, which OnLoaded reads back the next
            // time the page loads.
            this.Prefs.General.GlobalSortBy = (GeneralPrefs.GlobalSortByOption)SelectedSortByID;
        }

        protected override void OnSelectedSortDirectionChanged()
        {
            base.OnSelectedSortDirectionChanged();

            // The direction is saved in its global preference form, which OnLoaded turns back into
            // a sort direction.
            this.Prefs.General.GlobalSortDirection = GeneralPrefs.ToSortDirection(SelectedSortDirection);
        }

        /// <summary>
        /// Log tag passed to every Log call in this class.
        /// </summary>
        const string TAG = "SearchListPage";

        private void ListViewRecords_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is ListViewItem)
            {
                Log.d(TAG, "Asd");
            }
        }

        private void Row_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Handles opening a row's menu. The sender must be a ListViewItem bound to a
            // DataRowView, otherwise nothing happens.
            ListViewItem lvItem = sender as ListViewItem;
            if (lvItem != null)
            {
                DataRowView drv = lvItem.DataContext as DataRowView;
                if (drv != null)
                {
                    // Each row gets the context menu for its record type, chosen when the menu
                    // opens. Memos, histories, expenses and unknown types share the generic menu.
                    BaseTable.RecordType recordType = (BaseTable.RecordType)(long)drv.Row[RecordTypeField];
                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            // FindResource looks the menu up through the resource tree by key, and
                            // a missing key throws.
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenuContacts");
                            break;
                        case BaseTable.RecordType.Event:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenuEvents");
                            break;
                        case BaseTable.RecordType.Task:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenuTasks");
                            break;
                        case BaseTable.RecordType.Memo:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenu");
                            break;
                        case BaseTable.RecordType.History:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenu");
                            break;
                        case BaseTable.RecordType.Expense:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenu");
                            break;
                        case BaseTable.RecordType.Deal:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenuDeals");
                            break;
                        default:
                            lvItem.ContextMenu = (ContextMenu)FindResource("ListContextMenu");
                            Log.e(TAG, "Row_ContextMenuOpening() unsupported record type: " + recordType.ToString());
                            break;
                    }
                    // The menu binds to the page so its commands reach this page's ICommand
                    // properties.
                    lvItem.ContextMenu.DataContext = this;
                    // The menu is positioned on the row and opened here by hand, after its
                    // DataContext and target are set.
                    lvItem.ContextMenu.PlacementTarget = lvItem;
                    lvItem.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Completes the single selected record from the context menu. Read-only users get a prompt
        /// and nothing changes. Events can only be completed, tasks toggle, and other types are
        /// logged and ignored.
        /// </summary>
        protected void OnComplete()
        {
            if (IsUserReadOnly == true)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            if (SelectedRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                long lRecordID = GetRecordID(SelectedRecordID, out recordType);
                switch (recordType)
                {
                    case BaseTable.RecordType.Event:
                        // Completing an event always passes true, so this path only completes
                        // events and never un-completes them.
                        if (this.Prefs.Histories.UseCompletionDialog == false || HistoryEditMiniPage.ShowCompletionDialog(Database.BaseTable.RecordType.Event, lRecordID, 0))
                        {
                            App.DB.CompleteEvent(lRecordID, 0, true);
                            OnRecordChanged(Database.BaseTable.RecordType.Event, lRecordID);
                        }
                        // The list refreshes even when the completion dialog cancels.
                        RefreshList();
                        break;
                    case BaseTable.RecordType.Task:
                        // This follows the same toggle and dialog rule as the checkbox click,
                        // started from the context menu for the selected row.
                        if (IsTaskCompleted(lRecordID) || this.Prefs.Histories.UseCompletionDialog == false || HistoryEditMiniPage.ShowCompletionDialog(Database.BaseTable.RecordType.Task, lRecordID, 0))
                        {
                            SkipNextRefresh();
                            App.DB.CompleteTask(lRecordID, !IsTaskCompleted(lRecordID));
                            OnRecordChanged(Database.BaseTable.RecordType.Task, lRecordID);
                        }
                        this.Prefs.Tasks.ListLastRecordID = 0;
                        if (this.Prefs.Tasks.ShowCompleted == TasksPrefs.ShowCompletedOption.None)
                        {
                            // The row is removed by its SearchID, not by the real task ID. Unlike
                            // the checkbox path, no scroll position or index is saved for the
                            // refresh.
                            RemoveRecordFromRecordTable(SelectedRecordID);
                        }
                        RefreshList();
                        break;
                    default:
                        Log.e(TAG, "OnComplete() Unsupported record type: " + recordType.ToString());
                        break;
                }
            }
        }
        /// <summary>
        /// Shows the first contact linked to the selected record, using the record's own type to
        /// find its contact-ID column.
        /// </summary>
        protected void OnViewContact()
        {
            if (SelectedRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                long lRecordID = GetRecordID(SelectedRecordID, out recordType);
                OpenFirstLinkedContact(lRecordID, recordType);
            }
        }
        /// <summary>
        /// Sends the selected records to the Contacts window as a link filter. It uses the
        /// multi-selection when there is one, otherwise the single selected SearchID, and each ID
        /// is resolved to its real ID and type.
        /// </summary>
        protected override void OnViewContactsSelected()
        {
            base.OnViewContactsSelected();
            
            List<long> listLongs = new List<long>();
            List<ContactsPrefs.ContactLinkFilterInfo> listLinkFilters = new List<ContactsPrefs.ContactLinkFilterInfo>();
            if (SelectedRecordIDs != null && SelectedRecordIDs.Count > 0)
            {
                listLongs.AddRange(SelectedRecordIDs);
            }
            else
            {
                listLongs.Add(SelectedRecordID);
            }

            // The contact link filter grows with each record, and it is saved and the Contacts
            // window shown on every pass.
            foreach (long lID in listLongs)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                long lRecordID = GetRecordID(lID, out recordType);
                ContactsPrefs.ContactLinkFilterInfo linkFilterInfo = new ContactsPrefs.ContactLinkFilterInfo();
                linkFilterInfo.RecordType = recordType;
                linkFilterInfo.RecordID = lRecordID;
                listLinkFilters.Add(linkFilterInfo);
                this.Prefs.Contacts.ContactLinkFilter = ContactsPrefs.ToContactLinkFilterInfo(listLinkFilters);
                App.CurrentApp.ShowMainWindow(App.AppWindow.Contacts);
            }
        }
        /// <summary>
        /// Opens a map for the selected record's location. OpenMapLocation does nothing when the
        /// record has no coordinates and no location text.
        /// </summary>
        protected void OnViewMap()
        {
            if (SelectedRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                OpenMapLocation(GetRecordID(SelectedRecordID, out recordType), recordType);
            }
        }

        private void OpenFirstLinkedContact(long lTableID, BaseTable.RecordType recordType)
        {
            // Instance wrapper that supplies this page's parent window to the static version.
            OpenFirstLinkedContact(lTableID, recordType, ParentWindow);
        }

        /// <summary>
        /// Reads the record from its own table and takes the first entry of its linked-contact ID
        /// list. Histories keep that list in CONTACTIDS, the other types in MULTICONTACTIDS. An
        /// unknown type or a missing record leaves the list null, which shows the no-contacts
        /// prompt.
        /// </summary>
        public static void OpenFirstLinkedContact(long lTableID, BaseTable.RecordType recordType, Window parent)
        {
            string sIDsContacts = null;
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    using (DataTable dt = App.DB.Contacts.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Contacts.Fields.MULTICONTACTIDS] as string);
                        }
                    }
                    break;
                case BaseTable.RecordType.Event:
                    using (DataTable dt = App.DB.Events.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Events.Fields.MULTICONTACTIDS] as string);
                        }
                    }
                    break;
                case BaseTable.RecordType.Task:
                    using (DataTable dt = App.DB.Tasks.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Tasks.Fields.MULTICONTACTIDS] as string);
                        }
                    }
                    break;
                case BaseTable.RecordType.Memo:
                    using (DataTable dt = App.DB.Memos.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Memos.Fields.MULTICONTACTIDS] as string);
                        }
                    }
                    break;
                case BaseTable.RecordType.History:
                    using (DataTable dt = App.DB.Histories.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Histories.Fields.CONTACTIDS] as string);
                        }
                    }
                    break;
                case BaseTable.RecordType.Expense:
                    using (DataTable dt = App.DB.Expenses.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Expenses.Fields.MULTICONTACTIDS] as string);
                        }
                    }
                    break;
                case BaseTable.RecordType.Deal:
                    using (DataTable dt = App.DB.Deals.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            sIDsContacts = Database.BaseTable.FirstInList(dt.Rows[0][Database.Deals.Fields.MULTICONTACTIDS] as string);
                        }
                    }
                    break;
            }
            if (!string.IsNullOrWhiteSpace(sIDsContacts))
            {
                long lTableIdContact = 0;
                // Only the first linked ID is used. If it does not parse, the ID stays 0 and the
                // contact dialog still opens with 0.
                long.TryParse(sIDsContacts, out lTableIdContact);
                ContactViewPage.ShowAsDialog(parent, lTableIdContact);
            }
            else
            {
                DialogPrompt.Show(App.GetString("NoContactsOnRecord"), DialogPrompt.PromptType.OK);
            }

        }

        /// <summary>
        /// Opens a browser map when the record has a non-zero coordinate or a location text.
        /// Otherwise nothing happens.
        /// </summary>
        public static void OpenMapLocation(long lTableID, BaseTable.RecordType recordType)
        {
            // The location text and coordinates all default to empty or 0. An unknown type or a
            // missing record leaves them that way, so no map opens.
            string sLocation = null;
            double dLongitude = 0;
            double dLatitude = 0;

            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    using (DataTable dt = App.DB.Contacts.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            // GetString falls back to null when there is no address, and GetDouble
                            // reads the stored longitude and latitude for the contact's first
                            // address.
                            sLocation = row.GetString(Database.Contacts.Fields.ADDRESSFREEFORMADDRESS1, null);
                            dLongitude = row.GetDouble(Database.Contacts.Fields.ADDRESSLONGITUDE1);
                            dLatitude = row.GetDouble(Database.Contacts.Fields.ADDRESSLATITUDE1);
                        }
                    }
                    break;
                case BaseTable.RecordType.Event:
                    using (DataTable dt = App.DB.Events.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            sLocation = row.GetString(Database.Events.Fields.LOCATION, null);
                            dLongitude = row.GetDouble(Database.Events.Fields.LOCATION_LONGITUDE);
                            dLatitude = row.GetDouble(Database.Events.Fields.LOCATION_LATITUDE);
                        }
                    }
                    break;
                case BaseTable.RecordType.Task:
                    using (DataTable dt = App.DB.Tasks.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            sLocation = row.GetString(Database.Tasks.Fields.LOCATION, null);
                            dLongitude = row.GetDouble(Database.Tasks.Fields.LOCATION_LONGITUDE);
                            dLatitude = row.GetDouble(Database.Tasks.Fields.LOCATION_LATITUDE);
                        }
                    }
                    break;
                case BaseTable.RecordType.Memo:
                    using (DataTable dt = App.DB.Memos.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            sLocation = row.GetString(Database.Memos.Fields.LOCATION, null);
                            dLongitude = row.GetDouble(Database.Memos.Fields.LOCATION_LONGITUDE);
                            dLatitude = row.GetDouble(Database.Memos.Fields.LOCATION_LATITUDE);
                        }
                    }
                    break;
                case BaseTable.RecordType.History:
                    using (DataTable dt = App.DB.Histories.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            sLocation = row.GetString(Database.Histories.Fields.LOCATION, null);
                            dLongitude = row.GetDouble(Database.Histories.Fields.LOCATION_LONGITUDE);
                            dLatitude = row.GetDouble(Database.Histories.Fields.LOCATION_LATITUDE);
                        }
                    }
                    break;
                case BaseTable.RecordType.Expense:
                    using (DataTable dt = App.DB.Expenses.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            sLocation = row.GetString(Database.Expenses.Fields.LOCATION, null);
                            dLongitude = row.GetDouble(Database.Expenses.Fields.LOCATION_LONGITUDE);
                            dLatitude = row.GetDouble(Database.Expenses.Fields.LOCATION_LATITUDE);
                        }
                    }
                    break;
                case BaseTable.RecordType.Deal:
                    using (DataTable dt = App.DB.Deals.GetRecord(lTableID))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var row = dt.Rows[0];
                            sLocation = row.GetString(Database.Deals.Fields.LOCATION, null);
                            dLongitude = row.GetDouble(Database.Deals.Fields.LOCATION_LONGITUDE);
                            dLatitude = row.GetDouble(Database.Deals.Fields.LOCATION_LATITUDE);
                        }
                    }
                    break;
            }

            // A map opens when either coordinate is non-zero or some location text exists.
            // Latitude and longitude both 0 with a blank location does nothing.
            if (dLongitude != 0 || dLatitude != 0 || !string.IsNullOrWhiteSpace(sLocation))
            {
                LocationViewControl.LaunchMapInBrowser(sLocation, dLatitude, dLongitude);
            }
        }

        /// <summary>
        /// Opens the task editor as a copy source for the selected record of any type. It passes
        /// the real ID, the copy flag 1 and the source record type as page parameters.
        /// </summary>
        private void OnCreateTaskCopySelected()
        {
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            long lRecordID = GetRecordID(SelectedRecordID, out recordType);
            var parameters = new PageParameters();
            parameters[PARAMETER_CREATE_COPY] = 1L;
            parameters[PARAMETER_CREATE_COPY_TYPE] = recordType;
            // The copy is assigned to the current user only when multi-user mode defaults the
            // owner to the user.
            if (this.Prefs.App.MultiUserEnabled && this.Prefs.App.MultiUserDefaultOwnerToUser)
            {
                parameters[PARAMETER_USER_ID] = App.CurrentUserID;
            }
            // The real ID and type come from GetRecordID, so with nothing selected they are 0 and
            // Unknown.
            TaskEditPage.Show(ParentWindow, lRecordID, parameters);
        }

        private void GoToDay(DateTime dtValue)
        {
            Log.d(TAG, "GoToDay(" + dtValue.ToString() + ")");
            PageParameters parameters = new PageParameters();
            // The date is converted by BaseTable.ToDateTime with true as its second argument
            // before it is passed as PARAMETER_DATE. Day and week share EventDayWeekPage through
            // different URIs.
            parameters[PARAMETER_DATE] = BaseTable.ToDateTime(dtValue, true);
            ChangeCurrentPage(EventDayWeekPage.NAVIGATE_URI_DAY, parameters);
        }
        private void GoToWeek(DateTime dtValue)
        {
            Log.d(TAG, "GoToWeek(" + dtValue.ToString() + ")");
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_DATE] = BaseTable.ToDateTime(dtValue, true);
            ChangeCurrentPage(EventDayWeekPage.NAVIGATE_URI_WEEK, parameters);
        }
        private void GoToMonth(DateTime dtValue)
        {
            Log.d(TAG, "GoToMonth(" + dtValue.ToString() + ")");
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_DATE] = BaseTable.ToDateTime(dtValue, true);
            // Month view uses its own page, with the same date parameter as the day and week
            // jumps.
            ChangeCurrentPage(EventMonthPage.NAVIGATE_URI, parameters);
        }

        /// <summary>
        /// Returns the multi-category list for a SearchID. The column name is picked from the row's
        /// type among the tables' own MULTICATEGORY names, and the value is read from the loaded
        /// row.
        /// </summary>
        protected override string GetMultiCategoryByID(long lID)
        {
            string sMulti = null;
            string sFieldMulti = null;
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            GetRecordID(lID, out recordType);
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    sFieldMulti = Contacts.Fields.MULTICATEGORY;
                    break;
                case BaseTable.RecordType.Event:
                    sFieldMulti = Events.Fields.MULTICATEGORY;
                    break;
                case BaseTable.RecordType.Task:
                    sFieldMulti = Tasks.Fields.MULTICATEGORY;
                    break;
                case BaseTable.RecordType.Memo:
                    sFieldMulti = Memos.Fields.MULTICATEGORY;
                    break;
                case BaseTable.RecordType.History:
                    sFieldMulti = Histories.Fields.MULTICATEGORY;
                    break;
                case BaseTable.RecordType.Expense:
                    sFieldMulti = Expenses.Fields.MULTICATEGORY;
                    break;
                case BaseTable.RecordType.Deal:
                    sFieldMulti = Deals.Fields.MULTICATEGORY;
                    break;
            }
            // The multi-category value is read from the loaded search row, not from the database.
            // Unknown types give a null field name.
            DataRow drRow = GetRecordRowByID(lID);
            if (drRow != null)
            {
                sMulti = drRow[sFieldMulti] as string;
            }
            return sMulti;
        }
        protected override void OnDeleteRecord(long lID)
        {
            // The base handler runs first with the SearchID. The real delete then goes to the
            // table of the row's type.
            base.OnDeleteRecord(lID);
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            long lRecordID = GetRecordID(lID, out recordType);
            Log.d(TAG, "OnDeleteRecord(" + lRecordID.ToString() + ", " + recordType.ToString() + ")");
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    App.DB.Contacts.DeleteRecord(lRecordID);
                    break;
                case BaseTable.RecordType.Event:
                    App.DB.Events.DeleteRecord(lRecordID);
                    break;
                case BaseTable.RecordType.Task:
                    App.DB.Tasks.DeleteRecord(lRecordID);
                    break;
                case BaseTable.RecordType.Memo:
                    App.DB.Memos.DeleteRecord(lRecordID);
                    break;
                case BaseTable.RecordType.History:
                    App.DB.Histories.DeleteRecord(lRecordID);
                    break;
                case BaseTable.RecordType.Expense:
                    App.DB.Expenses.DeleteRecord(lRecordID);
                    break;
                case BaseTable.RecordType.Deal:
                    App.DB.Deals.DeleteRecord(lRecordID);
                    break;
                default:
                    Log.e(TAG, "OnDeleteRecord() Unsupported record type: " + recordType.ToString());
                    break;
            }
            // The list is refreshed after the delete and before the deletion notice is sent.
            RefreshList();
            // The deletion notice passes the search ID, not the real record ID.
            OnRecordDeleted(recordType, lID);
        }

        protected override void OnDeleteRecords(List<long> listIds)
        {
            base.OnDeleteRecords(listIds);

            // Deletes several records by SearchID. Each one is resolved to its real ID and type
            // and deleted from its own table inside one transaction.
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
            // All deletions share one transaction. Unknown types are only logged, and the commit
            // still runs.
            App.DB.BeginTransaction();
            foreach (long lId in listIds)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                long lRecordID = GetRecordID(lId, out recordType);
                switch (recordType)
                {
                    case BaseTable.RecordType.Contact:
                        App.DB.Contacts.DeleteRecord(lRecordID);
                        break;
                    case BaseTable.RecordType.Event:
                        App.DB.Events.DeleteRecord(lRecordID);
                        break;
                    case BaseTable.RecordType.Task:
                        App.DB.Tasks.DeleteRecord(lRecordID);
                        break;
                    case BaseTable.RecordType.Memo:
                        App.DB.Memos.DeleteRecord(lRecordID);
                        break;
                    case BaseTable.RecordType.History:
                        App.DB.Histories.DeleteRecord(lRecordID);
                        break;
                    case BaseTable.RecordType.Expense:
                        App.DB.Expenses.DeleteRecord(lRecordID);
                        break;
                    case BaseTable.RecordType.Deal:
                        App.DB.Deals.DeleteRecord(lRecordID);
                        break;
                    default:
                        Log.e(TAG, "OnDeleteRecords() Unsupported record type: " + recordType.ToString());
                        break;
                }
                // Each deletion notice is sent inside the transaction, before the commit, and
                // carries the SearchID.
                OnRecordDeleted(recordType, lId);
            }
            App.DB.CommitTransaction();
        }

        protected override void AddRecord(Uri uri)
        {
            string sRecordTitle = null;
            // With no explicit URI, the add page matches the type of the selected record.
            if (uri == null)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                GetRecordID(SelectedRecordID, out recordType);
                switch (recordType)
                {
                    case BaseTable.RecordType.Contact:
                        uri = ContactEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaContacts");
                        break;
                    case BaseTable.RecordType.Event:
                        uri = EventEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaCalendar");
                        break;
                    case BaseTable.RecordType.Task:
                        uri = TaskEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaTasks");
                        break;
                    case BaseTable.RecordType.Memo:
                        uri = MemoEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaMemos");
                        break;
                    case BaseTable.RecordType.History:
                        uri = HistoryEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaHistory");
                        break;
                    case BaseTable.RecordType.Expense:
                        uri = ExpenseEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaExpense");
                        break;
                    case BaseTable.RecordType.Deal:
                        uri = DealEditPage.NAVIGATE_URI;
                        sRecordTitle = App.GetString("DejaDeals");
                        break;
                        default:
                        Log.e(TAG, "AddRecord() Unsupported record type: " + recordType.ToString());
                        break;
                }
            }
            // When no URI was given and the selected type is unknown, both the URI and the title
            // reach the base add method as null.
            base.AddRecord(uri, sRecordTitle);
        }

        protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
        {
            Log.d(TAG, "OnGridListSwap()");
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            // The grid or list destination follows the selected record's type. With an unknown
            // type both URIs stay null.
            GetRecordID(SelectedRecordID, out recordType);
            Uri uriDestination = null;
            Uri uriDestination2 = null;

            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    uriDestination = ContactDataGridPage.NAVIGATE_URI;
                    uriDestination2 = ContactListPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Event:
                    uriDestination = EventDataGridPage.NAVIGATE_URI;
                    uriDestination2 = EventListPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Task:
                    uriDestination = TaskDataGridPage.NAVIGATE_URI;
                    uriDestination2 = TaskListPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Memo:
                    uriDestination = MemoDataGridPage.NAVIGATE_URI;
                    uriDestination2 = MemoListPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.History:
                    uriDestination = HistoryDataGridPage.NAVIGATE_URI;
                    uriDestination2 = HistoryListPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Expense:
                    uriDestination = ExpenseDataGridPage.NAVIGATE_URI;
                    uriDestination2 = ExpenseListPage.NAVIGATE_URI;
                    break;
                case BaseTable.RecordType.Deal:
                    uriDestination = DealDataGridPage.NAVIGATE_URI;
                    uriDestination2 = DealListPage.NAVIGATE_URI;
                    break;
                default:
                    Log.e(TAG, "OnGridListSwap() Unsupported record type: " + recordType.ToString());
                    break;
            }
            PageParameters parameters = new PageParameters();
            // The destination parameters carry the size-change swap flag plus the page's outgoing
            // parameters. ChangeCurrentPage receives the data-grid page first and the list page
            // second.
            parameters[PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE] = bAllowGridListSwapOnSizeChange;
            parameters.Add(OutgoingParameters);
            ChangeCurrentPage(uriDestination, uriDestination2, parameters);
        }
    }
}
