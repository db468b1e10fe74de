namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Custom information regarding the change event of the "pb_opcua_call_method_with_connection" block.
    /// </summary>
    public class PBOpcUACallMethodWithConnectionEventInfo : CustomEventInfo
    {
    }
}
