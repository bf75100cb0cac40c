/*
 * Shows deal records in a data grid by filling in the hooks and properties of BaseDataGridPage.
 * LoadRecords builds a parameterized query from the private-record, search-text and user filters
 * and reads deals through App.DB.Deals. The same table object saves, deletes, imports, restores
 * and reassigns deals, and the matching events are raised after each change. Sort order, column
 * widths, user and category filters and the last selected record are kept in Prefs.Deals. OnLoaded
 * reads the stored filters before it calls base.OnLoaded. GetFields and GetImportExportFieldList
 * describe the grid columns and the import/export columns.
 */
using QuaviRex.Converters;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using System.Windows.Data;

namespace QuaviRex.Pages.DealPages
	{
	public partial class DealDataGridPage : BaseDataGridPage
		{
		/// <summary>
		/// Tag passed to Log.d by the delete and import methods.
		/// </summary>
		private const string TAG = "DealDataGridPage";
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DealPages/DealDataGridPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override DataGrid DataGridControl { get { return DataGridRecords; } }
		protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override Uri NavigationUriListPage { get { return DealListPage.NAVIGATE_URI; } }
		protected override Uri EditPageUri { get { return DealEditPage.NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return DealViewPage.NAVIGATE_URI; } }
		/// <summary>
		/// "autoid" is also the column that GetFields and GetImportExportFieldList mark as the
		/// unique ID.
		/// </summary>
		protected override string IDField { get { return "autoid"; } }
		protected override string UserField { get { return PARAMETER_USER_ID; } }
		protected override string MultiUserField { get { return PARAMETER_MULTIUSER_ID; } }
		protected override string CategoryField { get { return "clxcategory"; } }
		protected override string MultiCategoryField { get { return "multiCategory"; } }
		protected override string PageDisplayName { get { return App.GetString("DejaDeals"); } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
		protected override string GridSelectedFields { get { return Prefs.Deals.GridFieldList; } set { Prefs.Deals.GridFieldList = value; } }
		protected override SearchListControl SearchControl { get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override string NoteField { get { return PARAMETER_NOTE; } }

		public DealDataGridPage()
			{
			InitializeComponent();
			// Marks this page as handling deal records; the same RecordType.Deal value is passed
			// to every record event raised below.
			PageRecordType = BaseTable.RecordType.Deal;
			}

		/// <summary>
		/// The selection uses "?" placeholders, and listSelectionArgs holds their values in the
		/// same order, so each filter appends its text and its arguments together. Example: with
		/// private records hidden and a search clause "subject LIKE ?" with argument "%ab%", the
		/// selection becomes "(private=?) AND (subject LIKE ?)" with arguments "0", "%ab%".
		/// </summary>
		protected override DataTable LoadRecords()
			{
			string sSelection = "";

			List<string> listSelectionArgs = new List<string>();

			// Both values are passed to GetRecords as 0 unless a search clause sets iLimit to
			// SEARCH_LIMIT.
			int iLimit = 0;
			int iOffset = 0;

			// Hiding and masking private records both keep only rows whose private column is 0.
			if(App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive)
				{
				sSelection = "private=?";
				listSelectionArgs.Add("0");
				}

			// If text is being searched for, add that to the query
			if(!string.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
				{
				// A single-character search is ignored because the outer check needs a length of
				// at least 2.
				string sSearch = null;
				List<string> listSearchArgs = null;
				// Categories narrow the search only when the preference asks for the selected
				// category and at least one category filter is set; otherwise null is passed.
				string[] catArgs = Prefs.Categories.CategorySearch==CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count>0 ? CategoryFilterList.ToArray() : null;
				sSearch = Deals.BuildSearchSelection(Prefs.Deals.SearchField, SearchText, out listSearchArgs, catArgs);
				if(!string.IsNullOrEmpty(sSearch))
					{
					// Each part is wrapped in parentheses so that an OR inside the search clause
					// cannot combine with the private filter.
					if(sSelection != null && sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND (";
					else
						sSelection = "(";
					sSelection += sSearch + ")";
					listSelectionArgs.AddRange(listSearchArgs);
					// The row limit is set only when the search produced a clause.
					iLimit = SEARCH_LIMIT;
					}
				}

			// Add User Filter to Query
			if(Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
				{
				// The user filter comes last and receives both the selection and the argument list
				// by ref, so it can extend both and keep them in step.
				Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
				}

			// Gather the records from the database
			return App.DB.Deals.GetRecords(Deals.Fields.ALL_FIELDS, sSelection, listSelectionArgs.ToArray(), null, null, iLimit, iOffset);
			}

		protected override void SaveRecord(long lID, Dictionary<string, object> values)
			{
			if(values.Count > 0) // Only set it modified if there is something different or the record is new
				values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));

			// A positive ID updates an existing deal; zero or a negative ID adds a new one.
			if(lID > 0)
				{
				App.DB.Deals.UpdateRecord(lID, values);
				OnRecordChanged(BaseTable.RecordType.Deal, lID);
				}
			else
				{
				long lNewID = App.DB.Deals.AddRecord(values);
				// The event receives the ID the database assigns to the new record.
				OnRecordAdded(BaseTable.RecordType.Deal, lNewID);
				}
			}

		protected override void OnDeleteRecord(long lID)
			{
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");
			// The list is refreshed before the deletion event is raised, so handlers run after the
			// grid no longer holds the record.
			App.DB.Deals.DeleteRecord(lID);
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Deal, lID);
			}

		protected override string GetRecordDisplayString(long lID)
			{
			string sDisplay = "";
			// Returns an empty string when the record is not found or its subject is empty.
			using(DataTable dtbl = App.DB.Deals.GetRecord(lID))
				{
				if(dtbl != null)
					{
					// Only the first row is read; GetRecord is expected to return at most one row
					// for an ID.
					DataRow drow = dtbl.Rows.Count > 0 ? dtbl.Rows[0] : null;
					if(drow != null)
						sDisplay = drow[PARAMETER_SUBJECT] as string ?? "";
					drow = null;
					}
				}
			return sDisplay;
			}

		protected override void OnDeleteRecords(List<long> listIds)
			{
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
			// All deletions run inside one transaction, and the event for each record is raised
			// before the commit. This method does not call RefreshList, whereas OnDeleteRecord
			// does.
			App.DB.BeginTransaction();

			foreach(long lID in listIds)
				{
				App.DB.Deals.DeleteRecord(lID);
				OnRecordDeleted(BaseTable.RecordType.Deal, lID);
				}

			App.DB.CommitTransaction();
			}

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
			{
			// Records List as the last view for deals before the base class performs the swap.
			App.Prefs.Deals.LastListView = BasePrefs.LastListViewOption.List;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange, bLargerView);
			}

		protected override List<FieldInfo> GetFields()
			{
			List<FieldInfo> list = base.GetFields();
			if(list == null)
				list = new List<FieldInfo>();

			// Custom field captions come from preferences; a blank or whitespace label falls back
			// to the localized "Custom1" or "Custom2" string.
			string sLabel1 = Prefs.Deals.UserLabel1;
			string sLabel2 = Prefs.Deals.UserLabel2;
			if(string.IsNullOrWhiteSpace(sLabel1))
				sLabel1 = App.GetString("Custom1");
			if(string.IsNullOrWhiteSpace(sLabel2))
				sLabel2 = App.GetString("Custom2");

			list.Add(FieldInfo.FieldInfoText(App.GetString("Subject"), PARAMETER_SUBJECT, false));
			// Multi-valued columns are displayed through the "SemicolonListConverter" resource;
			// FindResource throws if that key cannot be found.
			list.Add(FieldInfo.FieldInfoText(App.GetString("Category"), "multiCategory", (IValueConverter)FindResource("SemicolonListConverter"), null, true));
			list.Add(FieldInfo.FieldInfoText(App.GetString("Note"), PARAMETER_NOTE, (IValueConverter)FindResource("StringLimitConverter"), MaxNoteLength, false));
			list.Add(FieldInfo.FieldInfoCheck(App.GetString("Private"), "private", false));
			list.Add(FieldInfo.FieldInfoText(App.GetString("Location"), "location", false));
			list.Add(FieldInfo.FieldInfoDate(App.GetString("EstimatedCloseDate"), "estCloseDate", true));
			list.Add(FieldInfo.FieldInfoDate(App.GetString("OpenDate"), "openDate", true));
			list.Add(FieldInfo.FieldInfoDate(App.GetString("ActualCloseDate"), "actualCloseDate", true));
			list.Add(FieldInfo.FieldInfoText(App.GetString("Contacts"), "multiContactNames", (IValueConverter)FindResource("SemicolonListConverter"), null, true));
			list.Add(FieldInfo.FieldInfoDateTime(App.GetString("Modified"), "modifiedHH", true));
			list.Add(FieldInfo.FieldInfoDateTime(App.GetString("Created"), "createDate", true));
			// Total is bound together with the "currency" and "totalString" columns and formatted
			// by ExpenseAmountConverter.
			list.Add(FieldInfo.FieldInfoText(App.GetString("Total"), "total", "currency", "totalString", new QuaviRex.Converters.ExpenseAmountConverter(), null, false));
			list.Add(FieldInfo.FieldInfoNumber(App.GetString("Probability"), "probability", long.MinValue, long.MaxValue));
			list.Add(FieldInfo.FieldInfoText(sLabel1, "user1", false));
			list.Add(FieldInfo.FieldInfoText(sLabel2, "user2", false));
			// Stage is combined with the "status" column by a multi-value converter.
			list.Add(FieldInfo.FieldInfoText(App.GetString("Stage"), "stage", "status", (IMultiValueConverter)new QuaviRex.Converters.DealStageStatusConverter(), null, true));

			FieldInfo fieldId = FieldInfo.FieldInfoText(App.GetString("UniqueID"), "autoid", false);
			// Flags this column as the unique ID column before it is added.
			fieldId.IsIDField = true;
			list.Add(fieldId);

			list.Add(FieldInfo.FieldInfoRowNumber());

			return list;
			}

		protected override string GetDeleteConfirmationMessage(long lID)
			{
			return App.GetString("DeleteConfirmationDeal", GetRecordDisplayString(lID));
			}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
			{
			// Only the number of selected records goes into the message, not their subjects.
			return App.GetString("DeleteConfirmationDealMultiple", listIDs.Count.ToString());
			}

		protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
			{
			List<ImportExportHelper.FieldInfo> list = base.GetImportExportFieldList();
			if(list == null)
				list = new List<ImportExportHelper.FieldInfo>();

			// One converter instance is shared by the Contacts and Categories columns.
			SemicolonListConverter listConverter = new SemicolonListConverter();

			list.Add(new ImportExportHelper.FieldInfo(PARAMETER_SUBJECT, ImportExportHelper.FieldFormatType.String, "Subject", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("estCloseDate", ImportExportHelper.FieldFormatType.DateUtc, "Estimated Close Date", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("actualCloseDate", ImportExportHelper.FieldFormatType.DateUtc, "Actual Close Date", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("openDate", ImportExportHelper.FieldFormatType.DateUtc, "Open Date", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("location", ImportExportHelper.FieldFormatType.String, "Location", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("multiContactNames", ImportExportHelper.FieldFormatType.String, "Contacts", listConverter, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("private", ImportExportHelper.FieldFormatType.TrueFalse, "Private", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo(PARAMETER_NOTE, ImportExportHelper.FieldFormatType.String, "Note Body", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("multiCategory", ImportExportHelper.FieldFormatType.String, "Categories", listConverter, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("probability", ImportExportHelper.FieldFormatType.Number, "Probability", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("total", "currency", ImportExportHelper.FieldFormatType.Number, "Total", new QuaviRex.Converters.ExpenseAmountConverter(), null, false));
			list.Add(new ImportExportHelper.FieldInfo("user1", ImportExportHelper.FieldFormatType.String, "User 1", null, null, false, false));
			list.Add(new ImportExportHelper.FieldInfo("user2", ImportExportHelper.FieldFormatType.String, "User 2", null, null, false, false));
			// The unique ID column also lists the localized "UniqueID" text as an extra name.
			list.Add(new ImportExportHelper.FieldInfo("autoid", ImportExportHelper.FieldFormatType.String, "Unique ID", null, new[] { App.GetString("UniqueID") }, true, true));

			return list;
			}

		/// <summary>
		/// Returns true when an existing deal is updated, is unchanged, or when a new deal is added
		/// with a positive ID.
		/// </summary>
		protected override bool ImportRecord(Dictionary<string, object> record)
			{
			if(record == null)
				return false;

			// The same local time is used for modifiedHH and, when a record is added, for
			// createDate.
			DateTime dtNow = DateTime.Now;
			record["modifiedHH"] = BaseTable.ToDateTime(dtNow, true);

			// When the import supplies categories but no primary category, the first entry of
			// multiCategory becomes the primary category.
			if(record.ContainsKey("multiCategory") && !record.ContainsKey("clxcategory"))
				record["clxcategory"] = BaseTable.FirstInList(record["multiCategory"] as string);

			// A missing key gives an empty string; a value that is present but not a string gives
			// null.
			string sIds = record.ContainsKey("multiContactIds") ? record["multiContactIds"] as string : "";
			string sNames = record.ContainsKey("multiContactNames") ? record["multiContactNames"] as string : "";
			// Names and IDs are resolved against each other; the resolved names and IDs are
			// written back into the record.
			App.DB.ResolveContacts(sNames, sIds, out sNames, out sIds);
			record["multiContactIds"] = sIds;
			record["multiContactNames"] = sNames;

			// A non-negative ID means the imported row matched an existing deal.
			long id = GetIDFromImportFields(record, true);
			if(id >= 0)
				{
				// Matching rows are written with clxdeleted set to 0, so a previously deleted deal
				// becomes active again.
				record["clxdeleted"] = 0L; // Undelete just in case it was deleted and brought back

				if(App.DB.Deals.IsChanged(id, record))
					{
					// If UpdateRecord returns false, control falls through and the row is added as
					// a new deal.
					if(App.DB.Deals.UpdateRecord(id, record))
						return true;
					}
				else
					{
					Log.d(TAG, "ImportRecord() Record not changed, ignoring");
					return true; // Deal is there, just didn't need to update it, return as a success
					}
				}

			// createDate is set only on the add path, so updates keep the stored creation date.
			record["createDate"] = BaseTable.ToDateTime(dtNow, true);
			return App.DB.Deals.AddRecord(record) > 0;
			}

		protected override void UpdateSearchingFieldText()
			{
			base.UpdateSearchingFieldText();
			// Replaces the text set by the base method with a deal-specific one that mentions
			// subject and notes.
			SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
			}

		protected override void SaveSort(string sField, BasePrefs.SortDirectionOption sortDirection)
			{
			base.SaveSort(sField, sortDirection);
			// The deal preferences are written after the base method has run.
			Prefs.Deals.GridSortField = sField;
			Prefs.Deals.GridSortDirection = sortDirection;
			}

		public override bool LoadSort(out string sField, out BasePrefs.SortDirectionOption sortDirection)
			{
			base.LoadSort(out sField, out sortDirection);
			// The values loaded by the base method are replaced by the deal preferences, and the
			// method returns true in every case.
			sField = Prefs.Deals.GridSortField;
			sortDirection = Prefs.Deals.GridSortDirection;
			return true;
			}

		protected override void OnLoaded()
			{
			if(!string.IsNullOrWhiteSpace(Prefs.Deals.UserFilter))
				{
				// A blank preference leaves the current user filter unchanged. The backing field
				// is set before base.OnLoaded runs.
				_UserFilterIds = Prefs.Deals.UserFilter;
				}

			// "-" is the marker for the empty-category filter, as in GetAddRecordParameters; both
			// markers must match those used in OnCategoryFilterListChanged.
			CategoryFilterList = CategoryFilterPrefToList(Prefs.Deals.CategoryFilter, "*", "-");

			base.OnLoaded();
			}

		protected override void OnUserFilterIdsChanged()
			{
			base.OnUserFilterIdsChanged();
			Prefs.Deals.UserFilter = UserFilterIds;
			}

		protected override void OnRecordsLoaded()
			{
			base.OnRecordsLoaded();

			// The last selected deal is restored only on a first load that is not a refresh, in a
			// docked page that is not a picker, with no search text and nothing already selected.
			if(!RefreshingList && Prefs.Deals.ListLastRecordID != 0 && !IsPicker && DataGridControl.SelectedItem == null && !IsFloating && string.IsNullOrEmpty(SearchText))
				{
				DataGridControl.SelectedValue = Prefs.Deals.ListLastRecordID;
				ScrollToSelectedIndex();
				}
			}

		public override void SaveGridPageInfo()
			{
			base.SaveGridPageInfo();

			if(!IsPicker && !IsFloating && string.IsNullOrEmpty(SearchText)) // Don't want to save the selection when we are selecting or floating because it causes the list item to "jump"
				Prefs.Deals.ListLastRecordID = SelectedRecordID;

			// Column widths are saved every time, even when the selection is not.
			Prefs.Deals.GridColumnWidths = ColumnWidthsToPreference(ColumnWidths);
			}

		protected override void LoadFieldWidths()
			{
			base.LoadFieldWidths();
			// Replaces the widths loaded by the base method with the stored deal widths.
			ColumnWidths = PreferenceToColumnWidths(Prefs.Deals.GridColumnWidths);
			}

		protected override void OnCategoryFilterListChanged()
			{
			base.OnCategoryFilterListChanged();

			// Stored with the same "*" and "-" markers that OnLoaded reads back.
			Prefs.Deals.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
			}

		protected override PageParameters GetAddRecordParameters()
			{
			PageParameters pageParams = base.GetAddRecordParameters();
			if(pageParams == null)
				pageParams = new PageParameters();

			// If there are some default categories selected on the list and a default category hasn't been selected, pass the list on
			if(CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Deals.DefaultCategory == "")
				{
				List<string> listCategories = new List<string>(CategoryFilterList);
				if(listCategories != null && listCategories.Count > 0 && listCategories.Contains("-")) // Don't want to transfer the EMPTY Cat filter
					listCategories.Remove("-");
				// The filter categories are passed only when no default category is set; the list
				// is normalized before it is passed to the add page.
				pageParams[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategories);
				}

			return pageParams;
			}

		protected override string ReportName { get { return App.GetString("DealReport"); } }
		protected override void OnResolveContacts(bool bAllContacts)
			{
			base.OnResolveContacts(bAllContacts);
			// Resolves the contacts stored on deals; "UpdatingDealsCount" is the string key passed
			// for the progress text.
			OnResolveContacts(App.DB.Deals, "UpdatingDealsCount", bAllContacts);
			}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
			{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
			// The number of restored records is shown to the user after the list is refreshed.
			int iRestored = App.DB.Deals.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
			RefreshList();
			DialogPrompt.Show(App.GetString("RestoredXRecords", iRestored.ToString()), DialogPrompt.PromptType.OK);
			}

		protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
			{
			// An empty owner list returns before base.SetOwnersForRecord is called and before any
			// update.
			if(listOwnerIds.Count == 0)
				return;

			base.SetOwnersForRecord(lID, listOwnerIds);

			// Set the users in the record
			List<MultiUserOwnerInfo> _listOwners = new List<MultiUserOwnerInfo>();
			foreach(long lUserId in listOwnerIds)
				{
				// Owners added here have Notify set to false.
				MultiUserOwnerInfo info = new MultiUserOwnerInfo();
				info.UserID = lUserId;
				info.Notify = false;
				_listOwners.Add(info);
				}

			Dictionary<string, object> valuesUser = new Dictionary<string, object>();
			// The first ID in the list becomes the primary owner, while the multi-user column
			// encodes every owner; the modification time is updated in the same write.
			valuesUser[PARAMETER_USER_ID] = listOwnerIds[0];
			valuesUser[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(_listOwners);
			valuesUser["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
			App.DB.Deals.UpdateRecord(lID, valuesUser);
			OnRecordChanged(BaseTable.RecordType.Deal, lID);
			}
		}
	}
