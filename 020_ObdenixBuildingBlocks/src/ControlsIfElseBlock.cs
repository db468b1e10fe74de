/*
 * Defines a legacy if-else block whose IF0, DO0 and ELSE inputs carry the names
 * ControlsIfBlock.GenerateCommonCode looks for. It reuses that generator to produce "if cond then
 * ... else ... end".
 */
using System.Runtime.CompilerServices;

namespace Obdenix.BuildingBlocks;


[TypeName("controls_ifelse")]
[BlockDescription(
             obsoleteReason: "Not used anymore - use controls_ifelse_growable"
    )]
public class ControlsIfElseBlock : Block
{

    public ControlsIfElseBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        AppendValueInput("IF0").SetCheck("Boolean").AppendField(Loc("_General_If_1"));
        AppendStatementInput("DO0").AppendField(Loc("_General_Do"));
        // The name must be exactly ELSE, because GenerateCommonCode adds the else part only when
        // an input with that name exists.
        AppendStatementInput("ELSE").AppendField(Loc("_General_Else"));
        SetColour(Constants.BlocksHueLogic);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT"));
    }

	public override CodeInfo GenerateCode()
	{
		return ControlsIfBlock.GenerateCommonCode(this);
	}
    public override bool HasDefaultQuickAddBlock(Connection connection) => true;

    public override string GetDefaultQuickAddTooltip(Connection connection) => Loc("_General_QuickAdd_AddCompareBlock");

    public override object GetDefaultQuickAddBlock(Connection connection) => "logic_compare";
}
