using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;

using QuaviRex.Database;

namespace QuaviRex.Prefs
{
    /// <summary>
    /// Base of every preference group. All groups share the two stores that
    /// Preferences.GetPreferences fills: PrefValues holds the database rows (userID 0, also the
    /// defaults for every user) and UserPrefValues the rows of the user signed in. A change marks
    /// the row as changed and raises OnPreferenceChanged, on which Prefs saves the rows to the
    /// preferences table. With no user signed in (master mode, CurrentUserID 0) user preferences
    /// are the database rows. Registry preferences live under the app's registry key in HKCU.
    /// </summary>
    public class BasePrefs : INotifyPropertyChanged
    {
        private const string TAG = "BasePrefs";

        protected Dictionary<string, PrefValue> PrefValues { get; private set; }
        protected Dictionary<string, PrefValue> UserPrefValues { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void PreferenceChangedHandler(object source, PreferenceChangedArgs e);
        public event PreferenceChangedHandler OnPreferenceChanged;

        public class PreferenceChangedArgs : EventArgs
        {
            public string Name { get; private set; }
            public object Value { get; private set; }
            public object OldValue { get; private set; }

            public PreferenceChangedArgs(string sName, object value, object oldValue)
            {
                Name = sName;
                Value = value;
                OldValue = oldValue;
            }
        }

        public enum SortDirectionOption
        {
            Ascending = 0,
            Descending = 1,
        }

        /// <summary>
        /// The view a record section opened last. The numbers are stored.
        /// </summary>
        public enum LastListViewOption
        {
            None = 0,
            List = 1,
            Grid = 2,
            Card = 3,
            Other = 4,
        }

        /// <summary>
        /// Layout of the edit and view pages. The numbers are stored.
        /// </summary>
        public enum UIFormatMode
        {
            Format2019 = 0,
            Format2020 = 1,
            TopOnly = 2,
        }

        public BasePrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues)
        {
            Load(prefValues, userPrefValues);
        }

        public void Load(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues)
        {
            PrefValues = prefValues ?? new Dictionary<string, PrefValue>();
            UserPrefValues = userPrefValues ?? new Dictionary<string, PrefValue>();
        }

        /// <summary>
        /// "ASC" or "DESC", as the list pages put them into ORDER BY.
        /// </summary>
        public static string ToSortDirection(SortDirectionOption direction)
        {
            return (direction == SortDirectionOption.Descending) ? "DESC" : "ASC";
        }

        public static SortDirectionOption ToSortDirection(string sDirection)
        {
            return string.Equals(sDirection, "DESC", StringComparison.OrdinalIgnoreCase) ? SortDirectionOption.Descending : SortDirectionOption.Ascending;
        }

        #region Stores

        private static long CurrentUserID
        {
            get { return QuaviRex.App.CurrentUserID; }
        }

        /// <summary>
        /// The store user preferences are written to.
        /// </summary>
        private Dictionary<string, PrefValue> UserStore
        {
            get { return (CurrentUserID > 0) ? UserPrefValues : PrefValues; }
        }

        private static PrefValue Find(Dictionary<string, PrefValue> store, string sName)
        {
            if (store == null || sName == null)
                return null;

            lock (store)
            {
                PrefValue value;
                if (store.TryGetValue(sName, out value) && value != null && !value.Deleted)
                    return value;
            }
            return null;
        }

        /// <summary>
        /// The user's own row, else the database row that holds the default for every user.
        /// </summary>
        private PrefValue FindUser(string sName)
        {
            PrefValue value = null;
            if (CurrentUserID > 0)
                value = Find(UserPrefValues, sName);
            return value ?? Find(PrefValues, sName);
        }

        private void Store(Dictionary<string, PrefValue> store, long lUserID, string sName, bool bString, string sValue, long lValue)
        {
            if (sName == null)
                return;

            bool bChanged = false;
            object oldValue = null;

            lock (store)
            {
                PrefValue pref;
                if (!store.TryGetValue(sName, out pref) || pref == null)
                {
                    pref = new PrefValue();
                    pref.Name = sName;
                    pref.UserID = lUserID;
                    store[sName] = pref;
                    bChanged = true;
                }
                else if (pref.Deleted)
                {
                    pref.Deleted = false;
                    bChanged = true;
                }
                else
                {
                    oldValue = bString ? (object)pref.ValueString : pref.ValueInt;
                }

                if (bString)
                {
                    if (bChanged || !string.Equals(pref.ValueString, sValue))
                    {
                        pref.ValueString = sValue;
                        pref.ChangedString = true;
                        bChanged = true;
                    }
                }
                else if (bChanged || pref.ValueInt != lValue)
                {
                    pref.ValueInt = lValue;
                    pref.ChangedInt = true;
                    bChanged = true;
                }
            }

            if (bChanged)
                SendPreferenceChanged(sName, bString ? (object)sValue : lValue, oldValue);
        }

        /// <summary>
        /// A row not yet saved is dropped at once; a saved one is marked, and Prefs deletes it from
        /// the table on its next save.
        /// </summary>
        private bool Remove(Dictionary<string, PrefValue> store, string sName)
        {
            if (store == null || sName == null)
                return false;

            lock (store)
            {
                PrefValue pref;
                if (!store.TryGetValue(sName, out pref) || pref == null || pref.Deleted)
                    return false;

                if (pref.ID == 0)
                    store.Remove(sName);
                else
                    pref.Deleted = true;
            }
            return true;
        }

        #endregion

        #region User preferences

        public long GetUserPrefInt(string sName, long lDefault)
        {
            PrefValue value = FindUser(sName);
            return (value != null) ? value.ValueInt : lDefault;
        }

        public bool GetUserPrefBool(string sName, bool bDefault)
        {
            PrefValue value = FindUser(sName);
            return (value != null) ? (value.ValueInt != 0) : bDefault;
        }

        public string GetUserPrefStr(string sName, string sDefault = null)
        {
            PrefValue value = FindUser(sName);
            return (value != null && value.ValueString != null) ? value.ValueString : sDefault;
        }

        /// <summary>
        /// Dates are stored as UTC milliseconds since 1970, the way the tables store them, and come
        /// back as UTC.
        /// </summary>
        public DateTime GetUserPrefDate(string sName, DateTime dtDefault)
        {
            PrefValue value = FindUser(sName);
            return (value != null) ? BaseTable.ToDateTime(value.ValueInt) : dtDefault;
        }

        public void SetUserPref(string sName, long lValue)
        {
            Store(UserStore, CurrentUserID, sName, false, null, lValue);
        }

        public void SetUserPref(string sName, bool bValue)
        {
            SetUserPref(sName, bValue ? 1L : 0L);
        }

        public void SetUserPref(string sName, string sValue)
        {
            Store(UserStore, CurrentUserID, sName, true, sValue, 0);
        }

        public void SetUserPref(string sName, DateTime dtValue)
        {
            SetUserPref(sName, BaseTable.ToDateTime(dtValue, true));
        }

        public void ClearUserPreference(string sName)
        {
            if (Remove(UserStore, sName))
                SendPreferenceChanged(sName, null, null);
        }

        /// <summary>
        /// Clears every user preference whose name starts with sPrefix, such as all window sizes.
        /// </summary>
        protected void ClearUserPreferencesStartingWith(string sPrefix)
        {
            Dictionary<string, PrefValue> store = UserStore;
            List<string> names = new List<string>();
            lock (store)
            {
                foreach (string sName in store.Keys)
                {
                    if (sName.StartsWith(sPrefix, StringComparison.Ordinal))
                        names.Add(sName);
                }
            }
            foreach (string sName in names)
                ClearUserPreference(sName);
        }

        #endregion

        #region Database preferences

        public long GetDBPrefInt(string sName, long lDefault)
        {
            PrefValue value = Find(PrefValues, sName);
            return (value != null) ? value.ValueInt : lDefault;
        }

        public bool GetDBPrefBool(string sName, bool bDefault)
        {
            PrefValue value = Find(PrefValues, sName);
            return (value != null) ? (value.ValueInt != 0) : bDefault;
        }

        public string GetDBPrefStr(string sName, string sDefault)
        {
            PrefValue value = Find(PrefValues, sName);
            return (value != null && value.ValueString != null) ? value.ValueString : sDefault;
        }

        public void SetDBPref(string sName, long lValue)
        {
            Store(PrefValues, 0, sName, false, null, lValue);
        }

        public void SetDBPref(string sName, bool bValue)
        {
            SetDBPref(sName, bValue ? 1L : 0L);
        }

        public void SetDBPref(string sName, string sValue)
        {
            Store(PrefValues, 0, sName, true, sValue, 0);
        }

        #endregion

        #region Registry preferences

        public string GetRegistryPrefString(string sName, string sDefault)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Product.RegistryAppPath, false))
                {
                    string sValue = key?.GetValue(sName) as string;
                    if (sValue != null)
                        return sValue;
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "GetRegistryPrefString(" + sName + ")", e);
            }
            return sDefault;
        }

        public void SetRegistryPref(string sName, string sValue)
        {
            if (sValue == null)
            {
                ClearRegistryPref(sName);
                return;
            }

            string sOld = GetRegistryPrefString(sName, null);
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Product.RegistryAppPath))
                {
                    key?.SetValue(sName, sValue, RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "SetRegistryPref(" + sName + ")", e);
                return;
            }

            if (!string.Equals(sOld, sValue))
                SendPreferenceChanged(sName, sValue, sOld);
        }

        public void ClearRegistryPref(string sName)
        {
            string sOld = GetRegistryPrefString(sName, null);
            if (sOld == null)
                return;

            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Product.RegistryAppPath, true))
                {
                    key?.DeleteValue(sName, false);
                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "ClearRegistryPref(" + sName + ")", e);
                return;
            }

            SendPreferenceChanged(sName, null, sOld);
        }

        /// <summary>
        /// Looks in the registry and in the user preferences, in that order when bRegistryFirst is
        /// set and the other way round otherwise; an empty value counts as missing.
        /// </summary>
        public string GetRegistryOrUserPrefString(string sName, string sDefault, bool bRegistryFirst)
        {
            string sRegistry = GetRegistryPrefString(sName, null);
            string sUser = GetUserPrefStr(sName, null);

            string sFirst = bRegistryFirst ? sRegistry : sUser;
            string sSecond = bRegistryFirst ? sUser : sRegistry;

            if (!string.IsNullOrEmpty(sFirst))
                return sFirst;
            if (!string.IsNullOrEmpty(sSecond))
                return sSecond;
            return sDefault;
        }

        #endregion

        #region Change notification

        public void SendPreferenceChanged(string sName)
        {
            PrefValue value = FindUser(sName);
            object current = null;
            if (value != null)
                current = (value.ValueString != null) ? (object)value.ValueString : value.ValueInt;
            RaisePreferenceChanged(sName, current, null);
        }

        protected void SendPreferenceChanged(string sName, object value, object oldValue)
        {
            RaisePreferenceChanged(sName, value, oldValue);
            OnPropertyChanged(sName);
        }

        private void RaisePreferenceChanged(string sName, object value, object oldValue)
        {
            OnPreferenceChanged?.Invoke(this, new PreferenceChangedArgs(sName, value, oldValue));
        }

        public void OnPropertyChanged(string sProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sProperty));
        }

        #endregion
    }
}
