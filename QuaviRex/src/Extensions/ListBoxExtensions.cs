/*
 * Finds which ListBoxItem lies under a point given in the ListBox's own coordinates, by hit
 * testing and then walking up the visual parents.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaviRex.Extensions
{
    static class ListBoxExtensions
    {
        public static ListBoxItem GetItemAtPosition(this ListBox listView, Point point)
        {
            ListBoxItem item = null;
            HitTestResult result = VisualTreeHelper.HitTest(listView, point);
            DependencyObject target = null;
            if (result != null) { target = result.VisualHit; }
            // Returns null when nothing is hit or when no ListBoxItem lies between the hit visual
            // and the tree root.
            while (target != null)
            {
                if (target is ListBoxItem)
                {
                    item = target as ListBoxItem;
                    break;
                }
                target = VisualTreeHelper.GetParent(target);
            }
            return item;
        }
    }

}
