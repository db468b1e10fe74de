/*
 * Builds a frozen rounded-rectangle path with a separate radius for each corner. It traces
 * clockwise from the top edge, adding a straight segment to each corner and then a clockwise arc.
 * A width or height of zero or less yields Geometry.Empty.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Controls.Helpers;

public static class GeometryHelper
{
    public static Geometry CreateRoundedRectangleGeometry(Rect rect, CornerRadius cornerRadius)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return Geometry.Empty;
        }

        // Each radius is capped at half the shorter side, so a 100 × 40 rect with radius 30 uses
        // 20; NaN or non-positive radii become 0.
        double maxRadius = Math.Min(rect.Width, rect.Height) / 2;
        double topLeft = Clamp(cornerRadius.TopLeft, maxRadius);
        double topRight = Clamp(cornerRadius.TopRight, maxRadius);
        double bottomRight = Clamp(cornerRadius.BottomRight, maxRadius);
        double bottomLeft = Clamp(cornerRadius.BottomLeft, maxRadius);

        var figure = new PathFigure
        {
            StartPoint = new Point(rect.Left + topLeft, rect.Top),
            IsClosed = true,
            IsFilled = true
        };

        // Segments are added with isStroked false, so the figure is filled but draws no outline.
        figure.Segments.Add(new LineSegment(new Point(rect.Right - topRight, rect.Top), false));
        AddCorner(figure, new Point(rect.Right, rect.Top + topRight), topRight);

        figure.Segments.Add(new LineSegment(new Point(rect.Right, rect.Bottom - bottomRight), false));
        AddCorner(figure, new Point(rect.Right - bottomRight, rect.Bottom), bottomRight);

        figure.Segments.Add(new LineSegment(new Point(rect.Left + bottomLeft, rect.Bottom), false));
        AddCorner(figure, new Point(rect.Left, rect.Bottom - bottomLeft), bottomLeft);

        figure.Segments.Add(new LineSegment(new Point(rect.Left, rect.Top + topLeft), false));
        AddCorner(figure, new Point(rect.Left + topLeft, rect.Top), topLeft);

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        // Freezing makes the geometry read-only, so it can be shared across threads.
        geometry.Freeze();

        return geometry;
    }

    private static void AddCorner(PathFigure figure, Point endPoint, double radius)
    {
        // A zero radius adds no arc; the next straight segment starts from the same corner point,
        // which leaves a square corner.
        if (radius <= 0)
        {
            return;
        }

        figure.Segments.Add(new ArcSegment(
            endPoint,
            new Size(radius, radius),
            0,
            false,
            SweepDirection.Clockwise,
            false));
    }

    private static double Clamp(double radius, double maxRadius)
    {
        if (double.IsNaN(radius) || radius <= 0)
        {
            return 0;
        }

        return Math.Min(radius, maxRadius);
    }
}
