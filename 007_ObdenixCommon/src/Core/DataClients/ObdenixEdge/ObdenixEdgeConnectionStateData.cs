/*
 * Immutable pair of flags giving a connection state and whether it changed, both set once at
 * construction.
 */
namespace Obdenix.Common.Core.DataClients.ObdenixEdge
{
    public class ObdenixEdgeConnectionStateData
    {
        public bool IsConnected { get; }
        public bool StateChanged { get; }

        public ObdenixEdgeConnectionStateData(bool isConnected, bool stateChanged)
        {
            IsConnected = isConnected;
            StateChanged = stateChanged;
        }
    }
}
