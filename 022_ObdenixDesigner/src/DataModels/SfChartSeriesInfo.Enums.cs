/*
 * Defines the option enums for a chart series: legend icon, segment spacing, sorting axis, trend
 * line type and rounded corner position. Every member carries a LocalizedDescription key except in
 * the sorting axis enum, which has none. The rounded corner enum uses shared _General_ keys, so it
 * reuses the same keys as other enums with members of the same names.
 */
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Values run 0 to 9 with None as 0, so an unset legend icon field holds None.
    /// </summary>
    public enum SfChartSeriesInfoLegendIconTypes
    {
        #region Enum

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_None")]
        None = 0,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_SeriesType")]
        SeriesType = 1,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_Rectangle")]
        Rectangle = 2,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_StraightLine")]
        StraightLine = 3,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_Circle")]
        Circle = 4,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_Diamond")]
        Diamond = 5,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_Pentagon")]
        Pentagon = 6,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_Triangle")]
        Triangle = 7,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_InvertedTriangle")]
        InvertedTriangle = 8,

        [LocalizedDescription("Enum_SfChartSeriesInfoLegendIconTypes_Cross")]
        Cross = 9

        #endregion
    }

    /// <summary>
    /// Values are not sequential: Default is -1 and each ratio joins its two digits, so Ratio_2_1
    /// is 21 and Ratio_1_3 is 13. No member is 0, so default(SfChartSeriesInfoSegmentSpacingUnits)
    /// matches none of these names.
    /// </summary>
    public enum SfChartSeriesInfoSegmentSpacingUnits
    {
        [LocalizedDescription("Enum_SfChartSeriesInfoSegmentSpacingUnits_Default")]
        Default = -1,
        [LocalizedDescription("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_2_1")]
        Ratio_2_1 = 21,
        [LocalizedDescription("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_1")]
        Ratio_1_1 = 11,
        [LocalizedDescription("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_2")]
        Ratio_1_2 = 12,
        [LocalizedDescription("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_3")]
        Ratio_1_3 = 13,
        [LocalizedDescription("Enum_SfChartSeriesInfoSegmentSpacingUnits_Ratio_1_4")]
        Ratio_1_4 = 14
    }

    /// <summary>
    /// No explicit values, so X is 0 and is the default, and Y is 1.
    /// </summary>
    public enum SfChartSeriesInfoSortingAxisTypes
    {
        X,
        Y
    }

    /// <summary>
    /// Linear is 0 and is the default; the others follow in declaration order up to Polynomial at
    /// 4.
    /// </summary>
    public enum SfChartSeriesInfoTrendLineTypes
    {
        #region Enum

        [LocalizedDescription("Enum_SfChartSeriesInfoTrendLineTypes_Linear")]
        Linear = 0,
        [LocalizedDescription("Enum_SfChartSeriesInfoTrendLineTypes_Exponential")]
        Exponential = 1,
        [LocalizedDescription("Enum_SfChartSeriesInfoTrendLineTypes_Power")]
        Power = 2,
        [LocalizedDescription("Enum_SfChartSeriesInfoTrendLineTypes_Logarithmic")]
        Logarithmic = 3,
        [LocalizedDescription("Enum_SfChartSeriesInfoTrendLineTypes_Polynomial")]
        Polynomial = 4

        #endregion
    }

    /// <summary>
    /// Members and numbers match RoundedCornersPosition in Obdenix.Runtime.Controls one for one, 0
    /// to 6. A change made here but not there breaks that match.
    /// </summary>
    internal enum SfChartSeriesInfoRoundedCornersPositions
    {
        [LocalizedDescription("_General_None")]
        None = 0,
        [LocalizedDescription("_General_Auto")]
        Auto = 1,
        [LocalizedDescription("_General_All")]
        All = 2,
        [LocalizedDescription("_General_Top")]
        Top = 3,
        [LocalizedDescription("_General_Bottom")]
        Bottom = 4,
        [LocalizedDescription("_General_Left")]
        Left = 5,
        [LocalizedDescription("_General_Right")]
        Right = 6
    }
}
