/*
 * Hosts a page in a dialog window and hides it while loading. The constructor stores the page Uri,
 * parameters and a size key, restores any saved size from preferences, subscribes to the content
 * frame's navigation events and starts navigation. Loaded switches sizing to Manual and minimizes
 * the window. LoadCompleted then gives the page its parameters and minimum sizes, restores the
 * deferred SizeToContent and shows the window again. Bottom-bar and OK/Edit modes are exposed as
 * bool properties that raise change notifications for bindings. Button and alarm handlers set
 * Result, dismiss or snooze the page's alarm, and close.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

using SourceChord.FluentWPF;

using QuaviRex.Pages;
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Extensions;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : BaseDialog
    {
        private const string TAG = "DialogWindow";
        /// <summary>
        /// Cleared by the first size change after the navigated page has finished loading; nothing
        /// else here reads it.
        /// </summary>
        public bool CenterOnSizeChange { get; set; } = true;
        /// <summary>
        /// Copied from the page on navigation; Loaded subtracts it from Top and Left, moving the
        /// window up and left by that amount.
        /// </summary>
        public Size ExtraSizeForCenter { get; set; } = new Size(0, 0);

        /// <summary>
        /// Stays true unless Cancel or Escape sets it false; the Edit, OK-edit, dismiss and snooze
        /// paths close without changing it.
        /// </summary>
        public bool Result { get; set; } = true;

        /// <summary>
        /// The page shown in the frame; it is also the fallback key for saved window sizes.
        /// </summary>
        private Uri PageUri;
        public PageParameters Parameters;
        private string _WindowSizeName;
        /// <summary>
        /// Key for the saved window size, either the name passed to the constructor or
        /// PageUri.ToString(). It therefore needs PageUri whenever no explicit name was given.
        /// </summary>
        private string WindowSizeName
        {
            get
            {
                if (this._WindowSizeName is null)
                    return this.PageUri.ToString();
                return this._WindowSizeName;
            }

            set => this._WindowSizeName = value;
        }
        /// <summary>
        /// Set by Navigating on a Refresh navigation and consumed once by the next LoadCompleted.
        /// </summary>
        private bool Refreshing = false;
        /// <summary>
        /// Holds the requested SizeToContent while Loaded forces Manual sizing; LoadCompleted
        /// restores it unless a FitToMonitor resize changed it to Manual.
        /// </summary>
        private SizeToContent SizeToContentAfterLoad;

        public BasePage PageDialog { get; set; }

        /// <summary>
        /// Picks which bottom-bar buttons the bindings show: None hides the bar, OK shows one
        /// button, OKCancel adds Cancel, OKCancelCustom adds Cancel and custom buttons.
        /// </summary>
        public enum BottomBarMode
        {
            None = 0,
            OKCancel = 1,
            OK = 2,
            OKCancelCustom = 3,
        }

        public enum OKEditModeOption
        {
            None = 0,
            Show = 1,
            ShowWithDismissSnooze = 2,
        }

        public static readonly DependencyProperty CustomButtonTextProperty = DependencyProperty.Register("CustomButtonText", typeof(String), typeof(DialogWindow));
        /// <summary>
        /// The change callback raises ShowCustomRight because that property depends on this text as
        /// well as on BottomBar.
        /// </summary>
        public static readonly DependencyProperty CustomButtonRightTextProperty = DependencyProperty.Register("CustomButtonRightText", typeof(String), typeof(DialogWindow), new PropertyMetadata(null, (d, e) => ((DialogWindow)d).OnPropertyChanged("ShowCustomRight")));

        private BottomBarMode _BottomBar;
        public BottomBarMode BottomBar
        {
            get { return this._BottomBar; }

            // Raises every derived Show* name so the bound buttons update; ShowDelete is raised
            // here too, although its value comes from its own field.
            set
            {
                this._BottomBar = value;
                this.OnPropertyChanged("ShowCancel");
                this.OnPropertyChanged("ShowBottomBar");
                this.OnPropertyChanged("ShowCustom");
                this.OnPropertyChanged("ShowCustomRight");
                this.OnPropertyChanged("ShowDelete");
            }
        }

        public bool ShowCancel
        {
            get => (this.BottomBar == BottomBarMode.OKCancel) || (this.BottomBar == BottomBarMode.OKCancelCustom);
        }

        public bool ShowBottomBar
        {
            get => (this.BottomBar != BottomBarMode.None);
        }

        public bool ShowCustom
        {
            get => this.BottomBar == BottomBarMode.OKCancelCustom;
        }

        public bool ShowCustomRight
        {
            // OKCancelCustom with a null, empty or whitespace right text gives false, so the right
            // custom button needs both the mode and some text.
            get => (this.BottomBar == BottomBarMode.OKCancelCustom) && (!string.IsNullOrWhiteSpace(CustomButtonRightText));
        }

        private bool _ShowDelete;
        public bool ShowDelete
        {
            get => this._ShowDelete;

            set
            {
                this._ShowDelete = value;
                this.OnPropertyChanged("ShowDelete");
            }
        }

        public String CustomButtonText
        {
            get => (String)this.GetValue(CustomButtonTextProperty);

            set => this.SetValue(CustomButtonTextProperty, value);
        }

        public String CustomButtonRightText
        {
            get => (String)this.GetValue(CustomButtonRightTextProperty);

            set => this.SetValue(CustomButtonRightTextProperty, value);
        }

        /// <summary>
        /// The change callback raises both derived flags, because switching between Show and
        /// ShowWithDismissSnooze changes the two at once.
        /// </summary>
        public static readonly DependencyProperty OKEditModeProperty = DependencyProperty.Register("OKEditMode", typeof(OKEditModeOption), typeof(DialogWindow), new PropertyMetadata(OKEditModeOption.None, (d, e) =>
        {
            ((DialogWindow)d).OnPropertyChanged("ShowOKEdit");
            ((DialogWindow)d).OnPropertyChanged("ShowDismissSnooze");
        }));
        public bool ShowOKEdit { get => this.OKEditMode == OKEditModeOption.Show; }
        public bool ShowDismissSnooze { get => this.OKEditMode == OKEditModeOption.ShowWithDismissSnooze; }

        public OKEditModeOption OKEditMode
        {
            get => (OKEditModeOption)this.GetValue(OKEditModeProperty);
            set => this.SetValue(OKEditModeProperty, value);
        }

        private double _OpacityWindow;
        /// <summary>
        /// Set from the OpacityDefault resource when the page load completes.
        /// </summary>
        public double OpacityWindow
        {
            get => this._OpacityWindow;

            set
            {
                this._OpacityWindow = value;
                this.OnPropertyChanged("OpacityWindow");
            }
        }

        /// <summary>
        /// When false, Deactivated never switches the title bar to mini mode.
        /// </summary>
        public bool HideTitleBarOnDeactivate { get; set; } = true;

        /// <summary>
        /// Raised from Navigated only when the frame content is a BasePage, before that page's load
        /// completes.
        /// </summary>
        public event EventHandler PageLoaded;

        /// <summary>
        /// The keyboard focus handler added here only logs focus moves.
        /// </summary>
        public DialogWindow()
        {
            this.InitializeComponent();
            this.TitleOpacity = App.OpacityMainTitle;
            Keyboard.AddGotKeyboardFocusHandler(this, new KeyboardFocusChangedEventHandler(this.DialogWindow_GotKeyboardFocus));
        }

        /// <summary>
        /// Uses default settings: no parameters, WidthAndHeight sizing, a zero default size and no
        /// size name.
        /// </summary>
        public DialogWindow(Uri uriPage, String sTitle) : this(uriPage, sTitle, null)
        { }

        public DialogWindow(Uri uriPage, String sTitle, PageParameters parameters) : this(uriPage, sTitle, parameters, SizeToContent.WidthAndHeight)
        { }

        public DialogWindow(Uri uriPage, String sTitle, PageParameters parameters, SizeToContent sizeToContent) : this(uriPage, sTitle, parameters, sizeToContent, new Size(0, 0), null)
        {
        }

        /// <summary>
        /// The chained constructor may restore a saved size. The explicit position and size set
        /// afterwards replace it, and the width and height also become the default size.
        /// </summary>
        public DialogWindow(Uri uriPage, String sTitle, PageParameters parameters, SizeToContent sizeToContent, Rect positionAndSize, string sWindowSizeName) : this(uriPage, sTitle, parameters, sizeToContent, new Size(positionAndSize.Width, positionAndSize.Height), sWindowSizeName)
        {
            this.Left = positionAndSize.Left;
            this.Top = positionAndSize.Top;
            this.Width = positionAndSize.Width;
            this.Height = positionAndSize.Height;
        }

        /// <summary>
        /// Main constructor; every other page constructor ends here, after the parameterless one
        /// has run InitializeComponent.
        /// </summary>
        public DialogWindow(Uri uriPage, String sTitle, PageParameters parameters, SizeToContent sizeToContent, Size sizeDefault, string sWindowSizeName = null) : this()
        {
            this.PageUri = uriPage;

            if (!string.IsNullOrEmpty(sTitle))
                this.Title = sTitle;

            this.Parameters = parameters;
            // Set before the preference lookup below, which uses it as its key.
            this.WindowSizeName = sWindowSizeName;
            this.DefaultSize = sizeDefault;

            // Saved heights exclude the title bar, so it is added back. Example: a saved 400x300
            // with a TitleBarHeight of 32 gives Width 400 and Height 332. Sizing becomes Manual
            // only when both sides were saved. With only a width, the requested SizeToContent can
            // still fit the height.
            Size sizePrevious = App.Prefs.App.GetWindowSize(this.WindowSizeName, sizeDefault);
            if ((sizePrevious.Width > 0) || (sizePrevious.Height > 0))
            {
                if (sizePrevious.Width > 0)
                    this.Width = sizePrevious.Width;

                if (sizePrevious.Height > 0)
                    this.Height = sizePrevious.Height + (double)this.FindResource("TitleBarHeight");

                if ((sizePrevious.Width > 0) && (sizePrevious.Height > 0))
                    sizeToContent = SizeToContent.Manual;
                Log.d(TAG, "Loading size: " + sizePrevious);
            }
            this.SizeToContent = sizeToContent;

            // The handlers are attached before Navigate below, so the first navigation raises
            // them.
            this.DailogContentFrame.NavigationService.LoadCompleted += this.NavigationService_LoadCompleted;
            this.DailogContentFrame.NavigationService.Navigated += this.NavigationService_Navigated;

            this.DailogContentFrame.NavigationService.Navigating += this.NavigationService_Navigating;

            if (this.PageUri != null)
                this.DailogContentFrame.Navigate(this.PageUri);

            // A true "floating" parameter keeps a library-mode window out of the taskbar; Loaded
            // then applies the tool-window style to any window not shown in the taskbar.
            bool bExToolWindow = false;
            if (parameters != null)
            {
                if (parameters.Contains("floating") && parameters.GetBool("floating", false))
                    bExToolWindow = true;
            }

            if (App.IsLibrary && !bExToolWindow)
                this.ShowInTaskbar = true;
        }

        /// <summary>
        /// Passes the page's centering offset and loaded Uri to it. Non-edit pages take keyboard
        /// focus. Edit and view pages lose the minimize button. PageLoaded is then raised.
        /// </summary>
        private void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is BasePage)
            {
                BasePage page = (BasePage)e.Content;

                this.ExtraSizeForCenter = page.ExtraSizeForCenter;
                page.LoadedUri = e.Uri;
                if (!(page is BaseEditPage))
                {
                    page.Focusable = true;
                    page.Focus();
                }

                if ((page is BaseEditPage) || (page is BaseViewPage))
                    this.NoMinimizeButton = true;

                if (this.PageLoaded != null)
                    this.PageLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sizing is forced to Manual and the window is minimized until LoadCompleted restores
        /// both. If FitToMonitor had to shrink the window, the deferred mode becomes Manual so
        /// content sizing does not grow it past the monitor again.
        /// </summary>
        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.ShowInTaskbar)
                WindowStyleHelper.SetExToolWindowStyle(this);
            Log.d(TAG, "Loaded()");
            this.SizeToContentAfterLoad = this.SizeToContent;
            this.SizeToContent = SizeToContent.Manual;
            this.Top -= this.ExtraSizeForCenter.Height;
            this.Left -= this.ExtraSizeForCenter.Width;
            this.WindowState = WindowState.Minimized;
            if (this.FitToMonitor(true, true) == WindowExtensions.FitToMonitorResult.Resized)
                this.SizeToContentAfterLoad = SizeToContent.Manual;
            Log.d(TAG, "Blurred: " + this.IsBlurEnabled + ", " + (this.NoBlurReason != null ? this.NoBlurReason : ""));
        }

        private bool NavigationLoadCompleted;
        /// <summary>
        /// Runs after the frame's content has loaded and finishes the setup that Loaded deferred.
        /// </summary>
        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            Log.d(TAG, "NavigationService_LoadCompleted()");
            if (this.DailogContentFrame.Content is BasePage)
            {
                this.PageDialog = (BasePage)this.DailogContentFrame.Content;
                // Built fresh on every load from this.Parameters, so the refresh flag goes only
                // into this load's parameters.
                PageParameters parameters = new PageParameters(this.Parameters);
                if (this.Refreshing)
                {
                    // The flag value 1 is added only when the load follows a Refresh navigation.
                    // Refreshing is cleared so later loads lack it.
                    parameters.Add("refresh", 1L);
                    this.Refreshing = false;
                }
                this.PageDialog.Parameters = parameters;
                // Only positive page minimums are copied; the height minimum adds the title bar,
                // so 200 with a 32 bar gives a window MinHeight of 232.
                if ((this.PageDialog.MinWidth != double.NaN) && (this.PageDialog.MinWidth > 0))
                    this.MinWidth = this.PageDialog.MinWidth;
                if ((this.PageDialog.MinHeight != double.NaN) && (this.PageDialog.MinHeight > 0))
                    this.MinHeight = this.PageDialog.MinHeight + (double)this.FindResource("TitleBarHeight");

                // Centers at most once per window, and only when enabled and the window lies
                // within 50 units of a monitor edge.
                if (this.CenterWindowIfNearEdge && this.IsWindowNearEdge && !this.CenteredWindowForEdge)
                {
                    this.CenteredWindowForEdge = true;
                    this.CenterWindow();
                }

                // Lets SizeChanged clear CenterOnSizeChange from now on.
                this.NavigationLoadCompleted = true;
                // Any exception from applying the deferred sizing mode is logged so the window is
                // still restored below.
                try
                {
                    Log.d(TAG, "SizeToContentAfterLoad: " + this.SizeToContentAfterLoad);
                    this.SizeToContent = this.SizeToContentAfterLoad;
                }
                catch (Exception ex)
                {
                    Log.e(TAG, "NavigationService_LoadCompleted() size", ex);
                }
            }
            // These steps run even when the content is not a BasePage. Returning to Normal undoes
            // the minimize from Loaded and shows the window.
            this.OpacityWindow = (double)this.FindResource("OpacityDefault");
            this.FallbackColor = Color.FromRgb(255, 255, 255);
            this.WindowState = WindowState.Normal;

            if (this.PageDialog is not null)
            {
                if (this.PageDialog.IsFloating)
                {
                    this.UseTransparentWindowBackground = true;
                }
            }
        }
        /// <summary>
        /// Ignores size changes until the frame has content. It refits the window to its monitor
        /// and saves the new size for WindowSizeName.
        /// </summary>
        private void AcrylicWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.d(TAG, "SizeChanged()");
            if (this.DailogContentFrame.Content == null)
                return;

            Rect monitorSize = Rect.Empty;
            MonitorHelper.GetMonitorSizeForWindow(this, out monitorSize);
            Log.d(TAG, "SizeChanged() " + e.NewSize + ", MonitorSize: " + monitorSize.Size);

            if (this.FitToMonitor(true, true, e.NewSize) == WindowExtensions.FitToMonitorResult.Resized)
                this.SizeToContentAfterLoad = SizeToContent.Manual;

            if (App.Prefs != null)
            {
                // A zero previous size means the first layout, which is not saved, and the default
                // size is never saved. Example: a new size of 500x432 with TitleBarHeight 32 saves
                // 500x400; the height is clamped at 0.
                if ((e.PreviousSize.Width > 0) && (e.PreviousSize.Height > 0) && (e.NewSize != this.DefaultSize))
                {
                    Size sizeSave = e.NewSize;
                    sizeSave.Height = Math.Max(sizeSave.Height - (double)this.FindResource("TitleBarHeight"), 0);
                    App.Prefs.App.SetWindowSize(this.WindowSizeName, sizeSave);
                }
            }

            if (this.CenterOnSizeChange && this.NavigationLoadCompleted)
            {
                this.CenterOnSizeChange = false;
            }
        }

        /// <summary>
        /// Reuses this window for another page; unlike the constructor, the title is set even when
        /// null or empty. The navigation events then run the same load steps again.
        /// </summary>
        public void ChangeUri(Uri uriPage, String sTitle, PageParameters parameters)
        {
            this.PageUri = uriPage;
            this.Title = sTitle;
            this.Parameters = parameters;
            this.DailogContentFrame.Navigate(this.PageUri);
        }

        /// <summary>
        /// Ctrl with the wheel zooms only when mouse zoom is enabled; a positive Delta zooms in.
        /// </summary>
        private void AcrylicWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (App.Prefs.General.UseMouseZoom)
                    this.ChangeZoom(e.Delta > 0);
            }
        }

        /// <summary>
        /// Ctrl+0 resets the zoom, Ctrl with the plus/equals key zooms in and Ctrl+minus zooms out.
        /// Escape closes only view pages, and it is read from the keyboard state rather than from
        /// e.Key.
        /// </summary>
        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.D0)
                    this.ResetZoom();
                else if (e.Key == Key.OemPlus)
                    this.ChangeZoom(true);
                else if (e.Key == Key.OemMinus)
                    this.ChangeZoom(false);
            }

            if (Keyboard.IsKeyDown(Key.Escape) && (this.PageDialog is BaseViewPage))
                this.Close();
        }

        /// <summary>
        /// Switches to the mini title bar on deactivation unless the page is a picker, option
        /// manager, edit page or dialog. With no page loaded, the bar is always minimized, provided
        /// HideTitleBarOnDeactivate is true.
        /// </summary>
        private void AcrylicWindow_Deactivated(object sender, EventArgs e)
        {
            Log.d(TAG, "AcrylicWindow_Deactivated()");
            bool bHideTitlteBar = true;

            if (this.PageDialog != null)
            {
                if (this.PageDialog.IsPicker || this.PageDialog.IsOptionManager || (this.PageDialog is BaseEditPage) || this.PageDialog.IsDialog)
                    bHideTitlteBar = false;
            }
            
            if (bHideTitlteBar && this.HideTitleBarOnDeactivate)
                this.TitleBarMiniMode = true;
        }

        private void AcrylicWindow_AppIconClicked(object source, AcrylicWindow.AppIconClickedArgs e)
        {
            App.CurrentApp.ShowMainWindow(App.AppWindow.None, 0L);
        }

        /// <summary>
        /// Saves the page's floating-window info, then blocks further persistence and marks the
        /// stored record Enabled = false. This needs a loaded PageDialog. Focus then returns to a
        /// visible owner.
        /// </summary>
        private void AcrylicWindow_CloseButtonClicked(object source, AcrylicWindow.CloseButtonClickedArgs e)
        {
            Log.d(TAG, "AcrylicWindow_CloseButtonClicked()");
            this.PageDialog.SaveFloatingWindowInfo();
            this.PageDialog.IsFloatingPersistenceAllowed = false;
            if (this.PageDialog.FloatingID != Guid.Empty)
            {
                FloatingWindowHelper info = App.Prefs.App.GetFloatingWindowInfo(this.PageDialog.FloatingID);
                if (info != null)
                {
                    info.Enabled = false;
                    App.Prefs.App.SetFloatingWindowInfo(info);
                }
            }

            if (this.Owner is not null && this.Owner.Visibility == Visibility.Visible)
            {
                this.Owner.Focus();
            }
        }

        /// <summary>
        /// Zoom is signalled through property-change names that listeners must recognize; no zoom
        /// value is kept here.
        /// </summary>
        public void ChangeZoom(bool bIncrease)
        {
            if (bIncrease)
                this.OnPropertyChanged("Zoom-Increase");
            else
                this.OnPropertyChanged("Zoom-Decrease");
        }

        public void ResetZoom()
        {
            this.OnPropertyChanged("Zoom-Reset");
        }

        /// <summary>
        /// View pages get OnCancel before the window closes with Result false.
        /// </summary>
        private void SaveCancelMoreControl_Cancel(object sender, RoutedEventArgs e)
        {
            if (this.PageDialog is BaseViewPage)
                ((BaseViewPage)this.PageDialog).OnCancel();

            this.Result = false;
            this.Close();
        }

        /// <summary>
        /// View pages get OnOK before the window closes with Result true.
        /// </summary>
        private void SaveCancelMoreControl_OK(object sender, RoutedEventArgs e)
        {
            if (this.PageDialog is BaseViewPage)
                ((BaseViewPage)this.PageDialog).OnOK();

            this.Result = true;
            this.Close();
        }

        public bool CenterWindowIfNearEdge { get; set; } = false;

        /// <summary>
        /// True when any window edge lies within 50 units of the monitor's edge or beyond it.
        /// Example: a 1920x1080 monitor at 0,0 gives a safe area from 50,50 to 1870,1030, so a
        /// window with Left 30 counts as near an edge.
        /// </summary>
        private bool IsWindowNearEdge
        {
            get
            {
                bool bReturn = false;
                Rect monitorSize = Rect.Empty;
                Rect safeRect = Rect.Empty;
                double dMargin = 50;

                Rect windowBounds = new Rect(this.Left, this.Top, this.Width, this.Height);

                MonitorHelper.GetMonitorSizeForWindow(this, out monitorSize);

                safeRect = new Rect(monitorSize.Left + dMargin, monitorSize.Top + dMargin, monitorSize.Width - (2 * dMargin), monitorSize.Height - (2 * dMargin));

                if (windowBounds.Right > safeRect.Right)
                    bReturn = true;
                if (windowBounds.Left < safeRect.Left)
                    bReturn = true;

                if (windowBounds.Top < safeRect.Top)
                    bReturn = true;
                if (windowBounds.Bottom > safeRect.Bottom)
                    bReturn = true;

                return bReturn;
            }
        }

        private bool CenteredWindowForEdge { get; set; } = false;

        /// <summary>
        /// Skips centering while the page has no laid-out height yet, since the window size would
        /// not reflect its content.
        /// </summary>
        protected override void CenterWindow()
        {
            if (this.PageDialog is not null && this.PageDialog.ActualHeight == 0)
                return;

            base.CenterWindow();
        }

        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Refresh)
                this.Refreshing = true;
        }

        private void ButtonTopOfScreen_Click(object sender, RoutedEventArgs e)
        {
            this.ShowTitleBar = true;
            this.TitleBarMiniMode = false;
        }

        /// <summary>
        /// Keeps a CenterOwner window centered as content sizing grows it, shifting by half the
        /// growth plus ExtraSizeForCenter. Example: width going from 400 to 500 with no extra size
        /// moves Left by 50.
        /// </summary>
        private void AdjustPositionForExtraSize(Size sizeNew, Size sizePrevious)
        {
            // A window that started at or below the screen top is clamped to 0 instead of being
            // pushed above it.
            bool isAboveWindowsTop = this.Top >= 0;

            if (this.SizeToContent == SizeToContent.WidthAndHeight && this.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                this.Left = this.Left - ((sizeNew.Width - sizePrevious.Width) / 2) - this.ExtraSizeForCenter.Width;

                double toScreenTop = this.Top - ((sizeNew.Height - sizePrevious.Height) / 2) - this.ExtraSizeForCenter.Height;

                if (isAboveWindowsTop && toScreenTop < 0)
                {
                    toScreenTop = 0;
                }

                this.Top = toScreenTop;
            }
            else if (this.SizeToContent == SizeToContent.Height && this.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                double toScreenTop = this.Top - ((sizeNew.Height - sizePrevious.Height) / 2) - this.ExtraSizeForCenter.Height;

                if (isAboveWindowsTop && toScreenTop < 0)
                {
                    toScreenTop = 0;
                }

                this.Top = toScreenTop;
            }
            else if (this.SizeToContent == SizeToContent.Width && this.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                this.Left = this.Left - ((sizeNew.Width - sizePrevious.Width) / 2) - this.ExtraSizeForCenter.Width;
            }
        }

        /// <summary>
        /// Escape closes only when CloseOnEscape is set, and then with Result false.
        /// </summary>
        protected override void OnEscape()
        {
            if (this.CloseOnEscape)
            {
                this.Result = false;
                base.OnEscape();
            }
        }

        public bool CloseOnEscape;

        /// <summary>
        /// Invoked with this window as sender and the original event args.
        /// </summary>
        public RoutedEventHandler CustomClicked;
        public RoutedEventHandler CustomRightClicked;
        private void SaveCancelMoreControl_Custom(object sender, RoutedEventArgs e)
        {
            if (this.CustomClicked != null)
                this.CustomClicked(this, e);
        }

        private void SaveCancelMoreControl_CustomRight(object sender, RoutedEventArgs e)
        {
            if (this.CustomRightClicked != null)
                this.CustomRightClicked(this, e);
        }
        public RoutedEventHandler EditClicked;

        /// <summary>
        /// The window is closed before EditClicked is raised, so handlers run after closing.
        /// </summary>
        private void OKEditControl_Edit(object sender, RoutedEventArgs e)
        {
            if (this.PageDialog is BaseViewPage)
                ((BaseViewPage)this.PageDialog).OnOK();

            this.Close();

            if (this.EditClicked != null)
                this.EditClicked(this, e);
        }

        /// <summary>
        /// Closes without changing Result, which stays true unless something set it earlier.
        /// </summary>
        private void OKEditControl_OK(object sender, RoutedEventArgs e)
        {
            if (this.PageDialog is BaseViewPage)
                ((BaseViewPage)this.PageDialog).OnOK();
            this.Close();
        }

        #region Alarms

        /// <summary>
        /// Returns a zero alarm ID when no alarm is found; the record IDs and type then come from
        /// the page, if there is one. sSubject is always returned empty.
        /// </summary>
        private void GetAlarmInfo(out long lAlarmID, out long lID, out long lID2, out BaseTable.RecordType recordType, out string sSubject)
        {
            // Defaults describe an Event with no IDs; the callers act only when the alarm ID ends
            // up positive.
            lAlarmID = 0;
            lID = 0;
            lID2 = 0;
            recordType = BaseTable.RecordType.Event;

            sSubject = "";

            // Check if coming from alarm to get alarmID
            BasePage page = this.PageDialog;
            // First source: an "alarmID" page parameter, whose row supplies the parent IDs and
            // record type; those columns are read as long.
            if (page is not null)
                lAlarmID = page.Parameters.GetLong("alarmID", 0);
            if (lAlarmID > 0)
            {
                using (DataTable tableAlarm = App.DB.Alarms.GetRecord(lAlarmID))
                {
                    if (tableAlarm is not null && tableAlarm.Rows.Count > 0)
                    {
                        DataRow rowAlarm = tableAlarm.Rows[0];
                        lID = (long)rowAlarm["parentId"];
                        lID2 = (long)rowAlarm["parentId2"];
                        recordType = (BaseTable.RecordType)(long)rowAlarm["recordType"];
                    }
                }
            }

                // Next:
                //   Check if coming via meeting from alarm to get alarmID
                if (lID == 0 && page is not null)
                {
                    lID = page.Parameters.GetLong("id", 0);
                    lID2 = page.Parameters.GetLong("internalid", 0);
                    recordType = page.PageRecordType;
                    // The placeholders are filled in order from selectionArgs, with the record
                    // type passed as its numeric value.
                    const  string SQL_WHERE = "parentId=? AND parentId2=? AND recordType=?";
                    string[] selectionArgs = new string[] { lID.ToString(), lID2.ToString(), ((long)recordType).ToString() };
                    using (DataTable tableAlarm = App.DB.Alarms.GetRecords(SQL_WHERE, selectionArgs))
                    {
                        if (tableAlarm is not null && tableAlarm.Rows.Count > 0)
                        {
                            DataRow rowAlarm = tableAlarm.Rows[0];
                            lAlarmID = (long)rowAlarm["_id"];
                        }
                    }
                }
        }

        /// <summary>
        /// Resolves the alarm and dismisses it for events, using both parent IDs, or for tasks.
        /// Other record types and a missing alarm do nothing, and the window always closes.
        /// </summary>
        private void OKEditDismissSnoozeControl_Dismiss(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "OKEditDismissSnoozeControl_Dismiss()");
            long lAlarmID;
            long lID;
            long lID2;
            BaseTable.RecordType recordType;
            string sSubject;
            this.GetAlarmInfo(out lAlarmID, out lID, out lID2, out recordType, out sSubject);

            if (lAlarmID > 0)
            {
                switch (recordType)
                {
                    case BaseTable.RecordType.Event:
                        App.DB.DismissEventAlarm(lID, lID2, lAlarmID);
                        break;
                    case BaseTable.RecordType.Task:
                        App.DB.DismissTaskAlarm(lID, lAlarmID);
                        break;
                }
            }

            this.Close();
        }

        /// <summary>
        /// Snoozes the resolved alarm by the default snooze length and schedules a reminder at that
        /// time. The window closes whether or not an alarm was found.
        /// </summary>
        private void OKEditDismissSnoozeControl_Snooze(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "OKEditDismissSnoozeControl_Snooze()");

            long lAlarmID;
            long lID;
            long lID2;
            BaseTable.RecordType recordType;
            string sSubject;
            this.GetAlarmInfo(out lAlarmID, out lID, out lID2, out recordType, out sSubject);

            if (lAlarmID > 0)
            {
                long lSnoozeTimeMS = App.Prefs.Alarms.SnoozeDefaultMS;
                DateTime dtNow = DateTime.Now;
                // Milliseconds are dropped before adding the snooze. Example: 10:15:42.700 with
                // 300000 ms gives 10:20:42.
                DateTime dtSnooze = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second, 0, DateTimeKind.Local).AddMilliseconds(lSnoozeTimeMS);

                switch (recordType)
                {
                    case BaseTable.RecordType.Event:
                        App.DB.SnoozeEventAlarm(lID, lID2, lSnoozeTimeMS, lAlarmID);
                        break;
                    case BaseTable.RecordType.Task:
                        App.DB.SnoozeTaskAlarm(lID, lSnoozeTimeMS, lAlarmID);
                        break;
                }
                // sSubject is empty from GetAlarmInfo, so the reminder is added with an empty
                // subject.
                App.CurrentApp.AlarmManager.Add(dtSnooze, sSubject);
            }

            this.Close();
        }

        /// <summary>
        /// Offers a picker preset to at least five minutes ahead, rounded up to a multiple of five.
        /// Example: 10:12:30 becomes 10:12, then 10:17, then 10:20; 10:15 becomes 10:20.
        /// </summary>
        private void OKEditDismissSnoozeControl_SnoozeTime(object sender, RoutedEventArgs e)
        {
            DateTime dtNow = DateTime.Now;
            DateTime dtTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, 0, 0, DateTimeKind.Local);
            dtTime = dtTime.AddMinutes(5);
            if (dtTime.Minute % 5 != 0)
                dtTime = dtTime.AddMinutes(5 - (dtTime.Minute % 5));

            DialogDateTimePicker diag = new DialogDateTimePicker();
            diag.Allday = false;
            diag.ShowEndTime = false;
            diag.StartTimeLabel = App.GetString("Alarm");
            diag.Owner = this;
            diag.StartTime = dtTime;
            diag.ShowDialog();

            // Cancelling the picker leaves the window open. Confirming closes it even when no
            // alarm is found.
            if (diag.Result)
            {
                DateTime dtSnooze = diag.StartTime.ToLocalTime();

                long lAlarmID;
                long lID;
                long lID2;
                BaseTable.RecordType recordType;
                string sSubject;
                this.GetAlarmInfo(out lAlarmID, out lID, out lID2, out recordType, out sSubject);

                // The snooze length is the picked time minus the current time in milliseconds. A
                // picked time already past gives a negative value.
                if (lAlarmID > 0)
                switch (recordType)
                {
                    case BaseTable.RecordType.Event:
                        App.DB.Alarms.SnoozeEventAlarm(App.DB.Events, App.DB.InternalEvents, lAlarmID, lID, lID2, (long)(dtSnooze - dtNow).TotalMilliseconds);
                        break;
                    case BaseTable.RecordType.Task:
                        App.DB.Alarms.SnoozeTaskAlarm(App.DB.Tasks, lAlarmID, lID, (long)(dtSnooze - dtNow).TotalMilliseconds);
                        break;
                }

                this.Close();
            }
        }

        #endregion Alarms

        /// <summary>
        /// Logs each focus move, using the element's Name or, when that is blank, its ToString().
        /// </summary>
        private void DialogWindow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            string strOldFocus = null;
            string strNewFocus = null;

            if (e.OldFocus is FrameworkElement)
                strOldFocus = ((FrameworkElement)e.OldFocus).Name;
            if (string.IsNullOrWhiteSpace(strOldFocus) && e.OldFocus is not null)
                strOldFocus = e.OldFocus.ToString();

            if (e.NewFocus is FrameworkElement)
                strNewFocus = ((FrameworkElement)e.NewFocus).Name;
            if (string.IsNullOrWhiteSpace(strNewFocus) && e.NewFocus is not null)
                strNewFocus = e.NewFocus.ToString();

            Log.d(TAG, "GotKeyboardFocus() " + strOldFocus + " -> " + strNewFocus);
        }

        private void AcrylicWindow_Activated(object sender, EventArgs e)
        {
            Log.d(TAG, "AcrylicWindow_Activated()");
        }
    }
}
