using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace QuaviRex.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Find all child controls of the provided Dependency object.  This used to be an iterator, but had to change it to accumulate
        /// the list because some calling methods want to modify the controls, and you cannot modify visual controls when iterating parent.  For the
        /// most part, these controls need to be modified when they are not visibile, so it is convientent to enumerate all the controls 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<T> FindChildrenOfType<T>(this DependencyObject obj)
        {
            // The whole subtree is searched depth first, and each parent is added before its
            // descendants.
            List<T> lstChildrenOfType = new List<T>();
            int iCount = 0;
            iCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < iCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    // The dynamic variable is what lets a plain DependencyObject be added to a
                    // List of an unconstrained T.
                    dynamic childDyn = child;
                    lstChildrenOfType.Add(childDyn);
                }
                List<T> childrenOfType = FindChildrenOfType<T>(child);
                if (childrenOfType != null && childrenOfType.Count > 0)
                {
                    lstChildrenOfType.AddRange(childrenOfType);
                }
            }
            return lstChildrenOfType;
        }

        public static bool HasDependencyProperty(this DependencyObject target, DependencyProperty property)
        {
            // True only when the value was set locally, not when it comes from a style, binding
            // default or inheritance.
            var record = DependencyPropertyHelper.GetValueSource(target, property);
            return record.BaseValueSource == BaseValueSource.Local;
        }

        /// <summary>
        /// Lazy version: the visual tree must not change while it is being enumerated.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
