/*
 * Keeps the bound HtmlData string, the WebBrowser that shows it and the RichTextBox in step,
 * moving content between them through the system clipboard. A new HtmlData value is navigated into
 * the browser. Once it loads, the browser's whole document is copied and pasted into the rich text
 * box. An edit in the rich text box runs the other way: its content is pasted into the browser,
 * copied back out as clipboard HTML and written to HtmlData. The UpdatingRTF and UpdatingHTML
 * flags mark these internal writes so that neither direction starts the other.
 */
using mshtml;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Interaction logic for HtmlEditControl.xaml
    /// </summary>
    public partial class HtmlEditControl : UserControl
    {
        private const string TAG = nameof(HtmlEditControl);
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(nameof(ReadOnly), typeof(bool), typeof(HtmlEditControl), new PropertyMetadata(false));
        /// <summary>
        /// Binds two-way by default, so HTML written back after an edit reaches the bound source;
        /// every change goes through HtmlDataChanged.
        /// </summary>
        public static readonly DependencyProperty HtmlDataProperty = DependencyProperty.Register(nameof(HtmlData), typeof(string), typeof(HtmlEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, HtmlDataChanged));

        /// <summary>
        /// True while the browser's content is pasted into the rich text box, so
        /// RichTextRtf_TextChanged ignores the change raised by that paste.
        /// </summary>
        private bool UpdatingRTF;
        /// <summary>
        /// True while an edit is written to HtmlData, so HtmlDataChanged does not navigate the
        /// browser again and restart the round trip.
        /// </summary>
        private bool UpdatingHTML;

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public string HtmlData
        {
            get { return (string)GetValue(HtmlDataProperty); }
            set { SetValue(HtmlDataProperty, value); }
        }

        public HtmlEditControl()
        {
            InitializeComponent();
        }

        private void LoadHtml()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Null or blank HTML navigates nothing, which leaves the browser's current page in
                // place.
                if (!string.IsNullOrWhiteSpace(HtmlData))
                {
                    WebBrowserHtml.NavigateToString(HtmlData);
                }

            }));
        }

        /// <summary>
        /// Raised after each NavigateToString finishes loading.
        /// </summary>
        private void WebBrowserHtml_LoadCompleted(object sender, NavigationEventArgs e)
        {
            
            if (this.WebBrowserHtml.Document is HTMLDocument doc)
            {
                if (doc.body is HTMLBody body)
                {
                    // these 3 settings allow users to type into empty WPF browsers
                    body.contentEditable = "true";
                    var cur = body.currentStyle;
                    var sty = body.style;
                }

                Clipboard.Clear();
                doc.execCommand("SelectAll", false, Type.Missing);
                doc.execCommand("Copy", false, Type.Missing);
                var b = Clipboard.GetText(TextDataFormat.Rtf);

                UpdatingRTF = true;
                // Selecting everything first makes the paste replace the old content instead of
                // inserting into it.
                RichTextRtf.SelectAll();
                RichTextRtf.Paste();
                UpdatingRTF = false;
            }
           
        }

        private static void HtmlDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HtmlEditControl path)
                path.HtmlDataChanged();
        }

        private void HtmlDataChanged()
        {
            if (UpdatingHTML)
                return;

            LoadHtml();
        }

        private void RichTextRtf_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (UpdatingRTF)
                return;

            // Queued on the dispatcher so the clipboard round trip runs after the current text
            // change has finished.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Clipboard.Clear();
                RichTextRtf.SelectAll();
                RichTextRtf.Copy();

                if (this.WebBrowserHtml.Document is HTMLDocument doc)
                {
                    doc.execCommand("SelectAll", false, Type.Missing);
                    doc.execCommand("Paste", false, Type.Missing);

                    doc.execCommand("SelectAll", false, Type.Missing);
                    doc.execCommand("Copy", false, Type.Missing);
                    // Text in the HTML clipboard format begins with a header of version and offset
                    // lines before the markup itself.
                    var text = Clipboard.GetText(TextDataFormat.Html);

                    // Clears the SelectAll highlight left in the browser.
                    doc.selection.empty();

                    if (text != null)
                    {
                        // Cutting at <!DOCTYPE removes that header; if no doctype is found,
                        // HtmlData keeps its old value.
                        var startOffset = text.IndexOf("<!DOCTYPE", StringComparison.InvariantCultureIgnoreCase);

                        if (startOffset >= 0)
                        {
                            text = text.Substring(startOffset);
                            UpdatingHTML = true;
                            HtmlData = text;
                            UpdatingHTML = false;
                        }
                    }
                }
            }));
        }
    }
}
