using System;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Callback signatures raised when a date or a date and time is chosen.
    /// </summary>
    public delegate void DateSelectedHandler(object source, DateSelectedArgs e);
    public delegate void DateTimeSelectedHandler(object source, DateTimeSelectedArgs e);

    /// <summary>
    /// The date picked in a date control.
    /// </summary>
    public class DateSelectedArgs : EventArgs
    {
        public DateTime SelectedDate { get; private set; }

        public DateSelectedArgs(DateTime selectedDate)
        {
            SelectedDate = selectedDate;
        }
    }

    /// <summary>
    /// The outcome of a date and time control: Result is false when it was cancelled, and the
    /// times are then the ones it started with.
    /// </summary>
    public class DateTimeSelectedArgs : EventArgs
    {
        public bool Result { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public bool Allday { get; private set; }

        public DateTimeSelectedArgs(bool bResult, DateTime startTime, DateTime endTime, bool bAllday)
        {
            Result = bResult;
            StartTime = startTime;
            EndTime = endTime;
            Allday = bAllday;
        }
    }
}
