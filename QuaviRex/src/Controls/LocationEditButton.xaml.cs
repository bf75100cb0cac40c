using QuaviRex.Dialogs;
using System.Windows;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Shows a location on a button; a click opens the location editor, and a confirmed edit
    /// replaces Location and raises LocationSelected.
    /// </summary>
    public partial class LocationEditButton : LocationEditBaseControl
    {
        public LocationEditButton()
        {
            InitializeComponent();
            OnLocationChanged();
        }

        protected override void OnLocationChanged()
        {
            string sText = Location?.GetLocationText(true, false);
            TextBlockLocation.Text = string.IsNullOrWhiteSpace(sText) ? App.GetString("Location") : sText;
        }

        private void ButtonLocation_Click(object sender, RoutedEventArgs e)
        {
            DialogLocationEdit dialog = new DialogLocationEdit();
            dialog.Owner = Window.GetWindow(this);
            dialog.Location = Location;
            dialog.ShowDialog();
            if (dialog.Result)
            {
                Location = dialog.Location;
                RaiseLocationSelected(true);
            }
        }
    }
}
