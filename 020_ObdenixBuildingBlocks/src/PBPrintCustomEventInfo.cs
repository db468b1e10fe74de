namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_print" block.
    /// </summary>
    public class PBPrintCustomEventInfo : CustomEventInfo
    {
    }
}
