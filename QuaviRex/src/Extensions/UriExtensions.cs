using System;

namespace QuaviRex.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// True when both addresses name the same page: the same text, ignoring case and a leading
        /// "/", and with bIgnoreQuery also ignoring what follows '?' or '#'.
        /// </summary>
        public static bool IsPageEqual(this Uri uri, Uri other, bool bIgnoreQuery)
        {
            if (uri == null || other == null)
                return uri == other;
            return string.Equals(PagePart(uri, bIgnoreQuery), PagePart(other, bIgnoreQuery), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Returns the address with "name=value" added to its query.</summary>
        public static Uri AddParameter(this Uri uri, string name, object value)
        {
            string s = uri.OriginalString;
            s += (s.Contains("?") ? "&" : "?") + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            return new Uri(s, uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
        }

        /// <summary>The value of a query parameter of the address, or null when it has none.</summary>
        public static string GetParameterValue(this Uri uri, string name)
        {
            string s = uri.OriginalString;
            int i = s.IndexOf('?');
            if (i < 0)
                return null;
            foreach (string pair in s.Substring(i + 1).Split('#')[0].Split('&'))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase))
                    return eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return null;
        }

        private static string PagePart(Uri uri, bool bIgnoreQuery)
        {
            string s = uri.OriginalString;
            if (bIgnoreQuery)
            {
                int i = s.IndexOfAny(new[] { '?', '#' });
                if (i >= 0)
                    s = s.Substring(0, i);
            }
            return s.TrimStart('/');
        }
    }
}
