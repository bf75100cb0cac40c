/*
 * Shows the template files in a list and lets the user add, edit, delete and test them, either
 * inside a host window or as its own modal dialog. The constructor sets the page as its own
 * DataContext, and the commands call private handlers that act on the ListView selection. After
 * each change, Refresh clears the cached list and raises a property change, so the binding reads a
 * fresh list from TemplateHelper. Files ending in .docx open in Word with a mail-merge data file
 * built from recent contacts; other files open in the template edit dialog.
 */
using QuaviRex.Controls;
using QuaviRex.Dialogs;
using QuaviRex.Helpers;
using QuaviRex.Pages.ContactPages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using static QuaviRex.Helpers.TemplateHelper;

namespace QuaviRex.Pages.TemplatePages
{
    public partial class TemplateListPage : BasePage
    {
        public static readonly Uri NAVIGATE_URI = new Uri("/Pages/TemplatePages/TemplateListPage.xaml", UriKind.Relative);
        const string TAG = "TemplateListPage";
        protected override Uri SelfUri => NAVIGATE_URI;
        protected override TopBarControl TopBarControl => null;
        protected override string PageDisplayName => App.GetString("Templates");
        protected ListView ListControl
        {
            get
            {
                return ListViewRecords;
            }
        }
        /// <summary>
        /// Cached list for the binding; null means the next read of ListTemplates reloads it.
        /// </summary>
        private List<TemplateFile> _ListTemplates;
        private ContextMenu _AddContextMenu;
        public List<TemplateFile> ListTemplates
        {
            get
            {
                // Loads lazily, so clearing the field in Refresh is enough to force a reload.
                if (_ListTemplates == null)
                {
                    _ListTemplates = TemplateHelper.AllTemplateFiles;
                }
                return _ListTemplates;
            }
            
        }

        public override double OpacityPage
        {
            get
            {
                // As a dialog the page is fully opaque; otherwise it uses the base page's value.
                if (IsDialog)
                {
                    return 1;
                }
                return base.OpacityPage;
            }
        }

        public ContextMenu AddContextMenu
        {
            get
            {
                // Stays null when Word is not installed, so no add menu is offered. Otherwise it
                // is built once with a plain text item and a Word item and then reused.
                if (_AddContextMenu == null && MicrosoftWordHelper.IsInstalled)
                {
                    _AddContextMenu = new ContextMenu();

                    MenuItem item = null;
                    item = new MenuItem();
                    item.Header = App.GetString("TextDocument");
                    item.Click += MenuAddTextDocument;
                    _AddContextMenu.Items.Add(item);

                    item = new MenuItem();
                    item.Header = App.GetString("WordDocument");
                    item.Click += MenuAddWordDocument;
                    _AddContextMenu.Items.Add(item);
                }
                return _AddContextMenu;
            }
        }

        public System.Windows.Input.ICommand DeleteCommand { get; set; }
        public System.Windows.Input.ICommand EditCommand { get; set; }
        public System.Windows.Input.ICommand AddCommand { get; set; }
        public System.Windows.Input.ICommand TestTemplateCommand { get; set; }

        public TemplateListPage()
        {
            InitializeComponent();

            // Lets the XAML bind to the command properties and to ListTemplates on this page.
            DataContext = this;

            DeleteCommand = new FunctionCommand(() => { OnDeleteSelection(); });
            EditCommand = new FunctionCommand(() => { OnEditSelected(); });
            AddCommand = new FunctionCommand(() => { OnAddRecord(); });
            TestTemplateCommand = new FunctionCommand(() => { OnTestTemplateSelected(); });
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Puts focus on the list as soon as the page has loaded.
            ListControl.Focus();
        }
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click with no selection passes null, which OnEditRecord logs and ignores.
            OnEditRecord(ListControl.SelectedItem as TemplateFile);
        }

        private void OnDeleteSelection()
        {
            List<TemplateFile> listTemplates = new List<TemplateFile>();

            // Keeps only TemplateFile entries from a multi-selection, so other item types are
            // skipped.
            foreach (object item in ListControl.SelectedItems)
            {
                if (item is TemplateFile)
                {
                    listTemplates.Add(item as TemplateFile);
                }
            }
            OnDeleteRecords(listTemplates);
        }

        private void OnEditSelected()
        {
            TemplateFile template = ListControl.SelectedItem as TemplateFile;
            if (template != null)
            {
                OnEditRecord(template);
            }
        }
        private void OnAddRecord()
        {
            AddTextDocument();
        }

        private void OnEditRecord(TemplateFile template)
        {
            if (template == null)
            {
                Log.e(TAG, "OnEditRecord() failed, invalid template");
                return;
            }
            // The comparison ignores case, so "Letter.DOCX" also goes to Word. That path refreshes
            // the list itself when Word's background task ends, which is why no Refresh follows it
            // here.
            if (Path.GetExtension(template.FileName).Equals(".docx", StringComparison.InvariantCultureIgnoreCase))
            {
                AddOrEditWordDocument(template.FileName);
            }
            else
            {
                TemplateEditPage.ShowAsDialog(ParentWindow, template?.FileName);
                Refresh();
            }
        }

        private void OnDeleteRecord(TemplateFile template)
        {
            if (template == null)
            {
                Log.e(TAG, "OnDeleteRecord() failed, invalid template");
                return;
            }

            // Asks for confirmation using the template's name; the file is deleted and the list
            // reloaded only on Yes.
            if (DialogPrompt.Show(App.GetString("DeleteConfirmation", template.Name, null, null), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
            {
                template.Delete();
                Refresh();
            }
        }

        private void OnDeleteRecords(List<TemplateFile> listTemplates)
        {
            // An empty or null list does nothing, and a single item reuses the per-item prompt
            // that shows its name.
            if (listTemplates == null || listTemplates.Count == 0)
            {
                return;
            }
            if (listTemplates.Count == 1)
            {
                OnDeleteRecord(listTemplates[0]);
                return;
            }

            // With several items the prompt shows the count instead, e.g. "3" for three selected
            // templates. All of them are deleted and the list is reloaded once.
            if (DialogPrompt.Show(App.GetString("DeleteConfirmationMultiple", listTemplates.Count.ToString(), null, null), DialogPrompt.PromptType.YesNo) == DialogPrompt.PromptResult.Yes)
            {
                foreach (TemplateFile template in listTemplates)
                {
                    template.Delete();
                }
                Refresh();
            }
        }

        private void Close()
        {
            // Closes the host window; both the OK button and the Escape key end here.
            ParentWindow.Close();
        }

        #region Public Static Methods

        /// <summary>
        /// Both sides are positive, so ShowAsDialog chooses manual sizing.
        /// </summary>
        public static Size DefaultSize => new Size(450, 400);

        #endregion
        
        #region Event Handlers

        void SaveAddEditDelete_OK(object sender, EventArgs e)
        {
            Close();
        }

        void SaveAddEditDelete_Add(object sender, EventArgs e)
        {
            TemplateEditPage.ShowAsDialog(ParentWindow, null);
            Refresh();
        }

        void SaveAddEditDelete_Edit(object sender, EventArgs e)
        {
            OnEditSelected();
        }

        void SaveAddEditDelete_Delete(object sender, EventArgs e)
        {
            // The Delete button acts only on the single SelectedItem, while DeleteCommand goes
            // through the whole multi-selection.
            OnDeleteRecord(ListControl.SelectedItem as TemplateFile);
        }
        #endregion

        #region Public Static Methods

        public static void ShowAsDialog(Window owner)
        {
            Size size = DefaultSize;
            // Chooses how the window sizes itself from whichever dimensions are positive. With
            // 450×400 both are set, giving Manual; a 0 width with a 400 height would give Height.
            SizeToContent sizeToContent =
                size.Width > 0 && size.Height > 0 ? SizeToContent.Manual
                : (size.Width > 0 ? SizeToContent.Width
                : (size.Height > 0 ? SizeToContent.Height : SizeToContent.WidthAndHeight));

            PageParameters pp = new PageParameters();
            // Passes the dialog parameter with the value 1 to the page through the window.
            pp[PARAMETER_IS_DIALOG] = 1L;
            DialogWindow window = new DialogWindow(NAVIGATE_URI, App.GetString("Templates"), pp, sizeToContent, size, null);
            // Falls back to the application's main window when no owner is given, so the dialog
            // still has a parent.
            if (owner != null)
            {
                window.Owner = owner;
            }
            else if (App.CurrentApp.MainWindow != null)
            {
                window.Owner = App.CurrentApp.MainWindow;
            }

            window.CenterWindowIfNearEdge = true;

            window.ShowInTaskbar = true;
            window.HideTitleBarOnDeactivate = false;

            // Blocks until the user closes the window.
            window.ShowDialog();
        }
        #endregion

        #region Private Methods

        private void BasePage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                OnEscape();
                // Marks the key as handled so Escape goes no further once the window is closing.
                e.Handled = true;
            }
        }

        protected void OnEscape()
        {
            Close();
        }

        private void Refresh()
        {
            _ListTemplates = null;
            OnPropertyChanged("ListTemplates");
        }

        private void OnTestTemplateSelected()
        {
            OnTestTemplate(ListControl.SelectedItem as TemplateFile);
        }

        private void OnTestTemplate(TemplateFile templateFile)
        {
            if (templateFile == null)
            {
                return;
            }
            // contactId stays 0 if the picker is cancelled or the first id fails to parse, and
            // then nothing is processed. Only the first of the semicolon-separated ids is used,
            // e.g. "12;40" tests contact 12.
            string sContactIds = null;
            List<string> contactIds = null;
            long contactId = 0;
            TemplateResult templateResult = null;
            if (ContactListPage.ShowPickerDialog(ParentWindow, null, out sContactIds, false, ContactPages.ContactType.Contact))
            {
                contactIds = QuaviRex.Database.BaseTable.ToList(sContactIds, ';');
                if (contactIds != null && contactIds.Count > 0)
                {
                    long.TryParse(contactIds[0], out contactId);
                }
            }
            if (contactId > 0)
            {
                // Loads the template contents before processing them for the chosen contact.
                templateFile.Load();
                templateResult = TemplateHelper.Process(templateFile, contactId);
                if (templateResult != null)
                {
                    string sResult = "";

                    // Joins the parts with a line break, e.g. "Subject: Hi\r\nBody: Dear Ann". The
                    // file is written and opened only when the body is non-blank, so a result with
                    // only a subject shows nothing.
                    if (!string.IsNullOrWhiteSpace(templateResult.Subject))
                    {
                        sResult = "Subject: " + templateResult.Subject;

                    }
                    if (!string.IsNullOrWhiteSpace(templateResult.Body))
                    {
                        if (sResult.Length > 0)
                        {
                            sResult += "\r\n";
                        }
                        sResult += "Body: " + templateResult.Body;
                    
                        // Each test overwrites the same file in AppDataPath. Process.Start then
                        // opens it with the program registered for .txt files.
                        string filePath = Path.Combine(App.AppDataPath, @"template_test.txt");
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        Utility.StringToFileUTF8(filePath, sResult);

                        System.Diagnostics.Process.Start(filePath);
                    }
                }
            }
        }

        private void MenuAddTextDocument(object sender, RoutedEventArgs e)
        {
            AddTextDocument();
        }

        private void MenuAddWordDocument(object sender, RoutedEventArgs e)
        {
            AddOrEditWordDocument();
        }

        private void AddTextDocument()
        {
            TemplateEditPage.ShowAsDialog(ParentWindow, null);
            Refresh();
        }

        private void AddOrEditWordDocument(string sFileName = null)
        {
            // With Word absent this returns at once, so .docx templates cannot be added or edited.
            if (!MicrosoftWordHelper.IsInstalled)
            {
                return;
            }

            bool? dialogResult = null;

            // A new document needs a name first. The save dialog starts in TemplatesPath, and
            // cancelling leaves dialogResult not true, so nothing else runs.
            if (string.IsNullOrWhiteSpace(sFileName))
            {
                Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
                saveDialog.Filter = "Word File|*.docx";
                saveDialog.DefaultExt = ".docx";
                saveDialog.InitialDirectory = App.TemplatesPath;
                dialogResult = saveDialog.ShowDialog(ParentWindow);
                if (dialogResult.HasValue && dialogResult.Value == true)
                {
                    sFileName = saveDialog.FileName;
                }
            }
            else
            {
                // An existing file skips the dialog and goes straight to launching Word.
                dialogResult = true;
            }
            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                // The wait box is shown and the sample data file is written on the UI thread
                // before Word starts.
                DialogDelayBox delayBox = new DialogDelayBox(App.GetString("LaunchingWord"), ParentWindow);
                delayBox.Show();
                CreateSampleContactData(SampleContactDataFileName);

                // Word starts on a background thread so the UI stays responsive. Launch errors are
                // logged, and the wait box is closed and the list refreshed through the Dispatcher
                // either way, because UI objects need the UI thread.
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        MicrosoftWordHelper.LaunchWordWithMailMerge(SampleContactDataFileName, sFileName);
                    }
                    catch (Exception ex)
                    {
                        Log.e(TAG, "LaunchWordWithMailMerge()", ex);
                    }
                    Dispatcher.BeginInvoke(new Action(() => 
                    {
                        delayBox.Close();
                        Refresh();
                    }));
                });
            }
        }
        /// <summary>
        /// Writes up to 10 contacts, newest by modifiedHH first, as CSV in the column order of
        /// TemplateHelper.ContactFields, for Word's mail merge. It returns true once the file is
        /// written. If no table comes back the CSV string stays null and the file is still written,
        /// and any exception is logged and gives false.
        /// </summary>
        private bool CreateSampleContactData(string sFileName)
        {
            bool bResult = false;
            string sCsv = null;
            try
            {
                using (System.Data.DataTable contacts = App.DB.Contacts.GetRecords(QuaviRex.Database.Contacts.Fields.ALL_FIELDS, null, null, "modifiedHH DESC", null, 10, 0))
                {
                    if (contacts != null)
                    {
                        App.DB.Contacts.AddConvertedFields(contacts);
                        foreach (System.Data.DataRow row in contacts.Rows)
                        {
                            string notes = row["notes"] as string;
                            if (notes != null && notes.Length > 1000)
                            {
                                // Cuts long notes to their first 1000 characters, e.g. a
                                // 2500-character note keeps 1000.
                                row["notes"] = notes.Substring(0, 1000);
                            }
                        }
                        sCsv = QuaviRex.Helpers.ImportExportHelper.Export(contacts, QuaviRex.Helpers.TemplateHelper.ToImportExportFieldList(QuaviRex.Helpers.TemplateHelper.ContactFields));
                    }
                    else
                    {
                        Log.d(TAG, "CreateSampleContactData() Failed to read first 10 contact records");
                    }
                }
                File.WriteAllText(sFileName, sCsv);
                Log.d(TAG, "CreateSampleContactData()\r\n" + sCsv);
                bResult = true;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "CreateSampleContactData()", ex);
            }

            return bResult;
        }


        /// <summary>
        /// Built from a localized resource string plus "SampleData.csv" inside AppDataPath; the
        /// same path is written by CreateSampleContactData and passed to Word.
        /// </summary>
        private string SampleContactDataFileName
        {
            get
            {
                return Path.Combine(App.AppDataPath, App.GetString("DejaContacts") + "SampleData.csv");
            }
        }
        #endregion
    }
}
