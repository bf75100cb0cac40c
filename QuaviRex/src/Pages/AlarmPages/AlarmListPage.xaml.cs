using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.TaskPages;

namespace QuaviRex.Pages.AlarmPages
{
	/// <summary>
	/// The alarms that are due (their time has come), shown in the alarm window. Each can be
	/// opened, snoozed or dismissed; the alarm helper refreshes the list when alarms come due.
	/// </summary>
	public partial class AlarmListPage : BaseListPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/AlarmPages/AlarmListPage.xaml", UriKind.Relative);
		private const string TAG = "AlarmListPage";

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return null; } }
		protected override Uri EditPageUri { get { return null; } }
		protected override Uri MiniListPageUri { get { return null; } }
		protected override Uri NavigationUriDataGridPage { get { return null; } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return null; } }
		protected override Grid GridNoRecordsControl { get { return GridNoRecords; } }
		protected override string PageDisplayName { get { return App.GetString("Alarms"); } }
		protected override TopBarControl TopBarControlPartial { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		protected override string IDField { get { return Alarms.Fields.ID; } }
		protected override string UserField { get { return Alarms.Fields.USERID; } }
		protected override string MultiUserField { get { return Alarms.Fields.MULTIUSERID; } }
		protected override string CategoryField { get { return null; } }
		protected override string MultiCategoryField { get { return Alarms.Fields.MULTICATEGORY; } }
		protected override Frame ViewFrameControl { get { return null; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return null; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return null; } }
		protected override SearchListControl SearchControl { get { return null; } }
		protected override CategoryFilterButton CategoryFilterButton { get { return null; } }
		protected override Button ButtonPrivateViewControl { get { return null; } }
		protected override Grid GridPrivateViewControl { get { return null; } }

		public AlarmListPage()
		{
			InitializeComponent();
			PageRecordType = BaseTable.RecordType.Unknown;
			AddDBTableMonitor(Alarms.TABLE_NAME);
			ButtonDismissAll.Content = App.GetString("DismissAll");
			ButtonDismiss.Content = App.GetString("Dismiss");
			ButtonSnooze.Content = App.GetString("Snooze");
			ButtonOpen.Content = App.GetString("Open");
		}

		/// <summary>The alarms whose time has passed, the current user's in a multi-user database.</summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			string sSelection = Alarms.Fields.ALARM_TIME + " < ?";
			List<string> listArgs = new List<string>() { BaseTable.ToDateTime(DateTime.UtcNow, true).ToString() };
			if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
				Database.Users.AddUserFilterToQuery("0;" + App.CurrentUserID, Alarms.Fields.USERID, Alarms.Fields.MULTIUSERID, Alarms.Fields.PRIVATE, App.CurrentUserID, Prefs.App.MultiUserMultipleOwners, ref sSelection, ref listArgs);
			return App.DB.Alarms.GetRecords(Alarms.Fields.ALL_FIELDS, sSelection, listArgs.ToArray(), Alarms.Fields.ALARM_TIME + " ASC");
		}

		protected override string GetRecordDisplayString(long lID)
		{
			DataRow row = GetRecordRowByID(lID);
			return row == null ? "" : (row[Alarms.Fields.NAME] as string ?? "");
		}

		private List<DataRow> SelectedRows
		{
			get
			{
				return ListViewRecords.SelectedItems.OfType<DataRowView>().Select(v => v.Row).ToList();
			}
		}

		private static void Info(DataRow row, out long lAlarmID, out long lID, out long lID2, out BaseTable.RecordType recordType)
		{
			lAlarmID = (long)row[Alarms.Fields.ID];
			lID = row[Alarms.Fields.PARENTID] is long ? (long)row[Alarms.Fields.PARENTID] : 0;
			lID2 = row[Alarms.Fields.PARENTID2] is long ? (long)row[Alarms.Fields.PARENTID2] : 0;
			recordType = row[Alarms.Fields.RECORD_TYPE] is long ? (BaseTable.RecordType)(long)row[Alarms.Fields.RECORD_TYPE] : BaseTable.RecordType.Unknown;
		}

		private void Dismiss(IEnumerable<DataRow> rows)
		{
			foreach (DataRow row in rows.ToList())
			{
				long lAlarmID, lID, lID2;
				BaseTable.RecordType recordType;
				Info(row, out lAlarmID, out lID, out lID2, out recordType);
				if (recordType == BaseTable.RecordType.Event)
					App.DB.DismissEventAlarm(lID, lID2, lAlarmID);
				else if (recordType == BaseTable.RecordType.Task)
					App.DB.DismissTaskAlarm(lID, lAlarmID);
				else
					App.DB.Alarms.DeleteRecord(lAlarmID);
			}
			RefreshList();
		}

		private void ButtonDismissAll_Click(object sender, RoutedEventArgs e)
		{
			if (RecordTable != null)
				Dismiss(RecordTable.Rows.Cast<DataRow>());
		}

		private void ButtonDismiss_Click(object sender, RoutedEventArgs e)
		{
			Dismiss(SelectedRows);
		}

		/// <summary>Moves the selected alarms on by the default snooze time.</summary>
		private void ButtonSnooze_Click(object sender, RoutedEventArgs e)
		{
			long lSnoozeTimeMS = App.Prefs.Alarms.SnoozeDefaultMS;
			DateTime dtSnooze = DateTime.Now.AddMilliseconds(lSnoozeTimeMS);
			foreach (DataRow row in SelectedRows)
			{
				long lAlarmID, lID, lID2;
				BaseTable.RecordType recordType;
				Info(row, out lAlarmID, out lID, out lID2, out recordType);
				if (recordType == BaseTable.RecordType.Event)
					App.DB.SnoozeEventAlarm(lID, lID2, lSnoozeTimeMS, lAlarmID);
				else if (recordType == BaseTable.RecordType.Task)
					App.DB.SnoozeTaskAlarm(lID, lSnoozeTimeMS, lAlarmID);
				else
					continue;
				App.CurrentApp.AlarmManager?.Add(dtSnooze, row[Alarms.Fields.NAME] as string);
			}
			RefreshList();
		}

		private void ButtonOpen_Click(object sender, RoutedEventArgs e)
		{
			foreach (DataRow row in SelectedRows)
				OpenRecord(row);
		}

		/// <summary>Opens the event or task of the alarm in its view window.</summary>
		private void OpenRecord(DataRow row)
		{
			long lAlarmID, lID, lID2;
			BaseTable.RecordType recordType;
			Info(row, out lAlarmID, out lID, out lID2, out recordType);
			PageParameters parameters = new PageParameters();
			parameters["alarmID"] = lAlarmID;
			if (recordType == BaseTable.RecordType.Event)
				EventViewPage.ShowWindow(lID, lID2, ParentWindow, parameters);
			else if (recordType == BaseTable.RecordType.Task)
				TaskViewPage.ShowWindow(lID, ParentWindow, parameters);
		}

		protected override void OnEditRecord(long lID, long lID2 = 0, PageParameters parametersExtra = null)
		{
			DataRow row = GetRecordRowByID(lID);
			if (row != null)
				OpenRecord(row);
		}

		protected override void OnDeleteRecord(long lID)
		{
			DataRow row = GetRecordRowByID(lID);
			if (row != null)
				Dismiss(new DataRow[] { row });
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			Dismiss(listIds.Select(GetRecordRowByID).Where(r => r != null));
		}

		private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			DataRow row = GetRowFromListItemControl((FrameworkElement)sender);
			if (row != null)
				OpenRecord(row);
		}

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
		}
	}
}
