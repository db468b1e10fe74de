/*
 * Adapts the gauge base to a template holding a linear gauge and its linear scale. When the
 * template is initialised it resolves both parts and picks an orientation and bar length from the
 * control's own Width and Height. It then places the gauge on the side away from the header and
 * sets the scale direction. GaugeOrientation drives both that direction and the placement; only
 * the direction is re-run when the orientation changes later.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Gauges;

namespace Obdenix.Runtime.Controls;

[TemplatePart(Name = GaugeName, Type = typeof(SfLinearGauge))]
[TemplatePart(Name = ScaleName, Type = typeof(LinearScale))]
public class ObdenixSfLinearGauge : ObdenixSfGauge
{
    protected const string GaugeName = "PART_LinearGauge";
    protected const string ScaleName = "PART_LinearScale";
    /// <summary>
    /// Null when the template lacks the named part or it is of another type.
    /// </summary>
    protected SfLinearGauge? GaugePart { get; set; }
    protected LinearScale? ScalePart { get; set; }

    /// <summary>
    /// Defaults to Horizontal. Changes after the template is applied re-run only
    /// UpdateScaleDirection, not the placement.
    /// </summary>
    public static readonly DependencyProperty GaugeOrientationProperty = DependencyProperty.Register("GaugeOrientation", typeof(Orientation),
        typeof(ObdenixSfLinearGauge), new PropertyMetadata(Orientation.Horizontal, OnGaugeOrientationChanged));

    public Orientation GaugeOrientation
    {
        get => (Orientation)GetValue(GaugeOrientationProperty);
        set => SetValue(GaugeOrientationProperty, value);
    }

    private static void OnGaugeOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfLinearGauge)d).OnGaugeOrientationChanged();
    }

    protected virtual void OnGaugeOrientationChanged()
    {
        if (TemplateApplied)
        {
            UpdateScaleDirection();
        }
    }

    /// <summary>
    /// Defaults to 26. UpdateGaugeSizeAndOrientation overwrites it with the longer of Width and
    /// Height.
    /// </summary>
    public static readonly DependencyProperty ScaleBarLengthProperty = DependencyProperty.Register("ScaleBarLength",
        typeof(double), typeof(ObdenixSfLinearGauge), new PropertyMetadata(26.0));

    public double ScaleBarLength
    {
        get => (double)GetValue(ScaleBarLengthProperty);
        set => SetValue(ScaleBarLengthProperty, value);
    }

    public ObdenixSfLinearGauge()
    {
        // Makes the control look up its default style under this type, not under a base type.
        DefaultStyleKey = typeof(ObdenixSfLinearGauge);
    }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();
        GaugePart = GetTemplateChild(GaugeName) as SfLinearGauge;
        ScalePart = GetTemplateChild(ScaleName) as LinearScale;

        // Orientation is settled first because the next two steps read it. Setting
        // GaugeOrientation here already calls UpdateScaleDirection when the template counts as
        // applied, but the callback fires only on an actual change, so the explicit call below
        // covers the unchanged case.
        UpdateGaugeSizeAndOrientation();
        UpdatePositionOfGauge();
        UpdateScaleDirection();
    }

    private void UpdateScaleDirection()
    {
        // Horizontal runs the scale forward and Vertical reverses it. Any other value keeps the
        // current direction.
        ScalePart.ScaleDirection = GaugeOrientation switch
        {
            Orientation.Horizontal => LinearScaleDirection.Forward,
            Orientation.Vertical   => LinearScaleDirection.Backward,
            _                      => ScalePart.ScaleDirection
        };
    }

    /// <summary>
    /// Called only from InitializeTemplate, so later changes to ShowValue, HeaderAlignment or
    /// orientation do not move the gauge.
    /// </summary>
    private void UpdatePositionOfGauge()
    {
        if (GaugePart == null)
        {
            return;
        }

        var horizontalAlignment = HorizontalAlignment.Center;
        var verticalAlignment = VerticalAlignment.Center;

        // With the value hidden there is no header to avoid, and the gauge stays centred on both
        // axes.
        if (ShowValue)
        {
            if (GaugeOrientation == Orientation.Vertical)
            {
                // Vertical gauge: it moves horizontally away from the header. For example, a
                // header on the Left puts the gauge on the Right, and Top or Bottom headers leave
                // it centred.
                switch (HeaderAlignment)
                {
                    case SfGaugeHeaderAlignment.Left:
                    case SfGaugeHeaderAlignment.TopLeft:
                    case SfGaugeHeaderAlignment.BottomLeft:
                        horizontalAlignment = HorizontalAlignment.Right;
                        break;
                    case SfGaugeHeaderAlignment.Right:
                    case SfGaugeHeaderAlignment.TopRight:
                    case SfGaugeHeaderAlignment.BottomRight:
                        horizontalAlignment = HorizontalAlignment.Left;
                        break;
                    default:
                        horizontalAlignment = HorizontalAlignment.Center;
                        break;
                }
            }
            else if (GaugeOrientation == Orientation.Horizontal)
            {
                // Horizontal gauge: it moves vertically away from the header. For example, a Top,
                // TopLeft or TopRight header puts the gauge at the Bottom.
                switch (HeaderAlignment)
                {
                    case SfGaugeHeaderAlignment.Top:
                    case SfGaugeHeaderAlignment.TopLeft:
                    case SfGaugeHeaderAlignment.TopRight:
                        verticalAlignment = VerticalAlignment.Bottom;
                        break;
                    case SfGaugeHeaderAlignment.Bottom:
                    case SfGaugeHeaderAlignment.BottomLeft:
                    case SfGaugeHeaderAlignment.BottomRight:
                        verticalAlignment = VerticalAlignment.Top;
                        break;
                    default:
                        verticalAlignment = VerticalAlignment.Center;
                        break;
                }
            }
        }

        GaugePart.HorizontalAlignment = horizontalAlignment;
        GaugePart.VerticalAlignment = verticalAlignment;
    }

    private void UpdateGaugeSizeAndOrientation()
    {
        // Uses the explicitly set Width and Height. For example, 300 by 40 gives Horizontal with
        // ScaleBarLength 300. Equal sizes, or an unset size (NaN, which fails both comparisons),
        // leave orientation and length unchanged.
        if (Width > Height)
        {
            GaugeOrientation = Orientation.Horizontal;
            ScaleBarLength = Width;
        }
        else if (Width < Height)
        {
            GaugeOrientation = Orientation.Vertical;
            ScaleBarLength = Height;
        }
    }
}
