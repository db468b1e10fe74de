/*
 * Defines a statement block that repeats its DO body a fixed number of times, taken from the
 * numeric TIMES field. It generates a Lua for loop with its own counter variable.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("controls_repeat")]
    [BlockDescription(
    "Repeat statements `TIMES` times.",
    "Statement",
    "TIMES:Number",
    "<block type=\"controls_repeat\" id=\"ce38395a18464607b45644b59ae10bab\" x=\"10\" y=\"10\"><field name=\"TIMES\">10</field></block>"
    )]
    public class ControlsRepeatBlock : Block
    {
        public ControlsRepeatBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("_General_Repeat_1")).AppendFieldNumber(10, 0, null, 1, "TIMES").AppendField(Loc("_General_Times"));
            AppendStatementInput("DO").AppendField(Loc("_General_Do"));
            
            SetColour(Constants.BlocksHueLoops);
            SetPreviousStatement(true);
            
            SetNextStatement(true);
            SetToolTip(Loc("_General_DoSomeStatementsSeveralTimes_"));
        }

        public override CodeInfo GenerateCode()
        {
            double repeatCount = (double)GetFieldValue("TIMES");
            // GetDistinctName supplies a counter name distinct from names already taken, so the
            // counter does not reuse a user variable's name.
            string countVariable = Blockx.Lua.Names.GetDistinctName("count", NameType.Variable);
            string text = Blockx.Lua.StatementToCode(this, "DO");
            text = Blockx.Lua.AddContinueLabel(text);
            // With TIMES 10 this emits for count = 1, 10, which makes ten passes. TIMES 0 gives
            // for count = 1, 0, which never runs the body.
            return $"local {countVariable}\nfor {countVariable} = 1, {repeatCount} do\n{text}end\n";
        }
    }
}
