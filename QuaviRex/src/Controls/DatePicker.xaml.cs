using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Picks one day from a month calendar, or Today, Tomorrow or "not set" (DateTime.MinValue).
    /// The picked day is raised through OnDateSelected as midnight with UTC kind, the form the
    /// date dialogs hand on.
    /// </summary>
    public partial class DatePicker : UserControl
    {
        private DateTime _SelectedDate = DateTime.MinValue;
        private int _MinYearRange = 10;
        private bool Updating;

        public static readonly DependencyProperty VisibilityNotSetProperty = DependencyProperty.Register("VisibilityNotSet", typeof(Visibility), typeof(DatePicker), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilityNotSet
        {
            get { return (Visibility)GetValue(VisibilityNotSetProperty); }
            set { SetValue(VisibilityNotSetProperty, value); }
        }

        public static readonly DependencyProperty VisibilityTomorrowProperty = DependencyProperty.Register("VisibilityTomorrow", typeof(Visibility), typeof(DatePicker), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilityTomorrow
        {
            get { return (Visibility)GetValue(VisibilityTomorrowProperty); }
            set { SetValue(VisibilityTomorrowProperty, value); }
        }

        /// <summary>
        /// The dialog's settings for typed dates and task marks. This plain calendar has neither,
        /// so both are only kept.
        /// </summary>
        public bool PreferFutureDate { get; set; } = true;
        public bool ShowTasksAsDots { get; set; }

        /// <summary>
        /// How many years before and after today the calendar reaches.
        /// </summary>
        public int MinYearRange
        {
            get { return _MinYearRange; }
            set
            {
                _MinYearRange = value > 0 ? value : 1;
                UpdateRange();
            }
        }

        public DateTime SelectedDate
        {
            get { return _SelectedDate; }
            set
            {
                _SelectedDate = value;
                Updating = true;
                if (value != DateTime.MinValue && value != DateTime.MaxValue)
                {
                    CalendarDate.SelectedDate = value.Date;
                    CalendarDate.DisplayDate = value.Date;
                }
                else
                {
                    CalendarDate.SelectedDate = null;
                    CalendarDate.DisplayDate = DateTime.Today;
                }
                Updating = false;
            }
        }

        public event DateSelectedHandler OnDateSelected;

        public DatePicker()
        {
            InitializeComponent();
            ButtonToday.Content = App.GetString("Today");
            ButtonTomorrow.Content = App.GetString("Tomorrow");
            ButtonNotSet.Content = App.GetString("None");
            UpdateRange();
        }

        private void UpdateRange()
        {
            DateTime today = DateTime.Today;
            CalendarDate.DisplayDateStart = today.AddYears(-_MinYearRange);
            CalendarDate.DisplayDateEnd = today.AddYears(_MinYearRange);
        }

        private void Select(DateTime date)
        {
            _SelectedDate = date == DateTime.MinValue ? date : new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc);
            OnDateSelected?.Invoke(this, new DateSelectedArgs(_SelectedDate));
        }

        private void CalendarDate_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Updating || CalendarDate.SelectedDate == null)
                return;
            Select(CalendarDate.SelectedDate.Value);
        }

        private void ButtonToday_Click(object sender, RoutedEventArgs e)
        {
            Select(DateTime.Today);
        }

        private void ButtonTomorrow_Click(object sender, RoutedEventArgs e)
        {
            Select(DateTime.Today.AddDays(1));
        }

        private void ButtonNotSet_Click(object sender, RoutedEventArgs e)
        {
            Select(DateTime.MinValue);
        }
    }
}
