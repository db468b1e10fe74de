using System.Windows;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Geometry helpers for WPF Rect values.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// Gets the center of the <see cref="Rect"/>.  
        /// </summary>
        /// <param name="value">The <see cref="Rect"/>.</param>
        /// <returns>The center of the <see cref="Rect"/>.</returns>
        public static Point Center(this Rect value)
        {
            // On Rect.Empty, Width and Height are negative infinity, so the result contains
            // non-finite numbers.
            return new Point(value.Left + (value.Width / 2), value.Top + (value.Height / 2));
        }

        /// <summary>
        /// Gets the top center of the <see cref="Rect"/>.  
        /// </summary>
        /// <param name="value">The <see cref="Rect"/>.</param>
        /// <returns>The center of the <see cref="Rect"/>.</returns>
        public static Point TopCenter(this Rect value)
        {
            return new Point(value.Left + (value.Width / 2), value.Top);
        }

        /// <summary>
        /// Gets the bottom center of the <see cref="Rect"/>.  
        /// </summary>
        /// <param name="value">The <see cref="Rect"/>.</param>
        /// <returns>The center of the <see cref="Rect"/>.</returns>
        public static Point BottomCenter(this Rect value)
        {
            return new Point(value.Left + (value.Width / 2), value.Bottom);
        }
        
        public static double CenterX(this Rect value)
        {
            return value.Left + (value.Width / 2);
        }

        public static double CenterY(this Rect value)
        {
            return value.Top + (value.Height / 2);
        }

        /// <summary>
        /// Gets the scaled version of the <see cref="Rect"/>.  
        /// </summary>
        /// <param name="value">The <see cref="Rect"/>.</param>
        /// <param name="factor">The scale factor.</param>
        /// <returns>The scaled <see cref="Rect"/>.</returns>
        public static Rect Scale(this Rect value, double factor)
        {
            // The origin is scaled as well as the size, so a rectangle not at (0,0) also moves.
            return new Rect(value.X * factor, value.Y * factor, value.Width * factor, value.Height * factor);
        }

        public static bool IntersectX(this Rect value, Rect other)
        {
            // Edges are inclusive, so rectangles that only touch, such as one with Right 10 and
            // another with Left 10, count as overlapping.
            if (value.IsEmpty || other.IsEmpty)
                return false;

            // Contains
            if (value.Left <= other.Left && value.Right >= other.Right)
                return true;

            // Is contained
            if (value.Left >= other.Left && value.Right <= other.Right)
                return true;

            // Left is contained
            if (value.Left >= other.Left && value.Left <= other.Right)
                return true;

            // Right is contained
            if (value.Right >= other.Left && value.Right <= other.Right)
                return true;

            return false;
        }

        public static bool IntersectY(this Rect value, Rect other)
        {
            // Edges are inclusive, as in IntersectX.
            if (value.IsEmpty || other.IsEmpty)
                return false;

            // Contains
            if (value.Top <= other.Top && value.Bottom >= other.Bottom)
                return true;

            // Is contained
            if (value.Top >= other.Top && value.Bottom <= other.Bottom)
                return true;

            // Top is contained
            if (value.Top >= other.Top && value.Top <= other.Bottom)
                return true;

            // Bottom is contained
            if (value.Bottom >= other.Top && value.Bottom <= other.Bottom)
                return true;

            return false;
        }
    }
}
