/*
 * Converts a series direction setting to Syncfusion's Direction: Descending maps to Descending,
 * and any other value becomes Ascending.
 */
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
  internal static class SfChartSeriesInfoDirectionTypesExtensions
  {
    public static Direction ToDirection(this SfChartSeriesInfoDirectionTypes value)
      => value switch
      {
        SfChartSeriesInfoDirectionTypes.Descending => Direction.Descending,
        _ => Direction.Ascending,
      };
  }
}
