using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Stacks children with CellGap between items, treating a child as hidden when the first Grid
    /// in its visual tree is collapsed.
    /// </summary>
    public class UniversalStackPanel : System.Windows.Controls.StackPanel
    {
        /// <summary>
        /// A plain property, so changing it does not trigger a new layout pass by itself.
        /// </summary>
        public double CellGap { get; set; }
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = new Size();
            if (Orientation == Orientation.Horizontal)
            {
                double totalWidth_X = 0;
                double maxHeight_y = 0;
                foreach (UIElement element in Children)
                {
                    // Every child is measured, hidden ones included, so their templates are built
                    // before the Grid lookup.
                    element.Measure(availableSize);
                    Grid element_Grid = this.FindGridInVisualTree(element);
                    // Visibility comes from the first Grid inside the child, not the child itself;
                    // a child with no Grid is skipped entirely.
                    if (element_Grid != null && element_Grid.Visibility != Visibility.Collapsed)
                    {
                        if (element is ContentPresenter c)
                            {
                                // A ContentPresenter uses its size from the last layout pass when
                                // it has one, and its desired size on the first pass.
                                totalWidth_X += c.ActualWidth > 0 ? c.ActualWidth : element.DesiredSize.Width;
                            }
                            else
                            {
                                totalWidth_X += element.DesiredSize.Width;
                        }
                        // Gap follows every child but the last by index, e.g. widths 40, 50, 60
                        // with CellGap 8 give 40+8+50+8+60 = 166. If the last child is hidden, the
                        // last visible one still adds a gap.
                        if (element is FrameworkElement && Children.IndexOf(element) + 1 < Children.Count) totalWidth_X += CellGap;
                        if (element.DesiredSize.Height > maxHeight_y)
                            maxHeight_y = element.DesiredSize.Height;
                    }
                }
                desiredSize = new Size(totalWidth_X, maxHeight_y);
            }
            else
            {
                double totalHeight_Y = 0;
                double maxWidth_y = 0;
                foreach (UIElement element in Children)
                {
                    element.Measure(availableSize);
                    Grid element_Grid = this.FindGridInVisualTree(element);
                    if (element_Grid != null && element_Grid.Visibility != Visibility.Collapsed)
                    {
                        if (element is ContentPresenter c)
                        {
                            totalHeight_Y += c.ActualHeight > 0 ? c.ActualHeight : element.DesiredSize.Height;
                        }
                        else
                        {
                            totalHeight_Y += element.DesiredSize.Height;
                        }
                        if (element is FrameworkElement && Children.IndexOf(element) + 1 < Children.Count) totalHeight_Y += CellGap;
                        if (element.DesiredSize.Width > maxWidth_y)
                            maxWidth_y = element.DesiredSize.Width;
                    }
                }
                desiredSize = new Size(maxWidth_y, totalHeight_Y);
            }
            return desiredSize;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            Point childLocation = new Point(0, 0);
            int arrangedCount = 0;
            if (Orientation == Orientation.Horizontal)
            {
                foreach (UIElement element in Children)
                {
                    Grid element_Grid = this.FindGridInVisualTree(element);
                    if (element_Grid != null && element_Grid.Visibility != Visibility.Collapsed)
                    {
                        double width = element.DesiredSize.Width;
                        double height = element.DesiredSize.Height;
                        // arrangedCount counts only arranged visible children but is compared with the
                        // total child count.
                        if (arrangedCount + 1 < this.Children.Count)
                        {
                            if (element is FrameworkElement f)
                            {
                                // The gap is applied as the child's right margin, replacing any
                                // margin it already had.
                                f.Margin = new Thickness(0, 0, CellGap, 0);
                                // The margin is added to the slot, so the next child starts after
                                // the gap.
                                width += f.Margin.Right;
                            }
                        }
                        element.Arrange(new Rect(childLocation, new Point(childLocation.X + width, childLocation.Y + height)));
                        childLocation.X += width;
                        arrangedCount += 1;
                    }
                }
            }
            else
            {
                foreach (UIElement element in Children)
                {
                    Grid element_Grid = this.FindGridInVisualTree(element);
                    if (element_Grid != null && element_Grid.Visibility != Visibility.Collapsed)
                    {
                        double width = element.DesiredSize.Width;
                        double height = element.DesiredSize.Height;
                        if (arrangedCount + 1 < this.Children.Count)
                        {
                            if (element is FrameworkElement f)
                            {
                                // Vertical case: the gap replaces the child's bottom margin and
                                // extends its slot height.
                                f.Margin = new Thickness(0, 0, 0, CellGap);
                                height += f.Margin.Bottom;
                            }
                        }
                        element.Arrange(new Rect(childLocation, new Point(childLocation.X + width, childLocation.Y + height)));
                        childLocation.Y += height;
                        arrangedCount += 1;
                    }
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Depth-first search in child order; returns the first Grid found at any depth, or null if
        /// there is none.
        /// </summary>
        private Grid FindGridInVisualTree(DependencyObject parent)
        {
            int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is Grid grid)
                {
                    return grid;
                }

                var result = FindGridInVisualTree(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
