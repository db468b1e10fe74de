using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartAdornmentLabelInfoLabelPositionsExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Default.
        /// </summary>
        public static AdornmentsLabelPosition ToAdornmentsLabelPosition(this SfChartAdornmentLabelInfoLabelPositions value)
        {
            return value switch
            {
                SfChartAdornmentLabelInfoLabelPositions.Default => AdornmentsLabelPosition.Default,
                SfChartAdornmentLabelInfoLabelPositions.Auto => AdornmentsLabelPosition.Auto,
                SfChartAdornmentLabelInfoLabelPositions.Inner => AdornmentsLabelPosition.Inner,
                SfChartAdornmentLabelInfoLabelPositions.Outer => AdornmentsLabelPosition.Outer,
                SfChartAdornmentLabelInfoLabelPositions.Center => AdornmentsLabelPosition.Center,
                _ => AdornmentsLabelPosition.Default
            };
        }
    }
}
