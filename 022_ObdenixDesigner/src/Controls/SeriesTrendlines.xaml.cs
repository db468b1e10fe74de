/*
 * Code-behind for a series trendlines panel that passes its chart series to the trendlines editor
 * once a data context exists.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class SeriesTrendlines
    {
        public SeriesTrendlines()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (DataContext == null)
                return;

            // This is null for a context that is not a series.
            SfChartSeriesInfo sfI = DataContext as SfChartSeriesInfo;
            TrendlinesEditor.ChartSeries = sfI;
        }
    }
}
