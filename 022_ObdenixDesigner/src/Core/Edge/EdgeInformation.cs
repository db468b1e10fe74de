/*
 * Immutable holder that pairs a host name and an IP address with an edge type, all fixed at
 * construction.
 */
namespace Obdenix.Designer.Core.Edge
{
    internal class EdgeInformation
    {
        public string Hostname { get; }
        public string Ip { get; }
        public ObdenixEdgeType EdgeType { get; }

        public EdgeInformation(string hostname, string ip, ObdenixEdgeType edgeType)
        {
            Hostname = hostname;
            Ip = ip;
            EdgeType = edgeType;
        }
    }
}
