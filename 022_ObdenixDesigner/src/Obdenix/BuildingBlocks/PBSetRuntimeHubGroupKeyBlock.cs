/*
 * Statement block that emits obdenixhub.setgroupkey with the code of whatever String block is
 * plugged into GROUPKEY. SetOutput(false), together with the previous and next connections, makes
 * it a chained statement rather than a value.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_set_runtime_hub_group_key")]
    [BlockDescription(Description = "Set the group key of the Obdenix Hub connected to the application.", Type = "Statement", Parameter = "GROUPKEY:dynamic")]
    public class PBSetRuntimeHubGroupKeyBlock : Block
    {
        public PBSetRuntimeHubGroupKeyBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendValueInput("GROUPKEY")
                .AppendField(Loc("PBSetRuntimeHubGroupKeyBlock_SetGroupKey"))
                .SetCheck("String");

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("PBSetRuntimeHubGroupKeyBlock_ToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // With nothing plugged in, the call receives the Lua literal ''. The input's code is
            // requested at Order.High.
            var groupKey = Lua.ValueToCode(this, "GROUPKEY",Order.High) ?? "''";
            return $"obdenixhub.setgroupkey({groupKey})\n";
        }
    }
}
