/*
 * Adds a size value from values[2] after the base X and Y, so it needs three entries.
 */
namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// Bubble, Scatter
/// </summary>
internal class BubbleSeriesDataPoint : XyDataSeriesDataPoint
{
    public object SizeValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.SizeValue = values[2];
    }
}
