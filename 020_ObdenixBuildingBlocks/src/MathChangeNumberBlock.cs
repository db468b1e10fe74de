/*
 * Defines a value block that returns the sum of its VALUE and DELTA number inputs as a Lua
 * addition. The result is reported at additive precedence so a parent can parenthesize it.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_change_number")]
    [BlockDescription("Not used anymore")]
    public class MathChangeNumberBlock : Block
    {
        public MathChangeNumberBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE").SetCheck("Number").AppendField(Loc("_General_Change"));
            AppendValueInput("DELTA").SetCheck("Number").AppendField(Loc("_General_By"));
            
            SetColour(Constants.BlocksHueMath);
            SetInputsInline(true);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_AddANumberToNumberAndReturnTheFinalValue_"));
        }
        public override CodeInfo GenerateCode()
        {
            // Both operands are requested at Order.Additive to match the + they sit beside. Any
            // empty socket becomes 0, so a bare block emits 0 + 0.
            var text = Blockx.Lua.ValueToCode(this, "VALUE", Order.Additive) ?? "0";
            var delta = Blockx.Lua.ValueToCode(this, "DELTA", Order.Additive) ?? "0";
            return ($"{text} + {delta}", Order.Additive);
        }
    }

}
