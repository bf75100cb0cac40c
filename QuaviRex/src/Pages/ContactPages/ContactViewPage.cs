using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Base view page of a contact; the 2019 and 2020 layouts share it, and the contact view
    /// UIFormat preference picks which one is opened.
    /// </summary>
    public abstract class ContactViewPage : BaseViewPage
    {
        private const string TAG = "ContactViewPage";

        /// <summary>
        /// The contact view of the format set in preferences: the 2019 layout for Format2019, the
        /// 2020 layout otherwise.
        /// </summary>
        public static new Uri NAVIGATE_URI
        {
            get
            {
                switch (App.Prefs.Contacts.UIFormatView)
                {
                    case BasePrefs.UIFormatMode.Format2019:
                        return ContactViewPage2019.NAVIGATE_URI;
                    default:
                        return ContactViewPage2020.NAVIGATE_URI;
                }
            }
        }

        /// <summary>
        /// Shows a contact in a dialog with an Edit button.
        /// </summary>
        public static void ShowAsDialog(Window parent, long lContactID)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_ID] = lContactID;
            parameters[PARAMETER_IS_DIALOG] = 1L;
            Uri uri = NAVIGATE_URI;
            DialogWindow window = new DialogWindow(uri, App.GetString("Contacts"), parameters, SizeToContent.Manual, DefaultSize, uri.ToString() + "_viewDialog");
            if (parent != null)
                window.Owner = parent;
            window.CenterWindowIfNearEdge = true;
            window.TitleBarMiniMode = false;
            window.ShowTitleBar = true;
            window.HideTitleBarOnDeactivate = false;
            window.OKEditMode = DialogWindow.OKEditModeOption.Show;
            window.EditClicked += (sender, e) => ShowEditDialog(parent, lContactID, null);
            window.ShowDialog();
        }

        private static void ShowEditDialog(Window parent, long lContactID, PageParameters parametersExtra)
        {
            PageParameters parameters = new PageParameters(parametersExtra);
            parameters[PARAMETER_ID] = lContactID;
            Uri uri = ContactEditPage.NAVIGATE_URI;
            DialogWindow dialog = new DialogWindow(uri, App.GetString("Contacts"), parameters, SizeToContent.Manual, ContactEditPage.DefaultSize, uri.ToString() + "_editDialog");
            if (parent != null)
                dialog.Owner = parent;
            dialog.CenterWindowIfNearEdge = true;
            dialog.HideTitleBarOnDeactivate = false;
            dialog.ShowDialog();
        }

        #region Overridable members
        protected abstract FollowupControl FollowupPanel { get; }
        protected abstract Frame ViewFrameControlList { get; }
        protected abstract Frame NoteTableFrameControl { get; }
        protected override string IDField { get { return Contacts.Fields.ID; } }
        protected override string ModifiedField { get { return "modifiedHH"; } }
        protected override Uri EditPageUri { get { return ContactEditPage.NAVIGATE_URI; } }
        protected override string PageDisplayName { get { return App.GetString("Contacts"); } }

        protected virtual ContactNoteListPage NoteListPage
        {
            get { return NoteTableFrameControl?.Content as ContactNoteListPage; }
        }

        public override string RecordDisplayName
        {
            get { return GetFieldString(Contacts.Fields.DISPLAYTEXT, ""); }
        }

        /// <summary>
        /// The note field is shown unless the notes live in the note table.
        /// </summary>
        public virtual bool ShowNotesField
        {
            get { return !Prefs.Contacts.UseContactNotesTable; }
        }

        public virtual Visibility FollowupVisibility
        {
            get { return (Prefs.Contacts.UseFollowupPanel && ShowSidePane && ShowFollowupPanel) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Fills the parameters of the edit page a click on the view opens; false when the click
        /// was on a control that handles it itself.
        /// </summary>
        protected virtual bool UpdatePageParametersForMouseDown(PageParameters parameters, FrameworkElement view)
        {
            if (parameters != null)
                parameters[PARAMETER_ID] = RecordID;
            DependencyObject d = view;
            while (d != null && d != this)
            {
                if (d is ButtonBase || d is TextBoxBase || d is ComboBox || d is Hyperlink || d is ScrollBar || d is Frame)
                    return false;
                d = d is System.Windows.Media.Visual || d is System.Windows.Media.Media3D.Visual3D ? System.Windows.Media.VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return RecordID != 0;
        }

        /// <summary>
        /// Points the two-column converter at the preference; true when that changed it.
        /// </summary>
        public virtual bool UpdateTwoColumnModeConverter(string sResourceName)
        {
            if (!(TryFindResource(sResourceName) is TwoColumnModeConverter converter))
                return false;
            bool bAlways = Prefs.Contacts.AlwaysShowTwoColumnView;
            if (converter.AlwaysShowTwoColumnView == bAlways)
                return false;
            converter.AlwaysShowTwoColumnView = bAlways;
            Resources[sResourceName] = converter;
            return true;
        }

        /// <summary>
        /// The options of the note area's top bar.
        /// </summary>
        protected virtual void AddNoteTopBarOptions(TopBarHelper topBarHelper)
        {
            if (!IsUserReadOnly && Prefs.Contacts.UseContactNotesTable)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
            if (SearchNoteControl != null)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH);
        }

        /// <summary>
        /// The note search text changed: the note table filters by it.
        /// </summary>
        protected virtual void OnSearchTextChanged()
        {
            if (NoteListPage != null)
                NoteListPage.SearchText = NoteSearchText;
        }
        #endregion

        #region State
        private string _NoteSearchText;
        private TopBarHelper _NoteTopBarHelper;
        private readonly HashSet<FollowupControl> _FollowupHandlersAdded = new HashSet<FollowupControl>();
        private readonly Dictionary<string, long> _FollowupPreviousPriorities = new Dictionary<string, long>();

        public bool ShowSidePane { get; private set; } = true;
        public bool ShowFollowupPanel { get; private set; } = true;

        /// <summary>
        /// The top-only layout shows the follow-ups above the note instead of in the side panel
        /// (not in a tooltip, nor with the follow-up panel turned off).
        /// </summary>
        public bool ShowEmptyNextActionAboveNote
        {
            get { return ShowFollowupPanel && Prefs.Contacts.UseFollowupPanel && Prefs.Contacts.UIFormatView == BasePrefs.UIFormatMode.TopOnly; }
        }

        public string Notes
        {
            get { return GetFieldString(Contacts.Fields.NOTES, null); }
        }

        /// <summary>
        /// The contact's phone numbers (label, number) that the phone links show.
        /// </summary>
        public List<KeyValuePair<string, string>> Phones
        {
            get
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                for (int i = 1; i <= Contacts.Fields.PhoneCount; i++)
                {
                    string sPhone = GetFieldString(Contacts.Fields.GetPhoneValue(i), null);
                    if (!string.IsNullOrWhiteSpace(sPhone))
                        list.Add(new KeyValuePair<string, string>(Converters.PhoneLabelConverter.LabelToString((Contacts.PhoneLabel)GetFieldLong(Contacts.Fields.GetPhoneLabel(i), 0), false), sPhone));
                }
                return list;
            }
        }

        public string NoteSearchText
        {
            get { return _NoteSearchText; }
            set
            {
                _NoteSearchText = value;
                OnPropertyChanged("NoteSearchText");
                OnSearchTextChanged();
            }
        }
        #endregion

        #region Loading
        public ContactViewPage()
        {
            PageRecordType = BaseTable.RecordType.Contact;
            AddDBTableMonitor(Contacts.TABLE_NAME);
            MouseLeftButtonDown += ContactViewPage_MouseLeftButtonDown;
        }

        protected override void LoadParameters()
        {
            base.LoadParameters();
            ShowSidePane = Parameters.GetBool(PARAMETER_SHOW_SIDE_PANE, true);
            ShowFollowupPanel = !IsTooltip;
            OnPropertyChanged("FollowupVisibility");
            OnPropertyChanged("ShowEmptyNextActionAboveNote");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (TopBarNoteControl != null)
            {
                _NoteTopBarHelper = new TopBarHelper(this);
                AddNoteTopBarOptions(_NoteTopBarHelper);
                TopBarNoteControl.ItemsSource = _NoteTopBarHelper.Options;
                TopBarNoteControl.MenuItemsSource = _NoteTopBarHelper.MenuOptions;
                TopBarNoteControl.TopBarOptionClicked -= TopBarNoteControl_TopBarOptionClicked;
                TopBarNoteControl.TopBarOptionClicked += TopBarNoteControl_TopBarOptionClicked;
            }
            if (SearchNoteControl != null)
            {
                SearchNoteControl.SearchTextChanged -= SearchNoteControl_SearchTextChanged;
                SearchNoteControl.SearchTextChanged += SearchNoteControl_SearchTextChanged;
            }
            UpdateTwoColumnModeConverter("TwoColumnModeConverter");
            AddFollowupHandlers();
        }

        /// <summary>
        /// The panels live as long as the page, so each one's handlers are added once, when the
        /// layout first shows it.
        /// </summary>
        private void AddFollowupHandlers()
        {
            if (FollowupPanel != null && _FollowupHandlersAdded.Add(FollowupPanel))
            {
                FollowupPanel.ShowCompleted = Prefs.Contacts.IncludeCompletedFollowups;
                FollowupPanel.SortAscending = Prefs.Contacts.FollowupSortAscending;
                FollowupPanel.SortByFollowup = Prefs.Contacts.SortByFollowup;
                FollowupPanel.LoadTopBar();
                FollowupPanel.FollowupAddEvent += (s, e) => AddFollowup(BaseTable.RecordType.Event, false);
                FollowupPanel.FollowupAddTask += (s, e) => AddFollowup(BaseTable.RecordType.Task, false);
                FollowupPanel.FollowupAddCall += (s, e) => AddFollowup(BaseTable.RecordType.Event, true);
                FollowupPanel.FollowupAddHistory += (s, e) => AddFollowup(BaseTable.RecordType.History, false);
                FollowupPanel.FollowupAddDeal += (s, e) => AddFollowup(BaseTable.RecordType.Deal, false);
                FollowupPanel.FollowupShowCompleted += FollowupPanel_FollowupShowCompleted;
                FollowupPanel.FollowupSortAscending += FollowupPanel_FollowupSortAscending;
                FollowupPanel.FollowupRefresh += (s, e) => LoadFollowups();
                FollowupPanel.FollowupClicked += FollowupPanel_FollowupClicked;
                FollowupPanel.FollowupCompleted += FollowupPanel_FollowupCompleted;
                FollowupPanel.FollowupChangeCategory += FollowupPanel_FollowupChangeCategory;
                FollowupPanel.FollowupPriority += FollowupPanel_FollowupPriority;
            }
        }

        protected override void OnUnloaded()
        {
            if (TopBarNoteControl != null)
                TopBarNoteControl.TopBarOptionClicked -= TopBarNoteControl_TopBarOptionClicked;
            if (SearchNoteControl != null)
                SearchNoteControl.SearchTextChanged -= SearchNoteControl_SearchTextChanged;
            base.OnUnloaded();
        }

        protected override void LoadRecord()
        {
            base.LoadRecord();
            long lID = RecordID;
            Task.Run(() => App.DB.Contacts.GetRecord(lID)).ContinueWith(t =>
            {
                if (t.IsFaulted || lID != RecordID)
                    return;
                if (!IsRecordSame(t.Result))
                {
                    RecordTable = t.Result;
                    DataContext = RecordsToItemsSource(RecordTable);
                    ResetStringLimitConverter("StringLimitConverter");
                }
                LoadSubPages();
            }, TaskSchedulerUI);
        }

        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();
            OnPropertyChanged("Notes");
            OnPropertyChanged("Phones");
            OnPropertyChanged("ShowNotesField");
            OnPropertyChanged("FollowupVisibility");
            OnPropertyChanged("ShowEmptyNextActionAboveNote");
            AddFollowupHandlers();
            LoadFollowups();
        }

        /// <summary>
        /// Shows the contact's note table and linked records next to the contact.
        /// </summary>
        private void LoadSubPages()
        {
            if (NoteTableFrameControl != null && Prefs.Contacts.UseContactNotesTable)
            {
                PageParameters parameters = new PageParameters();
                parameters[PARAMETER_ID] = RecordID;
                parameters[PARAMETER_MINI_MODE] = 1L;
                if (NoteListPage != null)
                    NoteListPage.Parameters = parameters;
                else
                    NoteTableFrameControl.Navigate(ContactNoteListPage.NAVIGATE_URI, parameters);
            }
        }

        /// <summary>
        /// A phone link: the number is called (on the phone or through the dialer).
        /// </summary>
        protected void PhoneViewControl_PhoneValueClicked(object sender, PhoneViewControl.PhoneValueClickedArgs e)
        {
            CallPhone(e.PhoneValue, RecordDisplayName, e.PhoneClickedType);
        }

        protected override void UpdateCategory(string sCategoryList)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[Contacts.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
            values[Contacts.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
            UpdateRecord(RecordID, values);
        }

        protected override void UpdateRecord(long lID, Dictionary<string, object> values)
        {
            base.UpdateRecord(lID, values);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Contacts.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Contact, lID);
        }
        #endregion

        #region Follow-ups
        /// <summary>
        /// Fills the follow-up panel: the contact's histories and past events and tasks, then its
        /// upcoming events and tasks (up to the next-action date) and, by preference, deals; each
        /// upcoming kind up to the follow-up count.
        /// </summary>
        protected void LoadFollowups()
        {
            if (FollowupPanel == null || !ShowFollowupPanel || RecordID == 0)
                return;
            long lID = RecordID;
            bool bCompleted = Prefs.Contacts.IncludeCompletedFollowups, bAscending = Prefs.Contacts.FollowupSortAscending;
            bool bDeals = Prefs.Contacts.ShowDealsInNextAction, bUntimed = Prefs.Contacts.ShowUntimedInNextAction;
            ContactsPrefs.SortByFollowupOption sort = Prefs.Contacts.SortByFollowup;
            int iCount = (int)Prefs.Contacts.FollowupCount;
            DateTime dtNextTo = DateTime.Now.AddDays(Prefs.Events.ShowNextActionsToDate);
            Func<IEnumerable<FollowupItem>, List<FollowupItem>> order = list => (sort != ContactsPrefs.SortByFollowupOption.AlarmDate ? list.OrderBy(i => i.StartTime)
                : bAscending ? list.OrderBy(i => i.AlarmTime) : list.OrderByDescending(i => i.AlarmTime)).ToList();
            Task.Run(() =>
            {
                bool bAdded;
                App.DB.CreateInternalEvents(DateTime.MinValue, dtNextTo, false, out bAdded, lID);
                List<FollowupItem> listLast = order(ToFollowupItems(App.DB.Histories, App.DB.Histories.GetLastActionForContact(lID, bCompleted, sort, bAscending), Histories.Fields.TIMESTAMP, FollowupItemType.LastAction)
                    .Concat(ToFollowupItems(App.DB.InternalEvents, App.DB.InternalEvents.GetLastActionForContact(lID, bCompleted, sort, bAscending), InternalEvents.Fields.START_TIME_UTC, FollowupItemType.LastAction))
                    .Concat(ToFollowupItems(App.DB.Tasks, App.DB.Tasks.GetLastActionForContact(lID, bCompleted, sort, bAscending), Tasks.Fields.DUE_TIME, FollowupItemType.LastAction)));
                List<FollowupItem> listNext = order(ToFollowupItems(App.DB.InternalEvents, App.DB.InternalEvents.GetNextActionForContact(lID, null, bCompleted, sort, bAscending), InternalEvents.Fields.START_TIME_UTC, FollowupItemType.NextAction)
                        .Where(i => i.StartTime <= dtNextTo).Take(iCount)
                    .Concat(ToFollowupItems(App.DB.Tasks, App.DB.Tasks.GetNextActionForContact(lID, null, bCompleted, sort, bAscending, bUntimed), Tasks.Fields.DUE_TIME, FollowupItemType.NextAction)
                        .Where(i => i.StartTime <= dtNextTo).Take(iCount))
                    .Concat(!bDeals ? new List<FollowupItem>() : ToFollowupItems(App.DB.Deals, App.DB.Deals.GetNextActionForContact(lID, null, bCompleted, sort, bAscending), Deals.Fields.ESTIMATED_CLOSE_DATE, FollowupItemType.NextAction)
                        .Take(iCount)));
                return new[] { listLast, listNext };
            }).ContinueWith(t =>
            {
                if (t.IsFaulted || lID != RecordID)
                    return;
                FollowupPanel.LastActions = t.Result[0];
                FollowupPanel.NextActions = t.Result[1];
            }, TaskSchedulerUI);
        }

        /// <summary>
        /// The rows of a follow-up query as panel items; an internal-events row is the occurrence
        /// (InternalID) of its calendar record (ID), whose note it reads.
        /// </summary>
        private static List<FollowupItem> ToFollowupItems(BaseTable source, DataTable table, string sStartField, FollowupItemType followupType)
        {
            List<FollowupItem> list = new List<FollowupItem>();
            bool bInternal = source is InternalEvents;
            using (table)
            {
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    Func<string, object> value = (name) => table.Columns.Contains(name) && !(row[name] is DBNull) ? row[name] : null;
                    Func<string, long> number = (name) => value(name) == null ? 0 : Convert.ToInt64(value(name));
                    Func<string, DateTime> date = (name) => number(name) == 0 ? DateTime.MinValue : BaseTable.ToDateTime(number(name)).ToLocalTime();
                    // Task due dates and deal close dates are noon UTC of the local date.
                    Func<string, DateTime> day = (name) => number(name) == 0 ? DateTime.MinValue : DateTime.SpecifyKind(BaseTable.ToDateTime(number(name)), DateTimeKind.Local);
                    BaseTable.RecordType recordType = bInternal ? (BaseTable.RecordType)number(InternalEvents.Fields.RECORD_TYPE) : source.GetRecordType();
                    string sNote = value("note") as string;
                    if (bInternal && number(InternalEvents.Fields.HASNOTE) != 0)
                        using (DataTable master = App.DB.GetTable(recordType)?.GetRecord(number(InternalEvents.Fields.MASTER_ID)))
                            sNote = master != null && master.Rows.Count > 0 && master.Columns.Contains("note") ? master.Rows[0]["note"] as string : null;
                    if (HtmlHelper.IsHTML(sNote))
                        sNote = HtmlHelper.StripHTML(sNote);
                    long lStatus = recordType == BaseTable.RecordType.Deal ? number(Deals.Fields.STATUS) : 0;
                    list.Add(new FollowupItem
                    {
                        RecordType = recordType,
                        FollowupType = followupType,
                        ID = number(bInternal ? InternalEvents.Fields.MASTER_ID : source.GetIDField()),
                        InternalID = bInternal ? number(InternalEvents.Fields.ID) : 0,
                        Subject = value("subject") as string,
                        Emoji = value(InternalEvents.Fields.EMOJI) as string,
                        IsAllday = number(InternalEvents.Fields.ALL_DAY) != 0,
                        StartTime = bInternal || source is Histories ? date(sStartField) : day(sStartField),
                        EndTime = date(InternalEvents.Fields.END_TIME_UTC),
                        AlarmTime = date(bInternal ? InternalEvents.Fields.ALARM_INSTANCE : Tasks.Fields.ALARM_TIME),
                        Priority = number(Tasks.Fields.PRIORITY),
                        PriorityString = value(Tasks.Fields.PRIORITY_STRING) as string,
                        Category = (value(Tasks.Fields.CATEGORY) ?? value(Histories.Fields.CATEGORY)) as string,
                        MultiCategory = value(Tasks.Fields.MULTICATEGORY) as string,
                        Location = value("location") as string,
                        Completed = recordType == BaseTable.RecordType.History ? number(Histories.Fields.RESULT) == (long)Histories.HistoryResult.Completed
                            : recordType == BaseTable.RecordType.Deal ? lStatus == (long)Deals.Status.ClosedWon || lStatus == (long)Deals.Status.ClosedLost
                            : number(Tasks.Fields.COMPLETED) != 0,
                        Status = recordType == BaseTable.RecordType.Deal ? ((Deals.Status)lStatus).ToString() : value(Tasks.Fields.STATUS) as string,
                        HistoryType = recordType == BaseTable.RecordType.History ? (Histories.HistoryType)number(Histories.Fields.TYPE) : Histories.HistoryType.Event,
                        NoteLine = Utility.StringToList(sNote, "\n")?.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s))?.Trim(),
                        MultiContactIds = (value(Tasks.Fields.MULTICONTACTIDS) ?? value(Histories.Fields.CONTACTIDS)) as string,
                        MultiContactNames = (value(Tasks.Fields.MULTICONTACTNAMES) ?? value(Histories.Fields.CONTACTNAMES)) as string,
                        UserID = number(Tasks.Fields.USERID),
                        MultiUserID = value(Tasks.Fields.MULTIUSERID) as string,
                        RRule = value(Tasks.Fields.RRULE) as string,
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Opens a new event (or call), task, history or deal linked to this contact.
        /// </summary>
        private void AddFollowup(BaseTable.RecordType recordType, bool bCall)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_LINKED_CONTACT_ID] = RecordID;
            if (bCall)
                parameters[PARAMETER_IS_CALL] = 1L;
            switch (recordType)
            {
                case BaseTable.RecordType.Event:
                    EventPages.EventEditPage.ShowAddWithContact(ParentWindow, RecordID, parameters);
                    break;
                case BaseTable.RecordType.Task:
                    TaskPages.TaskEditPage.Show(ParentWindow, 0, parameters);
                    break;
                case BaseTable.RecordType.History:
                    HistoryPages.HistoryEditPage.ShowAddWithContact(ParentWindow, RecordID);
                    break;
                case BaseTable.RecordType.Deal:
                    DealPages.DealEditPage.Show(ParentWindow, 0, parameters);
                    break;
            }
            LoadFollowups();
        }

        private void FollowupPanel_FollowupShowCompleted(object sender, RoutedEventArgs e)
        {
            Prefs.Contacts.IncludeCompletedFollowups = ((FollowupControl)sender).ShowCompleted;
            LoadFollowups();
        }

        private void FollowupPanel_FollowupSortAscending(object sender, RoutedEventArgs e)
        {
            Prefs.Contacts.FollowupSortAscending = ((FollowupControl)sender).SortAscending;
            Prefs.Contacts.SortByFollowup = ((FollowupControl)sender).SortByFollowup;
            LoadFollowups();
        }

        private void FollowupPanel_FollowupClicked(object source, FollowupControl.FollowupItemArgs e)
        {
            if (e.Followup == null || e.Followup.IsCurrentTimeSeparator)
                return;
            FollowupPanel.EditRecord(e.Followup, null);
            LoadFollowups();
        }

        /// <summary>
        /// Completes (or reopens) a task or event; completing asks for the history entry first when
        /// the completion dialog is on.
        /// </summary>
        private void FollowupPanel_FollowupCompleted(object source, FollowupControl.FollowupItemArgs e)
        {
            FollowupItem item = e.Followup;
            bool bCompleted = !item.Completed;
            if (!IsUserReadOnly && (item.RecordType == BaseTable.RecordType.Task || item.RecordType == BaseTable.RecordType.Event)
                && (!bCompleted || !Prefs.Histories.UseCompletionDialog || HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(item.RecordType, item.ID, item.InternalID)))
            {
                if (item.RecordType == BaseTable.RecordType.Task)
                    App.DB.CompleteTask(item.ID, bCompleted);
                else
                    App.DB.CompleteEvent(item.ID, item.InternalID, bCompleted);
                OnRecordChanged(item.RecordType, item.ID);
            }
            LoadFollowups();
        }

        private void FollowupPanel_FollowupChangeCategory(object source, FollowupControl.FollowupItemArgs e)
        {
            FollowupItem item = e.Followup;
            CategoryPages.CategoryListPage.ShowCategoryPicker(ParentWindow, item.MultiCategory, true, true, new CategoryManager(), false, false, false, result =>
            {
                if (result != null && result.IsCategory)
                {
                    FollowupPanel.UpdateCategory(item, result.CategoryList);
                    LoadFollowups();
                }
            });
        }

        /// <summary>
        /// Moves a task's or history's priority on, as the task list's priority button does.
        /// </summary>
        private void FollowupPanel_FollowupPriority(object source, FollowupControl.FollowupItemArgs e)
        {
            FollowupItem item = e.Followup;
            BaseTable table = item.RecordType == BaseTable.RecordType.Task ? App.DB.Tasks : item.RecordType == BaseTable.RecordType.History ? (BaseTable)App.DB.Histories : null;
            if (table == null || IsUserReadOnly)
                return;
            string sKey = item.RecordType + ":" + item.ID;
            long lPrevious;
            if (!_FollowupPreviousPriorities.TryGetValue(sKey, out lPrevious))
                lPrevious = item.Priority;
            _FollowupPreviousPriorities[sKey] = item.Priority;
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[Tasks.Fields.PRIORITY] = TaskPages.TaskListPage.GetNextPriority(item.Priority, lPrevious);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            table.UpdateRecord(item.ID, values);
            OnRecordChanged(item.RecordType, item.ID);
            LoadFollowups();
        }
        #endregion

        #region Handlers
        private void ContactViewPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2 || IsUserReadOnly || IsTooltip)
                return;
            PageParameters parameters = new PageParameters();
            if (UpdatePageParametersForMouseDown(parameters, e.OriginalSource as FrameworkElement))
            {
                e.Handled = true;
                ShowEditDialog(ParentWindow, RecordID, parameters);
            }
        }

        private void TopBarNoteControl_TopBarOptionClicked(TopBarOption item)
        {
            if (item == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_TIMESTAMP:
                    ButtonDateAndTime_Click(this, new RoutedEventArgs());
                    break;
                case TopBarHelper.TOPBAR_ID_ADD:
                    PageParameters parameters = new PageParameters();
                    parameters[PARAMETER_LINKED_CONTACT_ID] = RecordID;
                    new DialogWindow(ContactNoteEditPage.NAVIGATE_URI, App.GetString("Notes"), parameters) { Owner = ParentWindow }.ShowDialog();
                    break;
                case TopBarHelper.TOPBAR_ID_SEARCH:
                    SearchNoteControl?.FocusOnSearch();
                    break;
            }
        }

        private void SearchNoteControl_SearchTextChanged(object source, SearchListControl.SearchTextChangedArgs e)
        {
            NoteSearchText = e.Text;
        }

        protected void ButtonCategory_Click(object sender, RoutedEventArgs e)
        {
            ChangeCategory(GetFieldString(Contacts.Fields.MULTICATEGORY, null));
        }

        protected void ButtonChat_Click(object sender, RoutedEventArgs e)
        {
            StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
        }

        protected void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            if (NoteFieldControl2 != null)
                AddDateTimeStamp(Contacts.Fields.NOTES, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        protected void NoteTableFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Content is BasePage page)
            {
                page.ParentBasePage = this;
                if (e.ExtraData is PageParameters parameters)
                    page.Parameters = parameters;
            }
        }

        protected void RecordContentFrameList_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Content is BasePage page)
            {
                page.ParentBasePage = this;
                if (e.ExtraData is PageParameters parameters)
                    page.Parameters = parameters;
            }
        }
        #endregion
    }
}
