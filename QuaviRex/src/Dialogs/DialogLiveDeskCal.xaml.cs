/*
 * Hosts the desk calendar's main page in a frame and exposes the commands the window's controls
 * bind to. Two are wired here: one opens the app data folder in Explorer, and one toggles logging.
 * Toggling updates the log, the saved preference and the sync helper together, then confirms with
 * a prompt.
 */
using System;
using System.Windows.Input;
using QuaviRex.Helpers;
using QuaviRex.Pages.LiveDeskCal;

namespace QuaviRex.Dialogs
{
    public partial class DialogLiveDeskCal : AppDialog
    {
        private const string TAG = "DialogLiveDeskCal";
        public static readonly Uri NAVIGATE_URI = new Uri("/Dialogs/DialogLiveDeskCal.xaml", UriKind.Relative);

        public ICommand OpenDataFolderCommand { get; set; }

        public ICommand OnToggleLogCommand { get; set; }

        public ICommand HelpCommand { get; set; }

        public ICommand OutlookDebugCommand { get; set; }

        public ICommand OpenSettingsCommand { get; set; }

        public DialogLiveDeskCal()
        {
            InitializeComponent();

            // The frame starts on the calendar's main page as soon as the window is built.
            MainFrame.Navigate(LiveDeskCalMainPage.NAVIGATE_URI);

            OpenDataFolderCommand = new FunctionCommand(() => OnOpenDataFolder());
            OnToggleLogCommand = new FunctionCommand(() => OnToggleLog());
        }

        private void OnOpenDataFolder()
        {
            Log.d(TAG, "OnOpenDataFolder()");
            System.Diagnostics.Process.Start("explorer.exe", App.AppDataPath);
        }

        /// <summary>
        /// Switches logging to the opposite state and keeps the Log flag, the preferences and
        /// SyncHelper in step.
        /// </summary>
        private void OnToggleLog()
        {
            if (Log.Enabled)
            {
                Log.d(TAG, "OnToggleLog() Logging Disabled");
                Log.Enabled = false;
                App.Prefs.App.LoggingEnabled = false;
                SyncHelper.EnableLogging(false);
                DialogPrompt.Show(App.GetString("LoggingDisabled"),
                    App.GetString("AppName"),
                    DialogPrompt.PromptType.OK);
            }
            else
            {
                if (!Log.Enabled)
                {
                    // Re-enabled logging is given an end time one day ahead in UTC.
                    App.Prefs.App.LoggingUntil = DateTime.UtcNow.AddDays(1);
                    Log.Enabled = true;
                    // The old log is cleared and logging restarted before the first new entry, so
                    // the enable message starts a fresh log.
                    Log.Clear(true);
                    Log.Initialize();
                    Log.d(TAG, "OnToggleLog() Logging Enabled");
                    SyncHelper.EnableLogging(true);
                    DialogPrompt.Show(App.GetString("LoggingEnabled"),
                        App.GetString("AppName"),
                        DialogPrompt.PromptType.OK);
                }
            }
        }
    }
}
