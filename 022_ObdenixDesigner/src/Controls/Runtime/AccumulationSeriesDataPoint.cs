/*
 * A chart point that takes X from values[0] and Y from values[1], so it needs at least two values.
 */
namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// Pie
/// </summary>
internal class AccumulationSeriesDataPoint : ChartSeriesDataPoint
{
    public object YValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.YValue = values[1];
    }
}
