using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Controls
{
    /// <summary>
    /// The note field of the view pages: shows the text of TextView read-only, since it may be a
    /// shortened form of the note and must not be stored back. The pages change the note through
    /// TextBoxControl (date stamps) and store it themselves. Pages with HTML notes show
    /// RichTextBoxControl instead of TextBoxControl.
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextViewProperty = DependencyProperty.Register("TextView", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(null));
        public string TextView
        {
            get { return (string)GetValue(TextViewProperty); }
            set { SetValue(TextViewProperty, value); }
        }

        /// <summary>
        /// Set by code while it restyles the rich text (search highlighting), so handlers of the
        /// rich box's TextChanged can tell that change from an edit by the user.
        /// </summary>
        public bool SuppressTextChanged { get; set; }

        public TextBox TextBoxControl
        {
            get { return TextBoxNote; }
        }

        public RichTextBox RichTextBoxControl
        {
            get { return RichTextBoxNote; }
        }

        public EditableTextBlock()
        {
            InitializeComponent();
        }
    }
}
