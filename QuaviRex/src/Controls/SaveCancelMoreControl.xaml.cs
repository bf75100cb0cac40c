using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// The bottom bar of edit pages and dialogs: More/Less on the left, an optional custom button
    /// on each side, Cancel and OK on the right.
    /// </summary>
    public partial class SaveCancelMoreControl : SaveCancelMoreBaseControl
    {
        public static readonly DependencyProperty VisibilityCancelProperty = DependencyProperty.Register("VisibilityCancel", typeof(Visibility), typeof(SaveCancelMoreControl), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilityCancel
        {
            get { return (Visibility)GetValue(VisibilityCancelProperty); }
            set { SetValue(VisibilityCancelProperty, value); }
        }

        public static readonly DependencyProperty OKButtonEnabledProperty = DependencyProperty.Register("OKButtonEnabled", typeof(bool), typeof(SaveCancelMoreControl), new PropertyMetadata(true));
        public bool OKButtonEnabled
        {
            get { return (bool)GetValue(OKButtonEnabledProperty); }
            set { SetValue(OKButtonEnabledProperty, value); }
        }

        public static readonly DependencyProperty CustomButtonEnabledProperty = DependencyProperty.Register("CustomButtonEnabled", typeof(bool), typeof(SaveCancelMoreControl), new PropertyMetadata(false));
        public bool CustomButtonEnabled
        {
            get { return (bool)GetValue(CustomButtonEnabledProperty); }
            set { SetValue(CustomButtonEnabledProperty, value); }
        }

        public static readonly DependencyProperty CustomButtonTextProperty = DependencyProperty.Register("CustomButtonText", typeof(string), typeof(SaveCancelMoreControl), new PropertyMetadata(null));
        public string CustomButtonText
        {
            get { return (string)GetValue(CustomButtonTextProperty); }
            set { SetValue(CustomButtonTextProperty, value); }
        }

        public static readonly DependencyProperty CustomButtonRightEnabledProperty = DependencyProperty.Register("CustomButtonRightEnabled", typeof(bool), typeof(SaveCancelMoreControl), new PropertyMetadata(false));
        public bool CustomButtonRightEnabled
        {
            get { return (bool)GetValue(CustomButtonRightEnabledProperty); }
            set { SetValue(CustomButtonRightEnabledProperty, value); }
        }

        public static readonly DependencyProperty CustomButtonRightTextProperty = DependencyProperty.Register("CustomButtonRightText", typeof(string), typeof(SaveCancelMoreControl), new PropertyMetadata(null));
        public string CustomButtonRightText
        {
            get { return (string)GetValue(CustomButtonRightTextProperty); }
            set { SetValue(CustomButtonRightTextProperty, value); }
        }

        /// <summary>
        /// Raised with this control as sender; with no subscriber a click does nothing.
        /// </summary>
        public event RoutedEventHandler Cancel;
        public event RoutedEventHandler OK;
        public event RoutedEventHandler Custom;
        public event RoutedEventHandler CustomRight;

        public override TextBlock TextBlockMoreControl
        {
            get { return TextBlockMore; }
        }

        public SaveCancelMoreControl()
        {
            InitializeComponent();
            ButtonOK.Content = App.GetString("OK");
            ButtonCancel.Content = App.GetString("Cancel");
            // The label names the state a click switches to.
            TextBlockMore.Text = App.GetString(MoreMode == MoreModeOption.More ? "Less" : "More");
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel?.Invoke(this, e);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            OK?.Invoke(this, e);
        }

        private void ButtonCustom_Click(object sender, RoutedEventArgs e)
        {
            Custom?.Invoke(this, e);
        }

        private void ButtonCustomRight_Click(object sender, RoutedEventArgs e)
        {
            CustomRight?.Invoke(this, e);
        }
    }
}
