/*
 * Shows a message-only wait box with an optional cancel button. The owner is attached only when it
 * is visible, and the theme is loaded into the window's own resources when it loads. Cancel does
 * not close the box; it raises CancelClick so the caller decides what happens next.
 */
using System;
using System.Windows;
using QuaviRex.Helpers;
using SourceChord.FluentWPF;

namespace QuaviRex.Dialogs
{
    public partial class DialogDelayBox : BaseDialog
    {
        private const string TAG = "DialogDelayBox";

        public static readonly DependencyProperty ShowCancelButtonProperty = DependencyProperty.Register(
            "ShowCancelButton", typeof(bool), typeof(DialogDelayBox), new PropertyMetadata(false));

        public bool ShowCancelButton
        {
            get
            {
                return (bool)GetValue(ShowCancelButtonProperty);
            }
            set
            {
                SetValue(ShowCancelButtonProperty, value);
            }
        }
        

        public event RoutedEventHandler CancelClick;

        private string _Message;

        /// <summary>
        /// Raises a change notification so the bound text updates when the message changes while
        /// the box is open.
        /// </summary>
        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                OnPropertyChanged("Message");
            }
        }

        public DialogDelayBox()
        {
            InitializeComponent();
            DataContext = this;
        }

        public DialogDelayBox(string sMessage, Window owner) : this()
        {
            Log.d(TAG, "DialogDelayBox(" + sMessage + ")");

            Message = sMessage;
            
            try
            {
                // WPF rejects an Owner that has not been shown yet, so a hidden owner is skipped
                // and the box opens unowned.
                if (owner != null && owner.IsVisible)
                {
                    this.Owner = owner;
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "DialogDelayBox() setting owner", ex);
            }
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.Prefs != null)
            {
                // The floating theme is mapped to a non-transparent variant, so this box never
                // uses the transparent themes.
                Prefs.GeneralPrefs.ThemeOption theme = QuaviRex.Prefs.GeneralPrefs.GetNonTransparentTheme(App.Prefs.General.ThemeFloating);
                App.CurrentApp.LoadTheme(theme, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, Resources, true);
            }
            else
            {
                // Fixed light, modern theme when preferences are not available yet.
                App.CurrentApp.LoadTheme(QuaviRex.Prefs.GeneralPrefs.ThemeOption.LightBackground, QuaviRex.Prefs.GeneralPrefs.SideMenuColorOption.LightBackground, QuaviRex.Prefs.GeneralPrefs.DisplayStyleOption.Modern, Resources, true);
            }
        }

        /// <summary>
        /// Only notifies subscribers; closing the box is up to them.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "ButtonCancel_Click()");
            if(CancelClick!=null)
            {
                CancelClick(this, e);
            }            
        }

        /// <summary>
        /// While the cancel button shows, MinHeight only ratchets upward: with MinHeight 100, a
        /// height of 140 raises it to 140, and a later 120 leaves it at 140.
        /// </summary>
        private void BaseDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(ShowCancelButton)
            {
                if(e.NewSize.Height > MinHeight)
                {
                    MinHeight = e.NewSize.Height;
                }
            }
        }
    }
}
