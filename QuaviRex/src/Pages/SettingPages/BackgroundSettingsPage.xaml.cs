/*
 * Shows the current background picture, lets the user pick a new one from disk, and can apply it
 * as the desktop wallpaper. OnLoaded subscribes to app preference changes, and the handler
 * refreshes the displayed image when the BackgroundCurrentFile preference changes; Unloaded
 * removes that subscription. A picked file from outside the background pictures folder is copied
 * into it. The resulting path goes to App.BackgroundPictureFile and the change time to
 * preferences. The page is its own DataContext, so its bound properties raise OnPropertyChanged in
 * their setters, and the option lists supply the XAML selectors.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;

using QuaviRex.Controls;
using QuaviRex.Prefs;
using QuaviRex.Options;
using System.IO;
using QuaviRex.Helpers;
using System.Windows.Media;
using System.Windows;

namespace QuaviRex.Pages.SettingPages
{
    public partial class BackgroundSettingsPage : BaseSettingsPage
    {
        private const string TAG = "BackgroundSettingsPage";

        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/SettingPages/BackgroundSettingsPage.xaml", UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        protected override TopBarControl TopBarControl { get { return null; } }

        protected override string PageDisplayName
        {
            get { return App.GetString("SettingsBackground"); }
        }

        public BackgroundSettingsPage()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this page, so BackgroundImageUri,
            // BackgroundImageTransform and the option lists must stay public properties.
            this.DataContext = this;

            // Pairs with the attach in OnLoaded, so a page that has been unloaded no longer reacts
            // to preference changes.
            this.Unloaded += (s, e) => Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Removing before adding keeps a single subscription when OnLoaded runs more than
            // once, because removing a delegate that is not attached does nothing.
            Prefs.App.OnPreferenceChanged -= App_OnPreferenceChanged;
            Prefs.App.OnPreferenceChanged += App_OnPreferenceChanged;

            UpdateBackgroundImage();
        }

        void App_OnPreferenceChanged(object source, Prefs.BasePrefs.PreferenceChangedArgs e)
        {
            // Only the current-file preference triggers a refresh, and the name comparison is
            // ordinal and case-sensitive.
            if(e.Name.Equals("BackgroundCurrentFile"))
            {
                UpdateBackgroundImage();
            }
        }

        private List<BaseOption<AppPrefs.BackgroundClearOldOption>> _BackgroundClearOldOptions;
        /// <summary>
        /// Built on first access and then cached, so labels are fetched from App.GetString only
        /// once, and list order is display order.
        /// </summary>
        public List<BaseOption<AppPrefs.BackgroundClearOldOption>> BackgroundClearOldOptions
        {
            get
            {
                if (_BackgroundClearOldOptions == null)
                {
                    _BackgroundClearOldOptions = new List<BaseOption<AppPrefs.BackgroundClearOldOption>>();
                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(App.GetString("DoNotClear"), AppPrefs.BackgroundClearOldOption.DoNotClear));
                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(App.GetString("Keep5"), AppPrefs.BackgroundClearOldOption.Keep5));
                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(App.GetString("Keep10"), AppPrefs.BackgroundClearOldOption.Keep10));
                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(App.GetString("Keep20"), AppPrefs.BackgroundClearOldOption.Keep20));
                    _BackgroundClearOldOptions.Add(new BaseOption<AppPrefs.BackgroundClearOldOption>(App.GetString("Keep40"), AppPrefs.BackgroundClearOldOption.Keep40));
                }
                return _BackgroundClearOldOptions;
            }
        }

        private List<BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>> _BackgroundAutomaticallyChangeOptions;
        /// <summary>
        /// Built lazily and cached like the clear-old list: Never, EveryDay, EveryWeek in display
        /// order.
        /// </summary>
        public List<BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>> BackgroundAutomaticallyChangeOptions
        {
            get
            {
                if (_BackgroundAutomaticallyChangeOptions == null)
                {
                    _BackgroundAutomaticallyChangeOptions = new List<BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>>();
                    _BackgroundAutomaticallyChangeOptions.Add(new BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>(App.GetString("Never"), AppPrefs.BackgroundAutomaticallyChangeOption.Never));
                    _BackgroundAutomaticallyChangeOptions.Add(new BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>(App.GetString("EveryDay"), AppPrefs.BackgroundAutomaticallyChangeOption.EveryDay));
                    _BackgroundAutomaticallyChangeOptions.Add(new BaseOption<AppPrefs.BackgroundAutomaticallyChangeOption>(App.GetString("EveryWeek"), AppPrefs.BackgroundAutomaticallyChangeOption.EveryWeek));
                } 
                return _BackgroundAutomaticallyChangeOptions;
            }

        }

        public Uri _BackgroundImageUri;
        /// <summary>
        /// The setter raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public Uri BackgroundImageUri
        {
            get { return _BackgroundImageUri; }
            set
            {
                _BackgroundImageUri = value;
                OnPropertyChanged("BackgroundImageUri");
            }
        }

        /// <summary>
        /// Both conditions must hold: the preference is non-empty and the file exists. Otherwise
        /// the image Uri and transform keep whatever they held before.
        /// </summary>
        private void UpdateBackgroundImage()
        {
            if(!String.IsNullOrEmpty(Prefs.App.BackgroundCurrentFile) &&
                File.Exists(App.BackgroundPictureFile))
            {
                BackgroundImageUri = new Uri(App.BackgroundPictureFile, UriKind.Absolute);

                // Set the rotation
                int orientation = BackgroundPictureHelper.GetOrientation(App.BackgroundPictureFile);
                // A zero orientation means no rotation. For 90, for example, a RotateTransform of
                // 90 degrees is built.
                if (orientation != 0)
                {
                    var rotateTransform = new RotateTransform(orientation);
                    rotateTransform.CenterX = 0.5;
                    rotateTransform.CenterY = 0.5;
                    BackgroundImageTransform = rotateTransform;
                }
                else
                {
                    // Clearing here stops a rotation set for an earlier picture from being applied
                    // to this one.
                    BackgroundImageTransform = null;
                }   

            }
        }

        private void ButtonChangePicture_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // The last filter entry accepts any file, so the picked file is not guaranteed to be
            // an image.
            dlg.Filter = "All Images|*.bmp;*.gif;*.ico;*.jpg;*jpeg;*.png;*.tiff;*.wmp|" +  
             "All Files (*.*)|*.*";
            dlg.InitialDirectory = App.BackgroundPicturePath;

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();


            // Process open file dialog box results 
            if (result == true)
            {
                Log.d(TAG, "ChangePicture() File Selected: " + dlg.FileName);
                if (!String.IsNullOrEmpty(dlg.FileName))
                {
                    // If it isn't already in the background pictures folder, copy it there

                    if(!dlg.FileName.StartsWith(App.BackgroundPicturePath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The copy keeps the original file name unless that name is already taken
                        // in the folder, in which case a unique suffix is added.
                        string pictureFile = Path.Combine(App.BackgroundPicturePath, Path.GetFileName(dlg.FileName));
                        if(File.Exists(pictureFile))
                        {
                            // Example: picking D:\x\sky.jpg when sky.jpg already sits in the
                            // folder gives sky_<ticks>.jpg, with the ticks taken from the local
                            // DateTime.Now.
                            pictureFile = Path.Combine(App.BackgroundPicturePath, Path.GetFileNameWithoutExtension(dlg.FileName) + "_" + System.DateTime.Now.Ticks + Path.GetExtension(dlg.FileName));
                        }

                        // An existing file is never overwritten.
                        if(!File.Exists(pictureFile))
                        {
                            File.Copy(dlg.FileName, pictureFile);
                        }

                        // Set the file last write time to now
                        File.SetLastWriteTime(pictureFile, System.DateTime.Now);

                        App.BackgroundPictureFile = pictureFile;
                        
                    }
                    else
                    {
                        // A file already inside the background folder is used in place: no copy is
                        // made and its last write time is left as is.
                        App.BackgroundPictureFile = dlg.FileName;
                    }

                    // Recorded in UTC, while the copied file's last write time above uses local
                    // time.
                    Prefs.App.BackgroundLastChange = System.DateTime.UtcNow;
                }
            }

        }

        private void ButtonSetAsDesktop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes whatever path App.BackgroundPictureFile holds, with no existence check made
            // here.
            WallpaperHelper.SetWallpaper(App.BackgroundPictureFile);
        }


        /// <summary>
        /// Bound to the image in XAML, and null means the picture is shown unrotated.
        /// </summary>
        private Transform _BackgroundImageTransform;
        public Transform BackgroundImageTransform
        {
            get { return _BackgroundImageTransform; }
            set
            {
                _BackgroundImageTransform = value;
                OnPropertyChanged("BackgroundImageTransform");
            }
        }
    }
}
