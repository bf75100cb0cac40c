/*
 * Shows twelve month buttons labelled with the current culture's abbreviated month names. A click
 * is reported as a MonthSelected event carrying the month number, 1 to 12. The control is its own
 * data source and exposes one name property per month. On construction it highlights the button
 * for the current month with two brushes taken from resources.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for MonthPicker.xaml
    /// </summary>
    public partial class MonthPicker : UserControl
    {
        private const string TAG = "MonthPicker";

        public MonthPicker()
        {
            InitializeComponent();

            // Makes the MonthNName bindings in the XAML resolve against this control.
            this.DataContext = this;

            // Must follow InitializeComponent, because the highlight uses the named buttons that
            // call creates.
            UpdateSelectedMonth();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the names are ready for the
        /// bindings. They stay fixed to the culture that was current when the control was created.
        /// </summary>
        private System.Globalization.DateTimeFormatInfo DateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;

        /// <summary>
        /// AbbreviatedMonthNames is zero-based, so month N reads index N-1; for example, Month1Name
        /// reads index 0.
        /// </summary>
        public string Month1Name { get { return DateTimeFormat.AbbreviatedMonthNames[0]; } }
        public string Month2Name { get { return DateTimeFormat.AbbreviatedMonthNames[1]; } }
        public string Month3Name { get { return DateTimeFormat.AbbreviatedMonthNames[2]; } }
        public string Month4Name { get { return DateTimeFormat.AbbreviatedMonthNames[3]; } }
        public string Month5Name { get { return DateTimeFormat.AbbreviatedMonthNames[4]; } }
        public string Month6Name { get { return DateTimeFormat.AbbreviatedMonthNames[5]; } }
        public string Month7Name { get { return DateTimeFormat.AbbreviatedMonthNames[6]; } }
        public string Month8Name { get { return DateTimeFormat.AbbreviatedMonthNames[7]; } }
        public string Month9Name { get { return DateTimeFormat.AbbreviatedMonthNames[8]; } }
        public string Month10Name { get { return DateTimeFormat.AbbreviatedMonthNames[9]; } }
        public string Month11Name { get { return DateTimeFormat.AbbreviatedMonthNames[10]; } }
        public string Month12Name { get { return DateTimeFormat.AbbreviatedMonthNames[11]; } }

        /// <summary>
        /// Each handler passes a 1-based month number, matching DateTime.Month.
        /// </summary>
        private void Month1_Click(object sender, RoutedEventArgs e) { OnMonthSelected(1); }
        private void Month2_Click(object sender, RoutedEventArgs e) { OnMonthSelected(2); }
        private void Month3_Click(object sender, RoutedEventArgs e) { OnMonthSelected(3); }
        private void Month4_Click(object sender, RoutedEventArgs e) { OnMonthSelected(4); }
        private void Month5_Click(object sender, RoutedEventArgs e) { OnMonthSelected(5); }
        private void Month6_Click(object sender, RoutedEventArgs e) { OnMonthSelected(6); }
        private void Month7_Click(object sender, RoutedEventArgs e) { OnMonthSelected(7); }
        private void Month8_Click(object sender, RoutedEventArgs e) { OnMonthSelected(8); }
        private void Month9_Click(object sender, RoutedEventArgs e) { OnMonthSelected(9); }
        private void Month10_Click(object sender, RoutedEventArgs e) { OnMonthSelected(10); }
        private void Month11_Click(object sender, RoutedEventArgs e) { OnMonthSelected(11); }
        private void Month12_Click(object sender, RoutedEventArgs e) { OnMonthSelected(12); }

        #region Events ======================================

        public delegate void MonthSelectedHandler(object source, MonthSelectedArgs e);
        public event MonthSelectedHandler MonthSelected;

        /// <summary>
        /// A plain class, not derived from EventArgs. Month holds the 1-based number sent by the
        /// click handlers.
        /// </summary>
        public class MonthSelectedArgs
        {
            public int Month;

            public MonthSelectedArgs(int iMonth)
            {
                Month = iMonth;
            }
        }

        /// <summary>
        /// With no subscribers the click is dropped.
        /// </summary>
        private void OnMonthSelected(int iMonth)
        {
            if (MonthSelected != null)
                MonthSelected(this, new MonthSelectedArgs(iMonth));
        }

        #endregion 

        /// <summary>
        /// Maps 1 to 12 onto the named buttons; any other value returns null.
        /// </summary>
        private Button GetMonthButton(int iMonthIndex)
        {
            Button b = null;
            switch (iMonthIndex)
            {
                case 1: b = Month1; break;
                case 2: b = Month2; break;
                case 3: b = Month3; break;
                case 4: b = Month4; break;
                case 5: b = Month5; break;
                case 6: b = Month6; break;
                case 7: b = Month7; break;
                case 8: b = Month8; break;
                case 9: b = Month9; break;
                case 10: b = Month10; break;
                case 11: b = Month11; break;
                case 12: b = Month12; break;
            }

            return b;
        }

        /// <summary>
        /// DateTime.Now.Month is always between 1 and 12, so the button is never null. FindResource
        /// throws if either brush key cannot be found. The highlight is applied once, in the
        /// constructor, and nothing here clears or moves it.
        /// </summary>
        private void UpdateSelectedMonth()
        {
            DateTime dt = DateTime.Now;
            int month = dt.Month;

            Button b = GetMonthButton(month);
            b.Background = (SolidColorBrush)FindResource("CalendarColorTodayBrush");
            b.BorderBrush = (SolidColorBrush)FindResource("CalendarColorTodayBorderBrush");
        }
    }
}
