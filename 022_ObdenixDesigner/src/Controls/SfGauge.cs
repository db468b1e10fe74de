/*
 * Abstract templated gauge that holds the display settings a designer item pushes into it: the
 * value and its format, the range, bar width and border, value visibility and font, and bar
 * colours kept as colour strings. InitializeTemplate looks up the header TextBlock in the
 * template. UpdateVisual, and each HeaderAlignment change, turn the HeaderAlignment enum into a
 * horizontal and a vertical alignment on that TextBlock. Both header paths do nothing until
 * TemplateApplied is true. Every other property only stores a value with a default and has no
 * callback.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Declares that the template should supply a TextBlock under PART_GaugeHeaderName;
/// InitializeTemplate looks it up under the same name.
/// </summary>
[TemplatePart(Name = PART_GaugeHeaderName, Type = typeof(TextBlock))]
abstract class SfGauge : TemplateControl
{
    /// <summary>
    /// Protected, so subclasses use the same part name as this class.
    /// </summary>
    protected const string PART_GaugeHeaderName = "PART_GaugeHeader";



    /// <summary>
    /// Current reading; it has no change callback here, so any reaction to a new value is left to
    /// the template or a subclass.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(SfGauge), new PropertyMetadata((double)0));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }


    /// <summary>
    /// Format string for the shown value, null by default; nothing in this class reads it.
    /// </summary>
    public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register(
        nameof(ValueFormat), typeof(string), typeof(SfGauge), new PropertyMetadata(null));

    public string ValueFormat
    {
        get => (string)GetValue(ValueFormatProperty);
        set => SetValue(ValueFormatProperty, value);
    }


    /// <summary>
    /// Lower end of the scale; with the default Maximum of 100 the range starts as 0 to 100.
    /// Nothing here keeps Minimum below Maximum.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(SfGauge), new PropertyMetadata((double)0));

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }


    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(SfGauge), new PropertyMetadata((double)100));

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }


    /// <summary>
    /// Bar thickness, 26 by default.
    /// </summary>
    public static readonly DependencyProperty BarWidthProperty = DependencyProperty.Register(
        nameof(BarWidth), typeof(double), typeof(SfGauge), new PropertyMetadata((double)26));

    public double BarWidth
    {
        get => (double)GetValue(BarWidthProperty);
        set => SetValue(BarWidthProperty, value);
    }


    /// <summary>
    /// Held as Visibility, not bool; SfGaugeItem turns the model's bool into Visible or Collapsed
    /// before setting it.
    /// </summary>
    public static readonly DependencyProperty ShowValueProperty = DependencyProperty.Register(
        nameof(ShowValue), typeof(Visibility), typeof(SfGauge), new PropertyMetadata(Visibility.Visible));

    public Visibility ShowValue
    {
        get => (Visibility)GetValue(ShowValueProperty);
        set => SetValue(ShowValueProperty, value);
    }


    /// <summary>
    /// Style for the value text, null until one is assigned; SfGaugeItem sets it from the
    /// designer's font styles.
    /// </summary>
    public static readonly DependencyProperty ValueFontProperty = DependencyProperty.Register(
        nameof(ValueFont), typeof(Style), typeof(SfGauge), new PropertyMetadata(null));

    public Style ValueFont
    {
        get => (Style)GetValue(ValueFontProperty);
        set => SetValue(ValueFontProperty, value);
    }


    /// <summary>
    /// Colours are stored as ARGB hex strings, not Brush objects; the default string has an alpha
    /// of FF, so it is opaque.
    /// </summary>
    public static readonly DependencyProperty EmptyBarBrushProperty = DependencyProperty.Register(
        nameof(EmptyBarBrush), typeof(string), typeof(SfGauge), new PropertyMetadata("#FFD3D3D4"));

    public string EmptyBarBrush
    {
        get => (string)GetValue(EmptyBarBrushProperty);
        set => SetValue(EmptyBarBrushProperty, value);
    }


    /// <summary>
    /// Shares its default colour string with BarBorderBrush, so the filled bar and the border start
    /// in the same colour.
    /// </summary>
    public static readonly DependencyProperty FilledBarBrushProperty = DependencyProperty.Register(
        nameof(FilledBarBrush), typeof(string), typeof(SfGauge), new PropertyMetadata("#FF00717F"));

    public string FilledBarBrush
    {
        get => (string)GetValue(FilledBarBrushProperty);
        set => SetValue(FilledBarBrushProperty, value);
    }


    /// <summary>
    /// The only property here with a change callback: a new value re-aligns the header TextBlock in
    /// code.
    /// </summary>
    public static readonly DependencyProperty HeaderAlignmentProperty = DependencyProperty.Register(
        nameof(HeaderAlignment), typeof(SfGaugeHeaderAlignment), typeof(SfGauge),
        new PropertyMetadata(SfGaugeHeaderAlignment.Center, OnHeaderAlignmentChanged));

    public SfGaugeHeaderAlignment HeaderAlignment
    {
        get => (SfGaugeHeaderAlignment)GetValue(HeaderAlignmentProperty);
        set => SetValue(HeaderAlignmentProperty, value);
    }

    /// <summary>
    /// Static WPF callback that forwards to the instance virtual, so subclasses can extend the
    /// reaction.
    /// </summary>
    private static void OnHeaderAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SfGauge gauge)
        {
            gauge.OnHeaderAlignmentChanged();
        }
    }

    /// <summary>
    /// Before the template is applied the change is skipped. The value stays on the property and is
    /// read by the next UpdateHeaderAlignment call, such as the one in UpdateVisual.
    /// </summary>
    protected virtual void OnHeaderAlignmentChanged()
    {
        if (TemplateApplied)
        {
            UpdateHeaderAlignment();
        }
    }



    /// <summary>
    /// Border colour string that starts equal to FilledBarBrush; SfLinearGaugeItem rewrites a model
    /// value with alpha below 255 into an opaque one.
    /// </summary>
    public static readonly DependencyProperty BarBorderBrushProperty = DependencyProperty.Register(
        nameof(BarBorderBrush), typeof(string), typeof(SfGauge), new PropertyMetadata("#FF00717F"));

    public string BarBorderBrush
    {
        get => (string)GetValue(BarBorderBrushProperty);
        set => SetValue(BarBorderBrushProperty, value);
    }


    /// <summary>
    /// Border thickness and corner radius both default to 0.
    /// </summary>
    public static readonly DependencyProperty BarBorderThicknessProperty = DependencyProperty.Register(
        nameof(BarBorderThickness), typeof(double), typeof(SfGauge), new PropertyMetadata((double)0));

    public double BarBorderThickness
    {
        get => (double)GetValue(BarBorderThicknessProperty);
        set => SetValue(BarBorderThicknessProperty, value);
    }


    public static readonly DependencyProperty BarBorderCornerRadiusProperty = DependencyProperty.Register(
        nameof(BarBorderCornerRadius), typeof(double), typeof(SfGauge), new PropertyMetadata((double)0));

    public double BarBorderCornerRadius
    {
        get => (double)GetValue(BarBorderCornerRadiusProperty);
        set => SetValue(BarBorderCornerRadiusProperty, value);
    }



    /// <summary>
    /// Header TextBlock from the template; declared non-null with null! although it holds null
    /// until InitializeTemplate runs.
    /// </summary>
    protected TextBlock GaugeHeader { get; set; } = null!;



    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        // The as-cast gives null when the part is missing or has another type. The ?? null! only
        // silences the nullable warning and stores that null unchanged.
        GaugeHeader = GetTemplateChild(PART_GaugeHeaderName) as TextBlock ?? null!;
    }

    /// <summary>
    /// Re-applies the header alignment on every visual refresh, so a value set before the template
    /// was ready takes effect here.
    /// </summary>
    protected override void UpdateVisual()
    {
        UpdateHeaderAlignment();
    }

    /// <summary>
    /// Maps the enum onto the TextBlock's two alignments. For example, TopRight gives Right and
    /// Top, and Center gives Center and Center.
    /// </summary>
    protected virtual void UpdateHeaderAlignment()
    {
        if (TemplateApplied)
        {
            // Starts from the enum defaults, Left and Top; any HeaderAlignment value without a
            // case leaves both there.
            HorizontalAlignment headerHorizontalAlignment = default;
            VerticalAlignment headerVerticalAlignment = default;
            switch (HeaderAlignment)
            {
                // Left sets only the vertical part; horizontal stays at its default, Left, which
                // gives Left and Center.
                case SfGaugeHeaderAlignment.Left :
                    headerVerticalAlignment = VerticalAlignment.Center;
                    break;
                case SfGaugeHeaderAlignment.Right :
                    headerHorizontalAlignment = HorizontalAlignment.Right;
                    headerVerticalAlignment = VerticalAlignment.Center;
                    break;
                case SfGaugeHeaderAlignment.Top :
                    headerHorizontalAlignment = HorizontalAlignment.Center;
                    headerVerticalAlignment = VerticalAlignment.Top;
                    break;
                case SfGaugeHeaderAlignment.Bottom :
                    headerHorizontalAlignment = HorizontalAlignment.Center;
                    headerVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case SfGaugeHeaderAlignment.Center :
                    headerHorizontalAlignment = HorizontalAlignment.Center;
                    headerVerticalAlignment = VerticalAlignment.Center;
                    break;
                case SfGaugeHeaderAlignment.TopRight :
                    headerHorizontalAlignment = HorizontalAlignment.Right;
                    headerVerticalAlignment = VerticalAlignment.Top;
                    break;
                case SfGaugeHeaderAlignment.BottomLeft :
                    headerHorizontalAlignment = HorizontalAlignment.Left;
                    headerVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case SfGaugeHeaderAlignment.BottomRight :
                    headerHorizontalAlignment = HorizontalAlignment.Right;
                    headerVerticalAlignment = VerticalAlignment.Bottom;
                    break;
            }
            // Both alignments are written on every call, even when they have not changed.
            GaugeHeader.HorizontalAlignment = headerHorizontalAlignment;
            GaugeHeader.VerticalAlignment = headerVerticalAlignment;
        }
    }
}
