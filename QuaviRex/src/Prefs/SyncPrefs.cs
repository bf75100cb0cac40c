/*
 * Holds the per-user sync settings: the sync target kind of the profile and of the last legacy
 * device sync, both stored as integers and defaulting to None, and the CombinedIcon flag, which
 * defaults to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaviRex.Prefs
{
    public class SyncPrefs : BasePrefs
    {
        /// <summary>
        /// Keys in the per-user dictionary; these strings are what is stored and what Import and
        /// Export match.
        /// </summary>
        public class PreferenceNames
        {
            public const String SourceProfile = "syncSourceProfile";
            public const String DeviceProfile = "syncDeviceProfile";
            public const String CombinedIcon = "syncCombinedIcon";
        }

        /// <summary>
        /// Stored through its integer value, the first member, None, being 0 and the last being 27;
        /// new members must go at the end, since inserting one would renumber every later member
        /// and misread values already saved.
        /// </summary>
        public enum SyncProfileTarget
        {
            None,
            PalmDesktop,
            TimeAndChaos,
            Google,
            Outlook,
            OutlookCom,
            Act,
            Goldmine,
            IBMNotes,
            AndroidUSB,
            AndroidWifi,
            AndroidCloud,
            AppleUSB,
            AppleWifi,
            AppleCloud,
            DejaCloud,
            AndroidBluetooth,
            AppleBluetooth,
            NordeRix,
            AppleiCloud,
            Graph,
            Salesforce,
            Zoho,
            Monday,
            Thunderbird,
            HubSpot,
            AndroidUSBPacket,
            ActPremiumCloud
        }

        /******************************************************************************/
        public SyncPrefs(Dictionary<string, QuaviRex.Database.PrefValue> prefValues, Dictionary<string, QuaviRex.Database.PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        /******************************************************************************/
        public SyncProfileTarget SourceProfile       // Profile sync target type from app/connector
        {
            // A stored number outside 0 to 27 casts to an unnamed SyncProfileTarget rather than
            // failing.
            get { return (SyncProfileTarget)GetUserPrefInt(PreferenceNames.SourceProfile, (long)SyncProfileTarget.None); }
            set { SetUserPref(PreferenceNames.SourceProfile, (long)value); }
        }

        /******************************************************************************/
        public SyncProfileTarget DeviceProfile     // Last legacy device sync target type
        {
            get { return (SyncProfileTarget)GetUserPrefInt(PreferenceNames.DeviceProfile, (long)SyncProfileTarget.None); }
            set { SetUserPref(PreferenceNames.DeviceProfile, (long)value); }
        }

        /******************************************************************************/
        public bool CombinedIcon
        {
            // Unlike the bool settings in PrivacyPrefs, this one defaults to true when nothing is
            // stored.
            get { return GetUserPrefBool(PreferenceNames.CombinedIcon, true); }
            set { SetUserPref(PreferenceNames.CombinedIcon, value); }
        }
    }
}
