using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using QuaviRex.Database;
using QuaviRex.Dialogs;
using QuaviRex.Pages;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// The program's side of the link with the Outlook add-in: the add-in's registration with
    /// Outlook, and the handling of the requests the add-in sends (in process when it hosts the
    /// program as a library, else through the pipe listener). Mails arrive as the add-in's
    /// tab-separated table (header row, then one row per mail: From, FromEmail, To, CC, Subject,
    /// Received as UTC "yyyy-MM-dd HH:mm:ss", Body ...); replies are newline-separated fields.
    /// </summary>
    public static class OutlookMessageHelper
    {
        private const string TAG = "OutlookMessageHelper";

        /// <summary>
        /// Same values, in the same order, as the add-in's DPCHelper.OutlookMessage.
        /// </summary>
        public enum OutlookMessage
        {
            None,
            EmailToContact,
            EmailToEvent,
            EmailToTask,
            EmailToMemo,
            EmailToHistory,
            Contact,
            Event,
            Task,
            Memo,
            History,
            Deal,
            Expense,
            QueryContactInfo,
            QuerySettingsInfo,
            OpenFollowup,
            FollowupAddEvent,
            FollowupAddTask,
            FollowupAddCall,
            EditContact,
            Refresh,
            EmailToDeal
        };

        public class OutlookMessageCompletedArgs : EventArgs
        {
            public OutlookMessage Message;
            public OutlookMessageCompletedArgs(OutlookMessage message)
            {
                Message = message;
            }
        }
        public delegate void OutlookMessageCompletedHandler(object source, OutlookMessageCompletedArgs e);

        /// <summary>
        /// Raised after a request that opened or changed a record has been handled.
        /// </summary>
        public static event OutlookMessageCompletedHandler OutlookMessageCompleted;

        #region Add-in registration

        /// <summary>
        /// Name under which the add-in (assembly DraneBex) is registered with Outlook.
        /// </summary>
        private const string ADDIN_NAME = "DraneBex";
        private const int LOAD_BEHAVIOR_LOAD_AT_STARTUP = 3;
        private const int LOAD_BEHAVIOR_DO_NOT_LOAD = 2;

        public static string OutlookAddinRegistryKey
        {
            get { return @"Software\Microsoft\Office\Outlook\Addins\" + ADDIN_NAME; }
        }

        /// <summary>
        /// The add-in is installed beside the program.
        /// </summary>
        public static string OutlookAddinPath
        {
            get { return App.AppPath; }
        }

        /// <summary>
        /// The add-in's deployment manifest.
        /// </summary>
        public static string OutlookAddinPathAndFileName
        {
            get { return string.IsNullOrEmpty(OutlookAddinPath) ? null : Path.Combine(OutlookAddinPath, ADDIN_NAME + ".vsto"); }
        }

        /// <summary>
        /// Manifest of a developer build, in the Debug folder beside the installed one.
        /// </summary>
        private static string OutlookAddinDebugPathAndFileName
        {
            get { return string.IsNullOrEmpty(OutlookAddinPath) ? null : Path.Combine(OutlookAddinPath, "Debug", ADDIN_NAME + ".vsto"); }
        }

        private static string ToManifestValue(string sFile)
        {
            return new Uri(sFile).AbsoluteUri + "|vstolocal";
        }

        /// <summary>
        /// Whether Outlook loads the add-in at start-up (LoadBehavior 3); setting false leaves it
        /// registered but not loaded (2).
        /// </summary>
        public static bool OutlookAddinEnabled
        {
            get
            {
                return RegistryHelper.GetInt(Registry.CurrentUser, OutlookAddinRegistryKey, "LoadBehavior", 0) == LOAD_BEHAVIOR_LOAD_AT_STARTUP;
            }
            set
            {
                Log.d(TAG, "OutlookAddinEnabled = " + value);
                RegistryHelper.SetInt(Registry.CurrentUser, OutlookAddinRegistryKey, "LoadBehavior", value ? LOAD_BEHAVIOR_LOAD_AT_STARTUP : LOAD_BEHAVIOR_DO_NOT_LOAD);
            }
        }

        /// <summary>
        /// Whether Outlook loads the developer build of the add-in. Setting it points the
        /// registration's manifest at that build or back at the installed one; it is left
        /// unchanged when the target manifest does not exist.
        /// </summary>
        public static bool IsDebugDll
        {
            get
            {
                string sDebug = OutlookAddinDebugPathAndFileName;
                string sManifest = RegistryHelper.GetString(Registry.CurrentUser, OutlookAddinRegistryKey, "Manifest", null);
                return sDebug != null && sManifest != null && sManifest.StartsWith(new Uri(sDebug).AbsoluteUri, StringComparison.InvariantCultureIgnoreCase);
            }
            set
            {
                string sFile = value ? OutlookAddinDebugPathAndFileName : OutlookAddinPathAndFileName;
                if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                {
                    Log.d(TAG, "IsDebugDll not changed, missing " + sFile);
                    return;
                }
                RegistryHelper.SetString(Registry.CurrentUser, OutlookAddinRegistryKey, "Manifest", ToManifestValue(sFile));
            }
        }

        /// <summary>
        /// The Outlook edition, Pro and the Outlook-only brand include the add-in; the other
        /// editions may only try it.
        /// </summary>
        public static bool IsOutlookAddinSupportedInProduct
        {
            get
            {
                if (Product.IsOutlookAddinOnly)
                    return true;
                Registration.ProductId product = Registration.Product;
                return product == Registration.ProductId.Outlook || product == Registration.ProductId.Pro;
            }
        }

        public static bool IsOutlookRunning
        {
            get
            {
                try
                {
                    return Process.GetProcessesByName("OUTLOOK").Length > 0;
                }
                catch (Exception e)
                {
                    Log.d(TAG, "IsOutlookRunning", e);
                    return false;
                }
            }
        }

        private static int _IsWindowsStoreOutlook = -1;
        /// <summary>
        /// True when the installed Outlook is the Microsoft Store package (its program path lies in
        /// WindowsApps); such an Outlook can only reach files under Documents.
        /// </summary>
        public static bool IsWindowsStoreOutlook
        {
            get
            {
                if (_IsWindowsStoreOutlook == -1)
                {
                    string sPath = RegistryHelper.GetString(RegistryHelper.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", "", null);
                    _IsWindowsStoreOutlook = (sPath != null && sPath.IndexOf(@"\WindowsApps\", StringComparison.InvariantCultureIgnoreCase) >= 0) ? 1 : 0;
                }
                return _IsWindowsStoreOutlook == 1;
            }
        }

        public static void LaunchOutlook()
        {
            try
            {
                Process.Start("outlook.exe");
            }
            catch (Exception e)
            {
                Log.e(TAG, "LaunchOutlook()", e);
            }
        }

        #endregion

        #region Requests from the add-in

        /// <summary>
        /// Handles one request of the add-in. Queries return their reply; requests that open a
        /// record editor return null once the editor closes, then raise OutlookMessageCompleted.
        /// Editors are shown on the UI thread whatever thread calls.
        /// </summary>
        public static string OnOutlookMessage(OutlookMessage message, string sData)
        {
            Log.d(TAG, "OnOutlookMessage(" + message.ToString() + ")");
            string sResult = null;
            try
            {
                switch (message)
                {
                    case OutlookMessage.QueryContactInfo:
                        return QueryContactInfo(sData);
                    case OutlookMessage.QuerySettingsInfo:
                        return QuerySettingsInfo();
                    case OutlookMessage.Refresh:
                        if (!string.IsNullOrWhiteSpace(sData))
                            App.DB?.SendTableChanged(sData.Trim());
                        return null;
                    case OutlookMessage.None:
                        return null;
                }

                RunOnUIThread(() =>
                {
                    switch (message)
                    {
                        case OutlookMessage.EmailToContact:
                            foreach (MailData mail in ParseMails(sData))
                                EditContact(mail.ContactName, mail.ContactEmail, mail.Sent ? null : mail.Body);
                            break;
                        case OutlookMessage.EditContact:
                            {
                                List<string> lines = Utility.StringToArray(sData, "\n", false)?.ToList() ?? new List<string>();
                                EditContact(lines.Count > 0 ? lines[0] : null, lines.Count > 1 ? lines[1] : null, null);
                                break;
                            }
                        case OutlookMessage.EmailToEvent:
                        case OutlookMessage.EmailToTask:
                        case OutlookMessage.EmailToMemo:
                        case OutlookMessage.EmailToHistory:
                        case OutlookMessage.EmailToDeal:
                            foreach (MailData mail in ParseMails(sData))
                                ShowNewRecord(ToRecordType(message), MailToParameters(mail, ToRecordType(message)));
                            break;
                        case OutlookMessage.Contact:
                        case OutlookMessage.Event:
                        case OutlookMessage.Task:
                        case OutlookMessage.Memo:
                        case OutlookMessage.History:
                        case OutlookMessage.Deal:
                        case OutlookMessage.Expense:
                            ShowNewRecord(ToRecordType(message), new PageParameters());
                            break;
                        case OutlookMessage.FollowupAddEvent:
                        case OutlookMessage.FollowupAddTask:
                        case OutlookMessage.FollowupAddCall:
                            AddFollowup(message, sData);
                            break;
                        case OutlookMessage.OpenFollowup:
                            OpenFollowup(sData);
                            break;
                    }
                });
            }
            catch (Exception e)
            {
                Log.e(TAG, "OnOutlookMessage(" + message.ToString() + ")", e);
            }

            OutlookMessageCompleted?.Invoke(null, new OutlookMessageCompletedArgs(message));
            return sResult;
        }

        private static void RunOnUIThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        private static BaseTable.RecordType ToRecordType(OutlookMessage message)
        {
            switch (message)
            {
                case OutlookMessage.EmailToEvent:
                case OutlookMessage.Event:
                    return BaseTable.RecordType.Event;
                case OutlookMessage.EmailToTask:
                case OutlookMessage.Task:
                    return BaseTable.RecordType.Task;
                case OutlookMessage.EmailToMemo:
                case OutlookMessage.Memo:
                    return BaseTable.RecordType.Memo;
                case OutlookMessage.EmailToHistory:
                case OutlookMessage.History:
                    return BaseTable.RecordType.History;
                case OutlookMessage.EmailToDeal:
                case OutlookMessage.Deal:
                    return BaseTable.RecordType.Deal;
                case OutlookMessage.Expense:
                    return BaseTable.RecordType.Expense;
                case OutlookMessage.EmailToContact:
                case OutlookMessage.Contact:
                    return BaseTable.RecordType.Contact;
            }
            return BaseTable.RecordType.Unknown;
        }

        /// <summary>
        /// One mail of the add-in's table.
        /// </summary>
        private class MailData
        {
            public string FromName;
            public string FromEmail;
            public string To;
            // The other party: the sender, or for a mail from Sent Items its first recipient.
            public string ContactName;
            public string ContactEmail;
            // From Sent Items: the body's signature is the user's own.
            public bool Sent;
            public string Subject;
            public string Body;
            public DateTime Received = DateTime.MinValue;
        }

        private static List<MailData> ParseMails(string sData)
        {
            List<MailData> mails = new List<MailData>();
            if (string.IsNullOrWhiteSpace(sData))
                return mails;

            CSVParser csv = new CSVParser();
            if (!csv.ParseData(sData, null, '\t'))
                return mails;
            csv.MakeFirstRowHeaders();

            int iFrom = csv.IndexOfHeader("From");
            int iFromEmail = csv.IndexOfHeader("FromEmail");
            int iTo = csv.IndexOfHeader("To");
            int iToEmail = csv.IndexOfHeader("ToEmail");
            int iSentItemFolder = csv.IndexOfHeader("IsSentItemFolder");
            int iSubject = csv.IndexOfHeader("Subject");
            int iBody = csv.IndexOfHeader("Body");
            int iReceived = csv.IndexOfHeader("Received");

            for (int i = 0; i < csv.Count; i++)
            {
                List<string> row = csv.GetRow(i);
                // The add-in writes its cells with \t and \n escaped (its CSVParser.Encode).
                Func<int, string> cell = (index) => (index >= 0 && row != null && index < row.Count) ? CSVParser.Decode(row[index]) : null;

                MailData mail = new MailData();
                mail.FromName = cell(iFrom)?.Trim();
                mail.FromEmail = cell(iFromEmail)?.Trim();
                mail.To = cell(iTo);
                bool bSent = cell(iSentItemFolder) == "1";
                mail.Sent = bSent;
                mail.ContactName = bSent ? cell(iTo)?.Split(';')[0].Trim() : mail.FromName;
                mail.ContactEmail = bSent ? cell(iToEmail)?.Split(';')[0].Trim() : mail.FromEmail;
                mail.Subject = cell(iSubject);
                mail.Body = cell(iBody);
                DateTime dtReceived;
                if (DateTime.TryParseExact(cell(iReceived), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out dtReceived))
                {
                    mail.Received = dtReceived;
                }
                mails.Add(mail);
            }
            return mails;
        }

        /// <summary>
        /// First contact matching the name and/or email address, or 0.
        /// </summary>
        private static long FindContact(string sName, string sEmail)
        {
            if (App.DB == null || (string.IsNullOrWhiteSpace(sName) && string.IsNullOrWhiteSpace(sEmail)))
                return 0;
            List<long> ids = null;
            if (!string.IsNullOrWhiteSpace(sEmail))
                ids = App.DB.FindContact(null, null, sEmail);
            if ((ids == null || ids.Count == 0) && !string.IsNullOrWhiteSpace(sName))
                ids = App.DB.FindContact(sName, null, null);
            return (ids != null && ids.Count > 0) ? ids[0] : 0;
        }

        private static DataRow GetContact(long lContactID)
        {
            if (App.DB == null || lContactID <= 0)
                return null;
            DataTable table = App.DB.Contacts.GetRecord(lContactID);
            return (table != null && table.Rows.Count > 0) ? table.Rows[0] : null;
        }

        /// <summary>
        /// New-record parameters from a mail: its subject, a note of sender, recipients and body,
        /// the other party's contact (ContactName / ContactEmail) as the linked contact, and for
        /// histories the type Email and the received time.
        /// </summary>
        private static PageParameters MailToParameters(MailData mail, BaseTable.RecordType recordType)
        {
            PageParameters pp = new PageParameters();
            pp[BasePage.PARAMETER_SUBJECT] = mail.Subject ?? "";

            List<string> noteLines = new List<string>();
            if (!string.IsNullOrWhiteSpace(mail.FromName) || !string.IsNullOrWhiteSpace(mail.FromEmail))
                noteLines.Add(App.GetString("From") + ": " + (mail.FromName ?? "") + (string.IsNullOrWhiteSpace(mail.FromEmail) ? "" : " <" + mail.FromEmail + ">"));
            if (!string.IsNullOrWhiteSpace(mail.To))
                noteLines.Add(App.GetString("To") + ": " + mail.To);
            if (mail.Received != DateTime.MinValue)
                noteLines.Add(DateTimeFormatter.MediumDateTime(mail.Received.ToLocalTime()));
            if (!string.IsNullOrWhiteSpace(mail.Body))
            {
                noteLines.Add("");
                noteLines.Add(mail.Body.Replace("\r\n", "\n").Replace("\n", "\r\n").TrimEnd());
            }
            pp[BasePage.PARAMETER_NOTE] = string.Join("\r\n", noteLines);

            long lContactID = FindContact(mail.ContactName, mail.ContactEmail);
            if (lContactID > 0)
                pp[BasePage.PARAMETER_LINKED_CONTACT_ID] = lContactID;

            if (recordType == BaseTable.RecordType.History)
            {
                pp[BasePage.PARAMETER_HISTORYTYPE] = (long)Histories.HistoryType.Email;
                if (mail.Received != DateTime.MinValue)
                    pp[BasePage.PARAMETER_DATE] = BaseTable.ToDateTime(mail.Received, true);
            }
            return pp;
        }

        private static void ShowNewRecord(BaseTable.RecordType recordType, PageParameters pp)
        {
            pp[BasePage.PARAMETER_ID] = 0L;
            ShowEditor(recordType, pp);
        }

        /// <summary>
        /// Opens the record type's editor in a dialog and waits for it to close.
        /// </summary>
        private static void ShowEditor(BaseTable.RecordType recordType, PageParameters pp)
        {
            Uri uri = null;
            string sTitle = null;
            switch (recordType)
            {
                case BaseTable.RecordType.Contact:
                    uri = Pages.ContactPages.ContactEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaContacts");
                    break;
                case BaseTable.RecordType.Event:
                    uri = Pages.EventPages.EventEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaCalendar");
                    break;
                case BaseTable.RecordType.Task:
                    uri = Pages.TaskPages.TaskEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaTasks");
                    break;
                case BaseTable.RecordType.Memo:
                    uri = Pages.MemoPages.MemoEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaMemos");
                    break;
                case BaseTable.RecordType.History:
                    uri = Pages.HistoryPages.HistoryEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaHistory");
                    break;
                case BaseTable.RecordType.Expense:
                    uri = Pages.ExpensePages.ExpenseEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaExpense");
                    break;
                case BaseTable.RecordType.Deal:
                    uri = Pages.DealPages.DealEditPage.NAVIGATE_URI;
                    sTitle = App.GetString("DejaDeals");
                    break;
                default:
                    Log.e(TAG, "ShowEditor() unsupported record type " + recordType.ToString());
                    return;
            }

            DialogWindow dialog = new DialogWindow(uri, sTitle, pp);
            dialog.CenterWindowIfNearEdge = true;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Opens the matching contact's editor. With no match a contact is created from the name,
        /// the address and what the mail's signature block (the body's last paragraph) gives, and
        /// its editor opened.
        /// </summary>
        private static void EditContact(string sName, string sEmail, string sBody)
        {
            if (App.DB == null)
                return;
            if (string.IsNullOrWhiteSpace(sName) && string.IsNullOrWhiteSpace(sEmail))
            {
                Log.d(TAG, "EditContact() no name or email");
                return;
            }

            long lContactID = FindContact(sName, sEmail);
            if (lContactID <= 0)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                if (string.IsNullOrWhiteSpace(sName))
                    sName = sEmail;

                string sPrefix, sFirst, sMiddle, sLast, sSuffix;
                if (Contacts.SplitFullName(sName, out sPrefix, out sFirst, out sMiddle, out sLast, out sSuffix))
                {
                    values[Contacts.Fields.PREFIX] = sPrefix ?? "";
                    values[Contacts.Fields.FIRSTNAME] = sFirst ?? "";
                    values[Contacts.Fields.MIDDLENAME] = sMiddle ?? "";
                    values[Contacts.Fields.LASTNAME] = sLast ?? "";
                    values[Contacts.Fields.SUFFIX] = sSuffix ?? "";
                }
                else
                {
                    values[Contacts.Fields.LASTNAME] = sName;
                }
                if (!string.IsNullOrWhiteSpace(sEmail))
                    values[Contacts.Fields.EMAILVALUE1] = sEmail;

                EmailParserHelper.FooterInfo footer;
                if (EmailParserHelper.ParseFooter(GetSignatureBlock(sBody), out footer) && footer != null)
                {
                    if (!string.IsNullOrWhiteSpace(footer.Company))
                        values[Contacts.Fields.COMPANYNAME] = footer.Company;
                    if (!string.IsNullOrWhiteSpace(footer.JobTitle))
                        values[Contacts.Fields.JOBTITLE] = footer.JobTitle;
                    if (!string.IsNullOrWhiteSpace(footer.Phone))
                    {
                        values[Contacts.Fields.PHONEVALUE1] = footer.Phone;
                        values[Contacts.Fields.PHONELABEL1] = (long)Contacts.PhoneLabel.Work;
                    }
                    if (!string.IsNullOrWhiteSpace(footer.Website))
                        values[Contacts.Fields.URLURL1] = footer.Website;
                    string sStreet, sCity, sState, sZip, sCountry;
                    if (!string.IsNullOrWhiteSpace(footer.Address) &&
                        Contacts.ParseAddress(footer.Address, out sStreet, out sCity, out sState, out sZip, out sCountry))
                    {
                        values[Contacts.Fields.GetAddressStreet(1)] = sStreet ?? "";
                        values[Contacts.Fields.GetAddressCity(1)] = sCity ?? "";
                        values[Contacts.Fields.GetAddressState(1)] = sState ?? "";
                        values[Contacts.Fields.ADDRESSZIPCODE1] = sZip ?? "";
                        values[Contacts.Fields.ADDRESSCOUNTRY1] = sCountry ?? "";
                    }
                }

                lContactID = App.DB.Contacts.AddRecord(values);
                Log.d(TAG, "EditContact() added contact " + lContactID);
                if (lContactID <= 0)
                    return;
            }

            PageParameters pp = new PageParameters();
            pp[BasePage.PARAMETER_ID] = lContactID;
            ShowEditor(BaseTable.RecordType.Contact, pp);
        }

        /// <summary>
        /// The body's last block of non-blank lines (at most eight), where a signature stands.
        /// </summary>
        private static string GetSignatureBlock(string sBody)
        {
            if (string.IsNullOrWhiteSpace(sBody))
                return null;
            List<string> lines = sBody.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(s => s.Trim()).ToList();
            while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);
            int iStart = lines.Count;
            while (iStart > 0 && lines[iStart - 1].Length > 0 && lines.Count - iStart < 8)
                iStart--;
            return string.Join("\n", lines.Skip(iStart));
        }

        /// <summary>
        /// sData is the contact ID: opens a new event (also for a call) or task linked to it.
        /// </summary>
        private static void AddFollowup(OutlookMessage message, string sData)
        {
            long lContactID;
            if (!long.TryParse(sData?.Trim(), out lContactID) || lContactID <= 0)
                return;

            PageParameters pp = new PageParameters();
            pp[BasePage.PARAMETER_LINKED_CONTACT_ID] = lContactID;
            if (message == OutlookMessage.FollowupAddCall)
                pp[BasePage.PARAMETER_IS_CALL] = 1L;
            ShowNewRecord(message == OutlookMessage.FollowupAddTask ? BaseTable.RecordType.Task : BaseTable.RecordType.Event, pp);
        }

        /// <summary>
        /// sData is "id\nid2\nrecordType"; id2 is the occurrence (internal event ID) of events.
        /// </summary>
        private static void OpenFollowup(string sData)
        {
            List<string> lines = Utility.StringToList(sData, "\n") ?? new List<string>();
            long lID = 0, lID2 = 0, lRecordType = 0;
            if (lines.Count < 3 || !long.TryParse(lines[0], out lID) || !long.TryParse(lines[2], out lRecordType) || lID <= 0)
                return;
            long.TryParse(lines[1], out lID2);

            PageParameters pp = new PageParameters();
            pp[BasePage.PARAMETER_ID] = lID;
            if (lID2 != 0)
                pp[BasePage.PARAMETER_INTERNALID] = lID2;
            ShowEditor((BaseTable.RecordType)lRecordType, pp);
        }

        private static string Encode(string sValue)
        {
            if (!string.IsNullOrEmpty(sValue))
                sValue = sValue.Replace("\r\n", "\n").Replace("\n", "\\n").Replace("\t", "\\t");
            return sValue ?? "";
        }

        /// <summary>
        /// sData is "name\nemail". The reply: contact ID, name, company, phone, time zone, address,
        /// email, note (these escaped), then the next action: ID, internal ID, record type,
        /// colours (";"-separated), subject, location, emoji, start (database time), priority,
        /// priority text, status, history type, first note line. Null when no contact matches.
        /// </summary>
        private static string QueryContactInfo(string sData)
        {
            List<string> lines = Utility.StringToArray(sData, "\n", false)?.ToList() ?? new List<string>();
            long lContactID = FindContact(lines.Count > 0 ? lines[0] : null, lines.Count > 1 ? lines[1] : null);
            DataRow row = GetContact(lContactID);
            if (row == null)
                return null;

            Func<string, string> field = (name) => row.Table.Columns.Contains(name) ? row[name] as string : null;

            string sName = field(Contacts.Fields.FULLNAME);
            if (string.IsNullOrWhiteSpace(sName))
                sName = field(Contacts.Fields.DISPLAYTEXT);
            string sAddress = field(Contacts.Fields.ADDRESSFREEFORMADDRESS1);
            if (string.IsNullOrWhiteSpace(sAddress))
            {
                sAddress = string.Join(", ", new string[] { field(Contacts.Fields.ADDRESSSTREETADDRESS1), field(Contacts.Fields.ADDRESSCITY1),
                    field(Contacts.Fields.ADDRESSSTATE1), field(Contacts.Fields.ADDRESSZIPCODE1), field(Contacts.Fields.ADDRESSCOUNTRY1) }
                    .Where(s => !string.IsNullOrWhiteSpace(s)));
            }
            string sNote = field(Contacts.Fields.NOTES);
            if (HtmlHelper.IsHTML(sNote))
                sNote = HtmlHelper.StripHTML(sNote);

            List<string> reply = new List<string>
            {
                lContactID.ToString(),
                Encode(sName),
                Encode(field(Contacts.Fields.COMPANYNAME)),
                Encode(field(Contacts.Fields.PHONEVALUE1)),
                Encode(field(Contacts.Fields.TIMEZONE)),
                Encode(sAddress),
                Encode(field(Contacts.Fields.EMAILVALUE1)),
                Encode(sNote),
            };

            using (DataTable next = App.DB.InternalEvents.GetNextActionForContact(lContactID, null, false))
            {
                if (next != null && next.Rows.Count > 0)
                {
                    DataRow action = next.Rows[0];
                    Func<string, object> value = (name) => action.Table.Columns.Contains(name) ? action[name] : null;
                    Func<string, long> number = (name) => { object o = value(name); return (o == null || o is DBNull) ? 0 : Convert.ToInt64(o); };

                    // Priority, status, history type and note are not columns of internal_events:
                    // they are read from the record the entry belongs to (none for birthdays).
                    BaseTable.RecordType recordType = (BaseTable.RecordType)number(InternalEvents.Fields.RECORD_TYPE);
                    DataRow master = null;
                    using (DataTable masterRecords = App.DB.GetTable(recordType)?.GetRecord(number(InternalEvents.Fields.MASTER_ID)))
                        if (masterRecords != null && masterRecords.Rows.Count > 0)
                            master = masterRecords.Rows[0];
                    Func<string, object> masterValue = (name) => (master != null && master.Table.Columns.Contains(name)) ? master[name] : null;
                    Func<string, long> masterNumber = (name) => { object o = masterValue(name); return (o == null || o is DBNull) ? 0 : Convert.ToInt64(o); };

                    CategoryManager categories = new CategoryManager();
                    List<Color> colors = categories.GetColors(value(InternalEvents.Fields.MULTICATEGORY) as string);
                    string sNoteLine = masterValue("note") as string;
                    if (HtmlHelper.IsHTML(sNoteLine))
                        sNoteLine = HtmlHelper.StripHTML(sNoteLine);
                    sNoteLine = Utility.StringToList(sNoteLine, "\n")?.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s))?.Trim();

                    reply.Add(number(InternalEvents.Fields.MASTER_ID).ToString());
                    reply.Add(number(InternalEvents.Fields.ID).ToString());
                    reply.Add(number(InternalEvents.Fields.RECORD_TYPE).ToString());
                    reply.Add(string.Join(";", colors.Select(c => Categories.ToColor(c))));
                    reply.Add((value(InternalEvents.Fields.SUBJECT) as string ?? "").Replace("\n", " "));
                    reply.Add((value(InternalEvents.Fields.LOCATION) as string ?? "").Replace("\n", " "));
                    reply.Add(value(InternalEvents.Fields.EMOJI) as string ?? "");
                    reply.Add(number(InternalEvents.Fields.START_TIME_UTC).ToString());
                    reply.Add(masterNumber("priority").ToString());
                    reply.Add((masterValue("priorityString") as string ?? "").Replace("\n", " "));
                    reply.Add((masterValue("status") as string ?? "").Replace("\n", " "));
                    reply.Add((recordType == BaseTable.RecordType.History ? masterNumber(Histories.Fields.TYPE) : 0).ToString());
                    reply.Add(sNoteLine ?? "");
                }
            }
            return string.Join("\n", reply);
        }

        /// <summary>
        /// The reply: theme number, background picture file, data folder, user name.
        /// </summary>
        private static string QuerySettingsInfo()
        {
            List<string> reply = new List<string>
            {
                Encode(App.Prefs != null ? ((long)App.Prefs.General.Theme).ToString() : "0"),
                App.BackgroundPictureFile ?? "",
                App.AppDataPath ?? "",
                App.CurrentUserName ?? "",
            };
            return string.Join("\n", reply);
        }

        #endregion
    }
}
