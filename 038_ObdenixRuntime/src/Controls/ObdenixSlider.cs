/*
 * Wraps a PBSlider, held as BaseControl, in a templated WPF control. Dependency properties hold
 * header, value, range, fonts, ticks and colors. The callbacks for header, value and fonts push
 * changes into BaseControl only once TemplateApplied is true, and UpdateVisual pushes all four
 * together. A value the user sets on the inner slider comes back on mouse release through
 * BaseControl_PreviewMouseUp. Changes through the Value property raise the bubbling ValueChanged
 * routed event.
 */
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Runtime.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls;

public class ObdenixSlider : ObdenixFontBasedControl<PBSlider>
{
    #region Constructor

    /// <summary>
    /// Placeholder, to reserve space in the controls layout, in case an empty
    /// header shall be shown.
    /// </summary>
    private const string ReservedHeaderLine = " ";

    public ObdenixSlider()
    {
        // Makes WPF look up the theme style keyed by this type rather than the base class's.
        DefaultStyleKey = typeof(ObdenixSlider);
    }

    #endregion

    #region Dependency Properties

    #region Header
    public static readonly DependencyProperty HeaderProperty
        = DependencyProperty.Register(
            nameof(Header),
            typeof(string),
            typeof(ObdenixSlider),
            new PropertyMetadata(null, OnHeaderPropertyChanged));

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    private static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSlider)d).OnHeaderChanged((string)e.OldValue, (string)e.NewValue);
    }

    /// <summary>
    /// A header set before the template is applied is not pushed here. UpdateVisual reads the
    /// current Header when it runs.
    /// </summary>
    protected virtual void OnHeaderChanged(string? oldValue, string? newValue)
    {
        if (TemplateApplied)
        {  // design time error
            UpdateHeader(newValue);
        }
    }

    #endregion Header

    #region ValuePosition
    /// <summary>
    /// There is no change callback, and nothing in this class reads ValuePosition.
    /// </summary>
    public static readonly DependencyProperty ValuePositionProperty
        = DependencyProperty.Register(
            nameof(ValuePosition),
            typeof(ElementPlacement),
            typeof(ObdenixSlider));

    public ElementPlacement ValuePosition
    {
        get => (ElementPlacement)GetValue(ValuePositionProperty);
        set => SetValue(ValuePositionProperty, value);
    }
    #endregion ValuePosition

    #region Value
    /// <summary>
    /// The default of 30 lies inside the default range of 0 to 100.
    /// </summary>
    public static readonly DependencyProperty ValueProperty
        = DependencyProperty.Register(
            nameof(Value),
            typeof(double),
            typeof(ObdenixSlider),
            new PropertyMetadata(30.0, OnValuePropertyChanged));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSlider)d).OnValueChanged((double)e.OldValue, (double)e.NewValue);
    }

    /// <summary>
    /// The routed event is raised only once the template is applied, so value changes before that
    /// raise nothing.
    /// </summary>
    protected virtual void OnValueChanged(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {  // design time error
            UpdateValue(newValue);
            RaiseValueChanged(oldValue, newValue);
        }
    }
    #endregion Value

    #region Minimum
    /// <summary>
    /// This class has no coercion, so Value is not clamped to Minimum or Maximum here.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty
        = DependencyProperty.Register(
            nameof(Minimum),
            typeof(double),
            typeof(ObdenixSlider),
            new PropertyMetadata(0.0));

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }
    #endregion Minimum

    #region Maximum
    public static readonly DependencyProperty MaximumProperty
        = DependencyProperty.Register(
            nameof(Maximum),
            typeof(double),
            typeof(ObdenixSlider),
            new PropertyMetadata(100.0));

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }
    #endregion Maximum

    #region Font
    /// <summary>
    /// The default "default" is handed unchanged to UpdateStyleForControl.
    /// </summary>
    public static readonly DependencyProperty FontProperty
        = DependencyProperty.Register(
            nameof(Font),
            typeof(string),
            typeof(ObdenixSlider),
            new PropertyMetadata("default", OnFontPropertyChanged));

    public string Font
    {
        get => (string)GetValue(FontProperty);
        set => SetValue(FontProperty, value);
    }

    private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSlider)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
    }

    protected virtual void OnFontChanged(string? oldValue, string? newValue)
    {
        if (TemplateApplied)
        {  // design time error
            UpdateFont(newValue);
        }
    }
    #endregion Font

    #region ValueFont
    public static readonly DependencyProperty ValueFontProperty
        = DependencyProperty.Register(
            nameof(ValueFont),
            typeof(string),
            typeof(ObdenixSlider),
            new PropertyMetadata("default", OnValueFontPropertyChanged));

    public string ValueFont
    {
        get => (string)GetValue(ValueFontProperty);
        set => SetValue(ValueFontProperty, value);
    }

    private static void OnValueFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSlider)d).OnValueFontChanged((string)e.OldValue, (string)e.NewValue);
    }

    protected virtual void OnValueFontChanged(string? oldValue, string? newValue)
    {
        if (TemplateApplied)
        {  // design time error
            UpdateValueFont(newValue);
        }
    }
    #endregion ValueFont

    #region TickFrequency
    /// <summary>
    /// With the default range of 0 to 100, a frequency of 10 gives eleven positions: 0, 10, 20 and
    /// so on up to 100.
    /// </summary>
    public static readonly DependencyProperty TickFrequencyProperty
        = DependencyProperty.Register(
            nameof(TickFrequency),
            typeof(double),
            typeof(ObdenixSlider),
            new PropertyMetadata(10.0));

    public double TickFrequency
    {
        get => (double)GetValue(TickFrequencyProperty);
        set => SetValue(TickFrequencyProperty, value);
    }
    #endregion TickFrequency

    #region TickPlacement
    /// <summary>
    /// An empty PropertyMetadata gives default(TickPlacement), which is None.
    /// </summary>
    public static readonly DependencyProperty TickPlacementProperty
        = DependencyProperty.Register(
            nameof(TickPlacement),
            typeof(TickPlacement),
            typeof(ObdenixSlider),
            new PropertyMetadata());

    public TickPlacement TickPlacement
    {
        get => (TickPlacement)GetValue(TickPlacementProperty);
        set => SetValue(TickPlacementProperty, value);
    }
    #endregion TickPlacement

    #region IsSnapToTickEnabled
    public static readonly DependencyProperty IsSnapToTickEnabledProperty
        = DependencyProperty.Register(
            nameof(IsSnapToTickEnabled),
            typeof(bool),
            typeof(ObdenixSlider),
            new PropertyMetadata(true));

    public bool IsSnapToTickEnabled
    {
        get => (bool)GetValue(IsSnapToTickEnabledProperty);
        set => SetValue(IsSnapToTickEnabledProperty, value);
    }
    #endregion IsSnapToTickEnabled

    #region KnobColor
    /// <summary>
    /// Shares the system highlight brush with FilledBarColor, so knob and filled bar match by
    /// default.
    /// </summary>
    public static readonly DependencyProperty KnobColorProperty
        = DependencyProperty.Register(
            nameof(KnobColor),
            typeof(Brush),
            typeof(ObdenixSlider),
            new PropertyMetadata(SystemColors.HighlightBrush));

    public Brush KnobColor
    {
        get => (Brush)GetValue(KnobColorProperty);
        set => SetValue(KnobColorProperty, value);
    }
    #endregion KnobColor

    #region KnobLevel
    /// <summary>
    /// Defaults to 1, and nothing in this class reads it.
    /// </summary>
    public static readonly DependencyProperty KnobLevelProperty
        = DependencyProperty.Register(
            nameof(KnobLevel),
            typeof(int),
            typeof(ObdenixSlider),
            new PropertyMetadata(1));

    public int KnobLevel
    {
        get => (int)GetValue(KnobLevelProperty);
        set => SetValue(KnobLevelProperty, value);
    }
    #endregion KnobLevel

    #region EmptyBarColor
    public static readonly DependencyProperty EmptyBarColorProperty
        = DependencyProperty.Register(
            nameof(EmptyBarColor),
            typeof(Brush),
            typeof(ObdenixSlider),
            new PropertyMetadata(SystemColors.ControlDarkBrush));

    public Brush EmptyBarColor
    {
        get => (Brush)GetValue(EmptyBarColorProperty);
        set => SetValue(EmptyBarColorProperty, value);
    }
    #endregion EmptyBarColor

    #region FilledBarColor
    public static readonly DependencyProperty FilledBarColorProperty
        = DependencyProperty.Register(
            nameof(FilledBarColor),
            typeof(Brush),
            typeof(ObdenixSlider),
            new PropertyMetadata(SystemColors.HighlightBrush));

    public Brush FilledBarColor
    {
        get => (Brush)GetValue(FilledBarColorProperty);
        set => SetValue(FilledBarColorProperty, value);
    }
    #endregion FilledBarColor

    #region TicksColor
    public static readonly DependencyProperty TicksColorProperty
        = DependencyProperty.Register(
            nameof(TicksColor),
            typeof(Brush),
            typeof(ObdenixSlider),
            new PropertyMetadata(SystemColors.ControlLightBrush));

    public Brush TicksColor
    {
        get => (Brush)GetValue(TicksColorProperty);
        set => SetValue(TicksColorProperty, value);
    }
    #endregion TicksColor

    #region Orientation
    public static readonly DependencyProperty OrientationProperty
        = DependencyProperty.Register(
            nameof(Orientation),
            typeof(Orientation),
            typeof(ObdenixSlider),
            new PropertyMetadata(Orientation.Horizontal));

    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }
    #endregion Orientation

    #endregion Dependency Properties

    #region Events

    #region ValueChanged
    /// <summary>
    /// Identifies the ValueChanged routed event.
    /// </summary>
    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent("ValueChanged",
                RoutingStrategy.Bubble,
                typeof(SliderValueChangedEventHandler), typeof(ObdenixSlider));

    /// <summary>
    /// Occurs when the value of the slider changes.
    /// </summary>
    public event SliderValueChangedEventHandler ValueChanged
    {
        // Handlers are kept by the routed-event system, so they also receive the event when it
        // bubbles up from inner sliders.
        add { AddHandler(ValueChangedEvent, value); }
        remove { RemoveHandler(ValueChangedEvent, value); }
    }

    /// <summary>
    /// Raises the ValueChanged event.
    /// </summary>
    /// <param name="e">Event data for the event.</param>
    protected virtual void OnValueChanged(SliderValueChangedRoutedEventArgs e)
    {
        RaiseEvent(e);
    }

    /// <summary>
    /// Builds the event data with this slider as source and goes through the virtual overload, so a
    /// derived type can change or suppress the raise.
    /// </summary>
    protected void RaiseValueChanged(double oldValue, double newValue)
    {
        OnValueChanged(new SliderValueChangedRoutedEventArgs(ValueChangedEvent, this, oldValue, newValue));
    }
    #endregion ValueChanged

    #endregion Events

    #region Update Template

    /// <summary>
    /// This handler is the only place in this class where a value changed on the inner slider is
    /// brought back into Value.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();
        BaseControl.PreviewMouseUp += BaseControl_PreviewMouseUp;
    }

    protected override void UpdateVisual()
    {
        // Runs the four pushes in one pass, covering values that changed while TemplateApplied was
        // false.
        base.UpdateVisual();
        UpdateValue(Value);
        UpdateHeader(Header);
        UpdateFont(Font);
        UpdateValueFont(ValueFont);
    }

    protected virtual void UpdateValue(double value)
    {
        BaseControl.Value = value;
    }

    protected virtual void UpdateHeader(string? header)
    {
        // The header counts as fragment specific when Header is set through a binding.
        var fragmentSpecificHeader = (BindingOperations.GetBindingExpression(this, HeaderProperty) != null);

        // For example, a bound header that evaluates to "" shows a single space and keeps its row.
        // An unbound empty header is passed on as is, so no row is reserved.
        BaseControl.Header = string.IsNullOrEmpty(header) && fragmentSpecificHeader
            ? ReservedHeaderLine
            : header;
    }

    protected virtual void UpdateFont(string? font)
    {
        UpdateStyleForControl(BaseControl, font);
    }

    protected virtual void UpdateValueFont(string? font)
    {
        // The value text gets a style built for TextBlock, which the callback assigns to
        // ValueStyle. Font, by contrast, restyles the control itself.
        UpdateStyleForControl(
            font,
            typeof(TextBlock),
            style => { BaseControl.ValueStyle = style; });
    }

    #endregion Update Template

    private void BaseControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // If the helper returns true, nothing more happens here. Otherwise the event is raised
        // with the old Value and the inner slider's value before Value is assigned, so handlers
        // still see the old value in the property.
        if (!BindingHelper.TryUpdateBindingSourceForNumber(this, ValueProperty, BaseControl.Value))
        {
            BaseControl.RaiseEvent(
                new SliderValueChangedRoutedEventArgs(ValueChangedEvent, this, Value, BaseControl.Value));
            Value = BaseControl.Value;
        }
    }
}
