using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.OtherPages
{
    /// <summary>
    /// A chat between users of a shared database: the messages of one conversation, oldest
    /// first, and a box to send a new one. Sending marks the conversation for the other users,
    /// whose program opens it when it next checks for chats; opening it clears the mark for the
    /// current user.
    /// </summary>
    public partial class ChatMessagePage : BasePage
    {
        private const string TAG = "ChatMessagePage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/OtherPages/ChatMessagePage.xaml", UriKind.Relative);

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("Chat"); } }

        public long ConversationID { get; private set; }

        private class MessageItem
        {
            public string Header { get; set; }
            public string Message { get; set; }
        }

        public ChatMessagePage()
        {
            InitializeComponent();
            ButtonSend.Content = App.GetString("Send");
            AddDBTableMonitor(ChatMessages.TABLE_NAME);
        }

        /// <summary>Opens the conversation in a window of its own (not modal).</summary>
        public static void ShowDialog(long lConversationID, Window owner)
        {
            PageParameters parameters = new PageParameters();
            parameters[PARAMETER_ID] = lConversationID;
            DialogWindow dialog = new DialogWindow(NAVIGATE_URI, App.GetString("Chat"), parameters, SizeToContent.Manual, new Size(360, 480), NAVIGATE_URI.ToString());
            if (owner != null && owner.IsVisible)
                dialog.Owner = owner;
            dialog.ShowInTaskbar = true;
            dialog.Show();
        }

        private bool _Shown;

        /// <summary>The conversation is known as soon as the window hands over the parameters.</summary>
        protected override void OnParametersChanged()
        {
            base.OnParametersChanged();
            ConversationID = Parameters.GetLong(PARAMETER_ID, 0);
        }

        protected override void LoadParameters()
        {
            base.LoadParameters();
            ConversationID = Parameters.GetLong(PARAMETER_ID, 0);
            // New parameters of a page already shown (a frame reused) show at once.
            if (_Shown)
                LoadMessages();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            LoadMessages();
            _Shown = true;
            TextBoxMessage.Focus();
        }

        protected override void MonitorForDBCallback(List<string> listTables)
        {
            base.MonitorForDBCallback(listTables);
            LoadMessages();
        }

        private List<MultiUserOwnerInfo> LoadOwners()
        {
            using (DataTable dt = App.DB.ChatConversations.GetRecord(ConversationID, new string[] { ChatConversations.Fields.MULTIUSERID }))
            {
                if (dt == null || dt.Rows.Count == 0)
                    return new List<MultiUserOwnerInfo>();
                return BaseTable.FromMultiUserID(dt.Rows[0][ChatConversations.Fields.MULTIUSERID] as string) ?? new List<MultiUserOwnerInfo>();
            }
        }

        private void SaveOwners(List<MultiUserOwnerInfo> owners)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[ChatConversations.Fields.MULTIUSERID] = BaseTable.ToMultiUserID(owners);
            values[ChatConversations.Fields.MODIFIED_HH] = BaseTable.ToDateTime(DateTime.UtcNow, true);
            App.DB.ChatConversations.UpdateRecord(ConversationID, values);
        }

        private string UserName(long lUserID)
        {
            string sName = lUserID > 0 ? App.DB.Users.GetUserName(lUserID) : null;
            return string.IsNullOrEmpty(sName) ? App.GetString("Unassigned") : sName;
        }

        /// <summary>Shows the conversation's messages and clears the current user's unread mark.</summary>
        private void LoadMessages()
        {
            if (ConversationID <= 0)
                return;
            List<MultiUserOwnerInfo> owners = LoadOwners();
            TextBlockUsers.Text = string.Join(", ", owners.Where(o => o.UserID != App.CurrentUserID).Select(o => UserName(o.UserID)));
            MultiUserOwnerInfo me = owners.FirstOrDefault(o => o.UserID == App.CurrentUserID);
            if (me != null && me.Notify)
            {
                me.Notify = false;
                SkipNextRefresh();
                SaveOwners(owners);
            }

            List<MessageItem> items = new List<MessageItem>();
            using (DataTable dt = App.DB.ChatMessages.GetRecords(ChatMessages.Fields.ALL_FIELDS, ChatMessages.Fields.CONVERSATION_ID + "=?", new string[] { ConversationID.ToString() }, ChatMessages.Fields.CREATEDATE + " ASC"))
            {
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        long lUserID = row[ChatMessages.Fields.USERID] is long ? (long)row[ChatMessages.Fields.USERID] : 0;
                        DateTime dtSent = row[ChatMessages.Fields.CREATEDATE] is long ? BaseTable.ToDateTime((long)row[ChatMessages.Fields.CREATEDATE]).ToLocalTime() : DateTime.MinValue;
                        items.Add(new MessageItem() { Header = UserName(lUserID) + "  " + dtSent.ToString("g"), Message = row[ChatMessages.Fields.MESSAGE] as string });
                    }
                }
            }
            ListBoxMessages.ItemsSource = items;
            if (items.Count > 0)
                ListBoxMessages.ScrollIntoView(items[items.Count - 1]);
        }

        /// <summary>Adds the typed message and marks the conversation unread for the others.</summary>
        private void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            string sMessage = TextBoxMessage.Text;
            if (string.IsNullOrWhiteSpace(sMessage) || ConversationID <= 0)
                return;
            DateTime dtNow = DateTime.UtcNow;
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[ChatMessages.Fields.CONVERSATION_ID] = ConversationID;
            values[ChatMessages.Fields.USERID] = App.CurrentUserID;
            values[ChatMessages.Fields.MESSAGE] = sMessage.Trim();
            values[ChatMessages.Fields.CREATEDATE] = BaseTable.ToDateTime(dtNow, true);
            values[ChatMessages.Fields.MODIFIED_HH] = BaseTable.ToDateTime(dtNow, true);
            App.DB.ChatMessages.AddRecord(values);

            List<MultiUserOwnerInfo> owners = LoadOwners();
            foreach (MultiUserOwnerInfo owner in owners)
                owner.Notify = owner.UserID != App.CurrentUserID;
            SaveOwners(owners);

            TextBoxMessage.Clear();
            LoadMessages();
        }
    }
}
