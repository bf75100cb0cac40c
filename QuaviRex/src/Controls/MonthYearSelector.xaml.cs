/*
 * Lets the user step a date one month or one year at a time, or pick a month or year from popups,
 * while keeping SelectedDate pinned to midnight on the first of its month. Every change goes
 * through the SelectedDate property callback, whether it comes from the previous and next buttons,
 * the pickers or an outside binding. That callback first normalises the value and only then
 * refreshes the month and year button captions. Opening one popup closes the other. Captions are
 * formatted in a culture built from the app's language preferences, and OnLanguageChanged
 * reformats them when those preferences change.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;


#endregion

namespace QuaviRex.Controls
{
    public partial class MonthYearSelector: UserControl
    {
        #region Constants

        private const string TAG = "MonthYearSelector";

        #endregion

        #region Constructors

        public MonthYearSelector()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Two-way by default, so a bound source also receives the normalised first-of-month value
        /// that SelectedDateChanged writes back.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate",
                                                                                                     typeof(System.DateTime),
                                                                                                     typeof(MonthYearSelector),
                                                                                                     new FrameworkPropertyMetadata(System.DateTime.Now,
                                                                                                                                   FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                                   SelectedDateChanged));

        public DateTime SelectedDate
        {
            get
            {
                return((System.DateTime)GetValue(SelectedDateProperty));
            }
            set
            {
                SetValue(SelectedDateProperty, value);
            }
        }

        public static readonly DependencyProperty FontSizeMonthYearProperty = DependencyProperty.Register("FontSizeMonthYear",
                                                                                                          typeof(double),
                                                                                                          typeof(MonthYearSelector),
                                                                                                          new PropertyMetadata(40.0));
        public double FontSizeMonthYear
        {
            get
            {
                return((double)GetValue(FontSizeMonthYearProperty));
            }
            set
            {
                SetValue(FontSizeMonthYearProperty, value);
            }
        }

        public static readonly DependencyProperty MinWidthButtonProperty = DependencyProperty.Register("MinWidthButton",
                                                                                                       typeof(double),
                                                                                                       typeof(MonthYearSelector),
                                                                                                       new PropertyMetadata(300.0));

        public double MinWidthButton
        {
            get
            {
                return ((double)GetValue(MinWidthButtonProperty));
            }
            set
            {
                SetValue(MinWidthButtonProperty, value);;
            }
        }

        public static readonly DependencyProperty NextPreviousSizeButtonProperty = DependencyProperty.Register("NextPreviousSizeButton",
                                                                                               typeof(double),
                                                                                               typeof(MonthYearSelector),
                                                                                               new PropertyMetadata(50.0));

        public double NextPreviousSizeButton
        {
            get
            {
                return ((double)GetValue(NextPreviousSizeButtonProperty));
            }
            set
            {
                SetValue(NextPreviousSizeButtonProperty, value); ;
            }
        }

        /// <summary>
        /// ShowMonth also sets the step size of the previous and next buttons: months while true,
        /// years while false.
        /// </summary>
        public static readonly DependencyProperty ShowMonthProperty = DependencyProperty.Register("ShowMonth",
                                                                                                    typeof(bool),
                                                                                                    typeof(MonthYearSelector),
                                                                                                    new PropertyMetadata(true));

        public bool ShowMonth
        {
            get
            {
                return ((bool)GetValue(ShowMonthProperty));
            }
            set
            {
                SetValue(ShowMonthProperty, value);
            }
        }

        public static readonly DependencyProperty ShowYearProperty = DependencyProperty.Register("ShowYear",
                                                                                                 typeof(bool),
                                                                                                 typeof(MonthYearSelector),
                                                                                                 new PropertyMetadata(true));

        public bool ShowYear
        {
            get
            {
                return ((bool)GetValue(ShowYearProperty));
            }
            set
            {
                SetValue(ShowYearProperty, value);
            }
        }

        #endregion

        #region Overrides

        #endregion

        #region Events

        #endregion

        #region Methods

        /// <summary>
        /// Stepping goes through the SelectedDate setter, so the change callback normalises the new
        /// value and refreshes the captions. For example, 2024-03-01 steps back to 2024-02-01, or
        /// to 2023-03-01 when ShowMonth is false. DateTime throws ArgumentOutOfRangeException if a
        /// step would leave the years 1 to 9999.
        /// </summary>
        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (ShowMonth == false)
            {
                SelectedDate = SelectedDate.AddYears(-1);
            }
            else
            {
                SelectedDate = SelectedDate.AddMonths(-1);
            }
        }

        /// <summary>
        /// Mirrors ButtonPrevious_Click, stepping forward by one month, or by one year while
        /// ShowMonth is false.
        /// </summary>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            if (ShowMonth == false)
            {
                SelectedDate = SelectedDate.AddYears(1);
            }
            else
            {
                SelectedDate = SelectedDate.AddMonths(1);
            }
        }

        /// <summary>
        /// Property metadata can only call a static method, so this forwards to the instance
        /// overload; the cast guards against any other owner type.
        /// </summary>
        private static void SelectedDateChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            var rootControl = d as MonthYearSelector;

            if (rootControl != null)
            {
                rootControl.SelectedDateChanged();
            }
        }

        /// <summary>
        /// Normalising by assigning SelectedDate again re-enters this method through the property
        /// callback. The second pass finds the date already normalised and updates the captions, so
        /// the first pass returns without doing so.
        /// </summary>
        private void SelectedDateChanged()
        {
            // For example, 2024-03-15 14:30 fails this check and is replaced by 2024-03-01
            // 00:00:00.000 local time; a date already on the first at midnight passes straight to
            // the caption update.
            if ((SelectedDate.Day == 1 &&
                 SelectedDate.Hour == 0 &&
                 SelectedDate.Minute == 0 &&
                 SelectedDate.Second == 0 &&
                 SelectedDate.Millisecond == 0) == false)
            {
                // Kind is not part of the check, so a first-of-month midnight value of any Kind is
                // kept as it is.
                SelectedDate = new System.DateTime(SelectedDate.Year,
                                                   SelectedDate.Month, 1,
                                                   0, 0, 0, 0,
                                                   DateTimeKind.Local);
                return;
            }
            UpdateMonthYearButtons();
        }

        private void Month_Click(object sender, RoutedEventArgs e)
        {
            // Toggling lets the month button both open and close its popup, and closing the year
            // popup keeps at most one picker open.
            MonthPickerPopup.IsOpen = !MonthPickerPopup.IsOpen;
            YearPickerPopup.IsOpen = false;
            Log.d(TAG, "Month_Click()");
        }

        private void Year_Click(object sender, RoutedEventArgs e)
        {
            YearPickerPopup.IsOpen = !YearPickerPopup.IsOpen;
            MonthPickerPopup.IsOpen = false;
            Log.d(TAG, "Year_Click()");
        }

        private void UpdateMonthYearButtons()
        {
            // The culture name is the language code and country joined by a hyphen, so "de" and
            // "DE" give "de-DE". The CultureInfo constructor throws if the name is not a known
            // culture.
            var cultureInfo = new System.Globalization.CultureInfo(App.Prefs.General.LanguageCode + "-" + App.Prefs.General.LanguageCountry);

            Year.Content = SelectedDate.ToString("yyyy", cultureInfo);
            // "MMMM" yields the full month name in that culture, such as "März" for March under
            // de-DE.
            Month.Content = SelectedDate.ToString("MMMM", cultureInfo);
        }

        /// <summary>
        /// The picked month replaces the current one in the same year. Day 1 at midnight passes the
        /// normalisation check, so the callback goes straight to refreshing the captions. A month
        /// outside 1 to 12 makes the DateTime constructor throw.
        /// </summary>
        private void MonthPicker_MonthSelected(object source,
                                               MonthPicker.MonthSelectedArgs e)
        {
            SelectedDate = new System.DateTime(SelectedDate.Year, e.Month, 1);
            MonthPickerPopup.IsOpen = false;
        }

        private void YearPicker_YearSelected(object source,
                                             YearPicker.YearSelectedArgs e)
        {
            // The month is carried over and the day is 1, so every year accepts it, even while the
            // default date was never normalised.
            SelectedDate = new System.DateTime(e.Year, SelectedDate.Month, 1);
            YearPickerPopup.IsOpen = false;
        }


        /// <summary>
        /// Public entry point for callers to refresh the captions after the language preference
        /// changes; nothing in the control watches those preferences itself.
        /// </summary>
        public void OnLanguageChanged()
        {
            UpdateMonthYearButtons();
        }

        #endregion
    }
}
