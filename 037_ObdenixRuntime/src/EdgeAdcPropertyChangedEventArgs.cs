using Obdenix.Common.Core.DataClients.ObdenixEdge;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Contains obdenix edge adc data for a changed collection property.
    /// </summary>
    public class EdgeAdcPropertyChangedEventArgs : DataElementPropertyChangedEventArgs
    {
        /// <summary>
        /// Edge name as given by the caller; not checked for null or empty.
        /// </summary>
        public string EdgeName { get; }

        /// <summary>
        /// Null = unchanged, not null = new connection state.
        /// </summary>
        public ObdenixEdgeConnectionStateData? Connection { get; }

        /// <summary>
        /// Null = unchanged, not null = new ports.
        /// </summary>
        public ObdenixEdgePortData[]? EdgePorts { get; }
        /// <summary>
        /// Create a condition with all analog port data (such as collecting them from edge adc) 
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="edgeName">The implicit edge name according to the Obdenix Edge ADC</param>
        public EdgeAdcPropertyChangedEventArgs(string propertyName, string edgeName) : base(propertyName, true, true)
        {
            EdgeName = edgeName;
            // Null connection tells consumers the connection state did not change with this
            // notice.
            Connection = null;
            // The array holds four null slots; whoever raises the event fills them, and script
            // code reads indices 0 to 3 as Port1 to Port4.
            EdgePorts = new ObdenixEdgePortData[4];
        }
        /// <summary>
        /// Create a condition with only connection data (such as idle)
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="edgeName">The implicit edge name according to the Obdenix Edge ADC</param>
        /// <param name="isConnected">Flag determining if the edge is connected</param>
        public EdgeAdcPropertyChangedEventArgs(string propertyName, string edgeName, bool isConnected) 
            : base(propertyName, true, true)
        {
            EdgeName = edgeName;
            // Null ports tell consumers no port data came with this notice; scripts then see the
            // default port.
            EdgePorts = null;
            Connection = new ObdenixEdgeConnectionStateData(isConnected, true);
        }
    }
}
