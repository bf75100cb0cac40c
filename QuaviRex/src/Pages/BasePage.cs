using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages
{
    /// <summary>
    /// Base of every screen: page parameters, the top bar, database change monitoring, zoom,
    /// floating window state, filters shared by the record pages and the action history.
    /// </summary>
    /// <remarks>Not abstract: XAML pages name their BasePage root (x:Name), which needs a creatable type.</remarks>
    public partial class BasePage : Page, INotifyPropertyChanged
    {
        private const string TAG = "BasePage";

        #region Parameter names
        // Keys of PageParameters; the ones that name a record field hold that field's column name.
        public const string PARAMETER_ID = "id";
        public const string PARAMETER_INTERNALID = "internalid";
        public const string PARAMETER_PARENTID = "parentId";
        public const string PARAMETER_USER_ID = "userID";
        public const string PARAMETER_MULTIUSER_ID = "multiUserID";
        public const string PARAMETER_NOTIFY = "notify";
        public const string PARAMETER_SUBJECT = "subject";
        public const string PARAMETER_NOTE = "note";
        public const string PARAMETER_NAME = "name";
        public const string PARAMETER_DATE = "date";
        public const string PARAMETER_DURATION = "duration";
        public const string PARAMETER_CATEGORIES = "categories";
        public const string PARAMETER_RECORD_TYPE = "recordType";
        public const string PARAMETER_CONTACT_IDS = "contactIds";
        public const string PARAMETER_LINKED_CONTACT_ID = "linkedContactID";
        public const string PARAMETER_LINKED_CONTACT_IDS = "linkedContactIDs";
        public const string PARAMETER_LINKED_CONTACT_NAMES = "linkedContactNames";
        public const string PARAMETER_HISTORYTYPE = "historyType";
        public const string PARAMETER_HISTORYRESULT = "historyResult";
        public const string PARAMETER_IS_CALL = "isCall";
        public const string PARAMETER_IS_DIALOG = "isDialog";
        public const string PARAMETER_IS_REPORT = "isReport";
        public const string PARAMETER_IS_TEMPLATE = "isTemplate";
        public const string PARAMETER_REPORT_SCALE = "reportScale";
        public const string PARAMETER_FLOATING = "floating";
        public const string PARAMETER_PICKER = "picker";
        public const string PARAMETER_PICKER_MULTIPLE = "pickerMultiple";
        public const string PARAMETER_SELECTED_IDS = "selectedIDs";
        public const string PARAMETER_AMBIGUOUS_IDS = "ambiguousIDs";
        public const string PARAMETER_MINI_MODE = "miniMode";
        public const string PARAMETER_NO_VIEW_RECORD = "noViewRecord";
        public const string PARAMETER_NO_LIST_WIDTH_MIN = "noListWidthMin";
        public const string PARAMETER_DASHBOARD = "dashboard";
        public const string PARAMETER_REFRESH = "refresh";
        public const string PARAMETER_ALARM_ID = "alarmID";
        public const string PARAMETER_ALLDAY = "allDay";
        public const string PARAMETER_STARTTIME = "startTime";
        public const string PARAMETER_ENDTIME = "endTime";
        public const string PARAMETER_DUETIME = "dueTime";
        public const string PARAMETER_DAYS_SHOWN = "daysShown";
        public const string PARAMETER_DISABLE_SCROLL = "disableScroll";
        public const string PARAMETER_EVENTLIST_ON_WEEKGRIDVIEW = "eventListOnWeekGridView";
        public const string PARAMETER_CREATE_COPY = "createCopy";
        public const string PARAMETER_CREATE_COPY_TYPE = "createCopyType";
        public const string PARAMETER_DATA_STRING = "dataString";
        public const string PARAMETER_PRIVATE_AUTO = "privateAuto";
        public const string PARAMETER_OPEN_TO_NOTE = "openToNote";
        public const string PARAMETER_OUTGOING_FOCUS_DATE = "outgoingFocusDate";
        public const string PARAMETER_GRID_LIST_SWAP_ON_SIZECHANGE = "gridListSwapOnSizeChange";
        public const string PARAMETER_GRID_LIST_SWAP_SIZE = "gridListSwapSize";
        public const string PARAMETER_GROUPS_ONLY = "groupsOnly";
        public const string PARAMETER_SHOW_SEARCH = "showSearch";
        public const string PARAMETER_SHOW_SELECT_ALL = "showSelectAll";
        public const string PARAMETER_SHOW_SELECT_NONE = "showSelectNone";
        public const string PARAMETER_SHOW_SIDE_PANE = "showSidePane";
        public const string PARAMETER_SHOW_TOP_BAR = "showTopBar";
        #endregion

        /// <summary>
        /// Most records a search returns.
        /// </summary>
        public const int SEARCH_LIMIT = Constants.DB.SEARCH_LIMIT_DEFAULT;

        /// <summary>
        /// Hands the id of a picked record to the caller of a picker.
        /// </summary>
        public class RecordIDArgs
        {
            public long ID;

            public RecordIDArgs(long lID)
            {
                ID = lID;
            }
        }

        public delegate void RecordIDHandler(object source, RecordIDArgs e);

        /// <summary>
        /// Font size resources that follow the zoom in font-size zoom mode.
        /// </summary>
        public static readonly string[] ZoomFontNames = new string[] { "TopBarComboItemFontSizeTop", "TopBarComboItemFontSizeBottom" };

        /// <summary>
        /// Zero sides mean "size to content" for the dialog that shows the page.
        /// </summary>
        public static Size DefaultSize { get { return new Size(0, 0); } }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnReportReady;

        private PageParameters _Parameters = new PageParameters();
        private bool _IsPageLoaded;
        private bool _ParametersLoaded;
        private readonly HashSet<string> _DBTableMonitors = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly List<string> _DBTablesChanged = new List<string>();
        private DispatcherTimer _DBMonitorTimer;
        private bool _SkipNextRefresh;
        private TopBarControl _TopBarControlHooked;
        private Window _ParentWindowHooked;
        private long _ZoomScale = 100;
        protected string _UserFilterIds;
        private List<string> _CategoryFilterList = new List<string>();

        public BasePage()
        {
            // Continuations that touch the page run on the thread that made it (the UI thread).
            this.TaskSchedulerUI = System.Threading.SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            this.Loaded += BasePage_Loaded;
            this.Unloaded += BasePage_Unloaded;
        }

        #region Abstract and virtual members
        protected virtual Uri SelfUri { get { return null; } }
        protected virtual string PageDisplayName { get { return GetType().Name; } }

        /// <summary>
        /// The top bar shown by the page: the full one in the main window, the partial one when the
        /// page runs in a dialog, floating window or picker.
        /// </summary>
        protected virtual TopBarControl TopBarControl
        {
            get
            {
                if (IsFloating || IsDialog || IsPicker || IsOptionManager)
                    return TopBarControlPartial ?? TopBarControlFull;
                return TopBarControlFull ?? TopBarControlPartial;
            }
        }
        protected virtual TopBarControl TopBarControlFull { get { return null; } }
        protected virtual TopBarControl TopBarControlPartial { get { return null; } }

        public virtual double OpacityPage
        {
            get
            {
                GeneralPrefs.ThemeOption theme = Prefs.General.Theme;
                return (theme == GeneralPrefs.ThemeOption.LightBackgroundTransparent || theme == GeneralPrefs.ThemeOption.DarkBackgroundTransparent) ? 0.85 : 1.0;
            }
        }

        public virtual List<BasePage> ChildrenBasePages { get { return new List<BasePage>(); } }
        protected virtual List<BasePage> ListZoomMiniPageChildren { get { return new List<BasePage>(); } }
        protected virtual bool IsMouseOverPerChildPage { get { return false; } }
        protected virtual BasePage MouseOverChildPage { get { return null; } }
        protected virtual bool UseParentZoom { get { return false; } }

        public virtual PageParameters OutgoingParameters { get { return new PageParameters(); } }

        protected virtual DialogReportOptions.DialogReportOptionsParameters ReportDialogParameters
        {
            get { return new DialogReportOptions.DialogReportOptionsParameters() { RecordType = PageRecordType }; }
        }

        /// <summary>
        /// The records a report file prints for the options picked; none by default.
        /// </summary>
        public virtual System.Data.DataTable LoadRecordsForReport(DialogReportOptions.DialogReportOptionsResult options)
        {
            return null;
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnUnloaded()
        {
        }

        /// <summary>
        /// Reads the page's flags from Parameters; pages override it to read their own keys.
        /// </summary>
        protected virtual void LoadParameters()
        {
            PageParameters p = Parameters;
            IsDialog = p.GetBool(PARAMETER_IS_DIALOG, IsDialog);
            IsFloating = p.GetBool(PARAMETER_FLOATING, IsFloating);
            IsPicker = p.GetBool(PARAMETER_PICKER, IsPicker) || p.GetBool(PARAMETER_PICKER_MULTIPLE, false);
            IsReport = p.GetBool(PARAMETER_IS_REPORT, IsReport);
            if (p.Contains(PARAMETER_REPORT_SCALE))
                ReportScale = p.GetLong(PARAMETER_REPORT_SCALE, ReportScale);
            if (p.Contains(PARAMETER_SHOW_TOP_BAR))
                TopBarControlVisibility = p.GetBool(PARAMETER_SHOW_TOP_BAR, true) ? Visibility.Visible : Visibility.Collapsed;
            if (p.Contains("floatingID"))
            {
                Guid id;
                if (Guid.TryParse(p.GetString("floatingID", null), out id))
                    FloatingID = id;
            }
        }

        protected virtual void OnParametersChanged()
        {
        }

        /// <summary>
        /// Called once the monitored tables changed; pages reload what they show.
        /// </summary>
        protected virtual void MonitorForDBCallback(List<string> listTables)
        {
        }

        protected virtual void OnSyncEnd()
        {
        }

        public virtual void UpdateTransformLayout()
        {
            UpdateZoomFontSize();
            if (Prefs.App.ZoomMode == AppPrefs.ZoomModeOption.Percent)
            {
                double dScale = ZoomScale / 100.0;
                this.LayoutTransform = dScale == 1.0 ? Transform.Identity : new ScaleTransform(dScale, dScale);
            }
            else
            {
                this.LayoutTransform = Transform.Identity;
            }
            foreach (BasePage page in ListZoomMiniPageChildren)
            {
                if (page != null && page != this)
                    page.UpdateTransformLayout();
            }
        }

        /// <summary>
        /// In font-size zoom mode each zoom font resource is scaled for this page only.
        /// </summary>
        protected virtual void UpdateZoomFontSize()
        {
            if (Prefs.App.ZoomMode != AppPrefs.ZoomModeOption.FontSize)
                return;
            long lZoom = ZoomScale;
            foreach (string sResource in ZoomFontNames)
            {
                object o = App.CurrentApp?.TryFindResource(sResource);
                if (o is double)
                    this.Resources[sResource] = (lZoom * (double)o) / 100.0;
            }
        }

        protected virtual void AddTopBarOptions(TopBarHelper topBarHelper)
        {
            if (IsFloating && !IsPicker && !IsOptionManager)
                return;
            if (!IsDialog && !IsPicker && !IsOptionManager && SelfUri != null)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_FLOAT);
        }

        /// <summary>
        /// Handles the options every page shares; pages handle their own and call the base.
        /// </summary>
        protected virtual void OnTopBarOption(TopBarOption item)
        {
            if (item == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_FLOAT:
                    OnFloat();
                    break;
                case TopBarHelper.TOPBAR_ID_REPORT:
                    OnReport();
                    break;
                case TopBarHelper.TOPBAR_ID_RESTORE_DELETED:
                    OnRestoreDeleted();
                    break;
                case TopBarHelper.TOPBAR_ID_USER_FILTER:
                    string sSelected;
                    if (UserPages.UserListPage.ShowPickerDialog(ParentWindow, UserFilterIds, out sSelected, true))
                        UserFilterIds = sSelected;
                    break;
                case TopBarHelper.TOPBAR_ID_BACK:
                    GoBackActionHistory();
                    break;
                case TopBarHelper.TOPBAR_ID_SHOW_PRIVATE:
                    App.CurrentApp.ShowPrivate(App.CurrentApp.HidePrivateActive || App.CurrentApp.MaskPrivateActive, ParentWindow);
                    if (TopBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_PRIVATE) is TopBarToggleButtonOption privateOption)
                        privateOption.IsChecked = !App.CurrentApp.HidePrivateActive && !App.CurrentApp.MaskPrivateActive;
                    DBMonitorRefreshNextImmediately = true;
                    MonitorForDBCallback(new List<string>(_DBTableMonitors));
                    break;
                case TopBarHelper.TOPBAR_ID_HIDE_TITLEBAR:
                    if (ParentWindow is SourceChord.FluentWPF.AcrylicWindow acrylic)
                        acrylic.ShowTitleBar = !acrylic.ShowTitleBar;
                    break;
                case TopBarHelper.TOPBAR_ID_TIMEZONE_SHIFT:
                    // "Yes" (shift) is stored as UsePhoneLocalTimeOption.No, see the settings page.
                    Prefs.General.UsePhoneLocalTime = Prefs.General.UsePhoneLocalTime == GeneralPrefs.UsePhoneLocalTimeOption.No
                        ? GeneralPrefs.UsePhoneLocalTimeOption.Yes : GeneralPrefs.UsePhoneLocalTimeOption.No;
                    UpdateTimeZoneShiftMenuOption(null);
                    DBMonitorRefreshNextImmediately = true;
                    MonitorForDBCallback(new List<string>(_DBTableMonitors));
                    break;
                case TopBarHelper.TOPBAR_ID_SETTINGS:
                    App.CurrentApp.ShowMainWindow(App.AppWindow.Settings, 0L);
                    break;
            }
        }

        protected virtual void OnTopBarOptionChanged(TopBarComboOption item)
        {
        }

        protected virtual void OnUserFilterIdsChanged()
        {
        }

        protected virtual void OnRestoreDeleted(DateTime dtRestoreSince, long lUserID, bool bIncludeUnassigned)
        {
        }

        /// <summary>
        /// Asks how far back (and whose) deleted records to bring back, then restores them.
        /// </summary>
        protected virtual void OnRestoreDeleted()
        {
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            DialogRestoreDeletes dlg = new DialogRestoreDeletes();
            if (ParentWindow != null)
                dlg.Owner = ParentWindow;
            if (App.CurrentUserID > 0)
                dlg.ShowUsers = true;
            dlg.ShowRecordType = false;
            dlg.OwnerID = App.CurrentUserID;
            dlg.RecordTypeValue = PageRecordType;
            dlg.ShowDialog();
            if (dlg.Result)
                OnRestoreDeleted(dlg.DateSelected, dlg.OwnerID, dlg.IncludeUnassigned);
        }

        /// <summary>
        /// Opens the report options for this page and prints what the user picks.
        /// </summary>
        protected virtual void OnReport()
        {
            DialogReportOptions.DialogReportOptionsParameters parameters = ReportDialogParameters;
            if (parameters == null)
                return;
            parameters.Owner = ParentWindow;
            DialogReportOptions.DialogReportOptionsResult result = DialogReportOptions.ShowDialog(parameters);
            if (result == null || !result.Result)
                return;
            ReportHelper.Show(new ReportHelper.ReportParameters(result, ParentWindow, PageRecordType) { Records = LoadRecordsForReport(result) });
        }

        /// <summary>
        /// Points the page's converter resources at the current preferences.
        /// </summary>
        protected virtual void UpdateConverters()
        {
        }

        protected virtual void OnLanguageChanged()
        {
            OnPropertyChanged(null);
        }

        protected virtual void OnLanguagePrefChanged()
        {
            OnLanguageChanged();
        }

        protected virtual bool IsActionHistoryUsable(ActionHistory actionHistory)
        {
            return actionHistory != null;
        }

        /// <summary>
        /// Opens the record of a history entry; returns true when handled.
        /// </summary>
        protected virtual bool GoActionHistory(ActionHistory actionHistory)
        {
            return false;
        }

        /// <summary>
        /// Logs a deleted record and lets sync pick the change up.
        /// </summary>
        protected virtual void OnRecordDeleted(BaseTable.RecordType recordType, long lID)
        {
            ChangeLog.Delete(recordType, lID);
            SyncHelper.RecordChanged(recordType);
            SendRecordChangedToAddin(recordType);
        }

        protected void OnRecordDeleted(BaseTable.RecordType recordType, long lID, string sRecordDisplay)
        {
            ChangeLog.Delete(recordType, lID, sRecordDisplay);
            SyncHelper.RecordChanged(recordType);
            SendRecordChangedToAddin(recordType);
        }

        protected void OnRecordAdded(BaseTable.RecordType recordType, long lID)
        {
            ChangeLog.Add(recordType, lID);
            SyncHelper.RecordChanged(recordType);
            SendRecordChangedToAddin(recordType);
        }

        protected void OnRecordChanged(BaseTable.RecordType recordType, long lID)
        {
            ChangeLog.Update(recordType, lID);
            SyncHelper.RecordChanged(recordType);
            SendRecordChangedToAddin(recordType);
        }

        /// <summary>
        /// Tells the mail add-in which kind of record changed, so it refreshes its pane; not when
        /// this program runs inside the add-in. Sent off the UI thread, as the pipe may wait to
        /// connect.
        /// </summary>
        private static void SendRecordChangedToAddin(BaseTable.RecordType recordType)
        {
            if (App.IsLibrary || App.CurrentApp == null)
                return;
            App app = App.CurrentApp;
            Task.Run(() => app.SendMessageToOutlookAddin(App.DJOWMessage.RecordChanged, ((int)recordType).ToString()));
        }

        protected virtual List<long> GetSelectedRecords()
        {
            return new List<long>();
        }

        protected virtual List<long> GetOwnerIdsForRecord(long lRecordID)
        {
            return new List<long>();
        }

        /// <summary>
        /// Stores the owners of a record (the first is its main owner).
        /// </summary>
        protected virtual void SetOwnersForRecord(long lID, List<long> listOwnerIds)
        {
        }

        /// <summary>
        /// Lets the user pick the owners of the selected records: owners all of them share start
        /// picked, owners only some have start "some". Each record keeps its own "some" owners that
        /// stay so; a record left without owners is unassigned.
        /// </summary>
        protected void OnSetOwners()
        {
            List<long> listIds = GetSelectedRecords();
            if (listIds == null || listIds.Count == 0)
                return;
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), DialogPrompt.PromptType.OK);
                return;
            }
            Dictionary<long, List<long>> owners = new Dictionary<long, List<long>>();
            foreach (long lID in listIds)
                owners[lID] = GetOwnerIdsForRecord(lID) ?? new List<long>();
            List<long> listAll = owners.Values.SelectMany(l => l).Distinct().ToList();
            List<long> listCommon = listAll.Where(u => owners.Values.All(l => l.Contains(u))).ToList();
            List<long> listSome = listAll.Except(listCommon).ToList();
            string sSelected, sAmbiguous;
            if (!UserPages.UserListPage.ShowPickerDialog(ParentWindow, string.Join(";", listCommon), out sSelected, true, string.Join(";", listSome), out sAmbiguous))
                return;
            List<long> listSelected = BaseTable.ToList<long>(sSelected) ?? new List<long>();
            List<long> listAmbiguous = BaseTable.ToList<long>(sAmbiguous) ?? new List<long>();
            foreach (long lID in listIds)
            {
                List<long> listNew = new List<long>(listSelected);
                listNew.AddRange(listAmbiguous.Where(u => owners[lID].Contains(u) && !listNew.Contains(u)));
                if (listNew.Count == 0)
                    listNew.Add(Constants.UNASSIGNED_ID);
                SetOwnersForRecord(lID, listNew);
            }
        }

        protected virtual void Window_ShowTitlebarChanged(object source, SourceChord.FluentWPF.AcrylicWindow.ShowTitlebarChangedChangedArgs e)
        {
        }
        #endregion

        #region State
        public global::QuaviRex.Prefs.Prefs Prefs { get { return App.Prefs; } }

        public Window ParentWindow { get { return Window.GetWindow(this); } }

        public PageParameters Parameters
        {
            get { return _Parameters; }
            set
            {
                _Parameters = value ?? new PageParameters();
                if (_IsPageLoaded)
                {
                    LoadParameters();
                    _ParametersLoaded = true;
                }
                OnParametersChanged();
            }
        }

        /// <summary>
        /// The address the page was loaded from (its query names options, e.g. "?tracking=1").
        /// </summary>
        public Uri LoadedUri
        {
            get { return _LoadedUri; }
            set
            {
                if (Equals(_LoadedUri, value))
                    return;
                _LoadedUri = value;
                OnLoadedUriChanged();
            }
        }
        private Uri _LoadedUri;

        protected virtual void OnLoadedUriChanged()
        {
        }
        public Guid FloatingID { get; set; } = Guid.Empty;
        public Size ExtraSizeForCenter { get; set; } = new Size(0, 0);
        public BaseTable.RecordType PageRecordType { get; set; }
        public bool IsFloating { get; set; }
        public bool IsPicker { get; set; }
        public bool IsDialog { get; set; }
        public bool IsOptionManager { get; set; }
        public bool IsReport { get; set; }
        public bool IsReportReady { get; set; }
        public long ReportScale { get; set; } = 100;
        public bool IsFloatingPersistenceAllowed { get; set; }

        /// <summary>
        /// A floating page opened to add or edit one record, which closes when that is done.
        /// </summary>
        public bool IsCloseOnAddEdit { get { return Parameters.GetBool("closeOnAddEdit", false); } }
        public bool LoadingFromCache { get; set; }
        public int CacheRefreshTimeMS { get; set; } = 1000;
        public bool DBMonitorRefreshNextImmediately { get; set; }
        public bool DBMonitorRefreshNextImmediatelyChildren
        {
            set
            {
                foreach (BasePage page in ChildrenBasePages.Concat(ListZoomMiniPageChildren))
                {
                    if (page != null)
                        page.DBMonitorRefreshNextImmediately = value;
                }
            }
        }
        public string MiniViewTitle { get; set; }
        public BasePage ParentBasePage { get; set; }
        public TaskScheduler TaskSchedulerUI { get; private set; }
        public List<Task> RunningTasks { get; } = new List<Task>();
        protected TopBarHelper TopBarHelper { get; private set; }

        private Visibility _TopBarControlVisibility = Visibility.Visible;
        public Visibility TopBarControlVisibility
        {
            get { return _TopBarControlVisibility; }
            set
            {
                _TopBarControlVisibility = value;
                if (TopBarControl != null)
                    TopBarControl.Visibility = value;
                OnPropertyChanged("TopBarControlVisibility");
            }
        }

        public bool IsUserReadOnly { get { return App.IsUserReadOnly; } }
        public bool IsUserMaster { get { return App.IsUserMaster; } }

        /// <summary>
        /// The program's main window (also when this page runs in a dialog).
        /// </summary>
        public Window MainWindow { get { return App.CurrentApp?.MainWindow; } }

        protected static Window GetWindow(DependencyObject d)
        {
            return Window.GetWindow(d);
        }
        public bool IsUserLimited { get { return App.IsUserLimited; } }

        public long ZoomScale
        {
            get
            {
                if (UseParentZoom && ParentBasePage != null)
                    return ParentBasePage.ZoomScale;
                if (IsReport)
                    return ReportScale;
                long lZoom = Prefs.App.GetZoomScale(GetZoomPrefName());
                _ZoomScale = lZoom > 0 ? lZoom : 100;
                return _ZoomScale;
            }
        }

        /// <summary>
        /// Owners the page shows, as a ";"-list of user ids; blank means all users.
        /// </summary>
        public string UserFilterIds
        {
            get { return _UserFilterIds; }
            set
            {
                if (_UserFilterIds == value)
                    return;
                _UserFilterIds = value;
                OnPropertyChanged("UserFilterIds");
                OnUserFilterIdsChanged();
            }
        }

        public List<string> CategoryFilterList
        {
            get { return _CategoryFilterList; }
            set
            {
                _CategoryFilterList = value ?? new List<string>();
                OnPropertyChanged("CategoryFilterList");
                OnCategoryFilterListChanged();
            }
        }

        protected virtual void OnCategoryFilterListChanged()
        {
        }
        #endregion

        #region Loading
        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            bool bFirst = !_IsPageLoaded;
            _IsPageLoaded = true;
            if (TaskSchedulerUI == TaskScheduler.Default && System.Threading.SynchronizationContext.Current != null)
                TaskSchedulerUI = TaskScheduler.FromCurrentSynchronizationContext();
            if (bFirst || !_ParametersLoaded)
            {
                LoadParameters();
                _ParametersLoaded = true;
            }

            HookParentWindow(true);
            if (App.DB != null)
            {
                App.DB.RecordChanged -= DB_RecordChanged;
                App.DB.RecordChanged += DB_RecordChanged;
            }
            if (Prefs != null)
            {
                Prefs.General.OnPreferenceChanged -= BasePage_GeneralPreferenceChanged;
                Prefs.General.OnPreferenceChanged += BasePage_GeneralPreferenceChanged;
            }
            if (App.CurrentApp != null)
            {
                App.CurrentApp.SyncCompleted -= CurrentApp_SyncCompleted;
                App.CurrentApp.SyncCompleted += CurrentApp_SyncCompleted;
            }

            UpdateTransformLayout();
            OnLoaded();
            BuildTopBar();
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            SaveFloatingWindowInfo();
            if (App.DB != null)
                App.DB.RecordChanged -= DB_RecordChanged;
            if (Prefs != null)
                Prefs.General.OnPreferenceChanged -= BasePage_GeneralPreferenceChanged;
            if (App.CurrentApp != null)
                App.CurrentApp.SyncCompleted -= CurrentApp_SyncCompleted;
            HookParentWindow(false);
            UnhookTopBar();
            _DBMonitorTimer?.Stop();
            OnUnloaded();
        }

        private void HookParentWindow(bool bHook)
        {
            if (_ParentWindowHooked is INotifyPropertyChanged oldNotify)
                oldNotify.PropertyChanged -= ParentWindow_PropertyChanged;
            if (_ParentWindowHooked is SourceChord.FluentWPF.AcrylicWindow oldAcrylic)
                oldAcrylic.ShowTitlebarChanged -= Window_ShowTitlebarChanged;
            _ParentWindowHooked = null;
            if (!bHook || ParentWindow == null)
                return;
            _ParentWindowHooked = ParentWindow;
            if (_ParentWindowHooked is INotifyPropertyChanged notify)
                notify.PropertyChanged += ParentWindow_PropertyChanged;
            if (_ParentWindowHooked is SourceChord.FluentWPF.AcrylicWindow acrylic)
                acrylic.ShowTitlebarChanged += Window_ShowTitlebarChanged;
        }

        /// <summary>
        /// Zoom keys of the window reach the page under the mouse (or this page) as property
        /// change names.
        /// </summary>
        private void ParentWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == null || !e.PropertyName.StartsWith("Zoom-"))
                return;
            BasePage target = (IsMouseOverPerChildPage ? MouseOverChildPage : null) ?? this;
            if (target != this)
                return; // the child page gets the same notification itself
            if (e.PropertyName == "Zoom-Increase")
                ChangeZoom(true);
            else if (e.PropertyName == "Zoom-Decrease")
                ChangeZoom(false);
            else if (e.PropertyName == "Zoom-Reset")
                ResetZoom();
        }

        /// <summary>
        /// Zooms the page in or out by 10 percent (50 to 300) and keeps it as the page's zoom
        /// preference.
        /// </summary>
        public void ChangeZoom(bool bIncrease)
        {
            string sPref = GetZoomPrefName();
            long lZoom = Prefs.App.GetZoomScale(sPref);
            if (lZoom <= 0) lZoom = 100;
            lZoom = bIncrease ? Math.Min(300, lZoom + 10) : Math.Max(50, lZoom - 10);
            SetZoom(sPref, lZoom);
        }

        public void ResetZoom()
        {
            SetZoom(GetZoomPrefName(), 100);
        }

        private void SetZoom(string sPref, long lZoom)
        {
            Prefs.App.SetZoomScale(sPref, lZoom);
            UpdateTransformLayout();
            foreach (BasePage child in ChildrenBasePages)
            {
                if (child != null)
                    child.UpdateTransformLayout();
            }
            OnPropertyChanged("ZoomScale");
        }

        private void BasePage_GeneralPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // The language is stored as a code and a country.
            if (e.Name == GeneralPrefs.PreferenceNames.LanguageCode || e.Name == GeneralPrefs.PreferenceNames.LanguageCountry)
                Dispatcher.BeginInvoke(new Action(OnLanguagePrefChanged));
        }

        private void CurrentApp_SyncCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(OnSyncEnd));
        }

        /// <summary>
        /// Navigates again to the loaded page with the current parameters.
        /// </summary>
        public void Reload()
        {
            LoadParameters();
            _ParametersLoaded = true;
            DBMonitorRefreshNextImmediately = true;
            MonitorForDBCallback(new List<string>(_DBTableMonitors));
        }

        public void RefreshFrame()
        {
            if (NavigationService != null)
                NavigationService.Refresh();
        }

        /// <summary>
        /// Takes back the state the navigation bar kept over a refresh: kept parameters are
        /// merged into the page's own.
        /// </summary>
        public void LoadFrameState(object saveState)
        {
            if (saveState is PageParameters parameters)
                Parameters.Add(parameters, false);
        }

        /// <summary>
        /// Opens another screen in the main window, or in this page's frame when there is no main
        /// window.
        /// </summary>
        protected void ChangeCurrentPage(Uri uri, PageParameters parameters)
        {
            ChangeCurrentPage(uri, null, parameters);
        }

        protected void ChangeCurrentPage(Uri uri, Uri uriMatchAlternate, PageParameters parameters)
        {
            if (uri == null)
                return;
            if (App.CurrentApp.MainWindow is MainWindow mainWindow && mainWindow.NavigationBarControl != null)
            {
                mainWindow.NavigationBarControl.ContentFrame.Navigate(uri, parameters);
            }
            else if (NavigationService != null)
            {
                NavigationService.Navigate(uri, parameters);
            }
        }

        public void OnPropertyChanged(string sPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
        }

        protected void RaiseOnReportReady()
        {
            IsReportReady = true;
            OnReportReady?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Top bar
        private void BuildTopBar()
        {
            UnhookTopBar();
            TopBarHelper = new TopBarHelper(this);
            AddTopBarOptions(TopBarHelper);
            TopBarControl control = TopBarControl;
            if (TopBarControlFull != null && TopBarControlFull != control)
                TopBarControlFull.Visibility = Visibility.Collapsed;
            if (TopBarControlPartial != null && TopBarControlPartial != control)
                TopBarControlPartial.Visibility = Visibility.Collapsed;
            if (control == null)
                return;
            control.Visibility = TopBarControlVisibility;
            control.ItemsSource = TopBarHelper.Options;
            control.MenuItemsSource = TopBarHelper.MenuOptions;
            if (!string.IsNullOrEmpty(PageDisplayName) && string.IsNullOrEmpty(control.Title))
                control.Title = PageDisplayName;
            control.TopBarOptionClicked += TopBarControl_TopBarOptionClicked;
            control.TopBarComboOptionChanged += TopBarControl_TopBarComboOptionChanged;
            _TopBarControlHooked = control;
        }

        /// <summary>
        /// Rebuilds the top bar options, e.g. after a preference they show changed.
        /// </summary>
        protected void UpdateTopBarOptions()
        {
            if (_IsPageLoaded)
                BuildTopBar();
        }

        private void UnhookTopBar()
        {
            if (_TopBarControlHooked != null)
            {
                _TopBarControlHooked.TopBarOptionClicked -= TopBarControl_TopBarOptionClicked;
                _TopBarControlHooked.TopBarComboOptionChanged -= TopBarControl_TopBarComboOptionChanged;
                _TopBarControlHooked = null;
            }
        }

        private void TopBarControl_TopBarOptionClicked(TopBarOption item)
        {
            // A toggle moves to its next state before the action reads it.
            if (item is TopBarToggleButtonOption toggle)
                toggle.MoveToNextIndex();
            OnTopBarOption(item);
        }

        private void TopBarControl_TopBarComboOptionChanged(TopBarComboOption item)
        {
            OnTopBarOptionChanged(item);
        }

        /// <summary>
        /// Adds the show/hide private records toggle when the privacy settings allow it.
        /// </summary>
        protected void AddShowPrivateOption(TopBarHelper topBarHelper)
        {
            if (topBarHelper == null || string.IsNullOrEmpty(Prefs.Privacy.PrivatePassword))
                return;
            topBarHelper.Add(TopBarHelper.TOPBAR_ID_SHOW_PRIVATE);
            if (topBarHelper.GetOption(TopBarHelper.TOPBAR_ID_SHOW_PRIVATE) is TopBarToggleButtonOption option)
                option.IsChecked = !App.CurrentApp.HidePrivateActive && !App.CurrentApp.MaskPrivateActive;
        }

        /// <summary>
        /// Shows the time zone shift option only while the shift preference is set.
        /// </summary>
        public void UpdateTimeZoneShiftMenuOption(TopBarHelper topBarHelper)
        {
            TopBarHelper helper = topBarHelper ?? TopBarHelper;
            if (helper == null)
                return;
            GeneralPrefs.UsePhoneLocalTimeOption mode = Prefs.General.UsePhoneLocalTime;
            if (mode == GeneralPrefs.UsePhoneLocalTimeOption.Undecided)
            {
                helper.Remove(TopBarHelper.TOPBAR_ID_TIMEZONE_SHIFT);
            }
            else
            {
                helper.Add(TopBarHelper.TOPBAR_ID_TIMEZONE_SHIFT);
                if (helper.GetOption(TopBarHelper.TOPBAR_ID_TIMEZONE_SHIFT) is TopBarToggleButtonOption option)
                    option.SelectedValue = mode == GeneralPrefs.UsePhoneLocalTimeOption.No ? TopBarHelper.TOPBAR_TOGGLE_ID_YES : TopBarHelper.TOPBAR_TOGGLE_ID_NO;
            }
            if (topBarHelper == null && _TopBarControlHooked != null)
            {
                _TopBarControlHooked.ItemsSource = null;
                _TopBarControlHooked.ItemsSource = helper.Options;
            }
        }
        #endregion

        #region Database monitor
        /// <summary>
        /// Watches a table; MonitorForDBCallback runs after it changed.
        /// </summary>
        protected void AddDBTableMonitor(string sTable)
        {
            if (!string.IsNullOrEmpty(sTable))
                _DBTableMonitors.Add(sTable);
        }

        /// <summary>
        /// Ignores the next change notification, e.g. for a change this page made and shows already.
        /// </summary>
        public void SkipNextRefresh()
        {
            _SkipNextRefresh = true;
        }

        private void DB_RecordChanged(object source, QuaviRex.Database.Database.RecordChangedArgs e)
        {
            if (e == null || e.Table == null || !_DBTableMonitors.Contains(e.Table))
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (_DBTablesChanged)
                {
                    if (!_DBTablesChanged.Contains(e.Table))
                        _DBTablesChanged.Add(e.Table);
                }
                if (_DBMonitorTimer == null)
                {
                    _DBMonitorTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher);
                    _DBMonitorTimer.Tick += DBMonitorTimer_Tick;
                }
                _DBMonitorTimer.Stop();
                _DBMonitorTimer.Interval = TimeSpan.FromMilliseconds(DBMonitorRefreshNextImmediately ? 1 : 500);
                _DBMonitorTimer.Start();
            }));
        }

        private void DBMonitorTimer_Tick(object sender, EventArgs e)
        {
            _DBMonitorTimer.Stop();
            List<string> listTables;
            lock (_DBTablesChanged)
            {
                listTables = new List<string>(_DBTablesChanged);
                _DBTablesChanged.Clear();
            }
            DBMonitorRefreshNextImmediately = false;
            if (_SkipNextRefresh)
            {
                _SkipNextRefresh = false;
                return;
            }
            if (listTables.Count > 0)
                MonitorForDBCallback(listTables);
        }

        /// <summary>
        /// Builds the event instances between two dates off the UI thread; the callback gets
        /// (success, instances added) on the UI thread.
        /// </summary>
        protected void BuildInternalEvents(DateTime dtStart, DateTime dtEnd, Action<bool, bool> callback)
        {
            Task<Tuple<bool, bool>> task = Task.Run(() =>
            {
                bool bAdded = false;
                bool bResult = App.DB.CreateInternalEvents(dtStart, dtEnd, false, out bAdded, 0);
                return Tuple.Create(bResult, bAdded);
            });
            task.ContinueWith(t =>
            {
                bool bResult = !t.IsFaulted && t.Result.Item1;
                bool bAdded = !t.IsFaulted && t.Result.Item2;
                if (t.IsFaulted)
                    Log.e(TAG, "BuildInternalEvents()", t.Exception);
                callback?.Invoke(bResult, bAdded);
            }, TaskSchedulerUI);
        }
        #endregion

        #region Filters
        /// <summary>
        /// Writes a category filter list as its preference text: ";"-separated, with the "all"
        /// and "unfiled" entries stored as the given markers.
        /// </summary>
        public static string CategoryFilterListToPref(List<string> listCategories, string sAll = "*", string sUnfiled = "-")
        {
            if (listCategories == null || listCategories.Count == 0)
                return sAll;
            List<string> listOut = new List<string>();
            foreach (string s in listCategories)
            {
                if (s == null)
                    continue;
                if (s == "*" || s == sAll)
                    return sAll;
                listOut.Add(s == "-" ? sUnfiled : s);
            }
            return BaseTable.NormalizeList(string.Join(";", listOut));
        }

        /// <summary>
        /// Reads a category filter preference back into a list; the "all" marker gives an empty
        /// list (no filter).
        /// </summary>
        public static List<string> CategoryFilterPrefToList(string sPref, string sAll = "*", string sUnfiled = "-")
        {
            List<string> list = new List<string>();
            if (string.IsNullOrWhiteSpace(sPref) || sPref == sAll)
                return list;
            foreach (string s in sPref.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string sItem = s.Trim();
                if (sItem.Length == 0 || sItem == sAll)
                    continue;
                list.Add(sItem == sUnfiled ? "-" : sItem);
            }
            return list;
        }
        #endregion

        #region Zoom, floating windows and sizes
        /// <summary>
        /// Name of the zoom preference of this page: one per page class and window kind.
        /// </summary>
        public virtual string GetZoomPrefName()
        {
            if (UseParentZoom && ParentBasePage != null)
                return ParentBasePage.GetZoomPrefName();
            return GetType().Name + (IsFloating ? "_Floating" : (IsDialog ? "_Dialog" : ""));
        }

        public static string GetFloatWindowSizeName(Uri uri)
        {
            return "Floating_" + (uri == null ? "" : uri.OriginalString);
        }

        public static Size GetFloatDefaultSizeStatic()
        {
            return new Size(400, 600);
        }

        /// <summary>
        /// Keeps the window size and position of a floating page so it comes back the same.
        /// </summary>
        public void SaveFloatingWindowInfo()
        {
            if (!IsFloating || !IsFloatingPersistenceAllowed || FloatingID == Guid.Empty || ParentWindow == null)
                return;
            FloatingWindowHelper info = Prefs.App.GetFloatingWindowInfo(FloatingID);
            if (info == null)
                return;
            Window window = ParentWindow;
            if (window.WindowState == WindowState.Normal)
                info.WindowSize = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
            if (window is SourceChord.FluentWPF.AcrylicWindow acrylic)
                info.TitleBarMiniMode = acrylic.TitleBarMiniMode;
            info.Parameters = Parameters;
            info.PageDisplayName = PageDisplayName;
            Prefs.App.SetFloatingWindowInfo(info);
        }

        /// <summary>
        /// Opens this page in a floating window of its own.
        /// </summary>
        protected virtual void OnFloat()
        {
            Uri uri = SelfUri;
            if (uri == null)
                return;
            FloatingWindowHelper info = new FloatingWindowHelper();
            info.ID = Guid.NewGuid();
            info.PageUri = uri;
            info.PageDisplayName = PageDisplayName;
            info.Parameters = new PageParameters(Parameters);
            info.WindowSizeName = GetFloatWindowSizeName(uri);
            info.WindowSize = new Rect(GetFloatDefaultSizeStatic());
            info.Enabled = true;
            Prefs.App.SetFloatingWindowInfo(info);
            CreateFloatingDialog(info);
        }

        /// <summary>
        /// Opens the window of a floating (pinned) page where it was left.
        /// </summary>
        public static DialogWindow CreateFloatingDialog(FloatingWindowHelper info)
        {
            if (info == null || info.PageUri == null)
                return null;
            PageParameters parameters = new PageParameters(info.Parameters);
            parameters.Add(PARAMETER_FLOATING, true);
            parameters.Add("floatingID", info.ID.ToString());
            Rect rect = info.WindowSize;
            if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
                rect = new Rect(GetFloatDefaultSizeStatic());
            DialogWindow window = (rect.Left == 0 && rect.Top == 0)
                ? new DialogWindow(info.PageUri, info.PageDisplayName, parameters, SizeToContent.Manual, rect.Size, info.WindowSizeName)
                : new DialogWindow(info.PageUri, info.PageDisplayName, parameters, SizeToContent.Manual, rect, info.WindowSizeName);
            window.TitleBarMiniMode = info.TitleBarMiniMode;
            window.Show();
            return window;
        }
        #endregion

        #region Notes and chat
        public static string GetDateTimeStampText(bool bIncludeTime)
        {
            DateTime now = DateTime.Now;
            return (bIncludeTime ? DateTimeFormatter.MediumDateTime(now) : DateTimeFormatter.MediumDate(now)) + ": ";
        }

        /// <summary>
        /// Puts a date (and time) stamp into a note box, at the top or at the cursor by preference.
        /// </summary>
        protected void AddDateTimeStamp(TextBox textBox)
        {
            if (textBox == null)
                return;
            string sStamp = GetDateTimeStampText(Prefs.General.IncludeTimeForDateTimeStamp);
            if (Prefs.General.DateTimeStampLocation == GeneralPrefs.DateTimeStampLocationOption.CursorPosition)
            {
                int iPos = textBox.CaretIndex;
                textBox.SetCurrentValue(TextBox.TextProperty, (textBox.Text ?? "").Insert(iPos, sStamp));
                textBox.CaretIndex = iPos + sStamp.Length;
            }
            else
            {
                string sText = textBox.Text ?? "";
                textBox.SetCurrentValue(TextBox.TextProperty, sStamp + (sText.Length > 0 ? "\r\n" + sText : ""));
                textBox.CaretIndex = sStamp.Length;
            }
            textBox.Focus();
        }

        protected void AddDateTimeStamp(RichTextBox richTextBox)
        {
            if (richTextBox == null)
                return;
            string sStamp = GetDateTimeStampText(Prefs.General.IncludeTimeForDateTimeStamp);
            if (Prefs.General.DateTimeStampLocation == GeneralPrefs.DateTimeStampLocationOption.CursorPosition)
            {
                richTextBox.CaretPosition.InsertTextInRun(sStamp);
            }
            else
            {
                System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(sStamp));
                System.Windows.Documents.Block first = richTextBox.Document.Blocks.FirstBlock;
                if (first != null)
                    richTextBox.Document.Blocks.InsertBefore(first, para);
                else
                    richTextBox.Document.Blocks.Add(para);
                richTextBox.CaretPosition = para.ContentEnd;
            }
            richTextBox.Focus();
        }

        /// <summary>
        /// Opens a chat with the record's owners other than the current user.
        /// </summary>
        protected void StartChat(long lUserID, string sMultiUserID)
        {
            List<long> listUsers = new List<long>();
            if (lUserID > 0)
                listUsers.Add(lUserID);
            List<MultiUserOwnerInfo> listOwners = BaseTable.FromMultiUserID(sMultiUserID);
            if (listOwners != null)
            {
                foreach (MultiUserOwnerInfo owner in listOwners)
                {
                    if (owner.UserID > 0 && !listUsers.Contains(owner.UserID))
                        listUsers.Add(owner.UserID);
                }
            }
            listUsers.Remove(App.CurrentUserID);
            if (listUsers.Count == 0)
                return;
            App.CurrentApp.StartChat(listUsers);
        }
        #endregion

        /// <summary>
        /// Puts a text first in a "|"-list of recent entries (at most 20); returns false when
        /// nothing changed.
        /// </summary>
        protected bool UpdateAutoCompleteMRU(string sText, ref string sMRU)
        {
            if (string.IsNullOrWhiteSpace(sText))
                return false;
            List<string> list = string.IsNullOrEmpty(sMRU) ? new List<string>() : sMRU.Split('|').Where(x => x.Length > 0).ToList();
            if (list.Count > 0 && list[0] == sText)
                return false;
            list.RemoveAll(x => x.Equals(sText, StringComparison.InvariantCultureIgnoreCase));
            list.Insert(0, sText);
            if (list.Count > 20)
                list.RemoveRange(20, list.Count - 20);
            sMRU = string.Join("|", list);
            return true;
        }

        #region Action history
        /// <summary>
        /// Goes back to the last usable history entry.
        /// </summary>
        protected void GoBackActionHistory()
        {
            ActionHistory actionHistory = ActionHistory.Back(PageRecordType);
            while (actionHistory != null && !IsActionHistoryUsable(actionHistory))
                actionHistory = ActionHistory.Back(PageRecordType);
            if (actionHistory != null)
                GoActionHistory(actionHistory);
        }
        #endregion

        #region Layout
        /// <summary>
        /// Hooks the size change of the grid column or row a splitter resizes.
        /// </summary>
        protected static void AddRemoveGridSplitterEvent(GridSplitter splitter, bool bAdd, EventHandler columnHandler, EventHandler rowHandler)
        {
            Grid grid = splitter == null ? null : splitter.Parent as Grid;
            if (grid == null)
                return;
            if (columnHandler != null)
            {
                int iColumn = Grid.GetColumn(splitter) - 1;
                if (iColumn >= 0 && iColumn < grid.ColumnDefinitions.Count)
                {
                    DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(ColumnDefinition.WidthProperty, typeof(ColumnDefinition));
                    if (bAdd)
                        dpd.AddValueChanged(grid.ColumnDefinitions[iColumn], columnHandler);
                    else
                        dpd.RemoveValueChanged(grid.ColumnDefinitions[iColumn], columnHandler);
                }
            }
            if (rowHandler != null)
            {
                int iRow = Grid.GetRow(splitter) - 1;
                if (iRow >= 0 && iRow < grid.RowDefinitions.Count)
                {
                    DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(RowDefinition.HeightProperty, typeof(RowDefinition));
                    if (bAdd)
                        dpd.AddValueChanged(grid.RowDefinitions[iRow], rowHandler);
                    else
                        dpd.RemoveValueChanged(grid.RowDefinitions[iRow], rowHandler);
                }
            }
        }

        #endregion

        #region Converter resources
        /// <summary>
        /// Points the subject emoji converter resource of an element at the given record type and
        /// the calendar's emoji preferences.
        /// </summary>
        public static void UpdateSubjectActivityTypeEmojiConverter(FrameworkElement element, string sResourceName, BaseTable.RecordType recordType)
        {
            if (element == null || string.IsNullOrEmpty(sResourceName))
                return;
            if (element.TryFindResource(sResourceName) is Converters.SubjectActivityTypeEmojiConverter converter)
            {
                converter.RecordType = recordType;
                converter.UseEmojis = App.Prefs.Events.UseEmojis;
                converter.CalendarFormat = App.Prefs.Events.CalendarFormat;
                converter.ActivityTypeHelper = new ActivityTypeHelper(App.Prefs.App.CRMStyle, App.Prefs.Events.UseEmojisForActivityTypes);
                element.Resources[sResourceName] = converter;
            }
        }

        protected void UpdateSubjectActivityTypeEmojiConverter(string sResourceName, BaseTable.RecordType recordType)
        {
            UpdateSubjectActivityTypeEmojiConverter(this, sResourceName, recordType);
        }

        protected void UpdateSubjectActivityTypeEmojiConverter(string sResourceName)
        {
            UpdateSubjectActivityTypeEmojiConverter(this, sResourceName, PageRecordType);
        }

        /// <summary>
        /// Puts a converter again into the page resources so bindings that use it are re-evaluated.
        /// </summary>
        private T RefreshConverter<T>(string sResourceName, Action<T> update) where T : class
        {
            T converter = TryFindResource(sResourceName) as T;
            if (converter != null)
            {
                update(converter);
                this.Resources[sResourceName] = converter;
            }
            return converter;
        }

        protected void UpdateStrikethroughConverter(string sResourceName, bool bUseStrikethrough)
        {
            RefreshConverter<Converters.StrikethroughConverter>(sResourceName, c => c.UseStrikethrough = bUseStrikethrough);
        }

        protected void UpdatePriorityConverter(string sResourceName, bool bUseSymbol = true)
        {
            RefreshConverter<Converters.PriorityConverter>(sResourceName, c => { c.PriorityStyle = Prefs.Tasks.PriorityStyle; c.UseSymbol = bUseSymbol; });
        }

        protected void UpdatePriorityColorConverter(string sResourceName)
        {
            RefreshConverter<Converters.PriorityColorConverter>(sResourceName, c => c.PriorityStyle = Prefs.Tasks.PriorityStyle);
        }

        protected void UpdateDateToColorConverter(string sResourceName)
        {
            RefreshConverter<Converters.DateToColorConverter>(sResourceName, c => { if (c.DefaultBrush == null) c.DefaultBrush = TryFindResource("ForegroundBrush") as Brush; });
        }

        protected void UpdatePhoneToFormatConverter(string sResourceName)
        {
            RefreshConverter<Converters.PhoneToFormatConverter>(sResourceName, c => c.Format = Prefs.Contacts.PhoneFormatStyle);
        }

        protected void UpdateDealStageStatusConverter(string sResourceName)
        {
            RefreshConverter<Converters.DealStageStatusConverter>(sResourceName, c => c.RefreshOptions());
        }

        /// <summary>
        /// Marks the listed items as neither checked nor unchecked.
        /// </summary>
        internal void UpdateCheckBoxAmbiguousConverter(string sResourceName, List<long> listAmbiguousIds)
        {
            RefreshConverter<Converters.CheckBoxAmbiguousConverter>(sResourceName, c => c.AmbiguousIDs = listAmbiguousIds == null ? new List<long>() : new List<long>(listAmbiguousIds));
        }

        /// <summary>
        /// Sets whether one item is still shown as ambiguous.
        /// </summary>
        internal void UpdateCheckBoxAmbiguousConverter(string sResourceName, long lID, bool bAmbiguous)
        {
            RefreshConverter<Converters.CheckBoxAmbiguousConverter>(sResourceName, c =>
            {
                if (c.CurrentAmbiguousState != null)
                    c.CurrentAmbiguousState[lID] = bAmbiguous;
            });
        }
        #endregion
    }
}
