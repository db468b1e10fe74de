/*
 * Wraps a PBSlider as a designer item whose look comes from a SliderInfo model. UpdateVisual
 * applies the model settings to the slider in one pass, while UpdateVisualOnModelChanged maps one
 * changed model property name to the single update method that covers it. Header, Value, Minimum
 * and Maximum can be either plain values or bindings obtained from the containing designer; the
 * other settings are copied or converted directly onto BaseControl. Font settings are registered
 * for font changes, so UpdateFont can re-apply a style by name when it changes.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

[System.Diagnostics.DebuggerDisplay("Slider")]
internal class SliderItem : FontBasedDesignerControl<PBSlider, SliderInfo>
{
    #region DependencyProperties

    /// <summary>
    /// Holds the header text, either copied from the model or bound; its change callback forwards
    /// the new value to UpdateHeader.
    /// </summary>
    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header),
        typeof(string),
        typeof(SliderItem),
        new PropertyMetadata(null, OnHeaderPropertyChanged));

    private static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SliderItem)d).OnHeaderChanged((string)e.OldValue, (string)e.NewValue);
    }

    /// <summary>
    /// Changes made before the template is applied are not pushed here; UpdateHeader also checks
    /// TemplateApplied itself.
    /// </summary>
    protected virtual void OnHeaderChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            UpdateHeader(newValue);
        }
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// These defaults give a fresh item the value 30 within a range of 0 to 100 before the model is
    /// applied.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(SliderItem), new PropertyMetadata(30.0));

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(SliderItem), new PropertyMetadata(0.0));

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(SliderItem), new PropertyMetadata(100.0));

    #endregion

    #region DesignerControl methods

    /// <summary>
    /// A single space stands in for an empty header while HeaderProperty is bound (see
    /// UpdateHeader).
    /// </summary>
    private const string ReservedHeaderLine = " ";

    public override bool UseDefaultActionOnDrag => false;

    static SliderItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SliderItem), new FrameworkPropertyMetadata(typeof(SliderItem)));
    }

    public SliderItem()
        : this(new SliderInfo())
    {
    }

    public SliderItem(SliderInfo model)
        : base(model)
    {
    }

    #region Visual

    /// <summary>
    /// Runs a full refresh: header and value first, then range, value placement and ticks, then
    /// colours, knob, fonts, enabled state and orientation. Orientation runs here without swapSize,
    /// so a full refresh never swaps the model's width and height.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        UpdateBindingForHeader();
        UpdateBindingForValue();

        UpdateBackground();
        UpdateBindingForMaximum();
        UpdateBindingForMinimum();
        UpdateValuePosition();
        UpdateTickOptions();

        UpdateColors();
        UpdateKnobLevel();
        UpdateStyles();
        UpdateIsEnabled();
        UpdateOrientation();
    }

    /// <summary>
    /// Only one branch runs per change, and names not listed are left to the base class. Minimum is
    /// routed to UpdateBindingForMaximum and Maximum to UpdateBindingForMinimum, because each of
    /// those methods handles the bound opposite to its name.
    /// </summary>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        if (propertyName == nameof(SliderInfo.Header))
        {
            UpdateBindingForHeader();
        }
        else if (propertyName == nameof(SliderInfo.Background))
        {
            UpdateBackground();
        }
        else if (propertyName == nameof(SliderInfo.Value))
        {
            UpdateBindingForValue();
        }
        else if (propertyName == nameof(SliderInfo.Minimum))
        {
            UpdateBindingForMaximum();
        }
        else if (propertyName == nameof(SliderInfo.Maximum))
        {
            UpdateBindingForMinimum();
        }
        else if (propertyName == nameof(SliderInfo.ValuePosition))
        {
            UpdateValuePosition();
        }
        else if (propertyName == nameof(SliderInfo.TickPlacement) || propertyName == nameof(SliderInfo.TickFrequency) || propertyName == nameof(SliderInfo.IsSnapToTickEnabled))
        {
            UpdateTickOptions();
        }
        else if (propertyName == nameof(SliderInfo.TicksColor) || propertyName == nameof(SliderInfo.KnobColor) || propertyName == nameof(SliderInfo.EmptyBarColor) || propertyName == nameof(SliderInfo.FilledBarColor))
        {
            UpdateColors();
        }
        else if (propertyName == nameof(SliderInfo.KnobLevel))
        {
            UpdateKnobLevel();
        }
        else if (propertyName == nameof(SliderInfo.Font) || propertyName == nameof(SliderInfo.ValueFont))
        {
            UpdateStyles();
        }
        else if (propertyName == nameof(SliderInfo.IsEnabled))
        {
            UpdateIsEnabled();
        }
        else if (propertyName == nameof(SliderInfo.Orientation))
        {
            // Only a live orientation change swaps the item's size, so the footprint is rotated
            // rather than stretched.
            UpdateOrientation(swapSize: true);
        }
    }

    /// <summary>
    /// Pushes the model header through UpdateProperty, then shows whatever Header holds afterwards
    /// through UpdateHeader.
    /// </summary>
    protected void UpdateBindingForHeader()
    {
        UpdateProperty(HeaderProperty, Model.Header);
        UpdateHeader(Header);
    }

    protected void UpdateHeader(string header)
    {
        if (!TemplateApplied)
        {
            return;
        }

        // When the header comes from a binding, an empty value is shown as one space; an unbound
        // empty header is passed on unchanged, whether null or empty.
        bool hasBinding = System.Windows.Data.BindingOperations.GetBindingExpression(this, HeaderProperty) != null;
        BaseControl.Header = string.IsNullOrEmpty(header) && hasBinding ? ReservedHeaderLine : header;
    }

    protected void UpdateBindingForValue()
    {
        UpdateProperty(ValueProperty, Model.Value);
        // Notifies the designer after the value changes, so anything that shows this item's
        // display name can refresh.
        ContainingDesigner.RaiseDisplayNameChangedEvent(this);
    }

    /// <summary>
    /// Applies the model's Minimum, not Maximum, to MinimumProperty. Any existing binding is
    /// cleared first, so switching from a binding to a literal does not leave the old binding in
    /// place.
    /// </summary>
    protected void UpdateBindingForMaximum()
    {
        UpdateProperty(MinimumProperty, Model.Minimum);

        var modelValue = Model.Minimum;
        if (System.Windows.Data.BindingOperations.IsDataBound(this, MinimumProperty))
        {
            System.Windows.Data.BindingOperations.ClearBinding(this, MinimumProperty);
        }

        if (modelValue != null)
        {
            // When the designer resolves the model text to a binding, the binding wins and the
            // method returns without parsing.
            var newBinding = ContainingDesigner.GetBinding(modelValue, false, true, b => UpdateItemIndexAndParametersForTemplateGeneration(b));
            if (newBinding != null)
            {
                SetBinding(MinimumProperty, newBinding);
                return;
            }
        }

        // Otherwise the text is parsed by double.TryParse in the current culture: "25" gives 25,
        // while null, empty or non-numeric text gives 0.
        if (double.TryParse(modelValue, out var value))
        {
            Minimum = value;
        }
        else
        {
            Minimum = 0;
        }
    }

    /// <summary>
    /// Mirrors UpdateBindingForMaximum for the model's Maximum and MaximumProperty; unparseable
    /// text likewise gives 0, not the default of 100.
    /// </summary>
    protected void UpdateBindingForMinimum()
    {
        UpdateProperty(MaximumProperty, Model.Maximum);

        var modelValue = Model.Maximum;
        if (System.Windows.Data.BindingOperations.IsDataBound(this, MaximumProperty))
        {
            System.Windows.Data.BindingOperations.ClearBinding(this, MaximumProperty);
        }

        if (modelValue != null)
        {
            var newBinding = ContainingDesigner.GetBinding(modelValue, false, true, b => UpdateItemIndexAndParametersForTemplateGeneration(b));
            if (newBinding != null)
            {
                SetBinding(MaximumProperty, newBinding);
                return;
            }
        }

        if (double.TryParse(modelValue, out var value))
        {
            Maximum = value;
        }
        else
        {
            Maximum = 0;
        }
    }

    /// <summary>
    /// Null or empty colour text clears the background to null; otherwise ColorConverter parses the
    /// string, so "#FF00FF00" becomes an opaque green brush.
    /// </summary>
    protected void UpdateBackground()
    {
        if (string.IsNullOrEmpty(Model.Background))
        {
            Background = null;
        }
        else
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background));
        }
    }

    /// <summary>
    /// Maps the model placement enum to ElementPlacement; any value outside the four named ones
    /// falls to None.
    /// </summary>
    protected void UpdateValuePosition()
    {
        switch (Model.ValuePosition)
        {
            case SliderInfoValuePlacement.Left:
                BaseControl.ValuePosition = ElementPlacement.Left;
                break;
            case SliderInfoValuePlacement.Right:
                BaseControl.ValuePosition = ElementPlacement.Right;
                break;
            case SliderInfoValuePlacement.Top:
                BaseControl.ValuePosition = ElementPlacement.Top;
                break;
            case SliderInfoValuePlacement.Bottom:
                BaseControl.ValuePosition = ElementPlacement.Bottom;
                break;
            default:
                BaseControl.ValuePosition = ElementPlacement.None;
                break;
        }
    }

    /// <summary>
    /// Unlisted placements fall back to TickPlacement.None; the tick frequency and snapping are
    /// copied regardless of placement.
    /// </summary>
    protected void UpdateTickOptions()
    {
        switch (Model.TickPlacement)
        {
            case SliderInfoTickPlacement.TopLeft:
                BaseControl.TickPlacement = TickPlacement.TopLeft;
                break;
            case SliderInfoTickPlacement.BottomRight:
                BaseControl.TickPlacement = TickPlacement.BottomRight;
                break;
            case SliderInfoTickPlacement.Both:
                BaseControl.TickPlacement = TickPlacement.Both;
                break;
            default:
                BaseControl.TickPlacement = TickPlacement.None;
                break;
        }

        BaseControl.TickFrequency = Model.TickFrequency;
        BaseControl.IsSnapToTickEnabled = Model.IsSnapToTickEnabled;
    }

    /// <summary>
    /// Builds a new SolidColorBrush from each of the four model colour strings on every call, so a
    /// change to any one colour rebuilds all four.
    /// </summary>
    protected void UpdateColors()
    {
        BaseControl.TicksColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.TicksColor));
        BaseControl.KnobColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.KnobColor));
        BaseControl.EmptyBarColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.EmptyBarColor));
        BaseControl.FilledBarColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.FilledBarColor));
    }

    protected void UpdateKnobLevel()
    {
        // Shifts the model level by one: a model value of 0 sets KnobLevel 1, and 2 sets 3.
        BaseControl.KnobLevel = (int)Model.KnobLevel + 1;
    }

    /// <summary>
    /// Registers both fonts for change tracking; the main font's style goes through SetFontStyle
    /// and the value font's style goes to ValueStyle.
    /// </summary>
    protected void UpdateStyles()
    {
        RegisterControlWithFontChanges(nameof(SliderInfo.Font), Model.Font, (style) =>
        {
            SetFontStyle(BaseControl, style);
        });

        RegisterControlWithFontChanges(nameof(SliderInfo.ValueFont), Model.ValueFont, (style) =>
        {
            BaseControl.ValueStyle = style;
        });
    }

    protected void UpdateIsEnabled()
    {
        BaseControl.IsEnabled = Model.IsEnabled;
    }

    /// <summary>
    /// With swapSize, width and height are swapped only when the slider's current orientation
    /// differs from the model's, so a 200×30 horizontal slider turned vertical becomes 30×200. The
    /// comparison reads BaseControl.Orientation before it is overwritten at the end, so this order
    /// matters; the -1 values mean no swap.
    /// </summary>
    protected void UpdateOrientation(bool swapSize = false)
    {
        if (swapSize)
        {
            double newWidth = -1;
            double newHeight = -1;
            if ((BaseControl.Orientation == System.Windows.Controls.Orientation.Horizontal && Model.Orientation == SliderInfoOrientations.Vertical)
                ||
                (BaseControl.Orientation == System.Windows.Controls.Orientation.Vertical && Model.Orientation == SliderInfoOrientations.Horizontal))
            {
                newWidth = Model.Height;
                newHeight = Model.Width;
            }
            if (newWidth > -1 && newHeight > -1)
            {
                Model.Width = newWidth;
                Model.Height = newHeight;
                UpdateBounds();
            }
        }
        // This is a direct enum cast, so SliderInfoOrientations must share numeric values with
        // System.Windows.Controls.Orientation.
        BaseControl.Orientation = (System.Windows.Controls.Orientation)Model.Orientation;
    }

    /// <summary>
    /// Receives a changed style and re-applies it when its name matches the main font, the value
    /// font, or both. With a null Model, both comparisons are made against null.
    /// </summary>
    public override void UpdateFont(StyleInfo style)
    {
        if (style.Name == Model?.Font)
        {
            SetFontStyle(BaseControl, GetFontStyle(Model.Font));
        }

        if (style.Name == Model?.ValueFont)
        {
            BaseControl.ValueStyle = GetFontStyle(Model.ValueFont);
        }
    }

    /// <summary>
    /// Unregisters the main font registration before the base unload logic runs.
    /// </summary>
    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnregisterControlWithFontChanges(Model.Font);
        base.OnUnloaded(sender, e);
    }

    #endregion

    /// <summary>
    /// Returns a fresh default SliderInfo typed as the general ControlInfo.
    /// </summary>
    public static ControlInfo CreateModel()
    {
        return new SliderInfo();
    }

    #endregion
}
