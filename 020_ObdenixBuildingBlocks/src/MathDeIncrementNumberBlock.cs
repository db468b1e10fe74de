/*
 * Defines a value block that adds DELTA to VALUE or subtracts it, as chosen by the CHANGETYPE
 * dropdown. It returns the Lua expression at additive precedence.
 */
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_deincrement_number")]
    [BlockDescription("Not used anymore")]
    public class MathDeIncrementNumberBlock : Block
    {
        public MathDeIncrementNumberBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("VALUE")
                .SetCheck("Number")
                .AppendFieldDropdown(new OptionList
                {
                    { Loc("_General_Increment"), "INCREMENT" },
                    { Loc("_General_Decrement"), "DECREMENT" }
                }, "CHANGETYPE");
            AppendValueInput("DELTA").SetCheck("Number").AppendField(Loc("_General_By"));
            
            SetColour(Constants.BlocksHueMath);
            SetInputsInline(true);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_IncrementOrDecrementANumberAndReturnTheFinalValue_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Any CHANGETYPE other than INCREMENT, null included, selects subtraction.
            var isInc = ((string)GetFieldValue("CHANGETYPE")) == "INCREMENT";
            var text = Blockx.Lua.ValueToCode(this, "VALUE", Order.Additive) ?? "0";
            var delta = Blockx.Lua.ValueToCode(this, "DELTA", Order.Additive) ?? "0";
            // Both operators share additive precedence, so one order serves both. VALUE 5, DELTA 2
            // and DECREMENT give 5 - 2, and empty sockets become 0.
            return ($"{text} {(isInc ? "+" : "-")} {delta}", Order.Additive);
        }
    }
}
