using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
    internal static class SfChartAdornmentMarkerInfoSymbolsExtensions
    {
        /// <summary>
        /// Each value maps to the chart's value of the same name; any other value gives
        /// Ellipse.
        /// </summary>
        public static ChartSymbol ToChartSymbol(this SfChartAdornmentMarkerInfoSymbols value)
        {
            return value switch
            {
                SfChartAdornmentMarkerInfoSymbols.Ellipse => ChartSymbol.Ellipse,
                SfChartAdornmentMarkerInfoSymbols.Cross => ChartSymbol.Cross,
                SfChartAdornmentMarkerInfoSymbols.Diamond => ChartSymbol.Diamond,
                SfChartAdornmentMarkerInfoSymbols.Hexagon => ChartSymbol.Hexagon,
                SfChartAdornmentMarkerInfoSymbols.HorizontalLine => ChartSymbol.HorizontalLine,
                SfChartAdornmentMarkerInfoSymbols.InvertedTriangle => ChartSymbol.InvertedTriangle,
                SfChartAdornmentMarkerInfoSymbols.Pentagon => ChartSymbol.Pentagon,
                SfChartAdornmentMarkerInfoSymbols.Plus => ChartSymbol.Plus,
                SfChartAdornmentMarkerInfoSymbols.Square => ChartSymbol.Square,
                SfChartAdornmentMarkerInfoSymbols.Triangle => ChartSymbol.Triangle,
                SfChartAdornmentMarkerInfoSymbols.VerticalLine => ChartSymbol.VerticalLine,
                _ => ChartSymbol.Ellipse
            };
        }
    }
}
