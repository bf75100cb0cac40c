using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages
{
    /// <summary>
    /// Base of the grid screens: the records of a table as editable grid columns the user picks,
    /// with search, category and owner filters, sorting, import and export.
    /// </summary>
    public abstract class BaseDataGridPage : BasePage
    {
        private const string TAG = "BaseDataGridPage";

        /// <summary>
        /// A grid column: which field it shows and how.
        /// </summary>
        public class FieldInfo
        {
            public enum FieldKind { Text, Check, Combo, Date, DateTime, Number, Hyperlink, RowNumber }

            public string Name;
            public string Field;
            public string Field2;
            public string Field3;
            public FieldKind Kind;
            public IValueConverter Converter;
            public IMultiValueConverter MultiConverter;
            public object ConverterParameter;
            public bool IsReadOnly;
            public bool IsIDField;
            public string AllDayField;
            public string ItemsSourceProperty;
            public string SelectedValuePath;
            public long Minimum = long.MinValue;
            public long Maximum = long.MaxValue;

            public FieldInfo(string sName, string sField, FieldKind kind)
            {
                Name = sName;
                Field = sField;
                Kind = kind;
            }

            public static FieldInfo FieldInfoText(string sName, string sField, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.Text) { IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoText(string sName, string sField, IValueConverter converter, object converterParameter = null, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.Text) { Converter = converter, ConverterParameter = converterParameter, IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoText(string sName, string sField, string sField2, IMultiValueConverter converter, object converterParameter = null, bool bReadOnly = true)
            {
                return new FieldInfo(sName, sField, FieldKind.Text) { Field2 = sField2, MultiConverter = converter, ConverterParameter = converterParameter, IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoText(string sName, string sField, string sField2, string sField3, IMultiValueConverter converter, object converterParameter = null, bool bReadOnly = true)
            {
                return new FieldInfo(sName, sField, FieldKind.Text) { Field2 = sField2, Field3 = sField3, MultiConverter = converter, ConverterParameter = converterParameter, IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoCheck(string sName, string sField, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.Check) { IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoCombo(string sName, string sField, string sItemsSourceProperty, string sSelectedValuePath, IValueConverter converter = null, object converterParameter = null)
            {
                return new FieldInfo(sName, sField, FieldKind.Combo) { ItemsSourceProperty = sItemsSourceProperty, SelectedValuePath = sSelectedValuePath, Converter = converter, ConverterParameter = converterParameter };
            }

            public static FieldInfo FieldInfoDate(string sName, string sField, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.Date) { IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoDateTime(string sName, string sField, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.DateTime) { IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoDateTime(string sName, string sField, string sAllDayField, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.DateTime) { AllDayField = sAllDayField, IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoNumber(string sName, string sField, bool bReadOnly = false)
            {
                return new FieldInfo(sName, sField, FieldKind.Number) { IsReadOnly = bReadOnly };
            }

            public static FieldInfo FieldInfoNumber(string sName, string sField, long lMinimum, long lMaximum)
            {
                return new FieldInfo(sName, sField, FieldKind.Number) { Minimum = lMinimum, Maximum = lMaximum };
            }

            public static FieldInfo FieldInfoHyperlink(string sName, string sField)
            {
                return new FieldInfo(sName, sField, FieldKind.Hyperlink) { IsReadOnly = true };
            }

            public static FieldInfo FieldInfoRowNumber()
            {
                return new FieldInfo(App.GetString("RowNumber"), "#", FieldKind.RowNumber) { IsReadOnly = true };
            }

            public override string ToString()
            {
                return Name;
            }
        }

        private string _SearchText;
        private string _SearchingFieldText;
        private long _SelectedSearchID;
        private long _SelectedRecordID;
        private bool _Wired;
        private bool _Loaded;
        /// <summary>
        /// The fields the page offers as columns (from GetFields unless set).
        /// </summary>
        protected List<FieldInfo> Fields { get; set; }

        public DataTable RecordTable { get; set; }
        public List<long> SelectedRecordIDs { get; } = new List<long>();
        public bool RefreshingList { get; private set; }
        /// <summary>
        /// A search of two or more characters is running.
        /// </summary>
        public bool UseSearchInQuery { get { return !string.IsNullOrEmpty(SearchText) && SearchText.Length > 1; } }
        public bool IsPickerMultiSelect { get; set; }
        public Dictionary<string, double> ColumnWidths { get; set; } = new Dictionary<string, double>();
        public int MaxNoteLength { get; set; } = 100;

        /// <summary>
        /// Scale of the grid (reports print it smaller or larger).
        /// </summary>
        public Transform TransformLayout
        {
            get { return LayoutTransform; }
            set { LayoutTransform = value; OnPropertyChanged("TransformLayout"); }
        }

        public long SelectedRecordID
        {
            get { return _SelectedRecordID; }
            set { _SelectedRecordID = value; OnPropertyChanged("SelectedRecordID"); }
        }

        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                if (_SearchText == value)
                    return;
                _SearchText = value;
                OnPropertyChanged("SearchText");
                if (_Loaded && (value == null || value.Length != 1))
                    RefreshList();
            }
        }

        public string SearchingFieldText
        {
            get { return _SearchingFieldText; }
            set { _SearchingFieldText = value; OnPropertyChanged("SearchingFieldText"); }
        }

        public long SelectedSearchID
        {
            get { return _SelectedSearchID; }
            set
            {
                if (_SelectedSearchID == value)
                    return;
                _SelectedSearchID = value;
                OnSearchIDChanged();
            }
        }

        #region Overridable members
        protected abstract DataGrid DataGridControl { get; }
        protected abstract Uri NavigationUriListPage { get; }
        protected abstract Uri EditPageUri { get; }
        protected abstract Uri ViewPageUri { get; }
        protected abstract string IDField { get; }
        protected abstract string CategoryField { get; }
        protected abstract string MultiCategoryField { get; }
        protected abstract ExpandShrinkControl ExpandShrinkControl { get; }
        protected abstract string GridSelectedFields { get; set; }
        protected abstract SearchListControl SearchControl { get; }
        protected abstract CategoryFilterButton CategoryFilterButton { get; }
        protected virtual string UserField { get { return null; } }
        protected virtual string MultiUserField { get { return null; } }
        protected virtual string NoteField { get { return null; } }
        protected virtual string ReportName { get { return PageDisplayName; } }

        /// <summary>
        /// What the column bindings of combo columns point at (their option lists).
        /// </summary>
        protected virtual object GridColumnBindingSource { get { return this; } }

        /// <summary>
        /// Stores the values of a grid row; lID 0 adds a record.
        /// </summary>
        protected abstract void SaveRecord(long lID, Dictionary<string, object> values);
        protected abstract string GetRecordDisplayString(long lID);
        protected abstract DataTable LoadRecords();

        protected virtual void OnDeleteRecord(long lID)
        {
        }

        protected virtual void OnDeleteRecords(List<long> listIds)
        {
            foreach (long lID in listIds)
                OnDeleteRecord(lID);
        }

        protected virtual List<FieldInfo> GetFields()
        {
            return new List<FieldInfo>();
        }

        protected virtual string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmation", GetRecordDisplayString(lID));
        }

        protected virtual string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationMultiple", listIDs.Count.ToString());
        }

        protected virtual List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
        {
            return new List<ImportExportHelper.FieldInfo>();
        }

        /// <summary>Formats the export offers besides CSV, as file-dialog filter entries; null for CSV only.</summary>
        protected virtual string ExportFileFilter { get { return null; } }

        /// <summary>Writes the records in a format of ExportFileFilter (picked by the extension); false leaves it to CSV.</summary>
        protected virtual bool ExportRecords(string sFileName, List<long> listIds) { return false; }

        protected virtual bool ImportRecord(Dictionary<string, object> record)
        {
            return false;
        }

        protected virtual void SaveSort(string sField, BasePrefs.SortDirectionOption sortDirection)
        {
        }

        public virtual bool LoadSort(out string sField, out BasePrefs.SortDirectionOption sortDirection)
        {
            sField = null;
            sortDirection = BasePrefs.SortDirectionOption.Ascending;
            return false;
        }

        protected virtual void OnRecordsLoaded()
        {
        }

        public virtual void SaveGridPageInfo()
        {
            SaveColumnWidths();
        }

        protected virtual void LoadFieldWidths()
        {
        }

        protected virtual PageParameters GetAddRecordParameters()
        {
            return new PageParameters();
        }

        protected virtual void OnResolveContacts(bool bAllContacts)
        {
        }

        protected virtual void OnResolveContactsCompleted(bool bChanged)
        {
            if (bChanged)
                RefreshList();
        }


        protected virtual void UpdateSearchingFieldText()
        {
            BaseOption<long> option = GetSearchOptions()?.FirstOrDefault(o => o.Value == SelectedSearchID);
            SearchingFieldText = option != null ? App.GetString("SearchingField", option.Name) : null;
        }

        public virtual List<BaseOption<long>> GetSearchOptions()
        {
            return new List<BaseOption<long>>();
        }

        protected virtual void OnSearchIDChanged()
        {
            UpdateSearchingFieldText();
            if (_Loaded && !string.IsNullOrEmpty(SearchText))
                RefreshList();
        }

        protected virtual void OnViewRecord(long lID)
        {
            OnViewRecord(lID, 0);
        }

        /// <summary>
        /// File to import when the picked file is a container (e.g. a zip); the file itself by
        /// default.
        /// </summary>
        protected virtual string GetImportFileFromSelectedFileName(string sFileName)
        {
            return sFileName;
        }

        protected virtual void OnImportComplete()
        {
            RefreshList();
        }

        /// <summary>
        /// Swaps back to the list page of the same records.
        /// </summary>
        protected virtual void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
        {
            if (NavigationUriListPage == null)
                return;
            SaveGridPageInfo();
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE] = bAllowGridListSwapOnSizeChange ? 1L : 0L;
            if (bLargerView)
                parameters[PARAMETER_GRID_LIST_SWAP_SIZE] = 1L;
            parameters.Add(OutgoingParameters);
            ChangeCurrentPage(NavigationUriListPage, parameters);
        }
        #endregion

        #region Page overrides
        protected override void LoadParameters()
        {
            base.LoadParameters();
            IsPickerMultiSelect = Parameters.GetBool(PARAMETER_PICKER_MULTIPLE, IsPickerMultiSelect);
            if (Parameters.Contains("searchText"))
                _SearchText = Parameters.GetString("searchText", null);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            Wire(true);
            LoadFieldWidths();
            BuildColumns();
            UpdateSearchingFieldText();
            RefreshList();
            string sField;
            BasePrefs.SortDirectionOption direction;
            if (LoadSort(out sField, out direction))
                ApplySort(sField, direction);
            _Loaded = true;
        }

        protected override void OnUnloaded()
        {
            SaveGridPageInfo();
            Wire(false);
            _Loaded = false;
            base.OnUnloaded();
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            RefreshList();
        }

        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            if (_Loaded)
                RefreshList();
        }

        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            if (_Loaded)
                RefreshList();
        }

        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);
        }

        protected override List<long> GetSelectedRecords()
        {
            return new List<long>(SelectedRecordIDs);
        }

        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            if (EditPageUri != null && !IsUserReadOnly && !IsPicker)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
            if (!IsPicker)
            {
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_DELETE);
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_IMPORT);
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_EXPORT);
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_REPORT);
                if (!IsUserReadOnly)
                    topBarHelper.Add(TopBarHelper.TOPBAR_ID_RESTORE_DELETED);
                if (Prefs.App.MultiUserEnabled && !string.IsNullOrEmpty(UserField))
                    topBarHelper.Add(TopBarHelper.TOPBAR_ID_USER_FILTER);
            }
            if (NavigationUriListPage != null && !IsPicker && !IsFloating)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SWAP_TO_LIST);
        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            base.OnTopBarOption(item);
            if (item == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_ADD:
                    AddRecord();
                    break;
                case TopBarHelper.TOPBAR_ID_EDIT:
                    if (SelectedRecordID > 0)
                        EditRecord(SelectedRecordID);
                    break;
                case TopBarHelper.TOPBAR_ID_DELETE:
                    DeleteSelected();
                    break;
                case TopBarHelper.TOPBAR_ID_SWAP_TO_LIST:
                    OnGridListSwap(false);
                    break;
                case TopBarHelper.TOPBAR_ID_IMPORT:
                    OnImport();
                    break;
                case TopBarHelper.TOPBAR_ID_EXPORT:
                    OnExport();
                    break;
                case TopBarHelper.TOPBAR_ID_SEARCH:
                    SearchControl?.FocusOnSearch();
                    break;
            }
        }

        protected override DialogReportOptions.DialogReportOptionsParameters ReportDialogParameters
        {
            get
            {
                DialogReportOptions.DialogReportOptionsParameters parameters = base.ReportDialogParameters;
                parameters.IsGrid = true;
                parameters.RecordType = PageRecordType;
                parameters.AllowSelectionType = SelectedRecordIDs.Count > 0;
                return parameters;
            }
        }

        /// <summary>
        /// Prints the grid as shown: its rows in the grid's order (or the selected ones) with the
        /// columns the user picked, page by page under the page's report name.
        /// </summary>
        protected override void OnReport()
        {
            DialogReportOptions.DialogReportOptionsParameters parameters = ReportDialogParameters;
            parameters.Owner = ParentWindow;
            DialogReportOptions.DialogReportOptionsResult result = DialogReportOptions.ShowDialog(parameters);
            if (result == null || !result.Result || RecordTable == null)
                return;
            DataTable records = RecordTable.Clone();
            foreach (DataRowView row in RecordTable.DefaultView)
            {
                if (result.SelectionType != DialogReportOptions.PrintSelectionType.Selection || (row[IDField] is long lID && SelectedRecordIDs.Contains(lID)))
                    records.ImportRow(row.Row);
            }
            ReportHelper.Show(new ReportHelper.ReportParameters(result, ParentWindow, PageRecordType)
            {
                Records = records,
                ReportName = ReportName,
                GridFields = Fields ?? (Fields = GetFields()),
                GridSelectedFields = GridSelectedFields,
                GridSource = this,
            });
        }
        #endregion

        #region Wiring and columns
        private void Wire(bool bWire)
        {
            if (_Wired == bWire)
                return;
            _Wired = bWire;
            SizeChanged -= BaseDataGridPage_SizeChanged;
            if (bWire)
                SizeChanged += BaseDataGridPage_SizeChanged;
            if (DataGridControl != null)
            {
                DataGridControl.SelectionChanged -= DataGridControl_SelectionChanged;
                DataGridControl.CellEditEnding -= DataGridControl_CellEditEnding;
                DataGridControl.RowEditEnding -= DataGridControl_RowEditEnding;
                DataGridControl.Sorting -= DataGridControl_Sorting;
                if (bWire)
                {
                    DataGridControl.SelectionChanged += DataGridControl_SelectionChanged;
                    DataGridControl.CellEditEnding += DataGridControl_CellEditEnding;
                    DataGridControl.RowEditEnding += DataGridControl_RowEditEnding;
                    DataGridControl.Sorting += DataGridControl_Sorting;
                }
            }
            if (SearchControl != null)
            {
                SearchControl.SearchTextChanged -= SearchControl_SearchTextChanged;
                if (bWire)
                    SearchControl.SearchTextChanged += SearchControl_SearchTextChanged;
            }
            if (CategoryFilterButton != null)
            {
                CategoryFilterButton.Click -= CategoryFilterButton_Click;
                if (bWire)
                    CategoryFilterButton.Click += CategoryFilterButton_Click;
            }
            if (ExpandShrinkControl != null)
            {
                ExpandShrinkControl.Shrink -= ExpandShrinkControl_Shrink;
                if (bWire)
                    ExpandShrinkControl.Shrink += ExpandShrinkControl_Shrink;
            }
        }

        private void SearchControl_SearchTextChanged(object source, SearchListControl.SearchTextChangedArgs e)
        {
            SearchText = e.Text;
        }

        /// <summary>
        /// A grid opened from a list that got wide enough swaps back to the list once the page is
        /// narrower than a grid needs (the WidthDataGrid resource).
        /// </summary>
        private void BaseDataGridPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!Parameters.GetBool(PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE, false) || NavigationUriListPage == null)
                return;
            if (TryFindResource("WidthDataGrid") is double dWidthGrid && e.PreviousSize.Width >= dWidthGrid && e.NewSize.Width < dWidthGrid)
                OnGridListSwap(true, false);
        }

        private void ExpandShrinkControl_Shrink(object sender, RoutedEventArgs e)
        {
            OnGridListSwap(false);
        }

        private void CategoryFilterButton_Click(object sender, RoutedEventArgs e)
        {
            CategoryPages.CategoryListPage.ShowCategoryPicker(ParentWindow, string.Join(";", CategoryFilterList), true, true, new CategoryManager(), true, true, true, result =>
            {
                if (result != null && result.IsCategory)
                    CategoryFilterList = string.IsNullOrEmpty(result.CategoryList) ? new List<string>() : BaseTable.ToList<string>(result.CategoryList);
            });
        }

        /// <summary>
        /// The fields the grid shows: the user's choice, else all the page offers.
        /// </summary>
        private List<FieldInfo> SelectedFields
        {
            get
            {
                List<FieldInfo> listAll = Fields ?? (Fields = GetFields()) ?? new List<FieldInfo>();
                List<string> listSelected = BaseTable.ToList<string>(GridSelectedFields);
                if (listSelected == null || listSelected.Count == 0)
                    return listAll;
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (string sField in listSelected)
                {
                    FieldInfo field = listAll.FirstOrDefault(f => f.Field == sField);
                    if (field != null)
                        list.Add(field);
                }
                return list.Count > 0 ? list : listAll;
            }
        }

        /// <summary>
        /// True when the grid shows a column of the field.
        /// </summary>
        protected bool IsColumn(string sField)
        {
            return SelectedFields.Any(f => f.Field == sField);
        }

        /// <summary>
        /// Column name of a value the page computes (not stored in the record table).
        /// </summary>
        protected static string GetCustomDisplayFieldName(string sName)
        {
            return "__display_" + sName;
        }

        /// <summary>
        /// Makes the grid's columns from the selected fields.
        /// </summary>
        protected void BuildColumns()
        {
            DataGrid grid = DataGridControl;
            if (grid == null)
                return;
            grid.AutoGenerateColumns = false;
            grid.SelectedValuePath = IDField;
            grid.Columns.Clear();
            foreach (FieldInfo field in SelectedFields)
            {
                DataGridColumn column = CreateColumn(field);
                column.Header = field.Name;
                column.SortMemberPath = field.Kind == FieldInfo.FieldKind.RowNumber ? null : field.Field;
                column.IsReadOnly = field.IsReadOnly || field.IsIDField || field.Kind == FieldInfo.FieldKind.RowNumber || IsUserReadOnly;
                double dWidth;
                if (ColumnWidths != null && ColumnWidths.TryGetValue(field.Field, out dWidth) && dWidth > 0)
                    column.Width = new DataGridLength(dWidth);
                grid.Columns.Add(column);
            }
        }

        private DataGridColumn CreateColumn(FieldInfo field)
        {
            string sPath = "[" + field.Field + "]";
            switch (field.Kind)
            {
                case FieldInfo.FieldKind.Check:
                    return new DataGridCheckBoxColumn() { Binding = new Binding(sPath) { Converter = new LongToBoolConverter() } };
                case FieldInfo.FieldKind.Combo:
                    DataGridComboBoxColumn combo = new DataGridComboBoxColumn();
                    combo.SelectedValueBinding = new Binding(sPath);
                    combo.SelectedValuePath = field.SelectedValuePath;
                    combo.DisplayMemberPath = "Name";
                    object source = GridColumnBindingSource;
                    System.Reflection.PropertyInfo property = source?.GetType().GetProperty(field.ItemsSourceProperty);
                    if (property != null)
                        combo.ItemsSource = property.GetValue(source) as System.Collections.IEnumerable;
                    return combo;
                case FieldInfo.FieldKind.Date:
                case FieldInfo.FieldKind.DateTime:
                    return new DataGridTextColumn() { Binding = new Binding(sPath) { Converter = new LongToDateTextConverter(field.Kind == FieldInfo.FieldKind.DateTime), Mode = BindingMode.OneWay } };
                case FieldInfo.FieldKind.Hyperlink:
                    return new DataGridHyperlinkColumn() { Binding = new Binding(sPath) };
                case FieldInfo.FieldKind.RowNumber:
                    return new DataGridTextColumn() { Binding = new Binding("Header") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1) } };
                default:
                    if (field.MultiConverter != null)
                    {
                        MultiBinding multi = new MultiBinding() { Converter = field.MultiConverter, ConverterParameter = field.ConverterParameter, Mode = BindingMode.OneWay };
                        multi.Bindings.Add(new Binding(sPath));
                        if (!string.IsNullOrEmpty(field.Field2))
                            multi.Bindings.Add(new Binding("[" + field.Field2 + "]"));
                        if (!string.IsNullOrEmpty(field.Field3))
                            multi.Bindings.Add(new Binding("[" + field.Field3 + "]"));
                        return new DataGridTextColumn() { Binding = multi };
                    }
                    Binding binding = new Binding(sPath) { Converter = field.Converter, ConverterParameter = field.ConverterParameter };
                    if (field.Converter != null)
                        binding.Mode = BindingMode.OneWay;
                    return new DataGridTextColumn() { Binding = binding };
            }
        }

        /// <summary>
        /// Shows a long 0/1 field as a check box.
        /// </summary>
        private class LongToBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is long l ? l == 1 : (value is bool b && b);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is bool b && b ? 1L : 0L;
            }
        }

        /// <summary>
        /// Shows a stored date (milliseconds) as text; 0 shows nothing.
        /// </summary>
        private class LongToDateTextConverter : IValueConverter
        {
            private readonly bool IncludeTime;

            public LongToDateTextConverter(bool bIncludeTime)
            {
                IncludeTime = bIncludeTime;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is long l) || l == 0)
                    return "";
                DateTime dt = BaseTable.ToDateTime(l);
                return IncludeTime ? DateTimeFormatter.MediumDateTime(dt) : DateTimeFormatter.MediumDate(dt);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Column widths as "field=width;..." for the preferences.
        /// </summary>
        public static string ColumnWidthsToPreference(Dictionary<string, double> widths)
        {
            if (widths == null)
                return "";
            return string.Join(";", widths.Select(w => w.Key + "=" + w.Value.ToString(CultureInfo.InvariantCulture)));
        }

        public static Dictionary<string, double> PreferenceToColumnWidths(string sPreference)
        {
            Dictionary<string, double> widths = new Dictionary<string, double>();
            if (string.IsNullOrWhiteSpace(sPreference))
                return widths;
            foreach (string sItem in sPreference.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = sItem.LastIndexOf('=');
                double d;
                if (i > 0 && double.TryParse(sItem.Substring(i + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    widths[sItem.Substring(0, i)] = d;
            }
            return widths;
        }

        private void SaveColumnWidths()
        {
            if (DataGridControl == null)
                return;
            List<FieldInfo> fields = SelectedFields;
            for (int i = 0; i < DataGridControl.Columns.Count && i < fields.Count; i++)
            {
                double dWidth = DataGridControl.Columns[i].ActualWidth;
                if (dWidth > 0)
                    ColumnWidths[fields[i].Field] = dWidth;
            }
        }
        #endregion

        #region Records
        /// <summary>
        /// Reads the records again and shows them, keeping the selection.
        /// </summary>
        public void RefreshList()
        {
            if (RefreshingList || DataGridControl == null)
                return;
            RefreshingList = true;
            try
            {
                long lSelected = SelectedRecordID;
                SortDescription[] sorts = DataGridControl.Items.SortDescriptions.ToArray();
                DataTable table = LoadRecords();
                RecordTable = table;
                DataGridControl.ItemsSource = table?.DefaultView;
                foreach (SortDescription sort in sorts)
                    DataGridControl.Items.SortDescriptions.Add(sort);
                if (lSelected > 0)
                    DataGridControl.SelectedValue = lSelected;
                OnRecordsLoaded();
            }
            finally
            {
                RefreshingList = false;
            }
            OnRecordsLoaded();
        }

        private void ApplySort(string sField, BasePrefs.SortDirectionOption direction)
        {
            if (DataGridControl == null || string.IsNullOrEmpty(sField))
                return;
            ListSortDirection listDirection = direction == BasePrefs.SortDirectionOption.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            DataGridControl.Items.SortDescriptions.Clear();
            DataGridControl.Items.SortDescriptions.Add(new SortDescription(sField, listDirection));
            foreach (DataGridColumn column in DataGridControl.Columns)
                column.SortDirection = column.SortMemberPath == sField ? listDirection : (ListSortDirection?)null;
        }

        private void DataGridControl_Sorting(object sender, DataGridSortingEventArgs e)
        {
            ListSortDirection direction = e.Column.SortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            SaveSort(e.Column.SortMemberPath, direction == ListSortDirection.Descending ? BasePrefs.SortDirectionOption.Descending : BasePrefs.SortDirectionOption.Ascending);
        }

        private void DataGridControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedRecordIDs.Clear();
            foreach (object o in DataGridControl.SelectedItems)
            {
                if (o is DataRowView drv && drv.Row.Table.Columns.Contains(IDField) && drv[IDField] is long lID)
                    SelectedRecordIDs.Add(lID);
            }
            SelectedRecordID = SelectedRecordIDs.Count > 0 ? SelectedRecordIDs[0] : 0;
        }

        /// <summary>
        /// Stores a cell the user edited.
        /// </summary>
        private void DataGridControl_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit || !(e.Row.Item is DataRowView drv) || drv.IsNew || !(drv[IDField] is long lID))
                return;
            string sField = e.Column.SortMemberPath;
            if (string.IsNullOrEmpty(sField))
                return;
            object value = null;
            if (e.EditingElement is TextBox textBox)
                value = textBox.Text;
            else if (e.EditingElement is CheckBox checkBox)
                value = checkBox.IsChecked == true ? 1L : 0L;
            else if (e.EditingElement is ComboBox comboBox)
                value = comboBox.SelectedValue;
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[sField] = value;
            SkipNextRefresh();
            SaveRecord(lID, values);
        }

        /// <summary>
        /// Stores a row typed into the new-row line (it has no id yet) as a new record once the row is committed.
        /// </summary>
        private void DataGridControl_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit || !(e.Row.Item is DataRowView drv) || !drv.IsNew)
                return;
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (DataGridColumn column in DataGridControl.Columns)
            {
                if (!column.IsReadOnly && !string.IsNullOrEmpty(column.SortMemberPath) && !(drv[column.SortMemberPath] is DBNull))
                    values[column.SortMemberPath] = drv[column.SortMemberPath];
            }
            SkipNextRefresh();
            SaveRecord(0, values);
            // The grid ends its row edit after this handler, so the list is read again afterwards.
            Dispatcher.BeginInvoke(new Action(RefreshList));
        }

        protected void ScrollToSelectedIndex()
        {
            if (DataGridControl != null && DataGridControl.SelectedItem != null)
                DataGridControl.ScrollIntoView(DataGridControl.SelectedItem);
        }

        private void AddRecord()
        {
            PageParameters parameters = GetAddRecordParameters() ?? new PageParameters();
            parameters[PARAMETER_ID] = 0L;
            ShowEditDialog(parameters);
        }

        private void EditRecord(long lID)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_ID] = lID;
            ShowEditDialog(parameters);
        }

        private void ShowEditDialog(PageParameters parameters)
        {
            if (EditPageUri == null)
                return;
            DialogWindow dialog = new DialogWindow(EditPageUri, PageDisplayName, parameters, SizeToContent.WidthAndHeight, BasePage.DefaultSize, EditPageUri.ToString() + "_editDialog");
            if (ParentWindow != null)
                dialog.Owner = ParentWindow;
            DBMonitorRefreshNextImmediately = true;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Opens the record's view in a dialog.
        /// </summary>
        protected void OnViewRecord(long lID, long lID2)
        {
            if (ViewPageUri == null)
            {
                EditRecord(lID);
                return;
            }
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_ID] = lID;
            if (lID2 != 0)
                parameters[PARAMETER_INTERNALID] = lID2;
            parameters[PARAMETER_IS_DIALOG] = 1L;
            DialogWindow dialog = new DialogWindow(ViewPageUri, PageDisplayName, parameters, SizeToContent.Manual, BaseViewPage.DefaultSize, ViewPageUri.ToString() + "_viewDialog");
            if (ParentWindow != null)
                dialog.Owner = ParentWindow;
            dialog.ShowDialog();
        }

        private void DeleteSelected()
        {
            List<long> listIds = new List<long>(SelectedRecordIDs);
            if (listIds.Count == 0 || IsUserReadOnly)
                return;
            string sMessage = listIds.Count == 1 ? GetDeleteConfirmationMessage(listIds[0]) : GetDeleteConfirmationMultipleMessage(listIds);
            if (DialogPrompt.Show(ParentWindow, sMessage, App.GetString("Delete"), DialogPrompt.PromptType.YesNo) != DialogPrompt.PromptResult.Yes)
                return;
            SkipNextRefresh();
            if (listIds.Count == 1)
                OnDeleteRecord(listIds[0]);
            else
                OnDeleteRecords(listIds);
            RefreshList();
        }

        /// <summary>
        /// Id of the existing record an imported row updates: its id field if that record exists,
        /// else -1 (a new record). bRemoveID takes the id out of the values to store.
        /// </summary>
        protected long GetIDFromImportFields(Dictionary<string, object> record, bool bRemoveID = false)
        {
            if (record == null || string.IsNullOrEmpty(IDField) || !record.ContainsKey(IDField))
                return -1;
            object o = record[IDField];
            if (bRemoveID)
                record.Remove(IDField);
            long lID;
            // Export writes the id as "DPC_<id>".
            string sID = Convert.ToString(o, CultureInfo.InvariantCulture);
            if (sID.StartsWith("DPC_", StringComparison.Ordinal))
                sID = sID.Substring(4);
            if (o == null || !long.TryParse(sID, out lID) || lID <= 0)
                return -1;
            string sDisplay = GetRecordDisplayString(lID);
            return sDisplay != null && RecordExists(lID) ? lID : -1;
        }

        private bool RecordExists(long lID)
        {
            if (RecordTable != null && RecordTable.Columns.Contains(IDField))
                return RecordTable.Select(IDField + "=" + lID).Length > 0 || !string.IsNullOrEmpty(GetRecordDisplayString(lID));
            return !string.IsNullOrEmpty(GetRecordDisplayString(lID));
        }

        /// <summary>
        /// Links the records' contact names to contacts (by name) in the background table, with a
        /// progress text.
        /// </summary>
        protected void OnResolveContacts(BaseTable table, string sProgressStringName, bool bAllContacts)
        {
            bool bChanged = false;
            string sIdsField = (table as IContactLinkFields)?.GetMultiContactIdsField() ?? "multiContactIds";
            string sNamesField = (table as IContactLinkFields)?.GetMultiContactNamesField() ?? "multiContactNames";
            using (DataTable records = table.GetRecords(new string[] { table.GetIDField(), sIdsField, sNamesField }, null, null, null))
            {
                if (records != null)
                {
                    int i = 0;
                    foreach (DataRow row in records.Rows)
                    {
                        i++;
                        SearchingFieldText = App.GetString(sProgressStringName, i.ToString(), records.Rows.Count.ToString());
                        string sNames, sIds;
                        if (App.DB.ResolveContacts(row[sNamesField] as string, row[sIdsField] as string, out sNames, out sIds, null, null, bAllContacts)
                            && sIds != row[sIdsField] as string)
                        {
                            Dictionary<string, object> values = new Dictionary<string, object>();
                            values[sIdsField] = sIds;
                            values[sNamesField] = sNames;
                            table.UpdateRecord((long)row[table.GetIDField()], values);
                            bChanged = true;
                        }
                    }
                }
            }
            UpdateSearchingFieldText();
            OnResolveContactsCompleted(bChanged);
        }

        /// <summary>
        /// Imports vCalendar data dropped on the grid; true when the drop held some.
        /// </summary>
        protected bool OnDrop_VCAL(object sender, DragEventArgs e)
        {
            List<string> listVCal = new List<string>();
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                foreach (string sFile in files)
                {
                    string sExt = Path.GetExtension(sFile).ToLowerInvariant();
                    if ((sExt == ".ics" || sExt == ".vcs") && File.Exists(sFile))
                        listVCal.Add(File.ReadAllText(sFile));
                }
            }
            string sText = new DropData(e.Data).Data;
            if (listVCal.Count == 0 && sText != null && sText.TrimStart().StartsWith("BEGIN:VCALENDAR", StringComparison.InvariantCultureIgnoreCase))
                listVCal.Add(sText);
            if (listVCal.Count == 0)
                return false;
            foreach (string sVCal in listVCal)
            {
                List<Dictionary<string, object>> listRecords = VCalParser.Parse(sVCal);
                if (listRecords != null && listRecords.Count > 0)
                    VCalParser.AddVCALRecordsToDatabase(listRecords);
            }
            return true;
        }

        private void OnExport()
        {
            SaveFileDialog dialog = new SaveFileDialog() { Filter = "CSV (*.csv)|*.csv" + (string.IsNullOrEmpty(ExportFileFilter) ? "" : "|" + ExportFileFilter), FileName = PageDisplayName };
            if (dialog.ShowDialog(ParentWindow) != true)
                return;
            DataTable table = RecordTable;
            if (SelectedRecordIDs.Count > 1 && table != null)
            {
                table = table.Clone();
                foreach (DataRow row in RecordTable.Rows)
                {
                    if (row[IDField] is long lID && SelectedRecordIDs.Contains(lID))
                        table.ImportRow(row);
                }
            }
            if (table != null && !Path.GetExtension(dialog.FileName).Equals(".csv", StringComparison.InvariantCultureIgnoreCase)
                && ExportRecords(dialog.FileName, table.Rows.Cast<DataRow>().Where(r => r[IDField] is long).Select(r => (long)r[IDField]).ToList()))
                return;
            File.WriteAllText(dialog.FileName, ImportExportHelper.Export(table, GetImportExportFieldList()), System.Text.Encoding.UTF8);
        }

        private void OnImport()
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = "CSV (*.csv)|*.csv|" + App.GetString("AllFiles") + " (*.*)|*.*" };
            if (dialog.ShowDialog(ParentWindow) != true)
                return;
            string sFile = GetImportFileFromSelectedFileName(dialog.FileName);
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                return;
            List<Dictionary<string, object>> records = ImportExportHelper.Import(File.ReadAllText(sFile), GetImportExportFieldList());
            int iCount = 0;
            if (records != null)
            {
                App.DB.BeginTransaction();
                try
                {
                    foreach (Dictionary<string, object> record in records)
                    {
                        if (ImportRecord(record))
                            iCount++;
                    }
                }
                finally
                {
                    App.DB.CommitTransaction();
                }
            }
            OnImportComplete();
            DialogPrompt.Show(ParentWindow, App.GetString("ImportedXRecords", iCount.ToString()), PageDisplayName, DialogPrompt.PromptType.OK);
        }
        #endregion

        #region XAML handlers
        /// <summary>
        /// Right click on a column header: pick the columns the grid shows.
        /// </summary>
        protected void DataGridColumnHeader_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = new ContextMenu();
            List<string> listSelected = SelectedFields.Select(f => f.Field).ToList();
            foreach (FieldInfo field in Fields ?? GetFields() ?? new List<FieldInfo>())
            {
                MenuItem item = new MenuItem() { Header = field.Name, IsCheckable = true, IsChecked = listSelected.Contains(field.Field), Tag = field.Field };
                item.Click += (s, a) =>
                {
                    string sField = (string)((MenuItem)s).Tag;
                    if (((MenuItem)s).IsChecked)
                        listSelected.Add(sField);
                    else
                        listSelected.Remove(sField);
                    SaveColumnWidths();
                    GridSelectedFields = BaseTable.NormalizeList(string.Join(";", listSelected));
                    BuildColumns();
                };
                menu.Items.Add(item);
            }
            menu.PlacementTarget = sender as UIElement;
            menu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Delete removes the selected records, Enter opens the selected one.
        /// </summary>
        protected void DataGridRecords_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataGridControl == null || DataGridControl.IsKeyboardFocusWithin && Keyboard.FocusedElement is TextBox)
                return;
            if (e.Key == Key.Delete)
            {
                DeleteSelected();
                e.Handled = true;
            }
            else if (e.Key == Key.Return && SelectedRecordID > 0)
            {
                OnViewRecord(SelectedRecordID);
                e.Handled = true;
            }
        }

        protected void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridRow row && row.Item is DataRowView drv && drv[IDField] is long lID)
            {
                if (IsPicker)
                {
                    SelectedRecordIDs.Clear();
                    SelectedRecordIDs.Add(lID);
                    ParentWindow?.Close();
                }
                else
                {
                    EditRecord(lID);
                }
            }
        }

        /// <summary>
        /// Numbers the rows for the row number column.
        /// </summary>
        protected void DataGridRecords_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
        #endregion
    }
}
