using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartAxisInfoLabelPositionsExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Outside.
        /// </summary>
        public static AxisElementPosition ToAxisElementPosition(this SfChartAxisInfoLabelPositions value)
        {
            return value switch
            {
                SfChartAxisInfoLabelPositions.Inside => AxisElementPosition.Inside,
                SfChartAxisInfoLabelPositions.Outside => AxisElementPosition.Outside,
                _ => AxisElementPosition.Outside
            };
        }
    }
}
