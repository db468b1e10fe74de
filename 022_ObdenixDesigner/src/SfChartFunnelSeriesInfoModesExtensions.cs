using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
  internal static class SfChartFunnelSeriesInfoModesExtensions
  {
    /// <summary>
    /// Only ValueIsHeight maps to ValueIsHeight; every other value, including unknown ones, becomes
    /// ValueIsWidth.
    /// </summary>
    public static ChartFunnelMode ToChartFunnelMode(this SfChartFunnelSeriesInfoModes value)
      => value switch
      {
        SfChartFunnelSeriesInfoModes.ValueIsHeight => ChartFunnelMode.ValueIsHeight,
        _ => ChartFunnelMode.ValueIsWidth,
      };
  }
}
