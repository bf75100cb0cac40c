/*
 * Re-raises five button clicks (edit, OK, dismiss, snooze, snooze time) as events of the same
 * names. Each passes this control as sender and the original routed args unchanged, so a host
 * handles the buttons by subscribing to this control rather than to its XAML buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for OKEditDismissSnoozeControl.xaml
    /// </summary>
    public partial class OKEditDismissSnoozeControl : UserControl
    {
        public event RoutedEventHandler Edit;
        public event RoutedEventHandler OK;
        public event RoutedEventHandler Dismiss;
        public event RoutedEventHandler Snooze;
        public event RoutedEventHandler SnoozeTime;

        public OKEditDismissSnoozeControl()
        {
            InitializeComponent();
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // The null check means a click with no subscriber does nothing instead of throwing.
            if (Edit != null)
                Edit(this, e);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (OK != null)
                OK(this, e);
        }

        private void ButtonDismiss_Click(object sender, RoutedEventArgs e)
        {
            if (Dismiss != null)
                Dismiss(this, e);
        }

        private void ButtonSnooze_Click(object sender, RoutedEventArgs e)
        {
            if (Snooze != null)
                Snooze(this, e);
        }
        
        /// <summary>
        /// SnoozeTime is a separate event from Snooze, so a host can tell the snooze-time button
        /// apart from the plain snooze button.
        /// </summary>
        private void ButtonSnoozeTime_Click(object sender, RoutedEventArgs e)
        {
            if (SnoozeTime != null)
                SnoozeTime(this, e);
        }
    }

}
