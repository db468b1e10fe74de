namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_http_call" block.
    /// </summary>
    public class PBHttpCallCustomEventInfo : CustomEventInfo
    {
    }
}
