/*
 * Defines a conditional loop block whose MODE dropdown picks WHILE or UNTIL. Both modes generate a
 * Lua while loop; UNTIL is expressed by negating the condition, not by a repeat-until construct.
 * The condition comes from the Boolean BOOL input and the body from the DO statement input.
 */
using Obdenix.Common;
using System;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_whileUntil")]
    [BlockDescription(
    "Loop that checks for `BOOL` depending on `MODE` (While/Until).",
    "Statement",
    "BOOL:Boolean; MODE:Enum",
    "<block type=\"controls_whileUntil\" id=\"ac0a962e9ee440a98e1000d0d6c1b4f7\" x=\"60\" y=\"40\"><field name=\"MODE\">WHILE</field><value name=\"BOOL\"><block type=\"logic_boolean\" id=\"3d6c1626e956422d96d998e84a5b98d1\" inputsInline=\"False\"><field name=\"BOOL\">TRUE</field></block></value><statement name=\"DO\"><block type=\"controls_break\" id=\"805a813feb7947d4940c645c98fd7cc0\" /></statement></block>"
    )]
    public class ControlsWhileUntilBlock : Block
    {
        public ControlsWhileUntilBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("BOOL").SetCheck("Boolean").AppendField(Loc("_General_Repeat_1")).AppendFieldDropdown(new OptionList
            {
                {
                    Loc("ControlsWhileUntilBlock_While"),
                    "WHILE"
                },
                {
                    Loc("ControlsWhileUntilBlock_Until"),
                    "UNTIL"
                }
            }, "MODE");
            AppendStatementInput("DO").AppendField(Loc("_General_Do"));
            
            SetColour(Constants.BlocksHueLoops);
            SetPreviousStatement(true);
            
            SetNextStatement(true);
        }

        public override CodeInfo GenerateCode()
        {
            bool isUntil = (string)GetFieldValue("MODE") == "UNTIL";
            // In UNTIL mode the condition will sit under not, so it is requested at Order.Unary. A
            // condition such as a and b then comes back parenthesized and yields not (a and b),
            // not (not a) and b.
            Order order = isUntil ? Order.Unary : Order.None;
            // An empty socket becomes false. A WHILE loop without a condition then never runs,
            // while an UNTIL loop becomes while not false and only stops if its body breaks out.
            string condition = Blockx.Lua.ValueToCode(this, "BOOL", order) ?? "false";

            string body = Blockx.Lua.StatementToCode(this, "DO");
            body = Blockx.Lua.AddContinueLabel(body);
            if (isUntil)
            {
                condition = "not " + condition;
            }

            // The loop tests the condition before every pass, so in UNTIL mode too the body may
            // run zero times.
            return "while " + condition + " do\n" + body + "end\n";
        }
    }
}
