/*
 * Lets the user open an online map for a contact's work, home or other address and clear that
 * address's saved map images. The map buttons read the address text and coordinates from the
 * parent contact edit page, which holds all the values, and pass them to its LaunchMapInBrowser
 * method. The delete menu item finds the button whose context menu was opened and clears the
 * map-file property that matches that button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Options;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Interaction logic for ContactEditAddressPage.xaml
    /// </summary>
    public partial class ContactEditAddressPage : BaseEditTabPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactEditAddressPage.xaml", UriKind.Relative);
        private const string TAG = "ContactEditAddressPage";

        protected override Uri SelfUri => NAVIGATE_URI;

        /// <summary>
        /// Cast again on every access; if the parent edit page is not a ContactEditPage, the cast
        /// throws.
        /// </summary>
        private ContactEditPage ContactPage => (ContactEditPage)this.ParentEditPage;

        public ContactEditAddressPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For one address, the street-view button and the main button pass the same freeform text
        /// and the same latitude and longitude.
        /// </summary>
        private void ButtonMapStreetViewWork_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.LaunchMapInBrowser(ContactPage.AddressWorkFreeform, ContactPage.AddressWorkLatitude, ContactPage.AddressWorkLongitude);
        }
        private void ButtonMapMainWork_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.LaunchMapInBrowser(ContactPage.AddressWorkFreeform, ContactPage.AddressWorkLatitude, ContactPage.AddressWorkLongitude);
        }
        private void ButtonMapStreetViewHome_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.LaunchMapInBrowser(ContactPage.AddressHomeFreeform, ContactPage.AddressHomeLatitude, ContactPage.AddressHomeLongitude);
        }
        private void ButtonMapMainHome_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.LaunchMapInBrowser(ContactPage.AddressHomeFreeform, ContactPage.AddressHomeLatitude, ContactPage.AddressHomeLongitude);
        }
        private void ButtonMapStreetViewOther_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.LaunchMapInBrowser(ContactPage.AddressOtherFreeform, ContactPage.AddressOtherLatitude, ContactPage.AddressOtherLongitude);
        }
        private void ButtonMapMainOther_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.LaunchMapInBrowser(ContactPage.AddressOtherFreeform, ContactPage.AddressOtherLatitude, ContactPage.AddressOtherLongitude);
        }

        private void MenuItemDeleteMap_Click(object sender, RoutedEventArgs e)
        {
            // Get the button whose context menu is being executed
            Button buttonContext = null;
            // The menu item reaches its button through MenuItem, then ContextMenu, then Popup,
            // then PlacementTarget. Each step uses "as", so any break in that chain leaves
            // buttonContext null and clears nothing.
            System.Windows.Controls.Primitives.Popup popup = null;
            System.Windows.Controls.ContextMenu contextMenu = null;
            System.Windows.Controls.MenuItem menu = sender as System.Windows.Controls.MenuItem;
            if (menu != null)
                contextMenu = menu.Parent as System.Windows.Controls.ContextMenu;
            if (contextMenu != null)
                popup = contextMenu.Parent as System.Windows.Controls.Primitives.Popup;
            if (popup != null)
                buttonContext = popup.PlacementTarget as Button;

            if (buttonContext != null) {
                // A street-view button clears the address's "MapFileOther" property and a main
                // button clears its "MapFile" property. Setting a property to an empty string is
                // how this page removes a map; an unmatched button changes nothing.
                if (buttonContext == ButtonMapStreetViewWork)
                    ContactPage.AddressWorkMapFileOther = "";
                else if (buttonContext == ButtonMapMainWork)
                    ContactPage.AddressWorkMapFile = "";
                else if (buttonContext == ButtonMapStreetViewHome)
                    ContactPage.AddressHomeMapFileOther = "";
                else if (buttonContext == ButtonMapMainHome)
                    ContactPage.AddressHomeMapFile = "";
                else if (buttonContext == ButtonMapStreetViewOther)
                    ContactPage.AddressOtherMapFileOther = "";
                else if (buttonContext == ButtonMapMainOther)
                    ContactPage.AddressOtherMapFile = "";
            }
        }
    }
}
