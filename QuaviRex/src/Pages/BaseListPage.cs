/*
 * Supplies the shared behaviour of record list pages that show database rows in a list beside a
 * view frame. Records are found through whatever the list control is bound to (a DataView, or a
 * BindingListCollectionView over one), with a stored table as the fallback. Sort, group and search
 * selections are tracked in properties whose setters call change hooks, and the constructor wires
 * every user command to a virtual handler. Selecting a record leads to SetViewPage, which
 * navigates the view frame with PageParameters that ViewFrameControl_LoadCompleted copies onto the
 * loaded page. Width helpers resize the grid column beside the splitter and expand/shrink control,
 * and mini-list helpers load or reuse a second frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using QuaviRex.Dialogs;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Options;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using QuaviRex.Pages.CategoryPages;
using QuaviRex.Pages.ContactPages;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Data.Common;
using static QuaviRex.Controls.SearchListControl;

namespace QuaviRex.Pages
{
    public abstract partial class BaseListPage : BasePage, IRecordDisplayListWithViewEdit
    {
        /// <summary>
        /// The constructor appends ":" and the runtime class name, so log lines show which derived
        /// page wrote them rather than only the base class.
        /// </summary>
        string TAG = "BaseListPage";
        /// <summary>
        /// Stays at DateTime.MinValue until something records a list update; the private setter
        /// means only code of this class can change it.
        /// </summary>
        protected System.DateTime LastUpdateListItems { get; private set; } = System.DateTime.MinValue;

        public bool UseExpanderGroup { get; protected set; } = true;
        public bool ExpandGroupByDefault { get; set; } = true;

        private long _CurrentIndex = -1;
        /// <summary>
        /// Shared lock for code that reads the record rows; LogRecords waits at most one second for
        /// it and logs an error instead of blocking longer.
        /// </summary>
        protected object RecordsLock = new object();

        public int SelectIndexOnRefresh { get; set; } = -1; // Force Select to an index. Set to -1 to disable.
        public double SelectPositionOnRefresh { get; set; } = -1.0; // Force set scroll Vert position. Set to -1 to disable.

        private long _SelectedRecordID = -1;
        protected string FIELD_SORTDATA = "BaseListPageSortData";


        /// <summary>
        /// IsAnyRecordSelected reads this list, not the list control's own selection, so the two
        /// must be kept in step by whoever changes the selection.
        /// </summary>
        public List<long> SelectedRecordIDs = new List<long>();
        public List<long> AmbiguousRecordIDs = new List<long>();
        public List<long> SelectedRecordIDsSaveBeforeSearch = new List<long>();
        private DateTime LastSearchChange = DateTime.MinValue;

        protected long MinIDForEdit = 1;

        private bool _ShowMiniModeData = true;
        private Visibility _VisibilityMiniList = System.Windows.Visibility.Collapsed;


        protected DateTime LastTextInputEvent { get; set; } = DateTime.MinValue;


        bool LaunchListInSearchModeOverrides = true;

        protected bool RefreshOnCacheLoad = true;

        protected virtual int Limit { get; } = 500;


        private Visibility _SearchVisibility = Visibility.Collapsed;

        /// <summary>
        /// Prefers the count of the bound view, which reflects any filter, and falls back to the
        /// raw table only when there is no list control or it has no ItemsSource.
        /// </summary>
        public long RecordCount
        {
            get
            {
                // When a list control is bound to something other than the two view types, this
                // returns 0 and does not fall through to RecordTable.
                if (this.ListControl != null && this.ListControl.ItemsSource != null)
                {
                    if (this.ListControl.ItemsSource is DataView)
                    {
                        return ((DataView)this.ListControl.ItemsSource).Count;
                    }

                    if (this.ListControl.ItemsSource is BindingListCollectionView)
                    {
                        return ((BindingListCollectionView)this.ListControl.ItemsSource).Count;
                    }
                }
                else if (this.RecordTable != null)
                {
                    return this.RecordTable.Rows.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns null when there is no list control, no ItemsSource, or the source is neither a
        /// DataView nor a BindingListCollectionView wrapping one.
        /// </summary>
        protected virtual DataView RecordDataView
        {
            get
            {
                DataView dv = null;

                if (this.ListControl != null && this.ListControl.ItemsSource != null)
                {
                    if (this.ListControl.ItemsSource is DataView)
                    {
                        dv = this.ListControl.ItemsSource as DataView;
                    }
                    else if (this.ListControl.ItemsSource is BindingListCollectionView)
                    {
                        BindingListCollectionView view = this.ListControl.ItemsSource as BindingListCollectionView;
                        if (view != null)
                        {
                            // The "as" cast gives null when the collection view wraps something
                            // other than a DataView, so callers must check for null.
                            dv = view.SourceCollection as DataView;
                        }
                    }
                }

                return dv;
            }
        }

        /// <summary>
        /// The table behind the bound view wins over the stored table, so after binding a view the
        /// stored field is only a fallback; returns null when neither exists.
        /// </summary>
        public virtual DataTable RecordTable
        {
            get
            {
                if (this.RecordDataView != null)
                {
                    return this.RecordDataView.Table;
                }

                if (this._RecordTable != null)
                {
                    return this._RecordTable;
                }

                return null;
            }
        }

        protected string SelectedGroupField { get; set; } // Current group by field if sort by group using the group by control
        protected string SelectedGroupField2 { get; set; } // Current group by field if sort by group using a sort option
        protected string SelectedSortField { get; set; } // Current sort by field using a sort option
        protected IValueConverter SelectedGroupConverter { get; set; } // Current group by converter if sort by group using a sort option
        protected IMultiValueConverter SelectedGroupConverterMulti { get; set; } // Current group by multi converter if sort by group using a sort option
        /// <summary>
        /// The setter calls OnSelectedGroupByIDChanged only when the value really changes;
        /// assigning the current value again does nothing. The sort and search ID properties below
        /// follow the same rule.
        /// </summary>
        protected long SelectedGroupByID
        {
            get
            {
                return this._SelectedGroupByID;
            }
            set
            {
                if (this._SelectedGroupByID != value)
                {
                    this._SelectedGroupByID = value;
                    OnSelectedGroupByIDChanged();
                }
            }
        }

        protected long SelectedSortByID
        {
            get
            {
                return this._SelectedSortByID;
            }
            set
            {
                if (this._SelectedSortByID != value)
                {
                    this._SelectedSortByID = value;
                    OnSelectedSortByIDChanged();
                }
            }
        }

        private string _SelectedSortDirection = "ASC";  // do not access directly except in the sortdirection/sortdirectionopposite properties
        /// <summary>
        /// The setter compares with ordinal string equality, so changing "ASC" to "asc" still
        /// counts as a change and calls OnSelectedSortDirectionChanged.
        /// </summary>
        protected string SelectedSortDirection
        {
            get
            {
                return this._SelectedSortDirection;
            }
            set
            {
                if (this._SelectedSortDirection != value)
                {
                    this._SelectedSortDirection = value;
                    this.OnSelectedSortDirectionChanged();
                }
            }
        }

        /// <summary>
        /// Any value other than "ASC" (compared without case) gives "ASC"; so "desc" or an empty
        /// string gives "ASC", and "asc" gives "DESC".
        /// </summary>
        protected string SelectedSortDirectionOpposite
        {
            get
            {
                if (!this.SelectedSortDirection.Equals("ASC", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "ASC";
                }

                return "DESC";
            }
        }

        public long SelectedSearchID
        {
            get
            {
                return this._SelectedSearchID;
            }
            set
            {
                if (this._SelectedSearchID != value)
                {
                    this._SelectedSearchID = value;
                    this.OnSearchIDChanged();
                }
            }
        }

        public long SelectedSearchID2
        {
            get
            {
                return this._SelectedSearchID2;
            }
            set
            {
                if (this._SelectedSearchID2 != value)
                {
                    this._SelectedSearchID2 = value;
                    this.OnSearchID2Changed();
                }
            }
        }

        public long SelectedSearchID3
        {
            get
            {
                return this._SelectedSearchID3;
            }
            set
            {
                if (this._SelectedSearchID3 != value)
                {
                    this._SelectedSearchID3 = value;
                    this.OnSearchID3Changed();
                }
            }
        }


        /// <summary>
        /// Unlike the ID properties, this setter raises PropertyChanged and OnActiveListPageChanged
        /// on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ActiveListPage
        {
            get
            {
                return this._ActiveListPage;
            }
            set
            {
                this._ActiveListPage = value;
                OnPropertyChanged("ActiveListPage");
                OnActiveListPageChanged();
            }
        }

        /// <summary>
        /// Fields shown as SearchTap in the list control. 
        /// </summary>
        protected List<string> SearchTapFields
        {
            get
            {
                if (string.IsNullOrEmpty(this.SelectedSortField))
                {
                    return null;
                }
                else
                {
                    List<string> s = new List<string>();

                    return s;
                }
            }
        }

        /// <summary>
        /// Returns the data field that shows next to the group operator (like ASC, DESC, LIKE, X)
        /// </summary>
        protected string SortDataField
        {
            get
            {
                // Trims the sort clause down to its field expression. Example: "Date DESC, Name
                // ASC" has " DESC" at index 4, which comes before " ASC", so the result is "Date".
                string sField = this.SelectedSortField;

                if (!string.IsNullOrEmpty(sField))
                {
                    // Titles are kept as date values in sort field for sorting display purposes.
                    // Remove the "ASC", "DESC", "COLLATE NOCASE" if there for the data field. 
                    int iPosStart1 = sField.IndexOf(" ASC", StringComparison.InvariantCultureIgnoreCase);
                    int iPosStart2 = sField.IndexOf(" DESC", StringComparison.InvariantCultureIgnoreCase);

                    int iPosStart = iPosStart1;
                    // Takes the " DESC" position when it is found and comes first, or when " ASC"
                    // is missing; when neither is found iPosStart stays -1 and the text is kept
                    // whole.
                    if ((iPosStart2 != -1 && iPosStart2 < iPosStart1) || iPosStart1 == -1)
                    {
                        iPosStart = iPosStart2;
                    }

                    if (iPosStart >= 0)
                    {
                        sField = sField.Substring(0, iPosStart);
                    }

                    // The replacement is case-sensitive and the result is not trimmed, so "Name
                    // COLLATE NOCASE ASC" first becomes "Name COLLATE NOCASE" and then "Name "
                    // with trailing spaces.
                    sField = sField.Replace("COLLATE NOCASE", "");
                }

                return sField;
            }
        }

        /// <summary>
        /// Returns the data field after "skipping" the first true group by.
        /// Typical use: Drop SectionStart, SectionEnd groups as the first group so those values are displayed
        /// at the start and end of each group. But always sort by those values so they are always first and last.
        /// </summary>
        protected string SortDataFieldSkip1
        {
            get
            {
                // Example without parentheses: "SectionStart ASC, Name DESC" is cut after the
                // first comma to "Name DESC", and the direction strip below leaves "Name".
                string sField = this.SelectedSortField;

                if (!string.IsNullOrEmpty(sField))
                {

                    // Strip Skip1
                    // Look for the first comma, as that is where the first true group starts.
                    // However, be careful, as the group might be using "STRFTIME('%Y%m', col combined, 'localtime')
                    // and we don't want the first detected comma to be in that "()" section.
                    int iStartIndex = sField.IndexOf(",");
                    int iStartIndex2 = sField.IndexOf("(");
                    int iStartIndex3 = iStartIndex2 >= 0 ? sField.IndexOf(")", iStartIndex2) : -1;
                    // Only the first parenthesis pair is checked. Example: "STRFTIME('%Y%m', Date,
                    // 'localtime') ASC, Title ASC" has its first comma inside the parentheses, so
                    // the search restarts after ")" and finds the comma before "Title", giving
                    // "Title".
                    if (iStartIndex2 >= 0 && iStartIndex3 >= 0 && iStartIndex > iStartIndex2 && iStartIndex < iStartIndex3)
                    {
                        iStartIndex = sField.IndexOf(",", iStartIndex3);
                    }

                    // With no comma the whole clause is kept, so a single-field sort gives the
                    // same result as SortDataField.
                    if (iStartIndex >= 0)
                    {
                        sField = sField.Substring(iStartIndex + 1).Trim();
                    }

                    // Titles are kept as date values in sort field for sorting display purposes.
                    // Remove the "ASC", "DESC" if there for the data field. 
                    int iPosStart1 = sField.IndexOf(" ASC", StringComparison.InvariantCultureIgnoreCase);
                    int iPosStart2 = sField.IndexOf(" DESC", StringComparison.InvariantCultureIgnoreCase);

                    int iPosStart = iPosStart1;
                    // Same choice of the first direction keyword as in SortDataField, applied to
                    // the text left after the first group.
                    if ((iPosStart2 != -1 && iPosStart2 < iPosStart1) || iPosStart1 == -1)
                    {
                        iPosStart = iPosStart2;
                    }

                    if (iPosStart >= 0)
                    {
                        sField = sField.Substring(0, iPosStart);
                    }

                    sField = sField.Replace("COLLATE NOCASE", "");
                }

                return sField;
            }
        }


        public virtual Visibility CategoryFilterListVisibility
        {
            get
            {
                // When search runs through the query and the category search option is
                // AllCategories, the filter list stays hidden even if filter lists hold items;
                // this check runs first so it wins over the checks below.
                if (UseSearchInQuery && this.Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.AllCategories) {
                    // If using the TopBarControl as the Search, then this listpage is the one showing the filter.
                    // And, we do not want to show the filter for All Categories.
                    return Visibility.Collapsed;
                }

                // Visible when any one of the category, query or contact-link lists has at least
                // one entry; null and empty lists count the same.
                if ((this.CategoryFilterList != null && this.CategoryFilterList.Count > 0) || (this.QueryFilterList != null && this.QueryFilterList.Count > 0) || (this.ContactLinkIDList != null && this.ContactLinkIDList.Count > 0))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool IsAnyRecordSelected
        {
            get
            {
                if (this.SelectedRecordIDs.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Derived pages can override this to return false; the base page always returns true.
        /// </summary>
        protected virtual bool OpenViewOnSelection
        {
            get
            {
                return true;
            }
        }


#region Commands


        public ICommand DeleteCommand { get; set; }
        public ICommand PasteCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand ViewCommand { get; set; }

        /// <summary>
        /// Something that is grouped by Contact (Appointments, Calls, Notes, Orders, Quotes, Tasks) can 
        /// have this action be "View All Linked", otherwise "View" is the default
        /// </summary>
        public ICommand ViewContactsCommand { get; set; }
        public ICommand AddCommand { get; set; }
        public ICommand GridCommand { get; set; }
        public ICommand SearchCommand { get; set; }
        public ICommand ReportCommand { get; set; }
        public ICommand CreateCopyCommand { get; set; }
        public ICommand CopyRecordCommand { get; set; }
        public ICommand AddCategoryToSelectedRecordsCommand { get; set; }

        public ICommand SendRecordCommand { get; set; }

        #endregion Commands


        public event SelectionChangedHandler SelectionChanged;

        public event DropDataConverterHandler DropDataConverter;

        public BaseListPage()
        {
            // Done first in the constructor so every log line from the derived page already
            // carries the subclass name.
            TAG = TAG + ":" + this.GetType().Name;

            this.DeleteCommand = new FunctionCommand(() =>
            {
                OnDeleteSelection();
            });


            this.PasteCommand = new FunctionCommand(() =>
            {
                OnPaste();
            });

            this.EditCommand = new FunctionCommand(() =>
            {
                OnEditSelected();
            });

            this.ViewCommand = new FunctionCommand(() =>
            {
                OnViewSelected();
            });

            this.ViewContactsCommand = new FunctionCommand(() =>
            {
                OnViewContactsSelected();
            });

            this.AddCommand = new FunctionCommand(() =>
            {
                OnAddRecord();
            });

            this.GridCommand = new FunctionCommand(() =>
            {
                OnGridListSwap(false);
            });

            this.SearchCommand = new FunctionCommand(() =>
            {
                // The command path never opens search in mini mode, while a direct call to
                // OnSearch can still do so when UseSearchInMiniMode is set.
                if (!this.IsMiniMode)
                {
                    this.OnSearch();
                }
            });
            this.ReportCommand = new FunctionCommand(() =>
            {
                // The flag is set only around the OnReport call, so OnReport can tell that it was
                // started from the right-click menu.
                this.ReportFromRightClickMenu = true;
                this.OnReport();
                this.ReportFromRightClickMenu = false;
            });
            this.CreateCopyCommand = new FunctionCommand(() =>
            {
                this.OnCreateCopySelected();
            });
            this.CopyRecordCommand = new FunctionCommand(() =>
            {
                this.OnCopyRecordSelected();
            });
            this.AddCategoryToSelectedRecordsCommand = new FunctionCommand(() =>
            {
                this.OnAddCategoryToSelectedRecords();
            });

            this.SendRecordCommand = new FunctionCommand(() =>
            {
                this.OnSendSelectedRecord();
            });

            // Forwards size changes to the virtual OnSizeChanged with both the previous and the
            // new size.
            this.SizeChanged += BaseListPage_SizeChanged;

            this.IsFloatingPersistenceAllowed = true;

            // Registers the categories table with the page's database-table monitoring from the
            // constructor, so it is in place for every derived list page.
            this.AddDBTableMonitor(BaseListPage.PARAMETER_CATEGORIES);
            
        }

        private void BaseListPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.OnSizeChanged(e.PreviousSize, e.NewSize);
        }

        protected void SetViewPage(Uri uri)
        {
            SetViewPage(uri, null);
        }
        protected virtual void SetViewPage(Uri uri, PageParameters parameters)
        {
            // Floating windows, pickers and option managers never fill a view frame, so the method
            // returns before any logging or navigation.
            if (this.IsFloating || this.IsPicker || this.IsOptionManager)
            {
                // When running in a separate floating window, we don't want to launch a view record page.
                return;
            }

            if (this.ViewFrameControl == null)
            {
                return;
            }

            long lID = -1;
            long lID2 = 0;
            // lID stays -1 when there are no parameters or no ID entry, which turns off the
            // already-loaded check below; the internal ID defaults to 0 so records without one
            // still compare equal.
            if (parameters != null && parameters.Contains(BasePage.PARAMETER_ID))
            {
                lID = parameters.GetLong(BasePage.PARAMETER_ID, 0);
                if (parameters.Contains(BasePage.PARAMETER_INTERNALID))
                {
                    lID2 = parameters.GetLong(BasePage.PARAMETER_INTERNALID, 0);
                }
            }

            // Skips navigation only when both the record ID and the internal event ID match the
            // loaded view page, so a different internal ID for the same record still reloads.
            if (lID != -1 && this.ViewPage != null && this.ViewPage.RecordID == lID && this.ViewPage.RecordInternalEventID == lID2)
            {
                // We don't want to "navigate" to load a record page if that record already loaded. 
                Log.d(TAG, "SetViewPage() Skipping, record already loaded: " + lID);
                return;
            }


            Log.d(TAG, "SetViewPage()");

            // A null uri means no record to show, so the no-records state is shown; the private
            // button is hidden only when a page is actually loaded.
            ShowNoRecords(uri == null);
            if (uri != null)
            { 
                ShowButtonPrivate(false); 
            }

            // Parameters go as the Frame's extra data, which ViewFrameControl_LoadCompleted later
            // copies into the loaded page's Parameters.
            if (parameters != null)
            { 
                this.ViewFrameControl.Navigate(uri, parameters); 
            }
            else
            { 
                this.ViewFrameControl.Navigate(uri); 
            }

            // Adopts the navigated ID only when nothing is selected yet; the direct (long) cast
            // needs the stored PARAMETER_ID value to be a long, otherwise it throws.
            if (this.SelectedRecordID <= 0)
            {
                if (parameters != null && parameters.Contains(PARAMETER_ID))
                { this.SelectedRecordID = (long)parameters[PARAMETER_ID]; }
            }
        }

        private void ListControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.OnSelectionChanged(e);
        }

        protected void LogRecords()
        {
            // Waits up to 1000 ms for RecordsLock; if the lock is not obtained, nothing is dumped
            // and an error is logged instead.
            if (Monitor.TryEnter(RecordsLock, 1000))
            {
                try{
                    DataView dv = this.RecordDataView;
                    if (dv != null)
                    {
                        StringBuilder sb = new StringBuilder();

                        bool bFirst = true;
                        // The first line is the tab-separated column names, with no tab before the
                        // first name.
                        foreach (DataColumn dc in dv.Table.Columns)
                        {
                            if (!bFirst)
                            {
                                sb.Append("\t");
                            }
                            else
                            {
                                bFirst = false;
                            }
                            sb.Append(dc.ColumnName);
                        }

                        string sValue = null;
                        // Walks the table's rows, not the view, so rows hidden by a view filter
                        // are logged too, in table order rather than sort order.
                        foreach (DataRow dr in dv.Table.Rows)
                        {
                            sb.Append("\r\n");

                            bFirst = true;
                            foreach (Object o in dr.ItemArray)
                            {
                                if (!bFirst)
                                {
                                    sb.Append("\t");
                                }
                                else
                                {
                                    bFirst = false;
                                }

                                // A null item adds nothing but the tab before it is still written,
                                // so the columns stay aligned; DBNull values print as empty text
                                // through ToString.
                                if (o != null)
                                {
                                    sValue = o.ToString();
                                    // Line breaks are first normalised to "\n" and then replaced,
                                    // so "\r\n", "\r" and "\n" all become one <CRLF> marker and
                                    // every record stays on one log line.
                                    sValue = sValue.Replace("\r\n", "\n");
                                    sValue = sValue.Replace("\r", "\n");
                                    sValue = sValue.Replace("\n", "<CRLF>");
                                    sValue = sValue.Replace("\t", "<TAB>");
                                    sb.Append(sValue);
                                }
                            }
                        }

                        Log.d(TAG, "LogRecords()\r\n" + sb.ToString());
                    }
                }
                finally
                {
                    Monitor.Exit(RecordsLock);
                }
            }
            else
            {
                Log.e(TAG, "LogRecords() failed due to lock");
            }
        }

        private void ViewFrameControl_LoadCompleted(object sender, NavigationEventArgs e)
        {
            Log.d(TAG, "ViewFrameControl_LoadCompleted()");
            if (e.Content is BasePage)
            {
                ((BasePage)e.Content).Parameters = (PageParameters)e.ExtraData;
            }
        }


        protected List<DataRowView> GetListItems(List<long> listIds)
        {
            List<DataRowView> list = new List<DataRowView>();

            DataView dv = this.RecordDataView;
            if (dv != null)
            {
                // The dictionary gives constant-time lookups while the view is scanned; duplicate
                // IDs in the input collapse into one entry.
                Dictionary<long, bool> dictIDs = new Dictionary<long, bool>();
                foreach (long id in listIds)
                {
                    dictIDs[id] = true;
                }

                // If the view's table has no IDField column, the result is empty; the log line
                // below still reports 0 found.
                int iIDColumn = dv.Table.Columns.IndexOf(this.IDField);
                if (iIDColumn >= 0)
                {
                    long lID = 0;
                    foreach (DataRowView drv in dv)
                    {
                        // Rows whose ID cell is not a long (for example DBNull) are skipped. The
                        // result follows the view's order and leaves out rows the view filters
                        // away.
                        if (drv[iIDColumn] is long)
                        {
                            lID = (long)drv[iIDColumn];
                            if (dictIDs.ContainsKey(lID))
                            {
                                list.Add(drv);
                            }
                        }
                    }
                }
            }

            Log.d(TAG, "GetListItems() Found " + list.Count + " of " + listIds.Count + " items");

            return list;
        }

        protected bool IsSelectedRecordPrivate()
        {
            // Pages without a private field never report private records.
            if (String.IsNullOrEmpty(this.PrivateField))
            {
                return false;
            }

            bool bIsPrivate = false;

            // With a list control, any one private row among the selected items makes the result
            // true; without one, only the row at CurrentIndex in RecordTable is checked.
            if (this.ListControl != null)
            {
                foreach (DataRowView drv in this.ListControl.SelectedItems)
                {
                    if (IsPrivate(drv.Row))
                    {
                        bIsPrivate = true;
                        break;
                    }
                }
            }
            else if (this.CurrentIndex >= 0 && IsPrivate(this.RecordTable.Rows[(int)this.CurrentIndex]))
            {
                bIsPrivate = true;
            }

            return bIsPrivate;
        }

        protected bool IsRecordPrivate(long lID)
        {
            if (String.IsNullOrEmpty(this.PrivateField))
            {
                return false;
            }

            bool bFound = false;
            bool bIsPrivate = false;


            // First looks in the selection, which is usually much smaller than the whole list,
            // before scanning every row below.
            if (!bFound)
            {
                if (this.ListControl != null)
                {
                    foreach (DataRowView drv in this.ListControl.SelectedItems)
                    {
                        if ((long)drv[IDField] == lID)
                        {
                            bFound = true;

                            if (IsPrivate(drv.Row))
                            {
                                bIsPrivate = true;
                            }
                            break;
                        }
                    }
                }
                else if (this.CurrentIndex >= 0 && (long)this.RecordTable.Rows[(int)this.CurrentIndex][IDField] == lID)
                {
                    bFound = true;

                    if (IsPrivate(this.RecordTable.Rows[(int)this.CurrentIndex]))
                    {
                        bIsPrivate = true;
                    }
                }
            }


            // Second pass scans all list items, or without a list control the table rows up to
            // RecordCount; an ID found nowhere gives false.
            if (!bFound)
            {
                if (this.ListControl != null)
                {
                    foreach (DataRowView drv in this.ListControl.Items)
                    {
                        if ((long)drv[IDField] == lID)
                        {
                            bFound = true;

                            if (IsPrivate(drv.Row))
                            {
                                bIsPrivate = true;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    DataRow dr;
                    // The (long) casts here and above need IDField to hold long values; a DBNull
                    // ID cell would throw rather than be skipped.
                    for (int i = 0; i < this.RecordCount; i++)
                    {
                        dr = this.RecordTable.Rows[i];
                        if ((long)dr[IDField] == lID)
                        {
                            bFound = true;

                            if (IsPrivate(dr))
                            {
                                bIsPrivate = true;
                            }
                            break;
                        }
                    }
                }
            }

            return bIsPrivate;
        }

        protected DataRowView[] GetSelectedArray(SelectionChangedEventArgs e)
        {
            List<DataRowView> list = new List<DataRowView>();
            // Uses only AddedItems, so the result holds the items newly selected by this event,
            // not the whole current selection.
            foreach (DataRowView drv in e.AddedItems)
            {
                list.Add(drv);
            }


            // Gives null rather than an empty array when the event added no items, so callers must
            // check for null.
            if (list != null && list.Count > 0)
            {
                return list.ToArray();
            }

            return null;
        }


        protected DateTime LastScrollTime = DateTime.MinValue;
        private double ListControlScrollVerticalPercent


            = -1.0;
        private double ListControlScrollVerticalMinHeight = -1.0;
        private double ListControlScrollVerticalPosition = -1.0;

        #region Expansion

        private void ExpandShrinkControl_Expand(object sender, RoutedEventArgs e)
        {
            OnExpand();
        }

        private void ExpandShrinkControl_Shrink(object sender, RoutedEventArgs e)
        {
            OnShrink();
        }

        protected void UpdateExpandShrinkButtons()
        {
            // Reads the three width resources with FindResource, which throws if a resource is
            // missing, so they must be defined for every page that has the control.
            if (this.ExpandShrinkControl == null)
            {
                return;
            }

            double width = (double)this.FindResource("WidthList");
            double widthExpand = (double)this.FindResource("WidthListExpand");
            double widthDataGrid = (double)this.FindResource("WidthDataGrid");

            ColumnDefinition cd = null;
            if (this.ExpandShrinkControl.Parent is Grid)
            {
                // The list column is taken as the column just left of the expand/shrink control,
                // so the control must not sit in column 0.
                cd = (this.ExpandShrinkControl.Parent as Grid).ColumnDefinitions[Grid.GetColumn(this.ExpandShrinkControl) - 1];
            }
            if (cd == null)
            {
                Log.d(TAG, "OnShrink() failed, invalid column definition");
                return;
            }

            double cdWidth = cd.ActualWidth;

            // An explicit, non-zero pixel width is preferred over ActualWidth, which is only
            // updated after the next layout pass and can still hold the old size.
            if (cd.Width.GridUnitType == GridUnitType.Pixel &&
                !cd.Width.Value.Equals(System.Double.NaN))
            {
                if (cd.Width.Value != 0)
                {
                    cdWidth = cd.Width.Value;
                }
            }

            // When only the list is shown, both the expand/shrink control and the splitter are
            // hidden and the width checks are skipped.
            if (!this.ShowListOnly)
            {
                if (this.Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.NoBorders ||
                    this.Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.NoBordersOrPadding ||
                    this.Prefs.General.UseBorders == GeneralPrefs.UseBordersOption.Rounded)
                {
                    // Too wide for Expand, won't work since uses two columns.
                    this.ExpandShrinkControl.ExpandVisibility = Visibility.Collapsed;
                    this.ExpandShrinkControl.ShrinkVisibility = Visibility.Collapsed;
                }
                else if (cdWidth <= width)
                {
                    // Example with WidthList 300 and WidthDataGrid 900: a 300-pixel column shows
                    // only Expand, a 950-pixel column only Shrink, and a 500-pixel column both.
                    this.ExpandShrinkControl.ExpandVisibility = Visibility.Visible;
                    this.ExpandShrinkControl.ShrinkVisibility = Visibility.Collapsed;
                }
                else if (cdWidth >= widthDataGrid)
                {
                    this.ExpandShrinkControl.ExpandVisibility = Visibility.Collapsed;
                    this.ExpandShrinkControl.ShrinkVisibility = Visibility.Visible;
                }
                else
                {
                    this.ExpandShrinkControl.ExpandVisibility = Visibility.Visible;
                    this.ExpandShrinkControl.ShrinkVisibility = Visibility.Visible;
                }

                this.ExpandShrinkControl.Visibility = Visibility.Visible;
                this.GridSplitterControl.Visibility = Visibility.Visible;
            }
            else
            {
                this.ExpandShrinkControl.Visibility = Visibility.Collapsed;
                this.GridSplitterControl.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// A way to control resizing of the ListControl as set by dragging a grid splitter or clicking an expand/shrink button.
        /// dWidth = 0 will return the list back to its default column definition success (*)
        /// dWidth > 0 will set a specific width.
        /// dwidth < 0 is not a valid value.
        /// </summary>
        /// <param name="dWidth"></param>
        protected void SetListWidth(double dWidth)
        {
            // The list column is the one just left of the splitter, found through the splitter's
            // parent Grid; nothing happens if the splitter is not in a Grid.
            if (this.GridSplitterControl == null)
            {
                return;
            }

            ColumnDefinition cdList = null;
            Grid gridContainer = this.GridSplitterControl.Parent as Grid;
            if (gridContainer != null)
            {
                cdList = gridContainer.ColumnDefinitions[Grid.GetColumn(this.GridSplitterControl) - 1];
            }
            if (cdList != null)
            {
                // A width of 0 restores the star (fill remaining space) sizing; any other value
                // becomes a fixed pixel width.
                if (dWidth == 0)
                {
                    cdList.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    cdList.Width = new GridLength(dWidth);
                }

                // Is there an identified Pixel width and is that size smaller than
                // what we've stored as our minimum size? If so, lower the minimum
                // size so the new width is allowed.
                if (!dWidth.Equals(System.Double.NaN) && dWidth > 0 && dWidth < cdList.MinWidth)
                {
                    // Lowering MinWidth stops the grid from clamping the new width back up to the
                    // old minimum.
                    cdList.MinWidth = dWidth;
                }
            }
        }

        /// <summary>
        /// Handle when a list RecordControl is cleared out to be view-only 
        /// (nothing in ListControl, clearing ViewFrameControl contents)
        /// </summary>
        protected void ClearRecordWidth()
        {
            if (this.GridSplitterControl == null)
            {
                return;
            }

            Grid gridContainer = this.GridSplitterControl.Parent as Grid;
            if (gridContainer != null)
            {
                // The Grid is found through the splitter, but the column is the one holding
                // ViewFrameControl, so both must sit in the same Grid; Auto lets the column shrink
                // to its content.
                ColumnDefinition cdList = gridContainer.ColumnDefinitions[Grid.GetColumn(this.ViewFrameControl)];
                if (cdList != null)
                {
                    cdList.Width = new GridLength(1, GridUnitType.Auto);
                }
            }
        }
        #endregion Expansion

        #region Search

        /// <summary>
        /// Handles the click of the Search Magnifying Glass
        /// </summary>
        protected void OnSearch()
        {
            // Mini mode blocks search unless UseSearchInMiniMode is set; with no search control
            // nothing happens at all.
            if (this.IsMiniMode && !this.UseSearchInMiniMode)
            {
                return;
            }

            if (this.SearchControl != null)
            {
                Log.d(TAG, "OnSearch()");
                // When search lives in the title bar, focus moves there and the page's own search
                // bar is not made visible.
                if (this.UseSearchInTitlebar)
                {
                    if (this.TopBarControlFull != null)
                    {
                        // Takes user to the TopBarControl search tap.
                        this.TopBarControlFull.FocusOnSearch();
                    }
                }
                else
                {
                    this.SearchVisibility = Visibility.Visible;

                    // While a view note is being edited, the search bar is shown but keyboard
                    // focus is left in the note.
                    if (!this.IsEditingViewNote)
                    {
                        this.SearchControl.FocusOnSearch();
                    }
                }
            }

        }

        #endregion Search



        protected void UpdateSortByMenuOptions()
        {
            // With no sort options, or an empty list, neither the options nor the top bar are
            // touched.
            if (this.SortByOptions != null && this.SortByOptions.Count > 0)
            {
                SortByOption selectedSortByOption = null;
                foreach (SortByOption so  in this.SortByOptions)
                {
                    // Every option gets the same Ascending flag from the current direction,
                    // compared without case, so all options agree on the direction.
                    so.Ascending = this.SelectedSortDirection.Equals("ASC", StringComparison.InvariantCultureIgnoreCase);

                    // If no option carries the selected ID, selectedSortByOption stays null and
                    // the matching top bar entry below gets a null SelectedName.
                    if (so.ID == this.SelectedSortByID)
                    {
                        selectedSortByOption = so;
                    }
                }

                // toolbar
                if (this.TopBarControl != null)
                {
                    // Fetches the top bar option by a fixed ID and skips the update when it is
                    // missing or not a combo option.
                    TopBarComboOption optionSortBy = this.TopBarControl.GetOptionByID(11) as TopBarComboOption;
                    if (optionSortBy != null)
                    {
                        // need not using indexof to avoid strange index problems (4.3 Update for Color Info shifting one off?)
                        foreach (TopBarComboOption.Option o in optionSortBy.Options)
                        {
                            // Only the entry whose ID equals the selected sort ID keeps a selected
                            // name; every other entry is cleared, and an ID of 0 never shows one.
                            if (this.SelectedSortByID == o.ID && this.SelectedSortByID != 0)
                            {
                                o.SelectedName = selectedSortByOption != null ? selectedSortByOption.SelectedName : null;
                            }
                            else
                            {
                                o.SelectedName = null;
                            }
                        }
                    }
                }
            }
        }


        protected void OnListItemCategory(long lRecordID, string sCategoryListExisting)
        {
            // Read-only users get a permission prompt and the picker is never opened.
            if (this.IsUserReadOnly)
            {
                QuaviRex.Dialogs.DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }


            Log.d(TAG, "OnListItemCategory(RecordID=" + lRecordID + ", Existing Categories=" + sCategoryListExisting + ")");
            Log.d(TAG, "MultipleSelect=" + App.Prefs.Categories.MultiSelect.ToString() + ", MultipleCategoriesPerRecord=" + App.Prefs.Categories.MultipleCategoriesPerRecord.ToString());

            // The picker starts from the record's current category string and uses the app-wide
            // multi-select and multiple-categories preferences, not page settings.
            CategoryListPage.ShowCategoryPicker(Window.GetWindow(this), sCategoryListExisting, App.Prefs.Categories.MultiSelect, App.Prefs.Categories.MultipleCategoriesPerRecord, null, delegate(CategoryListPage.CategoryPickerCallbackArgs result)
            {
                // Only a confirmed result saves; the category update runs before RefreshList so
                // the reloaded list shows the new categories. Cancelling changes nothing.
                if (result.Result)
                {
                    Log.d(TAG, "OnListItemCategory() Updating categories: " + result.CategoryList);
                    UpdateCategory(lRecordID, result.CategoryList);
                    RefreshList();
                }
            }, this.PageRecordType);

        }

        /// <summary>
        /// Public entry point that passes straight to the virtual OnEditRecord, so derived pages
        /// decide how editing happens.
        /// </summary>
        public void EditRecord(long lID, long lID2 = 0, PageParameters parametersExtra = null)
        {
            this.OnEditRecord(lID, lID2, parametersExtra);
        }


        /// <summary>
        /// A null uri returns before anything is shown; an empty or blank title falls back to
        /// PageDisplayName.
        /// </summary>
        protected virtual void ShowViewDialog(Uri uri, long lID, long lID2 = 0, string sTitle = "")
        {
            if (uri == null)
            {
                return;
            }

            Log.d(TAG, "ShowViewDialog(" + lID + ", " + lID2 + ")");

            this.CloseContextMenus(); // Right clicking can cause a menu to remain on screen (but disabled) when moving to another record.
            if (String.IsNullOrWhiteSpace(sTitle)) { sTitle = this.PageDisplayName; }

            // PARAMETER_INTERNALID is added only when it is non-zero, matching SetViewPage, which
            // treats a missing internal ID as 0.
            PageParameters p = new PageParameters();
            p.Add(PARAMETER_ID, lID);
            if (lID2 != 0) { p.Add(PARAMETER_INTERNALID, lID2); }
            // Marks the page as floating and as a dialog so the hosted page can tell it is running
            // outside the main frame.
            p.Add(PARAMETER_FLOATING, 1L);
            p.Add(PARAMETER_IS_DIALOG, 1L);
            // The dialog key is built from the page URI, so every record viewed through the same
            // page URI shares one key.
            string sDialogKey = uri.ToString() + "_viewDialog";
            DialogWindow d = new DialogWindow(uri, sTitle, p, SizeToContent.Manual, BaseViewPage.DefaultSize, sDialogKey);
            if (this.ParentWindow != null) { d.Owner = this.ParentWindow; }
            d.CenterWindowIfNearEdge = true;
            d.TitleBarMiniMode = false;
            d.ShowTitleBar = true;
            d.HideTitleBarOnDeactivate = false;
            d.OKEditMode = DialogWindow.OKEditModeOption.Show;
            // The handler captures lID and lID2 from this call, so Edit always opens the record
            // the dialog was shown for.
            d.EditClicked += delegate (object sender, RoutedEventArgs e)
            {
                this.OnEditRecord(lID, lID2, this.GetEditRecordParameters());
            };

            // A floating page opens the dialog modeless; otherwise ShowDialog blocks until the
            // dialog is closed.
            if (this.IsFloating)
            {
                d.Show();
            }
            else
            {
                d.ShowDialog();
            }
        }

        /// <summary>
        /// Returns -1 when the control's DataContext is not a row view; the (long) cast needs the
        /// ID cell to be a long.
        /// </summary>
        protected long GetIDFromListItemControl(FrameworkElement control)
        {
            long lID = -1;

            DataRow dr = null;
            dr = this.GetRowFromListItemControl(control);
            if (dr != null)
            {
                lID = (long)dr[this.IDField];
            }

            return lID;
        }

        /// <summary>
        /// Returns -1 when the DataContext is not a DataRowView, when listView is null, or when the
        /// row is not among the list's Items.
        /// </summary>
        protected int GetIndexFromListItemControl(FrameworkElement control, ListView listView)
        {
            int index = -1;

            DataRowView drv = null;
            drv = control.DataContext as DataRowView;
            if (drv != null && listView !=null)
            {
                index = listView.Items.IndexOf(drv);
            }

            return index;
        }


        /// <summary>
        /// Returns null unless the control is bound to a DataRowView, giving the underlying DataRow
        /// rather than the view wrapper.
        /// </summary>
        protected DataRow GetRowFromListItemControl(FrameworkElement control)
        {
            DataRow dr = null;

            if (control.DataContext != null && control.DataContext is DataRowView)
            {
                DataRowView drv = (DataRowView)control.DataContext;
                if (drv != null)
                {
                    dr = drv.Row;
                }
            }

            return dr;
        }

        /// <summary>
        /// Nothing happens when there is no mini-list frame, whether showing or hiding.
        /// </summary>
        protected virtual void ShowMiniList(bool bShow, PageParameters parameters = null)
        {
            if (this.ViewFrameControlList == null)
            {
                return;
            }

            if (bShow)
            {
                if (parameters == null)
                {
                    parameters = new PageParameters();
                }
                // The mini-mode and no-view-record flags are added to the caller's own parameters
                // object when one is passed, so the caller sees them afterwards.
                parameters.Add(PARAMETER_NO_VIEW_RECORD, 1L);
                parameters.Add(PARAMETER_MINI_MODE, 1L);


                this.VisibilityMiniList = Visibility.Visible;

                // Passing a null uri to SetViewMiniListPage only replaces the loaded page's
                // parameters, keeping its scroll position and selection instead of reloading it.
                if (parameters != null && this.ViewFrameControlList.Content != null && this.ViewFrameControlList.Content is BasePage)
                {
                    // Already have mini page loaded. Just update params. 
                    // This preserves the state of the mini list, like scrolling position and selection.
                    this.SetViewMiniListPage(null, parameters);
                }
                else
                {
                    this.SetViewMiniListPage(this.MiniListPageUri, parameters);
                }
            }
            else
            {

                this.VisibilityMiniList = Visibility.Collapsed;

                // Navigating to null clears the mini-list frame, so showing it again later loads a
                // fresh page.
                this.ViewFrameControlList.Navigate(null);
            }
        }

        /// <summary>
        /// Returns at once for floating and picker pages and when there is no mini-list frame.
        /// </summary>
        protected void SetViewMiniListPage(Uri uri, PageParameters parameters)
        {
            if (this.IsFloating)
            {
                // When running in a separate floating window for view record, we don't want to launch a mini list record page.
                return;
            }

            if (this.IsPicker)
            {
                // When running in a separate floating window for view record, we don't want to launch a mini list record page.
                return;
            }

            if (this.ViewFrameControlList == null)
            {
                return;
            }

            // With parameters and no uri, the parameters are set straight onto the page already
            // loaded; if no BasePage is loaded, nothing happens.
            if (parameters != null)
            {
                if (uri == null)
                {
                    if (this.ViewFrameControlList != null && this.ViewFrameControlList.Content != null && this.ViewFrameControlList.Content is BasePage)
                    {
                        (this.ViewFrameControlList.Content as BasePage).Parameters = parameters;
                    }
                }
                else
                {
                    // With both a uri and parameters, the parameters travel as the navigation's
                    // extra data.
                    this.ViewFrameControlList.Navigate(uri, parameters);
                }
            }
            else
            {
                // Without parameters the frame navigates to the uri alone; a null uri here clears
                // the frame.
                this.ViewFrameControlList.Navigate(uri);
            }
        }
    }
}
