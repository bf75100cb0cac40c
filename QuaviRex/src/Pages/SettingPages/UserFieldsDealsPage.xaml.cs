using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Controls;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for UserFieldsDealsPage.xaml
    /// </summary>
    public partial class UserFieldsDealsPage : BaseSettingsPage
    {
        #region XAML Navigation Pieces

        /// <summary>
        /// The URI that should be used when navigating to this Page
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/UserFieldsDealsPage.xaml", UriKind.Relative);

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
        private const string TAG = "UserFieldsDealsPage";

        #endregion

        #region Set Up

        /// <summary>
        /// Constructor
        /// </summary>
        public UserFieldsDealsPage()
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
            get { return App.GetString("SettingsUserFields"); }
        }

        #endregion

        #region Dialog

        /// <summary>
        /// Show the Page as a Dialog
        /// </summary>
        /// <param name="owner"></param>
        public static void ShowDialog(Window owner)
        {
            // The dialog hosts this same page by navigating to NAVIGATE_URI, so a new page
            // instance is created inside it.
            DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("SettingsUserFields"));
            // Owner is set only when one is given; without an owner the dialog opens unparented.
            if(owner != null)
            {
                dialog.Owner = owner;
            }
            dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
            dialog.CloseOnEscape = true;
            // Blocks until the dialog closes; the result is ignored, so the caller cannot tell OK
            // from Cancel.
            dialog.ShowDialog();
        }

        #endregion
    }
}
