/*
 * Classifies edge connections; Tcp is the only named kind besides Unknown.
 */
namespace Obdenix.Runtime
{
    public enum ObdenixEdgeConnectionTypes
    {
        Unknown,
        Tcp
    }
}
