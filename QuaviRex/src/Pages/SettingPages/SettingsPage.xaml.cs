using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;

using QuaviRex.Controls;
using QuaviRex.Options;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// The settings screen: a list of the settings pages on the left and the chosen page in a
    /// frame on the right. Settings pages open other settings pages in the same frame through
    /// SetViewPage.
    /// </summary>
    public partial class SettingsPage : BasePage
    {
        private const string TAG = "SettingsPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/SettingsPage.xaml", UriKind.Relative);

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("Settings"); } }

        /// <summary>The settings page shown in the frame, or null before the first one loads.</summary>
        public BasePage CurrentPage
        {
            get { return SettingsFrame.Content as BasePage; }
        }

        private bool _SkipSelectionNavigate = false;

        public SettingsPage()
        {
            InitializeComponent();
            ListBoxSettings.ItemsSource = SettingsOptions;
        }

        /// <summary>
        /// The settings pages offered in the list. Pages for parts the product leaves out, or the
        /// user turned off, are not listed; pages opened from another settings page (fonts, user
        /// fields, user management, AWeber) are not listed either.
        /// </summary>
        private static List<BaseOption<Uri>> SettingsOptions
        {
            get
            {
                List<BaseOption<Uri>> list = new List<BaseOption<Uri>>();
                list.Add(new BaseOption<Uri>(App.GetString("SettingsGeneral"), GeneralSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsDisplay"), DisplaySettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsBackground"), BackgroundSettingsPage.NAVIGATE_URI));
                if (Product.IsDashboardSupportedOrTrial)
                    list.Add(new BaseOption<Uri>(App.GetString("SettingsDashboard"), DashboardSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsContact"), ContactSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsCalendar"), EventSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsTask"), TaskSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsMemo"), MemoSettingsPage.NAVIGATE_URI));
                if (Product.IncludeDeals)
                    list.Add(new BaseOption<Uri>(App.GetString("SettingsDeal"), DealSettingsPage.NAVIGATE_URI));
                if (Product.IncludeHistories)
                    list.Add(new BaseOption<Uri>(App.GetString("SettingsJournal"), HistorySettingsPage.NAVIGATE_URI));
                if (Product.IncludeExpenses)
                    list.Add(new BaseOption<Uri>(App.GetString("SettingsExpense"), ExpenseSettingsPage.NAVIGATE_URI));
                if (Product.IncludeCategories)
                    list.Add(new BaseOption<Uri>(App.GetString("SettingsCategory"), CategorySettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsAlarm"), AlarmSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsTemplate"), TemplateSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsPrivacy"), PrivacySettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsPinnedWindows"), PinnedSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsSync"), SyncSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsDatabase"), DatabaseSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsRegistration"), RegistrationSettingsPage.NAVIGATE_URI));
                list.Add(new BaseOption<Uri>(App.GetString("SettingsSupport"), LoggingAndSupportPage.NAVIGATE_URI));
                return list;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The first page is opened only on the first load; a page coming back from the cache
            // keeps the settings page it showed.
            if (SettingsFrame.Content == null && ListBoxSettings.Items.Count > 0 && ListBoxSettings.SelectedIndex < 0)
                ListBoxSettings.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the settings page at uriPage in the frame and marks it in the list when it is one
        /// of the listed pages.
        /// </summary>
        public void SetViewPage(Uri uriPage)
        {
            if (uriPage == null)
                return;
            Log.d(TAG, "SetViewPage(" + uriPage + ")");
            _SkipSelectionNavigate = true;
            ListBoxSettings.SelectedIndex = -1;
            for (int i = 0; i < ListBoxSettings.Items.Count; i++)
            {
                BaseOption<Uri> option = ListBoxSettings.Items[i] as BaseOption<Uri>;
                if (option != null && option.Value.Equals(uriPage))
                {
                    ListBoxSettings.SelectedIndex = i;
                    break;
                }
            }
            _SkipSelectionNavigate = false;
            SettingsFrame.Navigate(uriPage);
        }

        private void ListBoxSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_SkipSelectionNavigate)
                return;
            BaseOption<Uri> option = ListBoxSettings.SelectedItem as BaseOption<Uri>;
            if (option != null && option.Value != null)
                SettingsFrame.Navigate(option.Value);
        }

        private void SettingsFrame_Navigated(object sender, NavigationEventArgs e)
        {
            BasePage page = e.Content as BasePage;
            if (page != null)
            {
                page.LoadedUri = e.Uri;
                page.ParentBasePage = this;
            }
            // The frame keeps no back history: the list is the only way between pages.
            while (SettingsFrame.CanGoBack)
                SettingsFrame.RemoveBackEntry();
        }
    }
}
