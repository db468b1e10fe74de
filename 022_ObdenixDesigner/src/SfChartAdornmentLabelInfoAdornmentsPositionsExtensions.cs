using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartAdornmentLabelInfoAdornmentsPositionsExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Top.
        /// </summary>
        public static AdornmentsPosition ToAdornmentsPosition(this SfChartAdornmentLabelInfoAdornmentsPositions value)
        {
            return value switch
            {
                SfChartAdornmentLabelInfoAdornmentsPositions.Top => AdornmentsPosition.Top,
                SfChartAdornmentLabelInfoAdornmentsPositions.Bottom => AdornmentsPosition.Bottom,
                SfChartAdornmentLabelInfoAdornmentsPositions.TopAndBottom => AdornmentsPosition.TopAndBottom,
                _ => AdornmentsPosition.Top
            };
        }
    }
}
