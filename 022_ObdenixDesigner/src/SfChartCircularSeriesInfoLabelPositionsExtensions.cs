using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartCircularSeriesInfoLabelPositionsExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Inside.
        /// </summary>
        public static CircularSeriesLabelPosition ToLabelPosition(this SfChartCircularSeriesInfoLabelPositions value)
        {
            return value switch
            {
                SfChartCircularSeriesInfoLabelPositions.Inside => CircularSeriesLabelPosition.Inside,
                SfChartCircularSeriesInfoLabelPositions.Outside => CircularSeriesLabelPosition.Outside,
                SfChartCircularSeriesInfoLabelPositions.OutsideExtended => CircularSeriesLabelPosition.OutsideExtended,
                _ => CircularSeriesLabelPosition.Inside
            };
        }
    }
}
