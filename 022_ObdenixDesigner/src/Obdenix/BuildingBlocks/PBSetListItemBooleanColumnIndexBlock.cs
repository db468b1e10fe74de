/*
 * Statement block that sets a boolean column on a row, picked by a numeric index input, to a
 * boolean value. It works like the first/last variant: two data flags filter the lists, and
 * changing the list refills the boolean-column dropdown. The difference is that the row comes from
 * the INDEX value input instead of a fixed choice.
 */
using System.Linq;

using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_set_listitem_boolean_column_index", "pb_set_listitem_boolean_column_index_2")]
[BlockDescription("Not used anymore - use pb_set_listitem_column_index instead")]
public class PBSetListItemBooleanColumnIndexBlock : ListBlock
{
    public PBSetListItemBooleanColumnIndexBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (var excludeAllDropdownOptions, var includeNoneConnection) = DataHelper.SplitData<bool, bool>(data);

        Lists = DataHelper.GetListNamesContainingBooleanColumns(excludeAllDropdownOptions, includeNoneConnection);

        string? selectedList = null;
        FieldDropdown listsDropdown;

        // With no lists, the block is marked invalid and starts with an empty list dropdown.
        if (Lists is null || Lists.Length == 0)
        {
            SetIsValid(false);
            listsDropdown = new FieldDropdown([]);
        }
        else
        {
            selectedList = Lists[0];
            listsDropdown = new FieldDropdown(Lists, selectedList);
        }

        listsDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

        // The list and column dropdowns sit on the INDEX input itself, so the row number plugs in
        // after "set row".
        _ = AppendValueInput("INDEX")
            .AppendField(Loc("_General_InList"))
            .AppendField(listsDropdown, "LIST")
            .AppendField(Loc("_General_InBooleanColumn"))
            .AppendFieldDropdown(
                DataHelper.GetListBooleanColumnNames(selectedList!).ToDictionary(k => k, k => k),
                "COLUMN")
            .AppendField(Loc("_General_SetRow_"));

        _ = AppendValueInput("VALUE")
            .SetCheck("Boolean")
            .AppendField(Loc("_General_ToValue"));

        SetColour(Constants.BlocksHueSetList);

        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_SetBooleanColumnInTheSpecifiedList_"));
    }

    public override CodeInfo GenerateCode()
    {
        // An unconnected INDEX becomes 0 and an unconnected VALUE becomes false.
        var index = Blockx.Lua.ValueToCode(this, "INDEX", Order.None) ?? "0";

        var list = (string)GetFieldValue("LIST");
        var column = (string)GetFieldValue("COLUMN");

        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "false";

        if (list.IsNullOrEmpty() || column.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // The index goes in Lua brackets. For example: data.Orders[3].Done = true.
        return $"data.{list}[{index}].{column} = {value}" + "\n";
    }

    /// <summary>
    /// Keeps the column dropdown limited to the boolean columns of the current list.
    /// </summary>
    private void OnListFieldSelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var list = (string?)((GetField("LIST") as FieldDropdown)!).GetValue();
        var columns = list.IsNullOrEmpty() ? [] : DataHelper.GetListBooleanColumnNames(list);
        (GetField("COLUMN") as FieldDropdown)!.SetOptions(columns);
    }
}
