using QuaviRex.Database;
using static QuaviRex.Database.Userfields;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.ContactPages
{
    /// <summary>
    /// Interaction logic for ContactEditCustomFieldsPage.xaml
    /// </summary>
    public partial class ContactEditCustomFieldsPage : BaseEditTabPage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/ContactPages/ContactEditCustomFieldsPage.xaml", UriKind.Relative);
        private const string TAG = "ContactEditCustomFieldsPage";

        protected override Uri SelfUri => NAVIGATE_URI;

        /// <summary>
        /// Builds a new list on every read, in field order, with 9 grids normally and 20 when
        /// fields 10 to 20 are supported. UpdateGridLayout depends on this order to fill the
        /// columns.
        /// </summary>
        public List<Grid> GridUserFields
        {
            get
            {
                List<Grid> grids = new List<Grid>();
                grids.Add(GridUser1);
                grids.Add(GridUser2);
                grids.Add(GridUser3);
                grids.Add(GridUser4);
                grids.Add(GridUser5);
                grids.Add(GridUser6);
                grids.Add(GridUser7);
                grids.Add(GridUser8);
                grids.Add(GridUser9);

                if (Product.IsUser10_20Supported) {
                    grids.Add(GridUser10);
                    grids.Add(GridUser11);
                    grids.Add(GridUser12);
                    grids.Add(GridUser13);
                    grids.Add(GridUser14);
                    grids.Add(GridUser15);
                    grids.Add(GridUser16);
                    grids.Add(GridUser17);
                    grids.Add(GridUser18);
                    grids.Add(GridUser19);
                    grids.Add(GridUser20);
                }

                return grids;
            }
        }

        private ContactEditPage ContactPage => (ContactEditPage)this.ParentEditPage;

        public List<FieldType> FieldTypes { get { return ContactPage?.FieldTypes; } }
        public List<List<string>> FieldValues { get { return ContactPage?.FieldValues; } }


        public ContactEditCustomFieldsPage()
        {
            // The labels are the contact custom-field names (set up in the settings) unless the
            // contact has its own.
            Resources["CustomLabelConverter"] = new Converters.CustomLabelConverter() { RecordType = BaseTable.RecordType.Contact };
            InitializeComponent();
            // Runs once at construction, so the layout follows the product setting in effect when
            // the page is created.
            UpdateGridLayout();
        }

        public void UpdateGridLayout()
        {
            // With fields 10 to 20 supported, the layout from the XAML is kept unchanged.
            if (Product.IsUser10_20Supported)
                return;

            // If we're not supporting the extended fields, hide them and move the remaining user fields to the 2 column format
            for (int i = 10; i <= 20; i++)
                ((Grid)FindName("GridUser" + i)).Visibility = Visibility.Collapsed;
            var grids = GridUserFields;
            var gridsLeft = new List<Grid>();
            var gridsRight = new List<Grid>();
            // The left column takes the extra grid when the count is odd; for 9 grids that is 4 +
            // 1 = 5 on the left and 4 on the right.
            int nColumn1Count = (grids.Count / 2) + (grids.Count % 2);  // We want to split in two, but if there are uneven, put extra one in the first column
            int iRow = 0;
            foreach (Grid grid in grids) {
                if (gridsLeft.Count < nColumn1Count)
                    gridsLeft.Add(grid);
                else
                    gridsRight.Add(grid);
            }

            // Update the grid layout
            iRow = 0;
            foreach (Grid grid in gridsLeft) {
                Grid.SetRow(grid, iRow++);
                Grid.SetColumn(grid, 0);
            }
            iRow = 0;
            foreach (Grid grid in gridsRight) {
                Grid.SetRow(grid, iRow++);
                // Column 2 rather than 1; column 1 of the parent grid presumably separates the two
                // columns.
                Grid.SetColumn(grid, 2);
            }
        }

        /// <summary>
        /// The field types and choices come from the edit page, known once it hands over the record.
        /// </summary>
        protected override void OnRecordLoaded()
        {
            base.OnRecordLoaded();
            OnPropertyChanged("FieldValues");
            OnPropertyChanged("FieldTypes");
        }

        /// <summary>
        /// After the user field definitions are managed, the names and types are refreshed on the
        /// contact page and both bindings are re-raised so the controls pick up the new lists.
        /// </summary>
        private void UserFieldEditControl_ManageCompleted(object sender, EventArgs e)
        {
            // Set the list of field names/types to use
            ContactPage.RefreshUserFieldInfo();
            OnPropertyChanged("FieldValues");
            OnPropertyChanged("FieldTypes");
        }
    }
}
