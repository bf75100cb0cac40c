/*
 * Shows follow-up activities as one list: past items from LastActions first, then a separator
 * marking the current time, then upcoming items from NextActions. A top bar and context-menu
 * commands let the user add, edit, view, delete, copy, complete, move, re-categorise and re-assign
 * the selected records. Each handler reads the current selection, checks the user's permissions,
 * writes to App.DB according to the record type and usually raises FollowupRefresh so the host can
 * reload the two lists. Sorting and the show-completed filter are only stored as properties and
 * announced through events; this code does not itself filter or reorder the lists. Converters in
 * the control's resources are configured from App.Prefs at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using QuaviRex.Pages.UserPages;
using QuaviRex.Prefs;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for FollowupControl.xaml
    /// </summary>
    public partial class FollowupControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Log tag passed to every Log call in this class.
        /// </summary>
        private const string TAG = "FollowupControl";

        /* Members */

        protected List<Options.SortByOption> SortByOptionsFollowup = null;
        /// <summary>
        /// Set by a right-button press on a list row. It is cleared when the button is released, or
        /// by the next selection change made with the right button up. While it is set and the
        /// right button is down, SelectionChanged raises no FollowupClicked, so a right-click that
        /// opens the context menu does not also report a click.
        /// </summary>
        private bool SuppressSelectionChanged = false;
        /// <summary>
        /// Backing field for MultiSelect; true while the select-multiple top-bar toggle has
        /// switched the list to SelectionMode.Multiple.
        /// </summary>
        private bool _MultiSelect = false;
        /// <summary>
        /// Selection mode the list had before multi-select was first turned on. It is captured once
        /// so that toggling off can restore it, and stays null until the first toggle.
        /// </summary>
        private SelectionMode? DefaultListSelectionMode = null;
        protected long MinIDForEdit = 1;

        /* Dependencies */

        public static readonly DependencyProperty NextActionsProperty =
            DependencyProperty.Register("NextActions", typeof(List<FollowupItem>), typeof(FollowupControl), new PropertyMetadata(null, NextActionsChanged));

        public static readonly DependencyProperty LastActionsProperty =
            DependencyProperty.Register("LastActions", typeof(List<FollowupItem>), typeof(FollowupControl), new PropertyMetadata(null, LastActionsChanged));

        public static readonly DependencyProperty OpacityBackgroundProperty =
            DependencyProperty.Register("OpacityBackground", typeof(double), typeof(FollowupControl), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ShowCompletedProperty =
            DependencyProperty.Register("ShowCompleted", typeof(bool), typeof(FollowupControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMoreButtonProperty =
            DependencyProperty.Register("ShowMoreButton", typeof(bool), typeof(FollowupControl), new PropertyMetadata(true));

        public static readonly DependencyProperty SortAscendingProperty =
            DependencyProperty.Register("SortAscending", typeof(bool), typeof(FollowupControl), new PropertyMetadata(true));

        public static readonly DependencyProperty SortByFollowupProperty =
            DependencyProperty.Register("SortByFollowup", typeof(ContactsPrefs.SortByFollowupOption), typeof(FollowupControl), new PropertyMetadata(ContactsPrefs.SortByFollowupOption.None));

        /// <summary>
        /// Setting NextActions or LastActions runs the change callbacks, which re-announce Actions
        /// and ActionCount and scroll to the first upcoming item. As with any dependency property,
        /// the callback runs only when a different value is set. Adding to or removing from the
        /// same list instance therefore raises nothing; assign a new list to refresh.
        /// </summary>
        public List<FollowupItem> NextActions
        {
            get { return (List<FollowupItem>)GetValue(NextActionsProperty); }
            set { SetValue(NextActionsProperty, value); }
        }

        public List<FollowupItem> LastActions
        {
            get { return (List<FollowupItem>)GetValue(LastActionsProperty); }
            set { SetValue(LastActionsProperty, value); }
        }

        public double OpacityBackground
        {
            get { return (double)GetValue(OpacityBackgroundProperty); }
            set { SetValue(OpacityBackgroundProperty, value);  }
        }

        /// <summary>
        /// Toggled by the show-completed top-bar button; this code only stores it and raises
        /// FollowupShowCompleted and does not filter the lists itself.
        /// </summary>
        public bool ShowCompleted
        {
            get { return (bool)GetValue(ShowCompletedProperty); }
            set { SetValue(ShowCompletedProperty, value); }
        }

        public bool ShowMoreButton
        {
            get { return (bool)GetValue(ShowMoreButtonProperty); }
            set { SetValue(ShowMoreButtonProperty, value); }
        }

        /// <summary>
        /// Direction for the current sort field. It is flipped by the sort-order toggle or by
        /// choosing the already active sort field again, then copied into every sort option's
        /// Ascending flag by UpdateSortByMenuOptions.
        /// </summary>
        public bool SortAscending
        {
            get { return (bool)GetValue(SortAscendingProperty); }
            set { SetValue(SortAscendingProperty, value); }
        }

        /// <summary>
        /// Current sort field. Its integer value is matched against the Options.SortByOption IDs
        /// from GetSortByOptions and against the combo option IDs in the top bar.
        /// </summary>
        public ContactsPrefs.SortByFollowupOption SortByFollowup
        {
            get { return (ContactsPrefs.SortByFollowupOption)GetValue(SortByFollowupProperty); }
            set { SetValue(SortByFollowupProperty, value); }
        }

        /// <summary>
        /// Builds a new list on every read: past items, then one separator item flagged
        /// IsCurrentTimeSeparator, then upcoming items. The separator appears only when both lists
        /// are non-empty. With 3 last and 2 next items, Actions holds 6 entries with the separator
        /// at index 3; with 0 last and 2 next, it holds just the 2.
        /// </summary>
        public List<FollowupItem> Actions
        {
            get
            {
                List<FollowupItem> list = new List<FollowupItem>();

                // Last
                if (LastActions != null && LastActions.Count > 0)
                {
                    list.AddRange(LastActions);
                }

                // Separator
                if ((LastActions != null && LastActions.Count > 0) &&
                    (NextActions != null && NextActions.Count > 0))
                {
                    FollowupItem separator = new FollowupItem();
                    separator.IsCurrentTimeSeparator = true;
                    list.Add(separator);
                }

                // Next
                if (NextActions != null && NextActions.Count > 0)
                {
                    list.AddRange(NextActions);
                }

                return list;
            }
        }

        /// <summary>
        /// Counts real records only and leaves out the separator, so 3 last and 2 next give 5 while
        /// Actions holds 6. A null list counts as zero.
        /// </summary>
        public int ActionCount
        {
            get
            {
                return ((NextActions != null) ? NextActions.Count : 0) + ((LastActions != null) ? LastActions.Count : 0);
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bindings to MultiSelect update; the list's SelectionMode
        /// itself is switched in OnTopBarSelectMultiple.
        /// </summary>
        public bool MultiSelect
        {
            get { return _MultiSelect; }
            set
            {
                _MultiSelect = value;
                OnPropertyChanged("MultiSelect");
            }
        }

        /* Events */

        public event RoutedEventHandler FollowupAddEvent;
        /// <summary>
        /// Raised by the top-bar add buttons with a fresh RoutedEventArgs. The control creates no
        /// record itself; the subscriber decides what to add.
        /// </summary>
        public event RoutedEventHandler FollowupAddTask;
        public event RoutedEventHandler FollowupAddCall;
        public event RoutedEventHandler FollowupAddHistory;
        public event RoutedEventHandler FollowupAddDeal;
        public event RoutedEventHandler FollowupShowCompleted;

        /// <summary>
        /// These item events carry the FollowupItem of the affected row. FollowupClicked comes from
        /// selection changes in single-select mode; the other three come from the category,
        /// completed and priority controls inside a row.
        /// </summary>
        public event FollowupItemHandler FollowupClicked;
        public event FollowupItemHandler FollowupChangeCategory;
        public event FollowupItemHandler FollowupCompleted;
        public event FollowupItemHandler FollowupPriority;
        /// <summary>
        /// Raised after most record-changing commands so the host can reload NextActions and
        /// LastActions. Several commands raise it even when the user cancelled or nothing was
        /// written.
        /// </summary>
        public event RoutedEventHandler FollowupRefresh;
        /// <summary>
        /// Raised whenever the sort field or direction changes, whether from the sort-by combo or
        /// the sort-order toggle.
        /// </summary>
        public event RoutedEventHandler FollowupSortAscending;
        public event PropertyChangedEventHandler PropertyChanged;

        /* Constructor */

        public FollowupControl()
        {
            // The top-bar handlers are attached before LoadTopBar fills the bar, and
            // UpdateConverters reads resources loaded by InitializeComponent, so these steps must
            // stay after InitializeComponent.
            InitializeComponent();

            TopBarFollowup.TopBarOptionClicked += OnTopBarOption;
            TopBarFollowup.TopBarComboOptionChanged += OnTopBarComboOption;
            LoadTopBar();

            UpdateConverters();

            // Commands
            DeleteCommand = new FunctionCommand(() => { OnDeleteSelection(); });
            // Each command wraps a handler that reads the list selection only when executed, so
            // the commands can be bound once and still act on whatever is selected later.
            PasteCommand = new FunctionCommand(() => { OnPaste(); });
            EditCommand = new FunctionCommand(() => { OnEditSelected(); });
            ViewCommand = new FunctionCommand(() => { OnViewSelected(); });
            AddCommand = new FunctionCommand(() => { OnAddRecord(); });
            // GridCommand and SearchCommand are bound to actions that do nothing.
            GridCommand = new FunctionCommand(() => { });
            SearchCommand = new FunctionCommand(() => { });
            ReportCommand = new FunctionCommand(() => { OnReport(); });
            CreateCopyCommand = new FunctionCommand(() => { OnCreateCopySelected(); });
            CopyRecordCommand = new FunctionCommand(() => { OnCopyRecordSelected(); });
            AddCategoryToSelectedRecordsCommand = new FunctionCommand(() => { OnAddCategoryToSelectedRecords(); });
            SetOwnersCommand = new FunctionCommand(() => { OnSetOwners(); });
            CompleteCommand = new FunctionCommand(() => { OnComplete(); });
            ViewContactCommand = new FunctionCommand(() => { OnViewContact(); });
            ViewMapCommand = new FunctionCommand(() => { OnViewMap(); });
            // MoveCommand takes a day key such as "Today" or "Other" as its string parameter and
            // passes it through MoveTaskCommand to MoveFollowupItems.
            MoveCommand = new FunctionCommand<String>((T) => { MoveTaskCommand(T); });
            CreateEventCopyCommand = new FunctionCommand(() => { OnCreateEventCopySelected(); });
            ChangeProjectCommand = new FunctionCommand(() => { OnChangeProject(); });
            CreateQuoteCommand = new FunctionCommand(() => { OnCreateQuoteSelected(); });
            UpdateQuoteCommand = new FunctionCommand(() => { OnEditQuoteSelected(); });
        }

        /* Properties */

        public bool IsUserReadOnly { get { return App.IsUserReadOnly; } }
        public bool IsUserLimited { get { return App.IsUserLimited; } }
        /// <summary>
        /// These read App's user role flags on each access. IsUserReadOnly and IsUserLimited drive
        /// the permission checks in the command handlers below.
        /// </summary>
        public bool IsUserMaster { get { return App.IsUserMaster; } }

        /// <summary>
        /// Looks up the hosting window on every access. Any exception from Window.GetWindow is
        /// swallowed and yields null, so dialogs opened while the control is not in a window get no
        /// owner.
        /// </summary>
        protected Window ParentWindow
        {
            get
            {
                Window parentWindow = null;
                try
                {
                    parentWindow = Window.GetWindow(this);
                }
                catch (Exception) { }
                return parentWindow;
            }
        }

        /// <summary>
        /// Shortcut to App.Prefs, read by the report, category, completion, copy-as-event and move
        /// handlers.
        /// </summary>
        public Prefs.Prefs Prefs
        {
            get { return App.Prefs; }
        }

        /// <summary>
        /// Command properties bound from XAML; each is assigned once in the constructor.
        /// </summary>
        public ICommand DeleteCommand { get; set; }
        public ICommand PasteCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand ViewCommand { get; set; }
        public ICommand AddCommand { get; set; }

        public ICommand GridCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ReportCommand { get; set; }

        public ICommand CreateCopyCommand { get; set; }
        public ICommand CopyRecordCommand { get; set; }

        public ICommand AddCategoryToSelectedRecordsCommand { get; set; }
        public ICommand SetOwnersCommand { get; set; }
        public ICommand CompleteCommand { get; set; }

        public ICommand ViewContactCommand { get; set; }
        public ICommand ViewMapCommand { get; set; }

        public ICommand MoveCommand { get; set; }

        public ICommand CreateEventCopyCommand { get; set; }

        public ICommand ChangeProjectCommand { get; set; }

        public ICommand CreateQuoteCommand { get; set; }
        public ICommand UpdateQuoteCommand { get; set; }

        /* Data Methods */

        public void UpdateConverters()
        {
            // The converters are shared resource instances, so setting their properties here
            // changes every binding that uses them. The priority converters get the task priority
            // style, the strikethrough converters get the per-type completed setting, and the
            // subject converter is configured for events.
            UpdatePriorityConverter("PriorityConverter", true);
            UpdatePriorityColorConverter("PriorityColorConverter");

            UpdateDateToColorConverter("DateToColorConverter");

            // Without Prefs, the strikethrough converters keep their current settings, while the
            // priority converters fall back to the Basic style.
            if (App.Prefs != null)
            {
                UpdateStrikethroughConverter("StrikethroughConverterEvents", App.Prefs.Events.StrikethroughCompleted);
                UpdateStrikethroughConverter("StrikethroughConverterTasks", App.Prefs.Tasks.StrikethroughCompleted);
            }

            UpdateSubjectActivityTypeEmojiConverter("SubjectConverter", BaseTable.RecordType.Event);
        }

        private void ButtonCategory_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a row template, so the item is found by walking up the
            // element tree. When no item is found, nothing is raised.
            FollowupItem item = GetFollowupItemFromControl(sender as Button);

            if (FollowupChangeCategory != null && item != null)
            {
                FollowupChangeCategory(this, new FollowupItemArgs(item));
            }

            // Marks the click handled so the routed event stops here and ancestors such as the
            // list row do not also react to it.
            e.Handled = true;
        }

        private void CheckBoxCompleted_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox's own checked state is not read; subscribers get only the item and
            // decide what completing means.
            FollowupItem item = GetFollowupItemFromControl(sender as CheckBox);

            if (FollowupCompleted != null && item != null)
            {
                FollowupCompleted(this, new FollowupItemArgs(item));
            }

            e.Handled = true;
        }

        private void ButtonPriority_Click(object sender, RoutedEventArgs e)
        {
            FollowupItem item = GetFollowupItemFromControl(sender as Button);

            if (FollowupPriority != null && item != null)
            {
                FollowupPriority(this, new FollowupItemArgs(item));
            }

            e.Handled = true;
        }

        /* Action Changed Methods */

        private static void OnNextActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FollowupControl followup)
            {
                followup.OnNextActionChanged();
            }
        }

        private static void OnLastActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FollowupControl followup)
            {
                followup.OnLastActionChanged();
            }
        }

        private void OnNextActionChanged()
        {
        }

        private void OnLastActionChanged()
        {
        }

        /* Top bar methods */

        public void LoadTopBar()
        {
            // TopBarHelper only collects option definitions. The bar sees them once ItemsSource
            // and MenuItemsSource are assigned at the end, so every option must be added before
            // that.
            TopBarHelper topBarHelper = new TopBarHelper(null);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_EVENT, 0);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_TASK, 0);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_CALL, 0);
            // The deal button is added only when deals are enabled in preferences; otherwise
            // OnTopBarOption never receives its ID.
            if (App.Prefs.Deals.UseDeals)
            {
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_DEAL, 0);
            }
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_COMPLETED_TOGGLE, 0);
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SELECT_MULTIPLE, 0);
            // The sort options are kept in SortByOptionsFollowup because UpdateSortByMenuOptions
            // later updates these same objects. The combo starts on the current SortByFollowup
            // value, cast to its integer ID.
            SortByOptionsFollowup = GetSortByOptions();
            topBarHelper.AddSortBy(SortByOptionsFollowup, (Int32)SortByFollowup, 0);

            // The show-completed toggle is seeded from ShowCompleted, and a separator is placed
            // one slot before it (Placement - 1).
            TopBarToggleButtonOption option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_COMPLETED_TOGGLE) as TopBarToggleButtonOption;
            if (option != null)
            {
                option.IsChecked = ShowCompleted;
                topBarHelper.Add(new TopBarSeparatorOption(0, option.Placement - 1));
            }

            // The sort-order toggle is looked up by ID rather than added here; if AddSortBy
            // created one, its checked state mirrors SortAscending.
            option = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SORT_ORDER) as TopBarToggleButtonOption;
            if (option != null)
            {
                option.IsChecked = SortAscending;
            }

            TopBarFollowup.ItemsSource = topBarHelper.Options;
            TopBarFollowup.MenuItemsSource = topBarHelper.MenuOptions;
        }

        private void OnTopBarOption(TopBarOption item)
        {
            // Toggle buttons advance to their next visual state before the action runs, keeping
            // the button in step with the flag flipped below.
            if (item is TopBarToggleButtonOption)
            {
                ((TopBarToggleButtonOption)item).MoveToNextIndex();
            }

            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_EVENT:
                    if (FollowupAddEvent != null) { FollowupAddEvent(this, new RoutedEventArgs()); }
                    break;
                case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_TASK:
                    if (FollowupAddTask != null) { FollowupAddTask(this, new RoutedEventArgs()); }
                    break;
                case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_CALL:
                    if (FollowupAddCall != null) { FollowupAddCall(this, new RoutedEventArgs()); }
                    break;
                case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_HISTORY:
                    if (FollowupAddHistory != null) { FollowupAddHistory(this, new RoutedEventArgs()); }
                    break;
                case TopBarHelper.TOPBAR_ID_ADD_FOLLOWUP_DEAL:
                    if (FollowupAddDeal != null) { FollowupAddDeal(this, new RoutedEventArgs()); }
                    break;
                // The property is flipped before the event is raised, so subscribers read the new
                // ShowCompleted value.
                case TopBarHelper.TOPBAR_ID_SHOW_COMPLETED_TOGGLE:
                    ShowCompleted = !ShowCompleted;
                    if (FollowupShowCompleted != null) { FollowupShowCompleted(this, new RoutedEventArgs()); }
                    break;
                case TopBarHelper.TOPBAR_ID_SORT_ORDER:
                    // The same order applies here: SortAscending already holds the new direction
                    // when FollowupSortAscending fires, and the menu labels are refreshed
                    // afterwards.
                    SortAscending = !SortAscending;
                    if (FollowupSortAscending != null) { FollowupSortAscending(this, new RoutedEventArgs()); }
                    UpdateSortByMenuOptions();
                    break;
                case TopBarHelper.TOPBAR_ID_SELECT_MULTIPLE:
                    OnTopBarSelectMultiple();
                    break;
            }
        }

        private void OnTopBarComboOption(TopBarComboOption item)
        {
            // Only the sort-by combo is handled. Its selected option ID is cast straight to
            // SortByFollowupOption, so the IDs from GetSortByOptions must equal that enum's
            // values.
            if (item.ID == TopBarHelper.TOPBAR_ID_SORTBY)
            {
                OnSortBy((QuaviRex.Prefs.ContactsPrefs.SortByFollowupOption)item.SelectedOption.ID);
            }
        }

        /// <summary>
        /// Choosing the field that is already active flips the direction instead, so picking
        /// AlarmDate twice sorts one way and then the other. Choosing a different field keeps the
        /// current direction. In both cases FollowupSortAscending is raised and the menu labels are
        /// refreshed.
        /// </summary>
        private void OnSortBy(ContactsPrefs.SortByFollowupOption option)
        {
            if (SortByFollowup == option)
            {
                SortAscending = !SortAscending;
            }
            else
            {
                SortByFollowup = option;
            }

            if (FollowupSortAscending != null) { FollowupSortAscending(this, new RoutedEventArgs()); }

            UpdateSortByMenuOptions();
        }

        private void ButtonLastAction_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void ButtonNextAction_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /* Private methods */

        FollowupItem GetFollowupItemFromControl(FrameworkElement control)
        {
            // Walks from the control toward the root and returns the first ContentPresenter whose
            // Content is a FollowupItem, which is a list row's presenter. An element with no
            // logical Parent but a TemplatedParent, as inside a template, is followed through
            // TemplatedParent; otherwise Parent is used. A null control, or reaching the root
            // without a match, returns null.
            FollowupItem item = null;

            FrameworkElement element = control;
            while (element != null)
            {
                if (element is ContentPresenter && ((ContentPresenter)element).Content is FollowupItem)
                {
                    item = ((element as ContentPresenter).Content as FollowupItem);
                    break;
                }
                else if (element.Parent == null && element.TemplatedParent != null)
                {
                    element = element.TemplatedParent as FrameworkElement;
                }
                else
                {
                    element = element.Parent as FrameworkElement;
                }
            }

            return item;
        }

        public void UpdatePriorityConverter(string sResourceName, bool bUseSymbol)
        {
            // Without Prefs, the style falls back to Basic; UseSymbol is set from the argument on
            // every call.
            PriorityConverter converter = (PriorityConverter)FindResource(sResourceName);
            if (converter != null)
            {
                converter.PriorityStyle = (TasksPrefs.PriorityStyleOption)((App.Prefs != null) ? (Int32)App.Prefs.Tasks.PriorityStyle : (Int32)TasksPrefs.PriorityStyleOption.Basic);
                converter.UseSymbol = bUseSymbol;
            }
            else
            {
                Log.d(TAG, "Failed to find PriorityConverter (" + sResourceName + ")");
            }
        }

        public void UpdatePriorityColorConverter(string sResourceName)
        {
            PriorityColorConverter converter = (PriorityColorConverter)FindResource(sResourceName);
            if (converter != null)
            {
                converter.PriorityStyle = (TasksPrefs.PriorityStyleOption)((App.Prefs != null) ? (Int32)App.Prefs.Tasks.PriorityStyle : (Int32)TasksPrefs.PriorityStyleOption.Basic);
                converter.DefaultBrush = (System.Windows.Media.Brush)FindResource("ListForegroundColorBrush");
            }
            else
            {
                Log.d(TAG, "Failed to find PriorityColorConverter (" + sResourceName + ")");
            }
        }

        public void UpdateDateToColorConverter(string sResourceName)
        {
            DateToColorConverter converter = (DateToColorConverter)FindResource(sResourceName);
            if (converter != null)
            {
                converter.DefaultBrush = (SolidColorBrush)FindResource("ListForegroundColorBrush");
            }
            else
            {
                Log.d(TAG, "Failed to find DateToColorConverter (" + sResourceName + ")");
            }
        }

        public void UpdateStrikethroughConverter(string sResourceName, bool bUseStrikethrough)
        {
            // TryFindResource returns null for a missing key, so a missing converter is logged as
            // an error instead of throwing.
            StrikethroughConverter converter = (StrikethroughConverter)TryFindResource(sResourceName);
            if (converter != null)
            {
                converter.UseStrikethrough = bUseStrikethrough;
            }
            else
            {
                Log.e(TAG, "Failed to find StrikethroughConverter (" + sResourceName + ")");
            }
        }

        public void UpdateSubjectActivityTypeEmojiConverter(string sResourceName, BaseTable.RecordType recordType)
        {
            BasePage.UpdateSubjectActivityTypeEmojiConverter(this, sResourceName, recordType);
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the list's height so it shows about five rows, or as many as fit below the top
            // bar. Nothing changes while 5 or fewer items are visible.
            const int MAX_ITEMS = 5;

            ListView list = sender as ListView;
            List<ContentControl> items = list.GetVisibleItems();
            if (items.Count > MAX_ITEMS)
            {
                double height = 0;
                int count = items.Count;
                int itemCount = 0;

                double availHeight = 0;

                // The available height is known only after both the control and the top bar have
                // been measured. Until then it stays 0, and the five-record limit applies instead.
                if (this.ActualHeight > 0 && TopBarFollowup.ActualHeight > 0)
                {
                    availHeight = this.ActualHeight - TopBarFollowup.ActualHeight;
                }

                // Rows are added until the running height reaches the available height or, when
                // there is none, until five real records are counted; the separator row adds
                // height but not count. With rows 30 high and no available height, five records
                // give 5 × 32 = 160. With 100 available, the loop stops after 32, 64, 96 and 128,
                // so MaxHeight becomes 128 and the last row may be partly hidden.
                for (int i = 0; i < count; i++)
                {
                    if (availHeight > 0)
                    {
                        if (height >= availHeight)
                        {
                            break;
                        }
                    }
                    else if (itemCount >= MAX_ITEMS)
                    {
                        break;
                    }

                    height += (items[i].ActualHeight + 2);
                    FollowupItem item = items[i].Content as FollowupItem;
                    if (item == null || !item.IsCurrentTimeSeparator)
                    {
                        itemCount++;
                    }
                }
                // MaxHeight is only ever set here, never cleared. It keeps its last value until a
                // size change occurs with more than five visible items.
                list.MaxHeight = height;
            }
        }

        protected void OnPropertyChanged(String sProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
            }
        }

        /// <summary>
        /// Scrolls to the separator, which in Actions sits at index LastActions.Count, so the view
        /// opens at the boundary between past and upcoming items. It does nothing unless both lists
        /// have items, which is the only case in which a separator exists.
        /// </summary>
        protected void ScrollToFirstNextAction()
        {
            if (LastActions == null || LastActions.Count == 0)
            {
                return;
            }
            if (NextActions == null || NextActions.Count == 0)
            {
                return;
            }

            int index = LastActions.Count;
            ListViewFollowupItems.ScrollIntoView(ListViewFollowupItems.Items[index]);
        }

        private static void NextActionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FollowupControl followup)
            {
                followup.OnPropertyChanged("Actions");
                followup.ScrollToFirstNextAction();
                followup.OnPropertyChanged("ActionCount");
            }
        }

        /// <summary>
        /// Mirrors NextActionsChanged, since a change to either list shifts the separator's index
        /// and the combined count.
        /// </summary>
        private static void LastActionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FollowupControl followup)
            {
                followup.OnPropertyChanged("Actions");
                followup.ScrollToFirstNextAction();
                followup.OnPropertyChanged("ActionCount");
            }
        }

        /// <summary>
        /// Rebuilds the Move submenu of the ListContextMenuEvents resource. It finds the first
        /// top-level MenuItem tagged MenuItemMove (case-insensitive), clears its children and adds
        /// one entry per target day. Any exception is logged, and the menu stays as far as it had
        /// been built.
        /// </summary>
        private void UpdateMoveRecordOptionsEvents()
        {
            try
            {
                MenuItem rootItem = null;
                ContextMenu contextMenu = (ContextMenu)FindResource("ListContextMenuEvents");
                if (contextMenu != null)
                {
                    foreach (MenuItem item in contextMenu.Items)
                    {
                        if (item != null)
                        {
                            string tag = item.Tag as string;
                            if (tag != null && tag.Equals("MenuItemMove", StringComparison.InvariantCultureIgnoreCase))
                            {
                                rootItem = item;
                                break;
                            }
                        }
                    }
                }

                if (rootItem != null)
                {
                    rootItem.Items.Clear();
                }

                List<FollowupItem> listSelected = SelectedRecords;
                List<FollowupItem> listEvents = new List<FollowupItem>();
                List<FollowupItem> listTasks = new List<FollowupItem>();
                foreach (FollowupItem followup in listSelected)
                {
                    switch (followup.RecordType)
                    {
                        case BaseTable.RecordType.Event:
                            listEvents.Add(followup);
                            break;
                        case BaseTable.RecordType.Task:
                            listTasks.Add(followup);
                            break;
                    }
                }

                // Each entry's header is localised, while its CommandParameter is a fixed English
                // key that MoveFollowupItems matches case-insensitively, so the keys must stay in
                // step with that method.
                if (rootItem != null && rootItem.Items.Count == 0)
                {
                    MenuItem item = null;

                    item = new MenuItem();
                    item.Header = App.GetString("Today");
                    item.CommandParameter = "Today";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    item = new MenuItem();
                    item.Header = App.GetString("Tomorrow");
                    item.CommandParameter = "Tomorrow";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    item = new MenuItem();
                    item.Header = DateTimeFormatter.DayOfWeekName(DayOfWeek.Monday);
                    item.CommandParameter = "Monday";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    item = new MenuItem();
                    item.Header = DateTimeFormatter.DayOfWeekName(DayOfWeek.Tuesday);
                    item.CommandParameter = "Tuesday";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    item = new MenuItem();
                    item.Header = DateTimeFormatter.DayOfWeekName(DayOfWeek.Wednesday);
                    item.CommandParameter = "Wednesday";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    item = new MenuItem();
                    item.Header = DateTimeFormatter.DayOfWeekName(DayOfWeek.Thursday);
                    item.CommandParameter = "Thursday";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    item = new MenuItem();
                    item.Header = DateTimeFormatter.DayOfWeekName(DayOfWeek.Friday);
                    item.CommandParameter = "Friday";
                    item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                    rootItem.Items.Add(item);

                    // The Other entry, which asks for a date, is offered only when
                    // Product.DPCVersion is at least 2.
                    if (Product.DPCVersion >= 2)
                    {
                        item = new MenuItem();
                        item.Header = App.GetString("Other");
                        item.CommandParameter = "Other";
                        item.Command = new FunctionCommand<String>((T) => { MoveFollowupItems(T); });
                        rootItem.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "UpdateMoveRecordOptionsEvents()", ex);
            }
        }

        private FollowupItem SelectedRecord
        {
            get { return ListViewFollowupItems.SelectedItem as FollowupItem; }
        }

        /// <summary>
        /// Returns a new list on every read, in SelectedItems order, and skips null entries. An
        /// empty selection gives an empty list, which every command handler treats as nothing to
        /// do.
        /// </summary>
        private List<FollowupItem> SelectedRecords
        {
            get
            {
                List<FollowupItem> list = new List<FollowupItem>();
                foreach (FollowupItem item in ListViewFollowupItems.SelectedItems)
                {
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Zero when the list has no SelectedItems collection.
        /// </summary>
        private long SelectedRecordCount
        {
            get
            {
                return ((ListViewFollowupItems.SelectedItems != null) ? ListViewFollowupItems.SelectedItems.Count : 0);
            }
        }

        /// <summary>
        /// Passes DateTime.MinValue as the date, which the overload reads only for the Date option.
        /// </summary>
        private void MoveEvents(List<FollowupItem> listInternalEventID, CalendarHelper.StartDateOption startDateOption)
        {
            MoveEvents(listInternalEventID, startDateOption, DateTime.MinValue);
        }

        /// <summary>
        /// Moves only Event items and skips tasks. With the Date option, each event goes to
        /// dtValue; otherwise CalendarHelper works out the target day from the option. Events are
        /// addressed by InternalID.
        /// </summary>
        private void MoveEvents(List<FollowupItem> listItems, CalendarHelper.StartDateOption startDateOption, DateTime dtValue)
        {
            foreach (FollowupItem item in listItems)
            {
                if (item.RecordType == BaseTable.RecordType.Event)
                {
                    if (startDateOption == CalendarHelper.StartDateOption.Date)
                    {
                        CalendarHelper.MoveInternalEventToDate(item.InternalID, dtValue);
                    }
                    else
                    {
                        CalendarHelper.MoveEvent(item.InternalID, startDateOption);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a date only for the Date option and uses local midnight of the picked day. When
        /// no date was set, the call goes to CalendarHelper.MoveEvent with the option itself.
        /// FollowupRefresh is raised afterwards.
        /// </summary>
        private void MoveEvent(long lInternalEventID, CalendarHelper.StartDateOption startDateOption)
        {
            Log.d(TAG, "MoveEvent(" + lInternalEventID + ", " + startDateOption.ToString() + ")");

            DateTime dateValue = DateTime.MinValue;

            if (startDateOption == CalendarHelper.StartDateOption.Date)
            {
                DialogDatePicker dialog = new DialogDatePicker();
                if (ParentWindow != null)
                {
                    dialog.Owner = ParentWindow;
                }
                dialog.ShowDialog();
                if (dialog.Result)
                {
                    dateValue = new DateTime(dialog.Date.Year, dialog.Date.Month, dialog.Date.Day, 0, 0, 0, 0, DateTimeKind.Local);
                }
            }

            if (dateValue != DateTime.MinValue)
            {
                CalendarHelper.MoveInternalEventToDate(lInternalEventID, dateValue);
            }
            else
            {
                CalendarHelper.MoveEvent(lInternalEventID, startDateOption);
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The Move submenu and the sort labels are built on load, once the resources and the top
        /// bar exist.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMoveRecordOptionsEvents();
            UpdateSortByMenuOptions();
        }

        /// <summary>
        /// Virtual so a derived control can word the confirmation differently; the default quotes
        /// the item's subject.
        /// </summary>
        protected virtual string GetDeleteConfirmationMessage(FollowupItem item)
        { 
            return App.GetString("DeleteConfirmationRecord", GetRecordDisplayString(item), null, null); 
        }
        /// <summary>
        /// Passes the count as the first format argument, for example "3" for three selected
        /// records.
        /// </summary>
        protected virtual string GetDeleteConfirmationMultipleMessage(List<FollowupItem> list)
        {
            return App.GetString("DeleteConfirmationRecordMultiple", list.Count.ToString(), null, null);
        }

        /// <summary>
        /// Empty for a null item; otherwise the subject as stored, which may itself be null.
        /// </summary>
        protected string GetRecordDisplayString(FollowupItem item)
        {
            if (item == null) return "";
            return item.Subject;
        }

        /// <summary>
        /// Permission gate shared by the delete, edit, copy, move, owner, complete, add and project
        /// handlers. Read-only users are always refused and unrestricted users always allowed. A
        /// limited user passes only if every item's UserID is their own: limited user 7 with items
        /// owned by 7, 7 and 9 is refused at the third item. A null or empty list passes.
        /// </summary>
        protected bool IsPermissionAllowedForDelete(List<FollowupItem> list)
        {
            if (IsUserReadOnly) return false;
            if (!IsUserLimited) return true;
            if (list == null || list.Count == 0) return true;
            bool bAllow = true;
            foreach (FollowupItem item in list)
            {
                long userID = item.UserID;
                if (App.CurrentUserID != userID)
                {
                    bAllow = false;
                    break;
                }
            }
            return bAllow;
        }

        /// <summary>
        /// Asks once for the whole selection, with separate do-not-prompt-again preferences for
        /// single and multiple deletes. It then deletes through the virtual OnDeleteRecord or
        /// OnDeleteRecords, so a subclass can change what deleting does.
        /// </summary>
        private void OnDeleteSelection()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            // IsUserReadOnly is checked again inside IsPermissionAllowedForDelete. Either way the
            // user sees one insufficient-permission message and nothing is deleted.
            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            if (list.Count > 1)
            {
                if (DialogPrompt.Show(new DialogPrompt.ShowParameters() { Message = GetDeleteConfirmationMultipleMessage(list), Title = App.GetString("AppName"), Prompt = DialogPrompt.PromptType.YesNo, ShowDoNotPromptAgain = true, DoNotPromptAgainPrefName = "DeleteMultiple" }) == DialogPrompt.PromptResult.Yes)
                {
                    OnDeleteRecords(list);
                }
            }
            else if (list.Count == 1)
            {
                if (DialogPrompt.Show(new DialogPrompt.ShowParameters() { Message = GetDeleteConfirmationMessage(list[0]), Title = App.GetString("AppName"), Prompt = DialogPrompt.PromptType.YesNo, ShowDoNotPromptAgain = true, DoNotPromptAgainPrefName = "DeleteSingle" }) == DialogPrompt.PromptResult.Yes)
                {
                    OnDeleteRecord(list[0]);
                }
            }

            // Raised whether or not the user confirmed the delete.
            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// An event is removed together with its internal event rows, looked up by event ID. Types
        /// without a case are left alone.
        /// </summary>
        protected virtual void OnDeleteRecord(FollowupItem item)
        {
            switch (item.RecordType)
            {
                case BaseTable.RecordType.Event:
                    App.DB.Events.DeleteRecord(item.ID);
                    App.DB.DeleteInternalEventByEventID(item.ID);
                    break;
                case BaseTable.RecordType.Task:
                    App.DB.Tasks.DeleteRecord(item.ID);
                    break;
                case BaseTable.RecordType.History:
                    App.DB.Histories.DeleteRecord(item.ID);
                    break;
                case BaseTable.RecordType.Deal:
                    App.DB.Deals.DeleteRecord(item.ID);
                    break;
            }
        }

        /// <summary>
        /// Deletes records one by one with no transaction, so a failure partway leaves the earlier
        /// records deleted.
        /// </summary>
        protected virtual void OnDeleteRecords(List<FollowupItem> list)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            foreach (FollowupItem item in list)
            {
                OnDeleteRecord(item);
            }
        }

        private void OnPaste()
        {

        }

        /// <summary>
        /// Opens one edit page per selected record, in selection order, after the same ownership
        /// check used for deletes.
        /// </summary>
        private void OnEditSelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            foreach (FollowupItem item in list)
            {
                EditRecord(item, null);
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Public so hosts can open the editor for an item. Events need both ID and InternalID; the
        /// other types need only ID, and unknown types open nothing. The parameters are passed
        /// through unchanged, which is how OnCreateCopySelected asks for a copy.
        /// </summary>
        public void EditRecord(FollowupItem item, PageParameters parameters)
        {
            switch (item.RecordType)
            {
                case BaseTable.RecordType.Event:
                    QuaviRex.Pages.EventPages.EventEditPage.Show(ParentWindow, item.ID, item.InternalID, parameters);
                    break;
                case BaseTable.RecordType.Task:
                    QuaviRex.Pages.TaskPages.TaskEditPage.Show(ParentWindow, item.ID, parameters);
                    break;
                case BaseTable.RecordType.History:
                    QuaviRex.Pages.HistoryPages.HistoryEditPage.Show(ParentWindow, item.ID, parameters);
                    break;
                case BaseTable.RecordType.Deal:
                    QuaviRex.Pages.DealPages.DealEditPage.Show(ParentWindow, item.ID, parameters);
                    break;
            }
        }

        /// <summary>
        /// Viewing needs no permission check; one view window is opened per selected record.
        /// </summary>
        private void OnViewSelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            foreach (FollowupItem item in list)
            {
                switch (item.RecordType)
                {
                    case BaseTable.RecordType.Event:
                        QuaviRex.Pages.EventPages.EventViewPage.ShowWindow(item.ID, item.InternalID, ParentWindow, null);
                        break;
                    case BaseTable.RecordType.Task:
                        QuaviRex.Pages.TaskPages.TaskViewPage.ShowWindow(item.ID, ParentWindow, null);
                        break;
                    case BaseTable.RecordType.History:
                        QuaviRex.Pages.HistoryPages.HistoryViewPage.ShowWindow(item.ID, ParentWindow, null);
                        break;
                    case BaseTable.RecordType.Deal:
                        QuaviRex.Pages.DealPages.DealViewPage.ShowWindow(item.ID, ParentWindow, null);
                        break;
                }
            }
        }

        /// <summary>
        /// The report options dialog is shown in turn for each selected record; cancelling it skips
        /// only that record. The chosen zoom is saved to preferences right away, so the next dialog
        /// in the loop starts with it.
        /// </summary>
        private void OnReport()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            // One parameters object is reused; Owner, RecordType and ScaleValue are set again on
            // each pass.
            var parameters = new DialogReportOptions.DialogReportOptionsParameters();
            foreach (FollowupItem item in list)
            {
                parameters.Owner = ParentWindow;
                parameters.RecordType = item.RecordType;
                parameters.ScaleValue = this.Prefs.App.ReportZoomScale;
                DialogReportOptions.DialogReportOptionsResult result = DialogReportOptions.ShowDialog(parameters);
                if (result != null && result.Result)
                {
                    Prefs.App.ReportZoomScale = result.ScaleValue;

                    // Loads the full record for the report. A type without a case leaves the table
                    // null, and no report is shown.
                    DataTable table = null;
                    switch (item.RecordType)
                    {
                        case BaseTable.RecordType.Event:
                            table = App.DB.Events.GetRecord(item.ID);
                            break;
                        case BaseTable.RecordType.Task:
                            table = App.DB.Tasks.GetRecord(item.ID);
                            break;
                        case BaseTable.RecordType.History:
                            table = App.DB.Histories.GetRecord(item.ID);
                            break;
                        case BaseTable.RecordType.Deal:
                            table = App.DB.Deals.GetRecord(item.ID);
                            break;
                    }

                    if (table != null)
                    {
                        QuaviRex.Helpers.ReportHelper.Show(new QuaviRex.Helpers.ReportHelper.ReportParameters(result, ParentWindow, item.RecordType) { ReportFile = result.ReportFile, Records = table });
                    }
                }
            }
        }

        /// <summary>
        /// Copies go through the normal editor with createCopy set to 1, so one editor opens per
        /// selected record.
        /// </summary>
        private void OnCreateCopySelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            foreach (FollowupItem item in list)
            {
                PageParameters parameters = new PageParameters();
                parameters["createCopy"] = 1L;
                EditRecord(item, parameters);
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Serialises each selected record with CopyRecord and puts all of them on the clipboard,
        /// separated by a blank line. Records that serialise to blank text are left out, and the
        /// clipboard is untouched when none remain. For example, results A, an empty string and C
        /// put A and C on the clipboard, joined by two CR LF pairs.
        /// </summary>
        private void OnCopyRecordSelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            List<String> copyList = new List<string>();
            foreach (FollowupItem item in list)
            {
                switch (item.RecordType)
                {
                    case BaseTable.RecordType.Event:
                        string sEvent = CopyRecord.EventToString(item.ID, item.InternalID);
                        if (String.IsNullOrWhiteSpace(sEvent))
                        {
                            break;
                        }
                        copyList.Add(sEvent);
                        break;
                    case BaseTable.RecordType.Task:
                        string sTask = CopyRecord.TaskToString(item.ID);
                        if (String.IsNullOrWhiteSpace(sTask))
                        {
                            break;
                        }
                        copyList.Add(sTask);
                        break;
                    case BaseTable.RecordType.History:
                        string sHistory = CopyRecord.HistoryToString(item.ID);
                        if (String.IsNullOrWhiteSpace(sHistory))
                        {
                            break;
                        }
                        copyList.Add(sHistory);
                        break;
                    case BaseTable.RecordType.Deal:
                        string sDeal = CopyRecord.DealToString(item.ID);
                        if (String.IsNullOrWhiteSpace(sDeal))
                        {
                            break;
                        }
                        copyList.Add(sDeal);
                        break;
                }
            }

            if (copyList.Count > 0)
            {
                // The separator goes before every string except the first, so there is none at the
                // start or the end.
                String sOutput = "";
                foreach (String copy in copyList)
                {
                    if (sOutput.Length > 0)
                    {
                        sOutput += "\r\n\r\n";
                    }
                    sOutput += copy;
                }

                ClipboardHelper.SetText(sOutput);
            }
        }

        private void OnAddCategoryToSelectedRecords()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            // Only read-only users are refused here; limited users may change categories on
            // records they do not own.
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            bool bMultiSelect = false;
            bool bIncludePersonal = false;
            string partialCategoryList = null;

            // The picker allows several categories and starts from the record's own list only when
            // both category preferences are on and exactly one record is selected. Otherwise the
            // user picks a single category, which is added to every selected record.
            if (Prefs.Categories.MultiSelect && Prefs.Categories.MultipleCategoriesPerRecord && list.Count == 1)
            {
                bMultiSelect = true;
                bIncludePersonal = true;
                partialCategoryList = list[0].MultiCategory;
            }

            // The picker reports back through the callback, and all database work happens there.
            QuaviRex.Pages.CategoryPages.CategoryListPage.ShowCategoryPicker(Window.GetWindow(this), partialCategoryList, bMultiSelect, bIncludePersonal, null, false, false, false, result => {
                if (result != null && result.Result && result.IsCategorySelected)
                {
                    // All updates for the selection share one transaction, which is committed
                    // before the refresh.
                    App.DB.BeginTransaction();
                    string sCategoryList = result.CategoryList;

                    // Remove empty personal category
                    if (sCategoryList != null && sCategoryList.Contains(";-;"))
                    {
                        // For example, ";Work;-;" becomes ";Work;", and a list holding only the
                        // placeholder, ";-;", becomes ";" and is then emptied below.
                        sCategoryList = sCategoryList.Replace(";-;", ";");
                    }
                    if (sCategoryList != null && sCategoryList.Equals(";"))
                    {
                        sCategoryList = "";
                    }

                    foreach (FollowupItem item in list)
                    {
                        // An empty result or a multi-select pick replaces the whole category list,
                        // and an empty one clears it. A single pick is merged into each record's
                        // existing list by AddCategory.
                        if (String.IsNullOrWhiteSpace(sCategoryList) || bMultiSelect)
                        {
                            UpdateCategory(item, sCategoryList);
                        }
                        else
                        {
                            AddCategory(item, sCategoryList);
                        }
                    }
                    App.DB.CommitTransaction();
                    if (FollowupRefresh != null)
                    {
                        FollowupRefresh(this, new RoutedEventArgs());
                    }
                }
            }, false);
        }

        private void OnSetOwners()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            // The picker is prefilled from the first selected record only: its MultiUserID if set,
            // else its UserID when above zero, else nothing.
            FollowupItem item = list[0];

            string multiUserIDResult = null;
            string sCurrentName = null;
            string sAmbiguousName = null;
            string sAmbiguousUserIDList = null;

            if (item.UserID > 0 || !String.IsNullOrWhiteSpace(item.MultiUserID))
            {
                if (!String.IsNullOrWhiteSpace(item.MultiUserID))
                {
                    sCurrentName = item.MultiUserID;
                }
                else
                {
                    sCurrentName = item.UserID.ToString();
                }
            }

            // The picker returns ';'-separated user IDs for the chosen owners and for the
            // ambiguous entries, and both are parsed into lists. Cancelling writes nothing, but
            // FollowupRefresh is still raised.
            if (UserListPage.ShowPickerDialog(ParentWindow, sCurrentName, out multiUserIDResult, true, sAmbiguousName, out sAmbiguousUserIDList))
            {
                List<long> selectedList = BaseTable.ToList<long>(multiUserIDResult, ';');
                List<long> ambiguousList = BaseTable.ToList<long>(sAmbiguousUserIDList, ';');

                SetOwnersForRecords(list, selectedList, ambiguousList);
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Builds each record's owner list from the picked IDs plus those ambiguous IDs that
        /// already own that record. With picked [3] and ambiguous [5, 8], a record owned by 5 gets
        /// [3, 5] and one owned by 9 gets [3]. An empty result makes the record unassigned. An ID
        /// that appears in both input lists is added twice.
        /// </summary>
        protected void SetOwnersForRecords(List<FollowupItem> list, List<long> listSelectedIds, List<long> listAmbiguousIds)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }

            Log.d(TAG, "SetOwnersForRecords()");

            foreach (FollowupItem item in list)
            {
                Dictionary<long, bool> mapOldOwners = new Dictionary<long, bool>();
                List<MultiUserOwnerInfo> listOldOwners = BaseTable.FromMultiUserID(item.MultiUserID);
                if (listOldOwners != null && listOldOwners.Count > 0)
                {
                    foreach (MultiUserOwnerInfo oldOwner in listOldOwners)
                    {
                        mapOldOwners[oldOwner.UserID] = true;
                    }
                }

                List<long> listOwnerIds = new List<long>();
                if (listSelectedIds != null)
                {
                    foreach (long userId in listSelectedIds)
                    {
                        listOwnerIds.Add(userId);
                    }
                }

                if (listAmbiguousIds != null)
                {
                    foreach (long userId in listAmbiguousIds)
                    {
                        if (mapOldOwners.ContainsKey(userId))
                        {
                            listOwnerIds.Add(userId);
                        }
                    }
                }

                if (listOwnerIds.Count == 0)
                {
                    listOwnerIds.Add(Constants.UNASSIGNED_ID);
                }

                SetOwnersForRecord(item, listOwnerIds);
            }
        }

        /// <summary>
        /// The first ID becomes the primary userID, and all IDs go into multiUserID with
        /// notification off. An empty list writes nothing, not even the change log entry.
        /// </summary>
        protected void SetOwnersForRecord(FollowupItem item, List<long> listOwnerIds)
        {
            if (listOwnerIds.Count == 0)
            {
                return;
            }

            List<MultiUserOwnerInfo> listOwners = new List<MultiUserOwnerInfo>();
            foreach (long ownerId in listOwnerIds)
            {
                MultiUserOwnerInfo owner = new MultiUserOwnerInfo();
                owner.UserID = ownerId;
                owner.Notify = false;
                listOwners.Add(owner);
            }

            Dictionary<string, object> values = new Dictionary<string, object>();
            DateTime dtThreshold = DateTime.Now.AddDays(31);

            switch (item.RecordType)
            {
                case BaseTable.RecordType.Event:
                    values["userID"] = listOwnerIds[0];
                    values["multiUserID"] = BaseTable.ToMultiUserID(listOwners);
                    values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                    App.DB.Events.UpdateRecord(item.ID, values);
                    // The event's internal rows are deleted and recreated under the new owners,
                    // passing DateTime.MinValue and a time 31 days from now.
                    App.DB.DeleteInternalEventByEventID(item.ID);
                    App.DB.CreateInternalEvent(item.ID, DateTime.MinValue, dtThreshold);
                    break;
                case BaseTable.RecordType.Task:
                    values["userID"] = listOwnerIds[0];
                    values["multiUserID"] = BaseTable.ToMultiUserID(listOwners);
                    values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                    App.DB.Tasks.UpdateRecord(item.ID, values);
                    break;
                case BaseTable.RecordType.History:
                    values["userID"] = listOwnerIds[0];
                    values["multiUserID"] = BaseTable.ToMultiUserID(listOwners);
                    values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                    App.DB.Histories.UpdateRecord(item.ID, values);
                    break;
                case BaseTable.RecordType.Deal:
                    values["userID"] = listOwnerIds[0];
                    values["multiUserID"] = BaseTable.ToMultiUserID(listOwners);
                    values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                    App.DB.Deals.UpdateRecord(item.ID, values);
                    break;
            }

            // The change log is updated for every record type, including types with no case above.
            ChangeLog.Update(item.RecordType, item.ID);
        }

        /// <summary>
        /// When the completion-dialog preference is on, each record first goes through the history
        /// completion dialog, and a false result skips that record. Only events and tasks are
        /// marked complete in the database. The change log update and FollowupRefresh still run for
        /// every accepted record, so the refresh fires once per record.
        /// </summary>
        private void OnComplete()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            foreach (FollowupItem item in list)
            {
                if (!Prefs.Histories.UseCompletionDialog || QuaviRex.Pages.HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(item.RecordType, item.ID, item.InternalID))
                {
                    if (item.RecordType == BaseTable.RecordType.Event)
                    {
                        App.DB.CompleteEvent(item.ID, item.InternalID, true);
                    }
                    else if (item.RecordType == BaseTable.RecordType.Task)
                    {
                        App.DB.CompleteTask(item.ID);
                    }
                    ChangeLog.Update(item.RecordType, item.ID);

                    if (FollowupRefresh != null)
                    {
                        FollowupRefresh(this, new RoutedEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Opens a blank editor (ID 0) of the first selected record's type, prelinked to that
        /// record's contacts; the rest of the selection is ignored.
        /// </summary>
        private void OnAddRecord()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            FollowupItem item = list[0];
            PageParameters parameters = new PageParameters();
            parameters["linkedContactIDs"] = item.MultiContactIds;
            parameters["linkedContactNames"] = item.MultiContactNames;

            switch (item.RecordType)
            {
                case BaseTable.RecordType.Event:
                    QuaviRex.Pages.EventPages.EventEditPage.Show(ParentWindow, 0, 0, parameters);
                    break;
                case BaseTable.RecordType.Task:
                    QuaviRex.Pages.TaskPages.TaskEditPage.Show(ParentWindow, 0, parameters);
                    break;
                case BaseTable.RecordType.History:
                    QuaviRex.Pages.HistoryPages.HistoryEditPage.Show(ParentWindow, 0, parameters);
                    break;
                case BaseTable.RecordType.Deal:
                    QuaviRex.Pages.DealPages.DealEditPage.Show(ParentWindow, 0, parameters);
                    break;
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Opens the first contact linked to the first selected record; nothing happens when that
        /// ID is missing or not a number.
        /// </summary>
        private void OnViewContact()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            FollowupItem item = list[0];
            long lContactId = 0;
            if (long.TryParse(BaseTable.FirstInList(item.MultiContactIds), out lContactId))
            {
                QuaviRex.Pages.ContactPages.ContactViewPage.ShowAsDialog(ParentWindow, lContactId);
            }
        }

        /// <summary>
        /// Opens the first selected record's location in the browser; the other selected records
        /// are ignored.
        /// </summary>
        private void OnViewMap()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            LocationViewControl.LaunchMapInBrowser(list[0].Location, 0, 0);
        }

        /// <summary>
        /// Records with ID 0 or less are ignored. History stores its primary category in
        /// "category", while the other types use "clxcategory". Both get the first entry of the
        /// list. Events have their internal occurrence rows rebuilt, as SetOwnersForRecord does.
        /// </summary>
        public void UpdateCategory(FollowupItem item, String sCategoryList)
        {
            if (item != null && item.ID > 0)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                switch (item.RecordType)
                {
                    case BaseTable.RecordType.Event:
                        values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                        values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                        values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                        App.DB.Events.UpdateRecord(item.ID, values);
                        App.DB.DeleteInternalEventByEventID(item.ID);
                        App.DB.CreateInternalEvent(item.ID, DateTime.MinValue, DateTime.Now.AddDays(31));
                        break;
                    case BaseTable.RecordType.Task:
                        values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                        values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                        values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                        App.DB.Tasks.UpdateRecord(item.ID, values);
                        break;
                    case BaseTable.RecordType.History:
                        values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                        values["category"] = BaseTable.FirstInList(sCategoryList);
                        values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                        App.DB.Histories.UpdateRecord(item.ID, values);
                        break;
                    case BaseTable.RecordType.Deal:
                        values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
                        values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
                        values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                        App.DB.Deals.UpdateRecord(item.ID, values);
                        break;
                }
                // Written for every record with a positive ID, even when its type has no case
                // above.
                ChangeLog.Update(item.RecordType, item.ID);
            }
        }

        /// <summary>
        /// Merges the new category with item.MultiCategory, the value held on the item rather than
        /// a fresh database read, and writes the result through UpdateCategory.
        /// </summary>
        protected void AddCategory(FollowupItem item, String sCategory)
        {
            String sCurrentCategoryList = item.MultiCategory;
            String sCategoryList = BaseTable.AddToList(sCurrentCategoryList, sCategory);

            UpdateCategory(item, sCategoryList);
        }

        /* Move Task */

        private void MoveTaskCommand(String sParameter)
        {
            MoveFollowupItems(sParameter);
        }

        /// <summary>
        /// Each task's new date comes from CalendarHelper.GetDateFromStartDateOption, given the
        /// option, the task's StartTime and 12. MoveTask also receives the task's RRule. Items that
        /// are not tasks are skipped.
        /// </summary>
        private void MoveTasks(List<FollowupItem> list, CalendarHelper.StartDateOption startDateOption)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            Log.d(TAG, "MoveTasks(" + list.Count.ToString() + " records, " + startDateOption.ToString() + ")");
            foreach (FollowupItem item in list)
            {
                DateTime date = CalendarHelper.GetDateFromStartDateOption(startDateOption, item.StartTime, 12, true);

                if (item.RecordType == BaseTable.RecordType.Task)
                {
                    App.DB.Tasks.MoveTask(item.ID, date, item.RRule);
                }
            }
        }

        /// <summary>
        /// Moves every task to the same given due time and passes each task's RRule along; items
        /// that are not tasks are skipped.
        /// </summary>
        private void MoveTasksToDate(List<FollowupItem> list, DateTime dtDueTime)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            Log.d(TAG, "MoveTasksToDate(" + list.Count.ToString() + " records");
            foreach (FollowupItem item in list)
            {
                if (item.RecordType == BaseTable.RecordType.Task)
                {
                    App.DB.Tasks.MoveTask(item.ID, dtDueTime, item.RRule);
                }
            }
        }

        /// <summary>
        /// Opens the event editor once per selected record, using that record's ID as the source,
        /// InternalID 0, and createCopy with createCopyType Task.
        /// </summary>
        private void OnCreateEventCopySelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            foreach (FollowupItem item in list)
            {
                PageParameters parameters = new PageParameters();
                parameters["createCopy"] = 1L;
                parameters["createCopyType"] = BaseTable.RecordType.Task;

                // Default to current user?
                if (Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser)
                {
                    parameters["userID"] = App.CurrentUserID;
                }

                QuaviRex.Pages.EventPages.EventEditPage.Show(ParentWindow, item.ID, 0, parameters);
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        private void OnChangeProject()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            String sProjectName = null;
            if (list.Count == 1 && list[0].RecordType == BaseTable.RecordType.Task)
            {
                // The existing project is prefilled only for a single selected task. For several
                // records the input starts empty.
                using (DataTable table = App.DB.Tasks.GetRecord(list[0].ID, new string[] { "project" }))
                {
                    if (table != null && table.Rows.Count > 0)
                    {
                        sProjectName = table.Rows[0]["project"] as String;
                    }
                }
            }

            // The dialog's text, possibly empty, becomes the project of every selected task;
            // cancelling changes nothing.
            DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(ParentWindow, App.GetString("Project"), sProjectName);
            if (result != null && result.Result)
            {
                ChangeProject(list, result.Data);
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Commits every 50 updates. For 120 tasks this gives three transactions: 50, 50 and 20.
        /// Only task items are written to the Tasks table by their ID; other record types are skipped.
        /// </summary>
        private void ChangeProject(List<FollowupItem> list, String sProjectName)
        {
            if (list == null || list.Count == 0)
            {
                Log.e(TAG, "ChangeProject() failed, invalid id list");
                return;
            }

            Log.d(TAG, "ChangeProject(" + sProjectName + ") " + list.Count.ToString() + " records");

            // One values dictionary and one local timestamp are shared by every update in the
            // batch. The owner and category writes, by contrast, stamp DateTime.UtcNow.
            DateTime dtNow = DateTime.Now;

            Dictionary<string, object> values = new Dictionary<string, object>();
            values["project"] = sProjectName;
            values["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);

            bool bInTransaction = false;
            int nCount = 0;

            foreach (FollowupItem item in list)
            {
                if (item.RecordType != BaseTable.RecordType.Task)
                {
                    continue;
                }
                long lTaskId = item.ID;
                // A transaction opens only at the first task of each batch, so a selection
                // containing no tasks never starts one.
                if (!bInTransaction)
                {
                    App.DB.BeginTransaction();
                    bInTransaction = true;
                    nCount = 0;
                }
                App.DB.Tasks.UpdateRecord(lTaskId, values);
                ChangeLog.Update(BaseTable.RecordType.Task, lTaskId);
                nCount++;
                if (bInTransaction && nCount >= 50)
                {
                    App.DB.CommitTransaction();
                    bInTransaction = false;
                    nCount = 0;
                }
            }
            // Commits the last partial batch. With exactly 50 or 100 tasks this is skipped,
            // because the loop has already committed.
            if (bInTransaction)
            {
                App.DB.CommitTransaction();
            }
        }

        /// <summary>
        /// Creates a quote document from the first selected record's ID; the rest of the selection
        /// is ignored.
        /// </summary>
        protected void OnCreateQuoteSelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            Log.d(TAG, "OnCreateQuoteSelected()");
            QuoteWerks.CreateDocument(list[0].ID);
        }

        /// <summary>
        /// Edits the quote of the first selected record, passing its ID together with the document
        /// ID stored on the deal row.
        /// </summary>
        protected void OnEditQuoteSelected()
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            Log.d(TAG, "OnEditQuoteSelected()");
            long lDealID = list[0].ID;
            string sQuoteWerksID = GetQuoteWerksID(lDealID);
            QuoteWerks.EditDocument(lDealID, sQuoteWerksID);
        }

        /// <summary>
        /// Returns the deal's stored quote document ID. It returns null when the deal has no row or
        /// the column holds DBNull, because casting with as string turns DBNull into null.
        /// </summary>
        protected string GetQuoteWerksID(long lDealID)
        {
            using (DataTable dt = App.DB.Deals.GetRecord(lDealID))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    if (row != null)
                    {
                        return row["quoteWerksID"] as string;
                    }
                }
            }
            return null;
        }

        /* Sorting Methods */

        public virtual List<Options.SortByOption> GetSortByOptions()
        {
            // IDs 0 and 1 are cast to SortByFollowupOption when chosen and compared with
            // (int)SortByFollowup, so they must equal that enum's values. Overrides must keep to
            // the same rule for any option they add.
            List<Options.SortByOption> list = new List<Options.SortByOption>();
            list.Add(new Options.SortByOption(0, App.GetString("None")));
            list.Add(new Options.SortByOption(1, App.GetString("AlarmDate")));
            return list;
        }

        /// <summary>
        /// Copies SortAscending into every sort option. On the top-bar combo, only the entry for
        /// the current field gets a SelectedName, taken from the matching sort option, and every
        /// other entry's SelectedName is cleared. Nothing changes before LoadTopBar has filled
        /// SortByOptionsFollowup.
        /// </summary>
        protected void UpdateSortByMenuOptions()
        {
            if (SortByOptionsFollowup != null && SortByOptionsFollowup.Count > 0)
            {
                Options.SortByOption selectedSortByOption = null;
                foreach (Options.SortByOption sortByOption in SortByOptionsFollowup)
                {
                    sortByOption.Ascending = SortAscending;
                    if (sortByOption.ID == (int)SortByFollowup)
                    {
                        selectedSortByOption = sortByOption;
                    }
                }

                if (TopBarFollowup != null)
                {
                    TopBarComboOption followupSortByOptions = TopBarFollowup.GetOptionByID(TopBarHelper.TOPBAR_ID_SORTBY) as TopBarComboOption;
                    if (followupSortByOptions != null)
                    {
                        foreach (TopBarComboOption.Option option in followupSortByOptions.Options)
                        {
                            if ((int)SortByFollowup == option.ID)
                            {
                                option.SelectedName = (selectedSortByOption != null) ? selectedSortByOption.SelectedName : null;
                            }
                            else
                            {
                                option.SelectedName = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selection changes made with the right button down are ignored while the right-click flag
        /// is set, and any other change clears the flag. In multi-select mode FollowupClicked is
        /// never raised, so checking rows only builds a selection. Otherwise the first newly added
        /// item is reported, and a change that only removes items raises nothing.
        /// </summary>
        private void ListViewFollowupItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SuppressSelectionChanged && Mouse.RightButton == MouseButtonState.Pressed) return;
            SuppressSelectionChanged = false;
            if (MultiSelect) return;

            if (e.AddedItems.Count > 0)
            {
                FollowupItem followup = e.AddedItems[0] as FollowupItem;
                if (FollowupClicked != null)
                {
                    FollowupClicked(this, new FollowupItemArgs(followup));
                }
            }
        }

        /// <summary>
        /// Marking the press handled on an already selected row keeps the current selection, so a
        /// right-click inside a multi-row selection does not shrink it to one row before the
        /// context menu acts. The flag is set for every row.
        /// </summary>
        private void ListViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (item != null && item.IsSelected)
            {
                e.Handled = true;
            }
            SuppressSelectionChanged = true;
        }

        /// <summary>
        /// Clears the flag from the button-down handler. If the button-up lands outside a
        /// ListViewItem, the flag is cleared by the next selection change made with the right button released.
        /// </summary>
        private void ListViewItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SuppressSelectionChanged = false;
        }

        /// <summary>
        /// The original selection mode is recorded once, on the first toggle. If the list was
        /// already in Multiple mode, Extended is stored instead, so switching off gives a mode
        /// other than Multiple. Each call flips MultiSelect and applies either Multiple or the
        /// stored mode.
        /// </summary>
        private void OnTopBarSelectMultiple()
        {
            Log.d(TAG, "OnTopBarSelectMultiple()");
            if (!DefaultListSelectionMode.HasValue)
            {
                if (ListViewFollowupItems.SelectionMode != SelectionMode.Multiple)
                {
                    DefaultListSelectionMode = ListViewFollowupItems.SelectionMode;
                }
                else
                {
                    DefaultListSelectionMode = SelectionMode.Extended;
                }
            }
            MultiSelect = !MultiSelect;
            ListViewFollowupItems.SelectionMode = (MultiSelect) ? SelectionMode.Multiple : DefaultListSelectionMode.Value;
        }

        /// <summary>
        /// Moves the selected tasks and events to the day named by sParameter, which is the key set
        /// as CommandParameter in the Move submenu. Records of other types are ignored. An unknown
        /// or null key moves nothing but still raises FollowupRefresh.
        /// </summary>
        private void MoveFollowupItems(String sParameter)
        {
            List<FollowupItem> list = SelectedRecords;
            if (list == null || list.Count == 0)
            {
                return;
            }

            if (IsUserReadOnly || !IsPermissionAllowedForDelete(list))
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            List<FollowupItem> listTasks = new List<FollowupItem>();
            List<FollowupItem> listEvents = new List<FollowupItem>();

            foreach (FollowupItem item in list)
            {
                switch (item.RecordType)
                {
                    case BaseTable.RecordType.Event:
                        listEvents.Add(item);
                        break;
                    case BaseTable.RecordType.Task:
                        listTasks.Add(item);
                        break;
                }
            }

            if (sParameter != null)
            {
                if (sParameter.Equals("Today", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Today);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Today);
                }
                else if (sParameter.Equals("Tomorrow", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Tomorrow);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Tomorrow);
                }
                else if (sParameter.Equals("Monday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Monday);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Monday);
                }
                else if (sParameter.Equals("Tuesday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Tuesday);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Tuesday);
                }
                else if (sParameter.Equals("Wednesday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Wednesday);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Wednesday);
                }
                else if (sParameter.Equals("Thursday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Thursday);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Thursday);
                }
                else if (sParameter.Equals("Friday", StringComparison.InvariantCultureIgnoreCase))
                {
                    MoveTasks(listTasks, CalendarHelper.StartDateOption.Friday);
                    MoveEvents(listEvents, CalendarHelper.StartDateOption.Friday);
                }
                else if (sParameter.Equals("Other", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For Other, the picked day is set to 12:00 UTC, and tasks and events all go
                    // to that same moment. The date is applied only when ShowDialog returns true
                    // and the dialog's Result is set.
                    DialogDatePicker dialog = new QuaviRex.Dialogs.DialogDatePicker();
                    if (ParentWindow != null)
                    {
                        dialog.Owner = ParentWindow;
                    }
                    dialog.ShowTasksAsDots = this.Prefs.Tasks.ShowDots;
                    if (dialog.ShowDialog().GetValueOrDefault(false))
                    {
                        if (dialog.Result)
                        {
                            DateTime taskDateUtc = new DateTime(dialog.Date.Year, dialog.Date.Month, dialog.Date.Day, 12, 0, 0, 0, DateTimeKind.Utc);
                            MoveTasksToDate(listTasks, taskDateUtc);
                            MoveEvents(listEvents, CalendarHelper.StartDateOption.Date, taskDateUtc);
                        }
                    }
                }
            }

            if (FollowupRefresh != null)
            {
                FollowupRefresh(this, new RoutedEventArgs());
            }
        }

        /* Nested types */

        public class FollowupItemArgs
        {
            /// <summary>
            /// The item the event concerns. It can be null when a selection change adds an entry
            /// that is not a FollowupItem.
            /// </summary>
            public FollowupItem Followup;

            public FollowupItemArgs(FollowupItem followup)
            {
                Followup = followup;
            }
        }

        /// <summary>
        /// Signature of the item events; in this class, source is always the FollowupControl that
        /// raises them.
        /// </summary>
        public delegate void FollowupItemHandler(object source, FollowupItemArgs e);
    }
}
