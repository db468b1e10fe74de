/*
 * Holds a constant application name for the OPC UA client.
 */
namespace Obdenix.Runtime
{
    public static class OpcUAConstants
    {
        public const string ApplicationName = "Obdenix Runtime OPCUA Client";
    }
}
