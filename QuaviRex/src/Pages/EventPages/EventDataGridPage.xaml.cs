/*
 * Shows calendar event records in a data grid and fills in the BaseDataGridPage framework with
 * event-specific controls, URIs, field names and record handling. LoadRecords builds a selection
 * string with "?" placeholders from the private flag, the category filter, the search text and the
 * user filter. It runs that query, then AddCustomDisplayFields adds linked contact company, email
 * and phone columns by looking up each event's contact IDs. Saves, deletes and imports write
 * through App.DB.Events; updates and deletes also remove internal event rows keyed by the event
 * ID, and each change raises a record notification. Grid state (columns, widths, sort, search
 * field, filters, last selected record) is read from and written back to Prefs.Events. OnLoaded
 * restores the user and category filters before the base load runs.
 */
using QuaviRex.Controls;
using QuaviRex.Converters;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static QuaviRex.Pages.BaseDataGridPage;
using static QuaviRex.Pages.BasePage;

namespace QuaviRex.Pages.EventPages
{
    /// <summary>
    /// Interaction logic for EventDataGridPage.xaml
    /// </summary>
    public partial class EventDataGridPage : BaseDataGridPage
    {
        /// <summary>
        /// Relative pack URI used to navigate to this page; SelfUri returns it as well.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventDataGridPage.xaml", UriKind.Relative);
        private const String TAG = "EventDataGridPage";

        /// <summary>
        /// Backing store for BusyStatusOptions; it stays null until the getter first runs.
        /// </summary>
        private List<BusyStatusOption> _BusyStatusOptions;

        /// <summary>
        /// Names of display-only columns. AddCustomDisplayFields adds them to loaded records and
        /// GetFields binds grid columns to them, so both must use these same fields.
        /// </summary>
        protected String FIELD_LINKED_COMPANY = GetCustomDisplayFieldName("LinkedCompany");
        protected String FIELD_LINKED_EMAIL = GetCustomDisplayFieldName("LinkedEmail");
        protected String FIELD_LINKED_PHONE = GetCustomDisplayFieldName("LinkedPhone");

        public EventDataGridPage()
        {
            InitializeComponent();
            // Marks this page as handling event records; it is set after the XAML controls exist.
            PageRecordType = Database.BaseTable.RecordType.Event;
        }
        protected override Uri SelfUri
        {
            get
            {
                return NAVIGATE_URI;
            }
        }

        protected override DataGrid DataGridControl
        {
            get
            {
                return DataGridRecords;
            }
        }

        protected override TopBarControl TopBarControlFull
        {
            get
            {
                return TopBarOptionControlFull;
            }
        }

        protected override TopBarControl TopBarControlPartial
        {
            get
            {
                return TopBarOptionControl;
            }
        }

        protected override Uri NavigationUriListPage
        {
            get
            {
                return EventListPage.NAVIGATE_URI;
            }
        }

        protected override Uri EditPageUri
        {
            get
            {
                return EventEditPage.NAVIGATE_URI;
            }
        }

        protected override Uri ViewPageUri
        {
            get
            {
                return EventViewPage.NAVIGATE_URI;
            }
        }

        /// <summary>
        /// Key column of event rows; GetFields also flags the "autoid" column as the ID field.
        /// </summary>
        protected override string IDField
        {
            get { return "autoid"; }
        }

        protected override string UserField
        {
            get { return PARAMETER_USER_ID; }
        }

        protected override string MultiUserField
        {
            get { return PARAMETER_MULTIUSER_ID; }
        }

        protected override string CategoryField
        {
            get { return "clxcategory"; }
        }

        protected override string MultiCategoryField
        {
            get { return "multiCategory"; }
        }

        protected override string PageDisplayName
        {
            get { return App.GetString("DejaCalendar"); }
        }

        protected override ExpandShrinkControl ExpandShrinkControl
        {
            get { return ExpandShrinkButtons; }
        }

        /// <summary>
        /// Target of OnGridListSwap: from this grid, the swap button goes to the day view and not
        /// to EventListPage.
        /// </summary>
        protected Uri NavigationUriDayPage
        {
            get
            {
                return EventDayWeekPage.NAVIGATE_URI_DAY;
            }
        }

        /// <summary>
        /// The chosen grid columns are kept in the event preferences, so they survive across
        /// sessions.
        /// </summary>
        protected override string GridSelectedFields
        {
            get
            {
                return Prefs.Events.GridFieldList;
            }
            set
            {
                Prefs.Events.GridFieldList = value;
            }
        }

        protected override SearchListControl SearchControl
        {
            get { return SearchListControl; }
        }

        protected override CategoryFilterButton CategoryFilterButton
        {
            get { return CategoryFilterButtonControl; }
        }

        protected override string NoteField
        {
            get
            {
                return PARAMETER_NOTE;
            }
        }

        /// <summary>
        /// Public because the "Show As" combo column in GetFields binds to this property by name,
        /// showing each option's Value.
        /// </summary>
        public List<BusyStatusOption> BusyStatusOptions
        {
            get
            {
                if (_BusyStatusOptions == null)
                {
                    _BusyStatusOptions = BusyStatusOption.All;
                }
                return _BusyStatusOptions;
            }
        }

        /// <summary>
        /// Each filter is joined to the existing clause as "(old) AND (new)", and its arguments are
        /// appended in the same order, so placeholders and args stay aligned. Example: private
        /// masking plus a category filter gives "(private=?) AND (cqry)" with args ["0", ...cargs].
        /// </summary>
        protected override DataTable LoadRecords()
        {
            string qry = "";
            List<string> args = new List<string>();
            int limit = 0;
            int offset = 0;


            // With private records hidden or masked, only rows whose private column equals 0 are
            // loaded.
            if (App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive)
            {
                qry = "private=?";
                args.Add("0");
            }

            // When UseSearchInQuery is set, the category filter is not added to the query here.
            if (!UseSearchInQuery)
            {
                if (CategoryFilterList != null && CategoryFilterList.Count > 0)
                {
                    String cqry = null;
                    List<String> cargs = null;

                    // The final argument is true only when the multi-category mode preference is
                    // And.
                    cqry = App.DB.InternalEvents.GetSelectCategoryFilter("multiCategory", CategoryFilterList, out cargs, Prefs.Categories.MultiCategoryMode == CategoryPrefs.MultiCategoryModeOption.And);
                    // The clause is applied only when both a selection string and its arguments
                    // come back; otherwise qry is left as it was.
                    if (!String.IsNullOrEmpty(cqry) && cargs != null)
                    {
                        // With no earlier clause the result is just "(cqry)"; with one it becomes
                        // "(old) AND (cqry)".
                        if (qry.Length > 0) qry = "(" + qry + ") AND (";
                        else qry += "(";
                        qry += cqry + ")";
                        args.AddRange(cargs);
                    }
                }
            }

            // Search text needs at least two characters; a single character leaves the query
            // unfiltered by search.
            if (!String.IsNullOrEmpty(SearchText) && SearchText.Length > 1)
            {
                String squery = null;
                List<String> sargs = null;

                // Categories limit the search only when CategorySearch is SelectedCategory and a
                // category filter is active; otherwise null is passed.
                String[] acategories = Prefs.Categories.CategorySearch == CategoryPrefs.CategorySearchOption.SelectedCategory && CategoryFilterList != null && CategoryFilterList.Count > 0 ? CategoryFilterList.ToArray() : null;
                squery = Events.BuildSearchSelection(Prefs.Events.SearchField, SearchText, out sargs, acategories);

                if (!String.IsNullOrEmpty(squery))
                {
                    if (qry != null && qry.Length > 0) qry = "(" + qry + ") AND (";
                    else qry = "(";
                    qry += squery + ")";
                    args.AddRange(sargs);
                    // A search that yields a clause caps the result at SEARCH_LIMIT rows; without
                    // one, limit and offset stay 0.
                    limit = SEARCH_LIMIT;
                }
            }

            // The user filter is appended to qry and args by reference, and only when multi-user
            // is both supported by the product and enabled.
            if (Product.IsMultiUserSupported && Prefs.App.MultiUserEnabled)
            {
                Users.AddUserFilterToQuery(UserFilterIds,
                    PARAMETER_USER_ID, PARAMETER_MULTIUSER_ID, "private", App.CurrentUserID, Prefs.App.MultiUserMultipleOwners,
                    ref qry, ref args);
            }

            // All event fields are loaded, and then the linked contact display columns are added
            // to the same table.
            DataTable records = App.DB.Events.GetRecords(Database.Events.Fields.ALL_FIELDS, qry, args.ToArray(), null, null, limit, offset);
            AddCustomDisplayFields(records);
            return records;
        }
        /// <summary>
        /// Adds the modifiedHH stamp only when there is at least one value, so an empty dictionary
        /// is passed on unchanged. A positive ID updates the existing event; zero or negative adds
        /// a new one, and lID then holds the new record's ID for the notification.
        /// </summary>
        protected override void SaveRecord(long lID, Dictionary<string, object> values)
        {
            if (values.Count > 0)
            {
                values.Add("modifiedHH", BaseTable.ToDateTime(DateTime.UtcNow, true));
            }
            if (lID > 0)
            {
                App.DB.Events.UpdateRecord(lID, values);

                // After the update, internal event rows keyed by this event ID are removed, the
                // same step that deleting an event performs.
                App.DB.DeleteInternalEventByEventID(lID);

                OnRecordChanged(BaseTable.RecordType.Event, lID);
            }
            else
            {
                lID = App.DB.Events.AddRecord(values);
                OnRecordAdded(BaseTable.RecordType.Event, lID);
            }
        }
        /// <summary>
        /// Internal event rows are removed before the event row. The list is refreshed before
        /// listeners are told about the delete.
        /// </summary>
        protected override void OnDeleteRecord(long lID)
        {
            Log.d(TAG, "OnDeleteRecord(" + lID + ")");
            App.DB.DeleteInternalEventByEventID(lID);
            App.DB.Events.DeleteRecord(lID);
            RefreshList();
            OnRecordDeleted(BaseTable.RecordType.Event, lID);
        }

        /// <summary>
        /// Returns the event's subject, or an empty string when the table is null or has no rows;
        /// the delete confirmation message uses it.
        /// </summary>
        protected override string GetRecordDisplayString(long lID)
        {
            String sRecord = "";

            using (DataTable table = App.DB.Events.GetRecord(lID))
            {
                if (table != null)
                {
                    DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
                    if (row != null)
                    {
                        sRecord = (String)row[PARAMETER_SUBJECT];
                    }
                }
            }

            return sRecord;
        }

        /// <summary>
        /// All deletes run inside one transaction, and a notification is raised for each ID inside
        /// the loop. Unlike OnDeleteRecord, this method does not call RefreshList.
        /// </summary>
        protected override void OnDeleteRecords(List<long> listIds)
        {
            Log.d(TAG, "OnDeleteRecords(" + listIds.Count + " records)");
            App.DB.BeginTransaction();

            foreach (long id in listIds)
            {
                App.DB.DeleteInternalEventByEventID(id);
                App.DB.Events.DeleteRecord(id);
                OnRecordDeleted(BaseTable.RecordType.Event, id);
            }
            App.DB.CommitTransaction();
        }

        /// <summary>
        /// Records that the last list view was not this grid, then navigates to the day view.
        /// bLargerView adds a swap size of 1. OutgoingParameters is merged in, so a focus date
        /// received by this page is passed on.
        /// </summary>
        protected override void OnGridListSwap(bool bAllowGridListSwapOnSizeChange, bool bLargerView = false)
        {
            App.Prefs.Events.LastListView = BasePrefs.LastListViewOption.Other;
            Log.d(TAG, "OnGridListSwap()");
            PageParameters pageParams = new PageParameters();
            pageParams[PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE] = bAllowGridListSwapOnSizeChange;
            if (bLargerView)
            {
                pageParams[PARAMETER_GRID_LIST_SWAP_SIZE] = 1L;
            }
            pageParams["dayWeekMode"] = (long)EventDayWeekPage.DayWeekMode.Day;
            pageParams.Add(OutgoingParameters);
            ChangeCurrentPage(NavigationUriDayPage, pageParams);
        }
        /// <summary>
        /// Appends the event columns to whatever the base returns, or to a new list when it returns
        /// null. The autoid entry is flagged as the ID field, and a row-number column is added
        /// last.
        /// </summary>
        protected override List<FieldInfo> GetFields()
        {
            List<FieldInfo> fieldsDescriptionList = base.GetFields();
            if (fieldsDescriptionList == null)
            {
                fieldsDescriptionList = new List<FieldInfo>();
            }

            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("Subject"), PARAMETER_SUBJECT, false));
            // Multi-category values are shown through the semicolon list converter resource.
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("Category"), "multiCategory", (IValueConverter)this.FindResource("SemicolonListConverter"), null, true));
            // Notes are shown through StringLimitConverter with MaxNoteLength as its parameter.
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("Note"), PARAMETER_NOTE, (IValueConverter)this.FindResource("StringLimitConverter"), MaxNoteLength, false));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoCheck(App.GetString("Private"), "private", false));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("Location"), "location", false));
            // Start and end dates also pass the allDay column to the date-time field.
            fieldsDescriptionList.Add(FieldInfo.FieldInfoDateTime(App.GetString("StartDate"), "startTimestampUTC", "allDay", true));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoDateTime(App.GetString("EndDate"), "endTimestampUTC", "allDay", true));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoNumber(App.GetString("Alarm"), "alarmMins", true));
            // The recurrence column combines rrule and startTimestampUTC through a multi-value
            // converter resource.
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("RecurrenceInfo"), "rrule", "startTimestampUTC", (IMultiValueConverter)this.FindResource("RRuleToDisplayConverter"), TimeZoneHelper.TzParseOption.Placement, true));
            // The combo's items come from this page's BusyStatusOptions property, using each
            // option's Value.
            fieldsDescriptionList.Add(FieldInfo.FieldInfoCombo(App.GetString("ShowAs"), "busyStatus", "BusyStatusOptions", "Value", null, null));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoCheck(App.GetString("Allday"), "allDay", false));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoCheck(App.GetString("Complete"), "completed", false));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("Contacts"), "multiContactNames", (IValueConverter)this.FindResource("SemicolonListConverter"), null, true));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("TimeZone"), "eventTZ", true));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoDateTime(App.GetString("Modified"), "modifiedHH", true));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoDateTime(App.GetString("Created"), "createDate", true));
            // The three linked-contact columns hold the values that AddCustomDisplayFields puts in
            // at load time.
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("LinkedContactCompany"), FIELD_LINKED_COMPANY, true));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoHyperlink(App.GetString("LinkedContactEmail"), FIELD_LINKED_EMAIL));
            fieldsDescriptionList.Add(FieldInfo.FieldInfoText(App.GetString("LinkedContactPhone"), FIELD_LINKED_PHONE, true));

            FieldInfo finfo = FieldInfo.FieldInfoText(App.GetString("UniqueID"), "autoid", false);
            finfo.IsIDField = true;
            fieldsDescriptionList.Add(finfo);


            fieldsDescriptionList.Add(FieldInfo.FieldInfoRowNumber());
            return fieldsDescriptionList;
        }
        protected override string GetDeleteConfirmationMessage(long lID)
        {
            return App.GetString("DeleteConfirmationEvent", GetRecordDisplayString(lID), null, null);
        }

        protected override string GetDeleteConfirmationMultipleMessage(List<long> listIDs)
        {
            return App.GetString("DeleteConfirmationEventMultiple", listIDs.Count.ToString(), null, null);
        }

        /// <summary>
        /// Only iCalendar files are offered; ExportRecords turns down any other extension.
        /// </summary>
        protected override string ExportFileFilter { get { return "iCalendar (*.ics)|*.ics"; } }

        /// <summary>
        /// Returns false without writing when the extension is not ".ics", compared
        /// case-insensitively, so ".ICS" is accepted. A null result from CreateVCal writes an empty
        /// UTF-8 file.
        /// </summary>
        protected override bool ExportRecords(string sFileName, List<long> listIds)
        {
            if (!System.IO.Path.GetExtension(sFileName).Equals(".ics", StringComparison.InvariantCultureIgnoreCase))
                return false;
            System.IO.File.WriteAllText(sFileName, VCalParser.CreateVCal(listIds) ?? "", Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Maps columns to file headers for import and export. Start and end timestamps each appear
        /// twice, once as a local date and once as a local time, so "Start Date" and "Start Time"
        /// both map to startTimestampUTC. Categories and contacts pass through a semicolon list
        /// converter.
        /// </summary>
        protected override List<ImportExportHelper.FieldInfo> GetImportExportFieldList()
        {
            List<ImportExportHelper.FieldInfo> listFields = base.GetImportExportFieldList();
            if (listFields == null)
            {
                listFields = new List<ImportExportHelper.FieldInfo>();
            }

            SemicolonListConverter convSC = new SemicolonListConverter();

            listFields.Add(new ImportExportHelper.FieldInfo(PARAMETER_SUBJECT, ImportExportHelper.FieldFormatType.String, "Subject"));
            listFields.Add(new ImportExportHelper.FieldInfo(PARAMETER_NOTE, ImportExportHelper.FieldFormatType.String, "Note"));
            listFields.Add(new ImportExportHelper.FieldInfo("multiCategory", ImportExportHelper.FieldFormatType.String, "Categories", convSC));
            listFields.Add(new ImportExportHelper.FieldInfo("startTimestampUTC", ImportExportHelper.FieldFormatType.DateLocal, "Start Date"));
            listFields.Add(new ImportExportHelper.FieldInfo("startTimestampUTC", ImportExportHelper.FieldFormatType.TimeLocal, "Start Time"));
            listFields.Add(new ImportExportHelper.FieldInfo("endTimestampUTC", ImportExportHelper.FieldFormatType.DateLocal, "End Date"));
            listFields.Add(new ImportExportHelper.FieldInfo("endTimestampUTC", ImportExportHelper.FieldFormatType.TimeLocal, "End Time"));
            listFields.Add(new ImportExportHelper.FieldInfo("allDay", ImportExportHelper.FieldFormatType.TrueFalse, "All day event"));
            listFields.Add(new ImportExportHelper.FieldInfo("location", ImportExportHelper.FieldFormatType.String, "Location"));
            listFields.Add(new ImportExportHelper.FieldInfo("multiContactNames", ImportExportHelper.FieldFormatType.String, "Contacts", convSC));
            listFields.Add(new ImportExportHelper.FieldInfo("private", ImportExportHelper.FieldFormatType.TrueFalse, "Private"));
            listFields.Add(new ImportExportHelper.FieldInfo("rrule", ImportExportHelper.FieldFormatType.String, "RRule"));
            listFields.Add(new ImportExportHelper.FieldInfo("completed", ImportExportHelper.FieldFormatType.TrueFalse, "Complete"));
            // The Unique ID column also carries the localized UniqueID string as an extra header
            // name.
            listFields.Add(new ImportExportHelper.FieldInfo("autoid", ImportExportHelper.FieldFormatType.String, "Unique ID", null, new String[] { App.GetString("UniqueID")}, true, true));

            return listFields;
        }

        /// <summary>
        /// Fills in defaults missing from the imported row, stamps it, and resolves its contacts.
        /// It then updates the matching event or adds a new one. Returns false for a null record or
        /// a failed add.
        /// </summary>
        protected override bool ImportRecord(Dictionary<string, object> record)
        {
            if (record == null) return false;

            // The owner defaults to the current user only when multi-user mode is on,
            // default-to-user is set, and the row has no user ID column.
            if (Prefs.App.MultiUserEnabled && Prefs.App.MultiUserDefaultOwnerToUser && !record.ContainsKey(PARAMETER_USER_ID))
            {
                record[PARAMETER_USER_ID] = App.CurrentUserID;
            }

            // A missing event time zone becomes the local Windows zone, converted to its standard
            // ID.
            if (!record.ContainsKey("eventTZ"))
            {
                record["eventTZ"] = TimeZoneHelper.WindowsIDToStandardID(TimeZoneInfo.Local.Id);
            }

            // rruleTZ is filled only for rows with a non-blank rrule string and no rruleTZ of
            // their own.
            if (!record.ContainsKey("rruleTZ") && record.ContainsKey("rrule") && !String.IsNullOrWhiteSpace(record["rrule"] as String))
            {
                record["rruleTZ"] = TimeZoneHelper.WindowsIDToStandardID(TimeZoneInfo.Local.Id);
            }


            // The modified stamp is set to the current time; the created stamp is set to it only
            // when the event is added as new below.
            DateTime dtUTC = DateTime.UtcNow;
            record["modifiedHH"] = BaseTable.ToDateTime(dtUTC, true);


            // When only multiCategory is given, clxcategory is set from its first list entry.
            if (record.ContainsKey("multiCategory") && !record.ContainsKey("clxcategory"))
            {
                record["clxcategory"] = BaseTable.FirstInList(record["multiCategory"] as String);
            }

            // Missing contact columns are treated as empty strings. Names and IDs are resolved
            // against the contacts table, and the resolved names and IDs are written back.
            String multIds = record.ContainsKey("multiContactIds") ? record["multiContactIds"] as String : "";
            // Missing contact columns are treated as empty strings before resolution.
            String multNames = record.ContainsKey("multiContactNames") ? record["multiContactNames"] as String : "";
            App.DB.ResolveContacts(multNames, multIds, out multNames, out multIds);

            record["multiContactIds"] = multIds;
            record["multiContactNames"] = multNames;


            // A non-negative ID takes the update path and clears clxdeleted first. An unchanged
            // row returns true without writing. If the update returns false, control falls through
            // and the row is added as a new record.
            long autoid = GetIDFromImportFields(record, true);
            if (autoid >= 0)
            {
                record["clxdeleted"] = 0L;
                if (App.DB.Events.IsChanged(autoid, record))
                {
                    if (App.DB.Events.UpdateRecord(autoid, record))
                    {
                        return true;
                    }
                }
                else
                {
                    Log.d(TAG, "ImportRecord() Record not changed, ignoring");
                    return true;
                }
            }
            // createDate is set only on the add path, using the same timestamp as modifiedHH.
            record["createDate"] = BaseTable.ToDateTime(dtUTC, true);
            return App.DB.Events.AddRecord(record) > 0;
        }

        /// <summary>
        /// Adds the alarms option and relabels the swap button "DayView", since OnGridListSwap goes
        /// to the day view.
        /// </summary>
        protected override void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            base.AddTopBarOptions(topBarHelper);

            topBarHelper.Add(TopBarHelper.TOPBAR_ID_ALARMS, 0);

            TopBarOption tbo = topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SWAP_TO_LIST);
            if (tbo != null)
            {
                tbo.Name = App.GetString("DayView");
            }
        }

        /// <summary>
        /// Each option's ID is a SearchFieldOption value cast to long; OnSearchIDChanged casts it
        /// back when saving the preference.
        /// </summary>
        public override List<BaseOption<long>> GetSearchOptions()
        {
            List<BaseOption<long>> options =  base.GetSearchOptions();
            if (options == null)
            {
                options = new List<BaseOption<long>>();
            }
            options.Add(new BaseOption<long>(App.GetString("SearchSubject"), (long)EventsPrefs.SearchFieldOption.Subject));
            options.Add(new BaseOption<long>(App.GetString("SearchSubjectNotes"), (long)EventsPrefs.SearchFieldOption.SubjectNotes));
            options.Add(new BaseOption<long>(App.GetString("SearchAll"), (long)EventsPrefs.SearchFieldOption.All));
            options.Add(new BaseOption<long>(App.GetString("SearchAllExceptNotes"), (long)EventsPrefs.SearchFieldOption.AllExceptNotes));
            return options;
        }

        /// <summary>
        /// The search field preference is written only when the selection differs from it; the base
        /// handler runs afterwards in both cases.
        /// </summary>
        protected override void OnSearchIDChanged()
        {
            if (SelectedSearchID != (long)Prefs.Events.SearchField)
            {
                Prefs.Events.SearchField = (EventsPrefs.SearchFieldOption)SelectedSearchID;
            }
            base.OnSearchIDChanged();
        }

        /// <summary>
        /// The base is saved first, then the field and direction are also stored in the event
        /// preferences.
        /// </summary>
        protected override void SaveSort(string sField, BasePrefs.SortDirectionOption sortDirection)
        {
            base.SaveSort(sField, sortDirection);
            Prefs.Events.GridSortField = sField;
            Prefs.Events.GridSortDirection = sortDirection;
        }

        /// <summary>
        /// The base is called for its out values, which are then overwritten by the event
        /// preferences; the method always returns true.
        /// </summary>
        public override bool LoadSort(out String sField, out BasePrefs.SortDirectionOption sortDirection)
        {
            base.LoadSort(out sField, out sortDirection);
            sField = Prefs.Events.GridSortField;
            sortDirection = Prefs.Events.GridSortDirection;
            return true;
        }

        /// <summary>
        /// The new user filter is written to the event preferences after the base handler runs.
        /// </summary>
        protected override void OnUserFilterIdsChanged()
        {
            base.OnUserFilterIdsChanged();
            Prefs.Events.UserFilter = UserFilterIds;
        }

        /// <summary>
        /// Filters are restored before base.OnLoaded runs, so the base sees them. A blank stored
        /// user filter leaves _UserFilterIds as it was.
        /// </summary>
        protected override void OnLoaded()
        {
            if (!String.IsNullOrWhiteSpace(Prefs.Events.UserFilter))
            {
                _UserFilterIds = Prefs.Events.UserFilter;
            }

            CategoryFilterList = CategoryFilterPrefToList(Prefs.Events.CategoryFilter);

            base.OnLoaded();
        }

        /// <summary>
        /// The last selected record is restored only on a first load, not a refresh. This needs a
        /// stored nonzero ID, a page that is neither picker nor floating, no current selection, and
        /// no search text.
        /// </summary>
        protected override void OnRecordsLoaded()
        {
            base.OnRecordsLoaded();
            if (!RefreshingList && Prefs.Events.ListLastRecordID != 0 && false == IsPicker && DataGridControl.SelectedItem == null && false == IsFloating && String.IsNullOrEmpty(SearchText))
            {
                DataGridControl.SelectedValue = Prefs.Events.ListLastRecordID;
                ScrollToSelectedIndex();
            }
        }
        /// <summary>
        /// The selected record ID is saved under the same conditions that OnRecordsLoaded uses to
        /// restore it; column widths are saved every time.
        /// </summary>
        public override void SaveGridPageInfo()
        {
            base.SaveGridPageInfo();

            if (!IsPicker && !IsFloating && String.IsNullOrEmpty(SearchText))
            {
                Prefs.Events.ListLastRecordID = SelectedRecordID;
            }
            Prefs.Events.GridColumnWidths = ColumnWidthsToPreference(ColumnWidths);
        }

        /// <summary>
        /// The stored event column widths replace whatever the base loaded.
        /// </summary>
        protected override void LoadFieldWidths()
        {
            base.LoadFieldWidths();

            ColumnWidths = PreferenceToColumnWidths(Prefs.Events.GridColumnWidths);
        }
        /// <summary>
        /// Carries only the focus date, and only when the incoming parameters contain one;
        /// otherwise it returns an empty set.
        /// </summary>
        public override PageParameters OutgoingParameters
        {
            get
            {
                PageParameters parameters = new PageParameters();
                if (Parameters != null && Parameters.Contains(PARAMETER_OUTGOING_FOCUS_DATE))
                {
                    parameters[PARAMETER_OUTGOING_FOCUS_DATE] = Parameters[PARAMETER_OUTGOING_FOCUS_DATE];
                }
                return parameters;
            }
        }

        /// <summary>
        /// A drop counts as handled only when OnDrop_VCAL accepts it; the list is then refreshed.
        /// </summary>
        private void DataGridRecords_Drop(object sender, DragEventArgs e)
        {
            if (OnDrop_VCAL(sender, e))
            {
                RefreshList();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The category filter is stored in the event preferences after the base handler runs.
        /// </summary>
        protected override void OnCategoryFilterListChanged()
        {
            base.OnCategoryFilterListChanged();
            Prefs.Events.CategoryFilter = CategoryFilterListToPref(CategoryFilterList);
        }

        /// <summary>
        /// Presets a new event's categories from the active filter, but only when no default event
        /// category is set. A "-" entry is removed from a copy of the list, so the filter itself is
        /// unchanged, and the rest is normalized.
        /// </summary>
        protected override PageParameters GetAddRecordParameters()
        {
            PageParameters parameters = base.GetAddRecordParameters();
            if (parameters == null)
            {
                parameters = new PageParameters();
            }
            if (CategoryFilterList != null && CategoryFilterList.Count > 0 &&
                Prefs.Events.DefaultCategory == "")
            {
                List<String> list = new List<String>(CategoryFilterList);
                if (list != null && list.Count > 0)
                {
                    list.Remove("-");
                }
                parameters[PARAMETER_CATEGORIES] = BaseTable.NormalizeList(list);
            }
            return parameters;
        }

        protected override String ReportName
        {
            get { return App.GetString("CalendarReport"); }
        }
        /// <summary>
        /// A nonzero event ID is paired with its first internal event ID for the two-argument
        /// overload; an ID of 0 passes 0 as both.
        /// </summary>
        protected override void OnViewRecord(long lID)
        {
            long lInternalID = 0;
            if (lInternalID == 0 && lID != 0)
            {
                lInternalID = App.DB.GetFirstInternalEventID(lID, true);
            }
            OnViewRecord(lID, lInternalID);
        }

        /// <summary>
        /// After the base step, contacts are resolved against the events table, using the
        /// "UpdatingEventsCount" string for progress.
        /// </summary>
        protected override void OnResolveContacts(bool bAllContacts)
        {
            base.OnResolveContacts(bAllContacts);
            OnResolveContacts(App.DB.Events, "UpdatingEventsCount", bAllContacts);
        }

        /// <summary>
        /// Restores events deleted since the given time for the given user, refreshes the list,
        /// then shows how many were restored.
        /// </summary>
        protected override void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
            base.OnRestoreDeleted(dtRestoreSince, lUserID, bIncludeUnassigned);

            int nRestored = App.DB.Events.RestoreDeletedRecords(dtRestoreSince, lUserID, bIncludeUnassigned);
            RefreshList();
            DialogPrompt.Show(App.GetString("RestoredXRecords", nRestored.ToString()));
        }

        /// <summary>
        /// An empty owner list returns before anything runs. The first ID becomes the primary user,
        /// and every ID goes into the multi-user value with Notify off. Example: [5, 9] sets the
        /// user ID to 5 and encodes both 5 and 9 as owners.
        /// </summary>
        protected override void SetOwnersForRecord(long lID, List<long> listOwnerIds)
        {
            if (listOwnerIds.Count == 0) return;
            base.SetOwnersForRecord(lID, listOwnerIds);

            List<MultiUserOwnerInfo> listOwners = new List<MultiUserOwnerInfo>();
            foreach (long userID in listOwnerIds)
            {
                MultiUserOwnerInfo info = new MultiUserOwnerInfo();
                info.UserID = userID;
                info.Notify = false;
                listOwners.Add(info);
            }

            Dictionary<String, Object> values = new Dictionary<String, Object>();
            values[PARAMETER_USER_ID] = listOwnerIds[0];
            values[PARAMETER_MULTIUSER_ID] = BaseTable.ToMultiUserID(listOwners);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);

            App.DB.Events.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Event, lID);

        }

        /// <summary>
        /// When resolution changed anything, all internal events are cleared before the base
        /// completion runs.
        /// </summary>
        protected override void OnResolveContactsCompleted(bool bChanged)
        {
            if (bChanged)
            {
                App.DB.ClearInternalEvents();
            }
            base.OnResolveContactsCompleted(bChanged);
        }

        /// <summary>
        /// Adds the linked company, email and phone columns only when at least one of them is a
        /// shown column and the table has rows. Only contacts with a non-empty company or email are
        /// fetched, so a contact with just a phone adds nothing.
        /// </summary>
        protected void AddCustomDisplayFields(DataTable records)
        {
            if (records == null)
            {
                Log.e(TAG, "AddCustomDisplayFields() failed, invalid records");
                return;
            }

            if (!IsColumn(FIELD_LINKED_COMPANY) && !IsColumn(FIELD_LINKED_EMAIL) && !IsColumn(FIELD_LINKED_PHONE))
            {
                return;
            }

            Log.d(TAG, "AddCustomDisplayFields()");
            if (records.Rows.Count > 0)
            {
                Dictionary<long, String> dictComp = new Dictionary<long, String>();
                Dictionary<long, String> dictEmail = new Dictionary<long, String>();
                Dictionary<long, String> dictPhone = new Dictionary<long, String>();


                using (DataTable table = App.DB.Contacts.GetRecords(
                    new String[] { "autoid", "companyName", "emailValue1", "phoneValue1" },
                    "length(companyName)>0 OR length(emailValue1)>0"
                    , null, null))
                {
                    if (table != null && table.Rows.Count > 0)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            // Indexes follow the requested column order: autoid, companyName,
                            // emailValue1, phoneValue1.
                            long autoID = (long)row[0];
                            String comp = row[1] as String;
                            String email = row[2] as String;
                            String phone = row[3] as String;

                            if (!String.IsNullOrWhiteSpace(comp))
                            {
                                dictComp[autoID] = comp;
                            }
                            if (!String.IsNullOrWhiteSpace(email))
                            {
                                dictEmail[autoID] = email;
                            }
                            if (!String.IsNullOrWhiteSpace(phone))
                            {
                                dictPhone[autoID] = phone;
                            }
                        }
                    }
                }

                // Columns are created only if missing, so a table that already has them is reused.
                if (!records.Columns.Contains(FIELD_LINKED_COMPANY))
                {
                    var col = new DataColumn(FIELD_LINKED_COMPANY, typeof(String));
                    records.Columns.Add(col);
                }
                if (!records.Columns.Contains(FIELD_LINKED_EMAIL))
                {
                    var col = new DataColumn(FIELD_LINKED_EMAIL, typeof(String));
                    records.Columns.Add(col);
                }
                if (!records.Columns.Contains(FIELD_LINKED_PHONE))
                {
                    var col = new DataColumn(FIELD_LINKED_PHONE, typeof(String));
                    records.Columns.Add(col);
                }

                // Each event's multiContactIds is split on ';', and values are joined with ';' in
                // ID order, skipping IDs of 0 or less and contacts with no value. Example: "3;7",
                // where 3 has company "A" and 7 only an email, gives company "A" and email from 7
                // alone.
                foreach (var row in records.Rows)
                {
                    var multiContacts = row as DataRow;
                    String multiContactIds = multiContacts["multiContactIds"] as String;
                    String comp = "";
                    String email = "";
                    String phone = "";
                    if (!String.IsNullOrWhiteSpace(multiContactIds))
                    {
                        List<long> contactIds = BaseTable.ToList<long>(multiContactIds, ';');
                        if (contactIds != null && contactIds.Count > 0)
                        {
                            foreach (long contactId in contactIds)
                            {
                                if (contactId > 0)
                                {
                                    if (dictComp.ContainsKey(contactId))
                                    {
                                        String test = dictComp[contactId];
                                        if (!String.IsNullOrWhiteSpace(test))
                                        {
                                            if (comp.Length > 0)
                                            {
                                                comp += ";";
                                            }
                                            comp += test;
                                        }
                                    }

                                    if (dictEmail.ContainsKey(contactId))
                                    {
                                        String test = dictEmail[contactId];
                                        if (!String.IsNullOrWhiteSpace(test))
                                        {
                                            if (email.Length > 0)
                                            {
                                                email += ";";
                                            }
                                            email += test;
                                        }
                                    }

                                    if (dictPhone.ContainsKey(contactId))
                                    {
                                        String test = dictPhone[contactId];
                                        if (!String.IsNullOrWhiteSpace(test))
                                        {
                                            if (phone.Length > 0)
                                            {
                                                phone += ";";
                                            }
                                            phone += test;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every row gets all three values, which are empty strings when the event has
                    // no usable contacts.
                    multiContacts[FIELD_LINKED_COMPANY] = comp;
                    multiContacts[FIELD_LINKED_EMAIL] = email;
                    multiContacts[FIELD_LINKED_PHONE] = phone;
                }
            }
        }
    }
}
