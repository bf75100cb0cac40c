/*
 * Provides a settings page, which can also open as its own dialog, that lists users in an editable
 * grid. Beside each user it shows counts of the contacts, events, tasks, memos, histories,
 * expenses and deals that user owns, and it lets the operator add, delete, rename and re-level
 * users, move their records to another user, and reset passwords. Refresh loads the users table on
 * a worker thread and inserts an extra "Unassigned" row with ID 0 at the top. It then fills the
 * count columns and hands the table to Records on the UI scheduler, after which it updates the
 * user-count text and checks that some user holds Master level. Grid edits go back to the database
 * through the table's ColumnChanging and RowChanged handlers. Deletes and reassignments check the
 * current user's level, ask for confirmation and reload the page afterwards, and the page also
 * reloads whenever the monitored "users" table changes.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Pages.UserPages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for UserManagementPage.xaml
    /// </summary>
    public partial class UserManagementPage : BaseSettingsPage
    {
        private const String TAG = "UserManagementPage";

        /// <summary>
        /// This one URI is returned as the page's SelfUri and is also what ShowAsDialog navigates
        /// its DialogWindow to.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/UserManagementPage.xaml", UriKind.Relative);

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        private DataTable _Records;
        /// <summary>
        /// The setter raises PropertyChanged, so the grid binding picks up each new table that
        /// Refresh assigns.
        /// </summary>
        public DataTable Records { get { return _Records; } set { _Records = value; OnPropertyChanged("Records"); } }

        /// <summary>
        /// Runs the same delete flow as the Delete button, so both paths go through the same
        /// permission checks and confirmations.
        /// </summary>
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Builds a new list on every read from the grid's current selection, taking each row's
        /// "_id" cast to long; with nothing selected the list is empty, not null.
        /// </summary>
        private List<long> SelectedRecordIDs
        {
            get
            {
                List<long> selectedRecordIDs = new List<long>();

                foreach (DataRowView dataRowView in this.DataGridControl.SelectedItems)
                {
                    selectedRecordIDs.Add((long)dataRowView.Row["_id"]);
                }

                return selectedRecordIDs;
            }
        }

        /// <summary>
        /// Gives the "_id" of the first selected row, or 0 when nothing is selected. 0 is also the
        /// ID of the "Unassigned" row, so callers treat 0 as "no real user".
        /// </summary>
        private long SelectedRecordID
        {
            get
            {
                long lSelectedRecordID = 0;

                // The Count check guards the SelectedItems[0] access; the "as" cast leaves row
                // null if the item is not a DataRowView.
                if (this.DataGridControl.SelectedItems != null && this.DataGridControl.SelectedItems.Count > 0)
                {
                    DataRow row = (this.DataGridControl.SelectedItems[0] as DataRowView)?.Row;
                    if (row != null)
                    {
                        lSelectedRecordID = (long)row["_id"];
                    }
                }

                return lSelectedRecordID;
            }
        }

        protected override TopBarControl TopBarControl { get { return null; } }
        protected override String PageDisplayName { get { return App.GetString("UserManagement"); } }
        /// <summary>
        /// Both sides are positive, so ShowAsDialog picks SizeToContent.Manual for this size.
        /// </summary>
        public static Size DefaultSize { get { return new Size(800, 400); } }

        private string _UserCountDisplay;
        public string UserCountDisplay { get { return _UserCountDisplay; } set { _UserCountDisplay = value; OnPropertyChanged("UserCountDisplay"); } }

        private List<BaseOption<long>> _UserLevels;
        /// <summary>
        /// Built on first read and then kept for the life of the page instance, so the localized
        /// names are looked up once per page.
        /// </summary>
        public List<BaseOption<long>> UserLevels
        {
            get
            {
                if (this._UserLevels == null)
                {
                    this._UserLevels = GetUserLevels();
                }

                return this._UserLevels;
            }
        }

        /// <summary>
        /// Returns a fresh list on each call, with four options in the order Master, Full, Limited,
        /// ReadOnly, each pairing a localized name with the enum value as a long. ShowCreateUser
        /// depends on getting its own copy, because it removes entries from the list.
        /// </summary>
        protected static List<BaseOption<long>> GetUserLevels()
        {
            List<BaseOption<long>> userLevels = new List<BaseOption<long>>();
            userLevels.Add(new BaseOption<long>(App.GetString("UserLevelMaster"), (long)Database.Users.UserLevel.Master));
            userLevels.Add(new BaseOption<long>(App.GetString("UserLevelFull"), (long)Database.Users.UserLevel.Full));
            userLevels.Add(new BaseOption<long>(App.GetString("UserLevelLimited"), (long)Database.Users.UserLevel.Limited));
            userLevels.Add(new BaseOption<long>(App.GetString("UserLevelReadOnly"), (long)Database.Users.UserLevel.ReadOnly));
            return userLevels;
        }

        public UserManagementPage()
        {
            InitializeComponent();
            // Lets the XAML bind straight to this page's properties such as Records,
            // UserCountDisplay, UserLevels and DeleteCommand.
            this.DataContext = this;

            this.DeleteCommand = new FunctionCommand(() => OnDeleteSelection());

            // Ties this page to the "users" table, so changes there come back through
            // MonitorForDBCallback, which calls Refresh.
            AddDBTableMonitor("users");
        }

        /// <summary>
        /// Runs on the worker thread started by Refresh. It queries five user columns, adds the
        /// synthetic row, then adds and fills the count columns. The change handlers are attached
        /// only at the end, so the inserted row and the filled counts never reach the
        /// database-writing handlers.
        /// </summary>
        private DataTable LoadRecords()
        {
            List<string> columnNames = new List<string>();
            columnNames.Add("_id");
            columnNames.Add(PARAMETER_NAME);
            columnNames.Add("createDate");
            columnNames.Add("userLevel");
            columnNames.Add("lastPing");

            DataTable records = App.DB.Users.GetRecords(columnNames.ToArray());

            // The extra row is added only when the query returned a table with columns; a null
            // table goes on to the helpers, which return early on null.
            if (records != null && records.Columns.Count > 0)
            {
                DataRow row = records.NewRow();
                row[PARAMETER_NAME] = App.GetString("Unassigned");
                // ID 0 marks this row as not a real user. BeginningEdit blocks editing it,
                // RowChanged skips it, and the delete methods ignore IDs at or below 0.
                row["_id"] = 0;
                records.Rows.InsertAt(row, 0);
            }

            // The columns must exist before FillRecordCounts writes to them. FillRecordCounts adds
            // them again itself, which does nothing here because each add first checks Contains.
            AddRecordCountFields(records);
            FillRecordCounts(records);

            if (records != null)
            {
                records.RowChanged += Records_RowChanged;
                records.ColumnChanging += Records_ColumnChanging;
            }

            return records;
        }

        /// <summary>
        /// Vetoes level changes made in the grid. It fires before the value is stored and can
        /// replace the proposed value.
        /// </summary>
        private void Records_ColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Column.ColumnName.Equals("userLevel"))
            {
                Database.Users.UserLevel assignUserLevel = (Database.Users.UserLevel)Enum.ToObject(typeof(Database.Users.UserLevel), e.ProposedValue);
                // In this comparison a smaller number means more rights, so the logged-in user may
                // only assign levels numerically equal to or above their own. Example: with a
                // current level of 1, a proposed 0 is refused and a proposed 2 is accepted.
                if ((int)assignUserLevel < (int)App.CurrentUserLevel)
                {
                    // Putting the row's current value back as the proposed value turns the edit
                    // into no change, instead of throwing to cancel it.
                    e.ProposedValue = e.Row[e.Column];
                    Log.d(TAG, "Records_ColumnChanging(" + e.Column.ColumnName + ") Rejected, Logged in User Level (" + App.CurrentUserLevel.ToString() + ") < Desired User Level (" + assignUserLevel.ToString() + ")");
                }
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            Refresh();
        }

        /// <summary>
        /// Needs to be called on the UI thread, since the continuation is scheduled on
        /// TaskSchedulerUI. Several methods call it after their own writes, and it is also called
        /// from OnLoaded and from the table monitor.
        /// </summary>
        protected void Refresh()
        {
            Task.Run(() =>
            {
                DataTable records = LoadRecords();
                // Rows whose name is null or empty set off a single cleanup and reload. The reload
                // is not checked again, so a name that is null rather than "" can be reported
                // again on the next Refresh.
                if (HasBlankUserNames(records))
                {
                    DeleteBlankUserNames();
                    records = LoadRecords();
                }
                return (records);
            })
            .ContinueWith(T =>
            {
                // Reading Result rethrows any exception from the worker, wrapped in an
                // AggregateException, here on the UI thread. The Records assignment comes before
                // VerifyUserWithMasterPermission because that method scans Records.
                this.Records = T.Result;
                UpdateUserCountDisplay();
                VerifyUserWithMasterPermission();
                return;
            }, this.TaskSchedulerUI);
        }

        private void ButtonAddUser_Click(object sender, RoutedEventArgs e)
        {
            UserManagementPage.ShowCreateUser(this.ParentWindow);
            // The flag is set only after the modal create dialog has closed, so it applies to the
            // next monitor callback that follows the insert.
            DBMonitorRefreshNextImmediately = true;
        }

        private void ButtonDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            OnDeleteSelection();
        }

        private void ButtonReassignRecords_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonReassignRecords_Click()");
            // Works on the first selected row only; when nothing is selected the ID is 0.
            ReassignRecords(SelectedRecordID);

        }

        /// <summary>
        /// Cancelling here keeps the "Unassigned" row (ID 0) read-only in the grid. Other rows can
        /// still be edited and are written back by Records_RowChanged.
        /// </summary>
        private void DataGridControl_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DataRow row = (e.Row.Item as DataRowView)?.Row;
            if (row != null)
            {
                long id = (long)row["_id"];
                if (id == 0)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Blank or whitespace names count as "not a user". Other names are looked up with LIKE, so
        /// a match follows the database's LIKE rules rather than exact equality.
        /// </summary>
        private static bool IsUser(string sUsername)
        {
            if (String.IsNullOrWhiteSpace(sUsername))
            {
                return (false);
            }

            bool isUser = false;

            // The query result is disposed when the block ends; only its row count is used.
            using (DataTable records = App.DB.Users.GetRecords("name LIKE ?", new string[] { sUsername }))
            {
                if (records != null && records.Rows.Count > 0)
                {
                    isUser = true;
                }
            }

            return (isUser);
        }

        /// <summary>
        /// Gives the new user the caller's own level, except that a Master caller creates a Full
        /// user.
        /// </summary>
        private static void CreateUser(string sUsername)
        {
            Database.Users.UserLevel userLevel = App.CurrentUserLevel;
            if (userLevel == Database.Users.UserLevel.Master)
            {
                userLevel = Database.Users.UserLevel.Full;
            }
            CreateUser(sUsername, userLevel);
        }

        /// <summary>
        /// Checks in this order: the caller's permission, a non-blank name, then the registered
        /// user cap. Example: with Registration.UserCount of 5 and 5 rows already stored, the user
        /// is refused with "CannotMakeNewUsers".
        /// </summary>
        private static void CreateUser(string sUsername, Database.Users.UserLevel userLevel)
        {
            if (App.IsUserReadOnly || App.IsUserLimited)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            if (String.IsNullOrWhiteSpace(sUsername))
            {
                return;
            }

            if (App.DB.Users.GetRecordCount() >= (int)Registration.UserCount)
            {
                DialogPrompt.Show(App.GetString("CannotMakeNewUsers"), DialogPrompt.PromptType.OK);
                return;
            }

            // The level is stored as a nullable long, going through int first because the enum
            // value is cast to int.
            long? lUserLevel = (long)(int)userLevel;

            Dictionary<string, object> propertyData = new Dictionary<string, object>();

            DateTime dtNow = DateTime.UtcNow;

            // The name is stored trimmed, but IsUser runs on the untrimmed input, so the existence
            // check and the stored name can differ by leading or trailing spaces.
            propertyData[PARAMETER_NAME] = sUsername.Trim();
            propertyData["userLevel"] = lUserLevel;
            // The same UTC moment is used for both the modified and the created timestamps.
            propertyData["modifiedHH"] = BaseTable.ToDateTime(dtNow);
            propertyData["createDate"] = BaseTable.ToDateTime(dtNow);

            // just for metrics, nothing major
            long id = App.DB.Users.AddRecord(propertyData);
            ChangeLog.Add(BaseTable.RecordType.User, id);
        }

        /// <summary>
        /// Adds the seven long count columns the grid shows. Each is added only if missing, so
        /// calling it again on the same table does nothing.
        /// </summary>
        private void AddRecordCountFields(DataTable records)
        {
            if (records == null)
            {
                return;
            }

            if (!records.Columns.Contains("contactCount"))
            {
                records.Columns.Add(new DataColumn("contactCount", typeof(long)));
            }

            if (!records.Columns.Contains("eventCount"))
            {
                records.Columns.Add(new DataColumn("eventCount", typeof(long)));
            }

            if (!records.Columns.Contains("taskCount"))
            {
                records.Columns.Add(new DataColumn("taskCount", typeof(long)));
            }

            if (!records.Columns.Contains("memoCount"))
            {
                records.Columns.Add(new DataColumn("memoCount", typeof(long)));
            }

            if (!records.Columns.Contains("historyCount"))
            {
                records.Columns.Add(new DataColumn("historyCount", typeof(long)));
            }

            if (!records.Columns.Contains("expenseCount"))
            {
                records.Columns.Add(new DataColumn("expenseCount", typeof(long)));
            }

            if (!records.Columns.Contains("dealCount"))
            {
                records.Columns.Add(new DataColumn("dealCount", typeof(long)));
            }
        }

        /// <summary>
        /// Fills the counts only for rows with a non-empty name. The "Unassigned" row has a name,
        /// so its counts are taken with user ID 0; rows with blank names keep DBNull.
        /// </summary>
        private void FillRecordCounts(DataTable records)
        {
            if (records == null)
            {
                return;
            }

            AddRecordCountFields(records);

            long lUserID = 0;

            foreach (DataRow record in records.Rows)
            {
                lUserID = (long)record["_id"];
                // The name is read with "as String", so a DBNull name counts as empty and that row
                // is skipped.
                if (!String.IsNullOrEmpty(record[PARAMETER_NAME] as String))
                {
                    record["contactCount"] = GetContactRecordCount(lUserID);
                    record["eventCount"] = GetEventRecordCount(lUserID);
                    record["taskCount"] = GetTaskRecordCount(lUserID);
                    record["memoCount"] = GetMemoRecordCount(lUserID);
                    record["historyCount"] = GetHistoryRecordCount(lUserID);
                    record["expenseCount"] = GetExpenseRecordCount(lUserID);
                    record["dealCount"] = GetDealRecordCount(lUserID);
                }
            }
        }

        /// <summary>
        /// Each count method first returns 0 when its table reports IsTableVeryLarge, so a large
        /// table shows 0 in the grid rather than being counted.
        /// </summary>
        private long GetContactRecordCount(long lUserID)
        {
            if (App.DB.Contacts.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            // The ref arguments start as null, and AddUserFilterToQuery is expected to fill in
            // both the WHERE text and its parameters. The count calls ToArray on the list it
            // returns.
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Contacts.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// Same pattern as the contact count, applied to the events table.
        /// </summary>
        private long GetEventRecordCount(long lUserID)
        {
            if (App.DB.Events.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Events.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// Same pattern as the contact count, applied to the tasks table.
        /// </summary>
        private long GetTaskRecordCount(long lUserID)
        {
            if (App.DB.Tasks.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Tasks.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// Same pattern as the contact count, applied to the memos table.
        /// </summary>
        private long GetMemoRecordCount(long lUserID)
        {
            if (App.DB.Memos.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Memos.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// Same pattern as the contact count, applied to the histories table.
        /// </summary>
        private long GetHistoryRecordCount(long lUserID)
        {
            if (App.DB.Histories.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Histories.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// Same pattern as the contact count, applied to the expenses table.
        /// </summary>
        private long GetExpenseRecordCount(long lUserID)
        {
            if (App.DB.Expenses.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Expenses.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// Same pattern as the contact count, applied to the deals table.
        /// </summary>
        private long GetDealRecordCount(long lUserID)
        {
            if (App.DB.Deals.IsTableVeryLarge)
            {
                return (0);
            }

            string where = null;
            List<string> whereData = null;
            Database.Users.AddUserFilterToQuery(
                lUserID.ToString(),
                PARAMETER_USER_ID,
                PARAMETER_MULTIUSER_ID,
                null,
                0,
                Prefs.App.MultiUserMultipleOwners,
                ref where,
                ref whereData);

            return (App.DB.Deals.GetRecordCount(where, whereData.ToArray()));
        }

        /// <summary>
        /// The user's name is read again from the database by ID; if no row is found, a null
        /// display string is passed to the message format.
        /// </summary>
        protected virtual String GetDeleteConfirmationMessage(long lID)
        {
            return (App.GetString("DeleteConfirmationRecord", GetRecordDisplayString(lID)));
        }

        /// <summary>
        /// Only the number of selected IDs goes into the message; no names are looked up.
        /// </summary>
        protected virtual String GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return (App.GetString("DeleteConfirmationRecordMultiple", listIDs.Count.ToString()));
        }

        /// <summary>
        /// Returns null when the record is missing or its name column is not a string.
        /// </summary>
        private String GetRecordDisplayString(long lID)
        {
            String sDisplayString = null;

            using (DataTable records = App.DB.Users.GetRecord(lID))
            {
                DataRow record = (records != null && records.Rows.Count > 0 ? records.Rows[0] : null);
                if (record != null)
                {
                    sDisplayString = record[PARAMETER_NAME] as String;
                }
            }

            return (sDisplayString);
        }

        /// <summary>
        /// The flow runs: permission check, collect IDs, level check against each target, a Yes/No
        /// confirmation, then a three-way Delete/Reassign/Cancel prompt. A single ID and several
        /// IDs take separate branches at each step.
        /// </summary>
        protected virtual void OnDeleteSelection()
        {
            if (IsUserReadOnly || IsUserLimited)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            bool bConfirm = false;

            List<long> ids = new List<long>();

            // Each read of SelectedRecordIDs rebuilds the list from the grid selection.
            if (this.SelectedRecordIDs != null && this.SelectedRecordIDs.Count > 0)
            {
                ids.AddRange(this.SelectedRecordIDs);
            }
            else if (this.SelectedRecordID != 0)
            {
                ids.Add(this.SelectedRecordID);
            }

            // Refuses the whole batch if any selected user is more privileged than the current
            // user; an empty list is refused here too.
            if (!CanDeleteUsers(ids))
            {
                Log.d(TAG, "OnDeleteSelection() Ignoring, one or more users has higher permissions");
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            if (ids.Count > 1)
            {
                if (DialogPrompt.Show(GetDeleteConfirmationMultipleMessage(ids), App.GetString("AppName"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                {
                    bConfirm = true;
                }
            }
            else if (ids.Count > 0)
            {
                if (DialogPrompt.Show(GetDeleteConfirmationMessage(ids[0]), App.GetString("AppName"), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
                {
                    bConfirm = true;
                }
            }

            if (bConfirm)
            {
                DialogPrompt.PromptResult result = DialogPrompt.Show(new DialogPrompt.ShowParameters()
                {
                    Title = App.GetString("AppName"),
                    Message = App.GetString("DeleteOrReassignRecords"),
                    CustomButtonText1 = App.GetString("Delete"),
                    CustomButtonText2 = App.GetString("Reassign"),
                    CustomButtonText3 = App.GetString("Cancel"),
                    Prompt = DialogPrompt.PromptType.Custom,
                    ParentWindow = this.ParentWindow
                });
                // Delete removes the user rows first and then asks the database to delete the
                // records those users owned.
                if (result == DialogPrompt.PromptResult.CustomButton1)
                {
                    if (ids.Count > 1)
                    {
                        // Removes the user rows in one transaction, then deletes each user's owned
                        // records one ID at a time.
                        OnDeleteRecords(ids);

                        foreach (long id in ids)
                        {
                            App.DB.DeleteRecordsForUser(id);
                        }
                    }
                    else if (ids.Count > 0)
                    {
                        OnDeleteRecord(ids[0]);
                        App.DB.DeleteRecordsForUser(ids[0]);
                    }
                }
                else if (result == DialogPrompt.PromptResult.CustomButton2)
                {
                    if (ids.Count > 1)
                    {
                        // Reassignment has to finish before the users are removed. ReassignRecords
                        // only returns after its modal progress box has closed, and that box
                        // closes once the background work is done.
                        ReassignRecords(ids);
                        OnDeleteRecords(ids);
                    }
                    else if (ids.Count > 0)
                    {
                        ReassignRecords(ids[0]);
                        OnDeleteRecord(ids[0]);
                    }
                }
                //else do nothing
            }
        }

        /// <summary>
        /// IDs at or below 0 are ignored, which protects the "Unassigned" row. Each successful
        /// delete reloads the page and logs a change entry.
        /// </summary>
        private void OnDeleteRecord(long lID)
        {
            if (lID <= 0)
            {
                return;
            }

            if (IsUserReadOnly || IsUserLimited)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            App.DB.Users.DeleteRecord(lID);
            this.Refresh();

            // just for metrics, nothing major
            ChangeLog.Delete(BaseTable.RecordType.User, lID);
        }

        /// <summary>
        /// The deletes run inside one transaction, skip IDs at or below 0, and are followed by a
        /// single Refresh rather than one per user.
        /// </summary>
        private void OnDeleteRecords(List<long> listIDs)
        {
            if (IsUserReadOnly || IsUserLimited)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            App.DB.BeginTransaction();
            foreach (long id in listIDs)
            {
                if (id > 0)
                {
                    App.DB.Users.DeleteRecord(id);
                }
            }

            App.DB.CommitTransaction();
            this.Refresh();
        }

        /// <summary>
        /// Wraps a single ID in a list so that both overloads share one path.
        /// </summary>
        private void ReassignRecords(long lSourceUserID)
        {
            List<long> sourceIDs = new List<long>();
            sourceIDs.Add(lSourceUserID);
            ReassignRecords(sourceIDs);
        }

        /// <summary>
        /// Shows the reassign dialog, which returns the target user and one flag for each record
        /// kind, then moves the chosen kinds from every source user to that target.
        /// </summary>
        private void ReassignRecords(List<long> listSourceUserIDs)
        {
            if (IsUserReadOnly || IsUserLimited)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            // With several sources, -1 is passed to the dialog instead of a single source ID.
            // listSourceUserIDs[0] needs a non-empty list.
            long lSourceUserID = (listSourceUserIDs.Count > 1 ? -1 : listSourceUserIDs[0]);
            long lTargetUserID = 0;
            bool bContacts = false;
            bool bEvents = false;
            bool bTasks = false;
            bool bMemos = false;
            bool bHistories = false;
            bool bExpenses = false;
            bool bDeals = false;
            if (UserReassignPage.ShowAsDialog(this.ParentWindow, lSourceUserID, out lTargetUserID, out bContacts, out bEvents, out bTasks, out bMemos, out bHistories, out bExpenses, out bDeals))
            {
                // A target that is also one of the sources is refused, and the refusal is only
                // logged.
                if (!listSourceUserIDs.Contains(lTargetUserID))
                {
                    //show long op
                    DialogDelayBox delayBox = new DialogDelayBox("ReassigningRecords", this.ParentWindow);

                    // The moves run on a worker thread one source at a time. The continuation on
                    // the UI scheduler closes the progress box and reloads the page.
                    Task.Run(() =>
                    {
                        foreach (long sourceUserId in listSourceUserIDs)
                        {
                            App.DB.ReassignRecords(sourceUserId, lTargetUserID, bContacts, bEvents, bTasks, bMemos, bHistories, bExpenses, bDeals);
                        }
                    })
                        .ContinueWith((T) =>
                        {
                            // close the box after finished
                            delayBox.Close();
                            Refresh();
                        }, this.TaskSchedulerUI);
                    // ShowDialog blocks this method, while the UI thread keeps processing, until
                    // the continuation above closes the box, so callers resume only after the
                    // reassignment has finished.
                    delayBox.ShowDialog();
                }
                else
                {
                    Log.d(TAG, "ReassignRecords() Cannot reassign records to same owner");
                }
            }
        }

        private void UpdateUserCountDisplay()
        {
            // The count comes from the database table, so the synthetic "Unassigned" row in
            // Records is not included.
            int userCount = (int)App.DB.Users.GetRecordCount();
            this.UserCountDisplay = App.GetString("UserCountDisplay", userCount.ToString(), Registration.UserCount.ToString());
        }

        /// <summary>
        /// Opens the page in its own modal DialogWindow and marks the page parameters as a dialog.
        /// </summary>
        public static void ShowAsDialog(Window owner)
        {
            Log.d(TAG, "ShowAsDialog()");

            Size size = DefaultSize;
            // Picks the sizing mode from whichever dimensions are positive. With 800x400 both are
            // positive, so Manual is chosen; a width of 0 would give Height, a height of 0 would
            // give Width, and both at 0 would give WidthAndHeight.
            SizeToContent sizeToContent = (size.Width > 0 && size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;

            PageParameters parameters = new PageParameters();
            String sDetailsNavUri = NAVIGATE_URI.ToString();
            parameters[PARAMETER_IS_DIALOG] = 1L;

            DialogWindow popup = new DialogWindow(
                NAVIGATE_URI,
                App.GetString("UserManagement"),
                parameters,
                sizeToContent,
                size,
                sDetailsNavUri);

            // With no owner given, the main window is used as owner, but only if it exists and is
            // not the popup itself.
            if (owner != null)
            {
                popup.Owner = owner;
            }
            else if (App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow != popup)
            {
                popup.Owner = App.CurrentApp.MainWindow;
            }
            popup.CenterWindowIfNearEdge = true;
            popup.ShowInTaskbar = true;
            popup.HideTitleBarOnDeactivate = false;
            popup.BottomBar = DialogWindow.BottomBarMode.OK;
            popup.CloseOnEscape = true;
            popup.ShowDialog();
        }

        /// <summary>
        /// Writes grid edits back to the database. Only the name and level columns are sent, and
        /// only those IsColumnChanged reports as changed, along with a fresh modified time.
        /// </summary>
        private void Records_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            Log.d(TAG, "Records_RowChanged()");

            Dictionary<string, object> propertyData = new Dictionary<string, object>();

            DataRow record = e.Row;
            if (record != null)
            {
                long lRecordID = (long)record["_id"];

                // The "Unassigned" row (ID 0) has no database record, so its changes are never
                // written.
                if (lRecordID > 0)
                {
                    if (record.IsColumnChanged(PARAMETER_NAME))
                    {
                        propertyData[PARAMETER_NAME] = record[PARAMETER_NAME];
                    }

                    if (record.IsColumnChanged("userLevel"))
                    {
                        propertyData["userLevel"] = record["userLevel"];
                    }

                    // Nothing is written when neither tracked column changed, so edits to other
                    // columns never reach the database from here.
                    if (propertyData.Count > 0)
                    {
                        propertyData["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now);
                        App.DB.Users.UpdateRecord(lRecordID, propertyData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty list, and for a read-only user. Otherwise it is false
        /// as soon as one listed user has a level numerically below, meaning more privileged than,
        /// the current user's.
        /// </summary>
        private bool CanDeleteUsers(List<long> listIds)
        {
            if (listIds == null || listIds.Count == 0)
            {
                return false;
            }

            if (this.IsUserReadOnly)
            {
                return false;
            }

            bool bCanDelete = true;
            foreach (long id in listIds)
            {
                // Looks each ID up in the loaded Records table, not the database. IDs that are not
                // in the table are skipped and do not block the delete.
                DataRow[] filteredRows = Records.Select("_id=" + id);
                if (filteredRows != null && filteredRows.Length > 0)
                {
                    Database.Users.UserLevel level = (Database.Users.UserLevel)Enum.ToObject(typeof(Database.Users.UserLevel), filteredRows[0]["userLevel"]);
                    if (level < App.CurrentUserLevel)
                    {
                        Log.d(TAG, "CanDeleteUsers() returning false due to lower user level for user: " + filteredRows[0][PARAMETER_NAME]?.ToString());
                        bCanDelete = false;
                        break;
                    }
                }
            }

            return bCanDelete;
        }

        /// <summary>
        /// Called when a monitored table changes. The base handling runs first, then the page
        /// reloads.
        /// </summary>
        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);

            Refresh();
        }

        /// <summary>
        /// Requires a real selected user (not 0) and a Master caller, then sets or clears that
        /// user's password.
        /// </summary>
        private void ButtonChangePassword_Click(object sender, RoutedEventArgs e)
        {
            long selectedId = SelectedRecordID;

            if (selectedId == 0)
            {
                return;
            }

            if (!IsUserMaster)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "ButtonChangePassword_Click()");

            // reset password
            DialogPasswordSet.DialogPasswordSetResult showResult = DialogPasswordSet.ShowPrompt(App.CurrentApp?.MainWindow);
            if (showResult != null && showResult.Result)
            {
                string password = showResult.Password;

                Dictionary<string, object> propertyData = new Dictionary<string, object>();

                // switched to a UTC date
                DateTime dtNow = DateTime.UtcNow;

                // A non-blank password is stored as a hash with a freshly generated salt. A blank
                // one clears both the salt and the password.
                if (!String.IsNullOrWhiteSpace(password))
                {
                    int salt = Database.Database.GenerateSalt();
                    propertyData["salt"] = (long)salt;
                    propertyData["password"] = Database.Database.HashPassword(password, salt);
                }
                else
                {
                    propertyData["salt"] = 0;
                    propertyData["password"] = "";
                }

                propertyData["modifiedHH"] = BaseTable.ToDateTime(dtNow);

                App.DB.Users.UpdateRecord(selectedId, propertyData);

                DialogPrompt.Show(App.GetString("PasswordSet"), DialogPrompt.PromptType.OK);
            }
        }

        /// <summary>
        /// Makes sure at least one named user holds Master level, promoting the current user if
        /// none does. It returns early when there are no rows, when no user is logged in (ID 0),
        /// when the current user is already Master, or when the current level is numerically above
        /// Full.
        /// </summary>
        private void VerifyUserWithMasterPermission()
        {
            if (Records == null || Records.Rows.Count == 0)
            {
                return;
            }

            if (App.CurrentUserID == 0)
            {
                return;
            }

            if (App.IsUserMaster)
            {
                return;
            }

            if ((int)App.CurrentUserLevel > (int)Database.Users.UserLevel.Full)
            {
                return;
            }

            bool foundMasterUser = false;
            foreach (DataRow record in Records.Rows)
            {
                // The type check skips rows whose level is DBNull, such as the "Unassigned" row,
                // before the long-to-enum cast.
                if (record["userLevel"] is long)
                {
                    Database.Users.UserLevel level = (Database.Users.UserLevel)(int)(long)record["userLevel"];
                    string name = record[PARAMETER_NAME] as string;
                    if (level == Database.Users.UserLevel.Master && !String.IsNullOrWhiteSpace(name))
                    {
                        foundMasterUser = true;
                        break;
                    }
                }
            }

            // if 0, set currentUser to have master, and refresh everything
            if (!foundMasterUser)
            {
                Log.d(TAG, "VerifyUserWithMasterPermission() No users with master level permissions, setting current user to master");
                Dictionary<string, object> propertyData = new Dictionary<string, object>();
                propertyData["userLevel"] = (long)Database.Users.UserLevel.Master;
                propertyData["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now);
                // Only a successful update re-reads the current user's permissions and reloads.
                // That reload finds the new Master row, so the promotion is not repeated.
                if (App.DB.Users.UpdateRecord(App.CurrentUserID, propertyData))
                {
                    App.CurrentApp?.VerifyCurrentUserPermissionLevel();
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Returns true on the first row whose name is null or empty; a null or empty table gives
        /// false.
        /// </summary>
        private bool HasBlankUserNames(DataTable records)
        {
            bool bHasBlanks = false;

            if (records != null && records.Rows.Count > 0)
            {
                foreach (DataRow record in records.Rows)
                {
                    String name = record[PARAMETER_NAME] as String;
                    if (String.IsNullOrEmpty(name))
                    {
                        bHasBlanks = true;
                        break;
                    }
                }
            }

            return (bHasBlanks);
        }

        private void DeleteBlankUserNames()
        {
            // Deletes only rows whose name equals the empty string; rows with a null name do not
            // match this condition.
            App.DB.Users.DeleteRecords("name=?", new string[] { "" });
        }

        /// <summary>
        /// Asks for a new user's name and, when allowed, a level, then creates the user. It repeats
        /// the permission and user-cap checks up front, so the dialog is not shown when creation
        /// would be refused.
        /// </summary>
        public static void ShowCreateUser(Window parentWindow)
        {
            if (App.IsUserReadOnly || App.IsUserLimited)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }

            Log.d(TAG, "ButtonAddUser_Click()");

            if (App.DB.Users.GetRecordCount() >= (int)Registration.UserCount)
            {
                DialogPrompt.Show(App.GetString("CannotMakeNewUsers"), DialogPrompt.PromptType.OK);
                return;
            }

            // default to same user level as current user, unless master
            // if no users, set master
            Database.Users.UserLevel userLevel = App.CurrentUserLevel;
            // When a Master caller finds no stored users, the one being created is the initial
            // user. The level combo is hidden, and initialUserLevel stays Master.
            bool bAllowAssignUserLevel = true;
            bool bIsInitialUser = false;
            if (userLevel == Database.Users.UserLevel.Master)
            {
                //change it to full
                //if no users, it will change UI
                if (App.DB.Users.GetRecordCount() > 0)
                {
                    userLevel = Database.Users.UserLevel.Full;
                }
                else
                {
                    bAllowAssignUserLevel = false;
                    bIsInitialUser = true;
                }
            }

            // keep reference for use later
            Database.Users.UserLevel initialUserLevel = userLevel;

            // ensure user can select permissions for any user type above them (but never above the max)
            List<BaseOption<long>> userLevels = GetUserLevels();
            BaseOption<long> selectedOption = null;
            for (int i = userLevels.Count - 1; i >= 0; i--)
            {
                if (userLevels[i].Value < (int)App.CurrentUserLevel)
                {
                    userLevels.RemoveAt(i);
                }

                if (userLevels[i].Value == (int)userLevel)
                {
                    selectedOption = userLevels[i];
                }
            }

            // show dialog for new user name
            DialogTextInput.DialogTextInputParameters parameters = new DialogTextInput.DialogTextInputParameters();
            parameters.Owner = parentWindow;
            parameters.Message = App.GetString("Name");
            if (bAllowAssignUserLevel)
            {
                parameters.ComboBelowDescription = App.GetString("UserLevel");
                parameters.ComboBelowOptions = userLevels;
                parameters.ComboBelowOptionSelected = selectedOption;
            }
            // The combo settings are passed only when bAllowAssignUserLevel is true; otherwise the
            // dialog shows just the name prompt.
            DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(parameters);

            // A cancelled dialog, or one that returns a blank name, creates nothing.
            if (result != null && result.Result && !String.IsNullOrWhiteSpace(result.Data))
            {
                if (!IsUser(result.Data))
                {
                    // do not create/manage password when creating a user, that is done after
                    Database.Users.UserLevel userLevelToAssign = initialUserLevel;
                    // When the dialog returns no selected level, the default worked out above is
                    // used, which is Master for the initial user.
                    if (result.OptionBelowSelected != null)
                    {
                        userLevelToAssign = (Database.Users.UserLevel)(int)((BaseOption<long>)result.OptionBelowSelected).Value;
                    }

                    CreateUser(result.Data, userLevelToAssign);

                    // maintain to set as current user below
                    if (bIsInitialUser)
                    {
                        // Only the initial user's name is stored in App.LastUserName; it is stored
                        // even when CreateUser refused the insert.
                        App.LastUserName = result.Data;
                    }
                }
                else
                {
                    DialogPrompt.Show(App.GetString("UserAlreadyExists"), DialogPrompt.PromptType.OK);
                }
            }
        }
    }
}
