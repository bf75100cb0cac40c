/*
 * Builds the rows of a deal summary chart: one row per stored deal stage, then one row per
 * closed-type deal status. Each row carries a deal count and a formatted amount. LoadStages
 * queries the stages and their deals and uses CalculateTotal to turn each group of deals into an
 * amount, according to the summary calculation preference. It then gives the rows shrinking
 * percentages and colours, and publishes them through the Stages dependency property. The page
 * loads the rows when it is loaded and reloads them when the monitored deals table changes or the
 * calculation preference changes. DealChartGridLengthPercentConverter turns a row's Percent into a
 * star grid width.
 */
using QuaviRex.Options;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using QuaviRex.Database;

namespace QuaviRex.Pages.DealPages
{
    /// <summary>
    /// Interaction logic for DealChartSummaryPage.xaml
    /// </summary>
    public partial class DealChartSummaryPage : BasePage
    {
        private const string TAG = "DealChartSummaryPage";

        /// <summary>
        /// Relative URI of this page's XAML, returned as SelfUri.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DealPages/DealChartSummaryPage.xaml", UriKind.Relative);
        protected override Uri SelfUri => NAVIGATE_URI;

        protected override Controls.TopBarControl TopBarControl => null;

        protected override string PageDisplayName => App.GetString("DejaDeals");


        /// <summary>
        /// Dependency property so bindings update when LoadStages assigns a new list. It is null
        /// until the first load, and only assigning a new list raises the change, not mutating the
        /// current one.
        /// </summary>
        public static readonly DependencyProperty StagesProperty = DependencyProperty.Register(
            nameof(Stages),
            typeof(List<StageData>),
            typeof(DealChartSummaryPage),
            new PropertyMetadata(null));

        public List<StageData> Stages
        {
            get { return (List<StageData>)GetValue(StagesProperty); }
            set { SetValue(StagesProperty, value); }
        }

        /// <summary>
        /// One chart row. Count stays 0 and Amount stays null when the row has no deals. LoadStages
        /// always overwrites Percent, Background and Foreground. Rows read from the stage table
        /// keep the Open status.
        /// </summary>
        public class StageData
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public long Count { get; set; }
            public string Amount { get; set; }
            public int Percent { get; set; } = 100;
            public Color Background { get; set; } = Colors.Blue;
            public Color Foreground { get; set; } = Colors.Blue;
            public Database.Deals.Status Status { get; set; } = Database.Deals.Status.Open;
        }

        /// <summary>
        /// Built once on first access and then cached. The option order here is the order in which
        /// the options are offered.
        /// </summary>
        private List<BaseOption<DealsPrefs.CalculationOption>> _StageCalculationOptions;
        public List<BaseOption<DealsPrefs.CalculationOption>> StageCalculationOptions
        {
            get
            {
                if (_StageCalculationOptions == null) {
                    _StageCalculationOptions = new List<BaseOption<DealsPrefs.CalculationOption>>();
                    _StageCalculationOptions.Add(new BaseOption<DealsPrefs.CalculationOption>(App.GetString("WeightedProfit"), DealsPrefs.CalculationOption.Profit));
                    _StageCalculationOptions.Add(new BaseOption<DealsPrefs.CalculationOption>(App.GetString("WeightedTotal"), DealsPrefs.CalculationOption.Revenue));
                    _StageCalculationOptions.Add(new BaseOption<DealsPrefs.CalculationOption>(App.GetString("FullTotal"), DealsPrefs.CalculationOption.Total));
                    _StageCalculationOptions.Add(new BaseOption<DealsPrefs.CalculationOption>(App.GetString("FullProfit"), DealsPrefs.CalculationOption.TotalNet));
                }
                return _StageCalculationOptions;
            }
        }

        public DealChartSummaryPage()
        {
            InitializeComponent();
            // Registers the deals table with the base page's table monitoring, whose callback is
            // MonitorForDBCallback below.
            AddDBTableMonitor("deals");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            LoadStages();
            // Subscribed here and removed in OnUnloaded, so repeated load and unload cycles keep a
            // single subscription.
            Prefs.Deals.OnPreferenceChanged += Deals_OnPreferenceChanged;
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            Prefs.Deals.OnPreferenceChanged -= Deals_OnPreferenceChanged;
        }

        private void LoadStages()
        {
            Log.d(TAG, "LoadStages()");
            List<StageData> stages = new List<StageData>();

            // Used only to name the status rows added after the stored stages.
            List<Options.DealStageStatusOption> stageOptions = Options.DealStageStatusOption.GetOptions(false, false, 0);

            // Stages come back ordered by sortorder, and that order decides each row's position,
            // percent and colour shade.
            using (DataTable records = App.DB.DealStages.GetRecords(new string[] { PARAMETER_NAME, "_id" }, null, null, "sortorder"))
            {
                if (records != null && records.Rows.Count > 0)
                {
                    foreach (DataRow record in records.Rows)
                    {
                        StageData stage = new StageData();
                        stage.Name = record[PARAMETER_NAME] as string;
                        stage.ID = (long)record["_id"];
                        stages.Add(stage);

                        // Only Open or Unknown deals count toward a stage row. Closed-type deals
                        // are counted in the status rows below, and Inactive deals appear in no
                        // row.
                        string where = "stage=? AND (status=? OR status=?)";
                        string[] whereArgs = { "" + stage.ID, "" + (long)Database.Deals.Status.Open, "" + (long)Database.Deals.Status.Unknown };
                        using (DataTable deals = App.DB.Deals.GetRecords(where, whereArgs))
                        {
                            if (deals != null && deals.Rows.Count > 0)
                            {
                                stage.Count = deals.Rows.Count;
                                stage.Amount = CalculateTotal(deals, Prefs.Deals.SummaryCalculationOption);
                            }
                        }
                    }
                }
            }

            // Adds one row for every remaining Status value in ascending value order, skipping
            // Unknown, Open and Inactive. ID 0 marks a row that is not a stored stage.
            foreach (Database.Deals.Status status in Enum.GetValues(typeof(Database.Deals.Status)))
            {
                if (status != Database.Deals.Status.Unknown && status != Database.Deals.Status.Open && status != Database.Deals.Status.Inactive)
                {
                    StageData stage = new StageData();
                    stage.ID = 0;
                    stage.Status = status;
                    // Takes the name of the first option whose Value2 equals the status number. If
                    // no option matches, Name stays null.
                    foreach (Options.DealStageStatusOption option in stageOptions)
                    {
                        if (option.Value2 == (int)status)
                        {
                            stage.Name = option.Name;
                            break;
                        }
                    }
                    // Counts every deal with this status, whatever its stage.
                    string where = "status=?";
                    string[] whereArgs = { "" + (long)status };
                    using (DataTable deals = App.DB.Deals.GetRecords(where, whereArgs))
                    {
                        if (deals != null && deals.Rows.Count > 0)
                        {
                            stage.Count = deals.Rows.Count;
                            stage.Amount = CalculateTotal(deals, Prefs.Deals.SummaryCalculationOption);
                        }
                    }
                    stages.Add(stage);
                }
            }

            // Percent starts at 100 and drops by 10 per row, with a floor of 30. Rows one to eight
            // get 100, 90, 80, 70, 60, 50, 40 and 30. The ninth row would get 20, which is
            // clamped, so every later row also gets 30.
            int percent = 100;
            int index = 0;
            // Nine blue shades, darkest last. The index advances only for rows that are neither
            // ClosedWon nor ClosedLost, so those rows don't use up a shade. Rows past the ninth
            // reuse the last shade.
            Color[] backgrounds = { Color.FromRgb(0, 0, 255), Color.FromRgb(0, 0, 200), Color.FromRgb(0, 0, 170), Color.FromRgb(0, 0, 140), Color.FromRgb(0, 0, 115), Color.FromRgb(0, 0, 95), Color.FromRgb(0, 0, 80), Color.FromRgb(0, 0, 70), Color.FromRgb(0, 0, 65) };
            Color light = Colors.White;
            Color dark = Colors.Black;
            foreach (StageData stage in stages)
            {
                stage.Percent = percent;
                percent -= 10;
                if (percent < 30)
                {
                    percent = 30;
                }
                if (stage.Status == Database.Deals.Status.ClosedWon)
                {
                    stage.Background = Colors.Green;
                }
                else if (stage.Status == Database.Deals.Status.ClosedLost)
                {
                    stage.Background = Colors.Transparent;
                }
                else
                {
                    stage.Background = index < backgrounds.Length ? backgrounds[index++] : backgrounds[backgrounds.Length - 1];
                }
                // A ClosedLost row has a transparent background, so its text takes the theme
                // colour "ViewForegroundColor". Other rows get white text on dark backgrounds and
                // black text on light ones. FindResource throws if the resource is not found.
                if (stage.Status == Database.Deals.Status.ClosedLost)
                {
                    stage.Foreground = (Color)FindResource("ViewForegroundColor");
                }
                else if (Utility.IsColorDark(stage.Background))
                {
                    stage.Foreground = light;
                }
                else
                {
                    stage.Foreground = dark;
                }
            }

            // Assigning a new list makes the bindings refresh.
            Stages = stages;
        }

        /// <summary>
        /// Returns null for a null or empty table, so the row shows no amount. Otherwise it sums
        /// the deals' amounts, weighted by probability where the option calls for it, rounds the
        /// sum to a whole number and formats it.
        /// </summary>
        private string CalculateTotal(DataTable records, DealsPrefs.CalculationOption calculationOption)
        {
            if (records == null)
            {
                return null;
            }
            if (records.Rows.Count == 0)
            {
                return null;
            }

            decimal result = 0;

            // Progress marker written to the log on failure to show which step threw. After a
            // failure, result is still 0, so the method returns a formatted zero rather than a
            // partial sum.
            int stage = 0;
            
            try
            {
                // Loaded at most once per call, and only when a deal needs it. It maps a currency
                // id to its digit count.
                Dictionary<long, long> digitCount = null;
                decimal totalAmount = 0;
                decimal totalWeighted = 0;
                decimal totalPriceAmount = 0;
                decimal totalProfit = 0;
                decimal totalNetProfit = 0;

                stage = 1;
                foreach (DataRow record in records.Rows)
                {
                    string totalString = record["totalString"] as string;
                    stage = 2;
                    long total = (long)record["total"];
                    stage = 3;
                    long currencyID = (long)record["currency"];
                    stage = 4;
                    string priceString = record["priceString"] as string;
                    stage = 5;
                    Database.Deals.Status status = (Database.Deals.Status)(long)record["status"];
                    stage = 6;
                    decimal totalAmountDecimal = 0;
                    decimal priceAmountDecimal = 0;
                    decimal profitDec = 0;
                    decimal netProfitDec = 0;

                    int probability = (int)(long)record["probability"];
                    stage = 7;
                    // Status overrides the stored probability: ClosedWon counts as 100, while
                    // ClosedLost and Inactive count as 0. Deals with probability 0 or below add
                    // nothing to any sum, including the full total.
                    if (status == Database.Deals.Status.ClosedWon)
                    {
                        probability = 100;
                    }
                    if (status == Database.Deals.Status.ClosedLost)
                    {
                        probability = 0;
                    }
                    if (status == Database.Deals.Status.Inactive)
                    {
                        probability = 0;
                    }

                    if (probability > 0)
                    {
                        stage = 8;
                        // When a currency is set, or there is no text amount but the integer total
                        // is non-zero, the text is rebuilt from the integer total and the
                        // currency's digit count. An unknown currency uses 0 digits.
                        if (currencyID != Database.Deals.CURRENCY_NONE || (string.IsNullOrWhiteSpace(totalString) && total != 0))
                        {
                            if (digitCount == null)
                            {
                                digitCount = new Dictionary<long, long>();
                                using (DataTable table = App.DB.ExpenseCurrency.GetRecords())
                                {
                                    if (table != null && table.Rows.Count > 0)
                                    {
                                        foreach (DataRow row in table.Rows)
                                        {
                                            long id = (long)row["_id"];
                                            long currencyDigits = (long)row["digits"];

                                            digitCount[id] = currencyDigits;
                                        }
                                    }
                                }
                            }

                            long digits = 0;
                            if (digitCount.ContainsKey(currencyID))
                            {
                                digits = digitCount[currencyID];
                            }
                            totalString = Expenses.GetFormattedCurrency(null, digits, total);
                        }
                        stage = 9;
                        // Blank amounts become "0", so they parse as zero instead of failing to
                        // parse.
                        if (string.IsNullOrWhiteSpace(totalString))
                        {
                            totalString = "0";
                        }
                        if (string.IsNullOrWhiteSpace(priceString))
                        {
                            priceString = "0";
                        }

                        stage = 10;
                        bool totalParsed = false;
                        bool priceParsed = false;
                        // Parsing uses the current culture. An amount that doesn't parse is left
                        // out of every sum that needs it.
                        if (decimal.TryParse(totalString, out totalAmountDecimal))
                        {
                            totalParsed = true;
                        }
                        if (decimal.TryParse(priceString, out priceAmountDecimal))
                        {
                            priceParsed = true;
                        }

                        stage = 11;
                        // Worked example: a total of 1000, a price of 600 and probability 50 add
                        // 1000 to totalAmount, 500 to totalWeighted, 300 to totalPriceAmount, 200
                        // to totalProfit ((1000-600)*50/100) and 400 to totalNetProfit.
                        if (totalParsed)
                        {
                            totalAmount += totalAmountDecimal;
                            totalWeighted += (totalAmountDecimal * (decimal)probability) / 100;
                        }
                        if (priceParsed)
                        {
                            totalPriceAmount += (priceAmountDecimal * (decimal)probability) / 100;
                        }
                        if (totalParsed)
                        {
                            if (priceParsed)
                            {
                                decimal profit = ((totalAmountDecimal - priceAmountDecimal) * (decimal)probability) / 100;
                                totalProfit += profit;
                                decimal netProfit = (totalAmountDecimal - priceAmountDecimal);
                                totalNetProfit += netProfit;
                            }
                        }
                        stage = 12;
                    }
                }

                stage = 13;
                // Picks one of the sums. Profit and Revenue are probability-weighted, while Total
                // and TotalNet are not. An option not listed here leaves result at 0.
                switch (calculationOption)
                {
                    case DealsPrefs.CalculationOption.Profit:
                        result = totalProfit;
                        break;
                    case DealsPrefs.CalculationOption.Revenue:
                        result = totalWeighted;
                        break;
                    case DealsPrefs.CalculationOption.Total:
                        result = totalAmount;
                        break;
                    case DealsPrefs.CalculationOption.TotalNet:
                        result = totalNetProfit;
                        break;
                }

                stage = 14;

                // decimal.Round with no mode rounds halves to even, so 2.5 becomes 2 and 3.5
                // becomes 4.
                result = decimal.Round(result, 0);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CalculateTotal()", ex);
                Log.d(TAG, $@"LogStage: {stage}");
            }

            return Expenses.GetFormattedCurrency(result, true, false);
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            // Any notified change rebuilds the whole row list.
            Refresh();
        }

        public void Refresh()
        {
            Log.d(TAG, "Refresh()");
            LoadStages();
        }

        private void Deals_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Only the calculation-option preference triggers a reload. Other deal preferences are
            // ignored.
            if (string.Equals(e.Name, "dealSummaryCalculationOption"))
            {
                OnSummaryCalculationOptionChanged();
            }
        }


        private void OnSummaryCalculationOptionChanged()
        {
            Log.d(TAG, $@"OnSummaryCalculationOptionChanged()");
            LoadStages();
        }
    }

    /// <summary>
    /// Turns a row's Percent into a star width of 100 minus percent, so 70 gives 30*. The bound
    /// value must be a boxed int, because the cast fails otherwise. ConvertBack throws, so the
    /// converter suits one-way bindings only.
    /// </summary>
    class DealChartGridLengthPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int percent = (int)value;

            return new GridLength(100 - percent, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
