/*
 * Computes a left margin from the ScrollViewer's viewport width minus the space taken by a tree
 * row's icons. From values[1] it climbs to the ScrollViewer and takes the first
 * DataDebuggerTreeViewIcon under the nearest StackPanel ancestor and the first TextBlock under the
 * nearest Grid ancestor. It also sums the widths of the icon children of values[1] itself. When
 * scrolled fully right, it rewrites that TextBlock's right margin, which is a side effect on the
 * visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Controls.DataDebugger.Converters
{
    [System.Windows.Data.ValueConversion(typeof(double), typeof(Thickness))]
    public class DataDebuggerExplorerPositionToMarginConverter : System.Windows.Data.IMultiValueConverter
    {
        public static DataDebuggerExplorerPositionToMarginConverter Instance =
            new DataDebuggerExplorerPositionToMarginConverter();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is never read; values[1] must be a FrameworkElement inside a ScrollViewer,
            // or the margin is 0.
            if (values.Length < 2 || values[1] is not FrameworkElement currentElement)
            {
                return new Thickness(0);
            }

            // Find the parent ScrollViewer
            var scrollViewer = FindAncestor<ScrollViewer>(currentElement);
            if (scrollViewer == null)
            {
                return new Thickness(0);
            }

            // Find the DataDebuggerTreeViewIcon and its right edge position
            var icon = GetChild<DataDebuggerTreeViewIcon>(FindAncestor<StackPanel>(currentElement));
            var innerAreaTextBlock = GetChild<TextBlock>(FindAncestor<Grid>(currentElement));

            var iconRelativePosition = icon.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
            var iconRightEdge = iconRelativePosition.X + icon.ActualWidth;

            innerAreaTextBlock.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));

            var visentWidth = 0.0;
            var stackPanelChildren = (currentElement as StackPanel)?.Children;
            if (stackPanelChildren != null)
            {
                foreach (UIElement child in stackPanelChildren)
                {
                    // Hidden icons still occupy layout space and count toward the width; Collapsed
                    // ones do not.
                    if (child.Visibility == Visibility.Visible || child.Visibility == Visibility.Hidden)
                    {
                        if (child is DataDebuggerTreeViewIcon)
                        {
                            if (child is FrameworkElement frameworkElementChild)
                            {
                                // ActualWidth is 0 before the first layout pass, so the declared
                                // Width is used instead; an unset Width is NaN and counts as 0.
                                var childWidth = frameworkElementChild.ActualWidth == 0
                                    ? frameworkElementChild.Width
                                    : frameworkElementChild.ActualWidth;
                                if (double.IsNaN(childWidth))
                                    childWidth = 0;
                                visentWidth += childWidth;
                            }
                        }
                    }
                }
            }
            if (double.IsNaN(visentWidth))
                visentWidth = 0;

            // True when scrolled to the far right, including when nothing can scroll and both
            // values are 0.
            if (scrollViewer.HorizontalOffset == scrollViewer.ScrollableWidth)
            {
                innerAreaTextBlock.Margin = new Thickness(innerAreaTextBlock.Margin.Left, innerAreaTextBlock.Margin.Top, visentWidth, innerAreaTextBlock.Margin.Bottom);
            }
            // Example: ViewportWidth 300 and an icon at X 40 with width 20 give iconRightEdge 60.
            // Two 20-wide icons give visentWidth 40. The margin is (300 − 60) − (40 + 6) − 10 =
            // 184, and it can go negative in a narrow viewport.
            return new Thickness((scrollViewer.ViewportWidth - iconRightEdge) - (visentWidth + 6) - 10, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        // Finds an ancestor of a specified type in the visual tree
        private static T FindAncestor<T>(DependencyObject child)
            where T : DependencyObject
        {
            // Starts at the parent, so the element itself never matches; reaching the root returns
            // null.
            while (true)
            {
                var parentObject = VisualTreeHelper.GetParent(child);
                if (parentObject == null)
                    return null;

                if (parentObject is T parent)
                    return parent;

                child = parentObject;
            }
        }

        /// <summary>
        /// Searches depth-first and pre-order, so each child is tested before its own descendants
        /// and the first match wins; a null root returns null.
        /// </summary>
        private static T GetChild<T>(DependencyObject value) where T : DependencyObject
        {
            if (value == null)
                return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(value); ++i)
            {
                var child = VisualTreeHelper.GetChild(value, i);
                if (child is T dependencyObject)
                    return dependencyObject;

                var descendant = GetChild<T>(child);
                if (descendant != null)
                    return descendant;
            }

            return null;
        }
    }
}
