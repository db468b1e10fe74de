/*
 * Draws a rounded balloon outline with a triangular tail: on the top edge for TopCenter, and on
 * the bottom edge for every other placement. OnRender asks DrawOutline for the shape, which builds
 * path markup from the shared corner fragments and parses it into a geometry. OnRender then
 * freezes that geometry, fills it with Background and strokes it with Stroke. Every visual
 * property is registered as AffectsRender. A shared callback also calls InvalidateVisual, but only
 * after the first render has finished.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls
{
    internal class PopupBalloon : UIElement
    {
        public PopupBalloonTailPlacement TailPlacement
        {
            get { return (PopupBalloonTailPlacement)GetValue(TailPlacementProperty); }
            set { SetValue(TailPlacementProperty, value); }
        }

        public double TailHeight
        {
            get { return (double)GetValue(TailHeightProperty); }
            set { SetValue(TailHeightProperty, value); }
        }

        public double TailWidth
        {
            get { return (double)GetValue(TailWidthProperty); }
            set { SetValue(TailWidthProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Set at the end of the first OnRender. Until then, property changes skip the explicit
        /// InvalidateVisual.
        /// </summary>
        protected bool InitialRendered { get; set; }

        public static readonly DependencyProperty TailPlacementProperty =
            DependencyProperty.Register(nameof(TailPlacement), typeof(PopupBalloonTailPlacement),
                typeof(PopupBalloon),
                new FrameworkPropertyMetadata(PopupBalloonTailPlacement.TopCenter, FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDependencyPropertyChanged));
        public static readonly DependencyProperty TailHeightProperty =
            DependencyProperty.Register(nameof(TailHeight), typeof(double), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(11.0, FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDependencyPropertyChanged));
        public static readonly DependencyProperty TailWidthProperty =
            DependencyProperty.Register(nameof(TailWidth), typeof(double), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(11.0, FrameworkPropertyMetadataOptions.AffectsRender, OnDependencyPropertyChanged));

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDependencyPropertyChanged));
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDependencyPropertyChanged));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender,
                    OnDependencyPropertyChanged));

        /// <summary>
        /// The corner radius and arc fragments are built once and shared by all instances.
        /// </summary>
        private static CornerPathInfo _cornerPathInfo = MakeCorners();

        private static void OnDependencyPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupBalloon balloon && balloon.InitialRendered)
            {
                balloon.InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var outline = DrawOutline(RenderSize, TailPlacement, TailWidth, TailHeight, StrokeThickness);
            // A frozen geometry or pen can no longer change, which lets WPF skip change tracking
            // for it during rendering.
            if (outline.CanFreeze)
            {
                outline.Freeze();
            }
            // A thickness of zero or less draws the fill only, with no pen.
            if (StrokeThickness > 0)
            {
                var pen = new Pen(Stroke, StrokeThickness);
                if (pen.CanFreeze)
                {
                    pen.Freeze();
                }
                drawingContext.DrawGeometry(Background, pen, outline);
            }
            else
            {
                drawingContext.DrawGeometry(Background, null, outline);
            }

            InitialRendered = true;
        }

        protected virtual Geometry DrawOutline(Size size, PopupBalloonTailPlacement tailPlacement, double TailWidth, double TailHeight,
            double strokeThickness)
        {
            var builder = new PathDataBuilder();
            // Drawing starts strokeOffset in from each edge so the stroke stays inside RenderSize:
            // a 3-unit margin, plus half the stroke when it is at least 1. cornerRadius holds the
            // corner diameter (2 × 6 = 12), the length two arcs add to a straight side.
            var strokeOffset = 3 + (strokeThickness < 1.0 ? 0.0 : strokeThickness / 2.0);
            var width = size.Width - 2 * strokeOffset;
            var height = size.Height - 2 * strokeOffset;
            var cornerRadius = _cornerPathInfo.Radius * 2.0;

            if (tailPlacement == PopupBalloonTailPlacement.TopCenter)
            {
                // Example for a 200 × 100 balloon with the default 11 × 11 tail and stroke 2. The
                // offset is 4, the width 192 and the height 92. The corner fragment moves the
                // start to (4, 19) and arcs to (10, 13). A run of 84.5 reaches the tail, which
                // peaks at (100, 2) and comes back to y 13 at x 105.5.
                builder.MoveTo(strokeOffset, TailHeight + strokeThickness);
                builder.Append(_cornerPathInfo.PathTopLeft);
                builder.HorizontalLineToR((width - TailWidth - cornerRadius) / 2.0);
                builder.LineToR(TailWidth / 2.0, -TailHeight);
                builder.LineToR(TailWidth / 2.0, TailHeight);
                builder.HorizontalLineToR((width - TailWidth - cornerRadius) / 2.0);
                builder.Append(_cornerPathInfo.PathTopRight);
                // Side length is the height minus the tail and the corner diameter, plus the
                // stroke thickness (or the offset for strokes thinner than 1). In the example this
                // is 92 − 11 − 12 + 2 = 71. The left side uses the same value negated, so the path
                // returns to its start point before Close.
                builder.VerticalLineToR(height - TailHeight - cornerRadius + (strokeThickness < 1.0 ? strokeOffset : strokeThickness));
                builder.Append(_cornerPathInfo.PathBottomRight);
                builder.HorizontalLineToR(-width + cornerRadius);
                builder.Append(_cornerPathInfo.PathBottomLeft);
                builder.VerticalLineToR(-height + TailHeight + cornerRadius - (strokeThickness < 1.0 ? strokeOffset : strokeThickness));
            }
            else
            {
                // The tail sits on the bottom. The body starts at the top margin, and the tail is
                // drawn leftwards along the bottom edge, pointing down. With the same numbers, the
                // path runs from (4, 10) and the tail apex lands at (100, 98).
                builder.MoveTo(strokeOffset, strokeOffset);
                builder.Append(_cornerPathInfo.PathTopLeft);
                builder.HorizontalLineToR(width - cornerRadius);
                builder.Append(_cornerPathInfo.PathTopRight);
                builder.VerticalLineToR(height - TailHeight - cornerRadius + (strokeThickness < 1.0 ? strokeOffset : strokeThickness));
                builder.Append(_cornerPathInfo.PathBottomRight);
                builder.HorizontalLineToR(-((width - TailWidth - cornerRadius) / 2.0));
                builder.LineToR(-(TailWidth / 2.0), TailHeight);
                builder.LineToR(-(TailWidth / 2.0), -TailHeight);
                builder.HorizontalLineToR(-((width - TailWidth - cornerRadius) / 2.0));
                builder.Append(_cornerPathInfo.PathBottomLeft);
                builder.VerticalLineToR(-height + TailHeight + cornerRadius - (strokeThickness < 1.0 ? strokeOffset : strokeThickness));
            }

            builder.Close();

            // The builder's output must be valid WPF path markup, because GeometryConverter parses
            // it. The cast relies on the converter returning a StreamGeometry.
            var pathData = builder.ToSvgString();
            var converter = new GeometryConverter();
            var geometry = (StreamGeometry)converter.ConvertFromString(pathData);

            return geometry;
        }

        /// <summary>
        /// Each corner is an arc of radius 6 spanning 6 units sideways and 6 vertically, in the
        /// direction its side is travelled. The top-left piece first moves down one radius, so the
        /// path's start point sits on the left side just below that corner.
        /// </summary>
        private static CornerPathInfo MakeCorners()
        {
            var cornerRadius = 6;
            var topLeft = PathData.MoveBy(0, cornerRadius) +
                          PathData.Arc("a", "0 0,1", cornerRadius, new Point(cornerRadius, -cornerRadius));
            var topRight = PathData.Arc("a", "0 0,1", cornerRadius, new Point(cornerRadius, cornerRadius));
            var bottomLeft = PathData.Arc("a", "0 0,1", cornerRadius, new Point(-cornerRadius, -cornerRadius));
            var bottomRight = PathData.Arc("a", "0 0,1", cornerRadius, new Point(-cornerRadius, cornerRadius));

            return new CornerPathInfo(cornerRadius, topLeft, topRight, bottomLeft, bottomRight);
        }

        /// <summary>
        /// Immutable holder for the corner radius and the four corner path fragments.
        /// </summary>
        public class CornerPathInfo
        {
            public double Radius { get; }
            public string PathTopLeft { get; }
            public string PathTopRight { get; }
            public string PathBottomLeft { get; }
            public string PathBottomRight { get; }

            public CornerPathInfo(double radius, string pathTopLeft, string pathTopRight, string pathBottomLeft, string pathBottomRight)
            {
                this.Radius = radius;
                this.PathTopLeft = pathTopLeft;
                this.PathTopRight = pathTopRight;
                this.PathBottomLeft = pathBottomLeft;
                this.PathBottomRight = pathBottomRight;
            }
        }
    }
}
