/*
 * Exposes the alarm preferences as typed properties over the two dictionaries handed to the base
 * class. Each getter reads one stored key through a base helper and passes a fixed fallback, and
 * each setter writes back under the same key. The string constants in PreferenceNames are the only
 * link between a property and its stored value.
 */
using QuaviRex.Database;
using System.Collections.Generic;

namespace QuaviRex.Prefs
{
    public class AlarmPrefs : BasePrefs
    {
        /// <summary>
        /// The string values, not the constant names, are the stored keys, and several differ from
        /// their property (SnoozeDefaultMS is stored as "snoozeTime", AlarmSound as
        /// "calendarAlarmSound"). Changing a value here orphans whatever users already saved under
        /// the old key.
        /// </summary>
        public class PreferenceNames
        {
            public const string RingAlarms = "RingAlarms";
            public const string SnoozeDefaultMS = "snoozeTime";
            public const string DefaultAlarmMinutes = "alarmDefault";
            public const string DefaultAlldayAlarmMinutes = "alarmAlldayDefault";
            public const string NotificationStyle = "alarmNotificationStyle";
            public const string WarnIfOwnerNotActive = "alarmWarnIfOwnerNotActive";
            public const string AlarmSound = "calendarAlarmSound";
            public const string ShowReschedule = "alarmShowReschedule";
            public const string AlwaysShowAlarmsOnTop = "alarmAlwaysShowOnTop";
        }

        private const string TAG = "AlarmPrefs";

        /// <summary>
        /// Both dictionaries go straight to the base class; the properties below use only the
        /// user-pref helpers GetUserPrefBool, GetUserPrefInt and SetUserPref.
        /// </summary>
        public AlarmPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        /// <summary>
        /// This is the only bool here whose getter passes true as the fallback; the other four pass
        /// false.
        /// </summary>
        public bool RingAlarms 
        { 
            get 
            { 
                return GetUserPrefBool(PreferenceNames.RingAlarms, true); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.RingAlarms, value); 
            } 
        }

        /// <summary>
        /// Read through the integer helper but exposed as long; the getter's fallback is 300000.
        /// </summary>
        public long SnoozeDefaultMS 
        { 
            get 
            { 
                return GetUserPrefInt(PreferenceNames.SnoozeDefaultMS, 300000); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.SnoozeDefaultMS, value); 
            } 
        }

        /// <summary>
        /// This and DefaultAlldayAlarmMinutes both fall back to -1, a negative value that can't be
        /// a count of minutes, so it stays distinct from a stored 0.
        /// </summary>
        public long DefaultAlarmMinutes 
        { 
            get 
            { 
                return GetUserPrefInt(PreferenceNames.DefaultAlarmMinutes, -1); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.DefaultAlarmMinutes, value); 
            } 
        }

        public long DefaultAlldayAlarmMinutes 
        { 
            get 
            { 
                return GetUserPrefInt(PreferenceNames.DefaultAlldayAlarmMinutes, -1); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.DefaultAlldayAlarmMinutes, value); 
            } 
        }

        public NotificationStyleOption NotificationStyle 
        { 
            get 
            { 
                // Stored as the enum's number (List is 0, Detailed is 1). The cast does not check
                // range, so a stored 2 yields an unnamed NotificationStyleOption value rather than
                // an error.
                return (NotificationStyleOption) (GetUserPrefInt(PreferenceNames.NotificationStyle, (long) NotificationStyleOption.List)); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.NotificationStyle, (long) value); 
            } 
        }

        public bool WarnIfOwnerNotActive 
        { 
            get 
            { 
                return GetUserPrefBool(PreferenceNames.WarnIfOwnerNotActive, false); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.WarnIfOwnerNotActive, value); 
            } 
        }

        public bool AlarmSound 
        { 
            get 
            { 
                return GetUserPrefBool(PreferenceNames.AlarmSound, false); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.AlarmSound, value); 
            } 
        }

        public bool ShowReschedule 
        { 
            get 
            { 
                return GetUserPrefBool(PreferenceNames.ShowReschedule, false); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.ShowReschedule, value); 
            } 
        }

        public bool AlwaysShowAlarmsOnTop 
        { 
            get 
            { 
                return GetUserPrefBool(PreferenceNames.AlwaysShowAlarmsOnTop, false); 
            } 
            set 
            { 
                SetUserPref(PreferenceNames.AlwaysShowAlarmsOnTop, value); 
            } 
        }

        /// <summary>
        /// Saved values hold each member's numeric position, so new members belong at the end;
        /// reordering would change what existing saved values mean.
        /// </summary>
        public enum NotificationStyleOption { List, Detailed }
    }
}
