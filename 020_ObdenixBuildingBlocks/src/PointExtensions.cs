using System;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    public static class PointExtensions
    {
        /// <summary>
        /// Adds a uniform length or value to a point.
        /// </summary>
        /// <param name="point">The point to add to.</param>    
        /// <param name="uniformLength">The uniform length to add.</param>
        /// <returns>The new <see cref="Point"/> value.</returns>
        public static Point Add(this Point point, double uniformLength)
        {
            // For example, (1, 2) plus 3 gives (4, 5).
            return point + new Vector(uniformLength, uniformLength);
        }

        /// <summary>
        /// Adds x and y values to a point.
        /// </summary>
        /// <param name="point">The point to add to.</param>
        /// <param name="x">The x value.</param>
        /// <param name="y">The y value.</param>
        /// <returns>The new <see cref="Point"/> value.</returns>
        public static Point Add(this Point point, double x, double y)
        {
            return point + new Vector(x, y);
        }

        /// <summary>
        /// Indicates if the distance of this point value is within 20.0.
        /// </summary>
        /// <param name="p1">This point value.</param>
        /// <param name="p2">The compare point value.</param>
        /// <returns>True if distance of the two points is lower than 20.0, otherwise false.</returns>
        public static bool NearBy(this Point p1, Point p2)
        {
            // The limit is strict: points exactly 20 apart are not near.
            return p1.GetDistance(p2) < 20.0;
        }

        /// <summary>
        /// Indicates if the x and y values of a two Double values are about equal.
        /// </summary>
        /// <param name="point">The first point value.</param>
        /// <param name="point2">The second point value to determine equality about.</param>
        /// <returns>True if x and y values are about equal, otherwise false.</returns>
        public static bool AreClose(this Point point, Point point2)
        {
            // Each axis is compared on its own with the relative tolerance of
            // DoubleExtensions.AreClose.
            return point.X.AreClose(point2.X) && point.Y.AreClose(point2.Y);
        }

        /// <summary>
        /// Indicates if two Double values are about equal.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value to determine equality about.</param>
        /// <returns>True if the values are about equal, otherwise false.</returns>
        public static bool AreClose(double value1, double value2)
        {
            // This repeats DoubleExtensions.AreClose with the same constants, so a change to one
            // should also be made to the other. It is a plain static method, not an extension.
            if (value1 == value2)
                return true;

            var tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0d) * 2.22044604925031E-16;
            var difference = value1 - value2;

            return -tolerance < difference && tolerance > difference;
        }

        /// <summary>
        /// Gets the distance between two points.
        /// </summary>
        /// <param name="p1">The first point.</param>
        /// <param name="p2">The second point.</param>
        /// <returns>The distance between that two points.</returns>
        public static double GetDistance(this Point p1, Point p2)
        {
            return GetDistance(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Gets the distance between two points.
        /// </summary>
        /// <param name="x1">The x value of the first point.</param>
        /// <param name="y1">The y value of the first point.</param>
        /// <param name="x2">The x value of the second point.</param>
        /// <param name="y2">The y value of the second point.</param>
        /// <returns>The distance between that two points.</returns>
        private static double GetDistance(double x1, double y1, double x2, double y2)
        {
            // This is the Euclidean distance. For (0,0) and (3,4) it gives 5.
            return Math.Sqrt(Math.Pow(x2 - x1, 2.0d) + Math.Pow(y2 - y1, 2.0d));
        }
    }
}
