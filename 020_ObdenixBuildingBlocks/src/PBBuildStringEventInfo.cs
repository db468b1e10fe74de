namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_text_build" block.
    /// </summary>
    public class PBBuildStringEventInfo : CustomEventInfo
    {
    }
}
