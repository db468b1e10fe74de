/*
 * Wraps the library's fast bitmap candle series so that each new data source is first offered to
 * the special-source redirect before base handling.
 */
using System.Collections;
using System.Windows.Input;
using Obdenix.Designer;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
    public class ObdenixFastCandleBitmapSeries : FastCandleBitmapSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (this.MayRedirectBindingForSpecialSource(newValue))
                return;

            base.OnDataSourceChanged(oldValue, newValue);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // disable all highlighting hover actions
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // ItemsSource is replaced only when conversion succeeds; otherwise the series keeps
            // the source it already had.
            if (this.TryConvertSpecialSource(newValue, out var newItemsSource))
                this.ItemsSource = newItemsSource;
        }
    }
}
