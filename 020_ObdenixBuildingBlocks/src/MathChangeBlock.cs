/*
 * Defines a statement block that adds the value of its DELTA input to a variable and writes the
 * sum back, generating a Lua assignment. The variable is read from the data string given at
 * construction.
 */
using System;
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    [TypeName("math_change")]
    [BlockDescription("Not used anymore")]
    public class MathChangeBlock : Block
    {
        public MathChangeBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
        {
            var variable = VariableHelper.GetVariableFromString(data);
            // When the data string yields no variable, the field starts with the name item and a
            // null type.
            AppendValueInput("DELTA").SetCheck("Number").AppendField(Loc("_General_ChangeNumberVariable")).AppendFieldVariable(variable == null ? "item" : variable.Name, variable?.Type, "VAR").AppendField(Loc("_General_By"));
            
            SetColour(Constants.BlocksHueLocalVariables);
            SetPreviousStatement(true);
            
            SetNextStatement(true);
            SetToolTip(Loc("_General_AddANumberToVariable_"));
        }

        public override CodeInfo GenerateCode()
        {
            // DELTA is requested at Order.Additive because it becomes the right operand of +.
            var delta = Blockx.Lua.ValueToCode(this, "DELTA", Order.Additive) ?? "0";
            string text = (string)GetFieldValue("VAR");
            string name = Blockx.Lua.Names.GetName(text, NameType.Variable);
            // The variable appears on both sides. With name x and DELTA 2 the line is x = x + 2,
            // and an empty DELTA adds 0.
            return $"{name} = {name} + {delta}\n";
        }
    }
}
