// Stand-in for the mail program's object model (Microsoft.Office.Interop.Outlook), which is not served
// here: an in-memory model of the application, its explorer with selection and current folder, the
// MAPI namespace with accounts, folders and stores, and mail, contact and meeting items. Only the
// members the add-in uses, plus setters and Add methods for a host that fills the model.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olContactItem = 2 }

    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    public enum OlDefaultFolders { olFolderSentMail = 5 }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public class Application
    {
        private readonly Explorer _Explorer;

        public Application()
        {
            Session = new NameSpace();
            Inspectors = new Inspectors();
            _Explorer = new Explorer(this);
        }

        public NameSpace Session { get; }
        public Inspectors Inspectors { get; }

        public Explorer ActiveExplorer()
        {
            return _Explorer;
        }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unknown namespace type: " + Type);
            return Session;
        }

        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem: return new MailItem { Application = this };
                case OlItemType.olContactItem: return new ContactItem { Application = this };
            }
            throw new ArgumentException("Unsupported item type: " + ItemType);
        }
    }

    public class Explorer
    {
        private Folder _CurrentFolder;

        public Explorer(Application application)
        {
            Application = application;
            Selection = new Selection();
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        public Application Application { get; }
        public Selection Selection { get; }

        /// <summary>Setting another folder switches to it and raises FolderSwitch.</summary>
        public Folder CurrentFolder
        {
            get { return _CurrentFolder; }
            set
            {
                if (ReferenceEquals(_CurrentFolder, value))
                    return;
                _CurrentFolder = value;
                FolderSwitch?.Invoke();
            }
        }

        public void AddToSelection(object Item)
        {
            Selection.Items.Add(Item);
            SelectionChange?.Invoke();
        }

        public void ClearSelection()
        {
            Selection.Items.Clear();
            SelectionChange?.Invoke();
        }
    }

    /// <summary>Selected items, 1-based like every collection of the object model.</summary>
    public class Selection
    {
        internal readonly List<object> Items = new List<object>();
        public int Count => Items.Count;
        public object this[object Index] => Items[Convert.ToInt32(Index) - 1];
    }

    public class NameSpace
    {
        public Accounts Accounts { get; } = new Accounts();
        public List<Folder> Folders { get; } = new List<Folder>();

        /// <summary>Finds an item of any folder by its entry ID; an unknown ID throws, as in the program.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            foreach (var folder in Folders)
                foreach (var item in folder.Items)
                    if (item.EntryID == EntryIDItem)
                        return item;
            throw new ArgumentException("No item with entry ID " + EntryIDItem);
        }
    }

    public class Accounts
    {
        private readonly List<Account> _Items = new List<Account>();
        public int Count => _Items.Count;
        public Account this[object Index] => _Items[Convert.ToInt32(Index) - 1];
        public void Add(Account account) { _Items.Add(account); }
    }

    public class Account
    {
        public string SmtpAddress { get; set; }
        public Recipient CurrentUser { get; set; }
    }

    public class Store
    {
        public Dictionary<OlDefaultFolders, Folder> DefaultFolders { get; } = new Dictionary<OlDefaultFolders, Folder>();

        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            Folder folder;
            if (!DefaultFolders.TryGetValue(FolderType, out folder))
                throw new ArgumentException("The store has no folder " + FolderType);
            return folder;
        }
    }

    public class Folder
    {
        public Folder(OlItemType defaultItemType, Store store)
        {
            DefaultItemType = defaultItemType;
            Store = store;
            EntryID = OutlookItem.NewEntryID();
        }

        public string EntryID { get; }
        public OlItemType DefaultItemType { get; }
        public Store Store { get; }
        public List<OutlookItem> Items { get; } = new List<OutlookItem>();

        /// <summary>Puts the item into this folder (its Parent).</summary>
        public T Add<T>(T item) where T : OutlookItem
        {
            item.Parent = this;
            Items.Add(item);
            return item;
        }
    }

    /// <summary>Common part of the stand-in items (not a type of the object model).</summary>
    public abstract class OutlookItem
    {
        private static int _NextID;

        protected OutlookItem(string messageClass)
        {
            MessageClass = messageClass;
            EntryID = NewEntryID();
        }

        internal static string NewEntryID()
        {
            return "00000000" + System.Threading.Interlocked.Increment(ref _NextID).ToString("X8") + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public string EntryID { get; set; }
        public string MessageClass { get; set; }
        public object Parent { get; set; }
        public Application Application { get; set; }
    }

    public class MailItem : OutlookItem
    {
        public MailItem() : base("IPM.Note") { }

        public string To { get; set; }
        public string Body { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public AddressEntry Sender { get; set; }
        public DateTime ReceivedTime { get; set; }
        public Recipients Recipients { get; } = new Recipients();

        /// <summary>Opens the mail in its own window: an inspector of the application.</summary>
        public void Display(object Modal)
        {
            Application?.Inspectors.Open();
        }
    }

    public class ContactItem : OutlookItem
    {
        public ContactItem() : base("IPM.Contact") { }

        public string FullName { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string BusinessAddress { get; set; }
    }

    public class MeetingItem : OutlookItem
    {
        public MeetingItem() : base("IPM.Schedule.Meeting.Request") { }

        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public Recipients ReplyRecipients { get; } = new Recipients();
    }

    public class Recipients
    {
        private readonly List<Recipient> _Items = new List<Recipient>();
        public int Count => _Items.Count;
        public Recipient this[object Index] => _Items[Convert.ToInt32(Index) - 1];

        public Recipient Add(string Name)
        {
            var recipient = new Recipient { Name = Name, Type = (int)OlMailRecipientType.olTo };
            _Items.Add(recipient);
            return recipient;
        }
    }

    public class Recipient
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int Type { get; set; }
        public string EntryID { get; set; } = OutlookItem.NewEntryID();
        public AddressEntry AddressEntry { get; set; }
    }

    public class AddressEntry
    {
        public string ID { get; set; } = OutlookItem.NewEntryID();

        /// <summary>The Exchange user behind this entry, or null for other address types.</summary>
        public ExchangeUser GetExchangeUser()
        {
            return this as ExchangeUser;
        }
    }

    public class ExchangeUser : AddressEntry
    {
        public string PrimarySmtpAddress { get; set; }
    }

    public class Inspector
    {
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Open()
        {
            NewInspector?.Invoke(new Inspector());
        }
    }
}
