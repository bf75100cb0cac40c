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
