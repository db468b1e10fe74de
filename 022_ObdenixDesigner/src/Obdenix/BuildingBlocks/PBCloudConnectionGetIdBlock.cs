namespace Obdenix.BuildingBlocks;

using System;
using Obdenix.Designer.DataModels;

/// <summary>
/// Block for retrieving the CloudID via obdenix.getcloudid().
/// </summary>
[TypeName("pb_cloud_connection_get_id")]
[BlockDescription(
    "Get the ID of the Obdenix Box cloud connection.",
    "String",
    "—"
)]
public class PBCloudConnectionGetIdBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBCloudConnectionGetIdBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBCloudConnectionGetIdBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendDummyInput()
            .AppendField(Loc("PBCloudConnectionGetIdBlock_GetCloudConnectionId"));

        SetColour(Constants.BlocksHueText);
        // The String output lets the ID feed text inputs such as the log block.
        SetOutput(true, "String");
        SetToolTip(Loc("PBCloudConnectionGetIdBlock_ToolTip"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
        => ("obdenix.getcloudid()", Order.Atomic);
}
