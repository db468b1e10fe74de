/*
 * A chart point that reads X and Y from the first two array entries; a shorter array throws.
 */
namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// Histogram
/// </summary>
internal class HistogramSeriesDataPoint : ChartSeriesDataPoint
{
    public object YValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.YValue = values[1];
    }
}
