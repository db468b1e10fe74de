/*
 * Defines a value block that subtracts DELTA from VALUE and returns the Lua expression VALUE -
 * DELTA at additive precedence.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_decrement_number")]
    [BlockDescription(
    "`VALUE - DELTA`.",
    "Number",
    "VALUE:Number; DELTA:Number",
    "<block type=\"math_decrement_number\"><value name=\"VALUE\"><block type=\"pb_list_count\" data=\"True~False\"><field name=\"LIST\">DF_Filtered_KpiValues_Import</field></block></value><value name=\"DELTA\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block>"
    )]
    public class MathDecrementNumberBlock : Block
    {
        public MathDecrementNumberBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE").SetCheck("Number").AppendField(Loc("_General_Decrement"));
            AppendValueInput("DELTA").SetCheck("Number").AppendField(Loc("_General_By"));
            
            SetColour(Constants.BlocksHueMath);
            SetInputsInline(true);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_IncrementANumberAndReturnTheFinalValue_"));
        }
        public override CodeInfo GenerateCode()
        {
            // Operands are requested at Order.Additive to match the - they surround; an empty
            // socket becomes 0.
            var text = Blockx.Lua.ValueToCode(this, "VALUE", Order.Additive) ?? "0";
            var delta = Blockx.Lua.ValueToCode(this, "DELTA", Order.Additive) ?? "0";
            // The description example feeds a list count as VALUE and 1 as DELTA. A count of 4
            // yields 4 - 1, the last zero-based index 3, which the for block example uses as its
            // TO bound.
            return ($"{text} - {delta}", Order.Additive);
        }
    }
}
