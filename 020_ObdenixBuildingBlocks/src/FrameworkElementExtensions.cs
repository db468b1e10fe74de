using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Helpers over the WPF element tree.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Gets all children of specified <see cref="FrameworkElement"/> that have a non-empty identifier.
        /// </summary>
        /// <param name="value">The <see cref="FrameworkElement"/>.</param>
        /// <returns>A sequence of named <see cref="FrameworkElement"/>.</returns>
        public static IEnumerable<FrameworkElement> GetNamedChildren(this FrameworkElement value)
        {
            // An iterator, so nothing is walked until it is enumerated; a null element yields
            // nothing.
            if (value == null)
                yield break;

            // The root element comes first, before any descendant with a name.
            if (!string.IsNullOrEmpty(value.Name))
                yield return value;

            // Only descendants that are FrameworkElements are checked, so elements of other types
            // are skipped.
            foreach (var child in value.GetDescendantsBasedOn<FrameworkElement>())
            {
                if (!string.IsNullOrEmpty(child.Name))
                    yield return child;
            }
        }

        /// <summary>
        /// Gets the new bounds of the current element relative to another, transforms the element using the provided visual.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="relativeTo">The visual.</param>
        /// <returns>The transformed bounds of the element.</returns>
        public static Rect GetBoundsRelativeTo(this UIElement element, Visual relativeTo)
        {
            // The bounds start at the element's own origin with its RenderSize, so they are empty
            // before the first layout pass. TransformToVisual throws if the two visuals share no
            // common ancestor.
            return element.TransformToVisual(relativeTo).TransformBounds(new Rect(0d, 0d, element.RenderSize.Width, element.RenderSize.Height));
        }
    }
}
