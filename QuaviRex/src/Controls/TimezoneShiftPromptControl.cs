/*
 * Prompt control whose answer either keeps or flips the app's phone-local-time setting, recording
 * the device's current standard timezone ID in preferences either way. Yes hides the control and
 * stores the timezone. No toggles UsingPhoneLocalTime, clears internal events from the database,
 * stores the timezone, raises ChangeTimezoneShiftEvent and asks the enclosing BasePage to refresh
 * immediately. FirstPrompt, announced through PropertyChanged, is set true after Yes and false
 * after No.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using QuaviRex.Pages;
using System.Windows.Media;
using QuaviRex.Helpers;

namespace QuaviRex.Controls {
    public partial class TimezoneShiftPromptControl : UserControl, INotifyPropertyChanged
    {
        private const string TAG = "TimezoneShiftPromptControl";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts true; only real changes raise PropertyChanged.
        /// </summary>
        public bool FirstPrompt
        {
            get
            {
                return _FirstPrompt;
            }
            set
            {
                if (_FirstPrompt != value)
                {
                    _FirstPrompt = value;
                    OnPropertyChanged("FirstPrompt");
                }
            }
        }
        private bool _FirstPrompt = true;

        public TimezoneShiftPromptControl()
        {
            this.InitializeComponent();
        }

        private void OnPropertyChanged(string sProperty)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(sProperty));
            }
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonYes_Click()");
            this.Visibility = Visibility.Collapsed;

            App.Prefs.General.LastDeviceTimezone = TimeZoneHelper.CurrentTimezoneStandardID;
            FirstPrompt = true;
        }
        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonNo_Click()");
            // Flips the setting: Off becomes On, while On or any other value becomes Off.
            switch (App.Prefs.General.UsingPhoneLocalTime)
            {
                case Prefs.GeneralPrefs.UsingPhoneLocalTimeOption.Off:
                    App.Prefs.General.UsingPhoneLocalTime = Prefs.GeneralPrefs.UsingPhoneLocalTimeOption.On;
                    break;
                case Prefs.GeneralPrefs.UsingPhoneLocalTimeOption.On:
                default:
                    App.Prefs.General.UsingPhoneLocalTime = Prefs.GeneralPrefs.UsingPhoneLocalTimeOption.Off;
                    break;
            }
            App.DB.ClearInternalEvents();

            App.Prefs.General.LastDeviceTimezone = TimeZoneHelper.CurrentTimezoneStandardID;

            if (this.ChangeTimezoneShiftEvent != null )
            {
                ChangeTimezoneShiftEvent.Invoke(this, new EventArgs());
            }

            // Walks up from the logical parent through the visual tree to the nearest BasePage; if
            // there is none, the page update is skipped.
            DependencyObject d = this.Parent;
            while (d != null && !(d is BasePage))
            {
                d = VisualTreeHelper.GetParent(d);
            }
            if (d is BasePage)
            {
                (d as BasePage).DBMonitorRefreshNextImmediately = true;
                (d as BasePage).UpdateTimeZoneShiftMenuOption(null);
            }

            FirstPrompt = false;
        }

        public event EventHandler ChangeTimezoneShiftEvent;
    }
}
