using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using QuaviRex.Controls;
using QuaviRex.Options;
using QuaviRex.Prefs;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Font settings, opened from the general settings page: the font family of the program (any
    /// installed family), the display size and the monospace font for notes.
    /// </summary>
    public partial class FontSettingsPage : BaseSettingsPage
    {
        private const string TAG = "FontSettingsPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/FontSettingsPage.xaml", UriKind.Relative);

        protected override Uri SelfUri { get { return NAVIGATE_URI; } }
        protected override TopBarControl TopBarControl { get { return null; } }
        protected override string PageDisplayName { get { return App.GetString("SettingsFont"); } }

        public FontSettingsPage()
        {
            InitializeComponent();
            DataContext = this;
        }

        private List<string> _FontNames = null;
        /// <summary>The installed font families, sorted by name.</summary>
        public List<string> FontNames
        {
            get
            {
                if (_FontNames == null)
                    _FontNames = Fonts.SystemFontFamilies.Select(f => f.Source).Distinct().OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase).ToList();
                return _FontNames;
            }
        }

        /// <summary>
        /// The family in use. Choosing one saves it: a family that one of the named font options
        /// stands for is saved as that option, any other as "Other" with its name.
        /// </summary>
        public string FontSelected
        {
            get { return App.CurrentApp.GetFont(Prefs.General.Font, Prefs.General.FontNameOther).Source; }
            set
            {
                if (string.IsNullOrEmpty(value) || value == FontSelected)
                    return;
                GeneralPrefs.FontOption font = GeneralPrefs.FontOption.Other;
                foreach (GeneralPrefs.FontOption option in Enum.GetValues(typeof(GeneralPrefs.FontOption)))
                {
                    if (option != GeneralPrefs.FontOption.Other && App.CurrentApp.GetFont(option).Source == value)
                    {
                        font = option;
                        break;
                    }
                }
                Prefs.General.Font = font;
                Prefs.General.FontNameOther = font == GeneralPrefs.FontOption.Other ? value : "";
                App.CurrentApp.LoadFont();
                OnPropertyChanged("FontSelected");
            }
        }

        private List<BaseOption<GeneralPrefs.DisplaySizeOption>> _DisplaySizeOptions = null;
        public List<BaseOption<GeneralPrefs.DisplaySizeOption>> DisplaySizeOptions
        {
            get
            {
                if (_DisplaySizeOptions == null)
                {
                    _DisplaySizeOptions = new List<BaseOption<GeneralPrefs.DisplaySizeOption>>()
                    {
                        new BaseOption<GeneralPrefs.DisplaySizeOption>(App.GetString("Small"), GeneralPrefs.DisplaySizeOption.Small),
                        new BaseOption<GeneralPrefs.DisplaySizeOption>(App.GetString("Medium"), GeneralPrefs.DisplaySizeOption.Medium),
                        new BaseOption<GeneralPrefs.DisplaySizeOption>(App.GetString("Large"), GeneralPrefs.DisplaySizeOption.Large),
                    };
                }
                return _DisplaySizeOptions;
            }
        }

        public BaseOption<GeneralPrefs.DisplaySizeOption> DisplaySizeSelected
        {
            get { return BaseOption<GeneralPrefs.DisplaySizeOption>.FindByValue(DisplaySizeOptions, Prefs.General.DisplaySize) ?? DisplaySizeOptions[1]; }
            set
            {
                if (value == null || value.Value == Prefs.General.DisplaySize)
                    return;
                Prefs.General.DisplaySize = value.Value;
                App.CurrentApp.ChangeZoom(value.Value);
                OnPropertyChanged("DisplaySizeSelected");
            }
        }

        public bool MonospaceFontForNotes
        {
            get { return Prefs.General.MonospaceFontForNotes; }
            set
            {
                Prefs.General.MonospaceFontForNotes = value;
                OnPropertyChanged("MonospaceFontForNotes");
            }
        }
    }
}
