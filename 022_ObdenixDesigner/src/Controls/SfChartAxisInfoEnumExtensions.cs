using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    /// <summary>
    /// Turns the chart axis settings of the model into the values the chart control takes.
    /// </summary>
    internal static class SfChartAxisInfoEnumExtensions
    {
        public static DateTimeIntervalType ToDateTimeIntervalType(this SfChartDateTimeCategoryAxisInfoUnitTypes value)
        {
            return value switch
            {
                SfChartDateTimeCategoryAxisInfoUnitTypes.Milliseconds => DateTimeIntervalType.Milliseconds,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Seconds => DateTimeIntervalType.Seconds,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Minutes => DateTimeIntervalType.Minutes,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Hours => DateTimeIntervalType.Hours,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Days => DateTimeIntervalType.Days,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Months => DateTimeIntervalType.Months,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Years => DateTimeIntervalType.Years,
                _ => DateTimeIntervalType.Auto,
            };
        }

        public static AxisElementPosition ToAxisElementPosition(this SfChartAxisInfoLabelPositions value)
        {
            return value == SfChartAxisInfoLabelPositions.Inside ? AxisElementPosition.Inside : AxisElementPosition.Outside;
        }

        public static AxisLabelsIntersectAction ToAxisLabelsIntersectAction(this SfChartAxisInfoLabelIntersectActions value)
        {
            return value switch
            {
                SfChartAxisInfoLabelIntersectActions.MultipleRows => AxisLabelsIntersectAction.MultipleRows,
                SfChartAxisInfoLabelIntersectActions.Hide => AxisLabelsIntersectAction.Hide,
                SfChartAxisInfoLabelIntersectActions.Auto => AxisLabelsIntersectAction.Auto,
                _ => AxisLabelsIntersectAction.None,
            };
        }
    }
}
