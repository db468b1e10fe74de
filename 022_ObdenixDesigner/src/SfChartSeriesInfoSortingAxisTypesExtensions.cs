/*
 * Maps the designer's sorting-axis choice to the chart library's SortingAxis: X gives X, and every
 * other value gives Y.
 */
using Obdenix.Designer.DataModels;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartSeriesInfoSortingAxisTypesExtensions
    {
        public static SortingAxis ToSortingAxis(this SfChartSeriesInfoSortingAxisTypes value)
        {
            return value == SfChartSeriesInfoSortingAxisTypes.X ? SortingAxis.X : SortingAxis.Y;
        }
    }
}
