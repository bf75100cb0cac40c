/*
 * Collects print options for a record type: which list report file to use, the scale, the date
 * range, and whether to print detail or notes. The static ShowDialog builds the dialog, shows it
 * modally, and returns the DialogReportOptionsCalendarResult set by OK, Cancel or Escape, or null
 * if the window was closed some other way. The constructor sets RecordType first, because both the
 * print caption in LoadValues and the report-folder scan in CalendarReportOptions depend on it.
 * That scan also records the detail report path, which GetProperReportFileName swaps in when
 * detail or notes are requested, and ScaleValue keeps ScalingOptions in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;

using QuaviRex.Database;
using QuaviRex.Prefs;
using QuaviRex.Options;
using QuaviRex.Extensions;


namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogReportOptionsCalendar.xaml
    /// </summary>
    public partial class DialogReportOptionsCalendar : BaseDialog
    {
        private const string TAG = "DialogReportOptions";

        /// <summary>
        /// Mirrors the selection in SelectedReportFile, which is the only code that writes it.
        /// </summary>
        private bool _isListReport = false;

        public bool IsListReport
        {
            get { return _isListReport; }
            set 
            { 
                _isListReport = value;
                OnPropertyChanged("IsListReport");
            }
        }

        private bool _printDetail = false;

        public bool PrintDetail
        {
            get { return _printDetail; }
            set 
            { 
                _printDetail = value;
                OnPropertyChanged("PrintDetail");
            }
        }

        private bool _printNotes = false;

        public bool PrintNotes
        {
            get { return _printNotes; }
            set 
            { 
                // The equality guard skips redundant notifications; IsListReport and PrintDetail
                // notify on every assignment.
                if (_printNotes != value)
                {
                    _printNotes = value;
                    OnPropertyChanged("PrintNotes");
                }
            }
        }

        /// <summary>
        /// These initializers run when the dialog is created, so the default range runs from
        /// midnight today to midnight tomorrow.
        /// </summary>
        private DateTime _fromDate = DateTime.Today;

        public DateTime FromDate
        {
            get { return _fromDate; }
            set 
            {
                if (_fromDate != value)
                {
                    _fromDate = value;
                    OnPropertyChanged("FromDate");
                }
            }
        }
        private DateTime _throughDate = DateTime.Today.AddDays(1);

        public DateTime ThroughDate
        {
            get { return _throughDate; }
            set 
            {
                if (_throughDate != value)
                {
                    _throughDate = value;
                    OnPropertyChanged("ThroughDate");
                }
            }
        }

        public enum PrintSelectionType
        {
            Selection,
            List
        }
        
        public enum ReportSelectionType
        {
            DayView,
            WeekView,
            MonthView,
            List
        }
        /// <summary>
        /// Defaults to List and is passed through unchanged into every result this dialog builds.
        /// </summary>
        private PrintSelectionType _SelectionType = PrintSelectionType.List;

        public PrintSelectionType SelectionType
        {
            get { return _SelectionType; }
            set { _SelectionType = value;
            OnPropertyChanged("SelectionType");
            }
        }

        private string _PrintRecordType;

        /// <summary>
        /// The text to be shown near OK for print based on RecordType
        /// </summary>
        public string PrintRecordType
        {
            get
            {
                return _PrintRecordType;
            }
            set
            {
                _PrintRecordType = value;
                OnPropertyChanged("PrintRecordType");
            }
        }

        /// <summary>
        /// Must be set before LoadValues or the first read of CalendarReportOptions, because both
        /// branch on it or build a path from it.
        /// </summary>
        private BaseTable.RecordType RecordType;

        private List<BaseOption<string>> _CalendarReportOptions;
        /// <summary>
        /// Set only as a side effect of the first read of CalendarReportOptions, and stays null if
        /// no file name contains "Detail".
        /// </summary>
        private string _DetailReportFileName;
        public List<BaseOption<string>> CalendarReportOptions
        {
            get
            {
                if (_CalendarReportOptions == null)
                {
                    _CalendarReportOptions = new List<BaseOption<string>>();
                    // Only the top folder is searched for .xaml files; the folder comes from
                    // App.GetReportPath for this record type.
                    string[] sReports = Directory.GetFiles(App.GetReportPath(RecordType, true), "*.xaml");
                    if (sReports != null && sReports.Length > 0)
                    {
                        foreach (string sReport in sReports)
                        {
                            FileInfo fi = new FileInfo(sReport);
                            string sFriendlyName = fi.Name;
                            // Builds a display name: "month_list.xaml" loses ".xaml" (matched
                            // case-insensitively), turns "_" into spaces, and then passes through
                            // CapitalizeEachWord.
                            sFriendlyName = sFriendlyName.Replace(fi.Extension, "", StringComparison.InvariantCultureIgnoreCase);
                            sFriendlyName = sFriendlyName.Replace("_", " ");
                            sFriendlyName = sFriendlyName.CapitalizeEachWord();
                            // Contains is case-sensitive, so matching relies on the casing after
                            // CapitalizeEachWord; "List" files become options valued with their
                            // full path, a later "Detail" file overwrites an earlier one, and any
                            // other file is ignored.
                            if (sFriendlyName.Contains("List"))
                            {
                                _CalendarReportOptions.Add(new BaseOption<string>(sFriendlyName, sReport));
                            }
                            else if (sFriendlyName.Contains("Detail"))
                            {
                                _DetailReportFileName = sReport;
                            }
                        }
                    }
                }
                return _CalendarReportOptions;
            }
        }

        private string _SelectedReportFile;

        public string SelectedReportFile
        {
            get { return _SelectedReportFile; }
            set 
            {
                _SelectedReportFile = value;
                OnPropertyChanged("SelectedReportFile");   
                // Compares the stored value with a literal, so IsListReport becomes true only when
                // the value assigned is exactly "List View".
                if (_SelectedReportFile == "List View")
                    IsListReport = true;
                else
                    IsListReport = false;
            }
        }

        private List<BaseOption<long>> _ScalingOptions;
        public List<BaseOption<long>> ScalingOptions
        {
            get
            {
                if (_ScalingOptions == null)
                {
                    _ScalingOptions = new List<BaseOption<long>>();
                    // Fixed presets in ascending order; the ScaleValue setter depends on this
                    // order when it inserts a new value.
                    long[] alScaleValues = new long[] { 25, 50, 60, 70, 80, 90, 100, 125, 150, 200 };
                    foreach (long lScale in alScaleValues)
                    {
                        _ScalingOptions.Add(new BaseOption<long>(App.GetString("PercentX", lScale.ToString()), lScale));
                    }
                }
                return _ScalingOptions;
            }
        }

        private long _ScaleValue = 100;

        public long ScaleValue
        {
            get { return _ScaleValue; }
            set 
            {
                bool doesValueExist = false;
                int position = 0;
                // Finds the value or its sorted slot: position ends one past the last option
                // smaller than the value.
                for (int i = 0,x = ScalingOptions.Count; i < x; i++)
                {
                    BaseOption<long> op = ScalingOptions[i];
                    if (op.Value == value)
                    {
                        doesValueExist = true;
                        break;
                    }
                    if (op.Value < value)
                    {
                        position = i + 1;
                    }
                }
                // Examples: 75 is missing and 25, 50, 60 and 70 are smaller, so position is 4 and
                // it is inserted before 80; 300 gives position 10 and is appended; setting 75
                // again finds it, so nothing is duplicated.
                if (!doesValueExist)
                {
                    BaseOption<long> newOp = new BaseOption<long>(App.GetString("PercentX", value.ToString()), value);
                    if (position >= 0) ScalingOptions.Insert(position, newOp);
                    else ScalingOptions.Add(newOp);
                    OnPropertyChanged("ScalingOptions");
                }
                _ScaleValue = value;
                OnPropertyChanged("ScaleValue");
            }
        }


        /// <summary>
        /// A plain result holder; the initializers are overwritten by the constructor, which takes
        /// every field.
        /// </summary>
        public class DialogReportOptionsCalendarResult
        {
            public bool Result;
            public string ReportFile;
            public DateTime ReportStartDate;
            public DateTime ReportEndDate;
            public PrintSelectionType SelectionType = PrintSelectionType.List;
            public long ScaleValue = 100;
            public bool IncludeNotes = true;

            public DialogReportOptionsCalendarResult(bool bResult, PrintSelectionType selectionType, string sReportFile, long lScaleValue, DateTime dtStart, DateTime dtEnd, bool bIncludeNotes)
            {
                Result = bResult;
                SelectionType = selectionType;
                ReportFile = sReportFile;
                ScaleValue = lScaleValue;
                ReportStartDate = dtStart;
                ReportEndDate = dtEnd;
                IncludeNotes = bIncludeNotes;
            }
        }

        /// <summary>
        /// Stays null unless OK, Cancel or Escape assigned it, and ShowDialog returns it as is.
        /// </summary>
        private DialogReportOptionsCalendarResult Result;

        public DialogReportOptionsCalendar(BaseTable.RecordType recordType, long lScaleValue)
        {
            InitializeComponent();
            RecordType = recordType;
            LoadValues();
            DataContext = this;
            // The first listed report becomes the default selection; its Value is the full file
            // path, not the display name.
            if (CalendarReportOptions != null && CalendarReportOptions.Count > 0)
                SelectedReportFile = CalendarReportOptions[0].Value;
            // Swaps in the detail report when detail or notes is already on, which relies on the
            // CalendarReportOptions read just above having set _DetailReportFileName.
            if (PrintDetail || PrintNotes) SelectedReportFile = _DetailReportFileName;
            // Set last so that a scale missing from the presets is inserted into ScalingOptions
            // before the bindings read it.
            ScaleValue = lScaleValue;
        }

        private string GetProperReportFileName()
        {
            string sSelectedReportFile = SelectedReportFile;
            // The swap needs a selection to exist: with no report selected the result stays null
            // even when detail or notes is requested, and the result may also be null if no detail
            // file was found.
            if (sSelectedReportFile != null && (PrintDetail || PrintNotes))
            {
                sSelectedReportFile = _DetailReportFileName;
            }
            return sSelectedReportFile;
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads a non-transparent form of the floating theme into this window's own Resources
            // before focusing OK.
            GeneralPrefs.ThemeOption ThemeToUse = GeneralPrefs.GetNonTransparentTheme(App.Prefs.General.ThemeFloating);
            App.CurrentApp.LoadTheme(ThemeToUse, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, Resources, true);
            ButtonOK.Focus();
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the preview phase, so Escape closes the dialog before any focused child
            // control sees the key; like Cancel, it records a false result that still carries the
            // current choices.
            if (e.Key == Key.Escape)
            {
                Result = new DialogReportOptionsCalendarResult(false, SelectionType, GetProperReportFileName(), ScaleValue, FromDate, ThroughDate, PrintNotes);
                Close();
                e.Handled = true;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // The result is captured before Close so that ShowDialog can return it after the modal
            // loop ends.
            Result = new DialogReportOptionsCalendarResult(true, SelectionType, GetProperReportFileName(), ScaleValue, FromDate, ThroughDate, PrintNotes);
            Close();
            e.Handled = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = new DialogReportOptionsCalendarResult(false, SelectionType, GetProperReportFileName(), ScaleValue, FromDate, ThroughDate, PrintNotes);
            Close();
            e.Handled = true;
        }

        private void LoadValues()
        {
            // Picks the localized caption shown near OK; any record type without its own case
            // falls back to the generic PrintRecord text.
            switch (RecordType)
            {
                case BaseTable.RecordType.Contact:
                    PrintRecordType = App.GetString("PrintContact");
                    break;
                case BaseTable.RecordType.Event:
                    PrintRecordType = App.GetString("PrintCalendar");
                    break;
                case BaseTable.RecordType.Task:
                    PrintRecordType = App.GetString("PrintTask");
                    break;
                case BaseTable.RecordType.Memo:
                    PrintRecordType = App.GetString("PrintMemo");
                    break;
                case BaseTable.RecordType.Expense:
                    PrintRecordType = App.GetString("PrintExpense");
                    break;
                case BaseTable.RecordType.History:
                    PrintRecordType = App.GetString("PrintHistory");
                    break;
                case BaseTable.RecordType.Deal:
                    PrintRecordType = App.GetString("PrintDeal");
                    break;
                default:
                    PrintRecordType = App.GetString("PrintRecord");
                    break;
            }
        }

        public static DialogReportOptionsCalendarResult ShowDialog(Window owner, BaseTable.RecordType recordType, long lScaleValue = 100)
        {
            DialogReportOptionsCalendar dlg = new DialogReportOptionsCalendar(recordType, lScaleValue);
            // Repeats the assignment the constructor already made, so RecordType is the same
            // either way.
            dlg.RecordType = recordType;
            if (owner != null) dlg.Owner = owner;
            // Blocks until the window closes; the same method name with no arguments resolves to
            // Window's instance ShowDialog.
            dlg.ShowDialog();

            return dlg.Result;
        }
    }
}
