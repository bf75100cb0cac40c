using QuaviRex.Database;
using QuaviRex.Dialogs;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Interaction logic for ContactEditGroupPage.xaml
    /// </summary>
    public partial class ContactEditGroupPage : BaseEditPage
    {
        // The unique key used to identify this page
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactEditGroupPage.xaml", UriKind.Relative);

        // The debug tag used for logging
        private const string TAG = "ContactEditGroupPage";
 
        // The uri of this file
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        // Override to support/hide the top bar of the page
        protected override Controls.TopBarControl TopBarControl { get { return null; } }

        // Override to get access to the Save/Cancel/More buttons
        protected override Controls.SaveCancelMoreControl SaveCancelMore { get { return this.SaveCancelMoreControl; } }

        // Override to set the first control that should have focus
        protected override Control FocusInitial { get { return TextBoxName; } }

        // Override to return the control used to enter the templatename
        protected override TextBox TemplateNameControl { get { return null; } }

        // Override to get the display name for this page
        protected override string PageDisplayName { get { return App.GetString("DejaContacts"); } }

        // Override to get the name of the userID field
        protected override string UserIDField { get { return PARAMETER_USER_ID; } }

        // Override to specifiy whether or not we support record templates on this page
        protected override bool SupportsRecordTemplates { get { return false; } }

        // Sets the default page size
        public static Size DefaultSize { get { return new Size(1100, 0); } }

        // Constructor
        public ContactEditGroupPage()
        {
            InitializeComponent();
            this.PageRecordType = BaseTable.RecordType.Contact;
        }

        protected override DataTable LoadRecord()
        {
            return App.DB.Contacts.GetRecord(RecordID);
        }

        // Do the actual save of the record
        public override void SaveRecord()
        {
            base.SaveRecord();

            Log.d(TAG, "SaveRecord() (" + this.ChangedFields.Count.ToString() + " changed fields, (IsChanged=" + this.IsChanged + "))");

            // A new record is saved only if at least one field was set, so an untouched new group
            // creates no row. The window closes either way.
            if (IsChanged || (IsRecordNew && ChangedFields.Count > 0)) {
                // Prepare for saving
                VerifyName();
                // File-as is rebuilt only when it is still empty after VerifyName.
                if (string.IsNullOrEmpty(GetFieldString(2)))
                    SetFieldString(2, Contacts.CreateFileAs(GetFieldString(13), GetFieldString(16), GetFieldString(15), GetFieldString(77)));
                // Set only when something is being saved; createDate reuses this same value when
                // it is zero, so a new record gets matching create and modified times.
                ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow); // If we have changes, set that modified is h/h time that this occured.

                if (GetFieldLong("createDate") == 0)
                    ChangedFields["createDate"] = ChangedFields["modifiedHH"];
                // Captured before the save, because AddRecord assigns RecordID and the
                // added/changed notification must reflect the state beforehand.
                bool bAdding = RecordID == 0;

                // Save it
                LogChangedFields();
                if (RecordID == 0)
                    RecordID = App.DB.Contacts.AddRecord(ChangedFields);
                else
                    App.DB.Contacts.UpdateRecord(RecordID, ChangedFields);

                if (bAdding)
                    OnRecordAdded(BaseTable.RecordType.Contact, RecordID);
                else
                    OnRecordChanged(BaseTable.RecordType.Contact, RecordID);
            }

            this.ParentWindow.Close();
        }

        protected override string GetRecordDisplayString(long lID)
        {
            string strReturn = "";
            using (DataTable records = App.DB.Contacts.GetRecord(lID)) {
                if (records != null) {
                    DataRow row = records.Rows.Count > 0 ? records.Rows[0] : null;
                    if (row != null) {
                        // Get the display string
                        strReturn = (string)row["fullName"];
                        if (string.IsNullOrEmpty(strReturn))
                            strReturn = (string)row["companyName"];
                    }
                    row = null;
                }
            }
            return strReturn;
        }

        // Do the actual deletion of the record
        protected override void DeleteRecord()
        {
            if (RecordID != 0)
                App.DB.Contacts.DeleteRecord(RecordID);
            // The deleted notification is raised even when RecordID is 0 and nothing was removed
            // from the database.
            OnRecordDeleted(BaseTable.RecordType.Contact, RecordID);
        }

        // Return the message to be shown when deleting this record
        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationContact", GetRecordDisplayString(lID));
        }

        /// <summary>
        /// A non-blank name without a case-insensitive "Group:" prefix gets "Group: " prepended, so
        /// "Friends" becomes "Group: Friends". Blank names are left alone. Full name and file-as
        /// are then always rebuilt from the possibly prefixed name.
        /// </summary>
        private void VerifyName()
        {
            // Make sure the name starts with 'Group:'
            string strName = GetFieldString(15);
            if (!string.IsNullOrWhiteSpace(strName) && !strName.StartsWith("Group:", StringComparison.InvariantCultureIgnoreCase)) {
                strName = "Group: " + strName;
                SetFieldString(15, strName);
            }

            // And set the other fields
            SetFieldString(102, Contacts.CreateFullName(GetFieldString(13), GetFieldString(16), GetFieldString(15), GetFieldString(50), GetFieldString(52)));
            SetFieldString(2, Contacts.CreateFileAs(GetFieldString(13), GetFieldString(16), GetFieldString(15), GetFieldString(77)));
        }

        protected override bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            base.InitializeDefaultValuesForDataRow(row);
            return this.InitializeDefaultValuesFromDB(row, App.DB.Contacts.DefaultValues);
        }

        // Called when the page has loaded
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Make sure that we're using the correct edit mode by default
            MoreMode = this.Prefs.Contacts.ShowMoreByDefault ? Controls.SaveCancelMoreBaseControl.MoreModeOption.Less : Controls.SaveCancelMoreBaseControl.MoreModeOption.More;
        }

        // Displays this dialog modal
        public static void Show(Window parent, long lContactGroupID, PageParameters parametersDefault = null)
        {
            // When opening the page, show it as appropriate
            Size size = ContactEditGroupPage.DefaultSize;
            // DefaultSize has width 1100 and height 0, so the window keeps that width and sizes
            // its height to the content.
            SizeToContent sizeType = (size.Width > 0 && size.Height > 0) ? SizeToContent.Manual :
                                            (size.Width > 0) ? SizeToContent.Height :
                                            (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;

            // Add the record we want to edit to the list of parameters
            PageParameters parameters = new PageParameters(parametersDefault);
            // No ID is passed for 0, which opens the page for a new group.
            if (lContactGroupID != 0)
                parameters[BaseEditPage.PARAMETER_ID] = lContactGroupID;

            // Show it
            DialogWindow dlg = new DialogWindow(NAVIGATE_URI, App.GetString("DejaContacts"), parameters, sizeType, size);
            if (parent != null)
                dlg.Owner = parent;
            dlg.CenterWindowIfNearEdge = true;
            dlg.ShowDialog();
        }
    }
}
