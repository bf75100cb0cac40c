/*
 * Lists deal stages from the DealStages table in sort order, lets the user add, rename, reorder
 * and delete them, and doubles as a multi-select stage filter when opened as a picker. LoadRecords
 * appends three rows with negative IDs for the inactive, closed-won and closed-lost statuses, but
 * only in picker mode. AddOrEditRecord uses one text dialog for both name and sort order. When
 * adding, it revives a soft-deleted stage of the same name instead of inserting a second one. It
 * then writes the record and calls UpdateOrders. ShowPicker hosts this page in a DialogWindow and
 * reports the chosen IDs through a callback when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.DealPages {
    public partial class DealStageListPage : BaseListPage {
        /// <summary>
        /// Carries the picker outcome to the callback: SelectedStages is null when the dialog was
        /// cancelled, and empty when the selection covered every status option.
        /// </summary>
        public class DealStagePickerCallbackArgs {
            public bool Result;
            public List<long> SelectedStages;

            public DealStagePickerCallbackArgs(bool bResult, List<long> listSelectedStages) {
                this.Result = bResult;
                this.SelectedStages = listSelectedStages;
            }
        }

        /// <summary>
        /// Called from the picker window's Closed handler with the dialog result and the selected
        /// stage IDs.
        /// </summary>
        public delegate void DealStagePickerCallback(DealStageListPage.DealStagePickerCallbackArgs result);

        private const string TAG = "DealStageListPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DealPages/DealStageListPage.xaml", UriKind.Relative);
        /// <summary>
        /// These negative IDs are kept apart from stored stages, since AddOrEditRecord treats only
        /// IDs of zero or more as existing records.
        /// </summary>
        public const long STAGE_ID_INACTIVE = -1L;
        public const long STAGE_ID_CLOSED_WON = -2L;
        public const long STAGE_ID_CLOSED_LOST = -3L;
        protected override Uri SelfUri { get { return DealStageListPage.NAVIGATE_URI; } }
        /// <summary>
        /// Returning null for these URIs and controls marks features this page does not provide;
        /// adding and editing are done in place by AddOrEditRecord.
        /// </summary>
        protected override Uri ViewPageUri { get { return null; } }
        protected override Uri EditPageUri { get { return null; } }
        protected override Uri MiniListPageUri { get { return null; } }
        protected override Uri NavigationUriDataGridPage { get { return null; } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return null; } }
        protected override Grid GridNoRecordsControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("DejaDeals"); } }
        protected override TopBarControl TopBarControl { get { return this.TopBarOptionControl; } }
        protected override ListView ListControl { get { return this.ListViewRecords; } }
        protected override string IDField { get { return "_id"; } }
        protected override string UserField { get { return null; } }
        protected override string MultiUserField { get { return null; } }
        protected override string CategoryField { get { return null; } }
        protected override string MultiCategoryField { get { return null; } }
        protected override Frame ViewFrameControl { get { return null; } }
        protected override Frame ViewFrameControlList { get { return null; } }
        protected override GridSplitter GridSplitterControl { get { return null; } }
        protected override SearchListControl SearchControl { get { return this.SearchListControl; } }
        protected override CategoryFilterButton CategoryFilterButton { get { return null; } }
        protected override Button ButtonPrivateViewControl { get { return null; } }
        protected override Grid GridPrivateViewControl { get { return null; } }
        protected override GridSplitter GridSplitterRightSideControl { get { return null; } }
        /// <summary>
        /// The synthetic status rows are added only when the page runs as a picker.
        /// </summary>
        private bool IncludeSpecialStages {
            get {
                return IsPicker;
            }
        }

        public DealStageListPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Stored stages come first, ordered by sortorder, so in picker mode the three status rows
        /// appear after them; they are added to the returned table only and are not written to
        /// DealStages.
        /// </summary>
        protected override DataTable LoadRecords(bool bAllFields = false) {
            DataTable data = App.DB.DealStages.GetRecords(null, null, "sortorder");

            if(IncludeSpecialStages) {
                DataRow inactiveRow = data.Rows.Add();
                inactiveRow["_id"] = STAGE_ID_INACTIVE;
                inactiveRow[PARAMETER_NAME] = App.GetString("DealStatusInactive");

                DataRow closedWonRow = data.Rows.Add();
                closedWonRow["_id"] = STAGE_ID_CLOSED_WON;
                closedWonRow[PARAMETER_NAME] = App.GetString("DealStatusClosedWon");

                DataRow closedLostRow = data.Rows.Add();
                closedLostRow["_id"] = STAGE_ID_CLOSED_LOST;
                closedLostRow[PARAMETER_NAME] = App.GetString("DealStatusClosedLost");
            }
            return data;
        }

        /// <summary>
        /// Takes the name from column index 1 of the first row; when no row is found, an empty
        /// string is returned.
        /// </summary>
        protected override string GetRecordDisplayString(long lID) {
            string result = "";
            using(var data = App.DB.DealStages.GetRecord(lID)) {
                if(data != null) {
                    var row = data.Rows.Count > 0 ? data.Rows[0] : null;

                    if(row != null) {
                        result = (string)row[1];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes one stage, reloads the list, and only then raises the deleted notification, with
        /// the record type reported as Unknown.
        /// </summary>
        protected override void OnDeleteRecord(long lID) {
            base.OnDeleteRecord(lID);
            Log.d(TAG, "OnDeleteRecord(" + lID + ")");
            App.DB.DealStages.DeleteRecord(lID);
            RefreshList();
            OnRecordDeleted(BaseTable.RecordType.Unknown, lID);
        }

        /// <summary>
        /// The whole batch runs inside one transaction; a notification is raised for each ID before
        /// the commit, and the list is reloaded only once, after the commit.
        /// </summary>
        protected override void OnDeleteRecords(List<long> listIds) {
            base.OnDeleteRecords(listIds);
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
            App.DB.BeginTransaction();
            foreach(var id in listIds) {
                App.DB.DealStages.DeleteRecord(id);
                OnRecordDeleted(BaseTable.RecordType.Unknown, id);
            }
            App.DB.CommitTransaction();
            RefreshList();
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            Base_ListViewItem_MouseDoubleClick(sender, e);
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Base_ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }

        protected override void UpdateSearchingFieldText() {
            base.UpdateSearchingFieldText();
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
        }

        protected override string GetDeleteConfirmationMessage(long lID) {
            return App.GetString("DeleteConfirmationDealStage", GetRecordDisplayString(lID));
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs) {
            return App.GetString("DeleteConfirmationDealStageMultiple", listIDs.Count.ToString());
        }

        protected override Size GetEditDefaultSize() {
            return new Size(400, 0);
        }

        protected override void OnEditRecord(long lID, long lID2, PageParameters parametersExtra = null) {
            base.OnEditRecord(lID, lID2);
            AddOrEditRecord(lID);
        }

        protected override void OnAddRecord() {
            base.OnAddRecord();
            AddOrEditRecord();
        }

        /// <summary>
        /// The default of -1 means add; an ID of zero or more pre-fills the dialog with that
        /// stage's name (column 1) and sort order (column 3).
        /// </summary>
        protected void AddOrEditRecord(long lID = -1L) {
            string st = null;
            long nSortOrder = 0L;
            if(lID >= 0L) {
                using(var obj = App.DB.DealStages.GetRecord(lID)) {
                    var row = obj.Rows.Count > 0 ? obj.Rows[0] : null;
                    if(row != null) {
                        st = row[1] as string;
                        nSortOrder = (long)row[3];
                    }
                }
            }
            var str = DialogTextInput.Show(ParentWindow, App.GetString("Stage"), st, App.GetString("SortOrder"), nSortOrder);
            // Nothing is saved when the dialog returns null, is cancelled, or comes back with an
            // empty name.
            if(!(str == null || !str.Result || String.IsNullOrEmpty(str.Data))) {
                var parameters = new Dictionary<string, object>();
                parameters[PARAMETER_NAME] = str.Data;
                // When the sort order text does not parse, for example "abc", TryParse leaves
                // nSortOrder at 0, sortorder is left out of the written fields, and UpdateOrders
                // is still called with 0.
                nSortOrder = 0L;
                if(Int64.TryParse(str.Data2, out nSortOrder)) {
                    parameters["sortorder"] = nSortOrder;
                }
                if(lID < 0L) {
                    // Before inserting, look for a soft-deleted stage whose name matches through
                    // LIKE; if one exists, its ID is reused and clxdeleted is reset to 0, so the
                    // branch below updates it instead of adding a duplicate.
                    using(var obj = App.DB.DealStages.GetRecords("name LIKE ? AND clxdeleted", new string[] { str.Data, "1" })) {
                        if(obj != null && obj.Rows.Count > 0) {
                            lID = (long)obj.Rows[0]["_id"];
                            parameters["clxdeleted"] = 0L;
                        }
                    }
                }
                // modifiedHH is set on both paths and createDate only on insert, both from the
                // same local timestamp.
                var dateTime = DateTime.Now;
                parameters["modifiedHH"] = BaseTable.ToDateTime(dateTime, true);
                if(lID < 0L) {
                    parameters["createDate"] = BaseTable.ToDateTime(dateTime, true);
                    lID = App.DB.DealStages.AddRecord(parameters);
                }
                else {
                    App.DB.DealStages.UpdateRecord(lID, parameters);
                }
                // Runs after the write so it gets the final ID, including the one just returned by
                // AddRecord.
                App.DB.DealStages.UpdateOrders(lID, nSortOrder);
                // Keeps the saved stage selected once the list reloads.
                SelectIDOnRefresh = lID;
                RefreshList();
            }
        }

        /// <summary>
        /// Opens this page as a multi-select picker with Select All, Select None and OK/Cancel; any
        /// existing stages are passed as a normalized list so they start out selected.
        /// </summary>
        public static void ShowPicker(Window owner, List<long> listExistingStages, DealStagePickerCallback callback) {
            Log.d(TAG, "ShowPicker()");
            var parameters = new PageParameters();
            parameters.Add(PARAMETER_PICKER, 1L);
            parameters.Add(PARAMETER_PICKER_MULTIPLE, 1L);
            if(listExistingStages != null && listExistingStages.Count > 0) {
                parameters.Add(PARAMETER_SELECTED_IDS, BaseTable.NormalizeList(listExistingStages));
            }
            parameters.Add(PARAMETER_IS_DIALOG, true);
            parameters.Add(PARAMETER_SHOW_SELECT_ALL, true);
            parameters.Add(PARAMETER_SHOW_SELECT_NONE, true);

            DialogWindow dialog = new DialogWindow(DealStageListPage.NAVIGATE_URI, App.GetString("StageFilter"), parameters, SizeToContent.Manual, BaseListPage.GetFloatDefaultSizeStatic(), "DealStagePicker");
            dialog.BottomBar = DialogWindow.BottomBarMode.OKCancel;
            dialog.CenterWindowIfNearEdge = true;
            if(owner != null) {
                dialog.Owner = owner;
            }
            // On OK, the page's selected IDs are collected. If their count reaches the number of
            // DealStageStatusOption options, the list is cleared, so picking all five of five
            // options reports an empty list. On cancel, stages stays null.
            dialog.Closed += (sender, e) => {
                Log.d(TAG, "ShowPicker() closed");
                DialogWindow diag = sender as DialogWindow;
                if(callback != null && diag != null) {
                    List<long> stages = null;
                    if(diag.Result) {
                        stages = new List<long>();
                        DealStageListPage page = dialog.PageDialog as DealStageListPage;
                        if(page != null) {
                            stages.AddRange(page.SelectedRecordIDs);
                        }
                        var allStatuses = Options.DealStageStatusOption.GetOptions(false, false, 0L);
                        if(stages.Count >= allStatuses.Count) {
                            stages.Clear();
                        }
                    }
                    if(callback != null) {
                        callback(new DealStageListPage.DealStagePickerCallbackArgs(diag.Result, stages));
                    }
                }
            };
            // The picker is shown modelessly unless the thread is already in a modal loop or the
            // owner is the main window. In those cases ShowDialog blocks, and because Closed fires
            // first, the callback has run by the time ShowPicker returns.
            if(!ComponentDispatcher.IsThreadModal && owner != App.CurrentApp.MainWindow) {
                dialog.Show();
            }
            else {
                dialog.ShowDialog();
            }
        }
    }
}
