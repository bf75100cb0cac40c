/*
 * Task editing page that hands its XAML controls to the shared TaskEditPage base through
 * overridden properties, so the base's editing logic works on this layout's subject, template,
 * note, rich note and save/cancel controls; on load it can also fill subject autocomplete.
 */
using QuaviRex.Controls;
using Microsoft.Win32;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

namespace QuaviRex.Pages.TaskPages
{
    /// <summary>
    /// Interaction logic for TaskEditPage2019.xaml
    /// </summary>
    public partial class TaskEditPage2019 : TaskEditPage
    {
        /// <summary>
        /// Relative URI of this page's XAML, returned as SelfUri for navigation.
        /// </summary>
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TaskPages/TaskEditPage2019.xaml", UriKind.Relative);

        private const string TAG = nameof(TaskEditPage2019);

        protected override Uri SelfUri
        {
            get { return NAVIGATE_URI; }
        }

        protected override TopBarControl TopBarControl
        {
            // This layout supplies no top bar control to the base.
            get { return null; }
        }

        protected override string PageDisplayName
        {
            get { return App.GetString("DejaTasks"); }
        }

        protected override SaveCancelMoreControl SaveCancelMore
        {
            get { return SaveCancelMoreControl; }
        }

        protected override Control FocusInitial
        {
            get { return TextBoxSubject; }
        }

        protected override TextBox TemplateNameControl
        {
            get { return TextBoxTemplate; }
        }

        protected override TextBox NoteFieldControl
        {
            get { return TextBoxNote; }
        }

        protected override RichTextBox RichNoteFieldControl
        {
            get { return RichTextBoxNote; }
        }

        protected override HtmlEditControls RichNoteFieldEditControl
        {
            get { return RichTextBoxEditControls; }
        }

        public TaskEditPage2019()
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Base loading runs first; the subject box then gets the MRUSubject preference as its
            // delimited suggestion list only when autocomplete is enabled.
            if (Prefs.General.UseAutocomplete)
            {
                TextBoxSubject.AutoCompleteItemsDelimited = Prefs.Tasks.MRUSubject;
            }
        }
    }
}
