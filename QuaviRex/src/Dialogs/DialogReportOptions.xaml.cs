/*
 * Shows a modal print-options dialog. The user picks a report layout, whether to print the
 * selection or the list, a scale, an envelope size, a return address and a date range, and the
 * static ShowDialog returns these choices as a DialogReportOptionsResult. ShowDialog builds the
 * dialog, whose constructor fills the report list and preselects one, then applies caller
 * parameters and preferences on top before showing it. Each assignment to SelectedReportFile
 * reruns four Verify methods that decide which controls are visible, which DateRangeType applies
 * and which default dates are filled in. Date changes are mapped back to a quick duration option,
 * and choosing a quick option rewrites the dates, with IgnoreDurationCalculation keeping the two
 * directions from feeding each other. OK, Cancel and Escape store a CreateResult snapshot in
 * Result, which ShowDialog returns once the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Data;
using QuaviRex.Database;
using QuaviRex.Options;
using QuaviRex.Helpers;
using QuaviRex.Extensions;
using QuaviRex.Prefs;
using QuaviRex.Pages.ContactPages;
using System.Collections.ObjectModel;
using QuaviRex.Controls;
using System.Printing;
using RecordType = QuaviRex.Database.BaseTable.RecordType;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogReportOptions.xaml
    /// </summary>
    public partial class DialogReportOptions : BaseDialog
    {
        private const string TAG = "DialogReportOptions";

        private string _PrintRecordType;
        private string _PrintListType;

        /// <summary>
        /// The record type the dialog was opened for, set once in the constructor. It picks the
        /// label texts in LoadValues and the report folders scanned by ReportOptions, while each
        /// option carries its own TargetRecordType, which can differ, for example for Event or Task
        /// reports offered from a Contact dialog.
        /// </summary>
        private RecordType RecordType;

        /// <summary>
        /// Starts false, so the selection/list choice stays hidden until ShowDialog copies
        /// AllowSelectionType from the parameters.
        /// </summary>
        private bool _AllowSelectionType = false;
        /// <summary>
        /// Assigned only by the OK, Cancel and Escape handlers. If the window is closed any other
        /// way it stays null and ShowDialog returns null, so callers must check it before reading
        /// its fields.
        /// </summary>
        private DialogReportOptionsResult Result;

        /// <summary>
        /// Lazy cache of the combo-box entries, built on the first read of ReportOptions. The build
        /// reads IsGrid and RecordType, so both must be set before that first read, which is why
        /// the constructor assigns them before touching ReportOptions or setting DataContext.
        /// </summary>
        private List<ReportOptionInfo> _ReportOptions = null;
        /// <summary>
        /// Holds the Value of the chosen ReportOptionInfo. That is a full path for a file-based
        /// report, or the name of a ReportHelper.ReportOption value for a built-in view such as
        /// EventDayView. It stays empty until the constructor or ShowDialog picks one.
        /// </summary>
        private string _SelectedReportFile = string.Empty;

        /// <summary>
        /// Both lists are built lazily by their getters. ScalingOptions can grow when ScaleValue is
        /// given a percentage that is not among the presets.
        /// </summary>
        private List<BaseOption<long>> _ScalingOptions = null;
        private List<BaseOption<PageMediaSizeName>> _EnvelopeSizeOptions = null;

        /// <summary>
        /// When true, ReportOptions offers only the single grid-view entry and no report files are
        /// scanned. It has to be set before ReportOptions is first read, because the list is
        /// cached.
        /// </summary>
        public bool IsGrid = false;

        /// <summary>
        /// CreateResult forces Selection whenever the chosen report is an envelope, whatever value
        /// the dialog shows.
        /// </summary>
        public enum PrintSelectionType
        {
            Selection,
            List
        }
        /// <summary>
        /// Defaults to List; ShowDialog overwrites it with the caller's DefaultSelectionType.
        /// </summary>
        private PrintSelectionType _SelectionType = PrintSelectionType.List;
        public PrintSelectionType SelectionType
        {
            get { return _SelectionType; }
            set
            {
                _SelectionType = value;
                OnPropertyChanged("SelectionType");
            }
        }

        /// <summary>
        /// Localized label for the selection choice, filled by LoadValues according to RecordType;
        /// PrintListType below holds the matching list label.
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

        public string PrintListType
        {
            get
            {
                return _PrintListType;
            }
            set
            {
                _PrintListType = value;
                OnPropertyChanged("PrintListType");
            }
        }

        /// <summary>
        /// Setting this recomputes ShowSelectionType at once, because that visibility depends on
        /// this flag together with the currently selected option.
        /// </summary>
        public bool AllowSelectionType
        {
            get
            {
                return _AllowSelectionType;
            }
            set
            {
                _AllowSelectionType = value;
                VerifyShowSelectionType();
            }
        }

        /// <summary>
        /// The getter builds the list once. In grid mode it holds a single GridView entry.
        /// Otherwise it scans the report folder of each relevant record type for XAML layouts and
        /// reads each file for flag markers. It drops note and history reports when registration
        /// does not allow them, and for events appends four built-in calendar views after the
        /// files.
        /// </summary>
        public List<ReportOptionInfo> ReportOptions
        {
            get
            {
                if (_ReportOptions == null)
                {
                    _ReportOptions = new List<ReportOptionInfo>();

                    if (IsGrid)
                    {
                        _ReportOptions.Add(new ReportOptionInfo(App.GetString("MenuGrid"), ReportHelper.ReportOption.GridView, RecordType));
                    }
                    else
                    {
                        // The dialog's own record type is scanned first. A Contact dialog also
                        // scans the Event and Task folders, so the list can mix contact, event and
                        // task reports, each with its TargetRecordType set to the folder it came
                        // from.
                        List<RecordType> listRecordTypes = new List<RecordType>();
                        listRecordTypes.Add(RecordType);
                        if (RecordType == RecordType.Contact)
                        {
                            listRecordTypes.Add(RecordType.Event);
                            listRecordTypes.Add(RecordType.Task);
                        }

                        foreach (RecordType targetRecordType in listRecordTypes)
                        {
                            // Directory.GetFiles throws if the folder does not exist, and the
                            // order it returns is not guaranteed to be sorted. That order becomes
                            // the combo order and decides which Detail or List report the
                            // constructor preselects.
                            string[] sFiles = Directory.GetFiles(App.GetReportPath(targetRecordType, true), "*.xaml");
                            if (sFiles != null && sFiles.Length > 0)
                            {
                                foreach (string sFile in sFiles)
                                {
                                    FileInfo fileInfo = new FileInfo(sFile);
                                    // The display name is the file name with its extension removed
                                    // and underscores turned into spaces before CapitalizeEachWord
                                    // runs, so contact_detail.xaml becomes "contact detail" first.
                                    // The option's Value is the full file path.
                                    ReportOptionInfo reportOptionInfo = new ReportOptionInfo(fileInfo.Name.Replace(fileInfo.Extension, "", StringComparison.InvariantCultureIgnoreCase).Replace("_", " ").CapitalizeEachWord(), sFile, targetRecordType);

                                    // Flags are found by plain case-insensitive substring search
                                    // of the whole file. A marker only counts when written exactly
                                    // as below, with the same key, quoting and True value, and a
                                    // matching string inside an XML comment counts as well.
                                    string sFileData = File.ReadAllText(sFile);
                                    if (!string.IsNullOrWhiteSpace(sFileData))
                                    {
                                        if (sFileData.IndexOf("<system:Boolean x:Key=\"ContactNoteReport\">True</system:Boolean>", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                        {
                                            reportOptionInfo.IsContactNoteReport = true;
                                        }

                                        if (sFileData.IndexOf("<system:Boolean x:Key=\"ContactHistoryReport\">True</system:Boolean>", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                        {
                                            reportOptionInfo.IsContactHistoryReport = true;
                                        }

                                        if (sFileData.IndexOf("<system:Boolean x:Key=\"Envelope\">True</system:Boolean>", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                        {
                                            reportOptionInfo.IsEnvelope = true;
                                        }
                                    }

                                    // Note and history reports are left out entirely unless one of
                                    // the two registration flags is set; when kept, they always
                                    // show the date range picker.
                                    if (reportOptionInfo.IsContactNoteReport || reportOptionInfo.IsContactHistoryReport)
                                    {
                                        if (Registration.IsDPCExpress == false && Registration.IsDPCPro == false)
                                        {
                                            continue;
                                        }

                                        reportOptionInfo.ShowDateRangePicker = true;
                                    }

                                    _ReportOptions.Add(reportOptionInfo);
                                }
                            }

                            // After the Event folder's files, the four built-in calendar views are
                            // appended in the order day, week, week stack, month. Their Value is
                            // the ReportOption name, which ShowDialog can match with
                            // DefaultOption.ToString().
                            if (targetRecordType == RecordType.Event)
                            {
                                // With iTranslateday fixed at 1, every name below goes through the
                                // CalendarReportNameX string with the view name as its argument;
                                // the else branches use the bare view name.
                                int iTranslateday = 1;
                                string sName = null;

                                if (iTranslateday != 0)
                                {
                                    sName = App.GetString("CalendarReportNameX", App.GetString("DayView"));
                                }
                                else
                                {
                                    sName = App.GetString("DayView");
                                }
                                _ReportOptions.Add(new ReportOptionInfo(sName, ReportHelper.ReportOption.EventDayView, targetRecordType));
                                if (iTranslateday != 0)
                                {
                                    sName = App.GetString("CalendarReportNameX", App.GetString("WeekView"));
                                }
                                else
                                {
                                    sName = App.GetString("WeekView");
                                }
                                _ReportOptions.Add(new ReportOptionInfo(sName, ReportHelper.ReportOption.EventWeekView, targetRecordType));

                                if (iTranslateday != 0)
                                {
                                    sName = App.GetString("CalendarReportNameX", App.GetString("WeekStack"));
                                }
                                else
                                {
                                    sName = App.GetString("WeekStack");
                                }
                                _ReportOptions.Add(new ReportOptionInfo(sName, ReportHelper.ReportOption.EventWeekGridView, targetRecordType));

                                if (iTranslateday != 0)
                                {
                                    sName = App.GetString("CalendarReportNameX", App.GetString("MonthView"));
                                }
                                else
                                {
                                    sName = App.GetString("MonthView");
                                }
                                _ReportOptions.Add(new ReportOptionInfo(sName, ReportHelper.ReportOption.EventMonthView, targetRecordType));
                            }
                        }
                    }
                }

                return _ReportOptions;
            }
        }

        public string SelectedReportFile
        {
            get
            {
                return _SelectedReportFile;
            }
            set
            {
                _SelectedReportFile = value;
                OnPropertyChanged("SelectedReportFile");

                // Order matters: VerifyDurationOptions sets RangeType before
                // VerifyShowDateRangePicker may assign default dates, so those date changes are
                // matched against the new range type's quick options. All four read
                // SelectedOption, which comes from the combo box rather than from this string, so
                // they see the new option only once the combo's SelectedItem matches it.
                VerifyShowPrintDetailsNotes();
                VerifyDurationOptions();
                VerifyShowSelectionType();
                VerifyShowDateRangePicker();
                
            }
        }

        /// <summary>
        /// Read straight from the combo box, not derived from SelectedReportFile. It is null when
        /// the combo has no selection, and every caller in this class checks for that.
        /// </summary>
        public ReportOptionInfo SelectedOption
        {
            get
            {
                return ComboReportOptions.SelectedItem as ReportOptionInfo;
            }
        }

        /// <summary>
        /// Ten preset percentages in ascending order, each labelled with the PercentX string. The
        /// ascending order is what lets ScaleValue insert a custom value at the right place.
        /// </summary>
        public List<BaseOption<long>> ScalingOptions
        {
            get
            {
                if (_ScalingOptions == null)
                {
                    _ScalingOptions = new List<BaseOption<long>>();
                    long[] longs = new long[] { 25, 50, 60, 70, 80, 90, 100, 125, 150, 200 };

                    foreach (long val in longs)
                    {
                        _ScalingOptions.Add(new BaseOption<long>(App.GetString("PercentX", val.ToString()), val));
                    }
                }

                return _ScalingOptions;
            }
        }

        private long _ScaleValue = 100;
        /// <summary>
        /// A value missing from the list is added as a new option at its sorted position before
        /// being stored, so any scale passed in by the caller can be shown in the combo.
        /// </summary>
        public long ScaleValue
        {
            get
            {
                return _ScaleValue;
            }
            set
            {
                // insertAfter ends one past the last preset smaller than the value. For 75 the
                // smaller presets are 25 to 70 at indexes 0 to 3, so it becomes 4 and 75 goes
                // before 80. A value of 10 gives 0 and goes first; 300 gives 10, the list's count,
                // so it is appended.
                bool bFound = false;
                int insertAfter = 0;
                for (int i = 0, count = ScalingOptions.Count; i < count; i++)
                {
                    var option = ScalingOptions[i];
                    if (option.Value == value)
                    {
                        bFound = true;
                        break;
                    }
                    else if (option.Value < value)
                    {
                        insertAfter = i + 1;
                    }
                }

                if (!bFound)
                {
                    var newOption = new BaseOption<long>(App.GetString("PercentX", value.ToString()), value);
                    if (insertAfter >= 0)
                    {
                        ScalingOptions.Insert(insertAfter, newOption);
                    }
                    else
                    {
                        ScalingOptions.Add(newOption);
                    }
                    // The list is the same instance after the insert; the notification asks
                    // bindings to read ScalingOptions again.
                    OnPropertyChanged("ScalingOptions");
                }

                _ScaleValue = value;
                OnPropertyChanged("ScaleValue");
            }
        }


        /// <summary>
        /// Two envelope sizes, ISO C6 and North American number 10. EnvelopeSizeValue defaults to
        /// the C6 entry, and CreateResult copies it into every result, envelope or not.
        /// </summary>
        public List<BaseOption<PageMediaSizeName>> EnvelopeSizeOptions
        {
            get
            {
                if (_EnvelopeSizeOptions == null)
                {
                    _EnvelopeSizeOptions = new List<BaseOption<PageMediaSizeName>>();

                    _EnvelopeSizeOptions.Add(new BaseOption<PageMediaSizeName>(App.GetString("EnvelopeSize6"), PageMediaSizeName.ISOC6Envelope));
                    _EnvelopeSizeOptions.Add(new BaseOption<PageMediaSizeName>(App.GetString("EnvelopeSize10"), PageMediaSizeName.NorthAmericaNumber10Envelope));
                }

                return _EnvelopeSizeOptions;
            }
        }

        private PageMediaSizeName _EnvelopeSizeValue = PageMediaSizeName.ISOC6Envelope;
        public PageMediaSizeName EnvelopeSizeValue
        {
            get
            {
                return _EnvelopeSizeValue;
            }
            set
            {
                _EnvelopeSizeValue = value;
                OnPropertyChanged("EnvelopeSizeValue");
            }
        }

        /// <summary>
        /// Default true; ShowDialog copies the caller's ShowReportOptions over it.
        /// </summary>
        public bool ShowReportOptions
        {
            get { return (bool)GetValue(ShowReportOptionsProperty); }
            set { SetValue(ShowReportOptionsProperty, value); }
        }
        public static readonly DependencyProperty ShowReportOptionsProperty =
            DependencyProperty.Register("ShowReportOptions", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(true));


        /// <summary>
        /// Starts true but is recalculated by VerifyShowSelectionType whenever AllowSelectionType
        /// or the selected report changes, and once more when the window loads.
        /// </summary>
        public bool ShowSelectionType
        {
            get { return (bool)GetValue(ShowSelectionTypeProperty); }
            set { SetValue(ShowSelectionTypeProperty, value); }
        }
        public static readonly DependencyProperty ShowSelectionTypeProperty =
            DependencyProperty.Register("ShowSelectionType", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(true));


        /// <summary>
        /// Set by ComboReportOptions_SelectionChanged from the selected option. After closing,
        /// ShowDialog reads it to decide whether to save the return address back to preferences.
        /// </summary>
        public bool IsEnvelope
        {
            get { return (bool)GetValue(IsEnvelopeProperty); }
            set { SetValue(IsEnvelopeProperty, value); }
        }
        public static readonly DependencyProperty IsEnvelopeProperty =
            DependencyProperty.Register("IsEnvelope", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(false));


        /// <summary>
        /// Seeded from the contact preferences by ShowDialog and replaced by
        /// ButtonReturnAddress_Click. It is written back to preferences only when the dialog ends
        /// with OK while an envelope report is selected.
        /// </summary>
        public string ReturnAddress
        {
            get { return (string)GetValue(ReturnAddressProperty); }
            set { SetValue(ReturnAddressProperty, value); }
        }
        public static readonly DependencyProperty ReturnAddressProperty =
            DependencyProperty.Register("ReturnAddress", typeof(string), typeof(DialogReportOptions), new PropertyMetadata(null));



        /// <summary>
        /// Recomputed from the selected option by VerifyShowDateRangePicker; CreateResult copies
        /// the dates into the result only while this is true.
        /// </summary>
        public bool ShowDateRangePicker
        {
            get { return (bool)GetValue(ShowDateRangePickerProperty); }
            set { SetValue(ShowDateRangePickerProperty, value); }
        }
        public static readonly DependencyProperty ShowDateRangePickerProperty =
            DependencyProperty.Register("ShowDateRangePicker", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(false));



        /// <summary>
        /// MinValue means no start date. The change callback feeds UpdateDurationOptionValue, which
        /// ignores the range while either date still holds its sentinel.
        /// </summary>
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }
        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register("StartDate", typeof(DateTime), typeof(DialogReportOptions), new PropertyMetadata(DateTime.MinValue, StartDateChanged));



        /// <summary>
        /// MaxValue means no end date; as with StartDate, each change reruns
        /// UpdateDurationOptionValue.
        /// </summary>
        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }
        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime), typeof(DialogReportOptions), new PropertyMetadata(DateTime.MaxValue, EndDateChanged));



        /// <summary>
        /// True when the selected report targets tasks. VerifyShowDateRangePicker then leaves unset
        /// dates alone, and ShowDialog keeps a MinValue end date instead of defaulting it to one
        /// month after the start.
        /// </summary>
        public bool ShowNotSetForDates
        {
            get { return (bool)GetValue(ShowNotSetForDatesProperty); }
            set { SetValue(ShowNotSetForDatesProperty, value); }
        }
        public static readonly DependencyProperty ShowNotSetForDatesProperty =
            DependencyProperty.Register("ShowNotSetForDates", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(false));



        /// <summary>
        /// The user's choice to include details, registered under the name PrintDetails.
        /// ShowPrintDetails below only says whether the chosen layout offers the choice.
        /// </summary>
        public bool ShowDetails
        {
            get { return (bool)GetValue(PrintDetailsProperty); }
            set { SetValue(PrintDetailsProperty, value); }
        }
        public static readonly DependencyProperty PrintDetailsProperty =
            DependencyProperty.Register("PrintDetails", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(false));




        /// <summary>
        /// Same pattern for notes: registered as PrintNotes and copied into the result by
        /// CreateResult.
        /// </summary>
        public bool ShowNotes
        {
            get { return (bool)GetValue(PrintNotesProperty); }
            set { SetValue(PrintNotesProperty, value); }
        }
        public static readonly DependencyProperty PrintNotesProperty =
            DependencyProperty.Register("PrintNotes", typeof(bool), typeof(DialogReportOptions), new PropertyMetadata(false));



        /// <summary>
        /// Set only by VerifyShowPrintDetailsNotes; true when the selected layout file references
        /// DetailsVisibility.
        /// </summary>
        private bool _ShowPrintDetails = false;
        public bool ShowPrintDetails
        {
            get
            {
                return _ShowPrintDetails;
            }
            set
            {
                _ShowPrintDetails = value;
                OnPropertyChanged("ShowPrintDetails");
            }
        }

        /// <summary>
        /// Set only by VerifyShowPrintDetailsNotes; true when the selected layout file references
        /// NoteVisibility.
        /// </summary>
        private bool _ShowPrintNotes = false;
        public bool ShowPrintNotes
        {
            get
            {
                return _ShowPrintNotes;
            }
            set
            {
                _ShowPrintNotes = value;
                OnPropertyChanged("ShowPrintNotes");
            }
        }

        /// <summary>
        /// Last span between EndDate and StartDate, kept up to date by ShowDialog and the date
        /// picker handlers. When a new date would invert the range, the other end is moved by this
        /// span. It starts at zero.
        /// </summary>
        private TimeSpan Duration = new TimeSpan(0, 0, 0);
        /// <summary>
        /// Lazily built for the current RangeType. VerifyDurationOptions clears it when the range
        /// type changes, so the next read rebuilds it.
        /// </summary>
        private ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> _DurationOptions;
        /// <summary>
        /// -1 means the current dates match none of the quick options.
        /// </summary>
        private long _DurationOptionValue = -1;
        /// <summary>
        /// True only while OnDurationOptionValueChanged writes StartDate and EndDate. Their change
        /// callbacks then skip UpdateDurationOptionValue, so they do not replace the value being
        /// applied midway.
        /// </summary>
        private bool IgnoreDurationCalculation = false;

        /// <summary>
        /// Applies the chosen quick option to the dates. A value of -1, or one not in the current
        /// DurationOptions (for example one left over from another range type), changes nothing.
        /// Daily and List add the value in days to StartDate. Weekly snaps StartDate to the week
        /// start and ends on the last shown day of the value-th week. Monthly snaps StartDate to
        /// the 1st and ends the day before value months later. Yearly and None leave the dates as
        /// they are.
        /// </summary>
        private void OnDurationOptionValueChanged()
        {
            if (DurationOptionValue == -1)
            {
                return;
            }

            bool bFoundInList = false;
            foreach (var item in DurationOptions)
            {
                if (item.Value == DurationOptionValue)
                {
                    bFoundInList = true;
                    break;
                }
            }

            if (!bFoundInList)
            {
                return;
            }

            IgnoreDurationCalculation = true;

            switch (RangeType)
            {
                case DateRangeType.Daily:
                    {
                        // Daily values are one less than the labelled day count: the 1-day option
                        // holds 0, so EndDate equals StartDate, and the 3-day option holds 2.
                        EndDate = StartDate.AddDays(DurationOptionValue);
                        break;
                    }
                case DateRangeType.Weekly:
                    {
                        // With a Monday week start, a Wednesday start and value 2 moves StartDate
                        // to that Monday and adds 13 days to reach the Sunday of the following
                        // week. With seven days shown, GetLastDayOfWeek keeps that Sunday.
                        StartDate = GetFirstDayOfWeek(StartDate);
                        EndDate = GetLastDayOfWeek(StartDate.AddDays(DurationOptionValue * 7 - 1));
                        break;
                    }
                case DateRangeType.Monthly:
                    {
                        if (StartDate.Day != 1)
                        {
                            // Keeps the time of day and Kind; only the day changes to 1.
                            StartDate = new DateTime(StartDate.Year, StartDate.Month, 1, StartDate.Hour, StartDate.Minute, StartDate.Second, StartDate.Millisecond, StartDate.Kind);
                        }

                        // Starting on the 1st, value 3 gives the 1st three months later minus one
                        // day, which is the last day of the third month counted from the start.
                        EndDate = StartDate.AddMonths((int)DurationOptionValue).AddDays(-1);
                        break;
                    }
                case DateRangeType.List:
                    {
                        EndDate = StartDate.AddDays(DurationOptionValue);
                        break;
                    }
            }


            IgnoreDurationCalculation = false;
        }

        /// <summary>
        /// The static callback only forwards to the instance; a change on any other object type
        /// does nothing.
        /// </summary>
        private static void StartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DialogReportOptions dialog = d as DialogReportOptions;
            if (dialog != null)
            {
                dialog.StartDateChanged();
            }
        }

        private static void EndDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DialogReportOptions dialog = d as DialogReportOptions;
            if (dialog != null)
            {
                dialog.EndDateChanged();
            }
        }

        private void StartDateChanged()
        {
            UpdateDurationOptionValue();
        }

        private void EndDateChanged()
        {
            UpdateDurationOptionValue();
        }

        /// <summary>
        /// Works out which quick option, if any, the current dates match and stores it in
        /// DurationOptionValue, the reverse of OnDurationOptionValueChanged. It does nothing while
        /// that method is writing dates, or while either date is still a sentinel. A duration that
        /// matches no option, and any Yearly or None range, ends as -1.
        /// </summary>
        private void UpdateDurationOptionValue()
        {
            if (IgnoreDurationCalculation)
            {
                return;
            }

            if (StartDate == DateTime.MinValue || EndDate == DateTime.MaxValue)
            {
                return;
            }

            long duration = -1;

            switch (RangeType)
            {
                case DateRangeType.Daily:
                    {
                        // TotalDays is truncated, so an end 1.5 days after the start counts as 1
                        // and matches the 2-day option. When that changes DurationOptionValue,
                        // applying it rewrites EndDate to exactly one day after StartDate.
                        duration = (long)(EndDate - StartDate).TotalDays;
                        break;
                    }

                case DateRangeType.Weekly:
                    {
                        // Both ends are snapped to their week start, then counted in 7-day steps.
                        // With a Monday week start, a Monday start and a Saturday end 12 days
                        // later give week starts 7 days apart, so the loop runs once and duration
                        // is 2.
                        DateTime dtTempStart = GetFirstDayOfWeek(StartDate);
                        DateTime dtTempEnd = GetFirstDayOfWeek(EndDate);

                        duration = 1;
                        while (dtTempEnd > dtTempStart)
                        {
                            duration++;
                            dtTempEnd = dtTempEnd.AddDays(-7);
                        }
                        break;
                    }

                case DateRangeType.Monthly:
                    {
                        // Only a range running from a 1st to the last day of a month can match.
                        // The loop steps the end back one month at a time until it reaches the
                        // start's month. The 1st of a month to the last day of the same month
                        // gives 1, and to the last day two months later gives 3, including across
                        // a year change.
                        if (StartDate.Day == 1)
                        {
                            if (EndDate.Day == DateTime.DaysInMonth(EndDate.Year, EndDate.Month))
                            {
                                int iCount = 1;
                                DateTime dtTemp = EndDate;
                                while (dtTemp.Year > StartDate.Year || dtTemp.Month > StartDate.Month)
                                {
                                    iCount++;
                                    dtTemp = dtTemp.AddMonths(-1);
                                }

                                duration = iCount;
                            }
                        }
                        break;
                    }

                // List ranges are counted in whole days like Daily, so an end 10, 20 or 30 whole
                // days after the start selects a quick option.
                case DateRangeType.List:
                    {
                        duration = (long)(EndDate - StartDate).TotalDays;
                        break;
                    }
            }

            bool bFoundInList = false;
            foreach (QuickOptionsHorizontalBar.QuickOptionItem durationOption in DurationOptions)
            {
                if ((long)durationOption.Value == duration)
                {
                    bFoundInList = true;
                    break;
                }
            }

            if (bFoundInList)
            {
                DurationOptionValue = duration;
            }
            else
            {
                DurationOptionValue = -1;
            }
        }

        /// <summary>
        /// Snaps a date toward a nearby month boundary. Days 2 to 5 go back to the 1st of the same
        /// month, days 28 and later go forward to the 1st of the next month, and days 1 and 6 to 27
        /// are returned unchanged; time and Kind are kept. Day 30 therefore becomes the 1st of the
        /// following month.
        /// </summary>
        private DateTime GetStartOfMonthDate(DateTime dtDate)
        {
            if (dtDate.Day != 1 && dtDate.Day <= 5)
            {
                dtDate = new DateTime(dtDate.Year, dtDate.Month, 1, dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond, dtDate.Kind);
            }
            else if (dtDate.Day >= 28)
            {
                dtDate = new DateTime(dtDate.Year, dtDate.Month, 1, dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond, dtDate.Kind).AddMonths(1);
            }

            return dtDate;
        }

        /// <summary>
        /// Counterpart used for end dates. Days 28 and later move to the last day of their own
        /// month, days 2 to 5 move back to the 1st of the same month, and days 1 and 6 to 27 are
        /// unchanged. Day 29 of a 31-day month becomes day 31.
        /// </summary>
        private DateTime GetEndOfMonthDate(DateTime dtDate)
        {
            if (dtDate.Day != 1 && dtDate.Day <= 5)
            {
                dtDate = new DateTime(dtDate.Year, dtDate.Month, 1, dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond, dtDate.Kind);
            }
            else if (dtDate.Day >= 28)
            {
                dtDate = new DateTime(dtDate.Year, dtDate.Month, DateTime.DaysInMonth(dtDate.Year, dtDate.Month), dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond, dtDate.Kind);
            }

            return dtDate;
        }


        /// <summary>
        /// Three quick options for the current RangeType, labelled by DateTimeFormatter. Yearly and
        /// None give an empty collection, so no value can match. The values, boxed as long, are
        /// what OnDurationOptionValueChanged and UpdateDurationOptionValue compare.
        /// </summary>
        public ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem> DurationOptions
        {
            get
            {
                if (_DurationOptions == null)
                {
                    DateTime dtStartOfDay = DateTime.Now;
                    dtStartOfDay = new DateTime(dtStartOfDay.Year, dtStartOfDay.Month, dtStartOfDay.Day, 0, 0, 0, 0, DateTimeKind.Local);

                    _DurationOptions = new ObservableCollection<QuickOptionsHorizontalBar.QuickOptionItem>();

                    switch (RangeType)
                    {
                        case DateRangeType.Daily:
                            {
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationDays(1), (long)0));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationDays(2), (long)1));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationDays(3), (long)2));
                                break;
                            }

                        case DateRangeType.Weekly:
                            {
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationWeeks(1), (long)1));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationWeeks(2), (long)2));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationWeeks(3), (long)3));
                                break;
                            }

                        case DateRangeType.Monthly:
                            {
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationMonths(1), (long)1));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationMonths(2), (long)2));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationMonths(3), (long)3));
                                break;
                            }

                        case DateRangeType.List:
                            {
                                // List values equal their labelled day count, whereas Daily values
                                // are one less.
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationDays(10), (long)10));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationDays(20), (long)20));
                                _DurationOptions.Add(new QuickOptionsHorizontalBar.QuickOptionItem(DateTimeFormatter.GetDurationDays(30), (long)30));
                                break;
                            }

                    }
                }

                return _DurationOptions;
            }
        }

        /// <summary>
        /// The setter acts only on a real change, so reassigning the current value neither notifies
        /// nor rewrites the dates. A change is announced first and then applied to StartDate and
        /// EndDate.
        /// </summary>
        public long DurationOptionValue
        {
            get
            {
                return _DurationOptionValue;
            }
            set
            {
                if (_DurationOptionValue != value)
                {
                    _DurationOptionValue = value;
                    OnPropertyChanged("DurationOptionValue");
                    OnDurationOptionValueChanged();
                }
            }
        }


        /// <summary>
        /// A plain field with no change notification; when it changes, VerifyDurationOptions raises
        /// DurationOptions and DurationOptionValue instead. ShowDialog may overwrite it from the
        /// parameters. It stays None, with no quick options, until one of them sets it.
        /// </summary>
        public DateRangeType RangeType = DateRangeType.None;
        public enum DateRangeType
        {
            None,
            Daily,
            Weekly,
            Monthly,
            Yearly,
            List,
        }

        /// <summary>
        /// IsGrid and RecordType are set first because LoadValues and the cached ReportOptions
        /// depend on them; then the dialog is bound to itself and a report is preselected. The
        /// first option whose name contains "Detail" wins, else the first containing "List", else
        /// the first option. The match is case-insensitive on display names, which come from file
        /// names or localized strings. An empty list leaves SelectedReportFile empty, and
        /// ScaleValue is applied last, adding a custom percentage if needed.
        /// </summary>
        public DialogReportOptions(RecordType recordType, long lScaleValue, bool bIsGrid)
        {
            InitializeComponent();

            IsGrid = bIsGrid;

            RecordType = recordType;

            LoadValues();

            this.DataContext = this;

            if (ReportOptions != null && ReportOptions.Count > 0)
            {
                string sPreferedDetailOption = null;
                string sPreferedListOption = null;

                foreach (ReportOptionInfo info in ReportOptions)
                {
                    if (info.Name.IndexOf("Detail", StringComparison.InvariantCultureIgnoreCase) >= 0 && string.IsNullOrWhiteSpace(sPreferedDetailOption))
                    {
                        sPreferedDetailOption = info.Value;
                    }

                    if (info.Name.IndexOf("List", StringComparison.InvariantCultureIgnoreCase) >= 0 && string.IsNullOrWhiteSpace(sPreferedListOption))
                    {
                        sPreferedListOption = info.Value;
                    }
                }


                if (!string.IsNullOrWhiteSpace(sPreferedDetailOption))
                {
                    SelectedReportFile = sPreferedDetailOption;
                }
                else if (!string.IsNullOrWhiteSpace(sPreferedListOption))
                {
                    SelectedReportFile = sPreferedListOption;
                }
                else
                {
                    SelectedReportFile = ReportOptions[0].Value;
                }
            }
            ScaleValue = lScaleValue;
        }

        /// <summary>
        /// Loads the non-transparent variant of the floating theme into this window's resources and
        /// focuses OK. It then reruns VerifyShowSelectionType once the window, and the combo box
        /// that SelectedOption reads, are loaded.
        /// </summary>
        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GeneralPrefs.ThemeOption themeOption = GeneralPrefs.GetNonTransparentTheme(App.Prefs.General.ThemeFloating);
            App.CurrentApp.LoadTheme(themeOption, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, this.Resources, true);

            ButtonOK.Focus();

            VerifyShowSelectionType();
        }

        /// <summary>
        /// Snapshots the dialog state; Cancel and Escape also call it, with false. Dates are copied
        /// only while the date picker is shown; otherwise the result keeps MinValue and MaxValue.
        /// Without a selected option, Option is None and TargetRecordType falls back to the
        /// dialog's record type. For envelope reports the selection type becomes Selection and the
        /// return address is attached; otherwise ReturnAddress stays null.
        /// </summary>
        private DialogReportOptionsResult CreateResult(bool bResult)
        {
            DialogReportOptionsResult result = new DialogReportOptionsResult(bResult, SelectionType, SelectedReportFile, ScaleValue);
            if (ShowDateRangePicker)
            {
                result.StartDate = StartDate;
                result.EndDate = EndDate;
            }

            result.ShowDetails = ShowDetails;
            result.ShowNotes = ShowNotes;
            result.Option = SelectedOption != null ? SelectedOption.Option : ReportHelper.ReportOption.None;
            result.RecordType = RecordType;
            result.TargetRecordType = SelectedOption != null ? SelectedOption.TargetRecordType : RecordType;
            result.IsContactNoteReport = SelectedOption != null ? SelectedOption.IsContactNoteReport : false;
            result.IsContactHistoryReport = SelectedOption != null ? SelectedOption.IsContactHistoryReport : false;
            result.IsEnvelope = SelectedOption != null ? SelectedOption.IsEnvelope : false;
            result.EnvelopeSize = EnvelopeSizeValue;

            if (result.IsEnvelope)
            {
                result.SelectionType = PrintSelectionType.Selection;
                result.ReturnAddress = ReturnAddress;
            }

            return result;
        }

        /// <summary>
        /// Escape is treated exactly like Cancel: a false result is stored, the window closes and
        /// the key is marked handled.
        /// </summary>
        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = CreateResult(false);

                Close();

                e.Handled = true;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Result = CreateResult(true);

            Close();

            e.Handled = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = CreateResult(false);

            Close();

            e.Handled = true;
        }

        /// <summary>
        /// Picks the localized labels for the selection choice from RecordType; record types not
        /// listed get the generic record and list labels.
        /// </summary>
        private void LoadValues()
        {
            switch (RecordType)
            {
                case RecordType.Contact:
                    PrintRecordType = App.GetString("PrintContact");
                    PrintListType = App.GetString("PrintContactList");
                    break;
                case RecordType.Event:
                    PrintRecordType = App.GetString("PrintCalendar");
                    PrintListType = App.GetString("PrintCalendarList");
                    break;
                case RecordType.Task:
                    PrintRecordType = App.GetString("PrintTask");
                    PrintListType = App.GetString("PrintTaskList");
                    break;
                case RecordType.Memo:
                    PrintRecordType = App.GetString("PrintMemo");
                    PrintListType = App.GetString("PrintMemoList");
                    break;
                case RecordType.Expense:
                    PrintRecordType = App.GetString("PrintExpense");
                    PrintListType = App.GetString("PrintExpenseList");
                    break;
                case RecordType.History:
                    PrintRecordType = App.GetString("PrintHistory");
                    PrintListType = App.GetString("PrintHistoryList");
                    break;
                case RecordType.Deal:
                    PrintRecordType = App.GetString("PrintDeal");
                    PrintListType = App.GetString("PrintDealList");
                    break;
                default:
                    PrintRecordType = App.GetString("PrintRecord");
                    PrintListType = App.GetString("PrintList");
                    break;
            }
        }

        /// <summary>
        /// Handles a new start date. If it now lies after EndDate, EndDate is moved to keep the
        /// previous Duration; otherwise the new span is stored in Duration. In Monthly mode, when
        /// the old end was the last day of its month, the new end is snapped with
        /// GetEndOfMonthDate. For example, with a 30-day Duration, a start moved past the end gets
        /// an end 30 days after it.
        /// </summary>
        private void DateTimeButtonStartDate_OnDateTimeSelected(object source, DateTimeSelectedArgs e)
        {
            if (StartDate > EndDate)
            {
                // bEndOfMonth is taken from the old EndDate before it is replaced, so only a range
                // that already ended on a month's last day is kept aligned.
                bool bEndOfMonth = false;
                if (EndDate.Day == DateTime.DaysInMonth(EndDate.Year, EndDate.Month))
                {
                    bEndOfMonth = true;
                }

                DateTime dtEndDate = StartDate + Duration;
                if (RangeType == DateRangeType.Monthly)
                {
                    if (bEndOfMonth)
                    {
                        dtEndDate = GetEndOfMonthDate(dtEndDate);
                    }
                }

                EndDate = dtEndDate;
            }
            else
            {
                Duration = EndDate - StartDate;
            }
        }

        /// <summary>
        /// Mirror of the start handler. An end before StartDate moves StartDate back by Duration,
        /// snapped with GetStartOfMonthDate in Monthly mode when the old start was a 1st; otherwise
        /// Duration is refreshed from the new span.
        /// </summary>
        private void DateTimeButtonEndDate_OnDateTimeSelected(object source, DateTimeSelectedArgs e)
        {
            if (EndDate < StartDate)
            {
                bool bStartOfMonth = false;
                if (StartDate.Day == 1)
                {
                    bStartOfMonth = true;
                }

                DateTime dtStartDate = EndDate - Duration;
                if (RangeType == DateRangeType.Monthly)
                {
                    if (bStartOfMonth)
                    {
                        dtStartDate = GetStartOfMonthDate(dtStartDate);
                    }
                }

                StartDate = dtStartDate;
            }
            else
            {
                Duration = EndDate - StartDate;
            }
        }

        /// <summary>
        /// Returned by ShowDialog. Result is true only for OK, but the other fields are filled on
        /// cancel too. StartDate and EndDate stay MinValue and MaxValue when no date range was
        /// shown, and ReturnAddress is set only for envelope reports.
        /// </summary>
        public class DialogReportOptionsResult
        {
            public bool Result;
            public string ReportFile;
            public ReportHelper.ReportOption Option;
            public RecordType RecordType;
            public RecordType TargetRecordType;
            public bool IsContactNoteReport;
            public bool IsContactHistoryReport;
            public bool IsEnvelope;
            public string ReturnAddress;
            public PrintSelectionType SelectionType = PrintSelectionType.List;
            public long ScaleValue = 100;
            public bool ShowDetails = true;
            public bool ShowNotes = true;
            public PageMediaSizeName EnvelopeSize = PageMediaSizeName.ISOC6Envelope;
            public DateTime StartDate = DateTime.MinValue;
            public DateTime EndDate = DateTime.MaxValue;

            public DialogReportOptionsResult(bool bResult, PrintSelectionType selectionType, string sReportFile, long lScaleValue)
            {
                Result = bResult;
                SelectionType = selectionType;
                ReportFile = sReportFile;
                ScaleValue = lScaleValue;
            }
        }

        /// <summary>
        /// Input to ShowDialog. RangeType and the date fields are applied only when
        /// ShowDateRangePicker is true, and a MinValue EndDate becomes one month after StartDate
        /// unless the selected report targets tasks. DefaultOption is used only when it is neither
        /// File nor None.
        /// </summary>
        public class DialogReportOptionsParameters
        {
            public Window Owner;
            public RecordType RecordType;
            public ReportHelper.ReportOption DefaultOption;
            public bool AllowSelectionType;
            public bool IsGrid;
            public bool ShowDateRangePicker;
            public DateRangeType RangeType;

            public long ScaleValue = 100;
            public bool ShowReportOptions = true;

            public PrintSelectionType DefaultSelectionType = PrintSelectionType.List;
            public DateTime StartDate = DateTime.MinValue;
            public DateTime EndDate = DateTime.MinValue;
        }

        /// <summary>
        /// One combo entry. Value is the report file path for file layouts, or the ReportOption
        /// name for built-in views, and that string is what SelectedReportFile holds. The flag
        /// fields are filled from markers found in the file.
        /// </summary>
        public class ReportOptionInfo : BaseOption<string>
        {
            public RecordType TargetRecordType;
            public bool IsContactNoteReport;
            public bool IsContactHistoryReport;
            public bool ShowDateRangePicker;
            public bool IsEnvelope;
            public ReportHelper.ReportOption Option = ReportHelper.ReportOption.File;

            public ReportOptionInfo(string sName, string sValue, RecordType targetRecordType) : base(sName, sValue)
            {
                Option = ReportHelper.ReportOption.File;
                TargetRecordType = targetRecordType;
            }

            /// <summary>
            /// Built-in entries use option.ToString() as Value, so ShowDialog can select them by
            /// the name of a ReportHelper.ReportOption.
            /// </summary>
            public ReportOptionInfo(string sName, ReportHelper.ReportOption option, RecordType targetRecordType) : base(sName, option.ToString())
            {
                Option = option;
                TargetRecordType = targetRecordType;
            }
        }

        /// <summary>
        /// Convenience overload that wraps the common arguments in parameters, leaving the rest at
        /// their defaults: no date range, no selection choice, report list shown.
        /// </summary>
        public static DialogReportOptionsResult ShowDialog(Window owner, RecordType recordType, long lScaleValue = 100)
        {
            var parameters = new DialogReportOptionsParameters
            {
                Owner = owner,
                RecordType = recordType,
                ScaleValue = lScaleValue,
            };

            return ShowDialog(parameters);
        }

        /// <summary>
        /// Builds the dialog, whose constructor already preselects a report and runs the Verify
        /// methods, then applies the parameters in this order: owner, date range, report list
        /// visibility, default built-in option, selection choice, and return address from
        /// preferences. It shows the dialog modally and, after OK on an envelope report, saves the
        /// return address back to preferences.
        /// </summary>
        public static DialogReportOptionsResult ShowDialog(DialogReportOptionsParameters parameters)
        {
            DialogReportOptions dialogReportOptions = new DialogReportOptions(parameters.RecordType, parameters.ScaleValue, parameters.IsGrid);

            if (parameters.Owner != null)
            {
                dialogReportOptions.Owner = parameters.Owner;
            }

            // Only when the caller asks for a date range are RangeType and the dates taken from
            // the parameters; otherwise the constructor's choices stand. ShowNotSetForDates here
            // reflects the report preselected in the constructor, and each date assignment already
            // triggers UpdateDurationOptionValue with the new RangeType.
            if (parameters.ShowDateRangePicker)
            {
                dialogReportOptions.ShowDateRangePicker = parameters.ShowDateRangePicker;
                dialogReportOptions.RangeType = parameters.RangeType;
                dialogReportOptions.StartDate = parameters.StartDate;
                // A start with a MinValue end gets an end one month later when ShowNotSetForDates
                // is false, and Duration becomes that span.
                dialogReportOptions.EndDate = parameters.EndDate == DateTime.MinValue && !dialogReportOptions.ShowNotSetForDates ? dialogReportOptions.StartDate.AddMonths(1) : parameters.EndDate;
                dialogReportOptions.Duration = dialogReportOptions.EndDate - dialogReportOptions.StartDate;
            }

            dialogReportOptions.ShowReportOptions = parameters.ShowReportOptions;

            // Selecting by name matches only built-in views, whose Value is the enum name; file
            // layouts are stored under their path, so File and None are skipped.
            if (parameters.DefaultOption != ReportHelper.ReportOption.File && parameters.DefaultOption != ReportHelper.ReportOption.None)
            {
                dialogReportOptions.SelectedReportFile = parameters.DefaultOption.ToString();
            }

            // AllowSelectionType is set after the report is settled, so its setter evaluates
            // visibility against the final selection.
            dialogReportOptions.AllowSelectionType = parameters.AllowSelectionType;
            dialogReportOptions.SelectionType = parameters.DefaultSelectionType;

            dialogReportOptions.ReturnAddress = App.Prefs.Contacts.ReportReturnAddress;

            dialogReportOptions.ShowDialog();

            // Result is null when the window closed without OK, Cancel or Escape, so it is checked
            // before use.
            if (dialogReportOptions.Result != null && dialogReportOptions.Result.Result && dialogReportOptions.IsEnvelope)
            {
                App.Prefs.Contacts.ReportReturnAddress = dialogReportOptions.ReturnAddress;
            }

            return dialogReportOptions.Result;
        }


        /// <summary>
        /// Moves back to the preferred first weekday and clears the time, keeping Kind. With Sunday
        /// as first day, a Wednesday moves back 3 days to Sunday. With Monday as first day, a
        /// Sunday first moves forward to the next Monday, so it counts as the start of the
        /// following week rather than the end of the current one.
        /// </summary>
        private DateTime GetFirstDayOfWeek(DateTime dtDate)
        {
            DayOfWeek firstDayOfWeek = App.Prefs.Events.FirstDayOfWeek;
            if (dtDate.DayOfWeek == DayOfWeek.Sunday && firstDayOfWeek == DayOfWeek.Monday)
            {
                dtDate = dtDate.AddDays(1);
            }

            while (dtDate.DayOfWeek != firstDayOfWeek)
            {
                dtDate = dtDate.AddDays(-1);
            }

            dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 0, 0, 0, 0, dtDate.Kind);

            return dtDate;
        }


        /// <summary>
        /// Works out the last shown weekday from preferences: the first day, forced to Monday when
        /// 5 days are shown, plus days shown minus one. Monday with 7 days gives Sunday; with 5
        /// days it gives Friday. It then moves forward to that weekday and clears the time. In a
        /// 5-day week a Saturday or Sunday is first pulled back to the preceding Friday, and a
        /// Wednesday becomes that week's Friday.
        /// </summary>
        private DateTime GetLastDayOfWeek(DateTime dtDate)
        {
            DayOfWeek firstDayOfWeek = App.Prefs.Events.FirstDayOfWeek;
            DayOfWeek lastDayOfWeek = DayOfWeek.Sunday;
            long lDaysShown = App.Prefs.Events.DaysShownWeek;

            if (lDaysShown == 5) // Weekdays
            {
                firstDayOfWeek = DayOfWeek.Monday;
            }

            // DateTime.Now only supplies a reference point for turning the first weekday plus the
            // shown days into a weekday; its actual date does not affect the result.
            DateTime dtWeekStart = DateTime.Now;
            while (dtWeekStart.DayOfWeek != firstDayOfWeek)
            {
                dtWeekStart = dtWeekStart.AddDays(1);
            }

            dtWeekStart = dtWeekStart.AddDays(lDaysShown - 1);
            lastDayOfWeek = dtWeekStart.DayOfWeek;

            if (dtDate.DayOfWeek == DayOfWeek.Saturday && lastDayOfWeek == DayOfWeek.Friday)
            {
                dtDate = dtDate.AddDays(-1);
            }

            if (dtDate.DayOfWeek == DayOfWeek.Sunday && firstDayOfWeek == DayOfWeek.Monday && lastDayOfWeek == DayOfWeek.Friday)
            {
                dtDate = dtDate.AddDays(-2);
            }

            while (dtDate.DayOfWeek != lastDayOfWeek)
            {
                dtDate = dtDate.AddDays(1);
            }

            dtDate = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, 0, 0, 0, 0, dtDate.Kind);

            return dtDate;
        }

        /// <summary>
        /// Hides both checkboxes for an empty value, a path that does not exist, or a built-in
        /// view. Otherwise it reads the layout and offers Details or Notes only if the file
        /// references the DetailsVisibility or NoteVisibility resource through DynamicResource or
        /// StaticResource, matched case-insensitively.
        /// </summary>
        private void VerifyShowPrintDetailsNotes()
        {
            if (string.IsNullOrWhiteSpace(SelectedReportFile) || !File.Exists(SelectedReportFile) || (SelectedOption != null && SelectedOption.Option != ReportHelper.ReportOption.File))
            {
                ShowPrintDetails = false;
                ShowPrintNotes = false;

                return;
            }

            bool bShowPrintDetails = false;
            bool bShowPrintNotes = false;

            string sData = File.ReadAllText(SelectedReportFile);
            if (!string.IsNullOrWhiteSpace(sData))
            {
                if (sData.IndexOf("{DynamicResource DetailsVisibility", StringComparison.InvariantCultureIgnoreCase) >= 0 || sData.IndexOf("{StaticResource DetailsVisibility", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    bShowPrintDetails = true;
                }

                if (sData.IndexOf("{DynamicResource NoteVisibility", StringComparison.InvariantCultureIgnoreCase) >= 0 || sData.IndexOf("{StaticResource NoteVisibility", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    bShowPrintNotes = true;
                }
            }

            ShowPrintDetails = bShowPrintDetails;
            ShowPrintNotes = bShowPrintNotes;
        }

        /// <summary>
        /// Maps the selected option to a DateRangeType: day views to Daily, week and week-grid
        /// views to Weekly, month view to Monthly, file layouts to List; any other option gives
        /// None. Only on a real change are the quick options discarded and the current dates
        /// re-matched before bindings are told.
        /// </summary>
        private void VerifyDurationOptions()
        {
            if (SelectedOption != null)
            {
                DateRangeType newDateRangeType = DateRangeType.None;
                switch (SelectedOption.Option)
                {
                    case ReportHelper.ReportOption.EventDayView:
                        {
                            newDateRangeType = DateRangeType.Daily;
                            break;
                        }

                    case ReportHelper.ReportOption.EventWeekView:
                        {
                            newDateRangeType = DateRangeType.Weekly;
                            break;
                        }

                    case ReportHelper.ReportOption.EventMonthView:
                        {
                            newDateRangeType = DateRangeType.Monthly;
                            break;
                        }

                    case ReportHelper.ReportOption.EventMultiUserDayView:
                        {
                            newDateRangeType = DateRangeType.Daily;
                            break;
                        }

                    case ReportHelper.ReportOption.File:
                        {
                            newDateRangeType = DateRangeType.List;
                            break;
                        }

                    case ReportHelper.ReportOption.EventWeekGridView:
                        {
                            newDateRangeType = DateRangeType.Weekly;
                            break;
                        }
                }

                if (newDateRangeType != RangeType)
                {
                    RangeType = newDateRangeType;
                    _DurationOptions = null;
                    // UpdateDurationOptionValue reads DurationOptions, which rebuilds the cleared
                    // list for the new RangeType, so it has to run after the cache is cleared.
                    UpdateDurationOptionValue();
                    OnPropertyChanged("DurationOptions");
                    OnPropertyChanged("DurationOptionValue");
                }
            }
        }

        /// <summary>
        /// Shows the selection/list choice only when the caller allows it and a file layout or grid
        /// view is selected. Envelope reports always hide it, matching CreateResult forcing
        /// Selection for them.
        /// </summary>
        private void VerifyShowSelectionType()
        {
            bool bShowSelectionType = AllowSelectionType && SelectedOption != null && (SelectedOption.Option == ReportHelper.ReportOption.File || SelectedOption.Option == ReportHelper.ReportOption.GridView);
            if (SelectedOption != null && SelectedOption.IsEnvelope)
            {
                bShowSelectionType = false;
            }

            ShowSelectionType = bShowSelectionType;
        }

        /// <summary>
        /// Decides date-range visibility from the selected option's target type, falling back to
        /// the dialog's own. Event targets always show it; Task targets show it only when the
        /// dialog is not itself for tasks. The option's own flag can turn it on but never off. For
        /// non-task targets, missing dates are filled with today's midnight and one month later,
        /// and note and history reports reset to today through tomorrow each time this runs.
        /// </summary>
        private void VerifyShowDateRangePicker()
        {
            RecordType testRecordType = SelectedOption != null ? SelectedOption.TargetRecordType : RecordType;
            ShowDateRangePicker = testRecordType == RecordType.Event || (testRecordType == RecordType.Task && RecordType != RecordType.Task);
            ShowNotSetForDates = testRecordType == RecordType.Task;

            if (SelectedOption != null && SelectedOption.ShowDateRangePicker)
            {
                ShowDateRangePicker = SelectedOption.ShowDateRangePicker;
            }

            if (!ShowNotSetForDates)
            {
                if (StartDate == DateTime.MinValue)
                {
                    DateTime dtStartOfDay = DateTime.Now;
                    StartDate = new DateTime(dtStartOfDay.Year, dtStartOfDay.Month, dtStartOfDay.Day, 0, 0, 0, 0, DateTimeKind.Local);
                }

                if (EndDate == DateTime.MinValue || EndDate == DateTime.MaxValue)
                {
                    EndDate = StartDate.AddMonths(1);
                }

                if (SelectedOption != null)
                {
                    if (SelectedOption.IsContactNoteReport || SelectedOption.IsContactHistoryReport)
                    {
                        DateTime dtStartOfDay = DateTime.Now;
                        StartDate = new DateTime(dtStartOfDay.Year, dtStartOfDay.Month, dtStartOfDay.Day, 0, 0, 0, 0, DateTimeKind.Local);
                        EndDate = StartDate.AddDays(1);
                    }
                }
            }
        }

        private void ComboReportOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReportOptionInfo itemSelected = e.AddedItems.Count > 0 ? e.AddedItems[0] as ReportOptionInfo : null;
            ReportOptionInfo itemDeselected = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as ReportOptionInfo : null;

            // A contact note report needs the contact notes preference. Without it the user is
            // told and the previous report is restored through SelectedReportFile. On the first
            // selection there is no previous item, so the new report stays selected after the
            // prompt.
            if (itemSelected != null && itemSelected.IsContactNoteReport && Prefs.Contacts.UseContactNotesTable == false)
            {
                DialogPrompt.Show(App.GetString("ReportRequiresUseContactNotesEnabled"), DialogPrompt.PromptType.OK);

                if (itemDeselected != null)
                {
                    SelectedReportFile = itemDeselected.Value;
                    itemSelected = itemDeselected;
                }

                e.Handled = true;
            }

            // Read from the newly selected item, or from the restored item after a revert above.
            IsEnvelope = itemSelected != null && itemSelected.IsEnvelope;
        }

        /// <summary>
        /// Returns the text between the tag whose x:Key matches sName and the next '&lt;', matched
        /// case-insensitively. For example, a String element keyed Title containing Hello yields
        /// Hello. It returns null when the key is absent.
        /// </summary>
        string GetStringFromXML(string sXMLData, string sName)
        {
            string sReturn = null;

            int iIndex = sXMLData.IndexOf("x:Key=\"" + sName + "\">", StringComparison.InvariantCultureIgnoreCase);
            if (iIndex >= 0)
            {
                iIndex = sXMLData.IndexOf(">", iIndex);
                int iEnd = sXMLData.IndexOf("<", iIndex);

                sReturn = sXMLData.Substring(iIndex + 1, iEnd - iIndex - 1);
            }

            return sReturn;
        }

        /// <summary>
        /// Lets the user pick a contact and uses the first picked ID. Across the three address
        /// slots it keeps the first non-blank Work, Home and Other freeform addresses and prefers
        /// them in that order. If none is found, address still holds the value read from the third
        /// slot, which is used when not blank. ReturnAddress is unchanged when nothing is picked or
        /// every candidate is blank.
        /// </summary>
        private void ButtonReturnAddress_Click(object sender, RoutedEventArgs e)
        {
            string sSelectedIDs = null;
            if (ContactListPage.ShowPickerDialog(this, null, out sSelectedIDs, false))
            {
                List<long> lContactIDs = BaseTable.ToList<long>(sSelectedIDs);
                if (lContactIDs != null && lContactIDs.Count > 0)
                {
                    using (DataTable dt = App.DB.Contacts.GetRecord(lContactIDs[0]))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            DataRow dr = dt.Rows[0];
                            if (dr != null)
                            {
                                string workAddress = null;
                                string homeAddress = null;
                                string otherAddress = null;

                                string address = null;

                                for (int i = 1; i <= 3; i++)
                                {
                                    address = dr[Database.Contacts.Fields.GetAddressFreeform(i)] as string;
                                    Database.Contacts.AddressLabel addressLabel = (Database.Contacts.AddressLabel)(long)dr[Database.Contacts.Fields.GetAddressLabel(i)];

                                    if (addressLabel == Database.Contacts.AddressLabel.Work && string.IsNullOrWhiteSpace(workAddress))
                                    {
                                        workAddress = address;
                                    }
                                    else if (addressLabel == Database.Contacts.AddressLabel.Home && string.IsNullOrWhiteSpace(homeAddress))
                                    {
                                        homeAddress = address;
                                    }
                                    else if (addressLabel == Database.Contacts.AddressLabel.Other && string.IsNullOrWhiteSpace(otherAddress))
                                    {
                                        otherAddress = address;
                                    }
                                }

                                if (!string.IsNullOrWhiteSpace(workAddress))
                                {
                                    address = workAddress;
                                }
                                else if (!string.IsNullOrWhiteSpace(homeAddress))
                                {
                                    address = homeAddress;
                                }
                                else if (!string.IsNullOrWhiteSpace(otherAddress))
                                {
                                    address = otherAddress;
                                }

                                if (!string.IsNullOrWhiteSpace(address))
                                {
                                    ReturnAddress = address;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
