/*
 * Wizard page that the dialog adds only when the DejaDesktop helper is installed or set to run on
 * startup; its button turns the helper off and moves the wizard on.
 */
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.SettingPages;
using System;
using System.Windows;

namespace QuaviRex.Pages.SetupWizard
{
    /// <summary>
    /// Interaction logic for DejaDesktopPage.xaml
    /// </summary>
    public partial class DejaDesktopPage : BaseWizardPage
    {
        private const string TAG = "DejaDesktopPage";

        protected override Uri SelfUri => NAVIGATE_URI;

        protected override Controls.TopBarControl TopBarControl { get { return null; } }

        protected override string PageDisplayName => App.GetString("SetupWizard");

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SetupWizard/DejaDesktopPage.xaml", UriKind.Relative);

        public DejaDesktopPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the startup flag, closes the running helper and restores the background, and only
        /// then advances. If WizardWindow is null, the helper is still turned off, but the wizard
        /// does not move.
        /// </summary>
        private void ButtonTurnOff_Click(object sender, RoutedEventArgs e)
        {
			DejaDesktopHelper.RunOnStartup = false;
			DejaDesktopHelper.Close();
			DejaDesktopHelper.RevertBackground();
			WizardWindow?.Next();
        }
    }
}
