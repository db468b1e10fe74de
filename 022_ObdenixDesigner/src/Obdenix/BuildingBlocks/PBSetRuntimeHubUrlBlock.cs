/*
 * Statement block that emits obdenixhub.seturl with the code of the String block plugged into
 * HUBURL. It is the write side of the URL that PBGetRuntimeHubUrlBlock reads.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_set_runtime_hub_url")]
    [BlockDescription(Description = "Set the URL of the Obdenix Hub connected to the application.", Type = "Statement", Parameter = "HUBURL:dynamic")]
    public class PBSetRuntimeHubUrlBlock : Block
    {
        public PBSetRuntimeHubUrlBlock(Workspace workspace, string typeName, string id) 
            : base(workspace, typeName, id)
        {
            AppendValueInput("HUBURL")
                .AppendField(Loc("PBSetRuntimeHubUrlBlock_SetHubUrl"))
                .SetCheck("String");

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("PBSetRuntimeHubUrlBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Unlike the group key block, an empty HUBURL input falls back to the Lua value false
            // rather than to an empty string.
            var hubUrl = Lua.ValueToCode(this, "HUBURL", Order.High) ?? "false";
            return $"obdenixhub.seturl({hubUrl})\n";
        }
    }
}
