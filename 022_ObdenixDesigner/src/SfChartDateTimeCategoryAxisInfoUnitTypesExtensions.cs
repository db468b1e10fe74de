using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartDateTimeCategoryAxisInfoUnitTypesExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Auto.
        /// </summary>
        public static DateTimeIntervalType ToDateTimeIntervalType(this SfChartDateTimeCategoryAxisInfoUnitTypes value)
        {
            return value switch
            {
                SfChartDateTimeCategoryAxisInfoUnitTypes.Auto => DateTimeIntervalType.Auto,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Milliseconds => DateTimeIntervalType.Milliseconds,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Seconds => DateTimeIntervalType.Seconds,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Minutes => DateTimeIntervalType.Minutes,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Hours => DateTimeIntervalType.Hours,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Days => DateTimeIntervalType.Days,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Months => DateTimeIntervalType.Months,
                SfChartDateTimeCategoryAxisInfoUnitTypes.Years => DateTimeIntervalType.Years,
                _ => DateTimeIntervalType.Auto
            };
        }
    }
}
