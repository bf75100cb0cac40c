using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Extensions;
using QuaviRex.Helpers;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Base view page of a contact; the 2019 and 2020 layouts share it, and the contact view
    /// UIFormat preference picks which one is opened.
    /// </summary>
    public abstract class ContactViewPage : BaseViewPage
    {
        private const string TAG = "ContactViewPage";

        /// <summary>
        /// The contact view of the format set in preferences: the 2019 layout for Format2019, the
        /// 2020 layout otherwise.
        /// </summary>
        public static new Uri NAVIGATE_URI
        {
            get
            {
                switch (App.Prefs.Contacts.UIFormatView)
                {
                    case BasePrefs.UIFormatMode.Format2019:
                        return ContactViewPage2019.NAVIGATE_URI;
                    default:
                        return ContactViewPage2020.NAVIGATE_URI;
                }
            }
        }

        /// <summary>
        /// Shows a contact in a dialog with an Edit button.
        /// </summary>
        public static void ShowAsDialog(Window parent, long lContactID)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_ID] = lContactID;
            parameters[PARAMETER_IS_DIALOG] = 1L;
            Uri uri = NAVIGATE_URI;
            DialogWindow window = new DialogWindow(uri, App.GetString("Contacts"), parameters, SizeToContent.Manual, DefaultSize, uri.ToString() + "_viewDialog");
            if (parent != null)
                window.Owner = parent;
            window.CenterWindowIfNearEdge = true;
            window.TitleBarMiniMode = false;
            window.ShowTitleBar = true;
            window.HideTitleBarOnDeactivate = false;
            window.OKEditMode = DialogWindow.OKEditModeOption.Show;
            window.EditClicked += (sender, e) => ShowEditDialog(parent, lContactID, null);
            window.ShowDialog();
        }

        private static void ShowEditDialog(Window parent, long lContactID, PageParameters parametersExtra)
        {
            PageParameters parameters = new PageParameters(parametersExtra);
            parameters[PARAMETER_ID] = lContactID;
            Uri uri = ContactEditPage.NAVIGATE_URI;
            DialogWindow dialog = new DialogWindow(uri, App.GetString("Contacts"), parameters, SizeToContent.Manual, ContactEditPage.DefaultSize, uri.ToString() + "_editDialog");
            if (parent != null)
                dialog.Owner = parent;
            dialog.CenterWindowIfNearEdge = true;
            dialog.HideTitleBarOnDeactivate = false;
            dialog.ShowDialog();
        }

        #region Overridable members
        protected abstract FollowupControl FollowupPanel { get; }
        protected abstract Frame ViewFrameControlList { get; }
        protected abstract Frame NoteTableFrameControl { get; }
        protected override string IDField { get { return Contacts.Fields.ID; } }
        protected override string ModifiedField { get { return "modifiedHH"; } }
        protected override Uri EditPageUri { get { return ContactEditPage.NAVIGATE_URI; } }
        protected override string PageDisplayName { get { return App.GetString("Contacts"); } }

        protected virtual ContactNoteListPage NoteListPage
        {
            get { return NoteTableFrameControl?.Content as ContactNoteListPage; }
        }

        public override string RecordDisplayName
        {
            get { return GetFieldString(Contacts.Fields.DISPLAYTEXT, ""); }
        }

        /// <summary>
        /// The note field is shown unless the notes live in the note table.
        /// </summary>
        public virtual bool ShowNotesField
        {
            get { return !Prefs.Contacts.UseContactNotesTable; }
        }

        public virtual Visibility FollowupVisibility
        {
            get { return (Prefs.Contacts.UseFollowupPanel && ShowSidePane && ShowFollowupPanel) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Fills the parameters of the edit page a click on the view opens; false when the click
        /// was on a control that handles it itself.
        /// </summary>
        protected virtual bool UpdatePageParametersForMouseDown(PageParameters parameters, FrameworkElement view)
        {
            if (parameters != null)
                parameters[PARAMETER_ID] = RecordID;
            DependencyObject d = view;
            while (d != null && d != this)
            {
                if (d is ButtonBase || d is TextBoxBase || d is ComboBox || d is Hyperlink || d is ScrollBar || d is Frame)
                    return false;
                d = d is System.Windows.Media.Visual || d is System.Windows.Media.Media3D.Visual3D ? System.Windows.Media.VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return RecordID != 0;
        }

        /// <summary>
        /// Points the two-column converter at the preference; true when that changed it.
        /// </summary>
        public virtual bool UpdateTwoColumnModeConverter(string sResourceName)
        {
            if (!(TryFindResource(sResourceName) is TwoColumnModeConverter converter))
                return false;
            bool bAlways = Prefs.Contacts.AlwaysShowTwoColumnView;
            if (converter.AlwaysShowTwoColumnView == bAlways)
                return false;
            converter.AlwaysShowTwoColumnView = bAlways;
            Resources[sResourceName] = converter;
            return true;
        }

        /// <summary>
        /// The options of the note area's top bar.
        /// </summary>
        protected virtual void AddNoteTopBarOptions(TopBarHelper topBarHelper)
        {
            if (!IsUserReadOnly && Prefs.Contacts.UseContactNotesTable)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_ADD);
            if (SearchNoteControl != null)
                topBarHelper.Add(TopBarHelper.TOPBAR_ID_SEARCH);
        }

        /// <summary>
        /// The note search text changed: the note table filters by it.
        /// </summary>
        protected virtual void OnSearchTextChanged()
        {
            if (NoteListPage != null)
                NoteListPage.SearchText = NoteSearchText;
        }
        #endregion

        #region State
        private string _NoteSearchText;
        private TopBarHelper _NoteTopBarHelper;

        public bool ShowSidePane { get; private set; } = true;
        public bool ShowFollowupPanel { get; private set; } = true;

        /// <summary>
        /// The top-only layout shows the next action above the note instead of in the side panel.
        /// </summary>
        public bool ShowEmptyNextActionAboveNote
        {
            get { return Prefs.Contacts.UIFormatView == BasePrefs.UIFormatMode.TopOnly; }
        }

        public string Notes
        {
            get { return GetFieldString(Contacts.Fields.NOTES, null); }
        }

        /// <summary>
        /// The contact's phone numbers (label, number) that the phone links show.
        /// </summary>
        public List<KeyValuePair<string, string>> Phones
        {
            get
            {
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
                for (int i = 1; i <= Contacts.Fields.PhoneCount; i++)
                {
                    string sPhone = GetFieldString(Contacts.Fields.GetPhoneValue(i), null);
                    if (!string.IsNullOrWhiteSpace(sPhone))
                        list.Add(new KeyValuePair<string, string>(Converters.PhoneLabelConverter.LabelToString((Contacts.PhoneLabel)GetFieldLong(Contacts.Fields.GetPhoneLabel(i), 0), false), sPhone));
                }
                return list;
            }
        }

        public string NoteSearchText
        {
            get { return _NoteSearchText; }
            set
            {
                _NoteSearchText = value;
                OnPropertyChanged("NoteSearchText");
                OnSearchTextChanged();
            }
        }
        #endregion

        #region Loading
        public ContactViewPage()
        {
            PageRecordType = BaseTable.RecordType.Contact;
            AddDBTableMonitor(Contacts.TABLE_NAME);
            MouseLeftButtonDown += ContactViewPage_MouseLeftButtonDown;
        }

        protected override void LoadParameters()
        {
            base.LoadParameters();
            ShowSidePane = Parameters.GetBool(PARAMETER_SHOW_SIDE_PANE, true);
            ShowFollowupPanel = !IsTooltip;
            OnPropertyChanged("FollowupVisibility");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (TopBarNoteControl != null)
            {
                _NoteTopBarHelper = new TopBarHelper(this);
                AddNoteTopBarOptions(_NoteTopBarHelper);
                TopBarNoteControl.ItemsSource = _NoteTopBarHelper.Options;
                TopBarNoteControl.ItemsSource2 = _NoteTopBarHelper.Options2;
                TopBarNoteControl.TopBarOptionClicked -= TopBarNoteControl_TopBarOptionClicked;
                TopBarNoteControl.TopBarOptionClicked += TopBarNoteControl_TopBarOptionClicked;
            }
            if (SearchNoteControl != null)
            {
                SearchNoteControl.SearchTextChanged -= SearchNoteControl_SearchTextChanged;
                SearchNoteControl.SearchTextChanged += SearchNoteControl_SearchTextChanged;
            }
            UpdateTwoColumnModeConverter("TwoColumnModeConverter");
        }

        protected override void OnUnloaded()
        {
            if (TopBarNoteControl != null)
                TopBarNoteControl.TopBarOptionClicked -= TopBarNoteControl_TopBarOptionClicked;
            if (SearchNoteControl != null)
                SearchNoteControl.SearchTextChanged -= SearchNoteControl_SearchTextChanged;
            base.OnUnloaded();
        }

        protected override void LoadRecord()
        {
            base.LoadRecord();
            long lID = RecordID;
            Task.Run(() => App.DB.Contacts.GetRecord(lID)).ContinueWith(t =>
            {
                if (t.IsFaulted || lID != RecordID)
                    return;
                if (!IsRecordSame(t.Result))
                {
                    RecordTable = t.Result;
                    DataContext = RecordsToItemsSource(RecordTable);
                    ResetStringLimitConverter("StringLimitConverter");
                }
                LoadSubPages();
            }, TaskSchedulerUI);
        }

        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();
            OnPropertyChanged("Notes");
            OnPropertyChanged("Phones");
            OnPropertyChanged("ShowNotesField");
            OnPropertyChanged("FollowupVisibility");
        }

        /// <summary>
        /// Shows the contact's note table and linked records next to the contact.
        /// </summary>
        private void LoadSubPages()
        {
            if (NoteTableFrameControl != null && Prefs.Contacts.UseContactNotesTable)
            {
                PageParameters parameters = new PageParameters();
                parameters[PARAMETER_ID] = RecordID;
                parameters[PARAMETER_MINI_MODE] = 1L;
                if (NoteListPage != null)
                    NoteListPage.Parameters = parameters;
                else
                    NoteTableFrameControl.Navigate(ContactNoteListPage.NAVIGATE_URI, parameters);
            }
        }

        /// <summary>
        /// A phone link: the number is called (on the phone or through the dialer).
        /// </summary>
        protected void PhoneViewControl_PhoneValueClicked(object sender, PhoneViewControl.PhoneValueClickedArgs e)
        {
            CallPhone(e.PhoneValue, RecordDisplayName, e.PhoneClickedType);
        }

        protected override void UpdateCategory(string sCategoryList)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[Contacts.Fields.MULTICATEGORY] = BaseTable.NormalizeList(sCategoryList);
            values[Contacts.Fields.CATEGORY] = BaseTable.FirstInList(sCategoryList);
            UpdateRecord(RecordID, values);
        }

        protected override void UpdateRecord(long lID, Dictionary<string, object> values)
        {
            base.UpdateRecord(lID, values);
            values["modifiedHH"] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.Contacts.UpdateRecord(lID, values);
            OnRecordChanged(BaseTable.RecordType.Contact, lID);
        }
        #endregion

        #region Handlers
        private void ContactViewPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2 || IsUserReadOnly || IsTooltip)
                return;
            PageParameters parameters = new PageParameters();
            if (UpdatePageParametersForMouseDown(parameters, e.OriginalSource as FrameworkElement))
            {
                e.Handled = true;
                ShowEditDialog(ParentWindow, RecordID, parameters);
            }
        }

        private void TopBarNoteControl_TopBarOptionClicked(TopBarOption item)
        {
            if (item == null)
                return;
            switch (item.ID)
            {
                case TopBarHelper.TOPBAR_ID_TIMESTAMP:
                    ButtonDateAndTime_Click(this, new RoutedEventArgs());
                    break;
                case TopBarHelper.TOPBAR_ID_ADD:
                    PageParameters parameters = new PageParameters();
                    parameters[PARAMETER_LINKED_CONTACT_ID] = RecordID;
                    new DialogWindow(ContactNoteEditPage.NAVIGATE_URI, App.GetString("Notes"), parameters) { Owner = ParentWindow }.ShowDialog();
                    break;
                case TopBarHelper.TOPBAR_ID_SEARCH:
                    SearchNoteControl?.FocusOnSearch();
                    break;
            }
        }

        private void SearchNoteControl_SearchTextChanged(object source, SearchListControl.SearchTextChangedArgs e)
        {
            NoteSearchText = e.Text;
        }

        protected void ButtonCategory_Click(object sender, RoutedEventArgs e)
        {
            ChangeCategory(GetFieldString(Contacts.Fields.MULTICATEGORY, null));
        }

        protected void ButtonChat_Click(object sender, RoutedEventArgs e)
        {
            StartChat(GetFieldLong(PARAMETER_USER_ID), GetFieldString(PARAMETER_MULTIUSER_ID));
        }

        protected void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            if (NoteFieldControl2 != null)
                AddDateTimeStamp(Contacts.Fields.NOTES, NoteFieldControl2.TextBoxControl, NoteFieldControl2.RichTextBoxControl);
        }

        protected void NoteTableFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Content is BasePage page)
            {
                page.ParentBasePage = this;
                if (e.ExtraData is PageParameters parameters)
                    page.Parameters = parameters;
            }
        }

        protected void RecordContentFrameList_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Content is BasePage page)
            {
                page.ParentBasePage = this;
                if (e.ExtraData is PageParameters parameters)
                    page.Parameters = parameters;
            }
        }
        #endregion
    }
}
