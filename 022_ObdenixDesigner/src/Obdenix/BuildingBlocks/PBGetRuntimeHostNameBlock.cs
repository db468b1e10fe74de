/*
 * Value block with no inputs that emits runtime.network.hostname as a String. It is one of several
 * reads from the runtime.network table, alongside the IP and MAC address blocks.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Hostname of the device the runtime runs on. The tooltip key calls it the Obdenix Box name.
    /// </summary>
    [TypeName("pb_get_runtime_hostname")]
    [BlockDescription(Description = "Returns the hostname of the current device.", Type = "String", Values = "-", Example = "<block type=\"pb_show_notification\" inputsInline=\"False\">" +
        "<field name=\"TYPE\">INFO</field>" +
        "<value name=\"MESSAGE\">" +
            "<block type=\"pb_get_runtime_hostname\" />" +
        "</value>" +
        "<field name=\"DURATION\">5</field>" +
        "<field name=\"DURATIONSELECTOR\">SEC</field>" +
    "</block>")]
    public class PBGetRuntimeHostNameBlock : Block
    {
        public PBGetRuntimeHostNameBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_GetHostname_1"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsTheNameOfTheObdenixBox_"));
        }
        public override CodeInfo GenerateCode()
        {
            // This is a field read rather than a call, so it is returned at Order.Atomic and is
            // never wrapped in parentheses by the enclosing expression. The interpolated string
            // has no placeholders, so the Lua is exactly this path.
            return ($"runtime.network.hostname", Order.Atomic);
        }
    }
}
