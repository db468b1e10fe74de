/*
 * Draws a speech-balloon outline: a rounded rectangle with a triangular tail centred on one
 * horizontal edge, filled with Background and stroked with Stroke. The tail sits on the top edge
 * for BottomCenter and on the bottom edge for every other placement. OnRender rebuilds the outline
 * on each pass. DrawOutline emits relative path commands through PathDataBuilder, using corner
 * fragments built once in a static CornerPathInfo, then parses the string into a geometry. Each
 * visual property is a dependency property whose change triggers a repaint, but only after the
 * first render.
 */
using System.Windows;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class PopupBalloon : UIElement
    {
        #region Dependency Properties

        /// <summary>
        /// The default is TopCenter, which draws the tail on the bottom edge; only BottomCenter
        /// puts it on the top edge.
        /// </summary>
        public static readonly DependencyProperty TailPlacementProperty =
            DependencyProperty.Register("TailPlacement", typeof(PopupBalloonTailPlacement), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(PopupBalloonTailPlacement.TopCenter,
                    FrameworkPropertyMetadataOptions.AffectsMeasure, OnDependencyPropertyChanged));

        public PopupBalloonTailPlacement TailPlacement
        {
            get => (PopupBalloonTailPlacement)GetValue(TailPlacementProperty);
            set => SetValue(TailPlacementProperty, value);
        }

        public static readonly DependencyProperty TailHeightProperty =
            DependencyProperty.Register("TailHeight", typeof(double), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(11.0, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDependencyPropertyChanged));

        public double TailHeight
        {
            get => (double)GetValue(TailHeightProperty);
            set => SetValue(TailHeightProperty, value);
        }

        public static readonly DependencyProperty TailWidthProperty =
            DependencyProperty.Register("TailWidth", typeof(double), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(11.0, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDependencyPropertyChanged));

        public double TailWidth
        {
            get => (double)GetValue(TailWidthProperty);
            set => SetValue(TailWidthProperty, value);
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDependencyPropertyChanged));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDependencyPropertyChanged));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(PopupBalloon),
                new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDependencyPropertyChanged));

        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        #endregion

        /// <summary>
        /// Set at the end of the first OnRender. Property changes made before that skip
        /// InvalidateVisual, because the first render reads the current values anyway.
        /// </summary>
        protected bool InitialRendered { get; set; }

        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PopupBalloon element && element.InitialRendered)
            {
                element.InvalidateVisual();
            }
        }

        /// <summary>
        /// Holds the corner radius and the four relative arc fragments that DrawOutline appends as
        /// it traces the outline clockwise: top-left, top-right, bottom-right, bottom-left.
        /// </summary>
        public class CornerPathInfo
        {
            public double Radius { get; }

            public string PathTopLeft { get; }
            public string PathTopRight { get; }
            public string PathBottomLeft { get; }
            public string PathBottomRight { get; }

            public CornerPathInfo(double radius, string pathTopLeft, string pathTopRight, string pathBottomLeft,
                string pathBottomRight)
            {
                Radius = radius;
                PathTopLeft = pathTopLeft;
                PathTopRight = pathTopRight;
                PathBottomLeft = pathBottomLeft;
                PathBottomRight = pathBottomRight;
            }
        }

        /// <summary>
        /// Built once and shared by every instance, so all balloons have the same corner radius.
        /// </summary>
        private static CornerPathInfo _cornerPathInfo = MakeCorners();

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Built from RenderSize and the current tail and stroke values each time the balloon
            // is rendered.
            var outlineGeometry = DrawOutline(RenderSize, TailPlacement, TailWidth, TailHeight, StrokeThickness);

            // Freezing the geometry and the pen makes them immutable, so WPF does not have to
            // track changes to them.
            if (outlineGeometry.CanFreeze)
            {
                outlineGeometry.Freeze();
            }

            // A thickness of zero or less draws the fill only, and no Pen is created.
            if (StrokeThickness > 0)
            {
                var strokePen = new Pen(Stroke, StrokeThickness);

                if (strokePen.CanFreeze)
                {
                    strokePen.Freeze();
                }

                drawingContext.DrawGeometry(Background, strokePen, outlineGeometry);
            }
            else
            {
                drawingContext.DrawGeometry(Background, null, outlineGeometry);
            }

            InitialRendered = true;
        }

        protected virtual Geometry DrawOutline(Size size, PopupBalloonTailPlacement tailPlacement, double TailWidth,
            double TailHeight, double strokeThickness)
        {
            var pathBuilder = new PathDataBuilder();

            const double marginOffset = 3.0;
            // Insets the outline by a fixed 3 plus half the stroke, so the stroke stays inside
            // RenderSize; a stroke below 1 adds nothing. For example, 100×50 with stroke 2 gives
            // offset 4, width 92 and height 42.
            var offset = marginOffset + (strokeThickness < 1 ? 0 : strokeThickness / 2);
            var width = size.Width - 2 * offset;
            var height = size.Height - 2 * offset;

            // The corner diameter: twice the radius of 6 set in MakeCorners, so 12. This is the
            // length that the two corners at the ends of an edge take out of that edge.
            var cornerRadius = _cornerPathInfo.Radius * 2;

            if (tailPlacement == PopupBalloonTailPlacement.BottomCenter)
            {
                // Tail on top: the body starts TailHeight plus the stroke lower, leaving room for
                // the tip above it. The top edge is split around the tail into two runs of (width
                // - TailWidth - 12) / 2; width 92 and TailWidth 11 give 34.5 each.
                pathBuilder.MoveTo(offset, TailHeight + strokeThickness);
                pathBuilder.Append(_cornerPathInfo.PathTopLeft);
                pathBuilder.HorizontalLineToR((width - TailWidth - cornerRadius) / 2);
                pathBuilder.LineToR(TailWidth / 2, -TailHeight);
                pathBuilder.LineToR(TailWidth / 2, TailHeight);
                pathBuilder.HorizontalLineToR((width - TailWidth - cornerRadius) / 2);
                pathBuilder.Append(_cornerPathInfo.PathTopRight);
                // The right edge is shortened by the tail height and both corners. The left-edge
                // step at the end of this branch is its exact negation.
                pathBuilder.VerticalLineToR(height - TailHeight - cornerRadius +
                                            (strokeThickness < 1 ? offset : strokeThickness));
                pathBuilder.Append(_cornerPathInfo.PathBottomRight);
                pathBuilder.HorizontalLineToR(-width + cornerRadius);
                pathBuilder.Append(_cornerPathInfo.PathBottomLeft);
                pathBuilder.VerticalLineToR(-height + TailHeight + cornerRadius -
                                            (strokeThickness < 1 ? offset : strokeThickness));
            }
            else
            {
                // Tail below: the body starts at the top-left inset, and the bottom edge is traced
                // right to left in two runs of (width - TailWidth - 12) / 2 around the tail.
                pathBuilder.MoveTo(offset, offset);
                pathBuilder.Append(_cornerPathInfo.PathTopLeft);
                pathBuilder.HorizontalLineToR(width - cornerRadius);
                pathBuilder.Append(_cornerPathInfo.PathTopRight);
                // Room is left below the body for the tail. With height 42, TailHeight 11 and
                // stroke 2, this step is 42 - 11 - 12 - 2 = 17.
                pathBuilder.VerticalLineToR(height - TailHeight - cornerRadius -
                                            (strokeThickness < 1 ? offset : strokeThickness));
                pathBuilder.Append(_cornerPathInfo.PathBottomRight);
                pathBuilder.HorizontalLineToR(-((width - TailWidth - cornerRadius) / 2));
                pathBuilder.LineToR(-(TailWidth / 2), TailHeight);
                pathBuilder.LineToR(-(TailWidth / 2), -TailHeight);
                pathBuilder.HorizontalLineToR(-((width - TailWidth - cornerRadius) / 2));
                pathBuilder.Append(_cornerPathInfo.PathBottomLeft);
                // Both branches end on the left edge at the subpath start before Close, so the
                // outline closes without a visible seam.
                pathBuilder.VerticalLineToR(-height + TailHeight + cornerRadius +
                                            (strokeThickness < 1 ? offset : strokeThickness));
            }

            pathBuilder.Close();

            // The outline goes through path markup. Parsing that markup with GeometryConverter
            // yields a StreamGeometry, which is what the cast expects.
            var data = pathBuilder.ToSvgString();

            return (StreamGeometry)new GeometryConverter().ConvertFromString(data);
        }

        private static CornerPathInfo MakeCorners()
        {
            // Every corner uses radius 6. CornerPathInfo stores it so that DrawOutline can
            // subtract twice the radius from each edge.
            var r = 6;

            // Each arc ends r away on both axes, turning the path 90° clockwise. The signs follow
            // the direction of travel at that corner: right-up at top-left, right-down at
            // top-right, left-down at bottom-right and left-up at bottom-left.
            var pathTopLeft = PathData.MoveBy(0, r) + PathData.Arc("a", "0 0,1", r, new Point(r, -r));
            var pathTopRight = PathData.Arc("a", "0 0,1", r, new Point(r, r));
            var pathBottomLeft = PathData.Arc("a", "0 0,1", r, new Point(-r, -r));
            var pathBottomRight = PathData.Arc("a", "0 0,1", r, new Point(-r, r));

            return new CornerPathInfo(r, pathTopLeft, pathTopRight, pathBottomLeft, pathBottomRight);
        }
    }
}
