/*
 * Value block with no inputs that emits runtime.network.hostmacaddresslan, the ethernet MAC
 * address, as a String. Its WiFi counterpart, PbGetRuntimeMacAddressWiFiBlock, differs only in the
 * wifi suffix.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_mac_address_lan")]
    [BlockDescription(Description = "Returns the MAC address of the ethernet connection.", Type = "String", Values = "-", Example = "<block type=\"pb_log_text\">" +
    "<value name=\"VALUE\">" +
        "<block type=\"pb_get_runtime_mac_address_lan\" />" +
    "</value>" +
"</block>")]
    public class PbGetRuntimeMacAddressLanBlock : Block
    {
        public PbGetRuntimeMacAddressLanBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetMACAddressEthernet"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheMacAddressOfTheEthernetDevice_"));
        }

        public override CodeInfo GenerateCode()
        {
            // This is an atomic field read with no placeholders, so every instance of the block
            // produces identical text.
            return ($"runtime.network.hostmacaddresslan", Order.Atomic);
        }
    }
}
