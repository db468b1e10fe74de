/*
 * Syncfusion line series that lets the special-source helpers intercept a new data source before
 * base handling runs, and ignores mouse moves.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
    public class ObdenixLineSeries : LineSeries, IObdenixChartSeries
    {
        protected override void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // A true result skips base data-source handling entirely for this value.
            if (this.MayRedirectBindingForSpecialSource(newValue))
                return;

            base.OnDataSourceChanged(oldValue, newValue);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        public void UpdateFromSpecialSource(IEnumerable newValue)
        {
            // If the conversion fails, ItemsSource is left unchanged.
            if (this.TryConvertSpecialSource(newValue, out var dataSource))
            {
                this.ItemsSource = dataSource;
            }
        }
    }
}
