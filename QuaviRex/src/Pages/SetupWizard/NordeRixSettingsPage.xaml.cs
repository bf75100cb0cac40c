using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.SetupWizard
{
	/// <summary>
	/// Continue the wizard for NordeRix users
	/// </summary>
	public partial class NordeRixSettingsPage : BaseWizardPage
    {
        const string TAG = "NordeRixSettingsPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SetupWizard/NordeRixSettingsPage.xaml", UriKind.Relative);
        /// <summary>
        /// Lets the base page identify this page by its XAML location.
        /// </summary>
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override Controls.TopBarControl TopBarControl
        {
            // Returns null, so this step shows no top bar.
            get { return null; }
        }

        protected override string PageDisplayName
        {
            get
            {
                return App.GetString("SetupWizard");
            }
        }

        public NordeRixSettingsPage()
        {
            InitializeComponent();
		}

        /// <summary>
        /// Open NordeRix Settings... for this device profile
        /// </summary>
        private void ButtonSyncSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonSyncSettings_Click()");
            // Only an unset profile is switched to NordeRix; a target the user already chose is
            // kept, so a second click never overrides it.
            if (Prefs.Sync.DeviceProfile == SyncPrefs.SyncProfileTarget.None)
            {
                Prefs.Sync.DeviceProfile = SyncPrefs.SyncProfileTarget.NordeRix;
			}
            // The read comes after the assignment, so the setup always opens for a concrete target
            // rather than None.
            SyncHelper.OpenSetup(Prefs.Sync.DeviceProfile, SyncHelper.ProfileType.Device);

            //just leave the user here. They will interact with the setup wizard and come back here when done...
        }
    }
}
