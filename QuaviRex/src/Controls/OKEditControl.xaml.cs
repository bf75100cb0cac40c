/*
 * Wraps an Edit and an OK button and re-raises each button's click as a control-level event, with
 * this control as sender, so a host subscribes here rather than to the inner buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for OKEditControl.xaml
    /// </summary>
    public partial class OKEditControl : UserControl
    {
        public event RoutedEventHandler Edit;
        public event RoutedEventHandler OK;

        public OKEditControl()
        {
            InitializeComponent();
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            if (Edit != null)
                Edit(this, e);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (OK != null)
                OK(this, e);
        }
    }

}
