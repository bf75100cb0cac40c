namespace QuaviRex.Pages
{
    /// <summary>
    /// Base of the calendar pages that can show wings (the task and mini-calendar side panels)
    /// next to the calendar; the page parameter "wingMode" picks them.
    /// </summary>
    public abstract class BaseEventPage : BasePage
    {
        public const string PARAMETER_WING_MODE = "wingMode";

        public enum WingMode
        {
            /// <summary>
            /// The calendar alone, e.g. in a floating desktop calendar or on the dashboard, which
            /// passes 0.
            /// </summary>
            CalendarOnly = 0,
            /// <summary>Wings as the calendar preferences say.</summary>
            Default = 1,
        }

        /// <summary>
        /// The wing mode the page was opened with.
        /// </summary>
        protected WingMode CurrentWingMode
        {
            get { return (WingMode)Parameters.GetLong(PARAMETER_WING_MODE, (long)WingMode.Default); }
        }
    }
}
