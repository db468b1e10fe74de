/*
 * Code-behind for a cartesian series panel; once a data context is set, it gives the same chart
 * series to its X, low, high, open and close axis editors.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class SeriesCartesianData
    {
        public SeriesCartesianData()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            if (DataContext == null)
                return;

            // A context that is not an SfChartSeriesInfo gives each editor null.
            XAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            LowAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            HighAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            OpenAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            CloseAxis.ChartSeries = DataContext as SfChartSeriesInfo;
        }
    }
}
