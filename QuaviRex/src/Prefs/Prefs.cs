/*
 * Keeps the program's preferences in two name-keyed dictionaries, one global and one per-user, and
 * hands both to fifteen typed table objects that read and write entries in them. Every table's
 * change event comes back to OnPreferenceChanged, which starts a background save unless a sync is
 * running, in which case it only raises PendingChangesToSave. Saving walks each dictionary under a
 * one-second lock and turns each entry's ID, Deleted and Changed flags into an add, delete or
 * update on the database's Preferences table, then clears the flags. Export writes both
 * dictionaries to a JSON file; Import merges such a file back, skipping a fixed list of names,
 * saves at once and notifies every table of the changed names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace QuaviRex.Prefs
{
    public class Prefs : INotifyPropertyChanged
    {
        private const string TAG = "Prefs";

        /// <summary>
        /// Global preferences keyed by name; each PrefValue carries its own database ID and
        /// Changed/Deleted flags, which the save methods read and reset. The same instance is given
        /// to every table and is also the lock object for SaveDBPrefs and Import.
        /// </summary>
        private Dictionary<string, QuaviRex.Database.PrefValue> PrefValues;
        /// <summary>
        /// Per-user preferences keyed by name like PrefValues; each entry also carries the UserID
        /// written with it. It is shared with every table and used as the lock object for
        /// SaveUserPrefs and Import.
        /// </summary>
        private Dictionary<string, QuaviRex.Database.PrefValue> UserPrefValues;

        // Table collections
        public GeneralPrefs General { get; set; }
        public ContactsPrefs Contacts { get; set; }
        public EventsPrefs Events { get; set; }
        public TasksPrefs Tasks { get; set; }
        public MemosPrefs Memos { get; set; }
        public AppPrefs App { get; set; }
        public AlarmPrefs Alarms { get; set; }
        public SyncPrefs Sync { get; set; }
        public CategoryPrefs Categories { get; set; }
        public HistoryPrefs Histories { get; set; }
        public ExpensePrefs Expenses { get; set; }
        public DealsPrefs Deals { get; set; }
        public PrivacyPrefs Privacy { get; set; }
        public TemplatePrefs Templates { get; set; }
        public DashboardPrefs Dashboard { get; set; }

        /// <summary>
        /// Set by OnPreferenceChanged when a change arrives during a sync instead of being saved,
        /// and reset only at the end of Save, so it is true while such changes wait for the next
        /// Save.
        /// </summary>
        public bool PendingChangesToSave { get; private set; } = false;

        /// <summary>
        /// Builds a new list of the fifteen table objects on each access; SendPropertyChanged uses
        /// it to reach every table, so a table added as a property must also be added here or it
        /// will not hear about imported changes.
        /// </summary>
        private List<BasePrefs> AllTables
        {
            get
            {
                return new List<BasePrefs>
                {
                    General,
                    Contacts,
                    Events,
                    Tasks,
                    Memos,
                    App,
                    Alarms,
                    Sync,
                    Categories,
                    Histories,
                    Expenses,
                    Deals,
                    Privacy,
                    Templates,
                    Dashboard
                };
            }
        }

        /// <summary>
        /// Raised only through OnPropertyChanged, for properties of this object itself rather than
        /// of the tables.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /******************************************************************************/
        public Prefs(Dictionary<string, QuaviRex.Database.PrefValue> prefValues,  Dictionary<string, QuaviRex.Database.PrefValue> userPrefValues)
        {
            // Both dictionaries are passed to every table by reference, so a value set through any
            // table lands in the same dictionary the save methods walk.
            this.PrefValues = prefValues;
            this.UserPrefValues = userPrefValues;

            this.General = new GeneralPrefs(this.PrefValues, this.UserPrefValues);
            this.Contacts = new ContactsPrefs(this.PrefValues, this.UserPrefValues);
            this.Events = new EventsPrefs(this.PrefValues, this.UserPrefValues);
            this.Tasks = new TasksPrefs(this.PrefValues, this.UserPrefValues);
            this.Memos = new MemosPrefs(this.PrefValues, this.UserPrefValues);
            this.App = new AppPrefs(this.PrefValues, this.UserPrefValues);
            this.Alarms = new AlarmPrefs(this.PrefValues, this.UserPrefValues);
            this.Sync = new SyncPrefs(this.PrefValues, this.UserPrefValues);
            this.Categories = new CategoryPrefs(this.PrefValues, this.UserPrefValues);
            this.Histories = new HistoryPrefs(this.PrefValues, this.UserPrefValues);
            this.Expenses = new ExpensePrefs(this.PrefValues, this.UserPrefValues);
            this.Deals = new DealsPrefs(this.PrefValues, this.UserPrefValues);
            this.Privacy = new PrivacyPrefs(this.PrefValues, this.UserPrefValues);
            this.Templates = new TemplatePrefs(this.PrefValues, this.UserPrefValues);
            this.Dashboard = new DashboardPrefs(this.PrefValues, this.UserPrefValues);

            // Each table's change event routes into OnPreferenceChanged, which chooses between an
            // immediate background save and a deferred one.
            this.General.OnPreferenceChanged += OnPreferenceChanged;
            this.Contacts.OnPreferenceChanged += OnPreferenceChanged;
            this.Events.OnPreferenceChanged += OnPreferenceChanged;
            this.Tasks.OnPreferenceChanged += OnPreferenceChanged;
            this.Memos.OnPreferenceChanged += OnPreferenceChanged;
            this.App.OnPreferenceChanged += OnPreferenceChanged;
            this.Alarms.OnPreferenceChanged += OnPreferenceChanged;
            this.Sync.OnPreferenceChanged += OnPreferenceChanged;
            this.Categories.OnPreferenceChanged += OnPreferenceChanged;
            this.Histories.OnPreferenceChanged += OnPreferenceChanged;
            this.Expenses.OnPreferenceChanged += OnPreferenceChanged;
            this.Deals.OnPreferenceChanged += OnPreferenceChanged;
            this.Privacy.OnPreferenceChanged += OnPreferenceChanged;
            this.Templates.OnPreferenceChanged += OnPreferenceChanged;
            this.Dashboard.OnPreferenceChanged += OnPreferenceChanged;

            // Runs after the subscriptions above, so any change event raised while filling in the
            // locale codes already reaches OnPreferenceChanged.
            InitSpecial();
        }

        /******************************************************************************/
        public void LoadPrefs(Dictionary<string, QuaviRex.Database.PrefValue> prefValues, Dictionary<string, QuaviRex.Database.PrefValue> userPrefValues)
        {
            // Swaps in new dictionaries and has each existing table reload from them; the table
            // objects and their event subscriptions stay as they are, so nothing needs rewiring.
            this.PrefValues = prefValues;
            this.UserPrefValues = userPrefValues;

            this.General.Load(this.PrefValues, this.UserPrefValues);
            this.Contacts.Load(this.PrefValues, this.UserPrefValues);
            this.Events.Load(this.PrefValues, this.UserPrefValues);
            this.Tasks.Load(this.PrefValues, this.UserPrefValues);
            this.Memos.Load(this.PrefValues, this.UserPrefValues);
            this.App.Load(this.PrefValues, this.UserPrefValues);
            this.Alarms.Load(this.PrefValues, this.UserPrefValues);
            this.Sync.Load(this.PrefValues, this.UserPrefValues);
            this.Categories.Load(this.PrefValues, this.UserPrefValues);
            this.Histories.Load(this.PrefValues, this.UserPrefValues);
            this.Expenses.Load(this.PrefValues, this.UserPrefValues);
            this.Deals.Load(this.PrefValues, this.UserPrefValues);
            this.Privacy.Load(this.PrefValues, this.UserPrefValues);
            this.Templates.Load(this.PrefValues, this.UserPrefValues);
            this.Dashboard.Load(this.PrefValues, this.UserPrefValues);

            // Repeated here because the newly loaded set may lack a country code.
            InitSpecial();
        }

        /******************************************************************************/
        public void Save()
        {
            // With no open database nothing is saved and PendingChangesToSave keeps its value.
            if (QuaviRex.App.DB == null || !QuaviRex.App.DB.IsOpen)
                return;

            Log.d(TAG, "Save()");

            // Global entries are saved before per-user ones; nChanges sums attempted writes,
            // failed adds and updates included, and is used only for the log line.
            int nChanges = 0;
            nChanges += SaveDBPrefs();
            nChanges += SaveUserPrefs();
            Log.d(TAG, "Save() updated " + nChanges.ToString() + " preferences");

            // Cleared even when a save method gave up on its lock; the skipped entries keep their
            // Changed flags and go out with the next Save.
            PendingChangesToSave = false;
        }

        /******************************************************************************/
        public void SaveInBackground()
        {
            if (QuaviRex.App.DB == null || !QuaviRex.App.DB.IsOpen)
                return;

            Log.d(TAG, "SaveInBackground()");
            // Save runs on a thread-pool thread, so several background saves may overlap; the
            // per-dictionary locks make them take turns, and the later one finds the flags the
            // earlier one already cleared.
            System.Threading.Tasks.Task.Run(() => Save());
        }

        /******************************************************************************/
        private int SaveDBPrefs()
        {
            if (QuaviRex.App.DB == null || !QuaviRex.App.DB.IsOpen)
                return 0;

            int nChanges = 0;
            QuaviRex.Database.PrefValue oPref = null;
            Dictionary<string, object> oFields = new Dictionary<string, object>();
            List<String> RemoveList = new List<string>();

            // If the lock on PrefValues is not won within 1000 ms the whole pass is skipped and 0
            // is returned, leaving every entry's flags for a later save.
            try
            {
                // 1second Timeout, as in SaveUserPrefs, since this function is also called on exit
                if (System.Threading.Monitor.TryEnter(this.PrefValues, 1000))
                {
                    // Entries are only read and reflagged inside the loop; removals wait for
                    // RemoveList, since removing from the dictionary while enumerating its Keys
                    // would throw InvalidOperationException.
                    foreach (string sPrefName in this.PrefValues.Keys)
                    {
                        oPref = this.PrefValues[sPrefName];
                        oFields.Clear();

                        // A new entry marked Deleted is dropped below without touching the
                        // database. Otherwise a row is added with the name and the changed value,
                        // the string taking precedence if both flags are set, or with the name
                        // alone if neither is.
                        if (oPref.ID == 0)  // Not yet added
                        {
                            if (!oPref.Deleted)
                            {
                                oFields["name"] = oPref.Name;
                                if (oPref.ChangedString)
                                    oFields["value_str"] = oPref.ValueString;
                                else if (oPref.ChangedInt)
                                    oFields["value_int"] = oPref.ValueInt;

                                // The returned ID is stored even when it is not positive, and the
                                // failed add still counts in nChanges.
                                oPref.ID = QuaviRex.App.DB.Preferences.AddRecord(oFields);
                                if (oPref.ID > 0)
                                    Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", added");
                                else
                                    Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", failed to add");
                                nChanges++;
                            }
                        }
                        else if (oPref.Deleted)
                        {
                            // An existing row marked Deleted is deleted regardless of its Changed
                            // flags.
                            QuaviRex.App.DB.Preferences.DeleteRecord(oPref.ID);
                            Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", deleted");
                            nChanges++;
                        }
                        else if (oPref.ChangedString)
                        {
                            // Only the changed column goes into oFields, so the update leaves the
                            // other value column as it is.
                            oFields["value_str"] = oPref.ValueString;
                            if (QuaviRex.App.DB.Preferences.UpdateRecord(oPref.ID, oFields))
                                Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", updated");
                            else
                                Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", failed to update");
                            nChanges++;
                        }
                        else if (oPref.ChangedInt)
                        {
                            oFields["value_int"] = oPref.ValueInt;
                            if (QuaviRex.App.DB.Preferences.UpdateRecord(oPref.ID, oFields))
                                Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", Value=" + oPref.ValueInt.ToString() + ", updated");
                            else
                                Log.d(TAG, "SaveDBPrefs() Preference=" + oPref.Name + ", failed to update");
                            nChanges++;
                        }

                        // Flags are cleared whatever the outcome, so a failed add or update is not
                        // retried until the value changes again.
                        oPref.ChangedString = false;
                        oPref.ChangedInt = false;
                        if (oPref.Deleted)
                            RemoveList.Add(oPref.Name);
                        oPref.Deleted = false;
                    }

                    // Runs after enumeration ends; a deleted name leaves memory whether its row
                    // was deleted or, with ID 0, never written.
                    foreach (String sName in RemoveList)
                        this.PrefValues.Remove(sName);
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "SaveDBPrefs() failed", e);
            }
            finally
            {
                // IsEntered guards the Exit because, when TryEnter timed out, this thread holds no
                // lock and Exit would throw SynchronizationLockException.
                if (System.Threading.Monitor.IsEntered(this.PrefValues))
                    System.Threading.Monitor.Exit(this.PrefValues);
            }

            return nChanges;
        }

        /******************************************************************************/
        private int SaveUserPrefs()
        {
            if (QuaviRex.App.DB == null || !QuaviRex.App.DB.IsOpen)
                return 0;

            int nChanges = 0;
            QuaviRex.Database.PrefValue oPref = null;
            Dictionary<string, object> oFields = new Dictionary<string, object>();
            List<String> RemoveList = new List<string>();

            // Same pass as SaveDBPrefs, over UserPrefValues with the same one-second lock; here a
            // lock timeout is also logged.
            try
            {
                // 1second Timeout, needed since this function is called on exit and deadlock can occur
                if (System.Threading.Monitor.TryEnter(this.UserPrefValues, 1000))
                {
                    foreach (string sPrefName in this.UserPrefValues.Keys)
                    {
                        oPref = this.UserPrefValues[sPrefName];
                        oFields.Clear();
                        // userID goes into every record, adds and updates alike, so user rows go
                        // to the same Preferences table as global ones with their owner's ID
                        // attached.
                        oFields["userID"] = oPref.UserID;

                        // Same add rules as SaveDBPrefs: the name and the changed value are added
                        // next to the userID already in oFields.
                        if (oPref.ID == 0)  // Not yet added
                        {
                            if (!oPref.Deleted)
                            {
                                oFields["name"] = oPref.Name;
                                if (oPref.ChangedString)
                                    oFields["value_str"] = oPref.ValueString;
                                else if (oPref.ChangedInt)
                                    oFields["value_int"] = oPref.ValueInt;

                                oPref.ID = QuaviRex.App.DB.Preferences.AddRecord(oFields);
                                if (oPref.ID > 0)
                                    Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", added");
                                else
                                    Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", failed to add");
                                nChanges++;
                            }
                        }
                        else if (oPref.Deleted)
                        {
                            QuaviRex.App.DB.Preferences.DeleteRecord(oPref.ID);
                            Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", deleted");
                            nChanges++;
                        }
                        else if (oPref.ChangedString)
                        {
                            oFields["value_str"] = oPref.ValueString;
                            if (QuaviRex.App.DB.Preferences.UpdateRecord(oPref.ID, oFields))
                                Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", updated");
                            else
                                Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", failed to update");
                            nChanges++;
                        }
                        else if (oPref.ChangedInt)
                        {
                            oFields["value_int"] = oPref.ValueInt;
                            if (QuaviRex.App.DB.Preferences.UpdateRecord(oPref.ID, oFields))
                                Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", Value=" + oPref.ValueInt.ToString() + ", updated");
                            else
                                Log.d(TAG, "SaveUserPrefs() Preference=" + oPref.Name + ", failed to update");
                            nChanges++;
                        }

                        oPref.ChangedString = false;
                        oPref.ChangedInt = false;
                        if (oPref.Deleted)
                            RemoveList.Add(oPref.Name);
                        oPref.Deleted = false;
                    }

                    // Removed after enumeration for the same reason as in SaveDBPrefs.
                    foreach (String sName in RemoveList)
                        this.UserPrefValues.Remove(sName);
                }
                else
                {
                    Log.e(TAG, "SaveUserPrefs() failed due to lock");
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "SaveUserPrefs() failed", e);
            }
            finally
            {
                if (System.Threading.Monitor.IsEntered(this.UserPrefValues))
                    System.Threading.Monitor.Exit(this.UserPrefValues);
            }

            return nChanges;
        }

        /******************************************************************************/
        /******************************************************************************/
        /******************************************************************************/
        private void OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Outside a sync any single change saves both whole dictionaries in the background;
            // each entry is written or skipped according to its own ID and flags.
            if (!QuaviRex.App.CurrentApp.IsSyncing)
            {
                SaveInBackground();
                return;
            }

            // During a sync the change stays flagged in its dictionary and is only marked pending
            // here.
            PendingChangesToSave = true;
            Log.d(TAG, "OnPreferenceChanged() Delaying preference save due to sync (Preference: " + e.Name + ")");
        }

        /******************************************************************************/
        public void InitSpecial()
        {
            // Runs only when no country code is set, so a stored choice is never overwritten.
            // Example: with current culture en-US, RegionInfo gives US and the culture gives en,
            // so CountryCode and LanguageCountry become US and LanguageCode becomes en.
            if (String.IsNullOrEmpty(this.General.CountryCode))
            {
                try
                {
                    System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
                    // RegionInfo built from an LCID throws ArgumentException for a neutral culture
                    // or one with no usable LCID; the empty catch then leaves all three codes
                    // unset, and the next LoadPrefs tries again.
                    System.Globalization.RegionInfo ri = new System.Globalization.RegionInfo(ci.LCID);
                    this.General.CountryCode = ri.TwoLetterISORegionName;
                    this.General.LanguageCode = ci.TwoLetterISOLanguageName;
                    this.General.LanguageCountry = ri.TwoLetterISORegionName;
                }
                catch
                {
                }
            }
        }

        /******************************************************************************/
        protected void OnPropertyChanged(string sProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sProperty));
        }

        /******************************************************************************/
        /******************************************************************************/
        /******************************************************************************/
        public bool Export(string sFileName)
        {
            if (String.IsNullOrWhiteSpace(sFileName))
            {
                Log.d(TAG, "Export() failed, invalid filename");
                return false;
            }

            bool bExported = false;

            try
            {
                Newtonsoft.Json.Linq.JObject oPrefs = new Newtonsoft.Json.Linq.JObject();

                // Null dictionaries are left out; PrefValues goes first, UserPrefValues second.
                List<Dictionary<String, QuaviRex.Database.PrefValue>> allPrefs = new List<Dictionary<String, QuaviRex.Database.PrefValue>>();
                if (this.PrefValues != null)
                    allPrefs.Add(this.PrefValues);
                if (this.UserPrefValues != null)
                    allPrefs.Add(this.UserPrefValues);

                foreach (Dictionary<String, QuaviRex.Database.PrefValue> eachPrefs in allPrefs)
                {
                    // An empty dictionary adds no section to the JSON at all.
                    if (eachPrefs != null && eachPrefs.Count > 0)
                    {
                        Newtonsoft.Json.Linq.JArray oSet = new Newtonsoft.Json.Linq.JArray();
                        foreach (String pref in eachPrefs.Keys)
                        {
                            Newtonsoft.Json.Linq.JObject oInfo = new Newtonsoft.Json.Linq.JObject();

                            oInfo.Add("Name", pref);
                            QuaviRex.Database.PrefValue prefValue = eachPrefs[pref];
                            // Each entry is exported as either its string or its int, never both,
                            // and a non-null ValueString wins. Example: a user entry
                            // privateTimeout holding only an int becomes
                            // {"Name":"privateTimeout","Value":300000} under UserPreferences.
                            if (prefValue.ValueString != null)
                                oInfo.Add("Value", prefValue.ValueString);
                            else
                                oInfo.Add("Value", prefValue.ValueInt);

                            oSet.Add(oInfo);
                        }

                        // Reference comparison picks the section name, Preferences for the global
                        // set and UserPreferences for the per-user set.
                        if (eachPrefs == this.PrefValues)
                            oPrefs.Add("Preferences", oSet);
                        else if (eachPrefs == this.UserPrefValues)
                            oPrefs.Add("UserPreferences", oSet);

                        // The result is true once at least one non-empty set was added.
                        bExported = true;
                    }
                }

                // Every name is written, including those IsImportIncluded later rejects. The file
                // is written even when both sets were empty, giving {} with a false result.
                if (File.Exists(sFileName))
                    File.Delete(sFileName);
                File.WriteAllText(sFileName, oPrefs.ToString());
            }
            catch (Exception e)
            {
                Log.e(TAG, "Export()", e);
                bExported = false;
            }

            return bExported;
        }

        /******************************************************************************/
        public bool Import(string sFileName)
        {
            if (String.IsNullOrWhiteSpace(sFileName))
            {
                Log.d(TAG, "Import() failed, invalid filename");
                return false;
            }
            if (!File.Exists(sFileName))
            {
                Log.d(TAG, "Import() failed, file does not exist (" + sFileName + ")");
                return false;
            }

            bool bImported = false;
            List<String> ChangedPrefs = new List<string>();

            try
            {
                Newtonsoft.Json.Linq.JObject oPrefs = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(sFileName));

                List<Dictionary<String, QuaviRex.Database.PrefValue>> allPrefs = new List<Dictionary<String, QuaviRex.Database.PrefValue>>();
                // Owner for newly created user entries: the UserID of the first existing user
                // entry, else App.CurrentUserID if positive, else 0.
                long lUserID = 0
;
                if (this.UserPrefValues != null && this.UserPrefValues.Count > 0)
                    lUserID = this.UserPrefValues.First().Value.UserID;
                else if (QuaviRex.App.CurrentUserID > 0)
                    lUserID = QuaviRex.App.CurrentUserID;

                if (this.PrefValues != null)
                    allPrefs.Add(this.PrefValues);
                if (this.UserPrefValues != null)
                    allPrefs.Add(this.UserPrefValues);

                foreach (Dictionary<String, QuaviRex.Database.PrefValue> eachPrefs in allPrefs)
                {
                    Newtonsoft.Json.Linq.JArray oSet = null;

                    // Each dictionary takes only its matching section, so a file missing a section
                    // leaves that dictionary untouched.
                    if (eachPrefs == this.PrefValues)
                    {
                        if (oPrefs.ContainsKey("Preferences"))
                            oSet = oPrefs["Preferences"].ToObject<Newtonsoft.Json.Linq.JArray>();
                    }
                    else if (eachPrefs == this.UserPrefValues)
                    {
                        if (oPrefs.ContainsKey("UserPreferences"))
                            oSet = oPrefs["UserPreferences"].ToObject<Newtonsoft.Json.Linq.JArray>();
                    }

                    // Locks the same object the save methods use, so a background save cannot walk
                    // the dictionary while import adds entries to it.
                    if (oSet != null)
                    lock (eachPrefs)
                    {
                        foreach (Newtonsoft.Json.Linq.JObject oInfo in oSet)
                        {
                            if (oInfo == null)
                                continue;

                            String Name = oInfo["Name"].ToObject<String>();
                            Newtonsoft.Json.Linq.JToken oValue = oInfo["Value"];
                            // A JSON null is a token, not a C# null, so it passes this check; only
                            // a missing Value key or a rejected name skips the entry.
                            if (oValue == null || !IsImportIncluded(Name))
                                continue;

                            QuaviRex.Database.PrefValue PrefValue = null;
                            // An unknown name becomes a new PrefValue with ID 0, so the following
                            // save adds it as a row; only user entries get the owner ID.
                            if (eachPrefs.ContainsKey(Name))
                            {
                                PrefValue = eachPrefs[Name];
                            }
                            else
                            {
                                PrefValue = new QuaviRex.Database.PrefValue();
                                PrefValue.Name = Name;
                                eachPrefs[Name] = PrefValue;

                                if (eachPrefs == this.UserPrefValues)
                                    PrefValue.UserID = lUserID;
                            }

                            // Only string and integer tokens change a value, and only when it
                            // differs, setting the Changed flag that makes the save write it.
                            // Tokens of any other type leave the entry as it is but still count
                            // the import as done.
                            if (oValue.Type == Newtonsoft.Json.Linq.JTokenType.String)
                            {
                                String sValue = oValue.ToObject<String>();
                                if (!String.Equals(PrefValue.ValueString, sValue))
                                {
                                    PrefValue.ValueString = sValue;
                                    PrefValue.ChangedString = true;
                                    ChangedPrefs.Add(Name);
                                }
                            }
                            else if (oValue.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                            {
                                long IValue = oValue.ToObject<long>();
                                if (!object.Equals(PrefValue.ValueInt, IValue))
                                {
                                    PrefValue.ValueInt = IValue;
                                    PrefValue.ChangedInt = true;
                                    ChangedPrefs.Add(Name);
                                }
                            }

                            // True as soon as one entry passes the filters, even if no value
                            // differed.
                            bImported = true;
                        }
                    }
                }

                if (bImported)
                {
                    // Saved synchronously and without checking IsSyncing, and listeners are told
                    // of the changed names only after this save attempt.
                    SaveDBPrefs();
                    SaveUserPrefs();

                    foreach (String Name in ChangedPrefs)
                        SendPropertyChanged(Name);
                }
            }
            catch (Exception e)
            {
                // A parse error or a malformed entry ends the import with false; entries changed
                // before the error stay changed in memory, flags set, for a later save.
                Log.e(TAG, "Import()", e);
                bImported = false;
            }

            return bImported;
        }

        /******************************************************************************/
        private void SendPropertyChanged(string sPrefName)
        {
            // Prefs keeps no map from a name to its table, so each name goes to all fifteen
            // tables, each getting both its preference-change notification and its PropertyChanged
            // call.
            foreach (BasePrefs eachPref in this.AllTables)
            {
                eachPref.SendPreferenceChanged(sPrefName);
                eachPref.OnPropertyChanged(sPrefName);
            }
        }

        /******************************************************************************/
        private bool IsImportIncluded(string sPrefName)
        {
            if (sPrefName == null)
                return false;

            // Exact, case-sensitive matches: these twelve names are never taken from a file,
            // though Export writes them, and any other name, known or not, is accepted.
            if (sPrefName.Equals("dbSchemaVersion") ||
                sPrefName.Equals("tableSchema") ||
                sPrefName.Equals("lastAppVersion") ||
                sPrefName.Equals("initializedBranding") ||
                sPrefName.Equals("initializedProductID") ||
                sPrefName.Equals("lastDBClean") ||
                sPrefName.Equals("clearInternalAfterSync") ||
                sPrefName.Equals("dpcUpdateLastCheck") ||
                sPrefName.Equals("clUpdateLastCheck") ||
                sPrefName.Equals("builtHolidays") ||
                sPrefName.Equals("builtBirthdays") ||
                sPrefName.Equals("builtAnniversaries")
                )
            {
                return false;
            }

            return true;
        }
    }
}
