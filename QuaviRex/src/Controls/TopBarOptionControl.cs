using QuaviRex.Helpers;

namespace QuaviRex.Controls
{
    /// <summary>
    /// Names for stock top-bar options, as the search page adds them; each maps to a
    /// TopBarHelper ID. Refresh and Default have no stock entry of their own, so
    /// TopBarHelper.Add adds nothing for them.
    /// </summary>
    public static class TopBarOptionControl
    {
        public static class Options
        {
            public const int Refresh = -1;
            public const int Default = -2;
            public const int Search = TopBarHelper.TOPBAR_ID_SEARCH;
            public const int CategoryFilter = TopBarHelper.TOPBAR_ID_CATEGORY_FILTER;
        }
    }
}
