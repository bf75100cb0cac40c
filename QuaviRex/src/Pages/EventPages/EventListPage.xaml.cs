using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.EventPages
{
	/// <summary>
	/// The calendar as a list: the event instances from a date on, in start order. In a week grid
	/// each day is one of these lists; the grid hands it the day's instances (VerifyTableStructure,
	/// ClearRecords, AddCopyToTable) instead of the list reading them itself.
	/// </summary>
	public partial class EventListPage : BaseListPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventListPage.xaml", UriKind.Relative);
		private const string TAG = "EventListPage";

		/// <summary>Days from the list date that the plain list shows.</summary>
		private const int LIST_DAYS = 30;

		#region Properties
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return EventViewPage.NAVIGATE_URI; } }
		protected override Uri EditPageUri { get { return EventEditPage.NAVIGATE_URI; } }
		protected override Uri MiniListPageUri { get { return null; } }
		protected override Uri NavigationUriDataGridPage { get { return IsOnWeekGrid ? null : EventDataGridPage.NAVIGATE_URI; } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
		protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
		protected override string PageDisplayName { get { return App.GetString("DejaCalendar"); } }
		protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		protected override string IDField { get { return InternalEvents.Fields.ID; } }
		protected override string UserField { get { return InternalEvents.Fields.USERID; } }
		protected override string MultiUserField { get { return InternalEvents.Fields.MULTIUSERID; } }
		protected override string CategoryField { get { return InternalEvents.Fields.CATEGORY; } }
		protected override string MultiCategoryField { get { return InternalEvents.Fields.MULTICATEGORY; } }
		protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return null; } }
		protected override SearchListControl SearchControl { get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
		protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
		protected override bool LaunchListInSearchMode { get { return !IsOnWeekGrid && Prefs.Events.LaunchListInSearchMode; } }

		public override string MRUSearch
		{
			get { return Prefs.Events.MRUSearch; }
			set { Prefs.Events.MRUSearch = value; }
		}

		public override long ListViewWidthPercent
		{
			get { return Prefs.Events.ListViewWidth; }
			set
			{
				if (!this.IsDashboard && !IsOnWeekGrid)
					Prefs.Events.ListViewWidth = value;
			}
		}

		private DateTime _ListDate = DateTime.Today;
		/// <summary>The (local) day the list starts at; in a week grid, the day it shows.</summary>
		public DateTime ListDate
		{
			get { return _ListDate; }
			set
			{
				if (_ListDate == value.Date)
					return;
				_ListDate = value.Date;
				OnPropertyChanged("ListDate");
			}
		}

		/// <summary>True when the page is one day of a week grid, which supplies its records.</summary>
		public bool IsOnWeekGrid { get; private set; }

		private DataTable _GridTable = null;

		/// <summary>In a week grid, the records handed in by the grid; otherwise the loaded ones.</summary>
		public override DataTable RecordTable
		{
			get { return IsOnWeekGrid ? _GridTable : base.RecordTable; }
		}

		/// <summary>Raised when the user added an event from this list.</summary>
		public event EventHandler AddedRecord;
		#endregion

		public EventListPage()
		{
			InitializeComponent();

			MiniViewTitle = App.GetString("Calendar");
			PrivateField = InternalEvents.Fields.PRIVATE;
			// While private records are masked, they show the masked template.
			PrivateDataTemplteSelector = new MaskPrivateDataTemplateSelector() { DefaultTemplate = (DataTemplate)FindResource("ListItemTemplate"), PrivateTemplate = (DataTemplate)FindResource("ListItemTemplatePrivate"), PrivateField = InternalEvents.Fields.PRIVATE };
			PageRecordType = BaseTable.RecordType.Event;
			AddDBTableMonitor(Events.TABLE_NAME);
			AddDBTableMonitor(InternalEvents.TABLE_NAME);
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();
			ReadDayParameters();
		}

		/// <summary>
		/// A week grid hands its records over as soon as it has set the parameters, before the
		/// page is shown, so the day is taken from them at once.
		/// </summary>
		protected override void OnParametersChanged()
		{
			base.OnParametersChanged();
			ReadDayParameters();
		}

		private void ReadDayParameters()
		{
			IsOnWeekGrid = Parameters.GetBool(PARAMETER_EVENTLIST_ON_WEEKGRIDVIEW, false);
			if (Parameters.Contains(PARAMETER_DATE) && Parameters.GetLong(PARAMETER_DATE, 0) != 0)
				ListDate = BaseTable.ToDateTime(Parameters.GetLong(PARAMETER_DATE, 0)).ToLocalTime();
		}

		#region Records handed in by a week grid
		/// <summary>Makes the page's table take the columns of the grid's table.</summary>
		public void VerifyTableStructure(DataTable tableSource)
		{
			if (tableSource == null)
				return;
			bool bSame = _GridTable != null && _GridTable.Columns.Count == tableSource.Columns.Count &&
				tableSource.Columns.Cast<DataColumn>().All(c => _GridTable.Columns.Contains(c.ColumnName) && _GridTable.Columns[c.ColumnName].DataType == c.DataType);
			if (!bSame)
				_GridTable = tableSource.Clone();
		}

		public void ClearRecords()
		{
			if (_GridTable != null)
				_GridTable.Rows.Clear();
		}

		public void AddCopyToTable(DataRow row)
		{
			if (row == null)
				return;
			if (_GridTable == null)
				_GridTable = row.Table.Clone();
			_GridTable.ImportRow(row);
		}
		#endregion

		#region Load Records
		/// <summary>
		/// The event instances between two local times, filtered like the calendar pages filter
		/// them (search text, categories, private, completed, owners), in start order. Instances
		/// of repeating events are made for the range first.
		/// </summary>
		internal static DataTable LoadEventInstances(DateTime dtStart, DateTime dtEnd, string sSearchText, List<string> listCategories, string sUserFilterIds, bool bShowCompleted, bool bAllFields = false)
		{
			Prefs.Prefs prefs = App.Prefs;
			bool bAdded;
			if (dtStart > DateTime.MinValue && dtEnd < DateTime.MaxValue)
				App.DB.CreateInternalEvents(dtStart, dtEnd, false, out bAdded, 0);

			List<string> listFields = new List<string>();
			if (bAllFields)
				listFields.AddRange(InternalEvents.Fields.ALL_FIELDS);
			else
				listFields.AddRange(new string[] { InternalEvents.Fields.ID, InternalEvents.Fields.MASTER_ID, InternalEvents.Fields.CATEGORY, InternalEvents.Fields.MULTICATEGORY,
					InternalEvents.Fields.SUBJECT, InternalEvents.Fields.START_TIME_UTC, InternalEvents.Fields.END_TIME_UTC, InternalEvents.Fields.EMOJI,
					InternalEvents.Fields.LOCATION, InternalEvents.Fields.DISPLAY_DAY, InternalEvents.Fields.RECORD_TYPE, InternalEvents.Fields.PRIVATE,
					InternalEvents.Fields.ALL_DAY, InternalEvents.Fields.COLOR_INT, InternalEvents.Fields.ALARM_INSTANCE, InternalEvents.Fields.MULTICONTACTNAMES,
					InternalEvents.Fields.MULTICONTACTIDS, InternalEvents.Fields.COMPLETED, InternalEvents.Fields.RRULE, InternalEvents.Fields.USERID,
					InternalEvents.Fields.MULTIUSERID, InternalEvents.Fields.MODIFIED_HH });

			string sSelection = "";
			List<string> listArgs = new List<string>();
			Action<string> addClause = sClause => sSelection = string.IsNullOrEmpty(sSelection) ? "(" + sClause + ")" : "(" + sSelection + ") AND (" + sClause + ")";
			bool bSearch = !string.IsNullOrEmpty(sSearchText) && sSearchText.Length > 1;

			// An instance belongs to the range when it starts in it or ends in it.
			if (dtStart > DateTime.MinValue && dtEnd < DateTime.MaxValue)
			{
				string sStart = BaseTable.ToDateTime(dtStart, true).ToString();
				string sEnd = BaseTable.ToDateTime(dtEnd, true).ToString();
				addClause(InternalEvents.Fields.START_TIME_UTC + " >= ? AND " + InternalEvents.Fields.START_TIME_UTC + " < ? OR " +
					InternalEvents.Fields.END_TIME_UTC + " > ? AND " + InternalEvents.Fields.END_TIME_UTC + " <= ? OR " +
					InternalEvents.Fields.START_TIME_UTC + " < ? AND " + InternalEvents.Fields.END_TIME_UTC + " > ?");
				listArgs.AddRange(new string[] { sStart, sEnd, sStart, sEnd, sStart, sEnd });
			}

			if (!bSearch && listCategories != null && listCategories.Count > 0)
			{
				List<string> listArgsCategory;
				string sCategory = App.DB.InternalEvents.GetSelectCategoryFilter(InternalEvents.Fields.MULTICATEGORY, listCategories, out listArgsCategory, prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
				if (!string.IsNullOrEmpty(sCategory) && listArgsCategory != null)
				{
					addClause(sCategory);
					listArgs.AddRange(listArgsCategory);
				}
			}

			if (App.CurrentApp.HidePrivateActive)
			{
				addClause(InternalEvents.TABLE_NAME + "." + InternalEvents.Fields.PRIVATE + "=?");
				listArgs.Add("0");
			}

			string sJoin = null;
			if (bSearch)
			{
				List<string> listArgsSearch;
				string[] arrCategories = (prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && listCategories != null && listCategories.Count > 0) ? listCategories.ToArray() : null;
				string sSearch = InternalEvents.BuildSearchSelection(prefs.Events.SearchField, sSearchText, out listArgsSearch, out sJoin, arrCategories);
				if (!string.IsNullOrEmpty(sSearch))
				{
					addClause(sSearch);
					listArgs.AddRange(listArgsSearch);
				}
			}

			if (!bShowCompleted)
			{
				addClause(InternalEvents.Fields.COMPLETED + "=?");
				listArgs.Add("0");
			}

			// Holidays are left out while the holiday toggle is off.
			if (!prefs.Events.ShowMonthlyHolidays)
			{
				addClause(InternalEvents.Fields.RECORD_TYPE + "<>?");
				listArgs.Add(((long)BaseTable.RecordType.Holiday).ToString());
			}

			if (string.IsNullOrEmpty(sSelection))
				sSelection = null;
			if (Product.IsMultiUserSupported && prefs.App.MultiUserEnabled)
				Database.Users.AddUserFilterToQuery(sUserFilterIds, InternalEvents.Fields.USERID, InternalEvents.Fields.MULTIUSERID, InternalEvents.Fields.PRIVATE, App.CurrentUserID, prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);

			string sSort = InternalEvents.Fields.START_TIME_UTC + " ASC, " + InternalEvents.Fields.SUBJECT + " COLLATE NOCASE ASC";
			return App.DB.InternalEvents.GetRecords(listFields.ToArray(), sSelection, listArgs.ToArray(), sSort, sJoin, bSearch ? Constants.DB.SEARCH_LIMIT_DEFAULT : 0, 0);
		}

		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			if (IsOnWeekGrid)
				return _GridTable == null ? null : _GridTable.Copy();

			SelectedSortField = null;
			SelectedGroupConverter = null;
			switch ((EventsPrefs.GroupByOption)SelectedGroupByID)
			{
				case EventsPrefs.GroupByOption.Location: SelectedGroupField = InternalEvents.Fields.LOCATION; break;
				case EventsPrefs.GroupByOption.Category: SelectedGroupField = InternalEvents.Fields.CATEGORY; break;
				case EventsPrefs.GroupByOption.Contacts: SelectedGroupField = InternalEvents.Fields.MULTICONTACTNAMES; break;
				case EventsPrefs.GroupByOption.Alarm: SelectedGroupField = InternalEvents.Fields.ALARM_INSTANCE; break;
				default:
					// Without a grouping the list is grouped by day.
					SelectedGroupField = InternalEvents.Fields.DISPLAY_DAY;
					SelectedGroupConverter = (System.Windows.Data.IValueConverter)this.TryFindResource("DateOnlyConverterGroupHeader");
					break;
			}

			// A search looks through all events; otherwise the list shows the coming days.
			bool bSearch = !string.IsNullOrEmpty(SearchText) && SearchText.Length > 1;
			DateTime dtStart = bSearch ? DateTime.MinValue : ListDate;
			DateTime dtEnd = bSearch ? DateTime.MaxValue : ListDate.AddDays(LIST_DAYS);
			return LoadEventInstances(dtStart, dtEnd, SearchText, UseSearchInQuery ? null : CategoryFilterList, UserFilterIds, Prefs.Events.ShowCompleted, bAllFields);
		}

		/// <summary>
		/// A report prints the instances of the dialog's date range, its end day included (a selection: the selected ones).
		/// </summary>
		public override DataTable LoadRecordsForReport(DialogReportOptions.DialogReportOptionsResult options)
		{
			if (options.SelectionType == DialogReportOptions.PrintSelectionType.Selection)
				return base.LoadRecordsForReport(options);
			return LoadEventInstances(options.StartDate, options.EndDate == DateTime.MaxValue ? options.EndDate : options.EndDate.Date.AddDays(1), SearchText, UseSearchInQuery ? null : CategoryFilterList, UserFilterIds, Prefs.Events.ShowCompleted, true);
		}

		protected override string GetRecordDisplayString(long lID)
		{
			DataRow row = GetRecordRowByID(lID);
			if (row != null && row.Table.Columns.Contains(InternalEvents.Fields.SUBJECT))
				return row[InternalEvents.Fields.SUBJECT] as string ?? "";
			using (DataTable dt = App.DB.Events.GetRecord(GetEventID(lID), new string[] { Events.Fields.SUBJECT }))
			{
				if (dt != null && dt.Rows.Count > 0)
					return dt.Rows[0][Events.Fields.SUBJECT] as string ?? "";
			}
			return "";
		}

		/// <summary>The event an instance (the list's id) belongs to.</summary>
		private long GetEventID(long lInstanceID)
		{
			DataRow row = GetRecordRowByID(lInstanceID);
			if (row != null && row.Table.Columns.Contains(InternalEvents.Fields.MASTER_ID) && row[InternalEvents.Fields.MASTER_ID] is long)
				return (long)row[InternalEvents.Fields.MASTER_ID];
			using (DataTable dt = App.DB.InternalEvents.GetRecord(lInstanceID, new string[] { InternalEvents.Fields.MASTER_ID }))
			{
				if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][0] is long)
					return (long)dt.Rows[0][0];
			}
			return 0;
		}

		protected override void GetIDAndTypeFromRow(DataRow record, out long lID, out long lID2, out BaseTable.RecordType recordType)
		{
			base.GetIDAndTypeFromRow(record, out lID, out lID2, out recordType);
			// The view and edit pages take the event and the instance.
			if (record != null && record.Table.Columns.Contains(InternalEvents.Fields.MASTER_ID) && record[InternalEvents.Fields.MASTER_ID] is long)
			{
				lID2 = lID;
				lID = (long)record[InternalEvents.Fields.MASTER_ID];
			}
		}
		#endregion

		#region Base Methods
		protected override void OnLoaded()
		{
			if (!IsOnWeekGrid)
			{
				this.SelectedGroupByID = (int)Prefs.Events.GroupBy;
				this.CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");
				if (!string.IsNullOrWhiteSpace(Prefs.Events.UserFilter))
					this._UserFilterIds = Prefs.Events.UserFilter;
			}
			base.OnLoaded();
		}

		protected override void SetViewPage(Uri uri, PageParameters parameters)
		{
			// The list's ids are instances; the view page takes the event and the instance.
			if (parameters != null && parameters.Contains(PARAMETER_ID) && !parameters.Contains(PARAMETER_INTERNALID))
			{
				long lInstanceID = parameters.GetLong(PARAMETER_ID, 0);
				parameters[PARAMETER_ID] = GetEventID(lInstanceID);
				parameters[PARAMETER_INTERNALID] = lInstanceID;
			}
			base.SetViewPage(uri, parameters);
		}

		protected override void OnEditRecord(long lID, long lID2 = 0, PageParameters parametersExtra = null)
		{
			if (lID2 == 0 && lID != 0)
			{
				lID2 = lID;
				lID = GetEventID(lID2);
			}
			base.OnEditRecord(lID, lID2, parametersExtra);
		}

		protected override void ShowViewDialog(Uri uri, long lID, long lID2 = 0, string sTitle = "")
		{
			if (lID2 == 0 && lID != 0)
			{
				lID2 = lID;
				lID = GetEventID(lID2);
			}
			base.ShowViewDialog(uri, lID, lID2, sTitle);
		}

		protected override void OnAddRecord()
		{
			base.OnAddRecord();
			AddedRecord?.Invoke(this, EventArgs.Empty);
		}

		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters ppResult = base.GetAddRecordParameters() ?? new PageParameters();
			// A new event starts on the list's day, at the current hour.
			DateTime dtStart = ListDate.Date.AddHours(DateTime.Now.Hour + 1);
			ppResult[PARAMETER_STARTTIME] = BaseTable.ToDateTime(dtStart, true);
			if (this.CategoryFilterList != null && CategoryFilterList.Count > 0 && string.IsNullOrEmpty(Prefs.Events.DefaultCategory))
			{
				List<string> listCategoryFilters = new List<string>(CategoryFilterList);
				listCategoryFilters.Remove(Constants.DB.CATEGORY_NO_FILTER);
				ppResult[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategoryFilters);
			}
			return ppResult;
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
			long lEventID = GetEventID(lID);
			Log.d(TAG, "OnDeleteRecord(" + lEventID + ")");
			App.DB.DeleteInternalEventByEventID(lEventID);
			App.DB.Events.DeleteRecord(lEventID);
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Event, lEventID);
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			List<long> listEvents = listIds.Select(GetEventID).Where(l => l != 0).Distinct().ToList();
			App.DB.BeginTransaction();
			foreach (long lEventID in listEvents)
			{
				App.DB.DeleteInternalEventByEventID(lEventID);
				App.DB.Events.DeleteRecord(lEventID);
				OnRecordDeleted(BaseTable.RecordType.Event, lEventID);
			}
			App.DB.CommitTransaction();
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationEvent", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationEventMultiple", listIDs.Count.ToString());
		}

		protected override void UpdateCategory(long lRecordID, string sCategoryList)
		{
			base.UpdateCategory(lRecordID, sCategoryList);
			long lEventID = GetEventID(lRecordID);
			if (lEventID == 0)
				return;
			Dictionary<string, object> values = new Dictionary<string, object>();
			values[Events.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
			values[Events.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
			values[Events.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
			App.DB.Events.UpdateRecord(lEventID, values);
			App.DB.DeleteInternalEventByEventID(lEventID);
			OnRecordChanged(BaseTable.RecordType.Event, lEventID);
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}

		protected override void UpdateSearchingFieldText()
		{
			base.UpdateSearchingFieldText();
			this.SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}

		protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange)
		{
			App.Prefs.Events.LastListView = BasePrefs.LastListViewOption.Grid;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
		}

		protected override void OnCategoryFilterListChanged()
		{
			base.OnCategoryFilterListChanged();
			if (!IsOnWeekGrid)
				Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
		}

		protected override List<GroupByOption> GetGroupByOptions()
		{
			List<GroupByOption> listResult = base.GetGroupByOptions() ?? new List<GroupByOption>();
			listResult.Add(new GroupByOption((int)EventsPrefs.GroupByOption.None, App.GetString("Date")));
			listResult.Add(new GroupByOption((int)EventsPrefs.GroupByOption.Category, App.GetString("Category")));
			listResult.Add(new GroupByOption((int)EventsPrefs.GroupByOption.Location, App.GetString("Location")));
			listResult.Add(new GroupByOption((int)EventsPrefs.GroupByOption.Contacts, App.GetString("Contacts")));
			listResult.Add(new GroupByOption((int)EventsPrefs.GroupByOption.Alarm, App.GetString("Alarm")));
			return listResult;
		}

		protected override void OnSelectedGroupByIDChanged()
		{
			base.OnSelectedGroupByIDChanged();
			if (!IsOnWeekGrid)
				Prefs.Events.GroupBy = (EventsPrefs.GroupByOption)SelectedGroupByID;
		}

		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();
			if (!this.IsPicker && !this.IsFloating && !IsOnWeekGrid && string.IsNullOrEmpty(this.SearchText))
				Prefs.Events.ListLastRecordID = this.SelectedRecordID;
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();
			if (!IsOnWeekGrid)
				Prefs.Events.UserFilter = UserFilterIds;
		}

		protected override void OnCopyRecord(long lID)
		{
			base.OnCopyRecord(lID);
			string s = CopyRecord.EventToString(GetEventID(lID), lID);
			if (!string.IsNullOrWhiteSpace(s))
				ClipboardHelper.SetText(s);
		}

		protected override void OnCopyRecords(List<long> listIds)
		{
			base.OnCopyRecords(listIds);
			string sText = string.Join("\r\n\r\n", listIds.Select(lID => CopyRecord.EventToString(GetEventID(lID), lID)));
			if (!string.IsNullOrWhiteSpace(sText))
				ClipboardHelper.SetText(sText);
		}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
			this.DBMonitorRefreshNextImmediately = true;
			int iRecordsRestored = App.DB.Events.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
			DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), DialogPrompt.PromptType.OK);
		}
		#endregion

		#region Actions on an event
		/// <summary>Opens the first contact linked to the event.</summary>
		public static void OpenFirstLinkedContact(long lEventID, Window owner)
		{
			using (DataTable dt = App.DB.Events.GetRecord(lEventID, new string[] { Events.Fields.MULTICONTACTIDS }))
			{
				if (dt == null || dt.Rows.Count == 0)
					return;
				List<long> listIds = BaseTable.ToList<long>(dt.Rows[0][Events.Fields.MULTICONTACTIDS] as string);
				if (listIds != null && listIds.Count > 0)
					ContactPages.ContactViewPage.ShowAsDialog(owner, listIds[0]);
				else
					DialogPrompt.Show(App.GetString("NoLinkedContacts"), DialogPrompt.PromptType.OK);
			}
		}

		/// <summary>Opens the map of the event's location.</summary>
		public static void OpenMapLocation(long lEventID)
		{
			using (DataTable dt = App.DB.Events.GetRecord(lEventID, new string[] { Events.Fields.LOCATION, Events.Fields.LOCATION_LATITUDE, Events.Fields.LOCATION_LONGITUDE }))
			{
				if (dt == null || dt.Rows.Count == 0)
					return;
				DataRow row = dt.Rows[0];
				double dLatitude = row[Events.Fields.LOCATION_LATITUDE] is double ? (double)row[Events.Fields.LOCATION_LATITUDE] : 0;
				double dLongitude = row[Events.Fields.LOCATION_LONGITUDE] is double ? (double)row[Events.Fields.LOCATION_LONGITUDE] : 0;
				LocationViewControl.LaunchMapInBrowser(row[Events.Fields.LOCATION] as string, dLatitude, dLongitude);
			}
		}
		#endregion
	}
}
