using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    ///  A grid for the designer surface.
    /// </summary>
    class DesignerSurfaceGrid : Grid
    {
        /// <summary>
        /// Gets the content size.
        /// </summary>
        public Size ContentSize { get; protected set; }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the
        /// <see cref="T:System.Windows.FrameworkElement" />-derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give to child elements.</param>
        /// <returns>The size that this element determines it needs during layout, based on its calculations of child element sizes.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Starts at zero width and height, so a grid with no children reports a content size
            // of 0 by 0 whatever space is available.
            Size newContentSize = new Size();

            // Calculate content size based on child elements.
            foreach (UIElement childElement in InternalChildren)
            {
                double childTop;
                double childLeft;
                // Framework elements are placed by their margin, so Canvas.Left and Canvas.Top are
                // read only for plain UI elements.
                if (childElement is FrameworkElement childFrameworkElement)
                {
                    childTop = childFrameworkElement.Margin.Top;
                    childLeft = childFrameworkElement.Margin.Left;
                }
                else
                {
                    childTop = Canvas.GetTop(childElement);
                    childLeft = Canvas.GetLeft(childElement);
                }

                // Canvas.GetTop and GetLeft return NaN when the attached property was never set;
                // treating that as 0 keeps NaN out of the Math.Max sums.
                childTop = double.IsNaN(childTop) ? 0.0 : childTop;
                childLeft = double.IsNaN(childLeft) ? 0.0 : childLeft;

                // Every child is measured with the full available size, not the room left after
                // its offset.
                childElement.Measure(availableSize);
                Size childDesiredSize = childElement.DesiredSize;

                // A child whose desired size is NaN is measured but adds nothing to the extent.
                if (!double.IsNaN(childDesiredSize.Width) && !double.IsNaN(childDesiredSize.Height))
                {
                    // Extent is the farthest right edge: a child at left 40 with width 100 and one
                    // at left 0 with width 120 give a width of 140.
                    newContentSize.Width = Math.Max(newContentSize.Width, childLeft + childDesiredSize.Width);
                    newContentSize.Height = Math.Max(newContentSize.Height, childTop + childDesiredSize.Height);
                }
            }

            // The same size is stored and returned, so ContentSize always matches the last measure
            // pass.
            return ContentSize = newContentSize;
        }
    }
}
