/*
 * Edits a contact's picture, name parts, time zone, chat and linked contacts on one tab of the
 * contact edit page. Every edit goes through the base page's GetField/SetField accessors, so
 * changes land in the record that the parent page saves. The picture is stored in the
 * "pictureFile" field as a path relative to the contact picture folder. Name parts go out to a
 * dialog and come back only if the user confirms it. Time-zone choices are built once for each
 * page instance and then reused.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Options;
using Microsoft.Win32;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Interaction logic for ContactEditDetailPage.xaml
    /// </summary>
    public partial class ContactEditDetailPage : BaseEditTabPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactEditDetailPage.xaml", UriKind.Relative);
        private const string TAG = "ContactEditDetailPage";

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        public ContactEditPage ContactPage { get { return (ContactEditPage)this.ParentEditPage; } }

        private List<BaseOption<string>> _TimeZoneOptions = null;
        public List<BaseOption<string>> TimeZoneOptions
        {
            get
            {
                // Built on first read and cached. The first entry is "Unknown" with an empty
                // value. Then comes each system zone whose Windows id maps to a non-empty standard
                // id, shown by its Windows display name but stored as the standard id. Zones with
                // no mapping are skipped.
                if (_TimeZoneOptions == null) {
                    _TimeZoneOptions = new List<BaseOption<string>>();
                    _TimeZoneOptions.Add(new BaseOption<string>(App.GetString("Unknown"), ""));
                    foreach (TimeZoneInfo windowsTimeZone in TimeZoneInfo.GetSystemTimeZones()) {
                         string standardID = QuaviRex.Helpers.TimeZoneHelper.WindowsIDToStandardID(windowsTimeZone.Id);
                        if (!string.IsNullOrEmpty(standardID))
                            _TimeZoneOptions.Add(new BaseOption<string>(windowsTimeZone.DisplayName, standardID));
                    }
                }
                return _TimeZoneOptions;
            }
        }

        public ContactEditDetailPage()
        {
            InitializeComponent();
        }

        private void ButtonPicture_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "*.*";
            dlg.Filter = "All Images|*.bmp;*.gif;*.ico;*.jpg;*jpeg;*.png;*.tiff;*.wmp|All Files (*.*)|*.*";

            // ShowDialog returns a nullable bool, and only an explicit true goes on. Cancelling
            // leaves the field unchanged.
            bool? result = dlg.ShowDialog();
            if (result == true) {
                string localFile = App.GetPicturePath(dlg.FileName, true);
                // A blank result from GetPicturePath stores nothing, so the old picture stays.
                if (!string.IsNullOrWhiteSpace(localFile)) {
                    // Only the file name is kept, joined to the picture folder name. A local file
                    // ending in "face.png" is stored as ContactPictureFolderName combined with
                    // "face.png".
                    SetFieldString("pictureFile", System.IO.Path.Combine(App.ContactPictureFolderName, System.IO.Path.GetFileName(localFile)));
                }
            }
        }
        /// <summary>
        /// The name in its parts (and nickname, file-as); the full name follows them.
        /// </summary>
        private void ButtonNameParts_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the current field values, and DISPLAYTEXT is shown as FileAs.
            DialogContactEditNameParts dialog = new DialogContactEditNameParts()
            {
                Prefix = GetFieldString(Contacts.Fields.PREFIX),
                FirstName = GetFieldString(Contacts.Fields.FIRSTNAME),
                MiddleName = GetFieldString(Contacts.Fields.MIDDLENAME),
                LastName = GetFieldString(Contacts.Fields.LASTNAME),
                Suffix = GetFieldString(Contacts.Fields.SUFFIX),
                Nickname = GetFieldString(Contacts.Fields.NICKNAME),
                FileAs = GetFieldString(Contacts.Fields.DISPLAYTEXT),
                FullName = GetFieldString(Contacts.Fields.FULLNAME),
            };
            dialog.Owner = ParentWindow;
            dialog.ShowDialog();
            // Any result other than confirmation returns before a single field is written.
            if (!dialog.Result)
                return;
            // All eight fields are written back, including ones the user left unchanged.
            SetFieldString(Contacts.Fields.PREFIX, dialog.Prefix);
            SetFieldString(Contacts.Fields.FIRSTNAME, dialog.FirstName);
            SetFieldString(Contacts.Fields.MIDDLENAME, dialog.MiddleName);
            SetFieldString(Contacts.Fields.LASTNAME, dialog.LastName);
            SetFieldString(Contacts.Fields.SUFFIX, dialog.Suffix);
            SetFieldString(Contacts.Fields.NICKNAME, dialog.Nickname);
            SetFieldString(Contacts.Fields.DISPLAYTEXT, dialog.FileAs);
            SetFieldString(Contacts.Fields.FULLNAME, dialog.FullName);
        }

        private void ButtonRemovePicture_Click(object sender, RoutedEventArgs e)
        {
            // An empty string is how this page records that there is no picture.
            SetFieldString("pictureFile", "");
        }

        /// <summary>
        /// Called when the chat button is clicked
        /// </summary>
        protected void ButtonChat_Click(object sender, RoutedEventArgs e)
        {
            // If there is no parent page, the "?." skips the call and nothing happens.
            ContactPage?.StartChat(GetFieldLong("userID"), GetFieldString("multiUserID"));
        }

        private void LinkContactEditControl_LinkClicked(object source, LinkContactEditControl.LinkClickedArgs e)
        {
            // Opens the linked contact in a view dialog, owned by this page's window and chosen by
            // the ID carried in the click arguments.
            ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
        }
    }
}
