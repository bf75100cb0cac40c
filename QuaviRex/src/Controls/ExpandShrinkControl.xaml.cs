/*
 * Shows a shrink button and an expand button and re-raises their clicks as the control's own
 * Shrink and Expand events, passing the control as sender. The two visibility properties notify
 * bindings through PropertyChanged. Making the control its own DataContext lets its XAML bind to
 * them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for ExpandShrinkControl.xaml
    /// </summary>
    public partial class ExpandShrinkControl : UserControl, INotifyPropertyChanged
    {
        public event RoutedEventHandler? Shrink;
        public event RoutedEventHandler? Expand;

        private Visibility _ShrinkVisibility = Visibility.Visible;
        private Visibility _ExpandVisibility = Visibility.Visible;

        public event PropertyChangedEventHandler? PropertyChanged;

        public Visibility ShrinkVisibility
        {
            get
            {
                return this._ShrinkVisibility;
            }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                this._ShrinkVisibility = value;
                this.OnPropertyChanged(nameof(ShrinkVisibility));
            }
        }
        public Visibility ExpandVisibility
        {
            get
            {
                return this._ExpandVisibility;
            }
            set
            {
                this._ExpandVisibility = value;
                OnPropertyChanged(nameof(ExpandVisibility));
            }
        }

        public ExpandShrinkControl()
        {
            InitializeComponent();

            // Without this, bindings in the control's XAML would resolve against an inherited
            // DataContext instead of these properties.
            this.DataContext = this;
        }

        private void ButtonShrink_Click(object sender, RoutedEventArgs e)
        {
            if (this.Shrink != null)
            {
                this.Shrink(this, e);
            }
        }

        private void ButtonExpand_Click(object sender, RoutedEventArgs e)
        {
            if (this.Expand != null)
            {
                this.Expand(this, e);
            }
        }

        private void OnPropertyChanged(string sField)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(sField));
            }
        }

    }
}
