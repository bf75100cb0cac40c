using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Dialogs;
using System.IO;
using QuaviRex.Controls;
using QuaviRex.Pages.TemplatePages;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for TemplateSettingsPage.xaml
    /// </summary>
    public partial class TemplateSettingsPage : BaseSettingsPage
    {
        #region XAML Navigation Pieces

        /// <summary>
        /// The URI that should be used when navigating to this Page
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/TemplateSettingsPage.xaml", UriKind.Relative);

        /// <summary>
        /// Get the URI for this Page, used for navigation using XAML pieces
        /// We've overridden it to use the standard defined above
        /// </summary>
        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        #endregion

        #region Debug Tag

        /// <summary>
        /// The tag for debugging
        /// </summary>
        private const string TAG = "SettingsTemplates";

        #endregion

        #region Set Up

        /// <summary>
        /// Constructor
        /// </summary>
        public TemplateSettingsPage()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        /// <summary>
        /// Gets the top bar control, and we don't want a top bar, so we return null
        /// </summary>
        protected override TopBarControl TopBarControl
        {
            get { return null; }
        }

        /// <summary>
        /// Get the display name for this page for the parent window title
        /// </summary>
        /// <returns></returns>
        protected override string PageDisplayName
        {
            // TAG also serves as the resource key for the page title.
            get { return App.GetString(TAG); }
        }

        public string DocumentTemplatesFolder
        {
            // Reads App.TemplatesPath instead of the stored preference, so after a reset this
            // shows whatever path the app falls back to.
            get { return App.TemplatesPath; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Document Templates Folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDocumentTemplatesFolder_Click(object sender, RoutedEventArgs e)
        {
            DialogFolderBrowser dialog = new DialogFolderBrowser();
            dialog.Folder = App.TemplatesPath;
            dialog.Title = App.GetString("DocumentTemplatesFolder");
            if (dialog.ShowDialog(ParentWindow))
            {
                string selectedPath = dialog.Folder;
                // An empty selection leaves the current setting as it is.
                if (string.IsNullOrEmpty(selectedPath))
                {
                    return;
                }
                else if (!Directory.Exists(selectedPath))
                {
                    // A folder that does not exist yet is created before it is saved. Errors from
                    // CreateDirectory are not caught here.
                    Directory.CreateDirectory(selectedPath);
                }

                Prefs.Templates.TemplatesPath = selectedPath;
                // DocumentTemplatesFolder has no backing field, so the change must be raised by
                // hand to refresh the binding.
                OnPropertyChanged(nameof(DocumentTemplatesFolder));
            }
        }

        /// <summary>
        /// Reset the Document Templates Path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItemDocumentTemplatesFolderReset_Click(object sender, RoutedEventArgs e)
        {
            // Setting null clears the custom folder, which leaves App.TemplatesPath to decide the
            // path.
            Prefs.Templates.TemplatesPath = null;
            OnPropertyChanged(nameof(DocumentTemplatesFolder));
        }

        private void ButtonEmailAndDocumentTemplates_Click(object sender, RoutedEventArgs e)
        {
            TemplateListPage.ShowAsDialog(ParentWindow);
        }

        #endregion
    }
}
