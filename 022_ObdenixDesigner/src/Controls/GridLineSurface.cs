/*
 * Holds positions and brushes for four lines, LineX1 and LineX2 on the horizontal axis and LineY1
 * and LineY2 on the vertical axis, which follow the edges of a box being dragged or resized in the
 * designer. A caller first calls StartDrag to record which edges follow the pointer and to color
 * the lines. It then calls Resize or MouseMove with the box position and size on each step. The
 * Drag flags set by StartDrag are the state these calls share. Line thickness is recomputed each
 * time the control becomes visible, and hiding it turns every line transparent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Obdenix.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Internal class which contains lines dclaration to help the designer displays different lines. this lines allow user to:-
    /// 1 - Resize from the left side,
    /// 2 - Resize from the bottom,
    /// 3 - Resize from the right side,
    /// 4 - Resize from the top,
    /// </summary>
    internal class GridLineSurface : TemplateControl
    {
        /// <summary>
        /// Each line has a double position and a brush. Positions default to 0 and brushes to
        /// DarkRed until StartDrag assigns green or gray.
        /// </summary>
        public static readonly DependencyProperty LineX1Property = DependencyProperty.Register("LineX1", typeof(double), typeof(GridLineSurface), new PropertyMetadata(0.0));
        public static readonly DependencyProperty LineX1ColorProperty = DependencyProperty.Register("LineX1Color", typeof(Brush), typeof(GridLineSurface), new PropertyMetadata(Brushes.DarkRed));
        public double LineX1 { get { return (double)GetValue(LineX1Property); } set { SetValue(LineX1Property, value); } }
        public Brush LineX1Color { get { return (Brush)GetValue(LineX1ColorProperty); } set { SetValue(LineX1ColorProperty, value); } }

        public static readonly DependencyProperty LineY1Property = DependencyProperty.Register("LineY1", typeof(double), typeof(GridLineSurface), new PropertyMetadata(0.0));
        public static readonly DependencyProperty LineY1ColorProperty = DependencyProperty.Register("LineY1Color", typeof(Brush), typeof(GridLineSurface), new PropertyMetadata(Brushes.DarkRed));
        public double LineY1 { get { return (double)GetValue(LineY1Property); } set { SetValue(LineY1Property, value); } }
        public Brush LineY1Color { get { return (Brush)GetValue(LineY1ColorProperty); } set { SetValue(LineY1ColorProperty, value); } }

        public static readonly DependencyProperty LineX2Property = DependencyProperty.Register("LineX2", typeof(double), typeof(GridLineSurface), new PropertyMetadata(0.0));
        public static readonly DependencyProperty LineX2ColorProperty = DependencyProperty.Register("LineX2Color", typeof(Brush), typeof(GridLineSurface), new PropertyMetadata(Brushes.DarkRed));
        public double LineX2 { get { return (double)GetValue(LineX2Property); } set { SetValue(LineX2Property, value); } }
        public Brush LineX2Color { get { return (Brush)GetValue(LineX2ColorProperty); } set { SetValue(LineX2ColorProperty, value); } }

        /// <summary>
        /// Gets or sets LineY2: which defines y-coordinates of line end..
        /// </summary>
        public static readonly DependencyProperty LineY2Property = DependencyProperty.Register("LineY2", typeof(double), typeof(GridLineSurface), new PropertyMetadata(0.0));
        public static readonly DependencyProperty LineY2ColorProperty = DependencyProperty.Register("LineY2Color", typeof(Brush), typeof(GridLineSurface), new PropertyMetadata(Brushes.DarkRed));
        public double LineY2 { get { return (double)GetValue(LineY2Property); } set { SetValue(LineY2Property, value); } }
        public Brush LineY2Color { get { return (Brush)GetValue(LineY2ColorProperty); } set { SetValue(LineY2ColorProperty, value); } }

        /// <summary>
        /// Defaults to 1. OnPropertyChanged replaces it with the reciprocal of the designer's
        /// content scale, so a scale of 2 gives 0.5.
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(GridLineSurface), new PropertyMetadata(1.0));
        public double LineThickness { get { return (double)GetValue(LineThicknessProperty); } set { SetValue(LineThicknessProperty, value); } }


        /// <summary>
        /// This static constructor sets the default name for the class.
        /// </summary>
        static GridLineSurface()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridLineSurface), new FrameworkPropertyMetadata(typeof(GridLineSurface)));
        }

        /// <summary>
        /// OnInitialized event
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Only StartDrag sets these flags. Resize and MouseMove read DragOnTop and DragOnLeft to
        /// decide which edge on each axis comes from the pointer.
        /// </summary>
        public bool DragOnTop { get; set; }
        public bool DragOnLeft { get; set; }
        public bool DragOnBottom { get; set; }
        public bool DragOnRight { get; set; }

        /// <summary>
        /// OnPropertyChanged event.
        /// </summary>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Reacts only to the IsVisible change, matched by comparing the property name as a
            // string.
            if (e.Property.Name == "IsVisible")
            {
                bool visible = (bool)e.NewValue;
                 if (visible == true)
                {
                    // The thickness is the reciprocal of the content scale, so it shrinks as the
                    // content is zoomed in, and a scale of 4 gives 0.25. A scale of 0 falls back
                    // to 1 so there is no division by zero.
                    double linethickness = (this.GetParentOfTypeOrBaseType<DesignerSurface>()?.Designer.ContentScale == 0 ?
                        1 : 1 / this.GetParentOfTypeOrBaseType<DesignerSurface>()?.Designer.ContentScale).Value;
                    LineThickness = linethickness;
                }
                else
                {
                    // Hiding blanks every line, and in this code only StartDrag gives the lines
                    // visible brushes again.
                    LineY1Color = Brushes.Transparent;
                    LineX1Color = Brushes.Transparent;
                    LineY2Color = Brushes.Transparent;
                    LineX2Color = Brushes.Transparent;
                }
            }
        }
 
        public void StartDrag(bool dragOnTop, bool dragOnLeft, bool dragOnBottom, bool dragOnRight)
        {
            DragOnTop = dragOnTop;
            DragOnLeft = dragOnLeft;
            DragOnBottom = dragOnBottom;
            DragOnRight = dragOnRight;

            // Edges that follow the pointer are DarkGreen and fixed edges are DimGray. LineY1
            // pairs with top, LineX1 with left, LineY2 with bottom and LineX2 with right.
            LineY1Color = dragOnTop ? Brushes.DarkGreen : Brushes.DimGray;
            LineX1Color = dragOnLeft ? Brushes.DarkGreen : Brushes.DimGray;
            LineY2Color = dragOnBottom ? Brushes.DarkGreen : Brushes.DimGray;
            LineX2Color = dragOnRight ? Brushes.DarkGreen : Brushes.DimGray;
        }

        public void Resize(double x, double y, double width, double height, bool ignoreGrid)
        {
            // A Hidden surface is shown on the first update, but a Collapsed one stays collapsed
            // because only Hidden is tested.
            if (Visibility == Visibility.Hidden)
            {
                Visibility = Visibility.Visible;
            }


            // Without ignoreGrid each edge is snapped on its own, so the right and bottom edges
            // are snapped from x + width and y + height, not derived from the snapped left and
            // top.
            double posXLeft = ignoreGrid ? x : x.SnapToGrid();
            double posYTop = ignoreGrid ? y : y.SnapToGrid();
            double posXRight = ignoreGrid ? x + width : (x + width).SnapToGrid();
            double posYBottom = ignoreGrid ? y + height : (y + height).SnapToGrid();

            // Only one line per axis moves: the left line when dragging the left edge, otherwise
            // the right line, and likewise top versus bottom, so the opposite edge stays put.
            // Example: DragOnLeft true, DragOnTop false, x 10, y 20, width 50, height 30 and
            // ignoreGrid true set LineX1 to 10 and LineY2 to 50, leaving LineX2 and LineY1
            // unchanged.
            if (DragOnLeft)
            {
                LineX1 = posXLeft;
            }
            if (DragOnTop)
            {
                LineY1 = posYTop;
            }
            if (!DragOnLeft)
            {
                LineX2 = posXRight;
            }
            if (!DragOnTop)
            {
                LineY2 = posYBottom;
            }
        }

        /// <summary>
        /// Moves the whole box. Both lines on each axis change, and the line opposite the anchoring
        /// edge is offset from it by the given size, so the gap between the lines always equals
        /// width or height.
        /// </summary>
        public void MouseMove(double x, double y, double width, double height, bool ignoreGrid)
        {
            if (Visibility == Visibility.Hidden)
            {
                Visibility = Visibility.Visible;
            }

            double posXLeft = ignoreGrid ? x : x.SnapToGrid();
            double posYTop = ignoreGrid ? y : y.SnapToGrid();
            double posXRight = ignoreGrid ? x + width : (x + width).SnapToGrid();
            double posYBottom = ignoreGrid ? y + height : (y + height).SnapToGrid();

            // Example with ignoreGrid true, DragOnTop false, DragOnLeft true, x 10, y 20, width 50
            // and height 30: LineY1 = 50 - 30 = 20, LineX1 = 10, LineY2 = 50 and LineX2 = 10 + 50
            // = 60. With snapping, only top or left is snapped when its flag is set, otherwise
            // bottom or right, and the other line is offset from it by the unsnapped size.
            LineY1 = DragOnTop ? posYTop : posYBottom - height;
            LineX1 = DragOnLeft ? posXLeft : posXRight - width;

            LineY2 = !DragOnTop ? posYBottom : posYTop + height;
            LineX2 = !DragOnLeft ? posXRight : posXLeft + width;
        }
    }
}
