/*
 * Value block that emits runtime.network.hostipaddress, the address the description calls active.
 * The sibling blocks instead read the interface-specific hostipaddresslan and hostipaddresswifi.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_ip_address")]
    [BlockDescription(Description = "Returns the active IP address of the Obdenix Box.", Type = "String", Values = "-", Example = "<block type=\"pb_log_text\">" +
        "<value name=\"VALUE\">" +
            "<block type=\"pb_get_runtime_ip_address\" />" +
        "</value>" +
    "</block>")]
    public class PBGetRuntimeIPAddressBlock : Block
    {
        public PBGetRuntimeIPAddressBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetActiveIPAddress_1"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheActiveIPAddressOfTheObdenixBox_"));
        }
        public override CodeInfo GenerateCode()
        {
            // This is a field read at Order.Atomic, so it can sit inside a concatenation or
            // comparison with no extra parentheses.
            return ($"runtime.network.hostipaddress", Order.Atomic);
        }
    }
}
