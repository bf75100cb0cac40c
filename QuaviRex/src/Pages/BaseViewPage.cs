using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.CategoryPages;

namespace QuaviRex.Pages
{
    /// <summary>
    /// Base of the record view pages: shows one record (DataContext is its row), reloads it when
    /// its table changes, edits its category and note, and clears notifications.
    /// </summary>
    public abstract class BaseViewPage : BasePage
    {
        private const string TAG = "BaseViewPage";

        /// <summary>
        /// Size of the dialog that shows a view page.
        /// </summary>
        public static new Size DefaultSize { get { return new Size(450, 600); } }

        public event RoutedEventHandler RecordLoadComplete;

        private long _RecordID;
        private long _RecordInternalEventID;
        private string _SearchText;
        private bool _OnLoadedDone;

        public DataTable RecordTable { get; set; }
        public bool IsTooltip { get; private set; }

        /// <summary>
        /// True when the record was found.
        /// </summary>
        public bool IsRecordValid { get { return RecordTable != null && RecordTable.Rows.Count > 0; } }
        public bool IsNotify { get; private set; }

        public long RecordID
        {
            get { return _RecordID; }
            set { _RecordID = value; OnPropertyChanged("RecordID"); }
        }

        /// <summary>
        /// The expanded occurrence of a repeating event the page shows; 0 for other records.
        /// </summary>
        public long RecordInternalEventID
        {
            get { return _RecordInternalEventID; }
            set
            {
                if (_RecordInternalEventID == value)
                    return;
                _RecordInternalEventID = value;
                OnPropertyChanged("RecordInternalEventID");
                OnRecordInternalEventIDChanged();
            }
        }

        /// <summary>
        /// Text the list searched for; the note shows it highlighted.
        /// </summary>
        public string SearchText
        {
            get { return _SearchText; }
            set { _SearchText = value; OnPropertyChanged("SearchText"); }
        }

        /// <summary>
        /// The list page next to which this view is shown, if any.
        /// </summary>
        public BaseListPage ListPage
        {
            get
            {
                DependencyObject d = System.Windows.Media.VisualTreeHelper.GetParent(this);
                while (d != null && !(d is BaseListPage))
                    d = System.Windows.Media.VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
                return d as BaseListPage;
            }
        }

        #region Overridable members
        protected virtual string IDField { get { return null; } }
        protected virtual string ModifiedField { get { return null; } }
        protected virtual Uri EditPageUri { get { return null; } }
        public virtual string RecordDisplayName { get { return ""; } }
        protected virtual TextBlock NoteFieldControl { get { return null; } }
        protected virtual EditableTextBlock NoteFieldControl2 { get { return null; } }
        protected virtual HtmlEditControls RichNoteFieldEditControl { get { return null; } }
        protected virtual IInputElement AlternateNoteArea { get { return null; } }
        protected virtual SearchListControl SearchNoteControl { get { return null; } }
        protected virtual TopBarControl TopBarNoteControl { get { return null; } }

        /// <summary>
        /// Reads the record; pages load RecordTable and set the DataContext.
        /// </summary>
        protected virtual void LoadRecord()
        {
        }

        protected virtual void OnRecordLoaded()
        {
            RecordLoadComplete?.Invoke(this, new RoutedEventArgs());
        }

        protected virtual void UpdateCategory(string sCategoryList)
        {
        }

        /// <summary>
        /// Stores changes made on the view page (note, category ...).
        /// </summary>
        protected virtual void UpdateRecord(long lID, Dictionary<string, object> values)
        {
            DBMonitorRefreshNextImmediately = true;
        }

        protected virtual void ClearNotify(bool bResult)
        {
        }

        protected virtual void CurrentApp_PingCompleted(object sender, EventArgs e)
        {
        }

        protected virtual void OnDataContextChanged()
        {
            OnPropertyChanged("RecordDisplayName");
        }

        protected virtual long GetRecordID2()
        {
            return RecordInternalEventID;
        }

        protected virtual void OnRecordInternalEventIDChanged()
        {
        }

        public virtual ActionHistory CreateActionHistory()
        {
            return ActionHistory.CreateViewRecord(PageRecordType, RecordDisplayName, RecordID, GetRecordID2());
        }

        /// <summary>
        /// Shows the record again as it is stored.
        /// </summary>
        public virtual void Refresh()
        {
            LoadRecord();
        }
        #endregion

        #region Loading
        protected override void LoadParameters()
        {
            base.LoadParameters();
            IsTooltip = Parameters.GetBool("isTooltip", false);
            IsNotify = Parameters.GetLong(PARAMETER_NOTIFY, 0) > 0 || Parameters.GetLong(PARAMETER_ALARM_ID, 0) > 0;
            if (Parameters.Contains("searchText"))
                SearchText = Parameters.GetString("searchText", null);
            long lID = Parameters.GetLong(PARAMETER_ID, 0);
            long lID2 = Parameters.GetLong(PARAMETER_INTERNALID, 0);
            bool bChanged = lID != RecordID || lID2 != RecordInternalEventID;
            RecordID = lID;
            _RecordInternalEventID = lID2;
            if (bChanged && _OnLoadedDone && RecordID != 0)
                LoadRecordAndNotify();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            DataContextChanged -= BaseViewPage_DataContextChanged;
            DataContextChanged += BaseViewPage_DataContextChanged;
            if (App.CurrentApp != null)
            {
                App.CurrentApp.PingCompleted -= CurrentApp_PingCompleted;
                App.CurrentApp.PingCompleted += CurrentApp_PingCompleted;
            }
            if (RecordID != 0)
                LoadRecordAndNotify();
            _OnLoadedDone = true;
        }

        protected override void OnUnloaded()
        {
            DataContextChanged -= BaseViewPage_DataContextChanged;
            if (App.CurrentApp != null)
                App.CurrentApp.PingCompleted -= CurrentApp_PingCompleted;
            base.OnUnloaded();
        }

        private void BaseViewPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnDataContextChanged();
            OnRecordLoaded();
            if (!IsTooltip && !IsDialog)
                AddViewToActionHistory();
        }

        private void LoadRecordAndNotify()
        {
            LoadRecord();
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            if (RecordID != 0)
                Refresh();
        }

        /// <summary>
        /// What the page binds to: the first row's view, or null without a record.
        /// </summary>
        protected object RecordsToItemsSource(DataTable table)
        {
            if (table == null || table.Rows.Count == 0)
                return null;
            return table.DefaultView[0];
        }

        /// <summary>
        /// True when the newly read table holds the record as shown (same id and modified time),
        /// so the page need not rebind.
        /// </summary>
        protected bool IsRecordSame(DataTable table)
        {
            if (RecordTable == null || table == null || RecordTable.Rows.Count != table.Rows.Count || table.Rows.Count == 0)
                return false;
            DataRow rowOld = RecordTable.Rows[0], rowNew = table.Rows[0];
            if (!string.IsNullOrEmpty(IDField) && table.Columns.Contains(IDField) && RecordTable.Columns.Contains(IDField) && !Equals(rowOld[IDField], rowNew[IDField]))
                return false;
            if (!string.IsNullOrEmpty(ModifiedField) && table.Columns.Contains(ModifiedField) && RecordTable.Columns.Contains(ModifiedField))
                return Equals(rowOld[ModifiedField], rowNew[ModifiedField]);
            return false;
        }
        #endregion

        #region Fields
        /// <summary>
        /// The record's row; null before it is loaded or when it wasn't found.
        /// </summary>
        protected DataRow Record
        {
            get { return RecordTable != null && RecordTable.Rows.Count > 0 ? RecordTable.Rows[0] : null; }
        }

        public object GetField(string sColumn)
        {
            DataRow row = Record;
            if (row == null || string.IsNullOrEmpty(sColumn) || !row.Table.Columns.Contains(sColumn))
                return null;
            return row[sColumn] is DBNull ? null : row[sColumn];
        }

        public object GetField(int iColumnIndex)
        {
            DataRow row = Record;
            if (row == null || iColumnIndex < 0 || iColumnIndex >= row.Table.Columns.Count)
                return null;
            return row[iColumnIndex] is DBNull ? null : row[iColumnIndex];
        }

        public string GetFieldString(string sColumn, string sDefault = null)
        {
            object o = GetField(sColumn);
            return o == null ? sDefault : (o as string ?? o.ToString());
        }

        public string GetFieldString(int iColumnIndex, string sDefault = null)
        {
            object o = GetField(iColumnIndex);
            return o == null ? sDefault : (o as string ?? o.ToString());
        }

        public long GetFieldLong(string sColumn, long lDefault = 0)
        {
            return ToLong(GetField(sColumn), lDefault);
        }

        public long GetFieldLong(int iColumnIndex, long lDefault = 0)
        {
            return ToLong(GetField(iColumnIndex), lDefault);
        }

        private static long ToLong(object o, long lDefault)
        {
            if (o == null)
                return lDefault;
            if (o is long l)
                return l;
            long lValue;
            return long.TryParse(o.ToString(), out lValue) ? lValue : lDefault;
        }
        #endregion

        #region Actions
        /// <summary>
        /// Lets the user pick the record's categories and stores them.
        /// </summary>
        protected void ChangeCategory(string sCategoryListExisting)
        {
            CategoryManager categoryManager = new CategoryManager();
            CategoryListPage.ShowCategoryPicker(ParentWindow, sCategoryListExisting, true, true, categoryManager, false, false, false, result =>
            {
                if (result != null && result.IsCategory)
                {
                    DBMonitorRefreshNextImmediately = true;
                    UpdateCategory(result.CategoryList);
                }
            });
        }

        /// <summary>
        /// The e-mail addresses of the linked contacts, with addresses typed in among the names.
        /// </summary>
        protected List<string> GetEmailsFromContacts(string sMultiContactIds, string sMultiContactNames)
        {
            return App.DB.Contacts.GetEmailsFromContacts(sMultiContactIds, sMultiContactNames) ?? new List<string>();
        }

        /// <summary>
        /// Opens a new mail to the addresses, or tells that the contacts have none.
        /// </summary>
        protected void SendEmailToLinkedContacts(List<string> listEmails)
        {
            if (listEmails == null || listEmails.Count == 0)
            {
                DialogPrompt.Show(ParentWindow, App.GetString("NoEmailAddressesForLinkedContacts"), PageDisplayName, DialogPrompt.PromptType.OK);
                return;
            }
            Email.LaunchEmail(listEmails, RecordDisplayName);
        }

        /// <summary>
        /// Puts a date stamp into the note being edited (plain or rich) and stores the note field.
        /// </summary>
        protected void AddDateTimeStamp(string sField, TextBox textBox, RichTextBox richTextBox)
        {
            if (richTextBox != null && richTextBox.IsVisible)
            {
                AddDateTimeStamp(richTextBox);
                return;
            }
            if (textBox != null && !string.IsNullOrEmpty(sField))
            {
                // The box may show the note shortened: the stamp goes into the whole note.
                int iCaret = textBox.CaretIndex;
                textBox.SetCurrentValue(TextBox.TextProperty, GetFieldString(sField, ""));
                textBox.CaretIndex = Math.Min(iCaret, textBox.Text.Length);
            }
            AddDateTimeStamp(textBox);
            if (textBox != null && !string.IsNullOrEmpty(sField) && RecordID != 0)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values[sField] = textBox.Text;
                UpdateRecord(RecordID, values);
            }
        }

        protected void AddDateTimeStamp(int iColumnIndex, TextBox textBox, RichTextBox richTextBox)
        {
            DataRow row = Record;
            string sField = row != null && iColumnIndex >= 0 && iColumnIndex < row.Table.Columns.Count ? row.Table.Columns[iColumnIndex].ColumnName : null;
            AddDateTimeStamp(sField, textBox, richTextBox);
        }

        /// <summary>
        /// Stores a category list that names a category twice once with each category once.
        /// </summary>
        protected void CheckAndRemoveDuplicateCategories(string sMultiCategory)
        {
            if (string.IsNullOrEmpty(sMultiCategory) || RecordID == 0 || IsUserReadOnly)
                return;
            List<string> list = BaseTable.ToList<string>(sMultiCategory) ?? new List<string>();
            List<string> listDistinct = list.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
            if (listDistinct.Count == list.Count)
                return;
            Log.d(TAG, "CheckAndRemoveDuplicateCategories() removing duplicates from " + sMultiCategory);
            UpdateCategory(BaseTable.NormalizeList(string.Join(";", listDistinct)));
        }

        /// <summary>
        /// Shows the full note again after it was shown shortened.
        /// </summary>
        protected void ResetStringLimitConverter(string sResourceName)
        {
            if (TryFindResource(sResourceName) is Converters.StringLimitConverter converter)
                converter.IsEnabled = true;
        }

        /// <summary>
        /// Calls a phone number of the record: on the user's phone (a message to its FCM ID) when
        /// that is set up, else through the Windows dialer or the program the dialer prefix opens.
        /// </summary>
        public void CallPhone(string sPhone, string sName, Options.PhoneCallType callType)
        {
            if (string.IsNullOrWhiteSpace(sPhone) || callType == Options.PhoneCallType.None)
                return;
            Log.d(TAG, "CallPhone(" + sPhone + ", " + callType + ")");
            // The number link asks for the phone; other links go there unless the Windows dialer is chosen.
            if (Prefs.General.UseFCMDialer && (callType == Options.PhoneCallType.FCM || !Prefs.General.UseWindowsDialer))
            {
                string sError;
                if (!FirebaseCloudMessagingHelper.SendCallPhoneMessage(Prefs.General.FCMID, sPhone, sName, out sError) && !string.IsNullOrEmpty(sError))
                    DialogPrompt.Show(ParentWindow, sError, PageDisplayName, DialogPrompt.PromptType.OK);
                return;
            }
            if (Prefs.General.UseWindowsDialer)
                DialerHelper.Call(sPhone);
            else
            {
                try
                {
                    System.Diagnostics.Process.Start(Prefs.General.WindowsDialerPrefix + sPhone);
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "CallPhone()", ex);
                }
            }
        }

        /// <summary>
        /// Records that this record was viewed, for the back button.
        /// </summary>
        public void AddViewToActionHistory()
        {
            ActionHistory actionHistory = CreateActionHistory();
            if (actionHistory != null && RecordID != 0 && !ActionHistory.IsTopOfBack(actionHistory))
                ActionHistory.Add(actionHistory);
        }

        /// <summary>
        /// OK of a notification dialog: the notification is done.
        /// </summary>
        public void OnOK()
        {
            if (IsNotify)
                ClearNotify(true);
        }

        /// <summary>
        /// Cancel of a notification dialog: the notification is dismissed.
        /// </summary>
        public void OnCancel()
        {
            if (IsNotify)
                ClearNotify(false);
        }
        #endregion
    }
}
