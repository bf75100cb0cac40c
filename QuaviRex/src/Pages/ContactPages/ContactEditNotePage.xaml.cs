/*
 * Provides the note tab of a contact editor. It exposes the plain note box, the rich note box and
 * its edit controls, takes HTML note support from the parent ContactEditPage, and asks that parent
 * to insert a date-time stamp into the plain note.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using QuaviRex.Extensions;
using QuaviRex.Database;
using QuaviRex.Helpers;
using QuaviRex.Controls;
using QuaviRex.Dialogs;

namespace QuaviRex.Pages.ContactPages
{
    public partial class ContactEditNotePage : BaseEditTabPage
    {
        private const string TAG = "ContactEditNotePage";

        public static readonly Uri NAVIGATE_URI = new Uri(UriList.DEJA_PAGE_START + UriList.DEJA_PAGE_CONTACT_EDIT_NOTE, UriKind.Relative);
        protected override Uri SelfUri { get { return NAVIGATE_URI; } }

        /// <summary>
        /// Casts the base ParentEditPage, so this tab only works under a ContactEditPage; any other
        /// parent throws InvalidCastException on first use.
        /// </summary>
        private ContactEditPage ContactPage { get { return (ContactEditPage)this.ParentEditPage; } }

        public bool IsHTMLNoteSupported { get { return this.ContactPage.IsHTMLNoteSupported; } }

        public TextBox NoteFieldControl { get { return Note; } }
        public RichTextBox RichNoteFieldControl { get { return RichTextBoxNote; } }
        public HtmlEditControls RichNoteFieldEditControl { get { return RichTextBoxEditControls; } }

        public ContactEditNotePage()
        {
            InitializeComponent();
        }

        private void ButtonDateAndTime_Click(object sender, RoutedEventArgs e)
        {
            ContactPage.AddDateTimeStamp(79, Note);
        }

        private void Note_LayoutUpdated(object sender, EventArgs e)
        {
            // On Remote Desktop the option to set TextWrapping="Wrap" gets clobbered, this forces it to reset
            if (Note.IsVisible && Note.TextWrapping != TextWrapping.Wrap)
            {
                // LayoutUpdated fires on every layout pass, so the check keeps the write to the
                // passes where the wrap setting has actually been lost.
                Note.TextWrapping = TextWrapping.Wrap;
            }
        }
    }
}
