/*
 * Exposes the privacy and encryption settings as typed properties over the per-user preferences,
 * reading each through the base class's typed getters with a default and writing it back with
 * SetUserPref; enums and timeouts are stored as integers.
 */
using System;
using System.Collections.Generic;

namespace QuaviRex.Prefs
{
    public class PrivacyPrefs : BasePrefs
    {
        /// <summary>
        /// Keys in the per-user dictionary and the names Import and Export match; the strings, not
        /// the constant names, are what is stored, so PrivateUnlockMode lives under
        /// privacyUnlockMode, and renaming a string would leave saved values unfound.
        /// </summary>
        public class PreferenceNames
        {
            public const String EncryptionTimeoutMS = "encryptionTimeout";
            public const String EncryptionRememberPassword = "encryptionRememberPassword";
            public const String MaskPrivate = "maskPrivate";
            public const String HidePrivate = "hidePrivate";
            public const String PrivatePassword = "privatePassword";
            public const String PrivateTimeoutMS = "privateTimeout";
            public const String PrivateUnlockMode = "privacyUnlockMode";
            public const String AutoPrivate = "privateAuto";
        }

        /// <summary>
        /// Stored as its integer value, None 0, UnlockCode 1, Password 2, so members must keep this
        /// order.
        /// </summary>
        public enum PasswordMode
        {
            None,
            UnlockCode,
            Password
        }

        /// <summary>
        /// Stored as Off 0, On 1, Prompt 2.
        /// </summary>
        public enum AutoPrivateMode
        {
            Off,
            On,
            Prompt
        }

        /******************************************************************************/
        public PrivacyPrefs(Dictionary<string, QuaviRex.Database.PrefValue> prefValues, Dictionary<string, QuaviRex.Database.PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        /******************************************************************************/
        public long EncryptionTimeoutMS
        {
            // In milliseconds: 15 * 60 * 1000 is 900000.
            get { return GetUserPrefInt(PreferenceNames.EncryptionTimeoutMS, 15 * 60 * 1000); }      // 15 minute default
            set { SetUserPref(PreferenceNames.EncryptionTimeoutMS, value); }
        }

        public bool EncryptionRememberPassword
        {
            get { return GetUserPrefBool(PreferenceNames.EncryptionRememberPassword, false); }
            set { SetUserPref(PreferenceNames.EncryptionRememberPassword, value); }
        }

        public bool MaskPrivate
        {
            get { return GetUserPrefBool(PreferenceNames.MaskPrivate, false); }
            set { SetUserPref(PreferenceNames.MaskPrivate, value); }
        }

        public bool HidePrivate
        {
            get { return GetUserPrefBool(PreferenceNames.HidePrivate, false); }
            set { SetUserPref(PreferenceNames.HidePrivate, value); }
        }

        public String PrivatePassword
        {
            get { return GetUserPrefStr(PreferenceNames.PrivatePassword, ""); }
            set { SetUserPref(PreferenceNames.PrivatePassword, value); }
        }

        public long PrivateTimeoutMS
        {
            // 5 * 60 * 1000 is 300000 ms.
            get { return GetUserPrefInt(PreferenceNames.PrivateTimeoutMS, 5 * 60 * 1000); }        // 5 minute default
            set { SetUserPref(PreferenceNames.PrivateTimeoutMS, value); }
        }

        public PasswordMode PrivateUnlockMode
        {
            // Casts the stored long straight to the enum; a stored value outside 0 to 2 comes back
            // as an unnamed PasswordMode.
            get { return (PasswordMode)GetUserPrefInt(PreferenceNames.PrivateUnlockMode, (long)PasswordMode.None); }
            set { SetUserPref(PreferenceNames.PrivateUnlockMode, (long)value); }
        }

        public AutoPrivateMode AutoPrivate
        {
            // Prompt, 2, is the default when nothing is stored.
            get { return (AutoPrivateMode)GetUserPrefInt(PreferenceNames.AutoPrivate, (long)AutoPrivateMode.Prompt); }
            set { SetUserPref(PreferenceNames.AutoPrivate, (long)value); }
        }
    }
}
