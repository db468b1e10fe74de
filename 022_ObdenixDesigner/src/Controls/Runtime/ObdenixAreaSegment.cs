/*
 * Lets an area chart segment swap its fill for a linear gradient. When the IsGradient dependency
 * property is set, each Update rebuilds Interior through the chart helper just before the base
 * segment draws. Changes to the flag are raised as property-change notifications.
 */
using System.Windows;
using Obdenix.Designer.Helpers;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixAreaSegment : AreaSegment, IObdenixGradientHandling
{
    public static readonly DependencyProperty IsGradientProperty = DependencyProperty.Register("IsGradient", typeof(bool), typeof(ObdenixAreaSegment), new PropertyMetadata(false, OnIsGradientPropertyChanged));
    public bool IsGradient
    {
        get { return (bool)GetValue(IsGradientProperty); }
        set { SetValue(IsGradientProperty, value); }
    }
    private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixAreaSegment)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
    }
    protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
    {
        OnPropertyChanged("IsGradient");
    }

    public override void Update(IChartTransformer transformer)
    {
        if(IsGradient)
        {
            // Runs before base.Update so this pass already draws with the converted brush; areas
            // pass false here, as columns do.
            Interior = SfChartHelper.CreateLinearGradientBrushFrom(Interior, false);
        }

        base.Update(transformer);
    }
}
