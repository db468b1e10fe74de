namespace Obdenix.BuildingBlocks;

using System;

/// <summary>
/// Block for retrieving the current state of the cloud connection via obdenix.getcloudstate().
/// </summary>
[TypeName("pb_cloud_connection_get_state")]
[BlockDescription(
    "Get the cloud connection active state of the Obdenix Box. TRUE when active, FALSE otherwise.",
    "Boolean",
    "—"
)]
public class PBCloudConnectionGetStateBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBCloudConnectionGetStateBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBCloudConnectionGetStateBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendDummyInput()
            .AppendField(Loc("PBCloudConnectionGetStateBlock_GetCloudConnectionState"));

        SetColour(Constants.BlocksHueLogic);
        // The Boolean output lets the state feed logic inputs or the set-state block.
        SetOutput(true, "Boolean");
        SetToolTip(Loc("PBCloudConnectionGetStateBlock_ToolTip"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
        => ("obdenix.getcloudstate()", Order.Atomic);
}
