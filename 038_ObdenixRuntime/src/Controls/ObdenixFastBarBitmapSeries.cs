/*
 * Wraps the library's fast bitmap bar series with the shared special-source flow: redirect check,
 * then other-source handling, then the base handler. Its empty OnMouseMove drops the base
 * behaviour, and converted sources become ItemsSource only on success.
 */
using System.Windows.Input;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Runtime.Controls;

public class ObdenixFastBarBitmapSeries : FastBarBitmapSeries, IObdenixChartSeries
{
    protected override void OnDataSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
    {
        if (this.MayRedirectBindingForSpecialSource(newValue))
            return;

        this.MayHandleOtherSpecialSources(oldValue, newValue);
        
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
