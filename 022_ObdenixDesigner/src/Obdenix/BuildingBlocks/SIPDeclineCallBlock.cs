/*
 * Defines a statement block with no inputs that emits a fixed sip.declinecall() line to decline a
 * call.
 */
namespace Obdenix.BuildingBlocks;

[TypeName("pb_sip_declinecall", typeof(Constants), nameof(Constants.TypeKeyPbSipDeclineCall))]
[BlockDescription("TBD")]
public class SIPDeclineCallBlock : Block
{

    public SIPDeclineCallBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendDummyInput().AppendField(Loc("SnippetsCollection_DeclineCall"));

        SetColour(Constants.BlocksHueFunctions);
        SetPreviousStatement(true);
        SetNextStatement(true);

        SetInputsInline(true);

        SetToolTip(Loc("SnippetsCollection_DeclineCallDesc"));
    }

    public override CodeInfo GenerateCode()
    {
        return "sip.declinecall()\n";
    }
}
