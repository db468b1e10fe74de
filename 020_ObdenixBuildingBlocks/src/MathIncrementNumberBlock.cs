/*
 * Defines a value block that returns VALUE + DELTA as a Lua addition at additive precedence.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_increment_number")]
    [BlockDescription("Not used anymore")]
    public class MathIncrementNumberBlock : Block
    {
        public MathIncrementNumberBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE").SetCheck("Number").AppendField(Loc("_General_Increment"));
            AppendValueInput("DELTA").SetCheck("Number").AppendField(Loc("_General_By"));
            
            SetColour(Constants.BlocksHueMath);
            SetInputsInline(true);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_IncrementANumberAndReturnTheFinalValue_"));
        }
        public override CodeInfo GenerateCode()
        {
            // Both operands use Order.Additive, the precedence of the + they join. Empty sockets
            // become 0, so a bare block emits 0 + 0.
            var text = Blockx.Lua.ValueToCode(this, "VALUE", Order.Additive) ?? "0";
            var delta = Blockx.Lua.ValueToCode(this, "DELTA", Order.Additive) ?? "0";

            // Reporting Order.Additive lets a multiplying parent wrap the sum, as in (a + 1) * 2.
            return (text + " + " + delta, Order.Additive);
        }
    }
}
