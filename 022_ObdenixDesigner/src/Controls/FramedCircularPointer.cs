/*
 * Draws a circular gauge's range pointer as gradient-filled ring sectors when RangePointerStroke
 * is a gradient brush, in place of the pointer's built-in range drawing. Every redraw goes through
 * UpdateGradientRange, which clears the template's GradientRangePointer canvas. For a
 * LinearGradientBrush it splits the arc from the scale's StartAngle to Value's angle into parts.
 * CreateGradientRangePart draws each part as a sector around 270 degrees, gets its outline from
 * CreateGradientRangePartSegments and rotates it into place. OnApplyTemplate must run before any
 * redraw because it fetches the canvas; it also registers the property callbacks, which are
 * dropped on Unloaded and registered again on a later Loaded.
 */
using Syncfusion.UI.Xaml.Gauges;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Obdenix.Controls.Helpers;
using System;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class FramedCircularPointer : CircularPointer
{
    /// <summary>
    /// Reflection handles for non-public library properties, looked up once in the static
    /// constructor and read on each redraw: the pointer's ParentSize, the scale's ActualCenter and
    /// the gauge's DiffInRadius.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo _piParentSize;
    private static readonly System.Reflection.PropertyInfo _piActualCenter;
    private static readonly System.Reflection.PropertyInfo _piDiffInRadius;


    /// <summary>
    /// Solid color that replaces a fully transparent second gradient stop when the sectors are
    /// drawn (see UpdateGradientPaths); a change redraws only after the template is applied.
    /// </summary>
    public static readonly DependencyProperty GradientTargetStrokeProperty = DependencyProperty.Register(nameof(GradientTargetStroke), typeof(Brush),
        typeof(FramedCircularPointer), new PropertyMetadata(default(Brush), OnGradientTargetStrokePropertyChanged));

    public Brush GradientTargetStroke
    {
        get => (Brush)GetValue(GradientTargetStrokeProperty);
        set => SetValue(GradientTargetStrokeProperty, value);
    }

    private static void OnGradientTargetStrokePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((FramedCircularPointer)d).OnGradientTargetStrokeChanged((Brush)e.OldValue, (Brush)e.NewValue);
    protected virtual void OnGradientTargetStrokeChanged(Brush oldValue, Brush newValue)
    {
        // GradientRangePointer is assigned only in OnApplyTemplate, so a redraw before that would
        // have no canvas to draw into.
        if (TemplateApplied)
        {
            UpdateGradientRange();
        }
    }


    /// <summary>
    /// Found on first access by walking up to the enclosing CircularScale; a null result is not
    /// kept, so the lookup repeats until a scale is found.
    /// </summary>
    private CircularScale _parentScale;
    protected CircularScale ParentScale
    {
        get
        {
            if (_parentScale is null)
            {
                _parentScale = UIHelpers.TryFindParent<CircularScale>(this);
            }
            return _parentScale;
        }
    }

    protected bool TemplateApplied { get; set; }

    protected Canvas GradientRangePointer { get; set; }


    static FramedCircularPointer()
    {
        _piParentSize = typeof(CircularPointer).GetProperty("ParentSize",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        _piActualCenter = typeof(CircularScale).GetProperty("ActualCenter",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        _piDiffInRadius = typeof(Syncfusion.UI.Xaml.Gauges.SfCircularGauge).GetProperty("DiffInRadius",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    }


    public FramedCircularPointer()
    {
        DefaultStyleKey = typeof(FramedCircularPointer);

        Unloaded += OnUnloaded;
        Loaded += OnLoaded;
        SizeChanged += OnSizeChanged;
        PointerPositionChanged += (sender, e) => OnPointerPositionChanged(sender, PointerPlacement);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        GradientRangePointer = GetTemplateChild("GradientRangePointer") as Canvas;

        TemplateApplied = true;

        // Draws once right away so the canvas matches the current stroke and value without waiting
        // for a property change.
        UpdateGradientRange();

        // register to the visual changes of these properties
        _callbacksRemoved = false;
        // With the flag cleared above, the Loaded that follows template application skips its own
        // registration, so each callback is held only once.
        this.RegisterPropertyChangedCallback(CircularPointer.ValueProperty, OnObservedPropertyChanged);
        this.RegisterPropertyChangedCallback(CircularPointer.RangeCapProperty, OnObservedPropertyChanged);
        this.RegisterPropertyChangedCallback(CircularPointer.RangePointerStrokeProperty, OnObservedPropertyChanged);
        this.RegisterPropertyChangedCallback(CircularPointer.RangePointerStrokeThicknessProperty, OnObservedPropertyChanged);
    }

    /// <summary>
    /// Each call first removes all previously drawn sectors, so the canvas holds only the latest
    /// drawing. Any other brush shows the built-in pointer and leaves the canvas empty.
    /// </summary>
    protected virtual void UpdateGradientRange()
    {
        var (start, value) = GetStartAndValue();

        GradientRangePointer.Children.Clear();

        if (RangePointerStroke is GradientBrush)
        {
            RangePointerVisibility = Visibility.Collapsed;

            // Compares values, not angles, with NaN read as 0; at or below StartValue nothing is
            // drawn while the built-in pointer stays collapsed.
            if (value > start)
            {
                UpdateGradientPaths();
            }
        }
        else
        {
            RangePointerVisibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Works in angles: range is the sweep from the scale's StartAngle to Value's angle. Example:
    /// StartValue 0, EndValue 100, StartAngle 135, SweepAngle 270 and Value 50 give value 270 and
    /// range 135.
    /// </summary>
    private void UpdateGradientPaths()
    {
        var start = ParentScale.StartAngle;
        var value = ConvertValueToAngle(Value);
        var range = value - start;

        if (range > 0)
        {
            // Needs a LinearGradientBrush with at least two stops; any other GradientBrush
            // draws no sectors.
            var brush = RangePointerStroke as LinearGradientBrush;
            if (brush == null || brush.GradientStops.Count < 2)
            {
                return;
            }
            var color1 = new System.Windows.Media.Color();
            var color2 = new System.Windows.Media.Color();

            // A StartPoint.X above 0 is read as a reversed gradient, so the stops are swapped;
            // either way color1 is the range's start color and color2 its end color. A fully
            // transparent stop at index 1 takes GradientTargetStroke's color when that is a
            // SolidColorBrush, otherwise the other stop's color.
            if (brush.StartPoint.X > 0)
            {
                color1 = brush.GradientStops[1].Color;
                color2 = brush.GradientStops[0].Color;

                if (color1.A == 0)
                {
                    color1 = (GradientTargetStroke as SolidColorBrush)?.Color ?? color2;
                }
            }
            else
            {
                color1 = brush.GradientStops[0].Color;
                color2 = brush.GradientStops[1].Color;

                if (color2.A == 0)
                {
                    color2 = (GradientTargetStroke as SolidColorBrush)?.Color ?? color1;
                }
            }

            // Start color of the first part, derived from the two colors at fraction 0.15; each
            // later part starts with the previous part's end color, so neighbouring parts join
            // without a color step.
            var last = SfChartHelper.ConvertGradientColors(color1, color2, 0.15);

            // Ranges under 30 degrees become one part with both caps; range 20 gives middle 10, so
            // the sector spans start to start + 20.
            if (range < 30)
            {
                var middle = (value - start) / 2;
                CreateGradientRangePart(start, middle, last, color2, true, true);
            }
            else
            {
                // Five equal parts with end-color offsets stepping from 0.25 to 1. Example: range
                // 200 gives partEachRange 40 and gradientDiff 0.75 / 4 = 0.1875, so the parts end
                // at offsets 0.25, 0.4375, 0.625, 0.8125 and 1.0.
                int numberOfParts = 5;
                double partStart = start;
                double partEachRange = range / numberOfParts;
                double gradientStart = 0.25;
                double gradientOffset = gradientStart;
                double gradientDiff = (1 - gradientStart) / (numberOfParts - 1);

                while (range > 0 && range / numberOfParts >= 180)
                {
                    numberOfParts++;
                }

                for (int ii = 0; ii < numberOfParts; ++ii)
                {
                    double partEnd = partStart + partEachRange;
                    // Every part after the first starts one degree earlier and overlaps the
                    // previous sector instead of meeting it edge to edge; its middle is then half
                    // the widened span, e.g. 20.5 instead of 20 for a 40-degree part.
                    if (partStart > start)
                        partStart--;
                    double middle = (partEnd - partStart) / 2;
                    var color = SfChartHelper.ConvertGradientColors(color1, color2, gradientOffset);
                    CreateGradientRangePart(partStart, middle, last, color, ii == 0, ii == numberOfParts - 1);

                    gradientOffset += gradientDiff;
                    last = color;
                    partStart = partEnd;
                }
            }
        }
    }

    /// <summary>
    /// Builds a sector from startAngle to startAngle + 2 × rangeMidAngle. The outline is made
    /// symmetric about 270 degrees, which lies straight above the center because the y axis points
    /// down. It is then rotated by startAngle − 270 + rangeMidAngle about ActualCenter. Example:
    /// startAngle 135 and rangeMidAngle 20 draw 250–290 and rotate by −115 onto 135–175. The
    /// horizontal brush therefore runs from color1 at the start edge to color2 at the end edge.
    /// </summary>
    private void CreateGradientRangePart(double startAngle, double rangeMidAngle, Color color1, Color color2, bool startPart, bool endPart)
    {
        var brush = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0.5),
            EndPoint = new Point(1, 0.5),
        };

        brush.GradientStops.Add(new GradientStop { Color = color1, Offset = 0.1 });
        brush.GradientStops.Add(new GradientStop { Color = color2, Offset = 0.9 });

        var sectorPointer = new Path
        {
            Fill = brush,
            RenderTransform = new RotateTransform
            {
                Angle = startAngle - 270 + rangeMidAngle,
                CenterX = ((Point)_piActualCenter.GetValue(ParentScale)).X,
                CenterY = ((Point)_piActualCenter.GetValue(ParentScale)).Y,
            }
        };

        var sectorGeometry = new PathGeometry();

        sectorGeometry.Figures.Add(
            new PathFigure
            {
                IsFilled = true,
                IsClosed = true,
                Segments = CreateGradientRangePartSegments(270 - rangeMidAngle, 270 + rangeMidAngle, out PathInfo pathInfo),
                StartPoint = pathInfo.StartPoint
            });

        PathGeometry rangeStartGeometry = null;
        PathGeometry rangeEndGeometry = null;

        // Caps are closed arcs across the ring's width. Their 1×1 size is smaller than the gap
        // between the endpoints, so WPF scales the radius up until the arc fits, giving a
        // semicircle whose diameter is the ring width.
        if (RangeCap != RangeCap.None)
        {
            if (startPart)
            {
                rangeStartGeometry = new PathGeometry
                {
                    Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            IsFilled = true,
                            IsClosed = true,
                            Segments = new PathSegmentCollection
                            {
                                new ArcSegment
                                {
                                    Point = pathInfo.EndPoint,
                                    IsLargeArc = false,
                                    Size = new Size(1, 1),
                                    RotationAngle = 0,
                                    SweepDirection = SweepDirection.Counterclockwise
                                }
                            },
                            StartPoint = pathInfo.StartPoint
                        }
                    }
                };
            }

            // The end cap sweeps clockwise from the outer to the inner ring point at the part's
            // end edge.
            if (endPart)
            {
                rangeEndGeometry = new PathGeometry
                {
                    Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            IsFilled = true,
                            IsClosed = true,
                            Segments = new PathSegmentCollection
                            {
                                new ArcSegment
                                {
                                    Point = pathInfo.EndCapInner,
                                    IsLargeArc = false,
                                    Size = new Size(1, 1),
                                    RotationAngle = 0,
                                    SweepDirection = SweepDirection.Clockwise
                                }
                            },
                            StartPoint = pathInfo.EndCapOuter
                        }
                    }
                };
            }
        }

        // Caps are unioned with the sector so a single Path and brush fill them together.
        if (rangeStartGeometry != null && rangeEndGeometry != null)
        {
            sectorPointer.Data = new CombinedGeometry
            {
                GeometryCombineMode = GeometryCombineMode.Union,
                Geometry1 = sectorGeometry,
                Geometry2 = new CombinedGeometry
                {
                    GeometryCombineMode = GeometryCombineMode.Union,
                    Geometry1 = rangeStartGeometry,
                    Geometry2 = rangeEndGeometry
                }
            };
        }
        else if (rangeStartGeometry != null || rangeEndGeometry != null)
        {
            sectorPointer.Data = new CombinedGeometry
            {
                GeometryCombineMode = GeometryCombineMode.Union,
                Geometry1 = sectorGeometry,
                Geometry2 = (rangeStartGeometry != null ? (Geometry)rangeStartGeometry : rangeEndGeometry)
            };
        }
        else
        {
            sectorPointer.Data = sectorGeometry;
        }
        GradientRangePointer.Children.Add(sectorPointer);
    }

    /// <summary>
    /// Points from CreateGradientRangePartSegments for the caps: StartPoint and EndPoint are the
    /// outer and inner ring points at the start edge; EndCapOuter and EndCapInner are the ones at
    /// the end edge.
    /// </summary>
    private class PathInfo
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Point EndCapOuter { get; set; }
        public Point EndCapInner { get; set; }
    }
    /// <summary>
    /// Returns the ring outline from startAngle to endAngle and fills pathInfo. It yields null when
    /// Value equals the scale's StartValue, when either ParentSize dimension is zero or NaN, or
    /// when no SfCircularGauge ancestor is found.
    /// </summary>
    private PathSegmentCollection CreateGradientRangePartSegments(double startAngle, double endAngle, out PathInfo pathInfo)
    {
        var (start, value) = GetStartAndValue();

        pathInfo = new PathInfo();
        if (start == value)
        {
            return null;
        }

        var pointerSize = (Size)_piParentSize.GetValue(this);
        var actualCenter = (Point)_piActualCenter.GetValue(ParentScale);
        double halfWidth = 0;
        double halfHeight = 0;
        var gauge = UIHelpers.TryFindParent<Syncfusion.UI.Xaml.Gauges.SfCircularGauge>(this);
        double diffInRadius = (double)_piDiffInRadius.GetValue(gauge);

        if (gauge != null)
        {
            if ((pointerSize.Height == 0) || (pointerSize.Width == 0) ||
                double.IsNaN(pointerSize.Width) || double.IsNaN(pointerSize.Height))
            {
                return null;
            }

            halfWidth = pointerSize.Width / 2;
            halfHeight = pointerSize.Height / 2;
        }

        // A whole turn, such as 90 to 450, is cut to 359.99 degrees, because an arc whose
        // endpoints coincide draws nothing.
        if (((endAngle % 360) == startAngle) && (startAngle != endAngle))
            endAngle = startAngle + 359.99;

        if (gauge != null)
        {
            double centerX = actualCenter.X;
            double centerY = actualCenter.Y;

            // Outer radius = min(halfWidth, halfHeight) × SpacingMargin + DiffInRadius; the inner
            // edge lies RangePointerStrokeThickness inside it. Example: ParentSize 200×160,
            // SpacingMargin 1, DiffInRadius 0 and stroke 10 give radii 80 and 70.
            double thickness = Math.Min(halfWidth, halfHeight) * gauge.SpacingMargin + diffInRadius;
            double interiorRadius = 0;
            double exteriorRadius = 0;
            exteriorRadius = interiorRadius = (thickness) * 1;
            exteriorRadius = (exteriorRadius == 0) ? 0 : (exteriorRadius - this.RangePointerStrokeThickness);

            double pathRadius = interiorRadius;
            double pathRadius1 = exteriorRadius;

            double start1 = ConvertDegreesToRadians(startAngle);
            double endAngle1 = ConvertDegreesToRadians(endAngle);

            var startPoint = new Point(centerX + (interiorRadius * Math.Cos(start1)), centerY + (interiorRadius * Math.Sin(start1)));
            var endPoint = new Point(centerX + (interiorRadius * Math.Cos(endAngle1)), centerY + (interiorRadius * Math.Sin(endAngle1)));
            var endPoint1 = new Point(centerX + (exteriorRadius * Math.Cos(start1)), centerY + (exteriorRadius * Math.Sin(start1)));
            var endPoint2 = new Point(centerX + (pathRadius1 * Math.Cos(endAngle1)), centerY + (pathRadius1 * Math.Sin(endAngle1)));

            pathInfo.StartPoint = startPoint;
            pathInfo.EndPoint = endPoint1;
            pathInfo.EndCapOuter = endPoint;
            pathInfo.EndCapInner = endPoint2;

            var pathSegments = new PathSegmentCollection();

            // The outline is a clockwise outer arc from start to end, a line inward at the end
            // edge and a counterclockwise inner arc back, closed by IsClosed. IsLargeArc false
            // takes the shorter way round, so a part must span less than 180 degrees.
            pathSegments.Add(new ArcSegment()
            {
                Point = endPoint,
                IsLargeArc = false,
                Size = new Size(pathRadius, pathRadius),
                RotationAngle = 0,
                SweepDirection = SweepDirection.Clockwise
            });

            pathSegments.Add(new LineSegment()
            {
                Point = endPoint2,
            });

            pathSegments.Add(new ArcSegment()
            {
                Point = endPoint1,
                IsLargeArc = false,
                Size = new Size(pathRadius1, pathRadius1),
                RotationAngle = 0,
                SweepDirection = SweepDirection.Counterclockwise
            });

            return pathSegments;
        }

        return null;
    }

    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
        this.UnregisterPropertyChangedCallback(CircularPointer.ValueProperty, OnObservedPropertyChanged);
        this.UnregisterPropertyChangedCallback(CircularPointer.RangeCapProperty, OnObservedPropertyChanged);
        this.UnregisterPropertyChangedCallback(CircularPointer.RangePointerStrokeProperty, OnObservedPropertyChanged);
        this.UnregisterPropertyChangedCallback(CircularPointer.RangePointerStrokeThicknessProperty, OnObservedPropertyChanged);
        _callbacksRemoved = true;
    }

    private bool _callbacksRemoved;

    /// <summary>
    /// Returns early unless OnUnloaded ran first, so the Loaded after OnApplyTemplate adds no
    /// second set of callbacks; after a reload it registers again and redraws to pick up changes
    /// made while unloaded.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (!_callbacksRemoved)
        {
            return;
        }
        _callbacksRemoved = false;
        this.RegisterPropertyChangedCallback(CircularPointer.ValueProperty, OnObservedPropertyChanged);
        this.RegisterPropertyChangedCallback(CircularPointer.RangeCapProperty, OnObservedPropertyChanged);
        this.RegisterPropertyChangedCallback(CircularPointer.RangePointerStrokeProperty, OnObservedPropertyChanged);
        this.RegisterPropertyChangedCallback(CircularPointer.RangePointerStrokeThicknessProperty, OnObservedPropertyChanged);
        UpdateGradientRange();
    }

    protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (IsLoaded)
        {
            UpdateGradientRange();
        }
    }

    protected virtual void OnPointerPositionChanged(object sender, PointerPosition pointerPosition)
    {
        UpdateGradientRange();
    }

    /// <summary>
    /// Shared handler for Value, RangeCap, RangePointerStroke and RangePointerStrokeThickness;
    /// every change rebuilds all sectors.
    /// </summary>
    protected virtual void OnObservedPropertyChanged(object sender, EventArgs e)
    {
        UpdateGradientRange();
    }

    private (double start, double value) GetStartAndValue()
    {
        var start = ParentScale.StartValue;
        var value = Value;

        if (Double.IsNaN(start))
        {
            start = 0;
        }
        if (Double.IsNaN(value))
        {
            value = 0;
        }

        return (start, value);
    }

    /// <summary>
    /// Clamps Value into [StartValue, EndValue] and maps it linearly onto the sweep. Example:
    /// StartValue 0, EndValue 100, StartAngle 135, SweepAngle 270; Value 150 is clamped to 100,
    /// giving 135 + 2.7 × 100 = 405.
    /// </summary>
    private double ConvertValueToAngle(double Value)
    {
        double minValue = ParentScale.StartValue;
        double maxValue = ParentScale.EndValue;
        double startAngle = ParentScale.StartAngle;
        double sweepAngle = ParentScale.SweepAngle;

        if (Value < minValue)
            Value = minValue;
        if (Value > maxValue)
            Value = maxValue;
        return startAngle + ((sweepAngle / Math.Abs((maxValue - minValue))) * Math.Abs((minValue - Value)));
    }

    private double ConvertDegreesToRadians(double degrees)
    {
        return ((Math.PI / 180.0) * (degrees));
    }
}
