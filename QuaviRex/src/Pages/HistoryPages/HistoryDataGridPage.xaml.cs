using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using QuaviRex.Controls;
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Helpers;

namespace QuaviRex.Pages.HistoryPages {
	// *********************************************************************
	//                             HistoryDataGridPage
	//
	// Displays the "Deja Office - History" grid page in Deja Office. 
	// *********************************************************************

	/// <summary>
	/// Interaction logic for HistoryDataGridPage.xaml
	/// </summary>

	public partial class HistoryDataGridPage : BaseDataGridPage {

		private const string TAG = "HistoryDataGridPage";

		// ******************************************************************
		// Constructor
		// ******************************************************************

		public HistoryDataGridPage() {

			InitializeComponent();
			PageRecordType = BaseTable.RecordType.History;				// Record type
		}

		// ******************************************************************
		// Overrides
		// ******************************************************************


		#region Overrides

		// ******************************************************************
		// SelfUri
		// ******************************************************************

		public readonly static Uri NAVIGATE_URI = new Uri("/Pages/HistoryPages/HistoryDataGridPage.xaml", UriKind.Relative);

		protected override Uri SelfUri {

			// Gets the URI for this page.  Each page has its own URI, which is used for page 
			// navigation.

			get { return NAVIGATE_URI; }
		}


		// ******************************************************************
		// DataGridControl
		// ******************************************************************

		protected override DataGrid DataGridControl {

			// Gets the DataGrid control that hosts the list.

			get { return DataGridRecords; }
		}


		// ******************************************************************
		// TopBarControlFull
		// ******************************************************************

		protected override TopBarControl TopBarControlFull {

			// Gets the TopBarControl control which hosts the full sized top bar.

			get { return TopBarOptionControlFull; }
		}


		// ******************************************************************
		// TopBarControlPartial
		// ******************************************************************

		protected override TopBarControl TopBarControlPartial {

			// Gets the TopBarControl control which hosts the minimized sized top bar.

			get { return TopBarOptionControl; }
		}


		// ******************************************************************
		// NavigationUriListPage
		// ******************************************************************

		protected override Uri NavigationUriListPage {

			// Gets the URI of the list page associated with this page.

			get { return HistoryListPage.NAVIGATE_URI; }
		}


		// ******************************************************************
		// EditPageUri
		// ******************************************************************

		protected override Uri EditPageUri {

			// Gets the URI of the edit page associated with this page.

			get { return HistoryEditPage.NAVIGATE_URI; }
		}


		// ******************************************************************
		// ViewPageUri
		// ******************************************************************

		protected override Uri ViewPageUri {

			// Gets the URI of the view page associated with this page.

			get { return HistoryViewPage.NAVIGATE_URI; }
		}


		// ******************************************************************
		// IDField
		// ******************************************************************

		protected override string IDField { get { return "_id"; } }


		// ******************************************************************
		// UserField
		// ******************************************************************

		protected override string UserField { get { return PARAMETER_USER_ID; } }


		// ******************************************************************
		// MultiUserField
		// ******************************************************************

		protected override string MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }


		// ******************************************************************
		// CategoryField
		// ******************************************************************

		protected override string CategoryField { get { return "category"; } }


		// ******************************************************************
		// MultiCategoryField
		// ******************************************************************

		protected override string MultiCategoryField { get { return "multiCategory"; } }

		// ******************************************************************
		// PageDisplayName
		// ******************************************************************

		protected override string PageDisplayName { get { return App.GetString("DejaHistory"); } }


		// ******************************************************************
		// ExpandShrinkControl
		// ******************************************************************

		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }


		// ******************************************************************
		// GridSelectedFields
		// ******************************************************************

		protected override string GridSelectedFields {
			get { return Prefs.Histories.GridFieldList; }
			set { Prefs.Histories.GridFieldList = value; }
		}


		// ******************************************************************
		// SearchControl
		// ******************************************************************

		protected override SearchListControl SearchControl { get { return SearchListControl; } }


		// ******************************************************************
		// CategoryFilterButton
		// ******************************************************************

		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }

		// ******************************************************************
		// NoteField
		// ******************************************************************

		protected override string NoteField { get { return PARAMETER_NOTE; } }


		// ******************************************************************
		// LoadRecords
		// ******************************************************************

		protected override DataTable LoadRecords() {

			// Loads the grid with data and returns the loaded records.  This method 
			// must be overridden by the derived class.

			string sSelection = "";
			List<string> listArgs = new List<string>();

			// Setup search limits for the Main Records.
			int nRowOffset = 0;
			int nRowLimit = 0;

			// Check for hide private records.
			if (App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive) {

				// Both hide and mask modes load only non-private rows here. The parameter is
				// passed as the string "0" to match the string argument list.
				sSelection = "private=?";
				listArgs.Add("0");
			}


			if (this.CategoryFilterList != null && this.CategoryFilterList.Count > 0) {

				// The category filter goes into the WHERE clause only when UseSearchInQuery is
				// false. Otherwise it is left out of the query here, and a search may carry the
				// categories itself through searchCategories.
				if (this.UseSearchInQuery == false) {

					// Build selection statement to filter categories.
					string categorySelection = null;
					List<string> categoryArgs = null;
					// The last argument picks AND or OR matching across the selected categories,
					// following the multi-category preference. The category args are appended to
					// listArgs in the same order as their placeholders, after any private arg.
					categorySelection = App.DB.Histories.GetSelectCategoryFilter("multiCategory", this.CategoryFilterList, out categoryArgs, (Prefs.Categories.MultiCategoryMode == QuaviRex.Prefs.CategoryPrefs.MultiCategoryModeOption.And));
					if (!string.IsNullOrEmpty(categorySelection) && categoryArgs != null) {

						// Wrap the existing clause before adding the category clause, so an OR
						// inside the category filter cannot escape the private restriction.
						// Example: "private=?" plus "a OR b" becomes "(private=?) AND (a OR b)".
						if (sSelection.Length > 0)
							sSelection = "(" + sSelection + ") AND (";
						else
							sSelection += "(";

						sSelection += categorySelection + ")";
						listArgs.AddRange(categoryArgs);
					}
				}
			}

			// Build search strings
			if (!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1) {

				// Build the search selection.
				string searchSelection = null;
				List<string> searchArgs = null;
				string[] searchCategories = null;
				// Categories are handed to the search only when category search follows the
				// category filter and the filter is not empty. Otherwise searchCategories stays
				// null.
				if (Prefs.Categories.CategorySearch == QuaviRex.Prefs.CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0)
					searchCategories = CategoryFilterList.ToArray();
				searchSelection = Histories.BuildSearchSelection(Prefs.Histories.SearchField, SearchText, out searchArgs, searchCategories);

				if (!string.IsNullOrEmpty(searchSelection)) {

					// The search clause is ANDed onto whatever the private and category filters
					// already built. Its args are appended last, so the placeholder order stays
					// private, then category, then search.
					if (sSelection != null && sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND (";
					else
						sSelection = "(";

					sSelection += searchSelection + ")";
					listArgs.AddRange(searchArgs);
					// A row limit applies only when a search clause was actually added. With
					// nRowLimit left at 0 the call is passed no limit.
					nRowLimit = SEARCH_LIMIT;
				}
			}

			// Handle multiple users
			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled) {

				// The user filter is applied last and may rewrite both sSelection and listArgs
				// through ref. It must therefore run after every other clause is built.
				Users.AddUserFilterToQuery(this.UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID,
						Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);
			}

			// Sort and grouping are passed as null, so this query does not order the rows.
			return App.DB.Histories.GetRecords(Histories.Fields.ALL_FIELDS, sSelection, listArgs.ToArray(), null, null, nRowLimit, nRowOffset);
		}


		// ******************************************************************
		// SaveRecord
		// ******************************************************************

		protected override void SaveRecord(long lID, Dictionary<string, object> values) {

			// Update the database with new record values.

			if (values.Count > 0)
				values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));

			// A positive ID updates the existing row. Zero or a negative ID inserts a new one, and
			// OnRecordAdded then receives the new row's ID.
			if (lID > 0) {

				App.DB.Histories.UpdateRecord(lID, values);
				OnRecordChanged(BaseTable.RecordType.History, lID);
			}
			else {

				long newID = App.DB.Histories.AddRecord(values);
				OnRecordAdded(BaseTable.RecordType.History, newID);
			}
		}


		// ******************************************************************
		// OnDeleteRecord
		// ******************************************************************

		protected override void OnDeleteRecord(long lID) {
			
			// Called when a record should be deleted.

			Log.d(TAG, "OnDeleteRecord(" + lID + ")");

			// Delete the record.
			App.DB.Histories.DeleteRecord(lID);

			// Force the refresh of the list.
			this.RefreshList();

			// Record deleted.
			OnRecordDeleted(BaseTable.RecordType.History, lID);
		}


		// ******************************************************************
		// GetRecordDisplayString
		// ******************************************************************

		protected override string GetRecordDisplayString(long lID) {

			// Build a string to display the history.

			string record_string = "";

			using (DataTable rsHistories = App.DB.Histories.GetRecord(lID)) {

				DataRow row = rsHistories != null && rsHistories.Rows.Count > 0 ? rsHistories.Rows[0] : null;
				if (row != null) {
					// This cast assumes the subject column holds a string. A DBNull subject would
					// throw here. A missing row leaves the display string empty.
					record_string = (string)row[PARAMETER_SUBJECT];
				}
			}
			return record_string;
		}


		// ****************************************************************
		// OnDeleteRecords
		// ****************************************************************

		protected override void OnDeleteRecords(List<long> listIds) {

			// Deletes the records

			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

			// All deletes and their OnRecordDeleted notifications happen inside one transaction.
			// If something throws before CommitTransaction, the commit is never reached.
			App.DB.BeginTransaction();

			// Unlike OnDeleteRecord, the list is not refreshed here after deleting.
			foreach (long lID in listIds) {

				// Delete the record
				App.DB.Histories.DeleteRecord(lID);

				// Record deleted
				OnRecordDeleted(BaseTable.RecordType.History, lID);
			}

			App.DB.CommitTransaction();
		}


		// ******************************************************************
		// OnGridListSwap
		// ******************************************************************

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false) {

			// Called when List button is pressed

			App.Prefs.Histories.LastListView = QuaviRex.Prefs.BasePrefs.LastListViewOption.List;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange, bLargerView);
		}


		// ******************************************************************
		// GetFields
		// ******************************************************************

		protected override List<FieldInfo> GetFields() {

			// Gets the list of fields supported by this grid.

			List<FieldInfo> fields = base.GetFields();
			if(fields == null)
				fields = new List<FieldInfo>();
			
			// Add the history specific fields
			fields.Add(FieldInfo.FieldInfoText(App.GetString("Subject"), PARAMETER_SUBJECT, false));
			fields.Add(FieldInfo.FieldInfoText(App.GetString("Category"), "multiCategory", (IValueConverter)FindResource("SemicolonListConverter"), null, true));
			// MaxNoteLength caps the note text shown in the grid through StringLimitConverter. The
			// stored note is not changed.
			fields.Add(FieldInfo.FieldInfoText(App.GetString("Note"), PARAMETER_NOTE, (IValueConverter)FindResource("StringLimitConverter"), MaxNoteLength, false));
			fields.Add(FieldInfo.FieldInfoCheck(App.GetString("Private"), "private", false));
			fields.Add(FieldInfo.FieldInfoText(App.GetString("Location"), "location", false));
			fields.Add(FieldInfo.FieldInfoDateTime(App.GetString("Date"), "timeStamp", true));
			fields.Add(FieldInfo.FieldInfoText(App.GetString("Contacts"), "contactNames", (IValueConverter)FindResource("SemicolonListConverter"), null, true));
			fields.Add(FieldInfo.FieldInfoDateTime(App.GetString("Modified"), "modifiedHH", true));
			fields.Add(FieldInfo.FieldInfoDateTime(App.GetString("Created"), "createDate", true));


			// Add a hidden field to store the ID of current record
			FieldInfo field = FieldInfo.FieldInfoText(App.GetString("UniqueID"), "_id", false);
			// Marks the hidden column that holds the record ID the grid uses for selection.
			field.IsIDField = true;
			fields.Add(field);
			fields.Add(FieldInfo.FieldInfoRowNumber());

			return fields;
		}

		protected override string GetDeleteConfirmationMessage(long lID) {

			// Gets the message for the delete confirmation dialog for the specified record.

			string record_string = GetRecordDisplayString(lID);
			return App.GetString("DeleteConfirmationHistory", record_string);
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs) {

			// Gets the message for the delete confirmation dialog for the specified list of record
			// IDs.
			return App.GetString("DeleteConfirmationHistoryMultiple", listIDs.Count.ToString());
		}


		// ******************************************************************
		// GetImportExportFieldList
		// ******************************************************************

		protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList() {

			// Gets the list of fields supported by this grid and the associated 
			// information about each field, used for import and export.

			List<ImportExportHelper.FieldInfo> fields = base.GetImportExportFieldList();
			if (fields == null)
				fields = new List<ImportExportHelper.FieldInfo>();

			// Cache converters.
			PriorityConverter priorityConverter = new PriorityConverter();
			// Tasks priority preferences drive how the history priority is exported, and the
			// symbol form is turned off for file output.
			priorityConverter.PriorityStyle = Prefs.Tasks.PriorityStyle;
			priorityConverter.UseSymbol = false;
			SemicolonListConverter semicolonListConverter = new SemicolonListConverter();

			// History import/export fields
			fields.Add(new ImportExportHelper.FieldInfo(PARAMETER_SUBJECT, ImportExportHelper.FieldFormatType.String, "Subject", null));
			fields.Add(new ImportExportHelper.FieldInfo("timeStamp", ImportExportHelper.FieldFormatType.DateTimeLocal, "Timestamp", null));
			fields.Add(new ImportExportHelper.FieldInfo(PARAMETER_DURATION, ImportExportHelper.FieldFormatType.Number, "Duration", null));
			fields.Add(new ImportExportHelper.FieldInfo("location", ImportExportHelper.FieldFormatType.String, "Location", null));
			fields.Add(new ImportExportHelper.FieldInfo("contactNames", ImportExportHelper.FieldFormatType.String, "Contacts", semicolonListConverter));
			fields.Add(new ImportExportHelper.FieldInfo("private", ImportExportHelper.FieldFormatType.TrueFalse, "Private", null));
			fields.Add(new ImportExportHelper.FieldInfo(PARAMETER_NOTE, ImportExportHelper.FieldFormatType.String, "Note Body", null));
			fields.Add(new ImportExportHelper.FieldInfo("multiCategory", ImportExportHelper.FieldFormatType.String, "Categories", semicolonListConverter));
			// Alpha style exports the text column. Other styles export the numeric column through
			// the converter. Both use the "Priority" header, so only one is ever added.
			if(Prefs.Tasks.PriorityStyle == QuaviRex.Prefs.TasksPrefs.PriorityStyleOption.Alpha)
				fields.Add(new ImportExportHelper.FieldInfo("priorityString", ImportExportHelper.FieldFormatType.String, "Priority", null));
			else
				fields.Add(new ImportExportHelper.FieldInfo("priority", ImportExportHelper.FieldFormatType.Number, "Priority", priorityConverter));

			// Unique ID field. Must use same Display Name as Deja Office UniqueID field.
			fields.Add(new ImportExportHelper.FieldInfo("_id", ImportExportHelper.FieldFormatType.String, "Unique ID", null, new string[] { App.GetString("UniqueID") }, true, true));
			return fields;
		}

		protected override bool ImportRecord(Dictionary<string, object> record) {

			// Import/save the specified record. Returns true on success. Returns false on failure.

			if (record == null)
				return false;

			DateTime now = DateTime.UtcNow;
			// The modified stamp is set from UtcNow before the change check, as in SaveRecord and
			// SetOwnersForRecord. The creation stamp is set only when a new row is added.
			record["modifiedHH"] = BaseTable.ToDateTime(now, true);

			// Only when no single category was supplied, the first entry of the multi-category
			// list becomes the primary category.
			if (record.ContainsKey("multiCategory") && !record.ContainsKey("category"))
				record.Add("category", BaseTable.FirstInList(record["multiCategory"] as string));

			// Resolve the contact IDs with the contact names.
			string contactIDs = (record.ContainsKey(PARAMETER_CONTACT_IDS)) ? record[PARAMETER_CONTACT_IDS] as string : "";
			string contactNames = (record.ContainsKey("contactNames")) ? record["contactNames"] as string : "";
			// Names and IDs are reconciled together, and both are written back into the record.
			App.DB.ResolveContacts(contactNames, contactIDs, out contactNames, out contactIDs);
			record[PARAMETER_CONTACT_IDS] = contactIDs;
			record["contactNames"] = contactNames;


			// Check to see if we have a valid unique ID. Log will be recorded by GetIDFromImportFields if not.
			long recordID = GetIDFromImportFields(record, true);
			// If UpdateRecord fails for an existing ID, the code falls through and adds the record
			// as a new row.
			if (recordID >= 0) {

				// Avoid changed history records if record has not changed.
				record["clxdeleted"] = 0L;
				// Unchanged records count as imported without being written, so their modified
				// stamps are left as they were.
				if (App.DB.Histories.IsChanged(recordID, record)) {

					// Update the existing record.
					if(App.DB.Histories.UpdateRecord(recordID, record) == true)
						return true;
				}
				else {
					Log.d(TAG, "ImportRecord() Record not changed, ignoring");
					return true;
				}
			}

			// No record ID given. Add new record.
			record["createDate"] = BaseTable.ToDateTime(now, true);
			long history_id = App.DB.Histories.AddRecord(record);
			return history_id > 0;
		}


		// ******************************************************************
		// UpdateSearchingFieldText
		// ******************************************************************

		protected override void UpdateSearchingFieldText() {

			// Update the text to display in the label next to the search box.

			base.UpdateSearchingFieldText();
			this.SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}


		// ******************************************************************
		// SaveSort
		// ******************************************************************

		protected override void SaveSort(string sField, QuaviRex.Prefs.BasePrefs.SortDirectionOption sortDirection) {

			// Saves the current sort setting for this page.

			base.SaveSort(sField, sortDirection);

			// Store sort order in preference file.
			this.Prefs.Histories.GridSortField = sField;
			this.Prefs.Histories.GridSortDirection = sortDirection;
		}


		// ******************************************************************
		// LoadSort
		// ******************************************************************

		public override bool LoadSort(out string sField, out QuaviRex.Prefs.BasePrefs.SortDirectionOption sortDirection) {

			// Load the saved sort setting for this page.

			base.LoadSort(out sField, out sortDirection);

			// Open sort order from preference file.
			sField = this.Prefs.Histories.GridSortField;
			sortDirection = this.Prefs.Histories.GridSortDirection;

			// This always reports that a saved sort exists, so the stored preference values
			// replace whatever the base method returned.
			return true;
		}


		// ******************************************************************
		// OnLoaded
		// ******************************************************************

		protected override void OnLoaded() {

			// Called after the base class has finished loading.

			if (!string.IsNullOrWhiteSpace(this.Prefs.Histories.UserFilter))
				this._UserFilterIds = this.Prefs.Histories.UserFilter;

			// Load category filter.
			this.CategoryFilterList = CategoryFilterPrefToList(this.Prefs.Histories.CategoryFilter, "*", "-");

			// Filters are restored before the base load, so the first query uses them.
			base.OnLoaded();
		}


		// ******************************************************************
		// OnUserFilterIdsChanged
		// ******************************************************************

		protected override void OnUserFilterIdsChanged() {

			// Called when the user filter has changed.

			base.OnUserFilterIdsChanged();

			// Persist user filter ID preference.
			this.Prefs.Histories.UserFilter = this.UserFilterIds;
		}


		// ******************************************************************
		// OnRecordsLoaded
		// ******************************************************************

		protected override void OnRecordsLoaded() {

			// Called after the grid data has been loaded.

			base.OnRecordsLoaded();

			// Select the record in the list, if there is one selected, and
			// we are not searching.
			if (!this.RefreshingList && this.Prefs.Histories.ListLastRecordID != 0
					&& !this.IsPicker && this.DataGridControl.SelectedItem == null
					&& !this.IsFloating && string.IsNullOrEmpty(this.SearchText)) {

				this.DataGridControl.SelectedValue = this.Prefs.Histories.ListLastRecordID;
				this.ScrollToSelectedIndex();
			}
		}


		// ******************************************************************
		// SaveGridPageInfo
		// ******************************************************************

		public override void SaveGridPageInfo() {

			// Called when deactivating the page. Save info about the list 
			// to be re-stored when the page is made active.

			base.SaveGridPageInfo();

			// Remember the selected record ID, if we are not a picker or floating list, and
			// there is no active search text.
			if (!this.IsPicker && !this.IsFloating && string.IsNullOrEmpty(this.SearchText))
				this.Prefs.Histories.ListLastRecordID = this.SelectedRecordID;

			// Persist column widths.
			this.Prefs.Histories.GridColumnWidths = ColumnWidthsToPreference(this.ColumnWidths);
		}


		// ******************************************************************
		// LoadFieldWidths
		// ******************************************************************

		protected override void LoadFieldWidths() {

			// Loads the column widths from saved application resources.

			base.LoadFieldWidths();

			// Load column widths
			this.ColumnWidths = PreferenceToColumnWidths(this.Prefs.Histories.GridColumnWidths);
		}


		// ******************************************************************
		// OnCategoryFilterListChanged
		// ******************************************************************

		protected override void OnCategoryFilterListChanged() {

			// Called after the category filter list values have changed.

			base.OnCategoryFilterListChanged();

			// Save category filter to prefs.
			this.Prefs.Histories.CategoryFilter = CategoryFilterListToPref(this.CategoryFilterList, "*", "-");
		}


		// ******************************************************************
		// GetAddRecordParameters
		// ******************************************************************

		protected override PageParameters GetAddRecordParameters() {

			// Gets additional parameters to be send to the add record page.

			PageParameters results = base.GetAddRecordParameters();
			// Start from the base parameters so the base additions are kept, and create an empty
			// set only when the base returns null.
			if(results == null)
				results = new PageParameters();

			// Set the default category to whatever Category Filter we are using.
			if (this.CategoryFilterList != null && this.CategoryFilterList.Count > 0) {

				// Verify we are in categories mode.
				if (this.Prefs.Histories.DefaultCategory == "") {

					// Ignore the '-' category in filter.
					List<string> categories = new List<string>(this.CategoryFilterList);
					// Removing "-" takes out the filter's no-category entry, so it is never passed
					// on as a default category.
					if (categories != null && categories.Count > 0)
						categories.Remove("-");

					// Default to the category filters we are using.
					results[BasePage.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(categories);
				}
			}
			return results;
		}


		// ******************************************************************
		// ReportName
		// ******************************************************************

		protected override string ReportName {

			// The name to assign to reports generated from this page.

			get { return App.GetString("HistoryReport"); }
		}


		// ******************************************************************
		// OnResolveContacts
		// ******************************************************************

		protected override void OnResolveContacts(bool bAllContacts) {

			// Replace previous contact names with new contact names for the contacts that
			// have been updated.

			// Let the base class do anything it needs to.
			base.OnResolveContacts(bAllContacts);

			// Handle the resolution in this database table.
			this.OnResolveContacts(App.DB.Histories, "UpdatingHistoriesCount", bAllContacts);
		}


		// ******************************************************************
		// OnRestoreDeleted
		// ******************************************************************

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned) {

			// REstore the records that have been deleted

			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

			// Restore deleted records in the database.
			int count = App.DB.Histories.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);

			// Refresh the list to see the restored records.
			this.RefreshList();

			// Let the user know.
			Dialogs.DialogPrompt.Show(App.GetString("RestoredXRecords", count.ToString()), Dialogs.DialogPrompt.PromptType.OK);
		}
		#endregion


		// ******************************************************************
		// SetOwnersForRecord
		// ******************************************************************

		protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds) {

			// Set owner for the specified record.

			if (listOwnerIds.Count == 0)
				return;

			// Change the value for the UI list.
			base.SetOwnersForRecord(lID, listOwnerIds);

			// Build the list of users with this value set instead of simple string, and save it in the database
			// for persistane.
			List<MultiUserOwnerInfo> listMultiUserOwners = new List<MultiUserOwnerInfo>();
			foreach (long userID in listOwnerIds) {

				MultiUserOwnerInfo ownerInfo = new MultiUserOwnerInfo();
				ownerInfo.UserID = userID;
				// Owners set from this grid are stored without notification.
				ownerInfo.Notify = false;
				listMultiUserOwners.Add(ownerInfo);
			}

			Dictionary<string, object> values = new Dictionary<string, object>();
			// The first ID in the list becomes the primary owner. An empty list returns early
			// above, so index 0 always exists here.
			values[PARAMETER_USER_ID] = listOwnerIds[0];
			values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listMultiUserOwners);
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

			App.DB.Histories.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.History, lID);
		}
	}
}
