/*
 * Adds a bubble size, read from values[2], to the XY point, which fills X and Y from slots 0 and
 * 1.
 */
namespace Obdenix.Runtime.Controls
{
    internal class BubbleSeriesDataPoint : XyDataSeriesDataPoint
    {
        public object SizeValue { get; set; }

        public override void SetValues(object[] values)
        {
            base.SetValues(values);

            SizeValue = values[2];
        }
    }
}
