/*
 * Holds a checked flag plus two label-and-symbol pairs, and exposes the pair that matches the flag
 * as Text and Emoji. Changing IsChecked runs OnIsCheckedChanged, which raises PropertyChanged for
 * Text and Emoji so that bindings read those computed properties again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    public partial class ToggleButtonWithImage : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Binds two-way by default, so a binding from outside receives toggled state without
        /// setting Mode explicitly.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleButtonWithImage), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnIsCheckedChanged)));

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButtonWithImage toggle = d as ToggleButtonWithImage;
            if (toggle != null)
                toggle.OnIsCheckedChanged();
        }
        /// <summary>
        /// Text and Emoji are plain getters, not dependency properties, so bindings see a new value
        /// only when these notifications are raised.
        /// </summary>
        private void OnIsCheckedChanged()
        {
            OnPropertyChanged("Text");
            OnPropertyChanged("Emoji");
        }

        /// <summary>
        /// False selects the NotChecked members and true selects the Checked ones. With the
        /// defaults, unchecked gives "Not Enabled" with "O" and checked gives "Enabled" with "X".
        /// </summary>
        public string Text { get { if (IsChecked == false) return TextNotChecked; else return TextChecked; } }
        public string Emoji { get { if (IsChecked == false) return EmojiNotChecked; else return EmojiChecked; } }

        /// <summary>
        /// The four text and symbol properties have no change callbacks, so only a change to
        /// IsChecked announces Text and Emoji.
        /// </summary>
        public static readonly DependencyProperty TextNotCheckedProperty =
           DependencyProperty.Register("TextNotChecked", typeof(string), typeof(ToggleButtonWithImage), new PropertyMetadata("Not Enabled"));

        public string TextNotChecked
        {
            get
            {
                return (string)GetValue(TextNotCheckedProperty);
            }
            set
            {
                SetValue(TextNotCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty TextCheckedProperty =
           DependencyProperty.Register("TextChecked", typeof(string), typeof(ToggleButtonWithImage), new PropertyMetadata("Enabled"));

        public string TextChecked
        {
            get
            {
                return (string)GetValue(TextCheckedProperty);
            }
            set
            {
                SetValue(TextCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty EmojiNotCheckedProperty =
           DependencyProperty.Register("EmojiNotChecked", typeof(string), typeof(ToggleButtonWithImage), new PropertyMetadata("O"));

        public string EmojiNotChecked
        {
            get
            {
                return (string)GetValue(EmojiNotCheckedProperty);
            }
            set
            {
                SetValue(EmojiNotCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty EmojiCheckedProperty =
           DependencyProperty.Register("EmojiChecked", typeof(string), typeof(ToggleButtonWithImage), new PropertyMetadata("X"));

        public string EmojiChecked
        {
            get
            {
                return (string)GetValue(EmojiCheckedProperty);
            }
            set
            {
                SetValue(EmojiCheckedProperty, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ToggleButtonWithImage()
        {
            InitializeComponent();
        }

        private void OnPropertyChanged(string sName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
        }
    }
}
