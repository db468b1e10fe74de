/*
 * Converts a pyramid series mode to ChartPyramidMode: only Linear maps to Linear, and every other
 * value, including undefined ones, becomes Surface.
 */
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
  internal static class SfChartPyramidSeriesInfoModesExtensions
  {
    public static ChartPyramidMode ToChartPyramidMode(this SfChartPyramidSeriesInfoModes value)
      => value switch
      {
        SfChartPyramidSeriesInfoModes.Linear => ChartPyramidMode.Linear,
        _ => ChartPyramidMode.Surface,
      };
  }
}
