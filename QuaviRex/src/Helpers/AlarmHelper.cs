/*
 * Turns alarm records in App.DB.Alarms into one-shot timers and, when a timer fires, shows every
 * overdue alarm either in a single list window or in one detail window per alarm.
 * ScheduleNotifications runs the database work on a thread pool thread while holding a lock on the
 * Timers list; it clears the old timers, adds a timer for each alarm due within the next seven
 * days, and then refreshes any open list window on the UI scheduler. Timer callbacks and window
 * work are marshalled to the TaskScheduler captured in the constructor, so the helper must be
 * built on the UI thread. While scheduling, the code records the newest modification time among
 * the scheduled alarms; CheckIfAlarmsChangedByAnotherUser compares it with the table and
 * reschedules when the table is newer.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;

using QuaviRex.Dialogs;
using QuaviRex.Pages;
using QuaviRex.Pages.TaskPages;
using QuaviRex.Prefs;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.AlarmPages;
using System.Threading.Tasks;
using static QuaviRex.Database.BaseTable;
using QuaviRex.Database;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Timer-based alarm display built on BaseAlarmScheduler, whose ToDateTime converts between
    /// stored alarm times and DateTime values.
    /// </summary>
    public class AlarmHelper : BaseAlarmScheduler
    {
        const string TAG = "AlarmHelper";
        /// <summary>
        /// Scheduler for the synchronization context that was current in the constructor. The
        /// ContinueWith in ScheduleNotifications and the work in AlarmCallback run on it, so they
        /// can touch WPF windows.
        /// </summary>
        TaskScheduler TaskScheduler;
        /// <summary>
        /// Holds every live alarm timer. The list keeps the timers referenced so ClearTimers can
        /// dispose them. Access from ScheduleNotifications and Add is guarded by lock(Timers).
        /// </summary>
        List<System.Threading.Timer> Timers = new List<System.Threading.Timer>();
        DialogWindow DialogAlarmWindow;  // Alarm list
        /// <summary>
        /// Open per-alarm windows. Each window removes itself from this list when it closes;
        /// GetDetailedWindowForID searches the list to avoid showing an alarm twice.
        /// </summary>
        List<DialogWindow> DialogAlarmWindowsDetailed = new List<DialogWindow>(); //  Detailed for each alarm!
        Prefs.Prefs Prefs { get { return App.Prefs; } }
        /// <summary>
        /// The largest modified time (or the column 17 fallback) among the alarm rows that got
        /// timers. It is compared against LatestAlarmModified.
        /// </summary>
        DateTime LatestScheduledAlarmModifiedTime = DateTime.MinValue;  // When we last scheduled timers, for detecting when other users made changes in Admin mode

        public AlarmHelper()
        {
            // FromCurrentSynchronizationContext throws when there is no current synchronization
            // context, so this must run on the UI thread.
            TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        // Windows universal timer only accepts 32 bit int so, 2,147,483,647 milliseconds or about 24.8 days, -1 = infinite

        public void ScheduleNotifications(bool bRebuild)
        {
            // Schedules at once, with no delay.
            ScheduleNotifications(bRebuild, 0);
        }
        /// <summary>
        /// Returns without any work when App.IsLibrary and App.IsDPCExeRunning are both true.
        /// Otherwise it returns at once and schedules in the background: it sleeps for
        /// iWaitMilliseconds when that is positive, rebuilds the timers, and then refreshes the
        /// alarm list window on the UI scheduler.
        /// </summary>
        public void ScheduleNotifications(bool bRebuild, int iWaitMilliseconds)
        {
            if(App.IsLibrary && App.IsDPCExeRunning)
            {
                Log.d(TAG, "ScheduleNotifications() Skipped, this is Outlook Addin and main DPC instance also running");
                return;
            }
            Task.Run(() =>
                {
                    if (iWaitMilliseconds > 0)
                    {
                        System.Threading.Thread.Sleep(iWaitMilliseconds);
                    }
                    // Serializes overlapping calls, so the ClearTimers-and-Add pass of one call
                    // finishes before the next call starts. Add takes the same lock again on this
                    // thread, which is allowed because Monitor locks are reentrant.
                    lock (Timers)
                    {
                        ScheduleNotificationsThread(bRebuild);
                    }
                }).ContinueWith(
                    delegate (Task T)
                    {
                        // This continuation runs on the captured UI scheduler whether or not the
                        // scheduling task succeeded.
                        Window window = FindExistingAlarmWindow();
                        if (window != null)
                        {
                            RefreshAlarmWindow(window);
                        }
                        Log.d(TAG, "ScheduleNotifications() Complete");
                    }, TaskScheduler);
        }

        /// <summary>
        /// Must be called while holding lock(Timers). It returns without touching the timers when
        /// the database is closed or no one is logged in. Timers are cleared before the RingAlarms
        /// check, so turning ringing off cancels every pending timer. If bRebuild is true, the
        /// alarm records are regenerated first for a window from 7 days in the past to 1 year
        /// ahead.
        /// </summary>
        void ScheduleNotificationsThread(bool bRebuild)
        {
            if (App.DB == null || !App.DB.IsOpen)
                return;
            if (!App.IsLoggedIn)
                return;
            
            // Clear all existing alarms
            ClearTimers();

            if (!App.Prefs.Alarms.RingAlarms)
                return;

            try
            {
                Log.d(TAG, "ScheduleNotificationsThread() START");

                if (bRebuild)
                {
                    DateTime dtNow = DateTime.Now;
                    App.DB.Alarms.BuildAlarms(dtNow.AddDays(-7), dtNow.AddYears(1), App.DB.InternalEvents, App.DB.Tasks);
                }

                string sSelection = null;
                List<string> lsSelectionArgs = null;
                if (Product.IsMultiUserSupported && App.Prefs.App.MultiUserEnabled)
                {
                    // Builds the user list "0;<id>", for example "0;42" when CurrentUserID is 42.
                    // AddUserFilterToQuery appends the user filter to the selection and its
                    // arguments.
                    string sUserList = "0" + ";" + App.CurrentUserID.ToString();
                    Users.AddUserFilterToQuery(sUserList, "userID", "multiUserID", "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref lsSelectionArgs);
                }

                // Filter out alarms that are too far in the future (causes overflow on multiple alarms added and instant fire)
                DateTime latestScheduledAlarmTime = DateTime.MinValue;
                // Rows later than now plus 7 days get no timer, which keeps every delay well below
                // the Int32 millisecond limit checked in Add.
                DateTime latestFutureTime = DateTime.Now.AddDays(7);

                using (DataTable tableAlarms = App.DB.Alarms.GetRecords(sSelection, lsSelectionArgs != null ? lsSelectionArgs.ToArray() : null, "alarmTime ASC"))
                {
                    if (tableAlarms != null && tableAlarms.Rows.Count > 0)
                    {
                        foreach (DataRow row in tableAlarms.Rows)
                        {
                            // Reads the row by position: column 3 is converted to the alarm time,
                            // column 2 supplies the subject passed to Add, and column 5 (or column
                            // 17 when column 5 is zero) gives the modification time. Past alarms
                            // pass this check and fire after 5 seconds.
                            latestScheduledAlarmTime = ToDateTime((long)row[3]);
                            if (latestScheduledAlarmTime <= latestFutureTime)
                            {
                                Add(latestScheduledAlarmTime, row[2] as string);

                                // Log which alarms we rang so we can detect when users have changed alarms when Admin mode is on
                                long modifiedLong = (long)row[5];
                                if (modifiedLong == 0)
                                {
                                        modifiedLong = modifiedLong = (long)row[17];
                                }
                                DateTime modifiedDateTime = ToDateTime(modifiedLong);
                                if (modifiedDateTime > LatestScheduledAlarmModifiedTime)
                                    LatestScheduledAlarmModifiedTime = modifiedDateTime;
                            }
                        }
                    }
                }

                Log.d(TAG, "ScheduleNotificationsThread() END");
            }
            catch (Exception e)
            {
                // Any failure is only logged. Timers already added stay scheduled.
                Log.d(TAG, "ScheduleNotificationsThread()", e);
            }
        }

        // Reject times over ~24 days
        public void Add(DateTime dtAlarm, string sSubject)
        {
            // Converts the alarm time to local time and creates a one-shot timer (period -1). A
            // future alarm fires after the remaining milliseconds; for example, 3 days ahead is
            // 259,200,000 ms. A delay of 2,147,483,647 ms or more gets no timer at all, and a past
            // alarm fires after 5 seconds.
            DateTime dtNow = DateTime.Now;

            System.Threading.Timer timer = null;

            dtAlarm = dtAlarm.ToLocalTime();

            Log.d(TAG, "Add(" + DateTimeFormatter.DateTimeCL(dtAlarm) + ", " + sSubject + ")");

            if (dtAlarm > dtNow)
            {
                double milliseconds = (dtAlarm - dtNow).TotalMilliseconds;
                if(milliseconds < 2147483647)       // Max supported value
                    timer = new System.Threading.Timer(AlarmCallback, null, (int)milliseconds, -1);
            }
            else
            {
                timer = new System.Threading.Timer(AlarmCallback, null, 5000, -1);       // Past Event, start in 5 seconds
            }
            if (timer != null)
            {
                lock (Timers)
                {
                    Timers.Add(timer);
                }
            }

        }

        /// <summary>
        /// state is not used. Whichever timer fires, the handler counts every alarm whose time is
        /// earlier than the current UTC time and shows all of them. If a deleted or already-shown
        /// alarm leaves no due records, nothing is displayed.
        /// </summary>
        void AlarmCallback(Object state)
        {
            Task.Factory.StartNew(() =>
            {
                if (App.DB == null || App.DB.Alarms == null || !App.DB.IsOpen)
                    return;

                // Strategy for showing alarms, just at any time we are made aware of a alarm we get all the overdue alarms and display that list.
                string sSelection = "alarmTime < ?";
                List<string> lsSelectionArgs = new List<string>();
                lsSelectionArgs.Add(ToDateTime(DateTime.UtcNow, true).ToString());
                if (Product.IsMultiUserSupported && App.Prefs.App.MultiUserEnabled)
                {
                    string sUserList = "0" + ";" + App.CurrentUserID.ToString();
                    Users.AddUserFilterToQuery(sUserList, "userID", "multiUserID", "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref lsSelectionArgs);
                }

                long iAlarmRecords = App.DB.Alarms.GetRecordCount(sSelection, lsSelectionArgs.ToArray());
                if (iAlarmRecords > 0)
                {
                    ShowAlarms();
                }
            }, default, TaskCreationOptions.None, TaskScheduler);
        }

        /// <summary>
        /// Opens the list window or the detail windows according to NotificationStyle; any other
        /// style shows no window. The beep plays whenever AlarmSound is set, whatever the style.
        /// </summary>
        public void ShowAlarms()
        {
            Log.d(TAG, "ShowAlarms()");

            // Detailed or list
            if (App.Prefs.Alarms.NotificationStyle == AlarmPrefs.NotificationStyleOption.List)
                ShowAlarmsList();
            else if (App.Prefs.Alarms.NotificationStyle == AlarmPrefs.NotificationStyleOption.Detailed)
                ShowAlarmsDetailed();

            // Sound
            if (App.Prefs.Alarms.AlarmSound)
                System.Media.SystemSounds.Beep.Play();
        }

        /// <summary>
        /// Does nothing when no one is logged in. If a window hosting AlarmListPage is already
        /// open, it is refreshed and no second window is created. The window is built once and
        /// reused until its Closed handler sets DialogAlarmWindow back to null.
        /// </summary>
        public void ShowAlarmsList()
        {
            if (!App.IsLoggedIn) // Not logged in, do nothing
                return;

            Window window = FindExistingAlarmWindow();
            if (window != null)
            {
                RefreshAlarmWindow(window);
                Log.d(TAG, "ShowAlarms() already open");
                return;
            }

            Log.d(TAG, "ShowAlarmsList()");

            PageParameters showWindowParams = new PageParameters();
            showWindowParams.Add("showTopBar", 0L);
            showWindowParams.Add("floating", 1L);
            showWindowParams.Add("showSidePane", 0L);

            if (DialogAlarmWindow == null)
            {

                DialogAlarmWindow = new DialogWindow(AlarmListPage.NAVIGATE_URI, App.GetString("Alarms"), showWindowParams, SizeToContent.Manual, new Size(400, 300));
                DialogAlarmWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                DialogAlarmWindow.TitleBarMiniMode = false;
                DialogAlarmWindow.CenterWindowIfNearEdge = true;
                DialogAlarmWindow.Background = (System.Windows.Media.SolidColorBrush)App.CurrentApp.FindResource("ListBackgroundColorBrush");
                DialogAlarmWindow.Foreground = (System.Windows.Media.SolidColorBrush)App.CurrentApp.FindResource("ListForegroundColorBrush");
                DialogAlarmWindow.ShowTitleBar = true;
                DialogAlarmWindow.ShowInTaskbar = true;
                DialogAlarmWindow.HideTitleBarOnDeactivate = false;
                DialogAlarmWindow.Topmost = Prefs.Alarms.AlwaysShowAlarmsOnTop;

                // When the main window is visible, the alarm window is owned by it and centred on
                // it. Otherwise it keeps manual placement, and CenterWindowIfNearEdge decides
                // where it appears.
                if (App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow.IsVisible)
                {
                    DialogAlarmWindow.Owner = App.CurrentApp.MainWindow;
                    DialogAlarmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }


                DialogAlarmWindow.Closed += DialogAlarmWindow_Closed;
            }
            DialogAlarmWindow.Show();
        }

        /// <summary>
        /// Opens one window for each due alarm row unless GetDetailedWindowForID already finds a
        /// window for it. Each new window is tracked in DialogAlarmWindowsDetailed until it closes.
        /// </summary>
        void ShowAlarmsDetailed()
        {
            if (!App.IsLoggedIn) // Not logged in, do nothing
                return;

            Log.d(TAG, "ShowAlarmsDetailed()");

            using (DataTable table = DueAlarmRecords)
            {
                if (table != null && table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        long lAlarmID = (long)row["_id"];
                        long lID = (long)row["parentId"];
                        long lID2 = (long)row["parentId2"];

                        if (GetDetailedWindowForID(lAlarmID, lID, lID2) == null)
                        {
                            DialogWindow dialogWindow = CreatedAlarmDetailedWindow(row);
                            if (dialogWindow != null)
                            {
                                DialogAlarmWindowsDetailed.Add(dialogWindow);
                                dialogWindow.Closed += (s, e) => DialogAlarmWindowsDetailed.Remove(dialogWindow);
                                dialogWindow.Show();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Clearing the field makes the next ShowAlarmsList build a new window. Focus returns to
        /// the visible main window.
        /// </summary>
        private void DialogAlarmWindow_Closed(object sender, EventArgs e)
        {
            DialogAlarmWindow = null;
            if (App.CurrentApp.MainWindow != null && App.CurrentApp.MainWindow.IsVisible)
                App.CurrentApp.MainWindow.Focus();
        }

        /// <summary>
        /// Scans all application windows and returns the first DialogWindow whose page is an
        /// AlarmListPage. This also finds list windows not created by this class. Errors are
        /// logged, and the method then returns null.
        /// </summary>
        Window FindExistingAlarmWindow()
        {
            Window window = null;
            
            try
            {
                foreach (Window ww in Application.Current.Windows)
                {
                    if (ww is DialogWindow)
                    {
                        DialogWindow d = (DialogWindow)ww;
                        BasePage page = d.PageDialog;

                        if (page != null && page is AlarmListPage)
                        {
                            window = ww;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.d(TAG, "FindExistingAlarmWindow()", e);
            }
            
            return window;
        }

        /// <summary>
        /// With no window given, searches for one. The page is refreshed only when it is a
        /// BaseListPage; any other window is just logged.
        /// </summary>
        void RefreshAlarmWindow(Window window = null)
        {
            try
            {
                if (window == null)
                {
                    window = FindExistingAlarmWindow();
                }

                if (window is DialogWindow)
                {
                    DialogWindow d = (DialogWindow)window;
                    BasePage page = d.PageDialog;
                    if (page != null && page is BaseListPage)
                    {
                        ((BaseListPage)page).RefreshList();
                    }
                    Log.d(TAG, "RefreshAlarmWindow()");
                }
                else
                {
                    Log.d(TAG, "RefreshAlarmWindow() no window to refresh");
                }
            }
            catch (Exception e)
            {
                Log.d(TAG, "RefreshAlarmWindow()", e);
            }
        }

        /// <summary>
        /// Disposing each timer cancels the callbacks that have not fired yet. Callers hold
        /// lock(Timers).
        /// </summary>
        void ClearTimers()
        {
            foreach (System.Threading.Timer timer in Timers)
            {
                timer.Dispose();
            }
            Timers.Clear();
        }
        void CloseAlarmWindowsDetailed()
        {
            Log.d(TAG, "CloseAlarmWindowsDetailed()");

            // Iterates over a copy, because Close raises Closed, and the handler added in
            // ShowAlarmsDetailed removes the window from this list during the loop.
            foreach (DialogWindow dialogWindow in DialogAlarmWindowsDetailed.ToArray())
            {
                dialogWindow.Close();
            }
            DialogAlarmWindowsDetailed.Clear();
        }

        /// <summary>
        /// Returns false only for a null window; the IDs then stay 0. For each of alarmID, id and
        /// internalid, the page parameters are read first, and the window parameters override them
        /// when they contain the key.
        /// </summary>
        bool GetIDsForDetailedWindow(DialogWindow window, out long lAlarmID, out long lID, out long lID2)
        {
            lAlarmID = 0;
            lID = 0;
            lID2 = 0;
            if (window == null)
            {
                return false;
            }

            BasePage page = window.PageDialog;
            if (page != null)
            {
                lAlarmID = page.Parameters.GetLong("alarmID", 0);
            }
            if(window.Parameters != null)
            {
                if (window.Parameters.Contains("alarmID"))
                    lAlarmID = window.Parameters.GetLong("alarmID", 0);
            }

            if (page != null)
            {
                lID = page.Parameters.GetLong("id", 0);
            }
            if (window.Parameters != null)
            {
                if (window.Parameters.Contains("id"))
                    lID = window.Parameters.GetLong("id", 0);
            }

            if (page != null)
            {
                lID2 = page.Parameters.GetLong("internalid", 0);
            }
            if (window.Parameters != null)
            {
                if (window.Parameters.Contains("internalid"))
                    lID2 = window.Parameters.GetLong("internalid", 0);
            }

            return true;
        }

        /// <summary>
        /// A window matches when its alarm ID is equal, or when lID2 is 0 and the parent id is
        /// equal, or when both parent ids are equal. For example, lID 10 with lID2 0 matches any
        /// window with id 10, whatever its internalid.
        /// </summary>
        DialogWindow GetDetailedWindowForID(long lAlarmID, long lID, long lID2 = 0)
        {
            foreach (DialogWindow w in DialogAlarmWindowsDetailed)
            {
                long lAlarmIDCheck = 0;
                long lIDCheck = 0;
                long lIDCheck2 = 0;

                if (GetIDsForDetailedWindow(w, out lAlarmIDCheck, out lIDCheck, out lIDCheck2))
                {
                    // Calendar has no internalID, 0
                    if (lAlarmIDCheck == lAlarmID)
                        return w;
                    else if (lID2 == 0 && lIDCheck == lID)
                        return w;
                    else if (lID == lIDCheck && lID2 == lIDCheck2)
                        return w;
                }
            }
            return null;
        }

        /// <summary>
        /// Same due-alarm query as AlarmCallback, but it returns the rows. The caller owns and
        /// disposes the DataTable.
        /// </summary>
        DataTable DueAlarmRecords
        {
            get
            {
                string sSelection = "alarmTime < ?";
                List<string> lsSelectionArgs = new List<string>();
                lsSelectionArgs.Add(ToDateTime(DateTime.UtcNow, true).ToString());
                if (Product.IsMultiUserSupported && App.Prefs.App.MultiUserEnabled)
                {
                    string sUserList = "0" + ";" + App.CurrentUserID.ToString();
                    Users.AddUserFilterToQuery(sUserList, "userID", "multiUserID", "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref lsSelectionArgs);
                }

                return App.DB.Alarms.GetRecords(sSelection, lsSelectionArgs.ToArray());
            }
        }

        /// <summary>
        /// Returns the newest change time in the alarm table. The first row ordered by
        /// max(modified, createDate) descending is used, with createDate taken when modified is 0.
        /// An empty table gives DateTime.MinValue.
        /// </summary>
        public DateTime LatestAlarmModified
        {
            get
            {
                DateTime dtLatestModified = DateTime.MinValue;
                using (DataTable table = App.DB.Alarms.GetRecords(new string[] { "modified", "createDate" }, null, null, "max(modified, createDate) DESC", null, 1, 0))
                {
                    if (table != null && table.Rows.Count > 0)
                    {
                        DataRow row = table.Rows[0];
                        long modifiedLong = (long)row[0];
                        if(modifiedLong == 0)
                            modifiedLong = (long)row[1];
                        dtLatestModified = ToDateTime(modifiedLong);
                    }
                }

                return dtLatestModified;
            }
        }

        /// <summary>
        /// Returns null for a null record. The alarmID parameter is stored so
        /// GetIDsForDetailedWindow can match the window later. An event window gets both parent
        /// ids; a task window gets only parentId.
        /// </summary>
        DialogWindow CreatedAlarmDetailedWindow(DataRow record)
        {
            if (record == null)
                return null;

            long lValue = (long)record["_id"];
            long lIDAssociated = (long)record["parentId"];
            long lIDAssociated2 = (long)record["parentId2"];
            RecordType eRecordType = (RecordType)(long)record["recordType"];

            DialogWindow window = null;

            PageParameters parameters = new PageParameters();
            parameters["alarmID"] = lValue;
            switch (eRecordType)
            {
                case RecordType.Event:
                    window = EventViewPage.CreateWindow(lIDAssociated, lIDAssociated2, App.CurrentApp?.MainWindow, parameters);
                    break;
                case RecordType.Task:
                    window = TaskViewPage.CreateWindow(lIDAssociated, App.CurrentApp?.MainWindow, parameters);
                    break;
            }
            window.Topmost = Prefs.Alarms.AlwaysShowAlarmsOnTop;

            return window;
        }

        /// <summary>
        /// Returns true when any alarm record exists for the parent id and record type. alarmTime
        /// is not checked, and with lID2 equal to 0 parentId2 is not filtered.
        /// </summary>
        public bool IsAlarmDue(long lID, RecordType recordType)
        {
            return IsAlarmDue(lID, 0, recordType);
        }

        public bool IsAlarmDue(long lID, long lID2, RecordType recordType)
        {
            bool bResult = false;

            string sSelection = null;
            List<string> lsSelectionArgs = new List<string>();

            sSelection = "parentId=? AND recordType=?";
            lsSelectionArgs.Add(lID.ToString());
            lsSelectionArgs.Add(((long)recordType).ToString());
            if (lID2 != 0)
            {
                sSelection += " AND parentId2=?";
                lsSelectionArgs.Add(lID2.ToString());
            }

            if (App.DB.Alarms.GetRecordCount(sSelection, lsSelectionArgs.ToArray()) > 0)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// When the table holds a change newer than the last scheduled one, timers are rescheduled
        /// without a rebuild. ScheduleNotifications returns before that work runs, so the field is
        /// set here at once and may be raised again by the thread. Errors are logged.
        /// </summary>
        public void CheckIfAlarmsChangedByAnotherUser()
        {
            try
            {
                DateTime latestModified = LatestAlarmModified;
                if (latestModified > LatestScheduledAlarmModifiedTime)
                {
                    Log.d(TAG, "CheckIfAlarmsChangedByAnotherUser() Alarms changed since last build, rebuilding timers");

                    ScheduleNotifications(false); // Rescheduled and maybe there are new related items with checkbox activated now
                    LatestScheduledAlarmModifiedTime = latestModified;
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "CheckIfAlarmsChangedByAnotherUser()", e);
            }
        }

        public bool ClearAlarm(long lID, RecordType recordType)
        {
            return ClearAlarm(lID, 0, recordType);
        }

        /// <summary>
        /// Deletes the matching alarm records and returns true when at least one was removed. The
        /// parent ids are matched as in IsAlarmDue. Pending timers are left in place; AlarmCallback
        /// re-queries the table when they fire.
        /// </summary>
        public bool ClearAlarm(long lID, long lID2, RecordType recordType)
        {
            bool bResult = false;

            string sSelection = null;
            List<string> lsSelectionArgs = new List<string>();
            
            sSelection = "parentId=? AND recordType=?";
            lsSelectionArgs.Add(lID.ToString());
            lsSelectionArgs.Add(((long)recordType).ToString());
            if (lID2 != 0)
            {
                sSelection += " AND parentId2=?";
                lsSelectionArgs.Add(lID2.ToString());
            }

            if (App.DB.Alarms.DeleteRecords(sSelection, lsSelectionArgs.ToArray()) > 0)
            {
                bResult = true;
            }
            return bResult;
        }
    }
}
