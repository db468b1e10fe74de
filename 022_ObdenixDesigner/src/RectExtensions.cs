/*
 * Geometry helpers on WPF Rect values: centre coordinates, uniform scaling, and separate overlap
 * tests along the horizontal and vertical axes, so callers can check one axis without the other.
 */
using System.Windows;
namespace Obdenix.Designer
{
    /// <summary>
    ///     Provides different <see cref="Rect"/> extensions (only internal).
    /// </summary>
    internal static class RectExtensions
    {
        /// <summary>
        /// Midpoint of the horizontal span, e.g. Left 10 and Width 30 give 25.
        /// </summary>
        public static double CenterX(this Rect value)
        {
            return value.Left + value.Width / 2;
        }

        public static double CenterY(this Rect value)
        {
            return value.Top + value.Height / 2;
        }

        /// <summary>
        /// Multiplies position as well as size, so the rect scales about the origin: (10, 20, 30,
        /// 40) by 2 becomes (20, 40, 60, 80).
        /// </summary>
        public static Rect Scale(this Rect value, double factor)
        {
            return new Rect(value.X * factor, value.Y * factor, value.Width * factor, value.Height * factor);
        }

        /// <summary>
        /// True when the horizontal spans overlap. The comparisons are inclusive, so spans that
        /// only touch count, e.g. 0–10 and 10–20 match the last case. Empty rects never intersect.
        /// </summary>
        public static bool IntersectX(this Rect value, Rect other)
        {
            if (value.IsEmpty || other.IsEmpty) return false;
            // Value  |--------|
            // Other      |------|
            if (value.Left <= other.Left && value.Right >= other.Right) return true;
            // Value       |------|
            // Other  |--------|
            if (value.Left >= other.Left && value.Right <= other.Right) return true;
            // Value       |----|
            // Other  |------|
            if (value.Left >= other.Left && value.Left <= other.Right) return true;
            // Value  |----|
            // Other       |------|
            if (value.Right >= other.Left && value.Right <= other.Right) return true;

            return false;
        }

        /// <summary>
        /// Same four span cases as IntersectX, applied to Top and Bottom.
        /// </summary>
        public static bool IntersectY(this Rect value, Rect other)
        {
            if (value.IsEmpty || other.IsEmpty) return false;
            // Value  |--------|
            // Other      |------|
            if (value.Top <= other.Top && value.Bottom >= other.Bottom) return true;
            // Value       |------|
            // Other  |--------|
            if (value.Top >= other.Top && value.Bottom <= other.Bottom) return true;
            // Value       |----|
            // Other  |------|
            if (value.Top >= other.Top && value.Top <= other.Bottom) return true;
            // Value  |----|
            // Other       |------|
            if (value.Bottom >= other.Top && value.Bottom <= other.Bottom) return true;

            return false;
        }
    }
}
