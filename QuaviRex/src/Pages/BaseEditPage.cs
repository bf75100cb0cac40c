using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages
{
    /// <summary>
    /// Base of the record edit pages: loads one record into a DataRow (the page's DataContext),
    /// keeps the changed fields, and saves, copies, deletes or stores the record as a template.
    /// </summary>
    public abstract class BaseEditPage : BasePage
    {
        private const string TAG = "BaseEditPage";

        /// <summary>
        /// Value of the "manage" entry that option pickers add at their end.
        /// </summary>
        public const long OPTION_MANAGE = -1000;

        /// <summary>
        /// What an edit of a repeating record changes: the whole series (Base), this occurrence,
        /// or this and the following occurrences.
        /// </summary>
        public enum EditMode
        {
            Base,
            Instance,
            Future,
        }

        private DataTable _RecordTable;
        private DataRow _Record;
        private long _LoadedRecordID = -1;
        private long _LoadedRecordCopiedID = -1;
        private bool _LoadingRecord;
        private SaveCancelMoreControl _SaveCancelMoreHooked;

        public long RecordID { get; set; }
        public long RecordCopiedID { get; protected set; }
        public long TemplateID { get; protected set; }
        public Dictionary<string, object> ChangedFields { get; private set; } = new Dictionary<string, object>();
        public bool IsChanged { get; protected set; }
        public bool IsRecordLoaded { get; private set; }
        public bool IsTemplate { get; protected set; }
        public bool IsSaveAllowed { get; protected set; }
        public bool CloseOnSave { get; set; } = true;
        public bool FocusTextBoxAtEnd { get; set; } = true;
        public bool IsCopiedRecord { get { return RecordCopiedID != 0; } }

        /// <summary>
        /// The record's table (one row) as loaded.
        /// </summary>
        public DataTable RecordTable { get { return _RecordTable; } }

        /// <summary>
        /// The page was opened to move the record to another time.
        /// </summary>
        public bool IsRescheduled { get { return Parameters.GetBool("rescheduled", false); } }
        public bool IsRecordNew { get { return RecordID == 0; } }
        public ObservableCollection<AttachmentEditButton.AttachmentItem> AttachmentList { get; private set; } = new ObservableCollection<AttachmentEditButton.AttachmentItem>();

        /// <summary>
        /// The notify option is offered when records can be given to other users.
        /// </summary>
        public bool ShowNotify { get { return Prefs.App.MultiUserEnabled; } }

        public SaveCancelMoreBaseControl.MoreModeOption MoreMode
        {
            get { return SaveCancelMorePage != null ? SaveCancelMorePage.MoreMode : _MoreMode; }
            set
            {
                _MoreMode = value;
                if (SaveCancelMorePage != null)
                    SaveCancelMorePage.MoreMode = value;
                OnPropertyChanged("MoreMode");
            }
        }
        private SaveCancelMoreBaseControl.MoreModeOption _MoreMode = SaveCancelMoreBaseControl.MoreModeOption.More;

        #region Overridable members
        protected abstract SaveCancelMoreControl SaveCancelMore { get; }

        /// <summary>
        /// The page's save/cancel bar: the one it returns, else the one its XAML names
        /// SaveCancelMoreControl.
        /// </summary>
        private SaveCancelMoreControl SaveCancelMorePage
        {
            get { return SaveCancelMore ?? FindName("SaveCancelMoreControl") as SaveCancelMoreControl; }
        }
        protected abstract Control FocusInitial { get; }
        protected abstract TextBox TemplateNameControl { get; }
        protected virtual TextBox NoteFieldControl { get { return null; } }
        protected virtual RichTextBox RichNoteFieldControl { get { return null; } }
        protected virtual HtmlEditControls RichNoteFieldEditControl { get { return null; } }
        protected virtual string UserIDField { get { return null; } }
        protected virtual string NoteField { get { return null; } }
        protected virtual string PrivateField { get { return null; } }
        protected virtual bool SupportsRecordTemplates { get { return false; } }

        protected virtual DataTable LoadRecord()
        {
            return null;
        }

        /// <summary>
        /// Decides whether the record may be saved; pages store the changes after calling it.
        /// </summary>
        public virtual void SaveRecord()
        {
            IsSaveAllowed = !IsUserReadOnly;
            if (IsSaveAllowed && IsUserLimited && !IsRecordNew && !string.IsNullOrEmpty(UserIDField))
            {
                long lOwner = GetFieldLong(UserIDField, 0);
                IsSaveAllowed = lOwner == 0 || lOwner == App.CurrentUserID;
            }
            if (IsTemplate && TemplateNameControl != null && string.IsNullOrWhiteSpace(TemplateNameControl.Text))
            {
                DialogPrompt.Show(ParentWindow, App.GetString("TemplateNameRequired"), PageDisplayName, DialogPrompt.PromptType.OK);
                IsSaveAllowed = false;
                CloseOnSave = false;
            }
        }

        protected virtual void DeleteRecord()
        {
        }

        protected virtual string GetRecordDisplayString(long lID)
        {
            return "";
        }

        protected virtual string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmation", GetRecordDisplayString(lID));
        }

        /// <summary>
        /// Fills a new record's row; returns false when nothing was set.
        /// </summary>
        protected virtual bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            return row != null;
        }

        /// <summary>
        /// Sets the defaults of a new record: owner, privacy and the linked contacts of the page
        /// parameters.
        /// </summary>
        protected virtual void InitializeDefaultValues()
        {
            if (!string.IsNullOrEmpty(UserIDField) && GetFieldLong(UserIDField, 0) == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser)
                SetField(UserIDField, App.CurrentUserID);
            if (!string.IsNullOrEmpty(PrivateField) && Parameters.GetBool(PARAMETER_PRIVATE_AUTO, false))
                SetField(PrivateField, 1L);
            AddDefaultContactsFromParameters();
        }

        /// <summary>
        /// Takes the fields that came in with the page parameters (imported or dropped data).
        /// </summary>
        protected virtual void InitializeImportedFields()
        {
        }

        protected virtual void OnRecordLoaded()
        {
        }

        protected virtual void OnTemplateDataLoaded()
        {
        }

        protected virtual bool IsCopyField(string sField)
        {
            return !string.IsNullOrEmpty(sField);
        }

        protected virtual void OnFieldChanged(object sender, DataColumnChangeEventArgs e)
        {
        }

        protected virtual void OnMore()
        {
            OnPropertyChanged("MoreMode");
        }

        /// <summary>
        /// The fields of another record type that a new record takes over (e.g. a task from an
        /// event); null when there is nothing to convert.
        /// </summary>
        protected virtual Dictionary<string, object> ConvertToRecordType(long lIDSource, BaseTable.RecordType recordTypeSource)
        {
            return null;
        }

        protected virtual void AddDefaultContact(long lContactID, string sContactName, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
        {
        }

        protected virtual void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
        {
        }
        #endregion

        #region Loading
        protected override void LoadParameters()
        {
            base.LoadParameters();
            RecordID = Parameters.GetLong(PARAMETER_ID, 0);
            IsTemplate = Parameters.GetBool(PARAMETER_IS_TEMPLATE, false);
            if (Parameters.GetBool(PARAMETER_CREATE_COPY, false) && RecordID != 0)
            {
                RecordCopiedID = RecordID;
                RecordID = 0;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            HookSaveCancelMore(true);
            LoadRecordData();
        }

        protected override void OnUnloaded()
        {
            HookSaveCancelMore(false);
            base.OnUnloaded();
        }

        /// <summary>
        /// New parameters for a loaded page (e.g. set by the dialog after loading) load the record
        /// they name.
        /// </summary>
        protected override void OnParametersChanged()
        {
            base.OnParametersChanged();
            if (IsRecordLoaded && (RecordID != _LoadedRecordID || RecordCopiedID != _LoadedRecordCopiedID))
                LoadRecordData();
        }

        private void SaveCancelMore_MoreModeChanged(object sender, EventArgs e)
        {
            _MoreMode = _SaveCancelMoreHooked.MoreMode;
            OnMore();
        }

        private void HookSaveCancelMore(bool bHook)
        {
            System.ComponentModel.DependencyPropertyDescriptor dpdMoreMode = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(SaveCancelMoreBaseControl.MoreModeProperty, typeof(SaveCancelMoreBaseControl));
            if (_SaveCancelMoreHooked != null)
            {
                _SaveCancelMoreHooked.OK -= SaveCancelMore_OK;
                _SaveCancelMoreHooked.Cancel -= SaveCancelMore_Cancel;
                dpdMoreMode.RemoveValueChanged(_SaveCancelMoreHooked, SaveCancelMore_MoreModeChanged);
                _SaveCancelMoreHooked = null;
            }
            if (bHook && SaveCancelMorePage != null)
            {
                _SaveCancelMoreHooked = SaveCancelMorePage;
                _SaveCancelMoreHooked.OK += SaveCancelMore_OK;
                _SaveCancelMoreHooked.Cancel += SaveCancelMore_Cancel;
                _SaveCancelMoreHooked.MoreMode = _MoreMode;
                dpdMoreMode.AddValueChanged(_SaveCancelMoreHooked, SaveCancelMore_MoreModeChanged);
            }
        }

        /// <summary>
        /// Loads the record (or a copy, or a new one with its defaults) and shows it.
        /// </summary>
        protected void LoadRecordData()
        {
            _LoadingRecord = true;
            try
            {
                if (_RecordTable != null)
                    _RecordTable.ColumnChanged -= RecordTable_ColumnChanged;
                ChangedFields = new Dictionary<string, object>();
                IsChanged = false;

                // A template page edits the template RecordID names; its fields come from the
                // template's data on an empty row of the record table.
                long lSaveID = RecordID;
                long lTemplateID = IsTemplate ? RecordID : Parameters.GetLong("templateID", 0);
                long lLoadID = IsTemplate ? 0 : (IsCopiedRecord ? RecordCopiedID : RecordID);
                _LoadedRecordID = RecordID;
                _LoadedRecordCopiedID = RecordCopiedID;
                RecordID = lLoadID;
                DataTable table = LoadRecord();
                RecordID = lSaveID;

                if (table == null)
                {
                    Log.e(TAG, "LoadRecordData() no record table for " + GetType().Name);
                    return;
                }
                DataRow row;
                if (table.Rows.Count > 0 && lLoadID != 0 && !IsCopiedRecord)
                {
                    row = table.Rows[0];
                }
                else if (table.Rows.Count > 0 && IsCopiedRecord)
                {
                    DataRow source = table.Rows[0];
                    row = table.NewRow();
                    InitializeDefaultValuesForDataRow(row);
                    foreach (DataColumn column in table.Columns)
                    {
                        if (IsCopyField(column.ColumnName) && !column.ColumnName.Equals(table.PrimaryKey.FirstOrDefault()?.ColumnName))
                            row[column] = source[column];
                    }
                    table.Rows.Clear();
                    table.Rows.Add(row);
                }
                else
                {
                    table.Rows.Clear();
                    row = table.NewRow();
                    InitializeDefaultValuesForDataRow(row);
                    table.Rows.Add(row);
                }
                _RecordTable = table;
                _Record = row;
                table.ColumnChanged += RecordTable_ColumnChanged;

                if (IsCopiedRecord)
                {
                    // A copy is saved as a new record with all of its copied fields.
                    foreach (DataColumn column in table.Columns)
                    {
                        if (IsCopyField(column.ColumnName) && !(row[column] is DBNull))
                            ChangedFields[column.ColumnName] = row[column];
                    }
                }
                if (IsRecordNew || IsTemplate)
                {
                    if (IsRecordNew && Parameters.Contains(PARAMETER_CREATE_COPY_TYPE) && Parameters.GetLong(PARAMETER_ID, 0) != 0)
                    {
                        Dictionary<string, object> converted = ConvertToRecordType(Parameters.GetLong(PARAMETER_ID, 0), (BaseTable.RecordType)Parameters.GetLong(PARAMETER_CREATE_COPY_TYPE, 0));
                        if (converted != null)
                        {
                            foreach (var entry in converted)
                                SetField(entry.Key, entry.Value);
                        }
                    }
                    if (IsRecordNew)
                    {
                        InitializeDefaultValues();
                        InitializeImportedFields();
                    }
                    if (lTemplateID > 0)
                        LoadTemplateData(lTemplateID);
                }
                LoadAttachments();
                if (TemplateNameControl != null)
                    TemplateNameControl.Visibility = IsTemplate ? Visibility.Visible : Visibility.Collapsed;
                DataContext = table.DefaultView[0];
                if (NoteFieldControl != null && !string.IsNullOrEmpty(NoteField))
                    NoteFieldControl.Text = GetFieldString(NoteField, "");
                IsRecordLoaded = true;
                OnRecordLoaded();
            }
            finally
            {
                _LoadingRecord = false;
            }
            FocusFirstControl();
        }

        private void FocusFirstControl()
        {
            Control control = FocusInitial;
            if (control == null)
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                control.Focus();
                if (control is TextBox textBox && FocusTextBoxAtEnd)
                    textBox.CaretIndex = textBox.Text == null ? 0 : textBox.Text.Length;
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// A new record made from a template (or the template being edited) takes the template's
        /// stored fields; they count as changed, so saving keeps all of them.
        /// </summary>
        private void LoadTemplateData(long lTemplateID)
        {
            using (DataTable table = App.DB.Templates.GetRecord(lTemplateID))
            {
                if (table == null || table.Rows.Count == 0)
                    return;
                if (IsTemplate && TemplateNameControl != null)
                    TemplateNameControl.Text = table.Rows[0][Templates.Fields.NAME] as string;
                string sData = table.Rows[0][Templates.Fields.DATA] as string;
                if (string.IsNullOrWhiteSpace(sData))
                    return;
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(sData);
                foreach (var property in json.Properties())
                {
                    if (property.Value == null || property.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                        continue;
                    SetField(property.Name, property.Value.ToObject<object>());
                }
            }
            TemplateID = lTemplateID;
            if (!IsTemplate)
                IsChanged = true;
            OnTemplateDataLoaded();
        }

        private void RecordTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            object value = e.ProposedValue is DBNull ? null : e.ProposedValue;
            ChangedFields[e.Column.ColumnName] = value;
            if (!_LoadingRecord)
                IsChanged = true;
            OnFieldChanged(sender, e);
        }
        #endregion

        #region Fields
        private DataColumn GetColumn(int iColumnIndex)
        {
            if (_Record == null || iColumnIndex < 0 || iColumnIndex >= _Record.Table.Columns.Count)
                return null;
            return _Record.Table.Columns[iColumnIndex];
        }

        /// <summary>
        /// Sets a field of the record; fields the loaded row lacks are kept in ChangedFields only.
        /// </summary>
        public void SetField(string sColumn, object value)
        {
            if (string.IsNullOrEmpty(sColumn))
                return;
            if (_Record != null && _Record.Table.Columns.Contains(sColumn))
            {
                DataColumn column = _Record.Table.Columns[sColumn];
                object converted = ConvertForColumn(column, value);
                if (Equals(_Record[column], converted))
                    return;
                _Record[column] = converted;
            }
            else
            {
                ChangedFields[sColumn] = value;
                if (!_LoadingRecord)
                    IsChanged = true;
            }
        }

        public void SetField(int iColumnIndex, object value)
        {
            DataColumn column = GetColumn(iColumnIndex);
            if (column != null)
                SetField(column.ColumnName, value);
        }

        public void SetField(Enum column, object value)
        {
            SetField(Convert.ToInt32(column, CultureInfo.InvariantCulture), value);
        }

        public void SetFieldString(string sColumn, string sValue) { SetField(sColumn, sValue); }
        public void SetFieldString(int iColumnIndex, string sValue) { SetField(iColumnIndex, sValue); }
        public void SetFieldString(Enum column, string sValue) { SetField(column, sValue); }
        public void SetFieldLong(string sColumn, long lValue) { SetField(sColumn, lValue); }
        public void SetFieldLong(int iColumnIndex, long lValue) { SetField(iColumnIndex, lValue); }
        public void SetFieldLong(Enum column, long lValue) { SetField(column, lValue); }

        private static object ConvertForColumn(DataColumn column, object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is DBNull || column.DataType == typeof(object) || column.DataType.IsInstanceOfType(value))
                return value;
            try
            {
                if (value is bool b && (column.DataType == typeof(long) || column.DataType == typeof(int)))
                    return Convert.ChangeType(b ? 1 : 0, column.DataType, CultureInfo.InvariantCulture);
                return Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        public object GetField(string sColumn)
        {
            if (string.IsNullOrEmpty(sColumn))
                return null;
            if (_Record != null && _Record.Table.Columns.Contains(sColumn))
            {
                object o = _Record[sColumn];
                return o is DBNull ? null : o;
            }
            object value;
            return ChangedFields.TryGetValue(sColumn, out value) ? value : null;
        }

        public object GetField(int iColumnIndex)
        {
            DataColumn column = GetColumn(iColumnIndex);
            return column == null ? null : GetField(column.ColumnName);
        }

        public string GetFieldString(string sColumn, string sDefaultIfNotSet = null)
        {
            object o = GetField(sColumn);
            return o == null ? sDefaultIfNotSet : (o as string ?? Convert.ToString(o, CultureInfo.InvariantCulture));
        }

        public string GetFieldString(int iColumnIndex, string sDefaultIfNotSet = null)
        {
            DataColumn column = GetColumn(iColumnIndex);
            return column == null ? sDefaultIfNotSet : GetFieldString(column.ColumnName, sDefaultIfNotSet);
        }

        public string GetFieldString(Enum column, string sDefaultIfNotSet = null)
        {
            return GetFieldString(Convert.ToInt32(column, CultureInfo.InvariantCulture), sDefaultIfNotSet);
        }

        public long GetFieldLong(string sColumn, long lDefaultIfNotSet = 0)
        {
            object o = GetField(sColumn);
            if (o == null)
                return lDefaultIfNotSet;
            if (o is long l)
                return l;
            if (o is bool b)
                return b ? 1 : 0;
            long lValue;
            return long.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out lValue) ? lValue : lDefaultIfNotSet;
        }

        public long GetFieldLong(int iColumnIndex, long lDefaultIfNotSet = 0)
        {
            DataColumn column = GetColumn(iColumnIndex);
            return column == null ? lDefaultIfNotSet : GetFieldLong(column.ColumnName, lDefaultIfNotSet);
        }

        public long GetFieldLong(Enum column, long lDefaultIfNotSet = 0)
        {
            return GetFieldLong(Convert.ToInt32(column, CultureInfo.InvariantCulture), lDefaultIfNotSet);
        }

        protected void LogChangedFields()
        {
            foreach (var entry in ChangedFields)
                Log.d(TAG, "ChangedField " + entry.Key + " = " + (entry.Value == null ? "null" : entry.Value.ToString()));
        }

        /// <summary>
        /// Takes the table's default values into the new record's row; the named fields (e.g. time
        /// stamps) are left to the page.
        /// </summary>
        protected bool InitializeDefaultValuesFromDB(DataRow row, Dictionary<string, object> defaultValues, params string[] sSkipFields)
        {
            if (row == null || defaultValues == null)
                return false;
            bool bSet = false;
            foreach (var entry in defaultValues)
            {
                if (sSkipFields != null && sSkipFields.Contains(entry.Key))
                    continue;
                if (row.Table.Columns.Contains(entry.Key))
                {
                    row[entry.Key] = entry.Value ?? DBNull.Value;
                    bSet = true;
                }
            }
            return bSet;
        }
        #endregion

        #region Top bar
        protected override void AddTopBarOptions(Helpers.TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);
            if (IsUserReadOnly)
                return;
            topBarHelper.Add(Helpers.TopBarHelper.TOPBAR_ID_SAVE);
            if (!IsRecordNew && !IsTemplate)
                topBarHelper.Add(Helpers.TopBarHelper.TOPBAR_ID_DELETE);
        }

        protected override void OnTopBarOption(TopBarOption item)
        {
            base.OnTopBarOption(item);
            if (item == null)
                return;
            switch (item.ID)
            {
                case Helpers.TopBarHelper.TOPBAR_ID_SAVE:
                    SaveCancelMore_OK(this, new RoutedEventArgs());
                    break;
                case Helpers.TopBarHelper.TOPBAR_ID_DELETE:
                    OnDelete();
                    break;
            }
        }

        /// <summary>
        /// Asks, then deletes the record and closes the page.
        /// </summary>
        private void OnDelete()
        {
            if (IsRecordNew || IsUserReadOnly)
                return;
            if (DialogPrompt.Show(ParentWindow, GetDeleteConfirmationMessage(RecordID), PageDisplayName, DialogPrompt.PromptType.YesNo) != DialogPrompt.PromptResult.Yes)
                return;
            DeleteRecord();
            CloseParent(true);
        }
        #endregion

        #region Saving
        /// <summary>
        /// Saves without asking, e.g. before a child page needs the record's id.
        /// </summary>
        public void ForceSaveRecord()
        {
            bool bClose = CloseOnSave;
            CloseOnSave = false;
            SaveRecord();
            CloseOnSave = bClose;
        }

        protected void SaveCancelMore_OK(object sender, RoutedEventArgs e)
        {
            CloseOnSave = true;
            if (NoteFieldControl != null && !string.IsNullOrEmpty(NoteField) && NoteFieldControl.Text != GetFieldString(NoteField, ""))
                SetField(NoteField, NoteFieldControl.Text);
            SaveRecord();
            if (CloseOnSave)
                CloseParent(true);
        }

        protected void SaveCancelMore_Cancel(object sender, RoutedEventArgs e)
        {
            CloseParent(false);
        }

        /// <summary>
        /// Closes the page without saving.
        /// </summary>
        protected void Close()
        {
            CloseParent(false);
        }

        private void CloseParent(bool bResult)
        {
            Window window = ParentWindow;
            if (window == null)
            {
                if (NavigationService != null && NavigationService.CanGoBack)
                    NavigationService.GoBack();
                return;
            }
            try
            {
                window.DialogResult = bResult;
            }
            catch (InvalidOperationException)
            {
                // not shown as a dialog
            }
            window.Close();
        }

        /// <summary>
        /// Stores the record's fields as a template under the name the page shows.
        /// </summary>
        protected void SaveTemplate(Dictionary<string, object> valuesTemplate)
        {
            if (valuesTemplate == null)
                return;
            Dictionary<string, object> values = new Dictionary<string, object>(valuesTemplate);
            if (TemplateNameControl != null)
                values[Templates.Fields.NAME] = TemplateNameControl.Text;
            values[Templates.Fields.RECORD_TYPE] = (long)PageRecordType;
            values[Templates.Fields.TEMPLATE_TYPE] = (long)Templates.TemplateType.RecordData;
            values[Templates.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            if (RecordID == 0)
            {
                values[Templates.Fields.CREATEDATE] = values[Templates.Fields.MODIFIED_HH];
                RecordID = App.DB.Templates.AddRecord(values);
                OnRecordAdded(BaseTable.RecordType.Template, RecordID);
            }
            else
            {
                App.DB.Templates.UpdateRecord(RecordID, values);
                OnRecordChanged(BaseTable.RecordType.Template, RecordID);
            }
        }

        private void LoadAttachments()
        {
            AttachmentList.Clear();
            long lID = IsCopiedRecord ? RecordCopiedID : RecordID;
            if (lID == 0 || IsTemplate || App.DB.Attachments == null)
                return;
            using (DataTable table = App.DB.Attachments.GetRecords(Attachments.Fields.RECORD_TYPE + "=? AND " + Attachments.Fields.RECORDID + "=?",
                new string[] { ((long)PageRecordType).ToString(), lID.ToString() }, null))
            {
                if (table == null)
                    return;
                foreach (DataRow row in table.Rows)
                {
                    long lAttachmentID = IsCopiedRecord ? 0 : (long)row[Attachments.Fields.ID];
                    AttachmentList.Add(new AttachmentEditButton.AttachmentItem(lAttachmentID, App.GetAttachmentPath(row[Attachments.Fields.FILE] as string), row[Attachments.Fields.NAME] as string));
                }
            }
        }

        /// <summary>
        /// Adds new attachments (copied into the attachment folder) and removes deleted ones;
        /// returns true when the record's attachments changed.
        /// </summary>
        protected bool SaveAttachmentItems(BaseTable.RecordType recordType, long lRecordID, List<AttachmentEditButton.AttachmentItem> listItems)
        {
            if (lRecordID == 0 || listItems == null)
                return false;
            bool bChanged = false;
            foreach (AttachmentEditButton.AttachmentItem item in listItems)
            {
                if (item.Deleted)
                {
                    if (item.ID > 0)
                    {
                        App.DB.Attachments.DeleteRecord(item.ID);
                        bChanged = true;
                    }
                    continue;
                }
                if (item.ID > 0 || string.IsNullOrEmpty(item.FilePath) || !File.Exists(item.FilePath))
                    continue;
                long lSize = new FileInfo(item.FilePath).Length;
                uint crc = Attachments.Crc(item.FilePath);
                long lMasterID;
                string sPath = App.GetAttachmentPath(item.FilePath, true, crc, lSize, out lMasterID);
                Dictionary<string, object> values = new Dictionary<string, object>();
                values[Attachments.Fields.NAME] = item.Name;
                values[Attachments.Fields.FILE] = Path.GetFileName(sPath);
                values[Attachments.Fields.RECORD_TYPE] = (long)recordType;
                values[Attachments.Fields.RECORDID] = lRecordID;
                values[Attachments.Fields.SIZE] = lSize;
                values[Attachments.Fields.CRC] = (long)crc;
                values[Attachments.Fields.MASTERID] = lMasterID;
                values[Attachments.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                item.ID = App.DB.Attachments.AddRecord(values);
                bChanged = true;
            }
            if (bChanged)
                App.DB.UpdateHasAttachment(recordType, lRecordID);
            return bChanged;
        }

        /// <summary>
        /// Asks whether a record linked to a private contact becomes private too.
        /// </summary>
        protected bool ShowAutoPrivatePrompt()
        {
            return DialogPrompt.Show(ParentWindow, App.GetString("AutoPrivatePrompt"), PageDisplayName, DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes;
        }

        /// <summary>
        /// True when the user's program reported in recently, so a record given to them reaches
        /// them soon.
        /// </summary>
        protected bool IsUserPingRecent(long lUserID, out DateTime dtLastPing)
        {
            dtLastPing = DateTime.MinValue;
            if (lUserID <= 0 || lUserID == App.CurrentUserID)
                return true;
            using (DataTable table = App.DB.Users.GetRecord(lUserID, Users.Fields.LAST_PING))
            {
                if (table != null && table.Rows.Count > 0 && table.Rows[0][Users.Fields.LAST_PING] is long lPing && lPing > 0)
                    dtLastPing = BaseTable.ToDateTime(lPing);
            }
            return dtLastPing != DateTime.MinValue && (DateTime.UtcNow - dtLastPing.ToUniversalTime()).TotalDays < 7;
        }

        /// <summary>
        /// Tells that the owner hasn't been seen for a while; returns true to save anyway.
        /// </summary>
        protected bool ShowUserPingOldMessage(long lUserID, DateTime dtLastPing)
        {
            string sUser = null;
            using (DataTable table = App.DB.Users.GetRecord(lUserID))
            {
                if (table != null && table.Rows.Count > 0)
                    sUser = table.Rows[0][Users.Fields.NAME] as string;
            }
            string sWhen = dtLastPing == DateTime.MinValue ? App.GetString("Never") : DateTimeFormatter.MediumDateTime(dtLastPing.ToLocalTime());
            return DialogPrompt.Show(ParentWindow, App.GetString("UserPingOldMessage", sUser ?? lUserID.ToString(), sWhen), PageDisplayName, DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes;
        }
        #endregion

        #region Linked contacts
        /// <summary>
        /// Links the contact(s) the page was opened for.
        /// </summary>
        private void AddDefaultContactsFromParameters()
        {
            long lContactID = Parameters.GetLong(PARAMETER_LINKED_CONTACT_ID, 0);
            string sContactIds = Parameters.GetString(PARAMETER_LINKED_CONTACT_IDS, null);
            if (lContactID > 0)
            {
                ContactDefaults defaults = new ContactDefaults(lContactID);
                AddDefaultContact(lContactID, defaults.Name, Parameters.GetString(PARAMETER_CATEGORIES, defaults.MultiCategory), defaults.Location, defaults.Name, defaults.Company,
                    defaults.Street, defaults.City, defaults.State, defaults.Zip, defaults.Country, defaults.MapType, defaults.MapFile, defaults.MapFileOther, defaults.Latitude, defaults.Longitude, defaults.Private);
            }
            else if (!string.IsNullOrWhiteSpace(sContactIds))
            {
                List<long> listIds = BaseTable.ToList<long>(sContactIds) ?? new List<long>();
                string sNames = Parameters.GetString(PARAMETER_LINKED_CONTACT_NAMES, null);
                ContactDefaults defaults = listIds.Count > 0 ? new ContactDefaults(listIds[0]) : new ContactDefaults(0);
                if (string.IsNullOrEmpty(sNames))
                    sNames = BaseTable.NormalizeList(string.Join(";", listIds.Select(id => new ContactDefaults(id).Name)));
                bool bPrivate = listIds.Any(id => new ContactDefaults(id).Private);
                AddDefaultContacts(sContactIds, sNames, Parameters.GetString(PARAMETER_CATEGORIES, defaults.MultiCategory), defaults.Location, defaults.Name, defaults.Company,
                    defaults.Street, defaults.City, defaults.State, defaults.Zip, defaults.Country, defaults.MapType, defaults.MapFile, defaults.MapFileOther, defaults.Latitude, defaults.Longitude, bPrivate);
            }
        }

        /// <summary>
        /// Name, categories and first address of a contact, as a new linked record takes them.
        /// </summary>
        private class ContactDefaults
        {
            public string Name, MultiCategory, Location, Company, Street, City, State, Zip, Country, MapFile, MapFileOther;
            public long MapType;
            public double Latitude, Longitude;
            public bool Private;

            public ContactDefaults(long lContactID)
            {
                if (lContactID <= 0)
                    return;
                using (DataTable table = App.DB.Contacts.GetRecord(lContactID))
                {
                    if (table == null || table.Rows.Count == 0)
                        return;
                    DataRow row = table.Rows[0];
                    Name = Get(row, Contacts.Fields.DISPLAYTEXT);
                    MultiCategory = Get(row, Contacts.Fields.MULTICATEGORY);
                    Company = Get(row, Contacts.Fields.COMPANYNAME);
                    Street = Get(row, Contacts.Fields.ADDRESSSTREETADDRESS1);
                    City = Get(row, Contacts.Fields.ADDRESSCITY1);
                    State = Get(row, Contacts.Fields.ADDRESSSTATE1);
                    Zip = Get(row, Contacts.Fields.ADDRESSZIPCODE1);
                    Country = Get(row, Contacts.Fields.ADDRESSCOUNTRY1);
                    Location = Get(row, Contacts.Fields.ADDRESSFREEFORMADDRESS1);
                    MapFile = Get(row, Contacts.Fields.ADDRESSMAPFILE1);
                    MapFileOther = Get(row, Contacts.Fields.ADDRESSMAPFILE_OTHER1);
                    MapType = row.Table.Columns.Contains(Contacts.Fields.ADDRESSMAPTYPE1) && row[Contacts.Fields.ADDRESSMAPTYPE1] is long l ? l : 0;
                    Latitude = GetDouble(row, Contacts.Fields.ADDRESSLATITUDE1);
                    Longitude = GetDouble(row, Contacts.Fields.ADDRESSLONGITUDE1);
                    Private = row.Table.Columns.Contains(Contacts.Fields.PRIVATE) && row[Contacts.Fields.PRIVATE] is long p && p == 1;
                }
            }

            private static string Get(DataRow row, string sField)
            {
                return row.Table.Columns.Contains(sField) ? row[sField] as string : null;
            }

            private static double GetDouble(DataRow row, string sField)
            {
                if (!row.Table.Columns.Contains(sField) || row[sField] is DBNull)
                    return 0;
                return Convert.ToDouble(row[sField], CultureInfo.InvariantCulture);
            }
        }
        #endregion

        #region Option pickers and input checks
        /// <summary>
        /// True when the "manage" entry of an option combo box was picked.
        /// </summary>
        protected bool IsOptionManagerOption(object sender, SelectionChangedEventArgs e)
        {
            if (e == null || e.AddedItems == null || e.AddedItems.Count == 0)
                return false;
            return e.AddedItems[0] is BaseOption<long> option && option.Value == OPTION_MANAGE;
        }

        /// <summary>
        /// Opens the list page that manages the options of a combo box; returns the option to
        /// select afterwards (the one picked in the manager, else the one before).
        /// </summary>
        protected long ShowOptionManagerDialog(Uri uriListPage, object sender, SelectionChangedEventArgs e)
        {
            long lPrevious = 0;
            if (e != null && e.RemovedItems != null && e.RemovedItems.Count > 0 && e.RemovedItems[0] is BaseOption<long> previous)
                lPrevious = previous.Value;
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_PICKER] = 1L;
            parameters["optionManager"] = 1L;
            Size size = GetFloatDefaultSizeStatic();
            DialogWindow dialog = new DialogWindow(uriListPage, App.GetString("Manage"), parameters, SizeToContent.Manual, size, uriListPage.ToString() + "_manager");
            if (ParentWindow != null)
                dialog.Owner = ParentWindow;
            dialog.ShowDialog();
            long lSelected = lPrevious;
            if (dialog.PageDialog is BaseListPage listPage && listPage.SelectedRecordIDs.Count > 0)
                lSelected = listPage.SelectedRecordIDs[0];
            return lSelected;
        }

        /// <summary>
        /// Keeps a text box to a whole number between the limits.
        /// </summary>
        protected void VerifyNumber_TextChanged(object sender, TextChangedEventArgs e, long lMin, long lMax)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null || string.IsNullOrEmpty(textBox.Text))
                return;
            long lValue;
            if (!long.TryParse(textBox.Text, out lValue))
            {
                string sDigits = new string(textBox.Text.Where(char.IsDigit).ToArray());
                textBox.Text = sDigits;
                textBox.CaretIndex = sDigits.Length;
                return;
            }
            if (lValue < lMin || lValue > lMax)
            {
                textBox.Text = Math.Max(lMin, Math.Min(lMax, lValue)).ToString();
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        /// <summary>
        /// Keeps a text box to a number between the limits.
        /// </summary>
        protected void VerifyNumber_TextChanged(object sender, TextChangedEventArgs e, decimal dMin, decimal dMax)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null || string.IsNullOrEmpty(textBox.Text) || textBox.Text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                return;
            decimal dValue;
            if (!decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out dValue))
            {
                string sSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                string sClean = new string(textBox.Text.Where(c => char.IsDigit(c) || sSep.Contains(c)).ToArray());
                textBox.Text = sClean;
                textBox.CaretIndex = sClean.Length;
                return;
            }
            if (dValue < dMin || dValue > dMax)
            {
                textBox.Text = Math.Max(dMin, Math.Min(dMax, dValue)).ToString(CultureInfo.CurrentCulture);
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        /// <summary>
        /// XAML handler: whole numbers from 0 up.
        /// </summary>
        protected void VerifyNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            VerifyNumber_TextChanged(sender, e, 0L, long.MaxValue);
        }
        #endregion

        #region Notes
        /// <summary>
        /// Puts a date stamp into the note box of a field and keeps the field in step.
        /// </summary>
        protected void AddDateTimeStamp(string sField, TextBox textBox)
        {
            AddDateTimeStamp(textBox);
            if (textBox != null && !string.IsNullOrEmpty(sField))
                SetField(sField, textBox.Text);
        }

        protected void AddDateTimeStamp(int iColumnIndex, TextBox textBox)
        {
            DataColumn column = GetColumn(iColumnIndex);
            AddDateTimeStamp(column?.ColumnName, textBox);
        }
        #endregion
    }
}
