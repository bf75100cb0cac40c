using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviRex.Database;

namespace QuaviRex.Controls
{
    /// <summary>
    /// One month as a small calendar: the month of SelectedDate, weeks starting on
    /// FirstDayOfWeek. Days holding one of Records are underlined. Clicking a day raises
    /// OnDateSelected with it.
    /// </summary>
    public partial class EventMonthControl : UserControl
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(EventMonthControl), new PropertyMetadata(DateTime.Today, OnMonthChanged));
        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(EventMonthControl), new PropertyMetadata(CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek, OnMonthChanged));
        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }

        public static readonly DependencyProperty RecordsProperty = DependencyProperty.Register("Records", typeof(List<Record>), typeof(EventMonthControl), new PropertyMetadata(null, OnMonthChanged));
        public List<Record> Records
        {
            get { return (List<Record>)GetValue(RecordsProperty); }
            set { SetValue(RecordsProperty, value); }
        }

        public event DateSelectedHandler OnDateSelected;

        public EventMonthControl()
        {
            InitializeComponent();
            BuildMonth();
        }

        private static void OnMonthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EventMonthControl)d).BuildMonth();
        }

        private void BuildMonth()
        {
            DateTime first = new DateTime(SelectedDate.Year, SelectedDate.Month, 1, 0, 0, 0, SelectedDate.Kind);
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            TextBlockMonth.Text = format.GetMonthName(first.Month) + " " + first.Year;

            HashSet<DateTime> setRecordDays = new HashSet<DateTime>();
            if (Records != null)
                foreach (Record record in Records)
                    setRecordDays.Add(record.GetDateTime(InternalEvents.Fields.DISPLAY_DAY).ToLocalTime().Date);

            GridDays.Children.Clear();
            for (int i = 0; i < 7; i++)
            {
                DayOfWeek day = (DayOfWeek)(((int)FirstDayOfWeek + i) % 7);
                GridDays.Children.Add(new TextBlock() { Text = format.GetShortestDayName(day), HorizontalAlignment = HorizontalAlignment.Center, Opacity = 0.6 });
            }

            int iLead = ((int)first.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
            for (int i = 0; i < iLead; i++)
                GridDays.Children.Add(new TextBlock());

            int iDays = DateTime.DaysInMonth(first.Year, first.Month);
            for (int iDay = 1; iDay <= iDays; iDay++)
            {
                TextBlock text = new TextBlock()
                {
                    Text = iDay.ToString(CultureInfo.CurrentCulture),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Tag = first.AddDays(iDay - 1),
                    Cursor = Cursors.Hand,
                };
                if (first.AddDays(iDay - 1).Date == DateTime.Today)
                    text.FontWeight = FontWeights.Bold;
                if (setRecordDays.Contains(first.AddDays(iDay - 1).Date))
                    text.TextDecorations = TextDecorations.Underline;
                text.MouseLeftButtonUp += Day_MouseLeftButtonUp;
                GridDays.Children.Add(text);
            }
        }

        private void Day_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only taken when someone listens, so a month inside a button still clicks the button.
            if (OnDateSelected == null)
                return;
            OnDateSelected(this, new DateSelectedArgs((DateTime)((FrameworkElement)sender).Tag));
            e.Handled = true;
        }
    }
}
