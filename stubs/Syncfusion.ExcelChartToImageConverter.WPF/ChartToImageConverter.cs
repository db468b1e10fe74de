// Stand-in for Syncfusion.ExcelChartToImageConverter.WPF (paid licence, not served): turns a
// workbook chart into a chart control. The XlsIO stand-in reads no chart data, so the chart made
// here carries the workbook chart's name as its header and no series. No licence logic.
using Syncfusion.UI.Xaml.Charts;
using Syncfusion.XlsIO;

namespace Syncfusion.ExcelChartToImageConverter
{
    public class ChartToImageConverter
    {
        public SfChart GetChart(IChart chart) => new() { Header = chart?.Name };
    }
}
