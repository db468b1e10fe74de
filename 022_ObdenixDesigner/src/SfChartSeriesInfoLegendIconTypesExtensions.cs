/*
 * Translates the designer's stored legend-icon setting into the chart library's ChartLegendIcon,
 * so a saved series can be drawn with the matching legend marker.
 */
using Obdenix.Designer.DataModels;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartSeriesInfoLegendIconTypesExtensions
    {
        /// <summary>
        /// Members with the same name are paired one to one, so Circle becomes
        /// ChartLegendIcon.Circle. The lookup has no side effects and throws for no input.
        /// </summary>
        public static ChartLegendIcon ToChartLegendIcon(this SfChartSeriesInfoLegendIconTypes value)
        {
            // None maps to None, the same value the fallback arm returns, so any unlisted or
            // future enum member also yields no legend icon.
            return value switch
            {
                SfChartSeriesInfoLegendIconTypes.None => ChartLegendIcon.None,
                SfChartSeriesInfoLegendIconTypes.SeriesType => ChartLegendIcon.SeriesType,
                SfChartSeriesInfoLegendIconTypes.Rectangle => ChartLegendIcon.Rectangle,
                SfChartSeriesInfoLegendIconTypes.StraightLine => ChartLegendIcon.StraightLine,
                SfChartSeriesInfoLegendIconTypes.Circle => ChartLegendIcon.Circle,
                SfChartSeriesInfoLegendIconTypes.Diamond => ChartLegendIcon.Diamond,
                SfChartSeriesInfoLegendIconTypes.Pentagon => ChartLegendIcon.Pentagon,
                SfChartSeriesInfoLegendIconTypes.Triangle => ChartLegendIcon.Triangle,
                SfChartSeriesInfoLegendIconTypes.InvertedTriangle => ChartLegendIcon.InvertedTriangle,
                SfChartSeriesInfoLegendIconTypes.Cross => ChartLegendIcon.Cross,
                _ => ChartLegendIcon.None
            };
        }
    }
}
