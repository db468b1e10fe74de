/*
 * Types OPC UA values as string, boolean, number or complex.
 */
namespace Obdenix.Runtime
{
    public enum OpcUaDataType
    {
        Undefined,
        String,
        Boolean,
        Number,
        Complex
    }
}
