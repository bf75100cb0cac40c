/*
 * Shows one category record. The constructor sets the record type and watches the categories
 * parameter table. LoadRecord reads the record on a background task, then rebinds the page on the
 * UI scheduler. If the categories store still needs decrypting, a modal delay box stays open until
 * that continuation closes it.
 */
using QuaviRex.Dialogs;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static QuaviRex.Database.BaseTable;

namespace QuaviRex.Pages.CategoryPages
{
    public partial class CategoryViewPage : BaseViewPage
    {
        private const string TAG = "CategoryViewPage";
        public static readonly Uri NAVIGATE_URI = new Uri(
            "/Pages/CategoryPages/CategoryViewPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override Controls.TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("DejaCategories"); } }
        protected override string IDField { get { return "autoid"; } }
        protected override string ModifiedField { get { return "modifiedHH"; } }

        public override string RecordDisplayName
        {
            get
            {
                // A null or whitespace-only category name is shown as an empty string.
                string sValue = GetFieldString("clxcategory", null);
                if (string.IsNullOrWhiteSpace(sValue))
                    sValue = "";
                return sValue;
            }
        }

        public CategoryViewPage()
        {
            InitializeComponent();
            PageRecordType = RecordType.Category;
            AddDBTableMonitor(PARAMETER_CATEGORIES);
        }

        // Data ////////////////////////////////////////////////////////////////////////////////////

        protected override void LoadRecord()
        {
            base.LoadRecord();
            // Declared before the task starts so the continuation can close the box; it stays null
            // when no box is shown, which the null-conditional close allows.
            DialogDelayBox delay = null;
            Task.Run(new Func<DataTable>(() => { return App.DB.Categories.GetRecord(RecordID); })).
            ContinueWith(new Action<Task<DataTable>>((T) =>
            {
                try
                {
                    // An unchanged table is skipped, so the data context is not rebuilt.
                    if (!IsRecordSame(T.Result))
                    {
                        RecordTable = T.Result;
                        DataContext = RecordsToItemsSource(RecordTable);
                    }
                }
                finally
                {
                    // Runs even when reading T.Result throws for a faulted task, so the delay box
                    // is not left open.
                    delay?.Close();
                }
            }), TaskSchedulerUI);
            if (!App.DB.Categories.IsDecryptedForSingleRecord)
            {
                delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
                delay.ShowDialog();
            }
        }
    }
}
