/*
 * Backs the expense grid page by giving a shared base grid page the expense-specific column names,
 * column definitions, query building, save and delete calls, import/export mapping and saved
 * preferences. LoadRecords builds one parameterized selection string from the privacy mode, the
 * category filter, the search text and the multi-user rules, then passes it to the expenses table.
 * Import runs in three steps: GetImportFileFromSelectedFileName may pull an Expenses.txt entry out
 * of a zip into a temp file, ImportRecord is then called for each row, and OnImportComplete
 * deletes that temp file. Sort, column widths, filters and the last selected record are stored
 * under Prefs.Expenses, so each save override has a matching load override.
 */
using QuaviRex.Controls;
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuaviRex.Pages.ExpensePages
{
    /// <summary>
    /// Interaction logic for ExpenseDataGridPage.xaml
    /// </summary>
    public partial class ExpenseDataGridPage : BaseDataGridPage
    {
        /// <summary>
        /// Prefix written with every Log.d message from this page.
        /// </summary>
        private const string TAG = "ExpenseDataGridPage";

        /// <summary>
        /// Relative URI of this page's XAML, returned through SelfUri.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ExpensePages/ExpenseDataGridPage.xaml", UriKind.Relative);

        /// <summary>
        /// Cache behind TypeOptions; it stays null until the property is first read and is never
        /// reset afterward.
        /// </summary>
        List<BaseOption<long>> _TypeOptions;

        /// <summary>
        /// Cache behind PaymentOptions, filled on first read in the same way as _TypeOptions.
        /// </summary>
        List<BaseOption<long>> _PaymentOptions;

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override DataGrid DataGridControl
        {
            get { return DataGridRecords; }
        }

        protected override TopBarControl TopBarControlFull
        {
            get { return TopBarOptionControlFull; }
        }

        protected override TopBarControl TopBarControlPartial
        {
            get { return TopBarOptionControl; }
        }

        protected override Uri NavigationUriListPage
        {
            get { return ExpenseListPage.NAVIGATE_URI; }
        }

        protected override Uri EditPageUri
        {
            get { return ExpenseEditPage.NAVIGATE_URI; }
        }

        protected override Uri ViewPageUri
        {
            get { return ExpenseViewPage.NAVIGATE_URI; }
        }

        protected override string IDField
        {
            get { return "autoid"; }
        }

        protected override string UserField
        {
            get { return PARAMETER_USER_ID; }
        }

        protected override string MultiUserField
        {
            get { return PARAMETER_MULTIUSER_ID; }
        }

        protected override string CategoryField
        {
            get { return "clxcategory"; }
        }

        protected override string MultiCategoryField
        {
            get { return "multiCategory"; }
        }

        protected override string PageDisplayName
        {
            get { return App.GetString("DejaExpense"); }
        }

        protected override ExpandShrinkControl ExpandShrinkControl
        {
            get { return ExpandShrinkButtons; }
        }

        /// <summary>
        /// Stored in Prefs.Expenses.GridFieldList, so the chosen grid fields are kept after the
        /// page closes.
        /// </summary>
        protected override string GridSelectedFields
        {
            get { return Prefs.Expenses.GridFieldList; }
            set { Prefs.Expenses.GridFieldList = value; }
        }

        protected override SearchListControl SearchControl
        {
            get { return SearchListControl; }
        }

        protected override CategoryFilterButton CategoryFilterButton
        {
            get { return CategoryFilterButtonControl; }
        }

        protected override string NoteField
        {
            get { return PARAMETER_NOTE; }
        }

        /// <summary>
        /// Public because the "type" combo column in GetFields binds to it by the property name
        /// "TypeOptions". The first read queries the expense types table, and later reads return
        /// the same cached list.
        /// </summary>
        public List<BaseOption<long>> TypeOptions
        {
            get
            {
                if (_TypeOptions == null)
                {
                    _TypeOptions = new List<BaseOption<long>>();
                    using (DataTable listTypes = App.DB.ExpenseTypes.GetRecords(null, null, PARAMETER_NAME))
                    {
                        foreach (DataRow row in listTypes.Rows)
                        {
                            // Column 1 becomes the label and column 0 the value; "as string" gives
                            // a null label for a non-string cell, while the (long) cast throws if
                            // column 0 is not a boxed long.
                            _TypeOptions.Add(new BaseOption<long>(row[1] as string, (long)row[0]));
                        }
                    }
                }
                return _TypeOptions;
            }
        }

        /// <summary>
        /// Built the same way as TypeOptions from the expense methods table; the "payment" combo
        /// column binds to it by name.
        /// </summary>
        public List<BaseOption<long>> PaymentOptions
        {
            get
            {
                if (_PaymentOptions == null)
                {
                    _PaymentOptions = new List<BaseOption<long>>();
                    using (DataTable listPayment = App.DB.ExpenseMethods.GetRecords(null, null, PARAMETER_NAME))
                    {
                        foreach (DataRow row in listPayment.Rows)
                        {
                            _PaymentOptions.Add(new BaseOption<long>(row[1] as string, (long)row[0]));
                        }
                    }
                }
                return _PaymentOptions;
            }
        }

        //*********************************************************************
        /// <summary>Constructor</summary>
        //*********************************************************************
        public ExpenseDataGridPage()
        {
            InitializeComponent();
            // Tells the base page which record type this grid shows, for the base code that uses
            // it.
            PageRecordType = BaseTable.RecordType.Expense;
        }

        //*********************************************************************
        //*********************************************************************
        protected override DataTable LoadRecords()
        {
            string sQuerySelection = "";
            List<string> listParameters = new List<string>();
            // Stays 0 unless a search clause is added below, in which case it becomes
            // SEARCH_LIMIT.
            int searchLimit = 0;
            int searchStart = 0;

            // When private records are hidden or masked, only rows whose private column equals "0"
            // are loaded.
            if (App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive)
            {
                sQuerySelection = "private=?";
                listParameters.Add("0");
            }

            // The category clause is added here only when UseSearchInQuery is false.
            if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
            {
                string categorySelection = null;
                List<string> listCategoryParameters = null;
                // The last argument is true only when the multi-category mode is And; the method
                // returns both the SQL fragment and its parameter values.
                categorySelection = App.DB.Expenses.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out listCategoryParameters, Prefs.Categories.MultiCategoryMode == QuaviRex.Prefs.CategoryPrefs.MultiCategoryModeOption.And);
                if (!string.IsNullOrEmpty(categorySelection) && listCategoryParameters != null)
                {
                    // Wraps the earlier clauses so that each AND joins whole groups, for example
                    // "private=?" becomes "(private=?) AND (" followed by the category clause and
                    // ")". Parameters are appended in the same order as their placeholders, which
                    // must stay matched.
                    if (sQuerySelection.Length > 0) sQuerySelection = "(" + sQuerySelection + ") AND (";
                    else sQuerySelection += "(";
                    sQuerySelection += categorySelection + ")";
                    listParameters.AddRange(listCategoryParameters);
                }
            }

            // A one-character search is ignored, so at least two characters are needed before a
            // search clause is added.
            if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                string strSelection = null;
                List<string> listValues = null;

                // The search is limited to the filtered categories only when the category search
                // preference is SelectedCategory and a filter is set; otherwise null is passed.
                string[] categories = Prefs.Categories.CategorySearch == QuaviRex.Prefs.CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0 ? CategoryFilterList.ToArray() : null;

                strSelection = Database.Expenses.BuildSearchSelection(Prefs.Expenses.SearchField, SearchText, out listValues, categories);

                if (!string.IsNullOrEmpty(strSelection))
                {
                    // With all three parts present the result nests as "((private=?) AND (cat))
                    // AND (search)", and listValues is appended after the earlier parameters.
                    if (sQuerySelection != null && sQuerySelection.Length > 0) sQuerySelection = "(" + sQuerySelection + ") AND (";
                    else sQuerySelection = "(";

                    sQuerySelection += strSelection + ")";

                    listParameters.AddRange(listValues);

                    // A result-row limit applies only to searches, not to plain filtered loads.
                    searchLimit = SEARCH_LIMIT;
                }
            }

            // Multi-User Query Restrictions
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                // Adds the owner and privacy conditions to both the selection and the parameter
                // list in place, so this step must run after the other clauses are built.
                Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sQuerySelection, ref listParameters);
            }

            // Loads all expense fields. searchStart is always 0 here and searchLimit is
            // SEARCH_LIMIT only when searching.
            return App.DB.Expenses.GetRecords(Database.Expenses.Fields.ALL_FIELDS,
                                                        sQuerySelection, listParameters.ToArray(),
                                                        null, null, searchLimit, searchStart);
        }

        protected override void SaveRecord(long lID, Dictionary<string, object> values)
        {
            // modifiedHH is stamped only when there is something to save; Dictionary.Add throws if
            // the caller already put a modifiedHH key in values.
            if (values.Count > 0)
            {
                values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
            }

            // A positive ID updates the existing row, and any other value adds a new row and
            // reports the new ID through OnRecordAdded.
            if (lID > 0)
            {
                App.DB.Expenses.UpdateRecord(lID, values);
                OnRecordChanged(BaseTable.RecordType.Expense, lID);
            }
            else
            {
                lID = App.DB.Expenses.AddRecord(values);
                OnRecordAdded(BaseTable.RecordType.Expense, lID);
            }
        }

        //*********************************************************************
        //*********************************************************************
        protected override void OnDeleteRecord(long lID)
        {
            Log.d(TAG, "OnDeleteRecord(" + lID + ")");

            // A single delete refreshes the list before raising the deleted event; the
            // multi-delete path below does not refresh.
            App.DB.Expenses.DeleteRecord(lID);

            RefreshList();

            OnRecordDeleted(BaseTable.RecordType.Expense, lID);
        }

        /// <summary>
        /// Returns the record's vendor text for the delete confirmation message. It is an empty
        /// string when no row is found, and null when the vendor cell is not a string.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string numberString = "";
            using (DataTable contactRow = App.DB.Expenses.GetRecord(lID))
            {
                if (contactRow != null)
                {
                    DataRow row = contactRow.Rows.Count > 0 ? contactRow.Rows[0] : null;
                    if (row != null)
                    {
                        numberString = row["vendor"] as string;
                    }
                }
            }
            return numberString;
        }

        protected override void OnDeleteRecords(List<long> listIds)
        {
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

            // All deletes and their events run inside one database transaction, which is committed
            // after the loop.
            App.DB.BeginTransaction();
            foreach (long lID in listIds)
            {
                App.DB.Expenses.DeleteRecord(lID);
                OnRecordDeleted(BaseTable.RecordType.Expense, lID);
            }
            App.DB.CommitTransaction();
        }

        protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
        {
            // Records List as the last view before the base class performs the swap.
            App.Prefs.Expenses.LastListView = BasePrefs.LastListViewOption.List;
            base.OnGridListSwap(bAllowGridListSwapOnSizeChange, bLargerView);
        }

        //*********************************************************************
        //*********************************************************************
        protected override List<FieldInfo> GetFields()
        {
            // Adds the expense columns to whatever the base class supplies, or to an empty list if
            // it returns null.
            List<FieldInfo> listFieldInfo = base.GetFields();
            if (listFieldInfo == null)
                listFieldInfo = new List<FieldInfo>();

            listFieldInfo.Add(FieldInfo.FieldInfoText(App.GetString("Vendor"), "vendor", false));
            // Category and contact values are semicolon lists shown through
            // SemicolonListConverter; the note column is shortened by StringLimitConverter using
            // MaxNoteLength.
            listFieldInfo.Add(FieldInfo.FieldInfoText(App.GetString("Category"), "multiCategory", this.FindResource("SemicolonListConverter") as IValueConverter, null, true));
            listFieldInfo.Add(FieldInfo.FieldInfoText(App.GetString("Note"), PARAMETER_NOTE, this.FindResource("StringLimitConverter") as IValueConverter, MaxNoteLength, false));
            listFieldInfo.Add(FieldInfo.FieldInfoCheck(App.GetString("Private"), "private", false));
            listFieldInfo.Add(FieldInfo.FieldInfoText(App.GetString("Location"), "location", false));
            listFieldInfo.Add(FieldInfo.FieldInfoDateTime(App.GetString("Date"), "datetime", true));
            listFieldInfo.Add(FieldInfo.FieldInfoText(App.GetString("Contacts"), "multiContactNames", this.FindResource("SemicolonListConverter") as IValueConverter, null, true));
            listFieldInfo.Add(FieldInfo.FieldInfoDateTime(App.GetString("Modified"), "modifiedHH", true));
            listFieldInfo.Add(FieldInfo.FieldInfoDateTime(App.GetString("Created"), "createDate", true));
            // Combo columns name the bound property as a string ("TypeOptions" or
            // "PaymentOptions") and use the option's Value member, so renaming those properties
            // breaks the binding.
            listFieldInfo.Add(FieldInfo.FieldInfoCombo(App.GetString("Type"), "type", "TypeOptions", "Value", null, null));
            listFieldInfo.Add(FieldInfo.FieldInfoCombo(App.GetString("Payment"), "payment", "PaymentOptions", "Value", null, null));
            // The amount column also passes the "currency" field and formats through
            // ExpenseAmountConverter.
            listFieldInfo.Add(FieldInfo.FieldInfoText(App.GetString("Amount"), "amount", "currency", new ExpenseAmountConverter(), null, false));

            FieldInfo idInfo = FieldInfo.FieldInfoText(App.GetString("UniqueID"), "autoid", false);
            // autoid is flagged as the ID column; the row-number column is added last.
            idInfo.IsIDField = true;
            listFieldInfo.Add(idInfo);

            listFieldInfo.Add(FieldInfo.FieldInfoRowNumber());

            return listFieldInfo;
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationExpense", GetRecordDisplayString(lID));
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationExpenseMultiple", listIDs.Count.ToString());
        }

        //*********************************************************************
        //*********************************************************************
        protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
        {
            // Each entry gives the database column, a format type, a header text, an optional
            // converter and a list of extra header names. Entries are appended to whatever the
            // base list holds, or to an empty list.
            List<ImportExportHelper.FieldInfo> fieldList = base.GetImportExportFieldList();
            if (fieldList == null)
                fieldList = new List<ImportExportHelper.FieldInfo>();

            // One converter instance is shared by the contacts and categories entries.
            SemicolonListConverter listConverter = new SemicolonListConverter();

            fieldList.Add(new ImportExportHelper.FieldInfo("vendor", ImportExportHelper.FieldFormatType.String, "Vendor", null, new string[] { "Paid To", "Subject", App.GetString("Vendor"), "Payer à" }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("datetime", ImportExportHelper.FieldFormatType.DateTimeLocal, "Date", null, new string[] { App.GetString("Date") }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("amount", "currency", ImportExportHelper.FieldFormatType.Number, "Amount", new ExpenseAmountConverter(), new string[] { App.GetString("Amount") }, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("location", ImportExportHelper.FieldFormatType.String, "Location", null, new string[] { App.GetString("Location") }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("multiContactNames", ImportExportHelper.FieldFormatType.String, "Contacts", listConverter, new string[] { App.GetString("Contacts"), "Avec" }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("private", ImportExportHelper.FieldFormatType.TrueFalse, "Private", null, new string[] { App.GetString("Private") }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo(PARAMETER_NOTE, ImportExportHelper.FieldFormatType.String, "Note Body", null, new string[] { App.GetString("Note") }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("multiCategory", ImportExportHelper.FieldFormatType.String, "Categories", listConverter, new string[] { App.GetString("Categories") }, false, false));
            // Payment and type go through their own converters rather than being written as raw
            // IDs.
            fieldList.Add(new ImportExportHelper.FieldInfo("payment", ImportExportHelper.FieldFormatType.String, "Payment", new ExpensePaymentMethodConverter(), new string[] { App.GetString("Payment") }, false, false));
            fieldList.Add(new ImportExportHelper.FieldInfo("type", ImportExportHelper.FieldFormatType.String, "Type", new ExpenseTypeConverter(), new string[] { App.GetString("Type") }, false, false));
            // autoid is the only entry here whose last two flags are true.
            fieldList.Add(new ImportExportHelper.FieldInfo("autoid", ImportExportHelper.FieldFormatType.String, "Unique ID", null, new string[] { App.GetString("UniqueID") }, true, true));

            return fieldList;
        }

        //*********************************************************************
        //*********************************************************************
        protected override bool ImportRecord(Dictionary<string, object> record)
        {
            // A null record counts as a failed import.
            if (record == null)
                return false;

            // Both timestamps are set to the same UTC time, replacing any values that came from
            // the file; a matched existing row keeps its original creation date below.
            DateTime now = DateTime.UtcNow;
            record["modifiedHH"] = BaseTable.ToDateTime(now, true);
            record["createDate"] = BaseTable.ToDateTime(now, true);

            // A missing clxcategory is derived from multiCategory, but an explicit clxcategory
            // from the file is kept.
            if (record.ContainsKey("multiCategory") && !record.ContainsKey("clxcategory"))
            {
                record["clxcategory"] = BaseTable.FirstInList(record["multiCategory"] as string);
            }

            // Absent keys start as empty strings; a non-string value becomes null through "as".
            string multiContactIDs = record.ContainsKey("multiContactIds") ? record["multiContactIds"] as string : "";
            string multiContactNames = record.ContainsKey("multiContactNames") ? record["multiContactNames"] as string : "";
            // Contact names and IDs are reconciled against the contacts database; the resolved
            // names and IDs are written back into the record.
            App.DB.ResolveContacts(multiContactNames, multiContactIDs, out multiContactNames, out multiContactIDs);
            record["multiContactIds"] = multiContactIDs;
            record["multiContactNames"] = multiContactNames;

            // A result of 0 or more means the row matched an existing record. clxdeleted is
            // cleared so a soft-deleted match becomes visible again.
            long existingID = GetIDFromImportFields(record, true);
            if (existingID >= 0)
            {
                record["clxdeleted"] = 0L;
                record.Remove("createDate");
                // An unchanged match is counted as a success without writing. If UpdateRecord
                // reports failure, control falls through and the row is added as a new record.
                if (App.DB.Expenses.IsChanged(existingID, record))
                {
                    if (App.DB.Expenses.UpdateRecord(existingID, record))
                    {
                        return true;
                    }
                }
                else
                {
                    Log.d(TAG, "ImportRecord() Record not changed, ignoring");
                    return true;
                }
            }

            // Sets createDate again because the match branch removed it; success means AddRecord
            // returned a positive ID.
            record["createDate"] = BaseTable.ToDateTime(now, true);
            return App.DB.Expenses.AddRecord(record) > 0;
        }


        //*********************************************************************
        //*********************************************************************
        protected override void UpdateSearchingFieldText()
        {
            base.UpdateSearchingFieldText();
            // Replaces the text the base call set with the subject-and-notes search label.
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
        }

        //*********************************************************************
        //*********************************************************************
        protected override void SaveSort(string sField, BasePrefs.SortDirectionOption sortDirection)
        {
            // The sort field and direction are stored in the expense preferences, and LoadSort
            // reads them back.
            base.SaveSort(sField, sortDirection);
            Prefs.Expenses.GridSortField = sField;
            Prefs.Expenses.GridSortDirection = sortDirection;
        }

        public override bool LoadSort(out string sField, out BasePrefs.SortDirectionOption sortDirection)
        {
            // The base outputs are overwritten by the stored expense values, and the method always
            // reports true.
            base.LoadSort(out sField, out sortDirection);
            sField = Prefs.Expenses.GridSortField;
            sortDirection = Prefs.Expenses.GridSortDirection;
            return true;
        }

        //*********************************************************************
        //*********************************************************************
        protected override void OnLoaded()
        {
            // A blank stored user filter leaves _UserFilterIds at its current value.
            if (!string.IsNullOrWhiteSpace(Prefs.Expenses.UserFilter))
                _UserFilterIds = Prefs.Expenses.UserFilter;

            // The filter is restored before base.OnLoaded so the base loading already sees it. "*"
            // and "-" are the same markers used when saving in OnCategoryFilterListChanged.
            CategoryFilterList = CategoryFilterPrefToList(Prefs.Expenses.CategoryFilter, "*", "-");

            base.OnLoaded();
        }


        //*********************************************************************
        //*********************************************************************
        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            // Saves the user filter each time it changes so OnLoaded can restore it.
            Prefs.Expenses.UserFilter = UserFilterIds;
        }


        //*********************************************************************
        //*********************************************************************
        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();

            // The last selected record is reselected only on a first load, outside picker or
            // floating mode, with no search active and nothing already selected; a stored ID of 0
            // skips this step.
            if (!RefreshingList && Prefs.Expenses.ListLastRecordID != 0 && !IsPicker && DataGridControl.SelectedItem == null && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                DataGridControl.SelectedValue = Prefs.Expenses.ListLastRecordID;
                ScrollToSelectedIndex();
            }
        }


        //*********************************************************************
        //*********************************************************************
        public override void SaveGridPageInfo()
        {
            base.SaveGridPageInfo();

            // The selection is saved under the same picker, floating and search conditions that
            // OnRecordsLoaded checks, so a filtered selection never becomes the stored one. Column
            // widths are always saved.
            if (!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText))
            {
                Prefs.Expenses.ListLastRecordID = SelectedRecordID;
            }

            Prefs.Expenses.GridColumnWidths = ColumnWidthsToPreference(ColumnWidths);
        }


        //*********************************************************************
        //*********************************************************************
        protected override void LoadFieldWidths()
        {
            base.LoadFieldWidths();

            // Restores the widths saved by SaveGridPageInfo, after the base sets its defaults.
            ColumnWidths = PreferenceToColumnWidths(Prefs.Expenses.GridColumnWidths);
        }

        //*********************************************************************
        //*********************************************************************
        protected override string GetImportFileFromSelectedFileName(string sFileName)
        {
            sFileName = base.GetImportFileFromSelectedFileName(sFileName);

            // Only a .zip file, by case-insensitive extension, is searched for an entry; any other
            // file name is returned as the base returned it.
            if (!string.IsNullOrWhiteSpace(sFileName) && Path.GetExtension(sFileName).Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                using (ZipArchive archive = ZipFile.OpenRead(sFileName))
                if (archive != null)
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string entryPath = Path.GetDirectoryName(entry.FullName);
                        // Matches Expenses.txt by name in any folder of the archive; if several
                        // match, the last one extracted becomes the import file.
                        if (Path.GetFileName(entry.Name).Equals("Expenses.txt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // GetTempFileName creates an empty file, so it is deleted first,
                            // because ExtractToFile throws when the target already exists.
                            ImportTempFile = Path.GetTempFileName();
                            if (File.Exists(ImportTempFile))
                            {
                                File.Delete(ImportTempFile);
                            }
                            entry.ExtractToFile(ImportTempFile);
                            // The import switches to the temp copy only if the extraction produced
                            // a file.
                            if (File.Exists(ImportTempFile))
                            {
                                sFileName = ImportTempFile;
                            }
                        }
                    }
                }
            }

            return sFileName;
        }

        /// <summary>
        /// Path of the file extracted from the zip; it is set during file selection and deleted in
        /// OnImportComplete.
        /// </summary>
        string ImportTempFile;

        protected override void OnImportComplete()
        {
            base.OnImportComplete();

            // Deletes the extracted copy once the import ends; the zip itself is not touched.
            if (!string.IsNullOrWhiteSpace(ImportTempFile) && File.Exists(ImportTempFile))
            {
                File.Delete(ImportTempFile);
            }
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            // Stored with the same "*" and "-" markers that OnLoaded decodes.
            Prefs.Expenses.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
        }

        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters parameters = base.GetAddRecordParameters();
            if (parameters == null)
            {
                parameters = new PageParameters();
            }

            // The current category filter becomes the new record's categories only when no default
            // expense category is set.
            if (CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Expenses.DefaultCategory == "")
            {
                List<string> categoryFilters = new List<string>(CategoryFilterList);

                if (categoryFilters != null && categoryFilters.Count > 0)
                {
                    // The "-" entry is removed from a copy, so CategoryFilterList itself is not
                    // changed.
                    categoryFilters.Remove("-");
                }
                
                parameters[BasePage.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(categoryFilters);
            }

            return parameters;
        }

        //*********************************************************************
        //*********************************************************************
        protected override string ReportName
        {
            get { return App.GetString("ExpenseReport"); }
        }

        //*********************************************************************
        //*********************************************************************
        protected override void OnResolveContacts(bool bAllContacts)
        {
            base.OnResolveContacts(bAllContacts);
            // Runs the shared contact resolving on the expenses table, using
            // "UpdatingExpensesCount" as the progress text key.
            OnResolveContacts(App.DB.Expenses, "UpdatingExpensesCount", bAllContacts);
        }

        //*********************************************************************
        //*********************************************************************
        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
            // The number of restored rows is shown only after the list has been refreshed.
            int restoredCount = App.DB.Expenses.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            RefreshList();
            DialogPrompt.Show(App.GetString("RestoredXRecords", restoredCount.ToString()), DialogPrompt.PromptType.OK);
        }

        //*********************************************************************
        //*********************************************************************
        protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
        {
            // An empty owner list returns at once, before the base class is called.
            if (listOwnerIds.Count == 0)
                return;

            base.SetOwnersForRecord(lID, listOwnerIds);

            // Write the new owner(s)
            List<MultiUserOwnerInfo> listUserInfo = new List<MultiUserOwnerInfo>();
            // Every owner is written with Notify set to false.
            foreach (long userID in listOwnerIds)
            {
                MultiUserOwnerInfo userInfo = new MultiUserOwnerInfo();
                userInfo.UserID = userID;
                userInfo.Notify = false;
                listUserInfo.Add(userInfo);
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            // The first ID in the list becomes the single-user owner, while the full list is
            // encoded into the multi-user column and modifiedHH is stamped.
            values[PARAMETER_USER_ID] = listOwnerIds[0];
            values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listUserInfo);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

            App.DB.Expenses.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Expense, lID);
        }
    }
}
