using System;
using System.Net;
using System.Text.RegularExpressions;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Recognises notes stored as HTML and reduces them to plain text.
    /// </summary>
    public static class HtmlHelper
    {
        private static readonly Regex TagRegex = new Regex(@"<\s*/?\s*[a-zA-Z][a-zA-Z0-9]*(\s[^<>]*)?/?\s*>", RegexOptions.Compiled);
        private static readonly Regex ScriptStyleRegex = new Regex(@"<\s*(script|style|head)\b[^>]*>.*?<\s*/\s*\1\s*>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex CommentRegex = new Regex(@"<!--.*?-->", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex LineBreakRegex = new Regex(@"<\s*br\s*/?\s*>|<\s*/\s*(p|div|li|tr|h[1-6])\s*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// True when the text holds at least one HTML tag.
        /// </summary>
        public static bool IsHTML(string sText)
        {
            if (string.IsNullOrWhiteSpace(sText))
                return false;
            return TagRegex.IsMatch(sText);
        }

        /// <summary>
        /// Drops comments, scripts, styles and tags, turns line and block ends into line breaks and
        /// decodes entities. Lines end in "\r\n"; trailing blank lines are removed.
        /// </summary>
        public static string StripHTML(string sHTML)
        {
            if (string.IsNullOrEmpty(sHTML))
                return sHTML;

            string sText = sHTML.Replace("\r\n", "\n").Replace("\r", "\n");
            // Source line breaks are layout only in HTML.
            sText = sText.Replace("\n", " ");
            sText = CommentRegex.Replace(sText, "");
            sText = ScriptStyleRegex.Replace(sText, "");
            sText = LineBreakRegex.Replace(sText, "\n");
            sText = TagRegex.Replace(sText, "");
            sText = WebUtility.HtmlDecode(sText).Replace('\u00A0', ' ');

            string[] lines = sText.Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = lines[i].Trim();

            return string.Join("\r\n", lines).TrimEnd('\r', '\n');
        }
    }
}
