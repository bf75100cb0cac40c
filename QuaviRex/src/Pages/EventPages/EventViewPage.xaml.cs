/*
 * Shows one calendar event, or one occurrence of it, in a view page that can also be hosted in its
 * own dialog window. Two records feed it: LoadRecord fetches the event row into RecordTable on a
 * worker task, and LoadInternalRecord loads the occurrence into RecordInternalEvent.
 * OnDataContextChanged then lets the occurrence's start, end and all-day values override the
 * event's. For birthday, anniversary and holiday occurrences the event row is not fetched, and a
 * one-row table built from the occurrence is bound instead. Category, field and notify changes
 * write to the Events table, delete the event's internal events and raise OnRecordChanged.
 */
using QuaviRex.Database;
using QuaviRex.Dialogs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.EventPages {
    public partial class EventViewPage : BaseViewPage {
        private const string TAG = "EventViewPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/EventPages/EventViewPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override Controls.TopBarControl TopBarControl {
            get { return null; }
        }

        protected override string PageDisplayName {
            get { return App.GetString("DejaCalendar"); }
        }

        protected override Uri EditPageUri {
            get { return EventEditPage.NAVIGATE_URI; }
        }

        protected override string IDField {
            get { return Database.Events.Fields.ID; }
        }

        protected override string ModifiedField {
            get { return Database.Events.Fields.MODIFIED_HH; }
        }

        private Database.Record _RecordInternalEvent;
        /// <summary>
        /// The occurrence row from the internal events table, or null when there is no internal ID
        /// or nothing was found. Setting it re-runs OnDataContextChanged, so the times and all-day
        /// flag are taken from the new value.
        /// </summary>
        public Database.Record RecordInternalEvent {
            get { return _RecordInternalEvent; }
            set {
                _RecordInternalEvent = value;
                OnPropertyChanged("RecordInternalEvent");
                OnDataContextChanged();
            }
        }
        /// <summary>
        /// Returns null because the note is shown through NoteFieldControl2, the editable text
        /// block, rather than a plain TextBlock.
        /// </summary>
        protected override TextBlock NoteFieldControl {
            get { return null; }
        }
        protected override Controls.EditableTextBlock NoteFieldControl2 {
            get { return EditableTextBlockNote; }
        }
        protected override Controls.HtmlEditControls RichNoteFieldEditControl
        {
            get { return RichTextBoxEditControls; }
        }

        /// <summary>
        /// Builds "(date range) subject", which CreateActionHistory uses. The range is formatted
        /// from the start time alone, with end equal to start. Example: a blank subject and the
        /// range "Tomorrow" give "(Tomorrow) ", and an empty range leaves just the subject.
        /// </summary>
        public override string RecordDisplayName {
            get {
                string sSubject = GetFieldString(PARAMETER_SUBJECT);

                DateTime dtStart = QuaviRex.Database.BaseTable.ToDateTime(GetFieldLong(Database.Events.Fields.START_TIME_UTC));
                DateTime dtEnd = dtStart;
                bool bAllday = GetFieldLong(Database.Events.Fields.ALL_DAY) == 1;
                string sDateRange = DateTimeFormatter.GetRelativeDateRange(dtStart, dtEnd, bAllday);
                if (string.IsNullOrWhiteSpace(sSubject))
                    sSubject = "";
                if (!string.IsNullOrWhiteSpace(sDateRange)) {
                    sSubject = "(" + sDateRange + ") " + sSubject;
                }

                return sSubject;
            }
        }

        /// <summary>
        /// True unless App.UsePhoneLocalTime is set.
        /// </summary>
        public bool ShowTimeInEventTZ {
            get {
                if (App.UsePhoneLocalTime)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// True only in local-time mode when the event's stored zone ID differs from the current
        /// standard ID. A null zone also counts as different, because string.Equals returns false
        /// for null against a non-null ID.
        /// </summary>
        public bool ShowTimezoneOnPrimaryDateLine {
            get {
                if (App.UsePhoneLocalTime) {
                    string sEventTZ = GetField(Database.Events.Fields.EVENT_TIMEZONE) as string;
                    if (!string.Equals(sEventTZ, Helpers.TimeZoneHelper.CurrentTimezoneStandardID))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// False when no occurrence is loaded. Otherwise birthdays, anniversaries and holidays are
        /// unsupported, so LoadRecord skips the event fetch and LoadInternalRecord binds a table
        /// built from the occurrence.
        /// </summary>
        private bool IsEventRecordSupported
        {
            get
            {
                bool bSupported = false;
                if (RecordInternalEvent != null)
                {
                    QuaviRex.Database.BaseTable.RecordType eType = (QuaviRex.Database.BaseTable.RecordType)((long)RecordInternalEvent[QuaviRex.Database.InternalEvents.Fields.COL_RECORD_TYPE]);
                    bSupported = (eType != QuaviRex.Database.BaseTable.RecordType.Birthday
                        && eType != QuaviRex.Database.BaseTable.RecordType.Anniversary
                        && eType != QuaviRex.Database.BaseTable.RecordType.Holiday);
                }
                return bSupported;
            }
        }

        /// <summary>
        /// Sets the record type and the mini-view title, and watches the "calendar" table for
        /// changes.
        /// </summary>
        public EventViewPage() {
            InitializeComponent();

            MiniViewTitle = App.GetString("Calendar");
            PageRecordType = QuaviRex.Database.BaseTable.RecordType.Event;
            AddDBTableMonitor("calendar");
        }

        /// <summary>
        /// Fetches the event row on a worker task and applies it on TaskSchedulerUI. The page stays
        /// hidden while RecordTable is null, and it becomes visible once a differing row arrives or
        /// when no fetch is needed.
        /// </summary>
        protected override void LoadRecord() {
            if (App.DB == null || !App.DB.IsOpen)
                return;
            base.LoadRecord();

            DialogDelayBox delay = null;

            if (RecordTable == null)
                this.Visibility = System.Windows.Visibility.Hidden;


            // Fetch when the occurrence is a supported type or when there is no internal ID.
            // Example: internal ID 0 gives true. Internal ID 7 whose loaded occurrence is a
            // Holiday gives false. An ID above zero whose occurrence is not loaded yet also gives
            // false.
            bool bFetchEvent = IsEventRecordSupported || RecordInternalEventID <= 0;
            if(bFetchEvent) {
                Task.Run(() => {
                    return App.DB.Events.GetRecord(RecordID);
                }).ContinueWith((T) => {
                    try {
                        // Only a row that IsRecordSame reports as different replaces RecordTable
                        // and the DataContext, so reloading the same data does not rebind.
                        if (!IsRecordSame(T.Result)) {
                            RecordTable = T.Result;
                            this.DataContext = RecordsToItemsSource(RecordTable);
                            this.Visibility = System.Windows.Visibility.Visible;
                        }

                        if (RecordTable == null) {
                            Log.d(TAG, "LoadRecord() failed to find event");

                        }
                    }
                    finally {
                        // delay is assigned only after the task has started, so the continuation
                        // closes the box only if the captured variable holds one by then.
                        if (delay != null)
                            delay.Close();
                    }
                }, TaskSchedulerUI);
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }

            // The box is shown after the task starts. ShowDialog blocks here until the box is
            // closed, which the continuation above does once the fetch completes.
            if (bFetchEvent && !App.DB.Events.IsDecryptedForSingleRecord) {
                delay = new DialogDelayBox(App.GetString("OpeningEncryptedFile"), this.ParentWindow);
                delay.ShowDialog();
            }
        }

        /// <summary>
        /// Loads the occurrence by RecordInternalEventID and falls back to the first internal event
        /// of RecordID when that ID finds nothing. RecordInternalEvent is cleared first, so
        /// bindings do not keep the previous occurrence when both lookups fail.
        /// </summary>
        protected void LoadInternalRecord() {
            if (App.DB == null || !App.DB.IsOpen)
                return;

            if (RecordTable == null)
                this.Visibility = System.Windows.Visibility.Hidden;

            // With no internal ID, the occurrence is cleared and the event row is the only source.
            if (RecordInternalEventID <= 0) {
                RecordInternalEvent = null;
                return;
            }

            try {
                // CreateActionHistory returns null while this flag is set. It is reset on both the
                // success path and the exception path.
                IsLoadingInternalEvent = true;
                RecordInternalEvent = null;
                using (DataTable dtRecordInternalEvent = App.DB.InternalEvents.GetRecord(RecordInternalEventID)) {
                    if (dtRecordInternalEvent != null && dtRecordInternalEvent.Rows.Count > 0) {
                        DataRow theRow = dtRecordInternalEvent.Rows.Count > 0 ? dtRecordInternalEvent.Rows[0] : null;
                        if (theRow != null) {
                            RecordInternalEvent = BaseTable.ToRecord(theRow);
                        }
                    }
                }

                if (RecordInternalEvent == null) { // try again with a different approach
                    Log.d(TAG, "LoadInternalRecord() failed to find internal event, finding first one with this id");
                    // Replaces the stored internal ID with the first internal event found for this
                    // event. A result of 0 or less leaves RecordInternalEvent null.
                    RecordInternalEventID = App.DB.GetFirstInternalEventID(RecordID, true);
                    if (RecordInternalEventID > 0) {
                        using (DataTable dtRecordInternalEvent = App.DB.InternalEvents.GetRecord(RecordInternalEventID)) {
                            if (dtRecordInternalEvent != null && dtRecordInternalEvent.Rows.Count > 0) {
                                DataRow theRow = dtRecordInternalEvent.Rows.Count > 0 ? dtRecordInternalEvent.Rows[0] : null;
                                if (theRow != null) {
                                    RecordInternalEvent = BaseTable.ToRecord(theRow);
                                }
                            }
                        }
                    }
                }

                IsLoadingInternalEvent = false;

                // Runs for an unsupported occurrence or for none at all. When there is none,
                // CreateFakeTableForInternalEvent returns null and RecordTable is cleared.
                if (!IsEventRecordSupported) {
                    RecordTable = CreateFakeTableForInternalEvent();
                    this.DataContext = RecordsToItemsSource(RecordTable);
                }
            }
            catch (Exception err) {
                Log.e(TAG, "LoadInternalRecord()", err);
                IsLoadingInternalEvent = false;
            }
        }

        bool IsLoadingInternalEvent = false;
        /// <summary>
        /// Reads the internal ID from the parameters before the base class loads the rest.
        /// </summary>
        protected override void LoadParameters() {
            if (Parameters != null) {
                RecordInternalEventID = Parameters.GetLong(PARAMETER_INTERNALID);
            }
            base.LoadParameters();
        }

        /// <summary>
        /// The occurrence's times take precedence over the event row's, but only when the event
        /// record is valid or the occurrence is an unsupported type. AlarmText is re-raised each
        /// time because it depends on Allday and the DataContext.
        /// </summary>
        protected override void OnDataContextChanged() {
            base.OnDataContextChanged();

            if (RecordInternalEvent != null) { // internal record in preference
                if (IsRecordValid || !IsEventRecordSupported) {
                    StartTimeMilliseconds = RecordInternalEvent.GetLong(Database.InternalEvents.Fields.COL_START_TIME_UTC);
                    EndTimeMilliseconds = RecordInternalEvent.GetLong(Database.InternalEvents.Fields.COL_END_TIME_UTC);
                    Allday = RecordInternalEvent.GetLong(Database.InternalEvents.Fields.COL_ALL_DAY) == 1;
                }
            }
            OnPropertyChanged("AlarmText");
        }

        DateTime _StartTime = DateTime.MinValue;
        public DateTime StartTime {
            get { return _StartTime; }
            // Converts the value to local time on write and notifies the millisecond and
            // relative-text properties, which read this value.
            set {
                _StartTime = value.ToLocalTime();
                OnPropertyChanged("StartTimeMilliseconds");
                OnPropertyChanged("RelativeDateTime");
            }
        }

        DateTime _EndTime = DateTime.MinValue;
        public DateTime EndTime {
            get { return _EndTime; }
            set {
                _EndTime = value.ToLocalTime();
                OnPropertyChanged("EndTimeMilliseconds");
                OnPropertyChanged("RelativeDateTime");
            }
        }

        /// <summary>
        /// Converts between StartTime and a millisecond count through the BaseTable.ToDateTime
        /// overloads. OnDataContextChanged assigns the occurrence's start through this setter.
        /// </summary>
        public long StartTimeMilliseconds {
            get { return BaseTable.ToDateTime(StartTime, true); }
            set { StartTime = BaseTable.ToDateTime(value); }
        }

        public long EndTimeMilliseconds {
            get { return BaseTable.ToDateTime(EndTime, true); }
            set { EndTime = BaseTable.ToDateTime(value); }
        }

        bool _Allday = false;
        public bool Allday {
            get { return _Allday; }
            set {
                _Allday = value;
                OnPropertyChanged("Allday");
            }
        }

        private void ButtonCategory_Click(object sender, RoutedEventArgs e) {
            ChangeCategory(GetFieldString(20));
        }

        /// <summary>
        /// Stores the normalized list in MULTICATEGORY and its first entry in CATEGORY, and stamps
        /// MODIFIED_HH from DateTime.UtcNow. It then deletes this event's internal events before
        /// raising OnRecordChanged.
        /// </summary>
        protected override void UpdateCategory(string sCategoryList) {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[Database.Events.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
            values[Database.Events.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
            values[Database.Events.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);

            App.DB.Events.UpdateRecord(RecordID, values);
            App.DB.DeleteInternalEventByEventID(RecordID);
            OnRecordChanged(BaseTable.RecordType.Event, RecordID);
        }

        /// <summary>
        /// Short text for how soon the event starts, or null. Events today give hours, minutes,
        /// "Today" or "Now". Events one to six days ahead give a relative date. Earlier days and
        /// later dates give null.
        /// </summary>
        public string RelativeDateTime {
            get {
                if (this.DataContext == null)
                    return null;

                DateTime dtNow = DateTime.Now;
                DateTime dtStart = StartTime;
                DateTime dtStartDay = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, 0, 0, 0);
                string sTimeText = null;
                bool bAllday = GetFieldLong(5) == 1;
                int iNumDays = 0;
                var sTitle = GetFieldString(1);
                // Both sides are midnights, so this is a whole number of days. Example: an event
                // at midnight tomorrow gives 1, not today.
                iNumDays = (int)(dtStartDay - dtNow.Date).TotalDays;

                if (iNumDays == 0) {
                    if (bAllday) {
                        sTimeText = App.GetString("Today");
                    }
                    else {
                        // Minutes from now until the start, with fractions. Examples: 250 gives
                        // "4" hours by integer division, 90 gives "1.5" hours, and 42.7 gives 42
                        // minutes. Exactly 0 matches no branch and leaves null.
                        double dMinutes = (dtStart - dtNow).TotalMinutes;
                        if (dMinutes >= 3 * 60) {
                            sTimeText = App.GetString("TimeXHours", ((int)dMinutes / 60).ToString());
                        }
                        else if (dMinutes >= 60) {
                            sTimeText = App.GetString("TimeXHours", (dMinutes / 60).ToString("0.0"));
                        }
                        else if (dMinutes > 0) {
                            sTimeText = App.GetString("TimeXMinutes", ((int)dMinutes).ToString());
                        }
                        else if (dMinutes < 0) {
                            // If the event has already started, the text is "Now" only while its
                            // end time has not passed; otherwise there is no text.
                            if (EndTime >= dtNow) {
                                sTimeText = App.GetString("Now");
                            }
                        }
                    }
                }
                else if (iNumDays > 0 && iNumDays < 7) {
                    // Relative date for days 1 to 6 ahead. If it equals the medium date, the check
                    // below clears it.
                    sTimeText = DateTimeFormatter.GetRelativeDate(dtStart, false);
                }

                if (!string.IsNullOrWhiteSpace(sTimeText)) { // date is displayed at top, don't show it twice
                    if (sTimeText.Equals(DateTimeFormatter.MediumDate(dtStart), StringComparison.InvariantCultureIgnoreCase))
                        sTimeText = null;
                }

                return sTimeText;
            }
        }

        /// <summary>
        /// The reminder: minutes before a timed start, or the time of day of an all-day event's
        /// alarm (alarmMins counts back from midnight of its day); null when there is none.
        /// </summary>
        public string AlarmText {
            get {
                // ALARM_NOT_SET is passed as the default, so a missing alarm returns null.
                // Example: an all-day event with 120 gives today's midnight minus 120 minutes,
                // shown as the time 22:00.
                long lAlarmMins = GetFieldLong(Database.Events.Fields.ALARM_MINS, Database.Events.ALARM_NOT_SET);
                if (this.DataContext == null || lAlarmMins == Database.Events.ALARM_NOT_SET)
                    return null;
                return Allday
                    ? DateTimeFormatter.Time(DateTime.Today.AddMinutes(-lAlarmMins))
                    : DateTimeFormatter.Duration((int)lAlarmMins);
            }
        }

        protected override long GetRecordID2() {
            return RecordInternalEventID;
        }

        private void LinkContactViewControl_LinkClicked(object source, Controls.LinkContactViewControl.LinkClickedArgs e) {
            Pages.ContactPages.ContactViewPage.ShowAsDialog(ParentWindow, e.ID);
        }

        private void LinkContactViewControl_EmailContacts(object sender, EventArgs e) {
            var emails = GetEmailsFromContacts(GetFieldString(21), GetFieldString(22));
            SendEmailToLinkedContacts(emails);
        }

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e) {
            AddDateTimeStamp(Database.Events.Fields.NOTE, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        /// <summary>
        /// base.UpdateRecord runs first and sees values without the timestamp. MODIFIED_HH is added
        /// afterwards, then the row is written, this event's internal events are deleted and the
        /// change is raised.
        /// </summary>
        protected override void UpdateRecord(long lID, Dictionary<string, object> values) {
            base.UpdateRecord(lID, values);
            values[Database.Events.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Events.UpdateRecord(lID, values);
            App.DB.DeleteInternalEventByEventID(lID);
            OnRecordChanged(BaseTable.RecordType.Event, lID);
        }

        /// <summary>
        /// Builds a one-row table shaped like the Events table from the occurrence, so the page can
        /// bind it like an event row. Each column takes the type of the occurrence's value of the
        /// same name. Otherwise ALL_DAY, START_TIME_UTC, END_TIME_UTC and ID fall back to long, and
        /// the rest to string.
        /// </summary>
        protected DataTable CreateFakeTableForInternalEvent() {
            if (RecordInternalEvent == null)
                return null;

            DataTable dt = new DataTable("calendar");
            foreach (var sField in Database.Events.Fields.ALL_FIELDS) {
                Type type = typeof(string);
                if (RecordInternalEvent.ContainsColumn(sField)) {
                    type = RecordInternalEvent[sField].GetType();
                }
                else if (sField.Equals(Database.Events.Fields.ALL_DAY)
                    || sField.Equals(Database.Events.Fields.START_TIME_UTC)
                    || sField.Equals(Database.Events.Fields.END_TIME_UTC)
                    || sField.Equals(Database.Events.Fields.ID)
                    ) {
                    type = typeof(long);
                }

                dt.Columns.Add(sField, type);
            }

            DataRow dr = dt.Rows.Add();
            foreach (var sField in RecordInternalEvent.ColumnList) {
                if (dt.Columns.Contains(sField)) {
                    var obj = RecordInternalEvent[sField];
                    if (obj is long) {
                        dr[sField] = (long)obj;
                    }
                    else {
                        dr[sField] = obj;
                    }
                }
            }
            // Overwrites the time columns from the occurrence's own column names; END_TIME_UTC
            // also receives startUTC. The zone is the machine's local zone as a standard ID.
            dr[Database.Events.Fields.ALL_DAY] = (long)RecordInternalEvent["isAllDay"];
            dr[Database.Events.Fields.START_TIME_UTC] = (long)RecordInternalEvent["startUTC"];
            dr[Database.Events.Fields.END_TIME_UTC] = (long)RecordInternalEvent["startUTC"];
            dr[Database.Events.Fields.EVENT_TIMEZONE] = Helpers.TimeZoneHelper.WindowsIDToStandardID(TimeZoneInfo.Local.Id);
            dr[Database.Events.Fields.ID] = 0L; // set this to zero to stop editing
            return dt;

        }


        /// <summary>
        /// Without a parent, the window is shown modeless and activated. With a parent, it is modal
        /// and this call blocks until the window closes.
        /// </summary>
        public static void ShowWindow(long lEventID, long lInternalEventID, Window parentWindow, PageParameters parametersExtra = null) {
            Dialogs.DialogWindow window = CreateWindow(lEventID, lInternalEventID, parentWindow, parametersExtra);
            if (window != null) {
                if (parentWindow == null) {
                    window.Show();
                    window.Activate();
                }
                else {
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The internal ID is added only when it is non-zero. The page is marked as floating and as
        /// a dialog, and any extra parameters are merged in last.
        /// </summary>
        public static Dialogs.DialogWindow CreateWindow(long lEventID, long lInternalEventID, Window parentWindow, PageParameters parametersExtra = null) {
            PageParameters parameters = new PageParameters();
            parameters.Add(PARAMETER_ID, lEventID);
            if (lInternalEventID != 0)
                parameters.Add(PARAMETER_INTERNALID, lInternalEventID);
            parameters.Add(PARAMETER_FLOATING, 1L);
            parameters.Add(PARAMETER_IS_DIALOG, 1L);
            if (parametersExtra != null)
                parameters.Add(parametersExtra);

            bool bHasAlarmParam = false;
            bool bIsNotify = false;
            if (parametersExtra != null) {
                // An alarm ID or notify flag above zero puts the window in the taskbar. Only the
                // notify flag changes the title and the buttons.
                if (parametersExtra.GetLong(PARAMETER_ALARM_ID) > 0 || parametersExtra.GetLong(PARAMETER_NOTIFY) > 0) {
                    bHasAlarmParam = true;
                }
                bIsNotify = parametersExtra.GetLong(PARAMETER_NOTIFY) > 0;
            }

            var key = NAVIGATE_URI.ToString() + "_viewDialog";
            DialogWindow window = new DialogWindow(NAVIGATE_URI, App.GetString("DejaCalendar"), parameters, System.Windows.SizeToContent.Manual, DefaultSize, key);
            if (parentWindow != null) {
                window.Owner = parentWindow;
            }
            window.CenterWindowIfNearEdge = true;
            window.TitleBarMiniMode = false;
            window.ShowTitleBar = true;
            window.HideTitleBarOnDeactivate = false;
            if (bHasAlarmParam) {
                window.ShowInTaskbar = true;
            }

            if (bIsNotify)
                window.Title = window.Title + " " + App.GetString("Notification");

            // Notifications get OK/Cancel. Otherwise a due alarm for this event and occurrence
            // adds dismiss and snooze, and all other cases get the plain show mode.
            if (bIsNotify) {
                window.BottomBar = DialogWindow.BottomBarMode.OKCancel;
            }
            else if (App.CurrentApp != null && App.CurrentApp.AlarmManager.IsAlarmDue(lEventID, lInternalEventID, QuaviRex.Database.BaseTable.RecordType.Event)) {
                window.OKEditMode = DialogWindow.OKEditModeOption.ShowWithDismissSnooze;
            }
            else {
                window.OKEditMode = QuaviRex.Dialogs.DialogWindow.OKEditModeOption.Show;
            }
            // Edit opens EventEditPage for the same event and occurrence, parented to the original
            // parent window.
            window.EditClicked += (sender, e) => EventEditPage.Show(parentWindow, lEventID, lInternalEventID);
            return window;
        }

        /// <summary>
        /// True when any window in Application.Current.Windows is a DialogWindow hosting an
        /// EventViewPage whose PARAMETER_ID equals lID. Only the event ID is compared, so any
        /// occurrence of the event matches.
        /// </summary>
        public static bool IsWindowVisible(long lID) {
            if (Application.Current.Windows == null)
                return false;

            bool bFound = false;
            foreach (var w in Application.Current.Windows) {
                if (w is Dialogs.DialogWindow) {
                    Dialogs.DialogWindow dialogWindow = ((Dialogs.DialogWindow)w);
                    if (dialogWindow.PageDialog is EventViewPage) {
                        BaseViewPage page = (dialogWindow.PageDialog as EventViewPage);
                        if (page.Parameters != null) {
                            if(page.Parameters.GetLong(PARAMETER_ID, 0) == lID) {
                                bFound = true;
                            }
                        }
                    }
                }
            }

            return bFound;
        }

        /// <summary>
        /// Records acceptance or decline for the current user, stamps MODIFIED_HH, writes the row
        /// and raises the change. The internal events are deleted and then recreated up to a year
        /// from now, so they are built after the update.
        /// </summary>
        protected override void ClearNotify(bool bResult) {
            base.ClearNotify(bResult);

            Log.d(TAG, "ClearNotify()");

            Dictionary<string, object> values = null;
            values = App.DB.Events.GetClearNotifyValues(RecordID, App.CurrentUserID, bResult ? BaseTable.ClearNotifyType.Accepted : BaseTable.ClearNotifyType.Declined, Prefs.App.MultiUserMultipleOwners);
            values[Database.Events.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.Now, true);

            App.DB.Events.UpdateRecord(RecordID, values);
            App.DB.DeleteInternalEventByEventID(RecordID);
            OnRecordChanged(BaseTable.RecordType.Event, RecordID);
            App.DB.CreateInternalEvent(RecordID, DateTime.MinValue, DateTime.Now.AddDays(365));
        }

        /// <summary>
        /// Refreshes only when the Events table reports changes within the last minute.
        /// </summary>
        protected override void CurrentApp_PingCompleted(object sender, EventArgs e) {
            base.CurrentApp_PingCompleted(sender, e);

            if (App.DB.Events.CountChanges(DateTime.Now.AddMinutes(-1)) > 0) {
                Log.d(TAG, "Refreshing due to ping");
                Refresh();
            }
        }

        protected void ButtonChat_Click(object sender, RoutedEventArgs e) {
            this.StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
        }

        public override void Refresh() {
            base.Refresh();
            LoadInternalRecord();
        }


        /// <summary>
        /// Re-raises the two time-zone properties, which read EVENT_TIMEZONE from the loaded
        /// record.
        /// </summary>
        protected override void OnRecordLoaded() {
            base.OnRecordLoaded();

            OnPropertyChanged("ShowTimeInEventTZ");
            OnPropertyChanged("ShowTimezoneOnPrimaryDateLine");
        }

        /// <summary>
        /// Makes no entry while an occurrence is loading. Otherwise it makes a view-record entry
        /// with the display name and both IDs.
        /// </summary>
        public override Helpers.ActionHistory CreateActionHistory() {
            if (IsLoadingInternalEvent)
                return null;
            else
                return Helpers.ActionHistory.CreateViewRecord(PageRecordType, RecordDisplayName, RecordID, RecordInternalEventID);
        }

        /// <summary>
        /// A new internal ID reloads the occurrence.
        /// </summary>
        protected override void OnRecordInternalEventIDChanged() {
            base.OnRecordInternalEventIDChanged();
            LoadInternalRecord();
        }
    }
}
