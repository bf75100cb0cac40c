/*
 * Shows a dashboard list that merges contacts, calendar occurrences, tasks and, in tracking mode,
 * memos, histories, expenses and deals into one table built by TodayData, then sends each list
 * action back to the record's own table. The mode comes from the loaded URI. With tracking=1, each
 * source is cut to records whose modifiedHH is at or after local midnight. Otherwise LoadRecords
 * pulls internal event occurrences for today plus Prefs.Dashboard.ShowFutureDays, tasks picked by
 * the dashboard completed, active, past-due and no-due-date preferences, and the contacts linked
 * to those rows. Every merged row has its own _id plus a record type, actualid and actualid2;
 * GetRecordInfo, GetRecordIds and GetRecordID turn selected _id values into those real ids before
 * the edit, view, delete, category, owner, copy, complete and move handlers touch the database.
 * Top bar choices write dashboard preferences and call RefreshList, which rebuilds today's
 * internal events before the list reloads.
 */
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaviRex.Pages.DashboardPages
{
    /// <summary>
    /// Interaction logic for TodayListPage.xaml
    /// </summary>
    public partial class TodayListPage : BaseListPage
    {
        /// <summary>
        /// Tag passed to Log.d and Log.e, so every log line from this page can be found by one
        /// name.
        /// </summary>
        private const string TAG = "TodayListPage";

        /// <summary>
        /// Plain address of the page, returned by SelfUri in both modes; loaded with it, IsTracking
        /// is false and the page shows the today view.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DashboardPages/TodayListPage.xaml", UriKind.Relative);
        /// <summary>
        /// Same page with the query tracking=1, which is the only value IsTracking accepts; loading
        /// this address switches every Include flag, the loaders and the top bar to tracking mode.
        /// </summary>
        public static readonly Uri NAVIGATE_URI_TRACKING = new Uri("/Pages/DashboardPages/TodayListPage.xaml?tracking=1", UriKind.Relative);

        /// <summary>
        /// Written by AddContact, AddEvent, AddTask and the other Add methods just before
        /// AddRecord, and read by GetAddRecordParameters to pick default parameters. Only Event and
        /// Task get extra defaults; every other type receives just the base parameters.
        /// </summary>
        private Database.BaseTable.RecordType AddRecordType = BaseTable.RecordType.Contact;
        /// <summary>
        /// Set by ShowViewDialog and read once by OnEditRecord, which then resets it to Unknown;
        /// a modal view dialog also resets it when it closes.
        /// Unknown means the type must be looked up from the row.
        /// </summary>
        private Database.BaseTable.RecordType ViewRecordType = BaseTable.RecordType.Unknown;

        /// <summary>
        /// The base page gets this page's own address here; it is the plain today URI even when the
        /// page was loaded with the tracking query.
        /// </summary>
        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        protected override ListView ListControl
        {
            get { return ListViewRecords; }
        }

        protected override Frame ViewFrameControl
        {
            get { return RecordContentFrame; }
        }

        /// <summary>
        /// No second frame for a list-side view exists on this page, so null is returned.
        /// </summary>
        protected override Frame ViewFrameControlList
        {
            get { return null;  }
        }

        protected override Controls.TopBarControl TopBarControlFull
        {
            get { return TopBarOptionControlFull; }
        }

        protected override Controls.TopBarControl TopBarControlPartial
        {
            get { return TopBarOptionControl; }
        }

        protected override GridSplitter GridSplitterControl
        {
            get { return GridSplitterListRecord; }
        }

        /// <summary>
        /// Null because the target page depends on each row's record type. OnEditRecord and
        /// ShowViewDialog pick the edit or view page per row, so the base class never needs a fixed
        /// data-grid, view, edit or mini-list address from these getters.
        /// </summary>
        protected override Uri NavigationUriDataGridPage
        {
            get { return null; }
        }

        protected override Uri ViewPageUri
        {
            get { return null; }
        }

        protected override Uri EditPageUri
        {
            get { return null; }
        }

        protected override Uri MiniListPageUri
        {
            get { return null; }
        }

        /// <summary>
        /// _id identifies a row of the merged table, not a database record. The real key of the
        /// source table sits in the row's actualid column, read by GetRecordInfo and
        /// GetIDAndTypeFromRow.
        /// </summary>
        protected override String IDField
        {
            get { return "_id"; }
        }

        protected override String UserField
        {
            get { return PARAMETER_USER_ID; }
        }

        protected override String MultiUserField
        {
            get { return PARAMETER_MULTIUSER_ID; }
        }

        /// <summary>
        /// Both category getters name the same multiCategory column, which the merged table uses
        /// for every record type, so single and multiple category reads hit one field.
        /// </summary>
        protected override String CategoryField
        {
            get { return "multiCategory"; }
        }

        protected override String MultiCategoryField
        {
            get { return "multiCategory"; }
        }

        protected override String PageDisplayName
        {
            get { return App.GetString("Today"); }
        }

        protected override Controls.ExpandShrinkControl ExpandShrinkControl
        {
            get { return ExpandShrinkButtons; }
        }

        protected override Grid GridNoRecordsControl
        {
            get { return GridNoRecords; }
        }

        protected override Controls.SearchListControl SearchControl
        {
            get { return SearchListControl; }
        }

        protected override Controls.CategoryFilterButton CategoryFilterButton
        {
            get { return CategoryFilterButtonControl; }
        }

        protected override Button ButtonPrivateViewControl
        {
            get { return ButtonPrivateView; }
        }

        protected override Grid GridPrivateViewControl
        {
            get { return GridPrivateView; }
        }

        protected override GridSplitter GridSplitterRightSideControl
        {
            get { return null; }
        }

        /// <summary>
        /// Reuses the contacts list preference; the dashboard has no setting of its own for
        /// starting in search mode.
        /// </summary>
        protected override Boolean LaunchListInSearchMode
        {
            get { return Prefs.Contacts.LaunchListInSearchMode; }
        }

        /// <summary>
        /// Tells the base class whether group headers should break onto separate lines. Only
        /// grouping choices 2, 3, 6, 7 and 8 turn it on; for example SelectedGroupByID 3 returns
        /// true while 4 or 0 returns false.
        /// </summary>
        protected override Boolean UseCRLFPropertyGroupDescription
        {
            get
            {
                Boolean bUseCRLFPropertyGroupDescription = false;

                switch (SelectedGroupByID)
                {
                    case 2:
                    case 3:
                    case 6:
                    case 7:
                    case 8:
                        bUseCRLFPropertyGroupDescription = true;
                        break;
                }

                return bUseCRLFPropertyGroupDescription;
            }
        }

        protected override Boolean QueryFilterSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Set by ListViewRecords_ContextMenuOpening to the _id of the row under the pointer when
        /// the menu opened. MoveTaskCommand falls back to it when no more than one row is selected,
        /// so a right-click works even on a row that was not selected first.
        /// </summary>
        private Int64 LastListViewContextMenuRecordID
        {
            get;
            set;
        }

        /// <summary>
        /// The view opens on selection when either the task or the event preference asks for it,
        /// because the list mixes both kinds.
        /// </summary>
        protected override bool OpenViewOnSelection
        {
            get
            {
                return (Prefs.Tasks.OpenViewOnSelection ||
                    Prefs.Events.OpenViewOnSelection);
            }
        }

        /// <summary>
        /// Noon on the local calendar date, marked as UTC. LoadTasks builds the same value for its
        /// date windows, and MoveTask and MoveTasksToDate store moved tasks at noon UTC, so a new
        /// task's due time from GetAddRecordParameters lines up with the rows the list shows.
        /// </summary>
        private DateTime TaskListDate
        {
            get 
            { 
                DateTime dtNow = DateTime.Now;
                return new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 12, 0, 0, 0, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Local midnight of today; RefreshList builds internal event occurrences from this moment
        /// to one day later.
        /// </summary>
        private DateTime EventListDate
        {
            get
            {
                DateTime dtNow = DateTime.Now;
                return new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
            }
        }

        /// <summary>
        /// Contacts and tasks are loaded in both modes. Calendar masters, memos, histories,
        /// expenses and deals come only in tracking mode. Internal event occurrences come only in
        /// today mode, so exactly one of the two event sources feeds the table.
        /// </summary>
        private Boolean IncludeContacts { get { return true; } }
        private Boolean IncludeEvents { get { return IsTracking; } }
        private Boolean IncludeInternalEvents { get { return (!IsTracking); } }
        private Boolean IncludeTasks { get { return true; } }
        private Boolean IncludeMemos { get { return (IsTracking); } }
        private Boolean IncludeHistories { get { return (IsTracking); } }
        private Boolean IncludeExpenses { get { return (IsTracking); } }
        private Boolean IncludeDeals { get { return (IsTracking); } }
        /// <summary>
        /// Read again on every call. It is true only when LoadedUri has a tracking parameter equal
        /// to "1"; a null URI, a missing parameter or any other value such as "true" gives false.
        /// </summary>
        private Boolean IsTracking
        {
            get
            {
                String sTracking = null;

                if (LoadedUri != null)
                {
                    sTracking = LoadedUri.GetParameterValue("tracking");
                }

                // String.Equals with a null first argument returns false rather than throwing, so
                // a missing parameter simply means today mode.
                return (String.Equals(sTracking, "1"));
            }
        }

        /// <summary>
        /// The recent-search list is kept in the dashboard preferences, apart from the lists of
        /// other pages.
        /// </summary>
        override public String MRUSearch
        {
            get { return Prefs.Dashboard.MRUSearch; }
            set { Prefs.Dashboard.MRUSearch = value; }
        }

        #region Commands
        // Commands
        // Add Commands
        public ICommand AddEventCommand { get; set; }
        /// <summary>
        /// Command properties are set once in the constructor and each one forwards to a handler
        /// below; most act on SelectedRecordID or SelectedRecordIDs, which are merged-table _id
        /// values that the handlers map to real ids.
        /// </summary>
        public ICommand AddTaskCommand { get; set; }
        public ICommand AddCallCommand { get; set; }
        public ICommand AddHistoryCommand { get; set; }

        // Email Commands
        public ICommand AddContactGroupCommand { get; set; }
        public ICommand AddContactToGroupCommand { get; set; }
        public ICommand AddContactToAccountCommand { get; set; }
        public ICommand AddContactToProjectCommand { get; set; }
        public ICommand EmailSelectedContactsCommand { get; set; }

        // Copy Commands
        public ICommand CopyRecordFullContactCommand { get; set; }
        public ICommand CopyRecordNameCompanyAddressCommand { get; set; }
        public ICommand CopyRecordNameCompanyAddressPhoneCommand { get; set; }
        public ICommand CopyRecordNameNotesCommand { get; set; }
        public ICommand CopyRecordNameEmailCommand { get; set; }
        public ICommand CopyRecordEmailCommand { get; set; }

        // Use Document Template Command
        public ICommand UseDocumentTemplateCommand { get; set; }

        public ICommand CompleteCommand { get; set; }
        public ICommand ViewContactCommand { get; set; }
        public ICommand ViewMapCommand { get; set; }
        public ICommand CreateEventCopyCommand { get; set; }
        public ICommand CreateTaskCopyCommand { get; set; }
        public ICommand MoveCommand { get; set; }
        public ICommand ChangeProjectCommand { get; set; }
        public ICommand CreateQuoteCommand { get; set; }
        public ICommand UpdateQuoteCommand { get; set; }
        #endregion

        /// <summary>
        /// Commands are created before the grouping and converter setup, and PageRecordType is set
        /// last; the tracking-only table monitors are added later in OnLoadedUriChanged, once the
        /// URI is known.
        /// </summary>
        public TodayListPage()
        {
            InitializeComponent();

            MiniViewTitle = App.GetString("Today");

            // Watches the four tables the today view reads, so changes in them can refresh the
            // list; tracking mode adds memos, expenses, deals and history later.
            AddDBTableMonitor("contacts");
            AddDBTableMonitor("calendar");
            AddDBTableMonitor("internal_events");
            AddDBTableMonitor("tasks");

            #region Command Initialization
            // The contact-related commands pass SelectedRecordID, a merged _id.
            // AddEventForContact, AddTaskForContact, AddCallForContact and AddHistoryForContact
            // resolve it and do nothing unless the row is a contact.
            AddEventCommand = new FunctionCommand(() =>
            {
                AddEventForContact(SelectedRecordID);

                return;
            });

            AddTaskCommand = new FunctionCommand(() =>
            {
                AddTaskForContact(SelectedRecordID);

                return;
            });

            AddCallCommand = new FunctionCommand(() =>
            {
                AddCallForContact(SelectedRecordID);

                return;
            });

            AddHistoryCommand = new FunctionCommand(() =>
            {
                AddHistoryForContact(SelectedRecordID);

                return;
            });

            // The group, account and project commands work on the whole selection; their handlers
            // keep only contact rows and refuse read-only users.
            AddContactGroupCommand = new FunctionCommand(() =>
            {
                AddContactGroup();

                return;
            });

            AddContactToGroupCommand = new FunctionCommand(() =>
            {
                AddContactToGroup();

                return;
            });

            AddContactToAccountCommand = new FunctionCommand(() =>
            {
                AddContactToAccount();

                return;
            });

            AddContactToProjectCommand = new FunctionCommand(() =>
            {
                AddContactToProject();

                return;
            });

            // Hands over every selected _id; EmailSelectedContacts drops rows that are not
            // contacts before building the mail.
            EmailSelectedContactsCommand = new FunctionCommand(() =>
            {
                EmailSelectedContacts(SelectedRecordIDs);

                return;
            });
            
            // Unlike the other copy commands, which keep only contacts, the full copy goes through
            // OnCopyRecords and copies every selected row of any type.
            CopyRecordFullContactCommand = new FunctionCommand(() =>
            {
                OnCopyRecordsFullContact();

                return;
            });

            CopyRecordNameCompanyAddressCommand = new FunctionCommand(() =>
            {
                OnCopyRecordsNameCompanyAddress();

                return;
            });

            CopyRecordNameCompanyAddressPhoneCommand = new FunctionCommand(() =>
            {
                OnCopyRecordsNameCompanyAddressPhone();

                return;
            });

            CopyRecordNameNotesCommand = new FunctionCommand(() =>
            {
                OnCopyRecordsNameNotes();

                return;
            });

            CopyRecordNameEmailCommand = new FunctionCommand(() =>
            {
                OnCopyRecordsNameEmail();

                return;
            });

            CopyRecordEmailCommand = new FunctionCommand(() =>
            {
                OnCopyRecordsEmail();

                return;
            });

            // The template dialog receives only the real ids of selected contact rows.
            UseDocumentTemplateCommand = new FunctionCommand(() =>
            {
                OnUseDocumentTemplate();

                return;
            });

            // Completion toggles a task or completes an event occurrence for the single
            // SelectedRecordID; see OnComplete.
            CompleteCommand = new FunctionCommand(() =>
            {
                OnComplete();

                return;
            });

            // Both the contact and map commands pass the selected row's real id to the event list
            // helpers, whatever type the row holds.
            ViewContactCommand = new FunctionCommand(() =>
            {
                OnViewContact();

                return;
            });

            ViewMapCommand = new FunctionCommand(() =>
            {
                OnViewMap();

                return;
            });

            CreateEventCopyCommand = new FunctionCommand(() =>
            {
                OnCreateEventCopySelected();

                return;
            });

            CreateTaskCopyCommand = new FunctionCommand(() =>
            {
                OnCreateTaskCopySelected();

                return;
            });

            // The only command with a parameter; the string names the target day, for example
            // "Tomorrow" or "Other", and is matched case-insensitively in MoveTaskCommand.
            MoveCommand = new FunctionCommand<String>((T) =>
            {
                MoveTaskCommand(T);

                return;
            });

            ChangeProjectCommand = new FunctionCommand(() =>
            {
                OnChangeProject();

                return;
            });

            // Quote commands work on the selected row's real id; see OnCreateQuoteSelected and
            // OnEditQuoteSelected.
            CreateQuoteCommand = new FunctionCommand(() =>
            {
                OnCreateQuoteSelected();

                return;
            });

            UpdateQuoteCommand = new FunctionCommand(() =>
            {
                OnEditQuoteSelected();

                return;
            });
            #endregion

            // Rows are grouped first by record type and then by the completed flag, so finished
            // items form their own subgroup within each type.
            SelectedGroupField = PARAMETER_RECORD_TYPE;
            SelectedGroupField2 = "completed";

            // The group header converter is the same RecordTypeConverter resource that
            // UpdateRecordTypeConverter configures, so its settings affect the group names.
            SelectedGroupConverterMulti = (RecordTypeConverter)FindResource("RecordTypeConverter");

            // Marks the page as the merged Today view rather than any single record type.
            PageRecordType = BaseTable.RecordType.Today;
        }

        /// <summary>
        /// Refreshes the XAML converter resources from current preferences after the base class has
        /// updated its own.
        /// </summary>
        protected override void UpdateConverters()
        {
            base.UpdateConverters();

            // Strikethrough applies to the whole mixed list, so it is on when either the event or
            // the task preference asks for it.
            bool bStrikethroughConvert = (Prefs.Events.StrikethroughCompleted ||
                Prefs.Tasks.StrikethroughCompleted);

            this.UpdateRecordTypeConverter();
            this.UpdateStrikethroughConverter("StrikethroughConverter", bStrikethroughConvert);
            this.UpdateSubjectActivityTypeEmojiConverter("SubjectConverter", BaseTable.RecordType.Event);
            this.UpdatePriorityConverter("PriorityConverter", true);
            this.UpdatePriorityColorConverter("PriorityColorConverter");
            this.UpdateDateToColorConverter("DateToColorConverter");
            this.UpdateSubjectActivityTypeEmojiConverter("MultiSubjectConverter", BaseTable.RecordType.Task);
            this.UpdatePriorityConverter("PriorityConverterGroupHeader", false);
            this.UpdateStrikethroughConverter("StrikethroughConverter", bStrikethroughConvert);
            this.UpdatePhoneToFormatConverter("PhoneToFormatConverter");
        }

        /// <summary>
        /// Configures the shared record-type converter. It is called from UpdateConverters and
        /// again from OnLoadedUriChanged, so completed handling follows the mode once the tracking
        /// query is known.
        /// </summary>
        protected void UpdateRecordTypeConverter()
        {
            RecordTypeConverter converter = (RecordTypeConverter)FindResource("RecordTypeConverter");
            if (converter != null)
            {
                converter.UseDejaName = false;
                // In tracking mode completed state is not part of the type name; in today mode it
                // is included.
                converter.IncludeCompleted = !IsTracking;
            }
        }

        /// <summary>
        /// Builds the merged table in a fixed order: calendar masters, internal events, tasks, then
        /// contacts and the tracking-only types. Contacts must come after events and tasks because
        /// in today mode their ids are taken from rows already in the table. Each loader may return
        /// null or an empty table, and such sources are skipped.
        /// </summary>
        override protected DataTable LoadRecords(Boolean bAllFields = false)
        {
            // TodayData.CreateTodayTable gives the common column set, including record type,
            // actualid, actualid2 and completed, that every Fill method writes into.
            DataTable table = TodayData.CreateTodayTable();

            if (IncludeEvents)
            {
                using (DataTable tableEvents = LoadEvents())
                {
                    // Each source table is disposed at the end of its using block; its rows are
                    // copied into the merged table by the Fill call first.
                    if (tableEvents != null && tableEvents.Rows.Count > 0)
                    {
                        TodayData.FillEvents(tableEvents, table);
                    }
                }
            }

            // Internal events are occurrence rows of calendar records; today mode shows these
            // instead of the master calendar rows.
            if (IncludeInternalEvents)
            {
                using (DataTable tableEvents = LoadInternalEvents())
                {
                    if (tableEvents != null && tableEvents.Rows.Count > 0)
                    {
                        TodayData.FillInternalEvents(tableEvents, table);
                    }
                }
            }

            if (IncludeTasks)
            {
                using (DataTable tableTasks = LoadTasks())
                {
                    if (tableTasks != null && tableTasks.Rows.Count > 0)
                    {
                        TodayData.FillTasks(tableTasks, table);
                    }
                }
            }

            // Contacts are added in both modes, but chosen differently: in today mode only those
            // linked to the events and tasks already merged, in tracking mode those modified since
            // local midnight.
            if (IncludeContacts)
            {
                // With no linked ids the contact query is skipped entirely, so an empty today list
                // stays without contacts.
                if (IsTracking == false)
                {
                    List<Int64> listIds = TodayData.GetContactIDList(table);// list of ids linked to events and tasks
                    if (listIds != null && listIds.Count > 0)
                    {
                        using (DataTable tableContacts = LoadContacts(listIds))
                        {
                            if (tableContacts != null && tableContacts.Rows.Count > 0)
                            {
                                TodayData.FillContacts(tableContacts, table);
                            }
                        }
                    }
                }
                else
                {
                    // The parameterless LoadContacts applies the tracking date filter and returns
                    // null outside tracking.
                    using (DataTable tableContacts = LoadContacts())
                    {
                        if (tableContacts != null && tableContacts.Rows.Count > 0)
                        {
                            TodayData.FillContacts(tableContacts, table);
                        }
                    }
                }
            }

            // Each tracking-only loader returns null outside tracking, and its Include flag is
            // false there as well, so none of these blocks run in today mode.
            if (IncludeMemos)
            {
                using (DataTable table2 = LoadMemos())
                {
                    if (table2 != null && table2.Rows.Count > 0)
                    {
                        TodayData.FillMemos(table2, table);
                    }
                }
            }

            if (IncludeHistories)
            {
                using (DataTable table2 = LoadHistories())
                {
                    if (table2 != null && table2.Rows.Count > 0)
                    {
                        TodayData.FillHistories(table2, table);
                    }
                }
            }

            if (IncludeExpenses)
            {
                using (DataTable table2 = LoadExpenses())
                {
                    if (table2 != null && table2.Rows.Count > 0)
                    {
                        TodayData.FillExpenses(table2, table);
                    }
                }
            }

            if (IncludeDeals)
            {
                using (DataTable table2 = LoadDeals())
                {
                    if (table2 != null && table2.Rows.Count > 0)
                    {
                        TodayData.FillDeals(table2, table);
                    }
                }
            }

            // Moves every completed row to the end of the table, keeping their order among
            // themselves. For example rows A done, B, C done, D become B, D, A, C. Every row must
            // hold an Int64 in completed for the cast to succeed.
            if (Prefs.Dashboard.ShowCompletedAtBottom && IsTracking == false)
            {
                // Rows are collected first because the Rows collection cannot be changed while the
                // foreach walks it.
                List<DataRow> listReAdd = new List<DataRow>();

                foreach (DataRow row in table.Rows)
                {
                    if ((Int64)row["completed"] == 1)
                    {
                        listReAdd.Add(row);
                    }
                }

                // Each completed row is rebuilt as a new row with the same values, the old one
                // removed and the copy appended, which places it after all rows that were not
                // moved.
                foreach (DataRow row in listReAdd)
                {
                    // The values are copied before Remove, so the new row still has them after the
                    // old row leaves the table.
                    DataRow newRow = table.NewRow();
                    newRow.ItemArray = row.ItemArray;
                    table.Rows.Remove(row);
                    table.Rows.Add(newRow);
                }
            }

            return table;
        }

#region LoadRecords
        /// <summary>
        /// Calendar master records for tracking mode: every event whose modifiedHH is at or after
        /// local midnight. Outside tracking it returns null and LoadRecords skips the calendar
        /// masters.
        /// </summary>
        private DataTable LoadEvents()
        {
            DateTime dtNow = DateTime.Now;

            if (IsTracking)
            {
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                // A single placeholder, filled by the one argument added below; the user filter
                // may append more text and arguments in matching order.
                String sSelection = "modifiedHH>=?";
                List<String> listSelectionArgs = new List<String>();

                // BaseTable.ToDateTime turns the local midnight into the Int64 form stored in
                // modifiedHH; the same conversion is used for every date argument on this page.
                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                // The owner and privacy filter is added only when the product supports several
                // users and the feature is switched on. It rewrites sSelection and the argument
                // list by reference, so it runs after all other clauses have been built.
                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Events.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Loads internal event occurrences, sorted by start, subject and display day. In tracking
        /// mode it joins each occurrence to its calendar master to filter on the master's
        /// modification time; in today mode it filters on displayDay within the future-days window
        /// and can add a text search.
        /// </summary>
        private DataTable LoadInternalEvents()
        {
            DateTime dtNow = DateTime.Now;

            // Starts with the full field list; tracking mode replaces it with a copy that also
            // carries the joined column.
            String[] fields = InternalEvents.Fields.ALL_FIELDS;
            String sOrderBy = "startUTC ASC, subject ASC, displayDay ASC";
            List<String> listSelectionArgs = new List<String>();
            String sSelection = null;
            String sJoin = null;

            // Tracking branch. The join below links master_id to the calendar's autoid so the
            // master's modifiedHH can be selected and filtered.
            if (IsTracking)
            {
                List<String> listFields = new List<String>();

                listFields.AddRange(InternalEvents.Fields.ALL_FIELDS);

                // The column is qualified with the table name because it comes from the joined
                // calendar table.
                listFields.Add("calendar.modifiedHH");

                // we need to join with calendar since we need to know the modified hh to know when the record is updated
                sJoin = "inner join calendar on master_id=autoid";

                fields = listFields.ToArray();

                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                // Table-qualified as well, so the filter uses the master event's modifiedHH rather
                // than any column of the occurrence table.
                sSelection = "calendar.modifiedHH>=?";
                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());
            }
            else
            {
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
                // The window ends at midnight ShowFutureDays plus one days ahead and the end is
                // excluded. With ShowFutureDays 0 it covers today only; with 2 it covers today and
                // the two days after it.
                DateTime dtTomorrow = dtToday.AddDays(Prefs.Dashboard.ShowFutureDays + 1);

                // Two placeholders, filled by the two arguments added next in the same order.
                sSelection = "displayDay>=? AND displayDay<?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());
                listSelectionArgs.Add(BaseTable.ToDateTime(dtTomorrow, true).ToString());

                // Text search needs at least two characters; a single typed character leaves only
                // the date window.
                if (SearchText != null && SearchText.Length > 1)
                {
                    // Category filtering
                    String[] categoryFilter = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory)
                        && (CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;

                    // Build the selection string based on the criteria
                    List<String> selectionArgs;
                    string joins;// out
                    // BuildSearchSelection returns the search clause and hands back its arguments
                    // and any join it needs through the out parameters. The category filter is
                    // passed only when category search is limited to the selected categories and
                    // some are selected.
                    String sSelectionSearch = InternalEvents.BuildSearchSelection(Prefs.Events.SearchField, SearchText, out selectionArgs, out joins, categoryFilter);
                    // An empty search clause leaves the date window and its arguments unchanged.
                    if (!String.IsNullOrEmpty(sSelectionSearch))
                    {
                        // Add the selection to our existing selection
                        if (sSelection != null && sSelection.Length > 0)
                        {
                            // The existing clause is wrapped in parentheses before the AND, so an
                            // OR inside the search clause cannot bind with the date range. For a
                            // clause X and search S the result is "(X) AND (S)".
                            sSelection = "(" + sSelection + ") AND (";
                        }
                        else
                        {
                            sSelection = "(";
                        }

                        sSelection += sSelectionSearch + ")";
                        // Search arguments go after the two date arguments, matching the order of
                        // their placeholders in the combined text.
                        listSelectionArgs.AddRange(selectionArgs);
                        // A join needed by the search is kept; if one already exists the two are
                        // joined with a space.
                        if (!String.IsNullOrEmpty(joins))
                        {
                            if (String.IsNullOrEmpty(sJoin))
                            {
                                sJoin = joins;
                            }
                            else
                            {
                                sJoin += " " + joins;
                            }
                        }
                    }
                }
            }

            // In this method the user filter applies in both modes, after the date and search
            // clauses.
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                    "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }

            // The join argument is null unless tracking mode or the search added one.
            return App.DB.InternalEvents.GetRecords(fields, sSelection, listSelectionArgs.ToArray(), sOrderBy, sJoin);
        }

        /// <summary>
        /// Loads tasks. In tracking mode it returns every task modified since local midnight.
        /// Otherwise it builds a clause from the dashboard preferences, adds search and user
        /// filters, and returns the rows sorted by start.
        /// </summary>
        private DataTable LoadTasks()
        {
            DateTime dtNow = DateTime.Now;

            List<String> listSelectionArgs = new List<String>();

            String sSelection = "";

            // The tracking branch returns early and ignores the completed, active, past-due and
            // no-due-date preferences.
            if (IsTracking)
            {
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                sSelection = "modifiedHH>=?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Tasks.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            // Date windows below are measured from noon UTC on today's local date, the same point
            // TaskListDate gives.
            DateTime dtTaskListDate = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 12, 0, 0, 0, DateTimeKind.Utc);
            // lTodayUTC and lTomorrowUTC are exactly one day apart, so a start at or after the
            // first and before the second means due today.
            Int64 lTodayUTC = BaseTable.ToDateTime(dtTaskListDate, true);
            Int64 lTomorrowUTC = BaseTable.ToDateTime(dtTaskListDate.AddDays(1.0), true);

            String sSelectionArchived = null;

            String sSelectionActive = null; // ShowActive
            String sSelectionNoDueDate = null;
            String sSelectionPastDue = null; // ShowPastDue

            // Ordered by start and then subject. ShowCompletedAtBottom can put completed first in
            // the key below.
            String sOrderBy = "startTimestamp ASC, subject ASC";

            // Any completed setting other than None or All keeps completed tasks from a limited
            // period. None adds completed=0. All adds no completion clause.
            if ((Prefs.Dashboard.ShowCompleted != TasksPrefs.ShowCompletedOption.None) &&
                (Prefs.Dashboard.ShowCompleted != TasksPrefs.ShowCompletedOption.All))
            {
                Int64 lNegativeAmount = 0;
                Int64 lNegativeTodayAmount = 0;

                // dtStart is rebuilt from the noon-UTC value and then moved back by the chosen
                // number of days.
                DateTime dtStart = BaseTable.ToDateTime(lTodayUTC);

                // Today leaves dtStart at noon today; for example Days5 moves it to noon five days
                // earlier.
                switch (Prefs.Dashboard.ShowCompleted)
                {
                    case TasksPrefs.ShowCompletedOption.Days1:
                        dtStart = dtStart.AddDays(-1.0);
                        break;
                    case TasksPrefs.ShowCompletedOption.Days2:
                        dtStart = dtStart.AddDays(-2.0);
                        break;
                    case TasksPrefs.ShowCompletedOption.Days5:
                        dtStart = dtStart.AddDays(-5.0);
                        break;
                    case TasksPrefs.ShowCompletedOption.Days10:
                        dtStart = dtStart.AddDays(-10.0);
                        break;
                    case TasksPrefs.ShowCompletedOption.Days30:
                        dtStart = dtStart.AddDays(-30.0);
                        break;
                }

                // lNegativeAmount is the earliest start that still lets a completed task show.
                lNegativeAmount = BaseTable.ToDateTime(dtStart, true);

                // A second limit, local midnight today, for tasks with no dates; they stay visible
                // only if modified today.
                dtStart = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);
                lNegativeTodayAmount = BaseTable.ToDateTime(dtStart, true);

                // A task passes if it is not completed, or if startTimestamp or startDate2 is at
                // or after the limit, or if both dates are 0 and it was modified since local
                // midnight. With Days2, a completed task started two days ago at noon still shows;
                // a completed task with no dates shows only if changed today. The text is only
                // stored here and is joined into sSelection further down, after the None case
                // would have run.
                sSelectionArchived = "(completed=? OR ((startTimestamp >= ? OR startDate2 >= ?) OR (startTimestamp =? AND startDate2=? AND tasks.modifiedHH >= ?)))";

                // Six arguments for the six placeholders, in order: 0, the limit twice, two zeros,
                // then the midnight limit. The active and past-due arguments must come after them
                // because their clauses are joined after this one.
                listSelectionArgs.Add("0");
                listSelectionArgs.Add(lNegativeAmount.ToString());
                listSelectionArgs.Add(lNegativeAmount.ToString());
                listSelectionArgs.Add("0");
                listSelectionArgs.Add("0");
                listSelectionArgs.Add(lNegativeTodayAmount.ToString());
            }
            else if (Prefs.Dashboard.ShowCompleted == TasksPrefs.ShowCompletedOption.None)
            {
                if (sSelection.Length > 0)
                {
                    sSelection += " AND ";
                }

                // With completed set to None, only unfinished tasks pass; this clause sits first
                // in the final text and its argument is first in the list.
                sSelection += "completed=?";
                listSelectionArgs.Add("0");
            }

            // completed ASC lists unfinished tasks, with value 0, before finished ones;
            // LoadRecords also moves completed rows to the end of the merged table.
            if (Prefs.Dashboard.ShowCompletedAtBottom)
            {
                sOrderBy = "completed ASC, " + sOrderBy;
            }

            // Active window: which dated tasks from today on are shown. The matching clause is
            // only stored here and joined later with the past-due and no-due-date clauses by OR.
            switch (App.Prefs.Dashboard.ShowActive)
            {
                case TasksPrefs.ShowActiveOption.Next7Days:
                case TasksPrefs.ShowActiveOption.Next30Days:
                case TasksPrefs.ShowActiveOption.Next90Days:
                case TasksPrefs.ShowActiveOption.Next3Days:
                    {
                        // Next7Days keeps the default of 7; the other cases change it. For example
                        // Next30Days gives a window from noon today to noon thirty days later.
                        Int32 days = 7;
                        if (App.Prefs.Dashboard.ShowActive == TasksPrefs.ShowActiveOption.Next30Days)
                        {
                            days = 30;
                        }
                        else if (App.Prefs.Dashboard.ShowActive == TasksPrefs.ShowActiveOption.Next90Days)
                        {
                            days = 90;
                        }
                        else if (App.Prefs.Dashboard.ShowActive == TasksPrefs.ShowActiveOption.Next3Days)
                        {
                            days = 3;
                        }

                        // Both ends of the window are inclusive, and a task due exactly at the end
                        // point is shown.
                        DateTime dtStart = BaseTable.ToDateTime(lTodayUTC);
                        dtStart = dtStart.AddDays(days);

                        Int64 lNext7Days = BaseTable.ToDateTime(dtStart, true);

                        sSelectionActive = "((startTimestamp >= ? AND startTimestamp <= ?))";

                        listSelectionArgs.Add(lTodayUTC.ToString());
                        listSelectionArgs.Add(lNext7Days.ToString());
                    }
                    break;
                // Today: tasks due from noon today up to but not including noon tomorrow, plus
                // tasks whose startDate2 is set, is not later than today, and whose start is today
                // or later.
                case TasksPrefs.ShowActiveOption.Today:
                    {
                        sSelectionActive = "(";
                        sSelectionActive += "(startTimestamp >= ? AND startTimestamp < ?) OR ";

                        // startDate2 must be greater than 0, so tasks without that date never
                        // match this second part.
                        sSelectionActive += "(startDate2 > ? AND startDate2 <= ? AND startTimestamp >= ?)";
                        sSelectionActive += ")";

                        // Five arguments for the five placeholders of the Today clause, in their
                        // order: today, tomorrow, 0, today, today.
                        listSelectionArgs.Add(lTodayUTC.ToString());
                        listSelectionArgs.Add(lTomorrowUTC.ToString());

                        listSelectionArgs.Add("0");
                        listSelectionArgs.Add(lTodayUTC.ToString());
                        listSelectionArgs.Add(lTodayUTC.ToString());
                    }
                    break;
                // All: every task due at noon today or later, with no upper limit.
                case TasksPrefs.ShowActiveOption.All:
                    sSelectionActive = "startTimestamp >= ?";
                    listSelectionArgs.Add(lTodayUTC.ToString());
                    break;
            }

            // Past-due window: dated tasks before today. Like the active clause it is stored and
            // then joined by OR.
            switch (App.Prefs.Dashboard.ShowPastDue)
            {
                case TasksPrefs.ShowPastDueOption.Past7Days:
                case TasksPrefs.ShowPastDueOption.Past1Day:
                case TasksPrefs.ShowPastDueOption.Past2Days:
                case TasksPrefs.ShowPastDueOption.Past30Days:
                    {
                        // The default of 7 is also set again by its own case; for example
                        // Past2Days yields noon two days ago through noon today, both ends
                        // included.
                        Int32 days = 7;
                        switch (App.Prefs.Dashboard.ShowPastDue)
                        {
                            case TasksPrefs.ShowPastDueOption.Past1Day:
                                days = 1;
                                break;
                            case TasksPrefs.ShowPastDueOption.Past2Days:
                                days = 2;
                                break;
                            case TasksPrefs.ShowPastDueOption.Past7Days:
                                days = 7;
                                break;
                            case TasksPrefs.ShowPastDueOption.Past30Days:
                                days = 30;
                                break;
                        }

                        DateTime dtStart = BaseTable.ToDateTime(lTodayUTC);
                        dtStart = dtStart.AddDays(-days);

                        Int64 lPast7Days = BaseTable.ToDateTime(dtStart, true);

                        sSelectionPastDue = "((startTimestamp >= ? AND startTimestamp <= ?))";

                        listSelectionArgs.Add(lPast7Days.ToString());
                        listSelectionArgs.Add(lTodayUTC.ToString());
                    }
                    break;
                // None still adds a clause: tasks due today, from noon today up to but not
                // including noon tomorrow. With the active window also on Today, this repeats part
                // of it.
                case TasksPrefs.ShowPastDueOption.None:
                    {
                        sSelectionPastDue = "startTimestamp >= ? AND startTimestamp < ?";

                        listSelectionArgs.Add(lTodayUTC.ToString());
                        listSelectionArgs.Add(lTomorrowUTC.ToString());
                    }
                    break;
                // All: every task due up to noon today. The start must be greater than 0, so tasks
                // without a due date do not match here.
                case TasksPrefs.ShowPastDueOption.All:
                    sSelectionPastDue = "startTimestamp <= ? AND startTimestamp > ?";

                    listSelectionArgs.Add(lTodayUTC.ToString());
                    listSelectionArgs.Add("0");
                    break;
            }

            // Undated tasks are those with startTimestamp 0; the clause joins the union below, so
            // they show alongside the dated windows.
            if (App.Prefs.Dashboard.ShowNoDueDate)
            {
                sSelectionNoDueDate = "startTimestamp=?";

                listSelectionArgs.Add("0");
            }

            // The completed clause is added to the selection first, in parentheses, matching the
            // arguments that were queued first.
            if (sSelectionArchived != null && sSelectionArchived.Length > 0)
            {
                if (sSelection.Length > 0)
                {
                    sSelection += " AND ";
                }
                else
                {
                    sSelection = "";
                }

                sSelection += "(" + sSelectionArchived + ")";
            }

            // Active, past-due and no-due-date clauses are joined by OR, so a task shows if it
            // fits any of them. With all three set the text is "(A) OR (P) OR (N)".
            String sSelectionUnion = null;

            if (sSelectionActive != null && sSelectionActive.Length > 0)
            {
                sSelectionUnion = sSelectionActive;
            }

            if (sSelectionPastDue != null && sSelectionPastDue.Length > 0)
            {
                if (sSelectionUnion != null && sSelectionUnion.Length > 0)
                {
                    sSelectionUnion = "(" + sSelectionUnion + ") OR (" + sSelectionPastDue + ")";
                }
                else
                {
                    sSelectionUnion = sSelectionPastDue;
                }
            }

            if (sSelectionNoDueDate != null && sSelectionNoDueDate.Length > 0)
            {
                if (sSelectionUnion != null && sSelectionUnion.Length > 0)
                {
                    sSelectionUnion += " OR (" + sSelectionNoDueDate + ")";
                }
                else
                {
                    sSelectionUnion = sSelectionNoDueDate;
                }
            }

            // The whole OR group is wrapped and joined to the completed clause with AND. For
            // example, with completed None: "completed=? AND ((A) OR (P))".
            if (sSelectionUnion != null && sSelectionUnion.Length > 0)
            {
                if (sSelection.Length > 0)
                {
                    sSelection += " AND ";
                }
                else
                {
                    sSelection = "";
                }

                sSelection += "(" + sSelectionUnion + ")";
            }

            // Search again needs at least two characters. The existing clause is wrapped before
            // the AND so the OR groups inside it stay separate from the search terms.
            if (SearchText != null && SearchText.Length > 1)
            {
                // Category filtering
                String[] categoryFilter = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory)
                    && (CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;

                // Build the selection string based on the criteria
                String sSelectionSearch = Tasks.BuildSearchSelection(Prefs.Tasks.SearchField, SearchText, out List<String> selectionArgsSearch, categoryFilter);
                // An empty search clause leaves the selection and arguments unchanged.
                if (!String.IsNullOrEmpty(sSelectionSearch))
                {
                    // Add the selection to our existing selection
                    if (sSelection != null && sSelection.Length > 0)
                    {
                        sSelection = "(" + sSelection + ") AND (";
                    }
                    else
                    {
                        sSelection = "(";
                    }

                    sSelection += sSelectionSearch + ")";
                    // Search arguments follow all earlier arguments, matching their placeholders
                    // at the end of the text.
                    listSelectionArgs.AddRange(selectionArgsSearch);
                }
            }

            // The user filter is added last, so its arguments are last as well.
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                    "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
            }

            // An empty sSelection here means no clause was built, and the task table is queried
            // with no condition.
            return App.DB.Tasks.GetRecords(sSelection, listSelectionArgs.ToArray(), sOrderBy);
        }

        /// <summary>
        /// Loads contacts by a list of real ids; LoadRecords calls it only with a non-empty list.
        /// </summary>
        private DataTable LoadContacts(List<Int64> listIds)
        {
            return App.DB.Contacts.GetRecords(listIds);
        }

        /// <summary>
        /// Tracking-only contact loader; the filter is modifiedHH at or after local midnight, plus
        /// the user filter when multi-user is on.
        /// </summary>
        private DataTable LoadContacts()
        {
            DateTime dtNow = DateTime.Now;
            if (IsTracking)
            {
                List<String> listSelectionArgs = new List<String>();
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                String sSelection = "modifiedHH>=?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Contacts.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            // Outside tracking there is nothing to load; LoadRecords uses the id-list overload in
            // that mode.
            return null;
        }

        /// <summary>
        /// Memos, histories, expenses and deals below follow the same pattern as the tracking
        /// contact loader: modified since local midnight, user filter when multi-user is on, null
        /// outside tracking.
        /// </summary>
        private DataTable LoadMemos()
        {
            DateTime dtNow = DateTime.Now;
            if (IsTracking)
            {
                List<String> listSelectionArgs = new List<String>();
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                String sSelection = "modifiedHH>=?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Memos.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            return null;
        }

        private DataTable LoadHistories()
        {
            DateTime dtNow = DateTime.Now;
            if (IsTracking)
            {
                List<String> listSelectionArgs = new List<String>();
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                String sSelection = "modifiedHH>=?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Histories.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            return null;
        }

        private DataTable LoadExpenses()
        {
            DateTime dtNow = DateTime.Now;
            if (IsTracking)
            {
                List<String> listSelectionArgs = new List<String>();
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                String sSelection = "modifiedHH>=?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Expenses.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            return null;
        }

        private DataTable LoadDeals()
        {
            DateTime dtNow = DateTime.Now;
            if (IsTracking)
            {
                List<String> listSelectionArgs = new List<String>();
                DateTime dtToday = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, 0, DateTimeKind.Local);

                String sSelection = "modifiedHH>=?";

                listSelectionArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());

                if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                {
                    Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID,
                        "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
                }

                return App.DB.Deals.GetRecords(sSelection, listSelectionArgs.ToArray());
            }

            return null;
        }
        #endregion

        /// <summary>
        /// The display text is the row's name column; an unknown id gives an empty string.
        /// </summary>
        override protected String GetRecordDisplayString(Int64 lID)
        {
            DataRow row = GetRecordRowByID(lID);
            if (row != null)
            {
                return row[PARAMETER_NAME] as string;
            }
           
            return "";
        }

        /// <summary>
        /// Both mouse handlers forward to the base list page, which handles double-click opening
        /// and selection on press.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Base_ListViewItem_MouseDoubleClick(sender, e);
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// The category button belongs to a list item; the row is found from the button's data. An
        /// id of 0 or a missing row does nothing, otherwise OnListItemCategory gets the current
        /// multiCategory text.
        /// </summary>
        private void ButtonListItemCategory_Click(object sender, RoutedEventArgs e)
        {
            Int64 lRecordID = GetIDFromListItemControl((FrameworkElement)sender);
            DataRow row = GetRowFromListItemControl((FrameworkElement)sender);

            if (lRecordID != 0 && row != null)
            {
                OnListItemCategory(lRecordID, row[CategoryField] as string);
            }
        }

        /// <summary>
        /// Toggles completion of a task row from its checkbox, asking for a completion dialog first
        /// when that preference is set and the task is being completed. After the database write it
        /// remembers the list position, may drop the row at once, and reloads.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // WPF has already toggled the checkbox when Click fires, so for a read-only user the
            // line below flips it back before the permission prompt.
            if (IsUserReadOnly)
            {
                ((CheckBox)sender).IsChecked = !((CheckBox)sender).IsChecked;

                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            // lRecordID is the merged _id used for the local table and list position; lTaskID
            // below is the real task id used for the database.
            Int64 lRecordID = GetIDFromListItemControl((CheckBox)sender);

            DataRow row = GetRowFromListItemControl((FrameworkElement)sender);
            Int64 lTaskID = (Int64)row["actualid"];

            // Rows whose actualid is 0 or less are left alone, apart from marking the event
            // handled.
            if (lTaskID > 0)
            {
                // Complete task
                Boolean bChecked = (Int64)row["completed"] == 1;
                // The new state is the opposite of the stored completed value; a row with
                // completed 0 becomes complete.
                bChecked = !bChecked;

                // Check the completion dialog preference
                if (!bChecked || !Prefs.Histories.UseCompletionDialog || HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Task, lTaskID))
                {
                    // The dialog runs only when completing and the preference is set;
                    // un-completing never shows it, and a dialog that returns false leaves the
                    // task unchanged. SkipNextRefresh comes before the write, and RefreshList
                    // below reloads the list.
                    SkipNextRefresh();
                    App.DB.CompleteTask(lTaskID, bChecked);
                    OnRecordChanged(BaseTable.RecordType.Task, lTaskID);
                }

                // Clears the last remembered record id of the task list preferences.
                Prefs.Tasks.ListLastRecordID = 0;

                // The list comes back either at the same scroll offset or at the same item index,
                // depending on UseScrollPositionForList.
                if (UseScrollPositionForList)
                {
                    SelectPositionOnRefresh = ListControl.GetScrollVerticalOffset();
                }
                else
                {
                    SelectIndexOnRefresh = GetIndexFromListItemControl((CheckBox)sender, ListControl);
                }

                // When the task list preference hides completed tasks, the row is removed from the
                // local table at once instead of waiting for the reload.
                if (Prefs.Tasks.ShowCompleted == TasksPrefs.ShowCompletedOption.None)
                {
                    RemoveRecordFromRecordTable(lRecordID);
                }

                RefreshList();
            }

            // Marks the click handled so it does not reach the list item as well.
            e.Handled = true;
        }

        /// <summary>
        /// Steps the priority of a task row. Numeric styles use TaskListPage.GetNextPriority with
        /// the task's current and previous values. The alpha style moves to the next entry of the
        /// sorted priority-string list, wrapping to the first. The new value goes to the database
        /// and into the local row, so the list need not reload.
        /// </summary>
        private void ButtonPriority_Click(object sender, RoutedEventArgs e)
        {
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Int64 lRecordID = GetIDFromListItemControl((FrameworkElement)sender);

            DataRow row = GetRowFromListItemControl((FrameworkElement)sender);

            // The priority belongs to the source task, so its real id is used for the database and
            // the dictionary key.
            Int64 lTaskID = (Int64)row["actualid"];
            Int64 lPriority = 0;
            Int64 lCurrentPriority = 0;
            Int64 lPreviousPriority = 0;

            Dictionary<String, object> values = new Dictionary<String, object>();

            if (row != null)
            {
                // The change is written directly to the local row through
                // UpdateRecordInRecordTable, and SkipNextRefresh is called first.
                SkipNextRefresh();

                // Any style other than Alpha stores a numeric priority column; Alpha stores text
                // in priorityString.
                if (App.Prefs.Tasks.PriorityStyle != TasksPrefs.PriorityStyleOption.Alpha)
                {
                    lCurrentPriority = (Int64)row["priority"];
                    lPreviousPriority = lCurrentPriority;

                    // On the first click on a task, the previous priority equals the current one;
                    // later clicks use the value stored by the previous click.
                    if (DictionaryPriorityIDToPreviousPriority.ContainsKey(lTaskID))
                    {
                        lPreviousPriority = DictionaryPriorityIDToPreviousPriority[lTaskID];
                    }

                    // The previous value is passed so GetNextPriority can decide the next value
                    // from both.
                    lPriority = TaskListPage.GetNextPriority(lCurrentPriority, lPreviousPriority);

                    // Stores the value before this click, to be read on the next click on the same
                    // task.
                    DictionaryPriorityIDToPreviousPriority[lTaskID] = lCurrentPriority; // update the old priority

                    values.Add("priority", lPriority);
                    values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));

                    App.DB.Tasks.UpdateRecord(lTaskID, values);
                    OnRecordChanged(BaseTable.RecordType.Task, lTaskID);

                    // The same values dictionary, priority plus modifiedHH, patches the row in the
                    // merged table.
                    UpdateRecordInRecordTable(lRecordID, values);
                }
                else
                {
                    // The sorted priority-string list is loaded on the first alpha click, and
                    // loaded again while it is empty.
                    if (ListPriorityFranklinCovey == null || ListPriorityFranklinCovey.Count == 0)
                    {
                        ListPriorityFranklinCovey = App.DB.PriorityStrings.GetSortedPriorityList();
                    }

                    if (ListPriorityFranklinCovey != null && ListPriorityFranklinCovey.Count > 0)
                    {
                        String sCurrentPriority = row["priorityString"] as string;

                        // An unset or blank current priority keeps index -1, so the increment
                        // below selects the first entry; a text not in the list gives -1 from
                        // IndexOf with the same result.
                        int index = -1;
                        if (String.IsNullOrWhiteSpace(sCurrentPriority) == false)
                        {
                            index = ListPriorityFranklinCovey.IndexOf(sCurrentPriority);
                        }

                        index++;

                        // Past the last entry the index wraps to 0. For example with entries A1,
                        // A2, B1: A2 becomes B1, and B1 becomes A1.
                        if (index >= ListPriorityFranklinCovey.Count)
                        {
                            index = 0;
                        }

                        values.Add("priorityString", ListPriorityFranklinCovey[index]);
                        values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));

                        App.DB.Tasks.UpdateRecord(lTaskID, values);
                        OnRecordChanged(BaseTable.RecordType.Task, lTaskID);

                        UpdateRecordInRecordTable(lRecordID, values);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Opens the edit page for the row's own type. When ShowViewDialog set ViewRecordType, the
        /// given ids are used as they are, which fits the real ids ShowViewDialog passed to the
        /// view. Otherwise the merged _id is resolved to its type and real ids. ViewRecordType is
        /// reset before the base call.
        /// </summary>
        override protected void OnEditRecord(Int64 lID, Int64 lID2, Uri uriEditPage, PageParameters parametersExtra, String sTitle = "")
        {
            BaseTable.RecordType recordType = ViewRecordType;

            // GetRecordInfo replaces lID and lID2 with the row's actualid and actualid2; a missing
            // row leaves the type Unknown and both ids 0.
            if (recordType == BaseTable.RecordType.Unknown)
            {
                GetRecordInfo(lID, out recordType, out lID, out lID2);
            }

            if (recordType != BaseTable.RecordType.Unknown)
            {
                // An event needs an occurrence id; when none is known the first internal event of
                // the master is looked up.
                if (recordType == BaseTable.RecordType.Event && lID2 == 0)
                {
                    lID2 = App.DB.GetFirstInternalEventID(lID, true);
                }

                // Each type sets its own edit page and window title; invited events and original
                // instances open the view page instead of an editor.
                switch (recordType)
                {
                    case BaseTable.RecordType.Contact:
                        uriEditPage = ContactEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaContacts");
                        break;
                    case BaseTable.RecordType.Event:
                        uriEditPage = EventEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaCalendar");
                        break;
                    case BaseTable.RecordType.EventInvited:
                    case BaseTable.RecordType.EventOriginalInstance:
                        uriEditPage = EventViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaCalendar");
                        break;
                    case BaseTable.RecordType.Task:
                        uriEditPage = TaskEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaTasks");
                        break;
                    case BaseTable.RecordType.Memo:
                        uriEditPage = MemoPages.MemoEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaMemos");
                        break;
                    case BaseTable.RecordType.History:
                        uriEditPage = HistoryPages.HistoryEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaHistory");
                        break;
                    case BaseTable.RecordType.Expense:
                        uriEditPage = ExpensePages.ExpenseEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaExpense");
                        break;
                    case BaseTable.RecordType.Deal:
                        uriEditPage = DealPages.DealEditPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaDeals");
                        break;
                    // An unsupported type is logged and the incoming uriEditPage and title are
                    // passed on unchanged.
                    default:
                        Log.e(TAG, "OnEditRecord(" + recordType + ") failed, unsupported record type");
                        break;
                }
            }

            // Cleared before navigating so a later edit from the list resolves its row again.
            ViewRecordType = Database.BaseTable.RecordType.Unknown;

            base.OnEditRecord(lID, lID2, uriEditPage, parametersExtra, sTitle);
        }

        /// <summary>
        /// Opens the view page for the row's type with real ids, and records the type in
        /// ViewRecordType for an edit started from that view. A missing row leaves the arguments as
        /// given.
        /// </summary>
        override protected void ShowViewDialog(Uri uri, Int64 lID, Int64 lID2 = 0, String sTitle = "")
        {
            DataRow row = GetRecordRowByID(lID);

            // The row's record type, actualid and actualid2 replace the merged id before the view
            // opens.
            if (row != null)
            {
                BaseTable.RecordType recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                // From here on lID and lID2 are the source table's ids, not the merged _id.
                lID = (Int64)row["actualid"];
                lID2 = (Int64)row["actualid2"];

                if (recordType == BaseTable.RecordType.Event && lID2 == 0)
                {
                    lID2 = App.DB.GetFirstInternalEventID(lID, true);
                }

                // Set before the base call, so the type is known if the user moves from the view
                // to edit it.
                ViewRecordType = recordType;

                switch (recordType)
                {
                    case BaseTable.RecordType.Contact:
                        uri = ContactViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaContacts");
                        break;
                    case BaseTable.RecordType.Event:
                    case BaseTable.RecordType.EventInvited:
                    case BaseTable.RecordType.EventOriginalInstance:
                        uri = EventViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaCalendar");
                        break;
                    case BaseTable.RecordType.Task:
                        uri = TaskViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaTasks");
                        break;
                    case BaseTable.RecordType.Memo:
                        uri = MemoPages.MemoViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaMemos");
                        break;
                    case BaseTable.RecordType.History:
                        uri = HistoryPages.HistoryViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaHistory");
                        break;
                    case BaseTable.RecordType.Expense:
                        uri = ExpensePages.ExpenseViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaExpense");
                        break;
                    case BaseTable.RecordType.Deal:
                        uri = DealPages.DealViewPage.NAVIGATE_URI;
                        sTitle = App.GetString("DejaDeals");
                        break;
                    default:
                        Log.e(TAG, "ShowViewDialog(" + recordType + ") failed, unsupported record type");
                        break;
                }
            }

            base.ShowViewDialog(uri, lID, lID2, sTitle);

            // A modal view dialog has closed by now, edited or not, so a later edit from the list
            // looks up its row again.
            if (!IsFloating)
            {
                ViewRecordType = BaseTable.RecordType.Unknown;
            }
        }

        /// <summary>
        /// After the base class updates, the chosen categories are written to the source record of
        /// the row. The type decides the table and column names. Events also update all their
        /// internal occurrences with the new categories and the color of the first category.
        /// </summary>
        override protected void UpdateCategory(Int64 lRecordID, String sCategoryList)
        {
            // The base update runs first; the row is then looked up by its merged id to find the
            // source table.
            base.UpdateCategory(lRecordID, sCategoryList);

            if (lRecordID != 0)
            {
                DataRow row = GetRecordRowByID(lRecordID);

                if (row != null)
                {
                    BaseTable.RecordType recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                    Int64 actualID = (Int64)row["actualid"];
                    Int64 actualID2 = (Int64)row["actualid2"];

                    Dictionary<String, object> values = new Dictionary<String, object>();

                    // Category lists are separated by semicolons, both in the new value and in
                    // GetCategories.
                    List<String> listNewCategories = BaseTable.ToList(sCategoryList, ';');

                    // IsCategoryPrivate compares the row's old and new category lists; when it
                    // returns true, each branch writes private=1 to the record.
                    Boolean privateRestore = IsCategoryPrivate(BaseTable.ToList(GetCategories(lRecordID),';'), listNewCategories);

                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            {
                                // multiCategory gets the normalized whole list and clxcategory its
                                // first entry; for example "Work;Home" puts "Work" in clxcategory.
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Contacts.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Event:
                            {
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Events.UpdateRecord(actualID, values);

                                // The page's category manager is used when present; otherwise a
                                // new one is made to read the color of the first category.
                                CategoryManager categoryManager = CategoryList == null ? new CategoryManager() : CategoryList;
                                Color colorCategory = categoryManager.GetColor(BaseTable.FirstInList(sCategoryList));

                                // Occurrence rows use internal_modifiedHH for their own
                                // modification time.
                                Dictionary<String, object> valuesInternalEvent = new Dictionary<String, object>();
                                valuesInternalEvent["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                valuesInternalEvent["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                valuesInternalEvent["internal_modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                valuesInternalEvent["colorInt"] = Database.Categories.ToColorInt(colorCategory);
                                // Every occurrence whose master_id is the event's id gets the new
                                // values, so each displayed instance shows the new category and
                                // color.
                                App.DB.InternalEvents.UpdateRecords("master_id=?",
                                    new String[] { actualID.ToString() }, valuesInternalEvent);
                            }
                            break;

                        case BaseTable.RecordType.Task:
                            {
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Tasks.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Memo:
                            {
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Memos.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.History:
                            {
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                // History records keep the first category in a column named
                                // category instead of clxcategory.
                                values["category"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Histories.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Expense:
                            {
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Expenses.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Deal:
                            {
                                values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                                values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                if (privateRestore)
                                {
                                    values["private"] = 1L;
                                }

                                App.DB.Deals.UpdateRecord(actualID, values);
                            }
                            break;
                        default:
                            Log.e(TAG, "UpdateCategory(" + recordType + ") failed, unsupported record type");
                            break;
                    }

                    // OnRecordChanged receives the source type and real id.
                    OnRecordChanged(recordType, actualID);
                }
            }
        }

        /// <summary>
        /// Returns the row's multiCategory text; a missing row gives an empty string.
        /// </summary>
        override protected String GetCategories(Int64 lRecordID)
        {
            DataRow row = GetRecordRowByID(lRecordID);

            if (row != null)
            {
                return row[MultiCategoryField] as string;
            }

            return "";
        }

        /// <summary>
        /// In today mode the generic add button is replaced by follow-up event and task buttons,
        /// and the task filters and future-days choice are added. In tracking mode everything from
        /// the base class is cleared except the user filter, if present.
        /// </summary>
        override protected void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);

            if (IsTracking == false)
            {
                topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_ADD);
                topBarHelper.Remove(TopBarHelper.TOPBAR_ID_ADD);

                // Replaces the removed generic add; OnTopBarOption maps these two ids to AddEvent
                // and AddTask.
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_EVENT);
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_TASK);
                // Each combo is created with the current dashboard preference selected, and the
                // active and completed combos also carry the no-due-date and completed-at-bottom
                // flags.
                topBarHelper.AddShowActive(GetShowTasksActiveOptions(), (Int32)App.Prefs.Dashboard.ShowActive,
                    (Boolean)App.Prefs.Dashboard.ShowNoDueDate, (BitmapImage)FindResource("ImageShowActive"));
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_PAST_DUE, GetShowTasksPastDueOptions(), (Int64)(Int32)App.Prefs.Dashboard.ShowPastDue,
                    (BitmapImage)FindResource("ImageShowPastDue"));
                topBarHelper.AddShowCompleted(GetShowCompletedOptions(), (Int32)App.Prefs.Dashboard.ShowCompleted, (Boolean)App.Prefs.Dashboard.ShowCompletedAtBottom,
                    (BitmapImage)FindResource("ImageShowCompleted"));
                // The future-days combo offers the values of GetShowEventsFutureDays with the
                // current ShowFutureDays selected.
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_FUTURE_DAYS, GetShowEventsFutureDays(), (Int64)App.Prefs.Dashboard.ShowFutureDays,
                    (BitmapImage)FindResource("ImageShowActive"));

                Controls.TopBarOption option = null;

                // The base helper adds these options with generic names; the dashboard relabels
                // them as task settings because they affect only tasks.
                option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_PAST_DUE);
                if (option != null)
                {
                    option.Name = App.GetString("ShowTasksPastDue");
                }

                option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_ACTIVE);
                if (option != null)
                {
                    option.Name = App.GetString("ShowTasksActive");
                }

                // The rollover option is added only when Product.DPCVersion is 2 or higher.
                if (Product.DPCVersion >= 2)
                {
                    topBarHelper.Add(TopBarHelper.TOPBAR_ID_ROLLOVER_TASKS);
                }
            }
            else
            {
                // Read before Clear, since Clear removes it as well; it is then added back alone.
                Controls.TopBarOption optionUserFilter = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_USER_FILTER);

                topBarHelper.Clear();

                if (optionUserFilter != null)
                {
                    topBarHelper.Add(optionUserFilter);
                }
            }
        }

        /// <summary>
        /// Adds a follow-up event or task, or rolls tasks over, after the base class has handled
        /// its own options.
        /// </summary>
        override protected void OnTopBarOption(Controls.TopBarOption item)
        {
            base.OnTopBarOption(item);

            if (item != null)
            {
                switch (item.ID)
                {
                    case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_EVENT:
                        AddEvent();
                        break;
                    case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_TASK:
                        AddTask();
                        break;
                    case TopBarHelper.TOPBAR_ID_ROLLOVER_TASKS:
                        OnRolloverTasks();
                        break;
                }
            }
        }

        /// <summary>
        /// Each combo change writes one dashboard preference and reloads the list. The active and
        /// completed combos also hold checkable extra entries, told apart by their special ids; all
        /// other selected ids are cast back to the enum that built the option.
        /// </summary>
        override protected void OnTopBarOptionChanged(Controls.TopBarComboOption item)
        {
            base.OnTopBarOptionChanged(item);

            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_SHOW_ACTIVE:
                    // The no-due-date entry is a checkbox within the active combo; its checked
                    // state is passed instead of an enum value.
                    if (item.SelectedID == TopBarHelper.TOPBAR_COMBO_ID_NO_DUE_DATE)
                    {
                        OnNoDueDate(item.SelectedOption.IsChecked);
                    }
                    else
                    {
                        OnShowActive((TasksPrefs.ShowActiveOption)item.SelectedID);
                    }
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_PAST_DUE:
                    OnShowPastDue((TasksPrefs.ShowPastDueOption)item.SelectedID);
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_COMPLETED:
                    // The completed-at-bottom entry is a checkbox within the completed combo,
                    // handled the same way.
                    if (item.SelectedID == TopBarHelper.TOPBAR_COMBO_ID_COMPLETED_AT_BOTTOM)
                    {
                        OnShowCompletedAtBottom(item.SelectedOption.IsChecked);
                    }
                    else
                    {
                        OnShowCompleted((TasksPrefs.ShowCompletedOption)item.SelectedID);
                    }
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_FUTURE_DAYS:
                    OnShowFutureDays(item.SelectedID);
                    break;
            }
        }

        /// <summary>
        /// Each Add method records the type in AddRecordType before AddRecord, so
        /// GetAddRecordParameters adds the right defaults.
        /// </summary>
        protected void AddContact()
        {
            Log.d(TAG, "AddContact()");

            AddRecordType = BaseTable.RecordType.Contact;

            AddRecord(ContactEditPage.NAVIGATE_URI, App.GetString("DejaContacts"));
        }

        /// <summary>
        /// Used by the follow-up event button and by OnAddRecord when an event row is selected; new
        /// events can take the current category filter.
        /// </summary>
        protected void AddEvent()
        {
            Log.d(TAG, "AddEvent()");

            AddRecordType = BaseTable.RecordType.Event;

            AddRecord(EventEditPage.NAVIGATE_URI, App.GetString("DejaCalendar"));
        }

        protected void AddTask()
        {
            Log.d(TAG, "AddTask()");

            AddRecordType = BaseTable.RecordType.Task;

            AddRecord(TaskEditPage.NAVIGATE_URI, App.GetString("DejaTasks"));
        }

        protected void AddMemo()
        {
            Log.d(TAG, "AddTask()");

            AddRecordType = BaseTable.RecordType.Memo;

            AddRecord(MemoPages.MemoEditPage.NAVIGATE_URI, App.GetString("DejaMemos"));
        }
        protected void AddHistory()
        {
            Log.d(TAG, "AddHistory()");

            AddRecordType = BaseTable.RecordType.History;

            AddRecord(HistoryPages.HistoryEditPage.NAVIGATE_URI, App.GetString("DejaHistory"));
        }

        protected void AddExpense()
        {
            Log.d(TAG, "AddExpense()");

            AddRecordType = BaseTable.RecordType.Expense;

            AddRecord(ExpensePages.ExpenseEditPage.NAVIGATE_URI, App.GetString("DejaExpense"));
        }

        protected void AddDeal()
        {
            Log.d(TAG, "AddDeal()");

            AddRecordType = BaseTable.RecordType.Deal;

            AddRecord(DealPages.DealEditPage.NAVIGATE_URI, App.GetString("DejaDeals"));
        }

        /// <summary>
        /// Opens an event editor pre-linked to the contact. The selected merged id is resolved
        /// first, and nothing happens unless the row is a contact.
        /// </summary>
        protected void AddEventForContact(Int64 lRecordID)
        {
            Log.d(TAG, "AddEventForContact()");
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            // lID becomes the contact's real id; lID2 is not needed for contacts.
            GetRecordInfo(lRecordID, out recordType, out lID, out lID2);

            if (recordType == BaseTable.RecordType.Contact)
            {
                EventEditPage.ShowAddWithContact(ParentWindow, lID, null);
            }
        }

        protected void AddTaskForContact(Int64 lRecordID)
        {
            Log.d(TAG, "AddTaskForContact()");
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            GetRecordInfo(lRecordID, out recordType, out lID, out lID2);

            if (recordType == BaseTable.RecordType.Contact)
            {
                // A new task, id 0, with the contact linked through PARAMETER_LINKED_CONTACT_ID.
                PageParameters parameters = new PageParameters();
                parameters[PARAMETER_LINKED_CONTACT_ID] = lID;
                TaskEditPage.Show(ParentWindow, 0, parameters);
            }
        }

        protected void AddHistoryForContact(Int64 lRecordID)
        {
            Log.d(TAG, "AddHistoryForContact()");
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            GetRecordInfo(lRecordID, out recordType, out lID, out lID2);

            if (recordType == BaseTable.RecordType.Contact)
            {
                HistoryPages.HistoryEditPage.ShowAddWithContact(ParentWindow, lID, null);
            }
        }

        /// <summary>
        /// A call is an event opened with the contact linked and PARAMETER_IS_CALL set to 1.
        /// </summary>
        protected void AddCallForContact(Int64 lRecordID)
        {
            Log.d(TAG, "AddCallForContact()");
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            GetRecordInfo(lRecordID, out recordType, out lID, out lID2);

            if (recordType == BaseTable.RecordType.Contact)
            {
                PageParameters parameters = new PageParameters();
                parameters.Add(PARAMETER_LINKED_CONTACT_ID, lID);
                parameters.Add(PARAMETER_IS_CALL, 1L);

                EventEditPage.ShowAddWithContact(ParentWindow, lID, parameters);
            }
        }

        /// <summary>
        /// Adds defaults for a new record depending on AddRecordType. Events may get the category
        /// filter as categories. Tasks always get TaskListDate as due time and may get the category
        /// filter too.
        /// </summary>
        override protected PageParameters GetAddRecordParameters()
        {
            PageParameters parameters = base.GetAddRecordParameters();
            // A null result from the base class is replaced by an empty set so the cases below can
            // add to it.
            if (parameters == null)
            {
                parameters = new PageParameters();
            }

            switch (AddRecordType)
            {
                case BaseTable.RecordType.Event:
                    // The category filter is copied only when some categories are selected and the
                    // type has no default category of its own.
                    if (CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Events.DefaultCategory == "")
                    {
                        List<String> listCategories = new List<String>(CategoryFilterList);
                        if (listCategories != null && listCategories.Count > 0)
                        {
                            // "-" is removed from the copied list before the categories are
                            // stored; List.Remove takes out only its first occurrence. For example
                            // a filter of "-" and "Work" passes "Work".
                            listCategories.Remove("-");
                        }
                        parameters[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
                    }
                    break;
                case BaseTable.RecordType.Task:
                    // New tasks default to today's noon-UTC point, so they fall into the Today
                    // active window.
                    parameters.Add(PARAMETER_DUETIME, BaseTable.ToDateTime(TaskListDate, true));

                    if (CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Tasks.DefaultCategory == "")
                    {
                        List<String> listCategories = new List<String>(CategoryFilterList);
                        if (listCategories != null && listCategories.Count > 0)
                        {
                            listCategories.Remove("-");
                        }
                        parameters[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
                    }
                    break;
            }

            return parameters;
        }

        /// <summary>
        /// Reloads the list after making sure today's internal event occurrences exist. The list is
        /// updated in the callback once BuildInternalEvents finishes, so the order of the two steps
        /// matters.
        /// </summary>
        override public void RefreshList()
        {
            // SkipNextRefresh is called before the rebuild, and the callback below refreshes the
            // list's item source.
            SkipNextRefresh();

            // Occurrences are built for one day, from local midnight today to local midnight
            // tomorrow.
            BuildInternalEvents(EventListDate, EventListDate.AddDays(1), (bResult, bAdded) =>
            {
                UpdateListControlItemSource();
            });
        }

        /// <summary>
        /// Each option's id is the enum value as Int64; OnTopBarOptionChanged casts SelectedID back
        /// to the same enum, so the list and the enum must stay in step.
        /// </summary>
        internal static List<Options.BaseOption<Int64>> GetShowTasksActiveOptions()
        {
            return new List<Options.BaseOption<Int64>>
            {
                new Options.BaseOption<Int64>(App.GetString("Today"), (Int64)TasksPrefs.ShowActiveOption.Today),
                new Options.BaseOption<Int64>(App.GetString("Days3"), (Int64)TasksPrefs.ShowActiveOption.Next3Days),
                new Options.BaseOption<Int64>(App.GetString("Days7"), (Int64)TasksPrefs.ShowActiveOption.Next7Days),
                new Options.BaseOption<Int64>(App.GetString("Days30"), (Int64)TasksPrefs.ShowActiveOption.Next30Days),
                new Options.BaseOption<Int64>(App.GetString("Days90"), (Int64)TasksPrefs.ShowActiveOption.Next90Days),
                new Options.BaseOption<Int64>(App.GetString("All"), (Int64)TasksPrefs.ShowActiveOption.All)
            };
        }

        /// <summary>
        /// Choices for the past-due window read in LoadTasks; None still shows tasks due today.
        /// </summary>
        internal static List<Options.BaseOption<Int64>> GetShowTasksPastDueOptions()
        {
            return new List<Options.BaseOption<Int64>>
            {
                new Options.BaseOption<Int64>(App.GetString("None"), (Int64)TasksPrefs.ShowPastDueOption.None),
                new Options.BaseOption<Int64>(App.GetString("Days1"), (Int64)TasksPrefs.ShowPastDueOption.Past1Day),
                new Options.BaseOption<Int64>(App.GetString("Days2"), (Int64)TasksPrefs.ShowPastDueOption.Past2Days),
                new Options.BaseOption<Int64>(App.GetString("Days7"), (Int64)TasksPrefs.ShowPastDueOption.Past7Days),
                new Options.BaseOption<Int64>(App.GetString("Days30"), (Int64)TasksPrefs.ShowPastDueOption.Past30Days),
                new Options.BaseOption<Int64>(App.GetString("All"), (Int64)TasksPrefs.ShowPastDueOption.All)
            };
        }

        /// <summary>
        /// Choices for which completed tasks stay visible; Today through Days30 set how many days
        /// back LoadTasks looks.
        /// </summary>
        internal static List<Options.BaseOption<Int64>> GetShowCompletedOptions()
        {
            return new List<Options.BaseOption<Int64>>
            {
                new Options.BaseOption<Int64>(App.GetString("None"), (Int64)TasksPrefs.ShowCompletedOption.None),
                new Options.BaseOption<Int64>(App.GetString("Today"), (Int64)TasksPrefs.ShowCompletedOption.Today),
                new Options.BaseOption<Int64>(App.GetString("Days1"), (Int64)TasksPrefs.ShowCompletedOption.Days1),
                new Options.BaseOption<Int64>(App.GetString("Days2"), (Int64)TasksPrefs.ShowCompletedOption.Days2),
                new Options.BaseOption<Int64>(App.GetString("Days5"), (Int64)TasksPrefs.ShowCompletedOption.Days5),
                new Options.BaseOption<Int64>(App.GetString("Days10"), (Int64)TasksPrefs.ShowCompletedOption.Days10),
                new Options.BaseOption<Int64>(App.GetString("Days30"), (Int64)TasksPrefs.ShowCompletedOption.Days30),
                new Options.BaseOption<Int64>(App.GetString("All"), (Int64)TasksPrefs.ShowCompletedOption.All)
            };
        }
        /// <summary>
        /// Choices for Prefs.Dashboard.ShowFutureDays; the value is the number of days after today
        /// included in the internal event window, for example 10 for ten days.
        /// </summary>
        private List<Options.BaseOption<Int64>> GetShowEventsFutureDays()
        {
            return new List<Options.BaseOption<Int64>>
            {
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(0), 0),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(1), 1),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(2), 2),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(3), 3),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(4), 4),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(5), 5),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(10), 10),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(15), 15),
                new Options.BaseOption<Int64>(DateTimeFormatter.GetDurationDays(30), 30),
            };
        }

        /// <summary>
        /// Each setter stores the choice in the dashboard preferences and reloads, so LoadTasks or
        /// LoadInternalEvents reads the new value.
        /// </summary>
        private void OnShowActive(TasksPrefs.ShowActiveOption showActive)
        {
            Prefs.Dashboard.ShowActive = showActive;

            RefreshList();
        }

        private void OnShowPastDue(TasksPrefs.ShowPastDueOption showPastDue)
        {
            Prefs.Dashboard.ShowPastDue = showPastDue;

            RefreshList();
        }

        private void OnShowCompleted(TasksPrefs.ShowCompletedOption showCompleted)
        {
            Prefs.Dashboard.ShowCompleted = showCompleted;

            RefreshList();
        }

        private void OnShowCompletedAtBottom(Boolean bShowCompletedAtBottom)
        {
            Prefs.Dashboard.ShowCompletedAtBottom = bShowCompletedAtBottom;

            RefreshList();
        }

        private void OnNoDueDate(Boolean bShowNoDueDate)
        {
            Prefs.Dashboard.ShowNoDueDate = bShowNoDueDate;

            RefreshList();
        }

        private void OnShowFutureDays(Int64 lDays)
        {
            Prefs.Dashboard.ShowFutureDays = lDays;

            RefreshList();
        }

        /// <summary>
        /// Runs when the loaded address is known or changes. In tracking mode it retitles the page,
        /// groups rows in collapsed expanders, reconfigures the record-type converter and starts
        /// watching the extra tables.
        /// </summary>
        protected override void OnLoadedUriChanged()
        {
            base.OnLoadedUriChanged();

            if (IsTracking)
            {
                MiniViewTitle = App.GetString("Tracking");
                // Tracking groups start collapsed.
                UseExpanderGroup = true;
                ExpandGroupByDefault = false;

                UpdateRecordTypeConverter();

                // These tables feed only the tracking view, so they are monitored only once
                // tracking is on.
                AddDBTableMonitor("memos");
                AddDBTableMonitor("expenses");
                AddDBTableMonitor("deals");
                AddDBTableMonitor("history");
            }
        }

        /// <summary>
        /// The base values are replaced with the row's real ids and type, so base-class actions
        /// reach the source record instead of the merged _id.
        /// </summary>
        protected override void GetIDAndTypeFromRow(DataRow record, out Int64 lID, out Int64 lID2, out BaseTable.RecordType recordType)
        {
            base.GetIDAndTypeFromRow(record, out lID, out lID2, out recordType);

            // actualid2 is the second id TodayData stores, such as an event's occurrence id.
            lID = (Int64)record["actualid"];
            lID2 = (Int64)record["actualid2"]; // sent from TodayData
            // The stored type is an Int64 and is unboxed as Int64 before the cast to the enum.
            recordType = (BaseTable.RecordType)(Int64)record[PARAMETER_RECORD_TYPE];
        }

        /// <summary>
        /// After loading, the user filter is restored from the preference for the current mode; a
        /// blank preference leaves the base value in place.
        /// </summary>
        override protected void OnLoaded()
        {
            base.OnLoaded();

            if (IsTracking)
            {
                // Today and tracking keep separate saved filters; OnUserFilterIdsChanged writes
                // them back.
                if (string.IsNullOrWhiteSpace(Prefs.Dashboard.UserFilterTracking) == false)
                {
                    _UserFilterIds = Prefs.Dashboard.UserFilterTracking;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Prefs.Dashboard.UserFilterToday) == false)
                {
                    _UserFilterIds = Prefs.Dashboard.UserFilterToday;
                }
            }
        }

        override protected void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();
        }

        /// <summary>
        /// Deletes the source record of one merged row, then reloads and reports the deletion.
        /// Events also lose their internal occurrences. A type not listed is not deleted from any
        /// table, but the list still reloads and OnRecordDeleted still runs.
        /// </summary>
        override protected void OnDeleteRecord(Int64 lRecordID)
        {
            base.OnDeleteRecord(lRecordID);

            Log.d(TAG, "OnDeleteRecord(" + lRecordID + ")");

            if (lRecordID != 0)
            {
                DataRow row = GetRecordRowByID(lRecordID);

                // The row must be read before RefreshList, since the reload rebuilds the merged
                // table and the row's ids come from it.
                if (row != null)
                {
                    BaseTable.RecordType recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                    Int64 lID = (Int64)row["actualid"];
                    Int64 lID2 = (Int64)row["actualid2"];

                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            App.DB.Contacts.DeleteRecord(lID);
                            break;
                        // The master calendar record is removed first, then every occurrence built
                        // from it.
                        case BaseTable.RecordType.Event:
                            App.DB.Events.DeleteRecord(lID);
                            App.DB.DeleteInternalEventByEventID(lID);
                            break;
                        case BaseTable.RecordType.Task:
                            App.DB.Tasks.DeleteRecord(lID);
                            break;
                        case BaseTable.RecordType.Memo:
                            App.DB.Memos.DeleteRecord(lID);
                            break;
                        case BaseTable.RecordType.History:
                            App.DB.Histories.DeleteRecord(lID);
                            break;
                        case BaseTable.RecordType.Expense:
                            App.DB.Expenses.DeleteRecord(lID);
                            break;
                        case BaseTable.RecordType.Deal:
                            App.DB.Deals.DeleteRecord(lID);
                            break;
                    }

                    RefreshList();

                    OnRecordDeleted(recordType, lID);
                }
            }
        }

        /// <summary>
        /// Deletes the source records of several rows inside one transaction and reports each
        /// deletion. All rows are looked up in the current merged table, so they must be deleted
        /// before any reload.
        /// </summary>
        override protected void OnDeleteRecords(List<Int64> listIds)
        {
            base.OnDeleteRecords(listIds);

            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

            // One transaction covers every delete; it is committed after the loop.
            App.DB.BeginTransaction();

            foreach (Int64 lRecordID in listIds)
            {
                if (lRecordID != 0)
                {
                    // Ids of 0 and rows no longer in the table are skipped without stopping the
                    // others.
                    DataRow row = GetRecordRowByID(lRecordID);

                    if (row != null)
                    {
                        BaseTable.RecordType recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                        Int64 lID = (Int64)row["actualid"];
                        Int64 lID2 = (Int64)row["actualid2"];

                        switch (recordType)
                        {
                            case BaseTable.RecordType.Contact:
                                App.DB.Contacts.DeleteRecord(lID);
                                break;
                            case BaseTable.RecordType.Event:
                                App.DB.Events.DeleteRecord(lID);
                                App.DB.DeleteInternalEventByEventID(lID);
                                break;
                            case BaseTable.RecordType.Task:
                                App.DB.Tasks.DeleteRecord(lID);
                                break;
                            case BaseTable.RecordType.Memo:
                                App.DB.Memos.DeleteRecord(lID);
                                break;
                            case BaseTable.RecordType.History:
                                App.DB.Histories.DeleteRecord(lID);
                                break;
                            case BaseTable.RecordType.Expense:
                                App.DB.Expenses.DeleteRecord(lID);
                                break;
                            case BaseTable.RecordType.Deal:
                                App.DB.Deals.DeleteRecord(lID);
                                break;
                        }

                        OnRecordDeleted(recordType, lID);
                    }
                }
            }

            App.DB.CommitTransaction();
        }

        /// <summary>
        /// Sets the owners of a row's source record. The first id becomes the main user id, and the
        /// whole list is stored as the multi-user value with notification off. Events also have
        /// their occurrences deleted and built again.
        /// </summary>
        override protected void SetOwnersForRecord(Int64 lRecordID, List<Int64> listOwnerIds)
        {
            if (listOwnerIds.Count == 0) // can not set owners of record to none
            {
                return;
            }

            base.SetOwnersForRecord(lRecordID, listOwnerIds);

            // Each owner is wrapped in a MultiUserOwnerInfo before BaseTable.ToMultiUserID turns
            // the list into the stored value.
            List<MultiUserOwnerInfo> listMultiUserOwners = new List<MultiUserOwnerInfo>();

            foreach (Int64 lUserID in listOwnerIds)
            {
                MultiUserOwnerInfo ownerInfo = new MultiUserOwnerInfo();
                ownerInfo.UserID = lUserID;
                ownerInfo.Notify = false;

                listMultiUserOwners.Add(ownerInfo);
            }

            // Update in the database
            if (lRecordID != 0)
            {
                DataRow row = GetRecordRowByID(lRecordID);

                if (row != null)
                {
                    BaseTable.RecordType recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                    Int64 actualID = (Int64)row["actualid"];
                    Int64 actualID2 = (Int64)row["actualid2"];

                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                // The first owner in the list is the main owner; for owners 7 and
                                // 9 the user id becomes 7 and both go into the multi-user value.
                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Contacts.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Event:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Events.UpdateRecord(actualID, values);

                                // Occurrences are removed and built again so they carry the new
                                // owners.
                                App.DB.DeleteInternalEventByEventID(actualID);

                                // The new occurrences cover everything up to seven days from now.
                                App.DB.CreateInternalEvent(actualID, DateTime.MinValue, DateTime.Now.AddDays(7));
                            }
                            break;

                        case BaseTable.RecordType.Task:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Tasks.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Memo:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Memos.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.History:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Histories.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Expense:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Expenses.UpdateRecord(actualID, values);
                            }
                            break;
                        case BaseTable.RecordType.Deal:
                            {
                                Dictionary<String, object> values = new Dictionary<String, object>();

                                values[PARAMETER_USER_ID] = listOwnerIds[0];
                                values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
                                values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                                App.DB.Deals.UpdateRecord(actualID, values);
                            }
                            break;
                    }

                    OnRecordChanged(recordType, actualID);
                }
            }
        }

        /// <summary>
        /// Before the context menu opens, it is swapped for one that matches the type of the row
        /// under the pointer, and the id of that row is stored for MoveTaskCommand. Contacts,
        /// events, tasks and deals have their own menus; other types and clicks outside a row get
        /// the generic one.
        /// </summary>
        private void ListViewRecords_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ListView control = sender as ListView;

            DependencyObject obj = e.OriginalSource as DependencyObject;
            // The click may land on text or a border inside the item, so the visual tree is walked
            // up until a ListViewItem is found or the root is passed.
            while (obj != null && !(obj is ListViewItem))
                obj = VisualTreeHelper.GetParent(obj);

            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            ListViewItem item = obj as ListViewItem;
            if (item != null)
            {
                DataRowView drv = item.Content as DataRowView;
                if (drv != null)
                {
                    DataRow drow = drv.Row;
                    if (drow != null)
                    {
                        recordType = (BaseTable.RecordType)drow[PARAMETER_RECORD_TYPE];

                        LastListViewContextMenuRecordID = (Int64)drow["_id"];
                    }
                }
            }

            // An empty area gives type Unknown and the generic menu.
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    control.ContextMenu = FindResource("ListContextMenuContacts") as ContextMenu;
                    break;
                case BaseTable.RecordType.Event:
                    control.ContextMenu = FindResource("ListContextMenuEvents") as ContextMenu;
                    break;
                case BaseTable.RecordType.Task:
                    control.ContextMenu = FindResource("ListContextMenuTasks") as ContextMenu;
                    break;
                case BaseTable.RecordType.Deal:
                    control.ContextMenu = FindResource("ListContextMenuDeals") as ContextMenu;
                    break;
                default:
                    control.ContextMenu = FindResource("ListContextMenu") as ContextMenu;
                    break;
            }

            // remove the grid button, not supported in list view
            String sHeaderNameGrid = App.GetString("MenuGrid");
            // Grid view is not offered in this list, so any item whose header equals the MenuGrid
            // text, ignoring case, is hidden.
            foreach (MenuItem menuItem in control.ContextMenu.Items)
            {
                if (menuItem != null && String.Equals(sHeaderNameGrid, menuItem.Header as String, StringComparison.InvariantCultureIgnoreCase))
                {                    
                    menuItem.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Adds a new record of the same type as the selected row. With no selection or an unknown
        /// type nothing is added.
        /// </summary>
        protected override void OnAddRecord()
        {
            base.OnAddRecord();

            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;

            // SelectedRecordID is a merged _id; 0 means nothing is selected.
            Int64 lRecordID = SelectedRecordID;
            if (lRecordID != 0)
            {
                DataRow row = GetRecordRowByID(lRecordID);
                if (row != null)
                {
                    recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                }
            }

            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    AddContact();
                    break;
                case BaseTable.RecordType.Event:
                    AddEvent();
                    break;
                case BaseTable.RecordType.Task:
                    AddTask();
                    break;
                case BaseTable.RecordType.Memo:
                    AddMemo();
                    break;
                case BaseTable.RecordType.History:
                    AddHistory();
                    break;
                case BaseTable.RecordType.Expense:
                    AddExpense();
                    break;
                case BaseTable.RecordType.Deal:
                    AddDeal();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves a merged _id into the source record type and its two real ids. It returns
        /// false, with type Unknown and both ids 0, when the id is 0 or its row is not in the
        /// current table.
        /// </summary>
        protected Boolean GetRecordInfo(Int64 lRecordID, out BaseTable.RecordType recordType, out Int64 lID, out Int64 lID2)
        {
            Boolean bResult = false;
            recordType = BaseTable.RecordType.Unknown;
            lID = 0;
            lID2 = 0;

            if (lRecordID != 0)
            {
                DataRow row = GetRecordRowByID(lRecordID);
                if (row != null)
                {
                    recordType = (BaseTable.RecordType)row[PARAMETER_RECORD_TYPE];
                    lID = (Int64)row["actualid"];
                    lID2 = (Int64)row["actualid2"];
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Maps merged ids to real ids, keeping only rows of the given type unless Unknown is
        /// passed. For example, a contact row whose actualid is 40 and a task row whose actualid is
        /// 12, filtered by Contact, give a list holding 40. Missing rows are dropped.
        /// </summary>
        protected List<Int64> GetRecordIds(List<Int64> listRecordIds, BaseTable.RecordType recordType = BaseTable.RecordType.Unknown)
        {
            List<Int64> listIds = new List<Int64>();

            foreach (Int64 lRecordID in listRecordIds)
            {
                BaseTable.RecordType typeRecord = BaseTable.RecordType.Unknown;
                Int64 lID = 0;
                Int64 lID2 = 0;

                if (GetRecordInfo(lRecordID, out typeRecord, out lID, out lID2))
                {
                    if (recordType == BaseTable.RecordType.Unknown || typeRecord == recordType)
                    {
                        listIds.Add(lID);
                    }
                }
            }

            return listIds;
        }

        /// <summary>
        /// Single-id form of GetRecordIds: 0 when the row is missing or its type does not match.
        /// </summary>
        protected Int64 GetRecordID(Int64 lRecordID, BaseTable.RecordType recordType = BaseTable.RecordType.Unknown)
        {
            Int64 lFoundID = 0;

            BaseTable.RecordType typeRecord = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            if (GetRecordInfo(lRecordID, out typeRecord, out lID, out lID2))
            {
                if (recordType == BaseTable.RecordType.Unknown || typeRecord == recordType)
                {
                    lFoundID = lID;
                }
            }

            return lFoundID;
        }

        /// <summary>
        /// Copies one row's record to the clipboard as text, using the formatter for its type;
        /// nothing is copied for other types or when the text is blank.
        /// </summary>
        protected override void OnCopyRecord(Int64 lRecordID)
        {
            base.OnCopyRecord(lRecordID);

            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            if (GetRecordInfo(lRecordID, out recordType, out lID, out lID2))
            {
                String sData = null;

                // Events also pass actualid2, so the copied text can describe the chosen
                // occurrence.
                switch (recordType)
                {
                    case BaseTable.RecordType.Contact:
                        sData = CopyRecord.ContactToString(lID);
                        break;
                    case BaseTable.RecordType.Event:
                        sData = CopyRecord.EventToString(lID, lID2);
                        break;
                    case BaseTable.RecordType.Task:
                        sData = CopyRecord.TaskToString(lID);
                        break;
                    case BaseTable.RecordType.Memo:
                        sData = CopyRecord.MemoToString(lID);
                        break;
                    case BaseTable.RecordType.History:
                        sData = CopyRecord.HistoryToString(lID);
                        break;
                    case BaseTable.RecordType.Expense:
                        sData = CopyRecord.ExpenseToString(lID);
                        break;
                    case BaseTable.RecordType.Deal:
                        sData = CopyRecord.DealToString(lID);
                        break;
                }

                if (!String.IsNullOrWhiteSpace(sData))
                {
                    ClipboardHelper.SetText(sData);
                }
            }
        }

        /// <summary>
        /// Opens the new contact group editor, id 0, for users with write access, then reloads the
        /// list.
        /// </summary>
        private void AddContactGroup()
        {
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "AddContactGroup()");
            ContactEditGroupPage.Show(ParentWindow, 0, null);
            RefreshList();
        }

        /// <summary>
        /// Adds the selected contacts to a group; rows of other types are left out. An empty
        /// selection returns before the permission check, so no prompt is shown then.
        /// </summary>
        private void AddContactToGroup()
        {
            if (SelectedRecordIDs == null || SelectedRecordIDs.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            ContactType typeAdd = ContactType.Group;
            // Only contact rows take part; selected events or tasks are dropped here.
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);

            UpdateingRecordInRecordTable = true; // Eat the event monitor for now
            ContactListPage.AddContactToGroup(ParentWindow, listIds, typeAdd);
            UpdateingRecordInRecordTable = false; // Done so resume the monitor

            // The view page is refreshed after the group change.
            RefreshViewPage();
        }

        private void AddContactToProject()
        {
            if (SelectedRecordIDs == null || SelectedRecordIDs.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            ContactType typeAdd = ContactType.Project;
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);

            UpdateingRecordInRecordTable = true; // Eat the event monitor for now
            ContactListPage.AddContactToGroup(ParentWindow, listIds, typeAdd);
            UpdateingRecordInRecordTable = false; // Done so resume the monitor

            RefreshViewPage();
        }

        private void AddContactToAccount()
        {
            if (SelectedRecordIDs == null || SelectedRecordIDs.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            ContactType typeAdd = ContactType.Account;
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);

            UpdateingRecordInRecordTable = true; // Eat the event monitor for now
            ContactListPage.AddContactToGroup(ParentWindow, listIds, typeAdd);
            UpdateingRecordInRecordTable = false; // Done so resume the monitor

            RefreshViewPage();
        }

        /// <summary>
        /// Only contact rows are emailed; the others in the selection are dropped.
        /// </summary>
        private void EmailSelectedContacts(List<Int64> listRecordIds)
        {
            List<Int64> listIds = GetRecordIds(listRecordIds, BaseTable.RecordType.Contact);

            ContactListPage.EmailSelectedContacts(listIds, ParentWindow);
        }

        /// <summary>
        /// A copy of the selection is handed to OnCopyRecords, which copies every row whatever its
        /// type.
        /// </summary>
        private void OnCopyRecordsFullContact()
        {
            List<Int64> listRecordIds = new List<Int64>();
            listRecordIds.AddRange(SelectedRecordIDs);
            OnCopyRecords(listRecordIds);
        }

        /// <summary>
        /// These copy formats are contact-specific, so every row that is not a contact is filtered
        /// out first.
        /// </summary>
        private void OnCopyRecordsNameCompanyAddress()
        {
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);
            ContactListPage.CopyRecordsNameCompanyAddress(listIds);
        }

        private void OnCopyRecordsNameCompanyAddressPhone()
        {
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);
            ContactListPage.CopyRecordsNameCompanyAddressPhone(listIds);
        }

        private void OnCopyRecordsNameNotes()
        {
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);
            ContactListPage.CopyRecordsNameNotes(listIds);
        }

        private void OnCopyRecordsNameEmail()
        {
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);
            ContactListPage.CopyRecordsNameEmail(listIds);
        }

        private void OnCopyRecordsEmail()
        {
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);
            ContactListPage.CopyRecordsEmail(listIds);
        }

        /// <summary>
        /// Templates are filled only from contact rows.
        /// </summary>
        private void OnUseDocumentTemplate()
        {
            List<Int64> listIds = GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Contact);

            TemplateHelper.ShowUseTemplateDialog(ParentWindow, listIds);
        }

        /// <summary>
        /// Copies several rows to the clipboard as one text block, with a blank line between
        /// entries; for rows A and B the text is A, two line breaks, then B.
        /// </summary>
        override protected void OnCopyRecords(List<Int64> listIds)
        {
            base.OnCopyRecords(listIds);

            String sData = "";

            foreach (Int64 lRecordID in listIds)
            {
                // The separator goes before each entry after the first, only when text is already
                // present.
                if (sData.Length > 0)
                {
                    sData += "\r\n\r\n";
                }

                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                Int64 lID = 0;
                Int64 lID2 = 0;

                // Rows that no longer exist in the table are skipped.
                if (GetRecordInfo(lRecordID, out recordType, out lID, out lID2))
                {
                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            sData += CopyRecord.ContactToString(lID);
                            break;
                        case BaseTable.RecordType.Event:
                            sData += CopyRecord.EventToString(lID, lID2);
                            break;
                        case BaseTable.RecordType.Task:
                            sData += CopyRecord.TaskToString(lID);
                            break;
                        case BaseTable.RecordType.Memo:
                            sData += CopyRecord.MemoToString(lID);
                            break;
                        case BaseTable.RecordType.History:
                            sData += CopyRecord.HistoryToString(lID);
                            break;
                        case BaseTable.RecordType.Expense:
                            sData += CopyRecord.ExpenseToString(lID);
                            break;
                        case BaseTable.RecordType.Deal:
                            sData += CopyRecord.DealToString(lID);
                            break;
                    }
                }
            }

            if (!String.IsNullOrWhiteSpace(sData))
            {
                ClipboardHelper.SetText(sData);
            }
        }

        /// <summary>
        /// Completes the selected row. An event occurrence is completed when no completion dialog
        /// is needed or the dialog confirms. A task is toggled, with the dialog shown only when
        /// completing. Other types change nothing but still reload.
        /// </summary>
        protected void OnComplete()
        {
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            // A selection of 0 does nothing.
            if (SelectedRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                Int64 lID = 0;
                Int64 lID2 = 0;

                if (GetRecordInfo(SelectedRecordID, out recordType, out lID, out lID2))
                {
                    // Get the complete status
                    Boolean bChecked = false;

                    // The current completed value decides which way a task toggles.
                    DataRow row = GetRecordRowByID(SelectedRecordID);
                    if (row != null)
                    {
                        bChecked = (Int64)row["completed"] == 1;
                    }

                    // Complete the item
                    if (recordType == BaseTable.RecordType.Event)
                    {
                        // lID2 from the row names the occurrence passed to CompleteEvent below.
                        Int64 lEventID = lID;

                        // Check the completion dialog preference
                        if (!Prefs.Histories.UseCompletionDialog || HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Event, lEventID, SelectedRecordID))
                        {
                            // Events are only ever completed here, not toggled back.
                            App.DB.CompleteEvent(lEventID, lID2);
                            OnRecordChanged(BaseTable.RecordType.Event, lEventID);
                        }
                    }
                    else if (recordType == BaseTable.RecordType.Task)
                    {
                        // Check the completion dialog preference
                        if (bChecked || !Prefs.Histories.UseCompletionDialog || HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Task, lID))
                        {
                            // The task path takes the dialog only when it is not yet completed,
                            // then stores the opposite of its current state.
                            SkipNextRefresh();
                            App.DB.CompleteTask(lID, !bChecked);
                            OnRecordChanged(BaseTable.RecordType.Task, lID);
                        }
                    }

                    // Reloads after either branch, even when the dialog was cancelled.
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// Opens the first contact linked to the selected row's real id through EventListPage.
        /// </summary>
        protected void OnViewContact()
        {
            if (SelectedRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                Int64 lID = 0;
                Int64 lID2 = 0;

                if (GetRecordInfo(SelectedRecordID, out recordType, out lID, out lID2))
                {
                    // The real id is passed whatever the row type is.
                    EventListPage.OpenFirstLinkedContact(lID, ParentWindow);
                }
            }
        }

        /// <summary>
        /// Opens the map location of the selected row's real id through EventListPage.
        /// </summary>
        protected void OnViewMap()
        {
            if (SelectedRecordID != 0)
            {
                BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
                Int64 lID = 0;
                Int64 lID2 = 0;

                if (GetRecordInfo(SelectedRecordID, out recordType, out lID, out lID2))
                {
                    EventListPage.OpenMapLocation(lID);
                }
            }
        }

        /// <summary>
        /// Opens an event editor that copies the selected record, passing its type so the editor
        /// knows what it copies from.
        /// </summary>
        private void OnCreateEventCopySelected()
        {
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            if (GetRecordInfo(SelectedRecordID, out recordType, out lID, out lID2))
            {
                PageParameters parameters = new PageParameters();
                parameters[PARAMETER_CREATE_COPY] = 1L;
                // The copy type is the row's own type, which may be a task or a contact as well as
                // an event.
                parameters[PARAMETER_CREATE_COPY_TYPE] = recordType;

                // With multi-user on and the default-owner preference set, the copy is owned by
                // the current user.
                if (Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser)
                {
                    parameters[PARAMETER_USER_ID] = App.CurrentUserID;
                }

                // The second id is 0, so the editor is not tied to a particular occurrence of the
                // source.
                EventEditPage.Show(ParentWindow, lID, 0, parameters);
            }
        }

        /// <summary>
        /// Opens a task editor copying the selected record, with the same copy and owner parameters
        /// as the event copy.
        /// </summary>
        private void OnCreateTaskCopySelected()
        {
            BaseTable.RecordType recordType = BaseTable.RecordType.Unknown;
            Int64 lID = 0;
            Int64 lID2 = 0;

            if (GetRecordInfo(SelectedRecordID, out recordType, out lID, out lID2))
            {
                PageParameters parameters = new PageParameters();
                parameters[PARAMETER_CREATE_COPY] = 1L;
                parameters[PARAMETER_CREATE_COPY_TYPE] = recordType;

                if (Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser)
                {
                    parameters[PARAMETER_USER_ID] = App.CurrentUserID;
                }

                TaskEditPage.Show(ParentWindow, lID, parameters);
            }
        }

        /// <summary>
        /// Moves tasks to a named day or to a date chosen in a picker. The permission check uses
        /// the delete permission of the selection. With more than one row selected all of them
        /// move; otherwise the row under the last context menu moves.
        /// </summary>
        private void MoveTaskCommand(string sParameter)
        {
            if (IsUserReadOnly || !IsPermissionAllowedForDelete(SelectedRecordIDs))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            List<Int64> listRecordIds = new List<Int64>();
            // A single selection is not used here; the id stored when the menu opened is used
            // instead.
            if (SelectedRecordIDs != null && SelectedRecordIDs.Count > 1)
            {
                listRecordIds.AddRange(SelectedRecordIDs);
            }
            else
            {
                listRecordIds.Add(LastListViewContextMenuRecordID);
            }

            // Matching ignores case; a null or unknown parameter does nothing.
            if (sParameter != null)
            {
                if (sParameter.Equals("Today", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Today);
                }
                else if (sParameter.Equals("Tomorrow", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Tomorrow);
                }
                else if (sParameter.Equals("Monday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Monday);
                }
                else if (sParameter.Equals("Tuesday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Tuesday);
                }
                else if (sParameter.Equals("Wednesday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Wednesday);
                }
                else if (sParameter.Equals("Thursday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Thursday);
                }
                else if (sParameter.Equals("Friday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listRecordIds, CalendarHelper.StartDateOption.Friday);
                }
                else if (sParameter.Equals("Other", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "Other" opens the date picker instead of using a fixed day.
                    MoveTasksToDate(listRecordIds);
                }
            }
        }

        /// <summary>
        /// Moves each listed row's task to the day named by the option. Rows still in the table are
        /// moved inside one transaction started on first use; rows not found go through MoveTask
        /// one by one. The immediate-refresh flags are set before the commit.
        /// </summary>
        private void MoveTasks(List<Int64> listRecordIds, CalendarHelper.StartDateOption startDateOption)
        {
            if (listRecordIds == null || listRecordIds.Count == 0)
            {
                return;
            }

            // The transaction begins only once a row is found, so a list with no found rows never
            // opens one.
            Boolean bBeginTransaction = false;

            Log.d(TAG, "MoveTasks("+ listRecordIds.Count + " records, " + startDateOption + ")");

            foreach (Int64 lRecordID in listRecordIds)
            {
                DataRow row = GetRecordRowByID(lRecordID);

                if (row != null)
                {
                    // The new date is computed from the row's end time column and its repeat rule
                    // is passed along unchanged.
                    DateTime dtTaskEnd = BaseTable.ToDateTime((Int64)row[PARAMETER_ENDTIME]);

                    String sRRULE = row["rrule"] as String;

                    // CalendarHelper picks the target day relative to the task's date; the result
                    // is then pinned to noon UTC, as for every other moved task.
                    dtTaskEnd = CalendarHelper.GetDateFromStartDateOption(startDateOption, dtTaskEnd, 12, true);
                    dtTaskEnd = new DateTime(dtTaskEnd.Year, dtTaskEnd.Month, dtTaskEnd.Day, 12, 0, 0, 0, DateTimeKind.Utc);

                    if (!bBeginTransaction)
                    {
                        App.DB.BeginTransaction();

                        bBeginTransaction = true;
                    }
                    // GetRecordID with the Task type turns the merged id into the task's real id.
                    App.DB.Tasks.MoveTask(GetRecordID(lRecordID, BaseTable.RecordType.Task), dtTaskEnd, sRRULE);
                }
                else
                {
                    // A row that is not in the table gives 0 from GetRecordID, and MoveTask then
                    // logs an error and returns.
                    MoveTask(GetRecordID(lRecordID, BaseTable.RecordType.Task), startDateOption);
                }
            }

            // Asks the page, its child pages and any open view page to refresh right after the
            // next database change instead of waiting.
            DBMonitorRefreshNextImmediately = true;
            DBMonitorRefreshNextImmediatelyChildren = true;

            if (ViewPage != null)
            {
                ViewPage.DBMonitorRefreshNextImmediately = true;
            }

            if (bBeginTransaction)
            {
                Log.d(TAG, "MoveTasks() Commiting transaction");
                App.DB.CommitTransaction();
            }
        }

        /// <summary>
        /// Moves one task, read from the database, to the day named by the option, at noon UTC,
        /// then reports the change. Ids of 0 or less are logged and ignored.
        /// </summary>
        private void MoveTask(Int64 lTaskID, CalendarHelper.StartDateOption startDateOption)
        {
            if (lTaskID <= 0)
            {
                Log.e(TAG, "MoveTask() Invalid task id");
                return;
            }

            Log.d(TAG, "MoveTask(" + lTaskID + ", " + startDateOption + ")");

            DateTime dtTaskStart = DateTime.MinValue;

            // A task that cannot be read keeps the start DateTime.MinValue and is treated like an
            // undated one below.
            using (DataTable table = App.DB.Tasks.GetRecord(lTaskID))
            {
                if (table != null && table.Rows.Count > 0)
                {
                    dtTaskStart = BaseTable.ToDateTime((Int64)table.Rows[0]["startTimestamp"]);
                }
            }

            // A start in or before 1970, which includes an unset timestamp, is replaced by now, so
            // the option is applied from today.
            if (dtTaskStart.Year <= 1970)
            {
                dtTaskStart = DateTime.Now;
            }

            // The chosen day is then set to noon UTC, for example Tomorrow becomes noon UTC on the
            // next calendar day.
            dtTaskStart = CalendarHelper.GetDateFromStartDateOption(startDateOption, dtTaskStart, 12, true);

            dtTaskStart = new DateTime(dtTaskStart.Year, dtTaskStart.Month, dtTaskStart.Day, 12, 0, 0, 0, DateTimeKind.Utc);

            DBMonitorRefreshNextImmediately = true;
            DBMonitorRefreshNextImmediatelyChildren = true;

            if (ViewPage != null)
            {
                ViewPage.DBMonitorRefreshNextImmediately = true;
            }

            // The refresh flags are set before the move, so the resulting database change
            // refreshes the page at once.
            App.DB.Tasks.MoveTask(lTaskID, dtTaskStart);

            OnRecordChanged(BaseTable.RecordType.Task, lTaskID);
        }

        /// <summary>
        /// Asks for a date and moves every listed row still in the table to noon UTC on that date,
        /// inside one transaction. Cancelling the picker changes nothing.
        /// </summary>
        private void MoveTasksToDate(List<Int64> listRecordIds)
        {
            if (listRecordIds == null || listRecordIds.Count == 0)
            {
                return;
            }

            Boolean bBeginTransaction = false;

            Log.d(TAG, "MoveTasksToDate(" + listRecordIds.Count + " records");

            // The picker is owned by the parent window when there is one and shows tasks as dots
            // when the task preference asks for it.
            DialogDatePicker dialogDate = new DialogDatePicker();

            if (ParentWindow != null)
            {
                dialogDate.Owner = ParentWindow;
            }

            dialogDate.ShowTasksAsDots = Prefs.Tasks.ShowDots;

            // Both the dialog's return value and its own Result must be true for the move to
            // happen.
            if (dialogDate.ShowDialog() == true && dialogDate.Result == true)
            {
                // Only the picked calendar date is kept; the time is fixed at noon UTC.
                DateTime dtTaskStart = new DateTime(dialogDate.Date.Year, dialogDate.Date.Month, dialogDate.Date.Day, 12, 0, 0, 0, DateTimeKind.Utc);

                foreach (Int64 lRecordID in listRecordIds)
                {
                    DataRow row = GetRecordRowByID(lRecordID);

                    // Rows no longer in the table are skipped; the repeat rule is read from the
                    // row and passed along.
                    if (row != null)
                    {
                        String sRRULE = row["rrule"] as String;

                        if (!bBeginTransaction)
                        {
                            App.DB.BeginTransaction();

                            bBeginTransaction = true;
                        }

                        // The real task id, or 0 when the row is not a task.
                        Int64 lTaskID = GetRecordID(lRecordID, BaseTable.RecordType.Task);

                        App.DB.Tasks.MoveTask(lTaskID, dtTaskStart, sRRULE);
                        OnRecordChanged(BaseTable.RecordType.Task, lTaskID);
                    }
                }

                DBMonitorRefreshNextImmediately = true;
                DBMonitorRefreshNextImmediatelyChildren = true;

                if (ViewPage != null)
                {
                    ViewPage.DBMonitorRefreshNextImmediately = true;
                }
            }

            // A transaction exists only when at least one row was moved, so this also handles a
            // cancelled picker.
            if (bBeginTransaction)
            {
                Log.d(TAG, "MoveTasksToDate() Commiting transaction");
                App.DB.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the project of the selected tasks; other rows are skipped. With one task its current
        /// project pre-fills the dialog. Cancelling leaves everything unchanged.
        /// </summary>
        private void OnChangeProject()
        {
            // Changing the project needs the same delete permission check as moving tasks.
            if (IsUserReadOnly || !IsPermissionAllowedForDelete(SelectedRecordIDs))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "OnChangeProject()");

            List<Int64> listRecordIds = new List<Int64>();
            // With a selection, only task rows are kept; without one, the single selected id is
            // mapped with the Task filter.
            if (SelectedRecordIDs != null && SelectedRecordIDs.Count > 0)
            {
                listRecordIds.AddRange(GetRecordIds(SelectedRecordIDs, BaseTable.RecordType.Task));
            }
            else if (SelectedRecordID != 0)
            {
                listRecordIds.Add(GetRecordID(SelectedRecordID, BaseTable.RecordType.Task));
            }

            String sProjectName = null;

            // The current project is read only when exactly one task is involved; with several,
            // the dialog starts empty.
            if (listRecordIds.Count == 1)
            {
                // preset the project name
                using (DataTable table = App.DB.Tasks.GetRecord(listRecordIds[0], new String[] { "project" }))
                {
                    // An unreadable task leaves the dialog empty.
                    if (table != null && table.Rows.Count > 0)
                    {
                        sProjectName = table.Rows[0]["project"] as String;
                    }
                }
            }

            // The dialog result's Data is used as the new project name only when the user
            // confirms.
            DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(ParentWindow, App.GetString("Project"), sProjectName);
            if (result != null && result.Result == true)
            {
                ChangeProject(listRecordIds, result.Data);
            }
        }

        /// <summary>
        /// Writes one project name to every listed task, committing a transaction after every 50
        /// updates and at the end. For example 120 ids commit after 50, after 100, and then after
        /// the final 20.
        /// </summary>
        private void ChangeProject(List<Int64> listIds, String sProjectName)
        {
            // An empty or null list is logged and nothing is written.
            if (listIds == null || listIds.Count == 0)
            {
                Log.e(TAG, "ChangeProject() failed, invalid id list");
                return;
            }

            Log.d(TAG, "ChangeProject(" + sProjectName + ") " + listIds.Count + " records");

            DateTime dt = DateTime.Now;
            Dictionary<String, object> values = new Dictionary<String, object>();
            // The same values dictionary, project and modifiedHH, is used for every task.
            values["project"] = sProjectName;
            values["modifiedHH"] = BaseTable.ToDateTime(dt, true);

            Boolean bBeginTransaction = false;
            Int32 lChangeCount = 0;

            // A new transaction starts at the first id and after each commit, so no batch holds
            // more than 50 updates.
            foreach (Int64 lID in listIds)
            {
                if (!bBeginTransaction)
                {
                    App.DB.BeginTransaction();
                    bBeginTransaction = true;
                    lChangeCount = 0;
                }

                App.DB.Tasks.UpdateRecord(lID, values);
                OnRecordChanged(BaseTable.RecordType.Task, lID);

                lChangeCount++;

                if (bBeginTransaction && lChangeCount >= 50)
                {
                    App.DB.CommitTransaction();
                    bBeginTransaction = false;
                    lChangeCount = 0;
                }
            }

            // Commits the last, partial batch.
            if (bBeginTransaction)
            {
                App.DB.CommitTransaction();
            }

            // The open view page refreshes right after the next database change, so it shows the
            // new project.
            if (ViewPage != null)
            {
                ViewPage.DBMonitorRefreshNextImmediately = true;
            }
        }

        /// <summary>
        /// Passes the selected row's real id, of any type, to the quote helper to create a
        /// document.
        /// </summary>
        protected void OnCreateQuoteSelected()
        {
            Log.d(TAG, "OnCreateQuoteSelected()");
            // The Unknown filter accepts any row type; a missing row gives 0.
            Int64 lRecordID = GetRecordID(SelectedRecordID, BaseTable.RecordType.Unknown);
            QuoteWerks.CreateDocument(lRecordID);
        }

        /// <summary>
        /// Reads the stored quote id from the deal with the selected row's real id, and opens that
        /// quote for editing; a deal that cannot be read passes a null quote id.
        /// </summary>
        protected void OnEditQuoteSelected()
        {
            Log.d(TAG, "OnEditQuoteSelected()");
            Int64 lRecordID = GetRecordID(SelectedRecordID, BaseTable.RecordType.Unknown);

            String sQuoteID = null; // Get the quote ID from the deal

            using (DataTable table = App.DB.Deals.GetRecord(lRecordID))
            {
                if (table != null && table.Rows.Count > 0)
                {
                    sQuoteID = table.Rows[0]["quoteWerksID"] as String;
                }
            }

            QuoteWerks.EditDocument(lRecordID, sQuoteID);
        }

        /// <summary>
        /// Saves the new user filter into the preference for the current mode, which OnLoaded reads
        /// next time.
        /// </summary>
        override protected void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();

            if (IsTracking)
            {
        	    Prefs.Dashboard.UserFilterTracking = UserFilterIds;
    	    }
    	    else
    	    {
        	    Prefs.Dashboard.UserFilterToday = UserFilterIds;
            }
        }

        /// <summary>
        /// Rolls over all tasks, clearing alarms when the task preference asks for it, then rolls
        /// over calls when the event preference for calls is on. The page is then asked to refresh
        /// after the next database change.
        /// </summary>
        protected void OnRolloverTasks()
        {
            Log.d(TAG, "OnRolloverTasks()");
			
			App.DB.RolloverTasks(Database.Database.RolloverType.All, Prefs.Tasks.ClearAlarmOnRollover);
            
			// Calls are rolled over only when Prefs.Events.RolloverCalls is true; the event and
			// task call flags are both passed on.
			if(Prefs.Events.RolloverCalls == true)
			{
                App.DB.RolloverCalls(Prefs.Tasks.ClearAlarmOnRollover, Prefs.Events.RolloverCalls, Prefs.Tasks.RolloverCalls);
			}            

            DBMonitorRefreshNextImmediately = true;
        }

        /// <summary>
        /// Maps a task's real id to its priority before the last priority click, for
        /// GetNextPriority; it lasts as long as the page.
        /// </summary>
        private Dictionary<Int64, Int64> DictionaryPriorityIDToPreviousPriority = new Dictionary<Int64, Int64>();
        /// <summary>
        /// Sorted priority strings for the alpha style, empty until the first alpha priority click
        /// loads them.
        /// </summary>
        private List<String> ListPriorityFranklinCovey = new List<String>();
    }
}
