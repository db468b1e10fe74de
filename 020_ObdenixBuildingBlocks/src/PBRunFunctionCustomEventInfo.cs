namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the function-call blocks.
    /// </summary>
    public class PBRunFunctionCustomEventInfo : CustomEventInfo
    {
    }
}
