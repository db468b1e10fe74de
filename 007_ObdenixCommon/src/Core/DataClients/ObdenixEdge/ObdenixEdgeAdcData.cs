/*
 * Carries one ADC reading as edge data, with an optional timestamp and per-port readings.
 */
namespace Obdenix.Common.Core.DataClients.ObdenixEdge
{
    public class ObdenixEdgeAdcData : ObdenixEdgeData
    {
        public int? Timestamp { get; }
        public ObdenixEdgePortData[] PortData { get; }

        public ObdenixEdgeAdcData(int? timestamp = null)
        {
            // The array always has four slots, all null until a caller fills them, and the array
            // itself can't be replaced.
            PortData = new ObdenixEdgePortData[4];
            Timestamp = timestamp;
        }
    }
}
