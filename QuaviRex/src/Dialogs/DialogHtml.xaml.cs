/*
 * Modal window that reads an HTML file once and renders it in its embedded browser, handing every
 * link the user follows to the external browser instead. ShowHelp opens it for help.txt in the
 * application folder, centered on the owner when one is given and on the screen otherwise.
 */
using QuaviRex.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace QuaviRex.Dialogs
{
    public partial class DialogHtml : BaseDialog
    {
        private const string TAG = "DialogHtml";

        public string HtmlFile { get; set; }
        /// <summary>
        /// Cache for HtmlText; null means the file has not been read yet.
        /// </summary>
        private string _HtmlText = null;

        public DialogHtml (string sHtmlFile)
        {
            InitializeComponent();
            this.HtmlFile = sHtmlFile;
            this.DataContext = this;
        }

        public string HtmlText
        {
            get
            {
                // Reads the file on first access only; later reads return the cached text even if
                // the file has changed since.
                if (_HtmlText == null)
                {
                    _HtmlText = Utility.FileToString (this.HtmlFile);
                }
                return _HtmlText;
            }
        }


        private void Window_Loaded (object sender, RoutedEventArgs e)
        {
            this.Browser.NavigateToString (this.HtmlText);
        }

        private void ButtonOK_Click (object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Navigations that carry a Uri are cancelled and opened in the external browser, so a
        /// clicked link never replaces the shown content; a navigation without a Uri goes ahead.
        /// </summary>
        private void Browser_Navigating (object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null)
            {
                e.Cancel = true;
                Utility.LaunchBrowserURL (e.Uri.ToString());
            }
        }


        static public void ShowHelp (Window owner)
        {
            string sFile = Path.Combine (App.AppPath, "help.txt");
            // If help.txt is missing no window is shown; only a debug log line is written.
            if (File.Exists (sFile))
            {
                Log.d(TAG, "ShowHelp()");
                DialogHtml dlg = new DialogHtml (sFile);
                if (owner != null)
                {
                    dlg.Owner = owner;
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // Blocks until the help window closes.
                dlg.ShowDialog();
            }
            else
            {
                Log.d(TAG, "ShowHelp() failed, file does not exist");
            }
        }

    }
}
