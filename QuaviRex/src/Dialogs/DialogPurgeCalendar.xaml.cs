/*
 * Backs a confirmation dialog for purging calendar records, and its XAML binds to the dialog's own
 * properties. The chosen options remain on properties such as IsDeleteAll, IsDeleteOld,
 * DateSelected, UserID, IncludeOwner and IncludeUnassigned after the dialog closes, while OK and
 * Cancel only set DialogResult. A full wipe is confirmed by typing a fixed word. WipeConfirmed is
 * computed rather than stored, so the callback on the WipeConfirmationText dependency property is
 * what raises its change notification. On load, the dialog sets the cutoff date one year back and
 * puts focus in the confirmation box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

using QuaviRex.Options;
using System.Data;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogPurgeCalendar.xaml
    /// </summary>
    public partial class DialogPurgeCalendar : BaseDialog
    {
        /// <summary>
        /// The name of the app that should be verified before eraseing all data.
        /// </summary>
        private string _WipeAppName = App.GetString("DejaCalendar");

        /// <summary>
        /// User ID of who to purge to - users of Manager or Administrator level can remove other users.
        /// </summary>
        private long _UserID = App.CurrentUserID;

        public DialogPurgeCalendar() : base()
        {
            InitializeComponent();
            // The dialog is its own data context, so every XAML binding resolves against the
            // properties declared in this class.
            DataContext = this;
        }

        /// <summary>
        /// Defaults to false, while IsDeleteOld below defaults to true, so a new dialog opens with
        /// the old-records option set and not the erase-all one.
        /// </summary>
        public static readonly DependencyProperty IsDeleteAllProperty = DependencyProperty.Register("IsDeleteAll", typeof(bool), typeof(DialogPurgeCalendar), new PropertyMetadata(false));
        public bool IsDeleteAll
        {
            get { return (bool)GetValue(IsDeleteAllProperty); }
            set { SetValue(IsDeleteAllProperty, value); }
        }


        public static readonly DependencyProperty IsDeleteOldProperty = DependencyProperty.Register("IsDeleteOld", typeof(bool), typeof(DialogPurgeCalendar), new PropertyMetadata(true));
        public bool IsDeleteOld
        {
            get { return (bool)GetValue(IsDeleteOldProperty); }
            set { SetValue(IsDeleteOldProperty, value); }
        }

        /// <summary>
        /// Default is DateTime.MinValue
        /// </summary>
        public static readonly DependencyProperty DateSelectedProperty = DependencyProperty.Register("DateSelected", typeof(DateTime), typeof(DialogPurgeCalendar), new PropertyMetadata(DateTime.MinValue));
        /// <summary>
        /// Reads DateTime.MinValue until BaseDialog_Loaded assigns the one-year-back date, so a
        /// value read before the window loads is not a usable cutoff.
        /// </summary>
        public DateTime DateSelected
        {
            get { return (DateTime)GetValue(DateSelectedProperty); }
            set { SetValue(DateSelectedProperty, value); }
        }

        public string WipeAppName
        {
            get { return _WipeAppName; }
            // WipeText is built from WipeAppName, so the setter notifies both names; otherwise a
            // label bound to WipeText would keep showing the old name.
            set 
            { 
                _WipeAppName = value;
                OnPropertyChanged("WipeAppName");
                OnPropertyChanged("WipeText");
            }
        }

        public string WipeText
        {
            // Has no backing field: each get formats the localized TypeWipeToEraseRecords resource
            // with the current WipeAppName.
            get { return App.GetString("TypeWipeToEraseRecords", WipeAppName); }
        }

        /// <summary>
        /// If WipeConirmationText is 'wipe', then this should return true
        /// </summary>
        public bool WipeConfirmed
        {
            // The comparison ignores case under the invariant culture, so "WIPE" or "Wipe" also
            // confirm; the initial null text compares unequal and gives false.
            get { return string.Equals(WipeConfirmationText, "wipe", StringComparison.InvariantCultureIgnoreCase); }
        }

        /// <summary>
        /// No default value is given, so the text starts as null; the registered callback keeps
        /// bindings to WipeConfirmed up to date as the user types.
        /// </summary>
        public static readonly DependencyProperty WipeConfirmationTextProperty = DependencyProperty.Register("WipeConfirmationText", typeof(string), typeof(DialogPurgeCalendar), new PropertyMetadata(new PropertyChangedCallback(WipeConfirmationTextChanged)));
        public string WipeConfirmationText
        {
            get { return (string)GetValue(WipeConfirmationTextProperty); }
            set { SetValue(WipeConfirmationTextProperty, value); }
        }

        public static readonly DependencyProperty IncludeOwnerProperty = DependencyProperty.Register("IncludeOwner", typeof(bool), typeof(DialogPurgeCalendar), new PropertyMetadata(false));
        public bool IncludeOwner
        {
            get { return (bool)GetValue(IncludeOwnerProperty); }
            set { SetValue(IncludeOwnerProperty, value); }
        }

        public bool IncludeAllUsers
        {
            // True for Full and every level that sorts below it in the enum.
            get { return App.CurrentUserLevel <= QuaviRex.Database.Users.UserLevel.Full; }
        }

        public List<BaseOption<long>> UserList
        {
            get
            {

                // Returns null rather than an empty list when multi-user mode is off, so a bound
                // user picker gets no items at all.
                if (!this.Prefs.App.MultiUserEnabled) return null;
                // A fresh list is built on every get, and for privileged users that means querying
                // the user table each time.
                List<BaseOption<long>> UserList = new List<BaseOption<long>>();
                if (IncludeAllUsers)
                {
                    using (DataTable dtUsers = App.DB.Users.GetRecords())
                    {
                        if (dtUsers != null && dtUsers.Rows.Count > 0)
                        {
                            foreach (DataRow drUser in dtUsers.Rows)
                            {
                                // Column 0 must hold a boxed long, or the unbox throws
                                // InvalidCastException; column 1 becomes a null label if it is not
                                // a string.
                                UserList.Add(new BaseOption<long>(drUser[1] as string, (long)drUser[0]));
                            }
                        }
                    }
                }
                else
                {
                    // Users below the privileged levels get a one-entry list holding only
                    // themselves, which matches the default in _UserID.
                    UserList.Add(new BaseOption<long>(App.CurrentUserName, App.CurrentUserID));

                }
                return UserList;
            }
        }
        public long UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                // Unlike the dependency properties above, this plain field needs an explicit
                // notification so that the user picker's binding sees the change.
                _UserID = value;
                OnPropertyChanged("UserID");
            }
        }

        private bool _IncludeUnassigned = false;
        public bool IncludeUnassigned
        {
            get { return _IncludeUnassigned; }
            set
            {
                _IncludeUnassigned = value;
                OnPropertyChanged("IncludeUnassigned");
            }
        }

        private void SaveCancelMoreControl_Cancel(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult on a window shown with ShowDialog closes it and becomes
            // ShowDialog's return value.
            DialogResult = false;
        }

        private void SaveCancelMoreControl_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime today = DateTime.Now;

            // Midnight today, moved back twelve months: a dialog loaded at 14:30 gets 00:00 on the
            // same day one year earlier, and AddMonths clamps a leap day to the last day of
            // February.
            DateSelected = (new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, 0, DateTimeKind.Local)).AddMonths(-12);
            TextBoxWipeConfirmation.Focus();
        }


        //###############################################################################        
        private static void WipeConfirmationTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static property callbacks receive only the changed object, so the cast hands the
            // change to the instance method below.
            DialogPurgeCalendar dlg = d as DialogPurgeCalendar;
            if (dlg != null) dlg.WipeConfirmationTextChanged();
        }
        /// <summary>
        /// Instance
        /// </summary>
        private void WipeConfirmationTextChanged()
        {
            // Tells bindings that the computed WipeConfirmed may have flipped, because nothing
            // else signals it when the typed text changes.
            OnPropertyChanged("WipeConfirmed");
        }
        //###############################################################################        
    }

}
