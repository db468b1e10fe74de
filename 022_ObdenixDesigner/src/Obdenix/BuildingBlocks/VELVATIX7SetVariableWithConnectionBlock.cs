/*
 * Statement block that writes a value to an S7 variable through a connection chosen by id. The
 * DBNUM input exists only while the category is Datablock. CheckDbNumField adds or removes it when
 * the block is built and again on every VARCAT change. GenerateCode adds the data block number as
 * a leading argument only for Datablock. ValidateCore checks the chosen connection id.
 */
using System;
using Obdenix.S7;
using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_s7_set_variable_con", "pb_s7_set_variable_con_2")]
[BlockDescription("Set the variable value on the S7.", "Statement", "VALUE:dynamic; CONNECTION:Enum; OFFSET:dynamic; VARTYPE:Enum",
    "<block type=\"pb_s7_set_variable_con\"><field name=\"CONNECTION\">2VKFsRbfIekIx4aDjevjWDMN8Sw=</field><field name=\"VARCAT\">Datablock</field><value name=\"DBNUM\"><block type=\"math_number\"><field name=\"NUM\">1</field></block></value></block>")]
public class VELVATIX7SetVariableWithConnectionBlock : ListBlock
{
    public VELVATIX7SetVariableWithConnectionBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName, id)
    {
        var s7ConnectionDictionary = ConnectionHelper.GetS7Connections();

        // Having no S7 connections marks the block invalid, but the connection dropdown is still
        // built.
        if (s7ConnectionDictionary == null || s7ConnectionDictionary.Count == 0)
        {
            SetIsValid(false);
        }

        _ = AppendDummyInput()
            .AppendField(Loc("_General_ForConnection"))
            .AppendFieldDropdown(s7ConnectionDictionary, "CONNECTION")
            .AppendField(Loc("_General_SetVariable_1"))
            .AppendFieldDropdown(new string[] { "Datablock", "Memory", "Input", "Output" }, "VARCAT");

        _ = AppendValueInput("OFFSET")
            .SetCheck("String")
            .AppendField(Loc("_General_AtOffset"));

        _ = AppendValueInput("VALUE")
            .SetCheck("String")
            .AppendField(Loc("_General_OfType"))
            .AppendFieldDropdown(Enum.GetNames(typeof(VarType)), "VARTYPE")
            .AppendField(Loc("_General_ToValue"));

        SetInputsInline(false);

        SetColour(Constants.BlocksHueFunctions);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetTheVariableValueOnTheS7_"));

        // Runs the check once so a new block, whose category is Datablock, gets its DBNUM input.
        // Later category changes are then tracked by the handler.
        if (GetField("VARCAT") is FieldDropdown varcatDropdown)
        {
            CheckDbNumField();
            varcatDropdown.Control.SelectionChanged += OnVarcatDropdownSelectionChanged;
        }
    }

    public override CodeInfo GenerateCode()
    {
        string list = (string)GetFieldValue("CONNECTION");
        string varCat = (string)GetFieldValue("VARCAT") ?? "Datablock";
        var varType = (string)GetFieldValue("VARTYPE") ?? "Int";

        string offset = Blockx.Lua.ValueToCode(this, "OFFSET", Order.None) ?? "'0.0'";
        string value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "'100'";

        // Offset and value are read before this check, but a missing connection returns only the
        // warning comment.
        if (list.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the connection !!!\n";
        }

        // For Datablock, the data block number comes first. Example:
        // connections.getfromid('<id>').setdatablockvar(1, '0.0', 'Int', '100').
        if (varCat.Equals("Datablock", StringComparison.InvariantCulture))
        {
            // An unconnected DBNUM becomes 0.
            string dbNum = Blockx.Lua.ValueToCode(this, "DBNUM", Order.None) ?? "0";

            return $"connections.getfromid('{list}').set{varCat.ToLowerInvariant()}var({dbNum}, {offset}, '{varType}', {value})" + "\n";
        }
        else
        {
            return $"connections.getfromid('{list}').set{varCat.ToLowerInvariant()}var({offset}, '{varType}', {value})" + "\n";
        }
    }

    /// <summary>
    /// The block is valid only if ValidationHelper accepts the selected connection id.
    /// </summary>
    protected override bool ValidateCore()
    {
        var connectionId = (string)GetFieldValue("CONNECTION");

        return ValidationHelper.IsS7ConnectionValid(connectionId);
    }

    private void OnVarcatDropdownSelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs args)
    {
        CheckDbNumField();
    }

    private void CheckDbNumField()
    {
        var varCat = (string?)GetFieldValue("VARCAT") ?? "Datablock";
        if (varCat.Equals("Datablock", StringComparison.InvariantCultureIgnoreCase))
        {
            var dbNumField = GetField("DBNUM");
            // DBNUM is added only when it is missing, so choosing Datablock again does not create
            // a second input.
            if (dbNumField is null)
            {
                // Inserted before OFFSET so the block number appears above the offset.
                _ = AppendValueInputBefore("DBNUM", "OFFSET", true)
                    .SetCheck("Number")
                    .AppendField(Loc("_General_FürDenDatablockNummer"));
            }
        }
        else
        {
            // Any non-Datablock category drops the DBNUM input, which GenerateCode then does not
            // read.
            _ = RemoveInput("DBNUM", true);
        }
    }
}
