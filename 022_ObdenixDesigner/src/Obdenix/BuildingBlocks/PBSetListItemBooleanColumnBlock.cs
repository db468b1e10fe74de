/*
 * Statement block that sets a boolean column on either the first or the last row of a list to a
 * boolean value. The data string gives two flags that filter which lists are offered. The list
 * dropdown drives the column dropdown's options through OnListFieldSelectionChanged. GenerateCode
 * turns the FIRST/LAST choice into a lowercase Lua member access.
 */
using System.Linq;

using Obdenix.Designer.DataModels;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_set_listitem_boolean_column", "pb_set_listitem_boolean_column_2")]
[BlockDescription("Not used anymore - use pb_set_listitem_column_index instead")]
public class PBSetListItemBooleanColumnBlock : ListBlock
{
    public PBSetListItemBooleanColumnBlock(Workspace workspace, string typeName, string id, string data) : base(workspace, typeName, id, data)
    {
        (var excludeAllDropdownOptions, var includeNoneConnection) = DataHelper.SplitData<bool, bool>(data);

        Lists = DataHelper.GetListNamesContainingBooleanColumns(excludeAllDropdownOptions, includeNoneConnection);

        string? selectedList = null;
        FieldDropdown listsDropdown;

        // With no lists, the block is marked invalid and both dropdowns start empty of useful
        // choices.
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

        // The column options are the boolean columns of the initially selected list, with each
        // name used as both label and value.
        _ = AppendDummyInput()
            .AppendField(Loc("_General_InList"))
            .AppendField(listsDropdown, "LIST")
            .AppendField(Loc("_General_InBooleanColumn"))
            .AppendFieldDropdown(
                DataHelper.GetListBooleanColumnNames(selectedList!).ToDictionary(k => k, k => k),
                "COLUMN")
            .AppendField(Loc("_General_Set2"))
            .AppendFieldDropdown(
                new OptionList
                {
                    { Loc("_General_FirstRow")  , "FIRST" },
                    { Loc("_General_LastRow"), "LAST" }
                },
                "INDEX");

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
        var list = (string)GetFieldValue("LIST");
        var index = (string)GetFieldValue("INDEX");
        var column = (string)GetFieldValue("COLUMN");

        // An unconnected VALUE input becomes false.
        var value = Blockx.Lua.ValueToCode(this, "VALUE", Order.None) ?? "false";

        // This check runs after the value is read, so a missing list or column produces only the
        // warning comment.
        if (list.IsNullOrEmpty() || column.IsNullOrEmpty())
        {
            return "-- !!! The block lacks the list !!!\n";
        }

        // The INDEX value is lowercased into a member name. For example: data.Orders.first.Done =
        // true.
        return $"data.{list}.{index.ToLowerInvariant()}.{column} = {value}" + "\n";
    }

    /// <summary>
    /// Replaces the column options with the boolean columns of the newly chosen list. An empty
    /// choice gives no options.
    /// </summary>
    private void OnListFieldSelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var list = (string?)((GetField("LIST") as FieldDropdown)!).GetValue();
        var columns = list.IsNullOrEmpty() ? [] : DataHelper.GetListBooleanColumnNames(list);
        (GetField("COLUMN") as FieldDropdown)!.SetOptions(columns);
    }
}
