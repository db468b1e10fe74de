/*
 * Identifies edge device models with explicit values; Unknown is the default value 0.
 */
namespace Obdenix.Runtime
{
    public enum ObdenixEdgeType
    {
        Unknown = 0,
        Edge1 = 1,
        EdgeAdc = 2
    }
}
