/*
 * Lays out a read-only report grid one printed page at a time. SetupReport stores the field list,
 * the full record table, the selected-field string and an optional source page. Each
 * UpdatePosition call fills the grid's RecordTable with the rows that fit its current height and
 * returns where the next page starts. The caller feeds that result back in until More is false.
 * Editing, deleting, navigation and search hooks of the base grid page are left empty or null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using System.Windows.Media;
using QuaviRex.Controls;

namespace QuaviRex.Pages.ReportPages
{
    public partial class ReportGridPage : BaseDataGridPage
    {
        private const string TAG = "TaskDataGridPage";
        private BaseDataGridPage PageGridSource;
        private DataTable AllRecords;
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ReportPages/ReportGridPage.xaml", UriKind.Relative);

        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        protected override DataGrid DataGridControl
        {
            get { return this.DataGridRecords; }
        }

        /// <summary>
        /// The report has no top bar, list, edit or view page, ID or category fields, search,
        /// expand control or filter button, so these overrides all return null.
        /// </summary>
        protected override TopBarControl TopBarControl
        {
            get { return null; }
        }

        protected override Uri NavigationUriListPage
        {
            get { return null; }
        }

        protected override Uri EditPageUri
        {
            get { return null; }
        }

        protected override Uri ViewPageUri
        {
            get { return null; }
        }

        protected override string IDField
        {
            get { return null; }
        }

        protected override string CategoryField
        {
            get { return null; }
        }

        protected override string MultiCategoryField
        {
            get { return null; }
        }

        protected override string PageDisplayName
        {
            get { return null; }
        }

        protected override ExpandShrinkControl ExpandShrinkControl
        {
            get { return null; }
        }

        protected override string GridSelectedFields
        {
            get;
            set;
        }

        protected override SearchListControl SearchControl
        {
            get { return null; }
        }

        protected override CategoryFilterButton CategoryFilterButton
        {
            get { return null; }
        }

        /// <summary>
        /// PageCurrent, PageCount and ReportTitle raise OnPropertyChanged, so bindings against this
        /// page, its own DataContext, update when they are set.
        /// </summary>
        private int _PageCurrent = 1;
        public int PageCurrent
        {
            get
            {
                return this._PageCurrent;
            }
            set
            {
                this._PageCurrent = value;
                this.OnPropertyChanged("PageCurrent");
            }
        }

        private int _PageCount = 1;
        public int PageCount
        {
            get
            {
                return this._PageCount;
            }
            set
            {
                this._PageCount = value;
                this.OnPropertyChanged("PageCount");
            }
        }

        private string _ReportTitle;
        public string ReportTitle
        {
            get
            {
                return this._ReportTitle;
            }
            set
            {
                this._ReportTitle = value;
                this.OnPropertyChanged("ReportTitle");
            }
        }

        /// <summary>
        /// StartIndex is the first row of a page, and EndIndex is one past its last row and the
        /// start of the next page. More turns false once the last row has been placed or the table
        /// is empty.
        /// </summary>
        public class ReportGridPositionInfo
        {
            public int StartIndex = 0;
            public int EndIndex = 0;
            public bool More = true;
        }

        /// <summary>
        /// Non-positive zoom values leave TransformLayout unchanged. A value of 1.5 scales the
        /// layout by 1.5 in both directions.
        /// </summary>
        public ReportGridPage(double dZoomScale = 1)
        {
            InitializeComponent();
            this.IsReport = true;
            this.DataContext = this;
            if (dZoomScale > 0)
                TransformLayout = new ScaleTransform(dZoomScale, dZoomScale);
        }

        /// <summary>
        /// Must run before UpdatePosition, which reads AllRecords. GetFields hands the base page
        /// the same field list given here.
        /// </summary>
        public void SetupReport(List<BaseDataGridPage.FieldInfo> fields, DataTable records, string sSelectedFields, BaseDataGridPage pageGridSource)
        {
            List<BaseDataGridPage.FieldInfo> hiddenFields = new List<BaseDataGridPage.FieldInfo>();
            hiddenFields.AddRange(fields);

            this.Fields = fields;
            this.AllRecords = records;
            this.GridSelectedFields = sSelectedFields;
            this.PageGridSource = pageGridSource;
        }

        protected override void SaveRecord(long lID, System.Collections.Generic.Dictionary<string, object> values)
        {
        }

        protected override string GetRecordDisplayString(long lID)
        {
            return null;
        }

        /// <summary>
        /// Returns whatever page of rows the last UpdatePosition left in RecordTable.
        /// </summary>
        protected override DataTable LoadRecords()
        {
            return RecordTable;
        }

        override protected void OnDeleteRecord(long lID)
        {
        }

        override protected void OnDeleteRecords(List<long> listIds)
        {
        }

        override protected List<BaseDataGridPage.FieldInfo> GetFields()
        {
            return this.Fields;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            UpdatePriorityConverter("PriorityConverter", false);
        }

        /// <summary>
        /// Grid column bindings resolve against the source page when one was given, otherwise
        /// against this report page.
        /// </summary>
        protected override object GridColumnBindingSource
        {
            get
            {
                if (PageGridSource == null)
                    return this;
                else
                    return PageGridSource;
            }
        }

        /// <summary>
        /// Row heights only exist after layout, so each row is added and measured with UpdateLayout
        /// until the grid's desired height reaches its ActualHeight.
        /// </summary>
        public ReportGridPositionInfo UpdatePosition(ReportGridPositionInfo position)
        {
            ReportGridPositionInfo returnPosition = new ReportGridPositionInfo();

            this.UpdateLayout();

            returnPosition.StartIndex = position.EndIndex;
            // Clone copies only the schema, so every call starts the page with an empty table.
            RecordTable = AllRecords.Clone();
            DataGridControl.ItemsSource = RecordTable.DefaultView;

            // With virtualization off, every row gets a container and is counted in DesiredSize.
            // Otherwise off-screen rows would not add height.
            VirtualizingPanel.SetIsVirtualizing(DataGridControl, false);
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(DataGridControl, false);
            VirtualizingPanel.SetIsContainerVirtualizable(DataGridControl, false);

            double dFirstItemHeight = 0;
            double dItemCount = 0;
            int rowCount = AllRecords.Rows.Count;
            for (int i = position.EndIndex; i < rowCount; i++)
            {
                double preHeight = DataGridControl.DesiredSize.Height;

                RecordTable.ImportRow(AllRecords.Rows[i]);

                this.UpdateLayout();

                // The height the first imported row adds becomes the per-row estimate. For
                // example, desired height goes from 30 to 60, so the estimate is 30 and the
                // running total starts at 60. Later rows add 30 each: 90, 120, and so on.
                if (dItemCount == 0)
                {
                    dItemCount = DataGridControl.DesiredSize.Height - preHeight;
                    dFirstItemHeight = DataGridControl.DesiredSize.Height;
                }
                else
                {
                    dFirstItemHeight = dFirstItemHeight + dItemCount;
                }

                // The page is full when either the measured height or the running estimate reaches
                // the grid's ActualHeight.
                if (DataGridControl.DesiredSize.Height >= DataGridControl.ActualHeight || dFirstItemHeight >= DataGridControl.ActualHeight)
                {
                    // The overflowing row is dropped and becomes the start of the next page, since
                    // EndIndex is set to i.
                    if (RecordTable.Rows.Count > 1)
                    {
                        RecordTable.Rows.RemoveAt(RecordTable.Rows.Count - 1);

                        returnPosition.EndIndex = i;
                        break;
                    }

                    // A single row that does not fit alone is kept on its own page so pagination
                    // still advances.
                    returnPosition.EndIndex = i + 1;

                    if (i == rowCount - 1)
                    {
                        returnPosition.More = false;
                        break;
                    }
                    else
                        break;
                }
                else
                {
                    // Every remaining row fit, so this page ends the report.
                    if (i == rowCount - 1)
                    {
                        returnPosition.EndIndex = i + 1;
                        returnPosition.More = false;
                    }
                }
            }

            // An empty table has no rows to show and no further pages.
            if (rowCount == 0)
            {
                returnPosition.More = false;
            }

            return returnPosition;
        }
    }
}
