using QuaviRex.Dialogs;
using System.Windows;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Edits a location: its name here, the address parts in the fields dialog. It works on a copy
    /// and hands it over as Location when OK ends the edit.
    /// </summary>
    public partial class LocationEditControl : LocationEditBaseControl
    {
        private LocationInfo Editing = new LocationInfo();

        public LocationEditControl()
        {
            InitializeComponent();
            TextBlockName.Text = App.GetString("Name");
            TextBlockAddress.Text = App.GetString("Location");
            ButtonFields.Content = App.GetString("Edit");
            ButtonClear.Content = App.GetString("Clear");
            ButtonOK.Content = App.GetString("OK");
            ButtonCancel.Content = App.GetString("Cancel");
        }

        protected override void OnLocationChanged()
        {
            // The edit continues on a copy, so Cancel leaves the caller's object untouched.
            if (Location != null && !ReferenceEquals(Location, Editing))
                Editing = Location.Clone();
            UpdateFields();
        }

        private void UpdateFields()
        {
            TextBoxName.Text = Editing.Name;
            TextBlockAddressText.Text = Editing.GetLocationText(false, true);
        }

        private void ButtonFields_Click(object sender, RoutedEventArgs e)
        {
            Editing.Name = TextBoxName.Text;

            DialogLocationEditFields dialog = new DialogLocationEditFields();
            dialog.Owner = Window.GetWindow(this);
            dialog.Location = Editing;
            dialog.ShowDialog();
            // The fields dialog changes the object it was given.
            if (dialog.Result)
                UpdateFields();
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            Editing = new LocationInfo();
            UpdateFields();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Editing.Name = TextBoxName.Text;
            Location = Editing;
            RaiseLocationSelected(true);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseLocationSelected(false);
        }
    }
}
