/*
 * Value block that emits runtime.network.hostipaddresswifi, the WiFi address, as a String with no
 * inputs. The ethernet variant differs only in the lan suffix.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_ip_address_wifi")]
    [BlockDescription(Description = "Returns the IP address of the WiFi connection.", Type = "String", Values = "-", Example = "<block type=\"pb_log_text\">" +
        "<value name=\"VALUE\">" +
            "<block type=\"pb_get_runtime_ip_address_wifi\" />" +
        "</value>" +
    "</block>")]
    public class PBGetRuntimeIPAddressWifiBlock : Block
    {
        public PBGetRuntimeIPAddressWifiBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetWiFiIPAddress"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheIPAddressOfTheWiFiConnection_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Only the interface suffix differs from the LAN block; the rest of the field path and
            // the Atomic order are shared.
            return ($"runtime.network.hostipaddresswifi", Order.Atomic);
        }
    }
}
