/*
 * X comes from entry 0, then open, high, low and close from entries 1 to 4 in that fixed order.
 * The array needs at least five entries.
 */
namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// Candle, HLC, HiLo, HiLoOpenClose
/// </summary>
internal class FinancialSeriesDataPoint : ChartSeriesDataPoint
{
    public object OpenValue { get; set; }
    public object HighValue { get; set; }
    public object LowValue { get; set; }
    public object CloseValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.OpenValue = values[1];
        this.HighValue = values[2];
        this.LowValue = values[3];
        this.CloseValue = values[4];
    }
}
