/*
 * Pipe message type names as string constants; each value equals its field name, so both ends can
 * match messages by exact string.
 */
namespace Obdenix.HUB.Common.PipeCommunication;

public static class MessageType
{
    public const string PingData = "PingData";
    public const string GetLoadedBoxes = "GetLoadedBoxes";
    public const string TriggerFlow = "TriggerFlow";
    public const string FlowStepStateChanged = "FlowStepStateChanged";
    public const string FlowLogUpdated = "FlowLogUpdated";
    public const string PublishListChanges = "PublishListChanges";
}
