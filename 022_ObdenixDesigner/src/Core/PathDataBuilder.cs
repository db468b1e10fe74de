using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// The debugger shows the finished path string instead of the builder object.
    /// </summary>
    [DebuggerDisplay("{ToSvgString()}")]
    internal class PathDataBuilder
    {
        /// <summary>
        /// Commands are only appended, never removed, so the path grows in call order and derived
        /// classes can add their own commands.
        /// </summary>
        protected StringBuilder SvgPath { get; } = new StringBuilder();

        /// <summary>
        /// True only until the first append; an appended empty string keeps it true.
        /// </summary>
        public bool IsEmpty => SvgPath.Length == 0;

        #region SVG absolute commands building

        /// <summary>
        /// Begins new sub-path with an initial point at the specified coordinates.
        /// </summary>
        /// <param name="point">A <see cref="Point"/> used for the coordinates of initial point.</param>
        /// <seealso href="http://www.w3.org/TR/SVG/paths.html#PathDataMovetoCommands">MoveTo command</seealso>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder StartPoint(Point point) => MoveTo(point.X, point.Y);

        /// <summary>
        /// Begins new sub-path with an initial point at the specified coordinates.
        /// </summary>
        /// <param name="x">The X coordinate of the initial point moving to.</param>
        /// <param name="y">The Y coordinate of the initial point moving to.</param>
        /// <seealso href="http://www.w3.org/TR/SVG/paths.html#PathDataMovetoCommands">MoveTo command</seealso>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder StartPoint(double x, double y) => MoveTo(x, y);

        /// <summary>
        /// Draws target path closing the sub-path. Using a close path command will cause an automatic 
        /// straight line to be inserted from the current point to the initial point of the current sub-path.
        /// </summary>
        /// <seealso href="http://www.w3.org/TR/SVG/paths.html#PathDataClosePathCommand">Close path command</seealso>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder Close() => Append(" Z");

        /// <summary>
        /// Moves the current point to the target point without drawing.
        /// </summary>
        /// <param name="x">The X coordinate of the point to move to.</param>
        /// <param name="y">The Y coordinate of the point to move to.</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder MoveTo(double x, double y) => Append(" M").Point(x, y);

        /// <summary>
        /// Draws straight line to the target point.
        /// </summary>
        /// <param name="x">The X coordinate of the point which line moves to.</param>
        /// <param name="y">The Y coordinate of the point which line moves to.</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder LineTo(double x, double y) => Append(" L").Point(x, y);

        /// <summary>
        /// Draws straight line from the current point by the given distances.
        /// </summary>
        /// <param name="x">The distance to move to right (Can be negative).</param>
        /// <param name="y">The distance to move down (Can be negative).</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder LineToR(double x, double y) => Append(" l").Point (x, y);

        /// <summary>
        /// Draws a vertical line from the current point to the target point, which will always
        /// match the current point's X coordinate.
        /// </summary>
        /// <param name="y">The Y coordinate of the point which line moves to.</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder VerticalLineTo(double y) => Append(" V " + y.ToString(CultureInfo.InvariantCulture) + " ");

        /// <summary>
        /// Draws a vertical line from the current point by the given distance, keeping
        /// the current point's X coordinate.
        /// </summary>
        /// <param name="dy">The distance to move up or down (Can be negative).</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder VerticalLineToR(double dy) => Append(" v " + dy.ToString(CultureInfo.InvariantCulture) + " ");

        /// <summary>
        /// Draws a horizontal line from the current point to the target point, which will always
        /// match the current point's Y coordinate.
        /// </summary>
        /// <param name="x">The X coordinate of the point which line moves to.</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder HorizontalLineTo(double x) => Append(" H " + x.ToString(CultureInfo.InvariantCulture) + " ");

        /// <summary>
        /// Draws a horizontal line from the current point by the given distance, keeping
        /// the current point's Y coordinate.
        /// </summary>
        /// <param name="dx">The distance to move to right (Can be negative).</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder HorizontalLineToR(double dx) => Append(" h " + dx.ToString(CultureInfo.InvariantCulture) + " ");

        /// <summary>
        /// Adds x,y coordinates to the path.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder Point(double x, double y) => Append($" {x.ToString(CultureInfo.InvariantCulture)},{y.ToString(CultureInfo.InvariantCulture)} ");

        /// <summary>
        /// Adds text command to the path.
        /// </summary>
        /// <param name="command">Text helper to append.</param>
        /// <returns>Reference to this object.</returns>
        public PathDataBuilder Append(string command)
        {
            // Text is appended unchecked, so callers must supply valid path syntax and their own
            // spacing.
            SvgPath.Append(command);
            return this;
        }
        #endregion

        #region Overrides & Helpers
        /// <summary>
        /// Returns the text representation of the built path.
        /// </summary>
        /// <returns>The path data in SVG format.</returns>
        public string ToSvgString() => SvgPath.ToString().Replace("  ", " ").Trim();
        #endregion
    }
}
