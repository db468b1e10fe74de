/*
 * Defines a value block that clamps its VALUE input between LOW and HIGH using nested Lua math.max
 * and math.min calls.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_constrain")]
    [BlockDescription(
    "Restricts `VALUE` to `[LOW, HIGH]`.",
    "Number",
    "VALUE:Number; LOW:Number; HIGH:Number",
    "<block type=\"math_constrain\"><value name=\"VALUE\"><block type=\"math_number\"><field name=\"NUM\">1.7</field></block></value><value name=\"LOW\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value><value name=\"HIGH\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block>"
    )]
    public class MathConstrainBlock : Block
    {
        public MathConstrainBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE").SetCheck("Number").AppendField(Loc("_General_Contrain"));
            AppendValueInput("LOW").SetCheck("Number").AppendField(Loc("_General_Low"));
            AppendValueInput("HIGH").SetCheck("Number").AppendField(Loc("_General_High"));
            
            SetInputsInline(true);
            SetColour(Constants.BlocksHueMath);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ConstrainANumberToBeBetweenTheSpecifiedLimits_inclusive_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Each operand is a standalone call argument, so Order.None is enough; empty sockets
            // become 0.
            var text = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "0";
            var low = Blockx.Lua.ValueToCode(this, "LOW", Order.None) ?? "0";
            var high = Blockx.Lua.ValueToCode(this, "HIGH", Order.None) ?? "0";
            // The inner math.max raises the value to LOW, then math.min caps it at HIGH: 1.7 with
            // 0 and 1 gives 1.7, then 1. If LOW exceeds HIGH, HIGH wins, so 5 with 10 and 3 gives
            // 3. The result is a function call, so it is reported at Order.High.
            return ($"math.min(math.max({text}, {low}), {high})", Order.High);
        }
    }
}
