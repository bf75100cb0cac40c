/*
 * Records which existing data the user says they have and, when the wizard advances, switches the
 * sync-settings wizard entries on or off to match. The three choice flags are bound through
 * DataContext = this, with the no-sync choice on by default. SetupWizardDialog.Next calls
 * VerifyPages only after this page's IsNextValid check passes, and before it moves the index.
 */
using QuaviRex.Dialogs;
using QuaviRex.Pages.SettingPages;
using System;
using System.Collections.Generic;
using System.Windows;

namespace QuaviRex.Pages.SetupWizard
{
    /// <summary>
    /// Interaction logic for CurrentDataPage.xaml
    /// </summary>
    public partial class CurrentDataPage : BaseWizardPage
    {
        private const string TAG = "CurrentDataPage";

        protected override Uri SelfUri => NAVIGATE_URI;

        protected override Controls.TopBarControl TopBarControl { get { return null; } }

        protected override string PageDisplayName => App.GetString("SetupWizard");

        public bool CurrentDataPhoneSelected { get; set; }
        public bool CurrentDataPCSelected { get; set; }
        /// <summary>
        /// Starting with no-sync selected means that, unless the user changes it, both
        /// sync-settings entries are turned off by VerifyPages.
        /// </summary>
        public bool CurrentDataNoSyncSelected { get; set; } = true;

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SetupWizard/CurrentDataPage.xaml", UriKind.Relative);

        public CurrentDataPage()
        {
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        /// <summary>
        /// Entries that use the SyncSettingsPage URI are told apart by their parameters: the
        /// showSource entry stays valid only if the PC choice is set, and the showDevice entry only
        /// if the phone choice is set. An entry with both flags would end up with the phone value,
        /// because that check runs second.
        /// </summary>
        public override void VerifyPages(List<SetupWizardDialog.SetupPage> pages)
        {
            base.VerifyPages(pages);
            if (pages != null)
            {
                foreach (var page in pages)
                {
                    if (page != null && page.Uri.Equals(SyncSettingsPage.NAVIGATE_URI))
                    {
                        if (page.Parameters.GetBool("showSource", false))
                        {
                            page.IsValid = CurrentDataPCSelected;
                        }
                        if (page.Parameters.GetBool("showDevice", false))
                        {
                            page.IsValid = CurrentDataPhoneSelected;
                        }
                    }
                }
            }
        }
    }
}
