using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Obdenix.Common;

namespace Obdenix.Designer
{
    /// <summary>
    /// Helpers for walking the WPF visual and logical trees. The GetParent and GetChild variants
    /// differ in one way: some require the exact type T, and others accept any subclass of T.
    /// </summary>
    internal static class DependencyObjectExtensions
    {
        #region GetDesigner

        /// <summary>
        /// Finds the enclosing Designer control, including subclasses. Returns null outside a
        /// designer.
        /// </summary>
        public static Controls.Designer GetDesigner(this DependencyObject value)
        {
            return value.GetParentOfTypeOrBaseType<Controls.Designer>();
        }

        #endregion

        #region GetParent

        /// <summary>
        /// Searches for parent of specified type in visual tree.
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no parent was found</returns>
        public static T GetParent<T>(this DependencyObject value) where T : DependencyObject
        {
            // Passing a null value throws in VisualTreeHelper. A non-Visual such as a
            // ContentElement also throws, so use GetParentOfType for content elements.
            DependencyObject directParent = VisualTreeHelper.GetParent(value);
            if (directParent != null)
            {
                // Exact type match only. A subclass of T is skipped and the search continues
                // upward.
                if (directParent.GetType() == typeof(T))
                {
                    return (T)directParent;
                }
                else
                {
                    return GetParent<T>(directParent);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for parent of specified base type in visual tree.
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no parent was found</returns>
        public static T GetParentOfBaseType<T>(this DependencyObject value) where T : DependencyObject
        {
            DependencyObject directParent = VisualTreeHelper.GetParent(value);
            if (directParent != null)
            {
                if (directParent.GetType().InheritsOrImplements(typeof(T)))
                {
                    return (T)directParent;
                }
                else
                {
                    return GetParentOfBaseType<T>(directParent);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for parent of specified base type in visual tree and applies the given predicate to the element
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <param name="predicate">Predicate applied to the elment to search</param>
        /// <returns>Null if no parent was found</returns>
        public static T GetParentOfBaseType<T>(this DependencyObject value, System.Predicate<T> predicate) where T : DependencyObject
        {
            DependencyObject directParent = VisualTreeHelper.GetParent(value);
            if (directParent != null)
            {
                // If the predicate fails, the search continues to higher ancestors instead of
                // stopping at the first T.
                if (directParent.GetType().InheritsOrImplements(typeof(T)) && predicate((T)directParent))
                {
                    return (T)directParent;
                }
                else
                {
                    return GetParentOfBaseType<T>(directParent, predicate);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for parent of specified type or base type in visual tree.
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no parent was found</returns>
        public static T GetParentOfTypeOrBaseType<T>(this DependencyObject value) where T : DependencyObject
        {
            DependencyObject directParent = VisualTreeHelper.GetParent(value);
            if (directParent != null)
            {
                if (directParent is T)
                    return (T)directParent;
                else
                    return GetParentOfTypeOrBaseType<T>(directParent);
            }
            return null;
        }

        /// <summary>
        /// Searches for parent of specified type in visual tree using VisualTreeHelper.GetParent() or FrameworkContentElement.Parent if the element is a ContentElement instead of GetTemplatedParent().
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no parent was found</returns>
        public static T GetParentOfType<T>(this DependencyObject value) where T : DependencyObject
        {
            if (value == null)
            {
                return null;
            }

            DependencyObject parentElement = null;

            // Content elements such as Run have no visual parent, so their first step uses the
            // content or logical parent instead.
            ContentElement contentParent = value as ContentElement;
            if (contentParent != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentParent);
                if (parent != null)
                {
                    parentElement = parent;
                }
                else
                {
                    FrameworkContentElement fce = contentParent as FrameworkContentElement;
                    parentElement = fce != null ? fce.Parent : null;
                }
            }
            else
            {
                parentElement = VisualTreeHelper.GetParent(value);
            }

            while (parentElement != null)
            {
                if (parentElement is T)
                {
                    return (T)parentElement;
                }
                else
                {
                    // Each step tries the visual parent first and falls back to the logical
                    // parent. This lets the walk cross between content elements and visuals.
                    DependencyObject p = VisualTreeHelper.GetParent(parentElement);
                    if (p == null)
                    {
                        FrameworkContentElement fce = parentElement as FrameworkContentElement;
                        p = fce?.Parent;
                    }
                    parentElement = p;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches for the current element or parent of specified (base) type in visual tree.
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no parent or own type was found</returns>
        public static T GetCurrentOrParentOfBaseType<T>(this DependencyObject value) where T : DependencyObject
        {
            // The element itself is checked before its ancestors, and it matches if it is T or a
            // subclass of T. A null value throws here.
            if (value.GetType().InheritsOrImplements(typeof(T)))
            {
                return (T)value;
            }
            else
            {
                return value.GetParentOfBaseType<T>();
            }
        }

        /// <summary>
        /// Searches for parent of specified type in logical tree instead of visual tree.
        /// </summary>
        /// <typeparam name="T">Parent type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no parent was found</returns>
        public static T GetParentIncludingLogicalTree<T>(this DependencyObject value) where T : DependencyObject
        {
            // This starts with value itself, so the element is returned if it is exactly T. It
            // uses the visual parent for Visuals and the logical parent otherwise.
            while ((value != null) && (value.GetType() != typeof(T)))
            {
                if (value is System.Windows.Media.Visual)
                {
                    value = VisualTreeHelper.GetParent(value);
                }
                else
                {
                    value = LogicalTreeHelper.GetParent(value);
                }
            }
            return value as T;
        }

        #endregion

        #region GetChild

        /// <summary>
        /// Searches for child of specified type in visual tree.
        /// </summary>
        /// <typeparam name="T">Child type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no child was found</returns>
        public static T GetChild<T>(this DependencyObject value) where T : DependencyObject
        {
            // Depth-first search with an exact type match. It returns the first match in child
            // order, so a deep match in an early child wins over a shallow match in a later child.
            for (int i = 0; i < (int)VisualTreeHelper.GetChildrenCount(value); i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(value, i);
                if (d.GetType() == typeof(T))
                {
                    return (T)d;
                }
                else
                {
                    // The nested result is already a T or null, so the cast back to
                    // DependencyObject is only there to reuse d.
                    d = (DependencyObject)GetChild<T>(d);
                    if (d != null)
                    {
                        return (T)d;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first element of type <paramref name="type"/> (or a subclass) below the value in the
        /// visual tree, depth first; null if there is none.
        /// </summary>
        public static DependencyObject FindDescendant(this DependencyObject value, System.Type type)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(value); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(value, i);
                if (type.IsInstanceOfType(child))
                {
                    return child;
                }

                DependencyObject found = FindDescendant(child, type);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches for child of specified base type in visual tree.
        /// </summary>
        /// <typeparam name="T">Child type</typeparam>
        /// <param name="value">This</param>
        /// <returns>Null if no child was found</returns>
        public static T GetChildOfBaseType<T>(this DependencyObject value) where T : DependencyObject
        {
            for (int i = 0; i < (int)VisualTreeHelper.GetChildrenCount(value); i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(value, i);
                if (d is T)
                {
                    return (T)d;
                }
                else
                {
                    d = (DependencyObject)GetChildOfBaseType<T>(d);
                    if (d != null)
                    {
                        return (T)d;
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Breadth-first walk of the visual tree that yields parent's descendants but not parent
        /// itself. The walk is lazy, so the tree is read as the caller enumerates. A null parent
        /// yields nothing.
        /// </summary>
        public static IEnumerable<DependencyObject> GetDescendants(this DependencyObject parent)
        {
            if (parent != null)
            {
                Queue<DependencyObject> remaining = new();

                remaining.Enqueue(parent);

                while (remaining.Count > 0)
                {
                    DependencyObject value = remaining.Dequeue();
                    if (value != parent)
                        yield return value;

                    int childCount = VisualTreeHelper.GetChildrenCount(value);
                    for (int i = 0; i < childCount; i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(value, i);
                        if (child != null)
                        {
                            remaining.Enqueue(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exact type filter. Use GetDescendantsBasedOn to include subclasses of T.
        /// </summary>
        public static IEnumerable<T> GetDescendants<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (DependencyObject element in parent.GetDescendants())
            {
                if (element.GetType() == typeof(T))
                {
                    yield return (T)element;
                }
            }
        }

        public static IEnumerable<T> GetDescendantsBasedOn<T>(this DependencyObject value) where T : DependencyObject
        {
            foreach (DependencyObject element in value.GetDescendants())
            {
                if (element is T descendant)
                {
                    yield return descendant;
                }
            }
        }
    }
}
