/*
 * Shows a release-notes page from the application folder in an embedded browser inside a modal
 * dialog. ShowReleaseNotes opens the dialog only when the notes file exists. On load, the
 * ReleaseNotes property reads the file once, replaces the app-name heading placeholder with the
 * app name and build number, and the result is handed to the browser as a string. Links clicked in
 * the page are cancelled in the browser and opened with Utility.LaunchBrowserURL instead.
 */
using System;
using System.IO;
using System.Text;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Drawing.Printing;
using QuaviRex.Prefs;


namespace QuaviRex.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogReleaseNotes.xaml
    /// </summary>
    public partial class DialogReleaseNotes : BaseDialog
    {
        private const string TAG = "DialogReleaseNotes";
        public DialogReleaseNotes()
        {
            InitializeComponent();
            DataContext = this;
        }

        private string _ReleaseNotes = null;
        public string ReleaseNotes
        {
            get
            { 
                // Lazy load: the file is read once and cached, but if it is missing the field
                // stays null and the file is checked again on the next get.
                if (_ReleaseNotes == null)
                {
                    string strVersion = App.GetString("AppName");
                    strVersion += " (" + App.BuildNumber.ToString() + ")";

                    if (File.Exists(ReleaseNotesFile))
                    {
                        _ReleaseNotes = Utility.FileToString(ReleaseNotesFile);
                    }
                    if (_ReleaseNotes != null)
                    {
                        // Fills the heading placeholder: with build 512, "<h2>AppName</h2>"
                        // becomes "<h2>" plus the localized app name plus " (512)</h2>"; a file
                        // without that exact placeholder is left unchanged.
                        _ReleaseNotes = _ReleaseNotes.Replace("<h2>AppName</h2>", "<h2>" + strVersion + "</h2>");
                    }
                }
                return _ReleaseNotes;
            }
        }

        private static string ReleaseNotesFile
        {
            get
            {
                // A fixed file name in the application folder; ShowReleaseNotes and the
                // ReleaseNotes property both check and read this path.
                return System.IO.Path.Combine(App.AppPath, "releasenotes.txt");
            }
        }

        #region PUBLIC


        public static void ShowReleaseNotes(Window owner)
        {
            if (File.Exists(ReleaseNotesFile))
            {
                Log.d(TAG, "ShowReleaseNotes()");
                DialogReleaseNotes dlg = new DialogReleaseNotes();

                if (owner != null)
                {
                    // Assigning Owner can throw, so a failure is only logged and the dialog is
                    // still shown; CenterOwner is set either way.
                    try
                    {
                        dlg.Owner = owner;
                    }
                    catch (Exception ex)
                    {
                        Log.d(TAG, "ShowReleaseNotes()", ex);
                    }
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.ShowDialog();
            }
            else 
                Log.d(TAG, "ShowReleaseNotes() Release notes file does not exist (" + ReleaseNotesFile + ")");
        }

        #endregion PUBLIC

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Null, empty or whitespace-only notes leave the browser blank, and the dialog stays
            // open until OK is clicked.
            if (!String.IsNullOrWhiteSpace(ReleaseNotes))
            {
                Browser.NavigateToString(ReleaseNotes);
            }
            else
                Log.d(TAG, "Window_Loaded() No release notes available, closing dialog");

        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Navigations that have a Uri are cancelled and handed to the external browser, so the
            // embedded page never leaves the notes; navigations with a null Uri are let through.
            if (e.Uri != null)
            {
                e.Cancel = true;
                Utility.LaunchBrowserURL(e.Uri.ToString());
            }

        }
    }


}
