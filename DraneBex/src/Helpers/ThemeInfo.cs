/*
 * Builds the color palette and button icons for one of four themes. LoadTheme fills the color
 * fields from the chosen ThemeOption and empties the three icon caches. The icon properties then
 * lazily pick a white or black icon resource by whether the theme is light, and convert it through
 * ToBitmapImage into a frozen WPF image. That image is kept until the next LoadTheme. Colors are
 * System.Drawing values, so WPF callers pass them through ConvertColor.
 */
using DraneBex.Properties;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace DraneBex.Helpers
{
    /// <summary>
    /// Each Transparent option shares most colors with its base option but gives the panel
    /// background partial alpha: 0.75 white for light, and 0.40 black for dark, where the text also
    /// turns pure white.
    /// </summary>
    public enum ThemeOption { LightBackground, DarkBackground, LightBackgroundTransparent, DarkBackgroundTransparent }

    public class ThemeInfo
    {
        const string TAG = "ThemeInfo";

        // This option and colors defines the ThemeInfo object that is accessible from the all objects throughout the entire lifetime of the add-in.
        public ThemeOption Theme;
        /// <summary>
        /// These initial values last only until a constructor runs, since both constructors call
        /// LoadTheme and each defined case overwrites all ten colors.
        /// </summary>
        public Color ColorPanelBackground = Color.White;
        public Color ColorTextForeground = Color.Black;
        public Color ColorAppButtonBackground = Color.Transparent;
        public Color ColorAppButtonForeground = Color.White;
        public Color ColorTopBarBackground = Color.Gray;
        public Color ColorTopBarSeparator = Color.DarkGray;
        public Color ColorTopBarPressed = Color.LightGray;
        public Color ColorTimeZone = Color.Orange;
        public Color ColorHyperlinkForeground = Color.Blue;
        public Color ColorHyperlinkMouseOver = Color.Blue;

        /// <summary>
        /// Icon caches filled on first read by the Image properties; null means not yet built for
        /// the current theme, or the last conversion failed.
        /// </summary>
        private BitmapImage _ImageAddEvent;
        private BitmapImage _ImageAddTask;
        private BitmapImage _ImageAddCall;

        /// <summary>
        /// Defaults to the opaque light theme.
        /// </summary>
        public ThemeInfo()
        {
            LoadTheme(ThemeOption.LightBackground);
        }

        public ThemeInfo(ThemeOption theme)
        {
            LoadTheme(theme);
        }

        /// <summary>
        /// Can be called again on a live object to switch themes: colors change at once and icons
        /// are rebuilt on their next read. A value outside the four enum members matches no case,
        /// so Theme changes while the colors stay as they were.
        /// </summary>
        public void LoadTheme(ThemeOption theme)
        {
            Theme = theme;
            switch (theme)
            {
                case ThemeOption.LightBackground:
                    // Alpha comes from truncation: OpacityToAlpha(1.00) gives 255, .75 gives 191
                    // (255 × .75 = 191.25), .50 gives 127 and .40 gives 102.
                    ColorPanelBackground = Color.FromArgb(OpacityToAlpha(1.00), 255, 255, 255);
                    ColorTextForeground = Color.FromArgb(255, 97, 97, 97);
                    ColorAppButtonBackground = Color.FromArgb(OpacityToAlpha(.50), 0, 0, 0);
                    ColorAppButtonForeground = Color.FromArgb(255, 255, 255, 255);
                    ColorTopBarBackground = Color.FromArgb(255, 224, 224, 224);
                    ColorTopBarSeparator = Color.FromArgb(255, 97, 97, 97);
                    ColorTopBarPressed = Color.FromArgb(255, 187, 187, 187);
                    ColorTimeZone = Color.FromArgb(255, 255, 171, 64);
                    ColorHyperlinkForeground = Color.FromArgb(255, 0, 0, 255);
                    ColorHyperlinkMouseOver = Color.FromArgb(255, 0, 0, 255);
                    break;

                case ThemeOption.LightBackgroundTransparent:
                    ColorPanelBackground = Color.FromArgb(OpacityToAlpha(.75), 255, 255, 255);
                    ColorTextForeground = Color.FromArgb(255, 97, 97, 97);
                    ColorAppButtonBackground = Color.FromArgb(OpacityToAlpha(.50), 0, 0, 0);
                    ColorAppButtonForeground = Color.FromArgb(255, 255, 255, 255);
                    ColorTopBarBackground = Color.FromArgb(255, 224, 224, 224);
                    ColorTopBarSeparator = Color.FromArgb(255, 97, 97, 97);
                    ColorTopBarPressed = Color.FromArgb(255, 187, 187, 187);
                    ColorTimeZone = Color.FromArgb(255, 255, 171, 64);
                    ColorHyperlinkForeground = Color.FromArgb(255, 0, 0, 255);
                    ColorHyperlinkMouseOver = Color.FromArgb(255, 0, 0, 255);
                    break;

                case ThemeOption.DarkBackground:
                    ColorPanelBackground = Color.FromArgb(OpacityToAlpha(1.00), 117, 117, 117);
                    ColorTextForeground = Color.FromArgb(255, 224, 224, 224);
                    ColorAppButtonBackground = Color.FromArgb(OpacityToAlpha(.75), 255, 255, 255);
                    ColorAppButtonForeground = Color.FromArgb(255, 0, 0, 0);
                    ColorTopBarBackground = Color.FromArgb(255, 158, 158, 158);
                    // The only literal alpha below 255 in the palette, making the dark separator
                    // slightly see-through.
                    ColorTopBarSeparator = Color.FromArgb(224, 224, 224, 224);
                    ColorTopBarPressed = Color.FromArgb(255, 187, 187, 187);
                    ColorTimeZone = Color.FromArgb(255, 227, 127, 0);
                    ColorHyperlinkForeground = Color.FromArgb(255, 0, 169, 255);
                    ColorHyperlinkMouseOver = Color.FromArgb(255, 0, 169, 255);
                    break;

                case ThemeOption.DarkBackgroundTransparent:
                    ColorPanelBackground = Color.FromArgb(OpacityToAlpha(.40), 0, 0, 0);
                    ColorTextForeground = Color.FromArgb(255, 255, 255, 255);
                    ColorAppButtonBackground = Color.FromArgb(OpacityToAlpha(.75), 255, 255, 255);
                    ColorAppButtonForeground = Color.FromArgb(255, 0, 0, 0);
                    ColorTopBarBackground = Color.FromArgb(255, 158, 158, 158);
                    ColorTopBarSeparator = Color.FromArgb(224, 224, 224, 224);
                    ColorTopBarPressed = Color.FromArgb(255, 187, 187, 187);
                    ColorTimeZone = Color.FromArgb(255, 227, 127, 0);
                    ColorHyperlinkForeground = Color.FromArgb(255, 0, 169, 255);
                    ColorHyperlinkMouseOver = Color.FromArgb(255, 0, 169, 255);
                    break;
            }

            // Clearing the caches makes each icon property pick its resource again, since a
            // light/dark switch changes which icon color applies.
            _ImageAddEvent = null;
            _ImageAddTask = null;
            _ImageAddCall = null;
        }

        /// <summary>
        /// Multiplies by 255 and casts to int, which truncates toward zero. It then clamps to
        /// 0–255, so opacities such as 1.2 or -0.1 still yield a valid alpha (255 or 0).
        /// </summary>
        private int OpacityToAlpha(double opacity)
        {
            int alpha = (int)(255 * opacity);
            if (alpha < 0)
            {
                alpha = 0;
            }
            if (alpha > 255)
            {
                alpha = 255;
            }
            return alpha;
        }

        /// <summary>
        /// Copies the four channels unchanged from a System.Drawing color into the WPF color type.
        /// </summary>
        public static System.Windows.Media.Color ConvertColor(Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Encodes the GDI+ bitmap as PNG in memory, which keeps its alpha channel, and decodes
        /// that into a WPF BitmapImage. CacheOption OnLoad makes EndInit read the whole stream
        /// before the using block disposes it, and Freeze makes the result immutable so it can be
        /// shared across threads. On any exception it logs and returns null.
        /// </summary>
        private BitmapImage ToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            BitmapImage bitmapImage = null;
            try
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    bitmap.Save(memory, ImageFormat.Png);
                    // Rewinds after Save; otherwise decoding would start at the end of the stream.
                    memory.Position = 0;

                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memory;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                }
            }
            catch (System.Exception ex)
            {
                Log.e(TAG, "ToBitmapImage()", ex);
            }
            return bitmapImage;
        }

        /// <summary>
        /// Light themes get white icons, matching the white ColorAppButtonForeground set on their
        /// half-black button background.
        /// </summary>
        private bool IsLightTheme
        {
            get { return (Theme == ThemeOption.LightBackground || Theme == ThemeOption.LightBackgroundTransparent); }
        }

        private bool IsDarkTheme
        {
            get { return (Theme == ThemeOption.DarkBackground || Theme == ThemeOption.DarkBackgroundTransparent); }
        }

        /// <summary>
        /// Built once per theme. The source bitmap is disposed right after conversion because the
        /// OnLoad BitmapImage holds its own decoded pixels. If conversion fails, null is returned
        /// and the next read tries again.
        /// </summary>
        public BitmapImage ImageAddEvent
        {
            get
            {
                if (_ImageAddEvent == null)
                {
                    using (System.Drawing.Bitmap icon = IsLightTheme ?
                        Resources.icons8_calendar_plus_white :
                        Resources.icons8_calendar_plus_black)
                    {
                        _ImageAddEvent = ToBitmapImage(icon);
                    }
                }
                return _ImageAddEvent;
            }
        }

        /// <summary>
        /// Same lazy pattern as ImageAddEvent, using the add-list icons.
        /// </summary>
        public BitmapImage ImageAddTask
        {
            get
            {
                if (_ImageAddTask == null)
                {
                    using (System.Drawing.Bitmap icon = IsLightTheme ?
                        Resources.icons8_add_list_white :
                        Resources.icons8_add_list_black)
                    {
                        _ImageAddTask = ToBitmapImage(icon);
                    }
                }
                return _ImageAddTask;
            }
        }

        /// <summary>
        /// Same lazy pattern, using the add-phone icons.
        /// </summary>
        public BitmapImage ImageAddCall
        {
            get
            {
                if (_ImageAddCall == null)
                {
                    using (System.Drawing.Bitmap icon = IsLightTheme ?
                        Resources.icons8_add_phone_white :
                        Resources.icons8_add_phone_black)
                    {
                        _ImageAddCall = ToBitmapImage(icon);
                    }
                }
                return _ImageAddCall;
            }
        }
    }
}
