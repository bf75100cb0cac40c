/*
 * Lists saved query filters of one record type, with search, deletion, and add or edit through
 * FilterEditPage; it can also open as a multi-select picker dialog. LoadParameters reads the
 * record type from a page parameter and stores it in FilterRecordType. That value restricts every
 * query in LoadRecords and is passed back to the editor through the add and edit parameters.
 * LoadRecords builds a parameterized selection, joining search and user conditions onto the type
 * condition and keeping their arguments in placeholder order.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static QuaviRex.Pages.BasePage;

namespace QuaviRex.Pages.FilterPages
{
	/// <summary>
	/// Interaction logic for FilterListPage.xaml
	/// </summary>
	public partial class FilterListPage : BaseListPage
	{
		private const string TAG = "FilterListPage";

		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/FilterPages/FilterListPage.xaml", UriKind.Relative);

		protected override Uri SelfUri => NAVIGATE_URI;
		protected override Uri ViewPageUri => null;
		protected override Uri EditPageUri => FilterEditPage.NAVIGATE_URI;
		protected override Uri MiniListPageUri => null;
		protected override Uri NavigationUriDataGridPage => null;
		protected override ExpandShrinkControl ExpandShrinkControl => null;
		protected override Grid GridNoRecordsControl => null;
		protected override string PageDisplayName => App.GetString("QueryFilter");
		protected override TopBarControl TopBarControlFull => TopBarOptionControlFull;
		protected override TopBarControl TopBarControlPartial => TopBarOptionControl;
		protected override ListView ListControl => ListViewRecords;
		protected override string IDField => "_id";
		protected override string UserField => null;
		protected override string MultiUserField => null;
		protected override string CategoryField => null;
		protected override string MultiCategoryField => null;
		protected override Frame ViewFrameControl => null;
		protected override Frame ViewFrameControlList => null;
		protected override GridSplitter GridSplitterControl => null;
		protected override SearchListControl SearchControl => SearchListControl;
		protected override CategoryFilterButton CategoryFilterButton => null;
		protected override Button ButtonPrivateViewControl => null;
		protected override Grid GridPrivateViewControl => null;
		protected override GridSplitter GridSplitterRightSideControl => null;

		public FilterListPage() : base()
		{
			InitializeComponent();
			PageRecordType = Database.BaseTable.RecordType.Filter;
			// A filter added or changed in the editor shows up in the list.
			AddDBTableMonitor(Database.Filters.TABLE_NAME);
		}

		/// <summary>
		/// With bAllFields every filter column is loaded, otherwise only the ID, name and query
		/// columns; results always sort by name.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			string sSortField = null;
			List<string> listFields = new List<string>();

			string sSelection = "";
			List<string> listSelectionArgs = new List<string>();

			int iLimit = 0;
			int iSkip = 0;
			int iSkipRunning = 0;

			if (bAllFields)
				listFields.AddRange(Database.Filters.Fields.ALL_FIELDS);
			else
			{
				listFields.Add(IDField);
				listFields.Add(PARAMETER_NAME);
				listFields.Add("query");
			}

			SelectedSortField = PARAMETER_NAME;

			// Always filter by the filter type.
			sSelection = "recordType=?";
			// The enum is passed as its numeric text to fill the recordType placeholder.
			listSelectionArgs.Add(((long)FilterRecordType).ToString());

			// Doing a search
			if (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
			{
				// Search starts at two characters, and one character loads the unsearched list.
				// With a search, the selection becomes "(recordType=?) AND (<search>)". The search
				// arguments follow the type argument so they match their placeholders, and the
				// result is capped at SEARCH_LIMIT. Without a search the limit stays 0.
				string sSearchSelection = null;
				List<string> listSearchSelectionArgs = null;

				sSearchSelection = Database.Filters.BuildSearchSelection(SearchText, out listSearchSelectionArgs);
				if (!String.IsNullOrEmpty(sSearchSelection))
				{
					if (sSelection != null && sSelection.Length > 0)
						sSelection = "(" + sSelection + ") AND (";
					else
						sSelection = "(";

					sSelection += sSearchSelection + ")";

					listSelectionArgs.AddRange(listSearchSelectionArgs);
					
					iLimit = SEARCH_LIMIT;
				}
			}

			// iSkipRunning is 0 here, so the sort data column comes from SortDataField, and it is
			// added under the FIELD_SORTDATA alias only when that name is not empty.
			string sName = (iSkipRunning != 0) ? SortDataFieldSkip1 : SortDataField;
			if (!String.IsNullOrEmpty(sName))
			{
				listFields.Add(sName + " AS " + FIELD_SORTDATA);
			}

			// The user restriction applies only when multi-user is both supported and enabled; it
			// edits the selection and its arguments in place through the ref parameters.
			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
			{
				Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, null, null, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listSelectionArgs);
			}

			return App.DB.Filters.GetRecords(listFields.ToArray(), sSelection, listSelectionArgs.ToArray(), SelectedSortField, sSortField, iLimit, iSkip);
		}

		/// <summary>
		/// Returns the second column of the filter row, or an empty string when no row is found;
		/// used to name a record in messages.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string sName = "";

			using (DataTable dataTable = App.DB.Filters.GetRecord(lID))
			{
				if (dataTable != null)
				{
					DataRow dataRow = (dataTable.Rows.Count > 0) ? dataTable.Rows[0] : null;
					if (dataRow != null)
						sName = (string)dataRow[1];
					dataRow = null;
				}
			}

			return sName;
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}

		/// <summary>
		/// Base handling comes first, then the row is deleted and the list reloaded, and the
		/// deletion is reported as a Filter record.
		/// </summary>
		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);

			Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");
			
			App.DB.Filters.DeleteRecord(lID);
			
			RefreshList();
			
			OnRecordDeleted(Database.BaseTable.RecordType.Filter, lID);
		}

		/// <summary>
		/// All deletes and their notifications run inside one transaction, so the rows are
		/// committed together.
		/// </summary>
		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);

			Log.d(TAG, "OnDeleteRecords(" + listIds.Count.ToString() + " records)");

			App.DB.BeginTransaction();
			foreach (long id in listIds)
			{
				App.DB.Filters.DeleteRecord(id);
				OnRecordDeleted(Database.BaseTable.RecordType.Filter, id);
			}
			App.DB.CommitTransaction();
		}

		/// <summary>
		/// Opens this page modally as a picker that allows multiple selection, with OK and Cancel
		/// buttons, and returns only when the window closes. The owner is set only when one is
		/// given.
		/// </summary>
		public static void Show(Window owner, bool bCloseOnSelect)
		{
			PageParameters parameters = new PageParameters();
			parameters.Add(PARAMETER_PICKER, 1L);
			parameters.Add(PARAMETER_IS_DIALOG, true);
			parameters.Add(PARAMETER_PICKER_MULTIPLE, true);

			DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("Filters"), parameters, SizeToContent.Manual, GetFloatDefaultSizeStatic(), "FilterList");
			if (owner != null)
				dialog.Owner = owner;
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			dialog.CenterWindowIfNearEdge = true;
			dialog.ShowDialog();
		}

		/// <summary>
		/// Reads the record type after the base parameters; without the parameter, FilterRecordType
		/// keeps its current value, which starts as the enum default.
		/// </summary>
		protected override void LoadParameters()
		{
			base.LoadParameters();

			if (Parameters != null && Parameters.Contains(PARAMETER_RECORD_TYPE))
				FilterRecordType = (Database.BaseTable.RecordType)Parameters.GetLong(PARAMETER_RECORD_TYPE);
		}

		/// <summary>
		/// Adds the current record type to whatever the base supplies, creating the parameters when
		/// the base returns null, so the editor receives the type this list shows.
		/// </summary>
		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters parameters = base.GetAddRecordParameters();
			if (parameters == null)
				parameters = new PageParameters();

			parameters.Add(PARAMETER_RECORD_TYPE, (long)FilterRecordType);

			return parameters;
		}

		/// <summary>
		/// Same as for adding, so an edited filter is opened with the record type this list is
		/// filtered by.
		/// </summary>
		protected override PageParameters GetEditRecordParameters()
		{
			PageParameters parameters = base.GetEditRecordParameters();
			if (parameters == null)
				parameters = new PageParameters();

			parameters.Add(PARAMETER_RECORD_TYPE, (long)FilterRecordType);

			return parameters;
		}

		/// <summary>
		/// Set by LoadParameters and read by LoadRecords and both parameter builders; a load before
		/// LoadParameters has run filters by the enum default.
		/// </summary>
		private Database.BaseTable.RecordType FilterRecordType;
	}
}
