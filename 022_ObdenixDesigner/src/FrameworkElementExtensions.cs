/*
 * Finds WPF elements by their Name among an element and its descendants, and maps an element's
 * bounds into another visual's coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer
{
    internal static class FrameworkElementExtensions
    {
        public static FrameworkElement GetNamedChild(this FrameworkElement value, string name, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value != null)
            {
                // The element itself is checked before its descendants, and matching is
                // case-insensitive unless another comparison is passed; the first match in
                // GetDescendantsBasedOn order wins.
                if (value.Name.IsNotNullOrEmpty() && value.Name.Equals(name, comparisonType))
                {
                    return value;
                }

                foreach (FrameworkElement child in value.GetDescendantsBasedOn<FrameworkElement>())
                {
                    if (child.Name.IsNotNullOrEmpty() && child.Name.Equals(name, comparisonType))
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        public static T GetNamedChild<T>(this FrameworkElement value, string name, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase) where T : FrameworkElement
        {
            // Only the first element with the name is type-tested; if it is not a T, the result is
            // null even if a later element with that name is.
            if (value.GetNamedChild(name, comparisonType) is T child)
            {
                return child;
            }

            return null;
        }

        public static IEnumerable<FrameworkElement> GetNamedChildren(this FrameworkElement value)
        {
            if (value != null)
            {
                if (value.Name.IsNotNullOrEmpty())
                {
                    // Lazy iterator: nothing is walked until enumeration, and a null element
                    // yields an empty sequence.
                    yield return value;
                }

                foreach (FrameworkElement child in value.GetDescendantsBasedOn<FrameworkElement>())
                {
                    if (child.Name.IsNotNullOrEmpty())
                    {
                        yield return child;
                    }
                }
            }
        }

        public static Rect GetBoundsRelativeTo(this FrameworkElement element, Visual relativeTo)
        {
            // The element's local rectangle from its ActualWidth and ActualHeight is mapped;
            // TransformToVisual throws when the two visuals share no common ancestor.
            return element.TransformToVisual(relativeTo).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        }
    }
}
