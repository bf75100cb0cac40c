using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviRex.Extensions
{
    public static class TextBoxExtensions
    {
        /// <summary>
        /// PreviewTextInput filter for whole numbers: the typed text is refused (e.Handled) unless
        /// the text it would produce is a number, or a lone minus sign when lMin is negative,
        /// whose value lies within lMin..lMax on its own side of zero (partial input below a
        /// positive minimum is allowed, so typing can continue).
        /// </summary>
        public static void VerifyNumber(this TextBox textBox, TextCompositionEventArgs e, long lMin, long lMax)
        {
            if (textBox == null || e == null)
                return;

            string sText = textBox.Text ?? "";
            int iStart = textBox.SelectionStart;
            int iLength = textBox.SelectionLength;
            if (iStart < 0 || iStart > sText.Length)
                iStart = sText.Length;
            if (iStart + iLength > sText.Length)
                iLength = sText.Length - iStart;
            string sNew = sText.Substring(0, iStart) + e.Text + sText.Substring(iStart + iLength);

            if (sNew.Length == 0)
                return;
            if (sNew == "-")
            {
                e.Handled = lMin >= 0;
                return;
            }

            long lValue;
            if (!long.TryParse(sNew, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out lValue))
            {
                e.Handled = true;
                return;
            }
            if (lValue >= 0 ? lValue > lMax : lValue < lMin)
                e.Handled = true;
        }
    }
}
