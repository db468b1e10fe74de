namespace Obdenix.BuildingBlocks;


/// <summary>
/// Block for generating a new cloud connection ID via obdenix.recreatecloudid().
/// </summary>
[TypeName("pb_cloud_connection_recreate_id")]
[BlockDescription(
    "Generate a new cloud connection ID on the Obdenix Box. This ID must then be transferred to Obdenix Hub Online manually.",
    "Statement",
    "—"
)]
public class PBCloudConnectionRecreateIdBlock : Block
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PBCloudConnectionRecreateIdBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBCloudConnectionRecreateIdBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendDummyInput()
            .AppendField(Loc("PBCloudConnectionRecreateIdBlock_RecreateTheCloudIdOfTheObdenixBox"));

        // A statement with no inputs. Per the description, the new ID must then be moved to the
        // hub manually.
        SetColour(Constants.BlocksHueObdenixRuntime);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("PBCloudConnectionRecreateIdBlock_ToolTip"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
        => 
           "obdenix.recreatecloudid()\n"
        ;
}
