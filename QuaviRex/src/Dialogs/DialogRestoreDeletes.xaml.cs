/*
 * Shows a modal dialog where the user picks a record type, an owner and how many days back to
 * look, and turns the choice into a local-midnight start date. The three option lists are built
 * the first time they are read and then cached, so app settings, user level and the user table are
 * read only once per dialog instance. The selections live in dependency properties, and the window
 * is its own DataContext, so bindings resolve against these members. After ShowDialog returns, the
 * caller reads Result, and on success DateSelected together with RecordTypeValue, OwnerID and
 * DaysBack.
 */
using QuaviRex.Database;
using QuaviRex.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogRestoreDeletes.xaml
    /// </summary>
    public partial class DialogRestoreDeletes : BaseDialog
    {
        private const string TAG = "DialogRestoreDeletes";
        /// <summary>
        /// Option caches stay null until their property getter first runs.
        /// </summary>
        private List<BaseOption<BaseTable.RecordType>> _RecordTypeOptions;
        private List<BaseOption<long>> _OwnerOptions;
        private List<BaseOption<long>> _DaysBackOptions;
        /// <summary>
        /// Only the OK handler sets this to true, so closing the window any other way leaves it
        /// false.
        /// </summary>
        public bool Result;
        private bool _IncludeUnassigned;

        public static readonly DependencyProperty RecordTypeValueProperty = DependencyProperty.Register("RecordTypeValue", typeof(BaseTable.RecordType), typeof(DialogRestoreDeletes), 
            new PropertyMetadata(BaseTable.RecordType.Contact));
        /// <summary>
        /// Default 0 matches the value of the "Everyone" entry in OwnerOptions.
        /// </summary>
        public static readonly DependencyProperty OwnerIDProperty = DependencyProperty.Register("OwnerID", typeof(long), typeof(DialogRestoreDeletes), 
            new PropertyMetadata((long)0));
        public static readonly DependencyProperty ShowRecordTypeProperty = DependencyProperty.Register("ShowRecordType", typeof(bool), typeof(DialogRestoreDeletes), 
            new PropertyMetadata(true));
        public static readonly DependencyProperty ShowUsersProperty = DependencyProperty.Register("ShowUsers", typeof(bool), typeof(DialogRestoreDeletes), 
            new PropertyMetadata(false));
        /// <summary>
        /// Default 1 matches the first entry of DaysBackOptions.
        /// </summary>
        public static readonly DependencyProperty DaysBackProperty = DependencyProperty.Register("DaysBack", typeof(long), typeof(DialogRestoreDeletes), 
            new PropertyMetadata((long)1));

        /// <summary>
        /// Contacts, Calendar and Tasks are always offered. The other types depend on preferences,
        /// and most also need a product flag. Because the list is cached, preference changes made
        /// while this dialog is open are not picked up.
        /// </summary>
        public List<BaseOption<BaseTable.RecordType>> RecordTypeOptions
        {
            get
            {
                if (_RecordTypeOptions == null)
                {
                    _RecordTypeOptions = new List<BaseOption<BaseTable.RecordType>>();
                    _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("Contacts"), BaseTable.RecordType.Contact));
                    _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("Calendar"), BaseTable.RecordType.Event));
                    _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("Tasks"), BaseTable.RecordType.Task));
                    // Memos are gated only by the preference, unlike the entries below, which need
                    // both a product flag and a preference.
                    if (App.Prefs.Memos.UseMemos)
                        _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("Memos"), BaseTable.RecordType.Memo));
                    if (Product.IncludeDeals && App.Prefs.Deals.UseDeals)
                        _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("Deals"), BaseTable.RecordType.Deal));
                    if (Product.IncludeExpenses && App.Prefs.Expenses.UseExpenses)
                        _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("Expense"), BaseTable.RecordType.Expense));
                    if (Product.IncludeHistories && App.Prefs.Histories.UseHistories)
                        _RecordTypeOptions.Add(new BaseOption<BaseTable.RecordType>(App.GetString("History"), BaseTable.RecordType.History));
                }
                return _RecordTypeOptions;
            }
        }

        public List<BaseOption<long>> OwnerOptions
        {
            get
            {
                if (_OwnerOptions == null)
                {
                    _OwnerOptions = new List<BaseOption<long>>();
                    // IncludeAllUsers is checked once, on the first read, and the resulting list
                    // is kept.
                    if (IncludeAllUsers)
                    {
                        // An owner value of 0 stands for every user.
                        _OwnerOptions.Add(new BaseOption<long>(App.GetString("Everyone"), 0));
                        using (DataTable dt = App.DB.Users.GetRecords())
                        {
                            // A null or empty table leaves "Everyone" as the only choice.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                    _OwnerOptions.Add(new BaseOption<long>(dr[1] as string, (long)dr[0]));
                            }
                        }
                    }
                    else
                    {
                        // A user below the admin threshold can pick only themselves.
                        _OwnerOptions.Add(new BaseOption<long>(App.CurrentUserName, App.CurrentUserID));
                    }
                }
                return _OwnerOptions;
            }
        }

        public BaseTable.RecordType RecordTypeValue
        {
            get { return (BaseTable.RecordType)GetValue(RecordTypeValueProperty); }
            set { SetValue(RecordTypeValueProperty, value); }
        }

        public long OwnerID
        {
            get { return (long)GetValue(OwnerIDProperty); }
            set { SetValue(OwnerIDProperty, value); }
        }

        public bool ShowRecordType
        {
            get { return (bool)GetValue(ShowRecordTypeProperty); }
            set { SetValue(ShowRecordTypeProperty, value); }
        }

        public bool ShowUsers
        {
            get { return (bool)GetValue(ShowUsersProperty); }
            set { SetValue(ShowUsersProperty, value); }
        }

        public long DaysBack
        {
            get { return (long)GetValue(DaysBackProperty); }
            set { SetValue(DaysBackProperty, value); }
        }

        /// <summary>
        /// Eleven fixed choices measured in days, with labels from DateTimeFormatter; the values
        /// are what DaysBack receives.
        /// </summary>
        public List<BaseOption<long>> DaysBackOptions
        {
            get
            {
                if (_DaysBackOptions == null)
                {
                    _DaysBackOptions = new List<BaseOption<long>>();
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(1), 1));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(2), 2));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(3), 3));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(4), 4));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(5), 5));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(6), 6));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(7), 7));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(10), 10));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(15), 15));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(20), 20));
                    _DaysBackOptions.Add(new BaseOption<long>(DateTimeFormatter.GetDurationDays(30), 30));
                }
                return _DaysBackOptions;
            }
        }

        public bool IncludeAllUsers
        {
            // Compares the numeric enum values: any level whose number is at or below
            // SystemAdmin's counts as allowed to see all users.
            get { return ((int)App.CurrentUserLevel <= (int)App.UserLevel.SystemAdmin); }
        }

        public bool IncludeUnassigned
        {
            get { return _IncludeUnassigned; }
            set 
            {
                _IncludeUnassigned = value;
                OnPropertyChanged("IncludeUnassigned");
            }
        }

        /// <summary>
        /// Set at construction and replaced only by OK, so after a cancel it still holds the
        /// construction time.
        /// </summary>
        public DateTime DateSelected = DateTime.Now;

        public DialogRestoreDeletes()
        {
            InitializeComponent();
            // Lets XAML bindings reach this dialog's own properties without a separate view model.
            DataContext = this;
        }

        private void BaseDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = false;
                Close();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        /// <summary>
        /// Worked example: with DaysBack 3 and the clock at 14:30, the result is 00:00 local time
        /// three calendar days earlier.
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DateTime dtDayBack = DateTime.Now;
            dtDayBack = dtDayBack.AddDays(-DaysBack);
            // Rebuilding from year, month and day drops the time of day and marks the value as
            // Local.
            dtDayBack = new DateTime(dtDayBack.Year, dtDayBack.Month, dtDayBack.Day, 0, 0, 0, 0, DateTimeKind.Local);
            DateSelected = dtDayBack;
            Result = true;
            Close();
        }
    }
}
