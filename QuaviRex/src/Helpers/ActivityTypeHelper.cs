using System;
using System.Collections.Generic;
using System.Data;
using QuaviRex.Database;
using QuaviRex.Prefs;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// The activity types of one CRM style (rows of the activityTypes table with its UI mode), and
    /// the reading and writing of the type that a subject carries, e.g. "(Call) Call Mr. John".
    /// With activity types turned off nothing is loaded.
    /// </summary>
    public class ActivityTypeHelper
    {
        private static readonly string[] TASK_TYPES = { "To-Do", "Todo", "Action" };
        private static readonly string[] DEFAULT_EVENT_TYPES = { "Meet", "Appt" };

        private readonly AppPrefs.CRMStyleOption m_Style;
        private readonly bool m_bUseActivityTypes;

        public List<ActivityTypeData> ActivityTypeList { get; } = new List<ActivityTypeData>();

        public ActivityTypeHelper(AppPrefs.CRMStyleOption style, bool bUseActivityTypes)
        {
            m_Style = style;
            m_bUseActivityTypes = bUseActivityTypes;
            if (!bUseActivityTypes || App.DB == null) { return; }

            ActivityTypes.UIMode mode;
            switch (style)
            {
                case AppPrefs.CRMStyleOption.Goldmine:
                    mode = ActivityTypes.UIMode.Goldmine;
                    break;
                case AppPrefs.CRMStyleOption.Act:
                case AppPrefs.CRMStyleOption.ActivityType:
                case AppPrefs.CRMStyleOption.ActivityTypeEmoji:
                    mode = ActivityTypes.UIMode.Act;
                    break;
                default:
                    return;
            }
            Load("uiMode=?", new string[] { ((long)mode).ToString() });
        }

        private ActivityTypeHelper()
        {
        }

        private void Load(string sSelection, string[] args)
        {
            using (DataTable table = App.DB.ActivityTypes.GetRecords(ActivityTypes.Fields.ALL_FIELDS, sSelection, args, ActivityTypes.Fields.NAME + " ASC"))
            {
                if (table == null) { return; }
                foreach (DataRow row in table.Rows)
                {
                    ActivityTypeData data = App.DB.ActivityTypes.GetRecordData(row);
                    if (data != null) { ActivityTypeList.Add(data); }
                }
            }
        }

        public bool IsLoaded
        {
            get { return ActivityTypeList.Count > 0; }
        }

        public bool IsStyleLoaded(AppPrefs.CRMStyleOption style, bool bUseActivityTypes)
        {
            return IsLoaded && m_Style == style && m_bUseActivityTypes == bUseActivityTypes;
        }

        /// <summary>
        /// The subject split into its type and the rest. With no type found the info has Type None,
        /// no TypeData, and the subject in both text fields.
        /// </summary>
        public ActivityTypeInfo GetActivityTypeInfo(string sSubject)
        {
            foreach (ActivityTypeData data in ActivityTypeList)
            {
                ActivityTypeInfo info = data.StripTypeEx(sSubject);
                if (info != null && info.Type != ActivityTypeInfo.FormatType.None)
                {
                    info.Emoji = data.Emoji;
                    return info;
                }
            }
            return new ActivityTypeInfo(sSubject, sSubject, ActivityTypeInfo.FormatType.None);
        }

        public ActivityTypeData GetActivityTypeData(string sSubject)
        {
            return GetActivityTypeInfo(sSubject).TypeData;
        }

        public ActivityTypeData GetActivityTypeDataByID(long lID)
        {
            return ActivityTypeList.Find(data => data.ID == lID);
        }

        private ActivityTypeData GetActivityTypeDataByEnglishName(string sNameEnglish)
        {
            if (string.IsNullOrEmpty(sNameEnglish)) { return null; }
            return ActivityTypeList.Find(data => string.Equals(data.NameEnglish, sNameEnglish, StringComparison.OrdinalIgnoreCase)
                || string.Equals(data.NameEnglishVariant1, sNameEnglish, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The subject with the type of that ID put in front as "(Type) subject". The calendar
        /// format says how the subject and its links are shown; the type goes in front in each.
        /// </summary>
        public string CombineType(string sSubject, long lActivityTypeID, EventsPrefs.CalendarFormatOption calendarFormat, bool bUseEnglish)
        {
            ActivityTypeData data = GetActivityTypeDataByID(lActivityTypeID);
            if (data == null) { return sSubject; }
            return data.CombineType(sSubject, ActivityTypeInfo.FormatType.FullWithParenthesis, bUseEnglish);
        }

        /// <summary>English name of the type new events get: the preference, else Meet (Appt).</summary>
        public string DefaultEventTypeEnglish
        {
            get
            {
                string sDefault = App.Prefs?.Events.DefaultActivityType;
                if (GetActivityTypeDataByEnglishName(sDefault) != null) { return sDefault; }
                foreach (string sName in DEFAULT_EVENT_TYPES)
                {
                    if (GetActivityTypeDataByEnglishName(sName) != null) { return sName; }
                }
                ActivityTypeData first = ActivityTypeList.Find(data => IsEvent(data.NameEnglish));
                return first?.NameEnglish ?? "";
            }
        }

        /// <summary>English name of the type new tasks get: the preference, else the first task type.</summary>
        public string DefaultTaskTypeEnglish
        {
            get
            {
                string sDefault = App.Prefs?.Tasks.DefaultActivityType;
                if (GetActivityTypeDataByEnglishName(sDefault) != null) { return sDefault; }
                ActivityTypeData first = ActivityTypeList.Find(data => IsTask(data.NameEnglish));
                return first?.NameEnglish ?? "";
            }
        }

        public long DefaultEventTypeEnglishID
        {
            get { return GetActivityTypeDataByEnglishName(DefaultEventTypeEnglish)?.ID ?? 0; }
        }

        public long DefaultTaskTypeEnglishID
        {
            get { return GetActivityTypeDataByEnglishName(DefaultTaskTypeEnglish)?.ID ?? 0; }
        }

        /// <summary>True for the to-do types, and for Call when calls are shown as tasks.</summary>
        public static bool IsTask(string sNameEnglish)
        {
            if (string.IsNullOrEmpty(sNameEnglish)) { return false; }
            foreach (string sName in TASK_TYPES)
            {
                if (sName.Equals(sNameEnglish, StringComparison.OrdinalIgnoreCase)) { return true; }
            }
            return "Call".Equals(sNameEnglish, StringComparison.OrdinalIgnoreCase) && App.Prefs != null && App.Prefs.Tasks.ShowCallAsTaskType;
        }

        /// <summary>True for every type but the to-do types.</summary>
        public static bool IsEvent(string sNameEnglish)
        {
            if (string.IsNullOrEmpty(sNameEnglish)) { return false; }
            foreach (string sName in TASK_TYPES)
            {
                if (sName.Equals(sNameEnglish, StringComparison.OrdinalIgnoreCase)) { return false; }
            }
            return true;
        }

        /// <summary>The name shown for a type's English name (its name column), or the English name.</summary>
        public static string TranslateName(string sNameEnglish)
        {
            if (string.IsNullOrEmpty(sNameEnglish) || App.DB == null) { return sNameEnglish; }
            using (DataTable table = App.DB.ActivityTypes.GetRecords(new string[] { ActivityTypes.Fields.NAME }, ActivityTypes.Fields.NAME_ENGLISH + "=?", new string[] { sNameEnglish }, null))
            {
                string sName = (table != null && table.Rows.Count > 0) ? table.Rows[0][0] as string : null;
                return string.IsNullOrEmpty(sName) ? sNameEnglish : sName;
            }
        }

        private static ActivityTypeHelper s_AllTypes;
        private static Database.Database s_AllTypesDB;

        /// <summary>
        /// The subject without a leading type of any style (the StripActivityType SQL function).
        /// The types are read once per open database.
        /// </summary>
        public static string StripType(string sSubject)
        {
            if (string.IsNullOrEmpty(sSubject) || App.DB == null) { return sSubject; }
            if (s_AllTypes == null || !ReferenceEquals(s_AllTypesDB, App.DB))
            {
                ActivityTypeHelper helper = new ActivityTypeHelper();
                helper.Load(null, null);
                s_AllTypes = helper;
                s_AllTypesDB = App.DB;
            }
            return s_AllTypes.GetActivityTypeInfo(sSubject).SubjectNoType;
        }
    }
}
