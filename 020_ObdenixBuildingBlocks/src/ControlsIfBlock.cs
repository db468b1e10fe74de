/*
 * Defines a legacy single-branch if block and the shared Lua generator that both it and
 * ControlsIfElseBlock use. The constructor creates the IF0 condition and DO0 statement inputs.
 * GenerateCommonCode walks the numbered IFn/DOn input pairs and an optional ELSE input to emit one
 * if/elseif/else/end chain.
 */
using System.Runtime.CompilerServices;

namespace Obdenix.BuildingBlocks;

[TypeName("controls_if")]
[BlockDescription(
             obsoleteReason: "Not used anymore - use controls_ifelse_growable"
    )]
public class ControlsIfBlock : Block
{
    public ControlsIfBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        AppendValueInput("IF0").SetCheck("Boolean").AppendField(Loc("_General_If_1"));
        AppendStatementInput("DO0").AppendField(Loc("_General_Do"));
        SetColour(Constants.BlocksHueLogic);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_IfAValueIsTrue_ThenDoSomeStatements_"));
    }

    public override CodeInfo GenerateCode()
    {
        return GenerateCommonCode(this);
    }
    /// <summary>
    /// The quick-add members ignore the connection and always offer a logic_compare block.
    /// </summary>
    public override bool HasDefaultQuickAddBlock(Connection connection) => true;

    public override string GetDefaultQuickAddTooltip(Connection connection) => Loc("_General_QuickAdd_AddCompareBlock");

    public override object GetDefaultQuickAddBlock(Connection connection) => "logic_compare";


    /// <summary>
    /// Generates the common code.
    /// </summary>
    /// <param name="block">The block.</param>
    /// <returns></returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Roslynator", "RCS1124:Inline local variable.", Justification = "Readability")]
    public static CodeInfo GenerateCommonCode(Block block)
    {
        // n counts branch pairs. The do-while writes IF0/DO0 before its first check, so the first
        // branch is always emitted, and the loop stops at the first missing IFn index.
        int n = 0;

        var code = string.Empty;

        do
        {
            // When ValueToCode returns null the condition becomes false, so that branch never runs
            // but the Lua stays well formed.
            string conditionCode = Blockx.Lua.ValueToCode(block, "IF" + n, Order.None) ?? "false";
            var statementsCode = Blockx.Lua.StatementToCode(block, "DO" + n);

            // Only the first branch uses a bare if; later ones get an else prefix, forming elseif.
            // For example, two branches yield "if a then ... elseif b then ... end".
            code +=
              $"{(n > 0 ? "else" : string.Empty)}if {conditionCode} then\n" +
              $"{statementsCode}";

            n++;
        } while (block.GetInput("IF" + n) is not null);

        if (block.GetInput("ELSE") is not null)
        {
            var elseStatementsCode = Blockx.Lua.StatementToCode(block, "ELSE");
            code += "else\n" + elseStatementsCode;
        }

        // A single end closes the whole chain, because elseif and else do not open nested blocks.
        return code + "end\n";
    }
}
