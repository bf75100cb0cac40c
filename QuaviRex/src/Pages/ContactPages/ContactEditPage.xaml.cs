using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using static QuaviRex.Database.Userfields;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Edits a contact. The fields are shown on five tabs (details, phone and e-mail, addresses,
    /// custom fields, note), each a tab page hosted in a frame that reads and writes the fields
    /// through this page.
    /// </summary>
    public partial class ContactEditPage : BaseEditPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactEditPage.xaml", UriKind.Relative);
        private const string TAG = "ContactEditPage";
        // Set by the view pages when the address or custom-field area was clicked.
        public const string PARAMETER_SHOW_ADDRESS = "contactEditShowAddress";
        public const string PARAMETER_SHOW_USERFIELDS = "contactEditShowUserfields";

        public static new Size DefaultSize { get { return new Size(900, 650); } }

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("DejaContacts"); } }
        protected override SaveCancelMoreControl SaveCancelMore { get { return SaveCancelMoreControl; } }
        protected override Control FocusInitial { get { return null; } }
        protected override TextBox TemplateNameControl { get { return TextBoxTemplate; } }
        protected override string UserIDField { get { return Contacts.Fields.USERID; } }
        protected override string PrivateField { get { return Contacts.Fields.PRIVATE; } }
        protected override bool SupportsRecordTemplates { get { return true; } }
        protected override string NoteField { get { return Contacts.Fields.NOTES; } }
        // The note is edited on the note tab; the base loads and saves it through the tab's control.
        private ContactEditNotePage NotePage { get { return FrameNote.Content as ContactEditNotePage; } }
        protected override TextBox NoteFieldControl { get { return NotePage?.NoteFieldControl; } }
        protected override RichTextBox RichNoteFieldControl { get { return NotePage?.RichNoteFieldControl; } }
        protected override HtmlEditControls RichNoteFieldEditControl { get { return NotePage?.RichNoteFieldEditControl; } }

        public ContactEditPage()
        {
            InitializeComponent();
            PageRecordType = BaseTable.RecordType.Contact;
            TabItemDetail.Header = App.GetString("Details");
            TabItemPhone.Header = App.GetString("PhoneEmail");
            TabItemAddress.Header = App.GetString("Addresses");
            TabItemCustomFields.Header = App.GetString("CustomFields");
            TabItemNote.Header = App.GetString("Note");
        }

        #region Tabs
        private IEnumerable<Frame> TabFrames
        {
            get { return new Frame[] { FrameDetail, FramePhone, FrameAddress, FrameCustomFields, FrameNote }; }
        }

        /// <summary>
        /// The tab pages are opened once; on a later load (another record, a copy) they are handed
        /// this page again so that they take the new record.
        /// </summary>
        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();
            if (FrameDetail.Content == null)
            {
                FrameDetail.Navigate(ContactEditDetailPage.NAVIGATE_URI);
                FramePhone.Navigate(ContactEditPhonePage.NAVIGATE_URI);
                FrameAddress.Navigate(ContactEditAddressPage.NAVIGATE_URI);
                FrameCustomFields.Navigate(ContactEditCustomFieldsPage.NAVIGATE_URI);
                FrameNote.Navigate(ContactEditNotePage.NAVIGATE_URI);
            }
            else
            {
                foreach (Frame frame in TabFrames)
                {
                    if (frame.Content is BaseEditTabPage tabPage)
                        tabPage.ParentEditPage = this;
                }
            }
            if (Parameters != null && Parameters.GetBool(PARAMETER_OPEN_TO_NOTE, false))
                TabControlContact.SelectedItem = TabItemNote;
            else if (Parameters != null && Parameters.GetBool(PARAMETER_SHOW_ADDRESS, false))
                TabControlContact.SelectedItem = TabItemAddress;
            else if (Parameters != null && Parameters.GetBool(PARAMETER_SHOW_USERFIELDS, false))
                TabControlContact.SelectedItem = TabItemCustomFields;
        }

        private void FrameTab_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Content is BaseEditTabPage tabPage && IsRecordLoaded)
                tabPage.ParentEditPage = this;
            // The note tab loads after the record: it shows the note the base could not hand it.
            if (e.Content is ContactEditNotePage notePage && IsRecordLoaded)
                notePage.NoteFieldControl.Text = GetFieldString(NoteField, "");
        }
        #endregion

        #region Record
        protected override DataTable LoadRecord()
        {
            DataTable table = App.DB.Contacts.GetRecord(RecordID);
            // The tabs show the work, home and other addresses and the labelled phones, which the
            // table keeps in numbered slots.
            if (table != null)
                App.DB.Contacts.AddConvertedFields(table);
            return table;
        }

        protected override bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            base.InitializeDefaultValuesForDataRow(row);
            // The work, home and other coordinates and map types start at zero, as on a stored contact.
            foreach (string fld in Contacts.ConvertedFields.AllAddressFields)
                if (Contacts.ConvertedFields.IsNumber(fld) && row.Table.Columns.Contains(fld))
                    row[fld] = Contacts.ConvertedFields.IsDouble(fld) ? (object)0D : 0L;
            return InitializeDefaultValuesFromDB(row, App.DB.Contacts.DefaultValues);
        }

        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();
            string sMultiCategory = null;
            if (Parameters != null && Parameters.Contains(PARAMETER_CATEGORIES))
                sMultiCategory = Parameters.GetString(PARAMETER_CATEGORIES, null);
            else if (!string.IsNullOrEmpty(Prefs.Contacts.DefaultCategory) && Prefs.Contacts.DefaultCategory != "-")
                sMultiCategory = BaseTable.NormalizeList(Prefs.Contacts.DefaultCategory);
            if (!string.IsNullOrWhiteSpace(sMultiCategory))
            {
                SetFieldString(Contacts.Fields.MULTICATEGORY, sMultiCategory);
                SetFieldString(Contacts.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));
            }
        }

        protected override void InitializeImportedFields()
        {
            base.InitializeImportedFields();
            if (Parameters == null)
                return;
            // A name handed in (e.g. from a mail) is split into its parts.
            string sName = Parameters.GetString(PARAMETER_NAME, null);
            if (!string.IsNullOrWhiteSpace(sName))
                SetNameParts(sName);
            if (Parameters.Contains(PARAMETER_NOTE))
                SetFieldString(Contacts.Fields.NOTES, Parameters.GetString(PARAMETER_NOTE, null));
        }

        private void SetNameParts(string sName)
        {
            string sPrefix, sFirst, sMiddle, sLast, sSuffix;
            if (Contacts.SplitFullName(sName, out sPrefix, out sFirst, out sMiddle, out sLast, out sSuffix))
            {
                SetFieldString(Contacts.Fields.PREFIX, sPrefix);
                SetFieldString(Contacts.Fields.FIRSTNAME, sFirst);
                SetFieldString(Contacts.Fields.MIDDLENAME, sMiddle);
                SetFieldString(Contacts.Fields.LASTNAME, sLast);
                SetFieldString(Contacts.Fields.SUFFIX, sSuffix);
            }
            else
                SetFieldString(Contacts.Fields.LASTNAME, sName);
        }

        public override void SaveRecord()
        {
            base.SaveRecord();
            Log.d(TAG, "SaveRecord() (" + ChangedFields.Count + " changed fields, (IsChanged=" + IsChanged + "))");
            if (!IsSaveAllowed)
                return;

            if (IsTemplate)
            {
                SaveTemplate(App.DB.Contacts.ToTemplate(ChangedFields));
                return;
            }

            if (!(IsChanged || (IsRecordNew && ChangedFields.Count > 0)))
                return;

            // A contact added from the accounts or projects list becomes one.
            if (IsRecordNew && Parameters != null)
            {
                if (Parameters.GetBool("isAccount", false))
                    SetFieldString(Contacts.Fields.COMPANYNAME, Contacts.BuildAccountName(GetFieldString(Contacts.Fields.COMPANYNAME, "")));
                else if (Parameters.GetBool("isProject", false))
                    SetFieldString(Contacts.Fields.COMPANYNAME, Contacts.BuildProjectName(GetFieldString(Contacts.Fields.COMPANYNAME, "")));
            }

            // The full name and file-as follow the name parts unless they were typed in.
            string[] nameFields = { Contacts.Fields.PREFIX, Contacts.Fields.FIRSTNAME, Contacts.Fields.MIDDLENAME, Contacts.Fields.LASTNAME, Contacts.Fields.SUFFIX, Contacts.Fields.COMPANYNAME };
            // A full name typed with no name part (the company aside) is split into the parts.
            if (ChangedFields.ContainsKey(Contacts.Fields.FULLNAME) && !string.IsNullOrWhiteSpace(GetFieldString(Contacts.Fields.FULLNAME, "")) && !nameFields.Take(5).Any(f => ChangedFields.ContainsKey(f)))
                SetNameParts(GetFieldString(Contacts.Fields.FULLNAME, ""));
            if (nameFields.Any(f => ChangedFields.ContainsKey(f)))
            {
                if (!ChangedFields.ContainsKey(Contacts.Fields.FULLNAME))
                    SetFieldString(Contacts.Fields.FULLNAME, Contacts.CreateFullName(GetFieldString(Contacts.Fields.FIRSTNAME), GetFieldString(Contacts.Fields.MIDDLENAME), GetFieldString(Contacts.Fields.LASTNAME), GetFieldString(Contacts.Fields.PREFIX), GetFieldString(Contacts.Fields.SUFFIX)));
                if (!ChangedFields.ContainsKey(Contacts.Fields.DISPLAYTEXT))
                    SetFieldString(Contacts.Fields.DISPLAYTEXT, Contacts.CreateFileAs(GetFieldString(Contacts.Fields.FIRSTNAME), GetFieldString(Contacts.Fields.MIDDLENAME), GetFieldString(Contacts.Fields.LASTNAME), GetFieldString(Contacts.Fields.COMPANYNAME)));
            }

            if (RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !ChangedFields.ContainsKey(Contacts.Fields.USERID))
                ChangedFields[Contacts.Fields.USERID] = App.CurrentUserID;

            Dictionary<string, object> values = new Dictionary<string, object>(ChangedFields);
            // Work, home and other addresses and the labelled phones go back into their slots.
            DataRowView rowView = DataContext as DataRowView;
            if (rowView != null)
                App.DB.Contacts.UpdateConvertedFields(values, rowView.Row);
            else
                App.DB.Contacts.UpdateConvertedFields(values);
            // Other columns the table does not have (shown only) are not written.
            foreach (string sKey in values.Keys.ToList())
                if (!Contacts.Fields.ALL_FIELDS.Contains(sKey))
                    values.Remove(sKey);

            values[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            if (GetFieldLong(Contacts.Fields.CREATEDATE, 0) == 0 || IsCopiedRecord)
                values[Contacts.Fields.CREATEDATE] = values[Contacts.Fields.MODIFIED_HH];

            bool bNew = RecordID == 0;
            LogChangedFields();
            if (bNew)
                RecordID = App.DB.Contacts.AddRecord(values);
            else
                App.DB.Contacts.UpdateRecord(RecordID, values);

            if (bNew)
                OnRecordAdded(BaseTable.RecordType.Contact, RecordID);
            else
                OnRecordChanged(BaseTable.RecordType.Contact, RecordID);

            if (SaveAttachmentItems(PageRecordType, RecordID, AttachmentList.ToList()))
                App.DB.Contacts.TouchRecord(RecordID);
        }

        protected override string GetRecordDisplayString(long lID)
        {
            using (DataTable dt = App.DB.Contacts.GetRecord(lID, new string[] { Contacts.Fields.FULLNAME, Contacts.Fields.COMPANYNAME }))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    string sName = dt.Rows[0][Contacts.Fields.FULLNAME] as string;
                    return string.IsNullOrEmpty(sName) ? (dt.Rows[0][Contacts.Fields.COMPANYNAME] as string ?? "") : sName;
                }
            }
            return "";
        }

        protected override void DeleteRecord()
        {
            if (RecordID != 0)
            {
                App.DB.Contacts.DeleteRecord(RecordID);
                App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(RecordID, BaseTable.RecordType.Anniversary);
                App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(RecordID, BaseTable.RecordType.Birthday);
            }
            OnRecordDeleted(BaseTable.RecordType.Contact, RecordID);
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationContact", GetRecordDisplayString(lID));
        }

        protected override bool IsCopyField(string sField)
        {
            bool bResult = base.IsCopyField(sField);
            if (Contacts.Fields.CREATEDATE.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Contacts.Fields.MODIFIED_HH.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Contacts.Fields.MODIFIED_PC.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Contacts.Fields.ID.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Contacts.Fields.EXTERNAL_ID.Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                Contacts.Fields.WIRELESSID.Equals(sField, StringComparison.InvariantCultureIgnoreCase))
                bResult = false;
            return bResult;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            MoreMode = Prefs.Contacts.ShowMoreByDefault ? SaveCancelMoreBaseControl.MoreModeOption.More : SaveCancelMoreBaseControl.MoreModeOption.LessNone;
        }
        #endregion

        #region Members the tab pages use
        public bool IsHTMLNoteSupported
        {
            get { return Product.IsHTMLNoteSupported && Prefs.General.ShowHTMLControls; }
        }

        /// <summary>Adds the date (and time) stamp to the note at the caret.</summary>
        public new void AddDateTimeStamp(int iColumnIndex, TextBox textBox)
        {
            base.AddDateTimeStamp(iColumnIndex, textBox);
        }

        public new void StartChat(long lUserID, string sMultiUserID)
        {
            base.StartChat(lUserID, sMultiUserID);
        }

        /// <summary>Opens the map of an address, by its coordinates when it has them.</summary>
        public void LaunchMapInBrowser(string sAddress, double dLatitude, double dLongitude)
        {
            LocationViewControl.LaunchMapInBrowser(sAddress, dLatitude, dLongitude);
        }

        private double GetFieldDouble(string sField)
        {
            object value = GetField(sField);
            double dValue;
            if (value == null || value is DBNull)
                return 0;
            if (value is double)
                return (double)value;
            return double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue) ? dValue : 0;
        }

        public string AddressWorkFreeform { get { return GetFieldString(Contacts.ConvertedFields.AddressFreeformWork, ""); } }
        public double AddressWorkLatitude { get { return GetFieldDouble(Contacts.ConvertedFields.AddressLatitudeWork); } }
        public double AddressWorkLongitude { get { return GetFieldDouble(Contacts.ConvertedFields.AddressLongitudeWork); } }
        public string AddressWorkMapFile
        {
            get { return GetFieldString(Contacts.ConvertedFields.AddressMapFileWork, ""); }
            set { SetFieldString(Contacts.ConvertedFields.AddressMapFileWork, value); }
        }
        public string AddressWorkMapFileOther
        {
            get { return GetFieldString(Contacts.ConvertedFields.AddressMapFileOtherWork, ""); }
            set { SetFieldString(Contacts.ConvertedFields.AddressMapFileOtherWork, value); }
        }

        public string AddressHomeFreeform { get { return GetFieldString(Contacts.ConvertedFields.AddressFreeformHome, ""); } }
        public double AddressHomeLatitude { get { return GetFieldDouble(Contacts.ConvertedFields.AddressLatitudeHome); } }
        public double AddressHomeLongitude { get { return GetFieldDouble(Contacts.ConvertedFields.AddressLongitudeHome); } }
        public string AddressHomeMapFile
        {
            get { return GetFieldString(Contacts.ConvertedFields.AddressMapFileHome, ""); }
            set { SetFieldString(Contacts.ConvertedFields.AddressMapFileHome, value); }
        }
        public string AddressHomeMapFileOther
        {
            get { return GetFieldString(Contacts.ConvertedFields.AddressMapFileOtherHome, ""); }
            set { SetFieldString(Contacts.ConvertedFields.AddressMapFileOtherHome, value); }
        }

        public string AddressOtherFreeform { get { return GetFieldString(Contacts.ConvertedFields.AddressFreeformOther, ""); } }
        public double AddressOtherLatitude { get { return GetFieldDouble(Contacts.ConvertedFields.AddressLatitudeOther); } }
        public double AddressOtherLongitude { get { return GetFieldDouble(Contacts.ConvertedFields.AddressLongitudeOther); } }
        public string AddressOtherMapFile
        {
            get { return GetFieldString(Contacts.ConvertedFields.AddressMapFileOther, ""); }
            set { SetFieldString(Contacts.ConvertedFields.AddressMapFileOther, value); }
        }
        public string AddressOtherMapFileOther
        {
            get { return GetFieldString(Contacts.ConvertedFields.AddressMapFileOtherOther, ""); }
            set { SetFieldString(Contacts.ConvertedFields.AddressMapFileOtherOther, value); }
        }

        private List<FieldType> _FieldTypes = null;
        private List<List<string>> _FieldValues = null;

        /// <summary>The type of custom fields 1-20 (index 0 is field 1), as set up in the settings.</summary>
        public List<FieldType> FieldTypes
        {
            get
            {
                if (_FieldTypes == null)
                    RefreshUserFieldInfo();
                return _FieldTypes;
            }
        }

        /// <summary>The choices of custom fields 1-20 that are drop-down lists (index 0 is field 1).</summary>
        public List<List<string>> FieldValues
        {
            get
            {
                if (_FieldValues == null)
                    RefreshUserFieldInfo();
                return _FieldValues;
            }
        }

        /// <summary>Reads the custom field types and choices again (after they were managed).</summary>
        public void RefreshUserFieldInfo()
        {
            List<FieldType> listTypes = Enumerable.Repeat(FieldType.Text, Fields.USERFIELD_MAX).ToList();
            List<List<string>> listValues = Enumerable.Range(0, Fields.USERFIELD_MAX).Select(i => new List<string>()).ToList();
            using (DataTable dt = App.DB.Userfields.GetRecords())
            {
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        long lIndex = row[Fields.USERINDEX] is long ? (long)row[Fields.USERINDEX] : 0;
                        if (lIndex < 1 || lIndex > Fields.USERFIELD_MAX)
                            continue;
                        listTypes[(int)lIndex - 1] = row[Fields.FIELD_TYPE] is long ? (FieldType)(long)row[Fields.FIELD_TYPE] : FieldType.Text;
                        listValues[(int)lIndex - 1] = Utility.StringToList(row[Fields.FIELD_VALUES] as string, ";") ?? new List<string>();
                    }
                }
            }
            _FieldTypes = listTypes;
            _FieldValues = listValues;
            OnPropertyChanged("FieldTypes");
            OnPropertyChanged("FieldValues");
        }
        #endregion

        #region Show
        /// <summary>Opens the contact (0 for a new one) in a modal edit window.</summary>
        public static void ShowAsDialog(Window parent, long lContactID, PageParameters parametersDefault = null)
        {
            Size size = DefaultSize;
            PageParameters parameters = new PageParameters(parametersDefault);
            parameters[PARAMETER_ID] = lContactID;
            DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("DejaContacts"), parameters, SizeToContent.Manual, size, NAVIGATE_URI.ToString() + "_editDialog");
            if (parent != null)
                dialog.Owner = parent;
            dialog.CenterWindowIfNearEdge = true;
            dialog.HideTitleBarOnDeactivate = false;
            dialog.ShowDialog();
        }
        #endregion
    }
}
