/*
 * Maps the model's financial comparison mode to Syncfusion's FinancialPrice. Open, High, Low and
 * Close map to the member of the same name; every other value becomes FinancialPrice.None.
 */
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer
{
  internal static class SfChartFinancialSeriesInfoComparisonModesExtensions
  {
    public static FinancialPrice ToFinancialPrice(this SfChartFinancialSeriesInfoComparisonModes value)
      => value switch
      {
        SfChartFinancialSeriesInfoComparisonModes.Open => FinancialPrice.Open,
        SfChartFinancialSeriesInfoComparisonModes.High => FinancialPrice.High,
        SfChartFinancialSeriesInfoComparisonModes.Low => FinancialPrice.Low,
        SfChartFinancialSeriesInfoComparisonModes.Close => FinancialPrice.Close,
        _ => FinancialPrice.None,
      };
  }
}
