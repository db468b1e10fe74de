/*
 * A templated circular gauge built on the base gauge. It declares four Syncfusion CircularPointer
 * parts and adds dependency properties for the needle and the arc. InitializeTemplate resolves the
 * parts by name and then pushes the current Value, Minimum, Maximum and NeedleSize into them.
 * Later needle size changes go from the static callback through the virtual OnNeedleSizeChanged to
 * UpdateNeedleSize. UpdateNeedleSize does nothing until the needle part has been found.
 */
using System.Windows;

namespace Obdenix.Runtime.Controls;

/// <summary>
/// These attributes name the pointer parts the template is expected to supply. A part that is
/// missing or of another type just leaves its property null, because the lookups use "as".
/// </summary>
[TemplatePart(Name = PART_RimPointerName, Type = typeof(Syncfusion.UI.Xaml.Gauges.CircularPointer))]
[TemplatePart(Name = PART_ValuePointerName, Type = typeof(Syncfusion.UI.Xaml.Gauges.CircularPointer))]
[TemplatePart(Name = PART_BorderPointerName, Type = typeof(Syncfusion.UI.Xaml.Gauges.CircularPointer))]
[TemplatePart(Name = PART_NeedlePointerName, Type = typeof(Syncfusion.UI.Xaml.Gauges.CircularPointer))]

public class ObdenixSfCircularGauge : ObdenixSfGauge
{
    /// <summary>
    /// The same constants feed the attributes and the GetTemplateChild lookups, so a renamed
    /// template part must be renamed here too.
    /// </summary>
    protected const string PART_RimPointerName = "PART_RimPointer";
    protected const string PART_ValuePointerName = "PART_ValuePointer";
    protected const string PART_BorderPointerName = "PART_BorderPointer";
    protected const string PART_NeedlePointerName = "PART_NeedlePointer";
    /// <summary>
    /// Defaults to false and has no change callback here, so setting it triggers no code in this
    /// class.
    /// </summary>
    public static readonly DependencyProperty ShowNeedleProperty =
        DependencyProperty.Register("ShowNeedle", typeof(bool), typeof(ObdenixSfCircularGauge), new PropertyMetadata(false));

    public bool ShowNeedle
    {
        get { return (bool)GetValue(ShowNeedleProperty); }
        set { SetValue(ShowNeedleProperty, value); }
    }

    /// <summary>
    /// Defaults to 26.0. Every change goes through OnNeedleSizePropertyChanged, which forwards the
    /// new value.
    /// </summary>
    public static readonly DependencyProperty NeedleSizeProperty =
        DependencyProperty.Register("NeedleSize", typeof(double), typeof(ObdenixSfCircularGauge), 
            new PropertyMetadata(26.0, OnNeedleSizePropertyChanged));

    public double NeedleSize
    {
        get { return (double)GetValue(NeedleSizeProperty); }
        set { SetValue(NeedleSizeProperty, value); }
    }
    
    /// <summary>
    /// The cast holds because the property is registered with this type as owner, so d is this type
    /// or a subclass.
    /// </summary>
    private static void OnNeedleSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfCircularGauge)d).OnNeedleSizeChanged((double)e.OldValue, (double)e.NewValue);
    }

    /// <summary>
    /// Subclasses can override this to react differently. The base version ignores oldValue and
    /// applies only newValue.
    /// </summary>
    protected virtual void OnNeedleSizeChanged(double oldValue, double newValue)
    {
        UpdateNeedleSize(newValue);
    }
    
    /// <summary>
    /// Stored as a string, not a Brush, with an ARGB hex default. No change callback is registered.
    /// </summary>
    public static readonly DependencyProperty NeedleBrushProperty =
        DependencyProperty.Register("NeedleBrush", typeof(string), typeof(ObdenixSfCircularGauge), new PropertyMetadata("#FF4A4A4A"));
    
    public string NeedleBrush
    {
        get { return (string)GetValue(NeedleBrushProperty); }
        set { SetValue(NeedleBrushProperty, value); }
    }
    
    /// <summary>
    /// The start angle defaults to 90 and the sweep to 360. Neither has a change callback here.
    /// </summary>
    public static readonly DependencyProperty StartGaugeAngleProperty =
        DependencyProperty.Register("StartGaugeAngle", typeof(double), typeof(ObdenixSfCircularGauge), 
            new PropertyMetadata(90d));

    public double StartGaugeAngle
    {
        get { return (double)GetValue(StartGaugeAngleProperty); }
        set { SetValue(StartGaugeAngleProperty, value); }
    }

    public static readonly DependencyProperty SweepGaugeAngleProperty =
        DependencyProperty.Register("SweepGaugeAngle", typeof(double), typeof(ObdenixSfCircularGauge), 
            new PropertyMetadata(360d));

    public double SweepGaugeAngle
    {
        get { return (double)GetValue(SweepGaugeAngleProperty); }
        set { SetValue(SweepGaugeAngleProperty, value); }
    }

    public static readonly DependencyProperty RoundedCapProperty =
        DependencyProperty.Register("RoundedCap", typeof(bool), typeof(ObdenixSfCircularGauge), 
            new PropertyMetadata(false));

    public bool RoundedCap
    {
        get { return (bool)GetValue(RoundedCapProperty); }
        set { SetValue(RoundedCapProperty, value); }
    }

    /// <summary>
    /// These stay null until InitializeTemplate finds matching parts, so every use must check for
    /// null.
    /// </summary>
    protected Syncfusion.UI.Xaml.Gauges.CircularPointer? RimPointer { get; set; }
    protected Syncfusion.UI.Xaml.Gauges.CircularPointer? ValuePointer { get; set; }
    protected Syncfusion.UI.Xaml.Gauges.CircularPointer? BorderPointer { get; set; }
    protected Syncfusion.UI.Xaml.Gauges.CircularPointer? NeedlePointer { get; set; }
    
    public ObdenixSfCircularGauge()
    {
        // Makes this type use the style keyed to ObdenixSfCircularGauge rather than the base
        // gauge's style.
        DefaultStyleKey = typeof(ObdenixSfCircularGauge);
    }

    /// <summary>
    /// The base runs first, then the parts are resolved. Values set before the template existed
    /// could not reach the pointers, so the current value and needle size are applied again here.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();
        RimPointer = GetTemplateChild(PART_RimPointerName) as Syncfusion.UI.Xaml.Gauges.CircularPointer;
        ValuePointer = GetTemplateChild(PART_ValuePointerName) as Syncfusion.UI.Xaml.Gauges.CircularPointer;
        BorderPointer = GetTemplateChild(PART_BorderPointerName) as Syncfusion.UI.Xaml.Gauges.CircularPointer;
        NeedlePointer = GetTemplateChild(PART_NeedlePointerName) as Syncfusion.UI.Xaml.Gauges.CircularPointer;

        UpdateValue(Value, Minimum, Maximum);
        UpdateNeedleSize(NeedleSize);
    }

    /// <summary>
    /// The null check turns calls made before the template is applied into no-ops.
    /// InitializeTemplate then re-applies NeedleSize.
    /// </summary>
    protected virtual void UpdateNeedleSize(double value)
    {
        if (NeedlePointer != null)
        {
            NeedlePointer.NeedlePointerStrokeThickness = value;
        }
    }
}
