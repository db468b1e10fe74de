/*
 * Reads X, high and low from entries 0, 1 and 2, in that order, so callers must place high before
 * low.
 */
namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// RangeArea, RangeBar, RangeColumn
/// </summary>
internal class RangeSeriesDataPoint : ChartSeriesDataPoint
{
    public object HighValue { get; set; }
    public object LowValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.HighValue = values[1];
        this.LowValue = values[2];
    }
}
