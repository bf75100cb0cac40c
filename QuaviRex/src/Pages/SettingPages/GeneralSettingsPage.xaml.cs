/*
 * Code-behind for the general settings page. It makes itself its own DataContext and builds each
 * option list lazily for the XAML controls: languages, countries, fonts, sizes, zoom modes, search
 * modes, time zone settings, date stamp locations and CRM styles. While loaded, it listens to the
 * shared Prefs.General object and reacts to changes by re-zooming, reloading the language,
 * prompting for a home time zone or notifying the Outlook add-in. Font selection starts from a
 * short list that switches to every installed font when the trailing sentinel entry is picked. The
 * Outlook add-in toggle keeps the preference and OutlookMessageHelper in step, and it may offer a
 * trial or move the database.
 */
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static QuaviRex.Dialogs.DialogPrompt;

namespace QuaviRex.Pages.SettingPages
{
    public partial class GeneralSettingsPage : BaseSettingsPage
    {
        /// <summary>
        /// Tag passed to Log.d by the handlers in this page.
        /// </summary>
        private const string TAG = "GeneralSettingsPage";

        /// <summary>
        /// The same instance is returned from SelfUri, so the base page and any navigation code
        /// compare against one URI value.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/GeneralSettingsPage.xaml", UriKind.Relative);
        protected override Uri SelfUri
        {
            get
            {
                return NAVIGATE_URI;
            }
        }

        /// <summary>
        /// Null means the page supplies no top bar control of its own.
        /// </summary>
        protected override Controls.TopBarControl TopBarControl
        {
            get { return null; }
        }

        /// <summary>
        /// Resolved on every read, so the name follows the current language.
        /// </summary>
        protected override String PageDisplayName
        {
            get
            {
                return App.GetString("SettingsGeneral");
            }
        }

        public GeneralSettingsPage()
        {
            this.InitializeComponent();

            // Bindings in the XAML resolve against this page, so the option lists and properties
            // below are their sources.
            this.DataContext = this;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Two channels are used: named preference change events drive display size, time zone
            // and add-in reactions, while PropertyChanged is only checked for Language.
            this.Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;
            this.Prefs.General.PropertyChanged += General_PropertyChanged;
        }

        /// <summary>
        /// Handlers are removed here to match OnLoaded, so each visit's page stops hearing the
        /// preference changes once it is left.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            this.Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;
            this.Prefs.General.PropertyChanged -= General_PropertyChanged;
        }

        /// <summary>
        /// Filled on first read and kept for the page's lifetime, so labels keep the language that
        /// was active when the combo first bound.
        /// </summary>
        private List<Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>> _LanguageOptions = null;
        public List<Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>> LanguageOptions
        {
            get
            {
                if (_LanguageOptions == null)
                {
                    _LanguageOptions = GetAllLanguageOptions();
                }
                return _LanguageOptions;
            }
        }

        /// <summary>
        /// Builds a fresh list on each call in a fixed order with no sorting, pairing a localized
        /// label with each of the 16 LanguageOption values.
        /// </summary>
        public static List<Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>> GetAllLanguageOptions()
        {
            return new List<Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>>
            {
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageEnglishUS"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.EnglishUS),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageCzech"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Czech),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageGerman"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.German),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageEnglishUK"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.EnglishUK),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageSpanish"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Spanish),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageFrench"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.French),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageItalian"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Italian),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageJapanese"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Japanese),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageKorean"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Korean),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageDutch"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Dutch),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguagePortuguese"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Portuguese),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageChineseSimplified"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.ChineseSimplified),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageChineseTraditional"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.ChineseTraditional),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageSlovenian"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Slovenian),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageSwedish"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Swedish),
                new Options.BaseOption<QuaviRex.Prefs.GeneralPrefs.LanguageOption>(App.GetString("LanguageSlovak"), QuaviRex.Prefs.GeneralPrefs.LanguageOption.Slovak),
            };
        }

        /// <summary>
        /// Built once per page from the .NET specific cultures, keeping one entry per country and
        /// sorting the entries by display name.
        /// </summary>
        private List<Options.BaseOption<String>> _CountryOptions = null;
        public List<Options.BaseOption<String>> CountryOptions
        {
            get
            {
                if (_CountryOptions == null)
                {
                    // Records LCIDs already used, so a second culture with the same LCID is
                    // skipped.
                    Dictionary<Int32, Boolean> dictLCID = new Dictionary<Int32, Boolean>();
                    // Records culture names, country codes and region display names already used,
                    // so for example a later "es-US" is skipped once "en-US" has recorded "US".
                    Dictionary<String, Boolean> dictStrings = new Dictionary<String, Boolean>();
                    _CountryOptions = new List<Options.BaseOption<String>>();

                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                    {
                        // The code is the text after the last hyphen of the culture name, e.g.
                        // "en-US" gives "US"; a name with no hyphen leaves it null.
                        String strCountryCode = null;
                        if (!String.IsNullOrWhiteSpace(culture.Name))
                        {
                            Int32 nIndex = culture.Name.LastIndexOf("-");
                            if (nIndex >= 0)
                            {
                                strCountryCode = culture.Name.Substring(nIndex + 1);
                            }
                        }

                        // Cultures with LCID 127 are never listed.
                        if (culture.LCID == 127)
                        {
                            continue;
                        }

                        // Cultures with LCID 4096 bypass the LCID duplicate check and later get no
                        // RegionInfo, so they are deduplicated only by their strings.
                        if (culture.LCID != 4096)
                        {
                            if (dictLCID.ContainsKey(culture.LCID))
                            {
                                continue;
                            }
                        }

                        // A null or blank code skips this check, so such cultures rely on the LCID
                        // and name checks alone.
                        if (!String.IsNullOrWhiteSpace(strCountryCode))
                        {
                            if (dictStrings.ContainsKey(strCountryCode))
                            {
                                continue;
                            }
                        }

                        // Anything that throws while building the entry, including the RegionInfo
                        // lookup, drops just this culture and the loop continues.
                        try
                        {
                            RegionInfo ri = null;
                            if (culture.LCID != 4096)
                            {
                                ri = new RegionInfo(culture.LCID);
                            }

                            // The entry is added if at least one of its name, region code or
                            // region display name is new.
                            bool bAdd = false;
                            if (!dictStrings.ContainsKey(culture.Name))
                            {
                                bAdd = true;
                            }
                            if ((ri != null) && !dictStrings.ContainsKey(ri.TwoLetterISORegionName))
                            {
                                bAdd = true;
                            }
                            if ((ri != null) && !dictStrings.ContainsKey(ri.DisplayName))
                            {
                                bAdd = true;
                            }

                            if (bAdd)
                            {
                                // With a RegionInfo, the label is the region's display name and
                                // the value is its two-letter code.
                                if (ri != null)
                                {
                                    _CountryOptions.Add(new Options.BaseOption<String>(ri.DisplayName, ri.TwoLetterISORegionName));
                                }
                                else
                                {
                                    // Without a RegionInfo, the country is cut from the culture
                                    // display name, e.g. "English (United States)" becomes "United
                                    // States)" and then "United States".
                                    String strCountry = culture.DisplayName;
                                    Int32 nIndex = strCountry.IndexOf("(");
                                    if (nIndex >= 0)
                                    {
                                        strCountry = strCountry.Substring(nIndex + 1);
                                    }

                                    if (strCountry.EndsWith(")"))
                                    {
                                        strCountry = strCountry.Substring(0, strCountry.Length - 1);
                                    }

                                    _CountryOptions.Add(new Options.BaseOption<String>(strCountry, strCountryCode));
                                }
                                // Every key of the added entry is recorded, so later cultures for
                                // the same country fail the checks above.
                                dictLCID[culture.LCID] = true;
                                dictStrings[culture.Name] = true;
                                dictStrings[strCountryCode] = true;
                                if (ri != null)
                                {
                                    dictStrings[ri.TwoLetterISORegionName] = true;
                                    dictStrings[ri.DisplayName] = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // The sort ignores case, so "bahamas" and "Bahamas" would order as equal.
                    _CountryOptions.Sort((item1, item2) => { return String.Compare(item1.Name, item2.Name, true); });
                }

                return _CountryOptions;
            }
        }

        /// <summary>
        /// Resolved lazily from the saved Font and FontNameOther preferences, and reset to null
        /// when the full font list is loaded so it is resolved again.
        /// </summary>
        private Converters.FontOptionInfo _FontSelected = null;
        public Converters.FontOptionInfo FontSelected
        {
            get
            {
                // A built-in font matches on Value alone; an Other font must also match
                // FontNameOther, and an ordinal string comparison is used.
                if (_FontSelected == null)
                {
                    foreach (Converters.FontOptionInfo data in this.FontOptions)
                    {
                        if (data.Value == this.Prefs.General.Font)
                        {
                            if (data.Value != GeneralPrefs.FontOption.Other ||
                                String.Equals(data.FontNameOther, this.Prefs.General.FontNameOther))
                            {
                                _FontSelected = data;
                                break;
                            }
                        }
                    }

                    // if still not found, search all other fonts installed ...
                    if (_FontSelected == null)
                    {
                        // The saved font was not in the short list, so the list is replaced by
                        // every installed font and the binding is told before the second search.
                        _FontOptions = GetFonts(true);
                        OnPropertyChanged("FontOptions");

                        foreach (Converters.FontOptionInfo data in this.FontOptions)
                        {
                            if (data.Value == this.Prefs.General.Font)
                            {
                                if (data.Value != GeneralPrefs.FontOption.Other ||
                                    String.Equals(data.FontNameOther, this.Prefs.General.FontNameOther))
                                {
                                    _FontSelected = data;
                                    break;
                                }
                            }
                        }
                    }
                }

                return _FontSelected;
            }
            set
            {
                // Setting the same reference does nothing; otherwise bindings are notified first,
                // then the change is applied or expanded in OnFontSelectedChanged.
                if (_FontSelected != value)
                {
                    Converters.FontOptionInfo oldValue = _FontSelected;
                    _FontSelected = value;
                    OnPropertyChanged("FontSelected");

                    OnFontSelectedChanged(oldValue, value);
                }
            }
        }

        /// <summary>
        /// The first read builds the short list; FontSelected or OnFontSelectedChanged may later
        /// swap in the full list.
        /// </summary>
        private List<Converters.FontOptionInfo> _FontOptions = null;
        public List<Converters.FontOptionInfo> FontOptions
        {
            get
            {
                if (_FontOptions == null)
                {
                    _FontOptions = GetFonts(false);
                }

                return _FontOptions;
            }
        }

        /// <summary>
        /// With bAll false, the list holds one entry per FontOption value except Other, sorted,
        /// plus a trailing "more fonts" entry; with bAll true, installed families not already
        /// listed are added as Other and there is no trailing entry.
        /// </summary>
        private List<Converters.FontOptionInfo> GetFonts(bool bAll)
        {
            List<Converters.FontOptionInfo> oData = new List<Converters.FontOptionInfo>();
            Dictionary<String, bool> dictFonts = new Dictionary<string, bool>();

            FontFamily oFamily = null;
            // The family source name is both the label and FontNameOther, and dictFonts keeps
            // system fonts from repeating a built-in family.
            foreach (GeneralPrefs.FontOption eValue in Enum.GetValues(typeof(GeneralPrefs.FontOption)))
            {
                if (eValue != GeneralPrefs.FontOption.Other)
                {
                    oFamily = App.CurrentApp.GetFont(eValue);
                    oData.Add(new Converters.FontOptionInfo(oFamily.Source, eValue, oFamily.Source));
                    dictFonts[oFamily.Source] = true;
                }
            }

            if (bAll)
            {
                foreach (FontFamily oFont in Fonts.SystemFontFamilies)
                {
                    if (!dictFonts.ContainsKey(oFont.Source))
                    {
                        oData.Add(new Converters.FontOptionInfo(oFont.Source, GeneralPrefs.FontOption.Other, oFont.Source));
                        dictFonts[oFont.Source] = true;
                    }
                }
            }

            // CompareTo uses the current culture's ordering.
            oData.Sort((item1, item2) => { return item1.Name.CompareTo(item2.Name); });

            // Appended after sorting so the "more fonts" entry always stays last; its empty
            // FontNameOther and Other value mark it as the trigger for loading every font.
            if (!bAll)
            {
                oData.Add(new Converters.FontOptionInfo(App.GetString("MoreFonts"), GeneralPrefs.FontOption.Other, ""));
            }

            return oData;
        }

        /// <summary>
        /// The labels are fixed percentages, e.g. Large shows as "125%"; formatting uses the
        /// current culture.
        /// </summary>
        private List<Options.BaseOption<GeneralPrefs.DisplaySizeOption>> _FontSizeOptions = null;
        public List<Options.BaseOption<GeneralPrefs.DisplaySizeOption>> FontSizeOptions
        {
            get
            {
                if (_FontSizeOptions == null)
                {
                    _FontSizeOptions = new List<Options.BaseOption<GeneralPrefs.DisplaySizeOption>>();
                    _FontSizeOptions.Add(new Options.BaseOption<GeneralPrefs.DisplaySizeOption>(String.Format("{0}%", 125), GeneralPrefs.DisplaySizeOption.Large));
                    _FontSizeOptions.Add(new Options.BaseOption<GeneralPrefs.DisplaySizeOption>(String.Format("{0}%", 100), GeneralPrefs.DisplaySizeOption.Medium));
                    _FontSizeOptions.Add(new Options.BaseOption<GeneralPrefs.DisplaySizeOption>(String.Format("{0}%", 75), GeneralPrefs.DisplaySizeOption.Small));
                }

                return _FontSizeOptions;
            }
        }

        /// <summary>
        /// Offers the two zoom modes of the app-level preferences with localized labels.
        /// </summary>
        private List<Options.BaseOption<AppPrefs.ZoomModeOption>> _ZoomModeOptions = null;
        public List<Options.BaseOption<AppPrefs.ZoomModeOption>> ZoomModeOptions
        {
            get
            {
                if (_ZoomModeOptions == null)
                {
                    _ZoomModeOptions = new List<Options.BaseOption<AppPrefs.ZoomModeOption>>();
                    _ZoomModeOptions.Add(new Options.BaseOption<AppPrefs.ZoomModeOption>(App.GetString("FontSize"), AppPrefs.ZoomModeOption.FontSize));
                    _ZoomModeOptions.Add(new Options.BaseOption<AppPrefs.ZoomModeOption>(App.GetString("Percent"), AppPrefs.ZoomModeOption.Percent));
                }

                return _ZoomModeOptions;
            }
        }

        /// <summary>
        /// Offers the Filtered and JumpTo search result modes.
        /// </summary>
        private List<Options.BaseOption<GeneralPrefs.SearchResultsOption>> _SearchResultOptions = null;
        public List<Options.BaseOption<GeneralPrefs.SearchResultsOption>> SearchResultOptions
        {
            get
            {
                if (_SearchResultOptions == null)
                {
                    _SearchResultOptions = new List<Options.BaseOption<GeneralPrefs.SearchResultsOption>>();
                    _SearchResultOptions.Add(new Options.BaseOption<GeneralPrefs.SearchResultsOption>(App.GetString("Filtered"), GeneralPrefs.SearchResultsOption.Filtered));
                    _SearchResultOptions.Add(new Options.BaseOption<GeneralPrefs.SearchResultsOption>(App.GetString("JumpTo"), GeneralPrefs.SearchResultsOption.JumpTo));
                }

                return _SearchResultOptions;
            }
        }

        private List<Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>> _TimeZoneShiftOptions = null;
        public List<Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>> TimeZoneShiftOptions
        {
            get
            {
                if (_TimeZoneShiftOptions == null)
                {
                    _TimeZoneShiftOptions = new List<Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>>();
                    _TimeZoneShiftOptions.Add(new Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>(App.GetString("NotDecided"), GeneralPrefs.UsePhoneLocalTimeOption.Undecided, App.GetString("TimezoneNotDecidedDescription")));
                    _TimeZoneShiftOptions.Add(new Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>(App.GetString("No"), GeneralPrefs.UsePhoneLocalTimeOption.Yes, App.GetString("TimezoneNoDescription")));
                    _TimeZoneShiftOptions.Add(new Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>(App.GetString("NoHomeTimezone"), GeneralPrefs.UsePhoneLocalTimeOption.YesHomeTimezone, App.GetString("TimezoneNoHomeTimezoneDescription")));
                    _TimeZoneShiftOptions.Add(new Options.BaseOption<GeneralPrefs.UsePhoneLocalTimeOption>(App.GetString("Yes"), GeneralPrefs.UsePhoneLocalTimeOption.No, App.GetString("TimezoneYesDescription")));
                }

                return _TimeZoneShiftOptions;
            }
        }

        /// <summary>
        /// Lists system time zones under their Windows display names, valued by the ID that
        /// TimeZoneHelper converts them to.
        /// </summary>
        private List<Options.BaseOption<String>> _TimeZoneOptions = null;
        public List<Options.BaseOption<String>> TimeZoneOptions
        {
            get
            {
                if (_TimeZoneOptions == null)
                {
                    string strConnector = null;
                    _TimeZoneOptions = new List<Options.BaseOption<string>>();
                    foreach (System.TimeZoneInfo oZone in System.TimeZoneInfo.GetSystemTimeZones())
                    {
                        // Zones that do not convert to a non-empty ID are left out, so a saved ID
                        // can only match zones in this list.
                        strConnector = Helpers.TimeZoneHelper.WindowsIDToStandardID(oZone.Id);
                        if (!String.IsNullOrEmpty(strConnector))
                        {
                            _TimeZoneOptions.Add(new Options.BaseOption<string>(oZone.DisplayName, strConnector));
                        }
                    }
                }

                return _TimeZoneOptions;
            }
        }

        private List<Options.BaseOption<GeneralPrefs.DateTimeStampLocationOption>> _DateTimeStampLocationOptions = null;
        public List<Options.BaseOption<GeneralPrefs.DateTimeStampLocationOption>> DateTimeStampLocationOptions
        {
            get
            {
                if (_DateTimeStampLocationOptions == null)
                {
                    _DateTimeStampLocationOptions = new List<Options.BaseOption<GeneralPrefs.DateTimeStampLocationOption>>();
                    _DateTimeStampLocationOptions.Add(new Options.BaseOption<GeneralPrefs.DateTimeStampLocationOption>(App.GetString("TopOfNote"), GeneralPrefs.DateTimeStampLocationOption.TopOfNote));
                    _DateTimeStampLocationOptions.Add(new Options.BaseOption<GeneralPrefs.DateTimeStampLocationOption>(App.GetString("CursorPosition"), GeneralPrefs.DateTimeStampLocationOption.CursorPosition));
                }

                return _DateTimeStampLocationOptions;
            }
        }

        #region Preferences
        //-*************************************************-
        private void General_OnPreferenceChanged(object source, QuaviRex.Prefs.BasePrefs.PreferenceChangedArgs e)
        {
            // Names are matched ignoring case; names not listed here are ignored.
            if (e.Name.Equals("displaySize_ALL", StringComparison.InvariantCultureIgnoreCase))
            {
                OnDisplaySizeChanged();
            }
            else if (e.Name.Equals("font", StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (e.Name.Equals("usePhoneLocalTime", StringComparison.InvariantCultureIgnoreCase))
            {
                // The old and new values are passed through boxed, so the handler can restore the
                // old one if the prompt is cancelled.
                OnUsePhoneLocalTimeChanged(e.OldValue, e.Value);
            }
            else if (e.Name.Equals("outlookAddinUseDPCAppForPopups", StringComparison.InvariantCultureIgnoreCase))
            {
                NotifyOutlookAddinPreferencesChanged();
            }
        }
        //-*************************************************-
        private void General_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a Language change is acted on here; the app reloads its language resources.
            if (e.PropertyName.Equals("Language", StringComparison.InvariantCultureIgnoreCase))
            {
                App.CurrentApp.LoadLanguage();
            }
        }
        #endregion

        private void ButtonFont_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the settings host's inner view to the font page instead of navigating the
            // whole window.
            this.SettingsPage.SetViewPage(FontSettingsPage.NAVIGATE_URI);
        }

        //-*************************************************-
        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();

            // Rebuilds the frame so the text shown on this page uses the new language.
            RefreshFrame();
        }
        //-*************************************************-
        protected void OnDisplaySizeChanged()
        {
            // The stored zoom scale is cleared before the zoom changes, and the navigation bar
            // cache is dropped after it, so nothing keeps sizes from the old display size (the
            // add-in's settings pane has no MainWindow bar).
            this.Prefs.App.ClearZoomScale();
            // The zoom follows the DisplaySize preference, which has just changed.
            App.CurrentApp.ChangeZoom(this.Prefs.General.DisplaySize);
            NavigationBarControl?.ClearCache();
        }

        //-*************************************************-
        private List<Options.CRMStyleOption> _CRMStyleOptions = null;
        /// <summary>
        /// The first read takes Options.CRMStyleOption.All, and later reads return that same
        /// reference.
        /// </summary>
        public List<Options.CRMStyleOption> CRMStyleOptions
        {
            get
            {
                if (_CRMStyleOptions == null)
                {
                    _CRMStyleOptions = Options.CRMStyleOption.All;
                }
                return _CRMStyleOptions;
            }
        }

        /// <summary>
        /// Shows whether the add-in is actually enabled, as reported by OutlookMessageHelper.
        /// </summary>
        public String OutlookAddinStatusText
        {
            get
            {
                String strText = null;
                if (Helpers.OutlookMessageHelper.OutlookAddinEnabled)
                {
                    strText = App.GetString("OutlookAddinStatusEnabled");
                }
                else
                {
                    strText = App.GetString("OutlookAddinStatusDisabled");
                }

                // When the preference is off, the text is null whatever the helper reports.
                if (!this.OutlookAddinEnabled)
                {
                    strText = null;
                }

                return strText;
            }
        }


        /// <summary>
        /// Reads straight from the preference, so it has no backing field of its own.
        /// </summary>
        public bool OutlookAddinEnabled
        {
            get
            {
                return this.Prefs.General.OutlookAddinEnabled;
            }
            set
            {
                if (this.OutlookAddinEnabled != value)
                {
                    // The preference and the helper are both written before the change handler
                    // runs, so the handler sees the new state.
                    this.Prefs.General.OutlookAddinEnabled = value;
                    Helpers.OutlookMessageHelper.OutlookAddinEnabled = value;
                    // This may prompt and turn the setting back off by calling this setter again,
                    // so the checks below read the property again instead of using value.
                    OnOutlookAddinEnabledChanged();
                    OnPropertyChanged("OutlookAddinEnabled");
                    // The status text depends on this property, so its binding is refreshed too.
                    OnPropertyChanged("OutlookAddinStatusText");

                    // Only runs when the add-in stayed enabled, e.g. not after the trial offer was
                    // declined.
                    if (this.OutlookAddinEnabled == true && Helpers.OutlookMessageHelper.IsWindowsStoreOutlook)
                    {
                        if (!App.IsLibrary)
                        {
                            // The path check is a case-insensitive substring test, so any
                            // AppDataPath containing the local application data folder counts.
                            if (App.AppDataPath.IndexOf(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                // If user selects this option, they want to turn on the outlook addin, but they are using Window Store Outlook, so we can't
                                // save the db in the path Window Store Outlook has access to.  Move db to accessible path.
                                Log.d(TAG, "Enabling addin, but Windows Store version of Outlook, and db is in path Windows Store cannot access, moving db");
                                // Moves the database to the product's default data path.
                                App.OpenOrCreateDatabase(Product.AppDataPathDefault, App.DatabaseOperation.Move, true);
                            }
                        }
                    }
                }
            }
        }





        /// <summary>
        /// Runs after the enabled state is written, and it ends by setting the helper to the final
        /// state, which may differ from the one first requested.
        /// </summary>
        private void OnOutlookAddinEnabledChanged()
        {
            if (this.OutlookAddinEnabled == true)
            {
                // Products without add-in support may enable it only by taking the trial offered
                // here.
                if (!Helpers.OutlookMessageHelper.IsOutlookAddinSupportedInProduct)
                {
                    // This version does not support the Outlook addin, offer a trial
                    if (QuaviRex.Dialogs.DialogPrompt.Show(App.GetString("OutlookAddinTrialMessage") + "\n\n" +
                        App.GetString("OutlookAddinTrialQuestion"), Dialogs.DialogPrompt.PromptType.YesNo) == PromptResult.Yes)
                    {
                        // The trial ends seven days from the local time of acceptance.
                        this.Prefs.General.OutlookAddinTrialEnd = DateTime.Now.AddDays(7);
                    }
                    else
                    {
                        // Declining runs the setter again, which turns the preference and helper
                        // off; that nested call also runs this method with the value false.
                        this.OutlookAddinEnabled = false;
                    }
                }
            }

            // Keeps the helper in step with the preference after any reversal above.
            QuaviRex.Helpers.OutlookMessageHelper.OutlookAddinEnabled = this.OutlookAddinEnabled;
        }

        private void ButtonKeyboardShortcuts_Click(object sender, RoutedEventArgs e)
        {
            // Shows the help dialog, owned by the page's parent window.
            QuaviRex.Dialogs.DialogHtml.ShowHelp(this.ParentWindow);
        }

        private void OnFontSelectedChanged(Converters.FontOptionInfo oldValue, Converters.FontOptionInfo newValue)
        {
            // Only the short list can be this small: with N FontOption values it holds N-1
            // built-in fonts plus the sentinel, so the count is N, e.g. 4 for 4 values, while the
            // full list adds installed families.
            if (newValue.Value == GeneralPrefs.FontOption.Other && this.FontOptions.Count <= Enum.GetValues(typeof(GeneralPrefs.FontOption)).Length)
            {
                // load all fonts
                _FontOptions = GetFonts(true);
                // Clears the selection so the getter resolves it again from the saved preferences,
                // which picking the sentinel did not change.
                _FontSelected = null;
                OnPropertyChanged("FontOptions");

                // drop down box
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // Queued on the dispatcher so the drop-down opens after the current
                        // selection change returns, showing the newly loaded fonts.
                        this.ComboFontOptions.IsDropDownOpen = true;
                    }));
            }
            else
            {
                // Saves both the option and the family name, because for Other fonts only
                // FontNameOther identifies the family.
                this.Prefs.General.Font = newValue.Value;
                this.Prefs.General.FontNameOther = newValue.FontNameOther;
                App.CurrentApp.LoadFont();
                this.RefreshFrame();
                // The page's own font is set directly because it is on screen while the frame
                // refreshes.
                this.FontFamily = App.CurrentApp.GetFont(this.Prefs.General.Font, this.Prefs.General.FontNameOther);
            }
        }


        private void ButtonFCMID_Click(object sender, RoutedEventArgs e)
        {
            // The current FCMID pre-fills the input.
            Dialogs.DialogTextInput.DialogTextInputResult oResult = DialogTextInput.Show(this.ParentWindow, App.GetString("FCMID"), this.Prefs.General.FCMID);
            if (oResult != null && oResult.Result)
            {
                // The text is saved trimmed, and only when the dialog returns a result that is
                // accepted; a null text is stored as null.
                this.Prefs.General.FCMID = oResult.Data != null ? oResult.Data.Trim() : oResult.Data;
            }
        }

        private void ButtonResetPrompts_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation is shown after the reset.
            this.Prefs.General.ResetPrompts();

            DialogPrompt.Show(App.GetString("ResetPromptsComplete"), DialogPrompt.PromptType.OK);
        }

        private void ButtonRestoreDeleted_Click(object sender, RoutedEventArgs e)
        {
            // Read-only users get a message, and the dialog is never opened.
            if (IsUserReadOnly)
            {
                DialogPrompt.Show(App.GetString("InsufficientUserPermission"), PromptType.OK);
                return;
            }

            DialogRestoreDeletes oDialog = new DialogRestoreDeletes();
            if (this.ParentWindow != null)
            {
                oDialog.Owner = this.ParentWindow;
            }

            // The user picker is offered only when a current user ID greater than zero exists.
            if (App.CurrentUserID > 0)
            {
                oDialog.ShowUsers = true;
            }

            oDialog.ShowRecordType = true;
            oDialog.OwnerID = App.CurrentUserID;
            oDialog.ShowDialog();
            if (oDialog.Result)
            {
                // Restores using the record type, date, owner and unassigned choice made in the
                // dialog, then reports the count returned.
                Int32 nResults = App.DB.RestoreDeletedRecords(oDialog.RecordTypeValue, oDialog.DateSelected, oDialog.OwnerID, oDialog.IncludeUnassigned);
                DialogPrompt.Show(App.GetString("RestoredXRecords", nResults.ToString(), null, null), DialogPrompt.PromptType.OK);
            }
        }

        private void OnUsePhoneLocalTimeChanged(Object oldValue, Object newValue)
        {
            Log.d(TAG, "OnUsePhoneLocalTimeChanged()");
            bool bCancelled = false;
            // The boxed value must be a long, because unboxing to any other type throws.
            int nNewValue = (int)((long)newValue);

            // Drops the cached time zone data so later conversions read current system zone
            // settings.
            TimeZoneInfo.ClearCachedData();

            // A new value of 2 requires a home time zone to be chosen before the change takes
            // effect.
            if (nNewValue == 2)
            {
                DialogPrompt.ShowParameters oParam = new DialogPrompt.ShowParameters();
                oParam.Message = App.GetString("SelectHomeTimeZone");
                oParam.ComboOptions = this.TimeZoneOptions;
                oParam.ComboDescription = App.GetString("TimeZone");
                oParam.Prompt = PromptType.OKCancel;
                oParam.ParentWindow = this.ParentWindow;

                String strCurrent = this.Prefs.General.PhoneLocalTimeHomeTimezone;
                String strPhone = TimeZoneHelper.CurrentTimezoneStandardID;
                Options.BaseOption<String> oCheckCurrent = null;
                Options.BaseOption<String> oCheckPhone = null;
                // Stops scanning once both the saved home zone and the phone's current zone are
                // found, matching IDs without regard to case.
                foreach (Options.BaseOption<String> oOption in this.TimeZoneOptions)
                {
                    if (oOption.Value != null && oOption.Value.Equals(strCurrent, StringComparison.InvariantCultureIgnoreCase))
                    {
                        oCheckCurrent = oOption;
                    }
                    if (oOption.Value != null && oOption.Value.Equals(strPhone, StringComparison.InvariantCultureIgnoreCase))
                    {
                        oCheckPhone = oOption;
                    }

                    if (oCheckCurrent != null && oCheckPhone != null)
                    {
                        break;
                    }
                }
                // Preselects the saved home zone, or failing that the phone's zone, or nothing if
                // neither is in the list.
                oParam.ComboOptionSelected = oCheckCurrent != null ? oCheckCurrent : oCheckPhone;

                DialogPrompt.PromptResult eResult = DialogPrompt.Show(oParam);
                if (eResult == PromptResult.OK)
                {
                    // Only a BaseOption<String> selection is saved; otherwise the previous home
                    // zone stays.
                    Options.BaseOption<String> oTimezone = oParam.ComboOptionSelected as Options.BaseOption<String>;
                    if (oTimezone != null)
                    {
                        this.Prefs.General.PhoneLocalTimeHomeTimezone = oTimezone.Value;
                    }
                }
                else if (eResult == PromptResult.Cancel)
                {
                    // Restoring the old value is queued, so the preference is written after this
                    // change notification returns instead of from within it.
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.Prefs.General.UsePhoneLocalTime = (GeneralPrefs.UsePhoneLocalTimeOption)((long)oldValue);
                        }));
                    bCancelled = true;
                }
            }

            // The internal event cache is cleared for every outcome except a cancelled home zone
            // prompt.
            if (!bCancelled)
            {
                // Force clear of internal event cache
                App.DB.ClearInternalEvents();
            }
        }

        private void ButtonClearAutocomplete_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonClearAutocomplete_Click()");

            // Nothing is cleared unless the user answers Yes.
            if (Dialogs.DialogPrompt.Show(App.GetString("ClearAutocompleteVerifyPrompt"), Dialogs.DialogPrompt.PromptType.YesNo) == Dialogs.DialogPrompt.PromptResult.Yes)
            {
                // clear autocompletes
                this.Prefs.Deals.MRUSubject = "";
                // Each record type keeps its own MRUSubject, so all six are reset in turn.
                this.Prefs.Events.MRUSubject = "";
                this.Prefs.Expenses.MRUSubject = "";
                this.Prefs.Histories.MRUSubject = "";
                this.Prefs.Memos.MRUSubject = "";
                this.Prefs.Tasks.MRUSubject = "";
            }
        }

        private void NotifyOutlookAddinPreferencesChanged()
        {
            Log.d(TAG, "NotifyOutlookAddinPreferencesChanged()");
            // Library builds never message the add-in.
            if (!App.IsLibrary)
            {
                // Notify outlook addon that preferences changed
                if (Helpers.OutlookMessageHelper.IsOutlookRunning && App.Prefs.General.OutlookAddinEnabled)
                {
                    // Sent only when Outlook is running and the app-wide preference has the add-in
                    // enabled.
                    App.CurrentApp.SendMessageToOutlookAddin(App.DJOWMessage.PreferencesChanged, null);
                }
            }
        }
    }
}
