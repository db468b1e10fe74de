using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.UI.Tabs
{
    /// <summary>
    /// Horizontal panel that distributes its children's widths evenly across the
    /// available width, instead of letting each child take its natural size.
    /// The measured width per child is clamped between MinTabWidth and MaxTabWidth.
    /// </summary>
    internal sealed class ShrinkingTabsPanel : Panel
    {
        public double MinTabWidth { get; set; } = 40;
        public double MaxTabWidth { get; set; } = 180;

        // Horizontal space kept clear at the right of the panel when computing tab widths.
        public double ReservedTrailingWidth { get; set; } = 44;

        public Orientation Orientation => Orientation.Horizontal;

        /// <summary>
        /// For example, 500 wide with 4 tabs leaves 456 after the 44 reserve, 114 each, which lies
        /// within 40 to 180.
        /// </summary>
        private double ComputeTabWidth(double availableWidth, int count)
        {
            if (count <= 0) return 0;
            // An unbounded width, as inside a scroll viewer, gives every tab the maximum width.
            if (double.IsInfinity(availableWidth) || double.IsNaN(availableWidth))
                return MaxTabWidth;

            double usable = Math.Max(0, availableWidth - ReservedTrailingWidth);
            double raw = usable / count;
            // When the minimum exceeds the share, the total width can be larger than the space
            // available.
            return Math.Max(MinTabWidth, Math.Min(MaxTabWidth, raw));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int count = InternalChildren.Count;
            if (count == 0) return new Size(0, 0);

            double tabWidth = ComputeTabWidth(availableSize.Width, count);
            double maxHeight = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(tabWidth, availableSize.Height));
                if (child.DesiredSize.Height > maxHeight)
                    maxHeight = child.DesiredSize.Height;
            }
            // The desired width is the clamped width times the count, not the available width.
            return new Size(tabWidth * count, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int count = InternalChildren.Count;
            if (count == 0) return finalSize;

            // Arrange splits the final width evenly without clamping, so tabs can end up wider or
            // narrower than the measured width.
            double tabWidth = finalSize.Width / count;
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(x, 0, tabWidth, finalSize.Height));
                x += tabWidth;
            }
            return finalSize;
        }
    }
}
