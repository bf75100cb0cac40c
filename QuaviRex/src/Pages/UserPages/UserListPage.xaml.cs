/*
 * Lists users for BaseListPage and also serves as a picker dialog through ShowPickerDialog. Most
 * of the base page's optional panes and filters are turned off by returning null. LoadRecords puts
 * a synthetic Unassigned row with id 0 above the real users. IDs passed in as ambiguous show a
 * third checkbox state held by the "CheckBoxAmbiguousConverter", and the selection-change
 * overrides keep AmbiguousRecordIDs and that converter in step. When the dialog is accepted,
 * ShowPickerDialog turns the page's plain and ambiguous selections into normalized lists, or into
 * "*" when every row is plainly selected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviRex.Helpers;
using QuaviRex.Dialogs;
using QuaviRex.Controls;
using QuaviRex.Database;


namespace QuaviRex.Pages.UserPages
{
	public partial class UserListPage : BaseListPage
	{
		private const String TAG = "UserListPage";
		
		public static readonly Uri NAVIGATE_URI = new Uri("/Pages/UserPages/UserListPage.xaml", UriKind.Relative);
		protected override Uri SelfUri { get { return NAVIGATE_URI; } }
		
		protected override ListView ListControl { get { return this.ListViewRecords; } }
		protected override Frame ViewFrameControl { get { return null; } }
		protected override Frame ViewFrameControlList { get { return null; } }
		protected override TopBarControl TopBarControl { get { return null; } }
		protected override GridSplitter GridSplitterControl { get { return null; } }

		protected override Uri NavigationUriDataGridPage { get { return null; } }

		protected override Uri ViewPageUri { get { return null; } }
		protected override Uri EditPageUri { get { return null; } }
		protected override Uri MiniListPageUri { get { return null; } }

		// Used to construct the Where clause.
		protected override String IDField { get { return "_id"; } }
		protected override String UserField { get { return null; } }
		protected override String MultiUserField { get { return null; } }
		protected override String CategoryField { get { return null; } }
		protected override String MultiCategoryField { get { return null; } }
		protected override String PageDisplayName { get { return App.GetString("Users"); } }
		protected override ExpandShrinkControl ExpandShrinkControl { get { return null; } }
		protected override Grid GridNoRecordsControl { get { return null; } }
        protected override SearchListControl SearchControl { get { return this.SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return null; } }

        // Private and Right Grid Controls
        protected override Button ButtonPrivateViewControl { get { return null; } }
        protected override Grid GridPrivateViewControl { get { return null; } }
        protected override GridSplitter GridSplitterRightSideControl { get { return null; } }

		public UserListPage()
		{
			InitializeComponent();
		}
		
		protected override DataTable LoadRecords(Boolean bAllFields=false)
		{
			DataTable table;
			int nTest = 1;			
			
			table = App.DB.Users.GetRecords();

			// Because nTest is 1, the Unassigned row is always added. Its name goes in the same
			// BaseListPage.PARAMETER_NAME column as the real users, and id 0 stands for no user.
			if (nTest != 0)
			{
				DataRow row = table.NewRow();
				row[BaseListPage.PARAMETER_NAME] = App.GetString("Unassigned");
				row["_id"] = (long)0;
				table.Rows.InsertAt(row, 0);
			}

			return table;
		}

		protected override void OnDeleteRecord(long lID)
		{
			base.OnDeleteRecord(lID);
		}

		protected override void OnDeleteRecords(List<long> listIds)
		{
			base.OnDeleteRecords(listIds);
		}
		
		/// <summary>
		/// Returns null when the lookup yields no row.
		/// </summary>
		protected override String GetRecordDisplayString(long lID)
		{
			String sName = null;
			using (DataTable table = App.DB.Users.GetRecord(lID))
			{
				if ((table != null) && (table.Rows.Count > 0))
					sName = table.Rows[0][BaseListPage.PARAMETER_NAME] as String;
			}
			return sName;
		}

		protected override void UpdateConverters()
		{
			base.UpdateConverters();

			// The ambiguous IDs arrive as one ';'-separated string, so "3;7" becomes [3, 7]. These
			// IDs seed the converter that draws those rows' checkboxes in the ambiguous state.
			List<long> listIDs = BaseTable.ToList<long>(Parameters.GetString(BaseListPage.PARAMETER_AMBIGUOUS_IDS, null), ';');
			UpdateCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", listIDs);
		}

		protected override void OnSelectedRecordIDAdded(long lID)
		{
			base.OnSelectedRecordIDAdded(lID);

			// The converter is consulted only once the records are loaded. A null answer means it
			// has no entry for this ID, so AmbiguousRecordIDs is left alone; otherwise the set
			// follows the converter's flag.
			if (IsRecordsLoaded)
			{
				bool? bAmbiguous = IsCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", lID);
				if (bAmbiguous != null)
				{
					if (bAmbiguous.GetValueOrDefault())
						this.AmbiguousRecordIDs.Add(lID);
					else
						this.AmbiguousRecordIDs.Remove(lID);
				}
			}
		}

		protected override void OnSelectedRecordIDRemoved(long lID)
		{
			base.OnSelectedRecordIDRemoved(lID);
			if (IsRecordsLoaded)
			{
				// Deselecting a row known to the converter inverts its flag. A row that was
				// ambiguous loses the flag and is selected again, so it ends up plainly selected.
				// A plainly selected row gets the flag and stays deselected, so
				// OnSelectedRecordIDAdded finds it flagged the next time it is selected.
				bool? bAmbiguous = IsCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", lID);
				if (bAmbiguous != null)
				{
					this.AmbiguousRecordIDs.Remove(lID);
					UpdateCheckBoxAmbiguousConverter("CheckBoxAmbiguousConverter", lID, !bAmbiguous.GetValueOrDefault());
					if (bAmbiguous.GetValueOrDefault())
					{
						List<long> ids = new List<long>();
						ids.Add(lID);
						List<DataRowView> views = GetListItems(ids);
						if ((views != null) && (views.Count > 0))
							this.ListControl.SelectedItems.Add(views[0]);
					}
				}
			}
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
		/// An overload with no ambiguous input, whose ambiguous output is discarded.
		/// </summary>
		public static bool ShowPickerDialog(Window owner, String sExistingSelectedIds, out String sSelectedIds,
			Nullable<Boolean> bPickerMultiSelected)
		{
			String sAmbiguousSelectedIds;
			return UserListPage.ShowPickerDialog(owner, sExistingSelectedIds, out sSelectedIds,
				bPickerMultiSelected, null, out sAmbiguousSelectedIds);
		}
		public static bool ShowPickerDialog(Window owner, String sExistingSelectedIds, out String sSelectedIds,
			Nullable<Boolean> bPickerMultiSelected, String sAmbiguousExistingIds, out String sAmbiguousSelectedIds)
		{
			sSelectedIds = "";
			sAmbiguousSelectedIds = "";
			bool bShowOK = false;
			PageParameters parameters = new PageParameters();

			parameters.Add(BaseListPage.PARAMETER_PICKER, (long)1);
			// A null bPickerMultiSelected falls back to the contacts picker preference. The flag
			// is passed as 1 or 0.
			if (bPickerMultiSelected == null)
				parameters.Add(BaseListPage.PARAMETER_PICKER_MULTIPLE, (App.Prefs.Contacts.PickerMultiSelect ? (long)1 : (long)0));
			else
				parameters.Add(BaseListPage.PARAMETER_PICKER_MULTIPLE, (bPickerMultiSelected.GetValueOrDefault() ? (long)1 : (long)0));

			// An empty selected string or a blank ambiguous string is not passed to the page at
			// all.
			if (!String.IsNullOrEmpty(sExistingSelectedIds))
				parameters.Add(BaseListPage.PARAMETER_SELECTED_IDS, sExistingSelectedIds);
			if (!String.IsNullOrWhiteSpace(sAmbiguousExistingIds))
				parameters.Add(BaseListPage.PARAMETER_AMBIGUOUS_IDS, sAmbiguousExistingIds);

			DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("Users"), parameters,
				SizeToContent.Manual, BaseListPage.GetFloatDefaultSizeStatic(),
				"UsersPicker");
			if (owner != null)
				dialog.Owner = owner;
			dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
			dialog.CenterWindowIfNearEdge = true;
			dialog.CloseOnEscape = true;
			dialog.ShowDialog();
			// On cancel, the caller's existing selection is echoed back, the ambiguous output
			// stays empty and the method returns false.
			if (dialog.Result)
			{
				bShowOK = true;
				UserListPage page = dialog.PageDialog as UserListPage;
				List<long> ids = new List<long>();
				List<long> ids_ambg = new List<long>();				
				if (page != null)
				{
					ids.AddRange(page.SelectedRecordIDs);
					ids_ambg.AddRange(page.AmbiguousRecordIDs);
					// Ambiguous IDs are removed from the plain list, so each ID appears in only
					// one of the two results.
					foreach (long lID in ids_ambg)						
						ids.Remove(lID);
				}
				
				// If the user accepts with nothing chosen, the method still returns true, with
				// both strings empty.
				if ((page != null) && ((ids.Count > 0) || (ids_ambg.Count > 0)))
				{
					long lCnt = App.DB.Users.GetRecordCount();
					long lSelCnt = ids.Count;
					// The list holds one row more than the Users table, namely the Unassigned row.
					// So with 3 users there are 4 rows, and selecting all 4 plainly returns "*".
					// Ambiguous rows are not counted toward this.
					if (lCnt + 1 == lSelCnt)
						sSelectedIds = "*";
					else
						sSelectedIds = BaseTable.NormalizeList(ids);
					if (ids_ambg.Count > 0)
						sAmbiguousSelectedIds = BaseTable.NormalizeList(ids_ambg);
				}
			}
			else
				sSelectedIds = sExistingSelectedIds;
			return bShowOK;
		}
	}
}
