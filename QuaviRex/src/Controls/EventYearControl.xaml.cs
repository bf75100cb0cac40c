/*
 * Draws a whole year as twelve month buttons, each holding a small day grid, and reports which
 * month the user clicks. Size changes pick a 3×4 portrait or 4×3 landscape layout and rebuild
 * everything through InitializeYear, which calls CreateMonth for each month. Then it evens out the
 * button heights and centres the first row. Every rebuild refills RecordTexts, which maps
 * "yyyy-MM-dd" keys to day TextBlocks. Setting Records fills RecordDates with local start dates in
 * the same format. UpdateRecordTexts joins the two maps and paints matching days blue, leaving
 * today's red marking alone.
 */
#pragma warning disable IDE1006 // Naming Styles
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for EventYearControl.xaml
    /// </summary>
    public partial class EventYearControl : UserControl
    {
        /// <summary>
        /// Both spacing properties default to 1.0 and are only read when CreateMonth builds the
        /// buttons.
        /// </summary>
        private static readonly DependencyProperty MarginBetweenButtonsProperty =
            DependencyProperty.Register(nameof(MarginBetweenButtons),
            typeof(double), typeof(EventYearControl), new PropertyMetadata(1.0));
        private static readonly DependencyProperty BorderThicknessBetweenButtonsProperty =
                  DependencyProperty.Register(nameof(BorderThicknessBetweenButtons),
                  typeof(double), typeof(EventYearControl), new PropertyMetadata(1.0));


        /// <summary>
        /// Carries the year and the one-based month parsed from the clicked button's Tag.
        /// </summary>
        public class MonthClickedArgs
        {
            public int Year = 0;
            public int Month = 0;

            public MonthClickedArgs(int iYear, int iMonth)
            {
                this.Year = iYear;
                this.Month = iMonth;
            }
        }

        /// <summary>
        /// Raised by ButtonMonth_Click only when both parsed values are positive.
        /// </summary>
        public delegate void MonthClickedHandler(object source, MonthClickedArgs e);
        // Declare the event.
        public event MonthClickedHandler? MonthClicked;

        /// <summary>
        /// All the records
        /// </summary>
        private List<Record>? _Records = null;
        /// <summary>
        /// Recomputes the highlighted dates only when a different list reference is assigned, so
        /// changing items inside the same list does not update the colours.
        /// </summary>
        public List<Record>? Records
        {
            get
            {
                return _Records;
            }
            set
            {
                if (_Records != value)
                {
                    _Records = value;
                    UpdateRecordDates();
                }
            }
        }

        /// <summary>
        /// Splits the width left after GridMonths' margin evenly across the columns, then removes
        /// the button margin on both sides. For example, width 800, no grid margin, 4 columns and
        /// margin 1 give 800/4 − 2 = 198. Because InitializeYear sets GridMonths.Margin for
        /// centring, each rebuild also subtracts the margin left by the previous one.
        /// </summary>
        private double CalculateWidthPerMonth(double dControlWidth, double dControlHeight)
        {
            double dUsedWidths = GridMonths.Margin.Left + GridMonths.Margin.Right;

            double dWidthPerMonth = (dControlWidth - dUsedWidths) / Columns - MarginBetweenButtons*2;

            return dWidthPerMonth;
        }
        /// <summary>
        /// Same split as the width, over Rows. For example, height 600 with 4 rows and margin 1
        /// gives 600/4 − 2 = 148.
        /// </summary>
        private double CalculateHeightPerMonth(double dControlWidth, double dControlHeight)
        {
            double dUsedHeights = GridMonths.Margin.Top + GridMonths.Margin.Bottom;

            double dHeightPerMonth = (dControlHeight - dUsedHeights) / Rows - MarginBetweenButtons*2;

            return dHeightPerMonth;
        }

        /// <summary>
        /// Portrait puts 3 months per row in 4 rows and landscape puts 4 months per row in 3 rows,
        /// so both layouts hold exactly 12 months.
        /// </summary>
        private const int ColumnsPortrait = 3;
        private const int RowsPortrait = 4;

        private const int ColumnsLandscape = 4;
        private const int RowsLandscape = 3;


        // Dict
        private Dictionary<string, bool> RecordDates = new Dictionary<string,bool>();
        /// <summary>
        /// Filled by CreateMonth for the currently shown year and cleared at the start of each
        /// InitializeYear, so it only ever refers to TextBlocks that are on screen.
        /// </summary>
        private Dictionary<string, TextBlock> RecordTexts = new Dictionary<string,TextBlock>();
        /// <summary>
        /// Overwritten by GridMonths_SizeChanged before each rebuild; the portrait values apply
        /// until the first size change.
        /// </summary>
        private int Columns = ColumnsPortrait;
        private int Rows = RowsPortrait;

        private DayOfWeek _FirstDayOfWeek = DayOfWeek.Sunday;
        /// <summary>
        /// Changing the first weekday rebuilds every month, because the weekday sets each day's
        /// column.
        /// </summary>
        public DayOfWeek FirstDayOfWeek
        {
            get
            {
                return _FirstDayOfWeek;
            }
            set
            {
                if (_FirstDayOfWeek != value)
                {
                    _FirstDayOfWeek = value;
                    InitializeYear();
                }
            }
        }

        private int _Year = DateTime.Now.Year;
        /// <summary>
        /// Any change rebuilds the grid through OnYearUpdated; the starting value is the current
        /// year.
        /// </summary>
        public int Year
        {
            get
            {
                return _Year;
            }
            set
            {
                if (_Year != value)
                {
                    _Year = value;
                    OnYearUpdated();
                }
            }
        }

        public double MarginBetweenButtons
        {
            get { return (double)GetValue(MarginBetweenButtonsProperty); }
            set { SetValue(MarginBetweenButtonsProperty, value); }
        }
        public double BorderThicknessBetweenButtons
        {
            get { return (double)GetValue(BorderThicknessBetweenButtonsProperty); }
            set { SetValue(BorderThicknessBetweenButtonsProperty, value); }
        }


        public EventYearControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one month as a Button whose content is a 7-column Grid. Row 0 holds the
        /// month-year title and the following rows hold one week each. Returns null while the
        /// control has no size. Each day TextBlock is registered in RecordTexts as a side effect.
        /// </summary>
        private FrameworkElement? CreateMonth(int iYear, int iMonth)
        {

            DateTime oDate = new DateTime(iYear, iMonth, 1, 0, 0, 0);
            int iDaysInPriorMonthOnTopRow = 0;

            DateTime oNextElementDateTime = DateTime.MinValue;

            RowDefinition oRowDefinition = new RowDefinition();
            ColumnDefinition oColumnDefinition = new ColumnDefinition();
            Grid oGridOnButton = null;

            double dWidthPerMonth = 0;
            double dHeightPerMonth = 0;
            double dWidthPerDay = 0;
            double dHeightPerDay = 0;

            int iGridColumn = 0;

            // The button's border thickness comes from BorderThicknessBetweenButtons, and its
            // outer margin comes from MarginBetweenButtons, the same margin the size calculations
            // subtract.
            double dMarginBetweenButtons = BorderThicknessBetweenButtons;
            double dMarginBetweenElements = MarginBetweenButtons;

            TextBlock? oTextBlock = null;

            System.Globalization.DateTimeFormatInfo? oDateTimeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            double dFontSizeMonthYear = 15;
            double dFontSizeDays = 15;
            DateTime oTodayDateTime = DateTime.Now;

            if (this.ActualWidth == 0 || this.ActualHeight == 0)
            {
                return null;
            }

            dWidthPerMonth = this.CalculateWidthPerMonth(this.ActualWidth, this.ActualHeight);
            dHeightPerMonth = this.CalculateHeightPerMonth(this.ActualWidth, this.ActualHeight);

            // A month is 7 days wide and up to 6 weeks tall. With 198×148 per month, a day is
            // about 28.3×24.7, the title font is 28.3·3/4 ≈ 21.2 and the day font is 24.7·2/3 ≈
            // 16.5.
            dWidthPerDay = dWidthPerMonth / 7;
            dHeightPerDay = (dHeightPerMonth / 6);

            dFontSizeMonthYear = (dWidthPerDay*3)/4;
            dFontSizeDays = Math.Min(dWidthPerDay, dHeightPerDay) * 2/3;

            // Get the height
            double dMonthYearHeight = MeasureTextHeight(dFontSizeMonthYear, oDate.ToString("yyyy-MM-dd"));

            // The day rows share only the height left below the measured title, so the day height
            // is recomputed from this remainder before the font is checked.
            double dRemainingHeight = dHeightPerMonth - dMonthYearHeight;

            double dCalendarHeight = 0;

            // 6 Row Calendar - Row.Height =  Auto, not set, so take the rest of the height
            dHeightPerDay = dRemainingHeight / 6;

            // Check for font size
            dCalendarHeight = MeasureTextHeight(dFontSizeDays, "0123456789");
            // Shrinks the day font one point at a time until a digit line fits in a row; stops at
            // one point so the size never reaches zero and a tiny control cannot loop forever.
            while (dCalendarHeight > dHeightPerDay)
            {
                if (dFontSizeDays <= 1)
                {
                    break;
                }
                dFontSizeDays--;
                dCalendarHeight = MeasureTextHeight(dFontSizeDays, "0123456789");
            }

            // Counts back from the 1st to the configured first weekday to find the 1st's column.
            // If the 1st is a Wednesday and weeks start on Sunday, three steps back give column 3.
            oNextElementDateTime = oDate;
            while (oNextElementDateTime.DayOfWeek != FirstDayOfWeek)
            {
                iDaysInPriorMonthOnTopRow++;
                oNextElementDateTime = oNextElementDateTime.AddDays(-1);
            }

            oGridOnButton = new Grid();
            for (int i = 0; i < 7; i++)
            {
                oColumnDefinition = new ColumnDefinition();
                oColumnDefinition.Width = new GridLength(dWidthPerDay);
                oGridOnButton.ColumnDefinitions.Add(oColumnDefinition);
            }

            oRowDefinition = new RowDefinition();
            oRowDefinition.Height = GridLength.Auto;
            oGridOnButton.RowDefinitions.Add(oRowDefinition);



            // The title spans all 7 columns of row 0 and uses the culture's year-month pattern.
            oTextBlock = new TextBlock();
            oTextBlock.Text = oDate.ToString(oDateTimeFormat.YearMonthPattern);
            oTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            oTextBlock.FontSize = dFontSizeMonthYear;
            Grid.SetRow(oTextBlock, 0);
            Grid.SetColumn(oTextBlock, 0);
            Grid.SetColumnSpan(oTextBlock, 7);
            oGridOnButton.Children.Add(oTextBlock);

            // Row 2 - first week of the month
            oRowDefinition = new RowDefinition();
            oRowDefinition.Height = GridLength.Auto;
            oGridOnButton.RowDefinitions.Add(oRowDefinition);

            // Following rows = days of the month starting on the proper day of the week
            int iGridRow = 1;
            // Day placement starts in row 1 at the column offset found above.
            iGridColumn = iDaysInPriorMonthOnTopRow;
            oNextElementDateTime = oDate;
            while (oNextElementDateTime.Month == oDate.Month)
            {
                oTextBlock = new TextBlock();
                oTextBlock.Text = Convert.ToString(oNextElementDateTime.Day);
                oTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                oTextBlock.FontSize = dFontSizeDays;
                oTextBlock.FontWeight = FontWeights.Thin;
                // This key format matches the one UpdateRecordDates builds, which lets record
                // dates find their TextBlock.
                oTextBlock.Tag = oNextElementDateTime.ToString("yyyy-MM-dd");
                Grid.SetRow(oTextBlock, iGridRow);
                Grid.SetColumn(oTextBlock, iGridColumn);
                oGridOnButton.Children.Add(oTextBlock);
                this.RecordTexts[(string)oTextBlock.Tag] = oTextBlock;

                // Today's cell gets red text and a red border in the same grid cell;
                // UpdateRecordTexts skips this key so the red stays.
                if ((oTodayDateTime.Year == oNextElementDateTime.Year) &&
                    (oTodayDateTime.Month == oNextElementDateTime.Month) &&
                    (oTodayDateTime.Day == oNextElementDateTime.Day) )
                {
                    oTextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    Border oBorder = new Border();
                    oBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    oBorder.BorderThickness = new Thickness(1);
                    Grid.SetRow(oBorder, iGridRow);
                    Grid.SetColumn(oBorder, iGridColumn);
                    oGridOnButton.Children.Add(oBorder);
                }

                oNextElementDateTime = oNextElementDateTime.AddDays(1);
                // A day that falls on the first weekday starts a new Auto-height row at column 0.
                // This also happens when that day already belongs to the next month, which adds an
                // empty trailing row.
                if (oNextElementDateTime.DayOfWeek == FirstDayOfWeek)
                {
                    iGridColumn = 0;
                    iGridRow++;
                    oRowDefinition = new RowDefinition();
                    oRowDefinition.Height = GridLength.Auto;
                    oGridOnButton.RowDefinitions.Add(oRowDefinition);
                }
                else
                {
                    iGridColumn++;
                }

            }

            oGridOnButton.VerticalAlignment = VerticalAlignment.Top;
            // The Tag joins year and month with a comma, for example ",3" at the end for March,
            // and ButtonMonth_Click parses it back.
            Button oButton = new Button()
            {
                Content = oGridOnButton,
                Width = dWidthPerMonth,
                Height = dHeightPerMonth,
                BorderThickness = new Thickness(dMarginBetweenButtons),
                VerticalContentAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(dMarginBetweenElements),
                Padding = new Thickness(0),

                Tag = iYear.ToString() + "," + iMonth.ToString()
            };
            oButton.Click += ButtonMonth_Click;
            
            return oButton;
        }

        /// <summary>
        /// Splits the Tag at its first comma into year and month. A missing Tag or missing comma
        /// leaves both at 0, so no event is raised.
        /// </summary>
        private void ButtonMonth_Click(object sender, RoutedEventArgs e)
        {
            string? sId = (string?)((Button)sender).Tag;
            int iYear = 0;
            int iMonth = 0;
            int iPos = 0;

            if (sId != null)
            {
                iPos = sId.IndexOf(",");
                if (iPos >= 0)
                {
                    string sYear = sId.Substring(0,iPos);
                    iYear = Convert.ToInt32(sYear);

                    string sMonth = sId.Substring(iPos+1);
                    iMonth = Convert.ToInt32(sMonth);
                }
            }
            if ((iYear > 0) && (iMonth > 0))
            {
                if (this.MonthClicked != null)
                {
                    this.MonthClicked(this, new MonthClickedArgs(iYear, iMonth));
                }
            }
        }
        /// <summary>
        /// Rebuilds the whole year: it clears the old grid and its day map, lays out Rows×Columns
        /// Auto cells and places the 12 months. It then measures them, stretches every button to
        /// the tallest one, centres the grid by the first row's width and reapplies the record
        /// colours.
        /// </summary>
        private void InitializeYear()
        {
            FrameworkElement? oFrameworkElementMonth = null;
            int i = 0;
            RowDefinition? oRowDefinition = null;
            ColumnDefinition? oColumnDefinition = null;
            double dMaxHeightPerMonth = 0;
            double dMaxWidthRow0 = 0;

            // Clearing comes before the size check, so a zero-size control ends up empty instead
            // of showing stale months.
            this.GridMonths.Children.Clear();
            this.GridMonths.RowDefinitions.Clear();
            this.GridMonths.ColumnDefinitions.Clear();
            this.RecordTexts.Clear();

            // This early exit also ensures CreateMonth never returns null in the loop below.
            if (this.ActualWidth == 0 || this.ActualHeight == 0)
            {
                return;
            }

            for (i = 0; i < Rows; i++)
            {
                oRowDefinition = new RowDefinition();
                oRowDefinition.Height = GridLength.Auto;
                this.GridMonths.RowDefinitions.Add(oRowDefinition);
            }

            for (i = 0; i < Columns; i++)
            {
                oColumnDefinition = new ColumnDefinition();
                oColumnDefinition.Width = GridLength.Auto;
                this.GridMonths.ColumnDefinitions.Add(oColumnDefinition);
            }


            for (i = 0; i < 12; i++)
            {
                oFrameworkElementMonth = CreateMonth(Year, i + 1);

                // Months fill row by row. With 3 columns, index 4 (May) lands in row 1, column 1.
                Grid.SetRow(oFrameworkElementMonth, i / Columns);
                Grid.SetColumn(oFrameworkElementMonth, i % Columns);
                GridMonths.Children.Add(oFrameworkElementMonth);
            }

            // The explicit Measure fills DesiredSize on the new buttons so the heights and widths
            // below can be read before the layout pass.
            this.Measure(new Size(this.ActualWidth, this.ActualHeight));

            foreach (UIElement oUIelement in this.GridMonths.Children)
            {
                if (oUIelement.DesiredSize.Height > dMaxHeightPerMonth)
                {
   
                    dMaxHeightPerMonth = oUIelement.DesiredSize.Height;
                }
                if (Grid.GetRow(oUIelement) == 0)
                {
                    dMaxWidthRow0 = dMaxWidthRow0 + oUIelement.DesiredSize.Width;
                }
  
            }

            // DesiredSize includes the margin, so the margin is taken off to give each button the
            // same outer height as the tallest month.
            if (dMaxHeightPerMonth > 0)
            {
                foreach (object o in this.GridMonths.Children)
                {
                    ((FrameworkElement)o).Height = dMaxHeightPerMonth - ((FrameworkElement)o).Margin.Top - ((FrameworkElement)o).Margin.Bottom;
                }
            }
            // Splits the unused width equally on both sides. For example, width 800 with a row-0
            // total of 760 gives a margin of 20 left and right.
            if (dMaxWidthRow0 > 0)
            {
                double dMargin = (ActualWidth - dMaxWidthRow0) / 2;
                this.GridMonths.Margin = new Thickness(dMargin, 0, dMargin, 0);
            }
            // The day TextBlocks are new objects, so the record colours must be applied again.
            this.UpdateRecordTexts();
        }



        private void OnYearUpdated()
        {
            InitializeYear();
        }



        /// <summary>
        /// The layout is chosen from the control's own size, and a square control counts as
        /// portrait. A zero new width skips the rebuild.
        /// </summary>
        private void GridMonths_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width != 0)
            {
                if (this.ActualWidth > this.ActualHeight)
                {
                    Rows = RowsLandscape;
                    Columns = ColumnsLandscape;
                }
                else
                {
                    Rows = RowsPortrait;
                    Columns = ColumnsPortrait;
                }

                InitializeYear();
            }
        }

        /// <summary>
        /// Resizing the control itself runs the same layout choice and rebuild as resizing the
        /// inner grid.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GridMonths_SizeChanged(sender, e);
        }

        /// <summary>
        /// Turns each record's "startUTC" value into a local "yyyy-MM-dd" key, so an event is
        /// counted on its local calendar day. Duplicate days collapse into one entry.
        /// </summary>
        private void UpdateRecordDates()
        {
            int iMax = 0;
            int i = 0;
            string? sDate = null;
            string sDateFormat = "yyyy-MM-dd";
            DateTime dtDate = DateTime.MinValue;

            this.RecordDates.Clear();

            if (this.Records == null)
            {
                return;
            }

            iMax = this.Records.Count;
            for (i=0;i < iMax;i++)
            {
                dtDate = BaseTable.ToDateTime(this.Records[i].GetLong("startUTC")).ToLocalTime();
                sDate = dtDate.ToString(sDateFormat);

                if (!this.RecordDates.ContainsKey(sDate))
                {
                    this.RecordDates[sDate] = true;
                }
            }

            this.UpdateRecordTexts();
        }

        /// <summary>
        /// Paints blue every shown day that has a record and resets the others to the inherited
        /// colour. Today is matched by DateTime.Now at call time.
        /// </summary>
        private void UpdateRecordTexts()
        {
            TextBlock oTextBlock = null;
            SolidColorBrush oSolidBlueBrush = new SolidColorBrush(Colors.Blue);
            string sFind = DateTime.Now.ToString("yyyy-MM-dd");

            foreach (string sKey in this.RecordTexts.Keys)
            {
                // Skipping today keeps the red that CreateMonth set, even on days that have
                // records.
                if (!sKey.Equals(sFind))
                {
                    oTextBlock = this.RecordTexts[sKey];

                    if (this.RecordDates.ContainsKey(sKey))
                    {
                        oTextBlock.Foreground = oSolidBlueBrush;
                    }
                    else
                    {
                        // ClearValue removes the local brush instead of setting a colour, so the
                        // theme or inherited foreground returns.
                        oTextBlock.ClearValue(TextBlock.ForegroundProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Measures a throwaway TextBlock with unlimited space, giving the natural single-line
        /// height at that font size.
        /// </summary>
        private double MeasureTextHeight(double fontSize, string sText)
        {
            TextBlock oTextBlock = new TextBlock()
            {
                FontSize = fontSize,
                Text = sText
            };
            oTextBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            return oTextBlock.DesiredSize.Height;
        }
    }
}
#pragma warning restore IDE1006 // Naming Styles
