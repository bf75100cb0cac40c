using System.Windows;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Edits the postal parts of a location one field each. OK writes them into the same
    /// LocationInfo object it was given (a new one when it had none).
    /// </summary>
    public partial class LocationEditFieldsControl : LocationEditBaseControl
    {
        public LocationEditFieldsControl()
        {
            InitializeComponent();
            TextBlockName.Text = App.GetString("Name");
            TextBlockCompany.Text = App.GetString("Company");
            TextBlockStreet.Text = App.GetString("Street");
            TextBlockCity.Text = App.GetString("City");
            TextBlockState.Text = App.GetString("State");
            TextBlockZip.Text = App.GetString("Zip");
            TextBlockCountry.Text = App.GetString("Country");
            ButtonOK.Content = App.GetString("OK");
            ButtonCancel.Content = App.GetString("Cancel");
        }

        protected override void OnLocationChanged()
        {
            LocationInfo location = Location ?? new LocationInfo();
            TextBoxName.Text = location.Name;
            TextBoxCompany.Text = location.Company;
            TextBoxStreet.Text = location.Street;
            TextBoxCity.Text = location.City;
            TextBoxState.Text = location.State;
            TextBoxZip.Text = location.Zip;
            TextBoxCountry.Text = location.Country;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            LocationInfo location = Location;
            if (location == null)
            {
                location = new LocationInfo();
                Location = location;
            }
            location.Name = TextBoxName.Text;
            location.Company = TextBoxCompany.Text;
            location.Street = TextBoxStreet.Text;
            location.City = TextBoxCity.Text;
            location.State = TextBoxState.Text;
            location.Zip = TextBoxZip.Text;
            location.Country = TextBoxCountry.Text;
            RaiseLocationSelected(true);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseLocationSelected(false);
        }
    }
}
