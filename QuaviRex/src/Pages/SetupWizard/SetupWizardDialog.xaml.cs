/*
 * Hosts the setup wizard by building an ordered list of page entries once and moving a Frame
 * through them by index. Each entry carries a URI, optional parameters and an IsValid flag; a
 * page's VerifyPages may clear that flag, and Next and Previous skip any entry whose flag is
 * cleared. Next first asks the current BaseWizardPage whether it may leave and lets it revise the
 * entries, then navigates to the next valid one, or calls Finish from the last entry. After each
 * load the frame's back stack is emptied, and the page receives the parameters passed as
 * navigation extra data.
 */
using QuaviRex.Converters;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Pages.SettingPages;
using SourceChord.FluentWPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace QuaviRex.Pages.SetupWizard
{
    /// <summary>
    /// Interaction logic for SetupWizardDialog.xaml
    /// </summary>
    public partial class SetupWizardDialog : AcrylicWindow
    {
        private const string TAG = "SetupWizardDialog";

        /// <summary>
        /// One wizard step. IsValid starts true and is changed only by pages through VerifyPages.
        /// </summary>
        public class SetupPage
        {
            public Uri Uri { get; set; }
            public PageParameters Parameters { get; set; }
            public bool IsValid { get; set; } = true;

            public SetupPage(Uri uri) : this(uri, null)
            {

            }

            public SetupPage(Uri uri, PageParameters parameters)
            {
                Uri = uri;
                Parameters = parameters;
            }
        }

        private List<SetupPage> SetupPages { get; set; }

        private int SetupPageIndex { get; set; }

		/// <summary>
		/// Compares against the raw list length and ignores IsValid: with 6 entries and index 4 it
		/// returns true even if entry 5 has been switched off.
		/// </summary>
		public bool CanGoNext
        {
            get {
                if (SetupPages == null)
                    return false;

                return SetupPageIndex + 1 < SetupPages.Count;
			}
        }

        public bool CanGoPrevious
        {
            get
            {
                if (SetupPages == null)
                    return false;

                return SetupPageIndex > 0;
            }
        }

        /// <summary>
        /// Indexes the list directly, so it relies on SetupPageIndex being inside the list's range.
        /// </summary>
        public Uri CurrentSetupPageUri
        {
            get
            {
                return SetupPages[SetupPageIndex].Uri;
            }
        }

        public BasePage CurrentPage
        {
            get
            {
                // Null while the frame holds no content or holds something other than a BasePage.
                return MainFrame.Content as BasePage;
            }
        }

        public SetupWizardDialog()
        {
            InitializeComponent();

            InitializeSetupPages();

            // Setting Source passes no extra data, which the first (welcome) entry does not need,
            // since it has no parameters.
            MainFrame.Source = SetupPages[SetupPageIndex].Uri;
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadCompleted is hooked only once the window has loaded.
            MainFrame.NavigationService.LoadCompleted += NavigationService_LoadCompleted;
        }

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Raises change notifications so that controls bound to the navigation flags refresh
            // after each page load.
            OnPropertyChanged("CanGoNext");
            OnPropertyChanged("CanGoPrevious");

            if (MainFrame.Content is BasePage)
            {
                var page = (BasePage)MainFrame.Content;
                // ExtraData is the parameters object that Next or Previous passed to
                // MainFrame.Navigate; for any other load the as-cast gives null.
                page.Parameters = e.ExtraData as PageParameters;
            }

            // Removes every journal entry, so the frame's own back navigation cannot take the user
            // somewhere other than where SetupPageIndex points.
            while (MainFrame.CanGoBack)
            {
                var entry = MainFrame.RemoveBackEntry();
                while (entry != null)
                {
                    entry = MainFrame.CanGoBack ? MainFrame.RemoveBackEntry() : null;
                }
            }
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            Next();
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            Previous();
        }

        private void ButtonFinish_Click(object sender, RoutedEventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Walks backward past entries that have IsValid cleared. With entries Welcome, Style,
        /// Data, Source (off), Device, going back from index 4 moves to 3, skips it, and navigates
        /// to Data at 2.
        /// </summary>
        public void Previous()
        {
            if (SetupPageIndex > 0)
            {
                SetupPageIndex--;
                while (SetupPageIndex >= 0)
                {
                    if (SetupPages[SetupPageIndex].IsValid)
                    {
                        MainFrame.Navigate(SetupPages[SetupPageIndex].Uri, SetupPages[SetupPageIndex].Parameters);
                        return;
                    }
                    SetupPageIndex--;
                }
			}
        }

        public void Next()
        {
            // A page that refuses to leave gets OnNextFailed and the index stays where it is.
            if (CurrentPage is BaseWizardPage wizard)
            {
                if (!wizard.IsNextValid) {
                    wizard.OnNextFailed();
                    return;
                }
                // VerifyPages runs before the index moves so that its IsValid changes take effect
                // in the skip loop below.
                wizard.VerifyPages(SetupPages);
            }

            if (SetupPages.Count > SetupPageIndex + 1)
            {
                SetupPageIndex++;

                // Example: leaving CurrentDataPage with no-sync chosen turns off both sync
                // entries, so the loop lands on the DejaDesktop entry or the Finish entry.
                while (SetupPageIndex < SetupPages.Count)
                {
                    if (SetupPages[SetupPageIndex].IsValid)
                    {
                        MainFrame.Navigate(SetupPages[SetupPageIndex].Uri, SetupPages[SetupPageIndex].Parameters);
                        return;
                    }
                    SetupPageIndex++;
                }
            }
            else
            {
                // On the last entry, Next acts as Finish.
                Finish();
            }
        }

        /// <summary>
        /// Shows the ready-to-sync prompt only when either the source sync profile or the device
        /// sync profile is set to something other than None, then closes the window.
        /// </summary>
        public void Finish()
        {
            // Close the wizard
            // Syncnow
            if (App.Prefs.Sync.SourceProfile != QuaviRex.Prefs.SyncPrefs.SyncProfileTarget.None
                || App.Prefs.Sync.DeviceProfile != QuaviRex.Prefs.SyncPrefs.SyncProfileTarget.None)
            {
                SyncHelper.ReadyForSyncPrompt();
            }

            this.Close();
        }

        /// <summary>
        /// The order is Welcome, CRMStyle, CurrentData, source sync, device sync, DejaDesktop,
        /// Finish, with the source-sync and DejaDesktop entries added only under their conditions.
        /// Both sync entries share one URI and differ in their showSource and showDevice flags.
        /// </summary>
        private void InitializeSetupPages()
        {
            PageParameters parameters = null;
            SetupPages = new List<SetupPage>();
            SetupPageIndex = 0;

            // Setup Welcome Page
            SetupPages.Add(new SetupPage(WelcomePage.NAVIGATE_URI));

            // Setup CRMStyle Page
            SetupPages.Add(new SetupPage(CRMStylePage.NAVIGATE_URI));

            // Setup Current Data Page
            SetupPages.Add(new SetupPage(CurrentDataPage.NAVIGATE_URI));

            // The source-sync entry is left out entirely when either of these two registration
            // flags is set.
            if (!Helpers.Registration.IsDPCGoogle && !Helpers.Registration.IsDPCFree)
            {
                // Sync Source Settings
                parameters = new PageParameters();
                parameters.Add("showSource", true);
                parameters.Add("showDevice", false);
                parameters.Add("showHandledBy", false);
                parameters.Add("showHeader", false);
                parameters.Add("showDownloadOnlyIfNotInstalled", true);
                SetupPages.Add(new SetupPage(SyncSettingsPage.NAVIGATE_URI, parameters));
            }
            // Sync Device Settings
            parameters = new PageParameters();
            parameters.Add("showSource", false);
            parameters.Add("showDevice", true);
            parameters.Add("showHandledBy", false);
            parameters.Add("showHeader", false);
            parameters.Add("showDownloadOnlyIfNotInstalled", true);
            SetupPages.Add(new SetupPage(SyncSettingsPage.NAVIGATE_URI, parameters));

            // Setup DejaDesktop Page
            if (DejaDesktopHelper.IsInstalled || DejaDesktopHelper.RunOnStartup)
            {
                SetupPages.Add(new SetupPage(DejaDesktopPage.NAVIGATE_URI));
            }

            // Setup Finish Page
            SetupPages.Add(new SetupPage(FinishPage.NAVIGATE_URI));
        }

        public void AddSourceSettingsPage()
        {
        }

        public void AddDeviceSettingsPage()
        {
        }
    }
}
