/*
 * Defines a statement block that emits sip.call with the target taken from its TARGET string
 * socket.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_sip_call", typeof(Constants), nameof(Constants.TypeKeyPbSipCall))]
[BlockDescription("Starts a phone call", "Statement", "TARGET:dynamic")]
public class SIPCallBlock : Block
{

    public SIPCallBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        this.AppendValueInput("TARGET")
            .SetCheck("String")
            .AppendField(Loc("SnippetsCollection_Call"));

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetInputsInline(true);

        SetToolTip(Loc("SnippetsCollection_CallDesc"));
    }

    public override CodeInfo GenerateCode()
    {
        var target = Blockx.Lua.ValueToCode(this, "TARGET", Order.None) ?? "''";
        return "sip.call(" + target + ")\n";
    }

    protected override bool ValidateCore()
    {
        // The block counts as valid only when TARGET yields non-blank code, so an empty socket
        // marks it invalid even though GenerateCode would still emit sip.call('').
        var isValid = Blockx.Lua.ValueToCode(this, "TARGET", Order.None).IsNotNullOrWhiteSpace();
        return isValid;
    }
    
}
