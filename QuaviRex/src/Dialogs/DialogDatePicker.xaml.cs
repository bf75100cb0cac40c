/*
 * Shows a date picking dialog. Callers set the public option fields after construction, and the
 * Loaded handler copies them onto the embedded date picker. Picking a date closes the window with
 * Result true, and Escape closes it with Result false. The constructor loads the saved window size
 * and preselects today at midnight.
 */
namespace QuaviRex.Dialogs
{
    using QuaviRex.Extensions;
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for DialogDatePicker.xaml
    /// </summary>
    public partial class DialogDatePicker : BaseDialog
    {
        private const string TAG = "DialogDatePicker";

        public bool Result;
        /// <summary>
        /// Holds the preselected date on entry and the chosen date on exit; Escape leaves it
        /// unchanged, so callers should test Result before reading it.
        /// </summary>
        public DateTime Date = DateTime.MinValue;
        public int MinYearRange = 10;
        public bool ShowNotSet = true;
        public bool ShowTomorrow = true;
        public bool PreferFutureDate = true;
        public bool ShowTasksAsDots;

        protected override bool UseDefaultSizeSave
        {
            get
            {
                return true;
            }
        }

        public DialogDatePicker()
        {
            InitializeComponent();

            // The override above returns true, so the saved size is always loaded here.
            if (UseDefaultSizeSave)
            {
                LoadSize();
            }

            DateTime dNow = DateTime.Now;

            try
            {
                // Keeps only today's calendar date, so a time of 14:35 becomes 00:00 of the same
                // day, and the value is tagged as UTC.
                Date = new DateTime(dNow.Year, dNow.Month, dNow.Day, 0, 0, 0, 0, DateTimeKind.Utc);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "DialogDatePicker()", ex);
                Log.d(TAG, "Year: " + dNow.Year + ", Month: " + dNow.Month + ", Day: " + dNow.Day + ", Hour: " + dNow.Hour);
            }
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DatePickerControl.OnDateSelected += DatePickerControl_OnDateSelected;

            // Only a date that ToDateTime maps to a nonzero value and that is neither extreme
            // DateTime value is passed on, so the sentinel defaults never become a selection.
            if (QuaviRex.Database.BaseTable.ToDateTime(Date, true) != 0 && Date != DateTime.MinValue && Date != DateTime.MaxValue)
            {
                DatePickerControl.SelectedDate = Date;
            }

            DatePickerControl.MinYearRange = MinYearRange;
            DatePickerControl.VisibilityNotSet = ShowNotSet ? Visibility.Visible : Visibility.Collapsed;
            DatePickerControl.VisibilityTomorrow = ShowTomorrow ? Visibility.Visible : Visibility.Collapsed;
            DatePickerControl.PreferFutureDate = PreferFutureDate;
            DatePickerControl.ShowTasksAsDots = ShowTasksAsDots;

            this.FitToMonitor(true, true);
        }

        private void DatePickerControl_OnDateSelected(object source, QuaviRex.Controls.DateSelectedArgs e)
        {
            Result = true;
            try
            {
                // This throws when the dialog was opened with Show() instead of ShowDialog().
                DialogResult = true;
            }
            catch (Exception)
            {
            }
            Date = e.SelectedDate;
            Close();
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = false;
                try
                {
                    DialogResult = false;
                }
                catch (Exception)
                {
                }
                Close();
                e.Handled = true;
            }
        }
    }
}
