/*
 * Defines an input-free statement block shown as a single label that always emits the Lua call
 * sip.acceptcall() on its own line.
 */
namespace Obdenix.BuildingBlocks
{

    [TypeName("pb_sip_acceptcall", new string[] { })]
    [BlockDescription("TBD")]
    public class SIPAcceptCallBlock : Block
    {
        public SIPAcceptCallBlock(
            Workspace workspace,
            string typeName,
            string id) : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("SnippetsCollection_AcceptCall"));

            SetColour(Constants.BlocksHueFunctions);
            SetPreviousStatement(true);
            SetNextStatement(true);
            // With no value inputs, this only affects layout; the block still chains before and
            // after other statements.
            SetInputsInline(true);
            SetToolTip(Loc("SnippetsCollection_AcceptCallDesc"));
        }

        public override CodeInfo GenerateCode()
        {
            return "sip.acceptcall()\n";
        }
    }
}
