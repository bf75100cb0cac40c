/*
 * Keeps one in-memory copy of the category table and answers lookups by name, special code and ID
 * from four caches, a list plus three dictionaries. App.DB.GetCategories fills all four together
 * and Clear drops them together. Each lookup first loads lazily when the cache it needs is null;
 * while the database is closed nothing loads, and callers get null, 0 or an empty result. A name
 * lookup that misses calls AddCategory, which builds a record with CreateCategory, numbers it with
 * CreateFakeID and appends it to the list and the name and ID maps, so the caches can grow between
 * reloads. The colour helpers and the static ToCategoryInfoList work on records returned by these
 * lookups.
 */
using QuaviRex.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Caches categories loaded from the database and looks them up by upper-cased name, special
    /// code or ID. An unknown name creates an in-memory category.
    /// </summary>
    public class CategoryManager : System.Collections.Generic.IEnumerable<Database.Record>
    {
        /// <summary>
        /// Log tag passed to Log.e in each catch block of this class.
        /// </summary>
        private const string TAG = nameof(CategoryManager);

        /// <summary>
        /// Every cached record, in the order the database returned them, plus placeholders appended
        /// by AddCategory. The indexer, Count, enumeration and CreateFakeID all read it.
        /// </summary>
        protected System.Collections.Generic.List<Database.Record>? CategoryList = null;
        /// <summary>
        /// Keys are upper-cased names, so GetCategory(string) and AddCategory must upper-case
        /// before reading or writing.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Database.Record>? DictionaryNameToCategory = null;
        /// <summary>
        /// Filled only by a load or a copy from another manager; placeholders created by
        /// AddCategory never appear here.
        /// </summary>
        private System.Collections.Generic.Dictionary<Database.Categories.SpecialCode, Database.Record>? DictionarySpecialCodeToCategory = null;
        /// <summary>
        /// Keyed by autoid. Placeholders take IDs from CreateFakeID so they do not clash with
        /// loaded ones.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, Database.Record>? DictionaryIDToCategory = null;
        /// <summary>
        /// Set from the flag GetCategories reports or copied from another manager; Clear does not
        /// change it.
        /// </summary>
        private bool _HasDuplicates = false;
        public bool HasDuplicates
        {
            get
            {
                // Only the name and special-code maps are checked, so a missing list or ID map
                // alone does not trigger a load here.
                if (DictionaryNameToCategory == null || DictionarySpecialCodeToCategory == null)
                {
                    LoadCategories();
                }

                return _HasDuplicates;
            }
        }
        public CategoryManager()
        {
        }

        /// <summary>
        /// Does nothing while the database is closed, so the caches stay null and later lookups
        /// must allow for that.
        /// </summary>
        protected void LoadCategories()
        {
            // The overload below repeats this check because Refresh calls it directly.
            if (App.DB == null || App.DB.IsOpen == false)
            {
                return;
            }

            // Passing false keeps caches that are already complete.
            LoadCategories(false);
        }

        protected void LoadCategories(bool bForceRefresh)
        {
            if (App.DB == null || App.DB.IsOpen == false)
            {
                return;
            }

            // Any exception from the database call is logged and swallowed.
            try
            {
                // Reloads only when forced or when any cache is missing, so all four are replaced
                // together.
                if (bForceRefresh || CategoryList == null || DictionaryNameToCategory == null || DictionarySpecialCodeToCategory == null || DictionaryIDToCategory == null)
                {
                    System.Collections.Generic.List<Database.Record>? list = null;
                    System.Collections.Generic.Dictionary<string, Database.Record>? dictionaryNameToCategory = null;
                    System.Collections.Generic.Dictionary<Database.Categories.SpecialCode, Database.Record>? dictionarySpecialCodeToCategory = null;
                    System.Collections.Generic.Dictionary<long, Database.Record>? dictionaryIDToCategory = null;

                    bool bHasDuplicates = false;

                    // The fields are assigned only after this call returns, so a throw here leaves
                    // the previous caches in place rather than half-replaced.
                    App.DB.GetCategories(out list, out dictionaryNameToCategory, out dictionarySpecialCodeToCategory, out dictionaryIDToCategory, out bHasDuplicates);

                    CategoryList = list;
                    DictionaryNameToCategory = dictionaryNameToCategory;
                    DictionarySpecialCodeToCategory = dictionarySpecialCodeToCategory;
                    DictionaryIDToCategory = dictionaryIDToCategory;

                    _HasDuplicates = bHasDuplicates;
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, nameof(LoadCategories) + "()", ex);
            }
        }
        /// <summary>
        /// Copies another manager's caches into new collections; later additions on either manager
        /// do not show in the other. A source without loaded caches clears this one.
        /// </summary>
        public void LoadCategories(Helpers.CategoryManager? categoryManager)
        {
            // A null source or this same manager leaves the current caches unchanged.
            if (categoryManager == null || object.ReferenceEquals(categoryManager, this))   // Don't copy self
            {
                return;
            }

            try
            {
                // Checked before any copying, so a partly loaded source never leaves a mix of
                // copied and old caches.
                if (categoryManager.CategoryList == null || categoryManager.DictionaryNameToCategory == null || categoryManager.DictionarySpecialCodeToCategory == null || categoryManager.DictionaryIDToCategory == null)
                {
                    Clear();
                    return;
                }

                // The copies are shallow: the collections are new but hold the same Record
                // objects, so editing a record's fields shows in both managers.
                var list = new System.Collections.Generic.List<Database.Record>(categoryManager.CategoryList);
                var dictionaryNameToCategory = new System.Collections.Generic.Dictionary<string, Database.Record>(categoryManager.DictionaryNameToCategory);
                var dictionarySpecialCodeToCategory = new System.Collections.Generic.Dictionary<Database.Categories.SpecialCode, Database.Record>(categoryManager.DictionarySpecialCodeToCategory);
                var dictionaryIDToCategory = new System.Collections.Generic.Dictionary<long, Database.Record>(categoryManager.DictionaryIDToCategory);

                CategoryList = list;
                DictionaryNameToCategory = dictionaryNameToCategory;
                DictionarySpecialCodeToCategory = dictionarySpecialCodeToCategory;
                DictionaryIDToCategory = dictionaryIDToCategory;

                _HasDuplicates = categoryManager._HasDuplicates;
            }
            catch (Exception ex)
            {
                Log.e(TAG, nameof(LoadCategories) + "(CategoryManager)", ex);
            }
        }

        /// <summary>
        /// Blank or "-" names mean Unfiled. Lookup is case-insensitive through upper-casing. An
        /// unknown name is added with a placeholder ID rather than returning null.
        /// </summary>
        public Database.Record? GetCategory(string sName)
        {
            // Loads lazily; if the database is closed the maps stay null and the check below
            // returns null.
            if (DictionaryNameToCategory == null || DictionarySpecialCodeToCategory == null)
            {
                LoadCategories();
            }

            if (DictionaryNameToCategory == null || DictionarySpecialCodeToCategory == null)
            {
                return null;
            }

            Database.Record? pRecord = null;

            if (sName == null || sName.Length == 0 || sName.Equals("-"))
            {
                // No placeholder is created for a missing Unfiled record; the result is simply
                // null.
                if (DictionarySpecialCodeToCategory.ContainsKey(Database.Categories.SpecialCode.Unfiled) == false)
                {
                    return null;
                }
                return DictionarySpecialCodeToCategory[Database.Categories.SpecialCode.Unfiled];
            }

            // Example: "work" and "Work" both look up the key "WORK", so they resolve to the same
            // record.
            if (DictionaryNameToCategory.ContainsKey(sName.ToUpper()))
            {
                pRecord = DictionaryNameToCategory[sName.ToUpper()];
            }

            // Add new category
            if (pRecord == null)
            {
                // The new record is cached, so a second call with the same name returns it instead
                // of creating another.
                pRecord = AddCategory(sName);
            }

            return pRecord;
        }
        /// <summary>
        /// Returns null when the code is not present or the categories could not be loaded.
        /// </summary>
        public Database.Record? GetCategory(Database.Categories.SpecialCode specialCode)
        {
            // Only the special-code map is checked before loading.
            if (DictionarySpecialCodeToCategory == null)
            {
                LoadCategories();
            }

            // A missing code returns null here instead of letting the dictionary indexer throw
            // KeyNotFoundException.
            if (DictionarySpecialCodeToCategory != null && DictionarySpecialCodeToCategory.ContainsKey(specialCode) == false)
            {
                return null;
            }

            // Reached when loading failed and the map is still null.
            if (DictionarySpecialCodeToCategory == null)
            {
                return null;
            }

            return DictionarySpecialCodeToCategory[specialCode];
        }
        public Database.Record? GetCategory(long lCategoryID)
        {
            if (DictionaryIDToCategory == null)
            {
                LoadCategories();
            }

            // Covers both a failed load and an unknown ID, so the indexer below never throws.
            if (DictionaryIDToCategory == null || DictionaryIDToCategory.ContainsKey(lCategoryID) == false)
            {
                return null;
            }

            return DictionaryIDToCategory[lCategoryID];
        }

        /// <summary>
        /// Falls back to the colour in the "color" column when colorIndex is outside the palette,
        /// and to palette entry 10 when there is no record or no colour.
        /// </summary>
        public Color GetColor(Database.Record record)
        {
            if (record == null)
            {
                return Categories.Colors[10];
            }

            // A colorIndex from 0 to Colors.Length - 1 takes priority over the stored colour
            // string.
            long lIndex = record.GetLong("colorIndex");
            if (lIndex < 0 || lIndex >= Categories.Colors.Length)
            {
                string sColor = record.GetString("color");
                if (!string.IsNullOrEmpty(sColor))
                {
                    // The out-of-range index is passed along with the colour string to
                    // Categories.ToColor.
                    return Categories.ToColor(sColor, (int)lIndex);
                }

                return Categories.Colors[10];
            }

            return Categories.Colors[lIndex];
        }
        public Color GetColor(string sCategory)
        {
            // GetCategory may add a placeholder for an unknown name, so this call can grow the
            // caches. Such a placeholder carries colorIndex 13 from CreateCategory.
            return (GetColor(GetCategory(sCategory)));
        }
        /// <summary>
        /// Returns 10 when no record is found, matching the GetColor fallback.
        /// </summary>
        public int GetColorIndex(string sCategory)
        {
            // Stays 10 when no record is found, for example while the database is closed.
            var iColorIndex = 10;

            var pRecord = GetCategory(sCategory);

            if (pRecord != null)
            {
                // The stored index is returned as is, even when it lies outside the palette,
                // unlike GetColor.
                iColorIndex = (int)pRecord.GetLong("colorIndex");
            }

            return iColorIndex;
        }

        /// <summary>
        /// Always returns at least one colour; an empty name list gives the None category's colour.
        /// </summary>
        public List<Color> GetColors(string sMultiCategoryNames)
        {
            var lstColors = new List<Color>();

            // BaseTable.ToList splits the multi-name string. Each piece goes through
            // GetColor(string), so unknown names become placeholders.
            var lstStrings = Database.BaseTable.ToList(sMultiCategoryNames);
            if (lstStrings != null && lstStrings.Count > 0)
            {
                foreach (string s in lstStrings)
                {
                    lstColors.Add(GetColor(s));
                }
            }

            // Example: a string that yields no pieces gives one colour, that of the None record,
            // or palette entry 10 if None is absent, because GetColor(null) falls back to it.
            if (lstColors.Count == 0)
            {
                lstColors.Add(GetColor(GetCategory(Database.Categories.SpecialCode.None)));
            }

            return lstColors;
        }

        /// <summary>
        /// Empty or separator-only input gives Unfiled. Unknown names become placeholder
        /// categories. The result is sorted by name, ignoring case.
        /// </summary>
        public Database.Record[]? GetCategories(string sNames)
        {
            // Only these exact separator-only forms are caught here. If no Unfiled record exists,
            // the returned array holds one null element.
            if (sNames == null || sNames.Length == 0 || sNames.Equals(";") || sNames.Equals(";;"))
            {
                return new Record[] { GetCategory(Database.Categories.SpecialCode.Unfiled) };
            }

            var lst = new System.Collections.Generic.List<Database.Record>();
            Database.Record? pCategory = null;

            // BaseTable.ToArray splits the names; empty pieces are skipped below.
            string[] arrNames = Database.BaseTable.ToArray(sNames);

            foreach (string s in arrNames)
            {
                if (s != null && s.Length > 0)
                {
                    // GetCategory already adds unknown names, so the else branch is reached only
                    // when it returns null.
                    pCategory = GetCategory(s);
                    if (pCategory != null)
                    {
                        lst.Add(pCategory);
                    }
                    else
                    {
                        pCategory = AddCategory(s);
                        lst.Add(pCategory);
                    }
                }

            }

            // Sorted by the clxcategory column in current-culture, case-insensitive order, so
            // input order is lost. Example: "beta;Alpha" returns Alpha, then beta.
            return lst.OrderBy(r => r.GetString("clxcategory"), StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// Returns null for empty input. Throws on a non-numeric ID, and an unknown ID adds a null
        /// entry.
        /// </summary>
        public Database.Record[]? GetCategoriesByIDs(string sIds)
        {
            // Unlike GetCategories, separator-only input gives null, not Unfiled.
            if (string.IsNullOrEmpty(sIds) || sIds.Equals(";") || sIds.Equals(";;"))
            {
                return null;
            }

            var list = new System.Collections.Generic.List<Database.Record>();

            string[] arrIDs = Database.BaseTable.ToArray(sIds);

            foreach (string s in arrIDs)
            {
                if (s != null && s.Length > 0)
                {
                    // Unknown IDs are not turned into placeholders, unlike unknown names in
                    // GetCategories.
                    list.Add(GetCategory(long.Parse(s)));
                }
            }

            return list.ToArray();
        }


        /// <summary>
        /// Reads CategoryList directly with no lazy load, so it depends on an earlier call, such as
        /// Count, having loaded the list.
        /// </summary>
        public Database.Record this[int index]
        {
            get { return CategoryList[index]; }
        }

        public int Count
        {
            get
            {
                if (CategoryList == null)
                {
                    LoadCategories();
                }

                // Gives 0 when the database is closed and nothing could be loaded.
                return CategoryList?.Count ?? 0;
            }
        }

        /// <summary>
        /// Dropping all four caches makes the next lookup reload from the database.
        /// </summary>
        public void Clear()
        {
            CategoryList = null;
            DictionaryNameToCategory = null;
            DictionarySpecialCodeToCategory = null;
            DictionaryIDToCategory = null;
        }
        public void Refresh()
        {
            // Forces a reload even when the caches are present, replacing all four with what the
            // database returns. Placeholders not in that result are gone afterwards.
            LoadCategories(true);
        }

        /// <summary>
        /// As an iterator, the lazy load runs on the first MoveNext, not when GetEnumerator is
        /// called. Nothing is yielded if loading fails.
        /// </summary>
        public System.Collections.Generic.IEnumerator<Database.Record> GetEnumerator()
        {
            if (CategoryList == null)
            {
                LoadCategories();
            }

            if (CategoryList != null)
            {
                foreach (Database.Record r in CategoryList)
                {
                    yield return r;
                }
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Database.Record[] AllCategories
        {
            get
            {
                var list = new System.Collections.Generic.List<Database.Record>();
                // Goes through the enumerator so the lazy load runs. The array is a snapshot of
                // the list at this moment.
                foreach (Database.Record r in this)
                {
                    list.Add(r);
                }

                return list.ToArray();
            }
        }


        /// <summary>
        /// Defaults to including hidden categories.
        /// </summary>
        public static System.Collections.Generic.List<CategoryInfo>? ToCategoryInfoList(Database.Record[] records, Database.BaseTable.RecordType recordType)
        {
            return ToCategoryInfoList(records, recordType, true);
        }
        public static System.Collections.Generic.List<CategoryInfo>? ToCategoryInfoList(Database.Record[] records, Database.BaseTable.RecordType recordType, bool bIncludeHidden)
        {
            if (records == null)
            {
                return null;
            }

            var lstCategoryInfo = new System.Collections.Generic.List<CategoryInfo>();

            foreach (var record in records)
            {
                // Each record is wrapped separately, so a record that fails in the CategoryInfo
                // constructor is logged and skipped while the rest are still returned.
                try
                {
                    var pCategoryInfo = new CategoryInfo(record);

                    bool bAdd = true;
                    // Record types not listed here keep every category.
                    switch (recordType)
                    {
                        case BaseTable.RecordType.Contact:
                            bAdd = pCategoryInfo.IsContactCategory;
                            break;
                        case BaseTable.RecordType.Task:
                            bAdd = pCategoryInfo.IsTaskCategory;
                            break;
                        case BaseTable.RecordType.Event:
                            bAdd = pCategoryInfo.IsCalendarCategory;
                            break;
                        case BaseTable.RecordType.Memo:
                            bAdd = pCategoryInfo.IsMemoCategory;
                            break;
                        case BaseTable.RecordType.History:
                            bAdd = pCategoryInfo.IsHistoryCategory;
                            break;
                        case BaseTable.RecordType.Expense:
                            bAdd = pCategoryInfo.IsExpenseCategory;
                            break;
                    }

                    // Hiding is applied after the type filter, so a hidden category is dropped
                    // only when bIncludeHidden is false.
                    if (pCategoryInfo.HideCategory && bIncludeHidden == false)
                    {
                        bAdd = false;
                    }

                    if (bAdd)
                    {
                        lstCategoryInfo.Add(pCategoryInfo);
                    }
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "ToCategoryInfoList()", ex);
                }
            }

            return lstCategoryInfo;
        }

        public long GetCategoryID(string sCategoryName)
        {
            long lID = 0;
            Database.Record? pRecord = null;

            // Only "-" is special-cased here; blank names reach GetCategory(string), which also
            // maps them to Unfiled.
            if (string.Equals(sCategoryName, "-"))
            {
                pRecord = GetCategory(Database.Categories.SpecialCode.Unfiled);
            }
            else
            {
                pRecord = GetCategory(sCategoryName);
            }

            // 0 is returned when no record is found.
            if (pRecord != null)
            {
                // autoid is unboxed as long; placeholders store it as long through CreateCategory
                // and CreateFakeID.
                lID = (long)pRecord["autoid"];
            }

            return lID;
        }
        public string? GetCategoryNameByID(long lID)
        {
            string? sName = null;
            Database.Record? pRecord = GetCategory(lID);
            if (pRecord != null)
            {
                sName = pRecord.GetString("clxcategory");
            }

            return sName;
        }
        public string? GetCategoryNameBySpecialCode(Database.Categories.SpecialCode specialCode)
        {
            string? sName = null;
            // Scans the list instead of the special-code map, so the enumerator's lazy load
            // applies.
            foreach (var pRecord in this)
            {
                // The specialCode column is compared as a long against the enum's int value.
                if (pRecord.GetLong("specialCode") == (int)specialCode)
                {
                    sName = pRecord.GetString("clxcategory");
                    break;
                }
            }
            return sName;
        }

        /// <summary>
        /// Builds an unsaved record enabled for every record type. An out-of-range colour index
        /// becomes 13. Callers give it an autoid.
        /// </summary>
        public static Record CreateCategory(string sName, long iColorIndex = -1)
        {
            var values = new System.Collections.Generic.Dictionary<string, object?>();

            // Example: the default -1 becomes 13.
            if (iColorIndex < 0 || iColorIndex >= Database.Categories.Colors.Length)
            {
                iColorIndex = 13;
            }

            Color color = Database.Categories.Colors[iColorIndex];

            // Stored as a long so the cast to long in AddCategory still works after it overwrites
            // the value.
            values["autoid"] = 0L;
            values["clxcategory"] = sName;
            values["color"] = Database.Categories.ToColor(color);
            values["modifiedPC"] = 0L;
            values["modifiedHH"] = 0L;
            values["clxdeleted"] = 0L;
            values["isTask"] = 1L;
            values["isMemo"] = 1L;
            values["isCalendar"] = 1L;
            values["isContact"] = 1L;
            values["accountName"] = "";
            values["accountType"] = "";
            values["specialCode"] = 0L;
            values["colorIndex"] = iColorIndex;
            values["accountCalendarId"] = 0L;
            values["isExpense"] = 1L;
            values["ringtoneID"] = 0L;
            values["isHistory"] = 1L;
            values["private"] = 0L;
            values["wirelessID"] = "";
            values["eventAlarmID"] = 0L;
            values["taskAlarmID"] = 0L;
            values["createDate"] = 0L;

            return new Record(values);
        }

        /// <summary>
        /// Placeholder IDs start above 10000000 so they stay clear of real database IDs and of each
        /// other. Example: a highest ID of 10000003 gives 10000004.
        /// </summary>
        public long CreateFakeID()
        {
            long lID = 0;
            // Scans every cached ID for the maximum. With no list or an empty one, the floor below
            // applies.
            if (CategoryList != null && CategoryList.Count > 0)
            {
                foreach (var pCategory in CategoryList)
                {
                    long lCategoryID = (long)pCategory["autoid"];

                    if (lCategoryID > lID)
                    {
                        lID = lCategoryID;
                    }
                }
            }

            // Example: if the highest real ID is 250, the floor lifts it to 10000000 and the
            // result is 10000001.
            if (lID < 10000000)
            {
                lID = 10000000;  // Min fake ID
            }

            return lID + 1;
        }
        /// <summary>
        /// Adds the category to the list and the name and ID maps, but not the special-code map.
        /// </summary>
        private Database.Record AddCategory(string sCategory)
        {
            // Needs the list and the name and ID maps to be loaded; GetCategory(string) checks the
            // name map before calling here.
            Database.Record pCategory = CreateCategory(sCategory, -1);
            pCategory["autoid"] = CreateFakeID();

            // Upper-cased to match lookups in GetCategory(string).
            DictionaryNameToCategory[sCategory.ToUpper()] = pCategory;
            DictionaryIDToCategory[(long)pCategory["autoid"]] = pCategory;

            CategoryList.Add(pCategory);

            return pCategory;
        }

        /// <summary>
        /// Returns 0 when no Unfiled category exists.
        /// </summary>
        public long UnfiledCategoryID
        {
            get
            {
                // Goes through the special-code map, which loads lazily.
                var pRecord = GetCategory(Database.Categories.SpecialCode.Unfiled);
                if (pRecord != null)
                {
                    return (long)pRecord["autoid"];
                }

                return 0;
            }
        }
    }
}
