/*
 * Static helpers that each return one SVG path-data fragment as a string; callers concatenate the
 * fragments themselves. Every number is formatted with the invariant culture, so the decimal
 * separator is always '.' and cannot clash with the ',' between x and y. Fragments carry their own
 * leading and trailing spaces, so the joined text can contain double spaces. Uppercase commands
 * use absolute coordinates and lowercase ones use relative offsets.
 */
using System;
using System.Globalization;
using System.Windows;
using static System.Array;

namespace Obdenix.Designer.Core
{
    internal static class PathData
    {
        public static string Point(Point point) => Point(point.X, point.Y);
        /// <summary>
        /// Example: Point(1.5, -2) gives " 1.5,-2 ", with the padding that lets fragments be joined
        /// without separators.
        /// </summary>
        public static string Point(double x, double y) => $" {x.ToString(CultureInfo.InvariantCulture)},{y.ToString(CultureInfo.InvariantCulture)} ";
        public static string StartPoint(Point point) => StartPoint(point.X, point.Y);
        /// <summary>
        /// Produces the same text as MoveTo, e.g. StartPoint(1, 2) gives " M 1,2 ", which is an
        /// absolute move that starts a sub-path.
        /// </summary>
        public static string StartPoint(double x, double y) => $" M{Point(x, y)}";
        public static string Close() => " Z ";
        public static string CubicBezierCurve(Point controlPoint1, Point controlPoint2, Point endPoint) => Curve("C", controlPoint1, controlPoint2, endPoint);
        public static string CubicBezierCurve(double x1, double y1, double x2, double y2, double x3, double y3) => Curve("C", Point(x1, y1), Point(x2, y2), Point(x3, y3));
        /// <summary>
        /// The lowercase "c" makes the control points and end point offsets from the current point.
        /// </summary>
        public static string CubicBezierCurveR(Point controlPoint1, Point controlPoint2, Point endPoint) => Curve("c", controlPoint1, controlPoint2, endPoint);
        public static string CubicBezierCurveR(double x1, double y1, double x2, double y2, double x3, double y3) => Curve("c", Point(x1, y1), Point(x2, y2), Point(x3, y3));
        /// <summary>
        /// Each Point is turned into its padded string through the Point(Point) overload, then the
        /// call goes on to the string overload below.
        /// </summary>
        public static string Curve(string command, params Point[] points) => Curve(command, ConvertAll(points, Point));
        /// <summary>
        /// Uses an empty separator because each point string is already padded, e.g. Curve("C", "
        /// 1,2 ", " 3,4 ") gives " C  1,2  3,4 ".
        /// </summary>
        public static string Curve(string command, params string[] points) => $" {command} {string.Join(string.Empty, points)}";
        public static string MoveTo(double x, double y) => $" M{Point(x, y)}";
        public static string MoveBy(double dx, double dy) => $" m{Point(dx, dy)}";
        /// <summary>
        /// Emits the relative "l" command despite its name, so dx and dy are offsets from the
        /// current point.
        /// </summary>
        public static string LineTo(double dx, double dy) => $" l{Point(dx, dy)}";
        /// <summary>
        /// One "l" command with several relative points, so each point draws a further segment from
        /// the end of the previous one.
        /// </summary>
        public static string LineTo(params Point[] points) => $" l {string.Join(string.Empty, ConvertAll(points, Point))}";
        public static string VerticalLineTo(double y) => $" V {y.ToString(CultureInfo.InvariantCulture)} ";
        public static string VerticalLineToR(double dy) => $" v {dy.ToString(CultureInfo.InvariantCulture)} ";
        public static string HorizontalLineTo(double x) => $" H {x.ToString(CultureInfo.InvariantCulture)} ";
        public static string HorizontalLineToR(double dx) => $" h {dx.ToString(CultureInfo.InvariantCulture)} ";
        /// <summary>
        /// The radius is written twice, as both x and y radius, so the arc is circular. flags is
        /// inserted verbatim and must hold the rotation and flag values. The endpoint goes through
        /// Point.ToString and not the padded Point helper.
        /// </summary>
        public static string Arc(string command, string flags, double radius, Point point) => $" {command} {radius.ToString(CultureInfo.InvariantCulture)} {radius.ToString(CultureInfo.InvariantCulture)} {flags} {point.ToString(CultureInfo.InvariantCulture)}";
    }
}
