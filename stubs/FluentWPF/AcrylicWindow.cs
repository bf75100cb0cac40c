// Stand-in for FluentWPF's AcrylicWindow (the library isn't served here). A plain WPF window with the
// system title bar: it keeps the members the program uses (blur switches, title bar modes, the app-icon
// and close-button events) and maps them onto the standard window; no acrylic blur is drawn.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace SourceChord.FluentWPF
{
    public class AcrylicWindow : Window, INotifyPropertyChanged
    {
        private const int WM_SYSCOMMAND = 0x0112, WM_NCLBUTTONDOWN = 0x00A1, SC_CLOSE = 0xF060, HTSYSMENU = 3;

        public class AppIconClickedArgs : RoutedEventArgs
        {
            public AppIconClickedArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        }

        public class CloseButtonClickedArgs : EventArgs { }

        public class ShowTitlebarChangedChangedArgs : EventArgs
        {
            public ShowTitlebarChangedChangedArgs(bool showTitleBar) { ShowTitleBar = showTitleBar; }

            public bool ShowTitleBar { get; private set; }
        }

        public delegate void AppIconClickedHandler(object source, AppIconClickedArgs e);
        public delegate void CloseButtonClickedHandler(object source, CloseButtonClickedArgs e);
        public delegate void ShowTitlebarChangedHandler(object source, ShowTitlebarChangedChangedArgs e);

        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(AcrylicWindow), new PropertyMetadata(false));

        public static readonly RoutedEvent AppIconClickedEvent = EventManager.RegisterRoutedEvent(
            "AppIconClicked", RoutingStrategy.Bubble, typeof(AppIconClickedHandler), typeof(AcrylicWindow));

        public static void SetEnabled(DependencyObject element, bool value) { element.SetValue(EnabledProperty, value); }

        public static bool GetEnabled(DependencyObject element) { return (bool)element.GetValue(EnabledProperty); }

        public static void AddAppIconClickedHandler(DependencyObject element, AppIconClickedHandler handler)
        {
            (element as UIElement)?.AddHandler(AppIconClickedEvent, handler);
        }

        public static void RemoveAppIconClickedHandler(DependencyObject element, AppIconClickedHandler handler)
        {
            (element as UIElement)?.RemoveHandler(AppIconClickedEvent, handler);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event CloseButtonClickedHandler CloseButtonClicked;
        public event ShowTitlebarChangedHandler ShowTitlebarChanged;

        private bool _ShowTitleBar = true, _TitleBarMiniMode, _NoMinimizeButton, _ForceDisableBlur;
        private double _TitleOpacity = 1.0;

        public AcrylicWindow()
        {
            SetEnabled(this, true);
        }

        /// <summary>True while blur is asked for and not turned off; the stand-in never draws it.</summary>
        public bool IsBlurEnabled { get { return GetEnabled(this) && !ForceDisableBlur; } }

        public string NoBlurReason { get { return IsBlurEnabled ? null : (ForceDisableBlur ? "ForceDisableBlur" : "Disabled"); } }

        public Color FallbackColor { get; set; } = Colors.White;

        public bool ForceDisableBlur { get { return _ForceDisableBlur; } set { _ForceDisableBlur = value; OnPropertyChanged("ForceDisableBlur"); } }

        public double TitleOpacity { get { return _TitleOpacity; } set { _TitleOpacity = value; OnPropertyChanged("TitleOpacity"); } }

        public bool NoMinimizeButton
        {
            get { return _NoMinimizeButton; }
            set { _NoMinimizeButton = value; UpdateMinimizeBox(); OnPropertyChanged("NoMinimizeButton"); }
        }

        private const int GWL_STYLE = -16, WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void UpdateMinimizeBox()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero) return;
            int style = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, _NoMinimizeButton ? style & ~WS_MINIMIZEBOX : style | WS_MINIMIZEBOX);
        }

        /// <summary>A mini title bar is shown as a tool window caption.</summary>
        public bool TitleBarMiniMode
        {
            get { return _TitleBarMiniMode; }
            set { _TitleBarMiniMode = value; UpdateWindowStyle(); OnPropertyChanged("TitleBarMiniMode"); }
        }

        public bool ShowTitleBar
        {
            get { return _ShowTitleBar; }
            set
            {
                if (_ShowTitleBar == value) return;
                _ShowTitleBar = value;
                UpdateWindowStyle();
                OnPropertyChanged("ShowTitleBar");
                ShowTitlebarChanged?.Invoke(this, new ShowTitlebarChangedChangedArgs(value));
            }
        }

        private void UpdateWindowStyle()
        {
            if (AllowsTransparency) return; // a transparent window must keep WindowStyle.None
            WindowStyle = !_ShowTitleBar ? WindowStyle.None : _TitleBarMiniMode ? WindowStyle.ToolWindow : WindowStyle.SingleBorderWindow;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
            if (_NoMinimizeButton) UpdateMinimizeBox();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDOWN && wParam.ToInt32() == HTSYSMENU)
                RaiseEvent(new AppIconClickedArgs(AppIconClickedEvent, this));
            else if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_CLOSE)
                CloseButtonClicked?.Invoke(this, new CloseButtonClickedArgs());
            return IntPtr.Zero;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
