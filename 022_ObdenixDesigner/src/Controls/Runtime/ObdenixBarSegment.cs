/*
 * Adds rounded corners, stroke, an optional gradient fill and vertical threshold lines to the
 * library's bar segment. CreateVisual wraps the drawing built by the CreateVisual extension in a
 * ContentControl and stores it in the base's non-public control field, where
 * UpdateThresholdValueLines later finds it. Each Update first derives corner radius, stroke and
 * thickness, then optionally converts the fill, lets the base lay out the bar and finally redraws
 * the threshold lines. The dependency property callbacks only raise property-change notifications,
 * so new values reach the visual on the next Update.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Obdenix.Designer.Helpers;
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixBarSegment : BarSegment, IObdenixRoundedCornerSegment, IObdenixThresholdValueSegment, IObdenixGradientHandling
{
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixBarSegment), new PropertyMetadata(new CornerRadius(0.0), OnCornerRadiusPropertyChanged));
    public CornerRadius CornerRadius
    {
        get { return (CornerRadius)GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }
    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixBarSegment)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
    }
    protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
    {
        OnPropertyChanged("CornerRadius");
    }

    public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register("RoundedCornersPosition", typeof(RoundedCornersPosition), typeof(ObdenixBarSegment), new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));
    public RoundedCornersPosition RoundedCornersPosition
    {
        get { return (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty); }
        set { SetValue(RoundedCornersPositionProperty, value); }
    }
    private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixBarSegment)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue);
    }
    protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
    {
        OnPropertyChanged("RoundedCornersPosition");
    }

    /// <summary>
    /// Explicit implementations hand the base segment's data coordinates to
    /// IObdenixRoundedCornerSegment, so code working through that interface can read them.
    /// </summary>
    double IObdenixRoundedCornerSegment.XData => XData;
    double IObdenixRoundedCornerSegment.YData => YData;

    /// <summary>
    /// Threshold definitions in their string representation, reparsed on every
    /// UpdateThresholdValueLines call; null or whitespace means no lines are drawn.
    /// </summary>
    public static readonly DependencyProperty ThresholdValuesProperty = DependencyProperty.Register("ThresholdValues", typeof(string), typeof(ObdenixBarSegment), new PropertyMetadata(null, OnThresholdValuesPropertyChanged));

    public string ThresholdValues
    {
        get { return (string)GetValue(ThresholdValuesProperty); }
        set { SetValue(ThresholdValuesProperty, value); }
    }
    private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixBarSegment)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue);
    }
    protected virtual void OnThresholdValuesChanged(string oldValue, string newValue)
    {
        OnPropertyChanged("ThresholdValues");
    }

    public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register("IsGradient", typeof(bool), typeof(ObdenixBarSegment), new PropertyMetadata(false, OnIsGradientPropertyChanged));

    public bool IsGradient
    {
        get { return (bool)GetValue(IsGradientProperty); }
        set { SetValue(IsGradientProperty, value); }
    }
    private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixBarSegment)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
    }
    protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
    {
        OnPropertyChanged("IsGradient");
    }

    /// <summary>
    /// Looked up once per type: the base BarSegment's non-public instance field named control,
    /// written by CreateVisual and read back when threshold lines are drawn.
    /// </summary>
    private static readonly FieldInfo _controlField;
    static ObdenixBarSegment()
    {
        _controlField = typeof(BarSegment).GetField("control", BindingFlags.Instance | BindingFlags.NonPublic);
    }
    public override UIElement CreateVisual(Size size)
    {
        // The wrapper's Tag points back at this segment; its content is expected to be a Canvas,
        // because threshold lines are added to that canvas's children.
        var bar = new ContentControl
        {
            Content = this.CreateVisual(),
            Tag = this
        };
        _controlField.SetValue(this, bar);

        return bar;
    }

    /// <summary>
    /// Recomputes only the corner radius, without the stroke, gradient and layout work that Update
    /// does.
    /// </summary>
    public virtual void UpdateCornerRadius()
    {
        CornerRadius = this.CreateCornerRadius();
    }

    public override void Update(IChartTransformer transformer)
    {
        // Corner radius, stroke and thickness are set before base.Update so the base draws the bar
        // with this pass's values.
        CornerRadius = this.CreateCornerRadius();
        Stroke = this.CreateStroke();
        StrokeThickness = this.CreateStrokeThickness();

        if(IsGradient)
        {
            // Bars pass true to the gradient helper, while columns and areas pass false.
            Interior = SfChartHelper.CreateLinearGradientBrushFrom(Interior, true);
        }

        base.Update(transformer);

        // Runs after base.Update so lines are placed from the rectangle values as they stand once
        // the base has laid out the bar.
        UpdateThresholdValueLines(transformer);
    }

    public virtual void UpdateThresholdValueLines(IChartTransformer transformer)
    {
        var elementCanvas = ((ContentControl)_controlField.GetValue(this)).Content as Canvas;
        var thresholdValues = ThresholdValues;

        // Old lines are removed first so repeated updates don't stack copies on the canvas.
        this.RemoveThresholdValueLines(elementCanvas);

        if(thresholdValues.IsNotNullOrWhiteSpace())
        {
            foreach(var thresholdValueDefinition in ThresholdValueDefinitionCollection.FromStringRepresentation(thresholdValues))
            {
                // Definitions whose value doesn't parse as a double, such as a binding, draw
                // nothing. For a value of 50, (XData, 50) is mapped to a screen point and a
                // vertical line is drawn at that point's X across the bar's full height, from
                // RectY to RectY + Height.
                if(thresholdValueDefinition.ShowLine && double.TryParse(thresholdValueDefinition.ValueOrBinding, out var thresholdValue))
                {
                    var point = transformer.TransformToVisible(XData, thresholdValue);
                    // Points with a negative screen coordinate are dropped.
                    if(point.X >= 0 && point.Y >= 0)
                    {
                        var line = new Line();
                        line.X1 = point.X;
                        line.Y1 = RectY;
                        line.X2 = point.X;
                        line.Y2 = RectY + Height;
                        line.Stroke = thresholdValueDefinition.LineBrush;
                        line.StrokeThickness = thresholdValueDefinition.LineThickness;

                        elementCanvas.Children.Add(line);
                    }
                }
            }
        }
    }
}
