/*
 * Defines a logical-not block that prefixes its connected Boolean input with the Lua not operator.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("logic_negate")]
    [BlockDescription("Logical NOT on `BOOL`.",
        "Boolean",
        "BOOL:Boolean",
        "<block type=\"logic_negate\"><value name=\"BOOL\"><block type=\"pb_timer_is_enabled\"><field name=\"NAME\">Countdown</field></block></value></block>")]
    public class LogicNegateBlock : Block
    {
        public LogicNegateBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("BOOL")
                .SetCheck("Boolean")
                .AppendField(Loc("_General_Not"));
            SetColour(Constants.BlocksHueLogic);
            SetInputsInline(false);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_ReturnsTrueIfTheInputIsFalse_ReturnsFalseIfTheInputIsTrue_"));
        }

        public override CodeInfo GenerateCode()
        {
            // An empty input defaults to true, giving not true. The operand is requested at unary
            // precedence, and the result is reported at that same level.
            string argument = Blockx.Lua.ValueToCode(this, "BOOL", Order.Unary) ?? "true";
            string code = "not " + argument;
            return (code, Order.Unary);
        }
    }
}
