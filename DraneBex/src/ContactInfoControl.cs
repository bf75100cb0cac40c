/*
 * Hosts an Outlook side panel that turns the current mail or contact into messages for an external
 * program through DPCHelper.SendPipeMessage, and shows the contact details and next follow-up that
 * DPCHelper.QueryContactInfo returns. Email drops on the Calendar, Task, Memo and Journal buttons
 * pass through ToDPCData, which rebuilds the tab-separated drag text with sender, recipient,
 * received-time and body columns taken from the current MailItem. Contact drops on the control
 * itself and the create-contact button send an EmailToContact message. The first non-empty resize
 * sets IsLoaded, builds the hosted WPF detail and follow-up controls and loads the current item;
 * LoadContactInfo does nothing before that. Later resizes are debounced by a three-second timer
 * whose Elapsed handler runs on another thread, so the timer field is guarded by a lock and the
 * layout work is marshalled back through UIThread.
 */
using DraneBex.Helpers;
using DraneBex.WPF;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Drawing;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Timer = System.Timers.Timer;
using Exception = System.Exception;
using Action = System.Action;
using DropData = QuaviRex.Helpers.DropData;

namespace DraneBex
{
    public partial class ContactInfoControl : UserControl
    {
        /// <summary>
        /// Tag passed to every Log call from this control.
        /// </summary>
        const string TAG = "ContactInfoControl";

        /// <summary>
        /// Result kind reported by ToDPCData; only Email causes the button drop handlers to send a
        /// message.
        /// </summary>
        public enum DropDataRecordType
        {
            /// <summary>
            /// The drop was not rebuilt from the current mail item, and its text is returned as
            /// dropped.
            /// </summary>
            Unknown,
            /// <summary>
            /// The drop belongs to the current MailItem, and its table was rebuilt with the extra
            /// mail columns.
            /// </summary>
            Email,
        }

        /// <summary>
        /// Shortcut to the running add-in, which supplies CurrentItem, Theme, ResetSelectionChange
        /// and the CurrentItemChanged event.
        /// </summary>
        private ThisAddIn AddIn
        {
            get { return Globals.ThisAddIn; }
        }

        /// <summary>
        /// Theme of the add-in; LoadTheme returns without changes while it is null.
        /// </summary>
        private ThemeInfo Theme
        {
            get { return AddIn.Theme; }
        }

        /// <summary>
        /// Custom background loaded by LoadSettings; while null, the packaged background resource
        /// is used instead.
        /// </summary>
        Image DPCBackground = null;

        /// <summary>
        /// Icons for the four app buttons, filled by LoadResources in the order the buttons'
        /// ImageIndex values 0 to 3 expect.
        /// </summary>
        ImageList ImageAppIcons;
        /// <summary>
        /// WPF host for the follow-up panel, created on the first AdjustControlSizes call and
        /// placed just above the button panel.
        /// </summary>
        ElementHost HostFollowupControl;
        FollowupControl FollowupControl;

        /// <summary>
        /// Becomes true on the first size change with a non-zero width and height; until then
        /// LoadContactInfo returns at once.
        /// </summary>
        bool IsLoaded = false;
        /// <summary>
        /// Contact data last passed to LoadContactInfo; the follow-up handlers use its ID and do
        /// nothing while it is null.
        /// </summary>
        ContactInfo ContactInfo = null;

        /// <summary>
        /// Pending debounce timer for resizes, or null when no resize is waiting to be applied.
        /// </summary>
        Timer SizeChangeTimer = null;
        /// <summary>
        /// Guards SizeChangeTimer, because the UI thread replaces it while the timer's Elapsed
        /// handler clears it on a pool thread.
        /// </summary>
        private object SizeChangeTimerLock = new object();

        /// <summary>
        /// WPF view of the contact's details, created lazily together with its host in
        /// AdjustControlSizes.
        /// </summary>
        ContactDetailControl ContactDetailControl;
        ElementHost HostContactDetailControl;

        public ContactInfoControl()
        {
            // Designer controls must exist before the drag handlers below are attached to them.
            InitializeComponent();
            buttonCalendar.DragEnter += new DragEventHandler(ButtonEvent_DragEnter);
            buttonCalendar.DragDrop += new DragEventHandler(ButtonEvent_DragDrop);
            buttonTask.DragEnter += new DragEventHandler(ButtonTask_DragEnter);
            buttonTask.DragDrop += new DragEventHandler(ButtonTask_DragDrop);
            buttonMemo.DragEnter += new DragEventHandler(ButtonMemo_DragEnter);
            buttonMemo.DragDrop += new DragEventHandler(ButtonMemo_DragDrop);
            buttonJournal.DragEnter += new DragEventHandler(ButtonJournal_DragEnter);
            buttonJournal.DragDrop += new DragEventHandler(ButtonJournal_DragDrop);
            this.DragEnter += new DragEventHandler(ContactInfoControl_DragEnter);
            this.DragDrop += new DragEventHandler(ContactInfoControl_DragDrop);
            // LoadContactInfo(null) returns immediately here because IsLoaded is still false; the
            // first real load happens on the first resize.
            LoadLocalization();
            LoadTheme();
            LoadContactInfo(null);
            // Every later change of the add-in's current item reloads the panel through
            // LoadCurrentItem.
            AddIn.CurrentItemChanged += AddIn_CurrentItemChanged;
        }

        /// <summary>
        /// Replaces the designer's English captions with the strings App.GetString returns for
        /// these keys; a failure is logged and leaves the remaining captions unchanged.
        /// </summary>
        public void LoadLocalization()
        {
            try
            {
                buttonCalendar.Text = App.GetString("Calendar");
                buttonTask.Text = App.GetString("Task");
                buttonMemo.Text = App.GetString("Memo");
                buttonJournal.Text = App.GetString("Journal");
                labelDragInstructions.Text = App.GetString("DragInstructions");
                buttonCreateContact.Text = App.GetString("CreateContact");
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadLocalization()", ex);
            }
        }

        /// <summary>
        /// Has an empty body, so calling it changes nothing.
        /// </summary>
        public void LoadFromMail(MailItem item)
        {
            
        }

        /// <summary>
        /// Returns the text to send for a drop and reports its kind through recordType. Only when
        /// the add-in's current item is a MailItem whose EntryID equals the drop's is the
        /// tab-separated text parsed, and each row gets From/To/CC/BCC names, their matching
        /// ...Email columns, a UTC Received stamp and the mail body. Any other drop returns
        /// data.Data unchanged as Unknown. If an exception is thrown, it is logged and the method
        /// returns null with Unknown.
        /// </summary>
        private string ToDPCData(DropData data, out DropDataRecordType recordType)
        {
            string dataString = null;
            DropDataRecordType recordTypeTemp = DropDataRecordType.Unknown;

            try
            {
                // CurrentItem may be any Outlook item; the as-cast gives null for non-mail items,
                // which sends them to the else branch.
                MailItem mailItem = Globals.ThisAddIn.CurrentItem as MailItem;

                // Check if it's an email. We need to replace in To and From with email addresses
                if (mailItem != null && data.EntryID.Equals(mailItem.EntryID))
                {

                    CSVParser csvData = new CSVParser();
                    // The drag text is parsed with tab as the field separator; the first row is
                    // then taken as the header names.
                    if (csvData.ParseData(data.Data, null, '\t'))
                    {
                        csvData.MakeFirstRowHeaders();

                        // IndexOfHeader gives a negative index for a missing column; these indices
                        // are later replaced by the ones AddHeader returns.
                        int indexFrom = csvData.IndexOfHeader("From");
                        int indexTo = csvData.IndexOfHeader("To");
                        int indexCC = csvData.IndexOfHeader("CC");
                        int indexBCC = csvData.IndexOfHeader("BCC");
                        int indexFromEmail = csvData.IndexOfHeader("FromEmail");
                        int indexToEmail = csvData.IndexOfHeader("ToEmail");
                        int indexCCEmail = csvData.IndexOfHeader("CCEmail");
                        int indexBCCEmail = csvData.IndexOfHeader("BCCEmail");
                        int indexReceived = csvData.IndexOfHeader("Received");
                        int indexBody = csvData.IndexOfHeader("Body");

                        // Rows counted after MakeFirstRowHeaders, so the header line is not
                        // visited by the loop below.
                        int rows = csvData.Count;

                        int row = 0;
                        var rowData = (System.Collections.Generic.List<string>)null;

                        int j = 0;
                        var toList = new System.Collections.Generic.List<string>();
                        var ccList = new System.Collections.Generic.List<string>();
                        var bccList = new System.Collections.Generic.List<string>();
                        var toEmailList = new System.Collections.Generic.List<string>();
                        var ccEmailList = new System.Collections.Generic.List<string>();
                        var bccEmailList = new System.Collections.Generic.List<string>();

                        string senderName = null;
                        string senderEmail = null;
                        string tempEmail = null;
                        Microsoft.Office.Interop.Outlook.Recipient recipient = null;
                        Microsoft.Office.Interop.Outlook.ExchangeUser tempAddress = null;

                        // Every row is filled from the same current mail item; recipient lists are
                        // cleared per row, but senderName and senderEmail carry over from earlier
                        // rows.
                        for (row = 0; row < rows; row++)
                        {
                            rowData = csvData.GetRow(row);
                            toList.Clear();
                            ccList.Clear();
                            bccList.Clear();
                            toEmailList.Clear();
                            ccEmailList.Clear();
                            bccEmailList.Clear();

                            // get all the To and CC passed
                            for (j = 1; j <= mailItem.Recipients.Count; j++)
                            {
                                // Outlook's Recipients collection is indexed from 1 to Count,
                                // which is why j starts at 1.
                                recipient = mailItem.Recipients[j];
                                switch (recipient.Type)
                                {
                                    // An originator recipient supplies the sender; its Address is
                                    // stored as is, without an Exchange lookup.
                                    case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olOriginator:
                                        senderName = recipient.Name;
                                        senderEmail = recipient.Address;
                                        break;
                                    case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo:
                                        toList.Add(recipient.Name);
                                        tempEmail = recipient.Address;
                                        // For Exchange recipients, Address may not be an SMTP
                                        // address, so PrimarySmtpAddress replaces it when
                                        // GetExchangeUser returns a user.
                                        if (recipient.AddressEntry != null)
                                        {
                                            tempAddress = recipient.AddressEntry.GetExchangeUser();
                                            if (tempAddress != null)
                                            {
                                                tempEmail = tempAddress.PrimarySmtpAddress;
                                            }
                                        }
                                        toEmailList.Add(tempEmail);
                                        break;
                                    case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC:
                                        ccList.Add(recipient.Name);

                                        tempEmail = recipient.Address;
                                        if (recipient.AddressEntry != null)
                                        {
                                            tempAddress = recipient.AddressEntry.GetExchangeUser();
                                            if (tempAddress != null)
                                            {
                                                tempEmail = tempAddress.PrimarySmtpAddress;
                                            }
                                        }
                                        ccEmailList.Add(tempEmail);
                                        break;
                                    case (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC:
                                        bccList.Add(recipient.Name);

                                        tempEmail = recipient.Address;
                                        if (recipient.AddressEntry != null)
                                        {
                                            tempAddress = recipient.AddressEntry.GetExchangeUser();
                                            if (tempAddress != null)
                                            {
                                                tempEmail = tempAddress.PrimarySmtpAddress;
                                            }
                                        }
                                        bccEmailList.Add(tempEmail);
                                        break;
                                }
                            }

                            // Falls back to the mail's own sender fields when the recipients gave
                            // no originator, or gave one with an empty name or address.
                            if (string.IsNullOrEmpty(senderName) || string.IsNullOrEmpty(senderEmail))
                            {
                                senderName = mailItem.SenderName;
                                senderEmail = mailItem.SenderEmailAddress;
                            }

                            // check if headers for our stuff is there and add it
                            if (indexFrom < 0)
                            {
                                // The From column is only added when there is a sender name or
                                // address to put in it.
                                if (!string.IsNullOrEmpty(senderName) || !string.IsNullOrEmpty(senderEmail))
                                {
                                    indexFrom = csvData.AddHeader("From", "");
                                }
                            }
                            if (indexTo < 0 && toList.Count > 0)
                            {
                                indexTo = csvData.AddHeader("To", "");
                            }
                            if (indexCC < 0 && ccList.Count > 0)
                            {
                                indexCC = csvData.AddHeader("CC", "");
                            }
                            if (indexBCC < 0 && bccList.Count > 0)
                            {
                                indexBCC = csvData.AddHeader("BCC", "");
                            }

                            // Each ...Email column is added only when its name column exists, so
                            // the two columns of a pair are filled together below.
                            if (indexFromEmail < 0 && indexFrom >= 0)
                            {
                                indexFromEmail = csvData.AddHeader("FromEmail", "");
                            }
                            if (indexToEmail < 0 && indexTo >= 0)
                            {
                                indexToEmail = csvData.AddHeader("ToEmail", "");
                            }
                            if (indexCCEmail < 0 && indexCC >= 0)
                            {
                                indexCCEmail = csvData.AddHeader("CCEmail", "");
                            }
                            if (indexBCCEmail < 0 && indexBCC >= 0)
                            {
                                indexBCCEmail = csvData.AddHeader("BCCEmail", "");
                            }

                            if (indexFrom >= 0)
                            {
                                // indexFromEmail is non-negative here, because the block above
                                // adds FromEmail whenever From exists.
                                rowData[indexFrom] = senderName;
                                rowData[indexFromEmail] = senderEmail;
                            }
                            if (indexTo >= 0)
                            {
                                // Names and addresses are joined with ";" in the same recipient
                                // order, so the n-th name matches the n-th address.
                                rowData[indexTo] = Utility.ListToString(toList, ";");
                                rowData[indexToEmail] = Utility.ListToString(toEmailList, ";");
                            }
                            if (indexCC >= 0)
                            {
                                rowData[indexCC] = Utility.ListToString(ccList, ";");
                                rowData[indexCCEmail] = Utility.ListToString(ccEmailList, ";");
                            }
                            if (indexBCC >= 0)
                            {
                                rowData[indexBCC] = Utility.ListToString(bccList, ";");
                                rowData[indexBCCEmail] = Utility.ListToString(bccEmailList, ";");
                            }

                            if (indexReceived < 0)
                            {
                                indexReceived = csvData.AddHeader("Received", "");
                            }
                            // Stored in UTC with a fixed pattern; for example, a 09:30 local
                            // receipt in a UTC+2 zone gets 07:30:00 as its time part.
                            rowData[indexReceived] = mailItem.ReceivedTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");

                            if (indexBody < 0)
                            {
                                indexBody = csvData.AddHeader("Body", "");
                            }
                            rowData[indexBody] = mailItem.Body;
                        }
                    }

                    // Runs even if ParseData returned false, so the result is then whatever
                    // csvData holds, still tagged Email.
                    dataString = csvData.ToTableString('\t', "\r\n");
                    recordTypeTemp = DropDataRecordType.Email;
                }
                else
                {
                    // Drops not tied to the current mail item pass through unchanged.
                    dataString = data.Data;
                    recordTypeTemp = DropDataRecordType.Unknown;
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ToDPCData()", ex);
            }
            recordType = recordTypeTemp;
            return dataString;
        }

        /// <summary>
        /// Accepts a drag whose Unicode text contains "To" or "From" followed by a tab, in any
        /// letter case, and only when the source allows copying. Without Unicode text, dataString
        /// is null, IndexOf throws, the exception is logged, and the result stays false.
        /// </summary>
        private bool IsDragEnterValid(DragEventArgs e)
        {
            bool result = false;
            try
            {
                string dataString = e.Data.GetData(DataFormats.UnicodeText) as string;

                // It's an email item being moved
                if (dataString.IndexOf("To\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    dataString.IndexOf("From\t", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    if (e.AllowedEffect.HasFlag(DragDropEffects.Copy))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "IsDragEnterValid()", ex);
            }
            return result;
        }

        /// <summary>
        /// Contact variant of IsDragEnterValid: accepts text containing a "Full Name" or "File As"
        /// header followed by a tab, in any case, when copying is allowed; a failure logs under the
        /// IsDragEnterValid() label and returns false.
        /// </summary>
        private bool IsDragEnterValidContact(DragEventArgs e)
        {
            bool result = false;
            try
            {
                string dataString = e.Data.GetData(DataFormats.UnicodeText) as string;

                if (dataString.IndexOf("Full Name\t", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    dataString.IndexOf("File As\t", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    if (e.AllowedEffect.HasFlag(DragDropEffects.Copy))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "IsDragEnterValid()", ex);
            }
            return result;
        }

        /// <summary>
        /// Sets Copy only for valid drags; otherwise Effect stays as the framework set it, so the
        /// button does not accept the drop.
        /// </summary>
        private void ButtonEvent_DragEnter(object sender, DragEventArgs e)
        {
            if (IsDragEnterValid(e))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Rebuilds the dropped mail with ToDPCData and sends it as EmailToEvent only when it was
        /// recognised as the current mail item; the add-in's selection state is reset for every
        /// drop.
        /// </summary>
        private void ButtonEvent_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                DropDataRecordType recordType = DropDataRecordType.Unknown;
                var data = ToDPCData(new DropData(e.Data), out recordType);
                if (recordType == DropDataRecordType.Email)
                {
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToEvent, data);
                }

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ButtonEvent_DragDrop()", ex);
            }
        }

        private void ButtonTask_DragEnter(object sender, DragEventArgs e)
        {
            if (IsDragEnterValid(e))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Same flow as the Calendar drop, but the rebuilt mail is sent as EmailToTask.
        /// </summary>
        private void ButtonTask_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                DropDataRecordType recordType = DropDataRecordType.Unknown;
                var data = ToDPCData(new DropData(e.Data), out recordType);
                if (recordType == DropDataRecordType.Email)
                {
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToTask, data);
                }

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ButtonTask_DragDrop()", ex);
            }
        }

        private void ButtonMemo_DragEnter(object sender, DragEventArgs e)
        {
            if (IsDragEnterValid(e))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Same flow as the Calendar drop, but the rebuilt mail is sent as EmailToMemo.
        /// </summary>
        private void ButtonMemo_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                DropDataRecordType recordType = DropDataRecordType.Unknown;
                var data = ToDPCData(new DropData(e.Data), out recordType);
                if (recordType == DropDataRecordType.Email)
                {
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToMemo, data);
                }

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ButtonMemo_DragDrop()", ex);
            }
        }

        private void ButtonJournal_DragEnter(object sender, DragEventArgs e)
        {
            if (IsDragEnterValid(e))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Same flow as the Calendar drop, but the Journal button sends EmailToHistory.
        /// </summary>
        private void ButtonJournal_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                DropDataRecordType recordType = DropDataRecordType.Unknown;
                var data = ToDPCData(new DropData(e.Data), out recordType);
                if (recordType == DropDataRecordType.Email)
                {
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToHistory, data);
                }

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ButtonJournal_DragDrop()", ex);
            }
        }

        /// <summary>
        /// The control itself accepts contact drags; the app buttons accept only the mail-shaped
        /// drags checked by IsDragEnterValid.
        /// </summary>
        private void ContactInfoControl_DragEnter(object sender, DragEventArgs e)
        {
            if (IsDragEnterValidContact(e))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Ignores the dropped data and builds a one-row table from the add-in's current
        /// ContactItem instead: headers From, FromEmail and Body, with the full name, first email
        /// address and a quoted body that starts with a newline followed by the business address.
        /// Nothing is sent if the current item is not a contact.
        /// </summary>
        private void ContactInfoControl_DragDrop(object sender, DragEventArgs e)
        {
            DropData dropData = null;
            try
            {
                if (AddIn.CurrentItem is ContactItem)
                {
                    ContactItem contactItem = AddIn.CurrentItem as ContactItem;
                    dropData = new DropData();
                    dropData.EntryID = contactItem.EntryID;
                    dropData.Data = "From\tFromEmail\tBody\n";
                    dropData.Data += "\"" + contactItem.FullName + "\"";
                    dropData.Data += "\t\"" + contactItem.Email1Address + "\"";
                    dropData.Data += "\t\"\n" + contactItem.BusinessAddress + "\"";
                    dropData.Data += "\n";

                    DropDataRecordType recordType = DropDataRecordType.Unknown;
                    // The current item is a ContactItem, so ToDPCData's MailItem cast is null and
                    // the text comes back unchanged; it is sent whatever recordType is.
                    var convertedData = ToDPCData(dropData, out recordType);
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToContact, convertedData);
                    
                }

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "ContactInfoControl_DragDrop()", ex);
            }
        }


        /// <summary>
        /// Builds a one-column From table holding the current mail's sender name, then sends it as
        /// EmailToContact. Its EntryID equals the current mail's, so ToDPCData takes the mail
        /// branch and adds recipient, received-time and body columns. Nothing is sent when the
        /// current item is not a MailItem.
        /// </summary>
        private void buttonCreateContact_Click(object sender, EventArgs e)
        {
            DropData dropData = null;
            MailItem mailItem = null;
            try
            {
                if (AddIn.CurrentItem is MailItem)
                {
                    mailItem = AddIn.CurrentItem as MailItem;
                    dropData = new DropData();
                    dropData.EntryID = mailItem.EntryID;
                    dropData.EntryIDs.Add(mailItem.EntryID);
                    dropData.Data = "From\n" + mailItem.SenderName;

                    DropDataRecordType recordType = DropDataRecordType.Unknown;
                    var convertedData = ToDPCData(dropData, out recordType);
                    DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.EmailToContact, convertedData);

                }

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "buttonCreateContact_Click()", ex);
            }
        }

        /// <summary>
        /// A plain click sends an Event message with no payload; the drag-drop path is what carries
        /// mail data.
        /// </summary>
        private void buttonEvent_Click(object sender, EventArgs e)
        {
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Event, null);

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "buttonEvent_Click()", ex);
            }
        }

        /// <summary>
        /// Click counterpart of the Task drop: sends Task with no payload and resets the selection
        /// state.
        /// </summary>
        private void buttonTask_Click(object sender, EventArgs e)
        {
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Task, null);

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "buttonTask_Click()", ex);
            }
        }

        /// <summary>
        /// Click counterpart of the Memo drop: sends Memo with no payload and resets the selection
        /// state.
        /// </summary>
        private void buttonMemo_Click(object sender, EventArgs e)
        {
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.Memo, null);

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "buttonMemo_Click()", ex);
            }
        }

        /// <summary>
        /// The Journal button's click sends History with no payload, to match the EmailToHistory
        /// message its drop sends.
        /// </summary>
        private void buttonJournal_Click(object sender, EventArgs e)
        {
            try
            {
                DPCHelper.SendPipeMessage(DPCHelper.OutlookMessage.History, null);

                AddIn.ResetSelectionChange();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "buttonJournal_Click()", ex);
            }
        }

        /// <summary>
        /// Ignores sizes with a zero dimension. The background is only created here while none is
        /// set; later rescaling is left to the timer. The first real size triggers the initial
        /// layout and item load. After that, each resize replaces the pending timer with a fresh
        /// three-second one, so a burst of resizes at 0, 1 and 2 seconds produces one relayout at
        /// about 5 seconds.
        /// </summary>
        private void ContactInfoControl_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.Size.Width > 0 && this.Size.Height > 0)
                {
                    if (this.BackgroundImage == null)
                    {
                        if (DPCBackground != null)
                        {
                            this.BackgroundImage = ImageHelper.ResizeImage(DPCBackground, this.Size);
                        }
                        else
                        {
                            // The resource image is disposed once ResizeImage has produced the
                            // background.
                            using (Image background = Properties.Resources.background)
                            {
                                this.BackgroundImage = ImageHelper.ResizeImage(background, this.Size);
                            }
                        }
                    }

                    if (!IsLoaded)
                    {
                        IsLoaded = true;
                        AdjustControlSizes();
                        LoadCurrentItem();
                    }
                    else
                    {
                        lock (SizeChangeTimerLock)
                        {
                            if (SizeChangeTimer == null)
                            {

                                SizeChangeTimer = new Timer(3000);
                                SizeChangeTimer.Elapsed += SizeChangeTimer_Elapsed;
                                SizeChangeTimer.Enabled = true;
                                SizeChangeTimer.Start();
                            }
                            else
                            {
                                // Restart timer
                                SizeChangeTimer.Stop();
                                // The old timer is stopped and unhooked before it is replaced, so
                                // only the newest timer can fire the relayout.
                                SizeChangeTimer.Elapsed -= SizeChangeTimer_Elapsed;
                                SizeChangeTimer = new Timer(3000);
                                SizeChangeTimer.Elapsed += SizeChangeTimer_Elapsed;
                                SizeChangeTimer.Enabled = true;
                                SizeChangeTimer.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "SizeChanged()", ex);
            }
        }

        /// <summary>
        /// Runs on a timer thread: under the lock it stops and clears the timer so the next resize
        /// starts a new one, then queues the background rebuild and AdjustControlSizes onto the UI
        /// thread.
        /// </summary>
        private void SizeChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (SizeChangeTimerLock)
                {
                    SizeChangeTimer.Stop();
                    SizeChangeTimer.Elapsed -= SizeChangeTimer_Elapsed;
                    SizeChangeTimer = null;

                    UIThread(() =>
                    {
                        // Saved so the previous background can be disposed after the new one is
                        // assigned, but not if it is the same object.
                        Image oldBackground = this.BackgroundImage;
                        if (DPCBackground != null)
                        {
                            this.BackgroundImage = ImageHelper.ResizeImage(DPCBackground, this.Size);
                        }
                        else
                        {
                            using (Image background = Properties.Resources.background)
                            {
                                this.BackgroundImage = ImageHelper.ResizeImage(background, this.Size);
                            }
                        }
                        if (oldBackground != null && oldBackground != this.BackgroundImage)
                        {
                            oldBackground.Dispose();
                        }
                        AdjustControlSizes();
                    });
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "SizeChangeTimer_Elapsed()", ex);
            }
        }

        /// <summary>
        /// Runs code on the control's UI thread: from another thread it is queued with BeginInvoke
        /// and this method returns without waiting; on the UI thread it runs at once. Exceptions
        /// thrown while queuing or running inline are logged, not rethrown.
        /// </summary>
        public void UIThread(Action code)
        {
            try
            {
                if (this.InvokeRequired)
                    this.BeginInvoke(code);
                else
                    code.Invoke();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "UIThread()", ex);
            }
        }


        /// <summary>
        /// Creates the hosted follow-up and contact-detail controls on first use, then lays them
        /// out. The follow-up host sits 10 pixels above the button panel, and the detail host may
        /// grow only down to 10 pixels above the follow-up host. Example: panel Top 820 and
        /// follow-up height 120 give follow-up Top 690; with detail Top 24 its maximum height is
        /// 690 - 24 - 10 = 656.
        /// </summary>
        private void AdjustControlSizes()
        {
            try
            {
                if (FollowupControl == null)
                {
                    HostFollowupControl = new ElementHost();
                    FollowupControl = new FollowupControl();

                    // Provisional position only; the final Top is recomputed below once the host's
                    // auto-sized height is known.
                    HostFollowupControl.Top = flowLayoutPanelButtons.Top - 50;

                    HostFollowupControl.Child = FollowupControl;
                    HostFollowupControl.AutoSize = true;
                    HostFollowupControl.BackColor = Color.Transparent;
                    this.Controls.Add(HostFollowupControl);

                    FollowupControl.FollowupClicked += FollowupControl_FollowupClicked;
                    FollowupControl.FollowupAddEvent += FollowupControl_FollowupAddEvent;
                    FollowupControl.FollowupAddTask += FollowupControl_FollowupAddTask;
                    FollowupControl.FollowupAddCall += FollowupControl_FollowupAddCall;

                    // Subscribed last; when the follow-up content resizes its host, the whole
                    // layout is recomputed through this method again.
                    HostFollowupControl.SizeChanged += HostFollowupControl_SizeChanged;
                }

                if (ContactDetailControl == null)
                {
                    HostContactDetailControl = new ElementHost();
                    ContactDetailControl = new ContactDetailControl();

                    HostContactDetailControl.Child = ContactDetailControl;
                    HostContactDetailControl.AutoSize = true;
                    HostContactDetailControl.Top = buttonCreateContact.Top;
                    HostContactDetailControl.BackColor = Theme.ColorPanelBackground;
                    this.Controls.Add(HostContactDetailControl);
                }

                // Button heights are set first because the follow-up host's position below depends
                // on the button panel's Top.
                AdjustButtonHeights();

                HostFollowupControl.Top = flowLayoutPanelButtons.Top - HostFollowupControl.Height - 10;

                // Both hosts are stretched to the control's full width; only the detail host's
                // height is capped.
                HostContactDetailControl.MinimumSize = new Size(this.Size.Width, 0);
                HostContactDetailControl.MaximumSize = new Size(this.Size.Width, HostFollowupControl.Top - HostContactDetailControl.Top - 10);

                HostFollowupControl.MinimumSize = new Size(this.Size.Width, 0);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "AdjustControlSizes()", ex);
            }
        }

        /// <summary>
        /// Recomputes layout when the follow-up content resizes its host; AdjustControlSizes can
        /// set the host's MinimumSize, which may raise this event again.
        /// </summary>
        private void HostFollowupControl_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                AdjustControlSizes();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "HostFollowupControl_SizeChanged()", ex);
            }
        }

        /// <summary>
        /// Shows the contact panels for contactInfo, or hides them when it is null or the current
        /// item is neither a mail nor a contact. In the hidden case, the create-contact button
        /// stays visible only for mail. When ContactInfo was null on entry and a contact is given,
        /// the method calls itself once more; by then ContactInfo is set, so it goes no deeper.
        /// </summary>
        private void LoadContactInfo(ContactInfo contactInfo)
        {
            if (!IsLoaded)
            {
                return;
            }

            bool resumeLayout = false;
            // Captured before ContactInfo is overwritten; it decides whether the second pass at
            // the end runs.
            bool loadInfo = this.ContactInfo == null;

            try
            {
                bool isContactOrEmail = AddIn.CurrentItem is MailItem || AddIn.CurrentItem is ContactItem;

                // Stored even when the panels are about to be hidden, so the follow-up add
                // handlers see null and do nothing.
                this.ContactInfo = contactInfo;
                if (contactInfo == null || !isContactOrEmail)
                {
                    if (HostContactDetailControl != null)
                    {
                        HostContactDetailControl.Visible = false;
                    }
                    buttonCreateContact.Visible = AddIn.CurrentItem is MailItem;
                    if (HostFollowupControl != null)
                    {
                        HostFollowupControl.Visible = false;
                        // Clearing NextAction makes the follow-up click handler skip opening
                        // anything.
                        FollowupControl.NextAction = null;
                    }
                    this.ResumeLayout();
                    return;
                }

                buttonCreateContact.Visible = false;

                if (ContactDetailControl != null)
                {
                    ContactDetailControl.ContactData = this.ContactInfo;

                    // Turning AutoSize off and on again makes the host remeasure the WPF content
                    // after the data changed.
                    HostContactDetailControl.AutoSize = false;  // This will force the auto size to reload
                    HostContactDetailControl.AutoSize = true;
                    HostContactDetailControl.Visible = true;
                }

                if (HostFollowupControl != null)
                {
                    FollowupControl.NextAction = contactInfo.NextAction;

                    HostFollowupControl.Visible = true;
                    HostFollowupControl.AutoSize = false;
                    HostFollowupControl.AutoSize = true;

                    // The follow-up host's new height moves it and the detail host's height cap,
                    // so layout is redone.
                    AdjustControlSizes();
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadContactInfo()", ex);
                if (resumeLayout)
                {
                    this.ResumeLayout();
                }
            }

            if (loadInfo && contactInfo != null)
            {
                LoadContactInfo(contactInfo);
            }
        }

        /// <summary>
        /// Raised by the add-in when the selected Outlook item changes.
        /// </summary>
        private void AddIn_CurrentItemChanged(object sender, EventArgs e)
        {
            LoadCurrentItem();
        }

        /// <summary>
        /// Picks a name and email from the current item: a contact's full name with its first
        /// non-blank address among Email1, Email2 and Email3, or a mail's sender name and address.
        /// Any other item leaves both null, and the query still runs with nulls. The result, which
        /// may be null, is passed to LoadContactInfo.
        /// </summary>
        private void LoadCurrentItem()
        {
            string name = null;
            string email = null;
            ContactInfo contactInfo = null;
            try
            {
                if (AddIn.CurrentItem is ContactItem)
                {
                    ContactItem contactItem = AddIn.CurrentItem as ContactItem;

                    name = contactItem.FullName;
                    email = contactItem.Email1Address;
                    if (string.IsNullOrWhiteSpace(email))
                    {
                        email = contactItem.Email2Address;
                    }
                    if (string.IsNullOrWhiteSpace(email))
                    {
                        email = contactItem.Email3Address;
                    }
                }
                else if (AddIn.CurrentItem is MailItem)
                {
                    MailItem mailItem = AddIn.CurrentItem as MailItem;

                    name = mailItem.SenderName;
                    email = mailItem.SenderEmailAddress;
                }

                Log.d(TAG, "QueryContactInfo() START");
                contactInfo = DPCHelper.QueryContactInfo(name, email);
                Log.d(TAG, "QueryContactInfo() END");

                LoadContactInfo(contactInfo);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadCurrentItem()", ex);
            }
        }

        /// <summary>
        /// Does nothing for null settings. A non-empty BackgroundFile that exists replaces
        /// DPCBackground and disposes the previous image. The new image is shown when the
        /// background is next rebuilt, which happens after the resize debounce timer fires. The
        /// theme colours are reapplied either way.
        /// </summary>
        public void LoadSettings(SettingsInfo settings)
        {
            if (settings == null)
            {
                return;
            }
            try
            {
                if (!string.IsNullOrEmpty(settings.BackgroundFile))
                {
                    if (File.Exists(settings.BackgroundFile))
                    {
                        Image oldDPCBackground = DPCBackground;
                        DPCBackground = Image.FromFile(settings.BackgroundFile);
                        if (oldDPCBackground != null)
                        {
                            oldDPCBackground.Dispose();
                        }
                    }
                }

                LoadTheme();
            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadSettings()", ex);
            }
        }

        /// <summary>
        /// Colours the label and app buttons from the current theme. The hosted WPF controls are
        /// only recoloured once AdjustControlSizes has created them; until then they are skipped.
        /// </summary>
        public void LoadTheme()
        {
            if (Theme == null) return;
            
            try
            {
                labelDragInstructions.BackColor = Theme.ColorPanelBackground;
                labelDragInstructions.ForeColor = Theme.ColorTextForeground;

                // The button panel is kept transparent so the control's background image shows
                // between the buttons.
                flowLayoutPanelButtons.BackColor = Color.Transparent;
                buttonCalendar.BackColor = Theme.ColorAppButtonBackground;
                buttonTask.BackColor = Theme.ColorAppButtonBackground;
                buttonMemo.BackColor = Theme.ColorAppButtonBackground;
                buttonJournal.BackColor = Theme.ColorAppButtonBackground;
                buttonCalendar.ForeColor = Theme.ColorAppButtonForeground;
                buttonTask.ForeColor = Theme.ColorAppButtonForeground;
                buttonMemo.ForeColor = Theme.ColorAppButtonForeground;
                buttonJournal.ForeColor = Theme.ColorAppButtonForeground;

                if (HostContactDetailControl != null)
                {
                    HostContactDetailControl.BackColor = Theme.ColorPanelBackground;
                }

                if (HostFollowupControl != null)
                {
                    HostFollowupControl.BackColor = Color.Transparent;
                }


            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadTheme()", ex);
            }
        }

        /// <summary>
        /// Builds the 52x52 icon list and points each app button at its icon. The add order must
        /// stay Calendar, Tasks, Notepad, Journal, because the buttons' ImageIndex values 0 to 3
        /// refer to these positions. Border sizes are set to zero so the flat buttons show no
        /// outline.
        /// </summary>
        public void LoadResources()
        {
            try
            {
                ImageAppIcons = new ImageList();
                ImageAppIcons.ImageSize = new Size(52, 52);
                ImageAppIcons.Images.Add(Properties.Resources.main_calendar);
                ImageAppIcons.Images.Add(Properties.Resources.main_tasks);
                ImageAppIcons.Images.Add(Properties.Resources.main_notepad);
                ImageAppIcons.Images.Add(Properties.Resources.main_journal);

                buttonCalendar.ImageList = ImageAppIcons;
                buttonCalendar.ImageIndex = 0;
                buttonCalendar.FlatAppearance.BorderSize = 0;
                buttonTask.ImageList = ImageAppIcons;
                buttonTask.ImageIndex = 1;
                buttonTask.FlatAppearance.BorderSize = 0;
                buttonMemo.ImageList = ImageAppIcons;
                buttonMemo.ImageIndex = 2;
                buttonMemo.FlatAppearance.BorderSize = 0;
                buttonJournal.ImageList = ImageAppIcons;
                buttonJournal.ImageIndex = 3;
                buttonJournal.FlatAppearance.BorderSize = 0;

            }
            catch (Exception ex)
            {
                Log.e(TAG, "LoadResources()", ex);
            }
        }


        /// <summary>
        /// Opens the follow-up currently shown, if any; LoadContactInfo sets NextAction to null
        /// when no contact is shown.
        /// </summary>
        private void FollowupControl_FollowupClicked(object source, FollowupControl.FollowupItemArgs e)
        {
            Log.d(TAG, "FollowupClicked()");
            try
            {
                if (FollowupControl.NextAction != null)
                {
                    DPCHelper.OpenFollowup(FollowupControl.NextAction);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "FollowupClicked()", ex);
            }
        }

        /// <summary>
        /// Asks for a follow-up call for the loaded contact's ID; ignored while no contact is
        /// loaded.
        /// </summary>
        private void FollowupControl_FollowupAddCall(object sender, System.Windows.RoutedEventArgs e)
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

        /// <summary>
        /// Asks for a follow-up task for the loaded contact's ID; ignored while no contact is
        /// loaded.
        /// </summary>
        private void FollowupControl_FollowupAddTask(object sender, System.Windows.RoutedEventArgs e)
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
        /// Asks for a follow-up event for the loaded contact's ID; ignored while no contact is
        /// loaded.
        /// </summary>
        private void FollowupControl_FollowupAddEvent(object sender, System.Windows.RoutedEventArgs e)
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

        /// <summary>
        /// Gives each button in the panel the same height: 101 pixels each, unless all of them
        /// together would exceed a third of the control's height, with integer division and a floor
        /// of 50. With four buttons: height 1252 gives 1252/3 = 417, above 404, so 101 each; height
        /// 600 gives 200/4 = 50; height 300 gives 100/4 = 25, raised to 50. The label is not a
        /// Button and keeps its own size.
        /// </summary>
        private void AdjustButtonHeights()
        {
            try
            {
                if (flowLayoutPanelButtons.Height > 0
                    && this.Size.Height > 0)
                {
                    // Matches the 101-pixel button height set in the designer, so a tall control
                    // keeps the designed size.
                    int maxButtonHeight = 101;
                    int minButtonHeight = 50;
                    int totalButtons = 0;
                    int maxButtonsHeight = 0;
                    int newButtonHeight = 0;


                    var buttonList = new System.Collections.Generic.List<Button>();
                    foreach (var item in flowLayoutPanelButtons.Controls)
                    {
                        if (item is Button)
                        {
                            buttonList.Add(item as Button);
                        }
                    }


                    totalButtons = buttonList.Count;
                    maxButtonsHeight = maxButtonHeight * buttonList.Count;

                    // Size down so our buttons don't take up the entire parent display
                    if (maxButtonsHeight > this.Size.Height / 3)
                    {
                        maxButtonsHeight = this.Size.Height / 3;
                    }

                    newButtonHeight = maxButtonsHeight / totalButtons;
                    if (newButtonHeight < minButtonHeight)
                    {
                        newButtonHeight = minButtonHeight;
                    }
                    if (newButtonHeight > maxButtonHeight)
                    {
                        newButtonHeight = maxButtonHeight;
                    }

                    foreach (var item in buttonList)
                    {
                        item.Height = newButtonHeight;
                    }

                    // The panel may be as wide as the control and at least that wide, so its
                    // auto-size cannot shrink its width.
                    flowLayoutPanelButtons.MaximumSize = new Size(this.Size.Width, this.Size.Height);
                    flowLayoutPanelButtons.MinimumSize = new Size(this.Size.Width, 0);

                    // Only the first button gets a minimum width; in the top-down flow this widens
                    // the panel column, and the other buttons fill it through their Left and Right
                    // anchors.
                    buttonCalendar.MinimumSize = new Size(flowLayoutPanelButtons.MaximumSize.Width - buttonCalendar.Margin.Left - buttonCalendar.Margin.Right, 0);

                    labelDragInstructions.MinimumSize = new Size(flowLayoutPanelButtons.MaximumSize.Width - buttonCalendar.Margin.Left - buttonCalendar.Margin.Right, 0);
                    // The label's height is capped at the panel's current height so its wrapped
                    // text cannot make it taller than the panel.
                    labelDragInstructions.MaximumSize = new Size(labelDragInstructions.MinimumSize.Width, flowLayoutPanelButtons.Height);




                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "AdjustButtonHeights()", ex);
            }

        }

        /// <summary>
        /// The button panel auto-sizes and is anchored to the bottom, so changing the button
        /// heights resizes it, which runs this handler again until the heights stop changing.
        /// </summary>
        private void flowLayoutPanelButtons_SizeChanged(object sender, EventArgs e)
        {
            AdjustButtonHeights();
        }
    }
}
