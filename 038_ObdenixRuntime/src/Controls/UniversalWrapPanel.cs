using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Provides a panel that positions child elements sequentially from top to bottom, 
    /// or from left to right, wrapping when reaching the edge, extended with UiSizes
    /// spacing instead of margin on child elements.
    /// </summary>
    public class UniversalWrapPanel : Panel
    {
        /// <summary>
        /// Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(UniversalWrapPanel));

        /// <summary>
        /// Identifies the ColumnGap dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnGapProperty =
            DependencyProperty.Register(nameof(ColumnGap), typeof(double), typeof(UniversalWrapPanel), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Identifies the RowGap dependency property.
        /// </summary>
        public static readonly DependencyProperty RowGapProperty =
            DependencyProperty.Register(nameof(RowGap), typeof(double), typeof(UniversalWrapPanel), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double ColumnGap
        {
            get { return (double)GetValue(ColumnGapProperty); }
            set { SetValue(ColumnGapProperty, value); }
        }

        public double RowGap
        {
            get { return (double)GetValue(RowGapProperty); }
            set { SetValue(RowGapProperty, value); }
        }

        public UniversalWrapPanel()
        {
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Children are measured with the full available size, so a child is never asked to fit the
        /// space left in the current line.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
            }

            return LayoutChildren(availableSize, arrange: false);
        }

        /// <summary>
        /// The base result is returned as the final size; the base Panel only returns finalSize and
        /// places nothing.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            LayoutChildren(finalSize, arrange: true);
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Shared by measure and arrange so both wrap the same way. Main axis = the flow direction,
        /// cross axis = the line direction. Example: horizontal, width 100, children 40 wide,
        /// ColumnGap 10: 40+10+40 = 90 fits, and a third child would need 140, so it wraps.
        /// </summary>
        private Size LayoutChildren(Size available, bool arrange)
        {
            bool isHorizontal = Orientation == Orientation.Horizontal;
            double availableMain = isHorizontal ? available.Width : available.Height;

            double mainGap = isHorizontal ? ColumnGap : RowGap;
            double crossGap = isHorizontal ? RowGap : ColumnGap;

            double currentMain = 0;
            double currentCross = 0;
            double maxCross = 0;
            double maxMain = 0;

            bool isFirstInLine = true;

            foreach (UIElement child in Children)
            {
                // A child counts only if a Grid exists somewhere in its visual tree and that Grid
                // is not Collapsed; otherwise it takes no space and gets no gap.
                var grid = FindGridInVisualTree(child);

                if (grid == null || grid.Visibility == Visibility.Collapsed)
                {
                    continue;
                }

                var desired = child.DesiredSize;
                double childMain = isHorizontal ? desired.Width : desired.Height;
                double childCross = isHorizontal ? desired.Height : desired.Width;

                // Wrap to next line
                if (!isFirstInLine && currentMain + mainGap + childMain > availableMain)
                {
                    currentCross += maxCross + crossGap;
                    currentMain = 0;
                    maxCross = 0;
                    isFirstInLine = true;
                }

                if (!isFirstInLine)
                {
                    currentMain += mainGap;
                }

                if (arrange)
                {
                    Point offset = isHorizontal
                        ? new Point(currentMain, currentCross)
                        : new Point(currentCross, currentMain);
                    // Arranged at its desired size, never stretched to the line height.
                    child.Arrange(new Rect(offset, desired));
                }

                currentMain += childMain;
                maxCross = Math.Max(maxCross, childCross);
                maxMain = Math.Max(maxMain, currentMain);

                isFirstInLine = false;
            }

            // The size is the widest line by the tallest stack of lines; zero visible children
            // gives 0 by 0.
            return isHorizontal
                ? new Size(maxMain, currentCross + maxCross)
                : new Size(currentCross + maxCross, maxMain);
        }

        /// <summary>
        /// Depth-first search that returns the first Grid found; the element passed in is never
        /// tested itself.
        /// </summary>
        private Grid FindGridInVisualTree(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is Grid grid)
                    return grid;

                var result = FindGridInVisualTree(child);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
