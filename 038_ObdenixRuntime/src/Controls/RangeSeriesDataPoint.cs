/*
 * Holds one range point: after the base class stores X from values[0], high comes from values[1]
 * and low from values[2]; a shorter array throws.
 */
namespace Obdenix.Runtime.Controls
{
    internal class RangeSeriesDataPoint : ChartSeriesDataPoint
    {
        public object HighValue { get; set; }

        public object LowValue { get; set; }

        public override void SetValues(object[] values)
        {
            base.SetValues(values);

            HighValue = values[1];
            LowValue = values[2];
        }
    }
}
