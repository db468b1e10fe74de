/*
 * Translates the model's series color palette choice into Syncfusion's ChartColorPalette with a
 * one-to-one switch on matching member names.
 */
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
  internal static class SfChartSeriesInfoColorPaletteTypesExtensions
  {
    /// <summary>
    /// Each of the thirteen listed palettes, Custom included, maps to the member with the same
    /// name. Any other value, including an undefined enum number, falls through to
    /// ChartColorPalette.None.
    /// </summary>
    public static ChartColorPalette ToChartColorPalette(this SfChartSeriesInfoColorPaletteTypes value)
      => value switch
      {
        SfChartSeriesInfoColorPaletteTypes.Metro => ChartColorPalette.Metro,
        SfChartSeriesInfoColorPaletteTypes.Custom => ChartColorPalette.Custom,
        SfChartSeriesInfoColorPaletteTypes.AutumnBrights => ChartColorPalette.AutumnBrights,
        SfChartSeriesInfoColorPaletteTypes.FloraHues => ChartColorPalette.FloraHues,
        SfChartSeriesInfoColorPaletteTypes.Pineapple => ChartColorPalette.Pineapple,
        SfChartSeriesInfoColorPaletteTypes.TomotoSpectrum => ChartColorPalette.TomotoSpectrum,
        SfChartSeriesInfoColorPaletteTypes.RedChrome => ChartColorPalette.RedChrome,
        SfChartSeriesInfoColorPaletteTypes.PurpleChrome => ChartColorPalette.PurpleChrome,
        SfChartSeriesInfoColorPaletteTypes.BlueChrome => ChartColorPalette.BlueChrome,
        SfChartSeriesInfoColorPaletteTypes.GreenChrome => ChartColorPalette.GreenChrome,
        SfChartSeriesInfoColorPaletteTypes.Elite => ChartColorPalette.Elite,
        SfChartSeriesInfoColorPaletteTypes.SandyBeach => ChartColorPalette.SandyBeach,
        SfChartSeriesInfoColorPaletteTypes.LightCandy => ChartColorPalette.LightCandy,
        _ => ChartColorPalette.None,
      };
  }
}
