/*
 * Holds one open-high-low-close point. After the base class stores X from values[0], slots 1 to 4
 * give open, high, low and close, in that order.
 */
namespace Obdenix.Runtime.Controls
{
    internal class FinancialSeriesDataPoint : ChartSeriesDataPoint
    {
        public object OpenValue { get; set; }

        public object HighValue { get; set; }

        public object LowValue { get; set; }

        public object CloseValue { get; set; }

        /// <summary>
        /// The array needs at least five items, or indexing throws IndexOutOfRangeException.
        /// </summary>
        public override void SetValues(object[] values)
        {
            base.SetValues(values);

            OpenValue = values[1];
            HighValue = values[2];
            LowValue = values[3];
            CloseValue = values[4];
        }
    }
}
