/*
 * Backs a confirmation dialog for purging task records, with the dialog acting as the data context
 * for its own XAML. IsDeleteAll, IsDeleteCompleted, UserID, IncludeOwner and IncludeUnassigned
 * keep the choices after the dialog closes, and OK and Cancel only set DialogResult. A full wipe
 * requires typing a fixed word into the confirmation box, which gets focus on load. The text's
 * dependency-property callback raises the change notification for the computed WipeConfirmed flag.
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
    /// Interaction logic for DialogPurgeTasks.xaml
    /// </summary>
    public partial class DialogPurgeTasks : BaseDialog
    {
        /// <summary>
        /// The name of the app that should be verified before eraseing all data.
        /// </summary>
        private string _WipeAppName = App.GetString("DejaTasks");

        /// <summary>
        /// The user that should be purged records for - in some cases not the current user - for managers.  Default is current UserID.
        /// </summary>
        private long _UserID = App.CurrentUserID;

        public DialogPurgeTasks() : base()
        {
            InitializeComponent();
            // Set after InitializeComponent so that the XAML bindings resolve against this
            // dialog's properties.
            DataContext = this;
        }

        public static readonly DependencyProperty IsDeleteAllProperty = DependencyProperty.Register("IsDeleteAll", typeof(bool), typeof(DialogPurgeTasks), new PropertyMetadata(false));
        public bool IsDeleteAll
        {
            get { return (bool)GetValue(IsDeleteAllProperty); }
            set { SetValue(IsDeleteAllProperty, value); }
        }


        /// <summary>
        /// Starts true, while IsDeleteAll starts false, so the completed-tasks purge is the
        /// preselected choice.
        /// </summary>
        public static readonly DependencyProperty IsDeleteCompletedProperty = DependencyProperty.Register("IsDeleteCompleted", typeof(bool), typeof(DialogPurgeTasks), new PropertyMetadata(true));
        public bool IsDeleteCompleted
        {
            get { return (bool)GetValue(IsDeleteCompletedProperty); }
            set { SetValue(IsDeleteCompletedProperty, value); }
        }

        public string WipeAppName
        {
            get { return _WipeAppName; }
            // Notifies WipeText as well, because that text is derived from WipeAppName on each
            // read.
            set 
            { 
                _WipeAppName = value;
                OnPropertyChanged("WipeAppName");
                OnPropertyChanged("WipeText");
            }
        }

        public string WipeText
        {
            // Formats the localized TypeWipeToEraseRecords resource with the app name; nothing is
            // cached.
            get { return App.GetString("TypeWipeToEraseRecords", WipeAppName); }
        }

        /// <summary>
        /// If WipeConirmationText is 'wipe', then this should return true
        /// </summary>
        public bool WipeConfirmed
        {
            // Accepts any casing of the word under the invariant culture; the default null text
            // yields false.
            get { return string.Equals(WipeConfirmationText, "wipe", StringComparison.InvariantCultureIgnoreCase); }
        }

        /// <summary>
        /// The change callback is what lets WipeConfirmed, which has no storage of its own, notify
        /// its bindings.
        /// </summary>
        public static readonly DependencyProperty WipeConfirmationTextProperty = DependencyProperty.Register("WipeConfirmationText", typeof(string), typeof(DialogPurgeTasks), new PropertyMetadata(new PropertyChangedCallback(WipeConfirmationTextChanged)));
        public string WipeConfirmationText
        {
            get { return (string)GetValue(WipeConfirmationTextProperty); }
            set { SetValue(WipeConfirmationTextProperty, value); }
        }

        public static readonly DependencyProperty IncludeOwnerProperty = DependencyProperty.Register("IncludeOwner", typeof(bool), typeof(DialogPurgeTasks), new PropertyMetadata(false));
        public bool IncludeOwner
        {
            get { return (bool)GetValue(IncludeOwnerProperty); }
            set { SetValue(IncludeOwnerProperty, value); }
        }

        public bool IncludeAllUsers
        {
            // True for Full and every level that sorts below it in the enum; any other level
            // sees only its own user.
            get { return App.CurrentUserLevel <= QuaviRex.Database.Users.UserLevel.Full; }
        }

        public List<BaseOption<long>> UserList
        {
            get
            {

                // Multi-user mode off gives null, not an empty list.
                if (!this.Prefs.App.MultiUserEnabled) return null;
                List<BaseOption<long>> UserList = new List<BaseOption<long>>();
                // Privileged users get every row of the user table; an empty or null table leaves
                // the list empty.
                if (IncludeAllUsers)
                {
                    using (DataTable dtUsers = App.DB.Users.GetRecords())
                    {
                        if (dtUsers != null && dtUsers.Rows.Count > 0)
                        {
                            foreach (DataRow drUser in dtUsers.Rows)
                            {
                                // Assumes column 0 is a long ID, since unboxing any other type
                                // throws, and column 1 is the display name, which becomes null if
                                // it is not a string.
                                UserList.Add(new BaseOption<long>(drUser[1] as string, (long)drUser[0]));
                            }
                        }
                    }
                }
                else
                {
                    // Any other level gets a single entry for the current user, matching the
                    // default _UserID.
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
                // A plain field, so the setter raises the notification itself for the bound user
                // picker.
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
            // On a modal window, assigning DialogResult closes it and is returned by ShowDialog.
            DialogResult = false;
        }

        private void SaveCancelMoreControl_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike the calendar purge dialog, there is no date to initialize here, so loading
            // only moves focus to the confirmation box.
            TextBoxWipeConfirmation.Focus();
        }


        //###############################################################################        
        private static void WipeConfirmationTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Forwards the static callback to the instance whose text changed.
            DialogPurgeTasks dlg = d as DialogPurgeTasks;
            if (dlg != null) dlg.WipeConfirmationTextChanged();
        }
        /// <summary>
        /// Instance
        /// </summary>
        private void WipeConfirmationTextChanged()
        {
            // Signals a possible change in WipeConfirmed after every edit of the confirmation
            // text.
            OnPropertyChanged("WipeConfirmed");
        }
        //###############################################################################        
    }

}
