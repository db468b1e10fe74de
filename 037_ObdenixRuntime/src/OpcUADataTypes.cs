/*
 * Distinguishes OPC UA events from OPC UA data values.
 */
namespace Obdenix.Runtime
{
    public enum OpcUADataTypes
    {
        Event,
        DataValue
    }
}
