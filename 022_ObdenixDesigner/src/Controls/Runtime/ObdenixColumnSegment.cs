 /*
  * Adds rounded corners, stroke, an optional gradient fill and horizontal threshold lines to the
  * library's column segment. CreateVisual wraps the drawing from the CreateVisual extension in a
  * ContentControl and assigns it to the inherited control field, which UpdateThresholdValueLines
  * reads back. Each Update derives corner radius, stroke and thickness, optionally converts the
  * fill, lets the base lay out the column and then redraws the threshold lines. The dependency
  * property callbacks only raise property-change notifications, so new values show up on the next
  * Update.
  */
 using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Obdenix.Designer.Helpers;
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixColumnSegment : ColumnSegment, IObdenixRoundedCornerSegment, IObdenixThresholdValueSegment, IObdenixGradientHandling
{
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixColumnSegment), new PropertyMetadata(new CornerRadius(0.0), OnCornerRadiusPropertyChanged));
    public CornerRadius CornerRadius
    {
        get { return (CornerRadius)GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }
    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSegment)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
    }
    protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
    {
        OnPropertyChanged("CornerRadius");
    }

    public static readonly DependencyProperty RoundedCornersPositionProperty = DependencyProperty.Register("RoundedCornersPosition", typeof(RoundedCornersPosition), typeof(ObdenixColumnSegment), new PropertyMetadata(RoundedCornersPosition.None, OnRoundedCornersPositionPropertyChanged));
    public RoundedCornersPosition RoundedCornersPosition
    {
        get { return (RoundedCornersPosition)GetValue(RoundedCornersPositionProperty); }
        set { SetValue(RoundedCornersPositionProperty, value); }
    }
    private static void OnRoundedCornersPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSegment)d).OnRoundedCornersPositionChanged((RoundedCornersPosition)e.OldValue, (RoundedCornersPosition)e.NewValue);
    }
    protected virtual void OnRoundedCornersPositionChanged(RoundedCornersPosition oldValue, RoundedCornersPosition newValue)
    {
        OnPropertyChanged("RoundedCornersPosition");
    }

    /// <summary>
    /// Explicit implementations expose the base segment's data coordinates through
    /// IObdenixRoundedCornerSegment.
    /// </summary>
    double IObdenixRoundedCornerSegment.XData => XData;
    double IObdenixRoundedCornerSegment.YData => YData;

    /// <summary>
    /// Threshold definitions in string form, reparsed on every threshold-line pass; null or
    /// whitespace leaves the column without lines.
    /// </summary>
    public static readonly DependencyProperty ThresholdValuesProperty = DependencyProperty.Register("ThresholdValues", typeof(string), typeof(ObdenixColumnSegment), new PropertyMetadata(null, OnThresholdValuesPropertyChanged));

    public string ThresholdValues
    {
        get { return (string)GetValue(ThresholdValuesProperty); }
        set { SetValue(ThresholdValuesProperty, value); }
    }
    private static void OnThresholdValuesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSegment)d).OnThresholdValuesChanged((string)e.OldValue, (string)e.NewValue);
    }
    protected virtual void OnThresholdValuesChanged(string oldValue, string newValue)
    {
        OnPropertyChanged("ThresholdValues");
    }

    public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register("IsGradient", typeof(bool), typeof(ObdenixColumnSegment), new PropertyMetadata(false, OnIsGradientPropertyChanged));

    public bool IsGradient
    {
        get { return (bool)GetValue(IsGradientProperty); }
        set { SetValue(IsGradientProperty, value); }
    }
    private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixColumnSegment)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
    }
    protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
    {
        OnPropertyChanged("IsGradient");
    }

    public override UIElement CreateVisual(Size size)
    {
        // Stored in the inherited control field. Its content must be a Canvas for threshold lines
        // to be added, and Tag points back at this segment.
        control = new ContentControl
        {
            Content = this.CreateVisual(),
            Tag = this
        };

        return control;
    }

    /// <summary>
    /// Recomputes the corner radius alone, without the rest of Update.
    /// </summary>
    public virtual void UpdateCornerRadius()
    {
        CornerRadius = this.CreateCornerRadius();
    }

    public override void Update(IChartTransformer transformer)
    {
        // These are set before base.Update so the column is drawn with them in the same pass.
        CornerRadius = this.CreateCornerRadius();
        Stroke = this.CreateStroke();
        StrokeThickness = this.CreateStrokeThickness();

        if(IsGradient)
        {
            // Columns pass false to the gradient helper, as areas do; bars pass true.
            Interior = SfChartHelper.CreateLinearGradientBrushFrom(Interior, false);
        }

        base.Update(transformer);

        // Lines are drawn after base.Update so they use RectX and Width as they stand once the
        // base has laid out the column.
        UpdateThresholdValueLines(transformer);
    }

    public virtual void UpdateThresholdValueLines(IChartTransformer transformer)
    {
        var elementCanvas = control.Content as Canvas;
        var thresholdValues = ThresholdValues;

        // Clearing first keeps lines from earlier updates from piling up on the canvas.
        this.RemoveThresholdValueLines(elementCanvas);

        if(thresholdValues.IsNotNullOrWhiteSpace())
        {
            foreach(var thresholdValueDefinition in ThresholdValueDefinitionCollection.FromStringRepresentation(thresholdValues))
            {
                // Only definitions with ShowLine set and a value that parses as a double draw a
                // line. For a value of 50, (XData, 50) is mapped to the screen and a horizontal
                // line spans the column from RectX to RectX + Width at that point's Y.
                if(thresholdValueDefinition.ShowLine && double.TryParse(thresholdValueDefinition.ValueOrBinding, out var thresholdValue))
                {
                    var point = transformer.TransformToVisible(XData, thresholdValue);
                    // Points with a negative screen coordinate are skipped.
                    if(point.X >= 0 && point.Y >= 0)
                    {
                        var line = new Line();
                        line.X1 = RectX;
                        line.Y1 = point.Y;
                        line.X2 = RectX + Width;
                        line.Y2 = point.Y;
                        line.Stroke = thresholdValueDefinition.LineBrush;
                        line.StrokeThickness = thresholdValueDefinition.LineThickness;

                        elementCanvas.Children.Add(line);
                    }
                }
            }
        }
    }
}
