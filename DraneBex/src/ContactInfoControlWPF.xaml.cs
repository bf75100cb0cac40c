/*
 * Shows, inside Outlook, the stored contact record that matches the selected Outlook contact, mail
 * or meeting item, and offers an add-contact action when a mail or meeting sender has no match.
 * Item changes and completed Outlook messages call LoadCurrentItem, which pulls a name and email
 * from the item through a GetContactInfo overload, queries DPCHelper.QueryContactInfo and passes
 * the result to LoadContactInfo. LoadContactInfo shows the record in a ContactViewPage hosted in
 * FrameContactView and flips the bound Show* flags that drive visibility. Adding a contact, by
 * button or drop, builds a DropData record, converts it with ToDPCData, sends it as an
 * EmailToContact pipe message and then reloads. The display changes only once the control is
 * loaded, so Loaded runs the load again and subscribes the preference and database events that
 * Unloaded removes.
 */
using DraneBex.WPF;
using QuaviRex;
using QuaviRex.Helpers;
using QuaviRex.Pages;
using QuaviRex.Pages.ContactPages;
using QuaviRex.Prefs;
using Microsoft.Office.Interop.Outlook;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Navigation;
using Exception = System.Exception;

namespace DraneBex
{
    /// <summary>
    /// Interaction logic for ContactInfoControlWPF.xaml
    /// </summary>
    public partial class ContactInfoControlWPF : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Log tag, set in the constructor before any method that logs runs.
        /// </summary>
        private string TAG;
        /// <summary>
        /// Type of record that ToDPCData reports through its out parameter; the callers here pass
        /// Unknown in and do not read the value it comes back with.
        /// </summary>
        public enum DropDataRecordType { Unknown, Email };
        private Uri _BackgroundImageUri;
        /// <summary>
        /// Setting this rebuilds BackgroundImageSource straight away, so a binding sees the new
        /// image in the same call.
        /// </summary>
        public Uri BackgroundImageUri
        {
            get { return _BackgroundImageUri; }
            set
            {
                _BackgroundImageUri = value;
                OnPropertyChanged("BackgroundImageUri");
                UpdateBackgroundImageSource();
            }
        }
        private Transform _BackgroundImageTransform;
        /// <summary>
        /// The setter also rebuilds the image source, although the bitmap built in
        /// UpdateBackgroundImageSource uses only the Uri; the transform is read by bindings on its
        /// own.
        /// </summary>
        public Transform BackgroundImageTransform
        {
            get { return _BackgroundImageTransform; }
            set
            {
                _BackgroundImageTransform = value;
                OnPropertyChanged("BackgroundImageTransform");
                UpdateBackgroundImageSource();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private ImageSource _BackgroundImageSource;
        public ImageSource BackgroundImageSource
        {
            get
            {
                return _BackgroundImageSource;
            }
            set
            {
                _BackgroundImageSource = value;
                OnPropertyChanged("BackgroundImageSource");
            }
        }
        /// <summary>
        /// Visibility flag for the follow-up buttons; LoadContactInfo sets it true together with
        /// ShowContactView when a record is shown and false when it is hidden.
        /// </summary>
        private bool _ShowFollowup;
        public bool ShowFollowup
        {
            get { return _ShowFollowup; }
            set
            {
                _ShowFollowup = value;
                OnPropertyChanged("ShowFollowup");
            }
        }
        private bool _ShowContactView;
        public bool ShowContactView
        {
            get
            {
                return _ShowContactView;
            }
            set
            {
                _ShowContactView = value;
                OnPropertyChanged("ShowContactView");
            }
        }
        /// <summary>
        /// True only while a mail or meeting item is selected whose sender or recipient has no
        /// stored contact, that is, when the query returns null or an ID of 0.
        /// </summary>
        private bool _ShowAddContact;
        public bool ShowAddContact
        {
            get
            {
                return _ShowAddContact;
            }
            set
            {
                _ShowAddContact = value;
                OnPropertyChanged("ShowAddContact");
            }
        }
        /// <summary>
        /// Read through QuaviRex.App.Prefs on every access, so a replaced Prefs object is picked up
        /// without caching; UpdateDragDropButtons checks it for null, the other users do not.
        /// </summary>
        private QuaviRex.Prefs.Prefs Prefs
        {
            get
            {
                return QuaviRex.App.Prefs;
            }
        }
        private ThisAddIn AddIn
        {
            get
            {
                return Globals.ThisAddIn;
            }
        }
        /// <summary>
        /// The record currently displayed, or null when the view is hidden; the follow-up handlers
        /// act only while it is set.
        /// </summary>
        private ContactInfo ContactInfo = null;
        /// <summary>
        /// Starts at 100% scale. ChangeZoom steps from this transform's ScaleX and not from the
        /// stored preference, and UpdateTransformLayout replaces the whole object so that the
        /// property change notification fires.
        /// </summary>
        private ScaleTransform _TransformLayout = new ScaleTransform(1.0, 1.0);
        public ScaleTransform TransformLayout
        {
            get
            {
                return _TransformLayout;
            }
            set
            {
                _TransformLayout = value;
                OnPropertyChanged("TransformLayout");
            }
        }
        /// <summary>
        /// Null until the frame has navigated to a ContactViewPage, which LoadContactInfo uses to
        /// choose between navigating and reusing the page.
        /// </summary>
        public QuaviRex.Pages.ContactPages.ContactViewPage ContactPage
        {
            get
            {
                return FrameContactView.Content as ContactViewPage;
            }
        }
        /// <summary>
        /// ID of the last matched contact; it opens the edit dialog on click. LoadCurrentItem sets
        /// it when a match has a positive ID and clears it to 0 when the item yields neither name
        /// nor email.
        /// </summary>
        private long ContactID;

        public ContactInfoControlWPF()
        {
            TAG = "ContactInfoControlWPF";
            InitializeComponent();
            InitializeBackgroundImage();
            // Buttons are set from the preferences once here, and again when one of the three
            // preference handlers sees its own setting change.
            UpdateDragDropButtons();

            // These two subscriptions are made for the lifetime of the instance, unlike the
            // preference and database ones made in UserControl_Loaded.
            AddIn.CurrentItemChanged += AddIn_CurrentItemChanged;
            OutlookMessageHelper.OutlookMessageCompleted += OutlookMessageHelper_OutlookMessageCompleted;
        }
        /// <summary>
        /// Each of the first three flags needs Prefs to be present, its use-setting to be on and,
        /// for histories and deals, the product to include that feature; if Prefs is null all three
        /// are false.
        /// </summary>
        private void UpdateDragDropButtons()
        {
            DragDropButtons.ShowHistories = QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.Histories.UseHistories && Product.IncludeHistories;
            DragDropButtons.ShowDeals = QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.Deals.UseDeals && Product.IncludeDeals;
            DragDropButtons.ShowMemos = QuaviRex.App.Prefs != null && QuaviRex.App.Prefs.Memos.UseMemos;
            // This must follow the lines above, because NordeRix overrides ShowMemos along with
            // the other buttons.
            if (Product.IsNordeRix)
            {
                DragDropButtons.ShowLabel = false;
                DragDropButtons.ShowCalendar = false;
                DragDropButtons.ShowTasks = false;
                DragDropButtons.ShowMemos = false;
                DragDropButtons.ShowGoals = false;
                DragDropButtons.ShowPriorities = false;
                DragDropButtons.ShowPlanning = true;
            }
        }
        /// <summary>
        /// The null check covers the case of no subscribers, when PropertyChanged is null and
        /// calling it would throw.
        /// </summary>
        protected void OnPropertyChanged(String sProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sProperty));
            }
        }
        /// <summary>
        /// A null Uri clears the image. IgnoreImageCache makes WPF read the file again even if the
        /// same Uri was loaded before, so a replaced file at the same path shows up. OnLoad reads
        /// the whole image at EndInit, so the file is not held open afterwards.
        /// </summary>
        private void UpdateBackgroundImageSource()
        {
            if (BackgroundImageUri == null)
            {
                BackgroundImageSource = null;
                return;
            }
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = BackgroundImageUri;
			image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
			image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            BackgroundImageSource = image;
        }
        /// <summary>
        /// Writes the backing fields rather than the properties, so the bitmap is built once
        /// instead of once per setter. Only BackgroundImageSource raises a change notification
        /// here.
        /// </summary>
        private void InitializeBackgroundImage()
        {
            Log.d(TAG, "InitializeBackgroundImage()");
            Uri uriBackgroundImage = null;
            RotateTransform rotBackgroundImage = null;
            MainWindowPage.GetBackgroundUriInfo(out uriBackgroundImage, out rotBackgroundImage);
            _BackgroundImageUri = uriBackgroundImage;
            _BackgroundImageTransform = rotBackgroundImage;
            UpdateBackgroundImageSource();
        }
        private string ToDPCData(QuaviRex.Helpers.DropData data, out DropDataRecordType recordType)
        {
            return ThisAddIn.ToDPCData(data, out recordType);
        }
        /// <summary>
        /// Accepts the drag when its Unicode text contains one of the listed column headers, each
        /// followed by a tab, and the source allows Copy. If the data has no Unicode text, text is
        /// null, IndexOf throws, the catch logs it and the result stays false.
        /// </summary>
        private bool IsDragEnterValidContact(System.Windows.DragEventArgs e)
        {
            bool bValid = false;
            try
            {
                String text = e.Data.GetData(System.Windows.DataFormats.UnicodeText) as String;
                if (text.IndexOf("Full Name\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    text.IndexOf("File As\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    text.IndexOf("Name\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    text.IndexOf("Nom complet\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    text.IndexOf("Volledige naam\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    text.IndexOf("Name Position\t", StringComparison.InvariantCultureIgnoreCase) >= 0
                    )
                {
                    if (e.AllowedEffects.HasFlag(System.Windows.DragDropEffects.Copy))
                    {
                        bValid = true;
                    }
                }
                // All formats offered by the drag are logged with the verdict, whatever the
                // verdict is.
                String sFormats = Utility.ArrayToString(e.Data.GetFormats(), ";");
                Log.d(TAG, "IsDragEnterValidContact() returning " + bValid + " [Formats=" + sFormats + "] [UnicodeText=" + text + "]");
            }
            catch (Exception ex)
            {
                Log.e(TAG, "IsDragEnterValidContact()", ex);
            }
            return bValid;
        }
        /// <summary>
        /// The Outlook type checks decide both where the name and email come from and whether Add
        /// Contact may be offered: mail and meeting items may, contact items may not. The query
        /// runs only when the name or the email is non-blank.
        /// </summary>
        private void LoadCurrentItem()
        {
            String sName = null, sEmail = null;
            ContactInfo contactInfo = null;
            bool bShowAddVisible = false;
            try
            {
                String sCurrentItemType = "";
                if (AddIn.CurrentItem != null)
                {
                    // MessageClass is read by late-bound reflection because CurrentItem can be any
                    // Outlook item type. A failure gives "Unknown", and the value is used only for
                    // logging.
                    try { sCurrentItemType = (String)AddIn.CurrentItem.GetType().InvokeMember("MessageClass", System.Reflection.BindingFlags.GetProperty, null, AddIn.CurrentItem, null); }
                    catch (Exception) { sCurrentItemType = "Unknown"; }
                }
                Log.d(TAG, "LoadCurrentItem() " + sCurrentItemType);

                if (AddIn.CurrentItem is ContactItem)
                {
                    ContactItem contact = AddIn.CurrentItem as ContactItem;
                    GetContactInfo(contact, out sName, out sEmail);
                    Log.d(TAG, "LoadCurrentItem() Contact: " + sName + ", " + sEmail);
                }
                else if (AddIn.CurrentItem is MailItem)
                {
                    MailItem mail = AddIn.CurrentItem as MailItem;
                    GetContactInfo(mail, out sName, out sEmail);
                    bShowAddVisible = true;
                    Log.d(TAG, "LoadCurrentItem() Email: " + sName + ", " + sEmail);
                }
                else if (AddIn.CurrentItem is MeetingItem)
                {
                    MeetingItem meeting = AddIn.CurrentItem as MeetingItem;
                    GetContactInfo(meeting, out sName, out sEmail);
                    bShowAddVisible = true;
                    Log.d(TAG, "LoadCurrentItem() Meeting: " + sName + ", " + sEmail);
                }
                if ((!String.IsNullOrWhiteSpace(sName) || !String.IsNullOrWhiteSpace(sEmail)))
                {
                    Log.d(TAG, "View UI Format: " + Prefs.Contacts.UIFormatView.ToString());
                    Log.d(TAG, "QueryContactInfo() START");
                    contactInfo = DPCHelper.QueryContactInfo(sName, sEmail);
                    Log.d(TAG, "QueryContactInfo() END");
                    // LoadContactInfo gets the result even when it is null or has ID 0, which
                    // hides the view.
                    LoadContactInfo(contactInfo);
                    Log.d(TAG, "LoadCurrentItem() ContactID: " + (contactInfo != null ? contactInfo.ID : 0));
                    // On a miss ContactID is left as it was, so a click still opens the previous
                    // match.
                    if (contactInfo != null && contactInfo.ID > 0)
                    {
                        ContactID = contactInfo.ID;
                    }

                    // Example: a selected mail whose sender has no stored record (null or ID 0)
                    // shows Add Contact, while a selected contact item with no record does not,
                    // because bShowAddVisible stays false for contacts.
                    if (contactInfo == null || (contactInfo.ID == 0))
                    {
                        ShowAddContact = bShowAddVisible;
                    }
                    else
                    {
                        ShowAddContact = false;
                    }
                }
                else
                {
                    Log.d(TAG, "LoadCurrentItem() Not a contact or mail item, clearing display");
                    LoadContactInfo(null);
                    ShowAddContact = false;
                    ContactID = 0;
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadCurrentItem()", ex);
            }
        }
        /// <summary>
        /// Returns early before the control is loaded, which is why UserControl_Loaded calls
        /// LoadCurrentItem again. When the frame already holds a ContactViewPage it gets new
        /// Parameters instead of navigating again.
        /// </summary>
        private void LoadContactInfo(ContactInfo contactInfo)
        {
            if (!IsLoaded)
                return;

            if (contactInfo == null || contactInfo.ID == 0)
            {
                Log.d(TAG, "LoadContactInfo() hiding contact");
                ShowContactView = false;
                ShowFollowup = false;
                ContactInfo = null;
                return;
            }

            Log.d(TAG, "LoadContactInfo() " + contactInfo.Name + " [" + contactInfo.ID + "]");
            this.ContactInfo = contactInfo;
            PageParameters parameters = new PageParameters();
            parameters["id"] = contactInfo.ID;
            parameters["noMargins"] = true;
            if (ContactPage == null)
            {
                Log.d(TAG, "LoadContactInfo() Navigating to ContactViewPage");
                // The parameters travel as navigation extra data and are handed to the page in
                // FrameContactView_Navigated once navigation finishes.
                FrameContactView.Navigate(ContactViewPage.NAVIGATE_URI, parameters);
            }
            else
            {
                Log.d(TAG, "LoadContactInfo() Updating Parameters of existing ContactViewPage");
                ContactPage.Parameters = parameters;
            }

            ShowFollowup = true;
            ShowContactView = true;
            Log.d(TAG, "LoadContactInfo() showing contact");
        }
        private void AddIn_CurrentItemChanged(object sender, EventArgs e)
        {
            LoadCurrentItem();
        }
        /// <summary>
        /// Subscriptions made here are paired one for one with the removals in
        /// UserControl_Unloaded, so a reload does not add a second copy of each handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCurrentItem();
            Prefs.Memos.OnPreferenceChanged += Memos_OnPreferenceChanged;
            Prefs.Deals.OnPreferenceChanged += Deals_OnPreferenceChanged;
            Prefs.Histories.OnPreferenceChanged += Histories_OnPreferenceChanged;
            QuaviRex.App.CurrentApp.DatabaseChanged += CurrentApp_DatabaseChanged;
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Prefs.Deals.OnPreferenceChanged -= Deals_OnPreferenceChanged;
            Prefs.Memos.OnPreferenceChanged -= Memos_OnPreferenceChanged;
            Prefs.Histories.OnPreferenceChanged -= Histories_OnPreferenceChanged;
            QuaviRex.App.CurrentApp.DatabaseChanged -= CurrentApp_DatabaseChanged;
        }
        /// <summary>
        /// Email falls back from Email1 to Email2 to Email3, taking the first that is not blank;
        /// when all three are blank the email is whatever Email3Address returned.
        /// </summary>
        private void GetContactInfo(ContactItem contact, out String sName, out String sEmail)
        {
            sName = null;
            sEmail = null;
            if (contact == null)
                return;
            sName = contact.FullName;
            sEmail = contact.Email1Address;
            if (String.IsNullOrWhiteSpace(sEmail))
                sEmail = contact.Email2Address;
            if (String.IsNullOrWhiteSpace(sEmail))
                sEmail = contact.Email3Address;
        }
        /// <summary>
        /// For an item in the Sent Items folder the first recipient is the contact; Outlook
        /// collections are 1-based, so index 1 is the first entry. Otherwise the sender is used,
        /// and for an Exchange sender the SMTP address replaces SenderEmailAddress.
        /// </summary>
        private void GetContactInfo(MailItem mail, out String sName, out String sEmail)
        {
            sName = null;
            sEmail = null;
            if (mail == null)
                return;

            if (ThisAddIn.IsSentItemsFolder(mail.Parent as Folder))
            {
                if (mail.Recipients != null && mail.Recipients.Count > 0)
                {
                    sEmail = mail.Recipients[1].Address;
                    sName = mail.Recipients[1].Name;
                }
            }
            else
            {
                sName = mail.SenderName;
                sEmail = mail.SenderEmailAddress;
                AddressEntry sender = mail.Sender;
                if (sender != null)
                {
                    ExchangeUser exchangeUser = sender.GetExchangeUser();
                    if (exchangeUser != null)
                    {
                        sEmail = exchangeUser.PrimarySmtpAddress;
                        if (String.IsNullOrWhiteSpace(sEmail))
                        {
                            // When PrimarySmtpAddress is blank the address is looked up from the
                            // sender's entry ID instead.
                            sEmail = Globals.ThisAddIn.GetEmailFromRecipientID(sender.ID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Priority order: the first reply recipient if there is one, then the first recipient for
        /// a meeting in Sent Items, and otherwise the sender's name and address.
        /// </summary>
        private void GetContactInfo(MeetingItem meeting, out String sName, out String sEmail)
        {
            sName = null;
            sEmail = null;
            if (meeting == null)
                return;
            bool bIsSentItemsFolder = ThisAddIn.IsSentItemsFolder(meeting.Parent as Folder);
            if (meeting.ReplyRecipients != null && meeting.ReplyRecipients.Count > 0)
            {
                sEmail = meeting.ReplyRecipients[1].Address;
                sName = meeting.ReplyRecipients[1].Name;
            }
            else if (bIsSentItemsFolder)
            {
                if (meeting.Recipients != null && meeting.Recipients.Count > 0)
                {
                    sEmail = meeting.Recipients[1].Address;
                    sName = meeting.Recipients[1].Name;
                }
            }
            else
            {
                sName = meeting.SenderName;
                sEmail = meeting.SenderEmailAddress;
            }
        }

        /// <summary>
        /// Works from the selected Outlook item, not from any dragged data, which is why the drop
        /// handlers can call it directly. Nothing is sent when neither a name nor an email was
        /// found.
        /// </summary>
        private void ButtonAddContact_Click(object sender, RoutedEventArgs e)
        {
            DropData data = null;
            try
            {
                String sInitialContactName = null, sEmail = null, sEntryID = null;
                if (AddIn.CurrentItem is MailItem)
                {
                    MailItem mail = AddIn.CurrentItem as MailItem;
                    GetContactInfo(mail, out sInitialContactName, out sEmail);
                    sEntryID = mail.EntryID;
                }
                else if (AddIn.CurrentItem is MeetingItem)
                {
                    MeetingItem meeting = AddIn.CurrentItem as MeetingItem;
                    GetContactInfo(meeting, out sInitialContactName, out sEmail);
                    sEntryID = meeting.EntryID;
                }
                if (!String.IsNullOrWhiteSpace(sInitialContactName) || !String.IsNullOrWhiteSpace(sEmail))
                {
                    data = new DropData();
                    data.EntryID = sEntryID;
                    // The entry ID is set both as the single ID and as the only item of the
                    // EntryIDs list.
                    data.EntryIDs.Add(sEntryID);
                    // Only a "From" header and the name are sent, together with the entry ID, from
                    // which ToDPCData adds the mail's addresses. The email found above is used only
                    // to decide whether to send at all.
                    data.Data = "From\n" + sInitialContactName;
                    DropDataRecordType recordType = DropDataRecordType.Unknown;
                    String dpcData = ToDPCData(data, out recordType);
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToContact, dpcData);
                }
                // The selection state is reset and the item reloaded whether or not a message was
                // sent, so ShowAddContact and the contact view match the current item again.
                AddIn.ResetSelectionChange();
                LoadCurrentItem();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ButtonAddContact_Click()", ex);
            }
        }
        /// <summary>
        /// Runs after an Outlook message operation completes, so the view picks up a contact that
        /// was just created.
        /// </summary>
        private void OutlookMessageHelper_OutlookMessageCompleted(object source, OutlookMessageHelper.OutlookMessageCompletedArgs e)
        {
            LoadCurrentItem();
        }

        /// <summary>
        /// The three follow-up handlers use the displayed record's ID and do nothing when no record
        /// is shown.
        /// </summary>
        private void FollowupControl_FollowupAddEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ContactInfo != null)
                {
                    DPCHelper.AddFollowupEvent(ContactInfo.ID);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "FollowupControl_FollowupAddEvent()", ex);
            }
        }

        private void FollowupControl_FollowupAddCall(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ContactInfo != null)
                {
                    DPCHelper.AddFollowupCall(ContactInfo.ID);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "FollowupControl_FollowupAddCall()", ex);
            }
        }

        private void FollowupControl_FollowupAddTask(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ContactInfo != null)
                {
                    DPCHelper.AddFollowupTask(ContactInfo.ID);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "FollowupControl_FollowupAddTask()", ex);
            }
        }

        /// <summary>
        /// Effects start at None so that a drag failing the check is refused; a valid contact drag
        /// gets Copy.
        /// </summary>
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValidContact(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }
        /// <summary>
        /// The dropped payload is not read; the check in Grid_DragOver only gates the drop. For a
        /// selected contact item a one-row tab-separated record is built, otherwise the add-contact
        /// path runs on the selected mail or meeting.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            DropData data = null;
            try
            {
                Log.d(TAG, "Grid_Drop()");
                if (AddIn.CurrentItem is ContactItem)
                {
                    ContactItem contact = AddIn.CurrentItem as ContactItem;
                    data = new DropData();
                    data.EntryID = contact.EntryID;
                    // Header row with three tab-separated column names. The next lines add one
                    // data row of quoted values, and the Body value holds the business address
                    // after a newline inside its quotes.
                    data.Data = "From\tFromEmail\tBody\n";
                    data.Data += "\"" + contact.FullName + "\"";
                    data.Data += "\t\"" + contact.Email1Address + "\"";
                    data.Data += "\t\"\n" + contact.BusinessAddress + "\"";
                    data.Data += "\n";
                    DropDataRecordType recordType = DropDataRecordType.Unknown;
                    String dpcData = ToDPCData(data, out recordType);
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToContact, dpcData);
                }
                else
                {
                    ButtonAddContact_Click(this, e);
                }
                AddIn.ResetSelectionChange();
                LoadCurrentItem();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ContactInfoControl_DragDrop()", ex);
            }
        }
        /// <summary>
        /// A Preview event tunnels down before child controls handle the wheel, so Ctrl+wheel zooms
        /// anywhere in the control. A positive Delta (wheel forward) zooms in.
        /// </summary>
        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ChangeZoom(e.Delta > 0);
            }
        }
        /// <summary>
        /// Ctrl+0 resets the zoom to 100%, and Ctrl with the main-keyboard plus or minus key steps
        /// it up or down.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.D0)
                    ResetZoom();
                else if (e.Key == Key.OemPlus)
                    ChangeZoom(true);
                else if (e.Key == Key.OemMinus)
                    ChangeZoom(false);
            }
        }
        /// <summary>
        /// Steps by 0.25 and clamps to the range 0.25 to 4. The scale is stored as a whole
        /// percentage and read back through UpdateTransformLayout. Example: ScaleX 1.0 with
        /// bIncrease true gives 1.25, stored as 125; at 4.0 a further increase stays at 4.0, stored
        /// as 400.
        /// </summary>
        public void ChangeZoom(bool bIncrease)
        {
            Log.d(TAG, "ChangeZoom(" + bIncrease + ")");
            double dScale = TransformLayout.ScaleX + (bIncrease ? 0.25 : -0.25);
            if (dScale < 0.25) dScale = 0.25;
            if (dScale > 4) dScale = 4;
            Prefs.App.SetZoomScale(GetZoomPrefName(), (long)(dScale * 100.0));
            UpdateTransformLayout();
            Log.d(TAG, "ChangeZoom() Scale: " + TransformLayout.ScaleX);
        }
        public void ResetZoom()
        {
            Log.d(TAG, "ResetZoom()");
            Prefs.App.SetZoomScale(GetZoomPrefName(), 100);
            UpdateTransformLayout();
        }
        protected void UpdateTransformLayout()
        {
            double scale = 1.0;
            // The stored percentage is divided by 100, so 125 becomes a uniform 1.25 scale on both
            // axes.
            scale = (double)Prefs.App.GetZoomScale(GetZoomPrefName()) / 100.0;
            TransformLayout = new ScaleTransform(scale, scale);
        }
        /// <summary>
        /// One key shared by every instance of this control, so they all use the same zoom.
        /// </summary>
        protected String GetZoomPrefName()
        {
            return nameof(ContactInfoControlWPF) + "_zoom";
        }
        /// <summary>
        /// Marking the event handled stops it from reaching other handlers. BeginInvoke runs the
        /// edit dialog after the current mouse event has finished, and LoadCurrentItem runs once
        /// ShowAsDialog returns so that the view shows the edited record.
        /// </summary>
        private void ContactPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ContactID > 0)
            {
                e.Handled = true;
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    ContactEditPage.ShowAsDialog(null, ContactID);
                    LoadCurrentItem();
                }));
            }
        }

        private void ButtonAddContact_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (IsDragEnterValidContact(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void ButtonAddContact_Drop(object sender, DragEventArgs e)
        {
            Log.d(TAG, "ButtonAddContact_Drop()");
            ButtonAddContact_Click(this, e);
        }

        /// <summary>
        /// The handler is removed before it is added, so repeated navigations leave exactly one
        /// subscription. Parameters come from the extra data passed to Navigate in LoadContactInfo.
        /// </summary>
        private void FrameContactView_Navigated(object sender, NavigationEventArgs e)
        {
            Log.d(TAG, "FrameContactView_Navigated() START");
            ContactPage.MouseLeftButtonDown -= ContactPage_MouseLeftButtonDown;
            ContactPage.MouseLeftButtonDown += ContactPage_MouseLeftButtonDown;
            ContactPage.Parameters = e.ExtraData as PageParameters;
            Log.d(TAG, "FrameContactView_Navigated() END");
        }

        /// <summary>
        /// The three preference handlers rebuild the buttons only for their own setting name and
        /// ignore other changes in the same preference group.
        /// </summary>
        private void Deals_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            if (e.Name.Equals("useDeals"))
            {
                UpdateDragDropButtons();
            }
        }

        /// <summary>
        /// Histories react to the setting named "useDejaJournal", matched with an ordinal,
        /// case-sensitive compare.
        /// </summary>
        private void Histories_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            if (e.Name.Equals("useDejaJournal"))
            {
                UpdateDragDropButtons();
            }
        }

        private void Memos_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            if (e.Name.Equals("useMemos"))
            {
                UpdateDragDropButtons();
            }
        }
        /// <summary>
        /// A database change reloads the background Uri and rotation from MainWindowPage and
        /// rebuilds the image.
        /// </summary>
        private void CurrentApp_DatabaseChanged(Object o, QuaviRex.App.DatabaseChangedArgs e)
        {
            InitializeBackgroundImage();
        }
    }
}
