/*
 * Last wizard page, which shows support contact details and a guides link taken from its own
 * properties. When a link is clicked it opens the mail client or the browser through helper calls
 * rather than through the Hyperlink's own navigation.
 */
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.SettingPages;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace QuaviRex.Pages.SetupWizard
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : BaseWizardPage
    {
        private const string TAG = "FinishPage";

        protected override Uri SelfUri => NAVIGATE_URI;

        protected override Controls.TopBarControl TopBarControl { get { return null; } }

        public string SupportPhone => "(555)555-0100";

        public string SupportEmail => "support@vendor.example";

        public string GuidesAndFeatures => "https://www.vendor.example/support/kb/PC_CRM_-_Guides_and_Features";

		protected override string PageDisplayName => App.GetString("SetupWizard");

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SetupWizard/FinishPage.xaml", UriKind.Relative);

        public FinishPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Launches the mail client with just a recipient, then marks the event handled so the
        /// Hyperlink does not also try to navigate the page to the address.
        /// </summary>
        void HyperlinkSupportEmail_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Email.LaunchEmail(SupportEmail, null, null);
            e.Handled = true;
        }

        /// <summary>
        /// Opens the guides address in the browser and marks the event handled, so the hosting
        /// frame is not navigated to the web page.
        /// </summary>
        private void HyperlinkGuidesAndFeatures_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Utility.LaunchBrowserURL(GuidesAndFeatures);
            e.Handled = true;
        }
    }
}
