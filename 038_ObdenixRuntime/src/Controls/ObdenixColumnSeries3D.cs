/*
 * Wraps the library's 3D column series. On a data-source change, only the redirect check runs
 * before the base handler, with no other-special-source step. Mouse-move handling is off, and
 * converted sources replace ItemsSource only on success.
 */
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls;

public class ObdenixColumnSeries3D : ColumnSeries3D, IObdenixChartSeries
{
    protected override void OnDataSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
    {
        if (this.MayRedirectBindingForSpecialSource(newValue))
            return;
        
        base.OnDataSourceChanged(oldValue, newValue);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
    }

    public void UpdateFromSpecialSource(System.Collections.IEnumerable newValue)
    {
        if (this.TryConvertSpecialSource(newValue, out var convertedEnumerable))
            ItemsSource = convertedEnumerable;
    }
}
