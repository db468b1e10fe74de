/*
 * 3D 100% stacked column series that only adds data-source handling: a source the redirect check
 * accepts bypasses the base handling, and converted sources are assigned through
 * UpdateFromSpecialSource.
 */
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;
using System.Collections;
using System.Windows;

namespace Obdenix.Designer.Controls.Runtime;

public class ObdenixStackingColumn100Series3D : StackingColumn100Series3D, IObdenixChartSeries
{
    protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        if (this.MayRedirectBindingForSpecialSource(newValue))
        {
            return;
        }

        base.OnDataSourceChanged(oldValue, newValue);
    }

    /// <summary>
    /// No base call, so the inherited mouse-move handling does not run.
    /// </summary>
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {

    }

    public void UpdateFromSpecialSource(IEnumerable newValue)
    {
        // ItemsSource is set only when the conversion succeeds.
        if (this.TryConvertSpecialSource(newValue, out var convertedValue))
        {
            ItemsSource = convertedValue;
        }
    }

}
