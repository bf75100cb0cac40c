using System.Windows;

namespace QuaviRex.Extensions
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// A handy method to determine if one view object is contained within another parent view, meaning it is visually within the 
        /// bounds of the parent view on the viewscreen.  If bMatchIfSame is true, then the child is considered within the parent if it
        /// is the view for the parent.  If false, even if the parent and child are the same, then the method still returns false, because
        /// the child cannot be within itself.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="view"></param>
        /// <param name="bMatchIfSame"></param>
        /// <returns></returns>
        public static bool IsViewWithinView(this FrameworkElement parent, FrameworkElement view, bool bMatchIfSame = true)
        {
            if (parent == null || view == null) return false;
            if (parent == view) { return bMatchIfSame; }
            bool bFound = false;
            // Walks only the logical Parent chain, so elements inside templates, which have no
            // logical parent, are not found.
            for (FrameworkElement element = view; element != null; element = element.Parent as FrameworkElement)
            {
                if (element == parent)
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }


        /// <summary>
        /// A handy method to a child control element to recursively check each parent up the chain for a parent of the provided type.
        /// If the child control cannot be found within the parent chain, the method returns null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static T GetParentOfType<T>(this FrameworkElement parent) where T : FrameworkElement
        {
            if (parent == null) { return default(T); }
            T otherParent = default(T);
            // Starts at the element's parent, so the element itself never matches. Like the method
            // above, it follows the logical Parent chain.
            for (FrameworkElement element = parent.Parent as FrameworkElement; element != null; element = element.Parent as FrameworkElement)
            {
                if (element is T)
                {
                    otherParent = element as T;
                    break;
                }
            }
            return otherParent;
        }

    }
}
