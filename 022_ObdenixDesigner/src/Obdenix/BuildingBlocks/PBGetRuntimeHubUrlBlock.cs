/*
 * Value block that emits obdenixhub.geturl() so a program can read the hub URL as a String.
 * PBSetRuntimeHubUrlBlock writes the same setting through obdenixhub.seturl.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_hub_url")]
    [BlockDescription(Description = "Get the URL of the Obdenix Hub connected to the current application.", Type = "String", Values = "-", Example = "<block type=\"pb_show_notification\" inputsInline=\"False\">" +
        "<field name=\"TYPE\">INFO</field>" +
        "<value name=\"MESSAGE\">" +
            "<block type=\"pb_get_runtime_hub_url\" />" +
        "</value>" +
        "<field name=\"DURATION\">5</field>" +
        "<field name=\"DURATIONSELECTOR\">SEC</field>" +
    "</block>")]
    public class PBGetRuntimeHubUrlBlock : Block
    {
        public PBGetRuntimeHubUrlBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendDummyInput()
                .AppendField(Loc("PBGetRuntimeHubUrlBlock_GetHubUrl"));

            // The block takes the text hue constant, not BlocksHueObdenixRuntime, so its colour
            // differs from that of the matching setter block.
            SetColour(Constants.BlocksHueText);
            SetOutput(true, "String");
            SetToolTip(Loc("PBGetRuntimeHubUrlBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // A call, not a field, so it returns Order.High; the matching setter is
            // PBSetRuntimeHubUrlBlock.
            return ("obdenixhub.geturl()", Order.High);
        }
    }
}
