/*
 * Builds SVG/WPF path-markup fragments as strings so shapes can be assembled by concatenation, as
 * the Constants factories do. Every number is written with the invariant culture, so the decimal
 * separator is always a dot and never clashes with the comma between x and y. Uppercase commands
 * take absolute coordinates and lowercase ones take relative offsets. Most fragments are padded
 * with spaces so adjacent pieces never run together.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public static class PathData
    {
        public static string Point(Point point)
        {
            return Point(point.X, point.Y);
        }

        /// <summary>
        /// For example, (1.5, -2) gives " 1.5,-2 ", with a space on each side.
        /// </summary>
        public static string Point(double x, double y)
        {
            return $" {x.ToString(CultureInfo.InvariantCulture)},{y.ToString(CultureInfo.InvariantCulture)} ";
        }

        public static string StartPoint(Point point)
        {
            return StartPoint(point.X, point.Y);
        }

        public static string StartPoint(double x, double y)
        {
            return " M" + Point(x, y);
        }

        public static string Close()
        {
            return " Z ";
        }

        public static string CubicBezierCurve(Point controlPoint1, Point controlPoint2, Point endPoint)
        {
            return Curve("C", controlPoint1, controlPoint2, endPoint);
        }

        public static string CubicBezierCurve(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            return Curve("C", Point(x1, y1), Point(x2, y2), Point(x3, y3));
        }

        public static string CubicBezierCurveR(Point controlPoint1, Point controlPoint2, Point endPoint)
        {
            return Curve("c", controlPoint1, controlPoint2, endPoint);
        }

        public static string CubicBezierCurveR(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            return Curve("c", Point(x1, y1), Point(x2, y2), Point(x3, y3));
        }

        public static string Curve(string command, params Point[] points)
        {
            return Curve(command, Array.ConvertAll(points, point => Point(point)));
        }

        /// <summary>
        /// Each point string is already space-padded, so the points are joined with no separator.
        /// Curve("c", " 1,2 ", " 3,4 ") yields " c  1,2  3,4 ".
        /// </summary>
        public static string Curve(string command, params string[] points)
        {
            return " " + command + " " + string.Join(string.Empty, points);
        }

        public static string MoveTo(double x, double y)
        {
            return " M" + Point(x, y);
        }

        public static string MoveBy(double dx, double dy)
        {
            return " m" + Point(dx, dy);
        }

        public static string LineTo(double dx, double dy)
        {
            return " l" + Point(dx, dy);
        }

        /// <summary>
        /// Emits one l followed by all the points. In path markup, further coordinate pairs repeat
        /// the lineto, each relative to the previous end point.
        /// </summary>
        public static string LineTo(params Point[] points)
        {
            return " l " + string.Join(string.Empty, Array.ConvertAll(points, point => Point(point)));
        }

        public static string VerticalLineTo(double y)
        {
            return " V " + y.ToString(CultureInfo.InvariantCulture) + " ";
        }

        public static string VerticalLineToR(double dy)
        {
            return " v " + dy.ToString(CultureInfo.InvariantCulture) + " ";
        }

        public static string HorizontalLineTo(double x)
        {
            return " H " + x.ToString(CultureInfo.InvariantCulture) + " ";
        }

        public static string HorizontalLineToR(double dx)
        {
            return " h " + dx.ToString(CultureInfo.InvariantCulture) + " ";
        }

        /// <summary>
        /// Writes the radius twice as equal x and y radii, then the flags string as given
        /// (rotation, large-arc and sweep), then the end point via Point.ToString, which adds no
        /// surrounding spaces. Radius 8, flags "0 0,1" and point (8,8) give " a 8 8 0 0,1 8,8".
        /// </summary>
        public static string Arc(string command, string flags, double radius, Point point)
        {
            return $" {command} {radius.ToString(CultureInfo.InvariantCulture)} {radius.ToString(CultureInfo.InvariantCulture)} {flags} {point.ToString(CultureInfo.InvariantCulture)}";
        }
    }
}
