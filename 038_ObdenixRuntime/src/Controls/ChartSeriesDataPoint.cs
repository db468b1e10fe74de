/*
 * Base chart point: SetValues stores values[0] as X, and each subclass calls it before reading
 * later slots.
 */
namespace Obdenix.Runtime.Controls
{
    internal abstract class ChartSeriesDataPoint
    {
        public object XValue { get; set; }

        public virtual void SetValues(object[] values)
        {
            XValue = values[0];
        }
    }
}
