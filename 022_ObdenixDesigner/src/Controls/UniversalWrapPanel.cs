/*
 * Lays children out in lines and wraps to a new line when the next child would not fit.
 * Orientation decides whether lines run across (Horizontal, the default) or down. ColumnGap and
 * RowGap set the gaps between items and between lines, swapping roles with orientation. Measure
 * and arrange share one routine, so both passes place children in exactly the same way. A child
 * only takes part when its visual tree holds a Grid that is not collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Designer.Controls;

public class UniversalWrapPanel : Panel
{
    /// <summary>
    /// Unlike the gap properties, this one has no layout flags in its metadata; the constructor
    /// sets Horizontal.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(UniversalWrapPanel), null);

    public static readonly DependencyProperty ColumnGapProperty = DependencyProperty.Register(nameof(ColumnGap), typeof(double), typeof(UniversalWrapPanel), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public static readonly DependencyProperty RowGapProperty = DependencyProperty.Register(nameof(RowGap), typeof(double), typeof(UniversalWrapPanel), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public double ColumnGap
    {
        get => (double)GetValue(ColumnGapProperty);
        set => SetValue(ColumnGapProperty, value);
    }

    public double RowGap
    {
        get => (double)GetValue(RowGapProperty);
        set => SetValue(RowGapProperty, value);
    }

    public UniversalWrapPanel()
    {
        Orientation = Orientation.Horizontal;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Each child is measured against the full space, not the space left in its line, so its
        // desired size does not depend on its position.
        foreach (UIElement child in Children)
        {
            child.Measure(availableSize);
        }

        // With arrange false the routine only adds up sizes, and its result is the panel's desired
        // size.
        return LayoutChildren(availableSize, arrange: false);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        LayoutChildren(finalSize, arrange: true);
        return base.ArrangeOverride(finalSize);
    }

    /// <summary>
    /// "Segment" is one line along the orientation and "group" is the stack of lines. For example,
    /// horizontal with width 100, ColumnGap 10, RowGap 5 and children of 40x20, 40x25 and 30x15:
    /// the second child fits (40+10+40=90), the third wraps (90+10+30&gt;100) to y=25+5=30, and the
    /// result is 90 by 45.
    /// </summary>
    private Size LayoutChildren(Size available, bool arrange)
    {
        bool isHorizontal = Orientation == Orientation.Horizontal;

        // When this is infinity, as in an unconstrained measure, nothing ever wraps and all
        // children stay on one line.
        double maxLength = isHorizontal ? available.Width : available.Height;
        double segmentGap = isHorizontal ? ColumnGap : RowGap;
        double groupGap = isHorizontal ? RowGap : ColumnGap;

        double currentSegmentLength = 0;
        double currentGroupWidth = 0;
        double currentSegmentMaxThickness = 0;
        double calculatedMaxGroupLength = 0;
        bool isFirstInSegment = true;

        foreach (UIElement child in Children)
        {
            // Children whose tree contains no Grid, for example before their template is applied,
            // or whose Grid is collapsed, are skipped: they take no space and are not arranged.
            var grid = FindGridInVisualTree(child);

            if (grid is not Grid)
            {
                continue;
            }

            if (grid.Visibility == Visibility.Collapsed)
            {
                continue;
            }

            var childSize = child.DesiredSize;
            double childLength = isHorizontal ? childSize.Width : childSize.Height;
            double childThickness = isHorizontal ? childSize.Height : childSize.Width;

            // The first child of a line is never wrapped, so a child longer than maxLength sits
            // alone on its line and runs past the edge.
            if (!isFirstInSegment && currentSegmentLength + segmentGap + childLength > maxLength)
            {
                // The next line starts after the thickest child of the finished line plus the gap
                // between lines.
                currentGroupWidth += currentSegmentMaxThickness + groupGap;
                currentSegmentLength = 0;
                currentSegmentMaxThickness = 0;
                isFirstInSegment = true;
            }

            if (!isFirstInSegment)
            {
                currentSegmentLength += segmentGap;
            }

            if (arrange)
            {
                // The coordinates are swapped for vertical layout, so the line offset becomes X
                // and the position within the line becomes Y.
                var location = isHorizontal ? new Point(currentSegmentLength, currentGroupWidth) : new Point(currentGroupWidth, currentSegmentLength);
                child.Arrange(new Rect(location, childSize));
            }

            currentSegmentLength += childLength;
            currentSegmentMaxThickness = Math.Max(currentSegmentMaxThickness, childThickness);
            // The widest line so far sets the panel's extent along the orientation.
            calculatedMaxGroupLength = Math.Max(calculatedMaxGroupLength, currentSegmentLength);
            isFirstInSegment = false;
        }

        // The last line's thickness is added here because only completed lines were folded into
        // currentGroupWidth.
        return isHorizontal ? new Size(calculatedMaxGroupLength, currentGroupWidth + currentSegmentMaxThickness) : new Size(currentGroupWidth + currentSegmentMaxThickness, calculatedMaxGroupLength);
    }

    /// <summary>
    /// A depth-first search that returns the first Grid found under the element; the element itself
    /// is never tested, only its descendants.
    /// </summary>
    private Grid FindGridInVisualTree(DependencyObject parent)
    {
        var childCount = VisualTreeHelper.GetChildrenCount(parent);

        for (int i = 0; i < childCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is Grid grid)
            {
                return grid;
            }

            var foundGrid = FindGridInVisualTree(child);

            if (foundGrid is Grid)
            {
                return foundGrid;
            }
        }

        return null;
    }
}
