/*
 * Defines a statement block that assigns a Boolean value to one column of a box list and emits Lua
 * for it. The constructor fills LIST with the box lists that have Boolean columns and preselects
 * the first. It then fills COLUMN with that list's Boolean column names. A selection change on
 * LIST rebuilds COLUMN, and GenerateCode turns the two dropdowns and the VALUE input into a single
 * setvalue call.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_box_set_boolean_index")]
[BlockDescription("Sets the value in the specified line.", "Statement", "VALUE:dynamic; LIST:Enum; COLUMN:Enum", "<block type=\"pb_box_set_boolean_index\"><field name=\"LIST\">BoxSingleVariableData</field><field name=\"COLUMN\">BoxSingleVariable</field><value name=\"VALUE\"><block type=\"logic_boolean\"><field name=\"BOOL\">TRUE</field></block></value></block>")]
public class PBBoxSetListItemBooleanIndexBlock : ListBlock
{
    public PBBoxSetListItemBooleanIndexBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName,
        id)
    {
        Lists = DataHelper.GetPBBoxNamesForVariableContainingBooleanColumns();

        FieldDropdown listField;
        string? list = null;

        // With no eligible list, the block is marked invalid and LIST stays empty. list also stays
        // null, so the COLUMN options below are requested for a null list name.
        if (Lists == null || Lists.Length == 0)
        {
            SetIsValid(false);

            listField = new FieldDropdown(Array.Empty<string>());
        }
        else
        {
            list = Lists[0];
            listField = new FieldDropdown(Lists, list);
        }
        ((Selector)((Field<FlatComboBox>)listField).Control).SelectionChanged += OnListFieldSelectionChanged;

        AppendDummyInput().AppendField(Loc("_General_InList")).AppendField(listField, "LIST")
            .AppendField(Loc("_General_SetBooleanVariable"))
            .AppendFieldDropdown(DataHelper.GetListBooleanColumnNames(list).ToDictionary(k => k, k => k), "COLUMN");
        AppendValueInput("VALUE").AppendField(Loc("_General_ToValue")).SetCheck("Boolean");


        SetColour(Constants.BlocksHueSetList);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetBooleanColumnAtGivenIndex_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var column = (string)GetFieldValue("COLUMN");
        // An unconnected VALUE input becomes false. For list Flags and column Ready, the output is
        // data.Flags.setvalue('Ready', false).
        var value = Lua.ValueToCode(this, "VALUE", Order.None) ?? "false";

        // An empty LIST or COLUMN yields a Lua comment line instead of the call, so the generated
        // script still contains the statement position.
        if (list.IsNullOrEmpty() || column.IsNullOrEmpty())
            return "-- !!! The block lacks the list !!!\n";

        return $"data.{list}.setvalue('{column}', {value})\n";
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Reloads COLUMN with the Boolean columns of the newly chosen list. When nothing is
        // selected, COLUMN is cleared.
        var newListValue = ((FieldDropdown)GetField("LIST")!).GetValue() as string;

        string[] options =
            newListValue.IsNullOrEmpty() ? Array.Empty<string>() : DataHelper.GetListBooleanColumnNames(newListValue);

        ((FieldDropdown)GetField("COLUMN")!).SetOptions(options);
    }
}
