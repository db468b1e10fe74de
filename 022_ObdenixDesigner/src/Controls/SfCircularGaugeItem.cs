/*
 * Designer item that shows an SfCircularGauge and keeps it in step with an SfCircularGaugeInfo
 * model. A full refresh copies all six gauge settings from the model. A model change copies only
 * the named setting, then rebuilds the Value binding from the model's Value text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

[DisplayName("Circular Gauge")]
internal class SfCircularGaugeItem : SfGaugeItem<SfCircularGauge, SfCircularGaugeInfo>
{
    static SfCircularGaugeItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SfCircularGaugeItem),
            new FrameworkPropertyMetadata(typeof(SfCircularGaugeItem)));
    }

    public SfCircularGaugeItem()
        : this(new SfCircularGaugeInfo())
    {
    }

    public SfCircularGaugeItem(SfCircularGaugeInfo model)
        : base(model)
    {
    }

    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        SetProperty(nameof(SfCircularGaugeInfo.StartGaugeAngle));
        SetProperty(nameof(SfCircularGaugeInfo.SweepGaugeAngle));
        SetProperty(nameof(SfCircularGaugeInfo.ShowNeedle));
        SetProperty(nameof(SfCircularGaugeInfo.NeedleSize));
        SetProperty(nameof(SfCircularGaugeInfo.NeedleBrush));
        SetProperty(nameof(SfCircularGaugeInfo.RoundedCap));
    }

    /// <summary>
    /// UpdateBinding runs after every model change, whatever property changed, so the Value binding
    /// is rebuilt each time.
    /// </summary>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        SetProperty(propertyName);
        UpdateBinding();
    }

    /// <summary>
    /// Maps one model property name onto the matching gauge property; names outside these six are
    /// ignored.
    /// </summary>
    private void SetProperty(string propertyName)
    {
        switch (propertyName)
        {
            case nameof(SfCircularGaugeInfo.ShowNeedle):
                BaseControl.ShowNeedle = Model.ShowNeedle;
                break;
            case nameof(SfCircularGaugeInfo.NeedleSize):
                BaseControl.NeedleSize = Model.NeedleSize;
                break;
            case nameof(SfCircularGaugeInfo.NeedleBrush):
                BaseControl.NeedleBrush = Model.NeedleBrush;
                break;
            case nameof(SfCircularGaugeInfo.StartGaugeAngle):
                BaseControl.StartGaugeAngle = Model.StartGaugeAngle;
                break;
            case nameof(SfCircularGaugeInfo.SweepGaugeAngle):
                BaseControl.SweepGaugeAngle = Model.SweepGaugeAngle;
                break;
            case nameof(SfCircularGaugeInfo.RoundedCap):
                BaseControl.RoundedCap = Model.RoundedCap;
                break;               
            default:
                return;
        }
    }

    protected void UpdateBinding()
    {
        string bindingStr = Model.Value;

        if (BindingOperations.IsDataBound(this, ValueProperty))
            BindingOperations.ClearBinding(this, ValueProperty);

        if (bindingStr != null)
        {
            ContainingDesigner.RaiseDisplayNameChangedEvent(this);
            var binding = ContainingDesigner.GetBinding(bindingStr,
                false, false, UpdateItemIndexAndParametersForTemplateGeneration);
            if (binding != null)
            {
                SetBinding(ValueProperty, binding);
            }
            else
            {
                Value = bindingStr.ToDouble();
            }
        }
    }

    public static ControlInfo CreateModel()
    {
        return new SfCircularGaugeInfo();
    }
}
