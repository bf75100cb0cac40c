/*
 * Exposes the program's general settings as typed properties over a key-value preference store,
 * converting between stored integers, strings and booleans and the enums declared here. Each
 * property reads through a base-class getter that supplies a default when no value is stored, and
 * writes through the matching setter. Most properties use the user store, two use the database
 * helpers, and the language code and country go through the registry helpers. A few setters do
 * more: DisplayStyle snapshots or restores user-defined look settings and pushes icon and
 * background choices into the app preferences, UseISODates also updates a static formatter flag,
 * and Language writes a code and country pair and raises a change notification. Static helpers
 * classify themes as light or dark and strip transparency, and a maintenance method clears stored
 * "DoNotPromptAgain_" answers.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QuaviRex.Database;

namespace QuaviRex.Prefs
{
    /// <summary>
    /// Typed wrapper over the two preference dictionaries handed to BasePrefs. Apart from the TAG
    /// constant it declares no fields, so every getter reads the store afresh and every setter
    /// writes straight through.
    /// </summary>
    public class GeneralPrefs : BasePrefs
    {
        /// <summary>
        /// Log tag passed to Log.d and Log.e by OnDisplayStyleChanged and IsThemeLight.
        /// </summary>
        private const string TAG = "GeneralPrefs";

        #region Preferences

        // ************************************************************
        // PreferenceNames class
        // ************************************************************
        #region PreferenceNames
        public class PreferenceNames
        {
            /// <summary>
            /// Storage keys for the properties below. The store is indexed by the string, not by
            /// the constant's name, so changing a string makes existing saved values unreachable.
            /// Several strings differ from their constant names: GlobalSortBy is stored under
            /// "globalSortOrder", UseAutocomplete under "autoComplete" and MonospaceFontForNotes
            /// under "noteMonospaceFont". Search by the string when tracing stored data.
            /// </summary>
            public const string Theme = "theme_ALL";
            public const string ThemeFloating = "ThemeFloating";
            public const string LanguageCode = "languageCode";
            public const string LanguageCountry = "languageCountry";
            public const string LanguageCountry_OLD = "LangulanguageCountryage";
            public const string SideMenuColor = "sideMenuColor";
            public const string CountryCode = "countryCode";
            public const string Font = "font";
            public const string FontNameOther = "fontNameOther";
            public const string MonospaceFontForNotes = "noteMonospaceFont";
            public const string DisplaySize = "displaySize_ALL";
            public const string OutlookAddinEnabled = "outlookAddinEnabled";
            public const string OutlookAddinTrialEnd = "outlookAddinTrialEnd";
            public const string OutlookAddinUseDPCAppForPopups = "outlookAddinUseDPCAppForPopups";
            public const string OutlookAddinShowPane = "outlookAddinShowPane";
            public const string UseISODates = "useISODates";
            public const string UseMouseZoom = "useMouseZoom";
            public const string FCMID = "fcmID";
            public const string NotifyWhenNewRecordsForOwner = "notifyWhenNewRecordsForOwner";
            public const string UseWindowsDialer = "useWindowsDialer";
            public const string UseFCMDialer = "useFCMDialer";
            public const string WindowsDialerPrefix = "windowsDialerPrefix";
            public const string GlobalSortBy = "globalSortOrder";
            public const string GlobalSortDirection = "globalSortDirection";
            public const string StripTextInPhoneFields = "stripTextInPhoneFields";
            public const string SearchResults = "searchResults";
            public const string ShowCategoryDot = "showCategoryDot";
            public const string UseSpellCheck = "useSpellCheck";
            public const string FillLocationFromLinkedContacts = "locationLinkedContacts";

            /// <summary>
            /// The next four keys back the phone-local-time properties. UsePhoneLocalTime and
            /// UsingPhoneLocalTime are separate keys with different enums and defaults, so one can
            /// be written without the other.
            /// </summary>
            public const string UsePhoneLocalTime = "usePhoneLocalTime";
            public const string UsingPhoneLocalTime = "usingPhoneLocalTime";
            public const string PhoneLocalTimeHomeTimezone = "usePhoneLocalTimeHomeTimezone";
            public const string LastDeviceTimezone = "lastDeviceTimezone";

            public const string ShowPictureAttachments = "showPictureAttachments";
            public const string IncludeTimeForDateTimeStamp = "includeTimeForDateTimeStamp";
            public const string UseAutocomplete = "autoComplete";
            public const string UseBorders = "useBorders";
            public const string ScrollbarStyle = "scrollbarStyle";
            public const string DisplayStyle = "displayStyle";
            public const string DisplayStyleUserDefined = "displayStyleUserDefined";
            public const string DisplayedDisplayStylePrompt = "displayDisplayedDisplayStylePrompt";
            public const string DisplayStylePromptConfirm = "displayDisplayStylePromptConfirm";
            public const string UseOriginalAttachmentLocation = "UseOriginalAttachmentLocation";
            public const string DateTimeStampLocation = "dateTimeStampLocation";
            public const string SettingDisplayStyle = "settingDisplayStyle";
            public const string ShowHTMLControls = "showHTMLControls";
            public const string HighlightSearchResults = "highlightSearchResults";
            public const string DisableBackForwardShortcutKeys = "disableBackForwardShortcutKeys";
            public const string OptionAlignment = "optionAlignmentOption";
            public const string AutomaticSearch = "automaticSearch";
        }
        #endregion

        // ************************************************************
        // FontOption enum
        // ************************************************************
        #region FontOption
        public enum FontOption
        {
            /// <summary>
            /// The numeric values are what gets stored, so existing members must keep their
            /// numbers. Only 0, 5, 8 and 9 are named; any other stored number is cast through
            /// unchanged. Font defaults to DejaOffice (5).
            /// </summary>
            System = 0,
            DejaOffice = 5,
            Arial = 8,
            Other = 9,
        }
        #endregion

        // ************************************************************
        // ThemeOption enum
        // ************************************************************
        #region ThemeOption
        public enum ThemeOption
        {
            /// <summary>
            /// Stored as its integer under the Theme key, or under any key passed to SetTheme. Zero
            /// is the default in both Theme and GetTheme. IsThemeLight and GetNonTransparentTheme
            /// switch on these members, so a new member has to be handled there as well.
            /// </summary>
            LightBackground = 0,
            DarkBackground = 1,
            LightBackgroundTransparent = 2,
            DarkBackgroundTransparent = 3,
            HighContrastLight = 4,
            HighContrastDark = 5,
        }
        #endregion

        // ************************************************************
        // SideMenuColorOption enum
        // ************************************************************
        #region SideMenuColorOption
        public enum SideMenuColorOption
        {
            /// <summary>
            /// Automatic (0) is the value SideMenuColor returns when nothing is stored.
            /// </summary>
            Automatic = 0,
            LightBackground = 1,
            DarkBackground = 2,
        }
        #endregion

        // ************************************************************
        // DisplaySizeOption enum
        // ************************************************************
        #region DisplaySizeOption
        public enum DisplaySizeOption
        {
            /// <summary>
            /// The numbers are not in size order (Small is 3). Because the integer is what is
            /// stored, reordering members would change the meaning of saved values. DisplaySize
            /// defaults to Medium (1).
            /// </summary>
            None = 0,
            Medium = 1,
            Large = 2,
            Small = 3,
        }
        #endregion

        // ************************************************************
        // GlobalSortByOption enum
        // ************************************************************
        #region GlobalSortByOption
        public enum GlobalSortByOption
        {
            /// <summary>
            /// GlobalSortBy returns Default (1), not None (0), when nothing is stored.
            /// </summary>
            None = 0,
            Default = 1,
            Alternate = 2,
        }
        #endregion

        // ************************************************************
        // SearchResultsOption enum
        // ************************************************************
        #region SearchResultsOption
        public enum SearchResultsOption
        {
            /// <summary>
            /// Filtered (0) is the default for SearchResults.
            /// </summary>
            Filtered = 0,
            JumpTo = 1,
        }
        #endregion

        // ************************************************************
        // UsePhoneLocalTimeOption enum
        // ************************************************************
        #region UsePhoneLocalTimeOption
        public enum UsePhoneLocalTimeOption
        {
            /// <summary>
            /// With Undecided at -1 as the default, a stored No (0) can be told apart from a value
            /// that was never written.
            /// </summary>
            Undecided = -1,
            No = 0,
            Yes = 1,
            YesHomeTimezone = 2,
        }
        #endregion
        // ************************************************************
        // UsingPhoneLocalTimeOption enum
        // ************************************************************
        #region UsingPhoneLocalTimeOption
        public enum UsingPhoneLocalTimeOption
        {
            /// <summary>
            /// Off (0) is the default for UsingPhoneLocalTime. It is stored under its own key, and
            /// this class does not keep it in step with UsePhoneLocalTime.
            /// </summary>
            Off = 0,
            On = 1,
            OnHomeTimezoneOnly = 2,
        }
        #endregion

        // ************************************************************
        // UseBordersOption enum
        // ************************************************************
        #region UseBordersOption
        public enum UseBordersOption
        {
            /// <summary>
            /// Borders (0) is the default. OnDisplayStyleChanged forces Borders for Old,
            /// NoBordersOrPadding for New and Rounded for Modern, and saves or restores this value
            /// for UserDefined.
            /// </summary>
            Borders = 0,
            NoBorders = 1,
            NoBordersOrPadding = 2,
            Rounded = 3,
        }
        #endregion
        // ************************************************************
        // ScrollbarStyleOption enum
        // ************************************************************
        #region ScrollbarStyleOption
        public enum ScrollbarStyleOption
        {
            /// <summary>
            /// Modern (1) is the getter's default, although the Old display style forces Original.
            /// </summary>
            Original = 0,
            Modern = 1,
        }
        #endregion

        // ************************************************************
        // DateTimeStampLocationOption enum
        // ************************************************************
        #region DateTimeStampLocationOption
        public enum DateTimeStampLocationOption
        {
            /// <summary>
            /// TopOfNote (0) is the default for DateTimeStampLocation.
            /// </summary>
            TopOfNote       = 0,
            CursorPosition  = 1
        }
        #endregion

        // ************************************************************
        // DisplayStyleOption enum
        // ************************************************************
        #region DisplayStyleOption
        public enum DisplayStyleOption
        {
            /// <summary>
            /// Assigning a member through the DisplayStyle setter runs OnDisplayStyleChanged. That
            /// method maps Old, New and Modern to fixed scrollbar, border and icon settings, and
            /// maps UserDefined to the values saved in DisplayStyleUserDefined. Old (0) is the
            /// default.
            /// </summary>
            Old = 0,
            New = 1,
            UserDefined = 2,
            Modern = 3,
        }
        #endregion
        // ************************************************************
        // SettingDisplayStyleOption enum
        // ************************************************************
        #region SettingDisplayStyleOption
        public enum SettingDisplayStyleOption
        {
            /// <summary>
            /// SettingDisplayStyle returns Old whenever Product.DPCVersion is below 2. Otherwise it
            /// returns the stored value, or New (1) when nothing is stored.
            /// </summary>
            Old = 0,
            New = 1,
        }
        #endregion

        // ************************************************************
        // OptionAlignmentOption enum
        // ************************************************************
        #region OptionAlignmentOption
        public enum OptionAlignmentOption
        {
            /// <summary>
            /// OptionAlignment defaults to Right (1), not Left.
            /// </summary>
            Left = 0,
            Right = 1
        }
        #endregion

        /// <summary>
        /// Both dictionaries are passed unchanged to BasePrefs. Every value below comes from
        /// whatever the base class holds for them.
        /// </summary>
        public GeneralPrefs(Dictionary<string, PrefValue> prefValues, Dictionary<string, PrefValue> userPrefValues) : base(prefValues, userPrefValues)
        {
        }

        public ThemeOption Theme
        {
            // The stored long is cast to the enum without a range check, so a value outside 0 to 5
            // comes back as an unnamed ThemeOption. IsThemeLight logs such a value and reports it
            // as not light.
            get { return (ThemeOption)GetUserPrefInt(PreferenceNames.Theme, (long)ThemeOption.LightBackground); }
            set
            {
                // The value is stored before OnThemeChanged runs, so reading Theme from inside the
                // handler yields the new value.
                SetUserPref(PreferenceNames.Theme, (long)value);
                OnThemeChanged(value);
            }
        }
        // ThemeFloating defaults to Theme
        public ThemeOption ThemeFloating
        {
            // The default is computed from Theme on every read. ThemeFloating therefore tracks
            // Theme until a value is written under its own key; after that, changing Theme no
            // longer affects it.
            get { return (ThemeOption)GetUserPrefInt(PreferenceNames.ThemeFloating, (long)this.Theme); }
            set { SetUserPref(PreferenceNames.ThemeFloating, (long)value); }
        }
        public SideMenuColorOption SideMenuColor
        {
            get { return (SideMenuColorOption)GetUserPrefInt(PreferenceNames.SideMenuColor, (long)SideMenuColorOption.Automatic); }
            set { SetUserPref(PreferenceNames.SideMenuColor, (long)value); }
        }
        public string CountryCode
        {
            // Returns the empty string when no country code has been stored.
            get { return GetUserPrefStr(PreferenceNames.CountryCode, ""); }
            set { SetUserPref(PreferenceNames.CountryCode, value); }
        }
        public string LanguageCode
        {
            get 
            { 
                // Uses the registry-or-user lookup with an empty second argument and the flag set
                // to true. Assignment goes through SetRegistryPref rather than SetUserPref.
                return GetRegistryOrUserPrefString(PreferenceNames.LanguageCode, "", true);
            }
            set { SetRegistryPref(PreferenceNames.LanguageCode, value); }
        }
        public string LanguageCountry
        {
            get 
            { 
                // The same key is read twice. The result of the read with the flag false is passed
                // as the second argument of the read with the flag true, the position where
                // LanguageCode passes its empty default.
                return GetRegistryOrUserPrefString(PreferenceNames.LanguageCountry, GetRegistryOrUserPrefString(PreferenceNames.LanguageCountry, "", false), true);
            }
            set { SetRegistryPref(PreferenceNames.LanguageCountry, value); }
        }
        public FontOption Font
        {
            // DejaOffice (5), rather than System (0), is returned when nothing is stored.
            get { return (FontOption)GetUserPrefInt(PreferenceNames.Font, (long)FontOption.DejaOffice); }
            set { SetUserPref(PreferenceNames.Font, (long)value); }
        }
        public string FontNameOther
        {
            get { return (GetUserPrefStr(PreferenceNames.FontNameOther, "")); }
            // FontNameOther is a free string with an empty default; nothing checks it on write.
            set { SetUserPref(PreferenceNames.FontNameOther, value); }
        }
        public bool MonospaceFontForNotes
        {
            get { return (GetUserPrefBool(PreferenceNames.MonospaceFontForNotes, false)); }
            // Notes use a monospace font only once this is stored as true; it defaults to false.
            set { SetUserPref(PreferenceNames.MonospaceFontForNotes, value); }
        }
        public DisplaySizeOption DisplaySize
        {
            get { return (DisplaySizeOption)GetUserPrefInt(PreferenceNames.DisplaySize, (long)DisplaySizeOption.Medium); }
            set { SetUserPref(PreferenceNames.DisplaySize, (long)value); }
        }
        public bool OutlookAddinEnabled
        {
            // The add-in enabled flag defaults to false.
            get { return (GetUserPrefBool(PreferenceNames.OutlookAddinEnabled, false)); }
            set { SetUserPref(PreferenceNames.OutlookAddinEnabled, value); }
        }
        public DateTime OutlookAddinTrialEnd
        {
            // The trial end is stored as an integer and converted with BaseTable.ToDateTime. When
            // nothing is stored, the getter converts 0, so callers receive whatever DateTime that
            // conversion gives for 0 rather than a missing value.
            get { return (BaseTable.ToDateTime(GetUserPrefInt(PreferenceNames.OutlookAddinTrialEnd, 0))); }
            // Before storing, the DateTime passes through BaseTable.ToDateTime with a second
            // argument of true. The stored value is whatever that call returns, and the getter
            // reads it back as an integer.
            set { SetUserPref(PreferenceNames.OutlookAddinTrialEnd, BaseTable.ToDateTime(value, true)); }
        }
        public bool OutlookAddinUseDPCAppForPopups
        {
            get { return (GetUserPrefBool(PreferenceNames.OutlookAddinUseDPCAppForPopups, false)); }
            set { SetUserPref(PreferenceNames.OutlookAddinUseDPCAppForPopups, value); }
        }
        public bool OutlookAddinShowPane
        {
            // Unlike the other add-in flags, the pane defaults to shown (true).
            get { return (GetUserPrefBool(PreferenceNames.OutlookAddinShowPane, true)); }
            set { SetUserPref(PreferenceNames.OutlookAddinShowPane, value); }
        }
        public bool UseISODates
        {
            get { return (GetUserPrefBool(PreferenceNames.UseISODates, false)); }
            // Only assignment copies the value into the static DateTimeFormatter.USE_ISO_DATE.
            // Reading the property leaves that static unchanged.
            set { SetUserPref(PreferenceNames.UseISODates, value); DateTimeFormatter.USE_ISO_DATE = value; }
        }
		public bool UseMouseZoom
        {
            // Mouse zoom is on by default.
            get { return (GetUserPrefBool(PreferenceNames.UseMouseZoom, true)); }
            set { SetUserPref(PreferenceNames.UseMouseZoom, value); }
        }
        public String FCMID
        {
            // Stored as a plain string with an empty default; no format is checked on write.
            get { return GetUserPrefStr(PreferenceNames.FCMID, ""); }
            set { SetUserPref(PreferenceNames.FCMID, value); }
        }
        public bool NotifyWhenNewRecordsForOwner
        {
            get { return (GetUserPrefBool(PreferenceNames.NotifyWhenNewRecordsForOwner, false)); }
            set { SetUserPref(PreferenceNames.NotifyWhenNewRecordsForOwner, value); }
        }
        public bool UseWindowsDialer
        {
            // UseWindowsDialer and UseFCMDialer are separate keys that both default to false.
            // Nothing in this class prevents both from being true.
            get { return (GetUserPrefBool(PreferenceNames.UseWindowsDialer, false)); }
            set { SetUserPref(PreferenceNames.UseWindowsDialer, value); }
        }
        public bool UseFCMDialer
        {
            get { return (GetUserPrefBool(PreferenceNames.UseFCMDialer, false)); }
            set { SetUserPref(PreferenceNames.UseFCMDialer, value); }
        }
        public String WindowsDialerPrefix
        {
            // When no prefix is stored, the getter returns "CallTo:".
            get { return GetUserPrefStr(PreferenceNames.WindowsDialerPrefix, "CallTo:"); }
            set { SetUserPref(PreferenceNames.WindowsDialerPrefix, value); }
        }
        public GlobalSortByOption GlobalSortBy
        {
            get { return (GlobalSortByOption)GetUserPrefInt(PreferenceNames.GlobalSortBy, (long)GlobalSortByOption.Default); }
            set { SetUserPref(PreferenceNames.GlobalSortBy, (long)value); }
        }
        public SortDirectionOption GlobalSortDirection
        {
            // Ascending is the default sort direction.
            get { return (SortDirectionOption)GetUserPrefInt(PreferenceNames.GlobalSortDirection, (long)SortDirectionOption.Ascending); }
            set { SetUserPref(PreferenceNames.GlobalSortDirection, (long)value); }
        }
        public bool StripTextInPhoneFields
        {
            get { return (GetUserPrefBool(PreferenceNames.StripTextInPhoneFields, false)); }
            set { SetUserPref(PreferenceNames.StripTextInPhoneFields, value); }
        }
        public SearchResultsOption SearchResults
        {
            get { return (SearchResultsOption)GetUserPrefInt(PreferenceNames.SearchResults, (long)SearchResultsOption.Filtered); }
            set { SetUserPref(PreferenceNames.SearchResults, (long)value); }
        }
        public bool ShowCategoryDot
        {
            // ShowCategoryDot, UseSpellCheck and FillLocationFromLinkedContacts all default to
            // true when unset.
            get { return (GetUserPrefBool(PreferenceNames.ShowCategoryDot, true)); }
            set { SetUserPref(PreferenceNames.ShowCategoryDot, value); }
        }
        public bool UseSpellCheck
        {
            get { return (GetUserPrefBool(PreferenceNames.UseSpellCheck, true)); }
            set { SetUserPref(PreferenceNames.UseSpellCheck, value); }
        }
        public bool FillLocationFromLinkedContacts
        {
            get { return (GetUserPrefBool(PreferenceNames.FillLocationFromLinkedContacts, true)); }
            set { SetUserPref(PreferenceNames.FillLocationFromLinkedContacts, value); }
        }
        public UsePhoneLocalTimeOption UsePhoneLocalTime
        {
            // Reads -1 (Undecided) when unset. Stored values are cast without checking, so only -1
            // through 2 map to named members.
            get { return (UsePhoneLocalTimeOption)GetUserPrefInt(PreferenceNames.UsePhoneLocalTime, (long)UsePhoneLocalTimeOption.Undecided); }
            set { SetUserPref(PreferenceNames.UsePhoneLocalTime, (long)value); }
        }
        public UsingPhoneLocalTimeOption UsingPhoneLocalTime
        {
            get { return (UsingPhoneLocalTimeOption)GetUserPrefInt(PreferenceNames.UsingPhoneLocalTime, (long)UsingPhoneLocalTimeOption.Off); }
            set { SetUserPref(PreferenceNames.UsingPhoneLocalTime, (long)value); }
        }
        public String PhoneLocalTimeHomeTimezone
        {
            // Timezone strings are stored as given, with an empty default. Nothing here checks
            // that they name a real zone.
            get { return (GetUserPrefStr(PreferenceNames.PhoneLocalTimeHomeTimezone, "")); }
            set { SetUserPref(PreferenceNames.PhoneLocalTimeHomeTimezone, value); }
        }
        public String LastDeviceTimezone
        {
            get { return (GetUserPrefStr(PreferenceNames.LastDeviceTimezone, "")); }
            set { SetUserPref(PreferenceNames.LastDeviceTimezone, value); }
        }
        public bool ShowPictureAttachments
        {
            // ShowPictureAttachments, IncludeTimeForDateTimeStamp and UseAutocomplete also default
            // to true.
            get { return (GetUserPrefBool(PreferenceNames.ShowPictureAttachments, true)); }
            set { SetUserPref(PreferenceNames.ShowPictureAttachments, value); }
        }
        public bool IncludeTimeForDateTimeStamp
        {
            get { return (GetUserPrefBool(PreferenceNames.IncludeTimeForDateTimeStamp, true)); }
            set { SetUserPref(PreferenceNames.IncludeTimeForDateTimeStamp, value); }
        }
        public bool UseAutocomplete
        {
            get { return (GetUserPrefBool(PreferenceNames.UseAutocomplete, true)); }
            set { SetUserPref(PreferenceNames.UseAutocomplete, value); }
        }
        public UseBordersOption UseBorders
        {
            // OnDisplayStyleChanged also writes this whenever DisplayStyle is assigned. A value
            // set here is therefore replaced by the next DisplayStyle assignment, unless that
            // assignment is UserDefined with no snapshot stored.
            get { return (UseBordersOption)GetUserPrefInt(PreferenceNames.UseBorders, (long)UseBordersOption.Borders); }
            set { SetUserPref(PreferenceNames.UseBorders, (long)value); }
        }
        public ScrollbarStyleOption ScrollbarStyle
        {
            // Overwritten by OnDisplayStyleChanged in the same way as UseBorders. Only the
            // UserDefined style restores a previously chosen value.
            get { return (ScrollbarStyleOption)GetUserPrefInt(PreferenceNames.ScrollbarStyle, (long)ScrollbarStyleOption.Modern); }
            set { SetUserPref(PreferenceNames.ScrollbarStyle, (long)value); }
        }
        public DisplayStyleOption DisplayStyle
        {
            // Old (0) is the default, so a store without this key is treated as the Old style.
            get { return (DisplayStyleOption)GetUserPrefInt(PreferenceNames.DisplayStyle, (long)DisplayStyleOption.Old); }
            set
            {
                // The previous style must be read before SetUserPref runs. Read afterwards, it
                // would return the new value, OnDisplayStyleChanged would not see that it is
                // leaving UserDefined, and the current scrollbar and border settings would not be
                // saved.
                DisplayStyleOption previous = this.DisplayStyle;
                SetUserPref(PreferenceNames.DisplayStyle, (long)value);
                // Runs even when the new value equals the old one. Assigning UserDefined while
                // already in UserDefined saves the current settings and then reloads them
                // unchanged.
                OnDisplayStyleChanged(previous, value);
            }
        }
        public String DisplayStyleUserDefined
        {
            // Holds a JSON object with integer ScrollbarStyle and UseBorders entries.
            // OnDisplayStyleChanged writes it when leaving UserDefined and reads it back when
            // returning to UserDefined. It is empty until the first snapshot.
            get { return (GetUserPrefStr(PreferenceNames.DisplayStyleUserDefined, "")); }
            set { SetUserPref(PreferenceNames.DisplayStyleUserDefined, value); }
        }
        public bool DisplayedDisplayStylePrompt
        {
            // DisplayedDisplayStylePrompt and DisplayStylePromptConfirm both default to false.
            get { return (GetUserPrefBool(PreferenceNames.DisplayedDisplayStylePrompt, false)); }
            set { SetUserPref(PreferenceNames.DisplayedDisplayStylePrompt, value); }
        }
        public bool DisplayStylePromptConfirm
        {
            get { return (GetUserPrefBool(PreferenceNames.DisplayStylePromptConfirm, false)); }
            set { SetUserPref(PreferenceNames.DisplayStylePromptConfirm, value); }
        }
        public bool UseOriginalAttachmentLocation
        {
            // Uses GetDBPrefBool and SetDBPref instead of the user-preference helpers, as
            // ShowHTMLControls does. The default is false.
            get { return (GetDBPrefBool(PreferenceNames.UseOriginalAttachmentLocation, false)); }
            set { SetDBPref(PreferenceNames.UseOriginalAttachmentLocation, value); }
        }
        public DateTimeStampLocationOption DateTimeStampLocation
        {
            get { return (DateTimeStampLocationOption)GetUserPrefInt(PreferenceNames.DateTimeStampLocation, (long)DateTimeStampLocationOption.TopOfNote); }
            set { SetUserPref(PreferenceNames.DateTimeStampLocation, (long)value); }
        }
        public OptionAlignmentOption OptionAlignment
        {
            get { return (OptionAlignmentOption)GetUserPrefInt(PreferenceNames.OptionAlignment, (long)OptionAlignmentOption.Right); }
            set { SetUserPref(PreferenceNames.OptionAlignment, (long)value); }
        }
        public bool AutomaticSearch
        {
            // Automatic search is on by default.
            get {  return (GetUserPrefBool(PreferenceNames.AutomaticSearch, true));  }
            set { SetUserPref(PreferenceNames.AutomaticSearch, value); }
        }
        public SettingDisplayStyleOption SettingDisplayStyle
        {
            get 
            {
                // Below product version 2, the stored value is ignored and Old is returned. The
                // setter still stores its value, and that value is returned once the version check
                // passes.
                if (Product.DPCVersion < 2)
                {
                    return SettingDisplayStyleOption.Old;
                }
                return (SettingDisplayStyleOption)GetUserPrefInt(PreferenceNames.SettingDisplayStyle, (long)SettingDisplayStyleOption.New); 
            }
            // Writes without any version check.
            set { SetUserPref(PreferenceNames.SettingDisplayStyle, (long)value); }
        }
        public bool DisableBackForwardShortcutKeys
        {
            // Defaults to false.
            get { return (GetUserPrefBool(PreferenceNames.DisableBackForwardShortcutKeys, false)); }
            set { SetUserPref(PreferenceNames.DisableBackForwardShortcutKeys, value); }
        }

        // ************************************************************
        // LanguageOption enum.
        // ************************************************************
        #region LanguageOption
        public enum LanguageOption
        {
            /// <summary>
            /// These numbers are not stored directly. Language is derived from LanguageCode and
            /// LanguageCountry on every read and written back as that pair.
            /// </summary>
            EnglishUS           = 0,
            Czech               = 1,
            German              = 2,
            EnglishUK           = 3,
            Spanish             = 4,
            French              = 5,
            Italian             = 6,
            Japanese            = 7,
            Korean              = 8,
            Dutch               = 9,
            Portuguese          = 10,
            ChineseSimplified   = 11,
            ChineseTraditional  = 12,
            Slovenian           = 13,
            Swedish             = 14,
            Slovak              = 15
        }
        #endregion

        public LanguageOption Language
        {
            get
            {
                // EnglishUS is the result for any code not listed, for an "en" or "zh" code with
                // an unrecognised country, and for an empty or null code.
                LanguageOption language = LanguageOption.EnglishUS;
                // Codes are matched case-sensitively by the switch, while countries are compared
                // ignoring case. For example, "de" gives German but "DE" falls through to
                // EnglishUS, and "en" with "GB" gives EnglishUK.
                switch (this.LanguageCode)
                {
                    case "en":
                        // Each reference to LanguageCountry repeats both of its lookups, so this
                        // branch can read the country up to twice.
                        if (string.Equals(this.LanguageCountry, "us", StringComparison.OrdinalIgnoreCase))
                        {
                            language = LanguageOption.EnglishUS;
                        }
                        else if (string.Equals(this.LanguageCountry, "gb", StringComparison.OrdinalIgnoreCase))
                        {
                            language = LanguageOption.EnglishUK;
                        }
                        break;
                    // An unmatched country here does not choose a Chinese variant: "zh" with "hk"
                    // returns EnglishUS.
                    case "zh":
                        if (string.Equals(this.LanguageCountry, "cn", StringComparison.OrdinalIgnoreCase))
                        {
                            language = LanguageOption.ChineseSimplified;
                        }
                        else if (string.Equals(this.LanguageCountry, "tw", StringComparison.OrdinalIgnoreCase))
                        {
                            language = LanguageOption.ChineseTraditional;
                        }
                        break;
                    // For every other code the country is ignored, so the stored country only
                    // matters under "en" and "zh".
                    case "cs": language = LanguageOption.Czech; break;
                    case "de": language = LanguageOption.German; break;
                    case "es": language = LanguageOption.Spanish; break;
                    case "fr": language = LanguageOption.French; break;
                    case "it": language = LanguageOption.Italian; break;
                    case "ja": language = LanguageOption.Japanese; break;
                    case "ko": language = LanguageOption.Korean; break;
                    case "nl": language = LanguageOption.Dutch; break;
                    case "pt": language = LanguageOption.Portuguese; break;
                    case "sl": language = LanguageOption.Slovenian; break;
                    case "sv": language = LanguageOption.Swedish; break;
                    case "sk": language = LanguageOption.Slovak; break;
                }
                return (language);
            }
            set
            {
                // Each case writes the code and then the country through the registry-backed
                // setters. Because the getter reads only these two values, each pair must map back
                // to the same member. For example, Slovenian writes "sl" and "si", and the getter
                // maps "sl" to Slovenian without looking at the country.
                switch (value)
                {
                    case LanguageOption.EnglishUS:
                        this.LanguageCode = "en";
                        this.LanguageCountry = "us";
                        break;
                    case LanguageOption.Czech:
                        this.LanguageCode = "cs";
                        this.LanguageCountry = "cz";
                        break;
                    case LanguageOption.German:
                        this.LanguageCode = "de";
                        this.LanguageCountry = "de";
                        break;
                    case LanguageOption.EnglishUK:
                        this.LanguageCode = "en";
                        this.LanguageCountry = "gb";
                        break;
                    case LanguageOption.Spanish:
                        this.LanguageCode = "es";
                        this.LanguageCountry = "es";
                        break;
                    case LanguageOption.French:
                        this.LanguageCode = "fr";
                        this.LanguageCountry = "fr";
                        break;
                    case LanguageOption.Italian:
                        this.LanguageCode = "it";
                        this.LanguageCountry = "it";
                        break;
                    case LanguageOption.Japanese:
                        this.LanguageCode = "ja";
                        this.LanguageCountry = "jp";
                        break;
                    case LanguageOption.Korean:
                        this.LanguageCode = "ko";
                        this.LanguageCountry = "kr";
                        break;
                    case LanguageOption.Dutch:
                        this.LanguageCode = "nl";
                        this.LanguageCountry = "nl";
                        break;
                    case LanguageOption.Portuguese:
                        this.LanguageCode = "pt";
                        this.LanguageCountry = "pt";
                        break;
                    case LanguageOption.ChineseSimplified:
                        this.LanguageCode = "zh";
                        this.LanguageCountry = "cn";
                        break;
                    case LanguageOption.ChineseTraditional:
                        this.LanguageCode = "zh";
                        this.LanguageCountry = "tw";
                        break;
                    case LanguageOption.Slovenian:
                        this.LanguageCode = "sl";
                        this.LanguageCountry = "si";
                        break;
                    case LanguageOption.Swedish:
                        this.LanguageCode = "sv";
                        this.LanguageCountry = "sv";
                        break;
                    case LanguageOption.Slovak:
                        this.LanguageCode = "sk";
                        this.LanguageCountry = "sk";
                        break;
                }
                // Raised after both writes. It is also raised for a value outside the enum, which
                // matches no case and leaves the code and country unchanged.
                OnPropertyChanged("Language");
            }
        }
        public bool ShowHTMLControls
        {
            // Stored through the database helpers; HTML controls are shown by default.
            get { return (GetDBPrefBool(PreferenceNames.ShowHTMLControls, true)); }
            set { SetDBPref(PreferenceNames.ShowHTMLControls, value); }
        }
        public bool HighlightSearchResults
        {
            get { return (GetUserPrefBool(PreferenceNames.HighlightSearchResults, true)); }
            set { SetUserPref(PreferenceNames.HighlightSearchResults, value); }
        }

        /// <summary>
        /// Reads a theme stored under any caller-supplied key, with the same LightBackground
        /// default as Theme. Writing through SetTheme below does not call OnThemeChanged, even when
        /// the key is PreferenceNames.Theme.
        /// </summary>
        public ThemeOption GetTheme( string sName )
        {
            return (ThemeOption)GetUserPrefInt(sName, (long)ThemeOption.LightBackground);
        }
        /// <summary>
        /// Stores the enum's integer value under the given key.
        /// </summary>
        public void SetTheme( string sName, ThemeOption theme )
        {
            SetUserPref(sName, (long)theme);
        }
        /// <summary>
        /// Maps each transparent theme to its opaque counterpart and returns every other value
        /// unchanged. For example, DarkBackgroundTransparent (3) becomes DarkBackground (1), while
        /// HighContrastDark (5) is returned as it is.
        /// </summary>
        public static ThemeOption GetNonTransparentTheme( ThemeOption theme )
        {
            ThemeOption nonTransparentTheme = theme;
            if (theme == ThemeOption.LightBackgroundTransparent)
            {
                nonTransparentTheme = ThemeOption.LightBackground;
            }
            else if (theme == ThemeOption.DarkBackgroundTransparent)
            {
                nonTransparentTheme = ThemeOption.DarkBackground;
            }
            return (nonTransparentTheme);
        }

        #endregion

        // ************************************************************
        // Maintenance methods
        // ************************************************************

        #region Maintenance methods

        public void ResetPrompts()
        {
            // Matching keys are gathered first and cleared in a second loop. If
            // ClearUserPreference removes entries from PrefValues, doing so inside the first loop
            // would change the dictionary while its Keys are being enumerated, which Dictionary
            // rejects with an exception.
            List<String> keysToRemove = new List<string>();
            foreach (string k in PrefValues.Keys)
            {
                // Any key beginning with "DoNotPromptAgain_" is cleared, whatever follows the
                // prefix. Keys without the prefix are left alone.
                if (k.StartsWith("DoNotPromptAgain_")) {
                    keysToRemove.Add(k);
                }
            }
            if (keysToRemove.Count > 0)
            {
                foreach (string k in keysToRemove)
                {
                    ClearUserPreference( k );
                }
            }
        }

        #endregion

        // ************************************************************
        // Event handlers
        // ************************************************************

        #region Event handlers

        protected void OnDisplayStyleChanged(DisplayStyleOption previous, DisplayStyleOption option )
        {
            // Logs both styles before anything is changed.
            Log.d(TAG, "OnDisplayStyleChanged(" + option.ToString() + ") (previous=" + previous.ToString() + ")");
            // The snapshot is taken before the switch below overwrites ScrollbarStyle and
            // UseBorders. For example, leaving UserDefined with Modern scrollbars and Rounded
            // borders stores an object with ScrollbarStyle 1 and UseBorders 3.
            if (previous == DisplayStyleOption.UserDefined)
            {
                JObject json = new JObject();
                json["ScrollbarStyle"] = (int)this.ScrollbarStyle;
                json["UseBorders"] = (int)this.UseBorders;
                // Assigning through the property stores the JSON with SetUserPref, replacing any
                // earlier snapshot.
                this.DisplayStyleUserDefined = json.ToString();
            }
            // The presets write through the ScrollbarStyle and UseBorders properties and also set
            // the icon style in App.Prefs.App, so one DisplayStyle assignment changes settings in
            // two preference groups.
            switch (option)
            {
                case DisplayStyleOption.Old:
                    // Old leaves BackgroundPictureEnabled as it was, while New and Modern both
                    // turn it off.
                    this.ScrollbarStyle = ScrollbarStyleOption.Original;
                    this.UseBorders = UseBordersOption.Borders;
                    App.Prefs.App.IconStyle = AppPrefs.IconStyleOption.Old;
                    break;
                case DisplayStyleOption.New:
                    // New and Modern set the same scrollbar and icon style; they differ only in
                    // borders, NoBordersOrPadding versus Rounded.
                    this.ScrollbarStyle = ScrollbarStyleOption.Modern;
                    this.UseBorders = UseBordersOption.NoBordersOrPadding;
                    App.Prefs.App.IconStyle = AppPrefs.IconStyleOption.v2023;
                    App.Prefs.App.BackgroundPictureEnabled = false;
                    break;
                case DisplayStyleOption.Modern:
                    this.ScrollbarStyle = ScrollbarStyleOption.Modern;
                    this.UseBorders = UseBordersOption.Rounded;
                    App.Prefs.App.IconStyle = AppPrefs.IconStyleOption.v2023;
                    App.Prefs.App.BackgroundPictureEnabled = false;
                    break;
                case DisplayStyleOption.UserDefined:
                    // With no snapshot stored, choosing UserDefined leaves the scrollbar and
                    // border settings as the previous style left them.
                    if (!String.IsNullOrWhiteSpace(this.DisplayStyleUserDefined))
                    {
                        try
                        {
                            // Invalid JSON, a missing entry or a non-integer entry throws and is
                            // caught below. Because ScrollbarStyle is assigned before UseBorders
                            // is read, a snapshot lacking only UseBorders still applies its
                            // scrollbar value.
                            JObject userDefinedJson = JObject.Parse(this.DisplayStyleUserDefined);
                            this.ScrollbarStyle = (ScrollbarStyleOption)userDefinedJson["ScrollbarStyle"].ToObject<int>();
                            this.UseBorders = (UseBordersOption)userDefinedJson["UseBorders"].ToObject<int>();
                        }
                        catch (Exception ex)
                        {
                            // The error is logged and not rethrown, so the DisplayStyle assignment
                            // still completes with the new style stored.
                            Log.e(TAG, "OnDisplayStyleChanged() failed parsing user defined JSON", ex);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The Theme setter calls this after the new value is stored. The body is empty, so setting
        /// Theme has no effect beyond storing it.
        /// </summary>
        private void OnThemeChanged(ThemeOption theme)
        {
        }

        #endregion

        // ************************************************************
        // Public methods
        // ************************************************************

        #region Public methods

        public static bool IsThemeLight( ThemeOption theme )
        {
            // Starts as false, so any value not listed below is reported as not light.
            bool bIsLight = false;
            switch (theme)
            {
                case ThemeOption.LightBackground:
                case ThemeOption.LightBackgroundTransparent:
                case ThemeOption.HighContrastLight:
                    bIsLight = true;
                    break;
                case ThemeOption.DarkBackground:
                case ThemeOption.DarkBackgroundTransparent:
                case ThemeOption.HighContrastDark:
                    bIsLight = false;
                    break;
                // Reached only by a ThemeOption value with no named member, such as a stored 7.
                // The value is logged and the method returns false, so IsThemeDark returns true
                // for it.
                default:
                    Log.e( TAG, "IsThemeLight(" + theme.ToString() + ") unexpected theme");
                    break;
            }
            return (bIsLight);
        }

        public static bool IsThemeDark( ThemeOption theme )
        {
            // Defined as the negation of IsThemeLight, so the two always disagree and an
            // unexpected value counts as dark.
            return (!IsThemeLight( theme ));
        }

        #endregion

    }
}
