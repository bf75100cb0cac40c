/*
 * Code-behind for the deal settings page: it makes the page its own binding source, exposes the
 * helper's installation flag so the markup can react to it, and opens the custom deal fields
 * dialog when its button is clicked.
 */
using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using Microsoft.Win32;
using QuoteWerksHelper;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for DealSettingsPage.xaml
    /// </summary>
    public partial class DealSettingsPage : BaseSettingsPage
    {
        private const string TAG = "DealSettingsPage";

        #region Variables

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/DealSettingsPage.xaml", UriKind.Relative);

        #endregion

        #region Properties

        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        protected override TopBarControl TopBarControl
        {
            get { return null; }
        }

        protected override string PageDisplayName
        {
            get { return App.GetString("SettingsDeal"); }
        }

        public bool IsQuoteWerksInstalled
        {
            // This property keeps no copy; each read goes straight to Helper.IsInstalled.
            get { return QuoteWerksHelper.Helper.IsInstalled; }
        }

        #endregion

        #region Startup

        public DealSettingsPage()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach IsQuoteWerksInstalled and the inherited page
            // properties directly.
            DataContext = this;
        }

        #endregion

        private void ButtonCustomDealsFields_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonCustomDealsFields_Click()");
            // ParentWindow is handed to the dialog, and nothing is read back from it here.
            UserFieldsDealsPage.ShowDialog(ParentWindow);
        }
    }
}
