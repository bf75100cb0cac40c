/*
 * The partial Database class holds one handle per table and the connection state for a SQLite
 * store that lives in a file, in memory, or encrypted. The constructor only records the folder,
 * the file name and a trimmed password. CreateMemoryDB builds an in-memory store and opens it at
 * once. CreateDatabase opens the shared connection, creates missing tables and binds collations,
 * and CreateConnection builds each connection. IsOneConnectionPerRequest decides both which lock
 * each table uses for transactions and whether DBConnectionForRequest hands out the shared
 * connection or a new one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Security.Cryptography;
using QuaviRex.Extensions;
using SQLitePCL;
using static System.Net.Mime.MediaTypeNames;

namespace QuaviRex.Database
{
    public partial class Database
    {
        private const string TAG = "Database";

        public Contacts Contacts;
        public Events Events;
        public Tasks Tasks;
        public Memos Memos;
        public Histories Histories;
        public InternalEvents InternalEvents;
        public Preferences Preferences;
        public PriorityStrings PriorityStrings;
        public Categories Categories;
        public Userfields Userfields;
        public Alarms Alarms;
        public Deleted Deleted;
        public Expenses Expenses;
        public ExpenseCurrency ExpenseCurrency;
        public ExpenseMethods ExpenseMethods;
        public ExpenseTypes ExpenseTypes;
        public Deals Deals;
        public DealStages DealStages;
        public ActivityTypes ActivityTypes;
        public Attachments Attachments;
        public Users Users;
        public Filters Filters;
        public ChatMessages ChatMessages;
        public ChatConversations ChatConversations;
        public ContactNotes ContactNotes;
        public Templates Templates;

        /// <summary>
        /// Only CreateMemoryDB sets this, through its object initializer. The connection code then
        /// uses ":memory:" in place of DatabasePath.
        /// </summary>
        public bool IsMemoryDB { get; private set; }

        private DbTransaction Transaction { get; set; }

        private DbConnection DBConnection;
        private string Password;
        private bool OpeningForCloning = false;

        private const long SCHEMA_VERSION = 1;

        /// <summary>
        /// Fixed by the constructor from the password it was given; nothing shown changes it
        /// afterwards.
        /// </summary>
        public bool IsEncrypted { get => _IsEncrypted; }
        private bool _IsEncrypted = false;

        public string OpenDatabaseError;

        /// <summary>
        /// Copies Tables into a fresh list on each read, so the returned list does not follow
        /// tables registered later.
        /// </summary>
        public IReadOnlyList<BaseTable> AllTables { 
            get {
                var list = new List<BaseTable>();
                foreach (var table in Tables)
                {
                    list.Add(table);
                }

                return list; 
            }
        }

        private object TransactionLock = new object();
        private const int LockTimeout = 10000;

        /// <summary>
        /// When this is set to false all Tables use this lock when doing a transaction.
        /// When this is set to true each table uses its own lock for doing a transaction.
        /// </summary>
        public bool IsOneConnectionPerRequest { 
        
            get => _IsOneConnectionPerRequest;

            // Only tables already in Tables are updated. A table added after this setter runs
            // keeps whatever lock it had. With false, every table shares TransactionLock, so a
            // transaction on Contacts waits for one running on Tasks.
            set
            {
                _IsOneConnectionPerRequest = value;

                foreach (var table in Tables)
                {
                    if (_IsOneConnectionPerRequest)
                    {
                        table.TransactionLock = new object();
                    }
                    else
                    {
                        table.TransactionLock = TransactionLock;
                    }
                }
            }
        
        }

        private bool _IsOneConnectionPerRequest = false;

        private List<BaseTable> Tables = new List<BaseTable>();

        /// <summary>
        /// When IsOneConnectionPerRequest is true this returns the shared DBConnection. Otherwise
        /// each read opens a new connection that is stored nowhere, so the caller must dispose it.
        /// </summary>
        public DbConnection DBConnectionForRequest
        {
            get
            {
                if (IsOneConnectionPerRequest)
                    return DBConnection;
                else
                    return CreateConnection();
            }
        }

        public event RecordChangedHandler RecordChanged;

        private object InternalEventLock = new object();
        private int m_iIsWALMode = -1;

        private bool _IsOpen;

        public Database(string sDatabaseFolder, string sDatabaseName, string sPassword = null)
        {
            DatabaseFolder = sDatabaseFolder;
            DatabaseFile = sDatabaseName;
            Password = sPassword;

            // The trim applies only to Password. The encryption test below still checks the
            // untrimmed argument. For example, "  " becomes "" here, and IsNullOrWhiteSpace leaves
            // the store unencrypted.
            if(Password != null)
                Password = Password.Trim();

            if (!string.IsNullOrWhiteSpace(sPassword))
            {
                _IsEncrypted = true;
            }
        }

        public static Database CreateMemoryDB()
        {
            // The folder and name are null, so DatabasePath must not be needed on this path. The
            // unencrypted branch of CreateConnection uses ":memory:" instead.
            var db = new Database(null, null) { IsMemoryDB = true };

            db.OpenDatabase();

            return db;
        }

        /// <summary>
        /// Opens the connection and, unless opened for cloning, creates every table that is not there yet (the statements are
        /// all "IF NOT EXISTS", so an existing store is left as it is), then binds the UNICODE
        /// collation. Indexes and later columns are added by VerifyIndexes and VerifyFields when
        /// the tables are opened. Returns true: the store is ready for its first use.
        /// </summary>
        private bool CreateDatabase()
        {
            DBConnection = CreateConnection();
            if (DBConnection == null)
            {
                // Only the encrypted branch of CreateConnection can return null, since the
                // unencrypted branch always constructs a connection.
                throw new InvalidOperationException("CreateDatabase() no connection to " + DatabasePath);
            }

            string[] createTables = new string[]
            {
                Contacts.CREATE_TABLE, Events.CREATE_TABLE, Tasks.CREATE_TABLE, Memos.CREATE_TABLE,
                Histories.CREATE_TABLE, InternalEvents.CREATE_TABLE, Preferences.CREATE_TABLE,
                PriorityStrings.CREATE_TABLE, Categories.CREATE_TABLE, Userfields.CREATE_TABLE,
                Alarms.CREATE_TABLE, Deleted.CREATE_TABLE, Expenses.CREATE_TABLE,
                ExpenseCurrency.CREATE_TABLE, ExpenseMethods.CREATE_TABLE, ExpenseTypes.CREATE_TABLE,
                Deals.CREATE_TABLE, DealStages.CREATE_TABLE, ActivityTypes.CREATE_TABLE,
                Attachments.CREATE_TABLE, Users.CREATE_TABLE, Filters.CREATE_TABLE,
                ChatConversations.CREATE_TABLE, ChatMessages.CREATE_TABLE, ContactNotes.CREATE_TABLE,
                Templates.CREATE_TABLE,
            };
            // When opening for cloning, no CREATE statements run. The connection is still opened
            // and the collations are still bound.
            if (!OpeningForCloning)
                foreach (string sCreateTable in createTables)
                {
                    CreateTable(sCreateTable);
                }

            CreateCollations();
            return true;
        }

        private DbConnection CreateConnection()
        {
            DbConnection connection = null;

            if (IsEncrypted)
            {
                connection = this.CreateConnectionEncrypted();

                // With shared locking, Password is dropped once the encrypted connection exists.
                // It is kept only when IsOneConnectionPerRequest is true.
                if (!IsOneConnectionPerRequest)
                {
                    Password = null;
                }
            }
            else
            {
                if (IsMemoryDB)
                {
                    connection = new SQLiteConnection((new SQLiteConnectionStringBuilder()
                    {
                        DataSource = ":memory:"
                    }).ToString());
                }
                else
                {
                    connection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;", true);
                }

                // The connection must be open before the functions below are bound. Each of the
                // three is registered per connection, so every new connection made here gets its
                // own binding.
                connection.Open();

                (connection as SQLiteConnection).BindFunction(new StripEmojiSQLiteFunction());
                (connection as SQLiteConnection).BindFunction(new StripActivityTypeSQLiteFunction());
                (connection as SQLiteConnection).BindFunction(new StripGroupSQLiteFunction());
            }

            return connection;
        }
    }
}
