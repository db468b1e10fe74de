/*
 * Linear variant of the gauge designer item, pairing SfLinearGauge with SfLinearGaugeInfo. On top
 * of the base synchronisation it picks orientation and bar length from the item's own size and
 * repositions the gauge when header settings change. It also makes the border colour opaque, and
 * it rebinds Value while raising the designer's display-name event.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

[DisplayName("Linear Gauge")]
class SfLinearGaugeItem : SfGaugeItem<SfLinearGauge, SfLinearGaugeInfo>
{
    /// <summary>
    /// Points the default style key at this type, so WPF looks up a style keyed to
    /// SfLinearGaugeItem instead of the base type.
    /// </summary>
    static SfLinearGaugeItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof (SfLinearGaugeItem),
            new FrameworkPropertyMetadata(typeof (SfLinearGaugeItem)));
    }

    public SfLinearGaugeItem() : this(new SfLinearGaugeInfo())
    { }

    public SfLinearGaugeItem(SfLinearGaugeInfo model) : base(model)
    { }



    protected override void UpdateVisual()
    {
        base.UpdateVisual();
        UpdateProperty(nameof(SfLinearGaugeInfo.Width));
        UpdateProperty(nameof(SfLinearGaugeInfo.BarWidth));
        UpdateProperty(nameof(SfLinearGaugeInfo.HeaderAlignment));
    }

    /// <summary>
    /// SfGaugeItem.UpdateBinding is not virtual, so the base call still runs that version for
    /// Value, Minimum and Maximum; this class's UpdateBinding then rebinds Value once more.
    /// </summary>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);
        UpdateProperty(propertyName);
        UpdateBinding(); // after UpdateProperty() to correctly set orientation first to BarLength afterwards 
    }

    protected void UpdateProperty(string propertyName)
    {
        switch (propertyName)
        {
            case nameof(SfLinearGaugeInfo.BarBorderBrush) :
                // Example: "#8000717F" has alpha 0x80, so the model gets "#FF00717F"; a colour
                // that is already opaque is left as it is.
                Color color = (Color)ColorConverter.ConvertFromString(Model.BarBorderBrush);
                if (color.A < 255)
                {
                    color = Color.FromRgb(color.R, color.G, color.B);
                    Model.BarBorderBrush = color.ToString();
                }
                break;

            case nameof(SfLinearGaugeInfo.Width) :
            case nameof(SfLinearGaugeInfo.Height) :
                UpdateGaugeSizeAndOrientation();
                break;
            
            case nameof(SfLinearGaugeInfo.ShowValue) :
            case nameof(SfLinearGaugeInfo.HeaderAlignment) :
                BaseControl.UpdateGaugePosition();
                break;
        }
    }

    protected void UpdateBinding()
    {
        string value = Model.Value;

        if (BindingOperations.IsDataBound(this, ValueProperty))
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }

        if (value is not null)
        {
            // Raised whenever the model has a Value string, before the binding is built, including
            // when the string ends up parsed as a number.
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            var valueBinding = ContainingDesigner.GetBinding(value, false, false, UpdateItemIndexAndParametersForTemplateGeneration);
            if (valueBinding is not null)
            {
                SetBinding(ValueProperty, valueBinding);
            }
            else
            {
                this.Value = StringExtensions.ToDouble(value);
            }
        }
    }

    protected void UpdateGaugeSizeAndOrientation()
    {
        // Example: 300 by 40 gives Horizontal with length 300, 40 by 300 gives Vertical with
        // length 300, and a square counts as horizontal. If Width or Height is NaN, as for an
        // unset size, both tests are false and nothing changes.
        if (Width >= Height)
        {
            BaseControl.GaugeOrientation = Orientation.Horizontal;
            BaseControl.ScaleBarLength = Width;
        }
        else
        {
            if (Width < Height)
            {
                BaseControl.GaugeOrientation = Orientation.Vertical;
                BaseControl.ScaleBarLength = Height;
            }
        }
    }

    public static ControlInfo CreateModel() => new SfLinearGaugeInfo();
}
