/*
 * Provides a WPF editing page for a single task record, built on the TaskEditPage base class,
 * which it supplies with this page's controls and which owns the record's field access.
 * Quick-option bars are bound to lazily built item lists: due and start dates, an all-day alarm
 * time, recurrence, a numeric priority list, and a priority made of a letter and a digit. Each
 * selected value has a long property whose setter writes a record field through SetField or
 * SetFieldLong. In the other direction, OnRecordLoaded and OnFieldChanged read the fields back and
 * set the selections again. The due-date bar reads and writes the startTimestamp field and the
 * start-date bar reads and writes startDate2, and each bar pushes the other field when the two
 * dates would cross. The page subscribes to preference changes in OnLoaded and unsubscribes in
 * OnUnloaded, so that the emoji and activity-type flags update live.
 */
using QuaviRex.Controls;
using static QuaviRex.Controls.QuickOptionsHorizontalBar;
using QuaviRex.Database;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.TaskPages
{
    /// <summary>
    /// Interaction logic for TaskEditPage2020.xaml
    /// </summary>
    public partial class TaskEditPage2020 : TaskEditPage
    {
        private const string TAG = "TaskEditPage2020";
        /// <summary>
        /// Relative URI of this page's XAML, also returned through SelfUri.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TaskPages/TaskEditPage2020.xaml", UriKind.Relative);

        protected override Uri SelfUri => NAVIGATE_URI;

        /// <summary>
        /// Returns null, so this page gives the base class no top bar control.
        /// </summary>
        protected override TopBarControl TopBarControl => null;
        protected override string PageDisplayName => App.GetString("DejaTasks");
        /// <summary>
        /// These overrides hand the base class controls declared in this page's XAML, so the shared
        /// edit logic works on them.
        /// </summary>
        protected override SaveCancelMoreControl SaveCancelMore => SaveCancelMoreControl;

        protected override Control FocusInitial => TextBoxSubject;

        protected override TextBox TemplateNameControl => TextBoxTemplate;
        protected override TextBox NoteFieldControl => TextBoxNote;

        protected override RichTextBox RichNoteFieldControl => RichTextBoxNote;
        protected override HtmlEditControls RichNoteFieldEditControl => RichTextBoxEditControls;

        /// <summary>
        /// Hides the base class's static DefaultSize with a width of 1000 and a height of 0.
        /// </summary>
        public static new Size DefaultSize
        {
            get { return new Size(1000, 0); }
        }

        /// <summary>
        /// Has no backing field and reads the preference each time; bindings learn of changes only
        /// through the notification raised in Events_OnPreferenceChanged.
        /// </summary>
        public bool ShowActivityTypes
        {
            get { return Prefs.Events.UseActivityTypes; }
        }

        public bool ShowEmojis
        {
            get { return Prefs.Events.UseEmojis; }
        }

        public TaskEditPage2020()
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Paired with the removal in OnUnloaded; without that, the preference event would keep
            // a reference to this page and keep calling it after it is unloaded.
            Prefs.Events.OnPreferenceChanged += Events_OnPreferenceChanged;

            if (Prefs.General.UseAutocomplete)
            {
                // The most-recently-used subjects are handed over as one delimited value, and only
                // when autocomplete is turned on at load time.
                TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Tasks.MRUSubject;
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            Prefs.Events.OnPreferenceChanged -= Events_OnPreferenceChanged;
        }

        private void Events_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Preference names are compared exactly and case-sensitively, and either name raises
            // both notifications, because the handler does not tell them apart.
            if (e.Name.Equals("eventUseEmojis") || e.Name.Equals("useActivityTypes"))
            {
                OnPropertyChanged("ShowActivityTypes");
                OnPropertyChanged("ShowEmojis");
            }
        }

        protected override void OnFieldChanged(object sender, DataColumnChangeEventArgs e)
        {
            base.OnFieldChanged(sender, e);

            // The base handler runs first, then the column name picks one follow-up. Other columns
            // get nothing extra here.
            if (e.Column.ColumnName.Equals("completed"))                OnCompletedChanged();
            else if (e.Column.ColumnName.Equals("priorityString"))      LoadPriorityAlphaQuickOptions();
            else if (e.Column.ColumnName.Equals("rrule"))               OnPropertyChanged(nameof(RecurrenceType));

        }

        protected override void OnCompletedChanged()
        {
            base.OnCompletedChanged();

            // Only the value 1 counts as completed; any other value leaves the task unchecked.
            Boolean isCompleted = GetFieldLong("completed", 0) == 1;

            // We're updating percentCompleted based on check in the box or not, not procentcompleted changing
            if (isCompleted)
            {
                // Must be saved before the SetField below overwrites percentComplete with 100. For
                // example, at 40% checking stores 40, and unchecking later restores 40; if the
                // task was already at 100% when checked, unchecking drops it to 0.
                PercentCompleteOld = GetFieldLong("percentComplete", 0);
            }

            // Set the checkbox to what it should be
            // Checking the box should set the percentage to 100
            SetField("percentComplete", isCompleted ? 100 : (PercentCompleteOld < 100 ? PercentCompleteOld : 0));       //If the old value was complete, we will go to 0% complete

            // Now any status=complete tasks that were in the checklist, now are "complete" because 100% completed = checkbox
            if (StatusOption.GetStatus(GetFieldString("status", null)) == Tasks.Status.Completed)
            {
                // The check box is based on percentageComplete, but the status is complete
                long percentComplete = GetFieldLong("percentComplete");
                // Runs after percentComplete was set above, so a checked box (100%) turns a
                // Completed status into InProgress, and an unchecked box at 0% turns it into
                // NotStarted. The enum is cast to long because the status field is numeric.
                SetField("status", (long)(percentComplete > 0 ? Tasks.Status.InProgress : Tasks.Status.NotStarted));
            }
        }

        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _DueDateQuickOptionItems;
        /// <summary>
        /// Built once on first read and then cached. It holds seven items, Today, Tomorrow and
        /// Monday to Friday, whose values are StartDateOption cast to long, so the position of each
        /// item matches the enum order.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> DueDateQuickOptionItems
        {
            get
            {
                if (_DueDateQuickOptionItems == null)
                {
                    _DueDateQuickOptionItems = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TodayWithShortcut"), (long)StartDateOption.Today));
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("TomorrowWithShortcut"), (long)StartDateOption.Tomorrow));
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Monday), (long)StartDateOption.Monday));
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Tuesday), (long)StartDateOption.Tuesday));
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Wednesday), (long)StartDateOption.Wednesday));
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Thursday), (long)StartDateOption.Thursday));
                    _DueDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Friday), (long)StartDateOption.Friday));
                }

                return _DueDateQuickOptionItems;
            }
        }


        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _StartDateQuickOptionItems;
        /// <summary>
        /// Same seven options and values as the due-date list, but it uses the labels without
        /// shortcuts.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> StartDateQuickOptionItems
        {
            get
            {
                if (_StartDateQuickOptionItems == null)
                {
                    _StartDateQuickOptionItems = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("Today"), (long)StartDateOption.Today));
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("Tomorrow"), (long)StartDateOption.Tomorrow));
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Monday), (long)StartDateOption.Monday));
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Tuesday), (long)StartDateOption.Tuesday));
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Wednesday), (long)StartDateOption.Wednesday));
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Thursday), (long)StartDateOption.Thursday));
                    _StartDateQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.DayOfWeekNameSingleLetter(DayOfWeek.Friday), (long)StartDateOption.Friday));
                }

                return _StartDateQuickOptionItems;
            }
        }



        /// <summary>
        /// -1 means no quick option is selected. The setter does nothing when the value is
        /// unchanged, so choosing the same option again does not rewrite the field.
        /// </summary>
        private long _DueDateQuickOptionValue = -1;
        public long DueDateQuickOptionValue
        {
            get { return _DueDateQuickOptionValue; }
            set
            {
                if (_DueDateQuickOptionValue != value)
                {
                    _DueDateQuickOptionValue = value;
                    OnPropertyChanged("DueDateQuickOptionValue");
                    // Runs after the notification, and it is what writes the chosen date into the
                    // record; a value of -1 is ignored there.
                    OnDueDateQuickOptionValueChanged();
                }
            }
        }

        private long _StartDateQuickOptionValue = -1;
        public long StartDateQuickOptionValue
        {
            get { return _StartDateQuickOptionValue; }
            set
            {
                if (_StartDateQuickOptionValue != value)
                {
                    _StartDateQuickOptionValue = value;
                    OnPropertyChanged("StartDateQuickOptionValue");
                    OnStartDateQuickOptionValueChanged();
                }
            }
        }

        /// <summary>
        /// Finds which option, if any, produces exactly the stored startTimestamp. DateTime.Equals
        /// compares ticks, so only values stored at noon on that date match. The first match in
        /// list order wins: when today is Monday, Tomorrow and Tuesday give the same date and
        /// Tomorrow is picked.
        /// </summary>
        private void InitializeDueDateQuickOptionValue()
        {
            Boolean found = false;
            DateTime startDate = Database.BaseTable.ToDateTime(GetFieldLong("startTimestamp"));
            foreach (QuickOptionsHorizontalBar.QuickOptionItem item in DueDateQuickOptionItems)
            {
                StartDateOption value = (StartDateOption)item.Value;
                if (startDate.Equals(GetDateFromStartDateOption(value)))
                {
                    // Goes through the property setter, so a match also runs
                    // OnDueDateQuickOptionValueChanged, which writes the same date back.
                    DueDateQuickOptionValue = (long)value;
                    found = true;
                    break;
                }
            }
            // No match, such as an unset date or one more than a week out, clears the selection
            // without touching the field.
            if (!found) this.DueDateQuickOptionValue = -1;
        }

        private void InitializeStartDateQuickOptionValue()
        {
            Boolean found = false;
            // Mirrors InitializeDueDateQuickOptionValue, but works on the startDate2 field and the
            // start-date list.
            DateTime startDate = Database.BaseTable.ToDateTime(GetFieldLong("startDate2"));
            foreach (QuickOptionsHorizontalBar.QuickOptionItem item in StartDateQuickOptionItems)
            {
                StartDateOption value = (StartDateOption)item.Value;
                if (startDate.Equals(GetDateFromStartDateOption(value)))
                {
                    StartDateQuickOptionValue = (long)value;
                    found = true;
                    break;
                }
            }
            if (!found) this.StartDateQuickOptionValue = -1;
        }

        /// <summary>
        /// Values are the same longs stored in the quick-option items, so item.Value casts straight
        /// back to this enum.
        /// </summary>
        private enum StartDateOption : long
        {
            Today = 0, Tomorrow = 1,
            Monday = 2, Tuesday = 3, Wednesday = 4, Thursday = 5, Friday = 6
        }

        /// <summary>
        /// Returns today at 12:00 with Kind Utc, built from the local calendar date. Tomorrow is
        /// one day after that. For a weekday, it is the first date from tomorrow onward that falls
        /// on that weekday, so the result is 1 to 7 days ahead and never today. For example, on a
        /// Wednesday, Thursday gives tomorrow and Wednesday gives the date seven days out. Any
        /// other value returns DateTime.MinValue.
        /// </summary>
        private DateTime GetDateFromStartDateOption(StartDateOption option)
        {
            DateTime startDate = DateTime.MinValue;
            DateTime today = DateTime.Today;
            DateTime tomorrow = DateTime.MinValue;

            // Always work in UTC kind
            today = new DateTime(today.Year, today.Month, today.Day, 12, 0, 0, 0, DateTimeKind.Utc);
            tomorrow = today.AddDays(1);

            switch (option)
            {
                case StartDateOption.Today:
                    startDate = today;
                    break;
                case StartDateOption.Tomorrow:
                    startDate = tomorrow;
                    break;
                case StartDateOption.Monday:
                case StartDateOption.Tuesday:
                case StartDateOption.Wednesday:
                case StartDateOption.Thursday:
                case StartDateOption.Friday:
                    DayOfWeek day = DayOfWeek.Monday;
                    switch (option)
                    {
                        case StartDateOption.Monday:
                            day = DayOfWeek.Monday;
                            break;
                        case StartDateOption.Tuesday:
                            day = DayOfWeek.Tuesday;
                            break;
                        case StartDateOption.Wednesday:
                            day = DayOfWeek.Wednesday;
                            break;
                        case StartDateOption.Thursday:
                            day = DayOfWeek.Thursday;
                            break;
                        case StartDateOption.Friday:
                            day = DayOfWeek.Friday;
                            break;
                        default:
                            break;
                    }
                    // Starting from tomorrow rather than today is what pushes a same-weekday
                    // choice to the following week.
                    startDate = tomorrow;
                    while (startDate.DayOfWeek != day)
                    {
                        startDate = startDate.AddDays(1);
                    }
                    break;
            }

            return startDate;
        }

        /// <summary>
        /// Applies a chosen due date to startTimestamp, first pulling startDate2 back to the due
        /// date when it is set and would otherwise come after the new due date.
        /// </summary>
        private void OnDueDateQuickOptionValueChanged()
        {
            if (DueDateQuickOptionValue < 0) return;
            DateTime dueDate = GetDateFromStartDateOption((StartDateOption)DueDateQuickOptionValue);
            DateTime startDate = Database.BaseTable.ToDateTime(GetFieldLong("startTimestamp"));
            DateTime secondaryStartDate = Database.BaseTable.ToDateTime(GetFieldLong("startDate2"));

            // Is the due Date after the startDate ? If so, live up to the rule the due date is not before start date
            if (secondaryStartDate != DateTime.MinValue && secondaryStartDate != Database.BaseTable.DateNotSet && secondaryStartDate > dueDate)
            {
                SetFieldLong("startDate2", Database.BaseTable.ToDateTime(dueDate, true));
                // Re-selects the start-date option through its setter. At this point
                // startTimestamp still holds the old due date, because the new one is written only
                // after this block.
                InitializeStartDateQuickOptionValue();  // For the UI
            }

            SetFieldLong("startTimestamp", Database.BaseTable.ToDateTime(dueDate, true));
        }

        /// <summary>
        /// Mirror of OnDueDateQuickOptionValueChanged: a start date later than an existing due date
        /// moves the due date forward to match it, before startDate2 itself is written.
        /// </summary>
        private void OnStartDateQuickOptionValueChanged()
        {
            if (StartDateQuickOptionValue < 0) return;
            DateTime startDate = GetDateFromStartDateOption((StartDateOption)StartDateQuickOptionValue);
            DateTime dueDate = Database.BaseTable.ToDateTime(GetFieldLong("startTimestamp"));

            // Secondary start date can not be after the due date
            if (dueDate != DateTime.MinValue && dueDate != Database.BaseTable.DateNotSet && startDate > dueDate)
            {
                SetFieldLong("startTimestamp", Database.BaseTable.ToDateTime(startDate, true));
                InitializeDueDateQuickOptionValue();  // For the UI
            }

            SetFieldLong("startDate2", Database.BaseTable.ToDateTime(startDate, true));
        }

        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _AlarmAlldayQuickOptionItems;
        /// <summary>
        /// Values are minutes after local midnight: 420, 480, 540 and 600 are 07:00 to 10:00, and
        /// -1 means no alarm. Labels are formatted once, from the day of first access.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> AlarmAlldayQuickOptionItems
        {
            get
            {
                if (_AlarmAlldayQuickOptionItems == null)
                {
                    // For all day events, provide quick options
                    DateTime now = DateTime.Now;
                    DateTime midnight = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0, DateTimeKind.Local);
                    _AlarmAlldayQuickOptionItems = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    _AlarmAlldayQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("None"), -1));
                    _AlarmAlldayQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.Time((midnight.AddHours(7))), 420));
                    _AlarmAlldayQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.Time((midnight.AddHours(8))), 480));
                    _AlarmAlldayQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.Time((midnight.AddHours(9))), 540));
                    _AlarmAlldayQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.Time((midnight.AddHours(10))), 600));
                    // Add the default time in (if there is one)
                    if (Prefs.Alarms.DefaultAlldayAlarmMinutes >= 0)
                    {
                        // Only a preferred default of 0 or more is passed to
                        // BaseOptionHelper.InsertOptionByValue2. A default of 450, for example,
                        // gets a 07:30 label and the value 450.
                        BaseOptionHelper.InsertOptionByValue2(_AlarmAlldayQuickOptionItems, new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.Time((midnight.AddMinutes(Prefs.Alarms.DefaultAlldayAlarmMinutes))), Prefs.Alarms.DefaultAlldayAlarmMinutes));
                    }
                }

                return _AlarmAlldayQuickOptionItems;
            }
        }

        /// <summary>
        /// Getter: an alarmDateTime of 0 yields -1. Otherwise the alarm is converted to local time
        /// and measured in whole minutes from local midnight of the task's date. If startTimestamp
        /// is 0, today's date is used. An alarm at 08:30 on the task's own day yields 510; an alarm
        /// the day before yields a negative number.
        /// </summary>
        public long AlldayAlarmMinutesIntoDay
        {
            get
            {
                long value = -1;
                long alarmDateTime = GetFieldLong("alarmDateTime");
                long startTimestamp = GetFieldLong("startTimestamp");
                if (alarmDateTime != 0)
                {
                    DateTime alarmDt = Database.BaseTable.ToDateTime(alarmDateTime).ToLocalTime();

                    // All day events have the start time in UTC, which we must convert to LOCAL timezone
                    DateTime now = DateTime.Now;
                    DateTime startDate = DateTime.MinValue;
                    if (startTimestamp != 0)
                    {
                        startDate = Database.BaseTable.ToDateTime(startTimestamp);
                    }
                    else
                    {
                        startDate = new DateTime(now.Year, now.Month, now.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                    }
                    // Keeps only the year, month and day of the stored date and rebuilds it as
                    // local midnight, so the day is the stored calendar date and not shifted by
                    // the time zone.
                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0, 0, DateTimeKind.Local);

                    value = (long)(alarmDt - startDate).TotalMinutes;
                }
                return value;
            }

            set
            {
                // -1, the None item, clears the alarm by storing 0. Any other value is added as
                // minutes to local midnight of the task's date, found the same way as in the
                // getter.
                if (value == -1)
                {
                    SetFieldLong("alarmDateTime", 0);
                }
                else
                {
                    long startTimestamp = GetFieldLong("startTimestamp");
                    DateTime now = DateTime.Now;
                    DateTime startDate = DateTime.MinValue;
                    if (startTimestamp != 0)
                    {
                        startDate = Database.BaseTable.ToDateTime(startTimestamp);
                    }
                    else
                    {
                        startDate = new DateTime(now.Year, now.Month, now.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                    }
                    DateTime midnight = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
                    midnight = midnight.AddMinutes(value);

                    SetFieldLong("alarmDateTime", Database.BaseTable.ToDateTime(midnight, true));
                }
                // Raised here because the value is not cached and is always derived from the
                // fields.
                OnPropertyChanged("AlldayAlarmMinutesIntoDay");
            }
        }


        /// <summary>
        /// After a record loads, every derived selection is rebuilt from the fields. The date
        /// initializers go through the setters, so a matching option writes its own date back into
        /// the field.
        /// </summary>
        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();

            OnPropertyChanged("AlldayAlarmMinutesIntoDay");
            InitializeDueDateQuickOptionValue();
            InitializeStartDateQuickOptionValue();

            LoadPriorityAlphaQuickOptions();
        }


        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _RecurrenceQuickOptionItems;
        /// <summary>
        /// Built once, with five items whose values are 0, 1, 2, 3 and 5 as written.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> RecurrenceQuickOptionItems
        {
            get
            {
                if (_RecurrenceQuickOptionItems == null)
                {
                    _RecurrenceQuickOptionItems = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    _RecurrenceQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("Never"), 0));
                    _RecurrenceQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("RecurrenceDaily"), 1));
                    _RecurrenceQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("RecurrenceWeekly"), 2));
                    _RecurrenceQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("Monthly"), 3));
                    _RecurrenceQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(App.GetString("Yearly"), 5));
                }

                return _RecurrenceQuickOptionItems;
            }
        }


        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _PriorityQuickOptionItems;
        /// <summary>
        /// Copies PriorityOptions on first read. If PriorityOptions is null at that moment, the
        /// empty collection is cached and is not rebuilt later.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> PriorityQuickOptionItems
        {
            get
            {
                if (_PriorityQuickOptionItems == null)
                {
                    _PriorityQuickOptionItems = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    if (this.PriorityOptions != null)
                    {
                        foreach (PriorityOption option in this.PriorityOptions)
                        {
                            _PriorityQuickOptionItems.Add(new QuickOptionsHorizontalBar.QuickOptionItem(option.Name, option.Value));
                        }
                    }
                }

                return _PriorityQuickOptionItems;
            }
        }


        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _PriorityQuickOptionItemsAlpha;
        /// <summary>
        /// Always starts with A, B and C, whose values are their character codes ('A' is 65).
        /// Letters parsed from PriorityStringOptions are then added until the list holds 5 items,
        /// so at most two extra letters appear. For example, entries A1, D2, E1 and F3 add D and E,
        /// and F is cut off by the cap.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> PriorityQuickOptionItemsAlpha
        {
            get
            {
                if (_PriorityQuickOptionItemsAlpha == null)
                {
                    _PriorityQuickOptionItemsAlpha = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    _PriorityQuickOptionItemsAlpha.Add(new QuickOptionsHorizontalBar.QuickOptionItem("A", (long)'A'));
                    _PriorityQuickOptionItemsAlpha.Add(new QuickOptionsHorizontalBar.QuickOptionItem("B", (long)'B'));
                    _PriorityQuickOptionItemsAlpha.Add(new QuickOptionsHorizontalBar.QuickOptionItem("C", (long)'C'));
                    // Add existing values that are repeated
                    if (this.PriorityStringOptions != null && this.PriorityStringOptions.Count > 0)
                    {
                        List<String> seen = new List<string>();
                        foreach (QuickOptionsHorizontalBar.QuickOptionItem myItem in _PriorityQuickOptionItemsAlpha)
                        {
                            seen.Add(myItem.Name);
                        }
                        foreach (BaseOption<Int64> option in this.PriorityStringOptions)
                        {
                            // The cap is checked before each entry, so the loop ends as soon as
                            // the fifth item exists.
                            if (_PriorityQuickOptionItemsAlpha.Count >= 5)
                            {
                                break;
                            }

                            // PriorityStringOptions contains the lookup table 1-15 -> (A1, A2, A3, B1, ...)
                            if (option.Value != OPTION_MANAGE && option.Value != 0)   // Managing list and 'None' are not options we would be considering for priority list
                            {
                                string parsedAlpha = null;
                                int parsedInt = 0;
                                PriorityStrings.ParsePriority(option.Name, out parsedAlpha, out parsedInt);
                                // Upper-casing means "d1" and "D2" both map to D and add it only
                                // once.
                                parsedAlpha = parsedAlpha != null ? parsedAlpha.ToUpper() : null;
                                if (parsedAlpha != null && parsedAlpha.Length > 0 && !seen.Contains(parsedAlpha))
                                {
                                    // The item value is the code of the first letter, which
                                    // OnPriorityAlphaQuickOptionChanged casts back to a char.
                                    _PriorityQuickOptionItemsAlpha.Add(new QuickOptionsHorizontalBar.QuickOptionItem(parsedAlpha, (long)parsedAlpha[0]));
                                    seen.Add(parsedAlpha);
                                }
                            }
                        }
                    }
                }

                return _PriorityQuickOptionItemsAlpha;
            }
        }

        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _PriorityQuickOptionItemsAlpha2;
        /// <summary>
        /// Digits 1 to 3 come first. Parsed digits are then added, de-duplicated by number,
        /// skipping 0, and capped at 5 items. For example, A4, B4 and C7 add 4 and 7. An entry is
        /// skipped unless a non-empty letter part was also parsed.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> PriorityQuickOptionItemsAlpha2
        {
            get
            {
                if (_PriorityQuickOptionItemsAlpha2 == null)
                {
                    _PriorityQuickOptionItemsAlpha2 = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();
                    _PriorityQuickOptionItemsAlpha2.Add(new QuickOptionsHorizontalBar.QuickOptionItem("1", 1));
                    _PriorityQuickOptionItemsAlpha2.Add(new QuickOptionsHorizontalBar.QuickOptionItem("2", 2));
                    _PriorityQuickOptionItemsAlpha2.Add(new QuickOptionsHorizontalBar.QuickOptionItem("3", 3));
                    // Add existing values that are repeated
                    if (this.PriorityStringOptions != null && this.PriorityStringOptions.Count > 0)
                    {
                        List<int> seen = new List<int>();
                        foreach (QuickOptionsHorizontalBar.QuickOptionItem myItem in _PriorityQuickOptionItemsAlpha2)
                        {
                            seen.Add((int)myItem.Value);
                        }
                        foreach (BaseOption<Int64> option in this.PriorityStringOptions)
                        {
                            if (_PriorityQuickOptionItemsAlpha2.Count >= 5)
                            {
                                break;
                            }

                            // PriorityStringOptions contains the lookup table 1-15 -> (A1, A2, A3, B1, ...)
                            if (option.Value != OPTION_MANAGE && option.Value != 0)   // Managing list and 'None' are not options we would be considering for priority list
                            {
                                string parsedAlpha = null;
                                int parsedInt = 0;
                                PriorityStrings.ParsePriority(option.Name, out parsedAlpha, out parsedInt);
                                if (parsedAlpha != null && parsedAlpha.Length > 0 && !seen.Contains(parsedInt) && parsedInt != 0)
                                {
                                    _PriorityQuickOptionItemsAlpha2.Add(new QuickOptionsHorizontalBar.QuickOptionItem(parsedInt.ToString(), parsedInt));
                                    seen.Add(parsedInt);
                                }
                            }
                        }
                    }
                }

                return _PriorityQuickOptionItemsAlpha2;
            }
        }

        /// <summary>
        /// Holds a character code, or -1 when no letter is selected. The backing field is assigned
        /// before OnPriorityAlphaQuickOptionChanged runs, because that method reads both priority
        /// properties to build the field value.
        /// </summary>
        private long _PriorityQuickOptionValueAlpha = -1;
        public long PriorityQuickOptionValueAlpha
        {
            get { return _PriorityQuickOptionValueAlpha; }
            set
            {
                if (_PriorityQuickOptionValueAlpha != value)
                {
                    _PriorityQuickOptionValueAlpha = value;

                    // This writes priorityString, which raises OnFieldChanged and runs
                    // LoadPriorityAlphaQuickOptions, and that refreshes both values without
                    // writing the field again.
                    OnPriorityAlphaQuickOptionChanged();
                    OnPropertyChanged("PriorityQuickOptionValueAlpha");
                }
            }
        }

        private long _PriorityQuickOptionValueAlpha2 = -1;
        public long PriorityQuickOptionValueAlpha2
        {
            get { return _PriorityQuickOptionValueAlpha2; }
            set
            {
                if (_PriorityQuickOptionValueAlpha2 != value)
                {
                    _PriorityQuickOptionValueAlpha2 = value;

                    // Same write-then-notify order as the letter setter, so the priority string is
                    // rebuilt from the new digit and the current letter.
                    OnPriorityAlphaQuickOptionChanged();
                    OnPropertyChanged("PriorityQuickOptionValueAlpha2");
                }
            }
        }

        /// <summary>
        /// Joins the selected letter and digit into priorityString: a letter value of 66 and a
        /// digit of 2 give "B2". The SetField call raises OnFieldChanged, which runs
        /// LoadPriorityAlphaQuickOptions again.
        /// </summary>
        private void OnPriorityAlphaQuickOptionChanged()
        {
            char alphaItemValue = (char)PriorityQuickOptionValueAlpha;
            int numericItemValue = (int)PriorityQuickOptionValueAlpha2;
            string priorityString = alphaItemValue.ToString() + numericItemValue.ToString();
            SetField("priorityString", priorityString);
        }

        /// <summary>
        /// Reads priorityString back into the two selections. It assigns the backing fields
        /// directly, so no setter runs and the field is not written again, which prevents a loop
        /// with OnPriorityAlphaQuickOptionChanged. If the split gives 'C' and 3, the values become
        /// 67 and 3.
        /// </summary>
        private void LoadPriorityAlphaQuickOptions()
        {
            string priorityString = GetFieldString("priorityString");
            char alpha = '\0';
            Int32 num = 0;
            Tasks.SplitFranklinCoveyPriority(priorityString, out alpha, out num);
            _PriorityQuickOptionValueAlpha = (int)alpha;
            _PriorityQuickOptionValueAlpha2 = num;
            // Both notifications are raised every time, because the fields were set without going
            // through the setters.
            OnPropertyChanged("PriorityQuickOptionValueAlpha");
            OnPropertyChanged("PriorityQuickOptionValueAlpha2");
        }
    }
}
