namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_animate_control" block.
    /// </summary>
    public class PBAnimateControlCustomEventInfo : CustomEventInfo
    {
    }
}
