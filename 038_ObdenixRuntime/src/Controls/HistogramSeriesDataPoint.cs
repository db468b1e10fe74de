/*
 * Holds one histogram point: the base class stores X from values[0], then Y is read from
 * values[1].
 */
namespace Obdenix.Runtime.Controls
{
    internal class HistogramSeriesDataPoint : ChartSeriesDataPoint
    {
        public object YValue { get; set; }

        public override void SetValues(object[] values)
        {
            base.SetValues(values);

            YValue = values[1];
        }
    }
}
