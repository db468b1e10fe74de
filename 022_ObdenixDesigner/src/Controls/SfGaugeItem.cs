/*
 * Generic designer item that wraps an SfGauge and keeps it in step with an SfGaugeInfo model.
 * Value, Minimum and Maximum are the item's own dependency properties. UpdateBinding either binds
 * them to designer expressions taken from the model's strings or parses those strings into
 * numbers, and their change callbacks copy each new number onto the base control once the template
 * is applied. SetProperty copies the other settings from model to base control: UpdateVisual calls
 * it for all of them, and UpdateVisualOnModelChanged for the one named property. The value font is
 * registered for style changes on update and unregistered when the item unloads.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

[DisplayName("Advanced SfGauge")]
class SfGaugeItem<TBaseControl, TModel> : FontBasedDesignerControl<TBaseControl, TModel>
    where TBaseControl : SfGauge
    where TModel : SfGaugeInfo
{
    /// <summary>
    /// Holds the resolved reading, either bound from a designer expression or parsed from the
    /// model; the callback pushes it to BaseControl.Value.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(SfGaugeItem<TBaseControl, TModel>),
        new PropertyMetadata((double)0, OnValuePropertyChanged));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SfGaugeItem<TBaseControl, TModel> baseGaugeItem)
        {
            baseGaugeItem.OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }
    }

    /// <summary>
    /// Changes that arrive before TemplateApplied is true are not forwarded to the base control.
    /// </summary>
    protected virtual void OnValueChanged(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {
            UpdateValue(newValue);
        }
    }



    /// <summary>
    /// ValueFormat exists both here and on the model. SetProperty copies the model's format
    /// straight to the base control, while changes to this property go through the callback below.
    /// </summary>
    public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register(
        nameof(ValueFormat), typeof(string), typeof(SfGaugeItem<TBaseControl, TModel>),
        new PropertyMetadata(null, OnValueFormatPropertyChanged));

    public string ValueFormat
    {
        get => (string)GetValue(ValueFormatProperty);
        set => SetValue(ValueFormatProperty, value);
    }

    private static void OnValueFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SfGaugeItem<TBaseControl, TModel> baseGaugeItem)
        {
            baseGaugeItem.OnValueFormatChanged((string)e.OldValue, (string)e.NewValue);
        }
    }

    protected virtual void OnValueFormatChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
        {
            UpdateValueFormat(newValue);
        }
    }



    /// <summary>
    /// Numeric lower bound, resolved from Model.Minimum by UpdateBinding.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(SfGaugeItem<TBaseControl, TModel>),
        new PropertyMetadata((double)0, OnMinimumPropertyChanged));

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SfGaugeItem<TBaseControl, TModel> baseGaugeItem)
        {
            baseGaugeItem.OnMinimumProperty((double)e.OldValue, (double)e.NewValue);
        }
    }

    protected virtual void OnMinimumProperty(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {
            UpdateMinimum(newValue);
        }
    }



    /// <summary>
    /// Defaults to 0 here, unlike SfGauge's 100. Only changes are forwarded, so the base control
    /// keeps its 100 until this property receives a value other than 0.
    /// </summary>
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(SfGaugeItem<TBaseControl, TModel>),
        new PropertyMetadata((double)0, OnMaximumPropertyChanged));

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SfGaugeItem<TBaseControl, TModel> baseGaugeItem)
        {
            baseGaugeItem.OnMaximumProperty((double)e.OldValue, (double)e.NewValue);
        }
    }

    protected virtual void OnMaximumProperty(double oldValue, double newValue)
    {
        if (TemplateApplied)
        {
            UpdateMaximum(newValue);
        }
    }



    public SfGaugeItem(TModel model) : base(model)
    { }



    protected void UpdateBinding()
    {
        string value = Model.Value;
        string minimum = Model.Minimum;
        string maximum = Model.Maximum;

        // ClearBinding also clears the local value, so the property falls back to its default of
        // 0; when the model string is null it stays there.
        if (BindingOperations.IsDataBound(this, ValueProperty))
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }

        if (value is not null)
        {
            var valueBinding = ContainingDesigner.GetBinding(value, false, false, UpdateItemIndexAndParametersForTemplateGeneration);
            if (valueBinding is not null)
            {
                SetBinding(ValueProperty, valueBinding);
            }
            else
            {
                // If the number differs from the current one, the change callback forwards it to
                // the base control once the template is applied.
                this.Value = StringExtensions.ToDouble(value);
            }
        }

        if (BindingOperations.IsDataBound(this, MinimumProperty))
        {
            BindingOperations.ClearBinding(this, MinimumProperty);
        }

        if (minimum is not null)
        {
            var minimumBinding = ContainingDesigner.GetBinding(minimum, false, false, UpdateItemIndexAndParametersForTemplateGeneration);
            if (minimumBinding is not null)
            {
                SetBinding(MinimumProperty, minimumBinding);
            }
            else
            {
                this.Minimum = StringExtensions.ToDouble(minimum);
            }
        }

        if (BindingOperations.IsDataBound(this, MaximumProperty))
        {
            BindingOperations.ClearBinding(this, MaximumProperty);
        }

        if (maximum is not null)
        {
            var maximumBinding = ContainingDesigner.GetBinding(maximum, false, false, UpdateItemIndexAndParametersForTemplateGeneration);
            if (maximumBinding is not null)
            {
                SetBinding(MaximumProperty, maximumBinding);
            }
            else
            {
                this.Maximum = StringExtensions.ToDouble(maximum);
            }
        }
    }

    protected void UpdateValue(double value)
    {
        BaseControl.Value = value;
    }

    protected void UpdateValueFormat(string valueFormat)
    {
        BaseControl.ValueFormat = valueFormat;
    }

    protected void UpdateMinimum(double minimum)
    {
        BaseControl.Minimum = minimum;
    }

    protected void UpdateMaximum(double maximum)
    {
        BaseControl.Maximum = maximum;
    }

    /// <summary>
    /// Pushes every model setting to the base control, then rebuilds the bindings. Any exception in
    /// these steps hides the base control instead of propagating.
    /// </summary>
    protected override void UpdateVisual()
    {
        try
        {
            base.UpdateVisual();
            SetProperty(nameof(SfGaugeInfo.BarWidth));
            // ShowValue is applied before HeaderAlignment, so an alignment it writes to the model
            // reaches the base control later in this same pass.
            SetProperty(nameof(SfGaugeInfo.ShowValue));
            SetProperty(nameof(SfGaugeInfo.ValueFont));
            SetProperty(nameof(SfGaugeInfo.EmptyBarBrush));
            SetProperty(nameof(SfGaugeInfo.FilledBarBrush));
            SetProperty(nameof(SfGaugeInfo.HeaderAlignment));
            SetProperty(nameof(SfGaugeInfo.BarBorderBrush));
            SetProperty(nameof(SfGaugeInfo.BarBorderThickness));
            SetProperty(nameof(SfGaugeInfo.BarBorderCornerRadius));
            // nameof on this item's ValueFormat yields "ValueFormat", which SetProperty matches to
            // copy Model.ValueFormat.
            SetProperty(nameof(SfGaugeItem<TBaseControl, TModel>.ValueFormat));
            UpdateBinding(); // after SetProperty() because Y Position need Scale information for correct reposition
        }
        catch
        {
            BaseControl.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// SetProperty has no case for Value, Minimum or Maximum, so the UpdateBinding call is what
    /// picks up model changes to those three.
    /// </summary>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);
        SetProperty(propertyName);
        UpdateBinding(); // after SetProperty() because Y Position need Scale information for correct reposition
    }

    /// <summary>
    /// Unregisters with the model's current ValueFont name before the base cleanup; UpdateValueFont
    /// does the matching registration.
    /// </summary>
    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        UnregisterControlWithFontChanges(Model.ValueFont);
        base.OnUnloaded(sender, e);
    }

    /// <summary>
    /// Copies one model property to the base control by name, and names without a case fall
    /// through. Every call, matched or not, ends by refreshing a linear gauge, so UpdateVisual
    /// triggers ten refreshes.
    /// </summary>
    private void SetProperty(string propertyName)
    {
        switch (propertyName)
        {
            case nameof(SfGaugeInfo.BarWidth) :
                BaseControl.BarWidth = Model.BarWidth;
                break;

            case nameof(SfGaugeInfo.ShowValue) :
                // The check reads the base control's visibility, which still holds the previous
                // state because it is updated only at the end of this case. Example: a linear
                // gauge switched from Collapsed to shown gets header alignment Right; any other
                // gauge gets TopRight.
                if (Model.ShowValue)
                {
                    if (BaseControl.ShowValue != Visibility.Visible)
                    {
                        // only from hidden to visible, not only on didn't change
                        Model.HeaderAlignment = (Model is SfLinearGaugeInfo) ? SfGaugeHeaderAlignment.Right : SfGaugeHeaderAlignment.TopRight;
                    }
                }
                else
                {
                    // This branch tests the alignment itself, not the base control's visibility,
                    // so any non-Center alignment is reset while the value is hidden.
                    if (Model.HeaderAlignment != SfGaugeHeaderAlignment.Center)
                    {
                        // only from visible to hidden, not on didn't change
                        Model.HeaderAlignment = SfGaugeHeaderAlignment.Center;
                    }
                }
                // Written last, so the checks above still see the previous visibility.
                BaseControl.ShowValue = Model.ShowValue ? Visibility.Visible : Visibility.Collapsed;
                break;

            case nameof(SfGaugeInfo.ValueFont) :
                UpdateValueFont();
                break;

            case nameof(SfGaugeInfo.EmptyBarBrush) :
                BaseControl.EmptyBarBrush = Model.EmptyBarBrush;
                break;

            case nameof(SfGaugeInfo.FilledBarBrush) :
                BaseControl.FilledBarBrush = Model.FilledBarBrush;
                break;

            case nameof(SfGaugeInfo.HeaderAlignment) :
                BaseControl.HeaderAlignment = Model.HeaderAlignment;
                break;

            case nameof(SfGaugeInfo.BarBorderBrush) :
                BaseControl.BarBorderBrush = Model.BarBorderBrush;
                break;

            case nameof(SfGaugeInfo.BarBorderThickness) :
                BaseControl.BarBorderThickness = Model.BarBorderThickness;
                break;

            case nameof(SfGaugeInfo.BarBorderCornerRadius) :
                BaseControl.BarBorderCornerRadius = Model.BarBorderCornerRadius;
                break;

            case nameof(SfGaugeItem<TBaseControl, TModel>.ValueFormat) :
                BaseControl.ValueFormat = Model.ValueFormat;
                break;
        }

        // The pattern test is true only when BaseControl is an SfLinearGauge; other gauges get no
        // refresh.
        if (BaseControl as SfLinearGauge is SfLinearGauge linearGauge)
        {
            linearGauge.Refresh();
        }
    }

    /// <summary>
    /// Registers under the key "ValueFont" with the model's style name; the callback stores the
    /// style it is given on the base control.
    /// </summary>
    protected void UpdateValueFont()
    {
        RegisterControlWithFontChanges(nameof(Model.ValueFont), Model.ValueFont, style =>
        {
            BaseControl.ValueFont = style;
        });
    }

    /// <summary>
    /// Reacts only when the changed style is the one named by Model.ValueFont and re-reads it
    /// through GetFontStyle; other styles are ignored.
    /// </summary>
    public override void UpdateFont(StyleInfo style)
    {
        if (style.Name == Model.ValueFont)
        {
            BaseControl.ValueFont = GetFontStyle(Model.ValueFont);
        }
    }
}
