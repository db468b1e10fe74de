/*
 * Value block that emits runtime.network.hostipaddresslan, the ethernet address, as a String with
 * no inputs. PBGetRuntimeIPAddressBlock reads hostipaddress instead.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_ip_address_lan")]
    [BlockDescription(Description = "Returns the IP address of the ethernet connection.", Type = "String", Values = "-", Example = "<block type=\"pb_log_text\">" +
    "<value name=\"VALUE\">" +
        "<block type=\"pb_get_runtime_ip_address_lan\" />" +
    "</value>" +
"</block>")]
    public class PBGetRuntimeIPAddressLanBlock : Block
    {
        public PBGetRuntimeIPAddressLanBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetLANIPAddress"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheIPAddressOfTheEthernetConnection_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The interpolated string has no placeholders, so the emitted Lua is exactly this
            // field path, read atomically.
            return ($"runtime.network.hostipaddresslan", Order.Atomic);
        }
    }
}
