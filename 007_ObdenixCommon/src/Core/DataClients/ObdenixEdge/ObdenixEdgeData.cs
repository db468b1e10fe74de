/*
 * Empty base class that ObdenixEdgeAdcData derives from.
 */
namespace Obdenix.Common.Core.DataClients.ObdenixEdge
{
    public class ObdenixEdgeData
    {
        public ObdenixEdgeData()
        {
        }
    }
}
