/*
 * Shows one week of events as seven embedded event list pages, one per day, laid out in a 3x2 grid
 * whose last cell is split between Saturday and Sunday. LoadRecords runs a single query for the
 * whole week, and AddRecordsToPage copies each row into the day page whose ListDate matches the
 * row's displayDay. NavigateFrames fills empty frames with list pages and feeds pages that already
 * exist, while RefreshList and RefreshLists rebuild the data after the date, filter, sync or
 * database changes. CurrentDate is held on a Monday, and each frame shows the date CurrentDate
 * plus its position in Frames. In report mode, the page signals readiness only after every child
 * page reports that it is ready.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using QuaviRex.Database;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using static QuaviRex.Pages.BasePage;

namespace QuaviRex.Pages.EventPages
{
	public partial class EventWeekGridPage : BasePage
	{
		private const String TAG = "EventWeekGridPage";

		/// <summary>
		/// Backing field for CategoryFilterList, which is persisted to Prefs.Events.CategoryFilter
		/// whenever it changes.
		/// </summary>
		private List<String> _CategoryFilterList;

		public readonly static System.Uri NAVIGATE_URI = new System.Uri("/Pages/EventPages/EventWeekGridPage.xaml", System.UriKind.Relative);
		/// <summary>
		/// Defaults to DateTime.MinValue, which LoadRecords and OnLoaded treat as "no date set
		/// yet". Changes are routed through OnCurrentDateChanged, which snaps the value to a
		/// Monday.
		/// </summary>
		public readonly static DependencyProperty CurrentDateProperty = DependencyProperty.Register("CurrentDate", typeof(System.DateTime), typeof(EventWeekGridPage), new PropertyMetadata(DateTime.MinValue, OnCurrentDateChanged));

		protected override System.Uri SelfUri
		{
			get { return NAVIGATE_URI; }
		}

		protected override Controls.TopBarControl TopBarControlFull
		{
			get { return TopBarOptionControlFull; }
		}

		protected override Controls.TopBarControl TopBarControlPartial
		{
			get { return TopBarOptionControl; }
		}

		protected override String PageDisplayName
		{
			get { return App.GetString("DejaCalendar"); }
		}

		private DataTable RecordTable
		{ get; set; }

		public System.DateTime CurrentDate
		{
			get { return (DateTime)GetValue(CurrentDateProperty); }
			set { SetValue(CurrentDateProperty, value); }
		}

		public Thickness MarginPage
		{
			get
			{
				// In report mode, the page gets fixed print margins; otherwise it has no margin.
				if (IsReport)
				{
					return new Thickness(50, 30, 50, 30);
				}

				return new Thickness(0);
			}
		}

		/// <summary>
		/// Seven days, one per frame. Queries use DaysShown + 1 as their upper bound, so they reach
		/// eight days past CurrentDate.
		/// </summary>
		public int DaysShown { get; } = 7;

		public int RecordCount
		{
			get
			{
				if (RecordTable == null)
				{
					return 0;
				}

				return RecordTable.Rows.Count;
			}
		}

		public List<Frame> Frames
		{
			get
			{
				// The order of this list decides which day each frame shows: element i gets
				// CurrentDate plus i days in NavigateFrames and RefreshLists.
				List<Frame> frames = new List<Frame>();

				// Horizontal fills the 3x2 grid row by row (Mon Tue Wed / Thu Fri Sat+Sun). The
				// other mode fills it column by column (Mon Thu / Tue Fri / Wed Sat+Sun).
				if (Prefs.Events.WeekGridMode == QuaviRex.Prefs.EventsPrefs.WeekGridModeOption.Horizontal)
				{
					frames.Add(Frame00);
					frames.Add(Frame01);
					frames.Add(Frame02);
					frames.Add(Frame10);
					frames.Add(Frame11);
					frames.Add(Frame12_0);
					frames.Add(Frame12_1);
				}
				else
				{
					frames.Add(Frame00);
					frames.Add(Frame10);
					frames.Add(Frame01);
					frames.Add(Frame11);
					frames.Add(Frame02);
					frames.Add(Frame12_0);
					frames.Add(Frame12_1);
				}

				return frames;
			}
		}

		public List<BasePage> ListEventPages
		{
			get
			{
				// Only frames that already hold a page are included, so the count is below seven
				// until every frame has finished navigating.
				List<BasePage> pages = new List<BasePage>();

				foreach (Frame frame in Frames)
				{
					if (frame.Content != null && frame.Content is BasePage)
					{
						pages.Add(frame.Content as BasePage);
					}
				}

				return pages;
			}
		}

		protected bool UseSearchInQuery
		{
			// Search is active only at two or more characters, so a single typed character does
			// not filter.
			get { return (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1); }
		}

		public virtual Visibility CategoryFilterListVisibility
		{
			get
			{
				// When searching across all categories, the category filter is ignored by
				// LoadRecords, so the filter list is hidden too.
				if (UseSearchInQuery && Prefs.Categories.CategorySearch == QuaviRex.Prefs.CategoryPrefs.CategorySearchOption.AllCategories)
				{
					return Visibility.Collapsed;
				}

				if (CategoryFilterList != null && CategoryFilterList.Count > 0)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public string SearchText
		{
			get;
			set;
		}

		public List<String> CategoryFilterList
		{
			get { return _CategoryFilterList; }

			set
			{
				// List does not override Equals, so this compares references: a new list with the
				// same contents still counts as a change, is saved to preferences and raises the
				// notifications.
				if (!Object.Equals(_CategoryFilterList, value))
				{
					_CategoryFilterList = value;
					OnPropertyChanged("CategoryFilterList");
					OnPropertyChanged("CategoryFilterListVisibility");
					OnCategoryFilterListChanged();
				}
			}
		}

		public bool ShowCompleted
		{
			get
			{
				if (Prefs == null)
				{
					return false;
				}

				return Prefs.Events.ShowCompleted;
			}
			set
			{
				// Changing the preference alters the completed=? clause in LoadRecords, so the
				// lists are cleared and reloaded.
				if (Prefs != null && ShowCompleted != value)
				{
					Prefs.Events.ShowCompleted = value;
					RefreshList(true);
				}
			}
		}

		protected Controls.CategoryFilterButton CategoryFilterButton
		{
			get { return CategoryFilterButtonControl; }
		}

		protected override bool UseParentZoom
		{
			get { return (ParentBasePage != null); }
		}

		protected override Dialogs.DialogReportOptions.DialogReportOptionsParameters ReportDialogParameters
		{
			get
			{
				Dialogs.DialogReportOptions.DialogReportOptionsParameters parameters = base.ReportDialogParameters;

				DateTime dateStart = CurrentDate;
				parameters.ShowDateRangePicker = true;
				parameters.StartDate = dateStart;
				// The report range is seven days inclusive, e.g. from a Monday through the Sunday
				// six days later.
				parameters.EndDate = dateStart.AddDays(DaysShown - 1);
				parameters.RangeType = Dialogs.DialogReportOptions.DateRangeType.Weekly;
				parameters.DefaultOption = ReportHelper.ReportOption.EventWeekGridView;

				return parameters;
			}
		}

		public bool IsReportReadyAllPages
		{
			get
			{
				if (!IsReport)
				{
					return false;
				}

				bool ready = false;

				List<BasePage> pages = ListEventPages;

				// Ready only when every frame holds a page; a partly navigated grid never counts
				// as ready, even if the loaded pages are.
				if (pages != null && pages.Count > 0 && pages.Count == Frames.Count)
				{
					ready = true;

					foreach (BasePage page in pages)
					{
						if (!page.IsReportReady)
						{
							ready = false;
							break;
						}
					}
				}

				return ready;
			}
		}

		public EventWeekGridPage()
		{
			InitializeComponent();

			TopBarControlVisibility = System.Windows.Visibility.Collapsed;
			// These monitored tables are the names that MonitorForDBCallback checks for.
			AddDBTableMonitor("internal_events");
			AddDBTableMonitor("calendar");

			PageRecordType = BaseTable.RecordType.Event;
		}

		public override DataTable LoadRecordsForReport(Dialogs.DialogReportOptions.DialogReportOptionsResult options)
		{
			return LoadRecords(true);
		}

		/// <summary>
		/// Builds a parameterised selection by wrapping the clause so far in parentheses and
		/// appending each filter with AND, while adding its arguments in the same order as its
		/// placeholders. With a date and private events hidden, for example, the result is
		/// "((startUTC &gt;= ? AND startUTC &lt; ? OR endUTC &gt;= ? AND endUTC &lt; ?)) AND
		/// (internal_events.private=?)" with five arguments. bAllFields selects every column for
		/// reports; otherwise, only the columns the list pages and AddRecordsToPage read are
		/// fetched.
		/// </summary>
		protected DataTable LoadRecords(bool bAllFields = false)
		{
			String search = null;
			List<String> fields = new List<String>();
			String selection = "";
			List<String> selectionArgs = new List<String>();
			int limit = 0;
			int offset = 0;

			if (bAllFields)
			{
				fields.AddRange(InternalEvents.Fields.ALL_FIELDS);
			}
			else
			{

				// AddRecordsToPage reads _id, displayDay and internal_modifiedHH, and the drop
				// handler reads master_id, isAllDay and startUTC, so these must stay in the list.
				fields.Add("_id");
				fields.Add("master_id");
				fields.Add("clxcategory");
				fields.Add("multiCategory");
				fields.Add(PARAMETER_SUBJECT);
				fields.Add("startUTC");
				fields.Add("endUTC");
				fields.Add("emoji");
				fields.Add("location");
				fields.Add("displayDay");
				fields.Add("internal_recordType");
				fields.Add("private");
				fields.Add("isAllDay");
				fields.Add("colorInt");
				fields.Add("alarmInstance");
				fields.Add("multiContactNames");
				fields.Add("multiContactIds");
				fields.Add("completed");
				fields.Add("rrule");
				fields.Add(PARAMETER_USER_ID);
				fields.Add(PARAMETER_MULTIUSER_ID);
				fields.Add("internal_modifiedHH");
			}

			Boolean bSearch = (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1);

			string sortOrder = "startUTC ASC, subject ASC";

			// An event is included if it starts or ends inside the window from CurrentDate to
			// CurrentDate + 8 days, so events that only touch the week at one end are still
			// fetched.
			if (CurrentDate > DateTime.MinValue)
			{
				selection = "(startUTC >= ? AND startUTC < ?";
				selection += " OR endUTC >= ? AND endUTC < ?)";
				selectionArgs.Add(BaseTable.ToDateTime(CurrentDate, true).ToString());
				selectionArgs.Add(BaseTable.ToDateTime(CurrentDate.AddDays(DaysShown + 1), true).ToString());
				selectionArgs.Add(BaseTable.ToDateTime(CurrentDate, true).ToString());
				selectionArgs.Add(BaseTable.ToDateTime(CurrentDate.AddDays(DaysShown + 1), true).ToString());
			}

			// While search is active, the category filter is not added here; it may instead be
			// passed into the search selection below, depending on the CategorySearch preference.
			if (!UseSearchInQuery && CategoryFilterList != null && CategoryFilterList.Count > 0)
			{
				String selectionCategory = null;
				List<String> selectionArgsCategory = null;
				selectionCategory = App.DB.InternalEvents.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out selectionArgsCategory, Prefs.Categories.MultiCategoryMode == QuaviRex.Prefs.CategoryPrefs.MultiCategoryModeOption.And);

				if (!String.IsNullOrEmpty(selectionCategory) && selectionArgsCategory != null)
				{
					if (selection.Length > 0)
					{
						selection = "(" + selection + ") AND (";
					}
					else
					{
						selection += "(";
					}

					selection += selectionCategory + ")";
					selectionArgs.AddRange(selectionArgsCategory);
				}
			}

			if (App.CurrentApp.HidePrivateActive)
			{
				if (selection.Length > 0)
				{
					selection = "(" + selection + ") AND ";
				}

				selection += "(internal_events.private=?)";
				selectionArgs.Add("0");
			}

			if (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
			{
				String selectionSearch = null;
				List<String> selectionArgsSearch = null;
				String sortOrderSearch = null;

				// The selected categories go to the search only when CategorySearch is
				// SelectedCategory and a filter exists; otherwise, the search spans all
				// categories.
				String[] categoryFilter = (Prefs.Categories.CategorySearch == QuaviRex.Prefs.CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0) ? CategoryFilterList.ToArray() : null;

				selectionSearch = InternalEvents.BuildSearchSelection(Prefs.Events.SearchField, SearchText, out selectionArgsSearch, out sortOrderSearch, categoryFilter);

				if (!String.IsNullOrEmpty(selectionSearch))
				{
					if (selection != null && selection.Length > 0)
					{
						selection = "(" + selection + ") AND (";
					}
					else
					{
						selection = "(";
					}

					selection += selectionSearch + ")";
					selectionArgs.AddRange(selectionArgsSearch);

					if (!String.IsNullOrEmpty(sortOrderSearch))
					{
						// The search builder's sort text is collected into search, which is passed
						// to GetRecords separately from sortOrder.
						if (String.IsNullOrEmpty(search))
						{
							search = sortOrderSearch;

						}
						else
						{
							search = search + " " + sortOrderSearch;
						}
					}
				}
			}

			if (!ShowCompleted)
			{
				if (selection.Length > 0)
				{
					selection = "(" + selection + ") AND (";
				}
				else
				{
					selection = "(";
				}

				selection += "completed=?";
				selectionArgs.Add("0");

				selection += ")";
			}

			// An empty selection becomes null so GetRecords receives no WHERE text at all.
			if (String.IsNullOrEmpty(selection))
			{
				selection = null;
			}

			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
			{
				// The user filter changes selection and selectionArgs in place, after all other
				// clauses, so it can wrap the full expression.
				Database.Users.AddUserFilterToQuery(UserFilterIds, PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref selection, ref selectionArgs);
			}

			// Both limit and offset stay 0 here.
			return App.DB.InternalEvents.GetRecords(fields.ToArray(), selection, ((selectionArgs != null) ? selectionArgs.ToArray() : null), sortOrder, search, limit, offset);
		}

		public void NavigateFrames()
		{
			List<Frame> frames = Frames;

			DateTime curDate = CurrentDate;

			// Set as Report Ready, startes detecting of all pages are ready
			if (IsReport)
			{
				// The grid marks itself ready first, so IsReportReadyAllPages then depends only on
				// the child pages.
				IsReportReady = true;
			}

			foreach (Frame frame in frames)
			{
				if (frame != null)
				{
					// A frame with no content is navigated to a new EventListPage set up as a
					// compact day list for curDate; its records are added later, in
					// FrameEvents_LoadCompleted. A frame that already has a page is fed records
					// directly.
					if (frame.Content == null)
					{
						PageParameters parameters = new PageParameters();
						parameters.Add(PARAMETER_MINI_MODE, true);
						parameters.Add(PARAMETER_NO_VIEW_RECORD, true);
						parameters.Add(PARAMETER_SHOW_SIDE_PANE, false);
						parameters.Add(PARAMETER_SHOW_TOP_BAR, false);
						parameters.Add(PARAMETER_DATE, BaseTable.ToDateTime(curDate, true));
						parameters.Add(PARAMETER_DISABLE_SCROLL, true);
						parameters.Add(PARAMETER_EVENTLIST_ON_WEEKGRIDVIEW, true);
						parameters.Add(PARAMETER_NO_LIST_WIDTH_MIN, true);
						if (IsReport)
						{
							parameters.Add(PARAMETER_IS_REPORT, true);
							parameters.Add(PARAMETER_REPORT_SCALE, ReportScale);
						}
						// The handler is attached before Navigate so the load-completed event for
						// this navigation is not missed.
						frame.LoadCompleted += FrameEvents_LoadCompleted;
						frame.Navigate(EventListPage.NAVIGATE_URI, parameters);
					}
					else
					{
						EventListPage listPage = frame.Content as EventListPage;

						if (listPage != null)
						{
							AddRecordsToPage(listPage);
						}
					}

					// curDate advances only for non-null frames, keeping the day-to-frame mapping
					// aligned with Frames.
					curDate = curDate.AddDays(1);
				}
			}

			// If every page was already loaded and ready, readiness is signalled now; otherwise,
			// EventPage_OnReportReady signals it as each child finishes.
			if (IsReport && IsReportReadyAllPages)
			{
				// Wait until Layout before signaling ready for report
				NotifyReportReady();
			}
		}

		void FrameEvents_LoadCompleted(object sender, NavigationEventArgs e)
		{
			BaseListPage eventListPage = null;

			if (e.Content is BaseListPage)
			{
				eventListPage = e.Content as BaseListPage;
			}

			if (eventListPage != null)
			{
				// ExtraData carries the PageParameters passed to frame.Navigate in NavigateFrames.
				eventListPage.Parameters = (PageParameters)e.ExtraData;
				// Selection and added-record events are routed back to this grid so that only one
				// day list holds a selection and a new record triggers an immediate refresh.
				eventListPage.SelectionChanged += EventListPage_SelectionChanged;
				((EventListPage)(Object)eventListPage).AddedRecord += EventWeekGridPage_AddedRecord;
			}

			eventListPage.AllowDrop = true;
			eventListPage.Drop += EventPageList_Drop;

			// Add records
			AddRecordsToPage(eventListPage as EventListPage);

			// In report mode, each child reports readiness back to the grid and is refreshed right
			// away so it can become ready.
			if (IsReport)
			{
				eventListPage.OnReportReady += EventPage_OnReportReady;
				eventListPage.RefreshList();
			}
		}

		private void EventPageList_Drop(Object sender, DragEventArgs e)
		{
			// Only move drags are handled; the target list's ListDate becomes the event's new day.
			if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
			{
				DataRowView rowView = e.Data.GetData(typeof(DataRowView)) as DataRowView;

				if (rowView != null)
				{
					DataRow rowData = rowView.Row;

					if (rowData != null)
					{
						DateTime listDate = DateTime.MinValue;

						EventListPage list = null;

						list = sender as EventListPage;

						if (list != null)
						{
							// If the sender is not an EventListPage, listDate stays
							// DateTime.MinValue.
							listDate = list.ListDate;
						}

						long id = (long)rowData["_id"];
						long id_master = (long)rowData["master_id"];
						bool isAllDay = ((long)rowData["isAllDay"] == 1);
						DateTime previousStartTime = BaseTable.ToDateTime((long)rowData["startUTC"]);

						// All-day events are placed at 12:00 UTC on the target day. Timed events
						// keep their original time of day and Kind, so an event at 14:30 dropped
						// on another day still starts at 14:30.
						if (isAllDay)
						{
							listDate = new DateTime(listDate.Year, listDate.Month, listDate.Day, 12, 0, 0, 0, DateTimeKind.Utc);
						}
						else
						{
							listDate = new DateTime(listDate.Year, listDate.Month, listDate.Day, previousStartTime.Hour, previousStartTime.Minute, previousStartTime.Second, previousStartTime.Millisecond, previousStartTime.Kind);
						}

						// MoveEvent returns an id that UpdateAlarms takes alongside the master id;
						// the change is then announced and the lists are cleared and reloaded.
						long lMovedID = App.DB.MoveEvent(id_master, id, listDate, isAllDay, -1);
						App.DB.UpdateAlarms(BaseTable.RecordType.Event, id_master, lMovedID);
						OnRecordChanged(BaseTable.RecordType.Event, id_master);
						RefreshList(true);
					}
				}

				e.Effects = DragDropEffects.Move;
				e.Handled = true;
			}
		}

		private void EventListPage_MovedRecord(object sender, RoutedEventArgs e)
		{
			foreach (BasePage page in ListEventPages)
			{
				((TaskPages.TaskListPage)page).DBMonitorRefreshNextImmediately = true;
			}
		}

		void EventListPage_SelectionChanged(object source, BaseListPage.SelectionChangedArgs e)
		{
			// Deselection events with nothing selected are ignored, so clearing the other pages
			// does not cascade.
			if (e.SelectedIDs == null || e.SelectedIDs.Count == 0)
			{
				return;
			}

			BaseListPage curPage = source as BaseListPage;

			foreach (Frame frame in Frames)
			{
				if (frame != null && frame.Content != null && frame.Content is BaseListPage)
				{
					BaseListPage page = frame.Content as BaseListPage;
					// Every other day page is cleared, so only the page that raised the event
					// keeps its selection.
					if (page != curPage)
					{
						page.DeselectAll();
					}
				}
			}
		}

		protected override void OnLoaded()
		{
			// The order matters: the filter and date must be set before LoadRecords, and
			// RecordTable must be loaded before NavigateFrames feeds the existing pages.
			base.OnLoaded();

			CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");

			if (CurrentDate == DateTime.MinValue)
			{
				// With no date from parameters, the grid opens on the current week's Monday.
				CurrentDate = NormalizeDateToMonday(DateTime.Now);
			}

			RecordTable = LoadRecords();

			NavigateFrames();

			Prefs.Events.OnPreferenceChanged += Events_OnPreferenceChanged;
			Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;

			if (CategoryFilterButton != null)
			{
				CategoryFilterButton.Click += CategoryFilterButton_Click;
			}

			// A null property name refreshes every binding on the page, including the computed
			// visibility and margin properties.
			OnPropertyChanged(null);
		}

		public void OnLoadedReport()
		{
			OnLoaded();
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();

			// These detach exactly the handlers that OnLoaded attached, so a reloaded page does
			// not subscribe twice.
			Prefs.Events.OnPreferenceChanged -= Events_OnPreferenceChanged;
			Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;

			if (CategoryFilterButton != null)
			{
				CategoryFilterButton.Click -= CategoryFilterButton_Click;
			}
		}

		protected override void MonitorForDBCallback(System.Collections.Generic.List<string> listTables)
		{
			base.MonitorForDBCallback(listTables);

			if (listTables != null)
			{
				// A calendar change first rebuilds internal events for the shown range and then
				// refreshes without clearing; SkipNextRefresh is called before that rebuild.
				if (listTables.Contains("calendar"))
				{
					SkipNextRefresh();

					BuildInternalEvents(CurrentDate, CurrentDate.AddDays(DaysShown + 1), (bResult, bAdded) =>
					{
						RefreshList(false);
					});
				}
				else if (listTables.Contains("internal_events"))
				{
					RefreshList(false);
				}
			}
		}

		void EventWeekGridPage_AddedRecord(object sender, EventArgs e)
		{
			// The next database-monitor refresh runs immediately rather than being deferred.
			DBMonitorRefreshNextImmediately = true;
		}

		private static void OnCurrentDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EventWeekGridPage p = d as EventWeekGridPage;

			if (p != null)
			{
				p.OnCurrentDateChanged();
			}
		}

		/// <summary>
		/// Converts UTC input to local time, cuts it to local midnight, and steps back one day at a
		/// time to Monday. A Thursday moves back three days, a Sunday moves back six, and a Monday
		/// is returned as that day at 00:00.
		/// </summary>
		private System.DateTime NormalizeDateToMonday(DateTime dtDate)
		{
			DateTime dtCurDate = dtDate;

			if (dtCurDate.Kind == DateTimeKind.Utc)
			{
				dtCurDate = dtCurDate.ToLocalTime();
			}

			DateTime curDate = new DateTime(dtCurDate.Year, dtCurDate.Month, dtCurDate.Day, 0, 0, 0, 0, DateTimeKind.Local);

			while (curDate.DayOfWeek != DayOfWeek.Monday)
			{
				curDate = curDate.AddDays(-1);
			}

			return curDate;
		}

		private void OnCurrentDateChanged()
		{
			// Setting a non-Monday value re-enters this callback with the Monday, so the refresh
			// below runs once. If that Monday equals the old value, the dependency property raises
			// no change and nothing is refreshed.
			if (CurrentDate.DayOfWeek != DayOfWeek.Monday)
			{
				CurrentDate = NormalizeDateToMonday(CurrentDate);
			}
			else
			{
				RefreshList(true);

				// A parent day/week page is told about the new week so both views stay on the same
				// date.
				if (ParentBasePage is EventDayWeekPage)
				{
					((EventDayWeekPage)ParentBasePage).ChangeDate(CurrentDate);
				}
			}
		}

		protected void OnCategoryFilterListChanged()
		{
			Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList, "*", "-");
		}

		private void RefreshList(Boolean bClearAndReload)
		{
			// The frames have not been navigated yet, so there are no pages to fill; OnLoaded's
			// NavigateFrames loads them instead.
			if (Frame00.Content == null)
			{
				return;
			}

			// With bClearAndReload, every day page is emptied first, so the new data replaces the
			// old instead of being compared with it.
			if (bClearAndReload)
			{
				DateTime curDate = CurrentDate;

				List<BasePage> pages = ListEventPages;

				if (pages != null && pages.Count > 0)
				{
					foreach (BasePage page in pages)
					{
						EventListPage eventPage = page as EventListPage;
						if (eventPage != null)
						{
							eventPage.ClearRecords();
							curDate = curDate.AddDays(1);
						}
					}
				}
			}

			// The rebuild runs from DateTime.MinValue up to the end of the shown window; after it
			// finishes, the week is queried again and distributed to the pages.
			BuildInternalEvents(DateTime.MinValue, CurrentDate.AddDays(DaysShown + 1), (bResult, bAdded) =>
			{
				RecordTable = LoadRecords();
				RefreshLists();
			});
		}

		private void RefreshLists()
		{
			DateTime curDate = CurrentDate;

			foreach (BasePage page in ListEventPages)
			{
				EventListPage eventPage = page as EventListPage;

				if (eventPage != null)
				{
					// ListDate is assigned only when it differs, so the pages keep their dates
					// when the week is unchanged.
					if (!eventPage.ListDate.Equals(curDate))
					{
						eventPage.ListDate = curDate;
					}

					AddRecordsToPage(eventPage);

					eventPage.RefreshList();

					curDate = curDate.AddDays(1);
				}
			}
		}

		private void AddRecordsToPage(EventListPage page)
		{
			if (page == null)
			{
				return;
			}

			if (RecordTable == null)
			{
				return;
			}

			// The page's table must match RecordTable's columns before rows can be copied into it.
			page.VerifyTableStructure(RecordTable);

			Boolean bPersistCache = false;

			// If it's there's already elements in Records then figure out if the add is necessary
			if (page.RecordTable != null)
			{
				// Maps each displayed _id to its internal_modifiedHH stamp, so the new rows for
				// this day can be checked for edits.
				Dictionary<long, long> pageCache = new Dictionary<long, long>();

				foreach (DataRow rowItem in page.RecordTable.Rows)
				{
					long current__id = (long)rowItem["_id"];
					long internal_modifiedHH = (long)rowItem["internal_modifiedHH"];
					pageCache[current__id] = internal_modifiedHH;
				}

				long newFetchCount = 0;

				foreach (DataRow newRow in RecordTable.Rows)
				{
					DateTime newDate = BaseTable.ToDateTime((Int64)newRow["displayDay"]);
					newDate = newDate.ToLocalTime();

					if (newDate.IsDayMonthYearEqual(page.ListDate))
					{
						long new__id = (long)newRow["_id"];
						long internal_modifiedHH = (long)newRow["internal_modifiedHH"];
						newFetchCount++;

						long cached_internal_modifiedHH = 0;

						// An id missing from the page is compared against 0, so a new row with a
						// non-zero stamp forces a rebuild.
						if (pageCache.ContainsKey(new__id))
						{
							cached_internal_modifiedHH = pageCache[new__id];
						}

						if (cached_internal_modifiedHH != internal_modifiedHH)
						{
							bPersistCache = true;
							break;
						}
					}
				}

				// For example, the page shows 3 events, and the new data has 4 for that day with
				// unchanged stamps on the first 3: the stamp check passes, but the count mismatch
				// still forces a rebuild. A deleted event is caught the same way.
				if (!bPersistCache && (newFetchCount != page.RecordTable.Rows.Count))
				{
					// Count Mismatch so setting the records on page
					bPersistCache = true;
				}
			}

			if (bPersistCache)
			{
				// The rebuild is a full replacement: the page is emptied and every row whose local
				// displayDay falls on the page's ListDate is copied in.
				page.ClearRecords();

				foreach (DataRow row in RecordTable.Rows)
				{
					DateTime rowDate = BaseTable.ToDateTime((Int64)row["displayDay"]);
					rowDate = rowDate.ToLocalTime();
					if (rowDate.IsDayMonthYearEqual(page.ListDate))
					{
						page.AddCopyToTable(row);
					}
				}
			}
		}

		private void Events_OnPreferenceChanged(object source, Prefs.BasePrefs.PreferenceChangedArgs e)
		{
			if (e.Name.Equals("eventsCategoryFilter"))
			{
				// This keeps the list in step when the preference is changed from elsewhere.
				CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter, "*", "-");
			}
		}

		private void General_OnPreferenceChanged(object source, Prefs.BasePrefs.PreferenceChangedArgs e)
		{
			if (e.Name.Equals("usePhoneLocalTime"))
			{
				OnPhoneLocalTimeChanged();
			}
		}

		protected virtual void OnCategoryFilter()
		{
			Log.d(TAG, "OnCategoryFilter()");

			CategoryManager categoryManager = new CategoryManager();

			Boolean allowMultiple = Prefs.Categories.FilterMultiSelect;

			// When only one category can be picked, a "none" choice is offered as well.
			Boolean allowNone = !allowMultiple;

			Pages.CategoryPages.CategoryListPage.ShowCategoryPicker(ParentWindow, Utility.ListToString(CategoryFilterList, ";"), allowMultiple, allowMultiple, categoryManager, true, true, true, (result) =>
			{
				// A category result replaces the filter, with an empty string becoming null; a
				// filter result clears it. The lists are then cleared and reloaded either way.
				if (result.IsCategory)
				{
					CategoryFilterList = Utility.StringToList(!String.IsNullOrEmpty(result.CategoryList) ? result.CategoryList : null, ";");
				}
				else if (result.IsFilter)
				{
					CategoryFilterList = null;
				}

				RefreshList(true);
			}, false, null, allowNone, PageRecordType);

		}

		private void CategoryFilterButton_Click(object sender, RoutedEventArgs e)
		{
			OnCategoryFilter();
		}

		public void OnToday()
		{
			CurrentDate = NormalizeDateToMonday(DateTime.Now);
		}

		public override void UpdateTransformLayout()
		{
			base.UpdateTransformLayout();
		}

		private void OnPhoneLocalTimeChanged()
		{
			Log.d(TAG, "OnPhoneLocalTimeChanged()");

			// The local-time preference changes how dates map to days, so the next monitor refresh
			// runs immediately.
			DBMonitorRefreshNextImmediately = true;
		}

		protected override void OnSyncEnd()
		{
			base.OnSyncEnd();

			try
			{
				// A failed refresh after sync is logged rather than raised.
				RefreshList(false);
			}
			catch (Exception ex)
			{
				Log.e(TAG, "OnSyncEnd()", ex);
			}
		}

		protected override void OnUserFilterIdsChanged()
		{
			base.OnUserFilterIdsChanged();

			RefreshList(false);
		}

		protected override void LoadParameters()
		{
			base.LoadParameters();

			DateTime dt = DateTime.MinValue;

			if (Parameters != null)
			{
				// Sources are checked in priority order: an explicit start time (unless the page
				// is floating without close-on-add-edit), then a refresh request meaning "now",
				// then an outgoing focus date. Any of them is snapped to its Monday.
				if (Parameters.Parameters.ContainsKey(PARAMETER_STARTTIME) && (!IsFloating || IsCloseOnAddEdit))
				{
					dt = BaseTable.ToDateTime(Parameters.GetLong(PARAMETER_STARTTIME));
				}
				else if (Parameters.Parameters.ContainsKey(PARAMETER_REFRESH) && Parameters.GetLong(PARAMETER_REFRESH) == 1)
				{
					dt = DateTime.Now;
				}
				else if (Parameters.Contains(PARAMETER_OUTGOING_FOCUS_DATE))
				{
					dt = BaseTable.ToDateTime(Parameters.GetLong(PARAMETER_OUTGOING_FOCUS_DATE)).ToLocalTime();
				}
			}

			if (dt != DateTime.MinValue)
			{
				CurrentDate = NormalizeDateToMonday(dt);
			}
		}

		public Dialogs.DialogReportOptions.DialogReportOptionsParameters GetReportDialogParameters()
		{
			return ReportDialogParameters;
		}

		void EventPage_OnReportReady(object sender, EventArgs e)
		{
			// Each child's readiness re-checks the whole grid, so the last page to become ready
			// triggers the notification.
			if (IsReport && IsReportReadyAllPages)
			{
				// Wait until Layout before signaling ready for report
				NotifyReportReady();
			}
		}

		private void NotifyReportReady()
		{
			// Converters and layout are updated before raising the event, so the report captures
			// the final laid-out grid.
			UpdateConverters();
			UpdateLayout();

			RaiseOnReportReady();
		}

	}
}
