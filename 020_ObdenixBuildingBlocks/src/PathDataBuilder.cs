/*
 * Accumulates path markup in a StringBuilder through chained calls. Each call appends a command or
 * a space-padded point and returns the same builder. ToSvgString gives the final string, which
 * DebuggerDisplay also shows in the debugger.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    [DebuggerDisplay("{ToSvgString()}")]
    public class PathDataBuilder
    {
        /// <summary>
        /// Protected so subclasses can append directly; IsEmpty stays true until something is
        /// appended.
        /// </summary>
        protected StringBuilder SvgPath { get; } = new StringBuilder();

        public bool IsEmpty => this.SvgPath.Length == 0;

        public PathDataBuilder StartPoint(Point point)
        {
            return this.MoveTo(point.X, point.Y);
        }

        public PathDataBuilder StartPoint(double x, double y)
        {
            return this.MoveTo(x, y);
        }

        public PathDataBuilder Close()
        {
            return this.Append(" Z");
        }

        public PathDataBuilder MoveTo(double x, double y)
        {
            return this.Append(" M").Point(x, y);
        }

        /// <summary>
        /// L draws to an absolute point, while LineToR writes lowercase l for an offset from the
        /// current point.
        /// </summary>
        public PathDataBuilder LineTo(double x, double y)
        {
            return this.Append(" L").Point(x, y);
        }

        public PathDataBuilder LineToR(double x, double y)
        {
            return this.Append(" l").Point(x, y);
        }

        public PathDataBuilder VerticalLineTo(double y)
        {
            return this.Append(" V " + y.ToString(CultureInfo.InvariantCulture) + " ");
        }

        public PathDataBuilder VerticalLineToR(double dy)
        {
            return this.Append(" v " + dy.ToString(CultureInfo.InvariantCulture) + " ");
        }

        public PathDataBuilder HorizontalLineTo(double x)
        {
            return this.Append(" H " + x.ToString(CultureInfo.InvariantCulture) + " ");
        }

        public PathDataBuilder HorizontalLineToR(double dx)
        {
            return this.Append(" h " + dx.ToString(CultureInfo.InvariantCulture) + " ");
        }

        public PathDataBuilder Point(double x, double y)
        {
            return this.Append($" {x.ToString(CultureInfo.InvariantCulture)},{y.ToString(CultureInfo.InvariantCulture)} ");
        }

        public PathDataBuilder Append(string command)
        {
            this.SvgPath.Append(command);

            return this;
        }

        /// <summary>
        /// Collapses pairs of spaces to one and trims the ends. For example,
        /// MoveTo(0,0).LineTo(5,0).Close() builds " M 0,0  L 5,0  Z", which becomes "M 0,0 L 5,0
        /// Z".
        /// </summary>
        public string ToSvgString()
        {
            return this.SvgPath.ToString().Replace("  ", " ").Trim();
        }
    }
}
