/*
 * Shows one expense record from App.DB.Expenses, loading it on a worker task and binding it as the
 * page's DataContext. Lookup properties turn stored IDs into text: column 9 becomes a type name,
 * column 10 a payment method name, and columns 6 and 11 a formatted amount. Each lookup is cached
 * until the next load clears it. Edits made on the page go through UpdateRecord or UpdateCategory,
 * which stamp modifiedHH, write to the expenses table and raise OnRecordChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages.ContactPages;

namespace QuaviRex.Pages.ExpensePages
{
    public partial class ExpenseViewPage : BaseViewPage
    {
        private const string TAG = "ExpenseViewPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ExpensePages/ExpenseViewPage.xaml", UriKind.Relative);

        protected override Uri    SelfUri        { get { return NAVIGATE_URI; } }

        /// <summary>
        /// There is no top bar and no plain note TextBlock. Notes use the editable block and the
        /// rich text controls, and editing goes to ExpenseEditPage.
        /// </summary>
        protected override TopBarControl TopBarControl      { get { return null; } }
        protected override string        PageDisplayName    { get { return App.GetString("DejaExpense"); } }
        protected override TextBlock     NoteFieldControl   { get { return null; } }
        protected override EditableTextBlock NoteFieldControl2 { get { return EditableTextBlockNote; } }
        protected override Uri               EditPageUri        { get { return ExpenseEditPage.NAVIGATE_URI; } }
        /// <summary>
        /// Expense rows are keyed by "autoid", and their modification time is kept in "modifiedHH",
        /// which both update methods below also write.
        /// </summary>
        protected override String IDField           { get { return "autoid"; } }
        protected override String ModifiedField     { get { return "modifiedHH"; } }
        protected override HtmlEditControls RichNoteFieldEditControl   { get { return RichTextBoxEditControls; } }

        /// <summary>
        /// Builds "(date) vendor" from the vendor and datetime fields. Example: vendor "Cafe" with
        /// a date the formatter renders as D gives "(D) Cafe". A blank vendor gives "(D) ", and a
        /// blank date gives the vendor alone.
        /// </summary>
        public override string RecordDisplayName
        {
            get
            {
                string sPayee = GetFieldString("vendor");
                DateTime dateTime = BaseTable.ToDateTime(GetFieldLong("datetime"));
                string sDate = DateTimeFormatter.GetRelativeDateRange(dateTime, dateTime, false);
                if (string.IsNullOrWhiteSpace(sPayee))
                    sPayee = "";

                if (!string.IsNullOrWhiteSpace(sDate))
                    sPayee = "(" + sDate + ") " + sPayee;

                return sPayee;
            }
        }

        public ExpenseViewPage()
        {
            InitializeComponent();

            PageRecordType = BaseTable.RecordType.Expense;
            AddDBTableMonitor("expenses");
        }

        /// <summary>
        /// Fetches the record on a worker task and applies it in a continuation queued to
        /// TaskSchedulerUI. RecordTable and DataContext are replaced only when IsRecordSame reports
        /// a different record. The three lookup caches are always cleared, and the null name passed
        /// to OnPropertyChanged is the WPF convention for telling bindings that every property
        /// changed.
        /// </summary>
        protected override void    LoadRecord()
        {
            base.LoadRecord();

            // The lambda captures delay as a variable rather than as its value, so the box
            // assigned below, after Task.Run has started, is the one the continuation closes.
            DialogDelayBox delay = null;

            System.Threading.Tasks.Task.Run(() =>
            {
                return App.DB.Expenses.GetRecord(RecordID);
            }).ContinueWith((T) =>
            {
                try
                {
                    if (!IsRecordSame(T.Result))
                    {
                        RecordTable = T.Result;
                        DataContext = RecordsToItemsSource(RecordTable);
                    }

                    _ExpenseType = null;
                    _ExpensePayment = null;
                    _ExpenseAmount = null;

                    OnPropertyChanged(null);
                }
                finally
                {
                    if (delay != null)
                    {
                        delay.Close();
                    }
                }
            }, TaskSchedulerUI);

            // A modal wait box opens only when the expenses table does not report single-record
            // decryption. ShowDialog returns once the continuation closes the box. When no box is
            // shown, delay stays null and the continuation skips the close.
            if (!App.DB.Expenses.IsDecryptedForSingleRecord)
            {
                delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), ParentWindow);
                delay.ShowDialog();
            }
        }

        /// <summary>
        /// Stores the normalized category list in multiCategory and its first entry in clxcategory
        /// so the two columns change together. It then stamps modifiedHH and raises
        /// OnRecordChanged.
        /// </summary>
        protected override void UpdateCategory(string sCategoryList)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["multiCategory"] = BaseTable.NormalizeList(sCategoryList);
            values["clxcategory"] = BaseTable.FirstInList(sCategoryList);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Expenses.UpdateRecord(RecordID, values);
            OnRecordChanged(BaseTable.RecordType.Expense, RecordID);
        }

        private void ButtonCategory_Click(object sender, RoutedEventArgs e)
        {
            // Column 2 holds the current category list, which is passed to ChangeCategory as the
            // starting value.
            ChangeCategory(GetFieldString(2));
        }

        /// <summary>
        /// Cached type name, where null means it has not been looked up yet. A negative ID in
        /// column 9 means no type: the cache then stays null and the check runs again on every
        /// read.
        /// </summary>
        private string _ExpenseType;
        public string ExpenseType
        {
            get
            {
                if (_ExpenseType == null)
                {
                    long typeID = GetFieldLong(9);
                    if (typeID >= 0)
                    {
                        using (DataTable table = App.DB.ExpenseTypes.GetRecord(typeID))
                        {
                            DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
                            if (row != null)
                            {
                                _ExpenseType = row[1] as string;
                            }
                        }
                    }
                }

                return _ExpenseType;
            }
        }

        /// <summary>
        /// Cached payment method name, looked up in App.DB.ExpenseMethods by the ID in column 10. A
        /// negative ID or a missing row leaves it null, so the lookup repeats on each read.
        /// </summary>
        private string _ExpensePayment;
        public string ExpensePayment
        {
            get
            {
                if (_ExpensePayment == null)
                {
                    long typeID = GetFieldLong(10);
                    if (typeID >= 0)
                    {
                        using (DataTable table = App.DB.ExpenseMethods.GetRecord(typeID))
                        {
                            DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
                            if (row != null)
                            {
                                _ExpensePayment = row[1] as string;
                            }
                        }
                    }
                }

                return _ExpensePayment;
            }
        }

        /// <summary>
        /// Formats the amount in column 6 with the currency from column 11, where the currency
        /// record's column 1 gives its text and column 2 its decimal places. If the currency ID is
        /// 0 or more but has no row, formatting still runs with a null currency and 0 places. A
        /// negative currency ID leaves the value null.
        /// </summary>
        private string _ExpenseAmount;
        public string ExpenseAmount
        {
            get
            {
                if (_ExpenseAmount == null)
                {
                    long lAmount = GetFieldLong(6);
                    long lCurrencyID = GetFieldLong(11);
                    string currency = null;
                    long lPlaces = 0;
                    if (lCurrencyID >= 0)
                    {
                        using (DataTable table = App.DB.ExpenseCurrency.GetRecord(lCurrencyID))
                        {
                            DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
                            if (row != null)
                            {
                                currency = row[1] as string;
                                lPlaces = (long)row[2];
                            }
                        }

                        _ExpenseAmount = Expenses.GetFormattedCurrency(currency, lPlaces, lAmount);
                    }
                }

                return _ExpenseAmount;
            }
        }

        private void LinkContactViewControl_LinkClicked(Object source, LinkContactViewControl.LinkClickedArgs e)
        {
            ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
        }

        private void    LinkContactViewControl_EmailContacts(Object sender, EventArgs e)
        {
            // Columns 14 and 15 go to GetEmailsFromContacts, and the addresses it returns go to
            // SendEmailToLinkedContacts.
            List<string> listEmails = GetEmailsFromContacts(GetFieldString(14), GetFieldString(15));
            SendEmailToLinkedContacts(listEmails);
        }

        /// <summary>
        /// The base call runs first. modifiedHH is then added to the same dictionary the caller
        /// passed in, so the caller's values change as well.
        /// </summary>
        protected override void    UpdateRecord(long lID, Dictionary<string, object> values)
        {
            base.UpdateRecord(lID, values);

            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Expenses.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Expense, lID);
        }

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            // Field index 7 is passed to AddDateTimeStamp together with both note editors.
            AddDateTimeStamp(7, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        protected void    ButtonChat_Click(object sender, RoutedEventArgs e)
        {
            StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
        }
    }
}
