/*
 * Copies text to the Windows clipboard, ignoring null or blank text. A failed SetText is retried
 * once through SetDataObject, and a second failure is only logged, so callers never receive a
 * clipboard exception.
 */
using QuaviRex.Database;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace QuaviRex.Helpers
{
    public static class ClipboardHelper
    {
        private const string TAG = nameof(ClipboardHelper);

        public static void SetText(string sText)
        {
            if (string.IsNullOrWhiteSpace(sText))
                return;
            try
            {
                Log.d(TAG, "SetText() " + sText);
                Clipboard.SetText(sText);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "SetText()", ex);
                // the above can sometimes fail with: COMException: OpenClipboard Failed
                // from here: https://stackoverflow.com/questions/35136021/using-clipboard-settext-sometimes-gets-a-comexception
                try
                {
                    // Passing true asks the clipboard to keep the text after the application
                    // exits.
                    Clipboard.SetDataObject(sText, true);
                }
                catch (Exception ex2)
                {
                    Log.e(TAG, "SetDataObject()", ex2);
                    // The text is logged again so the failed content can still be recovered from
                    // the debug log.
                    Log.d(TAG, "Text: " + sText);
                }
            }
        }
    }
}
