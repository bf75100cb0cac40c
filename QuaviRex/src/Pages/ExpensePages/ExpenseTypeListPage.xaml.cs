/*
 * Keeps the list of expense types in App.DB.ExpenseTypes, with each record edited as a single name
 * through a text input dialog titled with the "Type" string. The base list page calls these
 * overrides. LoadRecords supplies the rows, and adding and editing both go through
 * AddOrEditRecord. The delete overrides remove records and refresh the list. The same column 1
 * that this page shows as the name is read by the expense view page to show an expense's type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages.ContactPages;
using Microsoft.Win32;

namespace QuaviRex.Pages.ExpensePages
{
    public partial class ExpenseTypeListPage : BaseListPage
    {
        private const string TAG = "ExpenseTypeListPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ExpensePages/ExpenseTypeListPage.xaml", UriKind.Relative);

        /// <summary>
        /// Only the top bar, the list view and the search control map to controls on this page.
        /// Every other hook returns null.
        /// </summary>
        protected override Uri    SelfUri            { get { return NAVIGATE_URI; } }
        protected override Uri    ViewPageUri        { get { return null; } }
        protected override Uri    EditPageUri        { get { return null; } }
        protected override Uri    MiniListPageUri    { get { return null; } }
        protected override Uri    NavigationUriDataGridPage { get { return null; } }
        protected override ExpandShrinkControl ExpandShrinkControl { get { return null; } }
        protected override Grid                GridNoRecordsControl { get { return null; } }

        protected override string PageDisplayName    { get { return App.GetString("DejaExpense"); } }
        protected override TopBarControl TopBarControl   { get { return TopBarOptionControl; } }
        protected override ListView      ListControl     { get { return ListViewRecords; } }
        /// <summary>
        /// Rows are keyed by "_id", and no user or category column is offered for filtering.
        /// </summary>
        protected override string        IDField         { get { return "_id"; } }
        protected override string        UserField       { get { return null; } }
        protected override string        MultiUserField  { get { return null; } }
        protected override string        CategoryField      { get { return null; } }
        protected override string        MultiCategoryField { get { return null; } }
        protected override Frame ViewFrameControl       { get { return null; } }
        protected override Frame ViewFrameControlList   { get { return null; } }
        protected override GridSplitter GridSplitterControl       { get { return null; } }

        protected override SearchListControl        SearchControl       { get { return  SearchListControl; } }
        protected override CategoryFilterButton     CategoryFilterButton{ get { return null; } }
        protected override Button                   ButtonPrivateViewControl { get { return null; } }
        protected override Grid                     GridPrivateViewControl   { get { return null; } }
        protected override GridSplitter             GridSplitterRightSideControl { get { return null; } }

        public ExpenseTypeListPage()
        {
            InitializeComponent();
            MinIDForEdit = 0;
        }

        /// <summary>
        /// The bAllFields flag makes no difference, because every load runs one query over
        /// App.DB.ExpenseTypes with PARAMETER_NAME as the third argument.
        /// </summary>
        protected override DataTable LoadRecords(bool bAllFields = false)
        {
            return App.DB.ExpenseTypes.GetRecords(null, null, PARAMETER_NAME);
        }

        /// <summary>
        /// Returns column 1 of the record, or an empty string when the table is null or has no
        /// rows. The delete confirmation message uses it.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sRet = "";
            using (DataTable table = App.DB.ExpenseTypes.GetRecord(lID))
            {
                DataRow row = table != null && table.Rows.Count > 0 ? table.Rows[0] : null;
                if (row != null)
                    sRet = (string)row[1];
            }
            return sRet;
        }

        /// <summary>
        /// The record is removed and the list refreshed before OnRecordDeleted is raised with
        /// RecordType.Unknown.
        /// </summary>
        protected override void OnDeleteRecord(long lID)
        {
            base.OnDeleteRecord(lID);

            Log.d(TAG, "OnDeleteRecord(" + lID.ToString() + ")");
            App.DB.ExpenseTypes.DeleteRecord(lID);
            RefreshList();
            OnRecordDeleted(BaseTable.RecordType.Unknown, lID);
        }

        /// <summary>
        /// The deletes share one transaction, and OnRecordDeleted fires for each ID before the
        /// commit. RefreshList runs a single time after everything is committed.
        /// </summary>
        protected override void OnDeleteRecords(List<long> listIds)
        {
            base.OnDeleteRecords(listIds);

            Log.d(TAG, "OnDeleteRecords(" + listIds.Count.ToString() + " records)");

            App.DB.BeginTransaction();

            foreach (long lID in listIds)
            {
                App.DB.ExpenseTypes.DeleteRecord(lID);
                OnRecordDeleted(BaseTable.RecordType.Unknown, lID);
            }

            App.DB.CommitTransaction();

            RefreshList();
        }

        /// <summary>
        /// Both item event handlers pass through unchanged to the base page.
        /// </summary>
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

            // Overrides the base text with the "SearchSubjectNotes" label.
            SearchingFieldText = App.GetString("SearchingField", App.GetString("SearchSubjectNotes"));
        }

        /// <summary>
        /// Uses the expense type confirmation strings, filled with the record's name for one record
        /// or the count for several.
        /// </summary>
        protected override String GetDeleteConfirmationMessage(long lID)
        {
            return (App.GetString("DeleteConfirmationExpenseType", GetRecordDisplayString(lID)));
        }

        protected override String GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return (App.GetString("DeleteConfirmationExpenseTypeMultiple", listIDs.Count.ToString()));
        }

        protected override Size GetEditDefaultSize()
        {
            return new Size(400, 0);
        }

        /// <summary>
        /// lID2 and parametersExtra are ignored, and the edit goes through the same dialog as an
        /// add.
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
        /// The default of -1 selects add mode. For an existing ID, column 1 of its row prefills the
        /// dialog so the user edits the current name.
        /// </summary>
        protected void    AddOrEditRecord(long lID = -1)
        {
            string sSubject = null;

            if (lID >= 0)
            {
                using (DataTable table = App.DB.ExpenseTypes.GetRecord(lID))
                {
                    DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
                    if (row != null)
                    {
                        sSubject = row[1] as string;
                    }
                }
            }

            DialogTextInput.DialogTextInputResult result = DialogTextInput.Show(ParentWindow, App.GetString("Type"), sSubject);
            // Nothing is written if the dialog returns null, is cancelled or returns an empty
            // string.
            if (result != null && result.Result && !string.IsNullOrEmpty(result.Data))
            {
                var values = new Dictionary<string, object>();
                values[PARAMETER_NAME] = result.Data;

                // Only new records get createDate, stamped in UTC. Updates send the name alone, so
                // createDate is left as it was.
                if (lID < 0)
                {
                    values["createDate"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                    lID = App.DB.ExpenseTypes.AddRecord(values);
                }
                else
                {
                    App.DB.ExpenseTypes.UpdateRecord(lID, values);
                }

                // The ID returned by AddRecord, or the edited ID, is stored so that RefreshList
                // can reselect that row.
                SelectIDOnRefresh = lID;
                RefreshList();
            }
        }
    }
}
