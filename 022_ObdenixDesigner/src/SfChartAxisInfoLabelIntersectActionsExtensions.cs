using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartAxisInfoLabelIntersectActionsExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// None.
        /// </summary>
        public static AxisLabelsIntersectAction ToAxisLabelsIntersectAction(this SfChartAxisInfoLabelIntersectActions value)
        {
            return value switch
            {
                SfChartAxisInfoLabelIntersectActions.None => AxisLabelsIntersectAction.None,
                SfChartAxisInfoLabelIntersectActions.MultipleRows => AxisLabelsIntersectAction.MultipleRows,
                SfChartAxisInfoLabelIntersectActions.Hide => AxisLabelsIntersectAction.Hide,
                SfChartAxisInfoLabelIntersectActions.Auto => AxisLabelsIntersectAction.Auto,
                _ => AxisLabelsIntersectAction.None
            };
        }
    }
}
