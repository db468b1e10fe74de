/*
 * Defines a comparison block that joins two value inputs with an operator chosen from a dropdown
 * and produces a Lua relational expression. The dropdown stores keys such as EQ or LTE.
 * GenerateCode maps each key to its Lua operator and fills in 0 for any unconnected side.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("logic_compare")]
    [BlockDescription("Comparison `A OP B` (e.g. `=, ≠, <, ≤, >, ≥`).",
        "Boolean",
        "A:Any; OP:Enum; B:Any",
        "<block type=\"logic_compare\"><value name=\"A\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"Ordernumber~String\" /></value><field name=\"OP\">EQ</field><value name=\"B\"><block type=\"pb_get_listitem_string_column_index\" data=\"False~True\"><field name=\"LIST\">CurrentAssembly</field><field name=\"COLUMN\">OrderNumber</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value></block>")]
    public class LogicCompareBlock : Block
    {
        public LogicCompareBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("A");
            // The display symbols differ from the stored keys, and only the keys reach
            // GenerateCode.
            AppendDummyInput()
                .AppendFieldDropdown(new OptionList
				{
					{ "=", "EQ" },
					{ "≠", "NEQ" },
                    { "\u200F<", "LT" },    // RIGHT-TO-LEFT MARK to ensure correct ordering with Arabic/Hebrew UI
                    { "\u200F≤", "LTE" },
					{ "\u200F>", "GT" },
					{ "\u200F≥", "GTE" }
				}, "OP");
            AppendValueInput("B");
            SetColour(Constants.BlocksHueLogic);
            SetInputsInline(true);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_ReturnsTrueIfTheEquationIsSatisfied_"));
        }

        public override CodeInfo GenerateCode()
        {
            // Maps stored keys to Lua operators; NEQ becomes ~= because that is Lua's inequality
            // operator.
            var operators = new OptionList
            {
                { "EQ", "==" },
                { "NEQ", "~=" },
                { "LT", "<" },
                { "LTE", "<=" },
                { "GT", ">" },
                { "GTE", ">=" }
            };
            string op = operators[(string)GetFieldValue("OP")];

            // Operands are requested at relational precedence, and an empty input becomes 0. For
            // example, LT with only B connected to x yields 0 < x.
            string a = Blockx.Lua.ValueToCode(this, "A", Order.Relational) ?? "0";
            string b = Blockx.Lua.ValueToCode(this, "B", Order.Relational) ?? "0";

            string code = $"{a} {op} {b}";
            return (code, Order.Relational);
        }
    }
}
