using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.TaskPages
{
	/// <summary>
	/// The task list: tasks filtered by category, owner, search text and the completed option,
	/// sorted and grouped by the task preferences, with the selected task shown beside the list.
	/// </summary>
	public partial class TaskListPage : BaseListPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TaskPages/TaskListPage.xaml", UriKind.Relative);
		private const string TAG = "TaskListPage";

		#region Properties
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return TaskViewPage.NAVIGATE_URI; } }
		protected override Uri EditPageUri { get { return TaskEditPage.NAVIGATE_URI; } }
		protected override Uri MiniListPageUri { get { return null; } }
		protected override Uri NavigationUriDataGridPage { get { return TaskDataGridPage.NAVIGATE_URI; } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return ExpandShrinkButtons; } }
		protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
		protected override string PageDisplayName { get { return App.GetString("DejaTasks"); } }
		protected override TopBarControl TopBarControlFull { get { return TopBarOptionControlFull; } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		protected override string IDField { get { return Tasks.Fields.ID; } }
		protected override string UserField { get { return Tasks.Fields.USERID; } }
		protected override string MultiUserField { get { return Tasks.Fields.MULTIUSERID; } }
		protected override string CategoryField { get { return Tasks.Fields.CATEGORY; } }
		protected override string MultiCategoryField { get { return Tasks.Fields.MULTICATEGORY; } }
		protected override Frame ViewFrameControl { get { return RecordContentFrame; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return GridSplitterListRecord; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return null; } }
		protected override SearchListControl SearchControl { get { return SearchListControl; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return CategoryFilterButtonControl; } }
		protected override Button ButtonPrivateViewControl { get { return ButtonPrivateView; } }
		protected override Grid GridPrivateViewControl { get { return GridPrivateView; } }
		protected override bool LaunchListInSearchMode { get { return Prefs.Tasks.LaunchListInSearchMode; } }

		public override string MRUSearch
		{
			get { return Prefs.Tasks.MRUSearch; }
			set { Prefs.Tasks.MRUSearch = value; }
		}

		public override long ListViewWidthPercent
		{
			get { return Prefs.Tasks.ListViewWidth; }
			set
			{
				// The dashboard keeps its own layout, so it does not change the full page's width.
				if (!this.IsDashboard)
					Prefs.Tasks.ListViewWidth = value;
			}
		}
		#endregion

		public TaskListPage()
		{
			InitializeComponent();

			MiniViewTitle = App.GetString("Tasks");
			PrivateField = Tasks.Fields.PRIVATE;
			// While private records are masked, they show the masked template.
			PrivateDataTemplteSelector = new MaskPrivateDataTemplateSelector() { DefaultTemplate = (DataTemplate)FindResource("ListItemTemplate"), PrivateTemplate = (DataTemplate)FindResource("ListItemTemplatePrivate"), PrivateField = Tasks.Fields.PRIVATE };
			PageRecordType = BaseTable.RecordType.Task;
			AddDBTableMonitor(Tasks.TABLE_NAME);
		}

		#region Priority
		/// <summary>
		/// The priority a click on the priority button moves to. The value walks through the
		/// priorities of the current style (1-3, or 1-5 for the numeric style) in the direction it
		/// last moved, and turns back at either end: 1, 2, 3, 2, 1, 2 ... A task with no priority
		/// starts at 1.
		/// </summary>
		public static long GetNextPriority(long lCurrentPriority, long lPreviousPriority)
		{
			long lMax = App.Prefs.Tasks.PriorityStyle == TasksPrefs.PriorityStyleOption.Numeric ? 5 : 3;
			if (lCurrentPriority < 1 || lCurrentPriority > lMax)
				return 1;
			long lStep = lCurrentPriority < lPreviousPriority ? -1 : 1;
			long lNext = lCurrentPriority + lStep;
			if (lNext > lMax || lNext < 1)
				lNext = lCurrentPriority - lStep;
			return Math.Max(1, Math.Min(lMax, lNext));
		}

		private readonly Dictionary<long, long> _PreviousPriorities = new Dictionary<long, long>();

		private void ButtonListItemPriority_Click(object sender, RoutedEventArgs e)
		{
			long lID = GetIDFromListItemControl((FrameworkElement)sender);
			DataRow row = GetRowFromListItemControl((FrameworkElement)sender);
			if (lID == 0 || row == null || IsUserReadOnly)
				return;
			long lCurrent = row[Tasks.Fields.PRIORITY] is long ? (long)row[Tasks.Fields.PRIORITY] : 0;
			long lPrevious;
			if (!_PreviousPriorities.TryGetValue(lID, out lPrevious))
				lPrevious = lCurrent;
			_PreviousPriorities[lID] = lCurrent;

			Dictionary<string, object> values = new Dictionary<string, object>();
			values[Tasks.Fields.PRIORITY] = GetNextPriority(lCurrent, lPrevious);
			values[Tasks.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
			DBMonitorRefreshNextImmediately = true;
			App.DB.Tasks.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.Task, lID);
		}

		private void CheckBoxCompleted_Click(object sender, RoutedEventArgs e)
		{
			long lID = GetIDFromListItemControl((FrameworkElement)sender);
			if (lID == 0 || IsUserReadOnly)
				return;
			bool bCompleted = ((CheckBox)sender).IsChecked == true;
			DBMonitorRefreshNextImmediately = true;
			// Completing moves a recurring task on and clears or moves its alarm. Checking saves
			// when the completion dialog is off or confirmed; otherwise the list shows the task
			// as it was.
			if (!bCompleted || !Prefs.Histories.UseCompletionDialog || HistoryPages.HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Task, lID))
			{
				App.DB.CompleteTask(lID, bCompleted);
				OnRecordChanged(BaseTable.RecordType.Task, lID);
			}
			else
				RefreshList();
		}
		#endregion

		#region Load Records
		private static void AddClause(ref string sSelection, string sClause)
		{
			sSelection = string.IsNullOrEmpty(sSelection) ? "(" + sClause + ")" : "(" + sSelection + ") AND (" + sClause + ")";
		}

		/// <summary>
		/// The completed filter: "None" hides completed tasks, "All" shows them, the day options
		/// show tasks completed within that many days and "Today" those completed since midnight.
		/// </summary>
		private static DateTime CompletedSince(TasksPrefs.ShowCompletedOption option)
		{
			DateTime dtToday = DateTime.Today;
			switch (option)
			{
				case TasksPrefs.ShowCompletedOption.All: return DateTime.MinValue;
				case TasksPrefs.ShowCompletedOption.Today: return dtToday;
				case TasksPrefs.ShowCompletedOption.Days1: return dtToday.AddDays(-1);
				case TasksPrefs.ShowCompletedOption.Days2: return dtToday.AddDays(-2);
				case TasksPrefs.ShowCompletedOption.Days5: return dtToday.AddDays(-5);
				case TasksPrefs.ShowCompletedOption.Days10: return dtToday.AddDays(-10);
				case TasksPrefs.ShowCompletedOption.Days30: return dtToday.AddDays(-30);
			}
			return DateTime.MaxValue;
		}

		/// <summary>Days ahead the active filter shows (0 today only), or -1 for every later task.</summary>
		private static int ShowActiveDays(TasksPrefs.ShowActiveOption option)
		{
			switch (option)
			{
				case TasksPrefs.ShowActiveOption.Today: return 0;
				case TasksPrefs.ShowActiveOption.Next3Days: return 3;
				case TasksPrefs.ShowActiveOption.Next7Days: return 7;
				case TasksPrefs.ShowActiveOption.Next30Days: return 30;
				case TasksPrefs.ShowActiveOption.Next90Days: return 90;
			}
			return -1;
		}

		/// <summary>Days back the past-due filter shows, 0 for none, or -1 for every past-due task.</summary>
		private static int ShowPastDueDays(TasksPrefs.ShowPastDueOption option)
		{
			switch (option)
			{
				case TasksPrefs.ShowPastDueOption.None: return 0;
				case TasksPrefs.ShowPastDueOption.Past1Day: return 1;
				case TasksPrefs.ShowPastDueOption.Past2Days: return 2;
				case TasksPrefs.ShowPastDueOption.Past7Days: return 7;
				case TasksPrefs.ShowPastDueOption.Past30Days: return 30;
			}
			return -1;
		}

		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			List<string> listFields = new List<string>();
			string sSelection = "";
			List<string> listArgs = new List<string>();
			List<string> listArgsTemp;
			int iLimit = 0;

			if (bAllFields)
				listFields.AddRange(Tasks.Fields.ALL_FIELDS);
			else
			{
				listFields.AddRange(new string[] { Tasks.Fields.ID, Tasks.Fields.SUBJECT, Tasks.Fields.CATEGORY, Tasks.Fields.MULTICATEGORY,
					Tasks.Fields.PRIORITY, Tasks.Fields.PRIORITY_STRING, Tasks.Fields.DUE_TIME, Tasks.Fields.START_TIME, Tasks.Fields.COMPLETED,
					Tasks.Fields.COMPLETED_DATE, Tasks.Fields.STATUS, Tasks.Fields.PERCENT_COMPLETE, Tasks.Fields.LOCATION, Tasks.Fields.PROJECT,
					Tasks.Fields.MULTICONTACTNAMES, Tasks.Fields.PRIVATE, Tasks.Fields.USERID, Tasks.Fields.MULTIUSERID });
			}

			string sDirection = SelectedSortDirection;
			SelectedGroupConverter = null;
			switch ((TasksPrefs.GroupByOption)SelectedGroupByID)
			{
				case TasksPrefs.GroupByOption.Location: SelectedGroupField = Tasks.Fields.LOCATION; break;
				case TasksPrefs.GroupByOption.Category: SelectedGroupField = Tasks.Fields.CATEGORY; break;
				case TasksPrefs.GroupByOption.Priority: SelectedGroupField = Tasks.Fields.PRIORITY; break;
				case TasksPrefs.GroupByOption.Status: SelectedGroupField = Tasks.Fields.STATUS; break;
				case TasksPrefs.GroupByOption.Contacts: SelectedGroupField = Tasks.Fields.MULTICONTACTNAMES; break;
				case TasksPrefs.GroupByOption.GTDStatus: SelectedGroupField = Tasks.Fields.GTDSTATUS; listFields.Add(Tasks.GtdStatusField); break;
				case TasksPrefs.GroupByOption.Project: SelectedGroupField = Tasks.Fields.PROJECT; break;
				case TasksPrefs.GroupByOption.DueDate:
					SelectedGroupField = Tasks.Fields.DUE_TIME;
					SelectedGroupConverter = (System.Windows.Data.IValueConverter)this.TryFindResource("DateOnlyConverterGroupHeader");
					break;
				case TasksPrefs.GroupByOption.StartDate:
					SelectedGroupField = Tasks.Fields.START_TIME;
					SelectedGroupConverter = (System.Windows.Data.IValueConverter)this.TryFindResource("DateOnlyConverterGroupHeader");
					break;
				default: SelectedGroupField = null; break;
			}

			string sSubject = Tasks.Fields.SUBJECT + " COLLATE NOCASE " + sDirection;
			switch ((TasksPrefs.SortByOption)SelectedSortByID)
			{
				case TasksPrefs.SortByOption.None: SelectedSortField = null; break;
				case TasksPrefs.SortByOption.Priority: SelectedSortField = Tasks.Fields.PRIORITY + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.Status: SelectedSortField = Tasks.Fields.STATUS + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.DueDate: SelectedSortField = Tasks.Fields.DUE_TIME + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.StartDate: SelectedSortField = Tasks.Fields.START_TIME + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.AlarmDate: SelectedSortField = Tasks.Fields.ALARM_TIME + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.PercentComplete: SelectedSortField = Tasks.Fields.PERCENT_COMPLETE + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.Category: SelectedSortField = Tasks.Fields.CATEGORY + " COLLATE NOCASE " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.Project: SelectedSortField = Tasks.Fields.PROJECT + " COLLATE NOCASE " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.MostRecent: SelectedSortField = Tasks.Fields.MODIFIED_HH + " " + sDirection + ", " + sSubject; break;
				case TasksPrefs.SortByOption.CreateDate: SelectedSortField = Tasks.Fields.CREATEDATE + " " + sDirection + ", " + sSubject; break;
				default: SelectedSortField = sSubject; break;
			}
			// Completed tasks go below the open ones of each group when that is chosen.
			string sSortCompleted = Prefs.Tasks.ShowCompletedAtBottom ? Tasks.Fields.COMPLETED + " ASC" : null;
			string sSortOrder = BaseTable.AddGroupByToSort(BaseTable.AddGroupByToSort(SelectedSortField, sSortCompleted), SelectedGroupField);
			SelectedSortField = BaseTable.AddGroupByToSort(SelectedSortField, SelectedGroupField);

			if (!this.UseSearchInQuery && this.CategoryFilterList != null && this.CategoryFilterList.Count > 0)
			{
				string sCategory = App.DB.Tasks.GetSelectCategoryFilter(Tasks.Fields.MULTICATEGORY, this.CategoryFilterList, out listArgsTemp, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
				if (!string.IsNullOrEmpty(sCategory) && listArgsTemp != null)
				{
					AddClause(ref sSelection, sCategory);
					listArgs.AddRange(listArgsTemp);
				}
			}

			if (App.CurrentApp.HidePrivateActive)
			{
				AddClause(ref sSelection, Tasks.Fields.PRIVATE + "=?");
				listArgs.Add("0");
			}

			DateTime dtCompletedSince = CompletedSince(Prefs.Tasks.ShowCompleted);
			if (dtCompletedSince == DateTime.MaxValue)
			{
				AddClause(ref sSelection, Tasks.Fields.COMPLETED + "=?");
				listArgs.Add("0");
			}
			else if (dtCompletedSince != DateTime.MinValue)
			{
				AddClause(ref sSelection, Tasks.Fields.COMPLETED + "=? OR " + Tasks.Fields.COMPLETED_DATE + ">=?");
				listArgs.Add("0");
				listArgs.Add(BaseTable.ToDateTime(dtCompletedSince, true).ToString());
			}

			// Open tasks show when due in the active window, past due within the past-due window,
			// or without a due date; task dates are untimed (noon UTC of their day).
			DateTime dtToday = Tasks.ToUntimed(DateTime.Today);
			string sOpen = Tasks.Fields.COMPLETED + "<>? OR " + Tasks.Fields.DUE_TIME + ">=?";
			listArgs.Add("0");
			listArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());
			int iActiveDays = ShowActiveDays(Prefs.Tasks.ShowActive);
			if (iActiveDays >= 0)
			{
				sOpen = Tasks.Fields.COMPLETED + "<>? OR (" + Tasks.Fields.DUE_TIME + ">=? AND " + Tasks.Fields.DUE_TIME + "<=?)";
				listArgs.Add(BaseTable.ToDateTime(dtToday.AddDays(iActiveDays), true).ToString());
			}
			int iPastDueDays = ShowPastDueDays(Prefs.Tasks.ShowPastDue);
			if (iPastDueDays != 0)
			{
				sOpen += " OR (" + Tasks.Fields.DUE_TIME + ">=? AND " + Tasks.Fields.DUE_TIME + "<?)";
				listArgs.Add(iPastDueDays < 0 ? "1" : BaseTable.ToDateTime(dtToday.AddDays(-iPastDueDays), true).ToString());
				listArgs.Add(BaseTable.ToDateTime(dtToday, true).ToString());
			}
			if (Prefs.Tasks.ShowNoDueDate)
			{
				sOpen += " OR " + Tasks.Fields.DUE_TIME + "=?";
				listArgs.Add("0");
			}
			AddClause(ref sSelection, sOpen);

			if (!string.IsNullOrEmpty(this.SearchText) && this.SearchText.Length > 1)
			{
				string[] arrCategories = (Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;
				string sSearch = Tasks.BuildSearchSelection(Prefs.Tasks.SearchField, this.SearchText, out listArgsTemp, arrCategories);
				if (!string.IsNullOrEmpty(sSearch))
				{
					AddClause(ref sSelection, sSearch);
					listArgs.AddRange(listArgsTemp);
					iLimit = Constants.DB.SEARCH_LIMIT_DEFAULT;
				}
			}

			AddSortFieldToFieldList(listFields, this.SortDataField);

			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
				Database.Users.AddUserFilterToQuery(this.UserFilterIds, Tasks.Fields.USERID, Tasks.Fields.MULTIUSERID, Tasks.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);

			return App.DB.Tasks.GetRecords(listFields.ToArray(), string.IsNullOrEmpty(sSelection) ? null : sSelection, listArgs.ToArray(), sSortOrder, null, iLimit, 0);
		}

		protected override string GetRecordDisplayString(long lID)
		{
			using (DataTable dtbl = App.DB.Tasks.GetRecord(lID, new string[] { Tasks.Fields.SUBJECT }))
			{
				if (dtbl != null && dtbl.Rows.Count > 0)
					return dtbl.Rows[0][Tasks.Fields.SUBJECT] as string ?? "";
			}
			return "";
		}
		#endregion

		#region Base Methods
		protected override void AddTopBarOptions(TopBarHelper topBarHelper)
		{
			base.AddTopBarOptions(topBarHelper);
			if (IsPicker)
				return;
			topBarHelper.AddShowActive(DashboardPages.TodayListPage.GetShowTasksActiveOptions(), (long)Prefs.Tasks.ShowActive, Prefs.Tasks.ShowNoDueDate, (BitmapImage)FindResource("ImageShowActive"));
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_PAST_DUE, DashboardPages.TodayListPage.GetShowTasksPastDueOptions(), (long)Prefs.Tasks.ShowPastDue, (BitmapImage)FindResource("ImageShowPastDue"));
			topBarHelper.AddShowCompleted(DashboardPages.TodayListPage.GetShowCompletedOptions(), (long)Prefs.Tasks.ShowCompleted, Prefs.Tasks.ShowCompletedAtBottom, (BitmapImage)FindResource("ImageShowCompleted"));
			if (!IsUserReadOnly)
				topBarHelper.Add(TopBarHelper.TOPBAR_ID_ROLLOVER_TASKS);
		}

		protected override void OnTopBarOption(TopBarOption item)
		{
			base.OnTopBarOption(item);
			if (item != null && item.ID == TopBarHelper.TOPBAR_ID_ROLLOVER_TASKS)
			{
				// As the today list rolls them over: overdue tasks, and calls when the events
				// preference says so.
				App.DB.RolloverTasks(Database.Database.RolloverType.All, Prefs.Tasks.ClearAlarmOnRollover);
				if (Prefs.Events.RolloverCalls)
					App.DB.RolloverCalls(Prefs.Tasks.ClearAlarmOnRollover, Prefs.Events.RolloverCalls, Prefs.Tasks.RolloverCalls);
				RefreshList();
			}
		}

		protected override void OnTopBarOptionChanged(TopBarComboOption item)
		{
			base.OnTopBarOptionChanged(item);
			if (item == null || item.SelectedOption == null)
				return;
			switch (item.ID)
			{
				case TopBarHelper.TOPBAR_ID_SHOW_ACTIVE:
					if (item.SelectedID == TopBarHelper.TOPBAR_COMBO_ID_NO_DUE_DATE)
						Prefs.Tasks.ShowNoDueDate = item.SelectedOption.IsChecked;
					else
						Prefs.Tasks.ShowActive = (TasksPrefs.ShowActiveOption)item.SelectedID;
					break;
				case TopBarHelper.TOPBAR_ID_SHOW_PAST_DUE:
					Prefs.Tasks.ShowPastDue = (TasksPrefs.ShowPastDueOption)item.SelectedID;
					break;
				case TopBarHelper.TOPBAR_ID_SHOW_COMPLETED:
					if (item.SelectedID == TopBarHelper.TOPBAR_COMBO_ID_COMPLETED_AT_BOTTOM)
						Prefs.Tasks.ShowCompletedAtBottom = item.SelectedOption.IsChecked;
					else
						Prefs.Tasks.ShowCompleted = (TasksPrefs.ShowCompletedOption)item.SelectedID;
					break;
				default:
					return;
			}
			RefreshList();
		}

		protected override void OnLoaded()
		{
			this.SelectedSortByID = (int)Prefs.Tasks.SortBy;
			this.SelectedGroupByID = (int)Prefs.Tasks.GroupBy;
			this.SelectedSortDirection = BasePrefs.ToSortDirection(Prefs.Tasks.SortDirection);
			this.CategoryFilterList = CategoryFilterPrefToList(Prefs.Tasks.CategoryFilter);
			if (!string.IsNullOrWhiteSpace(Prefs.Tasks.UserFilter))
				this._UserFilterIds = Prefs.Tasks.UserFilter;

			base.OnLoaded();
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
			Log.d(TAG, "OnDeleteRecord(" + lID + ")");
			App.DB.Tasks.DeleteRecord(lID);
			Prefs.Tasks.ListLastRecordID = 0;
			RefreshList();
			OnRecordDeleted(BaseTable.RecordType.Task, lID);
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
			App.DB.BeginTransaction();
			foreach (long lID in listIds)
			{
				App.DB.Tasks.DeleteRecord(lID);
				OnRecordDeleted(BaseTable.RecordType.Task, lID);
			}
			App.DB.CommitTransaction();
		}

		protected override void UpdateCategory(long lRecordID, string sCategoryList)
		{
			base.UpdateCategory(lRecordID, sCategoryList);
			if (lRecordID == 0)
				return;
			bool bIsPrivate = IsCategoryPrivate(BaseTable.ToList(GetCategories(lRecordID), Constants.DB.MULTICATEGORY_SEPERATOR), BaseTable.ToList(sCategoryList, Constants.DB.MULTICATEGORY_SEPERATOR));
			Dictionary<string, object> values = new Dictionary<string, object>();
			values[Tasks.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
			values[Tasks.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
			values[Tasks.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
			if (bIsPrivate)
			{
				values[Tasks.Fields.PRIVATE] = 1L;
				if (ViewPage != null)
					ViewPage.DBMonitorRefreshNextImmediately = true;
			}
			App.DB.Tasks.UpdateRecord(lRecordID, values);
			OnRecordChanged(BaseTable.RecordType.Task, lRecordID);
		}

		protected override string GetCategories(long lRecordID)
		{
			using (DataTable dtbl = App.DB.Tasks.GetRecord(lRecordID, new string[] { Tasks.Fields.MULTICATEGORY }))
			{
				if (dtbl != null && dtbl.Rows.Count > 0)
					return dtbl.Rows[0][Tasks.Fields.MULTICATEGORY] as string;
			}
			return null;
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
			App.Prefs.Tasks.LastListView = BasePrefs.LastListViewOption.Grid;
			base.OnGridListSwap(bAllowGridListSwapOnSizeChange);
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			return App.GetString("DeleteConfirmationTask", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			return App.GetString("DeleteConfirmationTaskMultiple", listIDs.Count.ToString());
		}

		protected override void OnCategoryFilterListChanged()
		{
			base.OnCategoryFilterListChanged();
			Prefs.Tasks.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
		}

		protected override List<GroupByOption> GetGroupByOptions()
		{
			List<GroupByOption> listResult = base.GetGroupByOptions() ?? new List<GroupByOption>();
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.None, App.GetString("None")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.Category, App.GetString("Category")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.Priority, App.GetString("Priority")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.Status, App.GetString("Status")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.DueDate, App.GetString("DueDate")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.StartDate, App.GetString("StartDate")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.Location, App.GetString("Location")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.Contacts, App.GetString("Contacts")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.Project, App.GetString("Project")));
			listResult.Add(new GroupByOption((int)TasksPrefs.GroupByOption.GTDStatus, App.GetString("GTDStatus")));
			return listResult;
		}

		public override List<SortByOption> GetSortByOptions()
		{
			List<SortByOption> listResult = base.GetSortByOptions() ?? new List<SortByOption>();
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.Subject, App.GetString("Subject")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.Priority, App.GetString("Priority")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.Status, App.GetString("Status")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.DueDate, App.GetString("DueDate")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.StartDate, App.GetString("StartDate")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.AlarmDate, App.GetString("AlarmDate")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.PercentComplete, App.GetString("PercentComplete")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.Category, App.GetString("Category")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.Project, App.GetString("Project")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.MostRecent, App.GetString("MostRecent")));
			listResult.Add(new SortByOption((int)TasksPrefs.SortByOption.CreateDate, App.GetString("CreateDate")));
			return listResult;
		}

		protected override void OnSelectedSortByIDChanged()
		{
			base.OnSelectedSortByIDChanged();
			Prefs.Tasks.SortBy = (TasksPrefs.SortByOption)SelectedSortByID;
		}

		protected override void OnSelectedSortDirectionChanged()
		{
			base.OnSelectedSortDirectionChanged();
			Prefs.Tasks.SortDirection = BasePrefs.ToSortDirection(SelectedSortDirection);
		}

		protected override void OnSelectedGroupByIDChanged()
		{
			base.OnSelectedGroupByIDChanged();
			Prefs.Tasks.GroupBy = (TasksPrefs.GroupByOption)SelectedGroupByID;
		}

		public override void SaveListPageInfo()
		{
			base.SaveListPageInfo();
			if (!this.IsPicker && !this.IsFloating && string.IsNullOrEmpty(this.SearchText))
				Prefs.Tasks.ListLastRecordID = this.SelectedRecordID;
		}

		protected override void OnRecordsLoaded()
		{
			base.OnRecordsLoaded();
			if (Prefs.Tasks.ListLastRecordID != 0 && !this.IsPicker && ListControl.SelectedItem == null && !this.IsFloating && string.IsNullOrEmpty(this.SearchText) && !this.IsMiniMode)
			{
				ListControl.SelectedValue = Prefs.Tasks.ListLastRecordID;
				ScrollToSelectedIndex();
			}
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();
			Prefs.Tasks.UserFilter = UserFilterIds;
		}

		protected override PageParameters GetAddRecordParameters()
		{
			PageParameters ppResult = base.GetAddRecordParameters() ?? new PageParameters();
			if (this.CategoryFilterList != null && CategoryFilterList.Count > 0 && string.IsNullOrEmpty(Prefs.Tasks.DefaultCategory))
			{
				List<string> listCategoryFilters = new List<string>(CategoryFilterList);
				listCategoryFilters.Remove(Constants.DB.CATEGORY_NO_FILTER);
				ppResult[QuaviRex.Constants.IntentKeys.PARAMETER_CATEGORIES] = BaseTable.NormalizeList(listCategoryFilters);
			}
			return ppResult;
		}

		protected override void OnCopyRecord(long lID)
		{
			base.OnCopyRecord(lID);
			string s = CopyRecord.TaskToString(lID);
			if (!string.IsNullOrWhiteSpace(s))
				ClipboardHelper.SetText(s);
		}

		protected override void OnCopyRecords(List<long> listIds)
		{
			base.OnCopyRecords(listIds);
			List<string> listText = new List<string>();
			foreach (long lID in listIds)
				listText.Add(CopyRecord.TaskToString(lID));
			string sText = string.Join("\r\n\r\n", listText);
			if (!string.IsNullOrWhiteSpace(sText))
				ClipboardHelper.SetText(sText);
		}

		protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
		{
			base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
			this.DBMonitorRefreshNextImmediately = true;
			int iRecordsRestored = App.DB.Tasks.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
			DialogPrompt.Show(App.GetString("RestoredXRecords", iRecordsRestored.ToString()), DialogPrompt.PromptType.OK);
		}

		protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
		{
			if (listOwnerIds.Count == 0)
				return;
			base.SetOwnersForRecord(lID, listOwnerIds);
			List<MultiUserOwnerInfo> ownerInfos = new List<MultiUserOwnerInfo>();
			foreach (long lUserID in listOwnerIds)
				ownerInfos.Add(new MultiUserOwnerInfo() { UserID = lUserID, Notify = false });
			Dictionary<string, object> values = new Dictionary<string, object>();
			values[Tasks.Fields.USERID] = listOwnerIds[0];
			values[Tasks.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(ownerInfos);
			values[Tasks.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow);
			App.DB.Tasks.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.Task, lID);
		}
		#endregion
	}
}
