/*
 * Records whether an OPC UA session is closed or has been established.
 */
namespace Obdenix.Runtime
{
    public enum OpcUaSessionState
    {
        SessionClosed,
        SessionEstablished
    }
}
