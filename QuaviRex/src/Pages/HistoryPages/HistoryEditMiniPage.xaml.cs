/*
 * Edits one history record in a compact page that may be hosted in a modal DialogWindow. The
 * static ShowCompletionDialog reads an event, internal event or task and turns its values into
 * PageParameters. It then opens this page in a dialog and reports whether a history was stored.
 * Inside the page, InitializeDefaultValues and InitializeImportedFields copy those parameters into
 * record fields, and SaveRecord writes the changed fields to the histories table and marks the
 * dialog result. The follow-up handlers reuse the current subject, categories, contacts and note
 * to open new event, call, task or deal editors, and the cached result options are cleared each
 * time a record loads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Options;
using QuaviRex.Pages.DealPages;
using QuaviRex.Pages.EventPages;
using QuaviRex.Pages.TaskPages;

namespace QuaviRex.Pages.HistoryPages
{
    public partial class HistoryEditMiniPage : BaseEditPage
    {
        /// <summary>
        /// Log prefix shared by the instance methods and the static helpers, which is why it is a
        /// const rather than an instance value.
        /// </summary>
        private const string TAG = "HistoryEditMiniPage";

        #region Public Constants
        /// <summary>
        /// Relative URI of this page's markup. SelfUri returns it, and ShowCompletionDialog hands
        /// it to DialogWindow so the dialog navigates to this page.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/HistoryPages/HistoryEditMiniPage.xaml", UriKind.Relative);
        #endregion

        #region Private Instance Fields
        /// <summary>
        /// Lazy cache behind HistoryResultOptions. Null means the list is rebuilt on the next read,
        /// and OnRecordLoaded sets it back to null.
        /// </summary>
        private List<HistoryResultOption> _HistoryResultOptions;
        #endregion

        #region Protected Properties
        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        /// <summary>
        /// Returns null, so this page gives the base class no top bar control.
        /// </summary>
        protected override Controls.TopBarControl TopBarControl
        {
            get { return null; }
        }

        protected override string PageDisplayName => App.GetString("History");
        /// <summary>
        /// No standard save/cancel bar is exposed. The page uses the follow-up variant declared in
        /// the markup, whose OK and Cancel the markup hooks to the base's save and close.
        /// </summary>
        protected override Controls.SaveCancelMoreControl SaveCancelMore => null;
        protected override Control FocusInitial => TextBoxNote;
        protected override TextBox TemplateNameControl => null;
        /// <summary>
        /// Both a rich and a plain note control are handed to the base. NoteField names the column
        /// they edit.
        /// </summary>
        protected override RichTextBox RichNoteFieldControl => RichTextBoxNote;
        protected override Controls.HtmlEditControls RichNoteFieldEditControl => RichTextBoxEditControls;
        protected override TextBox NoteFieldControl => TextBoxNote;

        /// <summary>
        /// The owner and note column names are the same constants used as page parameter keys, so
        /// one name addresses both the parameter and the field, as InitializeDefaultValues relies
        /// on.
        /// </summary>
        protected override string UserIDField => PARAMETER_USER_ID;
        protected override string NoteField => PARAMETER_NOTE;
        protected override string PrivateField => "private";
        #endregion

        #region Public Properties
        /// <summary>
        /// Result choices for the record's current type. On first read it takes the long returned
        /// by GetFieldLong(11, 0), with 0 as the default, casts it to HistoryType and asks
        /// HistoryResultOption.GetAll for the list. Later reads return the cached list until
        /// OnRecordLoaded clears it.
        /// </summary>
        public List<HistoryResultOption> HistoryResultOptions
        {
            get
            {
                if (_HistoryResultOptions == null)
                {
                    _HistoryResultOptions = HistoryResultOption.GetAll((Database.Histories.HistoryType)GetFieldLong(11, 0));
                }

                return _HistoryResultOptions;
            }
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Record templates are off, matching the null TemplateNameControl.
        /// </summary>
        protected override bool SupportsRecordTemplates
        {
            get { return false; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// InitializeComponent runs first so the named controls returned by the overrides above
        /// exist before the base uses them. The record type is fixed to History for the base class.
        /// </summary>
        public HistoryEditMiniPage()
        {
            InitializeComponent();

            FocusTextBoxAtEnd = false;
            PageRecordType = BaseTable.RecordType.History;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Fetches the history row for the current RecordID and hands the table to the base class.
        /// </summary>
        protected override DataTable LoadRecord()
        {
            return App.DB.Histories.GetRecord(RecordID);
        }

        /// <summary>
        /// Runs the base save first, then returns without writing when IsSaveAllowed is false.
        /// RecordID 0 marks a new record: AddRecord inserts it and its returned ID replaces
        /// RecordID. Otherwise UpdateRecord writes only ChangedFields. The added or changed
        /// notification follows, then a DialogWindow host gets Result true, which
        /// ShowCompletionDialog reads.
        /// </summary>
        public override void SaveRecord()
        {
            base.SaveRecord();

            Log.d(TAG, $"SaveRecord() ({ChangedFields.Count} changed fields, (IsChanged={IsChanged}))");

            if (!IsSaveAllowed)
            {
                Log.d(TAG, "SaveRecord() Saving not allowed, skipping");
                return;
            }

            // A write needs IsChanged, or a new record with at least one changed field. Example: a
            // new record with nothing typed and nothing imported has IsChanged false and zero
            // changed fields, so nothing is written and the dialog result stays false.
            if (IsChanged || (IsRecordNew && ChangedFields.Count > 0))
            {
                // One UTC value from BaseTable.ToDateTime is stored as modifiedHH and reused for
                // createDate, so both match exactly on a first save.
                ChangedFields["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

                // createDate is filled only while the record has none (0), so later saves keep the
                // first creation time.
                if (GetFieldLong("createDate", 0) == 0)
                {
                    ChangedFields["createDate"] = ChangedFields["modifiedHH"];
                }

                // Captured before the insert replaces RecordID, so the notification below can
                // still tell an add from an update.
                bool bAdded = (RecordID == 0);

                LogChangedFields();

                if (RecordID == 0)
                {
                    RecordID = App.DB.Histories.AddRecord(ChangedFields);
                }
                else
                {
                    App.DB.Histories.UpdateRecord(RecordID, ChangedFields);
                }

                if (bAdded)
                {
                    OnRecordAdded(BaseTable.RecordType.History, RecordID);
                }
                else
                {
                    OnRecordChanged(BaseTable.RecordType.History, RecordID);
                }

                // Reached only after a write. A skipped or unchanged save leaves the false result
                // set in OnLoaded.
                if (ParentWindow is DialogWindow)
                {
                    ((DialogWindow)ParentWindow).Result = true;
                }
            }
        }

        /// <summary>
        /// Returns the subject column of the history with ID lID. It returns an empty string when
        /// the query yields null or no rows. The table is disposed by the using block once the
        /// subject is read.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            string sDisplayString = "";

            using (DataTable dt = App.DB.Histories.GetRecord(lID))
            {
                if (dt != null)
                {
                    DataRow row = (dt.Rows.Count > 0) ? dt.Rows[0] : null;

                    if (row != null)
                    {
                        sDisplayString = (string)row[PARAMETER_SUBJECT];
                    }
                }
            }

            return sDisplayString;
        }

        /// <summary>
        /// An unsaved record (RecordID 0) has no row to delete, so only the deleted notification is
        /// raised, carrying ID 0.
        /// </summary>
        protected override void DeleteRecord()
        {
            if (RecordID != 0L)
            {
                App.DB.Histories.DeleteRecord(RecordID);
            }

            OnRecordDeleted(BaseTable.RecordType.History, RecordID);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The dialog starts with a false result. ShowCompletionDialog returns true only if
            // SaveRecord stores the history and sets Result to true.
            if (ParentWindow is DialogWindow)
            {
                ((DialogWindow)ParentWindow).Result = false;
            }

            // The Histories preference sets the initial MoreMode: More when ShowMoreByDefault is
            // set, Hide otherwise.
            MoreMode = Prefs.Histories.ShowMoreByDefault ? Controls.SaveCancelMoreBaseControl.MoreModeOption.More : Controls.SaveCancelMoreBaseControl.MoreModeOption.Hide;

            // If values were already placed in ChangedFields before load, such as imported
            // parameters, the page is marked changed so SaveRecord writes them even when the user
            // edits nothing and just confirms.
            if (ChangedFields.Count > 0)
            {
                IsChanged = true;
            }
        }

        /// <summary>
        /// Applies the base defaults first, then the histories table's DefaultValues, and returns
        /// the result of that table step.
        /// </summary>
        protected override bool InitializeDefaultValuesForDataRow(DataRow row)
        {
            base.InitializeDefaultValuesForDataRow(row);

            return InitializeDefaultValuesFromDB(row, App.DB.Histories.DefaultValues);
        }

        /// <summary>
        /// Gives the record the current UTC time as timeStamp when it has none (0). It takes the
        /// owner from the user ID parameter only when that key is present, so a missing key leaves
        /// the owner untouched.
        /// </summary>
        protected override void InitializeDefaultValues()
        {
            base.InitializeDefaultValues();

            if (GetFieldLong("timeStamp", 0) == 0)
            {
                SetField("timeStamp", BaseTable.ToDateTime(DateTime.UtcNow, true));
            }

            if ((Parameters != null) && Parameters.Contains(PARAMETER_USER_ID))
            {
                SetField(PARAMETER_USER_ID, Parameters.GetLong(PARAMETER_USER_ID, 0L));
            }
        }

        /// <summary>
        /// Copies parameters into record fields, for example those built by the Fill helpers. Date
        /// and duration are copied only when present and nonzero, so a 0 never overwrites a value.
        /// Subject, note, type, result and categories are copied whenever the key exists, even if
        /// empty. Parameter keys map to columns here: the history type goes to type, the result to
        /// result, and categories to multiCategory.
        /// </summary>
        protected override void InitializeImportedFields()
        {
            base.InitializeImportedFields();

            if (Parameters != null)
            {
                if (Parameters.Contains(PARAMETER_DATE) && (Parameters.GetLong(PARAMETER_DATE, 0L) != 0L))
                {
                    SetField("timeStamp", Parameters.GetLong(PARAMETER_DATE, 0L));
                }

                if (Parameters.Contains(PARAMETER_DURATION) && (Parameters.GetLong(PARAMETER_DURATION, 0L) != 0L))
                {
                    SetField(PARAMETER_DURATION, Parameters.GetLong(PARAMETER_DURATION, 0L));
                }

                if (Parameters.Contains(PARAMETER_SUBJECT))
                {
                    SetField(PARAMETER_SUBJECT, Parameters.GetString(PARAMETER_SUBJECT));
                }

                if (Parameters.Contains(PARAMETER_NOTE))
                {
                    SetField(PARAMETER_NOTE, Parameters.GetString(PARAMETER_NOTE));
                }

                if (Parameters.Contains(PARAMETER_HISTORYTYPE))
                {
                    SetField("type", Parameters.GetLong(PARAMETER_HISTORYTYPE, 0L));
                }

                if (Parameters.Contains(PARAMETER_HISTORYRESULT))
                {
                    SetField("result", Parameters.GetLong(PARAMETER_HISTORYRESULT, 0L));
                }

                if (Parameters.Contains(PARAMETER_CATEGORIES))
                {
                    SetField("multiCategory", Parameters.GetString(PARAMETER_CATEGORIES));
                }
            }
        }

        /// <summary>
        /// Builds the localized delete confirmation with the record's subject inserted through
        /// GetRecordDisplayString.
        /// </summary>
        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationHistory", GetRecordDisplayString(lID));
        }

        /// <summary>
        /// A newly loaded record may have a different type, so the cached result options are
        /// dropped. The change notification makes bindings read the property again, which rebuilds
        /// the list from the new record.
        /// </summary>
        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();

            _HistoryResultOptions = null;
            OnPropertyChanged("HistoryResultOptions");
        }

        /// <summary>
        /// After the base handling, writes one contact into the history's list columns. The ID is
        /// turned to text and normalized with NormalizeList, and the name is normalized the same
        /// way. The category list is normalized into MULTICATEGORY. Location values are copied as
        /// given and the privacy flag is stored as 1L or 0L.
        /// </summary>
        protected override void AddDefaultContact(long lContactID, string sContactName, string sMultiCategory,
            string sLocation, string sLocationName, string sLocationCompany,
            string sLocationStreet, string sLocationCity, string sLocationState,
            string sLocationZip, string sLocationCountry,
            long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther,
            double dLocationLatitude, double dLocationLongitude,
            bool bPrivate)
        {
            base.AddDefaultContact(lContactID, sContactName, sMultiCategory,
                sLocation, sLocationName, sLocationCompany,
                sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry,
                lLocationMapType, sLocationMapFile, sLocationMapFileOther,
                dLocationLatitude, dLocationLongitude,
                bPrivate);

            SetField(Histories.Fields.CONTACTIDS, BaseTable.NormalizeList(lContactID.ToString()));
            SetField(Histories.Fields.CONTACTNAMES, BaseTable.NormalizeList(sContactName));

            SetField(Histories.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
            // CATEGORY is filled from BaseTable.FirstInList over the raw category list, while
            // MULTICATEGORY above holds the normalized list.
            SetField(Histories.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));

            // Location / Map
            SetField(Histories.Fields.LOCATION, sLocation);
            SetField(Histories.Fields.LOCATION_NAME, sLocationName);
            SetField(Histories.Fields.LOCATION_COMPANY, sLocationCompany);
            SetField(Histories.Fields.LOCATION_STREET, sLocationStreet);
            SetField(Histories.Fields.LOCATION_CITY, sLocationCity);
            SetField(Histories.Fields.LOCATION_STATE, sLocationState);
            SetField(Histories.Fields.LOCATION_ZIP, sLocationZip);
            SetField(Histories.Fields.LOCATION_COUNTRY, sLocationCountry);
            SetField(Histories.Fields.LOCATION_MAPTYPE, lLocationMapType);
            SetField(Histories.Fields.LOCATION_MAPFILE, sLocationMapFile);
            SetField(Histories.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
            SetField(Histories.Fields.LOCATION_LATITUDE, dLocationLatitude);
            SetField(Histories.Fields.LOCATION_LONGITUDE, dLocationLongitude);

            // Privacy
            SetField(Histories.Fields.PRIVATE, bPrivate ? 1L : 0L);
        }

        /// <summary>
        /// Same column mapping as AddDefaultContact, except that the contact IDs and names arrive
        /// already as lists and are only normalized. Both methods write the same set of history
        /// columns, so a column added to one belongs in the other as well.
        /// </summary>
        protected override void AddDefaultContacts(string sMultiContactIds, string sMultiContactNames, string sMultiCategory,
            string sLocation, string sLocationName, string sLocationCompany,
            string sLocationStreet, string sLocationCity, string sLocationState,
            string sLocationZip, string sLocationCountry,
            long lLocationMapType, string sLocationMapFile, string sLocationMapFileOther,
            double dLocationLatitude, double dLocationLongitude,
            bool bPrivate)
        {
            base.AddDefaultContacts(sMultiContactIds, sMultiContactNames, sMultiCategory,
                sLocation, sLocationName, sLocationCompany,
                sLocationStreet, sLocationCity, sLocationState, sLocationZip, sLocationCountry,
                lLocationMapType, sLocationMapFile, sLocationMapFileOther,
                dLocationLatitude, dLocationLongitude,
                bPrivate);

            SetField(Histories.Fields.CONTACTIDS, BaseTable.NormalizeList(sMultiContactIds));
            SetField(Histories.Fields.CONTACTNAMES, BaseTable.NormalizeList(sMultiContactNames));

            SetField(Histories.Fields.MULTICATEGORY, BaseTable.NormalizeList(sMultiCategory));
            SetField(Histories.Fields.CATEGORY, BaseTable.FirstInList(sMultiCategory));

            // Location / Map
            SetField(Histories.Fields.LOCATION, sLocation);
            SetField(Histories.Fields.LOCATION_NAME, sLocationName);
            SetField(Histories.Fields.LOCATION_COMPANY, sLocationCompany);
            SetField(Histories.Fields.LOCATION_STREET, sLocationStreet);
            SetField(Histories.Fields.LOCATION_CITY, sLocationCity);
            SetField(Histories.Fields.LOCATION_STATE, sLocationState);
            SetField(Histories.Fields.LOCATION_ZIP, sLocationZip);
            SetField(Histories.Fields.LOCATION_COUNTRY, sLocationCountry);
            SetField(Histories.Fields.LOCATION_MAPTYPE, lLocationMapType);
            SetField(Histories.Fields.LOCATION_MAPFILE, sLocationMapFile);
            SetField(Histories.Fields.LOCATION_MAPFILE_OTHER, sLocationMapFileOther);
            SetField(Histories.Fields.LOCATION_LATITUDE, dLocationLatitude);
            SetField(Histories.Fields.LOCATION_LONGITUDE, dLocationLongitude);

            // Privacy
            SetField(Histories.Fields.PRIVATE, bPrivate ? 1L : 0L);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads both the event and the internal event first. If an event row exists, its values
        /// drive the parameters, and a found internal event row only supplies the start and end
        /// dates. If there is no event row but an internal event row exists, the internal event
        /// supplies everything. If neither exists, parameters stays unchanged.
        /// </summary>
        private static void FillHistoryPageParametersForEvent(PageParameters parameters, long lEventID, long lInternalEventID)
        {
            using (DataTable dt = App.DB.Events.GetRecord(lEventID))
            using (DataTable dt2 = App.DB.InternalEvents.GetRecord(lInternalEventID))
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    Log.d(TAG, $"FillHistoryPageParametersForEvent(EventID={lEventID}, InternalEventID={lInternalEventID}) Filling parameters in for event");

                    DataRow row = dt.Rows[0];

                    DataRow row2 = (dt2 != null) && (dt2.Rows.Count > 0) ? dt2.Rows[0] : null;

                    DateTime dtStartDate = BaseTable.ToDateTime((long)row[3]);
                    DateTime dtEndDate = BaseTable.ToDateTime((long)row[4]);
                    // Only a value of exactly 1 in column 5 counts as all-day. Any other value
                    // counts as timed, and this flag always comes from the event row on this path.
                    bool bIsAllDay = (long)row[5] == 1;

                    // When an internal event row was found, its columns 4 and 5 are read as long
                    // timestamps and replace the event's start and end.
                    if ((dt2 != null) && (row2 != null))
                    {
                        dtStartDate = BaseTable.ToDateTime((long)row2[4]);
                        dtEndDate = BaseTable.ToDateTime((long)row2[5]);
                    }

                    Log.d(TAG, $"Event (multiContactNames={row["multiContactNames"] as string})");
                    Log.d(TAG, $"Event (multiContactIds={row["multiContactIds"] as string})");

                    // The database layer computes the history values from the row and the chosen
                    // dates. Every key read below must exist in the returned dictionary, since the
                    // indexer throws on a missing key; note is the only one checked first.
                    Dictionary<string, object> dict = App.DB.GetHistoryValuesForEvent(row, dtStartDate, dtEndDate, bIsAllDay);

                    parameters[PARAMETER_DATE] = dict["timeStamp"];
                    parameters[PARAMETER_DURATION] = dict[PARAMETER_DURATION];

                    parameters[PARAMETER_SUBJECT] = dict[PARAMETER_SUBJECT];

                    // The contact columns become linked-contact parameters. The as-string casts
                    // give null for a value that is not a string.
                    parameters[PARAMETER_LINKED_CONTACT_IDS] = dict[PARAMETER_CONTACT_IDS] as string;
                    parameters[PARAMETER_LINKED_CONTACT_NAMES] = dict["contactNames"] as string;

                    if (dict.ContainsKey(PARAMETER_NOTE))
                    {
                        parameters[PARAMETER_NOTE] = dict[PARAMETER_NOTE];
                    }

                    parameters[PARAMETER_HISTORYTYPE] = dict["type"];
                    parameters[PARAMETER_HISTORYRESULT] = dict["result"];

                    parameters[PARAMETER_CATEGORIES] = dict["multiCategory"];

                    // The private flag is forwarded as the auto-private parameter only when the
                    // dictionary holds 1 and the auto-private preference is not Off. Otherwise no
                    // privacy parameter is set.
                    if (((long)dict["private"] == 1) && ((int)App.Prefs.Privacy.AutoPrivate != (int)QuaviRex.Prefs.PrivacyPrefs.AutoPrivateMode.Off))
                    {
                        parameters[PARAMETER_PRIVATE_AUTO] = dict["private"];
                    }

                    // The row's own user ID wins when it is positive. Otherwise, with multi-user
                    // enabled and owners defaulting to the user, the current user is used.
                    // Otherwise no user parameter is set, and InitializeDefaultValues leaves the
                    // owner alone.
                    long lUserID = row.GetInt64(PARAMETER_USER_ID, 0L);

                    if (lUserID > 0L)
                    {
                        parameters[PARAMETER_USER_ID] = lUserID;
                    }
                    else if (App.Prefs.App.MultiUserEnabled && App.Prefs.App.MultiUserDefaultOwnerToUser)
                    {
                        parameters[PARAMETER_USER_ID] = App.CurrentUserID;
                    }
                }
                else if ((dt2 != null) && (dt2.Rows.Count > 0))
                {
                    // No event row was found, so every value comes from the internal event,
                    // including the all-day flag, which is read here by column name.
                    Log.d(TAG, $"FillHistoryPageParametersForEvent(InternalEventID={lInternalEventID}) Filling parameters in for internal event");

                    DataRow row2 = ((dt2 != null) && (dt2.Rows.Count > 0)) ? dt2.Rows[0] : null;

                    DateTime dtStartDate = BaseTable.ToDateTime((long)row2[4]);
                    DateTime dtEndDate = BaseTable.ToDateTime((long)row2[5]);
                    bool bIsAllDay = (long)row2["isAllDay"] == 1;

                    Log.d(TAG, $"InternalEvent (multiContactNames={row2["multiContactNames"] as string})");
                    Log.d(TAG, $"InternalEvent (multiContactIds={row2["multiContactIds"] as string})");

                    Dictionary<string, object> dict = App.DB.GetHistoryValuesForInternalEvent(row2, dtStartDate, dtEndDate, bIsAllDay);

                    parameters[PARAMETER_DATE] = dict["timeStamp"];
                    parameters[PARAMETER_DURATION] = dict[PARAMETER_DURATION];

                    parameters[PARAMETER_SUBJECT] = dict[PARAMETER_SUBJECT];

                    parameters[PARAMETER_LINKED_CONTACT_IDS] = dict[PARAMETER_CONTACT_IDS] as string;
                    parameters[PARAMETER_LINKED_CONTACT_NAMES] = dict["contactNames"] as string;

                    if (dict.ContainsKey(PARAMETER_NOTE))
                    {
                        parameters[PARAMETER_NOTE] = dict[PARAMETER_NOTE];
                    }

                    parameters[PARAMETER_HISTORYTYPE] = dict["type"];
                    parameters[PARAMETER_HISTORYRESULT] = dict["result"];

                    parameters[PARAMETER_CATEGORIES] = dict["multiCategory"];

                    if (((long)dict["private"] == 1) && ((int)App.Prefs.Privacy.AutoPrivate != (int)QuaviRex.Prefs.PrivacyPrefs.AutoPrivateMode.Off))
                    {
                        parameters[PARAMETER_PRIVATE_AUTO] = dict["private"];
                    }

                    long lUserID = row2.GetInt64(PARAMETER_USER_ID, 0L);

                    if (lUserID > 0L)
                    {
                        parameters[PARAMETER_USER_ID] = lUserID;
                    }
                    else if (App.Prefs.App.MultiUserEnabled && App.Prefs.App.MultiUserDefaultOwnerToUser)
                    {
                        parameters[PARAMETER_USER_ID] = App.CurrentUserID;
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as the event path, but from a task row and with no date override. A missing
        /// task or empty table leaves parameters unchanged.
        /// </summary>
        private static void FillHistoryPageParametersForTask(PageParameters parameters, long lTaskID)
        {
            using (DataTable dt = App.DB.Tasks.GetRecord(lTaskID))
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    DataRow row = dt.Rows[0];

                    Dictionary<string, object> dict = App.DB.GetHistoryValuesForTask(row);

                    parameters[PARAMETER_DATE] = dict["timeStamp"];
                    parameters[PARAMETER_DURATION] = dict[PARAMETER_DURATION];

                    parameters[PARAMETER_SUBJECT] = dict[PARAMETER_SUBJECT];

                    // Unlike the event path, the contact values are stored without an as-string
                    // cast, so they pass through as the dictionary returned them.
                    parameters[PARAMETER_LINKED_CONTACT_IDS] = dict[PARAMETER_CONTACT_IDS];
                    parameters[PARAMETER_LINKED_CONTACT_NAMES] = dict["contactNames"];

                    if (dict.ContainsKey(PARAMETER_NOTE))
                    {
                        parameters[PARAMETER_NOTE] = dict[PARAMETER_NOTE];
                    }

                    parameters[PARAMETER_HISTORYTYPE] = dict["type"];
                    parameters[PARAMETER_HISTORYRESULT] = dict["result"];

                    parameters[PARAMETER_CATEGORIES] = dict["multiCategory"];

                    if (((long)dict["private"] == 1) && ((int)App.Prefs.Privacy.AutoPrivate != (int)QuaviRex.Prefs.PrivacyPrefs.AutoPrivateMode.Off))
                    {
                        parameters[PARAMETER_PRIVATE_AUTO] = dict["private"];
                    }

                    long lUserID = row.GetInt64(PARAMETER_USER_ID, 0L);

                    if (lUserID > 0L)
                    {
                        parameters[PARAMETER_USER_ID] = lUserID;
                    }
                    else if (App.Prefs.App.MultiUserEnabled && App.Prefs.App.MultiUserDefaultOwnerToUser)
                    {
                        parameters[PARAMETER_USER_ID] = App.CurrentUserID;
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Fills parameters from an event (with an optional internal event ID) or from a task,
        /// opens this page in a modal DialogWindow and returns its Result. Any other record type
        /// opens the dialog with empty parameters. True comes back only when SaveRecord wrote the
        /// history. Closing or cancelling leaves the false result set in OnLoaded.
        /// </summary>
        public static bool ShowCompletionDialog(BaseTable.RecordType recordType, long lRecordID, long lIDInternalEvent = 0)
        {
            bool bResult = false;

            PageParameters parameters = new PageParameters();

            switch (recordType)
            {
                case BaseTable.RecordType.Event:
                    FillHistoryPageParametersForEvent(parameters, lRecordID, lIDInternalEvent);
                    break;

                case BaseTable.RecordType.Task:
                    FillHistoryPageParametersForTask(parameters, lRecordID);
                    break;
            }

            // A non-blank note is written back as a string into the underlying Parameters map. A
            // blank or whitespace-only note is left as it was, not removed.
            if (parameters.Contains(PARAMETER_NOTE))
            {
                string sNote = parameters.GetString(PARAMETER_NOTE);

                if (!string.IsNullOrWhiteSpace(sNote))
                {
                    parameters.Parameters[PARAMETER_NOTE] = sNote;
                }
            }

            Log.d(TAG, $"ShowCompletionDialog({lRecordID}, {recordType}) {parameters}");

            Size size = DefaultSize;
            // Both dimensions of DefaultSize positive gives Manual. Only width positive sizes the
            // height to content, only height positive sizes the width, and neither sizes both.
            // Example: width 500 and height 0 gives SizeToContent.Height. The follow-up handlers
            // use the same rule.
            SizeToContent sizeToContent = (size.Width > 0) && (size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;

            DialogWindow xWindow = new DialogWindow(NAVIGATE_URI, App.GetString("History"), parameters, sizeToContent, size);

            // The main window becomes the owner unless it is this new dialog, because a WPF window
            // cannot own itself.
            if ((App.CurrentApp.MainWindow != null) && (App.CurrentApp.MainWindow != xWindow))
            {
                xWindow.Owner = App.CurrentApp.MainWindow;
            }

            xWindow.CenterWindowIfNearEdge = true;
            xWindow.ShowInTaskbar = true;
            // These minimums bound the window whichever SizeToContent mode was chosen above.
            xWindow.MinWidth = 450;
            xWindow.MinHeight = 425;

            // ShowDialog blocks until the dialog closes, so Result is final when it is read below.
            xWindow.ShowDialog();

            if (xWindow.Result)
            {
                bResult = true;
            }

            return bResult;
        }
        #endregion

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            // Inserts a date and time stamp into the plain note box through the base helper.
            AddDateTimeStamp(10, TextBoxNote);
        }

        /// <summary>
        /// Built fresh on each read from the current field values, so a follow-up carries unsaved
        /// edits. The history's contacts become linked-contact parameters, and a field value that
        /// is not a string becomes null through the as casts.
        /// </summary>
        private PageParameters FollowupRecordParameters => new PageParameters
        {
            [PARAMETER_SUBJECT] = GetField(PARAMETER_SUBJECT) as string,
            [PARAMETER_CATEGORIES] = GetField("multiCategory") as string,
            [PARAMETER_LINKED_CONTACT_IDS] = GetField(PARAMETER_CONTACT_IDS) as string,
            [PARAMETER_LINKED_CONTACT_NAMES] = GetField("contactNames") as string,
            [PARAMETER_NOTE] = GetField(PARAMETER_NOTE) as string
        };

        /// <summary>
        /// Opens a modal event editor seeded with the follow-up parameters, owned by this page's
        /// window and sized from EventEditPage.DefaultSize. This history is not saved here, and the
        /// event dialog's result is not read.
        /// </summary>
        private void SaveCancelMoreFollowupControl_FollowupEvent(object sender, RoutedEventArgs e)
        {
            Size size = EventEditPage.DefaultSize;
            SizeToContent sizeToContent = (size.Width > 0) && (size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;
            PageParameters pp = FollowupRecordParameters;

            Log.d(TAG, $"{nameof(SaveCancelMoreFollowupControl_FollowupEvent)}() {pp}");

            DialogWindow window = new DialogWindow(EventEditPage.NAVIGATE_URI, App.GetString("DejaCalendar"), pp, sizeToContent, size)
            {
                Owner = ParentWindow,
                CenterWindowIfNearEdge = true
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Same flow as the event follow-up, but opens the task editor sized from
        /// TaskEditPage.DefaultSize.
        /// </summary>
        private void SaveCancelMoreFollowupControl_FollowupTask(object sender, RoutedEventArgs e)
        {
            Size size = TaskEditPage.DefaultSize;
            SizeToContent sizeToContent = (size.Width > 0) && (size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;
            PageParameters pp = FollowupRecordParameters;

            Log.d(TAG, $"{nameof(SaveCancelMoreFollowupControl_FollowupTask)}() {pp}");

            DialogWindow window = new DialogWindow(TaskEditPage.NAVIGATE_URI, App.GetString("DejaTasks"), pp, sizeToContent, size)
            {
                Owner = ParentWindow,
                CenterWindowIfNearEdge = true
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Same as the event follow-up, except that PARAMETER_IS_CALL is added with value 1 before
        /// the event editor opens.
        /// </summary>
        private void SaveCancelMoreFollowupControl_FollowupCall(object sender, RoutedEventArgs e)
        {
            Size size = EventEditPage.DefaultSize;
            SizeToContent sizeToContent = (size.Width > 0) && (size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;
            PageParameters pp = FollowupRecordParameters;
            pp[PARAMETER_IS_CALL] = 1L;

            Log.d(TAG, $"{nameof(SaveCancelMoreFollowupControl_FollowupCall)}() {pp}");

            DialogWindow window = new DialogWindow(EventEditPage.NAVIGATE_URI, App.GetString("DejaCalendar"), pp, sizeToContent, size)
            {
                Owner = ParentWindow,
                CenterWindowIfNearEdge = true
            };

            window.ShowDialog();
        }

        /// <summary>
        /// Same flow as the event follow-up, but opens the deal editor sized from
        /// DealEditPage.DefaultSize.
        /// </summary>
        private void SaveCancelMoreFollowupControl_FollowupDeal(object sender, RoutedEventArgs e)
        {
            Size size = DealEditPage.DefaultSize;
            SizeToContent sizeToContent = (size.Width > 0) && (size.Height > 0) ? SizeToContent.Manual : (size.Width > 0) ? SizeToContent.Height : (size.Height > 0) ? SizeToContent.Width : SizeToContent.WidthAndHeight;
            PageParameters pp = FollowupRecordParameters;

            Log.d(TAG, $"{nameof(SaveCancelMoreFollowupControl_FollowupDeal)}() {pp}");

            DialogWindow window = new DialogWindow(DealEditPage.NAVIGATE_URI, App.GetString("DejaDeals"), pp, sizeToContent, size)
            {
                Owner = ParentWindow,
                CenterWindowIfNearEdge = true
            };

            window.ShowDialog();
        }
    }
}
