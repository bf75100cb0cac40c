/*
 * Settings page for tasks that binds to itself, so its XAML reads the option lists built here:
 * priority styles, task activity types, default dates and rollover times. Each list is built on
 * first read and cached. The purge button opens a dialog, builds a where clause and arguments from
 * its choices, counts the matching task records, and deletes them only after a yes/no
 * confirmation. On load it fills a blank default activity type and subscribes to task preference
 * changes, and on unload it unsubscribes. Changes to certain preferences rebuild the activity type
 * list or restart the rollover timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using QuaviRex.Options;
using QuaviRex.Dialogs;
using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using QuaviRex.Database;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for TaskSettingsPage.xaml
    /// </summary>
    public partial class TaskSettingsPage : BaseSettingsPage
    {
        #region XAML Navigation Pieces

        /// <summary>
        /// The URI that should be used when navigating to this Page
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/TaskSettingsPage.xaml", UriKind.Relative);

        /// <summary>
        /// Get the URI for this Page, used for navigation using XAML pieces
        /// We've overridden it to use the standard defined above
        /// </summary>
        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        #endregion

        #region Debug Tag

        /// <summary>
        /// Tag passed to Log.d by the purge handler and OnRolloverChanged.
        /// </summary>
        private const string TAG = "TaskSettingsPage";

        #endregion

        #region Set Up

        /// <summary>
        /// Constructor
        /// </summary>
        public TaskSettingsPage()
        {
            InitializeComponent();

            // Setting the page as its own DataContext lets the XAML bind straight to properties
            // such as PriorityStyleOptions and RolloverTimeOptions.
            this.DataContext = this;
        }

        /// <summary>
        /// Gets the top bar control, and we don't want a top bar, so we return null
        /// </summary>
        protected override TopBarControl TopBarControl
        {
            get { return null; }
        }

        /// <summary>
        /// Get the display name for this page for the parent window title
        /// </summary>
        /// <returns></returns>
        protected override string PageDisplayName
        {
            get { return App.GetString("SettingsTask"); }
        }

        /// <summary>
        /// Is Rollover Tasks Supported
        /// </summary>
        public bool IsRolloverTasksSupported
        {
            get
            {
                // True only when DPCVersion is 2 or higher, so a value of 1 reports rollover as
                // unsupported.
                return Product.DPCVersion >= 2;
            }
        }

        #endregion

        /// <summary>
        /// PriorityStyleOptions
        /// </summary>
        private List<BaseOption<TasksPrefs.PriorityStyleOption>> _PriorityStyleOptions;
        public List<BaseOption<TasksPrefs.PriorityStyleOption>> PriorityStyleOptions
        {
            get
            {
                // Built once and cached, so later reads return the same list instance.
                if (_PriorityStyleOptions == null)
                {
                    _PriorityStyleOptions = new List<BaseOption<TasksPrefs.PriorityStyleOption>>();
                    _PriorityStyleOptions.Add(new BaseOption<TasksPrefs.PriorityStyleOption>(App.GetString("TaskPrioritiesBasic"), TasksPrefs.PriorityStyleOption.Basic, App.GetString("TaskPrioritiesBasicDescription")));
                    _PriorityStyleOptions.Add(new BaseOption<TasksPrefs.PriorityStyleOption>(App.GetString("TaskPrioritiesNumeric"), TasksPrefs.PriorityStyleOption.Numeric, App.GetString("TaskPrioritiesNumericDescription")));
                    // The third entry stores the Alpha enum value, even though its label and
                    // description keys use a different name.
                    _PriorityStyleOptions.Add(new BaseOption<TasksPrefs.PriorityStyleOption>(App.GetString("TaskPrioritiesFranklinCovey"), TasksPrefs.PriorityStyleOption.Alpha, App.GetString("TaskPrioritiesFranklinCoveyDescription")));
                }
                return _PriorityStyleOptions;
            }
        }

        /// <summary>
        /// ActivityTypeOptions
        /// </summary>
        private List<BaseOption<String>> _ActivityTypeOptions;
        public List<BaseOption<string>> ActivityTypeOptions
        {
            get
            {
                // Cached like the other lists, but OnShowCallAsTaskTypeChanged sets the field back
                // to null so the next read rebuilds it.
                if (_ActivityTypeOptions == null)
                {
                    _ActivityTypeOptions = new List<BaseOption<string>>();
                    ActivityTypeHelper helper = new ActivityTypeHelper(Prefs.App.CRMStyle, true);
                    foreach (ActivityTypeData item in helper.ActivityTypeList)
                    {
                        // The list is filtered on the English name, and the option stores that
                        // English name as its value while showing the display Name.
                        if(ActivityTypeHelper.IsTask(item.NameEnglish))
                        {
                            BaseOption<string> options = new BaseOption<string>(item.Name, item.NameEnglish);
                            _ActivityTypeOptions.Add(options);
                        }                        
                    }
                }
                return _ActivityTypeOptions;
            }
        }

        /// <summary>
        /// DefaultDateOptions
        /// </summary>
        private List<BaseOption<TasksPrefs.DefaultDateOption>> _DefaultDateOptions;
        public List<BaseOption<TasksPrefs.DefaultDateOption>> DefaultDateOptions
        {
            get
            {
                if (_DefaultDateOptions == null)
                {
                    _DefaultDateOptions = new List<BaseOption<TasksPrefs.DefaultDateOption>>();
                    // Only two choices are offered: no default date, or today.
                    _DefaultDateOptions.Add(new BaseOption<TasksPrefs.DefaultDateOption>(App.GetString("None"), TasksPrefs.DefaultDateOption.None));
                    _DefaultDateOptions.Add(new BaseOption<TasksPrefs.DefaultDateOption>(App.GetString("Today"), TasksPrefs.DefaultDateOption.Today));
                } 
                return _DefaultDateOptions;
            }
        }

        /// <summary>
        /// RolloverEventTime
        /// </summary>
        private List<BaseOption<long>> _RolloverTimeOptions;
        public List<BaseOption<long>> RolloverTimeOptions
        {
            get
            {
                if (_RolloverTimeOptions == null)
                {
                    // Today's date is used only to format the four labels through
                    // DateTimeFormatter.Time; the stored value is minutes after midnight, so 6:00
                    // is 6 × 60 = 360 and 9:00 is 9 × 60 = 540.
                    DateTime now = DateTime.Now;
                    DateTime time6am = new DateTime(now.Year, now.Month, now.Day, 6, 0, 0, 0, DateTimeKind.Local);
                    DateTime time7am = new DateTime(now.Year, now.Month, now.Day, 7, 0, 0, 0, DateTimeKind.Local);
                    DateTime time8am = new DateTime(now.Year, now.Month, now.Day, 8, 0, 0, 0, DateTimeKind.Local);
                    DateTime time9am = new DateTime(now.Year, now.Month, now.Day, 9, 0, 0, 0, DateTimeKind.Local);
                    _RolloverTimeOptions = new List<BaseOption<long>>();
                    _RolloverTimeOptions.Add(new BaseOption<long>(DateTimeFormatter.Time(time6am), 360L));
                    _RolloverTimeOptions.Add(new BaseOption<long>(DateTimeFormatter.Time(time7am), 420L));
                    _RolloverTimeOptions.Add(new BaseOption<long>(DateTimeFormatter.Time(time8am), 480L));
                    _RolloverTimeOptions.Add(new BaseOption<long>(DateTimeFormatter.Time(time9am), 540L));
                }
                return _RolloverTimeOptions;
            }
        }

        #region Events

        /// <summary>
        /// Purge Records Button Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPurgeRecords_Click(object sender, RoutedEventArgs e)
        {
            // A read-only user gets a permission prompt and the handler stops before the dialog
            // opens.
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "ButtonPurgeRecords_Click()");

            DialogPurgeTasks dialog = new DialogPurgeTasks();
            // Owner filtering is offered only when the multi-user preference is on, the product
            // supports multiple users and a current user ID is set. The dialog's IncludeOwner is
            // read back after it closes.
            dialog.IncludeOwner = App.Prefs.App.MultiUserEnabled && Product.IsMultiUserSupported && App.CurrentUserID != 0;
            if(ParentWindow != null)
            {
                dialog.Owner = ParentWindow;
            }
            bool? dialogResult = dialog.ShowDialog();
            // A null result, such as closing the window, is treated the same as false, and nothing
            // is deleted.
            if(dialogResult.HasValue && dialogResult.GetValueOrDefault())
            {
                List<string> Args = new List<string>();
                // When completed records are not chosen, Where starts as null, so no completed
                // condition is applied unless the user filter below adds one.
                string Where = dialog.IsDeleteCompleted ? "completed=?" : null;
                long Count = 0;

                if (dialog.IsDeleteCompleted)
                {
                    // The "1" binds to the single ? placeholder in "completed=?".
                    Args.Add("1");
                }
                if(dialog.IncludeOwner)
                {
                    // The chosen user ID becomes a semicolon-separated list; for example, user 5
                    // with unassigned included gives "5;0".
                    string userSetting = dialog.UserID.ToString();
                    if(dialog.IncludeUnassigned)
                    {
                        userSetting += ";0";
                    }                    
                    // Where and Args are passed by ref, so this call can extend the clause and its
                    // arguments with the owner condition.
                    Users.AddUserFilterToQuery(userSetting, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, null, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref Where, ref Args);
                }

                Log.d(TAG, "Deleting records (Completed=" + dialog.IsDeleteCompleted.ToString() + ")");
                // The same Where and Args are used for both the count and the delete, so the
                // number shown in the confirmation matches the delete scope. An empty argument
                // list is passed as null.
                Count = App.DB.Tasks.GetRecordCount(Where, Args.Count > 0 ? Args.ToArray() : null);
                // When the count is zero, the delete is skipped and the user sees a no-records
                // prompt instead of a confirmation.
                if (Count > 0)
                {
                    if (DialogPrompt.Show(App.GetString("DeleteConfirmationTaskMultiple", Count.ToString(), null, null), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                    {
                        App.DB.Tasks.DeleteRecords(Where, Args.Count > 0 ? Args.ToArray() : null);
                        DialogPrompt.Show(App.GetString("DeleteCompleted"), DialogPrompt.PromptType.OK);
                    }
                }
                else
                {
                    DialogPrompt.Show(App.GetString("NoRecordsToDelete"), DialogPrompt.PromptType.OK);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// OnLoaded()
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // A missing or whitespace default activity type is replaced with the helper's default
            // English task type before the page subscribes to changes.
            if (string.IsNullOrWhiteSpace(Prefs.Tasks.DefaultActivityType))
            {
                ActivityTypeHelper typeHelper = new ActivityTypeHelper(Prefs.App.CRMStyle, true);
                Prefs.Tasks.DefaultActivityType = typeHelper.DefaultTaskTypeEnglish;
            }
            // This subscription is paired with the removal in OnUnloaded.
            Prefs.Tasks.OnPreferenceChanged += Tasks_OnPreferenceChanged;
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            Prefs.Tasks.OnPreferenceChanged -= Tasks_OnPreferenceChanged;
        }

        /// <summary>
        /// Preference names are compared exactly, with a case-sensitive Equals. Any of the three
        /// rollover keys leads to the same timer restart.
        /// </summary>
        private void Tasks_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            if(e.Name.Equals("taskShowCallAsTaskType"))
            {
                OnShowCallAsTaskTypeChanged();
            }
            if(e.Name.Equals("taskRolloverAuto") || e.Name.Equals("taskRolloverCalls") || e.Name.Equals("newDayTime"))
            {
                OnRolloverChanged();
            }
        }

        private void OnShowCallAsTaskTypeChanged()
        {
            // Clearing the cache and then raising the property change makes the binding read the
            // getter again, which rebuilds the list under the new preference.
            _ActivityTypeOptions = null;
            OnPropertyChanged("ActivityTypeOptions");

            // If the stored default is no longer a task type, the first entry of the rebuilt list
            // becomes the new default.
            if(!ActivityTypeHelper.IsTask(Prefs.Tasks.DefaultActivityType))
            {
                Prefs.Tasks.DefaultActivityType = ActivityTypeOptions[0].Value;
            }
        }

        private void OnRolloverChanged()
        {
            Log.d(TAG, "OnRolloverChanged()");

            // App.StartRolloverTimer is called whenever the auto rollover, call rollover or
            // new-day time preference changes.
            App.StartRolloverTimer();
        }

        #endregion
    }
}
