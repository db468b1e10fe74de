/*
 * Converts the designer's trend-line choice into the chart library's TrendlineType by pairing
 * members with the same name.
 */
using Obdenix.Designer.DataModels;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartSeriesInfoTrendLineTypesExtensions
    {
        public static TrendlineType ToTrendlineType(this SfChartSeriesInfoTrendLineTypes value)
        {
            // Unlisted values fall back to Linear, the same result as the Linear arm, so the
            // conversion always yields a usable trend line type and never throws.
            return value switch
            {
                SfChartSeriesInfoTrendLineTypes.Linear => TrendlineType.Linear,
                SfChartSeriesInfoTrendLineTypes.Exponential => TrendlineType.Exponential,
                SfChartSeriesInfoTrendLineTypes.Logarithmic => TrendlineType.Logarithmic,
                SfChartSeriesInfoTrendLineTypes.Polynomial => TrendlineType.Polynomial,
                SfChartSeriesInfoTrendLineTypes.Power => TrendlineType.Power,
                _ => TrendlineType.Linear
            };
        }
    }
}
