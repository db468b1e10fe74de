/*
 * Defines an AND/OR block that joins two value inputs into a Lua and/or expression. GenerateCode
 * picks the operator and its precedence from the dropdown. It then fills in any missing operand,
 * so the output is always a complete binary expression. Quick add on its connections proposes a
 * logic_compare block.
 */
namespace Obdenix.BuildingBlocks
{
    [TypeName("logic_operation")]
    [BlockDescription("Logical 'A OP B' (e.g. AND/OR/XOR).",
        "Boolean",
        "A:Any; OP:Enum; B:Any",
        "<block type=\"logic_operation\"><value name=\"A\"><block type=\"logic_compare\"><value name=\"A\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"buttonKey~String\" /></value><field name=\"OP\">EQ</field><value name=\"B\"><block type=\"text_2\"><field name=\"TEXT\">1</field></block></value></block></value><field name=\"OP\">AND</field><value name=\"B\"><block type=\"logic_compare\"><value name=\"A\"><block type=\"pb_get_dataflow_parameter_item_column\" data=\"MessageYellow~String\" /></value><field name=\"OP\">NEQ</field><value name=\"B\"><block type=\"text_2\"><field name=\"TEXT\" /></block></value></block></value></block>")]
    public class LogicOperationBlock : Block
    {
        public LogicOperationBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
        {
            AppendValueInput("A");
            AppendDummyInput()
                .AppendFieldDropdown(new OptionList
				{
					{ Loc("LogicOperationBlock_And"), "AND" },
					{ Loc("LogicOperationBlock_Or"), "OR" }
				}, "OP");
            AppendValueInput("B");
            SetColour(Constants.BlocksHueLogic);
            SetInputsInline(true);
            SetOutput(true, "Boolean");
            SetToolTip(Loc("_General_ReturnsTrueIfTheEquationIsSatisfied_"));
        }

        public override bool HasDefaultQuickAddBlock(Connection connection)
        {
            return true;
        }

        public override string GetDefaultQuickAddTooltip(Connection connection)
        {
            return Loc("_General_QuickAdd_AddCompareBlock");
        }

        public override object GetDefaultQuickAddBlock(Connection connection)
        {
            return "logic_compare";
        }

        public override CodeInfo GenerateCode()
        {
            // Any dropdown value other than AND produces or. The precedence passed to both
            // operands, and returned with the code, follows the chosen operator.
            string op      = (string)GetFieldValue("OP") == "AND" ? "and" : "or";
            Order  outer   = op == "and" ? Order.And : Order.Or;
            string argLeft  = Blockx.Lua.ValueToCode(this, "A", outer);
            string argRight = Blockx.Lua.ValueToCode(this, "B", outer);

            // With both inputs empty the result is a constant false expression: false and false,
            // or false or false.
            if (argLeft == null && argRight == null)
            {
                argLeft  = "false";
                argRight = "false";
            }
            else
            {
                // Don't default to false, because that might prevent regeneration of meaningful code.
                string identity = op == "and" ? "true" : "false";
                // Each missing side gets the operator's identity value, so with A = x and B empty
                // the code is x and true for AND, or x or false for OR. Both are true exactly when
                // x is.
                if (argLeft == null)
                {
                    argLeft = identity;
                }
                if (argRight == null)
                {
                    argRight = identity;
                }
            }

            string code = $"{argLeft} {op} {argRight}";
            return (code, outer);
        }
    }
}
