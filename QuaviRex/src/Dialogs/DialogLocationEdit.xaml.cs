/*
 * Modal window that hosts LocationEditControl for editing a LocationInfo. The caller sets Location
 * after construction, and the control receives it when the window loads. The control's
 * LocationSelected event closes the window with Result set, and Location is replaced with the
 * control's value only when Result is true. Escape closes with Result false.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    public partial class DialogLocationEdit : BaseDialog
    {
        public bool Result { get; set; }
        public LocationInfo Location { get; set; }

        public DialogLocationEdit()
        {
            InitializeComponent();
            // The floating theme is used, but LightBackgroundTransparent is swapped for its
            // non-transparent counterpart before the theme resources are loaded into this window.
            GeneralPrefs.ThemeOption theme = App.Prefs.General.ThemeFloating;
            if (theme == GeneralPrefs.ThemeOption.LightBackgroundTransparent)
            {
                theme = GeneralPrefs.GetNonTransparentTheme (theme);
            }
            App.CurrentApp.LoadTheme (theme, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, this.Resources, true);
        }


        private void AcrylicWindow_Loaded (object sender, RoutedEventArgs e)
        {
            // Passed on at load because the constructor takes no location, so Location can only
            // have been set after construction.
            this.LocationEditControl.Location = this.Location;
        }

        private void LocationEditControl_LocationSelected (object source, LocationEditControl.LocationSelectedArgs e)
        {
            this.Result = e.Result;
            // On a false result Location keeps the value the caller passed in.
            if (this.Result == true)
            {
                this.Location = this.LocationEditControl.Location;
            }
            this.Close();
        }

        private void AcrylicWindow_PreviewKeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Result = false;
                this.Close();
                // Marks the key handled so the Escape press goes no further.
                e.Handled = true;
            }
        }
    }
}
