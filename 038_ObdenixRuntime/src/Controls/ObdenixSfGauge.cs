/*
 * Holds the shared settings for a family of gauge controls on a Grid-based templated base: range
 * and value, value text format and font, bar sizing and brushes, and where the header text sits.
 * Changes to Minimum, Maximum and Value all go through Redraw. Redraw hands the current value and
 * range to the overridable UpdateValue only once the template is applied, and it logs any
 * exception instead of letting it escape. Font and header-alignment changes use the same template
 * gate and are applied again together in UpdateVisual. The font and alignment updates both work on
 * GaugeHeader, which InitializeTemplate resolves from the template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls;

[TemplatePart(Name = PART_GaugeHeaderName, Type = typeof(TextBlock))]

public abstract class ObdenixSfGauge : ObdenixControl<Grid>
{
    /// <summary>
    /// Template part name of the header TextBlock that receives the value font style and the header
    /// alignment.
    /// </summary>
    protected const string PART_GaugeHeaderName = "PART_GaugeHeader";
    protected TextBlock? GaugeHeader { get; set; }

    /// <summary>
    /// Defaults to 0, with Maximum defaulting to 100. A change to any of Minimum, Maximum or Value
    /// calls Redraw with all three, so a subclass always draws against a complete, current range.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum", typeof(double), typeof(ObdenixSfGauge), new PropertyMetadata(0.0, OnMinimumPropertyChanged));

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ins = (ObdenixSfGauge)d;
        // Inside the change callback the property already holds the new value, so e.NewValue and
        // ins.Minimum agree here.
        ins.Redraw(ins.Value, (double)e.NewValue, ins.Maximum);
    }

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(double), typeof(ObdenixSfGauge), new PropertyMetadata(100.0, OnMaximumPropertyChanged));

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ins = (ObdenixSfGauge)d;
        ins.Redraw(ins.Value, ins.Minimum, (double)e.NewValue);
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(ObdenixSfGauge), new PropertyMetadata(0.0, OnValuePropertyChanged));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ins = (ObdenixSfGauge)d;
        ins.Redraw((double)e.NewValue, ins.Minimum, ins.Maximum);
    }

    /// <summary>
    /// Changes made before the template is applied are dropped here. Nothing in this class replays
    /// them later, so a subclass that needs the initial value must draw it itself.
    /// </summary>
    protected virtual void Redraw(double val, double min, double max)
    {
        try
        {
            if (TemplateApplied)
            {
                UpdateValue(val, min, max);
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so a failing UpdateValue never escapes from
            // the property setter that triggered it.
            Log.Error(ex);
        }
    }

    /// <summary>
    /// Has no change callback, so this class does not react when it changes.
    /// </summary>
    public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register("ValueFormat", typeof(string),
        typeof(ObdenixSfGauge), new PropertyMetadata(null));

    public string ValueFormat
    {
        get => (string)GetValue(ValueFormatProperty);
        set => SetValue(ValueFormatProperty, value);
    }

    /// <summary>
    /// Defaults to "default". The name is passed to StyleHelper.TryUpdateStyle to pick a style for
    /// the header.
    /// </summary>
    public static readonly DependencyProperty ValueFontProperty =
        DependencyProperty.Register("ValueFont", typeof(string), typeof(ObdenixSfGauge), new PropertyMetadata("default", OnFontPropertyChanged));

    public string ValueFont
    {
        get => (string)GetValue(ValueFontProperty);
        set => SetValue(ValueFontProperty, value);
    }

    private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfGauge)d).OnValueFontChanged((string)e.OldValue, (string)e.NewValue);
    }

    protected virtual void OnValueFontChanged(string? oldValue, string? newValue)
    {
        if (TemplateApplied)
        {
            UpdateFont(newValue);
        }
    }

    protected virtual void UpdateFont(string? fontName)
    {
        try
        {
            // The callback assigns any style StyleHelper supplies to the header. A failure inside
            // the helper or the callback is logged rather than thrown.
            StyleHelper.TryUpdateStyle(ContainingScreenView, fontName, style =>
            {
                GaugeHeader.Style = style;
            });
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }

    /// <summary>
    /// BarWidth, ShowValue, the bar brushes, border settings and IsGradient have no change
    /// callbacks here, so later changes are not pushed anywhere by this class.
    /// </summary>
    public static readonly DependencyProperty BarWidthProperty = DependencyProperty.Register("BarWidth", typeof(double),
        typeof(ObdenixSfGauge), new PropertyMetadata(26.0));

    public double BarWidth
    {
        get => (double)GetValue(BarWidthProperty);
        set => SetValue(BarWidthProperty, value);
    }

    public static readonly DependencyProperty ShowValueProperty = DependencyProperty.Register("ShowValue", typeof(bool),
        typeof(ObdenixSfGauge), new PropertyMetadata(true));

    public bool ShowValue
    {
        get => (bool)GetValue(ShowValueProperty);
        set => SetValue(ShowValueProperty, value);
    }

    /// <summary>
    /// A brush in the default metadata is one instance shared as the default by every gauge that
    /// does not set its own.
    /// </summary>
    public static readonly DependencyProperty EmptyBarBrushProperty = DependencyProperty.Register("EmptyBarBrush", typeof(Brush),
        typeof(ObdenixSfGauge), new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

    public Brush EmptyBarBrush
    {
        get => (Brush)GetValue(EmptyBarBrushProperty);
        set => SetValue(EmptyBarBrushProperty, value);
    }

    public static readonly DependencyProperty FilledBarBrushProperty = DependencyProperty.Register("FilledBarBrush", typeof(Brush),
        typeof(ObdenixSfGauge), new PropertyMetadata(new SolidColorBrush(Colors.OrangeRed)));

    public Brush FilledBarBrush
    {
        get => (Brush)GetValue(FilledBarBrushProperty);
        set => SetValue(FilledBarBrushProperty, value);
    }

    /// <summary>
    /// Defaults to Center, which puts the header in the middle on both axes.
    /// </summary>
    public static readonly DependencyProperty HeaderAlignmentProperty = DependencyProperty.Register("HeaderAlignment",
        typeof(SfGaugeHeaderAlignment),
        typeof(ObdenixSfGauge), new PropertyMetadata(SfGaugeHeaderAlignment.Center,
            OnHeaderAlignmentChanged));

    public SfGaugeHeaderAlignment HeaderAlignment
    {
        get => (SfGaugeHeaderAlignment)GetValue(HeaderAlignmentProperty);
        set => SetValue(HeaderAlignmentProperty, value);
    }

    private static void OnHeaderAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfGauge)d).OnHeaderAlignmentChanged();
    }

    protected virtual void OnHeaderAlignmentChanged()
    {
        if (TemplateApplied)
        {
            UpdateHeaderAlignment();
        }
    }

    public static readonly DependencyProperty BarBorderBrushProperty = DependencyProperty.Register("BarBorderBrush", typeof(Brush),
        typeof(ObdenixSfGauge), new PropertyMetadata(new SolidColorBrush(Colors.OrangeRed)));

    public Brush BarBorderBrush
    {
        get => (Brush)GetValue(BarBorderBrushProperty);
        set => SetValue(BarBorderBrushProperty, value);
    }

    public static readonly DependencyProperty BarBorderThicknessProperty = DependencyProperty.Register("BarBorderThickness", typeof(Thickness),
            typeof(ObdenixSfGauge), new PropertyMetadata(new Thickness(0.0)));

    public Thickness BarBorderThickness
    {
        get => (Thickness)GetValue(BarBorderThicknessProperty);
        set => SetValue(BarBorderThicknessProperty, value);
    }

    public static readonly DependencyProperty BarBorderCornerRadiusProperty = DependencyProperty.Register("BarBorderCornerRadius", typeof(CornerRadius),
        typeof(ObdenixSfGauge), new PropertyMetadata(new CornerRadius(0.0)));

    public CornerRadius BarBorderCornerRadius
    {
        get => (CornerRadius)GetValue(BarBorderCornerRadiusProperty);
        set => SetValue(BarBorderCornerRadiusProperty, value);
    }

    public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register("IsGradient", typeof(bool),
        typeof(ObdenixSfGauge), new PropertyMetadata(false));

    public bool IsGradient
    {
        get => (bool)GetValue(IsGradientProperty);
        set => SetValue(IsGradientProperty, value);
    }

    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();
        // Stays null if the template has no element of that name or the element is not a
        // TextBlock.
        GaugeHeader = GetTemplateChild(PART_GaugeHeaderName) as TextBlock;
    }

    /// <summary>
    /// Reapplies the font and header alignment after the base visual update, covering values set
    /// before the template existed.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();
        UpdateFont(ValueFont);
        UpdateHeaderAlignment();
    }

    /// <summary>
    /// Empty in this class. Subclasses override it to draw val within min..max, and Redraw calls it
    /// only once the template is applied.
    /// </summary>
    protected virtual void UpdateValue(double val, double min, double max)
    {

    }

    /// <summary>
    /// When Value is NaN, Value is reset to a third of the range span rounded by Math.Round. For
    /// example, 0..100 gives 33.33, which rounds to 33. Setting Value raises its change callback
    /// and so Redraw. The argument itself is returned unchanged.
    /// </summary>
    protected virtual double ValidateAndAdjustIfRequired(double value)
    {
        if (double.IsNaN(Value))
        {
            Value = Math.Round((Maximum - Minimum) / 3.0);
        }

        return value;
    }

    private void UpdateHeaderAlignment()
    {
        if (TemplateApplied)
        {
            // Starts from Left/Top. HeaderAlignment values with no case below, such as TopLeft,
            // keep this top-left placement.
            var horizontalAlignment = HorizontalAlignment.Left;
            var verticalAlignment = VerticalAlignment.Top;

            switch (HeaderAlignment)
            {
                case SfGaugeHeaderAlignment.Left:
                    // Only the vertical axis changes here, so Left becomes Left/Center.
                    verticalAlignment = VerticalAlignment.Center;
                    break;
                case SfGaugeHeaderAlignment.Right:
                    horizontalAlignment = HorizontalAlignment.Right;
                    verticalAlignment = VerticalAlignment.Center;
                    break;
                case SfGaugeHeaderAlignment.Top:
                    horizontalAlignment = HorizontalAlignment.Center;
                    verticalAlignment = VerticalAlignment.Top;
                    break;
                case SfGaugeHeaderAlignment.Bottom:
                    horizontalAlignment = HorizontalAlignment.Center;
                    verticalAlignment = VerticalAlignment.Bottom;
                    break;
                case SfGaugeHeaderAlignment.Center:
                    horizontalAlignment = HorizontalAlignment.Center;
                    verticalAlignment = VerticalAlignment.Center;
                    break;
                case SfGaugeHeaderAlignment.TopRight:
                    horizontalAlignment = HorizontalAlignment.Right;
                    verticalAlignment = VerticalAlignment.Top;
                    break;
                case SfGaugeHeaderAlignment.BottomLeft:
                    horizontalAlignment = HorizontalAlignment.Left;
                    verticalAlignment = VerticalAlignment.Bottom;
                    break;
                case SfGaugeHeaderAlignment.BottomRight:
                    horizontalAlignment = HorizontalAlignment.Right;
                    verticalAlignment = VerticalAlignment.Bottom;
                    break;
            }

            // Both axes are written together, so each call fully replaces any earlier placement.
            GaugeHeader.HorizontalAlignment = horizontalAlignment;
            GaugeHeader.VerticalAlignment = verticalAlignment;
        }
    }
}
