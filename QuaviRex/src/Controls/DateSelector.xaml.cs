using QuaviRex.Dialogs;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Steps a date back and forth by DaysPerStep (a day, or seven for a week), or picks one from
    /// the date dialog. Each change raises OnDateSelected; SelectedDate binds two-way.
    /// </summary>
    public partial class DateSelector : UserControl
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(DateSelector), new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));
        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public static readonly DependencyProperty DaysPerStepProperty = DependencyProperty.Register("DaysPerStep", typeof(int), typeof(DateSelector), new PropertyMetadata(1));
        public int DaysPerStep
        {
            get { return (int)GetValue(DaysPerStepProperty); }
            set { SetValue(DaysPerStepProperty, value); }
        }

        public event DateSelectedHandler OnDateSelected;

        public DateSelector()
        {
            InitializeComponent();
            UpdateText();
        }

        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateSelector)d).UpdateText();
        }

        private void UpdateText()
        {
            TextBlockDate.Text = SelectedDate.ToString("D", CultureInfo.CurrentCulture);
        }

        private void Select(DateTime date)
        {
            SelectedDate = date;
            OnDateSelected?.Invoke(this, new DateSelectedArgs(date));
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            Select(SelectedDate.AddDays(-Math.Max(1, DaysPerStep)));
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            Select(SelectedDate.AddDays(Math.Max(1, DaysPerStep)));
        }

        private void ButtonDate_Click(object sender, RoutedEventArgs e)
        {
            DialogDatePicker dialog = new DialogDatePicker();
            dialog.Owner = Window.GetWindow(this);
            dialog.Date = SelectedDate;
            dialog.ShowNotSet = false;
            dialog.ShowDialog();
            if (dialog.Result && dialog.Date != DateTime.MinValue)
                Select(new DateTime(dialog.Date.Year, dialog.Date.Month, dialog.Date.Day, 0, 0, 0, SelectedDate.Kind));
        }
    }
}
