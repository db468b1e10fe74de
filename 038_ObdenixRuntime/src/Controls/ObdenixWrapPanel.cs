using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Wraps children into rows when horizontal or into columns when vertical. The panel sets its
    /// own Height during arrange.
    /// </summary>
    public class ObdenixWrapPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation),
            typeof(System.Windows.Controls.Orientation), typeof(ObdenixWrapPanel),
            new PropertyMetadata(System.Windows.Controls.Orientation.Horizontal));

        /// <summary>
        /// Gets or sets a value that defines the direction to arrange the child elements. Available values are
        /// <see cref="System.Windows.Controls.Orientation.Horizontal"/> and <see cref="System.Windows.Controls.Orientation.Vertical"/>.
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get => (System.Windows.Controls.Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Defines the desired size that the layout system calculates and passes to the arrangement pass 
        /// when the parent is measuring the size for the specified children.
        /// </summary>
        /// <param name="availableSize">The available size for the layout to fill.</param>
        /// <returns>The measured layout size.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            double maxChildrenWidth = 0;

            foreach (UIElement element in Children)
            {
                // Each child is measured against the full available size, not the space left in
                // the current row.
                element.Measure(new Size(availableSize.Width, availableSize.Height));

                if (maxChildrenWidth < element.DesiredSize.Width)
                    maxChildrenWidth = element.DesiredSize.Width;
            }

            // Height 0 in measure. The real height is pushed through the Height property in
            // ArrangeOverride.
            return new Size(maxChildrenWidth, 0);
        }

        /// <summary>
        /// Defines the actual size and positioning that the layout system computes and defines 
        /// when the <see cref="ObdenixWrapPanel"/> arranges the child elements during a layout update.
        /// </summary>
        /// <param name="finalSize">The final area allotted to the panel by a parent object.</param>
        /// <returns>The new size, but limited by the size that was set when the user performed a resize by dragging the control's thumb.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Children.Count > 0)
            {
                Size newSize = this.SimpleArrange(finalSize.Width, finalSize.Height);

                // force resize didn't work without these lines
                if (this.Height != newSize.Height)
                    this.Height = newSize.Height;

                return newSize;
            }
            else
                return new Size(0, 0);
        }

        /// <summary>
        /// Arranges the children either vertically or horizontally.
        /// </summary>
        /// <param name="availableWidth">Width of the available.</param>
        /// <param name="availableHeight">Height of the available.</param>
        /// <returns>The <see cref="Size"/> object containing the width as availableWidth and height depending on how the control is oriented to accomodate the children.</returns>
        private Size SimpleArrange(double availableWidth, double availableHeight)
        {
            Point offset = new Point(0, 0);

            int childrenIndex = 0;
            int columnCount = 0;

            if (Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                double maxPanelWidth;
                maxPanelWidth = 0;

                double panelHeight;
                panelHeight = 0;

                foreach (UIElement element in Children)
                {
                    // arrange element in canvas
                    element.Arrange(new Rect(
                        offset,
                        new Point(offset.X + element.DesiredSize.Width, offset.Y + element.DesiredSize.Height)));

                    // In vertical mode this holds the furthest right edge of any child. It is returned
                    // as the panel width despite its name.
                    panelHeight = Math.Max(panelHeight, offset.X + element.DesiredSize.Width);

                    if (element.DesiredSize.Width > maxPanelWidth)
                        maxPanelWidth = element.DesiredSize.Width;

                    offset.Y += element.DesiredSize.Height;

                    // Wrapping looks ahead: a new column starts when the next child would
                    // overflow. A single child taller than the panel is still placed, overflowing.
                    if (childrenIndex + 1 < Children.Count)
                    {
                        if (offset.Y + Children[childrenIndex + 1].DesiredSize.Height > availableHeight)
                        {
                            offset.Y = 0;
                            // The next column starts after the widest child of the column just
                            // finished. Example: column widths 40 and 60 put the next column at X
                            // = 60.
                            offset.X = offset.X + maxPanelWidth;
                            maxPanelWidth = 0;
                            columnCount++;
                        }
                    }

                    childrenIndex++;
                }

                return new Size(panelHeight, availableHeight);
            }
            else
            {
                double maxPanelHeight;
                maxPanelHeight = 0;

                double panelWidth;
                panelWidth = 0;

                foreach (UIElement element in Children)
                {
                    // arrange element in canvas
                    element.Arrange(new Rect(
                        offset,
                        new Point(offset.X + element.DesiredSize.Width, offset.Y + element.DesiredSize.Height)));

                    // In horizontal mode this holds the furthest bottom edge of any child, used as the
                    // panel height despite its name. Example: rows of heights 30 then 20 give 30 +
                    // 20 = 50.
                    panelWidth = Math.Max(panelWidth, offset.Y + element.DesiredSize.Height);

                    if (element.DesiredSize.Height > maxPanelHeight)
                        maxPanelHeight = element.DesiredSize.Height;

                    offset.X += element.DesiredSize.Width;

                    if (childrenIndex + 1 < Children.Count)
                    {
                        if (offset.X + Children[childrenIndex + 1].DesiredSize.Width > availableWidth)
                        {
                            offset.X = 0;
                            // The next row starts below the tallest child of the finished row.
                            offset.Y = offset.Y + maxPanelHeight;
                            maxPanelHeight = 0;
                        }
                    }

                    childrenIndex++;
                }

                return new Size(availableWidth, panelWidth);
            }
        }
    }
}
