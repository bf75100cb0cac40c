/*
 * Modal window that hosts LocationEditFieldsControl for a LocationInfo the caller assigns. The
 * control gets it when the window loads, and its LocationSelected event closes the window with
 * Result copied from the event. Location is not reassigned afterwards. Escape closes with Result
 * false.
 */
using QuaviRex.Controls;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Prefs;
using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    public partial class DialogLocationEditFields : BaseDialog
    {
        public bool Result { get; set; }
        public LocationInfo Location { get; set; }

        public DialogLocationEditFields()
        {
            InitializeComponent();
            // LightBackgroundTransparent is swapped for its non-transparent theme before the theme
            // resources are loaded into this window.
            GeneralPrefs.ThemeOption theme = App.Prefs.General.ThemeFloating;
            if (theme == GeneralPrefs.ThemeOption.LightBackgroundTransparent)
            {
                theme = GeneralPrefs.GetNonTransparentTheme (theme);
            }
            App.CurrentApp.LoadTheme (theme, App.Prefs.General.SideMenuColor, App.Prefs.General.DisplayStyle, this.Resources, true);
        }


        private void AcrylicWindow_Loaded (object sender, RoutedEventArgs e)
        {
            this.LocationEditFieldsControl.Location = this.Location;
        }

        /// <summary>
        /// Only Result is taken from the event; Location stays as the caller assigned it.
        /// </summary>
        private void LocationEditFieldsControl_LocationSelected (object source, LocationEditFieldsControl.LocationSelectedArgs e)
        {
            this.Result = e.Result;
            this.Close();
        }

        private void AcrylicWindow_PreviewKeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Result = false;
                this.Close();
                // Stops the Escape press from being processed further.
                e.Handled = true;
            }
        }

    }
}
