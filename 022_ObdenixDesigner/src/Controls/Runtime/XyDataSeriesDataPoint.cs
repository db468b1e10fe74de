namespace Obdenix.Designer.Controls.Runtime;

/// <summary>
/// Funnel, Column, Bar, Single Data Points, ...
/// </summary>
internal class XyDataSeriesDataPoint : ChartSeriesDataPoint
{
    /// <summary>
    /// Needs values[0..1].
    /// </summary>
    public object YValue { get; set; }

    public override void SetValues(object[] values)
    {
        base.SetValues(values);
        this.YValue = values[1];
    }
}
