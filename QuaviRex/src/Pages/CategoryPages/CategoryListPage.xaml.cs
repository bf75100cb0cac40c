/*
 * Shows the category table as a list page and also as a picker dialog that returns chosen
 * categories, queries or groups to a callback. The instance side plugs category controls, sort
 * orders and a filtered query into BaseListPage, reading its flags from page parameters before
 * records load. Deleting categories gathers their names first, then removes the rows, then
 * recreates defaults and moves records that used those names. The static ShowCategoryPicker turns
 * a semicolon-separated name list into ID parameters, opens a DialogWindow on one of three pages,
 * and on close turns the selection back into a name list. CategoryPickerCallbackArgs carries that
 * result, including which names were left in a mixed checkbox state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.FilterPages;

namespace QuaviRex.Pages.CategoryPages
{
	/// <summary>
	/// Page showing a list of categories.
	/// </summary>
	public partial class CategoryListPage : BaseListPage
	{
		/// <summary>
		/// Log tag passed to every Log.d and Log.e call in this class, including those inside the
		/// static picker's handlers.
		/// </summary>
		private const string TAG = "CategoryListPage";

		/// <summary>
		/// The URI for navigating to this page.
		/// </summary>
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/CategoryPages/CategoryListPage.xaml", UriKind.Relative);

		/// <summary>
		/// Parameter key that LoadParameters reads into ShowNoCategory; when the key is absent the
		/// property keeps its default of true, so the Unfiled row is listed.
		/// </summary>
		public const string PARAMETER_SHOW_NO_CATEGORY = "showNoCategory";
		public bool ShowNoCategory { get; set; } = true;

		/// <summary>
		/// Parameter key that LoadParameters reads into ShowAllCategories; when false, the All
		/// Categories row is left out of the query and the plain name sort is used.
		/// </summary>
		public const string PARAMETER_SHOW_ALL_CATEGORIES = "showAllCategories";
		public bool ShowAllCategories { get; set; } = false;

		/// <summary>
		/// Record type taken from PARAMETER_RECORD_TYPE; Unknown means LoadRecords adds no
		/// isContact/isCalendar/... condition to its selection.
		/// </summary>
		private QuaviRex.Database.BaseTable.RecordType FilterRecordType = QuaviRex.Database.BaseTable.RecordType.Unknown;

		public CategoryListPage()
		{
			InitializeComponent();
			// Set after InitializeComponent so the base list page treats its records as
			// categories.
			PageRecordType = Database.BaseTable.RecordType.Category;
		}

		#region UI overrides

		/// <summary>
		/// These overrides give BaseListPage the controls, URIs and field names it works with; null
		/// is returned where this page has no such control, page or field.
		/// </summary>
		protected override Uri SelfUri
		{
			get { return NAVIGATE_URI; }
		}

		protected override ListView ListControl
		{
			get { return ListViewRecords; }
		}

		protected override Frame ViewFrameControl
		{
			get { return RecordContentFrame; }
		}

		protected override Frame ViewFrameControlList
		{
			get { return null; }
		}

		protected override TopBarControl TopBarControlFull
		{
			get { return TopBarOptionControlFull; }
		}

		protected override TopBarControl TopBarControlPartial
		{
			get { return TopBarOptionControl; }
		}

		protected override GridSplitter GridSplitterControl
		{
			get { return GridSplitterListRecord; }
		}

		protected override Uri NavigationUriDataGridPage
		{
			get { return null; }
		}

		protected override Uri ViewPageUri
		{
			get { return CategoryViewPage.NAVIGATE_URI; }
		}

		protected override Uri EditPageUri
		{
			get { return CategoryEditPage.NAVIGATE_URI; }
		}

		protected override Uri MiniListPageUri
		{
			get { return null; }
		}

		protected override string IDField
		{
			// Column that holds each category row's ID, used as the list's record key.
			get { return "autoid"; }
		}

		protected override string UserField
		{
			get { return null; }
		}

		protected override string MultiUserField
		{
			get { return null; }
		}

		protected override string CategoryField
		{
			get { return null; }
		}

		protected override string MultiCategoryField
		{
			get { return null; }
		}

		protected override string PageDisplayName
		{
			get { return App.GetString("DejaCategories"); }
		}

		protected override ExpandShrinkControl ExpandShrinkControl
		{
			get { return ExpandShrinkButtons; }
		}

		protected override Grid GridNoRecordsControl
		{
			get { return GridNoRecords; }
		}

		protected override SearchListControl SearchControl
		{
			get { return SearchListControl; }
		}

        protected override CategoryFilterButton CategoryFilterButton
        {
            get { return null; }
        }

        protected override Button ButtonPrivateViewControl
        {
            get { return null; }
        }

        protected override Grid GridPrivateViewControl
        {
            get { return null; }
        }

        protected override GridSplitter GridSplitterRightSideControl
        {
            get { return null; }
        }

        #endregion

        #region SortOrder

        private string SortOrderCategoryName
		{
			get
			{ // LAST parameter is direction
				// Rows are grouped by specialCode, highest first, and only the name part takes
				// SelectedSortDirection, so special rows keep their place when the user reverses
				// the order.
				return "specialCode DESC, clxcategory COLLATE NOCASE " + SelectedSortDirection;
			}
		}

		private string SortOrderCategoryNameWithAll
		{
			get
			{ // LAST parameter is direction
				// The replace() maps the All Categories code to 999999 so that, under DESC, that
				// row sorts ahead of rows with smaller codes; the rest of the order matches
				// SortOrderCategoryName.
				return "replace(specialCode," + ((int)Database.Categories.SpecialCode.AllCategories).ToString() + ",999999) DESC, clxcategory COLLATE NOCASE " + SelectedSortDirection;
			}
		}

		#endregion

		#region Load Parameters

		/// <summary>
		/// Runs base parsing first so Parameters is filled; each flag is only overwritten when its
		/// key is present, otherwise the field defaults stand.
		/// </summary>
		protected override void LoadParameters()
		{
			base.LoadParameters();

			if (Parameters != null)
			{
				if (Parameters.Contains(PARAMETER_SHOW_NO_CATEGORY))
					ShowNoCategory = Parameters.GetBool(PARAMETER_SHOW_NO_CATEGORY);

				if (Parameters.Contains(PARAMETER_SHOW_ALL_CATEGORIES))
					ShowAllCategories = Parameters.GetBool(PARAMETER_SHOW_ALL_CATEGORIES);

				if (Parameters.Contains(PARAMETER_RECORD_TYPE))
					FilterRecordType = (Database.BaseTable.RecordType)Parameters.GetLong(PARAMETER_RECORD_TYPE);
			}
		}

		#endregion

		#region BaseListPage overrides

		/// <summary>
		/// The last selected ID is stored only for the main list: pickers and floating windows skip
		/// it, and so does a search, so that a selection made in filtered results doesn't replace
		/// the remembered row.
		/// </summary>
		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();

			if (!IsPicker && !IsFloating)
			{
				if (String.IsNullOrEmpty(SearchText))
				{
					Prefs.Categories.ListLastRecordID = SelectedRecordID;
				}
			}
		}

        protected override void OnRecordsLoaded()
		{
			base.OnRecordsLoaded();

			// Restores the remembered row only when nothing is selected yet, the stored ID is
			// non-zero and the page is a full, unfiltered, non-mini list.
			if (Prefs.Categories.ListLastRecordID != 0 && !IsPicker && ListControl.SelectedItem == null)
			{
				if (!IsFloating && String.IsNullOrEmpty(SearchText) && !IsMiniMode)
				{
					ListControl.SelectedValue = Prefs.Categories.ListLastRecordID;
					ScrollToSelectedIndex();
				}
			}

			// Run on each load, so a category with every type flag cleared is repaired as soon as
			// it appears in RecordTable.
			CheckForDisabledCategories();

			// The CategoryManager resource is the shared category cache; after duplicates are
			// removed from the database it is refreshed before the list reloads, so the list and
			// the cache agree.
			CategoryManager categoryManager = (CategoryManager)this.FindResource("CategoryManager");
			if (categoryManager != null && categoryManager.HasDuplicates)
			{
				Log.d(TAG, "OnRecordsLoaded() Duplicate categories detected, deleting duplicates");
				App.DB.Categories.RemoveDuplicates();
				// force category refresh
				categoryManager.Refresh();
				// refresh list
				RefreshList();
			}
		}

		protected override void AddTopBarOptions(TopBarHelper topBarHelper)
		{
			base.AddTopBarOptions(topBarHelper);

			// In picker modes the top-bar option with ID 36 is removed if the base class added it.
			if (IsPicker || IsPickerMultiSelect)
			{ // remove restore option
				if (topBarHelper.IsOption(36))
					topBarHelper.Remove(36);
			}
		}

		/// <summary>
		/// Reads the semicolon list of ambiguous IDs passed by ShowCategoryPicker and seeds the
		/// CheckBoxAmbiguousConverter, so those rows first show the mixed checkbox state; an absent
		/// parameter or an empty list leaves the converter unchanged.
		/// </summary>
		protected override void UpdateConverters()
		{
			base.UpdateConverters();

			string sAmbiguousIds = Parameters.GetString(PARAMETER_AMBIGUOUS_IDS);
			if (sAmbiguousIds != null)
			{
                List<long> listAmbiguousIds = Database.BaseTable.ToList<long>(sAmbiguousIds);
				if (listAmbiguousIds != null && listAmbiguousIds.Count > 0)
				{
					UpdateCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", listAmbiguousIds);
				}
			}
		}

		/// <summary>
		/// Keeps AmbiguousRecordIDs in step with the converter when a row is selected after
		/// loading: a row the converter marks ambiguous is added, one it marks not ambiguous is
		/// removed, and a null answer leaves the list untouched.
		/// </summary>
		protected override void OnSelectedRecordIDAdded(long lID)
		{
			base.OnSelectedRecordIDAdded(lID);

			if (IsRecordsLoaded)
			{ // lID is row to update
				bool? bIsAmbiguous = IsCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", lID);
				if (bIsAmbiguous != null)
				{
					if ((bool)bIsAmbiguous)
					{ // add to ambiguous list
						AmbiguousRecordIDs.Add(lID);
					}
					else
					{
						AmbiguousRecordIDs.Remove(lID);
					}
				}
			}
		}

		/// <summary>
		/// Deselecting a known row flips its converter flag. If the row was ambiguous it is set to
		/// not ambiguous and put back into SelectedItems, so it stays selected; if it was not
		/// ambiguous it is set to ambiguous and stays deselected. Either way it leaves
		/// AmbiguousRecordIDs here.
		/// </summary>
		protected override void OnSelectedRecordIDRemoved(long lID)
		{
			base.OnSelectedRecordIDRemoved(lID);

			if (IsRecordsLoaded)
			{ // lID is row to update
				bool? bIsAmbiguous = IsCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", lID);
				if (bIsAmbiguous != null)
				{
					AmbiguousRecordIDs.Remove(lID);
					UpdateCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", lID, !(bool)bIsAmbiguous);
					if ((bool)bIsAmbiguous)
					{ // need to add item back to list as selected
						List<long> listSelect = new List<long>();
						listSelect.Add(lID);
						// GetListItems maps the ID to its DataRowView in the bound list; when the
						// row isn't found, no reselection happens.
						List<DataRowView> items = GetListItems(listSelect);
						if (items != null && items.Count > 0)
						{
							ListControl.SelectedItems.Add(items[0]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks up the category name in clxcategory for delete prompts; a missing table or row
		/// yields an empty string.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string ret = "";

			using (DataTable dt = App.DB.Categories.GetRecord(lID))
			{
				if (dt != null)
				{
					DataRow row = dt.Rows.Count > 0 ? dt.Rows[0] : null;
					if (row != null)
						ret = (string)row["clxcategory"];
					row = null;
				}
			}

			return ret;
		}

		/// <summary>
		/// The name is read before DeleteRecord because it can't be looked up afterwards, and
		/// ChangeCategoryName needs it to reassign records filed under that name. If no row is
		/// found, category stays null.
		/// </summary>
		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);

			Log.d(TAG, "OnDeleteRecord(" + lID + ")");

			string category = null;

			using (DataTable dt = App.DB.Categories.GetRecord(lID))
			{
				if (dt != null && dt.Rows.Count > 0)
				{
					category = dt.Rows[0][1] as string;
				}
			}

			App.DB.Categories.DeleteRecord(lID);
			// Recreated after the delete so that deleting one of the default categories doesn't
			// leave it missing.
			App.DB.CreateDefaultCategories(true);

			App.DB.ChangeCategoryName(category, null); // change to unfiled

			RefreshList();

			OnRecordDeleted(Database.BaseTable.RecordType.Category, lID);
		}

		/// <summary>
		/// Same order as OnDeleteRecord for a batch: names first, then every delete plus its
		/// OnRecordDeleted notice inside one transaction, then defaults, then reassignment. Blank
		/// names are skipped, and unlike the single delete this method doesn't call RefreshList.
		/// </summary>
		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");

			List<string> listCategories = new List<string>();

			foreach (long lID in listIds)
			{
				using (DataTable dt = App.DB.Categories.GetRecord(lID))
				{
					if (dt != null && dt.Rows.Count > 0)
					{
						DataRow row = dt.Rows[0];
						// Column 1 is read by position, as in OnDeleteRecord, and must hold the
						// category name.
						listCategories.Add(row[1] as string);
					}
				}
			}

			App.DB.BeginTransaction();
			foreach (long lID in listIds)
			{
				App.DB.Categories.DeleteRecord(lID);
				OnRecordDeleted(Database.BaseTable.RecordType.Category, lID);
			}
			App.DB.CommitTransaction();

			App.DB.CreateDefaultCategories(true);

			foreach (string sCategory in listCategories)
			{
				if (!String.IsNullOrWhiteSpace(sCategory))
					App.DB.ChangeCategoryName(sCategory, null); // change to unfiled
			}
		}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

			// The flag is set before restoring so the database change that follows is handled with
			// it set; the CategoryManager cache is refreshed so restored names resolve again.
			DBMonitorRefreshNextImmediately = true;
			int count = App.DB.Categories.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
			CategoryManager manager = (CategoryManager)FindResource("CategoryManager");
			if (manager != null)
				manager.Refresh();

			// The prompt reports the count returned by RestoreDeletedRecords, which may be zero.
			DialogPrompt.Show(App.GetString("RestoredXRecords", count.ToString()), DialogPrompt.PromptType.OK);
		}

		public override void RefreshList()
		{
			// The flag is set after base.RefreshList, so it stays true for the next
			// database-monitor refresh.
			base.RefreshList();
			DBMonitorRefreshNextImmediately = true;
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationCategory", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationCategoryMultiple", listIDs.Count.ToString());
		}

		protected override Size GetEditDefaultSize()
		{
			return CategoryEditPage.DefaultSize;
		}

		/// <summary>
		/// Builds a parameterized selection where each ? matches, in order, one entry appended to
		/// listSelectArgs, so new conditions must add their argument at the same position. It also
		/// sets SelectedSortField as a side effect.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			List<string> listFields = new List<string>();
			string sSelection = "";
			List<string> listSelectArgs = new List<string>();

			// Build list of fields to query
			listFields.AddRange(Database.Categories.Fields.ALL_FIELDS);

			if (ShowAllCategories)
				SelectedSortField = SortOrderCategoryNameWithAll;
			else
				SelectedSortField = SortOrderCategoryName;

			// Main lists and multi-select pickers always show ordinary categories, and add Unfiled
			// and All Categories only when their flags allow. A single-select picker, in the else
			// branch, always includes Unfiled whatever ShowNoCategory says.
			if (!IsPicker || IsPickerMultiSelect)
			{
				sSelection = "specialCode=?";
				listSelectArgs.Add(((int)Database.Categories.SpecialCode.None).ToString());

				if (ShowNoCategory)
				{
					sSelection += " OR specialCode=?";
					listSelectArgs.Add(((int)Database.Categories.SpecialCode.Unfiled).ToString());
				}

				if (ShowAllCategories)
				{
					sSelection += " OR specialCode=?";
					listSelectArgs.Add(((int)Database.Categories.SpecialCode.AllCategories).ToString());
				}
			}
			else
			{
				sSelection = "specialCode=? OR specialCode=?";
				listSelectArgs.Add(((int)Database.Categories.SpecialCode.None).ToString());
				listSelectArgs.Add(((int)Database.Categories.SpecialCode.Unfiled).ToString());
				if (ShowAllCategories)
				{
					sSelection += " OR specialCode=?";
					listSelectArgs.Add(((int)Database.Categories.SpecialCode.AllCategories).ToString());
				}
			}

			// Filter by type
			if (FilterRecordType != Database.BaseTable.RecordType.Unknown)
			{ // apply filter
				string sTypeAppliesTo = null;
				switch (FilterRecordType)
				{
					case Database.BaseTable.RecordType.Contact:
						sTypeAppliesTo = "isContact=?";
						break;
					case Database.BaseTable.RecordType.Event:
						sTypeAppliesTo = "isCalendar=?";
						break;
					case Database.BaseTable.RecordType.Task:
						sTypeAppliesTo = "isTask=?";
						break;
					case Database.BaseTable.RecordType.Memo:
						sTypeAppliesTo = "isMemo=?";
						break;
					case Database.BaseTable.RecordType.History:
						sTypeAppliesTo = "isHistory=?";
						break;
					case Database.BaseTable.RecordType.Expense:
						sTypeAppliesTo = "isExpense=?";
						break;
					default:
						Log.d(TAG, "LoadRecords() Unexpected record type for category filter: " + FilterRecordType.ToString());
						break;
				}

				if (!String.IsNullOrWhiteSpace(sTypeAppliesTo))
				{
					if (sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND ";
					sSelection += sTypeAppliesTo;
					listSelectArgs.Add("1");
				}
			}

			// Search
			if (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
			{	// SEACH
				string searchSelect = null;
				List<string> listSearchArgs = null;
				searchSelect = Database.Categories.BuildSearchSelection(SearchText, out listSearchArgs);
				if (!String.IsNullOrEmpty(searchSelect))
				{
					if (sSelection != null && sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND (";
					else
						sSelection = "(";
					sSelection += searchSelect + ")";
					listSelectArgs.AddRange(listSearchArgs);
				}
			}

			// Pickers also require hideCategory = 0, so hidden categories can't be picked but
			// still appear in the main list.
			if (IsPicker || IsPickerMultiSelect)
			{
				if (sSelection != null && sSelection.Length > 0)
					sSelection = "(" + sSelection + ") AND (";
				else
					sSelection = "(";

				sSelection += "hideCategory=?)";
				listSelectArgs.Add("0");
			}

			// When the base supplies a sort-data expression, it is selected under the alias
			// FIELD_SORTDATA next to the category fields.
			string sSortDataField = SortDataFieldSkip1;
			if (!String.IsNullOrEmpty(sSortDataField))
				listFields.Add(sSortDataField + " AS " + FIELD_SORTDATA);

			return App.DB.Categories.GetRecords(listFields.ToArray(), sSelection, listSelectArgs.ToArray(), SelectedSortField);
		}

		#endregion

		#region UI Event handlers

		#region Private methods

		/// <summary>
		/// Shortest overload: no select-all or select-none buttons, no query or group switching,
		/// and no ambiguous names.
		/// </summary>
		public static void ShowCategoryPicker(Window owner, string sMultiCategoriesExisting, bool bMultiSelect, bool bAllowMultiple, CategoryManager categoryManager,
			CategoryPickerCallback callback, Database.BaseTable.RecordType recordType = Database.BaseTable.RecordType.Unknown)
		{
			ShowCategoryPicker(owner, sMultiCategoriesExisting, bMultiSelect, bAllowMultiple, categoryManager, false, false, false, callback, null, false, null, false, recordType, false, null);
		}

		/// <summary>
		/// Forwards with sAmbiguousExistingNames null and group filtering disabled.
		/// </summary>
		public static void ShowCategoryPicker(Window owner, string sMultiCategoriesExisting, bool bMultiSelect, bool bAllowMultiple, CategoryManager categoryManager,
			bool bShowAllCategoriesButton, bool bShowNoCategoriesButton, bool bAlwaysShowNoCategory, CategoryPickerCallback callback, bool bAllowQueryFilter = false,
			string sExistingContactFilters = null, bool bAlwaysShowAllCategories = false, 
			Database.BaseTable.RecordType recordType = Database.BaseTable.RecordType.Unknown)
		{
			ShowCategoryPicker(owner, sMultiCategoriesExisting, bMultiSelect, bAllowMultiple, categoryManager, bShowAllCategoriesButton, bShowNoCategoriesButton, bAlwaysShowNoCategory,
				callback, null, bAllowQueryFilter, sExistingContactFilters, bAlwaysShowAllCategories, recordType, false, null);
		}

		/// <summary>
		/// Main picker. Input categories are a semicolon-separated name list; on close the callback
		/// gets a normalized name list, null for no filter, or "-" for only No Category. When
		/// bAllowQueryFilter is set it also gets query or group ID lists.
		/// </summary>
		public static void ShowCategoryPicker(Window owner, string sMultiCategoriesExisting, bool bMultiSelect, bool bAllowMultiple, CategoryManager categoryManager,
			bool bShowAllCategoriesButton, bool bShowNoCategoriesButton, bool bAlwaysShowNoCategory, CategoryPickerCallback callback, string sAmbiguousExistingNames, bool bAllowQueryFilter = false,
			string sExistingContactFilters = null, bool bAlwaysShowAllCategories = false,
			Database.BaseTable.RecordType recordType = Database.BaseTable.RecordType.Unknown, bool bAllowGroupFilter = false, string sExistingGroupFilters = null)
		{
			string sCategoriesNew = null;

			string sCategoriesExisting = null;
			List<string> listCategories = Utility.StringToList(sMultiCategoriesExisting, ";");

			// A query page is opened first only when query filters are allowed and some already
			// exist; groups are opened first only when no query page is chosen, group filters are
			// allowed and some already exist.
			bool bIsFilter = (bAllowQueryFilter) && !String.IsNullOrWhiteSpace(sExistingContactFilters);
			bool bIsGroup = (bAllowGroupFilter && !bIsFilter) && !String.IsNullOrWhiteSpace(sExistingGroupFilters);

			string sAmbiguousIdNames = null;

			// A caller that disallows multiple categories always gets single-select, whatever
			// bMultiSelect says.
			if (!bAllowMultiple)
			{
				bMultiSelect = false;
			}

			if (categoryManager == null)
			{
				categoryManager = new CategoryManager();
			}

			// Categories are tracked by ID in the dialog, so names are resolved through the
			// manager, which is created when the caller passes none.
			long NO_CATEGORY_ID = categoryManager.UnfiledCategoryID;

			// Builds a ";id;id;" string for PARAMETER_SELECTED_IDS; e.g. "Work;Home" with IDs 12
			// and 7 gives ";12;7;". When ambiguous names are given, names that resolve to the
			// Unfiled ID are dropped.
			if (listCategories != null && listCategories.Count > 0)
			{
				sCategoriesExisting = ";";
				foreach (string sCategory in listCategories)
				{
					long id = categoryManager.GetCategoryID(sCategory);
					if (String.IsNullOrWhiteSpace(sAmbiguousExistingNames) || id != NO_CATEGORY_ID)
						sCategoriesExisting += id + ";";
				}
			}

			// Ambiguous names become a normalized ID list for PARAMETER_AMBIGUOUS_IDS, which
			// UpdateConverters reads; names that resolve to the Unfiled ID are left out.
			if (!String.IsNullOrWhiteSpace(sAmbiguousExistingNames))
			{
                List<long> listAmbiguousIds = new List<long>();
                foreach (string sCategory in Database.BaseTable.ToList(sAmbiguousExistingNames, ';'))
				{
					long id = categoryManager.GetCategoryID(sCategory);
					if (id != NO_CATEGORY_ID)
						listAmbiguousIds.Add(id);
				}
				sAmbiguousIdNames = Database.BaseTable.NormalizeList(listAmbiguousIds);
			}

			// All three parameter sets are built up front because the Custom button can switch the
			// dialog between the category, query and group pages at any time.
			PageParameters parametersCategories = new PageParameters();
			parametersCategories.Add(PARAMETER_PICKER, 1L);
			parametersCategories.Add(PARAMETER_PICKER_MULTIPLE, bMultiSelect == true ? 1L : 0L);
			if (!String.IsNullOrEmpty(sCategoriesExisting))
				parametersCategories.Add(PARAMETER_SELECTED_IDS, sCategoriesExisting);
			if (bShowAllCategoriesButton) 
				parametersCategories.Add(PARAMETER_SHOW_SELECT_ALL, true);
			if (bShowNoCategoriesButton) 
				parametersCategories.Add(PARAMETER_SHOW_SELECT_NONE, true);
			if (bAlwaysShowNoCategory) 
				parametersCategories.Add(PARAMETER_SHOW_NO_CATEGORY, true);
			if (bAlwaysShowAllCategories) 
				parametersCategories.Add(PARAMETER_SHOW_ALL_CATEGORIES, true);
			parametersCategories.Add(PARAMETER_IS_DIALOG, true);
			parametersCategories.Add(PARAMETER_RECORD_TYPE, (long)recordType);
			if (!String.IsNullOrWhiteSpace(sAmbiguousIdNames))
				parametersCategories.Add(PARAMETER_AMBIGUOUS_IDS, sAmbiguousIdNames);

			PageParameters parametersFilters = new PageParameters();
			parametersFilters.Add(PARAMETER_PICKER, 1L);
			parametersFilters.Add(PARAMETER_IS_DIALOG, true);
			parametersFilters.Add(PARAMETER_PICKER_MULTIPLE, true);
			if (!String.IsNullOrWhiteSpace(sExistingContactFilters))
				parametersFilters.Add(PARAMETER_SELECTED_IDS, sExistingContactFilters);
			parametersFilters.Add(PARAMETER_RECORD_TYPE, (long)recordType);

			PageParameters parametersGroups = new PageParameters();
			parametersGroups.Add(PARAMETER_PICKER, 1L);
			parametersGroups.Add(PARAMETER_IS_DIALOG, true);
			parametersGroups.Add(PARAMETER_PICKER_MULTIPLE, true);
			parametersGroups.Add(PARAMETER_GROUPS_ONLY, true);
			if (!String.IsNullOrWhiteSpace(sExistingGroupFilters))
				parametersGroups.Add(PARAMETER_SELECTED_IDS, sExistingGroupFilters);
			parametersGroups.Add(PARAMETER_RECORD_TYPE, (long)recordType);

			// show dialog
			DialogWindow dialog = null;
			if (bIsFilter)
			{
				dialog = new DialogWindow(FilterListPage.NAVIGATE_URI, App.GetString("QueryFilter"), parametersFilters, SizeToContent.Manual, GetFloatDefaultSizeStatic(), "CategoryPicker");
			}
			else if (bIsGroup)
			{
				dialog = new DialogWindow(ContactListPage.NAVIGATE_URI, App.GetString("GroupFilter"), parametersGroups, SizeToContent.Manual, GetFloatDefaultSizeStatic(), "CategoryPicker");
			}
			else
			{
				dialog = new DialogWindow(NAVIGATE_URI, App.GetString("Categories"), parametersCategories, SizeToContent.Manual, GetFloatDefaultSizeStatic(), "CategoryPicker");
			}
			if (owner != null)
				dialog.Owner = owner;
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			dialog.CenterWindowIfNearEdge = true;

			if (bAllowQueryFilter)
			{
				dialog.BottomBar = DialogWindow.BottomBarMode.OKCancelCustom;
				if (bIsFilter)
				{
					dialog.CustomButtonText = bAllowGroupFilter ? App.GetString("Groups") : App.GetString("Categories");
				}
				else if (bIsGroup)
				{
					dialog.CustomButtonText = App.GetString("Categories");
				}
				else
				{
					dialog.CustomButtonText = App.GetString("Queries");
				}
				// Cycles the dialog through the allowed pages in the order categories, queries,
				// groups. It finds the current page by prefix-matching the loaded URI with the
				// leading "/" removed, loads the next one with wrap-around, and labels the button
				// with the page after that. Example with all three: on categories (0) it loads
				// queries (1) and the button reads Groups (2).
				dialog.CustomClicked += delegate (object sender, RoutedEventArgs e)
				{
					Log.d(TAG, "ShowCategoryPicker.CustomClicked()");

					PageParameters parameters = new PageParameters();
					List<Tuple<Uri, string, PageParameters, string>> listNextContent = new List<Tuple<Uri, string, PageParameters, string>>();
					listNextContent.Add(new Tuple<Uri, string, PageParameters, string>(NAVIGATE_URI, App.GetString("CategoryFilter"), parametersCategories, App.GetString("Categories")));
					if (bAllowQueryFilter)
					{
						listNextContent.Add(new Tuple<Uri, string, PageParameters, string>(FilterListPage.NAVIGATE_URI, App.GetString("QueryFilter"), parametersFilters, App.GetString("Queries")));
					}
					if (bAllowGroupFilter)
					{
						listNextContent.Add(new Tuple<Uri, string, PageParameters, string>(ContactListPage.NAVIGATE_URI, App.GetString("GroupFilter"), parametersGroups, App.GetString("Groups")));
					}

					// Leading slashes are removed from both sides because LoadedUri and the stored
					// relative URIs may differ only by one.
					string sCurrentUri = dialog.PageDialog.LoadedUri.ToString();
					if (sCurrentUri.StartsWith("/"))
						sCurrentUri = sCurrentUri.Substring(1);
					int num = listNextContent.Count;
					int index = -1;
					for (int i = 0; i < num; ++i)
					{
						string sUri = listNextContent[i].Item1.ToString();
						if (sUri.StartsWith("/"))
							sUri = sUri.Substring(1);

						if (sCurrentUri.StartsWith(sUri))
						{
							index = i;
							break;
						}
					}

					// If the current URI matches no entry, index stays -1 and the click does
					// nothing.
					if (index >= 0)
					{
						++index;
						if (index >= num)
							index = 0;
						Tuple<Uri, string, PageParameters, string> final = null;
						final = listNextContent[index];
						parameters.Add(final.Item3);
						dialog.ChangeUri(final.Item1, final.Item2, parameters);
						++index;
						if (index >= num)
							index = 0;	
						final = listNextContent[index];
						dialog.CustomButtonText = final.Item4;
					}
					return;
				};
	
				dialog.CustomButtonRightText = App.GetString("Clear");
				// Clear empties the current list's selection and closes the dialog. Result stays
				// true, so the Closed handler sends the empty selection, which clears the filter.
				dialog.CustomRightClicked += delegate (object sender, RoutedEventArgs e)
				{
					Log.d(TAG, "ShowCategoryPicker.CustomRightClicked()");

					if (dialog.PageDialog is BaseListPage)
					{
						BaseListPage baseListPage = dialog.PageDialog as BaseListPage;
						if (baseListPage != null) // should never happen
						{
							baseListPage.ClearSelection();
							baseListPage.SelectedRecordIDs.Clear();
						}
					};

					dialog.Close();
				};
			}

			// The result is built from whichever page is loaded when the dialog closes, so
			// switching pages decides whether categories, queries or groups come back.
			dialog.Closed += delegate (object sender, EventArgs e)
			{
				Log.d(TAG, "ShowCategoryPicker.Closed()");

				DialogWindow dialogClosed = sender as DialogWindow;
				if (callback != null && dialogClosed != null)
				{
					string sCategories = null;
					string sQueries = null;
					string sGroups = null;

					bool bIsCategory = false;
					bool bResultIsFilter = false;
					bool bResultIsGroup = false;
					bool bIsCategorySelected = false;

					List<string> listAmbiguousNames = null;

					if (dialogClosed.Result)
					{
						// The cache is refreshed first so IDs of categories added in the editor
						// during the dialog resolve to names below.
						if (categoryManager != null)
						{
							// refresh category cache, in case something was added in editor
							categoryManager.Refresh();
						}
						else
						{
							Log.e(TAG, "ShowCategoryPicker.Closed() category manager not set");
						}

						Database.Record categoryRecord = null;
						bool bShowAllCategories = false;
						string sName = null;

						if (dialog.PageDialog is CategoryListPage)
						{
							Log.d(TAG, "ShowCategoryPicker.Closed() Category list");

							CategoryListPage page = dialog.PageDialog as CategoryListPage;
							if (page == null)
							{
								Log.e(TAG, "ShowCategoryPicker.Closed() page not found");
							}

							// Multi-select, or a picker limited to one category, rebuilds the
							// whole list from the selection. Unfiled and All Categories are
							// written as "-", and ambiguous rows have their names collected for
							// the callback args. An empty selection leaves sCategoriesNew null.
							if (bMultiSelect|| !bAllowMultiple)
							{ // NOTE: set as this handles "No Category" as a no-category selection instead of as an exclusive selection like we do contact filter picker
								Log.d(TAG, "ShowCategoryPicker.Closed() Multiselect");

								sCategories = "";
								if (page.AmbiguousRecordIDs != null && page.AmbiguousRecordIDs.Count > 0)
								{
									listAmbiguousNames = new List<string>();
								}

								if (page != null && page.SelectedRecordIDs != null && page.SelectedRecordIDs.Count > 0)
								{
									sCategories = ";";
									
									foreach (long id in page.SelectedRecordIDs)
									{
										categoryRecord = categoryManager.GetCategory(id);
										// Field index 5 of the category record is compared with
										// the special codes, so it must hold specialCode.
										if (categoryRecord != null && categoryRecord.GetLong(5) == (int)Database.Categories.SpecialCode.Unfiled)
										{ // Don't list NO CATEGORY here
											if (!bAllowMultiple && !bAlwaysShowAllCategories)
												bShowAllCategories = true;
											sName = "-";
										}
										else if (categoryRecord != null && categoryRecord.GetLong(5) == (int)Database.Categories.SpecialCode.AllCategories)
										{ // ALL CATEGORIES (select ALL categories)
											bShowAllCategories = true;
											sName = "-";
										}
										else
										{
											sName = categoryManager.GetCategoryNameByID(id);
										}
										sCategories += sName + ";";
										if (listAmbiguousNames != null && page.AmbiguousRecordIDs.Contains(id))
										{
											listAmbiguousNames.Add(sName);
										}
									}
									sCategoriesNew = Database.BaseTable.NormalizeList(sCategories);
									bIsCategorySelected = true;
									Log.d(TAG, "ShowCategoryPicker.Closed() Categories: " + sCategoriesNew);
								}
							}
							else
							{
								Log.d(TAG, "ShowCategoryPicker.Closed() Single select");
								if (page != null && page.SelectedRecordIDs != null && page.SelectedRecordIDs.Count > 0)
								{
									sCategoriesNew = sMultiCategoriesExisting;
									if (sCategoriesNew == null)
										sCategoriesNew = "";

									long id = page.SelectedRecordIDs[0];
									categoryRecord = categoryManager.GetCategory(id);
									if (categoryRecord != null && categoryRecord.GetLong(5) == (int)Database.Categories.SpecialCode.Unfiled)
									{
										bShowAllCategories = true;
									}
									sName = categoryManager.GetCategoryNameByID(id);
									if (!sCategoriesNew.Contains(";" + sName + ";"))
									{ // don't add if already exists
										string sNew = sCategoriesNew;
										if (String.IsNullOrEmpty(sNew))
											sNew = ";";
										if (!sNew.EndsWith(";"))
											sNew = sNew + ";";
										sNew = sNew + sName + ";";
										sCategoriesNew = Database.BaseTable.NormalizeList(sNew);
									}
									bIsCategorySelected = true;
									Log.d(TAG, "ShowCategoryPicker.Closed() Categories: " + sCategoriesNew);
								}
							}
							// Any path that set bShowAllCategories discards the built list, and
							// null means no category filter.
							if (bShowAllCategories)
							{
								sCategoriesNew = null; // No filter
							}
							bIsCategory = true;
						}
						else if (dialog.PageDialog is FilterListPage)
						{
							Log.d(TAG, "ShowCategoryPicker.Closed() Filter list");

							// Query and group pages return their selected record IDs normalized
							// into a list string instead of names.
							sQueries = Database.BaseTable.NormalizeList(((FilterListPage)dialog.PageDialog).SelectedRecordIDs);
							bResultIsFilter = true;
							Log.d(TAG, "ShowCategoryPicker.Closed() Filter: " + sQueries);
						}
						else if (dialog.PageDialog is ContactListPage)
						{
							Log.d(TAG, "ShowCategoryPicker.Closed() Group list");

							sGroups = Database.BaseTable.NormalizeList(((ContactListPage)dialog.PageDialog).SelectedRecordIDs);
							bResultIsGroup = true;
							Log.d(TAG, "ShowCategoryPicker.Closed() Filter: " + sGroups);
						}
					}

					// A cancelled dialog returns the caller's original string unchanged, but it
					// still goes through the checks below.
					if (dialogClosed.Result)
					{
						sCategories = sCategoriesNew;
					}
					else
					{
						sCategories = sMultiCategoriesExisting;
					}

					// Counts the categories visible for recordType, leaving out the All Categories
					// row. A selection covering at least that many entries becomes null, the same
					// as All Categories. Example: 5 contact categories and 5 names selected gives
					// null.
					listCategories = Utility.StringToList(sCategories, ";");
					int num = 0;
					if (categoryManager.AllCategories != null)
					{
						foreach (Database.Record record in categoryManager.AllCategories)
						{
							bool bTypeVisible = false;
							switch(recordType)
							{
								// Category and Unknown count every row; a record type not listed
								// leaves bTypeVisible false, so that row isn't counted.
								case Database.BaseTable.RecordType.Contact:
									bTypeVisible = record.GetBool("isContact");
									break;
								case Database.BaseTable.RecordType.Event:
									bTypeVisible = record.GetBool("isCalendar");
									break;
								case Database.BaseTable.RecordType.Expense:
									bTypeVisible = record.GetBool("isExpense");
									break;
								case Database.BaseTable.RecordType.History:
									bTypeVisible = record.GetBool("isHistory");
									break;
								case Database.BaseTable.RecordType.Memo:
									bTypeVisible = record.GetBool("isMemo");
									break;
								case Database.BaseTable.RecordType.Task:
									bTypeVisible = record.GetBool("isTask");
									break;
								case Database.BaseTable.RecordType.Category:
									bTypeVisible = true;
									break;
								case Database.BaseTable.RecordType.Unknown:
									bTypeVisible = true;
									break;
							}

							if ((long)record["specialCode"] != (int)Database.Categories.SpecialCode.AllCategories)
							{
								if (bTypeVisible)
								{
									++num;
								}
							}
						}
					}
					if (listCategories != null && listCategories.Count >= num)
					{ // if list is all the categories listed, then this is the same as All Categories
						sCategories = null;
					}
					else if (listCategories != null && listCategories.Count == 1)
					{ // only No Category selected
						string sUnfiledName = categoryManager.GetCategoryNameBySpecialCode(Database.Categories.SpecialCode.Unfiled);
						if (!String.IsNullOrEmpty(sUnfiledName) && sUnfiledName.Equals(listCategories[0]) || listCategories[0].Equals("-"))
                        {
							sCategories = "-";
                        }
					}

					Log.d(TAG, "ShowCategoryPicker.Closed() Sending result to callback");
					CategoryPickerCallbackArgs result = new CategoryPickerCallbackArgs(dialogClosed.Result, bIsCategory, bResultIsFilter, bResultIsGroup, sCategories, sQueries, sGroups, bIsCategorySelected);
					// A null or empty name list leaves the args with no ambiguous categories.
					result.SetAmbiguosCategories(listAmbiguousNames);
					callback(result);
				}
			};

			// Shown modal when the thread is already in a modal loop or the owner is the main
			// window; otherwise it is modeless and this method returns before the user chooses, so
			// results arrive only through the callback in the Closed handler.
			if (System.Windows.Interop.ComponentDispatcher.IsThreadModal || owner == App.CurrentApp.MainWindow)
			{ // modal dialog
				dialog.ShowDialog();
			}
			else
			{ // show modeless
				dialog.Show();
			}
		}

		private static void ShowCategoryPickerDialog_Closed(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Result of a picker dialog: Result is the dialog's OK state, and the Is* flags say which
		/// page produced it. CategoryList may be null for no filter or "-" for No Category only.
		/// </summary>
		public class CategoryPickerCallbackArgs
		{
			public bool Result;
			public bool IsCategory;
			public bool IsFilter;
			public bool IsGroup;
			public bool IsCategorySelected;
			public string CategoryList;
			public string FilterList;
			public string GroupList;
			public List<string> AmbiguousCategories { get; private set; }

			private Dictionary<string, bool> DictionaryAmbugious = null;

			public CategoryPickerCallbackArgs(bool bResult, bool bIsCategory, bool bIsFilter, bool bIsGroup, string sCategoryList, string sFilterList, string sGroupList, bool bIsCategorySelected)
			{
				Result = bResult;
				IsCategory = bIsCategory;
				IsFilter = bIsFilter;
				IsGroup = bIsGroup;
				CategoryList = sCategoryList;
				FilterList = sFilterList;
				GroupList = sGroupList;
				IsCategorySelected = bIsCategorySelected;
			}

			/// <summary>
			/// Builds a case-insensitive lookup keyed on upper-cased names, skipping blank entries;
			/// AmbiguousCategories keeps the list as given. A null or empty list resets both to
			/// null, so HasAmbiguous turns false.
			/// </summary>
			public void SetAmbiguosCategories(List<string> listAmbiguous)
			{
				if (listAmbiguous != null && listAmbiguous.Count > 0)
				{
					DictionaryAmbugious = new Dictionary<string, bool>();
					foreach (string item in listAmbiguous)
					{
						if (!String.IsNullOrWhiteSpace(item))
							DictionaryAmbugious[item.ToUpper()] = true;
					}

					AmbiguousCategories = new List<string>();
					AmbiguousCategories.AddRange(listAmbiguous);
				}
				else
				{
					DictionaryAmbugious = null;
					AmbiguousCategories = null;
				}
			}

			/// <summary>
			/// Matches case-insensitively through the upper-cased keys; blank input, or no
			/// ambiguous names set, returns false.
			/// </summary>
			public bool IsAmbiguous(string sCategory)
			{
				if (String.IsNullOrWhiteSpace(sCategory))
					return false;

				return (DictionaryAmbugious != null && DictionaryAmbugious.ContainsKey(sCategory.ToUpper()) && DictionaryAmbugious[sCategory.ToUpper()]);
			}

			public bool HasAmbiguous
			{
				get { return (DictionaryAmbugious != null && DictionaryAmbugious.Count > 0); }
			}
		}

		/// <summary>
		/// Called once from the dialog's Closed handler, for OK and for cancel alike.
		/// </summary>
		public delegate void CategoryPickerCallback(CategoryPickerCallbackArgs result);

		/// <summary>
		/// Scans the loaded rows and stops at the first category whose six type flags are all 0,
		/// then calls FixDisabledCategoryConduits once; each flag column must hold a long for the
		/// casts to succeed.
		/// </summary>
		private void CheckForDisabledCategories()
		{
			if (RecordTable == null)
				return;

			bool bMissing = false;
			foreach (DataRow row in RecordTable.Rows)
			{
				long lContact = (long)row["isContact"];
				long lCalendar = (long)row["isCalendar"];
				long lExpense = (long)row["isExpense"];
				long lHistory = (long)row["isHistory"];
				long lMemo = (long)row["isMemo"];
				long lTask = (long)row["isTask"];

				if (lContact == 0 && lCalendar == 0 && lExpense == 0 && lHistory == 0 && lMemo == 0 && lTask == 0)
				{
					bMissing = true;
					break;
				}
			}

			if (bMissing)
				App.DB.Categories.FixDisabledCategoryConduits();
		}

		/// <summary>
		/// Opens the category list as a modal dialog for managing categories, not picking them;
		/// PARAMETER_NO_VIEW_RECORD is set, and no callback or result is read back.
		/// </summary>
		public static void ShowList(Window owner)
		{
			PageParameters parameters = new PageParameters();
			parameters[PARAMETER_IS_DIALOG] = 1L;
            parameters[PARAMETER_NO_VIEW_RECORD] = 1L;
            DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("Categories"), parameters, SizeToContent.Manual, GetFloatDefaultSizeStatic(), null);
			if (owner != null)
				dialog.Owner = owner;
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			dialog.CenterWindowIfNearEdge = true;
            dialog.TitleBarMiniMode = false;
            dialog.ShowDialog();
		}

		#endregion

		/// <summary>
		/// Item mouse handlers from the XAML list template pass straight to the shared BaseListPage
		/// behaviour.
		/// </summary>
		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}
        #endregion

    }


}
