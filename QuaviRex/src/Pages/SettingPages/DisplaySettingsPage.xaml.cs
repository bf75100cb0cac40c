/*
 * Code-behind for the display settings page, which is its own DataContext, so its XAML binds to
 * the properties declared here. It exposes lazily built lists of label/value option pairs for the
 * display preferences, along with the current background picture and the rotation that picture
 * needs. Preference handlers are attached in OnLoaded and detached in OnUnloaded. While they are
 * attached, a BackgroundCurrentFile change refreshes the picture, and a theme, side menu color or
 * display style change reloads the theme. Choosing a new picture copies it into the background
 * picture folder unless its path already lies there, then records the choice and the change time.
 */
using QuaviRex.Controls;
using QuaviRex.Helpers;
using QuaviRex.Options;
using QuaviRex.Prefs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace QuaviRex.Pages.SettingPages
{
    /// <summary>
    /// Interaction logic for DisplaySettingsPage.xaml
    /// </summary>
    public partial class DisplaySettingsPage : BaseSettingsPage
    {
        private const string TAG = "DisplaySettingsPage";

        #region Variables

        /// <summary>
        /// Relative URI of this page's XAML; SelfUri returns it.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/DisplaySettingsPage.xaml", UriKind.Relative);

        /// <summary>
        /// The list fields are backing caches for the option list properties below; each stays null
        /// until its property is first read and is then reused for the life of the page.
        /// </summary>
        List<BaseOption<GeneralPrefs.ThemeOption>> _ColorSchemeOptions;
        List<BaseOption<GeneralPrefs.SideMenuColorOption>> _SideMenuColorOptions;
        List<BaseOption<GeneralPrefs.UseBordersOption>> _UseBordersOptions;
        List<BaseOption<AppPrefs.BackgroundClearOldOption>> _BackgroundClearOldOptions;
        List<BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>> _BackgroundAutomaticallyChangeOptions;
        /// <summary>
        /// Backing value for BackgroundImageUri; assigning this field directly skips the change
        /// notification that the property setter raises.
        /// </summary>
        public Uri _BackgroundImageUri;
        List<BaseOption<GeneralPrefs.ScrollbarStyleOption>> _ScrollbarStyleOptions;
        List<BaseOption<GeneralPrefs.DisplayStyleOption>> _DisplayStyleOptions;
        List<BaseOption<AppPrefs.IconStyleOption>> _IconStyleOptions;
        List<BaseOption<GeneralPrefs.SettingDisplayStyleOption>> _SettingDisplayStyleOptions;
        List<BaseOption<GeneralPrefs.OptionAlignmentOption>> _OptionAlignmentOptions;
        /// <summary>
        /// Rotation for the background image, or null when the picture needs none; it is set only
        /// through BackgroundImageTransform so that bindings are notified.
        /// </summary>
        Transform _BackgroundImageTransform;

        #endregion

        #region Properties

        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        protected override TopBarControl TopBarControl
        {
            get { return null; }
        }

        protected override string PageDisplayName
        {
            // The title is looked up in the localized strings under the key SettingsDisplay.
            get { return App.GetString("SettingsDisplay"); }
        }

        public List<BaseOption<GeneralPrefs.ThemeOption>> ColorSchemeOptions
        {
            get
            {
                // The list is built on the first read and cached. The six entries go in a fixed
                // order, three light variants before three dark ones, and bindings see the entries
                // in this order.
                if (_ColorSchemeOptions == null)
                {
                    _ColorSchemeOptions = new List<BaseOption<GeneralPrefs.ThemeOption>>();

                    _ColorSchemeOptions.Add(new BaseOption<GeneralPrefs.ThemeOption>(
                        App.GetString("LightBackgroundOpaque"),
                        GeneralPrefs.ThemeOption.LightBackground
                        ));

                    _ColorSchemeOptions.Add(new BaseOption<GeneralPrefs.ThemeOption>(
                        App.GetString("LightBackgroundTransparent"),
                        GeneralPrefs.ThemeOption.LightBackgroundTransparent
                        ));

                    _ColorSchemeOptions.Add(new BaseOption<GeneralPrefs.ThemeOption>(
                        App.GetString("HighContrastLight"),
                        GeneralPrefs.ThemeOption.HighContrastLight
                        ));

                    _ColorSchemeOptions.Add(new BaseOption<GeneralPrefs.ThemeOption>(
                        App.GetString("DarkBackgroundOpaque"),
                        GeneralPrefs.ThemeOption.DarkBackground
                        ));

                    _ColorSchemeOptions.Add(new BaseOption<GeneralPrefs.ThemeOption>(
                        App.GetString("DarkBackgroundTransparent"),
                        GeneralPrefs.ThemeOption.DarkBackgroundTransparent
                        ));

                    _ColorSchemeOptions.Add(new BaseOption<GeneralPrefs.ThemeOption>(
                        App.GetString("HighContrastDark"),
                        GeneralPrefs.ThemeOption.HighContrastDark
                        ));
                }

                return _ColorSchemeOptions;
            }
        }

        public List<BaseOption<GeneralPrefs.SideMenuColorOption>> SideMenuColorOptions
        {
            get
            {
                // Three entries with Automatic first, built once and cached like the other lists.
                if (_SideMenuColorOptions == null)
                {
                    _SideMenuColorOptions = new List<BaseOption<GeneralPrefs.SideMenuColorOption>>();

                    _SideMenuColorOptions.Add(new BaseOption<GeneralPrefs.SideMenuColorOption>(
                        App.GetString("SideMenuAutomatic"),
                        GeneralPrefs.SideMenuColorOption.Automatic
                        ));

                    _SideMenuColorOptions.Add(new BaseOption<GeneralPrefs.SideMenuColorOption>(
                        App.GetString("SideMenuLightBackground"),
                        GeneralPrefs.SideMenuColorOption.LightBackground
                        ));

                    _SideMenuColorOptions.Add(new BaseOption<GeneralPrefs.SideMenuColorOption>(
                        App.GetString("SideMenuDarkBackground"),
                        GeneralPrefs.SideMenuColorOption.DarkBackground
                        ));
                }

                return _SideMenuColorOptions;
            }
        }

        public List<BaseOption<GeneralPrefs.UseBordersOption>> UseBordersOptions
        {
            get
            {
                if (_UseBordersOptions == null)
                {
                    _UseBordersOptions = new List<BaseOption<GeneralPrefs.UseBordersOption>>();

                    _UseBordersOptions.Add(new BaseOption<GeneralPrefs.UseBordersOption>(
                        App.GetString("Borders"),
                        GeneralPrefs.UseBordersOption.Borders
                        ));

                    _UseBordersOptions.Add(new BaseOption<GeneralPrefs.UseBordersOption>(
                        App.GetString("NoBorders"),
                        GeneralPrefs.UseBordersOption.NoBorders
                        ));

                    _UseBordersOptions.Add(new BaseOption<GeneralPrefs.UseBordersOption>(
                        App.GetString("NoBordersOrPadding"),
                        GeneralPrefs.UseBordersOption.NoBordersOrPadding
                        ));

                    // Rounded is offered only when App.IsModernStyleSupported is true at the first
                    // read. The list is cached, so the check is not repeated and the list holds
                    // three or four entries for the rest of the page's life.
                    if (App.IsModernStyleSupported)
                    {
                        _UseBordersOptions.Add(new BaseOption<GeneralPrefs.UseBordersOption>(
                            App.GetString("RoundedBorders"),
                            GeneralPrefs.UseBordersOption.Rounded
                            ));
                    }
                }

                return _UseBordersOptions;
            }
        }

        public List<BaseOption<AppPrefs.BackgroundClearOldOption>> BackgroundClearOldOptions
        {
            get
            {
                // Five retention choices, from DoNotClear up to Keep40, built once and cached.
                if (_BackgroundClearOldOptions == null)
                {
                    _BackgroundClearOldOptions = new List<BaseOption<AppPrefs.BackgroundClearOldOption>>();

                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(
                        App.GetString("DoNotClear"),
                        AppPrefs.BackgroundClearOldOption.DoNotClear
                        ));

                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(
                        App.GetString("Keep5"),
                        AppPrefs.BackgroundClearOldOption.Keep5
                        ));

                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(
                        App.GetString("Keep10"),
                        AppPrefs.BackgroundClearOldOption.Keep10
                        ));

                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(
                        App.GetString("Keep20"),
                        AppPrefs.BackgroundClearOldOption.Keep20
                        ));

                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(
                        App.GetString("Keep40"),
                        AppPrefs.BackgroundClearOldOption.Keep40
                        ));
                }

                return _BackgroundClearOldOptions;
            }
        }

        public List<BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>> BackgroundAutomaticallyChangeOptions
        {
            get
            {
                // Three choices, Never, EveryDay and EveryWeek, in that order.
                if (_BackgroundAutomaticallyChangeOptions == null)
                {
                    _BackgroundAutomaticallyChangeOptions = new List<BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>>();

                    _BackgroundAutomaticallyChangeOptions.Add(new BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>(
                        App.GetString("Never"),
                        AppPrefs.BackgroundAutomaticallyChangeOption.Never
                        ));

                    _BackgroundAutomaticallyChangeOptions.Add(new BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>(
                        App.GetString("EveryDay"),
                        AppPrefs.BackgroundAutomaticallyChangeOption.EveryDay
                        ));

                    _BackgroundAutomaticallyChangeOptions.Add(new BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>(
                        App.GetString("EveryWeek"),
                        AppPrefs.BackgroundAutomaticallyChangeOption.EveryWeek
                        ));
                }

                return _BackgroundAutomaticallyChangeOptions;
            }
        }

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the same Uri is
        /// assigned again.
        /// </summary>
        public Uri BackgroundImageUri
        {
            get
            {
                return _BackgroundImageUri;
            }

            set
            {
                _BackgroundImageUri = value;
                OnPropertyChanged("BackgroundImageUri");
            }
        }

        public List<BaseOption<GeneralPrefs.ScrollbarStyleOption>> ScrollbarStyleOptions
        {
            get
            {
                // Two entries, Original then Modern.
                if (_ScrollbarStyleOptions == null)
                {
                    _ScrollbarStyleOptions = new List<BaseOption<GeneralPrefs.ScrollbarStyleOption>>();

                    _ScrollbarStyleOptions.Add(new BaseOption<GeneralPrefs.ScrollbarStyleOption>(
                        App.GetString("ScrollbarStyleOriginal"),
                        GeneralPrefs.ScrollbarStyleOption.Original
                        ));

                    _ScrollbarStyleOptions.Add(new BaseOption<GeneralPrefs.ScrollbarStyleOption>(
                        App.GetString("ScrollbarStyleModern"),
                        GeneralPrefs.ScrollbarStyleOption.Modern
                        ));
                }

                return _ScrollbarStyleOptions;
            }
        }

        public List<BaseOption<GeneralPrefs.DisplayStyleOption>> DisplayStyleOptions
        {
            get
            {
                if (_DisplayStyleOptions == null)
                {
                    _DisplayStyleOptions = new List<BaseOption<GeneralPrefs.DisplayStyleOption>>();

                    _DisplayStyleOptions.Add(new BaseOption<GeneralPrefs.DisplayStyleOption>(
                        App.GetString("DisplayStyleOld"),
                        GeneralPrefs.DisplayStyleOption.Old
                        ));

                    _DisplayStyleOptions.Add(new BaseOption<GeneralPrefs.DisplayStyleOption>(
                        App.GetString("DisplayStyleNew"),
                        GeneralPrefs.DisplayStyleOption.New
                        ));

                    // Modern sits between New and UserDefined only when modern style is supported.
                    // So UserDefined is at index 3 when modern style is supported and at index 2
                    // otherwise, and code that picks entries by position rather than by value must
                    // allow for both.
                    if (App.IsModernStyleSupported)
                    {
                        _DisplayStyleOptions.Add(new BaseOption<GeneralPrefs.DisplayStyleOption>(
                            App.GetString("DisplayStyleModern"),
                            GeneralPrefs.DisplayStyleOption.Modern
                            ));
                    }

                    _DisplayStyleOptions.Add(new BaseOption<GeneralPrefs.DisplayStyleOption>(
                        App.GetString("DisplayStyleUserDefined"),
                        GeneralPrefs.DisplayStyleOption.UserDefined
                        ));
                }

                return _DisplayStyleOptions;
            }
        }

        public List<BaseOption<AppPrefs.IconStyleOption>> IconStyleOptions
        {
            get
            {
                // Two entries, Old then v2023.
                if (_IconStyleOptions == null)
                {
                    _IconStyleOptions = new List<BaseOption<AppPrefs.IconStyleOption>>();

                    _IconStyleOptions.Add(new BaseOption<AppPrefs.IconStyleOption>(
                        App.GetString("IconStyleOld"),
                        AppPrefs.IconStyleOption.Old
                        ));

                    _IconStyleOptions.Add(new BaseOption<AppPrefs.IconStyleOption>(
                        App.GetString("IconStyleNew2023"),
                        AppPrefs.IconStyleOption.v2023
                        ));
                }

                return _IconStyleOptions;
            }
        }

        public List<BaseOption<GeneralPrefs.SettingDisplayStyleOption>> SettingDisplayStyleOptions
        {
            get
            {
                if (_SettingDisplayStyleOptions == null)
                {
                    // This list reuses the DisplayStyleOld and DisplayStyleNew labels of the
                    // display style list, but pairs them with SettingDisplayStyleOption values
                    // instead.
                    _SettingDisplayStyleOptions = new List<BaseOption<GeneralPrefs.SettingDisplayStyleOption>>();

                    _SettingDisplayStyleOptions.Add(new BaseOption<GeneralPrefs.SettingDisplayStyleOption>(
                        App.GetString("DisplayStyleOld"),
                        GeneralPrefs.SettingDisplayStyleOption.Old
                        ));

                    _SettingDisplayStyleOptions.Add(new BaseOption<GeneralPrefs.SettingDisplayStyleOption>(
                        App.GetString("DisplayStyleNew"),
                        GeneralPrefs.SettingDisplayStyleOption.New
                        ));
                }

                return _SettingDisplayStyleOptions;
            }
        }

        public List<BaseOption<GeneralPrefs.OptionAlignmentOption>> OptionAlignmentOptions
        {
            get
            {
                if (_OptionAlignmentOptions == null)
                {
                    // Two entries, Left then Right.
                    _OptionAlignmentOptions = new List<BaseOption<GeneralPrefs.OptionAlignmentOption>>();

                    _OptionAlignmentOptions.Add(new BaseOption<GeneralPrefs.OptionAlignmentOption>(
                        App.GetString("Left"),
                        GeneralPrefs.OptionAlignmentOption.Left
                        ));

                    _OptionAlignmentOptions.Add(new BaseOption<GeneralPrefs.OptionAlignmentOption>(
                        App.GetString("Right"),
                        GeneralPrefs.OptionAlignmentOption.Right
                        ));
                }

                return _OptionAlignmentOptions;
            }
        }

        public bool IsSettingDisplayStyleSupported
        {
            get
            {
                // True when Product.DPCVersion is 2 or higher; a version of 1 gives false.
                return Product.DPCVersion >= 2;
            }
        }

        #endregion

        #region Startup

        public DisplaySettingsPage()
        {
            InitializeComponent();
            // With the page as its own binding source, the option lists and background properties
            // resolve against this instance.
            DataContext = this;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Subscribing comes before the UpdateBackgroundImage call, so the page shows the
            // picture as the preferences stand at load time, and later changes arrive through the
            // two handlers.
            Prefs.General.OnPreferenceChanged += General_OnPreferenceChanged;
            Prefs.App.OnPreferenceChanged += App_OnPreferenceChanged;
            UpdateBackgroundImage();
        }

        /// <summary>
        /// Handlers are removed here to match OnLoaded, so each visit's page stops hearing the
        /// preference changes once it is left.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            Prefs.General.OnPreferenceChanged -= General_OnPreferenceChanged;
            Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
        }

        #endregion

        #region Change Background

        private void App_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Only BackgroundCurrentFile triggers a refresh, and this name comparison is ordinal
            // and case-sensitive, unlike the one in the General handler.
            if (e.Name.Equals("BackgroundCurrentFile"))
            {
                UpdateBackgroundImage();
            }
        }

        private void UpdateBackgroundImage()
        {
            // The picture is shown only when Prefs.App.BackgroundCurrentFile is non-empty and
            // App.BackgroundPictureFile exists on disk. Otherwise the method returns without
            // touching BackgroundImageUri or BackgroundImageTransform, so any picture shown
            // earlier stays as it was.
            if (!(string.IsNullOrEmpty(Prefs.App.BackgroundCurrentFile) || !System.IO.File.Exists(App.BackgroundPictureFile)))
            {
                Uri uri = new Uri(App.BackgroundPictureFile, UriKind.Absolute);
                BackgroundImageUri = uri;

                // Whatever GetOrientation returns is used as an angle in degrees: for example, 90
                // gives a quarter turn clockwise, and 0 takes the else branch and clears the
                // rotation.
                int orientation = BackgroundPictureHelper.GetOrientation(App.BackgroundPictureFile);
                if (!(orientation == 0))
                {
                    RotateTransform transform = new RotateTransform(orientation);
                    // The pivot is placed at (0.5, 0.5), which is the image centre only where the
                    // transform is applied in 0-to-1 relative coordinates.
                    transform.CenterX = .5;
                    transform.CenterY = .5;
                    BackgroundImageTransform = transform;
                }
                else
                {
                    // Setting null removes any rotation left over from a picture shown earlier.
                    BackgroundImageTransform = null;
                }
            }
        }

        private void ButtonChangePicture_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialogue = new OpenFileDialog();
            dialogue.Filter = "All Images|*.bmp;*.gif;*.ico;*.jpg;*jpeg;*.png;*.tiff;*.wmp|All Files (*.*)|*.*";
            // Browsing starts in the background picture folder, so a file picked there is normally
            // used in place by the check below.
            dialogue.InitialDirectory = App.BackgroundPicturePath;

            // ShowDialog returns a nullable bool, and only an explicit true continues; false and
            // null both return with nothing changed.
            if (!(dialogue.ShowDialog() == true)) return;

            Log.d(TAG, "ChangePicture() File Selected: " + dialogue.FileName);

            // An empty file name also returns before anything is copied or stored.
            if (string.IsNullOrEmpty(dialogue.FileName)) return;

            // The path is compared as a prefix, ignoring case. A file whose full path begins with
            // the picture folder path is used where it is, and any other file is copied into that
            // folder first.
            if (!dialogue.FileName.StartsWith(App.BackgroundPicturePath, StringComparison.InvariantCultureIgnoreCase))
            {
                // The copy keeps the original file name unless that name is already taken in the
                // folder, in which case a unique suffix is added.
                String selectedPath = System.IO.Path.Combine(App.BackgroundPicturePath, System.IO.Path.GetFileName(dialogue.FileName));
                if (File.Exists(selectedPath))
                {
                    // Example: picking sunset.jpg from another folder while the picture folder
                    // already holds sunset.jpg gives sunset_ followed by the current tick count,
                    // then .jpg, keeping the original extension.
                    selectedPath = System.IO.Path.Combine(App.BackgroundPicturePath, System.IO.Path.GetFileNameWithoutExtension(dialogue.FileName) + "_" + DateTime.Now.Ticks + System.IO.Path.GetExtension(dialogue.FileName));
                }

                // An existing file is never overwritten.
                if (!File.Exists(selectedPath))
                {
                    File.Copy(dialogue.FileName, selectedPath);
                }

                // The write time is set to now whether the file was just copied or was already
                // present, so the chosen picture always carries the current time.
                File.SetLastWriteTime(selectedPath, DateTime.Now);
                // This handler does not call UpdateBackgroundImage itself; the image on the page
                // changes only when a BackgroundCurrentFile preference change reaches
                // App_OnPreferenceChanged.
                App.BackgroundPictureFile = selectedPath;
            }
            else
            {
                App.BackgroundPictureFile = dialogue.FileName;
            }

            // The change time is stored in UTC and recorded after the picture is assigned, in both
            // branches.
            Prefs.App.BackgroundLastChange = DateTime.UtcNow;
        }

        private void ButtonSetAsDesktop_Click(object sender, RoutedEventArgs e)
        {
            // App.BackgroundPictureFile is handed to WallpaperHelper as it stands; this handler
            // does no file check of its own.
            WallpaperHelper.SetWallpaper(App.BackgroundPictureFile);
        }

        /// <summary>
        /// The setter raises the change notification, so a bound image picks up a new rotation or
        /// the removal of one.
        /// </summary>
        public Transform BackgroundImageTransform
        {
            get { return _BackgroundImageTransform; }

            set
            {
                _BackgroundImageTransform = value;
                OnPropertyChanged("BackgroundImageTransform");
            }
        }

        #endregion

        #region Theme and Color

        private void General_OnPreferenceChanged(object source, BasePrefs.PreferenceChangedArgs e)
        {
            // Any of the three keys, matched ignoring case, reloads the theme with all three
            // current values together, so a change to one of them passes the other two as they
            // are. Other General preference names are ignored.
            if (e.Name.Equals("theme_ALL", StringComparison.InvariantCultureIgnoreCase)
                || e.Name.Equals("sideMenuColor", StringComparison.InvariantCultureIgnoreCase)
                || e.Name.Equals("displayStyle", StringComparison.InvariantCultureIgnoreCase))
            {
                App.CurrentApp.LoadTheme(Prefs.General.Theme, Prefs.General.SideMenuColor, Prefs.General.DisplayStyle);
                // Notifies bindings on OpacityPage, a name not declared in this class, so they
                // read it again after the theme reload.
                OnPropertyChanged("OpacityPage");
            }
        }

        #endregion
    }
}
