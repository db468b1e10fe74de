/*
 * Turns the designer's segment-spacing choice into the numeric value the chart series is given.
 */
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    internal static class SfChartSeriesInfoSegmentSpacingUnitsExtensions
    {
        public static double ToDoubleValue(this SfChartSeriesInfoSegmentSpacingUnits value)
        {
            // The values rise in the order listed, from 0.33 for Ratio_2_1 to 0.8 for Ratio_1_4.
            // For example, Ratio_1_1 returns 0.5. Any value not listed returns 0.0.
            switch (value)
            {
                case SfChartSeriesInfoSegmentSpacingUnits.Ratio_2_1:
                    return 0.33;
                case SfChartSeriesInfoSegmentSpacingUnits.Ratio_1_1:
                    return 0.5;
                case SfChartSeriesInfoSegmentSpacingUnits.Ratio_1_2:
                    return 0.66;
                case SfChartSeriesInfoSegmentSpacingUnits.Ratio_1_3:
                    return 0.75;
                case SfChartSeriesInfoSegmentSpacingUnits.Ratio_1_4:
                    return 0.8;
                default:
                    return 0.0;
            }
        }
    }
}
