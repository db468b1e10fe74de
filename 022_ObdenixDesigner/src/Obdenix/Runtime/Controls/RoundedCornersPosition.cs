/*
 * Lists rounded corner positions 0 to 6, matching SfChartSeriesInfoRoundedCornersPositions member
 * for member.
 */
namespace Obdenix.Runtime.Controls
{
    public enum RoundedCornersPosition
    {
        None = 0,
        Auto = 1,
        All = 2,
        Top = 3,
        Bottom = 4,
        Left = 5,
        Right = 6
    }
}
