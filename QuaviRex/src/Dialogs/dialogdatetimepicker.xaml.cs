/*
 * Lets the user pick a start and end time, optionally all-day or day-relative, in a window that
 * hosts a DateTimePickerControl. The caller sets the public fields after construction, and they
 * are copied into the control when the window loads. When the control raises OnDateTimeSelected, a
 * confirmed choice is copied back into the same fields and the window closes. Escape closes it
 * with Result false, so callers read StartTime, EndTime, Allday and DayRelativeTime only when
 * Result is true.
 */
using QuaviRex.Controls;
using QuaviRex.Extensions;
using System;
using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// DialogDateTimePicker is a dialog that allows the user to select 
    /// a StartDate and an EndDate or an hour time range for scheduling purposes.
    /// </summary>
    public partial class DialogDateTimePicker : BaseDialog
    {
        private const string TAG = "DialogDateTimePicker";
        /// <summary>
        /// The constructor overwrites these MinValue initialisers with rounded defaults.
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;
        public bool Allday;
        public QuaviRex.Controls.DateTimePicker.SelectedDate SelectedDateTime;
        public DateTimeKind ValueKind = DateTimeKind.Local;
        
        public bool ShowEndTime = true;
        public bool ShowAllday = true;
        public bool ShowStartTime = true;
        public bool ShowDayRelative = false;
        /// <summary>
        /// Stays false unless the control reports a confirmed selection.
        /// </summary>
        public bool Result = false;
        public string TimeZoneStandardID = null;
        public string StartTimeLabel = null;
        public bool UseConflictCheck = false;
        public long EventID = 0;
        public long DayRelativeTime = 0;

        public DialogDateTimePicker()
        {
            InitializeComponent();
            
            SetDefaultStartEndTime();
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "AcrylicWindow_Loaded() START");

            DateTimePickerControl.ValueKind = ValueKind;
            DateTimePickerControl.TimeZoneStandardID = TimeZoneStandardID;
            DateTimePickerControl.StartTimeValue = StartTime;
            DateTimePickerControl.EndTimeValue = EndTime;
            DateTimePickerControl.IsAllday = Allday;
            DateTimePickerControl.DateSelected = SelectedDateTime;
            DateTimePickerControl.ShowEndTime = ShowEndTime;
            DateTimePickerControl.ShowAllday = ShowAllday;
            DateTimePickerControl.ShowStartTime = ShowStartTime;
            DateTimePickerControl.ShowDayRelative = ShowDayRelative;
            DateTimePickerControl.EventID = EventID;
            DateTimePickerControl.UseConflictCheck = UseConflictCheck;
            DateTimePickerControl.DayRelativeTime = DayRelativeTime;
            // A blank label leaves the control's own start label unchanged.
            if (!String.IsNullOrWhiteSpace(StartTimeLabel))
            {
                DateTimePickerControl.StartTimeLabel = StartTimeLabel;
            }
            DateTimePickerControl.OnDateTimeSelected += DateTimePickerControl_OnDateTimeSelected;

            this.FitToMonitor(true, true, default(Size));

            Log.d(TAG, "AcrylicWindow_Loaded() END");
        }

        public void SetDefaultStartEndTime()
        {
            int mins = 0;
            StartTime = DateTime.Now;
            // Rounds minutes to the nearest half hour: 10:20 gives (20+15)/30*30 = 30, so 10:30;
            // 10:50 gives 65/30*30 = 60, so the next hour.
            mins = ((StartTime.Minute + 15) / 30) * 30;
            
            // Truncates to the whole hour and keeps Kind, so adding mins can roll into the next
            // hour or day.
            StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, StartTime.Hour, 0, 0, StartTime.Kind);
            StartTime = StartTime.AddMinutes(mins);
            EndTime = StartTime.AddHours(1);
            Log.d(TAG, "SetDefaultStartEndTime() [Start=" + StartTime.ToString() + "] [End=" + EndTime.ToString() + "]");
        }

        #region Event Handlers

        private void DateTimePickerControl_OnDateTimeSelected(object source, DateTimeSelectedArgs e)
        {
            Log.d(TAG, "DateTimePickerControl_OnDateTimeSelected()");

            // On cancel the fields keep their earlier values, defaults or caller-set.
            if (e.Result)
            {
                StartTime = e.StartTime;
                EndTime = e.EndTime;
                Allday = e.Allday;
                // DayRelativeTime comes from the control, not from the event args.
                DayRelativeTime = DateTimePickerControl.DayRelativeTime;
            }

            // Set in both cases so the caller can test it after the dialog closes.
            Result = e.Result;
            this.Close();
        }

        private void AcrylicWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.d(TAG, "DateTimePicker Size: " + e.NewSize.ToString());
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Log.d(TAG, "AcrylicWindow_PreviewKeyDown()");

            if (e.Key == Key.Escape)
            {
                Result = false;
                this.Close();
                // Marking it handled stops Escape from being processed further.
                e.Handled = true;
            }
        }
        #endregion
    }
}
