/*
 * Finds records and chats the current user should be told about and opens their windows, checks
 * and chooses the database folder, runs the chained first-run prompts, swaps theme resource
 * dictionaries when preferences change, reacts to system time, power and session events, and
 * animates the tray icon during sync. The database queries and preference reads run on the calling
 * thread. Every window that is opened or flashed is queued through Dispatcher.BeginInvoke instead
 * of being shown inline. The border styles, the icon style and the spin animation keep their state
 * in App fields shared with the rest of the class, such as the cached ResourceDictionary
 * instances, SpinTimer and SpinIconOnSpin.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using H.NotifyIcon;
using System.Windows.Interop;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using QuaviRex.Prefs;
using QuaviRex.Controls;
using QuaviRex.Extensions;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.OtherPages;
using QuaviRex.Helpers;


namespace QuaviRex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Opens a notify view window for every matching event, task and memo, then flashes all
        /// notify dialogs. Returns true when all three queries succeeded, and false when it exits
        /// early or any query throws.
        /// </summary>
        public bool CheckAndShowNotifyRecords()
        {
            // These guards return false without querying unless multi-user support is on in both
            // the product and app preferences, a positive user ID is set and owner notification is
            // enabled, so false here does not mean a query failed.
            if (!Product.IsMultiUserSupported) { return false; }
            if (Prefs == null || !Prefs.App.MultiUserEnabled) { return false; }
            if (CurrentUserID <= 0) { return false; }
            if (!Prefs.General.NotifyWhenNewRecordsForOwner) { return false; }

            Log.d(TAG, "CheckAndShowNotifyRecords() START");
            // A single PageParameters instance carrying notify=1 is shared by every window opened
            // below. The flash step at the end finds those dialogs by reading this same key.
            PageParameters parameters = new PageParameters();
            parameters["notify"] = 1L;

            string sWhere = null;
            string[] whereArgs = null;
            // With single ownership only the notify flag and the userID column are checked. The
            // other branch also matches records listing the user among several owners.
            bool bFastPath = !Prefs.App.MultiUserMultipleOwners;
            bool bReturn = true;
            Log.d(TAG, "MultiOwnerEnabled: " + Prefs.App.MultiUserMultipleOwners);
            if (bFastPath) {
                sWhere = "notify=? AND userID=?";
                whereArgs = new string[] { "1", CurrentUserID .ToString()};
            }
            else {
                // For CurrentUserID 7 the third argument is "%;7-1;%", which matches any
                // multiUserID string containing the substring ";7-1;". The same where clause and
                // arguments are reused for events, tasks and memos.
                sWhere = "(notify=? AND userID=?)";
                sWhere += " OR (multiUserID LIKE ?)";
                whereArgs = new string[] { "1", CurrentUserID.ToString(), "%;" + CurrentUserID.ToString() + "-1;%" };
            }
            // Each record kind is queried in its own try block, so a failure with events still
            // lets tasks and memos be processed. Any failure only turns the return value false.
            try
            {
                using (DataTable dt = DB.Events.GetRecords(new string[] { "autoid", "multiUserID" }, sWhere, whereArgs))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        int iCountRecords = 0;
                        foreach (DataRow drEvent in dt.Rows)
                        {
                            // The cast expects autoid to come back as a 64-bit integer. Any other
                            // stored type throws, which ends this event loop through the catch
                            // below.
                            long lID = (long)drEvent["autoid"];
                            // The internal event ID is looked up here on the calling thread,
                            // before queuing, so the UI-thread lambda does no database work.
                            long lInternalEventID = DB.GetFirstInternalEventID(lID);
                            String sMultiUserID = drEvent["multiUserID"] as string;

                            bool bSkip = false;
                            // A row already matched by the where clause is still dropped when its
                            // owner list holds an entry for the current user with Notify off. For
                            // example, a notify=1 row with userID 7 is skipped if its list carries
                            // user 7 without notification.
                            if (Prefs.App.MultiUserMultipleOwners && !string.IsNullOrWhiteSpace(sMultiUserID))
                            {
                                List<MultiUserOwnerInfo> listMultiOwnerUserIDs = BaseTable.FromMultiUserID(sMultiUserID);
                                if (listMultiOwnerUserIDs != null && listMultiOwnerUserIDs.Count > 0)
                                {
                                    foreach (MultiUserOwnerInfo info in listMultiOwnerUserIDs)
                                    {
                                        if (info.UserID == CurrentUserID && !info.Notify)
                                        {
                                            bSkip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!bSkip)
                            {
                                iCountRecords++;
                                // lID and lInternalEventID are declared inside the loop body, so
                                // each queued lambda captures the values of its own row rather
                                // than the last row.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // An event already shown in a view window is not opened a
                                    // second time. The check happens on the UI thread when the
                                    // queued action runs, not when the row is read.
                                    if (!EventViewPage.IsWindowVisible(lID)) {
                                        Log.d(TAG, "CheckAndShowNotifyRecords() Creating event notify window (" + lID + ")");
                                        EventViewPage.ShowWindow(lID, lInternalEventID, null, parameters);
                                    }
                                    else {
                                        Log.d(TAG, "CheckAndShowNotifyRecords() Event window visible: " + lID);
                                    }
                                }));
                            }
                        }
                        // The count is of windows queued, not opened, since the BeginInvoke
                        // actions have not run yet and may still find a window visible.
                        Log.d(TAG, "CheckAndShowNotifyRecords() " + iCountRecords + " events to notify");
                    }
                    else {
                        Log.d(TAG, "CheckAndShowNotifyRecords() No events for notify");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CheckAndShowNotifyRecords() Events", ex);
                bReturn = false;
            }
            try
            {
                using (DataTable dt = DB.Tasks.GetRecords(new string[] { "autoid", "multiUserID" }, sWhere, whereArgs))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        int iCountRecords = 0;
                        foreach (DataRow drTask in dt.Rows)
                        {
                            // Tasks go through the same owner filter as events but need no
                            // internal event ID, so their ShowWindow call takes only the record
                            // ID.
                            long lID = (long)drTask["autoid"];
                            String sMultiUserID = drTask["multiUserID"] as string;

                            bool bSkip = false;
                            if (Prefs.App.MultiUserMultipleOwners && !string.IsNullOrWhiteSpace(sMultiUserID))
                            {
                                List<MultiUserOwnerInfo> listMultiOwnerUserIDs = BaseTable.FromMultiUserID(sMultiUserID);
                                if (listMultiOwnerUserIDs != null && listMultiOwnerUserIDs.Count > 0) {
                                    foreach (MultiUserOwnerInfo info in listMultiOwnerUserIDs)
                                    {
                                        if (info.UserID == CurrentUserID && !info.Notify) {
                                            bSkip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!bSkip) {
                                iCountRecords++;
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    if (!Pages.TaskPages.TaskViewPage.IsWindowVisible(lID)) {
                                        Log.d(TAG, "CheckAndShowNotifyRecords() Creating task notify window (" + lID + ")");
                                        Pages.TaskPages.TaskViewPage.ShowWindow(lID, null, parameters);
                                    }
                                    else {
                                        Log.d(TAG, "CheckAndShowNotifyRecords() Task window already visible: " + lID);
                                    }
                                }));
                            }
                        }
                        Log.d(TAG, "CheckAndShowNotifyRecords() " + iCountRecords + " tasks to notify");
                    }
                    else {
                        Log.d(TAG, "CheckAndShowNotifyRecords() No tasks for notify");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CheckAndShowNotifyRecords() Tasks", ex);
                bReturn = false;
            }
            try
            {
                using (DataTable dt = DB.Memos.GetRecords(new string[] { "autoid", "multiUserID" }, sWhere, whereArgs))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        int iCountRecords = 0;
                        foreach (DataRow drMemo in dt.Rows)
                        {
                            // Memos repeat the task steps with MemoViewPage. Any exception here is
                            // logged under the Memos label and affects only the return value.
                            long lID = (long)drMemo["autoid"];
                            String sMultiUserID = drMemo["multiUserID"] as string;

                            bool bSkip = false;
                            if (Prefs.App.MultiUserMultipleOwners && !string.IsNullOrWhiteSpace(sMultiUserID))
                            {
                                List<MultiUserOwnerInfo> listMultiOwnerUserIDs = BaseTable.FromMultiUserID(sMultiUserID);
                                if (listMultiOwnerUserIDs != null && listMultiOwnerUserIDs.Count > 0)
                                {
                                    foreach (MultiUserOwnerInfo info in listMultiOwnerUserIDs)
                                    {
                                        if (info.UserID == CurrentUserID && !info.Notify)
                                        {
                                            bSkip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!bSkip)
                            {
                                iCountRecords++;
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (!Pages.MemoPages.MemoViewPage.IsWindowVisible(lID)) {
                                        Log.d(TAG, "CheckAndShowNotifyRecords() Creating task notify window (" + lID + ")");
                                        Pages.MemoPages.MemoViewPage.ShowWindow(lID, null, parameters);
                                    }
                                    else {
                                        Log.d(TAG, "CheckAndShowNotifyRecords() Event window visible: " + lID);
                                    }
                                }));
                            }
                        }
                        Log.d(TAG, "CheckAndShowNotifyRecords() " + iCountRecords + " memos to notify");
                    }
                    else {
                        Log.d(TAG, "CheckAndShowNotifyRecords() No memos for notify");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CheckAndShowNotifyRecords() Memos", ex);
                bReturn = false;
            }
            // This is queued after every show action at the same default priority, so the
            // dispatcher runs it after them. It flashes every dialog whose parameters carry notify
            // above zero, including ones opened before this call.
            this.Dispatcher.BeginInvoke(new Action(() => {
                foreach (Window window in Windows) {
                    if (window is QuaviRex.Dialogs.DialogWindow) {
                        DialogWindow dialog = window as DialogWindow;
                        if (dialog.PageDialog != null && dialog.Parameters != null && dialog.Parameters.GetLong("notify") > 0) {
                            Log.d(TAG, "CheckAndShowNotifyRecords() Found notify window, flashing it (" + dialog.Parameters.GetLong("id") + ")");
                            window.FlashEx(true);
                        }
                    }
                }
            }));
            Log.d(TAG, "CheckAndShowNotifyRecords() END (" + bReturn + ")");
            return bReturn;
        }

        /// <summary>
        /// Reloads CurrentUserLevel from the Users table for the current user. When no row is
        /// returned, the level is left unchanged.
        /// </summary>
        public void VerifyCurrentUserPermissionLevel()
        {
            // User ID 0 keeps whatever level is already set. Negative IDs still go on to query.
            if (App.CurrentUserID == 0) {
                return;  // default level
            }
            using (DataTable dt = DB.Users.GetRecord(CurrentUserID)) {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The stored value is read as a long and narrowed to int before the enum cast,
                    // because a direct unboxing to the enum would fail on a boxed long.
                    App.CurrentUserLevel = (QuaviRex.Database.Users.UserLevel)(int)(long)dt.Rows[0]["userLevel"];
                }
            }
        }


        /// <summary>
        /// Returns true once AppDataPath exists, creating it when needed. The loop keeps prompting
        /// until the folder exists or the user picks the exit button.
        /// </summary>
        private bool VerifyCreateDatabaseFolder()
        {
            if (Directory.Exists(AppDataPath)) {
                return true;
            }
            while (!Directory.Exists(AppDataPath))
            {
                try
                {
                    Directory.CreateDirectory(AppDataPath);
                }
                catch (Exception)
                {
                    DialogPrompt.ShowParameters promptParams = new DialogPrompt.ShowParameters();
                    promptParams.Message = GetString("DataPathNotFound") + "\r\n\r\n" + AppDataPath;
                    promptParams.Prompt = DialogPrompt.PromptType.Custom;
                    promptParams.CustomButtonText3 = GetString("OK");
                    promptParams.CustomButtonText2 = GetString("TryAgain");
                    promptParams.CustomButtonText1 = GetString("ChooseFolder");
                    // The shutdown mode is set to explicit while the prompt is shown, so closing
                    // the prompt cannot end the application if it is the only window. It is
                    // restored right after.
                    ShutdownMode shutdownMode = Application.Current.ShutdownMode;
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    DialogPrompt.PromptResult resultPrompt = DialogPrompt.Show(promptParams);
                    Application.Current.ShutdownMode = shutdownMode;
                    // Button 3 ends the process through Environment.Exit. The return after it is
                    // never reached in practice.
                    if (resultPrompt == DialogPrompt.PromptResult.CustomButton3) {
                        Environment.Exit(0);  // close app
                        return false;
                    }
                    else if (resultPrompt == DialogPrompt.PromptResult.CustomButton2) {
                        // Button 2 loops back, where the loop first checks whether the folder
                        // exists and then retries creating it.
                        continue;   // show prompt again
                    }
                    else if (resultPrompt == DialogPrompt.PromptResult.CustomButton1)
                    {
                        // After choosing a folder, the loop re-checks AppDataPath. Any other
                        // prompt result also falls through to another creation attempt.
                        PromptForNewDBLocation();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Lets the user pick a folder and opens the database there if either the plain or the
        /// encrypted database file is present. Otherwise it shows a not-found prompt. Cancelling or
        /// an empty folder does nothing.
        /// </summary>
        private void PromptForNewDBLocation()
        {
            DialogFolderBrowser dialog = new DialogFolderBrowser();
            dialog.Title = GetString("SpecifyFolderForExistingDatabase");
            if (dialog.ShowDialog(null))
            {
                string sFolder = dialog.Folder;
                if (!string.IsNullOrEmpty(sFolder))
                {
                    if (!File.Exists(System.IO.Path.Combine(sFolder, DatabaseFile)) && !File.Exists(System.IO.Path.Combine(sFolder, DatabaseEncryptedFile)))
                    {
                        DialogPrompt.Show(GetString("DatabaseNotFound"), DialogPrompt.PromptType.OK);
                    }
                    else
                    {
                        OpenOrCreateDatabase(sFolder, DatabaseOperation.Open, true);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a chat window for each conversation whose multiUserID contains the notify token
        /// that BuildMultiUserNotify builds for the current user.
        /// </summary>
        private void CheckAndShowChats()
        {
            List<long> listConversations = null;
            using (DataTable dt = DB.ChatConversations.GetRecords("multiUserID LIKE ?", new string[] { "%;" + BaseTable.BuildMultiUserNotify(App.CurrentUserID, true) + ";%" }))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The list is created only when rows exist, so a null list means there is
                    // nothing to open and nothing is queued.
                    if (listConversations == null) { listConversations = new List<long>(); }
                    foreach (DataRow drConversation in dt.Rows)
                    {
                        listConversations.Add((long)drConversation["autoid"]);
                    }
                }
            }

            if (listConversations != null && listConversations.Count > 0)
            {
                // The windows are opened on the UI thread with MainWindow as owner, and a
                // conversation that already has an open chat dialog is skipped.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    foreach (long lConversationID in listConversations) {
                        if (!IsChatWindowOpen(lConversationID)) {
                            ChatMessagePage.ShowDialog(lConversationID, this.MainWindow);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Scans the application's open windows for a DialogWindow hosting a ChatMessagePage with
        /// this conversation ID. It stops at the first match. It reads Application.Windows, so it
        /// is called from the dispatcher action above.
        /// </summary>
        private bool IsChatWindowOpen(long lConversationID)
        {
            bool result = false;
            foreach (Window window in this.Windows)
            {
                if (window is QuaviRex.Dialogs.DialogWindow && (window as DialogWindow).PageDialog is ChatMessagePage && ((window as DialogWindow).PageDialog as ChatMessagePage).ConversationID == lConversationID)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }


        private void TCPHelper_CheckChat(object sender, EventArgs e)
        {
            Log.d(TAG, "TCPHelper_CheckChat()");
        }

        /// <summary>
        /// Lets the user pick an existing database folder, starting at AppDataPath. Returns the
        /// folder only when it holds the plain or encrypted database file, and null when the dialog
        /// is cancelled, the folder is empty or no file is found, after showing a prompt in that
        /// last case.
        /// </summary>
        private static string ShowPromptForDatabaseSelection()
        {
            string result = null;
            DialogFolderBrowser dialog = new DialogFolderBrowser();
            dialog.Folder = AppDataPath;
            dialog.Title = GetString("SpecifyFolderForExistingDatabase");
            if (dialog.ShowDialog(App.Current.MainWindow))
            {
                string sFolder = dialog.Folder;
                if (!string.IsNullOrEmpty(sFolder))
                {
                    if (!File.Exists(System.IO.Path.Combine(sFolder, DatabaseFile)) && !File.Exists(System.IO.Path.Combine(sFolder, DatabaseEncryptedFile))) {
                        DialogPrompt.Show(GetString("DatabaseNotFound"), DialogPrompt.PromptType.OK);
                    }
                    else {
                        result = sFolder;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up running processes by the executing assembly's name and is true when the lookup
        /// returns at least one.
        /// </summary>
        public static bool IsDPCExeRunning
        {
            get
            {
                bool bResult = false;

                System.Diagnostics.Process[] currentProcess = System.Diagnostics.Process.GetProcessesByName(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);

                if (currentProcess != null && currentProcess.Length > 0)
                {
                    bResult = true;
                }

                return bResult;
            }
        }

        private void OnCheckAndShowReleaseNotesCompleted()
        {
            Log.d(TAG, "OnCheckAndShowReleaseNotesCompleted() LastAppVersion=" + Prefs.App.LastAppVersion);
            ShowDashboardPrompt(MainWindow);
        }

        /// <summary>
        /// First step of the prompt chain. It is skipped straight to the display-style prompt when
        /// the dashboard is unsupported or its prompt was already answered.
        /// </summary>
        public static void ShowDashboardPrompt(Window parent)
        {
            if (!Product.IsDashboardSupported || Prefs.Dashboard.DisplayedDashboardPrompt) {
                ShowDisplayStylePrompt(parent);
                return;
            }

            Log.d(TAG, "ShowDashboardPrompt()");
            // The three-second wait runs on the thread pool, and the prompt runs on the
            // synchronization context captured at call time, so this must be called from the UI
            // thread. TaskScheduler.FromCurrentSynchronizationContext throws when there is none.
            Task t = Task.Run(() => { System.Threading.Thread.Sleep(3000); }).ContinueWith((T) => {
                DialogPrompt.PromptResult result = DialogPrompt.Show(new DialogPrompt.ShowParameters()
                {
                    ParentWindow = parent,
                    Prompt = DialogPrompt.PromptType.YesNo,
                    Message = GetString("DashboardEnablePrompt"),
                    URLText = GetString("ClickHereForMoreInfo"),
                    URLLink = "https://www.vendor.example/support/kb/How_to_Set_Up_and_Use_the_DejaOffice_PC_CRM_Dashboard"
                });
                // Only a Yes or No answer records the prompt as displayed. Any other result leaves
                // the flag false, so the prompt appears again next time. Either way the
                // display-style prompt follows, after its own three-second delay.
                if (result == DialogPrompt.PromptResult.Yes)
                {
                    Prefs.Dashboard.DisplayedDashboardPrompt = true;
                    Prefs.Dashboard.UseDashboard = true;
                }
                else if (result == DialogPrompt.PromptResult.No)
                {
                    Prefs.Dashboard.DisplayedDashboardPrompt = true;
                    Prefs.Dashboard.UseDashboard = false;
                }
                ShowDisplayStylePrompt(parent);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Asks only when the prompt has not been answered and the style is still Old. Yes switches
        /// to New and sets the confirm flag. No keeps Old with confirm off. Any other result
        /// changes nothing.
        /// </summary>
        public static void ShowDisplayStylePrompt(Window parent)
        {
            if (Prefs.General.DisplayedDisplayStylePrompt) { return; }
            if (Prefs.General.DisplayStyle != GeneralPrefs.DisplayStyleOption.Old) { return; }

            Log.d(TAG, "ShowDisplayStylePrompt()");
            Task t = Task.Run(() => { System.Threading.Thread.Sleep(3000); }).ContinueWith((T) => {
                DialogPrompt.PromptResult result = DialogPrompt.Show(new DialogPrompt.ShowParameters()
                {
                    ParentWindow = parent,
                    Prompt = DialogPrompt.PromptType.YesNo,
                    Message = GetString("DisplayStylePrompt"),
                    URLText = GetString("ClickHereForMoreInfo"),
                    URLLink = "https://www.vendor.example/support/kb/DejaOffice_PC_CRM_Display_Settings_Menu"
                });
                if (result == DialogPrompt.PromptResult.Yes)
                {
                    Prefs.General.DisplayedDisplayStylePrompt = true;
                    Prefs.General.DisplayStyle = GeneralPrefs.DisplayStyleOption.New;
                    Prefs.General.DisplayStylePromptConfirm = true;
                }
                else if (result == DialogPrompt.PromptResult.No)
                {
                    Prefs.General.DisplayedDisplayStylePrompt = true;
                    Prefs.General.DisplayStyle = GeneralPrefs.DisplayStyleOption.Old;
                    Prefs.General.DisplayStylePromptConfirm = false;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Detects a time zone change hidden inside a general time change by comparing the zone ID
        /// read before and after TimeZoneInfo.ClearCachedData.
        /// </summary>
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            Log.d(TAG, "SystemEvents_TimeChanged()");
            // time zone changed?
            try
            {
                String sZoneA = QuaviRex.Helpers.TimeZoneHelper.CurrentTimezoneStandardID;
                TimeZoneInfo.ClearCachedData();
                String sZoneB = QuaviRex.Helpers.TimeZoneHelper.CurrentTimezoneStandardID;
                // The comparison ignores case, so IDs differing only in letter case do not count
                // as a change. On a change, the edit-page flag is set before subscribers to
                // TimezoneChangedEvent are told.
                if (!string.Equals(sZoneA, sZoneB, StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.d(TAG, "SystemEvents_TimeChanged() Timezone is different: \"" + sZoneA + "\" vs \"" + sZoneB + "\"");
                    Prefs.Events.ShowEditTimezoneChanged = true;
                    if (TimezoneChangedEvent != null) {
                        TimezoneChangedEvent(this, new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "SystemEvents_TimeChanged()", ex);
            }
        }

        /// <summary>
        /// Keeps at most one of the three border override dictionaries merged into the application
        /// resources. The Borders option removes all three. A UseBorders value outside these four
        /// options leaves the resources untouched.
        /// </summary>
        private void UpdateUseBorders()
        {
            if (Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.Borders)
            {
                if (DictionaryNoBorders != null) {
                    this.Resources.MergedDictionaries.Remove(DictionaryNoBorders);
                }
                if (DictionaryNoBordersOrPadding != null) {
                    this.Resources.MergedDictionaries.Remove(DictionaryNoBordersOrPadding);
                }
                if (DictionaryRoundedBorders != null)
                {
                    this.Resources.MergedDictionaries.Remove(DictionaryRoundedBorders);
                }
            }
            else if (Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.NoBorders)
            {
                // A fresh dictionary is built only when the current one is missing from the merged
                // list, so repeating the same preference does not add duplicates. The other two
                // dictionaries are then removed, and removing one that is not merged is a no-op.
                if (DictionaryNoBorders == null || !this.Resources.MergedDictionaries.Contains(DictionaryNoBorders))
                {
                    String sXamlFile = "Styles/NoBorders.xaml";
                    DictionaryNoBorders = new ResourceDictionary();
                    DictionaryNoBorders.Source = new Uri(sXamlFile, UriKind.RelativeOrAbsolute);
                    this.Resources.MergedDictionaries.Add(DictionaryNoBorders);
                    if (DictionaryNoBordersOrPadding != null) {
                        this.Resources.MergedDictionaries.Remove(DictionaryNoBordersOrPadding);
                    }
                    if (DictionaryRoundedBorders != null)
                    {
                        this.Resources.MergedDictionaries.Remove(DictionaryRoundedBorders);
                    }
                }
            }
            else if (Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.NoBordersOrPadding)
            {
                if (DictionaryNoBordersOrPadding == null || !this.Resources.MergedDictionaries.Contains(DictionaryNoBordersOrPadding))
                {
                    String sXamlFile = "Styles/NoBordersOrPadding.xaml";
                    DictionaryNoBordersOrPadding = new ResourceDictionary();
                    DictionaryNoBordersOrPadding.Source = new Uri(sXamlFile, UriKind.RelativeOrAbsolute);
                    this.Resources.MergedDictionaries.Add(DictionaryNoBordersOrPadding);
                    if (DictionaryNoBorders != null) {
                        this.Resources.MergedDictionaries.Remove(DictionaryNoBorders);
                    }
                    if (DictionaryRoundedBorders != null)
                    {
                        this.Resources.MergedDictionaries.Remove(DictionaryRoundedBorders);
                    }
                }
            }
            else if (Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.Rounded)
            {
                if (DictionaryRoundedBorders == null || !this.Resources.MergedDictionaries.Contains(DictionaryRoundedBorders))
                {
                    String sXamlFile = "Styles/RoundedBorders.xaml";
                    DictionaryRoundedBorders = new ResourceDictionary();
                    DictionaryRoundedBorders.Source = new Uri(sXamlFile, UriKind.RelativeOrAbsolute);
                    this.Resources.MergedDictionaries.Add(DictionaryRoundedBorders);
                    if (DictionaryNoBorders != null) {
                        this.Resources.MergedDictionaries.Remove(DictionaryNoBorders);
                    }
                    if (DictionaryNoBordersOrPadding != null) {
                        this.Resources.MergedDictionaries.Remove(DictionaryNoBordersOrPadding);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the icon style to the application resources using the current theme. It does
        /// nothing before preferences are loaded.
        /// </summary>
        private void UpdateIconStyle()
        {
            if (null == Prefs) { return; }
            UpdateIconStyle(Resources, Prefs.General.Theme);
        }

        /// <summary>
        /// Removes both 2023 icon dictionaries from the given resources, then for the v2023 style
        /// adds the one matching the theme. The Old style, or any other value, ends with neither
        /// merged.
        /// </summary>
        public void UpdateIconStyle(ResourceDictionary resources, GeneralPrefs.ThemeOption theme)
        {
            if (null == Prefs) { return; }
            if (null == resources) { return; }
            if (DictionaryIconStyle2023Light != null) {
                resources.MergedDictionaries.Remove(DictionaryIconStyle2023Light);
            }
            if (DictionaryIconStyle2023Dark != null) {
                resources.MergedDictionaries.Remove(DictionaryIconStyle2023Dark);
            }

            if (Prefs.App.IconStyle != AppPrefs.IconStyleOption.Old) {
                if (Prefs.App.IconStyle == AppPrefs.IconStyleOption.v2023) {
                    // Both dictionaries are built once and cached in fields, so later calls,
                    // including ones for other resource dictionaries, add these same instances.
                    // When a branding assembly is set, its copy of the same XAML is merged inside.
                    // A load failure there is swallowed and leaves only the base file.
                    if (DictionaryIconStyle2023Light == null) {
                        String sXamlFile = "Themes/IconStyle2023_White.xaml";
                        DictionaryIconStyle2023Light = new ResourceDictionary();
                        DictionaryIconStyle2023Light.Source = new Uri(sXamlFile, UriKind.RelativeOrAbsolute);
                        if (BrandingAssemblyName != null) {
                            try {
                                ResourceDictionary dictionary = new ResourceDictionary();
                                dictionary.Source = new Uri("/" + BrandingAssemblyName + ";component/" + sXamlFile, UriKind.RelativeOrAbsolute);
                                DictionaryIconStyle2023Light.MergedDictionaries.Add(dictionary);
                            }
                            catch { }
                        }
                    }
                    if (DictionaryIconStyle2023Dark == null) {
                        String sXamlFile = "Themes/IconStyle2023_Black.xaml";
                        DictionaryIconStyle2023Dark = new ResourceDictionary();
                        DictionaryIconStyle2023Dark.Source = new Uri(sXamlFile, UriKind.RelativeOrAbsolute);
                        if (BrandingAssemblyName != null) {
                            try {
                                ResourceDictionary dictionary = new ResourceDictionary();
                                dictionary.Source = new Uri("/" + BrandingAssemblyName + ";component/" + sXamlFile, UriKind.RelativeOrAbsolute);
                                DictionaryIconStyle2023Dark.MergedDictionaries.Add(dictionary);
                            }
                            catch { }
                        }
                    }

                    // The pairing is crossed: a light theme gets the Black icon set and a dark
                    // theme the White one.
                    if (GeneralPrefs.IsThemeLight(theme)) {
                        resources.MergedDictionaries.Add(DictionaryIconStyle2023Dark);
                    }
                    else {
                        resources.MergedDictionaries.Add(DictionaryIconStyle2023Light);
                    }
                }
            }    
        }

        /// <summary>
        /// Preference changes are routed by name. useBorders rebuilds the border dictionaries, and
        /// scrollbarStyle raises a change notification for the ScrollbarStyle binding.
        /// </summary>
        private void General_OnPreferenceChanged(Object source, BasePrefs.PreferenceChangedArgs e)
        {
            if (e.Name.Equals("useBorders")) {
                UpdateUseBorders();
            }
            else if (e.Name.Equals("scrollbarStyle")) {
                OnPropertyChanged("ScrollbarStyle");
            }
        }

        private void App_OnPreferenceChanged(Object source, BasePrefs.PreferenceChangedArgs e)
        {
            if (e.Name.Equals("iconStyle"))
            {
                UpdateIconStyle();
            }
        }


        /// <summary>
        /// Deletes user.config from every sibling folder of the current settings folder and removes
        /// each folder left empty. For a settings path ending in X/1.0/user.config, it walks every
        /// subfolder of X.
        /// </summary>
        public static void ClearSettingsFiles()
        {
            String sSettingsFilePath = SettingsFileLocation;
            if (string.IsNullOrWhiteSpace(sSettingsFilePath)) {
                Log.d(TAG, "ClearSettingsFiles() failed, unable to determine location");
                return;
            }
            Log.d(TAG, "ClearSettingsFiles() " + sSettingsFilePath);
            // Directory.Parent is taken outside the try block, so a path without two parent levels
            // throws to the caller instead of being logged.
            DirectoryInfo dirUser = new FileInfo(sSettingsFilePath).Directory.Parent;
            foreach (DirectoryInfo dirVersionFolder in dirUser.EnumerateDirectories())
            {
                string sConfigFile = System.IO.Path.Combine(dirVersionFolder.FullName, "user.config");
                // Errors are caught per folder, so one undeletable file is logged and the
                // remaining folders are still processed.
                try
                {
                    if (File.Exists(sConfigFile))
                    {
                        File.Delete(sConfigFile);
                        FileInfo[] remainingFiles = dirVersionFolder.GetFiles();
                        if (remainingFiles == null || remainingFiles.Length == 0)
                        {
                            dirVersionFolder.Delete();
                        }
                        Log.d(TAG, "Deleted config file: " + sConfigFile);
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "ClearSettingsFile() Failed to clear file: " + sConfigFile, ex);
                }
            }
        }

        /// <summary>
        /// Sets the preferences a freshly created database starts with: the Modern display style
        /// with the confirm flag off.
        /// </summary>
        public static void SetPreferencesForNewDB()
        {
            App.Prefs.General.DisplayStyle = GeneralPrefs.DisplayStyleOption.Modern;
            App.Prefs.General.DisplayStylePromptConfirm = false;
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);
            Log.d(TAG, "OnSessionEnding() " + e.ReasonSessionEnding);
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Log.d(TAG, "SystemEvents_PowerModeChanged() " + e.Mode);
            // On resume the pipe listener is stopped before a new one is created, so the old
            // listener is shut down before its replacement starts.
            if (e.Mode == PowerModes.Resume)
            {
                Log.d(TAG, "Restarting DPC message listener due to resume");
                StopPipeListener(); 
                CreatePipeListener();
                Log.d(TAG, "Done with listener restart");
            }
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            Log.d(TAG, "SystemEvents_SessionEnded() " + e.Reason);
        }

        private void OnSyncNow()
        {
            Log.d(TAG, "OnSyncNow()");
            SyncHelper.SyncNow();
        }
        private void OnCancelSync()
        {
            Log.d(TAG, "OnCancelSync()");
            // A progress update with a value of -1 and the canceling text is raised before
            // CancelSync is called, so subscribers see the cancel state at once.
            if (SyncProgressChanged != null)
            {
                SyncProgressChanged(this, new SyncProgressChangedArgs(App.GetString("CancelingSync"), -1));
            }
            SyncHelper.CancelSync();
        }
        private void OnRegister()
        {
            Log.d(TAG, "OnRegister()");
            QuaviRex.Pages.SettingPages.RegistrationSettingsPage.ShowAsDialog(MainWindow, true);
            // After the registration dialog returns, the main window re-checks its evaluation
            // message so the change shows without a restart.
            if (MainWindow is QuaviRex.Dialogs.AppDialog)
            {
                (MainWindow as QuaviRex.Dialogs.AppDialog).CheckEvalMessage();
            }
        }

        /// <summary>
        /// Lazily converts each image from SyncSpinIcons into a GDI icon by reading its resource
        /// stream through UriSource and calling GetHicon. If SyncSpinIcons is null, the cache stays
        /// an empty list and is never rebuilt.
        /// </summary>
        private List<System.Drawing.Icon> SpinIcons
        {
            get 
            {
                if (_SpinIcons == null) {
                    _SpinIcons = new List<System.Drawing.Icon>();
                    List<System.Windows.Media.Imaging.BitmapImage> listSpinRes = SyncSpinIcons;
                    if (listSpinRes != null) {
                        foreach (System.Windows.Media.Imaging.BitmapImage res in listSpinRes) {
                            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(Application.GetResourceStream(res.UriSource).Stream);
                            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                            _SpinIcons.Add(icon);
                        }
                    }
                }
                return _SpinIcons;
            }
        }

        /// <summary>
        /// Arms a one-shot 250 ms timer with no period. Each tick that is still syncing replaces
        /// SpinTimer with a new one-shot timer, giving about four frames a second.
        /// </summary>
        private void StartSyncIconSpinning()
        {
            SpinTimer = new System.Threading.Timer(SpinTimerCallback, null, 250, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool timer thread. When syncing has stopped, it puts the normal tray
        /// icon back and does not re-arm, which ends the animation.
        /// </summary>
        private void SpinTimerCallback(object state)
        {
            if (!IsSyncing) {
                if (TaskbarHelper != null) {
                    TaskbarHelper.Icon = SysTrayIcon;
                }
                return;
            }
            if (Application.Current == null) { return; }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Syncing is checked again on the UI thread because it may have stopped while the
                // action was queued, and the timer is re-armed only when another frame is shown.
                if (Application.Current == null) { return; }
                    if (IsSyncing) {
                     NextSpin();
                     SpinTimer = new System.Threading.Timer(SpinTimerCallback, null, 250, Timeout.Infinite);
                }
            }));
        }

        /// <summary>
        /// Advances to the next spin frame and wraps around. With 8 icons, index 7 becomes 8 and is
        /// reset to 0. A negative index, as after integer overflow, also restarts at 0. Errors are
        /// logged and the frame is skipped.
        /// </summary>
        private void NextSpin()
        {
            if (SpinIcons == null) { return;  }
            if (SpinIcons.Count == 0) { return; }
            if (TaskbarHelper == null) { return;  }
            try
            {
                SpinIconOnSpin++;
                if (SpinIconOnSpin < 0) { SpinIconOnSpin = 0;  }
                if (SpinIconOnSpin >= SpinIcons.Count) { SpinIconOnSpin = 0; }
                TaskbarHelper.Icon = SpinIcons[SpinIconOnSpin];
            }
            catch (Exception ex)
            {
                Log.e(TAG, "NextSpin()", ex);
            }
        }
    }
}
