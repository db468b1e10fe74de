/*
 * Circular gauge that exposes needle, angle and cap settings as dependency properties and picks
 * four named CircularPointer parts out of its template. Only NeedleSize acts here. Its change
 * callback and InitializeTemplate both pass it to the needle pointer's
 * NeedlePointerStrokeThickness, so a size set before the template exists is applied once the parts
 * are found. The other properties have no change callback in this class.
 */
using Syncfusion.UI.Xaml.Gauges;
using System.Windows;

namespace Obdenix.Designer.Controls;

[TemplatePart(Name = PART_RimPointerName, Type = typeof(CircularPointer))]
[TemplatePart(Name = PART_ValuePointerName, Type = typeof(CircularPointer))]
[TemplatePart(Name = PART_BorderPointerName, Type = typeof(CircularPointer))]
[TemplatePart(Name = PART_NeedlePointerName, Type = typeof(CircularPointer))]
internal class SfCircularGauge : SfGauge
{
    // ShowNeedle
    public static readonly DependencyProperty ShowNeedleProperty =
        DependencyProperty.Register(nameof(ShowNeedle), typeof(bool), typeof(SfCircularGauge),
        new PropertyMetadata(false));

    // NeedleSize
    public static readonly DependencyProperty NeedleSizeProperty =
   DependencyProperty.Register(nameof(NeedleSize), typeof(double), typeof(SfCircularGauge), new PropertyMetadata(26.0, OnNeedleSizePropertyChanged));

    public bool ShowNeedle
    {
        get => (bool)GetValue(ShowNeedleProperty);
        set => SetValue(ShowNeedleProperty, value);
    }

    /// <summary>
    /// Defaults to 26 and is applied as the needle pointer's stroke thickness.
    /// </summary>
    public double NeedleSize
    {
        get => (double)GetValue(NeedleSizeProperty);
        set => SetValue(NeedleSizeProperty, value);
    }

    private static void OnNeedleSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((SfCircularGauge)d).OnNeedleSizeChanged((double)e.OldValue, (double)e.NewValue);
    protected virtual void OnNeedleSizeChanged(double oldValue, double newValue)
    {
         UpdateNeedleSize(newValue);
    }


    // NeedleBrush
    public static readonly DependencyProperty NeedleBrushProperty =
        DependencyProperty.Register(nameof(NeedleBrush), typeof(string), typeof(SfCircularGauge),
        new PropertyMetadata("#FF00717F"));

    /// <summary>
    /// Held as text rather than as a Brush, with a color string as default.
    /// </summary>
    public string NeedleBrush
    {
        get => (string)GetValue(NeedleBrushProperty);
        set => SetValue(NeedleBrushProperty, value);
    }

    // StartGaugeAngle
    public static readonly DependencyProperty StartGaugeAngleProperty =
        DependencyProperty.Register(nameof(StartGaugeAngle), typeof(double), typeof(SfCircularGauge),
        new PropertyMetadata(90.0));

    /// <summary>
    /// StartGaugeAngle defaults to 90 and SweepGaugeAngle to 360.
    /// </summary>
    public double StartGaugeAngle
    {
        get => (double)GetValue(StartGaugeAngleProperty);
        set => SetValue(StartGaugeAngleProperty, value);
    }

    // SweepGaugeAngle
    public static readonly DependencyProperty SweepGaugeAngleProperty =
        DependencyProperty.Register(nameof(SweepGaugeAngle), typeof(double), typeof(SfCircularGauge),
        new PropertyMetadata(360.0));

    public double SweepGaugeAngle
    {
        get => (double)GetValue(SweepGaugeAngleProperty);
        set => SetValue(SweepGaugeAngleProperty, value);
    }

    // RoundedCap
    public static readonly DependencyProperty RoundedCapProperty =
        DependencyProperty.Register(nameof(RoundedCap), typeof(bool), typeof(SfCircularGauge),
        new PropertyMetadata(false));

    public bool RoundedCap
    {
        get => (bool)GetValue(RoundedCapProperty);
        set => SetValue(RoundedCapProperty, value);
    }

    /// <summary>
    /// Names declared by the TemplatePart attributes above; InitializeTemplate looks up each one,
    /// and a missing or differently typed part leaves its property null.
    /// </summary>
    protected const string PART_RimPointerName = "PART_RimPointer";
    protected const string PART_ValuePointerName = "PART_ValuePointer";
    protected const string PART_BorderPointerName = "PART_BorderPointer";
    protected const string PART_NeedlePointerName = "PART_NeedlePointer";

    protected CircularPointer RimPointer { get; set; }

    protected CircularPointer ValuePointer { get; set; }

    protected CircularPointer BorderPointer { get; set; }

    protected CircularPointer NeedlePointer { get; set; }

    public SfCircularGauge()
    {
        DefaultStyleKey = typeof(SfCircularGauge);
    }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        RimPointer = GetTemplateChild(PART_RimPointerName) as CircularPointer;
        ValuePointer = GetTemplateChild(PART_ValuePointerName) as CircularPointer;
        BorderPointer = GetTemplateChild(PART_BorderPointerName) as CircularPointer;
        NeedlePointer = GetTemplateChild(PART_NeedlePointerName) as CircularPointer;
        UpdateNeedleSize(NeedleSize);
    }

    /// <summary>
    /// Skipped while NeedlePointer is null, as happens before the template is initialized;
    /// InitializeTemplate then passes the current value.
    /// </summary>
    protected virtual void UpdateNeedleSize(double value)
    {
        if (NeedlePointer != null)
        {
            NeedlePointer.NeedlePointerStrokeThickness = value;
        }
    }
}
