namespace Obdenix.BuildingBlocks;

using System;

/// <summary>
/// Block for configuring the cloud connection state on the Box.
/// </summary>
[TypeName("pb_cloud_connection_set_state")]
[BlockDescription(
    "Enable the cloud connection with TRUE, or deactivate it with FALSE.",
    "Statement",
    "CLOUDSTATE:Boolean"
)]
public class PBCloudConnectionSetStateBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBCloudConnectionSetStateBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBCloudConnectionSetStateBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        // Takes a Boolean: TRUE enables the connection, FALSE disables it.
        AppendValueInput("CLOUDSTATE")
            .SetCheck("Boolean")
            .AppendField(Loc("PBCloudConnectionSetStateBlock_EnableDisableCloudConnectionOnTheBox"));

        SetColour(Constants.BlocksHueObdenixRuntime);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("PBCloudConnectionSetStateBlock_ToolTip"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        // An unconnected input falls back to false, so an empty block emits
        // obdenix.setcloudstate(false).
        string isOn = Blockx.Lua.ValueToCode(this, "CLOUDSTATE", Order.Atomic) ?? "false";
        return "obdenix.setcloudstate(" + isOn + ")\n";
    }
}
