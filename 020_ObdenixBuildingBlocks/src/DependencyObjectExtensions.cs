/*
 * Walks the WPF visual tree from a starting object. Searches go upward through
 * VisualTreeHelper.GetParent, and downward depth-first for one child or breadth-first for all
 * descendants. Variants that compare GetType() to T match only that exact type. The is-based and
 * InheritsOrImplements-based variants also accept derived types. Only GetCurrentOrParentOfBaseType
 * considers the starting object itself; the other ancestor searches begin at its parent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    internal static class DependencyObjectExtensions
    {
        #region Methods

        /// <summary>
        /// Recurses one level per ancestor. It returns the nearest ancestor whose runtime type is
        /// exactly T, or null once GetParent reaches the root.
        /// </summary>
        public static T GetParent<T>(this DependencyObject value) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(value);

            if (parent != null)
            {
                if (parent.GetType() == typeof(T))
                {
                    return (T)parent;
                }
                return GetParent<T>(parent);
            }
            return null;
        }

        /// <summary>
        /// Same walk, but the test is parent is T, so the nearest ancestor of T or any derived type
        /// is returned.
        /// </summary>
        public static T GetParentOfTypeOrBaseType<T>(this DependencyObject value)
            where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(value);

            if (parent != null)
            {
                if (parent is T p)
                {
                    return p;
                }
                return GetParentOfTypeOrBaseType<T>(parent);
            }
            return null;
        }

        /// <summary>
        /// Same walk, but the match uses InheritsOrImplements on the ancestor's runtime type
        /// against T.
        /// </summary>
        public static T GetParentOfBaseType<T>(this DependencyObject value)
            where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(value);

            if (parent != null)
            {
                if (parent.GetType().InheritsOrImplements(typeof(T)))
                {
                    return (T)parent;
                }
                return GetParentOfBaseType<T>(parent);
            }
            return null;
        }

        public static T GetCurrentOrParentOfBaseType<T>(this DependencyObject value)
            where T : DependencyObject
        {
            // The starting object is tested first; the ancestor search runs only if it does not
            // match.
            if (value.GetType().InheritsOrImplements(typeof(T)))
            {
                return (T)value;
            }
            return value.GetParentOfBaseType<T>();
        }

        /// <summary>
        /// Depth-first, pre-order: each child is tested, then its whole subtree is searched before
        /// the next sibling. The first exact-type match in that order is returned, or null if there
        /// is none.
        /// </summary>
        public static T GetChild<T>(this DependencyObject value) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(value); i++)
            {
                DependencyObject childOrGrandchild = VisualTreeHelper.GetChild(value, i);

                if (childOrGrandchild.GetType() == typeof(T))
                {
                    return (T)childOrGrandchild;
                }

                // The recursive result is already a T or null; the cast lets the same variable
                // hold it for the null check.
                childOrGrandchild = (DependencyObject)GetChild<T>(childOrGrandchild);

                if (childOrGrandchild != null)
                {
                    return (T)childOrGrandchild;
                }
            }
            return null;
        }

        /// <summary>
        /// Breadth-first via a queue: returns children level by level, without the starting object
        /// itself. A null start yields nothing. As an iterator, it walks the tree lazily while the
        /// caller enumerates.
        /// </summary>
        public static IEnumerable<DependencyObject> GetDescendants(this DependencyObject parent)
        {
            if (parent == null)
            {
                yield break;
            }

            var remaining = new Queue<DependencyObject>();
            remaining.Enqueue(parent);

            while (remaining.Count > 0)
            {
                DependencyObject value = remaining.Dequeue();

                // The starting object only seeds the queue; it is not reported as its own
                // descendant.
                if (value != parent)
                {
                    yield return value;
                }
                int count = VisualTreeHelper.GetChildrenCount(value);

                for (var i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(value, i);

                    if (child != null)
                    {
                        remaining.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Filters the breadth-first walk to objects whose runtime type is exactly T.
        /// </summary>
        public static IEnumerable<T> GetDescendants<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (DependencyObject value in parent.GetDescendants())
            {
                if (value.GetType() == typeof(T))
                {
                    yield return (T)value;
                }
            }
        }

        /// <summary>
        /// Filters the breadth-first walk with an is-test, so objects of types derived from T are
        /// included.
        /// </summary>
        public static IEnumerable<T> GetDescendantsBasedOn<T>(this DependencyObject value)
            where T : DependencyObject
        {
            foreach (DependencyObject element in value.GetDescendants())
            {
                if (element is T t)
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Try pattern over GetParentOfBaseType; parent is null when the result is false.
        /// </summary>
        public static bool TryGetParentOfBaseType<T>(this DependencyObject value, out T parent)
            where T : DependencyObject
        {
            parent = value.GetParentOfBaseType<T>();
            return parent != null;
        }
        #endregion
    }
}
