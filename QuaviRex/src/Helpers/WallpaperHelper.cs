/*
 * Sets and reads the desktop wallpaper through SystemParametersInfo, loads the current wallpaper
 * file as a bitmap, and crops a wallpaper image to the part that lies behind a given window.
 * Cropping takes the monitor bounds from GetMonitorArea and the window bounds from GetWindowSize,
 * maps the window's share of the monitor onto the image's pixels and cuts that rectangle out. The
 * monitor and work-area lookups share one sequence: MonitorFromWindow, then GetMonitorInfo, then
 * GetDpiForMonitor, dividing physical pixels by the monitor's scale so they match WPF window
 * coordinates. SetWallpaper may rewrite the WallpaperStyle and TileWallpaper registry values
 * before applying the file.
 */
#nullable enable

using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaviRex.Helpers
{
    public class WallpaperHelper
    {
        /// <summary>
        /// Sequential layout and field order must match the Win32 structure, and cbSize must hold
        /// the structure size before GetMonitorInfo fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MONITORINFO
        {
            internal Int32 cbSize;
            internal RECT rcMonitor;
            internal RECT rcWork;
            internal UInt32 dwFlags;
        }

        /// <summary>
        /// Only MDT_EFFECTIVE_DPI is passed, giving the scaled DPI that matches WPF's
        /// device-independent units.
        /// </summary>
        internal enum MONITOR_DPI_TYPE : int
        {
            MDT_EFFECTIVE_DPI = 0,
            MDT_ANGULAR_DPI = 1,
            MDT_RAW_DPI = 2,
            MDT_DEFAULT = 3
        }

        /// <summary>
        /// Width and height are right minus left and bottom minus top.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            internal Int32 left;
            internal Int32 top;
            internal Int32 right;
            internal Int32 bottom;
        }


        private const string TAG = nameof(WallpaperHelper);
        private const int SPI_SETDESKWALLPAPER = 20;
        private const int SPI_GETDESKWALLPAPER = 115;
        private const int SPI_GETWORKAREA = 48;
        /// <summary>
        /// SetWallpaper ORs these two flags so the change is written to the user profile and
        /// broadcast to running applications.
        /// </summary>
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDWININICHANGE = 0x02;
        /// <summary>
        /// Values compared against and written to the WallpaperStyle registry value in
        /// SetWallpaper.
        /// </summary>
        private const int WALLPAPER_STLYE_SPAN = 22;
        private const int WALLPAPER_STYLE_FILL = 10;
        private const int WALLPAPER_STYLE_FIT = 6;
        private const int WALLPAPER_STYLE_STRETCH = 2;
        private const int WALLPAPER_STYLE_CENTER = 0;
        private const int COLOR_DESKTOP = 1;
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Divisor for the scale factor: 96 DPI gives 1.0 and 144 DPI gives 1.5.
        /// </summary>
        internal const int USER_DEFAULT_SCREEN_DPI = 96;

        /// <summary>
        /// The StringBuilder is the input path for the set action and the output buffer for the get
        /// action.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(int uAction, int uParam, StringBuilder sb, int fuWinIni);


        /// <summary>
        /// With the default flag a window lying off every screen still gets the nearest monitor
        /// rather than a null handle.
        /// </summary>
        [DllImport("User32", EntryPoint = "MonitorFromWindow")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern IntPtr MonitorFromWindow(
        [In()] IntPtr hwnd,
        [In()] UInt32 dwFlags = MONITOR_DEFAULTTONEAREST);


        [DllImport("User32", EntryPoint = "GetMonitorInfo", CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern bool GetMonitorInfo(
        [In()] IntPtr hMonitor,
        [In, Out, MarshalAs(UnmanagedType.Struct)]
            ref MONITORINFO lpmi);


        [DllImport("Shcore", EntryPoint = "GetDpiForMonitor")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int GetDpiForMonitor(
        [In()] IntPtr hmonitor,
        [In()] MONITOR_DPI_TYPE dpiType,
        [Out()] out UInt32 dpiX,
        [Out()] out UInt32 dpiY);




        [DllImport("user32.dll")]
        static extern uint GetSysColor(int nIndex);



        /// <summary>
        /// Returns false without touching the registry for an empty name or a missing file;
        /// otherwise the result is whether SystemParametersInfo returned nonzero.
        /// </summary>
        public static bool SetWallpaper(string sFileName)
        {
            if (string.IsNullOrEmpty(sFileName))
            {
                Log.d(TAG, "SetWallpaper() failed, blank filename");
                return false;
            }

            if (!System.IO.File.Exists(sFileName))
            {
                Log.d(TAG, "SetWallpaper() failed, file not found (" + sFileName + ")");
                return false;
            }

            bool bResult = false;
            int nWallpaperStyle = 0;
            int nTileWallpaper = 0;

            // A missing or unparsable value leaves 0, which equals WALLPAPER_STYLE_CENTER, so such
            // a profile is also switched to fill below.
            int.TryParse(RegistryHelper.GetString(Microsoft.Win32.Registry.CurrentUser, @"Control Panel\Desktop", "WallpaperStyle"), out nWallpaperStyle);
            int.TryParse(RegistryHelper.GetString(Microsoft.Win32.Registry.CurrentUser, @"Control Panel\Desktop", "TileWallpaper"), out nTileWallpaper);

            // Registry key set to center/span/tile
            if (nWallpaperStyle == WALLPAPER_STLYE_SPAN || nWallpaperStyle == WALLPAPER_STYLE_CENTER || nTileWallpaper == 1)
            {
                // Changing to fill
                Log.d(TAG, "Changing wallpaper style to FILL");
                // Tiling is turned off as well because TileWallpaper equal to 1 overrides the
                // style value.
                RegistryHelper.SetString(Microsoft.Win32.Registry.CurrentUser, @"Control Panel\Desktop", "WallpaperStyle", WALLPAPER_STYLE_FILL.ToString());
                RegistryHelper.SetString(Microsoft.Win32.Registry.CurrentUser, @"Control Panel\Desktop", "TileWallpaper", "0");
            }

            var pStringBuilder = new StringBuilder(sFileName);
            bResult = (SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, pStringBuilder, SPIF_SENDWININICHANGE | SPIF_UPDATEINIFILE) != 0);

            Log.d(TAG, "SetWallpaper() returning " + bResult.ToString() + " (" + sFileName + ")");
            return bResult;
        }

        /// <summary>
        /// The 1024-character buffer bounds the returned path; when the call throws, the buffer
        /// stays empty and an empty string is returned.
        /// </summary>
        public static string? WallpaperFile
        {
            get
            {
                var pStringBuilder = new StringBuilder(1024);
                try
                {
                    SystemParametersInfo(SPI_GETDESKWALLPAPER, 1024, pStringBuilder, 0);
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "GetWallpaper()", ex);
                }

                return pStringBuilder.ToString();
            }
        }

        /// <summary>
        /// IgnoreImageCache rereads the file even if the same path was loaded earlier, so a
        /// replaced wallpaper is seen; OnLoad reads the whole image at EndInit.
        /// </summary>
        public static BitmapImage? WallpaperImage
        {
            get
            {
                var sWallpaperFile = WallpaperFile;
                if (string.IsNullOrEmpty(sWallpaperFile))
                {
                    return null;
                }

                var pUri = new Uri("file://" + sWallpaperFile);

                var pBitmapImage = new BitmapImage();
                pBitmapImage.BeginInit();
                pBitmapImage.UriSource = pUri;
                pBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                pBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                pBitmapImage.EndInit();

                return pBitmapImage;
            }
        }

        /// <summary>
        /// Returns null for a blank path or no window; otherwise loads the file with OnLoad
        /// caching, so it is read at EndInit, and crops it with the overload below.
        /// </summary>
        public static BitmapSource? GetCroppedWallpaperImage(string? sImageFile, Window? window)
        {
            if (string.IsNullOrWhiteSpace(sImageFile))
            {
                return null;
            }

            if (window == null)
            {
                return null;
            }

            var pBitmapImage = new BitmapImage();
            pBitmapImage.BeginInit();
            pBitmapImage.UriSource = new Uri("file://" + sImageFile);
            pBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            pBitmapImage.EndInit();

            return GetCroppedWallpaperImage(pBitmapImage, window);
        }
        /// <summary>
        /// Example: monitor 1920x1080, window at 480,270 sized 960x540, bitmap 3840x2160; the
        /// window spans 0.25 to 0.75 of each axis, giving the crop 960,540,1920,1080. Returns null
        /// if CroppedBitmap throws, for example when the rectangle leaves the image.
        /// </summary>
        public static BitmapSource? GetCroppedWallpaperImage(BitmapSource bitmap, Window window)
        {
            Log.d(TAG, "GetCroppedWallpaperImage()");

            Int32Rect monitorArea = GetMonitorArea(window);
            Int32Rect windowSize = GetWindowSize(window);

            // Makes window coordinates relative to its monitor: a monitor at X=1920 with the
            // window at X=2400 gives window X=480 and monitor X=0.
            if (monitorArea.X != 0 || monitorArea.Y != 0)
            {
                windowSize.X -= monitorArea.X;
                windowSize.Y -= monitorArea.Y;
                monitorArea.X = 0;
                monitorArea.Y = 0;
            }

            // These ratios are positions across the monitor; they fall outside 0 to 1 when the
            // window extends past its monitor.
            double dScreenWidthLeft = (double)windowSize.X / (double)monitorArea.Width;
            double dScreenWidthRight = (double)(windowSize.X + windowSize.Width) / (double)monitorArea.Width;
            double dScreenHeightTop = (double)windowSize.Y / (double)monitorArea.Height;
            double dScreenHeightBottom = (double)(windowSize.Y + windowSize.Height) / (double)monitorArea.Height;

            double dImageWindowLeft = bitmap.PixelWidth * dScreenWidthLeft;
            double dImageWindowRight = bitmap.PixelWidth * dScreenWidthRight;
            double dImageWindowTop = bitmap.PixelHeight * dScreenHeightTop;
            double dImageWindowBottom = bitmap.PixelHeight * dScreenHeightBottom;

            // Casts truncate toward zero, so fractional pixels are dropped at each edge and the
            // width can lose one pixel.
            var pImageRect = new Int32Rect((int)dImageWindowLeft, (int)dImageWindowTop, (int)(dImageWindowRight - dImageWindowLeft), (int)(dImageWindowBottom - dImageWindowTop));

            CroppedBitmap? pCroppedBitmap = null;

            try
            {
                pCroppedBitmap = new CroppedBitmap(bitmap, pImageRect);
            }
            catch (Exception ex)
            {
                Log.d(TAG, "GetCroppedWallpaperImage()", ex);
                Log.d(TAG, "GetCroppedWallpaperImage() WorkArea: " + monitorArea);
                Log.d(TAG, "GetCroppedWallpaperImage() MonitorArea: " + GetMonitorArea(window));
                Log.d(TAG, "GetCroppedWallpaperImage() WindowSize: " + windowSize);
                Log.d(TAG, "GetCroppedWallpaperImage() ImageRect: " + pImageRect);
                Log.d(TAG, "GetCroppedWallpaperImage() Bitmap: " + bitmap.Width + " x " + bitmap.Height + " (" + bitmap.PixelWidth + " x " + bitmap.PixelHeight + ")");
            }

            return pCroppedBitmap;
        }


        /// <summary>
        /// Uses the primary screen's work area from SystemParameters with the origin forced to 0,0,
        /// unlike the window-based overload.
        /// </summary>
        public static Int32Rect GetWorkArea()
        {
            return new Int32Rect(0, 0, (int)SystemParameters.WorkArea.Width, (int)SystemParameters.WorkArea.Height);
        }

        /// <summary>
        /// Reads WPF position and actual rendered size, which are in device-independent units, the
        /// same scale GetMonitorArea produces.
        /// </summary>
        public static Int32Rect GetWindowSize(Window window)
        {
            return new Int32Rect((int)window.Left, (int)window.Top, (int)window.ActualWidth, (int)window.ActualHeight);
        }


        /// <summary>
        /// Same steps as GetMonitorArea but uses rcWork, the monitor area minus space reserved for
        /// the taskbar.
        /// </summary>
        public static Int32Rect GetWorkArea(Window window)
        {
            var pWindowInteropHelper = new WindowInteropHelper(window);

            IntPtr hMonitor = MonitorFromWindow(pWindowInteropHelper.Handle);

            var monitorInfo = new MONITORINFO();
            monitorInfo.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(monitorInfo);

            GetMonitorInfo(hMonitor, ref monitorInfo);

            UInt32 dpiX, dpiY;
            GetDpiForMonitor(hMonitor, MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out dpiX, out dpiY);

            double dScaleX = (double)dpiX / USER_DEFAULT_SCREEN_DPI;
            double dScaleY = (double)dpiY / USER_DEFAULT_SCREEN_DPI;

            // Example at 144 DPI: a physical right edge of 2880 becomes 2880 / 1.5 = 1920.
            double dLeft = monitorInfo.rcWork.left / dScaleX;
            double dTop = monitorInfo.rcWork.top / dScaleY;

            double dRight = (monitorInfo.rcWork.right) / dScaleX;
            double dBottom = (monitorInfo.rcWork.bottom) / dScaleY;

            return new Int32Rect((int)dLeft, (int)dTop, (int)(dRight - dLeft), (int)(dBottom - dTop));
        }

        /// <summary>
        /// Returns the full monitor rectangle in device-independent units, so its origin is nonzero
        /// on secondary monitors.
        /// </summary>
        public static Int32Rect GetMonitorArea(Window window)
        {
            var pWindowInteropHelper = new WindowInteropHelper(window);

            IntPtr hMonitor = MonitorFromWindow(pWindowInteropHelper.Handle);

            var monitorInfo = new MONITORINFO();
            monitorInfo.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(monitorInfo);

            GetMonitorInfo(hMonitor, ref monitorInfo);

            UInt32 dpiX, dpiY;
            GetDpiForMonitor(hMonitor, MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out dpiX, out dpiY);

            double dScaleX = (double)dpiX / USER_DEFAULT_SCREEN_DPI;
            double dScaleY = (double)dpiY / USER_DEFAULT_SCREEN_DPI;

            double dLeft = monitorInfo.rcMonitor.left / dScaleX;
            double dTop = monitorInfo.rcMonitor.top / dScaleY;

            double dRight = (monitorInfo.rcMonitor.right) / dScaleX;
            double dBottom = (monitorInfo.rcMonitor.bottom) / dScaleY;

            return new Int32Rect((int)dLeft, (int)dTop, (int)(dRight - dLeft), (int)(dBottom - dTop));
        }

        /// <summary>
        /// The system value is a COLORREF with red in the low byte; 0x00336699 gives R=0x99,
        /// G=0x66, B=0x33, returned fully opaque.
        /// </summary>
        public static Color GetDesktopBackgroundColor()
        {
            uint colorRef = GetSysColor(COLOR_DESKTOP);

            byte R = (byte)(colorRef & 0xFF);
            byte G = (byte)((colorRef >> 8) & 0xFF);
            byte B = (byte)((colorRef >> 16) & 0xFF);

            return Color.FromArgb(255, R, G, B);
        }
    }
}
