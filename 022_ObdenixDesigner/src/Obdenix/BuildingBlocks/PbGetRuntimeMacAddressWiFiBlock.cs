/*
 * Value block with no inputs that emits runtime.network.hostmacaddresswifi, the WiFi MAC address,
 * as a String. It mirrors PbGetRuntimeMacAddressLanBlock apart from the wifi suffix and its Loc
 * keys.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_mac_address_wifi")]
    [BlockDescription(Description = "Returns the MAC address of the WiFi connection.", Type = "String", Example = "<block type=\"pb_log_text\">" +
    "<value name=\"VALUE\">" +
        "<block type=\"pb_get_runtime_mac_address_wifi\" />" +
    "</value>" +
"</block>")]
    public class PbGetRuntimeMacAddressWiFiBlock : Block
    {
        public PbGetRuntimeMacAddressWiFiBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetMACAddressWiFi"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheMacAddressOfTheWiFiDevice_"));
        }

        public override CodeInfo GenerateCode()
        {
            // This is an atomic field read, so it can be concatenated or compared without
            // parentheses.
            return ($"runtime.network.hostmacaddresswifi", Order.Atomic);
        }
    }
}
