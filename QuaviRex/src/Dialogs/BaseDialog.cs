/*
 * Provides the shared base window for the app's dialogs: it owns the window, binds Escape to
 * closing, turns off transparency and blur in safe mode, and saves and restores a per-type window
 * size in preferences. Restored and saved heights are adjusted by the TitleBarHeight resource in
 * opposite directions, so the stored value covers the content area only. When
 * UseTransparentWindowBackground is switched on, the desktop wallpaper is cropped for the window's
 * position and served as a blurred, cached VisualBrush, with acrylic turned off. After the window
 * moves, the next deactivation recomputes that crop.
 */
using System.Windows.Input;
using QuaviRex.Helpers;
using SourceChord.FluentWPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using QuaviRex.Prefs;

namespace QuaviRex.Dialogs
{
    public class BaseDialog : AcrylicWindow
    {
        private const string TAG = "BaseDialog";

        #region Background Logic

        /// <summary>
        /// Rotation applied to the wallpaper image; null when the wallpaper needs no rotation or
        /// the transparent background is off.
        /// </summary>
        private Transform _TransparentWindowBackgroundTransform = null;

        private ImageSource _TransparentWindowBackgroundImage = null;

        /// <summary>
        /// Cache behind WindowBrushTransparent; set back to null whenever the image or transform
        /// changes so the getter rebuilds it.
        /// </summary>
        private VisualBrush _WindowBrushTransparent = null;

        /// <summary>
        /// Set by LocationChanged and consumed by Deactivated, so the wallpaper is re-cropped once
        /// per move instead of on every location event.
        /// </summary>
        protected bool UpdateTransparentWindowBackgroundOnInactive = false;

        #endregion

        public ICommand EscapeCommand { get; set; }

        public Prefs.Prefs Prefs
        {
            get
            {
                return App.Prefs;
            }
        }

        /// <summary>
        /// Defaults to false, so LoadSize and the SizeChanged handler do nothing unless a subclass
        /// overrides this to return true.
        /// </summary>
        protected virtual bool UseDefaultSizeSave { get; }

        /// <summary>
        /// Preference key for the saved size: the runtime type name, so each dialog subclass keeps
        /// its own entry.
        /// </summary>
        protected virtual string SizeNamePref
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Fallback passed to GetWindowSize and also the size that is never saved; zero width and
        /// height mean no usable saved size.
        /// </summary>
        protected Size DefaultSize = new Size(0, 0);

        public BaseDialog()
        {
            // In library mode an owner is assigned before anything else touches the window.
            if(App.IsLibrary)
            {
                App.SetOwnerForLibrary(this);
            }

            EscapeCommand = new FunctionCommand(() =>
            {
                OnEscape();
            });

            // Safe mode switches the window to opaque, unblurred rendering; any failure is only
            // logged and construction continues.
            if(App.CurrentApp!=null && App.CurrentApp.SafeMode)
            {
                try
                {
                    Log.d(TAG, "Disabling transparency in window due to safe mode");
                    AllowsTransparency = false;
                    SetForceDisableBlur(true);
                }
                catch(Exception ex)
                {
                    Log.e(TAG, "BaseDialog()", ex);
                }
            }

            
            Loaded += BaseDialog_Loaded;
            SizeChanged += BaseDialog_SizeChanged;
        }

        private void SetForceDisableBlur(bool bForceDisableBlur)
        {
            ForceDisableBlur = bForceDisableBlur;
        }

        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnEscape()
        {
            Close();
        }

        /// <summary>
        /// Subclasses call this to apply the saved size. The stored height excludes the title bar,
        /// so it is added back: with a stored 400 and a TitleBarHeight of 32, Height becomes 432.
        /// </summary>
        protected void LoadSize()
        {
            if(SizeNamePref==null)
            {
                return;
            }
            if(!UseDefaultSizeSave)
            {
                return;
            }

            Size size = App.Prefs.App.GetWindowSize(SizeNamePref, DefaultSize);

            if (size.Width > 0 || size.Height > 0)
            {
                if(size.Width>0)
                {
                    Width = size.Width;
                }

                if (size.Height > 0)
                {
                    Height = size.Height + (double)FindResource("TitleBarHeight");
                }

                // Manual sizing only when both dimensions were restored; if only one was,
                // SizeToContent can still size the other from content.
                if(size.Width>0 && size.Height>0)
                {
                    SizeToContent = SizeToContent.Manual;
                }
                Log.d(TAG, "Loading size: " + size.ToString());
            }
            
        }

        /// <summary>
        /// Saves the size after each resize once loaded. PreviousSize must be positive, so the
        /// first layout pass, growing from zero, never overwrites the stored value.
        /// </summary>
        private void BaseDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(!IsLoaded)
            {
                return;
            }
            if(!UseDefaultSizeSave)
            {
                return;
            }
            if (SizeNamePref != null && App.Prefs!=null && e.PreviousSize.Width > 0 && e.PreviousSize.Height > 0
                && e.NewSize!= DefaultSize)
            {
                Size actualSize = e.NewSize;
                // Inverse of LoadSize: a new height of 432 with a TitleBarHeight of 32 is stored
                // as 400.
                actualSize.Height = actualSize.Height - (double)FindResource("TitleBarHeight");

                App.Prefs.App.SetWindowSize(SizeNamePref, actualSize);
            }
        }

        /// <summary>
        /// Centres on the monitor that holds the window: with a monitor at Left 0 and 1920 wide and
        /// a window 600 wide, Left = 0 + 960 - 300 = 660.
        /// </summary>
        protected virtual void CenterWindow()
        {
            Rect monitorSize = Rect.Empty;
            Log.d(TAG, "CenterWindow()");

            MonitorHelper.GetMonitorSizeForWindow(this, out monitorSize);

            Left = monitorSize.Left + ((monitorSize.Width / 2) - (Width / 2));
            Top = monitorSize.Top + ((monitorSize.Height / 2) - (Height / 2));
        }

        #region Background Image


        public bool UseTransparentWindowBackground
        {
            get { return (bool)GetValue(UseTransparentWindowBackgroundProperty); }
            set { SetValue(UseTransparentWindowBackgroundProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UseTransparentWindowBackground.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UseTransparentWindowBackgroundProperty =
            DependencyProperty.Register("UseTransparentWindowBackground",
                typeof(bool), typeof(BaseDialog), new PropertyMetadata(false, UseTransparentWindowBackgroundChanged));

        public Transform TransparentWindowBackgroundTransform
        {
            get
            {
                return _TransparentWindowBackgroundTransform;
            }
            set
            {
                _TransparentWindowBackgroundTransform = value;
                OnPropertyChanged("TransparentWindowBackgroundTransform");
            }
        }

        public ImageSource TransparentWindowBackgroundImage
        {
            get
            {
                return _TransparentWindowBackgroundImage;
            }
            set
            {
                _TransparentWindowBackgroundImage = value;
                OnPropertyChanged("TransparentWindowBackgroundImage");
            }
        }

        /// <summary>
        /// Built lazily from the current image and transform on first read after a reset; returns
        /// null while no wallpaper image is available.
        /// </summary>
        public VisualBrush WindowBrushTransparent
        {
            get
            {
                if (_WindowBrushTransparent == null && TransparentWindowBackgroundImage != null)
                {

                    BlurEffect blur = new BlurEffect();
                    blur.Radius = 50;

                    Image image = new Image();
                    image.Source = TransparentWindowBackgroundImage;
                    image.RenderTransform = TransparentWindowBackgroundTransform;
                    // Rotates around the image centre, so a rotation from the wallpaper's
                    // orientation keeps it in place.
                    image.RenderTransformOrigin = new Point(0.5, 0.5);
                    image.Effect = blur;

                    Grid grid = new Grid();
                    // Clipping keeps the 50-radius blur's soft edges inside the brush bounds.
                    grid.ClipToBounds = true;
                    grid.Children.Add(image);

                    _WindowBrushTransparent = new VisualBrush(grid);
                    
                }
                return _WindowBrushTransparent;
            }
        }

        /// <summary>
        /// Property callback: each change of UseTransparentWindowBackground rebuilds or tears down
        /// the background.
        /// </summary>
        private static void UseTransparentWindowBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseDialog dlg = d as BaseDialog;
            if (dlg != null)
            {
                dlg.UpdateTransparentWindowBackground();
            }
        }

        /// <summary>
        /// When off, it clears the cached image, transform and brush, detaches the move handlers
        /// and re-enables acrylic. When on, it tries the cropped wallpaper first, then a solid
        /// desktop colour, and if both fail it leaves Background as it was.
        /// </summary>
        protected void UpdateTransparentWindowBackground()
        {
            if(!UseTransparentWindowBackground)
            {
                _TransparentWindowBackgroundTransform = null;
                _TransparentWindowBackgroundImage = null;
                _WindowBrushTransparent = null;

                OnPropertyChanged("TransparentWindowBackgroundTransform");
                OnPropertyChanged("TransparentWindowBackgroundImage");
                OnPropertyChanged("WindowBrushTransparent");

                LocationChanged -= BaseDialog_LocationChanged;
                Deactivated -= BaseDialog_Deactivated;
                AcrylicWindow.SetEnabled(this, true);

                return;
            }
            try
            {
                Log.d(TAG, "WallpaperFile: " + WallpaperHelper.WallpaperFile);
                SolidColorBrush brush = null;

                BitmapSource bmpSource = null;
                Transform transform = null;
                try
                {
                    bmpSource = WallpaperHelper.GetCroppedWallpaperImage((BitmapSource)WallpaperHelper.WallpaperImage, this);
                }
                catch(Exception ex)
                {
                    Log.d(TAG, "Unable to retrieve wallpaper image, using desktop background color", ex);
                    try
                    {
                        brush = new SolidColorBrush(WallpaperHelper.GetDesktopBackgroundColor());
                    }
                    catch(Exception ex2)
                    {
                        Log.e(TAG, "Unable to retrieve desktop background color", ex2);
                    }

                }

                if (bmpSource != null)
                {
                    // A nonzero orientation from the image file rotates the wallpaper. The centre
                    // is set through the image's RenderTransformOrigin.
                    int orientation = BackgroundPictureHelper.GetOrientation(WallpaperHelper.WallpaperFile);
                    if (orientation != 0)
                    {
                        Log.d(TAG, "InitializeBackgroundImage() Adjusting rotation: " + orientation.ToString());
                        transform = new RotateTransform(orientation);
                    }
                    else
                    {
                        transform = null;
                    }
                }

                _TransparentWindowBackgroundTransform = transform;
                _TransparentWindowBackgroundImage = bmpSource;

                // Dropped so the next read of WindowBrushTransparent builds a brush from the new
                // image and transform.
                _WindowBrushTransparent = null;

                // The solid colour is used only as a fallback when no wallpaper image could be
                // obtained.
                if(bmpSource==null && brush !=null)
                {
                    Background = (Brush)brush;
                }

                OnPropertyChanged("TransparentWindowBackgroundTransform");
                OnPropertyChanged("TransparentWindowBackgroundImage");
                OnPropertyChanged("WindowBrushTransparent");

                // Handlers are removed first so repeated runs while on attach only one pair. It
                // also runs again from Deactivated, when the window has moved.
                LocationChanged -= BaseDialog_LocationChanged;
                Deactivated -= BaseDialog_Deactivated;
                LocationChanged += BaseDialog_LocationChanged;
                Deactivated += BaseDialog_Deactivated;
                // Acrylic is turned off because the wallpaper brush now supplies the see-through
                // look.
                AcrylicWindow.SetEnabled(this, false);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "UpdateTransparentWindowBackground()", ex);
            }
        }

        /// <summary>
        /// Runs the deferred re-crop once after a move, then clears the flag until the window moves
        /// again.
        /// </summary>
        private void BaseDialog_Deactivated(object sender, EventArgs e)
        {
            if (UpdateTransparentWindowBackgroundOnInactive)
            {
                UpdateTransparentWindowBackground();
                UpdateTransparentWindowBackgroundOnInactive = false;
            }
        }

        private void BaseDialog_LocationChanged(object sender, EventArgs e)
        {
            UpdateTransparentWindowBackgroundOnInactive = true;
        }

        #endregion
    }
}
