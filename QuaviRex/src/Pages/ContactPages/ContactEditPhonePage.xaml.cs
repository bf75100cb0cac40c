/*
 * Code-behind for an edit tab page that reports its own relative XAML address and reaches its
 * parent edit page as a ContactEditPage.
 */
using System;
using System.Windows;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// ContactEditPhonePage.xaml 的交互逻辑
    /// </summary>
    public partial class ContactEditPhonePage : BaseEditTabPage
    {
        private const string TAG = nameof(ContactEditPhonePage);

        public static readonly Uri NAVIGATE_URI = new Uri(@"/Pages/ContactPages/ContactEditPhonePage.xaml", UriKind.Relative);
        protected override Uri SelfUri => NAVIGATE_URI;

        /// <summary>
        /// The cast throws InvalidCastException whenever the parent is another page type.
        /// </summary>
        private ContactEditPage ContactPage => (ContactEditPage)ParentEditPage;

        public ContactEditPhonePage()
        {
            // Builds the controls declared in the XAML, so they exist before use.
            InitializeComponent();
        }
    }
}
