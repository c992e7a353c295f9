/*
 * Static helpers that walk the WPF visual tree. One climbs parents to the nearest ancestor of a
 * type. The other two search descendants depth-first for the first element of a type, and the
 * second of these also requires a Control with a given Name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SollaDex.UI.LeftFrame.Mivalia.DownLoad
{
    /// <summary>
    /// 控件具柄
    /// </summary>
    public class ControlHelper
    {
        /// <summary>
        /// 查找父节点
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="childVisual"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(DependencyObject childVisual) where T : DependencyObject
        {
            // The start element itself is never tested: each pass moves to the parent first. Null
            // is returned after passing the root.
            while (childVisual != null)
            {
                childVisual = VisualTreeHelper.GetParent(childVisual);

                var parent = childVisual as T;
                if (parent != null)
                    return parent;
            }

            return null;
        }

        /// <summary>
        /// 查找子节点
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parentVisual"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject parentVisual) where T : DependencyObject
        {

            // The search is pre-order: each child is tested before its own subtree, and a whole
            // subtree is searched before the next sibling. For Grid containing Border(TextBox A)
            // then TextBox B, asking for TextBox returns A.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parentVisual); i++)
            {
                DependencyObject childVisual = VisualTreeHelper.GetChild(parentVisual, i);
                var child = childVisual as T;
                if (child != null)
                    return child;

                var childItem = FindVisualChild<T>(childVisual);
                if (childItem != null) return childItem;
            }

            return null;
        }

        /// <summary>
        /// 查找子节点
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parentVisual"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject parentVisual,string controlName) where T : DependencyObject
        {

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parentVisual); i++)
            {
                DependencyObject childVisual = VisualTreeHelper.GetChild(parentVisual, i);
                var child = childVisual as T;
                // An element of type T matches only if it is also a Control whose Name equals
                // controlName. A non-matching element's subtree is still searched, and a named
                // element that is not a Control never matches.
                if (child != null)
                    if (childVisual is System.Windows.Controls.Control control && control.Name == controlName)
                        return child;

                var childItem = FindVisualChild<T>(childVisual,controlName);
                if (childItem != null) return childItem;
            }

            return null;
        }
    }
}
