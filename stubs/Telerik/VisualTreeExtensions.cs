// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.ParentOfTypeExtensions, ChildrenOfTypeExtensions):
// extension methods that walk the visual tree up (ParentOfType, GetVisualParent) and down (ChildrenOfType).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Finds ancestors of a given type.
    /// </summary>
    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T (the element itself excluded). Walks the visual tree, steps over to the
        /// logical parent where the visual tree ends, and leaves a popup through the Popup that hosts it, so
        /// content of a drop-down finds the button that owns it.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject current = element == null ? null : VisualTreeWalker.GetParent(element);
            while (current != null)
            {
                if (current is T match)
                {
                    return match;
                }

                current = VisualTreeWalker.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// The nearest visual ancestor of type T (the element itself excluded), following the visual tree only.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject current = element == null ? null : VisualTreeWalker.GetVisualParent(element);
            while (current != null)
            {
                if (current is T match)
                {
                    return match;
                }

                current = VisualTreeWalker.GetVisualParent(current);
            }

            return null;
        }
    }

    /// <summary>
    /// Finds descendants of a given type.
    /// </summary>
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// All visual descendants of type T (the element itself excluded), depth first in visual order.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            if (element == null)
            {
                yield break;
            }

            var pending = new Stack<DependencyObject>();
            PushChildren(element, pending);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Pop();
                if (current is T match)
                {
                    yield return match;
                }

                PushChildren(current, pending);
            }
        }

        private static void PushChildren(DependencyObject element, Stack<DependencyObject> pending)
        {
            if (element is not Visual && element is not Visual3D)
            {
                return;
            }

            for (int i = VisualTreeHelper.GetChildrenCount(element) - 1; i >= 0; i--)
            {
                pending.Push(VisualTreeHelper.GetChild(element, i));
            }
        }
    }

    /// <summary>
    /// Parent lookups shared by the extensions and RadContextMenu.
    /// </summary>
    internal static class VisualTreeWalker
    {
        internal static DependencyObject GetVisualParent(DependencyObject element)
        {
            return element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            // The root of a popup's content: continue at the Popup, which sits in the owner's tree.
            if (element is FrameworkElement framework && framework.Parent is Popup popup)
            {
                return popup;
            }

            DependencyObject parent = GetVisualParent(element);
            if (parent != null)
            {
                return parent;
            }

            if (element is FrameworkElement frameworkElement)
            {
                return frameworkElement.Parent ?? frameworkElement.TemplatedParent;
            }

            if (element is FrameworkContentElement contentElement)
            {
                return contentElement.Parent;
            }

            return null;
        }
    }
}
