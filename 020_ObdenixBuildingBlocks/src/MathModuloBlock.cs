/*
 * Defines a value block that returns the remainder of DIVIDEND divided by DIVISOR using the Lua %
 * operator, reported at multiplicative precedence. The description example logs 3 modulo 10, which
 * is 3.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_modulo")]
    [BlockDescription(
    "Rest of `DIVIDEND / DIVISOR`.",
    "Number",
    "DIVIDEND:Number; DIVISOR:Number",
    "<block type=\"pb_log_text\"> "+

      "<value name=\"VALUE\"> "+

        "<block type=\"math_modulo\" inputsInline=\"True\"> "+

          "<value name=\"DIVIDEND\"> "+

            "<block type=\"math_number\"> "+

              "<field name=\"NUM\">3</field> "+

            "</block> "+

          "</value> "+

          "<value name=\"DIVISOR\"> "+

            "<block type=\"math_number\"> "+

              "<field name=\"NUM\">10</field> "+

            "</block> "+

          "</value> "+

        "</block> "+

      "</value>"+

    "</block>"
    )]
    public class MathModuloBlock : Block
    {
        public MathModuloBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("DIVIDEND").SetCheck("Number").AppendField(Loc("_General_RemainderOf"));
            // The divisor label is the fixed ÷ symbol, not a localized string.
            AppendValueInput("DIVISOR").SetCheck("Number").AppendField("÷");
            
            SetInputsInline(true);
            SetColour(Constants.BlocksHueMath);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ReturnTheRemainderFromDividingTheTwoNumbers_"));
        }
        public override CodeInfo GenerateCode()
        {
            // Operands are requested with Order.Multiplicative, matching the result, so
            // compound operands are wrapped in parentheses here.
            var divident = Blockx.Lua.ValueToCode(this, "DIVIDEND", Order.Multiplicative) ?? "0";
            var divisor = Blockx.Lua.ValueToCode(this, "DIVISOR", Order.Multiplicative) ?? "0";
            // Lua's % computes a - floor(a/b)*b, so the result takes the sign of the divisor. 3 %
            // 10 gives 3, while -3 % 10 gives 7 rather than -3. Empty sockets become 0.
            return (divident + " % " + divisor, Order.Multiplicative);
        }
    }
}
