using System;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Controls.Helpers
{
    /// <summary>
    /// Provides methods to apply rounded clipping geometry to framework elements,
    /// ensuring child content respects parent corner radius.
    /// </summary>
    public static class RoundedClipHelper
    {
        /// <summary>
        /// Creates a <see cref="StreamGeometry"/> representing a rectangle with rounded corners.
        /// </summary>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        /// <param name="cornerRadius">Corner radius for each corner.</param>
        /// <returns>A frozen <see cref="StreamGeometry"/> suitable for <see cref="UIElement.Clip"/>.</returns>
        public static Geometry CreateRoundedRectangleGeometry(double width, double height, CornerRadius cornerRadius)
        {
            // A zero or negative size gives a null geometry, which removes any clip when assigned.
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            // Each radius is capped at half the shorter side so opposite arcs can meet but never
            // overlap; a 100x40 rect caps radii at 20.
            double maxRadius = Math.Min(width, height) / 2.0;
            double tl = Clamp(cornerRadius.TopLeft, maxRadius);
            double tr = Clamp(cornerRadius.TopRight, maxRadius);
            double br = Clamp(cornerRadius.BottomRight, maxRadius);
            double bl = Clamp(cornerRadius.BottomLeft, maxRadius);

            var geometry = new StreamGeometry();

            using (var context = geometry.Open())
            {
                // The figure starts after the top-left arc and closes back at this point after the
                // final arc.
                context.BeginFigure(new Point(tl, 0), isFilled: true, isClosed: true);

                // Top edge + top-right corner
                context.LineTo(new Point(width - tr, 0), isStroked: true, isSmoothJoin: false);

                // Zero-radius corners skip ArcTo, leaving a sharp corner from two straight lines.
                if (tr > 0)
                {
                    context.ArcTo(
                        new Point(width, tr),
                        new Size(tr, tr),
                        rotationAngle: 0,
                        isLargeArc: false,
                        SweepDirection.Clockwise,
                        isStroked: true,
                        isSmoothJoin: false);
                }

                // Right edge + bottom-right corner
                context.LineTo(new Point(width, height - br), isStroked: true, isSmoothJoin: false);

                if (br > 0)
                {
                    context.ArcTo(
                        new Point(width - br, height),
                        new Size(br, br),
                        rotationAngle: 0,
                        isLargeArc: false,
                        SweepDirection.Clockwise,
                        isStroked: true,
                        isSmoothJoin: false);
                }

                // Bottom edge + bottom-left corner
                context.LineTo(new Point(bl, height), isStroked: true, isSmoothJoin: false);

                if (bl > 0)
                {
                    context.ArcTo(
                        new Point(0, height - bl),
                        new Size(bl, bl),
                        rotationAngle: 0,
                        isLargeArc: false,
                        SweepDirection.Clockwise,
                        isStroked: true,
                        isSmoothJoin: false);
                }

                // Left edge + top-left corner
                context.LineTo(new Point(0, tl), isStroked: true, isSmoothJoin: false);

                if (tl > 0)
                {
                    context.ArcTo(
                        new Point(tl, 0),
                        new Size(tl, tl),
                        rotationAngle: 0,
                        isLargeArc: false,
                        SweepDirection.Clockwise,
                        isStroked: true,
                        isSmoothJoin: false);
                }
            }

            // Freezing lets the geometry be shared across threads and skips change tracking.
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Applies a rounded rectangle clip to the given <paramref name="element"/>
        /// so its content is cut off at the corner radius boundaries.
        /// Call this whenever the element size changes.
        /// </summary>
        public static void ApplyRoundedClip(FrameworkElement element, CornerRadius cornerRadius)
        {
            if (element == null)
            {
                return;
            }

            // Corners that are all zero or negative clear the clip instead of building a plain
            // rectangle.
            if (IsEmpty(cornerRadius))
            {
                element.Clip = null;
                return;
            }

            // Uses ActualWidth and ActualHeight, which are zero before layout, so the clip stays
            // null until sized.
            element.Clip = CreateRoundedRectangleGeometry(element.ActualWidth, element.ActualHeight, cornerRadius);
        }

        /// <summary>
        /// Subscribes to Loaded and SizeChanged events to keep the clip in sync.
        /// </summary>
        public static void AttachRoundedClip(FrameworkElement element, CornerRadius cornerRadius)
        {
            if (element == null)
            {
                return;
            }

            // The handlers capture element and cornerRadius and are never detached, so calling
            // this twice adds duplicate handlers, and a later radius change needs a new call.
            element.Loaded += (s, e) => ApplyRoundedClip(element, cornerRadius);
            element.SizeChanged += (s, e) => ApplyRoundedClip(element, cornerRadius);

            // Initial application if already loaded
            ApplyRoundedClip(element, cornerRadius);
        }

        /// <summary>
        /// Gets a value indicating whether the corner radius is empty (all zeros).
        /// </summary>
        public static bool IsEmpty(CornerRadius cornerRadius)
        {
            return cornerRadius.TopLeft <= 0
                && cornerRadius.TopRight <= 0
                && cornerRadius.BottomRight <= 0
                && cornerRadius.BottomLeft <= 0;
        }

        private static double Clamp(double value, double max)
        {
            // Negative radii are treated as square corners.
            if (value < 0)
            {
                return 0;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }
    }
}
