/*
 * Finds a ScrollViewer in a WPF visual tree by recursive search, then fetches its named scroll bar
 * parts from its control template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace QuaviRex.Extensions
{
    public static class ScrollViewerExtensions
    {
        public static ScrollViewer GetScrollViewer(this DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer)
            { return o as ScrollViewer; }

            ScrollViewer value = null;

            // The search runs depth-first in child order. The first ScrollViewer found in any
            // subtree ends it, and null comes back when none exists.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                value = GetScrollViewer(VisualTreeHelper.GetChild(o, i));
                if (value != null) { break; }
            }
            return value;
        }

        public static ScrollBar GetVerticalScrollBar(this ScrollViewer scrollViewer)
        {
            // Named template parts exist only once the template is applied, so a miss triggers
            // ApplyTemplate and one retry. Null still comes back if the template has no part of
            // that name.
            ScrollBar vertScrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;

            if (vertScrollBar == null)
            {
                scrollViewer.ApplyTemplate();
                vertScrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            }

            return vertScrollBar;
        }

        public static ScrollBar GetHorizontalScrollBar(this ScrollViewer scrollViewer)
        {
            // Same apply-and-retry lookup as for the vertical bar.
            ScrollBar horizontalScrollBar = scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;

            if (horizontalScrollBar == null)
            {
                scrollViewer.ApplyTemplate();
                horizontalScrollBar = scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
            }

            return horizontalScrollBar;
        }
    }
}
