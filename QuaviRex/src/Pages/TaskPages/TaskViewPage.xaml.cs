/*
 * Shows one task record, either inside a frame or as a floating DialogWindow built by
 * CreateWindow. LoadRecord fetches the row on a background task and applies it on TaskSchedulerUI.
 * When the tasks table is not decrypted for single records, a modal delay box is shown until the
 * load finishes. Each user action writes straight to App.DB.Tasks, stamps modifiedHH and raises
 * OnRecordChanged; completion and priority changes then also refresh this page and ListPage. These
 * actions are completion, priority cycling, category change and note updates. Static helpers
 * create and show task dialogs and find an open one by task id.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Pages.HistoryPages;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.TaskPages
{
	/// <summary>
	/// Interaction logic for TaskViewPage.xaml
	/// </summary>
	public partial class TaskViewPage : BaseViewPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TaskPages/TaskViewPage.xaml", UriKind.Relative);
		private const string TAG = "TaskViewPage";

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }

		protected override TopBarControl TopBarControl { get { return null; } }
		protected override string PageDisplayName { get { return App.GetString("DejaTasks"); } }
		protected override TextBlock NoteFieldControl { get { return null; } }
		protected override EditableTextBlock NoteFieldControl2 { get { return EditableTextBlockNote; } }
		protected override Uri EditPageUri { get { return TaskEditPage.NAVIGATE_URI; } }
		protected override string IDField { get { return "autoid"; } }
		protected override string ModifiedField { get { return "modifiedHH"; } }
		protected override HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }

		/// <summary>
		/// Example: subject "Call" with a set startTimestamp gives "(" + MediumDate + ") Call". No
		/// subject and no date gives "".
		/// </summary>
		public override string RecordDisplayName
		{
			get
			{
				string sDisplayName = GetFieldString(PARAMETER_SUBJECT);
				DateTime date = BaseTable.ToDateTime(GetFieldLong("startTimestamp"));
				string sDate = (BaseTable.IsDateSet(date) ? DateTimeFormatter.MediumDate(date) : null);

				if (string.IsNullOrWhiteSpace(sDisplayName))
					sDisplayName = "";
				if (!string.IsNullOrWhiteSpace(sDate))
					sDisplayName = "(" + sDate + ") " + sDisplayName;

				return sDisplayName;
			}
		}

		/// <summary>
		/// Holds the priority before the last numeric step, for TaskListPage.GetNextPriority. A
		/// value of 0 means it has not been captured yet.
		/// </summary>
		protected long PriorityPrevious = 0;
		/// <summary>
		/// The load path sets this field directly, so loading a record never triggers OnCompleted.
		/// </summary>
		private bool _Completed = false;
		/// <summary>
		/// Filled from PriorityStrings.GetSortedPriorityList on the first alpha-style priority
		/// click. It is refetched only while it is null or empty.
		/// </summary>
		private List<string> ListPriorityFranklinCovey = new List<string>();

		public TaskViewPage()
		{
			InitializeComponent();
			UpdatePriorityConverter("PriorityConverter", false);
			PageRecordType = BaseTable.RecordType.Task;
			AddDBTableMonitor("tasks");
		}

		protected override void LoadRecord()
		{
			base.LoadRecord();
			DialogDelayBox delay = null;
			// The continuation is passed TaskSchedulerUI, and the delay box is created after the
			// task starts. delay is captured by the closure so the continuation can close the box
			// once the row is applied.
			Task<DataTable> task = System.Threading.Tasks.Task.Run<DataTable>(() =>
			{
				return App.DB.Tasks.GetRecord(RecordID);
			});
			task.ContinueWith((T) =>
			{
				try
				{
					// DataContext is rebuilt only when the fetched row differs from the current
					// one. The completion flag below is re-read on every load.
					if (!IsRecordSame(T.Result))
					{
						RecordTable = T.Result;
						DataContext = RecordsToItemsSource(RecordTable);
					}
					// Column 5 equal to 1 means completed; any other value reads as not completed.
					_Completed = (GetFieldLong(5) == 1);
					OnPropertyChanged(nameof(Completed));
				}
				finally
				{
					if (delay != null)
						delay.Close();
				}
			}, TaskSchedulerUI);

			if (!App.DB.Tasks.IsDecryptedForSingleRecord)
			{
				delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
				delay.ShowDialog();
			}
		}

		private void ButtonCategory_Click(object sender, RoutedEventArgs e)
		{
			ChangeCategory(GetFieldString(9));
		}

		/// <summary>
		/// Stores the normalized list in multiCategory and its first entry in clxcategory.
		/// </summary>
		protected override void UpdateCategory(string sCategoryList)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
			values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
			App.DB.Tasks.UpdateRecord(RecordID, values);
			OnRecordChanged(BaseTable.RecordType.Task, RecordID);
		}

		public bool Completed
		{
			get
			{
				return _Completed;
			}
			set
			{
				// Assigning the current value does nothing, so OnCompleted runs only on a real
				// change.
				if (_Completed != value)
				{
					_Completed = value;
					OnCompleted();
				}
			}
		}

		/// <summary>
		/// Read-only users: the setter has already stored the new value, so negating it restores
		/// the old one. The change notification makes bound controls show the restored state.
		/// </summary>
		private void OnCompleted()
		{
			if (IsUserReadOnly)
			{
				_Completed = !Completed;
				OnPropertyChanged(nameof(Completed));
				DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
				return;
			}

			// Clearing completion always writes. Setting it writes only if the completion-dialog
			// preference is off or ShowCompletionDialog returns true. Refresh and the list refresh
			// run either way.
			if (!Completed || !Prefs.Histories.UseCompletionDialog || HistoryEditMiniPage.ShowCompletionDialog(BaseTable.RecordType.Task, RecordID))
			{
				App.DB.CompleteTask(RecordID, Completed);
				OnRecordChanged(BaseTable.RecordType.Task, RecordID);
			}
			Refresh();
			ListPage?.RefreshList();
		}

		private void ButtonPriority_Click(object sender, RoutedEventArgs e)
		{
			if (IsUserReadOnly)
			{
				DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
				return;
			}

			// On the first click, the current priority (column 3) seeds PriorityPrevious.
			if (PriorityPrevious == 0)
				PriorityPrevious = GetFieldLong(3);

			if (App.Prefs.Tasks.PriorityStyle != TasksPrefs.PriorityStyleOption.Alpha)
			{
				// PriorityPrevious is updated to the current value before the new one is written.
				long next = TaskListPage.GetNextPriority(GetFieldLong(3), PriorityPrevious);
				PriorityPrevious = GetFieldLong(3);

				Dictionary<string, object> values = new Dictionary<string, object>();
				values["priority"] = next;
				values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
				App.DB.Tasks.UpdateRecord(RecordID, values);
				OnRecordChanged(BaseTable.RecordType.Task, RecordID);
			}
			else
			{
				if (ListPriorityFranklinCovey == null || ListPriorityFranklinCovey.Count == 0)
					ListPriorityFranklinCovey = App.DB.PriorityStrings.GetSortedPriorityList();

				if (ListPriorityFranklinCovey != null && ListPriorityFranklinCovey.Count > 0)
				{
					// Alpha style cycles through the sorted list, starting from the current
					// priorityString in column 12.
					string prioritySelected = GetFieldString(12);

					int nCurrentIndex = -1;
					if (!string.IsNullOrWhiteSpace(prioritySelected))
						nCurrentIndex = ListPriorityFranklinCovey.IndexOf(prioritySelected);

					// Examples with the list [A1, A2, B1]: "A2" (index 1) becomes B1, and "B1"
					// (index 2) wraps to A1. A blank value, or one not in the list, gives index -1
					// and so becomes A1. An empty list writes nothing.
					nCurrentIndex++;
					if (nCurrentIndex >= ListPriorityFranklinCovey.Count)
						nCurrentIndex = 0;

					Dictionary<string, object> values = new Dictionary<string, object>();
					values.Add("priorityString", ListPriorityFranklinCovey[nCurrentIndex]);
					values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
					App.DB.Tasks.UpdateRecord(RecordID, values);
					OnRecordChanged(BaseTable.RecordType.Task, RecordID);
				}
			}
			Refresh();
			ListPage?.RefreshList();
		}

		private void LinkContactViewControl_LinkClicked(object source, LinkContactViewControl.LinkClickedArgs e)
		{
			ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
		}

		private void LinkContactViewControl_EmailContacts(object sender, EventArgs e)
		{
			// Fields 15 and 16 hold the linked contacts whose email addresses are collected.
			List<string> listEmailsFrom = GetEmailsFromContacts(GetFieldString(15), GetFieldString(16));
			SendEmailToLinkedContacts(listEmailsFrom);
		}

		protected override void UpdateRecord(long lID, Dictionary<string, object> values)
		{
			base.UpdateRecord(lID, values);
			// modifiedHH is stamped into the caller's dictionary after the base call and before
			// the write.
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
			App.DB.Tasks.UpdateRecord(lID, values);
			OnRecordChanged(BaseTable.RecordType.Task, lID);
		}

		private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
		{
			AddDateTimeStamp(6, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
		}

		/// <summary>
		/// Without a parent the window opens modeless and is brought forward. With a parent,
		/// ShowDialog blocks until it closes.
		/// </summary>
		public static void ShowWindow(long lTaskID, Window parentWindow, PageParameters parametersExtra = null)
		{
			DialogWindow dialog = CreateWindow(lTaskID, parentWindow, parametersExtra);
			if (dialog != null)
			{
				if (parentWindow == null)
				{
					dialog.Show();
					dialog.Activate();
				}
				else
					dialog.ShowDialog();
			}
		}

		public static DialogWindow CreateWindow(long lTaskID, Window parentWindow, PageParameters parametersExtra = null)
		{
			PageParameters parameters = new PageParameters();
			parameters.Add(PARAMETER_ID, lTaskID);
			parameters.Add(PARAMETER_FLOATING, 1);
			parameters.Add(PARAMETER_IS_DIALOG, 1);
			if (parametersExtra != null)
				parameters.Add(parametersExtra);

			bool bIsNotification = false;
			bool bIsAlarmNotification = false;
			if (parametersExtra != null)
			{
				// Either an alarm id or a notify flag above 0 marks a notification, which puts the
				// window in the taskbar. Only a notify flag makes it an alarm notification.
				if (parametersExtra.GetLong(PARAMETER_ALARM_ID, 0) > 0 ||
					parametersExtra.GetLong(PARAMETER_NOTIFY, 0) > 0)
					bIsNotification = true;

				bIsAlarmNotification = (parametersExtra.GetLong(PARAMETER_NOTIFY, 0) > 0);
			}
			// All task view dialogs share one window placement name.
			string sWindowPlacementName = NAVIGATE_URI.ToString() + "_viewDialog";

			DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("DejaTasks"), parameters, SizeToContent.Manual, DefaultSize, sWindowPlacementName);
			if (parentWindow != null)
				dialog.Owner = parentWindow;
			dialog.CenterWindowIfNearEdge = true;
			dialog.TitleBarMiniMode = false;
			dialog.ShowTitleBar = true;
			dialog.HideTitleBarOnDeactivate = false;
			if (bIsNotification)
				dialog.ShowInTaskbar = true;
			if (bIsAlarmNotification)
				dialog.Title += " " + App.GetString("Notification");

			// An alarm notification gets an OK/Cancel bottom bar. Otherwise a due alarm adds
			// dismiss and snooze, and any other case gets the plain edit mode.
			if (bIsAlarmNotification)
				dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			else if (App.CurrentApp != null && App.CurrentApp.AlarmManager.IsAlarmDue(lTaskID, BaseTable.RecordType.Task))
				dialog.OKEditMode = DialogWindow.OKEditModeOption.ShowWithDismissSnooze;
			else
				dialog.OKEditMode = DialogWindow.OKEditModeOption.Show;
			dialog.EditClicked += (sender, e) =>
			{
				// The edit page opens with the parentWindow given to CreateWindow, not with this
				// dialog as parent.
				TaskEditPage.Show(parentWindow, lTaskID);
			};
			return dialog;
		}

		public static bool IsWindowVisible(long lID)
		{
			DialogWindow windowFound;
			return IsWindowVisible(lID, out windowFound);
		}

		/// <summary>
		/// Returns the first DialogWindow hosting a TaskViewPage whose PARAMETER_ID equals lID, and
		/// returns false with a null window when none matches.
		/// </summary>
		public static bool IsWindowVisible(long lID, out DialogWindow windowFound)
		{
			windowFound = null;

			if (Application.Current.Windows == null)
				return false;

			bool bFound = false;
			foreach (Window window in Application.Current.Windows)
			{
				DialogWindow dialog = window as DialogWindow;
				if (dialog != null && (dialog.PageDialog as TaskViewPage) != null)
				{
					BaseViewPage view = dialog.PageDialog as TaskViewPage;
					if (view.Parameters != null && view.Parameters.GetLong(PARAMETER_ID, 0) == lID)
					{
						bFound = true;
						windowFound = dialog;
						break;
					}
				}
			}
			return bFound;
		}

		protected override void ClearNotify(bool bResult)
		{
			base.ClearNotify(bResult);
			Log.d(TAG, "ClearNotify()");
			Dictionary<string, object> values = null;
			// A true bResult clears the notification as Completed, and false clears it as Cancel.
			values = App.DB.Tasks.GetClearNotifyValues(RecordID, App.CurrentUserID, (bResult ? BaseTable.ClearNotifyType.Completed : BaseTable.ClearNotifyType.Cancel), Prefs.App.MultiUserMultipleOwners);
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now, true);
			App.DB.Tasks.UpdateRecord(RecordID, values);
		}

		protected override void CurrentApp_PingCompleted(object sender, EventArgs e)
		{
			base.CurrentApp_PingCompleted(sender, e);
			// The page refreshes only if any task changed within the 60,000 ms (one minute) before
			// the ping.
			if (App.DB.Tasks.CountChanges(DateTime.Now.AddMilliseconds(-60000)) > 0)
			{
				Log.d(TAG, "Refreshing due to ping");
				Refresh();
			}
		}

		protected void ButtonChat_Click(object sender, RoutedEventArgs e)
		{
			StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
		}
	}
}
