/*
 * Searches the WPF visual tree around an element. Three methods walk down through descendants
 * depth-first, and one walks up through ancestors. They match by type plus name, or by exact
 * runtime type. An empty or null name matches any element of type T. Each search uses
 * VisualTreeHelper, so it sees only what is currently in the visual tree.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Playnite.DesktopApp.SelleRa.Utils
{
    public class UserControlHelper
    {

        /// <summary>
        /// Collects every descendant whose runtime type equals typename exactly, in depth-first
        /// pre-order. A subclass of typename passes the is T test but is not matched. Matched
        /// elements are still searched, so nested matches are returned too.
        /// </summary>
        public static List<T> GetChildObjects<T>(DependencyObject obj, System.Type typename) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && child.GetType() == typename)
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child, typename));
            }
            return childList;
        }

        public static List<T> GetChildObjects<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                // Because | binds tighter than &&, this reads as: child is T and (the name matches
                // or name is empty). The cast runs only after is T succeeds, and an empty name
                // collects every T.
                if ((child is T) && ((T)child).Name == name | string.IsNullOrEmpty(name))
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child, name));
            }
            return childList;
        }

        /// <summary>
        /// Returns the first match in depth-first pre-order: each child is tested before its own
        /// subtree, and that subtree is searched before the next sibling. Returns null if nothing
        /// matches.
        /// </summary>
        public static T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            T grandChild = null;
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && ((T)child).Name == name | string.IsNullOrEmpty(name))
                {
                    return (T)child;
                }
                else
                {
                    grandChild = GetChildObject<T>(child, name);
                    if (grandChild != null)
                        return grandChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts from obj's parent, so obj itself is never returned. It climbs until it finds a
        /// match or passes the root, where GetParent yields null.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                if (parent is T && ((T)parent).Name == name | string.IsNullOrEmpty(name))
                {
                    return (T)parent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }
    }
}
