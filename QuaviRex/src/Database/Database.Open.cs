/*
 * Opens or creates the SQLite database file, builds one table object per table over the shared
 * connection, and closes and deletes that file. It also runs the database-wide transaction that
 * every table object shares, seeds default categories, and rebuilds the internal event instances
 * derived from calendar events. OpenDatabase must run first: it fills the Tables list, and
 * CloseDatabase, VerifyFields and the transaction methods all walk that list. Transaction state
 * and the open steps are guarded by TransactionLock, and internal-event rebuilding by the separate
 * InternalEventLock. Monitor locks are reentrant, so a thread that already holds TransactionLock
 * can call BeginTransaction and CommitTransaction again.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Linq;
using QuaviRex.Helpers;
using static QuaviRex.Database.Categories;

namespace QuaviRex.Database
{
    public partial class Database
    {
        /// <summary>
        /// Returns false if the lock times out or CreateDatabase throws. Otherwise it returns true
        /// when an existing file was opened, or CreateDatabase's own result when the file was new.
        /// After a successful open, IsOpen reports true.
        /// </summary>
        public bool OpenDatabase()
        {
            // This holds the return value, so it stays false on the lock-timeout path and on every
            // catch path.
            bool bFirstTime = false;
            // Set only when no file existed beforehand. Default rows are then seeded even outside
            // WAL mode, and the two ordinary default categories are added as well.
            bool bIsNewDatabase = false;

            // CheckLock and LogLock only report on the lock. TryEnter does the guarding: it waits
            // at most LockTimeout and never blocks forever.
            CheckLock(this.TransactionLock, "TransactionLock [OpenDatabase()]");
            if (System.Threading.Monitor.TryEnter(this.TransactionLock, LockTimeout))
            {
                try
                {
                    LogLock("TransactionLock [OpenDatabase()]", true);

                    // Cleared on each attempt, so a value left here after a false return describes
                    // only this attempt. A general Exception leaves it null.
                    this.OpenDatabaseError = null;
                    try
                    {
                        // DatabaseExists is false for an in-memory database, so that kind always
                        // takes the create branch and is counted as new.
                        if (!this.DatabaseExists)
                        {
                            Log.d(TAG, "OpenDatabase() Creating database (" + this.DatabasePath + ")");
                            // Both branches call CreateDatabase. The table objects below are built
                            // over DBConnection as it stands after this call.
                            bFirstTime = this.CreateDatabase();
                            Log.d(TAG, "OpenDatabase() Done creating database");

                            bIsNewDatabase = true;

                            this.DidDatabaseExistBeforeOpen = false;
                        }
                        else
                        {
                            Log.d(TAG, "OpenDatabase() Opening database (" + this.DatabasePath + ")");
                            // Opening an existing file still goes through CreateDatabase. Only the
                            // bookkeeping flags differ from the branch above.
                            this.CreateDatabase();
                            // An existing file always reports true to the caller, whatever
                            // CreateDatabase returned.
                            bFirstTime = true;

                            this.DidDatabaseExistBeforeOpen = true;
                        }
                    }
                    catch (System.Data.SQLite.SQLiteException sqe)
                    {
                        // The two providers report failures differently: System.Data.SQLite gives
                        // a result code, Microsoft.Data.Sqlite gives only the message text.
                        this.OpenDatabaseError = sqe.ResultCode.ToString();

                        Log.d(TAG, "OpenDatabase()", sqe);
                        this.LogLock("TransactionLock [OpenDatabase()]", false);

                        return false;
                    }
                    catch (Microsoft.Data.Sqlite.SqliteException sqle2)
                    {
                        // Errors from the Microsoft.Data.Sqlite provider land here. That provider
                        // serves the encrypted connection, as CreateTable's branch shows.
                        this.OpenDatabaseError = sqle2.Message;

                        Log.d(TAG, "OpenDatabase()", sqle2);
                        this.LogLock("TransactionLock [OpenDatabase()]", false);

                        return false;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged but leaves OpenDatabaseError null. Each
                        // early return still passes through the outer finally, which releases
                        // TransactionLock.
                        Log.d(TAG, "OpenDatabase()", e);
                        this.LogLock("TransactionLock [OpenDatabase()]", false);

                        return false;
                    }

                    // Every table object gets the same connection and a back-reference to this
                    // Database. They are rebuilt on every open because CloseDatabase disposes and
                    // nulls them.
                    this.Contacts = new Contacts(this.DBConnection, this);
                    this.Events = new Events(this.DBConnection, this);
                    this.Tasks = new Tasks(this.DBConnection, this);
                    this.Memos = new Memos(this.DBConnection, this);
                    this.Histories = new Histories(this.DBConnection, this);
                    this.InternalEvents = new InternalEvents(this.DBConnection, this);
                    this.Preferences = new Preferences(this.DBConnection, this);
                    this.PriorityStrings = new PriorityStrings(this.DBConnection, this);
                    this.Categories = new Categories(this.DBConnection, this);
                    this.Userfields = new Userfields(this.DBConnection, this);
                    this.Alarms = new Alarms(this.DBConnection, this);
                    this.Deleted = new Deleted(this.DBConnection, this);

                    this.Expenses = new Expenses(this.DBConnection, this);
                    this.ExpenseCurrency = new ExpenseCurrency(this.DBConnection, this);
                    this.ExpenseMethods = new ExpenseMethods(this.DBConnection, this);
                    this.ExpenseTypes = new ExpenseTypes(this.DBConnection, this);

                    this.Deals = new Deals(this.DBConnection, this);
                    this.DealStages = new DealStages(this.DBConnection, this);

                    this.ActivityTypes = new ActivityTypes(this.DBConnection, this);
                    this.Attachments = new Attachments(this.DBConnection, this);
                    this.Users = new Users(this.DBConnection, this);
                    this.Filters = new Filters(this.DBConnection, this);

                    this.ChatMessages = new ChatMessages(this.DBConnection, this);

                    this.ChatConversations = new ChatConversations(this.DBConnection, this);

                    this.ContactNotes = new ContactNotes(this.DBConnection, this);

                    this.Templates = new Templates(this.DBConnection, this);

                    // The order of Tables sets the order in which later loops verify fields, hand
                    // out the transaction and dispose tables. Clear keeps a second open from
                    // listing tables twice.
                    this.Tables.Clear();
                    this.Tables.Add(this.Contacts);
                    this.Tables.Add(this.Events);
                    this.Tables.Add(this.Tasks);
                    this.Tables.Add(this.Memos);
                    this.Tables.Add(this.Histories);
                    this.Tables.Add(this.InternalEvents);
                    this.Tables.Add(this.Preferences);
                    this.Tables.Add(this.PriorityStrings);
                    this.Tables.Add(this.Categories);
                    this.Tables.Add(this.Userfields);
                    this.Tables.Add(this.Alarms);
                    this.Tables.Add(this.Deleted);

                    this.Tables.Add(this.Expenses);
                    this.Tables.Add(this.ExpenseCurrency);
                    this.Tables.Add(this.ExpenseMethods);
                    this.Tables.Add(this.ExpenseTypes);

                    this.Tables.Add(this.Deals);
                    this.Tables.Add(this.DealStages);

                    this.Tables.Add(this.ActivityTypes);
                    this.Tables.Add(this.Attachments);
                    this.Tables.Add(this.Users);
                    this.Tables.Add(this.Filters);
                    this.Tables.Add(this.ChatMessages);
                    this.Tables.Add(this.ChatConversations);
                    this.Tables.Add(this.ContactNotes);
                    this.Tables.Add(this.Templates);

                    // Each table gets its lock, change hook and column definitions before anything
                    // below runs verification or schema queries against it.
                    foreach (BaseTable table in this.Tables)
                    {
                        // With one connection per request, each table gets its own lock object.
                        // Otherwise all tables serialize on the database's TransactionLock.
                        if (this.IsOneConnectionPerRequest)
                        {
                            table.TransactionLock = new object();
                        }
                        else
                        {
                            table.TransactionLock = this.TransactionLock;
                        }

                        // TableChanged is subscribed only for encrypted databases. CloseDatabase
                        // unsubscribes it from every table; removing a handler that was never
                        // added does nothing.
                        if (this.IsEncrypted)
                        {
                            table.TableChanged += Table_TableChanged;
                        }

                        table.LoadColumnDefinitions();

                        // Unencrypted tables are marked decrypted up front. Encrypted tables keep
                        // whatever value their constructor set.
                        if (!this.IsEncrypted)
                        {
                            table.IsDecryptedForSingleRecord = true;
                        }
                    }

                    // A database opened only for cloning skips WAL checks, field checks, schema
                    // and sync updates and default rows. It still gets table objects and delete
                    // hooks.
                    if (!this.OpeningForCloning)
                    {
                        // Set to -1 on every normal open, right before VerifyWALMode runs.
                        // IsWALMode is logged afterwards.
                        this.m_iIsWALMode = -1;
                        this.VerifyWALMode();
                    }

                    Log.d(TAG, string.Format("WALMode: {0}", this.IsWALMode));

                    // The steps in this block depend on each other's order: fields are verified
                    // before Preferences is queried, and the schema version is stored before any
                    // default rows are added.
                    if (!this.OpeningForCloning)
                    {
                        this.VerifyFields();

                        long lSchemaVersion = 0;
                        // A missing Preferences row leaves the version at 0. UpdateDatabaseSchema
                        // then adds that row.
                        using (DataTable dataTableVersion = this.Preferences.GetRecords("name=?", new string[] { "dbSchemaVersion" }))
                        {
                            if ((dataTableVersion != null) && (dataTableVersion.Rows.Count > 0))
                            {
                                // Column index 2 is read and cast straight to long. The cast
                                // assumes the stored value comes back as a 64-bit integer.
                                lSchemaVersion = (long)dataTableVersion.Rows[0][2]; // value_int
                            }
                        }
                        this.UpdateDatabaseSchema(lSchemaVersion);

                        Log.d(TAG, "Checking sync variables");
                        bool bSyncInstalled = SyncHelper.SyncInstalled;
                        Log.d(TAG, string.Format("Sync Installed: {0}", bSyncInstalled));
                        int iSyncVersion = SyncHelper.Version;
                        Log.d(TAG, string.Format("Sync Version: {0}", iSyncVersion));

                        // UpdateBlankCreateDates runs only when SyncHelper reports sync installed
                        // with a version below 9028. Both values are read again here, not taken
                        // from the logged locals.
                        if (SyncHelper.SyncInstalled && (SyncHelper.Version < 9028))
                        {
                            this.UpdateBlankCreateDates();
                        }

                        Log.d(TAG, "Creating default entries for some tables");
                        // Defaults are added only in WAL mode or for a newly created file. An
                        // existing non-WAL database gets no default rows on open.
                        if (this.IsWALMode || bIsNewDatabase)
                        {
                            // A new file gets the Unfiled and All Categories entries plus the two
                            // ordinary categories. An existing WAL database gets only whichever of
                            // the two special entries is missing.
                            this.CreateDefaultCategories(!bIsNewDatabase);
                            this.ExpenseCurrency.AddDefaults();
                            this.ExpenseMethods.AddDefaults();
                            this.ExpenseTypes.AddDefaults();

                            this.DealStages.AddDefaults();
                            this.PriorityStrings.AddDefaults();
                            this.ActivityTypes.AddDefaults();
                            this.Filters.AddDefaults();
                        }
                    }

                    // Deletes are forwarded to RecordDeletedHandler from seven tables only:
                    // Contacts, Events, Tasks, Memos, Histories, Expenses and Deals.
                    this.Contacts.RecordDeleted += this.RecordDeletedHandler;
                    this.Events.RecordDeleted += this.RecordDeletedHandler;
                    this.Tasks.RecordDeleted += this.RecordDeletedHandler;
                    this.Memos.RecordDeleted += this.RecordDeletedHandler;
                    this.Histories.RecordDeleted += this.RecordDeletedHandler;
                    this.Expenses.RecordDeleted += this.RecordDeletedHandler;
                    this.Deals.RecordDeleted += this.RecordDeletedHandler;

                    // The Update hook exists only on System.Data.SQLite connections, so it is
                    // skipped when the connection comes from Microsoft.Data.Sqlite.
                    if (this.DBConnection is SQLiteConnection)
                    {
                        ((SQLiteConnection)this.DBConnection).Update += this.DBConnection_Update;
                    }

                    Log.d(TAG, "OpenDatabase() complete");

                    // Set only after every step has succeeded. An exception thrown after the catch
                    // blocks leaves the flag false while the finally still releases the lock.
                    this._IsOpen = true;
                    this.LogLock("TransactionLock [OpenDatabase()]", false);
                }
                finally
                {
                    // The lock is released on every path, including the early returns from the
                    // catch blocks.
                    System.Threading.Monitor.Exit(this.TransactionLock);
                }
            }
            else
            {
                // On lock timeout nothing is opened and false is returned.
                Log.e(TAG, "OpenDatabase() failed due to lock");
            }

            // A false result can mean a lock timeout, a failed create or open, or a new database
            // for which CreateDatabase returned false.
            return bFirstTime;
        }

        /// <summary>
        /// Tears down everything OpenDatabase set up. If TransactionLock cannot be taken within
        /// LockTimeout, the method only logs and the database stays open.
        /// </summary>
        public void CloseDatabase()
        {
            Log.d(TAG, "CloseDatabase()");

            this.CheckLock(this.TransactionLock, "TransactionLock [CloseDatabase()]");
            if (System.Threading.Monitor.TryEnter(this.TransactionLock, LockTimeout))
            {
                try
                {
                    this.LogLock("TransactionLock [CloseDatabase()]", true);
                    // Cleared first, so IsOpen reads false for the whole shutdown and also when
                    // there was no connection to close.
                    this._IsOpen = false;

                    // With no connection, table objects and pools are left untouched and only the
                    // flag changes.
                    if (this.DBConnection != null)
                    {
                        try
                        {
                            // The transaction is disposed without Commit, so its pending changes
                            // are not committed. Any failure here is logged and the reference
                            // dropped anyway.
                            if (this.Transaction != null)
                            {
                                this.Transaction.Dispose();
                                this.Transaction = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.e(TAG, "CloseDatabase()", ex);
                            this.Transaction = null;
                        }

                        // Handlers are removed before each table is disposed. RecordDeleted
                        // subscriptions are not removed here.
                        foreach (BaseTable table in this.Tables)
                        {
                            /* Un-hook our events */
                            table.TableChanged -= Table_TableChanged;
                            table.Dispose();
                        }
                        // Every table property is nulled, so code that reads one after close gets
                        // null until the next OpenDatabase.
                        this.Contacts = null;
                        this.Events = null;
                        this.Tasks = null;
                        this.Memos = null;
                        this.Histories = null;
                        this.InternalEvents = null;
                        this.Preferences = null;
                        this.PriorityStrings = null;
                        this.Categories = null;
                        this.Userfields = null;
                        this.Alarms = null;
                        this.Deleted = null;

                        // ExpenseTypes is set to null here, like the other table properties.
                        this.Expenses = null;
                        this.ExpenseCurrency = null;
                        this.ExpenseMethods = null;
                        this.ExpenseTypes = null;

                        this.Deals = null;
                        this.DealStages = null;

                        this.ActivityTypes = null;
                        this.Attachments = null;
                        this.Users = null;
                        this.Filters = null;
                        this.ChatMessages = null;
                        this.ChatConversations = null;
                        this.ContactNotes = null;
                        this.Templates = null;

                        // The finally nulls DBConnection even if Close or Dispose throws. In that
                        // case the exception still escapes after the outer finally releases the
                        // lock.
                        try
                        {
                            this.DBConnection.Close();
                            this.DBConnection.Dispose();
                        }
                        finally
                        {
                            this.DBConnection = null;
                        }

                        // Emptying the list keeps later BeginTransaction or VerifyFields calls
                        // from reaching disposed tables.
                        this.Tables.Clear();

                        // Pooled connections keep the file open; clearing both providers' pools and
                        // collecting lets the file be deleted or reopened right after close, as
                        // DeleteDatabase does.
                        SQLiteConnection.ClearAllPools();
                        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

                        /* And let's run garbage collection */
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    this.LogLock("TransactionLock [CloseDatabase()]", false);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.TransactionLock);
                }
            }
            else
            {
                Log.e(TAG, "CloseDatabase() failed due to lock");
            }
        }

        /// <summary>
        /// Runs one SQL statement as written. The provider is chosen by IsEncrypted to match the
        /// connection type.
        /// </summary>
        private void CreateTable(string sCreateTable)
        {
            if (this.IsEncrypted)
            {
                // The casts with as yield null when no transaction is open, so the statement then
                // runs outside any transaction.
                using (Microsoft.Data.Sqlite.SqliteCommand command = new Microsoft.Data.Sqlite.SqliteCommand(sCreateTable, this.DBConnection as Microsoft.Data.Sqlite.SqliteConnection, this.Transaction as Microsoft.Data.Sqlite.SqliteTransaction))
                {
                    command.ExecuteNonQuery();
                }
            }
            else
            {
                using (SQLiteCommand command = new SQLiteCommand(sCreateTable, this.DBConnection as SQLiteConnection, this.Transaction as SQLiteTransaction))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// For an in-memory database, or when no file exists, nothing is closed or deleted.
        /// </summary>
        public void DeleteDatabase()
        {
            Log.d(TAG, "DeleteDatabase()");

            // The database is closed before the file is deleted, because pooled or open handles
            // can keep the file in use.
            if (this.DatabaseExists)
            {
                this.CloseDatabase();
                File.Delete(this.DatabasePath);
            }
        }

        /// <summary>
        /// True only when OpenDatabase finished and CloseDatabase has not run since, and a
        /// connection object exists.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this._IsOpen && (this.DBConnection != null);
            }
        }

        /// <summary>
        /// Checks the file on disk each time it is read. It does not consult the connection.
        /// </summary>
        public bool DatabaseExists
        {
            get
            {
                if (this.IsMemoryDB)
                {
                    return false;
                }
                return File.Exists(this.DatabasePath);
            }
        }

        /// <summary>
        /// Set by OpenDatabase on each successful create or open: false when the file had to be
        /// created, true otherwise.
        /// </summary>
        public bool DidDatabaseExistBeforeOpen { get; private set; }

        /// <summary>
        /// DatabasePath combines these two values.
        /// </summary>
        public string DatabaseFolder { get; }
        public string DatabaseFile { get; }
        /// <summary>
        /// Null for an in-memory database. Callers that pass this value to File methods rely on
        /// DatabaseExists being false first, as DeleteDatabase does.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                if (this.IsMemoryDB)
                {
                    return null;
                }
                return Path.Combine(this.DatabaseFolder, this.DatabaseFile);
            }
        }

        /// <summary>
        /// Stores schema version 1 in Preferences whenever the stored value differs. There are no
        /// migration steps per version; only the marker is written.
        /// </summary>
        private void UpdateDatabaseSchema(long lSchemaVersion)
        {
            Log.d(TAG, "UpdateDatabaseSchema(" + lSchemaVersion.ToString() + ", " + 1L.ToString() + ") START");

            // The zero test is covered by the second test, so in effect this runs for any value
            // other than 1. For example, 0 or 2 both lead to 1 being written.
            if ((lSchemaVersion == 0) || (lSchemaVersion != 1L))
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values["name"] = "dbSchemaVersion";
                values["value_int"] = 1L;
                // If no row is updated (the row does not exist yet), the same values are inserted
                // as a new row. So exactly one write happens.
                if (this.Preferences.UpdateRecords("name=?", new string[] { "dbSchemaVersion" }, values) <= 0)
                {
                    this.Preferences.AddRecord(values);
                }
            }

            Log.d(TAG, "UpdateDatabaseSchema(" + lSchemaVersion.ToString() + ", " + 1L.ToString() + ") END");
        }

        /// <summary>
        /// Loads all categories once and indexes them three ways. Ordinary categories are keyed by
        /// upper-cased name, special ones by special code, and every row by ID. The method also
        /// reports whether any name or code repeats.
        /// </summary>
        public void GetCategories(
            out List<Record> listCategories,
            out Dictionary<string, Record> dictionaryNameToCategory,
            out Dictionary<Categories.SpecialCode, Record> dictionarySpecialCodeToCategory,
            out Dictionary<long, Record> dictionaryIDToCategory,
            out bool bHasDuplicates)
        {
            bool bHasDuplicateEntries = false;
            // The list stays null until rows are read. The end of the method swaps null for an
            // empty list, so callers never receive null.
            listCategories = null;
            dictionaryNameToCategory = new Dictionary<string, Record>();
            dictionarySpecialCodeToCategory = new Dictionary<SpecialCode, Record>();
            dictionaryIDToCategory = new Dictionary<long, Record>();

            // Columns are read by position: 0 is the ID, 1 the name, 5 the special code.
            using (DataTable dataTableCategories = Categories.GetRecords())
            {
                if ((dataTableCategories != null) && (dataTableCategories.Rows.Count > 0))
                {
                    long lSpecialCode = 0;

                    listCategories = BaseTable.ToRecordList(dataTableCategories);
                    if ((listCategories != null) && (listCategories.Count > 0))
                    {
                        foreach (Record recordCategory in listCategories)
                        {
                            // The special code decides which dictionary the record goes into. Zero
                            // means an ordinary named category.
                            lSpecialCode = recordCategory.GetLong(5);


                            // Names are upper-cased so lookups ignore case. For example,
                            // "Business" and "BUSINESS" both map to "BUSINESS".
                            string sCategoryName = recordCategory.GetString(1);
                            if (sCategoryName != null)
                            {
                                sCategoryName = sCategoryName.ToUpper();
                            }
                            // A name already seen flags a duplicate, even when the current record
                            // is a special one whose name is not stored by name.
                            if (dictionaryNameToCategory.ContainsKey(sCategoryName))
                            {
                                bHasDuplicateEntries = true;
                            }
                            // Only special codes are stored in this dictionary, so a record with
                            // code 0 never trips this check.
                            if (dictionarySpecialCodeToCategory.ContainsKey((SpecialCode)(int)lSpecialCode))
                            {
                                bHasDuplicateEntries = true;
                            }


                            // When a key repeats, the later record replaces the earlier one in the
                            // dictionary. The ID dictionary still holds both records.
                            if (lSpecialCode == 0)
                            {
                                dictionaryNameToCategory[sCategoryName] = recordCategory;
                            }
                            else
                            {
                                dictionarySpecialCodeToCategory[(SpecialCode)(int)lSpecialCode] = recordCategory;
                            }
                            // The ID dictionary holds every record, special or not.
                            dictionaryIDToCategory[recordCategory.GetLong(0)] = recordCategory;
                        }
                    }
                }
            }

            // An empty or null table leaves the three dictionaries empty and returns an empty
            // list.
            if (listCategories == null)
            {
                listCategories = new List<Record>();
            }
            bHasDuplicates = bHasDuplicateEntries;
        }

        /// <summary>
        /// Adds each missing default category. The Unfiled and All Categories entries are matched
        /// by special code. Business and Personal are added only when bSpecialCategoriesOnly is
        /// false, and are matched by localized name, case-insensitively.
        /// </summary>
        public void CreateDefaultCategories(bool bSpecialCategoriesOnly = true)
        {
            List<Record> listCategories = null;
            Dictionary<string, Record> dictionaryNameToCategory = null;
            Dictionary<Categories.SpecialCode, Record> dictionarySpecialCodeToCategory = null;
            Dictionary<long, Record> dictionaryIDToCategory = null;
            Dictionary<string, object> values = null;
            // One timestamp is shared by every row added in this call, used both as modifiedHH and
            // as createDate.
            long lTimeNow = BaseTable.ToDateTime(DateTime.UtcNow, true);
            bool bOpenedTransaction = false;


            bool bDuplicatesExist;
            this.GetCategories(out listCategories, out dictionaryNameToCategory, out dictionarySpecialCodeToCategory, out dictionaryIDToCategory, out bDuplicatesExist);

            // A transaction is opened only when fewer than 4 categories exist. Otherwise each
            // AddRecord runs without a transaction opened here.
            if ((listCategories != null) && (listCategories.Count < 4))
            {
                this.BeginTransaction();
                bOpenedTransaction = true;
            }


            // Every default row sets all six is flags to 1, so the category is enabled for
            // contacts, calendar, tasks, memos, history and expenses.
            if (!dictionarySpecialCodeToCategory.ContainsKey(SpecialCode.Unfiled))
            {
                values = new Dictionary<string, object>();
                values["clxcategory"] = App.GetString("CategoryUnfiled");
                values["specialCode"] = 100L;
                // Unfiled stores special code 100 and color index 10, with its color taken from
                // the no-category entry of the Colors table.
                values["color"] = Categories.ToColor(Categories.Colors[Categories.DEFAULT_COLORINDEX_NOCATEGORY]);
                values["colorIndex"] = 10L;
                values["isContact"] = 1L;
                values["isCalendar"] = 1L;
                values["isTask"] = 1L;
                values["isMemo"] = 1L;
                values["isHistory"] = 1L;
                values["isExpense"] = 1L;
                values["modifiedHH"] = lTimeNow;
                values["createDate"] = lTimeNow;
                this.Categories.AddRecord(values);
            }
            // All Categories stores special code 90 with color and color index both 0.
            if (!dictionarySpecialCodeToCategory.ContainsKey(SpecialCode.AllCategories))
            {
                values = new Dictionary<string, object>();
                values["clxcategory"] = App.GetString("CategoryAllCategories");
                values["specialCode"] = 90L;
                values["color"] = 0L;
                values["colorIndex"] = 0L;
                values["isContact"] = 1L;
                values["isCalendar"] = 1L;
                values["isTask"] = 1L;
                values["isMemo"] = 1L;
                values["isHistory"] = 1L;
                values["isExpense"] = 1L;
                values["modifiedHH"] = lTimeNow;
                values["createDate"] = lTimeNow;
                this.Categories.AddRecord(values);
            }

            // The ordinary defaults store special code 0, so GetCategories will index them by name
            // on the next call.
            if (!bSpecialCategoriesOnly)
            {
                // The localized name is upper-cased to match GetCategories' keys, so an existing
                // "business" entry counts as present.
                if (!dictionaryNameToCategory.ContainsKey(App.GetString("CategoryBusiness").ToUpper()))
                {
                    values = new Dictionary<string, object>();
                    values["clxcategory"] = App.GetString("CategoryBusiness");
                    values["specialCode"] = 0L;
                    values["color"] = Categories.ToColor(Categories.Colors[19]);
                    values["colorIndex"] = 19L;
                    values["isContact"] = 1L;
                    values["isCalendar"] = 1L;
                    values["isTask"] = 1L;
                    values["isMemo"] = 1L;
                    values["isHistory"] = 1L;
                    values["isExpense"] = 1L;
                    values["modifiedHH"] = lTimeNow;
                    values["createDate"] = lTimeNow;
                    this.Categories.AddRecord(values);
                }

                if (!dictionaryNameToCategory.ContainsKey(App.GetString("CategoryPersonal").ToUpper()))
                {
                    values = new Dictionary<string, object>();
                    values["clxcategory"] = App.GetString("CategoryPersonal");
                    values["specialCode"] = 0L;
                    values["color"] = Categories.ToColor(Categories.Colors[22]);
                    values["colorIndex"] = 22L;
                    values["isContact"] = 1L;
                    values["isCalendar"] = 1L;
                    values["isTask"] = 1L;
                    values["isMemo"] = 1L;
                    values["isHistory"] = 1L;
                    values["isExpense"] = 1L;
                    values["modifiedHH"] = lTimeNow;
                    values["createDate"] = lTimeNow;
                    this.Categories.AddRecord(values);
                }
            }

            // The commit happens only when this method opened the transaction. Otherwise the
            // inserts stay in whatever state they were in before.
            if (bOpenedTransaction)
            {
                this.CommitTransaction();
            }
        }

        /// <summary>
        /// Asks every table in Tables order to check its own fields. Before OpenDatabase fills the
        /// list this does nothing.
        /// </summary>
        protected void VerifyFields()
        {
            Log.d(TAG, "VerifyFields()");

            foreach (BaseTable table in this.Tables)
            {
                table.VerifyFields();
            }
        }

        /// <summary>
        /// Opens one transaction on the connection and gives the same object to every table, so all
        /// table writes go into it. Calling again while one is open does nothing, so calls do not
        /// nest.
        /// </summary>
        public void BeginTransaction()
        {
            this.CheckLock(this.TransactionLock, "TransactionLock [BeginTransaction()]");
            if (System.Threading.Monitor.TryEnter(this.TransactionLock, LockTimeout))
            {
                try
                {
                    this.LogLock("TransactionLock [BeginTransaction()]", true);
                    try
                    {
                        // No transaction is opened when the connection is null, for example after
                        // CloseDatabase.
                        if (this.Transaction == null)
                        {
                            if (this.DBConnection != null)
                            {
                                this.Transaction = this.DBConnection.BeginTransaction();
                                // Tables in the list share the transaction. A table object created
                                // later would not get it until the next BeginTransaction.
                                foreach (BaseTable table in this.Tables)
                                {
                                    table.Transaction = this.Transaction;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged, so callers get no exception. Transaction stays
                        // null and later writes run outside any transaction.
                        Log.e(TAG, "BeginTransaction()", ex);
                    }
                    this.LogLock("TransactionLock [BeginTransaction()]", false);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.TransactionLock);
                }
            }
            else
            {
                Log.e(TAG, "BeginTransaction() failed due to lock");
            }
        }

        /// <summary>
        /// Commits the shared transaction, then disposes it and clears it from every table. Without
        /// an open transaction, or without a connection, the method does nothing.
        /// </summary>
        public void CommitTransaction()
        {
            this.CheckLock(this.TransactionLock, "TransactionLock [CommitTransaction()]");
            if (System.Threading.Monitor.TryEnter(this.TransactionLock, LockTimeout))
            {
                try
                {
                    this.LogLock("TransactionLock [CommitTransaction()]", true);
                    // Busy or Locked results are retried. For example, Busy on the first three
                    // tries and success on the fourth sleeps about 1.5 seconds in total.
                    if (this.Transaction != null)
                    {
                        if (this.DBConnection != null)
                        {
                            // Commit is tried up to 10 times with 500 ms between tries, about 5
                            // seconds in all, and only for Busy or Locked; other errors are thrown
                            // again. If all 10 tries fail with Busy, the last error is thrown
                            // again.
                            for (int i = 0; i < 10; i++)
                            {
                                try
                                {
                                    this.Transaction.Commit();
                                    break;
                                }
                                catch (System.Data.SQLite.SQLiteException sqe)
                                {
                                    // Only System.Data.SQLite exceptions are caught. A
                                    // Microsoft.Data.Sqlite failure leaves on the first try
                                    // without a retry.
                                    Log.d(TAG, "CommitTransaction() SQLite error: " + sqe.ResultCode.ToString());

                                    // SQLITE_BUSY / SQLITE_LOCKED
                                    if ((sqe.ResultCode == System.Data.SQLite.SQLiteErrorCode.Busy) ||
                                        (sqe.ResultCode == System.Data.SQLite.SQLiteErrorCode.Locked))
                                    {
                                        if (i >= 9)
                                        {
                                            throw;
                                        }
                                        // Busy
                                        //  database is locked by another process
                                        Log.d(TAG, "CommitTransaction() db busy, retrying (#" + (i + 1).ToString() + ")");
                                        System.Threading.Thread.Sleep(500);
                                    }
                                    else
                                    {
                                        // When an exception leaves this loop, the disposal below
                                        // is skipped. Transaction and the tables' references stay
                                        // set until CancelTransaction or CloseDatabase runs.
                                        throw sqe;
                                    }
                                }
                            }

                            // Reached only after a Commit has succeeded, since every failure path
                            // throws.
                            this.Transaction.Dispose();
                            this.Transaction = null;

                            foreach (BaseTable table in this.Tables)
                            {
                                table.Transaction = null;
                            }
                        }
                    }
                    this.LogLock("TransactionLock [CommitTransaction()]", false);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.TransactionLock);
                }
            }
            else
            {
                Log.e(TAG, "CommitTransaction() failed due to lock");
            }
        }

        /// <summary>
        /// Rolls back the shared transaction and clears it from this database and every table.
        /// Without an open transaction, this does nothing.
        /// </summary>
        public void CancelTransaction()
        {
            this.CheckLock(this.TransactionLock, "TransactionLock [CancelTransaction()]");
            if (System.Threading.Monitor.TryEnter(this.TransactionLock, LockTimeout))
            {
                try
                {
                    this.LogLock("TransactionLock [CancelTransaction()]", true);
                    // Unlike CommitTransaction, this does not check DBConnection before rolling
                    // back.
                    if (this.Transaction != null)
                    {
                        this.Transaction.Rollback();
                        this.Transaction.Dispose();
                        this.Transaction = null;

                        foreach (BaseTable table in this.Tables)
                        {
                            table.Transaction = null;
                        }
                    }
                    this.LogLock("TransactionLock [CancelTransaction()]", false);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.TransactionLock);
                }
            }
            else
            {
                Log.e(TAG, "CancelTransaction() failed due to lock");
            }
        }

        /// <summary>
        /// Reads Transaction without taking TransactionLock, so the answer can change as soon as it
        /// returns.
        /// </summary>
        public bool IsInTransaction()
        {
            return (this.Transaction != null);
        }

        /// <summary>
        /// Removes the generated instances of one event and zeroes its instance dates. A zero
        /// firstInstanceDate makes CreateInternalEvents pick the event up again. No lock is taken
        /// here.
        /// </summary>
        public void DeleteInternalEventByEventID(long lEventID)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();

            Log.d(TAG, "DeleteInternalEventByEventID(" + lEventID.ToString() + ")");
            // Instances are linked to their event through master_id.
            this.InternalEvents.DeleteRecords("master_id=?", new string[] { lEventID.ToString() });

            // Both dates are set to 0, which matches the first-instance test in both queries of
            // CreateInternalEvents.
            values.Add("firstInstanceDate", 0);
            values.Add("lastInstanceDate", 0);
            this.Events.UpdateRecord(lEventID, values);
        }

        /// <summary>
        /// This form also removes the two record types that ClearBirthdaysAnniversaries deletes.
        /// </summary>
        public void ClearInternalEvents()
        {
            this.ClearInternalEvents(true);
        }

        /// <summary>
        /// Wipes generated instances and alarms and marks holidays (and optionally birthdays and
        /// anniversaries) as not built, so the next CreateInternalEvents rebuilds them. Nothing
        /// happens while a sync is running.
        /// </summary>
        public void ClearInternalEvents(bool bClearBirthdaysAnniversaries)
        {
            // The early return also skips clearing alarms and resetting the built flags.
            if (App.CurrentApp.IsSyncing)
            {
                Log.d(TAG, "ClearInternalEvents() skipping, since Sync is running");
                return;
            }

            Log.d(TAG, "ClearInternalEvents() [ClearBirthdaysAnniversary=" + bClearBirthdaysAnniversaries.ToString() + "]");
            Dictionary<string, object> values = new Dictionary<string, object>();

            this.CheckLock(this.InternalEventLock, "InternalEventLock [ClearInternalEvents()]");
            if (System.Threading.Monitor.TryEnter(this.InternalEventLock, LockTimeout))
            {
                try
                {
                    this.LogLock("InternalEventLock [ClearInternalEvents()]", true);
                    // With false, rows of internal_recordType 10000 and 10001 are kept and every
                    // other generated row is deleted.
                    if (!bClearBirthdaysAnniversaries)
                    {
                        // The two types kept here are the same two that
                        // ClearBirthdaysAnniversaries deletes.
                        string sqlWhereClause = "internal_recordType!=? AND internal_recordType!=?";
                        string[] sqlWhereArgs = new string[] { 10000.ToString(), 10001.ToString() };

                        this.InternalEvents.DeleteRecords(sqlWhereClause, sqlWhereArgs);
                    }
                    else
                    {
                        this.InternalEvents.DeleteAllRecords();
                    }

                    values.Add("firstInstanceDate", 0);
                    values.Add("lastInstanceDate", 0);
                    // Null where arguments are passed, so every event's instance dates are reset
                    // to 0 and every event qualifies for rebuilding.
                    this.Events.UpdateRecords(null, null, values);

                    this.LogLock("InternalEventLock [ClearInternalEvents()]", false);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.InternalEventLock);
                }
            }
            else
            {
                Log.e(TAG, "ClearInternalEvents() failed due to lock");
            }

            // Alarms are deleted and the flags reset outside the lock, so these steps run even
            // when InternalEventLock could not be taken.
            this.Alarms.DeleteAllRecords();

            // Resetting HolidaysBuilt makes CreateInternalEvents call
            // HolidayHelper.AddHolidaysToInternalEvents again.
            App.Prefs.Events.HolidaysBuilt = false;

            if (bClearBirthdaysAnniversaries)
            {
                App.Prefs.Events.BirthdaysBuilt = false;
                App.Prefs.Events.AnniversariesBuilt = false;
            }
        }

        /// <summary>
        /// Deletes only internal events of types 10000 and 10001 and marks both as not built. Event
        /// instance dates and alarms are left alone.
        /// </summary>
        public void ClearBirthdaysAnniversaries()
        {
            Log.d(TAG, "ClearBirthdaysAnniversaries()");

            this.CheckLock(this.InternalEventLock, "InternalEventLock [ClearBirthdaysAnniversaries()]");
            if (System.Threading.Monitor.TryEnter(this.InternalEventLock, LockTimeout))
            {
                try
                {
                    this.LogLock("InternalEventLock [ClearBirthdaysAnniversaries()]", true);

                    // OR here is the exact opposite of the kept-rows filter in
                    // ClearInternalEvents.
                    string sqlWhereClause = "internal_recordType=? OR internal_recordType=?";
                    string[] sqlWhereArgs = new string[] { 10000.ToString(), 10001.ToString() };

                    this.InternalEvents.DeleteRecords(sqlWhereClause, sqlWhereArgs);

                    this.LogLock("InternalEventLock [ClearBirthdaysAnniversaries()]", false);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.InternalEventLock);
                }
            }
            else
            {
                Log.e(TAG, "ClearBirthdaysAnniversaries() failed due to lock");
            }

            // The flags are reset even when the lock timed out and nothing was deleted.
            App.Prefs.Events.BirthdaysBuilt = false;
            App.Prefs.Events.AnniversariesBuilt = false;
        }

        /// <summary>
        /// Passes contact ID 0, which adds no contact filter, and throws away whether anything was
        /// added.
        /// </summary>
        public bool CreateInternalEvents(DateTime dtStartRange, DateTime dtEndRange, bool bAlarmsOnly)
        {
            bool bDummy = false;
            return (this.CreateInternalEvents(dtStartRange, dtEndRange, bAlarmsOnly, out bDummy, 0));
        }
        /// <summary>
        /// Generates instances for events in two passes, then builds holidays, birthdays and
        /// anniversaries once if their flags say they are not built. Returns true once any query
        /// returned a table, or when the lock could not be taken; bAdded tells whether any event
        /// row was processed.
        /// </summary>
        public bool CreateInternalEvents(DateTime dtStartRange, DateTime dtEndRange, bool bAlarmsOnly, out bool bAdded, long lContactID)
        {
            bool bStopped = false;
            Log.d(TAG, "CreateInternalEvents(" + dtStartRange.ToString("yyyy-MM-dd HH:mm:ss") + ", " + dtEndRange.ToString("yyyy-MM-dd HH:mm:ss") + ", " + bAlarmsOnly.ToString() + ") START");

            string sqlWhereClause = null;
            List<string> listWhereArguments = new List<string>();
            List<Record> listCategories = null;
            Dictionary<string, Record> dictionaryNameToCategory = null;
            Dictionary<SpecialCode, Record> dictionarySpecialCodeToCategory = null;
            Dictionary<long, Record> dictionaryIDToCategory = null;
            bool bGatheredInternalEvents = false;
            bool bBuiltOtherInternalEventTypes = false;
            bAdded = false;

            // No CheckLock or LogLock here, unlike the other locked methods. On timeout the method
            // returns true without doing anything.
            if (System.Threading.Monitor.TryEnter(this.InternalEventLock, LockTimeout))
            {
                try
                {
                    // Pass 0 handles events that have never been expanded. Pass 1 handles
                    // recurring events that are unexpanded or whose last instance ends before the
                    // range end.
                    for (int iSource = 0; iSource < 2; iSource++)
                    {
                        listWhereArguments.Clear();

                        sqlWhereClause = "";
                        if (iSource == 0)
                        {
                            // Matches events that start or end inside the range, both ends
                            // included. An event that starts before and ends after the range
                            // matches neither test.
                            sqlWhereClause = "((startTimestampUTC >= ? AND startTimestampUTC <= ?) OR (endTimestampUTC >= ? AND endTimestampUTC <= ?)) AND (firstInstanceDate = ?)";

                            listWhereArguments.Add(BaseTable.ToDateTime(dtStartRange, true).ToString());
                            listWhereArguments.Add(BaseTable.ToDateTime(dtEndRange, true).ToString());
                            listWhereArguments.Add(BaseTable.ToDateTime(dtStartRange, true).ToString());
                            listWhereArguments.Add(BaseTable.ToDateTime(dtEndRange, true).ToString());
                            listWhereArguments.Add("0");
                        }
                        if (iSource == 1)
                        {
                            sqlWhereClause = "";
                            // A non-empty rrule marks a recurring event. For example, a series
                            // whose lastInstanceDate falls before dtEndRange is selected so its
                            // instances can be extended.
                            sqlWhereClause += "((length(rrule) > 0) AND (firstInstanceDate =? OR lastInstanceDate =? OR lastInstanceDate < ?))";

                            listWhereArguments.Add("0");
                            listWhereArguments.Add("0");
                            listWhereArguments.Add(BaseTable.ToDateTime(dtEndRange, true).ToString());
                        }

                        // Each filter wraps the clause built so far in parentheses, and appends
                        // its argument in the same order as its question mark.
                        if (bAlarmsOnly)
                        {
                            sqlWhereClause = "(" + sqlWhereClause + ") AND (alarmMins != ?)";
                            listWhereArguments.Add((-1L).ToString());
                        }

                        // The id is matched between semicolons. For example, 42 matches ";7;42;"
                        // but not ";142;".
                        if (lContactID > 0)
                        {
                            sqlWhereClause = "(" + sqlWhereClause + ") AND (multiContactIds LIKE ?)";
                            listWhereArguments.Add("%;" + lContactID.ToString() + ";%");
                        }


                        bool bHasDuplicates = false;
                        // Rows are written in batches of 50 per transaction. For example, 120 rows
                        // commit after rows 50 and 100, and the last 20 commit after the loop.
                        using (DataTable dataTableEvents = this.Events.GetRecords(sqlWhereClause, listWhereArguments.ToArray()))
                        {
                            if ((dataTableEvents != null) && (dataTableEvents.Rows.Count > 0))
                            {
                                int iOnRowGroup = 0;
                                int iOnRowMain = 0;

                                bGatheredInternalEvents = true;
                                foreach (DataRow @record in dataTableEvents.Rows)
                                {
                                    // A batch opens its transaction on its first row.
                                    // BeginTransaction does nothing if a transaction is already
                                    // open.
                                    if (iOnRowGroup == 0)
                                    {
                                        this.BeginTransaction();
                                    }

                                    iOnRowGroup++;
                                    iOnRowMain++;

                                    // Categories are loaded once, on the first row of either pass,
                                    // and reused for the rest of the call. The duplicate flag is
                                    // not used here.
                                    if (listCategories == null)
                                    {
                                        this.GetCategories(out listCategories, out dictionaryNameToCategory, out dictionarySpecialCodeToCategory, out dictionaryIDToCategory, out bHasDuplicates);
                                    }

                                    this.CreateInternalEventLocked(record, dtStartRange, dtEndRange, dictionaryNameToCategory, dictionarySpecialCodeToCategory);

                                    // Committing every 50 rows keeps each transaction short and
                                    // logs progress for large tables.
                                    if (iOnRowGroup >= 50)
                                    {
                                        this.CommitTransaction();
                                        iOnRowGroup = 0;

                                        Log.d(TAG, "On record " + iOnRowMain.ToString() + " of " + dataTableEvents.Rows.Count.ToString());
                                    }

                                    bAdded = true;
                                }

                                // This commits the final partial batch. With an exact multiple of
                                // 50, it was already committed in the loop.
                                if (iOnRowGroup > 0)
                                {
                                    this.CommitTransaction();
                                }
                            }
                            else if (dataTableEvents != null)
                            {
                                // An empty result still counts as gathered, so the method returns
                                // true even when nothing needed building.
                                bGatheredInternalEvents = true;
                            }
                        }

                        // This runs once, after pass 0, even when that pass found no events.
                        if (!bBuiltOtherInternalEventTypes)
                        {
                            if (!App.Prefs.Events.HolidaysBuilt)
                            {
                                HolidayHelper.AddHolidaysToInternalEvents();
                            }

                            if (App.Prefs.Events.BirthdaysShow && !App.Prefs.Events.BirthdaysBuilt)
                            {
                                this.AddBirthdaysToInternalEvents();
                            }

                            if (App.Prefs.Events.AnniversariesShow && !App.Prefs.Events.AnniversariesBuilt)
                            {
                                this.AddAnniversariesToInternalEvents();
                            }

                            bBuiltOtherInternalEventTypes = true;
                        }

                        // Stays true for pass 1 once set in pass 0. The method returns false only
                        // if neither query returned a table.
                        if (bGatheredInternalEvents)
                        {
                            bStopped = true;
                        }

                        // Both tables are marked decrypted after each pass, whatever their earlier
                        // state.
                        this.Events.IsDecryptedForSingleRecord = true;
                        this.InternalEvents.IsDecryptedForSingleRecord = true;

                        Log.d(TAG, "CreateInternalEvents() Finished building records");
                    }
                }
                catch (Exception ex)
                {
                    // An exception rolls back the open batch. Batches committed earlier stay in
                    // place, and the loop stops with the current bStopped value.
                    Log.e(TAG, "CreateInternalEvents()", ex);
                    this.CancelTransaction();
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.InternalEventLock);
                }
            }
            else
            {
                Log.d(TAG, "CreateInternalEvents() Failed to obtain InternalEventLock, skipping");
                // A lock timeout is reported as stopped so callers do not treat it as a failure to
                // gather.
                bStopped = true;
            }

            Log.d(TAG, "CreateInternalEvents() END");

            // bAdded has already been set through the out parameter by this point.
            return bStopped;
        }

        /// <summary>
        /// Builds instances for one event by ID. An ID that is not found does nothing.
        /// </summary>
        public void CreateInternalEvent(long lEventID, DateTime dtStartRange, DateTime dtEndRange)
        {
            using (DataTable dataTableEvent = this.Events.GetRecord(lEventID))
            {
                if ((dataTableEvent != null) && (dataTableEvent.Rows.Count > 0))
                {
                    // DateTime.MinValue means no end was given. The range then runs to the
                    // midnight that follows the event's end date. For example, an end at 14:30 on
                    // some day gives 00:00 UTC of the next day.
                    if (dtEndRange == DateTime.MinValue)
                    {
                        dtEndRange = BaseTable.ToDateTime((long)dataTableEvent.Rows[0]["endTimestampUTC"]);
                        dtEndRange = new DateTime(dtEndRange.Year, dtEndRange.Month, dtEndRange.Day, 0, 0, 0, 0, DateTimeKind.Utc);
                        dtEndRange = dtEndRange.AddDays(1);
                    }

                    // The start of the range is passed through unchanged. Only the end is filled
                    // in.
                    this.CreateInternalEvent(dataTableEvent.Rows[0], dtStartRange, dtEndRange);
                }
            }
        }

        /// <summary>
        /// Locked wrapper around CreateInternalEventLocked. Null category dictionaries are passed
        /// through as they are. Because Monitor is reentrant, a thread already inside
        /// CreateInternalEvents can call this without blocking.
        /// </summary>
        public void CreateInternalEvent(DataRow @record, DateTime dtStartRange, DateTime dtEndRange, Dictionary<string, Record> dictionaryNameToCategory = null, Dictionary<SpecialCode, Record> dictionarySpecialCodeToCategory = null)
        {
            if (System.Threading.Monitor.TryEnter(this.InternalEventLock, LockTimeout))
            {
                try
                {
                    this.CreateInternalEventLocked(@record, dtStartRange, dtEndRange, dictionaryNameToCategory, dictionarySpecialCodeToCategory);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this.InternalEventLock);
                }
            }
            else
            {
                // On timeout the event is skipped without an exception, so the caller cannot tell
                // that no instances were built.
                Log.e(TAG, "CreateInternalEvent() Failed to obtain InternalEventLock, skipping");
            }
        }
    }
}
