/*
 * The 2019 deal edit page: it binds DealEditPage's control hooks to its XAML controls and supplies
 * its own URI and default size.
 */
namespace QuaviRex.Pages.DealPages
{
    /// <summary>
    /// Interaction logic for DealEditPage2019.xaml
    /// </summary>
    public partial class DealEditPage2019 : DealEditPage
    {
        private const string TAG = "DealEditPage2019";

        public static readonly System.Uri NAVIGATE_URI = new System.Uri("/Pages/DealPages/DealEditPage2019.xaml", System.UriKind.Relative);

        protected override System.Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        protected override Controls.SaveCancelMoreControl SaveCancelMore
        {
            get { return SaveCancelMoreControl; }
        }

        protected override System.Windows.Controls.Control FocusInitial
        {
            get { return TextBoxSubject; }
        }

        protected override System.Windows.Controls.TextBox TemplateNameControl
        {
            get { return TextBoxTemplate; }
        }

        protected override System.Windows.Controls.TextBox NoteFieldControl
        {
            get { return TextBoxNote; }
        }

        protected override System.Windows.Controls.RichTextBox RichNoteFieldControl
        {
            get { return RichTextBoxNote; }
        }

        protected override Controls.HtmlEditControls RichNoteFieldEditControl
        {
            get { return RichTextBoxEditControls; }
        }

        public static System.Windows.Size DefaultSize
        {
            get
            {
                // A height of 0 makes Show size the window to its content height, with a fixed
                // width of 600.
                return new System.Windows.Size(600.0d, 0.0d);
            }
        }

        #region Constructor, Load, etc.

        public DealEditPage2019()
        {
            InitializeComponent();

            // SaveRecord passes this type to SaveAttachmentItems when it saves attachments.
            PageRecordType = Database.BaseTable.RecordType.Deal;
        }

        override protected void OnLoaded()
        {
            base.OnLoaded();

            if (Prefs.General.UseAutocomplete)
            {
                // Suggestions come from the subject history that SaveRecord updates.
                this.TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Deals.MRUSubject;
            }
        }

        #endregion
    }
}
