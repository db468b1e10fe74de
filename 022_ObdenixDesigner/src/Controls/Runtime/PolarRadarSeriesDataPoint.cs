/*
 * A chart point that reads X and Y from entries 0 and 1 of the array.
 */
namespace Obdenix.Designer.Controls.Runtime;

internal class PolarRadarSeriesDataPoint : ChartSeriesDataPoint
{
    public object YValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.YValue = values[1];
    }
}
