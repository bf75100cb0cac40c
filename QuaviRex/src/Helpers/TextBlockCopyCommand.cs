/*
 * Copies text from the TextBlock a context menu was opened on to the clipboard, as an ICommand
 * whose parameter must be that ContextMenu. It tries three sources in order and stops at the first
 * non-blank result: the GetCopyText extension, the block's Text, then the NavigateUri of its
 * Hyperlink inlines. If anything in the attempt throws, the error is logged and one retry is made
 * with SetDataObject after a short pause.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using QuaviRex.Extensions;

namespace QuaviRex.Helpers
{
    public class TextBlockCopyCommand : ICommand
    {
        private const string TAG = "TextBlockCopyCommand";

        /// <summary>
        /// CanExecute always returns true, so there is never a change to raise and the empty
        /// accessors simply discard subscribers.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            string copyText = null;
            try
            {
                // ContextMenu with TextBlock source
                ContextMenu menu = parameter as ContextMenu;
                if (menu != null)
                {
                    TextBlock tb = menu.PlacementTarget as TextBlock;
                    if (tb != null)
                    {
                        copyText = tb.GetCopyText();
                        if (string.IsNullOrWhiteSpace(copyText))
                        {
                            copyText = tb.Text;
                        }
                        // Only direct children of Inlines are checked, so a Hyperlink nested
                        // inside a Span or Bold is not reached; two links give "uriA", a newline,
                        // then "uriB".
                        if (string.IsNullOrWhiteSpace(copyText) && tb.Inlines.Count > 0)
                        {
                            // find any hyperlinks in the TextBlock and grab the URLs
                            copyText = "";
                            foreach (Inline t in tb.Inlines)
                            {
                                if (t != null && t is Hyperlink && ((Hyperlink)t).NavigateUri != null)
                                {
                                    // URLs are placed one per line.
                                    if (copyText.Length > 0)
                                    {
                                        copyText += Environment.NewLine;
                                    }
                                    copyText += ((Hyperlink)t).NavigateUri.OriginalString;
                                }
                            }
                        }

                        // A blank or whitespace-only result leaves the clipboard untouched.
                        if (!string.IsNullOrWhiteSpace(copyText))
                        {
                            // tell the clipboard about our copy text
                            Clipboard.SetText(copyText);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The retry uses whatever copyText held when the exception occurred, after a 100
                // ms pause; passing true asks the clipboard to keep the data after the application
                // exits.
                Log.e(TAG, "Execute()", err);
                try
                {
                    Thread.Sleep(100);
                    Clipboard.SetDataObject(copyText, true);
                }
                catch (Exception e2)
                {
                    Log.e(TAG, "Execute() SetDataObject()", e2);
                }
            }
        }

        public TextBlockCopyCommand() { }
    }
}
