using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// The contacts in a grid: one row per contact with the columns the user picked, editable in
    /// place, filtered like the contact list.
    /// </summary>
    public partial class ContactDataGridPage : BaseDataGridPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactDataGridPage.xaml", UriKind.Relative);

        private const string TAG = "ContactDataGridPage";

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override DataGrid DataGridControl { get { return DataGridRecords; } }
        protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
        protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
        protected override Uri NavigationUriListPage { get { return ContactListPage.NAVIGATE_URI; } }
        protected override Uri EditPageUri { get { return ContactEditPage.NAVIGATE_URI; } }
        protected override Uri ViewPageUri { get { return ContactViewPage.NAVIGATE_URI; } }
        protected override string IDField { get { return Contacts.Fields.ID; } }
        protected override string UserField { get { return Contacts.Fields.USERID; } }
        protected override string MultiUserField { get { return Contacts.Fields.MULTIUSERID; } }
        protected override string CategoryField { get { return Contacts.Fields.CATEGORY; } }
        protected override string MultiCategoryField { get { return Contacts.Fields.MULTICATEGORY; } }
        protected override string NoteField { get { return Contacts.Fields.NOTES; } }
        protected override string PageDisplayName { get { return App.GetString("DejaContacts"); } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
        protected override SearchListControl SearchControl { get { return SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
        protected override string ReportName { get { return App.GetString("ContactReport"); } }

        protected override string GridSelectedFields
        {
            get { return Prefs.Contacts.GridFieldList; }
            set { Prefs.Contacts.GridFieldList = value; }
        }

        public ContactDataGridPage()
            : base()
        {
            InitializeComponent();
            PageRecordType = BaseTable.RecordType.Contact;
            AddDBTableMonitor(Contacts.TABLE_NAME);
        }

        private static void AddClause(ref string sSelection, string sClause)
        {
            sSelection = string.IsNullOrEmpty(sSelection) ? "(" + sClause + ")" : "(" + sSelection + ") AND (" + sClause + ")";
        }

        protected override DataTable LoadRecords()
        {
            string sSelection = "";
            List<string> listArgs = new List<string>();
            List<string> listArgsTemp;
            int iLimit = 0;

            if (App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive)
            {
                AddClause(ref sSelection, Contacts.Fields.PRIVATE + "=?");
                listArgs.Add("0");
            }

            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string sCategory = App.DB.Contacts.GetSelectCategoryFilter(Contacts.Fields.MULTICATEGORY, CategoryFilterList, out listArgsTemp, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(sCategory) && listArgsTemp != null)
                {
                    AddClause(ref sSelection, sCategory);
                    listArgs.AddRange(listArgsTemp);
                }
            }

            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string[] arrCategories = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;
                string sSearch = Contacts.BuildSearchSelection(Prefs.Contacts.SearchField, SearchText, out listArgsTemp,
                    Prefs.App.OptimizeLargeDBSearches && App.DB.Contacts.IsTableLarge, arrCategories, false, false,
                    Prefs.Contacts.SearchBy == ContactsPrefs.SearchByOption.Partial);
                if (!string.IsNullOrEmpty(sSearch))
                {
                    AddClause(ref sSelection, sSearch);
                    listArgs.AddRange(listArgsTemp);
                    iLimit = SEARCH_LIMIT;
                }
            }

            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
                Users.AddUserFilterToQuery(UserFilterIds, Contacts.Fields.USERID, Contacts.Fields.MULTIUSERID, Contacts.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);

            DataTable table = App.DB.Contacts.GetRecords(Contacts.Fields.ALL_FIELDS, sSelection, listArgs.ToArray(), null, null, iLimit, 0);
            // The work, home and other address columns the grid offers are worked out from the
            // labelled address slots.
            if (table != null)
                App.DB.Contacts.AddConvertedFields(table);
            return table;
        }

        protected override void SaveRecord(long lID, Dictionary<string, object> values)
        {
            if (values.Count > 0)
            {
                // An edited work, home or other address or phone goes back into the slot that
                // holds it in the stored record.
                using (DataTable table = lID > 0 ? App.DB.Contacts.GetRecord(lID) : null)
                {
                    if (table != null && table.Rows.Count > 0)
                    {
                        App.DB.Contacts.AddConvertedFields(table);
                        App.DB.Contacts.UpdateConvertedFields(values, table.Rows[0]);
                    }
                    else
                        App.DB.Contacts.UpdateConvertedFields(values);
                }
                values[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            }
            if (lID > 0)
            {
                App.DB.Contacts.UpdateRecord(lID, values);
                OnRecordChanged(BaseTable.RecordType.Contact, lID);
            }
            else
            {
                lID = App.DB.Contacts.AddRecord(values);
                OnRecordAdded(BaseTable.RecordType.Contact, lID);
            }
        }

        protected override void OnDeleteRecord(long lID)
        {
            Log.d(TAG, "OnDeleteRecord(" + lID + ")");
            App.DB.Contacts.DeleteRecord(lID);
            App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Anniversary);
            App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Birthday);
            RefreshList();
            OnRecordDeleted(BaseTable.RecordType.Contact, lID);
        }

        protected override void OnDeleteRecords(List<long> listIds)
        {
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
            App.DB.BeginTransaction();
            foreach (long lID in listIds)
            {
                App.DB.Contacts.DeleteRecord(lID);
                App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Anniversary);
                App.DB.DeleteContactBirthdayAnnviersaryInternalEvent(lID, BaseTable.RecordType.Birthday);
                OnRecordDeleted(BaseTable.RecordType.Contact, lID);
            }
            App.DB.CommitTransaction();
            RefreshList();
        }

        protected override string GetRecordDisplayString(long lID)
        {
            using (DataTable table = App.DB.Contacts.GetRecord(lID, new string[] { Contacts.Fields.DISPLAYTEXT }))
            {
                if (table != null && table.Rows.Count > 0)
                    return table.Rows[0][Contacts.Fields.DISPLAYTEXT] as string ?? "";
            }
            return "";
        }

        protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
        {
            App.Prefs.Contacts.LastListView = BasePrefs.LastListViewOption.List;
            base.OnGridListSwap(bAllowGridListSwapOnSizeChange, bLargerView);
        }

        protected override List<BaseDataGridPage.FieldInfo> GetFields()
        {
            List<BaseDataGridPage.FieldInfo> fields = base.GetFields() ?? new List<BaseDataGridPage.FieldInfo>();
            IValueConverter semicolonList = this.TryFindResource("SemicolonListConverter") as IValueConverter;

            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("FileAs"), Contacts.Fields.DISPLAYTEXT, true));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("FullName"), Contacts.Fields.FULLNAME, true));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("FirstName"), Contacts.Fields.FIRSTNAME));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("MiddleName"), Contacts.Fields.MIDDLENAME));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("LastName"), Contacts.Fields.LASTNAME));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Nickname"), Contacts.Fields.NICKNAME));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Company"), Contacts.Fields.COMPANYNAME));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("JobTitle"), Contacts.Fields.JOBTITLE));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Category"), Contacts.Fields.MULTICATEGORY, semicolonList, null, true));
            for (int i = 1; i <= Contacts.Fields.PhoneCount; i++)
                fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Phone") + " " + i, Contacts.Fields.GetPhoneValue(i)));
            for (int i = 1; i <= Contacts.Fields.EmailCount; i++)
                fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Email") + " " + i, Contacts.Fields.GetEmailValue(i)));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("AddressWork"), Contacts.ConvertedFields.AddressFreeformWork));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("AddressHome"), Contacts.ConvertedFields.AddressFreeformHome));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("AddressOther"), Contacts.ConvertedFields.AddressFreeformOther));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Web"), Contacts.Fields.URLURL1));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Birthday"), Contacts.Fields.BIRTHDAY));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Anniversary"), Contacts.Fields.ANNIVERSARY));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Spouse"), Contacts.Fields.SPOUSE));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Children"), Contacts.Fields.CHILDREN));
            for (int i = 1; i <= Contacts.Fields.CustomCount; i++)
                fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(CustomFieldName(i), Contacts.Fields.GetCustomValue(i)));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Note"), Contacts.Fields.NOTES, this.TryFindResource("StringLimitConverter") as IValueConverter, MaxNoteLength, true));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("Contacts"), Contacts.Fields.MULTICONTACTNAMES, semicolonList, null, true));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoCheck(App.GetString("Private"), Contacts.Fields.PRIVATE));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoDateTime(App.GetString("Modified"), Contacts.Fields.MODIFIED_HH, true));
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoDateTime(App.GetString("Created"), Contacts.Fields.CREATEDATE, true));

            BaseDataGridPage.FieldInfo fieldIndex = BaseDataGridPage.FieldInfo.FieldInfoText(App.GetString("UniqueID"), Contacts.Fields.ID, true);
            fieldIndex.IsIDField = true;
            fields.Add(fieldIndex);
            fields.Add(BaseDataGridPage.FieldInfo.FieldInfoRowNumber());
            return fields;
        }

        /// <summary>The name of custom field i as the user named it, or "Custom i".</summary>
        private static string CustomFieldName(int i)
        {
            using (DataTable dt = App.DB.Userfields.GetRecords(Userfields.Fields.USERINDEX + "=?", new string[] { i.ToString() }))
            {
                if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrWhiteSpace(dt.Rows[0][Userfields.Fields.NAME] as string))
                    return (string)dt.Rows[0][Userfields.Fields.NAME];
            }
            return App.GetString("Custom") + " " + i;
        }

        protected override string ExportFileFilter { get { return "vCard (*.vcf)|*.vcf"; } }

        protected override bool ExportRecords(string sFileName, List<long> listIds)
        {
            if (!Path.GetExtension(sFileName).Equals(".vcf", StringComparison.InvariantCultureIgnoreCase))
                return false;
            File.WriteAllText(sFileName, VCardParser.CreateVCard(listIds) ?? "", System.Text.Encoding.UTF8);
            return true;
        }

        protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
        {
            List<ImportExportHelper.FieldInfo> fields = base.GetImportExportFieldList() ?? new List<ImportExportHelper.FieldInfo>();
            Converters.SemicolonListConverter semicolonList = new Converters.SemicolonListConverter();

            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.DISPLAYTEXT, ImportExportHelper.FieldFormatType.String, "File As"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.FULLNAME, ImportExportHelper.FieldFormatType.String, "Full Name"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.PREFIX, ImportExportHelper.FieldFormatType.String, "Title"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.FIRSTNAME, ImportExportHelper.FieldFormatType.String, "First Name"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.MIDDLENAME, ImportExportHelper.FieldFormatType.String, "Middle Name"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.LASTNAME, ImportExportHelper.FieldFormatType.String, "Last Name"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.SUFFIX, ImportExportHelper.FieldFormatType.String, "Suffix"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.NICKNAME, ImportExportHelper.FieldFormatType.String, "Nickname"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.COMPANYNAME, ImportExportHelper.FieldFormatType.String, "Company"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.DEPARTMENT, ImportExportHelper.FieldFormatType.String, "Department"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.JOBTITLE, ImportExportHelper.FieldFormatType.String, "Job Title"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.MULTICATEGORY, ImportExportHelper.FieldFormatType.String, "Categories", semicolonList));
            // The labelled phones and the work, home and other addresses as the grid shows them;
            // an import puts them back into the numbered slots.
            foreach (string sPhone in Contacts.ConvertedFields.AllPhoneFields)
                fields.Add(new ImportExportHelper.FieldInfo(sPhone, ImportExportHelper.FieldFormatType.String, App.GetString(sPhone), null, new string[] { sPhone }));
            for (int i = 1; i <= Contacts.Fields.EmailCount; i++)
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.GetEmailValue(i), ImportExportHelper.FieldFormatType.String, i == 1 ? "E-mail Address" : "E-mail " + i + " Address"));
            foreach (Contacts.AddressLabel label in new Contacts.AddressLabel[] { Contacts.AddressLabel.Work, Contacts.AddressLabel.Home, Contacts.AddressLabel.Other })
            {
                string sLabel = label == Contacts.AddressLabel.Work ? "Business" : label.ToString();
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.ConvertedFields.GetAddressStreet(label), ImportExportHelper.FieldFormatType.String, sLabel + " Street"));
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.ConvertedFields.GetAddressCity(label), ImportExportHelper.FieldFormatType.String, sLabel + " City"));
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.ConvertedFields.GetAddressState(label), ImportExportHelper.FieldFormatType.String, sLabel + " State"));
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.ConvertedFields.GetAddressZipCode(label), ImportExportHelper.FieldFormatType.String, sLabel + " Postal Code"));
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.ConvertedFields.GetAddressCountry(label), ImportExportHelper.FieldFormatType.String, sLabel + " Country"));
            }
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.URLURL1, ImportExportHelper.FieldFormatType.String, "Web Page"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.BIRTHDAY, ImportExportHelper.FieldFormatType.DateContact, "Birthday"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.ANNIVERSARY, ImportExportHelper.FieldFormatType.DateContact, "Anniversary"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.SPOUSE, ImportExportHelper.FieldFormatType.String, "Spouse"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.CHILDREN, ImportExportHelper.FieldFormatType.String, "Children"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.ASSISTANT_NAME, ImportExportHelper.FieldFormatType.String, "Assistant's Name"));
            for (int i = 1; i <= Userfields.Fields.USERFIELD_MAX; i++)
                fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.GetCustomValue(i), ImportExportHelper.FieldFormatType.String, CustomFieldName(i), null, new string[] { "Custom " + i }));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.NOTES, ImportExportHelper.FieldFormatType.String, "Notes"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.MULTICONTACTNAMES, ImportExportHelper.FieldFormatType.String, "Contacts", semicolonList));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.PRIVATE, ImportExportHelper.FieldFormatType.TrueFalse, "Private"));
            fields.Add(new ImportExportHelper.FieldInfo(Contacts.Fields.ID, ImportExportHelper.FieldFormatType.String, "Unique ID", null, new string[] { App.GetString("UniqueID") }, true, true));
            return fields;
        }

        /// <summary>
        /// Adds an imported contact, or updates the one its unique ID names.
        /// </summary>
        protected override bool ImportRecord(Dictionary<string, object> record)
        {
            if (record == null)
                return false;
            if (Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !record.ContainsKey(Contacts.Fields.USERID))
                record[Contacts.Fields.USERID] = App.CurrentUserID;
            record[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);

            if (record.ContainsKey(Contacts.Fields.MULTICATEGORY) && !record.ContainsKey(Contacts.Fields.CATEGORY))
                record[Contacts.Fields.CATEGORY] = BaseTable.FirstInList(record[Contacts.Fields.MULTICATEGORY] as string);

            // As the edit page does: the full name and file-as follow the name parts when not given.
            string sFirst = record.ContainsKey(Contacts.Fields.FIRSTNAME) ? record[Contacts.Fields.FIRSTNAME] as string : null;
            string sMiddle = record.ContainsKey(Contacts.Fields.MIDDLENAME) ? record[Contacts.Fields.MIDDLENAME] as string : null;
            string sLast = record.ContainsKey(Contacts.Fields.LASTNAME) ? record[Contacts.Fields.LASTNAME] as string : null;
            if (!record.ContainsKey(Contacts.Fields.FULLNAME) || string.IsNullOrWhiteSpace(record[Contacts.Fields.FULLNAME] as string))
                record[Contacts.Fields.FULLNAME] = Contacts.CreateFullName(sFirst, sMiddle, sLast,
                    record.ContainsKey(Contacts.Fields.PREFIX) ? record[Contacts.Fields.PREFIX] as string : null,
                    record.ContainsKey(Contacts.Fields.SUFFIX) ? record[Contacts.Fields.SUFFIX] as string : null);
            if (!record.ContainsKey(Contacts.Fields.DISPLAYTEXT) || string.IsNullOrWhiteSpace(record[Contacts.Fields.DISPLAYTEXT] as string))
                record[Contacts.Fields.DISPLAYTEXT] = Contacts.CreateFileAs(sFirst, sMiddle, sLast,
                    record.ContainsKey(Contacts.Fields.COMPANYNAME) ? record[Contacts.Fields.COMPANYNAME] as string : null);

            string sContactIDs = record.ContainsKey(Contacts.Fields.MULTICONTACTIDS) ? record[Contacts.Fields.MULTICONTACTIDS] as string : "";
            string sContactNames = record.ContainsKey(Contacts.Fields.MULTICONTACTNAMES) ? record[Contacts.Fields.MULTICONTACTNAMES] as string : "";
            App.DB.ResolveContacts(sContactNames, sContactIDs, out sContactNames, out sContactIDs);
            record[Contacts.Fields.MULTICONTACTIDS] = sContactIDs;
            record[Contacts.Fields.MULTICONTACTNAMES] = sContactNames;

            long lID = GetIDFromImportFields(record, true);
            // The labelled phones and addresses go into the slots (of the existing contact).
            using (DataTable table = lID >= 0 ? App.DB.Contacts.GetRecord(lID) : null)
            {
                if (table != null && table.Rows.Count > 0)
                {
                    App.DB.Contacts.AddConvertedFields(table);
                    App.DB.Contacts.UpdateConvertedFields(record, table.Rows[0]);
                }
                else
                    App.DB.Contacts.UpdateConvertedFields(record);
            }
            // Values the table has no column for (a vCard's picture) are not written.
            foreach (string sKey in record.Keys.ToList())
                if (!Contacts.Fields.ALL_FIELDS.Contains(sKey))
                    record.Remove(sKey);

            if (lID >= 0)
            {
                record[Contacts.Fields.SELLAZA_DELETED] = 0L;
                if (!App.DB.Contacts.IsChanged(lID, record))
                {
                    Log.d(TAG, "ImportRecord() Record not changed, ignoring");
                    return true;
                }
                if (App.DB.Contacts.UpdateRecord(lID, record))
                    return true;
            }
            record[Contacts.Fields.CREATEDATE] = record[Contacts.Fields.MODIFIED_HH];
            return App.DB.Contacts.AddRecord(record) > 0;
        }

        /// <summary>
        /// Dropped vCards (.vcf files or vCard text) are imported as contacts.
        /// </summary>
        private void DataGridRecords_Drop(object sender, DragEventArgs e)
        {
            List<string> listVCard = new List<string>();
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                foreach (string sFile in files)
                {
                    if (Path.GetExtension(sFile).Equals(".vcf", StringComparison.InvariantCultureIgnoreCase) && File.Exists(sFile))
                        listVCard.Add(File.ReadAllText(sFile));
                }
            }
            string sText = new DropData(e.Data).Data;
            if (listVCard.Count == 0 && sText != null && sText.TrimStart().StartsWith("BEGIN:VCARD", StringComparison.InvariantCultureIgnoreCase))
                listVCard.Add(sText);
            if (listVCard.Count == 0)
                return;
            App.DB.BeginTransaction();
            try
            {
                foreach (string sVCard in listVCard)
                {
                    List<Dictionary<string, object>> listRecords = VCardParser.Parse(sVCard);
                    if (listRecords != null)
                        foreach (Dictionary<string, object> record in listRecords)
                            ImportRecord(record);
                }
            }
            finally
            {
                App.DB.CommitTransaction();
            }
            RefreshList();
            e.Handled = true;
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationContact", GetRecordDisplayString(lID));
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationContactMultiple", listIDs.Count.ToString());
        }

        protected override void UpdateSearchingFieldText()
        {
            base.UpdateSearchingFieldText();
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchNameCompany"));
        }

        protected override void SaveSort(string sField, BasePrefs.SortDirectionOption sortDirection)
        {
            base.SaveSort(sField, sortDirection);
            Prefs.Contacts.GridSortField = sField;
            Prefs.Contacts.GridSortDirection = sortDirection;
        }

        public override bool LoadSort(out string sField, out BasePrefs.SortDirectionOption sortDirection)
        {
            base.LoadSort(out sField, out sortDirection);
            sField = Prefs.Contacts.GridSortField;
            sortDirection = Prefs.Contacts.GridSortDirection;
            return true;
        }

        protected override void OnLoaded()
        {
            if (!string.IsNullOrWhiteSpace(Prefs.Contacts.UserFilter))
                _UserFilterIds = Prefs.Contacts.UserFilter;
            CategoryFilterList = CategoryFilterPrefToList(Prefs.Contacts.CategoryFilter);
            base.OnLoaded();
        }

        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            Prefs.Contacts.UserFilter = UserFilterIds;
        }

        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();
            if (!RefreshingList && Prefs.Contacts.ListLastRecordID != 0 && !IsPicker && DataGridControl.SelectedItem == null && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                DataGridControl.SelectedValue = Prefs.Contacts.ListLastRecordID;
                ScrollToSelectedIndex();
            }
        }

        public override void SaveGridPageInfo()
        {
            base.SaveGridPageInfo();
            if (!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText))
                Prefs.Contacts.ListLastRecordID = SelectedRecordID;
            Prefs.Contacts.GridColumnWidths = ColumnWidthsToPreference(ColumnWidths);
        }

        protected override void LoadFieldWidths()
        {
            base.LoadFieldWidths();
            ColumnWidths = PreferenceToColumnWidths(Prefs.Contacts.GridColumnWidths);
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            Prefs.Contacts.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
        }

        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters ppResult = base.GetAddRecordParameters() ?? new PageParameters();
            if (CategoryFilterList != null && CategoryFilterList.Count > 0 && string.IsNullOrEmpty(Prefs.Contacts.DefaultCategory))
            {
                List<string> listCategories = new List<string>(CategoryFilterList);
                listCategories.Remove(Constants.DB.CATEGORY_NO_FILTER);
                ppResult[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
            }
            return ppResult;
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
            DBMonitorRefreshNextImmediately = true;
            int iRecordsRestored = App.DB.Contacts.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), DialogPrompt.PromptType.OK);
        }

        protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
        {
            if (listOwnerIds.Count == 0)
                return;
            base.SetOwnersForRecord(lID, listOwnerIds);
            List<MultiUserOwnerInfo> ownerInfos = listOwnerIds.Select(lUserID => new MultiUserOwnerInfo() { UserID = lUserID, Notify = false }).ToList();
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[Contacts.Fields.USERID] = listOwnerIds[0];
            values[Contacts.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(ownerInfos);
            values[Contacts.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
            App.DB.Contacts.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Contact, lID);
        }
    }
}
