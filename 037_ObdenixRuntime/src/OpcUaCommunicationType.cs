/*
 * Picks OPC UA communication by subscription, by variables or by methods.
 */
namespace Obdenix.Runtime
{
    public enum OpcUaCommunicationType
    {
        Subscription,
        Variables,
        Methods
    }
}
