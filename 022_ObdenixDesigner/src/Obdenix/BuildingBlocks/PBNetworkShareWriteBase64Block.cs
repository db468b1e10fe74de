namespace Obdenix.BuildingBlocks;

using System;

/// <summary>
/// Block for writing base64 content to a network-share file.
/// </summary>
[TypeName("pb_networkshare_writebase64")]
[BlockDescription(
    "Writes a base64-encoded byte array to a network-share file.",
    "Statement", 
    "RESOURCE:Enum, FILENAME:String, BASE64:String",
    "<block type=\"pb_networkshare_writebase64\"></block>"
    )]
class PBNetworkShareWriteBase64Block : Block
{
    /// <summary>
    /// Gets the resource names.
    /// </summary>
    protected string[] Resources { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PBNetworkShareWriteBase64Block"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    public PBNetworkShareWriteBase64Block(
        Workspace workspace,
        string typeName,
        string id)
        : base(workspace, typeName, id)
    {
        // Network share names fill the dropdown. With none, the block is invalid but still built.
        this.Resources = DataHelper.GetNetworkShareResourceNames();
        if (this.Resources == null || this.Resources.Length <= 0)
            this.SetIsValid(false);

        this.AppendDummyInput()
            .AppendField(Loc("PBNetworkShareWriteBase64Block_WriteBase64ToNetworkShare"))
            .AppendFieldDropdown(this.Resources, "RESOURCE");

        this.AppendValueInput("FILENAME")
            .SetCheck("String")
            .AppendField(Loc("_General_FileName"));

        this.AppendValueInput("BASE64")
            .SetCheck("String")
            .AppendField(Loc("_General_Base64"));

        this.SetColour(Constants.BlocksHueFunctions);
        this.SetPreviousStatement(true);
        this.SetNextStatement(true);
        this.SetToolTip(Loc("PBNetworkShareWriteBase64Block_WritesABase64StringAsBytesToTheNetworkShareFile_"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        string resource = (string)this.GetFieldValue("RESOURCE");
        string valueFileName = Blockx.Lua.ValueToCode(this, "FILENAME", Order.Atomic) ?? "''";
        string valueBase64 = Blockx.Lua.ValueToCode(this, "BASE64", Order.Atomic) ?? "''";
        // The name is mapped to an ID at generation time. If the share is gone, the lookup yields
        // null and a Lua comment line is emitted instead.
        string resourceId = DataHelper.GetNetworkShareResourceIdByName(resource);
        if (resourceId == null)
            return "-- !!! The block lacks the resource !!!\n";
        // The resource ID is quoted; the file name and base64 are Lua expressions, e.g.
        // file.writebase64('<id>', 'a.png', <b64>).
        return $"file.writebase64('{resourceId}', {valueFileName}, {valueBase64})\n";
    }
}
