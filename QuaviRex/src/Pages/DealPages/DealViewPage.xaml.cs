/*
 * Shows one deal record and loads it off the UI thread. It exposes display strings derived from
 * the loaded record for binding: days open, deal and price totals, profit, weighted total, and a
 * title prefixed with the estimated close date. After each load it raises change notifications for
 * the computed properties. In-place edits go through UpdateRecord and UpdateCategory, which stamp
 * modifiedHH in UTC, write to Deals and raise a record-changed notification. CreateWindow and
 * ShowWindow host the page in a floating DialogWindow whose Edit button opens DealEditPage for the
 * same deal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.ContactPages;

namespace QuaviRex.Pages.DealPages {
    public partial class DealViewPage : BaseViewPage {
        private const string TAG = "HistoryViewPage";
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/DealPages/DealViewPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return DealViewPage.NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("DejaDeals"); } }
        protected override TextBlock NoteFieldControl { get { return null; } }
        protected override EditableTextBlock NoteFieldControl2 { get { return this.EditableTextBlockNote; } }
        protected override Uri EditPageUri { get { return DealEditPage.NAVIGATE_URI; } }
        protected override string IDField { get { return "autoid"; } }
        protected override string ModifiedField { get { return "modifiedHH"; } }
        protected override HtmlEditControls RichNoteFieldEditControl { get { return this.RichTextBoxEditControls; } }


        /// <summary>
        /// Returns null both when no record is loaded and when profit is exactly zero, so a zero
        /// profit shows as blank rather than as a currency amount.
        /// </summary>
        public string ProfitTotal {
            get {
                if(Record == null) {
                    return null;
                }
                var total = App.DB.Deals.GetProfit(Record);
                if(total == decimal.Zero) {
                    return null;
                }
                return Expenses.GetFormattedCurrency(total, true, false);
            }
        }

        /// <summary>
        /// Same rule as ProfitTotal: a zero weighted total gives null instead of a formatted zero.
        /// </summary>
        public string WeightedTotal {
            get {
                if(Record == null) {
                    return null;
                }
                var total = App.DB.Deals.GetWeightedTotal(Record);
                if(total == decimal.Zero) {
                    return null;
                }
                return Expenses.GetFormattedCurrency(total, true, false);
            }
        }

        /// <summary>
        /// Puts the relative estimated close date in parentheses before the subject, so a subject
        /// "Renewal" with date text D becomes "(D) Renewal"; a blank subject leaves just the
        /// parenthesized date.
        /// </summary>
        public override String RecordDisplayName {
            get {
                string str = GetFieldString(PARAMETER_SUBJECT);
                DateTime date = BaseTable.ToDateTime(GetFieldLong("estCloseDate", 0L));
                string dateString = DateTimeFormatter.GetRelativeDateRange(date, date, false);
                if(String.IsNullOrWhiteSpace(str)) {
                    str = "";
                }
                if(!String.IsNullOrWhiteSpace(dateString)) {
                    str = "(" + dateString + ") " + str;
                }
                return str;
            }
        }

        /// <summary>
        /// Registers the deals table for monitoring right after setting the record type.
        /// </summary>
        public DealViewPage() {
            this.InitializeComponent();
            this.PageRecordType = BaseTable.RecordType.Deal;
            AddDBTableMonitor("deals");
        }

        /// <summary>
        /// The fetch runs on the thread pool and the continuation runs on TaskSchedulerUI. The
        /// delay box is created after Task.Run starts, and ShowDialog then pumps messages on the UI
        /// thread, so the continuation runs inside that loop and sees the assigned box. The finally
        /// block closes the box even when T.Result throws for a failed fetch.
        /// </summary>
        protected override void LoadRecord() {
            base.LoadRecord();
            DialogDelayBox delay = null;
            Task.Run(() => {
                return App.DB.Deals.GetRecord(RecordID);
            }).ContinueWith((T) => {
                try {
                    // RecordTable and DataContext are replaced only when the fetched record
                    // differs, but the five computed properties are raised on every load because
                    // they read from Record.
                    if(!IsRecordSame(T.Result)) {
                        RecordTable = T.Result;
                        DataContext = RecordsToItemsSource(RecordTable);
                    }

                    OnPropertyChanged("DaysOpen");
                    OnPropertyChanged("DealTotal");
                    OnPropertyChanged("PriceTotal");
                    OnPropertyChanged("ProfitTotal");
                    OnPropertyChanged("WeightedTotal");
                }
                finally {
                    if(delay != null) {
                        delay.Close();
                    }
                }
            }, TaskSchedulerUI);
            // The waiting box appears only when the deals data is not yet decrypted for
            // single-record reads.
            if(!App.DB.Deals.IsDecryptedForSingleRecord) {
                delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
                delay.ShowDialog();
            }
        }

        /// <summary>
        /// multiCategory keeps the full normalized list, clxcategory keeps only its first entry,
        /// and modifiedHH is stamped in UTC.
        /// </summary>
        protected override void UpdateCategory(string sCategoryList) {
            var values = new Dictionary<string, object>();
            values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
            values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Deals.UpdateRecord(RecordID, values);
            OnRecordChanged(BaseTable.RecordType.Deal, RecordID);
        }

        private void ButtonCategory_Click(object sender, RoutedEventArgs e) {
            // The current value at field index 8 is passed as the starting category list.
            ChangeCategory(GetFieldString(8));
        }

        /// <summary>
        /// Counts whole calendar days by truncating both ends to local midnight. The start is the
        /// create date (field 11); the end is the close date (field 4), or today while the deal is
        /// still open. A deal created late one evening and viewed two days later counts 2 days,
        /// even if less than 48 hours have passed. The result is null when there is no create date
        /// or the count is not positive.
        /// </summary>
        public string DaysOpen {
            get {
                string result = null;
                long lCreateDate = 0L;
                long lClosedDate = 0L;
                DateTime end = DateTime.Today;
                DateTime start = DateTime.MinValue;
                int days = 0;
                lCreateDate = GetFieldLong(11);
                if(lCreateDate != 0) {
                    start = BaseTable.ToDateTime(lCreateDate);
                    start = new DateTime(start.Year, start.Month, start.Day, 0, 0, 0, 0, DateTimeKind.Local);
                    lClosedDate = GetFieldLong(4);
                    if(lClosedDate != 0) {
                        end = BaseTable.ToDateTime(lClosedDate);
                    }
                    end = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0, 0, DateTimeKind.Local);
                    days = (int) (end - start).TotalDays;
                    if(days > 0) {
                        result = DateTimeFormatter.GetDurationDays(days);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Unlike profit, a zero total is still returned; a trailing ".00" is removed, so
        /// "1,200.00" becomes "1,200", while "1,200.50" is left as it is.
        /// </summary>
        public string DealTotal {
            get {
                if(Record == null) {
                    return null;
                }
                var total = App.DB.Deals.GetTotal(Record);
                string currencyString = Expenses.GetFormattedCurrency(total, true, true);
                if(currencyString != null && currencyString.EndsWith(".00")) {
                    currencyString = currencyString.Substring(0, currencyString.Length - 3);
                }
                return currencyString;
            }
        }

        /// <summary>
        /// Applies the same trailing ".00" trimming as DealTotal, to the price.
        /// </summary>
        public string PriceTotal {
            get {
                if(Record == null) {
                    return null;
                }
                var total = App.DB.Deals.GetPrice(Record);
                string currencyString = Expenses.GetFormattedCurrency(total, true, true);
                if(currencyString != null && currencyString.EndsWith(".00")) {
                    currencyString = currencyString.Substring(0, currencyString.Length - 3);
                }
                return currencyString;
            }
        }

        // Contacts

        private void LinkContactViewControl_LinkClicked(object source, LinkContactViewControl.LinkClickedArgs e) {
            ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
        }

        private void LinkContactViewControl_EmailContacts(object sender, EventArgs e) {
            // Gathers addresses from the contacts referenced by field indexes 13 and 14.
            var strings = GetEmailsFromContacts(GetFieldString(13),
                                                GetFieldString(14));
            SendEmailToLinkedContacts(strings);
        }

        /// <summary>
        /// Base handling runs first. modifiedHH is then added to the caller's dictionary before the
        /// write, so the caller's values object itself gains that key.
        /// </summary>
        protected override void UpdateRecord(long lID, Dictionary<string, object> values) {
            base.UpdateRecord(lID, values);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Deals.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Deal, lID);
        }

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e) {
            AddDateTimeStamp(5, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        private void HyperlinkQuoteWerks_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            Log.d(TAG, "HyperlinkQuoteWerks_RequestNavigate()");
            // Marking the event handled keeps the hyperlink's default navigation from also running
            // after the document has been opened.
            QuoteWerks.EditDocument(e.Uri.ToString());
            e.Handled = true;
        }

        protected void ButtonChat_Click(object sender, RoutedEventArgs e) {
            StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
        }

        /// <summary>
        /// Without a parent the window opens modelessly and is brought to the front; with a parent
        /// it is modal and this call blocks until it closes.
        /// </summary>
        public static void ShowWindow(long lDealID, Window parentWindow, PageParameters parametersExtra = null) {
            DialogWindow window = CreateWindow(lDealID, parentWindow, parametersExtra);
            if(window != null) {
                if(parentWindow == null) {
                    window.Show();
                    window.Activate();
                }
                else {
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Extra parameters are added after the ID, floating and dialog flags. The Edit handler
        /// captures lDealID and the original parentWindow, so editing always targets the deal this
        /// window was created for.
        /// </summary>
        public static DialogWindow CreateWindow(long lDealID, Window parentWindow, PageParameters parametersExtra = null) {
            PageParameters parameters = new PageParameters();
            parameters.Add(PARAMETER_ID, lDealID);
            parameters.Add(PARAMETER_FLOATING, 1L);
            parameters.Add(PARAMETER_IS_DIALOG, 1L);
            if(parametersExtra != null) {
                parameters.Add(parametersExtra);
            }

            String uri = DealViewPage.NAVIGATE_URI.ToString() + "_viewDialog";

            DialogWindow window = new DialogWindow(DealViewPage.NAVIGATE_URI,
                App.GetString("DejaDeals"),
                parameters, SizeToContent.Manual, BaseViewPage.DefaultSize,
                uri);
            if(parentWindow != null) {
                window.Owner = parentWindow;
            }
            window.CenterWindowIfNearEdge = true;
            window.TitleBarMiniMode = false;
            window.ShowTitleBar = true;
            window.HideTitleBarOnDeactivate = false;
            window.OKEditMode = DialogWindow.OKEditModeOption.Show;
            window.EditClicked += (sender, e) => {
                DealEditPage.Show(parentWindow, lDealID);
            };
            return window;
        }
    }
}
