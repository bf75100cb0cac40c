using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Picks a start and an end date and time, or all day, or (ShowDayRelative) a day before an
    /// event and a time of day as milliseconds in DayRelativeTime. The values keep the kind given
    /// in ValueKind and are shown as they are, without conversion. OK and Cancel end it through
    /// OnDateTimeSelected.
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        /// <summary>
        /// Which of the two dates the picker starts on.
        /// </summary>
        public enum SelectedDate
        {
            Start,
            End,
        }

        private const long MS_PER_MINUTE = 60000;
        private const long MS_PER_DAY = 24 * 60 * MS_PER_MINUTE;
        private const int DAYS_BEFORE_MAX = 7;

        private DateTime _StartTimeValue = DateTime.MinValue;
        private DateTime _EndTimeValue = DateTime.MinValue;
        private bool _IsAllday;
        private bool _ShowEndTime = true;
        private bool _ShowAllday = true;
        private bool _ShowStartTime = true;
        private bool _ShowDayRelative;
        private long _DayRelativeTime;
        private string _TimeZoneStandardID;
        private string _StartTimeLabel;

        public DateTimeKind ValueKind { get; set; } = DateTimeKind.Local;
        public SelectedDate DateSelected { get; set; }

        /// <summary>
        /// The event being edited and whether the caller wants a conflict check; this picker
        /// keeps them for the caller and checks nothing itself.
        /// </summary>
        public long EventID { get; set; }
        public bool UseConflictCheck { get; set; }

        public DateTime StartTimeValue
        {
            get { return _StartTimeValue; }
            set { _StartTimeValue = value; ShowValues(); }
        }

        public DateTime EndTimeValue
        {
            get { return _EndTimeValue; }
            set { _EndTimeValue = value; ShowValues(); }
        }

        public bool IsAllday
        {
            get { return _IsAllday; }
            set { _IsAllday = value; CheckBoxAllday.IsChecked = value; UpdateVisibility(); }
        }

        public bool ShowEndTime
        {
            get { return _ShowEndTime; }
            set { _ShowEndTime = value; UpdateVisibility(); }
        }

        public bool ShowAllday
        {
            get { return _ShowAllday; }
            set { _ShowAllday = value; UpdateVisibility(); }
        }

        public bool ShowStartTime
        {
            get { return _ShowStartTime; }
            set { _ShowStartTime = value; UpdateVisibility(); }
        }

        public bool ShowDayRelative
        {
            get { return _ShowDayRelative; }
            set { _ShowDayRelative = value; UpdateVisibility(); }
        }

        /// <summary>
        /// Days before the event times a day, plus the time of day, in milliseconds; -1 is none.
        /// </summary>
        public long DayRelativeTime
        {
            get { return _DayRelativeTime; }
            set { _DayRelativeTime = value; ShowValues(); }
        }

        public string TimeZoneStandardID
        {
            get { return _TimeZoneStandardID; }
            set
            {
                _TimeZoneStandardID = value;
                TextBlockTimeZone.Text = value;
                TextBlockTimeZone.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string StartTimeLabel
        {
            get { return _StartTimeLabel; }
            set { _StartTimeLabel = value; TextBlockStart.Text = value; }
        }

        public event DateTimeSelectedHandler OnDateTimeSelected;

        public DateTimePicker()
        {
            InitializeComponent();

            _StartTimeLabel = App.GetString("Start");
            TextBlockStart.Text = _StartTimeLabel;
            TextBlockEnd.Text = App.GetString("End");
            CheckBoxAllday.Content = App.GetString("Allday");
            ButtonOK.Content = App.GetString("OK");
            ButtonCancel.Content = App.GetString("Cancel");

            ComboBoxDaysBefore.Items.Add(App.GetString("DayOf"));
            for (int i = 1; i <= DAYS_BEFORE_MAX; i++)
                ComboBoxDaysBefore.Items.Add(App.GetString(i == 1 ? "DayBefore" : "DayBefore" + i));

            Loaded += DateTimePicker_Loaded;
            ShowValues();
            UpdateVisibility();
        }

        private void DateTimePicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (ShowDayRelative)
                ComboBoxDaysBefore.Focus();
            else if (DateSelected == SelectedDate.End && ShowEndTime)
                DatePickerEnd.Focus();
            else
                DatePickerStart.Focus();
        }

        private static string FormatTime(DateTime time)
        {
            return time.ToString("t", CultureInfo.CurrentCulture);
        }

        private void ShowValues()
        {
            DateTime start = _StartTimeValue == DateTime.MinValue ? DateTime.Now : _StartTimeValue;
            DateTime end = _EndTimeValue == DateTime.MinValue || _EndTimeValue < start ? start.AddHours(1) : _EndTimeValue;

            DatePickerStart.SelectedDate = start.Date;
            TextBoxStartTime.Text = FormatTime(start);
            DatePickerEnd.SelectedDate = end.Date;
            TextBoxEndTime.Text = FormatTime(end);

            long lRelative = _DayRelativeTime < 0 ? 0 : _DayRelativeTime;
            int iDays = (int)Math.Min(lRelative / MS_PER_DAY, DAYS_BEFORE_MAX);
            ComboBoxDaysBefore.SelectedIndex = iDays;
            TextBoxRelativeTime.Text = FormatTime(DateTime.Today.AddMilliseconds(lRelative % MS_PER_DAY));
        }

        private void UpdateVisibility()
        {
            bool bAllday = CheckBoxAllday.IsChecked == true;
            GridStart.Visibility = _ShowStartTime && !_ShowDayRelative ? Visibility.Visible : Visibility.Collapsed;
            GridEnd.Visibility = _ShowEndTime && !_ShowDayRelative ? Visibility.Visible : Visibility.Collapsed;
            GridDayRelative.Visibility = _ShowDayRelative ? Visibility.Visible : Visibility.Collapsed;
            CheckBoxAllday.Visibility = _ShowAllday && !_ShowDayRelative ? Visibility.Visible : Visibility.Collapsed;
            TextBoxStartTime.Visibility = bAllday ? Visibility.Collapsed : Visibility.Visible;
            TextBoxEndTime.Visibility = bAllday ? Visibility.Collapsed : Visibility.Visible;
        }

        private void CheckBoxAllday_Changed(object sender, RoutedEventArgs e)
        {
            UpdateVisibility();
        }

        /// <summary>
        /// The date of the picker with the time of the text box; false when the time is not one.
        /// </summary>
        private bool ReadDateTime(System.Windows.Controls.DatePicker datePicker, TextBox textBoxTime, bool bAllday, DateTime fallback, out DateTime result)
        {
            DateTime date = datePicker.SelectedDate ?? fallback.Date;
            result = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, ValueKind);
            if (bAllday)
                return true;

            DateTime time;
            if (!DateTime.TryParse(textBoxTime.Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out time))
                return false;
            result = result.Add(time.TimeOfDay);
            return true;
        }

        private void ShowError(string sError)
        {
            TextBlockError.Text = sError;
            TextBlockError.Visibility = Visibility.Visible;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            bool bAllday = CheckBoxAllday.IsChecked == true;

            if (_ShowDayRelative)
            {
                DateTime time;
                if (!DateTime.TryParse(TextBoxRelativeTime.Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out time))
                {
                    ShowError(App.GetString("InvalidTime"));
                    return;
                }
                int iDays = ComboBoxDaysBefore.SelectedIndex < 0 ? 0 : ComboBoxDaysBefore.SelectedIndex;
                _DayRelativeTime = iDays * MS_PER_DAY + (long)time.TimeOfDay.TotalMilliseconds;
                OnDateTimeSelected?.Invoke(this, new DateTimeSelectedArgs(true, _StartTimeValue, _EndTimeValue, _IsAllday));
                return;
            }

            DateTime start = _StartTimeValue;
            DateTime end = _EndTimeValue;
            if (_ShowStartTime && !ReadDateTime(DatePickerStart, TextBoxStartTime, bAllday, _StartTimeValue, out start))
            {
                ShowError(App.GetString("InvalidTime"));
                return;
            }
            if (_ShowEndTime)
            {
                if (!ReadDateTime(DatePickerEnd, TextBoxEndTime, bAllday, _EndTimeValue, out end))
                {
                    ShowError(App.GetString("InvalidTime"));
                    return;
                }
                if (end < start)
                {
                    ShowError(App.GetString("EndBeforeStart"));
                    return;
                }
            }

            _StartTimeValue = start;
            _EndTimeValue = end;
            _IsAllday = bAllday;
            OnDateTimeSelected?.Invoke(this, new DateTimeSelectedArgs(true, start, end, bAllday));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            OnDateTimeSelected?.Invoke(this, new DateTimeSelectedArgs(false, _StartTimeValue, _EndTimeValue, _IsAllday));
        }
    }
}
