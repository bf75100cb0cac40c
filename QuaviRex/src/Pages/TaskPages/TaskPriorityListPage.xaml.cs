/*
 * A list page over the PriorityStrings table, where each row holds one user-defined priority name.
 * There are no view, edit or mini-list pages behind it. Adding and editing both go through a
 * single text-input dialog in AddOrEditRecord, which writes straight to App.DB.PriorityStrings and
 * refreshes the list. Deletes remove rows, report each id through OnRecordDeleted and then
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviRex.Database;

namespace QuaviRex.Pages.TaskPages
{
	/// <summary>
	/// Interaction logic for TaskPriorityListPage.xaml
	/// </summary>
	public partial class TaskPriorityListPage : BaseListPage
	{
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TaskPages/TaskPriorityListPage.xaml", UriKind.Relative);
		private const string TAG = "TaskPriorityListPage";

		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		protected override Uri ViewPageUri { get { return null; } }
		protected override Uri EditPageUri { get { return null; } }
		protected override Uri MiniListPageUri { get { return null; } }
		protected override Uri NavigationUriDataGridPage { get { return null; } }
		protected override Controls.ExpandShrinkControl ExpandShrinkControl { get { return null; } }
		protected override Grid GridNoRecordsControl { get { return null; } }

		protected override string PageDisplayName { get { return App.GetString("DejaTasks"); } }
		protected override Controls.TopBarControl TopBarControl { get { return TopBarOptionControl; } }
		protected override ListView ListControl { get { return ListViewRecords; } }
		protected override string IDField { get { return "_id"; } }
		protected override string UserField { get { return null; } }
		protected override string MultiUserField { get { return null; } }
		protected override string CategoryField { get { return null; } }
		protected override string MultiCategoryField { get { return null; } }
		protected override Frame ViewFrameControl { get { return null; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return null; } }
		protected override Controls.SearchListControl SearchControl { get { return SearchListControl; } }
		protected override Controls.CategoryFilterButton CategoryFilterButton { get { return null; } }
		protected override Button ButtonPrivateViewControl { get { return null; } }
		protected override Grid GridPrivateViewControl { get { return null; } }
		protected override GridSplitter GridSplitterRightSideControl { get { return null; } }

		public TaskPriorityListPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// bAllFields is ignored; every priority string is fetched, with PARAMETER_NAME passed as
		/// the third argument.
		/// </summary>
		protected override DataTable LoadRecords(bool bAllFields = false)
		{
			return App.DB.PriorityStrings.GetRecords(null, null, PARAMETER_NAME);
		}

		/// <summary>
		/// Returns column 1 of the first row of the record. Returns an empty string when the table
		/// is null or has no rows.
		/// </summary>
		protected override string GetRecordDisplayString(long lID)
		{
			string s = "";

			using (DataTable recordTable = App.DB.PriorityStrings.GetRecord(lID))
			{
				if (recordTable != null)
				{
					DataRow recordRow = (recordTable.Rows.Count > 0 ? recordTable.Rows[0] : null);
					if (recordRow != null)
						s = (string)recordRow[1];
				}
			}
			return s;
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
			Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");

			App.DB.PriorityStrings.DeleteRecord(lID);
			RefreshList();
			// Priority strings are reported to listeners with RecordType.Unknown.
			OnRecordDeleted(BaseTable.RecordType.Unknown, lID);
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
			Log.d(TAG, "OnDeleteRecords(" + listIds.Count.ToString() + " records)");

			// All deletions share one transaction. OnRecordDeleted fires for each id before the
			// commit. The list is refreshed once, after the commit, instead of once per row.
			App.DB.BeginTransaction();
			foreach (long ID in listIds)
			{
				App.DB.PriorityStrings.DeleteRecord(ID);
				OnRecordDeleted(BaseTable.RecordType.Unknown, ID);
			}
			App.DB.CommitTransaction();
			RefreshList();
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
			SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
		}

		protected override string GetDeleteConfirmationMessage(long lID)
		{
			// The single-delete prompt names the priority by its text, using
			// GetRecordDisplayString.
			return App.GetString("DeleteConfirmationPriority", GetRecordDisplayString(lID));
		}

		protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
		{
			// The multi-delete prompt shows only the number of selected ids.
			return App.GetString("DeleteConfirmationPriorityMultiple", listIDs.Count.ToString());
		}

		protected override Size GetEditDefaultSize()
		{
			return new Size(400, 0);
		}

		/// <summary>
		/// lID2 and parametersExtra are not used. The base call receives only the two ids.
		/// </summary>
		protected override void OnEditRecord(long lID, long lID2, PageParameters parametersExtra = null)
		{
			base.OnEditRecord(lID, lID2);
			AddOrEditRecord(lID);
		}

		protected override void OnAddRecord()
		{
			base.OnAddRecord();
			AddOrEditRecord();
		}

		/// <summary>
		/// The default lID of -1 means add, and any id of 0 or more means edit. For an edit, column
		/// 1 of the stored row becomes the dialog's starting text; it is null if the row is missing
		/// or the value is not a string.
		/// </summary>
		protected void AddOrEditRecord(long lID = -1)
		{
			string sData = null;
			if (lID >= 0)
			{
				using (DataTable recordTable = App.DB.PriorityStrings.GetRecord(lID))
				{
					DataRow recordRow = (recordTable.Rows.Count > 0 ? recordTable.Rows[0] : null);
					if (recordRow != null)
					{
						sData = recordRow[1] as string;
					}
				}
			}
			Dialogs.DialogTextInput.DialogTextInputResult result = Dialogs.DialogTextInput.Show(ParentWindow, App.GetString("Priority"), sData);

			// Nothing is written if the dialog returns null, is cancelled, or returns empty text,
			// so clearing the text never deletes or blanks a priority.
			if (result != null && result.Result && !string.IsNullOrEmpty(result.Data))
			{
				Dictionary<string, object> values = new Dictionary<string, object>();
				values[PARAMETER_NAME] = result.Data;

				// Example: adding "A1" stores {PARAMETER_NAME: "A1", createDate: UTC now}, and
				// AddRecord returns the new id, which replaces -1 in lID.
				if (lID < 0)
				{
					values["createDate"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
					lID = App.DB.PriorityStrings.AddRecord(values);
				}
				else
					App.DB.PriorityStrings.UpdateRecord(lID, values);

				// SelectIDOnRefresh is set before RefreshList so the refresh receives the added or
				// edited id.
				SelectIDOnRefresh = lID;
				RefreshList();
			}
		}
	}
}
