/*
 * Statement block that writes a value to an S7 variable through a list, producing a Lua set call
 * whose name comes from the chosen memory category. The list, category and variable type come from
 * dropdowns, and the offset and value come from string inputs. Each empty piece has a default.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_s7_set_variable", "pb_s7_set_variable_2")]
[BlockDescription("Use pb_s7_set_variable_con instead")]
public class VELVATIX7SetVariableBlock : ListBlock
{
    public VELVATIX7SetVariableBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        var listNames = DataHelper.GetS7ListNames();
        Lists = listNames;

        _ = AppendDummyInput()
            .AppendField(Loc("_General_OnS7"))
            .AppendFieldDropdown(listNames, "LIST")
            .AppendField(Loc("_General_SetVariable_1"))
            .AppendFieldDropdown(new string[] { "Datablock", "Memory", "Input", "Output" }, "VARCAT");

        _ = AppendValueInput("OFFSET")
            .SetCheck("String")
            .AppendField(Loc("_General_AtOffset"));

        _ = AppendValueInput("VALUE")
            .SetCheck("String")
            .AppendField(Loc("_General_OfType"))
            .AppendFieldDropdown(Enum.GetNames(typeof(Obdenix.S7.VarType)), "VARTYPE")
            .AppendField(Loc("_General_ToValue"));

        SetInputsInline(false);

        SetColour(Constants.BlocksHueFunctions);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetTheVariableValueOnTheS7_"));
    }

    public override CodeInfo GenerateCode()
    {
        string list = (string)GetFieldValue("LIST");
        if (list.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the S7 list !!!\n";
        }

        // Null field values fall back to Datablock and Int. An unconnected offset becomes '0.0'
        // and an unconnected value becomes '100'.
        string varCat = (string)GetFieldValue("VARCAT") ?? "Datablock";
        var varType = (string)GetFieldValue("VARTYPE") ?? "Int";

        string offset = Blockx.Lua.ValueToCode(this, "OFFSET", Order.None) ?? "'0.0'";
        string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "'100'";

        // Example: data.Plc.setdatablockvar('0.0', 'Int', '100').
        return $"data.{list}.set{varCat.ToLowerInvariant()}var({offset}, '{varType}', {value})" + "\n";
    }
}
