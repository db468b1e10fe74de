/*
 * Defines a statement block, marked as no longer used, that assigns a String value to one column
 * of a box list and emits Lua. The constructor offers the box lists with String columns in LIST,
 * preselects the first, and fills COLUMN with that list's String column names. Changing LIST
 * reloads COLUMN. GenerateCode emits one setvalue call built from the two dropdowns and the VALUE
 * input.
 */
using static Obdenix.BuildingBlocks.Blockx;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_box_set_string_index")]
[BlockDescription("Not used anymore - use pb_box_set_listitem_fix instead")]
public class PBBoxSetListItemStringIndexBlock : ListBlock
{
    public PBBoxSetListItemStringIndexBlock(Workspace workspace, string typeName, string id) : base(workspace, typeName,
        id)
    {
        Lists = DataHelper.GetPBBoxNamesForVariableContainingStringColumns();

        FieldDropdown listField;
        string? list = null;

        // Without any such list, the block is invalid, LIST is empty and the COLUMN names are
        // requested for a null list.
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
            .AppendField(Loc("_General_SetStringVariable"))
            .AppendFieldDropdown(DataHelper.GetListStringColumnNames(list).ToDictionary(k => k, k => k), "COLUMN");
        AppendValueInput("VALUE").AppendField(Loc("_General_ToValue")).SetCheck("String");


        SetColour(Constants.BlocksHueSetList);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetStringColumnAtGivenIndex_"));
    }

    public override CodeInfo GenerateCode()
    {
        var list = (string)GetFieldValue("LIST");
        var column = (string)GetFieldValue("COLUMN");
        // When VALUE is unconnected, the literal false is substituted.
        var value = Lua.ValueToCode(this, "VALUE", Order.None) ?? "false";

        // An empty LIST or COLUMN emits a Lua comment instead. For example, list Names, column
        // Title and VALUE giving 'A' yields data.Names.setvalue('Title', 'A').
        if (list.IsNullOrEmpty() || column.IsNullOrEmpty())
            return "-- !!! The block lacks the list !!!\n";

        return $"data.{list}.setvalue('{column}', {value})\n";
    }

    private void OnListFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An empty selection clears COLUMN. Otherwise COLUMN gets the new list's String column
        // names.
        var newListValue = ((FieldDropdown)GetField("LIST")!).GetValue() as string;

        string[] options =
            newListValue.IsNullOrEmpty() ? Array.Empty<string>() : DataHelper.GetListStringColumnNames(newListValue);

        ((FieldDropdown)GetField("COLUMN")!).SetOptions(options);
    }
}
