/*
 * Provides the page that views and edits one history record, hosted in a modal DialogWindow opened
 * by the static Show methods. It supplies BaseEditPage with its controls, column names and record
 * type, then overrides the load, save, delete, default-value and import hooks to call
 * App.DB.Histories. Drop-down lists for duration, priority, type and result are built lazily and
 * cached. The result list depends on the current type, so its cache is cleared after a record
 * loads and whenever the "type" column changes. SaveRecord writes changed fields first, then
 * attachments, then the subject autocomplete list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using QuaviRex.Controls;
using QuaviRex.Database;
using static QuaviRex.Database.Histories;
using QuaviRex.Dialogs;
using QuaviRex.Options;
using QuaviRex.Prefs;
using QuaviRex.Pages.ContactPages;
using System.Linq;

namespace QuaviRex.Pages.HistoryPages
{
    /// <summary>
    /// Interaction logic for HistoryEditPage.xaml
    /// </summary>
    public partial class HistoryEditPage : BaseEditPage
    {
        /// <summary>
        /// Tag passed to Log.d by SaveRecord.
        /// </summary>
        private const string TAG = "HistoryEditPage";

        /// <summary>
        /// Relative URI of this page's XAML, returned by SelfUri and passed to DialogWindow by both
        /// Show methods.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/HistoryPages/HistoryEditPage.xaml", UriKind.Relative);


        protected override Uri SelfUri
        {
            get
            {
                return NAVIGATE_URI;
            }
        }

        protected override TopBarControl TopBarControl
        {
            // Returns null, so this page supplies no top bar control to the base page.
            get{ return null; }
        }

        protected override string PageDisplayName
        {
            get { return App.GetString("DejaHistory"); }
        }

        /// <summary>
        /// Column names the base page uses for owner and note; PrivateField matches the "private"
        /// literal written in LinkContactEditControl_ContactAdded.
        /// </summary>
        protected override string UserIDField { get => PARAMETER_USER_ID; }
        protected override string NoteField { get => PARAMETER_NOTE; }
        protected override string PrivateField { get => "private"; }

        protected override RichTextBox RichNoteFieldControl
        {
            get
            {
                return RichTextBoxNote;
            }
        }

        protected override HtmlEditControls RichNoteFieldEditControl
        {
            get
            {
                return RichTextBoxEditControls;
            }
        }

        protected override SaveCancelMoreControl SaveCancelMore
        {
            get
            {
                return SaveCancelMoreControl;
            }
        }

        protected override Control FocusInitial
        {
            get
            {
                return this.TextBoxSubject;
            }
        }

        protected override TextBox TemplateNameControl
        {
            get { return TextBoxTemplate; }
        }

        /// <summary>
        /// With templates enabled, SaveRecord diverts to SaveTemplate whenever IsTemplate is set.
        /// </summary>
        protected override bool SupportsRecordTemplates { get { return true; } }

        /// <summary>
        /// Filled on first read of Durations and then reused, so entries that VerifyDurationOption
        /// inserts stay for the life of the page.
        /// </summary>
        public ObservableCollection<BaseOption<Int64>> _Durations = null;
        public ObservableCollection<BaseOption<Int64>> Durations
        {
            get
            {
                if (_Durations == null)
                {
                    _Durations = new ObservableCollection<BaseOption<Int64>>();
                    // Entries run in ascending value order with the -1 entry last, and
                    // VerifyDurationOption relies on that order when it inserts new values.
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time0Minutes"), 0L));
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time5Minutes"), 5L));
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time10Minutes"), 10L));
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time15Minutes"), 15L));
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time30Minutes"), 30L));
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time1Hour"), 60L));
                    _Durations.Add(new BaseOption<Int64>(App.GetString("Time2Hour"), 120L));
                    // -1 marks the custom entry: choosing it opens the duration input dialog in
                    // ComboBoxDuration_SelectionChanged, and VerifyDurationOption skips negative
                    // values so it is never duplicated.
                    _Durations.Add(new BaseOption<Int64>(App.GetString("CustomDuration"), -1L));
                }
                return _Durations;
            }
        }

        private List<PriorityOption> _PriorityOptions = null;

        /// <summary>
        /// Chosen by the task priority style: Basic gives PriorityOption.All3 and Numeric gives
        /// PriorityOption.All5. For Alpha, or any other value, nothing is assigned, so the property
        /// returns null.
        /// </summary>
        public List<PriorityOption> PriorityOptions
        {
            get
            {
                if (_PriorityOptions == null)
                {
                    switch (Prefs.Tasks.PriorityStyle)
                    {
                        case TasksPrefs.PriorityStyleOption.Alpha:
                            break;
                        case TasksPrefs.PriorityStyleOption.Basic:
                            _PriorityOptions = PriorityOption.All3;
                            break;
                        case TasksPrefs.PriorityStyleOption.Numeric:
                            _PriorityOptions = PriorityOption.All5;
                            break;
                    }
                }

                return _PriorityOptions;
            }
        }

        private List<HistoryTypeOption> _HistoryTypeOptions = null;

        /// <summary>
        /// Assigned once from HistoryTypeOption.All and returned unchanged afterwards.
        /// </summary>
        public List<HistoryTypeOption> HistoryTypeOptions
        {
            get
            {
                if (_HistoryTypeOptions == null)
                {
                    _HistoryTypeOptions = HistoryTypeOption.All;
                }

                return _HistoryTypeOptions;
            }
        }

        private List<HistoryResultOption> _HistoryResultOptions = null;

        /// <summary>
        /// Cached list of results valid for the value at field index 11, cast to HistoryType;
        /// OnRecordLoaded and OnFieldChanged clear the cache so the next read rebuilds it.
        /// </summary>
        public List<HistoryResultOption> HistoryResultOptions
        {
            get
            {
                if (_HistoryResultOptions == null)
                {
                    _HistoryResultOptions = HistoryResultOption.GetAll((HistoryType)GetFieldLong(11, 0L));
                }

                return _HistoryResultOptions;
            }
        }

        protected override TextBox NoteFieldControl
        {
            get
            {
                return this.TextBoxNote;
            }
        }

        /// <summary>
        /// PageRecordType is later passed to SaveAttachmentItems in SaveRecord.
        /// </summary>
        public HistoryEditPage()
        {
            InitializeComponent();
            PageRecordType = BaseTable.RecordType.History;
        }

        protected override DataTable LoadRecord()
        {
            // Reads the row for the current RecordID from the histories table.
            return App.DB.Histories.GetRecord(RecordID);
        }

        public override void SaveRecord()
        {
            // The base save runs first; the rest reads ChangedFields, IsChanged and IsSaveAllowed.
            base.SaveRecord();
            Log.d(TAG, "SaveRecord() (" + ChangedFields.Count + " changed fields, (IsChanged=" + IsChanged + "))");
            if (!IsSaveAllowed)
            {
                Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
                return;
            }

            // A template is stored from the changed fields only, so no record row, attachments or
            // autocomplete list are written.
            if (IsTemplate)
            {
                SaveTemplate(App.DB.Histories.ToTemplate(ChangedFields));
                return;
            }

            // A new copied record with any changed field is saved even when IsChanged is false, so
            // the copy becomes its own row.
            if (IsChanged || (IsRecordNew && ChangedFields.Count > 0 && IsCopiedRecord)) // On new copied record always save it (so it splits from original)
            {
                // Only for new records with multi-user mode and default-owner-to-user both on, and
                // only when no owner was chosen, so an explicit owner is never replaced.
                if (RecordID == 0 && Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !ChangedFields.ContainsKey(PARAMETER_USER_ID))
                {
                    ChangedFields[PARAMETER_USER_ID] = App.CurrentUserID;
                }

                // The current UTC time is stamped on every save, and the same value is reused for
                // createDate just below.
                ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
                // createDate is filled when the record has none or is a copy; IsCopyField keeps
                // createDate from being copied, so a copy gets its own creation time.
                if (GetFieldLong("createDate", 0L) == 0L || IsCopiedRecord)
                {
                    ChangedFields["createDate"] = ChangedFields["modifiedHH"];
                }

                // Captured before AddRecord replaces RecordID with the new ID, so the correct
                // added or changed notification is raised below.
                bool bNew = RecordID == 0L;
                LogChangedFields();
                if (RecordID == 0L)
                {
                    RecordID = App.DB.Histories.AddRecord(ChangedFields);
                }
                else
                {
                    App.DB.Histories.UpdateRecord(RecordID, ChangedFields);
                }

                if (bNew)
                {
                    OnRecordAdded(BaseTable.RecordType.History, RecordID);
                }
                else
                {
                    OnRecordChanged(BaseTable.RecordType.History, RecordID);
                }
            }

            // Attachments are saved even when no field changed; the record is touched only when
            // SaveAttachmentItems returns true.
            if (SaveAttachmentItems(PageRecordType, RecordID, AttachmentList.ToList()))
            {
                App.DB.Histories.TouchRecord(RecordID);
            }

            // The subject MRU is updated only when autocomplete is on and the subject changed; the
            // preference is written back only when UpdateAutoCompleteMRU reports a change.
            string sMRUSubject = Prefs.Histories.MRUSubject;
            if (Prefs.General.UseAutocomplete && ChangedFields != null && ChangedFields.ContainsKey(PARAMETER_SUBJECT))
            {
                if (UpdateAutoCompleteMRU(GetFieldString(PARAMETER_SUBJECT, null), ref sMRUSubject))
                {
                    Prefs.Histories.MRUSubject = sMRUSubject;
                }
            }

        }

        /// <summary>
        /// Returns the subject of the first row for lID, or "" when there is no table or no row;
        /// the table is disposed on leaving the using block.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sSubject = "";
            using (DataTable table = App.DB.Histories.GetRecord(lID))
            {
                DataRow row = table != null ? (table.Rows.Count > 0 ? table.Rows[0] : null) : null;
                if (row != null)
                {
                    sSubject = (string)row[PARAMETER_SUBJECT];
                }
            }

            return sSubject;
        }

        protected override void DeleteRecord()
        {
            // Only a saved record (nonzero ID) is deleted from the database, but OnRecordDeleted
            // is raised in both cases, with 0 for an unsaved one.
            if (RecordID != 0)
            {
                App.DB.Histories.DeleteRecord(RecordID);
            }

            OnRecordDeleted(BaseTable.RecordType.History, RecordID);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The expanded or collapsed state follows the ShowMoreByDefault preference each time
            // the page loads.
            this.MoreMode = Prefs.Histories.ShowMoreByDefault ? SaveCancelMoreBaseControl.MoreModeOption.More1 : SaveCancelMoreBaseControl.MoreModeOption.Less;

            if (Prefs.General.UseAutocomplete)
            {
               // The subject box gets the same delimited MRU string that SaveRecord maintains.
               this.TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Histories.MRUSubject;
            }
        }

        protected override bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            // Base defaults run first, then the table's stored defaults; the result of the second
            // step is returned.
            base.InitializeDefaultValuesForDataRow(row);

            return InitializeDefaultValuesFromDB(row, App.DB.Histories.DefaultValues);
        }

        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();

            // The timestamp is set to now only when it is unset (0), so an existing value is kept.
            if (GetFieldLong("timeStamp",0L)==0L)
            {
                SetField("timeStamp", BaseTable.ToDateTime(DateTime.UtcNow, true));
            }

            string sCategories = null;
            // Categories passed in the parameters win over the preference; the preference is
            // ignored when it is null, empty or "-".
            if ((Parameters != null) && Parameters.Contains(PARAMETER_CATEGORIES))
            {
                sCategories = Parameters.GetString(PARAMETER_CATEGORIES, null);
            }
            else if (Prefs.Histories.DefaultCategory != null && Prefs.Histories.DefaultCategory != "" && Prefs.Histories.DefaultCategory != "-")
            {
                sCategories = BaseTable.NormalizeList(Prefs.Histories.DefaultCategory);
            }

            if (!string.IsNullOrWhiteSpace(sCategories))
            {
                // The full list goes to field index 3 and its first entry to field index 2,
                // matching what AddDefaultContact writes.
                SetFieldString(3, sCategories);
                SetFieldString(2, BaseTable.FirstInList(sCategories));
            }
        }

        protected override void InitializeImportedFields()
        {
            base.InitializeImportedFields();
            if (Parameters != null)
            {
                // Date and duration are imported only when present and nonzero, so a 0 parameter
                // leaves the default timestamp in place.
                if (Parameters.Contains(PARAMETER_DATE) && Parameters.GetLong(PARAMETER_DATE, 0L) != 0L)
                {
                    SetField("timeStamp", Parameters.GetLong(PARAMETER_DATE, 0L));
                }

                if (Parameters.Contains(PARAMETER_DURATION) && Parameters.GetLong(PARAMETER_DURATION, 0L) != 0L)
                {
                    SetField(PARAMETER_DURATION, Parameters.GetLong(PARAMETER_DURATION, 0L));
                }

                // Subject and note are set whenever the key is present, even when the stored value
                // is null.
                if (Parameters.Contains(PARAMETER_SUBJECT))
                {
                    SetField(PARAMETER_SUBJECT, Parameters.GetString(PARAMETER_SUBJECT, null));
                }

                if (Parameters.Contains(PARAMETER_NOTE))
                {
                    SetField(PARAMETER_NOTE, Parameters.GetString(PARAMETER_NOTE, null));
                }

                if (Parameters.Contains(PARAMETER_HISTORYTYPE))
                {
                    SetField("type", Parameters.GetLong(PARAMETER_HISTORYTYPE, 0L));
                }

                if (Parameters.Contains(PARAMETER_HISTORYRESULT))
                {
                    SetField("result", Parameters.GetLong(PARAMETER_HISTORYRESULT, 0L));
                }
            }
        }

        protected override string GetDeleteConfirmationMessage(long lID)
        {
            // The record's subject, from GetRecordDisplayString, is placed into the confirmation
            // text.
            return App.GetString("DeleteConfirmationHistory", GetRecordDisplayString(lID), null, null);
        }

        /// <summary>
        /// Makes sure a non-negative duration has an entry in Durations, inserting one in sorted
        /// position when missing. For 45: no value equals 45 and 60 is the first value above it, so
        /// a new entry goes at index 5, between 30 and 60. For 200: no entry is larger (-1 is not),
        /// so it goes at Count - 1, just before the custom entry.
        /// </summary>
        protected void VerifyDurationOption(long lDuration)
        {
            if (lDuration < 0)
            {
                return;
            }

            int count = Durations.Count;
            int nIndex = 0;
            int nIndexInsert = -1;
            bool bFound = false;

            // The loop keeps going after the insert position is found, because an exact match
            // further on must still stop the insert; it breaks only on a match.
            for (nIndex = 0; nIndex < count; nIndex++)
            {
                if (Durations[nIndex].Value == lDuration)
                {
                    bFound = true;
                    break;
                }
                else if (Durations[nIndex].Value > lDuration && nIndexInsert < 0)
                {
                    nIndexInsert = nIndex;
                }
            }

            if (!bFound)
            {
                if (nIndexInsert < 0)
                {
                    nIndexInsert = Durations.Count - 1;
                }

                // The label comes from DateTimeFormatter.Duration on the value cast to int.
                Durations.Insert(nIndexInsert, new BaseOption<Int64>(DateTimeFormatter.Duration(((int)lDuration), false), lDuration));
            }
        }

        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();

            // Adds the loaded duration (field index 7) to the list so the combo box can show a
            // value that is not preset.
            VerifyDurationOption(GetFieldLong(7, 0L));

            // Clears the result cache and notifies bindings so the result list matches the loaded
            // record's type.
            _HistoryResultOptions = null;
            OnPropertyChanged(nameof(HistoryResultOptions));
        }

        /// <summary>
        /// Acts only when the custom (-1) entry is chosen; picking a preset needs no code here.
        /// </summary>
        private void ComboBoxDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BaseOption<Int64> optionNew = null;
            BaseOption<Int64> optionOldSelected = null;
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                optionOldSelected = e.RemovedItems[0] as BaseOption<Int64>;
            }

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                optionNew = e.AddedItems[0] as BaseOption<Int64>;
            }

            if (optionNew != null && optionNew.Value == -1L)
            {
                // The input dialog starts at 0. A non-negative answer is added to the list and
                // stored; a negative one restores the previous selection's value, and without a
                // previous selection the field is left unchanged.
                long lDuration = DialogTextInput.ShowDurationInput(ParentWindow, null, 0L);
                if (lDuration >= 0)
                {
                    VerifyDurationOption(lDuration);
                    SetField(PARAMETER_DURATION, lDuration);
                }
                else if (optionOldSelected != null)
                {
                    SetField(PARAMETER_DURATION, optionOldSelected.Value);
                }
            }
        }

        /// <summary>
        /// After the base call, the single contact's ID and name are written as normalized lists,
        /// then categories, location fields and the private flag as 1 or 0.
        /// </summary>
        protected override void AddDefaultContact(long lContactID, string sContactName, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
        {
            base.AddDefaultContact(lContactID, sContactName, sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);

            SetField(12, BaseTable.NormalizeList(lContactID.ToString()));
            SetField(13, BaseTable.NormalizeList(sContactName));

            SetField(3, BaseTable.NormalizeList(sMultiCategory));
            SetField(2, BaseTable.FirstInList(sMultiCategory));

            SetField(18, sLocation);
            SetField(21, sLocationName);
            SetField(22, sLocationCompany);
            SetField(23, sLocationStreet);
            SetField(24, sLocationCity);
            SetField(25, sLocationState);
            SetField(26, sLocationZip);
            SetField(27, sLocationCountry);
            SetField(28, lLocationMapType);
            SetField(29, sLocationMapFile);
            SetField(30, sLocationMapFileOther);
            SetField(20, dLocationLatitude);
            SetField(19, dLocationLongitude);

            SetField(8, bPrivate ? 1L : 0L);
        }

        /// <summary>
        /// Same field writes as AddDefaultContact, but with delimited lists of contact IDs and
        /// names normalized as given.
        /// </summary>
        protected override void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames, string sMultiCategory, string sLocation, string sLocationName, string sLocationCompany, string sLocationStreet, string sLocationCity, string sLocationState, string sLocationZip, string sLocationCountry, long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther, double dLocationLatitude, double dLocationLongitude, bool bPrivate)
        {
            base.AddDefaultContacts(sMultiContactIds, sMultiContactNames, sMultiCategory, sLocation, sLocationName, sLocationCompany, sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry, lLocationMapType, sLocationMapFile, sLocationMapFileOther, dLocationLatitude, dLocationLongitude, bPrivate);

            SetField(12, BaseTable.NormalizeList(sMultiContactIds));
            SetField(13, BaseTable.NormalizeList(sMultiContactNames));

            SetField(3, BaseTable.NormalizeList(sMultiCategory));
            SetField(2, BaseTable.FirstInList(sMultiCategory));

            SetField(18, sLocation);
            SetField(21, sLocationName);
            SetField(22, sLocationCompany);
            SetField(23, sLocationStreet);
            SetField(24, sLocationCity);
            SetField(25, sLocationState);
            SetField(26, sLocationZip);
            SetField(27, sLocationCountry);
            SetField(28, lLocationMapType);
            SetField(29, sLocationMapFile);
            SetField(30, sLocationMapFileOther);
            SetField(20, dLocationLatitude);
            SetField(19, dLocationLongitude);

            SetField(8, bPrivate ? 1L : 0L);
        }

        /// <summary>
        /// Hides the base DefaultSize. Width 800 with height 0 makes the Show methods pick
        /// SizeToContent.Height: a fixed width and a height that fits the content.
        /// </summary>
        public static new Size DefaultSize
        {
            get
            {
                return new Size(800, 0);
            }
        }

        protected override void OnFieldChanged(object sender, DataColumnChangeEventArgs e)
        {
            base.OnFieldChanged(sender, e);

            // Only a change to the "type" column rebuilds the result list and picks a result valid
            // for the new type.
            if (e.Column.ColumnName.Equals("type"))
            {
                bool bFound = false;
                long lResult = GetFieldLong(36, 0L);
                long lType = GetFieldLong("type", 0L);
                // A MeetingFollowUp type always tries Canceled as its result, whatever was set
                // before.
                if (lType == (long)HistoryType.MeetingFollowUp)
                {
                    lResult = (long)HistoryResult.Canceled;
                }

                // The cache is cleared so the loop below reads results for the new type.
                _HistoryResultOptions = null;
                foreach (HistoryResultOption option in HistoryResultOptions)
                {
                    if (option.Value == lResult)
                    {
                        bFound = true;
                        break;
                    }
                }

                OnPropertyChanged(nameof(HistoryResultOptions));

                // With no results for the type, the result field is left as it is.
                if (HistoryResultOptions.Count > 0)
                {
                    // Deferred through the dispatcher so the result is written after the current
                    // column-change event is handled. Writing -1 first means the second write
                    // differs from the current value unless the chosen value is itself -1. The old
                    // result is kept if the new type allows it, else the first option is used.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SetFieldLong("result", -1L);
                        SetFieldLong("result", bFound ? lResult : HistoryResultOptions[0].Value);
                    }));
                }
            }

        }

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            // Inserts a date and time stamp into the note text box.
            AddDateTimeStamp(10, TextBoxNote);
        }

        protected override bool IsCopyField(string sField)
        {
            // Starts from the base rule and also excludes IDs and create/modify stamps (matched
            // case-insensitively), so SaveRecord gives a copy fresh values.
            bool bResult = base.IsCopyField(sField);

            // Additional fields to exclude from copy
            if ("createDate".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                "modifiedHH".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                "modifiedPC".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                "_id".Equals(sField, StringComparison.InvariantCultureIgnoreCase) ||
                "wirelessID".Equals(sField, StringComparison.InvariantCultureIgnoreCase))
            {
                bResult = false;
            }

            return bResult;
        }

        protected void ButtonChat_Click(object sender, RoutedEventArgs e)
        {
            // Starts a chat using the record's owner user ID and its multi-user ID.
            StartChat(GetFieldLong(PARAMETER_USER_ID, 0L), GetFieldString(PARAMETER_MULTIUSER_ID, null));
        }

        public static void Show(Window parent, long lHistoryID, PageParameters parametersDefault = null)
        {
            Size szSize = HistoryEditPage.DefaultSize;
            // Picks the sizing mode from DefaultSize: both sides set gives Manual, width only
            // gives Height, height only gives Width, neither gives WidthAndHeight.
            SizeToContent sizeMode = (szSize.Width > 0 && szSize.Height > 0) ? SizeToContent.Manual :
                (szSize.Width > 0) ? SizeToContent.Height :
                (szSize.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;

            // Built from parametersDefault, with PARAMETER_ID set to the history ID to open.
            PageParameters parameters = new PageParameters(parametersDefault);
            parameters[PARAMETER_ID] = lHistoryID;

            DialogWindow dlg = new DialogWindow(NAVIGATE_URI, App.GetString("DejaHistory"), parameters, sizeMode, DefaultSize, null);
            // The owner is set only when a parent is given; ShowDialog blocks until the dialog
            // closes.
            if (parent != null)
            {
                dlg.Owner = parent;
            }

            dlg.CenterWindowIfNearEdge = true;
            dlg.ShowDialog();
        }

        public static void ShowAddWithContact(Window parent, long lContactID, PageParameters parametersDefault = null)
        {
            Size szSize = HistoryEditPage.DefaultSize;
            SizeToContent sizeMode = (szSize.Width > 0 && szSize.Height > 0) ? SizeToContent.Manual :
                (szSize.Width > 0) ? SizeToContent.Height :
                (szSize.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;

            PageParameters parameters = new PageParameters(parametersDefault);
            // No record ID is set here; the linked contact ID is passed instead, so the page opens
            // to add a record for that contact.
            parameters.Add(PARAMETER_LINKED_CONTACT_ID, lContactID);

            DialogWindow dlg = new DialogWindow(NAVIGATE_URI, App.GetString("DejaHistory"), parameters, sizeMode, DefaultSize, null);
            if (parent != null)
            {
                dlg.Owner = parent;
            }

            dlg.CenterWindowIfNearEdge = true;
            dlg.ShowDialog();
        }

        void LinkContactEditControl_LinkClicked(object source, LinkContactEditControl.LinkClickedArgs e)
        {
            // Opens the clicked contact's view page as a dialog over this page's window.
            ContactViewPage.ShowAsDialog(this.ParentWindow, e.ID);
        }

        protected void LinkContactEditControl_ContactAdded(object source, LinkContactEditControl.ContactAddedArgs e)
        {
            // Reacts only to private contacts: AutoPrivate On marks the record private, Prompt
            // asks the user, and any other mode does nothing. The flag is only ever set, never
            // cleared.
            if (e.Private)
            {
                bool bPrivate = Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.On;
                if (Prefs.Privacy.AutoPrivate == PrivacyPrefs.AutoPrivateMode.Prompt)
                {
                    bPrivate = ShowAutoPrivatePrompt();
                }
                if (bPrivate)
                {
                    SetField("private", 1L);
                }
            }
        }
    } 
}
