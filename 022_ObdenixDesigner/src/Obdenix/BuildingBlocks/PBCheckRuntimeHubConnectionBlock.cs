using System;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Boolean output block that asks the runtime whether the hub can be reached.
    /// </summary>
    [TypeName("pb_check_runtime_hub_connection")]
    [BlockDescription(Description = "Results in True, if a connection to the Obdenix Hub can be established.", Type = "Boolean", Values = "-")]
    public class PBCheckRuntimeHubConnectionBlock : Block
    {
        public PBCheckRuntimeHubConnectionBlock(Workspace workspace, string typeName, string id) : 
            base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("PbCheckRuntimeHubConnectionBlock_CheckHubConnection"));

            SetColour(Constants.BlocksHueLogic);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("PbCheckRuntimeHubConnectionBlock_CheckHubConnectionToolTip"));
        }

        public override CodeInfo GenerateCode()
        {
            // Returned with Order.High rather than Atomic, so callers that bind tighter than
            // member access will wrap the call in parentheses.
            return ("obdenixhub.checkconnection()", Order.High);
        }
    }
}
