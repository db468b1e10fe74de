/*
 * Defines a value block that combines two number inputs with one of five operators picked from a
 * dropdown and returns a Lua infix expression. GenerateCode maps the dropdown value to a Lua
 * operator and its precedence. It uses that precedence both to request the operands and to report
 * its own result, so parentheses appear only where the surrounding expression needs them.
 */
using System.Collections.Generic;
using Obdenix.Common;
using Obdenix.Controls;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_arithmetic")]
    [BlockDescription("Executes `A OP B` (Add, Sub, Mul, Div, ...).", "Number", "A:Number; OP:Enum; B:Number", "<block type=\"math_arithmetic\"><value name=\"A\"><block type=\"pb_get_listitem_number_column_index\" data=\"False~True\"><field name=\"LIST\">Orders</field><field name=\"COLUMN\">InProgress</field><value name=\"INDEX\"><block type=\"pb_list_indexof\"><field name=\"LIST\">Orders</field><field name=\"COLUMN\">Ordernumber</field><value name=\"VALUE\"><block type=\"pb_get_listitem_string_column_index\" data=\"False~True\"><field name=\"LIST\">CurrentAssembly</field><field name=\"COLUMN\">OrderNumber</field><value name=\"INDEX\"><block type=\"math_number\"><field name=\"NUM\">0</field></block></value></block></value></block></value></block></value><field name=\"OP\">ADD</field><value name=\"B\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block>")]
    public class MathArithmeticBlock : Block
    {
        public MathArithmeticBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id) 
        {
            AppendValueInput("A").SetCheck("Number");
            // The dropdown labels are fixed symbols, not localized strings. The stored values, ADD
            // through POWER, are the keys GenerateCode looks up.
            AppendDummyInput().AppendFieldDropdown(new OptionList
            {
                {
                    "+",
                    "ADD"
                },
                {
                    "-",
                    "MINUS"
                },
                {
                    "*",
                    "MULTIPLY"
                },
                {
                    "÷",
                    "DIVIDE"
                },
                {
                    "^",
                    "POWER"
                }
            }, "OP");
            AppendValueInput("B").SetCheck("Number");
            
            SetInputsInline(true);
            SetColour(Constants.BlocksHueMath);
            
            SetOutput(true, "Number");
            SetToolTip(Loc("_General_ReturnsTheValueOfTheArimetricFunctionOfTheTwoNumbers_"));
        }

        public override CodeInfo GenerateCode()
        {
            // The table is rebuilt on each call and indexed directly. An OP value outside the five
            // keys throws KeyNotFoundException, and a null value throws ArgumentNullException.
            var operations = new Dictionary<string, (string operation, Order order)>
            {
                { "ADD", ("+", Order.Additive) },
                { "MINUS", ("-", Order.Additive) },
                { "MULTIPLY", ("*", Order.Multiplicative) },
                { "DIVIDE", ("/", Order.Multiplicative) },
                { "POWER", ("^", Order.Exponentiation) }
            }[(string)GetFieldValue("OP")];
            string operation = operations.operation;
            var order = operations.order;
            // Operands are requested at the operator's own precedence. With MULTIPLY and A
            // returning 1 + 2, the result is (1 + 2) * 3 rather than 1 + 2 * 3. An empty socket
            // becomes 0.
            var a = Blockx.Lua.ValueToCode(this, "A", order) ?? "0";
            var b = Blockx.Lua.ValueToCode(this, "B", order) ?? "0";
            // Returning the operator's order lets the parent decide whether to wrap this
            // expression in turn.
            return ($"{a} {operation} {b}", order);
        }
    }
}
