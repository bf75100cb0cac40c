/*
 * Shows memos in a list, filtered, sorted and grouped, and edits memo records straight from that
 * list. The property overrides give the base list page the memo table's field names, controls and
 * target pages. LoadRecords builds a field list, an optional join for grouping, a sort clause and
 * a WHERE clause from the category filter, privacy, search text and user filter, keeping the "?"
 * arguments in step with the clause. OnLoaded reads sort, group, direction, category and user
 * filter choices from Prefs.Memos before the base class runs, and each change handler writes its
 * value back there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.MemoPages
{
	/// <summary>
	/// Interaction logic for MemoListPage.xaml
	/// </summary>
	public partial class MemoListPage : BaseListPage
	{
		/// <summary>
		/// Relative URI of this page's XAML; SelfUri returns it.
		/// </summary>
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/MemoPages/MemoListPage.xaml", UriKind.Relative);
		/// <summary>
		/// Log tag, used by the delete handlers.
		/// </summary>
		private const string TAG = "MemoListPage";

		#region Properties
		protected override Uri SelfUri
		{
			get { return NAVIGATE_URI; }
		}

		protected override Uri ViewPageUri
		{
			get
			{ 
				return MemoViewPage.NAVIGATE_URI;
			}
		}

		protected override Uri EditPageUri
		{
			get
			{ 
				return MemoEditPage.NAVIGATE_URI;
			}
		}

		/// <summary>
		/// Returns null, so no mini list page is given to the base class for memos.
		/// </summary>
		protected override Uri MiniListPageUri
		{
			get
			{ 
				return null;
			}
		}
	
		protected override Uri NavigationUriDataGridPage
		{
			get { return MemoDataGridPage.NAVIGATE_URI; }
		}
		
		protected override ExpandShrinkControl ExpandShrinkControl
		{
			get { return ExpandShrinkButtons; }
		}

		protected override Grid GridNoRecordsControl
		{
			get { return GridNoRecords; }
		}

		protected override string PageDisplayName
		{
			get { return App.GetString("DejaMemos"); }
		}

		protected override TopBarControl TopBarControlFull
		{
			get { return TopBarOptionControlFull; }
		}

		protected override TopBarControl TopBarControlPartial
		{
			get { return TopBarOptionControl; }
		}

		protected override ListView ListControl
		{
			get { return ListViewRecords; }
		}
		
		protected override string IDField
		{
			get { return Memos.Fields.ID; }
		}

		protected override string UserField
		{
			get { return Memos.Fields.USERID; }
		}

		protected override string MultiUserField
		{
			get { return Memos.Fields.MULTIUSERID; }
		}

		protected override string CategoryField
		{
			get { return Memos.Fields.CATEGORY; }
		}

		protected override string MultiCategoryField
		{
			get { return Memos.Fields.MULTICATEGORY; }
		}

		protected override Frame ViewFrameControl
		{
			get { return RecordContentFrame; }
		}
		
		/// <summary>
		/// Memos supply only the main record frame; this list frame is null.
		/// </summary>
		protected override Frame ViewFrameControlList
		{
			get { return null; }
		}

		protected override GridSplitter GridSplitterControl
		{
			get { return GridSplitterListRecord; }
		}

		protected override SearchListControl SearchControl
		{
			get { return SearchListControl; }
		}

		protected override CategoryFilterButton CategoryFilterButton
		{
			get { return CategoryFilterButtonControl; }
		}
	
		protected override Button ButtonPrivateViewControl
		{
			get { return ButtonPrivateView; }
		}

		protected override Grid GridPrivateViewControl
		{
			get { return GridPrivateView; }
		}
	
		/// <summary>
		/// Read from the memo prefs on each access, so a changed pref applies the next time the
		/// base class asks.
		/// </summary>
		protected override bool LaunchListInSearchMode
		{
			get { return Prefs.Memos.LaunchListInSearchMode; }
		}

		/// <summary>
		/// No right-side splitter exists on this page, so the base class receives null.
		/// </summary>
		protected override GridSplitter GridSplitterRightSideControl
		{
			get { return null; }
		}

		private string SortOrderSubject
		{
			// With SelectedSortDirection "DESC" this gives "<subject> COLLATE NOCASE DESC", a
			// case-insensitive subject order.
			get { return Memos.Fields.SUBJECT + " COLLATE NOCASE " + SelectedSortDirection; }
		}

		private string SortOrderCategory
		{
			// Orders by category and then by subject, both case-insensitive and both in the same
			// direction.
			get { return Memos.Fields.CATEGORY + " COLLATE NOCASE " + SelectedSortDirection + ", " + Memos.Fields.SUBJECT + " COLLATE NOCASE " + SelectedSortDirection; }
		}

		private string SortOrderMostRecent
		{
			// The table-qualified column keeps the name unambiguous when a join adds another
			// table. The subject tiebreak has no direction appended, so SQL sorts it ascending.
			get { return (Memos.TABLE_NAME + "." + Memos.Fields.MODIFIED_HH) + " " + SelectedSortDirection + ", " + Memos.Fields.SUBJECT; }
		}

		private string SortOrderCreateDate
		{
			get { return (Memos.TABLE_NAME + "." + Memos.Fields.CREATEDATE) + " " + SelectedSortDirection + ", " + Memos.Fields.SUBJECT; }
		}

		/// <summary>
		/// The most recent search text is kept in the memo prefs instead of on the page.
		/// </summary>
		public override string MRUSearch
		{
			get { return Prefs.Memos.MRUSearch; }
			set { Prefs.Memos.MRUSearch = value; }
		}


		#endregion

		#region Constructors
		/// <summary>
		/// InitializeComponent must run first, because FindResource below looks up a resource
		/// defined in the page's XAML.
		/// </summary>
		public MemoListPage()
		{            
			InitializeComponent();

			MiniViewTitle = App.GetString("Memos");
			PrivateDataTemplteSelector = (DataTemplateSelector)this.FindResource("MaskPrivateDataTemplateSelector");
			PrivateField = Memos.Fields.PRIVATE;
			PageRecordType = BaseTable.RecordType.Memo;
			// Registers the memo table with the base class's table monitor.
			AddDBTableMonitor(Memos.TABLE_NAME);
        }
		#endregion

		#region Load Records
		/// <summary>
		/// Builds and runs the list query. The sort and group values are written to page state as a
		/// side effect, so the base class sees the same settings that were used for the query.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			string sJoin = null;
			List<string> listFieldsSelected = new List<string>();
			string sSelection = "";
			List<string> listSelectionArgs = new List<string>();
			bool bJoinCategories = false;
			bool bJoinContacts = false;
			int iLimit = 0;
			// iOffset is never changed, so the query always starts at the first row.
			int iOffset = 0;

            // With bAllFields every memo column is read. Otherwise only the eight columns added
            // below are read.
            if (bAllFields)
                listFieldsSelected.AddRange(Memos.Fields.ALL_FIELDS);
            else
            {
                listFieldsSelected.Add(Memos.Fields.ID);
                listFieldsSelected.Add(Memos.Fields.CATEGORY);
                listFieldsSelected.Add(Memos.Fields.MULTICATEGORY);
                listFieldsSelected.Add(Memos.Fields.SUBJECT);
                listFieldsSelected.Add(Memos.Fields.LOCATION);
                listFieldsSelected.Add(Memos.Fields.PRIVATE);
                listFieldsSelected.Add(Memos.Fields.USERID);
                listFieldsSelected.Add(Memos.Fields.MULTIUSERID);
            }

			// Subject order is the default. It stays in place when SelectedSortByID matches none
			// of the cases in the sort switch.
			SelectedSortField = SortOrderSubject;
			SelectedGroupConverter = null;
			// Category and contacts grouping each add a join and an aliased column to group on.
			// Date grouping uses the DATE column with a header converter. An ID that matches no
			// case leaves SelectedGroupField as it was set on the previous load.
			switch (SelectedGroupByID)
			{
				case MemosPrefs.GROUPBY_NONE:
					SelectedGroupField = null;
					break;
				case MemosPrefs.GROUPBY_CATEGORY:
					SelectedGroupField = App.DB.Memos.FieldCategoryJoined;
					sJoin = App.DB.Memos.GetJoinCategory();
					listFieldsSelected.Add(Categories.TABLE_NAME + "." + Categories.Fields.CATEGORY + " AS " + App.DB.Memos.FieldCategoryJoined);
					bJoinCategories = true;
					break;
				case MemosPrefs.GROUPBY_CONTACTS:
					SelectedGroupField = App.DB.Memos.FieldContactsJoined;
					sJoin = App.DB.Memos.GetJoinContacts();
					listFieldsSelected.Add(Contacts.TABLE_NAME + "." + Contacts.Fields.DISPLAYTEXT + " AS " + App.DB.Memos.FieldContactsJoined);
					bJoinContacts = true;
					// Uses a converter from the page resources so the contacts group headers can
					// show text when the value is blank.
					SelectedGroupConverter = (System.Windows.Data.IValueConverter)this.FindResource("BlankToNoContactsConverter");
					break;
				case MemosPrefs.GROUPBY_DATE:
					SelectedGroupField = Memos.Fields.DATE;
					SelectedGroupConverter = (System.Windows.Data.IValueConverter)this.FindResource("DateOnlyConverterGroupHeader");
					break;
			}

			switch (SelectedSortByID)
			{
				case MemosPrefs.SORTBY_NONE:
					// No sort: SelectedSortField becomes null before it is passed to the join or
					// group helpers below.
					SelectedSortField = null;
					break;
				case MemosPrefs.SORTBY_SUBJECT:
					SelectedSortField = SortOrderSubject;
					break;
				case MemosPrefs.SORTBY_CATEGORY:
					SelectedSortField = SortOrderCategory;
					break;
				case MemosPrefs.SORTBY_MOST_RECENT:
					SelectedSortField = SortOrderMostRecent;
					break;
				case MemosPrefs.SORTBY_CREATE_DATE:
					SelectedSortField = SortOrderCreateDate;
					break;
			}
			if (bJoinCategories)	//if we're forcing a category join then our sortDataField needs the full path to selectedfiles
				SelectedSortField = App.DB.Memos.GetJoinCategorySort(SelectedSortField, SelectedSortDirection);
			else if (bJoinContacts)	//if we're forcing a Contacts join then our sortDataField needs the full path to selectedfiles
				SelectedSortField = App.DB.Memos.GetJoinContactsSort(SelectedSortField, SelectedSortDirection);
			else
				SelectedSortField = BaseTable.AddGroupByToSort(SelectedSortField, SelectedGroupField);

			//first add category search
			if (!this.UseSearchInQuery && this.CategoryFilterList != null && this.CategoryFilterList.Count > 0)
			{
				// This is the first condition added. sSelection is still empty here, so the else
				// branch runs and a filter c becomes "(c)".
				string sSelectCategoryFilter = null;
				List<string> listArgsCategoryFilter = null;
				// The last argument is true only when the multi-category mode pref is And. The
				// helper returns the clause and fills its argument list.
				sSelectCategoryFilter = App.DB.Memos.GetSelectCategoryFilter(Memos.Fields.MULTICATEGORY, this.CategoryFilterList, out listArgsCategoryFilter, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
				if (!string.IsNullOrEmpty(sSelectCategoryFilter) && listArgsCategoryFilter != null)
				{
					if (sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND (";
					else
						sSelection += "(";
					sSelection += sSelectCategoryFilter + ")";
					listSelectionArgs.AddRange(listArgsCategoryFilter);
				}
			}

			//now add privacy
			if (App.CurrentApp.HidePrivateActive)
			{
				// Example: with a category filter "(c)", sSelection becomes "((c)) AND
				// (Memos.private=?)" and the argument "0" is added, so only non-private rows
				// match.
				if (sSelection.Length > 0)
					sSelection = "(" + sSelection + ") AND ";
				sSelection += "(" + Memos.TABLE_NAME + "." + Memos.Fields.PRIVATE + "=?)";
				listSelectionArgs.Add("0");
			}

			//now add search text
			if (!string.IsNullOrEmpty(this.SearchText) && this.SearchText.Length > 1)
			{
				// This block runs only when the search text has at least two characters. A single
				// character adds no search condition.
				string sSelectSearch = null;
				List<string> listSearchArgs = null;
				// The search is limited to the filtered categories only when the category search
				// pref is SelectedCategory and a filter exists. Otherwise null is passed.
				string[] arrFilteredCategoryIds = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;
				sSelectSearch = Memos.BuildSearchSelection(this.SearchText, out listSearchArgs, arrFilteredCategoryIds);
				if (!string.IsNullOrEmpty(sSelectSearch))
				{
					if (sSelection != null && sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND (";
					else
						sSelection = "(";
					sSelection += sSelectSearch + ")";
					// The search arguments are appended after the category and privacy arguments,
					// matching the order of their "?" marks in sSelection.
					listSelectionArgs.AddRange(listSearchArgs);

					// Results are capped at the default search limit only when a search condition
					// was actually added.
					iLimit = Constants.DB.SEARCH_LIMIT_DEFAULT;
				}
			}

			//and finally add multiple users if needed
			AddSortFieldToFieldList(listFieldsSelected, bJoinCategories ? SortDataFieldSkip1 : this.SortDataField);

			// The user filter is added last and takes sSelection and listSelectionArgs by
			// reference, so it may rewrite both. It runs only when the product supports multiple
			// users and the app pref enables it.
			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
			{
				Database.Users.AddUserFilterToQuery(this.UserFilterIds, Memos.Fields.USERID, Memos.Fields.MULTIUSERID, Memos.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
			}

			// sJoin is null unless category or contacts grouping was chosen.
			return App.DB.Memos.GetRecords(listFieldsSelected.ToArray(), sSelection, listSelectionArgs.ToArray(), SelectedSortField, sJoin, iLimit, iOffset);
		}

		protected override string GetRecordDisplayString(long lID)
		{
			// Returns "" when the table is null or has no rows.
			string sResult = "";

            // The using block disposes of the DataTable once the value has been read.
            using (DataTable dtbl = App.DB.Memos.GetRecord(lID))
            {
                if (dtbl != null)
                {
                    DataRow row = dtbl.Rows.Count > 0 ? dtbl.Rows[0] : null;
                    if (row != null)
                    {
                        // This reads the second column by position, not by name, so it depends on
                        // the column order that GetRecord returns. A null value gives "".
                        sResult = row[1] as string ?? "";
                    }
                }
            }
			return sResult;
		}
		#endregion

		#region Base Methods
		protected override void OnLoaded()
		{
			//grab our settings first and then do the base class OnLoaded so all the settings kick in properly
			this.SelectedSortByID = (int)Prefs.Memos.SortBy;
			this.SelectedGroupByID = (int)Prefs.Memos.GroupBy;
            this.SelectedSortDirection = BasePrefs.ToSortDirection(Prefs.Memos.SortDirection);
            this.CategoryFilterList = CategoryFilterPrefToList(Prefs.Memos.CategoryFilter);
            // A blank pref keeps the current filter. A non-blank one is assigned to the backing
            // field instead of the UserFilterIds property.
            if (!string.IsNullOrWhiteSpace(Prefs.Memos.UserFilter))
                this._UserFilterIds = Prefs.Memos.UserFilter;

            base.OnLoaded();

			// Only the NordeRix product shows the top bar text input, with a hint for adding a
			// daily note.
			if (Product.IsNordeRix && TopBarControl != null)
			{
				TopBarControl.TextInputHintText = App.GetString("AddDailyNote");
				TopBarControl.ShowTextInput = true;
			}
		}

		protected override void OnDeleteRecord(long lID)
		{
			// The base handler runs before the row is deleted.
			base.OnDeleteRecord(lID);
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");
			App.DB.Memos.DeleteRecord(lID);
			// Clearing the saved ID stops OnRecordsLoaded from trying to select the deleted memo
			// after the refresh below.
			Prefs.Memos.ListLastRecordID = 0;
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Memo, lID);
		}

		/// <summary>
		/// Deletes every ID inside one transaction. Unlike the single delete, it neither resets
		/// ListLastRecordID nor calls RefreshList here.
		/// </summary>
		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
			App.DB.BeginTransaction();
			foreach (long lID in listIds)
			{
				App.DB.Memos.DeleteRecord(lID);
				OnRecordDeleted(BaseTable.RecordType.Memo, lID);
			}
			App.DB.CommitTransaction();
		}
		#endregion

		#region Event Listeners
		private void ButtonListItemCategory_Click(object sender, RoutedEventArgs e)
		{
			// Both the ID and the row come from the clicked list item. An ID of 0 or a missing row
			// ignores the click.
			long lRecordID = GetIDFromListItemControl((FrameworkElement)sender);
			DataRow row = GetRowFromListItemControl((FrameworkElement)sender);
			if (lRecordID != 0 && row != null)
			{
				OnListItemCategory(lRecordID, row[Memos.Fields.MULTICATEGORY] as string);
			}
		}

		/// <summary>
		/// Writes a new category list to a memo and may mark the memo private.
		/// </summary>
		protected override void UpdateCategory(long lRecordID, string sCategoryList)
		{
			base.UpdateCategory(lRecordID, sCategoryList);
			if (lRecordID != 0)
			{
				// The old categories are read from the database before the update, so privacy is
				// judged from both the old list and the new list.
				bool bIsPrivate = IsCategoryPrivate(BaseTable.ToList(GetCategories(lRecordID), Constants.DB.MULTICATEGORY_SEPERATOR), BaseTable.ToList(sCategoryList, Constants.DB.MULTICATEGORY_SEPERATOR));
				Dictionary<string, object> values = new Dictionary<string, object>();
				// MULTICATEGORY gets the normalized list and CATEGORY gets its first entry.
				values[Memos.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
				values[Memos.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
				values[Memos.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
				if (bIsPrivate)
				{
					// PRIVATE is only ever set to 1 here. A category change never clears it.
					values[Memos.Fields.PRIVATE] = 1L;
					// Asks the view page to refresh on its next monitor event, so the new privacy
					// state shows at once.
					if (ViewPage != null)
						ViewPage.DBMonitorRefreshNextImmediately = true;
				}
				App.DB.Memos.UpdateRecord(lRecordID, values);
				OnRecordChanged(BaseTable.RecordType.Memo, lRecordID);
			}
		}

		protected override string GetCategories(long lRecordID)
		{
			// Stays null when the record is missing or the column is not a string.
			string sCategories = null;
            using (DataTable dtbl = App.DB.Memos.GetRecord(lRecordID, new string[] { Memos.Fields.MULTICATEGORY }))
            {
                if (dtbl != null && dtbl.Rows.Count > 0)
                {
                    sCategories = dtbl.Rows[0][Memos.Fields.MULTICATEGORY] as string;
                }
            }
			return sCategories;
		}

		/*** Double Click ***/
		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}
		#endregion

		protected override void UpdateSearchingFieldText()
		{
			base.UpdateSearchingFieldText();
			// The search hint names the subject and notes as the fields being searched.
			this.SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
		{
			// Saves Grid as the last view before the base swap runs.
			App.Prefs.Memos.LastListView = BasePrefs.LastListViewOption.Grid;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			string sMsg = null;
			sMsg = App.GetString("DeleteConfirmationMemo", GetRecordDisplayString(lID));
			return sMsg;
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			// The count is passed as text into the localized message.
			return App.GetString("DeleteConfirmationMemoMultiple", listIDs.Count.ToString());
		}

		protected override void OnCategoryFilterListChanged()
		{
			base.OnCategoryFilterListChanged();
			// Saves the filter so that OnLoaded restores it through CategoryFilterPrefToList.
			Prefs.Memos.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
		}

		protected override List<GroupByOption> GetGroupByOptions()
		{
			// Memo options are added after any base options. A null base result is replaced by an
			// empty list.
			List<GroupByOption> listResult = base.GetGroupByOptions();
			if (listResult == null)
				listResult = new List<GroupByOption>();
			listResult.Add(new GroupByOption(MemosPrefs.GROUPBY_NONE, App.GetString("None")));
			listResult.Add(new GroupByOption(MemosPrefs.GROUPBY_CATEGORY, App.GetString("Category")));
			listResult.Add(new GroupByOption(MemosPrefs.GROUPBY_DATE, App.GetString("Date")));
			listResult.Add(new GroupByOption(MemosPrefs.GROUPBY_CONTACTS, App.GetString("Contacts")));
			return listResult;
		}

		public override List<SortByOption> GetSortByOptions()
		{
			List<SortByOption> listResult = base.GetSortByOptions();
			if (listResult == null)
				listResult = new List<SortByOption>();
			listResult.Add(new SortByOption(MemosPrefs.SORTBY_SUBJECT, App.GetString("Subject")));
			listResult.Add(new SortByOption(MemosPrefs.SORTBY_CATEGORY, App.GetString("Category")));
			listResult.Add(new SortByOption(MemosPrefs.SORTBY_MOST_RECENT, App.GetString("MostRecent")));
			listResult.Add(new SortByOption(MemosPrefs.SORTBY_CREATE_DATE, App.GetString("CreateDate")));
			return listResult;
		}

		protected override void OnSelectedSortByIDChanged()
		{
			base.OnSelectedSortByIDChanged();
			// The ID is cast back to the pref enum, so it must be one of the MemosPrefs sort
			// values.
			Prefs.Memos.SortBy = (MemosPrefs.SortByOption)SelectedSortByID;
		}

		protected override void OnSelectedSortDirectionChanged()
		{
			base.OnSelectedSortDirectionChanged();
			Prefs.Memos.SortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
		}

		protected override void OnSelectedGroupByIDChanged()
		{
			base.OnSelectedGroupByIDChanged();
			Prefs.Memos.GroupBy = (MemosPrefs.GroupByOption)SelectedGroupByID;
		}

		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();
			// The selection is saved only for a normal page with no search active. Pickers,
			// floating pages and search results are not saved.
			if (!this.IsPicker && !this.IsFloating && string.IsNullOrEmpty(this.SearchText))
				Prefs.Memos.ListLastRecordID = this.SelectedRecordID;
		}

		protected override void OnRecordsLoaded()
		{
			base.OnRecordsLoaded();
			// The saved memo is reselected only under the same conditions as when it was saved. It
			// also needs nothing to be selected yet and the page not to be in mini mode.
			if (Prefs.Memos.ListLastRecordID != 0 && !this.IsPicker && ListControl.SelectedItem == null && !this.IsFloating && string.IsNullOrEmpty(this.SearchText) && !this.IsMiniMode)
			{
				ListControl.SelectedValue = Prefs.Memos.ListLastRecordID;
				ScrollToSelectedIndex();
			}
		}

		public override long ListViewWidthPercent
		{
			get { return Prefs.Memos.ListViewWidth; }
			set {
				// A dashboard page can read the width but never stores it.
				if (!this.IsDashboard)
					Prefs.Memos.ListViewWidth = value;
			}
		}

		private void TopBarOptionControl_OnTextInputChanged(object source, TopBarControl.TextInputChangedArgs e)
		{

			Dictionary<string, object> values = new Dictionary<string, object>();
			// One timestamp is used for both the modified and created fields, so a quick-added
			// memo has equal values in both.
			DateTime dtNow = DateTime.UtcNow;                                
			values[Memos.Fields.SUBJECT] = e.Text;
			values[Memos.Fields.MODIFIED_HH] = BaseTable.ToDateTime(dtNow);
			values[Memos.Fields.CREATEDATE] = BaseTable.ToDateTime(dtNow);
			// The refresh flag is set before AddRecord, so the table monitor refreshes straight
			// away for the new row.
			DBMonitorRefreshNextImmediately = true;
			// The input is cleared before the insert. The text stays available in e.Text.
			TopBarControl.ClearTextBoxInput();
			long lID = App.DB.Memos.AddRecord(values);
			OnRecordChanged(BaseTable.RecordType.Memo, lID);
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();
			Prefs.Memos.UserFilter = UserFilterIds;
		}

		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters ppResult = base.GetAddRecordParameters();
			if (ppResult == null)
				ppResult = new PageParameters();
			// Prefills categories for a new memo only when a filter is active and the memo default
			// category pref is the empty string.
			if (this.CategoryFilterList != null && CategoryFilterList.Count > 0 && Prefs.Memos.DefaultCategory == "")
			{
				List<string> listCategoryFilters = new List<string>(CategoryFilterList);
				if (listCategoryFilters != null && listCategoryFilters.Count > 0)
					listCategoryFilters.Remove(Constants.DB.CATEGORY_NO_FILTER);
				ppResult[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategoryFilters);
			}
			return ppResult;
		}

        protected override void OnCopyRecord(long lID)
        {
            base.OnCopyRecord(lID);
            string s = CopyRecord.MemoToString(lID);
            // Nothing is copied when the text is null or whitespace.
            if (!string.IsNullOrWhiteSpace(s))
                ClipboardHelper.SetText(s);
        }

        protected override void OnCopyRecords(List<long> listIds)
        {
            base.OnCopyRecords(listIds);
            string sText = "";
            foreach(long lID in listIds)
            {
                // Memos are separated by a blank line. A, B and C give "A\r\n\r\nB\r\n\r\nC". An
                // empty first memo adds no leading separator.
                if (sText.Length > 0)
                    sText += "\r\n\r\n";
                sText += CopyRecord.MemoToString(lID);
            }
            if (!string.IsNullOrWhiteSpace(sText))
                ClipboardHelper.SetText(sText);
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
            // The flag is set before the restore, so the restored rows show up at once.
            this.DBMonitorRefreshNextImmediately = true;
            int iRecordsRestored = App.DB.Memos.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            // The dialog reports the count returned by RestoreDeletedRecords.
            DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), DialogPrompt.PromptType.OK);
        }

        protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
        {
            // An empty list returns before the base handler runs and leaves the record unchanged.
            if (listOwnerIds.Count == 0)
                return;
            base.SetOwnersForRecord(lID, listOwnerIds);
            List<MultiUserOwnerInfo> ownerInfos = new List<MultiUserOwnerInfo>();
            foreach(long lUserID in listOwnerIds)
            {
                // Each owner is stored with notification turned off.
                MultiUserOwnerInfo ownerInfo = new MultiUserOwnerInfo();
                ownerInfo.UserID = lUserID;
                ownerInfo.Notify = false;
                ownerInfos.Add(ownerInfo);
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            // The first ID becomes the main USERID. With owners [5, 9], USERID is 5 and
            // MULTIUSERID lists both.
            values[Memos.Fields.USERID] = listOwnerIds[0];
            values[Memos.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(ownerInfos);
            values[Memos.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
            App.DB.Memos.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Memo, lID);
        }
    }
}
