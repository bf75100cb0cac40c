/*
 * A dashboard list page, built on BaseListPage, lists users for a focus window of one day or one
 * week and lets the user move or resize that window. FocusStartDate and FocusEndDate are
 * recomputed on load, on go-to-date and on switching the days shown. LoadRecords passes that
 * window to UserInfoData.FillUsers, together with UserInfoIDToRecords: a dictionary of DataTables
 * keyed by long when the show-data preference is on, and null when it is off. That dictionary is
 * then pushed into the converter resource and into report parameters. Grouping is reset to the
 * date field before loads and reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;

using System.Data;
using QuaviRex.Helpers;

using Microsoft.Win32;
using QuaviRex.Converters;

namespace QuaviRex.Pages.DashboardPages
{
	public partial class UserInfoListPage : BaseListPage
	{
		private const string TAG = "UserInfoListPage";
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DashboardPages/UserInfoListPage.xaml", UriKind.Relative);

		protected override Uri SelfUri
		{
			get { return (NAVIGATE_URI); }
		}

		protected override System.Windows.Controls.ListView ListControl
		{
			get { return (this.ListViewRecords); }
		}

		protected override System.Windows.Controls.Frame ViewFrameControl
		{
			get { return (this.RecordContentFrame); }
		}

		protected override System.Windows.Controls.Frame ViewFrameControlList
		{
			get { return (null); }
		}

		protected override TopBarControl TopBarControl
		{
			get { return (this.TopBarOptionControl); }
		}

		protected override System.Windows.Controls.GridSplitter GridSplitterControl
		{
			get { return (this.GridSplitterListRecord); }
		}

		protected override Uri NavigationUriDataGridPage
		{
			get { return (null); }
		}

		protected override Uri ViewPageUri
		{
			get { return (null); }
		}

		protected override Uri EditPageUri
		{
			get { return (null); }
		}

		protected override Uri MiniListPageUri
		{
			get { return (null); }
		}

		protected override string IDField
		{
			get { return ("_id"); }
		}

		protected override string UserField
		{
			get { return (PARAMETER_USER_ID); }
		}

		protected override string MultiUserField
		{
			get { return (PARAMETER_MULTIUSER_ID); }
		}
		
		protected override string CategoryField
		{
			get { return ("multiCategory"); }
		}

		protected override string MultiCategoryField
		{
			get { return ("multiCategory"); }
		}

		protected override string PageDisplayName
		{
			get { return (App.GetString("UserInfo")); }
		}

		protected override QuaviRex.Controls.ExpandShrinkControl ExpandShrinkControl
		{
			get { return (this.ExpandShrinkButtons); }
		}

		protected override Grid GridNoRecordsControl
		{
			get { return (this.GridNoRecords); }
		}

		protected override SearchListControl SearchControl
		{
			get { return (this.SearchListControl); }
		}

		protected override CategoryFilterButton CategoryFilterButton
		{
			get { return (this.CategoryFilterButtonControl); }
		}

		protected override Button ButtonPrivateViewControl
		{
			get { return (null); }
		}

		protected override Grid GridPrivateViewControl
		{
			get { return (null); }
		}

		protected override GridSplitter GridSplitterRightSideControl
		{
			get { return (null); }
		}

		protected override bool LaunchListInSearchMode
		{
			get
			{
				return (Prefs.Contacts.LaunchListInSearchMode);
			}
		}

		/// <summary>
		/// True only for group-by IDs 2, 3, 6, 7 and 8; every other ID gives false.
		/// </summary>
		protected override bool UseCRLFPropertyGroupDescription
		{
			get
			{
				bool bResult = false;

				switch (SelectedGroupByID)
				{
					case 2:
					case 3:
					case 6:
					case 7:
					case 8:
						bResult = true;
						break;
				}
				return (bResult);
			}
		}

		protected override bool QueryFilterSupported
		{
			get
			{
				return (true);
			}
		}

		/// <summary>
		/// The window runs from noon of its first day up to, but not including, midnight after its
		/// last day; LastFocusStartDate keeps the start last reached through go-to-date.
		/// </summary>
		protected DateTime FocusStartDate = DateTime.Now;
		protected DateTime FocusEndDate = DateTime.Now;
		protected DateTime LastFocusStartDate = DateTime.Now;
		private long LastListViewContextMenuRecordID { get; set; }

		protected override bool OpenViewOnSelection
		{
			get
			{
				// Selection opens the view if either the task or the event preference asks for it.
				return(Prefs.Tasks.OpenViewOnSelection || Prefs.Events.OpenViewOnSelection);
			}
		}
		
		protected int DaysShown
		{
			get
			{
				// This page only ever writes 1 or 7 here; the Calculate methods treat zero or
				// negative values as 1.
				return((int)Prefs.Dashboard.UserPanelDaysShown);
			}
		}

		public UserInfoListPage()
		{
			this.InitializeComponent();

			this.AddDBTableMonitor("calendar");

			PageRecordType = BaseTable.RecordType.User;			
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// The fields start as DateTime.Now, so the first window is today, or the week that
			// contains today.
			FocusStartDate = CalculateFocusStartDate(FocusStartDate);
			FocusEndDate = CalculateFocusEndDate(FocusStartDate);
		}

		protected Dictionary<long, DataTable> UserInfoIDToRecords;
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			// The dictionary is rebuilt on every load, so details from an earlier window are not
			// carried over.
			if (Prefs.Dashboard.UserPanelShowData)
			{
				UserInfoIDToRecords = new Dictionary<long, DataTable>();
			}
			else
			{
				UserInfoIDToRecords = null;
			}

			DataTable dt = UserInfoData.CreateUsersTable();
			UserInfoData.FillUsers(dt, FocusStartDate, FocusEndDate, UserInfoIDToRecords);

			// This runs after filling, so the converter receives the new dictionary and the
			// selector the current detail flag.
			UpdateUserInfoIDToRecordsConverter();
			UpdateSelector();
			VerifyGroupBy();

			return (dt);
		}
		
		public override DataTable LoadRecordsForReport(DialogReportOptions.DialogReportOptionsResult options)
		{
			if (options != null)
			{
				// Both report dates are cut to midnight, and the end is moved to the next midnight
				// so the chosen end day is included: start and end both on the 5th give the 5th
				// 00:00 up to the 6th 00:00. The page's own focus window is overwritten as well.
				FocusStartDate = new DateTime(options.StartDate.Year, options.StartDate.Month, options.StartDate.Day, 0, 0, 0, 0, DateTimeKind.Local);
				FocusEndDate = new DateTime(options.EndDate.Year, options.EndDate.Month, options.EndDate.Day, 0, 0, 0, 0, DateTimeKind.Local).AddDays(1);
				VerifyGroupBy();
			}

			Log.d(TAG, "LoadRecordsForReport() Converter: " + SelectedGroupConverter);
			return (base.LoadRecordsForReport(options));
		}

		protected override string GetRecordDisplayString(long lID)
		{
			return ("");
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_MouseDoubleClick(sender, e);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}

		protected override void AddTopBarOptions(TopBarHelper topBarHelper)
		{
			base.AddTopBarOptions(topBarHelper);

			// The base options are removed, so the bar shows only the four added below.
			topBarHelper.Clear();

			topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT, 0);
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_GO_TO_DATE, 0);
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_DATA, 0);
			topBarHelper.Add(TopBarHelper.TOPBAR_ID_DAYS_SHOWN_DAY_OR_WEEK, 0);

			TopBarToggleButtonOption item = null;

			item = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_DATA) as TopBarToggleButtonOption;
			if (item != null)
			{
				// On these toggles 1 means show data or one day, and 2 means hide data or a week.
				item.SelectedValue = Prefs.Dashboard.UserPanelShowData ? 1 : 2;
			}

			item = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_DAYS_SHOWN_DAY_OR_WEEK) as TopBarToggleButtonOption;
			if (item != null)
			{
				// Any stored value other than 1 is shown as the week setting.
				item.SelectedValue = Prefs.Dashboard.UserPanelDaysShown == 1 ? 1 : 2;
			}
		}

		protected override void OnTopBarOption(TopBarOption item)
		{
			base.OnTopBarOption(item);

			switch(item.ID)
			{
				case TopBarHelper.TOPBAR_ID_GO_TO_DATE:
					OnGoToDate();
					break;
				case TopBarHelper.TOPBAR_ID_SHOW_DATA:
					// The cast expects these two IDs to arrive as TopBarToggleButtonOption.
					OnShowData((int)(item as TopBarToggleButtonOption).SelectedValue);
					break;
				case TopBarHelper.TOPBAR_ID_DAYS_SHOWN_DAY_OR_WEEK:
					OnChangeDaysShown((int)(item as TopBarToggleButtonOption).SelectedValue);
					break;
			}
		}

		private void OnGoToDate()
		{
			Log.d(TAG, "OnGoToDate()");

			DialogDatePicker dialog = new DialogDatePicker();
			if (this.ParentWindow != null)
			{
				dialog.Owner = this.ParentWindow;
			}
			dialog.ShowTasksAsDots = this.Prefs.Tasks.ShowDots;
			dialog.ShowDialog();
			// The window moves only when the dialog reports a date was chosen.
			if (dialog.Result)
			{
				GoToDate(dialog.Date);
			}
		}

		private void GoToDate(DateTime dtDate)
		{
			Log.d(TAG, "GoToDate(" + dtDate.ToString() + ")");

			// The picked date is set to noon before alignment, and LastFocusStartDate stores the
			// aligned start.
			FocusStartDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 12, 0, 0, 0, DateTimeKind.Local);
			FocusStartDate = CalculateFocusStartDate(FocusStartDate);
			FocusEndDate = CalculateFocusEndDate(FocusStartDate);
			LastFocusStartDate = FocusStartDate;
			RefreshList();
		}

		/// <summary>
		/// In one-day mode this returns noon of the same day. Any other count steps back one day at
		/// a time, at most six steps, to the preferred first day of the week. For example, a
		/// Wednesday with Monday as the first day becomes Monday at noon.
		/// </summary>
		private DateTime CalculateFocusStartDate(DateTime dtFocusStartDate)
		{
			int iDays = this.DaysShown;
			if (iDays <= 0)
			{
				iDays = 1;
			}

			if (iDays == 1)
			{
				return (new DateTime(dtFocusStartDate.Year, dtFocusStartDate.Month, dtFocusStartDate.Day, 12, 0, 0, 0, DateTimeKind.Local));
			}
			else
			{
				while (dtFocusStartDate.DayOfWeek != Prefs.Events.FirstDayOfWeek)
				{
					dtFocusStartDate = dtFocusStartDate.AddDays(-1);
				}
			}

			return (new DateTime(dtFocusStartDate.Year, dtFocusStartDate.Month, dtFocusStartDate.Day, 12, 0, 0, 0, DateTimeKind.Local));
		}

		/// <summary>
		/// The end is start plus the days shown, cut to midnight, so it is exclusive. Monday noon
		/// plus 7 gives the following Monday at 00:00, and Tuesday noon plus 1 gives Wednesday at
		/// 00:00.
		/// </summary>
		private DateTime CalculateFocusEndDate(DateTime dtFocusStartStart)
		{
			int iDays = this.DaysShown;
			if (iDays <= 0)
			{
				iDays = 1;
			}

			DateTime dtFocusEnd = dtFocusStartStart.AddDays(iDays);
			dtFocusEnd = new DateTime(dtFocusEnd.Year, dtFocusEnd.Month, dtFocusEnd.Day, 0, 0, 0, DateTimeKind.Local);
			return(dtFocusEnd);
		}

		private void VerifyGroupBy()
		{
			// FindResource throws if the key cannot be found.
			SelectedGroupConverter = (IValueConverter)this.FindResource("DateOnlyConverterGroupHeaderLocal");
			SelectedGroupField = PARAMETER_DATE;
		}

		protected override DialogReportOptions.DialogReportOptionsParameters ReportDialogParameters
		{
			get
			{
				DialogReportOptions.DialogReportOptionsParameters parameters = base.ReportDialogParameters;

				parameters.ShowDateRangePicker = true;
				parameters.StartDate = FocusStartDate;
				// The stored end is exclusive, so the dialog shows the day before it. A
				// Monday-to-Monday week shows Sunday as its end, and the end is never set before
				// the start.
				parameters.EndDate = FocusEndDate.AddDays(-1);
				if (parameters.EndDate < parameters.StartDate)
				{
					parameters.EndDate = parameters.StartDate;
				}
				parameters.RangeType = DialogReportOptions.DateRangeType.Daily;

				return(parameters);
			}
		}

		protected override void OnReport()
		{
			VerifyGroupBy();

			base.OnReport();
		}

		protected override void UpdateConverters()
		{
			base.UpdateConverters();
			UpdateUserInfoIDToRecordsConverter();
		}

		private void UpdateUserInfoIDToRecordsConverter()
		{
			// TryFindResource returns null when the key is absent, and the update is then skipped.
			UserInfoIDToRecordsConverter converter = (UserInfoIDToRecordsConverter)this.TryFindResource("UserInfoIDToRecordsConverter");
			if (converter != null)
			{
				converter.IDToRecords = UserInfoIDToRecords;
			}
		}

		private void UpdateSelector()
		{
			UserInfoDataTemplateSelector selector = (UserInfoDataTemplateSelector)this.TryFindResource("UserInfoDataTemplateSelector");
			if (selector == null)
			{
				selector = (UserInfoDataTemplateSelector)this.TryFindResource("ListTemplateSelector");
			}
			if (selector != null)
			{
				selector.IncludeDetails = Prefs.Dashboard.UserPanelShowData;
			}
		}

		private void OnShowData(int iSelection)
		{
			switch (iSelection)
			{
				case 1:
					Prefs.Dashboard.UserPanelShowData = true;
					break;
				case 2:
					Prefs.Dashboard.UserPanelShowData = false;
					break;
			}
			// The preference is written before the refresh, and LoadRecords and UpdateSelector
			// read it. Any value other than 1 or 2 leaves the preference as it was but still
			// refreshes.
			RefreshList();
		}

		private void OnChangeDaysShown(int iSelection)
		{
			bool bWasOneDay = false;
			// True when the page is in week mode and the last go-to-date start lies inside the
			// current week. Switching to one day then returns to that date instead of the week's
			// first day. Example: go to Thursday in day mode, switch to week (Monday noon to the
			// next Monday 00:00), then switch back, and the window becomes Thursday noon to Friday
			// 00:00.
			if (this.DaysShown == 7 && FocusStartDate <= LastFocusStartDate && FocusEndDate >= LastFocusStartDate)
			{
				bWasOneDay = true;
			}

			switch (iSelection)
			{
				case 1:
					Prefs.Dashboard.UserPanelDaysShown = 1;
					break;
				case 2:
					Prefs.Dashboard.UserPanelDaysShown = 7;
					break;
			}

			FocusStartDate = CalculateFocusStartDate(FocusStartDate);
			FocusEndDate = CalculateFocusEndDate(FocusStartDate);
			if (this.DaysShown == 1)
			{
				if (bWasOneDay)
				{
					FocusStartDate = CalculateFocusStartDate(LastFocusStartDate);
					FocusEndDate = CalculateFocusEndDate(LastFocusStartDate);
				}
			}

			RefreshList();
		}

		protected override void OnReportParameters(ReportHelper.ReportParameters reportParameters)
		{
			base.OnReportParameters(reportParameters);
			if (reportParameters != null)
			{
				// This is null when the show-data preference is off.
				reportParameters.Misc1 = UserInfoIDToRecords;
				reportParameters.Misc1Action = ReportHelper.ReportParameters.MiscAction.UserInfoIDToRecords;
			}
		}
	}
}
