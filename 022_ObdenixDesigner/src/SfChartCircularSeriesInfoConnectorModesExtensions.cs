using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartCircularSeriesInfoConnectorModesExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Line.
        /// </summary>
        public static ConnectorMode ToConnectorMode(this SfChartCircularSeriesInfoConnectorModes value)
        {
            return value switch
            {
                SfChartCircularSeriesInfoConnectorModes.Bezier => ConnectorMode.Bezier,
                SfChartCircularSeriesInfoConnectorModes.Line => ConnectorMode.Line,
                _ => ConnectorMode.Line
            };
        }
    }
}
