/*
 * A panel that places children left to right in rows, or top to bottom in columns when Orientation
 * is Vertical. It starts a new row or column when the next child would not fit. Measuring reports
 * only the widest child and a zero height. Arranging places each child at its desired size, then
 * writes the space actually used into the panel's Height.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public class ObdenixWrapPanel : Panel
{
    public static readonly DependencyProperty OrientationProperty =
       DependencyProperty.Register("Orientation", typeof(Orientation),
       typeof(ObdenixWrapPanel), new PropertyMetadata(Orientation.Horizontal));

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        double maxWidth = 0.0;
        foreach (UIElement child in this.Children)
        {
            // Each child gets the whole available size, so its desired size does not depend on its
            // siblings.
            child.Measure(new Size(availableSize.Width, availableSize.Height));
            if (maxWidth < child.DesiredSize.Width) maxWidth = child.DesiredSize.Width;
        }
        // The height is reported as zero; the real extent is known only after arranging, where
        // Height is set.
        return new Size(maxWidth, 0);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (this.Children.Count > 0)
        {
            var newSize = this.SimpleArrange(finalSize.Width, finalSize.Height);
            // Assigning Height starts a new layout pass, so it is set only when the value differs,
            // and a settled layout stops there.
            if (this.Height != newSize.Height)
            {
                this.Height = newSize.Height;
            }
            return newSize;
        }
        // With no children, Height is left unchanged.
        return new Size(0, 0);
    }

    private Size SimpleArrange(double availableWidth, double availableHeight)
    {
        Point currentPoint = new Point(0.0, 0.0);
        int itemNumber = 0;
        int childrenCount = 0;

        if (Orientation == Orientation.Vertical)
        {
            double colWid = 0.0;
            double totalWid = 0.0;
            foreach (UIElement child in this.Children)
            {
                // Children are never stretched; each gets exactly its desired size at the current
                // point.
                child.Arrange(new Rect(currentPoint, new Point(currentPoint.X + child.DesiredSize.Width, currentPoint.Y + child.DesiredSize.Height)));
                totalWid = System.Math.Max(totalWid, currentPoint.X + child.DesiredSize.Width);
                if (child.DesiredSize.Width > colWid)
                    colWid = child.DesiredSize.Width;

                currentPoint.Y += child.DesiredSize.Height;
                if (itemNumber + 1 < this.Children.Count)
                {
                    // The next child is checked before wrapping, so the first child stays at the
                    // origin even when it is too tall. Example: with a height of 100 and children
                    // 40 high, Y is 80 after two; 80+40 > 100, so the third child starts a new
                    // column at X = colWid.
                    if (currentPoint.Y + this.Children[itemNumber + 1].DesiredSize.Height > availableHeight)
                    {
                        currentPoint.Y = 0.0;
                        currentPoint.X += colWid;
                        colWid = 0.0;
                        childrenCount++;
                    }
                }
                itemNumber++;
            }
            // The width is the furthest right edge reached, and the height is all of the available
            // height.
            return new Size(totalWid, availableHeight);
        }
        else
        {
            double rowHigh = 0.0;
            double totalHigh = 0.0;
            foreach (UIElement child in this.Children)
            {
                child.Arrange(new Rect(currentPoint, new Point(currentPoint.X + child.DesiredSize.Width, currentPoint.Y + child.DesiredSize.Height)));
                totalHigh = System.Math.Max(totalHigh, currentPoint.Y + child.DesiredSize.Height);
                if (child.DesiredSize.Height > rowHigh)
                    rowHigh = child.DesiredSize.Height;

                currentPoint.X += child.DesiredSize.Width;
                if (itemNumber + 1 < this.Children.Count)
                {
                    // Example: with a width of 100 and children 30, 30 and 50 wide, X is 60 after
                    // two; 60+50 > 100, so the third child starts a row at Y = rowHigh.
                    if (currentPoint.X + this.Children[itemNumber + 1].DesiredSize.Width > availableWidth)
                    {
                        currentPoint.X = 0.0;
                        currentPoint.Y += rowHigh;
                        rowHigh = 0.0;
                    }
                }
                itemNumber++;
            }
            // The height is the lowest bottom edge reached, which ArrangeOverride then copies to
            // Height.
            return new Size(availableWidth, totalHigh);
        }
    }
}
