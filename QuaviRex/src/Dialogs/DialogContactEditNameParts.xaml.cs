/*
 * Edits a contact's name parts in a form bound to the window itself. The caller fills the
 * properties, shows the dialog and then reads Result: true after OK with FullName rebuilt from the
 * parts, false after Cancel or Escape.
 */
using QuaviRex.Database;
using SourceChord.FluentWPF;
using System.Windows;
using System.Windows.Input;

namespace QuaviRex.Dialogs
{
    public partial class DialogContactEditNameParts : BaseDialog
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public string Nickname { get; set; }

        public string FileAs { get; set; }

        public string FullName { get; set; }

        public bool Result { get; set; }

        /// <summary>
        /// The form binds straight to this window's properties, once shown: the caller sets them
        /// before showing the dialog.
        /// </summary>
        public DialogContactEditNameParts()
        {
            InitializeComponent();
            Loaded += (sender, e) => DataContext = this;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {            
            Result = false;
            Close();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // FullName is composed only from first, middle and last name, prefix and suffix;
            // Nickname and FileAs do not feed into it.
            FullName = Contacts.CreateFullName(FirstName, MiddleName, LastName, Prefix, Suffix);

            Result = true;
            Close();
        }

        /// <summary>
        /// Escape is caught in the preview phase and marked handled, so it closes with Result false
        /// and goes no further.
        /// </summary>
        private void AcrylicWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Escape)
            {
                Result = false;
                Close();
                e.Handled = true;
            }
        }
    }
}
