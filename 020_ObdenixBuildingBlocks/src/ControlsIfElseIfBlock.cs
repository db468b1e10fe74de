/*
 * Defines a fixed if / else-if / else statement block with exactly one else-if branch and no icons
 * to add or remove branches. Its inputs use the same IF0/DO0, IF1/DO1 and ELSE names as the
 * growable if blocks, and code generation goes through the same shared ControlsIfBlock routine.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_ifelseif")]
    [BlockDescription("Not used anymore - use controls_ifelse_growable")]
    public class ControlsIfElseIfBlock : Block
    {
        public ControlsIfElseIfBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("IF0")
                .SetCheck("Boolean")
                .AppendField(Loc("_General_If_1"));
            AppendStatementInput("DO0")
                .AppendField(Loc("_General_Do"));
            // The single else-if pair is hard-coded as number 1, directly after IF0/DO0 and before
            // ELSE.
            AppendValueInput("IF1")
                .SetCheck("Boolean")
                .AppendField(Loc("_General_ElseIf"));
            AppendStatementInput("DO1")
                .AppendField(Loc("_General_Do"));
            AppendStatementInput("ELSE")
                .AppendField(Loc("_General_Else"));
            SetColour(Constants.BlocksHueLogic);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_IfAValueIsTrue_ThenDoTheFirstBlockOfStatements_Otherwise_DoT_1"));
        }

        public override CodeInfo GenerateCode()
        {
            return ControlsIfBlock.GenerateCommonCode(this);
        }

        /// <summary>
        /// Quick add proposes a logic_compare block with the same tooltip, whichever connection is
        /// passed.
        /// </summary>
        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            return Loc("_General_QuickAdd_AddCompareBlock");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            return "logic_compare";
        }
    }
}
