/*
 * Finds the item containers a WPF ListView has realized by walking its visual tree, and uses them
 * to test visibility, scroll a chosen item to the top and hit-test points. GetVisibleItems and
 * GetContentControlItems first try a non-virtualized StackPanel layout. They then fall back to a
 * VirtualizingStackPanel search through GetListViewItemsInVirtualizingStackPanel, and as a last
 * resort force one layout pass and retry. Lists are built parent-first, so a GroupItem is directly
 * followed by the containers inside it, an order ScrollIntoViewTop relies on to keep group headers
 * on screen. FindVisualChild is the depth-first search underneath all of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace QuaviRex.Extensions
{
    public static class ListViewExtensions
    {
        /// <summary>
        /// Tag passed to every Log call in this class so its messages can be told apart.
        /// </summary>
        private const string TAG = "ListViewExtensions";


        /// <summary>
        /// Public entry point; passing true lets the private overload do one UpdateLayout and retry
        /// when nothing is found.
        /// </summary>
        public static List<ContentControl> GetVisibleItems(this ListView listView)
        {
            return GetVisibleItems(listView, true);
        }

        /// <summary>
        /// Public entry point; passing true allows a single layout-and-retry pass in the private
        /// overload.
        /// </summary>
        public static List<ContentControl> GetContentControlItems(this ListView listView)
        {
            return GetContentControlItems(listView, true);
        }


        /// <summary>
        /// Get the list of items that are visible/shown into the ListView
        /// </summary>
        /// <param name="listView">The target list</param>
        private static List<ContentControl> GetVisibleItems(this ListView listView, bool bAllowUpdateLayout)
        {
            // Null, not an empty list, signals a missing list or scroll viewer; callers must check
            // for both null and empty.
            if (listView == null ||
                listView.GetScrollViewer() == null)
            {
                return null;
            }

            var items   = new List<ContentControl>();
            DependencyObject child = null;
            Point point     = new Point(0, 0);
            Point origin    = new Point(0, 0);

            // The StackPanel walk is only tried when grouping is not virtualized and scrolling is
            // pixel-based; otherwise the containers sit under a VirtualizingStackPanel and the
            // fallback below finds them.
            if (VirtualizingPanel.GetIsVirtualizingWhenGrouping(listView) == false && listView.GetScrollViewer().CanContentScroll == false)
            {
                // ItemsPresenter.Content
                //  OR
                // ItemsPresenter.Children[0]
                //      StackPanel
                //
                var itemsPresenter = listView.FindVisualChild<ItemsPresenter>();
                StackPanel stackPanel = null;

                if (itemsPresenter != null)
                {
                    // FindVisualChild searches depth-first, so this is the first StackPanel
                    // anywhere below the presenter, not only a direct child.
                    stackPanel = itemsPresenter.FindVisualChild<StackPanel>();
                }

                if (stackPanel != null)
                {
                    int nCount = VisualTreeHelper.GetChildrenCount(stackPanel);
                    for (int i = 0; i < nCount; i++)
                    {
                        child = VisualTreeHelper.GetChild(stackPanel, i);

                        if (child != null && 
                            child is ContentControl)
                        {
                            ContentControl itemContentControl = child as ContentControl;

                            point = itemContentControl.TranslatePoint(origin, listView);
                            // An item counts as visible if any part of it overlaps the list's
                            // height. With a list 300 high, an item at Y = -20 that is 30 high
                            // ends at 10 and is kept, while one at Y = 300 is dropped. Only the
                            // vertical axis is tested.
                            if (point.Y + itemContentControl.ActualHeight >= 0 && point.Y < listView.ActualHeight)
                            {
                                items.Add(child as ContentControl);

                                // A visible container such as a group may hold its own
                                // VirtualizingStackPanel; its items are appended right after it,
                                // keeping the parent-then-children order.
                                VirtualizingStackPanel childStack = child.FindVisualChild<VirtualizingStackPanel>();
                                if (childStack != null)
                                {
                                    items.AddRange(GetListViewItemsInVirtualizingStackPanel(childStack, listView));
                                }
                            }
                        }
                    }
                }
            }


            //
            //  Use an alternative method
            if(items.Count == 0)
            {
                //  VirtualizingStackPanel
                //      Children[]
                //          GroupItem (or ListViewItem)
                //              VirtualizingStackPanel
                //                  Children[]
                //
                var virtualizingStackPanel = listView.FindVisualChild<VirtualizingStackPanel>();
                if (virtualizingStackPanel != null)
                {
                    items.AddRange(GetListViewItemsInVirtualizingStackPanel(virtualizingStackPanel, listView));
                }
            }


            //
            //  As a last ditch effort, unable to find these items, do an update and try again
            //
            if(items.Count == 0 &&
                listView.Items.Count > 0)
            {
                // The retry passes false, so at most one extra layout pass and one recursive call
                // happen, and an empty result after it is returned as is. The retry needs the list
                // to hold items, so an empty ListView never forces layout.
                if (bAllowUpdateLayout == true)
                {
                    listView.UpdateLayout();
                    items = GetVisibleItems(listView, false);
                }
            }

            return items;
        }


        /// <summary>
        /// Get the list of content control items within the ListView
        /// </summary>
        /// <param name="listView">The target list</param>
        private static List<ContentControl> GetContentControlItems(this ListView listView, bool bAllowUpdateLayout)
        {
            // Mirrors GetVisibleItems, but containers directly under a StackPanel are added
            // without the viewport test. ListViewItems reached through
            // GetListViewItemsInVirtualizingStackPanel are still limited to the visible area,
            // since that helper applies the test itself.
            if (listView == null ||
                listView.GetScrollViewer() == null)
            {
                return null;
            }

            var items = new List<ContentControl>();
            DependencyObject child = null;
            Point point = new Point(0, 0);
            Point origin = new Point(0, 0);

            if (VirtualizingPanel.GetIsVirtualizingWhenGrouping(listView) == false && listView.GetScrollViewer().CanContentScroll == false)
            {
                // ItemsPresenter.Content
                //  OR
                // ItemsPresenter.Children[0]
                //      StackPanel
                //
                var itemsPresenter = listView.FindVisualChild<ItemsPresenter>();
                StackPanel stackPanel = null;

                if (itemsPresenter != null)
                {
                    stackPanel = itemsPresenter.FindVisualChild<StackPanel>();
                }

                if (stackPanel != null)
                {
                    int nCount = VisualTreeHelper.GetChildrenCount(stackPanel);
                    for (int i = 0; i < nCount; i++)
                    {
                        child = VisualTreeHelper.GetChild(stackPanel, i);

                        if (child != null &&
                            child is ContentControl)
                        {
                            // Unlike GetVisibleItems, every ContentControl child of the StackPanel
                            // is collected regardless of position.
                            items.Add(child as ContentControl);

                            VirtualizingStackPanel childStack = child.FindVisualChild<VirtualizingStackPanel>();
                            if (childStack != null)
                            {
                                items.AddRange(GetListViewItemsInVirtualizingStackPanel(childStack, listView));
                            }
                        }
                    }
                }
            }


            //
            //  Use an alternative method
            if (items.Count == 0)
            {
                //  VirtualizingStackPanel
                //      Children[]
                //          GroupItem (or ListViewItem)
                //              VirtualizingStackPanel
                //                  Children[]
                //
                var virtualizingStackPanel = listView.FindVisualChild<VirtualizingStackPanel>();
                if (virtualizingStackPanel != null)
                {
                    items.AddRange(GetListViewItemsInVirtualizingStackPanel(virtualizingStackPanel, listView));
                }
            }


            //
            //  As a last ditch effort, unable to find these items, do an update and try again
            //
            if (items.Count == 0 &&
                listView.Items.Count > 0)
            {
                // Same single retry after UpdateLayout as in GetVisibleItems, with the flag
                // stopping any further recursion.
                if (bAllowUpdateLayout == true)
                {
                    listView.UpdateLayout();
                    items = GetContentControlItems(listView, false);
                }
            }

            return items;
        }



        /// <summary>
        /// Collects containers directly under one VirtualizingStackPanel. GroupItems are always
        /// added and then searched for a nested panel, recursing through any depth of grouping.
        /// ListViewItems are added only when they overlap the list's height, using the same test as
        /// GetVisibleItems. Other child types are skipped, and only realized containers are
        /// children of the panel, so virtualized-away items never appear.
        /// </summary>
        private static List<ContentControl> GetListViewItemsInVirtualizingStackPanel(VirtualizingStackPanel virtualizingStackPanel, ListView listView)
        {
            var items = new List<ContentControl>();
            DependencyObject child = null;
            ListViewItem listViewItem = null;
            Point point = new Point(0, 0);
            Point origin = new Point(0, 0);

            int nCount = VisualTreeHelper.GetChildrenCount(virtualizingStackPanel);
            for (int i = 0; i < nCount; i++)
            {
                child = VisualTreeHelper.GetChild(virtualizingStackPanel, i);

                if (child != null)
                {
                    if (child is GroupItem)
                    {
                        items.Add(child as GroupItem);

                        VirtualizingStackPanel childStack = child.FindVisualChild<VirtualizingStackPanel>();
                        if (childStack != null)
                        {
                            items.AddRange(GetListViewItemsInVirtualizingStackPanel(childStack, listView));
                        }
                    }
                    else if (child is ListViewItem)
                    {
                        listViewItem = child as ListViewItem;

                        point = listViewItem.TranslatePoint(origin, listView);
                        if (point.Y + listViewItem.ActualHeight >= 0 && point.Y < listView.ActualHeight)
                        {
                            items.Add(listViewItem);
                        }
                    }
                }
            }

            return items;
        }



        /// <summary>
        /// Depth-first, pre-order search: each child is checked before its own descendants, and the
        /// first match in that order wins. When nothing matches the result is default(T), which is
        /// null for the reference types used in this file.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject obj)
        {
            DependencyObject child = null;

            int nCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < nCount; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                // Casting through object lets T stay unconstrained.
                if (child != null && child is T)
                    return (T)(object)child;

                T childItem = child.FindVisualChild<T>();
                if (childItem != null) return childItem;
            }

            return default(T);
        }




        /// <summary>
        /// Returns the first ContentPresenter found depth-first inside the control, or null if
        /// there is none.
        /// </summary>
        public static ContentPresenter GetGroupDisplay(ContentControl control)
        {
            ContentPresenter groupItem = control.FindVisualChild<ContentPresenter>();

            return groupItem;
        }


        /// <summary>
        /// Brings the item into view so its container exists, then finds that container among the
        /// visible ones and sets the vertical offset so the container, or the GroupItem just above
        /// it, sits at the top. The offset is set either by item index or by pixels.
        /// </summary>
        public static void ScrollIntoViewTop(this ListView listView, object item)
        {
            if (item == null)
            {
                Log.e(TAG, "ScrollIntoViewTop() failed, invalid item");
                return;
            }

            List<ContentControl> items = null;
            int count = 0;
            int i = 0;

            Point point;

            var scrollViewer = listView.GetScrollViewer();
            // Without a scroll viewer no offset can be set, so plain ScrollIntoView is used
            // instead.
            if (scrollViewer == null)
            {
                Log.d(TAG, "ScrollIntoViewTop() failed, unable to find scrollviewer");
                listView.ScrollIntoView(item);
                return;
            }


            bool bCanContentScroll = scrollViewer.CanContentScroll;

            //  Special WPF nuance where the CanContentScroll of items greater
            //  than can fit in the viewable area becomes false upon allowing
            //  virtualizing and scrolling every grouped-item to be visible...
            //
            if (listView.Items != null &&
                scrollViewer.ExtentHeight != listView.Items.Count)
            {
                bCanContentScroll = false;
            }


            // ScrollIntoView realizes and positions the container; UpdateLayout makes that happen
            // now, so the positions read by GetVisibleItems are current.
            listView.ScrollIntoView(item);
            // Layout must be updated before using GetVisibleItems
            listView.UpdateLayout();

            items = listView.GetVisibleItems();
            bool bFound = false;

            if (items != null && items.Count > 0)
            {
                count = items.Count;
                for (i = 0; i < count; i++)
                {
                    ContentControl child = items[i];

                    // Matching is by reference against each ListViewItem's Content, so the
                    // argument must be the same object held in Items.
                    if (child is ListViewItem &&
                        (child as ListViewItem).Content == item)
                    {
                        bFound = true;

                        // Lists are built group-then-children, so a GroupItem right before the
                        // match is the group header whose items follow it; scrolling to the header
                        // keeps it visible above the item.
                        if (i > 0 && items[i - 1] is GroupItem)
                        {
                            child = items[i - 1];
                            Log.d(TAG, "ScrollInfoViewTop() Using GroupItem instead, since directly above");
                        }

                        if (bCanContentScroll == true)
                        {
                            // Index path: the item's position in Items is used directly as the
                            // offset.
                            scrollViewer.ScrollToVerticalOffset(listView.Items.IndexOf(item));
                            Log.d(TAG, "ScrollIntoViewTop() Scrolled to record by index");
                        }
                        else
                        {
                            // Pixel path: the container's Y relative to the list is added to the
                            // current offset. With an offset of 400 and the container at Y = 120,
                            // scrolling to 520 moves it up 120 pixels to the list's top edge.
                            point = child.TranslatePoint(new Point(0, 0), listView);
                            double offset = scrollViewer.VerticalOffset + point.Y;
                            scrollViewer.ScrollToVerticalOffset(offset);
                            Log.d(TAG, "ScrollIntoViewTop() Scrolled to record by offset (Offset: " + offset.ToString() + ")");
                        }

                        break;
                    }
                }

            }

            // Reached when GetVisibleItems returned null or nothing, or the item's container was
            // not among those found; the scroll from ScrollIntoView still stands.
            if (bFound == false)
            {
                Log.e(TAG, "ScrollIntoViewTop() failed to find item in visible items list");
            }
        }

        /// <summary>
        /// True only when the item's ListViewItem overlaps the visible height, so a partly visible
        /// row counts; false when GetVisibleItems returns null.
        /// </summary>
        public static bool IsItemInView(this ListView listView, object item)
        {
            if (item == null) { return false; }

            bool bFound = false;
            List<ContentControl> items = null;

            items = listView.GetVisibleItems();
            if (items != null && items.Count > 0)
            {
                foreach (ContentControl control in items)
                {
                    if (control is ListViewItem &&
                        (control as ListViewItem).Content == item)
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }

        public static double GetScrollVerticalOffset(this ListView listView)
        {
            ScrollViewer scrollViewer = listView.GetScrollViewer();
            // -1 stands for no scroll viewer.
            if (scrollViewer == null) { return -1; }

            return scrollViewer.VerticalOffset;
        }


        /// <summary>
        /// Hit-tests at a point in the list's own coordinates and walks up the visual parents from
        /// the element hit to the first ListViewItem. Returns null when nothing is hit or the hit
        /// lies outside any row, such as on a header, scrollbar or empty area.
        /// </summary>
        public static ListViewItem GetItemAtPosition(this ListView listView, Point point)
        {
            ListViewItem listViewItem = null;

            HitTestResult hitTestResult = VisualTreeHelper.HitTest(listView, point);
            DependencyObject dependencyObject = (hitTestResult == null) ? null : hitTestResult.VisualHit;

            while (dependencyObject != null)
            {
                if (dependencyObject is ListViewItem)
                {
                    listViewItem = dependencyObject as ListViewItem;
                    break;
                }

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            return listViewItem;
        }

        /// <summary>
        /// Does nothing when the list has no scroll viewer.
        /// </summary>
        public static void ScrollToTop(this ListView listView)
        {
            var scrollViewer = listView.GetScrollViewer();
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToTop();
            }
        }
    }
}
