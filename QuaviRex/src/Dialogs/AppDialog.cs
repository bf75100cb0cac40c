using QuaviRex.Helpers;
using QuaviRex.Pages.SettingPages;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Base of the program's main windows (Pages.MainWindow, DialogLiveDeskCal). It holds the
    /// trial and update notices shown in the side bar and runs the checks of Helpers/Registration:
    /// the days left of the trial, and once it has run out a prompt to register, repeated at most
    /// once an hour.
    /// </summary>
    public class AppDialog : BaseDialog
    {
        private const string TAG = "AppDialog";

        public event RoutedEventHandler EvalMessageChanged;
        public event RoutedEventHandler UpdateMessageChanged;

        private string _EvalMessage = "";
        public string EvalMessage
        {
            get { return _EvalMessage; }
            set
            {
                _EvalMessage = value;
                OnPropertyChanged("EvalMessage");
                EvalMessageChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        private string _UpdateMessage = "";
        public string UpdateMessage
        {
            get { return _UpdateMessage; }
            set
            {
                _UpdateMessage = value;
                OnPropertyChanged("UpdateMessage");
                UpdateMessageChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// One-shot timers are kept in fields so they live until their callback runs. One for the
        /// program: the start and the main window both check, and one prompt comes.
        /// </summary>
        private static Timer ExpirationTimer;
        private static bool ShowingExpirationPrompt = false;

        public AppDialog()
        {
            Loaded += (s, e) =>
            {
                EvalCheck();
                // While the login dialog is open no user's time of the last prompt is known; the
                // start checks again after the login.
                if (App.IsLoggedIn)
                    CheckForExpiration();
            };
        }

        /// <summary>
        /// Refreshes the trial notice and the update notice (checking the server first when the
        /// last check is a day old).
        /// </summary>
        public void EvalCheck()
        {
            CheckEvalMessage();
            CheckUpdateMessage(3000);
        }

        /// <summary>
        /// The days left of the trial; once they are gone, the expiry text.
        /// </summary>
        public void CheckEvalMessage()
        {
            string sEvalMessage = "";
            if (Registration.IsEval)
            {
                int iDays = Registration.EvalDaysRemaining;
                if (iDays == 1)
                    sEvalMessage = App.GetString("Evaluation1DaysRemaining");
                else if (iDays > 1)
                    sEvalMessage = App.GetString("EvaluationXDaysRemaining", iDays.ToString());
                else if (Registration.IsExpired)
                    sEvalMessage = App.GetString("EvaluationExpired");
            }
            EvalMessage = sEvalMessage ?? "";
        }

        public void CheckForExpiration()
        {
            CheckForExpiration(this);
        }

        /// <summary>
        /// With the trial over, asks to register 3 seconds later, at most once an hour; the prompt
        /// belongs to the window given, or to none when the program started without one.
        /// Must run on the UI thread.
        /// </summary>
        public static void CheckForExpiration(AppDialog owner)
        {
            if (!Registration.IsExpired)
                return;
            if (App.Prefs != null && DateTime.UtcNow <= App.Prefs.App.LastExpirationMessage.AddMinutes(60))
                return;

            if (ExpirationTimer != null)
                ExpirationTimer.Dispose();
            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            ExpirationTimer = new Timer(state => ExpiredPrompt(scheduler, owner), null, 3000, Timeout.Infinite);
        }

        private static void ExpiredPrompt(TaskScheduler scheduler, AppDialog owner)
        {
            Task.Factory.StartNew(() =>
            {
                if (ShowingExpirationPrompt || !Registration.IsExpired)
                    return;
                if (App.Prefs != null && DateTime.UtcNow <= App.Prefs.App.LastExpirationMessage.AddMinutes(60))
                    return;

                ShowingExpirationPrompt = true;
                try
                {
                    DialogPrompt.ShowParameters parameters = new DialogPrompt.ShowParameters();
                    parameters.ParentWindow = owner;
                    parameters.Prompt = DialogPrompt.PromptType.OkCancelUrl;
                    parameters.Message = App.GetString("EvaluationExpired") + "\r\n\r\n" + App.GetString("RegisterNow");
                    if (Registration.IsDPCFree)
                    {
                        parameters.Message = App.GetString("EvaluationExpired") + "\r\n\r\n" + App.GetString("RegisterForFreeVersion");
                        parameters.URLText = App.GetString("LimitationsOfFreeLicense");
                        parameters.URLLink = "https://www.vendor.example/pc-crm/free/limits/";
                    }
                    if (DialogPrompt.Show(parameters) == DialogPrompt.PromptResult.OK)
                    {
                        if (owner != null)
                            owner.ShowRegistration();
                        else
                            RegistrationSettingsPage.ShowAsDialog(null, true);
                    }
                    if (App.Prefs != null)
                        App.Prefs.App.LastExpirationMessage = DateTime.UtcNow;
                }
                finally
                {
                    ShowingExpirationPrompt = false;
                }
            }, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }

        /// <summary>
        /// Opens the registration page; the notices follow what it changed.
        /// </summary>
        public void ShowRegistration()
        {
            Log.d(TAG, "ShowRegistration()");
            RegistrationSettingsPage.ShowAsDialog(this, true);
            CheckEvalMessage();
        }

        /// <summary>
        /// Called by the registration page after a change of product or key.
        /// </summary>
        public virtual void OnRegistrationChanged()
        {
            Log.d(TAG, "OnRegistrationChanged()");
            CheckEvalMessage();
            CheckUpdateMessage(0);
            App.CurrentApp?.UpdateTaskbarMenuItems();
        }

        /// <summary>
        /// Downloads the update the notice names (the program's before the sync tool's); with
        /// none pending, checks for one and downloads it.
        /// </summary>
        public void DownloadUpdate()
        {
            if (App.Prefs == null)
                return;
            if (App.Prefs.App.UpdateBuildDPC > App.BuildNumber && !string.IsNullOrEmpty(App.Prefs.App.UpdateUMessageDPC))
                Support.DownloadUpdateForDPC(this);
            else if (App.Prefs.App.UpdateBuildCL > App.BradaVexBuildNumber && !string.IsNullOrEmpty(App.Prefs.App.UpdateUMessageCL))
                Support.DownloadUpdateForCL(this);
            else
                Support.CheckForAndDownloadUpdates(this);
        }

        /// <summary>
        /// When the last check of either update is a day old, checks in the background after
        /// the wait and then runs again; the notice names the newer build of the program, else
        /// of the sync tool.
        /// </summary>
        public void CheckUpdateMessage(int iWaitMilliseconds)
        {
            if (App.Prefs == null)
                return;

            DateTime dtExpired = DateTime.UtcNow.AddDays(-1);
            if (App.Prefs.App.UpdateLastCheckDPC < dtExpired || App.Prefs.App.UpdateLastCheckCL < dtExpired)
            {
                Support.CheckForUpdatesAuto(iWaitMilliseconds, () =>
                {
                    if (App.Prefs.App.UpdateLastCheckDPC >= dtExpired && App.Prefs.App.UpdateLastCheckCL >= dtExpired)
                        CheckUpdateMessage(0);
                });
            }

            string sUpdateMessage = "";
            if (App.Prefs.App.UpdateBuildDPC > App.BuildNumber && !string.IsNullOrEmpty(App.Prefs.App.UpdateUMessageDPC))
                sUpdateMessage = App.Prefs.App.UpdateUMessageDPC;
            else if (App.Prefs.App.UpdateBuildCL > App.BradaVexBuildNumber && !string.IsNullOrEmpty(App.Prefs.App.UpdateUMessageCL))
                sUpdateMessage = App.Prefs.App.UpdateUMessageCL;

            if (!string.Equals(sUpdateMessage, UpdateMessage))
                UpdateMessage = sUpdateMessage;
        }
    }
}
