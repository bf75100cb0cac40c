/*
 * Shows a color choice dialog that closes as soon as the embedded picker reports a selected index,
 * keeping that index with Result true; Escape closes it with Result false.
 */
using QuaviRex.Controls;
using QuaviRex.Extensions;
using System.Windows;
using System.Windows.Input;
using static QuaviRex.Controls.ColorPicker;

namespace QuaviRex.Dialogs
{
    public partial class DialogColorPicker : BaseDialog
    {
        public bool Result { get; set; }
        /// <summary>
        /// Unless a caller sets it, this stays -1 until a selection arrives, so -1 after closing
        /// means nothing was chosen.
        /// </summary>
        public int SelectedColorIndex { get; set; } = -1;

        public DialogColorPicker()
        {
            InitializeComponent();
        }

        private void AcrylicWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ColorPickerControl_OnSelectedColorIndex(object source, SelectedColorIndexArgs e)
        {
            this.SelectedColorIndex = e.SelectedColorIndex;
            Result = true;
            Close();
        }

        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Result = false;
                Close();
                e.Handled = true;
            }
        }
    }
}
