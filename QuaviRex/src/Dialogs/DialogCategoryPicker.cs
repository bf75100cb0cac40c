/*
 * Wraps a category picker control in a dialog: the caller sets SelectedCategoryList and
 * MultiSelect, the dialog passes them to the control on load, then records the control's outcome
 * and closes. The caller reads Result and SelectedCategoryList afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogCategoryPicker.xaml
    /// </summary>
    public partial class DialogCategoryPicker : BaseDialog
    {
        public string SelectedCategoryList { get; set; }
        public bool MultiSelect = false; // default

        public bool Result = false;

        public DialogCategoryPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Values are copied on Loaded rather than in the constructor, so values set after
        /// construction still reach the control.
        /// </summary>
        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CategoryPickerControl.SelectedCategoryList = SelectedCategoryList;
            CategoryPickerControl.MultiSelect = MultiSelect;
        }

        private void CategoryPicker_CategoriesSelected(object source, Controls.CategoryPicker.CategoriesSelectedArgs e)
        {
            // Only a confirmed pick replaces the list, so cancelling leaves the caller's original
            // selection in place.
            if (e.Result)
            {
                SelectedCategoryList = e.SelectedCategoryList;
            }

            Result = e.Result;
            Close();
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = false;
                Close();
                // Marking the key handled stops Escape from reaching the child control.
                e.Handled = true;
            }
        }
    }
}
