/*
 * Converts the designer's rounded-corner setting into the runtime control's RoundedCornersPosition
 * by pairing members with the same name.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Runtime.Controls;

namespace Obdenix.Designer
{
    internal static class SfChartSeriesInfoRoundedCornersPositionsExtensions
    {
        public static RoundedCornersPosition ToRoundedCornersPosition(this SfChartSeriesInfoRoundedCornersPositions value)
        {
            // No listed arm returns None. None comes only from the discard arm, which catches
            // every value not named here.
            return value switch
            {
                SfChartSeriesInfoRoundedCornersPositions.Auto => RoundedCornersPosition.Auto,
                SfChartSeriesInfoRoundedCornersPositions.All => RoundedCornersPosition.All,
                SfChartSeriesInfoRoundedCornersPositions.Top => RoundedCornersPosition.Top,
                SfChartSeriesInfoRoundedCornersPositions.Left => RoundedCornersPosition.Left,
                SfChartSeriesInfoRoundedCornersPositions.Right => RoundedCornersPosition.Right,
                SfChartSeriesInfoRoundedCornersPositions.Bottom => RoundedCornersPosition.Bottom,
                _ => RoundedCornersPosition.None,
            };
        }
    }
}
