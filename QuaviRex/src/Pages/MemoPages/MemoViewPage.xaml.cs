/*
 * Shows one memo record, reading it from App.DB.Memos on a background task and applying the result
 * on the UI scheduler. Edits to category, note and notification state go back through
 * App.DB.Memos.UpdateRecord, each followed by OnRecordChanged. Most behaviour lives in
 * BaseViewPage; the overridden properties hand it this page's XAML controls, field names and
 * edit-page URI. Static helpers wrap the page in a DialogWindow and check whether a memo is
 * already open in one. Scrolling down can lift the length limit on the displayed note.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages.ContactPages;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaviRex.Converters;
using System.Windows.Data;
using static QuaviRex.Database.BaseTable;

namespace QuaviRex.Pages.MemoPages
{
	/// <summary>
	/// Interaction logic for MemoViewPage.xaml
	/// </summary>
	public partial class MemoViewPage : BaseViewPage
	{
		private const string TAG = "MemoViewPage";

		/// <summary>
		/// Hides the base NAVIGATE_URI. SelfUri returns it, and CreateWindow uses it both as the
		/// hosted page and as the base of the window name.
		/// </summary>
		public static readonly new Uri NAVIGATE_URI = new Uri("/Pages/MemoPages/MemoViewPage.xaml", UriKind.Relative);

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Controls.TopBarControl TopBarControl
		{
			// This page supplies no top bar of its own; the note area's top bar comes from
			// TopBarNoteControl instead.
			get { return null; }
		}

		protected override string PageDisplayName
		{
			get { return App.GetString("DejaMemos"); }
		}

		protected override EditableTextBlock NoteFieldControl2
		{
			get { return EditableTextBlockNote; }
			
		}
		protected override IInputElement AlternateNoteArea { get { return ScrollViewerMain; } }

		protected override Uri EditPageUri
		{
			get { return MemoEditPage.NAVIGATE_URI; }
		}

		protected override SearchListControl SearchNoteControl
		{
			get { return SearchNoteControlXaml; }
		}
		protected override TopBarControl TopBarNoteControl
		{
			get { return TopBarNoteControlXaml; }
		}

		protected override string IDField
		{
			get { return "autoid"; }
		}

		/// <summary>
		/// The same column that UpdateCategory, UpdateRecord and ClearNotify stamp with the current
		/// time on every write.
		/// </summary>
		protected override string ModifiedField
		{
			get { return "modifiedHH"; }
		}

		protected override HtmlEditControls RichNoteFieldEditControl
		{
			get { return RichTextBoxEditControls; }
		}

		public override string RecordDisplayName
		{
			get
			{
				string sName = GetFieldString(PARAMETER_SUBJECT);

				// A null or whitespace-only subject becomes an empty string, so callers never
				// receive null.
				if (string.IsNullOrWhiteSpace(sName))
				{
					sName = "";
				}

				return sName;
			}
		}

		public MemoViewPage()
		{
			InitializeComponent();
			this.PageRecordType = BaseTable.RecordType.Memo;
			AddDBTableMonitor("memos");
		}

		protected override void LoadRecord()
		{
			base.LoadRecord();

			// Declared before the task starts so the continuation can close it. The continuation
			// runs on the UI scheduler, and this method is on the UI thread, so it cannot run
			// before the dialog below is assigned and its modal loop starts pumping.
			DialogDelayBox delay = null;

			Task.Run(() => App.DB.Memos.GetRecord(RecordID)).ContinueWith(T =>
			{
				try
				{
					// The record data and DataContext are replaced only when the fetched record
					// differs, which avoids rebinding on an unchanged reload.
					if (!IsRecordSame(T.Result))
					{
						//Update record data
						RecordTable = T.Result;
						this.DataContext = RecordsToItemsSource(RecordTable);
						ResetStringLimitConverter("StringLimitConverter");
					}
				}
				finally
				{
					// Runs even if T.Result rethrows a failure from GetRecord, so the modal delay
					// box is still closed.
					if (delay != null)
					{
						delay.Close();
					}
				}

				Log.d(TAG, "LoadRecord(" + GetField(PARAMETER_SUBJECT) + ") Category: [" + GetField("multiCategory") + "] [" + GetField("clxcategory") + "]");
				CheckAndRemoveDuplicateCategories(GetField("multiCategory") as string);
			}, TaskSchedulerUI);


			// ShowDialog blocks here until the continuation closes the box; no box is shown when
			// the memos are already decrypted.
			if (!App.DB.Memos.IsDecryptedForSingleRecord)
			{
				delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
				delay.ShowDialog();
			}
		}


		protected override void UpdateCategory(string sCategoryList)
		{
			var changes = new Dictionary<string, object>();
			// The whole normalized list goes into multiCategory, and its first entry alone goes
			// into clxcategory.
			changes["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
			changes["clxcategory"] = BaseTable.FirstInList(sCategoryList);
			changes["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

			App.DB.Memos.UpdateRecord(RecordID, changes);
			OnRecordChanged(RecordType.Memo, RecordID);
		}

		private void ButtonCategory_Click(object sender, RoutedEventArgs e)
		{
			ChangeCategory(GetFieldString(4));
		}

		private void LinkContactViewControl_LinkClicked(object source, LinkContactViewControl.LinkClickedArgs e)
		{
			ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
		}

		private void LinkContactViewControl_EmailContacts(object sender, EventArgs e)
		{
			List<string> emailUsers = GetEmailsFromContacts(GetFieldString(10), GetFieldString(11));
			SendEmailToLinkedContacts(emailUsers);
		}

		protected override void UpdateRecord(long lID, Dictionary<string, object> values)
		{
			// The base handling runs first; the modified stamp and the rebuilt note are then added
			// to the same dictionary before it is written.
			base.UpdateRecord(lID, values);
			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

			// The combined note is rebuilt from the fields of the loaded record, not from the
			// incoming values dictionary.
			if (values.ContainsKey("newnote") || values.ContainsKey(PARAMETER_SUBJECT))
			{
				values[PARAMETER_NOTE] = CreateNoteFromNewNote();
			}

			App.DB.Memos.UpdateRecord(lID, values);
			OnRecordChanged(RecordType.Memo, lID);
		}

		private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
		{
			AddDateTimeStamp(9, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
		}

		/// <summary>
		/// Create note by combining new note and reminder note
		/// </summary>
		private string CreateNoteFromNewNote()
		{
			// Example: new note "A" and reminder "B" give "A\r\nB". An empty new note with
			// reminder "B" gives "B", and both empty give "". The result is never null.
			string sTempNote = null;
			string sTempNewNote = GetFieldString(1);
			string sTempReminderNote = GetFieldString(9);

			if (!String.IsNullOrEmpty(sTempNewNote))
			{
				sTempNote = sTempNewNote;
			}
			else
			{
				sTempNote = "";
			}
			if (!String.IsNullOrEmpty(sTempReminderNote))
			{
				if (!String.IsNullOrEmpty(sTempNote))
				{
					sTempNote = sTempNote + "\r\n";
				}
				sTempNote = sTempNote + sTempReminderNote;
			}

			return sTempNote;
		}

		public static void ShowWindow(long lMemoID, Window parentWindow, PageParameters parametersExtra = null)
		{
			DialogWindow window = CreateWindow(lMemoID, parentWindow, parametersExtra);
			if (window != null)
			{
				// Without a parent the window is modeless and brought to the front. With a parent,
				// ShowDialog blocks until the window closes.
				if (parentWindow == null)
				{
					window.Show();
					window.Activate();
				}
				else
				{
					window.ShowDialog();
				}
			}
		}

		public static DialogWindow CreateWindow(long lMemoID, Window parentWindow, PageParameters parametersExtra = null)
		{
			PageParameters parameters = new PageParameters();
			parameters.Add(BaseViewPage.PARAMETER_ID, lMemoID);
			// Floating and dialog flags are passed as 1L; any extra parameters are appended after
			// these three.
			parameters.Add(BaseViewPage.PARAMETER_FLOATING, 1L);
			parameters.Add(BaseViewPage.PARAMETER_IS_DIALOG, 1L);
			if (parametersExtra != null)
			{
				parameters.Add(parametersExtra);
			}
			bool bShowInTaskbar = false;
			bool bIsNotify = false;
			// A PARAMETER_NOTIFY value above zero turns on notification mode. That mode puts the
			// window in the taskbar, appends the notification word to the title and shows an
			// OK/Cancel bottom bar instead of the edit option.
			if (parametersExtra != null)
			{
				if (parametersExtra.GetLong(BaseViewPage.PARAMETER_NOTIFY, 0) > 0)
				{
					bShowInTaskbar = true;
				}
				bIsNotify = parametersExtra.GetLong(BaseViewPage.PARAMETER_NOTIFY, 0) > 0;
			}

			// Every memo view dialog shares this window name, whichever memo it shows.
			var sWindowName = NAVIGATE_URI.ToString() + "_viewDialog";
			DialogWindow window = new DialogWindow(NAVIGATE_URI, App.GetString("DejaMemos"), parameters, SizeToContent.Manual, DefaultSize, sWindowName);
			if (parentWindow != null)
			{
				window.Owner = parentWindow;
			}
			window.CenterWindowIfNearEdge = true;
			window.TitleBarMiniMode = false;
			window.ShowTitleBar = true;
			window.HideTitleBarOnDeactivate = false;
			if (bShowInTaskbar)
			{
				window.ShowInTaskbar = true;
			}
			if (bIsNotify)
			{
				window.Title += " " + App.GetString("Notification");
			}
			if (bIsNotify)
			{
				window.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			}
			else
			{
				window.OKEditMode = DialogWindow.OKEditModeOption.Show;
			}

			// The closure captures the original parent and memo ID, so Edit opens that same memo's
			// edit page.
			window.EditClicked += (sender, e) =>
			{
				MemoEditPage.Show(parentWindow, lMemoID);
			};

			return window;
		}

		public static bool IsWindowVisible(long lID)
		{
			if (Application.Current.Windows == null)
			{
				return false;
			}
			bool bFound = false;
			// Scans every open window for a DialogWindow hosting a MemoViewPage whose ID parameter
			// matches. It keeps scanning after a match, and the result is true if any window
			// matched.
			foreach (var item in Application.Current.Windows)
			{
				var window = item as DialogWindow;
				if (window != null && window.PageDialog is MemoViewPage)
				{
					var page = window.PageDialog as QuaviRex.Pages.BaseViewPage;
					if (page.Parameters != null && page.Parameters.GetLong(BaseViewPage.PARAMETER_ID) == lID)
					{
						bFound = true;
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

			// bResult true records the notification as Cleared and false as Dismissed; the
			// multiple-owner preference is passed along to build the values.
			values = App.DB.Memos.GetClearNotifyValues(RecordID, App.CurrentUserID, bResult ? ClearNotifyType.Cleared : ClearNotifyType.Dismissed, Prefs.App.MultiUserMultipleOwners);

			values["modifiedHH"] = BaseTable.ToDateTime(DateTime.Now, true);
			App.DB.Memos.UpdateRecord(RecordID, values);
			OnRecordChanged(RecordType.Memo, RecordID);
		}

		protected override void CurrentApp_PingCompleted(object sender, EventArgs e)
		{
			base.CurrentApp_PingCompleted(sender, e);

			// Refreshes only when at least one memo changed within the last 60000 ms (one minute)
			// before the ping completed.
			if (App.DB.Memos.CountChanges(DateTime.Now.AddMilliseconds(-60000)) > 0)
			{
				Log.d(TAG, "Refreshing due to ping");
				this.Refresh();
			}
		}

		protected void ButtonChat_Click(object sender, RoutedEventArgs e)
		{
			StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
		}

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Acts only once the user has scrolled down. After the converter is disabled here,
			// later scroll events skip the rest of the check.
			if (e.VerticalOffset > 0)
			{
				StringLimitConverter stringLimitConverter = FindResource("StringLimitConverter") as StringLimitConverter;
				if (stringLimitConverter != null && stringLimitConverter.IsEnabled)
				{
					string sNewNote = GetFieldString("newnote");
					object resLimitLength = FindResource("StringLimitLength");
					int iLimitLength = resLimitLength != null ? (int)resLimitLength : 0;
					// Example: with a limit of 500 and an 800-character new note, the converter is
					// switched off. The binding is then cleared and set again so the TextView
					// re-evaluates and shows the full text.
					if (iLimitLength > 0 && sNewNote != null && sNewNote.Length > iLimitLength)
					{
						stringLimitConverter.IsEnabled = false;
						Binding binding = BindingOperations.GetBinding(EditableTextBlockNote, EditableTextBlock.TextViewProperty);
						BindingOperations.ClearBinding(EditableTextBlockNote, EditableTextBlock.TextViewProperty);
						BindingOperations.SetBinding(EditableTextBlockNote, EditableTextBlock.TextViewProperty, binding);
					}
				}
			}
		}
	}
}
