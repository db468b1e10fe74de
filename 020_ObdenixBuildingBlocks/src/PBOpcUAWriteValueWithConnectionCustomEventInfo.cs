namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_opcua_writevalue_con" block.
    /// </summary>
    public class PBOpcUAWriteValueWithConnectionCustomEventInfo : CustomEventInfo
    {
    }
}
